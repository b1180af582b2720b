using System;

/// <summary>
/// This class implements a sieve.
/// </summary>

namespace HttpOpsl
{
	internal sealed class PrimeSieve
	{
		/// <summary>
		/// Bit i stands for the odd number 2i+1; a set bit marks a composite (or 1).
		/// </summary>
		private int size;
		private CertificateCollection.LongBitArray data = new CertificateCollection.LongBitArray();

		/// <summary>
		/// Builds the shared table of small primes; 9600 bits cover the odd numbers below 19200.
		/// </summary>
		private PrimeSieve()
		{
			size = 9600;
			data.w = new long[NumberLongs(size - 1) + 1];
			// Bit 0 is the number 1, which is not prime.
			Set(0);
			int i = 1, step = 3;
			do
			{
				// From bit i, adding step to the index adds 2*step to the number, so this marks
				// odd multiples from 3*step upward. For i=1 (3), the first bit set is 4, the
				// number 9.
				Set(size, i + step, step);
				i = NextClearedBit(size, i + 1);
				step = 2 * i + 1;
			}
			while (i > 0 && step < size);
		}

		private static PrimeSieve _primes = new PrimeSieve();


		/// <summary>
		/// Builds a sieve of sz bits over odd offsets from mod. A set bit means mod plus that
		/// offset is divisible by one of the small primes in _primes.
		/// </summary>
		internal PrimeSieve(BigNumber mod, int sz)
		{
			data.w = new long[NumberLongs(sz - 1) + 1];
			this.size = sz;
			int i = 0;
			int index = _primes.NextClearedBit(_primes.size, i);
			int step = index * 2 + 1;
			bQ inverse = new bQ();
			bQ x = new bQ();
			do
			{
				inverse.u(mod.rw);
				inverse.c(step, x);
				i = inverse.sw[inverse.td];
				// Turns the residue into the smallest offset that makes mod plus offset divisible
				// by step. An even offset is moved to the next odd one by adding the odd step.
				i = step - i;
				if (i % 2 == 0)
				{
					i += step;
				}
				// Bit k stands for offset 2k+1, so the odd offset i maps to bit (i-1)/2.
				Set(sz, (i - 1) / 2, step);
				index = _primes.NextClearedBit(_primes.size, index + 1);
				step = index * 2 + 1;
			}
			while (index > 0);
		}

		/// <summary>
		/// Index of the long that holds the given bit.
		/// <param name="size">Bit position.</param>
		/// <returns>The index of the long holding that bit.</returns>
		/// </summary>		
		private static int NumberLongs(int size)
		{
			int nl = CryptoHelpers.N(size, 6);
			return nl;
		}

		/// <summary>
		/// Retuns a mask used to test the bit at the given position within its long.
		/// </summary>
		/// <param name="position">The bit position.</param>
		/// <returns>Returns a mask used to test the bit within its long.</returns>
		private static long BitMask(int position)
		{
			// Only the low six bits select a bit within the 64-bit long; position 70 gives bit 6.
			long bitMask = 1L << (position & 63);
			return bitMask;
		}

		/// <summary>
		/// Test whether the bit at pos is set or not.
		/// </summary>
		/// <param name="pos">The position will be tested.</param>
		/// <returns>True if the bit at pos is set, false otherwise.</returns>
		private bool Get(int pos)
		{
			int index = NumberLongs(pos);
			bool rv = (data.w[index] & BitMask(pos)) != 0;
			return rv;
		}

		/// <summary>
		/// Set the bit at position pos.
		/// </summary>
		/// <param name="pos">The position of the bit to be set.</param>
		private void Set(int pos)
		{
			int index = NumberLongs(pos);
			data.w[index] |= BitMask(pos);
		}

		/// <summary>
		/// Given the start position, returns the next bit that is not set.
		/// </summary>
		/// <param name="size">The size in bits.</param>
		/// <param name="pos">start position</param>
		/// <returns>The next bit that is not set.</returns>
		private int NextClearedBit(int size, int pos)
		{
			// Returns -1 when the start is past the table or no clear bit is found. The last bit,
			// size-1, is never returned.
			if (pos >= size)
			{
				return -1;
			}
			int i = pos;
			do
			{
				if (!this.Get(i))
				{
					return i;
				}
				++i;
			}
			while (i < size - 1);
			return -1;
		}

		/// <summary>
		/// Given the start and end position and step, set the related bit.
		/// </summary>
		/// <param name="size">The size in bits.</param>
		/// <param name="pos">The start position.</param>
		/// <param name="step">The Step size.</param>
		private void Set(int size, int pos, int step)
		{
			while (pos < size)
			{
				Set(pos);
				pos += step;
			}
		}

		/// <summary>
		/// Adds to the input the odd offsets that the sieve leaves clear and
		/// returns the first sum that passes the probable prime test.
		/// </summary>
		/// <param name="val">The start value.</param>
		/// <param name="n">The certainty passed to the primality test.</param>
		/// <param name="rn">Random number generator.</param>
		/// <returns>The first probable prime found, or null if none.</returns>
		internal BigNumber FindCandidate(BigNumber val, int n, Random rn)
		{
			int step = 1;
			for (int i = 0; i < data.w.Length; ++i) // for each long
			{
				// Inverting the word makes the clear (candidate) bits ones for the low-bit test.
				long testSet = ~data.w[i];
				for (int j = 0; j < 64; ++j) // for each bit
				{
					if ((testSet & 1L) == 1L)
					{
						BigNumber candidate = val.G(BigNumber.c(step));
						if (candidate.Y(n, rn))
						{
							return candidate;
						}
					}
					testSet = CryptoHelpers.X(testSet, 1);
					// Kept in step with the bit index so that the offset stays 2k+1.
					step += 2;
				}
			}
			return null;
		}
	}
}
