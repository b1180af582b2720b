using System;

namespace AS2Connector34y {
    /// <summary>
    /// Bit set over odd numbers where bit n stands for 2n+1; set bits are composites, clear bits
    /// are primes or surviving candidates.
    /// </summary>
    internal sealed class PrimeSieve {
        /// <summary>
        /// Shared table of small odd primes below 2*9600, built once and read by every candidate
        /// sieve.
        /// </summary>
        static PrimeSieve smallPrimes = new PrimeSieve();
        long[] bits = null;
        int bitCount = 0;

        private PrimeSieve() {
            // Sieve of Eratosthenes over the odd numbers: bit n stands for 2n+1.
            bitCount = 9600;

            // Word count for the bit set, 64 bits per word; 9600 bits need 150 words.
            bits = new long[GetWordIndex(bitCount-1)+1];

            // Bit 0 stands for 1, which is not a prime.
            SetBit(0);
            
            // Use odd numbers, starting at 3. Mark all non-primes.
            int seedIndex = 1, seed = 3;
            // Each seed's multiples are marked from seedIndex + seed, the index of 3*seed, since
            // seed itself must stay clear. For seed 3 that is index 4, the number 9.
            do {
                // Use the odd number as a seed
                // and mark all multiples of that number.
                MarkMultiples(bitCount, seedIndex + seed, seed);

                // Now, select the next odd number that
                // wasn't marked as the next seed.
                seedIndex = NextClearBit(bitCount, seedIndex + 1);
                // Index back to number: index 4 gives 9, index 5 gives 11.
                seed = 2 * seedIndex + 1;
            } while( seedIndex > 0 && seed < bitCount );
        }

        /// <summary>
        /// Sieve over the length odd offsets above start: bit n stands for start + 2n + 1, matching
        /// the offsets used by FindProbablePrime.
        /// </summary>
        internal PrimeSieve(BigNumber start, int length) {
            bits = new long[GetWordIndex(length-1)+1];
            bitCount = length;
            // Mark every candidate start + 2n + 1 that a small prime divides.
            int offset = 0;
            // Walks every clear bit of the small-prime table, so each small prime is taken in
            // turn, starting with 3.
            int primeIndex = smallPrimes.NextClearBit(smallPrimes.bitCount, offset);
            int prime = primeIndex * 2 + 1;
            BitWorkspace work = new BitWorkspace();
            BitWorkspace scratch = new BitWorkspace();
            do
            {
                work.K(start.im);
                work.n(prime, scratch);
                // The last word of the workspace is read as the remainder of start by the prime.
                offset = work.jm[(int)work.jp];
                // Distance from start up to the next multiple of the prime.
                offset = prime - offset;
                // Bits only cover odd distances, so an even distance moves on by one more prime.
                // For start 10 and prime 3, distance 2 becomes 5, the number 15.
                if(offset % 2 == 0) {
                    offset += prime;
                }
                // An odd distance d maps to bit (d-1)/2; stepping by prime bits steps the number
                // by 2*prime, skipping the even multiples.
                MarkMultiples(length, (offset-1)/2, prime);
                // NextClearBit returns -1 once the table is used up, which ends the loop.
                primeIndex = smallPrimes.NextClearBit(smallPrimes.bitCount, primeIndex + 1);
                prime = primeIndex * 2 + 1;
            }
            while(primeIndex > 0);
        }

        static private int GetWordIndex(int index){
            // Index divided by 64 gives the word; 130 lands in word 2.
            int word = BitMath.M(index, 6);
            return word;
        }
        static private long GetBitMask(int index){
            // Only the low six bits pick the bit in the word; 130 gives bit 2.
            long mask = 1L << (index & 0x3f);
            return mask;
        }

        // Returns whether a given bit is set in the bit set.
        bool IsBitSet(int index) {
            int word = GetWordIndex(index);
            bool isSet = (bits[word] & GetBitMask(index)) != 0;
            return isSet;
        }

        // Sets a given bit in the bit set.
        void SetBit(int index){
            int word = GetWordIndex(index);
            bits[word] |= GetBitMask(index);
        }

        // Returns the next clear bit from the starting point, or -1.
        int NextClearBit(int size, int start) {
            // A start at or past size yields -1 at once, so callers can pass index + 1 freely.
            bool isPast = start >= size;
            if (isPast) {
                return -1;
            }
            do {
                bool isSet = IsBitSet(start);
                if (!isSet) {
                    return start;
                }
                ++start;
            }
            while (start < size - 1);

            return -1;
        }

        // Sets every bit from start up to the limit, stepping by step.
        void MarkMultiples(int limit, int start, int step){
            bool isInRange = start < limit;
            while (isInRange) {
                SetBit(start);
                start += step;
                isInRange = start < limit;
            }
        }

        #region FindProbablePrime
        // Tests the candidates left by the sieve and returns the first probable prime.
        internal BigNumber FindProbablePrime(BigNumber start, int certainty, Random random) {
            // Bit 0 stands for start + 1, so the offset begins at 1 and grows by 2 for each bit.
            int offset = 1;
            for (int word = 0; word < bits.Length; ++word) {
                // Clear bits are the candidates that survived the sieve.
                long candidates = ~bits[word];
                for (int bit = 0; bit < 64; ++bit) {
                    bool isCandidate = (candidates & 1L) == 1L;
                    if (isCandidate) {
                        Object candidate = start.W(BigNumber.s(offset));
                        isCandidate = ((BigNumber)candidate).e(certainty, random);
                        if (isCandidate) {
                            return (BigNumber)candidate;
                        }
                    }
                    // Shifts the next bit down into position 0.
                    candidates = BitMath.c(candidates, 1);
                    offset += 2;
                }
            }
            // Nothing found.
            return null;
        }
        #endregion
    }
}
