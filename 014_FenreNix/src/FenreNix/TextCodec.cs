/*
 * Converts data between plain bytes and an encoded or digest form, in formats such as uuencode,
 * Base64, quoted-printable, URL escaping, ISO-2022-JP, yEnc, hex, HTML entities, a character-set
 * conversion, MD5, SHA-1 and HMAC, by streaming from a reader to a writer. Callers set a format, a
 * source and a target, then call Start with mode 1 to decode or mode 2 to encode. Run picks the
 * streams, dispatches to one Decode or Encode method, stores any in-memory result and, in a
 * finally block, closes the streams it created. Plain data lives in inputBuffer or the
 * decoded-file path, and encoded data in state.payload or the encoded-file path. Every codec reads
 * reader2, writes writer and calls ReportProgress as input is consumed; while a run is active
 * bufferOffset holds its mode, and a second Start fails with ErrorBusy.
 */
namespace FenreNix
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	
	/// <summary>
	/// Inherited fields carry other meanings here: bufferOffset is the running mode, bufferLimit
	/// the progress step, bufferCapacity the next progress multiple, writeCount the input size at
	/// start, hasPendingWrite the progress switch and lastWrittenText the file name. outputBuffer
	/// is the HMAC key, readCount the Base64 line length, dataLength the CRC mode, startedAt the
	/// yEnc split size, eofReached the Base64 line-break switch, and isPaused marks output to a
	/// file the run opened.
	/// </summary>
	sealed class TextCodec : ExpectSession
	{
		/// <summary>
		/// Format codes stored in format and matched by the switch blocks in Run; not every code
		/// has both a decoder and an encoder.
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
		public const int FormatUtf8 = 11;
		public const int FormatCustom = 12;
		/// <summary>
		/// Values kept in dataLength: 0 skips yEnc CRC checks, 1 checks crc32 only when the trailer
		/// carries a valid one, and 2 always requires it.
		/// </summary>
		internal const int CrcModeNone = 0;
		internal const int CrcModeOptional = 1;
		internal const int CrcModeRequired = 2;
		/// <summary>
		/// Codes passed as the first argument of CodecException or OnError.
		/// </summary>
		public const int ErrorProtocol = 1;
		public const int ErrorCreateFile = 3;
		public const int ErrorOpenFile = 4;
		public const int ErrorReadInput = 5;
		public const int ErrorWriteOutput = 6;
		public const int ErrorNoFileName = 7;
		public const int ErrorFileExists = 8;
		public const int ErrorBusy = 9;
		public const int ErrorInvalidArgument = 10;
		public const int ErrorUnsupportedFormat = 19;
		public const int ErrorStreamUnavailable = 20;
		/// <summary>
		/// The same numbers DecodeYEnc's step variable moves through: begin line, part line, then
		/// data until "=yend".
		/// </summary>
		private const int YEncStateBegin = 1;
		private const int YEncStatePart = 2;
		private const int YEncStateData = 3;
		private const string HashMd5 = "MD5";
		private const string HashSha1 = "SHA1";
		/// <summary>
		/// The values bufferOffset takes: zero when idle, otherwise the mode passed to Start.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateDecoding = 1;
		private const int StateEncoding = 2;
		/// <summary>
		/// The same numbers ReadHeaderLine's step moves through while parsing "begin &lt;mode&gt;
		/// &lt;name&gt;".
		/// </summary>
		private const int HeaderStateBegin = 1;
		private const int HeaderStateMode = 2;
		private const int HeaderStateName = 3;
		
		/// <summary>
		/// Spec for ComputeHmac, split on '-' into a hash name and an optional bit count.
		/// </summary>
		private string hmacAlgorithm;
		/// <summary>
		/// Source for the current run; Run sets it and CloseStreams clears it.
		/// </summary>
		internal ByteSink reader2;
		/// <summary>
		/// Target for the current run, chosen and cleared in the same way as reader2.
		/// </summary>
		internal ByteSink writer;
		protected internal int format;
		/// <summary>
		/// Mode text written into the uuencode "begin" line and replaced by the one read from it.
		/// </summary>
		private string filePermissions;
		/// <summary>
		/// Path of plain data: the output file when decoding, the input file when encoding.
		/// </summary>
		private string decodedFile;
		/// <summary>
		/// Caller-supplied target; when set, Run writes there and CloseStreams leaves it open.
		/// </summary>
		private ByteSink customWriter;
		/// <summary>
		/// Which of the two lineBuffers is currently outputBuffer2; FlushQpLine flips it.
		/// </summary>
		internal int bufferIndex;
		/// <summary>
		/// Cursors into inputBuffer2 and outputBuffer2, shared by the uuencode codecs and
		/// FlushQpLine.
		/// </summary>
		internal int readPosition;
		internal int writePosition;
		/// <summary>
		/// Two line buffers; quoted-printable alternates between them so the overflow of one line
		/// can be carried into the other.
		/// </summary>
		internal byte[][] lineBuffers;
		/// <summary>
		/// Window over uuencoded input: ReadHeaderLine leaves the bytes after the header here and
		/// DecodeUu continues from them; EncodeUu uses it for its input block.
		/// </summary>
		internal byte[] inputBuffer2;
		internal byte[] outputBuffer2;
		/// <summary>
		/// Indexed by character code minus 32; a true entry lets EncodeUrl copy that printable
		/// ASCII byte unescaped.
		/// </summary>
		internal bool[] unescapedChars;
		/// <summary>
		/// Selects upper-case hex digits for URL escapes, hex output and the yEnc CRC text.
		/// </summary>
		private bool upperHex;
		/// <summary>
		/// Settings and data kept across runs: encoded payload, encoded-file path, caller reader,
		/// overwrite and created-writer flags, maximum file size, yEnc line size and the status
		/// handler.
		/// </summary>
		private CodeTable.RequestState state;
		
		/// <summary>
		/// Sets the defaults the getters report: HMAC with SHA1, progress step 1 and enabled, mode
		/// "755", Base64 lines of 76, yEnc lines of 128, CRC mode 2 and line breaks on. The handler
		/// is kept only if it implements IStatusSink; otherwise NotifyProgress raises nothing.
		/// </summary>
		public TextCodec(object handler, object owner) : base(owner)
		{
			state = new CodeTable.RequestState();
			outputBuffer = ConnectionBase.emptyBytes;
			hmacAlgorithm = "SHA1";
			bufferOffset = 0;
			reader2 = null;
			writer = null;
			bufferLimit = 1;
			bufferCapacity = 1;
			writeCount = 0;
			hasPendingWrite = true;
			state.isReady = false;
			format = 0;
			lastWrittenText = "";
			filePermissions = "755";
			state.payload = ConnectionBase.emptyBytes;
			inputBuffer = ConnectionBase.emptyBytes;
			state.entryName = "";
			decodedFile = "";
			state.sourceStream = null;
			customWriter = null;
			isClosed2 = false;
			state.isComplete = false;
			isPaused = false;
			readCount = 76;
			state.isLocked = false;
			state.timestamp = 0L;
			bufferIndex = 0;
			readPosition = -1;
			writePosition = -1;
			lineBuffers = null;
			inputBuffer2 = null;
			outputBuffer2 = null;
			startedAt = 0L;
			state.count = 128;
			dataLength = 2;
			dataOffset = 0;
			state.handler = null;
			eofReached = true;
			unescapedChars = new bool[]{false, false, false, false, false, false, false, false, false, false, true, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false};
			upperHex = false;
			if (handler is IStatusSink)
			{
				state.handler = (IStatusSink) handler;
			}
			lineBuffers = new byte[2][];
			lineBuffers[0] = new byte[100];
			lineBuffers[1] = new byte[100];
			// 63 bytes hold exactly one full uuencoded line: a length character, 60 characters for
			// 45 bytes, and CRLF.
			inputBuffer2 = new byte[63];
			outputBuffer2 = lineBuffers[bufferIndex];
			this.InitBase64Tables();
		}
		
		/// <summary>
		/// For each known entry name, a set flag from GetFlag returns the current value as text,
		/// and otherwise the entry's value is applied and "" is returned; all other names go to the
		/// base class.
		/// </summary>
		protected internal override string GetConfigValue(ConfigEntry entry)
		{
			if (entry.Matches("MaxFileSize"))
			{
				if (entry.GetFlag())
				{
					return (string) EntryContext.j<object, object>("", (object) GetMaxFileSize(), 264, 293);
				}
				this.SetMaxFileSize(entry.ParseLong());
			}
			else if (entry.Matches("HMACKey"))
			{
				if (entry.GetFlag())
				{
					return GetHmacKey();
				}
				this.SetHmacKey(entry.GetValueChars());
			}
			else if (entry.Matches("HMACAlgorithm"))
			{
				if (entry.GetFlag())
				{
					return GetHmacAlgorithm();
				}
				SetHmacAlgorithm(entry.GetValueChars());
			}
			else if (entry.Matches("Base64LineLength"))
			{
				if (entry.GetFlag())
				{
					return (string) EntryContext.j<object, object>("", (object) GetLineLength(), 268, 289);
				}
				SetLineLength(entry.ParseInt());
			}
			else
			{
				return base.GetConfigValue(entry);
			}
			return "";
		}
		
		/// <summary>
		/// Clears every data source and target, both the byte arrays and the paths, but keeps
		/// format and options, so the next run has no leftover input or output.
		/// </summary>
		public void GetCodePage()
		{
			state.sourceStream = null;
			customWriter = null;
			inputBuffer = ConnectionBase.emptyBytes;
			state.payload = ConnectionBase.emptyBytes;
			decodedFile = "";
			state.entryName = "";
		}
		
		/// <summary>
		/// Calls Start(1), which is Run's decoding branch.
		/// </summary>
		public void GetLastError()
		{
			this.Start(1);
		}
		
		/// <summary>
		/// Calls Start(2), which is Run's encoding branch.
		/// </summary>
		public void StartDecode()
		{
			this.Start(2);
		}
		
		public int GetProgressStep()
		{
			return bufferLimit;
		}
		
		/// <summary>
		/// Negative steps become 0, and a step of 0 turns off both the initial NotifyProgress(0) in
		/// Run and all ReportProgress calls.
		/// </summary>
		public void SetProgressStep(int step)
		{
			bufferLimit = step > -1 ? step : 0;
		}
		
		/// <summary>
		/// Returns the switch that ReportProgress checks before reporting.
		/// </summary>
		public bool GetPollCount()
		{
			return hasPendingWrite;
		}
		
		public void SetProgressEnabled(bool enabled)
		{
			hasPendingWrite = enabled;
		}
		
		public string GetFileName()
		{
			return lastWrittenText;
		}
		
		/// <summary>
		/// null is stored as "". When uuencode decoding, a value ending in a backslash is used by
		/// Run and ReadHeaderLine as the folder for the header's name.
		/// </summary>
		public void SetFileName(string fileName)
		{
			lastWrittenText = fileName != null ? fileName : "";
		}
		
		/// <summary>
		/// Plain data used as encode input when there is no caller reader and no existing decoded
		/// file; a null array counts as empty.
		/// </summary>
		public void SetInputBytes(byte[] data)
		{
			data = PemConverter.NullToEmptyBytes(data);
			this.SetInputBytes(data, 0, data.Length);
		}
		
		public void SetInputBytes(byte[] data, int offset, int length)
		{
			inputBuffer = PemConverter.SafeSubArray(data, offset, length);
		}
		
		/// <summary>
		/// Returns the plain bytes: the input set for encoding, or the decoded result after a
		/// decode into memory.
		/// </summary>
		public byte[] IsCustomEventQueue()
		{
			return inputBuffer;
		}
		
		/// <summary>
		/// Encoded data, used as decode input when there is no caller reader and no encoded-file
		/// path.
		/// </summary>
		public void SetOutputBytes(byte[] data)
		{
			data = PemConverter.NullToEmptyBytes(data);
			SetOutputBytes(data, 0, data.Length);
		}
		
		public void SetOutputBytes(byte[] data, int offset, int length)
		{
			state.payload = PemConverter.SafeSubArray(data, offset, length);
		}
		
		/// <summary>
		/// Returns the encoded bytes, which an encode into memory replaces with its result.
		/// </summary>
		public byte[] GetRecordPath()
		{
			return state.payload;
		}
		
		/// <summary>
		/// When non-empty, this is the decode output file and wins over the uuencode header name;
		/// as encode input it is read only if the file exists.
		/// </summary>
		public void SetDecodedFile(string path)
		{
			this.decodedFile = path;
		}
		
		public string GetInputFile()
		{
			return this.decodedFile;
		}
		
		/// <summary>
		/// Read when decoding; when encoding, it is written as split output through
		/// CollectionHelper.
		/// </summary>
		public void SetEncodedFile(string path)
		{
			state.entryName = path;
		}
		
		public string GetEncodedFile()
		{
			return state.entryName;
		}
		
		/// <summary>
		/// A caller reader takes priority over files and byte arrays in Run and is not closed by
		/// the codec.
		/// </summary>
		public void SetReader(ByteSink reader)
		{
			state.sourceStream = reader;
		}
		
		public void SetWriter(ByteSink output)
		{
			customWriter = output;
		}
		
		public bool GetOverwrite()
		{
			return state.isReady;
		}
		
		/// <summary>
		/// When false, OpenOutputFile rejects an existing file with ErrorFileExists; the flag is
		/// also handed to the split writer.
		/// </summary>
		public void SetOverwrite(bool overwrite)
		{
			state.isReady = overwrite;
		}
		
		public bool GetLocked()
		{
			return state.isLocked;
		}
		
		public void SetLocked(bool locked)
		{
			state.isLocked = locked;
		}
		
		public int GetFormat()
		{
			return format;
		}
		
		/// <summary>
		/// Sets the format code that Run's switches dispatch on.
		/// </summary>
		public void WaitForTick(int value)
		{
			format = value;
		}
		
		public int GetLineLength()
		{
			return readCount;
		}
		
		/// <summary>
		/// After each 4-character group EncodeBase64 tests the column for equality with this value,
		/// so 76 means 19 groups (57 input bytes) per line.
		/// </summary>
		public void SetLineLength(int length)
		{
			readCount = length;
		}
		
		public long GetMaxFileSize()
		{
			return state.timestamp;
		}
		
		/// <summary>
		/// Passed to the CollectionHelper writer that OpenSplitOutput creates.
		/// </summary>
		public void SetMaxFileSize(long size)
		{
			state.timestamp = size;
		}
		
		/// <summary>
		/// For a key set in "0x" form, this returns the decoded key bytes as text, not the string
		/// that was set.
		/// </summary>
		public string GetHmacKey()
		{
			return PemConverter.DecodeDefault(outputBuffer);
		}
		
		/// <summary>
		/// Stores the key as default-encoded bytes; a null key, or one whose GetHeaderIndex result
		/// is 0, clears it. A "0x" or "0X" prefix followed by more bytes makes the rest hex, so
		/// "0x0a0b" becomes the bytes 0x0A and 0x0B.
		/// </summary>
		public void SetHmacKey(string key)
		{
			if (key == null || ConfigurationRecord.GetHeaderIndex<string>(key, 916, 926) == 0)
			{
				outputBuffer = ConnectionBase.emptyBytes;
			}
			else
			{
				outputBuffer = PemConverter.EncodeDefault(key);
				if (outputBuffer.Length > 2 && outputBuffer[0] == 48 && (outputBuffer[1] == 120 || outputBuffer[1] == 88))
				{
					outputBuffer = DecodeHexRange(outputBuffer, 2, outputBuffer.Length - 2);
				}
			}
		}
		
		public string GetHmacAlgorithm()
		{
			return hmacAlgorithm;
		}
		
		public void SetHmacAlgorithm(string algorithm)
		{
			hmacAlgorithm = algorithm;
		}
		
		public string GetFilePermissions()
		{
			return filePermissions;
		}
		
		public void SetFilePermissions(string permissions)
		{
			filePermissions = permissions != null ? permissions : "";
		}
		
		public int GetCrcMode()
		{
			return dataLength;
		}
		
		/// <summary>
		/// Takes one of the CrcMode values; DecodeYEnc checks it, and EncodeYEnc writes no crc32
		/// when it is 0.
		/// </summary>
		public void SetCrcMode(int mode)
		{
			dataLength = mode;
		}
		
		public long GetSplitSize()
		{
			return startedAt;
		}
		
		/// <summary>
		/// Negative sizes become 0; EncodeYEnc splits only when this is above 0 and below the input
		/// size.
		/// </summary>
		public void SetSplitSize(long size)
		{
			startedAt = size < 0L ? 0L : size;
		}
		
		public int GetLineSize()
		{
			return state.count;
		}
		
		/// <summary>
		/// Values of 0 or less fall back to 128, the number of encoded characters per yEnc line.
		/// </summary>
		public void SetLineSize(int size)
		{
			state.count = size <= 0 ? 128 : size;
		}
		
		/// <summary>
		/// Moves length bytes from offset to the front of the window, fills the remaining 63 -
		/// length bytes from reader2 and returns the whole window as text. End of input (-1) counts
		/// as 0 new bytes, so the text is then only the kept bytes.
		/// </summary>
		private string FillHeaderBuffer(int offset, int length)
		{
			ByteHelper.CopyArray(inputBuffer2, offset, inputBuffer2, 0, length);
			int read = reader2.Read(inputBuffer2, length, 63 - length);
			if (read == -1)
			{
				read = 0;
			}
			return PemConverter.DecodePlatformRange(inputBuffer2, 0, read + length);
		}
		
		/// <summary>
		/// Scans uuencoded input for "begin &lt;mode&gt; &lt;name&gt;" with a step machine over the
		/// 63-byte window and returns the resulting file name. On return the window starts with the
		/// first byte after the header's '\n', which DecodeUu reads directly, so this must run
		/// before DecodeUu.
		/// </summary>
		internal string ReadHeaderLine()
		{
			TextBuilder name = null;
			int index, length;
			int step = 1;
			string text = FillHeaderBuffer(0, 0);
			while (true)
			{
				switch (step)
				{
					case 1:
						// Found: only the text after "begin " is kept, and parsing moves on to the
						// mode.
						if ((index = TextUtilities.IndexOfText<string, string>(text, "begin ", 938, 961)) != -1)
						{
							step = 2;
							length = ConfigurationRecord.GetHeaderIndex<string>(text, 115, 121) - (index + 6);
							text = FillHeaderBuffer(index + 6, length);
						}
						else
						{
							// Not found: a five-character tail is kept so that a "begin " split
							// across two refills is still found; if the refill adds nothing, there
							// is no header and this is a protocol error.
							text = FillHeaderBuffer(ConfigurationRecord.GetHeaderIndex<string>(text, 777, 771) - 5, 5);
							if (ConfigurationRecord.GetHeaderIndex<string>(text, 979, 985) == 5)
							{
								throw new CodecException(1, "Protocol error.");
							}
						}
						break;
					
					case 2:
						// The text before the first space becomes filePermissions; without a
						// space, step 1 searches the same text again.
						if ((index = CertificateStore4.FindCharIndex<string>(text, ' ', 'ƀ', 'ƈ')) != -1)
						{
							filePermissions = TextConverter.Substring(text, 0, index);
							step = 3;
							length = ConfigurationRecord.GetHeaderIndex<string>(text, 618, 608) - (index + 1);
							name = new TextBuilder();
							text = FillHeaderBuffer(index + 1, length);
						}
						else
						{
							step = 1;
						}
						break;
					
					case 3:
						// Once a '\n' is in the window, the name is whatever has been collected
						// plus the text before it.
						if ((index = CertificateStore4.FindCharIndex<string>(text, '\n', 'ƣ', 'ƫ')) != -1)
						{
							length = ConfigurationRecord.GetHeaderIndex<string>(text, 949, 959) - (index + 1);
							// Shifts the bytes after the '\n' to the window start for DecodeUu;
							// the returned text is not needed.
							FillHeaderBuffer(index + 1, length);
							// When NewlineText starts one character before the '\n', the name is
							// cut one character shorter so that character is left out.
							if (TextUtilities.IndexOfText<string, string>(text, ConnectionBase.NewlineText, 590, 549) + 1 == index)
							{
								index--;
							}
							text = MessageFormat.x<string, string>(DeflaterEngine.E<object>(name, 'ț', 635), TextConverter.Substring(text, 0, index), '̊', '̞');
							// A current file name ending in a backslash is a folder, and the
							// header name is appended to it.
							if (SetOfAttributeValues.ValueEndsWith<string, string>(lastWrittenText, ConnectionBase.backslash, 115, 'J'))
							{
								lastWrittenText = MessageFormat.x<string, string>(lastWrittenText, text, 'Ƙ', 'ƌ');
							}
							else
							{
								lastWrittenText = text;
							}
							return lastWrittenText;
						}
						// No '\n' yet: all but the last character go into name, and that character
						// stays for the next refill; a refill that adds nothing means the header
						// line never ends.
						int end = ConfigurationRecord.GetHeaderIndex<string>(text, 694, 700);
						name.Append(TextConverter.Substring(text, 0, end - 1));
						text = FillHeaderBuffer(end - 1, 1);
						if (text.Length == 1)
						{
							throw new CodecException(1, "Protocol error.");
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Opens the decode target and refuses an existing file unless overwrite is on. An
		/// IOException while opening becomes ErrorOpenFile when the file exists and ErrorCreateFile
		/// when it does not.
		/// </summary>
		private void OpenOutputFile(string path)
		{
			FileHandle file = new FileHandle(path);
			if (!state.isReady && file.Exists())
			{
				throw new CodecException(8, RsaRawKey.ConcatStrings<string, string, string>("File \"", path, "\" exists and Overwrite is set to false.", 'ȿ', 548));
			}
			if (!file.Exists())
			{
				file.TryAccess();
			}
			try
			{
				writer = new ByteWriter(path);
			}
			catch (IOException)
			{
				if (file.Exists())
				{
					throw new CodecException(4, RsaRawKey.ConcatStrings<string, string, string>("Cannot open file \"", path, "\".", 'ʱ', 682));
				}
				throw new CodecException(3, "Cannot create file \"" + path + "\".");
			}
		}
		
		/// <summary>
		/// Checks that a name taken from the data resolves inside the given folder, or inside the
		/// current directory when the folder is empty, so ".." parts or a rooted name fail. Both
		/// paths are made absolute, and the folder gets a trailing separator so a folder "out" does
		/// not match "outside"; the comparison ignores case. Any exception from path handling
		/// counts as outside.
		/// </summary>
		private static void EnsureInsideFolder(string folder, string path)
		{
			bool inside;
			try
			{
				string root = Path.GetFullPath(folder.Length > 0 ? folder : Directory.GetCurrentDirectory());
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				{
					root += Path.DirectorySeparatorChar;
				}
				inside = Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				inside = false;
			}
			if (!inside)
			{
				throw new CodecException(ErrorProtocol, "Protocol error. Invalid file name \"" + path + "\".");
			}
		}
		
		/// <summary>
		/// Encode output to a file goes through CollectionHelper with the maximum file size and the
		/// overwrite flag.
		/// </summary>
		private void OpenSplitOutput(string path)
		{
			writer = new CollectionHelper(path, state.timestamp, state.isReady);
		}
		
		/// <summary>
		/// Closes only the streams Run created (isClosed2 for the reader, state.isComplete for the
		/// writer), so streams a caller supplied stay open. IOExceptions on close are ignored, and
		/// both references are cleared either way.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (isClosed2 && reader2 != null)
				{
					reader2.Close();
				}
			}
			catch (IOException)
			{
			}
			try
			{
				if (state.isComplete && writer != null)
				{
					writer.Close();
				}
			}
			catch (IOException)
			{
			}
			reader2 = null;
			writer = null;
		}
		
		/// <summary>
		/// Returns dataOffset, which Run sets at the end from the CountingReader or
		/// CollectionHelper it used and which a split encode resets to 0 when it starts.
		/// </summary>
		public int GetResultCount()
		{
			return dataOffset;
		}
		
		public bool IsIdle()
		{
			return bufferOffset == 0;
		}
		
		public int GetState()
		{
			return bufferOffset;
		}
		
		/// <summary>
		/// Mode 1 decodes and mode 2 encodes; any other value only marks the control busy for the
		/// length of the call.
		/// </summary>
		public void Start(int mode)
		{
			Run(mode);
		}
		
		private void Run(int mode)
		{
			// The busy check and the claim of bufferOffset are placed between the two
			// SynchronizedRun calls on syncRoot.
			object lockObject = syncRoot;
			CertificateStore4.SynchronizedRun<object>(lockObject, 545, 'ȼ');
			try
			{
				if (bufferOffset != 0)
				{
					throw new CodecException(9, "Control is busy.");
				}
				bufferOffset = mode;
			}
			finally
			{
				CertificateStore4.SynchronizedRun<object>(lockObject, 269, 'ē');
			}
			// Reports 0% first and resets the next progress multiple, so ReportProgress counts
			// from the first step.
			if (bufferLimit != 0)
			{
				this.NotifyProgress(0);
			}
			bufferCapacity = 1;
			try
			{
				try
				{
					// Caller streams take priority; the two flags record which streams this run
					// creates itself, for CloseStreams.
					reader2 = state.sourceStream;
					writer = customWriter;
					state.isComplete = false;
					isClosed2 = false;
					switch (mode)
					{
						case 1:
							// Decode input: the caller reader, else the encoded file when its path
							// is set, else the encoded bytes in memory.
							if (reader2 == null)
							{
								if (ConfigurationRecord.GetHeaderIndex<string>(state.entryName, 142, 132) > 0)
								{
									reader2 = new CountingReader(state.entryName);
								}
								else
								{
									reader2 = new MemoryInput(state.payload);
								}
								isClosed2 = true;
							}
							if (writer == null)
							{
								// Decode output: the decoded-file path, else the uuencode header's
								// name, else memory. The folder is read before ReadHeaderLine
								// replaces lastWrittenText with folder plus header name.
								string headerFolder = "";
								if (format == 0)
								{
									if (SetOfAttributeValues.ValueEndsWith<string, string>(lastWrittenText, ConnectionBase.backslash, 115, 'J'))
									{
										headerFolder = lastWrittenText;
									}
									lastWrittenText = ReadHeaderLine();
								}
								if (ConfigurationRecord.GetHeaderIndex<string>(this.decodedFile, 320, 330) > 0)
								{
									this.OpenOutputFile(this.decodedFile);
									isPaused = true;
								}
								else if (format == 0 && ConfigurationRecord.GetHeaderIndex<string>(lastWrittenText, 720, 730) > 0)
								{
									// The header name comes from the input, so it must resolve
									// inside the folder before any file is created.
									EnsureInsideFolder(headerFolder, lastWrittenText);
									this.OpenOutputFile(lastWrittenText);
									isPaused = true;
								}
								else
								{
									writer = new MemoryOutput();
								}
								state.isComplete = true;
							}
							else if (format == 0)
							{
								lastWrittenText = ReadHeaderLine();
							}
							// The Available() value at the start is the 100% mark for
							// ReportProgress. A stream without it gets a non-fatal OnError, and
							// with writeCount at 0 no progress is reported.
							if (bufferLimit != 0)
							{
								try
								{
									writeCount = reader2.Available();
								}
								catch (Exception)
								{
									OnError(ErrorStreamUnavailable, "The specified stream does not support Available().");
									writeCount = 0;
								}
							}
							switch (format)
							{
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
									DecodeText();
									break;
								case 5:
									DecodeYEnc();
									break;
								case 8:
									DecodeHexInput();
									break;
								case 9:
									DecodeHtml();
									break;
								case 11:
									DecodeUtf8();
									break;
								default:
									// MD5, SHA-1, HMAC and the custom format have no decoder.
									throw new CodecException(ErrorUnsupportedFormat, "The current format does not support decoding.");
							}
							if (reader2 is CountingReader)
							{
								dataOffset = ((CountingReader) reader2).K();
							}
							// An in-memory decode result becomes the plain data, readable through
							// IsCustomEventQueue.
							if (writer is MemoryOutput)
							{
								inputBuffer = ((MemoryOutput) writer).iv();
							}
							break;
						
						case 2:
							// Encode input: the caller reader, else the decoded file if it exists,
							// else the plain bytes in memory.
							if (reader2 == null)
							{
								if (new FileHandle(this.decodedFile).Exists())
								{
									try
									{
										reader2 = new DeflateReader(this.decodedFile);
									}
									catch (FileNotFoundException)
									{
										throw new CodecException(4, RsaRawKey.ConcatStrings<string, string, string>("Cannot open file \"", this.decodedFile, "\".", '̓', 856));
									}
								}
								else
								{
									reader2 = new MemoryInput(inputBuffer);
								}
								isClosed2 = true;
							}
							if (writer == null)
							{
								// Encode output: the caller writer, else the encoded-file path as
								// split output, else memory.
								if (ConfigurationRecord.GetHeaderIndex<string>(state.entryName, 429, 423) > 0)
								{
									dataOffset = 0;
									OpenSplitOutput(state.entryName);
									isPaused = true;
								}
								else
								{
									writer = new MemoryOutput();
								}
								state.isComplete = true;
							}
							if (bufferLimit != 0)
							{
								try
								{
									writeCount = reader2.Available();
								}
								catch (Exception)
								{
									OnError(ErrorStreamUnavailable, "The specified stream does not support Available().");
									writeCount = 0;
								}
							}
							switch (format)
							{
								case 0:
									// uuencode needs a header name: output to a file falls back to
									// that file's path, while other output without a name fails
									// with ErrorNoFileName.
									if (isPaused && ConfigurationRecord.GetHeaderIndex<string>(lastWrittenText, 134, 140) == 0)
									{
										lastWrittenText = state.entryName;
									}
									else if (!isPaused && ConfigurationRecord.GetHeaderIndex<string>(lastWrittenText, 71, 77) == 0)
									{
										throw new CodecException(7, "No FileName is provided.");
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
									this.EncodeUrl();
									break;
								case 4:
									this.EncodeText();
									break;
								case 6:
									this.ComputeHash("MD5");
									break;
								case 7:
									this.ComputeHash("SHA1");
									break;
								case 5:
									EncodeYEnc();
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
							}
							if (writer is CollectionHelper)
							{
								dataOffset = ((CollectionHelper) writer).t();
							}
							// An in-memory encode result replaces the encoded bytes.
							if (writer is MemoryOutput)
							{
								state.payload = ((MemoryOutput) writer).iv();
							}
							break;
					}
				}
				catch (IOException ex)
				{
					// I/O failures inside the run reach the caller as CodecException.
					throw new CodecException(ex);
				}
			}
			finally
			{
				// Runs on success and failure alike, so the control always returns to idle.
				CloseStreams();
				bufferOffset = 0;
				isPaused = false;
			}
		}
		
		/// <summary>
		/// Converts the bytes consumed so far into a percentage of writeCount and raises one
		/// NotifyProgress for each step multiple passed since the last call. Example: step 10,
		/// writeCount 1000 and 650 bytes still available give 350 * 100 / 1000 = 35, so 10, 20 and
		/// 30 are reported and bufferCapacity ends at 4. An IOException from Available becomes
		/// ErrorReadInput.
		/// </summary>
		private void ReportProgress()
		{
			if (bufferLimit == 0 || writeCount == 0 || !hasPendingWrite)
			{
				return;
			}
			try
			{
				int percent = (writeCount - reader2.Available()) * 100 / writeCount;
				while (percent >= bufferLimit * bufferCapacity)
				{
					this.NotifyProgress(bufferLimit * bufferCapacity);
					bufferCapacity++;
				}
			}
			catch (IOException)
			{
				throw new CodecException(5, "Cannot read from input stream.");
			}
		}
		
		/// <summary>
		/// Fills the shared alphabet and the reverse table DecodeBase64 uses: entries up to 'z'
		/// start at -1, each alphabet character gets its index 0–63, and '=' gets 99 to mark
		/// padding.
		/// </summary>
		internal void InitBase64Tables()
		{
			const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
			for (int i = 0; i < alphabet.Length; i++)
			{
				base64Chars[i] = alphabet[i];
			}
			for (int i = 0; i <= 'z'; i++)
			{
				base64Values[i] = -1;
			}
			for (int i = 0; i < alphabet.Length; i++)
			{
				base64Values[alphabet[i]] = (sbyte) i;
			}
			base64Values['='] = 99;
		}
		
		public bool GetLineBreaks()
		{
			return eofReached;
		}
		
		/// <summary>
		/// When false, EncodeBase64 writes one unbroken line.
		/// </summary>
		public void SetLineBreaks(bool lineBreaks)
		{
			eofReached = lineBreaks;
		}
		
		/// <summary>
		/// Encodes each group of up to 3 bytes returned by ReadBuffer as 4 alphabet characters,
		/// padding with '=' for 1 or 2 bytes. Example: the single byte 'M' (0x4D) gives indexes 19
		/// and 16, so "TQ==".
		/// </summary>
		internal void EncodeBase64()
		{
			byte[] chunk = new byte[3];
			int column = 0;
			while (true)
			{
				int read = reader2.ReadBuffer(chunk);
				this.ReportProgress();
				switch (read)
				{
					case -1:
						return;
					
					case 1:
						writer.WriteByte(base64Chars[chunk[0] >> 2 & 63]);
						writer.WriteByte(base64Chars[chunk[0] << 4 & 48]);
						writer.WriteByte('=');
						writer.WriteByte('=');
						break;
					
					case 2:
						writer.WriteByte(base64Chars[chunk[0] >> 2 & 63]);
						writer.WriteByte(base64Chars[(chunk[0] << 4 & 48) + (chunk[1] >> 4 & 15)]);
						writer.WriteByte(base64Chars[chunk[1] << 2 & 60]);
						writer.WriteByte('=');
						break;
					
					case 3:
						writer.WriteByte(base64Chars[chunk[0] >> 2 & 63]);
						writer.WriteByte(base64Chars[(chunk[0] << 4 & 48) + (chunk[1] >> 4 & 15)]);
						writer.WriteByte(base64Chars[(chunk[1] << 2 & 60) + (chunk[2] >> 6 & 3)]);
						writer.WriteByte(base64Chars[chunk[2] & 63]);
						break;
				}
				// The column grows by 4 after each group, and CRLF is written when it equals
				// readCount.
				column += 4;
				if (column == readCount)
				{
					if (eofReached)
					{
						writer.WriteAll(ConnectionBase.crBytes);
						writer.WriteAll(ConnectionBase.lfBytes);
					}
					column = 0;
				}
			}
		}
		
		/// <summary>
		/// Collects four table values, skipping bytes of 128 or more and bytes with a negative
		/// entry such as CR and LF, then writes up to three bytes. A 99 in the last place means 2
		/// bytes, and in the last two places 1 byte. Example: "TQ==" gives 19, 16, 99, 99 and so
		/// the single byte (19 &lt;&lt; 2 | 16 &gt;&gt; 4) = 77, 'M'. If input ends inside a group,
		/// that group is dropped.
		/// </summary>
		internal void DecodeBase64()
		{
			sbyte[] quad = new sbyte[4];
			byte[] buffer = new byte[65536];
			int position = 0;
			int count = 0;
			while (true)
			{
				int filled = 0;
				while (filled < 4)
				{
					if (position >= count)
					{
						position = 0;
						count = reader2.ReadBuffer(buffer);
					}
					this.ReportProgress();
					if (count <= 0)
					{
						return;
					}
					int value = buffer[position++];
					if (value < base64ValuesLength && base64Values[value] >= 0)
					{
						quad[filled++] = base64Values[value];
					}
				}
				int bytes = quad[3] == 99 ? quad[2] == 99 ? 1 : 2 : 3;
				switch (bytes)
				{
					case 1:
						writer.WriteByte((quad[0] << 2 | quad[1] >> 4) & 255);
						break;
					
					case 2:
						writer.WriteByte((quad[0] << 2 | quad[1] >> 4) & 255);
						writer.WriteByte((quad[1] << 4 | quad[2] >> 2) & 255);
						break;
					
					case 3:
						writer.WriteByte((quad[0] << 2 | quad[1] >> 4) & 255);
						writer.WriteByte((quad[1] << 4 | quad[2] >> 2) & 255);
						writer.WriteByte((quad[2] << 6 | quad[3]) & 255);
						break;
				}
			}
		}
		
		/// <summary>
		/// Characters below space or of 128 and above count as unescaped; all others use the table.
		/// </summary>
		internal bool IsUnescapedChar(char c)
		{
			return c < ' ' || c >= 128 || unescapedChars[c - 32];
		}
		
		/// <summary>
		/// Only characters 32–127 can be changed; other characters are ignored.
		/// </summary>
		internal void SetUnescapedChar(char c, bool unescaped)
		{
			if (c >= ' ' && c < 128)
			{
				unescapedChars[c - 32] = unescaped;
			}
		}
		
		/// <summary>
		/// Replaces the table outright; EncodeUrl indexes it for every byte from 32 to 127, so it
		/// needs 96 entries.
		/// </summary>
		internal void SetUnescapedChars(bool[] chars)
		{
			unescapedChars = chars;
		}
		
		/// <summary>
		/// Bytes 32–127 marked in unescapedChars are copied; every other byte becomes '%' plus two
		/// hex digits in the case upperHex selects, e.g. 0xE9 as "%e9" or "%E9".
		/// </summary>
		internal void EncodeUrl()
		{
			char[] digits = upperHex ? upperHexDigits : lowerHexDigits;
			byte[] buffer = new byte[4096];
			int read;
			byte[] escape = new byte[3];
			escape[0] = 37;
			while ((read = reader2.Read(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < read; i++)
				{
					byte value = buffer[i];
					if (value >= 32 && value < 128 && unescapedChars[value - 32])
					{
						writer.WriteByte((int) value);
					}
					else
					{
						escape[1] = (byte) digits[value >> 4 & 15];
						escape[2] = (byte) digits[value & 15];
						writer.Write(escape, 0, 3);
					}
				}
				this.ReportProgress();
			}
		}
		
		/// <summary>
		/// Reads the whole input as text and writes each character code as a byte, turning '+' into
		/// a space and "%XX" into the hex byte; "a%2Bb+c" gives "a+b c". When the two characters
		/// after '%' do not parse as hex, the '%' itself is written and scanning resumes right
		/// after it.
		/// </summary>
		internal void DecodeUrl()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int read;
			while ((read = reader2.ReadBuffer(buffer)) != -1)
			{
				this.ReportProgress();
				data.AppendRange(buffer, 0, read);
			}
			string text = PemConverter.DecodeAll(data.ToArray());
			for (int i = 0; i < text.Length; i++)
			{
				char c = ByteSink.D<string>(text, i, 222, 'Õ');
				int value = c;
				if (c == '%')
				{
					try
					{
						value = ParseUtilities.ParseInt<string>(MessageCodec.Slice<string>(text, i + 1, 2, 113, 45), NumberStyles.HexNumber, 408, 391);
						i += 2;
					}
					catch (Exception)
					{
					}
				}
				else if (c == '+')
				{
					value = 32;
				}
				writer.WriteByte(value);
			}
		}
		
		/// <summary>
		/// Buffers the whole input, decodes it with the default encoding and writes the text as
		/// ISO-2022-JP.
		/// </summary>
		internal void EncodeText()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int read;
			while ((read = reader2.ReadBuffer(buffer)) != -1)
			{
				this.ReportProgress();
				data.AppendRange(buffer, 0, read);
			}
			writer.WriteAll(PemConverter.EncodeWithName(PemConverter.DecodeDefault(data.ToArray()), "ISO-2022-JP"));
		}
		
		/// <summary>
		/// Buffers the whole input, reads it as ISO-2022-JP and writes the text in the default
		/// encoding.
		/// </summary>
		internal void DecodeText()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int read;
			while ((read = reader2.ReadBuffer(buffer)) != -1)
			{
				this.ReportProgress();
				data.AppendRange(buffer, 0, read);
			}
			writer.WriteAll(PemConverter.EncodeDefault(PemConverter.DecodeWithEncoding(data.ToArray(), "ISO-2022-JP")));
		}
		
		/// <summary>
		/// Writes "begin &lt;mode&gt; &lt;name&gt;", then one line per block of up to 45 input
		/// bytes: a length character (count + 32), four characters for each 3 bytes and CRLF, with
		/// zero sextets written as '`'. A 45-byte block gives 'M', 60 characters and CRLF. The
		/// output closes with a "`" line and "end".
		/// </summary>
		internal void EncodeUu()
		{
			int read, value;
			string[] header = new string[] { "begin ", filePermissions, " ", lastWrittenText, ConnectionBase.NewlineText };
			writer.WriteAll(PemConverter.EncodeDefault(CertificateStore2.JoinStrings(header, 'ɗ', 547)));
			while ((read = reader2.Read(inputBuffer2, 0, 45)) != -1)
			{
				this.ReportProgress();
				// Two zero bytes after the block give the last group defined input when the block
				// ends in 1 or 2 bytes.
				inputBuffer2[read + 1] = 0;
				inputBuffer2[read] = 0;
				outputBuffer2[0] = (byte) (read + 32);
				readPosition = 0;
				writePosition = 1;
				while (readPosition < read)
				{
					value = inputBuffer2[readPosition] >> 2;
					outputBuffer2[writePosition++] = (byte) (value == 0 ? 96 : value + 32);
					value = (inputBuffer2[readPosition] & 3) << 4 | (inputBuffer2[readPosition + 1] & 255) >> 4;
					outputBuffer2[writePosition++] = (byte) (value == 0 ? 96 : value + 32);
					value = (inputBuffer2[readPosition + 1] & 15) << 2 | (inputBuffer2[readPosition + 2] & 255) >> 6;
					outputBuffer2[writePosition++] = (byte) (value == 0 ? 96 : value + 32);
					value = inputBuffer2[readPosition + 2] & 63;
					outputBuffer2[writePosition++] = (byte) (value == 0 ? 96 : value + 32);
					readPosition += 3;
				}
				outputBuffer2[writePosition++] = 13;
				outputBuffer2[writePosition++] = 10;
				writer.Write(outputBuffer2, 0, writePosition);
			}
			writer.WriteAll(PemConverter.EncodeDefault("`\r\nend\r\n"));
		}
		
		/// <summary>
		/// Decodes lines from the window ReadHeaderLine left in inputBuffer2 until a line starts
		/// with '`'. A line's first character minus 32 is its byte count; every 4 characters give 3
		/// bytes, with '`' as 0, and only that many bytes are written, so padding from the last
		/// group is dropped.
		/// </summary>
		internal void DecodeUu()
		{
			int length, c1, c2, c3, c4;
			// 32767 marks that no line length has been seen yet.
			int firstLength = 32767;
			bool lastLine = false;
			int read;
			try
			{
				while (inputBuffer2[0] != 96)
				{
					length = inputBuffer2[0] - 32;
					// A line shorter than the first one sets lastLine. That flag matters only when
					// a refill returns nothing: the loop then stops at once, and without it stops
					// at the next empty refill.
					if (length < firstLength)
					{
						if (firstLength == 32767)
						{
							firstLength = length;
						}
						else
						{
							lastLine = true;
						}
					}
					readPosition = 1;
					writePosition = 0;
					while (writePosition < length)
					{
						c1 = inputBuffer2[readPosition++];
						c1 = c1 == 96 ? 0 : c1 - 32;
						c2 = inputBuffer2[readPosition++];
						c2 = c2 == 96 ? 0 : c2 - 32;
						outputBuffer2[writePosition++] = (byte) ((c1 << 2) + (c2 >> 4));
						c3 = inputBuffer2[readPosition++];
						c3 = c3 == 96 ? 0 : c3 - 32;
						outputBuffer2[writePosition++] = (byte) ((c2 << 4) + (c3 >> 2));
						c4 = inputBuffer2[readPosition++];
						c4 = c4 == 96 ? 0 : c4 - 32;
						outputBuffer2[writePosition++] = (byte) ((c3 << 6) + c4);
					}
					writer.Write(outputBuffer2, 0, length);
					// Skips a line end of LF or CRLF.
					if (inputBuffer2[readPosition] == 10)
					{
						readPosition++;
					}
					else if (inputBuffer2[readPosition] == 13 && inputBuffer2[readPosition + 1] == 10)
					{
						readPosition += 2;
					}
					// Moves the unread rest to the window start and refills the bytes just
					// consumed; after a full 63-byte 'M' line the whole window is refilled.
					if (readPosition < 63)
					{
						ByteHelper.CopyArray(inputBuffer2, readPosition, inputBuffer2, 0, 63 - readPosition);
					}
					read = reader2.Read(inputBuffer2, 63 - readPosition, readPosition);
					this.ReportProgress();
					if (read <= 0)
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
				// Any failure in the loop, including index errors on a malformed line, is reported
				// as a protocol error.
				throw new CodecException(1, "Protocol error.");
			}
		}
		
		/// <summary>
		/// Printable ASCII except '=' (61), plus tab, may be written unescaped.
		/// </summary>
		private static bool IsQpLiteral(int value)
		{
			return value >= 32 && value <= 60 || value >= 62 && value <= 126 || value == 9;
		}
		
		/// <summary>
		/// Ends the current output line and switches line buffers. Over 76 characters it makes a
		/// soft break: it cuts at 75, or before an '=' escape that starts at 73 or later so the
		/// escape stays whole, carries the rest into the other buffer and writes "=" and CRLF.
		/// Example: 78 characters with no '=' from 73 on write 75 plus '=' and carry 3. Otherwise
		/// it is a hard break, where a trailing space or tab becomes =20 or =09 before CRLF.
		/// </summary>
		private void FlushQpLine()
		{
			int end = 75;
			bufferIndex = 1 - bufferIndex;
			byte[] next = lineBuffers[bufferIndex];
			if (writePosition > 76)
			{
				for (int i = 73; i < writePosition - 2; i++)
				{
					if (outputBuffer2[i] == 61)
					{
						end = i;
						break;
					}
				}
				// writePosition now counts the carried characters, which begin the next line.
				writePosition -= end;
				ByteHelper.CopyArray(outputBuffer2, end, next, 0, writePosition);
				outputBuffer2[end++] = 61;
			}
			else if (writePosition > 0)
			{
				end = writePosition;
				writePosition = 0;
				byte last = outputBuffer2[end - 1];
				if (last == 32 || last == 9)
				{
					outputBuffer2[end - 1] = 61;
					outputBuffer2[end++] = (byte) upperHexDigits[last >> 4 & 15];
					outputBuffer2[end++] = (byte) upperHexDigits[last & 15];
				}
			}
			else
			{
				end = 0;
			}
			outputBuffer2[end++] = 13;
			outputBuffer2[end++] = 10;
			writer.Write(outputBuffer2, 0, end);
			outputBuffer2 = next;
		}
		
		/// <summary>
		/// Reads one byte at a time: CRLF ends a line through FlushQpLine, a literal byte is
		/// copied, and any other byte, including a lone CR or LF, becomes '=' and two upper-case
		/// hex digits; lines are flushed once they pass 76 characters. Example: "a\r\nb\n" gives
		/// "a", CRLF and "b=0A".
		/// </summary>
		internal void EncodeQuotedPrintable()
		{
			int current = reader2.ReadByte();
			// next holds the byte read after a CR; 10 means nothing is held, so a fresh byte is
			// read.
			int next = 10;
			writePosition = 0;
			while (current != -1)
			{
				if (current == 13 && (next = reader2.ReadByte()) == 10)
				{
					this.ReportProgress();
					this.FlushQpLine();
					current = reader2.ReadByte();
					this.ReportProgress();
					continue;
				}
				if (IsQpLiteral(current))
				{
					outputBuffer2[writePosition++] = (byte) current;
				}
				else
				{
					outputBuffer2[writePosition++] = 61;
					outputBuffer2[writePosition++] = (byte) upperHexDigits[current >> 4 & 15];
					outputBuffer2[writePosition++] = (byte) upperHexDigits[current & 15];
				}
				if (writePosition > 76)
				{
					this.FlushQpLine();
				}
				// A CR without LF was escaped above, and the byte read after it is handled next,
				// so in CR CR LF the second CR still pairs with the LF.
				if (next == 10)
				{
					current = reader2.ReadByte();
				}
				else
				{
					current = next;
				}
				this.ReportProgress();
				next = 10;
			}
			// The last line is written without a trailing CRLF.
			if (writePosition > 0)
			{
				writer.Write(outputBuffer2, 0, writePosition);
			}
		}
		
		internal void DecodeQuotedPrintable()
		{
			this.DecodeQuotedPrintable(false);
		}
		
		/// <summary>
		/// Copies bytes other than '=' and turns "=XX" into the byte with hex value XX, so "=3D"
		/// gives '='; "=" followed by CRLF is a soft break and writes nothing. A second '=' right
		/// after the first must be followed by CRLF, and then the next two bytes are the hex pair.
		/// A final lone '=' ends decoding quietly, while other incomplete sequences are protocol
		/// errors; a non-hex pair is written as "=" plus the pair in lenient mode and fails in
		/// strict mode.
		/// </summary>
		internal void DecodeQuotedPrintable(bool lenient)
		{
			int current;
			byte[] pair = new byte[2];
			while ((current = reader2.ReadByte()) != -1)
			{
				this.ReportProgress();
				if (current != 61)
				{
					writer.WriteByte(current);
					continue;
				}
				int value;
				if ((value = reader2.ReadByte()) == -1)
				{
					return;
				}
				this.ReportProgress();
				if (value == 61)
				{
					int read = reader2.ReadBuffer(pair);
					this.ReportProgress();
					if (read != 2)
					{
						throw new CodecException(1, "Protocol error.");
					}
					if (pair[0] == 13 && pair[1] == 10)
					{
						if ((value = reader2.ReadByte()) == -1)
						{
							throw new CodecException(1, "Protocol error.");
						}
						this.ReportProgress();
					}
					else
					{
						throw new CodecException(1, "Protocol error.");
					}
				}
				pair[0] = (byte) value;
				if ((value = reader2.ReadByte()) == -1)
				{
					throw new CodecException(1, "Protocol error.");
				}
				pair[1] = (byte) value;
				this.ReportProgress();
				if (pair[0] == 13 && pair[1] == 10)
				{
					continue;
				}
				try
				{
					int decoded = ParseUtilities.ParseInt<string>(PemConverter.DecodeAll(pair), NumberStyles.HexNumber, 515, 540);
					writer.WriteByte(decoded);
				}
				catch (FormatException)
				{
					if (lenient)
					{
						writer.WriteAll(PemConverter.EncodePlatformDefault("="));
						writer.WriteAll(pair);
					}
					else
					{
						throw new CodecException(1, "Protocol error.");
					}
				}
			}
		}
		
		/// <summary>
		/// Writes the result of ArrayCastHelper.F over the algorithm object and
		/// reader2.wrappedStream; any failure, such as an unknown name, becomes a CodecException.
		/// </summary>
		internal void ComputeHash(string algorithm)
		{
			try
			{
				HashAlgorithm hash = ServiceSettings.CreateHashAlgorithm<string>(algorithm, 900, 'ϼ') as HashAlgorithm;
				writer.WriteAll(ArrayCastHelper.F<Stream, HashAlgorithm>(hash, reader2.wrappedStream, 'ȓ', 516));
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}
		
		public void SetUpperHex(bool upper)
		{
			upperHex = upper;
		}
		
		/// <summary>
		/// Reads 4096-byte chunks into a hex buffer twice that size, so WriteHex never shortens a
		/// chunk.
		/// </summary>
		private void EncodeHex()
		{
			try
			{
				byte[] buffer = new byte[4096];
				byte[] hex = new byte[buffer.Length * 2];
				int read;
				while ((read = reader2.Read(buffer, 0, buffer.Length)) > 0)
				{
					this.ReportProgress();
					read = WriteHex(buffer, 0, hex, 0, read, upperHex);
					writer.Write(hex, 0, read);
				}
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}
		
		public static byte[] EncodeHexBytes(byte[] data, bool upper)
		{
			return EncodeHexRange(data, 0, data.Length, upper);
		}
		
		/// <summary>
		/// A range running past the end of data is shortened to what remains.
		/// </summary>
		public static byte[] EncodeHexRange(byte[] data, int offset, int length, bool upper)
		{
			if (offset + length > data.Length)
			{
				length = data.Length - offset;
			}
			byte[] result = new byte[length * 2];
			WriteHex(data, offset, result, 0, length, upper);
			return result;
		}
		
		/// <summary>
		/// Writes two digits per byte, high nibble first, so 0xAB gives "ab" or "AB". length is cut
		/// to what the source holds and what fits in the target, and the number of characters
		/// written is returned.
		/// </summary>
		public static int WriteHex(byte[] source, int sourceOffset, byte[] target, int targetOffset, int length, bool upper)
		{
			if (sourceOffset + length > source.Length)
			{
				length = source.Length - sourceOffset;
			}
			if (targetOffset + length * 2 > target.Length)
			{
				length = (target.Length - targetOffset) / 2;
			}
			char[] digits = upper ? upperHexDigits : lowerHexDigits;
			int end = sourceOffset + length;
			for (; sourceOffset < end; sourceOffset++)
			{
				byte value = source[sourceOffset];
				target[targetOffset++] = (byte) digits[value >> 4 & 15];
				target[targetOffset++] = (byte) digits[value & 15];
			}
			return length * 2;
		}
		
		/// <summary>
		/// Passes this codec so progress is reported.
		/// </summary>
		private void DecodeHexInput()
		{
			DecodeHexStream(reader2, writer, this);
		}
		
		public static byte[] DecodeHex(byte[] data)
		{
			return DecodeHexRange(data, 0, data.Length);
		}
		
		/// <summary>
		/// Runs the stream routine over in-memory streams; SetHmacKey uses it for "0x" keys.
		/// </summary>
		public static byte[] DecodeHexRange(byte[] data, int offset, int length)
		{
			ByteSink output = new MemoryOutput();
			ByteSink input = new MemoryInput(data, offset, length);
			byte[] result;
			try
			{
				DecodeHexStream(input, output, null);
				result = ((MemoryOutput) output).iv();
			}
			finally
			{
				try
				{
					((MemoryOutput) output).Close();
				}
				catch (IOException)
				{
				}
			}
			return result;
		}
		
		/// <summary>
		/// Digits are paired within each buffer, so every read must return an even count; an odd
		/// count and any other failure are rethrown wrapped in a new CodecException. With a null
		/// codec no progress is reported.
		/// </summary>
		public static void DecodeHexStream(ByteSink input, ByteSink output, TextCodec codec)
		{
			try
			{
				byte[] buffer = new byte[4096];
				byte[] decoded = new byte[buffer.Length / 2];
				int read;
				while ((read = input.ReadBuffer(buffer)) > 0)
				{
					if (read % 2 != 0)
					{
						throw new CodecException(1, "Invalid HEX-encoded data.");
					}
					if (codec != null)
					{
						codec.ReportProgress();
					}
					int count = HexToBytes(buffer, 0, decoded, 0, read);
					output.Write(decoded, 0, count);
				}
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}
		
		/// <summary>
		/// Maps each digit by range: above 96 it loses 87 ('a' becomes 10), above 64 it loses 55
		/// ('A' becomes 10), otherwise 48 ('0' becomes 0). Example: "3f" gives 0x30 | 0x0F = 0x3F.
		/// length counts hex characters, and the result counts bytes.
		/// </summary>
		private static int HexToBytes(byte[] source, int sourceOffset, byte[] target, int targetOffset, int length)
		{
			int count = 0;
			int value;
			for (int i = 0; i < length; i += 2)
			{
				value = source[sourceOffset + i];
				target[targetOffset + count] = (byte) (value - (value > 96 ? 87 : value > 64 ? 55 : 48) << 4 & 240);
				value = source[sourceOffset + i + 1];
				target[targetOffset + count] |= (byte) (value - (value > 96 ? 87 : value > 64 ? 55 : 48) & 15);
				count++;
			}
			return count;
		}
		
		/// <summary>
		/// Decodes the two hex characters at offset into one byte.
		/// </summary>
		public static byte HexByteAt(byte[] data, int offset)
		{
			byte[] result = new byte[1];
			HexToBytes(data, offset, result, 0, 2);
			return result[0];
		}
		
		/// <summary>
		/// Reads the whole input as text and replaces "&amp;name;" entities: names starting with
		/// '#' are numeric, decimal or hex after "x", and lt, gt, apos, quot and amp are matched
		/// ignoring case.
		/// </summary>
		private void DecodeHtml()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int read;
			while ((read = reader2.ReadBuffer(buffer)) != -1)
			{
				this.ReportProgress();
				data.AppendRange(buffer, 0, read);
			}
			string text = PemConverter.DecodeAll(data.ToArray());
			TextBuilder result = new TextBuilder();
			TextBuilder entity = new TextBuilder();
			bool inEntity = false;
			for (int i = 0; i < ConfigurationRecord.GetHeaderIndex<string>(text, 1021, 1015); i++)
			{
				char c = ByteSink.D<string>(text, i, 877, 'ͦ');
				if (inEntity)
				{
					if (c == ';')
					{
						string name = DeflaterEngine.E<object>(entity, 'ž', 286);
						if (AsyncResultBase.MatchPrefix<string, string>(name, "#", '̕', 784))
						{
							string number = TextConverter.TailOf(name, 1);
							// The number is cast to char, so "&#65;" and "&#x41;" both give 'A'.
							result.Append((char) (number.StartsWith("x", StringComparison.OrdinalIgnoreCase) ? TextConverter.ParseHexLong(number.Substring(1)) : IntParser.y<string>(number, 'ü', 192)));
						}
						else if (TextConverter.EqualsIgnoreCase(name, "lt"))
						{
							result.Append('<');
						}
						else if (TextConverter.EqualsIgnoreCase(name, "gt"))
						{
							result.Append('>');
						}
						else if (TextConverter.EqualsIgnoreCase(name, "apos"))
						{
							result.Append('\'');
						}
						else if (TextConverter.EqualsIgnoreCase(name, "quot"))
						{
							result.Append('"');
						}
						else if (TextConverter.EqualsIgnoreCase(name, "amp"))
						{
							result.Append('&');
						}
						inEntity = false;
						entity.SetLength(0);
					}
					else if (char.IsLetterOrDigit(c) || c == '#')
					{
						// Letters, digits and '#' extend the entity name.
						entity.Append(c);
					}
					else
					{
						// Any other character ends the candidate as plain text; a new '&' keeps
						// entity mode on and begins the next candidate.
						result.Append('&');
						result.Append(entity.ToString());
						entity.SetLength(0);
						if (c != '&')
						{
							inEntity = false;
							result.Append(c);
						}
					}
				}
				else if (c == '&')
				{
					inEntity = true;
				}
				else
				{
					result.Append(c);
				}
			}
			// An '&' that does not start an entity is kept as text. Unknown named entities are
			// dropped.
			if (inEntity)
			{
				// Input that ends inside an entity keeps it as text.
				result.Append('&');
				result.Append(entity.ToString());
			}
			writer.WriteAll(PemConverter.EncodeDefault(result.ToString()));
		}
		
		/// <summary>
		/// Escapes the five markup characters as named entities and keeps tab, CR, LF and other
		/// ASCII as they are, so "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c". A null decode
		/// result writes nothing.
		/// </summary>
		private void EncodeHtml()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int read;
			while ((read = reader2.ReadBuffer(buffer)) != -1)
			{
				this.ReportProgress();
				data.AppendRange(buffer, 0, read);
			}
			string text = PemConverter.DecodeDefault(data.ToArray());
			if (text == null)
			{
				return;
			}
			TextBuilder result = new TextBuilder(ConfigurationRecord.GetHeaderIndex<string>(text, 555, 545));
			for (int i = 0; i < ConfigurationRecord.GetHeaderIndex<string>(text, 748, 742); i++)
			{
				char c = ByteSink.D<string>(text, i, 372, 'ſ');
				// Characters above 127 become decimal numeric references, e.g. 'é' becomes
				// "&#233;".
				if (c > 127)
				{
					result.Append(RsaPrivateKey.ConcatValues<object, object, object>("&#", (int) c, ";", 'ʆ', '˷'));
				}
				else if (c == '\t' || c == '\n' || c == '\r')
				{
					result.Append(c);
				}
				else
				{
					switch (c)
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
							result.Append(c);
							break;
					}
				}
			}
			writer.WriteAll(PemConverter.EncodeDefault(result.ToString()));
		}
		
		/// <summary>
		/// Converts from the encoding ExtendedCertificateOrCertificate.GetEncoding returns to
		/// PemConverter's default encoding in 2048-byte chunks. Each pass converts only up to
		/// CompleteUtf8Length's result, and the bytes after that point are moved to the buffer
		/// start and converted together with the next chunk.
		/// </summary>
		private void DecodeUtf8()
		{
			byte[] buffer = new byte[2048];
			int read;
			int kept = 0;
			while ((read = reader2.Read(buffer, kept, buffer.Length - kept)) > 0)
			{
				this.ReportProgress();
				read += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, read);
				byte[] converted = (byte[]) SecurityHelper.ConvertBytes<Encoding, Encoding>(ExtendedCertificateOrCertificate.GetEncoding(757, 643), PemConverter.GetDefaultEncoding(), buffer, 0, end, 'Ã', 147);
				writer.Write(converted, 0, converted.Length);
				kept = read - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}
			// Bytes still kept at the end of input are converted on their own.
			if (kept > 0)
			{
				byte[] converted = (byte[]) SecurityHelper.ConvertBytes<Encoding, Encoding>(ExtendedCertificateOrCertificate.GetEncoding(757, 643), PemConverter.GetDefaultEncoding(), buffer, 0, kept, 'Ã', 147);
				writer.Write(converted, 0, converted.Length);
			}
		}
		
		/// <summary>
		/// The same chunking in the other direction, from the default encoding to the one
		/// GetEncoding returns, with the split point still taken from CompleteUtf8Length.
		/// </summary>
		private void EncodeUtf8()
		{
			byte[] buffer = new byte[2048];
			int read;
			int kept = 0;
			while ((read = reader2.Read(buffer, kept, buffer.Length - kept)) > 0)
			{
				this.ReportProgress();
				read += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, read);
				byte[] converted = (byte[]) SecurityHelper.ConvertBytes<Encoding, Encoding>(PemConverter.GetDefaultEncoding(), ExtendedCertificateOrCertificate.GetEncoding(102, 16), buffer, 0, end, 'ˆ', 662);
				writer.Write(converted, 0, converted.Length);
				kept = read - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}
			if (kept > 0)
			{
				byte[] converted = (byte[]) SecurityHelper.ConvertBytes<Encoding, Encoding>(PemConverter.GetDefaultEncoding(), ExtendedCertificateOrCertificate.GetEncoding(102, 16), buffer, 0, kept, 'ˆ', 662);
				writer.Write(converted, 0, converted.Length);
			}
		}
		
		/// <summary>
		/// hmacAlgorithm is split on '-': "SHA1" or "MD5", in any case, selects the keyed hash
		/// built on outputBuffer, and an optional second part is a bit count. Example: "SHA1-96"
		/// passes the full hash length and 96 / 8 = 12 to ClampToLimit and writes the number of
		/// leading bytes it returns. Every failure, including an unknown name or an I/O error, is
		/// reported as ErrorUnsupportedFormat with the caught message.
		/// </summary>
		private void ComputeHmac()
		{
			try
			{
				HashAlgorithm hmac = null;
				string[] parts = PemConverter.SplitStringKeepEmpty(hmacAlgorithm, "-", true);
				if (PemConverter.EqualsIgnoreCase("SHA1", parts[0]))
				{
					hmac = new HmacSha1(outputBuffer);
				}
				else if (PemConverter.EqualsIgnoreCase("MD5", parts[0]))
				{
					hmac = new HmacMd5(outputBuffer);
				}
				else
				{
					throw new CodecException(ErrorUnsupportedFormat, RsaRawKey.ConcatStrings<string, string, string>("HMAC algorithm \"", parts[0], "\" is not supported.", 'ʂ', 665));
				}
				byte[] hash = (byte[]) ArrayCastHelper.F<Stream, HashAlgorithm>(hmac as KeyedHashAlgorithm, (Stream) reader2, 'Μ', 907);
				int length = hash.Length;
				if (parts.Length > 1)
				{
					length = DecryptStream.ClampToLimit(length, IntParser.y<string>(parts[1], '\u0096', 170) / 8, 'Ȩ', 573);
				}
				writer.Write(hash, 0, length);
			}
			catch (Exception ex)
			{
				throw new CodecException(ErrorUnsupportedFormat, CodecException.GetMessage(ex));
			}
		}
		
		/// <summary>
		/// Adds " part=N" only for a part above 0, always " line=" and " size=" with the total
		/// size, and " name=" only when a name is set.
		/// </summary>
		private string BuildYBeginLine(int part, int lineLength, long size, string name)
		{
			TextBuilder line = new TextBuilder("=ybegin");
			if (part > 0)
			{
				line.Append(EntryContext.j<object, object>(" part=", (object) part, 39, 10));
			}
			line.Append(EntryContext.j<object, object>(" line=", (object) lineLength, 444, 401));
			line.Append(EntryContext.j<object, object>(" size=", (object) size, 102, 75));
			if (ConfigurationRecord.GetHeaderIndex<string>(name, 758, 764) > 0)
			{
				line.Append(" name=" + name);
			}
			return line.ToString();
		}
		
		/// <summary>
		/// Adds " crc32=" only when a total checksum is kept.
		/// </summary>
		private string BuildYEndLine(long size, ChecksumState crc)
		{
			string line = (string) EntryContext.j<object, object>("=yend size=", (object) size, 296, 261);
			if (crc != null)
			{
				line = RsaRawKey.ConcatStrings<string, string, string>(line, " crc32=", PemConverter.LongToFormattedString(crc.GetLength(), 4, upperHex), 'Č', 279);
			}
			return line;
		}
		
		/// <summary>
		/// Part bounds are 1-based and inclusive: begin 0 and length 100 give "begin=1 end=100".
		/// </summary>
		private string BuildYPartLine(long begin, long length)
		{
			object[] parts = new object[] { "=ypart begin=", begin + 1L, " end=", begin + length };
			return (string) NativeHelpers.ConcatStrings(parts, 'y', 33);
		}
		
		/// <summary>
		/// Carries the part's size, number and pcrc32; crc32 over the whole input is added only
		/// when totalCrc is passed, which EncodeYEnc does for the last part.
		/// </summary>
		private string BuildYPartEndLine(long part, long size, ChecksumState partCrc, ChecksumState totalCrc)
		{
			object[] parts = new object[] { "=yend size=", size, " part=", part, " pcrc32=", PemConverter.LongToFormattedString(partCrc.GetLength(), 4, upperHex) };
			string line = (string) NativeHelpers.ConcatStrings(parts, 'Ρ', 1017);
			if (totalCrc != null)
			{
				line = RsaRawKey.ConcatStrings<string, string, string>(line, " crc32=", PemConverter.LongToFormattedString(totalCrc.GetLength(), 4, upperHex), 'ſ', 356);
			}
			return line;
		}
		
		/// <summary>
		/// Reads exactly count bytes, feeds each to whichever checksums are present and writes
		/// value + 42 mod 256. The results 0, LF, CR and '=' are escaped as '=' plus value + 64:
		/// byte 214 gives 0 and so "=@", and byte 19 gives 61 and so "=}". A line is closed with
		/// CRLF once it holds state.count characters or more.
		/// </summary>
		private void WriteYEncData(long count, ChecksumState partCrc, ChecksumState totalCrc)
		{
			// One extra slot because an escape can push a line to state.count + 1 characters.
			byte[] line = new byte[state.count + 1];
			int position = 0;
			for (; count > 0L; count--)
			{
				int value = reader2.ReadByte();
				this.ReportProgress();
				if (value == -1)
				{
					// Input that ends early fails here, and EncodeYEnc wraps the exception in a
					// CodecException.
					throw new Exception();
				}
				if (partCrc != null)
				{
					partCrc.WriteByte(value);
				}
				if (totalCrc != null)
				{
					totalCrc.WriteByte(value);
				}
				byte encoded = (byte) (value + 42);
				if (encoded == 0 || encoded == 10 || encoded == 13 || encoded == 61)
				{
					line[position++] = 61;
					line[position++] = (byte) (encoded + 64);
				}
				else
				{
					line[position++] = encoded;
				}
				if (position >= state.count)
				{
					writer.Write(line, 0, position);
					writer.WriteAll(ConnectionBase.crlfBytes);
					position = 0;
				}
			}
			if (position > 0)
			{
				writer.Write(line, 0, position);
				writer.WriteAll(ConnectionBase.crlfBytes);
			}
		}
		
		/// <summary>
		/// Takes Available() as the total size. If that exceeds a split size above 0, it writes
		/// parts of that size, each with begin, part and end lines and its own pcrc32; otherwise it
		/// writes one begin line, the data and an end line. Example: 250 bytes with split 100 give
		/// parts 1 to 3 covering 1–100, 101–200 and 201–250.
		/// </summary>
		internal void EncodeYEnc()
		{
			try
			{
				long size = reader2.Available();
				// With CRC mode 0 no crc32 value is computed or written.
				ChecksumState totalCrc = dataLength == 0 ? null : new ChecksumState();
				if (size > startedAt && startedAt > 0L)
				{
					long begin = 0L;
					int part = 1;
					while (begin < size)
					{
						ChecksumState partCrc = new ChecksumState();
						writer.WriteAll(TextEncoder.r(MessageFormat.x<string, string>(BuildYBeginLine(part, state.count, size, lastWrittenText), ConnectionBase.NewlineText, 'ʳ', 'ʧ')));
						// The last part takes whatever remains.
						long length = begin + startedAt > size ? size - begin : startedAt;
						writer.WriteAll(TextEncoder.r(MessageFormat.x<string, string>(this.BuildYPartLine(begin, length), ConnectionBase.NewlineText, 'ϵ', 'ϡ')));
						WriteYEncData(length, partCrc, totalCrc);
						string trailer = MessageFormat.x<string, string>(BuildYPartEndLine(part, length, partCrc, begin + length == size ? totalCrc : null), ConnectionBase.NewlineText, '\u038D', 'Ι');
						writer.WriteAll(TextEncoder.r(trailer));
						begin += length;
						part++;
					}
				}
				else
				{
					writer.WriteAll(TextEncoder.r(MessageFormat.x<string, string>(BuildYBeginLine(0, state.count, size, lastWrittenText), ConnectionBase.NewlineText, 'Ɩ', 'Ƃ')));
					WriteYEncData(size, null, totalCrc);
					writer.WriteAll(TextEncoder.r(BuildYEndLine(size, totalCrc)));
				}
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}
		
		/// <summary>
		/// Fails with a protocol error that names the missing prefix.
		/// </summary>
		private void ExpectPrefix(string line, string prefix)
		{
			if (!AsyncResultBase.MatchPrefix<string, string>(line, prefix, 'ɔ', 593))
			{
				throw new CodecException(1, RsaRawKey.ConcatStrings<string, string, string>("Protocol error. ", prefix, " not found.", 'ϛ', 960));
			}
		}
		
		/// <summary>
		/// Parses the hex text after key in a trailer line, e.g. " crc32=1a2b3c4d". The end is
		/// found by trying a ' ' lookup, then a '\t' lookup (-1 meaning not found), then the line's
		/// GetHeaderIndex value. A missing key and an unparsable value are protocol errors naming
		/// the key.
		/// </summary>
		private int ReadTrailerValue(string line, string key)
		{
			int index = TextUtilities.IndexOfText<string, string>(line, key, 221, 182);
			if (index == -1)
			{
				throw new CodecException(1, "Protocol error. Trailer line does not contain a " + key + " value.");
			}
			try
			{
				int end = BracketFinder.v<string>(line, ' ', index + ConfigurationRecord.GetHeaderIndex<string>(key, 79, 69), 608, 'ȃ');
				if (end == -1)
				{
					end = BracketFinder.v<string>(line, '\t', index + ConfigurationRecord.GetHeaderIndex<string>(key, 927, 917), 325, 'Ħ');
				}
				if (end == -1)
				{
					end = ConfigurationRecord.GetHeaderIndex<string>(line, 462, 452);
				}
				return (int) PemConverter.ParseHexLongSimple(TextConverter.Substring(line, index + ConfigurationRecord.GetHeaderIndex<string>(key, 652, 646), end));
			}
			catch (Exception)
			{
				throw new CodecException(1, "Protocol error. Trailer line contains a non valid " + key + " value.");
			}
		}
		
		/// <summary>
		/// Compares the trailer value with the checksum's GetLength value, both as int, and fails
		/// the decode on a mismatch.
		/// </summary>
		private void VerifyCrc(string line, string key, ChecksumState crc)
		{
			if (ReadTrailerValue(line, key) != (int) crc.GetLength())
			{
				throw new CodecException(1, "Protocol error. Failed CRC32 verification.");
			}
		}
		
		/// <summary>
		/// Reverses WriteYEncData: an '=' takes the next byte minus 64, then 42 is subtracted, so
		/// "=@" gives 0 - 42 = -42, the inverse of 214 + 42 = 256. Each value goes to the writer,
		/// the part checksum and, when kept, the total checksum; failures become CodecException.
		/// </summary>
		private void DecodeYEncLine(byte[] line, int length, ChecksumState partCrc, ChecksumState totalCrc)
		{
			for (int i = 0; i < length; i++)
			{
				int value = line[i] == 61 ? line[++i] - 64 : line[i];
				try
				{
					value -= 42;
					writer.WriteByte(value);
					partCrc.WriteByte(value);
					if (totalCrc != null)
					{
						totalCrc.WriteByte(value);
					}
				}
				catch (Exception ex)
				{
					throw new CodecException(ex);
				}
			}
		}
		
		/// <summary>
		/// Reads bytes into a line buffer up to CR or LF, skips blank lines and runs each line
		/// through a step machine. Step 1 needs "=ybegin " and takes the name after " name=", step
		/// 2 needs "=ypart ", and step 3 decodes data until "=yend ". An "=yend " line with "
		/// part=" verifies pcrc32 and resets the part checksum, and step 1 then accepts the next
		/// part. The total checksum runs over all parts and is checked against the crc32 of the
		/// last trailer, as the CRC mode allows.
		/// </summary>
		internal void DecodeYEnc()
		{
			int current;
			int step = 1;
			byte[] line = new byte[4096];
			int length = 0;
			string trailer = null;
			ChecksumState partCrc = new ChecksumState();
			ChecksumState totalCrc = dataLength == 0 ? null : new ChecksumState();
			while (true)
			{
				try
				{
					current = reader2.ReadByte();
					this.ReportProgress();
				}
				catch (IOException ex)
				{
					throw new CodecException(ex);
				}
				// A last line without a line end bypasses the step machine and is taken as the
				// trailer; EncodeYEnc writes its single-part "=yend" line that way.
				if (current == -1)
				{
					if (length > 0)
					{
						trailer = PemConverter.DecodePlatformRange(line, 0, length);
					}
					break;
				}
				if (current != 13 && current != 10)
				{
					line[length++] = (byte) current;
					continue;
				}
				if (length == 0)
				{
					continue;
				}
				string text = PemConverter.DecodePlatformRange(line, 0, length);
				switch (step)
				{
					case 1:
						ExpectPrefix(text, "=ybegin ");
						int nameIndex = TextUtilities.IndexOfText<string, string>(text, " name=", 388, 495);
						lastWrittenText = nameIndex == -1 ? "" : TextConverter.TailOf(text, nameIndex + 6);
						// A " part=" in the begin line means a "=ypart " line follows.
						step = TextUtilities.IndexOfText<string, string>(text, " part=", 258, 361) != -1 ? 2 : 3;
						break;
					
					case 2:
						ExpectPrefix(text, "=ypart ");
						step = 3;
						break;
					
					case 3:
						if (AsyncResultBase.MatchPrefix<string, string>(text, "=yend ", 'Ɇ', 579))
						{
							if (TextUtilities.IndexOfText<string, string>(text, " part=", 365, 262) != -1)
							{
								VerifyCrc(text, " pcrc32=", partCrc);
							}
							partCrc = new ChecksumState();
							trailer = text;
							step = 1;
						}
						else
						{
							DecodeYEncLine(line, length, partCrc, totalCrc);
						}
						break;
				}
				length = 0;
			}
			// Mode 0 skips the check, mode 1 skips it when the trailer has no valid crc32, and any
			// other mode requires it.
			switch (dataLength)
			{
				case 0:
					return;
				
				case 1:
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
		/// Passes the percentage to the status handler, if the constructor received one.
		/// </summary>
		public void NotifyProgress(int percent)
		{
			if (state.handler != null)
			{
				state.handler.SetCode(percent);
			}
		}
		
		/// <summary>
		/// Shared Base64 alphabet, filled by InitBase64Tables.
		/// </summary>
		private static char[] base64Chars = new char[64];
		/// <summary>
		/// Reverse Base64 table for character codes 0–127; DecodeBase64 checks a byte against
		/// base64ValuesLength before indexing it.
		/// </summary>
		private static sbyte[] base64Values = new sbyte[128];
		private static int base64ValuesLength = base64Values.Length;
		private static char[] lowerHexDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};
		private static char[] upperHexDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
	}
}
