/*
 * Wraps an XmlEngine that reports parse events back to this object, which relays each one to an
 * optional IEXMLpEvents sink. The constructor configures indenting, DOM building, whitespace
 * preservation and an empty XPath. Callers pass text through LoadXml, run Process, and then read
 * results by node index or by XPath. ProviderExceptions from the wrapped engine calls are rethrown
 * as BribeNexException.
 */
namespace nsoftware.BribeNex {
using System;
using App.Archiving;

  internal class XmlParser : IEventListener, IDisposable{
	public XmlParser() : this((IEXMLpEvents)null) {
	}
    private XmlEngine engine = null;

    private IEXMLpEvents events = null;

    public XmlParser(IEXMLpEvents bribenex) {
      events = bribenex;
      try {
        // The engine takes this object for both of its listener arguments. The setup calls run in
        // order and stop at the first ProviderException, which is swallowed, so engine can be null
        // or partly configured afterwards.
        engine = new XmlEngine(this, this);
        engine.SetIndent(true);
        engine.SetBuildDom(true);
        engine.SetPreserveWhitespace(true);
        engine.SetXPath("");
      }
      catch (ProviderException ex) {}
    }

    /// <summary>
    /// Setting engine to null makes a second Dispose do nothing, while the other members then throw
    /// NullReferenceException.
    /// </summary>
    public void Dispose() {
      if (engine != null) {
        engine.Close();
        engine = null;
      }
    }

    public void SetIndent(bool value) {
      try {
        engine.SetIndent(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexException(ex);
      }
    }

    /// <summary>
    /// Node accessors go straight to the engine's node list, so an index outside 0..Count-1 throws
    /// from the list, not as BribeNexException.
    /// </summary>
    public int GetCount() {
      int i = engine.GetNodes().Count;
      return i;
    }

    public string GetNodeName(int index) {
      string str = ((IXmlNode)engine.GetNodes()[index]).GetName();
      return str;
    }

    public string GetNodeValue(int index) {
      string str = ((IXmlNode)engine.GetNodes()[index]).GetValue();
      return str;
    }

    public string GetNodeText(int index) {
      string str = ((IXmlNode)engine.GetNodes()[index]).GetText();
      return str;
    }

    public string QueryXPath(string value) {
      try {
        return engine.EvaluateXPath(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexException(ex);
      }
    }

    public string GetAttribute(string value) {
      try {
        return engine.ApplyConfigString(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexException(ex);
      }
    }

    public void LoadXml(string value) {
      try {
        // Hands the text to the engine through SetInput; engine.Parse runs only in Process.
        engine.SetInput(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexException(ex);
      }
    }

    public void Process() {
      try {
        engine.Parse();
      }
      catch (ProviderException ex) {
        throw new BribeNexException(ex);
      }
    }

    /// <summary>
    /// Each engine callback forwards its arguments unchanged when a sink was given and is dropped
    /// otherwise. All callbacks are virtual, so a subclass can intercept them.
    /// </summary>
    virtual public void OnBinary(byte[] datablock) {
      if (events != null) events.OnBinary(datablock);
    }

    /// <summary>
    /// Callback and sink names differ, so trace by the code: OnFile reaches the sink's OnError,
    /// OnError reaches OnEnd, and OnClose reaches OnLine.
    /// </summary>
    virtual public void OnFile(string data) {
      if (events != null) events.OnError(data);
    }

    virtual public void OnRecord(string name, string id, string systemid, bool hasexternalsubset) {
      if (events != null) events.OnHeader(name, id, systemid, hasexternalsubset);
    }

    virtual public void OnOpen(string doctype) {
      if (events != null) events.OnConnect(doctype);
    }

    virtual public void OnStatus(int code, string description) {
      if (events != null) events.OnResponse(code, description);
    }

    virtual public void OnHeaders(string version, string[] externalentities) {
      if (events != null) events.OnItems(version, externalentities);
    }

    virtual public void OnClose(string data) {
      if (events != null) events.OnLine(data);
    }

    virtual public void OnWarning(string data) {
      if (events != null) events.OnRead(data);
    }

    virtual public void OnError(string data) {
      if (events != null) events.OnEnd(data);
    }

    virtual public void OnMessage(string target, string data) {
      if (events != null) events.OnReadDetail(target, data);
    }

    virtual public void OnEntry(string name, string publicid, string systemid, bool hasdefaultvalue) {
      if (events != null) events.OnCookie(name, publicid, systemid, hasdefaultvalue);
    }

    virtual public void OnNotice(string notationname, string data) {
      if (events != null) events.OnEndDetail(notationname, data);
    }
  }

}
