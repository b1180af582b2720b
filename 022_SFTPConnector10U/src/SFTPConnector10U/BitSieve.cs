/*
 * Narrows down which odd offsets from a large base value are worth testing. A shared small sieve
 * is built once by the private constructor, and bit i in it stands for the odd number 2i+1. Each
 * instance sieve takes every clear entry of that small sieve as an odd prime. It marks offsets at
 * steps of that prime, starting from a position worked out from the base through Tr. FindCandidate
 * walks the clear bits in order and returns the first base-plus-offset value that BigNumber.N
 * accepts.
 */
namespace SFTPConnector10U
{
	
	internal sealed class BitSieve
	{
		private int length;
		private HttpFileReceiver.LongBuffer bits = new HttpFileReceiver.LongBuffer();
		
		private BitSieve()
		{
			// 9600 bits need WordIndex(9599)+1 = 150 longs.
			length = 9600;
			bits.Values = new long[WordIndex(length - 1) + 1];
			// Bit 0 stands for 1, which is not prime.
			Set(0);
			int j = 1, k = 3;
			// With j=1 and k=3, the first pass marks indices 4, 7, 10 (the numbers 9, 15, 21). j
			// then moves to the next clear index, and k=2j+1 is the prime that index stands for.
			do 
			{
				MarkMultiples(length, j + k, k);
				j = NextClearBit(length, j + 1);
				k = 2 * j + 1;
			}
			while (j > 0 && k < length);
		}
		
		internal BitSieve(BigNumber baseValue, int size)
		{
			bits.Values = new long[WordIndex(size - 1) + 1];
			length = size;
			int seive_index = 0;
			int ii = smallSieve.NextClearBit(smallSieve.length, seive_index);
			int ij = ii * 2 + 1;
			Tr q = new Tr(), u = new Tr();
			for (; ; )
			{
				q.K(baseValue.hy);
				q.q(ij, u);
				seive_index = q.X[q.f];
				seive_index = ij - seive_index;
                // An even difference is made odd by adding ij, so (seive_index-1)/2 maps the value
                // back to a bit index.
                seive_index = seive_index % 2 == 0 ? seive_index + ij : seive_index;
				MarkMultiples(size, (seive_index - 1) / 2, ij);
				ii = smallSieve.NextClearBit(smallSieve.length, ii + 1);
				ij = ii * 2 + 1;
				// NextClearBit returns -1 once the small sieve has no clear bit left, and that
				// ends the loop.
				if (ii <= 0)
					break;
			}
		}
		
		private static int WordIndex(int num)
		{
			// Each long holds 64 bits, so for example bit 100 lives in word 1.
			return num >> 6;
		}
		
		private static long BitMask(int bit)
		{
			// Only the low six bits pick the position inside the word, which matches the shift in
			// WordIndex.
			return 1L << (int) ((uint) bit & 0x3F);
		}
		
		private bool IsSet(int i)
		{
			int j = WordIndex(i);
			return (bits.Values[j] & BitMask(i)) != 0;
		}
		
		private void Set(int i)
		{
			int j = WordIndex(i);
			bits.Values[j] |= BitMask(i);
		}
		
		private int NextClearBit(int limit, int start)
		{
			// A result of -1 means no clear bit was found, and both constructors stop on it.
			if (start >= limit)
				return -1;
			int i = start;
			do
			{
				if (!IsSet(i))
					return i;
				i++;
			}
			while (i < limit - 1);
			return -1;
		}
		
		private void MarkMultiples(int limit, int start, int step)
		{
			for (int i = start; i < limit; i += step)
				Set(i);
		}
		
		internal BigNumber FindCandidate(BigNumber baseValue, int certainty, System.Random random)
		{
			// pitch grows by 2 per bit, so bit k of word w tests base + 2*(64w+k)+1; for example,
			// word 1 bit 0 tests base+129. The method returns null when no clear bit passes.
			int pitch = 1;
			for (int found_flags = 0; found_flags < bits.Values.Length; ++found_flags)
			{
				long mask = ~bits.Values[found_flags];
				for (int found_offset = 0; found_offset < 64; ++found_offset)
				{
					if ((mask & 1L) == 1L)
					{
						BigNumber c = baseValue.T(BigNumber.y((long) pitch));
						if (c.N(certainty, random))
							return c;
					}
					mask >>= 1;
					pitch += 2;
				}
			}
			return null;
		}
		
		private static BitSieve smallSieve = new BitSieve();
	}
}
