namespace QuadeRix
{
  /// <summary>
  /// Implements every IAuditSink callback as an empty virtual method, so a subclass overrides only
  /// the callbacks it needs and the others do nothing.
  /// </summary>
  internal abstract class ConnectionHandlerBase : IAuditSink
  {
    public virtual void OnStatement(string statement){}

    public virtual void OnCatalog(string catalog){}

    public virtual void OnMessage(int code, string message){}

    public virtual void OnNameValue(string name, string value){}

    /// <summary>
    /// By default, nothing writes to the cancel array, so it stays unchanged unless an override
    /// sets it.
    /// </summary>
    public virtual void OnBinaryData(byte[] data, string name, string fileName, string contentType, bool [] cancel){}

    public virtual void OnNotice(string notice){}

    public virtual void OnAttributeSet(string name, string value){}

    public virtual void OnDebug(string message){}
  }
}
