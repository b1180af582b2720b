/*
 * Bit-array sieve over odd numbers, used to find a probable prime above a given value. A static
 * table of small primes is built once by the private constructor. The public constructor uses that
 * table to cross out candidates start + 2i + 1 that have a small factor, and SearchPrime then runs
 * the costlier probable-prime test only on bits left clear.
 */
using System;

namespace QuadeRix {

	/// <summary>
	/// A simple prime number generator that uses the sieve of Eratosthenes.
	/// </summary>
	internal sealed class PrimeSieve
	{
		/// <summary>
		/// A set bit means the odd number mapped to that bit is known composite; each long holds 64
		/// bits.
		/// </summary>
		private long[] composites;
	    private int limit;

        private PrimeSieve()
        {
            // In the small-prime table bit i stands for 2i + 1, so 9600 bits cover odd numbers
            // below 19200.
            this.limit = 9600;

            this.composites = new long[WordIndex((limit - 1)) + 1];
            // Bit 0 is the number 1, which is not prime.
            Mark(0);

            int index = 1;
            int step = 3;

            for (;;)
            {
                // With step as the prime 2·index + 1, the bit index + step is the prime's multiple
                // 3p, and each further step bits advances by 2p, skipping even multiples. Example:
                // index 2 and step 5 start at bit 7, the number 15.
                MarkMultiples(limit, index + step, step);
                index = NextUnmarked(limit, index + 1);
                step = 2 * index + 1;

                // Stops when no unmarked bit remains or when the prime reaches the table size.
                if (index <= 0 || step >= limit)
                    break;
            }
        }

		internal PrimeSieve(BigIntegerValue start, int size)
		{
            this.composites = new long[WordIndex((size - 1)) + 1];
            this.limit = size;

            int offset = 0;
            // Bit 0 (the number 1) is marked, so the first prime taken is 3.
            int index = smallPrimes.NextUnmarked(smallPrimes.limit, offset);
            int prime = index * 2 + 1;

            MutableBigInteger work = new MutableBigInteger();
            MutableBigInteger scratch = new MutableBigInteger();

            for (;;)
            {
                work.SetWords(start.avz);
                work.DivideByWord(prime, scratch);

                // The word read after dividing by prime is used as start mod prime, and prime
                // minus it is the distance to the next multiple.
                offset = work.Words[work.Offset];
                offset = prime - offset;

                // Only odd offsets map to bits, so an even distance is made odd by adding the odd
                // prime. Example: start 10 and prime 3 give remainder 1 and distance 2, so the
                // offset is 5, which is bit 2, the number 15.
                if (offset % 2 == 0)
                    offset += prime;

                // Every prime bits after that point is the next odd multiple, 2·prime further on.
                MarkMultiples(size, (offset - 1) / 2, prime);

                index = smallPrimes.NextUnmarked(smallPrimes.limit, index + 1);
                prime = index * 2 + 1;

                if (index <= 0)
                    break;
            }
		}

		/// <summary>
		/// Turns a bit index into the index of the long that holds it.
		/// </summary>
		private static int WordIndex(int bit)
		{
			int word = CryptoHelper.UnsignedShiftRight(bit, 6);
			return word;
		}
		/// <summary>
		/// Return a long with the given bit set.
		/// </summary>
		private static long BitMask(int bit)
		{
			long mask = 1L << (bit & 63);
			return mask;
		}
		/// <summary>
		/// Return true if the given bit is marked.
		/// </summary>
		private bool IsMarked(int bit)
		{
			int word = WordIndex(bit);
			bool marked = !((composites[word] & BitMask(bit)) == 0L);
			return marked;
		}
		/// <summary>
		/// Marks the given bit.
		/// </summary>
		private void Mark(int bit)
		{
			int word = WordIndex(bit);
			composites[word] |= BitMask(bit);
		}
		/// <summary>
		/// Returns the first unmarked bit starting with the given one, or -1.
		/// </summary>
		private int NextUnmarked(int bound, int start)
		{
			int candidate, result;

            if (start >= bound)
                result = -1;
            else
            {
                candidate = start;
                result = -1;

                do
                {
                    if (!IsMarked(candidate))
                    {
                        result = candidate;
                        break;
                    }

                    candidate++;
                }
                while (candidate < bound - 1);
            }

			return result;
		}

		private void MarkMultiples(int bound, int start, int step)
		{
            while (start < bound)
            {
                Mark(start);
                start += step;
            }
		}

		/// <summary>
		/// Walks every word of the array, so bits past size in the last word, which are never
		/// marked, are tried too. Bit k overall maps to offset 2k + 1; for example, bit 3 of word 0
		/// tests baseValue + 7. Returns the first candidate that passes IsProbablePrime at the
		/// given certainty, or null if none does.
		/// </summary>
		internal BigIntegerValue SearchPrime(BigIntegerValue baseValue, int certainty, Random random)
		{
            int offset = 1;
            int wordIndex = 0;
            for (; wordIndex < composites.Length; wordIndex++)
            {
                long bits = ~composites[wordIndex];

                for (int bit = 0; bit < 64; bit++)
                {
                    if ((bits & 1L) == 1L)
                    {
                        BigIntegerValue candidate = baseValue.Add(BigIntegerValue.ValueOf((long)offset));

                        if (((BigIntegerValue)candidate).IsProbablePrime(certainty, random))
                        {
                            return ((BigIntegerValue)candidate);
                        }
                    }

                    // An unsigned shift keeps the sign bit of the inverted word from refilling the
                    // top.
                    bits = CryptoHelper.UnsignedShiftRightLong(bits, 1);
                    offset += 2;
                }
            }

            return null;
		}

		/// <summary>
		/// Set by the type's static initialization before any instance constructor can read it.
		/// </summary>
		private static PrimeSieve smallPrimes = new PrimeSieve();
	}
}
