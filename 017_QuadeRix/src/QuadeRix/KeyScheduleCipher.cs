using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// AES (FIPS 197, keys of 128, 192 or 256 bits): the algorithm DefaultCryptoProvider2 creates
	/// for "aes", and the block function the AES transforms run: b expands a key into the round-key
	/// words of both schedules and returns the round count, n encrypts and v decrypts a block in place.
	/// </summary>
	internal sealed class KeyScheduleCipher : BlockEngineAlgorithm
	{
		private static readonly byte[] SBox = new byte[256];
		private static readonly byte[] InverseSBox = new byte[256];

		static KeyScheduleCipher()
		{
			for (int value = 0; value < 256; value++)
			{
				int inverse = 0;
				for (int candidate = 1; value != 0 && candidate < 256; candidate++)
				{
					if (Multiply((byte)value, (byte)candidate) == 1)
					{
						inverse = candidate;
						break;
					}
				}
				int substituted = inverse ^ Rotate(inverse, 1) ^ Rotate(inverse, 2) ^ Rotate(inverse, 3) ^ Rotate(inverse, 4) ^ 0x63;
				SBox[value] = (byte)substituted;
				InverseSBox[substituted] = (byte)value;
			}
		}

		public KeyScheduleCipher() : base(128, 256, new KeySizes(128, 256, 64))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new Engine();
		}

		/// <summary>Expands the key into encryptKeys and decryptKeys (the same words); returns the round count.</summary>
		internal static int b(byte[] key, uint[] encryptKeys, uint[] decryptKeys)
		{
			int keyWords = key.Length / 4, rounds = keyWords + 6;
			uint roundConstant = 1;
			for (int i = 0; i < 4 * (rounds + 1); i++)
			{
				uint word;
				if (i < keyWords)
				{
					word = (uint)key[4 * i] << 24 | (uint)key[4 * i + 1] << 16 | (uint)key[4 * i + 2] << 8 | key[4 * i + 3];
				}
				else
				{
					word = encryptKeys[i - 1];
					if (i % keyWords == 0)
					{
						word = SubstituteWord(word << 8 | word >> 24) ^ (roundConstant << 24);
						roundConstant = Multiply((byte)roundConstant, 2);
					}
					else if (keyWords > 6 && i % keyWords == 4)
					{
						word = SubstituteWord(word);
					}
					word ^= encryptKeys[i - keyWords];
				}
				encryptKeys[i] = word;
				decryptKeys[i] = word;
			}
			return rounds;
		}

		/// <summary>Encrypts the 16-byte block in place.</summary>
		internal static void n(byte[] block, uint[] keys, int rounds)
		{
			AddRoundKey(block, keys, 0);
			for (int round = 1; round <= rounds; round++)
			{
				byte[] shifted = new byte[16];
				for (int i = 0; i < 16; i++)
				{
					shifted[i] = SBox[block[(i + 4 * (i % 4)) % 16]];
				}
				for (int column = 0; column < 4 && round < rounds; column++)
				{
					byte a0 = shifted[4 * column], a1 = shifted[4 * column + 1], a2 = shifted[4 * column + 2], a3 = shifted[4 * column + 3];
					shifted[4 * column] = (byte)(Multiply(a0, 2) ^ Multiply(a1, 3) ^ a2 ^ a3);
					shifted[4 * column + 1] = (byte)(a0 ^ Multiply(a1, 2) ^ Multiply(a2, 3) ^ a3);
					shifted[4 * column + 2] = (byte)(a0 ^ a1 ^ Multiply(a2, 2) ^ Multiply(a3, 3));
					shifted[4 * column + 3] = (byte)(Multiply(a0, 3) ^ a1 ^ a2 ^ Multiply(a3, 2));
				}
				System.Array.Copy(shifted, block, 16);
				AddRoundKey(block, keys, round);
			}
		}

		/// <summary>Decrypts the 16-byte block in place, with the round keys in reverse.</summary>
		internal static void v(byte[] block, uint[] keys, int rounds)
		{
			AddRoundKey(block, keys, rounds);
			for (int round = rounds - 1; round >= 0; round--)
			{
				byte[] shifted = new byte[16];
				for (int i = 0; i < 16; i++)
				{
					shifted[(i + 4 * (i % 4)) % 16] = InverseSBox[block[i]];
				}
				System.Array.Copy(shifted, block, 16);
				AddRoundKey(block, keys, round);
				for (int column = 0; column < 4 && round > 0; column++)
				{
					byte a0 = block[4 * column], a1 = block[4 * column + 1], a2 = block[4 * column + 2], a3 = block[4 * column + 3];
					block[4 * column] = (byte)(Multiply(a0, 14) ^ Multiply(a1, 11) ^ Multiply(a2, 13) ^ Multiply(a3, 9));
					block[4 * column + 1] = (byte)(Multiply(a0, 9) ^ Multiply(a1, 14) ^ Multiply(a2, 11) ^ Multiply(a3, 13));
					block[4 * column + 2] = (byte)(Multiply(a0, 13) ^ Multiply(a1, 9) ^ Multiply(a2, 14) ^ Multiply(a3, 11));
					block[4 * column + 3] = (byte)(Multiply(a0, 11) ^ Multiply(a1, 13) ^ Multiply(a2, 9) ^ Multiply(a3, 14));
				}
			}
		}

		private static void AddRoundKey(byte[] block, uint[] keys, int round)
		{
			for (int i = 0; i < 16; i++)
			{
				block[i] ^= (byte)(keys[round * 4 + i / 4] >> (24 - 8 * (i % 4)));
			}
		}

		private static uint SubstituteWord(uint word)
		{
			return (uint)SBox[word >> 24] << 24 | (uint)SBox[(word >> 16) & 255] << 16 | (uint)SBox[(word >> 8) & 255] << 8 | SBox[word & 255];
		}

		private static int Rotate(int value, int shift)
		{
			return ((value << shift) | (value >> (8 - shift))) & 255;
		}

		private static byte Multiply(byte a, byte b)
		{
			int product = 0, factor = a;
			for (int bits = b; bits != 0; bits >>= 1)
			{
				if ((bits & 1) != 0)
				{
					product ^= factor;
				}
				factor = (factor << 1) ^ ((factor & 128) != 0 ? 0x11B : 0);
			}
			return (byte)product;
		}

		/// <summary>The block function as an engine for the modes of BlockEngineAlgorithm.</summary>
		private sealed class Engine : IBlockCipher
		{
			private readonly uint[] keys = new uint[64];
			private readonly byte[] block = new byte[16];
			private int rounds;
			private bool encrypting;

			public string AlgorithmName
			{
				get { return "AES"; }
			}

			public int GetBlockSize()
			{
				return 16;
			}

			public void Init(bool forEncryption, ICipherParameters parameters)
			{
				encrypting = forEncryption;
				rounds = b(((KeyParameter)parameters).GetKey(), keys, new uint[64]);
			}

			public int ProcessBlock(byte[] inBuf, int inOff, byte[] outBuf, int outOff)
			{
				System.Array.Copy(inBuf, inOff, block, 0, 16);
				if (encrypting)
				{
					n(block, keys, rounds);
				}
				else
				{
					v(block, keys, rounds);
				}
				System.Array.Copy(block, 0, outBuf, outOff, 16);
				return 16;
			}
		}
	}
}
