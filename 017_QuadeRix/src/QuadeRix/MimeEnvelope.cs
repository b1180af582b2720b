/*
 * Carries one EDI payload and its MIME descriptors: the content as bytes, as text or as a stream,
 * plus a content type, a message name and a charset parameter. Every constructor first fills a
 * SignatureCodec.SignatureState record with defaults (type "application/edi-x12", name
 * "rfc1767.edi", empty bytes, empty description, no locator) and clears both stream fields, then
 * stores the given content and parses the given type. The three-argument constructors chain to the
 * two-argument ones and only then apply the message name, so it replaces the default name.
 */
namespace QuadeRix
{
  using MelmeTro;
  using System;
  using System.Web;
  using System.Net.Security;
  using System.Windows.Forms;
  using System.Security.Cryptography.X509Certificates;

  internal class MimeEnvelope : EdiNodeBase
  {
    #region Member Variables

    /// <summary>
    /// Text content kept by SetName and SetLabel and returned by GetDotNetLabelText; it is held
    /// apart from the byte data in theMessage.
    /// </summary>
    private string mContent;

    private StreamWrapper document;

    private StreamWrapper attachment;

    /// <summary>
    /// Record behind most accessors: Data holds the byte content, Name the full content type, Label
    /// the message name, Description the value GetCharset returns and Locator the charset parameter
    /// GetCharSequence returns.
    /// </summary>
    private SignatureCodec.SignatureState theMessage;
    #endregion

    #region Constructors

    public MimeEnvelope()
    {
      theMessage = new SignatureCodec.SignatureState();

      theMessage.Data = EdiConstants2.EmptyBytes;

      theMessage.Name = "application/edi-x12";

      mContent = "";

      theMessage.Label = "rfc1767.edi";

      theMessage.Description = "";

      theMessage.Locator = null;

      this.document = null;
      this.attachment = null;
    }

    /// <summary>
    /// The bytes are stored before the type is parsed; ParseMimeType then replaces the default type
    /// and may set the locator.
    /// </summary>
    public MimeEnvelope(byte[] content, string mimeType)
    {
      theMessage = new SignatureCodec.SignatureState();

      theMessage.Data = EdiConstants2.EmptyBytes;

      theMessage.Name = "application/edi-x12";

      mContent = "";

      theMessage.Label = "rfc1767.edi";

      theMessage.Description = "";

      theMessage.Locator = null;

      this.document = null;
      this.attachment = null;

      SetData(content);
      ParseMimeType(mimeType);
    }

    /// <summary>
    /// The stream is kept only in document, so theMessage.Data stays the empty default.
    /// </summary>
    public MimeEnvelope(StreamWrapper content, string mimeType)
    {
      theMessage = new SignatureCodec.SignatureState();

      theMessage.Data = EdiConstants2.EmptyBytes;

      theMessage.Name = "application/edi-x12";

      mContent = "";

      theMessage.Label = "rfc1767.edi";

      theMessage.Description = "";

      theMessage.Locator = null;

      this.document = null;
      this.attachment = null;

      SetDocument(content);
      ParseMimeType(mimeType);
    }

    public MimeEnvelope(byte[] content, string mimeType, string messageName)
      : this(content, mimeType)
    {
      SetFileName(messageName);
    }

    public MimeEnvelope(StreamWrapper content, string mimeType, string messageName)
      : this(content, mimeType)
    {
      SetFileName(messageName);
    }

    /// <summary>
    /// SetName keeps the text and also derives a message name from it, which the chained
    /// three-argument constructor then replaces through SetFileName.
    /// </summary>
    public MimeEnvelope(string content, string mimeType)
    {
      theMessage = new SignatureCodec.SignatureState();

      theMessage.Data = EdiConstants2.EmptyBytes;

      theMessage.Name = "application/edi-x12";

      mContent = "";

      theMessage.Label = "rfc1767.edi";

      theMessage.Description = "";

      theMessage.Locator = null;

      this.document = null;
      this.attachment = null;

      SetName(content);
      ParseMimeType(mimeType);
    }

    public MimeEnvelope(string content, string mimeType, string messageName)
      : this(content, mimeType)
    {
      SetFileName(messageName);
    }
    #endregion // Constructors

    #region Public member functions

    /// <summary>
    /// ContentBin (byte[]) property is content as byte array
    /// </summary>
    public byte[] GetData()
    {
      // The as cast yields null when Data holds null or anything other than a byte array.
      object x = theMessage.Data;
      return x as byte[];
    }

    /// <summary>
    /// ContentBin (byte[]) property is content as byte array
    /// </summary>
    public void SetData(byte[] value)
    {
      theMessage.Data = value;
    }

    public void SetDataRange(byte[] value, int offset, int size)
    {
      theMessage.Data = EncodingHelper.SliceBytes(value, offset, size);
    }

    /// <summary>
    /// ContentType (string) property is the MIME type of the content
    /// </summary>
    public string GetFrameworkLabel()
    {
      object x = theMessage.Name;
      return (string)x;
    }

    /// <summary>
    /// ContentType (string) property is the MIME type of the content
    /// </summary>
    public void ParseMimeType(string value)
    {
      // The whole string, parameters included, becomes the content type before the parameters are
      // scanned.
      theMessage.Name = value;

      ElementList vList = ParamEntry.ParseList(value);

      // Every charset entry overwrites Locator, so with several the last one wins; with none,
      // Locator keeps its earlier value, which is null right after construction.
      for (int i = 0; i < vList.GetCount(); i++)
      {
        ParamEntry x = (ParamEntry)vList.GetAt(i);
        if (x.MatchesName("charset"))
        {
          theMessage.Locator = x.GetValue();
        }
      }
    }

    /// <summary>
    /// Content (String) property is the string data.
    /// </summary>
    public string GetDotNetLabelText()
    {
      return (mContent);
    }

    /// <summary>
    /// Content (String) property is the string data.
    /// </summary>
    public void SetName(string value)
    {
      this.mContent = value;

      // The message name is the name FileWrapper reports for the text; SetFileName ignores it when
      // that name is null or empty.
      this.SetFileName(new FileWrapper(value).GetName());
    }

    /// <summary>
    /// Unlike SetName, this leaves the message name unchanged.
    /// </summary>
    public void SetLabel(string value)
    {
      this.mContent = value;
    }

    public string GetCharset()
    {
      object x = theMessage.Description;
      return (string)x;
    }

    public void SetCharset(string value)
    {
      theMessage.Description = value;
    }

    public StreamWrapper GetDocument()
    {
      object x = document;
      return (StreamWrapper)x;
    }

    public void SetDocument(StreamWrapper value)
    {
      document = value;
    }

    /// <summary>
    /// Returns the stream stored by SetAttachment, or null when none was set.
    /// </summary>
    public StreamWrapper GetOsMajorVersion()
    {
      object x = attachment;
      return x as StreamWrapper;
    }

    public void SetAttachment(StreamWrapper value)
    {
      attachment = value;
    }

    /// <summary>
    ///  MessageID (String) property is the name of the message.
    /// </summary>
    public string GetLookupText()
    {
      object x = theMessage.Label;
      return (object)x as string;
    }

    /// <summary>
    ///  MessageID (String) property is the name of the message.
    ///  Surrounding double quotes are removed.
    /// </summary>
    public void SetFileName(string value)
    {
      // Null or empty input leaves the current name, "rfc1767.edi" by default, in place.
      if (value != null && value.Length > 0)
      {
        int start = 0, end = value.Length;

        // For the five-character input "abc" with a quote at each end, start becomes 1 and the
        // next loop brings end to 4.
        while (start < value.Length && value[start] == '"')
        {
          start++;
        }

        // The loop stops at start, so an input made only of quotes ends with start equal to end,
        // an empty range rather than a negative one.
        while (end > start && value[end - 1] == '"')
        {
          end--;
        }

        theMessage.Label = EncodingHelper.Substring(value, start, end);
      }
    }

    public void SetLanguage(string value)
    {
      theMessage.Locator = value;
    }

    public override string GetCharSequence()
    {
      object x = theMessage.Locator;
      return (x as string);
    }
    #endregion

    internal static long GetTicks(ref DateTime value, int key1, int key2)
    {
      return (value.Ticks);
    }
  }
}
