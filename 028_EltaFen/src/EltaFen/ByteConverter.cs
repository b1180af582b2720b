/*
 * Static helpers that convert between integers, byte arrays and text: big- and little-endian reads
 * and writes, hex formatting, encoding and decoding by charset name, null-to-empty defaults,
 * header lookup, and string splitting and joining. The methods hold no state between calls; they
 * share only the static encoding-name fields at the end of the class, plus EmptyString, EmptyBytes
 * and NewLine inherited from HeaderConstants. Many public wrappers funnel into a few cores:
 * ReadBigEndianRange, WriteBigEndian, DecodeWithEncoding and EncodeWithEncoding. SubstringRange
 * and SubstringOf take an exclusive end index rather than a length, and most parsing and splitting
 * routines rely on them.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;


namespace EltaFen
{

	#region operations class

	internal sealed class ByteConverter : HeaderConstants
	{
		internal const int NoneFlag = 0;
		internal const int FirstFlag = 1;
		internal const int SecondFlag = 2;

		#region time
		public static long UnixTimestamp()
		{
			// The millisecond count is divided down to seconds, and the mask keeps only the low 32
			// bits, so the result lies in 0..4294967295.
			long ticks = ArrayCopier.CurrentTimeMillis() / 1000L;
			long time = ticks & 0xFFFFFFFFL;
			return time;
		}
		#endregion


		// byte conversion functions

		public static string AsStringOrEmpty(string text)
		{
			string val = (text != null) ? text : EmptyString;

			return val;
		}

		public static byte[] AsByteArrayOrEmpty(byte[] text)
		{
			return text == null
				? EmptyBytes : text;
		}

		public static string AsStringOrNull(string s)
		{
			return (s != null) ? s : EmptyString;
		}

		public static byte[] CopyBytes(byte[] b)
		{
			return b == null ? EmptyBytes : CopyRange(b, 0, b.Length);
		}

		/// <summary>
		/// The offset is clamped to 0..s.Length, a negative length becomes 0, and the length is cut
		/// to fit. With s.Length 10 and offset 8, length 5 becomes 2 and bytes 8 and 9 are copied.
		/// Offset 12 becomes 10, giving an empty array.
		/// </summary>
		public static byte[] CopySegment(byte[] s, int offset, int length)
		{
			byte[] bval = null;

			if (s == null)
			{
				bval = EmptyBytes;
			}
			else
			{
				if (offset < 0)
				{
					offset = 0;
				}
				else if (offset > s.Length)
				{
					offset = s.Length;
				}

				if (length < 0)
				{
					length = 0;
				}

				if (offset + length > s.Length)
				{
					length = s.Length - offset;
				}

				bval = CopyRange(s, offset, length);
			}

			return bval;
		}

		private static byte[] CopyRange(byte[] b, int offset, int length)
		{
			byte[] bval = new byte[length];
			Array.Copy(b, offset, bval, 0, length);

			return bval;
		}

		internal static byte[] ToBytesOrEmpty(string str)
		{
			return str == null ? EmptyBytes : EncodeUtf8(str);
		}

		internal static string TrimTrailingNewline(string text)
		{
			if (text == null || text.Length == 0)
				return EmptyString;

			// Trailing CR and LF characters are scanned backwards, and exactly one NewLine is
			// appended after the last other character. "ab\r\n\n" becomes "ab" plus NewLine, and
			// text made only of line breaks gives EmptyString.
			for (int i = text.Length - 1; i >= 0; i--)
			{
				if (!(text[i] == '\r' || text[i] == '\n'))
				{
					return SubstringRange(text, 0, i + 1) + NewLine;
				}
			}
			return EmptyString;
		}

		internal static string GetHeaderValue(string headers, string name)
		{
			// The search uses the lowercased copy so names match in any case, but the value is cut
			// from the original headers so its case is kept.
			string lowered = headers.ToLower();
			name = name.ToLower() + ": ";
			// When the name is not at the start, IndexOf's -1 plus 2 becomes 1, which is why start
			// == 1 means the header is absent.
			int start = lowered.StartsWith(name) ? 0 : lowered.IndexOf(NewLine + name) + 2;

			if (start == -1 || start == 1)
				return EmptyString;

			start += name.Length;
			TextBuffer value = new TextBuffer();
			int end;
			// Lines that begin with a space or tab continue the previous value. Each piece is
			// appended without its line break, so a folded header comes back as one string.
			do
			{
				end = lowered.IndexOf(NewLine, start);
				value.Append(end == -1 ? SubstringFrom(headers, start) : SubstringRange(headers, start, end));
				start = end + 2;
			}
			while (end != -1 && end + 2 < headers.Length && (headers[end + 2] == ' ' || headers[end + 2] == '\t'));

			return value.ToString();
		}

		/// <summary>
		/// Any parse failure, including null input, yields 0 instead of an exception.
		/// </summary>
		internal static int ParseIntOrZero(string text)
		{
			try
			{
				return int.Parse(text);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// With bytes {0x12, 0x34}, little-endian gives 0x3412 and big-endian gives 0x1234. Lengths
		/// up to 4 fit in the int result.
		/// </summary>
		internal static int ReadIntegerBytes(byte[] b, int offset, int length, bool littleEndian)
		{
			int value = 0;

			if (littleEndian)
			{
				for (int i = 0; i < length; i++)
				{
					value |= (b[offset++] & 0xff) << (8 * i);
				}
			}
			else
			{
				while (length-- > 0)
				{
					value = (value << 8) | (b[offset++] & 0xff);
				}
			}
			return value;
		}

		internal static int ReadIntBigEndian(byte[] b, int offset, int length)
		{
			return ReadIntegerBytes(b, offset, length, false);
		}

		internal static long ReadLongBigEndian(byte[] b, int offset, int length)
		{
			long value = 0L;
			while (length-- > 0)
			{
				value = (value << 8) | (b[offset++] & 0xff);
			}
			return value;
		}

		/// <summary>
		/// Zero counts as accepted. A negative number throws with the preset message, while a parse
		/// failure throws with the parser's own error text.
		/// </summary>
		internal static int ParsePositiveInt(string text)
		{
			string message = "Invalid argument: could parse a positive integer value from \"" + text + "\".";
			try
			{
				int value = int.Parse(text);
				if (value >= 0)
					return value;
			}
			catch (Exception e)
			{
				message = "Error parsing positive integer: " + e.Message;
			}
			throw new Exception(message);
		}

		internal static int ParseInt(string text)
		{
			return int.Parse(text.Trim());
		}

		/// <summary>
		/// The mask walks down from the top byte to find the highest non-zero byte, and the result
		/// is written low byte first. For 0x1234 this gives {0x34, 0x12}; 0 gives {0}; a negative
		/// value keeps all four bytes.
		/// </summary>
		internal static byte[] IntToMinimalBytes(int x)
		{
			int bytes = 4;
			uint mask = 0xFF000000u;
			while (bytes > 1 && ((long)mask & x) == 0L)
			{
				bytes--;
				mask >>= 8;
			}

			byte[] b = new byte[bytes];
			for (int i = 0; i < bytes; i++)
			{
				b[i] = (byte)x;
				x >>= 8;
			}
			return b;
		}

		/// <summary>
		/// Unlike IntToMinimalBytes, the output is big-endian and capped at four bytes.
		/// IntToBytes(0x1234, 3) gives {0x00, 0x12, 0x34}.
		/// </summary>
		internal static byte[] IntToBytes(int x, int bytes)
		{
			bytes = Math.Min(bytes, 4);
			byte[] b = new byte[bytes];

			int i = 0;
			while (i < bytes)
			{
				b[bytes - i++ - 1] = (byte)(x & 0xff);
				x >>= 8;
			}
			return b;
		}

		internal static int ReadUnsignedInt(byte[] b, int offset, int length)
		{
			// The length is limited to four bytes and to what remains after offset, so a short
			// array is read only up to its end.
			length = Math.Min(length, 4);
			length = Math.Min(length, b.Length - offset);

			int value = 0;
			for (int i = offset; i < offset + length; i++)
			{
				value = (value << 8) | (b[i] & 0xff);
			}
			return value;
		}


		#region Hex As Array Routines
		internal static string FormatHexByte(int value)
		{
			try
			{
				// The result is always two uppercase characters: 10 gives "A", padded to "0A".
				// Longer output keeps its first two characters, so -1 ("FFFFFFFF") gives "FF" and
				// 0x1AB gives "1A".
				string hex = FormatIntAsString(value).ToUpper();
				if (hex.Length > 2)
					return SubstringRange(hex, 0, 2);
				if (hex.Length < 2)
					return "0" + hex;
				return hex;
			}
			catch (Exception)
			{
				throw new Exception("Invalid argument.");
			}
		}

		internal static string BytesToHexString(byte[] b)
		{
			return JoinHexBytes(b, " ");
		}

		/// <summary>
		/// A separator goes only between bytes: {0x0A, 0xFF} with " " gives "0A FF".
		/// </summary>
		internal static string JoinHexBytes(byte[] b, string separator)
		{
			if (b == null)
				return EmptyString;

			TextBuffer str = new TextBuffer();
			for (int i = 0; i < b.Length; i++)
			{
				str.Append(FormatHexByte(b[i]));
				if (i < b.Length - 1)
					str.Append(separator);
			}
			return str.ToString();
		}
		#endregion

		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			// Two nulls count as equal, but a null never equals an empty array.
			if (first == null && second == null)
				return true;

			if (first == null || second == null || first.Length != second.Length)
				return false;

			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// CR, LF, CRLF and LFCR each become one CRLF, so "\n\n" stays two breaks while "\r\n"
		/// stays one. A run of spaces and tabs collapses to one space, and whitespace at the very
		/// start or right after a line break is dropped. For example, "a \t b" gives "a b". Setting
		/// previous to '\0' after a whitespace character makes the rest of the run skip, and also
		/// clears a pending CR or LF pairing.
		/// </summary>
		internal static string NormalizeLineEndings(string text)
		{
			TextBuffer result = new TextBuffer();
			char previous = '\0';

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '\n':
						if (previous == '\r')
						{
							previous = '\0';
							continue;
						}
						result.Append("\r\n");
						break;
					case '\r':
						if (previous == '\n')
						{
							previous = '\0';
							continue;
						}
						result.Append("\r\n");
						break;
					case '\t':
					case ' ':
						if (!(previous == '\n' || previous == '\r' || previous == '\0'))
						{
							result.Append(' ');
						}
						previous = '\0';
						continue;
					default:
						result.Append(c);
						break;
				}
				previous = c;
			}
			return result.ToString();
		}

		public static int RoundUpToMultiple(int value, int multiple)
		{
			// An exact multiple stays, e.g. 16 with multiple 8 gives 16 and 17 gives 24;
			// multiple 0 throws DivideByZeroException.
			return value + (multiple - value % multiple) % multiple;
		}

		public static string JoinStrings(string separator, string[] values)
		{
			return JoinStringRange(separator, values, 0, values != null ? values.Length : 0);
		}

		public static string JoinStringRange(string separator, string[] values, int start, int count)
		{
			if (values == null)
				return EmptyString;

			// count is the number of items after start; it becomes the end index of the loop.
			count = start + Math.Min(count, values.Length - start);
			int first = start;
			TextBuffer result = new TextBuffer();
			for (; start < count; start++)
			{
				// No separator is added before the first item of the range.
				if (start != first)
					result.Append(separator);
				result.Append(values[start]);
			}
			return result.ToString();
		}

		public static string[] SplitString(string text, string delimiters, bool trim, bool keepEmpty)
		{
			if (text == null || text.Length == 0)
				return new string[0];

			char[] chars = text.ToCharArray();
			char[] delims = delimiters.ToCharArray();
			ArrayList parts = new ObjectList();
			int start = 0;

			// Each character is checked against every delimiter character, and a match closes the
			// current piece. "a,,b," with keepEmpty gives {"a", "", "b"}: the empty middle piece
			// is kept, while trim strips whitespace only from pieces that end at a delimiter.
			for (int pos = 0; pos < chars.Length; pos++)
			{
				for (int d = 0; d < delims.Length; d++)
				{
					if (chars[pos] == delims[d])
					{
						int first = start;
						int last = pos;
						if (trim)
						{
							while (first < last && char.IsWhiteSpace(chars[first]))
								first++;
							while (first < last && char.IsWhiteSpace(chars[last - 1]))
								last--;
						}
						if (!(first == last && !keepEmpty))
							parts.Add(SubstringRange(text, first, last));
						start = pos + 1;
						break;
					}
				}
			}

			// The text after the last delimiter is added untrimmed and only when non-empty, so a
			// trailing delimiter never produces a final empty item.
			if (start < text.Length)
				parts.Add(SubstringFrom(text, start));

			return (string[])parts.ToArray(typeof(string));
		}

		public static string[] SplitStringNoEmpty(string text, string delimiters, bool trim)
		{
			return SplitString(text, delimiters, trim, false);
		}

		public static string[] SplitStringArray(string text, string delimiters)
		{
			return SplitStringNoEmpty(text, delimiters, false);
		}

		public static int IndexOfObject(object[] data, object value)
		{
			for (int i = 0; i < data.Length; i++)
			{
				// object.Equals is used, so a null value matches a null element.
				if (object.Equals(value, data[i]))
					return i;
			}
			return -1;
		}

		public static bool ContainsObject(object[] data, object value)
		{
			return IndexOfObject(data, value) >= 0;
		}

		public static bool ContainsInBoth(object[] first, object[] second, object value)
		{
			return ContainsObject(first, value) && ContainsObject(second, value);
		}

		public static string GetFirstChar(string text)
		{
			// Only the first character is uppercased, and the rest is kept as is.
			return SubstringRange(text, 0, 1).ToUpper() + SubstringFrom(text, 1);
		}

		public static long ParseLongDecimal(string text)
		{
			return ParseLongWithBase(text, 10);
		}

		public static long ParseLongWithBase(string text, int radix)
		{
			// Radix 16 selects hex parsing; any other radix is parsed as plain decimal.
			return long.Parse(text, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer);
		}

		public static char CharAt(TextBuffer buffer, int index)
		{
			return buffer.CharAt(index);
		}

		/// <summary>
		/// End is exclusive and is turned into a length for Substring.
		/// </summary>
		public static string SubstringOf(TextBuffer buffer, int start, int end)
		{
			return buffer.Substring(start, end - start);
		}

		public static string TailFrom(TextBuffer buffer, int start)
		{
			return SubstringOf(buffer, start, buffer.Length);
		}

		public static string SubstringFrom(string text, int start)
		{
			return text.Substring(start);
		}

		public static string SubstringRange(string text, int start, int end)
		{
			return text.Substring(start, end - start);
		}

		public static bool EqualsIgnoreCase(string first, string second)
		{
			return CompareIgnoreCase(first, second) == 0;
		}

		public static int CompareStrings(string first, string second)
		{
			return string.CompareOrdinal(first, second);
		}

		public static int CompareIgnoreCase(string first, string second)
		{
			return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
		}

		internal static string DecodeWithEncoding(byte[] b, int offset, int length, string encoding)
		{
			// With no name, decoding falls back to DefaultCharset (US-ASCII), whereas
			// EncodeWithEncoding falls back to UTF-8.
			if (encoding == null || encoding.Length == 0)
				encoding = DefaultCharset;

			return Encoding.GetEncoding(encoding).GetString(b, offset, length);
		}

		internal static string DecodeNamed(byte[] b, string encoding)
		{
			return DecodeWithEncoding(b, 0, b.Length, encoding);
		}

		internal static string DecodeUtf8(byte[] b)
		{
			return DecodeDefault(b, 0, b.Length);
		}

		/// <summary>
		/// Despite its name, this supplies the UTF-8 encoding used by DecodeDefault and EncodeUtf8.
		/// </summary>
		internal static Encoding GetOsMajorVersion()
		{
			return Encoding.UTF8;
		}

		internal static string DecodeDefault(byte[] b, int offset, int length)
		{
			return GetOsMajorVersion().GetString(b, offset, length);
		}

		internal static string DecodePlatform(byte[] b)
		{
			return DecodePlatformRange(b, 0, b.Length);
		}

		internal static string DecodePlatformRange(byte[] b, int offset, int length)
		{
			// Windows CE decodes as US-ASCII, and every other platform as ISO-8859-1.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return DecodeWithEncoding(b, offset, length, AsciiName);
			else
				return DecodeWithEncoding(b, offset, length, Latin1Name);
		}

		internal static string DecodeTrimNul(byte[] b)
		{
			if (b == null)
				return EmptyString;

			// Only one trailing zero byte is dropped; earlier zeros stay in the decoded Latin-1
			// text.
			if (b.Length > 0 && b[b.Length - 1] == 0)
			{
				// String may be terminated by trailing zero - don't copy that byte:
				return DecodeRange(b, 0, b.Length - 1);
			}

			return DecodeRange(b, 0, b.Length);
		}

		internal static string DecodeRange(byte[] b, int offset, int length)
		{
			return Encoding.GetEncoding(Latin1Name).GetString(b, offset, length);
		}

		internal static byte[] EncodeWithEncoding(string text, string encoding)
		{
			if (encoding == null || encoding.Length == 0)
				return EncodeUtf8(text);

			return Encoding.GetEncoding(encoding).GetBytes(text);
		}

		internal static byte[] EncodeUtf8(string text)
		{
			return GetOsMajorVersion().GetBytes(text);
		}

		internal static byte[] EncodePlatform(string text)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return EncodeWithEncoding(text, AsciiName);
			else
				return EncodeWithEncoding(text, Latin1Name);
		}

		internal static byte[] EncodeLatin1(string text)
		{
			return Encoding.GetEncoding(Latin1Name).GetBytes(text);
		}

		internal static string FormatIntAsString(int value)
		{
			return value.ToString("X");
		}

		internal static long ParseHexLong(string text)
		{
			return long.Parse(text, NumberStyles.HexNumber);
		}

		internal static long ParseHexLongStrict(string text)
		{
			return long.Parse(text, NumberStyles.HexNumber);
		}

		internal static char[] ToCharArray(string text)
		{
			// A '\0' terminator is appended, so "ab" gives {'a', 'b', '\0'}.
			return (text + "\0").ToCharArray();
		}

		public static short ReadInt16(byte[] b, int offset)
		{
			// The cast keeps the low 16 bits, so {0xFF, 0xFE} gives -2.
			return (short)ReadBigEndianRange(b, offset, 2);
		}

		public static short ReadInt16First(byte[] b)
		{
			return ReadInt16(b, 0);
		}

		public static int ReadInt32(byte[] b, int offset)
		{
			return (int)ReadBigEndianRange(b, offset, 4);
		}

		public static int ReadInt32First(byte[] b)
		{
			return ReadInt32(b, 0);
		}

		public static long ReadInt64(byte[] b, int offset)
		{
			return ReadBigEndianRange(b, offset, 8);
		}

		public static long ReadInt64First(byte[] b)
		{
			return ReadInt64(b, 0);
		}

		public static long ReadBigEndianRange(byte[] b, int offset, int length)
		{
			long value = 0L;
			// Reading stops at the end of the array, so b = {1, 2} read from offset 1 with length
			// 4 gives 0x02.
			while (length > 0 && offset < b.Length)
			{
				value = (value << 8) | (b[offset++] & 0xff);
				length--;
			}
			return value;
		}

		public static long ReadBigEndianEnd(byte[] b, int offset, int length)
		{
			long value = 0L;
			// Bytes are taken from the last position backwards, so the last byte ends up most
			// significant: {0x12, 0x34} gives 0x3412. If the range runs past the array, the loop
			// never starts and 0 is returned.
			while (length > 0 && offset + length <= b.Length)
			{
				value = (value << 8) | (b[offset + length - 1] & 0xff);
				length--;
			}
			return value;
		}

		public static byte[] GetInt16Bytes(short x)
		{
			return GetBytesOfSize(x, 2);
		}

		public static byte[] GetInt32Bytes(int x)
		{
			return GetBytesOfSize(x, 4);
		}

		public static byte[] GetInt64Bytes(long x)
		{
			return GetBytesOfSize(x, 8);
		}

		public static byte[] GetBytesOfSize(long x, int bytes)
		{
			byte[] b = new byte[bytes];
			WriteBigEndian(x, b, 0, bytes);
			return b;
		}

		public static byte[] GetBytesLittleEndian(long x, int bytes)
		{
			byte[] b = new byte[bytes];
			WriteLittleEndian(x, b, 0, bytes);
			return b;
		}

		public static void WriteInt16(short x, byte[] b, int offset)
		{
			WriteBigEndian((long)x, b, offset, 2);
		}

		public static void WriteInt32(int x, byte[] b, int offset)
		{
			WriteBigEndian((long)x, b, offset, 4);
		}

		public static void WriteInt64(long x, byte[] b, int offset)
		{
			WriteBigEndian(x, b, offset, 8);
		}

		public static void WriteBigEndian(long x, byte[] b, int offset, int length)
		{
			// The low byte is written at the last position, moving backwards. Shifting the long
			// keeps its sign, so a short -2 written in two bytes gives {0xFF, 0xFE}, and
			// 0x01020304 in four bytes gives {1, 2, 3, 4}.
			for (int i = offset + length - 1; i >= offset; i--)
			{
				b[i] = (byte)(x & 0xffL);
				x >>= 8;
			}
		}

		public static void WriteLittleEndian(long x, byte[] b, int offset, int length)
		{
			int last = offset + length - 1;
			// The low byte goes first, so 0x0102 in two bytes gives {0x02, 0x01}.
			for (int i = offset; i <= last; i++)
			{
				b[i] = (byte)(x & 0xffL);
				x >>= 8;
			}
		}

		public static string JoinWithSeparator(string[] values, string separator)
		{
			TextBuffer result = new TextBuffer();
			for (int i = 0; i < values.Length; i++)
			{
				// The separator goes only between items, never after the last one.
				result.Append(values[i] + (i < values.Length - 1 ? separator : ""));
			}
			return result.ToString();
		}

		public ByteConverter()
		{
		}


		/// <summary>
		/// Static initializers run in textual order. The name fields must stay above DefaultCharset
		/// and the certificate markers, because EncodePlatform reads AsciiName or Latin1Name, and a
		/// field not yet assigned would reach Encoding.GetEncoding as null.
		/// </summary>
		internal static string Utf8Name = "UTF-8";
		internal static string EmptyString2 = EmptyString;
		internal static string AsciiName = "US-ASCII";
		internal static string Latin1Name = "ISO-8859-1";
		internal static string Iso2022JpName = "ISO-2022-JP";
		internal static string ShiftJisName = "SJIS";

		internal static string DefaultEncodingName = EmptyString2;
		internal static string DefaultCharset = AsciiName;

		/// <summary>
		/// The marker bytes are built once, at class load, with the platform-dependent encoding
		/// chosen in EncodePlatform.
		/// </summary>
		internal static byte[] BeginCertificateMarker = EncodePlatform("-----BEGIN CERTIFICATE-----");
		internal static byte[] EndCertificateMarker = EncodePlatform("-----END CERTIFICATE-----");
	}
	#endregion

}
