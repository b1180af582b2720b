using System;
using System.IO;

using MelmeTro.includes;

namespace QuadeRix;

public class FtpClientWrapper : IStatusNotifier , IDisposable
{
  private IRequestSink eventSink;
  internal sealed class ConnectionOptions
  {
    internal string Host;

    internal string Password;

    internal bool UseSsl;

    internal string Path;

    internal CertificateRecord Credentials;

    internal string Domain;

    internal string Label;

    internal byte[] Data;

    internal bool Enabled;

    internal string Filter;

    internal bool Verbose;

    internal ConnectionOptions()
    {
    }
  }
  private as4ProfileSettingsForm_rst.FormState state;

  public FtpClientWrapper()
      : this(null)
  {
  }

  public FtpClientWrapper(IRequestSink sink)
  {
    state = new ();
    state.Page = null;
    eventSink = null;
    eventSink = sink;
    try
    {
      state.Page = new XmlStreamWriter(this, this);
      state.Page.StringToString("\r\n");
      state.Page.AddSignedElementId("\t");
      state.Page.SetOutputPath("");
    }
    catch (ConnectionException)
    {
    }
  }

  public void Dispose()
  {
    if (state.Page == null)
      return;
    state.Page.Dispose();
    state.Page = null;
  }

  public void SetEventSinkTarget(IRequestSink sink)
  {
    eventSink = sink;
  }

  public string GetLine()
  {
    string messageString = state.Page.GetSigningCertificate() as string;
    return messageString;
  }

  public void SendLine(string value)
  {
    try
    {
      state.Page.StringToString(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string GetReply()
  {
    string body = state.Page.GetSigningCertificate2() as string;
    return body;
  }

  public void SetDirectory(string value)
  {
    try
    {
      state.Page.AddSignedElementId(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public byte[] ReadBytes()
  {
    byte[] contents = (byte[]) state.Page.IsDeliveryMode();
    return contents;
  }

  public string ReadAllText()
  {
    string headerString = state.Page.GetAttachments() as string;
    return headerString;
  }

  public void ChangeDirectory(string value)
  {
    try
    {
      state.Page.SetOutputPath(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void CloseConnection()
  {
    try
    {
      state.Page.CloseAllElements();
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public string ReadConfigValue(string name)
  {
    try
    {
      string returnString = ((SessionBase) state.Page).GetConfigValue(name) as string;
      return returnString;
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void Flush()
  {
    try
    {
      state.Page.ThrowPendingErrors();
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void Reconnect()
  {
    try
    {
      state.Page.Reset();
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void UploadStream(Stream stream)
  {
    try
    {
      state.Page.SetOutputSink((StreamWrapper) stream);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void StoreFile(string name, string value)
  {
    try
    {
      state.Page.WriteStartElement(name, value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void CopyFile(string name, string value, string extra)
  {
    try
    {
      state.Page.WriteAttributeString(name, value, extra);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void DeleteFile(string value)
  {
    try
    {
      state.Page.WriteCData(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void RemoveDirectory(string value)
  {
    try
    {
      state.Page.GetConfigValue(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void RenameFile(string name, string value, string extra)
  {
    try
    {
      state.Page.WriteElementString(name, value, extra);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void MakeDirectory(string value)
  {
    try
    {
      state.Page.WriteRaw(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void SetTransferMode(string value)
  {
    try
    {
      state.Page.ParseInt(value);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public void ListFiles(string value, bool first, bool second)
  {
    try
    {
      state.Page.WriteDeclaration(value, first, second);
    }
    catch (ConnectionException ex)
    {
      throw new ErrorCodeException(ex);
    }
  }

  public virtual void OnStatus(int code, string text)
  {
    eventSink?.OnNumericEvent(code, text);
  }
}
