/*
 * Computes an HMAC with a 64-byte block. NormalizeHmacKey first turns any key into exactly 64
 * bytes. ComputeHmac then hashes the inner padded key with the data, and the outer padded key with
 * that inner result, each through HashComputer.C with the given algorithm.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal class HmacBase2
    {
        private const int BlockSize = 64;
        /// <summary>
        /// 54 and 92 are the standard HMAC inner and outer pad bytes, 0x36 and 0x5C.
        /// </summary>
        private const int InnerPad = 54;
        private const int OuterPad = 92;
        internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] key, byte[] data)
        {
            int i;
            byte[] array = new byte[HmacBase2.BlockSize];
            // key is read at indexes 0 to 63, so it must be a key already made 64 bytes long by
            // NormalizeHmacKey.
            for (i = 0; i < HmacBase2.BlockSize; i++)
            {
                array[i] = (byte)(key[i] ^ HmacBase2.InnerPad);
            }
            byte[] array2 = new byte[HmacBase2.BlockSize];
            for (i = 0; i < HmacBase2.BlockSize; i++)
            {
                array2[i] = (byte)(key[i] ^ HmacBase2.OuterPad);
            }
            byte[] array3 = new byte[HmacBase2.BlockSize + data.Length];
            Buffer.BlockCopy(array, 0, array3, 0, HmacBase2.BlockSize);
            Buffer.BlockCopy(data, 0, array3, HmacBase2.BlockSize, data.Length);
            byte[] array4 = HashComputer.C<HashAlgorithm>(hash, array3, 599, 514);
            byte[] array5 = new byte[HmacBase2.BlockSize + array4.Length];
            Buffer.BlockCopy(array2, 0, array5, 0, HmacBase2.BlockSize);
            Buffer.BlockCopy(array4, 0, array5, HmacBase2.BlockSize, array4.Length);
            byte[] result = HashComputer.C<HashAlgorithm>(hash, array5, 549, 624);
            return result;
        }
        internal static byte[] NormalizeHmacKey(HashAlgorithm hash, byte[] key)
        {
            // Longer keys are hashed first. Shorter ones are zero-padded, so a 10-byte key becomes
            // those 10 bytes followed by 54 zeros.
            if (key.Length > HmacBase2.BlockSize)
            {
                key = HashComputer.C<HashAlgorithm>(hash, key, 48, 101);
            }
            byte[] array = new byte[HmacBase2.BlockSize];
            Buffer.BlockCopy(key, 0, array, 0, Math.Min(HmacBase2.BlockSize, key.Length));
            return array as byte[];
        }
    }
}
