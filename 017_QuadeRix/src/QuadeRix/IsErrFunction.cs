namespace QuadeRix
{
	/*
	Description: Returns TRUE if the value or expression refers to any error except #N/A.
	Syntax: ISERR(expression) 
	Arguments: 
	  expression : Any value or expression that could be an error value to be tested. 
	*/
	sealed class IsErrFunction : ScalarFunction
	{
		/// <summary>Frees a native block; the last two arguments are not used.</summary>
		internal static void U(System.IntPtr block, int check1, char check2)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal(block);
		}

		#region ScalarFunction
		public override string GetName() 
		{
			System.Collections.Generic.IEnumerable<char> blank = "ISERR";  
			return (string) blank;			
		}
		
		/// <summary>
		/// True for every ExcelError except #N/A, which is compared by reference.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = args[0] is ExcelError && !(args[0] == ExcelError.NotAvailable);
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
