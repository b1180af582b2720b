/*
 * Wraps one SSH client session object, kept in sessionHolder, behind a flat set of get and set
 * methods, and passes the session's callbacks on to an optional IRecordReader listener. The
 * constructor builds the session, hands it this instance for both of its arguments, and writes a
 * fixed set of defaults before any caller can reach it. Most accessors go to one of four places:
 * the session itself, the firewall settings from GetFirewallConfig, the record from the session's
 * GetSigningCertificate, or the record from the SshTransport view's GetHostKey. Setters and name
 * conversions turn ConnectionException into BusConnectException, while plain getters let it
 * through unwrapped. Dispose ends the session's use, and every other member needs Session to be
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Permissions;
namespace QuadeRix
{
    /// <summary>Connects to an SSH server.</summary>
    internal class SshConnection : IOutputSink2, IBaseSink, IDisposable
    {
        /// <summary>
        /// The seven values 0 through 6 are the same numbers that GetAuthMethodName turns into
        /// names and SetAuthMethodName turns names back into, so AuthPublicKey (3) matches
        /// "PUBLIC_KEY" in both switches.
        /// </summary>
        public const int AuthNone = 0;
        public const int AuthMultiFactor = 1;
        public const int AuthPassword = 2;
        public const int AuthPublicKey = 3;
        public const int AuthKeyboardInteractive = 4;
        public const int AuthGssapiWithMic = 5;
        public const int AuthCustom = 6;
        /// <summary>
        /// Optional receiver for every session callback; it may be null, and each On* and Raise*
        /// method checks it on every call instead of caching it.
        /// </summary>
        private IRecordReader listener;
        /// <summary>
        /// Shared by every member of the class: all reads and writes go through
        /// sessionHolder.Session, which is null until the constructor assigns it and again after
        /// Dispose.
        /// </summary>
        private CmsCompressionStream.SshSessionHolder sessionHolder = new CmsCompressionStream.SshSessionHolder();
        /// <summary>
        /// Chains to the one-argument constructor with no listener; the cast to IRecordReader
        /// selects that overload, and SetListener can attach a listener later.
        /// </summary>
        public SshConnection() : this((IRecordReader)null)
        {
        }
        public SshConnection(IRecordReader listener)
        {
            // Session starts out null, so if building FileAttributeHelper throws
            // ConnectionException, the swallowed exception leaves Session null and later accessors
            // dereference null.
            this.sessionHolder.Session = default(FileAttributeHelper);
            this.listener = null;
            // The listener is stored before the session is built, so any callback the session
            // raises while being constructed already reaches it.
            this.listener = listener;
            // If any step below throws ConnectionException, the remaining defaults are skipped but
            // Session keeps whatever was already assigned. Exceptions of any other type propagate
            // out of the constructor.
            try
            {
                // The session receives this instance for both constructor arguments, which is how
                // its events come back into the On* and Raise* methods below.
                SshClientSession session = new FileAttributeHelper(this, this);
                // The object was just created as FileAttributeHelper, so this cast always
                // succeeds.
                this.sessionHolder.Session = (FileAttributeHelper)session;
                // Same setter SetKeyFormat uses, so the starting value is 0 until a caller changes
                // it.
                this.sessionHolder.Session.SetLocalPort(0);
                // 2 is the value of AuthPassword and the number SetAuthMethodName passes for
                // "PASSWORD"; SetAuthMethod writes through this same setter.
                this.sessionHolder.Session.SetAuthMode(2);
                // A comma-separated list written through the same setter SetServerBanner uses, so
                // a later SetServerBanner call replaces it.
                this.sessionHolder.Session.SetCompressionList("none,zlib");
                ((SshTransport)this.sessionHolder.Session).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
                // Same call SetServerPath makes; the returned value is discarded here.
                this.sessionHolder.Session.GetConfigValue("");
                // Same setter SetServerHost uses, starting from an empty string.
                this.sessionHolder.Session.SetResponseText("");
                ((SshTransport)this.sessionHolder.Session).SetIntSetting(22);
                // This call goes through the session's own type, while the cipher list above goes
                // through the SshTransport cast, as SetServerCommand does. Because a cast selects
                // a hidden member at compile time, keep each cast exactly as written. This is the
                // setter SetServerUser uses.
                this.sessionHolder.Session.SetCulture("");
                // Default of 60, written through the same setter SetServerTimeout uses.
                this.sessionHolder.Session.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }
        /// <summary>
        /// The null check makes repeated calls harmless: the first call disposes the session and
        /// clears the reference, and later calls do nothing. The listener is kept. After this,
        /// every accessor dereferences a null Session.
        /// </summary>
        public void Dispose()
        {
            if (this.sessionHolder.Session != null)
            {
                this.sessionHolder.Session.Dispose();
                this.sessionHolder.Session = null;
            }
        }
        /// <summary>
        /// May be called at any time, including with null to stop forwarding; callbacks already
        /// running keep the listener they read.
        /// </summary>
        public void SetListener(IRecordReader listener)
        {
            this.listener = listener;
        }
        /// <summary>
        /// Returns a snapshot of the channel dictionary's keys, and those keys are what
        /// GetIntValue, GetStringValue and the Set*Value methods look channels up by. GetChannels
        /// is called twice, once for the count and once for the copy, so the array is sized from
        /// the first call. With no channels the result is a zero-length array.
        /// </summary>
        public object[] GetValueArray()
        {
            #pragma warning disable 162
            object[] keys = new object[((SshTransport)this.sessionHolder.Session).GetChannels().Keys.Count];
            ((SshTransport)this.sessionHolder.Session).GetChannels().Keys.CopyTo(keys, 0);
            return keys;
            #pragma warning restore 162
        }

        /// <summary>
        /// Looks the key up in GetChannels, casts the entry to SshChannel and returns its
        /// GetRecordLength; a ConnectionException here is not wrapped.
        /// </summary>
        public int GetIntValue(object key)
        {
            #pragma warning disable 162
            return ((SshChannel)((SshTransport)this.sessionHolder.Session).GetChannels()[key]).GetRecordLength();
            #pragma warning restore 162
        }

        /// <summary>
        /// Same lookup as GetIntValue, returning the channel's y() result cast to string.
        /// </summary>
        public string GetStringValue(object key)
        {
            #pragma warning disable 162
            return (string)((SshChannel)((SshTransport)this.sessionHolder.Session).GetChannels()[key]).y();
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones the caller's array before sending, so later changes the caller makes to it cannot
        /// reach the channel; a null array is passed on as null.
        /// </summary>
        public void SetBytesValue(object key, byte[] value)
        {
            #pragma warning disable 162
            try
            {
                ((SshChannel)((SshTransport)this.sessionHolder.Session).GetChannels()[key]).SendData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                // The original ConnectionException is handed to BusConnectException's constructor,
                // so callers of every setter in this class catch one exception type.
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Instead of Clone, the offset and length window is built by EncodingHelper.SliceBytes,
        /// and that result goes to the same SendData call used by SetBytesValue.
        /// </summary>
        public void SetBytesRangeValue(object key, byte[] value, int offset, int length)
        {
            #pragma warning disable 162
            try
            {
                ((SshChannel)((SshTransport)this.sessionHolder.Session).GetChannels()[key]).SendData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The string is turned into bytes by EncodingHelper.EncodeDefault and then sent like
        /// SetBytesValue does.
        /// </summary>
        public void SetStringValue(object key, string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshChannel)((SshTransport)this.sessionHolder.Session).GetChannels()[key]).SendData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the session's connection flag directly; a ConnectionException is not wrapped here.
        /// </summary>
        public bool IsOpen()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.IsSessionConnected();
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the flag to the session's OpenConnection and wraps ConnectionException.
        /// </summary>
        public void SetBoolOption(bool value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.OpenConnection(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Hands a newly constructed, default FirewallSettings to ChangeFirewall, in place of
        /// whatever proxy values were set before.
        /// </summary>
        public void Reset()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }
        /// <summary>
        /// Reads GetFrameworkLabel from the firewall config, and SetFlagValue writes through
        /// SetAutoDetect on that same config object.
        /// </summary>
        public bool GetBoolOption()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetFirewallConfig().GetFrameworkLabel();
            #pragma warning restore 162
        }
        public void SetFlagValue(bool value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the raw firewall type number; GetProxyTypeName turns it into a name, and only 0
        /// through 3 have one.
        /// </summary>
        public int GetIntOption()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetFirewallConfig().GetFirewallType();
            #pragma warning restore 162
        }

        /// <summary>
        /// Maps the firewall type to a name, for example 2 to "SOCKS4". Any value outside 0 through
        /// 3, such as 7, reaches BusConnectException through the default branch.
        /// </summary>
        public string GetProxyTypeName()
        {
            #pragma warning disable 162
            try
            {
                // Because GetIntOption is called inside this try, a ConnectionException it raises
                // is wrapped here, whereas calling GetIntOption directly lets it through
                // unwrapped.
                int value = this.GetIntOption();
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
                        // Thrown inside the try on purpose so the catch below wraps it; the
                        // message carries the offending number.
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes the number on without a range check of its own, so any checking is up to the
        /// firewall config's SetFirewallType.
        /// </summary>
        public void SetProxyType(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Inverse of GetProxyTypeName. Surrounding whitespace is trimmed, but the match is
        /// case-sensitive: " SOCKS5 " sets 3, while "socks5" is rejected.
        /// </summary>
        public void SetProxyTypeName(string value)
        {
            #pragma warning disable 162
            try
            {
                // Tested before Trim so a null produces a ConnectionException, which the catch
                // wraps, instead of a NullReferenceException.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = value.Trim();
                switch (name)
                {
                    case "NONE":
                        this.SetProxyType(0);
                        break;
                    case "TUNNEL":
                        this.SetProxyType(1);
                        break;
                    case "SOCKS4":
                        this.SetProxyType(2);
                        break;
                    case "SOCKS5":
                        this.SetProxyType(3);
                        break;
                    default:
                        // The message quotes the value as the caller passed it, before trimming.
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the host from the firewall config; SetProxyHost writes the same config through
        /// SetHost.
        /// </summary>
        public string GetProxyHost()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetFirewallConfig().GetHost();
            #pragma warning restore 162
        }

        public void SetProxyHost(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the firewall config through GetPassword, which is the member SetProxyUser writes
        /// with SetPassword, so the two stay a matched pair.
        /// </summary>
        public string GetProxyUser()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetFirewallConfig().GetPassword();
            #pragma warning restore 162
        }

        /// <summary>
        /// Writes through SetPassword, the counterpart that GetProxyUser reads back.
        /// </summary>
        public void SetProxyUser(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Port read back from the firewall config, paired with SetProxyPort's SetPort.
        /// </summary>
        public int GetProxyPort()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetFirewallConfig().GetPort();
            #pragma warning restore 162
        }

        public void SetProxyPort(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the firewall config through GetUser, which is the member SetProxyPassword writes
        /// with SetUser.
        /// </summary>
        public string GetProxyPassword()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetFirewallConfig().GetUser();
            #pragma warning restore 162
        }

        /// <summary>
        /// Writes through SetUser, the counterpart that GetProxyPassword reads back.
        /// </summary>
        public void SetProxyPassword(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the session's GetLocalHost value, which SetKeyPath writes through SetLocalHost.
        /// </summary>
        public string GetKeyPath()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetLocalHost();
            #pragma warning restore 162
        }

        public void SetKeyPath(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetLocalPort, the value the constructor sets to 0 and SetKeyFormat overwrites
        /// through SetLocalPort.
        /// </summary>
        public int GetKeyFormat()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetLocalPort();
            #pragma warning restore 162
        }

        public void SetKeyFormat(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetLocalPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes an empty CertificateRecord to SetHostKey2. All the SetAuth* overloads below
        /// target SetHostKey2, while the SetOutput* overloads further down target SetHostKey.
        /// </summary>
        public void ClearAuthData()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Builds the record from a single string and hands it to SetHostKey2.
        /// </summary>
        public void SetAuthString(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones the array before building the record so the caller's later edits cannot change
        /// it; null stays null.
        /// </summary>
        public void SetAuthBytes(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes the store type, store name, password and subject straight to the four-argument
        /// CertificateRecord constructor.
        /// </summary>
        public void SetAuthTriple(int storeType, string store, string password, string subject)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Same as SetAuthTriple, except the last argument is a byte array that is cloned first.
        /// </summary>
        public void SetAuthWithBytes(int storeType, string store, string password, byte[] encoded)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Here the store is a byte array, cloned before use, while the subject stays a string.
        /// </summary>
        public void SetAuthMixed(int storeType, byte[] storeData, string password, string subject)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Both the store data and the encoded bytes are cloned independently; either may be null.
        /// </summary>
        public void SetAuthBlobs(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey2(new CertificateRecord(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// This and the other GetOutput* readers work on the record from
        /// Session.GetSigningCertificate(). Through the session's own type that member yields a
        /// record, whereas through the SshTransport view, as in GetServerPath, it is cast to
        /// string.
        /// </summary>
        public string GetOutputText()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetValidFromText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns GetExportData from that record with no copy made in this method.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            #pragma warning disable 162
            return (byte[])this.sessionHolder.Session.GetSigningCertificate().GetExportData();
            #pragma warning restore 162
        }

        /// <summary>
        /// One of three ways to feed LoadFromData: a cloned array here, a sliced window in
        /// SetOutputRange, and encoded text in SetOutputText.
        /// </summary>
        public void SetOutputBytes(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The window is cut by EncodingHelper.SliceBytes and then loaded the same way
        /// SetOutputBytes does.
        /// </summary>
        public void SetOutputRange(byte[] value, int offset, int length)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The text is encoded by EncodingHelper.EncodeDefault before LoadFromData.
        /// </summary>
        public void SetOutputText(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetValidToText; its partner GetOutputText reads GetValidFromText from the same
        /// record.
        /// </summary>
        public string GetOutputName()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetValidToText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetEnhancedKeyUsage, which SetOutputLabel writes through SetEnhancedKeyUsage.
        /// </summary>
        public string GetOutputLabel()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetEnhancedKeyUsage();
            #pragma warning restore 162
        }

        public void SetOutputLabel(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the record's GetSshPublicKey value cast to string.
        /// </summary>
        public string GetOutputId()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetSshPublicKey();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the record's GetSerialNumber value cast to string.
        /// </summary>
        public string GetOutputKey()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetSerialNumber();
            #pragma warning restore 162
        }

        public string GetOutputValue()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetTextData();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reports the record's HasPrivateKey result; a ConnectionException here is not wrapped.
        /// </summary>
        public bool IsOutputEnabled()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetSigningCertificate().HasPrivateKey();
            #pragma warning restore 162
        }

        public string GetOutputSource()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetKeyContainer();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns GetCharData cast to string, the record member that GetHostKeyTarget also reads
        /// on the host key record.
        /// </summary>
        public string GetOutputTarget()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetCharData();
            #pragma warning restore 162
        }

        public string GetOutputPath()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetKeyAlgorithmName();
            #pragma warning restore 162
        }

        /// <summary>
        /// Writes through SetKeyAlgorithm, which GetOutputPath reads back through
        /// GetKeyAlgorithmName.
        /// </summary>
        public void SetOutputPath(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the record's GetVersion number.
        /// </summary>
        public int GetOutputCount()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetSigningCertificate().GetVersion();
            #pragma warning restore 162
        }

        public string GetOutputDescription()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetFriendlyName();
            #pragma warning restore 162
        }

        public string GetOutputTag()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetSubjectSummary();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns GetStoreBytes; the three setters below all write the same store through
        /// SetStoreData.
        /// </summary>
        public byte[] GetOutputData()
        {
            #pragma warning disable 162
            return (byte[])this.sessionHolder.Session.GetSigningCertificate().GetStoreBytes();
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones the caller's array before SetStoreData; null passes through as null.
        /// </summary>
        public void SetOutputData(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Builds the window with EncodingHelper.SliceBytes before SetStoreData.
        /// </summary>
        public void SetOutputDataRange(byte[] value, int offset, int length)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Encodes the string with EncodingHelper.EncodeDefault before SetStoreData.
        /// </summary>
        public void SetOutputString(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetOutputAlias writes through SetStorePath, so the two
        /// form this pair's read and write sides.
        /// </summary>
        public string GetOutputAlias()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetDotNetLabelText();
            #pragma warning restore 162
        }

        public void SetOutputAlias(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Raw store type number; GetOutputTypeName and SetOutputTypeName convert between it and
        /// the 18 names.
        /// </summary>
        public int GetOutputType()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetSigningCertificate().GetStoreType();
            #pragma warning restore 162
        }

        /// <summary>
        /// Maps store types 0 through 17 to names, for example 3 to "PFXBLOB" and 14 to "PPKFILE".
        /// A value of 18 or above, or a negative one, comes out as BusConnectException. The table
        /// matches SetOutputTypeName entry for entry, so every name converts back to the same
        /// number.
        /// </summary>
        public string GetOutputTypeName()
        {
            #pragma warning disable 162
            try
            {
                int value = this.GetOutputType();
                switch (value)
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes the number on unchecked; only SetOutputTypeName restricts input to the 18 known
        /// names.
        /// </summary>
        public void SetOutputType(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Inverse of GetOutputTypeName. Input is trimmed and matched case-sensitively, so "
        /// PEMKEY_FILE" sets 6 while "pemkey_file" is rejected with the untrimmed value in the
        /// message.
        /// </summary>
        public void SetOutputTypeName(string value)
        {
            #pragma warning disable 162
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = value.Trim();
                switch (name)
                {
                    case "USER":
                        this.SetOutputType(0);
                        break;
                    case "MACHINE":
                        this.SetOutputType(1);
                        break;
                    case "PFXFILE":
                        this.SetOutputType(2);
                        break;
                    case "PFXBLOB":
                        this.SetOutputType(3);
                        break;
                    case "JKSFILE":
                        this.SetOutputType(4);
                        break;
                    case "JKSBLOB":
                        this.SetOutputType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetOutputType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetOutputType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetOutputType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetOutputType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetOutputType(10);
                        break;
                    case "P7BFILE":
                        this.SetOutputType(11);
                        break;
                    case "P7BBLOB":
                        this.SetOutputType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetOutputType(13);
                        break;
                    case "PPKFILE":
                        this.SetOutputType(14);
                        break;
                    case "PPKBLOB":
                        this.SetOutputType(15);
                        break;
                    case "XMLFILE":
                        this.SetOutputType(16);
                        break;
                    case "XMLBLOB":
                        this.SetOutputType(17);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetSubjectName, while SetOutputFormat writes by calling LoadBySubject with the
        /// given string.
        /// </summary>
        public string GetOutputFormat()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetSubjectName();
            #pragma warning restore 162
        }

        public void SetOutputFormat(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetOutputOwner()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetSubjectAltNameText();
            #pragma warning restore 162
        }

        public string GetOutputGroup()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetThumbprintText();
            #pragma warning restore 162
        }

        public string GetOutputMode()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetIssuerText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetKeyUsageText, which SetOutputScope writes through SetKeyUsageText.
        /// </summary>
        public string GetOutputScope()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetKeyUsageText();
            #pragma warning restore 162
        }

        public void SetOutputScope(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Numeric key usage flags, read with GetKeyUsageFlags and written by SetOutputLimit
        /// through SetKeyUsageFlags.
        /// </summary>
        public int GetOutputLimit()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetSigningCertificate().GetKeyUsageFlags();
            #pragma warning restore 162
        }

        public void SetOutputLimit(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetSigningCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetOutputHint()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetSigningCertificate().GetPrivateKeyName();
            #pragma warning restore 162
        }

        /// <summary>
        /// Here Session.GetHostKey() yields an int, whereas the SshTransport view's GetHostKey used
        /// by the GetHostKey* methods yields a record, so the cast decides which member is reached.
        /// </summary>
        public int GetAuthMethod()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetHostKey();
            #pragma warning restore 162
        }

        /// <summary>
        /// Converts the GetAuthMethod number with the same 0 to 6 table as the Auth* constants, for
        /// example 4 to "KEYBOARD_INTERACTIVE". Anything else ends in BusConnectException.
        /// </summary>
        public string GetAuthMethodName()
        {
            #pragma warning disable 162
            try
            {
                int value = this.GetAuthMethod();
                switch (value)
                {

                    case 0:
                        return "NONE";
                    case 1:
                        return "MULTI_FACTOR";
                    case 2:
                        return "PASSWORD";
                    case 3:
                        return "PUBLIC_KEY";
                    case 4:
                        return "KEYBOARD_INTERACTIVE";
                    case 5:
                        return "GSSAPIWITH_MIC";
                    case 6:
                        return "CUSTOM";
                    default:
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Writes through SetAuthMode, the setter the constructor calls with 2.
        /// </summary>
        public void SetAuthMethod(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetAuthMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Trims, then matches case-sensitively: "PUBLIC_KEY" sets 3 (AuthPublicKey), and a null or
        /// unknown name ends in BusConnectException.
        /// </summary>
        public void SetAuthMethodName(string value)
        {
            #pragma warning disable 162
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = value.Trim();
                switch (name)
                {
                    case "NONE":
                        this.SetAuthMethod(0);
                        break;
                    case "MULTI_FACTOR":
                        this.SetAuthMethod(1);
                        break;
                    case "PASSWORD":
                        this.SetAuthMethod(2);
                        break;
                    case "PUBLIC_KEY":
                        this.SetAuthMethod(3);
                        break;
                    case "KEYBOARD_INTERACTIVE":
                        this.SetAuthMethod(4);
                        break;
                    case "GSSAPIWITH_MIC":
                        this.SetAuthMethod(5);
                        break;
                    case "CUSTOM":
                        this.SetAuthMethod(6);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Same shape as ClearAuthData, but the empty record goes to SetHostKey instead of
        /// SetHostKey2; the SetOutput* overloads below follow the same split.
        /// </summary>
        public void ClearOutput()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Builds a one-string CertificateRecord for SetHostKey.
        /// </summary>
        public void SetOutputString2(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones the array, or keeps null, before building the record for SetHostKey.
        /// </summary>
        public void SetOutputBlob(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the four values unchanged to the CertificateRecord constructor for SetHostKey.
        /// </summary>
        public void SetOutputTriple(int storeType, string store, string password, string subject)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Like SetOutputTriple, but the encoded bytes are cloned first.
        /// </summary>
        public void SetOutputWithBytes(int storeType, string store, string password, byte[] encoded)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The store bytes are cloned while the subject string is passed as is.
        /// </summary>
        public void SetOutputMixed(int storeType, byte[] storeData, string password, string subject)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones both arrays separately, so either one may be null without affecting the other.
        /// </summary>
        public void SetOutputBlobs(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetHostKey(new CertificateRecord(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The GetHostKey* and SetHostKey* methods repeat the GetOutput* set member for member, but
        /// on the record from the SshTransport view's GetHostKey. This one reads GetValidFromText.
        /// </summary>
        public string GetHostKeyName()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetValidFromText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns GetExportData from the host key record without copying it here.
        /// </summary>
        public byte[] GetHostKeyBytes()
        {
            #pragma warning disable 162
            return (byte[])((SshTransport)this.sessionHolder.Session).GetHostKey().GetExportData();
            #pragma warning restore 162
        }

        /// <summary>
        /// Clones the array before LoadFromData on the host key record.
        /// </summary>
        public void SetHostKeyBytes(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Slices through EncodingHelper.SliceBytes before LoadFromData.
        /// </summary>
        public void SetHostKeyRange(byte[] value, int offset, int length)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Encodes through EncodingHelper.EncodeDefault before LoadFromData.
        /// </summary>
        public void SetHostKeyText(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetHostKeyId()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetValidToText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetEnhancedKeyUsage, the counterpart SetHostKeyLabel writes.
        /// </summary>
        public string GetHostKeyLabel()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetEnhancedKeyUsage();
            #pragma warning restore 162
        }

        public void SetHostKeyLabel(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetHostKeyAlgorithm()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetSshPublicKey();
            #pragma warning restore 162
        }

        public string GetHostKeyValue()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetSerialNumber();
            #pragma warning restore 162
        }

        public string GetHostKeyFingerprint()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetTextData();
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the host key record's HasPrivateKey result; a ConnectionException is not
        /// wrapped.
        /// </summary>
        public bool IsHostKeyTrusted()
        {
            #pragma warning disable 162
            return ((SshTransport)this.sessionHolder.Session).GetHostKey().HasPrivateKey();
            #pragma warning restore 162
        }

        public string GetHostKeySource()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetKeyContainer();
            #pragma warning restore 162
        }

        public string GetHostKeyTarget()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetCharData();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetKeyAlgorithmName, which SetHostKeyPath writes through SetKeyAlgorithm.
        /// </summary>
        public string GetHostKeyPath()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetKeyAlgorithmName();
            #pragma warning restore 162
        }

        public void SetHostKeyPath(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public int GetHostKeyCount()
        {
            #pragma warning disable 162
            return ((SshTransport)this.sessionHolder.Session).GetHostKey().GetVersion();
            #pragma warning restore 162
        }

        public string GetHostKeyHint()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetFriendlyName();
            #pragma warning restore 162
        }

        public string GetHostKeyTag()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetSubjectSummary();
            #pragma warning restore 162
        }

        /// <summary>
        /// Store bytes read with GetStoreBytes; the next three setters write them through
        /// SetStoreData from a clone, a slice or encoded text.
        /// </summary>
        public byte[] GetHostKeyData()
        {
            #pragma warning disable 162
            return (byte[])((SshTransport)this.sessionHolder.Session).GetHostKey().GetStoreBytes();
            #pragma warning restore 162
        }

        public void SetHostKeyData(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public void SetHostKeyDataRange(byte[] value, int offset, int length)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public void SetHostKeyString(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetHostKeyAlias writes through SetStorePath.
        /// </summary>
        public string GetHostKeyAlias()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetDotNetLabelText();
            #pragma warning restore 162
        }

        public void SetHostKeyAlias(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public int GetHostKeyType()
        {
            #pragma warning disable 162
            return ((SshTransport)this.sessionHolder.Session).GetHostKey().GetStoreType();
            #pragma warning restore 162
        }

        /// <summary>
        /// Same 18-entry table as GetOutputTypeName, applied to the host key's store type, so 10
        /// gives "SSHPUBLIC_KEY_BLOB". Out-of-range values end in BusConnectException.
        /// </summary>
        public string GetHostKeyTypeName()
        {
            #pragma warning disable 162
            try
            {
                int value = this.GetHostKeyType();
                switch (value)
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public void SetHostKeyType(int value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Same trimmed, case-sensitive matching as SetOutputTypeName, ending in SetHostKeyType; "
        /// XMLBLOB " sets 17.
        /// </summary>
        public void SetHostKeyTypeName(string value)
        {
            #pragma warning disable 162
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = value.Trim();
                switch (name)
                {
                    case "USER":
                        this.SetHostKeyType(0);
                        break;
                    case "MACHINE":
                        this.SetHostKeyType(1);
                        break;
                    case "PFXFILE":
                        this.SetHostKeyType(2);
                        break;
                    case "PFXBLOB":
                        this.SetHostKeyType(3);
                        break;
                    case "JKSFILE":
                        this.SetHostKeyType(4);
                        break;
                    case "JKSBLOB":
                        this.SetHostKeyType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetHostKeyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetHostKeyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetHostKeyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetHostKeyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetHostKeyType(10);
                        break;
                    case "P7BFILE":
                        this.SetHostKeyType(11);
                        break;
                    case "P7BBLOB":
                        this.SetHostKeyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetHostKeyType(13);
                        break;
                    case "PPKFILE":
                        this.SetHostKeyType(14);
                        break;
                    case "PPKBLOB":
                        this.SetHostKeyType(15);
                        break;
                    case "XMLFILE":
                        this.SetHostKeyType(16);
                        break;
                    case "XMLBLOB":
                        this.SetHostKeyType(17);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetHostKeyOwner()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetSubjectName();
            #pragma warning restore 162
        }

        /// <summary>
        /// Writes by calling LoadBySubject, while GetHostKeyOwner reads GetSubjectName.
        /// </summary>
        public void SetHostKeyOwner(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetHostKeyGroup()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetSubjectAltNameText();
            #pragma warning restore 162
        }

        public string GetHostKeyMode()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetThumbprintText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetIssuerText; the key usage text is read by GetHostKeyHint2 instead.
        /// </summary>
        public string GetHostKeyScope()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetIssuerText();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GetKeyUsageText, the same member SetHostKeyScope writes through SetKeyUsageText.
        /// </summary>
        public string GetHostKeyHint2()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetKeyUsageText();
            #pragma warning restore 162
        }

        public void SetHostKeyScope(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Numeric flags read with GetKeyUsageFlags and written back by SetHostKeyLimit.
        /// </summary>
        public int GetHostKeyLimit()
        {
            #pragma warning disable 162
            return ((SshTransport)this.sessionHolder.Session).GetHostKey().GetKeyUsageFlags();
            #pragma warning restore 162
        }

        public void SetHostKeyLimit(int value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).GetHostKey().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetHostKeyDescription()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetHostKey().GetPrivateKeyName();
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads the session's GetEncryptionType, while SetServerBanner writes SetCompressionList,
        /// the setter that holds "none,zlib" after construction.
        /// </summary>
        public string GetServerBanner()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetEncryptionType();
            #pragma warning restore 162
        }

        public void SetServerBanner(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetCompressionList(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        public string GetServerVersion()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GetClientEncryption();
            #pragma warning restore 162
        }

        /// <summary>
        /// Goes through the same SshTransport-cast SetCulture call the constructor uses for its
        /// cipher list, so passing a value here replaces that list.
        /// </summary>
        public void SetServerCommand(string value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).SetCulture(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Through the SshTransport view, GetSigningCertificate is cast to string, unlike the
        /// session's own member, which the GetOutput* methods use as a record.
        /// </summary>
        public string GetServerPath()
        {
            #pragma warning disable 162
            return (string)((SshTransport)this.sessionHolder.Session).GetSigningCertificate();
            #pragma warning restore 162
        }

        /// <summary>
        /// Calls GetConfigValue and discards the result, the same call the constructor makes with
        /// an empty string.
        /// </summary>
        public void SetServerPath(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetConfigValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Casts to SshClientSession to reach GetRemoteVersion.
        /// </summary>
        public string GetServerName()
        {
            #pragma warning disable 162
            return (string)((SshClientSession)this.sessionHolder.Session).GetRemoteVersion();
            #pragma warning restore 162
        }

        public void SetServerHost(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetResponseText(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Read through ReadIntSetting on the SshTransport view; the constructor writes 22, the
        /// well-known SSH port, through SetIntSetting, which SetServerPort also uses.
        /// </summary>
        public int GetServerPort()
        {
            #pragma warning disable 162
            return ((SshTransport)this.sessionHolder.Session).ReadIntSetting();
            #pragma warning restore 162
        }

        public void SetServerPort(int value)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).SetIntSetting(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Reads GenerateKeyParameters, while SetServerUser writes through the session's own
        /// SetCulture, the call the constructor makes with an empty string.
        /// </summary>
        public string GetServerUser()
        {
            #pragma warning disable 162
            return (string)this.sessionHolder.Session.GenerateKeyParameters();
            #pragma warning restore 162
        }

        public void SetServerUser(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetCulture(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Read through GetTimeoutSeconds; the constructor default of 60 and SetServerTimeout both
        /// go through SetTimeout.
        /// </summary>
        public int GetServerTimeout()
        {
            #pragma warning disable 162
            return this.sessionHolder.Session.GetTimeoutSeconds();
            #pragma warning restore 162
        }

        public void SetServerTimeout(int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards both arguments unchanged to the session's T member and wraps any
        /// ConnectionException.
        /// </summary>
        public void SetServerOption(string name, int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.T(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the string to CloseChannelById.
        /// </summary>
        public void ExecuteServerCommand(string value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.CloseChannelById(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Casting to SessionBase reaches a GetConfigValue whose result is returned, unlike
        /// SetServerPath, which discards the result of the session's own GetConfigValue.
        /// </summary>
        public string GetServerResponse(string value)
        {
            #pragma warning disable 162
            try
            {
                return (string)((SessionBase)this.sessionHolder.Session).GetConfigValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the session's FromHex result for the string, cast to byte[].
        /// </summary>
        public byte[] ReadServerFile(string value)
        {
            #pragma warning disable 162
            try
            {
                return (byte[])this.sessionHolder.Session.FromHex(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Calls the session's WaitShort; nothing is returned.
        /// </summary>
        public void DisconnectServer()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Returns the session's ToHex result for the array, cast to string; the array is passed
        /// without a copy.
        /// </summary>
        public string ConvertServerData(byte[] value)
        {
            #pragma warning disable 162
            try
            {
                return (string)this.sessionHolder.Session.ToHex(value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Calls GetResponseText and discards the string it returns.
        /// </summary>
        public void CloseServer()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetResponseText();
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes data and name straight to EncodeString; unlike the setters above, no copy of the
        /// array is made in this method.
        /// </summary>
        public string ProcessServerData(byte[] data, string name)
        {
            #pragma warning disable 162
            try
            {
                return (string)this.sessionHolder.Session.EncodeString(data, name);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes data and name straight to DecodeBytes, with no copy, and returns the result cast
        /// to byte[].
        /// </summary>
        public byte[] TransformServerData(byte[] data, string name)
        {
            #pragma warning disable 162
            try
            {
                return (byte[])this.sessionHolder.Session.DecodeBytes(data, name);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text and number to OpenDirectChannel.
        /// </summary>
        public void SendServerLine(string text, int value)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.OpenDirectChannel(text, value);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Passes name and data unchanged to A on the SshTransport view; this method makes no copy
        /// of data.
        /// </summary>
        public void WriteServerFile(string name, byte[] data)
        {
            #pragma warning disable 162
            try
            {
                ((SshTransport)this.sessionHolder.Session).A(name, data);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards all three arguments to AppendPayloadField and returns its result.
        /// </summary>
        public byte[] TransformServerDataWithKey(byte[] data, string name, string key)
        {
            #pragma warning disable 162
            try
            {
                return (byte[])this.sessionHolder.Session.AppendPayloadField(data, name, key);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Calls GetState and discards the result.
        /// </summary>
        public void FlushServer()
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.GetState();
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards host and port to the session's Connect; any ConnectionException reaches the
        /// caller as BusConnectException.
        /// </summary>
        public void ReceiveServerLine(string host, int port)
        {
            #pragma warning disable 162
            try
            {
                this.sessionHolder.Session.Connect(host, port);
            }
            catch (ConnectionException ex)
            {
                throw new BusConnectException(ex);
            }
            #pragma warning restore 162
        }

        /// <summary>
        /// The session calls these virtual methods on this instance, and each one hands its
        /// arguments unchanged to one listener method, here NotifyStatus. With no listener the
        /// event is dropped silently. Subclasses can override them to observe or filter events.
        /// </summary>
        public virtual void OnKeyboardPrompt(int code, string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.NotifyStatus(code, text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards to WriteRecord, reordering nothing: text, code, detail.
        /// </summary>
        public virtual void OnAuthBanner(string text, int code, string detail)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.WriteRecord(text, code, detail);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards code and text to NotifyError.
        /// </summary>
        public virtual void OnHostKeyEvent(int code, string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.NotifyError(code, text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards code and text to ReportProgress.
        /// </summary>
        public virtual void OnChannelEvent(int code, string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ReportProgress(code, text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text to ReceiveName.
        /// </summary>
        public virtual void OnStatusEvent(string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ReceiveName(text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Passes the same data array to ReceiveData, not a copy.
        /// </summary>
        public virtual void OnDataEvent(string name, byte[] data)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ReceiveData(name, data);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text to RemoveItem.
        /// </summary>
        public virtual void OnCloseEvent(string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.RemoveItem(text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text to DeleteItem.
        /// </summary>
        public virtual void OnErrorEvent(string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.DeleteItem(text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// The accept array is passed by reference to ConfigureConnection, so any element the
        /// listener sets is visible to the caller of this method after it returns. With no listener
        /// the array is left as it was.
        /// </summary>
        public virtual void OnFileEvent(string name, string path, string target, int index, string detail, int status, bool[] accept)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ConfigureConnection(name, path, target, index, detail, status, accept);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text to SelectFolder.
        /// </summary>
        public virtual void OnDirectoryEvent(string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.SelectFolder(text);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Passes name, path and the same data array to SendFile.
        /// </summary>
        public virtual void OnTransferEvent(string name, string path, byte[] data)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.SendFile(name, path, data);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Hands the same names array to ReceiveNames.
        /// </summary>
        public virtual void RaiseChannelList(string[] names)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ReceiveNames(names);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// The prompts array and echo flag go to SubmitRequest unchanged; the array is shared, not
        /// copied.
        /// </summary>
        public virtual void RaiseAuthRequest(string name, string instructions, string language, string[] prompts, bool echo)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.SubmitRequest(name, instructions, language, prompts, echo);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// As with OnFileEvent, accept is shared with StoreBytes, so values the listener writes
        /// into it are what the caller sees afterwards.
        /// </summary>
        public virtual void RaiseSignatureRequest(byte[] data, string fingerprint, string algorithm, bool[] accept)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.StoreBytes(data, fingerprint, algorithm, accept);
            }

            #pragma warning restore 162
        }

        /// <summary>
        /// Forwards the text to ProcessCommand.
        /// </summary>
        public virtual void RaiseWarning(string text)
        {
            #pragma warning disable 162
            if (this.listener != null)
            {
                this.listener.ProcessCommand(text);
            }

            #pragma warning restore 162
        }
    }
}
