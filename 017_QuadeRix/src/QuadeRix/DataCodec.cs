/*
 * Static byte and text helpers used by protocol code: clamped byte copies, CRLF header and line
 * handling, integer-to-byte conversions in both byte orders, hex formatting, string splitting and
 * joining, charset encoding and decoding, and PEM block building and extraction. The Transform,
 * Decode and RunTransform paths create a new MultiFormatCodec on every call, give it one byte
 * range, run it and return its result, so calls share no codec state, and a ConnectionException
 * becomes an empty array. The string wrappers encode text with the default or an alternate
 * encoding, transform the bytes and decode them back; the alternate-encoding variants also drop
 * one trailing zero byte. WrapPem and FormatPem fill in defaults for BuildPemBlock (five dashes,
 * line length 72). DecodePem reverses that, and when no BEGIN marker is found it treats the input
 * as a file path.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace QuadeRix
{
	internal class DataCodec : CodecBase
	{
		internal const string Utf8Name = "UTF-8";

		internal const string EmptyText = "";

		internal const string AsciiName = "US-ASCII";

		internal const string Latin1Name = "ISO-8859-1";

		internal const string Iso2022JpName = "ISO-2022-JP";

		internal const string ShiftJisName = "SJIS";

		internal const string EmptyAlias = "";

		internal const string AsciiAlias = "US-ASCII";

		internal const int ModeNone = 0;

		internal const int ModeEncode = 1;

		internal const int ModeDecode = 2;

		/// <summary>
		/// Marker lines as ASCII or Latin-1 bytes, built once when the type is initialized so the
		/// same arrays are reused.
		/// </summary>
		internal static byte[] CertificateBegin = EncodeAsciiOrLatin1("-----BEGIN CERTIFICATE-----");

		internal static byte[] CertificateEnd = EncodeAsciiOrLatin1("-----END CERTIFICATE-----");

		internal UntypedList Lines;

		internal string Header;

		internal string Footer;

		/// <summary>
		/// Takes the value from ArrayUtil.A, divides it by 1000 and masks it to the low 32 bits, so
		/// the result is always between 0 and 4294967295.
		/// </summary>
		public static long UnixTimeSeconds()
		{
			long seconds = ArrayUtil.A() / 1000L & 4294967295L;
			return seconds;
		}

		public static string NullToEmpty(string s)
		{
			return s == null ? "" : s;
		}

		public static byte[] NullToEmptyBytes(byte[] b)
		{
			return b == null ? SessionBase.emptyBytes : b;
		}

		public static string AsStringOrNull(string s)
		{
			return s == null ? "" : s;
		}

		/// <summary>
		/// Always returns a new array; null input gives the shared empty array instead of throwing.
		/// </summary>
		public static byte[] CopyBytes(byte[] b)
		{
			return b == null ? SessionBase.emptyBytes : CopyRange(b, 0, b.Length);
		}

		/// <summary>
		/// Out-of-range arguments are clamped rather than rejected. For example, with a 5-byte
		/// array, start 3 and length 10, length becomes 5 - 3 = 2, and a start of -2 becomes 0.
		/// </summary>
		public static byte[] SliceBytes(byte[] b, int start, int length)
		{
			if (b == null)
			{
				return SessionBase.emptyBytes;
			}
			if (start < 0)
			{
				start = 0;
			}
			else if (start > b.Length)
			{
				start = b.Length;
			}
			if (length < 0)
			{
				length = 0;
			}
			if (start + length > b.Length)
			{
				length = b.Length - start;
			}
			return CopyRange(b, start, length);
		}

		private static byte[] CopyRange(byte[] buffer, int start, int length)
		{
			byte[] result = new byte[length];
			NetworkHelpers.CopyBytes(buffer, start, result, 0, length);
			return result;
		}

		internal static byte[] GetDefaultBytes(string s)
		{
			return s == null ? SessionBase.emptyBytes : EncodeDefault(s);
		}

		/// <summary>
		/// Walks backward from the end past every CR and LF, then returns the text up to the last
		/// other character with exactly one CRLF added. So "abc\r\n\r\n" gives "abc\r\n", and text
		/// made only of line breaks gives "".
		/// </summary>
		internal static string GetLastLine(string text)
		{
			if (text == null || EncodeStream.GetStringLength<string>(text, 408, 431) == 0)
			{
				return "";
			}
			for (int index = EncodeStream.GetStringLength<string>(text, 393, 446) - 1; index >= 0; index--)
			{
				if (DotStuffedReader.CharAt<string>(text, index, 'ß', 207) != '\r' && DotStuffedReader.CharAt<string>(text, index, 'Ż', 363) != '\n')
				{
					return PathAndCryptoSupport.JoinPaths<string, string>(TextCodec.Substring(text, 0, index + 1), "\r\n", 773, 802);
				}
			}
			return "";
		}

		/// <summary>
		/// Looks for a header either at the very start of the text or right after a CRLF. The
		/// search runs on the transformed copy in source, but the substrings are cut from the
		/// original text, so the transform must keep character positions unchanged.
		/// </summary>
		internal static string GetHeaderValue(string text, string header)
		{
			string source = TransferEventsBase.EncodeValue<string>(text, '\u033B', 800) as string;
			header = PathAndCryptoSupport.JoinPaths<string, string>(header, ": ", 561, 534);
			// When the header is not at the start, the match offset plus 2 skips the CRLF. A
			// failed search returns -1, and -1 + 2 gives the value 1 that is tested just below.
			int start = TextHelper2.Matches<string, string>(source, header, 562, 522) ? 0 : ConnectionHandlerBase2.FindTextIndex<string, string>(source, PathAndCryptoSupport.JoinPaths<string, string>("\r\n", header, 738, 709), 141, 229) + 2;
			if (start == -1 || start == 1)
			{
				return "";
			}
			start += EncodeStream.GetStringLength<string>(header, 719, 760);
			TextBuilder builder = new TextBuilder();
			int end;
			// Collects folded continuation lines. For "A: x\r\n y\r\nB: z" with header "A", the
			// first pass appends "x" (indexes 3 to 4). Index 6 holds a space, so the loop runs
			// again and appends " y". Index 10 holds 'B', so the loop stops, giving "x y". The
			// CRLFs are dropped but the leading whitespace of each continuation line is kept.
			do
			{
				end = EventSinkBase6.FindIndexOf<string, string>(source, "\r\n", start, 157, 'å');
				builder.Append(end == -1 ? TextCodec.TailOfString(text, start) : TextCodec.Substring(text, start, end));
				start = end + 2;
			}
			while (end != -1 && end + 2 < EncodeStream.GetStringLength<string>(text, 198, 241) && (DotStuffedReader.CharAt<string>(text, end + 2, 'α', 929) == ' ' || text[end + 2] == '\t'));
			return builder.ToString();
		}

		/// <summary>
		/// Any parse failure, including null or non-numeric input, yields 0, so callers cannot tell
		/// a bad value from a real zero.
		/// </summary>
		internal static int ParseIntOrZero(string x)
		{
			try
			{
				return NumberParser.ParseIntValue<string>(x, 156, 205);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		internal static byte[] DecodeBytes(byte[] buf)
		{
			return TransformBytes(1, buf);
		}

		internal static byte[] DecodeText(string cs)
		{
			return TransformBytes(1, EncodeAsciiOrLatin1(cs));
		}

		internal static byte[] ReadAllBytes(byte[] data)
		{
			return ReadRange(data, 0, data.Length);
		}

		internal static string BytesToString(byte[] data)
		{
			return DecodeDefault(ReadRange(data, 0, data.Length));
		}

		internal static byte[] ReadRange(byte[] data, int offset, int length)
		{
			return TransformRangeRaw(1, data, offset, length);
		}

		internal static string TransformText(int mode, string text)
		{
			return DecodeDefault(TransformBytes(mode, EncodeDefault(text)));
		}

		internal static string TransformLines(int mode, string text)
		{
			return DecodeNullTerminated(TransformBytes(mode, EncodeDefaultAlt(text)));
		}

		internal static byte[] TransformBytes(int mode, byte[] data)
		{
			return TransformRange(mode, data, 0, data.Length);
		}

		/// <summary>
		/// Runs the codec in the opposite direction to RunTransform: the data is set on its output
		/// side, GetSyncObject runs it, and the result is read from its input side. If the codec
		/// throws a ConnectionException, the caller gets an empty array rather than the exception.
		/// </summary>
		internal static byte[] TransformRange(int mode, byte[] data, int offset, int length)
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetHandleProgress(false);
			codec.SetOutputBytes(data, offset, length);
			codec.SetMode(mode);
			try
			{
				codec.GetSyncObject();
			}
			catch (ConnectionException)
			{
				return SessionBase.emptyBytes;
			}
			return codec.GetInputBytes();
		}

		public static string TransformToText(int mode, string text)
		{
			return DecodeDefault(TransformBytesRaw(mode, EncodeDefault(text)));
		}

		internal static string TransformToStringNoNull(int mode, string text)
		{
			return DecodeNullTerminated(TransformBytesRaw(mode, EncodeDefaultAlt(text)));
		}

		internal static string TransformTrimmed(int mode, string text)
		{
			string result = DecodeDefault(TransformBytesRaw(mode, EncodeDefault(text)));
			return (string)TransferPump.ReplaceText<string, string, string>(result, "\r\n", "", '\u009D', '\u0091');
		}

		internal static string TransformTrimmedLines(int mode, string text)
		{
			string result = DecodeNullTerminated(TransformBytesRaw(mode, EncodeDefaultAlt(text)));
			return (string)TransferPump.ReplaceText<string, string, string>(result, "\r\n", "", '\u0326', '\u032A');
		}

		internal static string TransformWithFlag(int mode, string text, bool flag)
		{
			return DecodeDefault(TransformBytesFlag(mode, EncodeDefault(text), flag));
		}

		internal static string TransformWithFlagText(int mode, string text, bool flag)
		{
			return DecodeNullTerminated(TransformBytesFlag(mode, EncodeDefaultAlt(text), flag));
		}

		internal static byte[] TransformBytesRaw(int mode, byte[] data)
		{
			return RunTransform(mode, data, 0, data.Length, false);
		}

		internal static byte[] TransformBytesFlag(int mode, byte[] data, bool flag)
		{
			return RunTransform(mode, data, 0, data.Length, flag);
		}

		internal static byte[] TransformRangeRaw(int mode, byte[] data, int offset, int length)
		{
			return RunTransform(mode, data, offset, length, false);
		}

		/// <summary>
		/// Sets the range as the codec's input, runs it with GetTimeoutValue and returns its output
		/// bytes. The flag is passed to SetUpperCaseHex. A ConnectionException becomes an empty
		/// array, and other exceptions propagate.
		/// </summary>
		internal static byte[] RunTransform(int mode, byte[] data, int offset, int length, bool flag)
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetUpperCaseHex(flag);
			codec.SetInputBytes(data, offset, length);
			codec.SetMode(mode);
			try
			{
				codec.GetTimeoutValue();
			}
			catch (ConnectionException)
			{
				return SessionBase.emptyBytes;
			}
			return codec.GetOutputBytes();
		}

		/// <summary>
		/// Combines length bytes into an int. For {0x01, 0x02}, littleEndian gives 0x0201 (513) and
		/// the other path gives 0x0102 (258). Each byte is masked with 255 so that no sign
		/// extension occurs.
		/// </summary>
		internal static int ReadUnsignedInt(byte[] data, int offset, int length, bool littleEndian)
		{
			int value = 0;
			if (littleEndian)
			{
				for (int index = 0; index < length; index++)
				{
					value |= (data[offset++] & 255) << 8 * index;
				}
			}
			else
			{
				while (length-- > 0)
				{
					value = value << 8 | data[offset++] & 255;
				}
			}
			return value;
		}

		internal static int ReadInt32(byte[] data, int offset, int length)
		{
			return ReadUnsignedInt(data, offset, length, false);
		}

		internal static long ReadInt64(byte[] data, int offset, int length)
		{
			long value = 0L;
			while (length-- > 0)
			{
				value = value << 8 | (long)(data[offset++] & 255);
			}
			return value;
		}

		/// <summary>
		/// If parsing succeeds but the value is negative, the default message is kept and
		/// ProtocolException 202 is thrown. If parsing throws, that exception's message is used
		/// instead.
		/// </summary>
		internal static int ParsePositiveInt(string text)
		{
			string message = (string)TransferPump.ReplaceText<string, string, string>("Invalid argument: could parse a positive integer value from \"", text, "\".", 'ɯ', 'ɤ');
			try
			{
				int value = NumberParser.ParseIntValue<string>(text, 760, 681);
				if (value >= 0)
				{
					return value;
				}
			}
			catch (Exception ex)
			{
				message = PathAndCryptoSupport.JoinPaths<string, string>("Error parsing positive integer: ", ProtocolException.GetMessage(ex), 515, 548);
			}
			throw new ProtocolException(202, message);
		}

		internal static int ParseInteger(string text)
		{
			try
			{
				return NumberParser.ParseIntValue<string>(EnumParser.I<string>(text, 10, 0), 182, 231);
			}
			catch (Exception ex)
			{
				string message = PathAndCryptoSupport.JoinPaths<string, string>("Error parsing integer: ", ProtocolException.GetMessage(ex), 860, 891);
				throw new ProtocolException(202, message);
			}
		}

		/// <summary>
		/// Drops high-order zero bytes, keeping at least one, then writes the least significant
		/// byte first. For 0x1234, the masks 0xFF000000 and 0x00FF0000 match nothing, so count ends
		/// at 2 and the result is {0x34, 0x12}. Negative values always take 4 bytes.
		/// </summary>
		internal static byte[] EncodeIntMinimal(int value)
		{
			int count = 4;
			uint mask = 4278190080u;
			while (count > 1 && ((long)(ulong)mask & value) == 0L)
			{
				count--;
				mask >>= 8;
			}
			byte[] result = new byte[count];
			for (int index = 0; index < count; index++)
			{
				result[index] = (byte)value;
				value >>= 8;
			}
			return result;
		}

		/// <summary>
		/// The size is capped at 4, and the lowest byte is written at the end of the array. For
		/// example, 258 with size 2 gives {0x01, 0x02}.
		/// </summary>
		internal static byte[] EncodeIntBigEndian(int value, int size)
		{
			size = MathHelper.ComputeMinimum(size, 4, 105, 111);
			byte[] result = new byte[size];
			int index = 0;
			while (index < size)
			{
				result[size - index++ - 1] = (byte)(value & 255);
				value >>= 8;
			}
			return result;
		}

		/// <summary>
		/// Reads at most 4 bytes and never past the end of data, so a short buffer simply yields
		/// fewer bytes.
		/// </summary>
		internal static int ReadBigEndianInt(byte[] data, int offset, int length)
		{
			length = MathHelper.ComputeMinimum(length, 4, 692, 690);
			length = MathHelper.ComputeMinimum(length, data.Length - offset, 907, 909);
			int value = 0;
			for (int index = offset; index < offset + length; index++)
			{
				value = value << 8 | data[index] & 255;
			}
			return value;
		}

		/// <summary>
		/// Pads one hex digit to two and keeps only the first two characters of longer output. For
		/// example, 5 gives "05", and 300 (hex 12C) gives "12".
		/// </summary>
		internal static string FormatHexByte(int value)
		{
			try
			{
				string hex = EnumParser.I<string>(FormatIntHex(value), 536, 529);
				if (EncodeStream.GetStringLength<string>(hex, 821, 770) > 2)
				{
					return TextCodec.Substring(hex, 0, 2);
				}
				if (EncodeStream.GetStringLength<string>(hex, 18, 37) < 2)
				{
					return PathAndCryptoSupport.JoinPaths<string, string>("0", hex, 400, 439);
				}
				return hex;
			}
			catch (Exception)
			{
				throw new ProtocolException(202, "Invalid argument.");
			}
		}

		internal static string ToSpacedHex(byte[] data)
		{
			return JoinHex(data, " ");
		}

		/// <summary>
		/// Values from a byte array are in the range 0 to 255 here, so each one formats as exactly
		/// two digits. The delimiter goes only between items, never at the end.
		/// </summary>
		internal static string JoinHex(byte[] data, string delim)
		{
			if (data == null)
			{
				return "";
			}
			TextBuilder builder = new TextBuilder();
			for (int index = 0; index < data.Length; index++)
			{
				builder.Append(FormatHexByte(data[index]));
				if (index < data.Length - 1)
				{
					builder.Append(delim);
				}
			}
			return (string)EdiHelpers.FormatAsString<object>(builder, 'ɨ', 558);
		}

		public static byte[] ExtractCertificate(byte[] data)
		{
			return DecodePem(data, "CERTIFICATE");
		}

		internal static byte[] ExtractCertificateBytes(byte[] data)
		{
			return WrapPem(data, "CERTIFICATE");
		}

		internal static byte[] WrapPem(byte[] buf, string desc)
		{
			return WrapPemWithPad(buf, desc, 5);
		}

		internal static byte[] WrapPemWithPad(byte[] buf, string desc, int numLeadingDashes)
		{
			return FormatPem(buf, desc, numLeadingDashes, "");
		}

		internal static byte[] FormatPem(byte[] buf, string desc, int numLeadingDashes, string prestuff)
		{
			return BuildPemBlock(buf, desc, numLeadingDashes, 72, prestuff);
		}

		/// <summary>
		/// The number of dashes is numLeadingDashes and the spaces make up the rest of 5, so 3
		/// dashes give "---  BEGIN CERTIFICATE  ---". Empty or null input gives an empty array and
		/// no markers.
		/// </summary>
		internal static byte[] BuildPemBlock(byte[] buf, string desc, int numLeadingDashes, int lineLen, string prestuff)
		{
			if (buf == null || buf.Length == 0)
			{
				return SessionBase.emptyBytes;
			}
			if (prestuff == null)
			{
				prestuff = "";
			}
			else if (EncodeStream.GetStringLength<string>(prestuff, 353, 342) > 0 && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(prestuff, "\r\n", 689, 'ʬ'))
			{
				prestuff = PathAndCryptoSupport.JoinPaths<string, string>(prestuff, "\r\n", 320, 359);
			}
			string dashes = "";
			string spaces = "";
			for (int index = 0; index < numLeadingDashes; index++)
			{
				dashes = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(dashes, '-', 20, 25);
			}
			for (int index = numLeadingDashes; index < 5; index++)
			{
				spaces = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(spaces, ' ', 437, 440);
			}
			string[] beginParts = new string[] { dashes, spaces, "BEGIN ", EnumParser.I<string>(desc, 90, 83), spaces, dashes, "\r\n" };
			byte[] begin = EncodeAsciiOrLatin1(MelmeTro.ScpportOps.DownloadFile.JoinStrings(beginParts, 126, 65));
			string[] endParts = new string[] { dashes, spaces, "END ", EnumParser.I<string>(desc, 503, 510), spaces, dashes, "\r\n" };
			byte[] end = EncodeAsciiOrLatin1(MelmeTro.ScpportOps.DownloadFile.JoinStrings(endParts, 182, 137));
			// IsAsciiOnly returns true when a byte above 127 is found. Only that input is run
			// through the codec in mode 1, with output lines of lineLen. Any other input is copied
			// into the block unchanged.
			if (IsAsciiOnly(buf))
			{
				MultiFormatCodec encoder = new MultiFormatCodec(null, new object());
				encoder.SetInputBytes(buf, 0, buf.Length);
				encoder.SetMode(1);
				encoder.SetLineLength(lineLen);
				encoder.GetTimeoutValue();
				buf = encoder.GetOutputBytes();
			}
			// The CodecBase.t bytes are appended only when buf does not already end with them, so
			// they are never doubled before the END marker.
			byte[] tail = ByteBuffer6.EndsWith(buf, CodecBase.t) ? SessionBase.emptyBytes : CodecBase.t;
			return new ByteBuffer6().Append(begin).AppendText(prestuff).Append(buf).Append(tail).Append(end).ToArray();
		}

		/// <summary>
		/// Only the first 5000 bytes are examined. The result is true as soon as one of them is
		/// above 127, and false otherwise.
		/// </summary>
		internal static bool IsAsciiOnly(byte[] data)
		{
			int limit = MathHelper.ComputeMinimum(5000, data.Length, 391, 385);
			for (int index = 0; index < limit; index++)
			{
				if (data[index] > 127)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The BEGIN marker is searched for first in the data itself. If it is missing, the data is
		/// taken as a path; if that file exists, the whole file replaces data and the search is
		/// repeated.
		/// </summary>
		internal static byte[] DecodePem(byte[] data, string desc)
		{
			if (data == null || data.Length == 0)
			{
				return SessionBase.emptyBytes;
			}
			byte[] begin = EncodeAsciiOrLatin1((string)TransferPump.ReplaceText<string, string, string>("-----BEGIN ", EnumParser.I<string>(desc, 644, 653), "-----", 'ğ', 'Ĕ'));
			byte[] end = EncodeAsciiOrLatin1((string)TransferPump.ReplaceText<string, string, string>("-----END ", EnumParser.I<string>(desc, 878, 871), "-----", 'ɩ', 'ɢ'));
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.AssignAll(data);
			int start = buffer.IndexOfAll(begin);
			if (start == -1)
			{
				FileInfoWrapper file = new FileInfoWrapper(DecodeDefault(data));
				if (file.Exists())
				{
					FileReader reader = null;
					try
					{
						reader = new FileReader(file.GetPath());
						// The buffer is sized from file.R, which is cast to int before the whole
						// file is read into it.
						data = new byte[(int)file.R];
						int read;
						int total = 0;
						// Keep reading until ReadInto returns 0 or less, because one call may fill only
						// part of the buffer.
						while ((read = reader.ReadInto(data, total, data.Length - total)) > 0)
						{
							total += read;
						}
						buffer.AssignAll(data);
					}
					catch (IOException)
					{
						return SessionBase.emptyBytes;
					}
					finally
					{
						if (reader != null)
							reader.CloseStream();
					}
				}
				start = buffer.IndexOfAll(begin);
			}
			// When the marker is found, the body starts after it. When it is not, the whole input
			// is used from index 0.
			if (start >= 0)
			{
				start += begin.Length;
			}
			else
			{
				start = 0;
			}
			int stop = buffer.IndexOfFrom(end, start);
			// If no END marker follows the start, IndexOfFrom's result is below start, so the body
			// runs to the end of data.
			if (stop < start)
			{
				stop = data.Length;
			}
			data = SliceBytes(data, start, stop - start);
			// A body with no byte above 127 in its first 5000 bytes goes through DecodeBytes. A
			// body with such a byte is returned as it is.
			if (!IsAsciiOnly(data))
			{
				data = DecodeBytes(data);
			}
			return data;
		}

		/// <summary>
		/// Compares the extracted certificate bodies, so the two inputs may differ in marker text
		/// or in being file paths and still match.
		/// </summary>
		internal static bool CertificatesEqual(byte[] certBytes, byte[] certBytes2)
		{
			return ByteBuffer6.ContentEquals(ExtractCertificate(certBytes), ExtractCertificate(certBytes2));
		}

		/// <summary>
		/// Two nulls count as equal, while one null against a non-null array does not.
		/// </summary>
		internal static bool BytesEqual(byte[] cs1, byte[] cs2)
		{
			if (cs1 == null && cs2 == null)
			{
				return true;
			}
			if (cs1 == null || cs2 == null || cs1.Length != cs2.Length)
			{
				return false;
			}
			for (int i = 0; i < cs1.Length; i++)
			{
				if (cs1[i] != cs2[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// CR, LF, CRLF and LFCR each become one CRLF, while CRCR gives two. A run of spaces and
		/// tabs becomes one space and is dropped at the start of the text or of a line. For
		/// example, "a \t b\r\n  c" becomes "a b\r\nc".
		/// </summary>
		internal static string NormalizeLineEndings(string text)
		{
			TextBuilder builder = new TextBuilder();
			char previous = '\0';
			for (int index = 0; index < EncodeStream.GetStringLength<string>(text, 691, 644); index++)
			{
				char current = DotStuffedReader.CharAt<string>(text, index, 'ʹ', 868);
				switch (current)
				{
					case '\n':
						if (previous == '\r')
						{
							// Clearing previous here makes the pair count as a single break and
							// also makes the whitespace that follows count as leading.
							previous = '\0';
							continue;
						}
						builder.Append("\r\n");
						break;
					case '\r':
						if (previous == '\n')
						{
							previous = '\0';
							continue;
						}
						builder.Append("\r\n");
						break;
					case '\t':
					case ' ':
						if (previous != '\n' && previous != '\r' && previous != '\0')
						{
							builder.Append(' ');
						}
						previous = '\0';
						continue;
					default:
						builder.Append(current);
						break;
				}
				previous = current;
			}
			return builder.ToString();
		}

		/// <summary>
		/// For example, 10 with mul 4 gives 10 + (4 - 2) % 4 = 12, and 12 stays 12. A mul of 0
		/// throws DivideByZeroException.
		/// </summary>
		public static int RoundUpToMultiple(int value, int mul)
		{
			return value + (mul - value % mul) % mul;
		}

		public static string JoinStrings(string s, string[] names)
		{
			return JoinStringRange(s, names, 0, (names != null) ? names.Length : 0);
		}

		/// <summary>
		/// len is clamped so that the range never passes the end of names. The separator s goes
		/// only between the joined items.
		/// </summary>
		public static string JoinStringRange(string s, string[] names, int init, int len)
		{
			if (names == null)
			{
				return "";
			}
			len = MathHelper.ComputeMinimum(len, names.Length - init, 477, 475);
			int end = init + len;
			TextBuilder builder = new TextBuilder();
			for (int index = init; index < end; index++)
			{
				if (index != init)
				{
					builder.Append(s);
				}
				builder.Append(names[index]);
			}
			return (string)EdiHelpers.FormatAsString<object>(builder, '\u0308', 846);
		}

		/// <summary>
		/// Every character in delim acts as a separator. With incl false, "a,,b," split on ","
		/// gives ["a","b"]; with incl true it gives ["a","","b"]. The piece after the last
		/// separator is added only when it is non-empty.
		/// </summary>
		public static string[] SplitString(string val, string delim, bool discardEmptyEntries, bool incl)
		{
			if (val == null || EncodeStream.GetStringLength<string>(val, 355, 340) == 0)
			{
				return new string[0];
			}
			char[] chars = (char[])ConfigKeys5.ConvertToChars<string>(val, 280, 373);
			char[] delimiters = (char[])ConfigKeys5.ConvertToChars<string>(delim, 737, 652);
			UntypedList parts = new UntypedList();
			int start = 0;
			for (int i = 0; i < chars.Length; i++)
			{
				for (int d = 0; d < delimiters.Length; d++)
				{
					if (chars[i] == delimiters[d])
					{
						int first = start;
						int last = i;
						// Trimming removes characters that SignerInfoParser.IsDelimiter accepts
						// from both ends of each piece before the empty check. The piece after the
						// last separator is never trimmed.
						if (discardEmptyEntries)
						{
							while (first < last && SignerInfoParser.IsDelimiter(chars[first], 892, 785))
							{
								first++;
							}
							while (first < last && SignerInfoParser.IsDelimiter(chars[last - 1], 511, 402))
							{
								last--;
							}
						}
						if (first != last || incl)
						{
							SessionHandler.CollectState<ArrayList, object>(parts, TextCodec.Substring(val, first, last), 466, 439);
						}
						start = i + 1;
						break;
					}
				}
			}
			if (start < EncodeStream.GetStringLength<string>(val, 226, 213))
			{
				parts.Add(TextCodec.TailOfString(val, start));
			}
			return (string[])parts.ToArray(typeof(string));
		}

		public static string[] SplitStringChecked(string val, string delim, bool discardEmptyEntries)
		{
			return SplitString(val, delim, discardEmptyEntries, false);
		}

		public static string[] SplitSimple(string s, string delim)
		{
			return SplitStringChecked(s, delim, false);
		}

		/// <summary>
		/// Items are compared with ConnectionFacade5.ValuesEqual, and -1 means no match. A null
		/// array throws.
		/// </summary>
		public static int IndexOfItem(object[] objects, object obj)
		{
			for (int index = 0; index < objects.Length; index++)
			{
				if (ConnectionFacade5.ValuesEqual<object, object>(obj, objects[index], 628, 557))
				{
					return index;
				}
			}
			return -1;
		}

		public static bool ContainsItem(object[] objects, object obj)
		{
			return IndexOfItem(objects, obj) >= 0;
		}

		public static bool ContainsBoth(object[] one, object[] two, object obj)
		{
			return ContainsItem(one, obj) && ContainsItem(two, obj);
		}

		public static string CapitalizeFirst(string s)
		{
			string first = TextCodec.Substring(s, 0, 1);
			return PathAndCryptoSupport.JoinPaths<string, string>(EnumParser.I<string>(first, 121, 112), TextCodec.TailOfString(s, 1), 713, 750);
		}

		public static long ParseLong(string s)
		{
			return ParseLongWithBase(s, 10);
		}

		/// <summary>
		/// Only base 16 selects hex parsing. Every other base is parsed as a decimal integer.
		/// </summary>
		public static long ParseLongWithBase(string s, int fromBase)
		{
			return CultureUtil.ParseLong<string>(s, (fromBase == 16) ? NumberStyles.HexNumber : NumberStyles.Integer, 816, 888);
		}

		/// <summary>
		/// The number is turned into numBytes bytes in ToBytesWithLength's order, then put through
		/// transform mode 8 and decoded to text.
		/// </summary>
		internal static string FormatLongBytes(long n, int numBytes)
		{
			byte[] value = ToBytesWithLength(n, numBytes);
			return DecodeDefault(TransformBytesRaw(8, value));
		}

		internal static string FormatLongWithFlag(long n, int numBytes, bool upperCase)
		{
			return DecodeDefault(MultiFormatCodec.EncodeBytesToHex(ToBytesWithLength(n, numBytes), upperCase));
		}

		public static char CharAtBuilder(TextBuilder sb, int idx)
		{
			return sb.CharAt(idx);
		}

		public static string SubstringBuilder(TextBuilder sb, int idx, int end)
		{
			return sb.Substring(idx, end - idx);
		}

		public static string SubstringFromBuilder(TextBuilder sb, int idx)
		{
			return SubstringBuilder(sb, idx, sb.Length);
		}

		public static string SubstringText(string s, int idx)
		{
			return (string)OpmlReader.SliceFrom<string>(s, idx, 256, 270);
		}

		public static string SubstringRange(string s, int idx, int end)
		{
			return (string)MonthNameProvider.SubstringOf<string>(s, idx, end - idx, 764, 682);
		}

		public static bool EqualsIgnoreCase(string s, string compareTo)
		{
			return IndexOfIgnoreCase(s, compareTo) == 0;
		}

		public static int IndexOfText(string s, string compareTo)
		{
			return CacheWriteStream.CompareStrings<string, string>(s, compareTo, 579, 'ȟ');
		}

		public static int IndexOfIgnoreCase(string s, string compareTo)
		{
			return RoutingFileService.CompareStrings<string, string>(s, compareTo, StringComparison.OrdinalIgnoreCase, 'ŋ', 'ő');
		}

		/// <summary>
		/// A null or empty encoding name falls back to US-ASCII. Any failure, including an unknown
		/// name, is rethrown as a ProtocolException that wraps the cause.
		/// </summary>
		internal static string DecodeWithEncoding(byte[] data, int offset, int length, string encoding)
		{
			try
			{
				if (encoding == null || EncodeStream.GetStringLength<string>(encoding, 549, 530) == 0)
				{
					encoding = "US-ASCII";
				}
				Encoding textEncoding = (Encoding)MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'Ī', 365);
				return (string)MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(textEncoding, data, offset, length, 569, 550);
			}
			catch (Exception ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal static string DecodeWithEncodingName(byte[] data, string encoding)
		{
			try
			{
				return DecodeWithEncoding(data, 0, data.Length, encoding);
			}
			catch (Exception ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal static string DecodeDefault(byte[] buf)
		{
			return DecodeDefaultRange(buf, 0, buf.Length);
		}

		internal static Encoding DefaultEncoding()
		{
			return (Encoding)SubtotalFunction.ResolveEncoding(0, 'Ά', 957);
		}

		internal static string DecodeDefaultRange(byte[] utf8Buf, int start, int length)
		{
			return (string)MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(DefaultEncoding(), utf8Buf, start, length, 920, 903);
		}

		internal static string DecodeAsciiOrLatin1(byte[] data)
		{
			return DecodeAsciiOrLatin1Range(data, 0, data.Length);
		}

		/// <summary>
		/// On WinCE, US-ASCII is used; on every other platform, ISO-8859-1 is used.
		/// </summary>
		internal static string DecodeAsciiOrLatin1Range(byte[] data, int offset, int length)
		{
			if (RowMatcher.q<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(729, 740), 'I', 36) == PlatformID.WinCE)
			{
				return DecodeWithEncoding(data, offset, length, "US-ASCII");
			}
			return DecodeWithEncoding(data, offset, length, Latin1Name);
		}

		/// <summary>
		/// Only one trailing zero byte is removed. Any zero bytes earlier in the array stay in the
		/// string.
		/// </summary>
		internal static string DecodeNullTerminated(byte[] bytes)
		{
			bool noTerminator = bytes == null || bytes.Length <= 0 || bytes[bytes.Length - 1] != 0;
			if (noTerminator)
			{
				return DecodeRangeWithEncoding(bytes, 0, bytes.Length);
			}
			return DecodeRangeWithEncoding(bytes, 0, bytes.Length - 1);
		}

		internal static string DecodeRangeWithEncoding(byte[] cstr, int offset, int length)
		{
			return (string)MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(RsaKeyBase2.GetEncoding(662, 'ˤ'), cstr, offset, length, 113, 110);
		}

		/// <summary>
		/// A null or empty encoding name uses the default encoding, and failures are wrapped in
		/// ProtocolException.
		/// </summary>
		internal static byte[] EncodeWithName(string cs, string encoding)
		{
			try
			{
				if (encoding == null || EncodeStream.GetStringLength<string>(encoding, 623, 600) == 0)
				{
					return EncodeDefault(cs);
				}
				Encoding textEncoding = (Encoding)MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'Å', 130);
				return (byte[])PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(textEncoding, cs, 370, 'ķ');
			}
			catch (Exception ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal static byte[] EncodeDefault(string cs)
		{
			return (byte[])PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(DefaultEncoding(), cs, 919, 'ϒ');
		}

		internal static byte[] EncodeAsciiOrLatin1(string cs)
		{
			if (RowMatcher.q<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(969, 1012), 'Ȇ', 619) == PlatformID.WinCE)
			{
				return EncodeWithName(cs, "US-ASCII");
			}
			return EncodeWithName(cs, Latin1Name);
		}

		internal static byte[] EncodeDefaultAlt(string cs)
		{
			return (byte[])PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(RsaKeyBase2.GetEncoding(847, '\u033D'), cs, 217, '\u009C');
		}

		internal static string FormatIntHex(int n)
		{
			return (string)BotsParser.FormatValue<string>(ref n, "X", '6', 46);
		}

		internal static long ParseHexLong(string s)
		{
			return CultureUtil.ParseLong<string>(s, NumberStyles.HexNumber, 45, 88);
		}

		internal static long ParseHexLongSimple(string s)
		{
			return CultureUtil.ParseLong<string>(s, NumberStyles.HexNumber, 743, 687);
		}

		/// <summary>
		/// A "\0" is appended before conversion, so the array is one character longer than s.
		/// </summary>
		internal static char[] ToCharArray(string s)
		{
			return (char[])ConfigKeys5.ConvertToChars<string>(PathAndCryptoSupport.JoinPaths<string, string>(s, "\0", 119, 80), 902, 1003);
		}

		public static short ReadInt16At(byte[] buf, int off)
		{
			return (short)ReadBigEndianRange(buf, off, 2);
		}

		public static short ReadInt16(byte[] buf)
		{
			return ReadInt16At(buf, 0);
		}

		public static int ReadInt32At(byte[] buf, int off)
		{
			return (int)ReadBigEndianRange(buf, off, 4);
		}

		public static int ReadInt32Value(byte[] buf)
		{
			return ReadInt32At(buf, 0);
		}

		public static long ReadInt64At(byte[] buf, int off)
		{
			return ReadBigEndianRange(buf, off, 8);
		}

		public static long ReadInt64Value(byte[] buf)
		{
			return ReadInt64At(buf, 0);
		}

		/// <summary>
		/// Reads most significant byte first and stops at the end of buf. So {0x01, 0x02} with
		/// length 4 yields 0x0102.
		/// </summary>
		public static long ReadBigEndianRange(byte[] buf, int off, int len)
		{
			long value = 0L;
			while (len > 0 && off < buf.Length)
			{
				value = value << 8 | (long)(buf[off++] & 255);
				len--;
			}
			return value;
		}

		/// <summary>
		/// Reads from the last byte of the range back to the first, so {0x01, 0x02} yields 0x0201.
		/// If the range does not fit inside n, the result is 0.
		/// </summary>
		public static long ReadLittleEndianRange(byte[] n, int noff, int nlen)
		{
			long value = 0L;
			while (nlen > 0 && noff + nlen <= n.Length)
			{
				value = value << 8 | (long)(n[noff + nlen - 1] & 255);
				nlen--;
			}
			return value;
		}

		public static byte[] ToBytesInt16(short n)
		{
			return ToBytesWithLength(n, 2);
		}

		public static byte[] ToBytesInt32(int n)
		{
			return ToBytesWithLength(n, 4);
		}

		public static byte[] ToBytesInt64(long n)
		{
			return ToBytesWithLength(n, 8);
		}

		public static byte[] ToBytesWithLength(long n, int size)
		{
			byte[] data = new byte[size];
			WriteBytesLittleEndian(n, data, 0, size);
			return data;
		}

		public static byte[] ToBytesBigEndian(long n, int size)
		{
			byte[] data = new byte[size];
			WriteBytesBigEndian(n, data, 0, size);
			return data;
		}

		public static void WriteInt16(short n, byte[] data, int off)
		{
			WriteBytesLittleEndian((long)n, data, off, 2);
		}

		public static void WriteInt32(int n, byte[] data, int off)
		{
			WriteBytesLittleEndian((long)n, data, off, 4);
		}

		public static void WriteInt64(long n, byte[] data, int off)
		{
			WriteBytesLittleEndian(n, data, off, 8);
		}

		/// <summary>
		/// Writes the lowest byte at off + size - 1 and moves toward off, so 258 with size 2
		/// becomes {0x01, 0x02}. The ToBytes and Write helpers above all use this order.
		/// </summary>
		public static void WriteBytesLittleEndian(long n, byte[] data, int off, int size)
		{
			for (int index = off + size - 1; index >= off; index--)
			{
				data[index] = (byte)(n & 255L);
				n >>= 8;
			}
		}

		/// <summary>
		/// Writes the lowest byte at off and moves upward, so 258 with size 2 becomes {0x02, 0x01}.
		/// </summary>
		public static void WriteBytesBigEndian(long n, byte[] data, int off, int size)
		{
			int last = off + size - 1;
			for (int index = off; index <= last; index++)
			{
				data[index] = (byte)(n & 255L);
				n >>= 8;
			}
		}

		/// <summary>
		/// The separator is added after every item except the last. A null array throws.
		/// </summary>
		public static string JoinWithSeparator(string[] s, string sep)
		{
			TextBuilder builder = new TextBuilder();
			for (int index = 0; index < s.Length; index++)
			{
				builder.Append(PathAndCryptoSupport.JoinPaths<string, string>(s[index], (index < s.Length - 1) ? sep : "", 591, 616));
			}
			return (string)EdiHelpers.FormatAsString<object>(builder, 'ę', 351);
		}
	}
}
