/*
 * Exposes Utilities.XmlEncode as a formatter, with Info returning its descriptive markup.
 */
using System;

namespace MelmeTro.Formatters
{
	public class xmlencode : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info "+
				"title='[rss:attr | xmlencode()]' "+
				"desc='Converts the attribute value to a XML encoded string.'>" +
				"<ns prefix=String         name=http://www.vendor.example/formatters/string />" + 
				"<output desc='The result of XML encoding.'/>" +
				"</rsb:info>";

			return info;
		}

		public override string Format(string aval, string[] param)
		{
			// Null and empty values return an empty string without calling XmlEncode, so callers
			// never get null back for them.
			if(String.IsNullOrEmpty(aval))
				return "";

			return MelmeTro.core.Utilities.XmlEncode(aval);
		}

		internal static int E<T0>(T0 list, int key, int check) where T0 : System.Collections.ArrayList
		{
			return list.Count;
		}
	}	
}
