using System.Security.Cryptography;

namespace ZipOpsc {
    /// <summary>
    /// Decrypting transform with an 8-byte block and 8-byte feedback size, passed to the base with
    /// the IV, mode and padding.
    /// </summary>
    internal sealed class ZipDecryptTransform : ModeTransformBase {
        private readonly Org.BouncyCastle.Crypto.Engines.Cast5Engine engine = new Org.BouncyCastle.Crypto.Engines.Cast5Engine();

        internal ZipDecryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) :
            base(iv, 8, 8, cipherMode, paddingMode) {
            // The CAST-128 key schedule and rounds (12 for keys up to 80 bits) are BouncyCastle's;
            // CFB and OFB build their keystream with the forward cipher even when decrypting.
            engine.Init(cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
            base.Reusable = true;
            base.MultiBlock = true;
        }

        protected override void ProcessRounds() {
            engine.ProcessBlock(base.Block, 0, base.Block, 0);
        }
    }
}
