/*
 * Splits a MIME message into a root part and numbered body parts, and writes the parts back out as
 * a multipart message. Every load or write goes through RunAction, which marks the session busy,
 * picks the source or target stream from an action code and stores that code in BufferLength.
 * Loading (WriteMessage) parses headers and records each part's byte offset and length in the
 * source, not its bytes. WritePart later reopens the same source, chosen by the stored code, and
 * decodes one part's byte range on demand. Writing (_WriteMessage) builds headers, boundaries and
 * encoded bodies, with progress spread across parts by size.
 */
using System;
using System.IO;

namespace SmtpOpsu
{
	/// <summary>
	/// The root part lives in the inherited Monitor, and m_listPart holds the body parts in order;
	/// a non-zero m_options.length marks an action in progress.
	/// </summary>
	internal sealed class MimeMessage : ExpectSession
	{
		/// <summary>
		/// Created in Init; its InputStream and OutputStream are set for each read or write and
		/// reset to null afterwards.
		/// </summary>
		private MailCodec m_codec;
		/// <summary>
		/// When true, _WriteMessage writes the root header text before the first boundary.
		/// </summary>
		private bool m_boolIncludeHeaders;
		/// <summary>
		/// Returned by GetAllowBlankLineBeforeHeaders; when true, an empty header block after a
		/// boundary is skipped and the next block is read in its place.
		/// </summary>
		private bool m_boolEncodingHeaders;
		/// <summary>
		/// Header bytes that the next _ParseHeaders call reads; when empty at load time,
		/// WriteMessage reads them from the input instead.
		/// </summary>
		private byte[] m_bytHeader;
		/// <summary>
		/// Copy of the root's content taken at load: file-name bytes for action 1, the message
		/// bytes for action 2; WritePart reopens the source from it.
		/// </summary>
		private byte[] m_bytMessageData;
		/// <summary>
		/// Start percent of the next part's progress range while writing.
		/// </summary>
		private int m_intProgressIncrement;
		private string m_strTempFilePath;
		private ExtendedArrayList m_listPart;
		/// <summary>
		/// Target of action 7, set by SetCustomStream.
		/// </summary>
		private StreamWrapper2 m_customStream;
		/// <summary>
		/// Stays null unless the constructor's first argument implements IProgressListener2, in
		/// which case all events go to it.
		/// </summary>
		private IProgressListener2 m_progressListener;
		private bool m_boolAutoJapaneseCharset;
		private bool m_boolAllowMissingBoundary;
		/// <summary>
		/// Holds the busy action code (length), the generated-boundary prefix (label), the maximum
		/// part count with -1 meaning unlimited (count), the total size used for progress
		/// percentages (timestamp), the no-folding flag (isLocked), the QP flag passed to decoding
		/// (isStrictMode), the CRLF-before-first-boundary flag (isVerbose), the MIME-Version check
		/// flag (isReady), the stream used by action 6 (handler) and the alternate charset list
		/// (description).
		/// </summary>
		private KeyData.ParseOptions m_options;

		public MimeMessage(object obj, object services) : base(services)
		{
			m_options = new KeyData.ParseOptions();
			m_codec = null;
			m_options.length = 0;
			BufferLength = 0;
			m_options.label = "boundary";
			// At most 100 parts are parsed unless MaxParts changes this.
			m_options.count = 100;
			m_options.isEnabled = false;
			m_boolIncludeHeaders = false;
			m_boolEncodingHeaders = false;
			m_bytHeader = CodecBase.EmptyBytes;
			m_bytMessageData = CodecBase.EmptyBytes;
			m_options.timestamp = 0L;
			m_intProgressIncrement = 0;
			m_options.isLocked = false;
			m_options.isStrictMode = false;
			m_options.isVerbose = true;
			m_strTempFilePath = "";
			m_listPart = new ExtendedArrayList();
			Monitor = null;
			m_options.handler = null;
			m_customStream = null;
			m_progressListener = null;
			m_options.isReady = false;
			m_boolAutoJapaneseCharset = false;
			m_boolAllowMissingBoundary = false;
			m_options.isHidden = false;
			m_options.description = "";

			// Any other object is ignored, and no events are raised.
			if (obj is IProgressListener2)
			{
				m_progressListener = (IProgressListener2)obj;
			}

			// Init creates the codec and the root part; it leaves the listener and the alternate
			// charset list as set above.
			Init();
		}

		private void Init()
		{
			m_codec = new MailCodec(null, new object());
			m_options.length = 0;
			BufferLength = 0;
			m_options.label = "boundary";
			m_options.count = 100;
			m_options.isEnabled = false;
			m_boolIncludeHeaders = false;
			m_boolEncodingHeaders = false;
			m_bytHeader = CodecBase.EmptyBytes;
			m_bytMessageData = CodecBase.EmptyBytes;
			m_options.timestamp = 0L;
			m_intProgressIncrement = 0;
			m_options.isLocked = false;
			m_options.isStrictMode = false;
			m_options.isVerbose = true;
			m_strTempFilePath = "";
			m_listPart = new ExtendedArrayList();
			m_options.handler = null;
			m_customStream = null;
			m_options.isReady = false;
			m_boolAutoJapaneseCharset = false;
			m_boolAllowMissingBoundary = false;
			m_options.isHidden = false;
			// The root is assigned last, after all flags are reset.
			Monitor = CreatePart();
		}

		/// <summary>
		/// When true, _BuildHeaderText writes each header as plain "Name: value" instead of passing
		/// it through SyncLock.EncodeHeader.
		/// </summary>
		public void SetDontFoldHeaders(bool value)
		{
			m_options.isLocked = value;
		}

		/// <summary>
		/// Returns the flag set by SetDontFoldHeaders; the "FoldHeaders" setting reports its
		/// negation.
		/// </summary>
		public bool GetAbsoluteTimeout()
		{
			return m_options.isLocked;
		}

		public bool GetAutoJapaneseCharset()
		{
			return m_boolAutoJapaneseCharset;
		}

		public void SetAutoJapaneseCharset(bool value)
		{
			m_boolAutoJapaneseCharset = value;
		}

		public bool GetAllowMissingBoundary()
		{
			return m_boolAllowMissingBoundary;
		}

		/// <summary>
		/// Sets the flag that GetAllowMissingBoundary returns.
		/// </summary>
		public void SetManagedOnly(bool value)
		{
			m_boolAllowMissingBoundary = value;
		}

		public bool IsMonoRuntime()
		{
			return m_options.isHidden;
		}

		public void SetSanitizeFilename(bool value)
		{
			m_options.isHidden = value;
		}

		/// <summary>
		/// A bare record is a query and returns the current value as text; any other record sets
		/// the value and returns "". Names not listed here go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(ConfigSource rec)
		{
			if (rec.NameEquals("TempFilePath"))
			{
				if (rec.IsBare())
				{
					return GetTempFilePath();
				}

				// A null path is stored as "".
				SetThreadUICulture(rec.GetValueText());
			}
			else if (rec.NameEquals("MaxParts"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(GetLastError());
				}

				// Setting a smaller maximum can drop already parsed parts.
				SetMaxParts(rec.AsInt());
			}
			else if (rec.NameEquals("IncludeHeaders"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(m_boolIncludeHeaders);
				}

				m_boolIncludeHeaders = rec.AsBool();
			}
			else if (rec.NameEquals("RequireVersionHeader"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(m_options.isReady);
				}

				m_options.isReady = rec.AsBool();
			}
			else if (rec.NameEquals("DontFoldHeaders"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(GetAbsoluteTimeout());
				}

				SetDontFoldHeaders(rec.AsBool());
			}
			else if (rec.NameEquals("FoldHeaders"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(!GetAbsoluteTimeout());
				}

				// Stored inverted, so FoldHeaders=true clears the no-folding flag.
				SetDontFoldHeaders(!rec.AsBool());
			}
			else if (rec.NameEquals("DontQuoteBoundary"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(UpdateStartTicks());
				}

				SetDontQuoteBoundary(rec.AsBool());
			}
			else if (rec.NameEquals("AllowBlankLineBeforeHeaders"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(GetAllowBlankLineBeforeHeaders());
				}

				SetAllowBlankLineBeforeHeaders(rec.AsBool());
			}
			else if (rec.NameEquals("IgnoreInvalidQPEncoding"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(m_options.isStrictMode);
				}

				m_options.isStrictMode = rec.AsBool();
			}
			else if (rec.NameEquals("AutoJapaneseCharset"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(GetAutoJapaneseCharset());
				}

				SetAutoJapaneseCharset(rec.AsBool());
			}
			else if (rec.NameEquals("AllowMissingBoundary"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(GetAllowMissingBoundary());
				}

				SetManagedOnly(rec.AsBool());
			}
			else if (rec.NameEquals("SanitizeFilename"))
			{
				if (rec.IsBare())
				{
					return Convert.ToString(IsMonoRuntime());
				}

				SetSanitizeFilename(rec.AsBool());
			}
			else if (rec.NameEquals("AlternateCharsetNames"))
			{
				if (rec.IsBare())
				{
					return m_options.description;
				}

				// Expected form is "name:alias" entries separated by ';', applied to part charsets
				// in _ParseHeaders.
				m_options.description = rec.GetRawValue() as string;
			}
			else
			{
				return base.ApplyConfig(rec);
			}
			return "";
		}

		// Options
		public void SetMaxParts(int intMax)
		{
			// -1 means no limit. Example: with 5 parts listed, SetMaxParts(3) truncates the list
			// to 3, while SetMaxParts(-1) keeps all 5.
			m_options.count = intMax;

			if (m_listPart.GetSize() > intMax && intMax != -1)
			{
				m_listPart.Truncate(intMax);
			}
		}

		public int GetLastError()
		{
			return m_options.count;
		}

		/// <summary>
		/// Clears the part list and replaces the root with a fresh part, so root headers, boundary
		/// and content are lost; callers must save anything they still need first.
		/// </summary>
		public void GetUseCustomEventQueue()
		{
			m_listPart.Clear();
			Monitor = CreatePart();
		}

		public void ResetSession()
		{
			// Action 4 serializes the message into memory and stores the bytes as the root's
			// content.
			RunAction(4);
		}

		public void SetCustomStream(StreamWrapper2 stream)
		{
			m_customStream = stream;
			// The message is written to the stream at once, as action 7.
			RunAction(7);
		}

		/// <summary>
		/// Sets the directory WritePart uses for temporary files; null becomes "".
		/// </summary>
		public void SetThreadUICulture(string fileName)
		{
			m_strTempFilePath = CertificateCodec.NullToEmpty(fileName);
		}

		public string GetTempFilePath()
		{
			return m_strTempFilePath;
		}

		/// <summary>
		/// Returns the root boundary; "" means the message is not split into parts.
		/// </summary>
		public string GetThreadCulture()
		{
			return (string)Monitor.GetBoundary();
		}

		public void SetBoundary(string str)
		{
			Monitor.SetBoundary(str);
		}

		public void SetContentSubtype(string str)
		{
			if (str == Monitor.GetContentType())
			{
				return;
			}
			Monitor.SetContentType(str);
		}

		/// <summary>
		/// After a load from file (1) or bytes (2), this decodes the root's byte range into the
		/// root's content and returns it; a decoding failure yields an empty array. After any other
		/// action the root content is returned as stored.
		/// </summary>
		public byte[] ThrowPendingErrors()
		{
			if (BufferLength == 2 || BufferLength == 1)
			{
				try
				{
					WritePart(Monitor, false);
					return Monitor.m_saContent;
				}
				catch (SmtpException)
				{
					return CodecBase.EmptyBytes;
				}
			}
			return Monitor.m_saContent;
		}

		public string GetBodyText()
		{
			// This text becomes the root header block on the next load, through m_bytHeader.
			return Monitor.LoadToken() as string;
		}

		public bool UpdateStartTicks()
		{
			return m_options.isEnabled;
		}

		public void SetDontQuoteBoundary(bool value)
		{
			m_options.isEnabled = value;
		}

		public bool GetAllowBlankLineBeforeHeaders()
		{
			return m_boolEncodingHeaders;
		}

		public void SetAllowBlankLineBeforeHeaders(bool value)
		{
			m_boolEncodingHeaders = value;
		}

		public ExtendedArrayList GetPartList()
		{
			return m_listPart;
		}

		/// <summary>
		/// Every per-index accessor below goes through this check, so an index outside 0..count-1
		/// fails with error 202.
		/// </summary>
		public MimePart GetPart(int i)
		{
			// Bounds check
			if (i < 0 || i >= m_listPart.GetSize())
			{
				throw new SmtpException(202, "MIMEPart index was outside the bounds of the array.");
			}
			return (MimePart)m_listPart.ItemAt(i);
		}

		public void SetPartContentType(int i, string str)
		{
			// Passes the string to the part's SetContentId.
			GetPart(i).SetContentId(str);
		}

		public void SetPartContentId(int i, string str)
		{
			// Passes the string to the part's SetContentType.
			GetPart(i).SetContentType(str);
		}

		public void SetPartEncoding(int i, string str)
		{
			GetPart(i).SetParameters(str);
		}

		public void SetPartDisposition(int i, string str)
		{
			GetPart(i).SetContentDisposition(str);
		}

		public void SetPartSize(int i, int j)
		{
			// Passes the number to the part's SetEncodingType.
			GetPart(i).SetEncodingType(j);
		}

		/// <summary>
		/// Reopens the source of the last load, chosen by BufferLength, limits it to the part's
		/// StartOffset and RawDataLength, and decodes it by encoding type. With toFile the result
		/// goes to a new temporary file whose name the part keeps; otherwise the decoded bytes
		/// become the part's content.
		/// </summary>
		public void WritePart(MimePart part, bool toFile)
		{
			object inStream = null;
			int startOffset = 0;
			bool closeInput;
			try
			{
				closeInput = true;
				switch (BufferLength)
				{
					case 1:
						try
						{
							string text;
							// A non-empty SyncLock token is used as the charset to turn the stored
							// file-name bytes into text.
							if (SyncLock.LoadToken().Length > 0)
							{
								text = CertificateCodec.DecodeTextOrThrow(m_bytMessageData, SyncLock.LoadToken());
							}
							else
							{
								text = CertificateCodec.DecodeDefault(m_bytMessageData);
							}
							inStream = new BufferedReadStream(new CharTableSecond(text));
						}
						catch (IOException)
						{
							throw new SmtpException(303, "Could not open file \"" + CertificateCodec.DecodeDefault(Monitor.m_saContent) + "\".");
						}
						break;
					case 2:
						inStream = new ByteArrayStream(m_bytMessageData);
						break;
					case 6:
						// The handler is shared with the caller, so it is not marked for closing
						// and its remaining length is noted for restoring its position later.
						inStream = m_options.handler;
						try
						{
							startOffset = m_options.handler.GetRemainingLength();
						}
						catch (IOException)
						{
						}
						closeInput = false;
						break;
				}

				m_codec.InputStream = new LimitedStream(inStream as StreamWrapper2, part.StartOffset, part.RawDataLength, closeInput);
				FileEntry tempFile = null;
				if (toFile)
				{
					try
					{
						tempFile = FileEntry.FromDirectory(m_strTempFilePath);
						m_codec.OutputStream = new BufferedWriteStream(new FileWriteStream(tempFile));
					}
					catch (IOException)
					{
						throw new SmtpException(306, "Could not create temporary file.");
					}
				}
				else
				{
					m_codec.OutputStream = new AsnWriter();
				}

				try
				{
					switch (part.GetEncodingType())
					{
						case 1:
							// Type 1 is quoted-printable, with the IgnoreInvalidQPEncoding flag
							// passed through; type 2 is base64; type 5 reads the envelope line
							// before uudecoding.
							m_codec.DecodeQuotedPrintableCore(m_options.isStrictMode);
							break;
						case 2:
							m_codec.DecodeBase64();
							break;
						case 5:
							m_codec.ParseEnvelope();
							m_codec.DecodeUuencode();
							break;
						default:
							// Any other type is copied unchanged in 64 KiB blocks.
							byte[] buffer = new byte[65536];
							int size;
							while ((size = m_codec.InputStream.Read(buffer)) > 0)
							{
								m_codec.OutputStream.WriteBuffer(buffer, 0, size);
							}
							break;
					}
				}
				catch (IOException)
				{
					throw new SmtpException(304, "Could not write to file.");
				}

				if (toFile)
				{
					part.SetFileName(tempFile.GetDisplayName());
				}
				else
				{
					part.m_saContent = ((AsnWriter)m_codec.OutputStream).X();
				}
			}
			finally
			{
				// The handler stream (action 6) is not flushed here; it is repositioned below
				// instead.
				if (m_codec.InputStream != null && BufferLength != 6)
				{
					try
					{
						m_codec.InputStream.Flush();
					}
					catch (IOException)
					{
					}
				}

				if (m_codec.OutputStream != null)
				{
					try
					{
						m_codec.OutputStream.Flush();
					}
					catch (IOException)
					{
					}
				}

				if (BufferLength == 6 && m_options.handler != null)
				{
					try
					{
						// Moves the handler back by what decoding consumed. Example: 1000 bytes
						// remaining before and 400 after gives Seek(-600).
						m_options.handler.Seek(m_options.handler.GetRemainingLength() - startOffset);
					}
					catch (IOException)
					{
					}
				}

				// Clearing both streams keeps a later operation from reusing this part's streams.
				m_codec.InputStream = null;
				m_codec.OutputStream = null;
			}
		}

		public void SetPartFilename(int i, string str)
		{
			GetPart(i).SetFileName(str);
		}

		public void SetPartBytes(int i, byte[] data)
		{
			GetPart(i).SetBytes(data);
		}

		// The part's headers from their text (GetBodyText gives a message's root headers so).
		public void SetPartText(int i, string str)
		{
			GetPart(i).SetHeadersString(str);
		}

		public int GetPartSize(int i)
		{
			return GetPart(i).GetLength();
		}

		/// <summary>
		/// Parses rather than writes: reads the root headers, then splits the body at boundaries,
		/// storing each part's offsets into the input. Progress is reported over 0..100 of the
		/// given length.
		/// </summary>
		internal void WriteMessage(StreamWrapper2 input, long length)
		{
			ProgressStream progress = new ProgressStream(input, length, 0, 100, this, SyncObject);
			DelimitedStream reader = new DelimitedStream(progress, CodecBase.DoubleCrLfBytes);

			// When root header text was supplied by the caller, it is used as is and the input is
			// not read for headers; otherwise the block up to the first blank line is read and a
			// CRLF is added.
			if (m_bytHeader.Length == 0)
			{
				ByteBuffer headerBuffer = new ByteBuffer();
				headerBuffer.Set(reader.ReadAllBytes());
				headerBuffer.Append(CodecBase.CrLfBytes);
				m_bytHeader = headerBuffer.ToArray();
			}
			_ParseHeaders(Monitor);

			// The MIME-Version value is compared with "1.0" after parenthesized comments are
			// removed; a message without the header is compared with an empty version.
			if (m_options.isReady)
			{
				ExtendedArrayList headers = Monitor.GetHeaders() as ExtendedArrayList;
				string version = "";
				for (int i = 0; i < headers.GetSize(); i++)
				{
					HostEndpoint header = (HostEndpoint)headers.GetAt(i);
					if (header.MatchesName("MIME-Version"))
					{
						version = header.GetValue();
						version = TextNormalizer.H<string>(RegexPattern.Replace(version, "(\\([^\\)]*\\))", ""), 685, 753);
						break;
					}
				}
				if (!NodeLocation.MatchesText<string, string>(version, "1.0", 729, '˦'))
				{
					throw new SmtpException(281, "Unknown MIME Version.");
				}
			}

			Monitor.StartOffset = reader.GetLogicalPosition();
			// Without a boundary the whole rest of the input is the root's body. Example: length
			// 1000, body starting at 200, gives 800, and the root is then listed as the single
			// part.
			if (GetThreadCulture().Length == 0)
			{
				Monitor.RawDataLength = length - Monitor.StartOffset;
				m_listPart.Add(Monitor);
			}
			else
			{
				reader.SetRequireTerminator(true);
				reader.SetData(CertificateCodec.EncodeDefault("--" + GetThreadCulture()));
				reader.ReadString(SyncLock);
				// Root preamble length: the reader stands after "--boundary", so that many bytes
				// come off. Example: boundary "abc", start 100, position 155 gives 155-100-5 = 50.
				Monitor.RawDataLength = reader.GetLogicalPosition() - Monitor.StartOffset - (GetThreadCulture().Length + 2);
				string boundary = "--" + GetThreadCulture();
				// The extra 2 removes the CRLF that precedes each boundary, so it is not counted
				// in the part's data.
				int boundaryLength = boundary.Length + 2;

				// Stops once the part limit is reached, even if more parts follow in the input.
				while (m_options.count == -1 || m_listPart.GetSize() < m_options.count)
				{
					reader.SetRequireTerminator(false);
					reader.SetData(CodecBase.DoubleCrLfBytes);
					byte[] headerBytes = reader.ReadAllBytes();
					// A boundary followed directly by a blank line gives an empty block; the next
					// block is then read and given a leading CRLF, so it is treated as headers
					// below.
					if (headerBytes.Length == 0 && GetAllowBlankLineBeforeHeaders())
					{
						headerBytes = reader.ReadAllBytes();
						if (headerBytes.Length > 0 && !ByteBuffer.StartsWith(headerBytes, CertificateCodec.EncodeDefault("--")))
						{
							if (!ByteBuffer.StartsWith(headerBytes, CodecBase.CrLfBytes))
							{
								ByteBuffer prefixed = new ByteBuffer(CodecBase.CrLfBytes);
								prefixed.Append(headerBytes);
								headerBytes = prefixed.ToArray();
							}
						}
					}

					// "--" right after a boundary marks the closing boundary.
					if (ByteBuffer.StartsWith(headerBytes, CertificateCodec.EncodeDefault("--")))
					{
						break;
					}

					MimePart part = CreateNewPart();
					// A normal block starts with the CRLF that ends the boundary line; that CRLF
					// is dropped and one is appended, so the block parses like the root's.
					if (ByteBuffer.StartsWith(headerBytes, CodecBase.CrLfBytes))
					{
						ByteBuffer headerBuffer = new ByteBuffer();
						headerBuffer.Set(headerBytes, 2, headerBytes.Length - 2);
						headerBuffer.Append(CodecBase.CrLfBytes);
						m_bytHeader = headerBuffer.ToArray();
					}
					else
					{
						m_bytHeader = CodecBase.EmptyBytes;
					}
					_ParseHeaders(part);
					part.StartOffset = reader.GetLogicalPosition();
					reader.SetRequireTerminator(true);
					reader.SetData(CertificateCodec.EncodeAscii(boundary));
					if (!reader.ReachedBoundary())
					{
						if (GetAllowMissingBoundary())
						{
							// With AllowMissingBoundary, everything up to the end becomes this
							// part's body and parsing stops; otherwise error 282.
							part.RawDataLength = reader.GetLogicalPosition() - part.StartOffset;
							AddPart(part);
							break;
						}
						throw new SmtpException(282, "No MIME-boundary found.");
					}
					// Example: boundary "--abc" (length 7 with the CRLF); part at 300 with a
					// 5-byte body and the reader at 312 gives 312-300-7 = 5.
					part.RawDataLength = reader.GetLogicalPosition() - part.StartOffset - boundaryLength;
					AddPart(part);
				}
			}

			try
			{
				// The input is moved back by everything the reader consumed, so parts are later
				// read by their stored offsets (StartOffset) and lengths (RawDataLength).
				input.Seek(-reader.GetTotalRead());
			}
			catch (IOException ex)
			{
				// Wrapped so that callers see only SmtpException.
				throw new SmtpException(ex);
			}
		}

		protected internal MimePart CreatePart()
		{
			// Creates the root part; CreateNewPart creates each parsed body part in the same way.
			return new MimePart(false, this);
		}

		protected internal MimePart CreateNewPart()
		{
			return new MimePart(false, this);
		}

		/// <summary>
		/// Also changes the root: it generates a boundary when there is none, defaults the content
		/// type and inserts MIME-Version, so building the root text prepares the root for writing.
		/// </summary>
		private string _BuildHeaderText(MimePart part)
		{
			if (part == Monitor && GetThreadCulture().Length == 0)
			{
				// The generated boundary is the "boundary" prefix followed by text made from four
				// bytes of a random int.
				SetBoundary(m_options.label + CertificateCodec.DecodeAsciiOrLatin(CertificateCodec.TransformBytes(1, CertificateCodec.IntToBytes4(s_random.Next()))));
			}

			if (part == Monitor && part.GetContentType().Length == 0)
			{
				part.SetContentType("multipart/mixed");
			}

			TextBuilder text = new TextBuilder();
			ExtendedArrayList headers = part.GetHeaders() as ExtendedArrayList;
			if (part == Monitor)
			{
				ExtendedArrayList rootHeaders = part.GetHeaders() as ExtendedArrayList;
				if (!MailHeaders.ContainsHeader(rootHeaders, "MIME-Version"))
				{
					// Inserted at index 0 before the loop, so it is written first; headers and
					// rootHeaders are the same list.
					rootHeaders.InsertAt(new HostEndpoint("MIME-Version", "1.0"), 0);
				}
			}

			for (int i = 0; i < headers.GetSize(); i++)
			{
				HostEndpoint header = (HostEndpoint)headers.GetAt(i);
				string name = header.GetName3() + ": ";
				if (!m_options.isLocked)
				{
					// With folding on, each header is passed through SyncLock.EncodeHeader with
					// the value 70.
					text.Append(SyncLock.EncodeHeader(name, header.GetValue(), 70));
				}
				else
				{
					text.Append(name + header.GetValue());
				}
				// Every header line ends with CRLF; the caller adds the blank line after the
				// block.
				text.Append("\r\n");
			}
			return (string)text.ToString();
		}

		/// <summary>
		/// Decodes m_bytHeader into header entries, reports each one to the listener, stores them
		/// on the part and applies the alternate charset list.
		/// </summary>
		private void _ParseHeaders(MimePart part)
		{
			string headerText = SyncLock.GetStringFromBytes(m_bytHeader) as string;
			ExtendedArrayList headers = new ExtendedArrayList();
			MailHeaders.ParseHeaders(headers, headerText);
			for (int i = 0; i < headers.GetSize(); i++)
			{
				HostEndpoint header = (HostEndpoint)headers.GetAt(i);
				// Each value is decoded before it is reported or stored.
				header.SetValue(SyncLock.DecodeHeader(header.GetValue()));
			}

			// The root reports headers with index -1. Any other part reports with the count of
			// parts already listed, because it is added only after its headers are parsed.
			int index = m_listPart.GetSize();
			if (part == Monitor)
			{
				index = -1;
			}

			for (int i = 0; i < headers.GetSize(); i++)
			{
				HostEndpoint header = (HostEndpoint)headers.GetAt(i);
				NotifyPartWritten(index, header.GetName3(), CertificateCodec.EncodeDefault(header.GetValue()));
			}
			part.SetHeaders(headers, true, part == Monitor);

			// Example: with the list "x-a:utf-8" and a part charset "x-a", the charset becomes
			// "utf-8"; the comparison goes through AttachmentPart.V on both sides.
			if (m_options.description.Length > 0 && part.mstrCharset.Length > 0 && AttachmentPart.V<string>(m_options.description, 229, 200).Contains(AttachmentPart.V<string>(part.mstrCharset, 868, 841) + ":"))
			{
				string[] names = CertificateCodec.SplitTextIgnoreEmpty(m_options.description, ";", true);
				for (int i = 0; i < names.Length; i++)
				{
					if (NoMoreElementsException.MatchesPrefix<string, string>(AttachmentPart.V<string>(names[i], 58, 23), AttachmentPart.V<string>(part.mstrCharset, 569, 532) + ":", 1005, 952))
					{
						part.mstrCharset = names[i].Substring(part.mstrCharset.Length + 1);
					}
				}
			}
		}

		/// <summary>
		/// Resolves the index through GetPart, so out-of-range indexes fail with error 202.
		/// </summary>
		private void _WritePartBody(StreamWrapper2 output, int i)
		{
			_WritePartBody(output, GetPart(i));
		}

		/// <summary>
		/// Encodes one part body into the caller's output, reading from the part's stream if set,
		/// else from the file named in mstrContentLocation, else from its in-memory content.
		/// </summary>
		private void _WritePartBody(StreamWrapper2 output, MimePart part)
		{
			object inStream;
			try
			{
				if (part.GetStreamPipe() != null)
				{
					inStream = part.GetStreamPipe();
				}
				else if (part.mstrContentLocation.Length > 0)
				{
					try
					{
						inStream = new BufferedReadStream(new CharTableSecond(part.mstrContentLocation));
					}
					catch (IOException)
					{
						throw new SmtpException(4, "Could not open file \"" + part.mstrContentLocation + "\" for read.");
					}
				}
				else
				{
					inStream = new ByteArrayStream(part.m_saContent);
				}

				int partSize = part.GetLength();
				// The share is computed in long to avoid int overflow. Example: parts of 300 and
				// 700 bytes give a total of 1001, so the ranges are 0..29 and 29..98.
				int streamPercent = (int)((long)partSize * 100 / m_options.timestamp);
				m_codec.InputStream = new ProgressStream(inStream as StreamWrapper2, partSize, m_intProgressIncrement, m_intProgressIncrement + streamPercent, this, SyncObject);
				m_codec.OutputStream = output;
				m_intProgressIncrement += streamPercent;

				try
				{
					switch (part.GetEncodingType())
					{
						case 1:
							m_codec.EncodeQuotedPrintable();
							break;
						case 2:
							m_codec.EncodeBase64();
							break;
						// Type 5 and any other type are copied unchanged in 20000-byte blocks.
						default:
							byte[] buffer = new byte[20000];
							int size;
							while ((size = m_codec.InputStream.Read(buffer)) > 0)
							{
								m_codec.OutputStream.WriteBuffer(buffer, 0, size);
							}
							break;
					}
				}
				catch (IOException)
				{
					throw new SmtpException(304, "Could not write to file.");
				}
			}
			finally
			{
				if (m_codec.InputStream != null)
				{
					try
					{
						m_codec.InputStream.Flush();
					}
					catch (IOException)
					{
					}
				}
				// The output belongs to the caller, so it is only detached and not flushed here.
				m_codec.InputStream = null;
				m_codec.OutputStream = null;
			}
		}

		private static void _WriteAllBytes(StreamWrapper2 destStream, byte[] src)
		{
			_WriteAllBytes(destStream, src, 0, src.Length);
		}

		/// <summary>
		/// Any failure is reported as SmtpException 304, with the cause attached.
		/// </summary>
		private static void _WriteAllBytes(StreamWrapper2 destStream, byte[] src, int offset, int count)
		{
			try
			{
				destStream.WriteBuffer(src, offset, count);
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex, 304, "Could not write to file.");
			}
		}

		private void _WriteMessage(StreamWrapper2 ios)
		{
			// Always built, even when the headers are not written, because building it sets the
			// boundary used below.
			string headerText = _BuildHeaderText(Monitor);
			if (m_boolIncludeHeaders)
			{
				_WriteAllBytes(ios, CertificateCodec.EncodeAscii(headerText));
			}

			// With no parts, only the optional root headers are written.
			if (m_listPart.GetSize() > 0)
			{
				if (m_options.isVerbose)
				{
					_WriteAllBytes(ios, CodecBase.CrLfBytes);
				}

				byte[] boundary = CertificateCodec.EncodeAscii("--" + GetThreadCulture());
				_WriteAllBytes(ios, boundary);

				m_intProgressIncrement = 0;
				// Starts at 1 so the progress divisor is never zero when all parts are empty.
				m_options.timestamp = 1L;
				for (int i = 0; i < m_listPart.GetSize(); i++)
				{
					m_options.timestamp += GetPartSize(i);
				}

				for (int i = 0; i < m_listPart.GetSize(); i++)
				{
					MimePart part = GetPart(i);
					// Each part is written as CRLF, its headers, a blank line, its body, then CRLF
					// and the boundary; the final "--\r\n" turns the last boundary into the
					// closing one. Example: "\r\n--abc\r\nH: v\r\n\r\nbody\r\n--abc--\r\n".
					_WriteAllBytes(ios, CodecBase.CrLfBytes);
					_WriteAllBytes(ios, CertificateCodec.EncodeAscii(_BuildHeaderText(part)));
					_WriteAllBytes(ios, CodecBase.CrLfBytes);
					_WritePartBody(ios, i);
					_WriteAllBytes(ios, CodecBase.CrLfBytes);
					_WriteAllBytes(ios, boundary);
				}
				_WriteAllBytes(ios, CertificateCodec.EncodeAscii("--\r\n"));
			}
		}

		public void RunAction(int action)
		{
			_PerformAction(action);
		}

		/// <summary>
		/// Codes: 1 loads from the file named by the root content, 2 loads from the root content
		/// bytes, 6 loads from the handler stream, 3 writes to the file named by the root content,
		/// 4 writes into the root content, 7 writes to the custom stream, and 5 clears the parts.
		/// </summary>
		private void _PerformAction(int action)
		{
			lock (SyncObject)
			{
				// The check and the claim are made under one lock, so a second action started
				// meanwhile fails with 284.
				if (m_options.length != 0)
				{
					throw new SmtpException(284, "Busy performing current action.");
				}
				m_options.length = action;
			}

			object input = null;
			object output = null;
			try
			{
				try
				{
					switch (action)
					{
						case 1:
							// The root content and header text are read before
							// GetUseCustomEventQueue replaces the root, and the content is then
							// put back on the new root.
							m_bytMessageData = Monitor.m_saContent;
							string fileName;
							if (SyncLock.LoadToken().Length > 0)
							{
								m_bytHeader = CertificateCodec.EncodeTextWithCharset(GetBodyText(), SyncLock.LoadToken());
								fileName = CertificateCodec.DecodeTextOrThrow(m_bytMessageData, SyncLock.LoadToken());
							}
							else
							{
								m_bytHeader = CertificateCodec.EncodeDefault(GetBodyText());
								fileName = CertificateCodec.DecodeDefault(m_bytMessageData);
							}
							input = new BufferedReadStream(new CharTableSecond(fileName));
							GetUseCustomEventQueue();
							Monitor.m_saContent = m_bytMessageData;
							WriteMessage((StreamWrapper2)input, new FileEntry(fileName).Length());
							break;
						case 2:
							m_bytMessageData = Monitor.m_saContent;
							if (SyncLock.LoadToken().Length > 0)
							{
								m_bytHeader = CertificateCodec.EncodeTextWithCharset(GetBodyText(), SyncLock.LoadToken());
							}
							else
							{
								m_bytHeader = CertificateCodec.EncodeDefault(GetBodyText());
							}
							input = new ByteArrayStream(Monitor.m_saContent);
							GetUseCustomEventQueue();
							Monitor.m_saContent = m_bytMessageData;
							WriteMessage((StreamWrapper2)input, (long)m_bytMessageData.Length);
							break;
						case 6:
							m_bytMessageData = Monitor.m_saContent;
							if (SyncLock.LoadToken().Length > 0)
							{
								m_bytHeader = CertificateCodec.EncodeTextWithCharset(GetBodyText(), SyncLock.LoadToken());
							}
							else
							{
								m_bytHeader = CertificateCodec.EncodeDefault(GetBodyText());
							}
							input = m_options.handler;
							GetUseCustomEventQueue();
							Monitor.m_saContent = m_bytMessageData;
							WriteMessage(input as StreamWrapper2, (long)((StreamWrapper2)input).GetRemainingLength());
							break;
						case 3:
							output = new BufferedWriteStream(new FileWriteStream(CertificateCodec.DecodeDefault(Monitor.m_saContent)));
							_WriteMessage(output as StreamWrapper2);
							break;
						case 4:
							output = new AsnWriter();
							_WriteMessage(output as StreamWrapper2);
							Monitor.m_saContent = ((AsnWriter)output).X();
							break;
						case 7:
							output = m_customStream;
							_WriteMessage(output as StreamWrapper2);
							break;
						case 5:
							GetUseCustomEventQueue();
							break;
					}
				}
				catch (IOException)
				{
					throw new SmtpException(303, "Could not open file.");
				}
			}
			finally
			{
				// The handler stream of action 6 is the caller's, so it is not flushed.
				if (input is StreamWrapper2 && action != 6)
				{
					try
					{
						((StreamWrapper2)input).Flush();
					}
					catch (IOException)
					{
					}
				}

				if (output as StreamWrapper2 != null)
				{
					try
					{
						(output as StreamWrapper2).Flush();
					}
					catch (IOException)
					{
					}
				}

				input = null;
				output = null;
				// Stored even when the action failed; WritePart and ThrowPendingErrors pick their
				// source from it.
				BufferLength = action;
				m_options.length = 0;
			}
		}

		/// <summary>
		/// Index -1 reports a root header; any other index is the position the part will take in
		/// the list.
		/// </summary>
		public void NotifyPartWritten(int index, string name, byte[] value)
		{
			if (m_progressListener != null)
			{
				m_progressListener.OnData(index, name, value);
			}
		}

		public void NotifyStage(int stage)
		{
			if (m_progressListener != null)
			{
				m_progressListener.OnStart(stage);
			}
		}

		/// <summary>
		/// Appends without checking the part limit; the parsing loop and SetMaxParts enforce it.
		/// </summary>
		public void AddPart(MimePart part)
		{
			m_listPart.Add(part);
		}

		/// <summary>
		/// Shared by all instances for generated boundaries.
		/// </summary>
		private static Random s_random = new Random();
	}
}
