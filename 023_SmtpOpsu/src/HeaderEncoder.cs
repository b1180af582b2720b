/*
 * Builds mail header values from text, folding lines that run past a length limit and writing
 * non-ASCII runs as base64 encoded words (=?charset?B?...?=), and decodes such words and
 * ISO-2022-JP escape segments back into text. EncodeHeaderValue splits text into runs by charset
 * and AppendEncodedText writes each run. Every write goes through AppendFolded, which can fold the
 * line it extends. SetEncoding fixes an instance mode that sets cachedText and cachedLabel, which
 * the instance EncodeHeader, GetBytes and GetStringFromBytes read. DotStuff separately applies
 * SMTP dot-stuffing to a body buffer.
 */
namespace SmtpOpsu 
{
	using System;
	using System.Text;

	internal sealed class HeaderEncoder : SmtpOpsu.CertificateCodec
	{
		private QueuedMessageFilter.RetryState encodingState;

		/// <summary>
		/// With detection on, mode 1 is chosen when the default encoding reports code page 932, and
		/// mode 0 otherwise; with detection off no mode is set and buffer2 stays an empty list.
		/// </summary>
		public HeaderEncoder(bool detectEncoding)
		{
			this.encodingState = new QueuedMessageFilter.RetryState();
			base.buffer2 = new SmtpOpsu.ExtendedArrayList();

			if( detectEncoding ) {
				if( SmtpOpsu.DsaAlgorithmBase.GetCodePage<Encoding>(SmtpOpsu.CertificateCodec.DefaultEncoding(), 185, '\u00A0') == 932 ) {
					this.SetEncoding(1);
				}
				else {
					this.SetEncoding(0);
				}
			}
		}

		public HeaderEncoder() : this(true)
		{
		}

		/// <summary>
		/// Modes outside 0..1 become 0. buffer2 is replaced with the charset names the mode allows;
		/// mode 1 also makes ISO-2022-JP the cachedLabel with an empty cachedText, while mode 0
		/// sets both to null.
		/// </summary>
		internal void SetEncoding(int mode)
		{
			this.encodingState.attempts = ( mode < 0 || mode >= 2 ) ? 0 : mode;
			base.buffer2 = new SmtpOpsu.ExtendedArrayList();

			switch( this.encodingState.attempts )  {
				case 0:
					this.cachedLabel = null as string;
					this.cachedText = null;
					base.buffer2.AddItem("");
					base.buffer2.AddItem("US-ASCII");
					break;
				case 1:
					this.cachedLabel = "ISO-2022-JP";
					this.cachedText = "";
					base.buffer2.AddItem("");
					base.buffer2.AddItem("US-ASCII");
					base.buffer2.AddItem("ISO-2022-JP");
					break;
			}
		}

		internal int DefaultEncoding()
		{
			return this.encodingState.attempts;
		}

		/// <summary>
		/// Gives text/label, leaving out the label when it is null, empty or matches the text, and
		/// leaving out the slash when the text is empty; mode 1 gives ISO-2022-JP and mode 0 an
		/// empty string.
		/// </summary>
		internal string LoadToken()
		{
			string text = ( this.cachedText == null ) ? "" : this.cachedText;

			if( this.cachedLabel != null && this.cachedLabel.Length > 0 && !SmtpOpsu.NodeLocation.MatchesText<string, string>(text, this.cachedLabel, 582, '\u0279') ) {
				if( text.Length > 0 ) {
					text = text + "/";
				}
				text = text + this.cachedLabel;
			}

			return text as string;
		}

		/// <summary>
		/// "text/plain" stores text in cachedText and plain in cachedLabel; a value without a slash
		/// goes into both fields, and LoadToken then returns it only once. Null counts as empty.
		/// </summary>
		internal void SetTypeAndSubtype(string value)
		{
			if( value == null ) {
				value = "";
			}

			int slash = SmtpOpsu.XOAuth2Mechanism.IndexOfText<string, string>(value, "/", '\u029E', 675);

			this.cachedText = ( slash == -1 ) ? value : SmtpOpsu.CertificateCodec.SubstringRange(value, 0, slash);
			this.cachedLabel = ( slash == -1 ) ? value : SmtpOpsu.CertificateCodec.SubstringFrom(value, slash + 1);
		}

		internal string GetSubtype()
		{
			string subtype = ( this.cachedLabel == null ) ? "" : this.cachedLabel;
			return subtype as string;
		}

		/// <summary>
		/// Any char at or above 0x80 has a bit in 0xFF80: 'é' (0xE9) needs UTF-8, while 'e' (0x65)
		/// gets the empty name, meaning plain ASCII.
		/// </summary>
		private static string GetCharsetFor(char value)
		{
			return ( (value & 0xFF80) != 0 ) ? "UTF-8" : "";
		}

		internal string EncodeHeader(string text, int maxLength)
		{
			return SmtpOpsu.HeaderEncoder.EncodeHeaderValue("", text, maxLength, "") as string;
		}

		internal string EncodeHeader(string prefix, string text, int maxLength)
		{
			return SmtpOpsu.HeaderEncoder.EncodeHeaderValue(prefix, text, maxLength, ( this.cachedLabel == null ) ? "" : this.cachedLabel) as string;
		}

		/// <summary>
		/// Returns the new length of the last line. Past maxLength, everything from the break
		/// position (derived from the last space and tab) moves after a CRLF, so the whitespace
		/// leads the continuation line: with maxLength 5, "abc def" becomes "abc" CRLF " def" and 4
		/// is returned.
		/// </summary>
		private static int AppendFolded(SmtpOpsu.ByteBuffer buffer, byte[] bytes, int lineLength, int maxLength)
		{
			buffer.Append(bytes);
			lineLength += bytes.Length;

			if( lineLength > maxLength ) {
				int breakAt = SmtpOpsu.BufferedReadStream.F(buffer.LastIndexOf(SmtpOpsu.MailConstants.Space), buffer.LastIndexOf(SmtpOpsu.MailConstants.Tab), 264, 282);
				// No space or tab to fold at
				if( breakAt < 0 ) {
					return lineLength;
				}
				int position = breakAt - 1;

				// If the whitespace before the break follows a CR or LF, the line is already
				// broken there, so nothing is folded and the over-long length is returned.
				while( position > 0 ) {
					byte value = buffer.GetByte(position);

					if( value == 10 || value == 13 )  {
						return lineLength;
					}
					else if( value != 9 && value != 32 ) {
						break;
					}

					position -= 1;
				}

				byte[] tail = buffer.SliceFrom(breakAt);
				buffer.RemoveFrom(breakAt).Append(SmtpOpsu.MailConstants.CrLf).Append(tail);
				lineLength = tail.Length;
			}

			return lineLength;
		}

		private static void AppendEncodedText(SmtpOpsu.ByteBuffer buffer, string text, string charset, string previousCharset, int maxLength)
		{
			// With no CRLF, LastIndexOf gives -1 and -1 + 2 = 1, which maps back to 0, the buffer
			// start.
			int lineStart = buffer.LastIndexOf(SmtpOpsu.MailConstants.CrLf) + 2;

			if( lineStart == 1 ) {
				lineStart = 0;
			}

			int lineLength = buffer.Count() - lineStart;

			if( SmtpOpsu.NodeLocation.MatchesText<string, string>(charset, "", 159, '\u00A0') || SmtpOpsu.NodeLocation.MatchesText<string, string>(charset, "US-ASCII", 946, '\u038D') ) {
				string word = "";

				// Each whitespace character opens the next word, so folds can only fall just
				// before whitespace.
				for( int index = 0; index < text.Length; index++ ) {
					char current = text[index];

					if( current == ' ' || current == '\t' || current == '\r' || current == '\n' ) {
                        lineLength = SmtpOpsu.HeaderEncoder.AppendFolded(buffer, SmtpOpsu.CertificateCodec.EncodeAscii(word), lineLength, maxLength);
						word = current + "";
					}
					else {
						word += current;
					}
				}

				SmtpOpsu.HeaderEncoder.AppendFolded(buffer, SmtpOpsu.CertificateCodec.EncodeAscii(word), lineLength, maxLength);
			}
			else {
				SmtpOpsu.ByteBuffer encoded = new SmtpOpsu.ByteBuffer();
				SmtpOpsu.MailCodec codec = new SmtpOpsu.MailCodec(null, new object());

				codec.SetIntValue(1);
				codec.SetBase64LineBreak(false);

				int position = 0;

				// After plain text, a leading space or tab is written unencoded ahead of the first
				// word. After an encoded run, the word starts with a space instead, so the two
				// encoded words stay apart.
				if( SmtpOpsu.NodeLocation.MatchesText<string, string>(previousCharset, "", 145, '\u00AE') ) {
					char current = text[position];

					if( current == ' ' || current == '\t' ) {
						position += 1;
						lineLength = SmtpOpsu.HeaderEncoder.AppendFolded(buffer, new byte[]{(byte)current}, lineLength, maxLength);
					}
				}
				else {
					encoded.Set(SmtpOpsu.MailConstants.Space);
				}

				byte[] prefix = SmtpOpsu.CertificateCodec.EncodeAscii("=?" + charset + "?B?");
				byte[] suffix = SmtpOpsu.CertificateCodec.EncodeAscii("?=");
				int overhead = prefix.Length + suffix.Length;

				// From here maxLength is a byte budget for one payload: the limit minus 4 and
				// minus the wrapper, times 3/4 for base64 growth. With 76 and UTF-8 the wrapper is
				// 10 + 2 bytes, so (76 - 4 - 12) * 3 / 4 = 45.
				maxLength = (int)((maxLength - 4 - overhead) * 3 / 4);

                while( position < text.Length )
                {
                    try {
				        int available = maxLength - lineLength;

				        if( available < 16 ) {
					        available = maxLength - (buffer.Count() - SmtpOpsu.BufferedReadStream.F(buffer.LastIndexOf(SmtpOpsu.MailConstants.Space), buffer.LastIndexOf(SmtpOpsu.MailConstants.Tab), 907, 921));
				        }

				        if( available < 16 ) {
					        available = maxLength - 1;
				        }

				        // Chunk length in characters: available 45 gives 45 * 3 / 4 = 33, halved
				        // to 16. Unless that overruns the text, 2 is taken off, so 14 characters
				        // go into this word.
				        int end = position + ((int)(available * 3 / 4) / 2);

				        if( end > text.Length ) {
					        end = text.Length;
				        }
				        else {
					        end -= 2;
				        }

                        codec.SetPayload(SmtpOpsu.CertificateCodec.EncodeTextWithCharset(SmtpOpsu.CertificateCodec.SubstringRange(text, position, end), charset));
				        codec.ThrowPendingErrors();
				        object result = codec.IsPlatformBypassed();

				        encoded.AppendRange(prefix, 0, prefix.Length);
				        encoded.AppendRange((byte[])result, 0, ((byte[])result).Length);
				        encoded.AppendRange(suffix, 0, suffix.Length);

				        // Every word but the last ends with CRLF, and the next one starts with the
				        // space set below, so each further word begins a continuation line.
				        if( end < text.Length ) {
					        encoded.AppendRange(SmtpOpsu.MailConstants.CrLf, 0, SmtpOpsu.MailConstants.CrLf.Length);
				        }

				        lineLength = SmtpOpsu.HeaderEncoder.AppendFolded(buffer, encoded.ToArray(), lineLength, maxLength);
				        position = end;
				        encoded.Set(SmtpOpsu.MailConstants.Space);
                    }
                    catch( Exception ) {
                        throw;
                    }
				}
			}
		}

		/// <summary>
		/// Whitespace starts a new word. A non-ASCII character flushes the run so far and switches
		/// to the caller's charset, or to UTF-8 when none is given. A run then stays encoded, ASCII
		/// words included, until an unescaped double quote flushes it; the quote is written plain
		/// and every charset is reset. Example: prefix "Subject: ", text "Hi café", no charset:
		/// "Hi" is written plain, then " café" becomes a plain space and one UTF-8 word.
		/// </summary>
		public static string EncodeHeaderValue(string prefix, string text, int maxLength, string charset)
		{
			SmtpOpsu.ByteBuffer buffer = new SmtpOpsu.ByteBuffer();

			(buffer as SmtpOpsu.ByteBuffer).AppendText(prefix);

			string pending = "";
			string word = "";
			string wordCharset = "";
			string currentCharset = "";
			string previousCharset = "";
			int index = 0;

			while( index < text.Length ) {
				char current = text[index];

				// Input line breaks become spaces, so the only line breaks in the output are the
				// ones folding inserts.
				if( current == '\r' || current == '\n' ) {
					current = ' ';
				}

				if( current == ' ' || current == '\t' ) {
					pending += (string)(word + "");
					word = current + "";
					wordCharset = "";
				}
				else {
					// A quote escaped with a backslash stays in the word.
					if( current == '"' ) {
						if( !word.ToString().EndsWith("\\") ) {
							pending += (string)word;

							if( pending.Length > 0 ) {
								SmtpOpsu.HeaderEncoder.AppendEncodedText(buffer as SmtpOpsu.ByteBuffer, pending.ToString(), currentCharset, previousCharset, maxLength);
							}

							pending = "";
							SmtpOpsu.HeaderEncoder.AppendEncodedText(buffer as SmtpOpsu.ByteBuffer, "\"", "", currentCharset, maxLength);
							wordCharset = currentCharset = previousCharset = word = "";
						}
						else {
							word += current;
						}
					}
                    else {
						string needed = SmtpOpsu.HeaderEncoder.GetCharsetFor(current);

						if( !SmtpOpsu.NodeLocation.MatchesText<string, string>(needed, wordCharset, 547, '\u021C') ) {
							if( SmtpOpsu.NodeLocation.MatchesText<string, string>(needed, currentCharset, 448, '\u01FF') ) {
								wordCharset = needed;
							}
							else {
								if( !SmtpOpsu.NodeLocation.MatchesText<string, string>(currentCharset, charset, 690, '\u028D') && charset.Length > 0 ) {
									if( pending.Length > 0 ) {
										SmtpOpsu.HeaderEncoder.AppendEncodedText(buffer as SmtpOpsu.ByteBuffer, pending.ToString(), currentCharset, previousCharset as string, maxLength);
									}

									pending = "";
									previousCharset = currentCharset;
									currentCharset = charset;
									wordCharset = charset;
								}
								else if( !SmtpOpsu.NodeLocation.MatchesText<string, string>(needed, "", 354, '\u015D') && charset.Length == 0 ) {
									if( pending.Length > 0 ) {
										SmtpOpsu.HeaderEncoder.AppendEncodedText(buffer as SmtpOpsu.ByteBuffer, pending.ToString(), currentCharset, previousCharset as string, maxLength);
									}

									pending = "";
									previousCharset = currentCharset;
									currentCharset = wordCharset = needed;
								}
							}
						}

						word += current;
					}
				}

				index += 1;
			}

			pending += word;
			SmtpOpsu.HeaderEncoder.AppendEncodedText(buffer as SmtpOpsu.ByteBuffer, pending.ToString(), currentCharset, previousCharset as string, maxLength);

			return SmtpOpsu.CertificateCodec.DecodeAsciiOrLatin((buffer as SmtpOpsu.ByteBuffer).ToArray()) as string;
		}

		internal string DecodeHeader(string value)
		{
			return SmtpOpsu.HeaderEncoder.DecodeWords(value) as string;
		}

		/// <summary>
		/// Words that fail to decode are dropped; text outside words is copied, and the result is
		/// trimmed at the end.
		/// </summary>
		public static string DecodeWords(string value)
		{
			string result = "";
			int start;
			int position = 0;
			SmtpOpsu.MailCodec codec = new SmtpOpsu.MailCodec(null, new object());

			while( true ) {
				start = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(value, "=?", position, 979, 953);

				if( start == -1 ) {
					break;
				}

				start += 2;
				int closing = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(value, "?=", start, 685, 711);

				if( closing == -1 ) {
					break;
				}

				string between = SmtpOpsu.CertificateCodec.SubstringRange(value, position, start - 2);
				// Once output has started, a gap that is only whitespace is dropped; other text is
				// kept as is.
				result += ( result.Length > 0 && SmtpOpsu.TextNormalizer.H<string>(between, 256, 348).Length == 0 ) ? "" : between;

				int charsetEnd = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(value, "?", start, 96, 10);

				if( charsetEnd == -1 ) {
					break;
				}

				string charset = SmtpOpsu.CertificateCodec.SubstringRange(value, start, charsetEnd);
				charsetEnd += 1;

				int encodingEnd = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(value, "?", charsetEnd, 1, 107);

				if( encodingEnd == -1 ) {
					break;
				}

				string encoding = SmtpOpsu.CertificateCodec.SubstringRange(value, charsetEnd, encodingEnd);
				encodingEnd += 1;

				position = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(value, "?=", encodingEnd, 180, 222);

				// Without a terminator, position returns to the word's =? so the copy after the
				// loop keeps the unfinished word as literal text.
				if( position == -1 ) {
					position = start - 2;
					break;
				}

				string encoded = SmtpOpsu.CertificateCodec.SubstringRange(value, encodingEnd, position);

				try {
					// B in either case selects mode 1, the mode the encoder uses; any other letter
					// selects mode 2, where underscores stand for spaces as in Q encoding.
					int mode = ( SmtpOpsu.CertificateCodec.EqualsIgnoreCase(encoding, "b") ) ? 1 : 2;

					if( mode == 2 ) {
						encoded = encoded.Replace('_', ' ');
					}

					codec.SetResult(SmtpOpsu.CertificateCodec.EncodeAscii(encoded));
					codec.SetIntValue(mode);
					(codec as SmtpOpsu.MailCodec).RunOperation(1);
					// An exception here leaves out only this word; the text before it is already
					// appended.
					result += SmtpOpsu.CertificateCodec.DecodeTextOrThrow((codec as SmtpOpsu.MailCodec).GetLastError(), charset as string);
				}
                catch( Exception ) {
                }

				position += 2;
			}

			result += SmtpOpsu.CertificateCodec.SubstringFrom(value, position);
			string decoded = "";
			int segmentEnd = 0;

			while( true ) {
				// Second pass: text from one of the two opening escapes through one of the two
				// closing escapes is decoded as ISO-2022-JP, escapes included, and text between
				// segments is copied.
				int segmentStart = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(result, "\u001B$@", segmentEnd, 436, 478);

				if( segmentStart == -1 ) {
					segmentStart = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(result, "\u001B$B", segmentEnd, 319, 341);
				}

				if( segmentStart == -1 ) {
					break;
				}

				decoded += SmtpOpsu.CertificateCodec.SubstringRange(result, segmentEnd, segmentStart);

				segmentEnd = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(result, "\u001B(B", segmentStart, 735, 693);

				if( segmentEnd == -1 ) {
					segmentEnd = SmtpOpsu.RandomKeyEncryptor.IndexOfText<string, string>(result, "\u001B(J", segmentStart, 643, 745);
				}

				// An unclosed segment ends the pass with segmentEnd at its start, so the tail copy
				// keeps it undecoded.
				if( segmentEnd == -1 ) {
					segmentEnd = segmentStart;
					break;
				}

				segmentEnd += 3;

				try {
					decoded += SmtpOpsu.CertificateCodec.DecodeTextOrThrow(SmtpOpsu.CertificateCodec.EncodeAscii(SmtpOpsu.CertificateCodec.SubstringRange(result, segmentStart, segmentEnd)), "ISO-2022-JP");
				}
                catch( Exception ) {
                }
			}

			// With no segments segmentEnd is still 0, so the whole result is copied.
			if( segmentEnd >= 0 && segmentEnd < result.Length ) {
				decoded += SmtpOpsu.CertificateCodec.SubstringFrom(result, segmentEnd);
			}

			return decoded.Trim();
		}

		/// <summary>
		/// Reading uses cachedText while writing (GetBytes) uses cachedLabel, so in mode 1 bytes
		/// are read with the default decoding but written as ISO-2022-JP.
		/// </summary>
		internal string GetStringFromBytes(byte[] data)
		{
			return ( this.cachedText != null && this.cachedText.Length > 0 ) ? SmtpOpsu.CertificateCodec.DecodeTextOrThrow(data, this.cachedText) : SmtpOpsu.CertificateCodec.DecodeDefault(data);
		}

		internal byte[] GetBytes(string text)
		{
			return ( this.cachedLabel != null && this.cachedLabel.Length > 0 ) ? SmtpOpsu.CertificateCodec.EncodeTextWithCharset(text, this.cachedLabel) : SmtpOpsu.CertificateCodec.EncodeDefault(text);
		}

		/// <summary>
		/// A period at the start of the data or right after LF is doubled, so no body line reads as
		/// the lone terminating period: "a" LF ".b" becomes "a" LF "..b".
		/// </summary>
		internal static SmtpOpsu.ByteBuffer DotStuff(SmtpOpsu.ByteBuffer data)
		{
			int start = 0;
			int position;
			object dot = SmtpOpsu.CertificateCodec.EncodeAscii(( "." ));
			object lineDot = SmtpOpsu.CertificateCodec.EncodeAscii(( "\n." ));
			object result = new SmtpOpsu.ByteBuffer();

			if( data.IndexOf((byte[])dot) == 0 ) {
				(result as SmtpOpsu.ByteBuffer).Append((byte[])dot).Append((byte[])dot);
				start = 1;
			}

			// start = position + 2 resumes after the copied dot.
			while( ( position = data.IndexOf((byte[])lineDot, start) ) >= 0 ) {
				(result as SmtpOpsu.ByteBuffer).Append(data.Slice(start, position)).Append((byte[])lineDot).Append(dot as byte[]);
				start = position + 2;
			}

			object stuffed = (result as SmtpOpsu.ByteBuffer).Append(data.Slice(start, data.Count()));
			return stuffed as SmtpOpsu.ByteBuffer;
		}
	}
}
