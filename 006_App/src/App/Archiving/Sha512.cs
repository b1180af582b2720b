/*
 * Implements SHA-512 and SHA-384 as HashAlgorithm subclasses, plus two block cipher algorithm
 * types with their encryptor and decryptor transforms. Hash input flows through HashCore into a
 * 128-byte buffer. ProcessBuffer compresses that buffer into eight 64-bit state words whenever it
 * fills, and HashFinal pads, compresses the last block and emits the state big-endian, truncated
 * for Sha384. Each cipher algorithm creates transforms bound to its current mode and padding. Each
 * transform builds its key schedules once in its constructor, and ProcessBlock then runs the
 * single block held in ddd through CipherCore64 or Cipher128Core.
 */
using System;
using System.Security.Cryptography;
namespace App.Archiving
{
    /// <summary>
    /// Keeps the running digest in state and a partial block in buffer. The message length in bits
    /// is a 128-bit count split over bitCountHigh and bitCountLow.
    /// </summary>
    internal class Sha512 : HashAlgorithm, ICloneable
    {
        protected ulong[] state = new ulong[8];
        private int bufferLength = 0;
        private byte[] buffer = new byte[128];
        private ulong bitCountHigh = 0ul;
        private ulong bitCountLow = 0ul;
        private bool finalized = false;
        /// <summary>
        /// Set once the 128-bit bit count wraps past its maximum; HashCore then stops consuming
        /// input until Initialize clears it.
        /// </summary>
        private bool overflowed = false;
        /// <summary>
        /// Sets a 512-bit output, so HashFinal emits 64 bytes; the Sha384 constructor sets 384
        /// afterwards and runs Initialize again.
        /// </summary>
        public Sha512()
        {
            HashSizeValue = 512;
            try
            {
                Initialize();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Copies element by element into the target's own arrays, so the target must already be
        /// constructed and the copy shares no arrays with this instance. HashSizeValue is not
        /// copied and comes from the target's constructor.
        /// </summary>
        protected void CopyTo(Sha512 target)
        {
            for (int i = 0; i < state.Length; ++i)
            {
                target.state[i] = state[i];
            }
            target.bufferLength = bufferLength;
            for (int i = 0; i < buffer.Length; ++i)
            {
                target.buffer[i] = buffer[i];
            }
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.overflowed = overflowed;
        }
        /// <summary>
        /// Sha384 overrides this so that a clone keeps its 384-bit size and type.
        /// </summary>
        public virtual object Clone()
        {
            Sha512 copy;
            copy = new Sha512();
            CopyTo(copy);
            return copy;
        }
        /// <summary>
        /// Resets the counts, buffer fill and both flags, and loads the eight starting words.
        /// Sha384 calls this first and then replaces all eight words, so any reset added here
        /// applies to both.
        /// </summary>
        public override void Initialize()
        {
            bitCountLow = 0ul;
            bitCountHigh = 0ul;
            bufferLength = 0;
            state[0] = 0x6A09E667F3BCC908ul;
            state[1] = 0xBB67AE8584CAA73Bul;
            state[2] = 0x3C6EF372FE94F82Bul;
            state[3] = 0xA54FF53A5F1D36F1ul;
            state[4] = 0x510E527FADE682D1ul;
            state[5] = 0x9B05688C2B3E6C1Ful;
            state[6] = 0x1F83D9ABFB41BD6Bul;
            state[7] = 0x5BE0CD19137E2179ul;
            finalized = false;
            overflowed = false;
        }
        /// <summary>
        /// Counts used here run from 1 to 61. A count of 0 would still return value unchanged,
        /// because C# masks a 64-bit shift count to its low six bits.
        /// </summary>
        private ulong RotateRight(ulong value, int count)
        {
            var result = (value >> count) | (value << (64 - count));
            return result;
        }
        /// <summary>
        /// Pads and compresses only on the first call. Later calls skip that step and return the
        /// same digest from state until Initialize runs.
        /// </summary>
        protected override byte[] HashFinal()
        {
            int i;
            byte[] output;
            if (!finalized)
            {
                AppendPadding();
                // Clears the buffered bytes and counters so that no message data or length stays
                // in the object once the final block has been compressed.
                for (i = 0; i < buffer.Length; ++i)
                {
                    buffer[i] = (byte)0x00;
                }

                bitCountLow = 0ul;
                bitCountHigh = 0ul;
                finalized = true;
            }
            // Produces HashSizeValue / 8 bytes: 64 for Sha512, and 48 for Sha384, which takes only
            // the first six state words.
            HashValue = new byte[HashSizeValue / 8];
            for (i = 0; i < HashValue.Length; ++i)
            {
                // Writes each state word big-endian. For example, i = 9 takes state[1] shifted
                // right by (7 - 1) * 8 = 48 bits, which is the second-highest byte of that word.
                HashValue[i] = (byte)(state[i >> 3] >> ((7 - (i & 7)) << 3));
            }

            output = HashValue;
            return output;
        }
        /// <summary>
        /// Buffers one byte at a time and compresses whenever the buffer reaches 128 bytes, so a
        /// call may leave 0 to 127 bytes pending for the next call or for HashFinal.
        /// </summary>
        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            while (count > 0 && !overflowed)
            {
                count--;
                buffer[bufferLength++] = data[offset++];
                // Counts bits, not bytes. When bitCountLow wraps to zero after 2^61 bytes, the
                // carry goes into bitCountHigh. If that also wraps, overflowed is set, which ends
                // this loop and every later one until Initialize.
                bitCountLow += 8ul;
                if (bitCountLow == 0)
                {
                    bitCountHigh++;
                    if (bitCountHigh == 0)
                    { overflowed = true; }
                }
                if (bufferLength == 128)
                {
                    ProcessBuffer();
                }
            }
        }
        /// <summary>
        /// Compresses the full 128-byte buffer into state and marks the buffer empty; every caller
        /// must have filled all 128 bytes with the block to process.
        /// </summary>
        private void ProcessBuffer()
        {
            var uN = new ulong[80];
            ulong a, b, c, d, e, f, g, h, temp1, temp2;
            int t = 0;
            // Reads the first 16 schedule words big-endian, eight bytes each, so buffer[0] becomes
            // the top byte of uN[0].
            while (t < 16)
            {
                uN[t] = ((ulong)buffer[(t * 8)] << 56) & 0xFF00000000000000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 1] << 48) & 0x00FF000000000000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 2] << 40) & 0x0000FF0000000000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 3] << 32) & 0x000000FF00000000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 4] << 24) & 0x00000000FF000000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 5] << 16) & 0x0000000000FF0000ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 6] << 8) & 0x000000000000FF00ul;
                uN[t] |= ((ulong)buffer[(t * 8) + 7]) & 0x00000000000000FFul;
                ++t;
            }
            // Expands the schedule to 80 words; each new word mixes the words 2, 7, 15 and 16
            // positions earlier through rotations and shifts.
            for (; t < 80; ++t)
            {
                temp1 = RotateRight(uN[t - 15], 1) ^ RotateRight(uN[t - 15], 8) ^ (uN[t - 15] >> 7);
                temp2 = RotateRight(uN[t - 2], 19) ^ RotateRight(uN[t - 2], 61) ^ (uN[t - 2] >> 6);
                uN[t] = uN[t - 16] + temp1 + uN[t - 7] + temp2;
            }
            a = state[0];
            b = state[1];
            c = state[2];
            d = state[3];
            e = state[4];
            f = state[5];
            g = state[6];
            h = state[7];
            // Runs 80 rounds, one per schedule word and per RoundConstants entry. temp1 and temp3
            // are the rotation mix and the majority of a, b and c; temp2 and temp5 are the
            // rotation mix and the choice of e, f and g.
            for (t = 0; t < 80; ++t)
            {
                temp1 = RotateRight(a, 28) ^ RotateRight(a, 34) ^ RotateRight(a, 39);
                var temp3 = (a & b) ^ (a & c) ^ (b & c);
                var temp4 = temp1 + temp3;
                temp2 = RotateRight(e, 14) ^ RotateRight(e, 18) ^ RotateRight(e, 41);
                var temp5 = (e & f) ^ (~e & g);
                var temp6 = h + temp2 + temp5 + RoundConstants[t] + uN[t];
                // Shifts the eight working words down one place; new values enter only at e and a.
                h = g; g = f; f = e;
                e = d + temp6;
                d = c; c = b; b = a;
                a = temp6 + temp4;
            }
            // Adds the working words back into the chaining state, so each block's result depends
            // on every earlier block.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            state[4] += e;
            state[5] += f;
            state[6] += g;
            state[7] += h;
            bufferLength = 0;
        }
        /// <summary>
        /// Appends the 0x80 marker, zeros, and the 16-byte big-endian bit count so the message ends
        /// on a 128-byte boundary, then compresses the last one or two blocks.
        /// </summary>
        private void AppendPadding()
        {
            // The marker needs one byte after the data, and the length needs bytes 112 to 127.
            // With 111 bytes buffered, the marker lands at 111 and one block suffices. With 112 to
            // 127 bytes, the marker fills out this block and the length goes into an extra block
            // of zeros.
            if (bufferLength > 111)
            {
                buffer[bufferLength++] = 0x80;
                while (bufferLength < 128)
                {
                    buffer[bufferLength++] = 0x00;
                }

                ProcessBuffer();
                // ProcessBuffer reset bufferLength to 0 but left the old bytes in place, so bytes
                // 0 to 111 must be zeroed here.
                while (bufferLength < 112)
                {
                    buffer[bufferLength++] = 0x00;
                }
            }
            else
            {
                buffer[bufferLength++] = 0x80;
                while (bufferLength < 112)
                {
                    buffer[bufferLength++] = 0x00;
                }
            }
            // Bytes 112 to 119 take the high count and bytes 120 to 127 the low count, most
            // significant byte first.
            buffer[112] = (byte)((bitCountHigh >> 56) & 0xFF);
            buffer[113] = (byte)((bitCountHigh >> 48) & 0xFF);
            buffer[114] = (byte)((bitCountHigh >> 40) & 0xFF);
            buffer[115] = (byte)((bitCountHigh >> 32) & 0xFF);
            buffer[116] = (byte)((bitCountHigh >> 24) & 0xFF);
            buffer[117] = (byte)((bitCountHigh >> 16) & 0xFF);
            buffer[118] = (byte)((bitCountHigh >> 8) & 0xFF);
            buffer[119] = (byte)(bitCountHigh & 0xFF);
            buffer[120] = (byte)((bitCountLow >> 56) & 0xFF);
            buffer[121] = (byte)((bitCountLow >> 48) & 0xFF);
            buffer[122] = (byte)((bitCountLow >> 40) & 0xFF);
            buffer[123] = (byte)((bitCountLow >> 32) & 0xFF);
            buffer[124] = (byte)((bitCountLow >> 24) & 0xFF);
            buffer[125] = (byte)((bitCountLow >> 16) & 0xFF);
            buffer[126] = (byte)((bitCountLow >> 8) & 0xFF);
            buffer[127] = (byte)(bitCountLow & 0xFF);
            ProcessBuffer();
        }
        /// <summary>
        /// Indexed by round number, 0 to 79, in ProcessBuffer; as a public static array it is
        /// shared by every instance.
        /// </summary>
        public static ulong[] RoundConstants =
        {
            0x428A2F98D728AE22ul, 0x7137449123EF65CDul, 0xB5C0FBCFEC4D3B2Ful, 0xE9B5DBA58189DBBCul,
            0x3956C25BF348B538ul, 0x59F111F1B605D019ul, 0x923F82A4AF194F9Bul, 0xAB1C5ED5DA6D8118ul,
            0xD807AA98A3030242ul, 0x12835B0145706FBEul, 0x243185BE4EE4B28Cul, 0x550C7DC3D5FFB4E2ul,
            0x72BE5D74F27B896Ful, 0x80DEB1FE3B1696B1ul, 0x9BDC06A725C71235ul, 0xC19BF174CF692694ul,
            0xE49B69C19EF14AD2ul, 0xEFBE4786384F25E3ul, 0x0FC19DC68B8CD5B5ul, 0x240CA1CC77AC9C65ul,
            0x2DE92C6F592B0275ul, 0x4A7484AA6EA6E483ul, 0x5CB0A9DCBD41FBD4ul, 0x76F988DA831153B5ul,
            0x983E5152EE66DFABul, 0xA831C66D2DB43210ul, 0xB00327C898FB213Ful, 0xBF597FC7BEEF0EE4ul,
            0xC6E00BF33DA88FC2ul, 0xD5A79147930AA725ul, 0x06CA6351E003826Ful, 0x142929670A0E6E70ul,
            0x27B70A8546D22FFCul, 0x2E1B21385C26C926ul, 0x4D2C6DFC5AC42AEDul, 0x53380D139D95B3DFul,
            0x650A73548BAF63DEul, 0x766A0ABB3C77B2A8ul, 0x81C2C92E47EDAEE6ul, 0x92722C851482353Bul,
            0xA2BFE8A14CF10364ul, 0xA81A664BBC423001ul, 0xC24B8B70D0F89791ul, 0xC76C51A30654BE30ul,
            0xD192E819D6EF5218ul, 0xD69906245565A910ul, 0xF40E35855771202Aul, 0x106AA07032BBD1B8ul,
            0x19A4C116B8D2D0C8ul, 0x1E376C085141AB53ul, 0x2748774CDF8EEB99ul, 0x34B0BCB5E19B48A8ul,
            0x391C0CB3C5C95A63ul, 0x4ED8AA4AE3418ACBul, 0x5B9CCA4F7763E373ul, 0x682E6FF3D6B2B8A3ul,
            0x748F82EE5DEFB2FCul, 0x78A5636F43172F60ul, 0x84C87814A1F0AB72ul, 0x8CC702081A6439ECul,
            0x90BEFFFA23631E28ul, 0xA4506CEBDE82BDE9ul, 0xBEF9A3F7B2C67915ul, 0xC67178F2E372532Bul,
            0xCA273ECEEA26619Cul, 0xD186B8C721C0C207ul, 0xEADA7DD6CDE0EB1Eul, 0xF57D4F7FEE6ED178ul,
            0x06F067AA72176FBAul, 0x0A637DC5A2C898A6ul, 0x113F9804BEF90DAEul, 0x1B710B35131C471Bul,
            0x28DB77F523047D84ul, 0x32CAAB7B40C72493ul, 0x3C9EBE0A15C9BEBCul, 0x431D67C49C100D4Cul,
            0x4CC5D4BECB3E42B6ul, 0x597F299CFC657E2Aul, 0x5FCB6FAB3AD6FAECul, 0x6C44198C4A475817ul
        };
    }
    /// <summary>
    /// Reuses the whole Sha512 pipeline. It differs only in the starting state and the 384-bit
    /// output length, which makes HashFinal emit 48 bytes.
    /// </summary>
    internal sealed class Sha384 : Sha512
    {
        public Sha384()
        {
            HashSizeValue = 384;
            try
            {
                Initialize();
            }
            catch (Exception)
            { }
        }
        public override object Clone()
        {
            Sha384 copy;
            copy = new Sha384();
            CopyTo(copy);
            return copy;
        }
        /// <summary>
        /// Calls the base first so the counts and flags are reset, then overwrites all eight state
        /// words. Reversing the order would leave the Sha512 starting words in place.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            state[0] = 0xCBBB9D5DC1059ED8ul;
            state[1] = 0x629A292A367CD507ul;
            state[2] = 0x9159015A3070DD17ul;
            state[3] = 0x152FECD8F70E5939ul;
            state[4] = 0x67332667FFC00B31ul;
            state[5] = 0x8EB44A8768581511ul;
            state[6] = 0xDB0C2E0D64F98FA7ul;
            state[7] = 0x47B5481DBEFA4FA4ul;
        }
    }
    /// <summary>
    /// Accepts keys of 128 or 192 bits (16 or 24 bytes). Hands the key, IV, mode and padding to
    /// each new transform.
    /// </summary>
    internal class Cipher64Algorithm : BlockCipherBase
    {
        public Cipher64Algorithm()
        {
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{
                    new System.Security.Cryptography.KeySizes(128, 192, 64)
            };
            KeySizeValue = 128;
        }
        /// <summary>
        /// ModeValue and PaddingValue are enum values passed at creation, so changing them later
        /// does not alter transforms already made.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            var transform = new Cipher64Decryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            var transform = new Cipher64Encryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }
        /// <summary>
        /// After the base stores the key, jm is called on KeyValue with the offset of each 8-byte
        /// segment: 0 and 8 for a 16-byte key, plus 16 for a 24-byte key.
        /// </summary>
        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
            BlockCipherBase.jm(KeyValue, 0);
            BlockCipherBase.jm(KeyValue, 8);
            if (KeyValue.Length == 24)
            {
                BlockCipherBase.jm(KeyValue, 16);
            }
        }
    }
    /// <summary>
    /// Processes 8-byte blocks and holds one 32-word schedule per 8-byte key segment.
    /// </summary>
    internal sealed class Cipher64Encryptor : SymmetricEncryptorBase
    {
        internal Cipher64Encryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            WordUtil.Y(key, 0, this.firstKeySchedule);
            WordUtil.Y(key, 8, this.secondKeySchedule);
            // A 24-byte key gets its own third schedule. A 16-byte key makes the third schedule
            // the same array as the first, so blocks run through key segments one, two, one.
            if (key.Length == 24)
            {
                this.thirdKeySchedule = new uint[32];
                WordUtil.Y(key, 16, this.thirdKeySchedule);
            }
            else
            {
                this.thirdKeySchedule = this.firstKeySchedule;
            }
            dcz = true;
            dda = true;
        }
        /// <summary>
        /// Transforms the single block in ddd through CipherCore64.Encrypt, which writes the result
        /// back into the same array.
        /// </summary>
        protected override void ProcessBlock()
        {
            CipherCore64.Encrypt(ddd, firstKeySchedule, secondKeySchedule, thirdKeySchedule);
        }
        private uint[] firstKeySchedule = new uint[32];
        private uint[] secondKeySchedule = new uint[32];
        private uint[] thirdKeySchedule = new uint[32];
    }
    internal sealed class Cipher64Decryptor : SymmetricDecryptorBase
    {
        internal Cipher64Decryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            WordUtil.Y(key, 0, this.firstKeySchedule);
            WordUtil.Y(key, 8, this.secondKeySchedule);
            if (key.Length == 24)
            {
                this.thirdKeySchedule = new uint[32];
                WordUtil.Y(key, 16, this.thirdKeySchedule);
            }
            else
            {
                // Uses the same aliasing as the encryptor, so both sides derive matching schedules
                // from one key.
                this.thirdKeySchedule = this.firstKeySchedule;
            }
            dcz = true;
            dda = true;
        }
        protected override void ProcessBlock()
        {
            // CFB and OFB run the cipher forward in both directions to produce the keystream, so
            // decryption in those modes uses the same call as encryption.
            if (ddf == System.Security.Cryptography.CipherMode.CFB || ddf == System.Security.Cryptography.CipherMode.OFB)
            {
                CipherCore64.Encrypt(ddd, firstKeySchedule, secondKeySchedule, thirdKeySchedule);
            }
            else
            {
                CipherCore64.Decrypt(ddd, firstKeySchedule, secondKeySchedule, thirdKeySchedule);
            }
        }
        private uint[] firstKeySchedule = new uint[32];
        private uint[] secondKeySchedule = new uint[32];
        private uint[] thirdKeySchedule = new uint[32];
    }
    internal sealed class CipherCore64 : Cipher64Algorithm
    {
        /// <summary>
        /// Transforms one 8-byte block in place. It loads two little-endian 32-bit words, applies
        /// ju, jA and ju with the first, second and third schedules, and stores the words back in
        /// the same byte order.
        /// </summary>
        internal static void Encrypt(byte[] block, uint[] firstKeySchedule, uint[] secondKeySchedule, uint[] thirdKeySchedule)
        {
            var words = new uint[2];
            int i, t;
            i = t = 0;
            while (i < 2)
            {
                // Byte t is the least significant, so bytes 01 02 03 04 give words[0] =
                // 0x04030201.
                words[i] = ((uint)block[t++] & 0x000000FF) | (((uint)block[t++] << 8) & 0x0000FF00) | (((uint)block[t++] << 16) & 0x00FF0000);
                words[i] |= ((uint)block[t++] << 24) & 0xFF000000;
                i++;
            }
            WordUtil.ju(words, firstKeySchedule);
            WordUtil.jA(words, secondKeySchedule);
            WordUtil.ju(words, thirdKeySchedule);

            i = t = 0;
            while (i < 2)
            {
                block[t++] = (byte)words[i];
                block[t++] = (byte)(words[i] >> 8);
                block[t++] = (byte)(words[i] >> 16);
                block[t++] = (byte)(words[i] >> 24);
                i++;
            }
        }
        /// <summary>
        /// Mirrors Encrypt: it takes the schedules in reverse order (third, second, first) and
        /// swaps which of ju and jA is applied at each step.
        /// </summary>
        internal static void Decrypt(byte[] block, uint[] firstKeySchedule, uint[] secondKeySchedule, uint[] thirdKeySchedule)
        {
            var words = new uint[2];
            int i, t;
            i = t = 0;
            while (i < 2)
            {
                words[i] = ((uint)block[t++] & 0x000000FF) | (((uint)block[t++] << 8) & 0x0000FF00) | (((uint)block[t++] << 16) & 0x00FF0000);
                words[i] |= ((uint)block[t++] << 24) & 0xFF000000;
                i++;
            }
            WordUtil.jA(words, thirdKeySchedule);
            WordUtil.ju(words, secondKeySchedule);
            WordUtil.jA(words, firstKeySchedule);

            i = t = 0;
            while (i < 2)
            {
                block[t++] = (byte)words[i];
                block[t++] = (byte)(words[i] >> 8);
                block[t++] = (byte)(words[i] >> 16);
                block[t++] = (byte)(words[i] >> 24);
                i++;
            }
        }
    }
    /// <summary>
    /// Defaults to a 256-bit key, a 128-bit block and feedback size, CBC mode and no padding. Keys
    /// may be any whole number of bytes from 16 to 32.
    /// </summary>
    internal class Cipher128Algorithm : CipherAlgorithmBase
    {
        public Cipher128Algorithm()
        {
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{
                    new System.Security.Cryptography.KeySizes(128, 256, 8)
            };
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{
                    new System.Security.Cryptography.KeySizes(128, 128, 0)
            };
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            var transform = new Cipher128Decryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            var transform = new Cipher128Encryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }
        /// <summary>
        /// Draws KeySizeValue / 8 random bytes, which is 32 with the default size, and stores them
        /// through SetKey.
        /// </summary>
        public override void GenerateKey()
        {
            SetKey(RandomBytes.jA(KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            // The IV length comes from the 128-bit block size, whatever the feedback size, so it
            // is 16 bytes.
            ju(RandomBytes.jA(BlockSizeValue / 8));
        }
        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
        }
    }
    /// <summary>
    /// Processes 16-byte blocks. X receives the key together with the 40-word subKeys and 1024-word
    /// sBoxes arrays once, at construction, and every ProcessBlock call reuses those arrays.
    /// </summary>
    internal sealed class Cipher128Encryptor : SymmetricEncryptorBase
    {
        internal Cipher128Encryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            Cipher128Core.X(key, this.subKeys, this.sBoxes);
            dcz = true;
            dda = true;
        }
        protected override void ProcessBlock()
        {
            Cipher128Core.O(ddd, subKeys, sBoxes);
        }
        private uint[] subKeys = new uint[40];
        private uint[] sBoxes = new uint[1024];
    }
    internal sealed class Cipher128Decryptor : SymmetricDecryptorBase
    {
        internal Cipher128Decryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            Cipher128Core.X(key, this.subKeys, this.sBoxes);
            dcz = true;
            dda = true;
        }
        protected override void ProcessBlock()
        {
            // As in the 64-bit decryptor, CFB and OFB use O, the call the encryptor uses, while
            // every other mode uses R.
            if (ddf == System.Security.Cryptography.CipherMode.CFB || ddf == System.Security.Cryptography.CipherMode.OFB)
            {
                Cipher128Core.O(ddd, subKeys, sBoxes);
            }
            else
            {
                Cipher128Core.R(ddd, subKeys, sBoxes);
            }
        }
        private uint[] subKeys = new uint[40];
        private uint[] sBoxes = new uint[1024];
    }
}
