/*
 * Keeps a mode that picks the charsets for header text, holds a type string split at a slash into
 * two parts, and encodes and decodes header values. SetMode fills both parts and the charset list.
 * In Japanese mode the first part is the charset for turning bytes into text and the second the
 * charset for turning text into bytes. EncodeText groups characters into runs by charset and
 * passes each run to AppendEncodedWord. That method writes plain words or "=?charset?B?...?="
 * words and uses AppendWrapped to fold long lines. DecodeHeader undoes encoded words, then
 * converts JIS escape runs.
 */
using System;

namespace shared30l
{
	/// <summary>
	/// Holds the charsets used for MIME header text and encodes and decodes header values.
	/// </summary>
	internal sealed class ContentTypeHeader : ArraySlicer
	{
		/// <summary>
		/// Valid modes are 0 and 1; SetMode turns any value outside 0 to ModeCount - 1 into
		/// ModeDefault.
		/// </summary>
		private const int ModeDefault = 0;
		private const int ModeJapanese = 1;
		private const int ModeCount = 2;

		/// <summary>
		/// Filled once by the static constructor with the same two charsets that the default mode
		/// puts in fields.
		/// </summary>
		private static StringList defaultFields;

		private int mode;
		/// <summary>
		/// The part before the slash; DecodeBytes and BytesToText use it as a charset name when it
		/// is non-empty, and ParseCharset overwrites it.
		/// </summary>
		private string contentType;
		/// <summary>
		/// The part after the slash; TextToBytes and the two-argument EncodeHeaderText use it as
		/// the charset.
		/// </summary>
		private string contentTypeValue;
		private StringList fields = new StringList();

		static ContentTypeHeader()
		{
			defaultFields = new StringList();
			defaultFields.Add(AsciiCharset);
			defaultFields.Add(PlainCharset);
		}

		/// <summary>
		/// When toCreate is false no mode is set, so mode stays 0, fields stays empty and both
		/// parts stay null until SetMode is called.
		/// </summary>
		public ContentTypeHeader(bool toCreate)
		{
			if (toCreate) {
				// Japanese mode is chosen only when the code page reported for the default
				// encoding is 932; any other code page gives the default mode.
				if (CertificateStoreProvider.GetCodePage(GetDefaultEncoding(), 614, 565) == 932) {
					SetMode(ModeJapanese);
				}
				else {
					SetMode(ModeDefault);
				}
			}
		}

		public ContentTypeHeader()  : this(true) {}

		/// <summary>
		/// Sets the mode and the charsets that belong to it.
		/// </summary>
		/// <param name="newMode"></param>
		internal void SetMode(int newMode)
		{
			// Example: SetMode(5) and SetMode(-1) both store ModeDefault.
			mode = (newMode < 0 || newMode >= ModeCount)? ModeDefault : newMode;
			// A new list replaces the old one on each call, so charsets from a previous mode never
			// carry over.
			fields = new StringList();
			switch (mode) {
				case ModeDefault: 
					contentTypeValue = contentType = null;
					fields.Add(AsciiCharset);
					fields.Add(PlainCharset);
					break;
				case ModeJapanese:
					contentTypeValue = JisCharset;
					contentType = SystemJisCharset;
					fields.Add(AsciiCharset);
					fields.Add(PlainCharset);
					fields.Add(JisCharset);
					break;
			}
		}

		/// <summary>
		/// Gets the mode used for this header.
		/// </summary>
		/// <returns></returns>
		internal int GetMode()
		{
			return mode;
		}

		/// <summary>
		/// Re-initializes this header with the current mode.
		/// </summary>
		internal void ReapplyMode()
		{
			SetMode(mode);
		}

		/// <summary>
		/// Gets both parts joined with a slash.
		/// </summary>
		/// <returns></returns>
		internal string GetFullType()
		{
			// A null first part reads as HeaderNameText. The second part is appended only when it
			// is non-empty and differs from the first, and the slash only when the first part is
			// non-empty. So parts "a" and "b" give "a/b", while "a" and "a" give "a".
			var cs = (contentType == null)? RuntimeInfo.HeaderNameText : contentType;
			if (contentTypeValue != null && StringChecks.LengthOf(contentTypeValue, 736, 643) > 0 && !StringChecks.AreEqual(cs, contentTypeValue, 479, 444)) {
				if (StringChecks.LengthOf(cs, 122, 25) > 0)	{
					cs = CryptoParameters.ConcatStrings(cs, "/", 55, 40);
				}
				cs += contentTypeValue;
			}
			return cs;
		}

		/// <summary>
		/// Splits the value at the slash into both parts.
		/// </summary>
		/// <param name="value"></param>
		internal void Parse(string value)
		{
			if (value == null) value = RuntimeInfo.HeaderNameText;
			// Without a slash both parts get the whole value, so "x" yields "x" and "x", which
			// GetFullType prints as just "x"; "text/plain" yields "text" and "plain".
			int idx = IndexFinder.IndexOf(value, "/", 985, 904);
			contentType = idx == -1 ? value : AttributeNameMatcher.Substring(value, 0, idx);
			contentTypeValue = idx == -1 ? value : AttributeNameMatcher.SubstringFrom(value, idx + 1);
		}

		internal string GetMediaType()
		{
			var cs = (this.contentType == null)? RuntimeInfo.HeaderNameText : this.contentType;
			return cs;
		}

		internal void SetMediaType(string contentType)
		{
			this.contentType = contentType;
		}

		internal void SetMediaSubtype(string contentTypeValue)
		{
			// Unlike SetMediaType, a null here is replaced with HeaderNameText.
			this.contentTypeValue = contentTypeValue == null ? RuntimeInfo.HeaderNameText : contentTypeValue;
		}

		internal string GetMediaSubtype()
		{
			var cs = (this.contentTypeValue == null)? RuntimeInfo.HeaderNameText : this.contentTypeValue;
			return cs;
		}

		private static string CharsetFor(char ch)
		{
			// Any character with a bit set above 0x7F, such as U+00E9, maps to "UTF-8"; characters
			// 0x00 to 0x7F map to AsciiCharset.
			return ((ch & 0xff80) != 0)? "UTF-8" : AsciiCharset;
		}

		internal string EncodeHeaderText(string text, int maxLength)
		{
			return EncodeText("", text, maxLength, AsciiCharset);
		}

		internal string EncodeHeaderText(string header, string text, int maxLength)
		{
			// The second part serves as the target charset; when it is null, AsciiCharset is used,
			// as in the one-argument overload.
			return EncodeText(header, text, maxLength, contentTypeValue == null ? AsciiCharset : contentTypeValue);
		}

		/// <summary>
		/// Appends the bytes and folds the line at the last blank once it grows beyond the limit.
		/// </summary>
		private static int AppendWrapped(ByteBuffer token, byte[] bytes, int count, int maxLength)
		{
			// count is the number of bytes on the current output line before this append; the
			// return value is that number afterwards, for the next call.
			token.AppendBytes(bytes);
			count += bytes.Length;
			if (count > maxLength) {
				// The fold point is whichever of the last separator and the last terminator in the
				// buffer comes later.
				int breakIdx = ContinueStatement.LargerOf(token.LastIndexOf(RuntimeInfo.SeparatorBytes), token.LastIndexOf(RuntimeInfo.TerminatorBytes), 839, 875);
				// Walks back over tabs and spaces before the fold point. If it reaches a CR or LF,
				// the line already ends there, so nothing is inserted and the grown count is
				// returned.
				for (int i = breakIdx - 1; i > 0; i--) {
					var b = token.GetByte(i);
					if (b == 10 || b == 13) {
						return count;
					} else if (b == 9 || b == 32) {	// TAB || SPC
						continue;
					}
					break;
				}
				// Everything from the fold point on moves after the inserted DataBytes, and the
				// line length becomes the length of that moved tail.
				var last = token.GetRangeFrom(breakIdx);
				token.Truncate(breakIdx).AppendBytes(RuntimeInfo.DataBytes).AppendBytes(last);
				count = last.Length;
			}
			return count;
		}

		private static void AppendEncodedWord(ByteBuffer token, string value, string charset, string encoding, int maxLen)
		{
			// Finds where the current output line starts: just past the last DataBytes, or 0 when
			// there is none (LastIndexOf gives -1, and -1 + 2 = 1 is reset to 0). left is the
			// number of bytes already on that line.
			int lineStart = token.LastIndexOf(RuntimeInfo.DataBytes) + 2;
			if (lineStart == 1) {
				lineStart = 0;
			}
			int left = token.CountBytes() - lineStart;

			// Plain charsets are written unencoded, word by word; each blank or line-break
			// character starts the next word, so AppendWrapped can fold right before it.
			if (StringChecks.AreEqual(charset, AsciiCharset, 769, 866) || StringChecks.AreEqual(charset, PlainCharset, 248, 155)) {
				var sb = new OutputBuffer();
				for (int i = 0; i < StringChecks.LengthOf(value, 438, 469); i++) {
					char ch = Asn1Object.GetCharAt(value, i, 961, 973);
					if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n') {
						left = AppendWrapped(token, ToRawBytes(sb.GetText()), left, maxLen);
						sb = new OutputBuffer(ODataQueryWriter.ConcatValues(ch, RuntimeInfo.HeaderNameText, 25, 1));
					} else {
						sb.Append(ch);
					}
				}
				AppendWrapped(token, ToRawBytes(sb.GetText()), left, maxLen);
			} else {
				// Other charsets become Base64 encoded words built in tempToken; the codec is set
				// to format 1 without line breaks.
				var tempToken = new ByteBuffer();
				var codec = new ContentCodec(null, new object());
				codec.SetFormat(1);
				codec.SetUseLineBreaksFlag(false);
				int first = 0;

				// encoding holds the charset of the run written just before. After an ASCII run a
				// leading blank is copied out raw; otherwise the encoded word is preceded by
				// SeparatorBytes.
				if (StringChecks.AreEqual(encoding, AsciiCharset, 316, 351)) {
					char ch = Asn1Object.GetCharAt(value, first, 244, 248);
					if (ch == ' ' || ch == '\t') {
						first++;
						left = AppendWrapped(token, new byte[] { (byte)ch }, left, maxLen);
					}
				} else {
					tempToken.Assign(RuntimeInfo.SeparatorBytes);
				}

				byte[] start = ToRawBytes(RandomSource.JoinParts("=?", charset, "?B?", 476, 425));
				byte[] end = ToRawBytes("?=");
				// maxLen becomes the number of source bytes whose Base64 form fits on a line along
				// with the delimiters and four more bytes. For charset "UTF-8" the prefix is 10
				// bytes and the suffix 2, so a limit of 76 gives (76 - 4 - 12) * 3 / 4 = 45.
				int glen = start.Length + end.Length;
				maxLen = (maxLen - 4 - glen) * 3 / 4;
				while (first < value.Length) {
					try {
						// n is the room left on the line. When it is under 16 it is measured again
						// from the last separator or terminator, and if it is still under 16 a
						// whole line is assumed.
						int n = maxLen - left;
						if (n < 16) {
							int mark = ContinueStatement.LargerOf(token.LastIndexOf(RuntimeInfo.SeparatorBytes), token.LastIndexOf(RuntimeInfo.TerminatorBytes), 172, 128);
							n = maxLen - (token.CountBytes() - mark);
						}
						if (n < 16) {
							n = maxLen - 1;
						}

						// Characters taken per chunk are n * 3 / 4 / 2, minus 2 unless the chunk
						// reaches the end of the value. With n = 45 that is 33 / 2 = 16, and minus
						// 2 gives 14 characters.
						int endFirst = first + n * 3 / 4 / 2;
						if (endFirst > StringChecks.LengthOf(value, 427, 456)) {
							endFirst = StringChecks.LengthOf(value, 45, 78);
						} else {
							endFirst -= 2;
						}
						codec.SetHmacKeyBytes(EncodeWith(AttributeNameMatcher.Substring(value, first, endFirst), charset));
						codec.Encode();
						var b64 = codec.GetEncodedData();

						tempToken.AppendRange(start, 0, start.Length);
						tempToken.AppendRange(b64, 0, b64.Length);
						tempToken.AppendRange(end, 0, end.Length);

						// A DataBytes break follows every encoded word except the last, so
						// consecutive encoded words go on separate lines.
						if (endFirst < StringChecks.LengthOf(value, 188, 223)) {
							tempToken.AppendRange(RuntimeInfo.DataBytes, 0, RuntimeInfo.DataBytes.Length);
						}
						left = AppendWrapped(token, tempToken.ToArray(), left, maxLen);
						first = endFirst;
						// Each later chunk's tempToken is started from SeparatorBytes, so
						// continuation words begin with it.
						tempToken.Assign(RuntimeInfo.SeparatorBytes);
					} catch (System.Exception) {
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Encodes header text, putting runs that need another charset into "B" encoded words.
		/// </summary>
		private static string EncodeText(string header, string value, int maxLength, string targetCharset)
		{
			// token collects the output bytes, starting with the header. pending holds the current
			// run and word the current blank-separated word, each with its own charset, while
			// pendingEncoding keeps the charset of the run written before.
			var token = new ByteBuffer();
			token.AppendString(header);
			string pending = RuntimeInfo.HeaderNameText;
			string word = RuntimeInfo.HeaderNameText;
			string wordCharset = AsciiCharset;
			string pendingCharset = AsciiCharset;
			string pendingEncoding = AsciiCharset;
			for (int i = 0; i < value.Length; i++) {
				char ch = Asn1Object.GetCharAt(value, i, 91, 87);
				// Line breaks in the value are treated as spaces, so no raw CR or LF from the
				// input reaches the output.
				if (ch == '\r' || ch == '\n') {
					ch = ' ';
				}
				// A blank closes the word into pending and starts a new word with the blank, whose
				// charset resets to ASCII.
				if (ch == ' ' || ch == '\t') {
					pending = CryptoParameters.ConcatStrings(pending, word, 585, 598);
					word = ODataQueryWriter.ConcatValues(ch, RuntimeInfo.HeaderNameText, 227, 251);
					wordCharset = AsciiCharset;
				} else if (ch == '"') {
					// A quote ends the current run: pending plus word is written in its charset,
					// then the quote is written as a plain ASCII word, and all charsets restart at
					// ASCII. Only when word is exactly a backslash is the quote kept inside the
					// word.
					if (!StringChecks.AreEqual(KeyedDigestContent.ToText(word, 471, 400), "\\", 585, 557)) {
						pending = CryptoParameters.ConcatStrings(pending, word, 561, 558);
						if (StringChecks.LengthOf(pending, 1005, 910) > 0) {
							AppendEncodedWord(token, KeyedDigestContent.ToText(pending, 175, 232), pendingCharset, pendingEncoding, maxLength);
						}
						pending = RuntimeInfo.HeaderNameText;
						AppendEncodedWord(token, "\"", AsciiCharset, pendingCharset, maxLength);
						pendingEncoding = pendingCharset = wordCharset = AsciiCharset;
						word = RuntimeInfo.HeaderNameText;
					} else {
						word = ODataQueryWriter.ConcatValues(word, ch, 246, 238);
					}
				} else {
					var newCharset = CharsetFor(ch);
					// If a character's charset matches the run's charset, the word joins the run.
					// Otherwise, when a non-empty target charset differs from the run's, the run
					// is flushed and the next run uses the target. With no target, a non-ASCII
					// character flushes the run, and the next run uses that character's charset.
					// In other cases nothing changes.
					if (!StringChecks.AreEqual(newCharset, wordCharset, 204, 175)) {
						if (StringChecks.AreEqual(newCharset, pendingCharset, 629, 534)) {
							wordCharset = newCharset;
						} else if (!StringChecks.AreEqual(pendingCharset, targetCharset, 389, 486) && StringChecks.LengthOf(targetCharset, 835, 800) > 0) {
							if (StringChecks.LengthOf(pending, 818, 849) > 0) {
								AppendEncodedWord(token, KeyedDigestContent.ToText(pending, 514, 581), pendingCharset, pendingEncoding, maxLength);
							}
							pending = RuntimeInfo.HeaderNameText;
							pendingEncoding = pendingCharset;
							wordCharset = pendingCharset = targetCharset;
						} else if (!StringChecks.AreEqual(newCharset, AsciiCharset, 936, 971) && StringChecks.LengthOf(targetCharset, 666, 761) == 0) {
							if (StringChecks.LengthOf(pending, 677, 710) > 0) {
								AppendEncodedWord(token, pending, pendingCharset, pendingEncoding, maxLength);
							}
							pending = RuntimeInfo.HeaderNameText;
							pendingEncoding = pendingCharset;
							wordCharset = pendingCharset = newCharset;
						}
					}
					word = string.Concat(word, ch);
				}
			}
			// The last word joins the run, and the run is always written, even when empty.
			pending += word;
			AppendEncodedWord(token, pending, pendingCharset, pendingEncoding, maxLength);
			return FromRawBytes(token.ToArray());
		}

		/// <summary>
		/// Decodes RFC 2047 encoded words and JIS escape sequences in header text.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		internal string DecodeHeader(string value)
		{
			string decoded = RuntimeInfo.HeaderNameText;
			int pos = 0;
			var codec = new ContentCodec(null, new object());
			while (true) {
				// Each pass handles one "=?charset?encoding?text?=" word. If the start, the end or
				// either inner question mark is missing, the loop stops and the text from pos
				// onward is appended unchanged.
				int inc = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(value, "=?", pos, 909, 1005);		// start of encoded word
				if (inc == -1) {
					break;
				}
				inc += 2;
				int inc2 = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(value, "?=", inc, 793, 889);	// end of encoded word
				if (inc2 == -1) {
					break;
				}
				string plain = AttributeNameMatcher.Substring(value, pos, inc - 2);
				// Once something is decoded, plain text between encoded words that is only blanks is
				// dropped; other text is kept as it is.
				decoded = CryptoParameters.ConcatStrings(decoded, StringChecks.LengthOf(decoded, 843, 808) > 0 && HttpFileService.NormalizePath(plain, 962, 992).Length == 0 ? "" : plain, 546, 573);
				int charsetEnd = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(value, "?", inc, 330, 298);
				if (charsetEnd == -1) {
					break;
				}
				string charset = AttributeNameMatcher.Substring(value, inc, charsetEnd);
				charsetEnd++;
				int encodingEnd = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(value, "?", charsetEnd, 610, 514);
				if (encodingEnd == -1) {
					break;
				}
				string encoding = AttributeNameMatcher.Substring(value, charsetEnd, encodingEnd);
				encodingEnd++;
				pos = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(value, "?=", encodingEnd, 797, 893);
				string content = AttributeNameMatcher.Substring(value, encodingEnd, pos);
				// A word whose content or charset fails to decode is dropped, and scanning goes on
				// after it.
				try {
					// An encoding of "b" or "B" selects codec format 1. Any other letter uses
					// format 2 with underscores turned into spaces first, so in
					// "=?ISO-8859-1?Q?x_y?=" the content handed to the codec is "x y".
					int format = AttributeNameMatcher.EqualsIgnoreCase(encoding, "b") ? 1 : 2;
					if (format == 2) {
						content = IpAddressUtils.ReplaceChar(content, '_', ' ', 625, 633);
					}
					codec.SetEncodedData(ToRawBytes(content));
					codec.SetFormat(format);
					codec.Process(1);
					string text = DecodeWith(codec.GetDecodedData(), charset);
					decoded = CryptoParameters.ConcatStrings(decoded, text, 425, 438);
				} catch (System.Exception) {
				}

				// Skips the "?=" so that the next search starts after this word.
				pos += 2;
			}
			decoded = CryptoParameters.ConcatStrings(decoded, AttributeNameMatcher.SubstringFrom(value, pos), 917, 906);

			string parts = RuntimeInfo.HeaderNameText;
			int i = 0;
			while (true) {
				// Looks for ESC $ @ first and tries ESC $ B only when no ESC $ @ remains anywhere
				// after i.
				var j = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(decoded, "\u001B$@", i, 919, 1015);
				if (j == -1) {
					j = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(decoded, "\u001B$B", i, 420, 452);
				}
				if (j == -1) {
					break;
				}
				parts += AttributeNameMatcher.Substring(decoded, i, j);
				// The run ends at ESC ( B or, failing that, ESC ( J. With neither, i goes back to
				// the run start and the loop stops, so the run stays undecoded in the result.
				i = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(decoded, "\u001B(B", j, 663, 759);
				if (i == -1) {
					i = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(decoded, "\u001B(J", j, 803, 835);
				}
				if (i == -1) {
					i = j;
					break;
				}
				// The three-byte closing escape is included, so DecodeWith gets the text from the
				// opening escape through the closing one; a run that fails to decode is left out.
				i = i + 3;
				try {
					parts += DecodeWith(ToRawBytes(AttributeNameMatcher.Substring(decoded, j, i)), JisCharset);
				} catch (System.Exception) {
				}
			}
			// Text after the last JIS run is kept as well.
			if (i < decoded.Length)
			{
				parts += AttributeNameMatcher.SubstringFrom(decoded, i);
			}

			// Leading and trailing whitespace of the combined result is removed.
			return parts.Trim();
		}

		/// <summary>
		/// Converts bytes into text using the media type charset.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="start"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		internal string DecodeBytes(byte[] bytes, int start, int len)
		{
			// Reading uses the first part as the charset, while TextToBytes writes with the
			// second; in Japanese mode these are SystemJisCharset and JisCharset.
			var ret = (contentType != null && StringChecks.LengthOf(contentType, 137, 234) > 0)? DecodeWith(bytes, start, len, contentType) : ToDefaultText(bytes, start, len);
			return ret;
		}

		internal string BytesToText(byte[] bytes)
		{
			var ret = (contentType != null && StringChecks.LengthOf(contentType, 790, 885) > 0) ? DecodeWith(bytes, contentType) : ToDefaultText(bytes);
			return ret;
		}

		/// <summary>
		/// Converts text into bytes using the media subtype charset.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		internal byte[] TextToBytes(string data)
		{
			var ret = (contentTypeValue != null && StringChecks.LengthOf(contentTypeValue, 278, 373) > 0)? EncodeWith(data, contentTypeValue) : ToDefaultBytes(data);
			return ret;
		}

		/// <summary>
		/// Reads the charset parameter of a Content-Type value into the media type.
		/// </summary>
		/// <param name="contentType"></param>
		internal void ParseCharset(string contentType)
		{
			// The name is looked up in the transformed text, but the value is cut from the
			// original; with no "charset", or no "=" after it, the first part is left unchanged.
			int idx = IndexFinder.IndexOf(EncodedSettingsSequence.TransformText(contentType, 787, 871), "charset", 72, 25);
			if (idx == -1) return;

			idx = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(contentType, "=", idx, 715, 683);
			if (idx == -1) return;

			int begIdx = idx + 1;
			// The value runs to the next semicolon or to the end, is normalized, and loses one
			// leading and one trailing quote, so for text/plain; charset="utf-8" the first part
			// becomes utf-8.
			idx = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(contentType, ";", begIdx, 845, 813);
			if (idx == -1) {
				this.contentType = AttributeNameMatcher.SubstringFrom(contentType, begIdx);
			} else { 
				this.contentType = AttributeNameMatcher.Substring(contentType, begIdx, idx);
			}
			this.contentType = HttpFileService.NormalizePath(this.contentType, 833, 867);
			if (HmacHelper.StartsWithPrefix(this.contentType, "\"", 950, 955))  {		// strip quotes
				this.contentType = AttributeNameMatcher.SubstringFrom(this.contentType, 1);
			}
			if (this.contentType.EndsWith("\""))  {
				this.contentType = AttributeNameMatcher.Substring(this.contentType, 0, this.contentType.Length - 1);
			}
		}

		/// <summary>
		/// Doubles a dot at the start of the data and after each line feed.
		/// </summary>
		/// <param name="encode"></param>
		/// <returns></returns>
		internal static ByteBuffer DotStuffMessage(ByteBuffer encode)
		{
			int inc = 0;
			int incidxOff;
			byte[] CRDot = ToRawBytes(".");
			byte[] CRLFDot = ToRawBytes("\n.");
			var MIMEinc = new ByteBuffer();
			// A dot at the very start of the data is written doubled and then skipped.
			if (encode.Find(CRDot) == 0) {
				MIMEinc.AppendBytes(CRDot).AppendBytes(CRDot);
				inc = 1;
			}

			// Copies the bytes before each line feed that is followed by a dot, writes that pair
			// plus one extra dot, and resumes after the pair; for example ".a", line feed, ".b"
			// becomes "..a", line feed, "..b".
			while ((incidxOff = encode.IndexOfFrom(CRLFDot, inc)) >= 0) {
				MIMEinc.AppendBytes(encode.GetRange(inc, incidxOff)).AppendBytes(CRLFDot).AppendBytes(CRDot);
				inc = incidxOff + 2;
			}
			// The tail after the last match is appended; the result is the separate buffer built
			// here.
			var MIMEincdec = MIMEinc.AppendBytes(encode.GetRange(inc, encode.CountBytes()));

			return MIMEincdec;
		}
	}
}
