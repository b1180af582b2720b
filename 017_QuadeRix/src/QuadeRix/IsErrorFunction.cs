namespace QuadeRix
{
	/*
	Description: Returns TRUE if the value or expression refers to any error value (#N/A, #VALUE!, #REF!, #DIV/0!, #NUM!, #NAME?, or #NULL!).
	Syntax: ISERROR(expression) 
	Arguments: 
		expression : Any value or expression that could be an error value to be tested. 
	*/

	sealed class IsErrorFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "ISERROR";
			return (string) blank;			
		}
		/// <summary>
		/// Only the type of the argument matters; any ExcelError gives true, whatever its kind.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan1 = CellValueConverter.ToDisplayString(args[0]);
			object evalResult = (args[0] is ExcelError);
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
