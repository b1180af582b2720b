/*
 * Encodes and decodes MIME header text. EncodeHeader splits a value into whitespace-led words and
 * picks a charset for each run of characters. It sends each run to AppendEncodedWord, which writes
 * plain words or RFC 2047 "=?charset?B?...?=" encoded words and folds lines through AppendFolded.
 * DecodeHeader reverses this: it decodes B and Q encoded words, then converts escape-delimited
 * segments with ISO-2022-JP. Each instance holds a mode plus mainType and subType; SetEncodingMode
 * resets both, mainType serves as the charset for DecodeBytes and DecodeToString, and subType as
 * the charset for EncodeToBytes and EncodeWithCharset.
 */
using System;

namespace SyleNia
{
	internal sealed class MimeHeaderCodec : ByteArrayHelper
	{
		private static ObjectList defaultCharsets;

		private ObjectList charsets;

		private string mainType;

		/// <summary>
		/// state.E holds the current mode, which SetEncodingMode keeps at 0 or 1.
		/// </summary>
		private ZipWriterFacade.WriterState state;

		private string subType;

		static MimeHeaderCodec()
		{
			AsnResolverElement.RegisterResolver();
			defaultCharsets = new ObjectList();
			defaultCharsets.AddItem("");
			defaultCharsets.AddItem("US-ASCII");
		}

		/// <summary>
		/// When detectMode is false, no mode is set here, so mainType and subType stay null until a
		/// setter or SetEncodingMode runs.
		/// </summary>
		public MimeHeaderCodec(bool detectMode)
		{
			state = new ZipWriterFacade.WriterState();
			charsets = new ObjectList();
			if (detectMode)
			{
				if (SafeBagCodec.ComputeEncodingKey<System.Text.Encoding>(ByteArrayHelper.I(), 1, '%') == 932)
				{
					SetEncodingMode(1);
				}
				else
				{
					SetEncodingMode(0);
				}
			}
		}

		public MimeHeaderCodec() : this(true)
		{
		}

		internal void SetEncodingMode(int mode)
		{
			// Out-of-range modes fall back to 0, so SetEncodingMode(5) and SetEncodingMode(-1)
			// both act as mode 0.
			int value = mode < 0 || mode >= 2 ? 0 : mode;
			state.E = value;
			charsets = new ObjectList();
			switch (state.E)
			{
				case 0:
					mainType = null;
					subType = null;
					charsets.AddItem("");
					charsets.AddItem("US-ASCII");
					break;
				// Mode 1 makes ISO-2022-JP the encoding charset through subType and leaves
				// mainType empty rather than null.
				case 1:
					subType = "ISO-2022-JP";
					mainType = "";
					charsets.AddItem("");
					charsets.AddItem("US-ASCII");
					charsets.AddItem("ISO-2022-JP");
					break;
			}
		}

		internal int GetMode()
		{
			return state.E;
		}

		internal void Reset()
		{
			// Reapplies the current mode, discarding any type or charset values set since.
			SetEncodingMode(state.E);
		}

		/// <summary>
		/// Joins the two parts with "/" only when mainType is non-empty, so ("text", "plain") gives
		/// "text/plain" and (null, "plain") gives "plain". An empty subType, or one matching the
		/// main part, yields the main part alone.
		/// </summary>
		internal string GetFullType()
		{
			string result = mainType == null ? "" : mainType;
			bool skip = subType == null || CharReader.GetStringLength<string>(subType, 88, '\u0019') <= 0 || OidMatcher.E<string, string>(result, subType, 694, 727);
			if (!skip)
			{
				if (CharReader.GetStringLength<string>(result, 634, 'Ȼ') > 0)
				{
					result = DsaKeyBase.JoinStrings<string, string>(result, "/", 921, 'έ');
				}
				result = result + subType;
			}
			return result;
		}

		internal void ParseType(string value)
		{
			if (value == null)
			{
				value = "";
			}
			// Without a slash, both parts take the whole value, so "text" sets mainType and
			// subType to "text", while "text/plain" splits into "text" and "plain".
			int slash = SerializerList.FindIndex<string>(value, '/', 894, 885);
			mainType = slash == -1 ? value : TextCodec.Slice(value, 0, slash);
			subType = slash == -1 ? value : TextCodec.SubstringFrom(value, slash + 1);
		}

		internal string GetMainType()
		{
			return mainType == null ? "" : mainType;
		}

		internal void SetMainType(string value)
		{
			mainType = value;
		}

		internal void SetSubType(string value)
		{
			subType = value == null ? "" : value;
		}

		internal string GetSubType()
		{
			return subType == null ? "" : subType;
		}

		private static string GetCharsetFor(char value)
		{
			// The mask is nonzero for any char above 127, so 'A' (65) gives "" (no encoding) and
			// 'é' (233) gives "UTF-8".
			return (value & 65408) != 0 ? "UTF-8" : "";
		}

		internal string EncodeText(string text, int maxLength)
		{
			return EncodeHeader("", text, maxLength, "");
		}

		internal string EncodeWithCharset(string prefix, string text, int maxLength)
		{
			// Encoded words use subType as the charset whenever a character needs encoding,
			// instead of picking one per character.
			return EncodeHeader(prefix, text, maxLength, subType == null ? "" : subType);
		}

		/// <summary>
		/// Appends data and returns the updated length of the current line. Once that length passes
		/// maxLength, it inserts CRLF before the last space or tab, so the whitespace starts the
		/// continuation line.
		/// </summary>
		private static int AppendFolded(ByteBuffer buffer, byte[] data, int lineLength, int maxLength)
		{
			buffer.AppendAll(data);
			lineLength += data.Length;
			if (lineLength > maxLength)
			{
				int breakAt = ZipEntry.W(buffer.FindLast(PlatformInfo.SpaceBytes), buffer.FindLast(PlatformInfo.TabBytes), 501, 426);
				// Walks back over the whitespace before the break point; reaching CR or LF first
				// means the line is already broken there, so nothing is inserted.
				for (int index = breakAt - 1; index > 0; index--)
				{
					byte current = buffer.ByteAt(index);
					if (current == 10 || current == 13)
					{
						return lineLength;
					}
					if (current != 9 && current != 32)
					{
						break;
					}
				}
				byte[] tail = buffer.SliceFrom(breakAt);
				buffer.RemoveFrom(breakAt).AppendAll(PlatformInfo.CrLfBytes).AppendAll(tail);
				// The new line holds only the moved tail, so its length restarts from the tail's
				// size.
				lineLength = tail.Length;
			}
			return lineLength;
		}

		private static void AppendEncodedWord(ByteBuffer buffer, string text, string charset, string previousCharset, int maxLength)
		{
			// A not-found result of -1 becomes 1 after adding 2, which is reset to 0 so the whole
			// buffer counts as the current line.
			int lineStart = buffer.FindLast(PlatformInfo.CrLfBytes) + 2;
			if (lineStart == 1)
			{
				lineStart = 0;
			}
			int lineLength = buffer.GetLength() - lineStart;
			// Text in the charsets "" or "US-ASCII" is written verbatim, one word at a time, so
			// folding can happen before any space, tab, CR or LF.
			if (OidMatcher.E<string, string>(charset, "", 620, 525) || OidMatcher.E<string, string>(charset, "US-ASCII", 785, 880))
			{
				StringBuilderWrapper word = new StringBuilderWrapper();
				for (int index = 0; index < CharReader.GetStringLength<string>(text, 752, 'ʱ'); index++)
				{
					char current = CharAt.K<string>(text, index, 896, 'Ϩ');
					if (current == ' ' || current == '\t' || current == '\r' || current == '\n')
					{
						lineLength = AppendFolded(buffer, ByteArrayHelper.xR(OtherPrimeInfo.ToText<object>(word, ' ', 80)), lineLength, maxLength);
						// The whitespace char starts the next word, so a fold always puts it at
						// the start of the new line.
						word = new StringBuilderWrapper(Deflate64Inflater.D<object, object>((object)current, "", 154, 128));
					}
					else
					{
						word.AppendChar(current);
					}
				}
				AppendFolded(buffer, ByteArrayHelper.xR(OtherPrimeInfo.ToText<object>(word, 'Ɩ', 486)), lineLength, maxLength);
			}
			else
			{
				ByteBuffer encoded = new ByteBuffer();
				DigestComputer encoder = new DigestComputer(null, new object());
				encoder.Ug(1);
				encoder.Uc(false);
				int position = 0;
				// After plain text, a leading space or tab is written literally before the encoded
				// word. After another encoded word, a space separates the two instead.
				if (OidMatcher.E<string, string>(previousCharset, "", 725, 692))
				{
					char first = CharAt.K<string>(text, position, 498, 'ƚ');
					if (first == ' ' || first == '\t')
					{
						position++;
						lineLength = AppendFolded(buffer, new byte[] { (byte)first }, lineLength, maxLength);
					}
				}
				else
				{
					encoded.StoreAll(PlatformInfo.SpaceBytes);
				}
				byte[] prefix = ByteArrayHelper.xR(WideKeyCipher.ConcatThree<string, string, string>("=?", charset, "?B?", 666, '˕'));
				byte[] suffix = ByteArrayHelper.xR("?=");
				int overhead = prefix.Length + suffix.Length;
				// The limit is recomputed in payload terms: for maxLength 76 and "UTF-8", the
				// overhead is 10 + 2 = 12, giving (76 - 4 - 12) * 3 / 4 = 45.
				maxLength = (maxLength - 4 - overhead) * 3 / 4;
				while (position < text.Length)
				{
					try
					{
						int available = maxLength - lineLength;
						// When little room remains, room is measured from the last space or tab
						// instead. If that is still under 16, a full line (maxLength - 1) is
						// assumed.
						if (available < 16)
						{
							int breakAt = ZipEntry.W(buffer.FindLast(PlatformInfo.SpaceBytes), buffer.FindLast(PlatformInfo.TabBytes), 144, 207);
							available = maxLength - (buffer.GetLength() - breakAt);
						}
						if (available < 16)
						{
							available = maxLength - 1;
						}
						// With 45 available, 45 * 3 / 4 / 2 = 16 chars are planned, and 2 less
						// (14) are taken unless this chunk reaches the end of the text.
						int end = position + available * 3 / 4 / 2;
						if (end > CharReader.GetStringLength<string>(text, 542, 'ɟ'))
						{
							end = CharReader.GetStringLength<string>(text, 374, 'ķ');
						}
						else
						{
							end -= 2;
						}
						encoder.V(ByteArrayHelper.KM(TextCodec.Slice(text, position, end), charset));
						encoder.g();
						byte[] chunk = encoder.b();
						encoded.AppendRange(prefix, 0, prefix.Length);
						encoded.AppendRange(chunk, 0, chunk.Length);
						encoded.AppendRange(suffix, 0, suffix.Length);
						// A CRLF follows every chunk except the last, so later chunks start on
						// their own line after the separating space.
						if (end < CharReader.GetStringLength<string>(text, 126, '?'))
						{
							encoded.AppendRange(PlatformInfo.CrLfBytes, 0, PlatformInfo.CrLfBytes.Length);
						}
						// Each chunk also passes through AppendFolded, so lines still break at
						// whitespace when they grow too long.
						lineLength = AppendFolded(buffer, encoded.ToArray(), lineLength, maxLength);
						position = end;
						encoded.StoreAll(PlatformInfo.SpaceBytes);
					}
					catch (System.Exception)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Collects text into words, each starting with its leading whitespace, and into pending,
		/// the run of words sharing one charset. It flushes pending to AppendEncodedWord whenever
		/// the charset changes or a quote appears, and returns the buffer's bytes as a string.
		/// </summary>
		private static string EncodeHeader(string prefix, string text, int maxLength, string targetCharset)
		{
			ByteBuffer buffer = new ByteBuffer();
			buffer.AppendText(prefix);
			string pending = "";
			string word = "";
			string wordCharset = "";
			string charset = "";
			string previousCharset = "";
			for (int index = 0; index < text.Length; index++)
			{
				char current = CharAt.K<string>(text, index, 388, 'Ǭ');
				// Line breaks in the input become spaces, because folding adds its own CRLFs.
				if (current == '\r' || current == '\n')
				{
					current = ' ';
				}
				if (current == ' ' || current == '\t')
				{
					pending = DsaKeyBase.JoinStrings<string, string>(pending, word, 356, 'Ő');
					word = Deflate64Inflater.D<object, object>((object)current, "", 561, 555);
					wordCharset = "";
				}
				else if (current == '"')
				{
					// A quote not preceded by a backslash flushes pending and is written as a
					// plain quote. It also resets every charset to "", so each quoted run picks
					// its charset afresh; an escaped quote stays inside the word.
					if (!Rc4Stubs.EndsWithValue<string, string>(OtherPrimeInfo.ToText<object>(word, 'Π', 976), "\\", 12, 82))
					{
						pending = DsaKeyBase.JoinStrings<string, string>(pending, word, 954, 'Ύ');
						if (CharReader.GetStringLength<string>(pending, 762, 'ʻ') > 0)
						{
							AppendEncodedWord(buffer, OtherPrimeInfo.ToText<object>(pending, '˧', 663), charset, previousCharset, maxLength);
						}
						pending = "";
						AppendEncodedWord(buffer, "\"", "", charset, maxLength);
						previousCharset = "";
						charset = "";
						wordCharset = "";
						word = "";
					}
					else
					{
						word = Deflate64Inflater.D<object, object>(word, (object)current, 463, 469);
					}
				}
				else
				{
					string needed = GetCharsetFor(current);
					if (!OidMatcher.E<string, string>(needed, wordCharset, 813, 844))
					{
						// Reusing the active charset only updates wordCharset, so the word joins
						// the current run.
						if (OidMatcher.E<string, string>(needed, charset, 159, 254))
						{
							wordCharset = needed;
						}
						else if (!(OidMatcher.E<string, string>(charset, targetCharset, 985, 952) || !(CharReader.GetStringLength<string>(targetCharset, 490, 'ƫ') > 0)))
						{
							if (CharReader.GetStringLength<string>(pending, 186, 'û') > 0)
							{
								AppendEncodedWord(buffer, OtherPrimeInfo.ToText<object>(pending, '͊', 826), charset, previousCharset, maxLength);
							}
							pending = "";
							previousCharset = charset;
							charset = targetCharset;
							wordCharset = targetCharset;
						}
						else if (!(OidMatcher.E<string, string>(needed, "", 251, 154) || CharReader.GetStringLength<string>(targetCharset, 482, 'ƣ') != 0))
						{
							if (CharReader.GetStringLength<string>(pending, 829, 'ͼ') > 0)
							{
								AppendEncodedWord(buffer, pending, charset, previousCharset, maxLength);
							}
							pending = "";
							previousCharset = charset;
							charset = needed;
							wordCharset = needed;
						}
					}
					word = string.Concat((object)word, (object)current);
				}
			}
			// The last word is added and everything left is written, even when empty.
			pending = pending + word;
			AppendEncodedWord(buffer, pending, charset, previousCharset, maxLength);
			return ByteArrayHelper.xL(buffer.ToArray());
		}

		/// <summary>
		/// Decoding runs in two passes. The first replaces each "=?charset?enc?payload?=" word with
		/// its decoded text. The second converts escape-delimited segments of that result with
		/// ISO-2022-JP. Any malformed encoded word ends the first pass, and the rest of the input
		/// is kept as is.
		/// </summary>
		internal string DecodeHeader(string text)
		{
			string result = "";
			int start;
			int separator;
			int end;
			int position = 0;
			DigestComputer decoder = new DigestComputer(null, new object());
			while (true)
			{
				start = PathNode.IndexOfFrom<string, string>(text, "=?", position, 'ǳ', 470);
				if (start == -1)
				{
					break;
				}
				start += 2;
				// An opening "=?" with no later "?=" is left undecoded.
				if (PathNode.IndexOfFrom<string, string>(text, "?=", start, 'ʽ', 664) == -1)
				{
					break;
				}
				string between = TextCodec.Slice(text, position, start - 2);
				// Once something has been decoded, text between encoded words that is only
				// whitespace is dropped, since it is not part of the text; other text is kept.
				result = DsaKeyBase.JoinStrings<string, string>(result, CharReader.GetStringLength<string>(result, 3, 'B') > 0 && ToStringValue.f<string>(between, 'ƍ', 397).Length == 0 ? "" : between, 883, '͇');
				separator = IndexOfCharFrom.y<string>(text, '?', start, 'ǉ', 499);
				if (separator == -1)
				{
					break;
				}
				string charset = TextCodec.Slice(text, start, separator);
				separator++;
				end = IndexOfCharFrom.y<string>(text, '?', separator, 'ˑ', 747);
				if (end == -1)
				{
					break;
				}
				string encoding = TextCodec.Slice(text, separator, end);
				end++;
				int close = PathNode.IndexOfFrom<string, string>(text, "?=", end, 'Ĵ', 273);
				if (close == -1)
				{
					break;
				}
				position = close;
				string payload = TextCodec.Slice(text, end, position);
				try
				{
					// "b" in either case selects mode 1; every other encoding is treated as mode
					// 2, where '_' stands for a space, as RFC 2047 Q encoding requires.
					int mode = TextCodec.EqualsIgnoreCase(encoding, "b") ? 1 : 2;
					if (mode == 2)
					{
						payload = ModeAwareNarrowKeyCipher.ReplaceText<string>(payload, '_', ' ', '\u0090', 140);
					}
					decoder.m(ByteArrayHelper.xR(payload));
					decoder.Ug(mode);
					decoder.UQ(1);
					string decodedWord = ByteArrayHelper.Kj(decoder.V(), charset);
					result = DsaKeyBase.JoinStrings<string, string>(result, decodedWord, 370, 'ņ');
				}
				catch (System.Exception)
				{
				}
				// Skips the "?=" so the next search and the gap text start after it.
				position += 2;
			}
			result = DsaKeyBase.JoinStrings<string, string>(result, TextCodec.SubstringFrom(text, position), 223, 'ë');
			string decoded = "";
			int segmentEnd = 0;
			while (true)
			{
				// The "$@" opening sequence is searched first and wins over "$B", wherever each
				// occurs in the text.
				start = PathNode.IndexOfFrom<string, string>(result, "\u001B$@", segmentEnd, 'ȫ', 526);
				if (start == -1)
				{
					start = PathNode.IndexOfFrom<string, string>(result, "\u001B$B", segmentEnd, 'Ά', 931);
				}
				if (start == -1)
				{
					break;
				}
				end = PathNode.IndexOfFrom<string, string>(result, "\u001B(B", start, 'ʊ', 687);
				if (end == -1)
				{
					end = PathNode.IndexOfFrom<string, string>(result, "\u001B(J", start, '̃', 806);
				}
				if (end == -1)
				{
					break;
				}
				decoded = decoded + TextCodec.Slice(result, segmentEnd, start);
				// The 3-char closing sequence is included in the slice passed to the ISO-2022-JP
				// conversion.
				segmentEnd = end + 3;
				try
				{
					// If the conversion fails, the segment is dropped from the output but the text
					// before it is kept.
					decoded = string.Concat(decoded, ByteArrayHelper.Kj(ByteArrayHelper.xR(TextCodec.Slice(result, start, segmentEnd)), "ISO-2022-JP"));
				}
				catch (System.Exception)
				{
				}
			}
			if (segmentEnd < result.Length)
			{
				decoded = string.Concat(decoded, TextCodec.SubstringFrom(result, segmentEnd));
			}
			// The decoded result is trimmed at both ends before return.
			return decoded.Trim();
		}

		internal string DecodeBytes(byte[] data, int offset, int length)
		{
			// A non-empty mainType is used as the charset here; otherwise a fallback conversion
			// without a charset is used.
			return mainType != null && CharReader.GetStringLength<string>(mainType, 417, 'Ǡ') > 0 ? ByteArrayHelper.y(data, offset, length, mainType) : ByteArrayHelper.G(data, offset, length);
		}

		internal string DecodeToString(byte[] data)
		{
			return mainType != null && CharReader.GetStringLength<string>(mainType, 156, 'Ý') > 0 ? ByteArrayHelper.Kj(data, mainType) : ByteArrayHelper.xc(data);
		}

		internal byte[] EncodeToBytes(string text)
		{
			return subType != null && CharReader.GetStringLength<string>(subType, 802, 'ͣ') > 0 ? ByteArrayHelper.KM(text, subType) : ByteArrayHelper.xE(text);
		}

		/// <summary>
		/// Stores the charset parameter of a Content-Type value in mainType. For 'text/plain;
		/// charset="utf-8"; format=flowed' it takes the text between '=' and ';', then strips one
		/// leading and one trailing quote, giving utf-8. Without "charset" or '=', mainType is left
		/// unchanged.
		/// </summary>
		internal void ParseCharset(string contentType)
		{
			int index = CertificateCodec.IndexOfText<string, string>(Win32ServiceMonitor.NormalizeDirectory<string>(contentType, 225, 231), "charset", 366, 261);
			if (index == -1)
			{
				return;
			}
			index = IndexOfCharFrom.y<string>(contentType, '=', index, 'Ü', 230);
			if (index == -1)
			{
				return;
			}
			int start = index + 1;
			index = IndexOfCharFrom.y<string>(contentType, ';', start, 'ͪ', 848);
			mainType = index == -1 ? TextCodec.SubstringFrom(contentType, start) : TextCodec.Slice(contentType, start, index);
			mainType = ToStringValue.f<string>(mainType, 'ÿ', 255);
			if (MatchReader.StartsWithValue<string, string>(mainType, "\"", '¸', 'Û'))
			{
				mainType = TextCodec.SubstringFrom(mainType, 1);
			}
			if (mainType.EndsWith("\""))
			{
				mainType = TextCodec.Slice(mainType, 0, mainType.Length - 1);
			}
		}

		/// <summary>
		/// Returns a new buffer in which every dot that starts a line is doubled, so "a\n.b"
		/// becomes "a\n..b"; the source is not changed.
		/// </summary>
		internal static ByteBuffer NormalizeLineEnds(ByteBuffer source)
		{
			int start = 0;
			int index;
			byte[] dot = ByteArrayHelper.xR(".");
			byte[] lineDot = ByteArrayHelper.xR("\n.");
			ByteBuffer result = new ByteBuffer();
			// A dot at offset 0 starts the first line too, so it is written twice and copying
			// resumes after it.
			if (source.Find(dot) == 0)
			{
				result.AppendAll(dot).AppendAll(dot);
				start = 1;
			}
			// The loop test is >= 0, so an "\n." match at offset 0 is escaped as well.
			while ((index = source.FindFrom(lineDot, start)) >= 0)
			{
				result.AppendAll(source.Slice(start, index)).AppendAll(lineDot).AppendAll(dot);
				start = index + 2;
			}
			return result.AppendAll(source.Slice(start, source.GetLength()));
		}
	}
}
