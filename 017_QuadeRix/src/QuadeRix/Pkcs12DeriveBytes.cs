/*
 * Builds a mask of any requested length by hashing the seed followed by a 4-byte big-endian
 * counter that starts at zero. It joins the digests until the mask is full. The hash name starts
 * as SHA1 and can be changed, but not to null.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
    internal sealed class Pkcs12DeriveBytes : CollectionFactory {
        private CDataMySqlProvider.ProviderInfo hashInfo = new CDataMySqlProvider.ProviderInfo();
        public Pkcs12DeriveBytes() {
            Pkcs12DeriveBytes owner = this;
            owner.hashInfo.Value = "SHA1";
        }
        public string GetHashName() {
            return hashInfo.Value;
        }
        public void SetHashName(string value) {
            if (value == null)
                throw new ArgumentNullException("value");
            Pkcs12DeriveBytes owner = this;
            owner.hashInfo.Value = value;
        }
        public string HashName {
            get { return GetHashName(); }
            set { SetHashName(value); }
        }
        public override byte[] GetBytes(byte[] seed, int length) {
            if (seed == null)
                throw new ArgumentNullException("rgbSeed");
            // A length of zero returns an empty array without hashing anything.
            if (length < 0)
                throw new Exception("Argument cannot be neagtive (cbReturn).");
            byte[] mask = new byte[length];
            HashAlgorithm hash = (HashAlgorithm)CryptoConfig.CreateFromName(hashInfo.Value, null);
            byte[] counterBytes = new byte[4];
            int hashLength = hash.HashSize / 8;
            int counter = 0;
            int offset = 0;
            while (offset < length) {
                // Counter 1 is written as 00 00 00 01, with the most significant byte first.
                counterBytes[0] = (byte)(counter >> 24);
                counterBytes[1] = (byte)(counter >> 16);
                counterBytes[2] = (byte)(counter >> 8);
                counterBytes[3] = (byte)counter;
                hash.TransformBlock(seed, 0, seed.Length, null, 0);
                hash.TransformFinalBlock(counterBytes, 0, 4);
                byte[] digest = hash.Hash;
                // The last digest is cut short: SHA-1 with length 30 copies 20 bytes, then 10.
                int count = hashLength > length - offset ? length - offset : hashLength;
                ArrayUtil.A(digest, 0, mask, offset, count);
                // Initialize resets the hash so the next counter's digest starts fresh. offset
                // then advances by a full digest even after a short final copy, which ends the
                // loop.
                hash.Initialize();
                counter++;
                offset += hashLength;
            }
            return mask;
        }
    }
}
