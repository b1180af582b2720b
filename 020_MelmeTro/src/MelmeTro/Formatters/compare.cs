/*
 * Compares a date taken from the attribute value against a reference date, which is the first
 * parameter or the current time, and returns the comparison result as text.
 */
using System;
namespace MelmeTro.Formatters
{
    public class compare : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | " + GetType().Name + "([value][, inputformat])]' desc='Returns a signed number indicating the relative values of dates represented by the attribute value and parameter value.'>";
            strInfo += FDATENS;
            strInfo += "<input name='value' desc='The optional string representation of the date that will be compared with the attribute value. Default is now.'/>";
            strInfo += "<input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/>";
            strInfo += "<output desc='A signed number that will be less than 0 if date represented by attribute value is after the date represented by parameter value, 0 if they are they same, greater than 0 if  if date represented by attribute value is before the date represented by parameter value.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            try
            {
                core.RSBDateTime date1 = core.RSBDateTime.Now();
                string informat = null;

                if (param != null)
                {
                    // The optional input format in the second parameter is applied to both the
                    // reference date and the attribute date.
                    if (param.Length > 1)
                        informat = param[1];
                    // An empty first parameter keeps the current time as the reference, the same
                    // as omitting it.
                    if (param.Length > 0 && !String.IsNullOrEmpty(param[0]))
                        date1 = core.RSBDateTime.Parse(param[0], informat);
                }

                // ParseDate is given the current time as its fallback for the attribute value.
                core.RSBDateTime date2 = ParseDate(aval, core.RSBDateTime.Now(), informat);

                return date2.CompareTo(date1).ToString();

            }
            catch (Exception e)
            {
                // Every failure, including parse errors, is rethrown as an RSBException tagged
                // with the class name and carrying only the original message.
                throw new RSBException(GetType().Name, e.Message);
            }
        }
    }
}
