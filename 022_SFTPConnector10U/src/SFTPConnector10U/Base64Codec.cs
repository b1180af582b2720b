/*
 * Encodes and decodes data between byte sources and sinks in many text formats: uuencode, base64
 * and base64url, quoted-printable, URL escaping, ISO-2022-JP, yEnc, hex, HTML entities, UTF-8,
 * UTF-7 and base32. It also computes MD5, SHA1 and HMAC digests. Callers set byte arrays, file
 * paths or streams plus the numeric format, then call Run with mode 1 to decode or 2 to encode.
 * Process marks the instance busy, picks input and output from those settings, dispatches on
 * format, copies any in-memory result back into decodedData or encodedData, and closes only the
 * streams it opened itself. The per-format routines share the input and output fields, the uu and
 * quoted-printable line buffers and cursors, and the settings held in the session object, and they
 * call ReportProgress as input is consumed.
 */
namespace SFTPConnector10U
{
    using System;
    using System.IO;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Holds one conversion's settings and per-run stream state; a second Run while one is in
    /// progress fails with code 9, so an instance performs one conversion at a time.
    /// </summary>
    sealed internal class Base64Codec : ChannelSession
    {
        /// <summary>
        /// Encoding alphabets: base64Chars holds the 64 base64 symbols, and base32Chars holds two
        /// 32-symbol alphabets back to back, the standard one at 0-31 and the extended hex one at
        /// 32-63, so encoders choose one by adding an offset of 0 or 32.
        /// </summary>
        private static char[] base64Chars = new char[64];
        private static char[] base32Chars = new char[64];
        /// <summary>
        /// Reverse table from an ASCII code to its 6-bit base64 value, with 99 marking '=';
        /// Base64Decode only indexes it after checking that the byte is below its length.
        /// </summary>
        private static sbyte[] base64Lookup = new sbyte[128];
        /// <summary>
        /// Reverse base32 table: entries 0-127 decode the standard alphabet and entries 128-255
        /// decode the extended hex alphabet, so DecodeBase32 adds 128 to each char code when the
        /// extended hex option is on.
        /// </summary>
        private static sbyte[] base32Lookup = new sbyte[256];
        /// <summary>
        /// Cached table lengths used as bounds checks; the base32 check uses half the length
        /// because each half covers the 128 ASCII codes.
        /// </summary>
        private static int base64LookupLength = base64Lookup.Length;
        private static int base32LookupLength = base32Lookup.Length;
        /// <summary>
        /// Hex digit sets; uppercaseHex picks between them for URL escapes and hex output, while
        /// quoted-printable escapes always use the uppercase set.
        /// </summary>
        private static char[] lowerHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
        private static char[] upperHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Key bytes for format 10; SetHmacKey fills it from UTF-8 text, or from hex when the text
        /// starts with 0x.
        /// </summary>
        private byte[] hmacKey;
        /// <summary>
        /// Algorithm text such as SHA1, MD5, RIPEMD160 or SHA-256, optionally followed by a dash
        /// and a bit length that truncates the MAC; ComputeHmac parses it.
        /// </summary>
        private string hmacAlgorithm;
        /// <summary>
        /// Streams for the current run; Process assigns them before dispatching and CloseStreams
        /// sets them back to null, so they only hold values while Run executes.
        /// </summary>
        internal ChainedStream input;
        internal ChainedStream output;
        /// <summary>
        /// Multiplier for the next progress threshold; Process resets it to 1 each run and
        /// ReportProgress advances it past each threshold it reports.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// When false, OpenOutputFile refuses to replace an existing file; the value is also passed
        /// to SplitFileWriter.
        /// </summary>
        private bool overwrite;
        /// <summary>
        /// Selects the codec: 0 uuencode, 1 base64, 2 quoted-printable, 3 URL, 4 ISO-2022-JP, 5
        /// yEnc, 6 MD5, 7 SHA1, 8 hex, 9 HTML, 10 HMAC, 11 UTF-8, 12 UTF-7, 13 base32, 14
        /// base64url; 6, 7 and 10 exist only for encoding.
        /// </summary>
        protected internal int format;
        /// <summary>
        /// Name for the uuencode begin line and the yEnc name field; decoding fills it from the
        /// begin line or the =ybegin header, and PopThread may use a preset value as a prefix for
        /// the decoded name.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Mode text written into the uuencode begin line, 755 by default; PopThread replaces it
        /// with the mode read from an encoded begin line.
        /// </summary>
        private string fileMode;
        /// <summary>
        /// In-memory source and result buffers: decoding reads encodedData and fills decodedData,
        /// and encoding does the reverse, whenever no file or caller stream takes their place.
        /// </summary>
        private byte[] encodedData;
        private byte[] decodedData;
        /// <summary>
        /// Paths used in place of the byte arrays: encodedFile is used when non-empty, and
        /// decodedFile is used as encoding input only when the file exists.
        /// </summary>
        private string encodedFile;
        private string decodedFile;
        /// <summary>
        /// Caller-supplied input stream; when set, Process reads from it instead of files or arrays
        /// and does not close it.
        /// </summary>
        private ChainedStream inputStream;
        /// <summary>
        /// True when Process created the output itself, which tells CloseStreams to flush and close
        /// it.
        /// </summary>
        private bool ownsOutput;
        /// <summary>
        /// Index of the line buffer that outputLine currently points at; FlushQpLine flips it
        /// between 0 and 1.
        /// </summary>
        internal int bufferIndex;
        /// <summary>
        /// Cursors into inputLine and outputLine, shared by the uuencode and quoted-printable
        /// routines.
        /// </summary>
        internal int readPos;
        internal int writePos;
        /// <summary>
        /// Two line buffers used alternately by quoted-printable encoding, so bytes past the wrap
        /// point can move into the other buffer while the current line is written.
        /// </summary>
        internal byte[][] lineBuffers;
        /// <summary>
        /// A 63-byte window over uuencoded input that ReadUuLine, PopThread and DecodeUu slide and
        /// refill; EncodeUu uses it for raw 45-byte chunks.
        /// </summary>
        internal byte[] inputLine;
        internal byte[] outputLine;
        /// <summary>
        /// CRC mode for yEnc: 0 does no whole-file CRC work, 1 checks the total crc32 only when the
        /// trailer has one, and any other value requires it; the constructor sets 2.
        /// </summary>
        private int crcMode;
        /// <summary>
        /// File index reported by the split reader or writer after a run.
        /// </summary>
        private int fileIndex;
        /// <summary>
        /// Switches UTF-7 between '+' and '&amp;' as the shift character; in the '&amp;' form, ','
        /// stands for '/' inside shifted runs and all printable ASCII stays literal.
        /// </summary>
        private bool useModifiedUtf7;
        /// <summary>
        /// When true, Base64Decode rejects any byte outside the alphabet other than CR, LF, space
        /// and tab; when false, such bytes are skipped.
        /// </summary>
        private bool requireBase64Chars;
        /// <summary>
        /// Receives progress percentages through FireProgress; it is set only when the
        /// constructor's listener implements IRetryPolicy.
        /// </summary>
        private IRetryPolicy progressListener;
        /// <summary>
        /// Whether standard base64 output gets a CRLF each time a line reaches the base64 line
        /// length.
        /// </summary>
        private bool base64LineBreak;
        /// <summary>
        /// Indexed by byte value minus 32 for bytes 32 to 127; true means EncodeUrl writes the byte
        /// unchanged, false means it writes a %XX escape. SetUrlEncodeChar edits single entries.
        /// </summary>
        internal bool[] urlSafeChars;
        /// <summary>
        /// Chooses uppercase digits for hex output, URL escapes and the crc text in yEnc trailers.
        /// </summary>
        private bool uppercaseHex;
        /// <summary>
        /// Settings object whose members carry several options. Position is the progress step in
        /// percent, Offset the input size at the start, and IsFinal the progress switch. Handler is
        /// the caller's output stream and IsEnabled records that Process opened the input. Retries
        /// is the base64 line length, TotalBytes the split size limit, Flags the yEnc line length
        /// and IsLocked the extended hex base32 switch.
        /// </summary>
        private RandomSource.UploadSession session;

        /// <summary>
        /// Sets defaults, keeps the listener only if it implements IRetryPolicy, allocates the uu
        /// and quoted-printable buffers and refills the static lookup tables.
        /// </summary>
        public Base64Codec(object listener, object owner)
            : base(owner)
        {
            session = new RandomSource.UploadSession();
            hmacKey = SftpConnectionBase.EmptyBytes;
            hmacAlgorithm = "SHA1";
            base.Indent = 0;
            input = null;
            output = null;
            // Progress defaults: a report every 1 percent, no input size known yet, and progress
            // handling switched on.
            session.Position = 1;
            progressStep = 1;
            session.Offset = 0;
            session.IsFinal = true;
            overwrite = false;
            format = 0;
            fileName = "";
            fileMode = "755";
            encodedData = SftpConnectionBase.EmptyBytes;
            decodedData = SftpConnectionBase.EmptyBytes;
            encodedFile = "";
            decodedFile = "";
            inputStream = null;
            session.Handler = null;
            session.IsEnabled = false;
            ownsOutput = false;
            base.IsDirty = false;
            // Default base64 line length of 76 characters, so a CRLF follows every 19
            // four-character groups.
            session.Retries = 76;
            session.TotalBytes = 0L;
            bufferIndex = 0;
            readPos = -1;
            writePos = -1;
            lineBuffers = null;
            inputLine = null;
            outputLine = null;
            Deadline = 0L;
            // Default yEnc line length in encoded bytes, before the CRLF.
            session.Flags = 128;
            crcMode = 2;
            fileIndex = 0;
            useModifiedUtf7 = false;
            session.IsLocked = false;
            requireBase64Chars = true;
            progressListener = null;
            base64LineBreak = true;
            urlSafeChars = new bool[] { false, false, false, false, false, false, false, false, false, false, true, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false };
            uppercaseHex = false;
            if (listener is IRetryPolicy)
            {
                progressListener = (IRetryPolicy)listener;
            }
            // Each 100-byte buffer has room for a quoted-printable line of up to 79 bytes plus the
            // soft-break '=' and CRLF.
            lineBuffers = new byte[2][];
            lineBuffers[0] = new byte[100];
            lineBuffers[1] = new byte[100];
            // 63 bytes fit one full uuencoded line: a length char, 60 data chars and CRLF.
            inputLine = new byte[63];
            // outputLine starts on buffer 0 to match bufferIndex.
            outputLine = lineBuffers[bufferIndex];
            InitializeTables();
        }

        /// <summary>
        /// For each known setting name, V() on the entry selects reading, which returns the current
        /// value joined into a string. Otherwise the value is taken from the entry through the
        /// typed accessor that fits it. Names not listed here go to the base class, and a
        /// successful set returns an empty string.
        /// </summary>
        protected internal override string ApplyConfig(ConfigEntry setting)
        {
            if (setting.u("MaxFileSize"))
            {
                if (setting.V())
                {
                    // MaxFileSize reads back through GetLabel, which returns session.TotalBytes.
                    return RandomSource.JoinValues<object, object>("", GetLabel(), '˩', 688);
                }
                SetMaxFileSize(setting.M());
            }
            else if (setting.u("HMACKey"))
            {
                if (setting.V())
                {
                    // HMACKey reads back through GetSynchronizeEvents as the UTF-8 text of the key
                    // bytes.
                    return GetSynchronizeEvents();
                }
                SetHmacKey(setting.D());
            }
            else if (setting.u("HMACAlgorithm"))
            {
                if (setting.V())
                {
                    return GetHmacAlgorithm();
                }
                SetHmacAlgorithm(setting.D());
            }
            else if (setting.u("Base64LineLength"))
            {
                if (setting.V())
                {
                    return RandomSource.JoinValues<object, object>("", GetBase64LineLength(), 'Ͼ', 935);
                }
                SetBase64LineLength(setting.t());
            }
            else if (setting.u("Base64LineBreak"))
            {
                if (setting.V())
                {
                    return RandomSource.JoinValues<object, object>("", GetBase64LineBreak(), 'Ɩ', 463);
                }
                // The Base64LineBreak setting is stored by SetUseMasterThread, which sets
                // base64LineBreak.
                SetUseMasterThread(setting.n());
            }
            else if (setting.u("UseModifiedUTF7"))
            {
                if (setting.V())
                {
                    return RandomSource.JoinValues<object, object>("", GetUseModifiedUtf7(), 'ǌ', 405);
                }
                SetUseModifiedUtf7(setting.n());
            }
            else if (setting.u("UseExtendedHexBase32"))
            {
                if (setting.V())
                {
                    // UseExtendedHexBase32 reads back through GetThreadCulture, which returns
                    // session.IsLocked.
                    return RandomSource.JoinValues<object, object>("", GetThreadCulture(), '\u036E', 823);
                }
                SetUseExtendedHexBase32(setting.n());
            }
            else if (setting.u("RequireBase64Chars"))
            {
                if (setting.V())
                {
                    // RequireBase64Chars reads back through GetUseMasterThread, which returns
                    // requireBase64Chars.
                    return RandomSource.JoinValues<object, object>("", GetUseMasterThread(), '˻', 674);
                }
                SetRequireBase64Chars(setting.n());
            }
            else if (setting.u("HandleProgress"))
            {
                if (setting.V())
                {
                    return RandomSource.JoinValues<object, object>("", session.IsFinal, 'È', 145);
                }
                // HandleProgress maps to session.IsFinal, which ReportProgress checks before
                // computing any percentage.
                session.IsFinal = setting.n();
            }
            else
            {
                return base.ApplyConfig(setting);
            }
            return "";
        }

        // Decodes the encoded data or file.
        public new void GetTimeout()
        {
            // Mode 1 in Process reads encodedFile, encodedData or the caller's stream, and writes
            // to the caller's stream, decodedFile, the uu begin-line name or decodedData, in that
            // order of preference.
            Run(1);
        }

        // Encodes the decoded data or file.
        public void Encode()
        {
            // Mode 2 in Process reads decodedFile, decodedData or the caller's stream, and writes
            // to the caller's stream, encodedFile or encodedData.
            Run(2);
        }

        public void SetHandleProgress(bool value)
        {
            session.IsFinal = value;
        }

        /// <summary>
        /// Null becomes an empty array, so the range overload always gets a valid length.
        /// </summary>
        public void SetDecodedData(byte[] value)
        {
            value = PemCodec.NullToEmptyBytes(value);
            SetDecodedData(value, 0, value.Length);
        }

        public void SetDecodedData(byte[] value, int offset, int length)
        {
            // Stores the range through PemCodec.Slice; Process later wraps it in a ByteArrayStream
            // as encoding input.
            decodedData = PemCodec.Slice(value, offset, length);
        }

        public new byte[] GetRecordFile()
        {
            return decodedData;
        }

        public void SetEncodedData(byte[] value)
        {
            value = PemCodec.NullToEmptyBytes(value);
            SetEncodedData(value, 0, value.Length);
        }

        public void SetEncodedData(byte[] value, int offset, int length)
        {
            // Stores the range as decoding input for the next Run when no encoded file or input
            // stream is set.
            encodedData = PemCodec.Slice(value, offset, length);
        }

        public byte[] GetEncodedData()
        {
            return encodedData;
        }

        public void SetFormat(int value)
        {
            // Takes effect on the next Run; the codes are listed on the format field.
            format = value;
        }

        public int GetBase64LineLength()
        {
            // The base64 line length lives in session.Retries; Base64Encode writes a break when
            // its running count equals this value.
            return session.Retries;
        }

        public void SetBase64LineLength(int value)
        {
            session.Retries = value;
        }

        public new long GetLabel()
        {
            // Returns session.TotalBytes, the split size limit passed to SplitFileWriter for
            // encoded file output.
            return session.TotalBytes;
        }

        public void SetMaxFileSize(long value)
        {
            // Stores the split limit in session.TotalBytes.
            session.TotalBytes = value;
        }

        public new string GetSynchronizeEvents()
        {
            // Returns the stored key bytes as UTF-8 text; a key set from 0x hex text comes back as
            // its decoded bytes, not as the hex.
            return PemCodec.BytesToUtf8Text(hmacKey);
        }

        public void SetHmacKey(string value)
        {
            // Null or empty text clears the key to an empty array; other text is stored as UTF-8
            // bytes and then hex-decoded when it starts with 0x or 0X.
            if (value == null || HttpFileReceiver.GetStringLength<string>(value, 492, 'ƹ') == 0)
            {
                hmacKey = SftpConnectionBase.EmptyBytes;
            }
            else
            {
                hmacKey = PemCodec.EncodeUtf8(value);
                // A "0x" prefix marks a hex-encoded key.
                if (hmacKey.Length > 2 && hmacKey[0] == 48 && (hmacKey[1] == 120 || hmacKey[1] == 88))
                {
                    // 48 is '0', and 120 or 88 is 'x' or 'X'; for "0x0A1B" the four chars after
                    // the prefix decode to the bytes 0x0A and 0x1B. The Length > 2 test keeps "0x"
                    // alone as two literal bytes.
                    hmacKey = FromHex(hmacKey, 2, hmacKey.Length - 2);
                }
            }
        }

        public string GetHmacAlgorithm()
        {
            return hmacAlgorithm;
        }

        public void SetHmacAlgorithm(string value)
        {
            hmacAlgorithm = value;
        }

        public bool GetUseModifiedUtf7()
        {
            return useModifiedUtf7;
        }

        public void SetUseModifiedUtf7(bool value)
        {
            useModifiedUtf7 = value;
        }

        public new bool GetThreadCulture()
        {
            // Returns session.IsLocked, the extended hex base32 switch.
            return session.IsLocked;
        }

        public void SetUseExtendedHexBase32(bool value)
        {
            session.IsLocked = value;
        }

        public new bool GetUseMasterThread()
        {
            // Returns requireBase64Chars.
            return requireBase64Chars;
        }

        public void SetRequireBase64Chars(bool value)
        {
            requireBase64Chars = value;
        }

        // Moves the unread part of the line to the front and refills the rest.
        private string ReadUuLine(int offset, int length)
        {
            // The result is the kept bytes plus whatever the refill read, decoded as ASCII or
            // Latin-1. A -1 read counts as zero, so at end of input the text holds only the kept
            // bytes; PopThread detects the end of input by that unchanged length.
            NetworkHelpers.CopyArray(inputLine, offset, inputLine, 0, length);
            int read = input.ReadBlock(inputLine, length, 63 - length);
            if (read == -1)
            {
                read = 0;
            }
            return PemCodec.DecodeAsciiOrLatin1(inputLine, 0, read + length);
        }

        // Reads the uuencode "begin" line and returns the file name.
        internal new string PopThread()
        {
            // A state machine over the sliding inputLine window: state 1 searches for "begin ",
            // state 2 takes the mode up to the next space, and state 3 takes the name up to the
            // newline. Each step slides consumed text off the front, so the window ends up holding
            // the first encoded line for DecodeUu.
            TextBuffer pending = null;
            int pos;
            int length;
            int state = 1;
            string line = ReadUuLine(0, 0);
            while (true)
            {
                switch (state)
                {
                    case 1:
                        // When "begin " is not in the window, the last 5 bytes are kept so that a
                        // keyword split across refills is still found. A refill that returns only
                        // those 5 bytes means input ended without a begin line.
                        if ((pos = TextSearchHelper.FindTextIndex<string, string>(line, "begin ", 510, 404)) != -1)
                        {
                            state = 2;
                            length = HttpFileReceiver.GetStringLength<string>(line, 9, '\\') - (pos + 6);
                            // Drops everything through "begin " and refills, so the mode starts at
                            // index 0 of the new text.
                            line = ReadUuLine(pos + 6, length);
                        }
                        else
                        {
                            line = ReadUuLine(HttpFileReceiver.GetStringLength<string>(line, 923, 'ώ') - 5, 5);
                            if (HttpFileReceiver.GetStringLength<string>(line, 109, '8') == 5)
                            {
                                throw new SftpException2(1, "Protocol error.");
                            }
                        }
                        break;
                    case 2:
                        if ((pos = TextSearchHelper.FindTextIndex<string, string>(line, " ", 436, 478)) != -1)
                        {
                            // For "begin 644 a.txt" the mode becomes "644" and the window slides
                            // past the space.
                            fileMode = PemCodec.Substring(line, 0, pos);
                            state = 3;
                            length = HttpFileReceiver.GetStringLength<string>(line, 216, '\u008D') - (pos + 1);
                            pending = new TextBuffer();
                            line = ReadUuLine(pos + 1, length);
                        }
                        else
                        {
                            // With no space in the window, control returns to state 1, which
                            // searches the same text for another begin keyword.
                            state = 1;
                        }
                        break;
                    case 3:
                        if ((pos = TextSearchHelper.FindTextIndex<string, string>(line, "\n", 661, 767)) != -1)
                        {
                            length = HttpFileReceiver.GetStringLength<string>(line, 314, 'ů') - (pos + 1);
                            // Slides the window past the newline so inputLine starts at the first
                            // encoded line; the returned text is discarded, and line still holds
                            // the old text from which the name is cut.
                            ReadUuLine(pos + 1, length);
                            // When CR comes right before the newline, pos moves back so the name
                            // excludes it; "a.txt\r\n" gives "a.txt".
                            if (TextSearchHelper.FindTextIndex<string, string>(line, "\r\n", 363, 257) + 1 == pos)
                            {
                                pos--;
                            }
                            line = StringJoiner.JoinStrings<string, string>(pending.ToText(), PemCodec.Substring(line, 0, pos), 393, 'ǻ');
                            // When EvaluateState holds for the preset fileName and Backslash, the
                            // preset value is used as a prefix: the decoded name must stay inside
                            // it and is appended to it. Otherwise the name alone must stay inside
                            // the current directory.
                            if (TcpConnection.EvaluateState<string, string>(fileName, SftpConnectionBase.Backslash, 881, 838))
                            {
                                if (!StaysInFolder(fileName, line))
                                {
                                    throw new SftpException2(1, "Protocol error. Invalid file name in begin line.");
                                }
                                fileName = StringJoiner.JoinStrings<string, string>(fileName, line, 506, 'ƈ');
                            }
                            else
                            {
                                if (!StaysInFolder("", line))
                                {
                                    throw new SftpException2(1, "Protocol error. Invalid file name in begin line.");
                                }
                                fileName = line;
                            }
                            return fileName;
                        }
                        // With no newline yet, all but the last byte go to pending and that byte
                        // is kept for the next window, so a name longer than one window is
                        // assembled. A refill that returns only the kept byte means input ended
                        // before the line did.
                        int size = HttpFileReceiver.GetStringLength<string>(line, 274, 'Ň');
                        pending.Append(PemCodec.Substring(line, 0, size - 1));
                        line = ReadUuLine(size - 1, 1);
                        if (line.Length == 1)
                        {
                            throw new SftpException2(1, "Protocol error.");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves folder, or the current directory when folder is empty, to a full path ending in
        /// a separator. It combines name with that root and accepts the result only if it still
        /// begins with the root, compared ignoring case. A name such as "../x" resolves outside and
        /// fails, as does a rooted name elsewhere, because Path.Combine returns a rooted second
        /// argument unchanged. Any path exception also yields false.
        /// </summary>
        private static bool StaysInFolder(string folder, string name)
        {
            try
            {
                string root = Path.GetFullPath(folder.Length > 0 ? folder : Directory.GetCurrentDirectory());
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(Path.Combine(root, name));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a file output for decoding. An existing file is refused unless overwrite is set,
        /// and CreateDirectories runs only for a path that does not exist yet. An IOException while
        /// opening becomes code 4 when the file exists and code 3 when it does not.
        /// </summary>
        private void OpenOutputFile(string path)
        {
            RemoteFile file = new RemoteFile(path);
            if (!overwrite && file.Exists())
            {
                throw new SftpException2(8, StringJoiner2.K<string, string, string>("File \"", path, "\" exists and Overwrite is set to false.", 905, 925));
            }
            if (!file.Exists())
            {
                file.CreateDirectories();
            }
            try
            {
                output = new DelegatingStream(new Credentials(path));
            }
            catch (IOException)
            {
                if (file.Exists())
                {
                    throw new SftpException2(4, StringJoiner2.K<string, string, string>("Cannot open file \"", path, "\".", 99, 119));
                }
                throw new SftpException2(3, "Cannot create file \"" + path + "\".");
            }
        }

        private void OpenSplitOutput(string path)
        {
            // Encoded file output goes through SplitFileWriter with the session.TotalBytes limit
            // and the overwrite flag; Process reads its file index back after encoding.
            output = new SplitFileWriter(path, session.TotalBytes, overwrite);
        }

        private void CloseStreams()
        {
            // Closes only what Process opened: the input when session.IsEnabled marks it as
            // created here, and the output when ownsOutput is set, so a caller's streams stay
            // open. IOExceptions during flush or close are ignored, and both fields are cleared in
            // every case.
            try
            {
                if (session.IsEnabled && input != null)
                {
                    input.Flush();
                    input.Close();
                }
            }
            catch (IOException)
            {
            }
            try
            {
                if (ownsOutput && output != null)
                {
                    output.Flush();
                    output.Close();
                }
            }
            catch (IOException)
            {
            }
            input = null;
            output = null;
        }

        public void Run(int mode)
        {
            // Mode 1 decodes and mode 2 encodes.
            Process(mode);
        }

        private void Process(int mode)
        {
            // Indent doubles as the busy marker: it is checked and set under the lock so two
            // overlapping runs cannot both start, and the finally block resets it to 0.
            object syncRoot = SyncRoot;
            ArchiveSettings.EnterLock<object>(syncRoot, 68, 51);
            try
            {
                if (base.Indent != 0)
                {
                    throw new SftpException2(9, "Control is busy.");
                }
                base.Indent = mode;
            }
            finally
            {
                NamedAddress.Unlock<object>(syncRoot, 929, 974);
            }
            // With progress enabled, the listener gets a 0 percent event before any data moves.
            if (session.Position != 0)
            {
                FireProgress(0);
            }
            progressStep = 1;
            try
            {
                // A caller's stream in inputStream or session.Handler takes priority; both
                // ownership flags start false, so CloseStreams leaves those streams open.
                input = inputStream;
                output = session.Handler;
                ownsOutput = false;
                session.IsEnabled = false;
                switch (mode)
                {
                    case 1:
                        if (input == null)
                        {
                            if (HttpFileReceiver.GetStringLength<string>(encodedFile, 924, 'ω') > 0)
                            {
                                // A non-empty encodedFile is read through SplitFileReader, whose
                                // file index is copied to fileIndex after decoding.
                                input = new SplitFileReader(encodedFile);
                            }
                            else
                            {
                                input = new ByteArrayStream(encodedData);
                            }
                            // Marks the input as opened here, so CloseStreams closes it.
                            session.IsEnabled = true;
                        }
                        if (format == 0)
                        {
                            // uuencode decoding first consumes the begin line, which sets fileName
                            // and fileMode and leaves the first data line in inputLine.
                            fileName = PopThread();
                        }
                        // Output preference for decoding is the caller's stream, then decodedFile,
                        // then the name from the uu begin line, then memory; IsDirty records that
                        // a file was opened.
                        if (output == null)
                        {
                            if (HttpFileReceiver.GetStringLength<string>(decodedFile, 668, 'ˉ') > 0)
                            {
                                OpenOutputFile(decodedFile);
                                base.IsDirty = true;
                            }
                            else if (format == 0 && HttpFileReceiver.GetStringLength<string>(fileName, 502, 'ƣ') > 0)
                            {
                                OpenOutputFile(fileName);
                                base.IsDirty = true;
                            }
                            else
                            {
                                // Without a file target, decoded bytes collect in memory and
                                // become decodedData below.
                                output = new StreamBuffer();
                            }
                            ownsOutput = true;
                        }
                        // session.Offset records the input size at the start, so ReportProgress
                        // can turn the shrinking size into a percentage. A stream that cannot
                        // report its size only turns percentages off, by leaving Offset at 0.
                        if (session.Position != 0)
                        {
                            try
                            {
                                session.Offset = input.GetSize();
                            }
                            catch (Exception)
                            {
                                WriteValue(20, "The specified stream does not support Available().");
                                session.Offset = 0;
                            }
                        }
                        switch (format)
                        {
                            case 0:
                                DecodeUu();
                                break;
                            case 1:
                                DecodeBase64();
                                break;
                            case 2:
                                DecodeQuotedPrintable();
                                break;
                            case 3:
                                DecodeUrl();
                                break;
                            case 4:
                                DecodeJis();
                                break;
                            case 5:
                                DecodeYenc();
                                break;
                            case 8:
                                DecodeHex();
                                break;
                            case 9:
                                DecodeHtml();
                                break;
                            case 11:
                                DecodeUtf8();
                                break;
                            case 12:
                                DecodeUtf7(null);
                                break;
                            case 13:
                                DecodeBase32();
                                break;
                            case 14:
                                DecodeBase64Url();
                                break;
                            default:
                                // Formats 6, 7 and 10 are digests and have no decoder, so they
                                // fail here with code 19 along with any unlisted value.
                                throw new SftpException2(19, "The current format does not support decoding.");
                        }
                        if (input is SplitFileReader)
                        {
                            fileIndex = ((SplitFileReader)input).GetFileIndex();
                        }
                        if (output is StreamBuffer)
                        {
                            decodedData = ((StreamBuffer)output).ToArray2();
                        }
                        break;
                    case 2:
                        if (input == null)
                        {
                            // Encoding input comes from decodedFile only when that file exists;
                            // otherwise decodedData is encoded.
                            if (new RemoteFile(decodedFile).Exists())
                            {
                                try
                                {
                                    input = new WrappedStream(new FileBackedStream(decodedFile));
                                }
                                catch (FileNotFoundException)
                                {
                                    // A FileNotFoundException from opening decodedFile becomes
                                    // code 4.
                                    throw new SftpException2(4, StringJoiner2.K<string, string, string>("Cannot open file \"", decodedFile, "\".", 747, 767));
                                }
                            }
                            else
                            {
                                input = new ByteArrayStream(decodedData);
                            }
                            session.IsEnabled = true;
                        }
                        if (output == null)
                        {
                            if (HttpFileReceiver.GetStringLength<string>(encodedFile, 389, 'ǐ') > 0)
                            {
                                // A new split output starts the file index at 0.
                                fileIndex = 0;
                                OpenSplitOutput(encodedFile);
                                base.IsDirty = true;
                            }
                            else
                            {
                                output = new StreamBuffer();
                            }
                            ownsOutput = true;
                        }
                        if (session.Position != 0)
                        {
                            try
                            {
                                session.Offset = input.GetSize();
                            }
                            catch (Exception)
                            {
                                WriteValue(20, "The specified stream does not support Available().");
                                session.Offset = 0;
                            }
                        }
                        switch (format)
                        {
                            case 0:
                                // uuencode needs a name for its begin line. With file output and
                                // no fileName, the encodedFile path is used; with memory or caller
                                // output, a missing name is error 7.
                                if (base.IsDirty && HttpFileReceiver.GetStringLength<string>(fileName, 862, '\u030B') == 0)
                                {
                                    fileName = encodedFile;
                                }
                                else if (!base.IsDirty && HttpFileReceiver.GetStringLength<string>(fileName, 1020, 'Ω') == 0)
                                {
                                    throw new SftpException2(7, "No FileName is provided.");
                                }
                                EncodeUu();
                                break;
                            case 1:
                                EncodeBase64();
                                break;
                            case 2:
                                EncodeQuotedPrintable();
                                break;
                            case 3:
                                EncodeUrl();
                                break;
                            case 4:
                                EncodeJis();
                                break;
                            case 6:
                                ComputeHash("MD5");
                                break;
                            case 7:
                                ComputeHash("SHA1");
                                break;
                            case 5:
                                EncodeYenc();
                                break;
                            case 8:
                                EncodeHex();
                                break;
                            case 9:
                                EncodeHtml();
                                break;
                            case 10:
                                ComputeHmac();
                                break;
                            case 11:
                                EncodeUtf8();
                                break;
                            case 12:
                                EncodeUtf7(null);
                                break;
                            case 13:
                                EncodeBase32();
                                break;
                            case 14:
                                EncodeBase64Url();
                                break;
                        }
                        // After encoding, the split writer's index and any in-memory result are
                        // copied back to fileIndex and encodedData.
                        if (output is SplitFileWriter)
                        {
                            fileIndex = ((SplitFileWriter)output).GetFileIndex();
                        }
                        if (output is StreamBuffer)
                        {
                            encodedData = ((StreamBuffer)output).ToArray2();
                        }
                        break;
                }
            }
            catch (IOException e)
            {
                // IOExceptions from any codec are rewrapped as SftpException2.
                throw new SftpException2(e);
            }
            finally
            {
                // Closes the streams, then resets the busy flag and IsDirty, whether the
                // conversion succeeded or threw.
                CloseStreams();
                base.Indent = 0;
                base.IsDirty = false;
            }
        }

        private void ReportProgress()
        {
            // Computes percent done as (start size - current GetSize()) * 100 / start size, and
            // fires every step threshold reached since the last call. With Offset 1000, GetSize
            // 250 and a step of 1, percent is 75; the first call fires 1, 2, up to 75 and leaves
            // progressStep at 76. Nothing happens unless progress handling is on and both the step
            // and the start size are non-zero.
            if (session.IsFinal && session.Position != 0 && session.Offset != 0)
            {
                try
                {
                    int percent = (session.Offset - input.GetSize()) * 100 / session.Offset;
                    while (percent >= session.Position * progressStep)
                    {
                        FireProgress(session.Position * progressStep);
                        progressStep++;
                    }
                }
                catch (IOException)
                {
                    throw new SftpException2(5, "Cannot read from input stream.");
                }
            }
        }

        internal void InitializeTables()
        {
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".CopyTo(0, base64Chars, 0, 64);
            // Base64 entries up to 'z' start at -1, then each alphabet char gets its 6-bit index.
            for (int i = 0; i <= 'z'; i++)
            {
                base64Lookup[i] = -1;
            }
            for (int i = 0; i < 64; i++)
            {
                base64Lookup[base64Chars[i]] = (sbyte)i;
            }
            // 99 marks '=' so decoders can tell padding from any 6-bit value 0-63.
            base64Lookup['='] = 99;

            // Standard alphabet first, extended hex alphabet second.
            "ABCDEFGHIJKLMNOPQRSTUVWXYZ2345670123456789ABCDEFGHIJKLMNOPQRSTUV".CopyTo(0, base32Chars, 0, 64);
            // Every base32 entry starts at -1, so only the two alphabets and '=' decode.
            for (int i = 0; i < base32Lookup.Length; i++)
            {
                base32Lookup[i] = -1;
            }
            // Entry c of the standard alphabet and entry 128 + c of the extended hex alphabet both
            // map to position i, so 'A' decodes to 0 in the low half and '0' decodes to 0 in the
            // high half.
            for (int i = 0; i < 32; i++)
            {
                base32Lookup[base32Chars[i]] = (sbyte)i;
                base32Lookup[128 + base32Chars[32 + i]] = (sbyte)i;
            }
            base32Lookup['='] = 99;
            // '=' also needs the 99 marker in the high half, because DecodeBase32 adds 128 to
            // every char in extended hex mode.
            base32Lookup[128 + '='] = 99;
        }

        public bool GetBase64LineBreak()
        {
            return base64LineBreak;
        }

        public new void SetUseMasterThread(bool value)
        {
            // Stores base64LineBreak, the flag that ApplyConfig sets for Base64LineBreak.
            base64LineBreak = value;
        }

        internal void EncodeBase64Url()
        {
            // base64url: '-' and '_' replace '+' and '/', with no padding and no line breaks
            // whatever the flags say.
            Base64Encode(input, output, base64LineBreak, false, true);
        }

        internal void EncodeBase64()
        {
            // Standard base64 with '=' padding and CRLF breaks when base64LineBreak is set.
            Base64Encode(input, output, base64LineBreak, true, false);
        }

        private static char GetBase64Char(int index, bool urlSafe)
        {
            // Indexes 62 and 63 are the only ones that differ between the two alphabets.
            if (urlSafe)
            {
                if (index == 62)
                {
                    return '-';
                }
                if (index == 63)
                {
                    return '_';
                }
            }
            return base64Chars[index];
        }

        /// <summary>
        /// Encodes 3 bytes at a time into 4 symbols; a short final read of 1 or 2 bytes gives 2 or
        /// 3 symbols plus '=' padding when requested. For "Ma" (0x4D, 0x61): 0x4D &gt;&gt; 2 = 19
        /// gives 'T', (0x4D &lt;&lt; 4 &amp; 48) + (0x61 &gt;&gt; 4) = 16 + 6 = 22 gives 'W', 0x61
        /// &lt;&lt; 2 &amp; 60 = 4 gives 'E', then '=', so the output is "TWE=". Each Read is
        /// expected to fill the 3-byte block except the last one.
        /// </summary>
        private void Base64Encode(ChainedStream source, ChainedStream target, bool lineBreaks, bool padding, bool urlSafe)
        {
            byte[] block = new byte[3];
            int lineLength = 0;
            while (true)
            {
                int read = source.Read(block);
                // Progress is reported only when encoding the run's own streams, not when
                // EncodeUtf7Segment reuses this method on a temporary buffer.
                if (source == input && target == output)
                {
                    ReportProgress();
                }
                switch (read)
                {
                    case -1:
                        return;
                    case 1:
                        target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
                        target.Write(GetBase64Char(block[0] << 4 & 48, urlSafe));
                        if (padding && !urlSafe)
                        {
                            target.Write('=');
                            target.Write('=');
                        }
                        break;
                    case 2:
                        target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
                        target.Write(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
                        target.Write(GetBase64Char(block[1] << 2 & 60, urlSafe));
                        if (padding && !urlSafe)
                        {
                            target.Write('=');
                        }
                        break;
                    case 3:
                        target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
                        target.Write(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
                        target.Write(GetBase64Char((block[1] << 2 & 60) + (block[2] >> 6 & 3), urlSafe));
                        target.Write(GetBase64Char(block[2] & 63, urlSafe));
                        break;
                }
                // The counter grows by 4 per group, and a CRLF is written when it equals
                // session.Retries; with the default 76, that is after every 19 groups.
                if (lineBreaks && !urlSafe)
                {
                    lineLength += 4;
                    if (lineLength == session.Retries)
                    {
                        target.Write(SftpConnectionBase.CarriageReturnBytes);
                        target.Write(SftpConnectionBase.LineFeedBytes);
                        lineLength = 0;
                    }
                }
            }
        }

        internal void DecodeBase64Url()
        {
            Base64Decode(input, output, true);
        }

        internal void DecodeBase64()
        {
            Base64Decode(input, output, false);
        }

        /// <summary>
        /// Reads up to 64 KB at a time and gathers four valid symbols per group. CR, LF, space and
        /// tab are always skipped, and other foreign bytes are skipped unless requireBase64Chars is
        /// set. For "TWE=" the values are 19, 22, 4 and 99, so 2 bytes come out: (19 &lt;&lt; 2 |
        /// 22 &gt;&gt; 4) = 77 and (22 &lt;&lt; 4 | 4 &gt;&gt; 2) &amp; 255 = 97, which is "Ma".
        /// </summary>
        private void Base64Decode(ChainedStream source, ChainedStream target, bool urlSafe)
        {
            sbyte[] quad = new sbyte[4];
            byte[] buffer = new byte[65536];
            int pos = 0;
            int count = 0;
            while (true)
            {
                int filled = 0;
                while (filled < 4)
                {
                    if (pos >= count)
                    {
                        pos = 0;
                        count = source.Read(buffer);
                    }
                    if (source == input && target == output)
                    {
                        ReportProgress();
                    }
                    if (count <= 0)
                    {
                        // In standard mode, decoding ends here. For base64url, a partial group is
                        // completed with padding markers, so unpadded text still decodes its last
                        // bytes.
                        if (!urlSafe || filled == 0)
                        {
                            return;
                        }
                        // Unpadded base64url input: pad the final group.
                        while (filled < 4)
                        {
                            quad[filled++] = 99;
                        }
                        break;
                    }
                    int ch = buffer[pos++];
                    // Bytes are unsigned here, so ch is 0-255, and the length check keeps
                    // non-ASCII bytes out of the 128-entry table.
                    if (ch < base64LookupLength && base64Lookup[ch] >= 0)
                    {
                        quad[filled++] = base64Lookup[ch];
                    }
                    else if (urlSafe && (ch == 45 || ch == 95))
                    {
                        if (ch == 45)
                        {
                            quad[filled++] = 62;
                        }
                        else
                        {
                            quad[filled++] = 63;
                        }
                    }
                    else if (GetUseMasterThread() && ch != 13 && ch != 10 && ch != 32 && ch != 9)
                    {
                        throw new SftpException2(26, "Invalid character in base64 data.");
                    }
                }
                // 99 in the last slot means one padding symbol and 2 bytes; 99 in the last two
                // slots means two padding symbols and 1 byte; otherwise 3 bytes.
                int length = quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3;
                switch (length)
                {
                    case 1:
                        target.Write((quad[0] << 2 | quad[1] >> 4) & 255);
                        break;
                    case 2:
                        target.Write((quad[0] << 2 | quad[1] >> 4) & 255);
                        target.Write((quad[1] << 4 | quad[2] >> 2) & 255);
                        break;
                    case 3:
                        target.Write((quad[0] << 2 | quad[1] >> 4) & 255);
                        target.Write((quad[1] << 4 | quad[2] >> 2) & 255);
                        target.Write((quad[2] << 6 | (byte)quad[3]) & 255);
                        break;
                }
                if (count < 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Encodes 5 bytes into 8 symbols and pads short final blocks with '='; an offset of 32
        /// selects the extended hex half of base32Chars. For the single byte 'f' (0x66): 0x66
        /// &gt;&gt; 3 = 12 gives 'M', 0x66 &lt;&lt; 2 &amp; 28 = 24 gives 'Y', then six '=' make
        /// "MY======".
        /// </summary>
        internal void EncodeBase32()
        {
            byte[] block = new byte[5];
            int offset = GetThreadCulture() ? 32 : 0;
            while (true)
            {
                int read = input.Read(block);
                ReportProgress();
                switch (read)
                {
                    case -1:
                        return;
                    case 1:
                        output.Write(base32Chars[(block[0] >> 3 & 31) + offset]);
                        output.Write(base32Chars[(block[0] << 2 & 28) + offset]);
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        break;
                    case 2:
                        output.Write(base32Chars[(block[0] >> 3 & 31) + offset]);
                        output.Write(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        output.Write(base32Chars[(block[1] >> 1 & 31) + offset]);
                        output.Write(base32Chars[(block[1] << 4 & 16) + offset]);
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        break;
                    case 3:
                        output.Write(base32Chars[(block[0] >> 3 & 31) + offset]);
                        output.Write(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        output.Write(base32Chars[(block[1] >> 1 & 31) + offset]);
                        output.Write(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        output.Write(base32Chars[(block[2] << 1 & 30) + offset]);
                        output.Write('=');
                        output.Write('=');
                        output.Write('=');
                        break;
                    case 4:
                        output.Write(base32Chars[(block[0] >> 3 & 31) + offset]);
                        output.Write(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        output.Write(base32Chars[(block[1] >> 1 & 31) + offset]);
                        output.Write(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        output.Write(base32Chars[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
                        output.Write(base32Chars[(block[3] >> 2 & 31) + offset]);
                        output.Write(base32Chars[(block[3] << 3 & 24) + offset]);
                        output.Write('=');
                        break;
                    case 5:
                        output.Write(base32Chars[(block[0] >> 3 & 31) + offset]);
                        output.Write(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        output.Write(base32Chars[(block[1] >> 1 & 31) + offset]);
                        output.Write(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        output.Write(base32Chars[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
                        output.Write(base32Chars[(block[3] >> 2 & 31) + offset]);
                        output.Write(base32Chars[(block[3] << 3 & 24) + (block[4] >> 5 & 7) + offset]);
                        output.Write(base32Chars[(block[4] & 31) + offset]);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects 8 recognized symbols per group, skipping any byte not in the selected alphabet
        /// half, whitespace included. Trailing 99 markers are counted off to find how many symbols
        /// carry data: groups of 2, 4, 5, 7 or 8 symbols give 1, 2, 3, 4 or 5 bytes. "MY======"
        /// leaves 12 and 24, and (12 &lt;&lt; 3 | 24 &gt;&gt; 2) = 102 is 'f'.
        /// </summary>
        internal void DecodeBase32()
        {
            sbyte[] block = new sbyte[8];
            int offset = GetThreadCulture() ? 128 : 0;
            byte[] buffer = new byte[65536];
            int pos = 0;
            int count = 0;
            while (true)
            {
                int filled = 0;
                while (filled < 8)
                {
                    if (pos >= count)
                    {
                        pos = 0;
                        count = input.Read(buffer);
                    }
                    ReportProgress();
                    if (count <= 0)
                    {
                        return;
                    }
                    int ch = buffer[pos++];
                    if (ch < base32LookupLength / 2 && base32Lookup[ch + offset] >= 0)
                    {
                        block[filled++] = base32Lookup[offset + ch];
                    }
                }
                int length = 8;
                while (block[length - 1] == 99)
                {
                    length--;
                }
                switch (length)
                {
                    case 2:
                        output.Write((block[0] << 3 | block[1] >> 2) & 255);
                        break;
                    case 4:
                        output.Write((block[0] << 3 | block[1] >> 2) & 255);
                        output.Write((block[1] << 6 | block[2] << 1 | block[3] >> 4) & 255);
                        break;
                    case 5:
                        output.Write((block[0] << 3 | block[1] >> 2) & 255);
                        output.Write((block[1] << 6 | block[2] << 1 | block[3] >> 4) & 255);
                        output.Write((block[3] << 4 | block[4] >> 1) & 255);
                        break;
                    case 7:
                        output.Write((block[0] << 3 | block[1] >> 2) & 255);
                        output.Write((block[1] << 6 | block[2] << 1 | block[3] >> 4) & 255);
                        output.Write((block[3] << 4 | block[4] >> 1) & 255);
                        output.Write((block[4] << 7 | block[5] << 2 | block[6] >> 3) & 255);
                        break;
                    case 8:
                        output.Write((block[0] << 3 | block[1] >> 2) & 255);
                        output.Write((block[1] << 6 | block[2] << 1 | block[3] >> 4) & 255);
                        output.Write((block[3] << 4 | block[4] >> 1) & 255);
                        output.Write((block[4] << 7 | block[5] << 2 | block[6] >> 3) & 255);
                        output.Write((block[6] << 5 | (byte)block[7]) & 255);
                        break;
                }
            }
        }

        internal void SetUrlEncodeChar(char ch, bool safe)
        {
            // Chars outside 32-127 are ignored, because the table only covers that range.
            if (ch >= ' ' && ch < 128)
            {
                urlSafeChars[ch - 32] = safe;
            }
        }

        internal void EncodeUrl()
        {
            // Writes each byte whose urlSafeChars entry is true unchanged, and every other byte,
            // including all bytes of 128 and above, as a three-byte %XX escape. With the default
            // lowercase digits, the byte 0xC3 becomes "%c3".
            char[] digits = uppercaseHex ? upperHexDigits : lowerHexDigits;
            byte[] buffer = new byte[4096];
            int read;
            byte[] escape = new byte[3];
            // escape[0] stays '%' (37) for the whole loop; only the two digit slots are rewritten
            // per byte.
            escape[0] = 37;
            while ((read = input.ReadBlock(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    byte ch = buffer[i];
                    if (ch >= 32 && ch < 128 && urlSafeChars[ch - 32])
                    {
                        output.Write(ch);
                    }
                    else
                    {
                        // Coded as %XX
                        escape[1] = (byte)digits[ch >> 4 & 15];
                        escape[2] = (byte)digits[ch & 15];
                        output.WriteBlock(escape, 0, 3);
                    }
                }
                ReportProgress();
            }
        }

        internal void DecodeUrl()
        {
            // Reads the whole input into memory as ASCII text and writes one byte per char. '%'
            // followed by two hex digits becomes that value and the digits are skipped, and '+'
            // becomes a space (32), so "a%20b+c" decodes to "a b c". When the two chars after '%'
            // do not parse, the exception is swallowed, '%' is written as is and those chars
            // follow as normal text.
            ByteBuffer collected = new ByteBuffer();
            byte[] buffer = new byte[1000];
            int read;
            while ((read = input.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.AppendRange(buffer, 0, read);
            }
            string text = PemCodec.BytesToAsciiText(collected.ToArray());
            for (int i = 0; i < text.Length; i++)
            {
                char ch = SocketChannelBase.ReadCharAt<string>(text, i, '\u0004', 82);
                int value = ch;
                if (ch == '%')
                {
                    try
                    {
                        value = TrustCertificateRequest.ParseInt<string>(ContentInfosSerializer.ExtractSubstring<string>(text, i + 1, 2, 218, '\u00AD'), NumberStyles.HexNumber, 262, 'ş');
                        i += 2;
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (ch == '+')
                {
                    value = 32;
                }
                output.Write(value);
            }
        }

        internal void EncodeJis()
        {
            // Buffers the whole input, reads it as UTF-8 text and writes it re-encoded as
            // ISO-2022-JP in one block.
            ByteBuffer collected = new ByteBuffer();
            byte[] buffer = new byte[1000];
            int read;
            while ((read = input.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.AppendRange(buffer, 0, read);
            }
            output.Write(PemCodec.EncodeText(PemCodec.BytesToUtf8Text(collected.ToArray()), "ISO-2022-JP"));
        }

        internal void DecodeJis()
        {
            // The reverse: the whole input is read as ISO-2022-JP text and written out as UTF-8.
            ByteBuffer collected = new ByteBuffer();
            byte[] buffer = new byte[1000];
            int read;
            while ((read = input.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.AppendRange(buffer, 0, read);
            }
            output.Write(PemCodec.EncodeUtf8(PemCodec.DecodeText(collected.ToArray(), "ISO-2022-JP")));
        }

        internal void EncodeUu()
        {
            // Writes the begin line from fileMode and fileName, then one line per chunk of up to
            // 45 bytes: a length char (count + 32), four chars per 3 input bytes and CRLF. The
            // output ends with the "`" zero-length line and "end".
            string[] header = new string[5];
            header[0] = "begin ";
            header[1] = fileMode;
            header[2] = " ";
            header[3] = fileName;
            header[4] = "\r\n";
            output.Write(PemCodec.EncodeUtf8(KeyValueEncoder.JoinStrings(header, 'ʆ', '˷')));
            int count;
            while ((count = input.ReadBlock(inputLine, 0, 45)) != -1)
            {
                ReportProgress();
                // Zeroes the two bytes after the chunk, so the last group of a chunk whose length
                // is not a multiple of 3 encodes its padding bits as 0.
                inputLine[count + 1] = 0;
                inputLine[count] = 0;
                outputLine[0] = (byte)(count + 32);
                readPos = 0;
                writePos = 1;
                while (readPos < count)
                {
                    int value = inputLine[readPos] >> 2;
                    // A 6-bit value of 0 is written as '`' (96) instead of a space, so the line
                    // holds no spaces. For "Cat" (0x43 0x61 0x74) the values 16, 54, 5 and 52
                    // become "0V%T" after the length char '#' (3 + 32).
                    outputLine[writePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = (inputLine[readPos] & 3) << 4 | (inputLine[readPos + 1] & 255) >> 4;
                    outputLine[writePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = (inputLine[readPos + 1] & 15) << 2 | (inputLine[readPos + 2] & 255) >> 6;
                    outputLine[writePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = inputLine[readPos + 2] & 63;
                    outputLine[writePos++] = (byte)(value == 0 ? 96 : value + 32);
                    readPos += 3;
                }
                outputLine[writePos++] = 13;
                outputLine[writePos++] = 10;
                output.WriteBlock(outputLine, 0, writePos);
            }
            output.Write(PemCodec.EncodeUtf8("`\r\nend\r\n"));
        }

        internal void DecodeUu()
        {
            // Decodes the lines that PopThread left in inputLine until a line starts with '`', the
            // zero-length line. The first line's length sets maxLength. A later, shorter line sets
            // done, as does the first refill that returns nothing, and once done is set the next
            // empty refill stops the loop. Any exception, such as a malformed line reaching past
            // the window, becomes a protocol error.
            int maxLength = 32767;
            bool done = false;
            try
            {
                while (inputLine[0] != 96)
                {
                    // The length char is count + 32, so '#' (35) means 3 bytes and 'M' (77) means
                    // 45.
                    int length = inputLine[0] - 32;
                    if (length < maxLength)
                    {
                        if (maxLength == 32767)
                        {
                            maxLength = length;
                        }
                        else
                        {
                            done = true;
                        }
                    }
                    readPos = 1;
                    writePos = 0;
                    while (writePos < length)
                    {
                        // Read next 4 chars.
                        int c1 = inputLine[readPos++];
                        c1 = c1 == 96 ? 0 : c1 - 32;
                        int c2 = inputLine[readPos++];
                        c2 = c2 == 96 ? 0 : c2 - 32;
                        // Four 6-bit values make three bytes. For "0V%T" the values 16, 54, 5 and
                        // 52 give (16 << 2) + (54 >> 4) = 67 'C', (54 << 4) + (5 >> 2) = 865 cast
                        // to 97 'a', and (5 << 6) + 52 = 372 cast to 116 't'.
                        outputLine[writePos++] = (byte)((c1 << 2) + (c2 >> 4));
                        int c3 = inputLine[readPos++];
                        c3 = c3 == 96 ? 0 : c3 - 32;
                        outputLine[writePos++] = (byte)((c2 << 4) + (c3 >> 2));
                        int c4 = inputLine[readPos++];
                        c4 = c4 == 96 ? 0 : c4 - 32;
                        outputLine[writePos++] = (byte)((c3 << 6) + c4);
                    }
                    // Write out the line.
                    output.WriteBlock(outputLine, 0, length);
                    // Decoding always consumes whole 4-char groups, so readPos now sits on the
                    // line terminator; LF or CRLF is skipped before sliding.
                    if (inputLine[readPos] == 10)
                    {
                        readPos++;
                    }
                    else if (inputLine[readPos] == 13 && inputLine[readPos + 1] == 10)
                    {
                        // Skip over the CRLF.
                        readPos += 2;
                    }
                    // Slides the unread tail to the front of the 63-byte window and refills the
                    // readPos bytes that were freed.
                    if (readPos < 63)
                    {
                        NetworkHelpers.CopyArray(inputLine, readPos, inputLine, 0, 63 - readPos);
                    }
                    int read = input.ReadBlock(inputLine, 63 - readPos, readPos);
                    ReportProgress();
                    if (read <= 0)
                    {
                        if (done)
                        {
                            break;
                        }
                        done = true;
                    }
                }
            }
            catch (Exception)
            {
                throw new SftpException2(1, "Protocol error.");
            }
        }

        private static bool IsQpPrintable(int ch)
        {
            // Bytes written literally in quoted-printable: tab and 32-126 except '=' (61), which
            // is always escaped.
            return ch >= 32 && ch <= 60 || ch >= 62 && ch <= 126 || ch == '\t';
        }

        // Writes the current line and moves any overflow to the other line buffer.
        private void FlushQpLine()
        {
            // end defaults to 75: a line over 76 bytes is cut there, leaving room for the '=' soft
            // break. If an '=' escape starts between index 73 and writePos - 3, the cut moves in
            // front of it so "=XX" is not split. With writePos 78 and no '=' in that range, bytes
            // 75-77 move to the other buffer, writePos becomes 3, and 75 bytes plus "=" and CRLF
            // are written.
            int end = 75;
            // The buffers are switched first so that next, which becomes outputLine, receives the
            // overflow at its start and writePos stays valid for the next line.
            bufferIndex = 1 - bufferIndex;
            byte[] next = lineBuffers[bufferIndex];
            if (writePos > 76)
            {
                // Try to wrap the line before an escape sequence.
                for (int i = 73; i < writePos - 2; i++)
                {
                    if (outputLine[i] == 61)
                    {
                        end = i;
                        break;
                    }
                }
                writePos -= end;
                NetworkHelpers.CopyArray(outputLine, end, next, 0, writePos);
                outputLine[end++] = 61;
            }
            else if (writePos > 0)
            {
                // A line within the limit is a hard break: writePos resets, and a final space or
                // tab becomes =20 or =09, as quoted-printable requires for whitespace before a
                // line end.
                end = writePos;
                writePos = 0;
                byte last = outputLine[end - 1];
                // A trailing whitespace is encoded.
                if (last == 32 || last == 9)
                {
                    outputLine[end - 1] = 61;
                    outputLine[end++] = (byte)upperHexDigits[last >> 4 & 15];
                    outputLine[end++] = (byte)upperHexDigits[last & 15];
                }
            }
            else
            {
                // An empty line writes only CRLF.
                end = 0;
            }
            outputLine[end++] = 13;
            outputLine[end++] = 10;
            output.WriteBlock(outputLine, 0, end);
            outputLine = next;
        }

        internal void EncodeQuotedPrintable()
        {
            // Reads byte by byte. Each CRLF in the input becomes a hard line break through
            // FlushQpLine, and each non-printable byte becomes =XX with uppercase digits, so 0xE9
            // becomes "=E9". When writePos passes 76, the line is flushed with a soft break. The
            // final partial line is written without CRLF.
            int ch = input.ReadByte();
            // next holds a byte read ahead after a lone CR. The value 10 doubles as "nothing
            // held", so the loop reads a new byte when next is 10 and otherwise reuses next.
            int next = 10;
            writePos = 0;
            while (ch != -1)
            {
                if (ch == 13)
                {
                    // A CR not followed by LF is encoded as =0D, and the byte already read becomes
                    // the next ch.
                    if ((next = input.ReadByte()) == 10)
                    {
                        ReportProgress();
                        FlushQpLine();
                        ch = input.ReadByte();
                        ReportProgress();
                        continue;
                    }
                }
                if (IsQpPrintable(ch))
                {
                    outputLine[writePos++] = (byte)ch;
                }
                else
                {
                    outputLine[writePos++] = 61;
                    outputLine[writePos++] = (byte)upperHexDigits[ch >> 4 & 15];
                    outputLine[writePos++] = (byte)upperHexDigits[ch & 15];
                }
                if (writePos > 76)
                {
                    FlushQpLine();
                }
                if (next == 10)
                {
                    ch = input.ReadByte();
                }
                else
                {
                    ch = next;
                }
                ReportProgress();
                next = 10;
            }
            if (writePos > 0)
            {
                output.WriteBlock(outputLine, 0, writePos);
            }
        }

        internal void DecodeQuotedPrintable()
        {
            DecodeQuotedPrintable(false);
        }

        internal void DecodeQuotedPrintable(bool lenient)
        {
            // Copies bytes other than '=' unchanged. After '=', a CRLF pair is a soft break and is
            // dropped, and two hex digits in either case become one byte, so "=e9" and "=E9" both
            // give 0xE9. Malformed input is a protocol error, or with lenient set is written
            // through as is. An '=' as the last byte ends decoding without an error.
            int ch;
            byte[] pair = new byte[2];
            while ((ch = input.ReadByte()) != -1)
            {
                ReportProgress();
                if (ch != 61)
                {
                    output.Write(ch);
                    continue;
                }
                int next = 0;
                if ((next = input.ReadByte()) == -1)
                {
                    return;
                }
                ReportProgress();
                if (next == 61)
                {
                    // A second '=' is accepted only when CRLF follows; the byte after that CRLF
                    // then becomes the first char of the escape below.
                    int read = input.Read(pair);
                    ReportProgress();
                    try
                    {
                        if (read != 2)
                        {
                            throw new SftpException2(1, "Protocol error.");
                        }
                        if (pair[0] == 13 && pair[1] == 10)
                        {
                            if ((next = input.ReadByte()) == -1)
                            {
                                throw new SftpException2(1, "Protocol error.");
                            }
                            ReportProgress();
                        }
                        else
                        {
                            throw new SftpException2(1, "Protocol error.");
                        }
                    }
                    catch (SftpException2 e)
                    {
                        // Lenient mode only swallows exceptions whose a() returns 1, as for the
                        // protocol errors thrown above, writing the raw '=', the second byte and
                        // the pair bytes; other failures propagate.
                        if (lenient && e.a() == 1)
                        {
                            output.Write(ch);
                            output.Write(next);
                            output.WriteBlock(pair, 0, read);
                            continue;
                        }
                        throw;
                    }
                }
                pair[0] = (byte)next;
                if ((next = input.ReadByte()) == -1)
                {
                    throw new SftpException2(1, "Protocol error.");
                }
                pair[1] = (byte)next;
                ReportProgress();
                // Soft line break.
                if (pair[0] == 13 && pair[1] == 10)
                {
                    continue;
                }
                // Both chars must be hex digits; otherwise lenient mode writes '=' and the pair as
                // they are, and strict mode fails.
                bool validHigh = pair[0] >= '0' && pair[0] <= '9' || pair[0] >= 'A' && pair[0] <= 'F' || pair[0] >= 'a' && pair[0] <= 'f';
                bool validLow = pair[1] >= '0' && pair[1] <= '9' || pair[1] >= 'A' && pair[1] <= 'F' || pair[1] >= 'a' && pair[1] <= 'f';
                if (validHigh && validLow)
                {
                    // Digit value by ASCII range: above 96 subtract 87 ('a' becomes 10), above 64
                    // subtract 55 ('A' becomes 10), else subtract 48. "E9" gives 14 << 4 | 9 =
                    // 233.
                    int value = (byte)(pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48) << 4 & 240);
                    value |= (byte)(pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48) & 15);
                    output.Write(value);
                }
                else if (lenient)
                {
                    output.Write(PemCodec.EncodeAsciiOrLatin1("="));
                    output.Write(pair);
                }
                else
                {
                    throw new SftpException2(1, "Protocol error.");
                }
            }
        }

        internal void ComputeHash(string algorithm)
        {
            // Hashes the input's InnerStream with the named algorithm and writes the digest as raw
            // bytes, 16 for MD5 and 20 for SHA1; no progress events are raised, and each failure
            // is wrapped in SftpException2.
            try
            {
                HashAlgorithm hash = EdiintMessageStream.GetHashAlgorithm<string>(algorithm, 'À', '\u009F');
                output.Write(EdiAttachment.ComputeStreamHash<HashAlgorithm, Stream>(hash, input.InnerStream, 527, 565));
            }
            catch (Exception e)
            {
                throw new SftpException2(e);
            }
        }

        public void SetUppercaseHex(bool value)
        {
            uppercaseHex = value;
        }

        private void EncodeHex()
        {
            // Writes each byte as two hex digits, 4096 input bytes per pass into an 8192-byte
            // buffer, so HexEncode never has to shorten a chunk.
            try
            {
                byte[] buffer = new byte[4096];
                byte[] hex = new byte[buffer.Length * 2];
                int read = 0;
                while ((read = input.ReadBlock(buffer, 0, buffer.Length)) > 0)
                {
                    ReportProgress();
                    read = HexEncode(buffer, 0, hex, 0, read, uppercaseHex);
                    output.WriteBlock(hex, 0, read);
                }
            }
            catch (Exception e)
            {
                throw new SftpException2(e);
            }
        }

        public static byte[] ToHex(byte[] data, bool uppercase)
        {
            return ToHex(data, 0, data.Length, uppercase);
        }

        public static byte[] ToHex(byte[] data, int offset, int length, bool uppercase)
        {
            // length is clamped to what remains after offset, so ToHex(data, 2, 100, false) on a
            // 4-byte array encodes only the last 2 bytes, into 4 chars.
            if (offset + length > data.Length)
            {
                length = data.Length - offset;
            }
            byte[] result = new byte[length * 2];
            HexEncode(data, offset, result, 0, length, uppercase);
            return result;
        }

        public static int HexEncode(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count, bool uppercase)
        {
            // Clamps count to the bytes left in source and to the pairs that fit in target, then
            // writes two digits per byte. It returns the number of chars written: 3 bytes into a
            // 4-byte target give a count of 2 and a return value of 4.
            if (sourceOffset + count > source.Length)
            {
                count = source.Length - sourceOffset;
            }
            if (targetOffset + count * 2 > target.Length)
            {
                count = (target.Length - targetOffset) / 2;
            }
            char[] digits = uppercase ? upperHexDigits : lowerHexDigits;
            int end = sourceOffset + count;
            for (; sourceOffset < end; sourceOffset++)
            {
                byte value = source[sourceOffset];
                target[targetOffset++] = (byte)digits[value >> 4 & 15];
                target[targetOffset++] = (byte)digits[value & 15];
            }
            return count * 2;
        }

        private void DecodeHex()
        {
            HexDecodeStream(input, output, this);
        }

        public static byte[] FromHex(byte[] data, int offset, int length)
        {
            // Decodes length hex chars at offset into a new array through the stream decoder,
            // without progress reporting; input that reads back as a chunk of odd length raises
            // SftpException2.
            StreamBuffer buffer = new StreamBuffer();
            ChainedStream source = new ByteArrayStream(data, offset, length);
            byte[] result;
            try
            {
                HexDecodeStream(source, buffer, null);
                result = buffer.ToArray2();
            }
            finally
            {
                try
                {
                    buffer.Flush();
                }
                catch (IOException)
                {
                }
            }
            return result;
        }

        public static void HexDecodeStream(ChainedStream decoder, ChainedStream enginePage, Base64Codec dataPage)
        {
            // Reads hex text in chunks of up to 4096 chars and writes half as many bytes per
            // chunk. A chunk of odd length fails, and any exception, a write failure included, is
            // wrapped in SftpException2. dataPage, when given, receives the progress calls.
            try
            {
                int read;
                byte[] inBuf = new byte[4096];
                byte[] outBuf = new byte[inBuf.Length / 2];
                while ((read = decoder.Read(inBuf)) > 0)
                {
                    if (read % 2 != 0)
                    {
                        throw new SftpException2(1, "Invalid HEX-encoded data.");
                    }
                    if (dataPage != null)
                    {
                        dataPage.ReportProgress();
                    }
                    int count = HexDecode(inBuf, 0, outBuf, 0, read);
                    enginePage.WriteBlock(outBuf, 0, count);
                }
            }
            catch (Exception e)
            {
                throw new SftpException2(e);
            }
        }

        private static int HexDecode(byte[] src, int srcOff, byte[] des, int desOff, int count)
        {
            // Decodes count chars in pairs without checking the digits, mapping each char by the
            // same ASCII-range rule as quoted-printable: "3f" gives (3 << 4) | 15 = 63. count must
            // be even, since the second char of each pair is read unconditionally.
            int ret = 0;
            int ch = 0;
            int i = 0;

            while (i < count)
            {
                ch = src[srcOff + i];
                des[desOff + ret] = (byte)(ch - (ch > 96 ? 87 : ch > 64 ? 55 : 48) << 4 & 240);
                ch = src[srcOff + i + 1];
                des[desOff + ret] |= (byte)(ch - (ch > 96 ? 87 : ch > 64 ? 55 : 48) & 15);

                i += 2;
                ret++;
            }

            return ret;
        }

        // Decodes just 2 src bytes, and returns just 1 byte.
        public static byte DecodeHexByte(byte[] src, int pos)
        {
            // "4A" at pos gives 74.
            byte[] trg = new byte[1];
            HexDecode(src, pos, trg, 0, 2);
            return trg[0];
        }

        private void DecodeHtml()
        {
            // Reads the whole input as ASCII text and scans it once: '&' starts an entity,
            // letters, digits and '#' collect its name, and ';' closes it. "&#65;" and "&#x41;"
            // both give 'A', and lt, gt, apos, quot and amp, matched ignoring case, give their
            // characters.
            ByteBuffer collected = new ByteBuffer();
            byte[] buffer = new byte[1000];
            int read;
            while ((read = input.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.AppendRange(buffer, 0, read);
            }
            string text = PemCodec.BytesToAsciiText(collected.ToArray());
            TextBuffer result = new TextBuffer();
            TextBuffer entity = new TextBuffer();
            bool inEntity = false;
            for (int i = 0; i < HttpFileReceiver.GetStringLength<string>(text, 48, 'e'); i++)
            {
                char ch = SocketChannelBase.ReadCharAt<string>(text, i, '\u00A0', 246);
                if (inEntity)
                {
                    if (ch == ';')
                    {
                        string name = entity.ToText();
                        if (NameComponent.CheckPrefix<string, string>(name, "#", '˙', 'ʖ'))
                        {
                            // Numeric char unescaping.
                            string number = PemCodec.SubstringFrom(name, 1);
                            // After '#', an 'x' or 'X' prefix selects hex, parsed with int.Parse
                            // in the invariant culture, and anything else is parsed as decimal;
                            // FromCodePoint turns the number into text.
                            int code = (number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? int.Parse(number.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture) : ValueHolder.ParseInt<string>(number, 274, 325));
                            result.Append(FromCodePoint(code));
                        }
                        else if (PemCodec.EqualsIgnoreCase(name, "lt"))
                        {
                            result.Append('<');
                        }
                        else if (PemCodec.EqualsIgnoreCase(name, "gt"))
                        {
                            result.Append('>');
                        }
                        else if (PemCodec.EqualsIgnoreCase(name, "apos"))
                        {
                            result.Append('\'');
                        }
                        else if (PemCodec.EqualsIgnoreCase(name, "quot"))
                        {
                            result.Append('"');
                        }
                        else if (PemCodec.EqualsIgnoreCase(name, "amp"))
                        {
                            result.Append('&');
                        }
                        inEntity = false;
                        entity.J(0);
                    }
                    else if (char.IsLetterOrDigit(ch) || ch == '#')
                    {
                        entity.Append(ch);
                    }
                    else
                    {
                        // Any other char ends the entity: '&' and the collected text go out
                        // literally, so "a & b" stays "a & b". A second '&' starts a new entity
                        // instead of being copied.
                        result.Append('&');
                        result.Append(entity.ToText());
                        entity.J(0);
                        if (ch != '&')
                        {
                            inEntity = false;
                            result.Append(ch);
                        }
                    }
                }
                else if (ch == '&')
                {
                    inEntity = true;
                }
                else
                {
                    result.Append(ch);
                }
            }
            // An entity still open at the end of the text is written back literally.
            if (inEntity)
            {
                result.Append('&');
                result.Append(entity.ToText());
            }
            output.Write(HeaderFormatter.s(result.ToText()));
        }

        private void EncodeHtml()
        {
            // Converts the whole input to text through HeaderFormatter.u and escapes it. < > ' "
            // and & become named entities, tab, CR and LF pass through, and each char above 127
            // becomes a decimal reference, so 'é' (233) becomes "&#233;". A null text writes
            // nothing.
            ByteBuffer collected = new ByteBuffer();
            byte[] buffer = new byte[1000];
            int read;
            while ((read = input.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.AppendRange(buffer, 0, read);
            }
            string text = HeaderFormatter.u(collected.ToArray());
            if (text == null)
            {
                return;
            }
            TextBuffer result = new TextBuffer(HttpFileReceiver.GetStringLength<string>(text, 471, 'Ƃ'));
            for (int i = 0; i < text.Length; i++)
            {
                char ch = SocketChannelBase.ReadCharAt<string>(text, i, 'S', 5);
                if (ch > 127)
                {
                    // Chars 128-255, and a non-ASCII char in the last position, are written with
                    // their own code; a char of 256 or more that has a following char is tested as
                    // a surrogate pair first.
                    if (!(ch >= 256 && i < HttpFileReceiver.GetStringLength<string>(text, 778, '\u035F') - 1))
                    {
                        result.Append(DsaPrivateKeySpec.Describe<object, object, object>("&#", (int)ch, ";", 'Έ', 922));
                    }
                    else if (i < HttpFileReceiver.GetStringLength<string>(text, 260, 'ő') - 1)
                    {
                        char low = SocketChannelBase.ReadCharAt<string>(text, i + 1, 'Ȫ', 636);
                        if (HmacRipemd160.IsSurrogatePairAt(ch, low, 180, 208))
                        {
                            // A valid pair becomes one reference built by ToCodePoint, and the low
                            // half is skipped.
                            result.Append(DsaPrivateKeySpec.Describe<object, object, object>("&#", ToCodePoint(ch, low), ";", '\u0359', 843));
                            i++;
                        }
                        else
                        {
                            result.Append(DsaPrivateKeySpec.Describe<object, object, object>("&#", (int)ch, ";", 'Ģ', 304));
                        }
                    }
                }
                else if (ch < ' ' && (ch == '\t' || ch == '\n' || ch == '\r'))
                {
                    result.Append(ch);
                }
                else
                {
                    switch (ch)
                    {
                        case '<':
                            result.Append("&lt;");
                            break;
                        case '>':
                            result.Append("&gt;");
                            break;
                        case '\'':
                            result.Append("&apos;");
                            break;
                        case '"':
                            result.Append("&quot;");
                            break;
                        case '&':
                            result.Append("&amp;");
                            break;
                        default:
                            result.Append(ch);
                            break;
                    }
                }
            }
            output.Write(PemCodec.EncodeUtf8(result.ToText()));
        }

        private static int ToCodePoint(char high, char low)
        {
            return AsymmetricAlgorithmBase.U(high, low, 877, '\u0355');
        }

        private static string FromCodePoint(int code)
        {
            return VerificationResult.o(code, 285, 293);
        }

        private void DecodeUtf8()
        {
            // Converts in 2048-byte windows from the encoding returned by
            // TextEncodingWrapper.GetTextEncoding to PemCodec.DefaultEncoding, cutting each window
            // at the last complete UTF-8 sequence. The tail that was cut off moves to the front
            // and is completed by the next read, so a multi-byte char split across reads converts
            // whole. A tail still left at end of input is converted on its own.
            byte[] buffer = new byte[2048];
            int read;
            int kept = 0;
            // Each read fills only the space after the kept tail.
            while ((read = input.ReadBlock(buffer, kept, buffer.Length - kept)) > 0)
            {
                ReportProgress();
                read += kept;
                int end = CompleteUtf8Length(buffer, read);
                byte[] converted = CsvRecordParser.ConvertEncoding<Encoding, Encoding>(TextEncodingWrapper.GetTextEncoding(745, 767), PemCodec.DefaultEncoding(), buffer, 0, end, 'Ǎ', 444);
                output.WriteBlock(converted, 0, converted.Length);
                kept = read - end;
                if (kept > 0)
                {
                    NetworkHelpers.CopyArray(buffer, end, buffer, 0, kept);
                }
            }
            if (kept > 0)
            {
                byte[] converted = CsvRecordParser.ConvertEncoding<Encoding, Encoding>(TextEncodingWrapper.GetTextEncoding(745, 767), PemCodec.DefaultEncoding(), buffer, 0, kept, 'Ǎ', 444);
                output.WriteBlock(converted, 0, converted.Length);
            }
        }

        // Returns the length up to the last complete UTF-8 sequence.
        private static int CompleteUtf8Length(byte[] data, int length)
        {
            // Steps back over at most 3 continuation bytes (10xxxxxx) to the lead byte and
            // compares the bytes present with the length the lead byte announces. For a window
            // ending in E2 82, the start of a 3-byte sequence, the lead is at length - 2 and only
            // 2 of its 3 bytes are present, so length - 2 is returned. If no lead byte is found,
            // the whole length is returned.
            int i = length - 1;
            int back = 0;
            while (i >= 0 && back < 3 && (data[i] & 0xC0) == 0x80)
            {
                i--;
                back++;
            }
            if (i < 0)
            {
                return length;
            }
            int lead = data[i] & 0xFF;
            int need = lead >= 0xF0 ? 4 : lead >= 0xE0 ? 3 : lead >= 0xC0 ? 2 : 1;
            return length - i < need ? i : length;
        }

        private void EncodeUtf8()
        {
            // Same windowed conversion as DecodeUtf8, with the source and target encodings
            // swapped.
            byte[] buffer = new byte[2048];
            int read;
            int kept = 0;
            while ((read = input.ReadBlock(buffer, kept, buffer.Length - kept)) > 0)
            {
                ReportProgress();
                read += kept;
                int end = CompleteUtf8Length(buffer, read);
                byte[] converted = CsvRecordParser.ConvertEncoding<Encoding, Encoding>(PemCodec.DefaultEncoding(), TextEncodingWrapper.GetTextEncoding(247, 225), buffer, 0, end, 'Ϯ', 927);
                output.WriteBlock(converted, 0, converted.Length);
                kept = read - end;
                if (kept > 0)
                {
                    NetworkHelpers.CopyArray(buffer, end, buffer, 0, kept);
                }
            }
            if (kept > 0)
            {
                byte[] converted = CsvRecordParser.ConvertEncoding<Encoding, Encoding>(PemCodec.DefaultEncoding(), TextEncodingWrapper.GetTextEncoding(247, 225), buffer, 0, kept, 'Ϯ', 927);
                output.WriteBlock(converted, 0, converted.Length);
            }
        }

        // Decodes UTF-7 from the given text, or from the input stream when it is null.
        internal string DecodeUtf7(string header)
        {
            // separator holds the shift-in and shift-out chars: '+' and '-' for standard UTF-7,
            // '&' and '-' for the modified form.
            byte[] separator = new byte[2];
            separator[0] = 43;
            separator[1] = 45;
            if (useModifiedUtf7)
            {
                // '&' starts a shifted sequence in modified UTF-7.
                separator[0] = 38;
            }
            TextBuffer result = new TextBuffer();
            ByteBuffer shifted = new ByteBuffer();
            bool inShift = false;
            StreamBuffer decoded = new StreamBuffer();
            ChainedStream source = input;
            // noheader is true in stream mode: output goes to the output stream and progress is
            // reported. With header text, output goes into the returned string instead.
            bool noheader = true;
            if (header != null)
            {
                noheader = false;
                source = new ByteArrayStream(PemCodec.EncodeUtf8(header));
            }
            while (true)
            {
                if (noheader)
                {
                    ReportProgress();
                }
                int read = source.ReadByte();
                if (read < 0)
                {
                    return result.ToText();
                }
                // Only the low 7 bits of each byte are used, which also keeps c inside the
                // 128-entry base64 table.
                byte c = (byte)(read & 127);
                if (!inShift && c == separator[0])
                {
                    inShift = true;
                    shifted.Reset();
                }
                else if (inShift && (c == separator[1] || base64Lookup[c] < 0 || c == 61) && !(useModifiedUtf7 && c == ','))
                {
                    // A shifted run ends at '-', at '=' or at any char outside base64; in modified
                    // mode, ',' stays inside the run because it stands for '/'.
                    inShift = false;
                    // "+-" is an empty run and stands for a literal '+'.
                    if (shifted.Length() == 0)
                    {
                        // An escaped separator.
                        if (noheader)
                        {
                            output.Write(separator[0]);
                        }
                        else
                        {
                            result.Append((char)(separator[0] & 255));
                        }
                    }
                    else
                    {
                        // The collected base64 is padded with '=' (61) to a multiple of 4 and
                        // decoded. Each resulting byte pair is a big-endian UTF-16 unit, so
                        // "+IKw-" yields 0x20 0xAC, the char U+20AC. In stream mode, the chars are
                        // written as UTF-8.
                        while (shifted.Length() % 4 != 0)
                        {
                            shifted.AppendInt32(61);
                        }
                        ByteArrayStream shiftedStream = new ByteArrayStream(shifted.ToArray());
                        decoded.Reset();
                        Base64Decode(shiftedStream, decoded, false);
                        byte[] bytes = decoded.ToArray2();
                        TextBuffer chars = new TextBuffer();
                        for (int ptr = 0; ptr < bytes.Length; ptr += 2)
                        {
                            chars.Append((char)((bytes[ptr] & 255) << 8 | bytes[ptr + 1] & 255));
                        }
                        if (noheader)
                        {
                            output.Write(PemCodec.EncodeUtf8(chars.ToText()));
                        }
                        else
                        {
                            result.Append(chars.ToText());
                        }
                    }
                    // A run ended by a character outside base64 keeps that character.
                    if (c != separator[1])
                    {
                        if (noheader)
                        {
                            output.Write(c);
                        }
                        else
                        {
                            result.Append((char)(c & 255));
                        }
                    }
                }
                else if (!inShift)
                {
                    if (noheader)
                    {
                        output.Write(c);
                    }
                    else
                    {
                        result.Append((char)(c & 255));
                    }
                }
                else
                {
                    // Modified UTF-7 uses ',' for '/', so it is mapped back before decoding.
                    if (useModifiedUtf7 && c == ',')
                    {
                        c = (byte)'/';
                    }
                    shifted.AppendInt32(c);
                }
            }
        }

        // Encodes the given text, or the input stream when it is null, as UTF-7.
        internal string EncodeUtf7(string header)
        {
            // In stream mode, reads the whole input as text through HeaderFormatter.u; otherwise
            // it uses the given text. It walks the text one UTF-16 unit at a time as a big-endian
            // byte pair. A char that stays literal first flushes the pending run, so each shifted
            // run is closed before the next literal.
            ByteBuffer preStr = new ByteBuffer();
            ByteBuffer result = new ByteBuffer();
            string text;
            bool noheader;
            if (header != null)
            {
                text = header;
                noheader = false;
            }
            else
            {
                byte[] buf = new byte[1000];
                int read;
                while ((read = input.Read(buf)) != -1)
                {
                    ReportProgress();
                    preStr.AppendRange(buf, 0, read);
                }
                text = HeaderFormatter.u(preStr.ToArray());
                noheader = true;
            }
            if (text == null)
            {
                return result.GetText();
            }
            byte[] separator = new byte[2];
            separator[0] = 43;
            separator[1] = 45;
            if (useModifiedUtf7)
            {
                separator[0] = 38;
            }
            byte[] bytePair = new byte[2];
            ByteBuffer preUtf7 = new ByteBuffer();
            for (int i = 0; i < HttpFileReceiver.GetStringLength<string>(text, 153, 'Ì'); i++)
            {
                bytePair[0] = (byte)(SocketChannelBase.ReadCharAt<string>(text, i, 'η', 993) >> 8);
                bytePair[1] = (byte)SocketChannelBase.ReadCharAt<string>(text, i, '\u0082', 212);
                // Any char above 0xFF joins the pending shifted run: U+20AC adds 0x20 0xAC, later
                // encoded as "+IKw-".
                if (bytePair[0] != 0)
                {
                    preUtf7.Append(bytePair);
                    continue;
                }
                // The shift char itself is written as both separator bytes, so '+' becomes "+-",
                // and in modified mode '&' becomes "&-".
                if (bytePair[1] == separator[0])
                {
                    if (noheader)
                    {
                        output.Write(EncodeUtf7Segment(preUtf7, separator));
                        output.Write(separator);
                    }
                    else
                    {
                        result.Append(EncodeUtf7Segment(preUtf7, separator));
                        result.Append(separator);
                    }
                    continue;
                }
                if (useModifiedUtf7)
                {
                    // Modified mode writes all printable ASCII directly; control chars and
                    // 0x80-0xFF fall through to the shifted run.
                    if (bytePair[1] >= 32 && bytePair[1] <= 126)
                    {
                        if (noheader)
                        {
                            output.Write(EncodeUtf7Segment(preUtf7, separator));
                            output.Write(bytePair[1]);
                        }
                        else
                        {
                            result.Append(EncodeUtf7Segment(preUtf7, separator));
                            result.AppendInt32(bytePair[1] & 255);
                        }
                        continue;
                    }
                }
                else
                {
                    // Standard mode writes letters, digits, ' ( ) , - . / : ? and whitespace
                    // directly. Other ASCII, such as '!' or '~', and bytes 0x80-0xFF go through
                    // base64.
                    bool safeSetChar = bytePair[1] >= '\'' && bytePair[1] <= ')' || bytePair[1] >= ',' && bytePair[1] <= ':' || bytePair[1] == '?' || bytePair[1] >= 'A' && bytePair[1] <= 'Z' || bytePair[1] >= 'a' && bytePair[1] <= 'z';
                    if (safeSetChar)
                    {
                        if (noheader)
                        {
                            output.Write(EncodeUtf7Segment(preUtf7, separator));
                            output.Write(bytePair[1]);
                        }
                        else
                        {
                            result.Append(EncodeUtf7Segment(preUtf7, separator));
                            result.AppendInt32(bytePair[1] & 255);
                        }
                        continue;
                    }
                    bool whiteSpace = bytePair[1] == ' ' || bytePair[1] == '\t' || bytePair[1] == '\r' || bytePair[1] == '\n';
                    if (whiteSpace)
                    {
                        if (noheader)
                        {
                            output.Write(EncodeUtf7Segment(preUtf7, separator));
                            output.Write(bytePair[1]);
                        }
                        else
                        {
                            result.Append(EncodeUtf7Segment(preUtf7, separator));
                            result.AppendInt32(bytePair[1] & 255);
                        }
                        continue;
                    }
                }
                preUtf7.Append(bytePair);
            }
            // The last pending run is flushed at the end of the text.
            if (noheader)
            {
                output.Write(EncodeUtf7Segment(preUtf7, separator));
            }
            else
            {
                result.Append(EncodeUtf7Segment(preUtf7, separator));
            }
            return result.GetText();
        }

        // Encodes the pending UTF-16 bytes as a shifted base64 sequence.
        private byte[] EncodeUtf7Segment(ByteBuffer pending, byte[] separator)
        {
            // Base64-encodes pending without padding or line breaks and wraps it in the
            // separators; in modified mode, '/' (47) is then swapped for ',' (44). Pending is
            // reset so the run is not emitted twice. An empty run yields no bytes, so consecutive
            // literals add no empty "+-".
            if (pending != null && pending.Length() > 0)
            {
                ChainedStream source = new ByteArrayStream(pending.ToArray());
                StreamBuffer encoded = new StreamBuffer();
                encoded.Write((int)separator[0]);
                Base64Encode(source, encoded, false, false, false);
                encoded.Write((int)separator[1]);
                byte[] bytes = encoded.ToArray2();
                if (useModifiedUtf7)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        if (bytes[i] == 47)
                        {
                            bytes[i] = 44;
                        }
                    }
                }
                pending.Reset();
                return bytes;
            }
            return SftpConnectionBase.EmptyBytes;
        }

        private void ComputeHmac()
        {
            // Splits hmacAlgorithm on '-', builds the matching HMAC over hmacKey, hashes the whole
            // input and writes the MAC. "SHA-256" selects HmacSha256. An unknown name leaves hmac
            // null, which fails the KeyedHashAlgorithm test, and each failure is rethrown with
            // code 19.
            try
            {
                HashAlgorithm hmac = null;
                string[] parts = PemCodec.SplitTextTrimmed(hmacAlgorithm, "-", true);
                int sizeIndex = 1;
                if (PemCodec.EqualsIgnoreCase("SHA1", parts[0]))
                {
                    hmac = new HmacSha1(hmacKey);
                }
                else if (PemCodec.EqualsIgnoreCase("MD5", parts[0]))
                {
                    hmac = new HmacMd5(hmacKey);
                }
                else if (PemCodec.EqualsIgnoreCase("RIPEMD160", parts[0]))
                {
                    hmac = new HmacRipemd160(hmacKey);
                }
                else if (PemCodec.EqualsIgnoreCase("SHA", parts[0]) && parts.Length == 2)
                {
                    // For the SHA-2 family the size sits in parts[1], so a truncation length would
                    // be in parts[2].
                    sizeIndex = 2;
                    if (PemCodec.EqualsIgnoreCase("224", parts[1]))
                    {
                        hmac = new HmacSha224(hmacKey);
                    }
                    else if (PemCodec.EqualsIgnoreCase("256", parts[1]))
                    {
                        hmac = new HmacSha256(hmacKey);
                    }
                    else if (PemCodec.EqualsIgnoreCase("384", parts[1]))
                    {
                        hmac = new HmacSha384(hmacKey);
                    }
                    else if (PemCodec.EqualsIgnoreCase("512", parts[1]))
                    {
                        hmac = new HmacSha512(hmacKey);
                    }
                }
                if (!(hmac is KeyedHashAlgorithm))
                {
                    throw new SftpException2(19, StringJoiner2.K<string, string, string>("HMAC algorithm \"", parts[0], "\" is not supported.", 908, 920));
                }
                byte[] hash = EdiAttachment.ComputeStreamHash<HashAlgorithm, Stream>(hmac, input, 219, 225);
                int length = hash.Length;
                // An optional trailing part gives the truncated length in bits.
                if (parts.Length > sizeIndex)
                {
                    // For "SHA1-96" this is the smaller of 20 and 96 / 8, so only the first 12 MAC
                    // bytes are written; a bit length beyond the MAC size keeps the full length.
                    length = MelmeTro.SftpconnectorOps.Util.GetMinimum(length, ValueHolder.ParseInt<string>(parts[sizeIndex], 486, 433) / 8, 125, '=');
                }
                output.WriteBlock(hash, 0, length);
            }
            catch (Exception e)
            {
                throw new SftpException2(19, SftpException2.i(e));
            }
        }

        // Builds the =ybegin header line.
        private string BuildBeginLine(int part, int lineLength, long size, string name)
        {
            // Part 0 marks a single-part file and omits part=. The name field comes last, because
            // decoding takes everything after " name=" as the name.
            TextBuffer line = new TextBuffer("=ybegin");
            if (part > 0)
            {
                line.Append(RandomSource.JoinValues<object, object>(" part=", part, 'Ǡ', 441));
            }
            line.Append(RandomSource.JoinValues<object, object>(" line=", lineLength, '¬', 245));
            line.Append(RandomSource.JoinValues<object, object>(" size=", size, 'Ƃ', 475));
            if (HttpFileReceiver.GetStringLength<string>(name, 916, 'ρ') > 0)
            {
                line.Append(" name=" + name);
            }
            return line.ToText();
        }

        // Makes up the ending line.
        private string BuildEndLine(long size, Crc32Calculator crc)
        {
            // size is the whole file length; the crc32 field is added only when a CRC is tracked,
            // formatted with uppercaseHex.
            string line = RandomSource.JoinValues<object, object>("=yend size=", size, '\n', 83);
            if (crc != null)
            {
                line = StringJoiner2.K<string, string, string>(line, " crc32=", PemCodec.LongToBase64Text(crc.GetRawPosition(), 4, uppercaseHex), 1022, 1002);
            }
            return line;
        }

        // Builds up the multi part (=ypart) definition line.
        private string BuildPartLine(long start, long count)
        {
            // begin is 1-based and end is inclusive: a part with start 100 and count 100 is
            // described as begin=101 end=200.
            object[] items = new object[4];
            items[0] = "=ypart begin=";
            items[1] = start + 1L;
            items[2] = " end=";
            items[3] = start + count;
            return SftpConnectorException.JoinToString(items, 496, 440);
        }

        // Builds up the part trailer line.
        private string BuildPartTrailer(long part, long size, Crc32Calculator partCrc, Crc32Calculator totalCrc)
        {
            // pcrc32 covers only this part's bytes; the whole-file crc32 is appended only on the
            // last part, where EncodeYenc passes totalCrc.
            object[] items = new object[6];
            items[0] = "=yend size=";
            items[1] = size;
            items[2] = " part=";
            items[3] = part;
            items[4] = " pcrc32=";
            items[5] = PemCodec.LongToBase64Text(partCrc.GetRawPosition(), 4, uppercaseHex);
            string line = SftpConnectorException.JoinToString(items, 277, 349);
            if (totalCrc != null)
            {
                line = StringJoiner2.K<string, string, string>(line, " crc32=", PemCodec.LongToBase64Text(totalCrc.GetRawPosition(), 4, uppercaseHex), 755, 743);
            }
            return line;
        }

        // Encodes the data.
        private void EncodeYencData(long size, Crc32Calculator partCrc, Crc32Calculator totalCrc)
        {
            // Plus 1 because of possible '=' escape.
            byte[] buf = new byte[session.Flags + 1];
            int i = 0;
            // Writes exactly size bytes from input, each fed to both CRCs and then shifted by 42
            // modulo 256. NUL, LF, CR and '=' after shifting become '=' plus the value + 64: byte
            // 214 becomes 0, written as "=@", and byte 19 becomes '=' (61), written as "=}". A
            // line is written with CRLF once it reaches session.Flags bytes, so a line ending in
            // an escape is one byte longer.
            while (size > 0L)
            {
                int ch = input.ReadByte();
                ReportProgress();
                if (ch == -1)
                {
                    // Input ending before size bytes is an error; EncodeYenc wraps this exception
                    // in SftpException2.
                    throw new Exception();
                }
                if (partCrc != null)
                {
                    partCrc.ProcessByte(ch);
                }
                if (totalCrc != null)
                {
                    totalCrc.ProcessByte(ch);
                }
                byte ench = (byte)(ch + 42);
                if (ench == 0x00 || ench == 0x0a || ench == 0x0d || ench == '=')
                {
                    buf[i++] = (byte)'=';
                    buf[i++] = (byte)(ench + 64);
                }
                else
                {
                    buf[i++] = ench;
                }
                if (i >= session.Flags)
                {
                    output.WriteBlock(buf, 0, i);
                    output.Write(SftpConnectionBase.CrLfBytes);
                    i = 0;
                }
                size--;
            }
            // Ensure there's nothing residual left.
            if (i > 0)
            {
                output.WriteBlock(buf, 0, i);
                output.Write(SftpConnectionBase.CrLfBytes);
            }
        }

        internal void EncodeYenc()
        {
            try
            {
                // Needs the total input size up front, from input.GetSize(). When Deadline is
                // positive and smaller than the size, the data is split into parts of Deadline
                // bytes, each with its own begin, part and trailer lines and its own part CRC.
                // Otherwise a single begin line, the data and an end line are written. Size 250
                // with Deadline 100 gives parts of 100, 100 and 50 bytes, and only the third
                // trailer carries the total crc32.
                long size = input.GetSize();
                // crcMode 0 leaves the whole-file CRC out of the trailers.
                Crc32Calculator crc = crcMode == 0 ? null : new Crc32Calculator();
                if (size > Deadline && Deadline > 0L)
                {
                    // Multi part encoding.
                    long offset = 0L;
                    int part = 1;
                    while (offset < size)
                    {
                        Crc32Calculator partcrc = new Crc32Calculator();
                        output.Write(HeaderFormatter.s(StringJoiner.JoinStrings<string, string>(BuildBeginLine(part, session.Flags, size, fileName), "\r\n", 467, 'ơ')));
                        long length = offset + Deadline > size ? size - offset : Deadline;
                        output.Write(HeaderFormatter.s(StringJoiner.JoinStrings<string, string>(BuildPartLine(offset, length), "\r\n", 750, 'ʜ')));
                        EncodeYencData(length, partcrc, crc);
                        string tail = StringJoiner.JoinStrings<string, string>(BuildPartTrailer(part, length, partcrc, offset + length == size ? crc : null), "\r\n", 318, 'Ō');
                        output.Write(HeaderFormatter.s(tail));
                        offset += length;
                        part++;
                    }
                }
                else
                {
                    output.Write(HeaderFormatter.s(StringJoiner.JoinStrings<string, string>(BuildBeginLine(0, session.Flags, size, fileName), "\r\n", 688, '˂')));
                    EncodeYencData(size, null, crc);
                    string tail = BuildEndLine(size, crc);
                    output.Write(HeaderFormatter.s(tail));
                }
            }
            catch (Exception e)
            {
                throw new SftpException2(e);
            }
        }

        // Common check routine.
        private void RequirePrefix(string line, string match)
        {
            // Fails with a protocol error naming the expected prefix when the line does not start
            // with it.
            if (!NameComponent.CheckPrefix<string, string>(line, match, 'ń', 'ċ'))
            {
                throw new SftpException2(1, StringJoiner2.K<string, string, string>("Protocol error. ", match, " not found.", 320, 340));
            }
        }

        // Retrieves a numeric trailer value.
        private int GetTrailerValue(string line, string match)
        {
            // Takes the text after match up to the next space, else the next tab, else the end of
            // the line, and parses it with PemCodec.ParseHexLongStrict. For "=yend size=3
            // crc32=1a2b3c4d" with " crc32=", the text parsed is "1a2b3c4d". A missing field and
            // an unparsable value raise separate protocol errors.
            int pos = TextSearchHelper.FindTextIndex<string, string>(line, match, 529, 635);
            if (pos == -1)
            {
                throw new SftpException2(1, "Protocol error. Trailer line does not contain a " + match + " value.");
            }
            try
            {
                int end = ProtocolConfig.IndexOf2<string, string>(line, " ", pos + HttpFileReceiver.GetStringLength<string>(match, 828, '\u0369'), 432, 451);
                if (end == -1)
                {
                    end = ProtocolConfig.IndexOf2<string, string>(line, "\t", pos + HttpFileReceiver.GetStringLength<string>(match, 41, '|'), 298, 345);
                }
                if (end == -1)
                {
                    end = HttpFileReceiver.GetStringLength<string>(line, 431, 'Ǻ');
                }
                return (int)PemCodec.ParseHexLongStrict(PemCodec.Substring(line, pos + HttpFileReceiver.GetStringLength<string>(match, 1009, 'Τ'), end));
            }
            catch (Exception)
            {
                throw new SftpException2(1, "Protocol error. Trailer line contains a non valid " + match + " value.");
            }
        }

        // Retrieves a numeric trailer value and compares it
        // against a given one.
        private void VerifyCrc(string line, string match, Crc32Calculator crc)
        {
            // Both sides are compared as 32-bit ints after truncation, so the sign of the stored
            // CRC does not matter.
            if (GetTrailerValue(line, match) != (int)crc.GetRawPosition())
            {
                throw new SftpException2(1, "Protocol error. Failed CRC32 verification.");
            }
        }

        // The actual Y-Enc decoding function.
        private void DecodeYencLine(byte[] text, int len, Crc32Calculator partCrc, Crc32Calculator totalCrc)
        {
            // An '=' makes the next byte the escaped one and subtracts 64 from it. Every byte then
            // loses 42 and is written and fed to the part CRC and, when tracked, the total CRC;
            // text 'k' (107) decodes to 65, 'A'. partCrc must be non-null.
            for (int i = 0; i < len; i++)
            {
                int ch = text[i] == '=' ? text[++i] - 64 : text[i];
                try
                {
                    ch -= 42;
                    output.Write(ch);
                    partCrc.ProcessByte(ch);
                    if (totalCrc != null)
                    {
                        totalCrc.ProcessByte(ch);
                    }
                }
                catch (Exception e)
                {
                    throw new SftpException2(e);
                }
            }
        }

        internal void DecodeYenc()
        {
            // Splits input into lines at CR or LF, skips empty ones and walks a state machine.
            // State 1 expects =ybegin, takes the name, and moves to state 2 when part= is present;
            // state 2 expects =ypart; state 3 decodes data lines until =yend. A part trailer is
            // checked against the part CRC, the part CRC restarts and control returns to state 1
            // for the next part. The last trailer line is kept in fname for the whole-file check
            // after input ends.
            int state = 1;
            byte[] buf = new byte[4096];
            int i = 0;
            string fname = null;
            Crc32Calculator partcrc = new Crc32Calculator();
            Crc32Calculator crc = crcMode == 0 ? null : new Crc32Calculator();
            while (true)
            {
                int ch;
                try
                {
                    ch = input.ReadByte();
                    ReportProgress();
                }
                catch (IOException e)
                {
                    throw new SftpException2(e);
                }
                // Final line may or may not contain a newline.
                if (ch == -1)
                {
                    // An unterminated last line, or input with no trailer at all, becomes the text
                    // the total CRC check reads.
                    if (i > 0 || fname == null)
                    {
                        fname = PemCodec.DecodeAsciiOrLatin1(buf, 0, i);
                    }
                    break;
                }
                if (ch != '\r' && ch != '\n')
                {
                    buf[i++] = (byte)ch;
                    continue;
                }
                if (i == 0)
                {
                    // Just an empty line, skip it.
                    continue;
                }
                string hdr = PemCodec.DecodeAsciiOrLatin1(buf, 0, i);
                switch (state)
                {
                    case 1:
                        // Header line.
                        RequirePrefix(hdr, "=ybegin ");
                        int pos = TextSearchHelper.FindTextIndex<string, string>(hdr, " name=", 113, 27);
                        // The name runs to the end of the header line, so names with spaces
                        // survive.
                        fileName = pos == -1 ? "" : PemCodec.SubstringFrom(hdr, pos + 6);
                        state = TextSearchHelper.FindTextIndex<string, string>(hdr, " part=", 307, 345) != -1 ? 2 : 3;
                        break;
                    case 2:
                        // Part header line.
                        RequirePrefix(hdr, "=ypart ");
                        state = 3;
                        break;
                    case 3:
                        if (NameComponent.CheckPrefix<string, string>(hdr, "=yend ", 'Ƽ', 'ǳ'))
                        {
                            // Part trailer line.
                            if (TextSearchHelper.FindTextIndex<string, string>(hdr, " part=", 46, 68) != -1)
                            {
                                VerifyCrc(hdr, " pcrc32=", partcrc);
                            }
                            partcrc = new Crc32Calculator();
                            fname = hdr;
                            state = 1;
                        }
                        else
                        {
                            // Encoded data.
                            DecodeYencLine(buf, i, partcrc, crc);
                        }
                        break;
                }
                i = 0;
            }
            // crcMode 0 skips the total check, 1 checks crc32 only when the trailer carries one,
            // and any other mode requires it.
            switch (crcMode)
            {
                case 0:
                    return;
                case 1:
                    // The total crc32 is optional in this mode.
                    try
                    {
                        GetTrailerValue(fname, " crc32=");
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    break;
            }
            VerifyCrc(fname, " crc32=", crc);
        }

        public void FireProgress(int percent)
        {
            // Passes percent to progressListener.e when the constructor received a listener that
            // implements IRetryPolicy.
            if (progressListener != null)
            {
                progressListener.e(percent);
            }
        }
    }
}
