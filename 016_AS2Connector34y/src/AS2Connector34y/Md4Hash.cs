/*
 * MD4 digest built on HashAlgorithm. HashCore buffers input into 64-byte blocks and runs
 * ProcessBlock on each full one; HashFinal pads, appends the bit length and returns 16 bytes. The
 * buffers field holds the four chaining words, the block bytes and its fill count, while
 * messageLength counts input bytes. Initialize loads the starting constants and clears the
 * counters. HashFinal zeroes the chaining words and scales messageLength to bits, so hashing again
 * needs Initialize first.
 */
using System;
using System.Security.Cryptography;
using MelmeTro.As2connectorOps;

namespace AS2Connector34y
{
	internal sealed class Md4Hash : HashAlgorithm
	{
		/// <summary>
		/// Allocates the four chaining words, the 64-byte block and the 16-word scratch; 128 is the
		/// digest size in bits.
		/// </summary>
		public Md4Hash()
		{
			this.buffers = new QueueHelper.Buffers2();
			this.buffers.values = new uint[4];
			this.buffers.bytes = new byte[64];
			this.words = new uint[16];
			this.buffers.count = 0;
			this.messageLength = 0L;
			base.HashSizeValue = 128;
			CryptoContext.ResetHash<HashAlgorithm>(this, 44, 19);
		}

		public override void Initialize()
		{
			this.buffers.count = 0;
			this.messageLength = 0L;
			this.buffers.values[0] = 1732584193u;
			this.buffers.values[1] = 4023233417u;
			this.buffers.values[2] = 2562383102u;
			this.buffers.values[3] = 271733878u;
		}

		/// <summary>
		/// Copies input in pieces no larger than the space left in the block, so one call can span
		/// many blocks. With count 60 and 10 bytes in, 4 bytes complete the block, ProcessBlock
		/// resets count to 0, and the other 6 bytes start the next block.
		/// </summary>
		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			while (cbSize > 0)
			{
				int chunk = CheckLicense.MinOf(cbSize, 64 - this.buffers.count, 'ʨ', 668);
				GetTaskCommand.CopyArray<Array, Array>(array, ibStart, this.buffers.bytes, this.buffers.count, chunk, 'Ƒ', 'ƨ');
				cbSize -= chunk;
				ibStart += chunk;
				this.messageLength += (long)chunk;
				this.buffers.count += chunk;
				bool flag = this.buffers.count == 64;
				if (flag)
				{
					this.ProcessBlock();
				}
			}
		}

		/// <summary>
		/// Appends 0x80, zero-fills to byte 56 (spilling into an extra block if the 0x80 lands past
		/// byte 56), then writes the bit length in bytes 56 to 63. A 55-byte tail fits in one
		/// block; a 56-byte tail reaches count 57 after the 0x80 and needs a second block.
		/// </summary>
		protected override byte[] HashFinal()
		{
			this.buffers.bytes[this.buffers.count++] = 128;
			bool flag = this.buffers.count > 56;
			if (flag)
			{
				while (this.buffers.count < 64)
				{
					this.buffers.bytes[this.buffers.count++] = 0;
				}
				this.ProcessBlock();
			}
			while (this.buffers.count < 56)
			{
				this.buffers.bytes[this.buffers.count++] = 0;
			}
			this.messageLength *= 8L;
			// Runs twice, writing the low 32 bits and then the high 32 bits, each least
			// significant byte first.
			while (this.buffers.count < 64)
			{
				this.buffers.bytes[this.buffers.count++] = (byte)(this.messageLength & 255L);
				this.buffers.bytes[this.buffers.count++] = (byte)(this.messageLength >> 8);
				this.buffers.bytes[this.buffers.count++] = (byte)(this.messageLength >> 16);
				this.buffers.bytes[this.buffers.count++] = (byte)(this.messageLength >> 24);
				this.messageLength >>= 32;
			}
			this.ProcessBlock();
			this.HashValue = new byte[16];
			int i = 0;
			int j = 0;
			// Emits each chaining word little-endian, then zeroes it.
			while (i < 4)
			{
				this.HashValue[j++] = (byte)(this.buffers.values[i] & 255u);
				this.HashValue[j++] = (byte)(this.buffers.values[i] >> 8);
				this.HashValue[j++] = (byte)(this.buffers.values[i] >> 16);
				this.HashValue[j++] = (byte)(this.buffers.values[i] >> 24);
				this.buffers.values[i] = 0u;
				i++;
			}
			return this.HashValue;
		}

		/// <summary>
		/// Reads 16 little-endian words from the block and runs three rounds of 16 steps on copies
		/// of the chaining words. It then adds the results back and marks the block empty by
		/// setting count to 0.
		/// </summary>
		private void ProcessBlock()
		{
			uint a = this.buffers.values[0];
			uint b = this.buffers.values[1];
			uint c = this.buffers.values[2];
			uint d = this.buffers.values[3];
			int i = 0;
			int j = 0;
			while (i < 16)
			{
				this.words[i] = (uint)((int)this.buffers.bytes[j++] | (int)this.buffers.bytes[j++] << 8 & 65280 | (int)this.buffers.bytes[j++] << 16 & 16711680) | (uint)(this.buffers.bytes[j++] << 24 & 4278190080L);
				i++;
			}
			// Round 1 uses the choice function (b picks bits from c or d), takes words in order,
			// and rotates by 3, 7, 11, 19.
			a += ((b & c) | (~b & d)) + this.words[0];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + this.words[1];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + this.words[2];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + this.words[3];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + this.words[4];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + this.words[5];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + this.words[6];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + this.words[7];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + this.words[8];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + this.words[9];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + this.words[10];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + this.words[11];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + this.words[12];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + this.words[13];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + this.words[14];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + this.words[15];
			b = (b << 19 | b >> 13);
			// Round 2 uses the majority function plus a round constant, takes words by column (0,
			// 4, 8, 12, 1, ...), and rotates by 3, 5, 9, 13.
			a += ((b & c) | (b & d) | (c & d)) + this.words[0] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + this.words[4] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + this.words[8] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + this.words[12] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + this.words[1] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + this.words[5] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + this.words[9] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + this.words[13] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + this.words[2] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + this.words[6] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + this.words[10] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + this.words[14] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + this.words[3] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + this.words[7] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + this.words[11] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + this.words[15] + 1518500249u;
			b = (b << 13 | b >> 19);
			// Round 3 XORs the other three registers plus another constant, takes words in the
			// order 0, 8, 4, 12, 2, 10, 6, 14, 1, ..., and rotates by 3, 9, 11, 15.
			a += ((b ^ c ^ d) + this.words[0] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + this.words[8] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + this.words[4] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + this.words[12] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + this.words[2] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + this.words[10] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + this.words[6] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + this.words[14] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + this.words[1] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + this.words[9] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + this.words[5] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + this.words[13] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + this.words[3] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + this.words[11] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + this.words[7] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + this.words[15] + 1859775393u);
			b = (b << 15 | b >> 17);
			// Adding rather than assigning carries every earlier block into the result.
			this.buffers.values[0] += a;
			this.buffers.values[1] += b;
			this.buffers.values[2] += c;
			this.buffers.values[3] += d;
			this.buffers.count = 0;
		}

		/// <summary>
		/// Scratch for the current block's 16 words, rewritten on each ProcessBlock.
		/// </summary>
		private uint[] words;

		/// <summary>
		/// Bytes hashed since Initialize; HashFinal converts it to bits.
		/// </summary>
		private long messageLength;

		/// <summary>
		/// values are the four chaining words, bytes is the block being filled, and count is how
		/// many bytes it holds, from 0 to 64.
		/// </summary>
		private QueueHelper.Buffers2 buffers;
	}
}
