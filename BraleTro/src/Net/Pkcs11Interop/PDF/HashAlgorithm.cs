/*
 * Lists four SHA-family digest choices, numbered implicitly from 0 to 3 in the order shown.
 */
namespace Net.Pkcs11Interop.PDF
{
    public enum HashAlgorithm
    {
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }
}
