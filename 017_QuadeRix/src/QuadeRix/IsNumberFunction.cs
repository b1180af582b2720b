namespace QuadeRix
{
/*
Description:  If the value of arg is a number, ISNUMBER returns TRUE; otherwise it returns FALSE. 
Syntax: ISNUMBER(cell) 
Arguments: 
  cell  : The cell you want to test.  

*/

	sealed class IsNumberFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "ISNUMBER";
			return (string) blank;
		}
		/// <summary>
		/// The check is on the runtime type, so numeric-looking text such as "5" gives false.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = CellValueConverter.IsNumericType(args[0]);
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
		/// <summary>The value stored under the name (SerializationInfo.GetValue); the last two arguments are not used.</summary>
		internal static object A<T0, T1, T2>(T2 info, T0 name, T1 type, int check1, int check2) { return ((System.Runtime.Serialization.SerializationInfo)(object)info).GetValue((string)(object)name, (System.Type)(object)type); }
	}
}
