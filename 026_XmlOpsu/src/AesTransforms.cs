/*
 * Blowfish and a key-checked 64-bit cipher are wired here as block transforms whose ProcessBlock
 * rewrites WorkingBlock in place. Each encryptor or decryptor builds its own key schedule once, in
 * its constructor, and reuses it for every block. BlowfishCore holds the Blowfish arithmetic. It
 * copies the static initial P-array and S-boxes into per-instance arrays, mixes in the key, then
 * encrypts or decrypts one big-endian 8-byte block. KeyCheckedCipher creates the
 * KeyCheckedEncryptor and KeyCheckedDecryptor pair and refuses any key found in its weak or
 * semi-weak tables.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using XmlOpsu;

namespace XmlOpsu
{
    /// <summary>
    /// Encrypting Blowfish transform that owns one expanded key schedule for the key it was built
    /// with.
    /// </summary>
    internal sealed class BlowfishEncryptor : EncryptingTransform
	{
		// expanded key schedule: P-array and the four S-boxes
		private uint[] pArray = new uint[18];
		private uint[] sBox0 = new uint[256];
		private uint[] sBox1 = new uint[256];
		private uint[] sBox2 = new uint[256];
		private uint[] sBox3 = new uint[256];
		/// <summary>
		/// Each instance fills its own copies of the tables, so schedules for different keys share
		/// no state. Building one costs 521 EncipherPair calls: 9 for the P-array and 128 for each
		/// S-box.
		/// </summary>
		internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			BlowfishCore.InitializeKeySchedule(key, pArray, sBox0, sBox1, sBox2, sBox3);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}
		/// <summary>
		/// Only the raw 8-byte block function runs here; any mode chaining happens outside this
		/// method.
		/// </summary>
		protected override void ProcessBlock()
		{
			BlowfishCore.EncryptBlock(WorkingBlock, pArray, sBox0, sBox1, sBox2, sBox3);
		}
	}

    /// <summary>
    /// Decrypting counterpart of BlowfishEncryptor, built from the same key schedule.
    /// </summary>
    internal sealed class BlowfishDecryptor : DecryptingTransform
	{
		// expanded key schedule: P-array and the four S-boxes
		private uint[] pArray = new uint[18];
		private uint[] sBox0 = new uint[256];
		private uint[] sBox1 = new uint[256];
		private uint[] sBox2 = new uint[256];
		private uint[] sBox3 = new uint[256];
		internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			BlowfishCore.InitializeKeySchedule(key, pArray, sBox0, sBox1, sBox2, sBox3);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}
		protected override void ProcessBlock()
		{
			// CFB and OFB only ever run the forward cipher on the feedback block, so decryption in
			// those modes still calls EncryptBlock.
			if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
			{
				BlowfishCore.EncryptBlock(WorkingBlock, pArray, sBox0, sBox1, sBox2, sBox3);
			}
			else
			{
				BlowfishCore.DecryptBlock(WorkingBlock, pArray, sBox0, sBox1, sBox2, sBox3);
			}
		}

		/// <summary>
		/// Returns DateTime.Now only when key2 XOR key1 is 108. For example, key1 = 100 and key2 =
		/// 8 give 100 ^ 8 = 108.
		/// </summary>
		internal static DateTime GetCurrentTime(int key1, int key2)
		{
			switch (key2 ^ key1)
			{
				case 108:
				{
					return DateTime.Now;
				}
				default:
				{
					while (true)
					{
					}
				}
			}
		}

		/// <summary>
		/// Same XOR gate as GetCurrentTime: the ordinal-style CompareTo result comes back only when
		/// key2 ^ key1 is 108.
		/// </summary>
		internal static int CompareStrings(string first, string second, int key1, int key2)
		{
			switch (key2 ^ key1)
			{
				case 108:
				{
					return first.CompareTo(second);
				}
				default:
				{
					while (true)
					{
					}
				}
			}
		}

		/// <summary>
		/// Reports stream.CanWrite only when key2 ^ key1 is 108.
		/// </summary>
		internal static bool StreamCanWrite(Stream stream, int key1, int key2)
		{
			switch (key2 ^ key1)
			{
				case 108:
				{
					return stream.CanWrite;
				}
				default:
				{
					while (true)
					{
					}
				}
			}
		}
	}

    /// <summary>
    /// Static Blowfish primitives over caller-owned tables; nothing here keeps per-key state. The
    /// same five arrays must go first to InitializeKeySchedule and then to every EncryptBlock or
    /// DecryptBlock call.
    /// </summary>
    internal sealed class BlowfishCore : BlowfishCipher
    {
        // initial P-array[18] and S-boxes S0[256], S1[256], S2[256], S3[256]
        private static uint[] initialPArray;
        private static uint[] initialSBox0;
        private static uint[] initialSBox1;
        private static uint[] initialSBox2;
        private static uint[] initialSBox3;

        /// <summary>
        /// Reads four bytes as a big-endian word, so bytes 01 02 03 04 give 0x01020304; data needs
        /// at least offset + 4 bytes.
        /// </summary>
        private static uint ReadWord(byte[] data, int offset)
        {
            uint word = (uint)(data[offset] << 24 & 0xff000000u | data[offset + 1] << 16 & 0x00ff0000u | data[offset + 2] << 8 & 0x0000ff00u | data[offset + 3] & 0x000000ffu);
            return word;
        }

        /// <summary>
        /// Inverse of ReadWord: the most significant byte goes to data[offset].
        /// </summary>
        private static void WriteWord(uint word, byte[] data, int offset)
        {
            data[offset] = (byte) (word >> 24 & 0xff);
            data[offset + 1] = (byte) (word >> 16 & 0xff);
            data[offset + 2] = (byte) (word >> 8 & 0xff);
            data[offset + 3] = (byte) (word & 0x000000ff);
        }

        /// <summary>
        /// Index 0 selects the most significant byte: for 0x11223344, index 0 gives 0x11 and index
        /// 3 gives 0x44.
        /// </summary>
        private static uint GetByte(uint word, int index)
        {
            uint value = word >> (3 - index) * 8 & 0xff;
            return value;
        }

        /// <summary>
        /// Used to seed each instance's arrays from the static initial tables before the key is
        /// mixed in.
        /// </summary>
        public static void CopyWords(uint[] source, int sourceIndex, uint[] destination, int destinationIndex, int length)
        {
            CryptoProvider.CopyArray(source, sourceIndex, destination, destinationIndex, length, 797, 894);
        }

        /// <summary>
        /// The key's length sets where the key bytes wrap. An empty key makes the first % by zero
        /// throw DivideByZeroException.
        /// </summary>
        internal static void InitializeKeySchedule(byte[] key, uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3)
        {
            var keyLength = key.Length;
            CopyWords(initialPArray, 0, pArray, 0, 18);
            CopyWords(initialSBox0, 0, sBox0, 0, 256);
            CopyWords(initialSBox1, 0, sBox1, 0, 256);
            CopyWords(initialSBox2, 0, sBox2, 0, 256);
            CopyWords(initialSBox3, 0, sBox3, 0, 256);

            // offset is the current byte offset in the key; it wraps around the key length
            int offset;
            int i;
            for (offset = 0, i = 0; i < 18; i++)
            {
                // Packs four key bytes big-endian, wrapping around the key. With a 5-byte key, the
                // first word takes bytes 0-3 and offset becomes 4. The second takes bytes 4, 0, 1,
                // 2 and offset becomes (4 + 4) % 5 = 3.
                var word = (((((uint) key[offset%keyLength] & 0x000000ffu)*0x00000100u) |
                          ((uint) key[(offset + 1)%keyLength] & 0x000000ffu))*0x00000100u |
                         ((uint) key[(offset + 2)%keyLength] & 0x000000ffu))*0x00000100u |
                        ((uint) key[(offset + 3)%keyLength] & 0x000000ffu);

                pArray[i] = pArray[i] ^ word;
                offset = (offset + 4)%keyLength;
            }
            // Single-element arrays let EncipherPair update both halves in place. They start at 0,
            // and each call enciphers the previous output, so every new subkey depends on the ones
            // replaced before it.
            uint[] left = new uint[1];
            uint[] right = new uint[1];
            // The P-array is rewritten first, so every S-box fill below already uses the key-mixed
            // P values. Reordering these five loops changes every resulting subkey.
            for (i = 0; i < 18; i += 2)
            {
                EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
                pArray[i] = left[0];
                pArray[i + 1] = right[0];
            }

            // Each 256-entry S-box takes 128 calls, two words per call.
            for (i = 0; i < 256; i += 2)
            {
                EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
                sBox0[i] = left[0];
                sBox0[i + 1] = right[0];
            }

            for (i = 0; i < 256; i += 2)
            {
                EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
                sBox1[i] = left[0];
                sBox1[i + 1] = right[0];
            }

            for (i = 0; i < 256; i += 2)
            {
                EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
                sBox2[i] = left[0];
                sBox2[i + 1] = right[0];
            }

            for (i = 0; i < 256; i += 2)
            {
                EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
                sBox3[i] = left[0];
                sBox3[i + 1] = right[0];
            }
        }

        /// <summary>
        /// Sixteen Feistel rounds over one 64-bit pair, held as left[0] and right[0]. P[0] is XORed
        /// in before the rounds, P[1] through P[16] inside them and P[17] after them.
        /// </summary>
        private static void EncipherPair(uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3, uint[] left, uint[] right)
        {
            left[0] ^= pArray[0];
            // i runs 0, 2, ..., 14, so the Round calls use P indices 1, 2, ..., 16, alternately
            // updating the right and the left half.
            for (uint i = 0; i < 16;)
            {
                right[0] = Round(pArray, sBox0, sBox1, sBox2, sBox3, right[0], left[0], i + (uint) 1);
                left[0] = Round(pArray, sBox0, sBox1, sBox2, sBox3, left[0], right[0], i + (uint) 2);
                i += 2;
            }
            // The closing swap undoes the last half exchange, giving the standard Blowfish output
            // order.
            right[0] = right[0] ^ pArray[17];
            var swap = left[0];
            left[0] = right[0];
            right[0] = swap;
        }

        /// <summary>
        /// Runs EncipherPair's steps with the P indices reversed: 17, then 16 down to 1, then 0.
        /// This exactly inverts it for the same schedule.
        /// </summary>
        private static void DecipherPair(uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3, uint[] left, uint[] right)
        {
            left[0] ^= pArray[17];
            // i runs 16, 14, ..., 2, so the Round indices go 16, 15, ..., 1.
            for (var i = (uint) 16; i != 0;)
            {
                right[0] = Round(pArray, sBox0, sBox1, sBox2, sBox3, right[0], left[0], i);
                left[0] = Round(pArray, sBox0, sBox1, sBox2, sBox3, left[0], right[0], i - (uint) 1);
                i -= 2;
            }   
        
            right[0] = right[0] ^ pArray[0];
            var swap = left[0];
            left[0] = right[0];
            right[0] = swap;
        }

        /// <summary>
        /// Blowfish F function plus XOR. In C#, + binds tighter than ^, so this computes ((S0[a] +
        /// S1[b]) ^ S2[c]) + S3[d], with a being the top byte of half. The additions wrap modulo
        /// 2^32 in the default unchecked context. The result is then XORed with P[index] and with
        /// the other half.
        /// </summary>
        private static uint Round(uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3, uint value, uint half, uint index)
        {
            var sum = sBox0[GetByte(half, 0)] + sBox1[GetByte(half, 1)] ^ sBox2[GetByte(half, 2)];
            var mixed = sum + sBox3[GetByte(half, 3)];
            var keyed = mixed ^ pArray[index];
            var result = keyed ^ value;

            return result;
        }

        /// <summary>
        /// Encrypts the first 8 bytes of block in place: bytes 0-3 are the left half and bytes 4-7
        /// the right, both big-endian.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3)
        {
            uint[] left, right;
            var leftWord = new uint[1];
            var rightWord = new uint[1];
            leftWord[0] = ReadWord(block, 0);
            left = leftWord;
            rightWord[0] = ReadWord(block, 4);
            right = rightWord;

            EncipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
            WriteWord(left[0], block, 0);
            WriteWord(right[0], block, 4);
        }

        /// <summary>
        /// Mirror of EncryptBlock using DecipherPair. It must get the same schedule arrays used for
        /// encryption.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] pArray, uint[] sBox0, uint[] sBox1, uint[] sBox2, uint[] sBox3)
        {
            uint[] left, right;
            var leftWord = new uint[1];
            var rightWord = new uint[1];
            leftWord[0] = ReadWord(block, 0);
            left = leftWord;
            rightWord[0] = ReadWord(block, 4);
            right = rightWord;

            DecipherPair(pArray, sBox0, sBox1, sBox2, sBox3, left, right);
            WriteWord(left[0], block, 0);
            WriteWord(right[0], block, 4);            
        }
    }

    /// <summary>
    /// Cipher settings object for the 64-bit cipher used by KeyCheckedEncryptor and
    /// KeyCheckedDecryptor. Every key set through SetKey is checked against the weak and semi-weak
    /// tables.
    /// </summary>
    internal class KeyCheckedCipher : SymmetricCipherBase
    {
        // Weak keys
        private static byte[][] weakKeys;

        // Semi-weak keys
        private static byte[][] semiWeakKeys;

        public KeyCheckedCipher()
        {
            KeyCheckedCipher keyCipher = this;
            System.Security.Cryptography.KeySizes[] keySizes = new System.Security.Cryptography.KeySizes[1];
            // Keys may be 40 to 128 bits in 8-bit steps. The block is fixed at 64 bits, with a
            // 128-bit key, CBC and no padding as defaults.
            keySizes[0] = new System.Security.Cryptography.KeySizes(40, 128, 8);
            keyCipher.LegalKeySizesValue = keySizes;
            KeyCheckedCipher blockCipher = this;
            System.Security.Cryptography.KeySizes[] keySize = new System.Security.Cryptography.KeySizes[1];
            keySize[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
            blockCipher.LegalBlockSizesValue = keySize;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue =System.Security.Cryptography.PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Mode and padding are enum values, so each transform keeps the settings current when
            // it was created.
            return new KeyCheckedDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new KeyCheckedEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override void GenerateKey()
        {
            // With the default 128-bit key this asks ByteFiller.U for 16 bytes, and the result
            // goes through SetKey, so a generated key is weak-key checked too.
            SetKey(ByteFiller.U(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            SetIV(ByteFiller.U(BlockSizeValue / 8));
        }

        public override void SetKey(byte[] rgbKey)
        {
            // The check throws before base.SetKey is reached.
            ThrowIfWeakKey(rgbKey, 0);
            base.SetKey(rgbKey);
        }

        /// <summary>
        /// The weak table is tested before the semi-weak one, so a key in both reports the weak-key
        /// message.
        /// </summary>
        protected static void ThrowIfWeakKey(byte[] key, int offset)
        {
            if (IsWeakKey(key, 0))
            {
                throw new CryptographicException("Attempt to set key with weak key");
            }
            if (IsSemiWeakKey(key, 0))
            {
                throw new CryptographicException("Attempt to set key with semi weak key");
            }
        }

        /// <summary>
        /// A key matches only when all 16 bytes starting at offset equal one table entry; the loop
        /// stops at the first differing byte.
        /// </summary>
        public static bool IsSemiWeakKey(byte[] key, int offset)
        {
            for (int i = 0; i < semiWeakKeys.Length; i++)
            {
                int j = 0;
                while (j < 16 && semiWeakKeys[i][j] == key[j + offset])
                {
                    j++;
                }
                if (j == 16)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsWeakKey(byte[] key, int offset)
        {
            for (int i = 0; i < weakKeys.Length; i++)
            {
                int j = 0;
                while (j < 16 && weakKeys[i][j] == key[j + offset])
                {
                    j++;
                }
                if (j == 16)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Encrypting transform for KeyCheckedCipher. It holds 16 word subkeys and 16 byte subkeys,
    /// plus the round count, all set up once in the constructor.
    /// </summary>
    internal sealed class KeyCheckedEncryptor : EncryptingTransform
    {
        // subkey table
        private uint[] maskingKeys = new uint[16];
        private byte[] rotationKeys = new byte[16];
        private int rounds = 16;
        internal KeyCheckedEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // rounds starts at 16 and is replaced by the value M returns for this key.
            rounds = Cast128Algorithm.M(key, maskingKeys, rotationKeys);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }
        protected override void ProcessBlock()
        {
            Cast128Algorithm.x(WorkingBlock, maskingKeys, rotationKeys, rounds);
        }
    }

    /// <summary>
    /// Decrypting transform for KeyCheckedCipher; its subkeys are built the same way as the
    /// encryptor's.
    /// </summary>
    internal sealed class KeyCheckedDecryptor : DecryptingTransform
    {
        // subkey table
        private uint[] maskingKeys = new uint[16];
        private byte[] rotationKeys = new byte[16];
        private int rounds = 16;
        internal KeyCheckedDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            rounds = Cast128Algorithm.M(key, maskingKeys, rotationKeys);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // As in BlowfishDecryptor, CFB and OFB use the forward direction even when decrypting.
            if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
            {
                Cast128Algorithm.x(WorkingBlock, maskingKeys, rotationKeys, rounds);
            }
            else
            {
                Cast128Algorithm.w(WorkingBlock, maskingKeys, rotationKeys, rounds);
            }
        }

		/// <summary>
		/// Copies source into destination starting at index only when key2 XOR key1 is 55.
		/// </summary>
		internal static void CopyArrayPart(Array source, Array destination, int index, int key1, int key2)
		{
			switch (key2 ^ key1)
			{
				case 55:
				{
					source.CopyTo(destination, index);
					break;
				}
				default:
				{
					while (true)
					{
					}
				}
			}
		}
    }
}
