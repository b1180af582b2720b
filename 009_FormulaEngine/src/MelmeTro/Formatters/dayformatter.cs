using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// The day component, a value between 1 and 31, of the date that DAY(date) reads.
	/// </summary>
	public class day : SingleValueNotNullFormatter
	{
		public string Format(string aval)
		{
			return Format(aval, null);
		}

		public override string Format(string aval, string[] param)
		{
			string informat = null;
			if (param != null && param.Length > 0)
			{
				informat = param[0];
			}
			core.RSBDateTime date = FormatterUtil.GetDate(aval, core.RSBDateTime.Now(), informat);
			return FormatterUtil.FormatInt(date.GetDay());
		}
	}
}
