/*
 * Wraps one adapter object, created and given defaults in the constructor and kept in pair.First,
 * behind flat getter, setter and action methods, and relays the adapter's callbacks to an optional
 * sink kept in pair.Second. Proxy settings are reached through the adapter's GetFirewallConfig(),
 * and three certificate records through GetTrustedServerCertificate(), GetSslClientCertificate()
 * and GetPeerCertificate(), with a near-identical accessor set repeated for each record. Integer
 * codes for proxy type, certificate store type, log level and transfer mode also have *Name
 * getters and setters that translate to and from fixed upper-case names, using switch statements
 * one way and comparisons or cached dictionaries the other. Dispose releases the adapter and
 * clears pair.First, after which the facade can no longer reach it.
 */
namespace QuadeRix {
    using MelmeTro;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Facade over one adapter held in pair.First. The listener in pair.Second gets transfer events
    /// and server messages. Setters turn a ConnectionException into an MelmeTroErrorException.
    /// Getters do not catch, so they can throw the inner exception as is.
    /// </summary>
    public class ConnectionFacade2 : TransferClientBase, IRecordEvents, IClientSession, IDisposable
    {
        /// <summary>
        /// LayoutKind.Auto lets the runtime choose field order and padding, so this struct has no
        /// fixed memory layout and cannot be marshalled to unmanaged code by position.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ConnectionHandle
        {
            internal IMessageSubscriptionSink Handle;
        }

        internal sealed class ConnectionState2
        {
            internal BusConnection2 Client;
            internal CachedSheetReader.CachedCell[] Entries;

            internal ConnectionState2()
            {
            }
        }

        /// <summary>
        /// Codes 0 to 3 for the firewall config's proxy type; GetProxyTypeName switches on these
        /// constants and SetProxyTypeName passes them to SetProxyType, translating to and from
        /// NONE, TUNNEL, SOCKS4 and SOCKS5.
        /// </summary>
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;
        /// <summary>
        /// The log-level name methods further down use the same numbers 0, 1 and 2 as plain
        /// literals rather than these constants, under the names AUTOMATIC, IMPLICIT and EXPLICIT.
        /// </summary>
        public const int SslAutomatic = 0;
        public const int SslImplicit = 1;
        public const int SslExplicit = 2;
        /// <summary>
        /// Holds the adapter in First and the event sink in Second. First is set by the constructor
        /// and cleared by Dispose; after that, any member that calls through First throws
        /// NullReferenceException, which the ConnectionException catches do not intercept. Second
        /// may be null at any time, and every event-forwarding method checks it before use.
        /// </summary>
        private PolicyInformation.PairHolder pair;

        /// <summary>
        /// Builds a facade with no sink, so adapter callbacks are dropped until SetHandler supplies
        /// one.
        /// </summary>
        public ConnectionFacade2() : this((IConnectionSink)null)
        {
        }

        /// <summary>
        /// The sink is stored before the adapter exists, so any callback the adapter makes through
        /// this facade during the default-setting calls already finds it in pair.Second.
        /// </summary>
        public ConnectionFacade2(IConnectionSink sink)
        {
            this.pair = new PolicyInformation.PairHolder();
            this.pair.Second = sink;
            // A ConnectionException from the adapter's constructor or from any default call is
            // swallowed: construction still succeeds, the calls after the failing one are skipped,
            // and if the adapter constructor itself failed, First stays null.
            try
            {
                // The facade is passed in both argument positions; it implements IRecordEvents and
                // IClientSession, and its forwarding members at the end of the class relay to
                // pair.Second.
                this.pair.First = new ForwardingAdapter(this, this);
                // These defaults use the same adapter calls as the public setters, which gives a
                // new facade this starting state: host name (SetHostName) empty, remote directory
                // (SetRemoteDirectory) empty, passive mode false, binary mode true, account name
                // and password empty, host fingerprint and key passphrase empty, log level code 0,
                // keep-alive value 60, transfer mode 0 and locale empty.
                this.pair.First.iK("");
                this.pair.First.SetUser("");
                this.pair.First.iC(false);
                this.pair.First.iD(true);
                this.pair.First.iV("");
                this.pair.First.iM("");
                this.pair.First.SetHeaderText("");
                this.pair.First.ig("");
                // GetRecipient is the call SetLogLevel makes; here it applies code 0, which is the
                // code SetLogLevelName sends for AUTOMATIC.
                this.pair.First.GetRecipient(0);
                // This adapter SetTimeout is the one SetKeepAliveInterval reaches; the facade's
                // own SetTimeout goes to the adapter's SetPortNumber instead.
                this.pair.First.SetTimeout(60);
                // Transfer type 0 is the code SetTransferModeName sends for DEFAULT.
                this.pair.First.SetTransferType(0);
                this.pair.First.ib("");
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Disposes the adapter and drops the reference; the null check makes a second Dispose call
        /// do nothing. The sink in pair.Second is left in place.
        /// </summary>
        public void Dispose()
        {
            if (this.pair.First != null)
            {
                this.pair.First.Dispose();
                this.pair.First = null;
            }
        }

        /// <summary>
        /// Replaces or clears the sink. The forwarding methods read pair.Second at each event, so
        /// the new sink receives the next event, and passing null makes them drop events. This
        /// setter touches no adapter, so it has no try block.
        /// </summary>
        public void SetHandler(IConnectionSink sink)
        {
            this.pair.Second = sink;
        }

        /// <summary>
        /// The 'as string' cast gives null, not an exception, when WM() returns something other
        /// than a string; getters written with '(string)(object)' throw InvalidCastException in
        /// that case instead.
        /// </summary>
        public string GetServerBanner()
        {
            return this.pair.First.WM() as string;
        }

        /// <summary>
        /// Forwards to iK, the same call the constructor makes first with an empty string.
        /// </summary>
        public void SetHostName(string value)
        {
            try
            {
                this.pair.First.iK(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Forwards to the adapter's SetFileName; the constructor sets no default through this
        /// call, so the starting value is whatever the adapter holds.
        /// </summary>
        public void SetUserName(string value)
        {
            try
            {
                this.pair.First.SetFileName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Reads IsSessionConnected on each call; the facade keeps no session flag of its own.
        /// </summary>
        public bool IsSessionOpen()
        {
            return this.pair.First.IsSessionConnected();
        }

        public void SetSecureMode(bool value)
        {
            try
            {
                this.pair.First.ConnectOrDisconnect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Counts the list that GetDirEntries returns, via Pop3Connection.CountItems. The list is
        /// requested from the adapter on each call, so the count and the per-index getters below
        /// see whatever list the adapter holds at that moment.
        /// </summary>
        public int GetItemCount()
        {
            return Pop3Connection.CountItems<ArrayList>(this.pair.First.GetDirEntries(), 125, '1');
        }

        /// <summary>
        /// Each per-index getter fetches the entry through ListItemGetter.x on the current
        /// GetDirEntries list and casts it to TransferRecord; an entry of any other type throws
        /// InvalidCastException, which the class does not wrap. The index goes to ListItemGetter.x
        /// unchecked.
        /// </summary>
        public string GetItemName(int index)
        {
            return (string)(object)((TransferRecord)ListItemGetter.x<ArrayList>(this.pair.First.GetDirEntries(), index, '˱', 704)).GetLabel();
        }

        /// <summary>
        /// Returns the record's GetOsMajorVersion value; the hard cast throws InvalidCastException
        /// if that value is not a string.
        /// </summary>
        public string GetItemText(int index)
        {
            return (string)(object)((TransferRecord)ListItemGetter.x<ArrayList>(this.pair.First.GetDirEntries(), index, 'Δ', 933)).GetOsMajorVersion();
        }

        /// <summary>
        /// GetItemSize and GetItemFlag pass the same extra arguments to ListItemGetter.x and differ
        /// only in which TransferRecord accessor they read.
        /// </summary>
        public long GetItemSize(int index)
        {
            return ((TransferRecord)ListItemGetter.x<ArrayList>(this.pair.First.GetDirEntries(), index, 'ȕ', 548)).GetSize();
        }

        /// <summary>
        /// Unlike GetItemName and GetItemText, this uses 'as string', so a note that is not a
        /// string comes back as null.
        /// </summary>
        public string GetItemLabel(int index)
        {
            return ((TransferRecord)ListItemGetter.x<ArrayList>(this.pair.First.GetDirEntries(), index, '[', 106)).GetNote() as string;
        }

        public bool GetItemFlag(int index)
        {
            return ((TransferRecord)ListItemGetter.x<ArrayList>(this.pair.First.GetDirEntries(), index, 'ȕ', 548)).GetIsActive();
        }

        /// <summary>
        /// Returns ReadResponseLoop's result; the facade adds no readiness state of its own.
        /// </summary>
        public bool IsReady()
        {
            return this.pair.First.ReadResponseLoop();
        }

        public long GetTotalBytes()
        {
            return this.pair.First.GetFileSizeSafe();
        }

        /// <summary>
        /// A GetModifiedTimeSafe result that is not a string comes back as null rather than
        /// throwing.
        /// </summary>
        public string GetStatusText()
        {
            return this.pair.First.GetModifiedTimeSafe() as string;
        }

        /// <summary>
        /// Hands a newly constructed FirewallSettings to ChangeFirewall. The members from IsEnabled
        /// through SetProxyPassword reach the settings by calling GetFirewallConfig() each time, so
        /// none of them keeps a reference to a replaced settings object.
        /// </summary>
        public void ClearAll()
        {
            try
            {
                this.pair.First.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Reads the firewall config's GetFrameworkLabel; SetEnabled below writes through
        /// SetAutoDetect.
        /// </summary>
        public bool IsEnabled()
        {
            return this.pair.First.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetEnabled(bool value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Returns the raw code; GetProxyTypeName turns it into a name and throws for codes outside
        /// ProxyNone to ProxySocks5.
        /// </summary>
        public int GetProxyType()
        {
            return this.pair.First.GetFirewallConfig().GetFirewallType();
        }

        /// <summary>
        /// Turns the current proxy code into its name. A code outside 0 to 3 throws, wrapped as
        /// MelmeTroErrorException.
        /// </summary>
        public string GetProxyTypeName()
        {
            // result is typed object and is cast to string only after the try; every case assigns
            // it and the default case throws, so no path reaches the return with it unset.
            int value;
            object result;
            try
            {
                // Calling GetProxyType inside the try means a ConnectionException from the
                // firewall config read is wrapped here, whereas calling GetProxyType directly lets
                // it through unwrapped.
                value = this.GetProxyType();
                switch (value)
                {
                    case ProxyNone:
                        result = "NONE";
                        break;
                    case ProxyTunnel:
                        result = "TUNNEL";
                        break;
                    case ProxySocks4:
                        result = "SOCKS4";
                        break;
                    case ProxySocks5:
                        result = "SOCKS5";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 618, 522));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return (string)result;
        }

        /// <summary>
        /// No range check happens in the facade; the value goes straight to SetFirewallType.
        /// </summary>
        public void SetProxyType(int value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Turns a proxy name into its code. Null is rejected first with a ConnectionException that
        /// the catch below wraps. The text then goes through EnumParser.TrimText; a non-string
        /// result skips every comparison and falls to the invalid-value throw. Names are tested in
        /// the order NONE, TUNNEL, SOCKS4, SOCKS5, and the first match sets the code and returns.
        /// Example: a name matching SOCKS4 calls SetProxyType(2).
        /// </summary>
        public void SetProxyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = (object)EnumParser.TrimText<string>(value, 564, 573) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'ƣ', 'ƞ'))
                    {
                        // SetProxyType has its own try, so a ConnectionException raised while
                        // storing the code is wrapped inside that call.
                        this.SetProxyType(ProxyNone);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'å', 'Ø'))
                    {
                        this.SetProxyType(ProxyTunnel);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", '\u008F', '²'))
                    {
                        this.SetProxyType(ProxySocks4);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'ŕ', 'Ũ'))
                    {
                        this.SetProxyType(ProxySocks5);
                        return;
                    }
                }
                // The message quotes the caller's value as passed, not the trimmed text that was
                // compared.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The host is read from the config returned at this moment; a non-string result comes back
        /// as null through 'as string'.
        /// </summary>
        public string GetProxyHost()
        {
            return (object)this.pair.First.GetFirewallConfig().GetHost() as string;
        }

        /// <summary>
        /// The host string goes to the firewall config unchanged; the facade does not validate or
        /// trim it.
        /// </summary>
        public void SetProxyHost(string value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// GetProxyUser and SetProxyUser both go through the firewall config's Password accessors,
        /// while GetProxyPassword and SetProxyPassword go through its User accessors, so each
        /// getter reads the accessor its own matching setter writes.
        /// </summary>
        public string GetProxyUser()
        {
            return (object)this.pair.First.GetFirewallConfig().GetPassword() as string;
        }

        public void SetProxyUser(string value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The port is read and written as a plain int, with no range check in the facade.
        /// </summary>
        public int GetProxyPort()
        {
            return this.pair.First.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetProxyPassword()
        {
            return (object)this.pair.First.GetFirewallConfig().GetUser() as string;
        }

        /// <summary>
        /// Writes the config's User accessor, which GetProxyPassword reads back.
        /// </summary>
        public void SetProxyPassword(string value)
        {
            try
            {
                this.pair.First.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Reads the adapter's IsIdle directly, not a value from GetFirewallConfig().
        /// </summary>
        public bool IsProxyEnabled()
        {
            return this.pair.First.IsIdle();
        }

        /// <summary>
        /// The adapter is cast to TransferConnection to reach GetResponseText; if the adapter is
        /// not one, the cast throws InvalidCastException, which is not wrapped. After Dispose the
        /// cast of null succeeds and the call then throws NullReferenceException.
        /// </summary>
        public string GetProxyCommand()
        {
            return (string)(object)((TransferConnection)this.pair.First).GetResponseText();
        }

        public string GetLocalPath()
        {
            return (string)(object)this.pair.First.GetTargetFilePath();
        }

        /// <summary>
        /// Forwards to the adapter's SetUser, which the constructor also calls with an empty
        /// string; GetRemoteDirectory reads GetLocalHost, the accessor that SetDirectoryFilter
        /// writes.
        /// </summary>
        public void SetRemoteDirectory(string value)
        {
            try
            {
                this.pair.First.SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetRemoteDirectory()
        {
            return (string)(object)this.pair.First.GetLocalHost();
        }

        /// <summary>
        /// Writes SetLocalHost, the accessor whose getter GetRemoteDirectory uses.
        /// </summary>
        public void SetDirectoryFilter(string value)
        {
            try
            {
                this.pair.First.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Passive mode is read through WN and written through iC; the constructor starts it at
        /// false.
        /// </summary>
        public bool IsPassiveMode()
        {
            return this.pair.First.WN();
        }

        public void SetPassiveMode(bool value)
        {
            try
            {
                this.pair.First.iC(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Binary mode is read through WR and written through iD; the constructor starts it at
        /// true.
        /// </summary>
        public bool IsBinaryMode()
        {
            return this.pair.First.WR();
        }

        public void SetBinaryMode(bool value)
        {
            try
            {
                this.pair.First.iD(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Read through Wc and written through iV; the constructor sets it to an empty string.
        /// </summary>
        public string GetAccountName()
        {
            return (string)(object)this.pair.First.Wc();
        }

        public void SetAccountName(string value)
        {
            try
            {
                this.pair.First.iV(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Read through Wh with 'as string' and written through iM; empty after construction.
        /// </summary>
        public string GetAccountPassword()
        {
            return (object)this.pair.First.Wh() as string;
        }

        public void SetAccountPassword(string value)
        {
            try
            {
                this.pair.First.iM(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Read through GetRemoteHostText and written through SetHeaderText; empty after
        /// construction.
        /// </summary>
        public string GetHostFingerprint()
        {
            return (string)(object)this.pair.First.GetRemoteHostText();
        }

        public void SetHostFingerprint(string value)
        {
            try
            {
                this.pair.First.SetHeaderText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Read through Wh's neighbour WO with 'as string' and written through ig; empty after
        /// construction.
        /// </summary>
        public string GetKeyPassphrase()
        {
            return (object)this.pair.First.WO() as string;
        }

        public void SetKeyPassphrase(string value)
        {
            try
            {
                this.pair.First.ig(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// GetTimeout and SetTimeout use the adapter's port-number accessors; the constructor does
        /// not call them, so the starting value is whatever the adapter holds.
        /// </summary>
        public int GetTimeout()
        {
            return this.pair.First.GetPortNumber();
        }

        public void SetTimeout(int value)
        {
            try
            {
                this.pair.First.SetPortNumber(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Each Send* overload hands a newly built CertificateRecord to
        /// SetTrustedServerCertificate. The getters and setters from GetCertificateSubject to
        /// GetStoreVersion call GetTrustedServerCertificate() afresh on each call and act on
        /// whatever record it returns. This overload uses the parameterless record constructor.
        /// </summary>
        public void SendEmpty()
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Builds the record from a single string argument.
        /// </summary>
        public void SendText(string value)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// A non-null array is passed through SinkBase.CloneObject and cast back to byte[] before
        /// the record is built, while null is passed on as null without that call. The other byte[]
        /// overloads, SetCertificateData and SetCertificateRaw follow the same pattern.
        /// </summary>
        public void SendBytes(byte[] value)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 462, 'ǃ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Four-part form: a store-type code, the store as a string, a password and a subject
        /// string; no argument here is an array, so nothing passes through CloneObject.
        /// </summary>
        public void SendRecord(int storeType, string store, string password, string subject)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Same as SendRecord, but the subject arrives as bytes, which go through CloneObject when
        /// non-null.
        /// </summary>
        public void SendRecordBytes(int storeType, string store, string password, byte[] subjectData)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subjectData != null ? (byte[])SinkBase.CloneObject<Array>(subjectData, 269, 'Ā') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Store given as bytes (through CloneObject when non-null), subject given as a string.
        /// </summary>
        public void SendBlock(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 416, 'ƭ') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Both store and subject given as bytes; each non-null array goes through CloneObject
        /// separately, and a null in either position stays null.
        /// </summary>
        public void SendDualBlock(int storeType, byte[] store, string password, byte[] subjectData)
        {
            try
            {
                this.pair.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 753, '˼') : null, password, subjectData != null ? (byte[])SinkBase.CloneObject<Array>(subjectData, 91, 'V') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The first-slot getters each read one accessor of the current record; this one returns
        /// GetValidFromText with a hard cast, which throws InvalidCastException for a non-string
        /// value.
        /// </summary>
        public string GetCertificateSubject()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetValidFromText();
        }

        /// <summary>
        /// Returns GetExportData through a hard cast to byte[]; the array the record returns is
        /// handed to the caller without a CloneObject step.
        /// </summary>
        public byte[] GetCertificateData()
        {
            return (byte[])(object)this.pair.First.GetTrustedServerCertificate().GetExportData();
        }

        /// <summary>
        /// Loads raw bytes into the current first-slot record via LoadFromData, after CloneObject
        /// for a non-null array.
        /// </summary>
        public void SetCertificateData(byte[] value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 697, 'ʴ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Slice form: data, offset and length go to EncodingHelper.SliceBytes with no checks in
        /// the facade, and its result is loaded directly, without a CloneObject step.
        /// </summary>
        public void SetCertificateSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Text form: EncodingHelper.EncodeDefault turns the string into bytes, which LoadFromData
        /// then takes like SetCertificateData's input.
        /// </summary>
        public void SetCertificateText(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertificateIssuer()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetValidToText();
        }

        /// <summary>
        /// GetCertificateSerial reads and SetCertificateAlias writes the record's EnhancedKeyUsage
        /// accessors, so they form one read and write pair.
        /// </summary>
        public string GetCertificateSerial()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetEnhancedKeyUsage() as string;
        }

        public void SetCertificateAlias(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertificateThumbprint()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetSshPublicKey() as string;
        }

        public string GetCertificatePath()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetSerialNumber();
        }

        public string GetCertificateChain()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetTextData() as string;
        }

        /// <summary>
        /// Returns the record's HasPrivateKey result unchanged.
        /// </summary>
        public bool IsCertificateValid()
        {
            return this.pair.First.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetCertificateExpiry()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetKeyContainer() as string;
        }

        public string GetCertificateKeyName()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetCharData() as string;
        }

        /// <summary>
        /// GetCertificateFormat reads GetKeyAlgorithmName and SetCertificateFormat writes
        /// SetKeyAlgorithm on the same record.
        /// </summary>
        public string GetCertificateFormat()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetKeyAlgorithmName();
        }

        public void SetCertificateFormat(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The version is returned as the record's int, with no mapping in the facade.
        /// </summary>
        public int GetCertificateVersion()
        {
            return this.pair.First.GetTrustedServerCertificate().GetVersion();
        }

        public string GetCertificateStore()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetFriendlyName();
        }

        public string GetCertificateSource()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetSubjectSummary() as string;
        }

        /// <summary>
        /// GetCertificateRaw reads GetStoreBytes; the three SetCertificateRaw setters write
        /// SetStoreData from bytes through CloneObject, a slice or encoded text, in the same three
        /// forms as the LoadFromData setters above.
        /// </summary>
        public byte[] GetCertificateRaw()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetStoreBytes() as byte[];
        }

        public void SetCertificateRaw(byte[] value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 114, '\u007F') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertificateRawSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertificateRawText(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// GetCertificateOwner reads GetDotNetLabelText while SetCertificateOwner writes
        /// SetStorePath.
        /// </summary>
        public string GetCertificateOwner()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetDotNetLabelText();
        }

        public void SetCertificateOwner(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Returns the record's store-type code; GetStoreTypeName names codes 0 to 17.
        /// </summary>
        public int GetStoreType()
        {
            return this.pair.First.GetTrustedServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Maps store-type codes 0 to 17 to fixed names, for example 2 to PFXFILE and 13 to
        /// SSHPUBLIC_KEY_FILE. Any other code throws a ConnectionException that the catch rethrows
        /// as MelmeTroErrorException; GetStoreType runs inside the try, so its own
        /// ConnectionException is wrapped too. This switch and the table in SetStoreTypeName must
        /// list the same names and codes, as must their Alt and Third copies.
        /// </summary>
        public string GetStoreTypeName()
        {
            int value;
            object result;
            try
            {
                value = this.GetStoreType();
                switch (value)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 1017, 921));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return (string)result;
        }

        public void SetStoreType(int value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Turns a store-type name into its code through a static dictionary rather than a chain of
        /// comparisons. Null is rejected first; the TrimText result must be a string, and a name
        /// not found in the table falls through to the invalid-value throw.
        /// </summary>
        public void SetStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                object trimmed = EnumParser.TrimText<string>(value, 250, 243);
                if (trimmed is string)
                {
                    // The table is built on first use and kept in LookupTables.LookupTable092 for
                    // every later call on every instance. Without a lock two threads can both see
                    // null and both build it; the tables are identical, so whichever assignment
                    // lands last serves the same lookups.
                    if (LookupTables.LookupTable092 == null)
                    {
                        // Capacity 18 matches the 18 entries, so filling it needs no resize; Add
                        // throws ArgumentException on a repeated key, so each name must appear
                        // once.
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
                        table.Add("USER", 0);
                        table.Add("MACHINE", 1);
                        table.Add("PFXFILE", 2);
                        table.Add("PFXBLOB", 3);
                        table.Add("JKSFILE", 4);
                        table.Add("JKSBLOB", 5);
                        table.Add("PEMKEY_FILE", 6);
                        table.Add("PEMKEY_BLOB", 7);
                        table.Add("PUBLIC_KEY_FILE", 8);
                        table.Add("PUBLIC_KEY_BLOB", 9);
                        table.Add("SSHPUBLIC_KEY_BLOB", 10);
                        table.Add("P7BFILE", 11);
                        table.Add("P7BBLOB", 12);
                        table.Add("SSHPUBLIC_KEY_FILE", 13);
                        table.Add("PPKFILE", 14);
                        table.Add("PPKBLOB", 15);
                        table.Add("XMLFILE", 16);
                        table.Add("XMLBLOB", 17);
                        LookupTables.LookupTable092 = table;
                    }
                    int index;
                    // The dictionary uses the default string comparer, so this is an exact,
                    // case-sensitive ordinal match on the trimmed text. Example: "PFXBLOB" finds 3
                    // and calls SetStoreType(3), while "pfxblob" finds nothing and reaches the
                    // throw unless TrimText changed its case.
                    if (LookupTables.LookupTable092.TryGetValue((string)trimmed, out index))
                    {
                        this.SetStoreType(index);
                        return;
                    }
                }
                // The message repeats the caller's original argument, not the trimmed text looked
                // up.
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ƀ', 'Ƌ'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// GetStoreLabel reads GetSubjectName; SetStoreLabel passes its text to LoadBySubject on
        /// the same record.
        /// </summary>
        public string GetStoreLabel()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetSubjectName() as string;
        }

        public void SetStoreLabel(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetStoreAlias()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetSubjectAltNameText() as string;
        }

        public string GetStorePath()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetThumbprintText() as string;
        }

        public string GetStoreFilter()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetIssuerText();
        }

        /// <summary>
        /// GetStoreSource reads GetKeyUsageText, the accessor SetStoreFilter writes; GetStoreFilter
        /// reads GetIssuerText instead.
        /// </summary>
        public string GetStoreSource()
        {
            return (string)(object)this.pair.First.GetTrustedServerCertificate().GetKeyUsageText();
        }

        public void SetStoreFilter(string value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Key-usage flags are read and written as a plain int, with no masking in the facade.
        /// </summary>
        public int GetStoreFlags()
        {
            return this.pair.First.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        public void SetStoreFlags(int value)
        {
            try
            {
                this.pair.First.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetStoreVersion()
        {
            return (object)this.pair.First.GetTrustedServerCertificate().GetPrivateKeyName() as string;
        }

        /// <summary>
        /// Same overload set as SendEmpty and the methods after it, but applied through SetSslClientCertificate to the
        /// second certificate slot.
        /// </summary>
        public void SendEmptyAlt()
        {
            try
            {
                this.pair.First.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendTextAlt(string value)
        {
            try
            {
                this.pair.First.SetSslClientCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendBytesAlt(byte[] value)
        {
            try
            {
                // A non-null array goes through CloneObject, as in SendBytes, before the
                // client-certificate record is built.
                this.pair.First.SetSslClientCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 29, '\u0010') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendRecordAlt(int storeType, string store, string password, string subject)
        {
            try
            {
                this.pair.First.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendRecordBytesAlt(int storeType, string store, string password, byte[] subjectData)
        {
            try
            {
                this.pair.First.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subjectData != null ? (byte[])SinkBase.CloneObject<Array>(subjectData, 374, 'Ż') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendBlockAlt(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // Store bytes go through CloneObject when non-null; the subject string is passed
                // as is.
                this.pair.First.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 633, 'ɴ') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendDualBlockAlt(int storeType, byte[] store, string password, byte[] subjectData)
        {
            try
            {
                this.pair.First.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 132, '\u0089') : null, password, subjectData != null ? (byte[])SinkBase.CloneObject<Array>(subjectData, 825, '̴') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The Alt* members mirror the first-slot certificate members, but act on the slot returned
        /// by GetSslClientCertificate().
        /// </summary>
        public string GetAltCertificateSubject()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetValidFromText();
        }

        public byte[] GetAltCertificateData()
        {
            // Unlike GetCertificateData, which uses a hard cast, this returns null when
            // GetExportData yields something that is not a byte[].
            return (object)this.pair.First.GetSslClientCertificate().GetExportData() as byte[];
        }

        public void SetAltCertificateData(byte[] value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 596, 'ə') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Same slice handling as SetCertificateSlice, applied to the client-certificate record.
        /// </summary>
        public void SetAltCertificateSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetAltCertificateText(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltCertificateIssuer()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetValidToText();
        }

        public string GetAltCertificateSerial()
        {
            // GetAltCertificateSerial uses a hard cast where GetCertificateSerial uses 'as
            // string', so a non-string value throws InvalidCastException here instead of giving
            // null.
            return (string)(object)this.pair.First.GetSslClientCertificate().GetEnhancedKeyUsage();
        }

        /// <summary>
        /// Writes the EnhancedKeyUsage accessor that GetAltCertificateSerial reads.
        /// </summary>
        public void SetAltCertificateAlias(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltCertificateThumbprint()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetSshPublicKey();
        }

        public string GetAltCertificatePath()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetSerialNumber();
        }

        public string GetAltCertificateChain()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetTextData();
        }

        public bool IsAltCertificateValid()
        {
            return this.pair.First.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetAltCertificateExpiry()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetKeyContainer() as string;
        }

        public string GetAltCertificateKeyName()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetCharData();
        }

        public string GetAltCertificateFormat()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetKeyAlgorithmName() as string;
        }

        public void SetAltCertificateFormat(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetAltCertificateVersion()
        {
            return this.pair.First.GetSslClientCertificate().GetVersion();
        }

        public string GetAltCertificateStore()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetFriendlyName();
        }

        public string GetAltCertificateSource()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetSubjectSummary();
        }

        public byte[] GetAltCertificateRaw()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetStoreBytes() as byte[];
        }

        public void SetAltCertificateRaw(byte[] value)
        {
            try
            {
                // Raw store data for the client-certificate record; a non-null array goes through
                // CloneObject before SetStoreData.
                this.pair.First.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 987, 'ϖ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetAltCertificateRawSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetAltCertificateRawText(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltCertificateOwner()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetDotNetLabelText();
        }

        public void SetAltCertificateOwner(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Returns the client-certificate record's store-type code, named by GetAltStoreTypeName.
        /// </summary>
        public int GetAltStoreType()
        {
            return this.pair.First.GetSslClientCertificate().GetStoreType();
        }

        /// <summary>
        /// Same mapping as GetStoreTypeName; for example code 17 gives XMLBLOB. It returns with 'as
        /// string' rather than a hard cast, which makes no difference because every case assigns a
        /// string literal.
        /// </summary>
        public string GetAltStoreTypeName()
        {
            int value;
            object result;
            try
            {
                value = this.GetAltStoreType();
                switch (value)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 377, 281));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return result as string;
        }

        public void SetAltStoreType(int value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Same lookup as SetStoreTypeName, with its own lazily built table in LookupTable093, so a
        /// change to the names means editing all three tables and all three switch statements.
        /// </summary>
        public void SetAltStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                object trimmed = EnumParser.TrimText<string>(value, 393, 384);
                if (trimmed is string)
                {
                    // Built once on first use and then shared; a race between threads can at most
                    // build two identical tables.
                    if (LookupTables.LookupTable093 == null)
                    {
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
                        table.Add("USER", 0);
                        table.Add("MACHINE", 1);
                        table.Add("PFXFILE", 2);
                        table.Add("PFXBLOB", 3);
                        table.Add("JKSFILE", 4);
                        table.Add("JKSBLOB", 5);
                        table.Add("PEMKEY_FILE", 6);
                        table.Add("PEMKEY_BLOB", 7);
                        table.Add("PUBLIC_KEY_FILE", 8);
                        table.Add("PUBLIC_KEY_BLOB", 9);
                        table.Add("SSHPUBLIC_KEY_BLOB", 10);
                        table.Add("P7BFILE", 11);
                        table.Add("P7BBLOB", 12);
                        table.Add("SSHPUBLIC_KEY_FILE", 13);
                        table.Add("PPKFILE", 14);
                        table.Add("PPKBLOB", 15);
                        table.Add("XMLFILE", 16);
                        table.Add("XMLBLOB", 17);
                        LookupTables.LookupTable093 = table;
                    }
                    int index;
                    // Example: "JKSBLOB" finds 5 and calls SetAltStoreType(5), which stores it on
                    // the client-certificate record.
                    if (LookupTables.LookupTable093.TryGetValue((string)trimmed, out index))
                    {
                        this.SetAltStoreType(index);
                        return;
                    }
                }
                // As in the first slot, the message names the untrimmed argument.
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'H', 'C'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltStoreLabel()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetSubjectName() as string;
        }

        /// <summary>
        /// Passes the text to LoadBySubject on the client-certificate record; GetAltStoreLabel
        /// reads GetSubjectName back.
        /// </summary>
        public void SetAltStoreLabel(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltStoreAlias()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetSubjectAltNameText();
        }

        public string GetAltStorePath()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetThumbprintText();
        }

        public string GetAltStoreFilter()
        {
            return (string)(object)this.pair.First.GetSslClientCertificate().GetIssuerText();
        }

        public string GetAltStoreSource()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetKeyUsageText() as string;
        }

        /// <summary>
        /// Writes the key-usage text that GetAltStoreSource reads.
        /// </summary>
        public void SetAltStoreFilter(string value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetAltStoreFlags()
        {
            return this.pair.First.GetSslClientCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Flags pass through as a plain int, as in SetStoreFlags.
        /// </summary>
        public void SetAltStoreFlags(int value)
        {
            try
            {
                this.pair.First.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAltStoreVersion()
        {
            return (object)this.pair.First.GetSslClientCertificate().GetPrivateKeyName() as string;
        }

        /// <summary>
        /// The Third* members mirror the first-slot certificate members, but act on the slot
        /// returned by GetPeerCertificate().
        /// </summary>
        public string GetThirdCertificateSubject()
        {
            return (object)this.pair.First.GetPeerCertificate().GetValidFromText() as string;
        }

        public byte[] GetThirdCertificateData()
        {
            return (object)this.pair.First.GetPeerCertificate().GetExportData() as byte[];
        }

        /// <summary>
        /// Non-null bytes go through CloneObject and are then loaded into the record that
        /// GetPeerCertificate() returns.
        /// </summary>
        public void SetThirdCertificateData(byte[] value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 598, 'ɛ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetThirdCertificateSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The string is encoded by EncodingHelper.EncodeDefault before LoadFromData, as in the
        /// other two slots.
        /// </summary>
        public void SetThirdCertificateText(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdCertificateIssuer()
        {
            return (object)this.pair.First.GetPeerCertificate().GetValidToText() as string;
        }

        public string GetThirdCertificateSerial()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetEnhancedKeyUsage();
        }

        public void SetThirdCertificateAlias(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdCertificateThumbprint()
        {
            return (object)this.pair.First.GetPeerCertificate().GetSshPublicKey() as string;
        }

        public string GetThirdCertificatePath()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetSerialNumber();
        }

        public string GetThirdCertificateChain()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetTextData();
        }

        public bool IsThirdCertificateValid()
        {
            return this.pair.First.GetPeerCertificate().HasPrivateKey();
        }

        public string GetThirdCertificateExpiry()
        {
            // This uses a hard cast where the first two slots use 'as string', so a non-string
            // GetKeyContainer value throws InvalidCastException here.
            return (string)(object)this.pair.First.GetPeerCertificate().GetKeyContainer();
        }

        public string GetThirdCertificateKeyName()
        {
            return (object)this.pair.First.GetPeerCertificate().GetCharData() as string;
        }

        public string GetThirdCertificateFormat()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetKeyAlgorithmName();
        }

        public void SetThirdCertificateFormat(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetThirdCertificateVersion()
        {
            return this.pair.First.GetPeerCertificate().GetVersion();
        }

        public string GetThirdCertificateStore()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetFriendlyName();
        }

        public string GetThirdCertificateSource()
        {
            return (object)this.pair.First.GetPeerCertificate().GetSubjectSummary() as string;
        }

        public byte[] GetThirdCertificateRaw()
        {
            return (object)this.pair.First.GetPeerCertificate().GetStoreBytes() as byte[];
        }

        public void SetThirdCertificateRaw(byte[] value)
        {
            try
            {
                // Raw store data for the peer record; non-null bytes go through CloneObject before
                // SetStoreData.
                this.pair.First.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 915, 'Ξ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetThirdCertificateRawSlice(byte[] data, int offset, int length)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetThirdCertificateRawText(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdCertificateOwner()
        {
            return (object)this.pair.First.GetPeerCertificate().GetDotNetLabelText() as string;
        }

        public void SetThirdCertificateOwner(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetThirdStoreType()
        {
            return this.pair.First.GetPeerCertificate().GetStoreType();
        }

        /// <summary>
        /// Third copy of the 0 to 17 store-type naming; for example code 6 gives PEMKEY_FILE, and
        /// code 18 throws and is wrapped.
        /// </summary>
        public string GetThirdStoreTypeName()
        {
            int value;
            object result;
            try
            {
                value = this.GetThirdStoreType();
                switch (value)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 13, 109));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return result as string;
        }

        public void SetThirdStoreType(int value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Same lookup as the other two slots, with the table cached in LookupTable094.
        /// </summary>
        public void SetThirdStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                object trimmed = EnumParser.TrimText<string>(value, 124, 117);
                if (trimmed is string)
                {
                    if (LookupTables.LookupTable094 == null)
                    {
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
                        table.Add("USER", 0);
                        table.Add("MACHINE", 1);
                        table.Add("PFXFILE", 2);
                        table.Add("PFXBLOB", 3);
                        table.Add("JKSFILE", 4);
                        table.Add("JKSBLOB", 5);
                        table.Add("PEMKEY_FILE", 6);
                        table.Add("PEMKEY_BLOB", 7);
                        table.Add("PUBLIC_KEY_FILE", 8);
                        table.Add("PUBLIC_KEY_BLOB", 9);
                        table.Add("SSHPUBLIC_KEY_BLOB", 10);
                        table.Add("P7BFILE", 11);
                        table.Add("P7BBLOB", 12);
                        table.Add("SSHPUBLIC_KEY_FILE", 13);
                        table.Add("PPKFILE", 14);
                        table.Add("PPKBLOB", 15);
                        table.Add("XMLFILE", 16);
                        table.Add("XMLBLOB", 17);
                        LookupTables.LookupTable094 = table;
                    }
                    int index;
                    // The key is taken with 'as string' rather than a hard cast; since the 'is
                    // string' test above already passed, both give the same string.
                    if (LookupTables.LookupTable094.TryGetValue(trimmed as string, out index))
                    {
                        this.SetThirdStoreType(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '˭', '˦'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdStoreLabel()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetSubjectName();
        }

        public void SetThirdStoreLabel(string value)
        {
            try
            {
                // LoadBySubject on the peer record; GetThirdStoreLabel reads GetSubjectName back.
                this.pair.First.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdStoreAlias()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetSubjectAltNameText();
        }

        public string GetThirdStorePath()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetThumbprintText();
        }

        public string GetThirdStoreFilter()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetIssuerText();
        }

        public string GetThirdStoreSource()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetKeyUsageText();
        }

        public void SetThirdStoreFilter(string value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetThirdStoreFlags()
        {
            return this.pair.First.GetPeerCertificate().GetKeyUsageFlags();
        }

        public void SetThirdStoreFlags(int value)
        {
            try
            {
                this.pair.First.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetThirdStoreVersion()
        {
            return (string)(object)this.pair.First.GetPeerCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// Returns GetStartMode, the code GetLogLevelName names.
        /// </summary>
        public int GetLogLevel()
        {
            return this.pair.First.GetStartMode();
        }

        /// <summary>
        /// Codes 0 to 3 map to AUTOMATIC, IMPLICIT, EXPLICIT and NONE; any other code throws and is
        /// wrapped. GetLogLevel runs inside the try, so its failures are wrapped here too.
        /// </summary>
        public string GetLogLevelName()
        {
            int value;
            object result;
            try
            {
                value = this.GetLogLevel();
                switch (value)
                {
                    case 0:
                        result = "AUTOMATIC";
                        break;
                    case 1:
                        result = "IMPLICIT";
                        break;
                    case 2:
                        result = "EXPLICIT";
                        break;
                    case 3:
                        result = "NONE";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 932, 964));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return result as string;
        }

        /// <summary>
        /// The code goes to the adapter's GetRecipient, the same call the constructor uses to apply
        /// code 0.
        /// </summary>
        public void SetLogLevel(int value)
        {
            try
            {
                this.pair.First.GetRecipient(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Names are compared in the order AUTOMATIC, IMPLICIT, EXPLICIT, NONE, and the first match
        /// sets 0, 1, 2 or 3. NONE means code 3 here, unlike the proxy NONE, which is 0.
        /// </summary>
        public void SetLogLevelName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = (object)EnumParser.TrimText<string>(value, 192, 201) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", 'Κ', 'Χ'))
                    {
                        this.SetLogLevel(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "IMPLICIT", 'ˠ', '˝'))
                    {
                        this.SetLogLevel(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "EXPLICIT", 'ǅ', 'Ǹ'))
                    {
                        this.SetLogLevel(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '¶', '\u008B'))
                    {
                        this.SetLogLevel(3);
                        return;
                    }
                }
                // The message names the untrimmed argument.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Read through GetStartByte and written through SetStartByte; the constructor sets no
        /// default.
        /// </summary>
        public string GetWorkingDirectory()
        {
            return (string)(object)this.pair.First.GetStartByte();
        }

        public void SetWorkingDirectory(string value)
        {
            try
            {
                this.pair.First.SetStartByte(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetBufferSize()
        {
            return this.pair.First.GetTimeoutSeconds();
        }

        /// <summary>
        /// Forwards to the adapter's SetTimeout, which the constructor sets to 60.
        /// </summary>
        public void SetKeepAliveInterval(int value)
        {
            try
            {
                this.pair.First.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Reads GetTransferType; the constructor calls SetTransferType(0), the code
        /// SetTransferModeName uses for DEFAULT.
        /// </summary>
        public int GetTransferMode()
        {
            return this.pair.First.GetTransferType();
        }

        /// <summary>
        /// Codes 0 to 2 map to DEFAULT, ASCII and BINARY. Any other code throws, wrapped as
        /// MelmeTroErrorException.
        /// </summary>
        public string GetTransferModeName()
        {
            int value;
            object result;
            try
            {
                value = this.GetTransferMode();
                switch (value)
                {
                    case 0:
                        result = "DEFAULT";
                        break;
                    case 1:
                        result = "ASCII";
                        break;
                    case 2:
                        result = "BINARY";
                        break;
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 982, 950));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return result as string;
        }

        public void SetTransferMode(int value)
        {
            try
            {
                this.pair.First.SetTransferType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Null is rejected, then the TrimText result is tested with 'is string' before the
        /// comparisons run in the order DEFAULT, ASCII, BINARY, setting 0, 1 or 2 on the first
        /// match. Example: a name matching BINARY calls SetTransferMode(2).
        /// </summary>
        public void SetTransferModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                object trimmed = EnumParser.TrimText<string>(value, 178, 187);
                if (trimmed is string)
                {
                    string name = trimmed as string;
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "DEFAULT", '˼', 'ˁ'))
                    {
                        this.SetTransferMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ASCII", '\n', '7'))
                    {
                        this.SetTransferMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "BINARY", 'Ʌ', 'ɸ'))
                    {
                        this.SetTransferMode(2);
                        return;
                    }
                }
                // The message names the untrimmed argument.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The locale is read through Wa and written through ib; the constructor starts it empty.
        /// </summary>
        public string GetLocale()
        {
            return (string)(object)this.pair.First.Wa();
        }

        public void SetLocale(string value)
        {
            try
            {
                this.pair.First.ib(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The action methods from here to Rollback each make one adapter call inside the try and
        /// catch wrapper; all of them except ResolvePath discard whatever that call returns.
        /// Disconnect calls GetSigningCertificate2.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                this.pair.First.GetSigningCertificate2();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Calls TryReadLine and drops whatever it returns.
        /// </summary>
        public void Close()
        {
            try
            {
                this.pair.First.TryReadLine();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The value is fetched inside the try, so a ConnectionException from GetSetting is
        /// wrapped, and it is converted after the try with 'as string', giving null for a
        /// non-string result.
        /// </summary>
        public string ResolvePath(string value)
        {
            object result;
            try
            {
                result = this.pair.First.GetSetting(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return result as string;
        }

        /// <summary>
        /// Passes the path to the adapter's SetLocalFilePath.
        /// </summary>
        public void ChangeDirectory(string value)
        {
            try
            {
                this.pair.First.SetLocalFilePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Abort()
        {
            try
            {
                this.pair.First.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Calls GetFileSize; the returned size is not used.
        /// </summary>
        public void Flush()
        {
            try
            {
                this.pair.First.GetFileSize();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Sync calls the adapter's Abort and Rewind calls its Quit.
        /// </summary>
        public void Sync()
        {
            try
            {
                this.pair.First.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Rewind()
        {
            try
            {
                this.pair.First.Quit();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Skip()
        {
            try
            {
                this.pair.First.GetSignatureAlgorithm();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Suspend calls Stor and Resume calls Retr, both with no arguments.
        /// </summary>
        public void Suspend()
        {
            try
            {
                this.pair.First.Stor();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Resume()
        {
            try
            {
                this.pair.First.Retr();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Rename passes its argument to the adapter's ChangeDirectory; RemoveFile and UploadFile
        /// below pass theirs to MakeDirectory and RenameFrom.
        /// </summary>
        public void Rename(string value)
        {
            try
            {
                this.pair.First.ChangeDirectory(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void RemoveFile(string value)
        {
            try
            {
                this.pair.First.MakeDirectory(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void UploadFile(string value)
        {
            try
            {
                this.pair.First.RenameFrom(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The Stream must be a StreamWrapper: any other Stream fails the cast with
        /// InvalidCastException, which the ConnectionException catch does not match, so it reaches
        /// the caller unwrapped. A null stream casts to null and is passed on. This method calls
        /// the adapter's DownloadStream, and DownloadStream below calls its UploadStream.
        /// </summary>
        public void UploadStream(Stream stream)
        {
            try
            {
                this.pair.First.DownloadStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void DownloadStream(Stream stream)
        {
            try
            {
                this.pair.First.UploadStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// Commit calls ListDirectory and Rollback calls ListNames; both discard any result.
        /// </summary>
        public void Commit()
        {
            try
            {
                this.pair.First.ListDirectory();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Rollback()
        {
            try
            {
                this.pair.First.ListNames();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        /// <summary>
        /// The event methods from here down each relay one adapter callback to pair.Second under a
        /// different name and do nothing when no sink is set. They are virtual, so a subclass can
        /// override them to handle events in place of, or alongside, the sink. This one goes to
        /// OnMessage.
        /// </summary>
        public virtual void WriteRecord(string name, int code, string text)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.OnMessage(name, code, text);
            }
        }

        /// <summary>
        /// Relays one directory entry to AddFileEntry, with isDirectory, size and modified passed
        /// exactly as received.
        /// </summary>
        public virtual void WriteRow(string name, string details, bool isDirectory, long size, string modified)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.AddFileEntry(name, details, isDirectory, size, modified);
            }
        }

        /// <summary>
        /// Relays the int to the sink's OnProgress.
        /// </summary>
        public virtual void ClearRow(int value)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.OnProgress(value);
            }
        }

        /// <summary>
        /// Relays a code and its text to OnStatus.
        /// </summary>
        public virtual void OnResult(int code, string text)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.OnStatus(code, text);
            }
        }

        /// <summary>
        /// Relays a code and its text to LogProtocolLine.
        /// </summary>
        public virtual void SetColumn(int code, string text)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.LogProtocolLine(code, text);
            }
        }

        /// <summary>
        /// Relays to ValidateCertificate. accept is an array, so a sink that writes an element
        /// changes the same array the caller holds and can read after this returns; with no sink
        /// the array is left untouched.
        /// </summary>
        public virtual void ForwardEntries(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.ValidateCertificate(certificate, subject, issuer, status, accept);
            }
        }

        /// <summary>
        /// Relays the text to LogSslMessage.
        /// </summary>
        public virtual void ForwardPath(string text)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.LogSslMessage(text);
            }
        }

        /// <summary>
        /// Relays the int to OnAlert.
        /// </summary>
        public virtual void RemoveColumn(int value)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.OnAlert(value);
            }
        }

        /// <summary>
        /// Relays to OnDataReceived; data is the caller's own array, passed without a copy in this
        /// method.
        /// </summary>
        public virtual void WriteBlock(int direction, long position, int length, byte[] data)
        {
            if (this.pair.Second != null)
            {
                this.pair.Second.OnDataReceived(direction, position, length, data);
            }
        }

        /// <summary>
        /// Explicit IClientSession member that calls the virtual ForwardEntries, so an override in
        /// a subclass also handles calls made through the interface.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            ForwardEntries(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// Same routing for messages: through the virtual ForwardPath to the sink's LogSslMessage.
        /// </summary>
        void IClientSession.uN(string message)
        {
            ForwardPath(message);
        }
    }
}
