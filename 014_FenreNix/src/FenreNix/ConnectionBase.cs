/*
 * Holds shared line-ending constants and byte arrays, detects the Mono runtime once in the static
 * constructor, and gives each instance a synchronization root, a mode and charset setting, and two
 * error slots. SetException records errors under the sync root, keeping the first one.
 * ThrowPending rethrows a recorded error and then clears it. Named settings are read or written
 * through GetConfigValue. SocketConnection adds socket state and a dispose pattern that routes to
 * the virtual Release.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FenreNix
{
  internal class ConnectionBase
  {
    public const int SuccessCode = 0;
    public const int ErrorCode508 = 508;
    public const int ErrorCode201 = 201;
    public const int ErrorCode202 = 202;
    public const int ErrorCode285 = 285;
    public const int ErrorCode301 = 301;
    public const int ErrorCode303 = 303;
    public const int ErrorCode304 = 304;
    public const int ErrorCode305 = 305;
    public const int ErrorCode306 = 306;
    public const int ErrorCode699 = 699;
    public const int ErrorCode700 = 700;
    public const int ErrorCode702 = 702;
    public const int NoValue = -1;
    protected internal const int MaxBufferSize = 65536;
    public const string EmptyString = "";
    public const int CarriageReturnCode = 13;
    public const int LineFeedCode = 10;
    public const string CarriageReturnText = "\r";
    public const string LineFeedText = "\n";
    public const string NewlineText = "\r\n";
    public const string ColonText = ":";
    public const int ModeOne = 1;
    public const int ModeTwo = 2;
    public const int ModeThree = 3;
    public const int ModeZero = 0;
    public const int ModeOneAlt = 1;
    public const int ModeTwoAlt = 2;
    public const int ModeThreeAlt = 3;
    public const int ModeZeroAlt = 0;
    public const int ModeOneBis = 1;
    public const int ModeTwoBis = 2;
    public const int ModeThreeBis = 3;
    public const int ModeZeroBis = 0;

    protected static bool isMono;
    public static byte[] emptyBytes;
    public static char[] emptyChars;
    public static byte[] crBytes;
    public static byte[] lfBytes;
    public static byte[] crlfBytes;
    public static byte[] newlineBytes;
    public static string newline;
    public static byte[] newlineUtf;
    public static string backslash;
    /// <summary>
    /// This starts true, becomes false on Mono, and can be changed later through the
    /// UsePlatformSecurityAPI and UseManagedSecurityAPI config entries.
    /// </summary>
    public static bool useManagedSecurity;
    public static bool platformFlag;

    internal int pendingCode;
    internal TextBuilder requestInfo;
    internal TextBuilder responseInfo;
    internal string currentLine;
    internal int readOffset;
    internal bool isEnabled;
    internal IBusMessageSink sourceStream;
    internal bool isClosed;

    public static bool IsMono()
    {
      return isMono;
    }

    /// <summary>
    /// newlineBytes holds CR LF twice (13, 10, 13, 10), while crlfBytes holds it once.
    /// </summary>
    static ConnectionBase()
    {
      isMono = false;
      emptyBytes = new byte[0];
      emptyChars = new char[0];
      crBytes = new byte[1];
      lfBytes = new byte[1];
      crlfBytes = new byte[2];
      newlineBytes = new byte[4];
      useManagedSecurity = true;
      platformFlag = false;
      crBytes[0] = CarriageReturnCode;
      lfBytes[0] = LineFeedCode;
      crlfBytes[0] = CarriageReturnCode;
      crlfBytes[1] = LineFeedCode;
      newlineBytes[0] = CarriageReturnCode;
      newlineBytes[1] = LineFeedCode;
      newlineBytes[2] = CarriageReturnCode;
      newlineBytes[3] = LineFeedCode;
      newline = NewlineText;
      newlineUtf = PemConverter.EncodeDefault(newline);
      backslash = "\\";
      // Any exception here is caught and discarded, so static initialization always goes on to the
      // Mono check.
      try
      {
        ExceptionSwallower.Invoke<string>("", '\u032F', '\u0354');
      }
      catch (Exception)
      {
      }
      // A non-null result from the lookup for "Mono.Runtime" marks the runtime as Mono and turns
      // off managed security.
      if ((object)CollectionHelper.FindType<string>("Mono.Runtime", '\u02E7', 682) != null)
      {
        isMono = true;
        useManagedSecurity = false;
      }
    }

    public bool ownsHandle = false;
    protected internal EncodingSettings flags = new EncodingSettings(false);
    protected internal CodecException lastError = null;
    protected internal CodecException pendingError = null;
    protected internal bool disposed = false;
    protected internal object syncRoot = null;

    /// <summary>
    /// A null root makes the constructor throw CodecException 202. The initial mode comes from
    /// GetCodePage.
    /// </summary>
    protected internal ConnectionBase(object root)
    {
      SetSyncRoot(root);
      SetFlags(GetCodePage());
    }

    public object GetSyncRoot()
    {
      return syncRoot;
    }

    public void SetSyncRoot(object root)
    {
      if (root == null)
        throw new CodecException(202, "Synchronization object cannot be null.");
      syncRoot = root;
    }

    /// <summary>
    /// Returns 1 when the default encoding's code page is 932 and 0 otherwise. The constructor uses
    /// the result as the starting mode.
    /// </summary>
    protected internal virtual int GetCodePage()
    {
      if (PrivateKeyAttributes.GetCodePage<Encoding>(PemConverter.GetDefaultEncoding(), '\u0254', 638) == 932)
        return 1;
      return 0;
    }

    public virtual void SetBlocking(bool blocking)
    {
    }

    public virtual void SetFlags(int mode)
    {
      flags.SetMode(mode);
    }

    /// <summary>
    /// Returns the mode stored by SetFlags, not a count.
    /// </summary>
    public virtual int GetCount()
    {
      return flags.GetMode();
    }

    public virtual void SetText(string charset)
    {
      flags.SetCharset(charset);
    }

    public virtual string GetText()
    {
      return flags.GetCharset() as string;
    }

    /// <summary>
    /// The sync root is copied to a local so that the closing call in the finally gets the same
    /// object as the opening call. A null error clears lastError. Otherwise an error is stored only
    /// when none is held, so the first one wins. An error that is not a CodecException is wrapped
    /// in one.
    /// </summary>
    public virtual void SetException(Exception error)
    {
      object root;
      CertificateStore4.SynchronizedRun<object>(root = syncRoot, 101, 'x');
      try
      {
        if (error == null)
          lastError = null;
        else if (lastError == null)
          lastError = error is CodecException ? (CodecException)error : new CodecException(error);
      }
      finally
      {
        CertificateStore4.SynchronizedRun<object>(root, 39, '9');
      }
    }

    protected internal CodecException GetLastError()
    {
      return lastError;
    }

    /// <summary>
    /// lastError is checked first. Each finally clears its field before the exception leaves, so
    /// every stored error is thrown once. If both slots are set, the first call throws lastError
    /// and a second call throws pendingError.
    /// </summary>
    protected internal void ThrowPending()
    {
      object root;
      CertificateStore4.SynchronizedRun<object>(root = syncRoot, 576, '\u025D');
      try
      {
        if (lastError != null)
        {
          try
          {
            throw lastError;
          }
          finally
          {
            lastError = null;
          }
        }
        if (pendingError != null)
        {
          try
          {
            throw pendingError;
          }
          finally
          {
            pendingError = null;
          }
        }
      }
      finally
      {
        CertificateStore4.SynchronizedRun<object>(root, 888, '\u0366');
      }
    }

    /// <summary>
    /// This overwrites pendingError directly, without taking the sync root.
    /// </summary>
    public void SetPendingError(CodecException error)
    {
      pendingError = error;
    }

    /// <summary>
    /// When entry.GetFlag() is true, the current value is returned as text. Otherwise the entry's
    /// value is stored and "" is returned. The UseManagedSecurityAPI entry is the inverse of
    /// useManagedSecurity, so setting it to true stores false. "charset" and "encoding" share one
    /// setting. An unrecognised key throws CodecException 202.
    /// </summary>
    protected internal virtual string GetConfigValue(ConfigEntry entry)
    {
      if (entry.Matches("UsePlatformSecurityAPI"))
      {
        if (entry.GetFlag())
          return EntryContext.Concat<object, object>("", useManagedSecurity, 495, 450);
        useManagedSecurity = entry.ParseBool();
      }
      else if (entry.Matches("UseManagedSecurityAPI"))
      {
        if (entry.GetFlag())
          return EntryContext.Concat<object, object>("", !useManagedSecurity, 591, 610);
        useManagedSecurity = !entry.ParseBool();
      }
      else if (entry.Matches("charset") || entry.Matches("encoding"))
      {
        if (entry.GetFlag())
          return GetText();
        SetText(entry.GetValueText());
      }
      else if (entry.Matches("charsetmode"))
      {
        if (entry.GetFlag())
          return EntryContext.Concat<object, object>("", GetCount(), 771, 814);
        SetFlags(entry.ParseInt());
      }
      else
      {
        throw new CodecException(202, "Unknown config property name \"" + entry.GetKey() + "\".");
      }
      return "";
    }

    public string GetConfig(string setting)
    {
      return GetConfigValue(new ConfigEntry(setting));
    }

    /// <summary>
    /// A null error is reported as code 0 with "OK", which matches SuccessCode.
    /// </summary>
    public void ReportError(CodecException error)
    {
      if (error != null)
        OnError(error.GetCode(), error.GetDescription());
      else
        OnError(0, "OK");
    }

    public virtual void OnError(int code, string description)
    {
    }

    public int ParseInt(string text)
    {
      return ConfigurationRecord.GetHeaderIndex<string>(text, 37, 47);
    }

    public virtual int CompareStrings(string first, string second)
    {
      return PkcsSequence.CompareStrings<string, string>(first, second, '\u02AE', 652);
    }

    public virtual int CompareCulture(string first, string second)
    {
      return SignerInfoHandler.NormalizeText<string>(first, 229, 191).CompareTo(SignerInfoHandler.NormalizeText<string>(second, 339, 265));
    }

    /// <summary>
    /// Each string is cut to a prefix whose length comes from ClampToLimit, and the prefixes are
    /// compared with string.CompareTo, which is culture-sensitive.
    /// </summary>
    public virtual int CompareStringsLength(string first, string second, int length)
    {
      int firstLength = DecryptStream.ClampToLimit(ConfigurationRecord.GetHeaderIndex<string>(first, 832, 842), length, '\u0242', 599);
      int secondLength = DecryptStream.ClampToLimit(ConfigurationRecord.GetHeaderIndex<string>(second, 790, 796), length, '\u02E5', 752);
      return PemConverter.SubstringRange(first, 0, firstLength).CompareTo(PemConverter.SubstringRange(second, 0, secondLength));
    }

    /// <summary>
    /// A leading '-' or '+' is skipped, and the digit scan stops at the first non-digit. start then
    /// steps back over a '-' so the sign reaches int.Parse, while '+' never does. For "-42abc" the
    /// scan ends at index 3 and the range from 0 to 3 is parsed, giving -42. Input such as "-"
    /// alone, or a value too large for int, makes Parse throw, and 0 is returned.
    /// </summary>
    public int TryParseInt(string text)
    {
      if (text == null || ConfigurationRecord.GetHeaderIndex<string>(text, 272, 282) == 0)
        return 0;

      int start = 0;
      if ('-' == ByteSink.CharAt<string>(text, 0, 937, '\u03A2'))
        start++;
      else if ('+' == ByteSink.CharAt<string>(text, 0, 497, '\u01FA'))
        start++;

      int end = start;
      while (end < ConfigurationRecord.GetHeaderIndex<string>(text, 925, 919))
      {
        if (ByteSink.CharAt<string>(text, end, 277, '\u011E') < '0' || ByteSink.CharAt<string>(text, end, 317, '\u0136') > '9')
          break;
        end++;
      }

      try
      {
        if ('-' == ByteSink.CharAt<string>(text, 0, 933, '\u03AE'))
          start--;
        return int.Parse(PemConverter.SubstringRange(text, start, end));
      }
      catch (Exception)
      {
        return 0;
      }
    }

    public int ParseIntSafe(string text)
    {
      return this.TryParseInt(text);
    }

    /// <summary>
    /// Booleans become "1" or "0", not "True" or "False".
    /// </summary>
    public static string BoolToString(bool value)
    {
      return value ? "1" : "0";
    }

    public static string IntToString(int value)
    {
      return EntryContext.Concat<object, object>("", value, 165, 136);
    }

    public static string AsComparable(string text)
    {
      return text;
    }
  }

  internal class SocketConnection : ConnectionBase, IDisposable
  {
    internal string host;
    internal ByteWriter reader;
    internal int port;
    internal Socket socket;
    internal IPAddress localAddress;
    internal IPAddress remoteAddress;
    internal string hostName;
    internal bool connected;
    internal byte[] receiveBuffer;
    internal int bytesReceived;
    internal bool isClosing;
    internal bool isListening;
    internal bool isAsync;
    internal int lookaheadLength;
    internal bool keepAlive;
    internal bool reuseAddress;
    internal bool noDelay;
    internal bool sendPending;
    internal IStreamWriter handler;
    internal bool closeRequested;
    internal AsyncCallback callback;
    internal WaitCallback waitCallback;
    internal CodecException lastFailure;
    internal int timeout;
    internal int backlog;
    internal string serverName;
    internal string proxyUrl;
    internal byte[] sendBuffer;
    internal IFileTransfer encoder;

    protected internal SocketConnection(object root) : base(root)
    {
    }

    /// <summary>
    /// Every exception from Dispose is swallowed so that none escapes the finalizer.
    /// </summary>
    ~SocketConnection()
    {
      try
      {
        Dispose();
      }
      catch{ }
    }

    /// <summary>
    /// Release gets true on the first call and false after that. disposed is set in the finally, so
    /// a Release that throws still counts as disposed before FinalizeHelper.Suppress is called.
    /// </summary>
    public void Dispose()
    {
      try
      {
        Release(!disposed);
      }
      finally
      {
        disposed = true;
        FinalizeHelper.Suppress<object>(this, 641, 663);
      }
    }

    /// <summary>
    /// The base does nothing, so subclasses that own resources override this to free them.
    /// </summary>
    public virtual void Release(bool disposing)
    {
    }
  }
}
