/*
 * Parses the attribute value as a date, optionally with an explicit input format, and renders it
 * through FlexibleDateTime.FormatDate with its second argument set to true and an optional output
 * format. Any exception raised anywhere in the body is rethrown as an RSBException tagged with
 * this formatter's type name.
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
	public class toutc : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | toutc([outputformat][, inputformat])]' desc='Returns the date specified by attribute value converted to UTC and formatted as specified by the parameter if one was provided.'>" + Core.FDATENS + "<input name='outputformat' desc='The format specifier. Valid specifiers include d(short date pattern), D(long date pattern), f(long date/short time pattern), F(long date/time pattern), g(general short date/time pattern), G(general short date/long time pattern), r or R(RFC1123 pattern), s(sortable date/time pattern), t(short time pattern), T(long time pattern), file(windows file time), 'MM/dd/yy', etc.' default=' ' /><output desc='The date converted to UTC and fromatted as specified.'/></rsb:info>";
			return info;
		}
		public override string Format(string aval, string[] param)
		{
			try {
				string inputformat = null;
				string outputformat = null;
				//Check for format in parameter
				if ((param != null)) {
					if (param.Length > 0) {
						outputformat = param[0];
					}
					if (param.Length > 1) {
						inputformat = param[1];
					}
					//Handle empty output format
					if (GeneralHelper.IsNullOrEmpty(outputformat)) {
						// An empty first parameter falls back to the input format, so toutc('',
						// 'yyyyMMdd') both parses and prints with yyyyMMdd; with a null parameter
						// array both formats stay null.
						outputformat = inputformat;
					}
				}
				//Convert column to expected format
				FlexibleDateTime d = GeneralHelper.ParseOrDefaultWithFormat(aval, FlexibleDateTime.Now(), inputformat);
				// The true flag is the same one utcnow passes to FormatDate.
				return d.FormatDate(outputformat, true);
			} catch (Exception e) {
				//Format Item Exception
				throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
			}
		}
	}
}
