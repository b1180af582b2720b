/*
 * Formatter that returns the attribute value in uppercase through string.ToUpper, which applies
 * the current culture's casing rules.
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
	public class toupper : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			// Unlike most sibling formatters, the title hardcodes the call name instead of taking
			// it from GetTypeName.
			info = "<rsb:info title='[rss:attr | toupper()]' desc='Returns the string represented by the attribute value with all characters converted to uppercase.'>" + Core.FSTRINGNS + "<output desc='An uppercase version of the attribute value.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			string result;
			result = aval.ToUpper();
			return result;
		}
	}
}
