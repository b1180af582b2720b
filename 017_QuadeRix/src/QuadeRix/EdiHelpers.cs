/*
 * Static helpers shared by the EDI code. They cover string comparison and parsing, and a two-way
 * mapping between element type names and small integer codes. There are also text splitting on a
 * separator, zero-padded number output, a counter-based name generator, whitespace trimming and
 * file checks. A set of factory methods builds ConnectionException instances with fixed error
 * codes. The methods keep no state of their own; NextSequenceKey's counts live in the Hashtable
 * the caller passes.
 */
using System;
using System.Collections;
using System.IO;
namespace QuadeRix
{
	/// <summary>Common methods for EDI/X12 parsing. Used by multiple similar classes.</summary>
	internal sealed class EdiHelpers
	{
		/// <summary> Return true if the given value is a null or empty string. </summary>
		public static bool IsNullOrEmpty(string value)
		{
			return value == null || value.Length <= 0;
		}

		/// <summary> Return true if the two equal. </summary>
		public static bool AreEqual(string first, string second)
		{
			// A null first argument matches only a null second; otherwise TextHelper2.Matches
			// decides.
			return (first == null) ? second == null : TextHelper2.Matches<string, string>(first, second, 634, 589);
		}

		public static bool AreEquivalent(string first, string second)
		{
			return (first == null) ? second == null : EncodingHelper.EqualsIgnoreCaseText(first, second);
		}

		public static int ToInt(string value)
		{
			return RequestHandlerBase.ParseValue<string>(value, 652, 714);
		}

		/// <summary>
		/// The tests run in order and the first that succeeds picks the code, so "DT" and "TM" are
		/// tried before "R", and "ID" and "AN" before "A". Only the last test uses dE instead of
		/// dn. Anything that passes none gives 0, and the codes are the ones CodeToSegmentName
		/// turns back into names.
		/// </summary>
		public static int ClassifySegment(string value)
		{
			TextBuffer2 buffer = new TextBuffer2();
			checked
			{
				buffer.Set(value);
				buffer.D();
				if (buffer.dn("DT"))
				{
					return 5;
				}
				if (buffer.dn("TM"))
				{
					return 6;
				}
				if (buffer.dn("R"))
				{
					return 7;
				}
				if (buffer.dn("ID"))
				{
					return 1;
				}
				if (buffer.dn("AN"))
				{
					return 3;
				}
				if (buffer.dn("A"))
				{
					return 2;
				}
				if (buffer.dn("B"))
				{
					return 8;
				}
				if (buffer.dE("N"))
				{
					return 4;
				}
				return 0;
			}
		}

		/// <summary>
		/// Reverses ClassifySegment's codes, adds 9 for "Composite" and returns "None" for 0.
		/// Unknown codes give an empty string.
		/// </summary>
		public static string CodeToSegmentName(int code)
		{
			switch (code)
			{
				case 2:
					return "A";
				case 3:
					return "AN";
				case 1:
					return "ID";
				case 4:
					return "N";
				case 7:
					return "R";
				case 5:
					return "DT";
				case 6:
					return "TM";
				case 8:
					return "B";
				case 0:
					return "None";
				case 9:
					return "Composite";
				default:
					return "";
			}
		}

		/// <summary>
		/// The list is first cleared through w. Each separator passes the piece since the previous
		/// cut to q, and a non-empty remainder goes to o with its length. For "a*b*c" and '*' the
		/// pieces are "a", "b" and the tail "c" with length 1. "a*" gives only "a", and a leading
		/// separator gives an empty first piece. Empty text leaves the list as w left it.
		/// </summary>
		public static void SplitElements(string text, char separator, StringList items)
		{
			items.w();
			checked
			{
				int length = text.Length;
				if (length <= 0)
				{
					return;
				}
				int start = 0;
				int first = 0;
				int last = length - 1;
				int index = first;
				while (index <= last)
				{
					char current = text[index];
					if (current == separator)
					{
						items.q(text.Substring(start, index - start));
						start = index + 1;
					}
					index++;
				}
				if (start < length)
				{
					items.o(text.Substring(start), length - start);
				}
			}
		}

		/// <summary>
		/// One '0' is added whenever the value is below 10, so prefix "T" and 7 give "T0" followed
		/// by v's output for 7; values of 10 and up get no extra digit.
		/// </summary>
		public static void AppendTwoDigitField(string prefix, int value, TextBuffer2 output)
		{
			output.Append(prefix);
			if (value < 10)
			{
				output.Append('0');
			}
			output.v(value);
		}

		public static bool IsDigit(char value)
		{
			return value >= '0' && value <= '9';
		}

		/// <summary>
		/// An empty buffer counts as all digits.
		/// </summary>
		public static bool IsAllDigits(TextBuffer2 buffer)
		{
			int index = 0;
			while (index < buffer.GetLength())
			{
				if (!IsDigit(buffer.CharAt(index)))
				{
					return false;
				}
				index++;
			}
			return true;
		}

		public static bool IsDelimiter(char value)
		{
			return SignerInfoParser.IsDelimiter(value, 402, 511);
		}

		/// <summary>
		/// Builds numbered names from a per-name count kept in counters. With alwaysNumber the
		/// count goes up first and is appended directly, giving "X1", "X2" and so on. Without it
		/// the first call returns the bare name and stores 2, and later calls return "X_2", "X_3"
		/// and so on, so "X_1" is never produced.
		/// </summary>
		public static string NextSequenceKey(Hashtable counters, string name, bool alwaysNumber)
		{
			int count = 0;
			string result = name;
			object key = name;
			object stored = counters[key];
			if (stored != null)
			{
				count = (int)stored;
			}
			if (alwaysNumber)
			{
				count++;
				result = name + count;
			}
			else
			{
				if (count != 0)
				{
					result = name + "_" + count;
				}
				else
				{
					count = 1;
				}
				count++;
			}
			key = name;
			stored = count;
			counters[key] = stored;
			return result;
		}

		public static string Normalize(string path)
		{
			return new FileWrapper(path).GetDirectory();
		}

		public static void AppendNumberPadded(int value, char padChar, int width, TextBuffer2 output)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.v(value);
			PadLeft(buffer.GetText(), padChar, width, output);
		}

		/// <summary>
		/// Text as long as width or longer is appended unchanged, never cut. For width 3, "7" and
		/// '0': last = 3 - 1 - 1 = 1, so two pad characters are added and the result is "007".
		/// </summary>
		public static void PadLeft(string text, char padChar, int width, TextBuffer2 output)
		{
			int length = text.Length;
			checked
			{
				if (length >= width)
				{
					output.Append(text);
					return;
				}
				int padded = 0;
				int first = 0;
				int last = width - length - 1;
				int index = first;
				while (index <= last)
				{
					output.Append(padChar);
					padded++;
					index++;
				}
				output.Append(text);
			}
		}

		public static void AppendZeroPadded2(string prefix, int value, TextBuffer2 output)
		{
			output.Append(prefix);
			AppendNumberPadded(value, '0', 2, output);
		}

		public static void AppendZeroPadded3(int value, TextBuffer2 output)
		{
			AppendNumberPadded(value, '0', 3, output);
		}

		/// <summary>
		/// These factories only construct exceptions, and callers throw them. Several share a code:
		/// 1011 covers a missing element, component and field value, and 1020 both composite
		/// mismatches. EdiDocumentParser catches 1011 from ProcessComponent.
		/// </summary>
		public static ConnectionException UnexpectedEndOfFileAt(int charsRead, int segmentsRead)
		{
			ConnectionException result = new ConnectionException(1002, "Unexpected end of file found. Chars read " + charsRead + ", Segments Read: " + segmentsRead);
			return result;
		}

		public static ConnectionException UnexpectedEndOfFile()
		{
			ConnectionException result = new ConnectionException(1002, "Unexpected end of file found");
			return result;
		}

		public static ConnectionException SchemaNotFound(string version, string transactionCode)
		{
			return new ConnectionException(1005, "Could not find schema for spec version " + version + " and transaction code " + transactionCode);
		}

		public static ConnectionException SegmentNotInSchema(string tag)
		{
			return new ConnectionException(1004, "The segment with tag " + tag + " was not found in the specified schema");
		}

		public static ConnectionException InvalidData(string message)
		{
			return new ConnectionException(1010, message);
		}

		public static ConnectionException MissingElementError(string segment, int position)
		{
			return new ConnectionException(1011, "Segment " + segment + " does not have an element at position " + position);
		}

		public static ConnectionException CompositeElementError(string segment, int position)
		{
			return new ConnectionException(1020, "Element at position " + position + " in segment " + segment + " is a composite structure.");
		}

		public static ConnectionException SimpleElementError(string segment, int position)
		{
			return new ConnectionException(1020, "Element at position " + position + " in segment " + segment + " is not a composite structure.");
		}

		public static ConnectionException MissingComponent(string element, int position)
		{
			return new ConnectionException(1011, "Element " + element + " does not have a component at position " + position);
		}

		public static ConnectionException MissingFieldValue(string segment, string field)
		{
			return new ConnectionException(1011, "Segment " + segment + " does not have a value for field " + field);
		}

		public static ConnectionException UnsupportedValue(string message)
		{
			return new ConnectionException(1044, message);
		}

		public static bool IsWellFormed(string path)
		{
			return new FileWrapper(path).Exists();
		}

		public static bool IsBasicSymbol(char value)
		{
			return LetterClassifier.P(value, '\u037f', 889);
		}

		public static bool IsAllowedChar(char value)
		{
			return MelmeTro.ScpportOps.WebStart.IsDigitCheck(value, 161, 244);
		}

		/// <summary>
		/// Repeats passes of bb with space, tab, CR and LF until a pass leaves the length
		/// unchanged. An empty buffer skips the loop because length starts at 0.
		/// </summary>
		internal static void TrimWhitespace(TextBuffer2 buffer)
		{
			int length = 0;
			while (length != buffer.GetLength())
			{
				length = buffer.GetLength();
				buffer.bb(' ');
				buffer.bb('\t');
				buffer.bb('\r');
				buffer.bb('\n');
			}
		}

		/// <summary>
		/// Throws a ConnectionException wrapping the original error. An IOException gets code 1000
		/// and a message from ExceptionMessageReader; anything else gets code 1099 and
		/// error.Message.
		/// </summary>
		public static ConnectionException WrapException(Exception error)
		{
			if (error is IOException)
			{
				throw new ConnectionException(error, 1000, ExceptionMessageReader.GetExceptionMessage<Exception>(error, 402, 449));
			}
			throw new ConnectionException(error, 1099, error.Message);
		}

		/// <summary>
		/// Only ToString is used; key1 and key2 are ignored.
		/// </summary>
		internal static string FormatAsString<T0>(T0 value, int key1, int key2)
		{
			return value.ToString();
		}

		/// <summary>
		/// text is cast with as string, so any non-string argument reaches WriteLine as null.
		/// </summary>
		internal static void WriteLineTo<T0, T1>(T0 writer, T1 text, int key1, int key2) where T0 : System.IO.TextWriter where T1 : class
		{
			writer.WriteLine(text as string);
		}
	}
}
