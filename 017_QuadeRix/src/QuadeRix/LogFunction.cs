/*
 * Implements LOG with an optional base that defaults to 10. It returns Value for unconvertible
 * input, Number for a non-positive number or base, and DivZero for base 1, and otherwise passes
 * both values to WhoisClient.LogBase. It also declares a nested struct pairing an object with an
 * IFileErrorSink, and a nested class of option fields.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class LogFunction : ScalarFunction
	{
		/// <summary>
		/// Returns true only for index 1, the base argument.
		/// </summary>
		public override bool IsArgumentRef(int index)
		{
			return (index == 1);
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime order the two fields as it chooses, so the struct has
		/// no fixed memory layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct Slot
		{
			internal object Value;
			internal IFileErrorSink Info;
		}

		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] number = new double[1];
			double[] logBase = new double[1];
			// Preset so that a single-argument call keeps base 10; the base is read only when args
			// has more than one element.
			logBase[0] = 10.0;

			if (!CellValueConverter.TryGetDouble(args[0], number, coerce))
			{
				result = ExcelError.Value;
			}
			else if (args.Length > 1 && !CellValueConverter.TryGetDouble(args[1], logBase, coerce))
			{
				result = ExcelError.Value;
			}
			else if (number[0] <= 0.0 || logBase[0] <= 0.0)
			{
				result = ExcelError.Number;
			}
			else if (logBase[0] == 1.0)
			{
				result = ExcelError.DivZero;
			}
			else
			{
				// LogBase receives the number and base along with two fixed extra arguments.
				result = CellValueConverter.ToCellValue(WhoisClient.LogBase(number[0], logBase[0], 'Ǆ', 'Ƌ'));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 2;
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
			result = "LOG";
			return result as String;
		}

		internal sealed class Options
		{
			internal string Title;

			internal string Format;

			internal bool IsQuoted;

			internal bool IsSigned;

			internal bool IsWhole;

			internal bool IsEnabled;
		}
	}
}
