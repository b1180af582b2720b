/*
 * Provides AES encryption as a SymmetricAlgorithm whose block modes run in managed code. AesCipher
 * holds the key, IV, mode and padding settings and builds transforms from them.
 * BlockCipherTransform checks bounds and sends each TransformBlock call to a routine for the
 * chosen mode, holding back a tail of input for CTS. CipherModeTransform implements ECB, CBC, OFB,
 * 8-bit OFB, CFB, CTS and the padding schemes on top of one abstract EncryptBlock that encrypts
 * feedbackRegister in place, and AesTransform supplies that step through RijndaelCore with
 * expanded round keys. Chaining state is kept in chainIv between calls, and TransformFinalBlock
 * resets it and the CTS buffer, so each message ends with one final call before the transform is
 * used again.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    abstract class SymmetricCipherBase : SymmetricAlgorithm
    {
        internal int feedbackSize;

        internal int padLength;

        public virtual int GetBlockSize()
        {
            int a = BlockSize;
            return a;
        }

        /// <summary>
        /// Goes through the base BlockSize property, which checks the value against
        /// LegalBlockSizesValue instead of storing it directly.
        /// </summary>
        public virtual void SetBlockSize(int a)
        {
            BlockSize = a;
        }

        public virtual int GetFeedbackSize()
        {
            int a = FeedbackSize;
            return a;
        }

        public virtual void SetFeedbackSize(int a)
        {
            FeedbackSize = a;
        }

        public virtual int GetKeySize()
        {
            int a = KeySize;
            return a;
        }

        /// <summary>
        /// The base KeySize setter checks the value against LegalKeySizesValue. For AesCipher that
        /// allows 128, 192 or 256.
        /// </summary>
        public virtual void SetKeySize(int a)
        {
            KeySize = a;
        }

        public virtual byte[] GetIv()
        {
            byte[] a = IV;
            return a;
        }

        public virtual void SetIv(byte[] a)
        {
            IV = a;
        }

        public virtual byte[] GetKey()
        {
            byte[] a = Key;
            return a;
        }

        /// <summary>
        /// The base Key setter also sets the key size from the array length. For example, a 24-byte
        /// array gives 192 bits, and the setter checks that size is legal.
        /// </summary>
        public virtual void SetKey(byte[] a)
        {
            Key = a;
        }

        public override CipherMode Mode
        {
            get
            {
                CipherMode a = base.Mode;
                return a;
            }

            set
            {
                // a is true for CTS and for every value from CBC to CFB, which covers all the
                // defined modes. Those skip base.Mode and are stored straight into ModeValue, so
                // CTS is accepted even though the base setter's range check only admits CBC
                // through CFB. Any other value still goes through base.Mode first.
                bool a = value == CipherMode.CTS || value >= CipherMode.CBC && value <= CipherMode.CFB;
                if (!a)
                {
                    base.Mode = value;
                }

                ModeValue = value;
            }
        }
    }

    class AesCipher : SymmetricCipherBase
    {
        /// <summary>
        /// Legal key sizes run from 128 to 256 bits in steps of 64, so 128, 192 and 256 are
        /// allowed. The block size is fixed at 128 bits. The defaults are a 256-bit key, CBC mode
        /// and no padding.
        /// </summary>
        public AesCipher()
        {
            AesCipher c = this;
            KeySizes[] a = new KeySizes[1];
            a[0] = new KeySizes(128, 256, 64);
            c.LegalKeySizesValue = a;
            AesCipher d = this;
            a = new KeySizes[1];
            a[0] = new KeySizes(128, 128, 0);
            d.LegalBlockSizesValue = a;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // Key length in bytes comes from the bit size. With the default 256 bits this is 256 /
            // 8 = 32 random bytes.
            SetKey(CryptoHelper.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV is one block long: 128 / 8 = 16 random bytes.
            SetIv(CryptoHelper.GetRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] a, byte[] c)
        {
            // Uses the mode and padding current at the time of the call. Changing Mode afterwards
            // does not affect a transform that has already been created.
            ICryptoTransform d = new RijndaelTransform(a, c, ModeValue, PaddingValue);
            return d;
        }

        public override ICryptoTransform CreateEncryptor(byte[] a, byte[] c)
        {
            // a is the key and c the IV. AesTransform passes c on to the base as the chaining IV.
            ICryptoTransform d = new AesTransform(a, c, ModeValue, PaddingValue);
            return d;
        }
    }

    /// <summary>
    /// Sizes here are in bytes. feedbackBits is the one value in bits, compared against blockSize *
    /// 8.
    /// </summary>
    abstract class BlockCipherTransform : ICryptoTransform, IDisposable
    {
        public abstract byte[] TransformFinalBlock(byte[] p0, int p1, int p2);

        protected abstract void ProcessEcbBlocks(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract void ProcessCbcBlocks(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract void ProcessOfbBlocks(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract void ProcessOfb8Blocks(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract void ProcessCfbBlocks(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract void ProcessUnbuffered(byte[] p0, int p1, int p2, byte[] p3, int p4);

        protected abstract byte[] ProcessCtsFinal(byte[] p0, int p1, int p2);

        protected bool isReusable = false;

        protected bool supportsMultiBlock = false;

        protected int blockSize = 0;

        protected int outputBlockSize = 0;

        /// <summary>
        /// Working block for EncryptBlock. Every mode routine loads it, calls EncryptBlock, then
        /// reads the result back from it.
        /// </summary>
        protected byte[] feedbackRegister = null;

        /// <summary>
        /// Chaining value carried from one call to the next. The mode routines load it at the start
        /// and store it back at the end.
        /// </summary>
        protected byte[] chainIv = null;

        /// <summary>
        /// Kept unchanged so TransformFinalBlock can restore chainIv and the next message starts
        /// from the same IV.
        /// </summary>
        protected byte[] initialIv = null;

        protected CipherMode cipherMode = CipherMode.ECB;

        protected PaddingMode paddingMode = PaddingMode.None;

        protected bool isBypassed = false;

        /// <summary>
        /// Holds up to two blocks of not-yet-encrypted CTS input, since the last two blocks can
        /// only be produced once the input ends.
        /// </summary>
        protected byte[] pendingBuffer = null;

        protected int pendingCount = 0;

        protected int feedbackBits = 0;

        private bool isDisposed = false;

        protected BlockCipherTransform(byte[] a, int c, int f, CipherMode h, PaddingMode k)
        {
            blockSize = c;
            outputBlockSize = f;
            cipherMode = h;
            paddingMode = k;
            // The IV is cloned twice so that chaining updates to chainIv change neither the
            // caller's array nor the saved initialIv.
            chainIv = a != null ? (byte[])a.Clone() : null;
            initialIv = a != null ? (byte[])a.Clone() : null;
            feedbackRegister = new byte[blockSize];
            pendingBuffer = new byte[(blockSize * 2)];
            pendingCount = 0;
            feedbackBits = 0;
        }

        public virtual bool IsReusable()
        {
            bool a = isReusable;
            return a;
        }

        public virtual bool SupportsMultiBlock()
        {
            bool a = supportsMultiBlock;
            return a;
        }

        public virtual int GetInputBlockSize()
        {
            int a = blockSize;
            return a;
        }

        public virtual int GetOutputBlockSize()
        {
            int a = outputBlockSize;
            return a;
        }

        public virtual bool CanReuseTransform
        {
            get
            {
                bool a = IsReusable();
                return a;
            }
        }

        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                bool a = SupportsMultiBlock();
                return a;
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                int a = GetInputBlockSize();
                return a;
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                int a = GetOutputBlockSize();
                return a;
            }
        }

        /// <summary>
        /// Only sets the flag, and repeat calls return early. The finalizer and Dispose both arrive
        /// here.
        /// </summary>
        protected virtual void Dispose2(bool a)
        {
            bool c = !isDisposed;
            if (!c)
            {
                return;
            }

            isDisposed = true;
        }

        ~BlockCipherTransform()
        {
            Dispose2(false);
        }

        public void Dispose()
        {
            Dispose2(true);
        }

        /// <summary>
        /// c and f are the input offset and length, h and k the output array and offset. Returns
        /// the number of bytes written.
        /// </summary>
        public int TransformBlock(byte[] a, int c, int f, byte[] h, int k)
        {
            int l;
            bool m = c + f <= a.Length;
            if (!m)
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            m = k + f <= h.Length;
            if (!m)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            m = !isBypassed;
            if (!m)
            {
                // In bypass mode the whole length is encrypted in one EncryptBlock call, and f is
                // reported as written.
                ProcessUnbuffered(a, c, f, h, k);
                l = f;
            }
            else
            {
                m = cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB;
                if (!m)
                {
                    // Block modes other than CFB and OFB work only on whole blocks, so any
                    // trailing partial block is dropped from this call. For example, f = 40 with
                    // 16-byte blocks becomes 32.
                    f = f / blockSize * blockSize;
                }

                l = DispatchByMode(a, c, f, h, k);
            }

            return l;
        }

        /// <summary>
        /// Returns f for ECB, CBC, OFB and CFB. For CTS it returns only the bytes actually emitted,
        /// which can be fewer than f because of buffering.
        /// </summary>
        public int DispatchByMode(byte[] a, int c, int f, byte[] h, int k)
        {
            int l;
            bool m = !(cipherMode == CipherMode.ECB);
            if (!m)
            {
                ProcessEcbBlocks(a, c, f, h, k);
            }
            else
            {
                m = !(cipherMode == CipherMode.CBC);
                if (!m)
                {
                    ProcessCbcBlocks(a, c, f, h, k);
                }
                else
                {
                    m = !(cipherMode == CipherMode.OFB);
                    if (!m)
                    {
                        // A feedbackBits of 0, the constructor's value, or a full block width
                        // selects whole-block OFB. A width of 8 selects byte-wise OFB, and any
                        // other width throws.
                        m = feedbackBits != 0 && !(feedbackBits == blockSize * 8);
                        if (!m)
                        {
                            ProcessOfbBlocks(a, c, f, h, k);
                        }
                        else
                        {
                            m = !(feedbackBits == 8);
                            if (!m)
                            {
                                ProcessOfb8Blocks(a, c, f, h, k);
                            }
                            else
                            {
                                throw new Exception(RandomSource.JoinValues<object, object>(feedbackBits, "-bit OFB is not supported.", 'Z', 3));
                            }
                        }
                    }
                    else
                    {
                        m = !(cipherMode == CipherMode.CFB);
                        if (!m)
                        {
                            ProcessCfbBlocks(a, c, f, h, k);
                        }
                        else
                        {
                            m = !(cipherMode == CipherMode.CTS);
                            if (!m)
                            {
                                l = ProcessCtsBuffered(a, c, f, h, k);
                                return l;
                            }
                        }
                    }
                }
            }

            l = f;
            return l;
        }

        /// <summary>
        /// Emits CBC output for all buffered and new input except the last
        /// more-than-one-and-at-most-two blocks, which stay in pendingBuffer for ciphertext
        /// stealing.
        /// </summary>
        protected int ProcessCtsBuffered(byte[] a, int c, int f, byte[] h, int k)
        {
            int l = 0;
            // Finds the largest whole-block count l that leaves at most 2 * blockSize bytes
            // behind. With pendingCount 0, f = 50 and 16-byte blocks, the remainder 50 is greater
            // than 32, then 34 is greater than 32, then 18 fits, so l = 32.
            while (pendingCount + f - l > 2 * blockSize)
            {
                l += blockSize;
            }

            bool s = l <= 0;
            if (!s)
            {
                // Joins the held bytes and the new input so CBC can run over a continuous range.
                // In the example, 32 bytes are encrypted and 18 move into pendingBuffer.
                byte[] m = new byte[pendingCount + f];
                Array.Copy(pendingBuffer, 0, m, 0, pendingCount);
                Array.Copy(a, c, m, pendingCount, f);
                ProcessCbcBlocks(m, 0, l, h, k);
                pendingCount = m.Length - l;
                Array.Copy(m, l, pendingBuffer, 0, pendingCount);
            }
            else
            {
                // Nothing can be emitted yet. Because l is 0, pendingCount + f is at most 2 *
                // blockSize, so the input fits in pendingBuffer.
                Array.Copy(a, c, pendingBuffer, pendingCount, f);
                pendingCount += f;
            }

            int n2 = l;
            return n2;
        }
    }

    abstract class CipherModeTransform : BlockCipherTransform
    {
        internal uint[] encryptTable;

        internal uint[] decryptTable;

        internal int roundCount;

        internal ushort[] sBox;

        internal uint[] inverseSBox;

        internal int blockLength;

        internal uint[] stateWords;

        internal uint[] tempWords;

        internal uint[] rconWords;

        /// <summary>
        /// Must encrypt feedbackRegister in place. The mode routines below depend on the result
        /// being in that same array.
        /// </summary>
        protected abstract void EncryptBlock();

        protected CipherModeTransform(byte[] a, int c, int f, CipherMode h, PaddingMode k)
            : base(a, c, f, h, k)
        {
        }

        /// <summary>
        /// Expects f to be a multiple of blockSize, as TransformBlock rounds down and
        /// TransformFinalBlock pads. Each block is encrypted on its own, with no chaining.
        /// </summary>
        protected override void ProcessEcbBlocks(byte[] a, int c, int f, byte[] h, int k)
        {
            while (f > 0)
            {
                Array.Copy(a, c, feedbackRegister, 0, blockSize);
                c += blockSize;
                EncryptBlock();
                Array.Copy(feedbackRegister, 0, h, k, blockSize);
                k += blockSize;
                f -= blockSize;
            }
        }

        protected override void ProcessCbcBlocks(byte[] a, int c, int f, byte[] h, int k)
        {
            // feedbackRegister starts as the IV and then holds each ciphertext block. XORing the
            // next plaintext into it forms the CBC input.
            Array.Copy(chainIv, 0, feedbackRegister, 0, blockSize);
            while (f > 0)
            {
                for (int m = 0; m < blockSize; m++)
                {
                    feedbackRegister[m] ^= a[c++];
                }

                EncryptBlock();
                Array.Copy(feedbackRegister, 0, h, k, blockSize);
                k += blockSize;
                f -= blockSize;
            }

            // Saves the last ciphertext block so a later call continues the same chain.
            Array.Copy(feedbackRegister, 0, chainIv, 0, blockSize);
        }

        /// <summary>
        /// Encrypting the register over and over gives the keystream. Input is only XORed with it
        /// and never fed back, so encryption and decryption are the same operation.
        /// </summary>
        protected override void ProcessOfbBlocks(byte[] a, int c, int f, byte[] h, int k)
        {
            Array.Copy(chainIv, 0, feedbackRegister, 0, blockSize);
            while (f > 0)
            {
                EncryptBlock();
                // m, worked out from the remaining length and blockSize, is the number of
                // keystream bytes used from this block. This lets a last partial block finish the
                // loop.
                int m = MelmeTro.SftpconnectorOps.Util.GetMinimum(f, blockSize, 359, 'ħ');
                for (int n = 0; n < m; n++)
                {
                    h[k++] = (byte)(feedbackRegister[n] ^ a[c++]);
                    f--;
                }
            }

            Array.Copy(feedbackRegister, 0, chainIv, 0, blockSize);
        }

        protected override void ProcessOfb8Blocks(byte[] a, int c, int f, byte[] h, int k)
        {
            Array.Copy(chainIv, 0, feedbackRegister, 0, blockSize);
            // Keeps the register from before encryption, because the shift below needs its old
            // bytes.
            byte[] l = new byte[blockSize];
            while (f > 0)
            {
                Array.Copy(feedbackRegister, 0, l, 0, blockSize);
                EncryptBlock();
                h[k++] = (byte)(feedbackRegister[0] ^ a[c++]);
                f--;
                // Shifts the register left by one byte and appends the byte just produced. With
                // 16-byte blocks the new register is old bytes 1 to 15 followed by the encrypted
                // byte 0. The last byte is written first because the copy only fills positions 0
                // to 14.
                feedbackRegister[blockSize - 1] = feedbackRegister[0];
                Array.Copy(l, 1, feedbackRegister, 0, blockSize - 1);
            }

            Array.Copy(feedbackRegister, 0, chainIv, 0, blockSize);
        }

        protected override void ProcessCfbBlocks(byte[] a, int c, int f, byte[] h, int k)
        {
            Array.Copy(chainIv, 0, feedbackRegister, 0, blockSize);
            while (f > 0)
            {
                EncryptBlock();
                int m = MelmeTro.SftpconnectorOps.Util.GetMinimum(f, blockSize, 34, 'b');
                for (int n = 0; n < m; n++)
                {
                    // The ciphertext byte goes back into the register, so the next block's
                    // keystream is the encryption of this ciphertext, which is what makes this CFB
                    // rather than OFB.
                    byte b = (byte)(feedbackRegister[n] ^ a[c++]);
                    feedbackRegister[n] = b;
                    h[k++] = b;
                    f--;
                }
            }

            Array.Copy(feedbackRegister, 0, chainIv, 0, blockSize);
        }

        protected override void ProcessUnbuffered(byte[] a, int c, int f, byte[] h, int k)
        {
            // Resizes the working register to exactly f bytes when needed, so bypass calls can use
            // lengths other than blockSize.
            bool l = feedbackRegister != null && feedbackRegister.Length == f;
            if (!l)
            {
                feedbackRegister = new byte[f];
            }

            Array.Copy(a, c, feedbackRegister, 0, f);
            EncryptBlock();
            Array.Copy(feedbackRegister, 0, h, k, f);
        }

        /// <summary>
        /// h is sized for the worst case, but only its first k bytes of leading CBC output are
        /// used.
        /// </summary>
        protected override byte[] ProcessCtsFinal(byte[] a, int c, int f)
        {
            byte[] h = new byte[pendingCount + f];
            int k = ProcessCtsBuffered(a, c, f, h, 0);
            // After buffering, pendingCount is more than one block whenever leading output was
            // emitted. The throw below is only reached when the whole message is one block or
            // shorter.
            bool l = pendingCount <= blockSize;
            if (!l)
            {
                byte[] m = new byte[blockSize];
                // Encrypts the second-to-last block with CBC, which also moves chainIv forward to
                // that ciphertext.
                ProcessCbcBlocks(pendingBuffer, 0, blockSize, m, 0);
                // Zero-fills the rest of the last, partial block so it can be encrypted as a full
                // block.
                for (int o = pendingCount; o < pendingBuffer.Length; o++)
                {
                    pendingBuffer[o] = 0;
                }

                byte[] r = new byte[blockSize];
                ProcessCbcBlocks(pendingBuffer, blockSize, blockSize, r, 0);
                // Output length equals input length: the leading blocks, the full encryption of
                // the padded last block, then the cut-down second-to-last block. With 18 pending
                // bytes and 16-byte blocks, that is k + 16 + 2.
                byte[] u = new byte[k + pendingCount];
                Array.Copy(h, 0, u, 0, k);
                Array.Copy(r, 0, u, k, blockSize);
                Array.Copy(m, 0, u, k + blockSize, pendingCount - blockSize);
                return u;
            }

            throw new Exception("CTS require the plaintext to be longer than one block.");
        }

        public override byte[] TransformFinalBlock(byte[] a, int c, int f)
        {
            byte[] h;
            int k, l;
            bool m = c + f <= a.Length;
            if (!m)
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            m = !isBypassed;
            if (!m)
            {
                h = new byte[f];
                ProcessUnbuffered(a, c, f, h, 0);
            }
            else
            {
                m = !(cipherMode == CipherMode.CTS);
                if (!m)
                {
                    h = ProcessCtsFinal(a, c, f);
                }
                else
                {
                    // k here is the number of bytes past the last whole block. CFB and OFB handle
                    // any length, so they skip both the check and the padding.
                    k = f % blockSize;
                    m = cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB;
                    if (!m)
                    {
                        m = k <= 0 || !(paddingMode == PaddingMode.None);
                        if (!m)
                        {
                            throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                        }

                        m = paddingMode == PaddingMode.None;
                        if (!m)
                        {
                            // Zeros padding adds nothing when the length is already whole blocks.
                            // The other schemes always add blockSize - k bytes, so PKCS7 with k =
                            // 0 adds a full 16-byte block. With f = 20 and 16-byte blocks, l is
                            // 12.
                            l = (k == 0 && paddingMode == PaddingMode.Zeros) ? 0 : blockSize - k;
                            m = l <= 0;
                            if (!m)
                            {
                                byte[] n = new byte[f + l];
                                Array.Copy(a, c, n, 0, f);
                                byte b = 0;
                                switch (paddingMode)
                                {
                                    case PaddingMode.PKCS7:
                                    case PaddingMode.ANSIX923:
                                    case PaddingMode.ISO10126:
                                        // For PKCS7, ANSI X9.23 and ISO 10126, the padding length
                                        // itself is stored. In the example each pad byte, or at
                                        // least the last one, is 12.
                                        b = (byte)l;
                                        break;
                                    case PaddingMode.Zeros:
                                        b = 0;
                                        break;
                                }

                                byte[] r = CryptoHelper.GetRandomBytes(blockSize);
                                for (int o = f; o < f + l; o++)
                                {
                                    byte b2 = b;
                                    // Every pad byte except the last stays b for PKCS7, becomes
                                    // zero for ANSI X9.23, or takes a random byte for ISO 10126.
                                    // The last byte always holds b.
                                    m = o >= f + l - 1;
                                    if (!m)
                                    {
                                        m = !(paddingMode == PaddingMode.ANSIX923);
                                        if (!m)
                                        {
                                            b2 = 0;
                                        }

                                        m = !(paddingMode == PaddingMode.ISO10126);
                                        if (!m)
                                        {
                                            b2 = r[o % blockSize];
                                        }
                                    }

                                    n[o] = b2;
                                }

                                // From here on, the padded copy replaces the caller's range, so
                                // the dispatch below sees whole blocks.
                                a = n;
                                c = 0;
                                f += l;
                            }
                        }
                    }

                    byte[] p = new byte[f];
                    DispatchByMode(a, c, f, p, 0);
                    h = p;
                }
            }

            // Clears the CTS tail and rewinds chainIv to the saved IV on every path, so the next
            // TransformBlock starts a new message.
            pendingCount = 0;
            if (initialIv != null)
            {
                Array.Copy(initialIv, 0, chainIv, 0, initialIv.Length);
            }

            return h;
        }
    }

    sealed class AesTransform : CipherModeTransform
    {
        private uint[] roundKeys;

        private AesEncryptor.StateHolder state;

        /// <summary>
        /// a is the key and c the IV. Blocks are fixed at 16 bytes for both input and output.
        /// </summary>
        internal AesTransform(byte[] a, byte[] c, CipherMode f, PaddingMode h)
        : base(c, 16, 16, f, h)
        {
            state = new AesEncryptor.StateHolder();
            roundKeys = new uint[64];
            int k = 10;
            state.Rounds = k;
            // The return value of ExpandKey replaces the earlier 10 and becomes the round count
            // given to each block encryption.
            int l = RijndaelCore.ExpandKey(a, roundKeys, new uint[64]);
            state.Rounds = l;
            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void EncryptBlock()
        {
            // Encrypts feedbackRegister in place with the expanded roundKeys and the round count
            // from state.
            RijndaelCore.EncryptBlock(feedbackRegister, roundKeys, state.Rounds);
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order these fields, so the struct has no fixed memory
        /// layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CipherState
        {
            internal ContentTypeSelector Options;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct StatusInfo
        {
            internal string Label;

            internal bool IsValid;

            internal int Code;
        }
    }
}
