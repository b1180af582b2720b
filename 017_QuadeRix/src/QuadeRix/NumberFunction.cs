/*
 * N turns one value into a number. An error object passes through unchanged, and numeric types are
 * converted by TryGetDouble. True and false become 1 and 0, and any other value becomes 0.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace QuadeRix
{
/*
	Description: Converts a value to a number
	Syntax: N(expr) 
	Arguments:  
		expr
*/

	sealed class NumberFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.Collections.Generic.IEnumerable<char> blank = "N";
			return (string) blank;			
		}		

		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object val;
			double IComparableScan3;
			object evalResult;
			bool IComparableScan = args[0] is ExcelError;
			if (!IComparableScan)
			{
				// Numeric types are tested before bool, so a boolean reaches the next branch only
				// after IsNumericType has rejected it; for example, TRUE gives 1.0 and FALSE gives
				// 0.0.
				bool IComparableScan1 = CellValueConverter.IsNumericType(args[0]);
				if (!IComparableScan1)
				{
					bool IComparableScan2 = args[0] is bool;
					if (IComparableScan2)
					{
						IComparableScan3 = (bool)args[0] ? 1d : 0d;
						evalResult= IComparableScan3;
						return evalResult;
					}
					else
					{
						evalResult= 0d;
						return evalResult;	
					}
				}
				else
				{
					object val1 = new double[1];
					val = (double[])val1;
					// IsNumericType has already accepted the argument here. The boolean returned
					// by TryGetDouble is not checked, and the result is read from slot 0 of the
					// array.
					CellValueConverter.TryGetDouble(args[0], (double[])val, dateBasedInput);
					evalResult= ((double[])val)[0];
					return evalResult;
				}
			}
			else
			{
				evalResult= args[0];
			}
			return evalResult;

		}
		public override int GetMinArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		public override int GetMaxArgs() 
		{
			int singleArg1 = 1;
			return singleArg1;	
		}
		#endregion

		/// <summary>
		/// Nested holder of five fields; Evaluate neither creates nor reads it.
		/// </summary>
		internal sealed class NumberConvertState
		{
			internal ElementList Source;
			internal ByteBuffer Target;
			internal CertificateRecord Scope;
			internal bool IsActive;
			internal TextBuffer2 Context;
		}
	}
}
