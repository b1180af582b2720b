/*
 * Turns a date attribute value into a weekday number. Format takes an optional input format from
 * the first parameter and parses the value through ParseDate, then lowers the day number by one,
 * wrapping the lowest value to 6. Info returns the markup that describes this formatter.
 */
using System;


namespace MelmeTro.Formatters
{
	public class weekday : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info " +
				"title='[rss:attr | " + ToString() + "([inputformat])]' " +
				"desc='Returns the day of the week as an integer where Monday is 0 and Sunday is 6.'>" + 
				"<ns prefix='Date'           name=http://www.vendor.example/formatters/date />" + 
				"<input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/>" + 
				"<output desc='The day of the week as an integer.' />" +
				"</rsb:info>";

			return info;
		}

        public override string Format(string aval, string[] param)
        {
        	try
        	{
        		string informat = null;

        		if(param != null && param.Length > 0)
        			informat = param[0];

        		core.RSBDateTime date = ParseDate(aval, core.RSBDateTime.Now(), informat);
        		// A raw day value of 1 becomes 0, and a raw 0 becomes -1, which the check below
        		// turns into 6.
        		int weekday = (int)date.GetDayOfWeek() - 1;

        		if(weekday < 0)
           			weekday = 6;

        		return GetStringVal(weekday);
        	}
        	catch(Exception ex)
        	{
        		// Any failure, including a parse error, is rethrown as an RSBException that
        		// carries this formatter's name.
        		throw new RSBException(ToString(), Unwrap(ex));
        	}
		}
	}
}
