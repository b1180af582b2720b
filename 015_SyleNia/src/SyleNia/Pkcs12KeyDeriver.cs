/*
 * Expands a seed into cbReturn bytes by hashing the seed followed by a 4-byte big-endian counter
 * that starts at 0. The digests are concatenated and the last one is cut to fit. The hash name
 * defaults to SHA1, the setter rejects null, and Transform reads the name on every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security;

namespace SyleNia
{
    sealed class Pkcs12KeyDeriver:BlockTransform
    {
        string alg;

        public Pkcs12KeyDeriver()
        {
            alg = "SHA1";
        }
        public string GetHashName()
        {
            return alg;
        }
        public void SetHashName(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            alg = value;
        }
        public string HashName

        {
            get
            {
                return GetHashName();
            }
            set
            {
                SetHashName(value);
            }
        }
        public override byte[] Transform(byte[] rgbSeed, int cbReturn)
        {
            int pastHashSize, index;
            byte[] rgbT;
            uint pad;
            byte[] rgbCounterBytes;

            if (rgbSeed == null)
                throw new ArgumentNullException("rgbSeed");
            // A cbReturn of zero returns an empty array without hashing.
            if (cbReturn < 0)
                throw new Exception("Argument cannot be neagtive (cbReturn).");

            rgbT = new byte[cbReturn];
            HashAlgorithm h = HashAlgorithm.Create(alg);

            rgbCounterBytes = new byte[4];
            pastHashSize = h.HashSize / 8;
            pad = 0;

            index = 0;

            while (index < cbReturn)
            {
                // The counter is written big-endian, so a pad of 1 becomes 00 00 00 01.
                rgbCounterBytes[0] = (byte)(pad >> 24);
                rgbCounterBytes[1] = (byte)(pad >> 16);
                rgbCounterBytes[2] = (byte)(pad >> 8);
                rgbCounterBytes[3] = (byte)pad;

                byte[] A1 = new byte[h.HashSize / 8];
                // A null output buffer means the seed is only absorbed into the digest and not
                // copied.
                h.TransformBlock(rgbSeed, 0, rgbSeed.Length, null, 0);

                h.TransformFinalBlock(rgbCounterBytes, 0, 4);
                byte[] A = h.Hash;

                // Only the last digest is truncated: 30 bytes with SHA1 take 20 bytes, then 10.
                if (pastHashSize <= cbReturn - index)
                    Buffer.BlockCopy(A, 0, rgbT, index, pastHashSize);
                else
                    Buffer.BlockCopy(A, 0, rgbT, index, cbReturn - index);

                // The reset lets the next counter value start a fresh digest instead of continuing
                // the previous state.
                h.Initialize();
                ++pad;

                index += pastHashSize;
            }
            return rgbT;
        }
   }

}
