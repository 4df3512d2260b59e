/*
 * Connects JSON-array requests to PKCS#11 hardware tokens and returns JSON result strings built by
 * Utils.CreateJsonResult. Code 0 means arguments were missing or malformed, 1 means success and -1
 * means any later failure. Certificate listing, PIN changes and login checks load the token
 * library in-process through Pkcs11Interop and pick slots by token serial number. Token info, key
 * generation, CSR generation, certificate import, initialization and unlocking go to
 * LibTokenHandle.exe, which sits beside the assembly. For those, a request object is serialized to
 * JSON and Base64-encoded as the process argument, and the helper's standard output is
 * Base64-decoded into JSON whose "result" field is "0" on success.
 */
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;
using Net.Pkcs11Interop.PDF;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using BraleTro.Certificate;
using Net.Pkcs11Interop.Common;

namespace BraleTro.Token
{
    /// <summary>
    /// Every operation is static except GetPkcs11Rsa, so the class keeps no state between calls;
    /// each call loads the driver or starts the helper afresh.
    /// </summary>
    public class TokenHanlde
    {


        /// <summary>
        /// Runs the helper with one argument: myParam's UTF-8 bytes in Base64, so "{}" becomes
        /// "e30=". Standard output is read to the end before WaitForExit, so the child never blocks
        /// on a full output pipe while this side waits for it to exit. Returns the raw stdout text,
        /// which every caller Base64-decodes. Returns null, after logging, when the executable is
        /// absent. Exceptions from starting the process are rethrown to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Excute(string myParam)
        {
            string strResult = null;
            try
            {
                if (File.Exists(PathName))
                {
                    using (Process process = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = PathName,
                            Arguments = Convert.ToBase64String(Encoding.UTF8.GetBytes(myParam)),
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = false,
                            CreateNoWindow = true
                        }
                    })
                    {
                        process.Start();
                        strResult = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                }
                else
                {
                    Utils.LOG("Excute-->TOKEN_PATH: ", "LibTokenHandle.exe not found!");
                }
                return strResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Rebuilt on each access from the directory of the executing assembly, so the helper must
        /// sit next to this assembly, not in the current working directory.
        /// </summary>
        private static string PathName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string path = "LibTokenHandle.exe";
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path);
            }
        }

        /// <summary>
        /// Resolves a driver name against Environment.SystemDirectory and throws ArgumentException
        /// when the resolved path lies outside it. Path.Combine returns the second argument
        /// unchanged when that argument is rooted, and GetFullPath collapses ".." segments. So
        /// "C:\Other\p11.dll" and "..\p11.dll" both resolve elsewhere and are rejected, while
        /// "p11.dll" resolves inside and is returned as a full path.
        /// </summary>
        private static string GetSystemDriverPath(string pkcs11Driver)
        {
            string baseDir = Path.GetFullPath(Environment.SystemDirectory);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, pkcs11Driver));
            // The trailing separator makes the prefix test match a whole folder name, so a sibling
            // folder whose name only begins with the system folder's name does not pass.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid PKCS#11 driver name!");
            }
            return fullPath;
        }

        #region TOKEN INFO

        /// <summary>
        /// Expects the driver list as the first argument and sends it to the helper as a TOKEN_INFO
        /// request. On result "0" it returns code 1 with the helper's token_info list serialized as
        /// JSON; on any other result it returns -1 with the helper's message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTokenInfo(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            string dllList = null;

            #region Check input
            try
            {
                // Indexing throws when funcArgs is empty; the catch turns that into a code-0
                // result rather than an exception.
                dllList = parameters[0];

            }
            catch (Exception e)
            {
                Utils.LOG("GetTokenInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }
            if (String.IsNullOrEmpty(dllList))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }
            #endregion

            try
            {
                var myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(new TkRequest { dll_list = dllList, type = TK_REQUEST_TYPE.TOKEN_INFO.ToString() }));
                if (!String.IsNullOrEmpty(myResult))
                {
                    // Bad Base64 or bad JSON in the helper output lands in the catch below and
                    // becomes -1 with the exception text.
                    var lstTokenInfo = JsonHandle.ConvertStringToObject<TkList>(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));
                    if (lstTokenInfo.result.Equals("0"))
                    {
                        return Utils.CreateJsonResult(1, null, JsonHandle.ConvertObjectToJsonString(lstTokenInfo.token_info));
                    }
                    else
                    {
                        return Utils.CreateJsonResult(-1, lstTokenInfo.message);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LOG("GetTokenInfo: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
            // Reached only when the helper produced null or empty output, including when the
            // executable is missing.
            return Utils.CreateJsonResult(-1, "Not found any token in list connected!");
        }


        /// <summary>
        /// Takes a driver name and a token serial. An empty serial makes the lookup read
        /// certificates from every present token. Both array positions must still exist, or the
        /// indexing throws and code 0 is returned. Driver errors, including the path check, come
        /// back as -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCertInfo(JArray funcArgs)
        {
            string dllName = null, tokenSerial = null;
            var parameters = Utils.JArrayToArray(funcArgs);

            #region Check input
            try
            {
                dllName = parameters[0];
                tokenSerial = parameters[1];
            }
            catch (Exception e)
            {
                Utils.LOG("GetCertInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            if (String.IsNullOrEmpty(dllName))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }

            #endregion

            try
            {
                // The data part is a JSON array of certificate records, or an empty string when no
                // certificate was found.
                var strCertList = GetCertInfo(dllName, tokenSerial);
                return Utils.CreateJsonResult(1, null, strCertList);
            }
            catch (Exception e)
            {
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }

        /// <summary>
        /// Turns each certificate from GetObjectCerts into a CertificateInfo holding the hex
        /// serial, issuer and subject simple names, the validity dates and the DER bytes in Base64,
        /// then serializes the list. Returns "" rather than "[]" when nothing was found. Exceptions
        /// from GetObjectCerts propagate unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCertInfo(string dllName, string tokenSerial)
        {
            var lstCert = GetObjectCerts(dllName, tokenSerial);
            if (lstCert.Count == 0)
            {
                return "";
            }

            var lstCertInfo = new List<CertificateInfo>();
            foreach (var cert in lstCert)
            {
                var serial = cert.GetSerialNumberString();
                // The boolean selects the name: true reads the issuer, false the subject.
                var issuer = cert.GetNameInfo(X509NameType.SimpleName, true);
                var subject = cert.GetNameInfo(X509NameType.SimpleName, false);
                // ToShortDateString follows the current culture. The "-" to "/" swap only affects
                // cultures that use dashes, so field order still depends on the machine's culture.
                var expireDate = cert.NotAfter.ToShortDateString().Replace("-", "/");
                var startDate = cert.NotBefore.ToShortDateString().Replace("-", "/");
                var rawCert = Convert.ToBase64String(cert.GetRawCertData());
                var certInfo = new CertificateInfo(serial, issuer, subject, expireDate, startDate, rawCert);
                lstCertInfo.Add(certInfo);
            }

            return JsonHandle.ConvertObjectToJsonString(lstCertInfo);

        }

        /// <summary>
        /// Loads the driver through GetSystemDriverPath, walks every slot holding a token, and
        /// collects the stored certificates of each token whose serial matches. With an empty
        /// tokenSerial the list can mix certificates from several tokens. Failures, including a
        /// rejected driver path, are logged and rethrown with their original stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<X509Certificate2> GetObjectCerts(string pkcs11Driver, string tokenSerial)
        {
            List<X509Certificate2> result = new List<X509Certificate2>();
            try
            {
                using (Pkcs11 pkcs11 = new Pkcs11(GetSystemDriverPath(pkcs11Driver), AppType.SingleThreaded))
                {
                    pkcs11.GetInfo();
                    Utils.LOG(MethodBase.GetCurrentMethod().Name, "INPUT pkcs11Driver: " + pkcs11Driver);
                    foreach (Slot slot in pkcs11.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        SlotInfo slotInfo = slot.GetSlotInfo();
                        string strTokenSerial = slot.GetTokenInfo().SerialNumber;
                        // An empty tokenSerial accepts every token. Otherwise the slot's
                        // blank-padded serial must equal it after trimming, or after trimming and
                        // removing dashes. A token reporting "12-34  " matches "12-34" or "1234"
                        // but not "12 34", and the comparison is case-sensitive.
                        if (slotInfo.SlotFlags.TokenPresent && (String.IsNullOrEmpty(tokenSerial) || strTokenSerial.Trim().Equals(tokenSerial) || strTokenSerial.Trim().Replace("-", string.Empty).Equals(tokenSerial)))
                        {
                            TokenInfo tokenInfo = slot.GetTokenInfo();
                            // No login is performed, so only objects readable without
                            // authentication are visible in this session.
                            using (Session session = slot.OpenSession(SessionType.ReadOnly))
                            {
                                List<ObjectAttribute> certAttributes = new List<ObjectAttribute>();
                                // The template restricts the search to certificate objects stored
                                // persistently on the token (CKA_TOKEN true), so session objects
                                // are left out.
                                certAttributes.Add(new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
                                certAttributes.Add(new ObjectAttribute(CKA.CKA_TOKEN, true));

                                session.FindObjectsInit(certAttributes);
                                List<ObjectHandle> foundCerts = session.FindAllObjects(certAttributes);
                                session.FindObjectsFinal();
                                foreach (ObjectHandle objCert in foundCerts)
                                {
                                    // Attribute values come back in the order requested, so index
                                    // 0 is CKA_VALUE, the DER-encoded certificate.
                                    List<ObjectAttribute> attributes = session.GetAttributeValue(objCert, new List<CKA>() { CKA.CKA_VALUE, CKA.CKA_ID });
                                    X509Certificate2 xCert = new X509Certificate2(attributes[0].GetValueAsByteArray());
                                    result.Add(xCert);
                                }
                                session.CloseSession();

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LOG(MethodBase.GetCurrentMethod().Name, e.Message);
                throw;
            }
            return result;
        }

        #endregion

        #region GEN KEY PAIR
        /// <summary>
        /// Requires key length, driver name and token serial, all non-empty, and sends a
        /// GENERATE_KEY request to the helper. Excute runs outside the try, so a failure to start
        /// the helper propagates as an exception. A null output from a missing helper instead fails
        /// in FromBase64String and becomes -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenKeyPairs(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            TkRequest tokenInfo = new TkRequest();

            #region Check input
            try
            {
                tokenInfo.keyLength = parameters[0];
                tokenInfo.dllName = parameters[1];
                tokenInfo.serialNumber = parameters[2];
            }
            catch (Exception e)
            {
                Utils.LOG("GenKeyPairs: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            if (String.IsNullOrEmpty(tokenInfo.keyLength) || String.IsNullOrEmpty(tokenInfo.dllName) || String.IsNullOrEmpty(tokenInfo.serialNumber))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }

            #endregion

            tokenInfo.type = TK_REQUEST_TYPE.GENERATE_KEY.ToString();
            string myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(tokenInfo));
            try
            {
                JToken tokenResult = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));

                // A response without a "result" field casts to null; the Equals call then throws
                // and the catch reports -1.
                if (((string)tokenResult.SelectToken("result")).Equals("0"))
                {
                    var csrString = (string)tokenResult.SelectToken("csr");
                    // The caller receives the CSR text Base64-encoded as UTF-8, not the raw text
                    // the helper returned, so it must be decoded once more.
                    return Utils.CreateJsonResult(1, null, Convert.ToBase64String(Encoding.UTF8.GetBytes(csrString)));
                }
                else
                {
                    var message = (string)tokenResult.SelectToken("message");
                    return Utils.CreateJsonResult(-1, message);
                }
            }
            catch (Exception e)
            {
                Utils.LOG("GenKeyPairs: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }
        #endregion 

        #region GEN CSR WITH EXIST KEY
        /// <summary>
        /// Builds a GENERATE_CSR request from a driver list and a certificate and handles the
        /// response exactly as GenKeyPairs does. Result "0" yields the csr field in Base64;
        /// anything else gives -1 with the helper's message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenCSRWithExistKey(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            TkRequest tokenInfo = new TkRequest();

            #region Check input
            try
            {
                tokenInfo.dll_list = parameters[0];
                tokenInfo.cert = parameters[1];
                // The hash is fixed here; no argument can choose another algorithm.
                tokenInfo.hash = "SHA256";
            }
            catch (Exception e)
            {
                Utils.LOG("GetCertInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            if (String.IsNullOrEmpty(tokenInfo.dll_list) || String.IsNullOrEmpty(tokenInfo.cert))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }

            #endregion

            tokenInfo.type = TK_REQUEST_TYPE.GENERATE_CSR.ToString();
            string myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(tokenInfo));
            try
            {
                JToken tokenResult = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));

                if (((string)tokenResult.SelectToken("result")).Equals("0"))
                {
                    var csrString = (string)tokenResult.SelectToken("csr");
                    return Utils.CreateJsonResult(1, null, Convert.ToBase64String(Encoding.UTF8.GetBytes(csrString)));
                }
                else
                {
                    var message = (string)tokenResult.SelectToken("message");
                    return Utils.CreateJsonResult(-1, message);
                }
            }
            catch (Exception e)
            {
                Utils.LOG("GenCSRWithExistKey: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }
        #endregion

        #region IMPORT CERTIFICATE
        /// <summary>
        /// Sends IMPORT_CERT with driver, token serial, certificate and a destroy-old flag. Success
        /// returns code 1 with no data part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ImportCertificate(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            TkRequest tokenInfo = new TkRequest();

            #region Check input
            try
            {
                tokenInfo.dllName = parameters[0];
                tokenInfo.serialNumber = parameters[1];
                tokenInfo.cert = parameters[2];
                // An empty fourth argument defaults the flag to "0", and any non-empty value
                // passes through unchanged. The position must still exist, so a three-element
                // array fails the indexing and returns code 0.
                tokenInfo.destroyOldCert = String.IsNullOrEmpty(parameters[3]) ? "0": parameters[3];
            }
            catch (Exception e)
            {
                Utils.LOG("GetCertInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            if (String.IsNullOrEmpty(tokenInfo.dllName) || String.IsNullOrEmpty(tokenInfo.serialNumber) || String.IsNullOrEmpty(tokenInfo.cert))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }

            #endregion

            tokenInfo.type = TK_REQUEST_TYPE.IMPORT_CERT.ToString();
            string myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(tokenInfo));
            try
            {
                JToken tokenResult = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));

                if (((string)tokenResult.SelectToken("result")).Equals("0"))
                {
                    return Utils.CreateJsonResult(1);
                }
                else
                {
                    var message = (string)tokenResult.SelectToken("message");
                    return Utils.CreateJsonResult(-1, message);
                }
            }
            catch (Exception e)
            {
                Utils.LOG("ImportCertificate: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }
        #endregion

        #region INIT TOKEN
        /// <summary>
        /// Requires driver, token serial, SO PIN and user PIN, all non-empty, and forwards them as
        /// an INIT_TOKEN request. The helper's "result" field alone decides between code 1 and -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string InitToken(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            TkRequest tokenInfo = new TkRequest();

            #region Check input
            try
            {
                tokenInfo.dllName = parameters[0];
                tokenInfo.serialNumber = parameters[1];
                tokenInfo.soPIN = parameters[2];
                tokenInfo.userPIN = parameters[3];
            }
            catch (Exception e)
            {
                Utils.LOG("GetCertInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }
            if (String.IsNullOrEmpty(tokenInfo.dllName) || String.IsNullOrEmpty(tokenInfo.serialNumber) || String.IsNullOrEmpty(tokenInfo.soPIN) || String.IsNullOrEmpty(tokenInfo.userPIN))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }
            #endregion

            tokenInfo.type = TK_REQUEST_TYPE.INIT_TOKEN.ToString();
            string myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(tokenInfo));
            try
            {
                JToken tokenResult = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));

                if (((string)tokenResult.SelectToken("result")).Equals("0"))
                {
                    return Utils.CreateJsonResult(1);
                }
                else
                {
                    var message = (string)tokenResult.SelectToken("message");
                    return Utils.CreateJsonResult(-1, message);
                }
            }
            catch (Exception e)
            {
                Utils.LOG("InitToken: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }
        #endregion

        #region UNLOCK TOKEN
        /// <summary>
        /// Takes the same four arguments and handles the response as InitToken does, differing only
        /// in the UNLOCK_TOKEN request type sent to the helper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UnlockToken(JArray funcArgs)
        {
            var parameters = Utils.JArrayToArray(funcArgs);
            TkRequest tokenInfo = new TkRequest();

            #region Check input
            try
            {
                tokenInfo.dllName = parameters[0];
                tokenInfo.serialNumber = parameters[1];
                tokenInfo.soPIN = parameters[2];
                tokenInfo.userPIN = parameters[3];
            }
            catch (Exception e)
            {
                Utils.LOG("GetCertInfo: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }
            if (String.IsNullOrEmpty(tokenInfo.dllName) || String.IsNullOrEmpty(tokenInfo.serialNumber) || String.IsNullOrEmpty(tokenInfo.soPIN) || String.IsNullOrEmpty(tokenInfo.userPIN))
            {
                return Utils.CreateJsonResult(0, "Param not found!");
            }
            #endregion

            tokenInfo.type = TK_REQUEST_TYPE.UNLOCK_TOKEN.ToString();
            string myResult = Excute(JsonHandle.ConvertObjectToJsonStringIgnoreNull(tokenInfo));
            try
            {
                JToken tokenResult = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(myResult)));

                if (((string)tokenResult.SelectToken("result")).Equals("0"))
                {
                    return Utils.CreateJsonResult(1);
                }
                else
                {
                    var message = (string)tokenResult.SelectToken("message");
                    return Utils.CreateJsonResult(-1, message);
                }
            }
            catch (Exception e)
            {
                Utils.LOG("InitToken: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
        }
        #endregion

        #region CHANGE PIN
        /// <summary>
        /// Changes a PIN in-process through Pkcs11Interop. Arguments are driver, token serial, old
        /// PIN, new PIN and a number cast to TOKEN_PIN; a missing or non-numeric fifth argument
        /// returns code 0. Only the first token whose serial matches is changed, after which 1 is
        /// returned. If no slot matches, -1 comes back with an empty message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ChangePIN(JArray funcArgs)
        {
            
            string dllName = null;
            string tokenSerial = null;
            string oldPIN = null;
            string newPIN = null;
            // This default never reaches the token: parsing either overwrites it or fails and
            // returns early.
            TOKEN_PIN PIN = TOKEN_PIN.SO;
            

            try
            {
                var parameters = Utils.JArrayToArray(funcArgs);
                dllName = parameters[0];
                tokenSerial = parameters[1];
                oldPIN = parameters[2];
                newPIN = parameters[3];
                PIN = (TOKEN_PIN)Int32.Parse(parameters[4]);
              }
            catch (Exception e)
            {
                Utils.LOG("ChangePIN: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            // tokenSerial is required here, so the empty-serial branch of the slot test below
            // never matches everything in this method.
            if (String.IsNullOrEmpty(dllName) || String.IsNullOrEmpty(tokenSerial) || String.IsNullOrEmpty(oldPIN) || String.IsNullOrEmpty(newPIN))
            {
                Utils.LOG("ChangePIN: ", "Param not found!");
                return Utils.CreateJsonResult(0, "Param not found!");
            }

            // Identical old and new PINs are refused with code 0 and a user-facing message, before
            // the token is touched.
            if(oldPIN.Equals(newPIN))
            {
                Utils.LOG("ChangePIN: ", "Mật khẩu mới không được giống mật khẩu cũ! Xin hãy nhập mật khẩu mới!");
                return Utils.CreateJsonResult(0, "Mật khẩu mới không được giống mật khẩu cũ! Xin hãy nhập mật khẩu mới!");
            }


            try
            {
                // The driver name goes through the same system-directory check as certificate
                // listing; a rejected name becomes -1.
                using (Pkcs11 pkcs11 = new Pkcs11(GetSystemDriverPath(dllName), AppType.SingleThreaded))
                {
                    pkcs11.GetInfo();
                    Utils.LOG("ChangePIN: ", "INPUT pkcs11Driver: " + dllName);
                    foreach (Slot slot in pkcs11.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        SlotInfo slotInfo = slot.GetSlotInfo();
                        string strTokenSerial = slot.GetTokenInfo().SerialNumber;
                        if (slotInfo.SlotFlags.TokenPresent && (String.IsNullOrEmpty(tokenSerial) || strTokenSerial.Trim().Equals(tokenSerial) || strTokenSerial.Trim().Replace("-", string.Empty).Equals(tokenSerial)))
                        {
                            TokenInfo tokenInfo = slot.GetTokenInfo();
                            // PKCS#11 allows C_SetPIN only in a read-write session, so a read-only
                            // session would make SetPin fail.
                            using (Session session = slot.OpenSession(SessionType.ReadWrite))
                            {
                                //log the user in...
                                if (PIN == TOKEN_PIN.SO)
                                {
                                    session.Login(CKU.CKU_SO, UTF8Encoding.UTF8.GetBytes(oldPIN));
                                    session.SetPin(UTF8Encoding.UTF8.GetBytes(oldPIN), UTF8Encoding.UTF8.GetBytes(newPIN));
                                }
                                else
                                {
                                    session.Login(CKU.CKU_USER, UTF8Encoding.UTF8.GetBytes(oldPIN));
                                    session.SetPin(UTF8Encoding.UTF8.GetBytes(oldPIN), UTF8Encoding.UTF8.GetBytes(newPIN));
                                }
                                session.Logout();
                                session.CloseSession();
                                // Returning here skips any further matching slots; the using
                                // blocks still dispose the session and the library.
                                return Utils.CreateJsonResult(1, "");


                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LOG("ChangePIN: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
            return Utils.CreateJsonResult(-1, "");

        }
        #endregion

        #region PKCS11 RSA SIGNATURE
        /// <summary>
        /// Instance method. Searches every present token for a certificate whose serial equals
        /// cert's and returns a Pkcs11RsaSignature built from that token's serial, the user PIN as
        /// UTF-8 bytes, the certificate's CKA_ID and SHA256. The first match in slot order wins,
        /// and null is returned when none matches. The Pkcs11 instance here serves only the search;
        /// the signature object is given the library path, not this session.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Pkcs11RsaSignature GetPkcs11Rsa(string pkcs11Driver, string userPin, X509Certificate2 cert)
        {
            try
            {
                string PKCS11_DLL_PATH = System.IO.Path.Combine(System.Environment.SystemDirectory, pkcs11Driver);
                PKCS11_DLL_PATH = pkcs11Driver;
                // The library is opened from pkcs11Driver exactly as passed, without the
                // GetSystemDriverPath check used elsewhere.
                using (Pkcs11 pkcs11 = new Pkcs11(PKCS11_DLL_PATH, AppType.SingleThreaded))
                {
                    pkcs11.GetInfo();
                    foreach (Slot slot in pkcs11.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        SlotInfo slotInfo = slot.GetSlotInfo();
                        if (slotInfo.SlotFlags.TokenPresent)
                        {
                            TokenInfo tokenInfo = slot.GetTokenInfo();
                            using (Session session = slot.OpenSession(SessionType.ReadOnly))
                            {
                                var searchTemplate = new List<ObjectAttribute>()
                                            {
                                                new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                                                new ObjectAttribute(CKA.CKA_TOKEN, true),
                                            };
                                session.FindObjectsInit(searchTemplate);
                                List<ObjectHandle> foundObjects = session.FindAllObjects(searchTemplate);
                                session.FindObjectsFinal();

                                foreach (ObjectHandle objCert in foundObjects)
                                {
                                    List<ObjectAttribute> attributes = session.GetAttributeValue(objCert, new List<CKA>() { CKA.CKA_VALUE, CKA.CKA_ID });
                                    X509Certificate2 signCert = new X509Certificate2(attributes[0].GetValueAsByteArray());
                                    // GetSerialNumberString yields hex; lower-casing both sides
                                    // makes "0A1B" equal "0a1b". Only the serial is compared, not
                                    // the issuer.
                                    if (signCert != null && signCert.GetSerialNumberString().ToLower().Equals(cert.GetSerialNumberString().ToLower()))
                                    {
                                        // The matched object's CKA_ID is read again and handed to
                                        // the signature object; in PKCS#11 this attribute
                                        // conventionally pairs a certificate with its private key.
                                        byte[] ckaId = session.GetAttributeValue(objCert, new List<CKA>() { CKA.CKA_ID })[0].GetValueAsByteArray();
                                        // No login happens in this method, so userPin is not
                                        // checked here.
                                        Pkcs11RsaSignature externalSignature = new Pkcs11RsaSignature(PKCS11_DLL_PATH, tokenInfo.SerialNumber, null, UTF8Encoding.UTF8.GetBytes(userPin), null, ckaId, Net.Pkcs11Interop.PDF.HashAlgorithm.SHA256);
                                        session.CloseSession();
                                        return externalSignature;
                                    }
                                }
                                session.CloseSession();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return null;
        }
        #endregion

        #region CHECK LOGIN
        /// <summary>
        /// Checks a PIN by logging in to the first token with a matching serial and logging
        /// straight out, leaving the token unchanged. Arguments are driver, serial, PIN and a
        /// PIN-type number. Code 1 means the login worked. -1 carries the driver's error, such as
        /// an incorrect PIN. -1 with an empty message means no token matched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CheckLogin(JArray funcArgs)
        {
            string dllName = null;
            string tokenSerial = null;
            string userPIN = null;
            TOKEN_PIN PIN = TOKEN_PIN.USER;


            try
            {
                var parameters = Utils.JArrayToArray(funcArgs);
                dllName = parameters[0];
                tokenSerial = parameters[1];
                userPIN = parameters[2];
                PIN = (TOKEN_PIN)Int32.Parse(parameters[3]);
            }
            catch (Exception e)
            {
                Utils.LOG("CheckLogin: ", e.Message);
                return Utils.CreateJsonResult(0, e.Message);
            }

            if (String.IsNullOrEmpty(dllName) || String.IsNullOrEmpty(tokenSerial) || String.IsNullOrEmpty(userPIN))
            {
                Utils.LOG("CheckLogin: ", "Param not found!");
                return Utils.CreateJsonResult(0, "Param not found!");
            }


            try
            {
                using (Pkcs11 pkcs11 = new Pkcs11(GetSystemDriverPath(dllName), AppType.SingleThreaded))
                {
                    pkcs11.GetInfo();
                    Utils.LOG("CheckLogin: ", "INPUT pkcs11Driver: " + dllName);
                    foreach (Slot slot in pkcs11.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        SlotInfo slotInfo = slot.GetSlotInfo();
                        string strTokenSerial = slot.GetTokenInfo().SerialNumber;
                        if (slotInfo.SlotFlags.TokenPresent && (String.IsNullOrEmpty(tokenSerial) || strTokenSerial.Trim().Equals(tokenSerial) || strTokenSerial.Trim().Replace("-", string.Empty).Equals(tokenSerial)))
                        {
                            TokenInfo tokenInfo = slot.GetTokenInfo();
                            // A read-write session is needed because PKCS#11 does not let the
                            // security officer log in from a read-only session.
                            using (Session session = slot.OpenSession(SessionType.ReadWrite))
                            {
                                //log the user in...
                                if (PIN == TOKEN_PIN.SO)
                                {
                                    session.Login(CKU.CKU_SO, UTF8Encoding.UTF8.GetBytes(userPIN));
                                }
                                else
                                {
                                    session.Login(CKU.CKU_USER, UTF8Encoding.UTF8.GetBytes(userPIN));
                                }
                                session.Logout();
                                session.CloseSession();
                                // The first matching token decides the outcome; other tokens with
                                // the same serial are not tried.
                                return Utils.CreateJsonResult(1, "");


                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LOG("ChangePIN: ", e.Message);
                return Utils.CreateJsonResult(-1, e.Message);
            }
            return Utils.CreateJsonResult(-1, "");

        }
        #endregion
    }
}
