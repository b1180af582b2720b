/*
 * ISEVEN as a one-argument scalar function. Evaluate converts the argument to a double and returns
 * a boolean, or returns the ExcelError.Value object when the conversion fails, instead of FALSE.
 */
using System;

namespace QuadeRix
{
	/*
Description: Returns TRUE if the number is even 
Syntax: ISEVEN(cell) 
Arguments: 
  cell  : The number to be tested. 

	*/

	sealed class IsEvenFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.Collections.Generic.IEnumerable<char> blank = "ISEVEN";  
			return (string) blank;
		}
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			System.Array val;
			double IComparableScan3;
			object evalResult;
			// TryGetDouble reports its result through a one-element array, so the slot is created
			// before the call and read back from index 0.
			System.Array val1 = new double[1];
			val = (double[])val1;

			bool IComparableScan = CellValueConverter.TryGetDouble(args[0], (double[])val, dateBasedInput);
			if (!IComparableScan)
			{
				return ExcelError.Value;
			}
			// The sign is dropped before Statistics.Ceiling, so -4 and 4 reach the remainder test
			// as the same value and get the same answer.
			IComparableScan3 = Statistics.Ceiling(Math.Abs(((double[])val)[0]));
			evalResult = IComparableScan3 % 2d == 0d;
			return evalResult;
		}
		public override int GetMinArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		public override int GetMaxArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		#endregion
	}
}
