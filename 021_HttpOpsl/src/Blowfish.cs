/*
 * Implements the XTEA cipher with a fixed 64-bit block and the XXTEA cipher with a block of any
 * whole number of 32-bit words, as CipherBase subclasses that use the SymmetricAlgorithm size and
 * mode fields. XteaAlgorithm and XxteaAlgorithm set the legal sizes and create encryptor and
 * decryptor transforms. Each transform reads the 128-bit key into four big-endian words once, in
 * its constructor. When the base class calls ProcessBlock, the transform runs TeaCore or XxteaCore
 * over workBlock in place. Decryptors call the encrypt routine in CFB and OFB modes. Several
 * classes also carry small static wrappers that forward to framework calls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace HttpOpsl
{
    internal class XteaAlgorithm : CipherBase
    {
        /// <summary>
        /// Iteration count for TeaCore's loops; the constructor sets 64, and each iteration updates
        /// both 32-bit halves of the block.
        /// </summary>
        private int rounds = 0;

        /// <summary>
        /// Passed to the transforms to choose between TeaCore's two round formulas; 0 selects the
        /// first branch.
        /// </summary>
        private int variant = 0;

        /// <summary>
        /// Key and block are each allowed at exactly one size, 128 and 64 bits, and the defaults
        /// are CBC with no padding.
        /// </summary>
        public XteaAlgorithm()
        {
            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            base.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            this.rounds = 64;
            base.BlockSizeValue = 64;
            base.FeedbackSizeValue = 64;
            base.KeySizeValue = 128;
            base.ModeValue = CipherMode.CBC;
            base.PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // KeySizeValue / 8 turns 128 bits into the 16 bytes that LoadKey reads.
            this.SetKeyBytes(CryptoHelpers.Q(base.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // 64 / 8 gives an 8-byte IV, one block long.
            this.SetIvBytes(CryptoHelpers.Q(base.BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Mode, padding, round count and variant are value types passed at creation, so
            // changing them later does not affect transforms already made.
            return new XteaDecryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue, this.rounds, this.variant);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new XteaEncryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue, this.rounds, this.variant);
        }

        internal static void ImportCertificate(IntPtr store, byte[] encoded, int length, ref IntPtr context, int unused1, int unused2)
        {
            nsoftware.Sys.Internal.Public.CertLib.AddEncodedCertToStore(store, encoded, length, ref context);
        }

        internal static void PrepareBlob<T0>(T0 blob, int size, char unused1, int unused2) where T0 : nsoftware.Sys.Internal.Public.CAPIBlob
        {
            blob.Allocate(size);
        }

        internal sealed class CipherState
        {
            internal int Offset;

            internal int Length;

            internal StreamBuffer Handle;

            internal CipherState()
            {
            }
        }
    }

    internal sealed class TeaCore : XteaAlgorithm
    {
        private static uint ReadUInt32(byte[] data, int offset)
        {
            // Assembles four bytes big-endian; for example, bytes 01 02 03 04 give 0x01020304.
            uint result = (uint)data[offset] << 24 & 4278190080u | (uint)data[offset + 1] << 16 & 16711680u | (uint)data[offset + 2] << 8 & 65280u | data[offset + 3] & 255u;
            return result;
        }

        private static void WriteUInt32(uint value, byte[] data, int offset)
        {
            // Inverse of ReadUInt32, writing the most significant byte first.
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Reads the first 16 bytes as four big-endian key words; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static void LoadKey(byte[] data, uint[] key)
        {
            for (int i = 0; i < 4; i++)
            {
                key[i] = ReadUInt32(data, i * 4);
            }
        }

        internal static void EncryptBlock(byte[] data, uint[] key, int rounds, int variant)
        {
            // Added to sum once per iteration; sum is a uint and wraps modulo 2^32, which the
            // decrypt side depends on.
            uint delta = 2654435769u;
            uint sum = 0u;
            // The block is two big-endian halves in bytes 0 to 7; bytes past offset 7 are not
            // touched.
            uint left = ReadUInt32(data, 0);
            uint right = ReadUInt32(data, 4);
            int round;
            // Variant 0 groups the mix as (v << 4) ^ ((v >> 5) + v), and any other value uses ((v
            // << 4) ^ (v >> 5)) + v; the two give different ciphertexts, so both sides must use
            // the same variant.
            if (variant == 0)
            {
                for (round = 0; round < rounds; round++)
                {
                    // The first half picks its key word from the low two bits of sum before delta
                    // is added, and the second half picks it from bits 11 and 12 of the updated
                    // sum.
                    left += (right << 4) ^ ((right >> 5) + right) ^ (sum + key[sum & 3u]);
                    sum += delta;
                    right += (left << 4) ^ ((left >> 5) + left) ^ (sum + key[sum >> 11 & 3u]);
                }
            }
            else
            {
                for (round = 0; round < rounds; round++)
                {
                    left += ((right << 4 ^ right >> 5) + right) ^ (sum + key[sum & 3u]);
                    sum += delta;
                    right += ((left << 4 ^ left >> 5) + left) ^ (sum + key[sum >> 11 & 3u]);
                }
            }
            WriteUInt32(left, data, 0);
            WriteUInt32(right, data, 4);
        }

        internal static void DecryptBlock(byte[] data, uint[] key, int rounds, int variant)
        {
            uint delta = 2654435769u;
            // Decryption replays the rounds backward, so sum starts where encryption ended, at
            // delta * rounds modulo 2^32; 3337565984 is 2654435769 * 32 truncated to 32 bits, the
            // same value the other branch would compute.
            uint sum = rounds == 32 ? 3337565984u : delta * (uint)rounds;
            uint left = ReadUInt32(data, 0);
            uint right = ReadUInt32(data, 4);
            int round;
            if (variant == 0)
            {
                for (round = 0; round < rounds; round++)
                {
                    // The halves are undone in reverse order: right first, with the sum encryption
                    // used for it, then sum steps back so left sees the pre-increment value.
                    right -= (left << 4) ^ ((left >> 5) + left) ^ (sum + key[sum >> 11 & 3u]);
                    sum -= delta;
                    left -= (right << 4) ^ ((right >> 5) + right) ^ (sum + key[sum & 3u]);
                }
            }
            else
            {
                for (round = 0; round < rounds; round++)
                {
                    right -= ((left << 4 ^ left >> 5) + left) ^ (sum + key[sum >> 11 & 3u]);
                    sum -= delta;
                    left -= ((right << 4 ^ right >> 5) + right) ^ (sum + key[sum & 3u]);
                }
            }
            WriteUInt32(left, data, 0);
            WriteUInt32(right, data, 4);
        }

        public TeaCore()
        {
        }

        internal static void TrimList<T0>(T0 list, int index, int count, char unused1, int unused2) where T0 : ArrayList
        {
            list.RemoveRange(index, count);
        }

        internal sealed class CoreState
        {
            internal ChunkWriter Tables;

            internal CoreState()
            {
            }
        }
    }

    internal class XxteaAlgorithm : CipherBase
    {
        public XxteaAlgorithm()
        {
            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            // Block sizes start at 64 bits and go up in 32-bit steps, so a block is two or more
            // whole words.
            base.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 2147483615, 32) };
            base.BlockSizeValue = 64;
            base.FeedbackSizeValue = 64;
            base.KeySizeValue = 128;
            base.ModeValue = CipherMode.CBC;
            base.PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            this.SetKeyBytes(CryptoHelpers.Q(base.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The transforms take their block length from the IV length, so the IV made here fixes
            // the block at BlockSizeValue / 8 bytes.
            this.SetIvBytes(CryptoHelpers.Q(base.BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new XxteaDecryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new XxteaEncryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
        }

        internal sealed class KeyHolder
        {
            internal BracketList KeyMaterial;

            internal KeyHolder()
            {
            }
        }
    }

    internal sealed class XteaEncryptor : ModeTransformBase
    {
        /// <summary>
        /// Round count copied from XteaAlgorithm and read on every block.
        /// </summary>
        private int rounds;

        /// <summary>
        /// E holds the four key words, parsed once here so that no block has to parse the key
        /// again.
        /// </summary>
        private KeyBlobDecoder.WordBuffer keyBuffer;

        internal XteaEncryptor(byte[] KeyData, byte[] IVData, CipherMode Mode, PaddingMode Padding, int CryptRounds, int KeyType) : base(IVData, 8, 8, Mode, Padding)
        {
            this.keyBuffer = new KeyBlobDecoder.WordBuffer();
            this.keyBuffer.E = new uint[4];
            TeaCore.LoadKey(KeyData, this.keyBuffer.E);
            this.rounds = CryptRounds;
            // The variant is kept in the inherited Count field, which ProcessBlock passes to
            // EncryptBlock.
            this.Count = KeyType;
            this.isReusable = true;
            this.canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // Encrypts workBlock in place; the result overwrites the block's first 8 bytes.
            TeaCore.EncryptBlock(this.workBlock, this.keyBuffer.E, this.rounds, this.Count);
        }

        internal static int ParseInt<T0>(T0 text, NumberStyles styles, short unused1, char unused2) where T0 : class
        {
            // The text is cast to string, so a T0 that is not a string throws
            // InvalidCastException.
            return int.Parse((string)(object)text, styles);
        }
    }

    internal sealed class XteaDecryptor : FeedbackTransformBase
    {
        /// <summary>
        /// roundState.index carries the round count here, not a list position.
        /// </summary>
        private ListCursor.CursorState roundState;

        internal XteaDecryptor(byte[] KeyData, byte[] IVData, CipherMode Mode, PaddingMode Padding, int CryptRounds, int KeyType) : base(IVData, 8, 8, Mode, Padding)
        {
            // SpareWords holds the four key words.
            this.SpareWords = new uint[4];
            this.roundState = new ListCursor.CursorState();
            TeaCore.LoadKey(KeyData, this.SpareWords);
            this.roundState.index = CryptRounds;
            // The variant is kept in the inherited Offset field.
            this.Offset = KeyType;
            this.isReusable = true;
            this.canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // In CFB and OFB the cipher only turns feedback into keystream, so decryption in those
            // modes still calls EncryptBlock; every other mode inverts the block with
            // DecryptBlock.
            if (this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB)
            {
                TeaCore.EncryptBlock(this.workBlock, this.SpareWords, this.roundState.index, this.Offset);
            }
            else
            {
                TeaCore.DecryptBlock(this.workBlock, this.SpareWords, this.roundState.index, this.Offset);
            }
        }

        internal static MethodInfo FindMethod<T0, T1>(T1 type, T0 name, Type[] types, short unused1, short unused2) where T0 : class where T1 : Type
        {
            return type.GetMethod((string)(object)name, types);
        }

        internal static DateTimeFormatInfo GetFormatInfo<T0>(T0 culture, int unused1, char unused2) where T0 : CultureInfo
        {
            return culture.DateTimeFormat;
        }
    }

    internal sealed class XxteaEncryptor : ModeTransformBase
    {
        /// <summary>
        /// The base receives IVData.Length as the block length, so a 16-byte IV makes each block
        /// four words; a null IV throws NullReferenceException when the base arguments are
        /// evaluated.
        /// </summary>
        internal XxteaEncryptor(byte[] KeyData, byte[] IVData, CipherMode Mode, PaddingMode Padding) : base(IVData, IVData.Length, IVData.Length, Mode, Padding)
        {
            // PadWords holds the four key words.
            this.PadWords = new uint[4];
            XxteaCore.LoadKeyWords(KeyData, this.PadWords);
            this.isReusable = true;
            this.canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // The whole workBlock is encrypted as one XXTEA block.
            XxteaCore.EncryptBlocks(this.workBlock, this.PadWords);
        }

        internal static string GetDirectory<T0>(T0 path, int unused1, short unused2) where T0 : class
        {
            return Path.GetDirectoryName((string)(object)path);
        }

        internal sealed class BlockBuffer
        {
            internal uint[] Words;

            internal BlockBuffer()
            {
            }
        }
    }

    internal sealed class XxteaCore : XxteaAlgorithm
    {
        private static uint ReadUInt32(byte[] data, int offset)
        {
            uint result = (uint)data[offset] << 24 & 4278190080u | (uint)data[offset + 1] << 16 & 16711680u | (uint)data[offset + 2] << 8 & 65280u | data[offset + 3] & 255u;
            return result;
        }

        private static void WriteUInt32(uint value, byte[] data, int offset)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        internal static void LoadKeyWords(byte[] data, uint[] key)
        {
            for (int i = 0; i < 4; i++)
            {
                key[i] = ReadUInt32(data, i * 4);
            }
        }

        internal static void EncryptBlocks(byte[] data, uint[] key)
        {
            // Only whole 32-bit words are processed, so trailing bytes of a length not divisible
            // by 4 stay unchanged; an array shorter than 4 bytes gives count 0, and the next line
            // then throws DivideByZeroException.
            int count = data.Length >> 2;
            // Fewer words get more rounds: 2 words give 52 / 2 + 6 = 32, 4 words give 13 + 6 = 19,
            // and from 53 words upward the result is the minimum of 6.
            int rounds = 52 / count + 6;
            uint delta = 2654435769u;
            uint sum = 0u;
            uint[] words = new uint[count];
            int p;
            for (p = 0; p < words.Length; p++)
            {
                words[p] = ReadUInt32(data, p * 4);
            }
            uint y;
            // z starts as the last word, so the first update of word 0 mixes in its cyclic left
            // neighbour.
            uint z = words[count - 1];
            int e;
            while (rounds > 0)
            {
                sum += delta;
                // Bits 2 and 3 of sum, XORed with the low two bits of the word index, choose the
                // key word for each update.
                e = (int)(sum >> 2 & 3u);
                // Each word is mixed with its right neighbour y and its just-updated left
                // neighbour z.
                for (p = 0; p < count - 1; p++)
                {
                    y = words[p + 1];
                    words[p] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
                    z = words[p];
                }
                // After the loop p equals count - 1, so the last word wraps around to word 0 as
                // its right neighbour and uses key index ((count - 1) & 3) ^ e.
                y = words[0];
                words[count - 1] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
                z = words[count - 1];
                rounds--;
            }
            for (p = 0; p < count; p++)
            {
                WriteUInt32(words[p], data, p * 4);
            }
        }

        internal static void DecryptBlocks(byte[] data, uint[] key)
        {
            int count = data.Length >> 2;
            int rounds = 52 / count + 6;
            uint delta = 2654435769u;
            // sum starts at delta * rounds modulo 2^32, and the loop stops when it returns to
            // zero, after exactly rounds steps.
            uint sum = delta * (uint)rounds;
            uint[] words = new uint[count];
            int p;
            for (p = 0; p < words.Length; p++)
            {
                words[p] = ReadUInt32(data, p * 4);
            }
            uint z;
            // y starts as word 0 because the backward pass first restores the last word, whose
            // right neighbour is word 0.
            uint y = words[0];
            int e;
            while (sum != 0u)
            {
                e = (int)(sum >> 2 & 3u);
                // Words are restored from count - 1 down to 1, each using its unrestored left
                // neighbour z and its already restored right neighbour y.
                for (p = count - 1; p > 0; p--)
                {
                    z = words[p - 1];
                    words[p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
                    y = words[p];
                }
                z = words[count - 1];
                // p is 0 here, so the key index is e, the same as for word 0 during encryption.
                words[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
                y = words[0];
                // Stepping sum back after the whole pass mirrors encryption, which adds delta
                // before each pass.
                sum -= delta;
            }
            for (p = 0; p < count; p++)
            {
                WriteUInt32(words[p], data, p * 4);
            }
        }

        public XxteaCore()
        {
        }

        internal static Group GetGroup<T0>(T0 groups, int index, short unused1, int unused2) where T0 : GroupCollection
        {
            return groups[index];
        }

        internal sealed class RoundState
        {
            internal BigNumber RoundKeys;

            internal RoundState()
            {
            }
        }
    }

    internal sealed class XxteaDecryptor : FeedbackTransformBase
    {
        /// <summary>
        /// Words holds the four key words, loaded once in the constructor.
        /// </summary>
        private FastPacketBuffer.WordTable keyTable;

        internal XxteaDecryptor(byte[] KeyData, byte[] IVData, CipherMode Mode, PaddingMode Padding) : base(IVData, IVData.Length, IVData.Length, Mode, Padding)
        {
            this.keyTable = new FastPacketBuffer.WordTable();
            this.keyTable.Words = new uint[4];
            XxteaCore.LoadKeyWords(KeyData, this.keyTable.Words);
            this.isReusable = true;
            this.canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // As in XteaDecryptor, CFB and OFB only need the forward cipher, so only the other
            // modes call DecryptBlocks.
            if (this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB)
            {
                XxteaCore.EncryptBlocks(this.workBlock, this.keyTable.Words);
            }
            else
            {
                XxteaCore.DecryptBlocks(this.workBlock, this.keyTable.Words);
            }
        }

        internal static void AbortRequest<T0>(T0 request, short unused1, int unused2) where T0 : WebRequest
        {
            request.Abort();
        }

        internal static int CountMatches<T0>(T0 matches, short unused1, int unused2) where T0 : MatchCollection
        {
            return matches.Count;
        }
    }
}
