using MelmeTro.AppServer;
using System.Configuration.Install;
using System.IO;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class AppConstants
	{
		#region fields
		public const string ProductName = "MelmeTro Connect";
		public const string ConfigFileName = "SolviTia.xml";
		public const string ServiceName = "SolviTia";
		public const string LogFileName = "SolviTia.log";
		/// <summary>
		/// The Global\ prefix makes the mutex visible across all Windows sessions, so only one
		/// instance can hold it machine-wide.
		/// </summary>
		public const string MutexName = "Global\\SolviTiaMutex79248c6f-8916-4afd-92ef-684ca5ecd004";
		public const string EmptyText = "";
		public const string ArchiveTag = "AR";
		public const string VersionString = "16.0.5976.0";
		public const string BrandName = "MelmeTro";
		public const string PortSettingKey = "Port";
		public static int DefaultPort()
		{
			int n = 8001;
			return n;
		}
		public static int AlternatePort()
		{
			int n = 8401;
			return n;
		}
		#endregion
		#region methods
		internal static int CaptureLength<T0>(T0 capture, short check1, int check2) where T0 : Capture
		{
			return capture.Length;
		}
		internal static bool IsRootedPath<T0>(T0 path, short check1, short check2) where T0 : class
		{
			// path must be a string or null, otherwise the cast throws.
			return Path.IsPathRooted((string)(object)path);
		}
		#endregion
		#region classes
		internal sealed class CounterPair
		{
			internal int Position;
			internal int Limit;
		}
		internal sealed class Timestamp
		{
			internal long Ticks;
		}
		#endregion
	}
}

namespace SyleNia
{
	internal abstract class SymmetricBase : SymmetricAlgorithm
	{
		#region methods
		public virtual int ReadBlockSize()
		{
			return KeySizeValue;
		}
		public virtual void WriteBlockSize(int n)
		{
			KeySize = n;
		}
		public virtual int ReadKeySize()
		{
			return BlockSizeValue;
		}
		public virtual void WriteFeedbackSize(int n)
		{
			BlockSize = n;
		}
		public virtual int ReadFeedbackSize()
		{
			return FeedbackSizeValue;
		}
		public virtual void WriteKeySize(int n)
		{
			FeedbackSize = n;
		}
		public virtual byte[] ReadIV()
		{
			return IV;
		}
		public virtual void WriteIV(byte[] n)
		{
			// The input is cloned so later changes by the caller do not alter the stored IV.
			IV = (byte[])n.Clone();
		}
		public virtual byte[] ReadKey()
		{
			return Key;
		}
		public virtual void WriteKey(byte[] n)
		{
			// The input is cloned so later changes by the caller do not alter the stored key.
			Key = (byte[])n.Clone();
		}
		internal static FileStream OpenFile<T0>(T0 path, FileMode mode, FileAccess access, short check1, int check2) where T0 : class
		{
			return File.Open((string)(object)path, mode, access);
		}
		#endregion
		#region classes
		internal sealed class TransformPair
		{
			#region fields
			internal BigNumber Primary;
			internal BigNumber Secondary;
			#endregion
		}
		#endregion
	}
}

namespace SyleNia
{
	internal class AesCipher : SymmetricBase
	{
		public AesCipher()
		{
			// Keys may be 128, 192 or 256 bits. The block is fixed at 128 bits.
			LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(
					128, 256, 64)
			};
			LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(
					128, 128, 0)
			};
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			// With no padding, callers must supply data whose length is a multiple of 16 bytes.
			PaddingValue = PaddingMode.None;
		}
		public override void GenerateKey()
		{
			// With the default 256-bit size this gives 32 bytes.
			WriteKey(BitMath.GetBytes(KeySizeValue / 8));
		}
		public override void GenerateIV()
		{
			WriteIV(BitMath.GetBytes(BlockSizeValue / 8));
		}
		public override ICryptoTransform CreateDecryptor(byte[] n, byte[] e)
		{
			ICryptoTransform transform = new ModeAwareWideKeyCipher(n, e, ModeValue, PaddingValue);
			return transform;
		}
		public override ICryptoTransform CreateEncryptor(byte[] n, byte[] e)
		{
			ICryptoTransform transform = new WideKeyCipher(n, e, ModeValue, PaddingValue);
			return transform;
		}
	}
	internal sealed class AesEngine : AesCipher
	{
		#region fields
		private static uint[] sBox;
		private static uint[] encTable0;
		private static uint[] encTable1;
		private static uint[] encTable2;
		private static uint[] encTable3;
		private static uint[] invSBox;
		private static uint[] decTable0;
		private static uint[] decTable1;
		private static uint[] decTable2;
		private static uint[] decTable3;
		private static uint[] roundConstants;
		private static uint[] keyMix0;
		private static uint[] keyMix1;
		private static uint[] keyMix2;
		private static uint[] keyMix3;
		#endregion
		#region helpers
		private static uint RotateRight8(uint n)
		{
			// Rotates the word right by one byte: 0x11223344 becomes 0x44112233.
			uint x = n << 24 | n >> 8;
			return x;
		}
		private static uint MultiplyByTwo(uint n)
		{
			// Doubles in GF(2^8) and reduces with 27 when the top bit is set. For example, 0x57
			// becomes 0xAE, and 0x80 becomes 0x1B.
			uint x = n << 1 & 255u ^ (((n & 128u) != 0u) ? 27u : 0u);
			return x;
		}
		private static uint GfMultiply(uint n, uint e, uint[] powers, uint[] logs)
		{
			// Multiplies through logs. Exponents wrap modulo 255 because powers has period 255.
			uint x = n != 0u && e != 0u ? powers[(logs[n] + logs[e]) % 255u] : 0u;
			return x;
		}
		private static uint ReadUInt32(byte[] n, int e)
		{
			// Big-endian read: bytes 01 02 03 04 give 0x01020304.
			uint x = ((uint)n[e] << 24 & 4278190080u) |
					((uint)n[e + 1] << 16 & 16711680u) |
					((uint)n[e + 2] << 8 & 65280u) |
					((uint)n[e + 3] & 255u);
			return x;
		}
		private static void WriteUInt32(uint n, byte[] e, int x)
		{
			e[x] = (byte)(n >> 24);
			e[x + 1] = (byte)(n >> 16);
			e[x + 2] = (byte)(n >> 8);
			e[x + 3] = (byte)n;
		}
		#endregion
		#region methods
		static AesEngine()
		{
			sBox = new uint[256];
			encTable0 = new uint[256];
			encTable1 = new uint[256];
			encTable2 = new uint[256];
			encTable3 = new uint[256];
			invSBox = new uint[256];
			decTable0 = new uint[256];
			decTable1 = new uint[256];
			decTable2 = new uint[256];
			decTable3 = new uint[256];
			roundConstants = new uint[10];
			keyMix0 = new uint[256];
			keyMix1 = new uint[256];
			keyMix2 = new uint[256];
			keyMix3 = new uint[256];
			uint[] powers = new uint[256];
			uint[] logs = new uint[256];
			uint c, d, f;
			// Each step multiplies d by 3 (d ^ 2d), so powers/logs are exp/log tables for
			// generator 3. logs[0] is never set, so GfMultiply must test for zero first.
			for (c = 0u, d = 1u; c < 256u; c++)
			{
				powers[c] = d;
				logs[d] = c;
				d ^= MultiplyByTwo(d);
			}
			// Round constants 1,2,4,…,0x80,0x1B,0x36 sit in the top byte. Ten cover the most
			// iterations any key size uses here.
			for (c = 0u, d = 1u; c < 10u; c++)
			{
				roundConstants[c] = d << 24;
				d = MultiplyByTwo(d);
			}
			sBox[0] = 99u;
			invSBox[99] = 0u;
			for (c = 1u; c < 256u; c++)
			{
				// powers[255 - log c] is the multiplicative inverse of c. Zero has no inverse, so
				// entry 0 is set to 99 directly before the loop.
				d = powers[255u - logs[c]];
				f = d;
				// Four byte rotations XORed together with 99 form the S-box affine step. Each
				// rotation is masked to 8 bits so no bits leak into the upper byte.
				f = (f << 1 | f >> 7) & 255u;
				d ^= f;
				f = (f << 1 | f >> 7) & 255u;
				d ^= f;
				f = (f << 1 | f >> 7) & 255u;
				d ^= f;
				f = (f << 1 | f >> 7) & 255u;
				d ^= f ^ 99u;
				sBox[c] = d;
				invSBox[d] = c;
			}
			for (c = 0u; c < 256u; c++)
			{
				d = sBox[c];
				f = MultiplyByTwo(d);
				// Packs the MixColumns column for multipliers 2,1,1,3 into one word. encTable1..3
				// are byte rotations of it, so one lookup per byte position covers both ShiftRows
				// and MixColumns.
				encTable0[c] = d ^ f ^ d << 8 ^ d << 16 ^ f << 24;
				encTable1[c] = RotateRight8(encTable0[c]);
				encTable2[c] = RotateRight8(encTable1[c]);
				encTable3[c] = RotateRight8(encTable2[c]);
				f = invSBox[c];
				// Same packing for InvMixColumns multipliers 14,9,13,11, applied after the inverse
				// S-box.
				decTable0[c] = GfMultiply(11u, f, powers, logs) ^ GfMultiply(13u, f, powers, logs) << 8 ^ GfMultiply(9u, f, powers, logs) << 16 ^ GfMultiply(14u, f, powers, logs) << 24;
				decTable1[c] = RotateRight8(decTable0[c]);
				decTable2[c] = RotateRight8(decTable1[c]);
				decTable3[c] = RotateRight8(decTable2[c]);
			}
			for (c = 0u; c < 256u; c++)
			{
				// sBox[c] goes through decTable's built-in invSBox and cancels, so keyMix applies
				// only InvMixColumns to one key byte. This turns encryption round keys into keys
				// for the inverse cipher.
				keyMix0[c] = decTable0[sBox[c]];
				keyMix1[c] = decTable1[sBox[c]];
				keyMix2[c] = decTable2[sBox[c]];
				keyMix3[c] = decTable3[sBox[c]];
			}
		}
		/// <summary>
		/// n must be 16, 24 or 32 bytes. e needs 44, 60 or 64 words because the 192 and 256 loops
		/// write past the last round key. x needs 4*(r+1) words and receives the decryption
		/// schedule. Returns the round count r.
		/// </summary>
		internal static int ExpandKey(byte[] n, uint[] e, uint[] x)
		{
			int i = 0;
			int j = 0;
			int l = 0;
			int q = n.Length * 8;
			int r = 10;

			switch (q)
			{
				case 128:
					r = 10;
					break;
				case 192:
					r = 12;
					break;
				case 256:
					r = 14;
					break;
			}
			for (i = 0; i < q >> 5; i++)
			{
				e[i] = ReadUInt32(n, i * 4);
			}
			switch (q)
			{
				case 128:
					for (i = 0, j = 0; i < 10; i++, j += 4)
					{
						// Rotating the previous word, substituting it and adding the round
						// constant gives the first word of each group. The remaining words chain
						// by XOR.
						e[j + 4] = e[j] ^ roundConstants[i] ^ sBox[e[j + 3] >> 16 & 255u] << 24 ^ sBox[e[j + 3] >> 8 & 255u] << 16 ^ sBox[e[j + 3] & 255u] << 8 ^ sBox[e[j + 3] >> 24 & 255u];
						e[j + 5] = e[j + 1] ^ e[j + 4];
						e[j + 6] = e[j + 2] ^ e[j + 5];
						e[j + 7] = e[j + 3] ^ e[j + 6];
					}
					break;
				case 192:
					for (i = 0, j = 0; i < 8; i++, j += 6)
					{
						e[j + 6] = e[j] ^ roundConstants[i] ^ sBox[e[j + 5] >> 16 & 255u] << 24 ^ sBox[e[j + 5] >> 8 & 255u] << 16 ^ sBox[e[j + 5] & 255u] << 8 ^ sBox[e[j + 5] >> 24 & 255u];
						e[j + 7] = e[j + 1] ^ e[j + 6];
						e[j + 8] = e[j + 2] ^ e[j + 7];
						e[j + 9] = e[j + 3] ^ e[j + 8];
						e[j + 10] = e[j + 4] ^ e[j + 9];
						e[j + 11] = e[j + 5] ^ e[j + 10];
					}
					break;
				case 256:
					for (i = 0; i < 7; i++, j += 8)
					{
						e[j + 8] = e[j] ^ roundConstants[i] ^ sBox[e[j + 7] >> 16 & 255u] << 24 ^ sBox[e[j + 7] >> 8 & 255u] << 16 ^ sBox[e[j + 7] & 255u] << 8 ^ sBox[e[j + 7] >> 24 & 255u];
						e[j + 9] = e[j + 1] ^ e[j + 8];
						e[j + 10] = e[j + 2] ^ e[j + 9];
						e[j + 11] = e[j + 3] ^ e[j + 10];
						// Only 256-bit keys add a plain substitution, without rotation, halfway
						// through each group of eight.
						e[j + 12] = e[j + 4] ^ sBox[e[j + 11] >> 24 & 255u] << 24 ^ sBox[e[j + 11] >> 16 & 255u] << 16 ^ sBox[e[j + 11] >> 8 & 255u] << 8 ^ sBox[e[j + 11] & 255u];
						e[j + 13] = e[j + 5] ^ e[j + 12];
						e[j + 14] = e[j + 6] ^ e[j + 13];
						e[j + 15] = e[j + 7] ^ e[j + 14];
					}
					break;
			}

			// j now points at the last round key (word 40, 48 or 56). x is filled from that key
			// backwards, 8 words back per round, with inner keys passed through keyMix.
			x[l++] = e[j++];
			x[l++] = e[j++];
			x[l++] = e[j++];
			x[l++] = e[j++];
			for (i = 1; i < r; i++)
			{
				j -= 8;
				x[l++] = keyMix0[e[j] >> 24 & 255u] ^ keyMix1[e[j] >> 16 & 255u] ^ keyMix2[e[j] >> 8 & 255u] ^ keyMix3[e[j] & 255u];
				j++;
				x[l++] = keyMix0[e[j] >> 24 & 255u] ^ keyMix1[e[j] >> 16 & 255u] ^ keyMix2[e[j] >> 8 & 255u] ^ keyMix3[e[j] & 255u];
				j++;
				x[l++] = keyMix0[e[j] >> 24 & 255u] ^ keyMix1[e[j] >> 16 & 255u] ^ keyMix2[e[j] >> 8 & 255u] ^ keyMix3[e[j] & 255u];
				j++;
				x[l++] = keyMix0[e[j] >> 24 & 255u] ^ keyMix1[e[j] >> 16 & 255u] ^ keyMix2[e[j] >> 8 & 255u] ^ keyMix3[e[j] & 255u];
				j++;
			}
			j -= 8;
			x[l++] = e[j++];
			x[l++] = e[j++];
			x[l++] = e[j++];
			x[l++] = e[j++];
			int y = r;
			return y;
		}
		/// <summary>
		/// Encrypts one 16-byte block in n in place, reading it as big-endian words. e must hold
		/// 4*(x+1) round-key words, where x is the round count from ExpandKey.
		/// </summary>
		internal static void EncryptBlock(byte[] n, uint[] e, int x)
		{
			uint[] state = new uint[4];
			uint[] temp = new uint[4];
			int i = 0;
			int j = 0;
			int l = 0;
			for (j = 0; j < 4; j++)
			{
				state[j] = e[i++] ^ ((uint)(n[l++] << 24 & -16777216 | n[l++] << 16 & 16711680 | n[l++] << 8 & 65280) | n[l++] & 255u);
			}
			for (j = 1; j < x; j++)
			{
				// State columns are taken in order 0,1,2,3 shifted by one per byte position, which
				// performs ShiftRows. temp and state are swapped afterwards rather than
				// reallocated.
				temp[0] = e[i++] ^ encTable0[state[0] >> 24 & 255u] ^ encTable1[state[1] >> 16 & 255u] ^ encTable2[state[2] >> 8 & 255u] ^ encTable3[state[3] & 255u];
				temp[1] = e[i++] ^ encTable0[state[1] >> 24 & 255u] ^ encTable1[state[2] >> 16 & 255u] ^ encTable2[state[3] >> 8 & 255u] ^ encTable3[state[0] & 255u];
				temp[2] = e[i++] ^ encTable0[state[2] >> 24 & 255u] ^ encTable1[state[3] >> 16 & 255u] ^ encTable2[state[0] >> 8 & 255u] ^ encTable3[state[1] & 255u];
				temp[3] = e[i++] ^ encTable0[state[3] >> 24 & 255u] ^ encTable1[state[0] >> 16 & 255u] ^ encTable2[state[1] >> 8 & 255u] ^ encTable3[state[2] & 255u];
				uint[] y = temp;
				temp = state;
				state = y;
			}
			// The last round has no MixColumns, so it uses the plain sBox shifted into place
			// instead of the tables.
			temp[0] = e[i++] ^ sBox[state[0] >> 24 & 255u] << 24 ^ sBox[state[1] >> 16 & 255u] << 16 ^ sBox[state[2] >> 8 & 255u] << 8 ^ sBox[state[3] & 255u];
			temp[1] = e[i++] ^ sBox[state[1] >> 24 & 255u] << 24 ^ sBox[state[2] >> 16 & 255u] << 16 ^ sBox[state[3] >> 8 & 255u] << 8 ^ sBox[state[0] & 255u];
			temp[2] = e[i++] ^ sBox[state[2] >> 24 & 255u] << 24 ^ sBox[state[3] >> 16 & 255u] << 16 ^ sBox[state[0] >> 8 & 255u] << 8 ^ sBox[state[1] & 255u];
			temp[3] = e[i++] ^ sBox[state[3] >> 24 & 255u] << 24 ^ sBox[state[0] >> 16 & 255u] << 16 ^ sBox[state[1] >> 8 & 255u] << 8 ^ sBox[state[2] & 255u];
			l = 0;
			for (j = 0; j < 4; j++)
			{
				n[l++] = (byte)(temp[j] >> 24);
				n[l++] = (byte)(temp[j] >> 16);
				n[l++] = (byte)(temp[j] >> 8);
				n[l++] = (byte)temp[j];
			}
		}
		/// <summary>
		/// Decrypts one block in place and expects the reversed schedule that ExpandKey writes to
		/// x. Columns are taken 0,3,2,1 to undo ShiftRows.
		/// </summary>
		internal static void DecryptBlock(byte[] n, uint[] e, int x)
		{
			uint[] state = new uint[4];
			uint[] temp = new uint[4];
			int i = 0;
			int j = 0;
			int l = 0;
			for (j = 0; j < 4; j++)
			{
				state[j] = e[i++] ^ ((uint)(n[l++] << 24 & -16777216 | n[l++] << 16 & 16711680 | n[l++] << 8 & 65280) | n[l++] & 255u);
			}
			for (j = 1; j < x; j++)
			{
				// The column order rotates opposite to encryption, which performs InvShiftRows.
				temp[0] = e[i++] ^ decTable0[state[0] >> 24 & 255u] ^ decTable1[state[3] >> 16 & 255u] ^ decTable2[state[2] >> 8 & 255u] ^ decTable3[state[1] & 255u];
				temp[1] = e[i++] ^ decTable0[state[1] >> 24 & 255u] ^ decTable1[state[0] >> 16 & 255u] ^ decTable2[state[3] >> 8 & 255u] ^ decTable3[state[2] & 255u];
				temp[2] = e[i++] ^ decTable0[state[2] >> 24 & 255u] ^ decTable1[state[1] >> 16 & 255u] ^ decTable2[state[0] >> 8 & 255u] ^ decTable3[state[3] & 255u];
				temp[3] = e[i++] ^ decTable0[state[3] >> 24 & 255u] ^ decTable1[state[2] >> 16 & 255u] ^ decTable2[state[1] >> 8 & 255u] ^ decTable3[state[0] & 255u];
				uint[] y = temp;
				temp = state;
				state = y;
			}
			temp[0] = e[i++] ^ invSBox[state[0] >> 24 & 255u] << 24 ^ invSBox[state[3] >> 16 & 255u] << 16 ^ invSBox[state[2] >> 8 & 255u] << 8 ^ invSBox[state[1] & 255u];
			temp[1] = e[i++] ^ invSBox[state[1] >> 24 & 255u] << 24 ^ invSBox[state[0] >> 16 & 255u] << 16 ^ invSBox[state[3] >> 8 & 255u] << 8 ^ invSBox[state[2] & 255u];
			temp[2] = e[i++] ^ invSBox[state[2] >> 24 & 255u] << 24 ^ invSBox[state[1] >> 16 & 255u] << 16 ^ invSBox[state[0] >> 8 & 255u] << 8 ^ invSBox[state[3] & 255u];
			temp[3] = e[i++] ^ invSBox[state[3] >> 24 & 255u] << 24 ^ invSBox[state[2] >> 16 & 255u] << 16 ^ invSBox[state[1] >> 8 & 255u] << 8 ^ invSBox[state[0] & 255u];
			l = 0;
			for (j = 0; j < 4; j++)
			{
				n[l++] = (byte)(temp[j] >> 24);
				n[l++] = (byte)(temp[j] >> 16);
				n[l++] = (byte)(temp[j] >> 8);
				n[l++] = (byte)temp[j];
			}
		}
		#endregion
	}
}

namespace SyleNia
{
	internal sealed class StatusCodes
	{
		#region constants
		internal const int StatusCodeOne = 2800;
		internal const int StatusCodeTwo = 2801;
		internal const int StatusCodeThree = 2802;
		internal const int StatusCodeFour = 2803;
		#endregion
		#region fields
		internal static int[] LookupTable;
		#endregion
	}
}
