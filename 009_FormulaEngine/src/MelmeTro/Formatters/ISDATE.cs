/*
 * Tells whether a string parses as a date, time or datetime, and returns the string "1" or "0"
 * instead of a boolean. It tries FlexibleDateTime with the format when one is given and the
 * default parser otherwise. Any exception from parsing counts as invalid.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class isdate : function, RSBFormatter
	{
		public string Info()
		{
		    string sXML = @"<mirorel:info title='ISDATE(date, [date_format])' desc='Returns 1 if the value is a valid date, time, or datetime value; otherwise, 0.'>" + FSQLDATE + @"<input name='date' desc='The datetime string.' req='true'/><input name='date_format' desc='Optional datetime format.' /><output desc='1, if the value is a valid date. Otherwise, 0.' xs:type='int'/></mirorel:info>";
            return sXML;
		}

		public override String Format(String[] param)
		{
			// Takes one or two arguments: the value and an optional format.
			if (param.Length < 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at least 1 valued parameter.");
			if (param.Length > 2)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at most 2 valued parameter.");

			String srcDatetime = param[0];
			String sFormat = "";
			if (param.Length > 1) sFormat = param[1];

			// A null or empty value returns "0" without trying to parse.
			if (srcDatetime == null || srcDatetime.Length <= 0)
			{
				return "0";
			}

			
			// Parsing the datetime
			String bValid = "0";
			try
			{
				// A null or empty format falls back to the parser that takes no format. The parsed
				// result is discarded, because only the absence of an exception matters here.
				if (sFormat != null && sFormat.Length > 0)
				{
					FlexibleDateTime.ParseWithFormat(srcDatetime, sFormat);
				}
				else
				{
					FlexibleDateTime.Parse(srcDatetime);
				}

				bValid = "1";
			}
			catch (Exception)
			{
				bValid = "0";
			}
			return bValid;
		}
	}
}
