/*
 * Removes every run of whitespace, as matched by the regex \s, from the attribute value.
 */
using System;
using System.Text.RegularExpressions;

namespace MelmeTro.Formatters 
{
	/// <summary>
	/// Summary description for nowhitespace.
	/// </summary>
	public class nowhitespace:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		internal const string PATTERN_WHITESPACE = @"\s+";
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | nowhitespace() ]' desc='Removes the white space from the string represented by the atttribute value.'><ns prefix=String " +
				@"         name=http://formatters.example/formatters/string /><output desc='The string without the space.'/></rsb:info>";
		}
		
		public override string Format(string aval, string[] param)
		{
			// Example: "a b\n\tc" becomes "abc"; the options given do not change what \s matches.
			return Regex.Replace(aval, @"\s+", "", RegexOptions.Multiline|RegexOptions.IgnoreCase);
		}
	}
}
