/*
 * Converts data between raw and encoded forms: uuencode, Base64, quoted-printable, percent
 * escapes, yEnc, hex, HTML entities, and ISO-2022-JP and UTF-8 conversions. It also computes
 * digests and HMACs. Process, through ProcessCore, records the action under a lock and picks an
 * input: a caller stream, a file name or an in-memory array. It picks an output the same way
 * (caller stream, file or memory buffer), then switches on encodingMode to one routine that reads
 * inputStream and writes outputStream. Those routines share the stream fields, readBuffer,
 * lineBuffer and their position fields, and call UpdateProgress as input is consumed. Streams the
 * codec opened itself are closed, and the action cleared, when a run ends, failures included.
 */
namespace shared30l {
    using MelmeTro;
    using System.Runtime;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography;
    
    
    /// <summary>
    /// Encodes and decodes data using multiple encodings.
    /// </summary>
    internal sealed partial class ContentCodec : ExpectSession {
        
        /// <summary>
        /// encodingMode values as ProcessCore uses them: 0 uuencode, 1 Base64, 2 quoted-printable
        /// with = escapes and soft breaks, 3 percent escapes (decoded with + as space), 4
        /// ISO-2022-JP conversion, 5 yEnc, 6 and 7 the digests named by md5AlgorithmName and
        /// sha1AlgorithmName, 8 hex, 9 HTML entities on encode, 10 HMAC, 11 UTF-8 conversion.
        /// Decoding a mode without a case raises error 19, while encoding one writes nothing.
        /// </summary>
        public const int ModeNone = 0;
        
        public const int ModeUuDecode = 1;
        
        public const int ModeUuEncode = 2;
        
        public const int Mode3 = 3;
        
        public const int Mode4 = 4;
        
        public const int Mode5 = 5;
        
        public const int Mode6 = 6;
        
        public const int Mode7 = 7;
        
        public const int Mode8 = 8;
        
        public const int Mode9 = 9;
        
        public const int Mode10 = 10;
        
        public const int Mode11 = 11;
        
        public const int Mode12 = 12;
        
        /// <summary>
        /// Values held in currentAction: 0 means idle, and Decode and Encode pass 1 and 2 to
        /// Process.
        /// </summary>
        internal const int ActionNone = 0;
        
        internal const int ActionDecode = 1;
        
        internal const int ActionEncode = 2;
        
        /// <summary>
        /// Most of these numbers reappear as codes on errors raised below: 1 protocol or data
        /// errors, 3 a file that cannot be created, 4 one that cannot be opened, 5 an unreadable
        /// input stream, 7 a missing FileName, 8 an existing file with overwrite off, 9 a busy
        /// codec, 19 an unsupported operation, and 20 the OnError report when Available fails.
        /// </summary>
        public const int FormatCode1 = 1;
        
        public const int FormatCode3 = 3;
        
        public const int FormatCode4 = 4;
        
        public const int FormatCode5 = 5;
        
        public const int FormatCode6 = 6;
        
        public const int FormatCode7 = 7;
        
        public const int FormatCode8 = 8;
        
        public const int FormatCode9 = 9;
        
        public const int FormatCode10 = 10;
        
        public const int FormatCode19 = 19;
        
        public const int FormatCode20 = 20;
        /// <summary>
        /// Algorithm name handed to ComputeHash for mode 6, and matched against the first part of
        /// hmacAlgorithm to pick HmacMd5Func.
        /// </summary>
        private static string md5AlgorithmName;
        /// <summary>
        /// Algorithm name handed to ComputeHash for mode 7, and matched against the first part of
        /// hmacAlgorithm to pick HmacSha1Func.
        /// </summary>
        private static string sha1AlgorithmName;
        /// <summary>
        /// Key used by ComputeHmac; SetHmacKeyString stores a 0x-prefixed string as its hex-decoded
        /// bytes.
        /// </summary>
        private byte[] hmacKey;
        private string hmacAlgorithm;
        /// <summary>
        /// Non-zero while a Process call is running. The lock in ProcessCore makes the
        /// check-and-set atomic, and its finally block puts the value back to 0.
        /// </summary>
        private int currentAction;
        /// <summary>
        /// Streams the active routine reads and writes. ProcessCore points them at the caller's
        /// streams or at ones it opens, and CloseStreams sets them back to null.
        /// </summary>
        internal ByteStream inputStream;
        internal ByteStream outputStream;
        /// <summary>
        /// Percent step between progress reports, where 0 turns reporting off. GetLineCount and
        /// SetLineCount expose it, and negative values are stored as 0.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// Multiplier of progressStep for the next report. ProcessCore starts it at 1, so the first
        /// report after 0 percent comes at one step.
        /// </summary>
        private int progressCounter;
        /// <summary>
        /// Input size taken from Available() at the start of a run. A value of 0, also used when
        /// Available fails, stops UpdateProgress from reporting.
        /// </summary>
        private int progressTotal;
        private bool progressEnabled;
        private bool overwriteFiles;
        /// <summary>
        /// Selects the format routine ProcessCore runs; the mode constants above list the mapping.
        /// </summary>
        protected internal int encodingMode;
        private string fileName;
        private string partName;
        private byte[] encodedData;
        private byte[] decodedData;
        private string encodedFileName;
        private string decodedFileName;
        /// <summary>
        /// Caller-supplied streams take priority over file names and in-memory data. ProcessCore
        /// leaves the own flags false for them, so CloseStreams never closes them.
        /// </summary>
        private ByteStream customInputStream;
        private ByteStream customOutputStream;
        /// <summary>
        /// Set when ProcessCore opened the stream itself; CloseStreams closes only such streams.
        /// </summary>
        private bool ownsInputStream;
        private bool ownsOutputStream;
        /// <summary>
        /// True once ProcessCore has opened a file for output in the current run. Uu encoding uses
        /// it to decide whether an empty fileName may fall back to encodedFileName; the finally
        /// block in ProcessCore clears it.
        /// </summary>
        private bool outputFileOpened;
        /// <summary>
        /// Column at which EncodeBase64 inserts CR LF. The column grows by 4 per group, so only
        /// multiples of 4 ever match; for example, 76 breaks after 19 groups.
        /// </summary>
        private int lineLength;
        private bool useLineBreaks;
        /// <summary>
        /// Maximum size of each output file, handed to RollingFileWriter when encoding to
        /// encodedFileName.
        /// </summary>
        private long fileLength;
        /// <summary>
        /// Index, 0 or 1, of the lineBuffers entry that FlushQuotedPrintableLine switches to.
        /// </summary>
        internal int lineBufferIndex;
        /// <summary>
        /// Cursors into readBuffer and lineBuffer, shared by the uu and quoted-printable routines.
        /// Each routine that starts a pass resets them first.
        /// </summary>
        internal int readPosition;
        internal int writePosition;
        /// <summary>
        /// Two alternating line buffers: FlushQuotedPrintableLine writes out the current one while
        /// carrying overflow into the other.
        /// </summary>
        internal byte[][] lineBuffers;
        /// <summary>
        /// Window of input bytes that ShiftAndRead and DecodeUu keep at up to 63 bytes.
        /// ReadUuHeader leaves the first encoded uu line at its start for DecodeUu, and EncodeUu
        /// reuses it for 45-byte input chunks.
        /// </summary>
        internal byte[] readBuffer;
        internal byte[] lineBuffer;
        /// <summary>
        /// Bytes per yEnc part. Zero, or a value not below the input size, gives a single part.
        /// </summary>
        private long partSize;
        /// <summary>
        /// Encoded characters per yEnc line before CR LF; SetLineSize turns 0 or a negative value
        /// into 128.
        /// </summary>
        private int lineSize;
        /// <summary>
        /// At 0, the whole-input yEnc CRC is skipped: encoding omits crc32= and decoding skips the
        /// final check. At 1, decoding checks only when the trailer carries a crc32= value.
        /// </summary>
        private int crcMode;
        /// <summary>
        /// Value that ToArray gives from the rolling reader or writer after a run; encoding to a
        /// file resets it to 0 first.
        /// </summary>
        private int resultCount;
        /// <summary>
        /// Receives ReportProgress percentages through RemoveEntry when not null.
        /// </summary>
        private IValueSetter progressListener;
        private static char[] base64Alphabet;
        /// <summary>
        /// Maps a character code to its 6-bit Base64 value, with -1 for codes outside the alphabet
        /// and 99 for '='. InitTables fills it.
        /// </summary>
        private static sbyte[] base64Lookup;
        private static int base64LookupSize;
        private bool useLineBreaksFlag;
        /// <summary>
        /// Indexed by byte minus 32, for bytes 32 to 127. EncodeQuotedPrintable writes a byte
        /// literally only when its entry is true, and escapes every other byte as %XX.
        /// </summary>
        internal bool[] specialCharTable;
        /// <summary>
        /// Selects upper- or lower-case hex digits for percent escapes, EncodeHex and the yEnc CRC
        /// text. Quoted-printable lines use upper case regardless.
        /// </summary>
        private bool uppercaseHex;
        private static char[] lowerHexDigits;
        private static char[] upperHexDigits;
        
        /// <summary>
        /// Handles four named settings. A query with only a key returns the current value as text,
        /// while a key with a value stores it and returns the empty string. Keys not matched here
        /// are passed to the base class.
        /// </summary>
        protected internal override string ConfigureFromQuery(KeyValueSetting query) {
            
            if (query.MatchesKey("MaxFileSize")) {
                if (query.IsKeyOnly()) {
                    return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, this.GetFileLength(), 100, 124);
                }
                this.SetFileLength(query.ParseLong());
            }
            else if (query.MatchesKey("HMACKey")) {
                if (query.IsKeyOnly()) {
                    return this.GetHmacKeyString();
                }
                this.SetHmacKeyString(query.GetValue());
            }
            else if (query.MatchesKey("HMACAlgorithm")) {
                if (query.IsKeyOnly()) {
                    return this.GetHmacAlgorithm();
                }
                this.SetHmacAlgorithm(query.GetValue());
            }
            else if (query.MatchesKey("Base64LineLength")) {
                if (query.IsKeyOnly()) {
                    return ODataQueryWriter.ConcatValues("", this.GetLineLength(), 294, 318);
                }
                // Base64LineLength maps to lineLength, the column at which EncodeBase64 breaks
                // lines.
                this.SetLineLength(query.ParseInt());
            }
            else {
                return base.ConfigureFromQuery(query);
            }
            return CryptoProviderBase.emptyString;
        }
        
        /// <summary>
        /// Clears the sources and destinations of the previous run: caller streams, in-memory data
        /// and both file names. Modes, key, progress and naming settings are left as they are, so
        /// the same settings can be reused with new data.
        /// </summary>
        public void Reset() {
            this.customInputStream = null;
            this.customOutputStream = null;
            this.encodedData = (this.decodedData = CryptoProviderBase.emptyBytes);
            this.encodedFileName = (this.decodedFileName = CryptoProviderBase.emptyString);
        }
        
        /// <summary>Decodes the <tt>Source</tt> using the specified encoding, and saves the decoded data to the <tt>Destination</tt>.</summary>
        public void Decode() {
            this.Process(1);
        }
        
        /// <summary>Encodes the <tt>Source</tt> using the specified encoding, and saves the encoded data to the <tt>Destination</tt>.</summary>
        public void Encode() {
            this.Process(2);
        }
        
        /// <summary>
        /// Returns progressStep, the percent step UpdateProgress reports at.
        /// </summary>
        public int GetLineCount() {
            int result = this.progressStep;
            return result;
        }
        
        public void SetLineCount(int value) {
            // Negative values become 0, which turns progress reporting off.
            this.progressStep = (value > -1) ? value : 0;
        }
        
        /// <summary>Turns on display of encoding/decoding progress.</summary>
        public bool GetProgressEnabled() {
            bool result = this.progressEnabled;
            return result;
        }
        
        public void SetProgressEnabled(bool value) {
            this.progressEnabled = value;
        }
        
        /// <summary>Used as the file name in outgoing encoding headers.</summary>
        public string GetFileName() {
            string result = this.fileName;
            return result;
        }
        
        public void SetFileName(string value) {
            this.fileName = ((value != null) ? value : CryptoProviderBase.emptyString);
        }
        
        /// <summary>
        /// Stores the array through SetDecodedData, so it becomes decodedData, the in-memory source
        /// Encode uses when StringSearch.y does not hold for decodedFileName.
        /// </summary>
        public void SetHmacKeyBytes(byte[] value) {
            value = ByteConverter.r(value);
            this.SetDecodedData(value, 0, value.Length);
        }
        
        /// <summary>
        /// Copies the range through ByteConverter.m into decodedData. Decode also overwrites
        /// decodedData when it writes to a memory buffer.
        /// </summary>
        public void SetDecodedData(byte[] data, int offset, int count) {
            this.decodedData = ByteConverter.m(data, offset, count);
        }
        
        public byte[] GetDecodedData() {
            byte[] result = this.decodedData;
            return result;
        }
        
        /// <summary>
        /// Sets encodedData, the in-memory source Decode reads when encodedFileName is empty;
        /// Encode overwrites it when it writes to a memory buffer.
        /// </summary>
        public void SetEncodedData(byte[] value) {
            value = ByteConverter.r(value);
            this.SetEncodedData(value, 0, value.Length);
        }
        
        public void SetEncodedData(byte[] data, int offset, int count) {
            this.encodedData = ByteConverter.m(data, offset, count);
        }
        
        public byte[] GetEncodedData() {
            byte[] result = this.encodedData;
            return result;
        }
        
        /// <summary>
        /// decodedFileName is the file Encode reads and the file Decode writes. For Decode, it
        /// takes precedence over the name in a uu header.
        /// </summary>
        public void SetInputFileName(string value) {
            this.decodedFileName = value;
        }
        
        public string GetInputFileName() {
            string result = this.decodedFileName;
            return result;
        }
        
        /// <summary>
        /// Decode reads encodedFileName through RollingFileReader; Encode writes it through
        /// RollingFileWriter, limited by fileLength.
        /// </summary>
        public void SetOutputFileName(string value) {
            this.encodedFileName = value;
        }
        
        public string GetOutputFileName() {
            string result = this.encodedFileName;
            return result;
        }
        
        /// <summary>
        /// Caller streams set here override file names and memory data in both directions until
        /// Reset clears them.
        /// </summary>
        public void SetInputStream(ByteStream value) {
            this.customInputStream = value;
        }
        
        public void SetOutputStream(ByteStream value) {
            this.customOutputStream = value;
        }
        
        /// <summary>Determines whether the component should overwrite output files or not.</summary>
        public bool GetOverwriteFiles() {
            bool result = this.overwriteFiles;
            return result;
        }
        
        public void SetOverwriteFiles(bool value) {
            this.overwriteFiles = value;
        }
        
        public bool GetUseLineBreaks() {
            bool result = this.useLineBreaks;
            return result;
        }
        
        public void SetUseLineBreaks(bool value) {
            this.useLineBreaks = value;
        }
        
        public int GetEncodingMode() {
            int result = this.encodingMode;
            return result;
        }
        
        public void SetEncodingMode(int value) {
            this.encodingMode = value;
        }
        
        public int GetLineLength() {
            int result = this.lineLength;
            return result;
        }
        
        public void SetLineLength(int value) {
            this.lineLength = value;
        }
        
        /// <summary>Maximum size of each output file.</summary>
        public long GetFileLength() {
            long result = this.fileLength;
            return result;
        }
        
        /// <summary>
        /// Only read when Encode writes to encodedFileName.
        /// </summary>
        public void SetFileLength(long value) {
            this.fileLength = value;
        }
        
        public string GetHmacKeyString() {
            string result = ByteConverter.ry(this.hmacKey);
            return result;
        }
        
        /// <summary>
        /// A null value, or one for which StringHelper.e gives 0, clears the key. Otherwise the key
        /// becomes the bytes ByteConverter.rU gives for the text. A key longer than two bytes that
        /// starts with "0x" or "0X" is then hex-decoded after the prefix, while "0x" alone stays as
        /// two literal bytes.
        /// </summary>
        public void SetHmacKeyString(string value) {
            if (((value == null) || (StringHelper.e(value, 788, 887) == 0))) {
                this.hmacKey = CryptoProviderBase.emptyBytes;
            }
            else {
                this.hmacKey = ByteConverter.rU(value);
                if (((this.hmacKey.Length > 2) 
                            && ((this.hmacKey[0] == 48) 
                            && ((this.hmacKey[1] == 120) 
                            || (this.hmacKey[1] == 88))))) {
                    // Example: "0x0a1B" keeps "0a1B", which decodes to 0x0A 0x1B.
                    this.hmacKey = DecodeHexRange(this.hmacKey, 2, (this.hmacKey.Length - 2));
                }
            }
        }
        
        public string GetHmacAlgorithm() {
            string result = this.hmacAlgorithm;
            return result;
        }
        
        public void SetHmacAlgorithm(string value) {
            this.hmacAlgorithm = value;
        }
        
        public string GetPartName() {
            string result = this.partName;
            return result;
        }
        
        public void SetPartName(string value) {
            this.partName = ((value != null) ? value : CryptoProviderBase.emptyString);
        }
        
        public int GetCrcMode() {
            int result = this.crcMode;
            return result;
        }
        
        public void SetCrcMode(int value) {
            this.crcMode = value;
        }
        
        public long GetPartSize() {
            long result = this.partSize;
            return result;
        }
        
        /// <summary>
        /// Negative sizes become 0, which makes EncodeYenc write one part.
        /// </summary>
        public void SetPartSize(long value) {
            this.partSize = ((value < 0L) ? 0L : value);
        }
        
        public int GetLineSize() {
            int result = this.lineSize;
            return result;
        }
        
        public void SetLineSize(int value) {
            // Zero or a negative value becomes 128.
            this.lineSize = ((value <= 0) ? 128 : value);
        }
        
        /// <summary>
        /// Moves count bytes starting at offset to the front of readBuffer, reads up to 63 - count
        /// more bytes behind them, and returns the text of everything held. Callers thus see a
        /// sliding 63-byte window, and a -1 from ReadRange counts as no new bytes. Example: offset
        /// 10 and count 5 move bytes 10 to 14 to positions 0 to 4 and read up to 58 more at
        /// position 5.
        /// </summary>
        private string ShiftAndRead(int offset, int count) {
            ArrayCopier.c(this.readBuffer, offset, this.readBuffer, 0, count);
            int read = this.inputStream.ReadRange(this.readBuffer, count, (63 - count));
            if ((read == -1)) {
                read = 0;
            }
            string result = ByteConverter.q(this.readBuffer, 0, (read + count));
            return result;
        }
        
        /// <summary>
        /// Scans uu input for the header and returns the file name, as a three-state machine over
        /// the readBuffer window. State 1 waits for "begin ", state 2 takes the text up to the next
        /// space as partName, and state 3 gathers the name up to the line end. It has to run before
        /// DecodeUu, because it leaves the first encoded line at the start of readBuffer.
        /// </summary>
        internal string ReadUuHeader() {
            TextBuffer name = null;
            int state = 1;
            int index;
            int rest;
            string chunk = this.ShiftAndRead(0, 0);
            for (
            ; true; 
            ) {
                switch (state) {
                    case 1:
                        // On a hit, the text after "begin " is shifted to the front and the window
                        // refilled, so state 2 starts right at the next field.
                        index = StringSearch.M(chunk, "begin ", 278, 327);
                        if ((index != -1)) {
                            state = 2;
                            rest = (StringHelper.e(chunk, 515, 608) - (index + 6));
                            chunk = this.ShiftAndRead((index + 6), rest);
                        }
                        else {
                            // With no match, 5 characters (one fewer than "begin ") are kept at
                            // the front before more is read, so a marker split across two reads
                            // can still match. When StringHelper.e then gives 5 for the refreshed
                            // chunk, the run stops with a protocol error.
                            chunk = this.ShiftAndRead((StringHelper.e(chunk, 800, 835) - 5), 5);
                            if ((StringHelper.e(chunk, 0, 99) == 5)) {
                                throw new ServiceException(1, "Protocol error.");
                            }
                        }
                        break;
                    case 2:
                        // The text before the first space becomes partName. Without a space, the
                        // machine falls back to state 1 on the same chunk.
                        index = StringSearch.M(chunk, " ", 3, 82);
                        if ((index != -1)) {
                            this.partName = StringSlicer.o(chunk, 0, index);
                            state = 3;
                            rest = (StringHelper.e(chunk, 557, 590) - (index + 1));
                            name = new TextBuffer();
                            chunk = this.ShiftAndRead((index + 1), rest);
                        }
                        else {
                            state = 1;
                        }
                        break;
                    case 3:
                        // The name is complete once a line feed appears in the chunk.
                        index = StringSearch.M(chunk, "\n", 20, 69);
                        if ((index != -1)) {
                            rest = (StringHelper.e(chunk, 369, 274) - (index + 1));
                            // Shifts everything after the line feed to the front of readBuffer for
                            // DecodeUu. The returned text is not kept, so chunk still holds the
                            // header text.
                            this.ShiftAndRead((index + 1), rest);
                            // A CR just before the LF is dropped, so "begin 644 a.txt\r\n" yields
                            // "a.txt".
                            if (((StringSearch.M(chunk, "\r\n", 840, 793) + 1) == index)) {
                                index = (index - 1);
                            }
                            chunk = CryptoParameters.ConcatStrings(name.h(), StringSlicer.o(chunk, 0, index), 105, 118);
                            // When StringHelper.p holds for fileName and a backslash, fileName
                            // serves as a folder prefix and the header name is appended to it.
                            // Otherwise the header name replaces fileName.
                            if (StringHelper.p(this.fileName, CryptoProviderBase.backslash, 977, 949)) {
                                this.fileName = CryptoParameters.ConcatStrings(this.fileName, chunk, 587, 596);
                            }
                            else {
                                this.fileName = chunk;
                            }
                            string result = this.fileName;
                            return result;
                        }
                        // No line end yet: all but the last character go into the name buffer and
                        // the last one stays in the window while more is read. A window left with
                        // a single character means the input ended inside the header.
                        int end = StringHelper.e(chunk, 602, 569);
                        name.nq(StringSlicer.o(chunk, 0, (end - 1)));
                        chunk = this.ShiftAndRead((end - 1), 1);
                        if ((chunk.Length == 1)) {
                            throw new ServiceException(1, "Protocol error.");
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Opens path for writing as a tK. With overwriteFiles off, a path for which StringSearch.y
        /// holds is refused with error 8, and ry is called first when y does not hold. An
        /// IOException maps to error 4 if y holds, and to error 3 otherwise.
        /// </summary>
        private void OpenOutputFile(string path) {
            StringSearch file = new StringSearch(path);
            if ((!this.overwriteFiles 
                        && file.y())) {
                throw new ServiceException(8, RandomSource.JoinParts("File \"", path, "\" exists and Overwrite is set to false.", 453, 432));
            }
            if (!file.y()) {
                file.ry();
            }
            try {
                this.outputStream = new tK(path);
            }
            catch (System.IO.IOException ) {
                if (file.y()) {
                    throw new ServiceException(4, RandomSource.JoinParts("Cannot open file \"", path, "\".", 869, 784));
                }
                throw new ServiceException(3, "Cannot create file \"" + path + "\".");
            }
        }
        
        /// <summary>
        /// Accepts path only if its full form lies inside folder, where an empty or null folder
        /// means the current directory. A separator is added to the root so that folder "out" does
        /// not admit "outside/x", and the comparison ignores case. Relative parts are resolved
        /// first, so "out/../x.txt" is rejected. Any exception from an unusable path returns false,
        /// which ProcessCore turns into a protocol error.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path) {
            try {
                string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    root = root + Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception) {
                return false;
            }
        }
        
        /// <summary>
        /// Writes through RollingFileWriter with fileLength and overwriteFiles; its ToArray result
        /// becomes resultCount after encoding.
        /// </summary>
        private void OpenRollingOutputFile(string path) {
            this.outputStream = new RollingFileWriter(path, this.fileLength, this.overwriteFiles);
        }
        
        /// <summary>
        /// Closes only the streams ProcessCore opened, never caller streams, and ignores an
        /// IOException from each close so that both are attempted and the caller's finally block
        /// completes. Both fields are cleared, so the next run chooses its streams afresh.
        /// </summary>
        private void CloseStreams() {
            try {
                if ((this.ownsInputStream 
                            && (this.inputStream != null))) {
                    this.inputStream.Close();
                }
            }
            catch (System.IO.IOException) {
            }
            try {
                if ((this.ownsOutputStream 
                            && (this.outputStream != null))) {
                    this.outputStream.Close();
                }
            }
            catch (System.IO.IOException) {
            }
            this.inputStream = null;
            this.outputStream = null;
        }
        
        public int GetResultCount() {
            int result = this.resultCount;
            return result;
        }
        
        /// <summary>Indicates whether the component is ready to accept a new request or not.</summary>
        public bool IsIdle() {
            bool result = (this.currentAction == 0);
            return result;
        }
        
        /// <summary>Returns the code of the action which is currently being executed by component.</summary>
        /// <remarks>
        /// <para>This property returns zero if component is not busy.
        /// </para>
        /// </remarks>
        public int GetState() {
            int result = this.currentAction;
            return result;
        }
        
        /// <summary>
        /// Processes the source (using specified encoding) and saves the result to the destination.
        /// </summary>
        public void Process(int action) {
            this.ProcessCore(action);
        }
        
        /// <summary>
        /// Runs one action end to end. Only the check-and-set of currentAction is locked, so a
        /// second call during a run fails at once with error 9 instead of waiting. An IOException
        /// from any routine is rethrown as ServiceException, and the finally block closes owned
        /// streams and returns the codec to idle.
        /// </summary>
        private void ProcessCore(int action) {
            lock (this.syncObject()) {
                if ((this.currentAction != 0)) {
                    throw new ServiceException(9, "Control is busy.");
                }
                this.currentAction = action;
            }
            // With a progress step set, 0 percent is reported before any input is read, and a
            // progressCounter of 1 puts the next threshold at one step.
            if ((this.progressStep > 0)) {
                this.ReportProgress(0);
            }
            this.progressCounter = 1;
            try {
                this.inputStream = this.customInputStream;
                this.outputStream = this.customOutputStream;
                // Caller streams are not owned, so CloseStreams leaves them open.
                this.ownsInputStream = (this.ownsOutputStream = false);
                switch (action) {
                    case 1:
                        // Decode input is encodedFileName when StringHelper.e gives a positive
                        // value for it; otherwise it is a qG over encodedData.
                        if ((this.inputStream == null)) {
                            if ((StringHelper.e(this.encodedFileName, 824, 859) > 0)) {
                                this.inputStream = new RollingFileReader(this.encodedFileName);
                            }
                            else {
                                this.inputStream = new qG(this.encodedData);
                            }
                            this.ownsInputStream = true;
                        }
                        if ((this.outputStream == null)) {
                            string headerFolder = CryptoProviderBase.emptyString;
                            // In uu mode, the header is read before the output is chosen, so its
                            // name can name the output file. A fileName for which StringHelper.p
                            // holds with a backslash is saved as headerFolder, the folder the
                            // header name has to stay inside.
                            if ((this.encodingMode == 0)) {
                                if (StringHelper.p(this.fileName, CryptoProviderBase.backslash, 977, 949)) {
                                    headerFolder = this.fileName;
                                }
                                this.fileName = this.ReadUuHeader();
                            }
                            // An explicit decodedFileName wins over the name in the uu header.
                            if ((StringHelper.e(this.decodedFileName, 555, 584) > 0)) {
                                this.OpenOutputFile(this.decodedFileName);
                                this.outputFileOpened = true;
                            }
                            else if (((this.encodingMode == 0) 
                                        && (StringHelper.e(this.fileName, 763, 664) > 0))) {
                                // The header name is checked against headerFolder, so a header
                                // such as "begin 644 ../x" cannot direct output outside it.
                                if (!IsWithinFolder(headerFolder, this.fileName)) {
                                    throw new ServiceException(1, "Protocol error. Invalid file name in header.");
                                }
                                this.OpenOutputFile(this.fileName);
                                this.outputFileOpened = true;
                            }
                            else {
                                // With no file to write, output goes to a BufferWriter whose bytes
                                // become decodedData.
                                this.outputStream = new BufferWriter();
                            }
                            this.ownsOutputStream = true;
                        }
                        else if ((this.encodingMode == 0)) {
                            this.fileName = this.ReadUuHeader();
                        }
                        // Progress needs the input size. A stream whose Available() fails is
                        // reported through OnError with code 20, and progress stays off because
                        // progressTotal is 0.
                        if ((this.progressStep > 0)) {
                            try {
                                this.progressTotal = this.inputStream.Available();
                            }
                            catch (System.Exception ) {
                                this.OnError(20, "The specified stream does not support Available().");
                                this.progressTotal = 0;
                            }
                        }
                        switch (this.encodingMode) {
                            case 0:
                                this.DecodeUu();
                                break;
                            case 1:
                                this.DecodeBase64();
                                break;
                            case 2:
                                this.DecodeQuotedPrintable();
                                break;
                            case 3:
                                this.DecodeUrl();
                                break;
                            case 4:
                                this.DecodeIso2022Jp();
                                break;
                            case 5:
                                this.DecodeYenc();
                                break;
                            case 8:
                                this.DecodeHex();
                                break;
                            case 9:
                                this.rj();
                                break;
                            case 11:
                                this.ConvertFromUtf8();
                                break;
                            // Modes 6, 7, 10 and any other value without a decoder end here with
                            // error 19.
                            default:
                                throw new ServiceException(19, "The current format does not support decoding.");
                        }
                        // After decoding, a rolling reader supplies resultCount and a memory
                        // buffer supplies decodedData.
                        if ((this.inputStream is RollingFileReader)) {
                            this.resultCount = ((RollingFileReader)(this.inputStream)).ToArray();
                        }
                        if ((this.outputStream is BufferWriter)) {
                            this.decodedData = ((BufferWriter)(this.outputStream)).nt();
                        }
                        break;
                    case 2:
                        // Encode input is decodedFileName when StringSearch.y holds for it;
                        // otherwise it is a qG over decodedData. A FileNotFoundException while
                        // opening the file becomes error 4.
                        if ((this.inputStream == null)) {
                            if (new StringSearch(this.decodedFileName).y())
                            {
                                try {
                                    this.inputStream = new DiskStream(this.decodedFileName);
                                }
                                catch (System.IO.FileNotFoundException ) {
                                    throw new ServiceException(4, RandomSource.JoinParts("Cannot open file \"", this.decodedFileName, "\".", 32, 85));
                                }
                            }
                            else
                            {
                                this.inputStream = new qG(this.decodedData);
                            }
                            this.ownsInputStream = true;
                        }
                        // Encode output is a rolling file when encodedFileName is set, with
                        // resultCount reset first; otherwise it is a BufferWriter whose bytes
                        // become encodedData.
                        if ((this.outputStream == null)) {
                            if ((StringHelper.e(this.encodedFileName, 720, 691) > 0)) {
                                this.resultCount = 0;
                                this.OpenRollingOutputFile(this.encodedFileName);
                                this.outputFileOpened = true;
                            }
                            else {
                                this.outputStream = new BufferWriter();
                            }
                            this.ownsOutputStream = true;
                        }
                        if ((this.progressStep > 0)) {
                            try {
                                this.progressTotal = this.inputStream.Available();
                            }
                            catch (System.Exception ) {
                                this.OnError(20, "The specified stream does not support Available().");
                                this.progressTotal = 0;
                            }
                        }
                        // This switch has no default, so modes such as 12 write nothing and raise
                        // no error.
                        switch (this.encodingMode) {
                            case 0:
                                // The uu header needs a name. With a file output, an empty
                                // fileName falls back to encodedFileName; without one, error 7 is
                                // raised.
                                if (this.outputFileOpened && StringHelper.e(this.fileName, 763, 664) == 0) {
                                    this.fileName = this.encodedFileName;
                                } else if (!this.outputFileOpened && StringHelper.e(this.fileName, 827, 856) == 0) {
                                    throw new ServiceException(7, "No FileName is provided.");
                                }
                                this.EncodeUu();
                                break;
                            case 1:
                                this.EncodeBase64();
                                break;
                            case 2:
                                this.EncodeQuotedPrintableLines();
                                break;
                            case 3:
                                this.EncodeQuotedPrintable();
                                break;
                            case 4:
                                // Mode 4 on encode converts text to ISO-2022-JP bytes; see
                                // DecodeUtf7.
                                this.DecodeUtf7();
                                break;
                            case 6:
                                // Modes 6 and 7 hash the input with the algorithms named by
                                // md5AlgorithmName and sha1AlgorithmName.
                                this.ComputeHash(md5AlgorithmName);
                                break;
                            case 7:
                                this.ComputeHash(sha1AlgorithmName);
                                break;
                            case 5:
                                this.EncodeYenc();
                                break;
                            case 8:
                                this.EncodeHex();
                                break;
                            case 9:
                                this.EncodeHtml();
                                break;
                            case 10:
                                this.ComputeHmac();
                                break;
                            case 11:
                                this.ConvertToUtf8();
                                break;
                        }
                        if ((this.outputStream is RollingFileWriter)) {
                            this.resultCount = ((RollingFileWriter)(this.outputStream)).ToArray();
                        }
                        if ((this.outputStream is BufferWriter)) {
                            this.encodedData = ((BufferWriter)(this.outputStream)).nt();
                        }
                        break;
                }
            }
            catch (System.IO.IOException exception) {
                throw new ServiceException(exception);
            }
            finally {
                // Runs on success and on failure, so owned streams are closed and the codec is
                // idle again. outputFileOpened is cleared for the next run.
                this.CloseStreams();
                this.currentAction = 0;
                this.outputFileOpened = false;
            }
        }
        
        /// <summary>
        /// Turns the bytes consumed so far into a percentage and reports every step threshold
        /// passed since the last call. Example: progressTotal 1000, progressStep 10 and Available
        /// 745 give 255 * 100 / 1000 = 25, so 10 and 20 are reported and progressCounter becomes 3,
        /// making 30 the next threshold. Nothing happens when the step or total is 0 or
        /// progressEnabled is false. An IOException from Available becomes error 5.
        /// </summary>
        private void UpdateProgress() {
            if (((this.progressStep == 0) || (this.progressTotal == 0) || !this.progressEnabled))
            {
                return;
            }
            int percent;
            try {
                percent = (((this.progressTotal - this.inputStream.Available()) 
                            * 100) 
                            / this.progressTotal);
                for (
                ; (percent >= (this.progressStep * this.progressCounter)); 
                ) {
                    this.ReportProgress((this.progressStep * this.progressCounter));
                    this.progressCounter++;
                }
            }
            catch (System.IO.IOException ) {
                throw new ServiceException(5, "Cannot read from input stream.");
            }
        }
        
        /// <summary>
        /// Builds the Base64 tables: base64Alphabet maps values 0 to 63 to characters and
        /// base64Lookup maps them back, e.g. 'A' to 0, 'a' to 26, '0' to 52 and '/' to 63. Codes 0
        /// to 122 (up to 'z') start at -1, so DecodeBase64 can skip line breaks and other noise,
        /// and '=' gets 99 to mark padding. The Base64 routines read these tables, so this has to
        /// have run first.
        /// </summary>
        internal void InitTables() {
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            for (int index = 0; index < alphabet.Length; index++) {
                base64Alphabet[index] = alphabet[index];
            }
            for (int index = 0; index < 123; index++) {
                base64Lookup[index] = -1;
            }
            for (int index = 0; index < alphabet.Length; index++) {
                base64Lookup[alphabet[index]] = (sbyte)index;
            }
            base64Lookup['='] = 99;
        }
        
        /// <summary>
        /// Defines whether Base64 output is split into lines.
        /// </summary>
        public bool GetUseLineBreaksFlag() {
            bool result = this.useLineBreaksFlag;
            return result;
        }
        
        public void SetUseLineBreaksFlag(bool value) {
            this.useLineBreaksFlag = value;
        }
        
        /// <summary>
        /// Reads the input three bytes at a time and writes four alphabet characters per group,
        /// padding a final group of one or two bytes with '='. Example: "Ma" (0x4D 0x61) gives 19,
        /// 22 and 4, written as "TWE=". The column rises by 4 per group. On reaching lineLength it
        /// resets, and CR LF is added when useLineBreaksFlag is set. A Read result of -1 ends the
        /// loop.
        /// </summary>
        internal void EncodeBase64() {
            byte[] block = new byte[3];
            int column = 0;
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.Read(block);
                this.UpdateProgress();
                switch (count) {
                    case -1:
                        return;
                    case 1:
                        this.outputStream.WriteChar(base64Alphabet[((block[0] >> 2) 
                                        & 63)]);
                        this.outputStream.WriteChar(base64Alphabet[((block[0] << 4) 
                                        & 48)]);
                        this.outputStream.WriteChar('=');
                        this.outputStream.WriteChar('=');
                        break;
                    case 2:
                        this.outputStream.WriteChar(base64Alphabet[((block[0] >> 2) 
                                        & 63)]);
                        this.outputStream.WriteChar(base64Alphabet[(((block[0] << 4) 
                                            & 48) 
                                            + ((block[1] >> 4) 
                                            & 15))]);
                        this.outputStream.WriteChar(base64Alphabet[((block[1] << 2) 
                                        & 60)]);
                        this.outputStream.WriteChar('=');
                        break;
                    case 3:
                        this.outputStream.WriteChar(base64Alphabet[((block[0] >> 2) 
                                        & 63)]);
                        this.outputStream.WriteChar(base64Alphabet[(((block[0] << 4) 
                                            & 48) 
                                            + ((block[1] >> 4) 
                                            & 15))]);
                        this.outputStream.WriteChar(base64Alphabet[(((block[1] << 2) 
                                            & 60) 
                                            + ((block[2] >> 6) 
                                            & 3))]);
                        this.outputStream.WriteChar(base64Alphabet[(block[2] & 63)]);
                        break;
                }
                column = (column + 4);
                if ((column == this.lineLength)) {
                    if (this.useLineBreaksFlag) {
                        this.outputStream.WriteInt(CryptoProviderBase.crByte);
                        this.outputStream.WriteInt(CryptoProviderBase.lfByte);
                    }
                    column = 0;
                }
            }
        }
        
        /// <summary>
        /// Reads the input in 64 KB blocks and collects four values at a time, skipping bytes whose
        /// code is not below base64LookupSize or whose entry is -1, such as CR and LF. Padding
        /// shows as 99: a quad ending in one 99 gives 2 bytes and one ending in two gives 1 byte.
        /// Example: "TWE=" is 19, 22, 4, 99, which writes 19 &lt;&lt; 2 | 22 &gt;&gt; 4 = 0x4D and
        /// (22 &lt;&lt; 4 | 4 &gt;&gt; 2) &amp; 255 = 0x61, giving "Ma". End of input returns at
        /// once and drops a partly filled quad.
        /// </summary>
        internal void DecodeBase64() {
            sbyte[] quad = new sbyte[4];
            byte[] buffer = new byte[65536];
            int position = 0;
            int available = 0;
            for (
            ; true; 
            ) {
                int count = 0;
                for (
                ; (count < 4); 
                ) {
                    if ((position >= available)) {
                        position = 0;
                        available = this.inputStream.Read(buffer);
                    }
                    this.UpdateProgress();
                    if ((available <= 0)) {
                        return;
                    }
                    int value = buffer[position++];
                    if (((value < base64LookupSize) 
                                && (base64Lookup[value] >= 0))) {
                        quad[count++] = base64Lookup[value];
                    }
                }
                int size;
                if ((quad[3] != 99)) {
                    size = 3;
                }
                else if ((quad[2] != 99)) {
                    size = 2;
                }
                else {
                    size = 1;
                }
                switch (size) {
                    case 1:
                        this.outputStream.WriteInt((((quad[0] << 2) 
                                        | (quad[1] >> 4)) 
                                        & 255));
                        break;
                    case 2:
                        this.outputStream.WriteInt((((quad[0] << 2) 
                                        | (quad[1] >> 4)) 
                                        & 255));
                        this.outputStream.WriteInt((((quad[1] << 4) 
                                        | (quad[2] >> 2)) 
                                        & 255));
                        break;
                    case 3:
                        this.outputStream.WriteInt((((quad[0] << 2) 
                                        | (quad[1] >> 4)) 
                                        & 255));
                        this.outputStream.WriteInt((((quad[1] << 4) 
                                        | (quad[2] >> 2)) 
                                        & 255));
                        this.outputStream.WriteInt((((quad[2] << 6) 
                                        | quad[3]) 
                                        & 255));
                        break;
                }
            }
        }
        
        /// <summary>
        /// True for control characters, for codes 128 and above, and for printable characters whose
        /// specialCharTable entry is set.
        /// </summary>
        internal bool IsSpecialChar(char character) {
            bool result = ((character < ' ') 
                        || (character >= 128) 
                        || this.specialCharTable[(character - ' ')]);
            return result;
        }
        
        /// <summary>
        /// Changes entries only for codes 32 to 127 and ignores other characters.
        /// </summary>
        internal void SetSpecialChar(char character, bool special) {
            if (((character >= ' ') 
                        && (character < 128))) {
                this.specialCharTable[(character - ' ')] = special;
            }
        }
        
        /// <summary>
        /// Replaces the table by reference. Lookups index it up to 95, so it needs at least 96
        /// entries.
        /// </summary>
        internal void SetSpecialCharTable(bool[] table) {
            this.specialCharTable = table;
        }
        
        /// <summary>
        /// Writes each input byte as itself when it lies in 32 to 127 and is marked in
        /// specialCharTable, and otherwise as '%' plus two hex digits in the case chosen by
        /// uppercaseHex. Example: with the space entry false, 0x20 becomes "%20" and 0xC3 becomes
        /// "%C3" or "%c3". Input is read in 4 KB blocks, and progress is updated once per block.
        /// </summary>
        internal void EncodeQuotedPrintable() {
            char[] digits = (this.uppercaseHex ? upperHexDigits : lowerHexDigits);
            byte[] buffer = new byte[4096];
            byte[] escape = new byte[3];
            escape[0] = (byte)'%';
            for (
            ; true; 
            ) {
                int count = this.inputStream.ReadRange(buffer, 0, buffer.Length);
                if ((count <= 0)) {
                    return;
                }
                for (
                int index = 0; (index < count); index++
                ) {
                    byte value = buffer[index];
                    if (!((value >= 32) 
                                && (value < 128) 
                                && this.specialCharTable[(value - 32)])) {
                        escape[1] = ((byte)(digits[((value >> 4) 
                                        & 15)]));
                        escape[2] = ((byte)(digits[(value & 15)]));
                        this.outputStream.WriteBytesRange(escape, 0, 3);
                    }
                    else {
                        this.outputStream.WriteInt(((int)(value)));
                    }
                }
                this.UpdateProgress();
            }
        }
        
        /// <summary>
        /// Collects the whole input, converts it to text with ByteConverter.rN, then writes one
        /// value per character. A '%' followed by two hex digits gives that byte and skips the
        /// digits, '+' gives a space, and anything else is written as its character code. If the
        /// two characters after '%' do not parse, the exception is swallowed, '%' is written as is,
        /// and the following characters are handled normally. Example: "a%2Fb+c" gives "a/b c".
        /// </summary>
        internal void DecodeUrl() {
            ByteBuffer collected = new ByteBuffer();
            byte[] chunk = new byte[1000];
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.Read(chunk);
                if ((count == -1)) {
                    break;
                }
                this.UpdateProgress();
                collected.AppendRange(chunk, 0, count);
            }
            string text = ByteConverter.rN(collected.ToArray());
            for (
            int index = 0; (index < text.Length); 
            ) {
                char current = Asn1Object.GetCharAt(text, index, 803, 815);
                int value = current;
                if ((current == '%')) {
                    try {
                        value = Asn1OctetString.ParseInt(ImportElement.SubstringOf(text, (index + 1), 2, 750, 685), System.Globalization.NumberStyles.HexNumber, 255, 229);
                        index = (index + 2);
                    }
                    catch (System.Exception ) {
                    }
                }
                else if ((current == '+')) {
                    value = ((int)(' '));
                }
                this.outputStream.WriteInt(value);
                index++;
            }
        }
        
        /// <summary>
        /// Serves mode 4 encoding. It collects the whole input, turns it into text with
        /// ByteConverter.ry, and writes what ByteConverter.rl gives for that text and the charset
        /// name "ISO-2022-JP".
        /// </summary>
        internal void DecodeUtf7() {
            ByteBuffer collected = new ByteBuffer();
            byte[] chunk = new byte[1000];
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.Read(chunk);
                if ((count == -1)) {
                    break;
                }
                this.UpdateProgress();
                collected.AppendRange(chunk, 0, count);
            }
            string text = ByteConverter.ry(collected.ToArray());
            this.outputStream.WriteBytes(ByteConverter.rl(text, "ISO-2022-JP"));
        }
        
        /// <summary>
        /// Serves mode 4 decoding. The whole input is collected and passed with "ISO-2022-JP"
        /// through ByteConverter.rK and then rU before being written, so memory use grows with the
        /// input.
        /// </summary>
        internal void DecodeIso2022Jp() {
            ByteBuffer collected = new ByteBuffer();
            byte[] chunk = new byte[1000];
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.Read(chunk);
                if ((count == -1)) {
                    break;
                }
                this.UpdateProgress();
                collected.AppendRange(chunk, 0, count);
            }
            this.outputStream.WriteBytes(ByteConverter.rU(ByteConverter.rK(collected.ToArray(), "ISO-2022-JP")));
        }
        
        /// <summary>
        /// Writes a "begin &lt;partName&gt; &lt;fileName&gt;" line, then one line per 45 input
        /// bytes. Each line starts with a length character (count + 32, so 45 gives 'M'), followed
        /// by four characters per three bytes. Each 6-bit value is written as value + 32, except 0,
        /// which becomes '`' instead of a space. Example: "Cat" (0x43 0x61 0x74) gives 16, 54, 5
        /// and 52, and the line "#0V%T". Lines end with CR LF, and a '`' line plus "end" closes the
        /// output.
        /// </summary>
        internal void EncodeUu() {
            this.outputStream.WriteBytes(ByteConverter.rU(MetadataSection.ConcatStrings(new string[] { "begin ", this.partName, " ", this.fileName, CryptoProviderBase.newLine }, 930, 975)));
            for (
            ; true; 
            ) {
                int count = this.inputStream.ReadRange(this.readBuffer, 0, 45);
                if ((count == -1)) {
                    break;
                }
                this.UpdateProgress();
                // Zeroing the two bytes after the data gives the last group of a short line
                // defined padding; a 1-byte line, for example, still encodes a full group of four
                // characters.
                this.readBuffer[count] = 0;
                this.readBuffer[(count + 1)] = 0;
                this.lineBuffer[0] = ((byte)((count + 32)));
                this.readPosition = 0;
                this.writePosition = 1;
                for (
                ; (this.readPosition < count); 
                ) {
                    int value = (this.readBuffer[this.readPosition] >> 2);
                    this.lineBuffer[this.writePosition++] = ((byte)(((value == 0) 
                                    ? 96 
                                    : (value + 32))));
                    value = (((this.readBuffer[this.readPosition] & 3) << 4) 
                                    | ((this.readBuffer[(this.readPosition + 1)] & 255) >> 4));
                    this.lineBuffer[this.writePosition++] = ((byte)(((value == 0) 
                                    ? 96 
                                    : (value + 32))));
                    value = (((this.readBuffer[(this.readPosition + 1)] & 15) << 2) 
                                    | ((this.readBuffer[(this.readPosition + 2)] & 255) >> 6));
                    this.lineBuffer[this.writePosition++] = ((byte)(((value == 0) 
                                    ? 96 
                                    : (value + 32))));
                    value = (this.readBuffer[(this.readPosition + 2)] & 63);
                    this.lineBuffer[this.writePosition++] = ((byte)(((value == 0) 
                                    ? 96 
                                    : (value + 32))));
                    this.readPosition = (this.readPosition + 3);
                }
                this.lineBuffer[this.writePosition++] = 13;
                this.lineBuffer[this.writePosition++] = 10;
                this.outputStream.WriteBytesRange(this.lineBuffer, 0, this.writePosition);
            }
            this.outputStream.WriteBytes(ByteConverter.rU("`\r\nend\r\n"));
        }
        
        /// <summary>
        /// Decodes the uu lines that ReadUuHeader placed in readBuffer, one line per pass. The
        /// first byte minus 32 is the byte count, and each group of four characters gives three
        /// bytes, with '`' read as 0. Example: "#0V%T" has count 3 and yields "Cat". Groups decode
        /// three bytes at a time, so a count of 4 decodes 6 bytes but writes only 4. A line
        /// starting with '`' ends the data, and any exception, such as reading past the window on a
        /// malformed line, becomes a protocol error.
        /// </summary>
        internal void DecodeUu() {
            int minimum = 32767;
            bool finished = false;
            try {
                for (
                ; (this.readBuffer[0] != 96); 
                ) {
                    int count = (this.readBuffer[0] - 32);
                    // The first line's count is taken as the normal line length, and a later,
                    // shorter line marks the last data line, so the next empty read ends decoding.
                    // Without such a line, two empty reads are needed unless a '`' line comes
                    // first.
                    if ((count < minimum)) {
                        if ((minimum == 32767)) {
                            minimum = count;
                        }
                        else {
                            finished = true;
                        }
                    }
                    this.readPosition = 1;
                    this.writePosition = 0;
                    for (
                    ; (this.writePosition < count); 
                    ) {
                        int first = ((int)(this.readBuffer[this.readPosition++]));
                        first = ((first == 96) 
                                    ? 0 
                                    : (first - 32));
                        int second = ((int)(this.readBuffer[this.readPosition++]));
                        second = ((second == 96) 
                                    ? 0 
                                    : (second - 32));
                        this.lineBuffer[this.writePosition++] = ((byte)(((first << 2) 
                                        + (second >> 4))));
                        int third = ((int)(this.readBuffer[this.readPosition++]));
                        third = ((third == 96) 
                                    ? 0 
                                    : (third - 32));
                        this.lineBuffer[this.writePosition++] = ((byte)(((second << 4) 
                                        + (third >> 2))));
                        int fourth = ((int)(this.readBuffer[this.readPosition++]));
                        fourth = ((fourth == 96) 
                                    ? 0 
                                    : (fourth - 32));
                        this.lineBuffer[this.writePosition++] = ((byte)(((third << 6) 
                                        + fourth)));
                    }
                    this.outputStream.WriteBytesRange(this.lineBuffer, 0, count);
                    // Skips the LF or CR LF after the line, then moves the unread rest to the
                    // front and refills the freed readPosition bytes, so the window stays 63 bytes
                    // long.
                    if ((this.readBuffer[this.readPosition] == 10)) {
                        this.readPosition++;
                    }
                    else if (((this.readBuffer[this.readPosition] == 13) 
                                && (this.readBuffer[(this.readPosition + 1)] == 10))) {
                        this.readPosition = (this.readPosition + 2);
                    }
                    if ((this.readPosition < 63)) {
                        ArrayCopier.c(this.readBuffer, this.readPosition, this.readBuffer, 0, (63 - this.readPosition));
                    }
                    int read = this.inputStream.ReadRange(this.readBuffer, (63 - this.readPosition), this.readPosition);
                    this.UpdateProgress();
                    if ((read <= 0)) {
                        if (finished) {
                            break;
                        }
                        finished = true;
                    }
                }
            }
            catch (System.Exception ) {
                throw new ServiceException(1, "Protocol error.");
            }
        }
        
        /// <summary>
        /// Bytes that quoted-printable may write literally are printable ASCII from 32 to 126
        /// except '=' (61), plus tab. EncodeQuotedPrintableLines escapes everything else, e.g. '='
        /// as "=3D" and 0xE9 as "=E9".
        /// </summary>
        private static bool IsQuotedPrintableSafe(int value) {
            bool result = (((value >= 32) 
                            && (value <= 60)) 
                            || ((value >= 62) 
                            && (value <= 126)) 
                            || (value == 9));
            return result;
        }
        
        /// <summary>
        /// Ends the current quoted-printable line and switches lineBuffer to the other entry of
        /// lineBuffers. A line longer than 76 bytes is cut at 75, or earlier at an '=' found from
        /// position 73 on, so an "=XX" escape is not split; the rest moves to the other buffer and
        /// a soft-break '=' is added. Example: 78 bytes with no '=' at 73 to 75 write 75 bytes plus
        /// '=' and carry 3. In a line that fits, a trailing space or tab becomes "=20" or "=09".
        /// Every written line, even an empty one, ends with CR LF.
        /// </summary>
        private void FlushQuotedPrintableLine() {
            int length = 75;
            this.lineBufferIndex = (1 - this.lineBufferIndex);
            byte[] next = this.lineBuffers[this.lineBufferIndex];
            if ((this.writePosition > 76)) {
                for (
                int index = 73; (index < (this.writePosition - 2)); index++
                ) {
                    if ((this.lineBuffer[index] == 61)) {
                        length = index;
                        break;
                    }
                }
                this.writePosition = (this.writePosition - length);
                if ((this.writePosition > 0)) {
                    ArrayCopier.c(this.lineBuffer, length, next, 0, this.writePosition);
                }
                this.lineBuffer[length++] = 61;
            }
            else if ((this.writePosition > 0)) {
                length = this.writePosition;
                this.writePosition = 0;
                byte last = this.lineBuffer[(length - 1)];
                if (((last == 32) 
                            || (last == 9))) {
                    this.lineBuffer[(length - 1)] = 61;
                    this.lineBuffer[length++] = ((byte)(upperHexDigits[((last >> 4) 
                                    & 15)]));
                    this.lineBuffer[length++] = ((byte)(upperHexDigits[(last & 15)]));
                }
            }
            else {
                length = 0;
            }
            this.lineBuffer[length++] = 13;
            this.lineBuffer[length++] = 10;
            this.outputStream.WriteBytesRange(this.lineBuffer, 0, length);
            this.lineBuffer = next;
        }
        
        /// <summary>
        /// Encodes byte by byte. A CR LF pair in the input becomes a hard line break through
        /// FlushQuotedPrintableLine, other bytes go in literally or as "=XX", and a line over 76
        /// bytes is flushed with a soft break. The variable next holds the byte read after a lone
        /// CR, and the value 10 means no such byte is pending. Bytes left at the end are written
        /// without a line ending.
        /// </summary>
        internal void EncodeQuotedPrintableLines() {
            int current = this.inputStream.ReadByte();
            int next = 10;
            this.writePosition = 0;
            for (
            ; (current != -1); 
            ) {
                if ((current == 13)) {
                    // A CR not followed by LF is escaped as "=0D", and the byte already read after
                    // it is handled on the next pass; if that byte is -1, the loop ends.
                    if (((next = this.inputStream.ReadByte()) == 10)) {
                        this.UpdateProgress();
                        this.FlushQuotedPrintableLine();
                        current = this.inputStream.ReadByte();
                        this.UpdateProgress();
                        continue;
                    }
                }
                if (IsQuotedPrintableSafe(current)) {
                    this.lineBuffer[this.writePosition++] = ((byte)(current));
                }
                else {
                    this.lineBuffer[this.writePosition++] = 61;
                    this.lineBuffer[this.writePosition++] = ((byte)(upperHexDigits[((current >> 4) 
                                    & 15)]));
                    this.lineBuffer[this.writePosition++] = ((byte)(upperHexDigits[(current & 15)]));
                }
                if ((this.writePosition > 76)) {
                    this.FlushQuotedPrintableLine();
                }
                if ((next == 10)) {
                    current = this.inputStream.ReadByte();
                }
                else {
                    current = next;
                }
                this.UpdateProgress();
                next = 10;
            }
            if ((this.writePosition > 0)) {
                this.outputStream.WriteBytesRange(this.lineBuffer, 0, this.writePosition);
            }
        }
        
        internal void DecodeQuotedPrintable() {
            this.DecodeQuotedPrintableInner(false);
        }
        
        /// <summary>
        /// Reads one byte at a time. Anything other than '=' is copied, '=' followed by CR LF is a
        /// soft break that produces nothing, and '=' followed by two hex digits produces that byte,
        /// e.g. "=3D" gives '='. A '=' at the very end of the input ends decoding quietly, while
        /// any other truncated escape is a protocol error. When the digits do not parse, they are
        /// written back as '=' plus the two bytes if lenient is true, and raise a protocol error
        /// otherwise; DecodeQuotedPrintable passes false.
        /// </summary>
        internal void DecodeQuotedPrintableInner(bool lenient) {
            byte[] pair = new byte[2];
            for (
            ; true; 
            ) {
                int current = this.inputStream.ReadByte();
                if ((current == -1)) {
                    return;
                }
                this.UpdateProgress();
                if ((current == 61)) {
                    int next = this.inputStream.ReadByte();
                    if ((next == -1)) {
                        return;
                    }
                    this.UpdateProgress();
                    // "==" has to be followed by CR LF, and the two hex digits are then taken from
                    // the start of the next line, so "==\r\n41" decodes to 'A'.
                    if ((next == 61)) {
                        int count = this.inputStream.Read(pair);
                        this.UpdateProgress();
                        if ((count != 2)) {
                            throw new ServiceException(1, "Protocol error.");
                        }
                        if (((pair[0] != 13) 
                                    || (pair[1] != 10))) {
                            throw new ServiceException(1, "Protocol error.");
                        }
                        if (((next = this.inputStream.ReadByte()) == -1)) {
                            throw new ServiceException(1, "Protocol error.");
                        }
                        this.UpdateProgress();
                    }
                    pair[0] = ((byte)(next));
                    if (((next = this.inputStream.ReadByte()) == -1)) {
                        throw new ServiceException(1, "Protocol error.");
                    }
                    pair[1] = ((byte)(next));
                    this.UpdateProgress();
                    if (((pair[0] == 13) 
                                && (pair[1] == 10))) {
                        continue;
                    }
                    try {
                        int value = Asn1OctetString.ParseInt(ByteConverter.rN(pair), System.Globalization.NumberStyles.HexNumber, 198, 220);
                        this.outputStream.WriteInt(value);
                    }
                    catch (System.FormatException ) {
                        if (lenient) {
                            this.outputStream.WriteBytes(ByteConverter.rC("="));
                            this.outputStream.WriteBytes(pair);
                        }
                        else {
                            throw new ServiceException(1, "Protocol error.");
                        }
                    }
                }
                else {
                    this.outputStream.WriteInt(current);
                }
            }
        }
        
        /// <summary>
        /// Creates the hash algorithm for algorithmName through HashAlgorithmEncoder and writes
        /// what HashUpdate.K gives for it and the input's BaseStream. Any failure is rethrown as
        /// ServiceException.
        /// </summary>
        internal void ComputeHash(string algorithmName) {
            try {
                System.Security.Cryptography.HashAlgorithm algorithm = HashAlgorithmEncoder.CreateHashAlgorithm(algorithmName, 300, 368);
                this.outputStream.WriteBytes(HashUpdate.K(algorithm, this.inputStream.BaseStream, 797, 876));
            }
            catch (System.Exception exception) {
                throw new ServiceException(exception);
            }
        }
        
        /// <summary>When true, hex digits are written in upper case.</summary>
        public void SetUppercaseHex(bool value) {
            this.uppercaseHex = value;
        }
        
        /// <summary>
        /// Reads 4 KB blocks and writes each one as twice as many hex characters into an 8 KB
        /// buffer, so a full block always fits. The case follows uppercaseHex; 0xAB becomes "ab" or
        /// "AB".
        /// </summary>
        private void EncodeHex() {
            try {
                byte[] buffer = new byte[4096];
                byte[] encoded = new byte[(buffer.Length * 2)];
                int count = 0;
                for (
                ; ((count = this.inputStream.ReadRange(buffer, 0, buffer.Length)) > 0); 
                ) {
                    this.UpdateProgress();
                    count = ContentCodec.EncodeHexInto(buffer, 0, encoded, 0, count, this.uppercaseHex);
                    this.outputStream.WriteBytesRange(encoded, 0, count);
                }
            }
            catch (System.Exception exception) {
                throw new ServiceException(exception);
            }
        }
        
        /// <summary>Encodes an array of bytes into its <tt>HEX-equivalent</tt> array representation.</summary>
        public static byte[] EncodeHexBytes(byte[] data, bool upperCase) {
            byte[] result = ContentCodec.EncodeHexRange(data, 0, data.Length, upperCase);
            return result;
        }
        
        /// <summary>Encodes a range of bytes from an array into its <tt>HEX-equivalent</tt> array representation.</summary>
        public static byte[] EncodeHexRange(byte[] data, int offset, int count, bool upperCase) {
            if ((((offset + count) > data.Length))) {
                count = (data.Length - offset);
            }
            byte[] encoded = new byte[(count * 2)];
            ContentCodec.EncodeHexInto(data, offset, encoded, 0, count, upperCase);
            byte[] result = encoded;
            return result;
        }
        
        /// <summary>Encodes a range of bytes from an array into its <tt>HEX-equivalent</tt> character representation.</summary>
        public static int EncodeHexInto(byte[] data, int offset, byte[] target, int targetOffset, int count, bool upperCase) {
            if ((((offset + count) > data.Length))) {
                count = (data.Length - offset);
            }
            if ((((targetOffset + (count * 2)) > target.Length))) {
                count = ((target.Length - targetOffset) / 2);
            }
            char[] digits = (upperCase) ? upperHexDigits : lowerHexDigits;
            int end = (offset + count);
            for (
            ; (offset < end); 
            ) {
                byte value = data[offset];
                target[targetOffset++] = ((byte)(digits[((value >> 4) 
                                & 15)]));
                target[targetOffset++] = ((byte)(digits[(value & 15)]));
                offset++;
            }
            int result = (count * 2);
            return result;
        }
        
        /// <summary>
        /// Hex decoding goes through Transcode with this codec, so progress is reported.
        /// </summary>
        private void DecodeHex() {
            ContentCodec.Transcode(this.inputStream, this.outputStream, this);
        }
        
        /// <summary>Decodes an array of <tt>HEX-encoded</tt> bytes into its binary representation.</summary>
        public static byte[] EncodeBytes(byte[] data) {
            byte[] result = ContentCodec.DecodeHexRange(data, 0, data.Length);
            return result;
        }
        
        /// <summary>Decodes a range of <tt>HEX-encoded</tt> bytes from an array into its binary representation.</summary>
        public static byte[] DecodeHexRange(byte[] data, int offset, int count) {
            BufferWriter output = new BufferWriter();
            qG input = new qG(data, offset, count);
            try {
                ContentCodec.Transcode(input, output, null);
                return output.nt();
            }
            finally {
                try {
                    output.Close();
                }
                catch (System.IO.IOException ) {
                }
            }
        }
        
        /// <summary>Decodes <tt>HEX-encoded</tt> input into its binary representation.</summary>
        public static void Transcode(ByteStream source, ByteStream target, ContentCodec codec) {
            try {
                int count = 0;
                byte[] buffer = new byte[4096];
                byte[] decoded = new byte[(buffer.Length / 2)];
                for (
                ; ((count = source.Read(buffer)) > 0); 
                ) {
                    if (((count % 2) != 0)) {
                        throw new ServiceException(1, "Invalid HEX-encoded data.");
                    }
                    if ((codec != null))
                        codec.UpdateProgress();
                    int length = ContentCodec.DecodeHexInto(buffer, 0, decoded, 0, count);
                    target.WriteBytesRange(decoded, 0, length);
                }
            }
            catch (System.Exception exception) {
                throw new ServiceException(exception);
            }
        }
        
        /// <summary>
        /// Turns each pair of characters into one byte. It subtracts 87 for codes above 96
        /// (lower-case letters), 55 for codes above 64 (upper-case letters) and 48 otherwise
        /// (digits). Example: "7F" gives 7 &lt;&lt; 4 = 0x70, then 0x70 | 15 = 0x7F, and "7f" gives
        /// the same byte. Returns the number of bytes written, one per pair.
        /// </summary>
        private static int DecodeHexInto(byte[] data, int offset, byte[] target, int targetOffset, int count) {
            int written = 0;
            int value = 0;
            for (
            int index = 0; (index < count); 
            ) {
                value = data[(offset + index)];
                target[(targetOffset + written)] = ((byte)(((value - ((value > 96) 
                                    ? 87 
                                    : ((value > 64) 
                                        ? 55 
                                        : 48))) << 4) 
                                    & 240));
                value = data[((offset + index) 
                            + 1)];
                target[(targetOffset + written)] = ((byte)((target[(targetOffset + written)] 
                                | ((value - ((value > 96) 
                                        ? 87 
                                        : ((value > 64) 
                                            ? 55 
                                            : 48))) 
                                        & 15))));
                index = (index + 2);
                written++;
            }
            int result = written;
            return result;
        }
        
        /// <summary>
        /// Decodes the two characters at offset into one byte, e.g. "3a" gives 0x3A.
        /// </summary>
        public static byte DecodeHexByte(byte[] data, int offset) {
            byte[] decoded = new byte[1];
            ContentCodec.DecodeHexInto(data, offset, decoded, 0, 2);
            byte result = decoded[0];
            return result;
        }
        
        /// <summary>
        /// Collects the whole input as text through ByteConverter.ry and escapes it for HTML.
        /// Characters above 127 become numeric references such as "&amp;#233;", the five markup
        /// characters become named entities, and everything else, including tab, LF and CR, is
        /// copied. A null text writes nothing.
        /// </summary>
        private void EncodeHtml() {
            ByteBuffer collected = new ByteBuffer();
            byte[] chunk = new byte[1000];
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.Read(chunk);
                if ((count == -1)) {
                    break;
                }
                this.UpdateProgress();
                collected.AppendRange(chunk, 0, count);
            }
            string text = ByteConverter.ry(collected.ToArray());
            if ((text == null)) {
                return;
            }
            TextBuffer builder = new TextBuffer(StringHelper.e(text, 348, 319));
            for (
            int index = 0; (index < StringHelper.e(text, 87, 52)); 
            ) {
                char current = Asn1Object.GetCharAt(text, index, 265, 261);
                if ((current > 127)) {
                    builder.nq(AsyncResult.ConcatValues("&#", ((int)(current)), ";", 316, 279));
                }
                else if (((current < ' ') 
                            && ((current == '\t') 
                            || (current == '\n') 
                            || (current == '\r'))))
                {
                    builder.nq(current);
                }
                else {
                    switch (current) {
                        case '<':
                            builder.nq("&lt;");
                            break;
                        case '>':
                            builder.nq("&gt;");
                            break;
                        case '\'':
                            builder.nq("&apos;");
                            break;
                        case '"':
                            builder.nq("&quot;");
                            break;
                        case '&':
                            builder.nq("&amp;");
                            break;
                        default:
                            builder.nq(current);
                            break;
                    }
                }
                index++;
            }
            this.outputStream.WriteBytes(ByteConverter.rU(builder.h()));
        }
        
        /// <summary>
        /// Converts UTF-8 input to the encoding ByteConverter.r() gives, in 2 KB reads. Bytes of a
        /// multi-byte character cut off at the end of a read are held back in kept and moved to the
        /// front of the buffer, so the next read completes them. Example: a read ending in 0xE2
        /// 0x82 converts everything before those two bytes and carries them over. Whatever remains
        /// after the last read is converted as it is.
        /// </summary>
        private void ConvertFromUtf8() {
            byte[] buffer = new byte[2048];
            int kept = 0;
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.ReadRange(buffer, kept, buffer.Length - kept);
                if ((count <= 0)) {
                    break;
                }
                this.UpdateProgress();
                count += kept;
                int end = CompleteUtf8Length(buffer, count);
                byte[] converted = EventRunner.ConvertBytes(Block64CipherB.GetUtf8Encoding(91, 87), ByteConverter.r(), buffer, 0, end, 454, 423);
                this.outputStream.WriteBytesRange(converted, 0, converted.Length);
                kept = count - end;
                System.Array.Copy(buffer, end, buffer, 0, kept);
            }
            if ((kept > 0)) {
                byte[] converted = EventRunner.ConvertBytes(Block64CipherB.GetUtf8Encoding(91, 87), ByteConverter.r(), buffer, 0, kept, 454, 423);
                this.outputStream.WriteBytesRange(converted, 0, converted.Length);
            }
        }
        
        // Returns the length up to the last complete UTF-8 sequence.
        private static int CompleteUtf8Length(byte[] data, int length) {
            // Example: data ending in 0xE2 0x82 steps back over one continuation byte to the lead
            // byte 0xE2, which needs 3 bytes but has only 2, so the cut falls at 0xE2. A complete
            // 0xE2 0x82 0xAC, or a final ASCII byte, keeps the full length. At most three
            // continuation bytes are skipped, and input made only of continuation bytes is
            // returned whole.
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
        /// Converts each 2 KB read from the ByteConverter.r() encoding to UTF-8 on its own, with
        /// nothing carried between reads.
        /// </summary>
        private void ConvertToUtf8() {
            byte[] buffer = new byte[2048];
            for (
            ; true; 
            ) {
                int count;
                count = this.inputStream.ReadRange(buffer, 0, buffer.Length);
                if ((count <= 0)) {
                    break;
                }
                this.UpdateProgress();
                byte[] converted = EventRunner.ConvertBytes(ByteConverter.r(), Block64CipherB.GetUtf8Encoding(397, 385), buffer, 0, count, 200, 169);
                this.outputStream.WriteBytesRange(converted, 0, converted.Length);
            }
        }
        
        /// <summary>
        /// Splits hmacAlgorithm on '-' with ByteConverter.w. The first part picks HmacSha1Func or
        /// HmacMd5Func, keyed with hmacKey, by matching sha1AlgorithmName or md5AlgorithmName
        /// through ByteConverter.rm. An optional second part is an output size in bits that limits
        /// the result through CryptoParameters.GetMinimum; for example, a suffix of 96 allows 96 /
        /// 8 = 12 bytes. Every failure leaves as error 19, including an unknown algorithm, whose
        /// own error is caught and rewrapped.
        /// </summary>
        private void ComputeHmac() {
            try {
                System.Security.Cryptography.KeyedHashAlgorithm algorithm = null;
                string[] parts = ByteConverter.w(this.hmacAlgorithm, "-", true);
                if (ByteConverter.rm(sha1AlgorithmName, parts[0])) {
                    algorithm = new HmacSha1Func(this.hmacKey);
                }
                else if (ByteConverter.rm(md5AlgorithmName, parts[0])) {
                    algorithm = new HmacMd5Func(this.hmacKey);
                }
                else {
                    throw new ServiceException(19, RandomSource.JoinParts("HMAC algorithm \"", parts[0], "\" is not supported.", 471, 418));
                }
                byte[] hash = HashUpdate.K(algorithm, (System.IO.Stream)this.inputStream, 817, 832);
                int length = hash.Length;
                if ((parts.Length > 1)) {
                    length = CryptoParameters.GetMinimum(length, (ODataQueryWriter.ParseInt(parts[1], 1011, 937) / 8), 673, 702);
                }
                this.outputStream.WriteBytesRange(hash, 0, length);
            }
            catch (System.Exception exception) {
                throw new ServiceException(19, ServiceException.DescribeException(exception));
            }
        }
        
        /// <summary>
        /// Produces the outter file header to be written on encoding (if needed).
        /// </summary>
        private string BuildYencHeader(int part, int lineSize, long size, string name) {
            TextBuffer header = new TextBuffer("=ybegin");
            if ((part > 0)) {
                header.nq(ODataQueryWriter.ConcatValues(" part=", part, 77, 85));
            }
            header.nq(ODataQueryWriter.ConcatValues(" line=", lineSize, 302, 310));
            header.nq(ODataQueryWriter.ConcatValues(" size=", size, 60, 36));
            if ((StringHelper.e(name, 226, 129) > 0)) {
                header.nq(" name=" + name);
            }
            string result = header.h();
            return result;
        }
        
        /// <summary>
        /// Single-part trailer: "=yend size=&lt;size&gt;", plus " crc32=" and the text
        /// ByteConverter.x gives for the checksum when crc is not null, which is when crcMode is
        /// non-zero.
        /// </summary>
        private string BuildYencTrailer(long size, BitMixer crc) {
            string trailer = ODataQueryWriter.ConcatValues("=yend size=", size, 186, 162);
            if ((crc != null)) {
                trailer = RandomSource.JoinParts(trailer, " crc32=", ByteConverter.x(crc.d(), 4, this.uppercaseHex), 464, 421);
            }
            return trailer;
        }
        
        /// <summary>
        /// Gives the part range as 1-based inclusive offsets: offset 0 with length 1000 gives
        /// "=ypart begin=1 end=1000", and offset 1000 with length 500 gives "begin=1001 end=1500".
        /// </summary>
        private string BuildYencPartHeader(long begin, long length) {
            string result = ObjectConcatenator.ConcatObjects(new object[] { "=ypart begin=", (begin + 1L), " end=", (begin + length) }, 237, 155);
            return result;
        }
        
        /// <summary>
        /// Part trailer with the part's own size, number and pcrc32. The whole-input crc32 is added
        /// only when totalCrc is passed, which EncodeYenc does for the last part.
        /// </summary>
        private string BuildYencPartTrailer(long part, long length, BitMixer partCrc, BitMixer totalCrc) {
            string trailer = ObjectConcatenator.ConcatObjects(new object[] { "=yend size=", length, " part=", part, " pcrc32=", ByteConverter.x(partCrc.d(), 4, this.uppercaseHex) }, 613, 531);
            if ((totalCrc != null)) {
                trailer = RandomSource.JoinParts(trailer, " crc32=", ByteConverter.x(totalCrc.d(), 4, this.uppercaseHex), 311, 322);
            }
            string result = trailer;
            return result;
        }
        
        /// <summary>
        /// Encodes exactly remaining input bytes. Each byte is fed to both checksums and shifted by
        /// 42 modulo 256, and results of NUL, LF, CR or '=' are escaped as '=' followed by the
        /// result plus 64. Example: 0xD6 becomes 0 and is written "=@", and 0xE3 becomes 13 and is
        /// written "=M". A line is written with CR LF once it holds lineSize bytes; the buffer has
        /// one spare byte because an escape pair can start at lineSize - 1. Input that ends early
        /// throws, and EncodeYenc rewraps the exception.
        /// </summary>
        private void WriteYencData(long remaining, BitMixer partCrc, BitMixer totalCrc) {
            byte[] line = new byte[(this.lineSize + 1)];
            int position = 0;
            for (
            ; (remaining > 0); 
            ) {
                int value = this.inputStream.ReadByte();
                this.UpdateProgress();
                if ((value == -1)) {
                    throw new System.Exception();
                }
                if ((partCrc != null)) {
                    partCrc.O(value);
                }
                if ((totalCrc != null)) {
                    totalCrc.O(value);
                }
                byte encoded = ((byte)((value + 42)));
                if (((encoded == 0) 
                            || (encoded == 10) 
                            || (encoded == 13) 
                            || (encoded == 61)))
                {
                    line[position++] = ((byte)('='));
                    line[position++] = ((byte)(encoded + 64));
                }
                else {
                    line[position++] = encoded;
                }
                if ((position >= this.lineSize)) {
                    this.outputStream.WriteBytesRange(line, 0, position);
                    this.outputStream.WriteBytes(CryptoProviderBase.crLfBytes);
                    position = 0;
                }
                remaining--;
            }
            if ((position > 0)) {
                this.outputStream.WriteBytesRange(line, 0, position);
                this.outputStream.WriteBytes(CryptoProviderBase.crLfBytes);
            }
        }
        
        /// <summary>
        /// Takes the total size from Available(), so the input stream has to report all remaining
        /// bytes. When total exceeds a non-zero partSize, it writes one block per part: an =ybegin
        /// line with the part number and full size, an =ypart range, the data and a part trailer.
        /// Example: 2500 bytes with partSize 1000 give parts of 1000, 1000 and 500. Otherwise it
        /// writes one =ybegin line without part=, the data and a single trailer.
        /// </summary>
        internal void EncodeYenc() {
            try {
                long total = this.inputStream.Available();
                BitMixer totalCrc = ((this.crcMode == 0) ? ((BitMixer) (null)) : new BitMixer());
                if (((total > this.partSize) 
                            && (this.partSize > 0L))) {
                    long offset = 0;
                    int part = 1;
                    for (
                    ; (offset < total); 
                    ) {
                        BitMixer partCrc = new BitMixer();
                        this.outputStream.WriteBytes(AsciiEncoding.U(CryptoParameters.ConcatStrings(this.BuildYencHeader(part, this.lineSize, total, this.fileName), CryptoProviderBase.newLine, 127, 96)));
                        long length = (((offset + this.partSize) > total) 
                                    ? (total - offset) 
                                    : this.partSize);
                        this.outputStream.WriteBytes(AsciiEncoding.U(CryptoParameters.ConcatStrings(this.BuildYencPartHeader(offset, length), CryptoProviderBase.newLine, 732, 707)));
                        this.WriteYencData(length, partCrc, totalCrc);
                        // Only the last part, where offset + length reaches total, carries the
                        // whole-input CRC.
                        string trailer = CryptoParameters.ConcatStrings(this.BuildYencPartTrailer(part, length, partCrc, (((offset + length) == total) 
                                            ? totalCrc 
                                            : ((BitMixer) (null)))), CryptoProviderBase.newLine, 88, 71);
                        this.outputStream.WriteBytes(AsciiEncoding.U(trailer));
                        offset = (offset + length);
                        part++;
                    }
                    return;
                }
                this.outputStream.WriteBytes(AsciiEncoding.U(CryptoParameters.ConcatStrings(this.BuildYencHeader(0, this.lineSize, total, this.fileName), CryptoProviderBase.newLine, 580, 603)));
                this.WriteYencData(total, ((BitMixer) (null)), totalCrc);
                string singleTrailer = this.BuildYencTrailer(total, totalCrc);
                this.outputStream.WriteBytes(AsciiEncoding.U(singleTrailer));
            }
            catch (System.Exception exception) {
                throw new ServiceException(exception);
            }
        }
        
        /// <summary>
        /// Raises a protocol error naming prefix unless HmacHelper.StartsWithPrefix accepts the
        /// line.
        /// </summary>
        private void RequirePrefix(string line, string prefix) {
            if (!HmacHelper.StartsWithPrefix(line, prefix, 519, 522)) {
                throw new ServiceException(1, RandomSource.JoinParts("Protocol error. ", prefix, " not found.", 804, 849));
            }
        }
        
        /// <summary>
        /// Reads the number after key in a trailer line. The value runs to the next space, else to
        /// the next tab, else to the line end, and is converted with ByteConverter.rx and cast to
        /// int. A missing key, or a value that cannot be converted, raises a protocol error naming
        /// the key.
        /// </summary>
        private int ParseTrailerValue(string line, string key) {
            int start = StringSearch.M(line, key, 713, 664);
            int value = 0;
            if ((start != -1)) {
                int end;
                try {
                    end = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(line, " ", (start + StringHelper.e(key, 96, 3)), 743, 647);
                    if ((end == -1)) {
                        end = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(line, "\t", (start + StringHelper.e(key, 865, 770)), 708, 676);
                    }
                    if ((end == -1)) {
                        end = StringHelper.e(line, 454, 421);
                    }
                    value = ((int)(ByteConverter.rx(StringSlicer.o(line, (start + StringHelper.e(key, 446, 477)), end))));
                }
                catch (System.Exception ) {
                    throw new ServiceException(1, "Protocol error. Trailer line contains a non valid " + key + " value.");
                }
            }
            else {
                throw new ServiceException(1, "Protocol error. Trailer line does not contain a " + key + " value.");
            }
            return value;
        }
        
        /// <summary>
        /// Raises a protocol error when the trailer value differs from the checksum's value taken
        /// as an int.
        /// </summary>
        private void VerifyCrc(string line, string key, BitMixer crc) {
            if ((this.ParseTrailerValue(line, key) != (int)crc.d())) {
                throw new ServiceException(1, "Protocol error. Failed CRC32 verification.");
            }
        }
        
        /// <summary>
        /// Reverses WriteYencData for one line. A '=' means the next byte minus 64 is used; 42 is
        /// then subtracted before the value is written and fed to the part and total checksums.
        /// Example: "=@" gives 0 - 42 = -42, whose low eight bits are 0xD6. Exceptions from writing
        /// are rewrapped.
        /// </summary>
        private void WriteYencLine(byte[] data, int length, BitMixer partCrc, BitMixer totalCrc) {
            for (
            int index = 0; (index < length); 
            ) {
                int value = ((data[index] != 61) 
                            ? data[index] 
                            : (data[++index] - 64));
                try {
                    value = (value - 42);
                    this.outputStream.WriteInt(value);
                    partCrc.O(value);
                    if ((totalCrc != null)) {
                        totalCrc.O(value);
                    }
                }
                catch (System.Exception exception) {
                    throw new ServiceException(exception);
                }
                index++;
            }
        }
        
        /// <summary>
        /// Splits the input into lines at CR or LF, skips empty ones, and runs a state machine.
        /// State 1 needs an =ybegin line and reads the name, state 2 needs an =ypart line when the
        /// header had part=, and state 3 decodes data lines until =yend. Each =yend resets the part
        /// checksum and returns to state 1, so several parts in one input decode one after another.
        /// At end of input, unfinished line text becomes the trailer, as does the empty text when
        /// no =yend was seen.
        /// </summary>
        internal void DecodeYenc() {
            int state = 1;
            byte[] line = new byte[4096];
            int length = 0;
            string text;
            string trailer = null;
            BitMixer partCrc = new BitMixer();
            BitMixer totalCrc = ((this.crcMode == 0) ? ((BitMixer) (null)) : new BitMixer());
            for (
            ; true; 
            ) {
                int current;
                try {
                    current = this.inputStream.ReadByte();
                    this.UpdateProgress();
                }
                catch (System.IO.IOException exception) {
                    throw new ServiceException(exception);
                }
                if ((current == -1)) {
                    if (length > 0 || trailer == null) {
                        trailer = ByteConverter.q(line, 0, length);
                    }
                    break;
                }
                if (((current != 10) 
                            && (current != 13))) {
                    line[length++] = ((byte)(current));
                    continue;
                }
                if ((length == 0)) {
                    continue;
                }
                text = ByteConverter.q(line, 0, length);
                switch (state) {
                    case 1:
                        this.RequirePrefix(text, "=ybegin ");
                        int nameIndex = StringSearch.M(text, " name=", 740, 693);
                        // The name is what StringSlicer.rm gives from just past " name=", or the
                        // empty string when the header has none; it replaces fileName.
                        this.fileName = ((nameIndex == -1) 
                                    ? "" 
                                    : StringSlicer.rm(text, (nameIndex + 6)));
                        state = ((StringSearch.M(text, " part=", 712, 665) != -1) 
                                    ? 2 
                                    : 3);
                        break;
                    case 2:
                        this.RequirePrefix(text, "=ypart ");
                        state = 3;
                        break;
                    case 3:
                        if (HmacHelper.StartsWithPrefix(text, "=yend ", 318, 307)) {
                            // A multi-part trailer is checked against the part checksum before
                            // that checksum restarts for the next part.
                            if ((StringSearch.M(text, " part=", 685, 764) != -1)) {
                                this.VerifyCrc(text, "", partCrc);
                            }
                            partCrc = new BitMixer();
                            trailer = text;
                            state = 1;
                        }
                        else {
                            this.WriteYencLine(line, length, partCrc, totalCrc);
                        }
                        break;
                }
                length = 0;
            }
            // crcMode 0 skips the whole-input check. Mode 1 checks only when the trailer has a
            // crc32= value and returns quietly when ParseTrailerValue fails. Other modes go
            // straight to VerifyCrc.
            switch (this.crcMode) {
                case 0:
                    return;
                case 1:
                    try {
                        this.ParseTrailerValue(trailer, " crc32=");
                    }
                    catch (System.Exception ) {
                        return;
                    }
                    break;
            }
            this.VerifyCrc(trailer, "", totalCrc);
        }
        
        /// <summary>
        /// Forwards percent to progressListener.RemoveEntry; without a listener, nothing happens.
        /// </summary>
        public void ReportProgress(int percent) {
            if ((this.progressListener != null)) {
                this.progressListener.RemoveEntry(percent);
            }
        }
    }
}
