/*
 * Converts between bytes, text, integers and PEM-style armoured blocks through static helpers.
 * Text conversion goes through charset lookups that first map alias names to a few canonical
 * names. DecodeFirstCharset picks the first name in CharsetNames whose decode-then-encode round
 * trip gives back the input bytes. ExtractPemPayload searches for BEGIN/END markers, falling back
 * to reading the input as a file path, then slices out the payload and may base64-decode it.
 * BuildPemBlock goes the other way, wrapping data between generated marker lines. Several
 * transforms set up a fresh MailCodec session, run it, and return its result, or an empty array
 * when it throws SmtpException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace SmtpOpsu
{
  /// <summary>
  /// Derives from MailConstants, whose EmptyBytes and CrLf serve as the empty result and the line
  /// end throughout this class.
  /// </summary>
  internal class CertificateCodec : MailConstants
  {
    /// <summary>
    /// Marker bytes are built through EncodeAscii, so they follow the same platform-dependent
    /// charset choice as every other call to it.
    /// </summary>
    internal static byte[] BeginMarker = EncodeAscii("-----BEGIN CERTIFICATE-----");
    internal static byte[] EndMarker = EncodeAscii("-----END CERTIFICATE-----");

    /// <summary>
    /// Order matters: DecodeFirstCharset tries these names from first to last and stops at the
    /// first one that round-trips.
    /// </summary>
    internal static string[] CharsetNames =
      { "ISO-2022-JP", "UTF-8", "SHIFT_JIS", "EUC-JP" };

    //
    //===================================================
    //
    internal ExtendedArrayList buffer2;
    internal string cachedText;
    internal string cachedLabel;
    //
    //===================================================
    //
    public static string DecodeFirstCharset(byte[] data)
    {
      // Each candidate is tested by decoding the bytes and encoding the text again, and only an
      // exact byte-for-byte match counts, so a lossy decode is rejected. Decode and encode errors
      // come back wrapped in SmtpException and are not caught here, so a failing charset ends the
      // whole search with an exception.
      for (
        int i = 0;
        i < CharsetNames.Length;
        i++)
      {
        if (
          BytesEqual(
          data,
          EncodeTextWithCharset(DecodeTextOrThrow(data, CharsetNames[i]), CharsetNames[i]) as byte[])
          )
          return CharsetNames[i];
      }

      // Reached only when no candidate reproduced the input.
      return "";
    }
    //
    //===================================================
    //
    public static string NullToEmpty(string text)
    {
      return
        (text == null ? "" : text)
        as string;
    }
    /// <summary>
    /// Returns the same array instance when it is not null; CopyBytesOrEmpty is the variant that
    /// gives a separate array.
    /// </summary>
    public static byte[] NullToEmptyBytes(byte[] data)
    {
      return
        (data == null ? MailConstants.EmptyBytes : data)
        as byte[];
    }
    /// <summary>
    /// A non-null input always yields a new array of the same length, so later writes to the result
    /// do not reach the caller's array.
    /// </summary>
    public static byte[] CopyBytesOrEmpty(byte[] data)
    {
      return
        (data == null ? MailConstants.EmptyBytes : CopyRange(data, 0, data.Length))
        as byte[];
    }
    /// <summary>
    /// Clamps both arguments instead of throwing. Example: with length 10, offset 8 and count 5,
    /// count is cut to 2 and the last two bytes are returned. With offset 12, offset is pulled back
    /// to 10 and an empty array comes back.
    /// </summary>
    public static byte[] SafeSlice(byte[] data, int offset, int count)
    {
      if (data == null)
        return MailConstants.EmptyBytes;
      if (offset < 0)
        offset = 0;
      if (offset > data.Length)
        offset = data.Length;
      if (count < 0)
        count = 0;
      if (offset + count > data.Length)
        count = data.Length - offset;

      return CopyRange(data, offset, count);
    }
    //--------
    private static byte[] CopyRange(byte[] data, int offset, int count)
    {
      byte[] result = new byte[count];
      Array.Copy(data, offset, result, 0, count);

      return result as byte[];
    }
    //
    //===================================================
    // base64 encoding/decoding
    //
		internal static byte[] DecodeBase64Bytes(byte[] data)
		{
			// The input bytes are first turned into text with the default encoding, so they must
			// already hold base64 characters.
			return FromBase64String(DecodeDefault(data));
		}

		internal static byte[] FromBase64String(string text)
		{
			return
				SetOfAttributeValues.DecodeBase64<string>(text, 661, 675)
				as byte[];
		}

		//
		//===================================================
		//
		internal static byte[] EncodeBase64Wrapped(byte[] data)
		{
			// With InsertLineBreaks, Convert.ToBase64String puts a CRLF after every 76 output
			// characters.
			return EncodeBase64Option(data, true);
		}

		internal static byte[] EncodeBase64Option(byte[] data, bool lineBreaks)
		{
			return EncodeBase64Range(data, 0, data.Length, lineBreaks);
		}

		/// <summary>
		/// Returns the line-broken base64 form as a string, decoded from the bytes with the default
		/// encoding.
		/// </summary>
		internal static string EncodeBase64Text(byte[] data)
		{
			return
				DecodeDefault(EncodeBase64Segment(data, 0, data.Length))
				as string;
		}

		internal static byte[] EncodeBase64Segment(byte[] data, int offset, int count)
		{
			return EncodeBase64Range(data, offset, count, true) as byte[];
		}

		internal static byte[] EncodeBase64Range(byte[] data, int offset, int count, bool lineBreaks)
		{
			return EncodeBase64Core(data, offset, count, lineBreaks, 76) as byte[];
		}

		internal static byte[] EncodeBase64Core(byte[] data, int offset, int count, bool lineBreaks, int lineLength)
		{
			// Convert.ToBase64String does the encoding, and the resulting text is turned back into
			// bytes with the default encoding.
			return
				EncodeDefault(
				  Convert.ToBase64String(
					data, offset, count,
					lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None
				  )
				)
				as byte[];
		}

		// Hex Encoding/Decoding
		//
		//===================================================
		//
		internal static string TransformTextWithKey(int mode, string text)
		{
			// Text is encoded and decoded with the default encoding on both sides of
			// TransformBytesWithKey.
			return
				DecodeDefault(
					TransformBytesWithKey(mode, EncodeDefault(text))
				)
				as string;
		}

		internal static byte[] TransformBytesWithKey(int mode, byte[] data)
		{
			return TransformRangeWithKey(mode, data, 0, data.Length) as byte[];
		}

		internal static byte[] TransformRangeWithKey(int mode, byte[] data, int offset, int count)
		{
			// Each call builds its own session, so nothing carries over between calls. The steps
			// run in this order: the setting is applied, then the range and mode are set, then
			// GetRetries runs, and only after that is GetLastError read as the result.
			ExpectSession session = new MailCodec(null, new object());

			((MailCodec)session).SetPlatformSecurity(false);

			(session as MailCodec).SetResultRange(data, offset, count);
			((MailCodec)session).SetIntValue(mode);

			byte[] result;
			try
			{
				((MailCodec)session).GetRetries();
			}
			catch (SmtpException e)
			{
				// Any SmtpException from the run is reported as an empty array, so callers cannot
				// tell a failure apart from empty output.
				return MailConstants.EmptyBytes as byte[];
			}

			result = (session as MailCodec).GetLastError();

			return result as byte[];
		}

		internal static string TransformTextToString(int mode, string text)
		{
			return
				DecodeDefault(TransformBytes(mode, EncodeDefault(text)))
				as string;
		}

		internal static byte[] TransformBytes(int mode, byte[] data)
		{
			return
				TransformRangeMode(mode, data, 0, data.Length, false)
				as byte[];
		}

		internal static byte[] TransformBytesMode(int mode, byte[] data, bool upperCase)
		{
			return
				TransformRangeMode(mode, data, 0, data.Length, upperCase)
				as byte[];
		}

		internal static byte[] TransformRange(int mode, byte[] data, int offset, int count)
		{
			return
				TransformRangeMode(mode, data, offset, count, false)
				as byte[];
		}

		/// <summary>
		/// Follows the same pattern as TransformRangeWithKey, with an upper-case flag added.
		/// ThrowPendingErrors is the run step and IsPlatformBypassed supplies the result bytes.
		/// </summary>
		internal static byte[] TransformRangeMode(int mode, byte[] data, int offset, int count, bool upperCase)
		{
			ExpectSession session = new MailCodec(null, new object());

			((MailCodec)session).SetEncodeHash(false);
			(session as MailCodec).SetUpperCaseHex(upperCase);
			((MailCodec)session).SetPayloadRange(data, offset, count);
			((MailCodec)session).SetIntValue(mode);
			byte[] result;

			try
			{
				(session as MailCodec).ThrowPendingErrors();
			}
			catch (SmtpException e)
			{
				return MailConstants.EmptyBytes as byte[];
			}

			result = (session as MailCodec).IsPlatformBypassed();

			return result as byte[];
		}
    //
    //===================================================
    // Helpers
    //
		internal static int ReadInteger(byte[] data, int offset, int count, bool littleEndian)
		{
			// Combines count bytes into an int. Example: bytes 0x01,0x02 give 0x0201 in
			// little-endian order and 0x0102 in big-endian order.
			int i = 0;

			if (littleEndian)
			{
				for (int p = 0; p < count; )
				{
					// The p-th byte is placed 8*p bits up.
					i |= (data[offset++] & 0xFF) << 8 * p;
					p++;
				}
			}
			else
			{
				while (count-- > 0)
				{
					// Each new byte is shifted in below the bytes read before it.
					i = (i << 8) | (data[offset++] & 0xFF);
				}
			}

			return i;
		}

		internal static int ReadBigEndianInt(byte[] data, int offset, int count)
		{
			return ReadInteger(data, offset, count, false);
		}
		//
		//===================================================
		//
		internal static int ParseInteger(string text)
		{
			try
			{
				// Any failure in normalizing or parsing becomes SmtpException code 202, with the
				// original message appended.
				return ParameterSequence.ParseInt<string>(TextNormalizer.H<string>(text, 26, 70), 382, 374);
			}
			catch (Exception e)
			{
				throw new SmtpException(202, "Error parsing integer: " + SmtpException.GetMessage(e));
			}
		}

		/// <summary>
		/// Writes the value little-endian in as few bytes as it needs. Example: 0x1234 gives two
		/// bytes, 0x34 then 0x12. Zero gives the single byte 0x00.
		/// </summary>
		internal static byte[] EncodeIntMinimal(int value)
		{
			int length = 4;
			uint mask = (uint)0xff << (8 * (length - 1));
			// Drops high bytes that are zero but always keeps at least one. A negative value has
			// its top byte set, so it keeps all four.
			while (length > 1 && (mask & value) == 0)
			{
				length--;
				mask >>= 8;
			}

			byte[] result = new byte[length];

			for (int k = 0; k < length; ++k)
			{
				result[k] = (byte)value;
				value >>= 8;
			}

			return result as byte[];
		}

		/// <summary>
		/// Writes the value big-endian into a fixed width, after the length has been passed through
		/// ComputeMinimum with 4. Example: 0x0102 with length 2 gives 0x01,0x02.
		/// </summary>
		internal static byte[] EncodeIntFixed(int value, int length)
		{
			length = ExtendedMailClient.ComputeMinimum(length, 4, 223, 235);
			byte[] result = new byte[length];
			var k = 0;
			while (k < length)
			{
				// Fills from the last index backward, so the lowest byte ends up last.
				result[length - ++k] = (byte)(value & 0xFF);
				value >>= 8;
			}

			return result as byte[];
		}
    //
    //===================================================
    //
		internal static string IntToPaddedHex(int value)
		{
      try
      {
        // Format "X" gives hex digits, which are then trimmed or padded to exactly two characters.
        string s = Rc5Cipher.NormalizeToUpper<string>(IntToHexString(value), 'Η', 'ϛ');
        // A longer result keeps its first two characters, which are the high-order digits.
        // Example: 0x1234 gives "12".
        if (LimitedStream.GetStringLength<string>(s as string, 833, 840) > 2)
          return SubstringRange(s as string, 0, 2);

        // A one-character result gets a leading zero. Example: 0x0A gives "A", which becomes "0A".
        if (LimitedStream.GetStringLength<string>(s, 882, 891) < 2)
          return ContentTypeInfo.ConcatStrings<string, string>("0", s, 77, 119);
        
        return s;
      }
      catch (Exception e)
      {
        // Any failure on the way is reported as SmtpException 202.
        throw new SmtpException(202, "Invalid argument.");
      }
		}

    internal static string JoinHexBytesWithSpace(byte[] data)
    {
      return JoinHexBytes(data, " ");
    }

    /// <summary>
    /// Writes each byte as two hex characters, with the separator only between bytes. Example:
    /// 0x0A,0xFF with " " gives "0A FF". Null data gives "".
    /// </summary>
    internal static string JoinHexBytes(byte[] data, string separator)
    {
      if (data == null)
        return "";

      TextBuilder sb = new TextBuilder();
      for (int i = 0; i < data.Length; i++)
      {
        sb.Append(CertificateCodec.IntToPaddedHex(data[i]));

        if (i < data.Length - 1)
          sb.Append(separator);
      }

      return sb.ToString();
    }

    /// <summary>
    /// A shortcut for ExtractPemPayload with the label CERTIFICATE.
    /// </summary>
    public static byte[] UnwrapCertificate(byte[] data)
    {
      return ExtractPemPayload(data, "CERTIFICATE");
    }
    //
    //===================================================
    //
    internal static byte[] ExtractPemBlock(byte[] data, string label)
    {
      // The chain fixes five dashes, no headers and a line length of 72 before reaching
      // BuildPemBlock.
      return ExtractPemBlockIndented(data, label, 5) as byte[];
    }

    internal static byte[] ExtractPemBlockIndented(byte[] data, string label, int dashCount)
    {
      return BuildPemBlockIndented(data, label, dashCount, "") as byte[];
    }

    internal static byte[] BuildPemBlockIndented(byte[] data, string label, int dashCount, string headers)
    {
      return BuildPemBlock(data, label, dashCount, 72, headers) as byte[];
    }

    /// <summary>
    /// Assembles, in order, the begin line, the headers, the data, a CRLF if the data lacks one,
    /// and the end line. Null or empty data returns an empty array with no marker lines at all.
    /// </summary>
    internal static byte[] BuildPemBlock(byte[] data, string label, int dashCount, int lineLength, string headers)
    {
      if (data == null || data.Length == 0)
        return MailConstants.EmptyBytes;

      if (headers == null)
        headers = "";
      else
      {
        // Non-empty headers get a trailing CRLF so the data starts on its own line.
        if (LimitedStream.GetStringLength<string>(headers, 730, 723) > 0)
        {
          if (!headers.EndsWith("\r\n"))
            headers = ContentTypeInfo.ConcatStrings<string, string>(headers, "\r\n", 782, 820);
        }
      }

      string dashes = "";
      string padding = "";
      // Puts dashCount dashes on each side and fills the shortfall from five with spaces. Example:
      // dashCount 3 gives "---" plus two spaces, so the begin line is "---  BEGIN <label>  ---".
      // With dashCount 5 or more there is no padding.
      for (int i = 0; i < dashCount; i++)
        dashes = TextBuilder.Concat<object, object>(dashes as string, (object)'-', 681, 'ʷ');
      for (int i = dashCount; i < 5; i++)
        padding = TextBuilder.Concat<object, object>(padding, (object)' ', 124, 'b');

      // The label goes through NormalizeToUpper, and the marker line ends in CRLF.
      byte[] beginLine = EncodeAscii(
        LineJoiner.W(
          new string[]
          {
            dashes as string,
            padding,
            "BEGIN ",
            Rc5Cipher.NormalizeToUpper<string>(label, '΅', 'ω'),
            padding,
            dashes as string,
            "\r\n"
          },
          95, 'n'
        )
      );
      byte[] endLine = EncodeAscii(
        LineJoiner.W(
          new string[]
          {
            dashes as string,
            padding as string,
            "END ",
            Rc5Cipher.NormalizeToUpper<string>(label, '̎', '͂'),
            padding,
            dashes as string,
            "\r\n"
          },
          92, 'm'
        )
      );

      // This branch runs only when IsAsciiOnly returns true, which happens when a byte above 0x7F
      // is found. The session runs with mode 1 and the given line length, and its output replaces
      // data.
      if (IsAsciiOnly(data))
      {
        ExpectSession session = new MailCodec(null, new object());

        (session as MailCodec).SetPayloadRange(data, 0, data.Length);
        ((MailCodec)session).SetIntValue(1);
        (session as MailCodec).SetLineLength(lineLength);
        ((MailCodec)session).ThrowPendingErrors();

        data = ((MailCodec)session).IsPlatformBypassed();
      }

      // Adds a CRLF only when the data does not already end in one, so the end marker always
      // starts a new line without a blank line before it.
      byte[] lineEnd = ByteBuffer.EndsWith(data, MailConstants.CrLf) ? MailConstants.EmptyBytes : MailConstants.CrLf;

      return
        new ByteBuffer().Append(beginLine as byte[]).AppendText(headers).Append(data).Append(lineEnd as byte[]).Append(endLine as byte[]).ToArray()
        as byte[];
    }

		/// <summary>
		/// Scans at most as many bytes as ComputeMinimum gives for 5000 and the length. Returns
		/// true as soon as a byte above 0x7F appears, and false when that window holds none,
		/// including for empty data.
		/// </summary>
		internal static bool IsAsciiOnly(byte[] data)
		{
			int limit = ExtendedMailClient.ComputeMinimum(5000, data.Length, 431, 411);
			for (int i = 0; i < limit; i++)
			if (data[i] > 0x7f)
				return true;

			return false;
		}

		/// <summary>
		/// Returns the bytes between the BEGIN and END markers for the label, base64-decoded when
		/// the check below allows it.
		/// </summary>
		internal static byte[] ExtractPemPayload(byte[] data, string label)
		{
			if (data == null || data.Length == 0)
				return MailConstants.EmptyBytes;

			// The markers searched for have exactly five dashes and no padding spaces.
			byte[] startRegion =
				EncodeAscii(
				  SecurityContext.JoinStrings<string, string, string>(
					"-----BEGIN ",
					Rc5Cipher.NormalizeToUpper<string>(label, '~', '2'),
					"-----",
					463, 'ƛ'
				  )
				);

			byte[] endRegion =
				EncodeAscii(
				  SecurityContext.JoinStrings<string, string, string>(
					"-----END ",
					Rc5Cipher.NormalizeToUpper<string>(label, 'Ϛ', 'Ζ'),
					"-----",
					108, '8'
				  )
				);

			ByteBuffer pemBuffer = new ByteBuffer();
			pemBuffer.Set(data);

			// When there is no begin marker, the input is read as a file path in the default
			// encoding. An existing file is read in full and searched again, and otherwise the
			// original bytes stay in use.
			int start = pemBuffer.IndexOf(startRegion);
			if (start == -1)
			{
				FileEntry entry = new FileEntry(DecodeDefault(data));
				if (entry.Exists())
				{
					StreamWrapper2 reader = null;
					try
					{
						reader = (StreamWrapper2)(Stream)new BufferedReadStream(new CharTableSecond(entry));
						// The array is sized from the file length, and the loop keeps reading
						// until ReadRange returns 0, so short reads are still filled in.
						data = new byte[(int)entry.Length()];
						int read;
						int pos = 0;
						while ((read = reader.ReadRange(data, pos, data.Length - pos)) > 0)
							pos += read;

						pemBuffer.Set(data);
					}
					catch (IOException e)
					{
						// A read failure gives an empty array, and the finally block still runs.
						return MailConstants.EmptyBytes as byte[];
					}
					finally
					{
						// Flush closes the base stream.
						if (reader != null)
							reader.Flush();
					}
				}

				start = pemBuffer.IndexOf(startRegion as byte[]);
			}

			// The payload starts just past the begin marker. With no marker anywhere, the whole
			// input or file content is used from position 0.
			if (start >= 0)
				start += startRegion.Length;
			else if (start < 0)
				start = 0;

			// The end marker is searched for only after the start. When it is missing, IndexOf
			// gives -1, which is below start, so the slice runs to the end of the data.
			int end = pemBuffer.IndexOf(endRegion as byte[], start);
			if (end < start)
				end = data.Length;

			// SafeSlice clamps the range. The slice is then base64-decoded only when IsAsciiOnly
			// is false, meaning no byte above 0x7F was found in the scanned window.
			data = SafeSlice(data, start, end - start);
			if (!IsAsciiOnly(data))
				data = DecodeBase64Bytes(data);

			return data as byte[];
		}
    //
    //===========================================================
    //
    internal static bool CertificatesEqual(byte[] first, byte[] second)
    {
      // Two inputs count as equal when their extracted payloads match byte for byte, even if their
      // wrapping differs.
      return
        ByteBuffer.SequenceEqual(UnwrapCertificate(first), UnwrapCertificate(second));
    }
    //
    //===================================================
    //
    internal static bool BytesEqual(byte[] first, byte[] second)
    {
			// Two nulls are equal and a null against a non-null is not. Otherwise the lengths are
			// compared first, then each byte.
			if (first == null && second == null)
				return true;

			if (first == null || second == null || first.Length != second.Length)
				return false;

			for (int j = 0; j < first.Length; j++)
			{
				if (first[j] != second[j])
					return false;
			}

			return true;
    }
    //
    //===================================================
    //
    public static string[] SplitText(string text, string separators, bool trim, bool keepEmpty)
    {
      // Null or empty text gives an empty array.
      if (text == null || LimitedStream.GetStringLength<string>(text, 491, 482) == 0)
        return new string[0];

      char[] chars = BlowfishDecryptor.ConvertToCharArray<string>(text, 715, 733);
      char[] separatorChars = BlowfishDecryptor.ConvertToCharArray<string>(separators, 548, 562);
      ExtendedArrayList parts = new ExtendedArrayList();

      int start = 0;
      // Every character is checked against each separator character, and any single one of them
      // splits the text.
      for (int i = 0; i < chars.Length; i++)
      {
        for (int j = 0; j < separatorChars.Length; j++)
        {
          if (chars[i] == separatorChars[j])
          {
            int first = start;
            int last = i;

            if (trim)
            {
              // Trimming moves both ends inward past characters that IsWordBoundary accepts.
              while (first < last && SmtpTcpConnection.IsWordBoundary(chars[first], 70, 107))
                first++;
              while (first < last && SmtpTcpConnection.IsWordBoundary(chars[last - 1], 71, 106))
                last--;
            }

            // Add non-empty matches
            if (first != last || keepEmpty)
              parts.Add(SubstringRange(text, first, last));

            // Mark the end of the last match
            start = i + 1;
            // Stops at the first matching separator, so a character is counted as a separator only
            // once.
            break;
          }
        }
      }

      // Add the trailing match
      if (start < LimitedStream.GetStringLength<string>(text, 491, 482))
      {
        // Handles the piece after the last separator. Text that ends in a separator gives no
        // trailing piece even when keepEmpty is set. Example: "a,,b" split on "," gives a and b,
        // or a, an empty string and b with keepEmpty. "a," with keepEmpty gives only a.
        object s = SubstringFrom(text, start);

        // The trailing piece is trimmed by TextNormalizer.H rather than by the IsWordBoundary
        // loops used for the inner pieces.
        if (trim)
            s = TextNormalizer.H<string>(s as string, 811, 887);

        if (LimitedStream.GetStringLength<string>(s as string, 784, 793) != 0 || keepEmpty)
          parts.Add(s as string);
      }

      // ToArray with typeof(string) returns a string array rather than an object array.
      return (string[])parts.ToArray(typeof(string));
    }

    public static string[] SplitTextIgnoreEmpty(string text, string separators, bool trim)
    {
      return SplitText(text, separators, trim, false);
    }

    public static string[] SplitTextSimple(string text, string separators)
    {
      return SplitTextIgnoreEmpty(text, separators, false);
    }
    //
    //==========================================================
    //
    public static string FormatHeaderLine(string text)
    {
      // Passes the first character through NormalizeToUpper and appends the rest of the text
      // unchanged.
      return
        (ContentTypeInfo.ConcatStrings<string, string>(Rc5Cipher.NormalizeToUpper<string>(SubstringRange(text, 0, 1), 'ƫ', 'ǧ'), SubstringFrom(text, 1), 248, 194)) as string;
    }
    //
    //===================================================
    //
    internal static string LongToBase64String(long value, int size)
    {
      // Writes the value big-endian into size bytes, runs TransformBytes with mode 8, and decodes
      // the result with the default encoding.
      return DecodeDefault(TransformBytes(8, (byte[])LongToBytes(value, size))) as string;
    }

    internal static string LongToBase64Option(long value, int size, bool upperCase)
    {
      // Uses the same big-endian bytes but passes them through MailCodec.ToHexString with the
      // upper-case flag.
      return DecodeDefault(MailCodec.ToHexString((byte[])LongToBytes(value, size), upperCase)) as string;
    }
    //
    //===================================================
    // Substring with Beginning & Ending Index
    //
    public static char CharAtBuilder(TextBuilder builder, int index)
    {
       return (builder.CharAt(index));
    }

    /// <summary>
    /// The end index is exclusive. Example: start 2 and end 5 return three characters.
    /// </summary>
    public static string SubstringBuilder(TextBuilder builder, int start, int end)
    {
      return
        (builder.Substring(start, end - start)) as string;
    }

    public static string SuffixBuilder(TextBuilder builder, int start)
    {
      return
        (SubstringBuilder(builder, start, builder.GetLength())) as string;
    }

    public static string SubstringFrom(string text, int start)
    {
      return MessageBuffer.SkipChars<string>(text, start, 365, 383) as string;
    }

    /// <summary>
    /// The exclusive end is turned into a length of end minus start for SafeSubstring.
    /// </summary>
    public static string SubstringRange(string text, int start, int end)
    {
      return
        (MelmeTro.SmtpOps.Core.SafeSubstring<string>(text, start, end - start, 249, 'Å')) as string;
    }
    //
    //===================================================
    // String equals other String
    //
    public static bool EqualsIgnoreCase(string first, string second)
    {
      // Equal means the ordinal case-insensitive comparison returned zero.
      return
          CompareIgnoreCase(first, second) == 0
          ? true
          : false;
    }

    public static int CompareIgnoreCase(string first, string second)
    {
			return ListHelper.F<string, string>(first, second, StringComparison.OrdinalIgnoreCase, '˖', 744);
    }
    //
    //===================================================
    //
    internal static string DecodeTextWithCharset(byte[] data, int offset, int count, string charset)
    {
      try
      {
        // A null or empty charset falls back to the default encoding. Otherwise the alias is
        // normalized and then looked up.
        if (charset == null || LimitedStream.GetStringLength<string>(charset, 713, 704) == 0)
          return DecodeRangeDefault(data, offset, count) as string;

        Encoding encoding = EcKeyFactory.GetEncodingByName<string>(NormalizeCharsetName(charset), 'Ó', 214);
        return XteaAlgorithm2.DecodeString<Encoding>(encoding, data, offset, count, 463, 'Ǥ') as string;
      }
      catch (Exception e)
      {
        // Every failure, including an unknown charset name, is rethrown as SmtpException.
        throw new SmtpException(e as Exception);
      }
    }
    //
    //===================================================
    //
    protected static string NormalizeCharsetName(string name)
    {
      // Null or empty names are returned as they are.
      if (IsEmptyText(name))
        return name;

      // Matching runs on s, the value from AttachmentPart.V, but an unmatched name is returned in
      // its original form.
      string s = AttachmentPart.V<string>(name, 686, 643);

      // The groups are checked in order and the first match decides the result.
      if (NodeLocation.MatchesText<string, string>(s as string, "utf8", 45, '\u0012'))
        return "UTF-8";
      //EUC-JP
      if (
        NodeLocation.MatchesText<string, string>(s as string, "euc", 77, 'r') ||
        NodeLocation.MatchesText<string, string>(s as string, "eucjp", 748, '˓') ||
        NodeLocation.MatchesText<string, string>(s, "eucjpms", 408, 'Ƨ') ||
        NodeLocation.MatchesText<string, string>(s as string, "eucjp-win", 413, 'Ƣ') ||
        NodeLocation.MatchesText<string, string>(s as string, "eucjis", 994, 'ϝ') ||
        NodeLocation.MatchesText<string, string>(s as string, "euc_jp", 904, 'η') ||
        NodeLocation.MatchesText<string, string>(s, "eucjp-ms", 440, 'Ƈ') ||
        NodeLocation.MatchesText<string, string>(s, "euc-jp-ms", 783, '̰') ||
        NodeLocation.MatchesText<string, string>(s, "euc-jis-2004", 460, 'ǳ') ||
        NodeLocation.MatchesText<string, string>(s as string, "euc-jp-open", 382, 'Ł') ||
        NodeLocation.MatchesText<string, string>(s as string, "ujis", 22, ')')
        )
      {
        return "euc-jp";
      }

      // Shift-JIS
      if (
        NodeLocation.MatchesText<string, string>(s, "cp932", 809, '̖') ||
        NodeLocation.MatchesText<string, string>(s, "ms932", 983, 'Ϩ') ||
        NodeLocation.MatchesText<string, string>(s, "windows-31j", 920, 'Χ') ||
        NodeLocation.MatchesText<string, string>(s as string, "cswindows31j", 49, '\u000E') ||
        NodeLocation.MatchesText<string, string>(s, "sjis-win", 940, 'Γ') ||
        NodeLocation.MatchesText<string, string>(s, "shift_jis-2004", 362, 'ŕ') ||
        NodeLocation.MatchesText<string, string>(s as string, "jis_c6220-1969-jp", 659, 'ʬ')
        )
      {
        return "shift_jis";
      }

      // ISO-2022-JP
      if (
        NodeLocation.MatchesText<string, string>(s as string, "iso-2022-jp-1", 939, 'Δ') ||
        NodeLocation.MatchesText<string, string>(s as string, "iso-2022-jp-2", 710, '˹') ||
        NodeLocation.MatchesText<string, string>(s, "iso-2022-jp-ms", 131, '¼') ||
        NodeLocation.MatchesText<string, string>(s as string, "jis", 605, 'ɢ') ||
        NodeLocation.MatchesText<string, string>(s, "jis-ms", 860, 'ͣ')
        )
      {
        return "iso-2022-jp";
      }

      // US-ASCII
      if (
        NodeLocation.MatchesText<string, string>(s, "ansi_x3.110-1983", 123, 'D') ||
        NodeLocation.MatchesText<string, string>(s as string, "iso-ir-99", 280, 'ħ') ||
        NodeLocation.MatchesText<string, string>(s as string, "csa_t500-1983", 385, 'ƾ') ||
        NodeLocation.MatchesText<string, string>(s as string, "naplps", 732, 'ˣ') ||
        s.Equals("csiso99naplps")
        )
      {
        return "us-ascii";
      }

      if (s.Equals("8bit"))
        return "ISO-8859-1";

      if (s.Equals("cp-850") || s.Equals("cp850"))
        return "cp850";

      if (s.Equals("cp1252") || s.Equals("cp-1252"))
        return "windows-1252";

      if (s.Equals("t.101-g2") || s.Equals("iso-ir-128"))
        return "UTF-8";

      // Unrecognized names pass through unchanged, so the encoding lookup receives the caller's
      // spelling.
      return name;
    }

		internal static string DecodeTextOrThrow(byte[] data, string charset)
		{
			try
			{
				// A SmtpException from DecodeTextWithCharset is wrapped once more here.
				return DecodeTextWithCharset(data, 0, data.Length, charset);
			}
			catch (Exception e)
			{
				throw new SmtpException(e as Exception);
			}
		}

    internal static string DecodeDefault(byte[] data)
    {
      return (DecodeRangeDefault(data, 0, data.Length) as string);
    }

    internal static Encoding DefaultEncoding()
    {
      return (AsnBase.GetTextEncoding(308, 315)) as Encoding;
    }

		internal static string DecodeRangeDefault(byte[] data, int offset, int count)
		{
			return
				XteaAlgorithm2.DecodeString<Encoding>(DefaultEncoding(), data, offset, count, 638, 'ɕ')
				as string;
		}
    //
    //===================================================
    //
    internal static string DecodeAsciiOrLatin(byte[] data)
    {
      return (DecodeAsciiRange(data, 0, data.Length)) as string;
    }

    internal static string DecodeAsciiRange(byte[] data, int offset, int count)
    {
			// Uses US-ASCII when the platform value equals PlatformID.WinCE and ISO-8859-1
			// otherwise. ISO-8859-1 maps each byte value 0 to 255 to exactly one character.
			return
				(Rc5Decryptor.F<OperatingSystem>(OtherName.GetOperatingSystem(242, 142), 704, 651) == PlatformID.WinCE ? DecodeTextWithCharset(data, offset, count, "US-ASCII") : DecodeTextWithCharset(data, offset, count, "ISO-8859-1"))
				as string;
    }

    /// <summary>
    /// Drops one trailing zero byte, and only one. Example: 0x41,0x00 decodes only 0x41.
    /// </summary>
    internal static string DecodeTrimmedNulString(byte[] data)
    {
      return
        (data != null && data.Length > 0 && data[data.Length - 1] == 0)
        ? DecodeRangeNamed(data, 0, data.Length - 1)
        : DecodeRangeNamed(data, 0, data.Length)
        as string;
    }

		/// <summary>
		/// Takes its encoding from DsaKeySpec.GetEncoding, not from DefaultEncoding.
		/// </summary>
		internal static string DecodeRangeNamed(byte[] data, int offset, int count)
		{
			return
				XteaAlgorithm2.DecodeString<Encoding>(DsaKeySpec.GetEncoding(901, 'Η'), data, offset, count, 988, 'Ϸ')
				as string;
		}
    //
    //===================================================
    //
    internal static byte[] EncodeTextWithCharset(string text, string charset)
    {
      try
      {
        // Mirrors DecodeTextWithCharset: an empty charset uses the default encoding, and any other
        // name is normalized before the lookup.
        return
          (charset == null || LimitedStream.GetStringLength<string>(charset, 566, 575) == 0 ? EncodeDefault(text) : HmacMd52.EncodeToBytes<Encoding, string>(EcKeyFactory.GetEncodingByName<string>(NormalizeCharsetName(charset), 'ˢ', 743), text, '˸', 720) as byte[])
          as byte[];
      }
      catch (Exception e)
      {
        throw new SmtpException(e as Exception);
      }
    }

    internal static byte[] EncodeDefault(string text)
    {
      return HmacMd52.EncodeToBytes<Encoding, string>(DefaultEncoding(), text, 'ħ', 271) as byte[];
    }

    internal static byte[] EncodeAscii(string text)
    {
      // Follows the same platform rule as DecodeAsciiRange: US-ASCII on WinCE, ISO-8859-1
      // elsewhere.
      return
        (Rc5Decryptor.F<OperatingSystem>(OtherName.GetOperatingSystem(420, 472), 183, 252) == PlatformID.WinCE ? EncodeTextWithCharset(text, "US-ASCII") : EncodeTextWithCharset(text, "ISO-8859-1"))
        as byte[];
    }

    internal static byte[] EncodeUnicode(string text)
    {
      return HmacMd52.EncodeToBytes<Encoding, string>(DsaKeySpec.GetEncoding(835, '͑'), text, 'ś', 371) as byte[];
    }
    //
    //===================================================
    //
    internal static string IntToHexString(int value)
    {
      // Format "X" gives upper-case hex without leading zeros. Example: 10 gives "A" and 255 gives
      // "FF".
      return (HmacMd52.FormatValue<string>(ref value, "X", 514, 'ȩ')) as string;
    }

    internal static long ParseHexLong(string text)
    {
      return NumberParser.ParseInt<string>(text, NumberStyles.HexNumber, 535, 591);
    }
    //
    //===================================================
    //
    internal static long ParseHexLongSafe(string text)
    {
      return ExtendedCertificatesAndCertificates.ParseLong<string>(text, NumberStyles.HexNumber, 488, 426);
    }
    //
    //===================================================
    //
    internal static char[] ToNullSeparatedChars(string text)
    {
      // Appends one NUL before converting. Example: "ab" gives a, b and \0.
      return
        BlowfishDecryptor.ConvertToCharArray<string>(ContentTypeInfo.ConcatStrings<string, string>(text, "\0", 93, 103), 369, 359)
        as char[];
    }
    //
    //===================================================
    //
    public static int ReadInt32(byte[] data, int offset)
    {
      // Reads four bytes big-endian and casts the result to int. It reads fewer bytes when the
      // array ends first.
      return (int)ReadBigEndianLong(data, offset, 4);
    }

    public static int ReadFirstInt32(byte[] data)
    {
      return ReadInt32(data, 0);
    }

    /// <summary>
    /// Stops at the end of the array instead of throwing. Example: bytes 0x01,0x02 read from offset
    /// 1 with count 4 give 0x02.
    /// </summary>
    public static long ReadBigEndianLong(byte[] data, int offset, int count)
    {
      long i = 0;
      while (count > 0 && offset < data.Length)
      {
        i = (i << 8) | (data[offset++] & 0xFF);
        count--;
      }

      return i;
    }

    /// <summary>
    /// Reads little-endian, starting from the last byte of the range and moving back. Example:
    /// 0x01,0x02 with offset 0 and count 2 give 0x0201. A range that runs past the array means the
    /// loop never runs, and 0 is returned.
    /// </summary>
    public static long ReadLongFromEnd(byte[] data, int offset, int count)
    {
      long i = 0;

      while (count > 0 && !(offset + count > data.Length))
      {
        i = (i << 8) | (data[offset + count - 1] & 0xFF);
        count--;
      }
      return i;
    }
    //
    //==================================================
    //
    public static byte[] IntToBytes4(int value)
    {
      return
        LongToBytes(value, 4) as byte[];
    }

    public static byte[] LongToBytes8(long value)
    {
      return
        LongToBytes(value, 8) as byte[];
    }

    /// <summary>
    /// Writes big-endian into size bytes, dropping any bytes above that size. Example: 0x0102 with
    /// size 4 gives 00 00 01 02.
    /// </summary>
    public static byte[] LongToBytes(long value, int size)
    {
      byte[] i = new byte[size];
      WriteBigEndian(value, i as byte[], 0, size);

      return i as byte[];
    }

    /// <summary>
    /// Writes little-endian. Example: 0x0102 with size 4 gives 02 01 00 00.
    /// </summary>
    public static byte[] LongToBytesCopy(long value, int size)
    {
      byte[] i = new byte[size];
      WriteLittleEndian(value, i as byte[], 0, size);
      return i as byte[];
    }

    public static void WriteBigEndian(long value, byte[] target, int offset, int count)
    {
      // Starts at the last position with the lowest byte and moves toward offset.
      for (int i = offset + count - 1; i >= offset; i--)
      {
        target[i] = (byte)(value & 0xFFL);
        value >>= 8;
      }
    }

    public static void WriteLittleEndian(long value, byte[] target, int offset, int count)
    {
      for (int i = offset; i < offset + count; i++)
      {
        target[i] = (byte)(value & 0xFFL);
        value >>= 8;
      }
    }

    //
    //==============================================================
    //
    public static string JoinWithSeparator(
      string[] values, string separator
    )
    {
      TextBuilder sb = new TextBuilder();
      // Puts the separator only between items. Example: a and b with "," give "a,b". An empty
      // array gives "".
      for (int i = 0; i < values.Length; i++)
        sb.Append(ContentTypeInfo.ConcatStrings<string, string>(values[i], i < values.Length - 1 ? separator : "", 607, 613));

      return sb.ToString() as string;
    }

    public static bool IsEmptyText(string text)
    {
      // True for null or zero-length text.
      return
          text == null || !(LimitedStream.GetStringLength<string>(text, 131, 138) > 0)
          ? true
          : false;
    }
    //
    //==============================================================
    //
    public static string GetNewLineText()
    {
      return ((ExtendedCertificateOrCertificate.CreateGuid('ɕ', 598)).ToString()) as string;
    }
    //
    //==============================================================
    //
    public static byte[] ConcatBytes(byte[] first, byte[] second)
    {
      // The result holds first followed by second, and its length is the sum of both lengths.
      byte[] b = new byte[first.Length + second.Length];
      Array.Copy(first, 0, b as byte[], 0, first.Length);
      Array.Copy(second, 0, b as byte[], first.Length, second.Length);
      return b as byte[];
    }
  }
}
