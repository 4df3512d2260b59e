// Stand-in for Net.Pkcs11Interop.PDF.Pkcs11RsaSignature (no registry serves Pkcs11Interop.PDF): the constructor
// that TokenHanlde.GetPkcs11Rsa calls, keeping what it is given. It takes the project's own HashAlgorithm, so it
// compiles into BraleTro.
namespace Net.Pkcs11Interop.PDF
{
    public class Pkcs11RsaSignature
    {
        private readonly string _libraryPath;
        private readonly string _tokenSerial;
        private readonly string _tokenLabel;
        private readonly byte[] _pin;
        private readonly string _ckaLabel;
        private readonly byte[] _ckaId;
        private readonly HashAlgorithm _hashAlgorithm;

        public Pkcs11RsaSignature(string libraryPath, string tokenSerial, string tokenLabel, byte[] pin, string ckaLabel, byte[] ckaId, HashAlgorithm hashAlgorithm)
        {
            _libraryPath = libraryPath;
            _tokenSerial = tokenSerial;
            _tokenLabel = tokenLabel;
            _pin = pin;
            _ckaLabel = ckaLabel;
            _ckaId = ckaId;
            _hashAlgorithm = hashAlgorithm;
        }
    }
}
