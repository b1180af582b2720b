/*
 * Formatter that removes leading whitespace from the attribute value by delegating to
 * GeneralHelper.TrimStartSafe and returning its result as is.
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
	public class trimstart : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			// The title comes from GetTypeName, so the documented call name follows the class
			// name.
			info = "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' desc='Trims leading whitespace from an attribute.'>" + Core.FSTRINGNS + "<output desc='The trimmed string.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			string result;
			result = GeneralHelper.TrimStartSafe(aval);
			return result;
		}
	}
}
