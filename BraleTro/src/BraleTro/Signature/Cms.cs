using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace BraleTro.Signature
{
    /// <summary>
    /// Signs data as CMS, content attached, with a certificate of the current user's personal store.
    /// </summary>
    public class Cms
    {
        public static string Sign(JArray funcArgs)
        {
            byte[] data;
            X509Certificate2 cert;
            var error = ReadArgs(funcArgs, out data, out cert);
            if (error != null)
            {
                return error;
            }
            try
            {
                var signedCms = new SignedCms(new ContentInfo(data), false);
                signedCms.ComputeSignature(new CmsSigner(cert) { DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1") });
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigSuccess, null, Convert.ToBase64String(signedCms.Encode()));
            }
            catch (Exception e)
            {
                Utils.LOG("Cms.Sign: ", e.Message);
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigFailed, e.Message);
            }
        }

        /// <summary>
        /// ARGS[0] is the data as base64, ARGS[1] the serial number of a certificate in the current user's
        /// "My" store that holds its private key. Returns the failure reply, or null when both were found.
        /// </summary>
        internal static string ReadArgs(JArray funcArgs, out byte[] data, out X509Certificate2 cert)
        {
            data = null;
            cert = null;
            var parameters = Utils.JArrayToArray(funcArgs);
            if (parameters.Count < 2 || String.IsNullOrEmpty(parameters[0]) || String.IsNullOrEmpty(parameters[1]))
            {
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigInvalidParameters, "Param not found!");
            }
            try
            {
                data = Convert.FromBase64String(parameters[0]);
            }
            catch (FormatException e)
            {
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigBadInput, e.Message);
            }
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindBySerialNumber, parameters[1], false);
                if (found.Count == 0)
                {
                    return Utils.CreateJsonResult((int)SIGN_RESULT.sigNotFoundCert, "Certificate not found!");
                }
                cert = found[0];
            }
            if (!cert.HasPrivateKey)
            {
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigNotFoundPrvKey, "Private key not found!");
            }
            return null;
        }
    }
}
