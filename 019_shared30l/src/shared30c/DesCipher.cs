/*
 * Provides a DES block transform on top of PaddedEncryptorBase, which receives the IV, the mode,
 * the padding and 8 as both block sizes. DesHelper.b expands the key schedule once in the
 * constructor, and ProcessBlocks reuses it for every block by passing the block buffer pj to
 * DesHelper.r. Two static helpers forward to library calls and ignore their token arguments.
 */
namespace shared30c
{
    using System.Security.Cryptography;

    internal sealed class DesCipher : PaddedEncryptorBase
    {
        private uint[] _keySchedule;

        internal DesCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode,
              PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            this._keySchedule = DesHelper.b(rgbKey);

            this.pf = true;
            this.pg = true;
        }
#pragma warning disable 1591

        internal static int ComputeMaxCharCount(System.Text.Encoding encoding, int byteCount, int token1,
               int token2)
        {
            return encoding.GetMaxCharCount(byteCount);
        }

        internal static string GetClientAddress(System.Web.HttpRequest request,
              int token1, int token2)
        {
            return request.UserHostAddress;
        }
#pragma warning restore 1591

        ///*********************************************************************
        /// <summary>
        /// Encrypts the current block with the key schedule.
        /// </summary>
        ///*********************************************************************

        protected override void ProcessBlocks()
        {
            DesHelper.r(this.pj, this._keySchedule);
        }
    }
}
