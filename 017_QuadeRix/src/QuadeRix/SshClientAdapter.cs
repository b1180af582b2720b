/*
 * Wraps one connection object, created as a CipherSetup and kept in state.context, behind a flat
 * set of get, set and action methods: proxy settings through its firewall configuration, two
 * certificate-style key objects (the signing certificate and the SshTransport host key), algorithm
 * lists, port and timeout values, and command, send and hex helpers. The constructor creates that
 * object and pushes a fixed set of defaults into it, and Dispose releases it and clears the
 * reference. Setters and actions, apart from SetEventHandler, catch ConnectionException and
 * rethrow it wrapped in BusConnectException, while plain getters let it pass unwrapped.
 * String-valued enum properties are translated to and from integers through switch statements and
 * lazily built shared dictionaries. The virtual callback methods at the end relay to whatever
 * IBlobReadEvents sink is currently set, and do nothing when none is.
 */
using System;
using MelmeTro;
namespace QuadeRix
{
    /// <summary>
    /// Passes itself to CipherSetup for both constructor arguments, and owns that object through
    /// IDisposable, so callers should dispose the adapter once they are done with it.
    /// </summary>
    internal class SshClientAdapter:IOutputBuffer,IBaseSink,IDisposable
    {
        /// <summary>
        /// Authentication method codes. Their values 0 to 6 match the order of the names in
        /// GetAuthenticationMethod and SetAuthenticationMethod, so AuthPublicKey = 3 corresponds to
        /// "PUBLIC_KEY". Those methods use the numeric literals directly, not these constants.
        /// </summary>
        public const int AuthNone = 0;
        public const int AuthMultiFactor = 1;
        public const int AuthPassword = 2;
        public const int AuthPublicKey = 3;
        public const int AuthKeyboardInteractive = 4;
        public const int AuthGssapi = 5;
        public const int AuthCustom = 6;
        /// <summary>
        /// Receiver for the relayed callbacks at the end of the class. It may be null, and then
        /// every callback is dropped silently. SetEventHandler can replace it at any time,
        /// including with null.
        /// </summary>
        private IBlobReadEvents eventSink;
        /// <summary>
        /// Holder whose context member is the single connection object that almost every member
        /// works through. It is null after Dispose, and any member that reads state.context then
        /// throws NullReferenceException. That exception is not a ConnectionException, so it is
        /// never wrapped.
        /// </summary>
        private EdiListenerBase.ListenerContext state;
        /// <summary>
        /// Chains to the main constructor with no sink, so callbacks are dropped until
        /// SetEventHandler supplies one. The cast selects the IBlobReadEvents overload for the null
        /// literal.
        /// </summary>
        public SshClientAdapter():this((IBlobReadEvents)null)
        {
        }
        /// <summary>
        /// Creates the connection object and applies defaults in a fixed order. Each default goes
        /// through the same underlying call that a public setter later uses, so the getters report
        /// these values until a caller changes them.
        /// </summary>
        public SshClientAdapter(IBlobReadEvents a)
        {
            // The holder must exist before anything else, because every later step and every
            // member reaches the connection object through it.
            state=new EdiListenerBase.ListenerContext();
            state.context=null;
            eventSink=null;
            // Stores the supplied sink, which may be null; the callbacks check for null before
            // each use.
            eventSink=a;
            try {
                // Hands this adapter to CipherSetup in both parameter positions. If this
                // constructor call throws ConnectionException, state.context keeps the null set
                // above and none of the defaults below are applied.
                state.context=new CipherSetup(this,this);
                // Sets the initial value that GetTimeout reads back through GetLocalPort, giving 0
                // until SetTimeout is called.
                state.context.SetLocalPort(0);
                // Writes 2 through SetAuthMode, the same call SetAuthenticationMethodValue makes.
                // In SetAuthenticationMethod's table, 2 is "PASSWORD", which also matches
                // AuthPassword.
                state.context.SetAuthMode(2);
                ((SshTransport)state.context).SetCompressionList("none,zlib");
                ((SshTransport)state.context).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
                // Makes the same call as SetHostKeyAlgorithms, with an empty argument. Any result
                // is discarded.
                state.context.GetConfigValue("");
                // Makes the same call as SetMacAlgorithms, with an empty argument.
                state.context.SetResponseText("");
                ((SshTransport)state.context).SetIntSetting(22);
                // Makes the same call as SetCipherList. It uses the context's own SetCulture, not
                // the SshTransport-cast call used for the cipher list just above.
                state.context.SetCulture("");
                // Sets the value that GetSessionState reads back through GetTimeoutSeconds, giving
                // 0 until SetReconnectLimit is called.
                state.context.SetTimeout(0);
            } catch (ConnectionException) {
            }
        }
        /// <summary>
        /// Releases the connection object and clears the reference. Because of the null check, a
        /// second Dispose does nothing. After Dispose, the other members fail with
        /// NullReferenceException instead of reaching the released object.
        /// </summary>
        public void Dispose()
        {
            if (state.context!=null)
            {
                state.context.Dispose();
                state.context=null;
            }
        }
        /// <summary>
        /// Swaps the callback receiver without touching the connection object. Callbacks that
        /// arrive after this call go to the new sink; null turns them off.
        /// </summary>
        public void SetEventHandler(IBlobReadEvents a)
        {
            eventSink=a;
        }
        /// <summary>
        /// Returns the connection object's GetCommand result as a string. Like the other plain
        /// getters, it lets a ConnectionException escape unwrapped.
        /// </summary>
        public string GetIdentity()
        {
            return (string)state.context.GetCommand();
        }
        /// <summary>
        /// Hands the text to the connection object's Run. A ConnectionException is rethrown as
        /// BusConnectException built from the original, so callers see only the wrapper type.
        /// </summary>
        public void SendString(string a)
        {
            try {
                state.context.Run(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the connection object's IsSessionConnected result cast to bool.
        /// </summary>
        public bool IsOpen()
        {
            return (bool)state.context.IsSessionConnected();
        }
        /// <summary>
        /// Forwards the flag to OpenConnection, so false and true are both passed through
        /// unchanged.
        /// </summary>
        public void SetFlagEnabled(bool a)
        {
            try {
                state.context.OpenConnection(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the connection object's GetRemoteVersion result. GetChannelType reads
        /// GetRemoteVersion through the SshClientSession cast instead.
        /// </summary>
        public string GetCurrentSetting()
        {
            return (string)state.context.GetRemoteVersion();
        }
        /// <summary>
        /// Passes a newly constructed FirewallSettings to ChangeFirewall. The proxy accessors below
        /// all go through GetFirewallConfig, which is fetched again on every call.
        /// </summary>
        public void ConnectDefault()
        {
            try {
                state.context.ChangeFirewall(new FirewallSettings());
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reads GetFrameworkLabel from the current firewall configuration. SetBoolOption writes
        /// the matching SetAutoDetect.
        /// </summary>
        public bool GetBoolOption()
        {
            return (bool)state.context.GetFirewallConfig().GetFrameworkLabel();
        }
        /// <summary>
        /// Writes the flag through the firewall configuration's SetAutoDetect.
        /// </summary>
        public void SetBoolOption(bool a)
        {
            try {
                state.context.GetFirewallConfig().SetAutoDetect(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the firewall configuration's type code cast to int. GetProxyTypeName translates
        /// this code to a name.
        /// </summary>
        public int GetProxyType()
        {
            return (int)state.context.GetFirewallConfig().GetFirewallType();
        }
        /// <summary>
        /// Maps the code from GetProxyType to its name. For example, 2 gives "SOCKS4". Any code
        /// outside 0 to 3, such as 7, raises ConnectionException "The Enum value '7' is invalid.",
        /// which the catch below turns into BusConnectException. A ConnectionException from
        /// GetProxyType itself is wrapped the same way, because the call sits inside the try.
        /// </summary>
        public string GetProxyTypeName()
        {
            try {
                int i=GetProxyType();
                switch ((int)i) {
                    case 0:
                        {
                            return "NONE";
                        }
                    
                    case 1:
                        {
                            return "TUNNEL";
                        }
                    
                    case 2:
                        {
                            return "SOCKS4";
                        }
                    
                    case 3:
                        {
                            return "SOCKS5";
                        }
                    
                    // This is reached for any code outside the four known names. The throw is
                    // caught by this method's own catch and wrapped.
                    default:
                        {
                            throw new ConnectionException("The Enum value '"+i+"' is invalid.");
                        }
                    
                }
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the code as given. No range check happens here, so a code such as 9 reaches
        /// SetFirewallType unchanged.
        /// </summary>
        public void SetProxyType(int a)
        {
            try {
                state.context.GetFirewallConfig().SetFirewallType(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reverse of GetProxyTypeName. It upper-cases the input and compares it with the four
        /// names, then calls SetProxyType with the matching code.
        /// </summary>
        public void SetProxyTypeName(string a)
        {
            try {
                // Null is rejected first, because ToUpper on null would throw
                // NullReferenceException. That exception is not a ConnectionException and would
                // escape unwrapped.
                if (a==null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string upper;
                if ((upper=a.ToUpper())!=null) {
                    // Comparisons are exact against upper-case names, so input in any letter case
                    // is accepted. For example, "Socks5" becomes "SOCKS5" and sets 3.
                    if (("NONE").Equals(upper)) {
                        SetProxyType(0);
                        return ;
                    } else if (("TUNNEL").Equals(upper)) {
                        SetProxyType(1);
                        return ;
                    } else if (("SOCKS4").Equals(upper)) {
                        SetProxyType(2);
                        return ;
                    } else if (("SOCKS5").Equals(upper)) {
                        SetProxyType(3);
                        return ;
                    }
                }
                // Reached when no name matched. The message quotes the original input, not the
                // upper-cased copy.
                throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reads the host from the current firewall configuration.
        /// </summary>
        public string GetProxyHost()
        {
            return (string)state.context.GetFirewallConfig().GetHost();
        }
        public void SetProxyHost(string a)
        {
            try {
                state.context.GetFirewallConfig().SetHost(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the firewall configuration's GetPassword value. SetProxyUser writes SetPassword,
        /// while GetProxyPassword and SetProxyPassword use GetUser and SetUser.
        /// </summary>
        public string GetProxyUser()
        {
            return (string)state.context.GetFirewallConfig().GetPassword();
        }
        /// <summary>
        /// Writes through the firewall configuration's SetPassword, the same field GetProxyUser
        /// reads.
        /// </summary>
        public void SetProxyUser(string a)
        {
            try {
                state.context.GetFirewallConfig().SetPassword(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the firewall configuration's port cast to int.
        /// </summary>
        public int GetProxyPort()
        {
            return (int)state.context.GetFirewallConfig().GetPort();
        }
        /// <summary>
        /// Writes the port without any range check here.
        /// </summary>
        public void SetProxyPort(int a)
        {
            try {
                state.context.GetFirewallConfig().SetPort(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the firewall configuration's GetUser value, the field that SetProxyPassword
        /// writes.
        /// </summary>
        public string GetProxyPassword()
        {
            return (string)state.context.GetFirewallConfig().GetUser();
        }
        /// <summary>
        /// Writes through SetUser, so GetProxyPassword reads back the same value.
        /// </summary>
        public void SetProxyPassword(string a)
        {
            try {
                state.context.GetFirewallConfig().SetUser(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the connection object's GetLocalHost value. SendMessage writes it through
        /// SetLocalHost.
        /// </summary>
        public string GetLastMessage()
        {
            return (string)state.context.GetLocalHost();
        }
        /// <summary>
        /// Despite the method's name, this stores the text through SetLocalHost, and GetLastMessage
        /// then returns it.
        /// </summary>
        public void SendMessage(string a)
        {
            try {
                state.context.SetLocalHost(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reads GetLocalPort. The constructor sets it to 0, and SetTimeout changes it.
        /// </summary>
        public int GetTimeout()
        {
            return (int)state.context.GetLocalPort();
        }
        /// <summary>
        /// Writes through SetLocalPort, the same call the constructor uses for its initial 0.
        /// </summary>
        public void SetTimeout(int a)
        {
            try {
                state.context.SetLocalPort(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// SendEmptyRequest, SendRequest and the SendFileOperation overloads each build one
        /// CertificateRecord from their arguments and pass it to SshClientSession.SetHostKey2. If
        /// the context is not an SshClientSession, the cast throws InvalidCastException, which is
        /// not caught here.
        /// </summary>
        public void SendEmptyRequest()
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord());
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Builds the record from a single string and hands it to SetHostKey2.
        /// </summary>
        public void SendRequest(string a)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones the array before building the record, so later changes to the caller's array
        /// cannot reach the record. Null is passed on as null.
        /// </summary>
        public void SendFileOperation(byte[] a)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord((a!=null)?(byte[])a.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Four-argument form with two strings. Nothing is cloned, because strings are immutable.
        /// </summary>
        public void SendFileOperation(int a, string f, string i, string p)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord(a,f,i,p));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones only the last argument, the byte array p. Null stays null.
        /// </summary>
        public void SendFileOperation(int a, string f, string i, byte[] p)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord(a,f,i,(p!=null)?(byte[])p.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones only the second argument, the byte array f.
        /// </summary>
        public void SendFileOperation(int a, byte[] f, string i, string p)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord(a,(f!=null)?(byte[])f.Clone():null,i,p));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones both byte arrays independently, and a null in either position is passed on as
        /// null.
        /// </summary>
        public void SendFileOperation(int a, byte[] f, string i, byte[] p)
        {
            try {
                ((SshClientSession)state.context).SetHostKey2(new CertificateRecord(a,(f!=null)?(byte[])f.Clone():null,i,(p!=null)?(byte[])p.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// The Key accessors all read or write the object returned by GetSigningCertificate,
        /// fetched again on every call. This one returns its GetValidFromText value.
        /// </summary>
        public string GetKeyName()
        {
            return (string)state.context.GetSigningCertificate().GetValidFromText();
        }
        /// <summary>
        /// Returns GetExportData as a byte array. SetKeyBlob, SetKeyBlobRange and SetKeyText all
        /// feed LoadFromData on the same object.
        /// </summary>
        public byte[] GetKeyBlob()
        {
            return (byte[])state.context.GetSigningCertificate().GetExportData();
        }
        /// <summary>
        /// Loads from a clone of the array, so the caller may reuse its buffer afterwards. Null is
        /// passed on as null.
        /// </summary>
        public void SetKeyBlob(byte[] a)
        {
            try {
                state.context.GetSigningCertificate().LoadFromData((a!=null)?(byte[])a.Clone():null);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Loads from EncodingHelper.SliceBytes(a, f, i) instead of a clone. The offset and length
        /// are not checked here, so any range problem comes from that helper.
        /// </summary>
        public void SetKeyBlobRange(byte[] a, int f, int i)
        {
            try {
                state.context.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(a,f,i));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault and loads the resulting bytes through
        /// the same LoadFromData as SetKeyBlob.
        /// </summary>
        public void SetKeyText(string a)
        {
            try {
                state.context.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the signing certificate's GetValidToText value. SetKeyPassphrase does not write
        /// this field.
        /// </summary>
        public string GetKeyPassphrase()
        {
            return (string)state.context.GetSigningCertificate().GetValidToText();
        }
        /// <summary>
        /// Returns GetEnhancedKeyUsage, the field that SetKeyPassphrase writes, so
        /// SetKeyPassphrase(x) followed by GetKeyComment reads the stored value back.
        /// </summary>
        public string GetKeyComment()
        {
            return (string)state.context.GetSigningCertificate().GetEnhancedKeyUsage();
        }
        /// <summary>
        /// Writes through SetEnhancedKeyUsage. GetKeyComment reads this value, not
        /// GetKeyPassphrase.
        /// </summary>
        public void SetKeyPassphrase(string a)
        {
            try {
                state.context.GetSigningCertificate().SetEnhancedKeyUsage(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the signing certificate's GetSshPublicKey value.
        /// </summary>
        public string GetKeyAlgorithm()
        {
            return (string)state.context.GetSigningCertificate().GetSshPublicKey();
        }
        /// <summary>
        /// Returns GetSerialNumber.
        /// </summary>
        public string GetKeyFingerprint()
        {
            return (string)state.context.GetSigningCertificate().GetSerialNumber();
        }
        /// <summary>
        /// Returns GetTextData.
        /// </summary>
        public string GetKeyPath()
        {
            return (string)state.context.GetSigningCertificate().GetTextData();
        }
        /// <summary>
        /// Returns HasPrivateKey cast to bool.
        /// </summary>
        public bool IsKeyEncrypted()
        {
            return (bool)state.context.GetSigningCertificate().HasPrivateKey();
        }
        /// <summary>
        /// Returns GetKeyContainer. SetKeyFormat writes SetKeyAlgorithm instead, so the two are not
        /// a read-back pair.
        /// </summary>
        public string GetKeyFormat()
        {
            return (string)state.context.GetSigningCertificate().GetKeyContainer();
        }
        /// <summary>
        /// Returns GetCharData.
        /// </summary>
        public string GetKeyIssuer()
        {
            return (string)state.context.GetSigningCertificate().GetCharData();
        }
        /// <summary>
        /// Returns GetKeyAlgorithmName.
        /// </summary>
        public string GetKeyCurve()
        {
            return (string)state.context.GetSigningCertificate().GetKeyAlgorithmName();
        }
        /// <summary>
        /// Writes through SetKeyAlgorithm on the signing certificate.
        /// </summary>
        public void SetKeyFormat(string a)
        {
            try {
                state.context.GetSigningCertificate().SetKeyAlgorithm(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetVersion cast to int.
        /// </summary>
        public int GetKeyBits()
        {
            return (int)state.context.GetSigningCertificate().GetVersion();
        }
        /// <summary>
        /// Returns GetFriendlyName.
        /// </summary>
        public string GetKeyUsage()
        {
            return (string)state.context.GetSigningCertificate().GetFriendlyName();
        }
        /// <summary>
        /// Returns GetSubjectSummary.
        /// </summary>
        public string GetKeyAlias()
        {
            return (string)state.context.GetSigningCertificate().GetSubjectSummary();
        }
        /// <summary>
        /// Returns GetStoreBytes. SetKeyBytes, SetKeyBytesRange and SetKeyString all feed
        /// SetStoreData.
        /// </summary>
        public byte[] GetKeyBytes()
        {
            return (byte[])state.context.GetSigningCertificate().GetStoreBytes();
        }
        /// <summary>
        /// Stores a clone of the array through SetStoreData, with null passed on as null.
        /// </summary>
        public void SetKeyBytes(byte[] a)
        {
            try {
                state.context.GetSigningCertificate().SetStoreData((a!=null)?(byte[])a.Clone():null);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the EncodingHelper.SliceBytes result for offset f and length i without cloning it
        /// first.
        /// </summary>
        public void SetKeyBytesRange(byte[] a, int f, int i)
        {
            try {
                state.context.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(a,f,i));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Encodes the text through EncodingHelper.EncodeDefault before storing it with
        /// SetStoreData.
        /// </summary>
        public void SetKeyString(string a)
        {
            try {
                state.context.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetDotNetLabelText.
        /// </summary>
        public string GetKeyData()
        {
            return (string)state.context.GetSigningCertificate().GetDotNetLabelText();
        }
        /// <summary>
        /// Writes through SetStorePath on the signing certificate.
        /// </summary>
        public void SetKeyPassword(string a)
        {
            try {
                state.context.GetSigningCertificate().SetStorePath(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the store type code that GetKeyStoreType translates to a name.
        /// </summary>
        public int GetKeyStoreTypeValue()
        {
            return (int)state.context.GetSigningCertificate().GetStoreType();
        }
        /// <summary>
        /// Maps the code to one of 18 names, 0 to 17. For example, 3 gives "PFXBLOB" and 13 gives
        /// "SSHPUBLIC_KEY_FILE". Any other code, such as 18, becomes a wrapped ConnectionException.
        /// </summary>
        public string GetKeyStoreType()
        {
            try {
                int i=GetKeyStoreTypeValue();
                switch ((int)i) {
                    case 0:
                        {
                            return "USER";
                        }
                    
                    case 1:
                        {
                            return "MACHINE";
                        }
                    
                    case 2:
                        {
                            return "PFXFILE";
                        }
                    
                    case 3:
                        {
                            return "PFXBLOB";
                        }
                    
                    case 4:
                        {
                            return "JKSFILE";
                        }
                    
                    case 5:
                        {
                            return "JKSBLOB";
                        }
                    
                    case 6:
                        {
                            return "PEMKEY_FILE";
                        }
                    
                    case 7:
                        {
                            return "PEMKEY_BLOB";
                        }
                    
                    case 8:
                        {
                            return "PUBLIC_KEY_FILE";
                        }
                    
                    case 9:
                        {
                            return "PUBLIC_KEY_BLOB";
                        }
                    
                    case 10:
                        {
                            return "SSHPUBLIC_KEY_BLOB";
                        }
                    
                    case 11:
                        {
                            return "P7BFILE";
                        }
                    
                    case 12:
                        {
                            return "P7BBLOB";
                        }
                    
                    case 13:
                        {
                            return "SSHPUBLIC_KEY_FILE";
                        }
                    
                    case 14:
                        {
                            return "PPKFILE";
                        }
                    
                    case 15:
                        {
                            return "PPKBLOB";
                        }
                    
                    case 16:
                        {
                            return "XMLFILE";
                        }
                    
                    case 17:
                        {
                            return "XMLBLOB";
                        }
                    
                    // Reached for codes outside 0 to 17. The throw is caught just below and
                    // wrapped.
                    default:
                        {
                            throw new ConnectionException("The Enum value '"+i+"' is invalid.");
                        }
                    
                }
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the code as given, without a range check.
        /// </summary>
        public void SetKeyStoreTypeValue(int a)
        {
            try {
                state.context.GetSigningCertificate().SetStoreType(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reverse of GetKeyStoreType. It upper-cases the input, looks the name up in a dictionary,
        /// and calls SetKeyStoreTypeValue with the code.
        /// </summary>
        public void SetKeyStoreType(string a)
        {
            try {
                // Null is rejected before ToUpper, so it surfaces as BusConnectException and not
                // as NullReferenceException.
                if (a==null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string upper;
                if ((upper=a.ToUpper())!=null) {
                    // The name table is built on first use and kept in the static
                    // LookupTables.LookupTable210, so every instance shares one copy. It is fully
                    // filled before being assigned, and later calls reuse it.
                    if (LookupTables.LookupTable210==null) {
                        System.Collections.Generic.Dictionary<string,int> table=new System.Collections.Generic.Dictionary<string,int>(18);
                        table.Add("USER",0);
                        table.Add("MACHINE",1);
                        table.Add("PFXFILE",2);
                        table.Add("PFXBLOB",3);
                        table.Add("JKSFILE",4);
                        table.Add("JKSBLOB",5);
                        table.Add("PEMKEY_FILE",6);
                        table.Add("PEMKEY_BLOB",7);
                        table.Add("PUBLIC_KEY_FILE",8);
                        table.Add("PUBLIC_KEY_BLOB",9);
                        table.Add("SSHPUBLIC_KEY_BLOB",10);
                        table.Add("P7BFILE",11);
                        table.Add("P7BBLOB",12);
                        table.Add("SSHPUBLIC_KEY_FILE",13);
                        table.Add("PPKFILE",14);
                        table.Add("PPKBLOB",15);
                        table.Add("XMLFILE",16);
                        table.Add("XMLBLOB",17);
                        LookupTables.LookupTable210=table;
                    }
                    int index;
                    // A name that is not found maps to -1, which matches no case and falls through
                    // to the throw below. For example, "pemkey_file" becomes "PEMKEY_FILE", finds
                    // 6, and calls SetKeyStoreTypeValue(6).
                    switch (LookupTables.LookupTable210.TryGetValue(upper, out index)?index:-1) {
                        case 0:
                            {
                                SetKeyStoreTypeValue(0);
                                return ;
                            }
                        
                        case 1:
                            {
                                SetKeyStoreTypeValue(1);
                                return ;
                            }
                        
                        case 2:
                            {
                                SetKeyStoreTypeValue(2);
                                return ;
                            }
                        
                        case 3:
                            {
                                SetKeyStoreTypeValue(3);
                                return ;
                            }
                        
                        case 4:
                            {
                                SetKeyStoreTypeValue(4);
                                return ;
                            }
                        
                        case 5:
                            {
                                SetKeyStoreTypeValue(5);
                                return ;
                            }
                        
                        case 6:
                            {
                                SetKeyStoreTypeValue(6);
                                return ;
                            }
                        
                        case 7:
                            {
                                SetKeyStoreTypeValue(7);
                                return ;
                            }
                        
                        case 8:
                            {
                                SetKeyStoreTypeValue(8);
                                return ;
                            }
                        
                        case 9:
                            {
                                SetKeyStoreTypeValue(9);
                                return ;
                            }
                        
                        case 10:
                            {
                                SetKeyStoreTypeValue(10);
                                return ;
                            }
                        
                        case 11:
                            {
                                SetKeyStoreTypeValue(11);
                                return ;
                            }
                        
                        case 12:
                            {
                                SetKeyStoreTypeValue(12);
                                return ;
                            }
                        
                        case 13:
                            {
                                SetKeyStoreTypeValue(13);
                                return ;
                            }
                        
                        case 14:
                            {
                                SetKeyStoreTypeValue(14);
                                return ;
                            }
                        
                        case 15:
                            {
                                SetKeyStoreTypeValue(15);
                                return ;
                            }
                        
                        case 16:
                            {
                                SetKeyStoreTypeValue(16);
                                return ;
                            }
                        
                        case 17:
                            {
                                SetKeyStoreTypeValue(17);
                                return ;
                            }
                    
                    }
                }
                // Reached for names missing from the table. The message shows the caller's
                // original text.
                throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetSubjectName.
        /// </summary>
        public string GetKeyDescription()
        {
            return (string)state.context.GetSigningCertificate().GetSubjectName();
        }
        /// <summary>
        /// Passes the text to LoadBySubject, so the certificate is loaded by subject rather than
        /// the name field being set directly.
        /// </summary>
        public void SetKeyDescription(string a)
        {
            try {
                state.context.GetSigningCertificate().LoadBySubject(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetSubjectAltNameText.
        /// </summary>
        public string GetKeyHint()
        {
            return (string)state.context.GetSigningCertificate().GetSubjectAltNameText();
        }
        /// <summary>
        /// Returns GetThumbprintText.
        /// </summary>
        public string GetKeyLabel()
        {
            return (string)state.context.GetSigningCertificate().GetThumbprintText();
        }
        /// <summary>
        /// Returns GetIssuerText.
        /// </summary>
        public string GetKeyTag()
        {
            return (string)state.context.GetSigningCertificate().GetIssuerText();
        }
        /// <summary>
        /// Returns GetKeyUsageText, the field that SetKeyFlags writes.
        /// </summary>
        public string GetKeyFlags()
        {
            return (string)state.context.GetSigningCertificate().GetKeyUsageText();
        }
        /// <summary>
        /// Writes through SetKeyUsageText.
        /// </summary>
        public void SetKeyFlags(string a)
        {
            try {
                state.context.GetSigningCertificate().SetKeyUsageText(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetKeyUsageFlags directly, with no cast, because it is already an int.
        /// </summary>
        public int GetKeyLength()
        {
            return state.context.GetSigningCertificate().GetKeyUsageFlags();
        }
        /// <summary>
        /// Writes the flags through SetKeyUsageFlags without checking the value.
        /// </summary>
        public void SetKeyLength(int a)
        {
            try {
                state.context.GetSigningCertificate().SetKeyUsageFlags(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetPrivateKeyName.
        /// </summary>
        public string GetKeyOwner()
        {
            return (string)state.context.GetSigningCertificate().GetPrivateKeyName();
        }
        /// <summary>
        /// Reads the code from the connection object's GetHostKey, cast to int. The write side,
        /// SetAuthenticationMethodValue, uses SetAuthMode.
        /// </summary>
        public int GetAuthenticationMethodValue()
        {
            return (int)state.context.GetHostKey();
        }
        /// <summary>
        /// Maps the code to one of seven names. For example, 2 gives "PASSWORD", matching
        /// AuthPassword and the constructor's default, and 5 gives "GSSAPIWITH_MIC". Any code
        /// outside 0 to 6 becomes a wrapped ConnectionException.
        /// </summary>
        public string GetAuthenticationMethod()
        {
            try {
                int i=GetAuthenticationMethodValue();
                switch ((int)i) {
                    case 0:
                        {
                            return "NONE";
                        }
                    
                    case 1:
                        {
                            return "MULTI_FACTOR";
                        }
                    
                    case 2:
                        {
                            return "PASSWORD";
                        }
                    
                    case 3:
                        {
                            return "PUBLIC_KEY";
                        }
                    
                    case 4:
                        {
                            return "KEYBOARD_INTERACTIVE";
                        }
                    
                    case 5:
                        {
                            return "GSSAPIWITH_MIC";
                        }
                    
                    case 6:
                        {
                            return "CUSTOM";
                        }
                    
                    // Reached for codes outside 0 to 6. It is caught by this method's own catch
                    // and wrapped.
                    default:
                        {
                            throw new ConnectionException("The Enum value '"+i+"' is invalid.");
                        }
                    
                }
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the code through SetAuthMode, the same call the constructor makes with 2.
        /// </summary>
        public void SetAuthenticationMethodValue(int a)
        {
            try {
                state.context.SetAuthMode(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reverse of GetAuthenticationMethod. It upper-cases the input, looks it up, and calls
        /// SetAuthenticationMethodValue with the code.
        /// </summary>
        public void SetAuthenticationMethod(string a)
        {
            try {
                // Null is rejected up front so that it is reported as a wrapped exception.
                if (a==null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string upper;
                if ((upper=a.ToUpper())!=null) {
                    // The shared seven-entry table lives in LookupTables.LookupTable211 and is
                    // built only when that field is still null.
                    if (LookupTables.LookupTable211==null) {
                        System.Collections.Generic.Dictionary<string,int> table=new System.Collections.Generic.Dictionary<string,int>(7);
                        table.Add("NONE",0);
                        table.Add("MULTI_FACTOR",1);
                        table.Add("PASSWORD",2);
                        table.Add("PUBLIC_KEY",3);
                        table.Add("KEYBOARD_INTERACTIVE",4);
                        table.Add("GSSAPIWITH_MIC",5);
                        table.Add("CUSTOM",6);
                        LookupTables.LookupTable211=table;
                    }
                    int index;
                    // An unknown name gives -1 and falls through to the throw. For example,
                    // "keyboard_interactive" becomes "KEYBOARD_INTERACTIVE", finds 4, and sets 4.
                    switch (LookupTables.LookupTable211.TryGetValue(upper, out index)?index:-1) {
                        case 0:
                            {
                                SetAuthenticationMethodValue(0);
                                return ;
                            }
                        
                        case 1:
                            {
                                SetAuthenticationMethodValue(1);
                                return ;
                            }
                        
                        case 2:
                            {
                                SetAuthenticationMethodValue(2);
                                return ;
                            }
                        
                        case 3:
                            {
                                SetAuthenticationMethodValue(3);
                                return ;
                            }
                        
                        case 4:
                            {
                                SetAuthenticationMethodValue(4);
                                return ;
                            }
                        
                        case 5:
                            {
                                SetAuthenticationMethodValue(5);
                                return ;
                            }
                        
                        case 6:
                            {
                                SetAuthenticationMethodValue(6);
                                return ;
                            }
                    
                    }
                }
                // Reached for unknown names, quoting the input as passed.
                throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// SendEmptyOperation and the SendOperation overloads build the same kinds of
        /// CertificateRecord as the SendFileOperation family. They pass it to the connection
        /// object's SetHostKey directly, without a cast.
        /// </summary>
        public void SendEmptyOperation()
        {
            try {
                state.context.SetHostKey(new CertificateRecord());
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Builds the record from one string.
        /// </summary>
        public void SendOperation(string a)
        {
            try {
                state.context.SetHostKey(new CertificateRecord(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones the array before building the record, so the caller's later changes are not seen.
        /// Null stays null.
        /// </summary>
        public void SendOperation(byte[] a)
        {
            try {
                state.context.SetHostKey(new CertificateRecord((a!=null)?(byte[])a.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Four-argument form with two strings. Nothing is cloned.
        /// </summary>
        public void SendOperation(int a, string f, string i, string p)
        {
            try {
                state.context.SetHostKey(new CertificateRecord(a,f,i,p));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones only the trailing byte array p.
        /// </summary>
        public void SendOperation(int a, string f, string i, byte[] p)
        {
            try {
                state.context.SetHostKey(new CertificateRecord(a,f,i,(p!=null)?(byte[])p.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones only the second argument, the byte array f.
        /// </summary>
        public void SendOperation(int a, byte[] f, string i, string p)
        {
            try {
                state.context.SetHostKey(new CertificateRecord(a,(f!=null)?(byte[])f.Clone():null,i,p));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Clones both arrays separately, and a null in either one is passed on as null.
        /// </summary>
        public void SendOperation(int a, byte[] f, string i, byte[] p)
        {
            try {
                state.context.SetHostKey(new CertificateRecord(a,(f!=null)?(byte[])f.Clone():null,i,(p!=null)?(byte[])p.Clone():null));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// The ConfigKey accessors mirror the Key accessors, but act on SshTransport.GetHostKey,
        /// fetched through a cast on every call. This one returns GetValidFromText. If the context
        /// is not an SshTransport, an InvalidCastException escapes unwrapped.
        /// </summary>
        public string GetConfigKeyName()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetValidFromText();
        }
        /// <summary>
        /// Returns the host key's GetExportData.
        /// </summary>
        public byte[] GetConfigKeyBlob()
        {
            return (byte[])((SshTransport)state.context).GetHostKey().GetExportData();
        }
        /// <summary>
        /// Loads a clone of the array into the host key, with null passed on as null.
        /// </summary>
        public void SetConfigKeyBlob(byte[] a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().LoadFromData((a!=null)?(byte[])a.Clone():null);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Loads the EncodingHelper.SliceBytes result for offset f and length i. The range is not
        /// checked here.
        /// </summary>
        public void SetConfigKeyBlobRange(byte[] a, int f, int i)
        {
            try {
                ((SshTransport)state.context).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(a,f,i));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault, then loads the bytes through the
        /// same LoadFromData.
        /// </summary>
        public void SetConfigKeyText(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetValidToText, which SetConfigKeyPassphrase does not write.
        /// </summary>
        public string GetConfigKeyPassphrase()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetValidToText();
        }
        /// <summary>
        /// Returns GetEnhancedKeyUsage, the field SetConfigKeyPassphrase writes.
        /// </summary>
        public string GetConfigKeyComment()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetEnhancedKeyUsage();
        }
        /// <summary>
        /// Writes through SetEnhancedKeyUsage, so GetConfigKeyComment returns this value.
        /// </summary>
        public void SetConfigKeyPassphrase(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetEnhancedKeyUsage(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the host key's GetSshPublicKey.
        /// </summary>
        public string GetConfigKeyAlgorithm()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetSshPublicKey();
        }
        /// <summary>
        /// Returns GetSerialNumber.
        /// </summary>
        public string GetConfigKeyFingerprint()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetSerialNumber();
        }
        /// <summary>
        /// Returns GetTextData.
        /// </summary>
        public string GetConfigKeyPath()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetTextData();
        }
        /// <summary>
        /// Returns HasPrivateKey cast to bool.
        /// </summary>
        public bool IsConfigKeyEncrypted()
        {
            return (bool)((SshTransport)state.context).GetHostKey().HasPrivateKey();
        }
        /// <summary>
        /// Returns GetKeyContainer, while SetConfigKeyFormat writes SetKeyAlgorithm.
        /// </summary>
        public string GetConfigKeyFormat()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetKeyContainer();
        }
        /// <summary>
        /// Returns GetCharData.
        /// </summary>
        public string GetConfigKeyIssuer()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetCharData();
        }
        /// <summary>
        /// Returns GetKeyAlgorithmName.
        /// </summary>
        public string GetConfigKeyCurve()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetKeyAlgorithmName();
        }
        /// <summary>
        /// Writes through the host key's SetKeyAlgorithm.
        /// </summary>
        public void SetConfigKeyFormat(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetKeyAlgorithm(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetVersion cast to int.
        /// </summary>
        public int GetConfigKeyBits()
        {
            return (int)((SshTransport)state.context).GetHostKey().GetVersion();
        }
        /// <summary>
        /// Returns GetFriendlyName.
        /// </summary>
        public string GetConfigKeyUsage()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetFriendlyName();
        }
        /// <summary>
        /// Returns GetSubjectSummary.
        /// </summary>
        public string GetConfigKeyAlias()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetSubjectSummary();
        }
        /// <summary>
        /// Returns GetStoreBytes, which SetConfigKeyBytes, SetConfigKeyBytesRange and
        /// SetConfigKeyString feed.
        /// </summary>
        public byte[] GetConfigKeyBytes()
        {
            return (byte[])((SshTransport)state.context).GetHostKey().GetStoreBytes();
        }
        /// <summary>
        /// Stores a clone of the array through SetStoreData.
        /// </summary>
        public void SetConfigKeyBytes(byte[] a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetStoreData((a!=null)?(byte[])a.Clone():null);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the SliceBytes result for offset f and length i.
        /// </summary>
        public void SetConfigKeyBytesRange(byte[] a, int f, int i)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(a,f,i));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Encodes the text with EncodeDefault before storing it.
        /// </summary>
        public void SetConfigKeyString(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetDotNetLabelText.
        /// </summary>
        public string GetConfigKeyData()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetDotNetLabelText();
        }
        /// <summary>
        /// Writes through the host key's SetStorePath.
        /// </summary>
        public void SetConfigKeyPassword(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetStorePath(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the host key's store type code for GetConfigKeyStoreType to translate.
        /// </summary>
        public int GetConfigKeyStoreTypeValue()
        {
            return (int)((SshTransport)state.context).GetHostKey().GetStoreType();
        }
        /// <summary>
        /// Uses the same 18-name mapping as GetKeyStoreType, applied to the host key. For example,
        /// 14 gives "PPKFILE", and an unknown code becomes a wrapped ConnectionException.
        /// </summary>
        public string GetConfigKeyStoreType()
        {
            try {
                int i=GetConfigKeyStoreTypeValue();
                switch ((int)i) {
                    case 0:
                        {
                            return "USER";
                        }
                    
                    case 1:
                        {
                            return "MACHINE";
                        }
                    
                    case 2:
                        {
                            return "PFXFILE";
                        }
                    
                    case 3:
                        {
                            return "PFXBLOB";
                        }
                    
                    case 4:
                        {
                            return "JKSFILE";
                        }
                    
                    case 5:
                        {
                            return "JKSBLOB";
                        }
                    
                    case 6:
                        {
                            return "PEMKEY_FILE";
                        }
                    
                    case 7:
                        {
                            return "PEMKEY_BLOB";
                        }
                    
                    case 8:
                        {
                            return "PUBLIC_KEY_FILE";
                        }
                    
                    case 9:
                        {
                            return "PUBLIC_KEY_BLOB";
                        }
                    
                    case 10:
                        {
                            return "SSHPUBLIC_KEY_BLOB";
                        }
                    
                    case 11:
                        {
                            return "P7BFILE";
                        }
                    
                    case 12:
                        {
                            return "P7BBLOB";
                        }
                    
                    case 13:
                        {
                            return "SSHPUBLIC_KEY_FILE";
                        }
                    
                    case 14:
                        {
                            return "PPKFILE";
                        }
                    
                    case 15:
                        {
                            return "PPKBLOB";
                        }
                    
                    case 16:
                        {
                            return "XMLFILE";
                        }
                    
                    case 17:
                        {
                            return "XMLBLOB";
                        }
                    
                    // Reached for codes outside 0 to 17, then wrapped by the catch below.
                    default:
                        {
                            throw new ConnectionException("The Enum value '"+i+"' is invalid.");
                        }
                    
                }
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Stores the code on the host key without a range check.
        /// </summary>
        public void SetConfigKeyStoreTypeValue(int a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetStoreType(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reverse of GetConfigKeyStoreType, with the same upper-case lookup steps as
        /// SetKeyStoreType.
        /// </summary>
        public void SetConfigKeyStoreType(string a)
        {
            try {
                // Null is rejected before ToUpper so that it is wrapped like any other bad input.
                if (a==null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string upper;
                if ((upper=a.ToUpper())!=null) {
                    // Uses its own shared table, LookupTables.LookupTable212, separate from the
                    // identical one in SetKeyStoreType, and builds it once when that field is
                    // null.
                    if (LookupTables.LookupTable212==null) {
                        System.Collections.Generic.Dictionary<string,int> table=new System.Collections.Generic.Dictionary<string,int>(18);
                        table.Add("USER",0);
                        table.Add("MACHINE",1);
                        table.Add("PFXFILE",2);
                        table.Add("PFXBLOB",3);
                        table.Add("JKSFILE",4);
                        table.Add("JKSBLOB",5);
                        table.Add("PEMKEY_FILE",6);
                        table.Add("PEMKEY_BLOB",7);
                        table.Add("PUBLIC_KEY_FILE",8);
                        table.Add("PUBLIC_KEY_BLOB",9);
                        table.Add("SSHPUBLIC_KEY_BLOB",10);
                        table.Add("P7BFILE",11);
                        table.Add("P7BBLOB",12);
                        table.Add("SSHPUBLIC_KEY_FILE",13);
                        table.Add("PPKFILE",14);
                        table.Add("PPKBLOB",15);
                        table.Add("XMLFILE",16);
                        table.Add("XMLBLOB",17);
                        LookupTables.LookupTable212=table;
                    }
                    int index;
                    // A name that is not found gives -1 and falls through to the throw. For
                    // example, "xmlblob" becomes "XMLBLOB", finds 17, and calls
                    // SetConfigKeyStoreTypeValue(17).
                    switch (LookupTables.LookupTable212.TryGetValue(upper, out index)?index:-1) {
                        case 0:
                            {
                                SetConfigKeyStoreTypeValue(0);
                                return ;
                            }
                        
                        case 1:
                            {
                                SetConfigKeyStoreTypeValue(1);
                                return ;
                            }
                        
                        case 2:
                            {
                                SetConfigKeyStoreTypeValue(2);
                                return ;
                            }
                        
                        case 3:
                            {
                                SetConfigKeyStoreTypeValue(3);
                                return ;
                            }
                        
                        case 4:
                            {
                                SetConfigKeyStoreTypeValue(4);
                                return ;
                            }
                        
                        case 5:
                            {
                                SetConfigKeyStoreTypeValue(5);
                                return ;
                            }
                        
                        case 6:
                            {
                                SetConfigKeyStoreTypeValue(6);
                                return ;
                            }
                        
                        case 7:
                            {
                                SetConfigKeyStoreTypeValue(7);
                                return ;
                            }
                        
                        case 8:
                            {
                                SetConfigKeyStoreTypeValue(8);
                                return ;
                            }
                        
                        case 9:
                            {
                                SetConfigKeyStoreTypeValue(9);
                                return ;
                            }
                        
                        case 10:
                            {
                                SetConfigKeyStoreTypeValue(10);
                                return ;
                            }
                        
                        case 11:
                            {
                                SetConfigKeyStoreTypeValue(11);
                                return ;
                            }
                        
                        case 12:
                            {
                                SetConfigKeyStoreTypeValue(12);
                                return ;
                            }
                        
                        case 13:
                            {
                                SetConfigKeyStoreTypeValue(13);
                                return ;
                            }
                        
                        case 14:
                            {
                                SetConfigKeyStoreTypeValue(14);
                                return ;
                            }
                        
                        case 15:
                            {
                                SetConfigKeyStoreTypeValue(15);
                                return ;
                            }
                        
                        case 16:
                            {
                                SetConfigKeyStoreTypeValue(16);
                                return ;
                            }
                        
                        case 17:
                            {
                                SetConfigKeyStoreTypeValue(17);
                                return ;
                            }
                    
                    }
                }
                // Reached for unknown names, quoting the caller's original text.
                throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the host key's GetSubjectName.
        /// </summary>
        public string GetConfigKeyDescription()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetSubjectName();
        }
        /// <summary>
        /// Loads the host key by subject through LoadBySubject.
        /// </summary>
        public void SetConfigKeyDescription(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().LoadBySubject(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetSubjectAltNameText.
        /// </summary>
        public string GetConfigKeyHint()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetSubjectAltNameText();
        }
        /// <summary>
        /// Returns GetThumbprintText.
        /// </summary>
        public string GetConfigKeyLabel()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetThumbprintText();
        }
        /// <summary>
        /// Returns GetIssuerText.
        /// </summary>
        public string GetConfigKeyTag()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetIssuerText();
        }
        /// <summary>
        /// Returns GetKeyUsageText, which SetConfigKeyFlags writes.
        /// </summary>
        public string GetConfigKeyFlags()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetKeyUsageText();
        }
        /// <summary>
        /// Writes through SetKeyUsageText.
        /// </summary>
        public void SetConfigKeyFlags(string a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetKeyUsageText(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetKeyUsageFlags with no cast, because it is already an int.
        /// </summary>
        public int GetConfigKeyLength()
        {
            return ((SshTransport)state.context).GetHostKey().GetKeyUsageFlags();
        }
        /// <summary>
        /// Writes the flags through SetKeyUsageFlags.
        /// </summary>
        public void SetConfigKeyLength(int a)
        {
            try {
                ((SshTransport)state.context).GetHostKey().SetKeyUsageFlags(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetPrivateKeyName.
        /// </summary>
        public string GetConfigKeyOwner()
        {
            return (string)((SshTransport)state.context).GetHostKey().GetPrivateKeyName();
        }
        /// <summary>
        /// Returns SshTransport.GetCompressionAlgorithms without a cast to string. It reads
        /// "none,zlib" until SetCompression changes the list.
        /// </summary>
        public string GetRawValue()
        {
            return ((SshTransport)state.context).GetCompressionAlgorithms();
        }
        /// <summary>
        /// Replaces the compression list through SetCompressionList, the call the constructor uses
        /// for "none,zlib".
        /// </summary>
        public void SetCompression(string a)
        {
            try {
                ((SshTransport)state.context).SetCompressionList(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns SshTransport.GetClientEncryption cast to string.
        /// </summary>
        public string GetServerIdentity()
        {
            return (string)((SshTransport)state.context).GetClientEncryption();
        }
        /// <summary>
        /// Writes through SshTransport.SetCulture, the same call the constructor uses for its long
        /// cipher list.
        /// </summary>
        public void SetCiphers(string a)
        {
            try {
                ((SshTransport)state.context).SetCulture(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns SshTransport.GetSigningCertificate cast to string. This is a different call from
        /// the untyped GetSigningCertificate that the Key accessors use.
        /// </summary>
        public string GetMacAlgorithms()
        {
            return (string)((SshTransport)state.context).GetSigningCertificate();
        }
        /// <summary>
        /// Calls the connection object's GetConfigValue with the argument and discards any result.
        /// ReadStringValue makes the same kind of call through SessionBase and returns the value.
        /// </summary>
        public void SetHostKeyAlgorithms(string a)
        {
            try {
                state.context.GetConfigValue(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetRemoteVersion through the SshClientSession cast, unlike GetCurrentSetting,
        /// which calls the context without a cast.
        /// </summary>
        public string GetChannelType()
        {
            return (string)((SshClientSession)state.context).GetRemoteVersion();
        }
        /// <summary>
        /// Writes through SetResponseText, the call the constructor makes with an empty argument.
        /// </summary>
        public void SetMacAlgorithms(string a)
        {
            try {
                state.context.SetResponseText(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Reads SshTransport.ReadIntSetting. SetPort writes the value through SetIntSetting, as
        /// the constructor does.
        /// </summary>
        public int GetPort()
        {
            return (int)((SshTransport)state.context).ReadIntSetting();
        }
        /// <summary>
        /// Writes the port through SetIntSetting without a range check.
        /// </summary>
        public void SetPort(int a)
        {
            try {
                ((SshTransport)state.context).SetIntSetting(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the connection object's GenerateKeyParameters result cast to string.
        /// </summary>
        public string GetHostName()
        {
            return (string)state.context.GenerateKeyParameters();
        }
        /// <summary>
        /// Writes through the connection object's own SetCulture, without the SshTransport cast
        /// that SetCiphers uses.
        /// </summary>
        public void SetCipherList(string a)
        {
            try {
                state.context.SetCulture(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Passes the array to Write as given, without the clone that the key setters make.
        /// </summary>
        public void SetSessionId(byte[] a)
        {
            try {
                state.context.Write(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Writes the EncodingHelper.SliceBytes result for offset f and length i.
        /// </summary>
        public void SetSessionIdRange(byte[] a, int f, int i)
        {
            try {
                state.context.Write(EncodingHelper.SliceBytes(a,f,i));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Encodes the text with EncodeDefault and writes the bytes.
        /// </summary>
        public void SetSessionIdText(string a)
        {
            try {
                state.context.Write(EncodingHelper.EncodeDefault(a));
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns GetTimeoutSeconds cast to int. The constructor sets 0 through SetTimeout, and
        /// SetReconnectLimit changes it.
        /// </summary>
        public int GetSessionState()
        {
            return (int)state.context.GetTimeoutSeconds();
        }
        /// <summary>
        /// Writes through the connection object's SetTimeout, the same call as the constructor's
        /// default of 0.
        /// </summary>
        public void SetReconnectLimit(int a)
        {
            try {
                state.context.SetTimeout(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the GetConfigValue result through a SessionBase cast. Only ConnectionException
        /// is wrapped, so a failed cast escapes as InvalidCastException.
        /// </summary>
        public string ReadStringValue(string a)
        {
            try {
                return (string)((SessionBase)state.context).GetConfigValue(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Converts the text through the connection object's FromHex and returns the bytes,
        /// wrapping failures.
        /// </summary>
        public byte[] ReadBytesValue(string a)
        {
            try {
                return (byte[])state.context.FromHex(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Calls WaitShort on the connection object. It takes no argument and returns nothing.
        /// </summary>
        public void ResetSession()
        {
            try {
                state.context.WaitShort();
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Converts the bytes through the connection object's ToHex.
        /// </summary>
        public string ReadStringFromBytes(byte[] a)
        {
            try {
                return (string)state.context.ToHex(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Passes the text to RunCommand, which is separate from the Run call used by SendString.
        /// </summary>
        public void SendCommand(string a)
        {
            try {
                state.context.RunCommand(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns EncodeString(a, f) cast to string.
        /// </summary>
        public string ExecuteCommandOutput(byte[] a, string f)
        {
            try {
                return (string)state.context.EncodeString(a,f);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns DecodeBytes(a, f) cast to a byte array.
        /// </summary>
        public byte[] ExecuteCommandBytes(byte[] a, string f)
        {
            try {
                return (byte[])state.context.DecodeBytes(a,f);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Calls Abort on the connection object. Unlike Dispose, it keeps the reference, so the
        /// other members still reach the object afterwards.
        /// </summary>
        public void CloseConnection()
        {
            try {
                state.context.Abort();
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Passes the bytes to Send without cloning them.
        /// </summary>
        public void SendBytes(byte[] a)
        {
            try {
                state.context.Send(a);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Returns the AppendPayloadField(a, f, i) result cast to a byte array.
        /// </summary>
        public byte[] SignBytes(byte[] a, string f, string i)
        {
            try {
                return (byte[])state.context.AppendPayloadField(a,f,i);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Calls GetState on the connection object and discards its result.
        /// </summary>
        public void Disconnect()
        {
            try {
                state.context.GetState();
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Calls Connect(a, f) through the SshClientSession cast. A ConnectionException is wrapped,
        /// but a cast failure is not.
        /// </summary>
        public void OpenChannel(string a, int f)
        {
            try {
                ((SshClientSession)state.context).Connect(a,f);
            } catch (ConnectionException ex) {
                throw new BusConnectException(ex);
            }
        }
        /// <summary>
        /// Each callback below is virtual, so a subclass can intercept it. Each checks eventSink on
        /// every call, so a callback that arrives with no sink set is dropped. This one relays to
        /// SendMessage.
        /// </summary>
        public virtual void OnDebugMessage(int a, string f)
        {
            if (eventSink!=null)
            {
                eventSink.SendMessage(a,f);
            }
        }
        /// <summary>
        /// Relays all three values unchanged to the sink's SetHeader.
        /// </summary>
        public virtual void OnHostKeyReceived(string a, int f, string i)
        {
            if (eventSink!=null)
            {
                eventSink.SetHeader(a,f,i);
            }
        }
        /// <summary>
        /// Relays to ReportError. The adapter neither throws nor records anything itself.
        /// </summary>
        public virtual void OnError(int a, string f)
        {
            if (eventSink!=null)
            {
                eventSink.ReportError(a,f);
            }
        }
        /// <summary>
        /// Relays to NotifyStatus.
        /// </summary>
        public virtual void OnWarning(int a, string f)
        {
            if (eventSink!=null)
            {
                eventSink.NotifyStatus(a,f);
            }
        }
        /// <summary>
        /// Passes the same array instance to ProcessItems, without copying it.
        /// </summary>
        public virtual void RaiseChannelList(string[] a)
        {
            if (eventSink!=null)
            {
                eventSink.ProcessItems(a);
            }
        }
        /// <summary>
        /// Relays all five arguments to ExecuteQuery. Because the array p is passed by reference,
        /// changes the sink makes to its elements are visible to the caller.
        /// </summary>
        public virtual void RaiseAuthRequest(string a, string f, string i, string[] p, bool r)
        {
            if (eventSink!=null)
            {
                eventSink.ExecuteQuery(a,f,i,p,r);
            }
        }
        /// <summary>
        /// Relays to WriteBlob. The bool array p is shared by reference, so the sink can set its
        /// elements for the caller to read back.
        /// </summary>
        public virtual void RaiseSignatureRequest(byte[] a, string f, string i, bool[] p)
        {
            if (eventSink!=null)
            {
                eventSink.WriteBlob(a,f,i,p);
            }
        }
        /// <summary>
        /// Relays the text to LogMessage.
        /// </summary>
        public virtual void RaiseWarning(string a)
        {
            if (eventSink!=null)
            {
                eventSink.LogMessage(a);
            }
        }
        /// <summary>
        /// Relays the received bytes to WriteBytes without copying them.
        /// </summary>
        public virtual void OnDataReceived(byte[] a)
        {
            if (eventSink!=null)
            {
                eventSink.WriteBytes(a);
            }
        }
        /// <summary>
        /// Relays to the sink's ReadBytes, passing the array as it is.
        /// </summary>
        public virtual void OnDataSent(byte[] a)
        {
            if (eventSink!=null)
            {
                eventSink.ReadBytes(a);
            }
        }
    }
}
