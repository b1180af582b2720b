/*
 * Holds one MIME part: its content type, disposition, transfer encoding, name, content ID and
 * charset. Its content is a byte array, a file path set as the body, or a stream pipe. The setters
 * parse header values into fields, splitting off parameters at the first semicolon. When the
 * cached header list is empty, GetHeaders rebuilds it from those fields. A static table maps file
 * extensions to a content type and encoding, used when a file name arrives and no type exists. A
 * part created unloaded with a message defers reading its content until GetBody or GetBytes asks
 * the message to write it in, which happens once.
 */
using System;
using System.Collections;
using System.Text;


namespace SmtpOpsu
{
	/// <summary>
	/// Represents a part of a MIME message.
	/// </summary>
	internal class MimePart : ProtocolMessage
	{

    /// <summary>
    /// The array index is the encoding type number: 0 7bit, 1 quoted-printable, 2 base64, 3 8bit, 4
    /// binary, 5 uuencode. SetEncodingType and SetEncoding translate between the number and the
    /// name, and this class also uses 1 and 2 directly.
    /// </summary>
    private static string[] EncodingTypes = {"7bit",
                                                 "quoted-printable",
                                                 "base64",
                                                 "8bit",
                                                 "binary",
                                                 "uuencode"};

    /// <summary>
    /// SanitizeFileName replaces these characters with '_', together with every character whose
    /// code is 31 or lower.
    /// </summary>
    private static char[] m_InvalidFilenameChars = {'\\', '/', '"', ':', '?', '*', '<', '>', '|'};

		/// <summary>
		/// Maps a lowercase extension without its dot to a two-element array of content type and
		/// encoding name. It is filled once by the static constructor and read by
		/// SetContentSubType.
		/// </summary>
		private static Hashtable mht_MimeTypes		 = new Hashtable();

		/// <summary>
		/// Extra header entries that LoadDefaultHeaders appends after the generated ones.
		/// SetHeaders clears this list.
		/// </summary>
		protected internal ExtendedArrayList m_lstParameters         = new ExtendedArrayList();
		/// <summary>
		/// Cached header list. When it is empty, GetHeaders regenerates it from the fields below.
		/// </summary>
		protected internal ExtendedArrayList m_lstHeaders            = new ExtendedArrayList();

		protected internal string m_ContentType			 = String.Empty;
		/// <summary>
		/// Content-Type parameters other than name and boundary, joined with "; " by SetParameters.
		/// </summary>
		protected internal string m_Parameters			 = String.Empty;
		protected internal string mstrContentID          = String.Empty;
		protected internal string mstrContentDisposition = String.Empty;
		/// <summary>
		/// Content-Disposition parameters other than filename and name, joined with "; ".
		/// SetContentSubType clears it.
		/// </summary>
		protected internal string m_Headers              = String.Empty;
		protected internal string m_encoding             = String.Empty;
		protected internal string m_DispositionFileName  = String.Empty;
		protected internal string mstrName               = String.Empty;
		/// <summary>
		/// File path set through SetBody. When it is non-empty, GetLength reports the length of
		/// that file.
		/// </summary>
		protected internal string mstrContentLocation    = String.Empty;
		protected internal string m_strBoundary          = String.Empty;
		protected internal string mstrCharset            = String.Empty;

		/// <summary>
		/// A stream that is attached to the MIMEPart.
		/// Used to pipe/drain data from a source. 
		/// </summary>
		protected internal StreamWrapper2 streamPipe = null;
		protected internal StreamWrapper2 streamSink = null;

		/// <summary>
		/// Byte content. SetBytes turns null into the shared empty array, so the Length checks
		/// elsewhere can read it.
		/// </summary>
		public byte[] m_saContent			 = MailConstants.EmptyBytes;
		/// <summary>
		/// -1 means the encoding string matches none of EncodingTypes.
		/// </summary>
		public int m_nEncodingType           = -1;

		/// <summary>
		/// False only for a part built with fLoaded false whose content has not yet been pulled
		/// from its message. LoadStreamInData and SetBytes set it to true.
		/// </summary>
		protected internal bool m_HasChanged = true;

		/// <summary>
		/// StartOffset and RawDataLength stay at -1 until LoadStreamInData sets them to 0 and to
		/// the loaded byte count. While the part is still unloaded, GetLength returns
		/// RawDataLength.
		/// </summary>
		public long StartOffset = -1;
		public long RawDataLength = -1;
		private ContentTypeEncoder.FlagHolder m_MIMEValid = new ContentTypeEncoder.FlagHolder();

    /// <summary>
    /// Text types (css, htm, html, sgm, sgml, txt, xml) are paired with quoted-printable, index 1.
    /// Every other type is paired with base64, index 2.
    /// </summary>
    static MimePart()
    {
      NetHelper.SetItem(mht_MimeTypes, "avi", new string[] { "video/avi", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "bmp", new string[] { "image/bmp", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "com", new string[] { "application/octet-stream", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "css", new string[] { "text/css", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "doc", new string[] { "application/msword", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "exe", new string[] { "application/octet-stream", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "gif", new string[] { "image/gif", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "htm", new string[] { "text/html", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "html", new string[] { "text/html", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "jpg", new string[] { "image/jpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "jpeg", new string[] { "image/jpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mid", new string[] { "audio/midi", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "midi", new string[] { "audio/midi", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mjpg", new string[] { "video/x-motion-jpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mov", new string[] { "video/quicktime", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mp2", new string[] { "audio/mpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mp3", new string[] { "audio/mpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mpeg", new string[] { "video/mpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "mpg", new string[] { "video/mpeg", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "pdf", new string[] { "application/pdf", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "png", new string[] { "image/png", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "ppt", new string[] { "application/mspowerpoint", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "sgm", new string[] { "text/sgml", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "sgml", new string[] { "text/sgml", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "swf", new string[] { "application/x-shockwave-flash", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "tar", new string[] { "application/x-tar", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "tif", new string[] { "image/tiff", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "tiff", new string[] { "image/tiff", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "txt", new string[] { "text/plain", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "wav", new string[] { "audio/wav", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "wma", new string[] { "audio/x-ms-wma", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "wmv", new string[] { "video/x-ms-wmv", EncodingTypes[2] });
      NetHelper.SetItem(mht_MimeTypes, "xml", new string[] { "text/xml", EncodingTypes[1] });
      NetHelper.SetItem(mht_MimeTypes, "zip", new string[] { "application/x-compressed", EncodingTypes[2] });
    }

    public void MarkMIMEValid(bool value)
    {
      m_MIMEValid.IsSet = value;
    }

    public bool IsMIMEValid()
    {
      return m_MIMEValid.IsSet;
    }

		/// <summary>
		/// constructor
		/// </summary>
		public MimePart() : this(true, null)
		{

		}
		/// <summary>
		/// With fLoaded false and a message, content loading waits for LoadStreamInData. The
		/// message also supplies the MIME-valid flag and the default charset.
		/// </summary>
		public MimePart(bool fLoaded, MimeMessage message)
		{
			m_MIMEValid.IsSet = false;
            m_HasChanged = fLoaded;
            Encoder = message;
            if (message != null)
            {
                MarkMIMEValid(message.GetAutoJapaneseCharset());
                // by default, use the source charset for MIME parts
                mstrCharset = message.GetStringValue();
            }
        }

        /// <summary>
		///  MIME Boundary
		/// </summary>
		/// <returns></returns>
		public string GetBoundary()
		{
			return m_strBoundary;
		}
		public void SetBoundary(string strBoundary)
		{
			// Null is stored as empty so that the Length checks in BuildContentTypeParameters
			// work.
			m_strBoundary = strBoundary == null ? String.Empty : strBoundary;
		}

		/// <summary>
		/// This is serialized into the muliti-part headers for the part.
		///   eg. Content-Disposition: inline;
		/// </summary>
		/// <returns></returns>
		public string GetContentDisposition()
		{
      return mstrContentDisposition;
		}
		public void SetContentDisposition(string strContentDisposition)
		{
			// split off the parameters
			// e.g. strContentDisposition = "attachment; filename=report.pdf;"
			int nSemicolonPos = strContentDisposition.IndexOf(";");
			// A semicolon at position 0 does not split the value, so it is stored whole. Example:
			// "attachment; filename=report.pdf" stores "attachment" and passes "
			// filename=report.pdf" to SetDispositionParameters. An empty string, as SetBytes
			// passes, clears the disposition.
			if (nSemicolonPos > 0)
			{
				mstrContentDisposition = CertificateCodec.SubstringRange(strContentDisposition, 0, nSemicolonPos); 
				SetDispositionParameters(CertificateCodec.SubstringFrom(strContentDisposition, nSemicolonPos + 1));
			}
			else
			{
				mstrContentDisposition = strContentDisposition;
			}
		}

		public void SetDispositionParameters(string strParameters)
		{
			// Only the leftover parameters are rebuilt from scratch. filename and name are
			// overwritten only when present, so earlier values survive a string that lacks them.
			m_Headers = String.Empty;

			ExtendedArrayList list = (ExtendedArrayList)ParameterItem.ParseParameters(strParameters);
			for (int i = 0; i < list.GetSize(); i ++) 
			{
				ParameterItem p = (ParameterItem)list.GetAt(i);
				if (p.NameMatches("filename"))
				{
          m_DispositionFileName = MailHeaders.UnfoldHeader(p.GetValue());
          // The unfolded file name is sanitized only when the message reports the Mono runtime.
          m_DispositionFileName = trimStringValue(m_DispositionFileName);
				}
				else if (p.NameMatches("name"))
				{
          mstrName = MailHeaders.UnfoldHeader(p.GetValue());
				}
				else
				{
					// The "; " separator goes only between entries, never before the first one.
					if (m_Headers.Length > 0) m_Headers += "; ";
					m_Headers += p.ToString();
				}
			}
		}

		private string trimStringValue(string s)
		{
			// With no message, or when IsMonoRuntime is false, the value passes through unchanged.
			if (Encoder == null || !Encoder.IsMonoRuntime())
			{
				return s;
			}
			return SanitizeFileName(s);
		}

		public static string SanitizeFileName(string s)
		{
			// Control characters and characters that are not allowed
			// in file names are replaced by '_'.
			StringBuilder sb = new StringBuilder(s);

			for (int i = 0; i < sb.Length; i++)
			{
				char c = sb[i];
        bool found = false;
        // Example: "a:b" followed by a tab and ".txt" becomes "a_b_.txt". The colon is in the
        // invalid list, and the tab is control character 9.
        if (c <= 31) found = true;

        if (!found)
        {
          for (int j = 0; j < m_InvalidFilenameChars.Length; j++)
          {
            if (m_InvalidFilenameChars[j] == c)
            {
              found = true;
              break;
            }
          }
        }

        if (found)
        {
          sb[i] = '_';
        }
			}
			return sb.ToString();
		}

		public string GetDispositionParameters()
		{
			return BuildDispositionParameters();
		}

		/// <summary>
		/// The ContentId is a virtual property used to link parts together 
		/// (specifically by html bodyies that link to images).  It is serialized 
		/// into the multi-part headers.
		/// </summary>
		/// <returns></returns>
		public void SetContentId(string strContentId)
		{
			mstrContentID = strContentId;
		}
		public string GetContentId()
		{
            return mstrContentID;
		}

		public virtual void SetContentType(string strContentType)
		{
			// this needs to operate with or without
			// parameters, so first check for a semi-colon to
			// indicate that there are parameters.
			int nSemicolonPos = strContentType.IndexOf(";");
			// Example: "text/plain; charset=utf-8" stores "text/plain" and hands " charset=utf-8"
			// to SetParameters. A value with no semicolon keeps the current parameters and
			// charset.
			if (nSemicolonPos > 0)
			{
				m_ContentType = CertificateCodec.SubstringRange(strContentType, 0, nSemicolonPos);
				SetParameters(CertificateCodec.SubstringFrom(strContentType, nSemicolonPos + 1));
			}
			else
			{
				m_ContentType = strContentType;
			}
		}

		public string GetContentType()
		{
			return m_ContentType;
		}

		public string GetContentTypeParameters()
		{
			return BuildContentTypeParameters();
		}

		public void SetParameters(string strParameters)
		{
			// Both fields are reset here. A charset from an earlier call, or the message default,
			// is lost if the new parameters carry none.
			m_Parameters = String.Empty;
			mstrCharset = String.Empty;

			ExtendedArrayList list = (ExtendedArrayList)ParameterItem.ParseParameters(strParameters);
			for (int i = 0; i < list.GetSize(); i ++) 
			{
				ParameterItem p = (ParameterItem)list.GetAt(i);
				// name and boundary are kept out of m_Parameters because
				// BuildContentTypeParameters writes them itself. The boundary is stored as given,
				// without unfolding.
				if (p.NameMatches("name"))
				{
          mstrName = MailHeaders.UnfoldHeader(p.GetValue());
				}
				else if (p.NameMatches("boundary"))
				{
          m_strBoundary = p.GetValue();
				}
				else
				{
					if (m_Parameters.Length > 0) m_Parameters += "; ";
					m_Parameters += p.ToString();
					// charset stays in m_Parameters for output and is also copied to mstrCharset,
					// which GetName returns.
					if (p.NameMatches("charset"))
					{
						mstrCharset = p.GetValue();
					}
				}
			}
		}

		public void SetEncodingType(int nEncodingType)
		{
			m_nEncodingType = nEncodingType;
			// Any number outside 0 to 5, including -1, gives an empty encoding string. In that
			// case LoadDefaultHeaders emits no Content-Transfer-Encoding header.
			m_encoding = (nEncodingType >= 0 && nEncodingType < EncodingTypes.Length) ? EncodingTypes[nEncodingType] : String.Empty;
		}
		public int GetEncodingType()
		{
			return m_nEncodingType;
		}

		public void SetEncoding(string strEncoding)
		{
			m_encoding = strEncoding;
      // The name matches case-insensitively but is stored as given. An unknown name keeps its
      // string and leaves the type number at -1.
      m_nEncodingType = -1;

			int i = 0;
			for (i = 0; i < MimePart.EncodingTypes.Length; i ++)
			{
				if (CertificateCodec.EqualsIgnoreCase(EncodingTypes[i], strEncoding))
				{
					m_nEncodingType = i;
					break;
				}
			}
		}
		public string GetEncoding()
		{
			return m_encoding;
		}

    /// <summary>
    /// set the disposition filename
    /// </summary>
    /// <param name="s"></param>
    public virtual void SetFileName(string s)
    {
      // Virtual, so subclasses can intercept file-name changes. The base version also runs the
      // extension lookup.
      SetContentSubType(s);
    }

		/// <summary>
		/// Stores the file name and, if no content type is set yet, sets
		/// the content type and encoding based on the extension.
		/// eg: foo.gif -> image/gif
		/// </summary>
		/// <param name="strFileName"></param>
		private void SetContentSubType(string strFileName)
		{
			m_DispositionFileName = strFileName;
			int nPeriodPos = strFileName.LastIndexOf('.');
			// Only an empty content type is filled in. Example: "photo.JPG" looks up "jpg" and
			// sets image/jpeg with base64. "notes.xyz" gets application/octet-stream and keeps its
			// encoding. A name without a period changes only the file name. Exceptions from the
			// lookup are swallowed.
			if (m_ContentType.Length == 0 && nPeriodPos > -1)
			{
                  try
                  {
                      string strExtension = CertificateCodec.SubstringFrom(strFileName, nPeriodPos + 1).ToLower();
                      string[] strTypes = (string[])NetHelper.GetItem(mht_MimeTypes, strExtension);
                      if (strTypes != null)
                      {
                          SetContentType(strTypes[0]);
                          SetEncoding(strTypes[1]);
                      }
                      else
                      {
                          SetContentType("application/octet-stream");

                      }
                  }
                  catch (Exception) {}
			}
			// Leftover disposition parameters are dropped on every call, whether or not the type
			// changed.
			m_Headers = String.Empty;
		}

    public virtual string GetDispositionFileName()
    {
      return this.m_DispositionFileName;
    }

		public virtual void SetContentName(string strName)
		{
			mstrName = strName;
		}

		public string GetContentName()
		{
      return mstrName;
		}

		public void SetHeaders(ExtendedArrayList hs)
		{
			SetHeaders(hs, true);
		}
		public void SetHeaders(ExtendedArrayList hs, bool updateAttributes)
		{
			SetHeaders(hs, updateAttributes, false);
		}
		public void SetHeaders(ExtendedArrayList hs, bool updateAttributes, bool retainMime)
		{
			// Both lists are cleared first. With updateAttributes, the four content headers also
			// update the fields through the same setters used elsewhere.
			m_lstParameters.Clear();
			m_lstHeaders.Clear();
			for (int i = 0; i < hs.GetSize(); i ++)
			{
				HostEndpoint h = (HostEndpoint)hs.GetAt(i);
				if (h.MatchesName("Content-Type"))
				{
					if (updateAttributes) SetContentType(h.GetValue());
				}
				else if (h.MatchesName("Content-ID"))
				{
					if (updateAttributes) SetContentId(h.GetValue());
				}
				else if (h.MatchesName("Content-Disposition"))
				{
					if (updateAttributes) SetContentDisposition(h.GetValue());
				}
				else if (h.MatchesName("Content-Transfer-Encoding"))
				{
          if (updateAttributes) SetEncoding(h.GetValue());
				}

				// Every header, recognized or not, is kept in order. GetHeaders then returns this
				// list instead of generating one.
				m_lstHeaders.Add(h);
			}
		}

		public ExtendedArrayList GetHeaders()
		{
			// The list is rebuilt only when empty. Setters called after headers were stored or
			// generated do not change what this returns.
			if (m_lstHeaders.GetSize() == 0) LoadDefaultHeaders();

			return m_lstHeaders;
		}

		/// <summary>
		/// Fill in the helper object with the string representation of the headers,
		/// concat with "\r\n"
		/// </summary>
		/// <param name="s"></param>
		public void SetHeadersString(string s)
		{
			ExtendedArrayList tmp = new ExtendedArrayList();
			// The text is parsed into a fresh list, and SetHeaders then applies it with
			// updateAttributes true.
			MailHeaders.ParseHeaders(tmp, s);

			SetHeaders(tmp);
		}

		public string LoadToken()
		{
			// Goes through GetHeaders, so formatting may first generate the default headers.
			return MailHeaders.FormatHeaders(GetHeaders());
		}

		public void SetBody(string strBody)
		{
			SetBody(strBody, false);
		}

		public void SetBody(string strBody, bool fForce)
		{
      if (strBody == null)
      {
        mstrContentLocation = String.Empty;
      }
      else
      {
        mstrContentLocation = strBody;
        // drop any byte content in favor of the file
        if (m_saContent.Length != 0)
        {
          m_saContent = MailConstants.EmptyBytes;
          m_encoding = String.Empty;
          m_ContentType = String.Empty;
        }

        // fForce re-derives the attributes even when an encoding or type is already set. The
        // encoding starts as base64 (2). SetContentSubType then replaces the type, and the
        // encoding too for extensions in the table, when the type is still empty; .txt, for
        // example, switches to quoted-printable.
        if (fForce
              || (m_encoding.Length == 0
              && m_ContentType.Length == 0))
        {
          string strFileName = new FileEntry(strBody).GetPath();
          SetEncodingType(2);
          SetContentName(strFileName);
          SetContentDisposition("attachment");
          SetContentSubType(strFileName);
        }
      }
		}

		public string GetBody()
		{
			// Pulls in pending content from the message first. true asks the message for the body
			// form.
			LoadStreamInData(true);

			return mstrContentLocation;
		}

    /// <summary>
    /// Set this part's contents to the given byte array.
    /// Null content is converted to an empty byte array.
    /// </summary>
    /// <param name="content"></param>
    public void SetBytes(byte[] content)
    {
      m_saContent = content != null ? content : MailConstants.EmptyBytes;

      // If a file was set as the body, forget about it and its attributes
      if (mstrContentLocation.Length != 0)
      {
        SetContentName(String.Empty);
        SetContentDisposition(String.Empty);
        SetFileName(String.Empty);
        mstrContentLocation = String.Empty;
        m_encoding = String.Empty;
        m_ContentType = String.Empty;
      }

      if (m_encoding.Length == 0
          && m_ContentType.Length == 0)
      {
        // Need a heuristic to guess the encoding type
        bool fHighBytes = false;
        bool fBinary = false;
        // Scans from the last byte. The first control byte other than CR, LF or tab marks the
        // content as binary and stops the scan, which forces base64 and application/octet-stream.
        // Otherwise any byte above '~' selects quoted-printable. Plain ASCII gets base64 and
        // text/plain, and so does an empty array.
        for (int i = m_saContent.Length - 1; i >= 0; i--)
        {
          char c = (char)m_saContent[i];
          if (c < ' ' && c != '\r' && c != '\n' && c != '\t')
          {
            fHighBytes = false;
            fBinary = true;
            break;
          }

          if (c > '~')
          {
            fHighBytes = true;
          }
        }

        SetEncodingType(fHighBytes ? 1 : 2);
        m_ContentType = fBinary ? "application/octet-stream" : "text/plain";
      }

      // Marks the part as loaded so LoadStreamInData will not overwrite these bytes from the
      // message.
      m_HasChanged = true;
    }

		public byte[] GetBytes()
		{
			LoadStreamInData(false);

			return m_saContent;
		}

		private void LoadStreamInData(bool fBody)
		{
			// Runs at most once. After WritePart fills the content, the message is detached and
			// the flag is set, so later calls return at once.
			if (m_HasChanged || Encoder == null)
			{
				return;
			}

			Encoder.WritePart(this, fBody);
			m_HasChanged = true;
			if (CertificateCodec.IsEmptyText(mstrCharset))
			{
				// The message charset is used only when the part has none of its own.
				mstrCharset = Encoder.GetStringValue();
			}
			Encoder = null;
			StartOffset = 0;
			RawDataLength = m_saContent.Length;
		}

		public int GetLength()
		{
			// Source order: the raw length while unloaded, then the stream's remaining length (0
			// if that throws), then the file length, then the byte count, then a positive
			// RawDataLength, and finally 0. File and raw lengths are cast to int.
			if (!m_HasChanged)
			{
				return (int)RawDataLength;
			}

			if (streamPipe != null)
			{
				try
				{
					return streamPipe.GetRemainingLength();
				}
				catch (Exception)
				{
					return 0;
				}
			}

			if (mstrContentLocation.Length > 0)
			{
				return (int)new FileEntry(mstrContentLocation).Length();
			}

			if (m_saContent != null && m_saContent.Length > 0)
			{
				return m_saContent.Length;
			}

			if (RawDataLength > 0)
			{
				return (int)RawDataLength;
			}

			return 0;
		}

		public void SetStreamPipe(StreamWrapper2 sp)
		{
			streamPipe = sp;
			// Stream content defaults to base64 unless an encoding is already set.
			if (m_encoding.Length == 0)
			{
				SetEncodingType(2);
			}
    }

		protected internal virtual string BuildContentTypeParameters()
		{
			StringBuilder sb = new StringBuilder();
			if (m_strBoundary.Length > 0)
			{
				// The boundary is quoted unless the message's UpdateStartTicks returns true.
				// Example: boundary b1, name a.pdf and charset=utf-8 give boundary="b1";
				// name="a.pdf"; charset=utf-8.
				if (Encoder != null && Encoder.UpdateStartTicks())
				{
					sb.Append("boundary=" + m_strBoundary);
				}
				else
				{
					sb.Append("boundary=\"" + m_strBoundary + "\"");
				}
			}

			if (mstrName.Length > 0)
			{
				if (sb.Length > 0) sb.Append("; ");
				sb.Append("name=\"" + mstrName + "\"");
			}

			if (m_Parameters.Length > 0)
			{
				if (sb.Length > 0) sb.Append("; ");
				sb.Append(m_Parameters);
			}
			return sb.ToString();
		}

		protected internal virtual string BuildDispositionParameters()
		{
			string strName = mstrName;
			string strFileName = m_DispositionFileName;
			StringBuilder sb = new StringBuilder();
			// Example: name a.pdf with file name a.pdf and no other parameters gives name="a.pdf";
			// filename="a.pdf". Each part is skipped when empty.
			if (strName.Length > 0)
			{
				sb.Append("name=\"" + strName + "\"");
			}

			if (strFileName.Length > 0)
			{
				if (sb.Length > 0) sb.Append("; ");
				sb.Append("filename=\"" + strFileName + "\"");
			}

			if (m_Headers.Length > 0)
			{
				if (sb.Length > 0) sb.Append("; ");
				sb.Append(m_Headers);
			}
			return sb.ToString();
		}

		protected internal virtual void LoadDefaultHeaders()
		{
			// The headers are generated in this order: Content-Id, Content-Disposition,
			// Content-Type, Content-Transfer-Encoding, then the entries of m_lstParameters. Each
			// one is skipped when its field is empty.
			m_lstHeaders.Clear();

			string strContentId = GetContentId();
			if (strContentId.Length > 0)
			{
				m_lstHeaders.AddItem(new HostEndpoint("Content-Id", strContentId));
			}

			string strDisposition = GetContentDisposition();
			if (strDisposition.Length > 0)
			{
				string strParameters = GetDispositionParameters();
				if (strParameters.Length > 0)
				{
					strDisposition = strDisposition + "; " + strParameters;
				}
				m_lstHeaders.AddItem(new HostEndpoint("Content-Disposition", strDisposition));
			}

			string strContentType = GetContentType();
			if (strContentType.Length > 0)
			{
				string strParameters = GetContentTypeParameters();
				if (strParameters.Length > 0)
				{
					strContentType = strContentType + "; " + strParameters;
				}
				m_lstHeaders.AddItem(new HostEndpoint("Content-Type", strContentType));
			}

			string strEncoding = GetEncoding();
			if (strEncoding.Length > 0)
			{
				m_lstHeaders.AddItem(new HostEndpoint("Content-Transfer-Encoding", strEncoding));
			}

			for (int i = 0; i < m_lstParameters.GetSize(); i++)
			{
				m_lstHeaders.AddItem((HostEndpoint)m_lstParameters.GetAt(i));
			}
		}

		public StreamWrapper2 GetStreamPipe()
		{
			return streamPipe;
		}

		public override object Clone()
		{
			// MemberwiseClone is shallow, so the copy shares the header lists, the byte array and
			// the stream with the original.
			return this.MemberwiseClone();
		}

		public override string GetName()
		{
			// The test happens before GetBytes. Loading may fill in the charset from the message,
			// but non-empty bytes are still decoded by DecodeFirstCharset. With empty bytes,
			// whatever charset loading left is returned.
			if (CertificateCodec.IsEmptyText(mstrCharset) && IsMIMEValid())
			{
				object o = GetBytes();
				if (o is byte[] && ((byte[])o).Length > 0)
				{
					return CertificateCodec.DecodeFirstCharset((byte[])o);
				}
			}
			return mstrCharset;
		}
	}
}
