/*
 * Maps a month number held in the attribute value to its English month name, and hands the value
 * back untouched when the number falls outside 1 through 12.
 */
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using FormulaEngine;
using MelmeTro;

namespace MelmeTro.Formatters
{
	public class tomonth : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' desc='Returns the name of the month for the numeric value specified by the attribute value.'>" + Core.FDATENS + "<output desc='The name of the month.' /></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
			// The parsed integer, with 1 given to the helper as its alternative value, is
			// decremented into a zero-based index, so "3" becomes 2 and yields March.
			int i = GeneralHelper.ParseIntOr(aval, 1);
			i--;
			// Out-of-range numbers such as "0" (index -1) or "13" (index 12) fall through and
			// return the original text.
			if (i >= 0 && i < months.Length) {
				//Return the month string
				return months[i];
			} else {
				//Return Unchanged 
				return aval;
			}
		}
	}
}
