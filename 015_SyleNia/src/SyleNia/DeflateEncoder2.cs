/*
 * Compresses bytes with LZ77 matching for deflate: FillWindow extends the afd window and advances
 * Y and aff together, DeflateFast and DeflateTail walk afd from q, and each match or literal goes
 * to blockEncoder, which Process writes with WriteBlock(n, ...) when a block fills or the data
 * ends. Matches are found through hashHead, indexed by a 14-bit hash of three bytes, and
 * hashChain, which links each position to the previous one with the same hash; both use -1 for no
 * entry. When the window slides, ShiftHashTables rebases both tables by the same amount as q and
 * Y.
 */
using SyleNia;

namespace SyleNia
{
	internal sealed class DeflateEncoder2 : DeflateStreamBase
	{
		internal DeflateEncoder blockEncoder;

		internal int maxMatchLength;

		public static int HashSize;

		internal short[] hashHead;

		internal short[] hashChain;

		internal int bestMatchLength;

		internal int matchStart;

		/// <summary>
		/// Chain-walk budgets for levels 1 to 6, filled in the constructor; currentChainLimit
		/// starts at the level 4 value.
		/// </summary>
		private int[] chainLimits = new int[6];

		internal int currentChainLimit = 80;

		/// <summary>
		/// Out-of-range levels are clamped, so level 0 gets a budget of 6 and level 9 gets 1000.
		/// </summary>
		public void SetCompressionLevel(int b)
		{
			bool c = b >= 1;
			if (!c)
			{
				b = 1;
			}
			c = b <= 6;
			if (!c)
			{
				b = 6;
			}
			currentChainLimit = chainLimits[b - 1];
		}

		private int Hash(int b, int c, int d)
		{
			// Mixes three bytes into 14 bits; bytes 1, 2, 3 give 64 ^ 16 ^ 3 = 83.
			int e = ((b << 6) ^ (c << 3) ^ d) & 16383;
			return e;
		}

		private void InsertHash(int b, int c, int d, int e)
		{
			// Same hash as Hash; position e becomes the head of its bucket and links to the former
			// head, so chains run newest to oldest.
			int f = ((b << 6) ^ (c << 3) ^ d) & 16383;
			short h = hashHead[f];
			hashHead[f] = (short)e;
			hashChain[e] = h;
		}

		private void ShiftHashTables(int b)
		{
			// Entries older than b are dropped to -1; the others are lowered by b.
			for (int c = 0; c < HashSize; c++)
			{
				int d = hashHead[c] & M;
				if (d != M)
				{
					if (d >= b)
					{
						hashHead[c] -= (short)b;
					}
					else
					{
						hashHead[c] = -1;
					}
				}
			}
			// The link for position c moves to slot c - b and is rebased the same way.
			for (int c = b; c < q; c++)
			{
				int e = hashChain[c] & M;
				if (e != M && e >= b)
				{
					hashChain[c - b] = (short)(e - b);
				}
				else
				{
					hashChain[c - b] = -1;
				}
			}
		}

		public DeflateEncoder2()
		{
			this.chainLimits[0] = 6;
			this.chainLimits[1] = 20;
			this.chainLimits[2] = 45;
			this.chainLimits[3] = 80;
			this.chainLimits[4] = 200;
			this.chainLimits[5] = 1000;
			this.blockEncoder = new DeflateEncoder();
			base.n = new BitWriter();
			this.afh = 0;
			base.afg = 0L;
			base.afd = new byte[M];
			base.q = 0;
			base.Y = 0;
			this.hashHead = new short[DeflateEncoder2.HashSize];
			for (int b = 0; b < DeflateEncoder2.HashSize; b++)
			{
				this.hashHead[b] = -1;
			}
			this.hashChain = new short[M];
			for (int b = 0; b < M; b++)
			{
				this.hashChain[b] = -1;
			}
			this.Reset();
		}

		public override void Reset()
		{
			base.Reset();
			this.blockEncoder.Reset();
			for (int b = 0; b < DeflateEncoder2.HashSize; b++)
			{
				this.hashHead[b] = -1;
			}
			for (int b = 0; b < M; b++)
			{
				this.hashChain[b] = -1;
			}
		}

		private void FindLongestMatch(int b, int c)
		{
			// Walks the bucket's chain, newest first, for the longest run of equal bytes against
			// position q + c, where c is 1 for the one-byte lookahead; candidates more than 32768
			// back end the walk.
			int d = currentChainLimit;
			int e = hashHead[b] & M;
			int f = q + c;
			while (e != M && e >= f - 32768 && d-- > 0)
			{
				// Quick reject: a candidate can only beat bestMatchLength if it also matches at
				// that offset, so callers set bestMatchLength first, and a lookahead call keeps
				// the earlier length as the bar.
				if (afd[e + this.bestMatchLength] == afd[f + this.bestMatchLength])
				{
					int h = 0;
					while (h < maxMatchLength && afd[e + h] == afd[f + h])
					{
						h++;
					}
					if (h > this.bestMatchLength)
					{
						this.bestMatchLength = h;
						this.matchStart = e;
						if (h == maxMatchLength)
						{
							return;
						}
					}
				}
				if ((d = d - 1) == 0)
				{
					// When the budget runs out here, the chain is cut at this candidate, so later
					// searches through it stop sooner.
					this.hashChain[e] = -1;
					return;
				}
				e = hashChain[e] & M;
			}
		}

		private bool DeflateFast(bool b)
		{
			bool full = false;
			// Stops short of Y so that q + 3 stays inside afd.
			int limit = Y - v - 2;
			this.maxMatchLength = 258;
			while (q < limit)
			{
				int f = Hash(afd[q], afd[q + 1], afd[q + 2]);
				this.bestMatchLength = 0;
				if (hashHead[f] != -1)
				{
					FindLongestMatch(f, 0);
				}
				if (this.bestMatchLength > 2)
				{
					int previousLength = this.bestMatchLength;
					// Lazy check: if the match one byte later is longer, q goes out as a literal
					// and that longer match, left in bestMatchLength and matchStart, is used from
					// the new q.
					f = Hash(afd[q + 1], afd[q + 2], afd[q + 3]);
					if (hashHead[f] != -1)
					{
						FindLongestMatch(f, 1);
						if (previousLength < this.bestMatchLength)
						{
							InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
							full = blockEncoder.AddLiteral(afd[q++] & 255);
							if (full)
							{
								return true;
							}
						}
					}
					InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
					full = blockEncoder.AddMatch(this.bestMatchLength, q - matchStart);
					int end = q + this.bestMatchLength;
					q++;
					if (full)
					{
						// With a full block, the rest of the match is skipped without being
						// hashed.
						q = end;
						return true;
					}
					while (q < end)
					{
						InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
						q++;
					}
				}
				else
				{
					InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
					full = blockEncoder.AddLiteral(afd[q++] & 255);
				}
				if (full)
				{
					return true;
				}
			}
			// With b true, leftover bytes wait for more input; otherwise DeflateTail finishes them
			// and the result is always true.
			if (b)
			{
				return false;
			}
			DeflateTail();
			return true;
		}

		private void DeflateTail()
		{
			bool b = true;
			while (q < Y - 2)
			{
				int c = Hash(afd[q], afd[q + 1], afd[q + 2]);
				bestMatchLength = 0;
				if (hashHead[c] != -1)
				{
					// Caps the match at the bytes left, e.g. 100 when Y - q is 100, so comparisons
					// never read past Y.
					maxMatchLength = ((Y - q < 258) ? (Y - q) : 258);
					FindLongestMatch(c, 0);
				}
				InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
				if (bestMatchLength >= 3)
				{
					b = blockEncoder.AddMatch(bestMatchLength, q - matchStart);
					int d = q + bestMatchLength;
					q++;
					while (q < d)
					{
						if (q < Y - 2)
						{
							InsertHash(afd[q], afd[q + 1], afd[q + 2], q);
						}
						q++;
					}
				}
				else
				{
					b = blockEncoder.AddLiteral(afd[q++] & 255);
				}
				if (b)
				{
					return;
				}
			}
			// The last two bytes cannot start a three-byte hash and go out as literals.
			while (q < Y)
			{
				b = blockEncoder.AddLiteral(afd[q++] & 255);
				if (b)
				{
					return;
				}
			}
		}

		private void FillWindow()
		{
			// When Y + x - aff reaches M, everything is lowered by c = q - 32768: q becomes 32768,
			// and Y and both hash tables drop by c.
			bool b = Y + base.x - aff < M;
			if (!b)
			{
				int c = q - 32768;
				ArrayUtil.p(afd, c, afd, 0, Y - c);
				this.ShiftHashTables(c);
				q -= c;
				Y -= c;
			}
			int e = LocalAddressHelper.MinOf(M - Y, base.x - aff, 582, 570);
			ArrayUtil.p(afe, aff, afd, Y, e);
			Y += e;
			aff += e;
		}

		public override int Process(byte[] b, int c, int d)
		{
			// Nothing more is compressed while n is not empty.
			if (!n.IsEmpty())
			{
				return I(b, c, d);
			}
			if (aff < base.x)
			{
				FillWindow();
			}
			// Ordinary pass: DeflateFast(true) leaves the tail; a full block is written as
			// non-final and the encoder reset.
			if (q + v <= Y)
			{
				if (DeflateFast(true))
				{
					blockEncoder.WriteBlock(n, false);
					blockEncoder.Reset();
					return I(b, c, d);
				}
			}
			// afh 1 or 3 finish buffered data. If bytes remain, a non-final block is written and
			// afh is kept; otherwise the block is final only for afh 1, which also calls FlushBits
			// and moves to 2, while 3 goes back to 0.
			if (afh == 1 || afh == 3)
			{
				DeflateFast(false);
				if (q != Y || aff < base.x)
				{
					blockEncoder.WriteBlock(n, false);
					blockEncoder.Reset();
					return I(b, c, d);
				}
				blockEncoder.WriteBlock(n, afh == 1);
				blockEncoder.Reset();
				if (afh == 1)
				{
					n.FlushBits();
				}
				afh = ((afh == 1) ? 2 : 0);
				return I(b, c, d);
			}
			if (afh == 2)
			{
				return I(b, c, d);
			}
			return 0;
		}

		static DeflateEncoder2()
		{
			AsnResolverElement.RegisterResolver();
			// Matches the 16383 mask in Hash, which yields indices 0 to 16383.
			DeflateEncoder2.HashSize = 16384;
		}
	}
}
