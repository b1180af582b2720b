/*
 * Raises the numeric attribute value to a power given by an optional parameter and returns the
 * result as text formatted by FormatterUtil.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class PowerFormatter:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([value])]' desc=" +
				@"'Returns the numeric attribute value raised to the power specified by the parameter value.'>" +
				@"<ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The optional power to raise the attribute value to. Default is 2.' default='2' />" +
				@"<output desc='Result of raising the attribute value to the specified power.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			// The exponent stays 2 when the parameter array is null or empty.
			double power = 2;
			if (param != null && param.Length > 0)
			{
				power = FormatterUtil.ToNumber(param[0], 2);
			}
			// Example: attribute "3" with no parameter gives Math.Pow(3, 2) = 9.
			string sRes = FormatterUtil.ToString(Math.Pow(FormatterUtil.ToNumber(aval, 0), power) );

			return sRes;	
		}
	}
}
