/*
 * Builds a datetime string from year, month, day, hour and minute arguments. Each argument is
 * parsed in turn as an Int32, and the first that fails throws an RSBException naming that part.
 * The five values go to FlexibleDateTime with seconds fixed at 0, and the result is rendered in
 * the pattern "yyyy-MM-dd HH:mm:ss". So the seconds field in the output is always "00". Any range
 * checking of the parts is left to FlexibleDateTime.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class smalldatetimefromparts : function, RSBFormatter
	{
		public string Info()
		{
		    string sXML = @"<mirorel:info title='SMALLDATETIMEFROMPARTS(year, month, day, hour, minute)' desc='Returns a date value for the specified date and time.'>" + FSQLDATE + @"<input name='year' desc='Integer expression specifying a year' req='true'/><input name='month' desc='Integer expression specifying a month, from 1 to 12.' req='true'/><input name='day' desc='Integer expression specifying a day.' req='true'/><input name='hour' desc='Integer expression specifying hours.' req='true'/><input name='minute' desc='Integer expression specifying minutes.' req='true'/><output desc='A date value for the specified date and time.' xs:type='datetime'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			// Exactly five arguments are required: there is no optional part.
			if (param.Length != 5)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 5 valued parameter.");

			// parsing the year
			int iYear = 0;
			try
			{
				// Int32.Parse rejects decimals such as "2.0", so each part must be a plain integer
				// string.
				iYear = Int32.Parse(param[0]);
			}
			catch (Exception ex)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Year is not a valid value.");
			}

			// parsing the month
			int iMonth = 0;
			try
			{
				iMonth = Int32.Parse(param[1]);
			}
			catch (Exception ex)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Month is not a valid value.");
			}

			// parsing the day
			int iDay = 0;
			try
			{
				iDay = Int32.Parse(param[2]);
			}
			catch (Exception ex)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Day is not a valid value.");
			}

			// parsing the hour
			int iHour = 0;
			try
			{
				iHour = Int32.Parse(param[3]);
			}
			catch (Exception ex)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Hour is not a valid value.");
			}

			// parsing the minute
			int iMinute = 0;
			try
			{
				iMinute = Int32.Parse(param[4]);
			}
			catch (Exception ex)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Minute is not a valid value.");
			}

			// Passes 0 as the seconds value to FlexibleDateTime.
			return new FlexibleDateTime(iYear, iMonth, iDay, iHour, iMinute, 0).Format("yyyy-MM-dd HH:mm:ss");
		}
	}
}
