/*
 * Exposes Utilities.XmlDecode as a formatter, with Info returning its descriptive markup.
 */
using System;

namespace MelmeTro.Formatters
{
	public class xmldecode : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info "+
				"title = '[rss:attr | xmldecode()]' "+
				"desc='Converts the attribute value to a XML decoded string.'>" +
				"<ns prefix=String         name=http://www.vendor.example/formatters/string />" + 
				"<output desc='The result of XML decoding.'/>" +
				"</rsb:info>";

			return info;
		}

        public override string Format(string aval, string[] param)
        {
        	// Null and empty values return an empty string at once, so XmlDecode only receives
        	// text with at least one character.
        	if(String.IsNullOrEmpty(aval))
        		return "";

        	return MelmeTro.core.Utilities.XmlDecode(aval);
        }

		internal static string Y(Environment.SpecialFolder folder, int key, char check)
		{
			return Environment.GetFolderPath(folder);
		}
	}
}
