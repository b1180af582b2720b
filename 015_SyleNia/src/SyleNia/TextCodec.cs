/*
 * Converts between strings, byte arrays and integers: charset-based encoding and decoding, big-
 * and little-endian integer packing and reading, hex formatting, string splitting and joining,
 * line-ending cleanup and header unfolding. Transcoder forwards to TextCodec's EncodeWithCharset
 * and DecodeWithCharset. A null or empty charset falls back to code page 0 when encoding and to
 * DefaultName when decoding. The only shared state is the static charset-name fields. Static
 * initializers run in declaration order, and EncodeSystem reads AsciiName and Latin1Name while the
 * certificate markers are built, so those names must stay declared above the markers.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace SyleNia
{
	/// <summary>
	/// Utility functions for converting between Strings and other types.
	/// </summary>
	internal sealed class TextCodec : ProtocolConstants
	{
		internal const int Unset = 0;
		internal const int Partial = 1;
		internal const int Complete = 2;

		/// <summary>
		/// The charset names below feed DecodeBytes, EncodeWithCharset and the System helpers.
		/// DefaultName and BlankText copy fields declared above them, so moving those lines below
		/// their sources would leave them null.
		/// </summary>
		internal static string Utf8Name = "UTF-8";
		internal static string EmptyText = EmptyString;
		internal static string AsciiName = "US-ASCII";
		internal static string Latin1Name = "ISO-8859-1";
		internal static string JisName = "ISO-2022-JP";
		internal static string ShiftJisName = "SJIS";
		internal static string BlankText = EmptyText;
		internal static string DefaultName = AsciiName;

		/// <summary>
		/// Built at type initialization through EncodeSystem, which reads AsciiName and Latin1Name;
		/// those fields are declared earlier and are therefore already set.
		/// </summary>
		internal static byte[] CertBeginMarker = EncodeSystem("-----BEGIN CERTIFICATE-----");

		internal static byte[] CertEndMarker = EncodeSystem("-----END CERTIFICATE-----");

		/// <summary>
		/// The &amp; with 4294967295L keeps only the low 32 bits of the quotient, so the result
		/// always lies in 0..4294967295.
		/// </summary>
		public static long UnixTimeSeconds()
		{ long seconds = ArrayUtil.m() / 1000L & 4294967295L;
			return seconds; }

		public static string AsCharSequence(string text)
		{ object result = null == text ? EmptyString : text;
			return (string)result; }

		/// <summary>
		/// Returns the same array instance when it is not null; unlike EnsureNonNullBytes it makes
		/// no copy.
		/// </summary>
		public static byte[] NullToEmptyBytes(byte[] data)
		{ object result = null == data ? EmptyBytes : data;
			return (byte[])result; }

		public static string NullToEmptyString(string text)
		{ object result = null == text ? EmptyString : text;
			return (string)result; }

		/// <summary>
		/// Always hands back a fresh array for non-null input, so the caller can modify the result
		/// without touching the source.
		/// </summary>
		public static byte[] EnsureNonNullBytes(byte[] data)
		{ object result = null == data ? EmptyBytes : CopyRange(data, 0, data.Length);
			return (byte[])result; }

		/// <summary>
		/// Clamps instead of throwing. With a length-10 array, offset 8 and count 5 give count 2;
		/// offset -3 becomes 0; offset 12 becomes 10 and the count becomes 0, giving an empty copy.
		/// </summary>
		public static byte[] SafeSlice(byte[] data, int offset, int count) { object result;if(null == data) {result = EmptyBytes;} else {if(offset < 0) {offset = 0;} else if(offset > data.Length) {offset = data.Length;} if(count < 0) {count = 0;} if(offset + count > data.Length) {count = data.Length - offset;} result = CopyRange(data, offset, count);} return (byte[])result; }

		private static byte[] CopyRange(byte[] data, int offset, int count)
		{ object result = new byte[count];
			Array.Copy(data, offset, (byte[])result, 0, count);
			return (byte[])result; }

		internal static byte[] GetBytesOrEmpty(string text)
		{ object result = null == text ? EmptyBytes : EncodeDefault(text);
			return (byte[])result; }

		/// <summary>
		/// Scans back to the last character that is neither CR nor LF and keeps the text up to it,
		/// followed by exactly one NewLine. "abc\r\n\r\n" becomes "abc" plus NewLine. Null, empty
		/// or all-newline text gives EmptyString.
		/// </summary>
		internal static string TrimTrailingNewlines(string text)
		{ string result = EmptyString;if(null != text && 0 != text.Length) {for(int index = text.Length - 1; index >= 0; --index) {if(text[index] != '\r' && text[index] != '\n') {result = Slice(text, 0, index + 1) + NewLine;break;}}} return result; }

		/// <summary>
		/// Finds the line that starts with name followed by ": ", either at the very start or right
		/// after a NewLine. An IndexOf miss gives -1 + 2 = 1, which is why start 1 means not found.
		/// The value is read to the end of the line. Following lines that begin with a space or tab
		/// are appended as continuations, keeping their leading whitespace but dropping the line
		/// break between them.
		/// </summary>
		internal static string UnfoldHeader(string headers, string name)
		{ string source = (string)(object)Win32ServiceMonitor.NormalizeDirectory(headers, 766, 760); name = (string)(object)Win32ServiceMonitor.NormalizeDirectory(name, 766, 760) + ": ";int start = source.StartsWith(name) ? 0 : source.IndexOf(NewLine + name) + 2;if(start != -1 && start != 1) {start += name.Length;StringBuilderWrapper builder = new StringBuilderWrapper();int lineEnd;do {lineEnd = source.IndexOf(NewLine, start);builder.AppendString(-1 == lineEnd ? SubstringFrom(source, start) : Slice(source, start, lineEnd));start = lineEnd + 2;} while(-1 != lineEnd && lineEnd + 2 < source.Length && (source[lineEnd + 2] == ' ' || source[lineEnd + 2] == '\t'));return builder.ToString();}return EmptyString; }

		/// <summary>
		/// Any parse failure, including null input, yields 0, so a result of 0 cannot be told apart
		/// from the text "0".
		/// </summary>
		internal static int TryParseInt(string text)
		{ try {return int.Parse(text);} catch(Exception) {return 0;} }

		/// <summary>
		/// Little-endian puts the first byte lowest: {0x01, 0x02} gives 0x0201. Big-endian shifts
		/// each byte in from the right: {0x01, 0x02} gives 0x0102.
		/// </summary>
		internal static int ReadIntBytes(byte[] data, int offset, int count, bool littleEndian)
		{ int value = 0;if(littleEndian) {for(int index = 0; index < count; index++) {value |= (data[offset++] & 255) << 8 * index;}} else {while(count-- > 0) {value = value << 8 | data[offset++] & 255;}}return value; }

		internal static int ReadBigEndianInt(byte[] data, int offset, int count)
		{ return ReadIntBytes(data, offset, count, false); }

		/// <summary>
		/// Unlike ReadBigEndianValue, this does not stop at the end of the array. For a count above
		/// 8, earlier bytes are shifted out of the top.
		/// </summary>
		internal static long ReadBigEndianLong(byte[] data, int offset, int count)
		{ long value = 0L;for(; count-- > 0; ) {value = value << 8 | (long)(data[offset++] & 255);}return value; }

		/// <summary>
		/// Zero is accepted. A negative number throws with the first message, and a parse failure
		/// throws with the parser's own message.
		/// </summary>
		internal static int ParsePositiveInt(string text)
		{ string message = "Invalid argument: could parse a positive integer value from \"" + text + "\".";try {int value = int.Parse(text);if(value >= 0) {return value;}} catch(Exception ex) {message = "Error parsing positive integer: " + ex.Message;}throw new Exception(message); }

		internal static int ParseIntValue(string text)
		{ return int.Parse(ToStringValue.f(text, 'ɽ', 637)); }

		/// <summary>
		/// Drops leading zero bytes from the top but keeps at least one byte, then writes
		/// little-endian. 0x1234 gives length 2, {0x34, 0x12}. 0 gives {0x00}, and a negative value
		/// keeps all 4 bytes.
		/// </summary>
		internal static byte[] IntToMinimalBytes(int value)
		{ int length = 4;for(uint mask = 4278190080; length > 1 && (value & mask) == 0; mask >>= 8) {--length;}byte[] bytes = new byte[length];for(int index = 0; index < length; index++) {bytes[index] = (byte)value;value >>= 8;}return bytes; }

		/// <summary>
		/// Writes the low length bytes big-endian, with length capped at 4: 0x1234 with length 3
		/// gives {0x00, 0x12, 0x34}.
		/// </summary>
		internal static byte[] IntToBytes(int value, int length)
		{ length = Math.Min(length, 4);byte[] bytes = new byte[length];for(int index = 0; index < length; ++index) {bytes[length - index - 1] = (byte)(value & 255);value >>= 8;}return bytes; }

		/// <summary>
		/// The count is limited to 4 and to the bytes left after offset, so reading 4 bytes at
		/// offset 3 of a 5-byte array reads only 2.
		/// </summary>
		internal static int ReadUnsignedInt(byte[] data, int offset, int count)
		{ count = Math.Min(count, 4);count = Math.Min(count, data.Length - offset);int value = 0;for(int index = offset; index < offset + count; index++) {value = value << 8 | data[index] & 255;}return value; }

		/// <summary>
		/// Pads to two digits or keeps the first two of a longer hex string. 10 gives "0A". 0x1AB
		/// gives "1A". -1 formats as "FFFFFFFF" and gives "FF".
		/// </summary>
		internal static string FormatHexByte(int value)
		{ try {string hex = FormatHex(value).ToUpper();if(hex.Length > 2) {return Slice(hex, 0, 2);}if(hex.Length < 2) {return "0" + hex;}return hex;} catch(Exception) {throw new Exception("Invalid argument.");} }

		internal static string ToHexString(byte[] data)
		{ return JoinHex(data, " "); }

		/// <summary>
		/// Places the separator only between bytes: {0x0A, 0xFF} with " " gives "0A FF". Null gives
		/// EmptyString.
		/// </summary>
		internal static string JoinHex(byte[] data, string separator)
		{ string result;if(null == data) {result = EmptyString;} else {StringBuilderWrapper builder = new StringBuilderWrapper();for(int index = 0; index < data.Length; index++) {builder.AppendString(FormatHexByte(data[index]));if(index < data.Length - 1) {builder.AppendString(separator);}}result = builder.ToString();}return result; }

		/// <summary>
		/// Two nulls count as equal; exactly one null, or a length mismatch, counts as unequal.
		/// </summary>
		internal static bool BytesEqual(byte[] first, byte[] second)
		{ if(first == null && second == null) {return true;}if(first == null || second == null || first.Length != second.Length) {return false;}for(int index = 0; index < first.Length; ++index) {if(first[index] != second[index]) {return false;}}return true; }

		/// <summary>
		/// Each CR, LF, CRLF or LFCR becomes one "\r\n". A run of spaces and tabs collapses to one
		/// space. Whitespace at the start of the text or right after a line break is dropped,
		/// because previous is '\0' or a newline there. "a  b\n  c" becomes "a b\r\nc".
		/// </summary>
		internal static string NormalizeLineEndings(string text)
		{ StringBuilderWrapper builder = new StringBuilderWrapper();char previous = '\0';for(int index = 0; index < text.Length; ++index) {char current = text[index];switch(current) {case '\n':if('\r' == previous) {previous = '\0';continue;}builder.AppendString("\r\n");break;case '\r':if('\n' == previous) {previous = '\0';continue;}builder.AppendString("\r\n");break;case '\t':case ' ':if(previous != '\n' && previous != '\r' && previous != '\0') {builder.AppendChar(' ');}previous = '\0';continue;default:builder.AppendChar(current);break;}previous = current;}return builder.ToString(); }
		/// <summary>
		/// A value already a multiple stays: 8 with multiple 4 gives 8, 9 gives 12. A multiple of
		/// 0 throws.
		/// </summary>
		public static int RoundUpToMultiple(int value, int multiple)
		{ int result = value + (multiple - value % multiple) % multiple;return result; }
		/// <summary>
		/// A null array passes end 0, and JoinRange returns EmptyString for it anyway.
		/// </summary>
		public static string JoinStrings(string separator, string[] items)
		{ object result = JoinRange(separator, items, 0, null != items ? items.Length : 0);return (string)result; }
		/// <summary>
		/// end is clamped to items.Length. A separator goes before every item except index 0.
		/// </summary>
		public static string JoinRange(string separator, string[] items, int start, int end)
		{ string result;if(null == items) {result = EmptyString;} else {end = Math.Min(end, items.Length);StringBuilderWrapper builder = new StringBuilderWrapper();for(int index = start; index < end; index++) {if(start != index) {builder.AppendString(separator);}builder.AppendString(items[index]);}result = builder.ToString();}return result; }
		/// <summary>
		/// At each delimiter the segment since the last one is optionally trimmed of characters
		/// ConnectionHelper.IsSeparator accepts, and is kept if it is non-empty or keepEmpty is
		/// set. The text after the last delimiter is added untrimmed. A trailing delimiter adds no
		/// empty part: "a,,b," with keepEmpty gives "a", "", "b"; without it, "a", "b".
		/// </summary>
		public static string[] SplitString(string text, string separators, bool trim, bool keepEmpty)
		{ string[] result;if(null == text || text.Length == 0) {result = new string[0];}else {char[] chars = text.ToCharArray();char[] delimiters = separators.ToCharArray();ArrayList parts = new ObjectList();int start = 0;for(int position = 0; position < chars.Length; ++position) {for(int delimiter = 0; delimiter < delimiters.Length; ++delimiter) {if(chars[position] == delimiters[delimiter]) {int first = start, last = position;if(trim) {while(first < last && ConnectionHelper.IsSeparator(chars[first], 'Ƈ', 475)) {first++;}while(first < last && ConnectionHelper.IsSeparator(chars[last - 1], 'ɋ', 535)) {last--;}}if(first != last || keepEmpty) {parts.Add(Slice(text, first, last));}start = position + 1;break;}}}if(start < text.Length) {parts.Add(SubstringFrom(text, start));}result = (string[])parts.ToArray(typeof(string));}return result; }
		public static string[] SplitFiltered(string text, string separators, bool trim)
		{ return SplitString(text, separators, trim, false); }
		public static string[] SplitSimple(string text, string separators)
		{ return SplitFiltered(text, separators, false); }
		/// <summary>
		/// object.Equals lets a null item match a null element; the first match wins.
		/// </summary>
		public static int IndexOfItem(object[] items, object item)
		{ for(int index = 0; index < items.Length; ++index) {if(object.Equals(item, items[index])) {return index;}}return -1; }
		public static bool ContainsItem(object[] items, object item)
		{ return IndexOfItem(items, item) >= 0; }
		public static bool ContainsInBoth(object[] first, object[] second, object item)
		{ return ContainsItem(first, item) && ContainsItem(second, item); }
		/// <summary>
		/// Upper-cases the first character and keeps the rest: "abc" gives "Abc". The text needs at
		/// least one character for Slice to succeed.
		/// </summary>
		public static string MoveFirstCharToEnd(string text)
		{ object result = Slice(text, 0, 1).ToUpper() + SubstringFrom(text, 1);return (string)result; }
		public static long ParseLong(string text)
		{ return ParseLongRadix(text, 10); }
		/// <summary>
		/// Only radix 16 selects hex parsing; any other radix, such as 2 or 8, is parsed as decimal
		/// Integer style.
		/// </summary>
		public static long ParseLongRadix(string text, int radix)
		{ return Helpers.ParseLong(text, 16 == radix ? NumberStyles.HexNumber : NumberStyles.Integer, 538, 546); }
		public static char CharAt(StringBuilderWrapper builder, int index)
		{ return builder.CharAt(index); }
		public static string SubstringOf(StringBuilderWrapper builder, int start, int end)
		{ object result = builder.Substring(start, end - start);return (string)result; }
		public static string ToStringFrom(StringBuilderWrapper builder, int start)
		{ return SubstringOf(builder, start, builder.Length); }
		public static string SubstringFrom(string text, int start)
		{ object result = text.Substring(start);return (string)result; }
		/// <summary>
		/// end is exclusive: Slice("hello", 1, 3) gives "el".
		/// </summary>
		public static string Slice(string text, int start, int end)
		{ object result = text.Substring(start, end - start);return (string)result; }

		public static bool EqualsIgnoreCase(string first, string second)
		{return 0 == CompareIgnoreCase(first, second);}

		public static int IndexOfText(string text, string value)
		{return FileInfoNode.CompareStrings(text, value, 804, '̱');}

		/// <summary>
		/// Ordinal comparison, so no culture rules apply. Under string.Compare, null equals null
		/// and sorts before any string.
		/// </summary>
		public static int CompareIgnoreCase(string first, string second)
		{return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);}

		/// <summary>
		/// A null or empty charset falls back to DefaultName, which is US-ASCII. An unknown name
		/// makes Encoding.GetEncoding throw.
		/// </summary>
		internal static string DecodeBytes(byte[] data, int offset, int count, string charset)
		{ if(null == charset || charset.Length == 0) {charset = DefaultName;}
			Encoding encoding = Encoding.GetEncoding(charset);
			return encoding.GetString(data, offset, count); }

		internal static string DecodeWithCharset(byte[] data, string charset)
		{ object result = DecodeBytes(data, 0, data.Length, charset);
			return (string)result; }

		internal static string DecodeDefault(byte[] data)
		{ object result = DecodeDefaultRange(data, 0, data.Length);
			return (string)result; }

		/// <summary>
		/// Requests code page 0, which .NET resolves to the runtime's default encoding; the name of
		/// this method does not describe what it returns.
		/// </summary>
		internal static Encoding GetDotNetVersionLabel()
		{ object encoding = Encoding.GetEncoding(0);
			return (Encoding)encoding; }

		internal static string DecodeDefaultRange(byte[] data, int offset, int count)
		{ object result = GetDotNetVersionLabel().GetString(data, offset, count);
			return (string)result; }

		internal static string DecodeSystem(byte[] data)
		{ object result = DecodeSystemRange(data, 0, data.Length);
			return (string)result; }

		/// <summary>
		/// Windows CE decodes as ASCII and every other platform as ISO-8859-1, which maps each byte
		/// to one character.
		/// </summary>
		internal static string DecodeSystemRange(byte[] data, int offset, int count)
		{ object result;if(Environment.OSVersion.Platform == PlatformID.WinCE) {result = DecodeBytes(data, offset, count, AsciiName);} else {result = DecodeBytes(data, offset, count, Latin1Name);}return (string)result; }

		/// <summary>
		/// Only one trailing zero byte is removed: {0x41, 0, 0} decodes its first two bytes.
		/// </summary>
		internal static string DecodeNullTerminated(byte[] data)
		{ object result;if(null != data && data.Length > 0 && 0 == data[data.Length - 1]) {result = DecodeSegment(data, 0, data.Length - 1);} else {result = DecodeSegment(data, 0, data.Length);}return (string)result; }

		internal static string DecodeSegment(byte[] data, int offset, int count)
		{ Encoding encoding = WrappedEncoding.GetDefaultEncoding('$', 46);
			object result = encoding.GetString(data, offset, count);
			return (string)result; }

		/// <summary>
		/// An empty or null charset uses code page 0 through EncodeDefault rather than DefaultName,
		/// so encoding and decoding fall back differently.
		/// </summary>
		internal static byte[] EncodeWithCharset(string text, string charset)
		{ object result;if(null == charset || charset.Length == 0) {result = EncodeDefault(text);} else {Encoding encoding = Encoding.GetEncoding(charset);result = encoding.GetBytes(text);}return (byte[])result; }

		internal static byte[] EncodeDefault(string text)
		{ object result = GetDotNetVersionLabel().GetBytes(text);
			return (byte[])result; }

		internal static byte[] EncodeSystem(string text)
		{ object result;if(Environment.OSVersion.Platform == PlatformID.WinCE) {result = EncodeWithCharset(text, AsciiName);} else {result = EncodeWithCharset(text, Latin1Name);}return (byte[])result; }

		internal static byte[] EncodeText(string text)
		{ object result = WrappedEncoding.GetDefaultEncoding('Ϥ', 1006).GetBytes(text);
			return (byte[])result; }

		internal static string FormatHex(int value)
		{ object result = value.ToString("X");
			return (string)result; }

		internal static long ParseHexLong(string text)
		{ return SocketSession.ParseNumber(text, NumberStyles.HexNumber, 393, 460); }

		internal static long ParseHexNumber(string text)
		{ long value = Helpers.ParseLong(text, NumberStyles.HexNumber, 276, 300);
			return value; }

		/// <summary>
		/// Appends a '\0' terminator: "ab" gives {'a', 'b', '\0'}. Null text gives {'\0'} because
		/// null + "\0" is "\0".
		/// </summary>
		internal static char[] SplitToChars(string text)
		{ object result = (text + "\0").ToCharArray();
			return (char[])result; }

		/// <summary>
		/// The cast keeps the low 16 bits, so {0xFF, 0xFE} reads 0xFFFE and becomes -2.
		/// </summary>
		public static short ReadInt16At(byte[] data, int offset)
		{ short value = (short)ReadBigEndianValue(data, offset, 2);
			return value; }

		public static short ReadInt16(byte[] data)
		{ short value = ReadInt16At(data, 0);
			return value; }

		public static int ReadInt32At(byte[] data, int offset)
		{ int value = (int)ReadBigEndianValue(data, offset, 4);
			return value; }

		public static int ReadInt32(byte[] data)
		{ int value = ReadInt32At(data, 0);
			return value; }

		public static long ReadInt64At(byte[] data, int offset)
		{ long value = ReadBigEndianValue(data, offset, 8);
			return value; }

		public static long ReadInt64(byte[] data)
		{ long value = ReadInt64At(data, 0);
			return value; }

		/// <summary>
		/// Stops at the end of the array, so a short buffer yields fewer bytes instead of throwing:
		/// 4 bytes requested with 2 left reads only those 2.
		/// </summary>
		public static long ReadBigEndianValue(byte[] data, int offset, int count)
		{ long value = 0L;for(; count > 0 && offset < data.Length; count--) {value = value << 8 | (long)(data[offset++] & 255);}return value; }

		/// <summary>
		/// Walks from the last byte back to offset, so the bytes are read little-endian: {0x01,
		/// 0x02} gives 0x0201. If offset + count passes the array's end, the loop never runs and 0
		/// is returned.
		/// </summary>
		public static long ReadBigEndianTail(byte[] data, int offset, int count)
		{ long value = 0L;for(; count > 0 && offset + count <= data.Length; count--) {value = value << 8 | (long)(data[offset + count - 1] & 255);}return value; }

		public static byte[] GetBytesInt16(short value)
		{ object result = GetBytesOfLength(value, 2);
			return (byte[])result; }

		public static byte[] GetBytesInt32(int value)
		{ object result = GetBytesOfLength(value, 4);
			return (byte[])result; }

		public static byte[] GetBytesInt64(long value)
		{ object result = GetBytesOfLength(value, 8);
			return (byte[])result; }

		/// <summary>
		/// Big-endian: GetBytesInt32(0x01020304) gives {1, 2, 3, 4}.
		/// </summary>
		public static byte[] GetBytesOfLength(long value, int length)
		{ object bytes = new byte[length];
			WriteBigEndian(value, (byte[])bytes, 0, length);
			return (byte[])bytes; }

		/// <summary>
		/// Writes through WriteLittleEndian, so 0x0102 with length 2 gives {0x02, 0x01}.
		/// </summary>
		public static byte[] GetBytesBigEndian(long value, int length)
		{ object bytes = new byte[length];
			WriteLittleEndian(value, (byte[])bytes, 0, length);
			return (byte[])bytes; }

		public static void WriteInt16(short value, byte[] buffer, int offset)
		{WriteBigEndian(value, buffer, offset, 2);}

		public static void WriteInt32(int value, byte[] buffer, int offset)
		{WriteBigEndian(value, buffer, offset, 4);}

		public static void WriteInt64(long value, byte[] buffer, int offset)
		{WriteBigEndian(value, buffer, offset, 8);}

		/// <summary>
		/// Fills from the last position backward with the low byte each time. The shift is
		/// arithmetic, so for a count above 8 a negative value fills the extra leading bytes with
		/// 0xFF.
		/// </summary>
		public static void WriteBigEndian(long value, byte[] buffer, int offset, int count)
		{ for(int index = offset + count - 1; index >= offset; index--) {buffer[index] = (byte)(value & 255);value >>= 8;}}

		public static void WriteLittleEndian(long value, byte[] buffer, int offset, int count)
		{ for(int index = offset; index < offset + count; index++) {buffer[index] = (byte)(value & 255);value >>= 8;}}

		/// <summary>
		/// A null element adds nothing because concatenation treats it as empty; the separator goes
		/// after every element except the last.
		/// </summary>
		public static string JoinWithSeparator(string[] items, string separator)
		{ StringBuilderWrapper builder = new StringBuilderWrapper();for(int index = 0; index < items.Length; index++) {builder.AppendString(items[index] + (index < items.Length - 1 ? separator : ""));}
			return builder.ToString(); }
	}

	/// <summary>
	/// Utility functions for converting between Strings and other types.
	/// </summary>
	internal sealed class Transcoder
	{
		/// <summary>
		/// Passing a null charset sends the text through EncodeDefault, which uses code page 0.
		/// </summary>
		public static byte[] GetDefaultBytes(string text)
		{ object result = TextCodec.EncodeWithCharset(text, null);
			return (byte[])result; }

		public static byte[] GetBytesFor(string text, string charset)
		{ object result = TextCodec.EncodeWithCharset(text, charset);
			return result as byte[]; }

		public static string GetStringFor(byte[] data, string charset)
		{ object result = TextCodec.DecodeWithCharset(data, charset);
			return (string)result; }

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)] internal struct Holder
		{internal string Payload;}
	}
}
