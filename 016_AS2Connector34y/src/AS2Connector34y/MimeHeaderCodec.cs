/*
 * Encodes text into MIME encoded words (=?charset?B?...?=) for headers and decodes them back,
 * including runs of ISO-2022-JP escape sequences, and doubles dots at line starts. Each instance
 * keeps a mode together with a base charset in charsetInfo.Label and an encoding charset in the
 * inherited Description; ApplyMode and SetCharsetParts write these, while the getters,
 * EncodeWords, JoinHexBytes and EncodeBytes read them. EncodeMimeHeader groups words into runs by
 * charset and hands each run to the string ISO_2022_Fill, which appends bytes through the byte
 * ISO_2022_Fill so that long lines fold at whitespace. Decoding is static and uses no instance
 * state.
 */
namespace AS2Connector34y
{
    #region Using Directives
    using System;
    using System.Text;
    #endregion

    // Used to encode and decode MIME header words and ISO-2022-JP text.
    internal sealed class MimeHeaderCodec : CertificateCodec
    {
        #region Private Objects
        /// <summary>
        /// Holds the empty and US-ASCII names, added once by the static constructor; each instance
        /// keeps its own list in m_extendedCharacterMaps.
        /// </summary>
        private static SegmentArrayList defaultCharsets;
        /// <summary>
        /// Tag holds the mode set by ApplyMode and Label the base charset; the encoding charset
        /// lives in Description.
        /// </summary>
        private CertificateSetEncoder.TagInfo charsetInfo;
        #endregion

        static MimeHeaderCodec()
        {
            defaultCharsets = new SegmentArrayList();
            defaultCharsets.AddItem("");
            defaultCharsets.AddItem("US-ASCII");
        }

        private SegmentArrayList m_extendedCharacterMaps = new SegmentArrayList();

        #region " Constructor "
        /// <summary>
        /// With initialize false no mode is applied, so charsetInfo keeps its default values,
        /// Description is not set here and the charset list stays empty. Otherwise mode 1 is chosen
        /// only when the default encoding reports code page 932.
        /// </summary>
        public MimeHeaderCodec(bool initialize)
        {
            if (initialize)
            {
                // Initialize with Japanese if a Japanese locale
                if (GetDefaultEncoding().CodePage == 932)
                    this.ApplyMode(1);
                else
                    this.ApplyMode(0);
            }
        }

        public MimeHeaderCodec() : this(true)
        {
        }
        #endregion

        // ApplyMode: 0 | 1
        internal void ApplyMode(int mode)
        {
            // Validate Type
            int validMode = (mode < 0 || mode >= 2) ? 0 : mode;

            this.charsetInfo.Tag = validMode;

            // Initialize the known defaults
            this.m_extendedCharacterMaps = new SegmentArrayList();
            // The list was just replaced, so entries from an earlier mode never carry over. Mode 0
            // clears both charset parts; mode 1 leaves an empty base and sets ISO-2022-JP as the
            // encoding.
            switch (this.charsetInfo.Tag)
            {
                // Default MIME Value (Latin Based)
                case 0:
                    this.charsetInfo.Label = null;
                    this.Description = null;
                    this.m_extendedCharacterMaps.AddItem("");
                    this.m_extendedCharacterMaps.AddItem("US-ASCII");
                    break;
                // Default Japanese
                case 1:
                    this.Description = "ISO-2022-JP";
                    this.charsetInfo.Label = "";
                    this.m_extendedCharacterMaps.AddItem("");
                    this.m_extendedCharacterMaps.AddItem("US-ASCII");
                    this.m_extendedCharacterMaps.AddItem("ISO-2022-JP");
                    break;
            }
        }

        // GetMode: Gets the current mode (Default = 0)
        internal int GetMode()
        {
            return (charsetInfo.Tag);
        }

        #region Text Encoding/Decoding

        // GetCharset: Gets the charset in the form base/encoding
        internal string GetCharset()
        {
            // The encoding is appended after a slash only when it is non-empty and differs from
            // the base, and without the slash when the base is empty. Examples: base "a" and
            // encoding "b" give "a/b"; "" and "ISO-2022-JP" give "ISO-2022-JP"; "x" and "x" give
            // "x".
            string returnVal = charsetInfo.Label == null ? "" : charsetInfo.Label;

            if (!(this.Description == null || this.Description.Length <= 0 || returnVal == this.Description))
            {
                if (returnVal.Length > 0)
                    returnVal = (returnVal + "/");
                returnVal = (returnVal + this.Description);
            }

            return (returnVal);
        }

        // SetCharsetParts: Splits the given charset at '/' into its base and encoding parts
        internal void SetCharsetParts(string charset)
        {
            if (charset == null)
                charset = "";
            // Without a slash both parts get the whole string, so "UTF-8" sets base and encoding
            // to "UTF-8" and GetCharset returns it once; "a/b" gives base "a" and encoding "b".
            int contentEnd = charset.IndexOf("/");
            charsetInfo.Label = (contentEnd == -1) ? charset : SliceString(charset, 0, contentEnd);
            this.Description = (contentEnd == -1) ? charset : SkipChars(charset, contentEnd + 1);
        }

        // GetCharsetBase: Gets the base charset
        internal string GetCharsetBase()
        {
            string returnVal = charsetInfo.Label == null ? "" : charsetInfo.Label;
            return returnVal;
        }

        // GetEncodingName: Gets the encoding charset
        internal string GetEncodingName()
        {
            string returnVal = this.Description == null ? "" : this.Description;
            return returnVal;
        }

        #endregion

        #region MIME Header Methods

        #region MIME Header Encoding [EncodeMimeHeader]

        // Base64isoByte: Gets the charset needed for the given character
        private static string Base64isoByte(char c)
        {
            string rtn;
            // The mask 65408 keeps every bit above the low seven, so any char code of 128 or more
            // yields "UTF-8" and plain ASCII yields the empty name; 'A' (65) gives "", 'é' (233)
            // gives "UTF-8".
            rtn = ((c & 65408) != 0) ? "UTF-8" : "";
            return rtn;
        }

        // EncodeLine: Encodes the text with the charset chosen per character
        internal string EncodeLine(string src, int lineLength)
        {
            // An empty forced charset lets EncodeMimeHeader switch runs holding non-ASCII chars to
            // UTF-8 while ASCII runs stay unencoded.
            string rtnStr = EncodeMimeHeader("", src, lineLength, "");
            return rtnStr;
        }

        // EncodeWords: Encodes the text after the given prefix with the current encoding charset
        internal string EncodeWords(string prefix, string src, int lineLength)
        {
            // The encoding charset in Description is forced for every run that holds non-ASCII
            // text; with no encoding set this behaves like EncodeLine.
            string rtnStr = EncodeMimeHeader(prefix, src, lineLength, this.Description == null ? "" : this.Description);
            return rtnStr;
        }

        // ISO_2022_Fill: Appends the bytes given and folds the line when it grows too long.
        private static int ISO_2022_Fill(ByteBuffer r, byte[] v, int t, int L)
        {
            // t is the length of the current line before v and L the fold limit. If no space or
            // tab exists anywhere in the buffer, the line is left longer than L.
            r.Append(v);
            t += v.Length;

            // Multi-line Depends on line length
            if (t > L)
            {
                // Fold at the last space or tab
                int foldAt = Math.Max(r.FindLastInBuffer(ParserBase.SpaceBytes), r.FindLastInBuffer(ParserBase.TabBytes));
                // No space or tab to fold at
                if (foldAt < 0)
                {
                    return (t);
                }
                // Start at the end and traverse backward
                for (int i = foldAt - 1; i > 0; i--)
                {
                    // Walks back over the whitespace before the fold point. Reaching CR or LF
                    // first means that whitespace already begins a continuation line, and folding
                    // there would leave an empty line, so nothing is moved. Index 0 is never
                    // examined.
                    byte bm = r.ByteAt(i);
                    if (bm == 10 || bm == 13)
                    {
                        return (t);
                    }
                    if (!(bm == 9 || bm == 32))
                    {
                        break;
                    }
                }

                // The tail from the fold point, leading whitespace included, moves after a new
                // CRLF, so it becomes the continuation line and t becomes its length. Example:
                // with L 10, "aaaa bbbbbb" (11 bytes) folds at 4 into "aaaa", CRLF, " bbbbbb", and
                // t is 7.
                byte[] nl_buffer = r.SliceFrom(foldAt);
                r.RemoveFrom(foldAt).Append(ParserBase.CrLfBytes).Append(nl_buffer);
                t = nl_buffer.Length;
            }

            return (t);
        }

        // ISO_2022_Fill: Depending on the charset, stores the text to the given buffer.
        private static void ISO_2022_Fill(ByteBuffer r, string mode, string charSet, string txtencoding, int L)
        {
            // l is the first index after the last CRLF, so len measures only the current line;
            // with no CRLF the search gives -1, and -1 + 2 = 1 is why 1 maps to 0.
            int l = r.FindLastInBuffer(ParserBase.CrLfBytes) + 2;
            // No line break in the buffer yet
            if (l == 1)
            {
                l = 0;
            }

            int len = r.GetLength() - l;

            // If we are using US-ASCII then it may not need any encoding
            if (charSet == "" || charSet == "US-ASCII")
            {
                TextBuffer sb = new TextBuffer();
                // ASCII text is cut before each whitespace char, each piece starting with that
                // char, so the byte overload can only fold at word boundaries.
                for (int i = 0; i < mode.Length; i++)
                {
                    char cChar = mode[i];
                    if (cChar == ' ' || cChar == '\t' || cChar == '\r' || cChar == '\n')
                    {
                        len = ISO_2022_Fill(r, EncodeLatin(sb.ToText()), len, L);
                        sb = new TextBuffer(cChar.ToString());
                    }
                    else
                    {
                        sb.AppendChar(cChar);
                    }
                }
                ISO_2022_Fill(r, EncodeLatin(sb.ToText()), len, L);
            }
            else
            {
                ByteBuffer bufferStream = new ByteBuffer();
                // One codec serves every chunk of this run; its payload is replaced for each
                // chunk.
                MultiFormatCodec codec = new MultiFormatCodec(null, new object());
                codec.SetFormat(1);
                codec.SetBase64LineBreak(false);

                int i2 = 0;

                // Do not encode a leading space or tab
                if (txtencoding == "")
                {
                    // txtencoding holds the charset of the previous run here. After a plain run a
                    // leading space or tab is written raw; after an encoded run each encoded word
                    // is instead preceded by a space, which keeps adjacent encoded words apart.
                    char cChar = mode[i2];
                    if (cChar == ' ' || cChar == '\t')
                    {
                        i2++;
                        len = ISO_2022_Fill(r, new byte[] { (byte)cChar }, len, L);
                    }
                }
                else
                {
                    bufferStream.AssignAll(ParserBase.SpaceBytes);
                }

                byte[] header = EncodeLatin(string.Concat("=?", charSet, "?B?"));
                byte[] footer = EncodeLatin("?=");
                int headerSize = header.Length + footer.Length;
                // L becomes a payload byte budget: header, footer and four more bytes are taken
                // out, then scaled by 3/4. Example: "UTF-8" gives a 10-byte header and 2-byte
                // footer, so L 76 becomes (76 - 4 - 12) * 3 / 4 = 45. This reduced L is also the
                // fold limit passed to the byte overload below.
                L = (L - 4 - headerSize) * 3 / 4;

                Exception tempStr;
                while (i2 < mode.Length)
                {
                    try
                    {
                        // When fewer than 16 bytes remain, the room is measured from the last
                        // space or tab instead, and if that is still too small almost a whole line
                        // is assumed.
                        int free = L - len;

                        // Ensure we have a minimal BufferSize of 16 bytes
                        if (free < 16)
                        {
                            int tr = Math.Max(r.FindLastInBuffer(ParserBase.SpaceBytes), r.FindLastInBuffer(ParserBase.TabBytes));
                            free = L - (r.GetLength() - tr);
                        }

                        if (free < 16)
                        {
                            free = L - 1;
                        }

                        // Index of where user text ends
                        int index = i2 + free * 3 / 4 / 2;
                        if (index > mode.Length)
                        {
                            index = mode.Length;
                        }
                        else
                        {
                            index -= 2;
                        }

                        // Build the record
                        codec.SetPayload(EncodeWithEncoding(SliceString(mode, i2, index), charSet));
                        codec.Decode();
                        byte[] c = codec.GetException();

                        bufferStream.AppendRange(header, 0, header.Length);
                        bufferStream.AppendRange(c, 0, c.Length);
                        bufferStream.AppendRange(footer, 0, footer.Length);

                        // Break the line when more text follows
                        if (index < mode.Length)
                        {
                            bufferStream.AppendRange(ParserBase.CrLfBytes, 0, ParserBase.CrLfBytes.Length);
                        }

                        len = ISO_2022_Fill(r, bufferStream.ToArray(), len, L);

                        i2 = index;
                        // Later chunks start with a space, so after the CRLF above they form a
                        // folded continuation line.
                        bufferStream.AssignAll(ParserBase.SpaceBytes);
                    }
                    catch (Exception tempStr2)
                    {
                        tempStr = tempStr2;
                        throw;
                    }
                }
            }
        }

        // EncodeMimeHeader: Encodes the text into MIME header words, grouping characters by charset.
        public static string EncodeMimeHeader(string prefix, string src, int lineLength, string txtencoding)
        {
            ByteBuffer _r = new ByteBuffer();
            _r.AppendString(prefix);

            string pending = "";
            string word = "";
            string wordCharset = "";
            string pendingCharset = "";
            string previousCharset = "";
            // Chars collect in word until a space, tab or quote; finished words move to pending,
            // which holds the current run of one charset. A run is flushed to the buffer when the
            // charset changes or a quote arrives. pendingCharset is the run's charset and
            // previousCharset the one before it, which the string ISO_2022_Fill uses to decide how
            // the run starts.
            for (int ii = 0; ii < src.Length; ii++)
            {
                char currentChar = src[ii];
                // Carriage returns and line feed conversion
                if (currentChar == '\r' || currentChar == '\n')
                {
                    currentChar = ' ';
                }

                // Ensure we don't chunk a space
                if (currentChar == ' ' || currentChar == '\t')
                {
                    // The whitespace char starts the next word, so each word carries its leading
                    // space, and wordCharset restarts as plain.
                    pending = pending + word;
                    word = currentChar.ToString();
                    wordCharset = "";
                }
                else if (currentChar == '"') // Catch a Quoted String
                {
                    // Unless the quote is escaped, write out what we have so far
                    if (!word.EndsWith("\\"))
                    {
                        // The quote itself is written through the plain path and every charset is
                        // reset, so text after it starts a fresh plain run; an escaped quote stays
                        // inside the word.
                        pending = pending + word;
                        if (pending.Length > 0)
                        {
                            ISO_2022_Fill(_r, pending, pendingCharset, previousCharset, lineLength);
                        }
                        pending = "";
                        ISO_2022_Fill(_r, "\"", "", pendingCharset, lineLength);

                        string txt_encoding_other = "";
                        previousCharset = txt_encoding_other;
                        pendingCharset = txt_encoding_other;
                        wordCharset = txt_encoding_other;
                        word = "";
                    }
                    else
                    {
                        word = word + currentChar;
                    }
                }
                else
                {
                    string xCSet = Base64isoByte(currentChar);

                    // A switch is considered only when a char needs another charset than the word
                    // so far. With a forced txtencoding the run switches to it once; with none,
                    // the first non-ASCII char switches the run to UTF-8. No branch switches back
                    // to plain, so later ASCII words join the encoded run until a quote resets it.
                    // Only pending is flushed; the current word moves into the new run.
                    if (xCSet != wordCharset)
                    {
                        if (xCSet == pendingCharset)
                        {
                            wordCharset = xCSet;
                        }
                        else if (pendingCharset != txtencoding && txtencoding.Length > 0)
                        {
                            if (pending.Length > 0)
                            {
                                ISO_2022_Fill(_r, pending, pendingCharset, previousCharset, lineLength);
                            }
                            pending = "";
                            previousCharset = pendingCharset;
                            pendingCharset = txtencoding;
                            wordCharset = txtencoding;
                        }
                        else if (xCSet != "" && txtencoding.Length == 0)
                        {
                            if (pending.Length > 0)
                            {
                                ISO_2022_Fill(_r, pending, pendingCharset, previousCharset, lineLength);
                            }
                            pending = "";
                            previousCharset = pendingCharset;
                            pendingCharset = xCSet;
                            wordCharset = xCSet;
                        }
                    }
                    word = word + currentChar;
                }
            }

            // Fill Rest of Buffer
            pending = pending + word;
            // Example for EncodeLine("ab é"): "ab" is flushed plain when é switches the run to
            // UTF-8, then " é" is filled with previous charset "", so the space is written raw and
            // é becomes one encoded word.
            ISO_2022_Fill(_r, pending, pendingCharset, previousCharset, lineLength);

            // The bytes go back to a string through DecodeLatin, matching the EncodeLatin bytes
            // written above.
            string strEncodedStr = DecodeLatin(_r.ToArray());
            return (strEncodedStr);
        }
        #endregion

        #region MIME Header Decoding Methods [DecodeMimeHeader]
        // DecodeHeader: MIME header words to Text
        internal string DecodeHeader(string source)
        {
            string capture = DecodeMimeHeader(source);
            return capture;
        }

        // DecodeMimeHeader: MIME header words to Text, then ISO-2022-JP sequences to Text
        public static string DecodeMimeHeader(string source)
        {
            string rtn = "";

            //---- Handle MIME encoded words
            int idx;
            int m;
            int n;
            int src_idx = 0;
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            while (true)
            {
                // Each pass handles one =?charset?encoding?text?= word; src_idx marks the end of
                // the previous word, or 0 at first, and the text from there to the next "=?" is
                // copied before the word is decoded.
                idx = source.IndexOf("=?", src_idx);
                if (idx == -1)
                {
                    break;
                }

                idx += 2;
                // Only checks that some "?=" follows; the word's real end is searched after its
                // second '?'.
                int idx_lm = source.IndexOf("?=", idx);
                if (idx_lm == -1)
                {
                    break;
                }

                string plainText = SliceString(source, src_idx, idx - 2);
                // Text before the first encoded word is kept as it is. A later gap that is only
                // whitespace is dropped; other text is kept.
                rtn = rtn + (rtn.Length > 0 && plainText.Trim().Length == 0 ? "" : plainText);

                m = source.IndexOf("?", idx);
                if (m == -1)
                {
                    break;
                }

                string char_set = SliceString(source, idx, m);
                m++;

                n = source.IndexOf("?", m);
                if (n == -1)
                {
                    break;
                }

                string encoding = SliceString(source, m, n);
                n++;

                src_idx = source.IndexOf("?=", n);
                if (src_idx == -1)
                {
                    // An unterminated word points src_idx back at its "=?", so the rest of the
                    // source is copied raw below.
                    src_idx = idx - 2;
                    break;
                }

                string c = SliceString(source, n, src_idx);

                try
                {
                    // Only "b" or "B" selects format 1; any other encoding letter is handled as
                    // format 2, with the '_' replacement.
                    int format = EqualsIgnoreCase(encoding, "b") ? 1 : 2;
                    if (format == 2)
                    {
                        // Q encoding uses '_' for spaces
                        c = c.Replace('_', ' ');
                    }
                    codec.SetKeyBytes(EncodeLatin(c));
                    codec.SetFormat(format);
                    codec.RunMode(1);
                    // If conversion throws, the empty catch discards the word entirely: neither
                    // its raw nor its decoded text is added, and parsing resumes after its "?=".
                    rtn = rtn + DecodeWithEncoding(codec.AttachCurrentThread(), char_set);
                }
                catch (Exception tempError_1071)
                {
                }

                src_idx += 2;
            }

            // Everything after the last handled word is copied as it is.
            rtn = rtn + SkipChars(source, src_idx);

            //---- Handle ISO-2022-JP sequences
            string temp_str = "";

            int text_end = 0;
            while (true)
            {
                // A run starts at ESC $ @ or ESC $ B and ends at ESC ( B or ESC ( J; the whole
                // run, both escapes included, is turned into Latin bytes and decoded as
                // ISO-2022-JP. ESC $ B is searched only when no ESC $ @ remains after text_end.
                int text_start = rtn.IndexOf("\u001B$@", text_end);
                if (text_start == -1)
                {
                    text_start = rtn.IndexOf("\u001B$B", text_end);
                }
                if (text_start == -1)
                {
                    break;
                }

                // Copy the plain text before this run
                temp_str = temp_str + SliceString(rtn, text_end, text_start);

                text_end = rtn.IndexOf("\u001B(B", text_start);
                if (text_end == -1)
                {
                    text_end = rtn.IndexOf("\u001B(J", text_start);
                }
                if (text_end == -1)
                {
                    // An unterminated run ends the loop with text_end at its start, so it is
                    // copied undecoded below.
                    text_end = text_start;
                    break;
                }

                // ASCII ESC ending codes
                text_end += 3;

                try
                {
                    // A run that fails to decode is dropped from the result.
                    temp_str = temp_str + DecodeWithEncoding(EncodeLatin(SliceString(rtn, text_start, text_end)), "ISO-2022-JP");
                }
                catch (Exception tempError_1216)
                {
                }
            }

            // The text after the last decoded run is appended as it is. The result is also
            // trimmed of outer whitespace.
            if (text_end >= 0 && text_end < rtn.Length)
            {
                temp_str = temp_str + SkipChars(rtn, text_end);
            }
            string encStr = temp_str.Trim();

            return (encStr);
        }

        // JoinHexBytes: Byte array value to string value
        internal string JoinHexBytes(byte[] b)
        {
            // Decoding uses the base charset, or BytesToString when the base is empty, while
            // EncodeBytes below uses the encoding charset, so the two are not inverses when base
            // and encoding differ.
            string rtn = charsetInfo.Label != null && charsetInfo.Label.Length > 0 ? DecodeWithEncoding(b, charsetInfo.Label) : BytesToString(b);
            return rtn;
        }

        // EncodeBytes: Text to Byte array value
        internal byte[] EncodeBytes(string b)
        {
            byte[] rtn = this.Description != null && this.Description.Length > 0 ? EncodeWithEncoding(b, this.Description) : EncodeDefault(b);
            return rtn;
        }
        #endregion		// MIME Header Decoding Methods

        #region Dot Stuffing Methods
        // DotStuff: Doubles the dots that start a line
        internal static ByteBuffer DotStuff(ByteBuffer inBuf)
        {
            // A leading dot becomes two, and each LF followed by a dot gains a second dot.
            // Example: "a\n.b" finds "\n." at 1, copies "a", writes "\n..", resumes at 3 and ends
            // as "a\n..b"; ".x" becomes "..x".
            int start = 0;
            int len;
            byte[] dot = EncodeLatin(".");
            byte[] lfDot = EncodeLatin("\n.");
            ByteBuffer _r = new ByteBuffer();

            if (inBuf.FindInBuffer(dot) == 0)
            {
                _r.Append(dot).Append(dot);
                start = 1;
            }

            while ((len = inBuf.FindFrom(lfDot, start)) >= 0)
            {
                _r.Append(inBuf.Slice(start, len)).Append(lfDot).Append(dot);
                start = len + 2;
            }

            // The bytes after the last match are appended unchanged.
            ByteBuffer rtnBufer = _r.Append(inBuf.Slice(start, inBuf.GetLength()));
            return rtnBufer;
        }
        #endregion		// Dot Stuffing Methods

        #endregion		// MIME Header Methods
    }
}
