using System.Globalization;

namespace QuadeRix
{
	/*
Description: Converts a number to text using currency format
Syntax: DOLLAR( number, [decimals ])
Arguments:
	  number: Required. The number youwant to round and convert to text.
	  decimals: A numerical value that specifies the decimal places to round to. If omitted DOLLAR uses 2
	*/	

	sealed class DollarFunction : ScalarFunction 
	{	
		#region ScalarFunction
		public override bool IsArgumentRef(int numberOfArgs)
		{
			bool b = numberOfArgs > 0;
			return b;
		}

		/// <summary>
		/// Rounds through ROUND first, then formats with the current culture's currency pattern.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			int decimalPlaces = 2;
			double returnValue;
			object[] formattedArguments;
			object formattedString;
			object evalResult;
			
			if (args.Length > 1)
			{
				//args[1] - decimal places
				object decimalPlacesArg = new int[1];
				if (!CellValueConverter.TryGetInt(args[1], (int[])decimalPlacesArg, dateBasedInput))
				{
					evalResult = ExcelError.Value;
					return evalResult;
				}
				
				decimalPlaces = ((int[])decimalPlacesArg)[0];
			}

			// More than 99 decimals returns #VALUE!; negative values still pass here and round to
			// tens, hundreds and so on.
			if (decimalPlaces > 99)
			{
				evalResult= ExcelError.Value;
				return evalResult;
			}
			formattedArguments = new object[]{args[0], decimalPlaces};
			
			formattedString = FunctionRegistry.RoundFunction.Evaluate(formattedArguments, dateBasedInput);
			
			if (formattedString is ExcelError)
			{
				evalResult = formattedString;
				return evalResult;
			}
			
			returnValue = (double)formattedString;
			
			// The culture's NumberFormatInfo is cloned because the shared instance is read-only
			// and must not be changed; only the copy gets the new digit count.
			System.Globalization.NumberFormatInfo nfi =(System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
			// Negative decimals show no fraction digits, e.g. 1234.5 with -2 prints as the
			// currency form of 1200.
			nfi.CurrencyDecimalDigits = decimalPlaces < 0 ? 0 : decimalPlaces;
			string result = returnValue.ToString("C", nfi);

			return result;
		}
		public override int GetMinArgs() 
		{
			 return 2;
		}
		public override int GetMaxArgs() 
		{
			 return 1;
		}
		public override string GetName() 
		{
			return "DOLLAR";
		}
		#endregion
	}
}
