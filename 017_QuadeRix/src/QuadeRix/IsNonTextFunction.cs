namespace QuadeRix
{
	/*
	Description:  Returns TRUE if the value is not text. Blank cell is not text.
	Syntax: ISNONTEXT(cell) 
	Arguments: 
	  cell  : The cell we want to test 

	Examples: ISNONTEXT(550) Returns True based on 550 not being a text value
	*/

	sealed class IsNonTextFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "ISNONTEXT";
			return (string) blank;
		}
		/// <summary>
		/// Anything not a string counts as non-text, including null for a blank cell, numbers,
		/// bools and errors.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = !(args[0] is string);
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
	}
}
