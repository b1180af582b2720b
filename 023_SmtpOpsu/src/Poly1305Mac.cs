/*
 * Computes a 16-byte Poly1305 tag using 32-bit limbs. SetKey splits a 32-byte key into r, which is
 * clamped, and s. Update feeds the message and buffers any partial block. Finish pads the last
 * block, reduces the accumulator modulo 2^130 - 5 and adds s, after which GetTag returns the
 * result. ResetState also clears the key, so after Reset a new message needs SetKey again.
 */
using System;

namespace SmtpOpsu
{
	/// <summary>
	/// Poly1305 message authentication code.
	/// </summary>
	internal sealed class Poly1305Mac
	{
		/// <summary>
		/// Calls StringBuilder.Remove on the argument cast to StringBuilder; the two trailing
		/// parameters are not used.
		/// </summary>
		internal static void RemoveRange<T0>(T0 a, int startIndex, int length, int c, char d) where T0 : class { ((System.Text.StringBuilder)(object)a).Remove(startIndex, length); }

		//Clamped first half of the key (r).
		private uint[] keyR;
		//Accumulator (h).
		private uint[] accumulator;
		//Input buffer for a partial block.
		private byte[] block;
		//Resulting tag.
		private byte[] tag;
		//Second half of the key (s) and the number of buffered octets.
		private RandomKeyEncryptor.KeyBuffer keyState;

		public Poly1305Mac()
		{
			keyState.Words = new uint[4];
			keyR = new uint[4];
			accumulator = new uint[5];
			keyState.Offset = 0;
			block = new byte[16];
			tag = new byte[0];
			ResetState();
		}

		public void ResetState()
		{
			keyState.Offset = 0;

			for (int i = 0; i < 16; i++)
			{
				block[i] = 0;
			}

			for (int i = 0; i < 4; i++)
			{
				keyR[i] = 0u;
				keyState.Words[i] = 0u;
			}

			for (int i = 0; i < 5; i++)
			{
				accumulator[i] = 0u;
			}

			tag = new byte[0];
		}

		public void Reset()
		{
			ResetState();
		}

		/// <summary>
		/// Reads 32 bytes: bytes 0-15 become r and bytes 16-31 become s, each read as little-endian
		/// words. It returns 0 in every case.
		/// </summary>
		public int SetKey(byte[] key)
		{
			LoadWords(key, 0, 16, keyR);
			LoadWords(key, 16, 16, keyState.Words);
			ClampKey();
			return 0;
		}

		public void Update(byte[] data, int offset, int count)
		{
			UpdateCore(data, offset, count, this);
		}

		public void Finish()
		{
			tag = FinishCore(this);
		}

		public byte[] GetTag()
		{
			return tag;
		}

		private void UpdateCore(byte[] data, int offset, int count, Poly1305Mac context)
		{
			int remaining;
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (count == 0)
			{
				return;
			}

			// A partial block is topped up first. With 10 bytes buffered and 20 supplied, 6 bytes
			// complete the block, which is processed, and the other 14 continue below.
			if (context.keyState.Offset > 0)
			{
				remaining = 16 - context.keyState.Offset;
				if (count < remaining)
				{
					ElGamalParameters.CopyBlock<Array, Array>(data, offset, context.block, context.keyState.Offset, count, 19, 'r');
					context.keyState.Offset += count;
					return;
				}

				ElGamalParameters.CopyBlock<Array, Array>(data, offset, context.block, context.keyState.Offset, remaining, 221, '¼');
				ProcessBlocks(context.block, 16, 0, 1u, context);
				offset += remaining;
				count -= remaining;
			}

			// Whole blocks are processed straight from data. The leftover tail, fewer than 16
			// bytes, is buffered and its size saved in Offset.
			remaining = count % 16;
			count -= remaining;
			if (count >= 16)
			{
				ProcessBlocks(data, count, offset, 1u, context);
				offset += count;
			}

			if (remaining > 0)
			{
				ElGamalParameters.CopyBlock<Array, Array>(data, offset, context.block, 0, remaining, 951, 'ϖ');
			}

			context.keyState.Offset = remaining;
		}

		private byte[] FinishCore(Poly1305Mac context)
		{
			uint[] g = new uint[5];
			uint[] h = context.accumulator;
			uint[] s = context.keyState.Words;
			uint mask;
			ulong d;

			//A partial block is padded with a '1' followed by zeros.
			if (context.keyState.Offset > 0)
			{
				// The appended 1 stands in for the implicit 2^128 bit, which is why ProcessBlocks
				// is called with padBit 0 here.
				context.block[context.keyState.Offset++] = 1;

				for (int i = context.keyState.Offset; i < 16; i++)
				{
					context.block[i] = 0;
				}

				ProcessBlocks(context.block, 16, 0, 0u, context);
			}

			//Compute h + -p.
			g[0] = (uint)(d = (ulong)h[0] + 5ul);
			g[1] = (uint)(d = (ulong)h[1] + (d >> 32));
			g[2] = (uint)(d = (ulong)h[2] + (d >> 32));
			g[3] = (uint)(d = (ulong)h[3] + (d >> 32));
			g[4] = h[4] + (uint)(d >> 32);

			//Select h if h < p, or h + -p if h >= p.
			mask = 0u - (g[4] >> 2);
			// mask is all ones when h + 5 carries into bit 130, which means h is at least p, so g
			// (h - p modulo 2^130) is kept; otherwise h stays. The choice is made without
			// branching.
			g[0] &= mask;
			g[1] &= mask;
			g[2] &= mask;
			g[3] &= mask;
			mask = ~mask;
			h[0] = (h[0] & mask) | g[0];
			h[1] = (h[1] & mask) | g[1];
			h[2] = (h[2] & mask) | g[2];
			h[3] = (h[3] & mask) | g[3];

			//Add the second half of the key.
			h[0] = (uint)(d = (ulong)h[0] + s[0]);
			// Adding s works modulo 2^128: the carry out of h[3] and the limb h[4] are dropped.
			h[1] = (uint)(d = (ulong)h[1] + (d >> 32) + s[1]);
			h[2] = (uint)(d = (ulong)h[2] + (d >> 32) + s[2]);
			h[3] = (uint)(d = (ulong)h[3] + (d >> 32) + s[3]);

			context.tag = ToBytes(h);
			return context.tag;
		}

		/// <Summary>
		/// Converts the first four words to 16 bytes, low order byte first.
		/// </Summary>
		private byte[] ToBytes(uint[] input)
		{
			uint i, j;

			byte[] temp = new byte[16];
			i = 0;
			j = 0;
			while (j < 16)
			{
				temp[j++] = (byte)(input[i] & 0xff);
				temp[j++] = (byte)((input[i] >> 8) & 0xff);
				temp[j++] = (byte)((input[i] >> 16) & 0xff);
				temp[j++] = (byte)((input[i] >> 24) & 0xff);
				i++;
			}

			return temp;
		}

		/// <Summary>
		/// Converts little-endian bytes to unsigned integers.
		/// </Summary>
		private void LoadWords(byte[] input, int start, int len, uint[] x)
		{
			len += start;
			int i = 0;
			// Reads four bytes per word, so len must be a multiple of 4; 16 bytes fill four words.
			for (int j = start; j < len; i++)
			{
				x[i] = (uint)(input[j++] | input[j++] << 8 | input[j++] << 16) | (uint)input[j++] << 24;
			}
		}

		/// <summary>
		/// Clamping clears the top four bits of every word and the low two bits of words 1-3, which
		/// makes the r[i] &gt;&gt; 2 shortcut in ProcessBlocks exact.
		/// </summary>
		private void ClampKey()
		{
			keyR[0] &= 0x0fffffffu;
			keyR[1] &= 0x0ffffffcu;
			keyR[2] &= 0x0ffffffcu;
			keyR[3] &= 0x0ffffffcu;
		}

		//Processes whole 16-byte blocks of the message.
		private void ProcessBlocks(byte[] input, int len, int start, uint padBit, Poly1305Mac context)
		{
			uint[] h = context.accumulator;
			uint[] r = context.keyR;
			// s_i = 5/4 r_i. Limb products that land at 2^128 and above are folded back using
			// 2^130 ≡ 5 modulo p, and the clamped low bits make the division by 4 exact.
			uint s1 = r[1] + (r[1] >> 2);
			uint s2 = r[2] + (r[2] >> 2);
			uint s3 = r[3] + (r[3] >> 2);
			ulong d0, d1, d2, d3;
			uint word;
			uint carry;

			while (len >= 16)
			{
				//Add the block to the accumulator.
				word = (uint)(input[start++] | input[start++] << 8 | input[start++] << 16) | (uint)input[start++] << 24;
				h[0] = (uint)(d0 = (ulong)h[0] + word);
				word = (uint)(input[start++] | input[start++] << 8 | input[start++] << 16) | (uint)input[start++] << 24;
				h[1] = (uint)(d1 = (ulong)h[1] + (d0 >> 32) + word);
				word = (uint)(input[start++] | input[start++] << 8 | input[start++] << 16) | (uint)input[start++] << 24;
				h[2] = (uint)(d2 = (ulong)h[2] + (d1 >> 32) + word);
				word = (uint)(input[start++] | input[start++] << 8 | input[start++] << 16) | (uint)input[start++] << 24;
				h[3] = (uint)(d3 = (ulong)h[3] + (d2 >> 32) + word);
				// padBit adds 2^128 to each full block, the high bit that every 16-byte Poly1305
				// block carries.
				h[4] += (uint)(d3 >> 32) + padBit;

				//Multiply by r.
				d0 = (ulong)h[0] * r[0] + (ulong)h[1] * s3 + (ulong)h[2] * s2 + (ulong)h[3] * s1;
				d1 = (ulong)h[0] * r[1] + (ulong)h[1] * r[0] + (ulong)h[2] * s3 + (ulong)h[3] * s2 + (ulong)h[4] * s1;
				d2 = (ulong)h[0] * r[2] + (ulong)h[1] * r[1] + (ulong)h[2] * r[0] + (ulong)h[3] * s3 + (ulong)h[4] * s2;
				d3 = (ulong)h[0] * r[3] + (ulong)h[1] * r[2] + (ulong)h[2] * r[1] + (ulong)h[3] * r[0] + (ulong)h[4] * s3;
				h[4] *= r[0];
				h[0] = (uint)d0;
				h[1] = (uint)(d1 += d0 >> 32);
				h[2] = (uint)(d2 += d1 >> 32);
				h[3] = (uint)(d3 += d2 >> 32);
				h[4] += (uint)(d3 >> 32);

				//reduce modulo 2 to 130-5
				carry = (h[4] >> 2) + (h[4] & ~3u);
				// carry, computed just above, is the part of h[4] above bit 130 multiplied by 5,
				// since (x >> 2) + (x & ~3) = 5 * (x >> 2) and 2^130 ≡ 5 modulo p. h[4] keeps its
				// low two bits, and carry is added into h[0].
				h[4] &= 3u;
				h[0] += carry;
				// Branch-free carry out of the addition above: it is 1 exactly when h[0] wrapped
				// and ended below carry. The same step ripples the carry up through the limbs.
				carry = (h[0] ^ ((h[0] ^ carry) | ((h[0] - carry) ^ carry))) >> 31;
				h[1] += carry;
				carry = (h[1] ^ ((h[1] ^ carry) | ((h[1] - carry) ^ carry))) >> 31;
				h[2] += carry;
				carry = (h[2] ^ ((h[2] ^ carry) | ((h[2] - carry) ^ carry))) >> 31;
				h[3] += carry;
				carry = (h[3] ^ ((h[3] ^ carry) | ((h[3] - carry) ^ carry))) >> 31;
				h[4] += carry;
				len -= 16;
			}
		}
	}
}
