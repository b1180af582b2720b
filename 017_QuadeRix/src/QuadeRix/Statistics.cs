/*
 * Numeric helpers for tolerant comparison and rounding, powers of ten, greatest common divisor,
 * hyperbolic tangent, and variance and standard deviation. The spread measures all start from the
 * raw sum of SumOfSquaredDeviations and divide it by a factor built from the count.
 */
namespace QuadeRix
{
	internal sealed class Statistics
	{
		public static double[] PowersOfTen = new double[]
		{
			1.0,
			10.0,
			100.0,
			1000.0,
			10000.0,
			100000.0,
			1000000.0,
			1.0E+07,
			1.0E+08,
			1.0E+09,
			1E+10,
			1E+11,
			1E+12,
			1E+13,
			1E+14,
			1E+15
		};

		/// <summary>
		/// Equal values pass at once; otherwise the gap must be below |a| / 2^48, about 3.6e-15 for
		/// a = 1, and with a = 0 only exact equality passes.
		/// </summary>
		public static bool AlmostEqual(double a, double b)
		{
			return a == b || System.Math.Abs(a - b) < System.Math.Abs(a) / 281474976710656.0;
		}

		public static double Floor(double a)
		{
			double num = System.Math.Floor(a);
			bool flag = Statistics.AlmostEqual(a, num - 1.0);
			double result;
			if (flag)
			{
				result = num - 1.0;
			}
			else
			{
				result = num;
			}
			return result;
		}

		public static double Ceiling(double a)
		{
			double num = System.Math.Ceiling(a);
			bool flag = Statistics.AlmostEqual(a, num + 1.0);
			double result;
			if (flag)
			{
				result = num + 1.0;
			}
			else
			{
				result = num;
			}
			return result;
		}

		/// <summary>
		/// Exponents 0 to 15 come from the PowersOfTen table; negative or larger ones are computed
		/// by CryptoContext.ComputePower.
		/// </summary>
		public static double PowerOfTen(int a)
		{
			bool flag = a < 0 || a >= Statistics.PowersOfTen.Length;
			double result;
			if (flag)
			{
				result = CryptoContext.ComputePower(10.0, (double)a, 'O', 42);
			}
			else
			{
				result = Statistics.PowersOfTen[a];
			}
			return result;
		}

		/// <summary>
		/// Euclid's algorithm: Gcd(12, 18) steps through (18, 12), (12, 6), (6, 0) and returns 6; a
		/// zero first argument returns b.
		/// </summary>
		public static int Gcd(int a, int b)
		{
			bool flag = a == 0;
			int result;
			if (flag)
			{
				result = b;
			}
			else
			{
				while (b != 0)
				{
					int num = a;
					a = b;
					b = num % b;
				}
				result = a;
			}
			return result;
		}

		public static double Tanh(double a)
		{
			double num = CryptoContext.ComputePower(2.718281828459045, a, '˯', 650);
			double num2 = CryptoContext.ComputePower(2.718281828459045, -a, 'ī', 334);
			return (num - num2) / (num + num2);
		}

		public static double SampleStandardDeviation(double[] a)
		{
			double num = double.NaN;
			bool flag = a == null || a.Length <= 1;
			double result;
			if (flag)
			{
				result = num;
			}
			else
			{
				int num2 = a.Length;
				result = MelmeTro.Formatters.toabsolutepath.ComputeScale(MelmeTro.OftpportOps.AutomationService.PickLarger(0.0, Statistics.SumOfSquaredDeviations(a) / (double)(num2 * (num2 - 1)), 'θ', 911), 7, 120);
			}
			return result;
		}

		/// <summary>
		/// Like the sample measures, this gives NaN for fewer than two values.
		/// </summary>
		public static double PopulationStandardDeviation(double[] a)
		{
			double num = double.NaN;
			bool flag = a == null || a.Length <= 1;
			double result;
			if (flag)
			{
				result = num;
			}
			else
			{
				int num2 = a.Length;
				result = MelmeTro.Formatters.toabsolutepath.ComputeScale(MelmeTro.OftpportOps.AutomationService.PickLarger(0.0, Statistics.SumOfSquaredDeviations(a) / (double)(num2 * num2), '$', 19), 888, 775);
			}
			return result;
		}

		/// <summary>
		/// Returns n·Σx² − (Σx)², which is n² times the population variance, not the plain sum;
		/// null or empty input gives NaN. For [1, 2, 3]: 3·14 − 36 = 6.
		/// </summary>
		public static double SumOfSquaredDeviations(double[] a)
		{
			double num = double.NaN;
			bool flag = a != null && a.Length > 0;
			if (flag)
			{
				int num2 = a.Length;
				double num3 = 0.0;
				double num4 = 0.0;
				int i = 0;
				while (i < num2)
				{
					num3 += a[i];
					num4 += a[i] * a[i];
					i++;
				}
				num = (double)num2 * num4 - num3 * num3;
			}
			return num;
		}

		/// <summary>
		/// Divides that sum by n(n − 1): [1, 2, 3] gives 6 / 6 = 1; fewer than two values give NaN.
		/// </summary>
		public static double SampleVariance(double[] a)
		{
			double num = double.NaN;
			bool flag = a == null || a.Length <= 1;
			double result;
			if (flag)
			{
				result = num;
			}
			else
			{
				int num2 = a.Length;
				result = MelmeTro.OftpportOps.AutomationService.PickLarger(0.0, Statistics.SumOfSquaredDeviations(a) / (double)(num2 * (num2 - 1)), 'ł', 373);
			}
			return result;
		}

		/// <summary>
		/// Divides by n², so [1, 2, 3] gives 6 / 9 ≈ 0.667; a single value works, none gives NaN.
		/// </summary>
		public static double PopulationVariance(double[] a)
		{
			double num = double.NaN;
			bool flag = a == null || a.Length <= 0;
			double result;
			if (flag)
			{
				result = num;
			}
			else
			{
				int num2 = a.Length;
				result = MelmeTro.OftpportOps.AutomationService.PickLarger(0.0, Statistics.SumOfSquaredDeviations(a) / (double)(num2 * num2), '͑', 870);
			}
			return result;
		}
	}
}
