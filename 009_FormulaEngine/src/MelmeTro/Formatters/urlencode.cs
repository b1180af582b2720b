/*
 * Formatter whose output is the attribute value passed through GeneralHelper.EscapeSingleQuote,
 * returned without further changes.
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
	public class urlencode : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			// Shares Core.FHTMLNS with urldecode and the yui formatters, unlike the trim and case
			// formatters that use Core.FSTRINGNS.
			info = "<rsb:info title='[rss:attr | urlencode()]' desc='Converts the attribute value to an URL encoded string.'>" + Core.FHTMLNS + "<output desc='The result of URL encoding.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			string result;
			result = GeneralHelper.EscapeSingleQuote(aval);
			return result;
		}
	}
}
