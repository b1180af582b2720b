/*
 * Parses the attribute value as a date, optionally using an input format taken from the first
 * parameter, and returns its year as a string. Any exception is rethrown as an RSBException tagged
 * with this formatter's type name.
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
	public class year : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' desc='Returns the year component of the date represented by the attribute value .'>" + Core.FDATENS + "<input name='inputformat' desc='The input format specifier. Default is auto detected.'><output desc='The year.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			try {
				string inputformat = null;
				//Check for format in parameter
				if (param != null && param.Length > 0) {
					inputformat = param[0];
				}
				//Convert column to date format
				FlexibleDateTime dt = GeneralHelper.ParseOrDefaultWithFormat(aval, FlexibleDateTime.Now(), inputformat);
				return GeneralHelper.IntToString(dt.GetYear());
			} catch (Exception e) {
				//Format Item Exception
				throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
			}
		}
	}
}
