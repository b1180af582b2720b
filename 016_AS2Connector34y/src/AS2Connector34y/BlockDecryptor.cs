using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>Block cipher with a 64-bit block that runs the decrypting direction of the cipher core.</summary>
    internal sealed class BlockDecryptor : BlockCipherEngine
    {
        private uint[] keySchedule;

        /// <summary>Constructor: key, IV, cipher block mode and padding mode.</summary>
        /// <params name="key">Specify the user key.</params>
        /// <params name="InitVector">Specify the Initial Vector.</params>
        /// <params name="Mode">Specify the Cipher Block Mode.</params>
        /// <params name="Padding">Specify the mode of padding.</params>
        internal BlockDecryptor(byte[] key, byte[] initVector, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(initVector, 8, 8, mode, padding)
        {
            // ExpandKey fills this 16-word schedule and the 16-byte table below, so both arrays
            // must exist before the call.
            this.keySchedule = new uint[16];
            base.Sbox = new byte[16];
            base.IsInitialized = 16;
            // The value ExpandKey returns replaces the 16 stored above, and every Decrypt call is
            // given that value along with the schedule.
            base.IsInitialized = BlockCipherCore.ExpandKey(key, this.keySchedule, base.Sbox);
            base.ReuseAllowed = true;
            base.MultiBlockAllowed = true;
        }
        /// <summary>Take one block of input, process it, and prepare the output. * Overridden abstract method.</summary>
        protected override void ProcessRound()
        {
            // Within this class, the constructor is the only place that fills the schedule and the
            // table.
            BlockCipherCore.Decrypt(base.Register, this.keySchedule, base.Sbox, base.IsInitialized);
        }
        internal sealed class KeyContext
        {
            internal byte[] Data;
            internal uint Left;
            internal uint Right;
        }
        internal sealed class ChainBuffer
        {
            internal byte[] Chain;
        }
    }
}
