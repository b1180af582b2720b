/*
 * Converts data between raw bytes and a set of text encodings and digests: uuencode, base64 and
 * its URL-safe form, base32, quoted-printable, URL percent-encoding, yEnc, hex, HTML entities, a
 * UTF-7 style encoding, charset conversions, plain hashes and HMAC. RunOperation picks the source
 * (a caller stream, a file, or the in-memory encodedData/decodedData) and the target, then
 * dispatches on Action to one routine. When the output went to memory, it stores the result and
 * closes only what it opened itself. The routines share InputStream and OutputStream, the
 * lineBuffer/currentBuffer/buffers work arrays and the readPosition/writePosition cursors, and
 * call UpdateProgress to report percent steps to an optional listener. Static alphabet and reverse
 * tables are filled by InitializeTables on every reset. Settings arrive through setters or by name
 * through ApplyConfig, and a busy mark allows one operation at a time per instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SmtpOpsu
{
	/// <summary>
	/// Encodes and decodes mail content using the supported transfer encodings.
	/// </summary>
	internal sealed class MailCodec : ExpectSession
	{
		/// <summary>
		/// Streams the running operation reads from and writes to. RunOperationCore assigns both
		/// before dispatch and CloseStreams sets both back to null, so the codec routines may only
		/// use them inside an operation.
		/// </summary>
		internal StreamWrapper2 InputStream;
		internal StreamWrapper2 OutputStream;
		/// <summary>
		/// Percent granularity for progress reports. A value of 0 disables both the opening 0%
		/// report and UpdateProgress. Reset sets it to 1, and no member here assigns any other
		/// value.
		/// </summary>
		private int progressStep;
		private bool handleProgress;
		/// <summary>
		/// Chooses the routine RunOperationCore runs. The same number selects a decoder in mode 1
		/// and an encoder or digest in mode 2; for example 1 is base64 both ways, while 6, 7, 10
		/// and 15 exist only in mode 2.
		/// </summary>
		protected internal int Action;
		private string fileName;
		/// <summary>
		/// Permission text written after "begin " in a uuencode header; ParseEnvelope overwrites it
		/// with the text found there when decoding.
		/// </summary>
		private string fileMode;
		/// <summary>
		/// Encoded-side bytes. Decoding reads them when no caller stream or file is set, and
		/// encoding to memory stores its result here.
		/// </summary>
		private byte[] encodedData;
		/// <summary>
		/// Plain-side bytes. Encoding reads them when no caller stream or existing decodedFile is
		/// set, and decoding to memory stores its result here.
		/// </summary>
		private byte[] decodedData;
		/// <summary>
		/// Plain-side file path: encoding reads it when the file exists, and decoding writes to it
		/// in preference to the uuencode header name.
		/// </summary>
		private string decodedFile;
		private StreamWrapper2 userInputStream;
		/// <summary>
		/// True only when RunOperationCore created the input itself, so CloseStreams never closes a
		/// caller-supplied input stream.
		/// </summary>
		private bool closeInput;
		/// <summary>
		/// True while the output is a file this class opened; uuencode encoding then falls back to
		/// options.Label as the header name.
		/// </summary>
		private bool outputToFile;
		/// <summary>
		/// Column at which EncodeBase64Stream inserts CRLF. Columns grow by 4 per group and are
		/// compared for equality, so the default 76 breaks after every 19 groups.
		/// </summary>
		private int lineLength;
		/// <summary>
		/// Size limit passed to OverwriteFileWriter when encoded output goes to a file.
		/// </summary>
		private long maxFileSize;
		/// <summary>
		/// Index (0 or 1) of the entry in buffers that currentBuffer refers to;
		/// WriteQuotedPrintableLine flips it on each line.
		/// </summary>
		internal int bufferIndex;
		/// <summary>
		/// Cursors into lineBuffer and currentBuffer shared by the uuencode and quoted-printable
		/// routines; reset sets both to -1 until a routine assigns them.
		/// </summary>
		internal int readPosition;
		internal int writePosition;
		/// <summary>
		/// Two 100-byte line buffers that quoted-printable encoding fills alternately, so a soft
		/// line break can move the unwritten tail into the other one.
		/// </summary>
		internal byte[][] buffers;
		/// <summary>
		/// A 63-byte sliding window over the input. ParseEnvelope and DecodeUuencode shift and
		/// refill it, and EncodeUuencode reads up to 45 raw bytes into it, leaving room for two
		/// padding zeros.
		/// </summary>
		internal byte[] lineBuffer;
		/// <summary>
		/// Buffer being filled: a quoted-printable output line, a uuencoded output line (1 length
		/// byte + 60 characters + CRLF for 45 bytes), or decoded uuencode bytes.
		/// </summary>
		internal byte[] currentBuffer;
		/// <summary>
		/// yEnc CRC policy. 0 skips the whole-file CRC entirely; 1 checks crc32 only when the final
		/// trailer carries one; any other value (default 2) requires it. Part CRCs are checked
		/// whatever the value.
		/// </summary>
		private int crcMode;
		/// <summary>
		/// When set, base32 uses the second half of Base32Chars (the extended-hex alphabet) and the
		/// upper half of Base32Decode.
		/// </summary>
		private bool useExtendedHex;
		/// <summary>
		/// When set, base64 decoding throws error 26 on any byte outside the alphabet other than
		/// CR, LF, space and tab; when clear, such bytes are skipped.
		/// </summary>
		private bool requireBase64Chars;
		/// <summary>
		/// Extra characters that URL encoding leaves unescaped on top of urlSafeChars; reset sets
		/// it to "*".
		/// </summary>
		private string urlUnreservedChars;
		/// <summary>
		/// Indexed by character code minus 32 for codes 32 to 127; true marks characters URL
		/// encoding copies as they are.
		/// </summary>
		internal bool[] urlSafeChars;
		/// <summary>
		/// Digit case for hex output, URL escapes, hex digests and yEnc CRC fields;
		/// quoted-printable always uses uppercase digits.
		/// </summary>
		private bool upperCaseHex;
		/// <summary>
		/// Settings and run state kept in one object: Buffer is the HMAC key, Name the HMAC
		/// algorithm, Offset the running mode with 0 meaning idle, Count the input length for
		/// progress, Label the encoded-side file path, Owner a caller output stream, IsClosed the
		/// overwrite flag, IsValid whether this class opened the output, Length the yEnc line
		/// length, Timestamp the yEnc part size, IsDirty the modified UTF-7 switch, IsComplete hex
		/// digest output, IsReady base64 line breaks and Parent the progress listener.
		/// </summary>
		private ScaleFactor.CodecOptions options;

		/// <summary>
		/// Sets the values that reset does not touch: hex digest output, base64 line breaks,
		/// lowercase hex, the URL-safe set and the listener. It then calls IsWindowsPlatform for
		/// everything else. owner goes to the base class, and listener is kept only when it
		/// implements IProgressListener.
		/// </summary>
		public MailCodec(object listener, object owner) : base(owner)
		{
			options = new ScaleFactor.CodecOptions();
			options.IsComplete = true;
			options.IsReady = true;

			// Marks letters, digits and - . _ ~ as safe; each entry sits at its character code
			// minus 32, so '-' (45) lands at 13.
			urlSafeChars = new bool[96];
			foreach (char c in "-.0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz~")
				urlSafeChars[c - 32] = true;

			upperCaseHex = false;

			if (listener is IProgressListener)
				options.Parent = (IProgressListener)listener;

			IsWindowsPlatform();
		}

		/// <summary>
		/// Restores the default settings.
		/// </summary>
		public void IsWindowsPlatform()
		{
			options.Buffer = CodecBase.EmptyBytes;
			options.Name = "SHA1";
			options.Offset = 0;

			InputStream = null;
			OutputStream = null;

			progressStep = 1;
			// LineNumber here counts progress steps already reported, not text lines;
			// UpdateProgress next reports progressStep * LineNumber percent.
			LineNumber = 1;
			options.Count = 0;
			handleProgress = true;
			options.IsClosed = false;

			Action = 0;
			fileName = "";
			fileMode = "755";
			encodedData = CodecBase.EmptyBytes;
			decodedData = CodecBase.EmptyBytes;
			options.Label = "";
			decodedFile = "";
			userInputStream = null;
			options.Owner = null;
			closeInput = false;
			options.IsValid = false;
			outputToFile = false;
			lineLength = 76;
			options.IsCancelled = false;
			maxFileSize = 0L;

			bufferIndex = 0;
			// -1 marks the cursors unused until a uuencode or quoted-printable routine sets them.
			readPosition = -1;
			writePosition = -1;

			// A part size of 0 makes EncodeYenc write the whole input as one block.
			options.Timestamp = 0L;
			// yEnc lines flush after 128 encoded bytes. The line array has one extra byte because
			// an escape pair can start at index 127 and end at 128.
			options.Length = 128;
			crcMode = 2;
			options.Position = 0;
			options.IsDirty = false;
			useExtendedHex = false;
			requireBase64Chars = true;

			// 100 bytes suffice for a quoted-printable line. Before an add at most 76 bytes are
			// held and an add is at most 3, so 79 bytes plus '=' and CRLF, or 78 plus CRLF after
			// escaping trailing whitespace, is the most ever written.
			buffers = new byte[2][];
			buffers[0] = new byte[100];
			buffers[1] = new byte[100];
			lineBuffer = new byte[63];
			currentBuffer = buffers[bufferIndex];

			// The tables are static, so every reset rewrites the same shared alphabets for all
			// instances.
			InitializeTables();
			SetUrlUnreservedChars("*");
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void GetStringValue()
		{
			IsWindowsPlatform();
		}

		/// <summary>
		/// Applies or reads one setting by name. An entry without a value (IsBare) returns the
		/// current value as text, while one with a value applies it and returns "". Names not
		/// listed go to the base class, so "Base64LineLength" without a value returns "76" after a
		/// reset.
		/// </summary>
		protected internal override string ApplyConfig(ConfigSource config)
		{
			if (config.NameEquals("MaxFileSize"))
			{
				if (config.IsBare())
					return "" + GetUseMasterThread();
				SetDataSize(config.AsLong());
			}
			else if (config.NameEquals("HMACKey"))
			{
				// Without a value, HMACKey returns the stored key bytes decoded as
				// default-encoding text, so a key set in 0x hex form comes back as its raw bytes,
				// not as the hex text.
				if (config.IsBare())
					return ThrowInterrupted();
				SetHmacKey(config.GetValueText());
			}
			else if (config.NameEquals("HMACAlgorithm"))
			{
				if (config.IsBare())
					return GetHmacAlgorithm();
				SetHmacAlgorithm(config.GetValueText());
			}
			else if (config.NameEquals("Base64LineLength"))
			{
				if (config.IsBare())
					return "" + GetEncodingMode();
				SetLineLength(config.AsInt());
			}
			else if (config.NameEquals("Base64LineBreak"))
			{
				if (config.IsBare())
					return "" + GetBase64LineBreak();
				SetBase64LineBreak(config.AsBool());
			}
			else if (config.NameEquals("UseModifiedUTF7"))
			{
				if (config.IsBare())
					return "" + GetUseModifiedUtf7();
				SetUseModifiedUtf7(config.AsBool());
			}
			else if (config.NameEquals("UseExtendedHexBase32"))
			{
				if (config.IsBare())
					return "" + GetUseExtendedHexBase32();
				SetUseExtendedHexBase32(config.AsBool());
			}
			else if (config.NameEquals("RequireBase64Chars"))
			{
				if (config.IsBare())
					return "" + GetRequireBase64Chars();
				SetRequireBase64Chars(config.AsBool());
			}
			else if (config.NameEquals("HandleProgress"))
			{
				if (config.IsBare())
					return "" + handleProgress;
				handleProgress = config.AsBool();
			}
			else if (config.NameEquals("URLUnreservedChars"))
			{
				if (config.IsBare())
					return GetUrlUnreservedChars();
				SetUrlUnreservedChars(config.GetValueText());
			}
			else if (config.NameEquals("EncodeHash"))
			{
				if (config.IsBare())
					return "" + options.IsComplete;
				options.IsComplete = config.AsBool();
			}
			else
			{
				return base.ApplyConfig(config);
			}

			return "";
		}

		/// <summary>
		/// Decodes the current input.
		/// </summary>
		public void GetRetries()
		{
			// Mode 1 is the decode direction of RunOperationCore.
			RunOperation(1);
		}

		/// <summary>
		/// Encodes the current input.
		/// </summary>
		public void ThrowPendingErrors()
		{
			// Mode 2 is the encode direction of RunOperationCore.
			RunOperation(2);
		}

		public void SetPlatformSecurity(bool value)
		{
			handleProgress = value;
		}

		/// <summary>
		/// Sets the plain-side input for encoding; null is turned into an empty array before
		/// SafeSlice runs.
		/// </summary>
		public void SetPayload(byte[] value)
		{
			value = CertificateCodec.NullToEmptyBytes(value);
			SetPayloadRange(value, 0, value.Length);
		}

		/// <summary>
		/// Stores the requested slice through CertificateCodec.SafeSlice as the new plain-side
		/// data.
		/// </summary>
		public void SetPayloadRange(byte[] value, int offset, int count)
		{
			decodedData = CertificateCodec.SafeSlice(value, offset, count);
		}

		/// <summary>
		/// Returns the plain-side data: what SetPayload stored, or what the last decode to memory
		/// produced.
		/// </summary>
		public byte[] GetLastError()
		{
			return decodedData;
		}

		/// <summary>
		/// Sets the encoded-side input for decoding; null is turned into an empty array first.
		/// </summary>
		public void SetResult(byte[] value)
		{
			value = CertificateCodec.NullToEmptyBytes(value);
			SetResultRange(value, 0, value.Length);
		}

		public void SetResultRange(byte[] value, int offset, int count)
		{
			encodedData = CertificateCodec.SafeSlice(value, offset, count);
		}

		/// <summary>
		/// Returns the encoded-side data: what SetResult stored, or what the last encode to memory
		/// produced.
		/// </summary>
		public byte[] IsPlatformBypassed()
		{
			return encodedData;
		}

		/// <summary>
		/// Sets Action, which picks the codec routine for the next RunOperation.
		/// </summary>
		public void SetIntValue(int value)
		{
			Action = value;
		}

		public int GetEncodingMode()
		{
			return lineLength;
		}

		public void SetLineLength(int value)
		{
			lineLength = value;
		}

		public long GetUseMasterThread()
		{
			return maxFileSize;
		}

		public void SetDataSize(long value)
		{
			maxFileSize = value;
		}

		public string ThrowInterrupted()
		{
			return CertificateCodec.DecodeDefault(options.Buffer);
		}

		/// <summary>
		/// Null or empty clears the key. Any other text is stored as default-encoding bytes, unless
		/// it is longer than two characters and starts with '0' followed by 'x' or 'X'. In that
		/// case the rest is read as hex, so "0x4142" becomes the two bytes 0x41 0x42, while "0x"
		/// alone stays text.
		/// </summary>
		public void SetHmacKey(string value)
		{
			if (value == null || value.Length == 0)
			{
				options.Buffer = CodecBase.EmptyBytes;
			}
			else
			{
				options.Buffer = CertificateCodec.EncodeDefault(value);

				if (options.Buffer.Length > 2 && options.Buffer[0] == 48 && (options.Buffer[1] == 120 || options.Buffer[1] == 88))
					options.Buffer = DecodeHexBytes(options.Buffer, 2, options.Buffer.Length - 2);
			}
		}

		public string GetHmacAlgorithm()
		{
			return options.Name;
		}

		public void SetHmacAlgorithm(string value)
		{
			options.Name = value;
		}

		public bool GetUseModifiedUtf7()
		{
			return options.IsDirty;
		}

		public void SetUseModifiedUtf7(bool value)
		{
			options.IsDirty = value;
		}

		public bool GetUseExtendedHexBase32()
		{
			return useExtendedHex;
		}

		public void SetUseExtendedHexBase32(bool value)
		{
			useExtendedHex = value;
		}

		public bool GetRequireBase64Chars()
		{
			return requireBase64Chars;
		}

		public void SetRequireBase64Chars(bool value)
		{
			requireBase64Chars = value;
		}

		public void SetEncodeHash(bool value)
		{
			options.IsComplete = value;
		}

		/// <summary>
		/// Moves count bytes from start to the front of lineBuffer and fills the rest of the 63
		/// bytes from InputStream, then returns the window as ASCII text. At end of input only the
		/// kept bytes come back, so a result exactly count long tells callers that nothing new
		/// arrived.
		/// </summary>
		private string ReadLineText(int start, int count)
		{
			Array.Copy(lineBuffer, start, lineBuffer, 0, count);

			int read = InputStream.ReadRange(lineBuffer, count, 63 - count);

			if (read == -1)
				read = 0;

			return CertificateCodec.DecodeAsciiRange(lineBuffer, 0, read + count);
		}

		/// <summary>
		/// Finds a uuencode header "begin &lt;mode&gt; &lt;name&gt;" using three states over the
		/// sliding window. State 1 searches for "begin ", state 2 takes the mode up to the next
		/// space, and state 3 gathers the name up to the newline, across refills if needed. It
		/// stores the mode in fileMode and leaves lineBuffer starting at the first data line for
		/// DecodeUuencode. It returns the name, prefixed by the current fileName when that passes
		/// the folder test.
		/// </summary>
		internal string ParseEnvelope()
		{
			TextBuilder builder = null;
			int index;
			int length;
			int state = 1;
			string text = ReadLineText(0, 0);

			while (true)
			{
				switch (state)
				{
					case 1:
						if ((index = text.IndexOf("begin ", StringComparison.Ordinal)) != -1)
						{
							state = 2;
							length = text.Length - (index + 6);
							text = ReadLineText(index + 6, length);
						}
						else
						{
							// Keeps the last five characters so a "begin " split across two reads
							// is still found. If the refill adds nothing, the text stays five long
							// and the header is reported missing.
							text = ReadLineText(text.Length - 5, 5);

							if (text.Length == 5)
								throw new SmtpException(1, "Protocol error.");
						}
						break;

					case 2:
						if ((index = text.IndexOf(" ", StringComparison.Ordinal)) != -1)
						{
							fileMode = CertificateCodec.SubstringRange(text, 0, index);
							state = 3;
							length = text.Length - (index + 1);
							builder = new TextBuilder();
							text = ReadLineText(index + 1, length);
						}
						else
						{
							// No space after "begin " in this window, so the search for a header
							// starts over.
							state = 1;
						}
						break;

					case 3:
						if ((index = text.IndexOf("\n", StringComparison.Ordinal)) != -1)
						{
							length = text.Length - (index + 1);
							// Shifts the window past the newline so lineBuffer begins at the first
							// encoded line; the returned text is not needed.
							ReadLineText(index + 1, length);

							// When the line ends in CRLF, "\r\n" is found one position before the
							// "\n", and the name is cut one character earlier to drop the CR.
							if (text.IndexOf("\r\n", StringComparison.Ordinal) + 1 == index)
								index--;

							text = builder.ToString() + CertificateCodec.SubstringRange(text, 0, index);

							// The existing fileName is kept as a folder prefix only when
							// NodeLocation.MatchesText accepts it with the backslash constant;
							// otherwise the header name is used alone.
							string folder = NodeLocation.MatchesText(fileName, CodecBase.Backslash, 918, 'ϖ') ? fileName : "";
							fileName = folder + text;

							// When output would go to the file named by the header (no caller
							// stream and no decodedFile), that path must resolve below the folder,
							// so a header name such as "../x" raises error 1.
							if (OutputStream == null && decodedFile.Length == 0 && !IsInsideFolder(folder, fileName))
								throw new SmtpException(1, "Protocol error.");

							return fileName;
						}

						int textLength = text.Length;
						// No newline yet: everything except the last character goes into the
						// builder, and that character slides to the front for the next refill. A
						// refill that adds nothing means the name never ends.
						builder.Append(CertificateCodec.SubstringRange(text, 0, textLength - 1));
						text = ReadLineText(textLength - 1, 1);

						if (text.Length == 1)
							throw new SmtpException(1, "Protocol error.");
						break;
				}
			}
		}

		/// <summary>
		/// Resolves both paths to absolute form, using the current directory when folder is empty.
		/// It requires path to lie strictly below that root, compared case-insensitively. The
		/// trailing separator added to the root keeps "/data" from matching "/database", and any
		/// exception from resolving counts as outside.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			try
			{
				string root = Path.GetFullPath(folder.Length > 0 ? folder : ".");

				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
					root += Path.DirectorySeparatorChar;

				string full = Path.GetFullPath(path);
				return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Opens a buffered writer for decoded output. An existing file raises error 8 unless the
		/// overwrite flag options.IsClosed is set, and a missing file gets TryCreateDirectory
		/// first. An IOException while opening becomes error 4 if the file exists and error 3 if it
		/// does not.
		/// </summary>
		private void OpenOutputFile(string path)
		{
			FileEntry file = new FileEntry(path);

			if (!options.IsClosed && file.Exists())
				throw new SmtpException(8, "File \"" + path + "\" exists and Overwrite is set to false.");

			if (!file.Exists())
				file.TryCreateDirectory();

			try
			{
				OutputStream = new BufferedWriteStream(new FileWriteStream(path));
			}
			catch (IOException)
			{
				if (file.Exists())
					throw new SmtpException(4, "Cannot open file \"" + path + "\".");

				throw new SmtpException(3, "Cannot create file \"" + path + "\".");
			}
		}

		/// <summary>
		/// Encoded output goes through OverwriteFileWriter with maxFileSize and the overwrite flag;
		/// no existence check is made here.
		/// </summary>
		private void OpenEncodedOutputFile(string path)
		{
			OutputStream = new OverwriteFileWriter(path, maxFileSize, options.IsClosed);
		}

		/// <summary>
		/// Closes the input only when closeInput is set and the output only when options.IsValid is
		/// set, after flushing each. IOExceptions while closing are swallowed so they cannot
		/// replace an exception already leaving RunOperationCore. Both references are cleared in
		/// every case.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInput && InputStream != null)
				{
					InputStream.Flush();
					InputStream.Close();
				}
			}
			catch (IOException)
			{
			}

			try
			{
				if (options.IsValid && OutputStream != null)
				{
					OutputStream.Flush();
					OutputStream.Close();
				}
			}
			catch (IOException)
			{
			}

			InputStream = null;
			OutputStream = null;
		}

		public void RunOperation(int mode)
		{
			RunOperationCore(mode);
		}

		/// <summary>
		/// Claims the busy mark under SyncObject, so a second call while one runs gets error 9. It
		/// then resolves input and output, runs the routine chosen by Action and stores any
		/// in-memory result. The finally block closes owned streams, clears the busy mark and
		/// outputToFile even after a failure, leaving the instance usable. A mode other than 1 or 2
		/// does no conversion.
		/// </summary>
		private void RunOperationCore(int mode)
		{
			lock (SyncObject)
			{
				if (options.Offset != 0)
					throw new SmtpException(9, "Control is busy.");

				options.Offset = mode;
			}

			// The 0% report is sent before any work, so even empty input produces one report.
			if (progressStep != 0)
				NotifyProgress(0);

			LineNumber = 1;

			try
			{
				try
				{
					// A caller stream always takes precedence over files and memory; both
					// ownership flags start false and are set only when this method creates a
					// stream.
					InputStream = userInputStream;
					OutputStream = options.Owner;
					closeInput = options.IsValid = false;

					switch (mode)
					{
						case 1:
							if (InputStream == null)
							{
								// Decode input comes from the file named by options.Label, or else
								// from encodedData.
								if (options.Label.Length > 0)
									InputStream = new FileReadStream(options.Label);
								else
									InputStream = new ByteArrayStream(encodedData);

								closeInput = true;
							}

							// Only uuencode (Action 0) has a header. ParseEnvelope reads it and
							// leaves lineBuffer holding the first data line that DecodeUuencode
							// starts from.
							if (Action == 0)
								fileName = ParseEnvelope();

							if (OutputStream == null)
							{
								// Decode output goes, in order of preference, to decodedFile, to
								// the name found in the uuencode header, or to memory.
								if (decodedFile.Length > 0)
								{
									OpenOutputFile(decodedFile);
									outputToFile = true;
								}
								else if (Action == 0 && fileName.Length > 0)
								{
									OpenOutputFile(fileName);
									outputToFile = true;
								}
								else
								{
									OutputStream = new AsnWriter();
								}

								options.IsValid = true;
							}

							if (progressStep != 0)
							{
								try
								{
									// The starting input length is the base for percentages. A
									// stream that cannot report it is logged through OnResult with
									// code 20, and Count 0 turns progress off for this run.
									options.Count = InputStream.GetRemainingLength();
								}
								catch (Exception)
								{
									OnResult(20, "The specified stream does not support Available().");
									options.Count = 0;
								}
							}

							switch (Action)
							{
								case 0:
									DecodeUuencode();
									break;
								case 1:
									DecodeBase64();
									break;
								case 2:
									DecodeQuotedPrintable();
									break;
								case 3:
									DecodeUrlEncoding();
									break;
								// In the decode direction, Action 4 calls EncodeIso2022Jp, which
								// reads ISO-2022-JP bytes and writes default-encoding bytes.
								case 4:
									EncodeIso2022Jp();
									break;
								case 5:
									DecodeYenc();
									break;
								case 8:
									DecodeHex();
									break;
								case 9:
									DecodeHtmlEntities();
									break;
								case 11:
									DecodeCharset();
									break;
								case 12:
									DecodeModifiedUtf7(null);
									break;
								case 13:
									DecodeBase32();
									break;
								case 14:
									DecodeUrlBase64();
									break;
								// The digest actions 6, 7, 10 and 15 have no reverse and end up
								// here with error 19.
								default:
									throw new SmtpException(19, "The current format does not support decoding.");
							}

							if (InputStream is FileReadStream)
								options.Position = ((FileReadStream)InputStream).GetAttemptCount();

							// With memory output, the writer's X() result becomes decodedData.
							if (OutputStream is AsnWriter)
								decodedData = ((AsnWriter)OutputStream).X();
							break;

						case 2:
							if (InputStream == null)
							{
								// Encode input is decodedFile when that file exists, or else
								// decodedData.
								if (new FileEntry(decodedFile).Exists())
								{
									try
									{
										InputStream = new BufferedReadStream(new CharTableSecond(decodedFile));
									}
									catch (FileNotFoundException)
									{
										throw new SmtpException(4, "Cannot open file \"" + decodedFile + "\".");
									}
								}
								else
								{
									InputStream = new ByteArrayStream(decodedData);
								}

								closeInput = true;
							}

							if (OutputStream == null)
							{
								// Encoded output goes to the file named by options.Label or else
								// to memory; options.Position is zeroed before the file writer is
								// made.
								if (options.Label.Length > 0)
								{
									options.Position = 0;
									OpenEncodedOutputFile(options.Label);
									outputToFile = true;
								}
								else
								{
									OutputStream = new AsnWriter();
								}

								options.IsValid = true;
							}

							if (progressStep != 0)
							{
								try
								{
									options.Count = InputStream.GetRemainingLength();
								}
								catch (Exception)
								{
									OnResult(20, "The specified stream does not support Available().");
									options.Count = 0;
								}
							}

							switch (Action)
							{
								case 0:
									// uuencode needs a name for its header. With file output an
									// empty fileName falls back to the output path; with memory
									// output it raises error 7.
									if (outputToFile && fileName.Length == 0)
										fileName = options.Label;
									else if (!outputToFile && fileName.Length == 0)
										throw new SmtpException(7, "No FileName is provided.");

									EncodeUuencode();
									break;
								case 1:
									EncodeBase64();
									break;
								case 2:
									EncodeQuotedPrintable();
									break;
								case 3:
									EncodeUrlEncoding();
									break;
								// In the encode direction, Action 4 calls DecodeIso2022Jp, which
								// writes ISO-2022-JP bytes.
								case 4:
									DecodeIso2022Jp();
									break;
								case 6:
									ComputeHash("MD5");
									break;
								case 7:
									ComputeHash("SHA1");
									break;
								case 15:
									ComputeHash("SHA-256");
									break;
								case 5:
									EncodeYenc();
									break;
								case 8:
									EncodeHex();
									break;
								case 9:
									EncodeHtmlEntities();
									break;
								case 10:
									ComputeHmac();
									break;
								case 11:
									EncodeCharset();
									break;
								case 12:
									EncodeModifiedUtf7(null);
									break;
								case 13:
									EncodeBase32();
									break;
								case 14:
									EncodeBase64Wrapped();
									break;
							}

							// An Action number not listed above runs no encoder and raises no
							// error in this direction.
							if (OutputStream is OverwriteFileWriter)
								options.Position = ((OverwriteFileWriter)OutputStream).GetUniqueSuffix();

							if (OutputStream is AsnWriter)
								encodedData = ((AsnWriter)OutputStream).X();
							break;
					}
				}
				catch (IOException ex)
				{
					// IOExceptions from any routine are rewrapped as SmtpException; the finally
					// block below still runs.
					throw new SmtpException(ex);
				}
			}
			finally
			{
				CloseStreams();
				options.Offset = 0;
				outputToFile = false;
			}
		}

		/// <summary>
		/// Computes the share of Count already consumed and reports every progressStep boundary
		/// passed since the last call. With Count 1000, 260 bytes left, step 1 and LineNumber 70,
		/// the share is 74%, so 70 through 74 are reported and LineNumber ends at 75. Nothing
		/// happens when handling is off, the step is 0 or Count is 0.
		/// </summary>
		private void UpdateProgress()
		{
			if (!handleProgress || progressStep == 0 || options.Count == 0)
				return;

			try
			{
				// Integer division rounds down, so 999 of 1000 bytes read reports 99 and 100 comes
				// only when nothing remains.
				int percent = (options.Count - InputStream.GetRemainingLength()) * 100 / options.Count;

				while (percent >= progressStep * LineNumber)
				{
					NotifyProgress(progressStep * LineNumber);
					LineNumber++;
				}
			}
			catch (IOException)
			{
				throw new SmtpException(5, "Cannot read from input stream.");
			}
		}

		/// <summary>
		/// Fills the static alphabets and reverse tables. Base64Decode maps each alphabet character
		/// to its 6-bit value and '=' to 99, after the first 123 entries are set to -1.
		/// Base32Decode holds the standard alphabet in its lower 128 entries and the extended-hex
		/// alphabet 128 higher, again with '=' as 99. The decoders read 99 as padding.
		/// </summary>
		internal void InitializeTables()
		{
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".CopyTo(0, Base64Chars, 0, 64);

			for (int i = 0; i < 123; i++)
				Base64Decode[i] = -1;

			for (int i = 0; i < 64; i++)
				Base64Decode[Base64Chars[i]] = (sbyte)i;

			// 99 lies outside every 6-bit value, so decoders can tell padding from data.
			Base64Decode['='] = 99;

			"ABCDEFGHIJKLMNOPQRSTUVWXYZ2345670123456789ABCDEFGHIJKLMNOPQRSTUV".CopyTo(0, Base32Chars, 0, 64);

			for (int i = 0; i < 256; i++)
				Base32Decode[i] = -1;

			for (int i = 0; i < 32; i++)
			{
				Base32Decode[Base32Chars[i]] = (sbyte)i;
				// Extended-hex values live 128 entries higher: '0' (48) maps to 0 at index 176 and
				// 'V' (86) to 31 at index 214.
				Base32Decode[128 + Base32Chars[32 + i]] = (sbyte)i;
			}

			Base32Decode['='] = 99;
			Base32Decode[128 + '='] = 99;
		}

		public bool GetBase64LineBreak()
		{
			return options.IsReady;
		}

		public void SetBase64LineBreak(bool value)
		{
			options.IsReady = value;
		}

		/// <summary>
		/// Used for Action 14: URL-safe alphabet, no '=' padding and no line breaks, because
		/// EncodeBase64Stream ignores lineBreaks when urlSafe is set.
		/// </summary>
		internal void EncodeBase64Wrapped()
		{
			EncodeBase64Stream(InputStream, OutputStream, options.IsReady, false, true);
		}

		/// <summary>
		/// Standard base64 with '=' padding, with line breaks when options.IsReady is set.
		/// </summary>
		internal void EncodeBase64()
		{
			EncodeBase64Stream(InputStream, OutputStream, options.IsReady, true, false);
		}

		/// <summary>
		/// The URL-safe alphabet differs only in values 62 and 63, which become '-' and '_' instead
		/// of '+' and '/'.
		/// </summary>
		private static char GetBase64Char(int value, bool urlSafe)
		{
			if (urlSafe)
			{
				if (value == 62)
					return '-';

				if (value == 63)
					return '_';
			}

			return Base64Chars[value];
		}

		/// <summary>
		/// Reads up to three bytes at a time and writes four characters for a full group. A read of
		/// one or two bytes gives two or three characters plus '=' padding when allowed, so every
		/// short read is treated as the final group. For example, bytes 77 and 97 give values 19,
		/// 22 and 4, which is "TWE" and then '='. Progress is updated only on the operation's own
		/// streams, so the UTF-7 helper calls leave it alone.
		/// </summary>
		private void EncodeBase64Stream(StreamWrapper2 source, StreamWrapper2 target, bool lineBreaks, bool pad, bool urlSafe)
		{
			byte[] block = new byte[3];
			int column = 0;

			while (true)
			{
				int count = source.Read(block);

				if (source == InputStream && target == OutputStream)
					UpdateProgress();

				switch (count)
				{
					case -1:
						return;

					case 1:
						target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.Write(GetBase64Char(block[0] << 4 & 48, urlSafe));

						if (pad && !urlSafe)
						{
							target.Write('=');
							target.Write('=');
						}
						break;

					case 2:
						target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.Write(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						target.Write(GetBase64Char(block[1] << 2 & 60, urlSafe));

						if (pad && !urlSafe)
							target.Write('=');
						break;

					case 3:
						target.Write(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.Write(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						target.Write(GetBase64Char((block[1] << 2 & 60) + (block[2] >> 6 & 3), urlSafe));
						target.Write(GetBase64Char(block[2] & 63, urlSafe));
						break;
				}

				// Line breaks apply only to the standard alphabet and are counted in 4-character
				// groups, including the short last group.
				if (lineBreaks && !urlSafe)
				{
					column += 4;

					if (column == lineLength)
					{
						target.Write(CodecBase.CarriageReturnByte);
						target.Write(CodecBase.LineFeedByte);
						column = 0;
					}
				}
			}
		}

		internal void DecodeUrlBase64()
		{
			DecodeBase64Stream(InputStream, OutputStream, true);
		}

		internal void DecodeBase64()
		{
			DecodeBase64Stream(InputStream, OutputStream, false);
		}

		/// <summary>
		/// Reads through a 64 KB buffer and gathers four 6-bit values per group, skipping CR, LF,
		/// space and tab. Other unknown bytes are skipped or raise error 26 depending on
		/// requireBase64Chars. '=' enters as 99, so a group ending "x=" gives two bytes and "=="
		/// gives one. At end of input a partial group is dropped by the standard decoder but
		/// written by the URL-safe decoder.
		/// </summary>
		private void DecodeBase64Stream(StreamWrapper2 source, StreamWrapper2 target, bool urlSafe)
		{
			sbyte[] quad = new sbyte[4];
			byte[] buffer = new byte[65536];
			int position = 0;
			int available = 0;

			while (true)
			{
				int count = 0;

				while (count < 4)
				{
					if (position >= available)
					{
						position = 0;
						available = source.Read(buffer);
					}

					if (source == InputStream && target == OutputStream)
						UpdateProgress();

					if (available <= 0)
					{
						// The URL-safe decoder fills a partial group with 99 markers, so an
						// unpadded "TWE" still decodes to the two bytes of "Ma".
						if (!urlSafe || count == 0)
							return;

						while (count < 4)
							quad[count++] = 99;

						break;
					}

					int ch = buffer[position++];

					if (ch < Base64DecodeLength && Base64Decode[ch] >= 0)
					{
						quad[count++] = Base64Decode[ch];
					}
					else if (urlSafe && (ch == 45 || ch == 95))
					{
						if (ch == 45)
							quad[count++] = 62;
						else
							quad[count++] = 63;
					}
					else if (GetRequireBase64Chars() && ch != 13 && ch != 10 && ch != 32 && ch != 9)
					{
						throw new SmtpException(26, "Invalid character in base64 data.");
					}
				}

				// Byte count from the padding markers: none gives 3, one '=' gives 2 and two give
				// 1.
				int size = quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3;

				switch (size)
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

				if (available < 0)
					return;
			}
		}

		/// <summary>
		/// Reads up to five bytes per group and writes eight characters, with '=' filling a short
		/// final group. One byte gives 2 characters and 6 '=', two bytes give 4 and 4, three give 5
		/// and 3, and four give 7 and 1. For example, the byte 102 gives values 12 and 24, which is
		/// "MY======".
		/// </summary>
		internal void EncodeBase32()
		{
			byte[] b = new byte[5];
			// An offset of 32 moves every lookup into the extended-hex half of Base32Chars.
			int offset = GetUseExtendedHexBase32() ? 32 : 0;

			while (true)
			{
				int count = InputStream.Read(b);
				UpdateProgress();

				switch (count)
				{
					case -1:
						return;

					case 1:
						OutputStream.Write(Base32Chars[(b[0] >> 3 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[0] << 2 & 28) + offset]);
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						break;

					case 2:
						OutputStream.Write(Base32Chars[(b[0] >> 3 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[0] << 2 & 28) + (b[1] >> 6 & 3) + offset]);
						OutputStream.Write(Base32Chars[(b[1] >> 1 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[1] << 4 & 16) + offset]);
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						break;

					case 3:
						OutputStream.Write(Base32Chars[(b[0] >> 3 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[0] << 2 & 28) + (b[1] >> 6 & 3) + offset]);
						OutputStream.Write(Base32Chars[(b[1] >> 1 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[1] << 4 & 16) + (b[2] >> 4 & 15) + offset]);
						OutputStream.Write(Base32Chars[(b[2] << 1 & 30) + offset]);
						OutputStream.Write('=');
						OutputStream.Write('=');
						OutputStream.Write('=');
						break;

					case 4:
						OutputStream.Write(Base32Chars[(b[0] >> 3 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[0] << 2 & 28) + (b[1] >> 6 & 3) + offset]);
						OutputStream.Write(Base32Chars[(b[1] >> 1 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[1] << 4 & 16) + (b[2] >> 4 & 15) + offset]);
						OutputStream.Write(Base32Chars[(b[2] << 1 & 30) + (b[3] >> 7 & 1) + offset]);
						OutputStream.Write(Base32Chars[(b[3] >> 2 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[3] << 3 & 24) + offset]);
						OutputStream.Write('=');
						break;

					case 5:
						OutputStream.Write(Base32Chars[(b[0] >> 3 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[0] << 2 & 28) + (b[1] >> 6 & 3) + offset]);
						OutputStream.Write(Base32Chars[(b[1] >> 1 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[1] << 4 & 16) + (b[2] >> 4 & 15) + offset]);
						OutputStream.Write(Base32Chars[(b[2] << 1 & 30) + (b[3] >> 7 & 1) + offset]);
						OutputStream.Write(Base32Chars[(b[3] >> 2 & 31) + offset]);
						OutputStream.Write(Base32Chars[(b[3] << 3 & 24) + (b[4] >> 5 & 7) + offset]);
						OutputStream.Write(Base32Chars[(b[4] & 31) + offset]);
						break;
				}
			}
		}

		/// <summary>
		/// Gathers eight values per group and silently skips any byte that is not in the selected
		/// alphabet, so whitespace and line breaks are ignored. A partial group at end of input is
		/// dropped. Trailing padding markers are trimmed, and the number of significant values
		/// decides how many bytes are written.
		/// </summary>
		internal void DecodeBase32()
		{
			sbyte[] group = new sbyte[8];
			int offset = GetUseExtendedHexBase32() ? 128 : 0;
			byte[] buffer = new byte[65536];
			int position = 0;
			int available = 0;

			while (true)
			{
				int count = 0;

				while (count < 8)
				{
					if (position >= available)
					{
						position = 0;
						available = InputStream.Read(buffer);
					}

					UpdateProgress();

					if (available <= 0)
						return;

					int ch = buffer[position++];

					// Only bytes below 128 are looked up; offset 128 reads the extended-hex half
					// of the table.
					if (ch < Base32DecodeLength / 2 && Base32Decode[ch + offset] >= 0)
						group[count++] = Base32Decode[offset + ch];
				}

				int size = 8;

				// Trims trailing '=' values. "MY======" leaves 2 values, which give (12 << 3 | 24
				// >> 2) = 102.
				while (group[size - 1] == 99)
					size--;

				// Only 2, 4, 5, 7 and 8 significant values produce output (1 to 5 bytes); other
				// counts write nothing.
				switch (size)
				{
					case 2:
						OutputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
						break;
					case 4:
						OutputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
						OutputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						break;
					case 5:
						OutputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
						OutputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						OutputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
						break;
					case 7:
						OutputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
						OutputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						OutputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
						OutputStream.Write((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
						break;
					case 8:
						OutputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
						OutputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						OutputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
						OutputStream.Write((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
						OutputStream.Write((group[6] << 5 | (byte)group[7]) & 255);
						break;
				}
			}
		}

		public string GetUrlUnreservedChars()
		{
			return urlUnreservedChars;
		}

		public void SetUrlUnreservedChars(string value)
		{
			urlUnreservedChars = value;
		}

		/// <summary>
		/// Copies the safe set and adds the printable ASCII characters of urlUnreservedChars, so
		/// changes last for this call only. Safe bytes are then copied and every other byte becomes
		/// %XX in the chosen hex case. Space gets no special form, so "a b*" with the default extra
		/// "*" becomes "a%20b*".
		/// </summary>
		internal void EncodeUrlEncoding()
		{
			bool[] safe = new bool[urlSafeChars.Length];
			Array.Copy(urlSafeChars, 0, safe, 0, safe.Length);

			for (int i = 0; i < urlUnreservedChars.Length; i++)
			{
				char c = urlUnreservedChars[i];

				// Characters outside 32 to 127 in the extra set are ignored, since the table has
				// no slot for them.
				if (c >= ' ' && c < 128)
					safe[c - 32] = true;
			}

			// Escape digits follow upperCaseHex; the '%' byte (37) is fixed at the front of the
			// escape buffer.
			char[] digits = upperCaseHex ? UpperHexDigits : LowerHexDigits;
			byte[] buffer = new byte[4096];
			byte[] escape = new byte[3];
			escape[0] = 37;
			int count;

			while ((count = InputStream.ReadRange(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < count; i++)
				{
					byte b = buffer[i];

					if (b >= 32 && b < 128 && safe[b - 32])
					{
						OutputStream.Write(b);
					}
					else
					{
						escape[1] = (byte)digits[b >> 4 & 15];
						escape[2] = (byte)digits[b & 15];
						OutputStream.WriteBuffer(escape, 0, 3);
					}
				}

				UpdateProgress();
			}
		}

		/// <summary>
		/// Reads the whole input into memory, turns it into text with DecodeAsciiOrLatin, then
		/// writes one value per character. '+' becomes a space, "%XX" becomes that byte, and
		/// everything else passes through.
		/// </summary>
		internal void DecodeUrlEncoding()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int count;

			while ((count = InputStream.Read(buffer)) != -1)
			{
				UpdateProgress();
				data.AppendRange(buffer, 0, count);
			}

			string text = CertificateCodec.DecodeAsciiOrLatin(data.ToArray());

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				int value = c;

				if (c == '%')
				{
					try
					{
						// The two characters after '%' are parsed as hex and skipped on success;
						// when they do not parse, the '%' itself is written and scanning continues
						// at the next character.
						value = int.Parse(MelmeTro.SmtpOps.Core.SafeSubstring(text, i + 1, 2, 714, '˶'), NumberStyles.HexNumber);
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

				OutputStream.Write(value);
			}
		}

		/// <summary>
		/// Buffers all input, decodes it with the default text encoding and writes it re-encoded as
		/// ISO-2022-JP.
		/// </summary>
		internal void DecodeIso2022Jp()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int count;

			while ((count = InputStream.Read(buffer)) != -1)
			{
				UpdateProgress();
				data.AppendRange(buffer, 0, count);
			}

			OutputStream.Write(CertificateCodec.EncodeTextWithCharset(CertificateCodec.DecodeDefault(data.ToArray()), "ISO-2022-JP"));
		}

		/// <summary>
		/// Buffers all input, decodes it as ISO-2022-JP with DecodeTextOrThrow and writes it in the
		/// default encoding.
		/// </summary>
		internal void EncodeIso2022Jp()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int count;

			while ((count = InputStream.Read(buffer)) != -1)
			{
				UpdateProgress();
				data.AppendRange(buffer, 0, count);
			}

			OutputStream.Write(CertificateCodec.EncodeDefault(CertificateCodec.DecodeTextOrThrow(data.ToArray(), "ISO-2022-JP")));
		}

		/// <summary>
		/// Writes the "begin &lt;mode&gt; &lt;name&gt;" header, then one line per read of up to 45
		/// bytes. Each line holds a length character (count + 32, so 45 gives 77), four characters
		/// for each three bytes and CRLF. A value of 0 is written as the backquote (96) rather than
		/// a space. A backquote line and "end" close the output.
		/// </summary>
		internal void EncodeUuencode()
		{
			int count;
			int value;

			OutputStream.Write(CertificateCodec.EncodeDefault("begin " + fileMode + " " + fileName + "\r\n"));

			while ((count = InputStream.ReadRange(lineBuffer, 0, 45)) != -1)
			{
				UpdateProgress();

				// Zeroes the two bytes after the data, so a final group of one or two bytes
				// encodes with zero padding instead of stale bytes.
				lineBuffer[count] = lineBuffer[count + 1] = 0;
				// The first output byte is the length character; data characters start at index 1.
				currentBuffer[0] = (byte)(count + 32);
				readPosition = 0;
				writePosition = 1;

				while (readPosition < count)
				{
					value = lineBuffer[readPosition] >> 2;
					currentBuffer[writePosition++] = (byte)(value == 0 ? 96 : value + 32);
					value = (lineBuffer[readPosition] & 3) << 4 | (lineBuffer[readPosition + 1] & 255) >> 4;
					currentBuffer[writePosition++] = (byte)(value == 0 ? 96 : value + 32);
					value = (lineBuffer[readPosition + 1] & 15) << 2 | (lineBuffer[readPosition + 2] & 255) >> 6;
					currentBuffer[writePosition++] = (byte)(value == 0 ? 96 : value + 32);
					value = lineBuffer[readPosition + 2] & 63;
					currentBuffer[writePosition++] = (byte)(value == 0 ? 96 : value + 32);
					readPosition += 3;
				}

				currentBuffer[writePosition++] = 13;
				currentBuffer[writePosition++] = 10;
				OutputStream.WriteBuffer(currentBuffer, 0, writePosition);
			}

			OutputStream.Write(CertificateCodec.EncodeDefault("`\r\nend\r\n"));
		}

		/// <summary>
		/// Decodes from the window ParseEnvelope left until a line starting with a backquote. A
		/// line's first byte minus 32 is its byte count, and each four characters give three bytes,
		/// with backquote read as 0. The window then slides past the line's CR/LF and refills. Any
		/// exception becomes error 1.
		/// </summary>
		internal void DecodeUuencode()
		{
			int maxLength = 32767;
			bool finished = false;

			try
			{
				// A backquote length byte marks the empty closing line.
				while (lineBuffer[0] != 96)
				{
					int length = lineBuffer[0] - 32;

					if (length < maxLength)
					{
						// 32767 means no line has been seen. The first line's length is recorded,
						// and a later shorter line sets finished; for example, lines of 45 then a
						// last line of 20.
						if (maxLength == 32767)
							maxLength = length;
						else
							finished = true;
					}

					readPosition = 1;
					writePosition = 0;

					while (writePosition < length)
					{
						int c1 = lineBuffer[readPosition++];
						c1 = c1 == 96 ? 0 : c1 - 32;
						int c2 = lineBuffer[readPosition++];
						c2 = c2 == 96 ? 0 : c2 - 32;
						currentBuffer[writePosition++] = (byte)((c1 << 2) + (c2 >> 4));
						int c3 = lineBuffer[readPosition++];
						c3 = c3 == 96 ? 0 : c3 - 32;
						currentBuffer[writePosition++] = (byte)((c2 << 4) + (c3 >> 2));
						int c4 = lineBuffer[readPosition++];
						c4 = c4 == 96 ? 0 : c4 - 32;
						currentBuffer[writePosition++] = (byte)((c3 << 6) + c4);
					}

					OutputStream.WriteBuffer(currentBuffer, 0, length);

					// Skips an LF or a CRLF after the data; with neither, the next line starts
					// right after the data.
					if (lineBuffer[readPosition] == 10)
						readPosition++;
					else if (lineBuffer[readPosition] == 13 && lineBuffer[readPosition + 1] == 10)
						readPosition += 2;

					// Moves the unread tail to the front and refills exactly the readPosition
					// bytes consumed, keeping the window 63 bytes long.
					if (readPosition < 63)
						Array.Copy(lineBuffer, readPosition, lineBuffer, 0, 63 - readPosition);

					int read = InputStream.ReadRange(lineBuffer, 63 - readPosition, readPosition);
					UpdateProgress();

					// An empty refill ends decoding once finished is set (a shorter line was seen
					// or an earlier refill was empty); otherwise it only sets finished.
					if (read <= 0)
					{
						if (finished)
							break;

						finished = true;
					}
				}
			}
			catch (Exception)
			{
				throw new SmtpException(1, "Protocol error.");
			}
		}

		/// <summary>
		/// Tab and printable ASCII other than '=' (61) go out literally; everything else is escaped
		/// as =XX.
		/// </summary>
		private static bool IsQuotedPrintableSafe(int value)
		{
			return value >= 32 && value <= 60 || value >= 62 && value <= 126 || value == 9;
		}

		/// <summary>
		/// Writes currentBuffer as one output line and switches to the other buffer. Above 76
		/// bytes, it cuts at 75, moves the rest to the other buffer and ends the line with a soft
		/// break '='. Otherwise the whole buffer is a hard line, and a trailing space or tab is
		/// escaped as =20 or =09.
		/// </summary>
		private void WriteQuotedPrintableLine()
		{
			int end = 75;
			bufferIndex = 1 - bufferIndex;
			byte[] next = buffers[bufferIndex];

			if (writePosition > 76)
			{
				// Searches from 73 because an escape starting at 73 or later would cross the cut.
				// With 79 bytes and '=' at 74, 74 bytes plus "=\r\n" are written and 5 bytes carry
				// over.
				for (int i = 73; i < writePosition - 2; i++)
				{
					if (currentBuffer[i] == 61)
					{
						end = i;
						break;
					}
				}

				writePosition -= end;
				Array.Copy(currentBuffer, end, next, 0, writePosition);
				currentBuffer[end++] = 61;
			}
			else if (writePosition > 0)
			{
				end = writePosition;
				writePosition = 0;
				byte last = currentBuffer[end - 1];

				// Whitespace right before a line break would be lost in transport, so it is
				// rewritten as its escape.
				if (last == 32 || last == 9)
				{
					currentBuffer[end - 1] = 61;
					currentBuffer[end++] = (byte)UpperHexDigits[last >> 4 & 15];
					currentBuffer[end++] = (byte)UpperHexDigits[last & 15];
				}
			}
			else
			{
				end = 0;
			}

			currentBuffer[end++] = 13;
			currentBuffer[end++] = 10;
			OutputStream.WriteBuffer(currentBuffer, 0, end);
			currentBuffer = next;
		}

		/// <summary>
		/// Reads byte by byte. CR followed by LF ends the line through WriteQuotedPrintableLine.
		/// Other bytes are copied when safe or written as uppercase =XX, and more than 76 buffered
		/// bytes forces a soft break. The last partial line is written without CRLF.
		/// </summary>
		internal void EncodeQuotedPrintable()
		{
			int current = InputStream.ReadByte();
			// 10 here means no lookahead byte is pending; after a lone CR, next holds the byte
			// that followed, so it is processed next instead of being lost.
			int next = 10;
			writePosition = 0;

			while (current != -1)
			{
				// A lone CR fails the LF test and falls through to be escaped as =0D.
				if (current == 13)
				{
					if ((next = InputStream.ReadByte()) == 10)
					{
						UpdateProgress();
						WriteQuotedPrintableLine();
						current = InputStream.ReadByte();
						UpdateProgress();
						continue;
					}
				}

				if (IsQuotedPrintableSafe(current))
				{
					currentBuffer[writePosition++] = (byte)current;
				}
				else
				{
					currentBuffer[writePosition++] = 61;
					currentBuffer[writePosition++] = (byte)UpperHexDigits[current >> 4 & 15];
					currentBuffer[writePosition++] = (byte)UpperHexDigits[current & 15];
				}

				if (writePosition > 76)
					WriteQuotedPrintableLine();

				if (next == 10)
					current = InputStream.ReadByte();
				else
					current = next;

				UpdateProgress();
				next = 10;
			}

			if (writePosition > 0)
				OutputStream.WriteBuffer(currentBuffer, 0, writePosition);
		}

		internal void DecodeQuotedPrintable()
		{
			DecodeQuotedPrintableCore(false);
		}

		/// <summary>
		/// Copies bytes until '='. Then "=XX" with hex digits in either case becomes one byte and
		/// "=\r\n" (a soft line break) gives nothing, so "a=\r\nb" gives "ab". A lone '=' at end of
		/// input is dropped. Malformed escapes raise error 1 unless lenient, which writes them
		/// unchanged instead.
		/// </summary>
		internal void DecodeQuotedPrintableCore(bool lenient)
		{
			int current;
			byte[] pair = new byte[2];

			while ((current = InputStream.ReadByte()) != -1)
			{
				UpdateProgress();

				if (current != 61)
				{
					OutputStream.Write(current);
					continue;
				}

				int next;

				// End of input straight after '=' ends decoding quietly.
				if ((next = InputStream.ReadByte()) == -1)
					return;

				UpdateProgress();

				// After "==", CRLF must follow, and the byte after it stands in for the first hex
				// digit of the escape read below. Any other pair, or fewer than two bytes, is
				// error 1; in lenient mode "==" and the pair are written unchanged.
				if (next == 61)
				{
					int count = InputStream.Read(pair);
					UpdateProgress();

					try
					{
						if (count != 2)
							throw new SmtpException(1, "Protocol error.");

						if (pair[0] == 13 && pair[1] == 10)
						{
							if ((next = InputStream.ReadByte()) == -1)
								throw new SmtpException(1, "Protocol error.");

							UpdateProgress();
						}
						else
						{
							throw new SmtpException(1, "Protocol error.");
						}
					}
					catch (SmtpException ex)
					{
						if (lenient && ex.GetErrorCode() == 1)
						{
							OutputStream.Write(current);
							OutputStream.Write(next);
							OutputStream.WriteBuffer(pair, 0, count);
							continue;
						}

						throw;
					}
				}

				pair[0] = (byte)next;

				if ((next = InputStream.ReadByte()) == -1)
					throw new SmtpException(1, "Protocol error.");

				pair[1] = (byte)next;
				UpdateProgress();

				// "=\r\n" is a soft line break and writes nothing.
				if (pair[0] == 13 && pair[1] == 10)
					continue;

				bool firstIsHex = pair[0] >= 48 && pair[0] <= 57 || pair[0] >= 65 && pair[0] <= 70 || pair[0] >= 97 && pair[0] <= 102;
				bool secondIsHex = pair[1] >= 48 && pair[1] <= 57 || pair[1] >= 65 && pair[1] <= 70 || pair[1] >= 97 && pair[1] <= 102;

				if (firstIsHex && secondIsHex)
				{
					// Maps '0'-'9', 'A'-'F' and 'a'-'f' to 0 to 15 by subtracting 48, 55 or 87;
					// "3D" gives 3 << 4 | 13 = 61.
					int value = (byte)((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4 & 240);
					value |= (byte)((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);
					OutputStream.Write(value);
				}
				else if (lenient)
				{
					// In lenient mode a bad escape is written back as '=' and its two bytes.
					OutputStream.Write(CertificateCodec.EncodeAscii("="));
					OutputStream.Write(pair);
				}
				else
				{
					throw new SmtpException(1, "Protocol error.");
				}
			}
		}

		/// <summary>
		/// Hashes the whole underlying InputStream.BaseStream with the algorithm from
		/// ArrayZeroer.CreateHashAlgorithm. The digest is written as hex text when
		/// options.IsComplete is set and as raw bytes otherwise. UpdateProgress is not called, and
		/// every failure is wrapped as SmtpException.
		/// </summary>
		internal void ComputeHash(string algorithm)
		{
			try
			{
				HashAlgorithm hash = ArrayZeroer.CreateHashAlgorithm(algorithm);
				byte[] result = hash.ComputeHash(InputStream.BaseStream);

				if (options.IsComplete)
					OutputStream.Write(ToHexString(result, upperCaseHex));
				else
					OutputStream.Write(result);
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex);
			}
		}

		public void SetUpperCaseHex(bool value)
		{
			upperCaseHex = value;
		}

		/// <summary>
		/// Converts 4096-byte reads to hex text; each byte gives two digits in the case chosen by
		/// upperCaseHex.
		/// </summary>
		private void EncodeHex()
		{
			try
			{
				byte[] buffer = new byte[4096];
				// Twice the read buffer, so a full read always fits and WriteHexChars never
				// clamps.
				byte[] hex = new byte[buffer.Length * 2];
				int count;

				while ((count = InputStream.ReadRange(buffer, 0, buffer.Length)) > 0)
				{
					UpdateProgress();
					count = WriteHexChars(buffer, 0, hex, 0, count, upperCaseHex);
					OutputStream.WriteBuffer(hex, 0, count);
				}
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex);
			}
		}

		public static byte[] ToHexString(byte[] data, bool upperCase)
		{
			return ToHexStringRange(data, 0, data.Length, upperCase);
		}

		/// <summary>
		/// Clamps count to the end of data before sizing the result; 3 bytes from offset 2 of a
		/// 4-byte array become 2 bytes and 4 digits.
		/// </summary>
		public static byte[] ToHexStringRange(byte[] data, int offset, int count, bool upperCase)
		{
			if (offset + count > data.Length)
				count = data.Length - offset;

			byte[] result = new byte[count * 2];
			WriteHexChars(data, offset, result, 0, count, upperCase);
			return result;
		}

		/// <summary>
		/// Clamps count so it fits both the source and the target room. With 5 bytes of target
		/// room, count becomes 2 and 4 is returned. The return value is the number of digits
		/// written.
		/// </summary>
		public static int WriteHexChars(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count, bool upperCase)
		{
			if (sourceOffset + count > source.Length)
				count = source.Length - sourceOffset;

			if (targetOffset + count * 2 > target.Length)
				count = (target.Length - targetOffset) / 2;

			char[] digits = upperCase ? UpperHexDigits : LowerHexDigits;
			int end = sourceOffset + count;

			while (sourceOffset < end)
			{
				byte b = source[sourceOffset];
				target[targetOffset++] = (byte)digits[b >> 4 & 15];
				target[targetOffset++] = (byte)digits[b & 15];
				sourceOffset++;
			}

			return count * 2;
		}

		private void DecodeHex()
		{
			DecodeHexStream(InputStream, OutputStream, this);
		}

		/// <summary>
		/// Decodes a slice of hex text through DecodeHexStream into a fresh AsnWriter and returns
		/// its X() result; passing no codec means no progress reports.
		/// </summary>
		public static byte[] DecodeHexBytes(byte[] data, int offset, int count)
		{
			AsnWriter output = new AsnWriter();
			StreamWrapper2 input = new ByteArrayStream(data, offset, count);

			try
			{
				DecodeHexStream(input, output, null);
				return output.X();
			}
			finally
			{
				try
				{
					output.Flush();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Turns each Read's worth of hex digits into bytes. Any exception, including error 1 for
		/// an odd count, is rewrapped as SmtpException.
		/// </summary>
		public static void DecodeHexStream(StreamWrapper2 source, StreamWrapper2 target, MailCodec codec)
		{
			try
			{
				byte[] buffer = new byte[4096];
				byte[] decoded = new byte[buffer.Length / 2];
				int count;

				while ((count = source.Read(buffer)) > 0)
				{
					// The odd-count check runs per Read, so each read must return whole digit
					// pairs.
					if (count % 2 != 0)
						throw new SmtpException(1, "Invalid HEX-encoded data.");

					if (codec != null)
						codec.UpdateProgress();

					int length = DecodeHexChars(buffer, 0, decoded, 0, count);
					target.WriteBuffer(decoded, 0, length);
				}
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex);
			}
		}

		/// <summary>
		/// Combines each digit pair into one byte with the 48/55/87 rule, the high digit first;
		/// "4a" gives 4 &lt;&lt; 4 | 10 = 74. It returns count / 2 bytes.
		/// </summary>
		private static int DecodeHexChars(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count)
		{
			int written = 0;

			for (int i = 0; i < count; i += 2)
			{
				int value = source[sourceOffset + i];
				target[targetOffset + written] = (byte)((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) << 4 & 240);
				value = source[sourceOffset + i + 1];
				target[targetOffset + written] |= (byte)((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) & 15);
				written++;
			}

			return written;
		}

		/// <summary>
		/// Decodes the two digits at offset into a single byte.
		/// </summary>
		public static byte ReadHexByte(byte[] data, int offset)
		{
			byte[] result = new byte[1];
			DecodeHexChars(data, offset, result, 0, 2);
			return result[0];
		}

		/// <summary>
		/// Buffers all input as text and scans it with an entity flag. After '&amp;', letters,
		/// digits and '#' collect until ';'. Numeric forms such as "&amp;#65;" or "&amp;#x41;"
		/// become the character, and lt, gt, apos, quot and amp in any case become theirs. Any
		/// other name ending in ';' is dropped. The result is encoded with SyncLock.GetBytes.
		/// </summary>
		private void DecodeHtmlEntities()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int count;

			while ((count = InputStream.Read(buffer)) != -1)
			{
				UpdateProgress();
				data.AppendRange(buffer, 0, count);
			}

			string text = CertificateCodec.DecodeAsciiOrLatin(data.ToArray());
			TextBuilder result = new TextBuilder();
			TextBuilder entity = new TextBuilder();
			bool inEntity = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];

				if (inEntity)
				{
					if (c == ';')
					{
						string name = entity.ToString();

						if (name.StartsWith("#", StringComparison.Ordinal))
						{
							string number = CertificateCodec.SubstringFrom(name, 1);
							// An 'x' or 'X' after '#' means hex, parsed with the invariant
							// culture; otherwise ParameterSequence.ParseInt reads the number.
							// int.Parse throws on bad hex, which ends the method.
							int codePoint = (number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? int.Parse(number.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture) : ParameterSequence.ParseInt(number, 274, 282));
							result.Append(FromCodePoint(codePoint));
						}
						else if (CertificateCodec.EqualsIgnoreCase(name, "lt"))
						{
							result.Append('<');
						}
						else if (CertificateCodec.EqualsIgnoreCase(name, "gt"))
						{
							result.Append('>');
						}
						else if (CertificateCodec.EqualsIgnoreCase(name, "apos"))
						{
							result.Append('\'');
						}
						else if (CertificateCodec.EqualsIgnoreCase(name, "quot"))
						{
							result.Append('"');
						}
						else if (CertificateCodec.EqualsIgnoreCase(name, "amp"))
						{
							result.Append('&');
						}

						inEntity = false;
						entity.ToString(0);
					}
					else if (char.IsLetterOrDigit(c) || c == '#')
					{
						entity.Append(c);
					}
					else
					{
						// A character that cannot be part of an entity writes back the '&' and
						// what was gathered. Another '&' starts a new entity; any other character
						// is written and leaves entity mode.
						result.Append('&');
						result.Append(entity.ToString());
						entity.ToString(0);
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

			// An entity still open at end of input is written back as plain text.
			if (inEntity)
				result.Append("&" + entity.ToString());

			OutputStream.Write(SyncLock.GetBytes(result.ToString()));
		}

		/// <summary>
		/// Buffers input and turns it into text with SyncLock.GetStringFromBytes; a null result
		/// writes nothing. The five markup characters become named entities and every character
		/// above 127 a decimal reference, so "é&lt;" becomes "&amp;#233;&amp;lt;". A valid
		/// surrogate pair becomes one reference, such as "&amp;#128512;".
		/// </summary>
		private void EncodeHtmlEntities()
		{
			ByteBuffer data = new ByteBuffer();
			byte[] buffer = new byte[1000];
			int count;

			while ((count = InputStream.Read(buffer)) != -1)
			{
				UpdateProgress();
				data.AppendRange(buffer, 0, count);
			}

			string text = SyncLock.GetStringFromBytes(data.ToArray());

			if (text == null)
				return;

			TextBuilder result = new TextBuilder(text.Length);

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];

				if (c > 127)
				{
					// A character below 256, or the last character, cannot start a surrogate pair
					// and is referenced by its own code.
					if (c < 256 || i >= text.Length - 1)
					{
						result.Append("&#" + (int)c + ";");
					}
					else
					{
						char low = text[i + 1];

						if (char.IsSurrogatePair(c, low))
						{
							result.Append("&#" + ToCodePoint(c, low) + ";");
							i++;
						}
						else
						{
							result.Append("&#" + (int)c + ";");
						}
					}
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

			OutputStream.Write(CertificateCodec.EncodeDefault(result.ToString()));
		}

		private static int ToCodePoint(char high, char low)
		{
			return char.ConvertToUtf32(high, low);
		}

		private static string FromCodePoint(int codePoint)
		{
			return OtherName.FormatErrorMessage(codePoint, 603, 548);
		}

		/// <summary>
		/// Converts input in 2 KB chunks from the encoding DsaKeySpec.GetEncoding returns into the
		/// default encoding. QuadeRix.MultiFormatCodec.CompleteUtf8Length gives how much of each
		/// chunk to convert, and the bytes after it carry over to the front for the next read.
		/// </summary>
		private void DecodeCharset()
		{
			byte[] buffer = new byte[2048];
			int count;
			int kept = 0;

			while ((count = InputStream.ReadRange(buffer, kept, buffer.Length - kept)) > 0)
			{
				UpdateProgress();
				count += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, count);
				byte[] converted = Encoding.Convert(DsaKeySpec.GetEncoding(968, 'Ϛ'), CertificateCodec.DefaultEncoding(), buffer, 0, end);
				OutputStream.WriteBuffer(converted, 0, converted.Length);
				// With 2048 bytes in hand and a boundary at 2046, 2 bytes carry over and the next
				// read asks for 2046.
				kept = count - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}

			// Bytes still carried at end of input are converted as they are.
			if (kept > 0)
			{
				byte[] converted = Encoding.Convert(DsaKeySpec.GetEncoding(968, 'Ϛ'), CertificateCodec.DefaultEncoding(), buffer, 0, kept);
				OutputStream.WriteBuffer(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Same chunked loop as DecodeCharset in the other direction: from the default encoding
		/// into the one DsaKeySpec.GetEncoding returns for these arguments.
		/// </summary>
		private void EncodeCharset()
		{
			byte[] buffer = new byte[2048];
			int count;
			int kept = 0;

			while ((count = InputStream.ReadRange(buffer, kept, buffer.Length - kept)) > 0)
			{
				UpdateProgress();
				count += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, count);
				byte[] converted = Encoding.Convert(CertificateCodec.DefaultEncoding(), DsaKeySpec.GetEncoding(180, '¦'), buffer, 0, end);
				OutputStream.WriteBuffer(converted, 0, converted.Length);
				kept = count - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}

			if (kept > 0)
			{
				byte[] converted = Encoding.Convert(CertificateCodec.DefaultEncoding(), DsaKeySpec.GetEncoding(180, '¦'), buffer, 0, kept);
				OutputStream.WriteBuffer(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Decodes UTF-7 style text. Bytes outside a run are copied, and a marker ('+', or '&amp;'
		/// in the modified form) starts a run of base64. '-', '=' or any byte outside the alphabet
		/// ends it, and the run is decoded as big-endian 16-bit units, with "+-" standing for the
		/// marker itself. With text given, it returns the decoded string; with null it streams
		/// InputStream to OutputStream and returns "".
		/// </summary>
		internal string DecodeModifiedUtf7(string text)
		{
			byte[] markers = new byte[] { 43, 45 };

			// options.IsDirty selects the modified form: '&' opens a run and ',' stands for '/'
			// inside it.
			if (options.IsDirty)
				markers[0] = 38;

			TextBuilder result = new TextBuilder();
			ByteBuffer encoded = new ByteBuffer();
			bool inBase64 = false;
			AsnWriter decoder = new AsnWriter();
			StreamWrapper2 source = InputStream;
			bool toStream = true;

			if (text != null)
			{
				toStream = false;
				source = new ByteArrayStream(CertificateCodec.EncodeDefault(text));
			}

			while (true)
			{
				if (toStream)
					UpdateProgress();

				int value = source.ReadByte();

				if (value < 0)
					return result.ToString();

				// Only the low seven bits are used, so the byte 0xAB is read as 0x2B ('+').
				byte b = (byte)(value & 127);

				if (!inBase64 && b == markers[0])
				{
					inBase64 = true;
					encoded.Reset();
				}
				else if (inBase64 && (b == markers[1] || Base64Decode[b] < 0 || b == 61) && !(options.IsDirty && b == 44))
				{
					inBase64 = false;

					if (encoded.Count() == 0)
					{
						if (toStream)
							OutputStream.Write(markers[0]);
						else
							result.Append((char)(markers[0] & 255));
					}
					else
					{
						// Pads the run to a multiple of four for the standard decoder: "AGE"
						// becomes "AGE=", which gives the bytes 0x00 0x61 and so the character
						// 'a'.
						while (encoded.Count() % 4 != 0)
							encoded.AppendInt32(61);

						StreamWrapper2 chunk = new ByteArrayStream(encoded.ToArray());
						decoder.D();
						DecodeBase64Stream(chunk, decoder, false);
						byte[] chars = decoder.X();
						TextBuilder segment = new TextBuilder();

						// Each pair of decoded bytes forms one UTF-16 unit, high byte first.
						for (int i = 0; i < chars.Length; i += 2)
							segment.Append((char)((chars[i] & 255) << 8 | chars[i + 1] & 255));

						if (toStream)
							OutputStream.Write(CertificateCodec.EncodeDefault(segment.ToString()));
						else
							result.Append(segment.ToString());
					}

					// A run ended by a character outside base64 keeps that character.
					if (b != markers[1])
					{
						if (toStream)
							OutputStream.Write(b);
						else
							result.Append((char)(b & 255));
					}
				}
				else if (!inBase64)
				{
					if (toStream)
						OutputStream.Write(b);
					else
						result.Append((char)(b & 255));
				}
				else
				{
					if (options.IsDirty && b == 44)
						b = 47;

					encoded.AppendInt32(b);
				}
			}
		}

		/// <summary>
		/// Encodes text as UTF-7 style runs. Characters that cannot be written directly are
		/// gathered as big-endian byte pairs, and the next direct character flushes them through
		/// EncodeUtf7Segment. The marker is written as marker plus '-', so "+" becomes "+-". With
		/// text given it returns the encoded string; with null it reads all input, streams the
		/// result and returns "".
		/// </summary>
		internal string EncodeModifiedUtf7(string text)
		{
			ByteBuffer data = new ByteBuffer();
			ByteBuffer result = new ByteBuffer();
			bool toStream;

			if (text != null)
			{
				toStream = false;
			}
			else
			{
				byte[] buffer = new byte[1000];
				int count;

				while ((count = InputStream.Read(buffer)) != -1)
				{
					UpdateProgress();
					data.AppendRange(buffer, 0, count);
				}

				text = SyncLock.GetStringFromBytes(data.ToArray());
				toStream = true;
			}

			if (text == null)
				return result.GetText();

			byte[] markers = new byte[] { 43, 45 };

			if (options.IsDirty)
				markers[0] = 38;

			byte[] pair = new byte[2];
			ByteBuffer pending = new ByteBuffer();

			for (int i = 0; i < text.Length; i++)
			{
				pair[0] = (byte)(text[i] >> 8);
				pair[1] = (byte)text[i];

				// A character above 255 has a non-zero high byte and can never be written
				// directly.
				if (pair[0] != 0)
				{
					pending.Append(pair);
					continue;
				}

				// Pending pairs are flushed before the escaped marker, so character order is kept.
				if (pair[1] == markers[0])
				{
					if (toStream)
					{
						OutputStream.Write(EncodeUtf7Segment(pending, markers));
						OutputStream.Write(markers);
					}
					else
					{
						result.Append(EncodeUtf7Segment(pending, markers));
						result.Append(markers);
					}
					continue;
				}

				// In the modified form every printable ASCII character (32 to 126) is direct.
				if (options.IsDirty)
				{
					if (pair[1] >= 32 && pair[1] <= 126)
					{
						if (toStream)
						{
							OutputStream.Write(EncodeUtf7Segment(pending, markers));
							OutputStream.Write(pair[1]);
						}
						else
						{
							result.Append(EncodeUtf7Segment(pending, markers));
							result.AppendInt32(pair[1] & 255);
						}
						continue;
					}
				}
				else
				{
					// The standard form copies letters, digits, ' ( ) , - . / : ? plus space, tab,
					// CR and LF; everything else goes into a run, so "é" becomes "+AOk-".
					bool direct = pair[1] >= 39 && pair[1] <= 41
						|| pair[1] >= 44 && pair[1] <= 58
						|| pair[1] == 63
						|| pair[1] >= 65 && pair[1] <= 90
						|| pair[1] >= 97 && pair[1] <= 122;

					if (direct || pair[1] == 32 || pair[1] == 9 || pair[1] == 13 || pair[1] == 10)
					{
						if (toStream)
						{
							OutputStream.Write(EncodeUtf7Segment(pending, markers));
							OutputStream.Write(pair[1]);
						}
						else
						{
							result.Append(EncodeUtf7Segment(pending, markers));
							result.AppendInt32(pair[1] & 255);
						}
						continue;
					}
				}

				pending.Append(pair);
			}

			if (toStream)
				OutputStream.Write(EncodeUtf7Segment(pending, markers));
			else
				result.Append(EncodeUtf7Segment(pending, markers));

			return result.GetText();
		}

		/// <summary>
		/// Returns nothing for an empty pending buffer. Otherwise it returns the marker, unpadded
		/// base64 of the pairs and '-', with every '/' turned into ',' in the modified form, and
		/// empties pending. The pair 00 E9 gives "+AOk-".
		/// </summary>
		private byte[] EncodeUtf7Segment(ByteBuffer pending, byte[] markers)
		{
			if (pending == null || pending.Count() <= 0)
				return CodecBase.EmptyBytes;

			StreamWrapper2 source = new ByteArrayStream(pending.ToArray());
			AsnWriter target = new AsnWriter();
			target.Write(markers[0]);
			EncodeBase64Stream(source, target, false, false, false);
			target.Write(markers[1]);
			byte[] encoded = target.X();

			if (options.IsDirty)
			{
				for (int i = 0; i < encoded.Length; i++)
				{
					if (encoded[i] == 47)
						encoded[i] = 44;
				}
			}

			pending.Reset();
			return encoded;
		}

		/// <summary>
		/// Splits options.Name at '-'. "SHA1", "MD5" and "RIPEMD160" use one part, while "SHA" with
		/// exactly one size part picks 224, 256, 384 or 512. A further part gives an output size in
		/// bits: "SHA1-96" writes the first 12 of 20 bytes. options.Buffer is the key, raw bytes
		/// are written, and every failure becomes error 19.
		/// </summary>
		private void ComputeHmac()
		{
			try
			{
				HashAlgorithm hmac = null;
				string[] parts = CertificateCodec.SplitTextIgnoreEmpty(options.Name, "-", true);
				int sizeIndex = 1;

				if (CertificateCodec.EqualsIgnoreCase("SHA1", parts[0]))
				{
					hmac = new HmacSha1(options.Buffer);
				}
				else if (CertificateCodec.EqualsIgnoreCase("MD5", parts[0]))
				{
					hmac = new HmacMd5(options.Buffer);
				}
				else if (CertificateCodec.EqualsIgnoreCase("RIPEMD160", parts[0]))
				{
					hmac = new HmacRipemd160(options.Buffer);
				}
				else if (CertificateCodec.EqualsIgnoreCase("SHA", parts[0]) && parts.Length == 2)
				{
					sizeIndex = 2;

					if (CertificateCodec.EqualsIgnoreCase("224", parts[1]))
						hmac = new HmacSha224(options.Buffer);
					else if (CertificateCodec.EqualsIgnoreCase("256", parts[1]))
						hmac = new HmacSha256(options.Buffer);
					else if (CertificateCodec.EqualsIgnoreCase("384", parts[1]))
						hmac = new HmacSha384(options.Buffer);
					else if (CertificateCodec.EqualsIgnoreCase("512", parts[1]))
						hmac = new HmacSha512(options.Buffer);
				}

				if (hmac == null)
					throw new SmtpException(19, "HMAC algorithm \"" + parts[0] + "\" is not supported.");

				byte[] hash = hmac.ComputeHash(InputStream);
				int length = hash.Length;

				// Truncation only shortens: a size above the MAC length still writes the full MAC.
				if (parts.Length > sizeIndex)
					length = Math.Min(length, ParameterSequence.ParseInt(parts[sizeIndex], 108, 100) / 8);

				OutputStream.WriteBuffer(hash, 0, length);
			}
			catch (Exception ex)
			{
				throw new SmtpException(19, SmtpException.GetMessage(ex));
			}
		}

		private string BuildYencBeginLine(int part, int line, long size, string name)
		{
			TextBuilder builder = new TextBuilder("=ybegin");

			if (part > 0)
				builder.Append(" part=" + part);

			builder.Append(" line=" + line);
			builder.Append(" size=" + size);

			if (name.Length > 0)
				builder.Append(" name=" + name);

			return builder.ToString();
		}

		/// <summary>
		/// The crc32 field appears only when a checksum object is passed, formatted by
		/// LongToBase64Option in the chosen hex case.
		/// </summary>
		private string BuildYencEndLine(long size, Crc32Checksum crc)
		{
			string line = "=yend size=" + size;

			if (crc != null)
				line = line + " crc32=" + CertificateCodec.LongToBase64Option(crc.GetValue(), 4, upperCaseHex);

			return line;
		}

		/// <summary>
		/// States the part as a 1-based inclusive range: begin 0 and size 1000 give "begin=1
		/// end=1000".
		/// </summary>
		private string BuildYencPartLine(long begin, long size)
		{
			return "=ypart begin=" + (begin + 1L) + " end=" + (begin + size);
		}

		/// <summary>
		/// Every part trailer has its own pcrc32; the whole-file crc32 is added only when totalCrc
		/// is passed, which EncodeYenc does for the last part.
		/// </summary>
		private string BuildYencPartEndLine(long part, long size, Crc32Checksum partCrc, Crc32Checksum totalCrc)
		{
			string line = "=yend size=" + size + " part=" + part + " pcrc32=" + CertificateCodec.LongToBase64Option(partCrc.GetValue(), 4, upperCaseHex);

			if (totalCrc != null)
				line = line + " crc32=" + CertificateCodec.LongToBase64Option(totalCrc.GetValue(), 4, upperCaseHex);

			return line;
		}

		/// <summary>
		/// Encodes exactly count input bytes. Each byte gets 42 added modulo 256, and the results
		/// 0, LF, CR and '=' are written as '=' followed by the value plus 64. Lines are flushed
		/// with CRLF once options.Length bytes are held. Both checksums see the raw input bytes,
		/// and running out of input before count throws.
		/// </summary>
		private void EncodeYencData(long count, Crc32Checksum partCrc, Crc32Checksum totalCrc)
		{
			byte[] line = new byte[options.Length + 1];
			int length = 0;

			while (count > 0L)
			{
				int value = InputStream.ReadByte();
				UpdateProgress();

				if (value == -1)
					throw new Exception();

				if (partCrc != null)
					partCrc.UpdateByte(value);

				if (totalCrc != null)
					totalCrc.UpdateByte(value);

				// The byte 214 becomes 0 and is written as "=@"; the byte 19 becomes 61 and is
				// written as "=}".
				byte encoded = (byte)(value + 42);

				if (encoded == 0 || encoded == 10 || encoded == 13 || encoded == 61)
				{
					line[length++] = 61;
					line[length++] = (byte)(encoded + 64);
				}
				else
				{
					line[length++] = encoded;
				}

				if (length >= options.Length)
				{
					OutputStream.WriteBuffer(line, 0, length);
					OutputStream.Write(CodecBase.CrLfBytes);
					length = 0;
				}

				count--;
			}

			if (length > 0)
			{
				OutputStream.WriteBuffer(line, 0, length);
				OutputStream.Write(CodecBase.CrLfBytes);
			}
		}

		/// <summary>
		/// Needs the full input length up front for the size fields. When options.Timestamp is
		/// positive and smaller than the input, it writes parts of that size, each with =ybegin,
		/// =ypart, data and =yend lines; otherwise it writes one =ybegin/data/=yend block. Any
		/// failure is wrapped as SmtpException.
		/// </summary>
		internal void EncodeYenc()
		{
			try
			{
				long total = InputStream.GetRemainingLength();
				Crc32Checksum totalCrc = crcMode == 0 ? null : new Crc32Checksum();

				if (total > options.Timestamp && options.Timestamp > 0L)
				{
					long position = 0L;
					int part = 1;

					while (position < total)
					{
						Crc32Checksum partCrc = new Crc32Checksum();
						OutputStream.Write(SyncLock.GetBytes(BuildYencBeginLine(part, options.Length, total, fileName) + "\r\n"));
						// The last part takes what remains: 2500 bytes with part size 1000 give
						// parts of 1000, 1000 and 500.
						long size = position + options.Timestamp > total ? total - position : options.Timestamp;
						OutputStream.Write(SyncLock.GetBytes(BuildYencPartLine(position, size) + "\r\n"));
						EncodeYencData(size, partCrc, totalCrc);
						string trailer = BuildYencPartEndLine(part, size, partCrc, position + size == total ? totalCrc : null) + "\r\n";
						OutputStream.Write(SyncLock.GetBytes(trailer));
						position += size;
						part++;
					}
				}
				else
				{
					OutputStream.Write(SyncLock.GetBytes(BuildYencBeginLine(0, options.Length, total, fileName) + "\r\n"));
					EncodeYencData(total, null, totalCrc);
					// The single-block trailer is written without a trailing CRLF.
					OutputStream.Write(SyncLock.GetBytes(BuildYencEndLine(total, totalCrc)));
				}
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex);
			}
		}

		private void RequirePrefix(string line, string prefix)
		{
			if (!line.StartsWith(prefix, StringComparison.Ordinal))
				throw new SmtpException(1, "Protocol error. " + prefix + " not found.");
		}

		/// <summary>
		/// Finds key in the line and parses the text up to the next space, else tab, else line end,
		/// as hex through ParseHexLongSafe. It returns the low 32 bits. A missing key and an
		/// unparsable value both raise error 1, with different messages.
		/// </summary>
		private int ReadTrailerValue(string line, string key)
		{
			int index = line.IndexOf(key, StringComparison.Ordinal);

			if (index == -1)
				throw new SmtpException(1, "Protocol error. Trailer line does not contain a " + key + " value.");

			try
			{
				int end = line.IndexOf(" ", index + key.Length, StringComparison.Ordinal);

				if (end == -1)
					end = line.IndexOf("\t", index + key.Length, StringComparison.Ordinal);

				if (end == -1)
					end = line.Length;

				return (int)CertificateCodec.ParseHexLongSafe(CertificateCodec.SubstringRange(line, index + key.Length, end));
			}
			catch (Exception)
			{
				throw new SmtpException(1, "Protocol error. Trailer line contains an invalid " + key + " value.");
			}
		}

		/// <summary>
		/// Both sides are compared as int, so a CRC with its top bit set matches its parsed value.
		/// </summary>
		private void VerifyCrc(string line, string key, Crc32Checksum crc)
		{
			if (ReadTrailerValue(line, key) != (int)crc.GetValue())
				throw new SmtpException(1, "Protocol error. Failed CRC32 verification.");
		}

		/// <summary>
		/// Undoes EncodeYencData: after '=' the next byte minus 64 is taken, and 42 is then
		/// subtracted, so "=}" gives 19 and 'k' (107) gives 65. Each value is written and fed to
		/// both checksums.
		/// </summary>
		private void DecodeYencLine(byte[] line, int length, Crc32Checksum partCrc, Crc32Checksum totalCrc)
		{
			for (int i = 0; i < length; i++)
			{
				int value = line[i] == 61 ? line[++i] - 64 : line[i];

				try
				{
					value -= 42;
					OutputStream.Write(value);
					partCrc.UpdateByte(value);

					if (totalCrc != null)
						totalCrc.UpdateByte(value);
				}
				catch (Exception ex)
				{
					throw new SmtpException(ex);
				}
			}
		}

		/// <summary>
		/// Reads byte by byte, building lines in a 4 KB buffer; CR or LF ends a line and empty
		/// lines are skipped. State 1 expects =ybegin and takes the name, state 2 expects =ypart,
		/// and state 3 decodes data until =yend. At =yend the part CRC is checked when a part field
		/// is present, and decoding returns to state 1, so several blocks may follow. The last
		/// trailer then decides the crc32 check.
		/// </summary>
		internal void DecodeYenc()
		{
			int value;
			int state = 1;
			byte[] line = new byte[4096];
			int length = 0;
			string trailer = null;
			Crc32Checksum partCrc = new Crc32Checksum();
			Crc32Checksum totalCrc = crcMode == 0 ? null : new Crc32Checksum();

			while (true)
			{
				try
				{
					value = InputStream.ReadByte();
					UpdateProgress();
				}
				catch (IOException ex)
				{
					throw new SmtpException(ex);
				}

				if (value == -1)
				{
					// An unterminated last line becomes the trailer; with nothing pending, the
					// last =yend line stays the trailer.
					if (length > 0 || trailer == null)
						trailer = CertificateCodec.DecodeAsciiRange(line, 0, length);
					break;
				}

				if (value != 13 && value != 10)
				{
					line[length++] = (byte)value;
					continue;
				}

				if (length == 0)
					continue;

				string text = CertificateCodec.DecodeAsciiRange(line, 0, length);

				switch (state)
				{
					case 1:
						RequirePrefix(text, "=ybegin ");
						int index = text.IndexOf(" name=", StringComparison.Ordinal);
						fileName = index == -1 ? "" : CertificateCodec.SubstringFrom(text, index + 6);
						// A " part=" field on =ybegin means an =ypart line must come next.
						state = text.IndexOf(" part=", StringComparison.Ordinal) != -1 ? 2 : 3;
						break;

					case 2:
						RequirePrefix(text, "=ypart ");
						state = 3;
						break;

					case 3:
						if (text.StartsWith("=yend ", StringComparison.Ordinal))
						{
							if (text.IndexOf(" part=", StringComparison.Ordinal) != -1)
								VerifyCrc(text, " pcrc32=", partCrc);

							// Each block starts a fresh part checksum; the whole-file checksum
							// keeps running across blocks.
							partCrc = new Crc32Checksum();
							trailer = text;
							state = 1;
						}
						else
						{
							DecodeYencLine(line, length, partCrc, totalCrc);
						}
						break;
				}

				length = 0;
			}

			// crcMode 0 skips the whole-file check; part checks have already run.
			if (crcMode == 0)
				return;

			// In mode 1, a trailer without a readable crc32 skips the check; one that has it is
			// still verified below.
			if (crcMode == 1)
			{
				try
				{
					ReadTrailerValue(trailer, " crc32=");
				}
				catch (Exception)
				{
					return;
				}
			}

			VerifyCrc(trailer, " crc32=", totalCrc);
		}

		/// <summary>
		/// Passes the percent to the listener when one was given to the constructor.
		/// </summary>
		public void NotifyProgress(int percent)
		{
			if (options.Parent != null)
				options.Parent.Report(percent);
		}

		/// <summary>
		/// Standard base64 alphabet, filled by InitializeTables.
		/// </summary>
		private static char[] Base64Chars = new char[64];
		/// <summary>
		/// First 32 entries are the standard base32 alphabet and the last 32 the extended-hex one.
		/// </summary>
		private static char[] Base32Chars = new char[64];
		/// <summary>
		/// Reverse base64 table for bytes below 128; callers check the length before indexing.
		/// </summary>
		private static sbyte[] Base64Decode = new sbyte[128];
		/// <summary>
		/// Two 128-entry halves, standard and extended-hex, chosen by adding 128.
		/// </summary>
		private static sbyte[] Base32Decode = new sbyte[256];
		private static int Base64DecodeLength = Base64Decode.Length;
		private static int Base32DecodeLength = Base32Decode.Length;
		/// <summary>
		/// Digit tables indexed by a 4-bit value; upperCaseHex picks which one hex output uses.
		/// </summary>
		private static char[] LowerHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
		private static char[] UpperHexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
	}
}
