/*
 * Subtracts an optional parameter, defaulting to 1, from the numeric attribute value and returns
 * the difference as text.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class subtract:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([value])]' desc=" + 
				@"'Returns the difference between the numeric attribute value and the value specified by the parameter.'>" +
				@"<ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The optional numeric value to subtract the attribute value by.' default='1' />" +
				@"<output desc='Result of subtracting the specified parameter value from the attribute value .'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			double value = 1;
			// With no parameter the formatter decrements, so "10" gives 9.
			if (param != null && param.Length > 0)
			{
				value = FormatterUtil.ToNumber(param[0], 1);
			}

			// Example: "10" with parameter "3" returns the text of 7.
			return FormatterUtil.ToString(FormatterUtil.ToNumber(aval, 0) - value);
		}
	}
}
