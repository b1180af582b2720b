using System.Security.Cryptography;

namespace QuadeRix {
    /// <summary>The state and the steps that BlockCipherTransform.cs and CipherModeTransforms.cs use and do not declare.</summary>
    internal abstract partial class BlockCipherTransform
    {
        /// <summary>TokenReader's holder of the character under test (G).</summary>
        internal sealed class Sentinel
        {
            internal char G;
        }

        protected bool reusable;
        protected bool multiBlock;
        protected int blockLength;
        protected int outputLength;
        protected byte[] workBlock;
        protected byte[] iv;
        protected CipherMode mode;
        protected PaddingMode padding;
        protected bool bypassEngine;
        protected byte[] pendingBuffer;
        protected int pendingCount;
        protected int feedbackSize;
        protected bool disposed;

        protected abstract void TransformEcbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCbcBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformOfb8Blocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformPassThrough(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract byte[] TransformCiphertextStealing(byte[] input, int inputOffset, int count);
        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
    }

    internal abstract partial class EncryptionModeTransform
    {
        /// <summary>Encrypts workBlock in place.</summary>
        protected abstract void EncryptBlock();
    }

    internal abstract partial class DecryptionModeTransform
    {
        /// <summary>Decrypts workBlock in place (CFB and OFB subclasses encrypt it).</summary>
        protected abstract void DecryptBlock();
    }

    internal sealed partial class AesEncryptor
    {
        private RoundKeyHolder keyData = new RoundKeyHolder();
        private int rounds;

        internal sealed class RoundKeyHolder
        {
            internal uint[] RoundKeys;
        }
    }

    internal sealed partial class AesDecryptor
    {
        private DirectoryEntry.KeyState keyState;
        private int rounds;
    }
}
