/*
 * Sealed ConnectionException subtype that passes a code and message, optionally with an inner
 * exception, to its base.
 */
namespace QuadeRix
{
    internal sealed class RasDialException : ConnectionException
    {
        internal RasDialException(int code, string message) : base(code, message) {}
        /// <summary>
        /// Takes the inner exception as its first argument, ahead of code and message.
        /// </summary>
        internal RasDialException(System.Exception inner, int code, string message) : base(inner, code, message) {}
    }
}
