/*
 * Keeps bit sets in which each position stands for an odd offset, so that a prime search can skip
 * marked candidates. A shared 9600-position sieve, built once, supplies odd primes. A windowed
 * sieve takes each of those primes and marks a run of positions spaced by that prime. FindPrime
 * then tries only the unmarked positions, in order.
 */
using System;

namespace SmtpOpsu
{
	internal sealed class PrimeSieve
	{
		private PrimeSieve()
		{
			// Here position i is the odd number 2i+1. Position 0 (the number 1) is marked first,
			// and the prime p at position k starts marking at k+p, which is 3p: prime 3 marks
			// positions 4, 7, 10 (9, 15, 21).
			this.bits.count = 9600;
			this.bits.words = new long[PrimeSieve.WordIndex((int)this.bits.count - 1) + 1];
			this.Mark(0);
			int num = 1;
			int num2 = 3;
			do
			{
				this.MarkFrom((int)this.bits.count, num + num2, num2);
				num = this.NextUnmarked((int)this.bits.count, num + 1);
				num2 = 2 * num + 1;
			}
			while (num > 0 && num2 < (int)this.bits.count);
		}

		internal PrimeSieve(BigNum start, int size)
		{
			this.bits.words = new long[PrimeSieve.WordIndex(size - 1) + 1];
			this.bits.count = size;
			int num = 0;
			int num2 = PrimeSieve.Shared.NextUnmarked((int)PrimeSieve.Shared.bits.count, num);
			int num3 = num2 * 2 + 1;
			PrimalityTester tester = new PrimalityTester();
			PrimalityTester remainder = new PrimalityTester();
			do
			{
				tester.c(start.J);
				tester.f(num3, remainder);
				num = tester.D[tester.n];
				num = num3 - num;
				// Adding the odd prime turns an even offset odd, so (num-1)/2 is the position of
				// offset num, matching the 2j+1 offsets that FindPrime walks.
				if (num % 2 == 0)
				{
					num += num3;
				}
				this.MarkFrom(size, (num - 1) / 2, num3);
				num2 = PrimeSieve.Shared.NextUnmarked((int)PrimeSieve.Shared.bits.count, num2 + 1);
				num3 = num2 * 2 + 1;
			}
			while (num2 > 0);
		}

		private static int WordIndex(int index)
		{
			return (int)ArrayZeroer.X(index, 6);
		}

		private static long BitMask(int index)
		{
			return (long)(1UL << index);
		}

		private bool IsMarked(int index)
		{
			return (this.bits.words[PrimeSieve.WordIndex(index)] & PrimeSieve.BitMask(index)) != 0L;
		}

		private void Mark(int index)
		{
			int num = PrimeSieve.WordIndex(index);
			this.bits.words[num] |= PrimeSieve.BitMask(index);
		}

		private int NextUnmarked(int limit, int start)
		{
			int result;
			if (start >= limit)
			{
				result = -1;
			}
			else
			{
				int i = start;
				do
				{
					if (!this.IsMarked(i))
					{
						return i;
					}
					i++;
				}
				while (i < limit - 1);
				result = -1;
			}
			return result;
		}

		private void MarkFrom(int limit, int i, int step)
		{
			while (i < limit)
			{
				this.Mark(i);
				i += step;
			}
		}

		internal BigNum FindPrime(BigNum start, int certainty, Random random)
		{
			// Returns null if no unmarked candidate passes.
			long num = 1L;
			int num2 = 0;
			while ((long)num2 < (long)this.bits.words.Length)
			{
				long num3 = ~this.bits.words[num2];
				int num4 = 0;
				while (num4 < 64)
				{
					if ((num3 & 1L) == 1L)
					{
						BigNum candidate = start.R(BigNum.O(num));
						if (candidate.U(certainty, random))
						{
							return candidate;
						}
					}
					num3 = ArrayZeroer.v(num3, 1);
					num += 2L;
					num4++;
				}
				num2++;
			}
			return null;
		}

		private MatchEnumerator.BitBuffer bits;

		private static PrimeSieve Shared = new PrimeSieve();
	}
}
