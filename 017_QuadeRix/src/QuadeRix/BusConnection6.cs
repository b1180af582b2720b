 /*
  * Wraps one GisbRequestHandler, kept in a RenderState, behind a flat facade: item calls go to the
  * handler's payload list through static generic helpers, payload and stream calls go to its EDI
  * message object, and the remaining properties and actions go to handler methods whose names
  * often differ from the facade's. The constructor builds the handler and seeds its fields, and
  * Dispose releases it and sets State to null. No other member checks State for null, so none of
  * them may be called after Dispose or after a failed construction. Two abstract bases follow: one
  * that only adds a protected constructor, and an event sink with empty virtual callbacks.
  */
 namespace QuadeRix {
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Adds nothing to BusEndpoint; the protected constructor means only subclasses can create
/// instances.
/// </summary>
internal abstract class ConnectionBase3 : BusEndpoint {
  protected ConnectionBase3() {}
}

internal class BusConnection6 : BusComponent, IDisposable {
  /// <summary>
  /// Set by the constructor and replaced by SetBaseConnection; changing it does not recreate or
  /// notify the handler.
  /// </summary>
  private BusEndpoint endpoint;
  /// <summary>
  /// The handler lives in renderState.State, and every forwarding member reads it from there;
  /// Dispose clears it.
  /// </summary>
  private ReceiverBase.RenderState renderState;
  /// <summary>
  /// The cast to BusEndpoint makes the call chain to the other constructor, so a parameterless
  /// instance starts with a null endpoint.
  /// </summary>
  public BusConnection6() : this((BusEndpoint)null) {}
  public BusConnection6(BusEndpoint a) {
    renderState = new ReceiverBase.RenderState();
    // State is set to null before the try so that a failing handler constructor leaves a defined
    // null, which Dispose then skips.
    renderState.State = null;
    endpoint = null;
    endpoint = a;
    try {
      // The handler receives this instance twice, as both of its constructor arguments.
      renderState.State = new GisbRequestHandler(this, this);
      // Seeds the handler's writable fields with empty strings and sets status to "ok". If one of
      // these calls throws ConnectionException, the catch below swallows it, and the fields after
      // it keep whatever the handler started with.
      renderState.State.SetLogDirectory("");
      renderState.State.WriteString("");
      renderState.State.SetSecuritySelection("");
      renderState.State.SetRequestMessage("");
      renderState.State.SetStatus("ok");
      renderState.State.AddSignedElementId("");
      renderState.State.SetTransactionId("");
    } catch (ConnectionException) {
    }
  }
  public void Dispose() {
    // The null check lets Dispose be called more than once. A second call, or a call after the
    // handler failed to construct, does nothing.
    if (renderState.State == null) {
      return;
    }
    renderState.State.Dispose();
    renderState.State = null;
  }
  public void SetBaseConnection(BusEndpoint a) {
    endpoint = a;
  }
  public void RemoveItem(int a) {
    // Indices used here and by the item getters and setters refer to positions in the handler's
    // payload list.
    BusException.RemoveItemAt<ArrayList>(renderState.State.GetPayloadList(), a, 'ɫ', 'ȭ');
  }
  public void ClearItems() {
    ListClearer.ClearList<ArrayList>(renderState.State.GetPayloadList(), 'a', '2');
  }
  public void AddNewItem() {
    // AddNewItem appends a DataValue made with its parameterless constructor, while AddItem uses
    // the two-string constructor. Every item accessor casts entries back to DataValue, so the list
    // must hold only DataValue objects.
    SessionHandler.CollectState<ArrayList, object>(renderState.State.GetPayloadList(), new DataValue(), 281, 380);
  }
  public void AddItem(string a, string b) {
    SessionHandler.CollectState<ArrayList, object>(renderState.State.GetPayloadList(), new DataValue(a, b), 266, 367);
  }
  public int GetCount() {
    int d = Pop3Connection.CountItems<ArrayList>(renderState.State.GetPayloadList(), 30, 'R');
    return d;
  }
  public string GetItemText(int a) {
    // Reads GetLookupText, while SetItemText writes through SetValue. The name pair uses
    // GetDotNetLabelText and SetStoredValue in the same way.
    string b = ((DataValue)ListItemGetter.GetItem<ArrayList>(renderState.State.GetPayloadList(), a, 'ϣ', 978)).GetLookupText();
    return b;
  }
  public void SetItemText(int a, string b) {
    // Only the item setters wrap ConnectionException in MelmeTroErrorException. The item getters
    // let it pass through unchanged.
    try {
      ((DataValue)ListItemGetter.GetItem<ArrayList>(renderState.State.GetPayloadList(), a, 'Ϝ', 1005)).SetValue(b);
    } catch (ConnectionException d) {
      // This same wrapping pattern repeats in every setter and action below: a ConnectionException
      // from the handler reaches the caller only as MelmeTroErrorException, with the original
      // passed to its constructor. Other exception types are not caught.
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetItemName(int a) {
    string b = ((DataValue)ListItemGetter.GetItem<ArrayList>(renderState.State.GetPayloadList(), a, '˓', 738)).GetDotNetLabelText();
    return b;
  }
  public void SetItemName(int a, string b) {
    try {
      ((DataValue)ListItemGetter.GetItem<ArrayList>(renderState.State.GetPayloadList(), a, '\u0007', 54)).SetStoredValue(b);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetDescription() {
    string b = renderState.State.GetAttachments();
    return b;
  }
  public string GetLabel() {
    string b = renderState.State.GetToId();
    return b;
  }
  public string GetTitle() {
    string b = renderState.State.HasValidHeader();
    return b;
  }
  public string GetKind() {
    string b = renderState.State.IsDeliveryMode();
    return b;
  }
  public byte[] GetPayload() {
    // The message's payload is returned with an explicit cast, so a non-byte[] value would throw
    // InvalidCastException here.
    object a = renderState.State.GetEdiMessage().GetPayload();
    return (byte[])a;
  }
  public void SetPayload(byte[] a) {
    try {
      // A non-null array goes through SinkBase.CloneObject before it is stored. A null array skips
      // the helper and is passed on as null.
      renderState.State.GetEdiMessage().SetPayload(a != null ? (byte[])SinkBase.CloneObject<Array>(a, 572, 'ȱ') : null);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public void WriteBytes(byte[] a, int b, int c) {
    try {
      // SetPayload, WriteBytes and WriteText all end in the same message SetPayload call. They
      // differ only in how the bytes are built: here the helper receives the array, offset and
      // count together.
      renderState.State.GetEdiMessage().SetPayload(EncodingHelper.SliceBytes(a, b, c));
    } catch (ConnectionException e) {
      object f = e;
      throw new MelmeTroErrorException((ConnectionException)f);
    }
  }
  public void WriteText(string a) {
    try {
      // The string is turned into bytes by EncodingHelper.EncodeDefault before storage. ReadText
      // and ReadAllChars read back through the message's own methods.
      renderState.State.GetEdiMessage().SetPayload(EncodingHelper.EncodeDefault(a));
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string ReadText() {
    string b = renderState.State.GetEdiMessage().ReadText();
    return b;
  }
  public void SetName(string a) {
    try {
      renderState.State.GetEdiMessage().SetName(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetAlias() {
    string b = renderState.State.GetEdiMessage().GetAlias();
    return b;
  }
  public void SetAlias(string a) {
    try {
      renderState.State.GetEdiMessage().SetAlias(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public Stream OpenStream() {
    object a = renderState.State.GetEdiMessage().OpenStream();
    return (Stream)a;
  }
  public void WriteStream(Stream a) {
    try {
      // The cast requires the argument to be a StreamWrapper. Any other Stream throws
      // InvalidCastException before the handler is reached, so it is not wrapped in
      // MelmeTroErrorException. ReplaceStream has the same requirement.
      renderState.State.GetEdiMessage().WriteStream((StreamWrapper)a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string ReadAllChars() {
    string b = renderState.State.GetEdiMessage().ReadAllChars();
    return b;
  }
  public void SetTag(string a) {
    try {
      renderState.State.GetEdiMessage().SetTag(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public Stream ReadStream() {
    object a = renderState.State.GetEdiMessage().ReadStream();
    return (Stream)a;
  }
  public void ReplaceStream(Stream a) {
    try {
      renderState.State.GetEdiMessage().ReplaceStream((StreamWrapper)a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetUrl() {
    // Several getters and setters here use unrelated handler methods. GetPath reads
    // GetResponseFileName while SetPath writes SetLogDirectory; the TypeName, Version and Scope
    // pairs are mismatched the same way. A value that was set is therefore not shown to come back
    // from the matching getter.
    string b = renderState.State.GetEncryptionType();
    return b;
  }
  public string GetPath() {
    string b = renderState.State.GetResponseFileName();
    return b;
  }
  public void SetPath(string a) {
    try {
      renderState.State.SetLogDirectory(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetOwner() {
    string b = renderState.State.GetLogWriterText();
    return b;
  }
  public string GetTypeName() {
    string b = renderState.State.GetPgpStatus();
    return b;
  }
  public void SetTypeName(string a) {
    try {
      renderState.State.WriteString(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetVersion() {
    string b = renderState.State.GetHashAlgorithm();
    return b;
  }
  public void SetVersion(string a) {
    try {
      renderState.State.SetSecuritySelection(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetSignature() {
    string b = renderState.State.GetReceiptReportType();
    return b;
  }
  public byte[] GetHash() {
    // GetHash, SetHash, WriteHash and SetEncoded all act on the handler's request bytes; the three
    // writers differ only in how they build the array.
    object a = renderState.State.GetRequestBytes();
    return (byte[])a;
  }
  public void SetHash(byte[] a) {
    try {
      renderState.State.SetRequestBytes(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public void WriteHash(byte[] a, int b, int c) {
    try {
      renderState.State.SetRequestBytes(EncodingHelper.SliceBytes(a, b, c));
    } catch (ConnectionException e) {
      object f = e;
      throw new MelmeTroErrorException((ConnectionException)f);
    }
  }
  public void SetEncoded(string a) {
    try {
      renderState.State.SetRequestBytes(EncodingHelper.EncodeDefault(a));
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetChecksum() {
    // Checksum and Locale are symmetric pairs over RequestMessage and Status. The constructor
    // seeded these with an empty string and "ok".
    string b = renderState.State.GetRequestMessage();
    return b;
  }
  public void SetChecksum(string a) {
    try {
      renderState.State.SetRequestMessage(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetLocale() {
    string b = renderState.State.GetStatus();
    return b;
  }
  public void SetLocale(string a) {
    try {
      renderState.State.SetStatus(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public byte[] GetBlob() {
    object a = renderState.State.GetSigningCertificate2();
    return (byte[])a;
  }
  public string GetRegion() {
    string b = renderState.State.GetResponseText();
    return b;
  }
  public string GetScope() {
    string b = renderState.State.GetServerName();
    return b;
  }
  public void SetScope(string a) {
    try {
      renderState.State.AddSignedElementId(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string GetStatus() {
    string b = renderState.State.GetSignature();
    return b;
  }
  public string GetMode() {
    string b = renderState.State.GetTransactionId();
    return b;
  }
  public void SetMode(string a) {
    try {
      renderState.State.SetTransactionId(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public string LookupValue(string a) {
    string b;
    try {
      // This is the only getter that wraps ConnectionException, since the key is handed to the
      // handler for lookup.
      b = renderState.State.GetConfigValue(a);
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
    return b;
  }
  public void Flush() {
    try {
      // Flush, Refresh, Rollback, Connect, Disconnect, Begin and End each forward to one handler
      // step, in order FinalizeResponse, ParseMimePayload, ProcessMessage, ExecuteRequest,
      // ReadRequest, ResetState and SendResponse. This class enforces no order among them.
      renderState.State.FinalizeResponse();
    } catch (ConnectionException d) {
      object c = d;
      // The "as" conversion here and the direct cast elsewhere yield the same reference, because
      // the object is always the caught ConnectionException.
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void Refresh() {
    try {
      renderState.State.ParseMimePayload();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void Rollback() {
    try {
      renderState.State.ProcessMessage();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void Connect() {
    try {
      renderState.State.ExecuteRequest();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void Disconnect() {
    try {
      renderState.State.ReadRequest();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void Begin() {
    try {
      renderState.State.ResetState();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException(c as ConnectionException);
    }
  }
  public void End() {
    try {
      renderState.State.SendResponse();
    } catch (ConnectionException d) {
      object c = d;
      throw new MelmeTroErrorException((ConnectionException)c);
    }
  }
  public void Bind(string a, string b) {
    try {
      // Both strings are passed to the handler unchanged and in the same order.
      renderState.State.SetPgpParameter(a, b);
    } catch (ConnectionException e) {
      object d = e;
      throw new MelmeTroErrorException(d as ConnectionException);
    }
  }
}

/// <summary>
/// Implements IRouteEventSink with empty virtual callbacks, so a subclass overrides only the events
/// it handles, and the rest are ignored.
/// </summary>
internal abstract class BusMessageHandler2 : IRouteEventSink {
  public virtual void OnItemChanged(int a, string d) {}
  public virtual void OnItemAdded(int a, string b) {}
  public virtual void OnItemRemoved(int a) {}
  public virtual void OnItemUpdated(int a, string b) {}
  public virtual void OnNameChanged(string a, string b) {}
  public virtual void OnRecordReceived(string a, string b, string c, string d, string e, bool f) {}
  public virtual void OnFileReceived(byte[] a, string b, string c, string d, bool[] e) {}
  public virtual void OnMessage(string a) {}
  public virtual void OnStatus(int a) {}
  public virtual void OnDataReceived(int a, long b, int c, byte[] d) {}
  /// <summary>
  /// Protected, so the sink can be created only through a subclass.
  /// </summary>
  protected BusMessageHandler2() {}
}
}
