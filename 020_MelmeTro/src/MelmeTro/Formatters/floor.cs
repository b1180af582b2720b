/*
 * Formatter that rounds a numeric attribute value down: Format parses the text with
 * FormatterUtil.ParseDouble, passing 0 as the default, applies Math.Floor and formats the result
 * back to text.
 */
using System;
using System.Security;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class floor : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "()]' desc='Returns the largest integer less than or equal to the numeric attribute value.'><ns prefix=Math             name=" + "http://www.melmetro.com/formatters/math" + " /><output desc='The largest integer greater than" + " or equal to the specified attribute value.'/></mirorel:info>";
			return x;
		}

		public override string Format(string aval, string[] param)
		{
			// For example, "3.7" floors to 3 and "-3.2" to -4, because Math.Floor moves negative
			// values away from zero.
			string y = FormatterUtil.FormatDouble(Math.Floor(FormatterUtil.ParseDouble(aval, 0d)));
			return y;
		}
	}
}
