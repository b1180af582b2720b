/*
 * Holds static driver settings and a SymmetricAlgorithm-based AES cipher with its transform base
 * class. ExcelDriverSettings' static constructor stores an option and registers QueryItemFactory
 * the first time the class is used. AesCipher fixes the legal key and block sizes, defaults to CBC
 * with no padding, and creates AesEncryptor or AesDecryptor transforms from its current mode and
 * padding. CipherTransformBase checks buffer bounds, cuts the byte count down to whole blocks for
 * the block modes, and sends the data to the per-mode abstract method a subclass implements.
 */
using System;
using MelmeTro;
using FormulaEngine;

namespace FormulaEngine
{
    /// <summary>
    /// The static constructor runs once, before the first use of the class. Static field
    /// initializers run before its body, so Options already exists when Put is called.
    /// </summary>
    internal class ExcelDriverSettings
    {

        static ExcelDriverSettings()
        {
            Options.Put("AutoPreloadData=true");
            SchemaProviderRegistry.Register(new QueryItemFactory());
        }
        public static bool IsInitialized = false;
        public static String Prefix = "";
        public static String[] Aliases = null;
        public static ValueStore Options = new ValueStore();

    }

    /// <summary>
    /// Get and set methods over the SymmetricAlgorithm properties; SetIV and SetKey store clones,
    /// so changing the caller's array later doesn't change the cipher.
    /// </summary>
    internal abstract class SymmetricCipherBase : System.Security.Cryptography.SymmetricAlgorithm
    {
        public virtual int GetKeySize()
        {
            int size = KeySize;
            return size;
        }

        public virtual void SetKeySize(int size)
        {
            KeySize = size;
        }

        public virtual int GetBlockSize()
        {
            int size = BlockSize;
            return size;
        }

        public virtual void SetBlockSize(int size)
        {
            BlockSize = size;
        }

        public virtual int GetFeedbackSize()
        {
            int size = FeedbackSize;
            return size;
        }

        public virtual void SetFeedbackSize(int size)
        {
            FeedbackSize = size;
        }

        public virtual byte[] GetIV()
        {
            byte[] iv = IV;
            return iv;
        }

        public virtual void SetIV(byte[] iv)
        {
            this.IV = (byte[])iv.Clone();
        }

        public virtual byte[] GetKey()
        {
            byte[] key = Key;
            return key;
        }

        public virtual void SetKey(byte[] key)
        {
            Key = (byte[])key.Clone();
        }
    }

    internal class AesCipher : SymmetricCipherBase
    {
        public AesCipher()
        {

            // Legal key sizes run from 128 to 256 bits in steps of 64, which allows 128, 192 and
            // 256; the only legal block size is 128.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1] {new System.Security.Cryptography.KeySizes(128, 256, 64)};
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[1] {new System.Security.Cryptography.KeySizes(128, 128, 0)};
            BlockSizeValue = 128;
            // Reads BlockSizeValue, which is assigned just above, so the feedback size is 128;
            // this line depends on that order.
            FeedbackSizeValue = base.BlockSizeValue;
            KeySizeValue = 256;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // Key length in bytes is KeySizeValue / 8, so the default 256 bits gives 32 random
            // bytes, stored as a clone through SetKey.
            this.SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
        }
        
        public override void GenerateIV()
        {
            // The IV is sized to the 128-bit block size, whatever the feedback size,
            // so 16 bytes.
            this.SetIV(CryptoHelper.GenerateRandomBytes(base.BlockSizeValue / 8));
        }

        /// <summary>
        /// Mode and padding are read when this is called, so changes made before then reach the new
        /// transform.
        /// </summary>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(Byte[] key, Byte[] iv)
        {
            return new AesDecryptor(key, iv, this.ModeValue, this.PaddingValue);
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(Byte[] key, Byte[] iv)
        {
            return new AesEncryptor(key, iv, this.ModeValue, this.PaddingValue);
        }
    }

    /// <summary>
    /// Base for the cipher transforms: it keeps the shared state, checks bounds and dispatches by
    /// mode; subclasses supply the per-mode work.
    /// </summary>
    internal abstract class CipherTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable
    {

        /// <summary>
        /// Both start false, so CanReuseTransform and CanTransformMultipleBlocks report false
        /// unless a subclass sets them.
        /// </summary>
        protected bool reusable = false;
        protected bool multipleBlocks = false;
        protected int inputBlockSize = 0;
        protected int outputBlockSize = 0;
        protected byte[] buffer = null;
        protected byte[] iv = null;
        // The starting IV, put back in iv after a final block so the next message starts the chain again.
        protected byte[] startIv = null;
        protected System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.ECB;
        protected System.Security.Cryptography.PaddingMode padding = System.Security.Cryptography.PaddingMode.None;
        protected bool finalized = false;
        private bool disposed = false;
        /// <summary>
        /// The IV is cloned twice so the working chain value and the starting value are separate
        /// arrays; a null IV leaves both null.
        /// </summary>
        protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
        {

            this.inputBlockSize = inputBlockSize;
            this.outputBlockSize = outputBlockSize;
            this.mode = mode;
            this.padding = padding;
            this.iv = iv != null ? (byte[])iv.Clone() : null;
            this.startIv = iv != null ? (byte[])iv.Clone() : null;
            // The buffer holds one input block.
            this.buffer = new byte[this.inputBlockSize];
        }
        public virtual bool IsReusable()
        {
            bool b = reusable;
            return b;
        }

        public virtual bool AllowsMultipleBlocks()
        {
            bool b = multipleBlocks;
            return b;
        }

        public virtual int GetInputBlockSize()
        {
            int b = inputBlockSize;
            return b;
        }

        public virtual int GetOutputBlockSize()
        {
            int b = outputBlockSize;
            return b;
        }

        public virtual bool CanReuseTransform
        {
            get
            {
                bool b = this.IsReusable();
                return b;
            }
        }

        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                bool b = this.AllowsMultipleBlocks();
                return b;
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                int b = this.GetInputBlockSize();
                return b;
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                int b = this.GetOutputBlockSize();
                return b;
            }
        }

        /// <summary>
        /// Marks the object disposed only once; nothing else is released here.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposed)
            {

                return;
            }

            disposed = true;
        }

        ~CipherTransformBase()
        {
            this.ReleaseResources(false);
        }

        public void Dispose()
        {
            this.ReleaseResources(true);
        }

        /// <summary>
        /// Output bounds are checked with the input count. Once finalized is set, every call goes
        /// to TransformLast and returns the full count.
        /// </summary>
        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if (((inputOffset + count)) > (input).Length)
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            if (((outputOffset + count)) > (output).Length)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            if (finalized)
            {
                this.TransformLast(input, inputOffset, count, output, outputOffset);
                return count;
            }
            else
            {


                if (!((mode == System.Security.Cryptography.CipherMode.CFB) || mode == System.Security.Cryptography.CipherMode.OFB))
                    count = count / inputBlockSize * inputBlockSize;
                int i = this.TransformByMode(input, inputOffset, count, output, outputOffset);
                return i;
            }
        }

        /// <summary>
        /// Runs the transform for ECB, CBC, OFB or CFB; for any other mode no branch runs, yet
        /// count is still returned.
        /// </summary>
        public int TransformByMode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if ((mode == System.Security.Cryptography.CipherMode.ECB))
            {
                this.TransformEcb(input, inputOffset, count, output, outputOffset);
            }
            else if ((mode == System.Security.Cryptography.CipherMode.CBC))
            {
                this.TransformCbc(input, inputOffset, count, output, outputOffset);
            }
            else if ((mode == System.Security.Cryptography.CipherMode.OFB))
            {
                this.TransformOfb(input, inputOffset, count, output, outputOffset);
            }
            else if ((mode == System.Security.Cryptography.CipherMode.CFB))
            {
                this.TransformCfb(input, inputOffset, count, output, outputOffset);
            }

            return count;
        }

        public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int count);

        protected abstract void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformLast(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    }
}
