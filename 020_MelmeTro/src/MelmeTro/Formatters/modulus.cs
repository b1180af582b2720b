/*
 * Returns the remainder of the numeric attribute value divided by a required parameter, formatted
 * as text by FormatterUtil.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for modulus.
	/// </summary>
	public class modulus : SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"(value)]' desc='Returns " +
				@"the modulus of the numeric attribute value divided by the specified parameter value.'><ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The number to divide the attribute value by.' required='true' />" +
				@"<output desc='The modulus of the attribute value divided by the specified parameter.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			// Without a divisor the formatter throws an RSBException tagged with its own tag.
			if (param.Length < 1)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), "You must set one parameter.");
			}

			// The double % operator keeps the sign of the dividend and allows fractions, e.g. -7 %
			// 3 = -1 and 7.5 % 2 = 1.5; a divisor of 0 gives NaN rather than an exception.
			return FormatterUtil.ToString(FormatterUtil.ToNumber(aval, 0) % FormatterUtil.ToNumber(param[0], 1));
		}

		internal static void SetListItem<T0, T1>(T0 list, int index, T1 value, int key, int check) where T0 : System.Collections.ArrayList
		{
			list[index] = value;
		}
	}
}
