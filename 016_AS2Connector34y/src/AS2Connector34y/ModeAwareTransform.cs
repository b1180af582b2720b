using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>Block cipher with a 64-bit block that picks the direction of the cipher core from the cipher mode.</summary>
    internal sealed class ModeAwareTransform : BlockCipherTransform
    {
        internal static byte[] SharedBuffer;
        private LockerCommand.BitState state;

        /// <summary>Constructor: key, IV, cipher block mode and padding mode.</summary>
        /// <params name="key">Specify the user key.</params>
        /// <params name="InitVector">Specify the Initial Vector.</params>
        /// <params name="Mode">Specify the Cipher Block Mode.</params>
        /// <params name="Padding">Specify the mode of padding.</params>
        internal ModeAwareTransform(byte[] key, byte[] initVector, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(initVector, 8, 8, mode, padding)
        {
            this.state = new LockerCommand.BitState();
            this.state.Bits = new uint[16];
            base.Block = new byte[16];
            int n = 16;
            // Length holds 16 only until ExpandKey returns. Its result is what Encrypt and Decrypt
            // receive.
            this.state.Length = n;
            // ExpandKey writes the key schedule into state.Bits and the 16-byte table into Block,
            // so both must be allocated before this call.
            int t = BlockCipherCore.ExpandKey(key, this.state.Bits, base.Block);
            this.state.Length = t;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }
        /// <summary>Take one block of input, process it, and prepare the output. * Overridden abstract method.</summary>
        protected override void ProcessBlock()
        {
            // CFB and OFB run the core's Decrypt direction, and every other mode, ECB and CBC
            // included, runs Encrypt.
            bool isBlockMode = CipherModeValue != System.Security.Cryptography.CipherMode.CFB && !(CipherModeValue == System.Security.Cryptography.CipherMode.OFB);
            if (!isBlockMode)
            {
                BlockCipherCore.Decrypt(base.Register, this.state.Bits, base.Block, this.state.Length);
            }
            else
            {
                BlockCipherCore.Encrypt(base.Register, this.state.Bits, base.Block, this.state.Length);
            }
        }
    }
}
