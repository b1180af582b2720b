namespace QuadeRix {
	using System;

	/// <summary>
	/// Encodes and decodes mail header text. Supports Japanese (ISO-2022-JP) headers.
	/// </summary>
	internal sealed class MailHeaderCodec : EncodingHelper {
		/// <summary>
		/// Mode values must stay contiguous from zero, because SetMode treats anything outside 0 to
		/// EncodingCount-1 as EncodingDefault.
		/// </summary>
		private const int EncodingDefault = 0;
		private const int EncodingJis = 1;
		private const int EncodingCount = 2;

		private static ElementList charsets;
		private int encodingMode;
		private MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext context;

		static MailHeaderCodec() {
			charsets = new ElementList();
			charsets.AddItem("");
			charsets.AddItem(EncodingHelper.AsciiCharset);
		}

		/// <summary>
		/// Constructor.
		/// Enable support for Windows multibyte environment by default.
		/// </summary>
		public MailHeaderCodec(bool useJis) {
			context = new MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext();
			context.KeyRing = new ElementList();

			if (useJis) {
				// JIS mode turns on only when the platform default code page is 932. Otherwise the
				// default mode is used.
				if (MelmeTro.default_rst.q<System.Text.Encoding>(EncodingHelper.CreateDefaultEncoding(), 269, 336) == 932) {
					SetMode(EncodingJis);
				} else {
					SetMode(EncodingDefault);
				}
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailHeaderCodec() : this(true) {
		}

		// ********************* Encoding/decoding method *******************

		/// <summary>
		/// Sets encoding method.
		/// </summary>
		internal void SetMode(int encoding) {
			encodingMode = ((encoding < 0) || (encoding >= EncodingCount)) ? EncodingDefault : encoding;

			context.KeyRing = new ElementList();

			switch (encodingMode) {
				case EncodingDefault:
					context.HomeDirectoryPath = null;
					PendingText = null;

					context.KeyRing.AddItem("");
					context.KeyRing.AddItem(EncodingHelper.AsciiCharset);
					break;

				case EncodingJis:
					PendingText = "ISO-2022-JP";

					context.HomeDirectoryPath = "";

					context.KeyRing.AddItem("");
					context.KeyRing.AddItem(EncodingHelper.AsciiCharset);
					context.KeyRing.AddItem("ISO-2022-JP");
					break;
			}
		}

		/// <summary>
		/// Gets encoding method.
		/// </summary>
		internal int GetFrameworkLabel() {
			return encodingMode;
		}

		/// <summary>
		/// Set encoding method.
		/// </summary>
		internal void Reset() {
			SetMode(encodingMode);
		}

		/// <summary>
		/// Gets the charset, followed by the MIME charset when it differs.
		/// </summary>
		internal string GetDefaultText() {
			// Returns "charset/mimecharset" when the two are different and the MIME charset is not
			// empty, and the charset alone otherwise.
			string charset = (context.HomeDirectoryPath == null) ? "" : context.HomeDirectoryPath;

			if (PendingText != null && EncodeStream.GetStringLength<string>(PendingText, 719, 760) > 0 && !TextHelper2.Matches<string, string>(charset, PendingText, 638, 585)) {
				if (EncodeStream.GetStringLength<string>(charset, 531, 548) > 0) {
					charset = PathAndCryptoSupport.JoinPaths<string, string>(charset, "/", 606, 633);
				}

				charset = charset + PendingText;
			}

			return charset;
		}

		/// <summary>
		/// Sets the charset and the MIME charset from a "charset/mimecharset" value.
		/// </summary>
		internal void TryParseInt(string charset) {
			if (charset == null) {
				charset = "";
			}
			// Without a slash, both the charset and the MIME charset take the whole value.
			int index = ConnectionHandlerBase2.FindTextIndex<string, string>(charset, "/", 862, 822);
			context.HomeDirectoryPath = (index == -1) ? charset : EncodingHelper.Substring(charset, 0, index);
			PendingText = (index == -1) ? charset : EncodingHelper.SubstringFrom(charset, index + 1);
		}

		/// <summary>
		/// Gets the preferred charset.
		/// </summary>
		internal string GetValue() {
			return (context.HomeDirectoryPath == null) ? "" : context.HomeDirectoryPath;
		}

		/// <summary>
		/// Sets the preferred charset.
		/// </summary>
		internal void TrimTrailingNewlines(string charset) {
			context.HomeDirectoryPath = charset;
		}

		/// <summary>
		/// Sets the preferred MIME charset.
		/// </summary>
		internal void SetCharset(string charset) {
			PendingText = (charset == null) ? "" : charset;
		}

		/// <summary>
		/// Gets MIME character set.
		/// </summary>
		internal string GetCharset() {
			return (PendingText == null) ? "" : PendingText;
		}

		private static string GetCharsetFor(char c) {
			// Any char at or above 0x80 needs UTF-8. An empty charset marks ASCII.
			return ((c & 0xFF80) != 0) ? EncodingHelper.Utf8Charset : "";
		}

		/// <summary>
		/// Encodes the folding. (In Japanese)
		/// </summary>
		internal string DecodeWord(string text, int maxLength) {
			return DecodeQuoted("", text, maxLength, "");
		}

		/// <summary>
		/// Encodes the folding. (In Japanese)
		/// </summary>
		internal string DecodeWithCharset(string header, string text, int maxLength) {
			return DecodeQuoted(header, text, maxLength, PendingText == null ? "" : PendingText);
		}

		/// <summary>
		/// Appends data and, once the line passes maxLength, moves the text after the last space or
		/// tab onto a new CRLF line. Returns the new length of the current line.
		/// </summary>
		private static int AppendFolded(ByteBuffer5 buffer, byte[] data, int lineLength, int maxLength) {
			buffer.Append(data);
			lineLength = lineLength + data.Length;
			if (lineLength > maxLength) {
				int start = BoundsHelper.A(buffer.LastIndexOfContent(EdiConstants2.SpaceBytes), buffer.LastIndexOfContent(EdiConstants2.TabBytes), 542, 571);
				// No space or tab to fold at
				if (start < 0) {
					return lineLength;
				}
				int index = start - 1;
				// If only whitespace lies between the break point and an earlier CR or LF, a break
				// already exists there, so no extra CRLF is added.
				while (index > 0) {
					byte b = buffer.ByteAt(index);
					if ((b == 10) || (b == 13)) {
						return lineLength;
					}
					if ((b != 9) && (b != 32)) {
						break;
					}
					index--;
				}

				byte[] tail = buffer.GetFrom(start);
				buffer.RemoveFrom(start).Append(EdiConstants2.CrLfBytes).Append(tail);

				lineLength = tail.Length;
			}
			return lineLength;
		}

		/// <summary>
		/// Encode.
		/// </summary>
		private static void AppendEncoded(ByteBuffer5 buffer, string text, string charset, string previousCharset, int maxLength) {
			// LastIndexOfContent returns -1 when there is no CRLF, which gives 1 here. That case
			// is reset so the line is measured from the start of the buffer.
			int lineStart = buffer.LastIndexOfContent(EdiConstants2.CrLfBytes) + 2;
			if (lineStart == 1) {
				lineStart = 0;
			}

			int lineLength = buffer.Length() - lineStart;

			// Text with no charset or an ASCII charset is written as plain words and folded at
			// whitespace, with no encoded words.
			if (TextHelper2.Matches<string, string>(charset, "", 796, 811) || TextHelper2.Matches<string, string>(charset, EncodingHelper.AsciiCharset, 0, 55)) {
				TextBuffer3 word = new TextBuffer3();

				for (int i = 0; i < EncodeStream.GetStringLength<string>(text, 980, 995); i++) {
					char c = DotStuffedReader.CharAt<string>(text, i, 'ͪ', 890);

					if ((c == ' ') || (c == '\t') || (c == '\r') || (c == '\n')) {
						lineLength = AppendFolded(buffer, EncodingHelper.EncodePlatformText(word.ToText()), lineLength, maxLength);
						word = new TextBuffer3(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(c, "", 229, 232));
					} else {
						word.AppendChar(c);
					}
				}
				AppendFolded(buffer, EncodingHelper.EncodePlatformText(word.ToText()), lineLength, maxLength);
			} else {
				ByteBuffer5 unit = new ByteBuffer5();
				MultiFormatCodec codec = new MultiFormatCodec(null, new object());
				codec.SetMode(1);
				codec.SetBase64LineBreak(false);

				int pos = 0;
				// A first encoded word keeps one leading space or tab as a literal byte outside
				// the encoding. A word that follows another encoded word starts with a separating
				// space instead.
				if (TextHelper2.Matches<string, string>(previousCharset, "", 201, 254)) {
					char c = DotStuffedReader.CharAt<string>(text, pos, '\t', 25);
					if ((c == ' ') || (c == '\t')) {
						pos++;
						lineLength = AppendFolded(buffer, new byte[] { (byte)c }, lineLength, maxLength);
					}
				} else {
					unit.SetBytes(EdiConstants2.SpaceBytes);
				}
				byte[] prefix = EncodingHelper.EncodePlatformText(TransferPump.ReplaceText<string, string, string>("=?", charset, "?B?", 'ˊ', 'ˁ'));
				byte[] suffix = EncodingHelper.EncodePlatformText("?=");
				int overhead = prefix.Length + suffix.Length;

				// Shrinks the line budget to the number of raw bytes that fit once base64 grows
				// them by a third. With maxLength 76 and an overhead of 12, (76 - 4 - 12) * 3 / 4
				// = 45.
				maxLength = ((maxLength - 4 /* SPACE(CR or LF) + SPACE(SPACE or TAB) + SPACE("\n.") */ - overhead) * 3) / 4;

				while (pos < text.Length) {
					// A failing unit ends the encoding with its exception.
					try {
						int limit = maxLength - lineLength; // RFC2047 limit for 1 encoded-word unit
						// When the current line has too little room left, the budget is measured
						// from the last space or tab instead, where AppendFolded would break the
						// line.
						if (limit < 16) { // minimum length limit of base64 characters (in 1 encoded-word)
							int start = BoundsHelper.A(buffer.LastIndexOfContent(EdiConstants2.SpaceBytes), buffer.LastIndexOfContent(EdiConstants2.TabBytes), 736, 709);
							limit = maxLength - (buffer.Length() - start); // RFC2047 limit for 1 encoded-word unit
						}
						// If no break point gives enough room either, the unit takes a whole fresh
						// line less one for the leading space.
						if (limit < 16) { // minimum length limit of base64 characters (in 1 encoded-word)
							limit = maxLength - 1;
						}
						// Each unit covers at most half of the raw-byte budget in characters,
						// since a char can encode to more than one byte. With a limit of 45, end
						// is pos + 45 * 3 / 4 / 2 = pos + 16, then 14 after the back-off of two.
						int end = pos + ((limit * 3) / 4 / 2);

						if (end > EncodeStream.GetStringLength<string>(text, 708, 755)) {
							end = EncodeStream.GetStringLength<string>(text, 670, 681);
						} else {
							end = end - 2;
						}

						// Encode to base64
						codec.SetInputBytes(EncodingHelper.EncodeWithCharset(EncodingHelper.Substring(text, pos, end), charset));
						codec.GetTimeoutValue();

						byte[] encoded = codec.GetOutputBytes();

						// Add RFC2047 unit of format
						// "=?<charset>?B?" + BASE64String + "?="
						unit.AppendRange(prefix, 0, prefix.Length);
						unit.AppendRange(encoded, 0, encoded.Length);
						unit.AppendRange(suffix, 0, suffix.Length);

						// Set terminator if need
						if (end < EncodeStream.GetStringLength<string>(text, 317, 266)) {
							unit.AppendRange(EdiConstants2.CrLfBytes, 0, EdiConstants2.CrLfBytes.Length);
						}

						// Set the RFC2047 which is combined
						lineLength = AppendFolded(buffer, unit.ToArray(), lineLength, maxLength);

						// Ready for next encoded-word unit
						pos = end;
						// Every unit after the first starts with a space, so folded lines begin
						// with whitespace as a header continuation line requires.
						unit.SetBytes(EdiConstants2.SpaceBytes);
					} catch (System.Exception) {
						throw;
					}
				}
			}
		}

		/// <summary>Encodes and folds header text.</summary>
		public static string DecodeQuoted(string header, string text, int maxLength, string mimeCharset) {
			ByteBuffer5 buffer = new ByteBuffer5();
			buffer.AppendText(header);

			string pending = "";
			string word = "";
			string wordCharset = "";
			string charset = "";
			string previousCharset = "";

			for (int i = 0; i < text.Length; i++) {
				char c = DotStuffedReader.CharAt<string>(text, i, 'č', 285);

				// Line breaks in the input become spaces, so that folding alone decides where
				// lines end.
				if ((c == '\r') || (c == '\n')) {
					c = ' ';
				}

				// When not quoted by two byte character, output breaks when it is continuous at a space.
				if ((c == ' ') || (c == '\t')) {
					pending = PathAndCryptoSupport.JoinPaths<string, string>(pending, word, 935, 896);
					word = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(c, "", 546, 559);
					wordCharset = "";
				} else if (c == '\"') {
					// A quote preceded by a backslash is kept inside the word.
					if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(EdiHelpers.FormatAsString<object>(word, '˘', 670), "\\", 365, 'Ű')) {
						pending = PathAndCryptoSupport.JoinPaths<string, string>(pending, word, 599, 624);

						if (EncodeStream.GetStringLength<string>(pending, 69, 114) > 0) {
							AppendEncoded(buffer, EdiHelpers.FormatAsString<object>(pending, 'ʱ', 759), charset, previousCharset, maxLength);
						}
						pending = "";

						AppendEncoded(buffer, "\"", "", charset, maxLength);

						previousCharset = "";
						charset = "";
						wordCharset = "";
						word = "";
					} else {
						word = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(word, c, 687, 674);
					}
				} else {
					string charCharset = GetCharsetFor(c);
					if (!TextHelper2.Matches<string, string>(charCharset, wordCharset, 616, 607)) {
						if (TextHelper2.Matches<string, string>(charCharset, charset, 472, 495)) {
							wordCharset = charCharset;
						} else if (!TextHelper2.Matches<string, string>(charset, mimeCharset, 975, 1016) && EncodeStream.GetStringLength<string>(mimeCharset, 448, 503) > 0) {
							if (EncodeStream.GetStringLength<string>(pending, 661, 674) > 0) {
								AppendEncoded(buffer, EdiHelpers.FormatAsString<object>(pending, ':', 124), charset, previousCharset, maxLength);
							}
							pending = "";
							previousCharset = charset;

							charset = mimeCharset;
							wordCharset = mimeCharset;
						} else if (!TextHelper2.Matches<string, string>(charCharset, "", 243, 196) && EncodeStream.GetStringLength<string>(mimeCharset, 260, 307) == 0) {
							if (EncodeStream.GetStringLength<string>(pending, 454, 497) > 0) {
								AppendEncoded(buffer, pending, charset, previousCharset, maxLength);
							}
							pending = "";
							previousCharset = charset;

							charset = charCharset;
							wordCharset = charCharset;
						}
					}
					word = string.Concat(word, c);
				}
			}
			// The last word is always flushed, even when it is empty.
			pending = pending + word;
			AppendEncoded(buffer, pending, charset, previousCharset, maxLength);

			return EncodingHelper.DecodePlatformText(buffer.ToArray());
		}

		/// <summary>
		/// Decodes MIME encoded content information in MIME message.
		/// </summary>
		internal string DecodeHeader(string header) {
			return DecodeEncodedWords(header);
		}

		/// <summary>
		/// Decodes MIME encoded content information in MIME message.
		/// </summary>
		public static string DecodeEncodedWords(string header) {
			string result = "";
			int start, charsetEnd, encodingEnd;
			int pos = 0;
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());

			while (true) {
				start = EventSinkBase6.FindIndexOf<string, string>(header, "=?", pos, 825, '́');
				if (start == -1) {
					break;
				}
				// Only the start of an encoded word is taken if a closing "?=" exists somewhere
				// after it. Otherwise the rest of the header is copied unchanged.
				start += 2;
				if (EventSinkBase6.FindIndexOf<string, string>(header, "?=", start, 461, 'Ƶ') == -1) {
					break;
				}

				string between = EncodingHelper.Substring(header, pos, start - 2);
				// Once result is non-empty, text between encoded words that is only whitespace is
				// dropped; other text is kept as it is.
				result = PathAndCryptoSupport.JoinPaths<string, string>(result, (EncodeStream.GetStringLength<string>(result, 588, 635) > 0 && EnumParser.TrimText<string>(between, 465, 475).Length == 0) ? "" : between, 690, 661);

				charsetEnd = EventSinkBase6.FindIndexOf<string, string>(header, "?", start, 493, 'ƕ');
				if (charsetEnd == -1) {
					pos = start - 2;
					break;
				}
				string charset = EncodingHelper.Substring(header, start, charsetEnd);
				charsetEnd++;

				encodingEnd = EventSinkBase6.FindIndexOf<string, string>(header, "?", charsetEnd, 401, 'ǩ');
				if (encodingEnd == -1) {
					pos = start - 2;
					break;
				}
				string encoding = EncodingHelper.Substring(header, charsetEnd, encodingEnd);
				encodingEnd++;

				pos = EventSinkBase6.FindIndexOf<string, string>(header, "?=", encodingEnd, 258, 'ź');
				if (pos == -1) {
					pos = start - 2;
					break;
				}
				string encodedText = EncodingHelper.Substring(header, encodingEnd, pos);

				try {
					// Any encoding letter other than B or b is treated as Q. In Q, an underscore
					// stands for a space.
					int mode = EncodingHelper.EqualsIgnoreCaseText(encoding, "b") ? 1 : 2;

					if (mode == 2) {
						encodedText = ServiceClient.ReplaceCharacters<string>(encodedText, '_', ' ', 454, 'Ǯ');
					}

					codec.SetOutputBytes(EncodingHelper.EncodePlatformText(encodedText));
					codec.SetMode(mode);
					codec.RunOperation(1);

					result = PathAndCryptoSupport.JoinPaths<string, string>(result, EncodingHelper.DecodeWithCharset(codec.GetInputBytes(), charset), 1013, 978);
				} catch (System.Exception) {
				}

				pos += 2;
			}

			result = PathAndCryptoSupport.JoinPaths<string, string>(result, EncodingHelper.SubstringFrom(header, pos), 93, 122);

			string decoded = "";
			int jisEnd = 0;

			// Passes each ISO-2022-JP escape run, from ESC $@ or ESC $B to ESC (B or ESC (J
			// inclusive, through the ISO-2022-JP decoder.
			while (true) {
				int jisStart = EventSinkBase6.FindIndexOf<string, string>(result, "\u001B$@", jisEnd, 637, 'ȅ');
				if (jisStart == -1) {
					jisStart = EventSinkBase6.FindIndexOf<string, string>(result, "\u001B$B", jisEnd, 457, 'Ʊ');
				}
				if (jisStart == -1) {
					break;
				}

				decoded = decoded + EncodingHelper.Substring(result, jisEnd, jisStart);

				jisEnd = EventSinkBase6.FindIndexOf<string, string>(result, "\u001B(B", jisStart, 565, 'ɍ');
				if (jisEnd == -1) {
					jisEnd = EventSinkBase6.FindIndexOf<string, string>(result, "\u001B(J", jisStart, 968, 'ΰ');
				}
				if (jisEnd == -1) {
					jisEnd = jisStart;
					break;
				}
				jisEnd += 3;

				try {
					decoded = decoded + EncodingHelper.DecodeWithCharset(EncodingHelper.EncodePlatformText(EncodingHelper.Substring(result, jisStart, jisEnd)), "ISO-2022-JP");
				} catch (System.Exception) {
				}
			}

			// The text after the last run is added as it is. When no run is found, jisEnd is
			// still 0, so the whole result is kept.
			if (jisEnd < result.Length) {
				decoded = decoded + EncodingHelper.SubstringFrom(result, jisEnd);
			}

			return decoded.Trim();
		}

		/// <summary>
		/// Convert byte array obtained from binary resource, such as file input stream or etc., which seems to be text as to message content to string.
		/// </summary>
		internal string SliceBytes(byte[] data, int offset, int length) {
			return (context.HomeDirectoryPath != null && EncodeStream.GetStringLength<string>(context.HomeDirectoryPath, 276, 291) > 0) ? EncodingHelper.DecodeTextWithCharset(data, offset, length, context.HomeDirectoryPath) : EncodingHelper.DecodeRangeText(data, offset, length);
		}

		/// <summary>
		/// Convert binary resource, such as file input stream or etc., which seems to be text as to message content to string.
		/// </summary>
		internal string DecodeBytes(byte[] data) {
			return (context.HomeDirectoryPath != null && EncodeStream.GetStringLength<string>(context.HomeDirectoryPath, 239, 216) > 0) ? EncodingHelper.DecodeWithCharset(data, context.HomeDirectoryPath) : EncodingHelper.DecodeBytesToText(data);
		}

		/// <summary>
		/// Convert string which is exchanged by user into byte array which can be sent by mail.
		/// </summary>
		internal byte[] EncodeString(string text) {
			return (PendingText != null && EncodeStream.GetStringLength<string>(PendingText, 733, 746) > 0) ? EncodingHelper.EncodeWithCharset(text, PendingText) : EncodingHelper.EncodeDefault(text);
		}

		/// <summary>
		/// Reads the charset parameter of a header value into the preferred charset, if none is set yet.
		/// </summary>
		internal void ParseCharset(string header) {
			// Runs only while no preferred charset is set, so the first charset parameter seen is
			// the one kept.
			if (context.HomeDirectoryPath != null) {
				return;
			}

			int index = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(header, 'Ϭ', 1015), "charset", 270, 358);
			if (index == -1) {
				return;
			}

			index = EventSinkBase6.FindIndexOf<string, string>(header, "=", index, 964, 'μ');
			if (index == -1) {
				return;
			}

			int begin = index + 1;

			index = EventSinkBase6.FindIndexOf<string, string>(header, ";", begin, 609, 'ș');
			context.HomeDirectoryPath = (index == -1) ? EncodingHelper.SubstringFrom(header, begin) : EncodingHelper.Substring(header, begin, index);
			context.HomeDirectoryPath = EnumParser.TrimText<string>(context.HomeDirectoryPath, 166, 172);

			// The value loses at most one quote mark at each end, either " or '.
			if (TextHelper2.Matches<string, string>(context.HomeDirectoryPath, "\"", 921, 929) || TextHelper2.Matches<string, string>(context.HomeDirectoryPath, "'", 179, 139)) {
				context.HomeDirectoryPath = EncodingHelper.SubstringFrom(context.HomeDirectoryPath, 1);
			}

			if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(context.HomeDirectoryPath, "\"", 570, 'ȧ') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(context.HomeDirectoryPath, "'", 902, 'Λ')) {
				context.HomeDirectoryPath = EncodingHelper.Substring(context.HomeDirectoryPath, 0, context.HomeDirectoryPath.Length - 1);
			}

			context.HomeDirectoryPath = EncodingHelper.ResolveCharsetName(context.HomeDirectoryPath);
		}

		/// <summary>
		/// Replaces the instances of "LF." with "LF.." and doubles a leading dot.
		/// </summary>
		internal static ByteBuffer5 DotStuff(ByteBuffer5 buffer) {
			int pos = 0;
			int index;

			byte[] dot = EncodingHelper.EncodePlatformText("."); // 0x2E
			byte[] lfDot = EncodingHelper.EncodePlatformText("\n.");

			ByteBuffer5 newBuf = new ByteBuffer5();
			// A leading dot is doubled here. The search below starts past it, so that dot is not
			// doubled twice.
			if (buffer.FindInContent(dot) == 0) {
				newBuf.Append(dot).Append(dot);
				pos = 1;
			}

			// Each "\n." gets one extra dot, so "a\n.b" becomes "a\n..b".
			while ((index = buffer.FindFrom(lfDot, pos)) >= 0) {
				newBuf.Append(buffer.GetRange(pos, index))
					.Append(lfDot)
					.Append(dot);
				pos = index + 2;
			}

			return newBuf.Append(buffer.GetRange(pos, buffer.Length()));
		}
	}
}
