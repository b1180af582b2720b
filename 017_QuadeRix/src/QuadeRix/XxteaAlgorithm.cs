using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// XXTEA (corrected block TEA): a 128-bit key and a block of any whole number of 32-bit words
	/// from two up (the block size; 64 bits unless set), words read big-endian. x loads the key
	/// words, K encrypts and p decrypts a block in place.
	/// </summary>
	internal sealed class XxteaAlgorithm : BlockEngineAlgorithm
	{
		private const uint Delta = 0x9E3779B9;

		public XxteaAlgorithm() : base(64, 128, new System.Security.Cryptography.KeySizes(128, 128, 0))
		{
			LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(64, 2147483616, 32) };
		}

		protected override IBlockCipher CreateEngine()
		{
			return new Engine(BlockSizeValue / 8);
		}

		internal static void ReadKey(byte[] key, uint[] words)
		{
			for (int i = 0; i < 4; i++)
			{
				words[i] = ReadWord(key, i * 4);
			}
		}

		internal static void EncryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			uint sum = 0, z = v[n - 1], y;
			for (int rounds = 6 + 52 / n; rounds > 0; rounds--)
			{
				sum += Delta;
				uint e = (sum >> 2) & 3;
				for (int p = 0; p < n; p++)
				{
					y = v[(p + 1) % n];
					z = v[p] += Mix(sum, y, z, p, e, key);
				}
			}
			WriteWords(v, block);
		}

		internal static void DecryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			int rounds = 6 + 52 / n;
			uint sum = (uint)rounds * Delta, y = v[0], z;
			for (; rounds > 0; rounds--)
			{
				uint e = (sum >> 2) & 3;
				for (int p = n - 1; p >= 0; p--)
				{
					z = v[(p + n - 1) % n];
					y = v[p] -= Mix(sum, y, z, p, e, key);
				}
				sum -= Delta;
			}
			WriteWords(v, block);
		}

		private static uint Mix(uint sum, uint y, uint z, int p, uint e, uint[] key)
		{
			return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
		}

		private static uint ReadWord(byte[] data, int offset)
		{
			return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
		}

		private static uint[] ReadWords(byte[] block)
		{
			uint[] words = new uint[block.Length / 4];
			for (int i = 0; i < words.Length; i++)
			{
				words[i] = ReadWord(block, i * 4);
			}
			return words;
		}

		private static void WriteWords(uint[] words, byte[] block)
		{
			for (int i = 0; i < words.Length; i++)
			{
				block[i * 4] = (byte)(words[i] >> 24);
				block[i * 4 + 1] = (byte)(words[i] >> 16);
				block[i * 4 + 2] = (byte)(words[i] >> 8);
				block[i * 4 + 3] = (byte)words[i];
			}
		}

		/// <summary>The block function as an engine for the modes of BlockEngineAlgorithm.</summary>
		private sealed class Engine : IBlockCipher
		{
			private readonly byte[] block;
			private readonly uint[] key = new uint[4];
			private bool encrypting;

			internal Engine(int blockSize)
			{
				block = new byte[blockSize];
			}

			public string AlgorithmName
			{
				get { return "XXTEA"; }
			}

			public int GetBlockSize()
			{
				return block.Length;
			}

			public void Init(bool forEncryption, ICipherParameters parameters)
			{
				encrypting = forEncryption;
				ReadKey(((KeyParameter)parameters).GetKey(), key);
			}

			public int ProcessBlock(byte[] inBuf, int inOff, byte[] outBuf, int outOff)
			{
				System.Array.Copy(inBuf, inOff, block, 0, block.Length);
				if (encrypting)
				{
					EncryptBlock(block, key);
				}
				else
				{
					DecryptBlock(block, key);
				}
				System.Array.Copy(block, 0, outBuf, outOff, block.Length);
				return block.Length;
			}
		}
	}
}
