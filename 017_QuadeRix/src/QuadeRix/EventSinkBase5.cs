using System;
using System.Runtime.InteropServices;

namespace QuadeRix;

internal abstract class EventSinkBase5 : IConfigSink
{
  public virtual void OnBinaryData(byte[] data)
  {
  }

  public virtual void OnTextReceived(string text)
  {
  }

  public virtual void OnTransferStart(string name, string source, string target, bool flag)
  {
  }

  public virtual void OnNotice(string text)
  {
  }

  public virtual void OnNumericStatus(int code, string text)
  {
  }

  public virtual void OnLines(string name, string[] lines)
  {
  }

  public virtual void OnWarning(string text)
  {
  }

  public virtual void OnInfo(string text)
  {
  }

  public virtual void OnDebug(string text)
  {
  }

  public virtual void OnHeader(string name, string value)
  {
  }

  public virtual void OnTransferEnd(string name, string source, string target, bool flag)
  {
  }

  public virtual void OnNamedValue(string name, string value)
  {
  }

  protected EventSinkBase5()
  {
  }

  internal static nint DerefHandle<T0>(T0 provider, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.SMIMECryptProv
  {
    return provider.Deref();
  }

  [StructLayout(LayoutKind.Auto)]
  internal struct SessionState2
  {
    internal ElementList ReadHandle;
    internal ElementList WriteHandle;
    internal TextBuffer2 State;
  }
}
