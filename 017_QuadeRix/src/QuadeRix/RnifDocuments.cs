/*
 * Builds and reads RNIF and certificate-exchange XML documents. CertificateExchangeMessage holds a
 * request ID, a partner name, an origination stamp and a list of CertificateRequest entries. It
 * writes them as an EDIINT request or response, and parses either kind back, adding one entry per
 * TrustRequest or TrustResponse child. ElementBase and SequenceElement describe schema elements by
 * name, value and occurrence counts, and render them as XmlNode trees. RnifHeaderBase is an
 * XmlParser that caches generated XML behind a dirty flag under a lock and supplies indented tag
 * writers and path-based field readers, which DeliveryHeaderDocument uses to write and validate a
 * DeliveryHeader.
 */
namespace QuadeRix {

using System;

/// <summary>
/// Holds one certificate-exchange message. state.Left is the requestId, state.Right the partner
/// Name, originated the MessageOriginated text, and state.Context the CertificateRequest list.
/// state.IsReady is passed to every entry when XML is built.
/// </summary>
internal sealed class CertificateExchangeMessage
{
  public const int StateNew = 0;
  public const int StateSent = 1;
  public const int StateAcknowledged = 2;
  private TextBuffer2 originated;
  private SubtotalFunction.SubtotalState state;
  /// <summary>
  /// Empties all three text fields and the certificate list but leaves IsReady unchanged.
  /// ProcessMessage does not call this, so a caller that parses a second message should call it
  /// first.
  /// </summary>
  public void ResetState()
  {
    state.Left.Reset();
    state.Right.Reset();
    originated.Reset();
    state.Context.Clear();
  }

  /// <summary>
  /// Lazily fills an empty request ID with LoadDefaultContent(), so BuildRequestXml and
  /// BuildResponseXml never write an empty requestId. After the first call the stored value is
  /// reused.
  /// </summary>
  public string GetReceiverId()
  {
    if (state.Left.GetLength() == 0)
    {
      state.Left.Set(LoadDefaultContent());
    }

    object a = state.Left.GetText();
    return (string)a;
  }

  public string GetSenderName()
  {
    object a = state.Right.GetText();
    return (string)a;
  }

  public string GetOriginatedValue()
  {
    object a = originated.GetText();
    return (string)a;
  }

  /// <summary>
  /// Returns the live list rather than a copy, so entries added to it appear in later XML output.
  /// </summary>
  public ElementList GetCertificates()
  {
    object a = state.Context;
    return (ElementList)a;
  }

  public bool IsActive()
  {
    bool a = state.IsReady;
    return a;
  }

  public void SetReceiverId(string a)
  {
    state.Left.Set(a);
  }

  public void SetSenderName(string a)
  {
    state.Right.Set(a);
  }

  public void SetOriginatedValue(string a)
  {
    originated.Set(a);
  }

  public void SetActive(bool a)
  {
    CertificateExchangeMessage c = this;
    bool h = a;
    c.state.IsReady = h;
  }

  /// <summary>
  /// Writes the request header with requestId, the AS2 partner Name and MessageOriginated. It then
  /// appends the XML of every CertificateRequest in list order, each given the IsReady flag. Unlike
  /// the response, the prolog is marked standalone and no CRLF follows the closing tag.
  /// </summary>
  public string BuildRequestXml()
  {
    object a = new TextBuffer3();
    ((TextBuffer3)a).AppendString("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
    ((TextBuffer3)a).AppendString("<EDIINTCertificateExchangeRequest\r\n");
    ((TextBuffer3)a).AppendString("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
    ((TextBuffer3)a).AppendString("");
    ((TextBuffer3)a).AppendString("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
    ((TextBuffer3)a).AppendString("   requestId=\"" + GetReceiverId() + "\">\r\n");
    ((TextBuffer3)a).AppendString("  <TradingPartnerInfo>\r\n");
    ((TextBuffer3)a).AppendString("    <Name qualifier=\"AS2\">" + state.Right.GetText() + "</Name>\r\n");
    ((TextBuffer3)a).AppendString("    <MessageOriginated>\r\n");
    ((TextBuffer3)a).AppendString("      " + GetMessageOriginated() + "\r\n");
    ((TextBuffer3)a).AppendString("    </MessageOriginated>\r\n");
    ((TextBuffer3)a).AppendString("  </TradingPartnerInfo>\r\n");
    // An empty list yields a request with only TradingPartnerInfo.
    for (int c = 0; c < state.Context.GetCount(); c += 1)
    {
      ((TextBuffer3)a).AppendString(((CertificateRequest)state.Context.GetItem(c)).BuildTrustRequestXml(state.IsReady));
    }

    ((TextBuffer3)a).AppendString("</EDIINTCertificateExchangeRequest>");
    object d = ((TextBuffer3)a).ToText();
    return (string)d;
  }

  /// <summary>
  /// Mirrors BuildRequestXml with the response element and BuildTrustResponseXml. Its prolog has no
  /// standalone attribute and its closing tag ends with CRLF.
  /// </summary>
  public string BuildResponseXml()
  {
    object a = new TextBuffer3();
    ((TextBuffer3)a).AppendString("<?xml version=\"1.0\"?>\r\n");
    ((TextBuffer3)a).AppendString("<EDIINTCertificateExchangeResponse\r\n");
    ((TextBuffer3)a).AppendString("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
    ((TextBuffer3)a).AppendString("");
    ((TextBuffer3)a).AppendString("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
    ((TextBuffer3)a).AppendString("   requestId=\"" + GetReceiverId() + "\">\r\n");
    ((TextBuffer3)a).AppendString("  <TradingPartnerInfo>\r\n");
    ((TextBuffer3)a).AppendString("    <Name qualifier=\"AS2\">" + state.Right.GetText() + "</Name>\r\n");
    ((TextBuffer3)a).AppendString("    <MessageOriginated>\r\n");
    ((TextBuffer3)a).AppendString("      " + GetMessageOriginated() + "\r\n");
    ((TextBuffer3)a).AppendString("    </MessageOriginated>\r\n");
    ((TextBuffer3)a).AppendString("  </TradingPartnerInfo>\r\n");
    for (int c = 0; c < state.Context.GetCount(); c += 1)
    {
      ((TextBuffer3)a).AppendString(((CertificateRequest)state.Context.GetItem(c)).BuildTrustResponseXml(state.IsReady));
    }

    ((TextBuffer3)a).AppendString("</EDIINTCertificateExchangeResponse>\r\n");
    object d = ((TextBuffer3)a).ToText();
    return (string)d;
  }

  /// <summary>
  /// Parses the text into a DOM and dispatches on the root element. It returns 1 for a request, 2
  /// for a response and 0 for anything else; in the last case no state is read.
  /// </summary>
  public int ProcessMessage(string a)
  {
    object d = new XmlParser(null, new object());
    ((XmlParser)d).SetBuildDom(true);
    ((XmlParser)d).AppendXPath(a);
    if (((XmlParser)d).ExistsNode("/EDIINTCertificateExchangeRequest"))
    {
      ReadRequest((XmlParser)d);
      return 1;
    }
    else
    {
      if (((XmlParser)d).ExistsNode("/EDIINTCertificateExchangeResponse"))
      {
        ReadResponse((XmlParser)d);
        return 2;
      }
    }

    return 0;
  }

  /// <summary>
  /// Matches a MIME Content-ID to a certificate entry and loads PKCS#7 data into it. One leading
  /// "&lt;" and one trailing "&gt;" are removed first, so "&lt;cert1@host&gt;" is matched as
  /// "cert1@host".
  /// </summary>
  public void AttachCertificateContent(string a, byte[] d, string c)
  {
    if (a.StartsWith("<"))
    {
      a = a.Substring(1);
    }

    if (a.EndsWith(">"))
    {
      a = a.Substring(0, a.Length - 1);
    }

    // Only the first entry with an equal ContentId is loaded. An empty list always ends in the
    // exception below.
    for (int h = 0; h < state.Context.GetCount(); h += 1)
    {
      object i = (CertificateRequest)state.Context.GetItem(h);
      if (((string)a).Equals(((CertificateRequest)i).ContentId()))
      {
        ((CertificateRequest)i).LoadFromP7b(d, c);
        return;
      }
    }

    throw new ConnectionException(508, "CEM Error: The certificate's ContentId cannot be found in the CEM XML. ContentId=" + a);
  }

  /// <summary>
  /// Reads requestId into state.Left and the Name and MessageOriginated texts into the other
  /// buffers. It then scans the root's child nodes, and for each TrustRequest passes the raw text
  /// between the node's startOffset and position to a new CertificateRequest.
  /// </summary>
  private void ReadRequest(XmlParser a)
  {
    a.TryReadValue("/EDIINTCertificateExchangeRequest", "requestId", state.Left);
    a.TryReadAttribute("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", state.Right);
    a.TryReadAttribute("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/MessageOriginated", originated);
    object d = "/EDIINTCertificateExchangeRequest";
    if (a.ExistsNode((string)d))
    {
      a.ValidateXPath((string)d);
      // GetNodeIndex here supplies the number of child nodes to walk after ValidateXPath has
      // selected the root.
      int c = a.GetNodeIndex();
      for (int h = 0; h < c; h += 1)
      {
        object i = (XmlNode)a.Ql().GetItem(h);
        object l = ((XmlNode)i).GetPrefix();
        if (string.Equals((string)l, "TrustRequest"))
        {
          object o = a.GetTextRange(((XmlNode)i).startOffset, ((XmlNode)i).position);
          // The entry is added before it is filled, then fetched back as the last item of the
          // list. The list therefore grows even if ExportTrustRequest throws.
          state.Context.Add(new CertificateRequest(false));
          object p = (CertificateRequest)state.Context.GetItem(state.Context.GetCount() - 1);
          ((CertificateRequest)p).ExportTrustRequest((string)o);
        }
      }
    }
  }

  /// <summary>
  /// Same steps as ReadRequest for a response root, creating an entry for each TrustResponse child
  /// through ExportTrustResponse.
  /// </summary>
  private void ReadResponse(XmlParser a)
  {
    a.TryReadValue("/EDIINTCertificateExchangeResponse", "requestId", state.Left);
    a.TryReadAttribute("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", state.Right);
    a.TryReadAttribute("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/MessageOriginated", originated);
    object d = "/EDIINTCertificateExchangeResponse";
    if (a.ExistsNode((string)d))
    {
      a.ValidateXPath((string)d);
      int c = a.GetNodeIndex();
      for (int h = 0; h < c; h += 1)
      {
        object i = (XmlNode)a.Ql().GetItem(h);
        object l = ((XmlNode)i).GetPrefix();
        if (string.Equals((string)l, "TrustResponse"))
        {
          object o = a.GetTextRange(((XmlNode)i).startOffset, ((XmlNode)i).position);
          state.Context.Add(new CertificateRequest(false));
          object p = (CertificateRequest)state.Context.GetItem(state.Context.GetCount() - 1);
          ((CertificateRequest)p).ExportTrustResponse((string)o);
        }
      }
    }
  }

  /// <summary>
  /// Returns the stored origination text, or on first use builds it from a new DateTimeHelper. The
  /// result is Format("") followed by GetOffsetString(), and it is kept so later builds repeat the
  /// same stamp.
  /// </summary>
  private string GetMessageOriginated()
  {
    if (originated.GetLength() == 0)
    {
      object a1 = new DateTimeHelper();
      originated.Set(((DateTimeHelper)a1).Format("") + ((DateTimeHelper)a1).GetOffsetString());
      object d = originated.GetText();
      return (string)d;
    }
    else
    {
      object d = originated.GetText();
      return (string)d;
    }
  }

  public static string LoadDefaultContent()
  {
    object a = EncodingHelper.GetDefaultText();
    return (string)a;
  }

  /// <summary>
  /// Every buffer and the list are created here, and IsReady starts true.
  /// </summary>
  public CertificateExchangeMessage()
  {
    state = new SubtotalFunction.SubtotalState();
    object find = new TextBuffer2();
    state.Left = (TextBuffer2)find;
    object o = new TextBuffer2();
    state.Right = (TextBuffer2)o;
    originated = new TextBuffer2();
    object nolock = new ElementList();
    state.Context = (ElementList)nolock;
    bool x = true;
    state.IsReady = x;
  }
}

/// <summary>
/// Base for schema element descriptions: a name and value pair plus minOccurs and the inherited
/// Size, which SetMaxOccurs and GetFrameworkLabel read and write as the maximum count. Subclasses
/// report their type through GetKind.
/// </summary>
internal abstract class ElementBase : EdiNodeBase
{
  private int minOccurs;
  private UdpConnection.ReceiveSlot nameAndValue;
  internal ElementList children;
  internal int maxDepth;
  internal int itemCount;
  public abstract int GetKind();

  /// <summary>
  /// Both counts default to 1, so a new element is required and occurs once until set otherwise.
  /// </summary>
  public ElementBase()
  {
    nameAndValue = new UdpConnection.ReceiveSlot();
    object clause = new TextBuffer2();
    nameAndValue.c = (TextBuffer2)clause;
    object via = new TextBuffer2();
    nameAndValue.s = (TextBuffer2)via;
    minOccurs = 1;
    Size = 1;
  }

  /// <summary>
  /// Returns both counts to 1 and empties the name and value.
  /// </summary>
  public virtual void Reset()
  {
    minOccurs = 1;
    Size = 1;
    nameAndValue.s.Reset();
    nameAndValue.c.Reset();
  }

  public int GetFrameworkLabel()
  {
    int a = Size;
    return a;
  }

  public void SetMaxOccurs(int a)
  {
    Size = a;
  }

  public int GetMinOccurs()
  {
    int a = minOccurs;
    return a;
  }

  public void SetMinOccurs(int a)
  {
    minOccurs = a;
  }

  public string GetName()
  {
    object a = nameAndValue.c.GetText();
    return (string)a;
  }

  public void SetName(string a)
  {
    nameAndValue.c.Set(a);
  }

  public string GetValue()
  {
    object a = nameAndValue.s.GetText();
    return (string)a;
  }

  public void SetValue(string a)
  {
    nameAndValue.s.Set(a);
  }

  /// <summary>
  /// True when minOccurs is 0 or below, which AddNamedElement uses to mark optional children.
  /// </summary>
  public bool IsEmpty()
  {
    bool a = GetMinOccurs() <= 0;
    return a;
  }

  /// <summary>
  /// Compares name, value, minOccurs and Size only. Subclass overrides add their own checks on top.
  /// </summary>
  public virtual bool IsEqualTo(ElementBase a)
  {
    bool c = nameAndValue.c.dn(a.nameAndValue.c.GetText()) && minOccurs == a.minOccurs && Size == a.Size && nameAndValue.s.dn(a.nameAndValue.s.GetText());
    return c;
  }

  /// <summary>
  /// True only for kind 2, which SequenceElement reports.
  /// </summary>
  public bool GetOsMajorVersion()
  {
    bool a = GetKind() == 2;
    return a;
  }

  /// <summary>
  /// Base elements produce no node; SequenceElement overrides this to build one.
  /// </summary>
  public virtual XmlNode BuildNode()
  {
    XmlNode a = null;
    return a;
  }

  /// <summary>
  /// Runs the inherited copy first, then copies name, value, minOccurs and the maximum count from
  /// the source.
  /// </summary>
  public virtual void CopyFrom(ElementBase a)
  {
    base.CopyFrom(a);
    nameAndValue.c.bo(a.nameAndValue.c);
    nameAndValue.s.bo(a.nameAndValue.s);
    minOccurs = a.GetMinOccurs();
    Size = a.GetFrameworkLabel();
  }

    internal static System.Guid CreateGuid(int key1, int key2)
    {
        return System.Guid.NewGuid();
    }
}

/// <summary>
/// A sequence element with two lists: holder.h holds SchemaFacet children, and the inherited
/// children list holds RuleValidator entries for validation and output.
/// </summary>
internal sealed class SequenceElement : ElementBase
{
  private CertificateBody.BorderHolder holder;
  public SequenceElement()
  {
    object mif = new ElementList();
    holder.h = (ElementList)mif;
    base.children = new ElementList();
  }

  /// <summary>
  /// Clears both child lists after the base reset, so the sequence returns to an empty, required,
  /// single-occurrence state.
  /// </summary>
  public override void Reset()
  {
    base.Reset();
    holder.h.Clear();
    base.children.Clear();
  }

  public override int GetKind()
  {
    int a = 2;
    return a;
  }

  public int GetChildCount()
  {
    int a = holder.h.GetCount();
    return a;
  }

  public SchemaFacet GetChild(int a)
  {
    object c = (SchemaFacet)holder.h.GetItem(a);
    return (SchemaFacet)c;
  }

  public void AddChild(SchemaFacet a)
  {
    holder.h.Add(a);
  }

  /// <summary>
  /// Shortcut for AddNamedElement with an empty value.
  /// </summary>
  public void AddElement(int a, int c, int h, bool l)
  {
    this.AddNamedElement(a, c, h, l, "");
  }

  /// <summary>
  /// Creates a SchemaFacet from a base index, an item count and a minOccurs value. Its name is
  /// built from this element's name, a '.', and GetChildCount() + 1 (given to v), so it depends on
  /// how many children already exist.
  /// </summary>
  public void AddNamedElement(int a, int c, int h, bool i, string l)
  {
    object o = new SchemaFacet();
    object p = new TextBuffer2();
    ((TextBuffer2)p).Set(GetName());
    ((TextBuffer2)p).Append('.');
    ((TextBuffer2)p).v(GetChildCount() + 1);
    ((SchemaFacet)o).SetName(((TextBuffer2)p).GetText());
    ((SchemaFacet)o).SetBaseIndex(a);
    ((SchemaFacet)o).SetItemCount(c);
    ((SchemaFacet)o).SetMinOccurs(h);
    ((SchemaFacet)o).SetValue(l);
    // The optional flag overrides the minOccurs passed in and sets it to 0.
    // ElementBase.SetMinOccurs is called through the cast.
    if (i)
    {
      ((ElementBase)(SchemaFacet)o).SetMinOccurs(0);
    }

    this.AddChild((SchemaFacet)o);
  }

  public void AddAttribute(RuleValidator a)
  {
    base.children.Add(a);
  }

  /// <summary>
  /// Runs every RuleValidator in insertion order with the same arguments and sink. An empty list
  /// does nothing.
  /// </summary>
  public void RenderAttributes(NodeBase a, int c, string h, int l, IDetailSink i)
  {
    for (int o = 0; o < base.children.GetCount(); o += 1)
    {
      object p = (RuleValidator)base.children.GetItem(o);
      ((RuleValidator)p).Validate(a, c, h, l, i);
    }
  }

  /// <summary>
  /// Equal only when the other element is also kind 2, the base fields match, and the facets match
  /// pairwise in the same order. The RuleValidator list plays no part.
  /// </summary>
  public override bool IsEqualTo(ElementBase a)
  {
    if (a.GetKind() != 2)
      return false;
    if (!base.IsEqualTo(a))
      return false;
    SequenceElement i = (SequenceElement)a;
    if (holder.h.GetCount() != i.holder.h.GetCount())
      return false;
    for (int o = 0; o < holder.h.GetCount(); o += 1)
    {
      object p = (SchemaFacet)holder.h.GetItem(o);
      object q = (SchemaFacet)i.holder.h.GetItem(o);
      if (!((SchemaFacet)p).IsEqualTo((SchemaFacet)q))
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Builds a "cde" node with name, minOccurs and maxOccurs fields. It appends each facet's node
  /// and then each validator's result, so facets always come before validators.
  /// </summary>
  public override XmlNode BuildNode()
  {
    object a = new ElementList();
    ((ElementList)a).Add(NodeFactory.CreateField("name", GetName()));
    ((ElementList)a).Add(NodeFactory.CreateIntField("minOccurs", GetMinOccurs()));
    ((ElementList)a).Add(NodeFactory.CreateIntField("maxOccurs", GetFrameworkLabel()));
    object c = NodeFactory.CreateNode("cde", (ElementList)a, "");
    for (int h = 0; h < GetChildCount(); h += 1)
    {
      ElementBase l = GetChild(h);
      ((XmlNode)c).AppendChild(l.BuildNode());
    }

    for (int h = 0; h < base.children.GetCount(); h += 1)
    {
      object l = (RuleValidator)base.children.GetItem(h);
      ((XmlNode)c).AppendChild(((RuleValidator)l).BuildResult());
    }

    object o = (XmlNode)c;
    return (XmlNode)o;
  }

  /// <summary>
  /// Replaces both lists with the source's items. The same SchemaFacet objects are added, so the
  /// two sequences share them afterwards.
  /// </summary>
  public void CopyFrom(SequenceElement a)
  {
    base.CopyFrom(a);
    holder.h.Clear();
    base.children.Clear();
    for (int c = 0; c < a.holder.h.GetCount(); c += 1)
    {
      holder.h.Add(a.holder.h.GetItem(c));
    }

    for (int c = 0; c < ((ElementBase)a).children.GetCount(); c += 1)
    {
      base.children.Add(((ElementBase)a).children.GetItem(c));
    }
  }
}

/// <summary>
/// Base for RNIF header documents that are both an XmlParser and an XML writer. Generated text is
/// cached in cachedValue and rebuilt by BuildContent only when isDirty is set. Parsed text is read
/// into the store buffers by ValidateContent.
/// </summary>
internal abstract class RnifHeaderBase : XmlParser
{
  protected internal const int ModeNone = 0;
  protected internal const int ModeStrict = 1;
  protected internal const int ModeLoose = 2;
  protected internal const int ValueZero = 0;
  protected internal const int ValueOne = 1;
  /// <summary>
  /// Last built or last parsed XML text, which GetContent returns while isDirty is false.
  /// </summary>
  protected internal string cachedValue;
  /// <summary>
  /// Set by every Write* helper and list mutation so that the next GetContent rebuilds the XML.
  /// </summary>
  protected internal bool isDirty;
  private MacData.MacState versionState;
  internal TextBuffer2 valueStore;
  internal TextBuffer2 partnerQualifierStore;
  internal TextBuffer2 partnerValueStore;
  internal TextBuffer2 partnerTypeStore;
  internal TextBuffer2 locationStore;
  internal TextBuffer2 freeFormStore;
  internal TextBuffer2 trackingStore;
  internal TextBuffer2 dateStore;
  internal TextBuffer2 affirmationStore;
  internal bool flagValue;
  internal TextBuffer2 extraStore;
  internal ElementList itemList;
  internal TextBuffer2 headerStore;
  internal int itemIndex;
  internal TextBuffer2 footerStore;
  internal TextBuffer2 commentStore;
  internal TextBuffer2 signatureStore;
  internal bool hasSignature;
  internal TextBuffer2 correlationStore;
  internal TextBuffer2 certificateStore;
  internal TextBuffer2 keyStore;
  internal TextBuffer2 digestStore;

  protected internal abstract string BuildContent();

  protected internal abstract void ValidateContent();

  /// <summary>
  /// The source name is used only in the missing-field message of RequireField. The version starts
  /// at 1.
  /// </summary>
  public RnifHeaderBase(object a, string c) : base(null, a)
  {
    versionState = new MacData.MacState();
    cachedValue = "";
    isDirty = false;
    sourceName = "";
    int h = 1;
    versionState.Count = h;
    sourceName = c;
  }

  protected internal virtual void OnBeforeBuild()
  {
  }

  /// <summary>
  /// Holds the parser's lock while rebuilding, so concurrent callers cannot build at the same time.
  /// Writes that BuildContent makes through WriteString set isDirty again, which is why the flag is
  /// cleared only after BuildContent returns.
  /// </summary>
  public string GetContent()
  {
    object sync = syncObject;
    System.Threading.Monitor.Enter(sync);
    try
    {
      OnBeforeBuild();
      if (isDirty)
      {
        cachedValue = BuildContent();
        isDirty = false;
      }

      object a = cachedValue;
      return (string)a;
    }
    finally
    {
      System.Threading.Monitor.Exit(sync);
    }
  }

  public byte[] GetContentBytes()
  {
    object a = EncodingHelper.EncodeDefault(GetContent());
    return (byte[])a;
  }

  protected internal int GetVersion()
  {
    this.CheckVersion();
    int a = versionState.Count;
    return a;
  }

  public void SetVersion(int a)
  {
    RnifHeaderBase c = this;
    int h = a;
    c.versionState.Count = h;
    this.CheckVersion();
  }

  /// <summary>
  /// Accepts only 0 and 1 and throws 3004 otherwise. GetVersion runs it on every read.
  /// </summary>
  private void CheckVersion()
  {
    if (!(versionState.Count >= 0 && versionState.Count < 2))
    {
      throw new ConnectionException(3004, "Invalid RNIF version value.");
    }
  }

  /// <summary>
  /// Loads external XML. It resets the parser, keeps the raw text as cachedValue and parses it,
  /// then lets ValidateContent copy fields into the stores. Clearing isDirty means GetContent
  /// returns the received text unchanged until a setter changes a field. The flag finalizes the
  /// parser.
  /// </summary>
  public void GetAttributeValueNs(string a, bool c)
  {
    object sync = syncObject;
    System.Threading.Monitor.Enter(sync);
    try
    {
      ResetParser();
      SetBuildDom(true);
      cachedValue = a;
      AppendString(a);
      ValidateContent();
      if (c)
      {
        base.FinalizeParser();
      }

      isDirty = false;
    }
    finally
    {
      System.Threading.Monitor.Exit(sync);
    }
  }

  /// <summary>
  /// Returns true after ValidateXPath selects an existing node. A missing node returns false when
  /// optional, or throws 3007 naming the header and the path when required. Relative paths such as
  /// "domain" and "../.." in callers depend on the node this leaves selected.
  /// </summary>
  protected internal bool RequireField(string a, bool c)
  {
    object sync = syncObject;
    System.Threading.Monitor.Enter(sync);
    try
    {
      if (this.ExistsNode(a))
      {
        this.ValidateXPath(a);
        return true;
      }

      if (!c)
      {
        return false;
      }

      object h = sourceName + " header is missing the required field \"" + a + "\".";
      throw new ConnectionException(3007, (string)h);
    }
    finally
    {
      System.Threading.Monitor.Exit(sync);
    }
  }

  /// <summary>
  /// Stores the selected node's cached text, or an empty string when an optional node is absent.
  /// </summary>
  protected internal void SetFieldValue(TextBuffer2 a, string c, bool h)
  {
    object l = this.RequireField(c, h) ? (object)this.GetNodeTextCache() : "";
    a.Set((string)l);
  }

  /// <summary>
  /// Reads a value and then requires the second path, which callers use to step back up, e.g.
  /// "FreeFormText/" followed by "../..".
  /// </summary>
  protected internal void SetRequiredField(TextBuffer2 a, string c, string h, bool l)
  {
    this.SetFieldValue(a, c, l);
    this.RequireField(h, true);
  }

  protected internal void AddListValue(ElementList a, string c, bool h)
  {
    object l = this.RequireField(c, h) ? (object)this.GetNodeTextCache() : "";
    a.Add((string)l);
  }

  protected internal void AddRequiredListValue(ElementList a, string c, string h, bool l)
  {
    this.AddListValue(a, c, l);
    this.RequireField(h, true);
  }

  /// <summary>
  /// Takes a 1-based index, so c = 1 reads position 0. A null item becomes an empty string.
  /// </summary>
  protected internal string GetListItem(ElementList a, int c)
  {
    object h = a.GetAt(c - 1);
    object i = h != null ? (string)h : "";
    return (string)i;
  }

  /// <summary>
  /// Index must be between 1 and the count, else 202 is thrown. For a list of 3, c = 0 and c = 4
  /// both throw.
  /// </summary>
  protected internal string GetIndexedItem(ElementList a, int c)
  {
    if (!(c >= 1 && c <= a.GetCount()))
    {
      throw new ConnectionException(202, "Array property index out of bounds.");
    }

    object h = this.GetListItem(a, c);
    return (string)h;
  }

  /// <summary>
  /// Same 1-based bounds check as GetIndexedItem, then InsertBefore at c - 1 and marks the document
  /// dirty.
  /// </summary>
  protected internal void SetIndexedItem(ElementList a, int c, string h)
  {
    if (!(c >= 1 && c <= a.GetCount()))
    {
      throw new ConnectionException(202, "Array property index out of bounds.");
    }

    a.InsertBefore(h, c - 1);
    isDirty = true;
  }

  protected internal void RemoveListItem(ElementList a, int c)
  {
    a.TrimTo(c);
    isDirty = true;
  }

  /// <summary>
  /// An empty buffer reads as false. Otherwise the result comes from dn with "Yes", the text
  /// WriteBool stores for true.
  /// </summary>
  protected internal bool ReadBool(TextBuffer2 a)
  {
    if ((a.GetLength() == 0))
    {
      return false;
    }
    else
    {
      return a.dn("Yes");
    }
  }

  /// <summary>
  /// An empty buffer reads as 0 instead of reaching iy.
  /// </summary>
  protected internal int ReadInt(TextBuffer2 a)
  {
    if ((a.GetLength() == 0))
    {
      return 0;
    }
    else
    {
      return a.iy();
    }
  }

  protected internal void WriteString(TextBuffer2 a, string c)
  {
    a.Set(c);
    isDirty = true;
  }

  protected internal void WriteBool(TextBuffer2 a, bool h)
  {
    this.WriteString(a, h ? "Yes" : "No");
  }

  protected internal void WriteInt(TextBuffer2 a, int c)
  {
    this.WriteString(a, "" + c);
  }

  protected internal void WriteOpenTagIndented(TextBuffer2 a, string c, int h)
  {
    this.WriteStartTag(a, c, "", h, false);
  }

  protected internal void WriteStartElement(TextBuffer2 a, string c, int h, bool l)
  {
    this.WriteStartTag(a, c, "", h, l);
  }

  /// <summary>
  /// Indents two spaces per level, so level 3 gives six spaces. The extra attribute text is
  /// appended only when AddSignedElementId returns a positive value. The line break follows "&gt;"
  /// only when the last flag is set.
  /// </summary>
  protected internal void WriteStartTag(TextBuffer2 a, string c, string h, int l, bool i)
  {
    for (int o = 0; o < l; o += 1)
    {
      a.Append("  ");
    }

    a.Append("<" + c);
    if (this.AddSignedElementId(h) > 0)
    {
      a.Append(" " + h);
    }

    a.Append(">" + (i ? SessionBase.NewLine : ""));
  }

  /// <summary>
  /// The line break is added only for levels above 0, so the closing root tag at level 0 ends the
  /// text without one.
  /// </summary>
  protected internal void WriteEndTagIndented(TextBuffer2 a, string c, int h)
  {
    this.WriteEndTag(a, c, h, h > 0);
  }

  protected internal void WriteEndTag(TextBuffer2 a, string c, int h, bool i)
  {
    for (int o = 0; o < h; o += 1)
    {
      a.Append("  ");
    }

    a.Append("</" + c + ">");
    if (i)
    {
      a.Append(SessionBase.NewLine);
    }
  }

  protected internal void WriteElement(TextBuffer2 a, string c, TextBuffer2 h, int l)
  {
    this.WriteElementValue(a, c, h.GetText(), l);
  }

  protected internal void WriteElementValue(TextBuffer2 a, string c, string h, int l)
  {
    this.WriteElementWithValue(a, c, "", h, l);
  }

  /// <summary>
  /// Writes "&lt;Tag&gt;value&lt;/Tag&gt;" on one indented line ending in SessionBase.NewLine. The
  /// end tag has no indent of its own because it shares the line.
  /// </summary>
  protected internal void WriteElementWithValue(TextBuffer2 a, string c, string h, string l, int i)
  {
    this.WriteStartTag(a, c, h, i, false);
    a.Append(l);
    this.WriteEndTag(a, c, 0, true);
  }

  protected internal void WriteNestedElement(TextBuffer2 a, string c, string h, TextBuffer2 l, int i)
  {
    this.WriteNestedBlock(a, c, h, "", l, i);
  }

  /// <summary>
  /// Writes a wrapper tag at level o with the single child element at o + 1. For example, level 1
  /// gives "  &lt;messageDateTime&gt;", then "
  /// &lt;DateTimeStamp&gt;value&lt;/DateTimeStamp&gt;", then "  &lt;/messageDateTime&gt;".
  /// </summary>
  protected internal void WriteNestedBlock(TextBuffer2 a, string c, string h, string l, TextBuffer2 i, int o)
  {
    this.WriteStartElement(a, c, o, true);
    this.WriteElementWithValue(a, h, l, i.GetText(), o + 1);
    this.WriteEndTagIndented(a, c, o);
  }
}

/// <summary>
/// DeliveryHeader document. The receiver uses partnerQualifierStore as domain, partnerValueStore as
/// GlobalBusinessIdentifier and partnerTypeStore as locationID. The sender uses values.secondary,
/// locationStore and freeFormStore in the same roles. values.primary is the FreeFormText written
/// under each domain, and values.isReady decides whether the prolog and DOCTYPE lines are emitted.
/// </summary>
internal sealed class DeliveryHeaderDocument : RnifHeaderBase
{
  private TextBuffer2 messageDateTime;
  private IDocTranslator.CapturedValues values;
  public DeliveryHeaderDocument(object a) : base(a, "Delivery")
  {
    values = new IDocTranslator.CapturedValues();
    object ac = new TextBuffer2();
    values.primary = (TextBuffer2)ac;
    valueStore = new TextBuffer2();
    messageDateTime = new TextBuffer2();
    partnerQualifierStore = new TextBuffer2();
    partnerValueStore = new TextBuffer2();
    partnerTypeStore = new TextBuffer2();
    object ad = new TextBuffer2();
    values.secondary = (TextBuffer2)ad;
    locationStore = new TextBuffer2();
    freeFormStore = new TextBuffer2();
    trackingStore = new TextBuffer2();
    bool ae = true;
    values.isReady = ae;
    InitializeDefaults();
  }

  /// <summary>
  /// Sets every field through its setter, which also marks the document dirty, so the first
  /// GetContent builds the XML. A ConnectionException from these calls is swallowed, and the parser
  /// is finalized in either case.
  /// </summary>
  protected internal void InitializeDefaults()
  {
    try
    {
      SetAffirmation(true);
      SetCulture("");
      GetConfigValue("DUNS");
      GetAttributeValueOrNull("");
      SetSenderValue("");
      ReadFile("DUNS");
      SetLocationId("");
      AddNamespace("");
      SetTrackingIdentifier("");
    }
    catch (ConnectionException)
    {
    }
    finally
    {
      base.FinalizeParser();
    }
  }

  /// <summary>
  /// Forces both domains to "DUNS" before writing, so the domain blocks are always present. The
  /// nesting levels passed to each writer set the indentation of every line.
  /// </summary>
  protected internal override string BuildContent()
  {
    object a = new TextBuffer2();
    WriteString(partnerQualifierStore, "DUNS");
    WriteString(values.secondary, "DUNS");
    if (values.isReady)
    {
      ((TextBuffer2)a).Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
      ((TextBuffer2)a).Append("<!DOCTYPE DeliveryHeader SYSTEM \"DeliveryHeader_MS_V02_00.dtd\">\r\n");
    }

    this.WriteStartElement((TextBuffer2)a, "DeliveryHeader", 0, true);
    this.WriteNestedElement((TextBuffer2)a, "isSecureTransportRequired", "AffirmationIndicator", valueStore, 2);
    this.WriteNestedElement((TextBuffer2)a, "messageDateTime", "DateTimeStamp", messageDateTime, 1);
    this.WritePartner("messageReceiverIdentification", (TextBuffer2)a, partnerQualifierStore, partnerValueStore, partnerTypeStore);
    this.WritePartner("messageSenderIdentification", (TextBuffer2)a, values.secondary, locationStore, freeFormStore);
    this.WriteNestedElement((TextBuffer2)a, "messageTrackingID", "InstanceIdentifier", trackingStore, 1);
    this.WriteEndTagIndented((TextBuffer2)a, "DeliveryHeader", 0);
    object d = ((TextBuffer2)a).GetText();
    return (string)d;
  }

  /// <summary>
  /// The receiver and sender blocks share this layout. domain and locationID are written only when
  /// their buffers are non-empty, while GlobalBusinessIdentifier is always written.
  /// </summary>
  private void WritePartner(string a, TextBuffer2 c, TextBuffer2 h, TextBuffer2 l, TextBuffer2 i)
  {
    this.WriteStartElement(c, a, 1, true);
    this.WriteStartElement(c, "PartnerIdentification", 2, true);
    if (h.GetLength() > 0)
    {
      this.WriteNestedBlock(c, "domain", "FreeFormText", values.primary.GetText(), h, 3);
    }

    this.WriteElement(c, "GlobalBusinessIdentifier", l, 3);
    if (i.GetLength() > 0)
    {
      this.WriteNestedElement(c, "locationID", "Value", i, 3);
    }

    this.WriteEndTagIndented(c, "PartnerIdentification", 2);
    this.WriteEndTagIndented(c, a, 1);
  }

  /// <summary>
  /// Reads each field by absolute path and requires all of them. It rejects a receiver or sender
  /// domain that fails the dv check with "DUNS" with error 3008.
  /// </summary>
  protected internal override void ValidateContent()
  {
    this.SetFieldValue(valueStore, "/DeliveryHeader/isSecureTransportRequired/AffirmationIndicator", true);
    this.SetRequiredField(messageDateTime, "/DeliveryHeader/messageDateTime/DateTimeStamp", "../..", true);
    this.ReadPartner("messageReceiverIdentification", partnerQualifierStore, partnerValueStore, partnerTypeStore);
    if (!partnerQualifierStore.dv("DUNS"))
    {
      throw new ConnectionException(3008, "Unknown value for message receiver domain.");
    }

    this.ReadPartner("messageSenderIdentification", values.secondary, locationStore, freeFormStore);
    if (!values.secondary.dv("DUNS"))
    {
      throw new ConnectionException(3008, "Unknown value for message sender domain.");
    }

    this.SetFieldValue(trackingStore, "/DeliveryHeader/messageTrackingID/InstanceIdentifier", true);
  }

  /// <summary>
  /// Selects the partner's PartnerIdentification node, then reads its children by relative paths
  /// and steps back up each time. A missing domain is stored as "DUNS" through Set, which leaves
  /// isDirty untouched. The final "../.." returns to the header root for the next absolute read.
  /// </summary>
  private void ReadPartner(string a, TextBuffer2 c, TextBuffer2 h, TextBuffer2 l)
  {
    this.RequireField(a + "/PartnerIdentification", true);
    if (this.RequireField("domain", false))
    {
      this.SetRequiredField(c, "FreeFormText/", "../..", true);
    }
    else
    {
      c.Set("DUNS");
    }

    this.SetRequiredField(h, "GlobalBusinessIdentifier", "..", true);
    if (this.RequireField("locationID", false))
    {
      this.SetRequiredField(l, "Value/", "../..", true);
    }

    this.RequireField("../..", true);
  }

  /// <summary>
  /// Declared with the base method's name and signature, so through a DeliveryHeaderDocument
  /// reference this returns the values.primary text rather than the built XML.
  /// </summary>
  public string GetContent()
  {
    object a = values.primary.GetText();
    return (string)a;
  }

  public bool IsRequired()
  {
    bool a = values.isReady;
    return a;
  }

  public string GetMessageDateTime()
  {
    object a = messageDateTime.GetText();
    return (string)a;
  }

  /// <summary>
  /// Returns the receiver's GlobalBusinessIdentifier text and has the same name as the base byte
  /// method.
  /// </summary>
  public string GetContentBytes()
  {
    object a = partnerValueStore.GetText();
    return (string)a;
  }

  public string GetReceiverValue()
  {
    object a = partnerQualifierStore.GetText();
    return (string)a;
  }

  public string GetTimeoutValue()
  {
    object a = partnerTypeStore.GetText();
    return (string)a;
  }

  public string GetLocationId()
  {
    object a = locationStore.GetText();
    return (string)a;
  }

  public string GetSenderDomain()
  {
    object a = values.secondary.GetText();
    return (string)a;
  }

  public string GetFreeFormText()
  {
    object a = freeFormStore.GetText();
    return (string)a;
  }

  public string GetTrackingIdentifier()
  {
    object a = trackingStore.GetText();
    return (string)a;
  }

  public bool HasAffirmation()
  {
    bool a = this.ReadBool(valueStore);
    return a;
  }

  public void SetDomainValue(string a)
  {
    WriteString(values.primary, a);
  }

  /// <summary>
  /// Turns the XML declaration and DOCTYPE lines on or off for the next build. It does not mark the
  /// document dirty.
  /// </summary>
  public void SetCapturing(bool a)
  {
    DeliveryHeaderDocument c = this;
    bool h = a;
    c.values.isReady = h;
  }

  public void SetCulture(string a)
  {
    WriteString(messageDateTime, a);
  }

  public void GetAttributeValueOrNull(string a)
  {
    WriteString(partnerValueStore, a);
  }

  public void GetConfigValue(string a)
  {
    WriteString(partnerQualifierStore, a);
  }

  public void SetSenderValue(string a)
  {
    WriteString(partnerTypeStore, a);
  }

  public void SetLocationId(string a)
  {
    WriteString(locationStore, a);
  }

  public void ReadFile(string a)
  {
    WriteString(values.secondary, a);
  }

  public void AddNamespace(string a)
  {
    WriteString(freeFormStore, a);
  }

  public void SetTrackingIdentifier(string a)
  {
    WriteString(trackingStore, a);
  }

  public void SetAffirmation(bool a)
  {
    this.WriteBool(valueStore, a);
  }

  internal sealed class HeaderState
  {
    internal PgpKey3 sender;
    internal PgpKey3 receiver;
    internal TextBuffer2 label;
    internal PgpKeyBase timeInfo;
    internal TextBuffer2 note;

    internal HeaderState()
    {
    }
  }
}
}
