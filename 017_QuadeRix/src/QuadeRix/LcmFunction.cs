/*
 * Implements LCM over any number of arguments and flattens each DataGrid argument into its cells.
 * Each integer is folded into a running multiple that starts at 1. The first error value in an
 * argument or cell is returned at once, and a value that cannot be read as an integer ends the
 * call with Value. The private helper combines two integers as their product divided by
 * Statistics.Gcd. Two generic helpers copy a leading run of elements between arrays.
 */
namespace QuadeRix
{
	using System;

	internal sealed class LcmFunction : ScalarFunction
	{
		/// <summary>
		/// Returns true for every index above 0 and false for index 0.
		/// </summary>
		public override bool IsArgumentRef(int index)
		{
			bool result = index > 0;
			return result;
		}

		public override Object Evaluate(Object[] args, bool coerce)
		{
			int[] value = new int[1];
			// With no arguments the loop never runs and 1 is returned; the result is a plain int
			// that is not passed through the converter.
			int multiple = 1;

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is DataGrid)
				{
					Object[] cells = (Object[])((DataGrid)args[i]).ToArray(false);
					for (int j = 0; j < cells.Length; j++)
					{
						if (cells[j] is ExcelError)
						{
							return cells[j];
						}
						// As in GCD, one value that cannot be read as an integer ends the call
						// instead of being skipped.
						if (!CellValueConverter.TryGetInt(cells[j], value, coerce))
						{
							return ExcelError.Value;
						}
						multiple = LeastCommonMultiple(value[0], multiple);
					}
				}
				else
				{
					if (args[i] is ExcelError)
					{
						return args[i];
					}
					if (!CellValueConverter.TryGetInt(args[i], value, coerce))
					{
						return ExcelError.Value;
					}
					multiple = LeastCommonMultiple(value[0], multiple);
				}
			}
			return multiple;
		}

		public override int GetMinArgs()
		{
			int result = 255;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result = "LCM";
			return result as String;
		}

		/// <summary>
		/// Combines one new value with the running multiple; the Evaluate loop passes the new value
		/// first and the running multiple second.
		/// </summary>
		private int LeastCommonMultiple(int first, int second)
		{
			int result;
			// When both are zero, 0 is returned without calling Statistics.Gcd, so that division
			// is never attempted.
			if (first == 0 && second == 0)
			{
				result = 0;
			}
			else
			{
				// The product first * second is formed in int arithmetic before the division by
				// the Gcd result.
				result = first * second / Statistics.Gcd(first, second);
			}
			return result;
		}

		/// <summary>Copies the first length elements of one array into another.</summary>
		internal static void b<T0, T1>(T0 source, T1 target, int length, char key1, int key2) { Array.Copy((Array)(object)source, (Array)(object)target, length); }

		/// <summary>
		/// The body matches b: it casts both arguments to Array and copies the first length
		/// elements, so a non-array argument makes the cast throw InvalidCastException.
		/// </summary>
		internal static void Copy<T0, T1>(T0 source, T1 target, int length, char key1, int key2) { Array.Copy((Array)(object)source, (Array)(object)target, length); }
	}
}
