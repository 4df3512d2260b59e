/*
 * Takes the same two arguments as the CMS signer, parses the decoded bytes as UTF-8 XML, and signs
 * the whole document with an enveloped XML-DSig signature whose KeyInfo carries the certificate.
 * The signed document comes back base64 encoded in the JSON reply. Bad XML gives sigBadInput, and
 * any signing error is logged and gives sigFailed.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace BraleTro.Signature
{
    /// <summary>
    /// Signs a whole XML document with an enveloped signature appended to its root element.
    /// </summary>
    public class Xml
    {
        public static string Sign(JArray funcArgs)
        {
            byte[] data;
            X509Certificate2 cert;
            var error = Cms.ReadArgs(funcArgs, out data, out cert);
            if (error != null)
            {
                return error;
            }
            // Whitespace is kept so the digest covers the text as received; a verifier that keeps
            // whitespace would otherwise compute a different digest.
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(Encoding.UTF8.GetString(data));
            }
            catch (XmlException e)
            {
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigBadInput, e.Message);
            }
            try
            {
                var signedXml = new SignedXml(document) { SigningKey = cert.PrivateKey };
                // An empty URI refers to the whole document. The enveloped transform leaves the
                // Signature element out of the digest, so it can be appended to the root
                // afterwards.
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert));
                signedXml.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigSuccess, null, Convert.ToBase64String(Encoding.UTF8.GetBytes(document.OuterXml)));
            }
            catch (Exception e)
            {
                Utils.LOG("Xml.Sign: ", e.Message);
                return Utils.CreateJsonResult((int)SIGN_RESULT.sigFailed, e.Message);
            }
        }
    }
}
