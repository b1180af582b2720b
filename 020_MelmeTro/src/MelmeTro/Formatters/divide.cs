using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class divide:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([value])]' desc='Returns the result of dividing the numeric attribute value " +
				@"by the specified value of the parameter.'><ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The optional numeric value to divide the numeric attribute value" +
				@" by. Default is 2.' default='2'/>" +
				@"<output desc='The result of dividing the numeric attribute value by the specified parameter value.'/>" +
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			// A non-numeric attribute value counts as 0; with no parameter, or a non-numeric one,
			// the value is halved.
			double value = 2;
			if (param != null && param.Length > 0)
			{
				value = FormatterUtil.ToNumber(param[0], 2);
			}
			if (value == 0)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), "Cannot divide by zero.");
			}
			return FormatterUtil.ToString(FormatterUtil.ToNumber(aval, 0) / value);
		}
	}
}
