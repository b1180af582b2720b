using System;
using System.Data;
using System.Security.Cryptography;
using MelmeTro.SftpconnectorOps;
using System.Xml.Serialization;

namespace SFTPConnector10U
{
	/// <summary>
	/// IDEA block cipher primitives.
	/// </summary>
	internal sealed class IdeaCipher : IdeaCipher2
	{
		//Reads a big endian 16 bit value
		private static ushort ReadUInt16(byte[] data, int i)
		{
			// Bytes i and i+1 must exist. The masks discard sign-extension bits.
			ushort temp = (ushort)((data[i] << 8) & 0xff00 | data[i + 1] & 0xff);
			return temp;
		}

		//Writes a 16 bit value in big endian order
		private static void WriteUInt16(ushort x, byte[] data, int i)
		{
			data[i] = (byte)(x >> 8);
			data[i + 1] = (byte)(x);
		}

		/* Expands the key into the key schedule. */
		internal static void ExpandKey(byte[] data, ushort[] schedule)
		{
			int t;
			for (t = 0; t < schedule.Length; t++)
			{
				// Words come straight from the key only while the key has bytes for them. A 16
				// byte key fills words 0..7.
				if (t < (data.Length / 2))
				{
					schedule[t] = IdeaCipher.ReadUInt16(data, t * 2);
				}
				else
				{
					// Each subkey past the first eight is 16 bits of the 128 bit key rotated left
					// by 25 per group of eight. The index choices wrap within the previous group
					// for the last two words of a group.
					uint j_hi = (uint)(schedule[((t + 1) % 8) != 0 ? t - 7 : t - 15] & 0xffff);
					uint j_lo = (uint)(schedule[((t + 2) % 8) < 2 ? t - 14 : t - 6] & 0xffff);
					// Nine bits from one earlier word and seven from the next form one rotated
					// word.
					schedule[t] = (ushort)(((j_hi << 9) | (j_lo >> 7)) & 0xffff);
				}
			}
		}

		/// <summary>
		/// Builds the decryption schedule: multiplicative keys are inverted, additive keys negated,
		/// and rounds are taken in reverse order. The schedule must hold 52 entries.
		/// </summary>
		internal static void InvertKey(byte[] key, ushort[] schedule)
		{
			ushort[] z = new ushort[52];
			IdeaCipher.ExpandKey(key, z);
			int i = 0;

			schedule[48] = IdeaCipher.Inverse(z[i++]); // K1
			schedule[49] = (ushort)(-z[i++] & 0xffff); // K2
			schedule[50] = (ushort)(-z[i++] & 0xffff); // K3
			schedule[51] = IdeaCipher.Inverse(z[i++]); // K4

			for (int j = 42; j >= 0; j -= 6)
			{
				schedule[j + 4] = z[i++]; // K5
				schedule[j + 5] = z[i++]; // K6
				schedule[j] = IdeaCipher.Inverse(z[i++]); // K7

				// Middle rounds swap the two additive keys to match the x2/x3 swap in CryptBlock.
				// The first output round and the last group keep them in place.
				if (j > 0)
				{
					schedule[j + 2] = (ushort)(-z[i++] & 0xffff); // K8
					schedule[j + 1] = (ushort)(-z[i++] & 0xffff); // K9
				}
				else
				{
					schedule[1] = (ushort)(-z[i++] & 0xffff);
					schedule[2] = (ushort)(-z[i++] & 0xffff);
				}

				schedule[j + 3] = IdeaCipher.Inverse(z[i++]); // K10
			}
		}

		/* Encrypts or decrypts one block with the given key schedule. */
		internal static void CryptBlock(byte[] data, ushort[] schedule)
		{
			ushort x1 = IdeaCipher.ReadUInt16(data, 0);
			ushort x2 = IdeaCipher.ReadUInt16(data, 2);
			ushort x3 = IdeaCipher.ReadUInt16(data, 4);
			ushort x4 = IdeaCipher.ReadUInt16(data, 6);

			int k = 0;
			for (int round = 0; round < 8; round++)
			{
				x1 = IdeaCipher.Multiply(x1, schedule[k++]);
				x2 = (ushort)((x2 + schedule[k++]) & 0xffff);
				x3 = (ushort)((x3 + schedule[k++]) & 0xffff);
				x4 = IdeaCipher.Multiply(x4, schedule[k++]);

				ushort t2 = (ushort)(x1 ^ x3);
				t2 = IdeaCipher.Multiply(t2, schedule[k++]);

				ushort t1 = (ushort)(t2 + ((x2 ^ x4) & 0xffff));
				t1 = IdeaCipher.Multiply(t1, schedule[k++]);

				t2 = (ushort)(t1 + t2 & 0xffff);

				x1 ^= t1;
				x4 ^= t2;

				// Swaps the middle words between rounds. The output transform below writes x3
				// before x2 to undo the last swap.
				ushort temp = (ushort)(t2 ^ x2);
				x2 = (ushort)(x3 ^ t1);
				x3 = temp;
			}

			x1 = IdeaCipher.Multiply(x1, schedule[k++]);

			IdeaCipher.WriteUInt16(x1, data, 0);
			// x3 and x2 are written in swapped positions so that the final round carries no swap.
			IdeaCipher.WriteUInt16((ushort)((x3 + schedule[k++]) & 0xffff), data, 2);
			IdeaCipher.WriteUInt16((ushort)((x2 + schedule[k++]) & 0xffff), data, 4);
			x4 = IdeaCipher.Multiply(x4, schedule[k]);
			IdeaCipher.WriteUInt16(x4, data, 6);
		}

		/// <summary>
		/// IDEA multiplication mod 65537, where the 16 bit value 0 represents 65536. The result
		/// stays in 0..65535 under the same convention.
		/// </summary>
		private static ushort Multiply(ushort x, ushort y)
		{
			x = (ushort)(((x & 0xffff) - 1) & 0xffff);
			y = (ushort)(((y & 0xffff) - 1) & 0xffff);

			// This computes (x+1)(y+1) after the decrements above, so the operands are the
			// original values, with 0 standing for 65536. For x = y = 0 the sum is exactly 2^32
			// and wraps to 0, and line 134 then yields 1, which is (-1)(-1) mod 65537.
			uint r = (uint)(x & 0xffff) * (uint)(y & 0xffff) + (uint)(x & 0xffff) + (uint)(y & 0xffff) + 1;

			x = (ushort)(r & 0xffff);
			y = (ushort)((r >> 16) & 0xffff);

			// The high half is subtracted from the low half, with 1 added back when low <= high.
			// This reduces the product mod 65537 without a division.
			ushort result = (ushort)(((x & 0xffff) - (y & 0xffff) + ((x & 0xffff) > (y & 0xffff) ? 0 : 1)) & 0xffff);

			return result;
		}

		/// <summary>
		/// Multiplicative inverse mod 65537 by the extended Euclidean algorithm. 0 (meaning 65536,
		/// which is -1) and 1 are their own inverses and are returned unchanged.
		/// </summary>
		private static ushort Inverse(ushort x)
		{
			int n = 65537;
			int y = x & 0xffff;

			int i0 = 0, i1 = 1;

			if (y <= 1)
			{
				return x;
			}

			while (true)
			{
				int i = n / y;
				int k = n % y;

				if (k == 0)
				{
					// The Bezout coefficient can come out negative. Lifting it into 0..65536
					// before truncating keeps the result a valid residue.
					if (i1 < 0)
					{
						i1 += 65537;
					}

					return (ushort)(i1 & 0xffff);
				}

				n = y;
				y = k;

				int j = i0;
				i0 = i1;
				i1 = j - i * i1;
			}
		}
	}

	/// <summary>
	/// Base for transforms over byte arrays.
	/// </summary>
	internal abstract class ByteTransformer
	{
		internal string Description;

		/// <summary>
		/// Transforms the input byte array starting at the specified offset.
		/// </summary>
		/// <param name="data">The input for which to compute the transform.</param>
		/// <param name="offset">The offset into the byte array from which to begin using data.</param>
		/// <returns>The computed transform.</returns>
		public abstract byte[] Transform(byte[] data, int offset);
	}

	/// <summary>
	/// Computes the MD4 hash of a byte array.
	/// </summary>
	internal sealed class Ripemd128Hash : HashAlgorithm
	{
		/// <summary>
		/// Chain section of the 512 bit input.
		/// </summary>
		private uint[] state = new uint[4];
		/// <summary>
		/// Current 512 bit input in byte format.
		/// </summary>
		private byte[] block = new byte[64];
		/// <summary>
		/// Current 512 bit input in dword format.
		/// </summary>
		private uint[] words = new uint[16];
		/// <summary>
		/// Index to the current 512 bit input.
		/// </summary>
		private int blockIndex = 0;
		/// <summary>
		/// Total length of the input in bytes.
		/// </summary>
		private long totalLength = 0; // for any significant input even the counter wont overflow.

		/// <summary>
		/// Creates an instance of MD4.
		/// </summary>
		public Ripemd128Hash()
		{
			HashSizeValue = 128;
			SftpConnectorException.InitializeHash<HashAlgorithm>(this, 'Ǝ', 467);
		}

		/// <summary>
		/// Initializes an implementation of the HashAlgorithm class.
		/// </summary>
		public override void Initialize()
		{
			blockIndex = 0;
			totalLength = 0;

			state[0] = 1732584193; // 0x67452301
			state[1] = 4023233417; // 0xefcdab89
			state[2] = 2562383102; // 0x98badcfe
			state[3] = 271733878; // 0x10325476
		}

		/// <summary>
		/// Drives the hashing function to compute the hash value.
		/// </summary>
		/// <param name="b">Input for which to compute the hash code.</param>
		/// <param name="c">The offset into the byte array from which to begin using data.</param>
		/// <param name="d">The number of bytes in the byte array to use as data.</param>
		protected override void HashCore(byte[] b, int c, int d)
		{
			while (d > 0)
			{
				int i = Util.GetMinimum(d, 64 - blockIndex, 326, 'Ć');
				MdnMessage.S<Array, Array>(b, c, block, blockIndex, i, 959, 935);
				d -= i;
				c += i;
				// Counts bytes here. HashFinal converts the count to bits.
				totalLength += i;
				blockIndex += i;

				// TransformBlock resets blockIndex to 0. A partial block stays buffered until more
				// data or HashFinal.
				if (blockIndex == 64)
				{
					TransformBlock();
				}
			}
		}

		/// <summary>
		/// Returns the computed hash code.
		/// </summary>
		/// <returns>The computed hash code.</returns>
		protected override byte[] HashFinal()
		{
			// The padding marker is always appended, even when the input is empty or already block
			// aligned.
			block[blockIndex++] = 0x80;

			// After the marker, the 8 byte length must still fit in bytes 56..63. For 55 input
			// bytes the marker lands at 55 and fits. For 56 bytes an extra all-padding block is
			// processed.
			if (blockIndex > 56)
			{
				while (blockIndex < 64)
				{
					block[blockIndex++] = 0x00;
				}
				TransformBlock();
			}

			while (blockIndex < 56)
			{
				block[blockIndex++] = 0x00;
			}

			// The trailer holds the bit count as a 64 bit little endian value. The loop writes it
			// as two 32 bit halves.
			totalLength *= 8;

			for (; blockIndex < 64; )
			{
				block[blockIndex++] = (byte)(totalLength & 0xff);
				block[blockIndex++] = (byte)((totalLength >> 8) & 0xff);
				block[blockIndex++] = (byte)((totalLength >> 16) & 0xff);
				block[blockIndex++] = (byte)((totalLength >> 24) & 0xff);

				totalLength >>= 32;
			}

			TransformBlock();

			HashValue = new byte[16];
			for (int i = 0, j = 0; j < 4; j++)
			{
				HashValue[i++] = (byte)(state[j] & 0xff);
				HashValue[i++] = (byte)((state[j] >> 8) & 0xff);
				HashValue[i++] = (byte)((state[j] >> 16) & 0xff);
				HashValue[i++] = (byte)((state[j] >> 24) & 0xff);

				// The chain is wiped after output, so Initialize must run before the instance
				// hashes again.
				state[j] = 0;
			}

			return HashValue;
		}

		/// <summary>
		/// Applies the MD4 transform on the 512 bit input block.
		/// </summary>
		private void TransformBlock()
		{
			// byte to dword conversion
			for (int i = 0, j = 0; i < 16; i++)
			{
				// Input words are little endian, unlike the big endian words of the cipher above.
				words[i] = (uint)(block[j++] & 0xff | (block[j++] << 8) & 0xff00 | (block[j++] << 16) & 0xff0000 | (block[j++] << 24) & 0xff000000);
			}

			uint a = state[0];
			uint b = state[1];
			uint c = state[2];
			uint d = state[3];

			// Round 1
			a += ((b & c) | (~b & d)) + words[0];
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (~a & c)) + words[1];
			d = (d << 7) | (d >> 25);
			c += ((d & a) | (~d & b)) + words[2];
			c = (c << 11) | (c >> 21);
			b += ((c & d) | (~c & a)) + words[3];
			b = (b << 19) | (b >> 13);
			a += ((b & c) | (~b & d)) + words[4];
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (~a & c)) + words[5];
			d = (d << 7) | (d >> 25);
			c += ((d & a) | (~d & b)) + words[6];
			c = (c << 11) | (c >> 21);
			b += ((c & d) | (~c & a)) + words[7];
			b = (b << 19) | (b >> 13);
			a += ((b & c) | (~b & d)) + words[8];
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (~a & c)) + words[9];
			d = (d << 7) | (d >> 25);
			c += ((d & a) | (~d & b)) + words[10];
			c = (c << 11) | (c >> 21);
			b += ((c & d) | (~c & a)) + words[11];
			b = (b << 19) | (b >> 13);
			a += ((b & c) | (~b & d)) + words[12];
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (~a & c)) + words[13];
			d = (d << 7) | (d >> 25);
			c += ((d & a) | (~d & b)) + words[14];
			c = (c << 11) | (c >> 21);
			b += ((c & d) | (~c & a)) + words[15];
			b = (b << 19) | (b >> 13);

			// Round 2
			a += ((b & c) | (b & d) | (c & d)) + words[0] + 0x5a827999; // 1518500249
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + words[4] + 0x5a827999;
			d = (d << 5) | (d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + words[8] + 0x5a827999;
			c = (c << 9) | (c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + words[12] + 0x5a827999;
			b = (b << 13) | (b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + words[1] + 0x5a827999;
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + words[5] + 0x5a827999;
			d = (d << 5) | (d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + words[9] + 0x5a827999;
			c = (c << 9) | (c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + words[13] + 0x5a827999;
			b = (b << 13) | (b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + words[2] + 0x5a827999;
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + words[6] + 0x5a827999;
			d = (d << 5) | (d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + words[10] + 0x5a827999;
			c = (c << 9) | (c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + words[14] + 0x5a827999;
			b = (b << 13) | (b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + words[3] + 0x5a827999;
			a = (a << 3) | (a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + words[7] + 0x5a827999;
			d = (d << 5) | (d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + words[11] + 0x5a827999;
			c = (c << 9) | (c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + words[15] + 0x5a827999;
			b = (b << 13) | (b >> 19);

			// Round 3
			a += (b ^ c ^ d) + words[0] + 0x6ed9eba1; // 1859775393
			a = (a << 3) | (a >> 29);
			d += (a ^ b ^ c) + words[8] + 0x6ed9eba1;
			d = (d << 9) | (d >> 23);
			c += (d ^ a ^ b) + words[4] + 0x6ed9eba1;
			c = (c << 11) | (c >> 21);
			b += (c ^ d ^ a) + words[12] + 0x6ed9eba1;
			b = (b << 15) | (b >> 17);
			a += (b ^ c ^ d) + words[2] + 0x6ed9eba1;
			a = (a << 3) | (a >> 29);
			d += (a ^ b ^ c) + words[10] + 0x6ed9eba1;
			d = (d << 9) | (d >> 23);
			c += (d ^ a ^ b) + words[6] + 0x6ed9eba1;
			c = (c << 11) | (c >> 21);
			b += (c ^ d ^ a) + words[14] + 0x6ed9eba1;
			b = (b << 15) | (b >> 17);
			a += (b ^ c ^ d) + words[1] + 0x6ed9eba1;
			a = (a << 3) | (a >> 29);
			d += (a ^ b ^ c) + words[9] + 0x6ed9eba1;
			d = (d << 9) | (d >> 23);
			c += (d ^ a ^ b) + words[5] + 0x6ed9eba1;
			c = (c << 11) | (c >> 21);
			b += (c ^ d ^ a) + words[13] + 0x6ed9eba1;
			b = (b << 15) | (b >> 17);
			a += (b ^ c ^ d) + words[3] + 0x6ed9eba1;
			a = (a << 3) | (a >> 29);
			d += (a ^ b ^ c) + words[11] + 0x6ed9eba1;
			d = (d << 9) | (d >> 23);
			c += (d ^ a ^ b) + words[7] + 0x6ed9eba1;
			c = (c << 11) | (c >> 21);
			b += (c ^ d ^ a) + words[15] + 0x6ed9eba1;
			b = (b << 15) | (b >> 17);

			// Reload chain
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;

			blockIndex = 0;
		}

		internal sealed class ConnectionState
		{
			internal IByteStreamWriter Keys;
			internal byte[] Key;
			internal byte[] InitVector;
			internal Certificate CipherTransform;
			internal ObjectList Buffer;
			internal HashAlgorithm Hasher;
			internal HashAlgorithm Checksum;
			internal ByteBuffer Header;
			internal ObjectList Output;
			internal bool IsClosed;
			internal int Position;
			internal byte[] Data;
			internal string Label;
			internal string Endpoint;
		}
	}
}
