using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// The key expansions TlsSession.ComputePrfForVersion picks by protocol version and hash
    /// variant: the TLS 1.0/1.1 PRF (MD5 and SHA-1 expansions of the two secret halves, XORed),
    /// the TLS 1.2 PRF over HMAC-SHA256 (hash variant 1) and HMAC-SHA384 (hash variant 2), and the
    /// SSL 3.0 derivation, under the names TlsSession calls.
    /// </summary>
    internal static class KeyDerivation
    {
        public static byte[] DeriveKeyXor(byte[] secret, byte[] seed, int size)
        {
            // Each half takes ceil(length/2) bytes, so for an odd length they share the middle byte.
            int half = (secret.Length + 1) / 2;
            byte[] first = new byte[half];
            byte[] second = new byte[half];
            Array.Copy(secret, 0, first, 0, half);
            Array.Copy(secret, secret.Length - half, second, 0, half);
            byte[] result = Expand("MD5", first, seed, size);
            byte[] sha1Part = Expand("SHA1", second, seed, size);
            for (int i = 0; i < size; i++)
            {
                result[i] ^= sha1Part[i];
            }
            return result;
        }

        public static byte[] DeriveKeyMd5(byte[] secret, byte[] seed, int size)
        {
            return Expand("SHA256", secret, seed, size);
        }

        public static byte[] DeriveKeyHmacSha1(byte[] secret, byte[] seed, int size)
        {
            return Expand("SHA384", secret, seed, size);
        }

        /// <summary>
        /// SSL 3.0: MD5(secret, SHA1("A", secret, seed)), then "BB", "CCC" and so on, until size
        /// bytes are made.
        /// </summary>
        public static byte[] DeriveKeyPkcs12(byte[] secret, byte[] seed, int size)
        {
            HashAlgorithm md5 = ArrayZeroer.CreateHashAlgorithm("MD5");
            HashAlgorithm sha1 = ArrayZeroer.CreateHashAlgorithm("SHA1");
            byte[] result = new byte[size];
            for (int round = 1, offset = 0; offset < size; round++)
            {
                byte[] letters = new byte[round];
                for (int i = 0; i < round; i++)
                {
                    letters[i] = (byte)('A' + round - 1);
                }
                sha1.Initialize();
                sha1.TransformBlock(letters, 0, letters.Length, letters, 0);
                sha1.TransformBlock(secret, 0, secret.Length, secret, 0);
                sha1.TransformFinalBlock(seed, 0, seed.Length);
                md5.Initialize();
                md5.TransformBlock(secret, 0, secret.Length, secret, 0);
                md5.TransformFinalBlock(sha1.Hash, 0, sha1.Hash.Length);
                int count = Math.Min(md5.Hash.Length, size - offset);
                Array.Copy(md5.Hash, 0, result, offset, count);
                offset += count;
            }
            return result;
        }

        /// <summary>
        /// P_hash: A(i) = HMAC(A(i-1)) with A(0) the seed, output HMAC(A(i), seed) cut to size bytes.
        /// </summary>
        private static byte[] Expand(string hashName, byte[] secret, byte[] seed, int size)
        {
            KeyedHashAlgorithm hmac = ArrayZeroer.CreateKeyedHash(hashName);
            ArrayZeroer.SetHmacKey(hmac, secret);
            byte[] result = new byte[size];
            byte[] chain = seed;
            for (int offset = 0; offset < size;)
            {
                chain = hmac.ComputeHash(chain);
                byte[] input = new byte[chain.Length + seed.Length];
                Array.Copy(chain, input, chain.Length);
                Array.Copy(seed, 0, input, chain.Length, seed.Length);
                byte[] block = hmac.ComputeHash(input);
                int count = Math.Min(block.Length, size - offset);
                Array.Copy(block, 0, result, offset, count);
                offset += count;
            }
            return result;
        }
    }
}
