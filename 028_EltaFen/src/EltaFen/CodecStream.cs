/*
 * Encodes and decodes data as UU, Base64, quoted-printable, URL escapes, ISO-2022-JP, yEnc, hex,
 * HTML entities and a charset conversion, and writes MD5, SHA-1 or HMAC digests. It reads from a
 * caller stream, a file or a byte array, and writes to a caller stream, a file or memory. Callers
 * set the source, target, Operation and options through the setter methods and then call Encode or
 * Decode, which run Execute: it claims the busy flag under SyncRoot, picks Input and Output in a
 * fixed priority order, dispatches on Operation and copies a memory result back into decodedData
 * or options.S. The codec methods share Input, Output, ReadBuffer, WriteBuffer and the ReadPos and
 * WritePos cursors, so one instance runs one operation at a time. UU decoding depends on call
 * order: ReadUUHeader leaves the first body line at the front of ReadBuffer, where DecodeUU
 * begins.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EltaFen
{
    /// <summary>
    /// Much of the state used here lives in ExpectSession fields and in options; the constructor
    /// sets them, and the comments there give the role each one plays in this class.
    /// </summary>
    internal sealed class CodecStream : ExpectSession
    {
        /// <summary>
        /// Operation values. Decoding handles every value except FormatMd5, FormatSha1, FormatHmac
        /// and FormatReserved, which raise ErrorUnsupported. Encoding has a branch for each value
        /// except FormatReserved, for which nothing is written.
        /// </summary>
        public const int FormatUUEncode = 0;
        public const int FormatBase64 = 1;
        public const int FormatQuotedPrintable = 2;
        public const int FormatUrl = 3;
        public const int FormatJis = 4;
        public const int FormatYEnc = 5;
        public const int FormatMd5 = 6;
        public const int FormatSha1 = 7;
        public const int FormatHex = 8;
        public const int FormatHtml = 9;
        public const int FormatHmac = 10;
        public const int FormatCharset = 11;
        public const int FormatReserved = 12;

        /// <summary>
        /// crcMode values. CrcNone leaves the whole-data value null in both yEnc codecs.
        /// CrcOptional makes DecodeYEnc check crc32 only when the trailer has one. CrcRequired
        /// makes it demand a matching crc32.
        /// </summary>
        internal const int CrcNone = 0;
        internal const int CrcOptional = 1;
        internal const int CrcRequired = 2;

        /// <summary>
        /// Codes carried by ArchiveException. WarningNoAvailable is the exception: it goes to
        /// OnErrorReported when Input.Length() fails, and the run continues with progress off.
        /// </summary>
        public const int ErrorProtocol = 1;
        public const int ErrorCreateFile = 3;
        public const int ErrorOpenFile = 4;
        public const int ErrorRead = 5;
        public const int ErrorWrite = 6;
        public const int ErrorNoFileName = 7;
        public const int ErrorFileExists = 8;
        public const int ErrorBusy = 9;
        public const int ErrorArgument = 10;
        public const int ErrorUnsupported = 19;
        public const int WarningNoAvailable = 20;

        /// <summary>
        /// Names passed to HashAlgorithm.Create and compared with the first part of the HMAC
        /// algorithm setting.
        /// </summary>
        private const string HashMd5 = "MD5";
        private const string HashSha1 = "SHA1";

        /// <summary>
        /// busyAction values. Any value other than ActionIdle makes a second Execute throw
        /// ErrorBusy.
        /// </summary>
        private const int ActionIdle = 0;
        private const int ActionDecode = 1;
        private const int ActionEncode = 2;

        /// <summary>
        /// States shared by two parsers. In ReadUUHeader they mean find "begin ", read the mode,
        /// read the name. In DecodeYEnc they mean expect =ybegin, expect =ypart, body lines.
        /// </summary>
        private const int StageBegin = 1;
        private const int StageSecond = 2;
        private const int StageBody = 3;

        /// <summary>
        /// Set under SyncRoot at the start of Execute and returned to ActionIdle in its finally
        /// block.
        /// </summary>
        private int busyAction;
        /// <summary>
        /// Streams of the current run. Execute chooses them and CloseStreams sets them back to
        /// null.
        /// </summary>
        internal StreamAdapter2 Input;
        internal StreamAdapter2 Output;
        /// <summary>
        /// When false, ReportProgress fires nothing, but Execute still fires its opening 0% event
        /// whenever ReadOffset is non-zero.
        /// </summary>
        private bool progressEnabled;
        /// <summary>
        /// Lets OpenOutputFile replace an existing file; it is also passed to FileWriteStream for
        /// encoded output.
        /// </summary>
        private bool overwrite;
        protected internal int Operation;
        /// <summary>
        /// Name written into UU and yEnc headers. A UU or yEnc decode replaces it with the name
        /// found in the data.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Plain bytes. They are the encode source when decodedFile does not pass the EntryInfo
        /// check, and they hold the decode result when output went to memory.
        /// </summary>
        private byte[] decodedData;
        private string encodedFile;
        private string decodedFile;
        /// <summary>
        /// Caller-supplied streams. When set they take priority over files and byte arrays, and
        /// CloseStreams leaves them open because IsStarted and options.m stay false for them.
        /// </summary>
        private StreamAdapter2 inputStream;
        private StreamAdapter2 outputStream;
        /// <summary>
        /// Only passed to FileWriteStream when encoding to a file.
        /// </summary>
        private long maxFileSize;
        /// <summary>
        /// Index of the LineBuffers entry that WriteBuffer points to; FlushQpLine flips it between
        /// 0 and 1.
        /// </summary>
        internal int BufferIndex;
        /// <summary>
        /// Cursors into ReadBuffer and WriteBuffer used by the UU and quoted-printable codecs; they
        /// stay -1 until a codec sets them.
        /// </summary>
        internal int ReadPos;
        internal int WritePos;
        internal byte[][] LineBuffers;
        /// <summary>
        /// 63 bytes. It is first the window in which the UU header is searched, then it holds one
        /// UU line: a length char, 60 data chars and CR LF.
        /// </summary>
        internal byte[] ReadBuffer;
        internal byte[] WriteBuffer;
        /// <summary>
        /// Defaults to CrcRequired in the constructor.
        /// </summary>
        private int crcMode;
        /// <summary>
        /// Indexed by character code minus 32 for codes 32 to 127. EncodeUrl copies a byte in that
        /// range unescaped only when its entry is true.
        /// </summary>
        internal bool[] SafeChars;
        private CodecOptions options;

        /// <summary>
        /// Static tables shared by all instances; every constructor refills them through
        /// InitBase64Tables.
        /// </summary>
        private static char[] Base64Chars = new char[64];
        /// <summary>
        /// Maps a character code to its 6-bit Base64 value, with 99 marking the '=' pad.
        /// DecodeBase64 skips codes at or above Base64ValuesLength (128).
        /// </summary>
        private static sbyte[] Base64Values = new sbyte[128];
        private static int Base64ValuesLength = Base64Values.Length;
        /// <summary>
        /// Digit tables indexed by nibble. IsLogging chooses between them in the encoders;
        /// FlushQpLine and EncodeQuotedPrintable always use the uppercase table.
        /// </summary>
        private static char[] LowerHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
        private static char[] UpperHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Sets the defaults: Base64 lines of 76 chars with CRLF breaks, yEnc lines of 128 bytes,
        /// progress steps of 1%, lowercase hex, SHA1 for HMAC, CRC required and single-part yEnc.
        /// Only a listener that is a uP is kept, in options.X; any other object is ignored.
        /// </summary>
        public CodecStream(object progressListener, object owner) : base(owner)
        {
            options = new CodecOptions();
            // SendBuffer holds the HMAC key bytes and stays empty until SetHmacKey receives text.
            SendBuffer = EmptyBytes;
            options.V = HashSha1;
            busyAction = ActionIdle;
            Input = null;
            Output = null;
            // ReadOffset is the progress step in percent and WriteOffset the multiplier of the
            // next step to report. A ReadOffset of 0 turns progress off.
            ReadOffset = 1;
            WriteOffset = 1;
            // Position later holds the input length measured at the start of a run.
            Position = 0;
            progressEnabled = true;
            overwrite = false;
            Operation = FormatUUEncode;
            fileName = "";
            // Protocol is the mode text written after "begin " in UU output; ReadUUHeader replaces
            // it with the mode it reads.
            Protocol = "755";
            options.S = EmptyBytes;
            decodedData = EmptyBytes;
            encodedFile = "";
            decodedFile = "";
            inputStream = null;
            outputStream = null;
            // IsStarted and options.m record whether Execute built Input and Output itself, so
            // CloseStreams closes only those. IsRunning records that output goes to a file.
            IsStarted = false;
            options.m = false;
            IsRunning = false;
            // PendingBytes is the Base64 line length in characters.
            PendingBytes = 76;
            options.P = false;
            maxFileSize = 0L;
            BufferIndex = 0;
            ReadPos = -1;
            WritePos = -1;
            options.Q = 0L;
            // MaxRetries is the yEnc line length in encoded bytes.
            MaxRetries = 128;
            crcMode = CrcRequired;
            options.N = 0;
            options.X = null;
            // IsVerbose switches the CRLF breaks in Base64 output.
            IsVerbose = true;
            // Entry i covers character code i + 32. SetSafeChar and SetSafeChars change this array
            // for this instance only.
            SafeChars = new bool[] { false, false, false, false, false, false, false, false, false, false, true, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false };
            // IsLogging selects uppercase hex digits for URL escapes, hex output and the CRC
            // fields of yEnc trailers.
            IsLogging = false;
            if (progressListener is uP)
            {
                options.X = (uP)progressListener;
            }
            // Two 100-byte buffers let FlushQpLine carry the overflow of a full quoted-printable
            // line into the other buffer while the first is written. 100 bytes leaves room for 76
            // chars, one escape triple, a soft-break '=' and CRLF.
            LineBuffers = new byte[2][];
            LineBuffers[0] = new byte[100];
            LineBuffers[1] = new byte[100];
            ReadBuffer = new byte[63];
            WriteBuffer = LineBuffers[BufferIndex];
            // Rebuilds the shared static tables on every construction.
            InitBase64Tables();
        }

        /// <summary>
        /// Handles four named settings. When setting.IsEnabled() is true, the current value is
        /// returned as text. Otherwise the value is read from the setting, stored through the
        /// matching setter, and an empty string is returned. Any other name is handed to the base
        /// class.
        /// </summary>
        protected internal override string ParseConfigProperty(SettingParser setting)
        {
            if (setting.MatchesName("MaxFileSize"))
            {
                if (setting.IsEnabled())
                {
                    // GetStoredString returns maxFileSize.
                    return "" + GetStoredString();
                }
                SetMaxFileSize(setting.GetInt64());
            }
            else if (setting.MatchesName("HMACKey"))
            {
                if (setting.IsEnabled())
                {
                    // The key comes back as SendBuffer decoded by DecodeDefaultText, so a key set
                    // in 0x hex form returns as its decoded bytes, not as the hex text.
                    return IsMonoRuntime();
                }
                SetHmacKey(setting.GetValue());
            }
            else if (setting.MatchesName("HMACAlgorithm"))
            {
                if (setting.IsEnabled())
                {
                    return WaitRemaining();
                }
                SetHmacAlgorithm(setting.GetValue());
            }
            else if (setting.MatchesName("Base64LineLength"))
            {
                if (setting.IsEnabled())
                {
                    return "" + GetLineLength();
                }
                SetLineLength(setting.GetInt32());
            }
            else
            {
                return base.ParseConfigProperty(setting);
            }
            return "";
        }

        /// <summary>
        /// Clears the caller streams, both byte arrays and both file names, so the next run has no
        /// source or target until new ones are set. fileName, Operation and the other settings keep
        /// their values.
        /// </summary>
        public void RaiseInterrupted()
        {
            inputStream = null;
            outputStream = null;
            decodedData = EmptyBytes;
            options.S = EmptyBytes;
            decodedFile = "";
            encodedFile = "";
        }

        /// <summary>
        /// Runs synchronously on the calling thread through Execute, which chooses source and
        /// target.
        /// </summary>
        public void Decode()
        {
            Run(ActionDecode);
        }

        public void Encode()
        {
            Run(ActionEncode);
        }

        /// <summary>
        /// Returns ReadOffset, the progress step in percent.
        /// </summary>
        public int GetStoredInt()
        {
            return ReadOffset;
        }

        /// <summary>
        /// Negative steps become 0, which turns off every progress event.
        /// </summary>
        public void SetProgressStep(int value)
        {
            ReadOffset = value > -1 ? value : 0;
        }

        /// <summary>
        /// Returns progressEnabled.
        /// </summary>
        public bool IsShiftJisCodePage()
        {
            return progressEnabled;
        }

        public void SetProgressEnabled(bool value)
        {
            progressEnabled = value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(string value)
        {
            // Null becomes an empty string, so the Length and Contains calls on fileName later in
            // the run never see null.
            fileName = value != null ? value : "";
        }

        public void SetDecodedData(byte[] value)
        {
            // Passes the result of NullToEmptyBytes to the ranged overload, which stores what
            // CopyBytesRange returns.
            value = CertificateCodec.NullToEmptyBytes(value);
            SetDecodedData(value, 0, value.Length);
        }

        public void SetDecodedData(byte[] value, int offset, int length)
        {
            decodedData = CertificateCodec.CopyBytesRange(value, offset, length);
        }

        /// <summary>
        /// After a decode into memory, this holds the result of that run.
        /// </summary>
        public byte[] GetDecodedData()
        {
            return decodedData;
        }

        public void SetEncodedData(byte[] value)
        {
            value = CertificateCodec.NullToEmptyBytes(value);
            SetEncodedData(value, 0, value.Length);
        }

        public void SetEncodedData(byte[] value, int offset, int length)
        {
            // Stored in options.S. It is the decode source when no caller stream and no
            // encodedFile are set.
            options.S = CertificateCodec.CopyBytesRange(value, offset, length);
        }

        /// <summary>
        /// Returns options.S. That is the decode source, and it is also the encode result when
        /// output went to memory.
        /// </summary>
        public byte[] ThrowPendingErrors()
        {
            return options.S;
        }

        /// <summary>
        /// Decode target file and encode source. For encoding, the file is read only when new
        /// EntryInfo(decodedFile).o() returns true; otherwise decodedData is encoded.
        /// </summary>
        public void SetDecodedFile(string value)
        {
            decodedFile = value;
        }

        /// <summary>
        /// Returns decodedFile.
        /// </summary>
        public string GetSynchronizeEvents()
        {
            return decodedFile;
        }

        /// <summary>
        /// Encode target file and decode source. An empty string sends encoded output to memory and
        /// makes decoding read options.S.
        /// </summary>
        public void SetEncodedFile(string value)
        {
            encodedFile = value;
        }

        /// <summary>
        /// Returns encodedFile without changing any state.
        /// </summary>
        public string ResetSession()
        {
            return encodedFile;
        }

        /// <summary>
        /// Takes priority over encodedFile and decodedFile in the next run; Execute does not close
        /// it.
        /// </summary>
        public void SetInputStream(StreamAdapter2 stream)
        {
            inputStream = stream;
        }

        public void SetOutputStream(StreamAdapter2 stream)
        {
            outputStream = stream;
        }

        public bool GetOverwrite()
        {
            return overwrite;
        }

        /// <summary>
        /// Sets overwrite, which OpenOutputFile and FileWriteStream consult.
        /// </summary>
        public void SetAbsoluteTimeout(bool value)
        {
            overwrite = value;
        }

        public bool GetError()
        {
            return options.P;
        }

        public void SetOptionFlag(bool value)
        {
            options.P = value;
        }

        public int GetOperation()
        {
            return Operation;
        }

        public void SetOperation(int value)
        {
            // Any int is accepted. A value outside the Format constants reaches the switches in
            // Execute: decoding then throws ErrorUnsupported and encoding writes nothing.
            Operation = value;
        }

        public int GetLineLength()
        {
            return PendingBytes;
        }

        public void SetLineLength(int value)
        {
            // No range check here. EncodeBase64 breaks a line only when its count of output chars
            // equals this value, and that count grows in steps of 4, so only positive multiples of
            // 4 produce breaks.
            PendingBytes = value;
        }

        /// <summary>
        /// Returns maxFileSize.
        /// </summary>
        public long GetStoredString()
        {
            return maxFileSize;
        }

        public void SetMaxFileSize(long value)
        {
            maxFileSize = value;
        }

        public string IsMonoRuntime()
        {
            return CertificateCodec.DecodeDefaultText(SendBuffer);
        }

        public void SetHmacKey(string value)
        {
            // Null or empty text clears the key.
            if (value != null && value.Length != 0)
            {
                SendBuffer = CertificateCodec.EncodeDefaultBytes(value);
                // A leading "0" followed by "x" or "X" (bytes 48, then 120 or 88), with more bytes
                // after it, marks a hex key. "0x4142" yields the two bytes 0x41 0x42 through
                // FromHex; other text keeps the bytes from EncodeDefaultBytes.
                if (SendBuffer.Length > 2 && SendBuffer[0] == 48 && (SendBuffer[1] == 120 || SendBuffer[1] == 88))
                {
                    SendBuffer = FromHex(SendBuffer, 2, SendBuffer.Length - 2);
                }
            }
            else
            {
                SendBuffer = EmptyBytes;
            }
        }

        /// <summary>
        /// Returns the HMAC algorithm text in options.V; the default is "SHA1".
        /// </summary>
        public string WaitRemaining()
        {
            return options.V;
        }

        public void SetHmacAlgorithm(string value)
        {
            // The form is a name, optionally followed by '-' and a bit count. EncodeHmac uses the
            // count to shorten the digest, so "SHA1-96" keeps 12 bytes. No check is made here.
            options.V = value;
        }

        public string GetFilePermissions()
        {
            // Returns Protocol, the UU mode text.
            return Protocol;
        }

        public void SetFilePermissions(string value)
        {
            Protocol = value != null ? value : "";
        }

        public int GetCrcMode()
        {
            return crcMode;
        }

        public void SetCrcMode(int value)
        {
            // Accepts any int. DecodeYEnc treats every value other than CrcNone and CrcOptional as
            // CrcRequired, and any value other than CrcNone makes EncodeYEnc write crc32 fields.
            crcMode = value;
        }

        public long GetPartSize()
        {
            return options.Q;
        }

        public void SetPartSize(long value)
        {
            // Negative values become 0. A part size of 0 keeps yEnc output in one part whatever
            // the input size.
            options.Q = value < 0L ? 0L : value;
        }

        public int GetYEncLineLength()
        {
            return MaxRetries;
        }

        public void SetYEncLineLength(int value)
        {
            // Zero or negative values fall back to 128.
            MaxRetries = value <= 0 ? 128 : value;
        }

        /// <summary>
        /// Slides length bytes from offset to the front of ReadBuffer, fills the rest of its 63
        /// bytes from Input, and returns everything held as text. Keeping a tail lets a token split
        /// across two reads still be found. A read that adds nothing returns text exactly length
        /// chars long, which callers treat as end of data.
        /// </summary>
        private string ReadHeaderChunk(int offset, int length)
        {
            Array.Copy(ReadBuffer, offset, ReadBuffer, 0, length);
            int count = Input.Read(ReadBuffer, length, 63 - length);
            // End of data (-1) counts as zero new bytes.
            if (count == -1)
            {
                count = 0;
            }
            return CertificateCodec.DecodeAsciiOrLatin1Range(ReadBuffer, 0, count + length);
        }

        /// <summary>
        /// Scans Input for "begin", a mode and a name ending at LF. It stores the mode in Protocol
        /// and returns the name, joined to the folder part of the current fileName when fileName
        /// contains BackslashString. Its last ReadHeaderChunk leaves the bytes after the header
        /// line at the front of ReadBuffer, where DecodeUU starts, so no other read of Input may
        /// come in between.
        /// </summary>
        internal string ReadUUHeader()
        {
            TextBuffer name = null;
            int index, length;
            int stage = StageBegin;
            string text = ReadHeaderChunk(0, 0);
            while (true)
            {
                switch (stage)
                {
                    case StageBegin:
                        if ((index = text.IndexOf("begin ")) != -1)
                        {
                            stage = StageSecond;
                            length = text.Length - (index + 6);
                            text = ReadHeaderChunk(index + 6, length);
                        }
                        else
                        {
                            // No match: keep the last 5 chars, one fewer than "begin ", so a
                            // keyword cut by the read boundary is found after the next read. If
                            // nothing new arrives, the header is missing.
                            text = ReadHeaderChunk(text.Length - 5, 5);
                            if (text.Length == 5)
                            {
                                throw new ArchiveException(ErrorProtocol, "Protocol error.");
                            }
                        }
                        break;
                    case StageSecond:
                        if ((index = text.IndexOf(' ')) != -1)
                        {
                            // Everything before the first space is the mode, e.g. "644" from "644
                            // a.txt".
                            Protocol = ByteConverter.SubstringRange(text, 0, index);
                            stage = StageBody;
                            length = text.Length - (index + 1);
                            name = new TextBuffer();
                            text = ReadHeaderChunk(index + 1, length);
                        }
                        else
                        {
                            // No space in the chunk: go back to the begin search on the same text,
                            // which keeps its last 5 chars if no "begin " is found.
                            stage = StageBegin;
                        }
                        break;
                    case StageBody:
                        if ((index = text.IndexOf('\n')) != -1)
                        {
                            length = text.Length - (index + 1);
                            // Re-read so that ReadBuffer starts at the first body byte; the
                            // returned text is not needed.
                            ReadHeaderChunk(index + 1, length);
                            // Drop a CR only when the first CRLF in the text ends at this LF.
                            if (text.IndexOf("\r\n") + 1 == index)
                            {
                                index--;
                            }
                            // The name is the pieces banked from earlier chunks plus this chunk up
                            // to the line end.
                            text = name.ToString() + ByteConverter.SubstringRange(text, 0, index);
                            // With fileName "dir" + BackslashString + "old" and header name
                            // "a.txt", the result is "dir" + BackslashString + "a.txt".
                            if (fileName.Contains(BackslashString))
                            {
                                fileName = fileName.Substring(0, fileName.LastIndexOf(BackslashString) + BackslashString.Length) + text;
                            }
                            else
                            {
                                fileName = text;
                            }
                            return fileName;
                        }
                        // No LF yet: bank all but the last char of the chunk in name and keep that
                        // char, so a CR cut off before its LF is still seen next time. A read that
                        // adds nothing means the header line never ends.
                        length = text.Length;
                        name.Append(ByteConverter.SubstringRange(text, 0, length - 1));
                        text = ReadHeaderChunk(length - 1, 1);
                        if (text.Length == 1)
                        {
                            throw new ArchiveException(ErrorProtocol, "Protocol error.");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Opens a decode target as an ArchiveWriter. An existing file with overwrite false raises
        /// ErrorFileExists. An IOException becomes ErrorOpenFile when the entry exists and
        /// ErrorCreateFile when it does not.
        /// </summary>
        private void OpenOutputFile(string path)
        {
            EntryInfo entry = new EntryInfo(path);
            if (!overwrite && entry.o())
            {
                throw new ArchiveException(ErrorFileExists, "File \"" + path + "\" exists and Overwrite is set to false.");
            }
            if (!entry.o())
            {
                entry.ne();
            }
            try
            {
                Output = new ArchiveWriter(path);
            }
            catch (IOException)
            {
                if (entry.o())
                {
                    throw new ArchiveException(ErrorOpenFile, "Cannot open file \"" + path + "\".");
                }
                throw new ArchiveException(ErrorCreateFile, "Cannot create file \"" + path + "\".");
            }
        }

        /// <summary>
        /// Rejects a UU header name that resolves outside the folder of prefix. prefix is the
        /// fileName in effect before the header was read; when it has no BackslashString, the
        /// current directory is used instead.
        /// </summary>
        private void CheckHeaderPath(string prefix, string path)
        {
            string baseDir = "";
            int separator = prefix.LastIndexOf(BackslashString);
            if (separator != -1)
            {
                baseDir = prefix.Substring(0, separator + BackslashString.Length);
            }
            string root = Path.GetFullPath(baseDir.Length > 0 ? baseDir : ".");
            // Without a trailing separator, a root of C:\out would also prefix-match
            // C:\outside\a.txt.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // The comparison is ordinal but case-insensitive, so paths that differ only in letter
            // case still match.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArchiveException(ErrorProtocol, "Protocol error. File name \"" + path + "\" lies outside the output folder.");
            }
        }

        private void OpenEncodedOutputFile(string path)
        {
            // maxFileSize and overwrite are handed to FileWriteStream; Execute later reads its
            // GetRenameCount.
            Output = new FileWriteStream(path, maxFileSize, overwrite);
        }

        /// <summary>
        /// Closes only the streams Execute built (IsStarted for Input, options.m for Output) and
        /// ignores an IOException from either. It then drops both references, so caller streams
        /// stay open and the next run starts with none.
        /// </summary>
        private void CloseStreams()
        {
            try
            {
                if (IsStarted && Input != null)
                {
                    Input.Close();
                }
            }
            catch (IOException)
            {
            }
            try
            {
                if (options.m && Output != null)
                {
                    Output.Close();
                }
            }
            catch (IOException)
            {
            }
            Input = null;
            Output = null;
        }

        /// <summary>
        /// options.N is reset to 0 before encoding to a file. It is set from FileReadStream or
        /// FileWriteStream after a run that used one.
        /// </summary>
        public int GetRenameCount()
        {
            return options.N;
        }

        public bool IsIdle()
        {
            return busyAction == ActionIdle;
        }

        public int GetAction()
        {
            return busyAction;
        }

        /// <summary>
        /// Values other than ActionDecode and ActionEncode pass through Execute without reading or
        /// writing anything.
        /// </summary>
        public void Run(int action)
        {
            Execute(action);
        }

        /// <summary>
        /// Claims the instance under SyncRoot, so a concurrent or re-entrant call throws ErrorBusy
        /// instead of sharing the buffers. The finally block closes what was opened here and
        /// returns to ActionIdle after a codec throws as well as after success. An IOException from
        /// the codecs surfaces as ArchiveException; other exception types pass through unchanged.
        /// </summary>
        private void Execute(int action)
        {
            lock (SyncRoot)
            {
                if (busyAction != ActionIdle)
                {
                    throw new ArchiveException(ErrorBusy, "Control is busy.");
                }
                busyAction = action;
            }
            if (ReadOffset != 0)
            {
                // Report 0% before any data moves.
                FireProgress(0);
            }
            // Progress starts again from the first step.
            WriteOffset = 1;
            try
            {
                try
                {
                    Input = inputStream;
                    Output = outputStream;
                    // Reset at the start of each run so CloseStreams only closes streams built in
                    // this run.
                    options.m = false;
                    IsStarted = false;
                    switch (action)
                    {
                        case ActionDecode:
                            // Decode source priority: caller stream, then encodedFile, then the
                            // bytes in options.S.
                            if (Input == null)
                            {
                                if (encodedFile.Length > 0)
                                {
                                    Input = new FileReadStream(encodedFile);
                                }
                                else
                                {
                                    Input = new ByteStream(options.S);
                                }
                                IsStarted = true;
                            }
                            // Keep the caller's fileName. ReadUUHeader replaces it, and
                            // CheckHeaderPath needs the old value to know the allowed folder.
                            string namePrefix = fileName;
                            if (Operation == FormatUUEncode)
                            {
                                // Must run before the output is chosen, since the header supplies
                                // the target name.
                                fileName = ReadUUHeader();
                            }
                            // Decode target priority: caller stream, then decodedFile, then for UU
                            // the name from the header, else memory.
                            if (Output == null)
                            {
                                if (decodedFile.Length > 0)
                                {
                                    OpenOutputFile(decodedFile);
                                    IsRunning = true;
                                }
                                else if (Operation == FormatUUEncode && fileName.Length > 0)
                                {
                                    // Confines the header-derived name to the folder of the
                                    // caller's original fileName before any file is created.
                                    CheckHeaderPath(namePrefix, fileName);
                                    OpenOutputFile(fileName);
                                    IsRunning = true;
                                }
                                else
                                {
                                    Output = new StreamBuffer();
                                }
                                options.m = true;
                            }
                            // Position holds the input size at the start, so ReportProgress can
                            // turn the bytes left into a percentage. If Length() fails, Position 0
                            // suppresses every percentage.
                            if (ReadOffset != 0)
                            {
                                try
                                {
                                    Position = Input.Length();
                                }
                                catch (Exception)
                                {
                                    OnErrorReported(WarningNoAvailable, "The specified stream does not support Available().");
                                    Position = 0;
                                }
                            }
                            switch (Operation)
                            {
                                case FormatUUEncode:
                                    DecodeUU();
                                    break;
                                case FormatBase64:
                                    DecodeBase64();
                                    break;
                                case FormatQuotedPrintable:
                                    DecodeQuotedPrintable();
                                    break;
                                case FormatUrl:
                                    DecodeUrl();
                                    break;
                                case FormatJis:
                                    DecodeJis();
                                    break;
                                case FormatYEnc:
                                    DecodeYEnc();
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
                                default:
                                    throw new ArchiveException(ErrorUnsupported, "The current format does not support decoding.");
                            }
                            // Copy the rename count from a file source.
                            if (Input is FileReadStream)
                            {
                                options.N = ((FileReadStream)Input).GetRenameCount();
                            }
                            if (Output is StreamBuffer)
                            {
                                // A memory target becomes the result of the run in decodedData.
                                decodedData = ((StreamBuffer)Output).ToArray();
                            }
                            break;
                        case ActionEncode:
                            // Encode source priority: caller stream, then decodedFile when
                            // EntryInfo.o() is true for it, then decodedData.
                            if (Input == null)
                            {
                                if (new EntryInfo(decodedFile).o())
                                {
                                    try
                                    {
                                        Input = new FileReaderStream(decodedFile);
                                    }
                                    catch (FileNotFoundException)
                                    {
                                        throw new ArchiveException(ErrorOpenFile, "Cannot open file \"" + decodedFile + "\".");
                                    }
                                }
                                else
                                {
                                    Input = new ByteStream(decodedData);
                                }
                                IsStarted = true;
                            }
                            if (Output == null)
                            {
                                if (encodedFile.Length > 0)
                                {
                                    // N reads 0 if the file writer cannot be created.
                                    options.N = 0;
                                    OpenEncodedOutputFile(encodedFile);
                                    IsRunning = true;
                                }
                                else
                                {
                                    Output = new StreamBuffer();
                                }
                                options.m = true;
                            }
                            if (ReadOffset != 0)
                            {
                                try
                                {
                                    Position = Input.Length();
                                }
                                catch (Exception)
                                {
                                    OnErrorReported(WarningNoAvailable, "The specified stream does not support Available().");
                                    Position = 0;
                                }
                            }
                            switch (Operation)
                            {
                                case FormatUUEncode:
                                    // UU needs a name for its begin line. With a file target, an
                                    // empty fileName falls back to encodedFile; with a stream or
                                    // memory target, an empty name is an error.
                                    if (IsRunning && fileName.Length == 0)
                                    {
                                        fileName = encodedFile;
                                    }
                                    else if (!IsRunning && fileName.Length == 0)
                                    {
                                        throw new ArchiveException(ErrorNoFileName, "No FileName is provided.");
                                    }
                                    EncodeUU();
                                    break;
                                case FormatBase64:
                                    EncodeBase64();
                                    break;
                                case FormatQuotedPrintable:
                                    EncodeQuotedPrintable();
                                    break;
                                case FormatUrl:
                                    EncodeUrl();
                                    break;
                                case FormatJis:
                                    EncodeJis();
                                    break;
                                case FormatMd5:
                                    WriteHash(HashMd5);
                                    break;
                                case FormatSha1:
                                    WriteHash(HashSha1);
                                    break;
                                case FormatYEnc:
                                    EncodeYEnc();
                                    break;
                                case FormatHex:
                                    EncodeHex();
                                    break;
                                case FormatHtml:
                                    EncodeHtml();
                                    break;
                                case FormatHmac:
                                    EncodeHmac();
                                    break;
                                case FormatCharset:
                                    EncodeCharset();
                                    break;
                            }
                            if (Output is FileWriteStream)
                            {
                                // FileWriteStream reports its rename count into options.N.
                                options.N = ((FileWriteStream)Output).GetRenameCount();
                            }
                            if (Output is StreamBuffer)
                            {
                                // A memory target becomes the encoded result in options.S.
                                options.S = ((StreamBuffer)Output).ToArray();
                            }
                            break;
                    }
                }
                catch (IOException e)
                {
                    throw new ArchiveException(e);
                }
            }
            finally
            {
                // Runs before busyAction is cleared, so a new run cannot start while streams are
                // still open.
                CloseStreams();
                busyAction = ActionIdle;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Turns consumed input into a percentage of Position and fires one event for each
        /// ReadOffset step passed since the last call, so a jump is reported as every step in
        /// between. With ReadOffset 10, Position 1000 and 650 bytes left, the percentage is 35;
        /// events 10, 20 and 30 fire, leaving WriteOffset at 4.
        /// </summary>
        private void ReportProgress()
        {
            if (ReadOffset != 0 && Position != 0 && progressEnabled)
            {
                try
                {
                    int percent = (Position - Input.Length()) * 100 / Position;
                    while (percent >= ReadOffset * WriteOffset)
                    {
                        FireProgress(ReadOffset * WriteOffset);
                        WriteOffset++;
                    }
                }
                catch (IOException)
                {
                    // A failing Length() here becomes ErrorRead.
                    throw new ArchiveException(ErrorRead, "Cannot read from input stream.");
                }
            }
        }

        /// <summary>
        /// Builds the 64-character alphabet in Base64Chars and its reverse in Base64Values. Entries
        /// 0 through 'z' start at -1, so characters up to 'z' that are outside the alphabet are
        /// skipped, and '=' gets 99 as the pad marker.
        /// </summary>
        internal void InitBase64Tables()
        {
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            for (int i = 0; i < alphabet.Length; i++)
            {
                Base64Chars[i] = alphabet[i];
            }
            for (int i = 0; i <= 'z'; i++)
            {
                Base64Values[i] = -1;
            }
            for (int i = 0; i < alphabet.Length; i++)
            {
                Base64Values[alphabet[i]] = (sbyte)i;
            }
            Base64Values['='] = 99;
        }

        public bool GetLineBreaks()
        {
            // Returns IsVerbose.
            return IsVerbose;
        }

        public void SetLineBreaks(bool value)
        {
            IsVerbose = value;
        }

        /// <summary>
        /// Reads up to 3 bytes at a time and writes 4 alphabet characters, padding with '=' when
        /// fewer than 3 arrive. The bytes 77, 97 ("Ma") give "TWE=". Read returning -1 ends the
        /// output without a trailing line break.
        /// </summary>
        internal void EncodeBase64()
        {
            byte[] block = new byte[3];
            int count;
            int lineLength = 0;
            while (true)
            {
                count = Input.Read(block);
                ReportProgress();
                switch (count)
                {
                    case -1:
                        return;
                    case 1:
                        Output.Write(Base64Chars[block[0] >> 2 & 63]);
                        Output.Write(Base64Chars[block[0] << 4 & 48]);
                        Output.Write('=');
                        Output.Write('=');
                        break;
                    case 2:
                        Output.Write(Base64Chars[block[0] >> 2 & 63]);
                        Output.Write(Base64Chars[(block[0] << 4 & 48) + (block[1] >> 4 & 15)]);
                        Output.Write(Base64Chars[block[1] << 2 & 60]);
                        Output.Write('=');
                        break;
                    case 3:
                        Output.Write(Base64Chars[block[0] >> 2 & 63]);
                        Output.Write(Base64Chars[(block[0] << 4 & 48) + (block[1] >> 4 & 15)]);
                        Output.Write(Base64Chars[(block[1] << 2 & 60) + (block[2] >> 6 & 3)]);
                        Output.Write(Base64Chars[block[2] & 63]);
                        break;
                }
                // Each block adds 4 characters. With the default of 76, a CRLF follows every 19th
                // block, and only when IsVerbose is set.
                lineLength += 4;
                if (lineLength == PendingBytes)
                {
                    if (IsVerbose)
                    {
                        Output.Write(CarriageReturnBytes);
                        Output.Write(LineFeedBytes);
                    }
                    lineLength = 0;
                }
            }
        }

        /// <summary>
        /// Collects 4 alphabet values at a time from a 64 KB read buffer, skipping anything outside
        /// the alphabet such as CR, LF and spaces, and turns each group into up to 3 bytes. When
        /// input ends, a partly filled group is dropped.
        /// </summary>
        internal void DecodeBase64()
        {
            sbyte[] group = new sbyte[4];
            int value, count;
            byte[] buffer = new byte[65536];
            int position = 0;
            int length = 0;
            while (true)
            {
                int filled = 0;
                while (filled < 4)
                {
                    if (position >= length)
                    {
                        position = 0;
                        length = Input.Read(buffer);
                    }
                    ReportProgress();
                    if (length <= 0)
                    {
                        return;
                    }
                    value = buffer[position++];
                    if (value < Base64ValuesLength && Base64Values[value] >= 0)
                    {
                        group[filled++] = Base64Values[value];
                    }
                }
                // 99 in the last place means 2 bytes, 99 in the last two places means 1 byte.
                // "TWE=" gives values 19, 22, 4, 99: count 2, bytes (19 << 2 | 22 >> 4) = 77 and
                // (22 << 4 | 4 >> 2) & 255 = 97.
                count = group[3] == 99 ? group[2] == 99 ? 1 : 2 : 3;
                switch (count)
                {
                    case 1:
                        Output.Write((group[0] << 2 | group[1] >> 4) & 255);
                        break;
                    case 2:
                        Output.Write((group[0] << 2 | group[1] >> 4) & 255);
                        Output.Write((group[1] << 4 | group[2] >> 2) & 255);
                        break;
                    case 3:
                        Output.Write((group[0] << 2 | group[1] >> 4) & 255);
                        Output.Write((group[1] << 4 | group[2] >> 2) & 255);
                        Output.Write((group[2] << 6 | (byte)group[3]) & 255);
                        break;
                }
            }
        }

        internal bool IsSafeChar(char value)
        {
            // Codes below 32, or 128 and above, return true without a table lookup; the rest read
            // SafeChars at code minus 32.
            return value < ' ' || value >= 128 || SafeChars[value - 32];
        }

        internal void SetSafeChar(char value, bool safe)
        {
            // Codes outside 32 to 127 are ignored.
            if (value >= ' ' && value < 128)
            {
                SafeChars[value - 32] = safe;
            }
        }

        internal void SetSafeChars(bool[] value)
        {
            // Replaces the table this instance uses. It needs an entry for every code from 32 to
            // 127, since lookups index it by code minus 32.
            SafeChars = value;
        }

        /// <summary>
        /// Copies each byte from 32 to 127 whose SafeChars entry is true and writes every other
        /// byte as '%' plus two hex digits. Byte 0xE9 becomes "%e9", or "%E9" with uppercase hex.
        /// It works in 4 KB chunks rather than holding the whole input.
        /// </summary>
        internal void EncodeUrl()
        {
            char[] digits = IsLogging ? UpperHexDigits : LowerHexDigits;
            byte[] buffer = new byte[4096];
            int count;
            byte[] escape = new byte[3];
            // 37 is '%', fixed at the front of the reused escape triple.
            escape[0] = 37;
            while ((count = Input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    byte value = buffer[i];
                    if (value >= 32 && value < 128 && SafeChars[value - 32])
                    {
                        Output.Write((int)value);
                    }
                    else
                    {
                        escape[1] = (byte)digits[value >> 4 & 15];
                        escape[2] = (byte)digits[value & 15];
                        Output.WriteBytes(escape, 0, 3);
                    }
                }
                ReportProgress();
            }
        }

        /// <summary>
        /// Holds the whole input in memory, turns it into text with DecodeAsciiOrLatin1 and writes
        /// one value per character: "%41" gives 65, '+' gives 32, anything else its own code. A '%'
        /// without two hex digits after it, including one near the end of the text, is written as
        /// itself, and scanning goes on with the next char.
        /// </summary>
        internal void DecodeUrl()
        {
            ByteBuffer3 data = new ByteBuffer3();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = Input.Read(buffer)) != -1)
            {
                ReportProgress();
                data.AppendRange(buffer, 0, count);
            }
            string text = CertificateCodec.DecodeAsciiOrLatin1(data.ToArray());
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                int value = current;
                if (current == '%')
                {
                    try
                    {
                        value = int.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber);
                        // Skip the two hex digits just consumed.
                        i += 2;
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (current == '+')
                {
                    value = 32;
                }
                Output.Write(value);
            }
        }

        /// <summary>
        /// Reads all input, decodes it with DecodeDefaultText and re-encodes the text as
        /// ISO-2022-JP in one write.
        /// </summary>
        internal void EncodeJis()
        {
            ByteBuffer3 data = new ByteBuffer3();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = Input.Read(buffer)) != -1)
            {
                ReportProgress();
                data.AppendRange(buffer, 0, count);
            }
            Output.Write(CertificateCodec.EncodeWithEncodingName(CertificateCodec.DecodeDefaultText(data.ToArray()), "ISO-2022-JP"));
        }

        /// <summary>
        /// Reads all input, decodes it as ISO-2022-JP and writes the text re-encoded with
        /// EncodeDefaultBytes.
        /// </summary>
        internal void DecodeJis()
        {
            ByteBuffer3 data = new ByteBuffer3();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = Input.Read(buffer)) != -1)
            {
                ReportProgress();
                data.AppendRange(buffer, 0, count);
            }
            Output.Write(CertificateCodec.EncodeDefaultBytes(CertificateCodec.DecodeWithNamedEncoding(data.ToArray(), "ISO-2022-JP")));
        }

        /// <summary>
        /// Writes the begin line, then one line per read of up to 45 bytes: a length char (count +
        /// 32, so 45 gives 'M'), four chars per 3 input bytes, then CRLF. Each 6-bit value is
        /// offset by 32, except 0, which is written as '`' (96). A backtick line and "end" close
        /// the output once Read returns -1.
        /// </summary>
        internal void EncodeUU()
        {
            int count, value;
            // The header is converted with EncodeDefaultBytes, so the mode and name are written in
            // that encoding.
            Output.Write(CertificateCodec.EncodeDefaultBytes(string.Concat(new string[] { "begin ", Protocol, " ", fileName, "\r\n" })));
            while ((count = Input.Read(ReadBuffer, 0, 45)) != -1)
            {
                ReportProgress();
                // Zero the two bytes after the data so the last group of a short line reads zeros
                // rather than bytes left from the previous line; 45 + 2 fits in the 63-byte
                // ReadBuffer.
                ReadBuffer[count] = ReadBuffer[count + 1] = 0;
                WriteBuffer[0] = (byte)(count + 32);
                ReadPos = 0;
                WritePos = 1;
                // For 45 bytes the loop runs 15 times and fills WriteBuffer with 61 chars before
                // the CRLF.
                while (ReadPos < count)
                {
                    value = ReadBuffer[ReadPos] >> 2;
                    WriteBuffer[WritePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = (ReadBuffer[ReadPos] & 3) << 4 | (ReadBuffer[ReadPos + 1] & 255) >> 4;
                    WriteBuffer[WritePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = (ReadBuffer[ReadPos + 1] & 15) << 2 | (ReadBuffer[ReadPos + 2] & 255) >> 6;
                    WriteBuffer[WritePos++] = (byte)(value == 0 ? 96 : value + 32);
                    value = ReadBuffer[ReadPos + 2] & 63;
                    WriteBuffer[WritePos++] = (byte)(value == 0 ? 96 : value + 32);
                    ReadPos += 3;
                }
                WriteBuffer[WritePos++] = 13;
                WriteBuffer[WritePos++] = 10;
                Output.WriteBytes(WriteBuffer, 0, WritePos);
            }
            Output.Write(CertificateCodec.EncodeDefaultBytes("`\r\nend\r\n"));
        }

        /// <summary>
        /// Decodes the lines that ReadUUHeader left in ReadBuffer, one line per pass. The first
        /// char gives the byte count (char minus 32), every 4 chars give 3 bytes, and only count
        /// bytes are written. After each line, its LF or CRLF is skipped, the unread rest moves to
        /// the front and the freed tail is refilled from Input. Any exception raised while decoding
        /// becomes ErrorProtocol.
        /// </summary>
        internal void DecodeUU()
        {
            int length, first, second, third, fourth;
            // 32767 means no line length seen yet. The first line sets it, and a later shorter
            // line marks lastLine.
            int lineLength = 32767;
            bool lastLine = false;
            int count;
            try
            {
                // 96 is '`', the zero-length line that EncodeUU writes before "end".
                while (ReadBuffer[0] != 96)
                {
                    // 'M' (77) gives 45 bytes.
                    length = ReadBuffer[0] - 32;
                    if (length < lineLength)
                    {
                        if (lineLength == 32767)
                        {
                            lineLength = length;
                        }
                        else
                        {
                            lastLine = true;
                        }
                    }
                    ReadPos = 1;
                    WritePos = 0;
                    while (WritePos < length)
                    {
                        first = ReadBuffer[ReadPos++];
                        // '`' stands for 0, as EncodeUU writes it; other chars are offset by 32.
                        first = first == 96 ? 0 : first - 32;
                        second = ReadBuffer[ReadPos++];
                        second = second == 96 ? 0 : second - 32;
                        // The chars "04)#" (values 16, 20, 9, 3) give 65, 66, 67; the (byte) casts
                        // drop the bits shifted above 8.
                        WriteBuffer[WritePos++] = (byte)((first << 2) + (second >> 4));
                        third = ReadBuffer[ReadPos++];
                        third = third == 96 ? 0 : third - 32;
                        WriteBuffer[WritePos++] = (byte)((second << 4) + (third >> 2));
                        fourth = ReadBuffer[ReadPos++];
                        fourth = fourth == 96 ? 0 : fourth - 32;
                        WriteBuffer[WritePos++] = (byte)((third << 6) + fourth);
                    }
                    // The group loop can fill up to 2 bytes past length; only length bytes are
                    // written.
                    Output.WriteBytes(WriteBuffer, 0, length);
                    if (ReadBuffer[ReadPos] == 10)
                    {
                        ReadPos++;
                    }
                    else if (ReadBuffer[ReadPos] == 13 && ReadBuffer[ReadPos + 1] == 10)
                    {
                        ReadPos += 2;
                    }
                    // ReadPos reaches 63 when a full 61-char line and its CRLF filled the buffer;
                    // then there is nothing to move.
                    if (ReadPos < 63)
                    {
                        Array.Copy(ReadBuffer, ReadPos, ReadBuffer, 0, 63 - ReadPos);
                    }
                    // Refill exactly ReadPos bytes, the space freed at the end of the 63-byte
                    // window.
                    count = Input.Read(ReadBuffer, 63 - ReadPos, ReadPos);
                    ReportProgress();
                    // An empty read ends decoding when lastLine is already set, either by a
                    // shorter line or by an earlier empty read. Otherwise it only sets lastLine,
                    // so lines already buffered are still decoded.
                    if (count <= 0)
                    {
                        if (lastLine)
                        {
                            break;
                        }
                        lastLine = true;
                    }
                }
            }
            catch (Exception)
            {
                throw new ArchiveException(ErrorProtocol, "Protocol error.");
            }
        }

        private static bool IsQpPrintable(int value)
        {
            // Tab and codes 32 to 126 except '=' (61) pass literally; every other byte is escaped.
            return value >= 32 && value <= 60 || value >= 62 && value <= 126 || value == 9;
        }

        /// <summary>
        /// Ends the quoted-printable line in WriteBuffer and switches WriteBuffer to the other
        /// LineBuffers entry. Past 76 bytes it makes a soft break: the cut falls at the first '='
        /// found from index 73 through WritePos - 3, so an escape triple is never split, or else at
        /// 75. The bytes from the cut onward move to the new buffer, and '=' plus CRLF end the old
        /// line.
        /// </summary>
        private void FlushQpLine()
        {
            int end = 75;
            BufferIndex = 1 - BufferIndex;
            byte[] next = LineBuffers[BufferIndex];
            byte last;
            if (WritePos > 76)
            {
                // With WritePos 78 and no '=' at 73 to 75, the line keeps 75 bytes plus '=', and 3
                // bytes carry over.
                for (int i = 73; i < WritePos - 2; i++)
                {
                    if (WriteBuffer[i] == 61)
                    {
                        end = i;
                        break;
                    }
                }
                // WritePos becomes the count carried into the next line.
                WritePos -= end;
                Array.Copy(WriteBuffer, end, next, 0, WritePos);
                // This overwrites the first carried byte in the old buffer only; it has already
                // been copied to next.
                WriteBuffer[end++] = 61;
            }
            else if (WritePos > 0)
            {
                end = WritePos;
                WritePos = 0;
                last = WriteBuffer[end - 1];
                // A space or tab at the line end is replaced in place by an escape, so 32 becomes
                // "=20" and 9 becomes "=09".
                if (last == 32 || last == 9)
                {
                    WriteBuffer[end - 1] = 61;
                    WriteBuffer[end++] = (byte)UpperHexDigits[last >> 4 & 15];
                    WriteBuffer[end++] = (byte)UpperHexDigits[last & 15];
                }
            }
            else
            {
                // An empty line still gets its CRLF.
                end = 0;
            }
            WriteBuffer[end++] = 13;
            WriteBuffer[end++] = 10;
            Output.WriteBytes(WriteBuffer, 0, end);
            // The buffer just written becomes the spare for the next flush.
            WriteBuffer = next;
        }

        /// <summary>
        /// Reads byte by byte. CR LF ends a line through FlushQpLine, printable bytes are copied
        /// and others become '=' plus two uppercase hex digits, and a line past 76 bytes is
        /// soft-broken. A lone CR is escaped, and the byte read after it, held in next, is handled
        /// next, so CR then 'A' gives "=0DA". The last line is written without a trailing CRLF.
        /// </summary>
        internal void EncodeQuotedPrintable()
        {
            int value = Input.ReadByte();
            // 10 doubles as "no byte pending". That works because a CR followed by LF is consumed
            // as a line break and never leaves LF pending.
            int next = 10;
            WritePos = 0;
            while (value != -1)
            {
                if (value == 13)
                {
                    if ((next = Input.ReadByte()) == 10)
                    {
                        ReportProgress();
                        FlushQpLine();
                        value = Input.ReadByte();
                        ReportProgress();
                        continue;
                    }
                }
                if (IsQpPrintable(value))
                {
                    WriteBuffer[WritePos++] = (byte)value;
                }
                else
                {
                    WriteBuffer[WritePos++] = 61;
                    WriteBuffer[WritePos++] = (byte)UpperHexDigits[value >> 4 & 15];
                    WriteBuffer[WritePos++] = (byte)UpperHexDigits[value & 15];
                }
                // Up to 79 bytes can be held here (76 plus one escape), which the 100-byte buffers
                // allow.
                if (WritePos > 76)
                {
                    FlushQpLine();
                }
                if (next == 10)
                {
                    value = Input.ReadByte();
                }
                else
                {
                    value = next;
                }
                ReportProgress();
                next = 10;
            }
            // The last line is written as is, with no CRLF added.
            if (WritePos > 0)
            {
                Output.WriteBytes(WriteBuffer, 0, WritePos);
            }
        }

        internal void DecodeQuotedPrintable()
        {
            // Strict variant used by Execute: a pair that is not hex after '=' throws.
            DecodeQuotedPrintable(false);
        }

        /// <summary>
        /// Copies bytes through and resolves each '='. '=' with CR LF is a soft break and produces
        /// nothing, and "=4A" becomes 0x4A. A second '=' followed by a soft break continues the
        /// escape on the next line, so "==", CR, LF, "41" gives 0x41. A '=' as the very last byte
        /// is dropped silently; a truncated escape elsewhere raises ErrorProtocol. With lenient
        /// set, a pair that is not hex is written back as '=' and the two bytes.
        /// </summary>
        internal void DecodeQuotedPrintable(bool lenient)
        {
            int value;
            byte[] pair = new byte[2];
            while ((value = Input.ReadByte()) != -1)
            {
                ReportProgress();
                if (value == 61)
                {
                    int next = Input.ReadByte();
                    if (next == -1)
                    {
                        return;
                    }
                    ReportProgress();
                    // The second '=' must be followed by CR LF and one more byte, which becomes
                    // the first hex digit.
                    if (next == 61)
                    {
                        int count = Input.Read(pair);
                        ReportProgress();
                        if (count != 2)
                        {
                            throw new ArchiveException(ErrorProtocol, "Protocol error.");
                        }
                        if (pair[0] == 13 && pair[1] == 10)
                        {
                            if ((next = Input.ReadByte()) == -1)
                            {
                                throw new ArchiveException(ErrorProtocol, "Protocol error.");
                            }
                            ReportProgress();
                        }
                        else
                        {
                            throw new ArchiveException(ErrorProtocol, "Protocol error.");
                        }
                    }
                    pair[0] = (byte)next;
                    if ((next = Input.ReadByte()) == -1)
                    {
                        throw new ArchiveException(ErrorProtocol, "Protocol error.");
                    }
                    pair[1] = (byte)next;
                    ReportProgress();
                    if (pair[0] == 13 && pair[1] == 10)
                    {
                        continue;
                    }
                    try
                    {
                        // The pair is parsed as hex text, e.g. "3D" gives 61.
                        int decoded = int.Parse(CertificateCodec.DecodeAsciiOrLatin1(pair), NumberStyles.HexNumber);
                        Output.Write(decoded);
                    }
                    catch (FormatException)
                    {
                        if (lenient)
                        {
                            Output.Write(CertificateCodec.EncodeAsciiOrLatin1Bytes("="));
                            Output.Write(pair);
                        }
                        else
                        {
                            throw new ArchiveException(ErrorProtocol, "Protocol error.");
                        }
                    }
                }
                else
                {
                    Output.Write(value);
                }
            }
        }

        /// <summary>
        /// Creates the named algorithm through HashAlgorithm.Create, hashes Input.BaseStream in one
        /// call and writes the raw digest bytes, not hex. No progress is reported during hashing,
        /// and any failure is wrapped in ArchiveException.
        /// </summary>
        internal void WriteHash(string algorithm)
        {
            try
            {
                HashAlgorithm hash = HashAlgorithm.Create(algorithm);
                Output.Write(hash.ComputeHash(Input.BaseStream));
            }
            catch (Exception e)
            {
                throw new ArchiveException(e);
            }
        }

        public void SetUppercaseHex(bool value)
        {
            // Stored in IsLogging, which EncodeUrl, EncodeHex and the yEnc trailer builders read.
            IsLogging = value;
        }

        /// <summary>
        /// Turns each 4 KB read into 8 KB of hex text, two digits per byte with the high nibble
        /// first. The output buffer is sized so ToHex never has to shorten a chunk.
        /// </summary>
        private void EncodeHex()
        {
            try
            {
                byte[] buffer = new byte[4096];
                byte[] encoded = new byte[buffer.Length * 2];
                int count = 0;
                while ((count = Input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ReportProgress();
                    count = ToHex(buffer, 0, encoded, 0, count, IsLogging);
                    Output.WriteBytes(encoded, 0, count);
                }
            }
            catch (Exception e)
            {
                throw new ArchiveException(e);
            }
        }

        public static byte[] ToHex(byte[] data, bool uppercase)
        {
            // Returns a new array twice the length of data.
            return ToHex(data, 0, data.Length, uppercase);
        }

        public static byte[] ToHex(byte[] data, int offset, int length, bool uppercase)
        {
            // A range running past the end of data is cut to the bytes that exist.
            if (offset + length > data.Length)
            {
                length = data.Length - offset;
            }
            byte[] result = new byte[length * 2];
            ToHex(data, offset, result, 0, length, uppercase);
            return result;
        }

        /// <summary>
        /// Writes two digits per byte, high nibble first (0xAF gives 'a','f' or 'A','F'), and
        /// returns the digit count. length is cut first to the bytes available in data and then to
        /// the whole pairs that fit in output, so the result can be less than twice the requested
        /// length.
        /// </summary>
        public static int ToHex(byte[] data, int offset, byte[] output, int outputOffset, int length, bool uppercase)
        {
            if (offset + length > data.Length)
            {
                length = data.Length - offset;
            }
            if (outputOffset + length * 2 > output.Length)
            {
                length = (output.Length - outputOffset) / 2;
            }
            char[] digits = uppercase ? UpperHexDigits : LowerHexDigits;
            int end = offset + length;
            for (; offset < end; offset++)
            {
                byte value = data[offset];
                output[outputOffset++] = (byte)digits[value >> 4 & 15];
                output[outputOffset++] = (byte)digits[value & 15];
            }
            return length * 2;
        }

        private void DecodeHex()
        {
            // Shares the static decoder and passes this instance so progress is reported.
            FromHex(Input, Output, this);
        }

        public static byte[] FromHex(byte[] data)
        {
            return FromHex(data, 0, data.Length);
        }

        /// <summary>
        /// Decodes a byte range of hex text through the stream-based FromHex with no progress
        /// reporting, then closes the memory buffer, ignoring an IOException from that.
        /// </summary>
        public static byte[] FromHex(byte[] data, int offset, int length)
        {
            StreamBuffer output = new StreamBuffer();
            ByteStream input = new ByteStream(data, offset, length);
            byte[] result;
            try
            {
                FromHex(input, output, null);
                result = output.ToArray();
            }
            finally
            {
                try
                {
                    output.Close();
                }
                catch (IOException)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Reads up to 4096 hex chars at a time and writes half as many bytes. Every read must
        /// return an even count or ErrorProtocol is raised, since pairing restarts with each chunk.
        /// When codec is non-null it gets a ReportProgress call per chunk, and every exception
        /// leaves wrapped in ArchiveException.
        /// </summary>
        public static void FromHex(StreamAdapter2 input, StreamAdapter2 output, CodecStream codec)
        {
            try
            {
                int count = 0;
                byte[] buffer = new byte[4096];
                byte[] decoded = new byte[buffer.Length / 2];
                while ((count = input.Read(buffer)) > 0)
                {
                    if (count % 2 != 0)
                    {
                        throw new ArchiveException(ErrorProtocol, "Invalid HEX-encoded data.");
                    }
                    if (codec != null)
                    {
                        codec.ReportProgress();
                    }
                    int length = FromHexBlock(buffer, 0, decoded, 0, count);
                    output.WriteBytes(decoded, 0, length);
                }
            }
            catch (Exception e)
            {
                throw new ArchiveException(e);
            }
        }

        /// <summary>
        /// Converts pairs of digit chars to bytes without checking them. Codes above 96 subtract 87
        /// ('a' 97 gives 10), above 64 subtract 55 ('A' 65 gives 10), and the rest subtract 48 ('7'
        /// gives 7), so "4f" gives 0x4F. Returns the count of bytes written, half of length.
        /// </summary>
        private static int FromHexBlock(byte[] data, int offset, byte[] output, int outputOffset, int length)
        {
            int written = 0;
            int value = 0;
            for (int i = 0; i < length; i += 2)
            {
                value = data[offset + i];
                output[outputOffset + written] = (byte)(value - (value > 96 ? 87 : value > 64 ? 55 : 48) << 4 & 240);
                value = data[offset + i + 1];
                output[outputOffset + written] |= (byte)(value - (value > 96 ? 87 : value > 64 ? 55 : 48) & 15);
                written++;
            }
            return written;
        }

        public static byte FromHexByte(byte[] data, int offset)
        {
            // Decodes the two chars at offset into one byte.
            byte[] result = new byte[1];
            FromHexBlock(data, offset, result, 0, 2);
            return result[0];
        }

        /// <summary>
        /// Holds the whole input as text from DecodeAsciiOrLatin1, then resolves entities.
        /// "&amp;#65;" and "&amp;#x41;" give 'A', and lt, gt, apos, quot and amp in any letter case
        /// give their characters. An entity closed by ';' with any other name is dropped entirely.
        /// The result is written through EncodeDefaultBytes.
        /// </summary>
        private void DecodeHtml()
        {
            ByteBuffer3 data = new ByteBuffer3();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = Input.Read(buffer)) != -1)
            {
                ReportProgress();
                data.AppendRange(buffer, 0, count);
            }
            string text = CertificateCodec.DecodeAsciiOrLatin1(data.ToArray());
            TextBuffer result = new TextBuffer();
            TextBuffer entity = new TextBuffer();
            bool inEntity = false;
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                if (inEntity)
                {
                    if (current == ';')
                    {
                        string name = entity.ToString();
                        if (name.StartsWith("#"))
                        {
                            string number = ByteConverter.SubstringFrom(name, 1);
                            // The hex form goes through ParseHexLong after the x and the decimal
                            // form through int.Parse; the number is cast to char. A body such as
                            // "#z" makes int.Parse throw out of the method.
                            result.Append((char)(number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? ByteConverter.ParseHexLong(number.Substring(1)) : int.Parse(number)));
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "lt"))
                        {
                            result.Append('<');
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "gt"))
                        {
                            result.Append('>');
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "apos"))
                        {
                            result.Append('\'');
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "quot"))
                        {
                            result.Append('"');
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "amp"))
                        {
                            result.Append('&');
                        }
                        inEntity = false;
                        entity.SetLength(0);
                    }
                    else if (char.IsLetterOrDigit(current) || current == '#')
                    {
                        entity.Append(current);
                    }
                    else
                    {
                        // Any char other than a letter, digit, '#' or ';' ends the entity, so "a &
                        // b" writes the '&' and the space back as they were.
                        result.Append('&');
                        result.Append(entity.ToString());
                        entity.SetLength(0);
                        // A second '&' starts a new entity instead of leaving entity mode.
                        if (current != '&')
                        {
                            inEntity = false;
                            result.Append(current);
                        }
                    }
                }
                else if (current == '&')
                {
                    inEntity = true;
                }
                else
                {
                    result.Append(current);
                }
            }
            // An entity still open at the end of the text is written back literally.
            if (inEntity)
            {
                result.Append('&');
                result.Append(entity.ToString());
            }
            Output.Write(CertificateCodec.EncodeDefaultBytes(result.ToString()));
        }

        /// <summary>
        /// Holds the whole input, decodes it with DecodeDefaultText, and escapes every char above
        /// 127 as a decimal reference (233 gives "&amp;#233;") and the five markup chars as named
        /// entities. All other chars, control codes included, are copied. A null text writes
        /// nothing.
        /// </summary>
        private void EncodeHtml()
        {
            ByteBuffer3 data = new ByteBuffer3();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = Input.Read(buffer)) != -1)
            {
                ReportProgress();
                data.AppendRange(buffer, 0, count);
            }
            string text = CertificateCodec.DecodeDefaultText(data.ToArray());
            if (text != null)
            {
                TextBuffer result = new TextBuffer(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    char current = text[i];
                    if (current > 127)
                    {
                        result.Append("&#" + (int)current + ";");
                    }
                    else if (current < ' ' && (current == '\t' || current == '\n' || current == '\r'))
                    {
                        result.Append(current);
                    }
                    else
                    {
                        switch (current)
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
                                result.Append(current);
                                break;
                        }
                    }
                }
                Output.Write(CertificateCodec.EncodeDefaultBytes(result.ToString()));
            }
        }

        /// <summary>
        /// Converts chunks from the encoding that WildcardMatcher.GetEncoding(77, 50) returns into
        /// DefaultEncoding. Each chunk is cut by CompleteUtf8Length, so a multi-byte sequence split
        /// by the read boundary stays in the buffer (kept) and is joined to the next read; what
        /// remains when input ends is converted on its own.
        /// </summary>
        private void DecodeCharset()
        {
            byte[] buffer = new byte[2048];
            int count;
            int kept = 0;
            while ((count = Input.Read(buffer, kept, buffer.Length - kept)) > 0)
            {
                ReportProgress();
                count += kept;
                int end = CompleteUtf8Length(buffer, count);
                byte[] converted = Encoding.Convert(WildcardMatcher.GetEncoding(77, 50), CertificateCodec.DefaultEncoding(), buffer, 0, end);
                Output.WriteBytes(converted, 0, converted.Length);
                // The unconverted tail moves to the front, and the next read fills in after it.
                kept = count - end;
                Array.Copy(buffer, end, buffer, 0, kept);
            }
            if (kept > 0)
            {
                byte[] converted = Encoding.Convert(WildcardMatcher.GetEncoding(77, 50), CertificateCodec.DefaultEncoding(), buffer, 0, kept);
                Output.WriteBytes(converted, 0, converted.Length);
            }
        }

        // Returns the length up to the last complete UTF-8 sequence.
        private static int CompleteUtf8Length(byte[] data, int length)
        {
            // Steps back over at most 3 continuation bytes (top bits 10) to find the lead byte,
            // then checks whether its whole sequence is present. With E2 82 at the end, i stops at
            // E2, which needs 3 bytes but has 2, so the cut falls at E2; with E2 82 AC the full
            // length is returned.
            int i = length - 1;
            int back = 0;
            while (i >= 0 && back < 3 && (data[i] & 0xC0) == 0x80)
            {
                i--;
                back++;
            }
            // Only continuation bytes were seen, so nothing is held back.
            if (i < 0)
            {
                return length;
            }
            int lead = data[i] & 0xFF;
            // The lead byte sets the sequence length: F0 and up 4, E0 and up 3, C0 and up 2,
            // anything lower 1.
            int need = lead >= 0xF0 ? 4 : lead >= 0xE0 ? 3 : lead >= 0xC0 ? 2 : 1;
            return length - i < need ? i : length;
        }

        /// <summary>
        /// Mirror of DecodeCharset: converts from DefaultEncoding into the encoding that
        /// WildcardMatcher.GetEncoding(88, 39) returns, using the same UTF-8 cut and carry-over.
        /// </summary>
        private void EncodeCharset()
        {
            byte[] buffer = new byte[2048];
            int count;
            int kept = 0;
            while ((count = Input.Read(buffer, kept, buffer.Length - kept)) > 0)
            {
                ReportProgress();
                count += kept;
                int end = CompleteUtf8Length(buffer, count);
                byte[] converted = Encoding.Convert(CertificateCodec.DefaultEncoding(), WildcardMatcher.GetEncoding(88, 39), buffer, 0, end);
                Output.WriteBytes(converted, 0, converted.Length);
                kept = count - end;
                Array.Copy(buffer, end, buffer, 0, kept);
            }
            if (kept > 0)
            {
                byte[] converted = Encoding.Convert(CertificateCodec.DefaultEncoding(), WildcardMatcher.GetEncoding(88, 39), buffer, 0, kept);
                Output.WriteBytes(converted, 0, converted.Length);
            }
        }

        /// <summary>
        /// Splits options.V at '-' and picks the keyed hash by the first part, SHA1 or MD5 as
        /// matched by TextEqualsZero, building it from the key in SendBuffer. The digest of
        /// Input.BaseStream is written raw. A second part is a bit count that can shorten it, so
        /// "MD5-64" keeps 8 bytes. Every failure, including an unknown name or a count that does
        /// not parse, is rethrown with ErrorUnsupported.
        /// </summary>
        private void EncodeHmac()
        {
            try
            {
                object hmac = null;
                string[] parts = CertificateCodec.SplitTextTrimmed(options.V, "-", true);
                if (CertificateCodec.TextEqualsZero(HashSha1, parts[0]))
                {
                    hmac = new EntryValueHelper(SendBuffer);
                }
                else if (CertificateCodec.TextEqualsZero(HashMd5, parts[0]))
                {
                    hmac = new ox(SendBuffer);
                }
                else
                {
                    throw new ArchiveException(ErrorUnsupported, "HMAC algorithm \"" + parts[0] + "\" is not supported.");
                }
                byte[] digest = (hmac as KeyedHashAlgorithm).ComputeHash(Input.BaseStream);
                int length = digest.Length;
                if (parts.Length > 1)
                {
                    // Bits become bytes rounded down, and never more than the digest holds.
                    length = Math.Min(length, int.Parse(parts[1]) / 8);
                }
                Output.WriteBytes(digest, 0, length);
            }
            catch (Exception e)
            {
                throw new ArchiveException(ErrorUnsupported, ArchiveException.k(e));
            }
        }

        /// <summary>
        /// Builds e.g. "=ybegin part=2 line=128 size=2500 name=a.bin". Part 0 leaves out the part
        /// field, and an empty name leaves out the name field.
        /// </summary>
        private string BuildYBeginLine(int part, int lineLength, long size, string name)
        {
            TextBuffer line = new TextBuffer("=ybegin");
            if (part > 0)
            {
                line.Append(" part=" + part);
            }
            line.Append(" line=" + lineLength);
            line.Append(" size=" + size);
            if (name.Length > 0)
            {
                line.Append(" name=" + name);
            }
            return line.ToString();
        }

        private string BuildYEndLine(long size, uu crc)
        {
            // crc is null when crcMode is CrcNone, and then only size appears. The crc32 text
            // comes from LongToTextFlagged with 4 and IsLogging.
            string line = "=yend size=" + size;
            if (crc != null)
            {
                line = line + " crc32=" + CertificateCodec.LongToTextFlagged(crc.B(), 4, IsLogging);
            }
            return line;
        }

        private string BuildYPartLine(long offset, long length)
        {
            // A 1-based inclusive range: offset 1000 and length 500 give begin=1001 end=1500.
            return string.Concat(new object[] { "=ypart begin=", offset + 1L, " end=", offset + length });
        }

        private string BuildYEndPartLine(long part, long size, uu partCrc, uu totalCrc)
        {
            // pcrc32 is always present; crc32 appears only on the final part, where EncodeYEnc
            // passes totalCrc.
            string line = string.Concat(new object[] { "=yend size=", size, " part=", part, " pcrc32=", CertificateCodec.LongToTextFlagged(partCrc.B(), 4, IsLogging) });
            if (totalCrc != null)
            {
                line = line + " crc32=" + CertificateCodec.LongToTextFlagged(totalCrc.B(), 4, IsLogging);
            }
            return line;
        }

        /// <summary>
        /// Reads count bytes and, for each raw byte, calls t() on partCrc and totalCrc when they
        /// are non-null. It adds 42 modulo 256 and escapes the results 0, LF, CR and '=' as '='
        /// followed by the value plus 64: input 214 gives 0, written "=@", and input 19 gives 61,
        /// written "=}". A line is flushed with NewLineBytes once it reaches MaxRetries bytes, and
        /// input ending early throws.
        /// </summary>
        private void WriteYEncData(long count, uu partCrc, uu totalCrc)
        {
            // One spare byte, because an escape pair can take a line from MaxRetries - 1 to
            // MaxRetries + 1.
            byte[] line = new byte[MaxRetries + 1];
            int length = 0;
            while (count > 0L)
            {
                int value = Input.ReadByte();
                ReportProgress();
                if (value == -1)
                {
                    throw new Exception();
                }
                if (partCrc != null)
                {
                    partCrc.t(value);
                }
                if (totalCrc != null)
                {
                    totalCrc.t(value);
                }
                byte encoded = (byte)(value + 42);
                if (encoded == 0 || encoded == 10 || encoded == 13 || encoded == 61)
                {
                    line[length++] = 61;
                    // 0, 10, 13 and 61 become '@', 'J', 'M' and '}' after adding 64.
                    line[length++] = (byte)(encoded + 64);
                }
                else
                {
                    line[length++] = encoded;
                }
                if (length >= MaxRetries)
                {
                    Output.WriteBytes(line, 0, length);
                    Output.Write(NewLineBytes);
                    length = 0;
                }
                count--;
            }
            if (length > 0)
            {
                Output.WriteBytes(line, 0, length);
                Output.Write(NewLineBytes);
            }
        }

        /// <summary>
        /// Needs the total size up front from Input.Length(). When options.Q is positive and
        /// smaller than the size, each part of Q bytes gets its own =ybegin, =ypart, data and an
        /// =yend with pcrc32. Otherwise one =ybegin, the data and one =yend are written. totalCrc,
        /// null under CrcNone, runs across all parts.
        /// </summary>
        internal void EncodeYEnc()
        {
            try
            {
                // The begin line states this size, and the data loop reads exactly this many
                // bytes.
                long size = Input.Length();
                uu totalCrc = crcMode == CrcNone ? null : new uu();
                if (size > options.Q && options.Q > 0L)
                {
                    long offset = 0L;
                    int part = 1;
                    while (offset < size)
                    {
                        uu partCrc = new uu();
                        Output.Write(EncodingHelper.G(BuildYBeginLine(part, MaxRetries, size, fileName) + "\r\n"));
                        // Size 2500 with Q 1000 gives parts of 1000, 1000 and 500 bytes, numbered
                        // 1 to 3.
                        long partLength = offset + options.Q > size ? size - offset : options.Q;
                        Output.Write(EncodingHelper.G(BuildYPartLine(offset, partLength) + "\r\n"));
                        WriteYEncData(partLength, partCrc, totalCrc);
                        // Only the part that reaches size carries the running totalCrc.
                        string trailer = BuildYEndPartLine(part, partLength, partCrc, offset + partLength == size ? totalCrc : null) + "\r\n";
                        Output.Write(EncodingHelper.G(trailer));
                        offset += partLength;
                        part++;
                    }
                }
                else
                {
                    Output.Write(EncodingHelper.G(BuildYBeginLine(0, MaxRetries, size, fileName) + "\r\n"));
                    WriteYEncData(size, null, totalCrc);
                    string trailer = BuildYEndLine(size, totalCrc);
                    // The single-part trailer is written without a line break, unlike the part
                    // trailers.
                    Output.Write(EncodingHelper.G(trailer));
                }
            }
            catch (Exception e)
            {
                throw new ArchiveException(e);
            }
        }

        private void RequirePrefix(string line, string prefix)
        {
            if (!line.StartsWith(prefix))
            {
                throw new ArchiveException(ErrorProtocol, "Protocol error. " + prefix + " not found.");
            }
        }

        /// <summary>
        /// Finds key in line and takes the text after it up to the next space, else the next tab,
        /// else the line end. That text is parsed by HexTextToLongAlt and cast to int. Keys include
        /// a leading space, so " crc32=" does not match inside " pcrc32=". A missing key and a
        /// value that does not parse raise different ErrorProtocol messages.
        /// </summary>
        private int ReadTrailerValue(string line, string key)
        {
            int index = line.IndexOf(key);
            int end;
            int value;
            if (index != -1)
            {
                try
                {
                    end = line.IndexOf(' ', index + key.Length);
                    if (end == -1)
                    {
                        end = line.IndexOf('\t', index + key.Length);
                    }
                    if (end == -1)
                    {
                        end = line.Length;
                    }
                    value = (int)CertificateCodec.HexTextToLongAlt(ByteConverter.SubstringRange(line, index + key.Length, end));
                }
                catch (Exception)
                {
                    throw new ArchiveException(ErrorProtocol, "Protocol error. Trailer line contains a non valid " + key + " value.");
                }
            }
            else
            {
                throw new ArchiveException(ErrorProtocol, "Protocol error. Trailer line does not contain a " + key + " value.");
            }
            return value;
        }

        private void VerifyCrc(string line, string key, uu crc)
        {
            // Both sides are compared as int, since the trailer value was cast to int.
            if (ReadTrailerValue(line, key) != (int)crc.B())
            {
                throw new ArchiveException(ErrorProtocol, "Protocol error. Failed CRC32 verification.");
            }
        }

        /// <summary>
        /// Reverses WriteYEncData for one line. An '=' makes the next byte the value minus 64, then
        /// 42 is subtracted before the value is written and passed to t() on partCrc and, if
        /// present, totalCrc. 'k' (107) gives 65, and "=}" gives 125 - 64 - 42 = 19.
        /// </summary>
        private void WriteYEncLine(byte[] line, int length, uu partCrc, uu totalCrc)
        {
            for (int i = 0; i < length; i++)
            {
                int value = (int)(line[i] == 61 ? line[i = i + 1] - 64u : line[i]);
                try
                {
                    value -= 42;
                    Output.Write(value);
                    partCrc.t(value);
                    if (totalCrc != null)
                    {
                        totalCrc.t(value);
                    }
                }
                catch (Exception e)
                {
                    throw new ArchiveException(e);
                }
            }
        }

        /// <summary>
        /// Splits input into lines at CR or LF, skipping empty ones, and runs a stage machine.
        /// StageBegin needs "=ybegin " and takes fileName from " name="; a part field sends it to
        /// StageSecond, which needs "=ypart ". StageBody writes data lines until "=yend ", where a
        /// part trailer's pcrc32 is checked, and parts are written one after another. After input
        /// ends, the last trailer is checked against totalCrc as crcMode requires.
        /// </summary>
        internal void DecodeYEnc()
        {
            int value;
            int stage = StageBegin;
            // 4096-byte line buffer; each line is handled as soon as its CR or LF arrives.
            byte[] line = new byte[4096];
            int length = 0;
            string text;
            string trailer = "";
            uu partCrc = new uu();
            uu totalCrc = crcMode == CrcNone ? null : new uu();
            while (true)
            {
                try
                {
                    value = Input.ReadByte();
                    ReportProgress();
                }
                catch (IOException e)
                {
                    throw new ArchiveException(e);
                }
                if (value == -1)
                {
                    // An unterminated last line is kept only as the trailer text, not decoded.
                    if (length > 0)
                    {
                        trailer = CertificateCodec.DecodeAsciiOrLatin1Range(line, 0, length);
                    }
                    break;
                }
                if (value != 13 && value != 10)
                {
                    line[length++] = (byte)value;
                }
                else
                {
                    if (length == 0)
                    {
                        continue;
                    }
                    text = CertificateCodec.DecodeAsciiOrLatin1Range(line, 0, length);
                    switch (stage)
                    {
                        case StageBegin:
                            RequirePrefix(text, "=ybegin ");
                            int index = text.IndexOf(" name=");
                            // The name runs to the end of the line, so it may contain spaces.
                            fileName = index == -1 ? "" : ByteConverter.SubstringFrom(text, index + 6);
                            stage = text.IndexOf(" part=") != -1 ? StageSecond : StageBody;
                            break;
                        case StageSecond:
                            RequirePrefix(text, "=ypart ");
                            stage = StageBody;
                            break;
                        case StageBody:
                            if (text.StartsWith("=yend "))
                            {
                                if (text.IndexOf(" part=") != -1)
                                {
                                    VerifyCrc(text, " pcrc32=", partCrc);
                                }
                                // Each part starts with a new part value while totalCrc keeps
                                // running.
                                partCrc = new uu();
                                trailer = text;
                                stage = StageBegin;
                            }
                            else
                            {
                                WriteYEncLine(line, length, partCrc, totalCrc);
                            }
                            break;
                    }
                    length = 0;
                }
            }
            // CrcNone returns and CrcOptional returns when the trailer has no readable crc32. Any
            // other mode, CrcRequired included, falls through and demands a matching crc32.
            switch (crcMode)
            {
                case CrcNone:
                    return;
                case CrcOptional:
                    try
                    {
                        ReadTrailerValue(trailer, " crc32=");
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    break;
            }
            VerifyCrc(trailer, " crc32=", totalCrc);
        }

        /// <summary>
        /// Calls H on options.X with the percentage, but only when the constructor received a uP
        /// listener; otherwise the event is dropped.
        /// </summary>
        public void FireProgress(int percent)
        {
            if (options.X != null)
            {
                options.X.H(percent);
            }
        }
    }
}
