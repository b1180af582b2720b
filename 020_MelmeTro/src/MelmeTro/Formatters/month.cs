/*
 * Returns the month (1 to 12) of the date in the attribute value, parsed by FormatterUtil.GetDate
 * with an optional input format taken from the first parameter.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class month:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([inputformat])]' desc='Returns the month component expressed as a value between 1 and 12 of the date represented by the attribute value.'><ns prefix='Date'" +
				@"           name=http://formatters.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The number representation of the month of the year.'/></rsb:info>";
		}

		public override string  Format(string aval, string[] param)
		{
			try
			{
				// A null informat is passed through to GetDate when no format parameter is given.
				string informat = null;
				if (param != null && param.Length > 0)
				{
					informat = param[0];
				}
				
				core.RSBDateTime date = FormatterUtil.GetDate(aval, core.RSBDateTime.Now(), informat);
				return FormatterUtil.FormatInt(date.GetMonth());
			}
			catch(Exception e)
			{
				// Any failure, including a date that cannot be parsed, is rethrown as an
				// RSBException carrying this formatter's tag and the FormatterUtil.ErrorMessage
				// text.
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), FormatterUtil.ErrorMessage(e));
			}
		}
	}
}
