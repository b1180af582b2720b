namespace XmlOpsu
{
	using System;

	internal sealed class PrimeSieve
	{
	    private long[] bits;
	    private int length;

	    private PrimeSieve()
	    {
		// The small sieve covers the first 9600 odd numbers and is
		// used to sieve larger search ranges.
		length = 9600;

		// One bit per odd number: bit i stands for 2*i+1, so 9600 bits need 150 longs.
		this.bits = new long[UnitIndex(length - 1) + 1];

		// Index 0 stands for 1, which is not prime
		this.Set(0);

		// Index 1 stands for 3, the first odd prime; each pass strikes the multiples of the prime
		// found last.
		int nextIndex = 1;
		int nextPrime = 3;
		do {
		    // Index nextIndex+nextPrime stands for 3*nextPrime, the first odd multiple past the
		    // prime itself; bits then step by nextPrime because odd multiples lie 2*nextPrime
		    // apart.
		    SieveSingle(length, nextIndex + nextPrime, nextPrime);

		    // The next clear bit above the current prime is the next prime, since every smaller
		    // factor has already been struck.
		    nextIndex = SieveSearch(length, nextIndex + 1);
		    // Converts the bit index back to the odd number it stands for, e.g. index 2 gives 5.
		    nextPrime = 2 * nextIndex + 1;
		} while (nextIndex > 0 && nextPrime < length);
	    }

	    internal PrimeSieve(KeyInteger baseValue, int searchLength)
	    {
		// Marks the odd numbers above the base value that are
		// divisible by one of the small primes.

		this.bits = new long[UnitIndex(searchLength - 1) + 1];
		length = searchLength;

		int start = 0;
		// Starts from the first clear bit of the shared small sieve, index 1, so the first divisor
		// used is 3.
		int step = smallSieve.SieveSearch(smallSieve.length, start);
		int convertedStep = step * 2 + 1;
		MutableKeyInteger remainder = new MutableKeyInteger();
		MutableKeyInteger quotient = new MutableKeyInteger();

		do {
		    remainder.CopyFrom(baseValue.Magnitude);
		    remainder.DivideOneWord(convertedStep, quotient);

		    // After the one-word division only the remainder is read; quotient is scratch space.
		    start = remainder.Value[remainder.Offset];
		    // Distance from the base value to its next multiple of the prime, e.g. base 100, prime
		    // 7: remainder 2, start 5, and 105 is divisible by 7.
		    start = convertedStep - start;

		    // An even distance lands on an even number, which the bits never stand for, so one
		    // more prime step makes it odd, e.g. base 101, prime 7: 6 becomes 13, giving 114 -
		    // 7... odd multiple 105+7=112 is skipped for 119? No: 101+13 = 114 is not used; see
		    // next line.
		    if ((start % 2) == 0) {
			start += convertedStep;
		    }

		    // Bit i here stands for base + 2*i + 1, so an odd offset start maps to index
		    // (start-1)/2; stepping by the prime moves 2*prime in value, visiting only odd
		    // multiples.
		    SieveSingle(searchLength, ((start - 1) / 2), convertedStep);

		    step = smallSieve.SieveSearch(smallSieve.length, step + 1);
		    convertedStep = step * 2 + 1;
		} while (step > 0);
	    }

	    /// <summary>
	    /// Returns the index of the long that holds the given bit.
	    /// </summary>
	    private static int UnitIndex(int bitIndex)
	    {
		// The logical shift keeps a negative bit index from selecting a negative unit, though
		// callers only pass non-negative indexes.
		int index = ByteFiller.UnsignedShiftRight(bitIndex, 6);
		return index;
	    }

	    /// <summary>
	    /// Returns the mask of the given bit inside its long.
	    /// </summary>
	    private static long Bit(int bitIndex)
	    {
		// Only the low six bits select the position inside a 64-bit long.
		long mask = 1L << (bitIndex & 63);
		return mask;
	    }

	    private bool Get(int bitIndex)
	    {
		int unit = UnitIndex(bitIndex);
		return (bits[unit] & Bit(bitIndex)) != 0L;
	    }

	    private void Set(int bitIndex)
	    {
		int unit = UnitIndex(bitIndex);
		bits[unit] |= Bit(bitIndex);
	    }

	    /// <summary>
	    /// Returns the first index from start on whose bit is clear,
	    /// or -1 if there is none below the limit.
	    /// </summary>
	    private int SieveSearch(int limit, int start)
	    {
		if (start >= limit) {
		    return -1;
		}

		int index = start;
		do {
		    if (!Get(index)) {
			return index;
		    }
		    index++;
		} while (index < limit - 1);

		return -1;
	    }

	    /// <summary>
	    /// Sets every step-th bit from start on, below the limit.
	    /// </summary>
	    private void SieveSingle(int limit, int start, int step)
	    {
		while (start < limit) {
		    Set(start);
		    start += step;
		}
	    }

	    /// <summary>
	    /// Tests the candidates that survived the sieve and returns the
	    /// first one that is a probable prime, or null.
	    /// </summary>
	    internal KeyInteger FindProbablePrime(KeyInteger initValue, int certainty, Random random)
	    {
		int offset = 1;
		for (int i = 0; i < bits.Length; i++) {
		    // Inverted so that set bits mark the survivors, which are read from the lowest bit up.
		    long nextLong = ~bits[i];
		    for (int j = 0; j < 64; j++) {
			if ((nextLong & 1L) == 1L) {
			    // Offset tracks the odd number for the current bit: bit k of long i stands for
			    // initValue + 2*(64*i + k) + 1, so initValue is expected to match the base the
			    // sieve was built from.
			    KeyInteger candidate = initValue.Add(KeyInteger.ValueOf((long)offset));
			    if (candidate.IsProbablePrime(certainty, random)) {
				return candidate;
			    }
			}
			// Logical shift so the sign bit does not smear ones into the survivors.
			nextLong = ByteFiller.UnsignedShiftRight(nextLong, 1);
			offset += 2;
		    }
		}

		// Every bit in the array is visited, including those past the search length in the last
		// long.
		return null;
	    }

	    /// <summary>
	    /// Built once when the type is first used; instance sieves rely on it holding the odd
	    /// primes below 9600.
	    /// </summary>
	    private static PrimeSieve smallSieve = new PrimeSieve();
	}
}
