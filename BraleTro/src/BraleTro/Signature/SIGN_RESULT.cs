/*
 * Lists signing outcomes as fixed integer codes: 1 means success, -1 means general failure, 0
 * means invalid parameters, and higher values give specific reasons.
 */
namespace BraleTro.Signature
{
    public enum SIGN_RESULT
    {
        sigFailed = -1,
        sigInvalidParameters = 0,
        sigSuccess = 1,
        sigUserCancel = 2,
        sigNotFoundPrvKey = 3,
        sigBadInput = 4,
        sigNotFoundCert = 5
    }
}
