/*
 * NA accepts no arguments, since both its minimum and maximum counts are 0. It returns the
 * ExcelError.NotAvailable object itself, so ISNA, which compares by that object, yields true for
 * its result.
 */
namespace QuadeRix
{
/*
Description: Returns the error value #N/A.
Syntax: NA()

*/
	sealed class NaFunction : ScalarFunction 
	{
		
		#region ScalarFunction
		public override string GetName() 
		{
			object blank = "NA";
			return (string) blank;
		}			

		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object evalResult = ExcelError.NotAvailable;
			return evalResult;
		}
		public override int GetMinArgs() 
		{
			int blank = 0;
			
			return blank;
		}
		public override int GetMaxArgs() 
		{
			int null1 = 0;
			return null1;
		}
		#endregion
	}
}
