/*
 * Wraps one FtpClient2 object, kept in impl.Head, behind a flat set of getters, setters and
 * commands, and relays that client's callbacks to an optional IFieldSink kept in impl.Owner.
 * Setters and commands catch ConnectionException and rethrow it wrapped in ErrorCodeException,
 * while most plain getters let exceptions through as raised. Firewall type and mode are exposed
 * both as integer codes and as upper-case names, and the name setters convert through the numeric
 * setters. Dispose releases the client and clears Head; members that read Head after that find
 * null.
 */
namespace QuadeRix
{
    using MelmeTro;
    using MelmeTro.PortOps;
    using System;
    using System.Collections;
    using System.IO;
    using System.Resources;
    using System.Web;

    /// <summary>
    /// The constructor passes this instance for both arguments of FtpClient2, so the client holds a
    /// reference back to this object.
    /// </summary>
    internal class ProxyConnection3 : IRecordEvents, IDisposable
    {
        public const int Off = 0;
        public const int Enabled = 1;
        public const int Extended = 2;

        /// <summary>
        /// Head holds the wrapped client and Owner the event receiver. Head is assigned only in the
        /// constructor and Dispose, and Owner only in the constructor and SetListener.
        /// </summary>
        private TextBuffer3.BuilderLink impl;

        /// <summary>
        /// Builds a wrapper with no event receiver, so client callbacks are dropped until
        /// SetListener supplies one.
        /// </summary>
        public ProxyConnection3() : this((IFieldSink) null)
        {
        }

        public ProxyConnection3(IFieldSink listener)
        {
            // Both fields are cleared before the client is created, so if the FtpClient2
            // constructor throws, Head stays null and Owner still holds the listener.
            this.impl = new TextBuffer3.BuilderLink();
            object obj1 = null;
            this.impl.Head = obj1 as FtpClient2;
            object obj2 = null;
            this.impl.Owner = obj2 as IFieldSink;
            object obj3 = listener;
            this.impl.Owner = obj3 as IFieldSink;
            try
            {
                // Creating the client and applying its defaults share one try block, and a
                // ConnectionException at any step is swallowed. The wrapper can therefore end up
                // with no client, or with only the defaults applied before the failing call.
                object obj4 = new FtpClient2(this, this);
                this.impl.Head = (FtpClient2) obj4;
                // Defaults are empty strings for the text settings, iC off, iD on, a timeout of 60
                // and transfer type 0. SetHost, SetSecure, SetPassive, SetLabel, SetTitle,
                // SetSubject, SetBody, SetTimeout, SetMode and SetHeader later replace these same
                // values.
                this.impl.Head.iK("");
                this.impl.Head.SetUser("");
                this.impl.Head.iC(false);
                this.impl.Head.iD(true);
                this.impl.Head.iV("");
                this.impl.Head.iM("");
                this.impl.Head.SetHostText("");
                this.impl.Head.ig("");
                this.impl.Head.SetTimeout(60);
                this.impl.Head.SetTransferType(0);
                this.impl.Head.ib("");
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// A second call finds Head null and does nothing, because the first call cleared it after
        /// disposing. After that, any member that dereferences Head throws NullReferenceException,
        /// while the callback methods keep working through Owner.
        /// </summary>
        public void Dispose()
        {
            if (this.impl.Head != null)
            {
                this.impl.Head.Dispose();
                this.impl.Head = null;
            }
        }

        /// <summary>
        /// Replaces the receiver for all later callbacks; passing null turns every callback into a
        /// no-op.
        /// </summary>
        public void SetListener(IFieldSink listener)
        {
            this.impl.Owner = listener;
        }

        public string GetServer()
        {
            // Like the other plain getters, this casts the client's result to string without
            // catching, so a ConnectionException reaches the caller unwrapped.
            return (string) this.impl.Head.WM();
        }

        public void SetHost(string host)
        {
            // A ConnectionException from the client is rethrown as ErrorCodeException around the
            // original, and any other exception type propagates unchanged. Every setter and
            // command below follows this pattern.
            try
            {
                this.impl.Head.iK(host);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetUser(string user)
        {
            try
            {
                this.impl.Head.SetFileName(user);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public bool IsConnected()
        {
            return this.impl.Head.IsSessionConnected();
        }

        public void SetUseSsl(bool value)
        {
            try
            {
                this.impl.Head.ConnectOrDisconnect(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetCount()
        {
            // GetDirEntries is read again on each call, and CountItems receives that list together
            // with the two numeric arguments exactly as written.
            return Pop3Connection.CountItems<ArrayList>(this.impl.Head.GetDirEntries(), 543, 'ɓ');
        }

        public string GetStringAt(int index)
        {
            // Looks up the entry at index in the list that GetDirEntries returns, which is the
            // same list GetCount counts, and casts it to TransferRecord. An entry of another type
            // throws InvalidCastException, which is not caught here. The next four getters repeat
            // this lookup for other fields of the entry.
            return (string) ((TransferRecord) ListItemGetter.x<ArrayList>(this.impl.Head.GetDirEntries(), index, 'Ũ', 345)).GetLabel();
        }

        public string GetObjectAt(int index)
        {
            return (string) ((TransferRecord) ListItemGetter.x<ArrayList>(this.impl.Head.GetDirEntries(), index, '\u0085', 180)).GetOsMajorVersion();
        }

        public long GetLongAt(int index)
        {
            return ((TransferRecord) ListItemGetter.x<ArrayList>(this.impl.Head.GetDirEntries(), index, 'ķ', 262)).GetSize();
        }

        public string GetConvertibleAt(int index)
        {
            return (string) ((TransferRecord) ListItemGetter.x<ArrayList>(this.impl.Head.GetDirEntries(), index, 'Ȍ', 573)).GetNote();
        }

        public bool GetBoolAt(int index)
        {
            return ((TransferRecord) ListItemGetter.x<ArrayList>(this.impl.Head.GetDirEntries(), index, '\u0006', 55)).GetIsActive();
        }

        public bool IsAuthenticated()
        {
            return this.impl.Head.ReadResponseLoop();
        }

        public long GetLongValue()
        {
            return this.impl.Head.GetFileSizeSafe();
        }

        public string GetComparableString()
        {
            return (string) this.impl.Head.GetModifiedTimeSafe();
        }

        public void AddItem()
        {
            try
            {
                // Hands a newly constructed FirewallSettings to ChangeFirewall. The firewall
                // accessors below act on whatever GetFirewallConfig returns afterwards.
                this.impl.Head.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public bool GetFirewallEnabled()
        {
            // Each firewall accessor calls GetFirewallConfig again instead of keeping the result,
            // so each one acts on the settings object the client holds at that moment.
            return this.impl.Head.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetFirewallEnabled(bool value)
        {
            try
            {
                this.impl.Head.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetFirewallType()
        {
            return this.impl.Head.GetFirewallConfig().GetFirewallType();
        }

        public string GetFirewallTypeName()
        {
            try
            {
                // Codes 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, the same names that
                // SetFirewallTypeName accepts; for example, 2 returns SOCKS4.
                int value = this.GetFirewallType();
                switch (value)
                {
                    case 0:
                        return "NONE";

                    case 1:
                        return "TUNNEL";

                    case 2:
                        return "SOCKS4";

                    case 3:
                        return "SOCKS5";

                    default:
                        // An unknown code raises ConnectionException here, and the catch below
                        // turns it into ErrorCodeException, so callers only ever see the wrapped
                        // form.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 26, 122));
                }
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetFirewallType(int value)
        {
            try
            {
                // The code goes to the client as given, and this method does not check it against
                // 0 to 3.
                this.impl.Head.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetFirewallTypeName(string value)
        {
            try
            {
                // Null is rejected before normalising, and like every other failure in this method
                // it leaves as ErrorCodeException.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // EnumParser.I produces the string that gets compared. If it yields null, or a
                // value matching none of the four names, control falls through to the
                // invalid-value exception.
                string trimmed = EnumParser.I<string>(value, 640, 649) as string;
                if (trimmed != null)
                {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "NONE", 'ʽ', 'ʀ'))
                    {
                        // A match goes through SetFirewallType, so the client receives the same
                        // code a numeric call would send; for example, SOCKS5 becomes 3.
                        this.SetFirewallType(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "TUNNEL", '~', 'C'))
                    {
                        this.SetFirewallType(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS4", 'ȋ', 'ȶ'))
                    {
                        this.SetFirewallType(2);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS5", 'ǜ', 'ǡ'))
                    {
                        this.SetFirewallType(3);
                        return;
                    }
                }
                // The message quotes the caller's original string, not the normalised one.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetFirewallHost()
        {
            return (string) this.impl.Head.GetFirewallConfig().GetHost();
        }

        public void SetFirewallHost(string host)
        {
            try
            {
                this.impl.Head.GetFirewallConfig().SetHost(host);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetFirewallUser()
        {
            return (string) this.impl.Head.GetFirewallConfig().GetPassword();
        }

        public void SetFirewallUser(string user)
        {
            try
            {
                this.impl.Head.GetFirewallConfig().SetPassword(user);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetFirewallPort()
        {
            return this.impl.Head.GetFirewallConfig().GetPort();
        }

        public void SetFirewallPort(int port)
        {
            try
            {
                this.impl.Head.GetFirewallConfig().SetPort(port);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetFirewallPassword()
        {
            return (string) this.impl.Head.GetFirewallConfig().GetUser();
        }

        public void SetFirewallPassword(string password)
        {
            try
            {
                this.impl.Head.GetFirewallConfig().SetUser(password);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public bool IsReady()
        {
            return this.impl.Head.IsIdle();
        }

        public string GetDirectory()
        {
            return (string) ((TransferConnection) this.impl.Head).GetResponseText();
        }

        public string GetCharset()
        {
            return (string) this.impl.Head.GetTargetFilePath();
        }

        public void SetDirectory(string directory)
        {
            try
            {
                this.impl.Head.SetUser(directory);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetRemotePath()
        {
            return (string) this.impl.Head.GetLocalHostName();
        }

        public void SetRemotePath(string path)
        {
            try
            {
                this.impl.Head.SetLocalHostName(path);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public bool IsSecure()
        {
            return this.impl.Head.WN();
        }

        public void SetSecure(bool value)
        {
            try
            {
                // The constructor sets iC to false; this replaces that value.
                this.impl.Head.iC(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public bool IsPassive()
        {
            return this.impl.Head.WR();
        }

        public void SetPassive(bool value)
        {
            try
            {
                // The constructor sets iD to true; this replaces that value.
                this.impl.Head.iD(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetLabel()
        {
            return (string) this.impl.Head.Wc();
        }

        public void SetLabel(string value)
        {
            try
            {
                // The constructor sets iV to an empty string; this replaces it.
                this.impl.Head.iV(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetTitle()
        {
            return (string) this.impl.Head.Wh();
        }

        public void SetTitle(string value)
        {
            try
            {
                this.impl.Head.iM(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetSubject()
        {
            return (string) this.impl.Head.GetRemoteHostText();
        }

        public void SetSubject(string value)
        {
            try
            {
                this.impl.Head.SetHostText(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetBody()
        {
            return (string) this.impl.Head.ParseWorkingDirectory();
        }

        public void SetBody(string value)
        {
            try
            {
                this.impl.Head.ig(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetPriority()
        {
            return this.impl.Head.GetPortNumber();
        }

        public void SetPriority(int value)
        {
            try
            {
                this.impl.Head.SetPortNumber(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetEncoding()
        {
            return (string) this.impl.Head.GetStartByte();
        }

        public void SetEncoding(string value)
        {
            try
            {
                this.impl.Head.SetStartByte(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetTimeout()
        {
            return this.impl.Head.ReadTimeoutSeconds();
        }

        public void SetTimeout(int timeout)
        {
            try
            {
                // Replaces the timeout of 60 that the constructor applied.
                this.impl.Head.SetTimeout(timeout);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public int GetMode()
        {
            return this.impl.Head.GetTransferType();
        }

        public string GetModeName()
        {
            try
            {
                // Codes 0, 1 and 2 map to DEFAULT, ASCII and BINARY, matching SetModeName. The
                // constructor's transfer type 0 is the code named DEFAULT.
                int value = this.GetMode();
                switch (value)
                {
                    case 0:
                        return "DEFAULT";

                    case 1:
                        return "ASCII";

                    case 2:
                        return "BINARY";

                    default:
                        // Other codes throw here, and the catch below wraps them as
                        // ErrorCodeException.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 869, 773));
                }
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetMode(int mode)
        {
            try
            {
                // This method passes the code through without checking it against 0 to 2.
                this.impl.Head.SetTransferType(mode);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // Normalisation and the null check work as in SetFirewallTypeName. A null result,
                // or one matching no name, ends at the invalid-value exception below.
                string trimmed = EnumParser.I<string>(value, 360, 353) as string;
                if (trimmed != null)
                {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "DEFAULT", 'ǭ', 'ǐ'))
                    {
                        // ASCII becomes SetMode(1), so a name goes through the same client call
                        // and exception wrapping as a numeric code.
                        this.SetMode(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "ASCII", 'ź', 'Ň'))
                    {
                        this.SetMode(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "BINARY", 'Δ', 'Ω'))
                    {
                        this.SetMode(2);
                        return;
                    }
                }
                // The caller's untouched input is quoted in the message.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string GetHeader()
        {
            return (string) this.impl.Head.Wa();
        }

        public void SetHeader(string value)
        {
            try
            {
                // The constructor sets ib to an empty string; this replaces it.
                this.impl.Head.ib(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Reset()
        {
            try
            {
                this.impl.Head.GetSigningCertificate2();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Flush()
        {
            try
            {
                this.impl.Head.TryReadLine();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public string Lookup(string name)
        {
            try
            {
                // Unlike the plain getters, this one sits in a try block, so a ConnectionException
                // from GetSetting reaches the caller as ErrorCodeException.
                return (string) this.impl.Head.GetSetting(name);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Remove(string name)
        {
            try
            {
                this.impl.Head.SetLocalFilePath(name);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Commit()
        {
            try
            {
                this.impl.Head.RunPendingEvents();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Open()
        {
            try
            {
                this.impl.Head.GetFileSize();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Close()
        {
            try
            {
                this.impl.Head.Abort();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Disconnect()
        {
            try
            {
                this.impl.Head.Quit();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Connect()
        {
            try
            {
                this.impl.Head.GetSignatureAlgorithm();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Truncate()
        {
            try
            {
                this.impl.Head.Stor();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Rewind()
        {
            try
            {
                this.impl.Head.Retr();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetName(string name)
        {
            try
            {
                this.impl.Head.ChangeDirectory(name);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetKey(string key)
        {
            try
            {
                this.impl.Head.MakeDirectory(key);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void SetValue(string value)
        {
            try
            {
                this.impl.Head.RenameFrom(value);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void WriteStream(Stream stream)
        {
            try
            {
                // The explicit cast requires the caller to pass a StreamWrapper. Any other Stream
                // throws InvalidCastException, which this catch does not convert.
                this.impl.Head.DownloadStream((StreamWrapper) stream);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void ReadStream(Stream stream)
        {
            try
            {
                // Same cast rule as WriteStream: only a StreamWrapper gets through to
                // UploadStream.
                this.impl.Head.UploadStream((StreamWrapper) stream);
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Execute()
        {
            try
            {
                this.impl.Head.ListDirectory();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public void Sync()
        {
            try
            {
                this.impl.Head.ListNames();
            }
            catch (ConnectionException exception1)
            {
                throw new ErrorCodeException(exception1);
            }
        }

        public virtual void WriteRecord(string text, int code, string description)
        {
            // Each callback the client raises is forwarded to Owner when one is set and silently
            // dropped otherwise. Because these methods are virtual, a subclass can handle an event
            // itself instead of forwarding it, or before forwarding it.
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleMessage(text, code, description);
            }
        }

        public virtual void WriteRow(string name, string value, bool flag, long size, string detail)
        {
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleResponse(name, value, flag, size, detail);
            }
        }

        public virtual void ClearRow(int code)
        {
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleCode(code);
            }
        }

        public virtual void OnResult(int code, string description)
        {
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleText(code, description);
            }
        }

        public virtual void SetColumn(int code, string description)
        {
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleLabel(code, description);
            }
        }

        public virtual void RemoveColumn(int code)
        {
            if (this.impl.Owner != null)
            {
                this.impl.Owner.HandleState(code);
            }
        }

        public virtual void WriteBlock(int direction, long bytesTransferred, int percentDone, byte[] data)
        {
            if (this.impl.Owner != null)
            {
                // The data array is passed on as the same reference without being copied, so a
                // receiver that keeps it shares the buffer with the caller.
                this.impl.Owner.HandleData(direction, bytesTransferred, percentDone, data);
            }
        }
        /// <summary>Stores the value under the name (SerializationInfo.AddValue); the last two arguments are not used.</summary>
        internal static void g<T0, T1>(T0 info, T1 name, int value, char check1, int check2) { ((System.Runtime.Serialization.SerializationInfo)(object)info).AddValue((string)(object)name, value); }
    }
}
