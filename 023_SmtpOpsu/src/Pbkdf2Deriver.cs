/*
 * Implements PBKDF2 over a keyed hash: each output block is the XOR of iterated HMAC values seeded
 * with the salt and a block index. Callers set the hash name, password, salt, iteration count and
 * key length in bits, then call DeriveKeyBytes. That method creates the keyed hash from the name
 * and passes everything to DeriveKey. The hash name and password live in the settings object,
 * whose Secondary member also receives the result.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// PBKDF2 key derivation based on a keyed hash algorithm.
    /// </summary>
    internal sealed class Pbkdf2Deriver
    {
        private byte[] salt;

        private int iterationCount;

        /// <summary>
        /// Length of the derived key in bits, not bytes; DeriveKey divides it by 8.
        /// </summary>
        private int derivedKeyLength;

        private RegistryStoreHandler.DerivationSettings settings;

        public string GetHashName()
        {
            return settings.Label as string;
        }

        public void SetHashName(string value)
        {
            settings.Label = value;
        }

        public byte[] GetPassword()
        {
            return settings.Primary as byte[];
        }

        public void SetPassword(byte[] value)
        {
            settings.Primary = value;
        }

        public byte[] GetSalt()
        {
            return salt;
        }

        public void SetSalt(byte[] value)
        {
            salt = value;
        }

        public int GetIterationCount()
        {
            return iterationCount;
        }

        public void SetIterationCount(int value)
        {
            iterationCount = value;
        }

        public int GetDerivedKeyLength()
        {
            return derivedKeyLength;
        }

        public void SetDerivedKeyLength(int value)
        {
            derivedKeyLength = value;
        }

        public byte[] DeriveKeyBytes()
        {
            return DeriveKey(ArrayZeroer.CreateKeyedHash(GetHashName()), GetPassword(), GetSalt(), GetIterationCount(), GetDerivedKeyLength());
        }

        /// <summary>Derives a key of the given length in bits.</summary>
        public byte[] DeriveKey(KeyedHashAlgorithm hmac, byte[] password, byte[] saltBytes, int iterations, int keyLength)
        {
            // Bits become bytes here, and a bit count that is not a multiple of 8 is truncated, so
            // 100 bits yields 12 bytes.
            keyLength /= 8;
            int hashLength = ArrayZeroer.GetHashSize((HashAlgorithm)hmac) / 8;
            settings.Secondary = new byte[keyLength];

            // Output is limited to 2^32 - 1 hash-sized blocks, because the block index is written
            // as four bytes.
            if (keyLength > (Math.Pow(2d, 32d) - 1d) * hashLength)
            {
                throw new SmtpException(200, "derived key too long");
            }

            if (password == null)
            {
                password = EmptyBytes;
            }

            if (saltBytes == null)
            {
                saltBytes = EmptyBytes;
            }

            // Whole blocks are computed and the tail is discarded. SHA1 (20 bytes) with a 32-byte
            // key needs 2 blocks, fills a 40-byte buffer and keeps the first 32 bytes.
            int blockCount = CeilDiv(keyLength, hashLength);
            byte[] buffer = new byte[blockCount * hashLength];
            int offset = 0;
            for (int index = 0; index < blockCount; index++)
            {
                ComputeBlock(hmac, password, saltBytes, iterations, index, buffer, offset);
                offset += hashLength;
            }

            NetHelper.CopyBytes(buffer, 0, settings.Secondary, 0, keyLength);
            return settings.Secondary as byte[];
        }

        private static void ComputeBlock(KeyedHashAlgorithm hmac, byte[] password, byte[] saltBytes, int iterations, int index, byte[] output, int outputOffset)
        {
            // Block indexes are 1-based in the salt suffix, so the loop's 0 becomes 1, written
            // big-endian after the salt.
            index++;
            byte[] data = new byte[saltBytes.Length + 4];
            NetHelper.CopyBytes(saltBytes, 0, data, 0, saltBytes.Length);
            data[saltBytes.Length] = (byte)((index & 4278190080L) >> 24);
            data[saltBytes.Length + 1] = (byte)((index & 16711680) >> 16);
            data[saltBytes.Length + 2] = (byte)((index & 65280) >> 8);
            data[saltBytes.Length + 3] = (byte)(index & 255);

            byte[] block = new byte[ArrayZeroer.GetHashSize((HashAlgorithm)hmac) / 8];
            // Every round rekeys the HMAC with the password and hashes the previous output,
            // starting from salt plus index. All round outputs are XORed into block, which starts
            // at zero, so an iterations value of 0 leaves the block all zeros.
            for (int round = 0; round < iterations; round++)
            {
                SetOfEncoder.InitializeHash<HashAlgorithm>(hmac, 547, 518);
                ArrayZeroer.SetHmacKey(hmac, password);
                BlockEncryptor2.TransformFinal<HashAlgorithm>(hmac, data, 0, data.Length, 878, 791);
                data = (byte[])ArrayZeroer.GetHashValue((HashAlgorithm)hmac);
                XorInto(block, data);
            }

            NetHelper.CopyBytes(block, 0, output, outputOffset, block.Length);
        }

        private static void XorInto(byte[] target, byte[] source)
        {
            for (int i = 0; i < target.Length; i++)
            {
                target[i] ^= source[i];
            }
        }

        private int CeilDiv(int value, int divisor)
        {
            // Ceiling division for positive divisors: 32 / 20 gives 1, plus 1 for the remainder,
            // so 2.
            int result = value / divisor + (value % divisor > 0 ? 1 : 0);
            return result;
        }

        /// <summary>
        /// Defaults to HMACSHA1 with an empty password and an empty salt; the iteration count and
        /// key length stay 0 until set.
        /// </summary>
        public Pbkdf2Deriver()
        {
            settings = new RegistryStoreHandler.DerivationSettings();
            settings.Label = "HMACSHA1";
            settings.Primary = new byte[0];
            salt = new byte[0];
        }

        private static byte[] EmptyBytes = new byte[0];
    }
}
