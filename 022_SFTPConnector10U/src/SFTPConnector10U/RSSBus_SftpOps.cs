namespace SFTPConnector10U {
  /// <summary>
  /// Splits text into lines on CRLF and each non-empty line into fields separated by characters
  /// that ItemEnumerator.IsBlank accepts, where double quotes keep separators inside one field;
  /// each line's fields are stored as one string array in arr and handed out by GetEnumerator.
  /// </summary>
  public class CsvRecordParser {
    /// <summary>
    /// Holds one string[] per successfully parsed line, in input order.
    /// </summary>
    private ItemList arr = new ItemList();

    public CsvRecordParser(string text) {
      string[] lines;
      ItemList fields;
      char[] chars;
      int start, pos;
      bool inQuotes;
      char ch;
      // A null text, or one whose GetStringLength result is not positive, leaves arr empty.
      bool empty = text == null || !(QuadeRix.EncodeStream.GetStringLength<string>(text, 588, 'ș') > 0);
      if (!empty) {
        lines = FileStringHelper.SplitByString(text, true, "\r\n") as string[];
        fields = new ItemList();
        for (int index = 0; index < lines.Length; index++) {
          empty = QuadeRix.EncodeStream.GetStringLength<string>(lines[index], 786, '͇') <= 0;
          if (!empty) {
            // An exception anywhere in a line's parse is caught and dropped, so that line adds no
            // entry to arr while later lines are still parsed.
            try {
              chars = nsoftware.Sys.Internal.Public.RasNative.ConvertToCharArray<string>(lines[index], 'Ξ', 932) as char[];
              start = 0;
              inQuotes = false;
              // Each double quote toggles inQuotes. Example, taking space as a separator: the line
              // a "b c" d yields the fields a, b c and d, because the space between b and c falls
              // while inQuotes is true.
              for (pos = 0; pos < chars.Length; pos++) {
                ch = chars[pos];
                if (ch == '"') {
                  inQuotes = !inQuotes;
                } else if (!inQuotes && ItemEnumerator.IsBlank(ch, 'ʅ', 726)) {
                  // Consecutive separators leave start equal to pos, so they produce no empty
                  // fields.
                  if (start < pos) {
                    AddField(chars, start, pos, fields);
                  }

                  start = pos + 1;
                }
              }

              // This only trims when the line ends inside an unclosed quote; otherwise a trailing
              // separator has already moved start to chars.Length and the condition fails at once.
              while (pos > start && ItemEnumerator.IsBlank(chars[pos - 1], 'ɶ', 549)) {
                pos--;
              }

              if (start < pos) {
                AddField(chars, start, pos, fields);
              }

              // AppendItem is the last step in the try, so a line is stored only if every earlier
              // step finished.
              arr.AppendItem((string[])nsoftware.Sys.Internal.Public.NSSystem.ToArrayOfType<System.Collections.ArrayList, System.Type>(fields, typeof(string), (short)'Ľ', 302));
            } catch (System.Exception) {
            } finally {
              // Runs after every non-empty line, including one whose parse threw; fields is a
              // single list reused for all lines.
              QuadeRix.ListClearer.ClearList<System.Collections.ArrayList>(fields, 345, 360);
            }
          }
        }
      }
    }

    /// <summary>
    /// Strips at most one quote from each end; quotes inside the field are kept. A single-character
    /// field of just a quote is stripped once, so the resulting string is empty.
    /// </summary>
    private static void AddField(char[] chars, int start, int end, ItemList list) {
      // Callers only pass start < end, so chars[start] is always in range.
      if (chars[start] == '"') {
        start++;
      }

      if (end > start && chars[end - 1] == '"') {
        end--;
      }

      list.AppendItem(new string(chars, start, end - start));
    }

    public System.Collections.IEnumerator GetEnumerator() {
      // Each item yielded is the string[] built for one line.
      object enumerator = QuadeRix.MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(arr, 759, 711);
      return enumerator as System.Collections.IEnumerator;
    }

    /// <summary>
    /// Only value and toBase reach Convert.ToString; the key arguments are ignored. Convert accepts
    /// bases 2, 8, 10 and 16 and throws ArgumentException for any other, e.g. 255 in base 16 gives
    /// ff.
    /// </summary>
    internal static string FormatValue(long value, int toBase, int key1, short key2) {
      return System.Convert.ToString(value, toBase);
    }

    /// <summary>
    /// Converts count bytes starting at index from the source encoding to the target; the key
    /// arguments are unused.
    /// </summary>
    internal static byte[] ConvertEncoding<T0, T1>(T1 source, T0 target, byte[] bytes, int index, int count, char key1, short key2) where T0 : System.Text.Encoding where T1 : System.Text.Encoding {
      return System.Text.Encoding.Convert(source, target, bytes, index, count);
    }

    internal sealed class ByteBuffer {
      internal byte[] data;
      internal ByteBuffer() {
      }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct ConnectionState {
      internal bool IsConnected;
      internal bool IsWritable;
      internal bool IsOpen;
      internal bool IsEncrypted;
      internal bool IsPassive;
      internal bool IsSecure;
      internal int HostPort;
      internal int HostTimeout;
      internal int MaxRetries;
      internal int DataPort;
      internal int UploadLimit;
      internal string RemotePath;
      internal byte[] ReceiveBuffer;
      internal object UserState;
      internal nsoftware.Sys.Internal.Public.SecHandle SecurityHandle;
      internal FenreNix.IByteSink ArsSettings;
      internal FenreNix.IHeaderWriter ProxySettings;
    }
  }

  /// <summary>
  /// Reads a2p: settings through F after optionally running the script named by the selffeed input,
  /// passing itself as the callback.
  /// </summary>
  public class SelfFeedSettings : ConnectorBase {
    internal MelmeTro.RSBContext context;

    public SelfFeedSettings(MelmeTro.RSBContext ctx) : base (ctx) {
      context = ctx;
      object feed = ctx.GetInput("selffeed");
      bool noFeed = StringHelper.IsNullOrEmpty((string)feed);
      // A null or empty selffeed skips the call entirely.
      if (!noFeed) {
        ctx.Call((string)feed, ctx.CreateItem(), (MelmeTro.RSBCallback)this);
      }
    }

    public string GetDataDirectory() {
      string value = StringHelper.DefaultIfEmpty(this.F("a2p:datadir"), "");
      return value;
    }

    public string GetFirewallType() {
      string value = StringHelper.DefaultIfEmpty(this.F("a2p:fwtype"), "");
      return value;
    }

    public string GetFirewallHost() {
      string value = StringHelper.DefaultIfEmpty(this.F("a2p:fwhost"), "");
      return value;
    }

    public int GetFirewallPort(int defaultPort) {
      // defaultPort is the fallback handed to ParseIntOrDefault.
      int port = StringHelper.ParseIntOrDefault(this.F("a2p:fwport"), defaultPort);
      return port;
    }

    public string GetFirewallUser() {
      string value = StringHelper.DefaultIfEmpty(this.F("a2p:fwuser"), "");
      return value;
    }

    public string GetFirewallPassword() {
      string value = StringHelper.DefaultIfEmpty(this.F("a2p:fwpassword"), "");
      return value;
    }

    public bool AllowNonFipsAlgorithms() {
      // true is the fallback handed to ParseBool.
      bool allow = StringHelper.ParseBool(this.F("a2p:allownonfipscompliantalgorithms"), true);
      return allow;
    }
  }

  /// <summary>
  /// Holds archive scheduling options; ApplySetting assigns at most one field per call, chosen by
  /// comparing EncodeValue applied to the incoming name against EncodeValue of each known name.
  /// </summary>
  public class ArchiveSettings {
    public string Name;

    public System.DateTime LastRun = StringHelper.GetCurrentTime();

    public long RunInterval = 0L;

    public long FileAge = 0L;

    /// <summary>
    /// The default pattern renders a date as four-digit year, two-digit month and two-digit day run
    /// together.
    /// </summary>
    public string ArchiveScheme = "yyyyMMdd";

    public string BeforeRunCommand = "";

    public string AfterRunCommand = "";

    public ArchiveSettings() {
    }

    public void ApplySetting(string name, string value) {
      bool hasName = !StringHelper.IsNullOrEmpty(name);
      // Null or empty names return without changing anything.
      if (!hasName) {
        return;
      }

      name = QuadeRix.TransferEventsBase.EncodeValue<string>(name, 730, 686);
      // A name matching no branch changes nothing. Only a LastRun parse failure is wrapped in
      // SftpConnectorException; RunInterval and FileAge parse errors are not caught here.
      if (CodeLengthEncoder.AreStringsEqual<string, string>(name, QuadeRix.TransferEventsBase.EncodeValue<string>("LastRun", 329, 317), 'ɠ', 596)) {
        try {
          LastRun = StringHelper.ParseDateValue(value);
        } catch (System.Exception ex) {
          throw new SftpConnectorException(ex);
        }
      } else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, QuadeRix.TransferEventsBase.EncodeValue<string>("RunInterval", 138, 254), 'v', 66)) {
        RunInterval = StringHelper.ParseTimeSpan(value);
      } else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, QuadeRix.TransferEventsBase.EncodeValue<string>("FileAge", 569, 589), 'ɲ', 582)) {
        FileAge = StringHelper.ParseTimeSpan(value);
      } else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, QuadeRix.TransferEventsBase.EncodeValue<string>("ArchiveScheme", 829, 841), '\u001F', 43)) {
        ArchiveScheme = value;
      } else if (name.Equals(QuadeRix.TransferEventsBase.EncodeValue<string>("BeforeRun", 566, 578))) {
        BeforeRunCommand = value;
      } else if (name.Equals("AfterRun".ToLower())) {
        AfterRunCommand = value;
      }
    }

    /// <summary>
    /// Monitor.Enter with no Exit here; the caller must call Monitor.Exit on the same object from
    /// the same thread. The key arguments are ignored.
    /// </summary>
    internal static void EnterLock<T0>(T0 target, int key1, short key2) {
      System.Threading.Monitor.Enter(target);
    }

    /// <summary>
    /// Must run in an unsafe context; the pointer is only meaningful while the memory behind the
    /// handle stays alive.
    /// </summary>
    internal static unsafe void* GetPointer(ref System.IntPtr handle, char key1, char key2) {
      return handle.ToPointer();
    }

    internal sealed class ConnectionInfo {
      internal System.Net.IPAddress Address;
      internal bool IsIPv6;
      internal bool IsBound;
      internal bool IsListening;
      internal int Port;
      internal bool IsReady;
      internal System.Threading.WaitCallback ConnectCallback;
      internal System.Threading.WaitCallback CloseCallback;
      internal ConnectionInfo() {
      }
    }
  }

  public class XmlNamespaceBuilder {
    private XmlNamespaceBuilder() {
    }

    /// <summary>
    /// Uses name as both prefix and name with version 1, so the name attribute ends in nameOps/v1/.
    /// </summary>
    public static string WrapNamespace(string name) {
      string xml = BuildNamespaceXml(name, name, 1);
      return xml;
    }

    public static string BuildNamespaceXml(string name, string prefix, int version) {
      // version is stored boxed among the string parts, in the order the element text needs.
      object[] parts = new object[7];

      parts[0] = "<ns prefix='";

      parts[1] = prefix;

      parts[2] = "' name='http://www.connector-vendor.example/ns?";

      parts[3] = name;

      parts[4] = "Ops/v";

      parts[5] = version;

      parts[6] = "/' />";

      object joined = HttpOpsl.ErrorText.Concat(parts, 168, 224);
      return joined as string;
    }

    /// <summary>
    /// Hashtable.Remove does nothing if entry is absent and throws ArgumentNullException if entry
    /// is null.
    /// </summary>
    internal static void RemoveEntry<T0, T1>(T1 table, T0 entry, int key1, short key2) where T1 : System.Collections.Hashtable {
      table.Remove(entry);
    }

    internal sealed class NamePair {
      internal System.Collections.ArrayList pending;
      internal System.Collections.ArrayList completed;
      internal NamePair() {
      }
    }
  }

  /// <summary>
  /// Growable byte buffer: Append copies a range in after EnsureCapacity makes room, and ToArray
  /// copies out the bytes written so far.
  /// </summary>
  public class ByteWriter {
    private byte[] buffer;
    private int count;
    private int mark;
    private bool fixedSize;
    private App.Metadata.NamedValue encoding;
    public ByteWriter() {
      encoding = new App.Metadata.NamedValue();
      string charset = "utf-8";

      encoding.Name = charset;
      fixedSize = false;
      // Starts with 256 bytes of capacity and count zero.
      buffer = new byte[256];
      mark = -1;
    }

    /// <summary>
    /// end is exclusive, so Append(data, 2, 5) copies 3 bytes. Null data leaves the buffer
    /// unchanged and still returns this for chaining.
    /// </summary>
    public ByteWriter Append(byte[] data, int start, int end) {
      int length;
      if (data != null) {
        length = end - start;
        EnsureCapacity(length);
        QuadeRix.UtilityHelpers.CopyArray(data, start, buffer, count, length);
        count += length;
      }

      return this;
    }

    private void EnsureCapacity(int extra) {
      int required = count + extra;
      byte[] grown;
      if (buffer.Length < required) {
        // Grows to required plus a quarter: with capacity 256, count 250 and extra 10, required is
        // 260 and the new size is 325.
        grown = new byte[required + required / 4];
        QuadeRix.UtilityHelpers.CopyArray(buffer, 0, grown, 0, count);
        buffer = grown;
        if (fixedSize) {
          QuadeRix.ErrorReporter.j(913, (char)1002);
        }
      }
    }

    public byte[] ToArray() {
      // Copies exactly count bytes so spare capacity is not returned; an empty writer yields a
      // zero-length array.
      byte[] result = new byte[count];
      QuadeRix.UtilityHelpers.CopyArray(buffer, 0, result, 0, count);
      return result;
    }

    public static byte[] Empty = new byte[0];

    private static byte leadByteBase = 192;

    private static byte[] leadByteMasks = new byte[]
    {192, 224, 240, 248, 252};
  }
}
