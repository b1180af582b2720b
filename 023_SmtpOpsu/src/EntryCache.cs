using System.Text;

namespace SmtpOpsu
{
    /// <summary>
    /// The TLS session cache a secure stream is handed through SetIgnored; nothing is looked up in
    /// it. Also holds the keyed encoding helper the PKCS#12 key derivation takes its password
    /// bytes from (big-endian UTF-16, the BMPString form).
    /// </summary>
    internal sealed class EntryCache
    {
        internal static Encoding GetEncoding(int key1, int key2)
        {
            if ((key1 ^ key2) - 50 == 0)
            {
                return Encoding.BigEndianUnicode;
            }
            return null;
        }
    }

    /// <summary>
    /// One TLS session cache entry: a key and its value (the client and server randoms of a
    /// session, as TlsSession builds it).
    /// </summary>
    internal sealed class CacheEntry
    {
        internal byte[] Key;

        internal byte[] Value;

        internal CacheEntry(byte[] key, byte[] value)
        {
            Key = key;
            Value = value;
        }
    }
}
