/*
 * Small text utilities: normalizing a boolean to "true"/"false", escaping a JSON string and
 * looking up an encoding by code page.
 */
using System;
using System.Text;

namespace EltaFen
{
	internal sealed class TextHelpers
	{
		public static string BoolToText(string value)
		{
			// Any exception while reading the value yields "false" instead of propagating.
			try
			{
				return LogSettings.qs(value, false) ? "true" : "false";
			}
			catch (Exception)
			{
			}
			return "false";
		}

		public static string EscapeJsonString(string s)
		{
			string result;
			// Null is returned as null. Otherwise quotes, backslashes, slashes and \n \r \t \b \f
			// are escaped and other characters copied, so a"b\ becomes a\"b\\.
			if (s == null)
			{
				result = s;
			}
			else
			{
				TextBuffer buffer = new TextBuffer();
				int i = 0;
				while (i < ConnectionBase.MeasureLength<string>(s, 684, 'ʸ'))
				{
					char c = CharAccessor.V<string>(s, i, '\n', 65);
					if (c == '"')
					{
						buffer.Append("\\\"");
					}
					else if (c == '\n')
					{
						buffer.Append("\\n");
					}
					else if (c == '\r')
					{
						buffer.Append("\\r");
					}
					else if (c == '\t')
					{
						buffer.Append("\\t");
					}
					else if (c == '\b')
					{
						buffer.Append("\\b");
					}
					else if (c == '\f')
					{
						buffer.Append("\\f");
					}
					else if (c == '/')
					{
						buffer.Append("\\/");
					}
					else if (c == '\\')
					{
						buffer.Append("\\\\");
					}
					else
					{
						buffer.Append(c);
					}
					i++;
				}
				result = buffer.ToString();
			}
			return result;
		}

		public TextHelpers()
		{
		}

		internal static Encoding GetEncodingByCodePage(int codePage, short seed, int key)
		{
			// Throws for a code page the runtime does not support, rather than returning a default
			// encoding.
			return Encoding.GetEncoding(codePage);
		}
	}
}
