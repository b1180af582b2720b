/*
 * Formatter that turns an attribute value into a date string. Format parses the value with
 * FormatterUtil.ParseDate, giving the current time as the second argument. It then renders the
 * result using the optional first parameter as the format specifier. Any exception along the way
 * is rethrown as an RSBException that names the formatter.
 */
using System;
using System.Security;
using MelmeTro;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class fromfiletime : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x;
			x = "<mirorel:info title='[rss:attr | fromfiletime([outputformat])]' desc='Converts a valid file time to a valid datetime value formatted as specified by the" + " parameter if one was provided.'><ns prefix='Date'           name=" + "http://www.melmetro.com/formatters/date" + " /><input name='outputformat' desc='The optional output format specifier. Valid specifiers include d (short" + " date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general" + " short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time" + " pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.' /><output" + " desc='The filetime converted to a valid datetime string.'/></mirorel:info>";
			return x;
		}
		public override string Format(string aval, string[] param)
		{
			try
			{
				core.RSBDateTime v = FormatterUtil.ParseDate(aval, core.RSBDateTime.Now());
				// With no parameter, null is passed and ToString chooses its own default
				// format.
				string x = v.ToString((param != null && param.Length > 0) ? param[0] : null);
				return x;
			}
			catch (Exception ex)
			{
				// Wrapping every failure here means callers handle a single exception type, which
				// carries the formatter's type name and the original message.
				throw new RSBException(FormatterUtil.FormatterTypeName(this), FormatterUtil.ExceptionMessage(ex));
			}
		}

	}
}
