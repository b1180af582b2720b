/*
 * Encrypts data with CAST-128 through BouncyCastle's Cast5Engine, leaving the IV, cipher mode and
 * padding to the base class, which hands each 8-byte block to ProcessBlock. The three nested
 * classes only hold fields.
 */
namespace ZipOpsc {
    internal sealed class ZipEncryptTransform : ZipOpsc.BlockCipherEncryptorBase {
        private readonly Org.BouncyCastle.Crypto.Engines.Cast5Engine engine = new Org.BouncyCastle.Crypto.Engines.Cast5Engine();

        /// <summary>
        /// The CAST-128 key schedule and rounds (12 for keys up to 80 bits) are BouncyCastle's.
        /// </summary>
        internal ZipEncryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode)
            : base(iv, 8, 8, cipherMode, paddingMode) {
            // Passing true always sets the forward direction, because encryption uses the forward
            // cipher in every mode, whereas the decrypt transform picks its direction by mode.
            engine.Init(true, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
            base.Reusable = true;
            base.MultiBlock = true;
        }

        protected override void ProcessBlock() {
            // Encrypts the current 8-byte block in place, overwriting base.Block with its
            // ciphertext.
            engine.ProcessBlock(base.Block, 0, base.Block, 0);
        }

        internal sealed class TextBuffer {
            internal System.Text.StringBuilder builder;

            /// <summary>
            /// Leaves builder null until a caller assigns it.
            /// </summary>
            internal TextBuffer() {
            }
        }

        internal sealed class ListGroup {
            internal System.Collections.ArrayList primary;

            internal System.Collections.ArrayList secondary;

            internal System.Collections.ArrayList tertiary;

            internal ListGroup() {
            }
        }

        internal sealed class KeyState {
            /// <summary>
            /// Starts at zero, since the constructor sets nothing.
            /// </summary>
            internal uint word;

            internal KeyState() {
            }
        }
    }
}
