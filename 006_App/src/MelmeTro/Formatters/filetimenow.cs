/*
 * Formatter that ignores the attribute value and its parameters and returns the current date and
 * time in DateTimeValue's "file" format; Info shows the class name in lower case.
 */
using System;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | filetimenow()]
	/// Returns the current system filetime date and time.
	/// </summary>
	public class filetimenow : SingleValueFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name.ToLower()+@"()]' desc='Returns the current system filetime date and time.'>"+
			Core.FDATENS+
			@"<output desc='Current date and time expressed as a system Filetime long.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			string t = DateTimeValue.Now().Format("file");

			return t;
		}
	}
}
