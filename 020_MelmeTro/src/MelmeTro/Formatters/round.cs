/*
 * Rounds the numeric attribute value to an optional number of decimal places, default 2, by
 * scaling by a power of ten, rounding to a whole number and scaling back.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters 
{
	public class round:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([integer_value])]'" +
				@" desc='Returns the numeric attribute value rounded to the number of decimal places specified by the parameter.'>" +
				@"<ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The optional number of decimal places. Default is 2.' default='2' />" +
				@"<output desc='Result of rounding the attribute value to the specified number of decimal places.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			int precision = 2;
			if (param != null && param.Length > 0)
			{
				precision = FormatterUtil.ToInteger(param[0], 2);
			}

			double amount = FormatterUtil.ToNumber(aval, 0);
			// Example: 3.14159 with precision 2 becomes 314.159, rounds to 314, then 3.14;
			// precision -1 rounds to tens, so 1234 gives 1230.
			amount *= (Math.Pow(10, precision));
			// Math.Round without a mode rounds halves to even, so 0.125 at precision 2 gives 0.12.
			amount = Math.Round(amount);
			amount /= (Math.Pow(10, precision));
			string sRes = FormatterUtil.ToString(amount);
			

			return sRes;	
		}
	}
}
