/*
 * Subclasses MailSession, passing the optional handler straight to the base; its static helper
 * fills a buffer from a given Random.
 */
namespace SmtpOpsu
{
    internal class SecureMailSession : MailSession
    {
    	internal static void FillRandomBytes<T0>(T0 a, byte[] buffer, char c, char d) where T0 : System.Random { a.NextBytes(buffer); }

        public SecureMailSession()
            : this((IMailSessionHandler)null)
        {
        }

        public SecureMailSession(IMailSessionHandler handler)
            : base(handler)
        {
        }
    }
}
