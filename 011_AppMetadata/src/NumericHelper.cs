/*
 * Floating-point helpers for spreadsheet arithmetic: a relative tolerance test, rounding that
 * forgives tiny representation errors, powers of ten, integer GCD, tanh, and variance and standard
 * deviation from one-pass sums.
 */
using System;

namespace App.Metadata
{
	internal sealed class NumericHelper
	{
		public static double[] PowersOfTenTable = new double[] { 1d, 10d, 100d, 1000d, 10000d, 100000d, 1000000d, 1E+07d, 1E+08d, 1E+09d, 1E+10d, 1E+11d, 1E+12d, 1E+13d, 1E+14d, 1E+15d };

		/// <summary>
		/// Relative tolerance of |first| / 2^48 (2.81474976710656E+14); with first equal to 0 only
		/// an exact match counts.
		/// </summary>
		public static bool AreApproxEqual(double first, double second)
		{
			bool flag;
			if ((first == second))
			{
				return true;
			}
			else {
				flag = (System.Math.Abs((first - second)) < (System.Math.Abs(first) / 2.81474976710656E+14));
			}
			return flag;
		}

		/// <summary>
		/// Ceiling that steps back when value is within tolerance of the integer below; e.g.
		/// 3.0000000000000004 gives 3, not 4.
		/// </summary>
		public static double RoundUpSafe(double value)
		{
			double num = System.Math.Ceiling(value);
			double num2;
			if (AreApproxEqual(value, (num - 1d)))
			{
				num2 = (num - 1d);
			}
			else {
				num2 = num;
			}
			return num2;
		}

		/// <summary>
		/// Floor that steps up when value is within tolerance of the integer above; e.g.
		/// 2.9999999999999996 gives 3.
		/// </summary>
		public static double FloorSafe(double value)
		{
			double num = System.Math.Floor(value);
			double num2;
			if (AreApproxEqual(value, (num + 1d)))
			{
				num2 = (num + 1d);
			}
			else {
				num2 = num;
			}
			return num2;
		}

		/// <summary>
		/// Exponents 0 to 15 come from PowersOfTenTable; others, including negatives, use Math.Pow.
		/// </summary>
		public static double PowerOfTen(int exponent)
		{
			double num;
			if (((exponent >= 0) && (exponent < PowersOfTenTable.Length)))
			{
				num = PowersOfTenTable[exponent];
			}
			else {
				num = System.Math.Pow(10d, (double)exponent);
			}
			return num;
		}

		/// <summary>
		/// Euclid's algorithm; e.g. (12, 18) passes through (18, 12) and (12, 6) to return 6. A
		/// zero first argument returns second unchanged.
		/// </summary>
		public static int GreatestCommonDivisor(int first, int second)
		{
			int num3;
			if ((first == 0))
			{
				return second;
			}
			while ((second != 0))
			{
				int num = second;
				second = (first % second);
				first = num;
			}
			num3 = first;
			return num3;
		}

		public static double Tanh(double value)
		{
			double num = System.Math.Pow(2.718281828459045d, value);
			double num2 = System.Math.Pow(2.718281828459045d, -value);
			double num3 = ((num - num2) / (num + num2));
			return num3;
		}

		public static double SampleStdDev(double[] values)
		{
			double num = double.NaN;
			if (((values != null) && (values.Length > 1)))
			{
				int length = values.Length;
				num = System.Math.Sqrt(System.Math.Max(0d, (ScaledVarianceSum(values) / (double)(length * (length - 1)))));
			}
			double num2 = num;
			return num2;
		}

		public static double PopulationStdDev(double[] values)
		{
			double num = double.NaN;
			if (((values != null) && (values.Length > 1)))
			{
				int length = values.Length;
				num = System.Math.Sqrt(System.Math.Max(0d, (ScaledVarianceSum(values) / (double)(length * length))));
			}
			double num2 = num;
			return num2;
		}

		/// <summary>
		/// Returns n·Σx² − (Σx)², which is n² times the population variance and n(n−1) times the
		/// sample variance; e.g. {1, 2, 3} gives 3·14 − 36 = 6, so sample variance 6/6 = 1 and
		/// population variance 6/9. Null or empty input gives NaN.
		/// </summary>
		public static double ScaledVarianceSum(double[] values)
		{
			double num = double.NaN;
			if (((values != null) && (values.Length > 0)))
			{
				int length = values.Length;
				double num3 = 0d;
				double num4 = 0d;
				for (int i = 0; i < length; i++)
				{
					num3 += values[i];
					num4 += (values[i] * values[i]);
				}
				num = (double)length * num4 - num3 * num3;
			}
			double num6 = num;
			return num6;
		}

		/// <summary>
		/// Negative results from rounding are clamped to 0; fewer than two values give NaN.
		/// </summary>
		public static double SampleVariance(double[] values)
		{
			double num = double.NaN;
			if (((values != null) && (values.Length > 1)))
			{
				int length = values.Length;
				num = System.Math.Max(0d, (ScaledVarianceSum(values) / (double)(length * (length - 1))));
			}
			double num2 = num;
			return num2;
		}

		public static double PopulationVariance(double[] values)
		{
			double num = double.NaN;
			if (((values != null) && (values.Length > 0)))
			{
				int length = values.Length;
				num = System.Math.Max(0d, (ScaledVarianceSum(values) / (double)(length * length)));
			}
			double num2 = num;
			return num2;
		}
	}
}
