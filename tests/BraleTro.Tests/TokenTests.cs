/*
 * Tests the token calls against SoftHSM2. SoftHsm points SOFTHSM2_CONF at a fresh temporary token
 * folder and initialises the tokens "keys" and "pins" with known SO and user PINs. It reads token
 * facts through Pkcs11Interop, loading the library for each call. It also issues test certificates
 * signed by its own RSA key. TokenTests call id 5 to list tokens, 7 and 8 to set a user PIN, 9 and
 * 11 to get CSRs and 10 to import a certificate. The tests check each result on the token or
 * through TokenHanlde. Only "pins" has its PIN changed, so UserPin stays valid on "keys", where
 * the later calls log in.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using BraleTro.Token;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using static BraleTro.Tests.Helpers;

namespace BraleTro.Tests
{
    /// <summary>
    /// SoftHSM2 in a temporary token folder, with the tokens "keys" and "pins".
    /// </summary>
    public class SoftHsm : IDisposable
    {
        public const string Library = "/usr/lib/softhsm/libsofthsm2.so";
        public const string SoPin = "11111111";
        public const string UserPin = "22222222";
        /// <summary>
        /// One set of factories is used for every library load.
        /// </summary>
        private static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        /// <summary>
        /// A fresh folder per fixture means each test class starts with newly initialised tokens.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly AsymmetricCipherKeyPair _issuerKey;

        public SoftHsm()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "tokens"));
            // SoftHSM2 reads the token folder from the file that SOFTHSM2_CONF names, so the
            // tokens made here stay in the temporary folder.
            File.WriteAllText(Path.Combine(_dir, "softhsm2.conf"), "directories.tokendir = " + Path.Combine(_dir, "tokens") + "\n");
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(_dir, "softhsm2.conf"));
            // Environment variables are process-wide, so these settings hold for every call the
            // tests make.
            Environment.SetEnvironmentVariable("LIBTOKENHANDLE_PIN", UserPin);
            foreach (var label in new[] { "keys", "pins" })
            {
                // --free puts each token on the first free slot; SoftHSM2 then offers another,
                // uninitialised slot after them.
                Run("softhsm2-util", "--init-token --free --label " + label + " --so-pin " + SoPin + " --pin " + UserPin);
            }
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            // The issuer key only signs test certificates; it never goes onto a token.
            _issuerKey = generator.GenerateKeyPair();
        }

        private static T OnToken<T>(string label, Func<ISlot, T> work)
        {
            // The library is loaded and unloaded around each call, and the result of work is
            // returned before unloading.
            using (var library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, Library, AppType.MultiThreaded))
            {
                // PKCS#11 pads labels with spaces to 32 characters, hence Trim; First throws if no
                // token has the label.
                return work(library.GetSlotList(SlotsType.WithTokenPresent).First(slot => slot.GetTokenInfo().Label.Trim() == label));
            }
        }

        public string Serial(string label)
        {
            // Serial numbers are padded too, to 16 characters.
            return OnToken(label, slot => slot.GetTokenInfo().SerialNumber.Trim());
        }

        /// <summary>
        /// Logs in as the user; a wrong PIN throws.
        /// </summary>
        public void Login(string label, string pin)
        {
            // OnToken needs a result, so the lambda returns true, which is discarded.
            OnToken(label, slot =>
            {
                using (var session = slot.OpenSession(SessionType.ReadOnly))
                {
                    // A wrong PIN throws out of Login; logging out afterwards leaves no session
                    // logged in.
                    session.Login(CKU.CKU_USER, pin);
                    session.Logout();
                }
                return true;
            });
        }

        /// <summary>
        /// The request in a reply of generateKey or generateCsrWithExistKey.
        /// </summary>
        public static Pkcs10CertificationRequest Csr(string reply)
        {
            var result = Result(reply);
            Assert.Equal(1, (int)result["code"]);
            // The data field is the base64 of PEM text, and PemReader turns that text into the
            // request object.
            var pem = Encoding.UTF8.GetString(Convert.FromBase64String((string)result["data"]));
            return (Pkcs10CertificationRequest)new PemReader(new StringReader(pem)).ReadObject();
        }

        /// <summary>
        /// A certificate from a test issuer for the public key, by default of a new key pair on the "keys" token.
        /// </summary>
        public X509Certificate2 IssueCertificate(string subject, AsymmetricKeyParameter publicKey = null)
        {
            var generator = new X509V3CertificateGenerator();
            // A random 64-bit serial keeps the certificates issued by one fixture apart.
            generator.SetSerialNumber(new BigInteger(64, new SecureRandom()));
            generator.SetIssuerDN(new X509Name("CN=Test Issuer"));
            generator.SetSubjectDN(new X509Name(subject));
            // Valid from a day before to a day after now, so small clock differences do not
            // matter.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            // With no key given, id 9 makes a 2048-bit key pair on "keys" and the certificate
            // takes the CSR's public key, so its private key is on the token.
            generator.SetPublicKey(publicKey ?? Csr(Call(9, "2048", Library, Serial("keys"))).GetPublicKey());
            // Generate gives a BouncyCastle certificate; its DER bytes are turned into an
            // X509Certificate2 for the tests.
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", _issuerKey.Private)).GetEncoded());
        }

        public void Dispose()
        {
            // Deleting the folder removes the tokens; the environment variables stay set.
            Directory.Delete(_dir, true);
        }
    }

    public class TokenTests : IClassFixture<SoftHsm>
    {
        private readonly SoftHsm _hsm;

        public TokenTests(SoftHsm hsm)
        {
            _hsm = hsm;
            OpenGate();
        }

        [Fact]
        public void GetTokenInfoListsTheToken()
        {
            // The data field is a JSON array in a string, so it is parsed a second time.
            var tokens = JArray.Parse((string)Result(Call(5, SoftHsm.Library))["data"]);
            Assert.Contains(tokens, token => (string)token["Driver"] == SoftHsm.Library && (string)token["Label"] == "keys" && (string)token["SerialNumber"] == _hsm.Serial("keys"));
        }

        [Fact]
        public void InitTokenSetsTheUserPin()
        {
            // Id 7 takes library, serial, SO PIN and new user PIN; logging in with the new PIN
            // proves it was set.
            Assert.Equal("{\"code\":1}&cb", Call(7, SoftHsm.Library, _hsm.Serial("pins"), SoftHsm.SoPin, "33333333"));
            _hsm.Login("pins", "33333333");
        }

        [Fact]
        public void UnlockTokenSetsANewUserPin()
        {
            // Id 8 uses the SO PIN to replace the user PIN, shown the same way.
            Assert.Equal("{\"code\":1}&cb", Call(8, SoftHsm.Library, _hsm.Serial("pins"), SoftHsm.SoPin, "44444444"));
            _hsm.Login("pins", "44444444");
        }

        [Fact]
        public void GenerateKeyAnswersACsrSignedByTheNewKey()
        {
            // Verify checks the CSR's signature with the public key inside it, so it passes only
            // if the new key signed it.
            Assert.True(SoftHsm.Csr(Call(9, "2048", SoftHsm.Library, _hsm.Serial("keys"))).Verify());
        }

        [Fact]
        public void GenerateCsrWithExistKeyKeepsTheCertificateSubject()
        {
            var cert = _hsm.IssueCertificate("CN=Token User, O=Test");
            // Id 11 is given only the library and the DER certificate, and it signs the CSR with
            // the token key that belongs to that certificate.
            var csr = SoftHsm.Csr(Call(11, SoftHsm.Library, Convert.ToBase64String(cert.RawData)));
            Assert.True(csr.Verify());
            // The DER bytes of the subject are compared, so order and encoding must match, not
            // just the text.
            Assert.Equal(cert.SubjectName.RawData, csr.GetCertificationRequestInfo().Subject.GetDerEncoded());
        }

        [Fact]
        public void ImportCertPutsTheCertificateOnTheToken()
        {
            var cert = _hsm.IssueCertificate("CN=Token User");
            // other shares cert's public key but has another subject and is never imported, so a
            // lookup that passes for cert and throws for other needs more than the key.
            var other = _hsm.IssueCertificate("CN=Elsewhere", new X509CertificateParser().ReadCertificate(cert.RawData).GetPublicKey());
            Assert.Equal("{\"code\":1}&cb", Call(10, SoftHsm.Library, _hsm.Serial("keys"), Convert.ToBase64String(cert.RawData), "1"));
            Assert.NotNull(new TokenHanlde().GetPkcs11Rsa(SoftHsm.Library, SoftHsm.UserPin, cert));
            // With no match it goes on to SoftHSM2's spare token, which is never initialised, and passes on its error.
            var error = Assert.Throws<Pkcs11Exception>(() => new TokenHanlde().GetPkcs11Rsa(SoftHsm.Library, SoftHsm.UserPin, other));
            // SoftHSM2's uninitialised spare slot answers CKR_TOKEN_NOT_RECOGNIZED, which reaches
            // the caller as Pkcs11Exception.RV.
            Assert.Equal(CKR.CKR_TOKEN_NOT_RECOGNIZED, error.RV);
        }

        [Fact]
        public void TokenJobMistakesAreAnswered()
        {
            // An empty serial fails the argument check with code 0.
            Assert.Equal("{\"code\":0,\"desc\":\"Param not found!\"}&cb", Call(7, SoftHsm.Library, "", SoftHsm.SoPin, SoftHsm.UserPin));
            // A wrong SO PIN gives code -1, and desc carries the PKCS#11 error name.
            var wrongPin = Result(Call(8, SoftHsm.Library, _hsm.Serial("pins"), "99999999", SoftHsm.UserPin));
            Assert.Equal(-1, (int)wrongPin["code"]);
            Assert.Contains("CKR_PIN_INCORRECT", (string)wrongPin["desc"]);
        }
    }
}
