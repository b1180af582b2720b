/*
 * Cuts the attribute value down to at most the number of characters given by the first parameter,
 * leaving shorter values and negative counts untouched.
 */
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using FormulaEngine;
using MelmeTro;
using System.Runtime.Serialization;
 
namespace MelmeTro.Formatters
{
	public class truncate : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | truncate(count)]' desc='Truncates the attribute value to the number of characters specified by the parameter.'>" + Core.FSTRINGNS + "<input name='count' desc='The number of characters in the resulting string.' required='true' /><output desc='The truncated string.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			//column to convert, length
			if (param.Length < 1) {
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
			}
			int len = GeneralHelper.ParseIntOr(param[0], 1);
			// For example "abcdef" with count "3" becomes "abc", while "ab" with count "3", or any
			// value with a count below zero, is returned as is.
			if (len >= 0 && aval.Length > len) {
				aval = TextHelper.Slice(aval, 0, len);
			}
			//return trimmed string
			return aval;
		}
	}
}
