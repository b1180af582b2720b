/*
 * Computes an HMAC over a hash chosen by name. The key is folded into inner and outer pads sized
 * to the hash's block. Message bytes go through the inner hash after the inner pad, and the inner
 * digest is then hashed again after the outer pad. The constructor must set the block size, then
 * create both hashes, then apply the key, because each step uses what the one before it set up.
 * Once HashCore has run, the key stays locked until Initialize clears the hashing flag.
 */
using System;
using System.Security.Cryptography;

namespace FormulaEngine
{
    internal abstract class HmacBase : KeyedHashAlgorithm
    {
        private string hashName;
        private HashAlgorithm innerHash = null;
        private HashAlgorithm outerHash = null;
        /// <summary>
        /// Set by the first HashCore call of a message; while it is true the inner pad has already
        /// been fed and ApplyKey refuses a new key.
        /// </summary>
        private bool hashing = false;
        /// <summary>
        /// Holds a partial block of message bytes, and bufferCount says how many of its leading
        /// bytes are filled.
        /// </summary>
        private byte[] buffer = null;
        private int bufferCount = 0;
        private byte[] innerPad;
        private byte[] outerPad;
        private int blockSize = 64;

        protected HmacBase(string algorithm, byte[] key)
        {
            // The order matters here: ApplyKey fills the pads that SetBlockSize allocates, and it
            // may hash a long key with the inner hash that InitializeHashes creates.
            SetBlockSize(algorithm);
            InitializeHashes(algorithm);
            ApplyKey(key);
        }

        /// <summary>
        /// The 384 and 512 variants use 128-byte blocks and every other listed name uses 64; an
        /// unknown name throws before any pad is allocated.
        /// </summary>
        public void SetBlockSize(string algorithm)
        {
            if (EncodingHelpers.EqualsIgnoreCase(algorithm, "SHA1"))
            {
                blockSize = 64;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "SHA224"))
            {
                blockSize = 64;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "SHA256"))
            {
                blockSize = 64;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "SHA384"))
            {
                blockSize = 128;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "SHA512"))
            {
                blockSize = 128;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "MD5"))
            {
                blockSize = 64;
            }
            else if (EncodingHelpers.EqualsIgnoreCase(algorithm, "RIPEMD160"))
            {
                blockSize = 64;
            }
            else
            {
                throw new CryptographicException("Keyed hash algorithm " + algorithm + " is not supported.");
            }
            innerPad = new byte[blockSize];
            outerPad = new byte[blockSize];
        }

        public void InitializeHashes(string algorithm)
        {
            hashName = algorithm;
            innerHash = CreateHash(hashName);
            outerHash = CreateHash(hashName);
            this.hashing = false;
            // HashSizeValue is in bits and comes from the outer hash, so HashValue holds, for
            // example, 256 / 8 = 32 bytes for SHA256.
            HashSizeValue = CryptoHelper.GetHashSize(outerHash);
            HashValue = new byte[HashSizeValue / 8];
        }

        protected virtual HashAlgorithm CreateHash(string algorithm)
        {
            return CryptoHelper.CreateHashAlgorithm(algorithm);
        }

        public override byte[] Key
        {
            get
            {
                return base.Key;
            }
            set
            {
                // The setter goes through ApplyKey so that both pads are rebuilt and the hashing
                // lock still applies.
                ApplyKey(value);
            }
        }

        public void ApplyKey(byte[] key)
        {
            if (this.hashing)
            {
                throw new CryptographicException("Cannot set key once hashing has begun.");
            }
            if (key == null)
            {
                KeyValue = new byte[0];
            }
            else if (key.Length > blockSize)
            {
                // A key longer than the block is replaced by its digest; for example, a 100-byte
                // key under SHA256 (64-byte block) becomes 32 bytes. HashCore reinitializes the
                // inner hash before any message data.
                KeyValue = innerHash.ComputeHash(key);
            }
            else
            {
                // The key is copied so that later changes to the caller's array do not alter it.
                KeyValue = (byte[])key.Clone();
            }
            // Both pads are zeroed first so that a shorter new key leaves no bytes of an older one
            // behind; a null key gives pads made only of the constants.
            for (int i = 0; i < blockSize; i++)
            {
                innerPad[i] = outerPad[i] = 0x00;
            }
            Array.Copy(KeyValue, 0, innerPad, 0, KeyValue.Length);
            Array.Copy(KeyValue, 0, outerPad, 0, KeyValue.Length);
            // Every pad byte, whether key or zero filler, is XORed with the HMAC inner (0x36) and
            // outer (0x5c) constants.
            for (int i = 0; i < blockSize; i++)
            {
                innerPad[i] ^= 0x36;
                outerPad[i] ^= 0x5c;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Initialize()
        {
            hashing = false;
            bufferCount = 0;
            innerHash.Initialize();
            outerHash.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // On the first call of a message, the inner hash is restarted and prefixed with the
            // inner pad.
            if (!this.hashing)
            {
                innerHash.Initialize();
                innerHash.TransformBlock(innerPad, 0, blockSize, innerPad, 0);
                this.buffer = new byte[blockSize];
                this.hashing = true;
            }
            // Bytes reach the inner hash only in whole blocks. With a 64-byte block, 100 input
            // bytes send one block and leave 36 bytes buffered for the next call or for HashFinal.
            for (int i = 0; i < cbSize; )
            {
                int j = Math.Min(this.buffer.Length - bufferCount, cbSize - i);
                Array.Copy(array, ibStart + i, this.buffer, bufferCount, j);
                bufferCount += j;
                i += j;
                if (bufferCount == this.buffer.Length)
                {
                    innerHash.TransformBlock(this.buffer, 0, this.buffer.Length, this.buffer, 0);
                    bufferCount = 0;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            if (!this.hashing)
            {
                // An empty message never reached HashCore, so it is run with no data just to feed
                // the inner pad and create the buffer.
                HashCore(new byte[0], 0, 0);
            }
            // The leftover buffered bytes, possibly none, complete the inner digest.
            innerHash.TransformFinalBlock(buffer, 0, bufferCount);
            bufferCount = 0;
            byte[] innerResult = CryptoHelper.GetHashValue(innerHash);
            // The outer digest is the hash of the outer pad followed by the inner digest.
            outerHash.Initialize();
            outerHash.TransformBlock(outerPad, 0, blockSize, outerPad, 0);
            outerHash.TransformFinalBlock(innerResult, 0, innerResult.Length);
            Array.Copy(CryptoHelper.GetHashValue(outerHash), 0, HashValue, 0, HashSizeValue / 8);
            return HashValue;
        }
    }
}
