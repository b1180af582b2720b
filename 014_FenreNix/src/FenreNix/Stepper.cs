using System;
using System.Numerics;

namespace FenreNix
{
	/// <summary>
	/// A changeable unsigned big integer: its magnitude is the u words of aqy from index T on,
	/// most significant first. ProductValue adds a sign to it; BitSieve takes the remainders of a
	/// candidate prime by each small prime from it.
	/// </summary>
	internal class Stepper
	{
		internal int[] aqy;

		internal int u;

		internal int T;

		internal Stepper()
		{
			aqy = new int[1];
			u = 0;
		}

		internal Stepper(int b)
		{
			aqy = new int[] { b };
			u = 1;
		}

		internal Stepper(Stepper b)
		{
			u = b.u;
			aqy = new int[Math.Max(1, u)];
			Array.Copy(b.aqy, b.T, aqy, 0, u);
		}

		/// <summary>
		/// Takes a copy of the words of a magnitude.
		/// </summary>
		internal void C(int[] b)
		{
			u = b.Length;
			aqy = new int[Math.Max(1, u)];
			Array.Copy(b, aqy, u);
			T = 0;
		}

		internal BigInteger Magnitude
		{
			get
			{
				BigInteger result = BigInteger.Zero;
				for (int index = 0; index < u; index++)
				{
					result = (result << 32) | (uint)aqy[T + index];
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
				aqy = new int[Math.Max(1, count)];
				BigInteger word = value;
				for (int index = count - 1; index >= 0; index--)
				{
					aqy[index] = (int)(uint)(word & uint.MaxValue);
					word >>= 32;
				}
				u = count;
				T = 0;
			}
		}

		/// <summary>
		/// Adds b.
		/// </summary>
		internal void A(Stepper b)
		{
			Magnitude = Magnitude + b.Magnitude;
		}

		/// <summary>
		/// Keeps the distance to b and gives its sign: 1 when this was larger, -1 when smaller, 0 when equal.
		/// </summary>
		internal int N(Stepper b)
		{
			BigInteger difference = Magnitude - b.Magnitude;
			Magnitude = BigInteger.Abs(difference);
			return difference.Sign;
		}

		/// <summary>
		/// Divides by the unsigned word b: the quotient goes to c, the remainder stays here.
		/// </summary>
		internal void f(int b, Stepper c)
		{
			BigInteger remainder;
			c.Magnitude = BigInteger.DivRem(Magnitude, (uint)b, out remainder);
			Magnitude = remainder;
		}
	}
}
