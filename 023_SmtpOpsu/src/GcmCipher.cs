/*
 * Provides an authenticated algorithm with 256-bit keys and 128-bit blocks. Its nested encryptor
 * and decryptor each drive their own ChaCha20Poly1305Cipher. Each transform configures that cipher
 * in its constructor with the key, the IV, a third array, a tag length and the Ticks of a
 * timestamp field. The field's Ticks are zero as set here. Each transform then passes buffered
 * 16-byte blocks through the cipher and reads the tag back with GetTag. The decryptor also takes a
 * fourth array in the slot where the encryptor passes null, and it accepts a tag through SetTag.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace SmtpOpsu
{
    internal sealed class GcmCipher : AeadAlgorithm
    {
        public GcmCipher()
        {
            // The Ticks set here reach Configure as the last argument in every transform this
            // class creates.
            symmetricAlgorithmParameters = new CertificateSequence.Timestamp();
            // Casting 0 through ulong still leaves Ticks at 0.
            ulong num = (ulong)0L;
            symmetricAlgorithmParameters.Ticks = (long)num;
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(256, 256, 0)
            };
            // Allowed tag sizes: exactly 128, since the 64-bit step cannot reach a
            // second value before the 128 maximum.
            this.TagSizes = new KeySizes[]
            {
                new KeySizes(128, 128, 64)
            };
            this.KeySizeValue = 256;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            // A CryptographicException from SetTagLength(128) is swallowed, so construction never fails on
            // it.
            try
            {
                this.SetTagLength(128);
            }
            catch (CryptographicException ex)
            {
            }
        }

        /// <summary>
        /// Exactly two sizes are accepted, 64 and 96; any other value returns false.
        /// </summary>
        protected override bool IsValidNonceSize(int lV)
        {
            return lV == 64 || lV == 96;
        }

        public override void GenerateKey()
        {
            // 256 / 8 gives a 32-byte random key.
            this.SetKey(ArrayZeroer.GetRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // 12 random bytes make a 96-bit IV, which matches one of the sizes IsValidNonceSize
            // accepts.
            this.SetIV(ArrayZeroer.GetRandomBytes(12));
        }

        public override TagProvider CreateEncryptorInternal(byte[] array, byte[] array2, byte[] array3)
        {
            // The encryptor takes its tag length from GetTagLength(), while the decryptor is always
            // configured with 16.
            return new GcmCipher.GcmEncryptor(array, array2, array3, this.GetTagLength(), symmetricAlgorithmParameters.Ticks) as TagProvider;
        }

        public override TagProvider CreateDecryptorInternal(byte[] array, byte[] array2, byte[] array3, byte[] array4)
        {
            // The fourth array is forwarded as the decryptor's fourth Configure argument.
            return new GcmCipher.GcmDecryptor(array, array2, array3, array4, symmetricAlgorithmParameters.Ticks);
        }

        /// <summary>
        /// Its Ticks is read each time a transform is created, so every transform shares this one
        /// value.
        /// </summary>
        private CertificateSequence.Timestamp symmetricAlgorithmParameters;

        internal sealed class GcmEncryptor : EncryptTransformBase, TagProvider, ICryptoTransform, IDisposable
        {
            /// <summary>
            /// The base gets the IV and 16-byte input and output block sizes, plus the CBC and None
            /// settings.
            /// </summary>
            internal GcmEncryptor(byte[] a, byte[] array2, byte[] array3, int num10, long num11) : base(array2, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                this.Reusable = true;
                this.MultipleBlocks = true;
                this.Started = true;
                // The last argument true selects encryption.
                this.cipher.Configure(a, array2, array3, null, num10, num11, true);
            }

            /// <summary>
            /// Restarts the stream with new arrays; null fills the same slot that the decryptor
            /// fills with its third array.
            /// </summary>
            public override void OnInitialize(byte[] array, byte[] array2, int num)
            {
                this.cipher.StartStream(array, array2, null, num);
            }

            protected override void ProcessBlock()
            {
                // InputBuffer is replaced by the array that Encrypt returns, so the base class
                // sees the cipher's output.
                this.InputBuffer = this.cipher.Encrypt(this.InputBuffer);
            }

            public override byte[] TransformFinalBlock(byte[] a, int array2, int num)
            {
                return this.cipher.Decrypt(a, array2, num);
            }

            public byte[] GetTag()
            {
                // The "as" cast gives null if the cipher's tag is not a byte array.
                return this.cipher.GetTag() as byte[];
            }

            public void SetTag(byte[] array)
            {
                // Always throws an SmtpException, so a tag can never be supplied to the encryptor.
                throw new SmtpException("Encrypt can not set tag.");
            }

            /// <summary>
            /// Created as a field initializer, so the cipher already exists when the constructor
            /// calls Configure.
            /// </summary>
            private ChaCha20Poly1305Cipher cipher = new ChaCha20Poly1305Cipher();

            internal sealed class ThreadState
            {
                internal ThreadState()
                {
                }

                internal ExtendedArrayList2 Handler;

                internal string Name;

                internal long Timeout;

                internal Thread Worker;

                internal ILogTarget Context;

                internal bool IsRunning;
            }
        }

        internal sealed class GcmDecryptor : DecryptTransformBase, TagProvider, ICryptoTransform, IDisposable
        {
            internal GcmDecryptor(byte[] a, byte[] array2, byte[] array3, byte[] array4, long num7) : base(array2, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                // The holder and its cipher are created before the Configure call at the end of
                // the constructor.
                this.holder = new NavigationNode.ValueHolder();
                this.holder.Target = new ChaCha20Poly1305Cipher();
                this.Reusable = true;
                this.MultipleBlocks = true;
                this.Started = true;
                // The tag length is fixed at 16 here, and false is the opposite of the encryptor's
                // true.
                this.holder.Target.Configure(a, array2, array3, array4, 16, num7, false);
            }

            public override void OnInitialize(byte[] array, byte[] array2, byte[] array3, int num)
            {
                this.holder.Target.StartStream(array, array2, array3, num);
            }

            protected override void ProcessBlock()
            {
                // The decrypted array replaces InputBuffer, which hands the result to the base
                // class.
                this.InputBuffer = this.holder.Target.Decrypt(this.InputBuffer);
            }

            public override byte[] TransformFinalBlock(byte[] a, int array2, int num)
            {
                return this.holder.Target.Decrypt(a, array2, num) as byte[];
            }

            public byte[] GetTag()
            {
                return this.holder.Target.GetTag() as byte[];
            }

            public void SetTag(byte[] array)
            {
                // Forwarding to the cipher lets a tag be set after construction, not only through
                // the constructor's fourth array.
                this.holder.Target.SetTag(array);
            }

            private NavigationNode.ValueHolder holder;
        }
    }
}
