/*
 * Computes a 128-bit digest by buffering input into 64-byte blocks in HashCore and mixing each
 * full block into four 32-bit chaining words in Transform. _count keeps the message length in bits
 * across two words. HashFinal pads the data, appends that length and encodes the chaining words
 * least significant byte first. Initialize sets the starting words, which the constructor leaves
 * unset. H clones the running state so a copy can be finished on its own.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class BlockDigest128 : HashAlgorithm
	{
		private static readonly uint[] RoundConstants = new uint[]
		{
			3614090360u, 3905402710u, 606105819u, 3250441966u, 4118548399u, 1200080426u, 2821735955u, 4249261313u,
			1770035416u, 2336552879u, 4294925233u, 2304563134u, 1804603682u, 4254626195u, 2792965006u, 1236535329u,
			4129170786u, 3225465664u, 643717713u, 3921069994u, 3593408605u, 38016083u, 3634488961u, 3889429448u,
			568446438u, 3275163606u, 4107603335u, 1163531501u, 2850285829u, 4243563512u, 1735328473u, 2368359562u,
			4294588738u, 2272392833u, 1839030562u, 4259657740u, 2763975236u, 1272893353u, 4139469664u, 3200236656u,
			681279174u, 3936430074u, 3572445317u, 76029189u, 3654602809u, 3873151461u, 530742520u, 3299628645u,
			4096336452u, 1126891415u, 2878612391u, 4237533241u, 1700485571u, 2399980690u, 4293915773u, 2240044497u,
			1873313359u, 4264355552u, 2734768916u, 1309151649u, 4149444226u, 3174756917u, 718787259u, 3951481745u
		};

		/// <summary>
		/// Four rotations per round; step 17 (round 1) uses entry 1 * 4 + 1 = 5, a rotation of 9.
		/// </summary>
		private static readonly int[] Shifts = new int[]
		{
			7, 12, 17, 22,
			5, 9, 14, 20,
			4, 11, 16, 23,
			6, 10, 15, 21
		};

		/// <summary>
		/// Bit count: element 0 holds the low 32 bits and element 1 the high bits.
		/// </summary>
		private uint[] _count;
		private Adler32Checksum.ChecksumState _context;

		public BlockDigest128()
		{
			this._context = new Adler32Checksum.ChecksumState();
			this._context.H = new uint[4];
			this._count = new uint[2];
			this._context.q = new byte[64];
			this.HashSizeValue = 128;
			// Any exception from this call is swallowed, so construction goes on whatever its
			// outcome.
			try
			{
				SshClient2.InitializeHash<HashAlgorithm>(this, 310, '\u014E');
			}
			catch (Exception)
			{
			}
		}

		public override void Initialize()
		{
			this._count[0] = this._count[1] = 0u;
			this._context.H[0] = 1732584193u;
			this._context.H[1] = 4023233417u;
			this._context.H[2] = 2562383102u;
			this._context.H[3] = 271733878u;

			for (int i = 0; i < this._context.q.Length; i++)
			{
				this._context.q[i] = 0;
			}
		}

		/// <summary>A new digest holding the data hashed so far.</summary>
		internal BlockDigest128 H()
		{
			BlockDigest128 copy = new BlockDigest128();
			// The cloned arrays give the copy its own state, so finishing the copy leaves this
			// digest unchanged.
			copy._count = (uint[])this._count.Clone();
			copy._context.H = (uint[])this._context.H.Clone();
			copy._context.q = (byte[])this._context.q.Clone();
			return copy;
		}

		/// <summary>The keys select the value: 94 (their exclusive or) the largest size; else the smallest.</summary>
		internal static int w<T0>(T0 sizes, int key1, char key2)
		{
			KeySizes range = (KeySizes)(object)sizes;
			return (key1 ^ key2) == 94 ? range.MaxSize : range.MinSize;
		}

		public uint[] GetState()
		{
			// Returns the live array rather than a copy, so changes made by the caller alter the
			// running digest.
			return this._context.H;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			int bufferPos = (int)((this._count[0] >> 3) & 63);
			int i;

			uint bits = this._count[0] + (uint)(cbSize << 3);
			this._count[0] = bits;
			// A sum below the addend means the low word wrapped, so one is carried into the high
			// word; the next line adds the byte-count bits that << 3 dropped.
			if (bits < (uint)(cbSize << 3))
			{
				this._count[1]++;
			}

			this._count[1] += (uint)(cbSize >> 29);

			int partLength = 64 - bufferPos;

			// Example: with 10 bytes buffered and cbSize 150, partLength 54 completes the buffered
			// block, the loop transforms bytes 54 to 117 as one block, i ends at 118, and the last
			// 32 bytes start a new buffer at position 0.
			if (cbSize >= partLength)
			{
				ArrayUtil.A(array, ibStart, this._context.q, bufferPos, partLength);
				this.Transform(this._context.q);

				byte[] block = new byte[64];

				for (i = partLength; (i + 63) < cbSize; i += 64)
				{
					ArrayUtil.A(array, ibStart + i, block, 0, block.Length);
					this.Transform(block);
				}

				bufferPos = 0;
			}
			else
			{
				i = 0;
			}

			ArrayUtil.A(array, ibStart + i, this._context.q, bufferPos, cbSize - i);
		}

		protected override byte[] HashFinal()
		{
			// The length is encoded before padding, since the HashCore calls below add to _count.
			byte[] bits = this.Encode(this._count);

			uint index = (this._count[0] >> 3) & 63u;
			// Padding brings the buffer to 56 bytes so the 8-byte length ends a block: index 10
			// gives 46 bytes, while index 60 gives 60 bytes and spills into a second block.
			uint count = index < 56u ? 56u - index : 120u - index;

			byte[] padding = new byte[count];
			padding[0] = 128;

			for (int i = 1; i < count; i++)
			{
				padding[i] = 0;
			}

			this.HashCore(padding, 0, padding.Length);
			this.HashCore(bits, 0, bits.Length);

			this.HashValue = this.Encode(this._context.H);

			return this.HashValue;
		}

		private void Transform(byte[] input)
		{
			uint a = this._context.H[0];
			uint b = this._context.H[1];
			uint c = this._context.H[2];
			uint d = this._context.H[3];
			uint[] words = this.Decode(input);

			for (int step = 0; step < 64; step++)
			{
				int round = step / 16;
				uint mixed;
				int wordIndex;

				// Step 33 in round 2, for example, reads word (5 + 99) % 16 = 8.
				switch (round)
				{
					case 0:
						mixed = (b & c) | (~b & d);
						wordIndex = step;
						break;
					case 1:
						mixed = (b & d) | (c & ~d);
						wordIndex = (1 + 5 * step) % 16;
						break;
					case 2:
						mixed = b ^ c ^ d;
						wordIndex = (5 + 3 * step) % 16;
						break;
					default:
						mixed = c ^ (b | ~d);
						wordIndex = (7 * step) % 16;
						break;
				}

				uint next = d;
				d = c;
				c = b;
				b = b + RotateLeft(a + mixed + RoundConstants[step] + words[wordIndex], Shifts[round * 4 + step % 4]);
				a = next;
			}

			this._context.H[0] += a;
			this._context.H[1] += b;
			this._context.H[2] += c;
			this._context.H[3] += d;
		}

		private static uint RotateLeft(uint value, int shift)
		{
			return (value << shift) | (value >> (32 - shift));
		}

		private byte[] Encode(uint[] input)
		{
			int outputCount = input.Length * 4;
			byte[] rval = new byte[outputCount];

			for (int i = 0, j = 0; j < outputCount; i++)
			{
				rval[j++] = (byte)input[i];
				rval[j++] = (byte)(input[i] >> 8);
				rval[j++] = (byte)(input[i] >> 16);
				rval[j++] = (byte)(input[i] >> 24);
			}

			return rval;
		}

		private uint[] Decode(byte[] input)
		{
			// Trailing bytes beyond a multiple of four are ignored; Transform always passes
			// exactly 64 bytes.
			int inputCount = input.Length / 4;
			uint[] rval = new uint[inputCount];

			for (int i = 0, j = 0; i < inputCount; i++)
			{
				rval[i] = (uint)(input[j++] | input[j++] << 8 | input[j++] << 16);
				rval[i] |= (uint)input[j++] << 24;
			}

			return rval;
		}

		internal static ICryptoTransform CreateTransform<T0>(T0 algorithm, byte[] key, byte[] iv, char marker, int seed) where T0 : SymmetricAlgorithm
		{
			return algorithm.CreateEncryptor(key, iv);
		}

		internal sealed class Context
		{
			internal int BufferUsed;
			internal long TotalBytes;
			internal int Position;
			internal byte[] Data;

			internal Context()
			{
			}
		}
	}
}
