/*
 * Tests the signing calls. StoreCertificate makes a one-off RSA certificate with openssl and loads
 * it and its private key into the current user's "My" store with Mono's certmgr; it removes the
 * certificate on dispose. SignTests opens the gate and calls id 0 (CMS) and id 15 (XML) with
 * base64 data and the certificate's serial number. The results are checked with .NET's SignedCms
 * and SignedXml. Failing input gets code 0 for a missing argument, 4 for data that cannot be read
 * and 5 for an unknown serial.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;
using static BraleTro.Tests.Helpers;

namespace BraleTro.Tests
{
    /// <summary>
    /// A certificate with its private key in the current user's "My" store, put there as Mono keeps keys.
    /// </summary>
    public class StoreCertificate : IDisposable
    {
        /// <summary>
        /// Set by the constructor and removed from the store by Dispose; it is loaded from the .cer
        /// file, so this object carries no private key itself.
        /// </summary>
        public X509Certificate2 Certificate;

        public StoreCertificate()
        {
            // Mono's certmgr keeps no key that has a CRT number one byte short, so such a key is made anew.
            for (var tries = 0; tries < 10 && (Certificate == null || !InStore().HasPrivateKey); tries++)
            {
                // Removes the previous try's certificate so that failed tries do not pile up in
                // the store; on the first pass Certificate is null and nothing is removed.
                Dispose();
                var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                // -nodes leaves the key unencrypted so that the next steps need no passphrase.
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=Signer -days 2", dir);
                Run("openssl", "x509 -in cert.pem -outform der -out cert.cer", dir);
                // The PFX password "test" must match the -p test given to certmgr below.
                Run("openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", dir);
                // The certificate is added first, and the key is then imported from the PFX.
                Run("certmgr", "-add -c My cert.cer", dir);
                Run("certmgr", "-importKey -c -p test My cert.pfx", dir);
                Certificate = new X509Certificate2(Path.Combine(dir, "cert.cer"));
                Directory.Delete(dir, true);
            }
        }

        private X509Certificate2 InStore()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // The loop checks the store's copy by thumbprint, because that copy is the one
                // that shows whether the key was kept.
                return store.Certificates.Find(X509FindType.FindByThumbprint, Certificate.Thumbprint, false)[0];
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                if (Certificate != null)
                {
                    store.Remove(Certificate);
                }
            }
        }
    }

    public class SignTests : IClassFixture<StoreCertificate>
    {
        private readonly X509Certificate2 _cert;

        public SignTests(StoreCertificate storeCertificate)
        {
            _cert = storeCertificate.Certificate;
            // xUnit makes a new instance for each test, so the gate is opened before every test.
            OpenGate();
        }

        [Fact]
        public void SignCmsAnswersAnAttachedSignatureThatVerifies()
        {
            var data = Encoding.UTF8.GetBytes("data to sign");
            // The serial is sent in lower case, so the test also shows that id 0 finds the
            // certificate in spite of case.
            var result = Result(Call(0, Convert.ToBase64String(data), _cert.SerialNumber.ToLower()));
            Assert.Equal(1, (int)result["code"]);
            var cms = new SignedCms();
            cms.Decode(Convert.FromBase64String((string)result["data"]));
            // true checks the signature alone, without building a chain for the test certificate.
            cms.CheckSignature(true);
            // The content is attached, so the decoded CMS holds the original bytes.
            Assert.Equal(data, cms.ContentInfo.Content);
            Assert.Equal(_cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
            // This OID is SHA-256.
            Assert.Equal("2.16.840.1.101.3.4.2.1", cms.SignerInfos[0].DigestAlgorithm.Value);
        }

        [Fact]
        public void SignXmlAppendsAnEnvelopedSignatureThatVerifies()
        {
            var xml = "<invoice id=\"7\"><total>10</total></invoice>";
            var result = Result(Call(15, Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)), _cert.SerialNumber));
            Assert.Equal(1, (int)result["code"]);
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String((string)result["data"])));
            // The signature is appended as the last child of the root element, which is an
            // enveloped signature.
            Assert.Equal("Signature", document.DocumentElement.LastChild.LocalName);
            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)document.DocumentElement.LastChild);
            // true again checks only the signature against the given certificate.
            Assert.True(signedXml.CheckSignature(_cert, true));
        }

        [Fact]
        public void SigningFailuresAnswerTheirCodes()
        {
            // With only the data argument, the missing serial gives code 0 before anything is
            // decoded.
            Assert.Equal("{\"code\":0,\"desc\":\"Param not found!\"}&cb", Call(0, Convert.ToBase64String(new byte[] { 1 })));
            // Text that is not base64 gives code 4.
            Assert.Equal(4, (int)Result(Call(0, "not base64!", _cert.SerialNumber))["code"]);
            // "<open>" is decoded but is not well-formed XML, which also gives code 4.
            Assert.Equal(4, (int)Result(Call(15, Convert.ToBase64String(Encoding.UTF8.GetBytes("<open>")), _cert.SerialNumber))["code"]);
            // A serial that matches no certificate in the store gives code 5.
            Assert.Equal(5, (int)Result(Call(15, "AA==", "0BADC0FFEE"))["code"]);
        }
    }
}
