/*
 * Returns the current time rendered by FlexibleDateTime.FormatDate, with the same true flag that
 * toutc uses and an optional output format taken from the first parameter. The attribute value is
 * never read, so the result depends only on the clock and the chosen format.
 */
using System;
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using FormulaEngine;
using MelmeTro;
 
namespace MelmeTro.Formatters
{
	public partial class utcnow : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			// Unlike the other formatters here, the title lowercases GetTypeName's result.
			info = "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this).ToLower() + "([outputformat])]' desc='Returns the current system UTC date and time.'>" + Core.FDATENS + "<input name='outputformat' desc='The format specifier. Valid specifiers include d(short date pattern), D(long date pattern), f(long date/short time pattern), F(long date/time pattern), g(general short date/time pattern), G(general short date/long time pattern), r or R(RFC1123 pattern), s(sortable date/time pattern), t(short time pattern), T(long time pattern), file(windows file time), 'MM/dd/yy', etc.' default=' ' /><output desc='Current date and time expressed as Coordinated Universal Time(UTC).'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			// A null or empty parameter array leaves outputformat null, and FormatDate receives
			// that null as is.
			string outputformat = null;if ((param != null)) {
				if (param.Length > 0) {
					outputformat = param[0];
				}
			}
			//Return the current time in UTC format
			string result;
			result = FlexibleDateTime.Now().FormatDate(outputformat, true);
			return result;
		}
	}
}
