/*
 * Converts data between raw bytes and a set of numbered text forms: uuencode, base64 and its
 * URL-safe form, quoted-printable, percent encoding, ISO-2022-JP, yEnc, hex, XML character
 * references, a charset conversion, UTF-7 and base32. It also writes MD5, SHA1 and HMAC digests. A
 * caller picks the format and the input and output through setters or ApplyConfig, then calls
 * Encode or Decode; both go through RunModeCore, which chooses the streams, dispatches on the
 * format and closes in a finally block whatever it opened. Mode 1 runs the routines that turn
 * encoded text back into bytes, and mode 2 runs the ones that produce encoded text or a digest.
 * The routines share parseState, the line buffers with their offsets and the static lookup tables,
 * so an instance runs one operation at a time, and RunModeCore rejects a second one.
 */
using nsoftware.Sys.Internal.Public;
using MelmeTro.As2connectorOps;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AS2Connector34y
{
	/// <summary>
	/// Uses several inherited members in its own ways. Sequence is the input size used for
	/// progress. Suspended permits overwriting an existing output file. Deadline is the yEnc part
	/// size. Quiet switches base64 line breaks. FallbackSink is a caller's input stream, and
	/// SyncRoot guards the busy flag.
	/// </summary>
	internal sealed class MultiFormatCodec : ExpectSession
	{
		/// <summary>
		/// An algorithm name such as "SHA1", "MD5", "RIPEMD160" or "SHA-256", which EncodeHmac
		/// splits on "-"; a single-part name may carry one more part giving a bit length for
		/// truncation.
		/// </summary>
		private string hmacAlgorithm;

		internal EdiStream inputStream;

		internal EdiStream outputStream;

		/// <summary>
		/// The codes match the switches in RunModeCore: 0 uuencode, 1 base64, 2 quoted-printable, 3
		/// percent, 4 ISO-2022-JP, 5 yEnc, 6 MD5, 7 SHA1, 8 hex, 9 XML references, 10 HMAC, 11
		/// charset, 12 UTF-7, 13 base32, 14 URL-safe base64. Codes 6, 7 and 10 appear only in mode
		/// 2.
		/// </summary>
		protected internal int format;

		/// <summary>
		/// The plain-side file path. Mode 1 writes its output here when the path is not empty, and
		/// mode 2 reads its input from here when a file exists at the path.
		/// </summary>
		private string localFile;

		/// <summary>
		/// True only when RunModeCore created outputStream itself, so CloseStreams closes it; a
		/// stream supplied through parseState.Source is left open.
		/// </summary>
		private bool ownsOutput;

		/// <summary>
		/// Set when a run opened an output file. Mode 2 uuencode reads it to decide whether the
		/// begin line may take its name from the Label path, and the finally block in RunModeCore
		/// clears it.
		/// </summary>
		private bool outputFileCreated;

		/// <summary>
		/// Selects which of the two lineBuffers entries is outputBuffer; FlushQuotedPrintableLine
		/// flips it between 0 and 1 after each line.
		/// </summary>
		internal int bufferIndex;

		/// <summary>
		/// The read cursor into lineBuffer, shared by the uuencode routines. It is -1 until a
		/// routine sets it.
		/// </summary>
		internal int inputOffset;

		/// <summary>
		/// The write cursor into outputBuffer. For quoted-printable it also counts the bytes
		/// waiting for the current line, and it carries the length of a tail moved to the other
		/// buffer by a soft break.
		/// </summary>
		internal int outputOffset;

		/// <summary>
		/// Two 100-byte buffers that take turns as the quoted-printable line being built and the
		/// holder of the tail carried over. The spare room past 76 characters absorbs a three-byte
		/// escape plus the '=' and CRLF of a break.
		/// </summary>
		internal byte[][] lineBuffers;

		/// <summary>
		/// 63 bytes: one length character, 60 encoded characters and a CRLF, which is exactly one
		/// full uuencoded line of 45 data bytes. It also holds the header text scanned by
		/// ReadHeaderChunk and the raw input chunks read by EncodeUuencode.
		/// </summary>
		internal byte[] lineBuffer;

		internal byte[] outputBuffer;

		/// <summary>
		/// The number of encoded bytes per yEnc line. WriteYencData sizes its buffer one byte
		/// larger because an escape can push a line one byte past this limit.
		/// </summary>
		private int yencLineLength;

		/// <summary>
		/// After a run, this holds the file number reported by the file reader (mode 1) or by the
		/// rolling writer (mode 2).
		/// </summary>
		private int fileIndex;

		/// <summary>
		/// Switches UTF-7 to '&amp;' as the shift marker, with ',' standing in for '/'. ApplyConfig
		/// sets it for the UseModifiedUTF7 option through SetAbsoluteTimeout.
		/// </summary>
		private bool useModifiedUtf7;

		/// <summary>
		/// When true, DecodeBase64Stream throws error 26 on any byte that is neither a base64
		/// character nor CR, LF, space or tab. When false, such bytes are skipped.
		/// </summary>
		private bool requireBase64Chars;

		/// <summary>
		/// Indexed by character code minus 32, so space is entry 0. A true entry lets EncodePercent
		/// copy that byte unchanged. SetPrintableChar edits this per-instance copy.
		/// </summary>
		internal bool[] printableChars;

		/// <summary>
		/// Chooses upperHexChars over lowerHexChars for percent and hex output and for the CRC text
		/// in yEnc trailers.
		/// </summary>
		private bool upperCaseHex;

		/// <summary>
		/// Holds most settings and results. Payload is the plain-side bytes and Header the
		/// encoded-side bytes. Buffer is the HMAC key, and Label the encoded-side file. Source is a
		/// caller's output stream. Name and Title are the file name and the uuencode mode text.
		/// Length is the base64 line length and Total the maximum file size. Offset is the running
		/// mode, and Position and Count are the progress step and the next multiple. IsDone is
		/// HandleProgress, Index the yEnc CRC policy, and IsActive the base32 alphabet choice.
		/// </summary>
		private MemoryByteStream.ParseState parseState;

		/// <summary>
		/// The standard base64 alphabet indexed by 6-bit value. Base64Char swaps entries 62 and 63
		/// for '-' and '_' in URL-safe mode.
		/// </summary>
		private static char[] base64Chars = new char[64];

		/// <summary>
		/// Entries 0–31 hold the standard base32 alphabet and entries 32–63 the extended hex
		/// alphabet, so EncodeBase32 adds 32 to each index to switch between them.
		/// </summary>
		private static char[] base32Chars = new char[64];

		/// <summary>
		/// Maps ASCII codes to 6-bit values. -1 marks bytes that are skipped or rejected, and 99
		/// marks '=' padding, which the decoders test for explicitly.
		/// </summary>
		private static sbyte[] base64Values = new sbyte[128];

		/// <summary>
		/// Two 128-entry halves: the first maps the standard base32 alphabet and the second the
		/// extended hex alphabet. DecodeBase32 adds 128 to pick the second half, and 99 marks '='
		/// in both.
		/// </summary>
		private static sbyte[] base32Values = new sbyte[256];

		/// <summary>
		/// Decoders compare a byte against these lengths before indexing the tables; base32
		/// compares against half the length so that a lookup stays inside the chosen half.
		/// </summary>
		private static int base64ValuesLength = MultiFormatCodec.base64Values.Length;

		private static int base32ValuesLength = MultiFormatCodec.base32Values.Length;

		private static char[] lowerHexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

		private static char[] upperHexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

		/// <summary>
		/// Sets the defaults. The uuencode mode text is "755" and base64 lines are 76 characters.
		/// The progress step is 1 with HandleProgress on, base64 line breaks are on, the yEnc CRC
		/// policy is 2 and the HMAC algorithm is SHA1. The owner is kept as parseState.Context only
		/// when it is a jd, and NotifyProgress calls only that object. The 100-byte line buffers
		/// and the 63-byte lineBuffer are allocated here, with outputBuffer starting as the first
		/// line buffer. Every construction refills the static tables.
		/// </summary>
		public MultiFormatCodec(object owner, object config) : base(config)
		{
			this.parseState.Buffer = ComponentBase.EmptyBytes;
			this.hmacAlgorithm = "SHA1";
			this.parseState.Offset = 0;
			this.inputStream = null;
			this.outputStream = null;
			this.parseState.Position = 1;
			this.parseState.Count = 1;
			this.Sequence = 0L;
			this.parseState.IsDone = true;
			this.Suspended = false;
			this.format = 0;
			this.parseState.Name = "";
			this.parseState.Title = "755";
			this.parseState.Header = ComponentBase.EmptyBytes;
			this.parseState.Payload = ComponentBase.EmptyBytes;
			this.parseState.Label = "";
			this.localFile = "";
			this.FallbackSink = null;
			this.parseState.Source = null;
			this.parseState.IsFinal = false;
			this.ownsOutput = false;
			this.outputFileCreated = false;
			this.parseState.Length = 76;
			this.parseState.IsValid = false;
			this.parseState.Total = 0L;
			this.bufferIndex = 0;
			this.inputOffset = -1;
			this.outputOffset = -1;
			this.lineBuffers = null;
			this.lineBuffer = null;
			this.outputBuffer = null;
			this.Deadline = 0L;
			this.yencLineLength = 128;
			this.parseState.Index = 2;
			this.fileIndex = 0;
			this.useModifiedUtf7 = false;
			this.parseState.IsActive = false;
			this.requireBase64Chars = true;
			this.parseState.Context = null;
			this.Quiet = true;
			this.printableChars = new bool[] { false, false, false, false, false, false, false, false, false, false, true, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false };
			this.upperCaseHex = false;
			bool flag = !(owner is jd);
			if (!flag)
			{
				this.parseState.Context = (jd)owner;
			}
			this.lineBuffers = new byte[2][];
			this.lineBuffers[0] = new byte[100];
			this.lineBuffers[1] = new byte[100];
			this.lineBuffer = new byte[63];
			this.outputBuffer = this.lineBuffers[this.bufferIndex];
			this.InitializeTables();
		}

		/// <summary>
		/// Handles the options defined here and passes any other name to the base class. Each
		/// branch pairs an option name with a getter and a setter: one arm turns the current value
		/// into text, and the other stores a value taken from the option reader. HMACKey reads back
		/// the key bytes as a string, UseModifiedUTF7 is stored through SetAbsoluteTimeout, and
		/// HandleProgress writes parseState.IsDone. A branch that stores a value returns the empty
		/// string obj started with.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader option)
		{
			object obj = "";
			bool flag = !option.e("MaxFileSize");
			if (!flag)
			{
				flag = !option.M();
				if (!flag)
				{
					obj = RandomAccessFile.JoinStrings<object, object>("", this.GetMaxFileSize(), '%', 1);
				}
				else
				{
					this.SetMaxFileSize(option.F());
				}
			}
			else
			{
				flag = !option.e("HMACKey");
				if (!flag)
				{
					flag = !option.M();
					if (!flag)
					{
						obj = this.IsCustomEventQueue();
					}
					else
					{
						this.SetHmacKey(option.O());
					}
				}
				else
				{
					flag = !option.e("HMACAlgorithm");
					if (!flag)
					{
						flag = !option.M();
						if (!flag)
						{
							obj = this.ThrowPending();
						}
						else
						{
							this.SetHmacAlgorithm(option.O());
						}
					}
					else
					{
						flag = !option.e("Base64LineLength");
						if (!flag)
						{
							flag = !option.M();
							if (!flag)
							{
								obj = RandomAccessFile.JoinStrings<object, object>("", this.GetLineLength(), 'Y', 125);
							}
							else
							{
								this.SetLineLength(option.G());
							}
						}
						else
						{
							flag = !option.e("Base64LineBreak");
							if (!flag)
							{
								flag = !option.M();
								if (!flag)
								{
									obj = RandomAccessFile.JoinStrings<object, object>("", this.GetBase64LineBreak(), '\u001C', 56);
								}
								else
								{
									this.SetBase64LineBreak(option.D());
								}
							}
							else
							{
								flag = !option.e("UseModifiedUTF7");
								if (!flag)
								{
									flag = !option.M();
									if (!flag)
									{
										obj = RandomAccessFile.JoinStrings<object, object>("", this.GetUseModifiedUtf7(), '˃', 743);
									}
									else
									{
										this.SetAbsoluteTimeout(option.D());
									}
								}
								else
								{
									flag = !option.e("UseExtendedHexBase32");
									if (!flag)
									{
										flag = !option.M();
										if (!flag)
										{
											obj = RandomAccessFile.JoinStrings<object, object>("", this.GetUseExtendedHexBase32(), 'ɯ', 587);
										}
										else
										{
											this.SetUseExtendedHexBase32(option.D());
										}
									}
									else
									{
										flag = !option.e("RequireBase64Chars");
										if (!flag)
										{
											flag = !option.M();
											if (!flag)
											{
												obj = RandomAccessFile.JoinStrings<object, object>("", this.GetRequireBase64Chars(), '\u0094', 176);
											}
											else
											{
												this.SetRequireBase64Chars(option.D());
											}
										}
										else
										{
											flag = !option.e("HandleProgress");
											if (!flag)
											{
												flag = !option.M();
												if (!flag)
												{
													obj = RandomAccessFile.JoinStrings<object, object>("", this.parseState.IsDone, '͂', 870);
												}
												else
												{
													this.parseState.IsDone = option.D();
												}
											}
											else
											{
												obj = base.ApplyConfig(option);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return obj as string;
		}

		/// <summary>
		/// Runs mode 1. It reads encoded input from FallbackSink, from the file named by
		/// parseState.Label, or from parseState.Header, and writes the decoded or plain form.
		/// </summary>
		public void Encode()
		{
			this.RunMode(1);
		}

		/// <summary>
		/// Runs mode 2. It reads plain input from FallbackSink, from localFile when that file
		/// exists, or from parseState.Payload, and writes the encoded form or a digest.
		/// </summary>
		public void Decode()
		{
			this.RunMode(2);
		}

		/// <summary>
		/// Sets the same flag as the HandleProgress option; while it is false, ReportProgress
		/// returns without doing anything.
		/// </summary>
		public void SetHandleProgress(bool value)
		{
			this.parseState.IsDone = value;
		}

		/// <summary>
		/// A null array becomes an empty one before slicing. The stored bytes are the plain-side
		/// input for mode 2, and mode 1 replaces them when its output went to memory;
		/// AttachCurrentThread returns them.
		/// </summary>
		public void SetPayload(byte[] data)
		{
			data = CertificateCodec.NullToEmptyBytes(data);
			this.StorePayload(data, 0, data.Length);
		}

		public void StorePayload(byte[] data, int offset, int count)
		{
			this.parseState.Payload = CertificateCodec.SliceBytes(data, offset, count);
		}

		public byte[] AttachCurrentThread()
		{
			object result = this.parseState.Payload;
			return (byte[])result;
		}

		/// <summary>
		/// Stores the encoded-side bytes in parseState.Header. Mode 1 reads them when neither a
		/// caller stream nor a Label file is given, mode 2 replaces them with its in-memory output,
		/// and GetException returns them.
		/// </summary>
		public void SetKeyBytes(byte[] data)
		{
			data = CertificateCodec.NullToEmptyBytes(data);
			this.StoreKeyBytes(data, 0, data.Length);
		}

		public void StoreKeyBytes(byte[] data, int offset, int count)
		{
			this.parseState.Header = CertificateCodec.SliceBytes(data, offset, count);
		}

		public byte[] GetException()
		{
			System.Array result = this.parseState.Header;
			return result as byte[];
		}

		/// <summary>
		/// The value is not range-checked here. Mode 1 throws error 19 for a code its switch lacks,
		/// while mode 2 has no default case and writes nothing for such a code.
		/// </summary>
		public void SetFormat(int value)
		{
			this.format = value;
		}

		/// <summary>
		/// The number of base64 characters per line. EncodeBase64Stream compares it with a counter
		/// that grows by 4, so breaks appear only when this value is a multiple of 4.
		/// </summary>
		public int GetLineLength()
		{
			int result = this.parseState.Length;
			return result;
		}

		public void SetLineLength(int value)
		{
			this.parseState.Length = value;
		}

		/// <summary>
		/// parseState.Total, which CreateRollingOutput passes to RollingFileWriter when mode 2
		/// writes to a Label file.
		/// </summary>
		public long GetMaxFileSize()
		{
			long result = this.parseState.Total;
			return result;
		}

		public void SetMaxFileSize(long value)
		{
			this.parseState.Total = value;
		}

		/// <summary>
		/// Returns the HMAC key bytes as text through CertificateCodec.BytesToString; ApplyConfig
		/// uses it as the value of the HMACKey option.
		/// </summary>
		public string IsCustomEventQueue()
		{
			object result = CertificateCodec.BytesToString(this.parseState.Buffer);
			return (string)result;
		}

		/// <summary>
		/// A null or empty value clears the key. Text that starts with "0x" or "0X" and is longer
		/// than two characters is decoded as hex, so "0x0A0B" gives the bytes 0x0A and 0x0B. Any
		/// other text is stored as its encoded bytes. The hex path uses DecodeHexBytes, so an odd
		/// number of digits raises that method's error.
		/// </summary>
		public void SetHmacKey(string value)
		{
			bool flag = value != null && HashDeriveBytes.GetStringLength<string>(value, '\u0090', '\u0083') != 0;
			if (!flag)
			{
				this.parseState.Buffer = ComponentBase.EmptyBytes;
			}
			else
			{
				this.parseState.Buffer = CertificateCodec.EncodeDefault(value);
				flag = (this.parseState.Buffer.Length <= 2 || this.parseState.Buffer[0] != 48 || (this.parseState.Buffer[1] != 120 && this.parseState.Buffer[1] != 88));
				if (!flag)
				{
					this.parseState.Buffer = MultiFormatCodec.DecodeHexBytes(this.parseState.Buffer, 2, this.parseState.Buffer.Length - 2);
				}
			}
		}

		/// <summary>
		/// Returns hmacAlgorithm as the value of the HMACAlgorithm option.
		/// </summary>
		public string ThrowPending()
		{
			string text = this.hmacAlgorithm;
			return text;
		}

		public void SetHmacAlgorithm(string value)
		{
			this.hmacAlgorithm = value;
		}

		public bool GetUseModifiedUtf7()
		{
			bool flag = this.useModifiedUtf7;
			return flag;
		}

		/// <summary>
		/// Stores useModifiedUtf7; ApplyConfig sends the UseModifiedUTF7 option here.
		/// </summary>
		public void SetAbsoluteTimeout(bool value)
		{
			this.useModifiedUtf7 = value;
		}

		/// <summary>
		/// Kept in parseState.IsActive. True selects the extended hex alphabet, which EncodeBase32
		/// reaches at offset 32 and DecodeBase32 at offset 128.
		/// </summary>
		public bool GetUseExtendedHexBase32()
		{
			bool result = this.parseState.IsActive;
			return result;
		}

		public void SetUseExtendedHexBase32(bool value)
		{
			this.parseState.IsActive = value;
		}

		public bool GetRequireBase64Chars()
		{
			bool flag = this.requireBase64Chars;
			return flag;
		}

		public void SetRequireBase64Chars(bool value)
		{
			this.requireBase64Chars = value;
		}

		/// <summary>
		/// Moves the length bytes at offset to the front of lineBuffer, fills the rest of its 63
		/// bytes from the input, and returns the kept bytes plus the new ones as ASCII text. A read
		/// of -1 counts as zero bytes, so at end of input the caller gets the kept text back
		/// unchanged and can see that nothing was added. The unread tail stays at the front of
		/// lineBuffer, which is where DecodeUuencodeBlock expects the data after the header.
		/// </summary>
		private string ReadHeaderChunk(int offset, int length)
		{
			TimeUtilities.CopyArray(this.lineBuffer, offset, this.lineBuffer, 0, length);
			int num = this.inputStream.ReadBytes(this.lineBuffer, length, 63 - length);
			bool flag = num == -1;
			if (flag)
			{
				num = 0;
			}
			object result = CertificateCodec.DecodeAsciiRange(this.lineBuffer, 0, num + length);
			return (string)result;
		}

		/// <summary>
		/// Finds a "begin &lt;mode&gt; &lt;name&gt;" line with three states. State 1 looks for
		/// "begin ", state 2 splits off the mode at the next space into Title, and state 3 gathers
		/// the name up to the newline across as many chunks as it takes. It returns the name and
		/// leaves the first data bytes at the front of lineBuffer. Running out of input in state 1
		/// or state 3 throws protocol error 1.
		/// </summary>
		internal string ReadUuencodeHeader()
		{
			TextBuffer builder = null;
			int step = 1;
			string text = this.ReadHeaderChunk(0, 0);
			while (true)
			{
				int num;
				switch (step)
				{
				case 1:
				{
					bool flag = (num = StringIndexer.b<string, string>(text, "begin ", 868, 835)) != -1;
					if (flag)
					{
						step = 2;
						// rest counts the characters after the six of "begin "; they move to the
						// front so that state 2 starts at the mode.
						int rest = HashDeriveBytes.GetStringLength<string>(text, 'ʶ', 'ʥ') - (num + 6);
						text = this.ReadHeaderChunk(num + 6, rest);
					}
					else
					{
						// Without a match, the last five characters are kept so that a "begin "
						// split across two reads can still be found. If the next read adds
						// nothing, the text stays five characters long and the header is treated
						// as missing.
						text = this.ReadHeaderChunk(HashDeriveBytes.GetStringLength<string>(text, 'Ȓ', 'ȁ') - 5, 5);
						flag = (HashDeriveBytes.GetStringLength<string>(text, 'Ξ', '\u038D') != 5);
						if (!flag)
						{
							throw new ConnectorException2(1, "Protocol error.");
						}
					}
					break;
				}
				case 2:
				{
					bool flag = (num = StringIndexer.b<string, string>(text, " ", 823, 784)) != -1;
					if (flag)
					{
						this.parseState.Title = (string)CertificateCodec.SliceString(text, 0, num);
						step = 3;
						int rest = HashDeriveBytes.GetStringLength<string>(text, 'Ϳ', 'ͬ') - (num + 1);
						builder = new TextBuffer();
						text = this.ReadHeaderChunk(num + 1, rest);
					}
					else
					{
						// With no space in the chunk, the scan falls back to state 1 on the same
						// text.
						step = 1;
					}
					break;
				}
				case 3:
				{
					bool flag = (num = StringIndexer.b<string, string>(text, "\n", 644, 675)) != -1;
					if (flag)
					{
						// The bytes after the newline move to the front of lineBuffer for the
						// decoder; the returned string is ignored because text still holds this
						// chunk. When "\r\n" sits right before the newline, the CR is dropped from
						// the name.
						int rest = HashDeriveBytes.GetStringLength<string>(text, 'ù', 'ê') - (num + 1);
						this.ReadHeaderChunk(num + 1, rest);
						flag = (StringIndexer.b<string, string>(text, "\r\n", 648, 687) + 1 == num);
						if (flag)
						{
							num--;
						}
						text = (string)ContextHelper.JoinStrings<string, string>(builder.ToText(), CertificateCodec.SliceString(text, 0, num), 'Ɓ', 'ǈ');
						// A Name ending in a backslash is treated as a folder and the header name
						// is appended to it, so Name "in\" with header name "a.txt" gives
						// "in\a.txt".
						flag = As2Message.EndsWithToken<string, string>(this.parseState.Name, ComponentBase.Backslash, 944, 993);
						if (flag)
						{
							this.parseState.Name = (string)ContextHelper.JoinStrings<string, string>(this.parseState.Name, text, 'ϭ', 'Τ');
						}
						else
						{
							this.parseState.Name = text;
						}
						return this.parseState.Name;
					}
					// With no newline yet, all but the last character go into builder, and the
					// last character is kept while more is read. A one-character result means the
					// input ended inside the name.
					int length = HashDeriveBytes.GetStringLength<string>(text, 'w', 'd');
					builder.AppendText(CertificateCodec.SliceString(text, 0, length - 1));
					text = this.ReadHeaderChunk(length - 1, 1);
					flag = (text.Length == 1);
					if (flag)
					{
						throw new ConnectorException2(1, "Protocol error.");
					}
					break;
				}
				}
			}
		}

		/// <summary>
		/// Refuses an existing file with error 8 unless Suspended is true, and calls
		/// TryCreateDirectory when the file is absent. An IOException while opening becomes error 4
		/// when the file exists and error 3 when it does not.
		/// </summary>
		private void CreateOutputFile(string path)
		{
			SafeFile file = new SafeFile(path);
			bool flag = !this.Suspended && file.Exists();
			if (flag)
			{
				throw new ConnectorException2(8, MatchReader.JoinOrReplace<string, string, string>("File \"", path, "\" exists and Overwrite is set to false.", 79, 15));
			}
			flag = !file.Exists();
			if (flag)
			{
				file.TryCreateDirectory();
			}
			try
			{
				this.outputStream = new WrapperStream(new LocalFileWriter(path));
			}
			catch (IOException)
			{
				flag = file.Exists();
				if (flag)
				{
					throw new ConnectorException2(4, MatchReader.JoinOrReplace<string, string, string>("Cannot open file \"", path, "\".", 468, 404));
				}
				throw new ConnectorException2(3, "Cannot create file \"" + path + "\".");
			}
		}

		/// <summary>
		/// Opens a RollingFileWriter with the maximum file size and the Suspended flag; RunModeCore
		/// later reads fileIndex from it.
		/// </summary>
		private void CreateRollingOutput(string path)
		{
			this.outputStream = new RollingFileWriter(path, this.parseState.Total, this.Suspended);
		}

		/// <summary>
		/// Returns true only when path resolves to a location strictly below folder, where an empty
		/// folder means the current directory, and the comparison ignores case. Appending a
		/// separator to the root keeps "out" from matching "outer\x", and the length test rejects
		/// the folder itself. Any resolution error gives false. For folder "in\" and path
		/// "in\..\x.txt", the full path leaves the root and the result is false.
		/// </summary>
		private static bool IsWithinFolder(string folder, string path)
		{
			try
			{
				string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					root += Path.DirectorySeparatorChar;
				}
				string full = Path.GetFullPath(path);
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Closes the input only when this run created it (IsFinal) and the output only when
		/// ownsOutput is set, so caller streams stay open. IOExceptions on close are ignored, and
		/// both fields are cleared for the next run.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (this.parseState.IsFinal && this.inputStream != null)
				{
					this.inputStream.Close();
				}
			}
			catch (IOException)
			{
			}
			try
			{
				if (this.ownsOutput && this.outputStream != null)
				{
					this.outputStream.Close();
				}
			}
			catch (IOException)
			{
			}
			this.inputStream = null;
			this.outputStream = null;
		}

		/// <summary>
		/// The public entry for mode 1 or 2. Any other value passes the busy check and then runs no
		/// routine.
		/// </summary>
		public void RunMode(int mode)
		{
			this.RunModeCore(mode);
		}

		/// <summary>
		/// Marks the instance busy, chooses the input and output, runs the format routine, and in
		/// finally closes owned streams and clears the busy mark. Caller streams (FallbackSink for
		/// input, parseState.Source for output) take precedence over files and memory buffers.
		/// Output written to a StreamBuffer ends up in Payload for mode 1 or in Header for mode 2.
		/// </summary>
		private void RunModeCore(int mode)
		{
			object value;
			// Between these two calls on SyncRoot, the busy check and the setting of Offset happen
			// together, so a call that arrives during a run throws error 9 instead of sharing the
			// buffers.
			DsaReaderKey.DisposeLocked<object>(value = this.SyncRoot, 14, 86);
			try
			{
				bool flag = this.parseState.Offset != 0;
				if (flag)
				{
					throw new ConnectorException2(9, "Control is busy.");
				}
				this.parseState.Offset = mode;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor<object>(value, '͢', 793);
			}
			// With a nonzero step, progress starts by reporting 0. Count is reset to 1 on every
			// run so that ReportProgress counts multiples from the beginning.
			bool flag2 = this.parseState.Position != 0;
			if (flag2)
			{
				this.NotifyProgress(0);
			}
			this.parseState.Count = 1;
			try
			{
				try
				{
					// These are reset on every run; IsFinal and ownsOutput turn true only for
					// streams created below.
					this.inputStream = this.FallbackSink;
					this.outputStream = this.parseState.Source;
					this.ownsOutput = false;
					this.parseState.IsFinal = false;
					switch (mode)
					{
					case 1:
					{
						bool flag = this.inputStream == null;
						if (flag)
						{
							flag = (HashDeriveBytes.GetStringLength<string>(this.parseState.Label, '6', '%') > 0);
							if (flag)
							{
								this.inputStream = new FileReaderStream(this.parseState.Label);
							}
							else
							{
								this.inputStream = new MemoryByteStream(this.parseState.Header);
							}
							this.parseState.IsFinal = true;
						}
						// For uuencode, the header is read before any output is opened.
						// headerFolder keeps Name only when it ends in a backslash, and it bounds
						// where the header's file name may point.
						string headerFolder = "";
						flag = (this.format == 0);
						if (flag)
						{
							headerFolder = As2Message.EndsWithToken<string, string>(this.parseState.Name, ComponentBase.Backslash, 944, 993) ? this.parseState.Name : "";
							this.parseState.Name = this.ReadUuencodeHeader();
						}
						flag = (this.outputStream == null);
						if (flag)
						{
							flag = (HashDeriveBytes.GetStringLength<string>(this.localFile, '\u0093', '\u0080') > 0);
							if (flag)
							{
								this.CreateOutputFile(this.localFile);
								this.outputFileCreated = true;
							}
							else
							{
								// A file name from the uuencode header is used only when it
								// resolves inside headerFolder. Otherwise error 3 is thrown before
								// anything is created.
								flag = (this.format == 0 && HashDeriveBytes.GetStringLength<string>(this.parseState.Name, 'ː', '˃') > 0);
								if (flag)
								{
									if (!MultiFormatCodec.IsWithinFolder(headerFolder, this.parseState.Name))
									{
										throw new ConnectorException2(3, "Cannot create file \"" + this.parseState.Name + "\".");
									}
									this.CreateOutputFile(this.parseState.Name);
									this.outputFileCreated = true;
								}
								else
								{
									this.outputStream = new StreamBuffer();
								}
							}
							this.ownsOutput = true;
						}
						// Sequence, the input length measured before decoding, is the base for
						// percentages. A stream that cannot report it raises error event 20 and
						// sets Sequence to 0, which turns percentages off.
						flag = (this.parseState.Position != 0);
						if (flag)
						{
							try
							{
								this.Sequence = this.inputStream.ComputeLength();
							}
							catch (Exception)
							{
								this.OnError(20, "The specified stream does not support Available().");
								this.Sequence = 0L;
							}
						}
						switch (this.format)
						{
						case 0:
							this.DecodeUuencodeBlock();
							break;
						case 1:
							this.DecodeBase64();
							break;
						case 2:
							this.DecodeQuotedPrintable();
							break;
						case 3:
							this.DecodePercent();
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
							this.DecodeXmlEntities();
							break;
						case 11:
							this.ConvertFromCharset();
							break;
						case 12:
							this.EncodeUtf7(null);
							break;
						case 13:
							this.DecodeBase32();
							break;
						case 14:
							this.DecodeBase64Url();
							break;
						default:
							throw new ConnectorException2(19, "The current format does not support decoding.");
						}
						// After the routine, a file reader reports its file number into fileIndex,
						// and memory output becomes parseState.Payload.
						flag = (this.inputStream is FileReaderStream);
						if (flag)
						{
							this.fileIndex = ((FileReaderStream)this.inputStream).GetFileNumber();
						}
						flag = (this.outputStream is StreamBuffer);
						if (flag)
						{
							this.parseState.Payload = (byte[])((StreamBuffer)this.outputStream).ToByteArray();
						}
						break;
					}
					case 2:
					{
						bool flag = this.inputStream == null;
						if (flag)
						{
							// localFile is opened only when a file exists at that path; otherwise
							// the plain bytes come from Payload. A FileNotFoundException raised
							// between the check and the open becomes error 4.
							flag = new SafeFile(this.localFile).Exists();
							if (flag)
							{
								try
								{
									this.inputStream = new CharTable(new FileBackedStream(this.localFile));
								}
								catch (FileNotFoundException)
								{
									throw new ConnectorException2(4, MatchReader.JoinOrReplace<string, string, string>("Cannot open file \"", this.localFile, "\".", 382, 318));
								}
							}
							else
							{
								this.inputStream = new MemoryByteStream(this.parseState.Payload);
							}
							this.parseState.IsFinal = true;
						}
						flag = (this.outputStream == null);
						if (flag)
						{
							// A Label path gets a RollingFileWriter, and fileIndex is reset before
							// that writer starts counting files.
							flag = (HashDeriveBytes.GetStringLength<string>(this.parseState.Label, 'ʼ', 'ʯ') > 0);
							if (flag)
							{
								this.fileIndex = 0;
								this.CreateRollingOutput(this.parseState.Label);
								this.outputFileCreated = true;
							}
							else
							{
								this.outputStream = new StreamBuffer();
							}
							this.ownsOutput = true;
						}
						flag = (this.parseState.Position != 0);
						if (flag)
						{
							try
							{
								this.Sequence = this.inputStream.ComputeLength();
							}
							catch (Exception)
							{
								this.OnError(20, "The specified stream does not support Available().");
								this.Sequence = 0L;
							}
						}
						switch (this.format)
						{
						case 0:
							// Uuencode needs a name for its begin line. With an output file and no
							// Name, the Label path is used; with no output file and no Name, error
							// 7 is thrown.
							flag = (this.outputFileCreated && HashDeriveBytes.GetStringLength<string>(this.parseState.Name, 'ì', 'ÿ') == 0);
							if (flag)
							{
								this.parseState.Name = this.parseState.Label;
							}
							else
							{
								flag = (!this.outputFileCreated && HashDeriveBytes.GetStringLength<string>(this.parseState.Name, 'ƴ', 'Ƨ') == 0);
								if (flag)
								{
									throw new ConnectorException2(7, "No FileName is provided.");
								}
							}
							this.EncodeUuencode();
							break;
						case 1:
							this.EncodeBase64();
							break;
						case 2:
							this.EncodeQuotedPrintable();
							break;
						case 3:
							this.EncodePercent();
							break;
						case 4:
							this.EncodeIso2022Jp();
							break;
						case 6:
							this.WriteHash("MD5");
							break;
						case 7:
							this.WriteHash("SHA1");
							break;
						case 5:
							this.EncodeYenc();
							break;
						case 8:
							this.EncodeHex();
							break;
						case 9:
							this.EncodeXmlEntities();
							break;
						case 10:
							this.EncodeHmac();
							break;
						case 11:
							this.ConvertToCharset();
							break;
						case 12:
							this.DecodeUtf7(null);
							break;
						case 13:
							this.EncodeBase32();
							break;
						case 14:
							this.EncodeBase64Mime();
							break;
						}
						// As in mode 1, the rolling writer's file index and any in-memory output
						// are collected, with the output going to Header here.
						flag = (this.outputStream is RollingFileWriter);
						if (flag)
						{
							this.fileIndex = ((RollingFileWriter)this.outputStream).GetFileIndex();
						}
						flag = (this.outputStream is StreamBuffer);
						if (flag)
						{
							this.parseState.Header = (byte[])((StreamBuffer)this.outputStream).ToByteArray();
						}
						break;
					}
					}
				}
				catch (IOException ex)
				{
					// Only IOException is wrapped here; a ConnectorException2 thrown by a routine
					// passes through unchanged.
					throw new ConnectorException2((Exception)ex);
				}
			}
			finally
			{
				// Runs after success and after failure: streams opened here are closed, the busy
				// mark is cleared so a later call can start, and outputFileCreated is reset.
				this.CloseStreams();
				this.parseState.Offset = 0;
				this.outputFileCreated = false;
			}
		}

		/// <summary>
		/// Calls NotifyProgress at every multiple of the step Position that the consumed percentage
		/// has reached, with Count holding the next multiple. Consumed bytes are Sequence minus the
		/// input's current ComputeLength. For example, with a step of 10, a Sequence of 1000 and
		/// 350 bytes left, the percentage is 65, so 10 through 60 are reported and Count ends at 7.
		/// Nothing happens when HandleProgress is off, the step is 0 or the total is 0. An
		/// IOException becomes error 5.
		/// </summary>
		private void ReportProgress()
		{
			bool flag = this.parseState.IsDone && this.parseState.Position != 0 && this.Sequence != 0L;
			if (!flag)
			{
				return;
			}
			try
			{
				int num = (int)((this.Sequence - this.inputStream.ComputeLength()) * 100L / this.Sequence);
				while (true)
				{
					flag = (num >= this.parseState.Position * this.parseState.Count);
					if (!flag)
					{
						break;
					}
					this.NotifyProgress(this.parseState.Position * this.parseState.Count);
					this.parseState.Count++;
				}
			}
			catch (IOException)
			{
				throw new ConnectorException2(5, "Cannot read from input stream.");
			}
		}

		internal void InitializeTables()
		{
			MultiFormatCodec.base64Chars[0] = 'A';
			MultiFormatCodec.base64Chars[1] = 'B';
			MultiFormatCodec.base64Chars[2] = 'C';
			MultiFormatCodec.base64Chars[3] = 'D';
			MultiFormatCodec.base64Chars[4] = 'E';
			MultiFormatCodec.base64Chars[5] = 'F';
			MultiFormatCodec.base64Chars[6] = 'G';
			MultiFormatCodec.base64Chars[7] = 'H';
			MultiFormatCodec.base64Chars[8] = 'I';
			MultiFormatCodec.base64Chars[9] = 'J';
			MultiFormatCodec.base64Chars[10] = 'K';
			MultiFormatCodec.base64Chars[11] = 'L';
			MultiFormatCodec.base64Chars[12] = 'M';
			MultiFormatCodec.base64Chars[13] = 'N';
			MultiFormatCodec.base64Chars[14] = 'O';
			MultiFormatCodec.base64Chars[15] = 'P';
			MultiFormatCodec.base64Chars[16] = 'Q';
			MultiFormatCodec.base64Chars[17] = 'R';
			MultiFormatCodec.base64Chars[18] = 'S';
			MultiFormatCodec.base64Chars[19] = 'T';
			MultiFormatCodec.base64Chars[20] = 'U';
			MultiFormatCodec.base64Chars[21] = 'V';
			MultiFormatCodec.base64Chars[22] = 'W';
			MultiFormatCodec.base64Chars[23] = 'X';
			MultiFormatCodec.base64Chars[24] = 'Y';
			MultiFormatCodec.base64Chars[25] = 'Z';
			MultiFormatCodec.base64Chars[26] = 'a';
			MultiFormatCodec.base64Chars[27] = 'b';
			MultiFormatCodec.base64Chars[28] = 'c';
			MultiFormatCodec.base64Chars[29] = 'd';
			MultiFormatCodec.base64Chars[30] = 'e';
			MultiFormatCodec.base64Chars[31] = 'f';
			MultiFormatCodec.base64Chars[32] = 'g';
			MultiFormatCodec.base64Chars[33] = 'h';
			MultiFormatCodec.base64Chars[34] = 'i';
			MultiFormatCodec.base64Chars[35] = 'j';
			MultiFormatCodec.base64Chars[36] = 'k';
			MultiFormatCodec.base64Chars[37] = 'l';
			MultiFormatCodec.base64Chars[38] = 'm';
			MultiFormatCodec.base64Chars[39] = 'n';
			MultiFormatCodec.base64Chars[40] = 'o';
			MultiFormatCodec.base64Chars[41] = 'p';
			MultiFormatCodec.base64Chars[42] = 'q';
			MultiFormatCodec.base64Chars[43] = 'r';
			MultiFormatCodec.base64Chars[44] = 's';
			MultiFormatCodec.base64Chars[45] = 't';
			MultiFormatCodec.base64Chars[46] = 'u';
			MultiFormatCodec.base64Chars[47] = 'v';
			MultiFormatCodec.base64Chars[48] = 'w';
			MultiFormatCodec.base64Chars[49] = 'x';
			MultiFormatCodec.base64Chars[50] = 'y';
			MultiFormatCodec.base64Chars[51] = 'z';
			MultiFormatCodec.base64Chars[52] = '0';
			MultiFormatCodec.base64Chars[53] = '1';
			MultiFormatCodec.base64Chars[54] = '2';
			MultiFormatCodec.base64Chars[55] = '3';
			MultiFormatCodec.base64Chars[56] = '4';
			MultiFormatCodec.base64Chars[57] = '5';
			MultiFormatCodec.base64Chars[58] = '6';
			MultiFormatCodec.base64Chars[59] = '7';
			MultiFormatCodec.base64Chars[60] = '8';
			MultiFormatCodec.base64Chars[61] = '9';
			MultiFormatCodec.base64Chars[62] = '+';
			MultiFormatCodec.base64Chars[63] = '/';
			// '-' and '_' are set to -1 so that standard decoding does not accept them;
			// DecodeBase64Stream maps them itself in URL-safe mode.
			MultiFormatCodec.base64Values[45] = -1;
			MultiFormatCodec.base64Values[95] = -1;
			MultiFormatCodec.base64Values[0] = -1;
			MultiFormatCodec.base64Values[1] = -1;
			MultiFormatCodec.base64Values[2] = -1;
			MultiFormatCodec.base64Values[3] = -1;
			MultiFormatCodec.base64Values[4] = -1;
			MultiFormatCodec.base64Values[5] = -1;
			MultiFormatCodec.base64Values[6] = -1;
			MultiFormatCodec.base64Values[7] = -1;
			MultiFormatCodec.base64Values[8] = -1;
			MultiFormatCodec.base64Values[9] = -1;
			MultiFormatCodec.base64Values[10] = -1;
			MultiFormatCodec.base64Values[11] = -1;
			MultiFormatCodec.base64Values[12] = -1;
			MultiFormatCodec.base64Values[13] = -1;
			MultiFormatCodec.base64Values[14] = -1;
			MultiFormatCodec.base64Values[15] = -1;
			MultiFormatCodec.base64Values[16] = -1;
			MultiFormatCodec.base64Values[17] = -1;
			MultiFormatCodec.base64Values[18] = -1;
			MultiFormatCodec.base64Values[19] = -1;
			MultiFormatCodec.base64Values[20] = -1;
			MultiFormatCodec.base64Values[21] = -1;
			MultiFormatCodec.base64Values[22] = -1;
			MultiFormatCodec.base64Values[23] = -1;
			MultiFormatCodec.base64Values[24] = -1;
			MultiFormatCodec.base64Values[25] = -1;
			MultiFormatCodec.base64Values[26] = -1;
			MultiFormatCodec.base64Values[27] = -1;
			MultiFormatCodec.base64Values[28] = -1;
			MultiFormatCodec.base64Values[29] = -1;
			MultiFormatCodec.base64Values[30] = -1;
			MultiFormatCodec.base64Values[31] = -1;
			MultiFormatCodec.base64Values[32] = -1;
			MultiFormatCodec.base64Values[33] = -1;
			MultiFormatCodec.base64Values[34] = -1;
			MultiFormatCodec.base64Values[35] = -1;
			MultiFormatCodec.base64Values[36] = -1;
			MultiFormatCodec.base64Values[37] = -1;
			MultiFormatCodec.base64Values[38] = -1;
			MultiFormatCodec.base64Values[39] = -1;
			MultiFormatCodec.base64Values[40] = -1;
			MultiFormatCodec.base64Values[41] = -1;
			MultiFormatCodec.base64Values[42] = -1;
			MultiFormatCodec.base64Values[43] = 62;
			MultiFormatCodec.base64Values[44] = -1;
			MultiFormatCodec.base64Values[46] = -1;
			MultiFormatCodec.base64Values[47] = 63;
			MultiFormatCodec.base64Values[48] = 52;
			MultiFormatCodec.base64Values[49] = 53;
			MultiFormatCodec.base64Values[50] = 54;
			MultiFormatCodec.base64Values[51] = 55;
			MultiFormatCodec.base64Values[52] = 56;
			MultiFormatCodec.base64Values[53] = 57;
			MultiFormatCodec.base64Values[54] = 58;
			MultiFormatCodec.base64Values[55] = 59;
			MultiFormatCodec.base64Values[56] = 60;
			MultiFormatCodec.base64Values[57] = 61;
			MultiFormatCodec.base64Values[58] = -1;
			MultiFormatCodec.base64Values[59] = -1;
			MultiFormatCodec.base64Values[60] = -1;
			// 99 marks '=' padding. It lies outside the 0–63 range of real values, so the decoders
			// can tell padding apart from data.
			MultiFormatCodec.base64Values[61] = 99;
			MultiFormatCodec.base64Values[62] = -1;
			MultiFormatCodec.base64Values[63] = -1;
			MultiFormatCodec.base64Values[64] = -1;
			MultiFormatCodec.base64Values[65] = 0;
			MultiFormatCodec.base64Values[66] = 1;
			MultiFormatCodec.base64Values[67] = 2;
			MultiFormatCodec.base64Values[68] = 3;
			MultiFormatCodec.base64Values[69] = 4;
			MultiFormatCodec.base64Values[70] = 5;
			MultiFormatCodec.base64Values[71] = 6;
			MultiFormatCodec.base64Values[72] = 7;
			MultiFormatCodec.base64Values[73] = 8;
			MultiFormatCodec.base64Values[74] = 9;
			MultiFormatCodec.base64Values[75] = 10;
			MultiFormatCodec.base64Values[76] = 11;
			MultiFormatCodec.base64Values[77] = 12;
			MultiFormatCodec.base64Values[78] = 13;
			MultiFormatCodec.base64Values[79] = 14;
			MultiFormatCodec.base64Values[80] = 15;
			MultiFormatCodec.base64Values[81] = 16;
			MultiFormatCodec.base64Values[82] = 17;
			MultiFormatCodec.base64Values[83] = 18;
			MultiFormatCodec.base64Values[84] = 19;
			MultiFormatCodec.base64Values[85] = 20;
			MultiFormatCodec.base64Values[86] = 21;
			MultiFormatCodec.base64Values[87] = 22;
			MultiFormatCodec.base64Values[88] = 23;
			MultiFormatCodec.base64Values[89] = 24;
			MultiFormatCodec.base64Values[90] = 25;
			MultiFormatCodec.base64Values[91] = -1;
			MultiFormatCodec.base64Values[92] = -1;
			MultiFormatCodec.base64Values[93] = -1;
			MultiFormatCodec.base64Values[94] = -1;
			MultiFormatCodec.base64Values[96] = -1;
			MultiFormatCodec.base64Values[97] = 26;
			MultiFormatCodec.base64Values[98] = 27;
			MultiFormatCodec.base64Values[99] = 28;
			MultiFormatCodec.base64Values[100] = 29;
			MultiFormatCodec.base64Values[101] = 30;
			MultiFormatCodec.base64Values[102] = 31;
			MultiFormatCodec.base64Values[103] = 32;
			MultiFormatCodec.base64Values[104] = 33;
			MultiFormatCodec.base64Values[105] = 34;
			MultiFormatCodec.base64Values[106] = 35;
			MultiFormatCodec.base64Values[107] = 36;
			MultiFormatCodec.base64Values[108] = 37;
			MultiFormatCodec.base64Values[109] = 38;
			MultiFormatCodec.base64Values[110] = 39;
			MultiFormatCodec.base64Values[111] = 40;
			MultiFormatCodec.base64Values[112] = 41;
			MultiFormatCodec.base64Values[113] = 42;
			MultiFormatCodec.base64Values[114] = 43;
			MultiFormatCodec.base64Values[115] = 44;
			MultiFormatCodec.base64Values[116] = 45;
			MultiFormatCodec.base64Values[117] = 46;
			MultiFormatCodec.base64Values[118] = 47;
			MultiFormatCodec.base64Values[119] = 48;
			MultiFormatCodec.base64Values[120] = 49;
			MultiFormatCodec.base64Values[121] = 50;
			MultiFormatCodec.base64Values[122] = 51;
			// Entries 32–63 repeat letters because they hold the extended hex alphabet: '0'–'9'
			// followed by 'A'–'V'.
			MultiFormatCodec.base32Chars[0] = 'A';
			MultiFormatCodec.base32Chars[1] = 'B';
			MultiFormatCodec.base32Chars[2] = 'C';
			MultiFormatCodec.base32Chars[3] = 'D';
			MultiFormatCodec.base32Chars[4] = 'E';
			MultiFormatCodec.base32Chars[5] = 'F';
			MultiFormatCodec.base32Chars[6] = 'G';
			MultiFormatCodec.base32Chars[7] = 'H';
			MultiFormatCodec.base32Chars[8] = 'I';
			MultiFormatCodec.base32Chars[9] = 'J';
			MultiFormatCodec.base32Chars[10] = 'K';
			MultiFormatCodec.base32Chars[11] = 'L';
			MultiFormatCodec.base32Chars[12] = 'M';
			MultiFormatCodec.base32Chars[13] = 'N';
			MultiFormatCodec.base32Chars[14] = 'O';
			MultiFormatCodec.base32Chars[15] = 'P';
			MultiFormatCodec.base32Chars[16] = 'Q';
			MultiFormatCodec.base32Chars[17] = 'R';
			MultiFormatCodec.base32Chars[18] = 'S';
			MultiFormatCodec.base32Chars[19] = 'T';
			MultiFormatCodec.base32Chars[20] = 'U';
			MultiFormatCodec.base32Chars[21] = 'V';
			MultiFormatCodec.base32Chars[22] = 'W';
			MultiFormatCodec.base32Chars[23] = 'X';
			MultiFormatCodec.base32Chars[24] = 'Y';
			MultiFormatCodec.base32Chars[25] = 'Z';
			MultiFormatCodec.base32Chars[26] = '2';
			MultiFormatCodec.base32Chars[27] = '3';
			MultiFormatCodec.base32Chars[28] = '4';
			MultiFormatCodec.base32Chars[29] = '5';
			MultiFormatCodec.base32Chars[30] = '6';
			MultiFormatCodec.base32Chars[31] = '7';
			MultiFormatCodec.base32Chars[32] = '0';
			MultiFormatCodec.base32Chars[33] = '1';
			MultiFormatCodec.base32Chars[34] = '2';
			MultiFormatCodec.base32Chars[35] = '3';
			MultiFormatCodec.base32Chars[36] = '4';
			MultiFormatCodec.base32Chars[37] = '5';
			MultiFormatCodec.base32Chars[38] = '6';
			MultiFormatCodec.base32Chars[39] = '7';
			MultiFormatCodec.base32Chars[40] = '8';
			MultiFormatCodec.base32Chars[41] = '9';
			MultiFormatCodec.base32Chars[42] = 'A';
			MultiFormatCodec.base32Chars[43] = 'B';
			MultiFormatCodec.base32Chars[44] = 'C';
			MultiFormatCodec.base32Chars[45] = 'D';
			MultiFormatCodec.base32Chars[46] = 'E';
			MultiFormatCodec.base32Chars[47] = 'F';
			MultiFormatCodec.base32Chars[48] = 'G';
			MultiFormatCodec.base32Chars[49] = 'H';
			MultiFormatCodec.base32Chars[50] = 'I';
			MultiFormatCodec.base32Chars[51] = 'J';
			MultiFormatCodec.base32Chars[52] = 'K';
			MultiFormatCodec.base32Chars[53] = 'L';
			MultiFormatCodec.base32Chars[54] = 'M';
			MultiFormatCodec.base32Chars[55] = 'N';
			MultiFormatCodec.base32Chars[56] = 'O';
			MultiFormatCodec.base32Chars[57] = 'P';
			MultiFormatCodec.base32Chars[58] = 'Q';
			MultiFormatCodec.base32Chars[59] = 'R';
			MultiFormatCodec.base32Chars[60] = 'S';
			MultiFormatCodec.base32Chars[61] = 'T';
			MultiFormatCodec.base32Chars[62] = 'U';
			MultiFormatCodec.base32Chars[63] = 'V';
			// The first half of base32Values covers the standard alphabet: '2'–'7' map to 26–31,
			// '=' to 99 and 'A'–'Z' to 0–25, and the gaps between them are -1.
			for (int i = 0; i < 50; i++)
			{
				MultiFormatCodec.base32Values[i] = -1;
			}
			MultiFormatCodec.base32Values[50] = 26;
			MultiFormatCodec.base32Values[51] = 27;
			MultiFormatCodec.base32Values[52] = 28;
			MultiFormatCodec.base32Values[53] = 29;
			MultiFormatCodec.base32Values[54] = 30;
			MultiFormatCodec.base32Values[55] = 31;
			MultiFormatCodec.base32Values[56] = -1;
			MultiFormatCodec.base32Values[57] = -1;
			MultiFormatCodec.base32Values[58] = -1;
			MultiFormatCodec.base32Values[59] = -1;
			MultiFormatCodec.base32Values[60] = -1;
			MultiFormatCodec.base32Values[61] = 99;
			MultiFormatCodec.base32Values[62] = -1;
			MultiFormatCodec.base32Values[63] = -1;
			MultiFormatCodec.base32Values[64] = -1;
			for (int i = 0; i < 26; i++)
			{
				MultiFormatCodec.base32Values[65 + i] = (sbyte)i;
			}
			// Entries 91–127 end the first half and entries 128–175 begin the second. The second
			// half stores the extended hex alphabet at 128 plus each character code: 176–185 for
			// '0'–'9', 189 for '=' and 193–214 for 'A'–'V'.
			for (int i = 91; i < 176; i++)
			{
				MultiFormatCodec.base32Values[i] = -1;
			}
			for (int i = 0; i < 10; i++)
			{
				MultiFormatCodec.base32Values[176 + i] = (sbyte)i;
			}
			MultiFormatCodec.base32Values[186] = -1;
			MultiFormatCodec.base32Values[187] = -1;
			MultiFormatCodec.base32Values[188] = -1;
			MultiFormatCodec.base32Values[189] = 99;
			MultiFormatCodec.base32Values[190] = -1;
			MultiFormatCodec.base32Values[191] = -1;
			MultiFormatCodec.base32Values[192] = -1;
			for (int i = 0; i < 22; i++)
			{
				MultiFormatCodec.base32Values[193 + i] = (sbyte)(10 + i);
			}
			for (int i = 215; i < 256; i++)
			{
				MultiFormatCodec.base32Values[i] = -1;
			}
		}

		/// <summary>
		/// Kept in the inherited Quiet flag; EncodeBase64 passes it on as the lineBreaks switch.
		/// </summary>
		public bool GetBase64LineBreak()
		{
			bool flag = this.Quiet;
			return flag;
		}

		public void SetBase64LineBreak(bool value)
		{
			this.Quiet = value;
		}

		/// <summary>
		/// Format 14 in mode 2 writes the URL-safe alphabet with no '=' padding and no line breaks,
		/// because urlSafe suppresses both regardless of the other flags.
		/// </summary>
		internal void EncodeBase64Mime()
		{
			this.EncodeBase64Stream(this.inputStream, this.outputStream, this.Quiet, false, true);
		}

		/// <summary>
		/// Format 1 writes the standard alphabet with '=' padding, and a CRLF after every
		/// parseState.Length characters when Base64LineBreak is on.
		/// </summary>
		internal void EncodeBase64()
		{
			this.EncodeBase64Stream(this.inputStream, this.outputStream, this.Quiet, true, false);
		}

		/// <summary>
		/// Maps a 6-bit value to its character; in URL-safe mode, 62 becomes '-' and 63 becomes
		/// '_'.
		/// </summary>
		private static char Base64Char(int value, bool urlSafe)
		{
			bool flag = urlSafe;
			char result;
			if (flag)
			{
				flag = (value == 62);
				if (flag)
				{
					result = '-';
					return result;
				}
				flag = (value == 63);
				if (flag)
				{
					result = '_';
					return result;
				}
			}
			result = MultiFormatCodec.base64Chars[value];
			return result;
		}

		/// <summary>
		/// Reads three bytes at a time and writes four characters for each full group, fewer for a
		/// short last group. Progress is reported only when the streams are the instance's own, so
		/// nested uses such as UTF-7 blocks stay silent. For example, "Ma" (77, 97) gives 19, 22
		/// and 4, written "TWE", plus one '=' when padding is on.
		/// </summary>
		private void EncodeBase64Stream(EdiStream source, EdiStream target, bool lineBreaks, bool padding, bool urlSafe)
		{
			byte[] array = new byte[3];
			int num = 0;
			while (true)
			{
				int num2 = source.FillBuffer(array);
				bool flag = (object)source == (object)this.inputStream && (object)target == (object)this.outputStream;
				if (flag)
				{
					this.ReportProgress();
				}
				switch (num2)
				{
				case -1:
					return;
				case 1:
					target.Write(MultiFormatCodec.Base64Char(array[0] >> 2 & 63, urlSafe));
					target.Write(MultiFormatCodec.Base64Char(array[0] << 4 & 48, urlSafe));
					flag = padding && !urlSafe;
					if (flag)
					{
						target.Write('=');
						target.Write('=');
					}
					break;
				case 2:
					target.Write(MultiFormatCodec.Base64Char(array[0] >> 2 & 63, urlSafe));
					target.Write(MultiFormatCodec.Base64Char((array[0] << 4 & 48) + (array[1] >> 4 & 15), urlSafe));
					target.Write(MultiFormatCodec.Base64Char(array[1] << 2 & 60, urlSafe));
					flag = padding && !urlSafe;
					if (flag)
					{
						target.Write('=');
					}
					break;
				case 3:
					target.Write(MultiFormatCodec.Base64Char(array[0] >> 2 & 63, urlSafe));
					target.Write(MultiFormatCodec.Base64Char((array[0] << 4 & 48) + (array[1] >> 4 & 15), urlSafe));
					target.Write(MultiFormatCodec.Base64Char((array[1] << 2 & 60) + (array[2] >> 6 & 3), urlSafe));
					target.Write(MultiFormatCodec.Base64Char(array[2] & 63, urlSafe));
					break;
				}
				// The counter grows by four per group, and a CRLF is written only when it equals
				// Length exactly. With the default of 76, each line holds 19 groups, or 57 input
				// bytes.
				flag = lineBreaks && !urlSafe;
				if (flag)
				{
					num += 4;
					flag = (num == this.parseState.Length);
					if (flag)
					{
						target.Write(ComponentBase.CarriageReturnBytes);
						target.Write(ComponentBase.LineFeedBytes);
						num = 0;
					}
				}
			}
		}

		internal void DecodeBase64Url()
		{
			this.DecodeBase64Stream(this.inputStream, this.outputStream, true);
		}

		internal void DecodeBase64()
		{
			this.DecodeBase64Stream(this.inputStream, this.outputStream, false);
		}

		/// <summary>
		/// Reads the input in 64 KiB blocks and builds groups of four 6-bit values, skipping CR,
		/// LF, space and tab, and also any other non-base64 byte when RequireBase64Chars is off.
		/// '=' enters a group as 99, and which slots hold 99 decides how many bytes are written.
		/// For example, "TWE=" gives 19, 22, 4 and 99, which decode to 77 and 97 ("Ma").
		/// </summary>
		private void DecodeBase64Stream(EdiStream source, EdiStream target, bool urlSafe)
		{
			sbyte[] array = new sbyte[4];
			byte[] array2 = new byte[65536];
			int num = 0;
			int num2 = 0;
			while (true)
			{
				int num3 = 0;
				while (num3 < 4)
				{
					bool flag = num >= num2;
					if (flag)
					{
						num = 0;
						num2 = source.FillBuffer(array2);
					}
					flag = (object)source == (object)this.inputStream && (object)target == (object)this.outputStream;
					if (flag)
					{
						this.ReportProgress();
					}
					flag = num2 <= 0;
					if (flag)
					{
						// At end of input, a partial group is padded with 99 only for URL-safe
						// data, which carries no '='. In standard mode an incomplete group is
						// dropped and the method returns.
						flag = urlSafe && num3 > 0;
						if (!flag)
						{
							return;
						}
						while (num3 < 4)
						{
							array[num3++] = 99;
						}
						break;
					}
					int num4 = array2[num++];
					// Codes at or above 128 fail the length test and are treated like any other
					// non-base64 byte.
					flag = num4 < MultiFormatCodec.base64ValuesLength && MultiFormatCodec.base64Values[num4] >= 0;
					if (flag)
					{
						array[num3++] = MultiFormatCodec.base64Values[num4];
					}
					else
					{
						flag = urlSafe && (num4 == 45 || num4 == 95);
						if (flag)
						{
							flag = num4 == 45;
							if (flag)
							{
								array[num3++] = 62;
							}
							else
							{
								array[num3++] = 63;
							}
						}
						else
						{
							flag = this.GetRequireBase64Chars() && num4 != 13 && num4 != 10 && num4 != 32 && num4 != 9;
							if (flag)
							{
								throw new ConnectorException2(26, "Invalid character in base64 data.");
							}
						}
					}
				}
				// A 99 in the last slot means one pad and in the last two slots two pads, so
				// "TWE=" gives 2 bytes, "TQ==" gives 1 ('M'), and a full group gives 3.
				int num5 = (array[3] == 99) ? ((array[2] == 99) ? 1 : 2) : 3;
				switch (num5)
				{
				case 1:
					target.Write((array[0] << 2 | array[1] >> 4) & 255);
					break;
				case 2:
					target.Write((array[0] << 2 | array[1] >> 4) & 255);
					target.Write((array[1] << 4 | array[2] >> 2) & 255);
					break;
				case 3:
					target.Write((array[0] << 2 | array[1] >> 4) & 255);
					target.Write((array[1] << 4 | array[2] >> 2) & 255);
					target.Write((array[2] << 6 | (byte)array[3]) & 255);
					break;
				}
				// A negative count means the input ended while this group was being padded, so
				// decoding stops; a count of zero loops once more and ends at the next read.
				bool flag2 = num2 >= 0;
				if (!flag2)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Reads five bytes at a time and writes eight characters, padding a short group with '='.
		/// One byte gives 2 characters and 6 '=', two give 4 and 4, three give 5 and 3, four give 7
		/// and 1. Adding 32 to each index selects the extended hex half of base32Chars. For
		/// example, "f" (102) gives indices 12 and 24, written "MY======".
		/// </summary>
		internal void EncodeBase32()
		{
			byte[] array = new byte[5];
			int num = 0;
			int num2 = this.GetUseExtendedHexBase32() ? 32 : 0;
			while (true)
			{
				num = this.inputStream.FillBuffer(array);
				this.ReportProgress();
				switch (num)
				{
				case -1:
					return;
				case 1:
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] >> 3 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] << 2 & 28) + num2]);
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					break;
				case 2:
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] >> 3 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] << 2 & 28) + (array[1] >> 6 & 3) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] >> 1 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] << 4 & 16) + num2]);
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					break;
				case 3:
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] >> 3 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] << 2 & 28) + (array[1] >> 6 & 3) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] >> 1 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] << 4 & 16) + (array[2] >> 4 & 15) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[2] << 1 & 30) + num2]);
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					this.outputStream.Write('=');
					break;
				case 4:
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] >> 3 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] << 2 & 28) + (array[1] >> 6 & 3) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] >> 1 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] << 4 & 16) + (array[2] >> 4 & 15) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[2] << 1 & 30) + (array[3] >> 7 & 1) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[3] >> 2 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[3] << 3 & 24) + num2]);
					this.outputStream.Write('=');
					break;
				case 5:
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] >> 3 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[0] << 2 & 28) + (array[1] >> 6 & 3) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] >> 1 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[1] << 4 & 16) + (array[2] >> 4 & 15) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[2] << 1 & 30) + (array[3] >> 7 & 1) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[3] >> 2 & 31) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[3] << 3 & 24) + (array[4] >> 5 & 7) + num2]);
					this.outputStream.Write(MultiFormatCodec.base32Chars[(array[4] & 31) + num2]);
					break;
				}
			}
		}

		/// <summary>
		/// Collects eight values per group and skips any byte not found in the chosen half of the
		/// table, whitespace included. The count of non-pad values sets the output length: 2 gives
		/// 1 byte, 4 gives 2, 5 gives 3, 7 gives 4 and 8 gives 5, while other counts write nothing.
		/// A group cut off by the end of input is not written. For "MY======", (12 &lt;&lt; 3 | 24
		/// &gt;&gt; 2) &amp; 255 = 102, which is "f".
		/// </summary>
		internal void DecodeBase32()
		{
			sbyte[] array = new sbyte[8];
			int num = this.GetUseExtendedHexBase32() ? 128 : 0;
			byte[] array2 = new byte[65536];
			int num3 = 0;
			int num4 = 0;
			while (true)
			{
				int num5 = 0;
				while (num5 < 8)
				{
					bool flag = num3 >= num4;
					if (flag)
					{
						num3 = 0;
						num4 = this.inputStream.FillBuffer(array2);
					}
					this.ReportProgress();
					flag = num4 <= 0;
					if (flag)
					{
						return;
					}
					int num6 = array2[num3++];
					// Bytes of 128 and up fail the half-length test, so a lookup never lands in
					// the other alphabet's half.
					flag = num6 < MultiFormatCodec.base32ValuesLength / 2 && MultiFormatCodec.base32Values[num6 + num] >= 0;
					if (flag)
					{
						array[num5++] = MultiFormatCodec.base32Values[num + num6];
					}
				}
				int num2 = 8;
				while (array[num2 - 1] == 99)
				{
					num2--;
				}
				switch (num2)
				{
				case 2:
					this.outputStream.Write((array[0] << 3 | array[1] >> 2) & 255);
					break;
				case 4:
					this.outputStream.Write((array[0] << 3 | array[1] >> 2) & 255);
					this.outputStream.Write((array[1] << 6 | array[2] << 1 | array[3] >> 4) & 255);
					break;
				case 5:
					this.outputStream.Write((array[0] << 3 | array[1] >> 2) & 255);
					this.outputStream.Write((array[1] << 6 | array[2] << 1 | array[3] >> 4) & 255);
					this.outputStream.Write((array[3] << 4 | array[4] >> 1) & 255);
					break;
				case 7:
					this.outputStream.Write((array[0] << 3 | array[1] >> 2) & 255);
					this.outputStream.Write((array[1] << 6 | array[2] << 1 | array[3] >> 4) & 255);
					this.outputStream.Write((array[3] << 4 | array[4] >> 1) & 255);
					this.outputStream.Write((array[4] << 7 | array[5] << 2 | array[6] >> 3) & 255);
					break;
				case 8:
					this.outputStream.Write((array[0] << 3 | array[1] >> 2) & 255);
					this.outputStream.Write((array[1] << 6 | array[2] << 1 | array[3] >> 4) & 255);
					this.outputStream.Write((array[3] << 4 | array[4] >> 1) & 255);
					this.outputStream.Write((array[4] << 7 | array[5] << 2 | array[6] >> 3) & 255);
					this.outputStream.Write((array[6] << 5 | (byte)array[7]) & 255);
					break;
				}
			}
		}

		/// <summary>
		/// Codes outside 32–127 are ignored; EncodePercent always escapes bytes below 32 and from
		/// 128 up, whatever this table holds.
		/// </summary>
		internal void SetPrintableChar(char value, bool printable)
		{
			bool flag = value >= ' ' && value < '\u0080';
			if (flag)
			{
				this.printableChars[(int)(value - ' ')] = printable;
			}
		}

		/// <summary>
		/// Copies the bytes marked printable and writes every other byte as '%' followed by two hex
		/// digits in the chosen case, working 4 KiB at a time. Entry 0 is false, so a space becomes
		/// "%20"; byte 200 becomes "%c8" or "%C8".
		/// </summary>
		internal void EncodePercent()
		{
			object obj = this.upperCaseHex ? MultiFormatCodec.upperHexChars : MultiFormatCodec.lowerHexChars;
			byte[] array = new byte[4096];
			byte[] array2 = new byte[3];
			array2[0] = 37;
			int num;
			while ((num = this.inputStream.ReadBytes(array, 0, array.Length)) > 0)
			{
				int num2 = 0;
				while (num2 < num)
				{
					byte b = array[num2];
					bool flag = b < 32 || b >= 128 || !this.printableChars[(int)(b - 32)];
					if (flag)
					{
						array2[1] = (byte)((char[])obj)[(int)(b >> 4 & 15)];
						array2[2] = (byte)((char[])obj)[(int)(b & 15)];
						this.outputStream.WriteBytes(array2, 0, 3);
					}
					else
					{
						this.outputStream.Write((int)b);
					}
					num2++;
				}
				this.ReportProgress();
			}
		}

		/// <summary>
		/// Buffers all of the input, decodes it with DecodeLatin, and writes one value per
		/// character. '%' followed by two hex digits gives that byte and skips the digits, '+'
		/// gives a space, and any other character is written as it is. When the two characters
		/// after '%' do not parse, the '%' itself is written and scanning goes on from them, so
		/// "a%41+b" becomes "aA b" and "%zz" stays "%zz".
		/// </summary>
		internal void DecodePercent()
		{
			ByteBuffer buffer = new ByteBuffer();
			byte[] array = new byte[1000];
			int num;
			while ((num = this.inputStream.FillBuffer(array)) != -1)
			{
				this.ReportProgress();
				buffer.AppendRange(array, 0, num);
			}
			string text = (string)CertificateCodec.DecodeLatin(buffer.ToArray());
			int i = 0;
			while (i < text.Length)
			{
				char c = CheckLicense.CharAt<string>(text, i, 'ʜ', 680);
				int num3 = c;
				bool flag = c == '%';
				if (flag)
				{
					try
					{
						num3 = CharBuffer.ParseNumber<string>(PatternScanner.ExtractSubstring<string>(text, i + 1, 2, 492, 430), NumberStyles.HexNumber, 202, 212);
						i += 2;
					}
					catch (Exception)
					{
					}
				}
				else
				{
					flag = c == '+';
					if (flag)
					{
						num3 = 32;
					}
				}
				this.outputStream.Write(num3);
				i++;
			}
		}

		/// <summary>
		/// Buffers the whole input, turns it into text with BytesToString, and writes that text as
		/// ISO-2022-JP bytes. Progress moves only while the input is being read.
		/// </summary>
		internal void EncodeIso2022Jp()
		{
			ByteBuffer buffer = new ByteBuffer();
			byte[] array = new byte[1000];
			int num;
			while ((num = this.inputStream.FillBuffer(array)) != -1)
			{
				this.ReportProgress();
				buffer.AppendRange(array, 0, num);
			}
			this.outputStream.Write(CertificateCodec.EncodeWithEncoding(CertificateCodec.BytesToString(buffer.ToArray()), "ISO-2022-JP"));
		}

		/// <summary>
		/// The reverse of EncodeIso2022Jp: the buffered bytes are read as ISO-2022-JP and written
		/// in the default encoding. Both methods hold the full input in memory.
		/// </summary>
		internal void DecodeIso2022Jp()
		{
			ByteBuffer buffer = new ByteBuffer();
			byte[] array = new byte[1000];
			int num;
			while ((num = this.inputStream.FillBuffer(array)) != -1)
			{
				this.ReportProgress();
				buffer.AppendRange(array, 0, num);
			}
			this.outputStream.Write(CertificateCodec.EncodeDefault(CertificateCodec.DecodeWithEncoding(buffer.ToArray(), "ISO-2022-JP")));
		}

		/// <summary>
		/// Writes "begin &lt;Title&gt; &lt;Name&gt;", then one line per 45 input bytes. Each line
		/// starts with a length character equal to the count plus 32 (45 gives 'M') and holds four
		/// characters per three bytes, where each 6-bit value is written as value plus 32, or as
		/// '`' when it is zero. The output ends with a '`' line and "end".
		/// </summary>
		internal void EncodeUuencode()
		{
			EdiStream target = this.outputStream;
			string[] array = new string[5];
			array[0] = "begin ";
			array[1] = this.parseState.Title;
			array[2] = " ";
			array[3] = this.parseState.Name;
			array[4] = "\r\n";
			target.Write(CertificateCodec.EncodeDefault(StringPacketBuffer.JoinStrings(array, 'Ŵ', 314)));
			int num;
			while ((num = this.inputStream.ReadBytes(this.lineBuffer, 0, 45)) != -1)
			{
				this.ReportProgress();
				// Two zero bytes after the data let the last group of a short line read past the
				// count without picking up stale bytes.
				this.lineBuffer[num] = 0;
				this.lineBuffer[num + 1] = 0;
				this.outputBuffer[0] = (byte)(num + 32);
				this.inputOffset = 0;
				this.outputOffset = 1;
				while (this.inputOffset < num)
				{
					int num6 = this.lineBuffer[this.inputOffset] >> 2;
					this.outputBuffer[this.outputOffset++] = (byte)((num6 == 0) ? 96 : (num6 + 32));
					num6 = ((this.lineBuffer[this.inputOffset] & 3) << 4 | (this.lineBuffer[this.inputOffset + 1] & 255) >> 4);
					this.outputBuffer[this.outputOffset++] = (byte)((num6 == 0) ? 96 : (num6 + 32));
					num6 = ((this.lineBuffer[this.inputOffset + 1] & 15) << 2 | (this.lineBuffer[this.inputOffset + 2] & 255) >> 6);
					this.outputBuffer[this.outputOffset++] = (byte)((num6 == 0) ? 96 : (num6 + 32));
					num6 = this.lineBuffer[this.inputOffset + 2] & 63;
					this.outputBuffer[this.outputOffset++] = (byte)((num6 == 0) ? 96 : (num6 + 32));
					this.inputOffset += 3;
				}
				this.outputBuffer[this.outputOffset++] = 13;
				this.outputBuffer[this.outputOffset++] = 10;
				this.outputStream.WriteBytes(this.outputBuffer, 0, this.outputOffset);
			}
			this.outputStream.Write(CertificateCodec.EncodeDefault("`\r\nend\r\n"));
		}

		/// <summary>
		/// Decodes the lines that ReadUuencodeHeader left in lineBuffer and stops at a line whose
		/// length character is '`'. Each line's first byte minus 32 is its byte count, and every
		/// four characters give three bytes. After each line the consumed bytes are dropped, an LF
		/// or CRLF is skipped, and lineBuffer is topped up to 63 bytes. Any exception raised while
		/// decoding becomes protocol error 1.
		/// </summary>
		internal void DecodeUuencodeBlock()
		{
			// i remembers the first line's byte count, and a later, shorter line marks the last
			// data line. flag also becomes true at the first empty read. An empty read ends the
			// loop once flag is already true, so input without the closing '`' line still
			// terminates.
			int i = 32767;
			bool flag = false;
			try
			{
				while (this.lineBuffer[0] != 96)
				{
					int num = this.lineBuffer[0];
					num -= 32;
					bool flag2 = num < i;
					if (flag2)
					{
						bool flag3 = i == 32767;
						if (flag3)
						{
							i = num;
						}
						else
						{
							flag = true;
						}
					}
					this.inputOffset = 1;
					this.outputOffset = 0;
					while (this.outputOffset < num)
					{
						int num2 = this.lineBuffer[this.inputOffset++];
						// '`' is read as 0, matching the encoder, which writes '`' instead of a
						// space for a zero value.
						num2 = ((num2 != 96) ? (num2 - 32) : 0);
						int num3 = this.lineBuffer[this.inputOffset++];
						num3 = ((num3 != 96) ? (num3 - 32) : 0);
						this.outputBuffer[this.outputOffset++] = (byte)((num2 << 2) + (num3 >> 4));
						num2 = this.lineBuffer[this.inputOffset++];
						num2 = ((num2 != 96) ? (num2 - 32) : 0);
						this.outputBuffer[this.outputOffset++] = (byte)((num3 << 4) + (num2 >> 2));
						num3 = this.lineBuffer[this.inputOffset++];
						num3 = ((num3 != 96) ? (num3 - 32) : 0);
						this.outputBuffer[this.outputOffset++] = (byte)((num2 << 6) + num3);
					}
					this.outputStream.WriteBytes(this.outputBuffer, 0, num);
					// A line may end in LF or CRLF; any other byte stays in place and is read as
					// the next line's length character.
					bool flag4 = this.lineBuffer[this.inputOffset] == 10;
					if (flag4)
					{
						this.inputOffset++;
					}
					else
					{
						bool flag5 = this.lineBuffer[this.inputOffset] == 13 && this.lineBuffer[this.inputOffset + 1] == 10;
						if (flag5)
						{
							this.inputOffset += 2;
						}
					}
					// Unconsumed bytes move to the front, and exactly the consumed count is read
					// in behind them. For a full 45-byte line ending in CRLF, the offset reaches
					// 63, nothing moves, and a whole new line is read.
					bool flag6 = this.inputOffset < 63;
					if (flag6)
					{
						TimeUtilities.CopyArray(this.lineBuffer, this.inputOffset, this.lineBuffer, 0, 63 - this.inputOffset);
					}
					int num4 = this.inputStream.ReadBytes(this.lineBuffer, 63 - this.inputOffset, this.inputOffset);
					this.ReportProgress();
					bool flag7 = num4 <= 0;
					if (flag7)
					{
						bool flag8 = flag;
						if (flag8)
						{
							break;
						}
						flag = true;
					}
				}
			}
			catch (Exception)
			{
				throw new ConnectorException2(1, "Protocol error.");
			}
		}

		/// <summary>
		/// These bytes are written literally in quoted-printable: tab and 32–126 except '=' (61),
		/// which is always escaped.
		/// </summary>
		private static bool IsQuotedPrintableSafe(int value)
		{
			bool result = (value >= 32 && value <= 60) || (value >= 62 && value <= 126) || value == 9;
			return result;
		}

		/// <summary>
		/// Ends the current output line and swaps outputBuffer with the other entry of lineBuffers.
		/// Above 76 bytes it makes a soft break: the cut falls at 75, or earlier at an '=' found
		/// from 73 on, so that an escape is not split. The tail moves to the other buffer to start
		/// the next line, and "=" plus CRLF is written. For example, with 78 bytes pending and no
		/// '=' at 73–75, bytes 0–74 go out followed by "=\r\n", and 3 bytes carry over.
		/// </summary>
		private void FlushQuotedPrintableLine()
		{
			int num = 75;
			this.bufferIndex = 1 - this.bufferIndex;
			byte[] array = this.lineBuffers[this.bufferIndex];
			bool flag = this.outputOffset > 76;
			if (flag)
			{
				int i = 73;
				while (i < this.outputOffset - 2)
				{
					bool flag2 = this.outputBuffer[i] == 61;
					if (flag2)
					{
						num = i;
						break;
					}
					i++;
				}
				this.outputOffset -= num;
				TimeUtilities.CopyArray(this.outputBuffer, num, array, 0, this.outputOffset);
				this.outputBuffer[num++] = 61;
			}
			else
			{
				// At 76 bytes or fewer this is a hard break caused by an input CRLF. A trailing
				// space or tab is rewritten as =20 or =09 so that it survives, and the pending
				// count drops to 0.
				bool flag3 = this.outputOffset > 0;
				if (flag3)
				{
					num = this.outputOffset;
					this.outputOffset = 0;
					byte b = this.outputBuffer[num - 1];
					bool flag4 = b == 32 || b == 9;
					if (flag4)
					{
						this.outputBuffer[num - 1] = 61;
						this.outputBuffer[num++] = (byte)MultiFormatCodec.upperHexChars[(int)(b >> 4 & 15)];
						this.outputBuffer[num++] = (byte)MultiFormatCodec.upperHexChars[(int)(b & 15)];
					}
				}
				else
				{
					num = 0;
				}
			}
			this.outputBuffer[num++] = 13;
			this.outputBuffer[num++] = 10;
			this.outputStream.WriteBytes(this.outputBuffer, 0, num);
			this.outputBuffer = array;
		}

		/// <summary>
		/// Reads one byte at a time. A CR followed by LF becomes a hard line break. A CR followed
		/// by anything else is escaped as =0D, and the byte already read waits in num3 to be
		/// handled next instead of being read again; 10 in num3 means no byte is waiting. Safe
		/// bytes are copied, other bytes become '=' plus two upper-case hex digits, and a line
		/// longer than 76 bytes gets a soft break. The last line is written without a CRLF.
		/// </summary>
		internal void EncodeQuotedPrintable()
		{
			int i = this.inputStream.ReadByte();
			int num3 = 10;
			this.outputOffset = 0;
			bool flag;
			while (i != -1)
			{
				flag = i == 13;
				if (flag)
				{
					flag = ((num3 = this.inputStream.ReadByte()) == 10);
					if (flag)
					{
						this.ReportProgress();
						this.FlushQuotedPrintableLine();
						i = this.inputStream.ReadByte();
						this.ReportProgress();
						continue;
					}
				}
				flag = MultiFormatCodec.IsQuotedPrintableSafe(i);
				if (flag)
				{
					this.outputBuffer[this.outputOffset++] = (byte)i;
				}
				else
				{
					this.outputBuffer[this.outputOffset++] = 61;
					this.outputBuffer[this.outputOffset++] = (byte)MultiFormatCodec.upperHexChars[i >> 4 & 15];
					this.outputBuffer[this.outputOffset++] = (byte)MultiFormatCodec.upperHexChars[i & 15];
				}
				flag = (this.outputOffset > 76);
				if (flag)
				{
					this.FlushQuotedPrintableLine();
				}
				flag = (num3 == 10);
				if (flag)
				{
					i = this.inputStream.ReadByte();
				}
				else
				{
					i = num3;
				}
				this.ReportProgress();
				num3 = 10;
			}
			flag = (this.outputOffset > 0);
			if (flag)
			{
				this.outputStream.WriteBytes(this.outputBuffer, 0, this.outputOffset);
			}
		}

		/// <summary>
		/// Strict decoding: any malformed escape throws protocol error 1.
		/// </summary>
		internal void DecodeQuotedPrintable()
		{
			this.DecodeQuotedPrintableLines(false);
		}

		/// <summary>
		/// Copies every byte other than '=' unchanged. After an '=', a CRLF is a soft break and is
		/// dropped, and two hex digits of either case become one byte ("=3D" gives 61, '='). An '='
		/// as the very last byte ends decoding. In lenient mode, a bad escape is written back as
		/// text instead of throwing.
		/// </summary>
		internal void DecodeQuotedPrintableLines(bool lenient)
		{
			byte[] array = new byte[2];
			int num;
			while ((num = this.inputStream.ReadByte()) != -1)
			{
				this.ReportProgress();
				bool flag = num != 61;
				if (flag)
				{
					this.outputStream.Write(num);
					continue;
				}
				int num2 = 0;
				flag = ((num2 = this.inputStream.ReadByte()) == -1);
				if (flag)
				{
					break;
				}
				this.ReportProgress();
				// A doubled '=' is accepted when a CRLF follows, because the second '=' begins a
				// soft break placed right after the escape's '='; "==\r\n41" therefore decodes
				// like "=41". The byte after the CRLF becomes the first hex digit below.
				flag = (num2 == 61);
				if (flag)
				{
					int bytes = this.inputStream.FillBuffer(array);
					this.ReportProgress();
					try
					{
						flag = (bytes != 2);
						if (flag)
						{
							throw new ConnectorException2(1, "Protocol error.");
						}
						flag = (array[0] != 13 || array[1] != 10);
						if (flag)
						{
							throw new ConnectorException2(1, "Protocol error.");
						}
						flag = ((num2 = this.inputStream.ReadByte()) == -1);
						if (flag)
						{
							throw new ConnectorException2(1, "Protocol error.");
						}
						this.ReportProgress();
					}
					catch (ConnectorException2 ex)
					{
						flag = (lenient && ex.GetCode() == 1);
						if (!flag)
						{
							throw;
						}
						this.outputStream.Write(num);
						this.outputStream.Write(num2);
						this.outputStream.WriteBytes(array, 0, bytes);
						continue;
					}
				}
				array[0] = (byte)num2;
				flag = ((num2 = this.inputStream.ReadByte()) == -1);
				if (flag)
				{
					throw new ConnectorException2(1, "Protocol error.");
				}
				array[1] = (byte)num2;
				this.ReportProgress();
				flag = (array[0] == 13 && array[1] == 10);
				if (flag)
				{
					continue;
				}
				flag = (((array[0] >= 48 && array[0] <= 57) || (array[0] >= 65 && array[0] <= 70) || (array[0] >= 97 && array[0] <= 102)) && ((array[1] >= 48 && array[1] <= 57) || (array[1] >= 65 && array[1] <= 70) || (array[1] >= 97 && array[1] <= 102)));
				if (flag)
				{
					// Digit values come from subtraction: above 96 subtract 87 ('a' gives 10),
					// above 64 subtract 55 ('A' gives 10), otherwise subtract 48. The range test
					// above has already limited both characters to hex digits.
					int value = (byte)(array[0] - ((array[0] > 96) ? 87 : ((array[0] > 64) ? 55 : 48)) << 4 & 240);
					value |= (byte)(array[1] - ((array[1] > 96) ? 87 : ((array[1] > 64) ? 55 : 48)) & 15);
					this.outputStream.Write(value);
				}
				else
				{
					flag = lenient;
					if (flag)
					{
						this.outputStream.Write(CertificateCodec.EncodeLatin("="));
						this.outputStream.Write(array);
					}
					else
					{
						throw new ConnectorException2(1, "Protocol error.");
					}
				}
			}
		}

		/// <summary>
		/// Formats 6 and 7 hash the input's InnerStream with the named algorithm and write what
		/// RequestSettings.ComputeDigest returns. Any failure is rewrapped as ConnectorException2.
		/// </summary>
		internal void WriteHash(string algorithm)
		{
			try
			{
				object hashAlgorithm = SSLSockFilter.CreateHashAlgorithm<string>(algorithm, 'ƽ', 481);
				this.outputStream.Write(RequestSettings.ComputeDigest<Stream, HashAlgorithm>(hashAlgorithm as HashAlgorithm, this.inputStream.InnerStream, 653, 753));
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(ex);
			}
		}

		public void SetUpperCaseHex(bool value)
		{
			this.upperCaseHex = value;
		}

		/// <summary>
		/// Reads up to 4096 bytes per pass and writes twice as many characters. The 8192-byte
		/// target always has room, so HexEncodeInto never shortens a pass. A read of 0 or -1 ends
		/// the loop.
		/// </summary>
		private void EncodeHex()
		{
			try
			{
				byte[] array = new byte[4096];
				byte[] array2 = new byte[array.Length * 2];
				int num = 0;
				while ((num = this.inputStream.ReadBytes(array, 0, array.Length)) > 0)
				{
					this.ReportProgress();
					num = MultiFormatCodec.HexEncodeInto(array, 0, array2, 0, num, this.upperCaseHex);
					this.outputStream.WriteBytes(array2, 0, num);
				}
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(ex);
			}
		}

		public static byte[] HexEncodeBytes(byte[] data, bool upper)
		{
			object result = MultiFormatCodec.HexEncodeRange(data, 0, data.Length, upper);
			return (byte[])result;
		}

		/// <summary>
		/// A count that runs past the end of data is cut to the bytes that remain, and the result
		/// is sized at twice the clamped count.
		/// </summary>
		public static byte[] HexEncodeRange(byte[] data, int offset, int count, bool upper)
		{
			bool flag = offset + count > data.Length;
			if (flag)
			{
				count = data.Length - offset;
			}
			byte[] result = new byte[count * 2];
			MultiFormatCodec.HexEncodeInto(data, offset, result, 0, count, upper);
			return result;
		}

		/// <summary>
		/// Writes two characters per byte, high nibble first. count is clamped both to the bytes
		/// available and to the room left in target, and the method returns the number of
		/// characters written. For example, byte 0xAF writes 'a' and 'f' (or 'A' and 'F') and
		/// returns 2; with count 2 but only 3 free target bytes, count becomes 1.
		/// </summary>
		public static int HexEncodeInto(byte[] data, int offset, byte[] target, int targetOffset, int count, bool upper)
		{
			bool flag = offset + count > data.Length;
			if (flag)
			{
				count = data.Length - offset;
			}
			flag = (targetOffset + count * 2 > target.Length);
			if (flag)
			{
				count = (target.Length - targetOffset) / 2;
			}
			char[] chars = upper ? MultiFormatCodec.upperHexChars : MultiFormatCodec.lowerHexChars;
			int num = offset + count;
			while (offset < num)
			{
				byte b = data[offset];
				target[targetOffset++] = (byte)chars[b >> 4 & 15];
				target[targetOffset++] = (byte)chars[b & 15];
				offset++;
			}
			int result = count * 2;
			return result;
		}

		/// <summary>
		/// Format 8 in mode 1 passes this instance along so that progress is reported.
		/// </summary>
		private void DecodeHex()
		{
			MultiFormatCodec.DecodeHexStreams(this.inputStream, this.outputStream, this);
		}

		/// <summary>
		/// Decodes a hex slice in memory with no progress owner; SetHmacKey uses it for keys
		/// written with "0x". The StreamBuffer is closed in finally, and errors on close are
		/// ignored.
		/// </summary>
		public static byte[] DecodeHexBytes(byte[] data, int offset, int count)
		{
			EdiStream target = new StreamBuffer();
			EdiStream source = new MemoryByteStream(data, offset, count);
			byte[] result;
			try
			{
				MultiFormatCodec.DecodeHexStreams(source, target, null);
				result = (byte[])((StreamBuffer)target).ToByteArray();
			}
			finally
			{
				try
				{
					((StreamBuffer)target).Close();
				}
				catch (IOException)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes 4096 characters at a time into 2048-byte blocks. A block with an odd count
		/// raises "Invalid HEX-encoded data."; the catch then wraps that exception, like any other,
		/// in a new ConnectorException2.
		/// </summary>
		public static void DecodeHexStreams(EdiStream source, EdiStream target, MultiFormatCodec owner)
		{
			try
			{
				byte[] array = new byte[4096];
				byte[] array2 = new byte[array.Length / 2];
				while (true)
				{
					int num = source.FillBuffer(array);
					bool flag = num <= 0;
					if (flag)
					{
						break;
					}
					bool flag2 = num % 2 != 0;
					if (flag2)
					{
						throw new ConnectorException2(1, "Invalid HEX-encoded data.");
					}
					bool flag3 = owner != null;
					if (flag3)
					{
						owner.ReportProgress();
					}
					int num3 = MultiFormatCodec.HexDecodeInto(array, 0, array2, 0, num);
					target.WriteBytes(array2, 0, num3);
				}
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(ex);
			}
		}

		/// <summary>
		/// Combines each pair of characters into one byte, taking the high nibble from the first:
		/// "4f" gives 4 and 102 − 87 = 15, which is 0x4F. Returns the number of bytes written,
		/// which is count / 2.
		/// </summary>
		private static int HexDecodeInto(byte[] data, int offset, byte[] target, int targetOffset, int count)
		{
			int num = 0;
			int num2 = 0;
			for (int i = 0; i < count; i += 2)
			{
				num2 = data[offset + i];
				target[targetOffset + num] = (byte)(num2 - ((num2 > 96) ? 87 : ((num2 > 64) ? 55 : 48)) << 4 & 240);
				num2 = data[offset + i + 1];
				target[targetOffset + num] |= (byte)(num2 - ((num2 > 96) ? 87 : ((num2 > 64) ? 55 : 48)) & 15);
				num++;
			}
			int result = num;
			return result;
		}

		public static byte HexDecodeByte(byte[] data, int offset)
		{
			byte[] array = new byte[1];
			MultiFormatCodec.HexDecodeInto(data, offset, array, 0, 2);
			byte result = array[0];
			return result;
		}

		/// <summary>
		/// Buffers all input, decodes it with DecodeLatin, and scans it with flag marking an open
		/// reference after '&amp;'. Letters, digits and '#' extend the name, and ';' closes it. Any
		/// other character ends the reference, writing '&amp;' and the collected name unchanged; a
		/// reference still open at the end is written out the same way. So "&amp;lt;b&amp;gt;"
		/// gives "&lt;b&gt;", "&amp;#x41;&amp;#66;" gives "AB", and "a &amp; b" stays "a &amp; b".
		/// </summary>
		private void DecodeXmlEntities()
		{
			ByteBuffer buffer = new ByteBuffer();
			byte[] array = new byte[1000];
			int num;
			while ((num = this.inputStream.FillBuffer(array)) != -1)
			{
				this.ReportProgress();
				buffer.AppendRange(array, 0, num);
			}
			string text = (string)CertificateCodec.DecodeLatin(buffer.ToArray());
			TextBuffer result = new TextBuffer();
			TextBuffer entity = new TextBuffer();
			bool flag = false;
			for (int i = 0; i < HashDeriveBytes.GetStringLength<string>(text, '?', ','); i++)
			{
				char c = CheckLicense.CharAt<string>(text, i, '\u007F', 75);
				bool flag2 = flag;
				if (flag2)
				{
					bool flag3 = c == ';';
					if (flag3)
					{
						string name = entity.ToText();
						bool flag4 = FlaggedEnvelope.StartsWithText<string, string>(name, "#", 244, '\u008A');
						if (flag4)
						{
							// A numeric entity is parsed after the '#'. Named entities other than
							// the five XML ones are dropped, and a '&' that does not start an
							// entity is kept as text.
							string number = CertificateCodec.SkipChars(name, 1);
							// The hex form is "x" or "X" followed by hex digits, parsed with the
							// invariant culture; any other form is parsed by
							// SignedPartStream.ParseInteger. A malformed number throws out of the
							// method.
							int charIndex = (number.StartsWith("x", System.StringComparison.OrdinalIgnoreCase) ? int.Parse(number.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture) : SignedPartStream.ParseInteger<string>(number, 819, '͔'));
							result.AppendText(MultiFormatCodec.CodePointToString(charIndex));
						}
						else
						{
							bool flag5 = CertificateCodec.EqualsIgnoreCase(name, "lt");
							if (flag5)
							{
								result.AppendChar('<');
							}
							else
							{
								bool flag6 = CertificateCodec.EqualsIgnoreCase(name, "gt");
								if (flag6)
								{
									result.AppendChar('>');
								}
								else
								{
									bool flag7 = CertificateCodec.EqualsIgnoreCase(name, "apos");
									if (flag7)
									{
										result.AppendChar('\'');
									}
									else
									{
										bool flag8 = CertificateCodec.EqualsIgnoreCase(name, "quot");
										if (flag8)
										{
											result.AppendChar('"');
										}
										else
										{
											bool flag9 = CertificateCodec.EqualsIgnoreCase(name, "amp");
											if (flag9)
											{
												result.AppendChar('&');
											}
										}
									}
								}
							}
						}
						flag = false;
						entity.EnsureCapacity(0);
					}
					else if (char.IsLetterOrDigit(c) || c == '#')
					{
						entity.AppendChar(c);
					}
					else
					{
						result.AppendChar('&');
						result.AppendText(entity.ToText());
						entity.EnsureCapacity(0);
						// A second '&' restarts the reference instead of being written as a
						// character of it, so "&&amp;" gives "&&".
						if (c != '&')
						{
							flag = false;
							result.AppendChar(c);
						}
					}
				}
				else
				{
					bool flag11 = c == '&';
					if (flag11)
					{
						flag = true;
					}
					else
					{
						result.AppendChar(c);
					}
				}
			}
			if (flag)
			{
				result.AppendChar('&');
				result.AppendText(entity.ToText());
			}
			this.outputStream.Write(TextEncoder.F(result.ToText()));
		}

		/// <summary>
		/// Passes the buffered input through TextEncoder.V and writes nothing when the result is
		/// null. &lt; &gt; ' " &amp; become named references, and characters above 127 become
		/// decimal references. A surrogate pair is merged into one code point, so U+1F600 is
		/// written "&amp;#128512;" rather than as two references, and "é" becomes "&amp;#233;".
		/// </summary>
		private void EncodeXmlEntities()
		{
			ByteBuffer buffer = new ByteBuffer();
			byte[] array = new byte[1000];
			int num;
			while ((num = this.inputStream.FillBuffer(array)) != -1)
			{
				this.ReportProgress();
				buffer.AppendRange(array, 0, num);
			}
			string text = (string)TextEncoder.V(buffer.ToArray());
			bool flag = text == null;
			if (!flag)
			{
				TextBuffer result = new TextBuffer(HashDeriveBytes.GetStringLength<string>(text, '̈', '̛'));
				for (int i = 0; i < text.Length; i++)
				{
					char c = CheckLicense.CharAt<string>(text, i, '̰', 772);
					bool flag2 = c > '\u007f';
					if (flag2)
					{
						// A character below U+0100, or a non-ASCII character in the last position,
						// is written directly as its own code; from U+0100 up, the next character
						// is checked to see whether it completes a surrogate pair.
						bool flag3 = c < 'Ā' || i >= HashDeriveBytes.GetStringLength<string>(text, '˵', '˦') - 1;
						if (flag3)
						{
							result.AppendText(XteaEncryptTransform.JoinValues<object, object, object>("&#", (int)c, ";", 981, 940));
						}
						else
						{
							bool flag4 = i >= HashDeriveBytes.GetStringLength<string>(text, '\u0005', '\u0016') - 1;
							if (!flag4)
							{
								char c2 = CheckLicense.CharAt<string>(text, i + 1, '˅', 753);
								bool flag5 = InsituReceiveFile.IsSurrogate(c, c2, 'ʡ', '˨');
								if (flag5)
								{
									result.AppendText(XteaEncryptTransform.JoinValues<object, object, object>("&#", MultiFormatCodec.ToCodePoint(c, c2), ";", 361, 272));
									i++;
								}
								else
								{
									result.AppendText(XteaEncryptTransform.JoinValues<object, object, object>("&#", (int)c, ";", 813, 852));
								}
							}
						}
					}
					else
					{
						// Only tab, LF and CR take this direct branch. Every other character,
						// other control characters included, goes through the switch, which copies
						// anything except the five special characters.
						bool flag6 = c >= ' ' || (c != '\t' && c != '\n' && c != '\r');
						if (!flag6)
						{
							result.AppendChar(c);
						}
						else
						{
							char c3 = c;
							if (c3 != '<')
							{
								if (c3 != '>')
								{
									if (c3 != '\'')
									{
										if (c3 != '"')
										{
											if (c3 != '&')
											{
												result.AppendChar(c);
											}
											else
											{
												result.AppendText("&amp;");
											}
										}
										else
										{
											result.AppendText("&quot;");
										}
									}
									else
									{
										result.AppendText("&apos;");
									}
								}
								else
								{
									result.AppendText("&gt;");
								}
							}
							else
							{
								result.AppendText("&lt;");
							}
						}
					}
				}
				this.outputStream.Write(CertificateCodec.EncodeDefault(result.ToText()));
			}
		}

		/// <summary>
		/// Combines a UTF-16 surrogate pair into a single code point through
		/// DummyClass.DecodeCodePoint.
		/// </summary>
		private static int ToCodePoint(char high, char low)
		{
			int result = DummyClass.DecodeCodePoint(high, low, '\0', 121);
			return result;
		}

		/// <summary>
		/// Produces the text for a numeric reference's code point through
		/// DotUnstuffStream.FromCodePoint.
		/// </summary>
		private static string CodePointToString(int codePoint)
		{
			object result = DotUnstuffStream.FromCodePoint(codePoint, 319, 367);
			return (string)result;
		}

		/// <summary>
		/// Format 11 in mode 1 converts 2048-byte chunks from the encoding returned by
		/// BeginOperation.GetEncoding to the default encoding. Only the part up to
		/// CompleteUtf8Length is converted, so a multi-byte sequence split at the end of a chunk is
		/// moved to the front and finished by the next read. A tail still kept when the input ends
		/// is converted on its own.
		/// </summary>
		private void ConvertFromCharset()
		{
			byte[] array = new byte[2048];
			int num;
			int kept = 0;
			while ((num = this.inputStream.ReadBytes(array, kept, array.Length - kept)) > 0)
			{
				this.ReportProgress();
				num += kept;
				int end = CompleteUtf8Length(array, num);
				byte[] converted = (byte[])ObjectStack.ConvertBytes<Encoding, Encoding>(BeginOperation.GetEncoding(334, 'ī'), CertificateCodec.GetDefaultEncoding(), array, 0, end, 177, 177);
				this.outputStream.WriteBytes(converted, 0, converted.Length);
				kept = num - end;
				Array.Copy(array, end, array, 0, kept);
			}
			if (kept > 0)
			{
				byte[] converted = (byte[])ObjectStack.ConvertBytes<Encoding, Encoding>(BeginOperation.GetEncoding(334, 'ī'), CertificateCodec.GetDefaultEncoding(), array, 0, kept, 177, 177);
				this.outputStream.WriteBytes(converted, 0, converted.Length);
			}
		}

		// Returns the length up to the last complete UTF-8 sequence.
		private static int CompleteUtf8Length(byte[] data, int length)
		{
			int i = length - 1;
			int back = 0;
			// Steps back over at most three continuation bytes (10xxxxxx) to the byte that leads
			// the last sequence.
			while (i >= 0 && back < 3 && (data[i] & 0xC0) == 0x80)
			{
				i--;
				back++;
			}
			// If every byte is a continuation byte, or the array is empty, nothing is held back.
			if (i < 0)
			{
				return length;
			}
			int lead = data[i] & 0xFF;
			// The lead byte gives the sequence length: 0xF0 and up means 4, 0xE0 means 3, 0xC0
			// means 2, anything else 1. For example, data ending in E2 82 (two of the three bytes
			// of "€") puts i at E2; need is 3 but only 2 bytes are there, so i is returned and
			// both bytes carry over.
			int need = lead >= 0xF0 ? 4 : lead >= 0xE0 ? 3 : lead >= 0xC0 ? 2 : 1;
			return length - i < need ? i : length;
		}

		/// <summary>
		/// The mode 2 counterpart of ConvertFromCharset: the default encoding is the source, the
		/// BeginOperation.GetEncoding result is the target, and an incomplete trailing sequence is
		/// carried over the same way.
		/// </summary>
		private void ConvertToCharset()
		{
			byte[] array = new byte[2048];
			int num;
			int kept = 0;
			while ((num = this.inputStream.ReadBytes(array, kept, array.Length - kept)) > 0)
			{
				this.ReportProgress();
				num += kept;
				int end = CompleteUtf8Length(array, num);
				byte[] converted = (byte[])ObjectStack.ConvertBytes<Encoding, Encoding>(CertificateCodec.GetDefaultEncoding(), BeginOperation.GetEncoding(118, '\u0013'), array, 0, end, 686, 686);
				this.outputStream.WriteBytes(converted, 0, converted.Length);
				kept = num - end;
				Array.Copy(array, end, array, 0, kept);
			}
			if (kept > 0)
			{
				byte[] converted = (byte[])ObjectStack.ConvertBytes<Encoding, Encoding>(CertificateCodec.GetDefaultEncoding(), BeginOperation.GetEncoding(118, '\u0013'), array, 0, kept, 686, 686);
				this.outputStream.WriteBytes(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Decodes UTF-7 for format 12 in mode 1, or decodes value when it is not null and returns
		/// the result as text instead of writing it. Outside a shifted run, bytes are copied, and
		/// the marker ('+', or '&amp;' in the modified form) opens a run. Inside a run, base64
		/// characters collect until '-', '=' or any other non-base64 byte. The run is padded to a
		/// multiple of four, decoded, and read as big-endian UTF-16, so "+AGEAYg-" gives the bytes
		/// 00 61 00 62, which is "ab".
		/// </summary>
		internal string EncodeUtf7(string value)
		{
			byte[] array = new byte[2];
			array[0] = 43;
			array[1] = 45;
			byte[] array2 = array;
			bool flag = this.useModifiedUtf7;
			if (flag)
			{
				array2[0] = 38;
			}
			TextBuffer text = new TextBuffer();
			ByteBuffer shifted = new ByteBuffer();
			bool flag2 = false;
			StreamBuffer decoded = new StreamBuffer();
			EdiStream source = this.inputStream;
			bool flag3 = true;
			bool flag4 = value != null;
			if (flag4)
			{
				flag3 = false;
				source = new MemoryByteStream(CertificateCodec.EncodeDefault(value));
			}
			while (true)
			{
				bool flag5 = flag3;
				if (flag5)
				{
					this.ReportProgress();
				}
				int num = source.ReadByte();
				bool flag6 = num < 0;
				if (flag6)
				{
					break;
				}
				// Masking to seven bits keeps every base64Values lookup below 128.
				byte b = (byte)(num & 127);
				bool flag7 = !flag2 && b == array2[0];
				if (flag7)
				{
					flag2 = true;
					shifted.Reset();
				}
				else
				{
					// In the modified form ',' stays inside the run: it stands for '/', and
					// base64Values maps it to -1.
					flag7 = (flag2 && (b == array2[1] || base64Values[b] < 0 || b == 61) && !(this.useModifiedUtf7 && b == 44));
					if (flag7)
					{
						flag2 = false;
						bool flag8 = shifted.GetLength() == 0;
						// A marker followed directly by the end of the run, as in "+-", stands for
						// the marker character itself.
						if (flag8)
						{
							if (flag3)
							{
								this.outputStream.Write((int)array2[0]);
							}
							else
							{
								text.AppendChar((char)(array2[0] & 255));
							}
						}
						else
						{
							while (shifted.GetLength() % 4 != 0)
							{
								shifted.AppendInt32(61);
							}
							MemoryByteStream chunk = new MemoryByteStream(shifted.ToArray());
							decoded.Reset();
							this.DecodeBase64Stream(chunk, decoded, false);
							byte[] array3 = (byte[])decoded.ToByteArray();
							TextBuffer part = new TextBuffer();
							int num2 = 0;
							while (num2 < array3.Length)
							{
								part.AppendChar((char)((array3[num2] & 255) << 8 | array3[num2 + 1] & 255));
								num2 += 2;
							}
							if (flag3)
							{
								this.outputStream.Write(CertificateCodec.EncodeDefault(part.ToText()));
							}
							else
							{
								text.AppendText(part.ToText());
							}
						}
						// A run ended by a character outside base64 keeps that character.
						if (b != array2[1])
						{
							if (flag3)
							{
								this.outputStream.Write((int)b);
							}
							else
							{
								text.AppendChar((char)(b & 255));
							}
						}
					}
					else
					{
						flag7 = flag2;
						if (flag7)
						{
							// The modified form writes ',' where base64 has '/', so it is switched
							// back before decoding.
							bool flag9 = this.useModifiedUtf7 && b == 44;
							if (flag9)
							{
								b = 47;
							}
							shifted.AppendInt32((int)b);
						}
						else
						{
							if (flag3)
							{
								this.outputStream.Write((int)b);
							}
							else
							{
								text.AppendChar((char)(b & 255));
							}
						}
					}
				}
			}
			string result = text.ToText();
			return result;
		}

		/// <summary>
		/// Encodes text as UTF-7 for format 12 in mode 2, or encodes value when it is given and
		/// returns the result. Each UTF-16 character is split into its high and low bytes.
		/// Non-ASCII characters, and ASCII characters not allowed directly, collect in pending,
		/// which FlushUtf7Block writes as one base64 run before the next direct character. The
		/// marker itself is written as the marker plus '-'. For example, "é" collects 00 E9 and
		/// becomes "+AOk-".
		/// </summary>
		internal string DecodeUtf7(string value)
		{
			ByteBuffer collected = new ByteBuffer();
			ByteBuffer result = new ByteBuffer();
			bool flag = value != null;
			string text;
			bool toStream;
			if (flag)
			{
				text = value;
				toStream = false;
			}
			else
			{
				byte[] chunk = new byte[1000];
				int num;
				while ((num = this.inputStream.FillBuffer(chunk)) != -1)
				{
					this.ReportProgress();
					collected.AppendRange(chunk, 0, num);
				}
				text = (string)TextEncoder.V(collected.ToArray());
				toStream = true;
			}
			bool flag2 = text == null;
			if (flag2)
			{
				return (string)result.ToText();
			}
			byte[] array = new byte[2];
			array[0] = 43;
			array[1] = 45;
			byte[] array2 = array;
			bool flag3 = this.useModifiedUtf7;
			if (flag3)
			{
				array2[0] = 38;
			}
			byte[] pair = new byte[2];
			ByteBuffer pending = new ByteBuffer();
			for (int i = 0; i < HashDeriveBytes.GetStringLength<string>(text, 'ϐ', 'σ'); i++)
			{
				pair[0] = (byte)(CheckLicense.CharAt<string>(text, i, 'ĸ', 268) >> 8);
				pair[1] = (byte)CheckLicense.CharAt<string>(text, i, 'ȑ', 549);
				bool flag4 = pair[0] != 0;
				if (flag4)
				{
					pending.Append(pair);
				}
				else
				{
					bool flag5 = pair[1] == array2[0];
					if (flag5)
					{
						if (toStream)
						{
							this.outputStream.Write(this.FlushUtf7Block(pending, array2));
							this.outputStream.Write(array2);
						}
						else
						{
							result.Append(this.FlushUtf7Block(pending, array2));
							result.Append(array2);
						}
					}
					else
					{
						// The modified form writes every character from 32 to 126 directly. The
						// standard form writes letters, digits, ' ( ) , - . / : ? and also space,
						// tab, CR and LF directly, and encodes everything else.
						bool flag7 = this.useModifiedUtf7;
						if (flag7)
						{
							flag7 = (pair[1] >= 32 && pair[1] <= 126);
							if (flag7)
							{
								if (toStream)
								{
									this.outputStream.Write(this.FlushUtf7Block(pending, array2));
									this.outputStream.Write((int)pair[1]);
								}
								else
								{
									result.Append(this.FlushUtf7Block(pending, array2));
									result.AppendInt32(pair[1] & 255);
								}
								continue;
							}
						}
						else
						{
							bool flag9 = (pair[1] >= 39 && pair[1] <= 41) || (pair[1] >= 44 && pair[1] <= 58) || pair[1] == 63 || (pair[1] >= 65 && pair[1] <= 90) || (pair[1] >= 97 && pair[1] <= 122);
							if (flag9)
							{
								if (toStream)
								{
									this.outputStream.Write(this.FlushUtf7Block(pending, array2));
									this.outputStream.Write((int)pair[1]);
								}
								else
								{
									result.Append(this.FlushUtf7Block(pending, array2));
									result.AppendInt32(pair[1] & 255);
								}
								continue;
							}
							bool flag10 = pair[1] == 32 || pair[1] == 9 || pair[1] == 13 || pair[1] == 10;
							if (flag10)
							{
								if (toStream)
								{
									this.outputStream.Write(this.FlushUtf7Block(pending, array2));
									this.outputStream.Write((int)pair[1]);
								}
								else
								{
									result.Append(this.FlushUtf7Block(pending, array2));
									result.AppendInt32(pair[1] & 255);
								}
								continue;
							}
						}
						pending.Append(pair);
					}
				}
			}
			if (toStream)
			{
				this.outputStream.Write(this.FlushUtf7Block(pending, array2));
			}
			else
			{
				result.Append(this.FlushUtf7Block(pending, array2));
			}
			return (string)result.ToText();
		}

		/// <summary>
		/// Returns an empty result for an empty pending buffer. Otherwise it base64-encodes pending
		/// with no padding or line breaks, wraps it in the two markers, swaps '/' for ',' in the
		/// modified form, and clears pending so that each run is written only once.
		/// </summary>
		private byte[] FlushUtf7Block(ByteBuffer pending, byte[] markers)
		{
			bool flag = pending != null && pending.GetLength() > 0;
			byte[] result;
			if (!flag)
			{
				result = ComponentBase.EmptyBytes;
			}
			else
			{
				MemoryByteStream source = new MemoryByteStream(pending.ToArray());
				StreamBuffer target = new StreamBuffer();
				target.Write((int)markers[0]);
				this.EncodeBase64Stream(source, target, false, false, false);
				target.Write((int)markers[1]);
				byte[] array = (byte[])target.ToByteArray();
				bool flag2 = this.useModifiedUtf7;
				if (flag2)
				{
					int num = 0;
					while (num < array.Length)
					{
						bool flag3 = array[num] == 47;
						if (flag3)
						{
							array[num] = 44;
						}
						num++;
					}
				}
				pending.Reset();
				result = array;
			}
			return result;
		}

		/// <summary>
		/// Keys the HMAC with parseState.Buffer, set through the HMACKey option, and compares
		/// algorithm names without regard to case. "SHA1", "MD5" and "RIPEMD160" are single-part
		/// names that may take one more part, a bit length that truncates the output to that many
		/// bits divided by 8, so "SHA1-96" writes 12 of 20 bytes. "SHA" is matched only with
		/// exactly two parts, followed by 224, 256, 384 or 512. An unmatched name leaves obj null
		/// and raises error 19, and every exception leaves as error 19 with the original message.
		/// </summary>
		private void EncodeHmac()
		{
			try
			{
				object obj = null;
				string[] array = (string[])CertificateCodec.SplitValuesWithOptions(this.hmacAlgorithm, "-", true);
				int num = 1;
				bool flag = CertificateCodec.EqualsIgnoreCase("SHA1", array[0]);
				if (flag)
				{
					obj = new HmacSha1(this.parseState.Buffer);
				}
				else
				{
					flag = CertificateCodec.EqualsIgnoreCase("MD5", array[0]);
					if (flag)
					{
						obj = new HmacMd5(this.parseState.Buffer);
					}
					else
					{
						flag = CertificateCodec.EqualsIgnoreCase("RIPEMD160", array[0]);
						if (flag)
						{
							obj = new VK(this.parseState.Buffer);
						}
						else
						{
							flag = (CertificateCodec.EqualsIgnoreCase("SHA", array[0]) && array.Length == 2);
							if (flag)
							{
								num = 2;
								flag = CertificateCodec.EqualsIgnoreCase("224", array[1]);
								if (flag)
								{
									obj = new VM(this.parseState.Buffer);
								}
								else
								{
									flag = CertificateCodec.EqualsIgnoreCase("256", array[1]);
									if (flag)
									{
										obj = new HmacSha256(this.parseState.Buffer);
									}
									else
									{
										flag = CertificateCodec.EqualsIgnoreCase("384", array[1]);
										if (flag)
										{
											obj = new ByteKeyTable(this.parseState.Buffer);
										}
										else
										{
											flag = CertificateCodec.EqualsIgnoreCase("512", array[1]);
											if (flag)
											{
												obj = new PV(this.parseState.Buffer);
											}
										}
									}
								}
							}
						}
					}
				}
				flag = ((KeyedHashAlgorithm)obj == null);
				if (flag)
				{
					throw new ConnectorException2(19, MatchReader.JoinOrReplace<string, string, string>("HMAC algorithm \"", array[0], "\" is not supported.", 419, 483));
				}
				byte[] digest = (byte[])RequestSettings.ComputeDigest<Stream, HashAlgorithm>(obj as KeyedHashAlgorithm, (Stream)this.inputStream, 313, 325);
				int num2 = digest.Length;
				bool flag2 = array.Length > num;
				if (flag2)
				{
					num2 = CheckLicense.MinOf(num2, SignedPartStream.ParseInteger<string>(array[num], 905, 'Ϯ') / 8, 'Ǯ', 474);
				}
				this.outputStream.WriteBytes(digest, 0, num2);
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(19, ConnectorException2.GetMessage(ex));
			}
		}

		/// <summary>
		/// Builds "=ybegin part=N line=L size=S name=X". part is left out when it is 0 and name
		/// when it is empty, and size is the size of the whole input even in a multi-part run.
		/// </summary>
		private string BuildYencBeginLine(int part, int lineLength, long size, string name)
		{
			TextBuffer line = new TextBuffer("=ybegin");
			bool flag = part > 0;
			if (flag)
			{
				line.AppendText(RandomAccessFile.JoinStrings<object, object>(" part=", part, '˳', 727));
			}
			line.AppendText(RandomAccessFile.JoinStrings<object, object>(" line=", lineLength, 'ž', 346));
			line.AppendText(RandomAccessFile.JoinStrings<object, object>(" size=", size, '\u0087', 163));
			flag = (HashDeriveBytes.GetStringLength<string>(name, '\u009D', '\u008E') > 0);
			if (flag)
			{
				line.AppendText(" name=" + name);
			}
			string result = line.ToText();
			return result;
		}

		/// <summary>
		/// Builds the single-part trailer "=yend size=S". crc32 is added when a total CRC is kept,
		/// formatted by LongToTextWithFlag in the chosen hex case.
		/// </summary>
		private string BuildYencEndLine(long size, CrcStream crc)
		{
			string text = RandomAccessFile.JoinStrings<object, object>("=yend size=", size, 'Ϻ', 990);
			bool flag = crc != null;
			if (flag)
			{
				text = MatchReader.JoinOrReplace<string, string, string>(text, " crc32=", CertificateCodec.LongToTextWithFlag(crc.GetValue(), 4, this.upperCaseHex), 342, 278);
			}
			string result = text;
			return result;
		}

		/// <summary>
		/// begin is 1-based and end is inclusive, so offset 1000 with 500 bytes gives "=ypart
		/// begin=1001 end=1500".
		/// </summary>
		private string BuildYencPartLine(long begin, long length)
		{
			object[] array = new object[4];
			array[0] = "=ypart begin=";
			array[1] = begin + 1L;
			array[2] = " end=";
			array[3] = begin + length;
			object result = BlobHolder.JoinStrings(array, 909, 'Ν');
			return result as string;
		}

		/// <summary>
		/// Builds a part trailer with size, part number and pcrc32. The crc32 of the whole input is
		/// added only when totalCrc is passed, which EncodeYenc does for the last part only.
		/// </summary>
		private string BuildYencPartEndLine(long part, long size, CrcStream partCrc, CrcStream totalCrc)
		{
			object obj = BlobHolder.JoinStrings(new object[]
			{
				"=yend size=",
				size,
				" part=",
				part,
				" pcrc32=",
				CertificateCodec.LongToTextWithFlag(partCrc.GetValue(), 4, this.upperCaseHex)
			}, 505, 'ǩ');
			bool flag = totalCrc != null;
			if (flag)
			{
				obj = MatchReader.JoinOrReplace<string, string, string>(obj as string, " crc32=", CertificateCodec.LongToTextWithFlag(totalCrc.GetValue(), 4, this.upperCaseHex), 611, 547);
			}
			string result = obj as string;
			return result;
		}

		/// <summary>
		/// Reads exactly remaining bytes, feeds each raw byte into the part and total CRCs, and
		/// writes it plus 42 modulo 256. NUL, LF, CR and '=' after that shift are escaped as '='
		/// followed by the value plus 64: input 214 becomes 0 and is written "=@", and input 19
		/// becomes '=' and is written "=}". A line ends with CRLF once it holds yencLineLength
		/// bytes. An early end of input throws.
		/// </summary>
		private void WriteYencData(long remaining, CrcStream partCrc, CrcStream totalCrc)
		{
			byte[] array = new byte[this.yencLineLength + 1];
			int num = 0;
			while (remaining > 0L)
			{
				int num2 = this.inputStream.ReadByte();
				this.ReportProgress();
				bool flag = num2 == -1;
				if (flag)
				{
					throw new Exception();
				}
				bool flag2 = partCrc != null;
				if (flag2)
				{
					partCrc.D(num2);
				}
				bool flag3 = totalCrc != null;
				if (flag3)
				{
					totalCrc.D(num2);
				}
				byte b = (byte)(num2 + 42);
				bool flag4 = b == 0 || b == 10 || b == 13 || b == 61;
				if (flag4)
				{
					array[num++] = 61;
					array[num++] = (byte)(b + 64);
				}
				else
				{
					array[num++] = b;
				}
				flag4 = (num >= this.yencLineLength);
				if (flag4)
				{
					this.outputStream.WriteBytes(array, 0, num);
					this.outputStream.Write(ComponentBase.CrLfBytes);
					num = 0;
				}
				remaining -= 1L;
			}
			bool flag5 = num > 0;
			if (flag5)
			{
				this.outputStream.WriteBytes(array, 0, num);
				this.outputStream.Write(ComponentBase.CrLfBytes);
			}
		}

		/// <summary>
		/// Measures the input, then writes either a single part or, when Deadline is positive and
		/// smaller than the size, parts of Deadline bytes each. For example, 2500 bytes with a
		/// Deadline of 1000 give parts 1 to 3 of 1000, 1000 and 500 bytes, each with its own pcrc32
		/// and with the crc32 of everything on part 3 only. With parseState.Index at 0 no total CRC
		/// is kept. Every exception is rewrapped.
		/// </summary>
		internal void EncodeYenc()
		{
			try
			{
				long num = this.inputStream.ComputeLength();
				CrcStream totalCrc = (this.parseState.Index != 0) ? new CrcStream() : null;
				bool flag2 = num > this.Deadline && this.Deadline > 0L;
				if (flag2)
				{
					long num2 = 0L;
					int num3 = 1;
					while (num2 < num)
					{
						CrcStream partCrc = new CrcStream();
						this.outputStream.Write(TextEncoder.F(ContextHelper.JoinStrings<string, string>(this.BuildYencBeginLine(num3, this.yencLineLength, num, this.parseState.Name), "\r\n", 'ÿ', '¶')));
						long num4 = Math.Min(this.Deadline, num - num2);
						this.outputStream.Write(TextEncoder.F(ContextHelper.JoinStrings<string, string>(this.BuildYencPartLine(num2, num4), "\r\n", 'đ', 'Ř')));
						this.WriteYencData(num4, partCrc, totalCrc);
						string text = ContextHelper.JoinStrings<string, string>(this.BuildYencPartEndLine(num3, num4, partCrc, (num2 + num4 == num) ? totalCrc : null), "\r\n", 'm', '$');
						this.outputStream.Write(TextEncoder.F(text));
						num2 += num4;
						num3++;
					}
				}
				else
				{
					this.outputStream.Write(TextEncoder.F(ContextHelper.JoinStrings<string, string>(this.BuildYencBeginLine(0, this.yencLineLength, num, this.parseState.Name), "\r\n", 'Ȣ', 'ɫ')));
					this.WriteYencData(num, null, totalCrc);
					object id = this.BuildYencEndLine(num, totalCrc);
					this.outputStream.Write(TextEncoder.F(id as string));
				}
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(ex);
			}
		}

		/// <summary>
		/// Throws protocol error 1, naming the prefix, when line does not start with it.
		/// </summary>
		private void RequirePrefix(string line, string prefix)
		{
			bool flag = FlaggedEnvelope.StartsWithText<string, string>(line, prefix, 580, 'Ⱥ');
			if (!flag)
			{
				throw new ConnectorException2(1, MatchReader.JoinOrReplace<string, string, string>("Protocol error. ", prefix, " not found.", 581, 517));
			}
		}

		/// <summary>
		/// Takes the text after key up to the next space, or else the next tab, or else the end of
		/// the line, and parses it with ParseHexLongStrict as an int. A missing key and an
		/// unparsable value throw different protocol errors. For example, key " crc32=" in "=yend
		/// size=5 crc32=0a1b2c3d" yields 0x0A1B2C3D.
		/// </summary>
		private int ReadTrailerValue(string line, string key)
		{
			int num = StringIndexer.b<string, string>(line, key, 60, 27);
			int result;
			if (num != -1)
			{
				try
				{
					int num2 = SspiNative.IndexOfText<string, string>(line, " ", num + HashDeriveBytes.GetStringLength<string>(key, 'ʹ', 'ʪ'), '̾', 785);
					if (num2 == -1)
					{
						num2 = SspiNative.IndexOfText<string, string>(line, "\t", num + HashDeriveBytes.GetStringLength<string>(key, 'ć', 'Ĕ'), 'N', 97);
					}
					if (num2 == -1)
					{
						num2 = HashDeriveBytes.GetStringLength<string>(line, '͝', '͎');
					}
					result = (int)CertificateCodec.ParseHexLongStrict(CertificateCodec.SliceString(line, num + HashDeriveBytes.GetStringLength<string>(key, 'ʫ', 'ʸ'), num2));
				}
				catch (Exception)
				{
					throw new ConnectorException2(1, "Protocol error. Trailer line contains a non valid " + key + " value.");
				}
			}
			else
			{
				throw new ConnectorException2(1, "Protocol error. Trailer line does not contain a " + key + " value.");
			}
			return result;
		}

		/// <summary>
		/// Both the trailer value and the running CRC are compared as int; a mismatch is protocol
		/// error 1.
		/// </summary>
		private void VerifyCrc(string line, string key, CrcStream crc)
		{
			int num = this.ReadTrailerValue(line, key);
			bool flag = num != (int)crc.GetValue();
			if (flag)
			{
				throw new ConnectorException2(1, "Protocol error. Failed CRC32 verification.");
			}
		}

		/// <summary>
		/// Undoes the encoder's shifts: an '=' takes the next byte minus 64, and then 42 is
		/// subtracted, so "=}" gives 125 − 64 − 42 = 19. The value is written and added to the part
		/// CRC, and to the total CRC when one is kept.
		/// </summary>
		private void DecodeYencLine(byte[] data, int count, CrcStream partCrc, CrcStream totalCrc)
		{
			int num = 0;
			while (num < count)
			{
				int num2 = (data[num] == 61) ? (data[++num] - 64) : data[num];
				try
				{
					num2 -= 42;
					this.outputStream.Write(num2);
					partCrc.D(num2);
					bool flag = totalCrc != null;
					if (flag)
					{
						totalCrc.D(num2);
					}
				}
				catch (Exception ex)
				{
					throw new ConnectorException2(ex);
				}
				num++;
			}
		}

		/// <summary>
		/// Reads byte by byte into lines of up to 4096 bytes, split at CR or LF, and skips empty
		/// lines. State 1 expects "=ybegin " and takes the name after " name="; state 2 expects
		/// "=ypart " when the begin line has " part="; state 3 decodes data lines until "=yend ".
		/// Each part trailer is checked against its pcrc32 and resets the part CRC, and the state
		/// returns to 1 for a following part. The last trailer, or an unterminated final line, is
		/// kept for the total check.
		/// </summary>
		internal void DecodeYenc()
		{
			int num = 1;
			byte[] array = new byte[4096];
			int num2 = 0;
			string text = null;
			CrcStream partCrc = new CrcStream();
			CrcStream totalCrc = (this.parseState.Index != 0) ? new CrcStream() : null;
			while (true)
			{
				int num3;
				try
				{
					num3 = this.inputStream.ReadByte();
					this.ReportProgress();
				}
				catch (IOException ex)
				{
					throw new ConnectorException2((Exception)ex);
				}
				if (num3 == -1)
				{
					if (num2 > 0)
					{
						text = (string)CertificateCodec.DecodeAsciiRange(array, 0, num2);
					}
					break;
				}
				bool flag2 = num3 == 13 || num3 == 10;
				if (!flag2)
				{
					array[num2++] = (byte)num3;
					continue;
				}
				flag2 = (num2 == 0);
				if (flag2)
				{
					continue;
				}
				string line = (string)CertificateCodec.DecodeAsciiRange(array, 0, num2);
				switch (num)
				{
				case 1:
				{
					this.RequirePrefix(line, "=ybegin ");
					int num5 = StringIndexer.b<string, string>(line, " name=", 477, 506);
					this.parseState.Name = ((num5 == -1) ? "" : (string)CertificateCodec.SkipChars(line, num5 + 6));
					num = ((StringIndexer.b<string, string>(line, " part=", 276, 307) != -1) ? 2 : 3);
					break;
				}
				case 2:
					this.RequirePrefix(line, "=ypart ");
					num = 3;
					break;
				case 3:
				{
					bool flag = FlaggedEnvelope.StartsWithText<string, string>(line, "=yend ", 675, '˝');
					if (flag)
					{
						flag = (StringIndexer.b<string, string>(line, " part=", 922, 957) != -1);
						if (flag)
						{
							this.VerifyCrc(line, " pcrc32=", partCrc);
						}
						partCrc = new CrcStream();
						text = line;
						num = 1;
					}
					else
					{
						this.DecodeYencLine(array, num2, partCrc, totalCrc);
					}
					break;
				}
				}
				num2 = 0;
			}
			// parseState.Index decides the total check. 0 skips it, and 1 checks crc32 only when
			// the trailer has one. Any other value requires crc32, so a missing crc32 is a
			// protocol error.
			switch (this.parseState.Index)
			{
			case 0:
				return;
			case 1:
				try
				{
					this.ReadTrailerValue(text, " crc32=");
				}
				catch (Exception)
				{
					return;
				}
				break;
			}
			this.VerifyCrc(text, " crc32=", totalCrc);
		}

		/// <summary>
		/// Passes the value on to Context when the owner given to the constructor was a jd;
		/// otherwise it does nothing.
		/// </summary>
		public void NotifyProgress(int value)
		{
			bool flag = this.parseState.Context != null;
			if (flag)
			{
				this.parseState.Context.N(value);
			}
		}
	}
}
