/*
 * Negative error codes for an expired or an invalid token.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
    public enum ErrorCode
    {
        TokenExpired = -1,
        InvalidToken = -4

    }
}
