/*
 * Sealed exception that hands its numeric code and message to HttpOpsException unchanged.
 */
namespace HttpOpsl
{
    internal sealed class ErrorMessage : HttpOpsException
    {
        public ErrorMessage(int code, string message) : base(code, message)
        {
        }
    }
}
