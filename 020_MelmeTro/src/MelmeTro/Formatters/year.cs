/*
 * Turns a date attribute value into its year. Format takes an optional input format from the first
 * parameter and parses the value through ParseDate, with RSBDateTime.Now() passed alongside. It
 * then returns the year as a string. Info returns the markup that describes this formatter.
 */
using System;


namespace MelmeTro.Formatters
{
	public class year : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info " +
				"title='[rss:attr | " + ToString() + "([inputformat])]' " +
				"desc='Returns the year component of the date represented by the attribute value.'>" + 
				"<ns prefix='Date'           name=http://www.vendor.example/formatters/date />" + 
				"<input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/>" + 
				"<output desc='The year.'/>" +
				"</rsb:info>";

			return info;
		}

        public override string Format(string aval, string[] param)
        {
        	try
        	{
        		string informat = null;

        		// With no parameters, informat stays null and ParseDate receives no format.
        		if(param != null && param.Length > 0)
        			informat = param[0];

        		core.RSBDateTime date = ParseDate(aval, core.RSBDateTime.Now(), informat);
        			
        		return GetStringVal(date.GetYear());
        	}
        	catch(Exception ex)
        	{
        		// Parse and conversion failures surface as an RSBException tagged with this
        		// formatter's name.
        		throw new RSBException(ToString(), Unwrap(ex));
        	}
		}

		// The text behind id is hidden in the shipped program and is not decoded here.
		internal static string Ⴐ(int id)
		{
			throw new NotSupportedException("Hidden string " + id + " is not decoded.");
		}
	}
}
