/*
 * Holds data objects for an archive and network layer. TarEntry keeps one tar entry's names,
 * sizes, state and an 8-byte mode field. FirewallSettings keeps a proxy host, port, type and
 * credentials and derives an authorization string from them. ProxyCredential keeps a user id and a
 * space-joined credential string. TarEntry keeps part of its data in a DateHelper.Record, so
 * several of its accessors read record members whose names differ from the accessor. Each class
 * calls AsnResolverElement.RegisterResolver from its static constructor and also carries small
 * static forwarding helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace SyleNia {
  /// <summary>
  /// This class represents a single entry of a tar archive.
  /// </summary>
  internal class TarEntry {
    
    /// <summary>
    /// State values for SetState: Opening clears the done flag, Closing and Finished set it, and
    /// Initial leaves it as it was.
    /// </summary>
    public const int Initial = 0;
    
    public const int Opening = 1;
    
    public const int Closing = 2;
    
    public const int Finished = 3;
    
    private bool done;
    
    private int state;
    
    private string entryName;
    
    private string fullPath;
    
    private string linkTarget;
    
    private string owner;
    
    private string groupName;
    
    private long fileSize;
    
    /// <summary>
    /// GetKnownSize returns this value only once an offset has been set; it stays -1 until
    /// SetKnownSize assigns it.
    /// </summary>
    private long knownSize;
    
    private ByteStream source;
    
    /// <summary>
    /// Backs flags (Index), index (Length), offset (StartTicks), length (EndTicks), probe path
    /// (Name), mode field (Payload), header bytes (Checksum) and the enabled flag (IsActive).
    /// </summary>
    private DateHelper.Record record;
    
    /// <summary>
    /// Allocates a fresh 8-byte field and fills it through WriteModeHeader, so mode needs at least
    /// three bytes or an IndexOutOfRangeException is thrown.
    /// </summary>
    public static byte[] BuildModeField(byte[] mode) {
      byte[] field = new byte[8];
      WriteModeHeader(mode, field);
      return field;
    }
    
    /// <summary>
    /// Writes four fixed prefix bytes, copies mode[0], mode[1] and mode[2] into slots 4 to 6 and
    /// ends with a zero byte; field must be at least 8 bytes long.
    /// </summary>
    public static void WriteModeHeader(byte[] mode, byte[] field) {
      field[0] = 48;
      field[1] = 49;
      field[2] = 48;
      field[3] = 48;
      field[4] = mode[0];
      field[5] = mode[1];
      field[6] = mode[2];
      field[7] = 0;
    }
    
    /// <summary>
    /// Each constructor resets every field to the same defaults (offset -1, index -1, known size
    /// -1, empty strings, null buffers), then applies its arguments and finally sets mode 644
    /// through SetPermissions, so no entry starts with a null mode field.
    /// </summary>
    public TarEntry(string fullPath, string probePath) {
      record = new DateHelper.Record();
      done = false;
      record.IsActive = false;
      record.Index = 0;
      record.Length = -1;
      state = 0;
      entryName = "";
      this.fullPath = "";
      record.Name = "";
      linkTarget = "";
      owner = "";
      groupName = "";
      fileSize = 0L;
      record.StartTicks = -1L;
      record.EndTicks = 0L;
      knownSize = -1L;
      record.Payload = null;
      record.Checksum = null;
      source = null;
      this.fullPath = fullPath;
      // The probe path is what GetKnownSize checks on disk while no offset is set.
      record.Name = probePath;
      SetPermissions("644");
    }
    
    public TarEntry(string fullPath, ByteStream source) {
      record = new DateHelper.Record();
      done = false;
      record.IsActive = false;
      record.Index = 0;
      record.Length = -1;
      state = 0;
      entryName = "";
      this.fullPath = "";
      record.Name = "";
      linkTarget = "";
      owner = "";
      groupName = "";
      fileSize = 0L;
      record.StartTicks = -1L;
      record.EndTicks = 0L;
      knownSize = -1L;
      record.Payload = null;
      record.Checksum = null;
      this.source = null;
      this.fullPath = fullPath;
      // No probe path is set here, so GetKnownSize reports -1 unless a file exists at the empty
      // path or an offset is set.
      this.source = source;
      SetPermissions("644");
    }
    
    public TarEntry(string path) {
      record = new DateHelper.Record();
      done = false;
      record.IsActive = false;
      record.Index = 0;
      record.Length = -1;
      state = 0;
      entryName = "";
      fullPath = "";
      record.Name = "";
      linkTarget = "";
      owner = "";
      groupName = "";
      fileSize = 0L;
      record.StartTicks = -1L;
      record.EndTicks = 0L;
      knownSize = -1L;
      record.Payload = null;
      record.Checksum = null;
      source = null;
      record.Name = path;
      // The whole path stays as the probe path, while the full path keeps only the part after the
      // last separator.
      fullPath = GetFileName(path);
      SetPermissions("644");
    }
    
    public TarEntry() {
      record = new DateHelper.Record();
      done = false;
      record.IsActive = false;
      record.Index = 0;
      record.Length = -1;
      state = 0;
      entryName = "";
      fullPath = "";
      record.Name = "";
      linkTarget = "";
      owner = "";
      groupName = "";
      fileSize = 0L;
      record.StartTicks = -1L;
      record.EndTicks = 0L;
      knownSize = -1L;
      record.Payload = null;
      record.Checksum = null;
      source = null;
      SetPermissions("644");
    }
    
    public bool IsDone() {
      return done;
    }
    
    public int GetFlags() {
      return record.Index;
    }
    
    public string GetEntryName() {
      return entryName;
    }
    
    public long GetFileSize() {
      return fileSize;
    }
    
    public string GetFullPath() {
      return fullPath;
    }
    
    public long GetOffset() {
      return record.StartTicks;
    }
    
    public int GetIndex() {
      return record.Length;
    }
    
    public long GetLength() {
      return record.EndTicks;
    }
    
    public string GetProbePath() {
      return record.Name;
    }
    
    /// <summary>
    /// An offset of -1 means no stored size is in use, so the size comes from the file at the probe
    /// path: -1 if it does not exist, otherwise its Length. Once any offset is set, the stored
    /// knownSize is returned and the file is not consulted.
    /// </summary>
    public long GetKnownSize() {
      if (record.StartTicks != -1L) {
        return knownSize;
      }
      if (!new FileHandle(record.Name).Exists()) {
        return -1L;
      }
      return new FileHandle(record.Name).Length;
    }
    
    public int GetState() {
      return state;
    }
    
    public string GetLinkTarget() {
      return linkTarget;
    }
    
    public ByteStream GetSource() {
      return source;
    }
    
    public string GetOwner() {
      return owner;
    }
    
    public bool IsEnabled() {
      return record.IsActive;
    }
    
    public string GetModeText() {
      // Passes offset 4 and count 3, which are the slots WriteModeHeader fills with the permission
      // digits.
      return ByteArrayHelper.G(record.Payload, 4, 3);
    }
    
    public byte[] GetModeBytes() {
      return record.Payload;
    }
    
    public byte[] GetHeaderBytes() {
      return record.Checksum;
    }
    
    public string GetGroupName() {
      return groupName;
    }
    
    public void SetDone(bool value) {
      done = value;
    }
    
    public void SetFlags(int value) {
      record.Index = value;
    }
    
    public void SetEntryName(string value) {
      entryName = value;
    }
    
    public void SetFileSize(long value) {
      fileSize = value;
    }
    
    public void SetFullPath(string value) {
      fullPath = value;
    }
    
    public void SetOffset(long value) {
      record.StartTicks = value;
    }
    
    public void SetIndex(int value) {
      record.Length = value;
    }
    
    public void SetLength(long value) {
      record.EndTicks = value;
    }
    
    public void SetProbePath(string value) {
      record.Name = value;
    }
    
    public void SetKnownSize(long value) {
      knownSize = value;
    }
    
    /// <summary>
    /// Initial, or any value other than the three named states, is stored without changing the done
    /// flag.
    /// </summary>
    public void SetState(int value) {
      state = value;
      if (value == Opening) {
        done = false;
      }
      if (value == Closing) {
        done = true;
      }
      if (value == Finished) {
        done = true;
      }
    }
    
    public void SetLinkTarget(string value) {
      linkTarget = value;
    }
    
    public void SetSource(ByteStream value) {
      source = value;
    }
    
    public void SetOwner(string value) {
      // A null owner is stored as an empty string, so GetOwner never returns null after this call.
      owner = value == null ? "" : value;
    }
    
    public void SetEnabled(bool value) {
      record.IsActive = value;
    }
    
    public void SetModeBytes(byte[] value) {
      record.Payload = value;
    }
    
    /// <summary>
    /// Converts the text through ByteArrayHelper.xE and requires exactly three bytes, each in the
    /// range 48 to 55 (digits 0 to 7). For example, "644" passes, while "648" or "0644" throw
    /// SslChainException 129 and leave the current mode unchanged.
    /// </summary>
    public void SetPermissions(string permissions) {
      byte[] digits = ByteArrayHelper.xE(permissions);
      if (digits.Length != 3) {
        throw new SslChainException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
      }
      for (int i = 0; i < 3; i++) {
        if (digits[i] < 48 || digits[i] > 55) {
          throw new SslChainException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
        }
      }
      record.Payload = BuildModeField(digits);
    }
    
    public void SetHeaderBytes(byte[] value) {
      record.Checksum = value;
    }
    
    public void SetGroupName(string value) {
      groupName = value;
    }
    
    /// <summary>
    /// With no separator, the input comes back unchanged; a null path throws NullReferenceException
    /// in LastSeparatorIndex.
    /// </summary>
    public static string GetFileName(string path) {
      int index = LastSeparatorIndex(path);
      if (index == -1) {
        return path;
      }
      return TextCodec.SubstringFrom(path, index + 1);
    }
    
    /// <summary>
    /// Either separator counts. For "dir/sub\file", the slash is at 3 and the backslash at 7, so 7
    /// is returned; -1 means neither is present.
    /// </summary>
    protected internal static int LastSeparatorIndex(string path) {
      int backslash = path.LastIndexOf('\\');
      int slash = path.LastIndexOf('/');
      return System.Math.Max(slash, backslash);
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so any reference-type member is shared between the
    /// original and the copy.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }
    
    /// <summary>
    /// Runs once before the type is first used, so the resolver is registered before any entry
    /// exists.
    /// </summary>
    static TarEntry() {
      AsnResolverElement.RegisterResolver();
    }

    /// <summary>
    /// ArrayList.Remove drops only the first equal element and does nothing if none matches.
    /// </summary>
    internal static void RemoveItem<T0, T1>(T0 list, T1 item, char key1, char key2) where T0 : System.Collections.ArrayList {
      list.Remove(item);
    }
    
    /// <summary>
    /// Returns the month as 1 to 12.
    /// </summary>
    internal static int ExtractMonth(ref System.DateTime date, short key1, int key2) {
      return date.Month;
    }
    
    /// <summary>
    /// TotalMilliseconds keeps the fractional part and is negative for negative spans.
    /// </summary>
    internal static double GetSpanMilliseconds(ref System.TimeSpan span, int key1, char key2) {
      return span.TotalMilliseconds;
    }
    
    /// <summary>
    /// Returns the control's own child collection, so changes to it affect the control.
    /// </summary>
    internal static System.Windows.Forms.Control.ControlCollection GetControls<T0>(T0 control, int key1, int key2) where T0 : System.Windows.Forms.Control {
      return control.Controls;
    }
    
  }
  
  /// <summary>
  /// Represents Firewall settings for TCP connections.
  /// </summary>
  internal sealed class FirewallSettings : RequestState {
    
    private string password;
    
    private int port;
    
    private int proxyType;
    
    private string user;
    
    /// <summary>
    /// Stores the host in Payload, so GetHost and SetHost work through this holder.
    /// </summary>
    private Transcoder.Holder host;
    
    public FirewallSettings() {
      IsClosed = false;
      Version = "";
      host.Payload = "";
      password = "";
      port = 0;
      proxyType = 0;
      user = "";
      IsKeepAlive = false;
    }
    
    /// <summary>
    /// Port is set before proxy type, so an explicit nonzero port is kept and only a port of 0 is
    /// replaced by the type's default. Password is set before user, so the authorization is
    /// recomputed again once the user is known.
    /// </summary>
    public FirewallSettings(string host, string password, int port, int proxyType, string user) {
      IsClosed = false;
      Version = "";
      this.host.Payload = "";
      this.password = "";
      this.port = 0;
      this.proxyType = 0;
      this.user = "";
      IsKeepAlive = false;
      SetHost(host);
      SetPassword(password);
      SetPort(port);
      SetProxyType(proxyType);
      SetUser(user);
    }
    
    /// <summary>
    /// Version holds the authorization text derived by UpdateAuthorization or set directly.
    /// </summary>
    public string GetAuthorization() {
      return Version;
    }
    
    public string GetHost() {
      return host.Payload;
    }
    
    public string GetPassword() {
      return password;
    }
    
    /// <summary>
    /// Returns the port.
    /// </summary>
    public int GetQuoteText() {
      return port;
    }
    
    public int GetProxyType() {
      return proxyType;
    }
    
    /// <summary>
    /// Returns the user name.
    /// </summary>
    public string GetRuntimeName() {
      return user;
    }
    
    /// <summary>
    /// IsClosed is the flag that every setter checks before allowing a change.
    /// </summary>
    public bool IsConnected() {
      return IsClosed;
    }
    
    /// <summary>
    /// Returns the auto-detect flag stored by SetAutoDetect.
    /// </summary>
    public bool ByteKeys() {
      return IsKeepAlive;
    }
    
    /// <summary>
    /// A value set here is overwritten by the next SetUser or SetPassword, since both call
    /// UpdateAuthorization.
    /// </summary>
    public void SetAuthorization(string value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall Authorization while connected.");
      }
      Version = value != null ? value : "";
    }
    
    public void SetHost(string value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall Host while connected.");
      }
      host.Payload = value != null ? value : "";
    }
    
    public void SetPassword(string value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall Password while connected.");
      }
      // Unlike the other setters, this stores null as given instead of replacing it with an empty
      // string.
      password = value;
      UpdateAuthorization();
    }
    
    public void SetPort(int value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall Port while connected.");
      }
      port = value;
    }
    
    public void SetProxyType(int value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall Type while connected.");
      }
      // For example, type 1 with port 0 gets port 80, and any other type with port 0 gets 1080; a
      // port that is already nonzero is left alone.
      proxyType = value;
      if (port == 0) {
        port = value == 1 ? 80 : 1080;
      }
    }
    
    public void SetUser(string value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall User while connected.");
      }
      user = value != null ? value : "";
      UpdateAuthorization();
    }
    
    public void SetAutoDetect(bool value) {
      if (IsClosed) {
        throw new SslChainException(211, "Cannot change Firewall AutoDetect while connected.");
      }
      // The auto-detect choice is kept in IsKeepAlive.
      IsKeepAlive = value;
    }
    
    /// <summary>
    /// Clears the authorization when both user and password are empty; otherwise it builds it from
    /// user, ":" and password.
    /// </summary>
    private void UpdateAuthorization() {
      bool hasCredentials = CharReader.GetStringLength<string>(user, 666, '˛') != 0 || CharReader.GetStringLength<string>(password, 930, 'ϣ') != 0;
      if (!hasCredentials) {
        Version = "";
      }
      else {
        DigestComputer encoder = new DigestComputer(null, new object());
        // The user:password bytes go through DigestComputer, and the text form of its result
        // becomes Version.
        encoder.aN = 1;
        encoder.V(ByteArrayHelper.xE(WideKeyCipher.ConcatThree<string, string, string>(user, ":", password, 263, 'ň')));
        // An SslChainException from UQ(2) is caught, so the result is still read and stored in
        // Version.
        try {
          encoder.UQ(2);
        }
        catch (SslChainException) {
        }
        Version = ByteArrayHelper.xL(encoder.b());
      }
    }
    
    /// <summary>
    /// This is the only setter with no connected check, so it is how the lock on the other setters
    /// is turned on and off.
    /// </summary>
    public void SetConnected(bool value) {
      IsClosed = value;
    }
    
    static FirewallSettings() {
      AsnResolverElement.RegisterResolver();
    }

    internal static int GetMarshalSize<T0>(T0 type, short key1, short key2) where T0 : System.Type {
      System.Type structureType = type;
      // Marshal.SizeOf(Type) gives the unmanaged size of the type and throws ArgumentException for
      // types that cannot be marshaled.
      return Marshal.SizeOf(structureType);
    }
    
    /// <summary>
    /// Holds one isSet flag, false until something assigns it.
    /// </summary>
    internal sealed class AuthFlag {
      internal bool isSet;
      internal AuthFlag() {
      }
    }
    
  }
  
  /// <summary>
  /// Represents proxy settings for TCP connections.
  /// </summary>
  internal sealed class ProxyCredential : RequestState {
    
    private string userId;
    
    private Transcoder.Holder credentials;
    
    /// <summary>
    /// Chains to the two-argument constructor with empty user id and credentials.
    /// </summary>
    public ProxyCredential() : 
            this("", "") {
    }
    
    /// <summary>
    /// The arguments are stored as given, so nulls passed in are kept.
    /// </summary>
    public ProxyCredential(string userId, string credentials) {
      this.userId = "";
      this.credentials.Payload = "";
      this.userId = userId;
      this.credentials.Payload = credentials;
    }
    
    public void SetUserId(string value) {
      userId = value;
    }
    
    public string GetUserId() {
      return userId;
    }
    
    public void SetCredentials(string value) {
      credentials.Payload = value;
    }
    
    /// <summary>
    /// Returns the credential string.
    /// </summary>
    public string GetQuoteText() {
      return credentials.Payload;
    }
    
    /// <summary>
    /// A space goes between the existing credentials and the new value only when the credentials
    /// are already non-empty, so the first appended value has no leading space.
    /// </summary>
    public void AppendCredential(string value) {
      if (CharReader.GetStringLength<string>(credentials.Payload, 290, 'ţ') > 0) {
        credentials.Payload = DsaKeyBase.JoinStrings<string, string>(credentials.Payload, " ", 222, 'ê');
      }
      credentials.Payload = DsaKeyBase.JoinStrings<string, string>(credentials.Payload, value, 775, '\u0333');
    }
    
    public bool MatchesUserId(string value) {
      // The comparison is delegated to TextCodec.EqualsIgnoreCase, with the argument first and the
      // stored id second.
      return TextCodec.EqualsIgnoreCase(value, userId);
    }
    
    static ProxyCredential() {
      AsnResolverElement.RegisterResolver();
    }

    internal static nint GetCertChain(nint chain, int key1, char key2) {
      // Forwards the chain handle to CertMgrLib.GetChainContext and returns its result.
      return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(chain);
    }
    
    internal static void SaveExtraData(byte[] data, nsoftware.Sys.Internal.Public.SecBuffer[] buffers, ref int count, char key1, char key2) {
      // Passes count by reference so SSLSockFilter.SaveExtra can update it for the caller.
      nsoftware.Sys.Internal.Public.SSLSockFilter.SaveExtra(data, buffers, ref count);
    }
    
  }
}
