/*
 * Returns param[0] (default "true") when the attribute value names a leap year according to
 * RSBDateTime.IsLeapYear, otherwise param[1] (default "false"). Any non-empty value is read with
 * SafeInt, with 1 as the fallback, before the year check.
 */
using Formattersu;
namespace MelmeTro.Formatters
{
	public class isleap: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([ifleap][, ifnotleap])]' desc='Returns true (or ifleap) if the 4-digit year represented by the attribute value is a leap year, false (or ifnotleap) otherwise.'><ns prefix='Date'           name=\"http://www.melmetro.com/formatters/date\" /><input name='ifleap'    desc='The optional value returned if the attribute value is a leap year.' default='true'  /><input name='ifnotleap' desc='The optional value returned if the attribute value is not a leap year.' default='false' /><output desc='True (or ifleap) if the year is leap. False (or ifnotleap) otherwise.' /></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{

			string ifleap=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotleap=((param!=null && param.Length>1) ? param[1] : "false");
			
			// Checking emptiness first keeps the empty case away from parsing and the year test
			// entirely.
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotleap;}
			int year=FormatterUtil.SafeInt(aval, 1);
			
			return (core.RSBDateTime.IsLeapYear(year) ? ifleap : ifnotleap);
		}
	}
}
