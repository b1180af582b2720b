using System;
using System.Windows.Forms;
using System.Data;

namespace QuadeRix
{
    /// <summary>
    /// Facade over an Ec2Client that turns every ConnectionException into a ClientException and
    /// forwards the client's events to an optional IRecordCollector. The instance passes itself to
    /// the client twice, so the client calls back into this class for its events.
    /// </summary>
    internal class ConnectionFacade7 : IRecordWriter2, IDisposable
    {
        private IRecordCollector monitor = null;

        PgpVerifyProcessorBase.ProcessorContext context = new PgpVerifyProcessorBase.ProcessorContext();
        public ConnectionFacade7()
            : this(null)
        {
        }

        /// <summary>
        /// Monitor may be null. In that case every event method below returns without doing
        /// anything.
        /// </summary>
        public ConnectionFacade7(IRecordCollector Monitor)
        {
            this.context.Context = null;
            this.monitor = null;
            this.monitor = Monitor;
            // Any ConnectionException raised while the client is created or given its empty
            // defaults is swallowed. If construction fails, context.Context stays null, and every
            // later member that uses it will throw a NullReferenceException rather than a
            // ClientException.
            try
            {
                this.context.Context = new Ec2Client(this, this);
                // The access key, availability zone and secret key start as empty strings. They
                // are not left unset.
                this.context.Context.SetAccessKeyId("");
                this.context.Context.SetAvailabilityZone("");
                this.context.Context.SetSecretKey("");
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Disposing twice is harmless, because Context is set to null after the first call. Any
        /// getter or setter called after Dispose will dereference null.
        /// </summary>
        public void Dispose()
        {
            if (this.context.Context != null)
            {
                this.context.Context.Dispose();
                this.context.Context = null;
            }
        }

        /// <summary>
        /// Setting the listener again replaces the previous one. Passing null stops event
        /// forwarding.
        /// </summary>
        public void SetListener(IRecordCollector Monitor)
        {
            this.monitor = Monitor;
        }

        /// <summary>
        /// Getters in this class have no try/catch. A ConnectionException from the client reaches
        /// the caller unwrapped, whereas setters wrap it.
        /// </summary>
        public string GetSessionInfo()
        {
            return this.context.Context.GetAccessKeyId();
        }

        public void SetSessionInfo(string value)
        {
            try
            {
                this.context.Context.SetAccessKeyId(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetClientName()
        {
            return this.context.Context.GetPath();
        }

        public void SetEndpoint(string value)
        {
            try
            {
                this.context.Context.SetAvailabilityZone(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetDefaults()
        {
            try
            {
                this.context.Context.ApplyFirewallSettings(new FirewallSettings());
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public bool GetProxyEnabled()
        {
            return this.context.Context.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetProxyEnabled(System.Boolean value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetProxyType()
        {
            return this.context.Context.GetFirewallConfig().GetFirewallType();
        }

        /// <summary>
        /// Maps the numeric type to its name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. Any other value
        /// throws a ClientException that wraps the "invalid" ConnectionException.
        /// </summary>
        public string GetProxyTypeName()
        {
            // The throw in the default case is caught by the catch below, so callers always see a
            // ClientException here.
            int enumValue = 0;
            try
            {
                enumValue = this.GetProxyType();
                switch (enumValue)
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
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetProxyType(int value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetProxyTypeName. Input is trimmed but compared case-sensitively, so " SOCKS5
        /// " is accepted and "socks5" throws. Null also throws.
        /// </summary>
        public void SetProxyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "NONE")
                {
                    // SetProxyType catches its own ConnectionException and throws a
                    // ClientException, which is not caught by the outer catch here. It propagates
                    // as is, so it is not wrapped twice.
                    this.SetProxyType(0);
                }
                else
                {
                    if (trimmed == "TUNNEL")
                    {
                        this.SetProxyType(1);
                    }
                    else
                    {
                        if (trimmed == "SOCKS4")
                        {
                            this.SetProxyType(2);
                        }
                        else
                        {
                            if (trimmed == "SOCKS5")
                            {
                                this.SetProxyType(3);
                            }
                            else
                            {
                                // The message shows the untrimmed value, so surrounding whitespace
                                // is visible in the error.
                                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetProxyHost()
        {
            return this.context.Context.GetFirewallConfig().GetHost();
        }

        public void SetProxyHost(string value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The names do not match: GetProxyUser returns the client's password field, and
        /// GetProxyPassword below returns its user field. Keep the pairing as it is, because the
        /// setters mirror it.
        /// </summary>
        public string GetProxyUser()
        {
            return this.context.Context.GetFirewallConfig().GetPassword();
        }

        public void SetProxyUser(string value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetProxyPort()
        {
            return this.context.Context.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetProxyPassword()
        {
            return this.context.Context.GetFirewallConfig().GetUser();
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                this.context.Context.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The cast assumes GetItems returns a string array. Any other type throws
        /// InvalidCastException without being wrapped.
        /// </summary>
        public string[] GetEntryNames()
        {
            return ((string[])(this.context.Context.GetItems()));
        }

        public void SetEntryNames(string[] value)
        {
            try
            {
                this.context.Context.SetItems(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetWorkingDirectory()
        {
            return this.context.Context.GetRangeHeader();
        }

        public void SetWorkingDirectory(string value)
        {
            try
            {
                this.context.Context.SetRangeHeader(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Each Add* call builds a new ProxySettings2 and passes it to SetRequestProxy. The three overloads
        /// differ only in which constructor they use.
        /// </summary>
        public void AddDefaultEntry()
        {
            try
            {
                this.context.Context.SetRequestProxy(new ProxySettings2());
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void AddEntry(string Host, int Port)
        {
            try
            {
                this.context.Context.SetRequestProxy(new ProxySettings2(Host, Port));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void AddDetailedEntry(string Host, int Port, string Subject, string BookMark)
        {
            try
            {
                this.context.Context.SetRequestProxy(new ProxySettings2(Host, Port, Subject, BookMark));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetAuthSchemeValue()
        {
            return this.context.Context.GetRequestProxy().GetFrameworkLabel();
        }

        /// <summary>
        /// Mapping: 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM, 5 NEGOTIATE. Note that NONE
        /// is 3 here but 0 in the proxy type mapping.
        /// </summary>
        public string GetAuthScheme()
        {
            int enumValue = 0;
            try
            {
                enumValue = this.GetAuthSchemeValue();
                switch (enumValue)
                {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    default:
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetAuthSchemeValue(int value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetStatus(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetAuthScheme, using the same trimmed, case-sensitive matching. For example,
        /// "NTLM" stores 4.
        /// </summary>
        public void SetAuthScheme(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "BASIC")
                {
                    this.SetAuthSchemeValue(0);
                }
                else
                {
                    if (trimmed == "DIGEST")
                    {
                        this.SetAuthSchemeValue(1);
                    }
                    else
                    {
                        if (trimmed == "PROPRIETARY")
                        {
                            this.SetAuthSchemeValue(2);
                        }
                        else
                        {
                            if (trimmed == "NONE")
                            {
                                this.SetAuthSchemeValue(3);
                            }
                            else
                            {
                                if (trimmed == "NTLM")
                                {
                                    this.SetAuthSchemeValue(4);
                                }
                                else
                                {
                                    if (trimmed == "NEGOTIATE")
                                    {
                                        this.SetAuthSchemeValue(5);
                                    }
                                    else
                                    {
                                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public bool GetAuthEnabled()
        {
            return this.context.Context.GetRequestProxy().IsEnabled();
        }

        public void SetAuthEnabled(System.Boolean value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetEnabled(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetAuthUser()
        {
            return this.context.Context.GetRequestProxy().GetPassword();
        }

        public void SetAuthUser(string value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetPassword(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetAuthRetryCount()
        {
            return this.context.Context.GetRequestProxy().GetPort();
        }

        public void SetAuthRetryCount(int value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetPort(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetAuthRealm()
        {
            return this.context.Context.GetRequestProxy().GetServerUrl();
        }

        public void SetAuthRealm(string value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetServerUrl(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetAutoDetectValue()
        {
            return this.context.Context.GetRequestProxy().GetMode();
        }

        /// <summary>
        /// Mapping: 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. The string TUNNEL also exists in the
        /// proxy type mapping, where it stands for 1.
        /// </summary>
        public string GetAutoDetect()
        {
            int enumValue = 0;
            try
            {
                enumValue = this.GetAutoDetectValue();
                switch (enumValue)
                {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetAutoDetectValue(int value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetMode(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetAutoDetect. Null or an unknown name throws a ClientException.
        /// </summary>
        public void SetAutoDetect(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "AUTOMATIC")
                {
                    this.SetAutoDetectValue(0);
                }
                else
                {
                    if (trimmed == "ALWAYS")
                    {
                        this.SetAutoDetectValue(1);
                    }
                    else
                    {
                        if (trimmed == "NEVER")
                        {
                            this.SetAutoDetectValue(2);
                        }
                        else
                        {
                            if (trimmed == "TUNNEL")
                            {
                                this.SetAutoDetectValue(3);
                            }
                            else
                            {
                                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetAuthPassword()
        {
            return this.context.Context.GetRequestProxy().GetUserName();
        }

        public void SetAuthPassword(string value)
        {
            try
            {
                this.context.Context.GetRequestProxy().SetUserName(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetBypassList()
        {
            return this.context.Context.GetSecretKey();
        }

        public void SetBypassList(string value)
        {
            try
            {
                this.context.Context.SetSecretKey(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// GetBypassArray reads from SendGetRequest, but SetBypassArray writes through
        /// SetGroupNames. The two do not share a name, so a round trip depends on the client.
        /// </summary>
        public string[] GetBypassArray()
        {
            return ((string[])(this.context.Context.SendGetRequest()));
        }

        public void SetBypassArray(string[] value)
        {
            try
            {
                this.context.Context.SetGroupNames(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetCertificate()
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetCertificatePath(string MessageText)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord(MessageText));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The array is cloned before it reaches the record, so later changes by the caller do not
        /// affect the stored certificate. A null array stays null.
        /// </summary>
        public void SetCertificateData(byte[] MessageData)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord((MessageData == null) ? null : ((byte[])(MessageData.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The four SetCertificate overloads differ only in whether _filename and _bookmark are
        /// passed as strings or as cloned byte arrays.
        /// </summary>
        public void SetCertificate(int _part, string _filename, string _subject, string _bookmark)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord(_part, _filename, _subject, _bookmark));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetCertificateWithData(int _part, string _filename, string _subject, byte[] _bookmark)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord(_part, _filename, _subject, (_bookmark == null) ? null : ((byte[])(_bookmark.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetCertificateWithBytes(int _part, byte[] _filename, string _subject, string _bookmark)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord(_part, (_filename == null) ? null : ((byte[])(_filename.Clone())), _subject, _bookmark));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetCertificateFull(int _part, byte[] _filename, string _subject, byte[] _bookmark)
        {
            try
            {
                this.context.Context.SetTrustedServerCertificate(new CertificateRecord(_part, (_filename == null) ? null : ((byte[])(_filename.Clone())), _subject, (_bookmark == null) ? null : ((byte[])(_bookmark.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertName()
        {
            return this.context.Context.GetTrustedServerCertificate().GetValidFromText();
        }

        public byte[] GetSslCertData()
        {
            return ((byte[])(this.context.Context.GetTrustedServerCertificate().GetExportData()));
        }

        /// <summary>
        /// Cloned for the same reason as the other byte setters. Getters return whatever array the
        /// client gives back, with no copy.
        /// </summary>
        public void SetSslCertData(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().LoadFromData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The bytes come from SliceBytes(value, offset, count). Argument checks for offset and
        /// count happen there, not here.
        /// </summary>
        public void SetSslCertSegment(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The text is converted to bytes with EncodingHelper.EncodeDefault before loading, so the
        /// result depends on that encoding.
        /// </summary>
        public void SetSslCertText(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertStore()
        {
            return this.context.Context.GetTrustedServerCertificate().GetValidToText();
        }

        public string GetSslCertFile()
        {
            return this.context.Context.GetTrustedServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetSslCertFile(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertKey()
        {
            return this.context.Context.GetTrustedServerCertificate().GetSshPublicKey();
        }

        public string GetSslCertAlias()
        {
            return this.context.Context.GetTrustedServerCertificate().GetSerialNumber();
        }

        public string GetSslCertSerial()
        {
            return this.context.Context.GetTrustedServerCertificate().GetTextData();
        }

        public bool GetSslCertUseCache()
        {
            return this.context.Context.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetSslCertThumbprint()
        {
            return this.context.Context.GetTrustedServerCertificate().GetKeyContainer();
        }

        public string GetSslCertIssuer()
        {
            return this.context.Context.GetTrustedServerCertificate().GetCharData();
        }

        public string GetSslCertSubjectAlt()
        {
            return this.context.Context.GetTrustedServerCertificate().GetKeyAlgorithmName();
        }

        public void SetSslCertThumbprint(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSslCertStoreValue()
        {
            return this.context.Context.GetTrustedServerCertificate().GetVersion();
        }

        public string GetSslCertPath()
        {
            return this.context.Context.GetTrustedServerCertificate().GetFriendlyName();
        }

        public string GetSslCertPassword()
        {
            return this.context.Context.GetTrustedServerCertificate().GetSubjectSummary();
        }

        public byte[] GetSslCertBytes()
        {
            return ((byte[])(this.context.Context.GetTrustedServerCertificate().GetStoreBytes()));
        }

        public void SetSslCertBytes(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetStoreData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSslCertSpan(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSslCertKeyText(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertSubject()
        {
            return this.context.Context.GetTrustedServerCertificate().GetDotNetLabelText();
        }

        public void SetSslCertSubject(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSslCertStoreType()
        {
            return this.context.Context.GetTrustedServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Store type mapping, 0 to 17: USER, MACHINE, PFXFILE, PFXBLOB, JKSFILE, JKSBLOB,
        /// PEMKEY_FILE, PEMKEY_BLOB, PUBLIC_KEY_FILE, PUBLIC_KEY_BLOB, SSHPUBLIC_KEY_BLOB, P7BFILE,
        /// P7BBLOB, SSHPUBLIC_KEY_FILE, PPKFILE, PPKBLOB, XMLFILE, XMLBLOB. The signing and server
        /// copies below must keep the same order.
        /// </summary>
        public string GetSslCertStoreName()
        {
            int enumValue = 0;
            try
            {
                enumValue = this.GetSslCertStoreType();
                switch (enumValue)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSslCertStoreType(int value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetSslCertStoreName. For example, " PPKFILE" trims to PPKFILE and stores 14.
        /// </summary>
        public void SetSslCertStoreName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "USER")
                {
                    this.SetSslCertStoreType(0);
                }
                else
                {
                    if (trimmed == "MACHINE")
                    {
                        this.SetSslCertStoreType(1);
                    }
                    else
                    {
                        if (trimmed == "PFXFILE")
                        {
                            this.SetSslCertStoreType(2);
                        }
                        else
                        {
                            if (trimmed == "PFXBLOB")
                            {
                                this.SetSslCertStoreType(3);
                            }
                            else
                            {
                                if (trimmed == "JKSFILE")
                                {
                                    this.SetSslCertStoreType(4);
                                }
                                else
                                {
                                    if (trimmed == "JKSBLOB")
                                    {
                                        this.SetSslCertStoreType(5);
                                    }
                                    else
                                    {
                                        if (trimmed == "PEMKEY_FILE")
                                        {
                                            this.SetSslCertStoreType(6);
                                        }
                                        else
                                        {
                                            if (trimmed == "PEMKEY_BLOB")
                                            {
                                                this.SetSslCertStoreType(7);
                                            }
                                            else
                                            {
                                                if (trimmed == "PUBLIC_KEY_FILE")
                                                {
                                                    this.SetSslCertStoreType(8);
                                                }
                                                else
                                                {
                                                    if (trimmed == "PUBLIC_KEY_BLOB")
                                                    {
                                                        this.SetSslCertStoreType(9);
                                                    }
                                                    else
                                                    {
                                                        if (trimmed == "SSHPUBLIC_KEY_BLOB")
                                                        {
                                                            this.SetSslCertStoreType(10);
                                                        }
                                                        else
                                                        {
                                                            if (trimmed == "P7BFILE")
                                                            {
                                                                this.SetSslCertStoreType(11);
                                                            }
                                                            else
                                                            {
                                                                if (trimmed == "P7BBLOB")
                                                                {
                                                                    this.SetSslCertStoreType(12);
                                                                }
                                                                else
                                                                {
                                                                    if (trimmed == "SSHPUBLIC_KEY_FILE")
                                                                    {
                                                                        this.SetSslCertStoreType(13);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (trimmed == "PPKFILE")
                                                                        {
                                                                            this.SetSslCertStoreType(14);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (trimmed == "PPKBLOB")
                                                                            {
                                                                                this.SetSslCertStoreType(15);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (trimmed == "XMLFILE")
                                                                                {
                                                                                    this.SetSslCertStoreType(16);
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (trimmed == "XMLBLOB")
                                                                                    {
                                                                                        this.SetSslCertStoreType(17);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertIdentity()
        {
            return this.context.Context.GetTrustedServerCertificate().GetSubjectName();
        }

        public void SetSslCertIdentity(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertDomain()
        {
            return this.context.Context.GetTrustedServerCertificate().GetSubjectAltNameText();
        }

        public string GetSslCertHost()
        {
            return this.context.Context.GetTrustedServerCertificate().GetThumbprintText();
        }

        public string GetSslCertRealm()
        {
            return this.context.Context.GetTrustedServerCertificate().GetIssuerText();
        }

        public string GetSslCertOwner()
        {
            return this.context.Context.GetTrustedServerCertificate().GetKeyUsageText();
        }

        public void SetSslCertOwner(string value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSslCertFlags()
        {
            return this.context.Context.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        public void SetSslCertFlags(int value)
        {
            try
            {
                this.context.Context.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSslCertLabel()
        {
            return this.context.Context.GetTrustedServerCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// Same pattern as the Set*Certificate family above, but the record is passed to SetSslClientCertificate instead
        /// of SetTrustedServerCertificate.
        /// </summary>
        public void ResetClientCertificate()
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificatePath(string MessageText)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord(MessageText));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificateData(byte[] MessageData)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord((MessageData == null) ? null : ((byte[])(MessageData.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificate(int _part, string _filename, string _subject, string _bookmark)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord(_part, _filename, _subject, _bookmark));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificateWithData(int _part, string _filename, string _subject, byte[] _bookmark)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord(_part, _filename, _subject, (_bookmark == null) ? null : ((byte[])(_bookmark.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificateWithBytes(int _part, byte[] _filename, string _subject, string _bookmark)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord(_part, (_filename == null) ? null : ((byte[])(_filename.Clone())), _subject, _bookmark));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetClientCertificateFull(int _part, byte[] _filename, string _subject, byte[] _bookmark)
        {
            try
            {
                this.context.Context.SetSslClientCertificate(new CertificateRecord(_part, (_filename == null) ? null : ((byte[])(_filename.Clone())), _subject, (_bookmark == null) ? null : ((byte[])(_bookmark.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The signing certificate members mirror the SslCert members one for one, but read from
        /// GetSslClientCertificate() instead of GetTrustedServerCertificate().
        /// </summary>
        public string GetSigningCertName()
        {
            return this.context.Context.GetSslClientCertificate().GetValidFromText();
        }

        public byte[] GetSigningCertData()
        {
            return ((byte[])(this.context.Context.GetSslClientCertificate().GetExportData()));
        }

        public void SetSigningCertData(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().LoadFromData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSigningCertSpan(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSigningCertText(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertStore()
        {
            return this.context.Context.GetSslClientCertificate().GetValidToText();
        }

        public string GetSigningCertFile()
        {
            return this.context.Context.GetSslClientCertificate().GetEnhancedKeyUsage();
        }

        public void SetSigningCertFile(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertKey()
        {
            return this.context.Context.GetSslClientCertificate().GetSshPublicKey();
        }

        public string GetSigningCertAlias()
        {
            return this.context.Context.GetSslClientCertificate().GetSerialNumber();
        }

        public string GetSigningCertSerial()
        {
            return this.context.Context.GetSslClientCertificate().GetTextData();
        }

        public bool GetSigningCertUseCache()
        {
            return this.context.Context.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetSigningCertThumbprint()
        {
            return this.context.Context.GetSslClientCertificate().GetKeyContainer();
        }

        public string GetSigningCertIssuer()
        {
            return this.context.Context.GetSslClientCertificate().GetCharData();
        }

        public string GetSigningCertSubjectAlt()
        {
            return this.context.Context.GetSslClientCertificate().GetKeyAlgorithmName();
        }

        public void SetSigningCertThumbprint(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSigningCertStoreValue()
        {
            return this.context.Context.GetSslClientCertificate().GetVersion();
        }

        public string GetSigningCertPath()
        {
            return this.context.Context.GetSslClientCertificate().GetFriendlyName();
        }

        public string GetSigningCertPassword()
        {
            return this.context.Context.GetSslClientCertificate().GetSubjectSummary();
        }

        public byte[] GetSigningCertBytes()
        {
            return ((byte[])(this.context.Context.GetSslClientCertificate().GetStoreBytes()));
        }

        public void SetSigningCertBytes(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetStoreData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSigningCertSpan2(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSigningCertKeyText(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertSubject()
        {
            return this.context.Context.GetSslClientCertificate().GetDotNetLabelText();
        }

        public void SetSigningCertSubject(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSigningCertStoreType()
        {
            return this.context.Context.GetSslClientCertificate().GetStoreType();
        }

        /// <summary>
        /// This must stay in step with GetSslCertStoreName, with the same 0 to 17 order.
        /// </summary>
        public string GetSigningCertStoreName()
        {
            int enumValue = 0;
            try
            {
                enumValue = this.GetSigningCertStoreType();
                switch (enumValue)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSigningCertStoreType(int value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetSigningCertStoreName, using the same trimmed, case-sensitive names.
        /// </summary>
        public void SetSigningCertStoreName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "USER")
                {
                    this.SetSigningCertStoreType(0);
                }
                else
                {
                    if (trimmed == "MACHINE")
                    {
                        this.SetSigningCertStoreType(1);
                    }
                    else
                    {
                        if (trimmed == "PFXFILE")
                        {
                            this.SetSigningCertStoreType(2);
                        }
                        else
                        {
                            if (trimmed == "PFXBLOB")
                            {
                                this.SetSigningCertStoreType(3);
                            }
                            else
                            {
                                if (trimmed == "JKSFILE")
                                {
                                    this.SetSigningCertStoreType(4);
                                }
                                else
                                {
                                    if (trimmed == "JKSBLOB")
                                    {
                                        this.SetSigningCertStoreType(5);
                                    }
                                    else
                                    {
                                        if (trimmed == "PEMKEY_FILE")
                                        {
                                            this.SetSigningCertStoreType(6);
                                        }
                                        else
                                        {
                                            if (trimmed == "PEMKEY_BLOB")
                                            {
                                                this.SetSigningCertStoreType(7);
                                            }
                                            else
                                            {
                                                if (trimmed == "PUBLIC_KEY_FILE")
                                                {
                                                    this.SetSigningCertStoreType(8);
                                                }
                                                else
                                                {
                                                    if (trimmed == "PUBLIC_KEY_BLOB")
                                                    {
                                                        this.SetSigningCertStoreType(9);
                                                    }
                                                    else
                                                    {
                                                        if (trimmed == "SSHPUBLIC_KEY_BLOB")
                                                        {
                                                            this.SetSigningCertStoreType(10);
                                                        }
                                                        else
                                                        {
                                                            if (trimmed == "P7BFILE")
                                                            {
                                                                this.SetSigningCertStoreType(11);
                                                            }
                                                            else
                                                            {
                                                                if (trimmed == "P7BBLOB")
                                                                {
                                                                    this.SetSigningCertStoreType(12);
                                                                }
                                                                else
                                                                {
                                                                    if (trimmed == "SSHPUBLIC_KEY_FILE")
                                                                    {
                                                                        this.SetSigningCertStoreType(13);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (trimmed == "PPKFILE")
                                                                        {
                                                                            this.SetSigningCertStoreType(14);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (trimmed == "PPKBLOB")
                                                                            {
                                                                                this.SetSigningCertStoreType(15);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (trimmed == "XMLFILE")
                                                                                {
                                                                                    this.SetSigningCertStoreType(16);
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (trimmed == "XMLBLOB")
                                                                                    {
                                                                                        this.SetSigningCertStoreType(17);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertIdentity()
        {
            return this.context.Context.GetSslClientCertificate().GetSubjectName();
        }

        public void SetSigningCertIdentity(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertDomain()
        {
            return this.context.Context.GetSslClientCertificate().GetSubjectAltNameText();
        }

        public string GetSigningCertHost()
        {
            return this.context.Context.GetSslClientCertificate().GetThumbprintText();
        }

        public string GetSigningCertRealm()
        {
            return this.context.Context.GetSslClientCertificate().GetIssuerText();
        }

        public string GetSigningCertOwner()
        {
            return this.context.Context.GetSslClientCertificate().GetKeyUsageText();
        }

        public void SetSigningCertOwner(string value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetSigningCertFlags()
        {
            return this.context.Context.GetSslClientCertificate().GetKeyUsageFlags();
        }

        public void SetSigningCertFlags(int value)
        {
            try
            {
                this.context.Context.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSigningCertLabel()
        {
            return this.context.Context.GetSslClientCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// The server certificate members mirror the SslCert members but use GetPeerCertificate().
        /// </summary>
        public string GetServerCertName()
        {
            return this.context.Context.GetPeerCertificate().GetValidFromText();
        }

        public byte[] GetServerCertData()
        {
            return ((byte[])(this.context.Context.GetPeerCertificate().GetExportData()));
        }

        public void SetServerCertData(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().LoadFromData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetServerCertSpan(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetServerCertText(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertStore()
        {
            return this.context.Context.GetPeerCertificate().GetValidToText();
        }

        public string GetServerCertFile()
        {
            return this.context.Context.GetPeerCertificate().GetEnhancedKeyUsage();
        }

        public void SetServerCertFile(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertKey()
        {
            return this.context.Context.GetPeerCertificate().GetSshPublicKey();
        }

        public string GetServerCertAlias()
        {
            return this.context.Context.GetPeerCertificate().GetSerialNumber();
        }

        public string GetServerCertSerial()
        {
            return this.context.Context.GetPeerCertificate().GetTextData();
        }

        public bool GetServerCertUseCache()
        {
            return this.context.Context.GetPeerCertificate().HasPrivateKey();
        }

        public string GetServerCertThumbprint()
        {
            return this.context.Context.GetPeerCertificate().GetKeyContainer();
        }

        public string GetServerCertIssuer()
        {
            return this.context.Context.GetPeerCertificate().GetCharData();
        }

        public string GetServerCertSubjectAlt()
        {
            return this.context.Context.GetPeerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// On the server side the setter for the key algorithm is named SetServerCertSubjectAlt.
        /// The SslCert and signing copies name it ...Thumbprint.
        /// </summary>
        public void SetServerCertSubjectAlt(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetServerCertStoreValue()
        {
            return this.context.Context.GetPeerCertificate().GetVersion();
        }

        public string GetServerCertPath()
        {
            return this.context.Context.GetPeerCertificate().GetFriendlyName();
        }

        public string GetServerCertPassword()
        {
            return this.context.Context.GetPeerCertificate().GetSubjectSummary();
        }

        public byte[] GetServerCertBytes()
        {
            return ((byte[])(this.context.Context.GetPeerCertificate().GetStoreBytes()));
        }

        public void SetServerCertBytes(System.Byte[] value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetStoreData(((value == null) ? null : ((byte[])(value.Clone()))));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetServerCertSpan2(byte[] value, int offset, int count)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetServerCertKeyText(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertSubject()
        {
            return this.context.Context.GetPeerCertificate().GetDotNetLabelText();
        }

        public void SetServerCertSubject(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetServerCertStoreType()
        {
            return this.context.Context.GetPeerCertificate().GetStoreType();
        }

        /// <summary>
        /// This must keep the same 0 to 17 store type order as the other two copies.
        /// </summary>
        public string GetServerCertStoreName()
        {
            int enumValue = 0;
            try
            {
                enumValue = this.GetServerCertStoreType();
                switch (enumValue)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + enumValue + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetServerCertStoreType(int value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Inverse of GetServerCertStoreName. Null or an unrecognized name throws a
        /// ClientException.
        /// </summary>
        public void SetServerCertStoreName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = value.Trim();
                if (trimmed == "USER")
                {
                    this.SetServerCertStoreType(0);
                }
                else
                {
                    if (trimmed == "MACHINE")
                    {
                        this.SetServerCertStoreType(1);
                    }
                    else
                    {
                        if (trimmed == "PFXFILE")
                        {
                            this.SetServerCertStoreType(2);
                        }
                        else
                        {
                            if (trimmed == "PFXBLOB")
                            {
                                this.SetServerCertStoreType(3);
                            }
                            else
                            {
                                if (trimmed == "JKSFILE")
                                {
                                    this.SetServerCertStoreType(4);
                                }
                                else
                                {
                                    if (trimmed == "JKSBLOB")
                                    {
                                        this.SetServerCertStoreType(5);
                                    }
                                    else
                                    {
                                        if (trimmed == "PEMKEY_FILE")
                                        {
                                            this.SetServerCertStoreType(6);
                                        }
                                        else
                                        {
                                            if (trimmed == "PEMKEY_BLOB")
                                            {
                                                this.SetServerCertStoreType(7);
                                            }
                                            else
                                            {
                                                if (trimmed == "PUBLIC_KEY_FILE")
                                                {
                                                    this.SetServerCertStoreType(8);
                                                }
                                                else
                                                {
                                                    if (trimmed == "PUBLIC_KEY_BLOB")
                                                    {
                                                        this.SetServerCertStoreType(9);
                                                    }
                                                    else
                                                    {
                                                        if (trimmed == "SSHPUBLIC_KEY_BLOB")
                                                        {
                                                            this.SetServerCertStoreType(10);
                                                        }
                                                        else
                                                        {
                                                            if (trimmed == "P7BFILE")
                                                            {
                                                                this.SetServerCertStoreType(11);
                                                            }
                                                            else
                                                            {
                                                                if (trimmed == "P7BBLOB")
                                                                {
                                                                    this.SetServerCertStoreType(12);
                                                                }
                                                                else
                                                                {
                                                                    if (trimmed == "SSHPUBLIC_KEY_FILE")
                                                                    {
                                                                        this.SetServerCertStoreType(13);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (trimmed == "PPKFILE")
                                                                        {
                                                                            this.SetServerCertStoreType(14);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (trimmed == "PPKBLOB")
                                                                            {
                                                                                this.SetServerCertStoreType(15);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (trimmed == "XMLFILE")
                                                                                {
                                                                                    this.SetServerCertStoreType(16);
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (trimmed == "XMLBLOB")
                                                                                    {
                                                                                        this.SetServerCertStoreType(17);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertIdentity()
        {
            return this.context.Context.GetPeerCertificate().GetSubjectName();
        }

        public void SetServerCertIdentity(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertDomain()
        {
            return this.context.Context.GetPeerCertificate().GetSubjectAltNameText();
        }

        public string GetServerCertHost()
        {
            return this.context.Context.GetPeerCertificate().GetThumbprintText();
        }

        public string GetServerCertRealm()
        {
            return this.context.Context.GetPeerCertificate().GetIssuerText();
        }

        public string GetServerCertOwner()
        {
            return this.context.Context.GetPeerCertificate().GetKeyUsageText();
        }

        public void SetServerCertOwner(string value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public int GetServerCertFlags()
        {
            return this.context.Context.GetPeerCertificate().GetKeyUsageFlags();
        }

        public void SetServerCertFlags(int value)
        {
            try
            {
                this.context.Context.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetServerCertLabel()
        {
            return this.context.Context.GetPeerCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// Despite the getter-style name, this runs AllocateAddress on the client. It is wrapped in
        /// try/catch, unlike the plain getters.
        /// </summary>
        public string GetServerCertBlob()
        {
            try
            {
                return this.context.Context.AllocateAddress();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetOptionPair(string Host, string Port)
        {
            try
            {
                this.context.Context.AssociateAddress(Host, Port);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The cast assumes the client derives from SessionBase. Otherwise it throws
        /// InvalidCastException, which is not wrapped.
        /// </summary>
        public string GetSessionValue(string Extension)
        {
            try
            {
                return ((SessionBase)this.context.Context).GetConfigValue(Extension);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionText(string location)
        {
            try
            {
                return this.context.Context.CreateKeyPair(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSessionPair(string query, string bookMark)
        {
            try
            {
                this.context.Context.CreateSecurityGroup(query, bookMark);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void RemoveSessionKey(string location)
        {
            try
            {
                this.context.Context.DeleteKeyPair(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void RemoveSessionItem(string location)
        {
            try
            {
                this.context.Context.DeleteSecurityGroup(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void RemoveSessionEntry(string location)
        {
            try
            {
                this.context.Context.DeregisterImage(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void RemoveSessionValue(string location)
        {
            try
            {
                this.context.Context.DisassociateAddress(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ClearSession()
        {
            try
            {
                this.context.Context.ProcessEvents();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionRaw(string location)
        {
            try
            {
                return this.context.Context.GetConsoleOutput(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionName(string location)
        {
            try
            {
                return this.context.Context.GetResponseHeader(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionState()
        {
            try
            {
                this.context.Context.Interrupt();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// The ResetSession* methods each run one Describe* operation. Their results are not
        /// returned here, so any output has to come back through the event methods.
        /// </summary>
        public void ResetSessionTimer()
        {
            try
            {
                this.context.Context.DescribeAddresses();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionCache()
        {
            try
            {
                this.context.Context.DescribeAvailabilityZones();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionLog()
        {
            try
            {
                this.context.Context.DescribeImages();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionHistory()
        {
            try
            {
                this.context.Context.DescribeInstances();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionQueue()
        {
            try
            {
                this.context.Context.DescribeKeyPairs();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionOptions()
        {
            try
            {
                this.context.Context.DescribeSecurityGroups();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionFile(string location)
        {
            try
            {
                return this.context.Context.RegisterImage(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void SetSessionFile(string queryPath)
        {
            try
            {
                this.context.Context.ReleaseAddress(queryPath);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void ResetSessionAll()
        {
            try
            {
                this.context.Context.Initialize();
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void RemoveSessionFile(string location)
        {
            try
            {
                this.context.Context.RebootInstances(location);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionTriple(string Query, string Operation, string Data)
        {
            try
            {
                return this.context.Context.ProcessRequest(Query, Operation, Data);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public string GetSessionList(string Query)
        {
            try
            {
                return this.context.Context.RunInstance(Query);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        public void OpenSessionFile(string Query)
        {
            try
            {
                this.context.Context.TerminateInstances(Query);
            }
            catch (ConnectionException e)
            {
                throw new ClientException(e);
            }
        }

        /// <summary>
        /// Every event method forwards to the monitor only when one is set. With no monitor the
        /// event is dropped. These methods are virtual so subclasses can intercept events.
        /// </summary>
        public virtual void SetTextPair(string SendFile, string Progress)
        {
            if (this.monitor != null)
            {
                this.monitor.OnStatusChanged(SendFile, Progress);
            }
        }

        public virtual void SetNamedText(string ReceiveFile, string Progress)
        {
            if (this.monitor != null)
            {
                this.monitor.OnMessageReceived(ReceiveFile, Progress);
            }
        }

        public virtual void SetNumberedText(int BytesSent, string Progress)
        {
            if (this.monitor != null)
            {
                this.monitor.OnErrorCode(BytesSent, Progress);
            }
        }

        public virtual void WriteShortRecord(string Event, string Description, string Account, string Data, bool flag, string text1, string text2, string text3, string text4, string text5)
        {
            if (this.monitor != null)
            {
                this.monitor.OnSessionOpened(Event, Description, Account, Data, flag, text1, text2, text3, text4, text5);
            }
        }

        /// <summary>
        /// Arguments go to OnRecordUpdated in exactly the order received. Reordering the parameters
        /// would silently shift the fields.
        /// </summary>
        public virtual void WriteLongRecord(string Event, string Description, string Account, string Data, string text1, string text2, int number, string text3, string text4, string text5, string text6, string text7, string text8, string text9, string text10, string text11, string text12, string text13)
        {
            if (this.monitor != null)
            {
                this.monitor.OnRecordUpdated(Event, Description, Account, Data, text1, text2, number, text3, text4, text5, text6, text7, text8, text9, text10, text11, text12, text13);
            }
        }

        public virtual void SetKeyedText(string SendFile, string Progress)
        {
            if (this.monitor != null)
            {
                this.monitor.OnWarningReceived(SendFile, Progress);
            }
        }

        public virtual void WriteTriple(string OperationFile, string Progress, string Response)
        {
            if (this.monitor != null)
            {
                this.monitor.OnPacketDelivered(OperationFile, Progress, Response);
            }
        }

        /// <summary>
        /// The Data array is passed on without being cloned, so the monitor sees the same buffer
        /// the client raised.
        /// </summary>
        public virtual void WriteFlaggedBlock(System.Byte[] Data, string MimeType, string MimeData, string Filename, System.Boolean[] blnFilename)
        {
            if (this.monitor != null)
            {
                this.monitor.OnFileReceived(Data, MimeType, MimeData, Filename, blnFilename);
            }
        }

        public virtual void WriteSingle(string Value)
        {
            if (this.monitor != null)
            {
                this.monitor.OnDisconnected(Value);
            }
        }

        /// <summary>
        /// Assigns _Command to E.Command only when c0 XOR c1 equals 121. For any other pair nothing
        /// changes. For example, c0 = 'y' (121) with c1 = 0 passes.
        /// </summary>
        internal static void SetCommand<T0, T1>(T1 E, T0 _Command, char c0, short c1) where T0 : System.Data.IDbCommand where T1 : System.Data.Common.RowUpdatingEventArgs
        {
            if ((c0 ^ c1) - 121 == 0)
            {
                E.Command = _Command;
            }
        }

        internal sealed class ConfigHolder
        {
            internal BigNumber InsertCommand;
            internal BigNumber UpdateCommand;
            internal BigNumber DeleteCommand;
        }

        internal sealed class UpdateState
        {
            internal bool HasValue;
            internal TextBuilder Source;
            internal string Name;
            internal string Text;
        }
    }
}
