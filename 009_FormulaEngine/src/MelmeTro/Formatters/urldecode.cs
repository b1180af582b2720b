/*
 * Formatter whose output is the attribute value run through GeneralHelper.ToSafeText; it adds no
 * handling of its own around that call.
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
	public partial class urldecode : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			// Shares the Core.FHTMLNS constant with urlencode and the yui formatters, not the
			// Core.FSTRINGNS used by the string formatters.
			info = "<rsb:info title='[rss:attr | urldecode()]' desc='Converts the attribute value to an URL decoded string.'>" + Core.FHTMLNS + "<output desc='The result of URL decoding.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			//URL decode the column value
			string result = GeneralHelper.ToSafeText(aval);
			return result;
		}
	}
}
