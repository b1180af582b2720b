using System;
using QuadeRix;

namespace MelmeTro.Formatters
{
	// The formatters the web pages call by these names: def (011's DefaultFormatter under the name
	// its callers use), now and empty.

	// Returns the first parameter if the attribute does not exist, otherwise the second parameter or the original value.
	public class def : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | def([notexists][, exists])]' desc='Checks for the existence of an attribute, and returns the specified parameter value if it does not.'>" + Core.FSTRINGNS + "<input name='notexists' desc='The value to return if the attribute value does not exist.' default=''/><input name='exists' desc='The value to return if the original attribute exists. If not specified, the original value of the attribute is returned.'/><output desc='The first parameter if the attribute does not exist, the second parameter if it does.'/></rsb:info>";
		}

		/// <summary>
		/// A null aval means the attribute does not exist; an empty string counts as existing.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			string i = param.Length < 2 ? aval : param[1];
			return aval == null ? (param.Length < 1 ? Core.EMPTY : param[0]) : i;
		}
	}

	// The current local date and time in the given format; the attribute's value is not used.
	public class now : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | now([outputformat])]' desc='Returns the current system date and time.'>" + Core.FDATENS + "<input name='outputformat' desc='The format specifier (d, D, s, file, MM/dd/yy ...).' default=' ' /><output desc='Current date and time.'/></rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			return FileUtils.FormatDate(DateTime.Now, param != null && param.Length > 0 ? param[0] : null);
		}
	}

	// The parameter in place of a missing or empty value, otherwise the value.
	public class empty : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | empty([ifempty])]' desc='Returns the specified parameter value if the attribute is missing or empty.'>" + Core.FSTRINGNS + "<input name='ifempty' desc='The value to return if the attribute value is empty.' default=''/><output desc='The attribute value, or the parameter if it is empty.'/></rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			return string.IsNullOrEmpty(aval) ? (param.Length < 1 ? Core.EMPTY : param[0]) : aval;
		}
	}
}
