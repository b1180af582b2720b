namespace shared30c
{
    using System.Security.Cryptography;

    ///***************************************************************************
    /// <summary>Performs the DES decryption transform on data.</summary>
    ///
    /// <remarks>
    /// <i>DES</i> is a block cipher and processes data in 8 byte blocks. The
    /// key and initialization vector (IV) are both 8 byte arrays.
    ///
    /// <para>Instances of <see cref="DesFeedbackCipher"/> are not concurrent
    /// safe. You must synchronize multiple calls to its methods.</para>
    /// </remarks>
    ///***************************************************************************

    internal sealed class DesFeedbackCipher : PaddedDecryptorBase
    {
        private uint[] _keySchedule;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesFeedbackCipher"/> class.
        /// </summary>
        ///
        /// <param name="rgbKey">
        /// The secret key for the algorithm. The key size must be 64 bits.
        /// </param>
        ///
        /// <param name="rgbIV">
        /// The initialization vector for the algorithm. The vector size is 64
        /// bits.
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

        internal DesFeedbackCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode,
              PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            // Both branches build the same schedule, so the mode never changes key setup; it only
            // decides the block direction in ProcessFeedbackBlock.
            if((pl == CipherMode.CFB) || (pl == CipherMode.OFB))
            {
                this._keySchedule = DesHelper.b(rgbKey);
            }
            else
            {
                this._keySchedule = DesHelper.b(rgbKey);
            }

            this.pf = true;
            this.pg = true;
        }


        //*********************************************************************
        /// <summary>
        /// Processes the current block; feedback modes use the encryption
        /// direction.
        /// </summary>
        //*********************************************************************

        protected override void ProcessFeedbackBlock()
        {
            // CFB and OFB only use the forward block function, in both directions, so decryption
            // calls the same helper as encryption. Every other mode takes the second helper.
            if((pl == CipherMode.CFB) || (pl == CipherMode.OFB))
            {
                DesHelper.r(pj, this._keySchedule);
            }
            else
            {
                DesHelper.G(pj, this._keySchedule);
            }
        }

        /// <summary>
        /// Plain pass-through to Stream.Flush; token1 and token2 are not read.
        /// </summary>
        internal static void FlushStream(System.IO.Stream stream, int token1, int token2)
        {
            stream.Flush();
        }

        internal static int EnsureBuilderCapacity(
           System.Text.StringBuilder builder, int capacity, int token1, int token2)
        {
            // Returns the builder's capacity after the call, which is at least the requested
            // capacity.
            return builder.EnsureCapacity(capacity);
        }
    }
}
