using System;
using System.IO;

namespace QuadeRix
{
    /// <summary>
    /// Wraps one S3Connection and exposes its settings and operations. Most setters and operations
    /// turn a ConnectionException into a ClientException, so callers catch one exception type; any
    /// other exception passes through unchanged.
    /// </summary>
    public class CloudConnection : IValueWriter, System.IDisposable
    {
        /// <summary>
        /// These ACL codes are the same numbers that GetAclString and SetAclFromString map to and
        /// from names, so changing one means changing both maps.
        /// </summary>
        public const int AclPrivate = 0;
        public const int AclPublicRead = 1;
        public const int AclPublicReadWrite = 2;
        public const int AclAuthenticatedRead = 3;
        public const int AclBucketOwnerRead = 4;
        public const int AclBucketOwnerFullControl = 5;
        /// <summary>
        /// The proxy codes match the cases in GetProxyTypeString: 0 is "NONE", 1 is "TUNNEL" and 2
        /// is "SOCKS4". Code 3 ("SOCKS5") is accepted by the string mapping but has no constant
        /// here.
        /// </summary>
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;

        /// <summary>
        /// Builds a connection with no listener, so every event raised before SetHandler is called
        /// is dropped.
        /// </summary>
        public CloudConnection() : this((IPackageSink)null)
        {
        }

        private S3Connection client = null;
        private IPackageSink listener = null;

        /// <summary>
        /// The listener may be null; each event method checks for that before forwarding.
        /// </summary>
        public CloudConnection(IPackageSink value)
        {
            listener = value;
            // A ConnectionException thrown while applying the defaults is swallowed, so
            // construction never fails for that reason. If the S3Connection constructor itself
            // throws, client stays null and every later member call fails with a
            // NullReferenceException, not a ClientException.
            try
            {
                // The same instance is passed for both constructor arguments, so the connection
                // reports back to this object, which then forwards the events to the listener.
                client = new S3Connection(this, this);
                ((SignedQueryRequest)client).SetAccessKeyId("");
                // The defaults are applied in order: canned ACL 0 (private), redirect mode 0
                // ("NEVER"), empty strings for paths and list filters, no overwrite, and empty
                // credentials.
                client.SetCannedAcl(0);
                client.IndexOfEndpoint("");
                client.SetRedirectMode(0);
                client.SetLocalPath("");
                client.SetDelimiter("");
                client.SetMarker("");
                client.SetPrefix("");
                client.SetOverwrite(false);
                client.SetAccessKeyId("");
                ((SignedQueryRequest)client).SetSecretKey("");
                // The default timeout is 60. GetTimeout returns this value until SetTimeout
                // changes it.
                client.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Calling Dispose more than once is harmless, because client is set to null after the
        /// first call. After disposal, every other member throws a NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// The listener can be replaced or set to null at any time. Events raised after the change
        /// go to the new value.
        /// </summary>
        public void SetHandler(IPackageSink value)
        {
            listener = value;
        }

        /// <summary>
        /// The "as" cast returns null when the stored value is not a string, so this method never
        /// throws a cast error.
        /// </summary>
        public string GetStringProperty()
        {
            object value = ((SignedQueryRequest)client).GetAccessKeyId();
            return value as string;
        }

        public void SetAccessKeyId(string value)
        {
            try
            {
                ((SignedQueryRequest)client).SetAccessKeyId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetCount()
        {
            int value = client.GetCannedAcl();
            return value;
        }

        /// <summary>
        /// Turns the numeric canned ACL into its name. Any value outside 0 to 5 throws, and the
        /// exception reaches the caller as a ClientException.
        /// </summary>
        public string GetAclString()
        {
            try
            {
                int aclValue = GetCount();
                switch (aclValue)
                {
                    case 0: return "PRIVATE";
                    case 1: return "PUBLIC_READ";
                    case 2: return "PUBLIC_READ_WRITE";
                    case 3: return "AUTHENTICATED_READ";
                    case 4: return "BUCKET_OWNER_READ";
                    case 5: return "BUCKET_OWNER_FULL_CONTROL";
                    default: throw new ConnectionException("The Enum value '" + aclValue + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcl(int value)
        {
            try
            {
                client.SetCannedAcl(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Parses an ACL name and stores its numeric code. Null, an unknown name, or a null result
        /// from trimming all throw a ClientException.
        /// </summary>
        public void SetAclFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The two numbers are passed to EnumParser exactly as given. The lookup below uses
                // the trimmed text, and the original value is used only in the error message.
                string enumStr = EnumParser.TrimText(value, 323, 330);
                if (enumStr != null)
                {
                    // The name table is static and built on first use. Two threads that arrive
                    // together may each build a table; the last assignment wins, and both tables
                    // hold the same entries.
                    if (LookupTables.LookupTable022 == null)
                    {
                        // create and populate the dictionary
                        System.Collections.Generic.Dictionary<string, int> initDict
                            = new System.Collections.Generic.Dictionary<string, int>(6);
                        initDict.Add("PRIVATE", 0);
                        initDict.Add("PUBLIC_READ", 1);
                        initDict.Add("PUBLIC_READ_WRITE", 2);
                        initDict.Add("AUTHENTICATED_READ", 3);
                        initDict.Add("BUCKET_OWNER_READ", 4);
                        initDict.Add("BUCKET_OWNER_FULL_CONTROL", 5);
                        LookupTables.LookupTable022 = initDict;
                    }
                    int result;
                    // TryGetValue avoids a KeyNotFoundException. A miss falls through to the
                    // "invalid" throw below.
                    if (LookupTables.LookupTable022.TryGetValue(enumStr, out result))
                    {
                        // The switch passes only the six known codes on to SetAcl. Any other value
                        // would fall through to the throw.
                        switch (result)
                        {
                            case 0: SetAcl(0); return;
                            case 1: SetAcl(1); return;
                            case 2: SetAcl(2); return;
                            case 3: SetAcl(3); return;
                            case 4: SetAcl(4); return;
                            case 5: SetAcl(5); return;
                        }
                    }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetStringValue()
        {
            object value = client.GetPath();
            return value as string;
        }

        public void SetStringValue(string value)
        {
            try
            {
                client.IndexOfEndpoint(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The bucket list is fetched again on every call, so the count matches only the list as it
        /// was at the moment of the call.
        /// </summary>
        public int GetItemCount()
        {
            int value = client.GetBuckets().Count;
            return value;
        }

        /// <summary>
        /// The index must be in the range 0 to GetItemCount() - 1. Otherwise the list indexer
        /// throws, and that exception is not wrapped as a ClientException.
        /// </summary>
        public string GetItemValue(int index)
        {
            object value = ((ConnectionSettings12)client.GetBuckets()[index]).GetServer();
            return value as string;
        }

        public string GetItemUser(int index)
        {
            object value = ((ConnectionSettings12)client.GetBuckets()[index]).GetUser();
            return value as string;
        }

        /// <summary>
        /// This uses a direct cast, not "as", so a stored value that is not a string throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public string GetItemPassword(int index)
        {
            object value = ((ConnectionSettings12)client.GetBuckets()[index]).GetPassword();
            return (string)value;
        }

        public string GetItemDatabase(int index)
        {
            object value = ((ConnectionSettings12)client.GetBuckets()[index]).GetDatabase();
            return (string)value;
        }

        public bool GetFlag()
        {
            bool value = client.GetFlag();
            return value;
        }

        public void SetFlag(bool value)
        {
            try
            {
                client.SetFlag(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetApiVersion()
        {
            object value = client.GetApiVersion();
            return value as string;
        }

        public void SetApiVersion(string value)
        {
            try
            {
                client.GetResponseHeader(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetRequestPath()
        {
            object value = client.GetRequestPath();
            return value as string;
        }

        public void SetSecretKey(string value)
        {
            try
            {
                client.SetSecretKey(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyId()
        {
            object value = client.GetAccessKeyId();
            return (string)value;
        }

        public void SetEncryptionPassword(string value)
        {
            try
            {
                client.SetEncryptionPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ResetFirewall()
        {
            try
            {
                client.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool GetFirewallAutoDetect()
        {
            bool value = client.GetFirewall().GetFrameworkLabel();
            return value;
        }

        public void SetFirewallAutoDetect(bool value)
        {
            try
            {
                client.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetProxyType()
        {
            int value = client.GetFirewall().GetFirewallType();
            return value;
        }

        /// <summary>
        /// Maps the proxy code to a name. Codes 0 to 3 are valid; any other code throws a
        /// ClientException.
        /// </summary>
        public string GetProxyTypeString()
        {
            try
            {
                int proxyTypeInt = GetProxyType();
                switch (proxyTypeInt)
                {
                    case 0: return "NONE";
                    case 1: return "TUNNEL";
                    case 2: return "SOCKS4";
                    case 3: return "SOCKS5";
                    default: throw new ConnectionException("The Enum value '" + proxyTypeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetProxyType(int value)
        {
            try
            {
                client.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Plain comparisons are used here instead of a table. The match is exact and
        /// case-sensitive, checked against the trimmed text.
        /// </summary>
        public void SetProxyTypeFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 243, 250);
                if (enumStr != null)
                {
                    if (enumStr == "NONE") { SetProxyType(0); return; }
                    if (enumStr == "TUNNEL") { SetProxyType(1); return; }
                    if (enumStr == "SOCKS4") { SetProxyType(2); return; }
                    if (enumStr == "SOCKS5") { SetProxyType(3); return; }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetFirewallHost()
        {
            object value = client.GetFirewall().GetHost();
            return (string)value;
        }

        public void SetFirewallHost(string value)
        {
            try
            {
                client.GetFirewall().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetFirewallPassword()
        {
            object value = client.GetFirewall().GetPassword();
            return value as string;
        }

        public void SetFirewallPassword(string value)
        {
            try
            {
                client.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetFirewallPort()
        {
            int value = client.GetFirewall().GetPort();
            return value;
        }

        public void SetFirewallPort(int value)
        {
            try
            {
                client.GetFirewall().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetFirewallUser()
        {
            object value = client.GetFirewall().GetUser();
            return value as string;
        }

        public void SetFirewallUser(string value)
        {
            try
            {
                client.GetFirewall().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetRedirectMode()
        {
            int value = client.GetRedirectMode();
            return value;
        }

        /// <summary>
        /// Maps the redirect code to a name. Codes 0 to 2 are valid and any other code throws. The
        /// constructor's default of 0 reads back as "NEVER".
        /// </summary>
        public string GetRedirectModeString()
        {
            try
            {
                int redirectModeInt = this.GetRedirectMode();
                switch (redirectModeInt)
                {
                    case 0: return "NEVER";
                    case 1: return "ALWAYS";
                    case 2: return "SAME_SCHEME";
                    default: throw new ConnectionException("The Enum value '" + redirectModeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetRedirectMode(int value)
        {
            try
            {
                client.SetRedirectMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The accepted names are exactly "NEVER", "ALWAYS" and "SAME_SCHEME", matched
        /// case-sensitively after trimming.
        /// </summary>
        public void SetRedirectModeFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 402, 411);
                if (enumStr != null)
                {
                    if (enumStr == "NEVER") { SetRedirectMode(0); return; }
                    if (enumStr == "ALWAYS") { SetRedirectMode(1); return; }
                    if (enumStr == "SAME_SCHEME") { SetRedirectMode(2); return; }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool IsIdle()
        {
            bool value = client.IsIdle();
            return value;
        }

        public string GetLocalPath()
        {
            object value = client.IsConnected2();
            return (string)value;
        }

        public void SetLocalPath(string value)
        {
            try
            {
                client.SetLocalPath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetLocalHost()
        {
            object value = client.GetLocalHost();
            return (string)value;
        }

        public void SetLocalHost(string value)
        {
            try
            {
                client.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public byte[] GetContent()
        {
            object value = client.AddSignatureParameters();
            return value as byte[];
        }

        public void SetContent(byte[] value)
        {
            try
            {
                client.SetBody(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Only the slice from start through start + len is stored. For example, start 2 and len 3
        /// on a 10-byte array stores bytes 2, 3 and 4.
        /// </summary>
        public void SetContent(byte[] value, int start, int len)
        {
            try
            {
                client.SetBody(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The string is turned into bytes with EncodingHelper's default encoding before it is
        /// stored as the body.
        /// </summary>
        public void SetContent(string value)
        {
            try
            {
                client.SetBody(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetDelimiter()
        {
            object value = client.GetDelimiter();
            return (string)value;
        }

        public void SetDelimiter(string value)
        {
            try
            {
                client.SetDelimiter(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetMarker()
        {
            object value = client.GetMarker();
            return value as string;
        }

        public void SetMarker(string value)
        {
            try
            {
                client.SetMarker(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetPrefix()
        {
            object value = client.ResetRequest();
            return value as string;
        }

        public void SetPrefix(string value)
        {
            try
            {
                client.SetPrefix(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Like the bucket list, the object list is read again on each call. Indexed getters need
        /// an index in the range 0 to this count - 1.
        /// </summary>
        public int GetObjectListCount()
        {
            int value = client.GetObjects().Count;
            return value;
        }

        public string GetObjectZone(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetZone();
            return (string)value;
        }

        public string GetObjectAddress(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetAddress();
            return value as string;
        }

        public string GetObjectName(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetName();
            return (string)value;
        }

        public string GetObjectLabel(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetLabel();
            return (string)value;
        }

        public string GetObjectNotes(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetNotes();
            return (string)value;
        }

        /// <summary>
        /// The size is a long, so values above int.MaxValue are not truncated.
        /// </summary>
        public long GetObjectSize(int index)
        {
            long value = ((ServerProfile)client.GetObjects()[index]).GetCount();
            return value;
        }

        public string GetObjectRegion(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetRegion();
            return (string)value;
        }

        public string GetObjectExtra(int index)
        {
            object value = ((ServerProfile)client.GetObjects()[index]).GetExtra();
            return value as string;
        }

        public string GetSecretKeyText()
        {
            object value = client.GetSecretKey();
            return value as string;
        }

        public void SetSecretKeyText(string value)
        {
            try
            {
                client.ParseResponseText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool GetOverwrite()
        {
            bool value = client.GetOverwrite();
            return value;
        }

        public void SetOverwrite(bool value)
        {
            try
            {
                client.SetOverwrite(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetEntryCount()
        {
            int value = client.GetEntries().Count;
            return value;
        }

        /// <summary>
        /// Entries are read through the live list. The SetEntryName and SetEntryValue methods
        /// change the stored item itself, not a copy.
        /// </summary>
        public string GetEntryName(int index)
        {
            object value = ((TextAccumulator2)client.GetEntries()[index]).GetFrameworkLabel();
            return value as string;
        }

        public void SetEntryName(int index, string value)
        {
            try
            {
                ((TextAccumulator2)client.GetEntries()[index]).SetText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetEntryValue(int index)
        {
            object value = ((TextAccumulator2)client.GetEntries()[index]).GetBuffer();
            return value as string;
        }

        public void SetEntryValue(int index, string value)
        {
            try
            {
                ((TextAccumulator2)client.GetEntries()[index]).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The part list is read again on each call. Every GetPart* accessor expects an index below
        /// this count.
        /// </summary>
        public int GetPartCount()
        {
            int value = client.GetParts().Count;
            return value;
        }

        public string GetPartSubject(int index)
        {
            object value = ((ReceiveOptions)client.GetParts()[index]).GetSubject();
            return (string)value;
        }

        public string GetPartRecipient(int index)
        {
            object value = ((ReceiveOptions)client.GetParts()[index]).GetRecipient();
            return value as string;
        }

        public string GetPartSender(int index)
        {
            object value = ((ReceiveOptions)client.GetParts()[index]).GetSender();
            return value as string;
        }

        public string GetPartBody(int index)
        {
            object value = ((ReceiveOptions)client.GetParts()[index]).GetBody();
            return value as string;
        }

        public string GetPartAttachment(int index)
        {
            object value = ((ReceiveOptions)client.GetParts()[index]).GetAttachment();
            return value as string;
        }

        public int GetPartRetryCount(int index)
        {
            int value = ((ReceiveOptions)client.GetParts()[index]).GetRetryCount();
            return value;
        }

        public int GetPartPriority(int index)
        {
            int value = ((ReceiveOptions)client.GetParts()[index]).GetPriority();
            return value;
        }

        /// <summary>
        /// Replaces the proxy settings with a newly built default object, so all earlier proxy
        /// values are discarded together.
        /// </summary>
        public void ResetProxy()
        {
            try
            {
                client.SetProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetProxy(string server, int port)
        {
            try
            {
                client.SetProxy(new ProxySettings2(server, port));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Builds a new proxy settings object from the four values given, replacing the previous
        /// object instead of changing it.
        /// </summary>
        public void SetProxy(string server, int port, string user, string password)
        {
            try
            {
                client.SetProxy(new ProxySettings2(server, port, user, password));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAuthType()
        {
            int value = client.GetProxy().GetFrameworkLabel();
            return value;
        }

        /// <summary>
        /// Maps the proxy authentication code to a name. Codes 0 to 5 are valid and anything else
        /// throws. Note that 3 means "NONE" here, not 0.
        /// </summary>
        public string GetAuthTypeString()
        {
            try
            {
                int authTypeInt = this.GetAuthType();
                switch (authTypeInt)
                {
                    case 0: return "BASIC";
                    case 1: return "DIGEST";
                    case 2: return "PROPRIETARY";
                    case 3: return "NONE";
                    case 4: return "NTLM";
                    case 5: return "NEGOTIATE";
                    default: throw new ConnectionException("The Enum value '" + authTypeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAuthType(int value)
        {
            try
            {
                client.GetProxy().SetStatus(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Uses its own static table, separate from the ACL table, built on first use in the same
        /// way.
        /// </summary>
        public void SetAuthTypeFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 257, 264);
                if (enumStr != null)
                {
                    if (LookupTables.LookupTable023 == null)
                    {
                        // create and populate the dictionary
                        System.Collections.Generic.Dictionary<string, int> initDict
                            = new System.Collections.Generic.Dictionary<string, int>(6);
                        initDict.Add("BASIC", 0);
                        initDict.Add("DIGEST", 1);
                        initDict.Add("PROPRIETARY", 2);
                        initDict.Add("NONE", 3);
                        initDict.Add("NTLM", 4);
                        initDict.Add("NEGOTIATE", 5);
                        LookupTables.LookupTable023 = initDict;
                    }
                    int result;
                    if (LookupTables.LookupTable023.TryGetValue(enumStr, out result))
                    {
                        switch (result)
                        {
                            case 0: SetAuthType(0); return;
                            case 1: SetAuthType(1); return;
                            case 2: SetAuthType(2); return;
                            case 3: SetAuthType(3); return;
                            case 4: SetAuthType(4); return;
                            case 5: SetAuthType(5); return;
                        }
                    }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool GetProxyAutoDetect()
        {
            bool value = client.GetProxy().IsEnabled();
            return value;
        }

        public void SetProxyAutoDetect(bool value)
        {
            try
            {
                client.GetProxy().SetEnabled(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyPassword()
        {
            object value = client.GetProxy().GetPassword();
            return value as string;
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                client.GetProxy().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetProxyPort()
        {
            int value = client.GetProxy().GetPort();
            return value;
        }

        public void SetProxyPort(int value)
        {
            try
            {
                client.GetProxy().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyServer()
        {
            object value = client.GetProxy().GetServerUrl();
            return (string)value;
        }

        public void SetProxyServer(string value)
        {
            try
            {
                client.GetProxy().SetServerUrl(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetCredentialMode()
        {
            int value = client.GetProxy().GetMode();
            return value;
        }

        /// <summary>
        /// Codes 0 to 3 are valid. The names "ALWAYS", "NEVER" and "TUNNEL" appear in other maps
        /// with different numbers, so codes cannot be shared across these maps.
        /// </summary>
        public string GetCredentialModeString()
        {
            try
            {
                int credentialModeInt = this.GetCredentialMode();
                switch (credentialModeInt)
                {
                    case 0: return "AUTOMATIC";
                    case 1: return "ALWAYS";
                    case 2: return "NEVER";
                    case 3: return "TUNNEL";
                    default: throw new ConnectionException("The Enum value '" + credentialModeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetCredentialMode(int value)
        {
            try
            {
                client.GetProxy().SetMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetCredentialModeFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 983, 990);
                if (enumStr != null)
                {
                    if (enumStr == "AUTOMATIC") { SetCredentialMode(0); return; }
                    if (enumStr == "ALWAYS") { SetCredentialMode(1); return; }
                    if (enumStr == "NEVER") { SetCredentialMode(2); return; }
                    if (enumStr == "TUNNEL") { SetCredentialMode(3); return; }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyUser()
        {
            object value = client.GetProxy().GetUserName();
            return value as string;
        }

        public void SetProxyUser(string value)
        {
            try
            {
                client.GetProxy().SetUserName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetContentType()
        {
            object value = client.GetContentType();
            return value as string;
        }

        public void SetContentType(string value)
        {
            try
            {
                client.SetAccessKeyId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetRange()
        {
            object value = client.GetRange();
            return value as string;
        }

        public void SetRange(string value)
        {
            try
            {
                client.SetRange(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBaseSecretKey()
        {
            object value = ((SignedQueryRequest)client).GetSecretKey();
            return value as string;
        }

        public void SetBaseSecretKey(string value)
        {
            try
            {
                ((SignedQueryRequest)client).SetSecretKey(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Resets the accepted certificate to an empty record. The GetAcceptedCert* getters then
        /// read from that empty record.
        /// </summary>
        public void ResetAcceptedCert()
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCert(string encoded)
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The caller's array is cloned, so changing it later does not change the stored
        /// certificate. A null array is passed through as null.
        /// </summary>
        public void SetAcceptedCert(byte[] encoded)
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord(encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCert(int storeType, string store, string password, string subject)
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                client.SetAcceptedCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                // The store bytes and the encoded bytes are each cloned separately when they are
                // not null. The password and subject strings are passed as they are.
                client.SetAcceptedCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertValidFrom()
        {
            object value = client.GetAcceptedCertificate().GetValidFromText();
            return (string)value;
        }

        /// <summary>
        /// The export data is returned as it comes from the record, without a copy.
        /// </summary>
        public byte[] GetAcceptedCertExportData()
        {
            object value = client.GetAcceptedCertificate().GetExportData();
            return value as byte[];
        }

        public void SetAcceptedCertExportData(byte[] value)
        {
            try
            {
                // Loads the certificate into the existing record instead of replacing it, after
                // cloning the input so the caller keeps ownership of its array.
                client.GetAcceptedCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCertExportData(byte[] value, int start, int len)
        {
            try
            {
                client.GetAcceptedCertificate().LoadFromData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCertExportData(string value)
        {
            try
            {
                client.GetAcceptedCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertValidTo()
        {
            object value = client.GetAcceptedCertificate().GetValidToText();
            return (string)value;
        }

        public string GetAcceptedCertEnhancedKeyUsage()
        {
            object value = client.GetAcceptedCertificate().GetEnhancedKeyUsage();
            return (string)value;
        }

        public void SetAcceptedCertEnhancedKeyUsage(string value)
        {
            try
            {
                client.GetAcceptedCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertSshPublicKey()
        {
            object value = client.GetAcceptedCertificate().GetSshPublicKey();
            return (string)value;
        }

        public string GetAcceptedCertSerialNumber()
        {
            object value = client.GetAcceptedCertificate().GetSerialNumber();
            return (string)value;
        }

        public string GetAcceptedCertTextData()
        {
            object value = client.GetAcceptedCertificate().GetTextData();
            return (string)value;
        }

        public bool GetAcceptedCertHasPrivateKey()
        {
            bool value = client.GetAcceptedCertificate().HasPrivateKey();
            return value;
        }

        public string GetAcceptedCertKeyContainer()
        {
            object value = client.GetAcceptedCertificate().GetKeyContainer();
            return value as string;
        }

        public string GetAcceptedCertCharData()
        {
            object value = client.GetAcceptedCertificate().GetCharData();
            return value as string;
        }

        public string GetAcceptedCertKeyAlgorithm()
        {
            object value = client.GetAcceptedCertificate().GetKeyAlgorithmName();
            return value as string;
        }

        public void SetAcceptedCertKeyAlgorithm(string value)
        {
            try
            {
                client.GetAcceptedCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAcceptedCertVersion()
        {
            int value = client.GetAcceptedCertificate().GetVersion();
            return value;
        }

        public string GetAcceptedCertFriendlyName()
        {
            object value = client.GetAcceptedCertificate().GetFriendlyName();
            return (string)value;
        }

        public string GetAcceptedCertSubjectSummary()
        {
            object value = client.GetAcceptedCertificate().GetSubjectSummary();
            return (string)value;
        }

        public byte[] GetAcceptedCertStore()
        {
            object value = client.GetAcceptedCertificate().GetStoreBytes();
            return (byte[])value;
        }

        public void SetAcceptedCertStore(byte[] value)
        {
            try
            {
                client.GetAcceptedCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCertStore(byte[] value, int start, int len)
        {
            try
            {
                client.GetAcceptedCertificate().SetStoreData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAcceptedCertStore(string value)
        {
            try
            {
                client.GetAcceptedCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertStorePath()
        {
            object value = client.GetAcceptedCertificate().GetDotNetLabelText();
            return value as string;
        }

        public void SetAcceptedCertStorePath(string value)
        {
            try
            {
                client.GetAcceptedCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetKeyStoreType()
        {
            int value = client.GetAcceptedCertificate().GetStoreType();
            return value;
        }

        /// <summary>
        /// Covers the 18 store-type codes, 0 to 17, for the accepted certificate. The client and
        /// server certificate versions below use the same numbering.
        /// </summary>
        public string GetKeyStoreTypeString()
        {
            try
            {
                int storeTypeInt = GetKeyStoreType();
                switch (storeTypeInt)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default: throw new ConnectionException("The Enum value '" + storeTypeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyStoreType(int value)
        {
            try
            {
                client.GetAcceptedCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Store-type parsing uses a static table built on first use, with capacity 18 to match its
        /// 18 entries.
        /// </summary>
        public void SetKeyStoreTypeFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 838, 847);
                if (enumStr != null)
                {
                    if (LookupTables.LookupTable024 == null)
                    {
                        // create and populate the dictionary
                        System.Collections.Generic.Dictionary<string, int> initDict
                            = new System.Collections.Generic.Dictionary<string, int>(18);
                        initDict.Add("USER", 0);
                        initDict.Add("MACHINE", 1);
                        initDict.Add("PFXFILE", 2);
                        initDict.Add("PFXBLOB", 3);
                        initDict.Add("JKSFILE", 4);
                        initDict.Add("JKSBLOB", 5);
                        initDict.Add("PEMKEY_FILE", 6);
                        initDict.Add("PEMKEY_BLOB", 7);
                        initDict.Add("PUBLIC_KEY_FILE", 8);
                        initDict.Add("PUBLIC_KEY_BLOB", 9);
                        initDict.Add("SSHPUBLIC_KEY_BLOB", 10);
                        initDict.Add("P7BFILE", 11);
                        initDict.Add("P7BBLOB", 12);
                        initDict.Add("SSHPUBLIC_KEY_FILE", 13);
                        initDict.Add("PPKFILE", 14);
                        initDict.Add("PPKBLOB", 15);
                        initDict.Add("XMLFILE", 16);
                        initDict.Add("XMLBLOB", 17);
                        LookupTables.LookupTable024 = initDict;
                    }
                    int result;
                    // A name that is not in the table falls through to the throw, so "pfxfile" in
                    // lower case is rejected unless EnumParser changes its case.
                    if (LookupTables.LookupTable024.TryGetValue(enumStr, out result))
                    {
                        switch (result)
                        {
                            case 0: SetKeyStoreType(0); return;
                            case 1: SetKeyStoreType(1); return;
                            case 2: SetKeyStoreType(2); return;
                            case 3: SetKeyStoreType(3); return;
                            case 4: SetKeyStoreType(4); return;
                            case 5: SetKeyStoreType(5); return;
                            case 6: SetKeyStoreType(6); return;
                            case 7: SetKeyStoreType(7); return;
                            case 8: SetKeyStoreType(8); return;
                            case 9: SetKeyStoreType(9); return;
                            case 10: SetKeyStoreType(10); return;
                            case 11: SetKeyStoreType(11); return;
                            case 12: SetKeyStoreType(12); return;
                            case 13: SetKeyStoreType(13); return;
                            case 14: SetKeyStoreType(14); return;
                            case 15: SetKeyStoreType(15); return;
                            case 16: SetKeyStoreType(16); return;
                            case 17: SetKeyStoreType(17); return;
                        }
                    }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertSubject()
        {
            object value = client.GetAcceptedCertificate().GetSubjectName();
            return (string)value;
        }

        /// <summary>
        /// Setting the subject reloads the certificate by that subject, so the other
        /// accepted-certificate fields can change as a result.
        /// </summary>
        public void SetAcceptedCertSubject(string value)
        {
            try
            {
                client.GetAcceptedCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertSubjectAltNames()
        {
            object value = client.GetAcceptedCertificate().GetSubjectAltNameText();
            return value as string;
        }

        public string GetAcceptedCertThumbprint()
        {
            object value = client.GetAcceptedCertificate().GetThumbprintText();
            return (string)value;
        }

        public string GetAcceptedCertIssuer()
        {
            object value = client.GetAcceptedCertificate().GetIssuerText();
            return value as string;
        }

        public string GetAcceptedCertKeyUsage()
        {
            object value = client.GetAcceptedCertificate().GetKeyUsageText();
            return value as string;
        }

        public void SetAcceptedCertKeyUsage(string value)
        {
            try
            {
                client.GetAcceptedCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAcceptedCertKeyUsageFlags()
        {
            int value = client.GetAcceptedCertificate().GetKeyUsageFlags();
            return value;
        }

        public void SetAcceptedCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetAcceptedCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAcceptedCertPrivateKeyName()
        {
            object value = client.GetAcceptedCertificate().GetPrivateKeyName();
            return (string)value;
        }

        /// <summary>
        /// Replaces the client certificate with an empty record. Settings made on the previous
        /// record are lost.
        /// </summary>
        public void ResetClientCert()
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(string encoded)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(byte[] encoded)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(int storeType, string store, string password, string subject)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                client.SetClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertValidFrom()
        {
            object value = client.GetClientCertificate().GetValidFromText();
            return value as string;
        }

        public byte[] GetClientCertExportData()
        {
            object value = client.GetClientCertificate().GetExportData();
            return (byte[])value;
        }

        public void SetClientCertExportData(byte[] value)
        {
            try
            {
                client.GetClientCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCertExportData(byte[] value, int start, int len)
        {
            try
            {
                client.GetClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCertExportData(string value)
        {
            try
            {
                client.GetClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertValidTo()
        {
            object value = client.GetClientCertificate().GetValidToText();
            return (string)value;
        }

        public string GetClientCertEnhancedKeyUsage()
        {
            object value = client.GetClientCertificate().GetEnhancedKeyUsage();
            return (string)value;
        }

        public void SetClientCertEnhancedKeyUsage(string value)
        {
            try
            {
                client.GetClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertSshPublicKey()
        {
            object value = client.GetClientCertificate().GetSshPublicKey();
            return value as string;
        }

        public string GetClientCertSerialNumber()
        {
            object value = client.GetClientCertificate().GetSerialNumber();
            return (string)value;
        }

        public string GetClientCertTextData()
        {
            object value = client.GetClientCertificate().GetTextData();
            return value as string;
        }

        public bool GetClientCertHasPrivateKey()
        {
            bool value = client.GetClientCertificate().HasPrivateKey();
            return value;
        }

        public string GetClientCertKeyContainer()
        {
            object value = client.GetClientCertificate().GetKeyContainer();
            return (string)value;
        }

        public string GetClientCertCharData()
        {
            object value = client.GetClientCertificate().GetCharData();
            return (string)value;
        }

        public string GetClientCertKeyAlgorithm()
        {
            object value = client.GetClientCertificate().GetKeyAlgorithmName();
            return value as string;
        }

        public void SetClientCertKeyAlgorithm(string value)
        {
            try
            {
                client.GetClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetClientCertVersion()
        {
            int value = client.GetClientCertificate().GetVersion();
            return value;
        }

        public string GetClientCertFriendlyName()
        {
            object value = client.GetClientCertificate().GetFriendlyName();
            return (string)value;
        }

        public string GetClientCertSubjectSummary()
        {
            object value = client.GetClientCertificate().GetSubjectSummary();
            return value as string;
        }

        public byte[] GetClientCertStore()
        {
            object value = client.GetClientCertificate().GetStoreBytes();
            return value as byte[];
        }

        public void SetClientCertStore(byte[] value)
        {
            try
            {
                client.GetClientCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCertStore(byte[] value, int start, int len)
        {
            try
            {
                client.GetClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetClientCertStore(string value)
        {
            try
            {
                client.GetClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertStorePath()
        {
            object value = client.GetClientCertificate().GetDotNetLabelText();
            return value as string;
        }

        public void SetClientCertStorePath(string value)
        {
            try
            {
                client.GetClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads the store type of the client certificate, not the accepted certificate, even
        /// though it uses the same code table.
        /// </summary>
        public int GetKeyStoreTypeValue()
        {
            int value = client.GetClientCertificate().GetStoreType();
            return value;
        }

        public string GetKeyStoreTypeNameString()
        {
            try
            {
                int storeTypeInt = this.GetKeyStoreTypeValue();
                switch (storeTypeInt)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default: throw new ConnectionException("The Enum value '" + storeTypeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyStoreTypeByValue(int value)
        {
            try
            {
                client.GetClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Each certificate kind builds its own lookup table even though the contents are
        /// identical, so changing the names means updating all three tables and all three reverse
        /// switches.
        /// </summary>
        public void SetKeyStoreTypeByName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 334, 327);
                if (enumStr != null)
                {
                    if (LookupTables.LookupTable025 == null)
                    {
                        // create and populate the dictionary
                        System.Collections.Generic.Dictionary<string, int> initDict
                            = new System.Collections.Generic.Dictionary<string, int>(18);
                        initDict.Add("USER", 0);
                        initDict.Add("MACHINE", 1);
                        initDict.Add("PFXFILE", 2);
                        initDict.Add("PFXBLOB", 3);
                        initDict.Add("JKSFILE", 4);
                        initDict.Add("JKSBLOB", 5);
                        initDict.Add("PEMKEY_FILE", 6);
                        initDict.Add("PEMKEY_BLOB", 7);
                        initDict.Add("PUBLIC_KEY_FILE", 8);
                        initDict.Add("PUBLIC_KEY_BLOB", 9);
                        initDict.Add("SSHPUBLIC_KEY_BLOB", 10);
                        initDict.Add("P7BFILE", 11);
                        initDict.Add("P7BBLOB", 12);
                        initDict.Add("SSHPUBLIC_KEY_FILE", 13);
                        initDict.Add("PPKFILE", 14);
                        initDict.Add("PPKBLOB", 15);
                        initDict.Add("XMLFILE", 16);
                        initDict.Add("XMLBLOB", 17);
                        LookupTables.LookupTable025 = initDict;
                    }
                    int result;
                    if (LookupTables.LookupTable025.TryGetValue(enumStr, out result))
                    {
                        switch (result)
                        {
                            case 0: SetKeyStoreTypeByValue(0); return;
                            case 1: SetKeyStoreTypeByValue(1); return;
                            case 2: SetKeyStoreTypeByValue(2); return;
                            case 3: SetKeyStoreTypeByValue(3); return;
                            case 4: SetKeyStoreTypeByValue(4); return;
                            case 5: SetKeyStoreTypeByValue(5); return;
                            case 6: SetKeyStoreTypeByValue(6); return;
                            case 7: SetKeyStoreTypeByValue(7); return;
                            case 8: SetKeyStoreTypeByValue(8); return;
                            case 9: SetKeyStoreTypeByValue(9); return;
                            case 10: SetKeyStoreTypeByValue(10); return;
                            case 11: SetKeyStoreTypeByValue(11); return;
                            case 12: SetKeyStoreTypeByValue(12); return;
                            case 13: SetKeyStoreTypeByValue(13); return;
                            case 14: SetKeyStoreTypeByValue(14); return;
                            case 15: SetKeyStoreTypeByValue(15); return;
                            case 16: SetKeyStoreTypeByValue(16); return;
                            case 17: SetKeyStoreTypeByValue(17); return;
                        }
                    }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertSubject()
        {
            object value = client.GetClientCertificate().GetSubjectName();
            return (string)value;
        }

        public void SetClientCertSubject(string value)
        {
            try
            {
                client.GetClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertSubjectAltNames()
        {
            object value = client.GetClientCertificate().GetSubjectAltNameText();
            return (string)value;
        }

        public string GetClientCertThumbprint()
        {
            object value = client.GetClientCertificate().GetThumbprintText();
            return (string)value;
        }

        public string GetClientCertIssuer()
        {
            object value = client.GetClientCertificate().GetIssuerText();
            return value as string;
        }

        public string GetClientCertKeyUsage()
        {
            object value = client.GetClientCertificate().GetKeyUsageText();
            return value as string;
        }

        public void SetClientCertKeyUsage(string value)
        {
            try
            {
                client.GetClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetClientCertKeyUsageFlags()
        {
            int value = client.GetClientCertificate().GetKeyUsageFlags();
            return value;
        }

        public void SetClientCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetClientCertPrivateKeyName()
        {
            object value = client.GetClientCertificate().GetPrivateKeyName();
            return (string)value;
        }

        /// <summary>
        /// Server certificate getters read whatever record the connection currently holds. No
        /// setter here replaces that record as a whole.
        /// </summary>
        public string GetServerCertValidFrom()
        {
            object value = client.GetServerCertificate().GetValidFromText();
            return (string)value;
        }

        public byte[] GetServerCertExportData()
        {
            object value = client.GetServerCertificate().GetExportData();
            return value as byte[];
        }

        public void SetServerCertExportData(byte[] value)
        {
            try
            {
                client.GetServerCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetServerCertExportData(byte[] value, int start, int len)
        {
            try
            {
                client.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetServerCertExportData(string value)
        {
            try
            {
                client.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertValidTo()
        {
            object value = client.GetServerCertificate().GetValidToText();
            return (string)value;
        }

        public string GetServerCertEnhancedKeyUsage()
        {
            object value = client.GetServerCertificate().GetEnhancedKeyUsage();
            return (string)value;
        }

        public void SetServerCertEnhancedKeyUsage(string value)
        {
            try
            {
                client.GetServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertSshPublicKey()
        {
            object value = client.GetServerCertificate().GetSshPublicKey();
            return value as string;
        }

        public string GetServerCertSerialNumber()
        {
            object value = client.GetServerCertificate().GetSerialNumber();
            return (string)value;
        }

        public string GetServerCertTextData()
        {
            object value = client.GetServerCertificate().GetTextData();
            return (string)value;
        }

        public bool GetServerCertHasPrivateKey()
        {
            bool value = client.GetServerCertificate().HasPrivateKey();
            return value;
        }

        public string GetServerCertKeyContainer()
        {
            object value = client.GetServerCertificate().GetKeyContainer();
            return (string)value;
        }

        public string GetServerCertCharData()
        {
            object value = client.GetServerCertificate().GetCharData();
            return (string)value;
        }

        public string GetServerCertKeyAlgorithm()
        {
            object value = client.GetServerCertificate().GetKeyAlgorithmName();
            return value as string;
        }

        public void SetServerCertKeyAlgorithm(string value)
        {
            try
            {
                client.GetServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetServerCertVersion()
        {
            int value = client.GetServerCertificate().GetVersion();
            return value;
        }

        public string GetServerCertFriendlyName()
        {
            object value = client.GetServerCertificate().GetFriendlyName();
            return value as string;
        }

        public string GetServerCertSubjectSummary()
        {
            object value = client.GetServerCertificate().GetSubjectSummary();
            return value as string;
        }

        public byte[] GetServerCertStore()
        {
            object value = client.GetServerCertificate().GetStoreBytes();
            return (byte[])value;
        }

        public void SetServerCertStore(byte[] value)
        {
            try
            {
                client.GetServerCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetServerCertStore(byte[] value, int start, int len)
        {
            try
            {
                client.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, start, len));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetServerCertStore(string value)
        {
            try
            {
                client.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertStorePath()
        {
            object value = client.GetServerCertificate().GetDotNetLabelText();
            return value as string;
        }

        public void SetServerCertStorePath(string value)
        {
            try
            {
                client.GetServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads the store type of the server certificate.
        /// </summary>
        public int GetKeyStoreTypeIndex()
        {
            int value = client.GetServerCertificate().GetStoreType();
            return value;
        }

        public string GetKeyStoreTypeDisplayString()
        {
            try
            {
                int storeTypeInt = GetKeyStoreTypeIndex();
                switch (storeTypeInt)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default: throw new ConnectionException("The Enum value '" + storeTypeInt + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyStoreTypeIndex(int value)
        {
            try
            {
                client.GetServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Parses a store-type name for the server certificate using a separate static table with
        /// the same 18 entries.
        /// </summary>
        public void SetKeyStoreTypeIndexFromString(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string enumStr = EnumParser.TrimText(value, 35, 42);
                if (enumStr != null)
                {
                    if (LookupTables.LookupTable026 == null)
                    {
                        // create and populate the dictionary
                        System.Collections.Generic.Dictionary<string, int> initDict
                            = new System.Collections.Generic.Dictionary<string, int>(18);
                        initDict.Add("USER", 0);
                        initDict.Add("MACHINE", 1);
                        initDict.Add("PFXFILE", 2);
                        initDict.Add("PFXBLOB", 3);
                        initDict.Add("JKSFILE", 4);
                        initDict.Add("JKSBLOB", 5);
                        initDict.Add("PEMKEY_FILE", 6);
                        initDict.Add("PEMKEY_BLOB", 7);
                        initDict.Add("PUBLIC_KEY_FILE", 8);
                        initDict.Add("PUBLIC_KEY_BLOB", 9);
                        initDict.Add("SSHPUBLIC_KEY_BLOB", 10);
                        initDict.Add("P7BFILE", 11);
                        initDict.Add("P7BBLOB", 12);
                        initDict.Add("SSHPUBLIC_KEY_FILE", 13);
                        initDict.Add("PPKFILE", 14);
                        initDict.Add("PPKBLOB", 15);
                        initDict.Add("XMLFILE", 16);
                        initDict.Add("XMLBLOB", 17);
                        LookupTables.LookupTable026 = initDict;
                    }
                    int result;
                    if (LookupTables.LookupTable026.TryGetValue(enumStr, out result))
                    {
                        switch (result)
                        {
                            case 0: SetKeyStoreTypeIndex(0); return;
                            case 1: SetKeyStoreTypeIndex(1); return;
                            case 2: SetKeyStoreTypeIndex(2); return;
                            case 3: SetKeyStoreTypeIndex(3); return;
                            case 4: SetKeyStoreTypeIndex(4); return;
                            case 5: SetKeyStoreTypeIndex(5); return;
                            case 6: SetKeyStoreTypeIndex(6); return;
                            case 7: SetKeyStoreTypeIndex(7); return;
                            case 8: SetKeyStoreTypeIndex(8); return;
                            case 9: SetKeyStoreTypeIndex(9); return;
                            case 10: SetKeyStoreTypeIndex(10); return;
                            case 11: SetKeyStoreTypeIndex(11); return;
                            case 12: SetKeyStoreTypeIndex(12); return;
                            case 13: SetKeyStoreTypeIndex(13); return;
                            case 14: SetKeyStoreTypeIndex(14); return;
                            case 15: SetKeyStoreTypeIndex(15); return;
                            case 16: SetKeyStoreTypeIndex(16); return;
                            case 17: SetKeyStoreTypeIndex(17); return;
                        }
                    }
                }
                // not one of the available literals
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertSubject()
        {
            object value = client.GetServerCertificate().GetSubjectName();
            return value as string;
        }

        public void SetServerCertSubject(string value)
        {
            try
            {
                client.GetServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertSubjectAltNames()
        {
            object value = client.GetServerCertificate().GetSubjectAltNameText();
            return (string)value;
        }

        public string GetServerCertThumbprint()
        {
            object value = client.GetServerCertificate().GetThumbprintText();
            return (string)value;
        }

        public string GetServerCertIssuer()
        {
            object value = client.GetServerCertificate().GetIssuerText();
            return value as string;
        }

        public string GetServerCertKeyUsage()
        {
            object value = client.GetServerCertificate().GetKeyUsageText();
            return value as string;
        }

        public void SetServerCertKeyUsage(string value)
        {
            try
            {
                client.GetServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetServerCertKeyUsageFlags()
        {
            int value = client.GetServerCertificate().GetKeyUsageFlags();
            return value;
        }

        public void SetServerCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerCertPrivateKeyName()
        {
            object value = client.GetServerCertificate().GetPrivateKeyName();
            return value as string;
        }

        public string GetStatusText()
        {
            object value = client.GetStatusText();
            return value as string;
        }

        public int GetTimeout()
        {
            int value = client.GetTimeout();
            return value;
        }

        public void SetTimeout(int value)
        {
            try
            {
                client.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reports whether the connection uses HTTPS.
        /// </summary>
        public bool GetFlagPl()
        {
            bool value = client.GetUseHttps();
            return value;
        }

        public void SetFlagKs(bool value)
        {
            try
            {
                client.SetUseHttps(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reports whether the connection uses path-style addressing.
        /// </summary>
        public bool GetFlagPq()
        {
            bool value = client.GetUsePathStyle();
            return value;
        }

        public void SetFlagKn(bool value)
        {
            try
            {
                client.SetUsePathStyle(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddHeader(string name, string value)
        {
            try
            {
                client.AbortMultipartUpload(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetHeader(string name, string value)
        {
            try
            {
                client.SetMetadata(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void RemoveHeader(string name, string value)
        {
            try
            {
                client.CompleteMultipartUpload(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The client is cast to SessionBase to read a configuration value by name. The result is
        /// cast directly, so a stored value that is not a string throws InvalidCastException after
        /// the try block, and that exception is not wrapped.
        /// </summary>
        public string ResolveHost(string name)
        {
            object value;
            try
            {
                value = ((SessionBase)client).GetConfigValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return (string)value;
        }

        public void SetRequestValues(string source, string target, string extra)
        {
            try
            {
                client.CopyObject(source, target, extra);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void CopyPart(string source, string target, string uploadId, int partNumber, string range)
        {
            try
            {
                client.CopyPart(source, target, uploadId, partNumber, range);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void CreateBucket()
        {
            try
            {
                client.CreateBucket();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void PutObject(string objectName)
        {
            try
            {
                client.PutObject(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void DeleteBucket()
        {
            try
            {
                client.DeleteBucket();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void DeleteObject(string objectName)
        {
            try
            {
                client.DeleteObject(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void DoEvents()
        {
            try
            {
                client.DoEvents();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The value is read inside the try block but converted after it. "as" returns null when
        /// the location is not a string.
        /// </summary>
        public string GetBucketLocation()
        {
            object value;
            try
            {
                value = client.FetchBucketLocation();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return value as string;
        }

        /// <summary>
        /// The expiry is passed to the connection unchanged. Its unit and range are set by the
        /// connection.
        /// </summary>
        public string GetPresignedUrl(string objectName, int expires)
        {
            object value;
            try
            {
                value = client.GetPresignedUrl(objectName, expires);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return value as string;
        }

        public void GetObject(string objectName)
        {
            try
            {
                client.GetObject(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void HeadObject(string objectName)
        {
            try
            {
                client.HeadObject(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void GetTorrent(string objectName)
        {
            try
            {
                client.GetTorrent(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetResponseHeader(string name)
        {
            object value;
            try
            {
                value = ((SignedQueryRequest)client).GetResponseHeader(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return value as string;
        }

        /// <summary>
        /// Sends an abort request to the connection. A ConnectionException raised by the abort is
        /// wrapped like those from any other operation.
        /// </summary>
        public void Interrupt()
        {
            try
            {
                client.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ListBuckets()
        {
            try
            {
                client.ListBuckets();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ListMultipartUploads()
        {
            try
            {
                client.ListMultipartUploads();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ListObjects()
        {
            try
            {
                client.ListObjects();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ListParts(string objectName, string uploadId)
        {
            try
            {
                client.ListParts(objectName, uploadId);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void Reset()
        {
            try
            {
                client.ResetState();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ResetHeaders()
        {
            try
            {
                client.ResetHeaders();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Sends a request built from the method, object name and data given. A result that is not
        /// a string throws InvalidCastException outside the try block.
        /// </summary>
        public string ProcessRequest(string method, string objectName, string data)
        {
            object value;
            try
            {
                value = client.ProcessRequest(method, objectName, data);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return (string)value;
        }

        /// <summary>
        /// The stream must really be a StreamWrapper. Any other Stream fails the cast with an
        /// InvalidCastException, which is raised inside the try block but is not caught or wrapped.
        /// </summary>
        public void SetContentStreamAndClose(System.IO.Stream stream)
        {
            try
            {
                client.SetContentStreamAndClose((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetContentStream(System.IO.Stream stream)
        {
            try
            {
                client.SetContentStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The returned upload id is the one that UploadPart, ListParts and CopyPart expect for the
        /// same object.
        /// </summary>
        public string InitiateMultipartUpload(string objectName)
        {
            object value;
            try
            {
                value = client.InitiateMultipartUpload(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
            return (string)value;
        }

        public void PutBucketAcl()
        {
            try
            {
                client.PutBucketAcl();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void PutObjectAcl(string objectName)
        {
            try
            {
                client.PutObjectAcl(objectName);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The partNumber and uploadId must belong to an upload started with
        /// InitiateMultipartUpload for the same objectName.
        /// </summary>
        public void UploadPart(string objectName, int partNumber, string uploadId)
        {
            try
            {
                client.UploadPart(objectName, partNumber, uploadId);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The event methods below are called by the connection and forwarded to the listener. Each
        /// is virtual so a subclass can intercept events, and each does nothing when no listener is
        /// set.
        /// </summary>
        public virtual void WriteQuintet(string str0, string str1, string str2, string str3, string str4)
        {
            if (listener != null)
            {
                listener.OnSessionOpened(str0, str1, str2, str3, str4);
            }
        }

        public virtual void SetMarkerText(int i0, string str1)
        {
            if (listener != null)
            {
                listener.OnStatusChanged(i0, str1);
            }
        }

        public virtual void SetEntryText(int i0, string str1)
        {
            if (listener != null)
            {
                listener.OnErrorReceived(i0, str1);
            }
        }

        public virtual void EndEntry(int i0)
        {
            if (listener != null)
            {
                listener.OnHeartbeat(i0);
            }
        }

        public virtual void SetTagText(int i0, string str1)
        {
            if (listener != null)
            {
                listener.OnNotificationReceived(i0, str1);
            }
        }

        public virtual void SetPairText(string str0, string str1)
        {
            if (listener != null)
            {
                listener.OnUserJoined(str0, str1);
            }
        }

        public virtual void WriteEntry(string str0, string str1, long l2, string str3, string str4, string str5, string str6, string str7)
        {
            if (listener != null)
            {
                listener.OnRecordUpdated(str0, str1, l2, str3, str4, str5, str6, str7);
            }
        }

        public virtual void WriteExtendedEntry(int i0, string str1, string str2, int i3, string str4, string str5, string str6)
        {
            if (listener != null)
            {
                listener.OnRequestCompleted(i0, str1, str2, i3, str4, str5, str6);
            }
        }

        public virtual void SetSuffixText(string str0, string str1)
        {
            if (listener != null)
            {
                listener.OnMessageReceived(str0, str1);
            }
        }

        /// <summary>
        /// The byte array and bool array are passed by reference, so the listener sees, and can
        /// change, the same arrays the connection holds.
        /// </summary>
        public virtual void WriteFlaggedBlock(byte[] ba0, string str1, string str2, string str3, bool[] ba4)
        {
            if (listener != null)
            {
                listener.OnFileChunkReceived(ba0, str1, str2, str3, ba4);
            }
        }

        public virtual void WriteHint(string str0)
        {
            if (listener != null)
            {
                listener.OnWarning(str0);
            }
        }

        public virtual void BeginEntry(int i0)
        {
            if (listener != null)
            {
                listener.OnTimeout(i0);
            }
        }

        public virtual void WriteIndexedEntry(string str0, int i1, string str2)
        {
            if (listener != null)
            {
                listener.OnCommandAcknowledged(str0, i1, str2);
            }
        }

        /// <summary>
        /// The long argument allows positions beyond int.MaxValue. The block array is forwarded
        /// without a copy.
        /// </summary>
        public virtual void WriteBlock(int i0, long l1, int i2, byte[] ba3)
        {
            if (listener != null)
            {
                listener.OnDataPacketReceived(i0, l1, i2, ba3);
            }
        }

        /// <summary>
        /// A plain data holder. A new instance has zero, false and null field values until they are
        /// set.
        /// </summary>
        internal sealed class ConnectionSettings
        {
            internal string Name;
            internal string Address;
            internal int Port;
            internal int Retries;
            internal long Timestamp;
            internal long Expiry;
            internal bool IsSecure;
            internal bool IsEnabled;
            internal int Limit;
            internal int Offset;
            internal bool IsCompressed;
            internal byte[] Payload;
            internal int Flags;

            internal ConnectionSettings()
            {
            }
        }
    }
}
