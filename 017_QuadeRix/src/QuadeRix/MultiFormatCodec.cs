/*
 * Converts data between plain and encoded forms (base64, base64url, base32, uuencode, yEnc,
 * quoted-printable, percent-encoding, hex, HTML entities, UTF-7 and charset conversions) and
 * computes MD5, SHA1 and HMAC digests, one streamed operation at a time. Callers set Mode, sources
 * and sinks, then call GetSyncObject to decode or GetTimeoutValue to encode. Both reach Run, which
 * marks the instance busy, chooses input and output streams and dispatches on Mode. The routines
 * share activeStream, outputStream and the line buffers, and report progress through
 * UpdateProgress. Memory results land in decodedData or encodedData, and streams the instance
 * opened are closed afterwards.
 */
using System;
using System.IO;

namespace QuadeRix {
    /// <summary>
    /// Uses several members of ExpectSession: the syncObject lock for the busy check, and the flag
    /// base.E, which Run sets while the output is a file it opened and clears when done. It also
    /// uses the timeoutWaiter text converter in the HTML, UTF-7 and yEnc routines, and OnResult for
    /// non-fatal notices.
    /// </summary>
    internal class MultiFormatCodec : ExpectSession {
        /// <summary>
        /// Values for Mode; Run maps each one to one routine per direction. Decoding throws
        /// UnsupportedFormatCode for FormatMd5, FormatSha1, FormatHmac and FormatReserved, so the
        /// digest formats run only when encoding.
        /// </summary>
        internal const int FormatUuencode = 0;
        internal const int FormatBase64 = 1;
        internal const int FormatQuotedPrintable = 2;
        internal const int FormatUrl = 3;
        internal const int FormatJis = 4;
        internal const int FormatYenc = 5;
        internal const int FormatMd5 = 6;
        internal const int FormatSha1 = 7;
        internal const int FormatHex = 8;
        internal const int FormatHtml = 9;
        internal const int FormatHmac = 10;
        internal const int FormatCharset = 11;
        internal const int FormatUtf7 = 12;
        internal const int FormatBase32 = 13;
        internal const int FormatBase64Url = 14;
        internal const int FormatReserved = 15;
        /// <summary>
        /// Values for blockSize that govern yEnc checksums. CrcNone turns off the whole-data CRC
        /// when encoding and the final crc32 check when decoding. CrcOptional checks crc32 only if
        /// the last trailer carries one. Any other value, such as the default CrcRequired, demands
        /// it. Per-part pcrc32 values are written and checked in every mode.
        /// </summary>
        internal const int CrcNone = 0;
        internal const int CrcOptional = 1;
        internal const int CrcRequired = 2;
        public const int ModeValueOne = 1;
        public const int ModeValueThree = 3;
        public const int ModeValueFour = 4;
        public const int ModeValueFive = 5;
        public const int ModeValueSix = 6;
        public const int ConvertHexPair = 7;
        public const int ModeValueEight = 8;
        public const int ModeValueNine = 9;
        public const int ModeValueTen = 10;
        /// <summary>
        /// Result codes. UnsupportedFormatCode is thrown for a format with no decoder and for HMAC
        /// failures. AvailableNotSupportedCode is passed to OnResult when the input cannot report
        /// its size. InvalidCharCode is thrown by strict base64 decoding.
        /// </summary>
        public const int UnsupportedFormatCode = 19;
        public const int AvailableNotSupportedCode = 20;
        public const int InvalidCharCode = 26;

        /// <summary>
        /// Operation selectors for Run. Run stores the value in busyState, so BusyDecoding and
        /// BusyEncoding equal OpDecode and OpEncode, and GetBusyState reports which one is running.
        /// </summary>
        private const int OpDecode = 1;
        private const int OpEncode = 2;
        private const int OpOther = 3;

        /// <summary>
        /// Algorithm names that ComputeHash hands to CreateHashAlgorithm; Run uses HashMd5 for
        /// FormatMd5 and HashSha1 for FormatSha1.
        /// </summary>
        private const string HashMd5 = "MD5";
        private const string HashSha1 = "SHA1";
        private const string HashSha = "SHA";
        private const string HashRipemd160 = "RIPEMD160";

        private const int BusyNone = 0;
        private const int BusyDecoding = 1;
        private const int BusyEncoding = 2;
        /// <summary>
        /// States of the header parser in ReadYencHeader: find "begin ", then read the mode up to a
        /// space, then read the name up to a line feed.
        /// </summary>
        private const int HeaderSeekBegin = 1;
        private const int HeaderReadMode = 2;
        private const int HeaderReadName = 3;

        /// <summary>
        /// Zero while idle, otherwise the operation passed to Run. It is set under syncObject, so a
        /// second Run fails with code 9, and it is reset in Run's finally block.
        /// </summary>
        private int busyState;
        /// <summary>
        /// Set by Run to the caller stream or to a source it opened, and nulled by CloseStreams.
        /// The codec routines read from it, and UpdateProgress measures how much of it remains.
        /// </summary>
        internal StreamWrapper activeStream; // input stream
        /// <summary>
        /// Set by Run in the same way as activeStream; each routine writes its whole result here.
        /// </summary>
        internal StreamWrapper outputStream; // output stream
        /// <summary>
        /// When false, UpdateProgress reports nothing, though Run still sends the initial step 0
        /// whenever progressStep is nonzero.
        /// </summary>
        private bool handleProgress;
        /// <summary>
        /// Checked by OpenOutputFile, which refuses an existing file with code 8 unless this is
        /// true, and passed on to RollingFileWriter; SetColumnStrIncluded sets it.
        /// </summary>
        private bool overwrite;
        protected internal int Mode;
        /// <summary>
        /// Name used in uuencode and yEnc headers. Uuencode decoding replaces it with the header
        /// name, which is joined onto the previous value when that value ends in
        /// SessionBase.backslashText. yEnc decoding replaces it with the text after " name=".
        /// </summary>
        private string fileName;
        /// <summary>
        /// Encoded bytes. They are the input for decoding when no stream or Title file is given,
        /// and the result of encoding when output goes to memory.
        /// </summary>
        private byte[] encodedData;
        /// <summary>
        /// Plain bytes. They are the input for encoding when no stream is set and no file exists at
        /// Tag, and the result of decoding when output goes to memory.
        /// </summary>
        private byte[] decodedData;
        /// <summary>
        /// True only for streams Run opened itself; CloseStreams closes just those, so caller
        /// streams stay open.
        /// </summary>
        private bool ownsInput;
        private bool ownsOutput;
        /// <summary>
        /// Characters per base64 line. Base64EncodeStream counts four characters per 3-byte group
        /// and breaks the line when the count equals this value, so the default 76 gives 19 groups
        /// per line.
        /// </summary>
        private int base64LineLength;
        private bool flagA;
        /// <summary>
        /// Index into lineBuffers of the buffer outputLine points at; FlushQpLine toggles it
        /// between 0 and 1.
        /// </summary>
        internal int bufferIndex;
        /// <summary>
        /// Read cursor into inputChunk shared by the uuencode routines; it stays -1 until one of
        /// them sets it.
        /// </summary>
        internal int bufferPosition;
        /// <summary>
        /// Write cursor into outputLine shared by the uuencode and quoted-printable routines;
        /// DecodeQuotedPrintable resets it to 0 before use.
        /// </summary>
        internal int outputCount;
        /// <summary>
        /// Two 100-byte line buffers. A full uuencode line needs 63 bytes (length character, 60
        /// data characters, CR LF), and a quoted-printable line stays under 100 bytes. FlushQpLine
        /// swaps the two buffers to carry a line's tail into the next line.
        /// </summary>
        internal byte[][] lineBuffers;
        /// <summary>
        /// 63-byte window. ReadChunkText fills it while the uuencode header is parsed, and
        /// DecodeBinHex then reads it line by line. EncodeBinHex reads 45-byte blocks into it and
        /// uses the two bytes after the data as zero padding.
        /// </summary>
        internal byte[] inputChunk;
        /// <summary>
        /// Buffer the current output line is built in; it starts as lineBuffers[0].
        /// </summary>
        internal byte[] outputLine;
        /// <summary>
        /// Selects '&amp;' instead of '+' as the UTF-7 shift character, and ',' instead of '/'
        /// inside the base64 runs.
        /// </summary>
        private bool useModifiedUtf7;
        /// <summary>
        /// When true, base64 decoding throws on characters outside the alphabet other than CR, LF,
        /// space and tab; when false, it skips them.
        /// </summary>
        private bool requireBase64Chars;
        /// <summary>
        /// Extra characters that EncodeQuotedPrintable writes unescaped, in addition to those
        /// marked in escapeMap; the constructor sets it.
        /// </summary>
        private string urlUnreservedChars;
        /// <summary>
        /// Enables line breaks in standard base64 output; url-safe output never breaks.
        /// </summary>
        private bool base64LineBreak;
        /// <summary>
        /// Indexed by character code minus 32 for codes 32 to 127. A true entry lets
        /// EncodeQuotedPrintable write that character as it is instead of %XX. Change it through
        /// SetEscapeChar or SetEscapeMap.
        /// </summary>
        internal bool[] escapeMap;
        /// <summary>
        /// Chooses upper- or lower-case digits for percent escapes, hex output and yEnc CRC fields;
        /// quoted-printable escapes always use upper case.
        /// </summary>
        private bool upperCaseHex;
        /// <summary>
        /// Holds most options and sources. Data is the HMAC key, EncodingName the HMAC algorithm,
        /// Label the uuencode mode text, and Title and Tag the encoded and decoded file paths.
        /// FirstMarker and SecondMarker are the caller streams, MaxLength the input size for
        /// progress, StartOffset the rolling-output size limit, EndOffset the yEnc part size,
        /// IsEnabled the extended-hex base32 switch, and Flags the progress sink.
        /// </summary>
        private ByteBuffer6.BufferOptions settings;
        /// <summary>
        /// Percent interval between progress events; 0 turns progress reporting off.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// Multiplier of progressStep for the next percent to report; Run resets it to 1.
        /// </summary>
        private int progressCounter;
        /// <summary>
        /// Maximum characters per yEnc output line, also written as line= in the header.
        /// </summary>
        private int lineBreakSize;
        /// <summary>
        /// CRC mode for yEnc: CrcNone, CrcOptional or CrcRequired.
        /// </summary>
        private int blockSize;
        /// <summary>
        /// Count returned by GetOutputCount. It comes from FileStreamReader.GetFileIndex after a
        /// decode from a Title file, or from RollingFileWriter.ToArray after an encode to a Title
        /// file.
        /// </summary>
        private int decodedCount;

        /// <summary>
        /// progressSink receives progress events only if it implements ILengthWriter; session goes
        /// to the base class. Every field gets its default before the shared tables are checked.
        /// </summary>
        public MultiFormatCodec(object progressSink, object session)
            : base(session) {
            this.settings = new ByteBuffer6.BufferOptions();
            settings.Data = SessionBase.emptyBytes;
            settings.EncodingName = "SHA1";
            this.busyState = BusyNone;
            this.activeStream = null;
            this.outputStream = null;
            progressStep = 1;
            this.progressCounter = 1;
            settings.MaxLength = 0;
            this.handleProgress = true;
            overwrite = false;
            Mode = 0;
            fileName = "";
            settings.Label = "755";
            encodedData = SessionBase.emptyBytes;
            decodedData = SessionBase.emptyBytes;
            settings.Title = "";
            settings.Tag = "";
            settings.FirstMarker = null;
            settings.SecondMarker = null;
            ownsInput = false;
            ownsOutput = false;
            base.E = false;
            base64LineLength = 76;
            flagA = false;
            settings.StartOffset = 0L;
            bufferIndex = 0;
            // The -1 cursors mean no uuencode line is in progress.
            this.bufferPosition = -1;
            outputCount = -1;
            lineBuffers = null;
            inputChunk = null;
            outputLine = null;
            settings.EndOffset = 0L;
            // Defaults are yEnc lines of 128 characters and CrcRequired checking.
            this.lineBreakSize = 128;
            this.blockSize = 2;
            this.decodedCount = 0;
            useModifiedUtf7 = false;
            settings.IsEnabled = false;
            this.requireBase64Chars = true;
            urlUnreservedChars = "";
            settings.Flags = null;
            base64LineBreak = true;
            // The first entry stands for the space character, matching the c - ' ' indexing in
            // SetEscapeChar.
            escapeMap = new bool[] {
                false, false, false, false, false, false, false, false, false, false,
                false, false, false, true, true, false, true, true, true, true,
                true, true, true, true, true, true, false, false, false, false,
                false, false, false, true, true, true, true, true, true, true,
                true, true, true, true, true, true, true, true, true, true,
                true, true, true, true, true, true, true, true, true, false,
                false, false, false, true, false, true, true, true, true, true,
                true, true, true, true, true, true, true, true, true, true,
                true, true, true, true, true, true, true, true, true, true,
                true, false, false, false, false, false
            };
            upperCaseHex = false;

            // Any other sink type leaves Flags null, so ReportProgressStep does nothing.
            if (progressSink is ILengthWriter) {
                settings.Flags = (ILengthWriter)progressSink;
            }

            lineBuffers = new byte[2][];
            lineBuffers[0] = new byte[100];
            lineBuffers[1] = new byte[100];

            inputChunk = new byte[63];
            // outputLine starts as the first buffer because bufferIndex is 0.
            outputLine = lineBuffers[bufferIndex];

            // The static alphabet and lookup tables are filled by the first constructor call; a
            // refill would mark every entry unknown for a moment under another thread's decoder.
            lock (base64Alphabet) { if (base64Lookup['='] != 99) InitDecodeTables(); }

            // EncodeQuotedPrintable adds these two characters to those already marked in
            // escapeMap.
            SetUrlUnreservedChars("@*");
        }

        /// <summary>
        /// Named configuration options. When option.IsValueRequest() is true the call is a query and returns the
        /// current value as text. Otherwise it sets the value and returns an empty string. Unknown
        /// names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            if (option.Is("MaxFileSize")) {
                if (option.IsValueRequest()) {
                    // MaxFileSize maps to settings.StartOffset, the size limit given to
                    // RollingFileWriter.
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetMaxFileSize(), 485, 488);
                }
                SetMaxFileSize(option.AsLong());
            }
            else if (option.Is("HMACKey")) {
                if (option.IsValueRequest()) {
                    return GetHmacKey();
                }
                // A key starting with 0x is stored as the bytes its hex digits spell; see
                // SetHmacKey.
                SetHmacKey(option.AsString());
            }
            else if (option.Is("HMACAlgorithm")) {
                if (option.IsValueRequest()) {
                    return GetHmacAlgorithm();
                }
                SetHmacAlgorithm(option.AsString());
            }
            else if (option.Is("Base64LineLength")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetLineLength(), 589, 576);
                }
                SetLineLength(option.AsInt());
            }
            else if (option.Is("Base64LineBreak")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetBase64LineBreak(), 195, 206);
                }
                SetBase64LineBreak(option.AsBool());
            }
            else if (option.Is("UseModifiedUTF7")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetUseModifiedUtf7(), 137, 132);
                }
                SetUseModifiedUtf7(option.AsBool());
            }
            else if (option.Is("UseExtendedHexBase32")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetUseExtendedHexBase32(), 692, 697);
                }
                SetUseExtendedHexBase32(option.AsBool());
            }
            else if (option.Is("RequireBase64Chars")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetRequireBase64Chars(), 152, 149);
                }
                SetRequireBase64Chars(option.AsBool());
            }
            else if (option.Is("HandleProgress")) {
                if (option.IsValueRequest()) {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", handleProgress, 337, 348);
                }
                // Sets the field directly, the same as SetHandleProgress.
                handleProgress = option.AsBool();
            }
            else if (option.Is("URLUnreservedChars")) {
                if (option.IsValueRequest()) {
                    return GetUrlUnreservedChars();
                }
                SetUrlUnreservedChars(option.AsString());
            }
            else {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        // ==========================================
        // public methods
        /// <summary>
        /// Clears the streams, files and data buffers.
        /// </summary>
        public void GetSignatureAlgorithm() {
            // Drops the caller streams, both in-memory buffers and both file paths, so sources and
            // sinks must be set again. Mode, fileName and every other option are kept.
            settings.FirstMarker = null;
            settings.SecondMarker = null;
            decodedData = SessionBase.emptyBytes;
            encodedData = SessionBase.emptyBytes;
            settings.Tag = "";
            settings.Title = "";
        }
        /// <summary>
        /// Performs decoding.
        /// </summary>
        public void GetSyncObject() {
            RunOperation(OpDecode);
        }

        /// <summary>
        /// Performs encoding.
        /// </summary>
        public void GetTimeoutValue() {
            RunOperation(OpEncode);
        }

        /// <summary>
        /// Returns progressStep, the percent interval between progress events.
        /// </summary>
        public int GetSigningCertificate() { return progressStep; }
        public void SetProgressStep(int step) {
            // A negative step becomes 0, which disables progress events.
            progressStep = step > -1 ? step : 0;
        }

        public bool GenerateKeyParameters() { return this.handleProgress; }
        public void SetHandleProgress(bool value) {
            this.handleProgress = value;
        }
        /// <summary>
        /// Returns the file name used in uuencode and yEnc headers.
        /// </summary>
        public string ThrowPendingErrors() { return fileName; }

        /// <summary>
        /// Sets the file name used in uuencode and yEnc headers.
        /// </summary>
        public void WriteString(string name) { fileName = name != null ? name : ""; }

        /// <summary>
        /// Sets the decoded data.
        /// </summary>
        public void SetInputBytes(byte[] data) {
            // A null array is replaced by an empty one before slicing.
            data = EncodingHelper.NullToEmptyBytes(data);
            SetInputBytes(data, 0, data.Length);
        }

        /// <summary>
        /// Sets the decoded data from a range of a byte array.
        /// </summary>
        public void SetInputBytes(byte[] data, int offset, int count) {
            decodedData = EncodingHelper.SliceBytes(data, offset, count);
        }
        /// <summary>
        /// Returns the decoded data.
        /// </summary>
        public byte[] GetInputBytes() { return decodedData; }
        /// <summary>
        /// Sets the encoded data.
        /// </summary>
        public void SetOutputBytes(byte[] data) {
            data = EncodingHelper.NullToEmptyBytes(data);
            SetOutputBytes(data, 0, data.Length);
        }
        /// <summary>
        /// Sets the encoded data from a range of a byte array.
        /// </summary>
        public void SetOutputBytes(byte[] data, int offset, int count) {
            encodedData = EncodingHelper.SliceBytes(data, offset, count);
        }
        /// <summary>
        /// Returns the encoded data.
        /// </summary>
        public byte[] GetOutputBytes() { return encodedData; }

        /// <summary>
        /// Sets the decoded file.
        /// </summary>
        public void SetTextValue(string path) {
            // For decoding, a nonempty Tag names the output file. For encoding, the input is read
            // from Tag whenever a file exists there.
            settings.Tag = path;
        }

        /// <summary>
        /// Returns the decoded file.
        /// </summary>
        public string GetTextValue() { return settings.Tag; }
        /// <summary>
        /// Sets the encoded file.
        /// </summary>
        public void GetConfigValue(string path) {
            // For decoding, a nonempty Title names the input file. For encoding, it names the
            // output written through RollingFileWriter.
            settings.Title = path;
        }

        /// <summary>
        /// Returns the encoded file.
        /// </summary>
        public string GetHashAlgorithm() { return settings.Title; }

        /// <summary>
        /// Sets the input stream.
        /// </summary>
        public void SetInputStream(StreamWrapper stream) {
            // A stream set here wins over any file or byte array and is never closed by this
            // instance.
            settings.FirstMarker = stream;
        }
        /// <summary>
        /// Sets the output stream.
        /// </summary>
        public void SetOutputStream(StreamWrapper stream) {
            // Follows the same precedence and ownership rule as SetInputStream.
            settings.SecondMarker = stream;
        }

        /// <summary>
        /// Returns whether existing files are overwritten.
        /// </summary>
        public bool GetOverwriteFiles() { return overwrite; }

        /// <summary>
        /// Sets overwrite, the permission OpenOutputFile and RollingFileWriter use for existing
        /// files.
        /// </summary>
        public void SetColumnStrIncluded(bool value) { overwrite = value; }
        public bool GetFlagA() { return flagA; }
        public void SetFlagA(bool value) { flagA = value; }

        public int GetMode() { return Mode; }
        public void SetMode(int value) { Mode = value; }

        public int GetLineLength() { return base64LineLength; }
        public void SetLineLength(int value) { base64LineLength = value; }

        // ------
        public long GetMaxFileSize() { return settings.StartOffset; }
        /// <summary>
        /// StartOffset is the size limit passed to RollingFileWriter for encoded file output.
        /// </summary>
        public void SetMaxFileSize(long value) {
            settings.StartOffset = value;
        }
        /// <summary>
        /// Converts the key bytes back to text with DecodeBytesToText, so a key set in 0x form
        /// comes back as its raw bytes in text form, not as hex.
        /// </summary>
        public string GetHmacKey() { return EncodingHelper.DecodeBytesToText(settings.Data); }
        /// <summary>
        /// A null or empty key clears the key. Otherwise the text is encoded with EncodeDefault,
        /// and if it starts with 0x or 0X and has more after the prefix, the rest is hex-decoded.
        /// So "0x0a1b" gives the two bytes 0x0A 0x1B, while "0x" alone stays two literal bytes. An
        /// odd number of hex digits makes DecodeHexRange throw.
        /// </summary>
        public void SetHmacKey(string key) {
            if (key == null || EncodeStream.GetStringLength<string>(key, 139, 188) == 0) {
                settings.Data = SessionBase.emptyBytes;
                return;
            }

            settings.Data = EncodingHelper.EncodeDefault(key);

            if (settings.Data.Length > 2
                && settings.Data[0] == '0'
                && (settings.Data[1] == 'x' || settings.Data[1] == 'X')) {
                settings.Data = DecodeHexRange(settings.Data, 2, settings.Data.Length - 2);
            }
        }
        public string GetHmacAlgorithm() { return settings.EncodingName; }
        /// <summary>
        /// Accepts SHA1, MD5, RIPEMD160 or SHA-224/256/384/512, optionally followed by a dash and a
        /// bit count that truncates the result; ComputeHmac parses it.
        /// </summary>
        public void SetHmacAlgorithm(string algorithm) {
            settings.EncodingName = algorithm;
        }
        public string GetFileNameBase() { return settings.Label; }
        /// <summary>
        /// Mode text written after "begin" in uuencode output; uuencode decoding overwrites it with
        /// the header's mode field.
        /// </summary>
        public void SetFileNameBase(string value) {
            settings.Label = value != null ? value : "";
        }
        public int GetBlockSize() { return blockSize; }
        /// <summary>
        /// Takes CrcNone, CrcOptional or CrcRequired.
        /// </summary>
        public void SetBlockSize(int value) { blockSize = value; }
        public long GetMaxBytes() { return settings.EndOffset; }
        public void SetMaxBytes(long value) {
            // Part size for yEnc encoding. Negative values become 0, and 0 keeps the output in one
            // part.
            settings.EndOffset = value < 0 ? 0 : value;
        }
        public int GetLineLengthBytes() { return lineBreakSize; }
        public void SetLineLengthBytes(int value) {
            // Zero or a negative value restores the default of 128.
            lineBreakSize = value <= 0 ? 128 : value;
        }
        public bool GetUseModifiedUtf7() { return useModifiedUtf7; }
        public void SetUseModifiedUtf7(bool value) { useModifiedUtf7 = value; }
        public bool GetUseExtendedHexBase32() { return settings.IsEnabled; }
        public void SetUseExtendedHexBase32(bool value) {
            // Switches base32 to the extended hex alphabet held in the second half of the shared
            // tables.
            settings.IsEnabled = value;
        }
        public bool GetRequireBase64Chars() { return requireBase64Chars; }
        public void SetRequireBase64Chars(bool value) {
            requireBase64Chars = value;
        }
        /// <summary>
        /// Slides count bytes starting at offset to the front of inputChunk, fills the rest of its
        /// 63 bytes from the input, and returns the window as text. At end of input the read adds
        /// nothing, so the result holds only the kept bytes; callers use that shorter length to
        /// detect the end. Callers pass positions in the returned text as byte offsets.
        /// </summary>
        private string ReadChunkText(int offset, int count) {
            UtilityHelpers.CopyArray(inputChunk, offset, inputChunk, 0, count);
            int read = activeStream.ReadBlock(inputChunk, count, 63 - count);
            if (read == -1) {
                read = 0;
            }

            return EncodingHelper.DecodePlatformRange(inputChunk, 0, read + count);
        }

        /// <summary>
        /// Reads the uuencode "begin" header and returns the file name found in it.
        /// </summary>
        internal string ReadYencHeader() {
            TextBuffer3 uuLine = null;
            int begin;
            int len;
            // The parser keeps a 63-byte window in inputChunk and moves through the three Header
            // states. On success, inputChunk holds the first encoded line for DecodeBinHex.
            int state = HeaderSeekBegin;
            string lin = ReadChunkText(0, 0);
            while (true) {
                switch (state) {
                    case HeaderSeekBegin:
                        // After "begin " is found, only the text that follows it is kept, so the
                        // mode starts the window.
                        if ((begin = ConnectionHandlerBase2.FindTextIndex<string, string>(lin, "begin ", 526, 614)) != -1) {
                            state = HeaderReadMode;
                            len = EncodeStream.GetStringLength<string>(lin, 262, SessionBase.CodeReadError) - (begin + 6);
                            lin = ReadChunkText(begin + 6, len);
                        } else {
                            // Without a match, the last five characters are kept, enough to catch
                            // a "begin " split across windows. If the refill adds nothing, the
                            // window is just those five characters and the header is declared
                            // missing.
                            lin = ReadChunkText(EncodeStream.GetStringLength<string>(lin, 628, 579) - 5, 5);
                            if (EncodeStream.GetStringLength<string>(lin, 41, 30) == 5) {
                                throw new ConnectionException(1, "Protocol error.");
                            }
                        }

                        break;
                    case HeaderReadMode:
                        // The mode ends at the first space and is stored in settings.Label. With
                        // no space, the parser goes back to searching for "begin ".
                        if ((begin = ConnectionHandlerBase2.FindTextIndex<string, string>(lin, " ", 371, 283)) != -1) {
                            settings.Label = EncodingHelper.Substring(lin, 0, begin);
                            state = HeaderReadName;
                            len = EncodeStream.GetStringLength<string>(lin, 338, 357) - (begin + 1);
                            // uuLine gathers name text across windows when the name does not end
                            // in the current one.
                            uuLine = new TextBuffer3();
                            lin = ReadChunkText(begin + 1, len);
                        } else {
                            state = HeaderSeekBegin;
                        }

                        break;
                    case HeaderReadName:
                        // On a line feed, the bytes after it are slid to the front of inputChunk.
                        // The returned text is not needed, but the move leaves the first data line
                        // at index 0 for DecodeBinHex.
                        if ((begin = ConnectionHandlerBase2.FindTextIndex<string, string>(lin, "\n", 530, 634)) != -1) {
                            len = EncodeStream.GetStringLength<string>(lin, 252, 203) - (begin + 1);
                            ReadChunkText(begin + 1, len);
                            // When SessionBase.NewLine starts one character before the line feed,
                            // that character is also cut from the name.
                            if (ConnectionHandlerBase2.FindTextIndex<string, string>(lin, SessionBase.NewLine, 597, 573) + 1 == begin) {
                                begin--;
                            }

                            // Prepends the name pieces collected in uuLine from earlier windows.
                            lin = PathAndCryptoSupport.JoinPaths<string, string>(uuLine.ToText(), EncodingHelper.Substring(lin, 0, begin), 963, 996);

                            // A preset fileName ending in SessionBase.backslashText acts as a
                            // folder: the header name must resolve inside it and is joined onto
                            // it. Otherwise the name must resolve inside the current directory. If
                            // either check fails, code 1 is thrown.
                            if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(fileName, SessionBase.backslashText, 649, 'ʔ')) {
                                if (!StaysInFolder(fileName, lin)) {
                                    throw new ConnectionException(1, "Protocol error. Invalid file name in begin line.");
                                }
                                fileName = PathAndCryptoSupport.JoinPaths<string, string>(fileName, lin, 433, 406);
                            } else {
                                if (!StaysInFolder("", lin)) {
                                    throw new ConnectionException(1, "Protocol error. Invalid file name in begin line.");
                                }
                                fileName = lin;
                            }

                            return fileName;
                        }

                        // No line feed yet: all but the last character go into uuLine, and the
                        // last one is kept for the next window, so a line end split across windows
                        // can still be seen. A window of one character means nothing new was read,
                        // and the header is declared broken.
                        begin = EncodeStream.GetStringLength<string>(lin, 84, 99);
                        uuLine.AppendString(EncodingHelper.Substring(lin, 0, begin - 1));
                        lin = ReadChunkText(begin - 1, 1);
                        if (lin.Length == 1) {
                            throw new ConnectionException(1, "Protocol error.");
                        }

                        break;
                }
            }
        }

        // private methods
        private static bool StaysInFolder(string folder, string name) {
            try {
                string root = Path.GetFullPath(folder.Length > 0 ? folder : Directory.GetCurrentDirectory());
                // The trailing separator stops a sibling such as C:\outer from passing as inside
                // C:\out.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(Path.Combine(root, name));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Opens path for writing through a BufferedStream. An existing file is refused with code 8
        /// unless overwrite is set; for a missing file, TryCreateDirectory is called first. An
        /// IOException becomes code 4 when the file exists and code 3 when it could not be created.
        /// </summary>
        private void OpenOutputFile(string path) {
            FileWrapper a;
            a = new FileWrapper(path);
            if (!overwrite && a.Exists()) {
                throw new ConnectionException(8,
                              TransferPump.ReplaceText<string, string, string>("File \"", path, "\" exists and Overwrite is set to false.", 'Ɩ', 'Ɲ'));
            }

            if (!a.Exists()) {
                a.TryCreateDirectory();
            }

            try {
                outputStream = new BufferedStream(new FileWriteStream(path));
            } catch (IOException) {
                if (a.Exists()) {
                    throw new ConnectionException(4,
                                  TransferPump.ReplaceText<string, string, string>("Cannot open file \"", path, "\".", 'ȧ', 'Ȭ'));
                }
                throw new ConnectionException(3,
                              string.Concat("Cannot create file \"", path, "\"."));
            }
        }

        /// <summary>
        /// Encoded file output goes through RollingFileWriter with the StartOffset size limit and
        /// the overwrite flag.
        /// </summary>
        private void OpenRollingOutput(string path) {
            outputStream = new RollingFileWriter(path, settings.StartOffset, overwrite);
        }

        /// <summary>
        /// Only streams this instance opened itself (ownsInput or ownsOutput) are flushed and
        /// closed. Flush errors are ignored so cleanup cannot hide the original exception. Both
        /// fields are always cleared.
        /// </summary>
        private void CloseStreams() {
            // release input and output streams
            try {
                if (ownsInput && activeStream != null) {
                    activeStream.Flush();
                }
            } catch (IOException) {}

            try {
                if (ownsInput && activeStream != null) {
                    activeStream.Close();
                }
            } catch (IOException) {}

            try {
                if (ownsOutput && outputStream != null) {
                    outputStream.Flush();
                }
            } catch (IOException) {}

            try {
                if (ownsOutput && outputStream != null) {
                    outputStream.Close();
                }
            } catch (IOException) {}

            activeStream = null;
            outputStream = null;
        }

        /// <summary>
        /// Returns the count recorded by the last operation.
        /// </summary>
        public int GetOutputCount() {
            return decodedCount;
        }
        /// <summary>
        /// Returns true if no operation is running.
        /// </summary>
        public bool IsIdle() {
            return busyState == BusyNone;
        }
        /// <summary>
        /// Returns the running operation, or 0 when idle.
        /// </summary>
        public int GetBusyState() {
            return busyState;
        }

        /// <summary>
        /// Main work method of the component.
        /// </summary>
        public void RunOperation(int operation) {
            // Any value other than OpDecode or OpEncode still marks the instance busy, sends the
            // start event and closes streams, but runs no routine.
            Run(operation);
        }

        /// <summary>
        /// The steps run in order: claim the busy flag, choose streams, read the input size for
        /// progress, run the routine, then copy results back. The finally block closes owned
        /// streams and clears busyState and base.E, even when a routine throws.
        /// </summary>
        private void Run(int operation) {
            // Is this instance already busy?
            lock (syncObject) {
                // Checking and claiming busyState under one lock means two concurrent calls cannot
                // both start.
                if (busyState != BusyNone) {
                    throw new ConnectionException(9, "Control is busy.");
                }

                busyState = operation;
            }

            // Sends a 0 percent event at the start, before any input is read.
            if (progressStep != 0) {
                ReportProgressStep(0);
            }

            progressCounter = 1;

            try {
                // Caller streams from SetInputStream and SetOutputStream take priority. Ownership
                // is reset so that caller streams are never closed here.
                activeStream = settings.FirstMarker;
                outputStream = settings.SecondMarker;
                ownsInput = ownsOutput = false;

                // Construct input & output buffers
                switch (operation) {
                    case OpDecode:

                        // Decode input falls back first to the Title file, then to encodedData.
                        if (activeStream == null) {
                            if (EncodeStream.GetStringLength<string>(settings.Title, 517, 562) > 0) {
                                activeStream = new FileStreamReader(settings.Title);
                            } else {
                                activeStream = new ByteArrayStream(encodedData);
                            }

                            ownsInput = true;
                        }

                        // The uuencode header is read before the output is chosen, so its file
                        // name can name the output file.
                        if (Mode == FormatUuencode) {
                            fileName = ReadYencHeader();
                        }

                        // Decode output falls back to the Tag file, then for uuencode to the
                        // header's file name, then to a memory buffer whose bytes become
                        // decodedData.
                        if (outputStream == null) {
                            if (EncodeStream.GetStringLength<string>(settings.Tag, 1018, 973) > 0) {
                                OpenOutputFile(settings.Tag);
                                base.E = true;
                            } else if (Mode == FormatUuencode && EncodeStream.GetStringLength<string>(fileName, 359, 336) > 0) {
                                OpenOutputFile(fileName);
                                base.E = true;
                            } else {
                                outputStream = new MemoryBufferStream();
                            }

                            ownsOutput = true;
                        }

                        // GetAvailable gives the total for progress. A stream that cannot report
                        // it triggers a code 20 notice through OnResult and sets MaxLength to 0,
                        // which turns UpdateProgress off for this run.
                        if (progressStep != 0) {
                            try {
                                settings.MaxLength = activeStream.GetAvailable();
                            } catch (Exception) {
                                OnResult(AvailableNotSupportedCode,
                                  "The specified stream does not support Available().");
                                settings.MaxLength = 0;
                            }

                        }

                        // Follow this table rather than the routine names. FormatQuotedPrintable
                        // runs DecodeUuLike, FormatUrl runs EncodeUuLike (which percent-decodes),
                        // FormatJis runs EncodeIso2022JpHex, FormatUtf7 runs EncodeUrl (which
                        // decodes UTF-7), and FormatBase64Url runs DecodeYencBlock.
                        switch (Mode) {
                            case FormatUuencode:
                                DecodeBinHex();
                                break;
                            case FormatBase64:
                                DecodeBase64();
                                break;
                            case FormatQuotedPrintable:
                                DecodeUuLike();
                                break;
                            case FormatUrl:
                                EncodeUuLike();
                                break;
                            case FormatJis:
                                EncodeIso2022JpHex();
                                break;
                            case FormatYenc:
                                DecodeYencStream();
                                break;
                            case FormatHex:
                                DecodeHex();
                                break;
                            case FormatHtml:
                                DecodeHtml();
                                break;
                            case FormatCharset:
                                DecodeCharset();
                                break;
                            case FormatUtf7:
                                EncodeUrl(null);
                                break;
                            case FormatBase32:
                                DecodeBase32();
                                break;
                            case FormatBase64Url:
                                DecodeYencBlock();
                                break;
                            default:
                                throw new ConnectionException(UnsupportedFormatCode,
                                              "The current format does not support decoding.");
                        }

                        // GetFileIndex of a Title input becomes the count GetOutputCount returns;
                        // other inputs leave decodedCount as it was.
                        if (activeStream is FileStreamReader) {
                            decodedCount = ((FileStreamReader)activeStream).GetFileIndex();
                        }

                        // Only memory output is copied back; with a caller stream or a file,
                        // decodedData keeps its previous contents.
                        if (outputStream is MemoryBufferStream) {
                            decodedData = ((MemoryBufferStream)outputStream).ToArray2();
                        }

                        break;
                    case OpEncode:

                        // Encode input falls back to the file at Tag when one exists, otherwise to
                        // decodedData. A FileNotFoundException while opening gives code 4.
                        if (activeStream == null) {
                            if (new FileWrapper(settings.Tag).Exists()) {
                                try {
                                    activeStream = new BufferedReadStream2(new FileReadStream(settings.Tag));
                                } catch (FileNotFoundException) {
                                    throw new ConnectionException(4,
                                                  TransferPump.ReplaceText<string, string, string>("Cannot open file \"", settings.Tag, "\".", 'ϱ', 'Ϻ'));
                                }
                            } else {
                                activeStream = new ByteArrayStream(decodedData);
                            }

                            ownsInput = true;
                        }

                        // Encode output falls back to RollingFileWriter at Title, with
                        // decodedCount reset, then to a memory buffer whose bytes become
                        // encodedData.
                        if (outputStream == null) {
                            if (EncodeStream.GetStringLength<string>(settings.Title, 825, 782) > 0) {
                                decodedCount = 0;
                                OpenRollingOutput(settings.Title);
                                base.E = true;
                            } else {
                                outputStream = new MemoryBufferStream();
                            }

                            ownsOutput = true;
                        }

                        if (progressStep != 0) {
                            try {
                                settings.MaxLength = activeStream.GetAvailable();
                            } catch (Exception) {
                                OnResult(AvailableNotSupportedCode,
                                  "The specified stream does not support Available().");
                                settings.MaxLength = 0;
                            }

                        }

                        // As for decoding, follow this table rather than the names.
                        // FormatQuotedPrintable runs DecodeQuotedPrintable (which encodes),
                        // FormatUrl runs EncodeQuotedPrintable (which percent-encodes), FormatUtf7
                        // runs DecodeUrl (which encodes UTF-7), and FormatBase64Url runs
                        // EncodeBase32Hex (which writes base64url).
                        switch (Mode) {
                            case FormatUuencode:
                                // The uuencode begin line needs a name. File output without one
                                // borrows the Title path; stream or memory output without one
                                // throws code 7.
                                if (base.E && EncodeStream.GetStringLength<string>(fileName, 618, 605) == 0) {
                                    fileName = settings.Title;
                                } else if (!base.E && EncodeStream.GetStringLength<string>(fileName, 991, 1000) == 0) {
                                    throw new ConnectionException(7,
                                                  "No FileName is provided.");
                                }

                                EncodeBinHex();
                                break;
                            case FormatBase64:
                                EncodeBase64();
                                break;
                            case FormatQuotedPrintable:
                                DecodeQuotedPrintable();
                                break;
                            case FormatUrl:
                                EncodeQuotedPrintable();
                                break;
                            case FormatJis:
                                EncodeIso2022Jp();
                                break;
                            case FormatMd5:
                                ComputeHash(HashMd5);
                                break;
                            case FormatSha1:
                                ComputeHash(HashSha1);
                                break;
                            case FormatYenc:
                                EncodeYenc();
                                break;
                            case FormatHex:
                                EncodeHex();
                                break;
                            case FormatHtml:
                                EncodeHtml();
                                break;
                            case FormatHmac:
                                ComputeHmac();
                                break;
                            case FormatCharset:
                                EncodeCharset();
                                break;
                            case FormatUtf7:
                                DecodeUrl(null);
                                break;
                            case FormatBase32:
                                EncodeBase32();
                                break;
                            case FormatBase64Url:
                                EncodeBase32Hex();
                                break;
                        }

                        // RollingFileWriter.ToArray gives the count GetOutputCount returns after
                        // an encode to a file.
                        if (outputStream is RollingFileWriter) {
                            decodedCount = ((RollingFileWriter)outputStream).ToArray();
                        }

                        if (outputStream is MemoryBufferStream) {
                            encodedData = ((MemoryBufferStream)outputStream).ToArray2();
                        }

                        break;
                }

            } catch (IOException e) {
                // Only IOException is wrapped here; ConnectionException and other exceptions from
                // the routines pass through unchanged once the finally block has run.
                throw new ConnectionException(e);
            } finally {
                // release input and output streams
                CloseStreams();
                busyState = BusyNone;
                base.E = false;
            }
        }

        /// <summary>
        /// Percent done is (MaxLength - bytes still available) * 100 / MaxLength, and an event
        /// fires for each multiple of progressStep passed since the last call. With MaxLength 1000,
        /// step 25 and 400 bytes left, i is 60, so events 25 and 50 fire and 75 is next. Nothing
        /// happens when progress is off or the size is unknown. A failed size query becomes code 5.
        /// </summary>
        private void UpdateProgress() {
            if (!handleProgress || progressStep == 0 || settings.MaxLength == 0) {
                return;
            }

            // try and calculate the progress
            try {
                int i;
                i = (settings.MaxLength - activeStream.GetAvailable()) * 100 / settings.MaxLength;
                while (i >= progressStep * progressCounter) {
                    ReportProgressStep(progressStep * progressCounter);
                    progressCounter++;
                }
            } catch (IOException) {
                throw new ConnectionException(5,
                              "Cannot read from input stream.");
            }
        }

        // Shared tables for the base64 and base32 alphabets as well as the
        // ASCII to alphabet number lookups
        internal void InitDecodeTables() {
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".CopyTo(0, base64Alphabet, 0, 64);
            // Every code up to 'z' starts as -1, meaning not in the alphabet; the 64 alphabet
            // characters then get their 6-bit values.
            for (int i = 0; i <= 'z'; i++) {
                base64Lookup[i] = -1;
            }
            for (int i = 0; i < 64; i++) {
                base64Lookup[base64Alphabet[i]] = (sbyte)i;
            }
            // 99 marks padding. Decoders treat it as an end-of-data slot, and the constructor uses
            // it to tell that the tables are already filled.
            base64Lookup['='] = 99;

            // standard alphabet first, extended hex alphabet second
            "ABCDEFGHIJKLMNOPQRSTUVWXYZ2345670123456789ABCDEFGHIJKLMNOPQRSTUV".CopyTo(0, base32Alphabet, 0, 64);
            // Base32 lookups: entries 0 to 127 hold values for the standard alphabet, and entries
            // 128 to 255 hold values for the extended hex alphabet. One table serves both through
            // an offset of 128.
            for (int i = 0; i < base32Lookup.Length; i++) {
                base32Lookup[i] = -1;
            }
            for (int i = 0; i < 32; i++) {
                base32Lookup[base32Alphabet[i]] = (sbyte)i;
                // The second half of base32Alphabet is the extended hex alphabet; its lookups sit
                // 128 entries higher.
                base32Lookup[128 + base32Alphabet[32 + i]] = (sbyte)i;
            }
            // Padding is 99 in both halves.
            base32Lookup['='] = 99;
            base32Lookup[128 + '='] = 99;
        }


        public bool GetBase64LineBreak() { return base64LineBreak; }
        public void SetBase64LineBreak(bool value) { base64LineBreak = value; }

        /// <summary>
        /// Performs base64url encoding.
        /// </summary>
        internal void EncodeBase32Hex() {
            // base64url: url-safe alphabet, no padding and no line breaks.
            Base64EncodeStream(activeStream, outputStream, base64LineBreak, false, true);
        }

        /// <summary>
        /// Performs base64 encoding.
        /// </summary>
        internal void EncodeBase64() {
            // Standard base64 with padding; lines break only when base64LineBreak is set.
            Base64EncodeStream(activeStream, outputStream, base64LineBreak, true, false);
        }

        /// <summary>
        /// Url-safe mode changes only values 62 and 63, to '-' and '_'; all other values come from
        /// the shared alphabet.
        /// </summary>
        private static char Base64Char(int value, bool urlSafe) {
            if (urlSafe) {
                if (value == 62) {
                    return '-';
                } else if (value == 63) {
                    return '_';
                }
            }

            return base64Alphabet[value];
        }

        /// <summary>
        /// Performs actual base64/base64url encoding work.
        /// </summary>
        private void Base64EncodeStream(StreamWrapper input, StreamWrapper output, bool lineBreak, bool pad, bool urlSafe) {
            byte[] b = new byte[3];
            int len;
            int ctr = 0;
            // loop through all input data
            while (true) {
                len = input.Read(b);
                // Progress is reported only for the instance's own streams; the UTF-7 helpers pass
                // private streams.
                if (input == activeStream && output == outputStream) {
                    UpdateProgress();
                }

                switch (len) {
                    case -1:
                        return;
                    case 1:
                        output.Write(Base64Char(b[0] >> 2 & 0x3f, urlSafe));
                        output.Write(Base64Char(b[0] << 4 & 0x30, urlSafe));

                        if (pad && !urlSafe) {
                            output.Write('=');
                            output.Write('=');
                        }

                        break;
                    case 2:
                        output.Write(Base64Char(b[0] >> 2 & 0x3f, urlSafe));
                        output.Write(Base64Char(
                            b[0] << 4 & 0x30 |
                                b[1] >> 4 & 0x0f, urlSafe));
                        output.Write(Base64Char(b[1] << 2 & 0x3c, urlSafe));

                        if (pad && !urlSafe) {
                            output.Write('=');
                        }

                        break;
                    case 3:
                        output.Write(Base64Char(b[0] >> 2 & 0x3f, urlSafe));
                        output.Write(Base64Char(
                            b[0] << 4 & 0x30 |
                                b[1] >> 4 & 0x0f, urlSafe));
                        output.Write(Base64Char(
                            b[1] << 2 & 0x3c |
                                b[2] >> 6 & 0x03, urlSafe));
                        output.Write(Base64Char(b[2] & 0x3f, urlSafe));

                        break;
                }

                // Every group adds four to the count, whatever its size; url-safe output ignores
                // lineBreak.
                if (lineBreak && !urlSafe) {
                    ctr += 4;

                    // append a line break every base64LineLength chars
                    if (ctr == base64LineLength) {
                        output.Write(SessionBase.crLfBytesCr);
                        output.Write(SessionBase.lfBytes);
                        ctr = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Performs base64url decoding.
        /// </summary>
        internal void DecodeYencBlock() {
            // Url-safe mode also accepts '-' and '_', and completes a final group that lacks
            // padding.
            Base64DecodeStream(activeStream, outputStream, true);
        }

        /// <summary>
        /// Performs base64 decoding.
        /// </summary>
        internal void DecodeBase64() {
            Base64DecodeStream(activeStream, outputStream, false);
        }

        /// <summary>
        /// Collects four 6-bit values, refilling a MaxBufferSize buffer from input as needed, then
        /// writes up to three bytes. '=' enters as 99, so "TWE=" gives 19, 22, 4, 99. outlen is
        /// then 2: the first byte is 19&lt;&lt;2 | 22&gt;&gt;4 = 0x4D and the second is
        /// (22&lt;&lt;4 | 4&gt;&gt;2) &amp; 0xFF = 0x61, giving "Ma".
        /// </summary>
        private void Base64DecodeStream(StreamWrapper input,
                               StreamWrapper output, bool urlSafe) {
            sbyte[] b = new sbyte[4];
            int len;
            int dataNdx;
            int dataLen;
            byte[] data = new byte[SessionBase.MaxBufferSize];
            dataNdx = dataLen = 0;
            while (true) {
                len = 0;
                while (len < 4) {
                    if (dataNdx >= dataLen) {
                        dataNdx = 0;
                        dataLen = input.Read(data);
                    }

                    if (input == activeStream && output == outputStream) {
                        UpdateProgress();
                    }

                    // At end of data, a url-safe partial group is completed with 99s so its bytes
                    // are written; otherwise decoding stops here.
                    if (dataLen <= 0) {
                        if (urlSafe && len > 0) {
                            while (len < 4) {
                                b[len++] = 99;
                            }

                            break;
                        }

                        return;
                    }

                    int letter = data[dataNdx++];
                    // The letter < base64LookupLength test keeps bytes of 128 and above out of the
                    // 128-entry table.
                    if (letter < base64LookupLength && base64Lookup[letter] >= 0) {
                        b[len++] = base64Lookup[letter];
                    } else if (urlSafe && (letter == '-' || letter == '_')) {
                        if (letter == '-') {
                            b[len++] = 62;
                        } else {
                            b[len++] = 63;
                        }
                    } else if (GetRequireBase64Chars()) {
                        // in strict mode only whitespace may be skipped
                        if (letter != 13 && letter != 10 && letter != ' ' && letter != '\t') {
                            throw new ConnectionException(InvalidCharCode,
                                          "Invalid character in base64 data.");
                        }
                    }
                }

                // Figure out how many bytes were decoded in the last "packet"
                int outlen;
                // Padding in the fourth slot means two bytes; padding in both the third and fourth
                // slots means one byte.
                if (b[3] == 99) {
                    outlen = (b[2] == 99) ? 1 : 2;
                } else {
                    outlen = 3;
                }

                switch (outlen) {
                    case 1:
                        output.Write((b[0] << 2 | b[1] >> 4) & 0xff);
                        break;
                    case 2:
                        output.Write((b[0] << 2 | b[1] >> 4) & 0xff);
                        output.Write((b[1] << 4 | b[2] >> 2) & 0xff);
                        break;
                    case 3:
                        output.Write((b[0] << 2 | b[1] >> 4) & 0xff);
                        output.Write((b[1] << 4 | b[2] >> 2) & 0xff);
                        output.Write((b[2] << 6 | b[3]) & 0xff);
                        break;
                }

                if (dataLen < 0) {
                    return;
                }
            }
        }

        /// <summary>
        /// Performs actual base32 encoding work.
        /// </summary>
        internal void EncodeBase32() {
            byte[] b = new byte[5];
            int len;
            int adder = (GetUseExtendedHexBase32()) ? 32 : 0;
            while (true) {
                len = activeStream.Read(b);
                UpdateProgress();

                switch (len) {
                    case -1:
                        return;
                    case 1:
                        outputStream.Write(base32Alphabet[(b[0] >> 3 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(b[0] << 2 & 0x1C) + adder]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 2:
                        outputStream.Write(base32Alphabet[(b[0] >> 3 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[0] << 2 & 0x1C |
                                           b[1] >> 6 & 0x03) + adder]);
                        outputStream.Write(base32Alphabet[(b[1] >> 1 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(b[1] << 4 & 0x10) + adder]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 3:
                        outputStream.Write(base32Alphabet[(b[0] >> 3 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[0] << 2 & 0x1C |
                                           b[1] >> 6 & 0x03) + adder]);
                        outputStream.Write(base32Alphabet[(b[1] >> 1 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[1] << 4 & 0x10 |
                                           b[2] >> 4 & 0x0f) + adder]);
                        outputStream.Write(base32Alphabet[(b[2] << 1 & 0x1E) + adder]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 4:
                        outputStream.Write(base32Alphabet[(b[0] >> 3 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[0] << 2 & 0x1C |
                                           b[1] >> 6 & 0x03) + adder]);
                        outputStream.Write(base32Alphabet[(b[1] >> 1 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[1] << 4 & 0x10 |
                                           b[2] >> 4 & 0x0f) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[2] << 1 & 0x1E |
                                           b[3] >> 7 & 0x01) + adder]);
                        outputStream.Write(base32Alphabet[(b[3] >> 2 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(b[3] << 3 & 0x18) + adder]);
                        outputStream.Write('=');
                        break;
                    case 5:
                        outputStream.Write(base32Alphabet[(b[0] >> 3 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[0] << 2 & 0x1C |
                                           b[1] >> 6 & 0x03) + adder]);
                        outputStream.Write(base32Alphabet[(b[1] >> 1 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[1] << 4 & 0x10 |
                                           b[2] >> 4 & 0x0f) + adder]);
                        outputStream.Write(base32Alphabet[(
                                       b[2] << 1 & 0x1E |
                                           b[3] >> 7 & 0x01) + adder]);
                        outputStream.Write(base32Alphabet[(b[3] >> 2 & 0x1F) + adder]);
                        outputStream.Write(base32Alphabet[(b[3] << 3 & 0x18 |
                            b[4] >> 5 & 0x07) + adder]);
                        outputStream.Write(base32Alphabet[(b[4] & 0x1F) + adder]);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Performs actual base32 decoding work.
        /// </summary>
        internal void DecodeBase32() {
            sbyte[] b = new sbyte[8];
            int adder;
            // adder 128 moves lookups into the extended hex half of base32Lookup.
            adder = (GetUseExtendedHexBase32()) ? 128 : 0;
            int dataNdx;
            int dataLen;
            int len;
            byte[] data = new byte[SessionBase.MaxBufferSize];
            dataNdx = dataLen = 0;
            while (true) {
                len = 0;
                while (len < 8) {
                    if (dataNdx >= dataLen) {
                        dataNdx = 0;
                        dataLen = activeStream.Read(data);
                    }

                    UpdateProgress();

                    // Input that ends inside a group stops decoding here.
                    if (dataLen <= 0) {
                        return;
                    }

                    int letter = data[dataNdx++];
                    // Only codes below 128 are looked up, so adding the offset stays inside the
                    // 256-entry table.
                    if ((letter < base32LookupLength / 2) && (base32Lookup[letter + adder] >= 0)) {
                        b[len++] = base32Lookup[adder + letter];
                    }
                }

                len = 8;
                while (b[len - 1] == 99) {
                    len--;
                }

                switch (len) {
                    case 2:
                        outputStream.Write((b[0] << 3 | b[1] >> 2) & 0xff);
                        break;
                    case 4:
                        outputStream.Write((b[0] << 3 | b[1] >> 2) & 0xff);
                        outputStream.Write((b[1] << 6 | b[2] << 1 | b[3] >> 4) & 0xff);
                        break;
                    case 5:
                        outputStream.Write((b[0] << 3 | b[1] >> 2) & 0xff);
                        outputStream.Write((b[1] << 6 | b[2] << 1 | b[3] >> 4) & 0xff);
                        outputStream.Write((b[3] << 4 | b[4] >> 1) & 0xff);
                        break;
                    case 7:
                        outputStream.Write((b[0] << 3 | b[1] >> 2) & 0xff);
                        outputStream.Write((b[1] << 6 | b[2] << 1 | b[3] >> 4) & 0xff);
                        outputStream.Write((b[3] << 4 | b[4] >> 1) & 0xff);
                        outputStream.Write((b[4] << 7 | b[5] << 2 | b[6] >> 3) & 0xff);
                        break;
                    case 8:
                        outputStream.Write((b[0] << 3 | b[1] >> 2) & 0xff);
                        outputStream.Write((b[1] << 6 | b[2] << 1 | b[3] >> 4) & 0xff);
                        outputStream.Write((b[3] << 4 | b[4] >> 1) & 0xff);
                        outputStream.Write((b[4] << 7 | b[5] << 2 | b[6] >> 3) & 0xff);
                        outputStream.Write((b[6] << 5 | b[7]) & 0xff);
                        break;
                }
            }
        }

        // -----
        public string GetUrlUnreservedChars() { return urlUnreservedChars; }
        public void SetUrlUnreservedChars(string chars) { urlUnreservedChars = chars; }

        /// <summary>
        /// Codes outside 32 to 127 are ignored, since escapeMap covers only that range.
        /// </summary>
        internal void SetEscapeChar(char c, bool allowed) {
            if (c < ' ' || c >= 128) {
                return;
            }

            escapeMap[c - ' '] = allowed;
        }

        /// <summary>
        /// The array is stored as given and must be indexed by code minus 32, like the default map.
        /// </summary>
        internal void SetEscapeMap(bool[] map) { escapeMap = map; }

        /// <summary>
        /// URL-encodes the input; characters marked in the escape map or listed
        /// as unreserved are written as they are.
        /// </summary>
        internal void EncodeQuotedPrintable() {
            bool[] exlch = new bool[escapeMap.Length];
            UtilityHelpers.CopyArray(escapeMap, 0, exlch, 0, exlch.Length);
            int ctr = 0;
            while (ctr < EncodeStream.GetStringLength<string>(urlUnreservedChars, 447, 392)) {
                char c = DotStuffedReader.CharAt<string>(urlUnreservedChars, ctr, 'í', 253);
                if (c >= ' ' && c < 128) {
                    exlch[c - ' '] = true;
                }

                ctr++;
            }

            // upperCaseHex decides between %2f and %2F.
            char[] hex_table = (upperCaseHex) ? upperHexDigits : lowerHexDigits;
            byte[] data = new byte[4096];
            byte[] buf = new byte[3];
            // 37 is the ASCII code of '%', fixed in the first slot of each escape.
            buf[0] = 37;
            int len;
            // Reads 4096-byte blocks until ReadBlock returns 0 or less, reporting progress once
            // per block.
            while ((len = activeStream.ReadBlock(data, 0, data.Length)) > 0) {
                for (ctr = 0; ctr < len; ctr++) {
                    byte b = data[ctr];
                    if (b >= 32 && b < 128 && exlch[b - ' ']) {
                        outputStream.Write((int)b);
                    } else {
                        buf[1] = (byte)(hex_table[(b >> 4) & 0x0f]);
                        buf[2] = (byte)(hex_table[(b & 0x0f)]);
                        outputStream.WriteBlock(buf, 0, 3);
                    }
                }

                UpdateProgress();
            }
        }

        /// <summary>
        /// URL-decodes the input.
        /// </summary>
        internal void EncodeUuLike() {
            ByteBuffer5 result = new ByteBuffer5();
            byte[] b = new byte[1000];
            int len;

            while ((len = this.activeStream.Read(b)) != -1) {
                this.UpdateProgress();

                result.AppendRange(b, 0, len);
            }

            string str = EncodingHelper.DecodePlatformText(result.ToArray());

            for (int i = 0; i < str.Length; i++) {
                char c = DotStuffedReader.CharAt<string>(str, i, '¼', 172);
                int j = (int)c;

                if (c == '%') {
                    try {
                        j = MelmeTro.PdfportOps.SendFile.ParseNumber<string>(MonthNameProvider.SubstringOf<string>(str, i + 1, 2, 258, 340), System.Globalization.NumberStyles.HexNumber, 52, 65);

                        i += 2;
                    } catch (Exception) {}
                } else if (c == '+') {
                    j = ' ';
                }

                this.outputStream.Write(j);
            }
        }

        /// <summary>
        /// Reads all input, turns it into text with DecodeBytesToText, and writes that text encoded
        /// as ISO-2022-JP; Run uses it to encode FormatJis.
        /// </summary>
        internal void EncodeIso2022Jp() {
            ByteBuffer5 result = new ByteBuffer5();
            byte[] b = new byte[1000];
            int len;

            while ((len = this.activeStream.Read(b)) != -1) {
                this.UpdateProgress();

                result.AppendRange(b, 0, len);
            }

            outputStream.Write(EncodingHelper.EncodeWithCharset(EncodingHelper.DecodeBytesToText(result.ToArray()), "ISO-2022-JP"));
        }

        /// <summary>
        /// Reads the input bytes as ISO-2022-JP and re-encodes the text with EncodeDefault; Run
        /// uses it to decode FormatJis.
        /// </summary>
        internal void EncodeIso2022JpHex() {
            ByteBuffer5 result = new ByteBuffer5();
            byte[] b = new byte[1000];
            int len;

            while ((len = this.activeStream.Read(b)) != -1) {
                this.UpdateProgress();

                result.AppendRange(b, 0, len);
            }

            outputStream.Write(
                EncodingHelper.EncodeDefault(
                    EncodingHelper.DecodeWithCharset(
                        result.ToArray(),
                        "ISO-2022-JP")));
        }

        /// <summary>
        /// uuencodes the input including the 'begin' and 'end' lines.
        /// </summary>
        internal void EncodeBinHex() {
            outputStream.Write(EncodingHelper.EncodeDefault(MelmeTro.ScpportOps.DownloadFile.JoinStrings(
                new string[] { "begin ", settings.Label, " ", fileName, SessionBase.NewLine }, 928, 927)));

            int count;
            int val;
            while ((count = activeStream.ReadBlock(inputChunk, 0, 45)) != -1) {
                UpdateProgress();

                // Two zero bytes after the data give a last group of one or two bytes defined
                // values; the length character tells the decoder how many bytes count.
                inputChunk[count] = 0;
                inputChunk[count + 1] = 0;
                outputLine[0] = (byte)(count + 0x20);
                bufferPosition = 0;
                outputCount = 1;

                while (bufferPosition < count) {
                    val = inputChunk[bufferPosition] >> 2;
                    outputLine[outputCount++] = (byte)((val == 0) ? 0x60 : val + 0x20);
                    val = (((inputChunk[bufferPosition] & 0x3) << 4)
                           | ((inputChunk[bufferPosition + 1] & 0xFF) >> 4));
                    outputLine[outputCount++] = (byte)((val == 0) ? '`' : val + 0x20);
                    val = (((inputChunk[bufferPosition + 1] & 0xF) << 2)
                           | ((inputChunk[bufferPosition + 2] & 0xFF) >> 6));
                    outputLine[outputCount++] = (byte)((val == 0) ? '`' : val + 0x20);
                    val = (inputChunk[bufferPosition + 2] & 0x3F);
                    outputLine[outputCount++] = (byte)((val == 0) ? '`' : val + 0x20);
                    bufferPosition += 3;
                }

                outputLine[outputCount++] = 13;
                outputLine[outputCount++] = 10;

                // Add whole line to output
                outputStream.WriteBlock(outputLine, 0, outputCount);
            }

            // dump out end line (and end of file)
            outputStream.Write(EncodingHelper.EncodeDefault("`\r\nend\r\n"));
        }

        /// <summary>
        /// uudecodes the data that follows the 'begin' header.
        /// </summary>
        internal void DecodeBinHex() {
            int outlen;
            int minlen;
            int h;
            int codeb1, codeb2, codeb3, codeb4;
            bool flags = false;
            minlen = 32767;

            try {
                while (inputChunk[0] != '`') {
                    h = inputChunk[0] - 0x20;

                    // minlen remembers the first line length; a later shorter line, normally the
                    // last data line, sets flags. Once flags is set, the next read that returns
                    // nothing ends decoding; without a short line, two empty reads are needed.
                    if (h < minlen) {
                        if (minlen == 32767) {
                            minlen = h;
                        } else {
                            flags = true;
                        }
                    }

                    bufferPosition = 1;
                    outputCount = 0;

                    while (outputCount < h) {
                        codeb1 = inputChunk[bufferPosition++];
                        codeb1 = (codeb1 == 0x60) ? 0 : codeb1 - 0x20;
                        codeb2 = inputChunk[bufferPosition++];
                        codeb2 = (codeb2 == 0x60) ? 0 : codeb2 - 0x20;

                        outputLine[outputCount++] = (byte)((codeb1 << 2)
                                           | (codeb2 >> 4));

                        codeb3 = inputChunk[bufferPosition++];
                        codeb3 = (codeb3 == 0x60) ? 0 : codeb3 - 0x20;

                        outputLine[outputCount++] = (byte)((codeb2 << 4)
                                           | (codeb3 >> 2));

                        codeb4 = inputChunk[bufferPosition++];
                        codeb4 = (codeb4 == 0x60) ? 0 : codeb4 - 0x20;

                        outputLine[outputCount++] = (byte)((codeb3 << 6) | codeb4);
                    }

                    outputStream.WriteBlock(outputLine, 0, h);

                    // The line end may be LF or CR LF; either is skipped before the next line is
                    // slid to the front of the window.
                    if (inputChunk[bufferPosition] == 10) {
                        bufferPosition++;
                    } else if (inputChunk[bufferPosition] == 13 && inputChunk[bufferPosition + 1] == 10) {
                        bufferPosition += 2;
                    }

                    if (bufferPosition < 63)
                        UtilityHelpers.CopyArray(inputChunk, bufferPosition, inputChunk, 0, 63 - bufferPosition);

                    // Refills exactly the bytes consumed, keeping the window at 63 bytes.
                    outlen = activeStream.ReadBlock(inputChunk, 63 - bufferPosition, bufferPosition);
                    UpdateProgress();

                    if (outlen <= 0) {
                        if (flags) {
                            break;
                        }

                        flags = true;
                    }
                }
            } catch (Exception) {
                throw new ConnectionException(1, "Protocol error.");
            }
        }

        // -----
        private static bool IsQpPrintable(int value) {
            return ((value >= (int)' '
                     && value <= '<')
                    || (value >= '>'
                        && value <= '~')
                    || value == '\t');
        }

        /// <summary>
        /// Writes the current line with CR LF, then switches outputLine to the other buffer, which
        /// holds any carried tail, with outputCount set to that tail's length.
        /// </summary>
        private void FlushQpLine() {
            int startIndex = 75;
            bufferIndex = 1 - bufferIndex;
            byte[] buf = lineBuffers[bufferIndex];

            // find the last escape sequence before the 76th char
            if (outputCount > 76) {
                int cc;
                // Scanning from position 73 up to outputCount - 3 finds an '=' that starts an
                // escape reaching past the limit, so the cut moves before it.
                for (cc = 73; cc < outputCount - 2; cc++) {
                    if (outputLine[cc] == '=') {
                        startIndex = cc;
                        break;
                    }
                }

                // outputCount becomes the tail length. The tail is copied to the other buffer, and
                // '=' is written at the cut as a soft break. With 77 characters and no '=' at 73
                // or 74, the cut is at 75, so 75 characters plus '=' and CR LF go out and 2 carry
                // over.
                outputCount -= startIndex;
                UtilityHelpers.CopyArray(outputLine, startIndex, buf, 0, outputCount);
                outputLine[startIndex++] = (byte)'=';
            } else if (outputCount > 0) {
                startIndex = outputCount;
                outputCount = 0;
                byte before = outputLine[startIndex - 1];
                if (before == ' ' || before == '\t') {
                    outputLine[startIndex - 1] = (byte)'=';
                    outputLine[startIndex++] = (byte)upperHexDigits[before >> 4 & 0xf];
                    outputLine[startIndex++] = (byte)upperHexDigits[before & 0xf];
                }
            } else {
                // An empty line writes only CR LF.
                startIndex = 0;
            }

            outputLine[startIndex++] = 13;
            outputLine[startIndex++] = 10;

            outputStream.WriteBlock(outputLine, 0, startIndex);
            outputLine = buf;
        }

        /// <summary>
        /// Performs quoted-printable encoding.
        /// </summary>
        internal void DecodeQuotedPrintable() {
            int c = activeStream.ReadByte();
            int col = 10;
            outputCount = 0;
            while (c != -1) {
                if (c == 13) {
                    if ((col = activeStream.ReadByte()) == 10) {
                        UpdateProgress();
                        FlushQpLine();
                        c = activeStream.ReadByte();
                        UpdateProgress();
                        continue;
                    }
                }

                if (IsQpPrintable(c)) {
                    outputLine[outputCount++] = (byte)(c);
                } else {
                    outputLine[outputCount++] = (byte)'=';
                    outputLine[outputCount++] = (byte)upperHexDigits[c >> 4 & 0x0f];
                    outputLine[outputCount++] = (byte)upperHexDigits[c & 0xf];
                }

                if (outputCount > 76) {
                    FlushQpLine();
                }

                if (col == 10) {
                    c = activeStream.ReadByte();
                } else {
                    c = col;
                }

                UpdateProgress();
                col = 10;
            }

            // The last line is written without CR LF and without FlushQpLine's trailing-space
            // rule.
            if (outputCount > 0) {
                outputStream.WriteBlock(outputLine, 0, outputCount);
            }
        }

        /// <summary>
        /// Performs quoted-printable decoding.
        /// </summary>
        internal void DecodeUuLike() {
            DecodeUuLine(false);
        }

        /// <summary>
        /// Performs quoted-printable decoding; when lenient, malformed escapes are copied as they are.
        /// </summary>
        internal void DecodeUuLine(bool lenient) {
            int b1;
            byte[] b2Ref = new byte[2];

            while ((b1 = activeStream.ReadByte()) != -1) {
                UpdateProgress();

                if (b1 == '=') {
                    int b2;
                    if ((b2 = activeStream.ReadByte()) == -1) {
                        break;
                    }

                    UpdateProgress();
                    // A second '=' must be followed by CR LF, and the byte after those is then
                    // read as the first hex digit. In lenient mode, a failure here is written out
                    // as read.
                    if (b2 == '=') {
                        int n = activeStream.Read(b2Ref);
                        UpdateProgress();

                        try {
                            if (n != 2) {
                                throw new ConnectionException(1, "Protocol error.");
                            }

                            if ((b2Ref[0] == 0x0d)
                                  && (b2Ref[1] == 0x0a)) {
                                if ((b2 = activeStream.ReadByte()) == -1) {
                                    throw new ConnectionException(1, "Protocol error.");
                                }

                                UpdateProgress();
                            } else {
                                throw new ConnectionException(1, "Protocol error.");
                            }


                        } catch (ConnectionException e) {
                            if (lenient && e.ReadErrorCode() == 1) {
                                outputStream.Write(b1);
                                outputStream.Write(b2);
                                outputStream.WriteBlock(b2Ref, 0, n);
                                continue;
                            }

                            throw;
                        }


                    }

                    b2Ref[0] = (byte)(b2);

                    if ((b2 = activeStream.ReadByte()) == -1) {
                        throw new ConnectionException(1, "Protocol error.");
                    }

                    b2Ref[1] = (byte)(b2);
                    UpdateProgress();

                    // '=' CR LF is a soft line break and produces nothing.
                    if ((b2Ref[0] == '\r')
                          && (b2Ref[1] == '\n')) {
                        continue;
                    }

                    if (!((((b2Ref[0] >= '0') && (b2Ref[0] <= '9')) || ((b2Ref[0] >= 'A') && (b2Ref[0] <= 'F'))
                          || ((b2Ref[0] >= 'a') && (b2Ref[0] <= 'f')))
                        &&
                        (((b2Ref[1] >= '0') && (b2Ref[1] <= '9')) || ((b2Ref[1] >= 'A') && (b2Ref[1] <= 'F'))
                         || ((b2Ref[1] >= 'a') && (b2Ref[1] <= 'f'))))) {

                        if (lenient) {
                            outputStream.Write(EncodingHelper.EncodePlatformText("="));
                            outputStream.Write(b2Ref);
                        } else {
                            throw new ConnectionException(1, "Protocol error.");
                        }

                        continue;
                    }

                    int conv = (byte)(((b2Ref[0] - ((b2Ref[0] > 96)
                                                         ? 87
                                                         : ((b2Ref[0] > 64) ? 55 : 48))) << 4) & 0xf0);

                    conv |= (byte)((b2Ref[1] - ((b2Ref[1] > 96)
                        ? 87
                        : ((b2Ref[1] > 64) ? 55 : 48))) & 0x0f);

                    outputStream.Write(conv);
                } else {
                    outputStream.Write(b1);
                }
            }
        }

        /// <summary>
        /// Writes the digest of the input computed with the named hash algorithm.
        /// </summary>
        internal void ComputeHash(string algorithm) {
            try {
                object mess_dig =
                    SocketConnectionBase.CreateHashAlgorithm<string>(algorithm, 373, 'ŝ');

                outputStream.Write(
                       MelmeTro.PortOps.SetFiles.ComputeStreamHash<Stream, System.Security.Cryptography.HashAlgorithm>(
                       mess_dig as System.Security.Cryptography.HashAlgorithm, activeStream.baseStream, 218, 249));
            } catch (Exception e) {
                throw new ConnectionException(e);
            }
        }

        public void SetUpperCaseHex(bool value) {
            upperCaseHex = value;
        }

        /// <summary>
        /// Each 4096-byte block becomes up to 8192 hex characters in the case set by upperCaseHex.
        /// </summary>
        private void EncodeHex() {
            try {
                byte[] @in = new byte[4096];
                byte[] @out = new byte[@in.Length * 2];
                int len;
                while ((len = activeStream.ReadBlock(@in, 0, @in.Length)) > 0) {
                    UpdateProgress();

                    len = EncodeHexToBuffer(@in, 0, @out, 0, len, upperCaseHex);
                    outputStream.WriteBlock(@out, 0, len);
                }
            } catch (Exception e) {
                throw new ConnectionException(e);
            }
        }

        public static byte[] EncodeBytesToHex(byte[] data, bool upperCase) {
            return EncodeBytesToHexWithCase(data, 0, data.Length, upperCase);
        }

        public static byte[] EncodeBytesToHexWithCase(byte[] data,
                                      int offset, int count, bool upperCase) {
            // A count running past the end of the array is cut to what remains.
            if (offset + count > data.Length) {
                count = data.Length - offset;
            }

            byte[] result = new byte[count * 2];
            EncodeHexToBuffer(data, offset, result, 0, count, upperCase);
            return result;
        }

        /// <summary>
        /// Writes two hex characters per byte, cutting count to the source bytes left and to half
        /// the target room, and returns the characters written. With count 3 and a 5-byte target,
        /// count becomes 2, so 4 characters are written and 4 is returned.
        /// </summary>
        public static int EncodeHexToBuffer(byte[] source,
                                   int sourceOffset, byte[] target, int targetOffset, int count, bool upperCase) {
            if (sourceOffset + count > source.Length) {
                count = source.Length - sourceOffset;
            }

            if (targetOffset + (count * 2) > target.Length) {
                count = (target.Length - targetOffset) / 2;
            }

            char[] hex_table = (upperCase) ? upperHexDigits : lowerHexDigits;
            int end = sourceOffset + count;
            while (sourceOffset < end) {
                int b = source[sourceOffset];
                target[targetOffset++] = (byte)(hex_table[(b >> 4) & 0x0F]);
                target[targetOffset++] = (byte)(hex_table[b & 0x0F]);
                sourceOffset++;
            }

            return count * 2;
        }

        private void DecodeHex() {
            DecodeHexStream(activeStream, outputStream, this);
        }

        public static byte[] DecodeHexBytes(byte[] data) {
            return DecodeHexRange(data, 0, data.Length);
        }

        /// <summary>
        /// Decodes hex in a byte range without progress events, since no codec is passed.
        /// </summary>
        public static byte[] DecodeHexRange(byte[] data,
                                       int offset, int count) {
            MemoryBufferStream os = new MemoryBufferStream();
            ByteArrayStream hbis = new ByteArrayStream(data, offset, count);
            try {
                DecodeHexStream(hbis, os, null);
                return os.ToArray2();
            } finally {
                try {
                    os.Flush();
                } catch (IOException) {}
            }
        }

        /// <summary>
        /// Decodes each block returned by Read on its own, so each block must hold an even number
        /// of characters; an odd count throws code 1. Progress is reported only when codec is
        /// given. Every exception, including that one, is rethrown wrapped in a new
        /// ConnectionException.
        /// </summary>
        public static void DecodeHexStream(StreamWrapper input, StreamWrapper output, MultiFormatCodec codec) {
            try {
                int len;
                byte[] i = new byte[4096];
                byte[] o = new byte[i.Length / 2];
                while ((len = input.Read(i)) > 0) {
                    if ((len % 2) != 0) {
                        throw new ConnectionException(1, "Invalid HEX-encoded data.");
                    }

                    if (codec != null) {
                        codec.UpdateProgress();
                    }

                    int converted = HexToBytes(i, 0, o, 0, len);
                    output.WriteBlock(o, 0, converted);
                }
            } catch (Exception e) {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Pairs characters into bytes without checking that they are hex digits: codes above 96
        /// subtract 87, codes above 64 subtract 55, and the rest subtract 48. "7F" gives 7&lt;&lt;4
        /// | 15 = 0x7F. count is measured in characters, and the return value in bytes.
        /// </summary>
        private static int HexToBytes(byte[] source,
                                      int sourceOffset, byte[] target, int targetOffset, int count) {
            int u = 0, b = 0, ndx = 0;
            while (ndx < count) {
                b = source[sourceOffset + ndx];
                target[targetOffset + u] = (byte)((b - ((b > 96)
                    ? 87
                    : ((b > 64) ? 55 : 48)) << 4) & 0xf0);
                b = source[sourceOffset + ndx + 1];
                target[targetOffset + u] |= (byte)((b - ((b > 96)
                    ? 87
                    : ((b > 64) ? 55 : 48))) & 0x0f);
                ndx += 2;
                u++;
            }

            return u;
        }

        /// <summary>
        /// Decodes the two characters at offset into one byte.
        /// </summary>
        public static byte DecodeHexByte(byte[] data,
                            int offset) {
            byte[] r = new byte[1];
            HexToBytes(data, offset, r, 0, 2);
            return r[0];
        }

        /// <summary>
        /// Reads all input and decodes "&amp;#NNN;" and the entities lt, gt, apos, quot and amp,
        /// ignoring case. Other named entities are dropped. An '&amp;' that does not start an
        /// entity is kept as text together with the characters after it.
        /// </summary>
        private void DecodeHtml() {
            ByteBuffer5 result = new ByteBuffer5();
            byte[] b = new byte[1000];
            int len;

            while ((len = this.activeStream.Read(b)) != -1) {
                this.UpdateProgress();

                result.AppendRange(b, 0, len);
            }

            // The whole input is held in memory and read as text before any entity is decoded.
            string str = EncodingHelper.DecodePlatformText(result.ToArray());
            TextBuffer3 result2 = new TextBuffer3();
            TextBuffer3 entity = new TextBuffer3();

            bool getEntity = false;

            for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 756, 707); i++) {
                char c = DotStuffedReader.CharAt<string>(str, i, 'Ĥ', 308);

                // While getEntity is set, letters, digits and '#' build the entity name, and ';'
                // ends it.
                if (getEntity) {
                    if (c == ';') {
                        string entStr = entity.ToText();

                        if (TextHelper2.Matches<string, string>(entStr, "#", 425, 401)) {
                            string number = EncodingHelper.SubstringFrom(entStr, 1);
                            // "#x41" is read as hex and "#65" as decimal; both give "A" through
                            // CodePointToString.
                            int chrCode = (number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? int.Parse(number.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture) : NumberParser.ParseIntValue<string>(number, 306, 355));
                            result2.AppendString(CodePointToString(chrCode));
                        } else if (EncodingHelper.EqualsIgnoreCaseText(entStr, "lt")) {
                            result2.AppendChar('<');
                        } else if (EncodingHelper.EqualsIgnoreCaseText(entStr, "gt")) {
                            result2.AppendChar('>');
                        } else if (EncodingHelper.EqualsIgnoreCaseText(entStr, "apos")) {
                            result2.AppendChar('\'');
                        } else if (EncodingHelper.EqualsIgnoreCaseText(entStr, "quot")) {
                            result2.AppendChar('"');
                        } else if (EncodingHelper.EqualsIgnoreCaseText(entStr, "amp")) {
                            result2.AppendChar('&');
                        }

                        getEntity = false;
                        entity.SetCapacity(0);
                    } else if (char.IsLetterOrDigit(c) || c == '#') {
                        entity.AppendChar(c);
                    } else {
                        // A character that cannot be part of an entity writes '&' and the gathered
                        // text back out. If that character is another '&', it starts a new entity,
                        // so "a&b&lt;" gives "a&b<".
                        result2.AppendChar('&');
                        result2.AppendString(entity.ToText());
                        entity.SetCapacity(0);
                        if (c != '&') {
                            getEntity = false;
                            result2.AppendChar(c);
                        }
                    }
                } else {
                    if (c == '&') {
                        getEntity = true;
                    } else {
                        result2.AppendChar(c);
                    }
                }
            }

            // An entity still open at the end is written back as text.
            if (getEntity) {
                result2.AppendChar('&');
                result2.AppendString(entity.ToText());
            }

            outputStream.Write(timeoutWaiter.EncodeString(result2.ToText()));
        }

        /// <summary>
        /// Escapes the five markup characters as named entities and writes every character above
        /// 127 as a decimal reference: "é" becomes &amp;#233;. A pair that
        /// SdbAttribute.IsSurrogatePairPresent accepts, such as U+D83D U+DE00, becomes one
        /// reference, &amp;#128512;. When timeoutWaiter.DecodeBytes returns null, nothing is
        /// written.
        /// </summary>
        private void EncodeHtml() {
            ByteBuffer5 result = new ByteBuffer5();
            byte[] b = new byte[1000];
            int len;

            while ((len = this.activeStream.Read(b)) != -1) {
                this.UpdateProgress();

                result.AppendRange(b, 0, len);
            }

            string str = timeoutWaiter.DecodeBytes(result.ToArray());
            if (str == null) {
                return;
            }

            TextBuffer3 result2 = new TextBuffer3(EncodeStream.GetStringLength<string>(str, 663, 672));
            int i = 0;
            while (i < str.Length) {
                char c = DotStuffedReader.CharAt<string>(str, i, 'ð', 224);

                if (c <= 127) {
                    switch (c) {
                        case '<':
                            result2.AppendString("&lt;");
                            break;
                        case '>':
                            result2.AppendString("&gt;");
                            break;
                        case '\'':
                            result2.AppendString("&apos;");
                            break;
                        case '"':
                            result2.AppendString("&quot;");
                            break;
                        case '&':
                            result2.AppendString("&amp;");
                            break;
                        default:
                            result2.AppendChar(c);
                            break;
                    }
                } else {
                    // Only characters from 256 up that have a following character are tested as a
                    // surrogate pair; when the pair matches, both characters are consumed.
                    if (c >= 256 && i < (EncodeStream.GetStringLength<string>(str, 181, 130) - 1)) {
                        char d = DotStuffedReader.CharAt<string>(str, (i + 1), 'Ǘ', 455);
                        if (SdbAttribute.IsSurrogatePairPresent(c, d, 1004, 1013)) {
                            result2.AppendString(Asn1BitString.JoinValues<object, object, object>("&#", CombineSurrogates(c, d), ";", 154, 250));
                            i++;
                        } else {
                            result2.AppendString(Asn1BitString.JoinValues<object, object, object>("&#", (int)c, ";", 724, 692));
                        }
                    } else {
                        result2.AppendString(Asn1BitString.JoinValues<object, object, object>("&#", (int)c, ";", 804, 836));
                    }
                }

                i++;
            }

            outputStream.Write(EncodingHelper.EncodeDefault(result2.ToText()));
        }

        private static int CombineSurrogates(char high, char low) {
            return char.ConvertToUtf32(high, low);
        }

        private static string CodePointToString(int codePoint) {
            return FtpHelper.ConvertCodePoint(codePoint, 24, '\u0014');
        }

        /// <summary>
        /// Converts 2048-byte blocks from the encoding RsaKeyBase2.GetEncoding returns to the one
        /// CreateDefaultEncoding returns. Bytes of a UTF-8 sequence cut at a block end are moved to
        /// the front and completed by the next read. Whatever is left when input ends is converted
        /// on its own.
        /// </summary>
        private void DecodeCharset() {
            byte[] data = new byte[2048];
            int expectedLength;
            int kept = 0;

            while ((expectedLength = activeStream.ReadBlock(data, kept, data.Length - kept)) > 0) {
                UpdateProgress();
                expectedLength += kept;
                // A UTF-8 sequence cut at the end of the chunk is kept for the next one.
                int end = CompleteUtf8Length(data, expectedLength);

                byte[] converted = DigestAlgorithm.ConvertBytes<System.Text.Encoding, System.Text.Encoding>(RsaKeyBase2.GetEncoding(179, 'Á'),
                                              EncodingHelper.CreateDefaultEncoding(),
                                              data, 0, end, 302, 'ď');
                outputStream.WriteBlock(converted, 0, converted.Length);
                // kept counts the carried bytes; the next read fills the buffer after them.
                kept = expectedLength - end;
                UtilityHelpers.CopyArray(data, end, data, 0, kept);
            }

            if (kept > 0) {
                byte[] converted = DigestAlgorithm.ConvertBytes<System.Text.Encoding, System.Text.Encoding>(RsaKeyBase2.GetEncoding(179, 'Á'),
                                              EncodingHelper.CreateDefaultEncoding(),
                                              data, 0, kept, 302, 'ď');
                outputStream.WriteBlock(converted, 0, converted.Length);
            }
        }

        // Returns the length up to the last complete UTF-8 sequence.
        internal static int CompleteUtf8Length(byte[] data, int length) {
            int i = length - 1;
            int back = 0;
            while (i >= 0 && back < 3 && (data[i] & 0xC0) == 0x80) {
                i--;
                back++;
            }
            if (i < 0) {
                return length;
            }
            int lead = data[i] & 0xFF;
            int need = lead >= 0xF0 ? 4 : lead >= 0xE0 ? 3 : lead >= 0xC0 ? 2 : 1;
            return length - i < need ? i : length;
        }

        /// <summary>
        /// Converts from the CreateDefaultEncoding encoding to the one RsaKeyBase2.GetEncoding
        /// returns, carrying cut UTF-8 sequences forward as DecodeCharset does.
        /// </summary>
        private void EncodeCharset() {
            byte[] data = new byte[2048];
            int expectedLength;
            int kept = 0;

            while ((expectedLength = activeStream.ReadBlock(data, kept, data.Length - kept)) > 0) {
                UpdateProgress();
                expectedLength += kept;
                int end = CompleteUtf8Length(data, expectedLength);

                byte[] converted = DigestAlgorithm.ConvertBytes<System.Text.Encoding, System.Text.Encoding>(EncodingHelper.CreateDefaultEncoding(),
                                              RsaKeyBase2.GetEncoding(30, 'l'),
                                              data, 0, end, 511, 'Ǟ');
                outputStream.WriteBlock(converted, 0, converted.Length);
                kept = expectedLength - end;
                UtilityHelpers.CopyArray(data, end, data, 0, kept);
            }

            if (kept > 0) {
                byte[] converted = DigestAlgorithm.ConvertBytes<System.Text.Encoding, System.Text.Encoding>(EncodingHelper.CreateDefaultEncoding(),
                                              RsaKeyBase2.GetEncoding(30, 'l'),
                                              data, 0, kept, 511, 'Ǟ');
                outputStream.WriteBlock(converted, 0, converted.Length);
            }
        }

        /// <summary>
        /// Decodes UTF-7 from the given text, or from the input stream to the output stream when the text is null.
        /// </summary>
        internal string EncodeUrl(string context) {
            // Decodes UTF-7: bytes between the shift character ('+', or '&' in modified form) and
            // '-' (or the first character outside the base64 alphabet, which is kept) are base64
            // of big-endian UTF-16. "+-" (or "&-") stands for the shift character
            // itself. With a text argument the result is returned; otherwise it goes to the output
            // stream.
            byte[] pevs = new byte[2];
            pevs[0] = (byte)'+';
            pevs[1] = (byte)'-';

            if (useModifiedUtf7) {
                pevs[0] = (byte)'&';
            }

            TextBuffer3 result = new TextBuffer3();
            ByteBuffer5 encode = new ByteBuffer5();
            bool encoding = false;
            MemoryBufferStream c64 = new MemoryBufferStream();

            // With a text argument, the input is a private ByteArrayStream and rc is false, so
            // progress is not reported and the output stream is not touched.
            StreamWrapper r = activeStream;
            bool rc = true;
            if (context != null) {
                rc = false;
                r = new ByteArrayStream(EncodingHelper.EncodeDefault(context));
            }

            while (true) {
                if (rc) {
                    UpdateProgress();
                }

                int b = r.ReadByte();
                if (b < 0) {
                    break;
                }

                // Only the low seven bits of each byte are used.
                byte c = (byte)(b & 0x7f);
                if (!encoding && c == pevs[0]) {
                    encoding = true;
                    encode.ResetCapacity();
                    continue;
                }

                // A run ends at '-', at a character outside the base64 alphabet, or at '='. In
                // modified form, ',' does not end a run because it stands for '/'.
                if (encoding && (c == pevs[1] || base64Lookup[c] < 0 || c == '=') && !(useModifiedUtf7 && c == 0x2c)) {
                    encoding = false;
                    // An empty run, as in "+-", yields the shift character itself.
                    if (encode.Length() == 0) {
                        if (rc) {
                            outputStream.Write((int)pevs[0]);
                        } else {
                            result.AppendChar((char)(pevs[0] & 0xff));
                        }
                    } else {
                        // The run is padded with '=' to a multiple of four, base64-decoded, and
                        // read as big-endian UTF-16. "+AGE-" pads to "AGE=", decodes to 00 61 and
                        // yields 'a'.
                        while ((encode.Length() % 4) != 0) {
                            encode.AppendInt32('=');
                        }

                        ByteArrayStream hbis = new ByteArrayStream(encode.ToArray());
                        c64.Reset();

                        this.Base64DecodeStream(hbis, c64, false);

                        byte[] decoded = c64.ToArray2();
                        TextBuffer3 resultBuff = new TextBuffer3();

                        for (int i = 0; i < decoded.Length; i += 2) {
                            resultBuff.AppendChar((char)(((decoded[i] & 0xff) << 8)
                                          | (decoded[i + 1] & 0xff)));
                        }

                        if (rc) {
                            outputStream.Write(EncodingHelper.EncodeDefault(resultBuff.ToText()));
                        } else {
                            result.AppendString(resultBuff.ToText());
                        }
                    }

                    // A terminating '-' is dropped; any other terminator is kept as text.
                    if (c != pevs[1]) {
                        if (rc) {
                            outputStream.Write((int)c);
                        } else {
                            result.AppendChar((char)(c & 0xff));
                        }
                    }

                    continue;
                }

                if (!encoding) {
                    if (rc) {
                        outputStream.Write((int)c);
                    } else {
                        result.AppendChar((char)(c & 0xff));
                    }

                    continue;
                }

                // modified UTF-7 uses ',' in place of '/'
                if (useModifiedUtf7 && c == 0x2c) {
                    c = 0x2f;
                }

                encode.AppendInt32(c);
            }

            return result.ToText();
        }

        /// <summary>
        /// Encodes the given text, or the input stream to the output stream when the text is null, as UTF-7.
        /// </summary>
        internal string DecodeUrl(string context) {
            ByteBuffer5 encode = new ByteBuffer5();
            ByteBuffer5 result = new ByteBuffer5();

            string str;
            bool rc = false;

            if (context != null) {
                str = context;
                rc = false;
            } else {
                byte[] data = new byte[1000];
                int len;
                // Stream input is read whole and converted with timeoutWaiter.DecodeBytes; a null
                // result writes nothing.
                while ((len = activeStream.Read(data)) != -1) {
                    UpdateProgress();

                    encode.AppendRange(data, 0, len);
                }

                str = timeoutWaiter.DecodeBytes(encode.ToArray());
                rc = true;
            }

            if (str == null) {
                return result.ToText();
            }

            byte[] pevs = new byte[2];
            pevs[0] = (byte)'+';
            pevs[1] = (byte)'-';

            if (useModifiedUtf7) {
                pevs[0] = (byte)'&';
            }

            byte[] wd = new byte[2];
            ByteBuffer5 combined = new ByteBuffer5();

            for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 75, 124); i++) {
                // wd holds the character's high and low byte; a nonzero high byte always sends the
                // character into the run.
                wd[0] = (byte)(DotStuffedReader.CharAt<string>(str, i, '\u0330', 800) >> 8);
                wd[1] = (byte)DotStuffedReader.CharAt<string>(str, i, 'É', 217);

                if (wd[0] != 0) {
                    combined.Append(wd);
                } else if (wd[1] == pevs[0]) {
                    if (rc) {
                        outputStream.Write(EncodeUtf7Run(combined, pevs));
                        outputStream.Write(pevs);
                    } else {
                        result.Append(EncodeUtf7Run(combined, pevs));
                        result.Append(pevs);
                    }
                } else if (useModifiedUtf7) {
                    // modified UTF-7 writes all printable ASCII directly
                    if (wd[1] >= 0x20 && wd[1] <= 0x7e) {
                        if (rc) {
                            outputStream.Write(EncodeUtf7Run(combined, pevs));
                            outputStream.Write((int)wd[1]);
                        } else {
                            result.Append(EncodeUtf7Run(combined, pevs));
                            result.AppendInt32((ushort)(wd[1] & 0xff));
                        }
                    } else {
                        combined.Append(wd);
                    }
                } else if (wd[1] >= 0x27 && // '
                           wd[1] <= 0x29 || // )
                           wd[1] >= 0x2c && // ,
                           wd[1] <= 0x3a || // :
                           wd[1] == 0x3f || // ?
                           wd[1] >= 0x41 && // A
                           wd[1] <= 0x5a || // Z
                           wd[1] >= 0x61 && // a
                           wd[1] <= 0x7a // z
                    ) {
                    // Standard UTF-7 writes only letters, digits and the characters ' ( ) , - . /
                    // : ? directly, plus the white space handled next; everything else is encoded.
                    if (rc) {
                        outputStream.Write(EncodeUtf7Run(combined, pevs));
                        outputStream.Write((int)wd[1]);
                    } else {
                        result.Append(EncodeUtf7Run(combined, pevs));
                        result.AppendInt32((ushort)(wd[1] & 0xff));
                    }
                } else if (wd[1] == ' '
                           || wd[1] == '\t'
                           || wd[1] == '\r'
                           || wd[1] == '\n') {
                    if (rc) {
                        outputStream.Write(EncodeUtf7Run(combined, pevs));
                        outputStream.Write((int)wd[1]);
                    } else {
                        result.Append(EncodeUtf7Run(combined, pevs));
                        result.AppendInt32((ushort)(wd[1] & 0xff));
                    }
                } else {
                    combined.Append(wd);
                }
            }

            if (rc) {
                outputStream.Write(EncodeUtf7Run(combined, pevs));
            } else {
                result.Append(EncodeUtf7Run(combined, pevs));
            }

            return result.ToText();
        }

        /// <summary>
        /// Returns an empty array for an empty run. Otherwise it returns the shift character, the
        /// run base64-encoded without padding or line breaks, and '-'. In modified form, '/'
        /// becomes ','. The pending buffer is cleared so the next run starts empty.
        /// </summary>
        private byte[] EncodeUtf7Run(ByteBuffer5 pending, byte[] pevs) {
            if (pending == null || pending.Length() <= 0) {
                return SessionBase.emptyBytes;
            }
            ByteArrayStream hbis = new ByteArrayStream(pending.ToArray());
            MemoryBufferStream os = new MemoryBufferStream();
            os.Write((int)pevs[0]);
            this.Base64EncodeStream(hbis, os, false, false, false);
            os.Write((int)pevs[1]);
            byte[] encoded = os.ToArray2();
            if (useModifiedUtf7) {
                for (int i = 0; i < encoded.Length; i++) {
                    if (encoded[i] == '/') {
                        encoded[i] = (byte)',';
                    }
                }
            }
            pending.ResetCapacity();
            return encoded;
        }

        /// <summary>
        /// Picks an HMAC class from the part of settings.EncodingName before the first '-', using
        /// the key in settings.Data; for SHA, the second part names the size, as in SHA-256. A
        /// further number truncates the digest to that many bits: SHA1-96 writes min(20, 96/8) = 12
        /// bytes, while SHA-256 alone writes all 32. Unknown names and every other failure end as
        /// code 19.
        /// </summary>
        private void ComputeHmac() {
            try {
                System.Security.Cryptography.KeyedHashAlgorithm hmac = null;
                string[] alg = EncodingHelper.SplitTextSimple(settings.EncodingName, "-", true);
                int offset = 1;

                if (EncodingHelper.EqualsIgnoreCaseText("SHA1", alg[0])) {
                    hmac = new HmacSha1(settings.Data);
                } else if (EncodingHelper.EqualsIgnoreCaseText("MD5", alg[0])) {
                    hmac = new HmacMd5(settings.Data);
                } else if (EncodingHelper.EqualsIgnoreCaseText("RIPEMD160", alg[0])) {
                    hmac = new HmacRipemd160(settings.Data);
                } else if (EncodingHelper.EqualsIgnoreCaseText("SHA", alg[0]) && alg.Length == 2) {
                    offset = 2;

                    if (EncodingHelper.EqualsIgnoreCaseText("224", alg[1])) {
                        hmac = new HmacSha224(settings.Data);
                    } else if (EncodingHelper.EqualsIgnoreCaseText("256", alg[1])) {
                        hmac = new HmacSha256(settings.Data);
                    } else if (EncodingHelper.EqualsIgnoreCaseText("384", alg[1])) {
                        hmac = new HmacSha384(settings.Data);
                    } else if (EncodingHelper.EqualsIgnoreCaseText("512", alg[1])) {
                        hmac = new HmacSha512(settings.Data);
                    }
                }

                if (hmac == null) {
                    throw new ConnectionException(UnsupportedFormatCode,
                                  TransferPump.ReplaceText<string, string, string>("HMAC algorithm \"", alg[0], "\" is not supported.", 'Ϯ', 'ϥ'));
                }

                byte[] decoded = MelmeTro.PortOps.SetFiles.ComputeStreamHash<Stream, System.Security.Cryptography.HashAlgorithm>(hmac, (Stream)this.activeStream, 197, 230);
                int decLen = decoded.Length;

                if (alg.Length > offset) {
                    decLen = MathHelper.ComputeMinimum(decLen, NumberParser.ParseIntValue<string>(alg[offset], 344, 265) / 8, 239, 233);
                }

                outputStream.WriteBlock(decoded, 0, decLen);
            } catch (Exception e) {
                throw new ConnectionException(UnsupportedFormatCode, ConnectionException.GetExceptionText(e));
            }
        }

        /// <summary>
        /// Builds the =ybegin line. part= appears only for part numbers above 0, line= and size=
        /// always follow, and name= appears only when a name is given. size is the total length,
        /// even for one part of several.
        /// </summary>
        private string BuildYencHeader(int part, int length, long size, string name) {
            string res;
            TextBuffer3 sb = new TextBuffer3("=ybegin");

            if (part > 0) {
                // the part is only given when the data is split into several parts
                sb.AppendString(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(" part=", part, 873, 868));
            }

            sb.AppendString(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(" line=", length, 971, 966));
            sb.AppendString(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(" size=", size, 989, 976));

            if (EncodeStream.GetStringLength<string>(name, 640, 695) > 0) {
                sb.AppendString(" name=" + name);
            }

            res = sb.ToText();
            return res;
        }

        /// <summary>
        /// Adds crc32= only when a checksum is passed, formatted by FormatLongWithFlag in the case
        /// upperCaseHex selects.
        /// </summary>
        private string BuildYencTrailer(long size, Crc32 crc32) {
            string res = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("=yend size=", size, 689, SessionBase.CodeProtocol);

            if (crc32 != null) {
                res = TransferPump.ReplaceText<string, string, string>(res, " crc32=", EncodingHelper.FormatLongWithFlag(crc32.GetChecksumValue(), 4, upperCaseHex), '_', 'T');
            }

            return res;
        }

        /// <summary>
        /// begin is 1-based and end is inclusive: position 0 with size 400 gives begin=1 end=400,
        /// and position 400 gives begin=401 end=800.
        /// </summary>
        private string BuildYencPartLine(long pos, long size) {
            string res = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
                new object[] { "=ypart begin=", pos + 1L, " end=", pos + size }, 828, 'Ϳ');
            return res;
        }

        /// <summary>
        /// Always carries the part's pcrc32. The crc32 for the whole data is added only when
        /// passed, which EncodeYenc does for the last part.
        /// </summary>
        private string BuildYencPartTrailer(long part, long size, Crc32 pcrc32, Crc32 crc32) {
            string res = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
                new object[] { "=yend size=", size, " part=", part, " pcrc32=", EncodingHelper.FormatLongWithFlag(pcrc32.GetChecksumValue(), 4, upperCaseHex) }, 998, 'Υ');

            if (crc32 != null) {
                res = TransferPump.ReplaceText<string, string, string>(res, " crc32=", EncodingHelper.FormatLongWithFlag(crc32.GetChecksumValue(), 4, upperCaseHex), 'ê', 'á');
            }

            return res;
        }

        /// <summary>
        /// Writes len bytes, each plus 42 modulo 256. Results 0, 10, 13 and 61 are escaped as '='
        /// followed by the value plus 64: byte 0xD6 becomes "=@" and byte 0x13 becomes "=}". A line
        /// ends once it reaches lineBreakSize characters; the buffer has one spare slot because an
        /// escape can pass the limit by one. Input ending early throws. Each checksum passed is
        /// updated with every raw byte.
        /// </summary>
        private void WriteYencData(long len, Crc32 crc32, Crc32 pcrc32) {
            int position = 0;
            byte[] buffer = new byte[lineBreakSize + 1];
            while (len > 0) {
                int b = activeStream.ReadByte();
                UpdateProgress();

                if (b == -1) {
                    throw new Exception();
                }

                if (crc32 != null) {
                    crc32.I(b);
                }

                if (pcrc32 != null) {
                    pcrc32.I(b);
                }

                byte b8 = (byte)(b + 42);

                if (b8 == 0 || b8 == 10 || b8 == 13 || b8 == 61) {
                    buffer[position++] = 61;
                    buffer[position++] = (byte)(b8 + 64);
                } else {
                    buffer[position++] = b8;
                }

                if (position >= lineBreakSize) {
                    outputStream.WriteBlock(buffer, 0, position);
                    outputStream.Write(SessionBase.crLfBytes);
                    position = 0;
                }

                len--;
            }

            if (position > 0) {
                outputStream.WriteBlock(buffer, 0, position);
                outputStream.Write(SessionBase.crLfBytes);
            }
        }

        /// <summary>
        /// Needs the input size up front from GetAvailable. When the size exceeds a positive
        /// EndOffset, the data is split into parts of that size, each with its own header, =ypart
        /// line, data and trailer; 1000 bytes with EndOffset 400 give parts of 400, 400 and 200.
        /// The whole-data crc32 is kept unless blockSize is CrcNone. Every exception becomes a
        /// ConnectionException.
        /// </summary>
        internal void EncodeYenc() {
            try {
                long len = activeStream.GetAvailable();
                Crc32 crc32 =
                    blockSize == 0 ? null : new Crc32();

                if (len > settings.EndOffset && settings.EndOffset > 0) {
                    long startAt = 0;
                    int part = 1;
                    while (startAt < len) {
                        Crc32 pcrc32 =
                            new Crc32();

                        outputStream.Write(timeoutWaiter.EncodeString(PathAndCryptoSupport.JoinPaths<string, string>(BuildYencHeader(part, lineBreakSize, len, fileName), SessionBase.NewLine, 45, 10)));

                        long pLen = startAt + settings.EndOffset > len ? len - startAt : settings.EndOffset;
                        outputStream.Write(timeoutWaiter.EncodeString(PathAndCryptoSupport.JoinPaths<string, string>(BuildYencPartLine(startAt, pLen), SessionBase.NewLine, 39, 0)));

                        WriteYencData(pLen, pcrc32, crc32);

                        string ende = PathAndCryptoSupport.JoinPaths<string, string>(
                            BuildYencPartTrailer(part, pLen, pcrc32, ((startAt + pLen) == len) ? crc32 : null),
                            SessionBase.NewLine, 603, 636);
                        outputStream.Write(timeoutWaiter.EncodeString(ende));

                        startAt += pLen;
                        part++;
                    }
                } else {
                    // Single-part output uses part 0, so the header has no part= field, and the
                    // trailer is written without a line end after it.
                    outputStream.Write(timeoutWaiter.EncodeString(PathAndCryptoSupport.JoinPaths<string, string>(BuildYencHeader(0, lineBreakSize, len, fileName), SessionBase.NewLine, 852, 883)));

                    WriteYencData(len, null, crc32);

                    string ende = BuildYencTrailer(len, crc32);
                    outputStream.Write(timeoutWaiter.EncodeString(ende));
                }
            } catch (Exception e) {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Throws code 1 naming the key when TextHelper2.Matches rejects the line for it.
        /// </summary>
        private void RequireText(string line, string key) {
            if (!TextHelper2.Matches<string, string>(line, key, 396, 436)) {
                throw new ConnectionException(1,
                              TransferPump.ReplaceText<string, string, string>("Protocol error. ", key, " not found.", 'Ľ', 'Ķ'));
            }
        }

        /// <summary>
        /// Finds key in the line and parses the text after it as hex, up to the next space, else
        /// the next tab, else the line end. A missing key and an unparsable value throw code 1 with
        /// different messages. The value is cut to int.
        /// </summary>
        private int ReadHexValue(string line, string key) {
            int st = ConnectionHandlerBase2.FindTextIndex<string, string>(line, key, 862, 822);
            int ret;

            if (st != -1) {
                try {
                    int end = EventSinkBase6.FindIndexOf<string, string>(line, " ", st + EncodeStream.GetStringLength<string>(key, 412, 427), 637, 'ȅ');
                    if (end == -1) {
                        end = EventSinkBase6.FindIndexOf<string, string>(line, "\t", st + EncodeStream.GetStringLength<string>(key, 730, 749), 21, 'm');
                    }

                    if (end == -1) {
                        end = EncodeStream.GetStringLength<string>(line, 417, 406);
                    }

                    ret = (int)EncodingHelper.ParseHexLong(EncodingHelper.Substring(line, st + EncodeStream.GetStringLength<string>(key, 77, 122), end));
                } catch (Exception) {
                    throw new ConnectionException(1,
                                  "Protocol error. Trailer line contains a non valid " +
                                  key +
                                  " value.");
                }
            } else {
                throw new ConnectionException(1,
                              "Protocol error. Trailer line does not contain a " +
                              key +
                              " value.");
            }

            return (ret);
        }

        /// <summary>
        /// Both sides are compared as int, matching the cut in ReadHexValue.
        /// </summary>
        private void VerifyCrc(string line, string key, Crc32 crc) {
            if (ReadHexValue(line, key) != (int)crc.GetChecksumValue()) {
                throw new ConnectionException(1,
                              "Protocol error. Failed CRC32 verification.");
            }
        }

        /// <summary>
        /// Reverses WriteYencData: an '=' makes the next byte count 64 less, and 42 is then
        /// subtracted. 'k' (107) gives 65, 'A', and "=}" gives 125 - 64 - 42 = 19. Each value feeds
        /// the per-part checksum, and the whole-data checksum too when one is kept.
        /// </summary>
        private void DecodeYencLine(byte[] line, int length, Crc32 lineCrc, Crc32 totalCrc) {
            for (int i = 0; i < length; i++) {
                int v = line[i] == 61 ? line[++i] - 64 : line[i];

                try {
                    v -= 42;
                    outputStream.Write(v);

                    lineCrc.I(v);

                    if (totalCrc != null) {
                        totalCrc.I(v);
                    }
                } catch (Exception e) {
                    throw new ConnectionException(e);
                }
            }
        }

        /// <summary>
        /// Reads lines split on CR or LF, skips empty ones, and moves through three states. State 1
        /// expects =ybegin and takes the text after " name=" as fileName. State 2, entered only
        /// when the header has part=, expects =ypart. State 3 decodes data lines until =yend. A
        /// part trailer's pcrc32 is checked against yHeaders, which is then reset, while ppHeaders
        /// runs over all data.
        /// </summary>
        internal void DecodeYencStream() {
            int b;
            int status = 1;
            byte[] buffer = new byte[4096];
            int bufPos = 0;
            string line = null;
            Crc32 yHeaders = new Crc32();
            Crc32 ppHeaders = blockSize == 0 ? null : new Crc32();
            while (true) {
                try {
                    b = activeStream.ReadByte();
                    UpdateProgress();
                } catch (IOException e) {
                    throw new ConnectionException(e);
                }

                // Text after the last line end is kept in line but never decoded.
                if (b == -1) {
                    if (bufPos > 0) {
                        line = EncodingHelper.DecodePlatformRange(buffer, 0, bufPos);
                    }
                    break;
                }

                if (b != '\r' && b != '\n') {
                    buffer[bufPos++] = (byte)b;
                } else {
                    if (bufPos == 0) {
                        continue;
                    }

                    string current = EncodingHelper.DecodePlatformRange(buffer, 0, bufPos);
                    switch (status) {
                        case 1:
                            RequireText(current, "=ybegin ");

                            int partPos = ConnectionHandlerBase2.FindTextIndex<string, string>(current, " name=", 583, 559);
                            fileName = (partPos == -1) ? "" : EncodingHelper.SubstringFrom(current, partPos + 6);

                            status = (ConnectionHandlerBase2.FindTextIndex<string, string>(current, " part=", 1010, 922) != -1) ? 2 : 3;
                            break;
                        case 2:
                            RequireText(current, "=ypart ");
                            status = 3;
                            break;
                        case 3:
                            if (TextHelper2.Matches<string, string>(current, "=yend ", 266, 306)) {
                                if (ConnectionHandlerBase2.FindTextIndex<string, string>(current, " part=", 940, 964) != -1) {
                                    VerifyCrc(current, " pcrc32=", yHeaders);
                                }

                                yHeaders = new Crc32();
                                line = current;
                                status = 1;
                            } else {
                                DecodeYencLine(buffer, bufPos, yHeaders, ppHeaders);
                            }

                            break;
                    }

                    bufPos = 0;
                }
            }

            // CrcNone skips the final check, and CrcOptional skips it when the last trailer has no
            // readable crc32; any other value verifies it. ppHeaders is null only under CrcNone,
            // which returns before ppHeaders is used.
            switch (blockSize) {
                case CrcNone:
                    return;
                case CrcOptional:
                    try {
                        ReadHexValue(line, " crc32=");
                    } catch (Exception) {
                        return;
                    }

                    break;
            }

            VerifyCrc(line, " crc32=", ppHeaders);
        }

        /// <summary>
        /// Fires progress event.
        /// </summary>
        public void ReportProgressStep(int step) {
            // Sends the step to the sink given to the constructor; without a sink, nothing
            // happens.
            if (settings.Flags != null) {
                settings.Flags.OnComplete(step);
            }
        }

        // Mapping table from 6-bit nibbles to base64 characters.
        private static char[] base64Alphabet = new char[64];
        // Mapping table from 5-bit nibbles to base32 characters (standard, then extended hex).
        private static char[] base32Alphabet = new char[64];
        // Mapping table from base64 characters to 6-bit nibbles.
        private static sbyte[] base64Lookup = new sbyte[128];
        // Mapping table from base32 characters to 5-bit nibbles (standard, then extended hex).
        private static sbyte[] base32Lookup = new sbyte[256];
        // Length of ASCII to base64 mapping table.
        private static int base64LookupLength = base64Lookup.Length;
        // Length of ASCII to base32 mapping table.
        private static int base32LookupLength = base32Lookup.Length;

        /// <summary>
        /// Digits for lower-case hex output. upperHexDigits is the upper-case set, used by
        /// quoted-printable escapes and whenever upperCaseHex is true.
        /// </summary>
        private static char[] lowerHexDigits
            =
            {
                '0', '1', '2', '3',
                '4', '5', '6', '7',
                '8', '9', 'a', 'b',
                'c', 'd', 'e', 'f'
            };
        private static char[] upperHexDigits
            =
            {
                '0', '1', '2', '3',
                '4', '5', '6', '7',
                '8', '9', 'A', 'B',
                'C', 'D', 'E', 'F'
            };
    }
}
