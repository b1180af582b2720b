/*
 * Computes a 160-bit digest with the SHA-1 block structure on top of the framework's HashAlgorithm
 * pipeline. HashCore fills a 64-byte buffer with input. ProcessBlock expands each full buffer into
 * 80 schedule words and mixes them into five chaining words. A 64-bit bit count is kept across
 * block.Checksum (low half) and highBitCount (high half). HashFinal pads once, appends that count
 * and writes the chaining words out big-endian; Initialize must run first to load the starting
 * words.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal sealed class Hash160Algorithm : HashAlgorithm
	{
		/// <summary>
		/// Pending input bytes; block.Length is the fill level, 0 to 64, and ProcessBlock sets it
		/// back to 0.
		/// </summary>
		private byte[] buffer;

		private uint highBitCount;

		/// <summary>
		/// Data holds the chaining words, of which only slots 0 to 4 are used. Buffer is the
		/// 80-word schedule. IsFinal records that padding has been done.
		/// </summary>
		private FileMessage.DataBlock block;

		public Hash160Algorithm()
		{
			this.block = new FileMessage.DataBlock();
			this.block.Data = new uint[20];
			this.block.Length = 0;
			this.buffer = new byte[64];
			this.highBitCount = 0u;
			this.block.Checksum = 0u;
			this.block.IsFinal = false;
			this.block.Buffer = new uint[80];
			base.HashSizeValue = 160;
			try
			{
				SetOfEncoder.InitializeHash<HashAlgorithm>(this, 103, 66);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Copies chaining words, fill level, pending bytes, both count halves, the final flag and
		/// the schedule element by element into a newly built instance, so the copy can go on
		/// hashing from the same point.
		/// </summary>
		public object CreateCopy()
		{
			HashAlgorithm hashAlgorithm = new Hash160Algorithm();
			for (int i = 0; i < 20; i++)
			{
				(hashAlgorithm as Hash160Algorithm).block.Data[i] = this.block.Data[i];
			}
			Hash160Algorithm copy = (Hash160Algorithm)hashAlgorithm;
			copy.block.Length = this.block.Length;
			for (int i = 0; i < this.buffer.Length; i++)
			{
				(hashAlgorithm as Hash160Algorithm).buffer[i] = this.buffer[i];
			}
			((Hash160Algorithm)hashAlgorithm).highBitCount = this.highBitCount;
			(hashAlgorithm as Hash160Algorithm).block.Checksum = this.block.Checksum;
			((Hash160Algorithm)hashAlgorithm).block.IsFinal = this.block.IsFinal;
			for (int i = 0; i < this.block.Buffer.Length; i++)
			{
				(hashAlgorithm as Hash160Algorithm).block.Buffer[i] = this.block.Buffer[i];
			}
			return (Hash160Algorithm)hashAlgorithm;
		}

		public override void Initialize()
		{
			this.block.Checksum = 0u;
			this.highBitCount = 0u;
			this.block.Length = 0;
			this.block.Data[0] = 1732584193u;
			this.block.Data[1] = 4023233417u;
			this.block.Data[2] = 2562383102u;
			this.block.Data[3] = 271733878u;
			this.block.Data[4] = 3285377520u;
			this.block.IsFinal = false;
		}

		protected override byte[] HashFinal()
		{
			byte[] data;
			// Padding happens only once. A second HashFinal without Initialize skips it and
			// re-emits the digest from the unchanged chaining words.
			if (!this.block.IsFinal)
			{
				this.PadMessage();
				for (int i = 0; i < 64; i++)
				{
					this.buffer[i] = 0;
				}
				this.block.Checksum = 0u;
				this.highBitCount = 0u;
				this.block.IsFinal = true;
			}
			this.HashValue = new byte[20];
			for (int i = 0; i < 20; i++)
			{
				// Big-endian output: byte i comes from word i>>2, shifted right by 8*(3-(i&3)).
				// For i = 5 that is word 1 shifted by 16, its second-highest byte.
				this.HashValue[i] = (byte)(this.block.Data[i >> 2] >> 8 * (3 - (i & 3)));
			}
			data = this.HashValue;
			return data;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException("data");
			}
			while (count > 0)
			{
				// The steps below advance offset, count and the fill level by num, so num must not
				// exceed the 64 - block.Length free bytes.
				int num = ExtendedMailClient.ComputeMinimum(count, 64 - this.block.Length, 614, 594);
				NetHelper.CopyBytes(array, offset, this.buffer, this.block.Length, num);
				offset += num;
				count -= num;
				this.block.Length += num;
				// A new low count smaller than the old one means it wrapped, so the carry goes
				// into highBitCount.
				uint num2 = this.block.Checksum + (uint)(num * 8);
				if (num2 < this.block.Checksum)
				{
					this.highBitCount++;
					// If the high half also wraps, the loop stops before storing the new low half,
					// and the rest of the input is not hashed.
					if (this.highBitCount == 0u)
					{
						break;
					}
				}
				this.block.Checksum = num2;
				if (this.block.Length == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			for (int i = 0; i <= 15; i++)
			{
				this.block.Buffer[i] = (uint)(this.buffer[i * 4 + 0] << 24 & 4278190080L);
				this.block.Buffer[i] |= (uint)this.buffer[i * 4 + 1] << 16 & 16711680u;
				this.block.Buffer[i] |= (uint)this.buffer[i * 4 + 2] << 8 & 65280u;
				this.block.Buffer[i] |= (uint)this.buffer[i * 4 + 3] & 255u;
			}
			// Each of schedule words 16 to 79 is the XOR of the words 3, 8, 14 and 16 back,
			// rotated left by 1.
			for (int i = 16; i <= 79; i++)
			{
				uint num = this.block.Buffer[i - 3] ^ this.block.Buffer[i - 8] ^ this.block.Buffer[i - 14] ^ this.block.Buffer[i - 16];
				this.block.Buffer[i] = (num << 1 | num >> 31);
			}
			uint num2 = this.block.Data[0];
			uint num3 = this.block.Data[1];
			uint num4 = this.block.Data[2];
			uint num5 = this.block.Data[3];
			uint num6 = this.block.Data[4];
			// There are four stages of 20 rounds, using choose, parity, majority and parity
			// mixing, each with its own constant.
			for (int i = 0; i <= 19; i++)
			{
				uint num = (num2 << 5 | num2 >> 27) + (num3 & num4 | ~num3 & num5) + num6 + this.block.Buffer[i] + Hash160Algorithm.roundConstants[0];
				num6 = num5;
				num5 = num4;
				num4 = num3 << 30 | num3 >> 2;
				num3 = num2;
				num2 = num;
			}
			for (int i = 20; i <= 39; i++)
			{
				uint num = (num2 << 5 | num2 >> 27) + (num3 ^ num4 ^ num5) + num6 + this.block.Buffer[i] + Hash160Algorithm.roundConstants[1];
				num6 = num5;
				num5 = num4;
				num4 = num3 << 30 | num3 >> 2;
				num3 = num2;
				num2 = num;
			}
			for (int i = 40; i <= 59; i++)
			{
				uint num = (num2 << 5 | num2 >> 27) + (num3 & num4 | num3 & num5 | num4 & num5) + num6 + this.block.Buffer[i] + Hash160Algorithm.roundConstants[2];
				num6 = num5;
				num5 = num4;
				num4 = num3 << 30 | num3 >> 2;
				num3 = num2;
				num2 = num;
			}
			for (int i = 60; i <= 79; i++)
			{
				uint num = (num2 << 5 | num2 >> 27) + (num3 ^ num4 ^ num5) + num6 + this.block.Buffer[i] + Hash160Algorithm.roundConstants[3];
				num6 = num5;
				num5 = num4;
				num4 = num3 << 30 | num3 >> 2;
				num3 = num2;
				num2 = num;
			}
			this.block.Data[0] += num2;
			this.block.Data[1] += num3;
			this.block.Data[2] += num4;
			this.block.Data[3] += num5;
			this.block.Data[4] += num6;
			this.block.Length = 0;
		}

		private void PadMessage()
		{
			// With 55 or fewer bytes pending, the 0x80 marker and zeros fit before the 8-byte
			// length at 56. For example, with 50 bytes the marker goes at 50 and zeros at 51 to
			// 55.
			if (this.block.Length <= 55)
			{
				this.buffer[this.block.Length++] = 128;
				while (this.block.Length < 56)
				{
					this.buffer[this.block.Length++] = 0;
				}
			}
			else
			{
				// With 56 to 63 bytes pending, the length no longer fits. This block is finished
				// and compressed, and a second block of zeros plus the length follows.
				this.buffer[this.block.Length++] = 128;
				while (this.block.Length < 64)
				{
					this.buffer[this.block.Length++] = 0;
				}
				this.ProcessBlock();
				while (this.block.Length < 56)
				{
					this.buffer[this.block.Length++] = 0;
				}
			}
			// Bytes 56 to 63 take the bit count big-endian, high half first; 3 input bytes give 24
			// in byte 63.
			this.buffer[56] = (byte)(this.highBitCount >> 24);
			this.buffer[57] = (byte)(this.highBitCount >> 16);
			this.buffer[58] = (byte)(this.highBitCount >> 8);
			this.buffer[59] = (byte)this.highBitCount;
			this.buffer[60] = (byte)(this.block.Checksum >> 24);
			this.buffer[61] = (byte)(this.block.Checksum >> 16);
			this.buffer[62] = (byte)(this.block.Checksum >> 8);
			this.buffer[63] = (byte)this.block.Checksum;
			this.ProcessBlock();
		}

		private static uint[] roundConstants = new uint[4]
		{
			1518500249u,
			1859775393u,
			2400959708u,
			3395469782u
		};
	}
}
