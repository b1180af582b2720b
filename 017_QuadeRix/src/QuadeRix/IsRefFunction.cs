namespace QuadeRix
{
	/*
		Description:  Returns TRUE if the value is a reference.
		Syntax: ISREF(cell/column/table) 
		Arguments: 
		  cell  : The cell we want to test 

	*/

	sealed class IsRefFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.Collections.IEnumerable blank = "ISREF";
			return (string) blank;
		}
		/// <summary>
		/// True only for a DataGrid that currently has a cursor; plain values, and grids without
		/// one, give false.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = args[0] is DataGrid && ((DataGrid)args[0]).GetCursor() != null;
			return IComparableScan;
		}
		public override int GetMinArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		public override int GetMaxArgs() 
		{
			return 1;
		}
		/// <summary>
		/// Marked non-deterministic so the result is re-evaluated rather than cached, since cursor
		/// state can change between calls.
		/// </summary>
		public override bool IsDeterministic()
		{
			bool approved = false;
			return approved;
		}
		public override bool RequiresReference()
		{
			bool approved = true;
			return approved;
		}
		public override bool IsVariadic()
		{
			bool approved = true;
			return approved;
		}
		#endregion
	}
}
