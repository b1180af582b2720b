/*
 * ISODD follows the same path as ISEVEN. The argument is converted to a double, a failed
 * conversion returns ExcelError.Value, and otherwise the result is whether the processed magnitude
 * leaves a nonzero remainder by 2.
 */
using System;

namespace QuadeRix
{
	/*
	Description: Returns TRUE if the number is odd.
	Syntax: ISODD(cell) 
	Arguments: 
	  cell  : The number to be tested. 
		
	*/
	sealed class IsOddFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.IConvertible blank = "ISODD";  
			return (object) blank as string;			
		}
		
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object val;
			double IComparableScan3;
			object evalResult;
			object val1 = new double[1];
			val = (double[])val1;

			bool IComparableScan = CellValueConverter.TryGetDouble(args[0], (double[])val, dateBasedInput);
			if (!IComparableScan)
			{
				return ExcelError.Value;
			}
			// Math.Abs runs before Statistics.Ceiling, so -3 and 3 feed the same value to the
			// remainder test and give the same result.
			IComparableScan3 = Statistics.Ceiling(Math.Abs(((double[])val)[0]));
			evalResult = IComparableScan3 % 2d != 0d;
			return evalResult ;
			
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
