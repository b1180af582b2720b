using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// TEA (64-bit block, 128-bit key, words big-endian) with a settable count of cycles (y); each
	/// cycle runs both halves. 32 cycles are the standard cipher.
	/// </summary>
	internal sealed class TeaTransform : BlockEngineAlgorithm
	{
		private const uint Delta = 0x9E3779B9;
		private int rounds = 32;

		public TeaTransform() : base(64, 128, new KeySizes(128, 128, 0))
		{
		}

		/// <summary>Sets the number of cycles.</summary>
		public void SetRounds(int count)
		{
			rounds = count;
		}

		protected override IBlockCipher CreateEngine()
		{
			return new Engine(rounds);
		}

		internal static void RemoveText<T0>(T0 builder, int start, int length, char key1, int key2) where T0 : class
		{
			((System.Text.StringBuilder)(object)builder).Remove(start, length);
		}

		/// <summary>The text box of DataEntryForm.</summary>
		internal sealed class EntryFields
		{
			internal System.Windows.Forms.TextBox textBox;
		}

		private sealed class Engine : IBlockCipher
		{
			private readonly uint[] key = new uint[4];
			private readonly int cycles;
			private bool encrypting;

			internal Engine(int cycles)
			{
				this.cycles = cycles;
			}

			public string AlgorithmName
			{
				get { return "TEA"; }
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
					key[i] = XteaTransform.ReadWord(k, i * 4);
				}
			}

			public int ProcessBlock(byte[] inBuf, int inOff, byte[] outBuf, int outOff)
			{
				uint v0 = XteaTransform.ReadWord(inBuf, inOff), v1 = XteaTransform.ReadWord(inBuf, inOff + 4);
				if (encrypting)
				{
					uint sum = 0;
					for (int i = 0; i < cycles; i++)
					{
						sum += Delta;
						v0 += ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
						v1 += ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
					}
				}
				else
				{
					uint sum = unchecked(Delta * (uint)cycles);
					for (int i = 0; i < cycles; i++)
					{
						v1 -= ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
						v0 -= ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
						sum -= Delta;
					}
				}
				XteaTransform.WriteWord(v0, outBuf, outOff);
				XteaTransform.WriteWord(v1, outBuf, outOff + 4);
				return 8;
			}
		}
	}
}
