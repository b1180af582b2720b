using System;
using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// Mutable unsigned magnitude: big-endian 32-bit words Words[Offset .. Offset + WordCount), as used by PrimeSieve and
	/// SignedBigInteger.
	/// </summary>
	internal class MutableBigInteger
	{
		/// <summary>Words of the value.</summary>
		internal int[] Words;

		/// <summary>Index of the first word in use.</summary>
		internal int Offset;

		/// <summary>Number of words in use; zero for the value zero.</summary>
		internal int WordCount;

		internal MutableBigInteger()
		{
			this.Words = new int[1];
		}

		internal MutableBigInteger(int value)
		{
			this.Words = new int[] { value };
			this.WordCount = value == 0 ? 0 : 1;
		}

		internal MutableBigInteger(MutableBigInteger other)
		{
			this.Words = new int[Math.Max(other.WordCount, 1)];
			Array.Copy(other.Words, other.Offset, this.Words, 0, other.WordCount);
			this.WordCount = other.WordCount;
		}

		internal Numeric ToNumeric()
		{
			return BigIntegerMath.FromWords(this.Words, this.Offset, this.WordCount);
		}

		private void Set(Numeric value)
		{
			int[] words = BigIntegerMath.ToWords(value);
			this.Words = words.Length == 0 ? new int[1] : words;
			this.Offset = 0;
			this.WordCount = words.Length;
		}

		/// <summary>Copies the given words in.</summary>
		internal void SetWords(int[] words)
		{
			this.Words = words.Length == 0 ? new int[1] : (int[])words.Clone();
			this.Offset = 0;
			this.WordCount = words.Length;
		}

		/// <summary>Divides by one unsigned word: the quotient goes to quotient, the remainder stays here.</summary>
		internal void DivideByWord(int divisor, MutableBigInteger quotient)
		{
			Numeric d = (uint)divisor;
			Numeric n = ToNumeric();
			quotient.Set(Numeric.Divide(n, d));
			Set(Numeric.Remainder(n, d));
		}

		/// <summary>Adds a magnitude.</summary>
		internal void AddUnsigned(MutableBigInteger other)
		{
			Set(ToNumeric() + other.ToNumeric());
		}

		/// <summary>Leaves |this - other| here and returns the sign of this - other.</summary>
		internal int SubtractUnsigned(MutableBigInteger other)
		{
			Numeric difference = ToNumeric() - other.ToNumeric();
			Set(Numeric.Abs(difference));
			return difference.Sign;
		}
	}
}
