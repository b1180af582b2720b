/*
 * Implements the single-argument ATAN function, which returns the arctangent in radians, or the
 * Value error when the argument cannot be read as a number. The class also carries two generic
 * helpers: one reads a stream's position and one appends an HTTP response header.
 */
using System;

namespace QuadeRix
{
	internal sealed class AtanFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (CellValueConverter.TryGetDouble(args[0], value, coerce) == false)
			{
				result = ExcelError.Value;
			}
			else
			{
				// Math.Atan maps any finite input into (-π/2, π/2); for example, 1 gives π/4 ≈
				// 0.785.
				result = CellValueConverter.ToCellValue(Math.Atan(value[0]));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result;
			result = "ATAN";
			return result as String;
		}

		internal static long StreamPosition<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
		{
			return stream.Position;
		}

		/// <summary>
		/// The `as` cast turns a response that is not an HttpResponse into null, so the
		/// AppendHeader call then throws NullReferenceException.
		/// </summary>
		internal static void W<T0, T1, T2>(T1 response, T0 name, T2 value, int key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			(response as System.Web.HttpResponse).AppendHeader(name as string, value as string);
		}
	}
}
