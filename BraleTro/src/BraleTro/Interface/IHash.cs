/*
 * Declares a two-choice hash algorithm enum and a signer contract that returns a hash as Base64,
 * checks a signed hash, and signs.
 */
namespace BraleTro.Interface
{
    public enum HASHSIGNER_ALGORITHM
    {
        SHA1,
        SHA256
    }
    

    public interface HashSigner
    {
        string GetSecondHashAsBase64();

        bool CheckHashSignature(string signedHashBase64);
        byte[] Sign(string signedHashBase64);
    }
}
