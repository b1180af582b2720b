/*
 * Formatters for file paths, the clock, substring search and XML. filename, filesize and find are
 * aliases that inherit their bases without change. getfilesize reports a file's byte count, and
 * filetimenow renders the current time with the "filetime" specifier. lfind returns the index of a
 * substring from a clamped start position. flattenxml collects the inner text of XPath-selected
 * nodes and joins them with a separator. The static generic helpers cast their argument to string
 * and call one System.Web or string method, with key and check not affecting the result.
 */
using System;
using System.Security;
using MelmeTro;
using System.IO;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class filename : getfilename
	{
		public filename()
		{

		}
	}

	public class getfilesize : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "()]' desc='Returns the file size from the path represented by the attribute value.'><ns prefix='Path'           name='http://www.melmetro.com/formatters/path' /><output desc='The size of the file.'/></mirorel:info>";
			return x;
		}
		public override string Format(string aval, string[] param)
		{
			// Empty or null paths return an empty string without reaching FileInfo, whose Length
			// throws for a file that does not exist.
			if (String.IsNullOrEmpty(aval)) return "";

			System.IO.FileInfo fi = new System.IO.FileInfo(aval);

			// Concatenating with "" converts the long byte count to decimal text.
			return "" + fi.Length;
		}

		internal static string ResolvePathOrEncode<T0>(T0 text, int key, int check) where T0 : class
		{
			return System.Web.HttpUtility.HtmlEncode((string)(object)text);
		}
	}

	public class filesize : getfilesize
	{
		public filesize()
		{
		}

		internal static string UrlDecodeValue<T0>(T0 text, int key, char check) where T0 : class
		{
			return System.Web.HttpUtility.UrlDecode((string)(object)text);
		}
	}

	public class filetimenow : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this).ToLower() + "()]' desc='Returns the date and time for the current system file time.'><ns prefix='Date'           name=" + "http://www.melmetro.com/formatters/date" + " /><output desc='Current system file time expressed as a date and time.'/></mirorel:info>";
			return x;
		}
		/// <summary>
		/// Reads neither the input nor the parameters.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			string retValue = core.RSBDateTime.Now().ToString("filetime");
			return retValue;
		}
	}

	public class lfind : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "(substring[, integer_startindex]) ]' desc='Returns the lowest zero-based index at which the" + " substring is found in the attribute value.'><ns prefix=String         name=" + "http://www.melmetro.com/formatters/string" + " /><input name='substring' desc='The string to search for in the attribute value.' required='true' /><input name='startindex' desc='The optional index at which to start the search.' default='0' /><output desc='The index at which the" + " substring is found.  If the substring is not found, -1 is returned.'/></mirorel:info>";
			return x;
		}
		public override string Format(string aval, string[] param)
		{
			string response;
			int startIndex;

			// The substring to find is required, so a missing first parameter is an error rather
			// than a default.
			if (param.Length < 1)
				throw new RSBException(FormatterUtil.FormatterTypeName(this), "You must set at least one parameter.");

			startIndex = (param.Length > 1) ? FormatterUtil.ParseInt(param[1], 0) : 0;

			// Clamps the start into 0..Length-1. For "abc", a start of 10 becomes 2 and a start of
			// -5 becomes 0. For an empty value the start becomes -1 and then 0, so IndexOf never
			// receives a start beyond the string.
			startIndex = (startIndex >= aval.Length) ? aval.Length - 1 : startIndex;

			startIndex = (startIndex < 0) ? 0 : startIndex;

			// IndexOf returns -1 when the substring is absent, and that value goes through
			// IntToText like any other index.
			response = FormatterUtil.IntToText(aval.IndexOf(param[0], startIndex));

			return response;
		}

		internal static bool StartsWithOrEquals<T0, T1>(T0 text, T1 prefix, int key, int check) where T0 : class where T1 : class
		{
			return ((string)(object)text).StartsWith((string)(object)prefix);
		}
	}

	public class find : lfind
	{
		public find()
		{
		}
	}

	public class flattenxml : SingleValueFormatter, RSBFormatter
	{

		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "" + "(xpath[, separator])]' desc='Uses the XPath to flatten an XML string. A comma is used to separate the outputs by default," + " but this can be changed by specifying the third parameter.'><input name='xpath' desc='The XPath used to select the nodes. The value of the nodes selected is " + "output in a token-separated list.' required='true'/><input name='separator' desc='The optional token used to separate the items in the flattened response. " + "Default is a comma (,).' default=','/><output desc='Result of adding the specified parameter value to the attribute value.'/></mirorel:info>";
			return x;
		}

		public override string Format(string xmlinput, string[] param)
		{
			JsonArrayList column = new JsonArrayList();

			string seperator = ",";

			// With an empty input or no XPath the parse is skipped, and an empty column is still
			// passed on to JoinRows.
			if (FormatterUtil.IsNullOrEmpty(xmlinput) == false && param.Length > 0)
			{
				if (param.Length > 1) seperator = param[1];

				try
				{
					System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();

					// With no resolver set, LoadXml does not fetch external DTDs or entities.
					xdoc.XmlResolver = null;

					xdoc.LoadXml(xmlinput);

					System.Xml.XmlNode mainnode = xdoc.DocumentElement;

					// The XPath is evaluated from the document element, so relative paths start at
					// the root element.
					System.Xml.XmlNodeList nodes = mainnode.SelectNodes(param[0]);

					foreach (System.Xml.XmlNode node in nodes)
					{
						column.Add(node.InnerText);
					}

				}
				catch(Exception ex)
				{
					// Load and XPath errors are rewrapped with the failing expression appended.
					throw new FormatterException(FormatterUtil.ExceptionMessage(ex) + " For xpath = " + param[0]);
				}
			}

			JsonArrayList retval = new JsonArrayList();

			// The collected values go in as the single entry of an outer list, which is the shape
			// passed to JoinRows along with the separator.
			retval.Add(column);

			string f = FormatterUtil.JoinRows(retval, seperator, false);

			return f;
		}
	}
}
