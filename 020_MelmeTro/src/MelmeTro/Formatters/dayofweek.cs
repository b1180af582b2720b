using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// [rss:attr | dayofweek([inputformat])]: the name of the day of the week of a date. Also holds
	/// the entry that InfoConsts reads its hidden texts through.
	/// </summary>
	public class dayofweek : SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | " + FormatterUtil.GetTag(this) + @"([inputformat])]' desc='Returns the day of week for the date represented by the attribute value.'><ns prefix='Date'" +
				@"           name=http://formatters.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The name of the day of the week.'/></rsb:info>";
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
				return ((DayOfWeek)FormatterUtil.GetDate(aval, core.RSBDateTime.Now(), informat).GetDayOfWeek()).ToString();
			}
			catch(Exception e)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), FormatterUtil.ErrorMessage(e));
			}
		}

		// The text behind id is hidden in the shipped program and is not decoded here.
		internal static string Ⴍ(int id)
		{
			throw new NotSupportedException("Hidden string " + id + " is not decoded.");
		}
	}
}
