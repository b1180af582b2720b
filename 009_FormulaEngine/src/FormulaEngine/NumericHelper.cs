/*
 * Numeric helpers shared by the math formatters: parsing strings into numbers, seeded random
 * values, decimal rounding and flooring, degree and radian conversion, and throwing cast errors.
 * The TryParse methods write into element 0 of a one-element array that the caller passes in, so
 * callers read that element only after a true result. Callers such as round2 run RoundToPlaces or
 * FloorToPlaces, which scale a value by a power of ten before calling RoundHalfAway or Math.Floor.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
	internal class NumericHelper
	{
		/// <summary>
		/// On success stores the parsed value in result[0] and returns true. On any parse exception
		/// it returns false and leaves result[0] as it was.
		/// </summary>
		public static bool TryParseDouble(string value, double[] result)
		{
			try
			{
				result[0] = Double.Parse(value);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool TryParseInt(string value, int[] result)
		{
			try
			{
				result[0] = Int32.Parse(value);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool TryParseFloat(string value, float[] result)
		{
			try
			{
				result[0] = Single.Parse(value);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Seeds from the current Unix time in milliseconds, so two calls in the same millisecond
		/// get the same seed and the same value.
		/// </summary>
		public static double NextRandom()
		{
			return RandomFromSeed(TimeUtility.CurrentUnixMillis());
		}

		/// <summary>
		/// Casts the seed to int, then builds a new Random for each call, so equal seeds always
		/// give the same value in [0, 1).
		/// </summary>
		public static double RandomFromSeed(long seed)
		{
			Random random = new Random((int)seed);
			return random.NextDouble();
		}

		/// <summary>
		/// A positive places value rounds after the decimal point. A negative one rounds to the
		/// left of it: places -2 on 1250 gives 1250/100 = 12.5, which rounds to 13, times 100 =
		/// 1300.
		/// </summary>
		public static double RoundToPlaces(int places, double value)
		{
			if (places == 0) return RoundHalfAway(value);

			if (places > 0)
			{
				double factor = Math.Pow(10d, places);
				return RoundHalfAway(value * factor) / factor;
			}

			double divisor = Math.Pow(10d, Math.Abs(places));
			return RoundHalfAway(value / divisor) * divisor;
		}

		/// <summary>
		/// Rounds halves away from zero on both sides: -2.5 becomes -1 * Floor(2.5 + 0.5) = -3, and
		/// 2.5 becomes 3.
		/// </summary>
		public static double RoundHalfAway(double value)
		{
			int sign = value < 0d ? -1 : 1;
			return sign * Math.Floor(Math.Abs(value) + 0.5);
		}

		public static double CeilingOf(double value)
		{
			return Math.Ceiling(value);
		}

		/// <summary>
		/// Scales by powers of ten the same way RoundToPlaces does, but uses Math.Floor. For
		/// example, places -1 on 57 gives Floor(5.7) = 5, times 10 = 50.
		/// </summary>
		public static double FloorToPlaces(int places, double value)
		{
			if (places == 0) return Math.Floor(value);

			if (places > 0)
			{
				double factor = Math.Pow(10d, places);
				return Math.Floor(value * factor) / factor;
			}

			double divisor = Math.Pow(10d, Math.Abs(places));
			return Math.Floor(value / divisor) * divisor;
		}

		public static double DegreesFromRadians(double radians)
		{
			// 180 divided by pi.
			return radians * 57.29577951308232;
		}

		public static double RadiansFromDegrees(double degrees)
		{
			// Pi divided by 180.
			return degrees * 0.017453292519943295;
		}

		/// <summary>
		/// The three Throw helpers always throw, so control never comes back to the caller after
		/// one of them.
		/// </summary>
		public static void ThrowCastToFloat(string source, string value)
		{
			throw new RSBException(source, "Unable to cast [" + value + "] to a float.");
		}

		public static void ThrowCastToInt(string source, string value)
		{
			throw new RSBException(source, "Unable to cast [" + value + "] to an integer.");
		}

		public static void ThrowCastToNumber(string source, string value)
		{
			throw new RSBException(source, "Unable to cast [" + value + "] to number.");
		}

		/// <summary>
		/// The cast drops the fractional part and rounds toward zero.
		/// </summary>
		public static long ToLong(double value)
		{
			return (long)value;
		}
	}
}
