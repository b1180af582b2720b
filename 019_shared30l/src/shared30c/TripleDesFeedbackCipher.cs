namespace shared30c
{
    using System;
    using System.Security.Cryptography;

    ///***************************************************************************
    /// <summary>
    /// Managed Triple-DES decryption transform.
    /// </summary>
    ///
    /// <remarks>
    /// A 24 byte key uses three keys; otherwise the third key reuses the
    /// first, which gives the two key version of the algorithm.
    /// </remarks>
    ///***************************************************************************

    internal sealed class TripleDesFeedbackCipher : PaddedDecryptorBase
    {
        private uint[] _key1;
        private uint[] _key2;
        private uint[] _key3;

        #region Constructors

        //*********************************************************************
        /// <summary>Initializes an instance of the TripleDesFeedbackCipher class.</summary>
        ///
        /// <param name="rgbKey">
        /// The secret key for the Triple-DES transform.
        /// </param>
        ///
        /// <param name="rgbIV">
        /// The initialization vector for the Triple-DES transform.
        /// </param>
        ///
        /// <param name="mode">The mode of operation to use with the Triple-DES
        /// transform.</param>
        ///
        /// <param name="padding">The padding mode to use with the Triple-DES
        /// transform.</param>
        //*********************************************************************

        internal TripleDesFeedbackCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode,
              PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            // Key layout matches TripleDesCipher: bytes 0 to 7, then 8 to 15, then 16 to 23 only
            // for a 24-byte key.
            this._key1 = new uint[32];
            this._key2 = new uint[32];
            this._key3 = new uint[32];

            // Build the expansion tables for the keys; with two keys the third one reuses the first.
            CompactBlockCore.W(rgbKey, 0, this._key1);
            CompactBlockCore.W(rgbKey, 8, this._key2);

            if(rgbKey.Length == 24)
            {
                this._key3 = new uint[32];
                CompactBlockCore.W(rgbKey, 16, this._key3);
            }
            else
            {
                // This shares the array with _key1 rather than copying it, which gives the two-key
                // form.
                this._key3 = this._key1;
            }

            this.pf = true;
            this.pg = true;
        }

        #endregion Constructors

        #region Methods

        //*********************************************************************
        /// <summary>
        /// Processes the current block; feedback modes use the encryption
        /// direction.
        /// </summary>
        //*********************************************************************

        protected override void ProcessTripleFeedbackBlock()
        {
            // CFB and OFB only use the forward block function, in both directions, so decryption
            // calls the same helper as TripleDesCipher. Other modes take the second helper.
            if((pl == CipherMode.CFB) || (pl == CipherMode.OFB))
            {
                TripleDesHelper.L(pj, this._key1, this._key2, this._key3);
            }
            else
            {
                TripleDesHelper.W(pj, this._key1, this._key2, this._key3);
            }
        }

        internal static void SortList(System.Collections.ArrayList
              list, int token1, int token2)
        {
            // ArrayList.Sort uses the default comparer, so every element must implement
            // IComparable and compare with the others, or InvalidOperationException is thrown.
            list.Sort();
        }

        #endregion Methods
    }
}
