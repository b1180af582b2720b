using System.Numerics;

namespace SmtpOpsu
{
	/// <summary>
	/// A non-negative integer changed in place: the magnitude ScaleFactor (the signed form) adds to
	/// and subtracts from; BigNum takes it with a sign.
	/// </summary>
	internal class PrimalityTester
	{
		internal BigInteger Value;

		internal PrimalityTester()
		{
		}

		internal PrimalityTester(int value)
		{
			Value = value;
		}

		/// <summary>Adds a to this.</summary>
		internal void v(PrimalityTester a)
		{
			Value += a.Value;
		}

		/// <summary>Sets this to the difference of this and a; returns the sign of this - a.</summary>
		internal int U(PrimalityTester a)
		{
			int sign = Value.CompareTo(a.Value);
			Value = BigInteger.Abs(Value - a.Value);
			return sign;
		}

		/// <summary>An ElGamal key: generator, public value and private value.</summary>
		internal sealed class KeyMaterial
		{
			internal BigNum Generator;
			internal BigNum PublicValue;
			internal BigNum PrivateValue;
		}
	}
}
