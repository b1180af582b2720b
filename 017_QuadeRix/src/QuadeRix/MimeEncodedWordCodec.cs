/*
 * Encodes header text into MIME encoded words, decodes such words back, and converts text to and
 * from bytes with a configurable pair of charsets. The inherited Header is the charset for turning
 * bytes into text and Footer the charset for turning text into bytes, and SetMode, SetFromPath and
 * ParseCharset fill them in. EncodeHeader splits text into whitespace-separated words and groups
 * runs that need the same charset. EncodeWord writes each group either as plain bytes or as base64
 * encoded words, and AppendFolded folds lines that grow past the width. DecodeEncodedWords
 * reverses the encoding and also decodes escape-delimited runs through Iso2022JpName.
 */
namespace QuadeRix {
   using System;

   /// <summary>
   /// Keeps an int mode (0 or 1) alongside the inherited Header, Footer and Lines, all of which
   /// SetMode rebuilds together.
   /// </summary>
   internal sealed class MimeEncodedWordCodec : DataCodec {
      private static UntypedList defaultCharsets;
      private int mode;

      static MimeEncodedWordCodec() {
         defaultCharsets = new UntypedList();
         defaultCharsets.Push((Object) "");
         defaultCharsets.Push((Object) "US-ASCII");
      }

      public MimeEncodedWordCodec(bool detectMode) {
         Lines = new UntypedList();
         if (detectMode) {
            // When detectMode is false, SetMode is never called, so mode stays 0 and Header and
            // Footer keep whatever DataCodec gave them. When it is true, mode 1 is chosen only
            // when the value read from the default encoding equals 932.
            if (MelmeTro.default_rst.q<System.Text.Encoding>(DataCodec.DefaultEncoding(), 165, 248) == 932) {
               this.SetMode(1);
            } else {
               this.SetMode(0);
            }
         }
      }

      public MimeEncodedWordCodec() : this(true) {}

      internal void SetMode(int value) {
         // Any value outside 0..1 falls back to 0, so SetMode(5) behaves like SetMode(0).
         mode = (value < 0 || (value >= 2)) ? 0 : value;
         Lines = new UntypedList();
         switch (mode) {
            case 0:
               // Mode 0 nulls both charsets, so GetStringFromBytes and GetBytes use the DataCodec
               // defaults. Mode 1 leaves decoding on the default but encodes with Iso2022JpName.
               Header = null;
               Footer = null;
               Lines.Push((Object) "");
               Lines.Push((Object) "US-ASCII");
               break;
            case 1:
               Footer = Iso2022JpName;
               Header = "";
               Lines.Push((Object) "");
               Lines.Push((Object) "US-ASCII");
               Lines.Push((Object) Iso2022JpName);
               break;
         }
      }

      internal int GetMode() {
         return mode;
      }

      internal void Reset() {
         // Reapplies the current mode, discarding any Header and Footer set since then and
         // rebuilding Lines.
         this.SetMode(mode);
      }

      /// <summary>
      /// Produces "Header/Footer", with a null Header treated as "". The slash and Footer are added
      /// only when Footer is non-empty and TextHelper2.Matches does not report it as matching
      /// Header. For example, Header "a" and Footer "b" give "a/b", and a null Header with Footer
      /// "b" gives "b".
      /// </summary>
      internal System.String GetCombined() {
         System.String combined = (Header == null) ? "" : Header;
         if ((Footer != null) && (EncodeStream.GetStringLength<System.String>(Footer, 50, 5) > 0) && !TextHelper2.Matches<System.String, System.String>(combined, Footer, 528, 551)) {
            if (EncodeStream.GetStringLength<System.String>(combined, 21, 34) > 0) {
               combined = PathAndCryptoSupport.JoinPaths<System.String, System.String>(combined, "/", 124, 91);
            }
            combined = combined + Footer;
         }
         return combined;
      }

      /// <summary>
      /// This is the inverse of GetCombined. It splits at the '/' found by IndexOfChar, so "a/b"
      /// sets Header "a" and Footer "b". Input without a slash, such as "x", puts the whole string
      /// in both, and null is treated as "".
      /// </summary>
      internal void SetFromPath(System.String path) {
         if (path == null) {
            path = "";
         }
         int slash = SocketSupport.IndexOfChar<System.String>(path, '/', 470, 400);
         Header = (slash == -1) ? path : TextCodec.Substring(path, 0, slash);
         Footer = (slash == -1) ? path : TextCodec.TailOfString(path, slash + 1);
      }

      internal System.String GetHead() {
         return (Header == null) ? "" : Header;
      }

      internal void SetHead(System.String value) {
         // Unlike SetTail, a null here is stored as null, and the getters and GetStringFromBytes
         // treat it as absent.
         Header = value;
      }

      internal void SetTail(System.String value) {
         Footer = (value == null) ? "" : value;
      }

      internal System.String GetTail() {
         return (Footer == null) ? "" : Footer;
      }

      private static System.String GetRequiredCharset(char ch) {
         // The mask clears the low seven bits, so any char at or above 128 needs Utf8Name, and all
         // others need no charset ("").
         return ((ch & 65408) != 0) ? Utf8Name : "";
      }

      internal System.String DecodeText(System.String text, int lineWidth) {
         // Runs EncodeHeader with no prefix and an empty default charset, so each non-ASCII run
         // gets Utf8Name.
         return EncodeHeader("", text, lineWidth, "");
      }

      internal System.String DecodeWithTail(System.String prefix, System.String text, int lineWidth) {
         // Uses Footer as the default charset. Once a non-ASCII char appears, the rest of the text
         // up to the next quote is encoded in that charset.
         return EncodeHeader(prefix, text, lineWidth, (Footer == null) ? "" : Footer);
      }

      /// <summary>
      /// Appends data and returns the updated length of the current line. When that passes
      /// lineWidth, the line is split at lineStart and a CodecBase.t sequence is inserted, and the
      /// returned length becomes the size of the moved tail. If no fold point exists, the over-long
      /// length is returned unchanged.
      /// </summary>
      private static int AppendFolded(ByteBuffer6 buffer, byte[] data, int lineLength, int lineWidth) {
         buffer.Append(data);
         lineLength += data.Length;
         if (lineLength > lineWidth) {
            int lineStart = BoundsHelper.A(buffer.LastIndexOfAll(CodecBase.c), buffer.LastIndexOfAll(CodecBase.J), 382, 347);
            // No space or tab to fold at
            if (lineStart < 0) {
               return lineLength;
            }
            // This backward scan only decides whether to fold. It walks the tab and space bytes
            // before lineStart, and a CR or LF found there cancels the fold and leaves the buffer
            // as it is.
            int index = lineStart - 1;
            while (index > 0) {
               byte value = buffer.GetByte(index);
               if ((value == 10) || (value == 13)) {
                  return lineLength;
               }
               if ((value == 9) || (value == 32)) {
                  index--;
               } else {
                  break;
               }
            }
            byte[] rest = buffer.CopyFromOffset(lineStart);
            buffer.TruncateAt(lineStart).Append(CodecBase.t).Append(rest);
            lineLength = rest.Length;
         }
         return lineLength;
      }

      private static void EncodeWord(ByteBuffer6 buffer, System.String text, System.String charset, System.String previousCharset, int lineWidth) {
         // Measures the current line from just past the last CodecBase.t plus two. If there is
         // none, -1 + 2 gives 1, which is mapped to 0 so that the whole buffer, including any
         // prefix, counts toward the line.
         int lineStart = buffer.LastIndexOfAll(CodecBase.t) + 2;
         if (lineStart == 1) {
            lineStart = 0;
         }
         int lineLength = buffer.GetLength() - lineStart;
         // An empty or US-ASCII charset writes the text as raw bytes. Each whitespace char starts
         // the next word, so a fold can only fall in front of whitespace.
         if (TextHelper2.Matches<System.String, System.String>(charset, "", 162, 149) || TextHelper2.Matches<System.String, System.String>(charset, "US-ASCII", 232, 223)) {
            TextBuilder word = new TextBuilder();
            for (int index = 0; index < EncodeStream.GetStringLength<System.String>(text, 745, 734); index++) {
               char ch = DotStuffedReader.CharAt<System.String>(text, index, 'q', 97);
               if ((ch == ' ') || (ch == '\t') || (ch == '\r') || (ch == '\n')) {
                  lineLength = AppendFolded(buffer, DataCodec.EncodeAsciiOrLatin1(EdiHelpers.FormatAsString<System.Object>(word, '͔', 786)), lineLength, lineWidth);
                  word = new TextBuilder(MelmeTro.BeldeVio.Profile.ToStringOf<System.Object, System.Object>((System.Object) ch, "", 67, 78));
               } else {
                  word.Append(ch);
               }
            }
            // The length returned for the last word is dropped, because this call never reuses it.
            AppendFolded(buffer, DataCodec.EncodeAsciiOrLatin1(EdiHelpers.FormatAsString<System.Object>(word, 'ϖ', 912)), lineLength, lineWidth);
         } else {
            ByteBuffer6 encodedWord = new ByteBuffer6();
            MultiFormatCodec encoder = new MultiFormatCodec(null, new System.Object());
            encoder.SetMode(1);
            encoder.SetBase64LineBreak(false);
            int position = 0;
            // When no encoded word precedes this group, a leading space or tab is written raw
            // before the first encoded word. Otherwise the encoded word itself starts with
            // CodecBase.c.
            if (TextHelper2.Matches<System.String, System.String>(previousCharset, "", 888, 847)) {
               char first = DotStuffedReader.CharAt<System.String>(text, position, '˭', 765);
               if ((first == ' ') || (first == '\t')) {
                  position++;
                  ByteBuffer6 target = buffer;
                  byte[] space = new byte[1];
                  space[0] = (byte) first;
                  lineLength = AppendFolded(target, space, lineLength, lineWidth);
               }
            } else {
               encodedWord.AssignAll(CodecBase.c);
            }
            // wordStart and wordEnd frame each base64 chunk, and their lengths are charged against
            // the line width.
            byte[] wordStart = DataCodec.EncodeAsciiOrLatin1(TransferPump.ReplaceText<System.String, System.String, System.String>("=?", charset, "?B?", 'δ', 'ο'));
            byte[] wordEnd = DataCodec.EncodeAsciiOrLatin1("?=");
            int overhead = wordStart.Length + wordEnd.Length;
            // Converts the width into a budget for the encoded word. For example, lineWidth 76
            // with an overhead of 12 gives (76 - 4 - 12) * 3 / 4 = 45.
            lineWidth = (lineWidth - 4 - overhead) * 3 / 4;
            while (position < text.Length) {
               try {
                  int available = lineWidth - lineLength;
                  // When fewer than 16 columns remain, the space left is measured again from the
                  // last CodecBase.c or CodecBase.J. If that is still too little, a nearly full
                  // line is assumed, since the chunk will be folded onto a new line.
                  if (available < 16) {
                     int currentLineStart = BoundsHelper.A(buffer.LastIndexOfAll(CodecBase.c), buffer.LastIndexOfAll(CodecBase.J), 312, 285);
                     available = lineWidth - (buffer.GetLength() - currentLineStart);
                  }
                  if (available < 16) {
                     available = lineWidth - 1;
                  }
                  // Turns the columns into a char count and leaves two chars of slack unless the
                  // chunk reaches the end of the text. For example, position 0 with 45 available
                  // gives 45 * 3 / 4 / 2 = 16, minus 2, which is 14. With at least 16 available,
                  // each pass moves forward by at least 4 chars.
                  int end = position + available * 3 / 4 / 2;
                  if (end > EncodeStream.GetStringLength<System.String>(text, 46, 25)) {
                     end = EncodeStream.GetStringLength<System.String>(text, 271, 312);
                  } else {
                     end -= 2;
                  }
                  encoder.SetInputBytes(DataCodec.EncodeWithName(TextCodec.Substring(text, position, end), charset));
                  encoder.GetTimeoutValue();
                  byte[] encoded = (byte[]) encoder.GetOutputBytes();
                  encodedWord.AppendRange(wordStart, 0, wordStart.Length);
                  encodedWord.AppendRange(encoded, 0, encoded.Length);
                  encodedWord.AppendRange(wordEnd, 0, wordEnd.Length);
                  // A CodecBase.t sequence goes between consecutive encoded words but not after
                  // the last one.
                  if (end < EncodeStream.GetStringLength<System.String>(text, 788, 803)) {
                     encodedWord.AppendRange(CodecBase.t, 0, CodecBase.t.Length);
                  }
                  lineLength = AppendFolded(buffer, encodedWord.ToArray(), lineLength, lineWidth);
                  position = end;
                  // Later chunks begin with CodecBase.c, which separates them from the word
                  // before.
                  encodedWord.AssignAll(CodecBase.c);
               } catch (System.Exception) {
                  throw;
               }
            }
         }
      }

      /// <summary>
      /// Writes prefix first, then walks text one char at a time. It builds word until whitespace
      /// and collects words that share a charset in pending. When a char needs a different charset,
      /// it flushes pending through EncodeWord under the old one. For "a é" with no default, "a" is
      /// written plain and " é" goes out as a raw space followed by a Utf8Name encoded word.
      /// </summary>
      private static System.String EncodeHeader(System.String prefix, System.String text, int lineWidth, System.String defaultCharset) {
         ByteBuffer6 buffer = new ByteBuffer6();
         buffer.AppendText(prefix);
         System.String pending = "";
         System.String word = "";
         System.String wordCharset = "";
         System.String charset = "";
         System.String previousCharset = "";
         for (int index = 0; index < text.Length; index++) {
            char ch = DotStuffedReader.CharAt<System.String>(text, index, 'ŝ', 333);
            // CR and LF are treated as spaces, so the output never keeps the input's line breaks.
            if ((ch == '\r') || (ch == '\n')) {
               ch = ' ';
            }
            if ((ch == ' ') || (ch == '\t')) {
               pending = PathAndCryptoSupport.JoinPaths<System.String, System.String>(pending, word, 177, 150);
               // Whitespace closes the word. The whitespace char starts the next word, so it
               // travels with the word that follows it.
               word = (System.String) MelmeTro.BeldeVio.Profile.ToStringOf<System.Object, System.Object>((System.Object) ch, "", 407, 410);
               wordCharset = "";
            } else if (ch == '"') {
               // A quote preceded by a backslash stays in the word. Any other quote flushes
               // pending, writes the quote plain and resets all charsets, so text after a quote
               // starts back in plain ASCII.
               if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<System.String, System.String>(EdiHelpers.FormatAsString<System.Object>(word, 'κ', 1020), "\\", 356, 'Ź')) {
                  word = (System.String) MelmeTro.BeldeVio.Profile.ToStringOf<System.Object, System.Object>(word, (System.Object) ch, 259, 270);
               } else {
                  pending = PathAndCryptoSupport.JoinPaths<System.String, System.String>(pending, word, 409, 446);
                  if (EncodeStream.GetStringLength<System.String>(pending, 320, 375) > 0) {
                     EncodeWord(buffer, EdiHelpers.FormatAsString<System.Object>(pending, '˭', 683), charset, previousCharset, lineWidth);
                  }
                  pending = "";
                  EncodeWord(buffer, "\"", "", charset, lineWidth);
                  System.String empty = "";
                  previousCharset = empty;
                  charset = empty;
                  wordCharset = empty;
                  word = "";
               }
            } else {
               System.String required = GetRequiredCharset(ch);
               if (!TextHelper2.Matches<System.String, System.String>(required, wordCharset, 410, 429)) {
                  // The switch is ordered. A char whose charset matches the group joins it.
                  // Otherwise a non-empty defaultCharset takes over once and then stays. Only when
                  // there is no default does a non-ASCII char switch the group to Utf8Name. An
                  // ASCII word after a switch remains in the switched charset.
                  if (TextHelper2.Matches<System.String, System.String>(required, charset, 585, 638)) {
                     wordCharset = required;
                  } else if (!TextHelper2.Matches<System.String, System.String>(charset, defaultCharset, 139, 188) && (EncodeStream.GetStringLength<System.String>(defaultCharset, 321, 374) > 0)) {
                     if (EncodeStream.GetStringLength<System.String>(pending, 506, 461) > 0) {
                        EncodeWord(buffer, EdiHelpers.FormatAsString<System.Object>(pending, 'Ý', 155), charset, previousCharset, lineWidth);
                     }
                     pending = "";
                     previousCharset = charset;
                     // Only pending is flushed, so the word already in progress, including its
                     // earlier ASCII chars, moves whole into the new charset.
                     charset = wordCharset = defaultCharset;
                  } else if (!TextHelper2.Matches<System.String, System.String>(required, "", 69, 114) && (EncodeStream.GetStringLength<System.String>(defaultCharset, 617, 606) == 0)) {
                     if (EncodeStream.GetStringLength<System.String>(pending, 733, 746) > 0) {
                        EncodeWord(buffer, pending.ToString(), charset, previousCharset, lineWidth);
                     }
                     pending = "";
                     previousCharset = charset;
                     charset = wordCharset = required;
                  }
               }
               word = string.Concat((System.Object) word, (System.Object) ch);
            }
         }
         // Always flushes once at the end, even with empty text, which in that case adds nothing
         // after the prefix.
         pending = pending + word;
         EncodeWord(buffer, pending.ToString(), charset, previousCharset, lineWidth);
         return DataCodec.DecodeAsciiOrLatin1(buffer.ToArray());
      }

      /// <summary>
      /// Scans for "=?charset?encoding?text?=" words, copies the text between them, and decodes
      /// each word's payload into its named charset. A second pass then decodes escape-delimited
      /// runs with Iso2022JpName and trims the result. Scanning stops at the first incomplete word,
      /// and from there the rest of the input is copied as it is.
      /// </summary>
      internal System.String DecodeEncodedWords(System.String text) {
         System.String result = "";
         int position = 0;
         MultiFormatCodec decoder = new MultiFormatCodec(null, new System.Object());
         while (true) {
            int start = EventSinkBase6.FindIndexOf<System.String, System.String>(text, "=?", position, 305, 'ŉ');
            if (start == -1) {
               break;
            }
            start += 2;
            int end = EventSinkBase6.FindIndexOf<System.String, System.String>(text, "?=", start, 303, 'ŗ');
            if (end == -1) {
               break;
            }
            System.String between = TextCodec.Substring(text, position, start - 2);
            // Once result is non-empty, text between two words that is only whitespace is
            // dropped; other text is kept as it is.
            result = PathAndCryptoSupport.JoinPaths<System.String, System.String>(result, (EncodeStream.GetStringLength<System.String>(result, 281, 302) > 0 && EnumParser.I<System.String>(between, 493, 487).Length == 0) ? "" : between, 721, 758);
            // The charset runs from after "=?" to the next '?', and the encoding name runs to the
            // '?' after that.
            int charsetEnd = SearchHelper.FindIndex<System.String>(text, '?', start, 347, 259);
            if (charsetEnd == -1) {
               break;
            }
            System.String charset = TextCodec.Substring(text, start, charsetEnd);
            charsetEnd++;
            int encodingEnd = SearchHelper.FindIndex<System.String>(text, '?', charsetEnd, 488, 432);
            if (encodingEnd == -1) {
               break;
            }
            System.String encoding = TextCodec.Substring(text, charsetEnd, encodingEnd);
            encodingEnd++;
            position = EventSinkBase6.FindIndexOf<System.String, System.String>(text, "?=", encodingEnd, 197, '½');
            System.String encoded = TextCodec.Substring(text, encodingEnd, position);
            try {
               // "b" in either case selects mode 1. Any other letter selects mode 2, where '_' is
               // first turned back into a space.
               int decodeMode = TextCodec.EqualsIgnoreCase(encoding, "b") ? 1 : 2;
               if (decodeMode == 2) {
                  encoded = ServiceClient.ReplaceCharacters<System.String>(encoded, '_', ' ', 741, 'ˍ');
               }
               // The payload is loaded as output bytes, the decoder runs, and the result is read
               // from its input bytes, then decoded with the word's charset.
               decoder.SetOutputBytes(DataCodec.EncodeAsciiOrLatin1(encoded));
               decoder.SetMode(decodeMode);
               decoder.RunOperation(1);
               System.String decoded = DataCodec.DecodeWithEncodingName(decoder.GetInputBytes(), charset);
               result = PathAndCryptoSupport.JoinPaths<System.String, System.String>(result, decoded, 293, 258);
            } catch (System.Exception) {
            }
            // If decoding fails, the word adds nothing but the text before it is kept. Adding 2
            // moves past "?=" before the next search.
            position += 2;
         }
         result = PathAndCryptoSupport.JoinPaths<System.String, System.String>(result, TextCodec.TailOfString(text, position), 527, 552);
         System.String output = "";
         int index = 0;
         while (true) {
            int previousEnd = index;
            int escapeStart = EventSinkBase6.FindIndexOf<System.String, System.String>(result, "\u001B$@", index, 633, 'ȁ');
            if (escapeStart == -1) {
               escapeStart = EventSinkBase6.FindIndexOf<System.String, System.String>(result, "\u001B$B", index, 341, 'ĭ');
            }
            if (escapeStart == -1) {
               break;
            }
            index = EventSinkBase6.FindIndexOf<System.String, System.String>(result, "\u001B(B", escapeStart, 249, '\u0081');
            if (index == -1) {
               index = EventSinkBase6.FindIndexOf<System.String, System.String>(result, "\u001B(J", escapeStart, 238, '\u0096');
            }
            if (index == -1) {
               // A run with no closer ends the scan, and everything from the last copied point is
               // kept as it is.
               index = previousEnd;
               break;
            }
            index += 3;
            output = string.Concat(output, TextCodec.Substring(result, previousEnd, escapeStart));
            try {
               // The run is turned back into bytes one char per byte and decoded as Iso2022JpName.
               // If that fails, the run is dropped.
               output = string.Concat(output, DataCodec.DecodeWithEncodingName(DataCodec.EncodeAsciiOrLatin1(TextCodec.Substring(result, escapeStart, index)), Iso2022JpName));
            } catch (System.Exception) {
            }
         }
         if (index < result.Length) {
            output = string.Concat(output, TextCodec.TailOfString(result, index));
         }
         return output.Trim();
      }

      internal System.String GetStringFromBytes(byte[] data, int offset, int count) {
         // Decodes with Header when it is non-empty, otherwise with the DataCodec default.
         return ((Header != null) && (EncodeStream.GetStringLength<System.String>(Header, 840, 895) > 0)) ? DataCodec.DecodeWithEncoding(data, offset, count, Header) : DataCodec.DecodeDefaultRange(data, offset, count);
      }

      internal System.String GetStringFromBytesAll(byte[] data) {
         return ((Header != null) && (EncodeStream.GetStringLength<System.String>(Header, 897, 950) > 0)) ? DataCodec.DecodeWithEncodingName(data, Header) : DataCodec.DecodeDefault(data);
      }

      internal byte[] GetBytes(System.String text) {
         // Encodes with Footer when it is non-empty, otherwise with the DataCodec default.
         return ((Footer != null) && (EncodeStream.GetStringLength<System.String>(Footer, 117, 66) > 0)) ? DataCodec.EncodeWithName(text, Footer) : DataCodec.EncodeDefault(text);
      }

      /// <summary>
      /// Sets Header from the charset parameter of a content type, taking the text after the '=' up
      /// to the next ';' or the end. If no "charset" or '=' is found, Header is left unchanged.
      /// </summary>
      internal void ParseCharset(System.String contentType) {
         int index = ConnectionHandlerBase2.FindTextIndex<System.String, System.String>(TransferEventsBase.EncodeValue<System.String>(contentType, 'A', 90), "charset", 771, 875);
         if (index == -1) {
            return;
         }
         index = SearchHelper.FindIndex<System.String>(contentType, '=', index, 61, 101);
         if (index == -1) {
            return;
         }
         int start = index + 1;
         index = SearchHelper.FindIndex<System.String>(contentType, ';', start, 26, 66);
         Header = (index == -1) ? TextCodec.TailOfString(contentType, start) : TextCodec.Substring(contentType, start, index);
         Header = EnumParser.I<System.String>(Header, 446, 436);
         // One leading and one trailing quote are removed, so a quoted value ends up as the bare
         // name.
         if (TextHelper2.Matches<System.String, System.String>(Header, "\"", 985, 993)) {
            Header = TextCodec.TailOfString(Header, 1);
         }
         if (Header.EndsWith("\"")) {
            Header = TextCodec.Substring(Header, 0, Header.Length - 1);
         }
      }

      /// <summary>
      /// Returns a new buffer in which a "." at offset 0 and every "\n." become doubled dots. For
      /// example, ".a\n.b" becomes "..a\n..b": the first dot moves position to 1, "\n." is found at
      /// 2, "a" is copied, and the tail "b" is copied from 4.
      /// </summary>
      internal static ByteBuffer6 DoubleDots(ByteBuffer6 data) {
         int position = 0;
         int found;
         byte[] dot = DataCodec.EncodeAsciiOrLatin1(".");
         byte[] lineDot = DataCodec.EncodeAsciiOrLatin1("\n.");
         ByteBuffer6 result = new ByteBuffer6();
         if (data.IndexOfAll(dot) == 0) {
            result.Append(dot).Append(dot);
            position = 1;
         }
         while ((found = data.IndexOfFrom(lineDot, position)) >= 0) {
            result.Append(data.CopyRange(position, found)).Append(lineDot).Append(dot);
            position = found + 2;
         }
         return result.Append(data.CopyRange(position, data.GetLength()));
      }
   }
}
