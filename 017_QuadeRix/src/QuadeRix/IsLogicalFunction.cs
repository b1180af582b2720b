/*
 * ISLOGICAL returns true only when the argument is a boxed bool. Numbers, text, errors and null
 * all give false, and no conversion is tried.
 */
namespace QuadeRix
{
/*
	Description: Returns TRUE if the value is a logical value.
	Syntax: ISLOGICAL(value) 
*/
	sealed class IsLogicalFunction : ScalarFunction
	{
		#region ScalarFunction	
		public override string GetName() 
		{
			System.Collections.Generic.IEnumerable<char> blank = "ISLOGICAL";
			return (string) blank;				
		}
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object IComparableScan = args[0] is bool;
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
		/// Nested holder with a single ConnectionSettings15 field; none of the function members of
		/// this class touch it.
		/// </summary>
		internal sealed class FileExistsState
		{
			internal ConnectionSettings15 Descriptor;
		}
	}
}
