/*
 * Computes a 128-bit MD4 digest as a HashAlgorithm subclass. HashCore stages input in a 64-byte
 * buffer and runs ProcessBlock each time the buffer fills. HashFinal pads the last block, appends
 * the message length in bits and writes the four state words out as bytes. The constructor does
 * not seed state, so Initialize has to run before the first HashCore, and again after HashFinal,
 * which zeroes state. Four static helpers at the end do one framework call only when two of their
 * arguments XOR to a fixed value; otherwise they return a default.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class Md4Hasher : HashAlgorithm
	{
		/// <summary>
		/// The four 32-bit chaining words: loaded by Initialize, updated once per block, zeroed by
		/// HashFinal.
		/// </summary>
		private uint[] state;

		/// <summary>
		/// Staging area for exactly one 64-byte block; block.Count is how many bytes of it are
		/// filled.
		/// </summary>
		private byte[] buffer;

		/// <summary>
		/// Total bytes hashed since Initialize. It is a long so inputs past 4 GiB still count
		/// correctly.
		/// </summary>
		private long byteCount;

		/// <summary>
		/// Words receives the 16 little-endian words decoded from buffer by ProcessBlock; Count is
		/// the buffer fill level.
		/// </summary>
		private AesDecryptStream2.HashState block;

		static Md4Hasher()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Allocates the arrays but leaves state all zero; Initialize supplies the starting words.
		/// </summary>
		public Md4Hasher()
		{
			this.state = new uint[4];
			this.buffer = new byte[64];
			uint[] obj = new uint[16];
			this.block.Words = (obj as uint[]);
			int count = 0;
			this.block.Count = count;
			this.byteCount = 0L;
			// 128 bits, matching the 16 bytes HashFinal emits.
			HashSizeValue = 128;
			TextHelpers.InitializeHash<HashAlgorithm>(this, 402, 507);
		}

		/// <summary>
		/// The old buffer bytes are not cleared; with Count at 0 they are simply overwritten by the
		/// next input.
		/// </summary>
		public override void Initialize()
		{
			this.block.Count = 0;
			this.byteCount = 0L;
			this.state[0] = 1732584193U;
			this.state[1] = 4023233417U;
			this.state[2] = 2562383102U;
			this.state[3] = 271733878U;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			while (cbSize > 0)
			{
				// Takes only what fits in the block. For example, with Count 60 and cbSize 10, 4
				// bytes complete the block and the remaining 6 start the next one at offset 0.
				int num = LocalAddressHelper.MinOf(cbSize, 64 - this.block.Count, 398, 498);
				ArrayUtil.Copy(array, ibStart, this.buffer, this.block.Count, num);
				cbSize -= num;
				ibStart += num;
				this.byteCount += (long)num;
				this.block.Count += num;
				// ProcessBlock resets Count to 0, so the next pass refills from the start of the
				// buffer.
				if (this.block.Count == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		protected override byte[] HashFinal()
		{
			// Appends the 0x80 marker byte. If that leaves more than 56 bytes used, the 8-byte
			// length cannot fit, so this block is zero-filled and processed and a second block is
			// built. Example: a 3-byte message gives Count 4, zeros up to 56, then the length 24
			// in bytes 56 to 63, all in one block.
			this.buffer[this.block.Count++] = 128;
			if (this.block.Count > 56)
			{
				while (this.block.Count < 64)
				{
					this.buffer[this.block.Count++] = 0;
				}
				this.ProcessBlock();
			}
			while (this.block.Count < 56)
			{
				this.buffer[this.block.Count++] = 0;
			}
			this.byteCount *= 8L;
			// Runs twice, writing the low 32 bits of the bit count and then the high 32 bits, each
			// least significant byte first.
			while (this.block.Count < 64)
			{
				this.buffer[this.block.Count++] = (byte)(this.byteCount & 255L);
				this.buffer[this.block.Count++] = (byte)(this.byteCount >> 8);
				this.buffer[this.block.Count++] = (byte)(this.byteCount >> 16);
				this.buffer[this.block.Count++] = (byte)(this.byteCount >> 24);
				this.byteCount >>= 32;
			}
			this.ProcessBlock();
			this.HashValue = new byte[16];
			int num = 0;
			int num2 = 0;
			while (num < 4)
			{
				// Each state word is written least significant byte first and then cleared.
				this.HashValue[num2++] = (byte)(this.state[num] & 255U);
				this.HashValue[num2++] = (byte)(this.state[num] >> 8);
				this.HashValue[num2++] = (byte)(this.state[num] >> 16);
				this.HashValue[num2++] = (byte)(this.state[num] >> 24);
				this.state[num] = 0U;
				num++;
			}
			byte[] array2 = this.HashValue;
			return array2;
		}

		/// <summary>
		/// Decodes the block into 16 words, runs three rounds of 16 steps on working copies of
		/// state, then adds the results back into state.
		/// </summary>
		private void ProcessBlock()
		{
			uint num = this.state[0];
			uint num2 = this.state[1];
			uint num3 = this.state[2];
			uint num4 = this.state[3];
			int num5 = 0;
			int num6 = 0;
			while (num5 < 16)
			{
				// Byte k of each group lands in bits 8k to 8k+7, so bytes 01 02 03 04 become
				// 0x04030201.
				this.block.Words[num5] = ((uint)(this.buffer[num6++] | (this.buffer[num6++] << 8 & 65280) | (this.buffer[num6++] << 16 & 16711680)) | (uint)((uint)this.buffer[num6++] << 24 & 4278190080U));
				num5++;
			}
			// Round 1 uses a selection function, (x AND y) OR (NOT x AND z). It takes the words in
			// order, with left rotations of 3, 7, 11 and 19.
			num += (num2 & num3 | ~num2 & num4) + this.block.Words[0];
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | ~num & num3) + this.block.Words[1];
			num4 = (num4 << 7 | num4 >> 25);
			num3 += (num4 & num | ~num4 & num2) + this.block.Words[2];
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 & num4 | ~num3 & num) + this.block.Words[3];
			num2 = (num2 << 19 | num2 >> 13);
			num += (num2 & num3 | ~num2 & num4) + this.block.Words[4];
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | ~num & num3) + this.block.Words[5];
			num4 = (num4 << 7 | num4 >> 25);
			num3 += (num4 & num | ~num4 & num2) + this.block.Words[6];
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 & num4 | ~num3 & num) + this.block.Words[7];
			num2 = (num2 << 19 | num2 >> 13);
			num += (num2 & num3 | ~num2 & num4) + this.block.Words[8];
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | ~num & num3) + this.block.Words[9];
			num4 = (num4 << 7 | num4 >> 25);
			num3 += (num4 & num | ~num4 & num2) + this.block.Words[10];
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 & num4 | ~num3 & num) + this.block.Words[11];
			num2 = (num2 << 19 | num2 >> 13);
			num += (num2 & num3 | ~num2 & num4) + this.block.Words[12];
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | ~num & num3) + this.block.Words[13];
			num4 = (num4 << 7 | num4 >> 25);
			num3 += (num4 & num | ~num4 & num2) + this.block.Words[14];
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 & num4 | ~num3 & num) + this.block.Words[15];
			num2 = (num2 << 19 | num2 >> 13);
			// Round 2 uses a majority function plus a constant. It takes the words in column order
			// (0, 4, 8, 12, 1, ...), with rotations of 3, 5, 9 and 13.
			num += (num2 & num3 | num2 & num4 | num3 & num4) + this.block.Words[0] + 1518500249U;
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | num & num3 | num2 & num3) + this.block.Words[4] + 1518500249U;
			num4 = (num4 << 5 | num4 >> 27);
			num3 += (num4 & num | num4 & num2 | num & num2) + this.block.Words[8] + 1518500249U;
			num3 = (num3 << 9 | num3 >> 23);
			num2 += (num3 & num4 | num3 & num | num4 & num) + this.block.Words[12] + 1518500249U;
			num2 = (num2 << 13 | num2 >> 19);
			num += (num2 & num3 | num2 & num4 | num3 & num4) + this.block.Words[1] + 1518500249U;
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | num & num3 | num2 & num3) + this.block.Words[5] + 1518500249U;
			num4 = (num4 << 5 | num4 >> 27);
			num3 += (num4 & num | num4 & num2 | num & num2) + this.block.Words[9] + 1518500249U;
			num3 = (num3 << 9 | num3 >> 23);
			num2 += (num3 & num4 | num3 & num | num4 & num) + this.block.Words[13] + 1518500249U;
			num2 = (num2 << 13 | num2 >> 19);
			num += (num2 & num3 | num2 & num4 | num3 & num4) + this.block.Words[2] + 1518500249U;
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | num & num3 | num2 & num3) + this.block.Words[6] + 1518500249U;
			num4 = (num4 << 5 | num4 >> 27);
			num3 += (num4 & num | num4 & num2 | num & num2) + this.block.Words[10] + 1518500249U;
			num3 = (num3 << 9 | num3 >> 23);
			num2 += (num3 & num4 | num3 & num | num4 & num) + this.block.Words[14] + 1518500249U;
			num2 = (num2 << 13 | num2 >> 19);
			num += (num2 & num3 | num2 & num4 | num3 & num4) + this.block.Words[3] + 1518500249U;
			num = (num << 3 | num >> 29);
			num4 += (num & num2 | num & num3 | num2 & num3) + this.block.Words[7] + 1518500249U;
			num4 = (num4 << 5 | num4 >> 27);
			num3 += (num4 & num | num4 & num2 | num & num2) + this.block.Words[11] + 1518500249U;
			num3 = (num3 << 9 | num3 >> 23);
			num2 += (num3 & num4 | num3 & num | num4 & num) + this.block.Words[15] + 1518500249U;
			num2 = (num2 << 13 | num2 >> 19);
			// Round 3 uses three-way XOR plus another constant. It takes the words in the order 0,
			// 8, 4, 12, 2, 10, ..., with rotations of 3, 9, 11 and 15.
			num += (num2 ^ num3 ^ num4) + this.block.Words[0] + 1859775393U;
			num = (num << 3 | num >> 29);
			num4 += (num ^ num2 ^ num3) + this.block.Words[8] + 1859775393U;
			num4 = (num4 << 9 | num4 >> 23);
			num3 += (num4 ^ num ^ num2) + this.block.Words[4] + 1859775393U;
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 ^ num4 ^ num) + this.block.Words[12] + 1859775393U;
			num2 = (num2 << 15 | num2 >> 17);
			num += (num2 ^ num3 ^ num4) + this.block.Words[2] + 1859775393U;
			num = (num << 3 | num >> 29);
			num4 += (num ^ num2 ^ num3) + this.block.Words[10] + 1859775393U;
			num4 = (num4 << 9 | num4 >> 23);
			num3 += (num4 ^ num ^ num2) + this.block.Words[6] + 1859775393U;
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 ^ num4 ^ num) + this.block.Words[14] + 1859775393U;
			num2 = (num2 << 15 | num2 >> 17);
			num += (num2 ^ num3 ^ num4) + this.block.Words[1] + 1859775393U;
			num = (num << 3 | num >> 29);
			num4 += (num ^ num2 ^ num3) + this.block.Words[9] + 1859775393U;
			num4 = (num4 << 9 | num4 >> 23);
			num3 += (num4 ^ num ^ num2) + this.block.Words[5] + 1859775393U;
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 ^ num4 ^ num) + this.block.Words[13] + 1859775393U;
			num2 = (num2 << 15 | num2 >> 17);
			num += (num2 ^ num3 ^ num4) + this.block.Words[3] + 1859775393U;
			num = (num << 3 | num >> 29);
			num4 += (num ^ num2 ^ num3) + this.block.Words[11] + 1859775393U;
			num4 = (num4 << 9 | num4 >> 23);
			num3 += (num4 ^ num ^ num2) + this.block.Words[7] + 1859775393U;
			num3 = (num3 << 11 | num3 >> 21);
			num2 += (num3 ^ num4 ^ num) + this.block.Words[15] + 1859775393U;
			num2 = (num2 << 15 | num2 >> 17);
			// These additions wrap modulo 2^32 under unsigned overflow, chaining this block's
			// result onto the earlier ones.
			this.state[0] += num;
			this.state[1] += num2;
			this.state[2] += num3;
			this.state[3] += num4;
			this.block.Count = 0;
		}

		/// <summary>
		/// Returns date.AddHours(hours) only when salt XOR key is 77; for example, key 5 and salt
		/// 72 qualify. Any other pair yields default(DateTime). The ref argument is never modified.
		/// </summary>
		internal static DateTime ShiftDateByHours(ref DateTime date, double hours, int key, short salt)
		{
			DateTime result = default(DateTime);
			switch ((salt ^ key) - 77)
			{
			case 0:
				result = date.AddHours(hours);
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns the exception's runtime type when selector XOR key is 21; otherwise it returns
		/// typeof(ContainerCodec).
		/// </summary>
		internal static Type GetExceptionType<T0>(T0 exception, int key, int selector) where T0 : Exception
		{
			switch ((selector ^ key) - 21)
			{
			case 0:
				return ((Exception)exception).GetType();
			default:
				return typeof(ContainerCodec);
			}
		}

		/// <summary>
		/// Reads NotAfter only when key XOR selector is 74; otherwise returns default(DateTime).
		/// </summary>
		internal static DateTime GetCertificateExpiry<T0>(T0 certificate, char key, int selector) where T0 : X509Certificate2
		{
			DateTime result = default(DateTime);
			switch ((key ^ selector) - 74)
			{
			case 0:
				result = certificate.NotAfter;
				break;
			}
			return result;
		}

		/// <summary>
		/// Reads the control's Value only when key XOR selector is 76; otherwise returns zero.
		/// </summary>
		internal static decimal GetNumericValue<T0>(T0 control, int key, char selector) where T0 : NumericUpDown
		{
			decimal result = default(decimal);
			switch ((key ^ selector) - 76)
			{
			case 0:
				result = control.Value;
				break;
			}
			return result;
		}
	}
}
