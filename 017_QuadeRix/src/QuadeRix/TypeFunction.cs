/*
 * TYPE classifies one value through a chain of tests in a fixed order: numeric type, string, bool,
 * ExcelError, then DataGrid. These return 1, 2, 4, 16 or 64 as a double, and a value that no test
 * accepts gives ExcelError.Value.
 */
using System;

namespace QuadeRix
{
	
/*
Description: Returns a numeric code for the data type of the value:
	1 for a number, 2 for text, 4 for a logical value, 16 for an error, 64 for a reference.
Syntax: TYPE(value)

*/
	sealed class TypeFunction : ScalarFunction 
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.IComparable<string> blank =  "TYPE";
			return (string)blank ;
		}

		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object val = args[0];
			object IComparableScan;
			
			// The first test that accepts the value decides the code, so the order of this chain
			// sets the result for any value more than one test would accept.
			bool IComparableScan1 = CellValueConverter.IsNumericType(val);
			if (!IComparableScan1)
			{
				bool IComparableScan2 = val is string;
				if (!IComparableScan2)
				{
					bool IComparableScan3 = val is bool;
					if (!IComparableScan3)
					{
						// An error argument is classified, not passed on: TYPE applied to the
						// #DIV/0! error returns 16, not the error itself.
						bool IComparableScan4 = val is ExcelError;
						if (!IComparableScan4)
						{
							// Any DataGrid counts as a reference (64), whether or not it has a
							// cursor. ISREF differs here, because it also needs GetCursor to
							// return non-null.
							bool IComparableScan5 = val is DataGrid;
							if (!IComparableScan5)
							{
								IComparableScan = ExcelError.Value;
							}
							else
							{
								IComparableScan = 64d;
							}
						}
						else
						{
							IComparableScan = 16d;
						}
					}
					else
					{
						IComparableScan = 4d;
					}
				}
				else
				{
					IComparableScan = 2d;
				}
			}
			else
			{
				IComparableScan = 1d;
			}
			return IComparableScan;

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
		/// Nested record of string settings plus a width and a case flag; Evaluate does not use it.
		/// </summary>
		internal sealed class TypeNameTable
		{
			internal string Key;
			internal string Pattern;
			internal string Separator;
			internal string Label;
			internal string Prefix;
			internal string Suffix;
			internal string Default;
			internal int Width;
			internal bool IsCaseSensitive;
		}
	}
}
