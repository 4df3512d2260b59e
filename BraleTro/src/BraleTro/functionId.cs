/*
 * Declares an internal enum naming the operations offered, covering CMS, hash and XML signing,
 * plus token, PIN, key, CSR, certificate and license handling.
 */
using System.Security.Cryptography.X509Certificates;
using BraleTro.Interface;
using BraleTro.Signature;
using Net.Pkcs11Interop.PDF;
using System.Security.Cryptography;

namespace BraleTro
{
    internal enum functionId
    {
        /// <summary>
        /// Values count up from 0 in declaration order, so inserting or reordering members shifts
        /// the numbers of every member after that point.
        /// </summary>
        signCms,
        signHash,
        setLicenseKey,
        checkPlugin,
        getVersion,
        getTokenInfo,
        getCertInfo,
        initToken,
        unlockToken,
        generateKey,
        importCert,
        generateCsrWithExistKey,
        generateCsrWithNewKey,
        changePIN,
        checkLoginToken,
        signXml
    }
}
