namespace SmtpOpsu
{
    /// <summary>
    /// Adds nothing to MailSession; both constructors only pass the handler through.
    /// </summary>
    internal class SecureMailSession : MailSession
    {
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
