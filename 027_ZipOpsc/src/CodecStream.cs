/*
 * Converts data between raw bytes and text encodings: uuencode, Base64 and its URL-safe form,
 * Base32, quoted-printable, URL escaping, hex, XML entities, yEnc, UTF-7, UTF-8 and ISO-2022-JP.
 * It also computes MD5, SHA1 and HMAC digests. A caller picks a format with SetMode and calls
 * GetUseMasterThread to decode (operation 1) or IsSynchronizeEvents to encode (operation 2);
 * RunOperation then picks the input and output from the configured streams, file paths or memory
 * buffers and runs the format routine. Unless streams or paths are set, decoding reads encodedData
 * into Buffer and encoding reads Buffer into encodedData. Most routines call UpdateProgress, which
 * reports percentages through NotifyProgress.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZipOpsc
{
	/// <summary>
	/// Internal class with common encoding/decoding functionality.
	/// </summary>
	internal sealed class CodecStream : SessionConfiguration
	{
		/// <summary>
		/// Raw key bytes for ComputeHmac. Empty until SetHmacKey is given a non-empty value.
		/// </summary>
		private byte[] hmacKey;
		/// <summary>
		/// Name that ComputeHmac splits on '-', such as "SHA1", "MD5-96" or "SHA-256". Defaults to
		/// "SHA1".
		/// </summary>
		private string hmacAlgorithm;
		/// <summary>
		/// Source of the running operation. RunOperation assigns it and CloseStreams sets it back
		/// to null, so it is only meaningful while an operation runs.
		/// </summary>
		internal ReadStream inputStream;
		/// <summary>
		/// Destination of the running operation. The format routines write to it even though it is
		/// typed as a ReadStream; it has the same lifetime as inputStream.
		/// </summary>
		internal ReadStream outputStream;
		/// <summary>
		/// Multiplier of RetryLimit for the next progress percentage to report. RunOperation resets
		/// it to 1 before each run.
		/// </summary>
		private int progressStep;
		/// <summary>
		/// Format selector read by RunOperation: 0 uu, 1 Base64, 2 quoted-printable, 3 URL, 4
		/// ISO-2022-JP, 5 yEnc, 6 MD5, 7 SHA1, 8 hex, 9 XML, 10 HMAC, 11 UTF-8, 12 UTF-7, 13
		/// Base32, 14 URL-safe Base64.
		/// </summary>
		protected internal int mode;
		/// <summary>
		/// Name written into uu and yEnc headers. Uu decoding replaces it with the name from the
		/// "begin" line, and DecodeYenc replaces it with the "name=" value.
		/// </summary>
		private string fileName;
		/// <summary>
		/// Mode text written after "begin " by EncodeUu. ParseHeader replaces it with the value
		/// read from a decoded header.
		/// </summary>
		private string permissions;
		/// <summary>
		/// Encoded-side memory buffer: the default input when decoding and the in-memory result
		/// when encoding.
		/// </summary>
		private byte[] encodedData;
		/// <summary>
		/// Size limit passed to FileSink when encoded output goes to the CurrentLine path.
		/// </summary>
		private long maxFileSize;
		/// <summary>
		/// Selects which of the two buffers is lineBuffer. FlushQuotedPrintableLine flips it on
		/// each flush.
		/// </summary>
		internal int bufferIndex;
		/// <summary>
		/// Read cursor shared by the uu routines. It is a field rather than a local.
		/// </summary>
		internal int readIndex;
		/// <summary>
		/// Write cursor into lineBuffer. It is a field so that EncodeQuotedPrintable and
		/// FlushQuotedPrintableLine share the current line length.
		/// </summary>
		internal int writeIndex;
		/// <summary>
		/// Two line buffers that quoted-printable encoding alternates between, so the overflow of a
		/// split line can move into the other buffer.
		/// </summary>
		internal byte[][] buffers;
		/// <summary>
		/// A 63-byte window. ParseHeader leaves the first encoded uu line at its start for
		/// DecodeUu, and EncodeUu reads up to 45 raw bytes into it.
		/// </summary>
		internal byte[] blockBuffer;
		/// <summary>
		/// The line being assembled. It always points at one of buffers.
		/// </summary>
		internal byte[] lineBuffer;
		/// <summary>
		/// Whether EncodeBase64 inserts CR LF line breaks. URL-safe Base64 ignores it.
		/// </summary>
		private bool appendNewLine;
		/// <summary>
		/// One flag per character code 32 to 127, indexed by code minus 32. EncodeUrl writes bytes
		/// with a true flag as they are and escapes all others.
		/// </summary>
		internal bool[] plainCharMap;
		/// <summary>
		/// Hex digit case for EncodeUrl and EncodeHex, also passed to PemEncoding.ReadPackedString
		/// for yEnc CRC text. Quoted-printable escapes use upper case whatever this is set to.
		/// </summary>
		private bool upperCaseHex;
		/// <summary>
		/// Holds further options and per-run state that this class reads and writes field by field.
		/// The constructor sets their starting values.
		/// </summary>
		private CodecSettings settings;

		/// <summary>
		/// c becomes the progress receiver only when it implements IIndexedSetter; z goes to the
		/// base constructor.
		/// </summary>
		public CodecStream(object c, object z) : base(z)
		{
			settings = new CodecSettings();
			hmacKey = ConfigurableBase.EmptyBytes;
			hmacAlgorithm = "SHA1";
			// Zero marks the control as idle. RunOperation refuses to start while settings.F is
			// nonzero.
			settings.F = 0;
			inputStream = null;
			outputStream = null;
			// With RetryLimit 1, UpdateProgress reports at every whole percent; 0 turns progress
			// reports off.
			RetryLimit = 1;
			progressStep = 1;
			settings.bw = 0;
			base.IsRecording = true;
			// IsLocked acts as the overwrite permission. When it is false, CreateOutputFile throws
			// if the target already exists.
			IsLocked = false;
			mode = 0;
			fileName = "";
			permissions = "755";
			encodedData = ConfigurableBase.EmptyBytes;
			base.Buffer = ConfigurableBase.EmptyBytes;
			base.CurrentLine = "";
			settings.v = "";
			base.CurrentStream = null;
			NextStream = null;
			base.IsOpen = false;
			settings.n = false;
			IsRunning = false;
			// Base64 line length. EncodeBase64Stream breaks a line when its column count equals
			// this value, which for 76 happens after 19 groups of four characters.
			settings.q = 76;
			base.IsCancelled = false;
			maxFileSize = 0L;
			bufferIndex = 0;
			readIndex = -1;
			writeIndex = -1;
			this.buffers = null;
			blockBuffer = null;
			lineBuffer = null;
			settings.T = 0L;
			// Number of encoded characters per yEnc line before EncodeYencData writes CR LF.
			settings.y = 128;
			// CRC mode read by EncodeYenc and DecodeYenc: 0 keeps no whole-file CRC, 1 checks
			// crc32 only when the trailer carries one, and other values such as this default
			// require it.
			settings.M = 2;
			settings.k = 0;
			base.IsSuspended = false;
			IsFinished = false;
			// Strict Base64 by default: an invalid character that is not whitespace throws code
			// 26.
			settings.W = true;
			settings.J = "";
			base.WorkQueueHandle = null;
			appendNewLine = true;
			plainCharMap = new bool[]
			{
				false, false, false, false, false, false, false, false, false, false, false, false, false, true, true, false,
				true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false,
				false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
				true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true,
				false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
				true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false
			};
			upperCaseHex = false;

			if (c is IIndexedSetter)
				base.WorkQueueHandle = (IIndexedSetter)c;

			// Each line buffer holds 100 bytes. That fits a 63-byte uu line, or a quoted-printable
			// line of up to 76 characters plus an escape, a soft break and CR LF.
			this.buffers = new byte[2][];
			this.buffers[0] = new byte[100];
			this.buffers[1] = new byte[100];
			// A full uu line is 63 bytes: 1 length character, 60 characters for 45 bytes, and CR
			// LF.
			blockBuffer = new byte[63];
			lineBuffer = this.buffers[bufferIndex];

			// Fills the static lookup tables. This runs again on every construction and writes the
			// same values each time.
			InitializeTables();

			// Default extra URL characters, set through the same setter that the
			// URLUnreservedChars property uses.
			SetUrlUnreservedChars("@*");
		}

		#region Control
		/// <summary>
		/// Each branch returns the current value as text when IsFlag() is true; otherwise it stores
		/// the value from Value, AsLong, AsInt or AsBool and the method returns "". Names it does
		/// not know are passed to the base class. Non-string values are turned into text by
		/// TripleTeaEncryptor.ConcatPair with an empty prefix.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigPropertyReader c)
		{
			if (c.MatchesName("MaxFileSize"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", GetDefaultEncodingFlag(), 112, 46) as string;
				SetTotalSize(c.AsLong());
			}
			else if (c.MatchesName("HMACKey"))
			{
				if (c.IsFlag())
					return IsCustomAwtEventQueue();
				SetHmacKey(c.Value());
			}
			else if (c.MatchesName("HMACAlgorithm"))
			{
				if (c.IsFlag())
					return ComputeTimeoutTicks();
				SetHmacAlgorithm(c.Value());
			}
			else if (c.MatchesName("Base64LineLength"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", IsAbsoluteTimeout(), 337, 271) as string;
				SetLineLength(c.AsInt());
			}
			else if (c.MatchesName("Base64LineBreak"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", GetAppendNewLine(), 582, 536) as string;
				SetAppendNewLine(c.AsBool());
			}
			else if (c.MatchesName("UseModifiedUTF7"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", Interrupt(), 710, 664) as string;
				// Modified UTF-7 is kept in IsSuspended. Both UTF-7 routines then use '&' as the
				// shift marker and ',' in place of '/'.
				SetSynchronizeEvents(c.AsBool());
			}
			else if (c.MatchesName("UseExtendedHexBase32"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", InterruptWork(), 431, 497) as string;
				// The extended hex Base32 choice is kept in IsFinished, which the Base32 routines
				// read through InterruptWork.
				SetExtendedHexBase32(c.AsBool());
			}
			else if (c.MatchesName("RequireBase64Chars"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", GetRequireBase64Chars(), 544, 638) as string;
				SetRequireBase64Chars(c.AsBool());
			}
			else if (c.MatchesName("HandleProgress"))
			{
				if (c.IsFlag())
					return TripleTeaEncryptor.ConcatPair<object, object>("", base.IsRecording, 933, 1019) as string;
				// HandleProgress maps directly to IsRecording, which UpdateProgress checks first.
				base.IsRecording = c.AsBool();
			}
			else if (c.MatchesName("URLUnreservedChars"))
			{
				if (c.IsFlag())
					return GetUrlUnreservedChars();
				SetUrlUnreservedChars(c.Value());
			}
			else
				return base.ApplyConfigProperty(c);
			return "";
		}
		#endregion

		#region Common Options

		/// <summary>
		/// Decodes with the current mode: operation 1 in RunOperation.
		/// </summary>
		public void GetUseMasterThread()
		{
			StartOperation(1);
		}

		/// <summary>
		/// Encodes with the current mode: operation 2 in RunOperation.
		/// </summary>
		public void IsSynchronizeEvents()
		{
			StartOperation(2);
		}

		#endregion
		#region HexOps

		public void SetProgressEnabled(bool c)
		{
			base.IsRecording = c;
		}

		/// <summary>
		/// Stores the range that PemEncoding.Slice selects from c in Buffer, which is the encode
		/// input when no file or stream is set.
		/// </summary>
		public void SetResult(byte[] c, int z, int by)
		{
			base.Buffer = PemEncoding.Slice(c, z, by);
		}

		/// <summary>
		/// Returns Buffer, which holds the result of a decode written to memory.
		/// </summary>
		public byte[] GetThreadCulture()
		{
			return base.Buffer;
		}

		/// <summary>
		/// Stores the range that PemEncoding.Slice selects from c in encodedData, which is the
		/// decode input when no stream or path is set.
		/// </summary>
		public void SetDecoded(byte[] c, int z, int by)
		{
			encodedData = PemEncoding.Slice(c, z, by);
		}

		/// <summary>
		/// Returns encodedData, which holds the result of an encode written to memory.
		/// </summary>
		public byte[] GetThreadUICulture()
		{
			return encodedData;
		}

		#endregion
		#region Others

		/// <summary>
		/// The value is not checked here. RunOperation throws code 19 when decoding a mode it
		/// cannot decode, and encoding a mode missing from its switch writes nothing.
		/// </summary>
		public void SetMode(int c)
		{
			mode = c;
		}

		/// <summary>
		/// <p>(Base64) Returns the number of characters in each line.</p>
		/// </summary>
		/// <returns>(Base64) Returns the number of characters in each line.</returns>
		public int IsAbsoluteTimeout()
		{
			return settings.q;
		}

		/// <summary>
		/// <p>(Base64) Sets the number of characters in each line.</p>
		/// </summary>
		/// <param name="c">(Base64) The number of characters in each line.</param>
		public void SetLineLength(int c)
		{
			settings.q = c;
		}
		#endregion
		#region Common

		/// <summary>
		/// Returns maxFileSize, the limit passed to FileSink for split encode output.
		/// </summary>
		public long GetDefaultEncodingFlag()
		{
			return maxFileSize;
		}

		public void SetTotalSize(long c)
		{
			maxFileSize = c;
		}

		#endregion
		#region HexOps

		/// <summary>
		/// Returns the key bytes as text through PemEncoding.DecodeDefault. A key that was set as
		/// "0x" hex comes back as the decoded bytes, not as the hex text.
		/// </summary>
		public string IsCustomAwtEventQueue()
		{
			return PemEncoding.DecodeDefault(hmacKey);
		}

		public void SetHmacKey(string c)
		{
			// When c is null or Bzip2Decoder.l gives 0 for it, the key is reset to empty bytes.
			if (c == null || Bzip2Decoder.l<string>(c, 239, 188) == 0)
			{
				hmacKey = ConfigurableBase.EmptyBytes;
			}
			else
			{
				hmacKey = PemEncoding.EncodeDefault(c);

				// A "0x" or "0X" prefix marks a hex key, and the rest is decoded by
				// DecodeHexBytes. For example, "0x0a0b" becomes the bytes 0x0A and 0x0B. The check
				// requires more than two bytes, so "0x" alone is kept as two literal bytes.
				if (hmacKey.Length > 2 && hmacKey[0] == '0' && (hmacKey[1] == 'x' || hmacKey[1] == 'X'))
				{
					hmacKey = DecodeHexBytes(hmacKey, 2, hmacKey.Length - 2);
				}
			}
		}
		#endregion
		#region Common

		public string ComputeTimeoutTicks()
		{
			return hmacAlgorithm;
		}

		/// <summary>
		/// The name is not checked here. An unsupported name only fails later, when ComputeHmac
		/// throws code 19.
		/// </summary>
		public void SetHmacAlgorithm(string c)
		{
			hmacAlgorithm = c;
		}

		/// <summary>
		/// <p>(Utf8) Specifies whether or not modified UTF-7 encoded data is used.</p>
		/// <p>Modified UTF-7 uses ',' instead of '/' for the base-64 encoding characters.</p>
		/// <p>The default value is '<c>false</c>'.</p>
		/// </summary>
		/// <returns>(Utf8) Returns <c>true</c> if modified UTF-7 encoded data is used, otherwise <c>false</c>.</returns>
		public bool Interrupt()
		{
			return base.IsSuspended;
		}

		/// <summary>
		/// <p>(Utf8) Specifies whether or not modified UTF-7 encoded data is used.</p>
		/// </summary>
		/// <param name="c"><c>true</c> to use modified UTF-7 encoded data, otherwise <c>false</c>.</param>
		public void SetSynchronizeEvents(bool c)
		{
			base.IsSuspended = c;
		}

		#endregion
		#region HexOps

		/// <summary>
		/// <p>(HexBase32) Specifies whether or not extended hex base 32 encoded data is used.</p>
		/// <p>Extended hex base 32 uses [0-9A-V] as characters.</p>
		/// <p>The default value is '<c>false</c>'.</p>
		/// </summary>
		public bool InterruptWork()
		{
			return IsFinished;
		}

		/// <summary>
		/// true makes EncodeBase32 use the second alphabet in base32Chars (offset 32) and
		/// DecodeBase32 use the upper half of base32Values (offset 128).
		/// </summary>
		public void SetExtendedHexBase32(bool c)
		{
			IsFinished = c;
		}

		#endregion
		#region Base64 Ops

		/// <summary>
		/// <p>(Base64) Specifies whether or not an invalid character in Base64 data raises an error.</p>
		/// <p>Whitespace characters are always accepted.</p>
		/// </summary>
		public bool GetRequireBase64Chars()
		{
			return settings.W;
		}

		/// <summary>
		/// false lets DecodeBase64Stream skip characters outside the alphabet instead of throwing.
		/// </summary>
		public void SetRequireBase64Chars(bool c)
		{
			settings.W = c;
		}

		/// <summary>(Base64) Base-64 alphabet.</summary>
		private static char[] base64Chars = new char[64];

		/// <summary>(Base32) Base-32 alphabet followed by the extended hex base-32 alphabet.</summary>
		private static char[] base32Chars = new char[64];

		/// <summary>(Base64) Maps an ASCII character to its 6-bit value; -1 = invalid, 99 = pad.</summary>
		private static sbyte[] base64Values = new sbyte[128];

		/// <summary>(Base32) Maps an ASCII character to its 5-bit value; the upper half holds the extended hex table.</summary>
		private static sbyte[] base32Values = new sbyte[256];

		/// <summary>
		/// Cached as a bound for character lookups: 128 entries.
		/// </summary>
		private static int base64ValuesLength = base64Values.Length;

		/// <summary>
		/// 256 entries: the standard Base32 table in the lower half and the extended hex table in
		/// the upper half.
		/// </summary>
		private static int base32ValuesLength = base32Values.Length;

		private static char[] lowerHexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

		private static char[] upperHexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

		#endregion

		#region Operation

		/// <summary>
		/// Moves length bytes from offset to the front of blockBuffer and passes the free tail, 63
		/// - length bytes at index length, to inputStream.a. Its result is taken as the number of
		/// new bytes, with -1 counted as 0. Returns the kept bytes plus the new ones as text, so a
		/// call with offset 58 and length 5 keeps the last five bytes and appends fresh input after
		/// them.
		/// </summary>
		private string ReadHeaderChunk(int offset, int length)
		{
			ZipUtilities.CopyBlock(blockBuffer, offset, blockBuffer, 0, length);
			int read = inputStream.a(blockBuffer, length, 63 - length);
			if (read == -1)
				read = 0;
			return PemEncoding.DecodeSafeRange(blockBuffer, 0, read + length);
		}

		/// <summary>
		/// State 1 searches for "begin ", state 2 reads the mode up to a space, and state 3
		/// collects the file name up to a newline. blockBuffer is the only input window throughout.
		/// </summary>
		internal string ParseHeader()
		{
			TextBuilder name = null;
			int index, remaining;
			int state = 1;
			string chunk = ReadHeaderChunk(0, 0);
			while (true)
			{
				switch (state)
				{
					case 1:
						// Everything after the six characters of "begin " is shifted to the front
						// and topped up, so state 2 sees the mode text at position 0.
						if ((index = Utilities.CompareStrings<string, string>(chunk, "begin ", 579, 576)) != -1)
						{
							state = 2;
							remaining = Bzip2Decoder.l<string>(chunk, 541, 590) - (index + 6);
							chunk = ReadHeaderChunk(index + 6, remaining);
						}
						else
						{
							// The last five characters are kept because a "begin " split across
							// two reads could start within them. If the refill still yields only
							// those five characters, no input is left and the header is missing.
							chunk = ReadHeaderChunk(Bzip2Decoder.l<string>(chunk, 367, 316) - 5, 5);
							if (Bzip2Decoder.l<string>(chunk, 230, 181) == 5)
								throw new ZipException(1, "Protocol error.");
						}
						break;
					case 2:
						if ((index = Utilities.CompareStrings<string, string>(chunk, " ", 142, 141)) != -1)
						{
							permissions = PemEncoding.SubstringRange(chunk, 0, index);
							state = 3;
							remaining = Bzip2Decoder.l<string>(chunk, 560, 611) - (index + 1);
							name = new TextBuilder();
							chunk = ReadHeaderChunk(index + 1, remaining);
						}
						else
						{
							// Without a space the parser goes back to searching for "begin " in
							// the same text.
							state = 1;
						}
						break;
					case 3:
						if ((index = Utilities.CompareStrings<string, string>(chunk, "\n", 238, 237)) != -1)
						{
							remaining = Bzip2Decoder.l<string>(chunk, 667, 712) - (index + 1);
							// The return value is discarded. The call matters because it leaves
							// blockBuffer starting at the first byte after the header line, the
							// length character that DecodeUu reads from blockBuffer[0].
							ReadHeaderChunk(index + 1, remaining);
							// A CR right before the LF is dropped from the name, so "begin 644
							// a.txt\r\n" gives "a.txt".
							if (Utilities.CompareStrings<string, string>(chunk, "\r\n", 238, 237) + 1 == index)
								index--;
							chunk = PathHelper.F<string, string>(name.ToText(), PemEncoding.SubstringRange(chunk, 0, index), 593, 566);
							chunk = GetHeaderFileName(chunk);
							// When the existing fileName matches ConfigurableBase.BackslashText
							// under EncodingGuard.CompareStrings, the parsed name is appended to
							// it instead of replacing it.
							if (EncodingGuard.CompareStrings<string, string>(fileName, ConfigurableBase.BackslashText, 335, '\u0145'))
								fileName = PathHelper.F<string, string>(fileName, chunk, 378, 285);
							else
								fileName = chunk;
							return fileName;
						}
						// No newline yet: every character except the last goes into the name, and
						// the last is kept so that a CR at the end of the chunk can still pair
						// with the following LF.
						int chunkLength = Bzip2Decoder.l<string>(chunk, 249, 170);
						name.Append(PemEncoding.SubstringRange(chunk, 0, chunkLength - 1));
						chunk = ReadHeaderChunk(chunkLength - 1, 1);
						// A single character coming back means nothing new was read, so the name
						// line never ends.
						if (chunk.Length == 1)
							throw new ZipException(1, "Protocol error.");
						break;
				}
			}
		}

		/// <summary>
		/// Keeps only the text after the last '/', '\\' or ':': "x/y\\z.txt" gives "z.txt" and
		/// "C:a" gives "a". A bare "." or ".." becomes an empty name.
		/// </summary>
		private static string GetHeaderFileName(string name)
		{
			int index = name.LastIndexOfAny(new char[] { '/', '\\', ':' });
			if (index != -1)
				name = name.Substring(index + 1);
			if (name == "." || name == "..")
				return "";
			return name;
		}

		private void CreateOutputFile(string path)
		{
			FileEntry file = new FileEntry(path);
			// Code 8 is raised when overwriting is off and the file is already there.
			if (!IsLocked && file.Exists())
				throw new ZipException(8, EncodingGuard.ConcatStrings<string, string, string>("File \"", path, "\" exists and Overwrite is set to false.", 364, 319));
			// TryCreateDirectory is called on the entry only when the file does not exist yet.
			if (!file.Exists())
				file.TryCreateDirectory();
			try
			{
				// An IOException here is reported as code 4 (cannot open) if the file exists, and
				// code 3 (cannot create) otherwise.
				outputStream = (ReadStream)(Stream)new PassthroughStream(new ConstantTableC(path));
			}
			catch (IOException)
			{
				if (file.Exists())
					throw new ZipException(4, EncodingGuard.ConcatStrings<string, string, string>("Cannot open file \"", path, "\".", 941, 1022));
				throw new ZipException(3, "Cannot create file \"" + path + "\".");
			}
		}

		private void CreateSplitOutput(string path)
		{
			// The split sink receives the size limit and the overwrite flag. After encoding,
			// settings.k takes FileSink.A()'s result.
			outputStream = new FileSink(path, maxFileSize, IsLocked);
		}

		/// <summary>
		/// Only streams this class made are passed to r(): IsOpen marks an input it created and
		/// settings.n marks an output it created. Caller-supplied CurrentStream and NextStream are
		/// left as they are. IOExceptions are ignored so the second call still happens, and both
		/// fields are cleared.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (base.IsOpen && inputStream != null)
					inputStream.r();
			}
			catch (IOException)
			{
			}
			try
			{
				if (settings.n && outputStream != null)
					outputStream.r();
			}
			catch (IOException)
			{
			}
			inputStream = null;
			outputStream = null;
		}

		/// <summary>
		/// c is 1 to decode or 2 to encode. Any other value runs neither branch, but still claims
		/// and releases the busy flag.
		/// </summary>
		public void StartOperation(int c)
		{
			RunOperation(c);
		}

		private void RunOperation(int operation)
		{
			object syncRoot;
			// The busy check and the claim of settings.F both sit between OutWindow.LockObject and
			// TypeLookup.l on SyncRoot. Another call while an operation holds F throws code 9.
			OutWindow.LockObject<object>(syncRoot = ((ConfigurableBase)this).SyncRoot, 16, 102);
			try
			{
				if (settings.F != 0)
					throw new ZipException(9, "Control is busy.");
				settings.F = operation;
			}
			finally
			{
				TypeLookup.l<object>(syncRoot, 590, '\u0265');
			}

			// Sends an initial 0 to the progress receiver when progress steps are enabled.
			if (RetryLimit != 0)
				NotifyProgress(0);
			progressStep = 1;
			try
			{
				try
				{
					// Streams set by the caller take priority; a null here makes the code below
					// open a default source or sink.
					inputStream = base.CurrentStream;
					outputStream = NextStream;
					// Ownership flags are cleared on every run so that CloseStreams only touches
					// what this run opened.
					settings.n = false;
					base.IsOpen = false;
					switch (operation)
					{
						case 1:
							if (inputStream == null)
							{
								// Decode input is a RuntimeProbe over the CurrentLine path when
								// that is set, and otherwise the in-memory encodedData.
								if (Bzip2Decoder.l<string>(base.CurrentLine, 768, 851) > 0)
									inputStream = new RuntimeProbe(base.CurrentLine);
								else
									inputStream = new MemoryStreamReader(encodedData);
								base.IsOpen = true;
							}
							// The uu header is parsed before the output is chosen, so the name in
							// the header can choose the output file.
							if (mode == 0)
								fileName = ParseHeader();
							if (outputStream == null)
							{
								// Decode output goes, in order of preference, to the settings.v
								// path, then to the uu header name, then to memory.
								if (Bzip2Decoder.l<string>(settings.v, 49, 98) > 0)
								{
									CreateOutputFile(settings.v);
									IsRunning = true;
								}
								else if (mode == 0 && Bzip2Decoder.l<string>(fileName, 28, 79) > 0)
								{
									CreateOutputFile(fileName);
									IsRunning = true;
								}
								else
								{
									outputStream = new ByteStreamBuffer();
								}
								settings.n = true;
							}
							if (RetryLimit != 0)
							{
								try
								{
									// The starting total for percentages. If the call throws,
									// message 20 is written and a zero total turns progress off
									// for this run.
									settings.bw = inputStream.f();
								}
								catch (Exception)
								{
									WriteMessage(20, "The specified stream does not support Available().");
									settings.bw = 0;
								}
							}
							// Modes 6, 7 and 10 are digests and have no decoding, so they fall to
							// code 19. Mode 12 calls EncodeModifiedUtf7, which decodes UTF-7.
							switch (mode)
							{
								case 0:
									DecodeUu();
									break;
								case 1:
									DecodeBase64Lenient();
									break;
								case 2:
									DecodeQuotedPrintable();
									break;
								case 3:
									DecodeUrl();
									break;
								case 4:
									ConvertFromIso2022Jp();
									break;
								case 5:
									DecodeYenc();
									break;
								case 8:
									DecodeHex();
									break;
								case 9:
									DecodeXml();
									break;
								case 11:
									ConvertFromUtf8();
									break;
								case 12:
									EncodeModifiedUtf7(null);
									break;
								case 13:
									DecodeBase32();
									break;
								case 14:
									DecodeBase64();
									break;
								default:
									throw new ZipException(19, "The current format does not support decoding.");
							}
							if (inputStream is RuntimeProbe)
								settings.k = ((RuntimeProbe)inputStream).x();
							if (outputStream is ByteStreamBuffer)
								base.Buffer = ((ByteStreamBuffer)outputStream).ToArray();
							break;
						case 2:
							if (inputStream == null)
							{
								// Encode input is the settings.v file if it exists, and otherwise
								// the in-memory Buffer.
								if (new FileEntry(settings.v).Exists())
								{
									try
									{
										inputStream = (ReadStream)(Stream)new ForwardingStream(new FileStreamOpener(settings.v));
									}
									catch (FileNotFoundException)
									{
										throw new ZipException(4, EncodingGuard.ConcatStrings<string, string, string>("Cannot open file \"", settings.v, "\".", 313, 362));
									}
								}
								else
								{
									inputStream = new MemoryStreamReader(base.Buffer);
								}
								base.IsOpen = true;
							}
							if (outputStream == null)
							{
								if (Bzip2Decoder.l<string>(base.CurrentLine, 365, 318) > 0)
								{
									// settings.k is cleared before a split file output is created
									// at the CurrentLine path.
									settings.k = 0;
									CreateSplitOutput(base.CurrentLine);
									IsRunning = true;
								}
								else
								{
									outputStream = new ByteStreamBuffer();
								}
								settings.n = true;
							}
							if (RetryLimit != 0)
							{
								try
								{
									settings.bw = inputStream.f();
								}
								catch (Exception)
								{
									WriteMessage(20, "The specified stream does not support Available().");
									settings.bw = 0;
								}
							}
							switch (mode)
							{
								case 0:
									// Uu output needs a name for its header. File output falls
									// back to the CurrentLine path, while memory output without a
									// fileName raises code 7.
									if (IsRunning && Bzip2Decoder.l<string>(fileName, 538, 585) == 0)
										fileName = base.CurrentLine;
									else if (!IsRunning && Bzip2Decoder.l<string>(fileName, 812, 895) == 0)
										throw new ZipException(7, "No FileName is provided.");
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
									ConvertToIso2022Jp();
									break;
								case 6:
									// The digest modes (6 MD5, 7 SHA1, 10 HMAC) exist only on the
									// encode side.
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
									EncodeXml();
									break;
								case 10:
									ComputeHmac();
									break;
								case 11:
									ConvertToUtf8();
									break;
								case 12:
									// Mode 12 calls DecodeModifiedUtf7, which encodes text into
									// UTF-7.
									DecodeModifiedUtf7(null);
									break;
								case 13:
									EncodeBase32();
									break;
								case 14:
									EncodeBase64Url();
									break;
							}
							if (outputStream is FileSink)
								settings.k = ((FileSink)outputStream).A();
							if (outputStream is ByteStreamBuffer)
								encodedData = ((ByteStreamBuffer)outputStream).ToArray();
							break;
					}
				}
				catch (IOException ex)
				{
					// Only IOExceptions are converted here; ZipExceptions and other exceptions
					// pass through unchanged.
					throw new ZipException(ex);
				}
			}
			finally
			{
				// This runs even when the operation fails, so streams are released and the control
				// becomes idle again for the next call.
				CloseStreams();
				settings.F = 0;
				IsRunning = false;
			}
		}

		/// <summary>
		/// The percentage comes from how far inputStream.f() has fallen since the start total
		/// settings.bw. Each multiple of RetryLimit that has been crossed is reported once. For
		/// example, with RetryLimit 10, a total of 1000 and 650 left, the value is 35%: the method
		/// reports 10, 20 and 30, and progressStep becomes 4.
		/// </summary>
		private void UpdateProgress()
		{
			if (base.IsRecording && RetryLimit != 0 && settings.bw != 0)
			{
				try
				{
					int percent = (settings.bw - inputStream.f()) * 100 / settings.bw;
					while (percent >= RetryLimit * progressStep)
					{
						NotifyProgress(RetryLimit * progressStep);
						progressStep++;
					}
				}
				catch (IOException)
				{
					// A read failure while measuring progress is reported as code 5.
					throw new ZipException(5, "Cannot read from input stream.");
				}
			}
		}

		internal void InitializeTables()
		{
			const string base64Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
			const string base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ2345670123456789ABCDEFGHIJKLMNOPQRSTUV";

			for (int i = 0; i < 64; i++)
				base64Chars[i] = base64Alphabet[i];
			// Entries up to 'z' start at -1 (invalid) before the alphabet positions are filled in.
			// '=' gets 99, the padding marker the decoders test for.
			for (int i = 0; i <= 'z'; i++)
				base64Values[i] = -1;
			for (int i = 0; i < 64; i++)
				base64Values[base64Alphabet[i]] = (sbyte)i;
			base64Values['='] = 99;

			// base32Chars holds both alphabets one after the other; EncodeBase32 adds 32 to reach
			// the extended hex one.
			for (int i = 0; i < 64; i++)
				base32Chars[i] = base32Alphabet[i];
			for (int i = 0; i < base32Values.Length; i++)
				base32Values[i] = -1;
			// Standard values are stored at the character code and extended hex values at 128 plus
			// the code. For example, '2' maps to 26 in the lower half, and 'A' maps to 10 in the
			// upper half.
			for (int i = 0; i < 32; i++)
			{
				base32Values[base32Alphabet[i]] = (sbyte)i;
				base32Values[128 + base32Alphabet[32 + i]] = (sbyte)i;
			}
			base32Values['='] = 99;
			base32Values[128 + '='] = 99;
		}

		#endregion

		#region Base64 Ops

		public bool GetAppendNewLine()
		{
			return appendNewLine;
		}

		public void SetAppendNewLine(bool c)
		{
			appendNewLine = c;
		}

		/// <summary>
		/// URL-safe Base64 writes '-' and '_' for 62 and 63 and adds no padding. Line breaks are
		/// off whatever appendNewLine says, because EncodeBase64Stream wraps only when urlSafe is
		/// false.
		/// </summary>
		internal void EncodeBase64Url()
		{
			EncodeBase64Stream(inputStream, outputStream, appendNewLine, false, true);
		}

		internal void EncodeBase64()
		{
			EncodeBase64Stream(inputStream, outputStream, appendNewLine, true, false);
		}

		private static char GetBase64Char(int index, bool urlSafe)
		{
			if (urlSafe)
			{
				if (index == 62)
					return '-';
				if (index == 63)
					return '_';
			}
			return base64Chars[index];
		}

		/// <summary>
		/// Switches on the result of source.y: 1, 2 or 3 selects how many bytes of block form the
		/// group, and -1 ends the output. For example, "Ma" (0x4D 0x61) gives "TWE=" with padding,
		/// or "TWE" without it.
		/// </summary>
		private void EncodeBase64Stream(ReadStream source, ReadStream target, bool wrapLines, bool pad, bool urlSafe)
		{
			byte[] block = new byte[3];
			int column = 0;
			while (true)
			{
				int read = source.y(block);
				// Progress is reported only for the operation's own streams. The UTF-7 helper
				// calls this method with memory streams.
				if (source == inputStream && target == outputStream)
					UpdateProgress();
				switch (read)
				{
					case -1:
						return;
					case 1:
						target.D(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.D(GetBase64Char(block[0] << 4 & 48, urlSafe));
						if (pad && !urlSafe)
						{
							target.D('=');
							target.D('=');
						}
						break;
					case 2:
						target.D(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.D(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						target.D(GetBase64Char(block[1] << 2 & 60, urlSafe));
						if (pad && !urlSafe)
						{
							target.D('=');
						}
						break;
					case 3:
						target.D(GetBase64Char(block[0] >> 2 & 63, urlSafe));
						target.D(GetBase64Char((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						target.D(GetBase64Char((block[1] << 2 & 60) + (block[2] >> 6 & 3), urlSafe));
						target.D(GetBase64Char(block[2] & 63, urlSafe));
						break;
				}
				// The column grows by 4 for every group, including a short final one, and CR LF is
				// written when it equals settings.q.
				if (wrapLines && !urlSafe)
				{
					column += 4;
					if (column == settings.q)
					{
						target.D(ConfigurableBase.CarriageReturnByte);
						target.D(ConfigurableBase.LineFeedByte);
						column = 0;
					}
				}
			}
		}

		internal void DecodeBase64()
		{
			// Mode 14: '-' and '_' are accepted, and a final group without padding is completed.
			DecodeBase64Stream(inputStream, outputStream, true);
		}

		internal void DecodeBase64Lenient()
		{
			// Mode 1: standard alphabet only, and a final group that is incomplete and unpadded is
			// dropped.
			DecodeBase64Stream(inputStream, outputStream, false);
		}

		/// <summary>
		/// Reads in chunks of 64 KiB and gathers four sextet values at a time. Whitespace is always
		/// skipped; other unknown characters are skipped unless RequireBase64Chars is true.
		/// </summary>
		private void DecodeBase64Stream(ReadStream source, ReadStream target, bool urlSafe)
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
						count = source.y(buffer);
					}
					if (source == inputStream && target == outputStream)
						UpdateProgress();
					if (count <= 0)
					{
						// At the end of input, a partial group is padded with 99 only in URL-safe
						// mode, so "TWE" still decodes to "Ma"; otherwise the method returns.
						if (!urlSafe || filled == 0)
							return;
						while (filled < 4)
							quad[filled++] = 99;
						break;
					}
					int ch = buffer[pos++];
					// '=' is in base64Values as 99, so padding fills quad slots like an ordinary
					// value.
					if (ch < base64ValuesLength && base64Values[ch] >= 0)
					{
						quad[filled++] = base64Values[ch];
					}
					else if (urlSafe && (ch == '-' || ch == '_'))
					{
						quad[filled++] = (sbyte)(ch == '-' ? 62 : 63);
					}
					else if (GetRequireBase64Chars() && ch != '\r' && ch != '\n' && ch != ' ' && ch != '\t')
					{
						throw new ZipException(26, "Invalid character in base64 data.");
					}
				}
				// Padding sets the byte count: "xx==" gives 1, "xxx=" gives 2 and no padding gives
				// 3. For example, "TWE=" gives 0x4D 0x61.
				int outCount = quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3;
				switch (outCount)
				{
					case 1:
						target.D((quad[0] << 2 | quad[1] >> 4) & 255);
						break;
					case 2:
						target.D((quad[0] << 2 | quad[1] >> 4) & 255);
						target.D((quad[1] << 4 | quad[2] >> 2) & 255);
						break;
					case 3:
						target.D((quad[0] << 2 | quad[1] >> 4) & 255);
						target.D((quad[1] << 4 | quad[2] >> 2) & 255);
						target.D((quad[2] << 6 | (byte)quad[3]) & 255);
						break;
				}
				// A negative count appears only here, after the padded final group, and ends the
				// loop.
				if (count < 0)
					return;
			}
		}

		#endregion
		#region Base32 Ops

		/// <summary>
		/// Turns every 5 bytes into 8 characters and fills a short final group with '='. For
		/// example, "f" (0x66) gives "MY======".
		/// </summary>
		internal void EncodeBase32()
		{
			byte[] block = new byte[5];
			int offset = InterruptWork() ? 32 : 0;
			while (true)
			{
				int read = inputStream.y(block);
				UpdateProgress();
				switch (read)
				{
					case -1:
						return;
					case 1:
						outputStream.D(base32Chars[(block[0] >> 3 & 31) + offset]);
						outputStream.D(base32Chars[(block[0] << 2 & 28) + offset]);
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						break;
					case 2:
						outputStream.D(base32Chars[(block[0] >> 3 & 31) + offset]);
						outputStream.D(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
						outputStream.D(base32Chars[(block[1] >> 1 & 31) + offset]);
						outputStream.D(base32Chars[(block[1] << 4 & 16) + offset]);
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						break;
					case 3:
						outputStream.D(base32Chars[(block[0] >> 3 & 31) + offset]);
						outputStream.D(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
						outputStream.D(base32Chars[(block[1] >> 1 & 31) + offset]);
						outputStream.D(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
						outputStream.D(base32Chars[(block[2] << 1 & 30) + offset]);
						outputStream.D('=');
						outputStream.D('=');
						outputStream.D('=');
						break;
					case 4:
						outputStream.D(base32Chars[(block[0] >> 3 & 31) + offset]);
						outputStream.D(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
						outputStream.D(base32Chars[(block[1] >> 1 & 31) + offset]);
						outputStream.D(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
						outputStream.D(base32Chars[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
						outputStream.D(base32Chars[(block[3] >> 2 & 31) + offset]);
						outputStream.D(base32Chars[(block[3] << 3 & 24) + offset]);
						outputStream.D('=');
						break;
					case 5:
						outputStream.D(base32Chars[(block[0] >> 3 & 31) + offset]);
						outputStream.D(base32Chars[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
						outputStream.D(base32Chars[(block[1] >> 1 & 31) + offset]);
						outputStream.D(base32Chars[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
						outputStream.D(base32Chars[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
						outputStream.D(base32Chars[(block[3] >> 2 & 31) + offset]);
						outputStream.D(base32Chars[(block[3] << 3 & 24) + (block[4] >> 5 & 7) + offset]);
						outputStream.D(base32Chars[(block[4] & 31) + offset]);
						break;
				}
			}
		}

		/// <summary>
		/// Gathers 8 values at a time and silently skips any character that is not in the active
		/// table, including whitespace and codes of 128 or more. Input that ends in the middle of a
		/// group discards that group.
		/// </summary>
		internal void DecodeBase32()
		{
			sbyte[] group = new sbyte[8];
			int offset = InterruptWork() ? 128 : 0;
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
						count = inputStream.y(buffer);
					}
					UpdateProgress();
					if (count <= 0)
						return;
					int ch = buffer[pos++];
					if (ch < base32ValuesLength / 2 && base32Values[ch + offset] >= 0)
						group[filled++] = base32Values[offset + ch];
				}
				// Trailing 99s (padding) are dropped, and the remaining count maps to bytes: 2→1,
				// 4→2, 5→3, 7→4, 8→5. For example, "MY======" leaves M=12 and Y=24, which gives
				// (96 | 6) = 0x66 'f'. Other counts write nothing.
				int length = 8;
				while (group[length - 1] == 99)
					length--;
				switch (length)
				{
					case 2:
						outputStream.D((group[0] << 3 | group[1] >> 2) & 255);
						break;
					case 4:
						outputStream.D((group[0] << 3 | group[1] >> 2) & 255);
						outputStream.D((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						break;
					case 5:
						outputStream.D((group[0] << 3 | group[1] >> 2) & 255);
						outputStream.D((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						outputStream.D((group[3] << 4 | group[4] >> 1) & 255);
						break;
					case 7:
						outputStream.D((group[0] << 3 | group[1] >> 2) & 255);
						outputStream.D((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						outputStream.D((group[3] << 4 | group[4] >> 1) & 255);
						outputStream.D((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
						break;
					case 8:
						outputStream.D((group[0] << 3 | group[1] >> 2) & 255);
						outputStream.D((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
						outputStream.D((group[3] << 4 | group[4] >> 1) & 255);
						outputStream.D((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
						outputStream.D((group[6] << 5 | (byte)group[7]) & 255);
						break;
				}
			}
		}

		#endregion
		#region Url Ops

		public string GetUrlUnreservedChars()
		{
			return settings.J;
		}

		/// <summary>
		/// These characters are added to plainCharMap's pass-through set when EncodeUrl runs.
		/// </summary>
		public void SetUrlUnreservedChars(string c)
		{
			settings.J = c;
		}

		internal void EncodeUrl()
		{
			// The map is copied so that the extra characters do not change the shared plainCharMap
			// for later runs. Extra characters outside 32 to 127 are ignored.
			bool[] allowed = new bool[plainCharMap.Length];
			ZipUtilities.CopyBlock(plainCharMap, 0, allowed, 0, allowed.Length);
			for (int i = 0; i < Bzip2Decoder.l<string>(settings.J, 861, 782); i++)
			{
				char ch = XteaEncryptor.GetCharAt<string>(settings.J, i, 857, 787);
				if (ch >= ' ' && ch < 128)
					allowed[ch - 32] = true;
			}

			char[] hexChars = upperCaseHex ? upperHexChars : lowerHexChars;
			byte[] buffer = new byte[4096];
			byte[] escape = new byte[3];
			escape[0] = (byte)'%';
			int read;
			// Works in 4096-byte chunks. Every byte outside the allowed set becomes '%' and two
			// hex digits, so 0xE9 gives "%e9", or "%E9" after SetUpperCaseHex(true).
			while ((read = inputStream.a(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < read; i++)
				{
					byte b = buffer[i];
					if (b >= 32 && b < 128 && allowed[b - 32])
					{
						outputStream.D((int)b);
					}
					else
					{
						escape[1] = (byte)hexChars[b >> 4 & 15];
						escape[2] = (byte)hexChars[b & 15];
						outputStream.K(escape, 0, 3);
					}
				}
				UpdateProgress();
			}
		}

		/// <summary>
		/// Reads the whole input into memory before decoding.
		/// </summary>
		internal void DecodeUrl()
		{
			BufferWriter data = new BufferWriter();
			byte[] chunk = new byte[1000];
			int read;
			while ((read = inputStream.y(chunk)) != -1)
			{
				UpdateProgress();
				data.AppendRange(chunk, 0, read);
			}
			string text = PemEncoding.DecodeSafe(data.ToArray());
			for (int i = 0; i < text.Length; i++)
			{
				char ch = XteaEncryptor.GetCharAt<string>(text, i, 876, 806);
				int value = ch;
				// If the two characters after '%' cannot be extracted or parsed as hex, the catch
				// keeps the '%' as written and scanning continues with the next character.
				// "a%2Bb+c" gives "a+b c".
				if (ch == '%')
				{
					try
					{
						value = BufferedReadStream.ParseInt<string>(BufferSink.ExtractSubstring<string>(text, i + 1, 2, '\u0294', 714), NumberStyles.HexNumber, '\u03AA', '\u03B8');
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
				outputStream.D(value);
			}
		}

		#endregion
		#region Iso2022Jp Ops

		/// <summary>
		/// Reads the whole input, decodes it with the default encoding and writes it back out as
		/// ISO-2022-JP in one call.
		/// </summary>
		internal void ConvertToIso2022Jp()
		{
			BufferWriter data = new BufferWriter();
			byte[] chunk = new byte[1000];
			int read;
			while ((read = inputStream.y(chunk)) != -1)
			{
				UpdateProgress();
				data.AppendRange(chunk, 0, read);
			}
			outputStream.D(PemEncoding.EncodeNamed(PemEncoding.DecodeDefault(data.ToArray()), "ISO-2022-JP"));
		}

		/// <summary>
		/// The reverse of ConvertToIso2022Jp: whole input decoded as ISO-2022-JP and re-encoded
		/// with the default encoding.
		/// </summary>
		internal void ConvertFromIso2022Jp()
		{
			BufferWriter data = new BufferWriter();
			byte[] chunk = new byte[1000];
			int read;
			while ((read = inputStream.y(chunk)) != -1)
			{
				UpdateProgress();
				data.AppendRange(chunk, 0, read);
			}
			outputStream.D(PemEncoding.EncodeDefault(PemEncoding.DecodeNamed(data.ToArray(), "ISO-2022-JP")));
		}

		#endregion
		#region Uu

		internal void EncodeUu()
		{
			ReadStream target = outputStream;
			string[] header = new string[] { "begin ", permissions, " ", fileName, "\r\n" };
			// Header line "begin <permissions> <fileName>", ended with CR LF.
			target.D(PemEncoding.EncodeDefault(BlockMath.K(header, 972, '\u03E9')));

			int count;
			while ((count = inputStream.a(blockBuffer, 0, 45)) != -1)
			{
				UpdateProgress();
				// Two zero bytes follow the data so that a final group of 1 or 2 bytes reads
				// zeros. One byte still produces four characters.
				blockBuffer[count] = 0;
				blockBuffer[count + 1] = 0;
				// The length character is the byte count plus 32, so a full line of 45 bytes
				// starts with 'M'.
				lineBuffer[0] = (byte)(count + 32);
				readIndex = 0;
				writeIndex = 1;
				while (readIndex < count)
				{
					int sextet = blockBuffer[readIndex] >> 2;
					// A zero sextet is written as '`' (96) instead of a space; DecodeUu reads both
					// as 0.
					lineBuffer[writeIndex++] = (byte)(sextet == 0 ? 96 : sextet + 32);
					sextet = (blockBuffer[readIndex] & 3) << 4 | (blockBuffer[readIndex + 1] & 255) >> 4;
					lineBuffer[writeIndex++] = (byte)(sextet == 0 ? 96 : sextet + 32);
					sextet = (blockBuffer[readIndex + 1] & 15) << 2 | (blockBuffer[readIndex + 2] & 255) >> 6;
					lineBuffer[writeIndex++] = (byte)(sextet == 0 ? 96 : sextet + 32);
					sextet = blockBuffer[readIndex + 2] & 63;
					lineBuffer[writeIndex++] = (byte)(sextet == 0 ? 96 : sextet + 32);
					readIndex += 3;
				}
				lineBuffer[writeIndex++] = 13;
				lineBuffer[writeIndex++] = 10;
				outputStream.K(lineBuffer, 0, writeIndex);
			}
			// The end marker is a zero-length line ("`") followed by "end".
			outputStream.D(PemEncoding.EncodeDefault("`\r\nend\r\n"));
		}

		/// <summary>
		/// Starts from blockBuffer exactly as ParseHeader left it and decodes lines until one
		/// begins with '`'. Each line's first character minus 32 gives its byte count, and every
		/// four characters give three bytes. Only lineLength bytes are written, so the padding
		/// bytes of the last group are dropped.
		/// </summary>
		internal void DecodeUu()
		{
			int firstLength = 32767;
			bool finished = false;
			try
			{
				while (blockBuffer[0] != 96)
				{
					int lineLength = blockBuffer[0] - 32;
					// The first line's length is remembered. A shorter line afterwards is taken as
					// the last data line and sets finished.
					if (lineLength < firstLength)
					{
						if (firstLength == 32767)
							firstLength = lineLength;
						else
							finished = true;
					}
					readIndex = 1;
					writeIndex = 0;
					while (writeIndex < lineLength)
					{
						int c1 = blockBuffer[readIndex++];
						c1 = c1 == 96 ? 0 : c1 - 32;
						int c2 = blockBuffer[readIndex++];
						c2 = c2 == 96 ? 0 : c2 - 32;
						lineBuffer[writeIndex++] = (byte)((c1 << 2) + (c2 >> 4));
						int c3 = blockBuffer[readIndex++];
						c3 = c3 == 96 ? 0 : c3 - 32;
						lineBuffer[writeIndex++] = (byte)((c2 << 4) + (c3 >> 2));
						int c4 = blockBuffer[readIndex++];
						c4 = c4 == 96 ? 0 : c4 - 32;
						lineBuffer[writeIndex++] = (byte)((c3 << 6) + c4);
					}
					outputStream.K(lineBuffer, 0, lineLength);
					// Skips a line end of LF or CR LF so that readIndex points at the next line.
					if (blockBuffer[readIndex] == 10)
					{
						readIndex++;
					}
					else if (blockBuffer[readIndex] == 13 && blockBuffer[readIndex + 1] == 10)
					{
						readIndex += 2;
					}
					// The rest of the window moves to the front and the freed tail of readIndex
					// bytes is refilled, so the next line again starts at index 0.
					if (readIndex < 63)
						ZipUtilities.CopyBlock(blockBuffer, readIndex, blockBuffer, 0, 63 - readIndex);
					int read = inputStream.a(blockBuffer, 63 - readIndex, readIndex);
					UpdateProgress();
					// The first empty read only sets finished, so lines already in the window are
					// still decoded; a second empty read stops the loop.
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
				throw new ZipException(1, "Protocol error.");
			}
		}

		#endregion
		#region QuotedPrintable Ops

		/// <summary>
		/// Tab and printable ASCII except '=' (61) pass unescaped; '=' and bytes such as 0xE9 need
		/// "=XX".
		/// </summary>
		private static bool IsQuotedPrintableSafe(int c)
		{
			return c >= 32 && c <= 60 || c >= 62 && c <= 126 || c == 9;
		}

		private void FlushQuotedPrintableLine()
		{
			int end = 75;
			// Switches buffers first. Overflow from a long line is copied into the other buffer,
			// which becomes lineBuffer at the end.
			bufferIndex = 1 - bufferIndex;
			byte[] next = this.buffers[bufferIndex];
			// For an over-long line, the split point is the first '=' from index 73 up to three
			// places before the end, so that an escape is not cut; otherwise it is index 75. The
			// line gets a soft break '='. For example, 78 bytes with no '=' in range are written
			// as 75 characters plus '=' and CR LF, and 3 bytes carry over.
			if (writeIndex > 76)
			{
				for (int i = 73; i < writeIndex - 2; i++)
				{
					if (lineBuffer[i] == '=')
					{
						end = i;
						break;
					}
				}
				writeIndex -= end;
				ZipUtilities.CopyBlock(lineBuffer, end, next, 0, writeIndex);
				lineBuffer[end++] = (byte)'=';
			}
			else if (writeIndex > 0)
			{
				// On a hard break, a final space or tab is turned into its escape, so " " at the
				// end becomes "=20".
				end = writeIndex;
				writeIndex = 0;
				byte last = lineBuffer[end - 1];
				if (last == ' ' || last == '\t')
				{
					lineBuffer[end - 1] = (byte)'=';
					lineBuffer[end++] = (byte)upperHexChars[last >> 4 & 15];
					lineBuffer[end++] = (byte)upperHexChars[last & 15];
				}
			}
			else
			{
				end = 0;
			}
			lineBuffer[end++] = 13;
			lineBuffer[end++] = 10;
			outputStream.K(lineBuffer, 0, end);
			lineBuffer = next;
		}

		/// <summary>
		/// A CR followed by LF in the input ends the line with a hard break. A lone CR is escaped
		/// as =0D, and the byte read after it is processed next. A next value of '\n' means no byte
		/// is held back.
		/// </summary>
		internal void EncodeQuotedPrintable()
		{
			int ch = inputStream.O();
			int next = '\n';
			writeIndex = 0;
			while (ch != -1)
			{
				if (ch == '\r' && (next = inputStream.O()) == '\n')
				{
					UpdateProgress();
					FlushQuotedPrintableLine();
					ch = inputStream.O();
					UpdateProgress();
					continue;
				}
				if (IsQuotedPrintableSafe(ch))
				{
					lineBuffer[writeIndex++] = (byte)ch;
				}
				else
				{
					lineBuffer[writeIndex++] = (byte)'=';
					lineBuffer[writeIndex++] = (byte)upperHexChars[ch >> 4 & 15];
					lineBuffer[writeIndex++] = (byte)upperHexChars[ch & 15];
				}
				// A line longer than 76 characters is flushed at once with a soft break.
				if (writeIndex > 76)
				{
					FlushQuotedPrintableLine();
				}
				if (next == '\n')
				{
					ch = inputStream.O();
				}
				else
				{
					ch = next;
				}
				UpdateProgress();
				next = '\n';
			}
			// The final line is written without CR LF.
			if (writeIndex > 0)
			{
				outputStream.K(lineBuffer, 0, writeIndex);
			}
		}

		internal void DecodeQuotedPrintable()
		{
			DecodeQuotedPrintableCore(false);
		}

		/// <summary>
		/// c selects lenient mode, where malformed escapes are written through instead of raising
		/// code 1. "=\r\n" (soft break) is removed and "=41" gives 'A'.
		/// </summary>
		internal void DecodeQuotedPrintableCore(bool c)
		{
			int ch;
			byte[] pair = new byte[2];

			while ((ch = inputStream.O()) != -1)
			{
				UpdateProgress();
				if (ch != '=')
				{
					outputStream.D(ch);
					continue;
				}
				int next;
				if ((next = inputStream.O()) == -1)
				{
					return;
				}
				UpdateProgress();
				// A doubled '=' must be followed by CR LF and one more byte, and that byte then
				// becomes the first digit of the escape. In lenient mode, a failure writes both
				// '=' characters and the bytes read, then continues.
				if (next == '=')
				{
					int read = inputStream.y(pair);
					UpdateProgress();
					try
					{
						if (read != 2)
							throw new ZipException(1, "Protocol error.");
						if (pair[0] != 13 || pair[1] != 10)
							throw new ZipException(1, "Protocol error.");
						if ((next = inputStream.O()) == -1)
							throw new ZipException(1, "Protocol error.");
						UpdateProgress();
					}
					catch (ZipException ex)
					{
						if (c && ex.ErrorCode() == 1)
						{
							outputStream.D(ch);
							outputStream.D(next);
							outputStream.K(pair, 0, read);
							continue;
						}
						throw;
					}
				}
				pair[0] = (byte)next;
				if ((next = inputStream.O()) == -1)
				{
					throw new ZipException(1, "Protocol error.");
				}
				pair[1] = (byte)next;
				UpdateProgress();
				if (pair[0] == 13 && pair[1] == 10)
				{
					continue;
				}
				bool firstIsHex = pair[0] >= '0' && pair[0] <= '9' || pair[0] >= 'A' && pair[0] <= 'F' || pair[0] >= 'a' && pair[0] <= 'f';
				bool secondIsHex = pair[1] >= '0' && pair[1] <= '9' || pair[1] >= 'A' && pair[1] <= 'F' || pair[1] >= 'a' && pair[1] <= 'f';
				if (firstIsHex && secondIsHex)
				{
					// Digits are turned into values by subtracting 87 for lower case, 55 for upper
					// case and 48 for numerals. For example, "=3d" gives 3 and 13, which is 0x3D.
					int value = (byte)(((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4) & 240);
					value |= (byte)((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);
					outputStream.D(value);
				}
				else
				{
					// Strict mode rejects a non-hex pair; lenient mode writes '=' and both bytes
					// unchanged.
					if (!c)
						throw new ZipException(1, "Protocol error.");

					outputStream.D(PemEncoding.EncodeSafe("="));
					outputStream.D(pair);
				}
			}
		}

		#endregion
		#region Hash Ops

		/// <summary>
		/// The hash name goes to IdeaEncryptor.CreateHashAlgorithm, and the whole inputStream.N
		/// stream is hashed. The digest bytes are passed to outputStream.D as returned, and any
		/// failure is wrapped in a ZipException.
		/// </summary>
		internal void ComputeHash(string c)
		{
			try
			{
				object algorithm = IdeaEncryptor.CreateHashAlgorithm<string>(c, 914, 903);
				outputStream.D((byte[])ZipArchiveWorker.ComputeChecksum<HashAlgorithm, Stream>((HashAlgorithm)algorithm, inputStream.N, 589, 565));
			}
			catch (Exception ex)
			{
				throw new ZipException(ex);
			}
		}

		private void ComputeHmac()
		{
			try
			{
				HashAlgorithm algorithm = null;
				// The first part chooses the family, and an extra numeric part sets a truncation
				// in bits. "SHA1-96" gives parts "SHA1" and "96", and 96 / 8 = 12 is combined with
				// the 20-byte digest through BlockMath.U. For "SHA-256" the size is the second
				// part, so a further part would be read at index 2.
				string[] parts = (string[])PemEncoding.Split(hmacAlgorithm, "-", true);
				int sizeIndex = 1;
				if (PemEncoding.IsEqualIgnoreCase("SHA1", parts[0]))
				{
					algorithm = new HmacSha1(hmacKey);
				}
				else if (PemEncoding.IsEqualIgnoreCase("MD5", parts[0]))
				{
					algorithm = new HmacMd5(hmacKey);
				}
				else if (PemEncoding.IsEqualIgnoreCase("RIPEMD160", parts[0]))
				{
					algorithm = new HmacRipemd160(hmacKey);
				}
				else if (PemEncoding.IsEqualIgnoreCase("SHA", parts[0]) && parts.Length == 2)
				{
					sizeIndex = 2;
					if (PemEncoding.IsEqualIgnoreCase("224", parts[1]))
					{
						algorithm = new HmacSha224(hmacKey);
					}
					else if (PemEncoding.IsEqualIgnoreCase("256", parts[1]))
					{
						algorithm = new HmacSha256(hmacKey);
					}
					else if (PemEncoding.IsEqualIgnoreCase("384", parts[1]))
					{
						algorithm = new HmacSha384(hmacKey);
					}
					else if (PemEncoding.IsEqualIgnoreCase("512", parts[1]))
					{
						algorithm = new HmacSha512(hmacKey);
					}
				}
				// An unrecognized family or size leaves the algorithm null and raises code 19
				// naming parts[0].
				if (!(algorithm is KeyedHashAlgorithm))
				{
					throw new ZipException(19, EncodingGuard.ConcatStrings<string, string, string>("HMAC algorithm \"", parts[0], "\" is not supported.", 50, 97));
				}
				byte[] hash = (byte[])ZipArchiveWorker.ComputeChecksum<HashAlgorithm, Stream>((KeyedHashAlgorithm)algorithm, (Stream)inputStream, 700, 708);
				int length = hash.Length;
				if (parts.Length > sizeIndex)
					length = BlockMath.U(length, int.Parse(parts[sizeIndex], CultureInfo.InvariantCulture) / 8, 'U', '\u001F');
				outputStream.K(hash, 0, length);
			}
			catch (Exception ex)
			{
				// Every failure, including a truncation value that is not a number, is reported as
				// code 19 with the original message.
				throw new ZipException(19, ZipException.GetMessage(ex));
			}
		}

		#endregion
		#region HexOps

		public void SetUpperCaseHex(bool c)
		{
			upperCaseHex = c;
		}

		/// <summary>
		/// Each 4096-byte chunk becomes 8192 hex characters. Digits are lower case unless
		/// SetUpperCaseHex(true) was called.
		/// </summary>
		private void EncodeHex()
		{
			try
			{
				byte[] input = new byte[4096];
				byte[] output = new byte[input.Length * 2];
				int read;
				while ((read = inputStream.a(input, 0, input.Length)) > 0)
				{
					UpdateProgress();
					read = HexEncodeInto(input, 0, output, 0, read, upperCaseHex);
					outputStream.K(output, 0, read);
				}
			}
			catch (Exception ex)
			{
				throw new ZipException(ex);
			}
		}

		public static byte[] HexEncodeAll(byte[] c, bool z)
		{
			return HexEncodeBytes(c, 0, c.Length, z);
		}

		/// <summary>
		/// Encodes length bytes starting from the given index.
		/// </summary>
		/// <param name="c">Unencoded byte array</param>
		/// <param name="z">Array index</param>
		/// <param name="by">Length</param>
		/// <param name="upperCase">True for capital encoding, otherwise false</param>
		/// <returns>Byte array</returns>
		public static byte[] HexEncodeBytes(byte[] c, int z, int by, bool upperCase)
		{
			// Shortens the count when it runs past the end of c.
			if (z + by > c.Length)
				by = c.Length - z;
			byte[] result = new byte[by * 2];
			HexEncodeInto(c, z, result, 0, by, upperCase);
			return result;
		}

		/// <summary>
		/// Limits length both to the source and to the space in target, and returns the number of
		/// bytes written, which is twice that length. For example, {0xAB, 0x01} in lower case gives
		/// "ab01" and returns 4.
		/// </summary>
		public static int HexEncodeInto(byte[] c, int z, byte[] target, int targetOffset, int length, bool upperCase)
		{
			if (z + length > c.Length)
				length = c.Length - z;
			if (targetOffset + length * 2 > target.Length)
				length = (target.Length - targetOffset) / 2;
			char[] hexChars = upperCase ? upperHexChars : lowerHexChars;
			int end = z + length;
			while (z < end)
			{
				byte b = c[z];
				target[targetOffset++] = (byte)hexChars[b >> 4 & 15];
				target[targetOffset++] = (byte)hexChars[b & 15];
				z++;
			}
			return length * 2;
		}

		private void DecodeHex()
		{
			// Passes this so that the stream decoder can report progress.
			DecodeHexStream(inputStream, outputStream, this);
		}

		/// <summary>
		/// Returns a byte array decoded from the specified portion of the input.
		/// </summary>
		public static byte[] DecodeHexBytes(byte[] c, int z, int by)
		{
			// Used by SetHmacKey. The null owner means no progress is reported, and r() is called
			// on the memory sink whatever the outcome.
			ByteStreamBuffer output = new ByteStreamBuffer();
			MemoryStreamReader input = new MemoryStreamReader(c, z, by);
			byte[] result;
			try
			{
				DecodeHexStream(input, output, null);
				result = output.ToArray();
			}
			finally
			{
				try
				{
					output.r();
				}
				catch (IOException)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes all hex digits read from the source and writes the bytes to the target.
		/// </summary>
		public static void DecodeHexStream(ReadStream c, ReadStream z, CodecStream owner)
		{
			try
			{
				byte[] buffer = new byte[4096];
				byte[] decoded = new byte[buffer.Length / 2];
				int read;
				while ((read = c.y(buffer)) > 0)
				{
					if (read % 2 != 0)
						throw new ZipException(1, "Invalid HEX-encoded data.");
					if (owner != null)
						owner.UpdateProgress();
					int count = DecodeHexInto(buffer, 0, decoded, 0, read);
					z.K(decoded, 0, count);
				}
			}
			catch (Exception e)
			{
				throw new ZipException(e);
			}
		}

		/// <summary>
		/// Converts len hex digits into len / 2 bytes.
		/// </summary>
		/// <returns>Number of bytes decoded</returns>
		private static int DecodeHexInto(byte[] c, int z, byte[] target, int targetOffset, int length)
		{
			int written = 0;
			int value;
			for (int i = 0; i < length; i += 2)
			{
				value = c[z + i];
				target[targetOffset + written] = (byte)(((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) << 4) & 240);
				value = c[z + i + 1];
				target[targetOffset + written] |= (byte)((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) & 15);
				written++;
			}
			return written;
		}

		#endregion
		#region Xml Ops

		/// <summary>
		/// Replaces "&amp;name;" with the named character for lt, gt, apos, quot and amp, and
		/// "&amp;#...;" with a code point. Unknown names are dropped. An '&amp;' that does not
		/// start an entity is kept as text.
		/// </summary>
		private void DecodeXml()
		{
			// Reads the whole input before scanning it.
			BufferWriter data = new BufferWriter();
			byte[] chunk = new byte[1000];
			int read;
			while ((read = inputStream.y(chunk)) != -1)
			{
				UpdateProgress();
				data.AppendRange(chunk, 0, read);
			}
			string text = PemEncoding.DecodeSafe(data.ToArray());
			TextBuilder result = new TextBuilder();
			TextBuilder entity = new TextBuilder();
			bool inEntity = false;
			for (int i = 0; i < Bzip2Decoder.l<string>(text, 904, 987); i++)
			{
				char ch = XteaEncryptor.GetCharAt<string>(text, i, 96, 42);
				// Inside an entity, ';' closes it and letters, digits and '#' are collected. Any
				// other character writes '&' and the collected text as literal text, and another
				// '&' starts a new entity. So "a & b" stays "a & b" and "&&lt;" gives "&<".
				if (inEntity)
				{
					if (ch == ';')
					{
						string name = entity.ToText();
						if (EncodingGuard.CompareStrings<string, string>(name, "#", 687, '\u02A4'))
						{
							string number = PemEncoding.SkipChars(name, 1);
							// "#65" and "#x41" both give 65 ('A'). A number that cannot be parsed
							// throws out of this method.
							int code = (number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? int.Parse(number.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture) : int.Parse(number, CultureInfo.InvariantCulture));
							result.Append(CodePointToString(code));
						}
						else if (PemEncoding.IsEqualIgnoreCase(name, "lt"))
							result.Append('<');
						else if (PemEncoding.IsEqualIgnoreCase(name, "gt"))
							result.Append('>');
						else if (PemEncoding.IsEqualIgnoreCase(name, "apos"))
							result.Append('\'');
						else if (PemEncoding.IsEqualIgnoreCase(name, "quot"))
							result.Append('"');
						else if (PemEncoding.IsEqualIgnoreCase(name, "amp"))
							result.Append('&');
						inEntity = false;
						entity.SetCapacity(0);
					}
					else if (char.IsLetterOrDigit(ch) || ch == '#')
					{
						entity.Append(ch);
					}
					else
					{
						result.Append('&');
						result.Append(entity.ToText());
						entity.SetCapacity(0);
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
			// An entity still open at the end of the input is kept as literal text.
			if (inEntity)
				result.Append("&" + entity.ToText());
			outputStream.D(fk.pp(result.ToText()));
		}

		/// <summary>
		/// Characters above 127 become numeric references, and a surrogate pair becomes one
		/// reference to its combined code point, so "é" gives "&amp;#233;". The five markup
		/// characters get named entities, and tab, CR and LF pass through. Text that fk.pT returns
		/// as null produces no output.
		/// </summary>
		private void EncodeXml()
		{
			BufferWriter data = new BufferWriter();
			byte[] chunk = new byte[1000];
			int read;
			while ((read = inputStream.y(chunk)) != -1)
			{
				UpdateProgress();
				data.AppendRange(chunk, 0, read);
			}
			string text = fk.pT(data.ToArray());
			if (text == null)
				return;
			TextBuilder result = new TextBuilder(Bzip2Decoder.l<string>(text, 901, 982));
			for (int i = 0; i < text.Length; i++)
			{
				char ch = XteaEncryptor.GetCharAt<string>(text, i, 211, 153);
				if (ch > 127)
				{
					// A character of 256 or more in the last position goes to the else branch and
					// is written as its own number. An unpaired high character is also written
					// alone.
					if (ch >= 256 && i < Bzip2Decoder.l<string>(text, 2, 81) - 1)
					{
						if (i < Bzip2Decoder.l<string>(text, 396, 479) - 1)
						{
							char low = XteaEncryptor.GetCharAt<string>(text, i + 1, 304, 378);
							if (EndOfDataException.IsSurrogatePair(ch, low, 663, 684))
							{
								result.Append(OutWindow.ConcatToString<object, object, object>("&#", ToCodePoint(ch, low), ";", '\u0333', 863));
								i++;
							}
							else
							{
								result.Append(OutWindow.ConcatToString<object, object, object>("&#", (int)ch, ";", '\u00A9', 197));
							}
						}
					}
					else
					{
						result.Append(OutWindow.ConcatToString<object, object, object>("&#", (int)ch, ";", '\u0243', 559));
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
			outputStream.D(PemEncoding.EncodeDefault(result.ToText()));
		}

		private static int ToCodePoint(char c, char z)
		{
			return qD.l(c, z, 477, '\u01E8');
		}

		private static string CodePointToString(int c)
		{
			return VersionFormatter.v(c, 194, 211) as string;
		}

		#endregion
		#region Utf8

		/// <summary>
		/// Converts UTF-8 input to the default encoding in 2048-byte blocks. Bytes from the index
		/// CompleteUtf8Length returns up to the end are moved to the front, and the next read
		/// appends after them. Whatever is left once input runs out is converted alone.
		/// </summary>
		private void ConvertFromUtf8()
		{
			byte[] buffer = new byte[2048];
			int read;
			int kept = 0;
			while ((read = inputStream.a(buffer, kept, buffer.Length - kept)) > 0)
			{
				UpdateProgress();
				read += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, read);
				byte[] converted = (byte[])BlockMath.J<Encoding, Encoding>(HmacSha256.GetUtf8Encoding(435, 406), PemEncoding.DefaultEncoding(), buffer, 0, end, '\u00A1', 171);
				outputStream.K(converted, 0, converted.Length);
				kept = read - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}
			if (kept > 0)
			{
				byte[] converted = (byte[])BlockMath.J<Encoding, Encoding>(HmacSha256.GetUtf8Encoding(435, 406), PemEncoding.DefaultEncoding(), buffer, 0, kept, '\u00A1', 171);
				outputStream.K(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// The reverse of ConvertFromUtf8: default-encoded input is converted to UTF-8, with the
		/// same carry of trailing bytes between reads.
		/// </summary>
		private void ConvertToUtf8()
		{
			byte[] buffer = new byte[2048];
			int read;
			int kept = 0;
			while ((read = inputStream.a(buffer, kept, buffer.Length - kept)) > 0)
			{
				UpdateProgress();
				read += kept;
				int end = QuadeRix.MultiFormatCodec.CompleteUtf8Length(buffer, read);
				byte[] converted = (byte[])BlockMath.J<Encoding, Encoding>(PemEncoding.DefaultEncoding(), HmacSha256.GetUtf8Encoding(850, 887), buffer, 0, end, '\u00AA', 160);
				outputStream.K(converted, 0, converted.Length);
				kept = read - end;
				Array.Copy(buffer, end, buffer, 0, kept);
			}
			if (kept > 0)
			{
				byte[] converted = (byte[])BlockMath.J<Encoding, Encoding>(PemEncoding.DefaultEncoding(), HmacSha256.GetUtf8Encoding(850, 887), buffer, 0, kept, '\u00AA', 160);
				outputStream.K(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Despite the name, this decodes UTF-7: text between the shift marker and '-' (or the first
		/// character outside the base64 alphabet, which is kept) is Base64 of big-endian UTF-16. The
		/// marker is '+', or '&amp;' when IsSuspended (modified UTF-7) is set. Given a string, it
		/// returns the result; otherwise it reads inputStream and writes outputStream.
		/// </summary>
		internal string EncodeModifiedUtf7(string c)
		{
			byte[] markers = new byte[] { (byte)'+', (byte)'-' };
			if (base.IsSuspended)
				markers[0] = (byte)'&';
			TextBuilder result = new TextBuilder();
			BufferWriter encoded = new BufferWriter();
			bool inBase64 = false;
			ByteStreamBuffer decoded = new ByteStreamBuffer();
			ReadStream source = inputStream;
			bool fromStream = true;
			if (c != null)
			{
				fromStream = false;
				source = new MemoryStreamReader(PemEncoding.EncodeDefault(c));
			}
			while (true)
			{
				if (fromStream)
					UpdateProgress();
				int value = source.O();
				if (value < 0)
					return result.ToText();
				// Only the low 7 bits of each input byte are kept.
				byte b = (byte)(value & 127);
				if (!inBase64 && b == markers[0])
				{
					inBase64 = true;
					encoded.Reset();
				}
				else if (inBase64 && (b == markers[1] || base64Values[b] < 0 || b == '=') && !(base.IsSuspended && b == ','))
				{
					inBase64 = false;
					// An empty run, "+-" (or "&-" in modified mode), stands for the marker
					// character itself.
					if (encoded.GetLength() == 0)
					{
						if (fromStream)
							outputStream.D((int)markers[0]);
						else
							result.Append((char)(markers[0] & 255));
					}
					else
					{
						// The run is padded to a multiple of 4 with '=' because the non-URL-safe
						// decoder drops incomplete groups. "AOk" becomes "AOk=", which gives 0x00
						// 0xE9 and the character 'é'.
						while (encoded.GetLength() % 4 != 0)
						{
							encoded.AppendInt32('=');
						}
						MemoryStreamReader reader = new MemoryStreamReader(encoded.ToArray());
						decoded.Reset();
						DecodeBase64Stream(reader, decoded, false);
						byte[] bytes = decoded.ToArray();
						TextBuilder chars = new TextBuilder();
						for (int i = 0; i < bytes.Length; i += 2)
						{
							// Byte pairs are read as big-endian UTF-16 code units.
							chars.Append((char)((bytes[i] & 255) << 8 | bytes[i + 1] & 255));
						}
						if (fromStream)
							outputStream.D(PemEncoding.EncodeDefault(chars.ToText()));
						else
							result.Append(chars.ToText());
					}
					// A run ended by a character outside base64 keeps that character.
					if (b != markers[1])
					{
						if (fromStream)
							outputStream.D((int)b);
						else
							result.Append((char)(b & 255));
					}
				}
				else if (!inBase64)
				{
					if (fromStream)
						outputStream.D((int)b);
					else
						result.Append((char)(b & 255));
				}
				else
				{
					// ',' is turned back into '/' before the run is decoded.
					if (base.IsSuspended && b == ',')
						b = (byte)'/';
					encoded.AppendInt32(b);
				}
			}
		}

		/// <summary>
		/// Despite its name, this encodes text into UTF-7. Given c, it returns the encoded text.
		/// Otherwise it reads the whole input, writes the encoding to outputStream, and returns the
		/// text of the still-empty result.
		/// </summary>
		internal string DecodeModifiedUtf7(string c)
		{
			BufferWriter input = new BufferWriter();
			BufferWriter result = new BufferWriter();
			string text;
			bool toStream;
			if (c != null)
			{
				text = c;
				toStream = false;
			}
			else
			{
				byte[] chunk = new byte[1000];
				int read;
				while ((read = inputStream.y(chunk)) != -1)
				{
					UpdateProgress();
					input.AppendRange(chunk, 0, read);
				}
				text = fk.pT(input.ToArray());
				toStream = true;
			}

			if (text == null)
				return result.DecodeText();

			byte[] markers = new byte[] { (byte)'+', (byte)'-' };
			if (base.IsSuspended)
				markers[0] = (byte)'&';
			byte[] pair = new byte[2];
			BufferWriter pending = new BufferWriter();

			for (int i = 0; i < Bzip2Decoder.l<string>(text, 94, 13); i++)
			{
				// Each character is split into its high and low bytes. A nonzero high byte puts
				// the character in the pending run, which is Base64-encoded later.
				pair[0] = (byte)(XteaEncryptor.GetCharAt<string>(text, i, 950, 1020) >> 8);
				pair[1] = (byte)XteaEncryptor.GetCharAt<string>(text, i, 375, 317);
				if (pair[0] != 0)
				{
					pending.AppendArray(pair);
					continue;
				}
				// The marker character flushes the pending run and is written as marker plus '-',
				// so "a+b" gives "a+-b".
				if (pair[1] == markers[0])
				{
					if (toStream)
					{
						outputStream.D(EncodeUtf7Segment(pending, markers));
						outputStream.D(markers);
					}
					else
					{
						result.AppendArray(EncodeUtf7Segment(pending, markers));
						result.AppendArray(markers);
					}
					continue;
				}
				if (base.IsSuspended)
				{
					// In modified mode, all printable ASCII from 32 to 126 other than the marker
					// is written directly.
					if (pair[1] >= 32 && pair[1] <= 126)
					{
						if (toStream)
						{
							outputStream.D(EncodeUtf7Segment(pending, markers));
							outputStream.D((int)pair[1]);
						}
						else
						{
							result.AppendArray(EncodeUtf7Segment(pending, markers));
							result.AppendInt32((ushort)(pair[1] & 255));
						}
						continue;
					}
				}
				else
				{
					// In standard mode, only these ASCII ranges and the whitespace below are
					// written directly. Anything else, such as '~' or 'é', joins the pending run,
					// so "é" gives "+AOk-".
					if ((pair[1] >= 39 && pair[1] <= 41) || (pair[1] >= 44 && pair[1] <= 58) || pair[1] == 63 || (pair[1] >= 65 && pair[1] <= 90) || (pair[1] >= 97 && pair[1] <= 122))
					{
						if (toStream)
						{
							outputStream.D(EncodeUtf7Segment(pending, markers));
							outputStream.D((int)pair[1]);
						}
						else
						{
							result.AppendArray(EncodeUtf7Segment(pending, markers));
							result.AppendInt32((ushort)(pair[1] & 255));
						}
						continue;
					}
					if (pair[1] == 32 || pair[1] == 9 || pair[1] == 13 || pair[1] == 10)
					{
						if (toStream)
						{
							outputStream.D(EncodeUtf7Segment(pending, markers));
							outputStream.D((int)pair[1]);
						}
						else
						{
							result.AppendArray(EncodeUtf7Segment(pending, markers));
							result.AppendInt32((ushort)(pair[1] & 255));
						}
						continue;
					}
				}
				// The character is added to the pending run as a big-endian UTF-16 pair.
				pending.AppendArray(pair);
			}
			// Flushes a run still pending at the end of the text.
			if (toStream)
			{
				outputStream.D(EncodeUtf7Segment(pending, markers));
			}
			else
			{
				result.AppendArray(EncodeUtf7Segment(pending, markers));
			}
			return result.DecodeText();
		}

		/// <summary>
		/// Builds marker, unpadded Base64 of the pending bytes, then '-'. Modified mode changes '/'
		/// to ','. The pending buffer is cleared so the next run starts empty, and an empty run
		/// yields no bytes, so plain text carries no markers.
		/// </summary>
		private byte[] EncodeUtf7Segment(BufferWriter c, byte[] z)
		{
			byte[] segment;
			if (c == null || c.GetLength() <= 0)
			{
				segment = ConfigurableBase.EmptyBytes;
			}
			else
			{
				MemoryStreamReader reader = new MemoryStreamReader(c.ToArray());
				ByteStreamBuffer encoded = new ByteStreamBuffer();
				encoded.D((int)z[0]);
				EncodeBase64Stream(reader, encoded, false, false, false);
				encoded.D((int)z[1]);
				segment = encoded.ToArray();
				if (base.IsSuspended)
				{
					for (int i = 0; i < segment.Length; i++)
					{
						if (segment[i] == '/')
						{
							segment[i] = (byte)',';
						}
					}
				}
				c.Reset();
			}
			return segment;
		}

		#endregion
		#region yEnc Ops

		/// <summary>
		/// For example, "=ybegin part=2 line=128 size=250 name=a.bin". A part of 0 omits "part=",
		/// and the name is omitted when Bzip2Decoder.l gives 0 for it.
		/// </summary>
		private string BuildYencBegin(int c, int z, long size, string name)
		{
			TextBuilder header = new TextBuilder("=ybegin");
			if (c > 0)
			{
				header.Append(TripleTeaEncryptor.ConcatPair<object, object>(" part=", c, 128, 222));
			}
			header.Append(TripleTeaEncryptor.ConcatPair<object, object>(" line=", z, 151, 201));
			header.Append(TripleTeaEncryptor.ConcatPair<object, object>(" size=", size, 999, 953));
			if (Bzip2Decoder.l<string>(name, 106, 57) > 0)
			{
				header.Append(" name=" + name);
			}
			return header.ToText();
		}

		/// <summary>
		/// Single-part trailer. crc32 is added only when a whole-file checksum is kept (settings.M
		/// nonzero).
		/// </summary>
		private string BuildYencEnd(long c, ChecksumState z)
		{
			string line = TripleTeaEncryptor.ConcatPair<object, object>("=yend size=", c, 486, 440) as string;
			if (z != null)
				line = EncodingGuard.ConcatStrings<string, string, string>(line, " crc32=", PemEncoding.ReadPackedString(z.W(), 4, upperCaseHex), 210, 129);
			return line;
		}

		/// <summary>
		/// Begin and end are 1-based and inclusive, so offset 100 with size 100 gives "begin=101
		/// end=200".
		/// </summary>
		private string BuildYencPart(long c, long z)
		{
			return AssemblyLoader.U(new object[] { "=ypart begin=", c + 1L, " end=", c + z }, 60, 34) as string;
		}

		/// <summary>
		/// Each part trailer carries its own pcrc32. The whole-file crc32 is appended only when
		/// totalCrc is passed, which EncodeYenc does for the last part.
		/// </summary>
		private string BuildYencPartEnd(long part, long size, ChecksumState partCrc, ChecksumState totalCrc)
		{
			string line = AssemblyLoader.U(new object[] { "=yend size=", size, " part=", part, " pcrc32=", PemEncoding.ReadPackedString(partCrc.W(), 4, upperCaseHex) }, 665, 647) as string;
			if (totalCrc != null)
				line = EncodingGuard.ConcatStrings<string, string, string>(line, " crc32=", PemEncoding.ReadPackedString(totalCrc.W(), 4, upperCaseHex), 619, 568);
			return line;
		}

		private void EncodeYencData(long count, ChecksumState partCrc, ChecksumState totalCrc)
		{
			// One byte more than the line length, because a two-byte escape that starts at
			// position y - 1 takes the line to y + 1 bytes.
			byte[] line = new byte[settings.y + 1];
			int length = 0;

			for (; count > 0L; count--)
			{
				int value = inputStream.O();
				UpdateProgress();

				// Input that ends before count bytes have been encoded throws, and EncodeYenc
				// wraps the exception in a ZipException.
				if (value == -1)
					throw new Exception();

				if (partCrc != null)
					partCrc.R(value);
				if (totalCrc != null)
					totalCrc.R(value);

				// Each byte is shifted by 42 modulo 256, so 65 'A' becomes 107 'k'. The results 0,
				// LF, CR and '=' are escaped as '=' followed by the value plus 64, so 214 becomes
				// 0 and is written as "=@".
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
				// CR LF follows once the line reaches settings.y bytes. An escape can make that
				// line one byte longer.
				if (length >= settings.y)
				{
					outputStream.K(line, 0, length);
					outputStream.D(ConfigurableBase.CrLfBytes);
					length = 0;
				}
			}

			if (length > 0)
			{
				outputStream.K(line, 0, length);
				outputStream.D(ConfigurableBase.CrLfBytes);
			}
		}

		internal void EncodeYenc()
		{
			try
			{
				// The total size comes from the same inputStream.f() call used for progress, and
				// it is written into every header.
				long size = inputStream.f();
				ChecksumState totalCrc = settings.M == 0 ? null : new ChecksumState();
				// The output is split into parts when settings.T is positive and smaller than the
				// size. For example, 250 bytes with T = 100 give three parts of 100, 100 and 50
				// bytes, each with its own begin, part and trailer lines.
				if (size > settings.T && settings.T > 0L)
				{
					long offset = 0L;
					int part = 1;
					while (offset < size)
					{
						ChecksumState partCrc = new ChecksumState();
						outputStream.D(fk.pp(PathHelper.F<string, string>(BuildYencBegin(part, settings.y, size, fileName), "\r\n", 201, 174)));
						long partSize = offset + settings.T > size ? size - offset : settings.T;
						outputStream.D(fk.pp(PathHelper.F<string, string>(BuildYencPart(offset, partSize), "\r\n", 709, 674)));
						EncodeYencData(partSize, partCrc, totalCrc);
						string trailer = PathHelper.F<string, string>(BuildYencPartEnd(part, partSize, partCrc, offset + partSize == size ? totalCrc : null), "\r\n", 510, 409);
						outputStream.D(fk.pp(trailer));
						offset += partSize;
						part++;
					}
				}
				else
				{
					outputStream.D(fk.pp(PathHelper.F<string, string>(BuildYencBegin(0, settings.y, size, fileName), "\r\n", 813, 842)));
					EncodeYencData(size, null, totalCrc);
					string trailer = BuildYencEnd(size, totalCrc);
					outputStream.D(fk.pp(trailer));
				}
			}
			catch (Exception ex)
			{
				throw new ZipException(ex);
			}
		}

		private void RequireKeyword(string line, string keyword)
		{
			// Throws code 1 naming the keyword when EncodingGuard.CompareStrings rejects the line.
			if (!EncodingGuard.CompareStrings<string, string>(line, keyword, 66, 'I'))
				throw new ZipException(1, EncodingGuard.ConcatStrings<string, string, string>("Protocol error. ", keyword, " not found.", 575, 620));
		}

		/// <summary>
		/// The value starts after key and ends at the next space, else the next tab, else the end
		/// of the line. In "=yend size=5 crc32=1a2b3c4d" the key " crc32=" selects "1a2b3c4d". A
		/// missing key and a value that cannot be parsed raise different code 1 messages.
		/// </summary>
		private int ParseHexValue(string line, string key)
		{
			int start = Utilities.CompareStrings<string, string>(line, key, 429, 430);
			if (start == -1)
				throw new ZipException(1, "Protocol error. Trailer line does not contain a " + key + " value.");
			try
			{
				int end = HmacSha256.IndexOfText<string, string>(line, " ", start + Bzip2Decoder.l<string>(key, 68, 23), 958, 964);
				if (end == -1)
					end = HmacSha256.IndexOfText<string, string>(line, "\t", start + Bzip2Decoder.l<string>(key, 941, 1022), 212, 174);
				if (end == -1)
					end = Bzip2Decoder.l<string>(line, 312, 363);
				return (int)PemEncoding.ParseHexChecked(PemEncoding.SubstringRange(line, start + Bzip2Decoder.l<string>(key, 235, 184), end));
			}
			catch (Exception)
			{
				throw new ZipException(1, "Protocol error. Trailer line contains a non valid " + key + " value.");
			}
		}

		private void VerifyCrc(string line, string key, ChecksumState crc)
		{
			// The parsed value is compared with the CRC accumulated while decoding, as ints.
			if (ParseHexValue(line, key) != (int)crc.W())
				throw new ZipException(1, "Protocol error. Failed CRC32 verification.");
		}

		private void DecodeYencLine(byte[] line, int length, ChecksumState partCrc, ChecksumState totalCrc)
		{
			for (int i = 0; i < length; i++)
			{
				// '=' takes the next byte minus 64, and then 42 is subtracted, so 'k' (107) gives
				// 65. The same value goes to the output, the part CRC and the whole-file CRC.
				int value = (int)(line[i] == 61 ? line[++i] - 64u : line[i]);
				try
				{
					value -= 42;
					outputStream.D(value);
					partCrc.R(value);
					if (totalCrc != null)
						totalCrc.R(value);
				}
				catch (Exception ex)
				{
					throw new ZipException(ex);
				}
			}
		}

		/// <summary>
		/// Lines end at CR or LF, and empty lines are skipped, so CR LF produces one line. State 1
		/// expects "=ybegin ", state 2 expects "=ypart ", and state 3 decodes data until "=yend ".
		/// </summary>
		internal void DecodeYenc()
		{
			int state = 1;
			byte[] line = new byte[4096];
			int length = 0;
			string lastTrailer = null;
			ChecksumState partCrc = new ChecksumState();
			ChecksumState totalCrc = settings.M == 0 ? null : new ChecksumState();
			while (true)
			{
				int ch;
				try
				{
					ch = inputStream.O();
					UpdateProgress();
				}
				catch (IOException ex)
				{
					throw new ZipException(ex);
				}
				if (ch == -1)
				{
					// Text left without a line end becomes the trailer used for the final check;
					// otherwise the last "=yend" line is used.
					if (length > 0 || lastTrailer == null)
						lastTrailer = PemEncoding.DecodeSafeRange(line, 0, length);
					break;
				}
				if (ch != 13 && ch != 10)
				{
					line[length++] = (byte)ch;
					continue;
				}
				if (length == 0)
					continue;
				string text = PemEncoding.DecodeSafeRange(line, 0, length);
				switch (state)
				{
					case 1:
						RequireKeyword(text, "=ybegin ");
						int nameIndex = Utilities.CompareStrings<string, string>(text, " name=", 767, 764);
						// The name is everything after " name=" to the end of the line, spaces
						// included.
						fileName = nameIndex == -1 ? "" : PemEncoding.SkipChars(text, nameIndex + 6);
						// A "part=" in the header means a "=ypart" line must follow before the
						// data.
						state = Utilities.CompareStrings<string, string>(text, " part=", 570, 569) != -1 ? 2 : 3;
						break;
					case 2:
						RequireKeyword(text, "=ypart ");
						state = 3;
						break;
					case 3:
						if (EncodingGuard.CompareStrings<string, string>(text, "=yend ", 539, '\u0210'))
						{
							// A multipart trailer has its pcrc32 checked. The part CRC then
							// restarts and the state returns to 1, so concatenated parts decode
							// one after another while the whole-file CRC keeps accumulating.
							if (Utilities.CompareStrings<string, string>(text, " part=", 386, 385) != -1)
								VerifyCrc(text, " pcrc32=", partCrc);
							partCrc = new ChecksumState();
							lastTrailer = text;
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
			// With M 0 nothing is checked. With M 1, crc32 is checked only when the trailer
			// contains one, because ParseHexValue throws when the key is missing. Any other value
			// requires a matching crc32.
			switch (settings.M)
			{
				case 0:
					return;
				case 1:
					try
					{
						ParseHexValue(lastTrailer, " crc32=");
					}
					catch (Exception)
					{
						return;
					}
					break;
			}
			VerifyCrc(lastTrailer, " crc32=", totalCrc);
		}

		#endregion

		/// <summary>
		/// Passes the percentage to WorkQueueHandle.SetName when the constructor received an
		/// IIndexedSetter; otherwise the call does nothing.
		/// </summary>
		public void NotifyProgress(int c)
		{
			if (base.WorkQueueHandle != null)
				base.WorkQueueHandle.SetName(c);
		}
	}
}
