using System;
using System.Collections;
using System.Data;

namespace QuadeRix;

public class ClientWrapper : ConnectionBase2 , IXmlEventSink, IDisposable
{
  private XmlParser parser;
  private MaskGenerationFunction.EventRouter router;

  public ClientWrapper()
      : this(null)
  {
  }

  public ClientWrapper(IConfigSink sink)
  {
    parser = null;
    router.A = null;
    router.A = sink;
    try
    {
      parser = new XmlParser(this, this);
      parser.SetBuildDom(true);
      parser.SetNormalizeNewlines(true);
      parser.SetValidateElements(true);
      parser.ValidateXPath("");
    }
    catch (ConnectionException)
    {
    }
  }

  public void Dispose()
  {
    if (parser == null)
      return;
    parser.Dispose();
    parser = null;
  }

  public void SetEventSink(IConfigSink sink)
  {
    router.A = sink;
  }

  public bool IsConnected()
  {
    bool enabled = parser.GetBuildDom();
    return enabled;
  }

  public void SetSecure(bool value)
  {
    try
    {
      parser.SetBuildDom(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string GetServerName()
  {
    string returnString = parser.GetNamespacePrefix() as string;
    return returnString;
  }

  public void SetHost(string value)
  {
    try
    {
      parser.SetNamespacePrefix(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string GetHost()
  {
    string version = parser.GetExtraWhitespace() as string;
    return version;
  }

  public void SetPath(string value)
  {
    try
    {
      parser.SetExtraWhitespace(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public bool IsReady()
  {
    bool normalizeEnabled = parser.GetNormalizeNewlines();
    return normalizeEnabled;
  }

  public void SetKeepAlive(bool value)
  {
    try
    {
      parser.SetNormalizeNewlines(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public int GetItemCount()
  {
    int recordCount = Pop3Connection.CountItems<ArrayList>(parser.GetNamespaces(), 768, '͌');
    return recordCount;
  }

  public string GetItemName(int index)
  {
    string returnString = ((XmlAttribute) ListItemGetter.x<ArrayList>(parser.GetNamespaces(), index, ' ', 17)).GetName() as string;
    return returnString;
  }

  public void SetItemValue(int index, string value)
  {
    try
    {
      ((XmlAttribute) ListItemGetter.x<ArrayList>(parser.GetNamespaces(), index, '̏', 830)).SetName(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string GetItemText(int index)
  {
    string xml = ((XmlAttribute) ListItemGetter.x<ArrayList>(parser.GetNamespaces(), index, '̑', 800)).GetValue() as string;
    return xml;
  }

  public void SetItemLabel(int index, string value)
  {
    try
    {
      ((XmlAttribute) ListItemGetter.x<ArrayList>(parser.GetNamespaces(), index, 'ú', 203)).SetValue(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public int GetPosition()
  {
    int groupCount = parser.GetPosition();
    return groupCount;
  }

  public bool HasData()
  {
    bool createSchema = parser.GetValidateElements();
    return createSchema;
  }

  public void SetVerbose(bool value)
  {
    try
    {
      parser.SetValidateElements(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public int GetCount()
  {
    int recordCount = Pop3Connection.CountItems<ArrayList>(parser.GetCurrentAttributes(), 1011, 'ο');
    return recordCount;
  }

  public string GetEntryId(int index)
  {
    string returnString = ((PropertyEntry) ListItemGetter.x<ArrayList>(parser.GetCurrentAttributes(), index, 'ǻ', 458)).GetKey() as string;
    return returnString;
  }

  public string GetEntryTitle(int index)
  {
    string returnString = ((PropertyEntry) ListItemGetter.x<ArrayList>(parser.GetCurrentAttributes(), index, 'ʌ', 701)).GetValue() as string;
    return returnString;
  }

  public string GetEntryBody(int index)
  {
    string returnString = ((PropertyEntry) ListItemGetter.x<ArrayList>(parser.GetCurrentAttributes(), index, 'ˁ', 752)).GetPrefix() as string;
    return returnString;
  }

  public string GetEntryTag(int index)
  {
    string xml = ((PropertyEntry) ListItemGetter.x<ArrayList>(parser.GetCurrentAttributes(), index, 'Ǯ', 479)).GetContent() as string;
    return xml;
  }

  public int GetEntryTotal()
  {
    int groupCount = Pop3Connection.CountItems<ArrayList>(parser.Ql(), 77, '\u0001');
    return groupCount;
  }

  public string GetRecordField(int index)
  {
    string returnString = ((XmlNode) ListItemGetter.x<ArrayList>(parser.Ql(), index, 'Ȝ', 557)).GetPrefix() as string;
    return returnString;
  }

  public string GetRecordValue(int index)
  {
    string elementName = ((XmlNode) ListItemGetter.x<ArrayList>(parser.Ql(), index, 'V', 103)).GetNamespace() as string;
    return elementName;
  }

  public string GetRecordLabel(int index)
  {
    string elementValue = ((XmlNode) ListItemGetter.x<ArrayList>(parser.Ql(), index, 'ˬ', 733)).GetLookupText() as string;
    return elementValue;
  }

  public string GetRecordNote(int index)
  {
    string xml = ((XmlNode) ListItemGetter.x<ArrayList>(parser.Ql(), index, 'ɬ', 605)).GetTextContent() as string;
    return xml;
  }

  public string GetDefaultTitle()
  {
    string returnString = parser.GetNodeLocalName() as string;
    return returnString;
  }

  public string GetDefaultBody()
  {
    string returnString = parser.GetNodeNamespace() as string;
    return returnString;
  }

  public string GetDefaultTag()
  {
    string prefix = parser.GetParentPrefix() as string;
    return prefix;
  }

  public string GetDefaultId()
  {
    string url = parser.GetLocalValue() as string;
    return url;
  }

  public void AddItem(string value)
  {
    try
    {
      parser.ValidateXPath(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string GetDefaultName()
  {
    string queryString = parser.GetNodeKey() as string;
    return queryString;
  }

  public string GetDefaultValue()
  {
    string nodeValue = parser.GetNodeValue() as string;
    return nodeValue;
  }

  public string GetDefaultNote()
  {
    string xmlString = parser.GetNodeTextCache() as string;
    return xmlString;
  }

  public string FindItem(string name)
  {
    try
    {
      string returnString = parser.GetAttributeValueOrNull(name) as string;
      return returnString;
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string ResolveItem(string name)
  {
    try
    {
      string returnString = parser.b(name) as string;
      return returnString;
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void ClearItems()
  {
    try
    {
      parser.Complete();
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public bool RemoveItem(string name)
  {
    try
    {
      bool returnValue = parser.HasAttribute(name);
      return returnValue;
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  // whether the node at path is one that step (e.g. "book[@lang='en']") selects, as the parser tests the root
  public bool SelectsItem(string path, string step)
  {
    return parser.FindNode(path).SelectNodeCore(new StringTokenizer2(step, "/"), true) != null;
  }

  public void SetItemName(string value)
  {
    try
    {
      parser.AppendXPath(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void InsertItem(string value)
  {
    try
    {
      parser.ParseXmlString(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void SetDefaultName(string value)
  {
    try
    {
      parser.ReadFile(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void Reset()
  {
    try
    {
      parser.ResetParser();
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void ApplyFilter(string value)
  {
    try
    {
      parser.ReadDocumentTree(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public virtual void OnBinary(byte[] data)
  {
    router.A?.OnBinaryData(data);
  }

  public virtual void OnText(string text)
  {
    router.A?.OnTextReceived(text);
  }

  public virtual void OnTransferBegin(string name, string source, string target, bool flag)
  {
    router.A?.OnTransferStart(name, source, target, flag);
  }

  public virtual void OnNoticeText(string text)
  {
    router.A?.OnNotice(text);
  }

  public virtual void OnStatusCode(int code, string text)
  {
    router.A?.OnNumericStatus(code, text);
  }

  public virtual void OnMultiLine(string name, string[] lines)
  {
    router.A?.OnLines(name, lines);
  }

  public virtual void OnWarningText(string text)
  {
    router.A?.OnWarning(text);
  }

  public virtual void OnInfoText(string text)
  {
    router.A?.OnInfo(text);
  }

  public virtual void OnDebugText(string text)
  {
    router.A?.OnDebug(text);
  }

  public virtual void OnHeaderLine(string name, string value)
  {
    router.A?.OnHeader(name, value);
  }

  public virtual void OnTransferDone(string name, string source, string target, bool flag)
  {
    router.A?.OnTransferEnd(name, source, target, flag);
  }

  public virtual void OnNamedText(string name, string value)
  {
    router.A?.OnNamedValue(name, value);
  }

  // The parser's events, each passed to the event method that reports it.
  void IXmlEventSink.uf(byte[] text) { OnBinary(text); }
  void IXmlEventSink.uV(string text) { OnText(text); }
  void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnTransferBegin(namespaceUri, localName, qualifiedName, isEmpty); }
  void IXmlEventSink.uZ(string prefix) { OnNoticeText(prefix); }
  void IXmlEventSink.O(int code, string description) { OnStatusCode(code, description); }
  void IXmlEventSink.M(string entity, string[] value) { OnMultiLine(entity, value); }
  void IXmlEventSink.Qi(string text) { OnWarningText(text); }
  void IXmlEventSink.Qu(string text) { OnInfoText(text); }
  void IXmlEventSink.QQ(string text) { OnDebugText(text); }
  void IXmlEventSink.e(string sectionId, string text) { OnHeaderLine(sectionId, text); }
  void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnTransferDone(namespaceUri, localName, qualifiedName, isEmpty); }
  void IXmlEventSink.g(string prefix, string uri) { OnNamedText(prefix, uri); }

  internal static bool IsDataRowNull<T0, T1>(T1 row, T0 columnName, int key, int seed)
      where T0 : class
      where T1 : DataRow
  {
    return row.IsNull((string) (object) columnName);
  }
}
