/*
 * Static helpers for bytes, strings and PEM data: charset-aware encoding and decoding, base64 and
 * stream transforms run through TransferCodec, big- and little-endian integer packing, hex
 * formatting and string splitting. PEM handling goes in two directions. BuildPemBlock wraps a
 * payload between BEGIN and END lines that it builds. ExtractPemContent finds the payload between
 * markers, and when no marker is present it treats the input as a file path. Both charset-based
 * paths pass the name through NormalizeCharsetName before looking it up, and they rethrow failures
 * as HttpOpsException. The static constructor fills the marker arrays and the candidate list that
 * DetectEncoding walks in order.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;

namespace HttpOpsl
{
	internal class CertificateCodec : CodecBase
	{
		/// <summary>
		/// Returns the first entry of Encodings under which the bytes decode and re-encode to
		/// exactly the same bytes, so the array order is a priority order. If no candidate
		/// round-trips, it returns "". A decode or encode failure comes out of DecodeWithCharset as
		/// an HttpOpsException, which ends the search instead of moving on to the next candidate.
		/// </summary>
		public static string DetectEncoding(byte[] data)
		{
			for (int index = 0; index < Encodings.Length; index++)
			{
				byte[] roundTrip = EncodeStringWithCharset(DecodeWithCharset(data, Encodings[index]), Encodings[index]);
				if (BytesEqual(data, roundTrip))
				{
					return Encodings[index];
				}
			}
			return "";
		}

		public static string NullToEmptyString(string text)
		{
			return text == null ? "" : text;
		}

		public static byte[] NullToEmptyBytes(byte[] data)
		{
			return data == null ? EmptyBytes : data;
		}

		/// <summary>
		/// Unlike NullToEmptyBytes, a non-null input is copied into a new array through CopyRange.
		/// </summary>
		public static byte[] CopyOrEmptyBytes(byte[] data)
		{
			return data == null ? EmptyBytes : CopyRange(data, 0, data.Length);
		}

		/// <summary>
		/// Clamps the requested range to the array instead of throwing. Offset is held to
		/// 0..Length, a negative count becomes 0, and the count is cut to what remains. For
		/// example, length 10, offset 8 and count 5 give a 2-byte copy of bytes 8 and 9.
		/// </summary>
		public static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] result;
			if (data == null)
			{
				result = EmptyBytes;
			}
			else
			{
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
				result = CopyRange(data, offset, count);
			}
			return result;
		}

		/// <summary>
		/// Performs no bounds checks of its own, so callers such as Slice must pass a range that
		/// fits.
		/// </summary>
		private static byte[] CopyRange(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			NetworkHelpers.CopyBytes(data, offset, result, 0, count);
			return result;
		}

		/// <summary>
		/// Decodes the bytes as UTF-8 and feeds the text to StringToBytes; ExtractPemContent uses
		/// this on payloads that contain no byte above 127.
		/// </summary>
		internal static byte[] RoundTripBytes(byte[] data)
		{
			return StringToBytes(DecodeUtf8(data));
		}

		internal static byte[] StringToBytes(string text)
		{
			return SetOfAttributeValuesEncoder.DecodeBase64Bytes<string>(text, 'ű', 257);
		}

		/// <summary>
		/// This method and the ones down to ConvertBase64Bytes only fill in defaults (offset 0, the
		/// whole length, line breaks on) and all end in FormatBase64.
		/// </summary>
		internal static byte[] DecodeBase64(byte[] data)
		{
			return DecodeBase64Options(data, true);
		}

		internal static byte[] DecodeBase64Options(byte[] data, bool insertLineBreaks)
		{
			return ConvertBase64Bytes(data, 0, data.Length, insertLineBreaks);
		}

		internal static string EncodeBase64Text(byte[] data)
		{
			// Runs the bytes through EncodeBase64Bytes with line breaks on, then decodes that
			// output as UTF-8 text.
			return DecodeUtf8(EncodeBase64Bytes(data, 0, data.Length));
		}

		internal static byte[] EncodeBase64Bytes(byte[] data, int offset, int count)
		{
			return ConvertBase64Bytes(data, offset, count, true);
		}

		internal static byte[] ConvertBase64Bytes(byte[] data, int offset, int count, bool insertLineBreaks)
		{
			return FormatBase64(data, offset, count, insertLineBreaks, 76);
		}

		/// <summary>
		/// The flag picks Base64FormattingOptions.InsertLineBreaks or None for
		/// PingFrame.EncodeBase64Text, and the resulting text is returned as UTF-8 bytes.
		/// </summary>
		internal static byte[] FormatBase64(byte[] data, int offset, int count, bool insertLineBreaks, int lineLength)
		{
			return EncodeUtf8(PingFrame.EncodeBase64Text(data, offset, count, insertLineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None, 205, 218));
		}

		internal static byte[] ApplyStreamTransform(int mode, byte[] data)
		{
			return RunStreamTransform(mode, data, 0, data.Length);
		}

		/// <summary>
		/// Configures a fresh TransferCodec with the input range and mode, runs it through
		/// ShouldUseManagedFallback and reads the output back from GetLastError as a byte array. An
		/// HttpOpsException during the run yields an empty array, while any other exception
		/// propagates.
		/// </summary>
		internal static byte[] RunStreamTransform(int mode, byte[] data, int offset, int count)
		{
			TransferCodec codec = new TransferCodec(null, new object());
			codec.SetHandleProgress(false);
			codec.SetInputRange(data, offset, count);
			codec.SetMode(mode);
			try
			{
				codec.ShouldUseManagedFallback();
			}
			catch (HttpOpsException)
			{
				return EmptyBytes;
			}
			return (byte[])codec.GetLastError();
		}

		internal static string TransformStringFromText(int mode, string text)
		{
			return DecodeUtf8(TransformBytes(mode, EncodeUtf8(text)));
		}

		/// <summary>
		/// Same as TransformStringFromText, but every CRLF pair is then removed from the result.
		/// </summary>
		internal static string TransformTextNormalized(int mode, string text)
		{
			string result = DecodeUtf8(TransformBytes(mode, EncodeUtf8(text)));
			return result.Replace("\r\n", "");
		}

		internal static byte[] TransformBytes(int mode, byte[] data)
		{
			return TransformBytesFull(mode, data, 0, data.Length, false);
		}

		internal static byte[] TransformBytesWithFlag(int mode, byte[] data, bool uppercase)
		{
			return TransformBytesFull(mode, data, 0, data.Length, uppercase);
		}

		internal static byte[] TransformBytesRange(int mode, byte[] data, int offset, int count)
		{
			return TransformBytesFull(mode, data, offset, count, false);
		}

		/// <summary>
		/// The mirror of RunStreamTransform. The data goes in through SetOutputRange,
		/// IsMasterThread runs the codec, and the result comes back from GetInputBytes. The
		/// uppercase flag goes to SetUppercaseHex, and an HttpOpsException again gives an empty
		/// array.
		/// </summary>
		internal static byte[] TransformBytesFull(int mode, byte[] data, int offset, int count, bool uppercase)
		{
			TransferCodec codec = new TransferCodec(null, new object());
			codec.SetEncodeHash(false);
			codec.SetUppercaseHex(uppercase);
			codec.SetOutputRange(data, offset, count);
			codec.SetMode(mode);
			try
			{
				codec.IsMasterThread();
			}
			catch (HttpOpsException)
			{
				return EmptyBytes;
			}
			return codec.GetInputBytes();
		}

		/// <summary>
		/// Packs count bytes into an int, so more than 4 bytes shifts the earliest ones out. With
		/// littleEndian, byte i lands at bit 8*i; otherwise each new byte is shifted in at the
		/// bottom. For example, bytes 01 02 give 0x0201 little-endian and 0x0102 otherwise.
		/// </summary>
		internal static int ReadIntWithOrder(byte[] data, int offset, int count, bool littleEndian)
		{
			int result = 0;
			if (littleEndian)
			{
				for (int index = 0; index < count; index++)
				{
					result |= (data[offset++] & 255) << 8 * index;
				}
			}
			else
			{
				while (count-- > 0)
				{
					result = result << 8 | data[offset++] & 255;
				}
			}
			return result;
		}

		/// <summary>
		/// Passes false, so ReadIntWithOrder takes its most-significant-byte-first branch.
		/// </summary>
		internal static int ReadIntLittleEndian(byte[] data, int offset, int count)
		{
			return ReadIntWithOrder(data, offset, count, false);
		}

		internal static int ParseInt(string text)
		{
			try
			{
				// Trim runs inside the try, so a null string also ends up wrapped as
				// HttpOpsException 202.
				return StreamWrapper.ParseInt<string>(text.Trim(), 988, 'ά');
			}
			catch (Exception ex)
			{
				string message = "Error parsing integer: " + HttpOpsException.GetMessage(ex);
				throw new HttpOpsException(202, message);
			}
		}

		/// <summary>
		/// Drops leading zero bytes from the top of the value, keeping at least one, then writes
		/// the remaining bytes least-significant first. For 0x1234 the mask test fails at
		/// 0xFF000000 and 0x00FF0000 and succeeds at 0x0000FF00, giving length 2 and bytes 34 12.
		/// Zero gives the single byte 00.
		/// </summary>
		internal static byte[] EncodeIntMinimal(int value)
		{
			int length = 4;
			uint mask = 4278190080u;
			while (length > 1 && (mask & (uint)value) == 0)
			{
				length--;
				mask >>= 8;
			}
			byte[] result = new byte[length];
			for (int index = 0; index < length; index++)
			{
				result[index] = (byte)value;
				value >>= 8;
			}
			return result;
		}

		/// <summary>
		/// Writes the low length bytes most-significant first, with the length capped at 4. For
		/// example, 0x0102 with length 2 gives 01 02, and with length 3 gives 00 01 02.
		/// </summary>
		internal static byte[] EncodeIntFixed(int value, int length)
		{
			length = Math.Min(length, 4);
			byte[] result = new byte[length];
			int index = 0;
			while (index < length)
			{
				result[length - index++ - 1] = (byte)(value & 255);
				value >>= 8;
			}
			return result;
		}

		/// <summary>
		/// Always yields exactly two hex characters. A single digit is left-padded with 0, so 10
		/// gives "0A". A longer string keeps only its first two characters, so 0x1AB gives "1A" and
		/// not its low byte.
		/// </summary>
		internal static string IntToText(int value)
		{
			string hex;
			string result;
			try
			{
				hex = FilterCriteria.ToUpperString<string>(IntToHexString(value), 747, 'ˈ');
				if (hex.Length > 2)
				{
					result = hex.Substring(0, 2);
				}
				else
				{
					if (hex.Length < 2)
					{
						result = "0" + hex;
					}
					else
					{
						result = hex;
					}
				}
			}
			catch (Exception)
			{
				throw new HttpOpsException(202, "Invalid argument.");
			}
			return result;
		}

		internal static string FormatHexBytes(byte[] data)
		{
			return FormatHexWithSeparator(data, " ");
		}

		/// <summary>
		/// Null gives "". Otherwise each byte becomes two hex characters, with the separator placed
		/// between bytes but not after the last, so 0A FF with " " gives "0A FF".
		/// </summary>
		internal static string FormatHexWithSeparator(byte[] data, string separator)
		{
			string result;
			if (data == null)
			{
				result = "";
			}
			else
			{
				TextBuilder2 builder = new TextBuilder2();
				for (int index = 0; index < data.Length; index++)
				{
					builder.Append(IntToText(data[index]));
					if (index < data.Length - 1)
					{
						builder.Append(separator);
					}
				}
				result = builder.ToText();
			}
			return result;
		}

		public static byte[] ExtractCertificate(byte[] data)
		{
			return ExtractPemContent(data, "CERTIFICATE");
		}

		/// <summary>
		/// Defaults to five dashes, no extra header text and 72-character lines for BuildPemBlock.
		/// </summary>
		internal static byte[] ReadPemSection(byte[] data, string label)
		{
			return ReadPemSectionChecked(data, label, 5);
		}

		internal static byte[] ReadPemSectionChecked(byte[] data, string label, int dashCount)
		{
			return ReadPemSectionWithEncoding(data, label, dashCount, "");
		}

		internal static byte[] ReadPemSectionWithEncoding(byte[] data, string label, int dashCount, string headers)
		{
			return BuildPemBlock(data, label, dashCount, 72, headers);
		}

		/// <summary>
		/// Builds BEGIN and END lines with dashCount dashes on each side and pads with 5 -
		/// dashCount spaces inside the dashes, so dashCount 3 gives "---  BEGIN X  ---". Empty or
		/// null data returns an empty array without any markers.
		/// </summary>
		internal static byte[] BuildPemBlock(byte[] data, string label, int dashCount, int lineLength, string headers)
		{
			string dashes;
			string padding;
			int index;
			byte[] beginLine;
			byte[] endLine;
			byte[] lineEnd;
			byte[] result;
			if (data == null || data.Length == 0)
			{
				result = EmptyBytes;
			}
			else
			{
				if (headers == null)
				{
					headers = "";
				}
				else
				{
					// A CRLF is appended to non-empty headers when MatchesName does not match them
					// against "\r\n", so the payload does not continue on the header's line.
					if (headers.Length > 0 && !SubjectAltName.MatchesName<string, string>(headers, "\r\n", 239, '\u008F'))
					{
						headers += "\r\n";
					}
				}
				dashes = "";
				padding = "";
				for (index = 0; index < dashCount; index++)
				{
					dashes = dashes + "-";
				}
				for (index = dashCount; index < 5; index++)
				{
					padding = padding + " ";
				}
				string[] parts = new string[]
				{
					dashes,
					padding,
					"BEGIN ",
					FilterCriteria.ToUpperString<string>(label, 336, 'ų'),
					padding,
					dashes,
					"\r\n"
				};
				beginLine = EncodeAsciiOrLatin1(string.Concat(parts));
				parts = new string[]
				{
					dashes,
					padding,
					"END ",
					FilterCriteria.ToUpperString<string>(label, 573, 'Ȟ'),
					padding,
					dashes,
					"\r\n"
				};
				endLine = EncodeAsciiOrLatin1(string.Concat(parts));
				// IsAsciiText returns true when a byte above 127 appears in the first 5000 bytes,
				// and only then is the payload run through TransferCodec mode 1 with the given
				// line length.
				if (IsAsciiText(data))
				{
					TransferCodec codec = new TransferCodec(null, new object());
					codec.SetOutputRange(data, 0, data.Length);
					codec.SetMode(1);
					codec.SetLineLength(lineLength);
					codec.IsMasterThread();
					data = codec.GetInputBytes();
				}
				// A CRLF is added only when the payload does not already end with CrLfBytes, so
				// the END line always starts on its own line without leaving a blank line before
				// it.
				lineEnd = ByteBuffer.EndsWith(data, CrLfBytes) ? EmptyBytes : CrLfBytes;
				result = new ByteBuffer().AppendAll(beginLine).AppendText(headers).AppendAll(data).AppendAll(lineEnd).AppendAll(endLine).ToArray();
			}
			return result;
		}

		/// <summary>
		/// Scans at most the first 5000 bytes and returns true as soon as one exceeds 127. Bytes
		/// after that point are never checked.
		/// </summary>
		internal static bool IsAsciiText(byte[] data)
		{
			int limit = Math.Min(5000, data.Length);
			int index = 0;
			while (index < limit)
			{
				if (data[index] > 127)
				{
					return true;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Looks for the BEGIN marker in the data. When it is missing, the bytes are read as UTF-8
		/// text naming a file, and an existing file's contents replace the input before the search
		/// is repeated. A missing BEGIN marker makes the slice start at 0, and a missing END marker
		/// makes it run to the end, so unmarked input is returned whole.
		/// </summary>
		internal static byte[] ExtractPemContent(byte[] data, string label)
		{
			byte[] beginMarker;
			byte[] endMarker;
			ByteBuffer buffer;
			int start;
			int end;
			if (data == null || data.Length == 0)
			{
				return EmptyBytes;
			}
			beginMarker = EncodeAsciiOrLatin1("-----BEGIN " + FilterCriteria.ToUpperString<string>(label, 479, 'Ǽ') + "-----");
			endMarker = EncodeAsciiOrLatin1("-----END " + FilterCriteria.ToUpperString<string>(label, 572, 'ȟ') + "-----");
			buffer = new ByteBuffer();
			buffer.SetAll(data);
			start = buffer.IndexOf(beginMarker);
			if (start == -1)
			{
				FileHandle file = new FileHandle(DecodeUtf8(data));
				if (file.Exists())
				{
					StreamAdapter stream = null;
					try
					{
						stream = new StreamWrapper(new FileBackedStream(file));
						// The buffer is sized from the file length, and the loop keeps reading
						// until ReadBlock returns 0 or the buffer is full. An IOException returns
						// an empty array, and the finally block closes the stream on every path.
						data = new byte[(int)file.GetSize()];
						int read = 0;
						int total = 0;
						while ((read = stream.ReadBlock(data, total, data.Length - total)) > 0)
						{
							total += read;
						}
						buffer.SetAll(data);
					}
					catch (IOException)
					{
						return EmptyBytes;
					}
					finally
					{
						if (stream != null)
							stream.CloseStream();
					}
				}
				start = buffer.IndexOf(beginMarker);
			}
			if (start >= 0)
			{
				// Moves past the marker so that the marker text is excluded from the slice.
				start += beginMarker.Length;
			}
			else
			{
				start = 0;
			}
			end = buffer.IndexOfFrom(endMarker, start);
			// IndexOfFrom returns -1 when no END marker is found, which is below start here, so
			// the slice then runs to the end of the data.
			if (end < start)
			{
				end = data.Length;
			}
			data = Slice(data, start, end - start);
			// Payloads with no byte above 127 in their first 5000 bytes go through the UTF-8 round
			// trip in RoundTripBytes; the others are returned as sliced.
			if (!IsAsciiText(data))
			{
				data = RoundTripBytes(data);
			}
			return data;
		}

		/// <summary>
		/// Compares only the extracted payloads, so text around the markers is ignored. Because
		/// ExtractCertificate also reads files, either argument may be a path.
		/// </summary>
		internal static bool CertificatesEqual(byte[] first, byte[] second)
		{
			return ByteBuffer.ContentEquals(ExtractCertificate(first), ExtractCertificate(second));
		}

		/// <summary>
		/// Two nulls are equal, one null is never equal to an array, and arrays of different length
		/// are unequal. Otherwise the loop stops at the first differing byte.
		/// </summary>
		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			bool result;
			if (first == null && second == null)
			{
				result = true;
			}
			else
			{
				if (first != null && second != null && first.Length == second.Length)
				{
					result = true;
					for (int index = 0; index < first.Length; index++)
					{
						if (first[index] != second[index])
						{
							result = false;
							break;
						}
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Each character of separators is a separate delimiter, not part of a substring. With
		/// trim, whitespace is removed from both ends of each piece, and empty pieces are kept only
		/// with keepEmpty. For example, "a,,b," split on "," gives a and b, or a, "" and b with
		/// keepEmpty. No empty piece is produced after a trailing separator, because partStart then
		/// equals the length.
		/// </summary>
		public static string[] SplitString(string text, string separators, bool trim, bool keepEmpty)
		{
			char[] chars;
			char[] separatorChars;
			BracketList parts;
			int partStart;
			int start;
			int end;
			string rest;
			if (text == null || text.Length == 0)
			{
				return new string[0];
			}
			chars = BufferedStage.ConvertToChars<string>(text, 906, 969);
			separatorChars = BufferedStage.ConvertToChars<string>(separators, 92, 31);
			parts = new BracketList();
			partStart = 0;
			for (int index = 0; index < chars.Length; index++)
			{
				for (int separatorIndex = 0; separatorIndex < separatorChars.Length; separatorIndex++)
				{
					if (chars[index] == separatorChars[separatorIndex])
					{
						start = partStart;
						end = index;
						if (trim)
						{
							while (start < end && char.IsWhiteSpace(chars[start]))
							{
								start++;
							}
							while (start < end && char.IsWhiteSpace(chars[end - 1]))
							{
								end--;
							}
						}
						if (!(start == end && !keepEmpty))
						{
							SequencePipeline.AddUnique<object, ArrayList>(parts, Substring(text, start, end), 39, '\u0004');
						}
						partStart = index + 1;
						break;
					}
				}
			}
			// Handles the text after the last separator, which the loop never emits because it
			// only reacts to separator characters.
			if (partStart < text.Length)
			{
				rest = SubstringFrom(text, partStart);
				if (trim)
				{
					rest = ByteBuffer.DecodeOrTrim<string>(rest, 358, 353);
				}
				if (rest.Length > 0 || keepEmpty)
				{
					parts.Add(rest);
				}
			}
			return (string[])parts.ToArray(typeof(string));
		}

		public static string[] SplitStringTrimmed(string text, string separators, bool trim)
		{
			return SplitString(text, separators, trim, false);
		}

		public static string[] SplitStringSimple(string text, string separators)
		{
			return SplitStringTrimmed(text, separators, false);
		}

		public static string CapitalizeFirst(string text)
		{
			string first = Substring(text, 0, 1);
			return FilterCriteria.ToUpperString<string>(first, 818, '̑') + SubstringFrom(text, 1);
		}

		/// <summary>
		/// Packs the value big-endian into length bytes, runs TransformBytes mode 8 on them and
		/// decodes the result as UTF-8.
		/// </summary>
		internal static string EncodeLongToString(long value, int length)
		{
			byte[] bytes = EncodeLongBytes(value, length);
			return DecodeUtf8(TransformBytes(8, bytes));
		}

		internal static string EncodeLongWithFlag(long value, int length, bool flag)
		{
			return DecodeUtf8(TransferCodec.EncodeHexBytes(EncodeLongBytes(value, length), flag));
		}

		/// <summary>
		/// Converts an exclusive end index into the length that TextBuilder2.Substring takes.
		/// </summary>
		public static string SubstringBuilder(TextBuilder2 builder, int start, int end)
		{
			return builder.Substring(start, end - start);
		}

		public static string SubstringFromIndex(TextBuilder2 builder, int start)
		{
			return SubstringBuilder(builder, start, builder.GetLength());
		}

		public static string SubstringFrom(string text, int start)
		{
			return text.Substring(start);
		}

		/// <summary>
		/// Takes an exclusive end index like SubstringBuilder, so Substring("abc", 1, 3) asks for 2
		/// characters starting at 1.
		/// </summary>
		public static string Substring(string text, int start, int end)
		{
			return SafeContentsSet.ExtractSubstring<string>(text, start, end - start, 422, 457);
		}

		public static bool EqualsIgnoreCase(string first, string second)
		{
			return CompareIgnoreCase(first, second) == 0;
		}

		public static int CompareIgnoreCase(string first, string second)
		{
			// Ordinal comparison with case ignored. string.Compare orders null before any string
			// and treats two nulls as equal, so EqualsIgnoreCase(null, null) is true.
			return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A null or empty charset falls back to UTF-8. Any other name is normalized before lookup,
		/// and any exception from the lookup or the decode is rethrown wrapped in HttpOpsException.
		/// </summary>
		internal static string DecodeBytesWithCharset(byte[] data, int offset, int count, string charset)
		{
			string result;
			try
			{
				if (charset == null || charset.Length == 0)
				{
					result = DecodeUtf8Range(data, offset, count);
				}
				else
				{
					System.Text.Encoding encoding = CertificateDecoder.GetEncodingByName<string>(NormalizeCharsetName(charset), '\u0098', 187);
					result = CertificateSequenceEncoder.DecodeString<System.Text.Encoding>(encoding, data, offset, count, 681, 732);
				}
			}
			catch (Exception ex)
			{
				throw new HttpOpsException(ex);
			}
			return result;
		}

		/// <summary>
		/// Matching is done on a lowercased copy, so "EUCJP" and "eucjp" both become "euc-jp".
		/// Names that match no alias are returned exactly as given, without lowercasing, and null
		/// or empty input is returned unchanged.
		/// </summary>
		protected static string NormalizeCharsetName(string charset)
		{
			string name;
			string result;
			if (IsNullOrEmpty(charset))
			{
				result = charset;
			}
			else
			{
				name = charset.ToLower();
				if (name.Equals("utf8"))
				{
					result = "UTF-8";
				}
				else
				{
					if (name.Equals("euc") || name.Equals("eucjp") || name.Equals("eucjpms") || name.Equals("eucjp-win") || name.Equals("eucjis") || name.Equals("euc_jp") || name.Equals("eucjp-ms") || name.Equals("euc-jp-ms") || name.Equals("euc-jis-2004") || name.Equals("euc-jp-open") || name.Equals("ujis"))
					{
						result = "euc-jp";
					}
					else
					{
						if (name.Equals("cp932") || name.Equals("ms932") || name.Equals("windows-31j") || name.Equals("cswindows31j") || name.Equals("sjis-win") || name.Equals("shift_jis-2004") || name.Equals("jis_c6220-1969-jp"))
						{
							result = "shift_jis";
						}
						else
						{
							if (name.Equals("iso-2022-jp-1") || name.Equals("iso-2022-jp-2") || name.Equals("iso-2022-jp-ms") || name.Equals("jis") || name.Equals("jis-ms"))
							{
								result = "iso-2022-jp";
							}
							else
							{
								if (name.Equals("ansi_x3.110-1983") || name.Equals("iso-ir-99") || name.Equals("csa_t500-1983") || name.Equals("naplps") || name.Equals("csiso99naplps"))
								{
									result = "us-ascii";
								}
								else
								{
									if (name.Equals("8bit"))
									{
										result = "ISO-8859-1";
									}
									else
									{
										if (name.Equals("cp-850") || name.Equals("cp850"))
										{
											result = "cp850";
										}
										else
										{
											if (name.Equals("cp1252") || name.Equals("cp-1252"))
											{
												result = "windows-1252";
											}
											else
											{
												if (name.Equals("t.101-g2") || name.Equals("iso-ir-128"))
												{
													result = "UTF-8";
												}
												else
												{
													result = charset;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		internal static string DecodeWithCharset(byte[] data, string charset)
		{
			string result;
			try
			{
				result = DecodeBytesWithCharset(data, 0, data.Length, charset);
			}
			catch (Exception ex)
			{
				throw new HttpOpsException(ex);
			}
			return result;
		}

		internal static string DecodeUtf8(byte[] data)
		{
			return DecodeUtf8Range(data, 0, data.Length);
		}

		internal static System.Text.Encoding GetUtf8Encoding()
		{
			return RsaBinaryKey.GetDefaultEncoding(994, 999);
		}

		internal static string DecodeUtf8Range(byte[] data, int offset, int count)
		{
			return CertificateSequenceEncoder.DecodeString<System.Text.Encoding>(GetUtf8Encoding(), data, offset, count, 281, 364);
		}

		internal static string DecodeAsciiOrLatin1(byte[] data)
		{
			return DecodeAsciiRange(data, 0, data.Length);
		}

		internal static string DecodeAsciiRange(byte[] data, int offset, int count)
		{
			string result;
			// WinCE uses US-ASCII. Every other platform uses ISO-8859-1, where each byte maps to
			// one character, so EncodeAsciiOrLatin1 can map the text back to the same bytes.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				result = DecodeBytesWithCharset(data, offset, count, "US-ASCII");
			}
			else
			{
				result = DecodeBytesWithCharset(data, offset, count, "ISO-8859-1");
			}
			return result;
		}

		/// <summary>
		/// Drops exactly one trailing zero byte before decoding; any earlier zeros stay in the
		/// string.
		/// </summary>
		internal static string DecodeTrimmedNull(byte[] data)
		{
			string result;
			if (data != null && data.Length > 0 && data[data.Length - 1] == 0)
			{
				result = DecodeRangeWithEncoding(data, 0, data.Length - 1);
			}
			else
			{
				result = DecodeRangeWithEncoding(data, 0, data.Length);
			}
			return result;
		}

		internal static string DecodeRangeWithEncoding(byte[] data, int offset, int count)
		{
			return CertificateSequenceEncoder.DecodeString<System.Text.Encoding>(ContentTypeCodec.GetEncoding('õ', '\u008E'), data, offset, count, 500, 385);
		}

		/// <summary>
		/// Follows the same rules as DecodeBytesWithCharset: UTF-8 when no charset is given, a
		/// normalized name otherwise, and failures wrapped in HttpOpsException.
		/// </summary>
		internal static byte[] EncodeStringWithCharset(string text, string charset)
		{
			byte[] result;
			try
			{
				if (charset == null || charset.Length == 0)
				{
					result = EncodeUtf8(text);
				}
				else
				{
					result = IdeaCore.GetBytesFromText<string, System.Text.Encoding>(CertificateDecoder.GetEncodingByName<string>(NormalizeCharsetName(charset), 'Κ', 953), text, 'Ó', 168);
				}
			}
			catch (Exception ex)
			{
				throw new HttpOpsException(ex);
			}
			return result;
		}

		internal static byte[] EncodeUtf8(string text)
		{
			return IdeaCore.GetBytesFromText<string, System.Text.Encoding>(GetUtf8Encoding(), text, 'ƈ', 499);
		}

		internal static byte[] EncodeAsciiOrLatin1(string text)
		{
			byte[] result;
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				result = EncodeStringWithCharset(text, "US-ASCII");
			}
			else
			{
				result = EncodeStringWithCharset(text, "ISO-8859-1");
			}
			return result;
		}

		internal static byte[] EncodeWithDefaultCharset(string text)
		{
			return IdeaCore.GetBytesFromText<string, System.Text.Encoding>(ContentTypeCodec.GetEncoding('˖', 'ʭ'), text, 'ͻ', 768);
		}

		/// <summary>
		/// Casting to uint means negative values print as 8 hex digits, so -1 gives "FFFFFFFF",
		/// which IntToText then cuts to "FF".
		/// </summary>
		internal static string IntToHexString(int value)
		{
			return ((uint)value).ToString("X", null);
		}

		internal static long ParseHexLong(string text)
		{
			return XteaEncryptor.ParseInt<string>(text, NumberStyles.HexNumber, 243, 'Ë');
		}

		internal static long ParseHexLongAlt(string text)
		{
			return NumberParser.ParseLong<string>(text, NumberStyles.HexNumber, 513, 634);
		}

		/// <summary>
		/// Appends a "\0" terminator, so the array is one element longer than the string.
		/// </summary>
		internal static char[] ToCharArray(string text)
		{
			return BufferedStage.ConvertToChars<string>(text + "\0", 254, 189);
		}

		/// <summary>
		/// Reads at most 4 bytes big-endian. Near the end of the array it reads fewer, giving a
		/// smaller value; for example, 01 02 at the end gives 0x0102.
		/// </summary>
		public static int ReadInt32(byte[] data, int offset)
		{
			return (int)ReadLongBigEndian(data, offset, 4);
		}

		public static int ReadInt32First(byte[] data)
		{
			return ReadInt32(data, 0);
		}

		/// <summary>
		/// Stops at the end of the array instead of throwing, so a short array yields only the
		/// bytes that are present.
		/// </summary>
		public static long ReadLongBigEndian(byte[] data, int offset, int count)
		{
			long result = 0L;
			while (count > 0 && offset < data.Length)
			{
				result = result << 8 | data[offset++] & 255;
				count--;
			}
			return result;
		}

		/// <summary>
		/// Walks from the last byte of the range back to the first, so 01 02 at offset 0 with count
		/// 2 gives 0x0201. A range that runs past the array fails the loop test at once and returns
		/// 0.
		/// </summary>
		public static long ReadLongLittleEndian(byte[] data, int offset, int count)
		{
			long result = 0L;
			while (count > 0 && offset + count <= data.Length)
			{
				result = result << 8 | data[offset + count - 1] & 255;
				count--;
			}
			return result;
		}

		public static byte[] EncodeInt32(int value)
		{
			return EncodeLongBytes(value, 4);
		}

		public static byte[] EncodeInt64(long value)
		{
			return EncodeLongBytes(value, 8);
		}

		public static byte[] EncodeLongBytes(long value, int length)
		{
			byte[] result = new byte[length];
			WriteLongBigEndian(value, result, 0, length);
			return result;
		}

		public static byte[] EncodeLongLittleEndian(long value, int length)
		{
			byte[] result = new byte[length];
			WriteLongLittleEndian(value, result, 0, length);
			return result;
		}

		/// <summary>
		/// Fills the range from its last index backwards with successive low bytes, so 0x0102 with
		/// length 4 gives 00 00 01 02. Bytes above length are dropped.
		/// </summary>
		public static void WriteLongBigEndian(long value, byte[] target, int offset, int length)
		{
			int index = offset + length - 1;
			while (index >= offset)
			{
				target[index] = (byte)(value & 255L);
				index--;
				value >>= 8;
			}
		}

		/// <summary>
		/// Fills the range from its first index forwards with successive low bytes, so 0x0102 with
		/// length 4 gives 02 01 00 00.
		/// </summary>
		public static void WriteLongLittleEndian(long value, byte[] target, int offset, int length)
		{
			int index = offset;
			int end = offset + length;
			while (index < end)
			{
				target[index] = (byte)(value & 255L);
				index++;
				value >>= 8;
			}
		}

		public static string JoinStrings(string[] parts, string separator)
		{
			TextBuilder2 builder = new TextBuilder2();
			for (int index = 0; index < parts.Length; index++)
			{
				// The separator is added after every part except the last, so "a" and "b" joined
				// with "," give "a,b".
				builder.Append(parts[index] + ((index < parts.Length - 1) ? separator : ""));
			}
			return builder.ToText();
		}

		public static bool IsNullOrEmpty(string text)
		{
			return text == null || text.Length <= 0;
		}

		public static string GetEnvironmentValue()
		{
			return RsaBinaryKey.CreateGuid(265, 'ő').ToString();
		}

		/// <summary>
		/// The result holds all of first followed by all of second.
		/// </summary>
		public static byte[] ConcatBytes(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			NetworkHelpers.CopyBytes(first, 0, result, 0, first.Length);
			NetworkHelpers.CopyBytes(second, 0, result, first.Length, second.Length);
			return result;
		}

		/// <summary>
		/// Encodings is the candidate order that DetectEncoding tries. The markers use the same
		/// Latin-1 or ASCII encoding that ExtractPemContent uses to build its own markers.
		/// </summary>
		static CertificateCodec()
		{
			PemBeginMarker = EncodeAsciiOrLatin1("-----BEGIN CERTIFICATE-----");
			PemEndMarker = EncodeAsciiOrLatin1("-----END CERTIFICATE-----");
			Encodings = new string[]
			{
				"ISO-2022-JP",
				"UTF-8",
				"SHIFT_JIS",
				"EUC-JP"
			};
		}

		internal static byte[] PemBeginMarker;

		internal static byte[] PemEndMarker;

		internal static string[] Encodings;
	}
}
