using System;
using System.Numerics;

namespace FenreNix
{
	/// <summary>
	/// A changeable unsigned big integer: its magnitude is the WordCount words of Words from index Offset on,
	/// most significant first. ProductValue adds a sign to it; BitSieve takes the remainders of a
	/// candidate prime by each small prime from it.
	/// </summary>
	internal class Stepper
	{
		internal int[] Words;

		internal int WordCount;

		internal int Offset;

		internal Stepper()
		{
			Words = new int[1];
			WordCount = 0;
		}

		internal Stepper(int word)
		{
			Words = new int[] { word };
			WordCount = 1;
		}

		internal Stepper(Stepper other)
		{
			WordCount = other.WordCount;
			Words = new int[Math.Max(1, WordCount)];
			Array.Copy(other.Words, other.Offset, Words, 0, WordCount);
		}

		/// <summary>
		/// Takes a copy of the words of a magnitude.
		/// </summary>
		internal void SetWords(int[] words)
		{
			WordCount = words.Length;
			Words = new int[Math.Max(1, WordCount)];
			Array.Copy(words, Words, WordCount);
			Offset = 0;
		}

		internal BigInteger Magnitude
		{
			get
			{
				BigInteger result = BigInteger.Zero;
				for (int index = 0; index < WordCount; index++)
				{
					result = (result << 32) | (uint)Words[Offset + index];
				}
				return result;
			}
			set
			{
				int count = 0;
				for (BigInteger rest = value; !rest.IsZero; rest >>= 32)
				{
					count++;
				}
				Words = new int[Math.Max(1, count)];
				BigInteger word = value;
				for (int index = count - 1; index >= 0; index--)
				{
					Words[index] = (int)(uint)(word & uint.MaxValue);
					word >>= 32;
				}
				WordCount = count;
				Offset = 0;
			}
		}

		/// <summary>
		/// Adds other.
		/// </summary>
		internal void Add(Stepper other)
		{
			Magnitude = Magnitude + other.Magnitude;
		}

		/// <summary>
		/// Keeps the distance to other and gives its sign: 1 when this was larger, -1 when smaller, 0 when equal.
		/// </summary>
		internal int SubtractToDistance(Stepper other)
		{
			BigInteger difference = Magnitude - other.Magnitude;
			Magnitude = BigInteger.Abs(difference);
			return difference.Sign;
		}

		/// <summary>
		/// Divides by the unsigned word divisor: the quotient goes to quotient, the remainder stays here.
		/// </summary>
		internal void DivideByWord(int divisor, Stepper quotient)
		{
			BigInteger remainder;
			quotient.Magnitude = BigInteger.DivRem(Magnitude, (uint)divisor, out remainder);
			Magnitude = remainder;
		}
	}
}
