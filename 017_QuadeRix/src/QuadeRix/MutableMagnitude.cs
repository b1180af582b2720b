using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// Mutable non-negative magnitude of the big-integer arithmetic; Multiplier adds a sign to it.
	/// </summary>
	internal class MutableMagnitude
	{
		internal Numeric Magnitude;

		/// <summary>Zero when the magnitude is zero, else not zero.</summary>
		internal int Sign
		{
			get { return Magnitude.IsZero ? 0 : 1; }
		}

		internal MutableMagnitude()
		{
			Magnitude = Numeric.Zero;
		}

		internal MutableMagnitude(int value)
		{
			Magnitude = Numeric.Abs(new Numeric(value));
		}

		internal MutableMagnitude(MutableMagnitude value)
		{
			Magnitude = value.Magnitude;
		}

		/// <summary>Adds the magnitude of f.</summary>
		internal void Add(MutableMagnitude f)
		{
			Magnitude += f.Magnitude;
		}

		/// <summary>
		/// Keeps the distance to f's magnitude and returns the sign of this less f (1, 0 or -1).
		/// </summary>
		internal int SubtractAndCompare(MutableMagnitude f)
		{
			int sign = Magnitude.CompareTo(f.Magnitude);
			Magnitude = Numeric.Abs(Magnitude - f.Magnitude);
			return sign;
		}
	}
}
