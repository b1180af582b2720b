namespace QuadeRix
{
	/*
Description: Returns TRUE if the reference is to an empty cell.
Syntax: ISBLANK(cell) 
Arguments: 
  cell : An empty cell to be tested.  

*/
	sealed class IsBlankFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "ISBLANK";
			return (string) blank;			
		}
		/// <summary>
		/// Only a null argument counts as blank; an empty string is text and gives false.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = (args[0] == null);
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
	}
}
