/*
 * Implements a TEA-style 64-bit block cipher and an XTEA cipher as SymmetricAlgorithm subclasses.
 * Each algorithm class fixes a 128-bit key and default CBC mode with no padding, and hands key,
 * IV, mode and padding to a matching encryptor or decryptor. The TEA transforms read the key once
 * into four big-endian words and call the static round functions in TeaCore2 on the inherited
 * Block buffer. The XTEA transforms load their key through BlockCipher and call its Encrypt or
 * Decrypt. In CFB and OFB the decryptors run the forward cipher, because those modes only encrypt
 * the feedback register.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Web.Security;

namespace ZipOpsc
{
    /// <summary>
    /// Factory for the TEA-style transforms; the round count and variant flag stored here are
    /// copied into each transform when it is created, so later changes do not reach existing
    /// transforms.
    /// </summary>
    internal class TeaAlgorithm2 : SymmetricAlgorithmBase
    {
        private int variant;

        private TeaStateHolders.StateHolder rounds;

        public TeaAlgorithm2()
        {
            this.rounds = new TeaStateHolders.StateHolder();
            // Only 128-bit keys and 64-bit blocks are legal, matching the four key words and two
            // block words that TeaCore2 reads.
            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            base.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            // Sixty-four rounds is the count handed to every transform this instance creates.
            this.rounds.Value = 64;
            base.BlockSizeValue = 64;
            base.FeedbackSizeValue = 64;
            base.KeySizeValue = 128;
            base.ModeValue = CipherMode.CBC;
            base.PaddingValue = PaddingMode.None;
        }

        /// <summary>
        /// Random key length follows KeySizeValue, so 128 bits gives 16 bytes, the exact length
        /// LoadKey reads.
        /// </summary>
        public override void GenerateKey()
        {
            this.WriteKey(FenreNix.CryptoHelper.GetRandomBytes(base.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            this.WriteIV(FenreNix.CryptoHelper.GetRandomBytes(base.BlockSizeValue / 8));
        }

        /// <summary>
        /// The decryptor gets the same round count and variant as the encryptor, which DecryptBlock
        /// needs to undo EncryptBlock.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new TeaDecryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue, this.rounds.Value, variant);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new TeaEncryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue, this.rounds.Value, variant);
        }
    }

    internal sealed class TeaEncryptor : BlockCipherEncryptorBase
    {
        /// <summary>
        /// Returns the algorithm's FeedbackSize; the two int arguments are not read.
        /// </summary>
        internal static int ResolveBlockSize<T0>(T0 algorithm, int key1, int key2) where T0 : SymmetricAlgorithm
        {
            return algorithm.FeedbackSize;
        }

        /// <summary>
        /// Appends the byte's decimal text, so 65 adds "65"; a builder that is not a StringBuilder
        /// throws InvalidCastException.
        /// </summary>
        internal static void AppendByte<T0>(T0 builder, byte value, int key1, int key2) where T0 : class
        {
            ((System.Text.StringBuilder)(object)builder).Append(value);
        }

        private int rounds;

        private TeaStateHolders.StateHolder variant;

        /// <summary>
        /// The key is loaded before rounds and variant are set from the arguments, so the values
        /// passed in are the ones ProcessBlock uses.
        /// </summary>
        internal TeaEncryptor(byte[] strKey, byte[] initVec, CipherMode mode, PaddingMode padding, int uiRounds, int uiBlocksize) : base(initVec, 8, 8, mode, padding)
        {
            variant = new TeaStateHolders.StateHolder();
            this.RoundTablesA = new uint[4];
            rounds = 32;
            variant.Value = 0;
            // Reads bytes 0 to 15 of the key; a key shorter than 16 bytes throws
            // IndexOutOfRangeException.
            TeaCore2.LoadKey(strKey, this.RoundTablesA);
            rounds = uiRounds;
            variant.Value = uiBlocksize;
            this.Reusable = true;
            base.MultiBlock = true;
        }

        /// <summary>
        /// Encrypts the eight bytes of the inherited Block buffer in place.
        /// </summary>
        protected override void ProcessBlock()
        {
            TeaCore2.EncryptBlock(base.Block, this.RoundTablesA, rounds, variant.Value);
        }
    }

    internal sealed class TeaDecryptor : AssemblyLoader
    {
        private uint[] key;

        private int variant;

        private TeaStateHolders.StateHolder rounds;

        internal TeaDecryptor(byte[] strKey, byte[] initVec, CipherMode mode, PaddingMode padding, int uiRounds, int uiBlocksize) : base(initVec, 8, 8, mode, padding)
        {
            rounds = new TeaStateHolders.StateHolder();
            key = new uint[4];
            rounds.Value = 32;
            variant = 0;
            TeaCore2.LoadKey(strKey, key);
            rounds.Value = uiRounds;
            variant = uiBlocksize;
            this.Reusable = true;
            base.MultiBlock = true;
        }

        /// <summary>
        /// CBC and ECB invert the block with DecryptBlock, while CFB and OFB produce keystream with
        /// the forward cipher and so call EncryptBlock.
        /// </summary>
        protected override void ProcessRounds()
        {
            if (base.ChainMode == CipherMode.CFB || base.ChainMode == CipherMode.OFB)
            {
                TeaCore2.EncryptBlock(base.Block, key, rounds.Value, variant);
                return;
            }
            TeaCore2.DecryptBlock(base.Block, key, rounds.Value, variant);
        }

        internal sealed class Record
        {
            internal string Name;

            internal byte[] Data;

            internal int Size;

            internal Record()
            {
            }
        }
    }

    internal sealed class TeaCore2 : TeaAlgorithm2
    {
        internal static int GetListCount<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
        {
            return list.Count;
        }

        internal static DateTime GetTimestamp(int key1, int key2)
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Big-endian read: bytes 01 02 03 04 give 0x01020304; the masks keep each byte in its own
        /// eight bits.
        /// </summary>
        private static uint ReadUInt32(byte[] b, int offset)
        {
            return ((uint)b[offset] << 24 & uint.MaxValue) | ((uint)b[offset + 1] << 16 & 16711680u) | ((uint)b[offset + 2] << 8 & 65280u) | ((uint)b[offset + 3] & 255u);
        }

        public TeaCore2()
        {
        }

        /// <summary>
        /// Big-endian write, the inverse of ReadUInt32, so a read followed by a write leaves the
        /// bytes unchanged.
        /// </summary>
        private static void WriteUInt32(uint c, byte[] b, int offset)
        {
            b[offset] = (byte)(c >> 24);
            b[offset + 1] = (byte)(c >> 16);
            b[offset + 2] = (byte)(c >> 8);
            b[offset + 3] = (byte)c;
        }

        /// <summary>
        /// Fills exactly four words from sixteen bytes; tgt must already have at least four
        /// elements.
        /// </summary>
        internal static void LoadKey(byte[] b, uint[] tgt)
        {
            for (int i = 0; i < 4; i++)
            {
                tgt[i] = TeaCore2.ReadUInt32(b, i * 4);
            }
        }

        /// <summary>
        /// Runs the rounds on two 32-bit halves in place; sum starts at zero and grows by delta
        /// each round, so after n rounds it equals delta times n modulo 2^32.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] key, int rounds, int block_size)
        {
            uint delta = 2654435769u;
            uint sum = 0u;
            uint v0 = TeaCore2.ReadUInt32(block, 0);
            uint v1 = TeaCore2.ReadUInt32(block, 4);
            // The two branches group the mixing terms differently, so a block encrypted with one
            // variant only decrypts with the same variant.
            if (block_size == 0)
            {
                int round = 0;
                while (round < rounds)
                {
                    // Because + binds tighter than ^ and the shifts, this reads (v1 << 4) ^ ((v1
                    // >> 5) + v1); the first half uses the old sum and the second the new one,
                    // picking key words from bits 0–1 and 11–12 of sum.
                    v0 += ((v1 << 4) ^ (v1 >> 5) + v1) ^ (sum + key[sum & 3u]);
                    sum += delta;
                    v1 += ((v0 << 4) ^ (v0 >> 5) + v0) ^ (sum + key[sum >> 11 & 3u]);
                    round++;
                }
            }
            else
            {
                int round = 0;
                while (round < rounds)
                {
                    // Here the shifted values are XORed first and then v1 is added, ((v1 << 4) ^
                    // (v1 >> 5)) + v1, before XOR with the key term.
                    v0 += (((v1 << 4) ^ (v1 >> 5)) + v1 ^ (sum + key[sum & 3u]));
                    sum += delta;
                    v1 += (((v0 << 4) ^ (v0 >> 5)) + v0 ^ (sum + key[sum >> 11 & 3u]));
                    round++;
                }
            }
            TeaCore2.WriteUInt32(v0, block, 0);
            TeaCore2.WriteUInt32(v1, block, 4);
        }

        /// <summary>
        /// Reverses EncryptBlock: it undoes v1 before v0 and walks sum down from its final value,
        /// so it needs the same rounds, key and variant.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] key, int rounds, int block_size)
        {
            uint delta = 2654435769u;
            // For 32 rounds the constant is delta times 32 wrapped to 32 bits: 2654435769 × 32 =
            // 84941944608, minus 19 × 2^32 leaves 3337565984; other counts compute it the same
            // way.
            uint sum = ((rounds == 32) ? 3337565984u : (delta * (uint)rounds));
            uint v0 = TeaCore2.ReadUInt32(block, 0);
            uint v1 = TeaCore2.ReadUInt32(block, 4);
            if (block_size == 0)
            {
                int round = 0;
                while (round < rounds)
                {
                    // Uses the grouping of the block_size == 0 branch of EncryptBlock, with sum
                    // decremented between halves to mirror the encryption order.
                    v1 -= (v0 << 4) ^ (v0 >> 5) + v0 ^ (sum + key[sum >> 11 & 3u]);
                    sum -= delta;
                    v0 -= (v1 << 4) ^ (v1 >> 5) + v1 ^ (sum + key[sum & 3u]);
                    round++;
                }
            }
            else
            {
                int round = 0;
                while (round < rounds)
                {
                    v1 -= ((v0 << 4) ^ (v0 >> 5)) + v0 ^ (sum + key[sum >> 11 & 3u]);
                    sum -= delta;
                    v0 -= ((v1 << 4) ^ (v1 >> 5)) + v1 ^ (sum + key[sum & 3u]);
                    round++;
                }
            }
            TeaCore2.WriteUInt32(v0, block, 0);
            TeaCore2.WriteUInt32(v1, block, 4);
        }
    }

    /// <summary>
    /// Factory for the XTEA transforms; unlike the TEA factory it passes no round count or variant.
    /// </summary>
    internal class XteaAlgorithm : SymmetricAlgorithmBase
    {
        public XteaAlgorithm()
        {
            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            // Block sizes from 64 bits upward in 32-bit steps are legal, and the transforms take
            // their block length from the IV.
            base.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 2147483615, 32) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }
        
        public override void GenerateKey()
        {
            this.WriteKey(FenreNix.CryptoHelper.GetRandomBytes(this.KeySizeValue / 8));
        }
        
        public override void GenerateIV()
        {
            this.WriteIV(FenreNix.CryptoHelper.GetRandomBytes(this.BlockSizeValue / 8));
        }
        
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new XteaDecryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
        }
        
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new XteaEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
        }
    }

    internal sealed class XteaEncryptor : BlockCipherEncryptorBase
    {
        internal static char GetCharAt<T0>(T0 text, int index, int key1, int key2) where T0 : class
        {
            return ((string)(object)text)[index];
        }

        private KeyStore.KeySchedule keySchedule;

        /// <summary>
        /// Block and feedback lengths both come from initVec.Length, so an 8-byte IV gives 8-byte
        /// blocks and a null IV throws.
        /// </summary>
        internal XteaEncryptor(byte[] strKey, byte[] initVec, CipherMode mode, PaddingMode padding) : base(initVec, initVec.Length, initVec.Length, mode, padding)
        {
            keySchedule = new KeyStore.KeySchedule();
            keySchedule.s = new uint[4];
            BlockCipher.LoadKeyWords(strKey, keySchedule.s);
            this.Reusable = true;
            this.MultiBlock = true;
        }

        protected override void ProcessBlock()
        {
            BlockCipher.Encrypt(this.Block, keySchedule.s);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct KeyPair
        {
            internal FenreNix.BigIntegerWrapper First;

            internal FenreNix.BigIntegerWrapper Second;

            internal int Index;
        }
    }

    /// <summary>
    /// Decrypting counterpart of XteaEncryptor; it keeps its four key words in the inherited field
    /// b.
    /// </summary>
    internal sealed class XteaDecryptor : AssemblyLoader
    {
        internal XteaDecryptor(byte[] strKey, byte[] initVec, CipherMode mode, PaddingMode padding) : base(initVec, initVec.Length, initVec.Length, mode, padding)
        {
            this.b = new uint[4];
            BlockCipher.LoadKeyWords(strKey, this.b);
            this.Reusable = true;
            base.MultiBlock = true;
        }

        /// <summary>
        /// As in TeaDecryptor, stream-like modes reuse BlockCipher.Encrypt and only CBC and ECB
        /// call Decrypt.
        /// </summary>
        protected override void ProcessRounds()
        {
            if (base.ChainMode == CipherMode.CFB || base.ChainMode == CipherMode.OFB)
            {
                BlockCipher.Encrypt(this.Block, this.b);
                return;
            }
            BlockCipher.Decrypt(this.Block, this.b);
        }
    }
}
