/*
 * Defines token enums for which PIN an operation targets, which kind of token request is made, and
 * the result code it returns.
 */
namespace BraleTro.Token
{
    public enum TOKEN_PIN
    {
        SO,
        USER
    }

    public enum TK_REQUEST_TYPE
    {
        TOKEN_INFO,
        GENERATE_KEY,
        GENERATE_CSR,
        IMPORT_CERT,
        INIT_TOKEN,
        UNLOCK_TOKEN
    }

    public enum TOKEN_RESULT
    {
        tkInvalidParameters = 0,
        tkSuccess = 1,
        tkFailed = -1
    }
}
