/*
 * Encrypts 8-byte blocks by running a LegacyKeyOps routine over the working Register, using an
 * index set derived from the key once at construction. The nested ProcessingState only holds
 * fields, and its constructor leaves them all at their defaults.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class LegacyEncryptor : BlockCipherEngine
    {
        /// <summary>
        /// Holds the indexes derived from the key, so every round reuses them instead of
        /// recomputing them from the key.
        /// </summary>
        private As2MessageStore.IntBuffer M = new As2MessageStore.IntBuffer();

        internal LegacyEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            this.M.indexes = LegacyKeyOps.F(key);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessRound()
        {
            LegacyKeyOps.O(this.Register, this.M.indexes);
        }

        internal sealed class ProcessingState
        {
            internal Certificate reader;
            internal int position;
            internal int length;
            internal int depth;
            internal int flags;
            internal string name;
            internal string prefix;
            internal string value;
            internal string namespaceUri;
            internal string text;
            internal bool isEmpty;
            internal System.IO.StringWriter writer;
            internal IDataSink owner;

            internal ProcessingState()
            {
            }
        }
    }
}
