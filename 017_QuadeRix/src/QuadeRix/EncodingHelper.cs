/*
 * Static helpers that convert between text and bytes under named charsets, pack and unpack big-
 * and little-endian integers, format hex, split and join strings, and wrap or extract PEM-style
 * labelled blocks. Charset work goes through DecodeTextWithCharset and EncodeWithCharset, which
 * map aliases with ResolveCharsetName and rethrow any failure as ConnectionException; a null or
 * empty charset falls back to UTF-8 that does not throw on bad bytes. Each codec wrapper builds a
 * new MultiFormatCodec per call, configures it, runs it and turns a ConnectionException into
 * EmptyBytes, so a failure reaches callers as an empty array. BuildPemBlock and ParsePemBlock form
 * the PEM pair, with marker bytes encoded in the platform charset.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace QuadeRix
{
/// <summary>
/// Derives from EdiConstants2, which supplies the EmptyBytes, CrLfBytes and NewLine members used
/// throughout.
/// </summary>
internal class EncodingHelper : EdiConstants2
{
	/// <summary>The part of a text from a start index to its end.</summary>
	internal static string SubstringFrom2(string text, int start)
	{
		return text.Substring(start);
	}

	/// <summary>The part of a text from a start index up to (not including) an end index.</summary>
	internal static string Substring2(string text, int start, int end)
	{
		return text.Substring(start, end - start);
	}

	internal const string Utf8Charset = "UTF-8";
	internal const string EmptyText = "utf-8";
	internal const string AsciiCharset = "US-ASCII";
	internal const string Latin1Charset = "ISO-8859-1";
	internal const string Iso2022JpCharset = "ISO-2022-JP";
	internal const string ShiftJisCharset = "SJIS";
	internal const string BlankText = "iso-8859-1";
	internal const string AsciiCharsetName = "US-ASCII";
	internal const int NoFlag = 0;
	internal const int SingleFlag = 1;
	internal const int DoubleFlag = 2;
	/// <summary>
	/// Built once with EncodePlatformText, so on WinCE the markers are encoded as US-ASCII and
	/// elsewhere as ISO-8859-1.
	/// </summary>
	internal static byte[] BeginCertificateMarker = EncodePlatformText("-----BEGIN CERTIFICATE-----");
	internal static byte[] EndCertificateMarker = EncodePlatformText("-----END CERTIFICATE-----");
	/// <summary>
	/// DetectCharset tries these in order and returns the first that round-trips, so data valid
	/// under several charsets reports the earliest entry.
	/// </summary>
	internal static string[] CharsetCandidates = new string[] { "ISO-2022-JP", Utf8Charset, "SHIFT_JIS", "EUC-JP" };
	internal string PendingText;

	/// <summary>
	/// Decodes the bytes with each candidate, re-encodes the result and compares it byte for byte
	/// with the input. Returns "" when no candidate reproduces the input exactly. A candidate the
	/// runtime cannot load makes DecodeWithCharset throw ConnectionException, which ends the search
	/// instead of moving on to the next entry.
	/// </summary>
	public static string DetectCharset(byte[] data)
	{
		for (int i = 0; i < CharsetCandidates.Length; ++i)
		{
			byte[] roundTrip = EncodeWithCharset(DecodeWithCharset(data, CharsetCandidates[i]), CharsetCandidates[i]);
			if (BytesEqual(data, roundTrip))
			{
				return CharsetCandidates[i];
			}
		}

		return "";
	}

	public static long UnixTimestamp()
	{
		// Division binds tighter than &, so milliseconds become whole seconds first and the mask
		// then keeps only the low 32 bits as a non-negative long.
		long seconds = UtilityHelpers.CurrentUnixMillis() / 1000 & 0xFFFFFFFFL;
		return seconds;
	}

	public static string NullToEmptyString(string text)
	{
		return (text == null) ? "" : text;
	}

	public static byte[] NullToEmptyBytes(byte[] data)
	{
		return (data == null) ? EmptyBytes : data;
	}

	public static string CopyString(string text)
	{
		return (text == null) ? "" : text;
	}

	public static byte[] CopyBytes(byte[] data)
	{
		return (data == null) ? EmptyBytes : CopyRange(data, 0, data.Length);
	}

	/// <summary>
	/// Clamps both arguments to the array instead of throwing: a negative offset becomes 0, an
	/// offset past the end becomes data.Length, a negative count becomes 0, and a count that runs
	/// past the end is cut. For example, a 10-byte array with offset 8 and count 5 returns the 2
	/// bytes at 8 and 9. The result is always a new array.
	/// </summary>
	public static byte[] SliceBytes(byte[] data, int offset, int count)
	{
		if (data == null)
		{
			return EmptyBytes;
		}

		if (offset < 0)
		{
			offset = 0;
		}
		else
		{
			if (offset > data.Length)
			{
				offset = data.Length;
			}
		}

		if (count < 0)
		{
			count = 0;
		}
		if (offset + count > data.Length)
		{
			count = data.Length - offset;
		}

		return CopyRange(data, offset, count);
	}

	/// <summary>
	/// Has no bounds handling of its own; callers must pass a range that fits, as SliceBytes
	/// ensures.
	/// </summary>
	private static byte[] CopyRange(byte[] data, int offset, int count)
	{
		byte[] result = new byte[count];
		Array.Copy(data, offset, result, 0, count);
		return result;
	}

	internal static byte[] EncodeToBytes(string text)
	{
		return text == null ? EmptyBytes : EncodeDefault(text);
	}

	/// <summary>
	/// Strips every trailing CR and LF, then appends exactly one NewLine. For example, "ab\r\n\r\n"
	/// becomes "ab" plus NewLine. Null, empty, or text made only of line breaks returns "" with no
	/// NewLine.
	/// </summary>
	internal static string TrimTrailingNewlines(string text)
	{
		if (text != null && text.Length != 0)
		{
			for (int i = text.Length - 1; i >= 0; i--)
			{
				if (!(text[i] == '\r' || text[i] == '\n'))
				{
					return Substring(text, 0, i + 1) + NewLine;
				}
			}
		}

		return "";
	}

	/// <summary>
	/// Returns the value of a named header from a block of header lines, matching the name
	/// case-insensitively while copying the value from the original text so its case is kept.
	/// Continuation lines that begin with a space or tab are appended, including their leading
	/// whitespace. Returns "" when the name is absent.
	/// </summary>
	internal static string ReadHeaderValue(string headers, string name)
	{
		string lower = headers.ToLowerInvariant();
		name = name.ToLowerInvariant() + ": ";
		// A match at the start gives 0; otherwise the +2 steps past the line break in front of the
		// name, so a miss (-1) becomes 1, which the next test treats as not found.
		int start = lower.StartsWith(name, StringComparison.Ordinal) ? 0 : lower.IndexOf(NewLine + name, StringComparison.Ordinal) + 2;
		if (start == -1 || start == 1)
		{
			return "";
		}

		start += name.Length;
		TextBuffer3 value = new TextBuffer3();
		int end;
		do
		{
			end = lower.IndexOf(NewLine, start, StringComparison.Ordinal);
			value.AppendString(end == -1 ? SubstringFrom(headers, start) : Substring(headers, start, end));
			start = end + 2;
		}
		while (end != -1 && end + 2 < headers.Length && (headers[end + 2] == ' ' || headers[end + 2] == '\t'));

		return value.ToText();
	}

	/// <summary>
	/// Any parse failure, including null or out-of-range text, gives 0, so 0 cannot be told apart
	/// from a real zero.
	/// </summary>
	internal static int TryParseInt(string text)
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
	/// Decodes the bytes as UTF-8 text and then parses that text as base64; invalid base64 throws
	/// FormatException from Convert.FromBase64String.
	/// </summary>
	internal static byte[] ToPemBytes(byte[] data)
	{
		return DecodeBase64ToBytes(DecodeBytesToText(data));
	}

	internal static byte[] DecodeBase64ToBytes(string text)
	{
		return Convert.FromBase64String(text);
	}

	internal static byte[] UnwrapBytes(byte[] data)
	{
		return ProcessBytes(data, true);
	}

	internal static byte[] ProcessBytes(byte[] data, bool lineBreaks)
	{
		byte[] result = ConvertBytes(data, 0, data.Length, lineBreaks);
		return result;
	}

	internal static string BytesToText(byte[] data)
	{
		return DecodeBytesToText(ReadBytesRange(data, 0, data.Length));
	}

	internal static byte[] ReadBytesRange(byte[] data, int offset, int count)
	{
		return ConvertBytes(data, offset, count, true);
	}

	internal static byte[] ConvertBytes(byte[] data, int offset, int count, bool lineBreaks)
	{
		return TransformBytes(data, offset, count, lineBreaks, 76);
	}

	/// <summary>
	/// Runs the codec in mode 1 over the range with the given line length and line-break flag. The
	/// result of GetTimeoutValue is discarded; a ConnectionException from it gives EmptyBytes, and
	/// otherwise the output comes from GetOutputBytes.
	/// </summary>
	internal static byte[] TransformBytes(byte[] data, int offset, int count, bool lineBreaks, int lineLength)
	{
		MultiFormatCodec codec = new MultiFormatCodec(null, new object());
		codec.SetBase64LineBreak(lineBreaks);
		codec.SetUpperCaseHex(false);
		codec.SetInputBytes(data, offset, count);
		codec.SetMode(1);
		codec.SetLineLength(lineLength);
		try
		{
			codec.GetTimeoutValue();
		}
		catch (ConnectionException)
		{
			return EmptyBytes;
		}

		return codec.GetOutputBytes();
	}

	/// <summary>
	/// Encodes the text as UTF-8, runs it through RunTransform, and decodes the result as UTF-8.
	/// EncodeNumberToByteString below follows the same path with ASCII on both ends.
	/// </summary>
	internal static string EncodeIntWithCharset(int mode, string text)
	{
		string result = DecodeBytesToText(TransformWithKey(mode, EncodeDefault(text)));
		return result;
	}

	internal static string EncodeNumberToByteString(int mode, string text)
	{
		string result = DecodeAsciiText(TransformWithKey(mode, EncodeAsciiText(text)));
		return result;
	}

	internal static byte[] TransformWithKey(int mode, byte[] data)
	{
		return RunTransform(mode, data, 0, data.Length);
	}

	/// <summary>
	/// Works in the opposite direction from ProcessRangeFlag: the data goes in through
	/// SetOutputBytes, GetSyncObject runs the codec, and the result is read back with
	/// GetInputBytes. A ConnectionException gives EmptyBytes.
	/// </summary>
	internal static byte[] RunTransform(int mode, byte[] data, int offset, int count)
	{
		MultiFormatCodec codec = new MultiFormatCodec(null, new object());
		codec.SetHandleProgress(false);
		codec.SetOutputBytes(data, offset, count);
		codec.SetMode(mode);
		try
		{
			codec.GetSyncObject();
		}
		catch (ConnectionException)
		{
			return EmptyBytes;
		}

		return codec.GetInputBytes();
	}

	internal static string EncodeNumberText(int mode, string text)
	{
		string result = DecodeBytesToText(ProcessWithMode(mode, EncodeDefault(text)));
		return result;
	}

	internal static string DecodeNumberText(int mode, string text)
	{
		string result = DecodeAsciiText(ProcessWithMode(mode, EncodeAsciiText(text)));
		return result;
	}

	/// <summary>
	/// Removes every CRLF the codec emits, so the text comes out on one line; NormalizeLines does
	/// the same for ASCII input.
	/// </summary>
	internal static string FormatLines(int mode, string text)
	{
		string result = DecodeBytesToText(ProcessWithMode(mode, EncodeDefault(text)));
		result = result.Replace("\r\n", "");
		return result;
	}

	internal static string NormalizeLines(int mode, string text)
	{
		string result = DecodeAsciiText(ProcessWithMode(mode, EncodeAsciiText(text)));
		result = result.Replace("\r\n", "");
		return result;
	}

	internal static string ConvertNumberText(int mode, string text, bool upperCase)
	{
		string result = DecodeBytesToText(ProcessWithModeFlag(mode, EncodeDefault(text), upperCase));
		return result;
	}

	internal static string ReadNumberText(int mode, string text, bool upperCase)
	{
		string result = DecodeAsciiText(ProcessWithModeFlag(mode, EncodeAsciiText(text), upperCase));
		return result;
	}

	internal static byte[] ProcessWithMode(int mode, byte[] data)
	{
		return ProcessRangeFlag(mode, data, 0, data.Length, false);
	}

	internal static byte[] ProcessWithModeFlag(int mode, byte[] data, bool upperCase)
	{
		byte[] result = ProcessRangeFlag(mode, data, 0, data.Length, upperCase);
		return result;
	}

	internal static byte[] ProcessRange(int mode, byte[] data, int offset, int count)
	{
		byte[] result = ProcessRangeFlag(mode, data, offset, count, false);
		return result;
	}

	/// <summary>
	/// Shared core for the ProcessWith* and ProcessRange helpers. upperCase goes to SetUpperCaseHex
	/// before the input is set and the mode is selected.
	/// </summary>
	internal static byte[] ProcessRangeFlag(int mode, byte[] data, int offset, int count, bool upperCase)
	{
		MultiFormatCodec codec = new MultiFormatCodec(null, new object());
		codec.SetUpperCaseHex(upperCase);
		codec.SetInputBytes(data, offset, count);
		codec.SetMode(mode);
		try
		{
			codec.GetTimeoutValue();
		}
		catch (ConnectionException)
		{
			return EmptyBytes;
		}

		return codec.GetOutputBytes();
	}

	/// <summary>
	/// Assembles up to four bytes into an int. Little-endian places byte i at bit 8*i, while
	/// big-endian shifts left as each byte arrives. For example, the bytes 0x12 0x34 give 0x3412
	/// little-endian and 0x1234 big-endian.
	/// </summary>
	internal static int ReadIntegerBytes(byte[] data, int offset, int count, bool littleEndian)
	{
		int value = 0;

		if (littleEndian)
		{
			for (int i = 0; i < count; ++i)
			{
				value |= (data[offset++] & 0xFF) << i * 8;
			}
		}
		else
		{
			while (count-- > 0)
			{
				value = value << 8 | (data[offset++] & 0xFF);
			}
		}

		return value;
	}

	internal static int ReadBigEndianInt(byte[] data, int offset, int count)
	{
		int value = ReadIntegerBytes(data, offset, count, false);
		return value;
	}

	/// <summary>
	/// Same big-endian build as ReadIntegerBytes but into a long, so up to eight bytes keep their
	/// value. There is no bounds check, so the range must lie inside data.
	/// </summary>
	internal static long ReadBigEndianLong(byte[] data, int offset, int count)
	{
		long value = 0;
		while (count-- > 0)
		{
			value = value << 8 | (long)(data[offset++] & 0xFF);
		}

		return value;
	}

	/// <summary>
	/// Accepts zero and positive values. A negative number or parse failure throws
	/// ConnectionException with code 202, and on a parse failure the message includes the
	/// underlying exception's text.
	/// </summary>
	internal static int ParsePositiveInt(string text)
	{
		string message = "Invalid argument: could parse a positive integer value from \"" + text + "\".";
		try
		{
			int value = int.Parse(text);
			if (value >= 0)
			{
				return value;
			}
		}
		catch (Exception ex)
		{
			message = "Error parsing positive integer: " + ConnectionException.GetExceptionText(ex);
		}

		throw new ConnectionException(202, message);
	}

	internal static int ParseIntOrThrow(string text)
	{
		try
		{
			// Trims surrounding whitespace first, so " 42 " parses as 42. A null argument fails
			// inside the try and is rethrown as ConnectionException 202.
			return int.Parse(text.Trim());
		}
		catch (Exception ex)
		{
			string message = "Error parsing integer: " + ConnectionException.GetExceptionText(ex);
			throw new ConnectionException(202, message);
		}
	}

	/// <summary>
	/// Emits the value little-endian in as few bytes as its highest non-zero byte needs, never
	/// fewer than one. For example, 0x1234 gives {0x34, 0x12}, and 0 gives {0x00}. Negative values
	/// always take four bytes because the top byte is non-zero.
	/// </summary>
	internal static byte[] EncodeIntMinimal(int value)
	{
		int size = 4;
		uint mask = 0xFF000000;
		while (size > 1 && (((uint)value) & mask) == 0)
		{
			size--;
			mask >>= 8;
		}

		byte[] result = new byte[size];
		for (int i = 0; i < size; ++i)
		{
			result[i] = (byte)value;
			value >>= 8;
		}

		return result;
	}

	/// <summary>
	/// Writes the low bytes of value big-endian into at most four bytes. For example, 0x1234 with
	/// size 3 gives {0x00, 0x12, 0x34}.
	/// </summary>
	internal static byte[] EncodeIntBytes(int value, int size)
	{
		size = Math.Min(size, 4);
		byte[] result = new byte[size];
		int i = 0;
		while (i < size)
		{
			result[size - i++ - 1] = (byte)(value & 0xFF);
			value >>= 8;
		}

		return result;
	}

	/// <summary>
	/// Reads at most four bytes and never past the end of data. For example, offset 3 in a 5-byte
	/// array with count 4 reads only 2 bytes.
	/// </summary>
	internal static int ReadBigEndianRange(byte[] data, int offset, int count)
	{
		count = Math.Min(count, 4);
		count = Math.Min(count, data.Length - offset);
		int value = 0;
		for (int i = offset; i < offset + count; ++i)
		{
			value = value << 8 | (data[i] & 0xFF);
		}

		return value;
	}

	/// <summary>
	/// Always returns two upper-case hex digits: one digit gets a leading 0, and longer text keeps
	/// only its first two characters, so 0x1AB gives "1A". Any failure becomes ConnectionException
	/// 202.
	/// </summary>
	internal static string FormatByteHex(int value)
	{
		try
		{
			string hex = FormatHexInt(value).ToUpper();
			if (hex.Length > 2)
			{
				return Substring(hex, 0, 2);
			}
			else if (hex.Length < 2)
			{
				return "0" + hex;
			}
			return hex;
		}
		catch (Exception)
		{
			throw new ConnectionException(202, "Invalid argument.");
		}
	}

	internal static string FormatHexWithSpaces(byte[] data)
	{
		return FormatHexBytes(data, " ");
	}

	/// <summary>
	/// Null data gives "". The separator goes only between bytes, so {0x0A, 0xFF} with " " gives
	/// "0A FF".
	/// </summary>
	internal static string FormatHexBytes(byte[] data, string separator)
	{
		if (data == null)
		{
			return "";
		}

		TextBuffer3 text = new TextBuffer3();
		for (int i = 0; i < data.Length; i++)
		{
			text.AppendString(FormatByteHex(data[i]));
			if (i < data.Length - 1)
			{
				text.AppendString(separator);
			}
		}

		return text.ToText();
	}

	public static byte[] ExtractCertificate(byte[] data)
	{
		return ParsePemBlock(data, "CERTIFICATE");
	}

	internal static byte[] ExtractCertificateBody(byte[] data)
	{
		return WrapWithLabel(data, "CERTIFICATE");
	}

	internal static byte[] WrapWithLabel(byte[] data, string label)
	{
		byte[] result = WrapWithLabelAndIndent(data, label, 5);
		return result;
	}

	internal static byte[] WrapWithLabelAndIndent(byte[] data, string label, int dashCount)
	{
		byte[] result = WrapWithLabelAndSuffix(data, label, dashCount, "");
		return result;
	}

	internal static byte[] WrapWithLabelAndSuffix(byte[] data, string label, int dashCount, string header)
	{
		byte[] result = BuildPemBlock(data, label, dashCount, 72, header);
		return result;
	}

	/// <summary>
	/// Builds BEGIN and END lines, an optional header ending in CRLF, and the body. dashCount sets
	/// the dashes on each side, and each missing dash below five becomes a space: 5 gives
	/// "-----BEGIN X-----", and 3 gives "---  BEGIN X  ---". Empty or null data gives EmptyBytes.
	/// Only when IsAsciiOnly finds a byte above 127 is the body passed through the codec in mode 1
	/// with lineLength, and a codec exception is not caught here. A CRLF is added before the END
	/// line unless the body already ends with CrLfBytes.
	/// </summary>
	internal static byte[] BuildPemBlock(byte[] data, string label, int dashCount, int lineLength, string header)
	{
		if (data == null || data.Length == 0)
		{
			return EmptyBytes;
		}

		if (header == null)
		{
			header = "";
		}
		else
		{
			if (header.Length > 0)
			{
				if (!header.EndsWith("\r\n"))
				{
					header = header + "\r\n";
				}
			}
		}

		string dashes = "";
		string spaces = "";
		for (int i = 0; i < dashCount; i++)
		{
			dashes = dashes + '-';
		}

		for (int i = dashCount; i < 5; i++)
		{
			spaces = spaces + ' ';
		}

		// The label is upper-cased, so "certificate" and "CERTIFICATE" produce the same markers.
		byte[] begin = EncodePlatformText(string.Concat(new string[] { dashes, spaces, "BEGIN ", label.ToUpper(), spaces, dashes, "\r\n" }));
		byte[] end = EncodePlatformText(string.Concat(new string[] { dashes, spaces, "END ", label.ToUpper(), spaces, dashes, "\r\n" }));

		if (IsAsciiOnly(data))
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetInputBytes(data, 0, data.Length);
			codec.SetMode(1);
			codec.SetLineLength(lineLength);
			codec.GetTimeoutValue();
			data = codec.GetOutputBytes();
		}

		byte[] lineEnd = ByteBuffer5.EndsWith(data, CrLfBytes) ? EmptyBytes : CrLfBytes;
		return new ByteBuffer5().Append(begin).AppendText(header).Append(data).Append(lineEnd).Append(end).ToArray();
	}

	/// <summary>
	/// Returns true as soon as any of the first 5000 bytes is above 127, and false otherwise; bytes
	/// after the first 5000 are never checked.
	/// </summary>
	internal static bool IsAsciiOnly(byte[] data)
	{
		int limit = Math.Min(5000, data.Length);
		for (int i = 0; i < limit; i++)
		{
			if (data[i] > 127)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the bytes between the BEGIN and END markers for the label. When the BEGIN marker is
	/// missing, the input is decoded as UTF-8 and treated as a file path; if that file exists, its
	/// contents replace data and the search runs again. If the marker is still missing, the slice
	/// starts at 0, and a missing END marker runs it to the end. When IsAsciiOnly finds no byte
	/// above 127, the slice is decoded from base64 through ToPemBytes.
	/// </summary>
	internal static byte[] ParsePemBlock(byte[] data, string label)
	{
		if (data == null || data.Length == 0)
		{
			return EmptyBytes;
		}

		byte[] begin = EncodePlatformText("-----BEGIN " + label.ToUpper() + "-----");
		byte[] end = EncodePlatformText("-----END " + label.ToUpper() + "-----");
		ByteBuffer5 buffer = new ByteBuffer5();
		buffer.SetBytes(data);
		int start = buffer.FindInContent(begin);
		if (start == -1)
		{
			FileWrapper file = new FileWrapper(DecodeBytesToText(data));
			if (file.Exists())
			{
				StreamWrapper stream = null;
				try
				{
					stream = new BufferedReadStream2(new FileReadStream(file));
					// Sizes the buffer from the file length and loops, because ReadBlock may
					// return fewer bytes than requested; it stops when a read returns 0.
					data = new byte[(int)file.Length];
					int read = 0;
					int total = 0;
					while ((read = stream.ReadBlock(data, total, data.Length - total)) > 0)
					{
						total += read;
					}

					stream.Flush();
					buffer.SetBytes(data);
				}
				catch (IOException)
				{
					// A read failure gives EmptyBytes, and the finally block still closes the
					// stream.
					return EmptyBytes;
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
			start = buffer.FindInContent(begin);
		}

		if (start >= 0)
		{
			start += begin.Length;
		}
		else
		{
			start = 0;
		}

		int stop = buffer.FindFrom(end, start);
		// Covers an END position before start, such as a miss reported as -1, by reading to the
		// end of data.
		if (stop < start)
		{
			stop = data.Length;
		}

		data = SliceBytes(data, start, stop - start);
		if (!IsAsciiOnly(data))
		{
			data = ToPemBytes(data);
		}

		return data;
	}

	/// <summary>
	/// Both inputs go through ParsePemBlock first, so a PEM text and a path to a file holding the
	/// same block can compare equal.
	/// </summary>
	internal static bool CertificatesEqual(byte[] first, byte[] second)
	{
		bool equal = ByteBuffer5.ContentEquals(ExtractCertificate(first), ExtractCertificate(second));
		return equal;
	}

	/// <summary>
	/// Two nulls are equal, while one null is never equal to an array, even an empty one.
	/// </summary>
	internal static bool BytesEqual(byte[] first, byte[] second)
	{
		if (first == null && second == null)
		{
			return true;
		}

		if (first == null || second == null || first.Length != second.Length)
		{
			return false;
		}

		for (int i = 0; i < first.Length; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Turns CR, LF, CRLF and LFCR each into one "\r\n". A run of spaces and tabs becomes one
	/// space, and whitespace at the start of the text or right after a line break is dropped. For
	/// example, "a \t b\r\n  c" becomes "a b\r\nc".
	/// </summary>
	internal static string NormalizeNewlines(string text)
	{
		TextBuffer3 result = new TextBuffer3();
		char previous = '\0';
		for (int i = 0; i < text.Length; i++)
		{
			char current = text[i];
			switch (current)
			{
				case '\n':
					if (previous == '\r')
					{
						// Resetting previous to '\0' means a following CR or LF starts a new line
						// break instead of pairing again, so "\r\n\r\n" stays two breaks.
						previous = '\0';
						continue;
					}
					result.AppendString("\r\n");
					break;
				case '\r':
					if (previous == '\n')
					{
						previous = '\0';
						continue;
					}
					result.AppendString("\r\n");
					break;
				case '\t':
				case ' ':
					if (!(previous == '\n' || previous == '\r' || previous == '\0'))
					{
						result.AppendChar(' ');
					}
					// Setting previous to '\0' makes later spaces in the same run see no preceding
					// character, so they are skipped.
					previous = '\0';
					continue;
				default:
					result.AppendChar(current);
					break;
			}

			previous = current;
		}

		return result.ToText();
	}

	/// <summary>
	/// Removes leading and trailing characters that appear in trimChars. For example, "--ab-" with
	/// '-' gives "ab". Null or empty text gives "", and no trim characters returns the text
	/// unchanged.
	/// </summary>
	public static string TrimCharsFromEnds(string text, char[] trimChars)
	{
		if (IsNullOrEmpty(text))
		{
			return "";
		}

		if (trimChars == null || trimChars.Length == 0)
		{
			return text;
		}

		int first = text.Length;
		int i;
		for (i = 0; i < text.Length; ++i)
		{
			char current = text[i];
			bool found = false;
			for (int j = 0; j < trimChars.Length; j++)
			{
				if (current == trimChars[j])
				{
					found = true;
					break;
				}
			}

			if (found == false)
			{
				first = i;
				break;
			}
		}

		int last = text.Length - 1;
		for (i = text.Length - 1; i >= 0; --i)
		{
			char current = text[i];
			bool found = false;
			for (int j = 0; j < trimChars.Length; j++)
			{
				if (current == trimChars[j])
				{
					found = true;
					break;
				}
			}

			if (found == false)
			{
				last = i;
				break;
			}
		}

		// When every character is trimmed, first is text.Length and last is text.Length - 1, so
		// the slice is empty and "" is returned.
		return Substring(text, first, last + 1);
	}

	/// <summary>
	/// For example, 10 with 4 gives 12, and 12 stays 12. A multiple of 0 throws
	/// DivideByZeroException. Because % keeps the sign, -5 with 4 gives 0.
	/// </summary>
	public static int RoundUpToMultiple(int value, int multiple)
	{
		int remainder = value % multiple;
		int result = remainder == 0 ? value : value + (multiple - remainder);
		return result;
	}

	public static string JoinStrings(string separator, string[] items)
	{
		string result = JoinRange(separator, items, 0, items != null ? items.Length : 0);
		return result;
	}

	public static string JoinRange(string separator, string[] items, int start, int count)
	{
		if (items == null)
		{
			return "";
		}

		// Turns count into an exclusive end index capped at the array length, so a count larger
		// than what remains stops at the last item.
		count = start + Math.Min(count, items.Length - start);
		int first = start;
		TextBuffer3 result = new TextBuffer3();
		for (; start < count; ++start)
		{
			if (start != first)
			{
				result.AppendString(separator);
			}

			result.AppendString(items[start]);
		}
		return result.ToText();
	}

	/// <summary>
	/// Any character in separators splits the text. With trim, whitespace around each part is
	/// removed; empty parts are kept only when keepEmpty is set. For example, "a,,b," with ","
	/// gives ["a","b"], or ["a","","b"] with keepEmpty. A trailing separator never adds a final
	/// empty part, because the tail is read only when partStart is before the end.
	/// </summary>
	public static string[] SplitText(string text, string separators, bool trim, bool keepEmpty)
	{
		if (text == null || text.Length == 0)
		{
			return new string[0];
		}

		char[] chars = text.ToCharArray();
		char[] separatorChars = separators.ToCharArray();
		ElementList parts = new ElementList();
		int partStart = 0;
		for (int i = 0; i < chars.Length; i++)
		{
			for (int j = 0; j < separatorChars.Length; j++)
			{
				if (chars[i] == separatorChars[j])
				{
					int from = partStart;
					int to = i;
					if (trim)
					{
						while (from < to && char.IsWhiteSpace(chars[from]))
						{
							from++;
						}

						while (from < to && char.IsWhiteSpace(chars[to - 1]))
						{
							to--;
						}
					}
					if (from != to || keepEmpty)
					{
						parts.Add(Substring(text, from, to));
					}
					partStart = i + 1;
					break;
				}
			}
		}

		if (partStart < text.Length)
		{
			string last = SubstringFrom(text, partStart);
			if (trim)
			{
				last = last.Trim();
			}
			if (last.Length > 0 || keepEmpty)
			{
				parts.Add(last);
			}
		}

		return (string[])parts.ToArray(typeof(string));
	}

	public static string[] SplitTextSimple(string text, string separators, bool trim)
	{
		string[] parts = SplitText(text, separators, trim, false);
		return parts;
	}

	public static string[] SplitTextDefault(string text, string separators)
	{
		string[] parts = SplitTextSimple(text, separators, false);
		return parts;
	}

	/// <summary>
	/// Compares with value.Equals, so a null value throws NullReferenceException, while null
	/// entries in items are allowed.
	/// </summary>
	public static int IndexOfItem(object[] items, object value)
	{
		for (int i = 0; i < items.Length; i++)
		{
			if (value.Equals(items[i]))
			{
				return i;
			}
		}

		return -1;
	}

	public static bool ContainsItem(object[] items, object value)
	{
		bool found = IndexOfItem(items, value) >= 0;
		return found;
	}

	public static bool ContainsInBoth(object[] first, object[] second, object value)
	{
		bool found = ContainsItem(first, value) && ContainsItem(second, value);
		return found;
	}

	/// <summary>
	/// The text must have at least one character, or Substring throws.
	/// </summary>
	public static string CapitalizeFirst(string text)
	{
		return Substring(text, 0, 1).ToUpper() + SubstringFrom(text, 1);
	}

	public static long ParseDecimalLong(string text)
	{
		return ParseLongWithBase(text, 10);
	}

	public static long ParseLongWithBase(string text, int radix)
	{
		// Only radix 16 is read as hex; every other radix is parsed as decimal.
		long value = long.Parse(text, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer);
		return value;
	}

	/// <summary>
	/// Packs the value big-endian into size bytes and runs them through codec mode 8, decoding the
	/// output as UTF-8.
	/// </summary>
	internal static string FormatLongAsText(long value, int size)
	{
		byte[] bytes = GetBigEndianBytes(value, size);
		return DecodeBytesToText(ProcessWithMode(8, bytes));
	}

	internal static string FormatLongWithFlag(long value, int size, bool upperCase)
	{
		return DecodeBytesToText(MultiFormatCodec.EncodeBytesToHex(GetBigEndianBytes(value, size), upperCase));
	}

	public static char CharAt(TextBuffer3 buffer, int index)
	{
		return buffer.CharAt(index);
	}

	public static string SubstringOfBuilder(TextBuffer3 buffer, int start, int end)
	{
		return buffer.Substring(start, end - start);
	}

	public static string SuffixOfBuilder(TextBuffer3 buffer, int start)
	{
		return SubstringOfBuilder(buffer, start, buffer.Capacity);
	}

	public static string SubstringFrom(string text, int start)
	{
		return text.Substring(start);
	}

	/// <summary>
	/// end is exclusive and is turned into a length, so ("abcdef", 2, 4) gives "cd".
	/// </summary>
	public static string Substring(string text, int start, int end)
	{
		return text.Substring(start, end - start);
	}

	public static bool EqualsIgnoreCaseText(string first, string second)
	{
		bool equal = CompareIgnoreCase(first, second) == 0;
		return equal;
	}

	/// <summary>
	/// Returns the ordinal comparison result, which is negative, zero or positive, not a position.
	/// </summary>
	public static int IndexOfText(string first, string second)
	{
		int result = string.CompareOrdinal(first, second);
		return result;
	}

	public static int CompareIgnoreCase(string first, string second)
	{
		int result = string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
		return result;
	}

	/// <summary>
	/// A null or empty charset decodes as UTF-8. Otherwise the name is resolved through
	/// ResolveCharsetName and loaded with Encoding.GetEncoding. Every exception, including an
	/// unknown charset, is rethrown as ConnectionException.
	/// </summary>
	internal static string DecodeTextWithCharset(byte[] data, int offset, int count, string charset)
	{
		try
		{
			if (charset != null && charset.Length != 0)
			{
				Encoding encoding = Encoding.GetEncoding(ResolveCharsetName(charset));
				return encoding.GetString(data, offset, count);
			}
			return DecodeRangeText(data, offset, count);
		}
		catch (Exception ex)
		{
			throw new ConnectionException(ex);
		}
	}

	/// <summary>
	/// Maps lower-cased aliases to names that Encoding.GetEncoding accepts. Unlisted names, null
	/// and "" are returned unchanged, in their original case.
	/// </summary>
	protected static string ResolveCharsetName(string charset)
	{
		if (IsNullOrEmpty(charset))
		{
			return charset;
		}

		string name = charset.ToLowerInvariant();
		if (name.Equals("utf8"))
		{
			return Utf8Charset;
		}

		if (name.Equals("euc") || name.Equals("eucjp") || name.Equals("eucjpms") || name.Equals("eucjp-win") || name.Equals("eucjis") || name.Equals("euc_jp") || name.Equals("eucjp-ms") || name.Equals("euc-jp-ms") || name.Equals("euc-jis-2004") || name.Equals("euc-jp-open") || name.Equals("ujis"))
		{
			return "euc-jp";
		}

		if (name.Equals("cp932") || name.Equals("ms932") || name.Equals("windows-31j") || name.Equals("cswindows31j") || name.Equals("sjis-win") || name.Equals("shift_jis-2004") || name.Equals("jis_c6220-1969-jp"))
		{
			return "shift_jis";
		}

		if (name.Equals("iso-2022-jp-1") || name.Equals("iso-2022-jp-2") || name.Equals("iso-2022-jp-ms") || name.Equals("jis") || name.Equals("jis-ms"))
		{
			return "iso-2022-jp";
		}

		if (name.Equals("ansi_x3.110-1983") || name.Equals("iso-ir-99") || name.Equals("csa_t500-1983") || name.Equals("naplps") || name.Equals("csiso99naplps"))
		{
			return "us-ascii";
		}

		return charset;
	}

	internal static string DecodeWithCharset(byte[] data, string charset)
	{
		try
		{
			return DecodeTextWithCharset(data, 0, data.Length, charset);
		}
		catch (Exception ex)
		{
			throw new ConnectionException(ex);
		}
	}

	internal static string DecodeBytesToText(byte[] data)
	{
		return DecodeRangeText(data, 0, data.Length);
	}

	internal static Encoding CreateDefaultEncoding()
	{
		// No byte-order mark, and invalid bytes decode to U+FFFD instead of throwing.
		return new UTF8Encoding(false, false);
	}

	internal static string DecodeRangeText(byte[] data, int offset, int count)
	{
		return CreateDefaultEncoding().GetString(data, offset, count);
	}

	internal static string DecodePlatformText(byte[] data)
	{
		return DecodePlatformRange(data, 0, data.Length);
	}

	/// <summary>
	/// On WinCE, bytes decode as US-ASCII; elsewhere ISO-8859-1 maps each byte to one character.
	/// </summary>
	internal static string DecodePlatformRange(byte[] data, int offset, int count)
	{
		if (Environment.OSVersion.Platform == PlatformID.WinCE)
		{
			return DecodeTextWithCharset(data, offset, count, AsciiCharset);
		}
		return DecodeTextWithCharset(data, offset, count, "ISO-8859-1");
	}

	internal static string DecodeAsciiText(byte[] data)
	{
		// Drops one trailing zero byte if present, so a NUL-terminated buffer decodes without the
		// NUL.
		return (data != null && data.Length > 0 && data[data.Length - 1] == 0) ? DecodeAsciiRange(data, 0, data.Length - 1) : DecodeAsciiRange(data, 0, data.Length);
	}

	internal static string DecodeAsciiRange(byte[] data, int offset, int count)
	{
		// ASCIIEncoding turns any byte above 127 into '?'.
		return new ASCIIEncoding().GetString(data, offset, count);
	}

	internal static byte[] EncodeWithCharset(string text, string charset)
	{
		try
		{
			if (charset != null && charset.Length != 0)
			{
				return Encoding.GetEncoding(ResolveCharsetName(charset)).GetBytes(text);
			}
			return EncodeDefault(text);
		}
		catch (Exception ex)
		{
			throw new ConnectionException(ex);
		}
	}

	internal static byte[] EncodeDefault(string text)
	{
		return CreateDefaultEncoding().GetBytes(text);
	}

	internal static byte[] EncodePlatformText(string text)
	{
		if (Environment.OSVersion.Platform == PlatformID.WinCE)
		{
			return EncodeWithCharset(text, AsciiCharset);
		}
		return EncodeWithCharset(text, "ISO-8859-1");
	}

	internal static byte[] EncodeAsciiText(string text)
	{
		// Characters outside ASCII are encoded as '?'.
		return new ASCIIEncoding().GetBytes(text);
	}

	internal static string FormatHexInt(int value)
	{
		string hex = value.ToString("X");
		return hex;
	}

	internal static long ParseHexLongStyles(string text)
	{
		long value = long.Parse(text, NumberStyles.HexNumber);
		return value;
	}

	internal static long ParseHexLong(string text)
	{
		long value = long.Parse(text, NumberStyles.HexNumber);
		return value;
	}

	internal static char[] TrimNulToChars(string text)
	{
		// Appends a NUL character, so the array is one element longer than the text.
		char[] chars = (text + "\0").ToCharArray();
		return chars;
	}

	public static short ReadInt16At(byte[] data, int offset)
	{
		// The cast keeps the low 16 bits, so the bytes FF FF read as -1.
		short value = (short)ReadBigEndianValue(data, offset, 2);
		return value;
	}

	public static short ReadInt16(byte[] data)
	{
		short value = ReadInt16At(data, 0);
		return value;
	}

	public static int ReadInt32At(byte[] data, int offset)
	{
		int value = (int)ReadBigEndianValue(data, offset, 4);
		return value;
	}

	public static int ReadInt32(byte[] data)
	{
		int value = ReadInt32At(data, 0);
		return value;
	}

	public static long ReadInt64At(byte[] data, int offset)
	{
		long value = ReadBigEndianValue(data, offset, 8);
		return value;
	}

	public static long ReadInt64(byte[] data)
	{
		long value = ReadInt64At(data, 0);
		return value;
	}

	/// <summary>
	/// Stops at the end of data, so a short array yields fewer bytes that are not shifted into
	/// place. For example, {0x01, 0x02} with count 4 gives 0x0102.
	/// </summary>
	public static long ReadBigEndianValue(byte[] data, int offset, int count)
	{
		long value = 0L;
		while (count > 0 && offset < data.Length)
		{
			value = value << 8 | (long)(data[offset++] & 0xFF);
			count--;
		}

		return value;
	}

	/// <summary>
	/// Reads the range little-endian by walking from its last byte to its first, so {0x01, 0x02}
	/// gives 0x0201. If the range runs past the end of data, the loop never starts and 0 is
	/// returned.
	/// </summary>
	public static long PlatformHelper(byte[] data, int offset, int count)
	{
		long value = 0L;
		while (count > 0 && offset + count <= data.Length)
		{
			value = value << 8 | (long)(data[offset + count - 1] & 0xFF);
			count--;
		}

		return value;
	}

	public static byte[] GetBytesInt16(short value)
	{
		byte[] bytes = GetBigEndianBytes((long)value, 2);
		return bytes;
	}

	public static byte[] GetBytesInt32(int value)
	{
		byte[] bytes = GetBigEndianBytes((long)value, 4);
		return bytes;
	}

	public static byte[] GetBytesInt64(long value)
	{
		byte[] bytes = GetBigEndianBytes(value, 8);
		return bytes;
	}

	public static byte[] GetBigEndianBytes(long value, int size)
	{
		byte[] bytes = new byte[size];
		WriteBigEndian(value, bytes, 0, size);
		return bytes;
	}

	public static byte[] GetLittleEndianBytes(long value, int size)
	{
		byte[] bytes = new byte[size];
		WriteLittleEndian(value, bytes, 0, size);
		return bytes;
	}

	public static void WriteInt16(short value, byte[] buffer, int offset)
	{
		WriteBigEndian((long)value, buffer, offset, 2);
	}

	public static void WriteInt32(int value, byte[] buffer, int offset)
	{
		WriteBigEndian((long)value, buffer, offset, 4);
	}

	public static void WriteInt64(long value, byte[] buffer, int offset)
	{
		WriteBigEndian(value, buffer, offset, 8);
	}

	/// <summary>
	/// Fills from the last position backwards with the low byte each time. The arithmetic shift
	/// repeats the sign, so -1 with size 2 gives FF FF, and sizes above 8 pad with 0x00 or 0xFF.
	/// </summary>
	public static void WriteBigEndian(long value, byte[] buffer, int offset, int size)
	{
		for (int i = offset + size - 1; i >= offset; i--)
		{
			buffer[i] = (byte)(value & 0xFF);
			value >>= 8;
		}
	}

	public static void WriteLittleEndian(long value, byte[] buffer, int offset, int size)
	{
		for (int i = offset, end = offset + size; i < end; ++i)
		{
			buffer[i] = (byte)(value & 0xFF);
			value >>= 8;
		}
	}

	/// <summary>
	/// Null items throw. Unlike JoinRange, there is no start or count.
	/// </summary>
	public static string JoinWithSeparator(string[] items, string separator)
	{
		TextBuffer3 result = new TextBuffer3();
		for (int i = 0; i < items.Length; ++i)
		{
			result.AppendString(items[i] + (i < items.Length - 1 ? separator : ""));
		}
		return result.ToText();
	}

	public static bool IsNullOrEmpty(string text)
	{
		bool empty = text == null || text.Length <= 0;
		return empty;
	}

	public static string GetDefaultText()
	{
		// A new random GUID in the default hyphenated 36-character form on each call.
		string text = Guid.NewGuid().ToString();
		return text;
	}

	public static string FormatGuid(byte[] data)
	{
		string text;
		if (data != null && data.Length > 0)
		{
			// The Guid constructor needs exactly 16 bytes and throws ArgumentException otherwise.
			text = new Guid(data).ToString();
		}
		else
		{
			text = "";
		}

		return text;
	}

	public static byte[] ParseGuidBytes(string text)
	{
		byte[] bytes;
		if (IsNullOrEmpty(text))
		{
			bytes = EmptyBytes;
		}
		else
		{
			Guid guid = new Guid(text);
			// ToByteArray stores the first three GUID fields little-endian, which matches what the
			// byte[] constructor in FormatGuid expects, so the two round-trip.
			bytes = guid.ToByteArray();
		}

		return bytes;
	}

	public static byte[] ConcatBytes(byte[] first, byte[] second)
	{
		// Either argument being null throws; there is no EmptyBytes fallback here.
		byte[] result = new byte[first.Length + second.Length];
		Array.Copy(first, 0, result, 0, first.Length);
		Array.Copy(second, 0, result, first.Length, second.Length);
		return result;
	}

	public static string ReplaceDelimited(string text, string name, string delimiter, string replacement)
	{
		// Replaces every occurrence of the name wrapped in the delimiter on both sides. For
		// example, "Hi %user%" with "user", "%" and "Ann" gives "Hi Ann".
		return text.Replace(delimiter + name + delimiter, replacement);
	}

}
}
