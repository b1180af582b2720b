/*
 * Multiplies the numeric attribute value by an optional parameter, defaulting to 2, and returns
 * the product as text.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class multiply:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([value])]' desc='Returns the result of multiplying the numeric attribute value " +
				@"with the specified value of the parameter.'><ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The optional numeric value to multiply the numeric attribute value" +
				@" by. Default is 2.' default='2'/>" +
				@"<output desc='The results of multiplying the numeric attribute value with the specified parameter value.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			double val = FormatterUtil.ToNumber(aval, 0);
			double value = 2;
			// A null or empty parameter array leaves the multiplier at 2, so "5" alone gives 10.
			if (param != null && param.Length > 0)
			{
				value = FormatterUtil.ToNumber(param[0], 2);
			}

			// Example: "4" with parameter "2.5" returns the text of 10.
			return FormatterUtil.ToString(val * value);
		}
	}
}
