using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
	internal class MimeEntity : EdiNodeBase
	{
		private static string[] TransferEncodings = new string[]
		{
			"7bit",
			"quoted-printable",
			"base64",
			"8bit",
			"binary"
		};

		private static char[] InvalidFileNameChars = new char[]
		{
			'\\',
			'/',
			'"',
			':',
			'?',
			'*',
			'<',
			'>',
			'|'
		};

		private static Hashtable MimeTypes = new Hashtable
		{
			{
				"avi",
				new string[]
				{
					"video/avi",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"bmp",
				new string[]
				{
					"image/bmp",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"com",
				new string[]
				{
					"application/octet-stream",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"css",
				new string[]
				{
					"text/css",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"doc",
				new string[]
				{
					"application/msword",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"exe",
				new string[]
				{
					"application/octet-stream",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"gif",
				new string[]
				{
					"image/gif",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"htm",
				new string[]
				{
					"text/html",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"html",
				new string[]
				{
					"text/html",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"jpg",
				new string[]
				{
					"image/jpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"jpeg",
				new string[]
				{
					"image/jpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mid",
				new string[]
				{
					"audio/midi",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"midi",
				new string[]
				{
					"audio/midi",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mjpg",
				new string[]
				{
					"video/x-motion-jpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mov",
				new string[]
				{
					"video/quicktime",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mp2",
				new string[]
				{
					"audio/mpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mp3",
				new string[]
				{
					"audio/mpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mpeg",
				new string[]
				{
					"video/mpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"mpg",
				new string[]
				{
					"video/mpeg",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"pdf",
				new string[]
				{
					"application/pdf",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"png",
				new string[]
				{
					"image/png",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"ppt",
				new string[]
				{
					"application/mspowerpoint",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"sgm",
				new string[]
				{
					"text/sgml",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"sgml",
				new string[]
				{
					"text/sgml",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"swf",
				new string[]
				{
					"application/x-shockwave-flash",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"tar",
				new string[]
				{
					"application/x-tar",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"tif",
				new string[]
				{
					"image/tiff",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"tiff",
				new string[]
				{
					"image/tiff",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"txt",
				new string[]
				{
					"text/plain",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"wav",
				new string[]
				{
					"audio/wav",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"wma",
				new string[]
				{
					"audio/x-ms-wma",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"wmv",
				new string[]
				{
					"video/x-ms-wmv",
					MimeEntity.TransferEncodings[2]
				}
			},
			{
				"xml",
				new string[]
				{
					"text/xml",
					MimeEntity.TransferEncodings[1]
				}
			},
			{
				"zip",
				new string[]
				{
					"application/x-compressed",
					MimeEntity.TransferEncodings[2]
				}
			}
		};

		protected internal ElementList Headers;

		protected internal ElementList ExtraHeaders;

		protected internal string ContentType;

		protected internal string ContentTypeParameters;

		protected internal string ContentId;

		protected internal string DispositionType;

		protected internal string DispositionParameters;

		protected internal string TransferEncoding;

		protected internal string FileName;

		protected internal string Name2;

		protected internal string Source2;

		protected internal string Boundary;

		protected internal string Charset;

		protected internal StreamWrapper SourceStream;

		protected internal StreamWrapper SavedStream;

		public byte[] Body;

		public int EncodingIndex;

		protected internal bool IsBodyLoaded;

		public long ReadPosition;

		public long BodyLength;

		private DataChunk.Slot owner;

		internal string DefaultCharset;

		public MimeEntity(string path)
		{
			this.Headers = new ElementList();
			this.ExtraHeaders = new ElementList();
			this.ContentType = "";
			this.ContentTypeParameters = "";
			this.ContentId = "";
			this.DispositionType = "";
			this.DispositionParameters = "";
			this.TransferEncoding = "";
			this.FileName = "";
			this.Name2 = "";
			this.Source2 = "";
			this.Boundary = "";
			this.Charset = "";
			this.SourceStream = null;
			this.SavedStream = null;
			this.Body = EdiConstants2.EmptyBytes;
			this.EncodingIndex = -1;
			this.IsBodyLoaded = true;
			this.owner.Value = null;
			this.ReadPosition = -1L;
			this.BodyLength = -1L;
			base.IsRequired = false;
			this.SetSourcePath(path);
		}

		public MimeEntity(StreamWrapper stream)
		{
			this.Headers = new ElementList();
			this.ExtraHeaders = new ElementList();
			this.ContentType = "";
			this.ContentTypeParameters = "";
			this.ContentId = "";
			this.DispositionType = "";
			this.DispositionParameters = "";
			this.TransferEncoding = "";
			this.FileName = "";
			this.Name2 = "";
			this.Source2 = "";
			this.Boundary = "";
			this.Charset = "";
			this.SourceStream = null;
			this.SavedStream = null;
			this.Body = EdiConstants2.EmptyBytes;
			this.EncodingIndex = -1;
			this.IsBodyLoaded = true;
			this.owner.Value = null;
			this.ReadPosition = -1L;
			this.BodyLength = -1L;
			base.IsRequired = false;
			this.SetSourceStream(stream);
		}

		public MimeEntity(StreamWrapper stream, string transferEncoding)
		{
			this.Headers = new ElementList();
			this.ExtraHeaders = new ElementList();
			this.ContentType = "";
			this.ContentTypeParameters = "";
			this.ContentId = "";
			this.DispositionType = "";
			this.DispositionParameters = "";
			this.TransferEncoding = "";
			this.FileName = "";
			this.Name2 = "";
			this.Source2 = "";
			this.Boundary = "";
			this.Charset = "";
			this.SourceStream = null;
			this.SavedStream = null;
			this.Body = EdiConstants2.EmptyBytes;
			this.EncodingIndex = -1;
			this.IsBodyLoaded = true;
			this.owner.Value = null;
			this.ReadPosition = -1L;
			this.BodyLength = -1L;
			base.IsRequired = false;
			if (EncodeStream.GetStringLength<string>(transferEncoding, 97, 86) > 0)
			{
				this.SetTransferEncoding(transferEncoding);
			}
			this.SetSourceStream(stream);
		}

		public MimeEntity(byte[] body) : this("", -1, body)
		{
		}

		public MimeEntity(string headers, byte[] body) : this(headers, -1, body)
		{
		}

		public MimeEntity(string headers, int encodingIndex, byte[] body)
		{
			this.Headers = new ElementList();
			this.ExtraHeaders = new ElementList();
			this.ContentType = "";
			this.ContentTypeParameters = "";
			this.ContentId = "";
			this.DispositionType = "";
			this.DispositionParameters = "";
			this.TransferEncoding = "";
			this.FileName = "";
			this.Name2 = "";
			this.Source2 = "";
			this.Boundary = "";
			this.Charset = "";
			this.SourceStream = null;
			this.SavedStream = null;
			this.Body = EdiConstants2.EmptyBytes;
			this.EncodingIndex = -1;
			this.IsBodyLoaded = true;
			this.owner.Value = null;
			this.ReadPosition = -1L;
			this.BodyLength = -1L;
			base.IsRequired = false;
			this.SetContentType("text/plain");
			this.SetHeadersFromText(headers);
			this.SetEncodingIndex(encodingIndex);
			this.SetBody(body);
		}

		public MimeEntity() : this(true, null)
		{
		}

		public MimeEntity(bool isBodyLoaded, MimeMessage message)
		{
			this.Headers = new ElementList();
			this.ExtraHeaders = new ElementList();
			this.ContentType = "";
			this.ContentTypeParameters = "";
			this.ContentId = "";
			this.DispositionType = "";
			this.DispositionParameters = "";
			this.TransferEncoding = "";
			this.FileName = "";
			this.Name2 = "";
			this.Source2 = "";
			this.Boundary = "";
			this.Charset = "";
			this.SourceStream = null;
			this.SavedStream = null;
			this.Body = EdiConstants2.EmptyBytes;
			this.EncodingIndex = -1;
			this.IsBodyLoaded = true;
			this.owner.Value = null;
			this.ReadPosition = -1L;
			this.BodyLength = -1L;
			base.IsRequired = false;
			this.IsBodyLoaded = isBodyLoaded;
			this.owner.Value = message;
			if (message != null)
			{
				this.SetDirty(message.AutoJapanese());
				this.Charset = message.q();
			}
		}

		public bool IsDirty2()
		{
			return base.IsRequired;
		}

		public void SetDirty(bool flag)
		{
			base.IsRequired = flag;
		}

		public string GetBoundary()
		{
			return this.Boundary;
		}

		public void SetBoundary(string boundary)
		{
			this.Boundary = ((boundary != null) ? boundary : "");
		}

		public void SetContentDisposition(string disposition)
		{
			int num = disposition.IndexOf(";");
			if (num > 0)
			{
				this.DispositionType = disposition.Substring(0, num);
				this.ParseDispositionParameters(disposition.Substring(num + 1));
				return;
			}
			this.DispositionType = disposition;
		}

		public string GetDispositionType()
		{
			return this.DispositionType;
		}

		public void ParseDispositionParameters(string parameters)
		{
			this.DispositionParameters = "";
			ElementList list = (ElementList)ParamEntry.ParseList(parameters);
			for (int i = 0; i < list.GetCount(); i++)
			{
				ParamEntry entry = (ParamEntry)list.GetAt(i);
				if (entry.MatchesName("filename"))
				{
					this.FileName = MessageParser2.NormalizeLines(entry.GetValue());
					this.FileName = this.ApplyFileNamePolicy(this.FileName);
				}
				else if (entry.MatchesName("name"))
				{
					this.Name2 = MessageParser2.NormalizeLines(entry.GetValue());
				}
				else
				{
					if (EncodeStream.GetStringLength<string>(this.DispositionParameters, 667, 684) > 0)
					{
						this.DispositionParameters = PathAndCryptoSupport.JoinPaths<string, string>(this.DispositionParameters, "; ", 187, 156);
					}
					this.DispositionParameters = PathAndCryptoSupport.JoinPaths<string, string>(this.DispositionParameters, EdiHelpers.FormatAsString<object>(entry, 'Ǡ', 422), 545, 518);
				}
			}
		}

		private string ApplyFileNamePolicy(string fileName)
		{
			string result;
			if (this.owner.Value == null || !this.owner.Value.GetTimeoutValue())
			{
				result = fileName;
			}
			else
			{
				result = MimeEntity.SanitizeFileName(fileName);
			}
			return result;
		}

		public static string SanitizeFileName(string fileName)
		{
			TextBuffer3 buffer = new TextBuffer3(fileName);
			for (int i = 0; i < buffer.Capacity; i++)
			{
				bool flag = false;
				char c = buffer[i];
				if (c >= '\0' && c <= '\u001f')
				{
					flag = true;
				}
				if (!flag)
				{
					for (int j = 0; j < MimeEntity.InvalidFileNameChars.Length; j++)
					{
						if (MimeEntity.InvalidFileNameChars[j] == c)
						{
							flag = true;
							break;
						}
					}
				}
				if (flag)
				{
					buffer.SetCharAt(i, '_');
				}
			}
			return buffer.ToText() as string;
		}

		public string GetDispositionParameters()
		{
			return this.FormatDispositionParameters();
		}

		public void SetContentId(string contentId)
		{
			this.ContentId = contentId;
		}

		public string GetContentId()
		{
			return this.ContentId;
		}

		public void SetContentType(string contentType)
		{
			int num = contentType.IndexOf(";");
			if (num > 0)
			{
				this.ContentType = contentType.Substring(0, num);
				this.ParseContentTypeParameters(contentType.Substring(num + 1));
				return;
			}
			this.ContentType = contentType;
		}

		public string GetContentType()
		{
			return this.ContentType;
		}

		public string GetContentTypeParameters()
		{
			return this.FormatContentTypeParameters();
		}

		public void ParseContentTypeParameters(string parameters)
		{
			this.ContentTypeParameters = "";
			this.Charset = "";
			ElementList list = (ElementList)ParamEntry.ParseList(parameters);
			for (int i = 0; i < list.GetCount(); i++)
			{
				ParamEntry entry = (ParamEntry)list.GetAt(i);
				if (entry.MatchesName("name"))
				{
					this.Name2 = MessageParser2.NormalizeLines(entry.GetValue());
				}
				else if (entry.MatchesName("boundary"))
				{
					this.Boundary = entry.GetValue();
				}
				else
				{
					if (EncodeStream.GetStringLength<string>(this.ContentTypeParameters, 330, 381) > 0)
					{
						this.ContentTypeParameters = PathAndCryptoSupport.JoinPaths<string, string>(this.ContentTypeParameters, "; ", 173, 138);
					}
					this.ContentTypeParameters = PathAndCryptoSupport.JoinPaths<string, string>(this.ContentTypeParameters, EdiHelpers.FormatAsString<object>(entry, 'ß', 153), 810, 781);
					if (entry.MatchesName("charset"))
					{
						this.Charset = entry.GetValue();
					}
				}
			}
		}

		public void SetEncodingIndex(int encodingIndex)
		{
			this.EncodingIndex = encodingIndex;
			this.TransferEncoding = ((encodingIndex >= 0 && encodingIndex < MimeEntity.TransferEncodings.Length) ? MimeEntity.TransferEncodings[encodingIndex] : "");
		}

		public int GetOsMajorVersion()
		{
			return this.EncodingIndex;
		}

		public void SetTransferEncoding(string transferEncoding)
		{
			this.TransferEncoding = transferEncoding;
			this.EncodingIndex = -1;
			for (int i = 0; i < MimeEntity.TransferEncodings.Length; i++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(MimeEntity.TransferEncodings[i], transferEncoding))
				{
					this.EncodingIndex = i;
					break;
				}
			}
		}

		public string GetTransferEncoding()
		{
			return this.TransferEncoding;
		}

		public virtual void SetFileName(string fileName)
		{
			this.ApplyFileName(fileName);
		}

		private void ApplyFileName(string fileName)
		{
			this.FileName = fileName;
			int num = OpeningParenToken.FindLastIndex<string>(fileName, '.', 793, '͝');
			if (EncodeStream.GetStringLength<string>(this.ContentType, 78, 121) == 0 && num > -1)
			{
				try
				{
					object obj = TransferEventsBase.EncodeValue<string>(EncodingHelper.SubstringFrom(fileName, num + 1), 'ͣ', 888);
					string[] array = (string[])NetworkHelper.GetDictionaryValue(MimeEntity.MimeTypes, (obj as string));
					if (array != null)
					{
						this.SetContentType(array[0]);
						this.SetTransferEncoding(array[1]);
					}
					else
					{
						this.SetContentType("application/octet-stream");
					}
				}
				catch (Exception)
				{
				}
			}
			this.DispositionParameters = "";
		}

		public virtual string GetFileName()
		{
			return this.FileName;
		}

		public virtual void SetName(string name)
		{
			this.Name2 = name;
		}

		public string GetFrameworkLabel()
		{
			return this.Name2;
		}

		public void AddHeaders(ElementList headers)
		{
			this.AddHeadersChecked(headers, true);
		}

		public void AddHeadersChecked(ElementList headers, bool applyFields)
		{
			this.ParseHeaders(headers, applyFields, false);
		}

		public void ParseHeaders(ElementList headers, bool applyFields, bool keepMimeVersion)
		{
			ListClearer.ClearList<ArrayList>(this.ExtraHeaders, 'ǀ', 'Ɠ');
			ListClearer.ClearList<ArrayList>(this.Headers, '\n', 'Y');
			for (int i = 0; i < headers.GetCount(); i++)
			{
				TextAccumulator2 header = (TextAccumulator2)headers.GetAt(i);
				bool flag = false;
				if (header.Matches("Content-Type"))
				{
					if (applyFields)
					{
						this.SetContentType(header.GetBuffer());
					}
				}
				else if (header.Matches("Content-ID"))
				{
					if (applyFields)
					{
						this.SetContentId(header.GetBuffer());
					}
				}
				else if (header.Matches("Content-Disposition"))
				{
					if (applyFields)
					{
						this.SetContentDisposition(header.GetBuffer());
					}
				}
				else if (header.Matches("Content-Transfer-Encoding"))
				{
					if (applyFields)
					{
						this.SetTransferEncoding(header.GetBuffer());
					}
				}
				else if (!(header.Matches("MIME-Version") && !keepMimeVersion))
				{
					flag = true;
				}
				if (flag)
				{
					this.ExtraHeaders.AddItem(header);
				}
			}
		}

		public ElementList GetHeaders()
		{
			if (this.Headers.GetCount() == 0)
			{
				this.BuildHeaders();
			}
			return this.Headers;
		}

		public void SetHeadersFromText(string text)
		{
			ElementList headers = new ElementList();
			MessageParser2.ParseLines(headers, text);
			this.AddHeaders(headers);
		}

		public string GetHeadersText()
		{
			return (object)MessageParser2.JoinHeaders(this.GetHeaders()) as string;
		}

		public void SetSourcePath(string path)
		{
			this.LoadSource(path, false);
		}

		public void LoadSource(string path, bool forceDefaults)
		{
			if (path == null)
			{
				this.Source2 = "";
				return;
			}
			this.Source2 = path;
			if (this.Body.Length != 0)
			{
				this.Body = EdiConstants2.EmptyBytes;
				this.TransferEncoding = "";
				this.ContentType = "";
			}
			if (forceDefaults || (EncodeStream.GetStringLength<string>(this.TransferEncoding, 691, 644) == 0 && EncodeStream.GetStringLength<string>(this.ContentType, 107, 92) == 0))
			{
				string name = new FileWrapper(path).GetName();
				this.SetEncodingIndex(2);
				this.SetName(name);
				this.SetContentDisposition("attachment");
				this.ApplyFileName(name);
			}
		}

		public string GetSource()
		{
			this.EnsureBodyLoaded(true);
			return this.Source2;
		}

		public void SetBodyRange(byte[] buffer, int start, int length)
		{
			this.SetBody(EncodingHelper.SliceBytes(buffer, start, length));
		}

		public void SetBody(byte[] body)
		{
			this.Body = ((body != null) ? body : EdiConstants2.EmptyBytes);
			if (EncodeStream.GetStringLength<string>(this.Source2, 968, 1023) != 0)
			{
				this.SetName("");
				this.SetContentDisposition("");
				this.SetFileName("");
				this.Source2 = "";
				this.TransferEncoding = "";
				this.ContentType = "";
			}
			if (EncodeStream.GetStringLength<string>(this.TransferEncoding, 158, 169) == 0 && EncodeStream.GetStringLength<string>(this.ContentType, 942, 921) == 0)
			{
				bool flag = false;
				bool flag2 = false;
				for (int i = this.Body.Length - 1; i >= 0; i--)
				{
					char c = (char)this.Body[i];
					if (c < ' ' && c != '\r' && c != '\n' && c != '\t')
					{
						flag = false;
						flag2 = true;
						break;
					}
					if (c > '~')
					{
						flag = true;
					}
				}
				this.SetEncodingIndex(flag ? 1 : 2);
				this.ContentType = (flag2 ? "application/octet-stream" : "text/plain");
			}
			this.IsBodyLoaded = true;
		}

		public byte[] GetBody()
		{
			this.EnsureBodyLoaded(false);
			return this.Body;
		}

		private void EnsureBodyLoaded(bool saveToFile)
		{
			if (!this.IsBodyLoaded && this.owner.Value != null)
			{
				this.owner.Value.WritePart(this, saveToFile);
				this.IsBodyLoaded = true;
				if (EncodingHelper.IsNullOrEmpty(this.Charset))
				{
					this.Charset = this.owner.Value.q();
				}
				this.owner.Value = null;
				this.ReadPosition = 0L;
				this.BodyLength = (long)this.Body.Length;
			}
		}

		public int GetBodyLength()
		{
			if (!this.IsBodyLoaded)
			{
				return (int)this.BodyLength;
			}
			if (this.SourceStream != null)
			{
				try
				{
					return this.SourceStream.GetAvailable();
				}
				catch (Exception)
				{
					return 0;
				}
			}
			if (EncodeStream.GetStringLength<string>(this.Source2, 153, 174) > 0)
			{
				return (int)new FileWrapper(this.Source2).Length;
			}
			if (this.Body != null && this.Body.Length > 0)
			{
				return this.Body.Length;
			}
			if (this.BodyLength > 0L)
			{
				return (int)this.BodyLength;
			}
			return 0;
		}

		public void SetSourceStream(StreamWrapper stream)
		{
			this.SourceStream = stream;
			if (EncodeStream.GetStringLength<string>(this.TransferEncoding, 223, 232) == 0)
			{
				this.SetEncodingIndex(2);
			}
		}

		public void SaveTo(StreamWrapper stream)
		{
			this.SavedStream = stream;
			try
			{
				stream.Write(this.GetBody());
			}
			catch (IOException ex)
			{
				throw new ConnectionException(304, PathAndCryptoSupport.JoinPaths<string, string>("Cannot write to file: ", ConnectionException.GetExceptionText(ex), 161, 134));
			}
		}

		protected internal virtual string FormatContentTypeParameters()
		{
			TextBuffer3 buffer = new TextBuffer3();
			if (EncodeStream.GetStringLength<string>(this.Boundary, 379, 332) > 0)
			{
				if (this.owner.Value != null && this.owner.Value.GetDontQuoteBoundary())
				{
					buffer.AppendString(PathAndCryptoSupport.JoinPaths<string, string>("boundary=", this.Boundary, 272, 311));
				}
				else
				{
					buffer.AppendString(TransferPump.ReplaceText<string, string, string>("boundary=\"", this.Boundary, "\"", '\u0088', '\u0083'));
				}
			}
			if (EncodeStream.GetStringLength<string>(this.Name2, 959, 904) > 0)
			{
				if (buffer.Capacity > 0)
				{
					buffer.AppendString("; ");
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("name=\"", this.Name2, "\"", 'g', 'l'));
			}
			if (EncodeStream.GetStringLength<string>(this.ContentTypeParameters, 615, 592) > 0)
			{
				if (buffer.Capacity > 0)
				{
					buffer.AppendString("; ");
				}
				buffer.AppendString(this.ContentTypeParameters);
			}
			return buffer.ToText() as string;
		}

		protected internal virtual string FormatDispositionParameters()
		{
			string name = this.Name2;
			string fileName = this.FileName;
			TextBuffer3 buffer = new TextBuffer3();
			if (EncodeStream.GetStringLength<string>(name, 216, 239) > 0)
			{
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("name=\"", name, "\"", 'ƻ', 'ư'));
			}
			if (EncodeStream.GetStringLength<string>(fileName, 378, 333) > 0)
			{
				if (buffer.Capacity > 0)
				{
					buffer.AppendString("; ");
				}
				buffer.AppendString(TransferPump.ReplaceText<string, string, string>("filename=\"", fileName, "\"", '\u0382', 'Ή'));
			}
			if (EncodeStream.GetStringLength<string>(this.DispositionParameters, 24, 47) > 0)
			{
				if (buffer.Capacity > 0)
				{
					buffer.AppendString("; ");
				}
				buffer.AppendString(this.DispositionParameters);
			}
			return buffer.ToText() as string;
		}

		protected internal virtual void BuildHeaders()
		{
			ListClearer.ClearList<ArrayList>(this.Headers, 'Ì', '\u009F');
			string contentId = this.GetContentId();
			if (EncodeStream.GetStringLength<string>(contentId, 285, 298) > 0)
			{
				this.Headers.AddItem(new TextAccumulator2("Content-Id", contentId));
			}
			string disposition = this.GetDispositionType();
			if (EncodeStream.GetStringLength<string>(disposition, 8, 63) > 0)
			{
				string dispositionParameters = this.GetDispositionParameters();
				if (EncodeStream.GetStringLength<string>(dispositionParameters, 520, 575) > 0)
				{
					disposition = TransferPump.ReplaceText<string, string, string>(disposition, "; ", dispositionParameters, 'ķ', 'ļ');
				}
				this.Headers.AddItem(new TextAccumulator2("Content-Disposition", disposition));
			}
			string contentType = this.GetContentType();
			if (EncodeStream.GetStringLength<string>(contentType, 157, 170) > 0)
			{
				string contentTypeParameters = this.GetContentTypeParameters();
				if (EncodeStream.GetStringLength<string>(contentTypeParameters, 703, 648) > 0)
				{
					contentType = TransferPump.ReplaceText<string, string, string>(contentType, "; ", contentTypeParameters, 'ɯ', 'ɤ');
				}
				this.Headers.AddItem(new TextAccumulator2("Content-Type", contentType));
			}
			string transferEncoding = this.GetTransferEncoding();
			if (EncodeStream.GetStringLength<string>(transferEncoding, 792, 815) > 0)
			{
				this.Headers.AddItem(new TextAccumulator2("Content-Transfer-Encoding", transferEncoding));
			}
			for (int i = 0; i < this.ExtraHeaders.GetCount(); i++)
			{
				object header = this.ExtraHeaders.GetAt(i);
				this.Headers.AddItem((TextAccumulator2)header);
			}
		}

		public StreamWrapper GetSourceStream()
		{
			return this.SourceStream;
		}

		public StreamWrapper GetSavedStream()
		{
			return this.SavedStream;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		public override string GetCharSequence()
		{
			if (EncodingHelper.IsNullOrEmpty(this.Charset) && this.IsDirty2())
			{
				byte[] array = this.GetBody();
				if (array != null && array.Length > 0)
				{
					return EncodingHelper.DetectCharset(array);
				}
			}
			return this.Charset;
		}
	}
}
