/*
 * Finds probable primes with a bit sieve and holds a minimal IAsyncResult. A static small sieve
 * marks the odd composites below 2*9600; each search sieve walks that sieve's clear bits as odd
 * small primes p and marks every odd offset from a base value that p divides. FindCandidate then
 * runs IsProbablePrime only on the offsets that stay clear. AsyncResultBase just stores a state
 * object and two completion flags that its constructors set.
 */
using System;
using System.Threading;

namespace FenreNix
{
	internal sealed class BitSieve
	{
		/// <summary>
		/// Length is the count of usable bits and Values is the packed 64-bit words; both
		/// constructors set both before any marking.
		/// </summary>
		private ArchiveStream.BufferHolder bits = new ArchiveStream.BufferHolder();

		/// <summary>
		/// Bit i stands for the odd number 2i+1, and a set bit means composite.
		/// </summary>
		private BitSieve()
		{
			int step;
			int stride;
			bool more;
			int length = 9600;
			this.bits.Length = length;
			Array value = Array.CreateInstance(typeof(long), BitSieve.WordIndex(this.bits.Length - 1) + 1);
			this.bits.Values = (long[])value;
			// Bit 0 stands for 1, which is not prime.
			this.Set(0);
			step = 1;
			stride = 3;
			do
			{
				// For prime 2*step+1, marking starts at its square: step 1 (value 3) marks indices
				// 4, 7, 10, the values 9, 15, 21.
				this.MarkMultiples(this.bits.Length, step + stride, stride);
				step = this.NextClear(this.bits.Length, step + 1);
				stride = 2 * step + 1;
				more = (step > 0 && stride < this.bits.Length);
			}
			while (more);
		}

		internal BitSieve(BigIntegerWrapper baseValue, int searchLength)
		{
			int start;
			int step;
			int stride;
			object work;
			object scratch;
			bool flag;
			// Bit i stands for baseValue+2i+1, the same offset FindCandidate adds.
			Array value = Array.CreateInstance(typeof(long), BitSieve.WordIndex(searchLength - 1) + 1);
			this.bits.Values = (long[])value;
			int length = searchLength;
			this.bits.Length = length;
			start = 0;
			step = BitSieve.SmallSieve.NextClear(BitSieve.SmallSieve.bits.Length, start);
			stride = step * 2 + 1;
			work = new Stepper();
			scratch = new Stepper();
			do
			{
				((Stepper)work).SetWords(baseValue.Words);
				((Stepper)work).DivideByWord(stride, (Stepper)scratch);
				// After dividing by stride, this word is used as baseValue mod stride.
				start = (int)((Stepper)work).Words[((Stepper)work).Offset];
				start = stride - start;
				flag = ((start & 1) != 0);
				if (!flag)
				{
					// An even distance is made odd so the offset fits the odd-only layout: with
					// remainder 3 and stride 7, start goes from 4 to 11, and base+11 is divisible
					// by 7.
					start += stride;
				}
				// Offset 11 maps to bit (11-1)/2 = 5.
				this.MarkMultiples(searchLength, (start - 1) / 2, stride);
				step = BitSieve.SmallSieve.NextClear(BitSieve.SmallSieve.bits.Length, step + 1);
				stride = step * 2 + 1;
				flag = (step > 0);
			}
			while (flag);
		}

		private static int WordIndex(int bitIndex)
		{
			// The unsigned shift divides by 64.
			int result = (int)((uint)bitIndex >> 6);
			return result;
		}

		private static long BitMask(int bitIndex)
		{
			// C# masks a long shift count to its low 6 bits, so this gives the bit's place inside
			// its word.
			long result = 1L << bitIndex;
			return result;
		}

		private bool IsSet(int bitIndex)
		{
			int num = BitSieve.WordIndex(bitIndex);
			bool result = (this.bits.Values[num] & BitSieve.BitMask(bitIndex)) != 0L;
			return result;
		}

		private void Set(int bitIndex)
		{
			int num = BitSieve.WordIndex(bitIndex);
			this.bits.Values[num] |= BitSieve.BitMask(bitIndex);
		}

		/// <summary>
		/// Returns -1 when start is at or past limit or no clear bit is found.
		/// </summary>
		private int NextClear(int limit, int start)
		{
			bool flag = start >= limit;
			if (flag)
			{
				return -1;
			}
			int num = start;
			do
			{
				flag = !this.IsSet(num);
				if (flag)
				{
					return num;
				}
				num++;
				flag = (num < limit - 1);
			}
			while (flag);
			return -1;
		}

		private void MarkMultiples(int limit, int start, int stride)
		{
			bool flag = start < limit;
			while (flag)
			{
				this.Set(start);
				start += stride;
				flag = start < limit;
			}
		}

		internal BigIntegerWrapper FindCandidate(BigIntegerWrapper initial, int certainty, System.Random random)
		{
			int offset = 1;
			// Words are read from low bit to high; offset grows by 2 per bit, matching bit i =
			// offset 2i+1.
			for (int i = 0; i < this.bits.Values.Length; i++)
			{
				long word = ~this.bits.Values[i];
				for (int j = 0; j < 64; j++)
				{
					bool flag = (word & 1L) == 1L;
					if (flag)
					{
						object obj = initial.Add(BigIntegerWrapper.ValueOf((long)offset));
						flag = !((BigIntegerWrapper)obj).IsProbablePrime(certainty, random);
						if (!flag)
						{
							return (BigIntegerWrapper)obj;
						}
					}
					word = ((long)((ulong)word >> 1));
					offset += 2;
				}
			}
			// Null means no offset in the sieve passed the test.
			return null;
		}

		/// <summary>
		/// Built once at type initialization; the search constructor reads its clear bits as
		/// primes.
		/// </summary>
		private static BitSieve SmallSieve = new BitSieve();
	}
	internal sealed class AsyncResultBase : IAsyncResult
	{
		internal object Payload = null;

		internal bool SyncCompleted = false;

		internal bool Done = false;

		internal AsyncResultBase(object state)
		{
			this.Payload = state;
		}

		internal AsyncResultBase(object state, bool completedSynchronously) : this(state)
		{
			this.SyncCompleted = completedSynchronously;
		}

		internal AsyncResultBase(object state, bool completedSynchronously, bool completed) : this(state, completedSynchronously)
		{
			this.Done = completed;
		}

		public object AsyncState
		{
			get
			{
				object payload = this.Payload;
				return payload;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				bool result = this.SyncCompleted;
				return result;
			}
		}

		public bool IsCompleted
		{
			get
			{
				bool result = this.Done;
				return result;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// No wait handle is ever made, so this always returns null.
				object o = default( object );
				return o as WaitHandle;
			}
		}

		/// <summary>
		/// Both arguments are cast to string, so any other type throws InvalidCastException; the
		/// test uses StartsWith with the current culture.
		/// </summary>
		internal static bool MatchPrefix<T0, T1>(T0 text, T1 prefix, char key1, int key2) where T0 : class where T1 : class {
			return ((string) (object) text).StartsWith((string) (object) prefix);
		}
	}
}
