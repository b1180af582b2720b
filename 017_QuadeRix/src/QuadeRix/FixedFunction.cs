using System.Globalization;
using System.Text;

namespace QuadeRix
{
	/*
Description: Rounds a number to the specified number of decimals, formats the number in decimal format using a period and commas, and returns the result as text.
Syntax: FIXED( number, [decimals ], [no_commas])
Arguments:
	  number: Required. The number youwant to round and convert to text.
	  decimals:A numerical value that specifies the decimal places to round to. If omitted then FIXED uses 2
	  no_commas: If "true", suppresses commas in the return text. If omitted then "false" is assumed.
	  Examples:
		  FIXED("123456.579",2) FIXED returns "123,456.58" (rounded to two decimals)
		  FIXED("-1234579",-2) FIXED returns "-1,234,600" (rounded to the hundreds place)
		  FIXED("1234.58",0) FIXED returns "1,235" (rounded to the ones place)
		  FIXED("1234.58",0,true ) FIXED returns "1235" (rounded to the ones place, the number is formatted without commas)
*/

	sealed class FixedFunction : ScalarFunction 
	{	
		#region ScalarFunction
		public override bool IsArgumentRef(int numberOfArgs)
		{
			bool b = numberOfArgs > 0;
			return b;
		}

		/// <summary>
		/// Rounds through ROUND before formatting, so the text shows the rounded value rather than
		/// relying on the format string alone to round.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			int decimalPlaces = 2;
			bool commas;
			double returnValue;
			object formattedString;
			System.Text.StringBuilder formatString;
			object returnObj;

			// Decimals default to 2; a non-integer-convertible second argument returns #VALUE!
			// before any rounding happens.
			if (args.Length > 1)
			{
				//args[1] - decimal places
				object decimalPlacesArg = new int[1];
				if (!CellValueConverter.TryGetInt(args[1], (int[])decimalPlacesArg, dateBasedInput))
				{
					returnObj = ExcelError.Value;
					return returnObj;
				}
				
				decimalPlaces = ((int[])decimalPlacesArg)[0];
			}
			commas = true;

			if (args.Length > 2)
			{
				//args[2] - nocommas flag
				object noCommaArg = new bool[1];
				if (!CellValueConverter.TryGetBool(args[2], (bool[])noCommaArg, dateBasedInput))
				{
					returnObj = ExcelError.Value;
					return returnObj;
				}
				// The third argument means "no commas", so true turns grouping off.
				commas = !((bool[])noCommaArg)[0];
			}

			// Negative decimals are passed to ROUND unchanged, so -2 rounds to hundreds, e.g.
			// -1234579 becomes -1234600.
			object[] roundArgs = new object[] {args[0], decimalPlaces};
			formattedString = FunctionRegistry.RoundFunction.Evaluate(roundArgs, dateBasedInput);
			
			if (formattedString is ExcelError)
			{
				returnObj = formattedString;
				return returnObj;
			}
			
			returnValue = (double)formattedString;

			#region Number Formatting
			formatString = new System.Text.StringBuilder();
			if(commas)
			{
				// "N" adds group separators and "F" omits them; both use the current culture's
				// symbols, so separators may differ from commas and periods.
				formatString.Append("N");
			}
			else
			{
				formatString.Append("F");
			}

			// A negative count cannot be a format precision, so it is clamped to zero digits after
			// rounding.
			if (decimalPlaces <= 0)
			{
				formatString.Append(0);
			}
			else
			{
				formatString.Append(decimalPlaces);
			}
			#endregion

			returnObj = returnValue.ToString(formatString.ToString(), System.Globalization.CultureInfo.CurrentCulture);
			return returnObj;
		}
		public override int GetMinArgs() 
		{
			 return 3;
		}
		public override int GetMaxArgs() 
		{
			 return 1;
		}
		public override string GetName() 
		{
			return "FIXED";
		}
		#endregion	
	}
}
