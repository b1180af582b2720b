using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the jsonescape formatter which converts the attribute value to a JSON-
	/// escaped, single-line string.
	/// </summary>
	/// <remarks>
	/// This class extends SingleValueNotNullFormatter as it requires a non-null single value to be passed 
	/// at construct time and the value is not altered in any way.  The format method must properly apply 
	/// the directive to the attribute value.
	/// </remarks>
	public class jsonescape: SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns an XML fragment describing usage; the formatter takes no parameters.
		/// </summary>
		public string Info()
		{
			string sInfo="<rsb:info title='[rss:attr | jsonescape()]' desc='Converts the attribute value to a JSON-escaped, single-line string.'>";
			sInfo += "<ns prefix=String         name=http://www.vendor.example/formatters/string />";
			sInfo += "<output desc='A JSON-escaped version of the attribute value.'/>";
			sInfo+="</rsb:info>";

			return sInfo;
		}

		/// <summary>
		/// Any parameters passed are ignored; only the attribute value is escaped.
		/// </summary>
		public override string Format(string aval, string[] param) 
		{
			return Formattersu.FormatterUtil.JsonEscape(aval); 
		}
	}
}
