namespace QuadeRix
{
	using System;

	using System.Runtime.CompilerServices;

	using QuadeRix;

	/// <summary>
	/// Runs the counter-mode steps on one HashState through RoundIndex: 0 while additional data is
	/// hashed, 1 after the IV is turned into the first counter, 2 once payload bytes flow. Each
	/// call moves the state forward only.
	/// </summary>
	internal sealed class GaloisCounterMode : AesGcmCipher
	{
		public const int StateInitial = 0;

		public const int StateEncrypting = 1;

		public const int StateDecrypting = 2;

		public GaloisCounterMode()
		{
		}

		/// <summary>
		/// Resets every buffer and counter, then rebuilds the multiplication tables from the key
		/// already held in WordBuffer, so the key has to be set before this call.
		/// </summary>
		internal static void Initialize(HashState a)
		{
			a.FirstBytes = new byte[16];
			a.SecondBytes = new byte[16];
			a.ThirdBytes = new byte[16];
			a.FourthBytes = new byte[16];
			a.BlockOffset = 0u;
			a.RoundIndex = 0;
			// Stays true only while at most 12 IV bytes have been fed, which selects the short-IV
			// path in EncryptUpdate.
			a.IsFinal = true;
			a.TotalLength = 0uL;
			a.BitCount = 0uL;
			a.StateWords = new ulong[16];
			a.BufferWords = new ulong[16];
			a.Buffer = null;
			GaloisCounterMode.BuildMultiplicationTable(a);
		}

		/// <summary>
		/// Builds 16-entry tables of multiples of the hash key (the encryption of a zero block),
		/// split into high and low 64-bit halves. Entries 8, 4, 2 and 1 come from repeated halving,
		/// and every other entry is the XOR of those.
		/// </summary>
		private static void BuildMultiplicationTable(HashState a)
		{
			object obj = new byte[16];
			RijndaelCore.EncryptBlock((byte[])obj, a.WordBuffer, a.BufferLength);
			ulong num = GaloisCounterMode.ReadUInt32(obj as byte[], 0);
			ulong num2 = GaloisCounterMode.ReadUInt32((byte[])obj, 4);
			ulong num3 = num << 32 | num2;
			num = GaloisCounterMode.ReadUInt32(obj as byte[], 8);
			num2 = GaloisCounterMode.ReadUInt32(obj as byte[], 12);
			ulong num4 = num << 32 | num2;
			a.StateWords[8] = num4;
			a.BufferWords[8] = num3;
			int num5 = 4;
			while (num5 > 0)
			{
				// If the low bit shifts out, this folds the reduction constant back into the high
				// word.
				ulong num6 = (num4 & 1uL) * 3774873600uL;
				num4 = (num3 << 63 | num4 >> 1);
				num3 = (num3 >> 1 ^ num6 << 32);
				a.StateWords[num5] = num4;
				a.BufferWords[num5] = num3;
				num5 >>= 1;
			}
			num5 = 2;
			// Entry n+i equals entry n XOR entry i, which fills 3, 5, 6, 7 and 9 through 15.
			while (num5 <= 8)
			{
				num4 = a.StateWords[num5];
				num3 = a.BufferWords[num5];
				int i = 0;
				while (i < num5)
				{
					a.StateWords[num5 + i] = num4 ^ a.StateWords[i];
					a.BufferWords[num5 + i] = num3 ^ a.BufferWords[i];
					i++;
				}
				num5 *= 2;
			}
		}

		public static void UpdateAad(HashState a, byte[] b)
		{
			if (a.RoundIndex != 0)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid call.");
			}
			if (a.BlockOffset < 0u || a.BlockOffset >= 16u)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (b == null)
			{
				b = new byte[0];
			}
			// More than 12 bytes in total means the IV has to be hashed instead of used as it is.
			if (b.Length + (long)((ulong)a.BlockOffset) > 12L)
			{
				a.IsFinal = false;
			}
			int num = 0;
			int num2 = 0;
			if (a.BlockOffset == 0u)
			{
				// Whole 16-byte blocks are absorbed directly only when nothing is buffered.
				// Otherwise every byte goes through the byte path below.
				for (num = 0; num < (b.Length & -16); num += 16)
				{
					for (int i = 0; i < 16; i++)
					{
						a.FirstBytes[i] ^= b[num + i];
					}
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					a.TotalLength += 128uL;
				}
				num2 += num;
			}
			while (num < b.Length)
			{
				a.FourthBytes[(int)a.BlockOffset] = b[num2];
				num2++;
				a.BlockOffset += 1u;
				if (a.BlockOffset == 16u)
				{
					for (int i = 0; i < 16; i++)
					{
						a.FirstBytes[i] ^= a.FourthBytes[i];
					}
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					a.BlockOffset = 0u;
					a.TotalLength += 128uL;
				}
				num++;
			}
		}

		public static void EncryptUpdate(HashState a, byte[] b)
		{
			if (a.BlockOffset > 16u || a.BlockOffset < 0u)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (a.RoundIndex == 0)
			{
				// A 12-byte IV becomes IV||0x00000001 with no hashing.
				if (a.IsFinal && a.BlockOffset == 12u)
				{
					Buffer.BlockCopy(a.FourthBytes, 0, a.SecondBytes, 0, 12);
					a.SecondBytes[12] = 0;
					a.SecondBytes[13] = 0;
					a.SecondBytes[14] = 0;
					a.SecondBytes[15] = 1;
				}
				else
				{
					for (int i = 0; i < a.BlockOffset; i++)
					{
						a.FirstBytes[i] ^= a.FourthBytes[i];
					}
					if (a.BlockOffset != 0u)
					{
						a.TotalLength += a.BlockOffset * 8u;
						GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					}
					for (int i = 0; i < 8; i++)
					{
						a.FourthBytes[i] = 0;
					}
					// The length block holds the IV bit length as a 64-bit big-endian value in
					// bytes 8 to 15.
					GaloisCounterMode.WriteUInt32((uint)(a.TotalLength >> 32), a.FourthBytes, 8);
					GaloisCounterMode.WriteUInt32((uint)a.TotalLength, a.FourthBytes, 12);
					for (int i = 0; i < 16; i++)
					{
						a.FirstBytes[i] ^= a.FourthBytes[i];
					}
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					Buffer.BlockCopy(a.FirstBytes, 0, a.SecondBytes, 0, 16);
					a.FirstBytes = new byte[16];
				}
				// Q keeps the first counter block, which is used later to mask the tag.
				Buffer.BlockCopy(a.SecondBytes, 0, a.ThirdBytes, 0, 16);
				a.FourthBytes = new byte[16];
				a.BlockOffset = 0u;
				a.TotalLength = 0uL;
				a.RoundIndex = 1;
			}
			if (a.RoundIndex != 1 || a.BlockOffset >= 16u)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (b == null)
			{
				b = new byte[0];
			}
			int num = 0;
			int num2 = 0;
			if (a.BlockOffset == 0u)
			{
				for (num = 0; num < (b.Length & -16); num += 16)
				{
					for (int i = 0; i < 16; i++)
					{
						a.FirstBytes[i] ^= b[num + i];
					}
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					a.TotalLength += 128uL;
				}
				num2 += num;
			}
			while (num < b.Length)
			{
				// Additional data is XORed straight into the hash state. A partial block is left
				// for TransformBytes to finish.
				a.FirstBytes[(int)a.BlockOffset] ^= b[num2];
				num2++;
				a.BlockOffset += 1u;
				if (a.BlockOffset == 16u)
				{
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					a.BlockOffset = 0u;
					a.TotalLength += 128uL;
				}
				num++;
			}
		}

		public static void TransformBytes(HashState a, byte[] b, byte[] c, bool d)
		{
			if (a.BlockOffset > 16u || a.BlockOffset < 0u)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (a.RoundIndex == 1)
			{
				if (a.BlockOffset != 0u)
				{
					a.TotalLength += a.BlockOffset * 8u;
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
				}
				// The counter is incremented before the first keystream block, so the payload
				// starts at counter+1 and Q's block is saved for the tag.
				GaloisCounterMode.IncrementCounter(a.SecondBytes);
				Buffer.BlockCopy(a.SecondBytes, 0, a.FourthBytes, 0, 16);
				RijndaelCore.EncryptBlock(a.FourthBytes, a.WordBuffer, a.BufferLength);
				a.BlockOffset = 0u;
				a.RoundIndex = 2;
			}
			if (a.RoundIndex != 2)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (b == null)
			{
				b = new byte[0];
			}
			int num = 0;
			if (a.BlockOffset == 0u)
			{
				if (d)
				{
					for (num = 0; num < (b.Length & -16); num += 16)
					{
						for (int i = 0; i < 16; i++)
						{
							// The ciphertext gets hashed on both paths. When encrypting that is
							// the output c, and when decrypting it is the input c, read before b
							// is written.
							c[num + i] = (byte)(b[num + i] ^ a.FourthBytes[i]);
							a.FirstBytes[i] ^= c[num + i];
						}
						a.BitCount += 128uL;
						GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
						GaloisCounterMode.IncrementCounter(a.SecondBytes);
						Buffer.BlockCopy(a.SecondBytes, 0, a.FourthBytes, 0, 16);
						RijndaelCore.EncryptBlock(a.FourthBytes, a.WordBuffer, a.BufferLength);
					}
				}
				else
				{
					for (num = 0; num < (b.Length & -16); num += 16)
					{
						for (int i = 0; i < 16; i++)
						{
							a.FirstBytes[i] ^= c[num + i];
							b[num + i] = (byte)(c[num + i] ^ a.FourthBytes[i]);
						}
						a.BitCount += 128uL;
						GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
						GaloisCounterMode.IncrementCounter(a.SecondBytes);
						Buffer.BlockCopy(a.SecondBytes, 0, a.FourthBytes, 0, 16);
						RijndaelCore.EncryptBlock(a.FourthBytes, a.WordBuffer, a.BufferLength);
					}
				}
			}
			while (num < b.Length)
			{
				// A keystream block is refreshed lazily, only when the next byte needs it, so a
				// full final block is hashed in GenerateTag.
				if (a.BlockOffset == 16u)
				{
					a.BitCount += 128uL;
					GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
					GaloisCounterMode.IncrementCounter(a.SecondBytes);
					Buffer.BlockCopy(a.SecondBytes, 0, a.FourthBytes, 0, 16);
					RijndaelCore.EncryptBlock(a.FourthBytes, a.WordBuffer, a.BufferLength);
					a.BlockOffset = 0u;
				}
				byte b2;
				if (d)
				{
					c[num] = (byte)(b[num] ^ a.FourthBytes[(int)a.BlockOffset]);
					b2 = c[num];
				}
				else
				{
					b2 = c[num];
					b[num] = (byte)(c[num] ^ a.FourthBytes[(int)a.BlockOffset]);
				}
				a.FirstBytes[(int)a.BlockOffset] ^= b2;
				a.BlockOffset += 1u;
				num++;
			}
		}

		/// <summary>
		/// Folds in the last partial block and the lengths block (additional-data bits, then
		/// payload bits), and writes up to 16 bytes of E(K, Q) XOR hash into b. A shorter b gives a
		/// truncated tag.
		/// </summary>
		public static void GenerateTag(HashState a, byte[] b)
		{
			if (a.BlockOffset > 16u || a.BlockOffset < 0u)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (a.RoundIndex != 2)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid arguments.");
			}
			if (a.BlockOffset != 0u)
			{
				a.BitCount += a.BlockOffset * 8u;
				GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
			}
			GaloisCounterMode.WriteUInt32((uint)(a.TotalLength >> 32), a.FourthBytes, 0);
			GaloisCounterMode.WriteUInt32((uint)a.TotalLength, a.FourthBytes, 4);
			GaloisCounterMode.WriteUInt32((uint)(a.BitCount >> 32), a.FourthBytes, 8);
			GaloisCounterMode.WriteUInt32((uint)a.BitCount, a.FourthBytes, 12);
			for (int i = 0; i < 16; i++)
			{
				a.FirstBytes[i] ^= a.FourthBytes[i];
			}
			GaloisCounterMode.MultiplyByHashKey(a, a.FirstBytes);
			Buffer.BlockCopy(a.ThirdBytes, 0, a.FourthBytes, 0, 16);
			RijndaelCore.EncryptBlock(a.FourthBytes, a.WordBuffer, a.BufferLength);
			int j = 0;
			while (j < 16 && j < b.Length)
			{
				b[j] = (byte)(a.FourthBytes[j] ^ a.FirstBytes[j]);
				j++;
			}
		}

		private static ulong ReadUInt32(byte[] a, int b)
		{
			ulong num = (ulong)((ulong)(a[b] << 24) & 4278190080uL);
			ulong num2 = (ulong)((ulong)(a[b + 1] << 16) & 16711680uL);
			ulong num3 = (ulong)((ulong)(a[b + 2] << 8) & 65280uL);
			ulong num4 = (ulong)((ulong)a[b + 3] & 255uL);
			return num | num2 | num3 | num4;
		}

		private static void WriteUInt32(uint a, byte[] b, int c)
		{
			b[c] = (byte)(a >> 24);
			b[c + 1] = (byte)(a >> 16);
			b[c + 2] = (byte)(a >> 8);
			b[c + 3] = (byte)a;
		}

		/// <summary>
		/// Multiplies b by the hash key in place, 4 bits at a time from byte 15 down to byte 0.
		/// ReductionTable folds the shifted-out nibble back into the field.
		/// </summary>
		private static void MultiplyByHashKey(HashState a, byte[] b)
		{
			byte b2 = (byte)(b[15] & 15);
			ulong num = a.StateWords[(int)b2];
			ulong y = a.BufferWords[(int)b2];
			for (int i = 15; i >= 0; i--)
			{
				b2 = (byte)(b[i] & 15);
				byte b3 = (byte)((b[i] & 255) >> 4);
				if (i != 15)
				{
					uint carry = (uint)(num & 15uL);
					num = (y << 60 | num >> 4);
					y >>= 4;
					y ^= GaloisCounterMode.ReductionTable[(int)carry] << 48;
					num ^= a.StateWords[(int)b2];
					y ^= a.BufferWords[(int)b2];
				}
				uint lowBits = (uint)(num & 15uL);
				num = (y << 60 | num >> 4);
				y >>= 4;
				y ^= GaloisCounterMode.ReductionTable[(int)lowBits] << 48;
				num ^= a.StateWords[(int)b3];
				y ^= a.BufferWords[(int)b3];
			}
			GaloisCounterMode.WriteUInt32((uint)(y >> 32), b, 0);
			GaloisCounterMode.WriteUInt32((uint)y, b, 4);
			GaloisCounterMode.WriteUInt32((uint)(num >> 32), b, 8);
			GaloisCounterMode.WriteUInt32((uint)num, b, 12);
		}

		private static void IncrementCounter(byte[] a)
		{
			// Only the low 32 bits carry, and they wrap from 0xFFFFFFFF to 0 without touching
			// bytes 0 to 11.
			for (int i = 15; i >= 12; i--)
			{
				byte b4 = ++a[i];
				if ((b4 & 255) != 0)
				{
					return;
				}
			}
		}

		private static ulong[] ReductionTable = new ulong[]
		{
			0uL, 7200uL, 14400uL, 9312uL, 28800uL, 27808uL, 18624uL, 21728uL,
			57600uL, 64800uL, 55616uL, 50528uL, 37248uL, 36256uL, 43456uL, 46560uL
		};
	}
}
