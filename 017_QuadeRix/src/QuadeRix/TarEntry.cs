using System;

namespace QuadeRix
{
    internal abstract class StreamAdapterBase
    {
        public abstract void WriteBlock(long value, byte[] buffer, int offset, int count);

        public abstract long ReadCount(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Writes values little-endian and reads them big-endian.
    /// </summary>
    internal sealed class BlockAdapter : StreamAdapterBase
    {
        public override void WriteBlock(long value, byte[] buffer, int offset, int count)
        {
            DataCodec.WriteBytesLittleEndian(value, buffer, offset, count);
        }

        public override long ReadCount(byte[] buffer, int offset, int count)
        {
            long num = DataCodec.ReadBigEndianRange(buffer, offset, count);
            return num;
        }
        internal static int ComputeCertChecksum(nint chain, char key, int check) { return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElemCount(chain); }
    }

    /// <summary>
    /// Writes values big-endian and reads them little-endian.
    /// </summary>
    internal sealed class CommandAdapter : StreamAdapterBase
    {
        public override void WriteBlock(long value, byte[] buffer, int offset, int count)
        {
            DataCodec.WriteBytesBigEndian(value, buffer, offset, count);
        }

        public override long ReadCount(byte[] buffer, int offset, int count)
        {
            long num = DataCodec.ReadLittleEndianRange(buffer, offset, count);
            return num;
        }
    }

    internal class TarEntry
    {
        public const int EntryTypeNone = 0;

        public const int EntryTypeFile = 1;

        public const int EntryTypeDirectory = 2;

        public const int EntryTypeLink = 3;

        private bool active;

        private bool readOnly;

        private int attempts;

        private int state;

        private string name;

        private string path;

        private string owner;

        private long size;

        private long offset;

        private long defaultSize;

        private InputStream source;

        private MelmeTro.src.startTimer_rsb.ConnectionState2 header;

        public static byte[] FormatModeField(byte[] digits)
        {
            var field = new byte[8];
            FillModeField(digits, field);
            return field;
        }

        /// <summary>
        /// Writes an 8-byte mode field: ASCII "0100", then the three permission digits, then a zero
        /// terminator. For example, digits "644" give "0100644\0". The field must hold at least 8
        /// bytes and the digits at least 3.
        /// </summary>
        public static void FillModeField(byte[] digits, byte[] field)
        {
            field[0] = 48;
            field[1] = 49;
            field[2] = 48;
            field[3] = 48;
            field[4] = digits[0];
            field[5] = digits[1];
            field[6] = digits[2];
            field[7] = 0;
        }

        /// <summary>
        /// The constructors reset every field to the same defaults. The -1 values for the header
        /// mode, header size and default size mark them as not set.
        /// </summary>
        public TarEntry(string headerName, string entryPath)
        {
            this.header = new MelmeTro.src.startTimer_rsb.ConnectionState2();
            this.active = false;
            this.readOnly = false;
            this.attempts = 0;
            this.header.Code = -1;
            this.state = 0;
            this.name = "";
            this.header.Name = "";
            this.path = "";
            this.header.Value = "";
            this.header.Label = "";
            this.owner = "";
            this.size = 0;
            this.header.Size = -1;
            this.offset = 0;
            this.defaultSize = -1;
            this.header.Data = null;
            this.header.Header = null;
            this.source = null;
            this.header.Name = headerName;
            this.path = entryPath;
            // Every constructor ends with "644". This way the header bytes always hold a valid
            // mode field, even if no permissions are set later.
            this.SetPermissions("644");
        }

        public TarEntry(string headerName, InputStream entrySource)
        {
            this.header = new MelmeTro.src.startTimer_rsb.ConnectionState2();
            this.active = false;
            this.readOnly = false;
            this.attempts = 0;
            this.header.Code = -1;
            this.state = 0;
            this.name = "";
            this.header.Name = "";
            this.path = "";
            this.header.Value = "";
            this.header.Label = "";
            this.owner = "";
            this.size = 0;
            this.header.Size = -1;
            this.offset = 0;
            this.defaultSize = -1;
            this.header.Data = null;
            this.header.Header = null;
            this.source = null;
            this.header.Name = headerName;
            this.source = entrySource;
            this.SetPermissions("644");
        }

        public TarEntry(string entryPath)
        {
            this.header = new MelmeTro.src.startTimer_rsb.ConnectionState2();
            this.active = false;
            this.readOnly = false;
            this.attempts = 0;
            this.header.Code = -1;
            this.state = 0;
            this.name = "";
            this.header.Name = "";
            this.path = "";
            this.header.Value = "";
            this.header.Label = "";
            this.owner = "";
            this.size = 0;
            this.header.Size = -1;
            this.offset = 0;
            this.defaultSize = -1;
            this.header.Data = null;
            this.header.Header = null;
            this.source = null;
            this.path = entryPath;
            // Only this constructor works out the header name from the path. It keeps the text
            // after the last '/' or '\'.
            this.header.Name = GetBaseName(entryPath);
            this.SetPermissions("644");
        }

        public TarEntry()
        {
            this.header = new MelmeTro.src.startTimer_rsb.ConnectionState2();
            this.active = false;
            this.readOnly = false;
            this.attempts = 0;
            this.header.Code = -1;
            this.state = 0;
            this.name = "";
            this.header.Name = "";
            this.path = "";
            this.header.Value = "";
            this.header.Label = "";
            this.owner = "";
            this.size = 0;
            this.header.Size = -1;
            this.offset = 0;
            this.defaultSize = -1;
            this.header.Data = null;
            this.header.Header = null;
            this.source = null;
            this.SetPermissions("644");
        }

        public bool GetActive()
        {
            return this.active;
        }

        public int GetAttempts()
        {
            return this.attempts;
        }

        public string GetName()
        {
            return this.name;
        }

        public long GetSize()
        {
            return this.size;
        }

        public string GetHeaderName()
        {
            return this.header.Name;
        }

        public long GetHeaderPosition()
        {
            return this.header.Size;
        }

        public int GetHeaderMode()
        {
            return this.header.Code;
        }

        public long GetOffset()
        {
            return this.offset;
        }

        public string GetPath()
        {
            return this.path;
        }

        /// <summary>
        /// When the header position has been set, the stored default size is returned. Otherwise
        /// the file at the path is checked, and -1 means neither source gave a size.
        /// </summary>
        public long GetEffectiveSize()
        {
            if(this.header.Size != (-1L))
            {
                    return (long)this.defaultSize;
            }
            
            if(new FileInfoWrapper(this.path).Exists())
            {
                    return (long)new FileInfoWrapper(this.path).R;
            }
            
            return -1L;
        }

        public int GetState()
        {
            return this.state;
        }

        public string GetHeaderOwner()
        {
            return this.header.Value;
        }

        public InputStream GetSource()
        {
            return this.source;
        }

        public string GetHeaderGroup()
        {
            return this.header.Label;
        }

        public bool GetReadOnly()
        {
            return this.readOnly;
        }

        public string GetHeaderSlice()
        {
            // Reads back bytes 4 to 6 of the mode field, which are the three permission digits
            // written by FillModeField. For the default this returns "644".
            string text = DataCodec.DecodeDefaultRange(this.header.Data, 4, 3);
            return text;
        }

        public byte[] GetHeaderBytes()
        {
            return this.header.Data;
        }

        public byte[] GetHeaderExtra()
        {
            return this.header.Header;
        }

        public string GetOwner()
        {
            return this.owner;
        }

        public void SetActive(bool value)
        {
            this.active = value;
        }

        public void SetAttempts(int value)
        {
            this.attempts = value;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public void SetSize(long value)
        {
            this.size = value;
        }

        public void SetHeaderName(string value)
        {
            this.header.Name = value;
        }

        public void SetHeaderPosition(long value)
        {
            this.header.Size = value;
        }

        public void SetHeaderMode(int value)
        {
            this.header.Code = value;
        }

        public void SetOffset(long value)
        {
            this.offset = value;
        }

        public void SetPath(string value)
        {
            this.path = value;
        }

        public void SetDefaultSize(long value)
        {
            this.defaultSize = value;
        }

        /// <summary>
        /// State 1 clears the active flag, and states 2 and 3 set it. Any other value is stored but
        /// leaves the active flag unchanged.
        /// </summary>
        public void SetState(int value)
        {
            this.state = value;
            if(value != 1)
            {
                    if(value != 2)
                {
                        if(value != 3)
                {
                        return;
                }
                
                    this.active = true;
                    return;
                }
                
                    this.active = true;
                    return;
            }
            
                this.active = false;
        }

        public void SetHeaderOwner(string value)
        {
            this.header.Value = value;
        }

        public void SetSource(InputStream value)
        {
            this.source = value;
        }

        /// <summary>
        /// A null group is stored as an empty string, so the getter never returns null.
        /// </summary>
        public void SetHeaderGroup(string value)
        {
            this.header.Label = (value != null) ? (value) : (System.String.Empty);
        }

        public void SetReadOnly(bool value)
        {
            this.readOnly = value;
        }

        public void SetHeaderBytes(byte[] value)
        {
            this.header.Data = value;
        }

        public void SetPermissions(string value)
        {
            // The permissions must encode to exactly three bytes. Each byte is then checked
            // against 48 to 55, which are the ASCII codes for '0' to '7'. Input such as "644"
            // passes, while "0644", "64" or "648" throw error 129.
            byte[] digits = DataCodec.EncodeDefault(value);
            if(digits.Length != 3)
            {
                throw new ProtocolException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
            }
            
            for(int index = 0; index < 3; index++)
            {
                if((digits[index] < 48) || (digits[index] > 55))
                {
                    throw new ProtocolException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
                }
            }
            
            // Only three ASCII digits from '0' to '7' get this far. The mode field is rebuilt from
            // them, so any earlier header bytes are replaced.
            this.header.Data = FormatModeField(digits);
        }

        public void SetHeaderExtra(byte[] value)
        {
            this.header.Header = value;
        }

        public void SetOwner(string value)
        {
            this.owner = value;
        }

        /// <summary>
        /// When the value has no separator, it is returned whole. A trailing separator gives an
        /// empty name.
        /// </summary>
        public static string GetBaseName(string value)
        {
            int separatorIndex = FindLastSeparatorIndex(value);
            if(separatorIndex == -1)
            {
                    return value;
            }
            
            string baseName = TextCodec.TailOfString(value, separatorIndex + 1);
            return baseName;
        }

        protected internal static int FindLastSeparatorIndex(string value)
        {
            int backslashIndex = OpeningParenToken.FindLastIndex<string>(value, '\\', 68, '\0');
            int slashIndex = OpeningParenToken.FindLastIndex<string>(value, '/', 685, '\u02E9');
            // Takes whichever separator comes later, so paths mixing '/' and '\' still split at
            // the true last separator. The result is -1 when there is no separator.
            return System.Math.Max(slashIndex, backslashIndex);
        }

        public object Clone()
        {
            // The copy is shallow, so the clone shares the header object and the source stream
            // with the original. A change made through one shows up in the other.
            return (object)this.MemberwiseClone();
        }

        internal sealed class HeaderHolder
        {
            internal SegmentRef Content;

            internal HeaderHolder()
            {
            }
        }
    }

    internal sealed class FirewallSettings2 : NodeBase2
    {
        private string host;

        private string user;

        private bool connected;

        private string password;

        private int port;

        private bool autoDetect;

        private EncryptedContentInfo.OidContext settings;

        public FirewallSettings2()
        {
            this.settings = new EncryptedContentInfo.OidContext();
            this.connected = false;
            this.settings.oid = "";
            this.host = "";
            this.password = "";
            this.port = 0;
            this.settings.length = 0;
            this.user = "";
            // The connected flag starts false, so the setters called by the second constructor do
            // not throw.
            this.autoDetect = false;
        }

        public FirewallSettings2(string host, string password, int port, int firewallType, string user)
        {
            this.settings = new EncryptedContentInfo.OidContext();
            this.connected = false;
            this.settings.oid = "";
            this.host = "";
            this.password = "";
            this.port = 0;
            this.settings.length = 0;
            this.user = "";
            this.autoDetect = false;
            this.SetHost(host);
            this.SetPassword(password);
            this.SetPort(port);
            // The port is set before the type, so a nonzero port passed in here is kept. The
            // type's default is used only when the port is 0.
            this.SetFirewallType(firewallType);
            this.SetUser(user);
        }

        public string GetAuthorization()
        {
            return this.settings.oid;
        }

        public string GetHost()
        {
            return this.host;
        }

        public string GetPassword()
        {
            return this.password;
        }

        public int GetPort2()
        {
            return this.port;
        }

        public int GetNamespaceUri()
        {
            return this.settings.length;
        }

        public string GetUser()
        {
            return this.user;
        }

        public bool GetConnectedFlag()
        {
            return this.connected;
        }

        public bool GetAutoDetect()
        {
            return this.autoDetect;
        }

        /// <summary>
        /// Every setter throws error 211 while the connected flag is set, so settings can only
        /// change before connecting or after the flag is cleared.
        /// </summary>
        public void SetAuthorization(string value)
        {
            if(this.connected == false)
            {
                    this.settings.oid = (value != null) ? value : System.String.Empty;
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall Authorization while connected.");
        }

        public void SetHost(string value)
        {
            if(this.connected == false)
            {
                    this.host = value != null ? value : System.String.Empty;
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall Host while connected.");
        }

        public void SetPassword(string value)
        {
            if(this.connected == false)
            {
                    // Unlike the other setters, this one keeps a null password as it is instead of
                    // turning it into an empty string.
                    this.password = value;
                this.UpdateAuthorization();
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall Password while connected.");
        }

        public void SetPort(int value)
        {
            if(this.connected == false)
            {
                    this.port = value;
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall Port while connected.");
        }

        /// <summary>
        /// The default port is filled in only while the port is still 0: 80 for type 1, and 1080
        /// for any other type. A port set earlier is kept.
        /// </summary>
        public void SetFirewallType(int value)
        {
            if(this.connected == false)
            {
                    this.settings.length = value;
                if(this.port == 0)
            {
                    this.port = (value == 1) ? 80 : 1080;
            }
            
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall Type while connected.");
        }

        public void SetUser(string value)
        {
            if(this.connected == false)
            {
                    this.user = (value != null) ? value : System.String.Empty;
                this.UpdateAuthorization();
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall User while connected.");
        }

        public void SetAutoDetect(bool value)
        {
            if(this.connected == false)
            {
                    this.autoDetect = value;
                return;
            }
            
            throw new ProtocolException(211, "Cannot change Firewall AutoDetect while connected.");
        }

        /// <summary>
        /// Rebuilds the stored authorization from "user:password" every time either part changes.
        /// When both are empty, the authorization is cleared rather than encoded.
        /// </summary>
        private void UpdateAuthorization()
        {
            if((EncodeStream.GetStringLength<string>(this.user, 660, 675) == 0) && (EncodeStream.GetStringLength<string>(this.password, 358, 337) == 0))
            {
                    this.settings.oid = "";
                return;
            }
            
            var encoder = new CompressionStream(null, new object());
            encoder.Mode = 1;
            // The user and password are joined with ':' before encoding. As a result, a ':' inside
            // the user name cannot be told apart from the separator.
            encoder.SetInputBytes(DataCodec.EncodeDefault(TransferPump.ReplaceText<string, string, string>(this.user, ":", this.password, '\u01E5', '\u01EE')));
            try
            {
                encoder.RunOperation(2);
            }
            catch(ProtocolException)
            {
            }
            
            this.settings.oid = DataCodec.DecodeAsciiOrLatin1(encoder.GetOutputBytes());
        }

        /// <summary>
        /// This is the only setter that works while connected. Clearing the flag here is what
        /// allows the other settings to be changed again.
        /// </summary>
        public void SetConnectedFlag(bool value)
        {
            this.connected = value;
        }
    }

    internal sealed class RemoteEndpoint : NodeBase2
    {
        private string address;

        private CDataMySqlProvider.ProviderInfo label;

        /// <summary>
        /// Both the address and the label default to empty strings.
        /// </summary>
        public RemoteEndpoint() : this("", "")
        {
        }

        public RemoteEndpoint(string address, string labelText)
        {
            this.label = new CDataMySqlProvider.ProviderInfo();
            this.address = "";
            this.label.Value = "";
            this.address = address;
            this.label.Value = labelText;
        }

        public void SetAddress(string value)
        {
            this.address = value;
        }

        public string GetFirstChild()
        {
            return this.address;
        }

        public void SetLabel(string value)
        {
            this.label.Value = value;
        }

        public string GetLabel()
        {
            return this.label.Value;
        }

        /// <summary>
        /// A single space goes in before the new text only when the label already has content. This
        /// avoids a leading space on the first append.
        /// </summary>
        public void AppendLabel(string value)
        {
            if((EncodeStream.GetStringLength<string>(this.label.Value, 493, 474)) >= 1)
            {
                    this.label.Value = PathAndCryptoSupport.JoinPaths<string, string>(this.label.Value, " ", 717, 746);
            }
            
            this.label.Value = PathAndCryptoSupport.JoinPaths<string, string>(this.label.Value, value, 167, 128);
        }

        /// <summary>
        /// The address comparison ignores letter case.
        /// </summary>
        public bool MatchesAddress(string value)
        {
            bool matches = TextCodec.EqualsIgnoreCase(value, this.address);
            return matches;
        }

        internal sealed class WorkItemState
        {
            internal byte Priority;

            internal bool IsQueued;

            internal int RetryCount;

            internal System.Threading.WaitCallback Callback;

            internal bool IsRunning;

            internal bool IsCancelled;

            internal WorkItemState()
            {
            }
        }
    }
}
