using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Blowfish decryptor (encryption algorithm 1 of the S3 and Glacier clients), and the flush
    /// helper the vCard writer calls.
    /// </summary>
    internal sealed class WriterHelper : BlockEngineDecryptor
    {
        internal WriterHelper(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.BlowfishEngine(), new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv, mode, padding)
        {
        }

        internal static void y<T0>(T0 writer, int key1, int key2) where T0 : System.IO.TextWriter
        {
            writer.Flush();
        }
    }
}
