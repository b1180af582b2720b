/*
 * Models one MIME entity: typed Content-* fields, extra header fields, and a body held as bytes,
 * as a file path, as a ChainedStream, or fetched on demand through Transport. Parsers such as
 * SetContentType, SetDisposition and ProcessEntities split incoming header values into the typed
 * fields. BuildHeaders reassembles those fields, plus the extra ones kept in SubParts, into
 * Headers whenever GetHeaders finds that list empty. Setting a file name, an attachment path or
 * raw content infers a media type and a transfer encoding from the TransferEncodings table when
 * none is set yet. A part whose IsParsed is false keeps its body behind Transport until GetContent
 * or GetFilePath calls EnsureLoaded, which then drops Transport.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro;
namespace SFTPConnector10U
{
	class MimePart: SessionBase
	{
		/// <summary>
		/// Array positions are the encoding ids used by SetEncodingId and EncodingId: 0 is 7bit, 1
		/// quoted-printable, 2 base64, 3 8bit, 4 binary; the automatic choices in this class use
		/// only 1 or 2.
		/// </summary>
		private static string[] TransferEncodings = {"7bit", "quoted-printable", "base64", "8bit", "binary"};

		/// <summary>
		/// ReplaceInvalidChars turns these into '_', in addition to every control character from 0
		/// to 31.
		/// </summary>
		private static char[] InvalidFileNameChars = new[]{'\\', '/', '"', ':', '?', '*', '<', '>', '|'};

		/// <summary>
		/// Built by the static constructor from extension strings paired with two-element arrays;
		/// ApplyFileName reads element 0 as the content type and element 1 as the transfer
		/// encoding.
		/// </summary>
		private static Hashtable MimeTypes;

		/// <summary>
		/// List handed out by GetHeaders; BuildHeaders refills it only while it is empty, and
		/// ProcessEntities empties it.
		/// </summary>
		protected internal ObjectList Headers;

		/// <summary>
		/// Holds the header fields that ProcessEntities does not map to typed fields; BuildHeaders
		/// adds them after the Content-* headers.
		/// </summary>
		protected internal ObjectList SubParts;

		/// <summary>
		/// Content type without parameters; while it is empty, ApplyFileName and SetContent may
		/// infer one.
		/// </summary>
		protected internal string MediaType;

		/// <summary>
		/// Content-Type parameters other than name and boundary, joined with "; ". A charset
		/// parameter stays in here as well.
		/// </summary>
		protected internal string TypeParameters;

		protected internal string ContentId;

		protected internal string Disposition;

		/// <summary>
		/// Content-Disposition parameters other than filename and name; ApplyFileName clears it.
		/// </summary>
		protected internal string DispositionParameters;

		/// <summary>
		/// Kept in step with EncodingId by SetEncodingId and SetTransferEncoding; an unrecognised
		/// name stays here while EncodingId becomes -1.
		/// </summary>
		protected internal string TransferEncoding;

		protected internal string FileName;

		protected internal string Name;

		/// <summary>
		/// When non-empty, GetContentSize measures this file, and SetContent clears it together
		/// with the name, disposition and type fields.
		/// </summary>
		protected internal string FilePath;

		protected internal string Boundary;

		protected internal string Charset;

		/// <summary>
		/// Stream body; GetContentSize prefers it over FilePath and Content once the part is
		/// parsed.
		/// </summary>
		protected internal ChainedStream DataSource;

		protected internal ChainedStream Target;

		public byte[] Content;

		public int EncodingId;

		/// <summary>
		/// False means the body is still behind Transport; EnsureLoaded fetches it and sets this to
		/// true.
		/// </summary>
		protected internal bool IsParsed;

		/// <summary>
		/// Both stay -1 until EnsureLoaded sets StartOffset to 0 and ContentLength to
		/// Content.Length; while IsParsed is false, GetContentSize returns ContentLength as it is.
		/// </summary>
		public long StartOffset;

		public long ContentLength;

		/// <summary>
		/// Backs GetFlag and SetFlag; when set, GetNullString may detect a charset from the
		/// content.
		/// </summary>
		private FormatBase.FlagBox flagBox = new FormatBase.FlagBox();

		/// <summary>
		/// Text-like extensions (css, htm, html, sgm, sgml, txt, xml) get quoted-printable; all
		/// other entries get base64.
		/// </summary>
		static MimePart()
		{
			MimeTypes = new Hashtable();
			MimeTypeTable.j(MimeTypes, "avi", new string[]{"video/avi", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "bmp", new string[]{"image/bmp", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "com", new string[]{"application/octet-stream", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "css", new string[]{"text/css", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "doc", new string[]{"application/msword", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "exe", new string[]{"application/octet-stream", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "gif", new string[]{"image/gif", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "htm", new string[]{"text/html", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "html", new string[]{"text/html", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "jpg", new string[]{"image/jpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "jpeg", new string[]{"image/jpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mid", new string[]{"audio/midi", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "midi", new string[]{"audio/midi", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mjpg", new string[]{"video/x-motion-jpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mov", new string[]{"video/quicktime", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mp2", new string[]{"audio/mpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mp3", new string[]{"audio/mpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mpeg", new string[]{"video/mpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "mpg", new string[]{"video/mpeg", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "pdf", new string[]{"application/pdf", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "png", new string[]{"image/png", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "ppt", new string[]{"application/mspowerpoint", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "sgm", new string[]{"text/sgml", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "sgml", new string[]{"text/sgml", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "swf", new string[]{"application/x-shockwave-flash", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "tar", new string[]{"application/x-tar", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "tif", new string[]{"image/tiff", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "tiff", new string[]{"image/tiff", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "txt", new string[]{"text/plain", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "wav", new string[]{"audio/wav", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "wma", new string[]{"audio/x-ms-wma", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "wmv", new string[]{"video/x-ms-wmv", TransferEncodings[2]});
			MimeTypeTable.j(MimeTypes, "xml", new string[]{"text/xml", TransferEncodings[1]});
			MimeTypeTable.j(MimeTypes, "zip", new string[]{"application/x-compressed", TransferEncodings[2]});
		}

		/// <summary>
		/// TransferEncoding is still empty when SetDataSource runs, so a stream-backed part starts
		/// as base64 (EncodingId 2).
		/// </summary>
		public MimePart(ChainedStream dataSource)
		{
			Headers = new ObjectList();
			SubParts = new ObjectList();
			MediaType = "";
			TypeParameters = "";
			ContentId = "";
			Disposition = "";
			DispositionParameters = "";
			TransferEncoding = "";
			FileName = "";
			Name = "";
			FilePath = "";
			Boundary = "";
			Charset = "";
			this.DataSource = null;
			this.Target = null;
			this.Content = ProtocolConstants.EmptyBytes;
			this.EncodingId = -1;
			this.IsParsed = true;
			this.Transport = null;
			this.StartOffset = -1L;
			this.ContentLength = -1L;
			this.flagBox.L = false;
			SetDataSource(dataSource);
		}

		public MimePart(string name, byte[] content)
			: this(name, -1, content)
		{
		}

		/// <summary>
		/// The name argument is parsed as header text after text/plain is set, so a Content-Type
		/// header in it wins. With encoding -1, TransferEncoding becomes empty but MediaType is
		/// normally still set, so SetContent skips its detection and EncodingId stays -1.
		/// </summary>
		public MimePart(string name, int encoding, byte[] content)
		{
			Headers = new ObjectList();
			SubParts = new ObjectList();
			MediaType = "";
			TypeParameters = "";
			ContentId = "";
			Disposition = "";
			DispositionParameters = "";
			TransferEncoding = "";
			FileName = "";
			Name = "";
			FilePath = "";
			Boundary = "";
			Charset = "";
			this.DataSource = null;
			this.Target = null;
			this.Content = ProtocolConstants.EmptyBytes;
			this.EncodingId = -1;
			this.IsParsed = true;
			this.Transport = null;
			this.StartOffset = -1L;
			this.ContentLength = -1L;
			this.flagBox.L = false;
			SetContentType("text/plain");
			LoadHeadersFrom(name);
			SetEncodingId(encoding);
			SetContent(content);
		}

		/// <summary>
		/// Default parts are marked parsed and have no Transport, so EnsureLoaded never fetches
		/// anything for them.
		/// </summary>
		public MimePart()
			: this(true, (MimeEncoder2)null)
		{
		}

		/// <summary>
		/// IsParsed takes the lazy argument as given, and false defers the body to src until
		/// EnsureLoaded. With a src, the flag comes from src.Reset() and the starting Charset from
		/// src.a().
		/// </summary>
		public MimePart(bool lazy, MimeEncoder2 src)
		{
			Headers = new ObjectList();
			SubParts = new ObjectList();
			MediaType = "";
			TypeParameters = "";
			ContentId = "";
			Disposition = "";
			DispositionParameters = "";
			TransferEncoding = "";
			FileName = "";
			Name = "";
			FilePath = "";
			Boundary = "";
			Charset = "";
			DataSource = null;
			Target = null;
			Content = ProtocolConstants.EmptyBytes;
			EncodingId = -1;
			IsParsed = true;
			Transport = null;
			StartOffset = -1L;
			ContentLength = -1L;
			flagBox.L = false;
			IsParsed = lazy;
			Transport = src;
			if (src != null)
			{
				SetFlag(src.Reset());
				Charset = src.a();
			}
		}

		public bool GetFlag()
		{
			return flagBox.L;
		}

		public void SetFlag(bool value)
		{
			flagBox.L = value;
		}

		public string GetBoundary()
		{
			return Boundary;
		}

		public void SetBoundary(string value)
		{
			Boundary = value != null ? value : "";
		}

		/// <summary>
		/// When FindTextIndex gives a position above 0, the text before it becomes Disposition and
		/// the text after it is parsed as parameters. Otherwise the whole value becomes
		/// Disposition, and FileName, Name and DispositionParameters keep their earlier values.
		/// </summary>
		public void SetDisposition(string value)
		{
			int p = TextSearchHelper.FindTextIndex<string, string>(value, ";", 121, 19);
			if (p > 0)
			{
				int num = p;
				Disposition = PemCodec.Substring(value, 0, num);
				ParseDispositionParameters(PemCodec.SubstringFrom(value, num + 1));
				return;
			}
			Disposition = value;
		}

		public string GetDisposition()
		{
			return Disposition;
		}

		/// <summary>
		/// Rebuilds DispositionParameters from scratch. Filename and name go to their own fields,
		/// with filename sanitized according to Transport; every other parameter is converted back
		/// to text and joined with "; ".
		/// </summary>
		public void ParseDispositionParameters(string value)
		{
			DispositionParameters = "";
			ObjectList items = (ObjectList)CookiePair.ParseCookieHeader(value);
			for (int i = 0; i < items.GetCount(); i++)
			{
				CookiePair item = (CookiePair)items.GetItemAt(i);
				if (item.MatchesName("filename"))
				{
					FileName = HeaderCollection.Normalize(item.GetValue());
					FileName = SanitizeFileName(FileName);
				}
				else if (item.MatchesName("name"))
				{
					Name = HeaderCollection.Normalize(item.GetValue());
				}
				else
				{
					if ((HttpFileReceiver.GetStringLength<string>(DispositionParameters, 649, '˜') > 0))
					{
						DispositionParameters = StringJoiner.JoinStrings<string, string>(DispositionParameters, "; ", 537, 'ɫ');
					}
					DispositionParameters = StringJoiner.JoinStrings<string, string>(DispositionParameters, ObjectStack.ConvertToStringOrNull<object>(item, 69, '{'), 354, 'Đ');
				}
			}
		}

		/// <summary>
		/// Characters are replaced only when a Transport exists and its IsSanitizeFilename returns
		/// true; otherwise the name comes back unchanged.
		/// </summary>
		private string SanitizeFileName(string fileName)
		{
			return (Transport != null && Transport.IsSanitizeFilename()) ? ReplaceInvalidChars(fileName) : fileName;
		}

		/// <summary>
		/// Each position is checked against the control range and then the list, for example
		/// "a:b\t.txt" becomes "a_b_.txt" because ':' is listed and tab is code 9.
		/// </summary>
		public static string ReplaceInvalidChars(string value)
		{
			TextBuffer buffer = new TextBuffer(value);
			int num = 0;
			while ((num < buffer.GetCapacity()))
			{
				char c = buffer.GetChar(num);
				bool flag = false;
				if ((c >= 0 && c <= 31))
				{
					flag = true;
				}
				if ((!flag))
				{
					int num2 = 0;
					while ((num2 < InvalidFileNameChars.Length))
					{
						if ((InvalidFileNameChars[num2] == c))
						{
							flag = true;
							break;
						}
						num2++;
					}
				}
				if ((flag))
				{
					buffer.SetChar(num, '_');
				}
				num++;
			}
			return buffer.ToText();
		}

		public string GetDispositionText()
		{
			return BuildDispositionParameters();
		}

		public void SetContentId(string value)
		{
			ContentId = value;
		}

		public string GetContentId()
		{
			return ContentId;
		}

		/// <summary>
		/// Follows the same split rule as SetDisposition; only the parameter branch resets
		/// TypeParameters and Charset, so a bare type leaves Boundary, Name, Charset and
		/// TypeParameters as they were.
		/// </summary>
		public void SetContentType(string value)
		{
			int p = TextSearchHelper.FindTextIndex<string, string>(value, ";", 614, 524);
			if (p > 0)
			{
				int num = p;
				MediaType = PemCodec.Substring(value, 0, num);
				ParseTypeParameters(PemCodec.SubstringFrom(value, num + 1));
				return;
			}
			MediaType = value;
		}

		public string GetContentType()
		{
			return MediaType;
		}

		public string GetTypeParameters()
		{
			return BuildTypeParameters();
		}

		/// <summary>
		/// Boundary is stored as given while name is normalized; charset is both kept in
		/// TypeParameters and copied into Charset.
		/// </summary>
		public void ParseTypeParameters(string v)
		{
			TypeParameters = "";
			Charset = "";
			ObjectList items = (ObjectList)CookiePair.ParseCookieHeader(v);
			for (int i = 0; i < items.GetCount(); i++)
			{
				CookiePair item = (CookiePair)items.GetItemAt(i);
				if (item.MatchesName("name"))
				{
					Name = HeaderCollection.Normalize(item.GetValue());
				}
				else if (item.MatchesName("boundary"))
				{
					Boundary = item.GetValue();
				}
				else
				{
					if ((HttpFileReceiver.GetStringLength<string>(TypeParameters, 421, 'ǰ') > 0))
					{
						TypeParameters = StringJoiner.JoinStrings<string, string>(TypeParameters, "; ", 346, 'Ĩ');
					}
					TypeParameters = StringJoiner.JoinStrings<string, string>(TypeParameters, ObjectStack.ConvertToStringOrNull<object>(item, 617, 'ɗ'), 675, 'ˑ');
					if (item.MatchesName("charset"))
					{
						Charset = item.GetValue();
					}
				}
			}
		}

		/// <summary>
		/// Out-of-range ids, such as the -1 default, clear TransferEncoding; for example 2 gives
		/// "base64".
		/// </summary>
		public void SetEncodingId(int value)
		{
			EncodingId = value;
			TransferEncoding = (value >= 0 && (value < TransferEncodings.Length)) ? TransferEncodings[value] : "";
		}

		public int GetEncodingId()
		{
			return EncodingId;
		}

		/// <summary>
		/// Matching ignores case, so "BASE64" gives EncodingId 2; an unknown name such as
		/// "x-uuencode" is stored as given with EncodingId -1.
		/// </summary>
		public void SetTransferEncoding(string value)
		{
			TransferEncoding = value;
			EncodingId = -1;
			for (int i = 0; (i < TransferEncodings.Length); i++)
			{
				if (PemCodec.EqualsIgnoreCase(TransferEncodings[i], value))
				{
					EncodingId = i;
					break;
				}
			}
		}

		public string GetTransferEncoding()
		{
			return TransferEncoding;
		}

		/// <summary>
		/// ApplyAttachmentFile calls ApplyFileName directly, so overrides of this method don't run
		/// on that path.
		/// </summary>
		public virtual void SetFileName(string fileName)
		{
			ApplyFileName(fileName);
		}

		/// <summary>
		/// A type is inferred only while MediaType is empty and num is not negative; the text after
		/// position num, passed through ReadEnvironmentVariable, is the table key. A found entry
		/// sets both content type and transfer encoding, a miss sets only application/octet-stream,
		/// and exceptions are swallowed. DispositionParameters is cleared in every case.
		/// </summary>
		private void ApplyFileName(string fileName)
		{
			FileName = fileName;
			int num = CharFinder.v<string>(fileName, '.', 621, 614);
			if (((HttpFileReceiver.GetStringLength<string>(MediaType, 56, 'm') == 0) && (num > -1)))
			{
				try
				{
					string sKey = SetOfAttributeEntries.ReadEnvironmentVariable<string>(PemCodec.SubstringFrom(fileName, num + 1), 81, 37);
					string[] text = ((string[])MimeTypeTable.D(MimeTypes, sKey));
					if ((text != null))
					{
						SetContentType(text[0]);
						SetTransferEncoding(text[1]);
					}
					else
					{
						SetContentType("application/octet-stream");
					}
				}
				catch (Exception)
				{
				}
			}
			DispositionParameters = "";
		}

		public virtual string GetFileName()
		{
			return FileName;
		}

		public virtual void SetName(string value)
		{
			Name = value;
		}

		public string GetName()
		{
			return Name;
		}

		/// <summary>
		/// Copies Content-* values into the typed fields and, being non-strict, drops MIME-Version.
		/// </summary>
		public void LoadEntityList(ObjectList src)
		{
			LoadEntities(src, true);
		}

		public void LoadEntities(ObjectList src, bool copyMimeFields)
		{
			ProcessEntities(src, copyMimeFields, false);
		}

		/// <summary>
		/// Both lists are emptied first. Content-* fields update the typed fields only when
		/// copyMimeFields is true; other fields (MIME-Version only when strict) go to SubParts,
		/// from which Headers is rebuilt.
		/// </summary>
		public void ProcessEntities(ObjectList src, bool copyMimeFields, bool strict)
		{
			CompressedOutputStream.ClearList<ArrayList>(SubParts, 623, 606);
			CompressedOutputStream.ClearList<ArrayList>(Headers, 776, 825);
			for (int i = 0; (i < src.GetCount()); i++)
			{
				NameValuePair mimeField = (NameValuePair)src.GetItemAt(i);
				var isMimeField = false;
				if (mimeField.MatchesName("Content-Type"))
				{
					if (copyMimeFields)
					{
						SetContentType(mimeField.GetValue());
					}
				}
				else if (mimeField.MatchesName("Content-ID"))
				{
					if (copyMimeFields)
					{
						SetContentId(mimeField.GetValue());
					}
				}
				else if (mimeField.MatchesName("Content-Disposition"))
				{
					if (copyMimeFields)
					{
						SetDisposition(mimeField.GetValue());
					}
				}
				else if (mimeField.MatchesName("Content-Transfer-Encoding"))
				{
					if (copyMimeFields)
					{
						SetTransferEncoding(mimeField.GetValue());
					}
				}
				else if (mimeField.MatchesName("MIME-Version") && (!strict))
				{
				}
				else
				{
					isMimeField = true;
				}
				if ((isMimeField))
				{
					SubParts.H(mimeField);
				}
			}
		}

		/// <summary>
		/// Because the list is built lazily, setter calls made after the first build are not
		/// reflected until something empties Headers, as ProcessEntities does.
		/// </summary>
		public ObjectList GetHeaders()
		{
			if (Headers.GetCount() == 0)
			{
				BuildHeaders();
			}
			return Headers;
		}

		/// <summary>
		/// Parses the text into a fresh list and applies it with Content-* copying on, which
		/// replaces SubParts and clears Headers.
		/// </summary>
		public void LoadHeadersFrom(string value)
		{
			ObjectList list = new ObjectList();
			HeaderCollection.ParseHeaders(list, value);
			LoadEntityList(list);
		}

		public string GetHeaderText()
		{
			return HeaderCollection.ToHeaderString(GetHeaders());
		}

		public void SetAttachmentFile(string filepath)
		{
			ApplyAttachmentFile(filepath, false);
		}

		/// <summary>
		/// A null path only clears FilePath. In-memory content is dropped together with its type
		/// and encoding, so the file's metadata is derived next. The name from RemoteFile becomes
		/// Name, the disposition is set to attachment and the encoding to base64, after which
		/// ApplyFileName may replace type and encoding from the table. When processAsText is false
		/// and a type or encoding survived, none of this runs.
		/// </summary>
		public void ApplyAttachmentFile(string filepath, bool processAsText)
		{
			if (filepath == null)
			{
				FilePath = "";
				return;
			}
			FilePath = filepath;
			if ((Content.Length > 0))
			{
				Content = ProtocolConstants.EmptyBytes;
				TransferEncoding = "";
				MediaType = "";
			}
			if (processAsText || ((HttpFileReceiver.GetStringLength<string>(TransferEncoding, 625, 'Ȥ') == 0) && (HttpFileReceiver.GetStringLength<string>(MediaType, 771, '\u0356') == 0)))
			{
				string text = new RemoteFile(filepath).GetName();
				SetEncodingId(2);
				SetName(text);
				SetDisposition("attachment");
				ApplyFileName(text);
			}
		}

		/// <summary>
		/// Passes forceload true, while GetContent passes false; both run any deferred load before
		/// returning.
		/// </summary>
		public string GetFilePath()
		{
			this.EnsureLoaded(true);
			return FilePath;
		}

		/// <summary>
		/// Null becomes an empty array. A part that had a FilePath becomes an in-memory part:
		/// clearing name, disposition, file name, path, type and encoding lets the detection below
		/// run.
		/// </summary>
		public void SetContent(byte[] content)
		{
			Content = content != null ? content : ProtocolConstants.EmptyBytes;
			if ((HttpFileReceiver.GetStringLength<string>(FilePath, 765, 'ʨ') != 0))
			{
				SetName("");
				SetDisposition("");
				SetFileName("");
				FilePath = "";
				TransferEncoding = "";
				MediaType = "";
			}
			// Bytes are scanned from the end. A byte below 32 other than CR, LF or tab stops the
			// scan and gives application/octet-stream with base64; otherwise any byte above 126
			// selects quoted-printable, and pure printable ASCII still gets base64, both as
			// text/plain. For example {0x68, 0xE9} gives text/plain with quoted-printable, and
			// {0x00} gives octet-stream with base64.
			if (((HttpFileReceiver.GetStringLength<string>(TransferEncoding, 856, '\u030D') == 0) && (HttpFileReceiver.GetStringLength<string>(MediaType, 597, 'Ȁ') == 0)))
			{
				var flag = false;
				var flag2 = false;
				int num = Content.Length - 1;
				while (num >= 0)
				{
					char c = (char)Content[num];
					if ((c < ' ') && c != '\r' && c != '\n' && c != '\t')
					{
						flag = false;
						flag2 = true;
						break;
					}
					if ((c > '~'))
					{
						flag = true;
					}
					num--;
				}
				SetEncodingId((flag ? 1 : 2));
				MediaType = flag2 ? "application/octet-stream" : "text/plain";
			}
			// Content is now authoritative, so EnsureLoaded will not overwrite it from Transport.
			IsParsed = true;
		}

		public byte[] GetContent()
		{
			this.EnsureLoaded(false);
			return Content;
		}

		/// <summary>
		/// Loads only while IsParsed is false and Transport is set; afterwards both conditions
		/// fail, so it runs once. Charset is read from Transport before Transport is nulled, and
		/// the offsets are reset to describe the loaded Content.
		/// </summary>
		private void EnsureLoaded(bool forceload)
		{
			if ((!IsParsed && Transport != null))
			{
				Transport.WritePartToFile(this, forceload);
				IsParsed = true;
				if ((PemCodec.IsNullOrEmpty(Charset)))
				{
					Charset = Transport.a();
				}
				Transport = null;
				StartOffset = 0L;
				ContentLength = Content.Length;
			}
		}

		/// <summary>
		/// The checks run in order: unparsed ContentLength (-1 if never set), stream size, file
		/// size, byte count, a positive ContentLength, then 0.
		/// </summary>
		public int GetContentSize()
		{
			int result;
			if ((!IsParsed))
			{
				result = (int)ContentLength;
			}
			else if (DataSource != null)
			{
				try
				{
					// A failing size query counts as 0 rather than propagating.
					result = DataSource.GetSize();
				}
				catch (Exception)
				{
					result = 0;
				}
			}
			else if ((HttpFileReceiver.GetStringLength<string>(FilePath, 593, 'Ȅ') > 0))
			{
				result = (int)new RemoteFile(FilePath).Size();
			}
			else if (((Content != null) && (Content.Length > 0)))
			{
				result = Content.Length;
			}
			else if ((ContentLength > 0L))
			{
				result = (int)ContentLength;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Base64 is the default only when no encoding has been set, so an encoding chosen earlier
		/// survives.
		/// </summary>
		public void SetDataSource(ChainedStream dataSource)
		{
			this.DataSource = dataSource;
			if ((HttpFileReceiver.GetStringLength<string>(TransferEncoding, 71, '\u0012') == 0))
			{
				SetEncodingId(2);
			}
		}

		public void WriteTo(ChainedStream output)
		{
			// GetContent runs first, so a deferred body is loaded before writing; an IOException
			// is rethrown as SftpException2 with code 304.
			Target = output;
			try
			{
				output.Write(GetContent());
			}
			catch (IOException exception)
			{
				var ex2 = new SftpException2(304, StringJoiner.JoinStrings<string, string>("Cannot write to file: ", SftpException2.i(exception), 115, '\u0001'));
				throw ex2;
			}
		}

		/// <summary>
		/// Pieces come in the order boundary, name, then the remaining TypeParameters, with "; "
		/// only between present pieces; the boundary is written without quote marks only when
		/// Transport's IsDontQuoteBoundary returns true.
		/// </summary>
		protected internal virtual string BuildTypeParameters()
		{
			TextBuffer buffer = new TextBuffer();
			if ((HttpFileReceiver.GetStringLength<string>(Boundary, 782, '\u035B') > 0))
			{
				if ((Transport != null && Transport.IsDontQuoteBoundary()))
				{
					buffer.Append(StringJoiner.JoinStrings<string, string>("boundary=", Boundary, 862, '\u032C'));
				}
				else
				{
					buffer.Append(StringJoiner2.K<string, string, string>("boundary=\"", Boundary, "\"", 813, 825));
				}
			}
			if ((HttpFileReceiver.GetStringLength<string>(Name, 171, 'þ') > 0))
			{
				if (buffer.GetCapacity() > 0)
				{
					buffer.Append("; ");
				}
				buffer.Append(StringJoiner2.K<string, string, string>("name=\"", Name, "\"", 737, 757));
			}
			if ((HttpFileReceiver.GetStringLength<string>(TypeParameters, 193, '\u0094') > 0))
			{
				if (buffer.GetCapacity() > 0)
				{
					buffer.Append("; ");
				}
				buffer.Append(TypeParameters);
			}
			return buffer.ToText();
		}

		/// <summary>
		/// Content-Disposition parameters are assembled the same way, in the order name, filename,
		/// then the other parameters.
		/// </summary>
		protected internal virtual string BuildDispositionParameters()
		{
			string text = Name;
			string fileName = FileName;
			TextBuffer buffer = new TextBuffer();
			if ((HttpFileReceiver.GetStringLength<string>(text, 940, 'Ϲ') > 0))
			{
				buffer.Append(StringJoiner2.K<string, string, string>("name=\"", text, "\"", 841, 861));
			}
			if ((HttpFileReceiver.GetStringLength<string>(fileName, 932, 'ϱ') > 0))
			{
				if (buffer.GetCapacity() > 0)
				{
					buffer.Append("; ");
				}
				buffer.Append(StringJoiner2.K<string, string, string>("filename=\"", fileName, "\"", 937, 957));
			}
			if ((HttpFileReceiver.GetStringLength<string>(DispositionParameters, 855, '\u0302') <= 0))
			{
				return buffer.ToText();
			}
			if (buffer.GetCapacity() > 0)
			{
				buffer.Append("; ");
			}
			buffer.Append(DispositionParameters);
			return buffer.ToText();
		}

		/// <summary>
		/// Headers come in the order Content-Id, Content-Disposition, Content-Type,
		/// Content-Transfer-Encoding, then the SubParts fields. Each typed header is skipped when
		/// its base value is empty, so disposition parameters without a disposition are never
		/// emitted.
		/// </summary>
		protected internal virtual void BuildHeaders()
		{
			CompressedOutputStream.ClearList<ArrayList>(Headers, 409, 424);
			string str = this.GetContentId();
			if ((HttpFileReceiver.GetStringLength<string>(str, 460, 'ƙ') > 0))
			{
				Headers.H(new NameValuePair("Content-Id", str));
			}
			string text = GetDisposition();
			if ((HttpFileReceiver.GetStringLength<string>(text, 871, '\u0332') > 0))
			{
				string value = GetDispositionText();
				if ((HttpFileReceiver.GetStringLength<string>(value, 750, 'ʻ') > 0))
				{
					text = StringJoiner2.K<string, string, string>(text, "; ", value, 357, 369);
				}
				Headers.H(new NameValuePair("Content-Disposition", text));
			}
			string str2 = GetContentType();
			if ((HttpFileReceiver.GetStringLength<string>(str2, 560, 'ɥ') > 0))
			{
				string value2 = GetTypeParameters();
				if ((HttpFileReceiver.GetStringLength<string>(value2, 941, 'ϸ') > 0))
				{
					str2 = StringJoiner2.K<string, string, string>(str2, "; ", value2, 1009, 997);
				}
				Headers.H(new NameValuePair("Content-Type", str2));
			}
			string value3 = GetTransferEncoding();
			if ((HttpFileReceiver.GetStringLength<string>(value3, 169, 'ü') > 0))
			{
				Headers.H(new NameValuePair("Content-Transfer-Encoding", value3));
			}
			for (int i = 0; (i < SubParts.GetCount()); i++)
			{
				NameValuePair value4 = (NameValuePair)SubParts.GetItemAt(i);
				Headers.H(value4);
			}
		}

		public ChainedStream GetDataSource()
		{
			return DataSource;
		}

		/// <summary>
		/// The copy is shallow: the clone shares Headers, SubParts, the Content array and the
		/// stream references with the original.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string GetNullString()
		{
			// With no charset and the flag set, detection runs on the content, loading it first if
			// it is deferred; empty content or a cleared flag returns Charset as stored.
			if ((PemCodec.IsNullOrEmpty(Charset) && GetFlag()))
			{
				object value = GetContent();
				if (((value is byte[]) && (((byte[])value).Length > 0)))
				{
					return PemCodec.DetectEncoding((byte[])value);
				}
			}
			return Charset;
		}
	}
}
