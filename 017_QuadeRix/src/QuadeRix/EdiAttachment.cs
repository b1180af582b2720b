/*
 * Holds mutable data objects for message parts: EdiAttachment for a payload with its headers and
 * property list, ErrorDetail for an error entry, PartyInfo for a party with role and type,
 * MessageProperty for a name, value and namespace triple, and ServiceAction for a service and
 * action pair. EdiAttachment splits its state across its own fields, inherited fields such as
 * Kind, Code and Title, and a FeedEntry record. Most of its setters raise a modified flag kept in
 * that record. Its MessageProperty list is read and written through a cursor index, which must be
 * set before the per-property accessors are used. The other types keep each value exactly as
 * given, with no checks between fields.
 */
namespace QuadeRix
{
  /// <summary>
  /// Payload part whose content can be a byte array or a stream, with content type, charset,
  /// encoding, file name and a list of MessageProperty entries; every constructor leaves IsModified
  /// true, and the flag stays true until SetModified(false) is called.
  /// </summary>
  internal sealed class EdiAttachment : EdiNodeBase
  {
    /// <summary>
    /// Starts as EmptyBytes rather than null, so GetContent on a new object returns that shared
    /// array.
    /// </summary>
    private byte[] content;
    /// <summary>
    /// Stream content set by SetHeader; byte content and stream content can both be present,
    /// because neither setter clears the other.
    /// </summary>
    private StreamWrapper header;
    /// <summary>
    /// Independent of the modified flag; only SetStored changes it.
    /// </summary>
    private bool stored;
    protected internal ElementList Properties;
    /// <summary>
    /// Holds several attachment values in one record: Name is the raw value, Label the file name,
    /// Detail the charset, Source the encoding, Handler the security stream, Enabled the modified
    /// flag, Index the property cursor and Tag the content location.
    /// </summary>
    private RssFeedWriter.FeedEntry entry;

    /// <summary>
    /// Sets the defaults: content type application/edi-x12, file name rfc1767.edi, null charset and
    /// encoding, and the modified flag raised; the three other non-chaining constructors repeat
    /// this block, so a changed default must be changed in each of them.
    /// </summary>
    public EdiAttachment()
    {
      entry = new RssFeedWriter.FeedEntry();
      content = EdiConstants2.EmptyBytes;
      this.Kind = "application/edi-x12";
      entry.Name = "";
      entry.Label = "rfc1767.edi";
      this.Code = "";
      entry.Detail = null;
      entry.Source = null;
      this.Title = "";
      entry.Enabled = true;
      this.header = null;
      entry.Handler = null;
      stored = false;
      Properties = new ElementList();
    }

    /// <summary>
    /// After the defaults, SetContent stores the bytes; SetContentType then copies any charset
    /// parameter in contentType over the null default charset.
    /// </summary>
    public EdiAttachment(byte[] data, string contentType)
    {
      entry = new RssFeedWriter.FeedEntry();
      content = EdiConstants2.EmptyBytes;
      this.Kind = "application/edi-x12";
      entry.Name = "";
      entry.Label = "rfc1767.edi";
      this.Code = "";
      entry.Detail = null;
      entry.Source = null;
      this.Title = "";
      entry.Enabled = true;
      this.header = null;
      entry.Handler = null;
      stored = false;
      Properties = new ElementList();
      this.SetContent(data);
      this.SetContentType(contentType);
    }

    /// <summary>
    /// Byte content stays EmptyBytes here; the stream is kept in header.
    /// </summary>
    public EdiAttachment(StreamWrapper message, string contentType)
    {
      entry = new RssFeedWriter.FeedEntry();
      content = EdiConstants2.EmptyBytes;
      this.Kind = "application/edi-x12";
      entry.Name = "";
      entry.Label = "rfc1767.edi";
      this.Code = "";
      entry.Detail = null;
      entry.Source = null;
      this.Title = "";
      entry.Enabled = true;
      this.header = null;
      entry.Handler = null;
      stored = false;
      Properties = new ElementList();
      this.SetHeader(message);
      this.SetContentType(contentType);
    }

    /// <summary>
    /// The file name is applied after the chained constructor, so it replaces the rfc1767.edi
    /// default once SetFileName has stripped any surrounding quotes.
    /// </summary>
    public EdiAttachment(byte[] data, string contentType, string fileName)
      : this(data, contentType)
    {
      this.SetFileName(fileName);
    }

    public EdiAttachment(StreamWrapper message, string contentType, string fileName)
      : this(message, contentType)
    {
      this.SetFileName(fileName);
    }

    /// <summary>
    /// ParseHeaderValue stores value and also derives a file name from it, then SetContentType sets
    /// the type and any charset.
    /// </summary>
    public EdiAttachment(string value, string contentType)
    {
      entry = new RssFeedWriter.FeedEntry();
      content = EdiConstants2.EmptyBytes;
      this.Kind = "application/edi-x12";
      entry.Name = "";
      entry.Label = "rfc1767.edi";
      this.Code = "";
      entry.Detail = null;
      entry.Source = null;
      this.Title = "";
      entry.Enabled = true;
      this.header = null;
      entry.Handler = null;
      stored = false;
      Properties = new ElementList();
      this.ParseHeaderValue(value);
      this.SetContentType(contentType);
    }

    /// <summary>
    /// The explicit file name runs after the chained constructor, so it overwrites the name that
    /// ParseHeaderValue derived from value.
    /// </summary>
    public EdiAttachment(string value, string contentType, string fileName)
      : this(value, contentType)
    {
      this.SetFileName(fileName);
    }

    public byte[] GetContent()
    {
      return this.content;
    }

    /// <summary>
    /// Stores the array reference as passed; this method makes no copy.
    /// </summary>
    public void SetContent(byte[] data)
    {
      this.SetModified(true);
      this.content = data;
    }

    /// <summary>
    /// Content becomes the array SliceBytes returns; handling of an offset or length out of range
    /// belongs to that helper.
    /// </summary>
    public void SetContentRange(byte[] data, int offset, int length)
    {
      this.SetModified(true);
      this.content = EncodingHelper.SliceBytes(data, offset, length);
    }

    public string GetDotNetLabelText()
    {
      return this.Kind;
    }

    /// <summary>
    /// Kind keeps the whole string, parameters included; each parameter that MatchesName "charset"
    /// copies its value into the charset, so the last such parameter wins, and a type with no
    /// charset parameter leaves the earlier charset in place.
    /// </summary>
    public void SetContentType(string contentType)
    {
      this.SetModified(true);
      this.Kind = contentType;
      ElementList parameters = ParamEntry.ParseList(contentType) as ElementList;
      int index = 0;
      while (index < parameters.GetCount())
      {
        ParamEntry parameter = (ParamEntry) parameters.GetAt(index);
        if (parameter.MatchesName("charset"))
        {
          entry.Detail = parameter.GetValue() as string;
        }
        ++index;
      }
    }

    public string GetBody()
    {
      return this.Title;
    }

    public void SetBody(string body)
    {
      this.SetModified(true);
      this.Title = body;
    }

    public string GetRawValue()
    {
      return entry.Name;
    }

    /// <summary>
    /// Stores the raw text, then takes the name FileWrapper yields for it and passes it through
    /// SetFileName; SetRawValue writes the same field without touching the file name.
    /// </summary>
    public void ParseHeaderValue(string value)
    {
      this.SetModified(true);
      entry.Name = value;
      this.SetFileName(new FileWrapper(value).GetName());
    }

    public void SetRawValue(string value)
    {
      this.SetModified(true);
      entry.Name = value;
    }

    public string GetContentId()
    {
      return this.Code;
    }

    public void SetContentId(string contentId)
    {
      this.SetModified(true);
      this.Code = contentId;
    }

    public StreamWrapper GetHeader()
    {
      return this.header;
    }

    public void SetHeader(StreamWrapper value)
    {
      this.SetModified(true);
      this.header = value;
    }

    /// <summary>
    /// Returns null whenever Handler holds anything other than a StreamWrapper, because of the as
    /// cast.
    /// </summary>
    public StreamWrapper GetSecurity()
    {
      return entry.Handler as StreamWrapper;
    }

    /// <summary>
    /// Unlike most setters, this one leaves the modified flag unchanged.
    /// </summary>
    public void SetSecurity(StreamWrapper value)
    {
      entry.Handler = value;
    }

    public string GetFileName()
    {
      return entry.Label;
    }

    /// <summary>
    /// The modified flag is raised even when the name is ignored; a null name, or one that Matches
    /// reports against the empty string, leaves the current file name unchanged.
    /// </summary>
    public void SetFileName(string fileName)
    {
      this.SetModified(true);
      if (fileName != null && !TextHelper2.Matches<string, string>(fileName, "", 417, 406))
      {
        int start = 0;
        int end = EncodeStream.GetStringLength<string>(fileName, 724, 739);
        // Skips leading double quotes; the length is re-read on each test, and the loop stops at
        // the first other character or at the end.
        while (start < EncodeStream.GetStringLength<string>(fileName, 1013, 962) && DotStuffedReader.CharAt<string>(fileName, start, 'Ż', 363) == '"')
          ++start;
        // Drops trailing double quotes but never moves end below start; for "\"a.edi\"" start is 1
        // and end is 6, and for "\"\"" both end at 2, giving an empty range.
        while (end > start && DotStuffedReader.CharAt<string>(fileName, end - 1, 'ι', 937) == '"')
          --end;
        entry.Label = EncodingHelper.Substring(fileName, start, end);
      }
    }

    public void SetCharset(string charset)
    {
      this.SetModified(true);
      entry.Detail = charset;
    }

    public override string GetCharSequence()
    {
      return entry.Detail;
    }

    public string GetEncoding()
    {
      return entry.Source;
    }

    public void SetEncoding(string encoding)
    {
      this.SetModified(true);
      entry.Source = encoding;
    }

    public int GetPropertyCount()
    {
      return this.Properties.GetCount();
    }

    /// <summary>
    /// Grows by appending new empty MessageProperty objects, so a list of 2 resized to 5 gains
    /// three; a smaller count trims the list with TrimTo.
    /// </summary>
    public void ResizeProperties(int count)
    {
      this.SetModified(true);
      if (count > this.Properties.GetCount())
      {
        int i = this.Properties.GetCount();
        while (i < count)
        {
          SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Properties, new MessageProperty(), 620, 521);
          ++i;
        }
      }
      else
      {
        // An equal count changes nothing, but the modified flag has already been raised above.
        if (count >= this.Properties.GetCount())
          return;
        this.Properties.TrimTo(count);
      }
    }

    public int GetPropertyIndex()
    {
      return entry.Index;
    }

    /// <summary>
    /// Only moves the cursor that the property name and value accessors use; no range check happens
    /// here.
    /// </summary>
    public void SetPropertyIndex(int index)
    {
      entry.Index = index;
    }

    /// <summary>
    /// Reads the item at the cursor index and casts it to MessageProperty; AddProperty and
    /// ResizeProperties add only that type, but GetProperties exposes the list itself.
    /// </summary>
    public string GetPropertyName()
    {
      return ((MessageProperty) this.Properties.GetItem(entry.Index)).GetName();
    }

    public void SetPropertyName(string name)
    {
      this.SetModified(true);
      ((MessageProperty) this.Properties.GetItem(entry.Index)).SetName(name);
    }

    public string GetPropertyValue()
    {
      return ((MessageProperty) this.Properties.GetItem(entry.Index)).GetLookupText();
    }

    public void SetPropertyValue(string value)
    {
      this.SetModified(true);
      ((MessageProperty) this.Properties.GetItem(entry.Index)).SetValue(value);
    }

    public string GetDescription()
    {
      return this.Description;
    }

    public void SetDescription(string description)
    {
      this.SetModified(true);
      this.Description = description;
    }

    public string GetContentLocation()
    {
      return entry.Tag;
    }

    public void SetContentLocation(string location)
    {
      this.SetModified(true);
      entry.Tag = location;
    }

    public string GetSubject()
    {
      return this.Reference;
    }

    public void SetSubject(string subject)
    {
      this.SetModified(true);
      this.Reference = subject;
    }

    /// <summary>
    /// Appends the property as given; no check for an existing name is made here.
    /// </summary>
    public void AddProperty(MessageProperty property)
    {
      this.SetModified(true);
      SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Properties, property, 683, 718);
    }

    public ElementList GetProperties()
    {
      return this.Properties;
    }

    /// <summary>
    /// The flag is stored in entry.Enabled, which IsModified reads back.
    /// </summary>
    public void SetModified(bool modified)
    {
      entry.Enabled = modified;
    }

    public bool IsModified()
    {
      return entry.Enabled;
    }

    public bool IsStored()
    {
      return this.stored;
    }

    public void SetStored(bool value)
    {
      this.stored = value;
    }
  }
  /// <summary>
  /// Error entry whose defaults are category "Communication", protocol "ebms", severity 0, enabled
  /// true and empty strings elsewhere.
  /// </summary>
  internal sealed class ErrorDetail : EdiNodeBase
  {
    private string errorCode;
    private string description;
    private string category;
    private int severity;
    private bool enabled;
    /// <summary>
    /// Holds the short description in Host, the protocol in Label and the reference in Detail.
    /// </summary>
    private AddressResolver2.AddressRecord record;

    public ErrorDetail()
    {
      this.errorCode = "";
      this.description = "";
      record.Host = "";
      this.Prefix = "";
      this.category = "Communication";
      record.Label = "ebms";
      record.Detail = "";
      this.severity = 0;
      this.enabled = true;
    }

    public ErrorDetail(string errorCode, int severity)
      : this(errorCode, severity, "", "")
    {
    }

    /// <summary>
    /// Resets every default first, then overwrites the code, severity, origin (kept in Prefix) and
    /// short description; category, protocol, reference and description keep their defaults.
    /// </summary>
    public ErrorDetail(string errorCode, int severity, string origin, string shortDescription)
    {
      this.errorCode = "";
      this.description = "";
      record.Host = "";
      this.Prefix = "";
      this.category = "Communication";
      record.Label = "ebms";
      record.Detail = "";
      this.severity = 0;
      this.enabled = true;
      this.errorCode = errorCode;
      this.severity = severity;
      this.Prefix = origin;
      record.Host = shortDescription;
    }

    public string GetCategory()
    {
      return this.category;
    }

    public void SetCategory(string newCategory)
    {
      this.category = newCategory;
    }

    /// <summary>
    /// Returns the error code set by the constructor or SetErrorCode.
    /// </summary>
    public string GetOsMajorVersion()
    {
      return this.errorCode;
    }

    public void SetErrorCode(string newErrorCode)
    {
      this.errorCode = newErrorCode;
    }

    public string GetDescription()
    {
      return this.description;
    }

    public void SetDescription(string newDescription)
    {
      this.description = newDescription;
    }

    public string GetOrigin()
    {
      return this.Prefix;
    }

    public void SetOrigin(string newOrigin)
    {
      this.Prefix = newOrigin;
    }

    public string GetProtocol()
    {
      return record.Label;
    }

    public void SetProtocol(string newProtocol)
    {
      record.Label = newProtocol;
    }

    public string GetReference()
    {
      return record.Detail;
    }

    public void SetReference(string newReference)
    {
      record.Detail = newReference;
    }

    public int GetSeverity()
    {
      return this.severity;
    }

    public void SetSeverity(int newSeverity)
    {
      this.severity = newSeverity;
    }

    public string GetShortDescription()
    {
      return record.Host;
    }

    public void SetShortDescription(string newShortDescription)
    {
      record.Host = newShortDescription;
    }

    public bool IsEnabled()
    {
      return this.enabled;
    }

    public void SetEnabled(bool newEnabled)
    {
      this.enabled = newEnabled;
    }

    /// <summary>
    /// Produces "errorCode: " plus the code and ", severity: " plus the FormatSeverity text; the
    /// short description and description parts are added only when IsNullOrEmpty reports them
    /// non-empty, so code "E1" with no descriptions gives just the first four pieces.
    /// </summary>
    public override string ToString()
    {
      return string.Concat(new string[6]
      {
        "errorCode: ",
        this.GetOsMajorVersion(),
        ", severity: ",
        EbmsMessageHandler.FormatSeverity(GetSeverity()),
        EncodingHelper.IsNullOrEmpty(GetShortDescription()) ? "" : PathAndCryptoSupport.JoinPaths<string, string>(", ShortDescription: ", GetShortDescription(), 509, 474),
        EncodingHelper.IsNullOrEmpty(GetDescription()) ? "" : PathAndCryptoSupport.JoinPaths<string, string>(", Description: ", GetDescription(), 393, 430)
      });
    }
  }
  /// <summary>
  /// Party record with an id held in a ProviderInfo, a party type and a role, all starting as empty
  /// strings.
  /// </summary>
  internal sealed class PartyInfo : EdiNodeBase
  {
    private string partyType;
    private string role;
    private CDataMySqlProvider.ProviderInfo partyId;

    public PartyInfo()
    {
      this.partyId = new CDataMySqlProvider.ProviderInfo();
      this.partyId.Value = "";
      this.partyType = "";
      this.role = "";
    }

    /// <summary>
    /// Leaves id and type empty and builds the role with JoinPaths from a namespace string and
    /// "initiator" or "responder", chosen by isInitiator.
    /// </summary>
    public PartyInfo(bool isInitiator)
    {
      this.partyId = new CDataMySqlProvider.ProviderInfo();
      this.partyId.Value = "";
      this.partyType = "";
      this.role = "";
      this.role = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
      this.role = PathAndCryptoSupport.JoinPaths<string, string>(this.role, isInitiator ? "initiator" : "responder", 742, 705);
    }

    public PartyInfo(string partyId, string role)
      : this(partyId, role, "")
    {
    }

    public PartyInfo(string partyId, string role, string partyType)
    {
      this.partyId = new CDataMySqlProvider.ProviderInfo();
      this.partyId.Value = "";
      this.partyType = "";
      this.role = "";
      this.partyId.Value = partyId;
      this.role = role;
      this.partyType = partyType;
    }

    public string GetLookupText()
    {
      return this.partyId.Value;
    }

    public void SetPartyId(string newPartyId)
    {
      this.partyId.Value = newPartyId;
    }

    public string GetDotNetLabelText()
    {
      return this.partyType;
    }

    public void SetPartyType(string newPartyType)
    {
      this.partyType = newPartyType;
    }

    public string GetFrameworkLabel()
    {
      return this.role;
    }

    public void SetRole(string newRole)
    {
      this.role = newRole;
    }

    /// <summary>
    /// Resets the id, type and role to empty strings.
    /// </summary>
    public void GetOsMajorVersion()
    {
      this.partyId.Value = "";
      this.partyType = "";
      this.role = "";
    }
  }
  /// <summary>
  /// Name, value and namespace triple; the name is held in a ProviderInfo and the namespace in the
  /// inherited Suffix.
  /// </summary>
  internal sealed class MessageProperty : EdiNodeBase
  {
    private string propertyValue;
    private CDataMySqlProvider.ProviderInfo propertyName;

    public MessageProperty()
    {
      this.propertyName = new CDataMySqlProvider.ProviderInfo();
      this.propertyName.Value = "";
      this.propertyValue = "";
      this.Suffix = "";
    }

    public MessageProperty(string name, string value)
      : this(name, value, "")
    {
    }

    public MessageProperty(string name, string value, string ns)
    {
      this.propertyName = new CDataMySqlProvider.ProviderInfo();
      this.propertyName.Value = "";
      this.propertyValue = "";
      this.Suffix = "";
      this.propertyName.Value = name;
      this.propertyValue = value;
      this.Suffix = ns;
    }

    public string GetName()
    {
      return this.propertyName.Value;
    }

    public void SetName(string name)
    {
      this.propertyName.Value = name;
    }

    public string GetNamespace()
    {
      return this.Suffix;
    }

    public void SetNamespace(string ns)
    {
      this.Suffix = ns;
    }

    public string GetLookupText()
    {
      return this.propertyValue;
    }

    public void SetValue(string value)
    {
      this.propertyValue = value;
    }

    /// <summary>
    /// Passes the pieces "{[", namespace, "]", name, "=", value and "}" in that order to
    /// JoinStrings.
    /// </summary>
    public override string ToString()
    {
      return MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[7]
      {
        "{[",
        this.Suffix,
        "]",
        this.propertyName.Value,
        "=",
        this.propertyValue,
        "}"
      }, 108, 83);
    }
  }
  /// <summary>
  /// Service and action pair; the service is held in a ProviderInfo and both values start empty.
  /// </summary>
  internal sealed class ServiceAction : EdiNodeBase
  {
    private string action;
    private CDataMySqlProvider.ProviderInfo service;

    public ServiceAction()
    {
      this.service = new CDataMySqlProvider.ProviderInfo();
      this.action = "";
      this.service.Value = "";
    }

    public ServiceAction(string service, string action)
    {
      this.service = new CDataMySqlProvider.ProviderInfo();
      this.action = "";
      this.service.Value = "";
      this.service.Value = service;
      this.action = action;
    }

    public string GetAction()
    {
      return this.action;
    }

    public string GetOsMajorVersion()
    {
      return this.service.Value;
    }

    public void SetAction(string newAction)
    {
      this.action = newAction;
    }

    public void SetService(string newService)
    {
      this.service.Value = newService;
    }

    public void Clear()
    {
      this.action = "";
      this.service.Value = "";
    }

    /// <summary>
    /// Returns true only when IsNullOrEmpty reports both action and service empty, so setting
    /// either value makes it false.
    /// </summary>
    public bool IsComplete2()
    {
      return EncodingHelper.IsNullOrEmpty(this.action) && EncodingHelper.IsNullOrEmpty(this.service.Value);
    }
  }
}
