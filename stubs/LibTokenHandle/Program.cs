// Stand-in for LibTokenHandle.exe, the token tool that TokenHanlde.Excute runs from the folder of BraleTro.dll.
// It takes the base64 of a TkRequest as JSON and writes the base64 of a JSON answer: "result" "0" on success,
// else "1" with "message". It does the work on a PKCS#11 module through the served Pkcs11Interop 5.3.0. The
// user PIN that the real tool asks for in its own dialog comes from the environment variable LIBTOKENHANDLE_PIN.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BraleTro.Token;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace LibTokenHandle
{
    class Program
    {
        private static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        private static readonly IObjectAttributeFactory Attribute = Factories.ObjectAttributeFactory;
        private static readonly Dictionary<string, Tuple<CKM, DerObjectIdentifier>> Hashes = new Dictionary<string, Tuple<CKM, DerObjectIdentifier>>
        {
            { "SHA1", Tuple.Create(CKM.CKM_SHA1_RSA_PKCS, PkcsObjectIdentifiers.Sha1WithRsaEncryption) },
            { "SHA256", Tuple.Create(CKM.CKM_SHA256_RSA_PKCS, PkcsObjectIdentifiers.Sha256WithRsaEncryption) }
        };

        static void Main(string[] args)
        {
            JObject answer;
            try
            {
                answer = Run(JsonConvert.DeserializeObject<TkRequest>(Encoding.UTF8.GetString(Convert.FromBase64String(args[0]))));
                answer["result"] = "0";
            }
            catch (Exception e)
            {
                answer = new JObject { ["result"] = "1", ["message"] = e.Message };
            }
            Console.Write(Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None))));
        }

        private static JObject Run(TkRequest request)
        {
            var type = (TK_REQUEST_TYPE)Enum.Parse(typeof(TK_REQUEST_TYPE), request.type);
            if (type == TK_REQUEST_TYPE.TOKEN_INFO)
            {
                var tokens = Tokens(request.dll_list).Select(token =>
                {
                    var info = token.Item2.GetTokenInfo();
                    return new TkInfo { Driver = token.Item1, Label = info.Label.Trim(), Manufacturer = info.ManufacturerId.Trim(), SerialNumber = info.SerialNumber.Trim() };
                });
                return JObject.FromObject(new TkList { token_info = tokens.ToList() });
            }
            if (type == TK_REQUEST_TYPE.GENERATE_CSR)
            {
                return GenerateCsr(request);
            }
            using (var library = Load(request.dllName))
            {
                var slot = library.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault(s => s.GetTokenInfo().SerialNumber.Trim() == request.serialNumber);
                if (slot == null)
                {
                    throw new Exception("Token not found!");
                }
                switch (type)
                {
                    case TK_REQUEST_TYPE.INIT_TOKEN:
                        slot.InitToken(request.soPIN, slot.GetTokenInfo().Label.Trim());
                        goto case TK_REQUEST_TYPE.UNLOCK_TOKEN;
                    case TK_REQUEST_TYPE.UNLOCK_TOKEN:
                        using (var session = slot.OpenSession(SessionType.ReadWrite))
                        {
                            session.Login(CKU.CKU_SO, request.soPIN);
                            session.InitPin(request.userPIN);
                        }
                        break;
                    case TK_REQUEST_TYPE.GENERATE_KEY:
                        return GenerateKey(slot, ulong.Parse(request.keyLength));
                    case TK_REQUEST_TYPE.IMPORT_CERT:
                        ImportCert(slot, request);
                        break;
                }
            }
            return new JObject();
        }

        private static IPkcs11Library Load(string dllName)
        {
            return Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, dllName, AppType.MultiThreaded);
        }

        /// <summary>
        /// Every present token of each library in a list separated by ";"; a library that does not load has none.
        /// </summary>
        private static IEnumerable<Tuple<string, ISlot>> Tokens(string dllList)
        {
            foreach (var dllName in dllList.Split(';'))
            {
                IPkcs11Library library;
                try
                {
                    library = Load(dllName);
                }
                catch (Exception)
                {
                    continue;
                }
                using (library)
                {
                    foreach (var slot in library.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        yield return Tuple.Create(dllName, slot);
                    }
                }
            }
        }

        private static ISession UserSession(ISlot slot)
        {
            var session = slot.OpenSession(SessionType.ReadWrite);
            session.Login(CKU.CKU_USER, Environment.GetEnvironmentVariable("LIBTOKENHANDLE_PIN") ?? "");
            return session;
        }

        /// <summary>
        /// The key of that class whose modulus is the certificate's; a private key shows only after a login.
        /// </summary>
        private static IObjectHandle FindKey(ISession session, X509Certificate cert, CKO keyClass)
        {
            var modulus = ((RsaKeyParameters)cert.GetPublicKey()).Modulus.ToByteArrayUnsigned();
            return session.FindAllObjects(new List<IObjectAttribute>
            {
                Attribute.Create(CKA.CKA_CLASS, keyClass),
                Attribute.Create(CKA.CKA_MODULUS, modulus)
            }).FirstOrDefault();
        }

        /// <summary>
        /// A PEM PKCS#10 request for the public key, signed on the token by its private key.
        /// </summary>
        private static string Csr(ISession session, IObjectHandle privateKey, X509Name subject, SubjectPublicKeyInfo publicKey, string hash)
        {
            var algorithm = Hashes[hash];
            var info = new CertificationRequestInfo(subject, publicKey, new DerSet());
            var signature = session.Sign(Factories.MechanismFactory.Create(algorithm.Item1), privateKey, info.GetDerEncoded());
            var request = new CertificationRequest(info, new AlgorithmIdentifier(algorithm.Item2, DerNull.Instance), new DerBitString(signature));
            return "-----BEGIN CERTIFICATE REQUEST-----\n" + Convert.ToBase64String(request.GetDerEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE REQUEST-----\n";
        }

        private static JObject GenerateKey(ISlot slot, ulong keyLength)
        {
            using (var session = UserSession(slot))
            {
                var id = session.GenerateRandom(20);
                IObjectHandle publicKey, privateKey;
                session.GenerateKeyPair(Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN),
                    new List<IObjectAttribute>
                    {
                        Attribute.Create(CKA.CKA_TOKEN, true),
                        Attribute.Create(CKA.CKA_ID, id),
                        Attribute.Create(CKA.CKA_VERIFY, true),
                        Attribute.Create(CKA.CKA_MODULUS_BITS, keyLength),
                        Attribute.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 1, 0, 1 })
                    },
                    new List<IObjectAttribute>
                    {
                        Attribute.Create(CKA.CKA_TOKEN, true),
                        Attribute.Create(CKA.CKA_ID, id),
                        Attribute.Create(CKA.CKA_PRIVATE, true),
                        Attribute.Create(CKA.CKA_SENSITIVE, true),
                        Attribute.Create(CKA.CKA_SIGN, true)
                    },
                    out publicKey, out privateKey);
                var values = session.GetAttributeValue(publicKey, new List<CKA> { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT });
                var publicKeyInfo = new SubjectPublicKeyInfo(new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                    new RsaPublicKeyStructure(new BigInteger(1, values[0].GetValueAsByteArray()), new BigInteger(1, values[1].GetValueAsByteArray())));
                var subject = new X509Name(new ArrayList { X509Name.CN }, new ArrayList { slot.GetTokenInfo().Label.Trim() });
                return new JObject { ["csr"] = Csr(session, privateKey, subject, publicKeyInfo, "SHA256") };
            }
        }

        /// <summary>
        /// Signs a request with the certificate's subject by the key pair, on any listed token, whose public key
        /// is the certificate's; the PIN is asked for on that token only.
        /// </summary>
        private static JObject GenerateCsr(TkRequest request)
        {
            var cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(request.cert));
            foreach (var token in Tokens(request.dll_list).Where(token => token.Item2.GetTokenInfo().TokenFlags.TokenInitialized))
            {
                using (var publicSession = token.Item2.OpenSession(SessionType.ReadOnly))
                {
                    if (FindKey(publicSession, cert, CKO.CKO_PUBLIC_KEY) == null)
                    {
                        continue;
                    }
                }
                using (var session = UserSession(token.Item2))
                {
                    var privateKey = FindKey(session, cert, CKO.CKO_PRIVATE_KEY);
                    if (privateKey != null)
                    {
                        return new JObject { ["csr"] = Csr(session, privateKey, cert.SubjectDN, cert.CertificateStructure.SubjectPublicKeyInfo, request.hash) };
                    }
                }
            }
            throw new Exception("Private key not found!");
        }

        private static void ImportCert(ISlot slot, TkRequest request)
        {
            var der = Convert.FromBase64String(request.cert);
            var cert = new X509CertificateParser().ReadCertificate(der);
            using (var session = UserSession(slot))
            {
                var privateKey = FindKey(session, cert, CKO.CKO_PRIVATE_KEY);
                if (privateKey == null)
                {
                    throw new Exception("Private key not found!");
                }
                if (request.destroyOldCert == "1")
                {
                    foreach (var oldCert in session.FindAllObjects(new List<IObjectAttribute> { Attribute.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE) }))
                    {
                        session.DestroyObject(oldCert);
                    }
                }
                session.CreateObject(new List<IObjectAttribute>
                {
                    Attribute.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                    Attribute.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                    Attribute.Create(CKA.CKA_TOKEN, true),
                    Attribute.Create(CKA.CKA_ID, session.GetAttributeValue(privateKey, new List<CKA> { CKA.CKA_ID })[0].GetValueAsByteArray()),
                    Attribute.Create(CKA.CKA_SUBJECT, cert.SubjectDN.GetDerEncoded()),
                    Attribute.Create(CKA.CKA_VALUE, der)
                });
            }
        }
    }
}
