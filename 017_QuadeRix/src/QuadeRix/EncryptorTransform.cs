/*
 * Encrypts one register block at a time with an Rc2Managed key schedule built once at
 * construction, and also holds a nested field container.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
    internal sealed class EncryptorTransform : WordBlockTransform {
        private int[] keySchedule;
        internal EncryptorTransform(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode padding) : base(iv, 8, 8, cipherMode, padding) {
            // The schedule is expanded once here and reused by every EncryptBlock call for this
            // transform.
            this.keySchedule = Rc2Managed.ExpandKey(key);
            reusable = true;
            multiBlock = true;
        }
        protected override void EncryptBlock() {
            Rc2Managed.EncryptBlock(registerBlock, this.keySchedule);
        }
        /// <summary>
        /// Plain holder of mutable fields; its constructor sets nothing, so every field starts at
        /// its default value.
        /// </summary>
        internal sealed class ParameterHolder {
            internal PgpProcessor Owner;
            internal Type TargetType;
            internal object Value;
            internal byte[] Buffer;
            internal string Label;
            internal bool Enabled;
            internal bool Required;
            internal bool Cached;
            internal bool Mandatory;
            internal string Hint;
            internal string Reason;
            internal string Prefix;
            internal ParameterHolder() {
            }
        }
    }
}
