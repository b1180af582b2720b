namespace SmtpOpsu
{
    /// <summary>
    /// One direction (read or write) of a TLS session: the cipher suite it runs (connection), its
    /// cipher key and IV, the record HMAC key and the MAC key, as TlsSession hands them on.
    /// </summary>
    internal sealed class SessionState
    {
        internal CipherSuite connection;

        /// <summary>
        /// A direction is active once it has its cipher suite.
        /// </summary>
        internal bool IsEnabled()
        {
            return connection != null;
        }

        internal void Exchange(byte[] key, byte[] iv)
        {
            connection.SetKeyAndIv(key, iv);
        }

        internal void Write(byte[] key)
        {
            connection.SetHashKey(key);
        }

        internal void Send(byte[] key)
        {
            connection.SetMacKey(key);
        }
    }
}
