/*
 * Exception type holding a message and an optional inner exception, plus a small helper that
 * upper-cases text.
 */
namespace nsoftware.Sys.Internal.Public
{
    using System;

    public class NSSystemException : Exception
    {
        /// <summary>
        /// Chains to the two-argument form with a null inner exception.
        /// </summary>
        public NSSystemException(string message) : this(null, message)
        {
        }

        public NSSystemException(Exception e, string message) : base(message, e)
        {
        }

        internal static string P(string text, int reserved1, int reserved2)
        {
            // Uses the current culture; a null text throws NullReferenceException.
            return text.ToUpper();
        }

        public string GetMessage()
        {
            return base.Message;
        }
    }
}
