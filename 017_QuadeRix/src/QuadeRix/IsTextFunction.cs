using System;
using System.Data.Common;

namespace QuadeRix
{
	/*
	Description:  Returns TRUE if the value is text.
	Syntax: ISTEXT(cell) 
	Arguments:  cell  : The cell we want to test 
*/

	sealed class IsTextFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.ICloneable blank = "ISTEXT";
			return (string) blank;			
		}
		/// <summary>
		/// Only a string runtime value is text; null, numbers, bools and errors give false.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = args[0] is string;
			return IComparableScan;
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

		internal sealed class TextReadState
		{
			internal DbDataReader Reader;
			internal int Position;
			internal DbCommand Command;
			internal string Text;
		}
	}
}
