/*
 * Holds RC4 entry points that always throw, plus small generic forwarders to standard library
 * calls. Each RC4 method throws a plain Exception saying that RC4 needs UseCryptoAPI, without
 * touching its arguments. The helpers each make one call on their first argument: writing a byte,
 * testing a string suffix, closing a stream, decoding bytes into chars, or importing RSA
 * parameters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SyleNia
{
    internal sealed class Rc4Stubs
    {
        public static byte[] DecryptRc4(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static byte[] EncryptRc4(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static void EncryptStreamRc4(byte[] prefix, ByteStream input, ByteStream output, byte[] key, HashAlgorithm[] hashes)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static void CopyRc4Stream(ByteStream input, ByteStream output, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static int GetRc4Length(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        internal static void WriteByteTo<T0>(T0 stream, byte value, char first, char second) where T0 : Stream
        {
            stream.WriteByte(value);
        }

        /// <summary>
        /// Both arguments are cast with as. A non-string text becomes null and the call throws
        /// NullReferenceException; a non-string suffix becomes null and EndsWith throws
        /// ArgumentNullException. The comparison uses the current culture.
        /// </summary>
        internal static bool EndsWithValue<T0, T1>(T0 text, T1 suffix, short first, short second) where T0 : class where T1 : class
        {
            return (text as string).EndsWith(suffix as string);
        }

        internal static void CloseStream<T0>(T0 stream, short first, short second) where T0 : Stream
        {
            stream.Close();
        }

        /// <summary>
        /// Returns the number of chars written starting at charIndex; chars must have room for
        /// them, or Encoding.GetChars throws.
        /// </summary>
        internal static int DecodeChars<T0>(T0 encoding, byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex, short first, short second) where T0 : Encoding
        {
            return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        /// <summary>
        /// ImportParameters replaces the key held by rsa with the given parameters.
        /// </summary>
        internal static void ImportRsaKey<T0>(T0 rsa, RSAParameters parameters, int first, short second) where T0 : RSA
        {
            rsa.ImportParameters(parameters);
        }
    }
}
