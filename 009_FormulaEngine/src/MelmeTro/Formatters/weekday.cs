/*
 * Parses the attribute value as a date, optionally with an input format from the first parameter,
 * and returns GetDayOfWeek re-based as shown below, as a string. Any exception is rethrown as an
 * RSBException carrying this formatter's type name.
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
	public class weekday : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([inputformat])]' desc='Returns the day of the week as an integer, where Monday is 0 and Sunday is 6.'>" + Core.FDATENS + "<input name='inputformat' desc='The input format specifier. Default is auto detected.'><output desc='The day of the week as integer.' /></rsb:info>";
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
				// Shifts the raw day number down by one and wraps -1 to 6, so a raw 0 becomes 6
				// and a raw 1 becomes 0, matching the Monday-first numbering that Info documents.
				int i = dt.GetDayOfWeek() - 1;
				if (i < 0) {
					i = 6;
				}
				return GeneralHelper.IntToString(i);
			} catch (Exception e) {
				//Format Item Exception
				throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
			}
		}
	}
}
