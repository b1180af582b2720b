/*
 * Formats a value as a JavaScript-escaped single-line string, optionally wrapped in quotes; Info
 * returns descriptive markup for the formatter, and Format reads the optional flag before handing
 * the escaping to FormatterUtil.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the JsEscape formatter which converts the value to a JS-escaped, single-
	/// line string.
	/// </summary>
	public class jsescape: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string sInfo="<rsb:info title='[rss:attr | jsescape([padwithquotes])]' desc='Converts the value to a JavaScript-escaped, single-line string.'>";
			sInfo += "<ns prefix=String         name=http://www.vendor.example/formatters/string />";
			sInfo += "<input name='padwithquotes' desc='Whether to pad quotes for the escaped value.' def='false' />";
			sInfo += "<output desc='A JavaScript-escaped value.'/>";
			sInfo+="</rsb:info>";

			return sInfo;
		}

		public override string Format(string aval, string[] param) 
		{
			bool padWithQuotes=false;
			// Only a first parameter equal to "true", in any letter case, turns quoting on; a null
			// or empty array or any other text leaves it off.
			if(param!=null && param.Length>0 && "true"==param[0].ToLower())
				padWithQuotes=true;
			return Formattersu.FormatterUtil.JavaScriptEncode(aval, padWithQuotes);
		}
	}
}
