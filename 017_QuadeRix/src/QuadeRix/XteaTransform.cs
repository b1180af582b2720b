using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// XTEA (64-bit block, 128-bit key, words big-endian) with a settable count of cycles (R; each
	/// cycle runs both halves, 32 are the standard cipher) and round-function form (F): 0 is the
	/// form of the first published code, v += (v1 &lt;&lt; 4) ^ ((v1 &gt;&gt; 5) + v1) ^ (sum + key), any
	/// other value the corrected form, v += ((v1 &lt;&lt; 4 ^ v1 &gt;&gt; 5) + v1) ^ (sum + key).
	/// </summary>
	internal sealed class XteaTransform : BlockEngineAlgorithm
	{
		private const uint Delta = 0x9E3779B9;
		private int rounds = 32;
		private int variant;

		public XteaTransform() : base(64, 128, new KeySizes(128, 128, 0))
		{
		}

		/// <summary>Sets the number of cycles.</summary>
		public void SetRounds(int count)
		{
			rounds = count;
		}

		/// <summary>Sets the round-function form.</summary>
		public void SetVariant(int form)
		{
			variant = form;
		}

		protected override IBlockCipher CreateEngine()
		{
			return new Engine(rounds, variant);
		}

		internal static uint ReadWord(byte[] data, int offset)
		{
			return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
		}

		internal static void WriteWord(uint value, byte[] data, int offset)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		private sealed class Engine : IBlockCipher
		{
			private readonly uint[] key = new uint[4];
			private readonly int cycles;
			private readonly int form;
			private bool encrypting;

			internal Engine(int cycles, int form)
			{
				this.cycles = cycles;
				this.form = form;
			}

			public string AlgorithmName
			{
				get { return "XTEA"; }
			}

			public int GetBlockSize()
			{
				return 8;
			}

			public void Init(bool forEncryption, ICipherParameters parameters)
			{
				encrypting = forEncryption;
				byte[] k = ((KeyParameter)parameters).GetKey();
				for (int i = 0; i < 4; i++)
				{
					key[i] = ReadWord(k, i * 4);
				}
			}

			private uint Mix(uint v)
			{
				return form == 0 ? (v << 4) ^ ((v >> 5) + v) : ((v << 4) ^ (v >> 5)) + v;
			}

			public int ProcessBlock(byte[] inBuf, int inOff, byte[] outBuf, int outOff)
			{
				uint v0 = ReadWord(inBuf, inOff), v1 = ReadWord(inBuf, inOff + 4);
				if (encrypting)
				{
					uint sum = 0;
					for (int i = 0; i < cycles; i++)
					{
						v0 += Mix(v1) ^ (sum + key[sum & 3]);
						sum += Delta;
						v1 += Mix(v0) ^ (sum + key[(sum >> 11) & 3]);
					}
				}
				else
				{
					uint sum = unchecked(Delta * (uint)cycles);
					for (int i = 0; i < cycles; i++)
					{
						v1 -= Mix(v0) ^ (sum + key[(sum >> 11) & 3]);
						sum -= Delta;
						v0 -= Mix(v1) ^ (sum + key[sum & 3]);
					}
				}
				WriteWord(v0, outBuf, outOff);
				WriteWord(v1, outBuf, outOff + 4);
				return 8;
			}
		}
	}
}
