using System;
using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// Mutable unsigned magnitude: big-endian 32-bit words H[u .. u + i), as used by PrimeSieve and
	/// SignedBigInteger.
	/// </summary>
	internal class MutableBigInteger
	{
		/// <summary>Words of the value.</summary>
		internal int[] H;

		/// <summary>Index of the first word in use.</summary>
		internal int u;

		/// <summary>Number of words in use; zero for the value zero.</summary>
		internal int i;

		internal MutableBigInteger()
		{
			this.H = new int[1];
		}

		internal MutableBigInteger(int value)
		{
			this.H = new int[] { value };
			this.i = value == 0 ? 0 : 1;
		}

		internal MutableBigInteger(MutableBigInteger other)
		{
			this.H = new int[Math.Max(other.i, 1)];
			Array.Copy(other.H, other.u, this.H, 0, other.i);
			this.i = other.i;
		}

		internal Numeric ToNumeric()
		{
			return BigIntegerMath.FromWords(this.H, this.u, this.i);
		}

		private void Set(Numeric value)
		{
			int[] words = BigIntegerMath.ToWords(value);
			this.H = words.Length == 0 ? new int[1] : words;
			this.u = 0;
			this.i = words.Length;
		}

		/// <summary>Copies the given words in.</summary>
		internal void U(int[] words)
		{
			this.H = words.Length == 0 ? new int[1] : (int[])words.Clone();
			this.u = 0;
			this.i = words.Length;
		}

		/// <summary>Divides by one unsigned word: the quotient goes to quotient, the remainder stays here.</summary>
		internal void h(int divisor, MutableBigInteger quotient)
		{
			Numeric d = (uint)divisor;
			Numeric n = ToNumeric();
			quotient.Set(Numeric.Divide(n, d));
			Set(Numeric.Remainder(n, d));
		}

		/// <summary>Adds a magnitude.</summary>
		internal void I(MutableBigInteger other)
		{
			Set(ToNumeric() + other.ToNumeric());
		}

		/// <summary>Leaves |this - other| here and returns the sign of this - other.</summary>
		internal int f(MutableBigInteger other)
		{
			Numeric difference = ToNumeric() - other.ToNumeric();
			Set(Numeric.Abs(difference));
			return difference.Sign;
		}
	}
}
