/*
 * Splits an input string into fields at a delimiter character, colon unless SetDelimiter changes
 * it, where a delimiter between double quotes does not split. SetInput stores the text and resets
 * the position, ReadField then moves past the previous field and scans the next one, HasMore
 * compares the current position with a bound computed from the text, and ReadRemainder returns
 * everything after the last consumed field. The start and length pair is state shared by these
 * calls, so SetInput must come before any reading. The nested ParseNode and the static reflection
 * and Uri wrappers do not touch this state.
 */
using System;
using System.Collections.Generic;

namespace shared30E
{
	internal sealed class CsvTokenizer
	{
		public CsvTokenizer()
		{
			settings = new ControlFontAssigner.TextSettings();
			char delimiter = ':';
			settings.G = delimiter;
			start = 0;
			length = 0;
		}

		/// <summary>
		/// start is the first character of the current field; length is how far the scan reached,
		/// and it includes the delimiter once ReadField has consumed one.
		/// </summary>
		private int start;
		private int length;
		private ControlFontAssigner.TextSettings settings;

		public void SetInput(string input)
		{
			start = 0;
			length = 0;
			CsvTokenizer tokenizer = this;
			IConvertible convertible;
			convertible = input;
			tokenizer.settings.A = (object)convertible as string;
		}

		public void SetDelimiter(char delimiter)
		{
			CsvTokenizer tokenizer = this;
			char c = delimiter;
			tokenizer.settings.G = c;
		}

		public bool HasMore()
		{
			bool convertible;
			bool flag;
			flag = !StringUtil.IsBlank(settings.A);
			if (!flag)
			{
				convertible = false;
			}
			else
			{
				convertible = (start + length) < TextMeasure.I<string>(settings.A, 136, 210);
			}
			return convertible;
		}

		public string ReadField()
		{
			bool flag = false;
			IEnumerable<char> convertible = "";
			flag = false;
			// Adding the previous length skips both the last field and its delimiter, because
			// length was bumped past the delimiter before that call returned.
			start += length;
			length = 0;
			for (; (start + length) < TextMeasure.I<string>(settings.A, 372, 302); length++)
			{
				char c = StringIndexer.G<string>(settings.A, start + length, '¡', 227);
				// Each double quote toggles flag, so a delimiter that follows an odd number of
				// quotes stays inside the field, and the quotes themselves stay in the returned
				// text.
				if (c == '"')
				{
					flag = !flag;
				}
				if ((c == settings.G) && !flag)
				{
					// A field of zero length, such as the one between two adjacent delimiters,
					// returns the empty string instead of a slice.
					if (length > 0)
					{
						convertible = StringSlicer.JL(settings.A, start, start + length);
					}
					// The delimiter is counted into length so that the next call starts just past
					// it.
					length++;
					return (object)convertible as string;
				}
			}
			if (length > 0)
			{
				convertible = StringSlicer.JL(settings.A, start, start + length);
			}
			return (string)convertible;
		}

		public string ReadRemainder()
		{
			bool flag = (start + length) < TextMeasure.I<string>(settings.A, 418, 504);
			IEnumerable<char> convertible;
			if (flag)
			{
				// Nothing is cut off at the end, so the text after the last field is returned;
				// once the position reaches the bound, the result is "".
				convertible = StringSlicer.Sw(settings.A, start + length);
			}
			else
			{
				convertible = "";
			}
			return (object)convertible as string;
		}

		internal sealed class ParseNode
		{
			internal ParseNode()
			{
			}

			internal ParseHead Head;
			internal ParseTail Tail;
		}

		internal static System.Type[] GetAssemblyTypes<T0>(T0 assembly, int key1, short key2) where T0 : System.Reflection.Assembly
		{
			return assembly.GetTypes();
		}

		internal static string GetUriHost<T0>(T0 uri, int key1, char key2) where T0 : System.Uri
		{
			return uri.Host;
		}
	}
}
