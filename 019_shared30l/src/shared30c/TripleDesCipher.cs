namespace shared30c
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// Transform for 8-byte blocks that always runs the forward direction with three key schedules
    /// of 32 words each.
    /// </summary>
    internal sealed class TripleDesCipher : PaddedEncryptorBase
    {
        private uint[] _key1;
        private uint[] _key2;
        private uint[] _key3;

        ///*********************************************************************
        /// <summary>
        /// Initializes an instance of the <see cref="TripleDesCipher"/> class
        /// with the specified key and initialization vector.
        /// </summary>
        ///
        /// <param name="rgbKey">
        /// Byte array that contains the secret key: 16 bytes for the two key
        /// version or 24 bytes for the three key version of the algorithm.
        /// </param>
        ///
        /// <param name="rgbIV">
        /// The initialization vector for the algorithm (8 bytes).
        /// </param>
        ///
        /// <param name="mode">
        /// Cipher mode (one of the <see cref="CipherMode"/> enumerators).
        /// </param>
        ///
        /// <param name="padding">
        /// Padding mode (one of the <see cref="PaddingMode"/> enumerators).
        /// </param>
        //*********************************************************************

        internal TripleDesCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode,
              PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            this._key1 = new uint[32];
            this._key2 = new uint[32];
            this._key3 = new uint[32];

            // Build the expansion tables for the keys; with two keys the
            // third one reuses the first.
            CompactBlockCore.W(rgbKey, 0, this._key1);
            // The first two keys come from bytes 0 to 7 and 8 to 15, so rgbKey needs at least 16
            // bytes.
            CompactBlockCore.W(rgbKey, 8, this._key2);

            // Only a key of exactly 24 bytes gets its own third key from bytes 16 to 23. Any other
            // length, including 16, reuses key 1, and bytes past 16 are ignored.
            if(rgbKey.Length == 24)
            {
                this._key3 = new uint[32];
                CompactBlockCore.W(rgbKey, 16, this._key3);
            }
            else
            {
                // This shares the same array rather than copying it, so any change to _key1 is
                // also seen through _key3.
                this._key3 = this._key1;
            }

            this.pf = true;
            this.pg = true;
        }


        //*********************************************************************
        /// <summary>
        /// Encrypts the current block with the three key schedules.
        /// </summary>
        //*********************************************************************

        protected override void ProcessTripleBlock()
        {
            // Every mode uses the forward direction with the keys in the order 1, 2, 3.
            TripleDesHelper.L(pj, this._key1, this._key2, this._key3);
        }


        //*********************************************************************
        /// <summary>
        /// Returns the minimum size of the specified key sizes.
        /// </summary>
        //*********************************************************************

        internal static int GetMinKeySize(KeySizes keySizes, int token1, int token2)
        {
            // token1 and token2 are not read.
            return keySizes.MinSize;
        }


        //*********************************************************************
        /// <summary>
        /// Creates a file stream for the specified file.
        /// </summary>
        //*********************************************************************

        internal static FileStream CreateFileStream(FileInfo file, int token1, int token2)
        {
            // FileInfo.Create creates the file or overwrites an existing one, returning a stream
            // open for reading and writing.
            return file.Create();
        }
    }
}
