/*
 * Computes a 128-bit digest with three rounds per 64-byte block. HashCore fills _buffer and calls
 * ProcessBlock whenever it holds 64 bytes, and ProcessBlock decodes the block into _block and
 * mixes it into _context.words. _context.length counts bytes until HashFinal turns it into bits
 * and appends it after the padding. HashFinal zeroes the words after writing them out, so
 * Initialize must run before the instance is used again.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class RoundingDigest128 : HashAlgorithm
	{
		private const uint SecondRoundConstant = 0x5A827999u;
		private const uint ThirdRoundConstant = 0x6ED9EBA1u;

		private static readonly int[] ThirdRoundOrder = new int[] { 0, 2, 1, 3 };

		private byte[] _buffer;
		private uint[] _block;
		private int _position;
		private TypeHandle.Block _context;

		public RoundingDigest128()
		{
			_context = new TypeHandle.Block();
			_context.words = new uint[4];
			_buffer = new byte[64];
			_block = new uint[16];
			_position = 0;
			_context.length = 0L;
			this.HashSizeValue = 128;
			// Exceptions from this call are not caught, so they abort construction.
			SshClient2.InitializeHash<HashAlgorithm>(this, 426, '\u01D2');
		}

		public override void Initialize()
		{
			this._position = 0;
			this._context.length = 0L;
			this._context.words[0] = 1732584193u;
			this._context.words[1] = 4023233417u;
			this._context.words[2] = 2562383102u;
			this._context.words[3] = 271733878u;
		}

		protected override void HashCore(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int num = MathHelper.ComputeMinimum(count, 64 - this._position, 317, 315);
				ArrayUtil.A(buffer, offset, this._buffer, this._position, num);
				count -= num;
				offset += num;
				this._context.length += num;
				this._position += num;
				// ProcessBlock resets _position to 0, so the next pass starts a fresh block.
				if (this._position == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		protected override byte[] HashFinal()
		{
			this._buffer[this._position++] = 128;

			// The 0x80 byte left no room for the 8-byte length, so this block is zero-filled and
			// processed and the length goes into a fresh block; with 55 bytes buffered, _position
			// becomes 56 and one block suffices.
			if (this._position > 56)
			{
				while (this._position < 64)
				{
					this._buffer[this._position++] = 0;
				}

				this.ProcessBlock();
			}

			while (this._position < 56)
			{
				this._buffer[this._position++] = 0;
			}

			this._context.length *= 8L;

			// Two passes write the 64-bit bit count, low 32 bits first, each byte least
			// significant first.
			while (this._position < 64)
			{
				this._buffer[this._position++] = (byte)(this._context.length & 255L);
				this._buffer[this._position++] = (byte)(this._context.length >> 8);
				this._buffer[this._position++] = (byte)(this._context.length >> 16);
				this._buffer[this._position++] = (byte)(this._context.length >> 24);
				this._context.length >>= 32;
			}

			this.ProcessBlock();

			this.HashValue = new byte[16];

			for (int i = 0, j = 0; i < 4; i++)
			{
				HashValue[j++] = (byte)(this._context.words[i] & 255u);
				HashValue[j++] = (byte)(this._context.words[i] >> 8);
				HashValue[j++] = (byte)(this._context.words[i] >> 16);
				HashValue[j++] = (byte)(this._context.words[i] >> 24);
				this._context.words[i] = 0u;
			}

			return HashValue;
		}

		private void ProcessBlock()
		{
			uint a = this._context.words[0];
			uint b = this._context.words[1];
			uint c = this._context.words[2];
			uint d = this._context.words[3];

			// Each group of four buffer bytes becomes one word, least significant byte first.
			for (int i = 0, j = 0; i < 16; i++, j += 4)
			{
				this._block[i] = (uint)(this._buffer[j] | this._buffer[j + 1] << 8 | this._buffer[j + 2] << 16) | (uint)this._buffer[j + 3] << 24;
			}

			// First round: one pass per group of four consecutive words, with rotations 3, 7, 11
			// and 19.
			for (int i = 0; i < 16; i += 4)
			{
				a = RotateLeft(a + ((b & c) | (~b & d)) + this._block[i], 3);
				d = RotateLeft(d + ((a & b) | (~a & c)) + this._block[i + 1], 7);
				c = RotateLeft(c + ((d & a) | (~d & b)) + this._block[i + 2], 11);
				b = RotateLeft(b + ((c & d) | (~c & a)) + this._block[i + 3], 19);
			}

			// Second round walks the words by column: pass i uses i, i + 4, i + 8 and i + 12, with
			// a majority function and SecondRoundConstant.
			for (int i = 0; i < 4; i++)
			{
				a = RotateLeft(a + ((b & c) | (b & d) | (c & d)) + this._block[i] + SecondRoundConstant, 3);
				d = RotateLeft(d + ((a & b) | (a & c) | (b & c)) + this._block[i + 4] + SecondRoundConstant, 5);
				c = RotateLeft(c + ((d & a) | (d & b) | (a & b)) + this._block[i + 8] + SecondRoundConstant, 9);
				b = RotateLeft(b + ((c & d) | (c & a) | (d & a)) + this._block[i + 12] + SecondRoundConstant, 13);
			}

			// Third round visits word groups in the order 0, 2, 1, 3; pass 2, for example, uses
			// words 2, 10, 6 and 14.
			foreach (int i in ThirdRoundOrder)
			{
				a = RotateLeft(a + (b ^ c ^ d) + this._block[i] + ThirdRoundConstant, 3);
				d = RotateLeft(d + (a ^ b ^ c) + this._block[i + 8] + ThirdRoundConstant, 9);
				c = RotateLeft(c + (d ^ a ^ b) + this._block[i + 4] + ThirdRoundConstant, 11);
				b = RotateLeft(b + (c ^ d ^ a) + this._block[i + 12] + ThirdRoundConstant, 15);
			}

			this._context.words[0] += a;
			this._context.words[1] += b;
			this._context.words[2] += c;
			this._context.words[3] += d;
			this._position = 0;
		}

		private static uint RotateLeft(uint value, int shift)
		{
			return (value << shift) | (value >> (32 - shift));
		}

		internal static bool IsLaterThan(DateTime first, DateTime second, char key, int seed)
		{
			return first > second;
		}
	}
}
