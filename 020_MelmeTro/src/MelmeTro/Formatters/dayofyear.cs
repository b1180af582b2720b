using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class dayofyear:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([inputformat])]' desc='Returns the day of year expressed as a value between 1 and 366 for the date represented by the attribute value.'><ns prefix='Date'" +
				@"           name=http://formatters.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The day of the year.'/></rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			try
			{
				string informat = null;
				if (param != null && param.Length > 0)
				{
					informat = param[0];
				}
				return FormatterUtil.FormatInt(FormatterUtil.GetDate(aval, core.RSBDateTime.Now(), informat).GetDayOfYear());
			}
			catch(Exception e)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), FormatterUtil.ErrorMessage(e));
			}
		}
	}
}
