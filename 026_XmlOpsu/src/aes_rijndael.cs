/*
 * Implements ICryptoTransform for a 16-byte block cipher in ECB, CBC, OFB and CFB modes. The base
 * class holds the shared state: WorkingBlock, the running InitialVector and the untouched
 * StartVector. TransformBlock checks the bounds, trims the count to whole blocks outside the
 * stream modes, and dispatches through ProcessBlocks. The encrypt and decrypt subclasses build
 * each mode around an abstract ProcessBlock that transforms WorkingBlock in place, and the two
 * sealed classes supply it with RijndaelCore. TransformFinalBlock adds or strips padding, then
 * resets InitialVector from StartVector so the next message starts from the original IV.
 */
using System;

namespace XmlOpsu {
    using System.Security.Cryptography;

    internal abstract class CipherTransformBase : ICryptoTransform, IDisposable {
        protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessPassThrough(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        /// <summary>
        /// Both flags start false, and the sealed subclasses set them true in their constructors.
        /// </summary>
        protected bool ReuseAllowed = false;
        protected bool MultiBlockAllowed = false;
        protected int InputBlockLength = 0;
        protected int OutputBlockLength = 0;
        /// <summary>
        /// This buffer is one input block long; ProcessBlock reads and writes it in place, and
        /// every mode method stages its data here.
        /// </summary>
        protected byte[] WorkingBlock = null;
        /// <summary>
        /// This holds the chaining value carried from one TransformBlock call to the next, and each
        /// mode method rewrites it as it finishes.
        /// </summary>
        protected byte[] InitialVector = null;
        /// <summary>
        /// This keeps the IV as first given, so TransformFinalBlock can copy it back into
        /// InitialVector.
        /// </summary>
        protected byte[] StartVector = null;
        protected CipherMode Mode = CipherMode.ECB;
        protected PaddingMode Padding = PaddingMode.None;
        protected bool PassThrough = false;
        private bool disposed = false;

        protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) {
            InputBlockLength = inputBlockSize;
            OutputBlockLength = outputBlockSize;
            Mode = mode;
            Padding = padding;
            // With a null iv both vectors stay null, and ECB never reads either of them.
            InitialVector = iv != null ? (byte[])CryptoProvider.CloneArray(iv, 717, 686) : null;
            StartVector = iv != null ? (byte[])iv.Clone() : null;
            WorkingBlock = new byte[InputBlockLength];
        }

        public virtual bool IsReusable() {
            bool result = ReuseAllowed;
            return result;
        }

        public virtual bool AllowsMultipleBlocks() {
            bool result = MultiBlockAllowed;
            return result;
        }

        public virtual int GetInputBlockSize() {
            int result = InputBlockLength;
            return result;
        }

        public virtual int GetOutputBlockSize() {
            int result = OutputBlockLength;
            return result;
        }

        /// <summary>
        /// Each ICryptoTransform property defers to the matching virtual method above, so
        /// overriding the method changes the property too.
        /// </summary>
        public virtual bool CanReuseTransform {
            get {
                bool result = this.IsReusable();
                return result;
            }
        }

        public virtual bool CanTransformMultipleBlocks {
            get {
                bool result = AllowsMultipleBlocks();
                return result;
            }
        }

        public virtual int InputBlockSize {
            get {
                int result = this.GetInputBlockSize();
                return result;
            }
        }

        public virtual int OutputBlockSize {
            get {
                int result = GetOutputBlockSize();
                return result;
            }
        }

        public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int count);

        /// <summary>
        /// Disposing only sets the flag; no buffers or keys are cleared.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!disposed) {
                disposed = true;
            }
        }

        ~CipherTransformBase() {
            this.Dispose2(false);
        }

        public void Dispose() {
            this.Dispose2(true);
        }

        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            int result;
            // The output check reuses the input count, so output must have room for count bytes
            // even though trimming may write fewer.
            bool check = inputOffset + count <= input.Length;
            if (!check) {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            check = outputOffset + count <= output.Length;
            if (!check) {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            check = !PassThrough;
            if (!check) {
                this.ProcessPassThrough(input, inputOffset, count, output, outputOffset);
                result = count;
            }
            else {
                check = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
                if (!check) {
                    // Integer division drops a partial tail: with a count of 40 and a block of 16,
                    // 40 / 16 * 16 = 32 bytes are processed and 32 is returned, and the caller
                    // must resubmit the last 8 bytes.
                    count = count / InputBlockLength * InputBlockLength;
                }

                result = this.ProcessBlocks(input, inputOffset, count, output, outputOffset);
            }

            return result;
        }

        /// <summary>
        /// The return value is the count as received, so callers should pass it already trimmed, as
        /// TransformBlock does.
        /// </summary>
        public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            int result;
            bool check = !(Mode == CipherMode.ECB);
            if (!check) {
                this.ProcessEcb(input, inputOffset, count, output, outputOffset);
            }
            else {
                check = !(Mode == CipherMode.CBC);
                if (!check) {
                    this.ProcessCbc(input, inputOffset, count, output, outputOffset);
                }
                else {
                    check = !(Mode == CipherMode.OFB);
                    if (!check) {
                        this.ProcessOfb(input, inputOffset, count, output, outputOffset);
                    }
                    else {
                        check = !(Mode == CipherMode.CFB);
                        if (!check) {
                            this.ProcessCfb(input, inputOffset, count, output, outputOffset);
                        }
                    }
                }
            }

            result = count;
            return result;
        }

        internal static long GetDateValue(ref DateTime value, int key1, int key2) {
            while (true) {
                // A key XOR of 90 returns Ticks and 91 returns the UTC file time; any other pair
                // keeps the loop running.
                switch (key2 ^ key1) {
                case 90:
                    return value.Ticks;
                case 91:
                    return value.ToFileTimeUtc();
                }
            }
        }
    }

    internal abstract class EncryptingTransform : CipherTransformBase {
        protected abstract void ProcessBlock();

        protected EncryptingTransform(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {
        }

        protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // Count must be a whole number of blocks, since every pass copies a full block;
            // TransformBlock trims and TransformFinalBlock pads to ensure this.
            while (count > 0) {
                CryptoProvider.CopyArray(input, inputOffset, WorkingBlock, 0, InputBlockLength, 430, 461);
                inputOffset += InputBlockLength;
                this.ProcessBlock();
                CryptoProvider.CopyArray(WorkingBlock, 0, output, outputOffset, InputBlockLength, 941, 974);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }
        }

        protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // WorkingBlock starts as the IV. Each plaintext block is XORed into the previous
            // ciphertext still held there and then encrypted, so each output block chains into the
            // next.
            CryptoProvider.CopyArray(InitialVector, 0, WorkingBlock, 0, InputBlockLength, 795, 888);
            while (count > 0) {
                for (int i = 0; i < InputBlockLength;) {
                    WorkingBlock[i] ^= input[inputOffset++];
                    i++;
                }

                this.ProcessBlock();

                CryptoProvider.CopyArray(WorkingBlock, 0, output, outputOffset, InputBlockLength, 717, 686);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }

            // Saving the last ciphertext lets a following TransformBlock call continue the same
            // chain; with a count of 0 the IV is written back unchanged.
            Array.Copy(WorkingBlock, 0, InitialVector, 0, InputBlockLength);
        }

        protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // OFB encrypts WorkingBlock repeatedly to make a keystream and never feeds data back.
            // With a count of 20, the first block uses all 16 keystream bytes and the second uses
            // only 4.
            CryptoProvider.CopyArray(InitialVector, 0, WorkingBlock, 0, InputBlockLength, 471, 436);
            while (count > 0) {
                this.ProcessBlock();
                var chunk = HmacSha224.MinOf(count, InputBlockLength, 963, 997);

                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte)(WorkingBlock[i] ^ input[inputOffset++]);
                    count--;
                }
            }

            // The last keystream block is stored whole, so keystream bytes left unused by a
            // partial chunk are skipped, and the next call starts with a fresh encryption.
            Array.Copy(WorkingBlock, 0, InitialVector, 0, InputBlockLength);
        }

        protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            CryptoProvider.CopyArray(InitialVector, 0, WorkingBlock, 0, InputBlockLength, 109, 14);
            while (count > 0) {
                this.ProcessBlock();
                var chunk = HmacSha224.MinOf(count, InputBlockLength, 305, 279);

                for (int i = 0; i < chunk; i++) {
                    var value = (byte)(WorkingBlock[i] ^ input[inputOffset++]);
                    // The ciphertext byte replaces the keystream byte, so the next ProcessBlock
                    // encrypts the previous ciphertext. After a partial chunk, WorkingBlock holds
                    // ciphertext followed by leftover keystream, and that mix becomes
                    // InitialVector.
                    WorkingBlock[i] = value;
                    output[outputOffset++] = value;
                    count--;
                }
            }

            Array.Copy(WorkingBlock, 0, InitialVector, 0, InputBlockLength);
        }

        protected override void ProcessPassThrough(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // Pass-through runs ProcessBlock on exactly count bytes, so the buffer is reallocated
            // whenever its length differs from count.
            bool sized = WorkingBlock != null && WorkingBlock.Length == count;
            if (!sized) {
                WorkingBlock = new byte[count];
            }

            CryptoProvider.CopyArray(input, inputOffset, WorkingBlock, 0, count, 633, 538);
            this.ProcessBlock();
            Array.Copy(WorkingBlock, 0, output, outputOffset, count);
        }

        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count) {
            bool check = inputOffset + count <= input.Length;
            if (!check) {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            check = !PassThrough;
            if (!check) {
                byte[] passed = new byte[count];
                this.ProcessPassThrough(input, inputOffset, count, passed, 0);
                return passed;
            }
            else {
                // In the stream modes the count need not be a multiple of the block size, and no
                // padding is applied.
                int remainder = count % InputBlockLength;
                check = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
                if (!check) {
                    // This throws only when padding is None and a partial block remains; a
                    // whole-block count with None passes unpadded.
                    check = remainder <= 0 || !(Padding == PaddingMode.None);
                    if (!check) {
                        throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                    }

                    check = Padding == PaddingMode.None;
                    if (!check) {
                        // PKCS7 and the others always add something: a remainder of 4 gives 12 pad
                        // bytes, and a remainder of 0 gives a full 16-byte block. Only Zeros with
                        // a remainder of 0 adds nothing.
                        int padLength = (remainder == 0 && Padding == PaddingMode.Zeros) ? 0 : InputBlockLength - remainder;
                        check = padLength <= 0;
                        if (!check) {
                            var padded = new byte[count + padLength];
                            CryptoProvider.CopyArray(input, inputOffset, padded, 0, count, 121, 26);
                            byte padByte = 0;
                            switch (Padding) {
                            case PaddingMode.PKCS7:
                                // A PKCS7 count of 20 becomes 32 bytes, ending in twelve bytes of
                                // value 12.
                                padByte = (byte)padLength;
                                break;
                            case PaddingMode.Zeros:
                                padByte = 0;
                                break;
                            }

                            for (int index = count; index < count + padLength; index++) {
                                padded[index] = padByte;
                            }
                            // ANSIX923 and ISO10126 have no case in the switch, so they keep
                            // padByte 0 and then get the pad length in the final byte only.
                            if (Padding == PaddingMode.ANSIX923 || Padding == PaddingMode.ISO10126) {
                                padded[count + padLength - 1] = (byte)padLength;
                            }

                            input = padded;
                            inputOffset = 0;
                            count += padLength;
                        }
                    }
                }

                var output = new byte[count];
                this.ProcessBlocks(input, inputOffset, count, output, 0);
                // The reset makes the next message start from the original IV instead of the last
                // chaining value.
                if (StartVector != null) {
                    Array.Copy(StartVector, 0, InitialVector, 0, StartVector.Length);
                }
                var result = output;
                return result;
            }
        }
    }

    internal sealed class BlockEncryptor : EncryptingTransform {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;

        internal BlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
            // ExpandKey fills roundKeys and returns the round count, which replaces the default of
            // 10; the second array is discarded.
            rounds = RijndaelCore.ExpandKey(key, this.roundKeys, new uint[64]);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock() {
            RijndaelCore.EncryptBlock(WorkingBlock, this.roundKeys, rounds);
        }
    }

    internal abstract class DecryptingTransform : CipherTransformBase {
        protected abstract void ProcessBlock();

        protected DecryptingTransform(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {
        }

        protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            while (count > 0) {
                CryptoProvider.CopyArray(input, inputOffset, WorkingBlock, 0, InputBlockLength, 430, 461);
                inputOffset += InputBlockLength;
                this.ProcessBlock();
                CryptoProvider.CopyArray(WorkingBlock, 0, output, outputOffset, InputBlockLength, 941, 974);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }
        }

        /// <summary>
        /// Each ciphertext block is decrypted and XORed with the previous ciphertext held in
        /// InitialVector.
        /// </summary>
        protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            while (count > 0) {
                CryptoProvider.CopyArray(input, inputOffset, WorkingBlock, 0, InputBlockLength, 795, 888);
                this.ProcessBlock();
                
                for (int i = 0; i < InputBlockLength; i++) {
                    // Within each index the XOR must read InitialVector before it is overwritten
                    // with the current ciphertext byte, which then chains into the next block.
                    WorkingBlock[i] ^= InitialVector[i];
                    InitialVector[i] = input[inputOffset++];
                }

                CryptoProvider.CopyArray(WorkingBlock, 0, output, outputOffset, InputBlockLength, 717, 686);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }
        }

        protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // Decryption generates the same keystream as encryption, because it depends only on
            // the IV and the key, never on the data.
            CryptoProvider.CopyArray(InitialVector, 0, WorkingBlock, 0, InputBlockLength, 471, 436);
            while (count > 0) {
                this.ProcessBlock();
                var chunk = HmacSha224.MinOf(count, InputBlockLength, 633, 607);

                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte)(WorkingBlock[i] ^ input[inputOffset++]);
                    count--;
                }
            }

            Array.Copy(WorkingBlock, 0, InitialVector, 0, InputBlockLength);
        }

        protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            CryptoProvider.CopyArray(InitialVector, 0, WorkingBlock, 0, InputBlockLength, 121, 26);
            while (count > 0) {
                this.ProcessBlock();
                var chunk = HmacSha224.MinOf(count, InputBlockLength, 630, 592);

                for (int i = 0; i < chunk; i++) {
                    // The plain byte is computed before the ciphertext byte overwrites
                    // WorkingBlock, because CFB feeds back the ciphertext, which here is the
                    // input.
                    var value = (byte)(WorkingBlock[i] ^ input[inputOffset]);
                    WorkingBlock[i] = input[inputOffset++];
                    output[outputOffset++] = value;
                    count--;
                }
            }

            Array.Copy(WorkingBlock, 0, InitialVector, 0, InputBlockLength);
        }

        protected override void ProcessPassThrough(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            bool sized = WorkingBlock != null && WorkingBlock.Length == count;
            if (!sized) {
                WorkingBlock = new byte[count];
            }

            CryptoProvider.CopyArray(input, inputOffset, WorkingBlock, 0, count, 423, 452);
            this.ProcessBlock();
            Array.Copy(WorkingBlock, 0, output, outputOffset, count);
        }

        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count) {
            bool check = inputOffset + count <= input.Length;
            if (!check) {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            check = !PassThrough;
            if (!check) {
                var passed = new byte[count];
                this.ProcessPassThrough(input, inputOffset, count, passed, 0);
                var result = passed;
                return result;
            }
            else {
                check = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
                if (!check) {
                    // Outside the stream modes the count must be whole blocks; a count of 0 passes
                    // and yields an empty result.
                    check = count % InputBlockLength == 0;
                    if (!check) {
                        throw new Exception("Length must be a multiple of InputBlockSize.");
                    }
                }

                var output = new byte[count];
                this.ProcessBlocks(input, inputOffset, count, output, 0);
                if (StartVector != null) {
                    Array.Copy(StartVector, 0, InitialVector, 0, StartVector.Length);
                }

                // Padding is removed only outside the stream modes, and a padding of None leaves
                // padLength at 0, so the output is returned whole.
                check = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
                if (!check) {
                    int padLength = 0;
                    switch (Padding) {
                    case PaddingMode.PKCS7:
                        // PKCS7 length is taken from the last byte and every pad byte is compared.
                        // An empty output gives 0.
                        padLength = output.Length > 0 ? output[output.Length - 1] : 0;
                        // A last byte of 0 or more than 16 is rejected, and the loop then requires
                        // each of the last padLength bytes to equal padLength. An output ending in
                        // 03 03 03 passes and loses 3 bytes.
                        bool badPad = output.Length > 0 && (padLength == 0 || padLength > InputBlockLength);
                        for (int i = 1; !badPad && i <= padLength && i <= output.Length; i++) {
                            badPad = output[output.Length - i] != padLength;
                        }

                        if (badPad) {
                            throw new CryptographicException(
                                "Invalid padding. This may be an indication that the key is incorrect.");
                        }
                        break;
                    case PaddingMode.ANSIX923:
                    case PaddingMode.ISO10126:
                        // These modes read the length from the last byte and check none of the
                        // other pad bytes; the only limit is the length test below.
                        padLength = output.Length > 0 ? output[output.Length - 1] : 0;
                        break;
                    case PaddingMode.Zeros:
                        // Trailing zeros are counted as padding, so a plaintext ending in 41 00 00
                        // gives 2, and zeros that belong to the data are stripped as well.
                        while (output.Length > padLength && output[output.Length - (1 + padLength)] == 0) {
                            padLength++;
                        }

                        break;
                    }

                    // A pad length larger than the whole output is rejected; this catches an
                    // ANSIX923 or ISO10126 last byte above the output length.
                    check = padLength <= output.Length;
                    if (!check) {
                        throw new CryptographicException(
                            "Invalid padding. This may be an indication that the key is incorrect.");
                    }

                    check = padLength <= 0;
                    if (!check) {
                        var unpadded = new byte[output.Length - padLength];
                        CryptoProvider.CopyArray(output, 0, unpadded, 0, unpadded.Length, 950, 981);
                        output = unpadded;
                    }
                }

                var final = output;
                return final;
            }
        }
    }

    internal sealed class BlockDecryptor2 : DecryptingTransform {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;

        internal BlockDecryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
            // CFB and OFB run the cipher forward in both directions, so they keep the array
            // ExpandKey fills first, which EncryptBlock uses. The other modes keep the second
            // array, which DecryptBlock uses.
            bool blockMode = Mode != CipherMode.CFB && !(Mode == CipherMode.OFB);
            if (!blockMode) {
                rounds = RijndaelCore.ExpandKey(key, this.roundKeys, new uint[64]);
            }
            else {
                rounds = RijndaelCore.ExpandKey(key, new uint[64], this.roundKeys);
            }

            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock() {
            // This test must agree with the constructor's, so that each mode applies the same
            // round-key array that was kept for it.
            bool blockMode = Mode != CipherMode.CFB && !(Mode == CipherMode.OFB);
            if (!blockMode) {
                RijndaelCore.EncryptBlock(WorkingBlock, this.roundKeys, rounds);
            }
            else {
                RijndaelCore.DecryptBlock(WorkingBlock, this.roundKeys, rounds);
            }
        }

        internal static nint GetNextExtension(nint handle, nint previous, int key1, int key2) {
            // The keys must XOR to 92; the handle and previous value are then passed straight to
            // an external certificate library call.
            while ((key2 ^ key1) != 92) {
            }

            return nsoftware.Sys.Internal.Public.CertLib.GetNextExtension(handle, previous);
        }

        internal static string FormatValue(ref ushort value, string format, int key1, int key2) {
            // The keys must XOR to 97; the value is then formatted with the given format string
            // and is not modified.
            while ((key2 ^ key1) != 97) {
            }

            return value.ToString(format);
        }
    }
}
