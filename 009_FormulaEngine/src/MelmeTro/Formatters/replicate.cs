/*
 * Repeats a string a given number of times. round2 also calls it to build runs of "0" for its
 * format strings.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class replicate : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='REPLICATE ( string_expression ,integer_expression ) ' desc='Repeats a string value a specified number of times.'>"+FSQLSTRING+@"<input name='string_expression' desc='A string to replicate.' req='true' /><input name='integer_expression' desc='The repeat count.' req='true' /><output desc='The replicated string.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(String[] param)
		{
			if (param.Length != 2)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 2 valued parameter.");

			// A null string returns an empty string, not null.
			if (param[0] == null) return "";

			// Stting the integer
			int count = 0;
			try
			{
				count = Int32.Parse(param[1]);
			}
			catch (Exception)
			{
				// Any count that is not an Int32 string throws here.
				throw new RSBException("replicate", "You must provide a positive number for repeat count.");
			}

			// A count of zero or a negative count returns null rather than "".
			if (count < 1) return null;


			// Repeating
			TextBuilder sb = new TextBuilder();
			string str = param[0];
			// Appends the string count times. For example, "ab" with "3" gives "ababab".
			while (count-- > 0)
			{
				sb.Append(str);
			}

			return sb.Text();
		}
	}
}
