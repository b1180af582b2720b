using System.Data.Common;

namespace QuadeRix
{
/*
	Description: Returns the numeric code of the first character in a text string.
	Syntax: CODE( Text )
	Arguments: 
		Text: Required. Text for which you want the numeric ASCII code
	Examples:
			  - `CODE("A")` Returns 65 because this is the ASCII value for A
			  - `CODE("TRUE")` Returns 84 because this is the ASCII value for T

*/

	sealed class CodeFunction : ScalarFunction 
	{
		#region ScalarFunction
		/// <summary>
		/// Errors pass through unchanged; other values are turned into display text and the first
		/// UTF-16 character's code is returned.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object str;
			char code;
			object evalResult;
						
			object arg0 = args[0];
			if (arg0 is ExcelError)
			{
				evalResult= arg0;
			}
			else
			{
				str = CellValueConverter.ToDisplayString(args[0]);
				// Blank text has no first character, so it gives #VALUE! instead of indexing an
				// empty string.
				if (CellValueConverter.IsBlankText((string)str))
				{
					evalResult = ExcelError.Value;
				}
				else
				{
					code = ((string) str).ToCharArray(0,1)[0];
					evalResult= (int)code;
				}
			}
			
			return evalResult;

		}
		public override int GetMinArgs() 
		{
			 return 1;
		}
		public override int GetMaxArgs() 
		{
			 return 1;
		}
		public override string GetName() 
		{
			return "CODE";
		}
		#endregion
	}
}
