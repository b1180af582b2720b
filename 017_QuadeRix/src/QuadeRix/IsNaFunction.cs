namespace QuadeRix
{
	/*
	Description: Returns TRUE if the value or expression refers to the error value #N/A .
	Syntax: ISNA(expression) 
	Arguments: 
	  expression : Any value or expression that could be the error value #N/A to be tested. 
	*/

	sealed class IsNaFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "ISNA";
			return (string) blank;			
		}

		/// <summary>
		/// True only for the shared #N/A instance; other errors and values give false.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object evalResult = (args[0] == ExcelError.NotAvailable);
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
