using System;
using System.Collections.Generic;

namespace QuadeRix
{
    /// <summary>
    /// Owns the SqsClient it creates and disposes it. It also implements IFileTransferEvents
    /// itself, which is why the constructor can hand this object to the client.
    /// </summary>
    internal class ConnectionWrapper3 : IFileTransferEvents, IDisposable
    {
        /// <summary>
        /// Optional receiver for the forwarded events. It may be null, in which case every event
        /// method returns without doing anything. It is read again on each event, so replacing it
        /// through SetListener affects the next event.
        /// </summary>
        private IEventPayloadSink listener;

        /// <summary>
        /// Holds the wrapped client in its Target member. Target is null before construction
        /// succeeds and again after Dispose, and the members below dereference it without checking.
        /// </summary>
        private MelmeTro.ScpportOps.Execute.ExecuteContext context;

        /// <summary>
        /// Chains to the sink constructor with a null sink, so events are discarded until
        /// SetListener supplies one.
        /// </summary>
        public ConnectionWrapper3() : this((IEventPayloadSink)null)
        {
        }

        /// <summary>
        /// Creates the context, builds the client and applies the starting settings: empty access
        /// key, queue name prefix and secret key, at most 1 message, a timeout setting of 60 and a
        /// visibility timeout of -1.
        /// </summary>
        public ConnectionWrapper3(IEventPayloadSink sink)
        {
            // The context must exist before the try block, because Dispose and every accessor read
            // context.Target even when client setup fails.
            context = new MelmeTro.ScpportOps.Execute.ExecuteContext();
            context.Target = null;
            listener = null;
            listener = sink;
            try
            {
                // Passing this for both arguments lets the client call back into the explicit
                // IFileTransferEvents members at the bottom of this class.
                SqsClient client = new SqsClient(this, this);
                // Target is assigned before the default setters run. If one of them throws, the
                // client is still kept and only the later defaults are skipped.
                context.Target = client;
                context.Target.SetAccessKeyId("");
                context.Target.SetMaxMessages(1);
                context.Target.SetQueueNamePrefix("");
                context.Target.SetSecretKey("");
                context.Target.SetTimeoutSetting(60);
                context.Target.SetVisibilityTimeout(-1);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Releases the wrapped client once. After the first call Target is null, so a second
        /// Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            // The null check covers both a client that was never created and a Dispose that
            // already ran.
            bool missing = context.Target == null;
            if (!missing)
            {
                context.Target.Dispose();
                // Clearing Target after disposing keeps a repeated Dispose from disposing the same
                // client twice. Any getter or setter called afterwards dereferences null and
                // throws NullReferenceException.
                context.Target = null;
            }
        }

        /// <summary>
        /// Replaces the event receiver at any time; passing null turns forwarding off. No event is
        /// replayed to the new sink.
        /// </summary>
        public void SetListener(IEventPayloadSink sink)
        {
            listener = sink;
        }

        /// <summary>
        /// Reads the key through the SignedQueryRequest type, so the client object must be
        /// convertible to SignedQueryRequest or the cast throws InvalidCastException. The "as
        /// string" yields null for a non-string value.
        /// </summary>
        public string GetAccessKeyId()
        {
            return ((SignedQueryRequest)context.Target).GetAccessKeyId() as string;
        }

        /// <summary>
        /// Sets the access key used by the client. The constructor sets it to an empty string
        /// first.
        /// </summary>
        public void SetAccessKeyId(string accessKeyId)
        {
            try
            {
                context.Target.SetAccessKeyId(accessKeyId);
            }
            catch (ConnectionException ex)
            {
                // Wrapping turns the client's ConnectionException into the ClientException that
                // callers of this class handle. The original exception is passed into the new one.
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Counts the entries of the list that GetMessages returns on the client. The two extra
        /// arguments are passed to Pop3Connection.CountItems as given.
        /// </summary>
        public int GetItemCount()
        {
            // Indexes valid for GetItemName and GetItemValue run from 0 up to one less than this
            // count, for the same list.
            return Pop3Connection.CountItems(context.Target.GetMessages(), 66, '\u000E');
        }

        /// <summary>
        /// The object that ListItemGetter.x returns for this index is cast to SolviTiaion6, and the
        /// text of its o() result is returned. A different element type would make the cast throw
        /// InvalidCastException.
        /// </summary>
        public string GetItemName(int index)
        {
            return ((SolviTiaion6)ListItemGetter.x(context.Target.GetMessages(), index, 'Ȏ', 575)).o() as string;
        }

        /// <summary>
        /// Same list and cast as GetItemName, but returns the n() result of the element, so name
        /// and value for one index come from one element.
        /// </summary>
        public string GetItemValue(int index)
        {
            return ((SolviTiaion6)ListItemGetter.x(context.Target.GetMessages(), index, 'ʰ', 641)).n() as string;
        }

        /// <summary>
        /// Replaces the client's firewall settings with a freshly constructed FirewallSettings,
        /// which discards host, port, user, password and type set earlier.
        /// </summary>
        public void ResetFirewall()
        {
            try
            {
                context.Target.ApplyFirewallSettings(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Reads the auto-detect flag from the firewall configuration object the client currently
        /// holds. After ResetFirewall that is the new object.
        /// </summary>
        public bool GetFirewallAutoDetect()
        {
            return context.Target.GetFirewallConfig().GetFrameworkLabel();
        }

        /// <summary>
        /// Changes the flag on the firewall configuration object in place, not by replacing it.
        /// </summary>
        public void SetFirewallAutoDetect(bool autoDetect)
        {
            try
            {
                context.Target.GetFirewallConfig().SetAutoDetect(autoDetect);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Raw numeric firewall type. GetProxyType turns it into a name, and it can return values
        /// GetProxyType rejects.
        /// </summary>
        public int GetProxyTypeCode()
        {
            return context.Target.GetFirewallConfig().GetFirewallType();
        }

        /// <summary>
        /// Maps the numeric firewall type to a name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. For
        /// example, a stored code of 2 returns "SOCKS4".
        /// </summary>
        public string GetProxyType()
        {
            try
            {
                int code = this.GetProxyTypeCode();
                // The switch has no default branch. Any other code falls through to the throw
                // after it.
                switch (code)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                }
                // The message is built from the numeric code by Asn1BitString.JoinValues. This
                // throw sits inside the try, so the catch below turns it into a ClientException.
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 195, 163));
            }
            catch (ConnectionException ex)
            {
                // A ConnectionException raised by the code lookup or by the enum check ends up as
                // a ClientException for the caller.
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Stores any integer as the firewall type without range checking here. Validation, if any,
        /// is left to SetFirewallType.
        /// </summary>
        public void SetProxyTypeCode(int type)
        {
            try
            {
                context.Target.GetFirewallConfig().SetFirewallType(type);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Parses a firewall type name and stores the matching code through SetProxyTypeCode. The
        /// names and numbers mirror the switch in GetProxyType, so the two must be changed
        /// together.
        /// </summary>
        public void SetProxyType(string type)
        {
            try
            {
                // A null name is rejected first with its own message, before any parsing happens.
                bool flag = type == null;
                if (flag)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The name is passed through EnumParser.TrimText with the given extra arguments. A
                // null result skips every comparison and reaches the invalid-value throw.
                string trimmed = EnumParser.TrimText(type, 301, 292);
                bool flag2 = trimmed != null;
                if (flag2)
                {
                    // Comparisons run in the order NONE, TUNNEL, SOCKS4, SOCKS5, and the first
                    // match sets its code and returns.
                    bool flag3 = MelmeTro.PortOps.SendFileOpBase.AreEqual(trimmed, "NONE", 'ζ', '\u038B');
                    if (flag3)
                    {
                        // NONE maps to code 0, matching case 0 in GetProxyType.
                        this.SetProxyTypeCode(0);
                        return;
                    }
                    bool flag4 = MelmeTro.PortOps.SendFileOpBase.AreEqual(trimmed, "TUNNEL", 'Ő', 'ŭ');
                    if (flag4)
                    {
                        // TUNNEL is code 1 here. The SSL mode mapping further down gives TUNNEL
                        // the code 3, so the two name sets are not interchangeable.
                        this.SetProxyTypeCode(1);
                        return;
                    }
                    bool flag5 = MelmeTro.PortOps.SendFileOpBase.AreEqual(trimmed, "SOCKS4", 'ǚ', 'ǧ');
                    if (flag5)
                    {
                        this.SetProxyTypeCode(2);
                        return;
                    }
                    bool flag6 = MelmeTro.PortOps.SendFileOpBase.AreEqual(trimmed, "SOCKS5", '\u008B', '¶');
                    if (flag6)
                    {
                        this.SetProxyTypeCode(3);
                        return;
                    }
                }
                // The message quotes the caller's original string, not the result of TrimText. For
                // example, an input of "FOO" gives "The Enum string value 'FOO' is invalid.",
                // which the catch then wraps.
                throw new ConnectionException(string.Concat("The Enum string value '", type, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Returns the host stored in the current firewall configuration, or null if the stored
        /// value is not a string.
        /// </summary>
        public string GetFirewallHost()
        {
            return context.Target.GetFirewallConfig().GetHost() as string;
        }

        /// <summary>
        /// Sets the host on the current firewall configuration object. ResetFirewall later replaces
        /// that object and drops the host.
        /// </summary>
        public void SetFirewallHost(string host)
        {
            try
            {
                context.Target.GetFirewallConfig().SetHost(host);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Password of the firewall configuration, returned through an "as string" cast.
        /// </summary>
        public string GetFirewallPassword()
        {
            return context.Target.GetFirewallConfig().GetPassword() as string;
        }

        /// <summary>
        /// Stores the firewall password on the current configuration object.
        /// </summary>
        public void SetFirewallPassword(string password)
        {
            try
            {
                context.Target.GetFirewallConfig().SetPassword(password);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Port number from the firewall configuration, returned as stored.
        /// </summary>
        public int GetFirewallPort()
        {
            return context.Target.GetFirewallConfig().GetPort();
        }

        /// <summary>
        /// Stores any integer as the firewall port. No range check is made in this method.
        /// </summary>
        public void SetFirewallPort(int port)
        {
            try
            {
                context.Target.GetFirewallConfig().SetPort(port);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// User name from the firewall configuration, or null if the stored value is not a string.
        /// </summary>
        public string GetFirewallUser()
        {
            return context.Target.GetFirewallConfig().GetUser() as string;
        }

        /// <summary>
        /// Stores the firewall user on the current configuration object.
        /// </summary>
        public void SetFirewallUser(string user)
        {
            try
            {
                context.Target.GetFirewallConfig().SetUser(user);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The local host value is read from the client's GetRangeHeader result.
        /// </summary>
        public string GetLocalHost()
        {
            return context.Target.GetRangeHeader() as string;
        }

        /// <summary>
        /// Stores the local host value through the client's SetRangeHeader, the counterpart of the
        /// getter above.
        /// </summary>
        public void SetLocalHost(string host)
        {
            try
            {
                context.Target.SetRangeHeader(host);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The constructor starts this at 1.
        /// </summary>
        public int GetMaxMessages()
        {
            return context.Target.GetMaxMessages();
        }

        /// <summary>
        /// Passes the count straight to the client. Whether 0 or negative values are accepted is
        /// decided by SetMaxMessages.
        /// </summary>
        public void SetMaxMessages(int count)
        {
            try
            {
                context.Target.SetMaxMessages(count);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Counts the message list that the client's GetServiceName returns. The indexes for the
        /// four message getters below run from 0 to this count minus 1.
        /// </summary>
        public int GetMessageCount()
        {
            return Pop3Connection.CountItems(context.Target.GetServiceName(), 976, 'Μ');
        }

        /// <summary>
        /// Each message getter fetches the element at the index from that same list, casts it to
        /// SqsMessage and returns one of its fields. This one returns the receipt handle that
        /// DeleteMessage and ChangeMessageVisibility take.
        /// </summary>
        public string GetMessageReceiptHandle(int index)
        {
            return ((SqsMessage)ListItemGetter.x(context.Target.GetServiceName(), index, '\u0006', 55)).GetReceiptHandle() as string;
        }

        /// <summary>
        /// Returns the message id of the element at the index, using the same fetch and cast as the
        /// receipt handle getter.
        /// </summary>
        public string GetMessageId(int index)
        {
            return ((SqsMessage)ListItemGetter.x(context.Target.GetServiceName(), index, '|', 77)).GetMessageId() as string;
        }

        /// <summary>
        /// Returns the GetMd5 text of the message at the index.
        /// </summary>
        public string GetMessageMd5(int index)
        {
            return ((SqsMessage)ListItemGetter.x(context.Target.GetServiceName(), index, 'ő', 352)).GetMd5() as string;
        }

        /// <summary>
        /// Returns the body text of the message at the index. A non-string body comes back as null
        /// because of the "as string" cast.
        /// </summary>
        public string GetMessageBody(int index)
        {
            return ((SqsMessage)ListItemGetter.x(context.Target.GetServiceName(), index, 'ǲ', 451)).GetBody() as string;
        }

        /// <summary>
        /// Uses a direct (string) cast, unlike most getters here. A non-string value throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public string GetOtherSettings()
        {
            return (string)context.Target.GetExtraHeaders();
        }

        /// <summary>
        /// Stores the extra-headers text on the client in one piece. This method does not parse it.
        /// </summary>
        public void SetOtherSettings(string settings)
        {
            try
            {
                context.Target.SetExtraHeaders(settings);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Installs a new ProxySettings2 built with no arguments, which discards any server, port,
        /// credentials, mode, scheme and enabled flag set earlier.
        /// </summary>
        public void ResetProxy()
        {
            try
            {
                context.Target.SetRequestProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Replaces the proxy settings object as a whole with one built from server and port.
        /// Separate changes made earlier through the single-property setters are not carried over.
        /// </summary>
        public void SetProxy(string server, int port)
        {
            try
            {
                context.Target.SetRequestProxy(new ProxySettings2(server, port));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Like the two-argument overload, but the new settings object also gets user and password.
        /// </summary>
        public void SetProxy(string server, int port, string user, string password)
        {
            try
            {
                context.Target.SetRequestProxy(new ProxySettings2(server, port, user, password));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// The scheme code comes from the proxy object's GetFrameworkLabel, while
        /// SetAuthScheme(int) writes it through SetStatus.
        /// </summary>
        public int GetAuthSchemeCode()
        {
            return context.Target.GetRequestProxy().GetFrameworkLabel();
        }

        /// <summary>
        /// Maps the scheme code to a name: 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM, 5
        /// NEGOTIATE. For example, 5 returns "NEGOTIATE".
        /// </summary>
        public string GetAuthScheme()
        {
            try
            {
                int code = this.GetAuthSchemeCode();
                switch (code)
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
                        // Any other code, for example 6 or -1, throws here and the catch turns it
                        // into a ClientException.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 288, 320));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Writes the code through SetStatus on the current proxy settings object, so a later
        /// ResetProxy or SetProxy call replaces it.
        /// </summary>
        public void SetAuthScheme(int scheme)
        {
            try
            {
                context.Target.GetRequestProxy().SetStatus(scheme);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Parses a scheme name with a shared dictionary and stores the code through
        /// SetAuthScheme(int). For example, "NTLM" looks up 4 and calls SetAuthScheme(4).
        /// </summary>
        public void SetAuthScheme(string scheme)
        {
            try
            {
                bool flag = scheme == null;
                if (flag)
                {
                    // Null input is rejected before the dictionary is touched.
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The EnumParser.TrimText result is held as object, so the type test that follows
                // decides whether the lookup runs at all.
                object head = EnumParser.TrimText(scheme, 171, 162);
                // A result that is not a string skips the lookup and reaches the invalid-value
                // throw.
                bool flag2 = head is string;
                if (flag2)
                {
                    // The table is built on the first call that finds it null and is reused by
                    // later calls, including calls from other instances, because it lives in the
                    // static LookupTables class.
                    bool flag3 = LookupTables.LookupTable039 == null;
                    if (flag3)
                    {
                        // Names and codes here must match the switch in GetAuthScheme. The
                        // dictionary uses the default string comparer, so matching is exact and
                        // case-sensitive; "ntlm" finds nothing unless TrimText changed its case.
                        LookupTables.LookupTable039 = new Dictionary<string, int>(6)
                        {
                            {
                                "BASIC",
                                0
                            },
                            {
                                "DIGEST",
                                1
                            },
                            {
                                "PROPRIETARY",
                                2
                            },
                            {
                                "NONE",
                                3
                            },
                            {
                                "NTLM",
                                4
                            },
                            {
                                "NEGOTIATE",
                                5
                            }
                        };
                    }
                    int code;
                    // TryGetValue gives false for an unknown name, which leads to the
                    // invalid-value throw instead of a KeyNotFoundException.
                    bool flag4 = LookupTables.LookupTable039.TryGetValue(head as string, out code);
                    if (flag4)
                    {
                        // Each case passes on the same number it received, so this switch only
                        // repeats the dictionary value. A code added to the table without a
                        // matching case would fall through to the throw.
                        switch (code)
                        {
                            case 0:
                                this.SetAuthScheme(0);
                                return;
                            case 1:
                                this.SetAuthScheme(1);
                                return;
                            case 2:
                                this.SetAuthScheme(2);
                                return;
                            case 3:
                                this.SetAuthScheme(3);
                                return;
                            case 4:
                                this.SetAuthScheme(4);
                                return;
                            case 5:
                                this.SetAuthScheme(5);
                                return;
                        }
                    }
                }
                // The message is built by TransferPump.FormatMessage from the original input
                // string.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", scheme, "' is invalid.", '®', '¥'));
            }
            catch (ConnectionException ex)
            {
                // This catch also covers the null and invalid-name throws above, so every rejected
                // name reaches the caller as a ClientException.
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Reads the enabled flag from the current proxy settings object.
        /// </summary>
        public bool GetProxyEnabled()
        {
            return context.Target.GetRequestProxy().IsEnabled();
        }

        /// <summary>
        /// Changes the flag on the existing proxy object in place, unlike SetProxy, which replaces
        /// the object.
        /// </summary>
        public void SetProxyEnabled(bool enabled)
        {
            try
            {
                context.Target.GetRequestProxy().SetEnabled(enabled);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Password of the current proxy settings object, or null if it is not a string.
        /// </summary>
        public string GetProxyPassword()
        {
            return context.Target.GetRequestProxy().GetPassword() as string;
        }

        /// <summary>
        /// Sets only the password on the existing proxy object and keeps its other values.
        /// </summary>
        public void SetProxyPassword(string password)
        {
            try
            {
                context.Target.GetRequestProxy().SetPassword(password);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Port of the current proxy settings object.
        /// </summary>
        public int GetProxyPort()
        {
            return context.Target.GetRequestProxy().GetPort();
        }

        /// <summary>
        /// Changes only the port on the existing proxy object.
        /// </summary>
        public void SetProxyPort(int port)
        {
            try
            {
                context.Target.GetRequestProxy().SetPort(port);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Server of the proxy, read through GetServerUrl.
        /// </summary>
        public string GetProxyServer()
        {
            return context.Target.GetRequestProxy().GetServerUrl() as string;
        }

        /// <summary>
        /// Changes only the server on the existing proxy object.
        /// </summary>
        public void SetProxyServer(string server)
        {
            try
            {
                context.Target.GetRequestProxy().SetServerUrl(server);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The SSL mode is stored on the proxy settings object, so ResetProxy and both SetProxy
        /// overloads also reset it.
        /// </summary>
        public int GetSslModeCode()
        {
            return context.Target.GetRequestProxy().GetMode();
        }

        /// <summary>
        /// Maps the mode code to a name: 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. For example, 1
        /// returns "ALWAYS", while 4 throws and is wrapped into a ClientException.
        /// </summary>
        public string GetSslMode()
        {
            try
            {
                int code = this.GetSslModeCode();
                switch (code)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 659, 755));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Stores any integer as the mode without checking it here.
        /// </summary>
        public void SetSslMode(int mode)
        {
            try
            {
                context.Target.GetRequestProxy().SetMode(mode);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Parses a mode name with chained comparisons in the order AUTOMATIC, ALWAYS, NEVER,
        /// TUNNEL and stores the first match through SetSslMode(int).
        /// </summary>
        public void SetSslMode(string mode)
        {
            try
            {
                bool flag = mode == null;
                if (flag)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // A null result from EnumParser.TrimText skips all four comparisons and ends at
                // the invalid-value throw.
                string head = EnumParser.TrimText(mode, 156, 149);
                bool flag2 = head != null;
                if (flag2)
                {
                    bool flag3 = MelmeTro.PortOps.SendFileOpBase.AreEqual(head, "AUTOMATIC", '\u0013', '.');
                    if (flag3)
                    {
                        SetSslMode(0);
                        return;
                    }
                    bool flag4 = MelmeTro.PortOps.SendFileOpBase.AreEqual(head, "ALWAYS", '̖', '̫');
                    if (flag4)
                    {
                        SetSslMode(1);
                        return;
                    }
                    bool flag5 = MelmeTro.PortOps.SendFileOpBase.AreEqual(head, "NEVER", 'ι', '΄');
                    if (flag5)
                    {
                        SetSslMode(2);
                        return;
                    }
                    bool flag6 = MelmeTro.PortOps.SendFileOpBase.AreEqual(head, "TUNNEL", 'r', 'O');
                    if (flag6)
                    {
                        // TUNNEL means code 3 here but code 1 in SetProxyType. Each name is only
                        // valid for its own setting.
                        SetSslMode(3);
                        return;
                    }
                }
                // The message quotes the untrimmed input. For example, "SOMETIMES" gives "The Enum
                // string value 'SOMETIMES' is invalid.", which is then wrapped.
                throw new ConnectionException(string.Concat("The Enum string value '", mode, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// User name of the current proxy settings object.
        /// </summary>
        public string GetProxyUser()
        {
            return context.Target.GetRequestProxy().GetUserName() as string;
        }

        /// <summary>
        /// Changes only the user name on the existing proxy object.
        /// </summary>
        public void SetProxyUser(string user)
        {
            try
            {
                context.Target.GetRequestProxy().SetUserName(user);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The prefix is read from the client's ResetRequest result and returned through an "as
        /// string" cast.
        /// </summary>
        public string GetQueueNamePrefix()
        {
            return context.Target.ResetRequest() as string;
        }

        /// <summary>
        /// Passes the prefix to the client. The constructor starts it as an empty string.
        /// </summary>
        public void SetQueueNamePrefix(string prefix)
        {
            try
            {
                context.Target.SetQueueNamePrefix(prefix);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Counts the attribute list that the client's GetRegion returns. The attribute getters
        /// below index into that same list from 0.
        /// </summary>
        public int GetAttributeCount()
        {
            return Pop3Connection.CountItems(context.Target.GetRegion(), 889, '̵');
        }

        /// <summary>
        /// Casts the element at the index to QueueAttribute and returns its name. A
        /// non-QueueAttribute element throws InvalidCastException.
        /// </summary>
        public string GetAttributeName(int index)
        {
            return ((QueueAttribute)ListItemGetter.x(context.Target.GetRegion(), index, 'Ƅ', 437)).GetName() as string;
        }

        /// <summary>
        /// Same fetch and cast as GetAttributeName but returns the value, so a name and value read
        /// with one index belong together.
        /// </summary>
        public string GetAttributeValue(int index)
        {
            return ((QueueAttribute)ListItemGetter.x(context.Target.GetRegion(), index, 'Ř', 361)).GetValue() as string;
        }

        /// <summary>
        /// Reads the client's request referer value under this setting name.
        /// </summary>
        public string GetServiceSetting()
        {
            return context.Target.GetRequestReferer() as string;
        }

        /// <summary>
        /// Writes the value through SetRequestReferer, the counterpart of the getter above.
        /// </summary>
        public void SetServiceSetting(string value)
        {
            try
            {
                context.Target.SetRequestReferer(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Like GetAccessKeyId, this reads through the SignedQueryRequest type and needs the client
        /// object to be convertible to it.
        /// </summary>
        public string GetSecretKey()
        {
            return ((SignedQueryRequest)context.Target).GetSecretKey() as string;
        }

        /// <summary>
        /// Stores the secret key through the SignedQueryRequest type. The constructor starts it as
        /// an empty string.
        /// </summary>
        public void SetSecretKey(string secretKey)
        {
            try
            {
                ((SignedQueryRequest)context.Target).SetSecretKey(secretKey);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Installs an empty CertificateRecord as the trusted server certificate, replacing any
        /// record set earlier. The KeyCertificate getters then read that empty record.
        /// </summary>
        public void ResetKeyCertificate()
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Builds a new record from encoded text and installs it as the trusted server certificate
        /// in one step.
        /// </summary>
        public void SetKeyCertificate(string encoded)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// A non-null array goes through SinkBase.CloneObject before the record is built from it;
        /// null is passed on as null.
        /// </summary>
        public void SetKeyCertificate(byte[] encoded)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord((byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 683, 'ʦ') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Builds the record from a store type code (see SetKeyStoreType for the names), a store
        /// string, a password and a subject.
        /// </summary>
        public void SetKeyCertificate(int storeType, string store, string password, string subject)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Store given as text and certificate data given as bytes. Only the byte array goes
        /// through SinkBase.CloneObject, and only when it is not null.
        /// </summary>
        public void SetKeyCertificate(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, (byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 501, 'Ǹ') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Store given as bytes and selected by subject. The store array goes through
        /// SinkBase.CloneObject when it is not null.
        /// </summary>
        public void SetKeyCertificate(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])((store != null) ? SinkBase.CloneObject(store, 868, 'ͩ') : null), password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Both the store and the certificate data are byte arrays. Each goes through
        /// SinkBase.CloneObject on its own, so either may be null without affecting the other.
        /// </summary>
        public void SetKeyCertificate(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                context.Target.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])((store != null) ? SinkBase.CloneObject(store, 29, '\u0010') : null), password, (byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 144, '\u009D') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Every KeyCertificate getter calls GetTrustedServerCertificate again, so it always reads
        /// whichever record was installed last.
        /// </summary>
        public string GetKeyCertificateValidFrom()
        {
            return context.Target.GetTrustedServerCertificate().GetValidFromText() as string;
        }

        /// <summary>
        /// Export data of the trusted server certificate. A non-byte[] value comes back as null.
        /// </summary>
        public byte[] GetKeyCertificateEncoded()
        {
            return context.Target.GetTrustedServerCertificate().GetExportData() as byte[];
        }

        /// <summary>
        /// Unlike SetKeyCertificate, this loads data into the record the client already holds
        /// rather than installing a new record.
        /// </summary>
        public void SetKeyCertificateEncoded(byte[] encoded)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().LoadFromData((byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 759, '˺') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Only the part of buffer given by offset and length is handed to LoadFromData, after
        /// EncodingHelper.SliceBytes has taken it out.
        /// </summary>
        public void SetKeyCertificateEncoded(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Text input is turned into bytes by EncodingHelper.EncodeDefault before loading.
        /// </summary>
        public void SetKeyCertificateEncoded(string encoded)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Valid-to text of the trusted server certificate.
        /// </summary>
        public string GetKeyCertificateValidTo()
        {
            return context.Target.GetTrustedServerCertificate().GetValidToText() as string;
        }

        public string GetKeyCertificateExtendedKeyUsage()
        {
            return context.Target.GetTrustedServerCertificate().GetEnhancedKeyUsage() as string;
        }

        /// <summary>
        /// Sets the enhanced key usage text on the existing trusted record.
        /// </summary>
        public void SetKeyCertificateExtendedKeyUsage(string usage)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetEnhancedKeyUsage(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// SSH public key text of the trusted server certificate record.
        /// </summary>
        public string GetKeyCertificateSshPublicKey()
        {
            return context.Target.GetTrustedServerCertificate().GetSshPublicKey() as string;
        }

        public string GetKeyCertificateSerialNumber()
        {
            return context.Target.GetTrustedServerCertificate().GetSerialNumber() as string;
        }

        public string GetKeyCertificateText()
        {
            return context.Target.GetTrustedServerCertificate().GetTextData() as string;
        }

        /// <summary>
        /// Reports whether the trusted server certificate record holds a private key.
        /// </summary>
        public bool GetKeyCertificateHasPrivateKey()
        {
            return context.Target.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetKeyCertificateKeyContainer()
        {
            return context.Target.GetTrustedServerCertificate().GetKeyContainer() as string;
        }

        public string GetKeyCertificateCharData()
        {
            return context.Target.GetTrustedServerCertificate().GetCharData() as string;
        }

        public string GetKeyCertificateKeyAlgorithm()
        {
            return context.Target.GetTrustedServerCertificate().GetKeyAlgorithmName() as string;
        }

        /// <summary>
        /// Sets the key algorithm name on the existing trusted record.
        /// </summary>
        public void SetKeyCertificateKeyAlgorithm(string algorithm)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetKeyAlgorithm(algorithm);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Version number of the trusted server certificate.
        /// </summary>
        public int GetKeyCertificateVersion()
        {
            return context.Target.GetTrustedServerCertificate().GetVersion();
        }

        public string GetKeyCertificateFriendlyName()
        {
            return context.Target.GetTrustedServerCertificate().GetFriendlyName() as string;
        }

        public string GetKeyCertificateSubjectSummary()
        {
            return context.Target.GetTrustedServerCertificate().GetSubjectSummary() as string;
        }

        /// <summary>
        /// Store bytes of the trusted record, or null if GetStoreBytes does not return a byte
        /// array.
        /// </summary>
        public byte[] GetKeyStore()
        {
            return context.Target.GetTrustedServerCertificate().GetStoreBytes() as byte[];
        }

        /// <summary>
        /// Replaces the store data of the existing record. A non-null array goes through
        /// SinkBase.CloneObject first.
        /// </summary>
        public void SetKeyStore(byte[] store)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetStoreData((byte[])((store != null) ? SinkBase.CloneObject(store, 913, 'Μ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Only the slice taken from buffer by offset and length is stored.
        /// </summary>
        public void SetKeyStore(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The store text is turned into bytes by EncodingHelper.EncodeDefault before being stored.
        /// </summary>
        public void SetKeyStore(string store)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The store path is read through GetDotNetLabelText, while SetKeyStorePath writes it
        /// through SetStorePath.
        /// </summary>
        public string GetKeyStorePath()
        {
            return context.Target.GetTrustedServerCertificate().GetDotNetLabelText() as string;
        }

        public void SetKeyStorePath(string path)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetStorePath(path);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Raw store type code. GetKeyStoreType names the codes 0 to 17 and rejects the rest.
        /// </summary>
        public int GetKeyStoreTypeCode()
        {
            return context.Target.GetTrustedServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Maps the store type code to its name, from 0 USER up to 17 XMLBLOB. For example, 2
        /// returns "PFXFILE" and 10 returns "SSHPUBLIC_KEY_BLOB".
        /// </summary>
        public string GetKeyStoreType()
        {
            try
            {
                int code = this.GetKeyStoreTypeCode();
                switch (code)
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
                        // A code outside 0 to 17 throws here and is caught below as a
                        // ConnectionException, so the caller receives a ClientException.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 811, 843));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Stores any integer as the store type without checking it here.
        /// </summary>
        public void SetKeyStoreTypeCode(int type)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetStoreType(type);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Parses a store type name through the shared dictionary and stores the code. For example,
        /// "PEMKEY_FILE" maps to 6 and calls SetKeyStoreTypeCode(6).
        /// </summary>
        public void SetKeyStoreType(string type)
        {
            try
            {
                bool flag = type == null;
                if (flag)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // EnumParser.TrimText is called with its own pair of extra arguments; its result
                // must be a string for the lookup to run.
                object head = EnumParser.TrimText(type, 349, 340);
                bool flag2 = head is string;
                if (flag2)
                {
                    // Built on first use and then kept for the life of the process in the static
                    // LookupTables class.
                    bool flag3 = LookupTables.LookupTable040 == null;
                    if (flag3)
                    {
                        // These 18 entries match the switch in GetKeyStoreType and the two sibling
                        // tables used for the client and server stores. The default comparer makes
                        // the match case-sensitive.
                        LookupTables.LookupTable040 = new Dictionary<string, int>(18)
                        {
                            {
                                "USER",
                                0
                            },
                            {
                                "MACHINE",
                                1
                            },
                            {
                                "PFXFILE",
                                2
                            },
                            {
                                "PFXBLOB",
                                3
                            },
                            {
                                "JKSFILE",
                                4
                            },
                            {
                                "JKSBLOB",
                                5
                            },
                            {
                                "PEMKEY_FILE",
                                6
                            },
                            {
                                "PEMKEY_BLOB",
                                7
                            },
                            {
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            {
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            {
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            {
                                "P7BFILE",
                                11
                            },
                            {
                                "P7BBLOB",
                                12
                            },
                            {
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            {
                                "PPKFILE",
                                14
                            },
                            {
                                "PPKBLOB",
                                15
                            },
                            {
                                "XMLFILE",
                                16
                            },
                            {
                                "XMLBLOB",
                                17
                            }
                        };
                    }
                    int code;
                    // An unknown name makes TryGetValue return false, and control goes to the
                    // invalid-value throw.
                    bool flag4 = LookupTables.LookupTable040.TryGetValue(head as string, out code);
                    if (flag4)
                    {
                        // Each case passes on the number it matched, so the switch changes nothing
                        // unless a table entry has no case.
                        switch (code)
                        {
                            case 0:
                                this.SetKeyStoreTypeCode(0);
                                return;
                            case 1:
                                this.SetKeyStoreTypeCode(1);
                                return;
                            case 2:
                                this.SetKeyStoreTypeCode(2);
                                return;
                            case 3:
                                this.SetKeyStoreTypeCode(3);
                                return;
                            case 4:
                                this.SetKeyStoreTypeCode(4);
                                return;
                            case 5:
                                this.SetKeyStoreTypeCode(5);
                                return;
                            case 6:
                                this.SetKeyStoreTypeCode(6);
                                return;
                            case 7:
                                this.SetKeyStoreTypeCode(7);
                                return;
                            case 8:
                                this.SetKeyStoreTypeCode(8);
                                return;
                            case 9:
                                this.SetKeyStoreTypeCode(9);
                                return;
                            case 10:
                                this.SetKeyStoreTypeCode(10);
                                return;
                            case 11:
                                this.SetKeyStoreTypeCode(11);
                                return;
                            case 12:
                                this.SetKeyStoreTypeCode(12);
                                return;
                            case 13:
                                this.SetKeyStoreTypeCode(13);
                                return;
                            case 14:
                                this.SetKeyStoreTypeCode(14);
                                return;
                            case 15:
                                this.SetKeyStoreTypeCode(15);
                                return;
                            case 16:
                                this.SetKeyStoreTypeCode(16);
                                return;
                            case 17:
                                this.SetKeyStoreTypeCode(17);
                                return;
                        }
                    }
                }
                // Rejected names, including names with no case in the switch, end up here and are
                // wrapped into a ClientException by the catch.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", type, "' is invalid.", 'Q', 'Z'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Subject name of the trusted server certificate.
        /// </summary>
        public string GetKeyCertificateSubject()
        {
            return context.Target.GetTrustedServerCertificate().GetSubjectName() as string;
        }

        /// <summary>
        /// Loads the existing trusted record by subject name instead of installing a new record.
        /// </summary>
        public void SetKeyCertificateSubject(string subject)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Subject alternative names of the trusted server certificate, as text.
        /// </summary>
        public string GetKeyCertificateSubjectAltNames()
        {
            return context.Target.GetTrustedServerCertificate().GetSubjectAltNameText() as string;
        }

        /// <summary>
        /// Thumbprint text of the trusted server certificate.
        /// </summary>
        public string GetKeyCertificateThumbprint()
        {
            return context.Target.GetTrustedServerCertificate().GetThumbprintText() as string;
        }

        /// <summary>
        /// Issuer text of the trusted server certificate.
        /// </summary>
        public string GetKeyCertificateIssuer()
        {
            return context.Target.GetTrustedServerCertificate().GetIssuerText() as string;
        }

        /// <summary>
        /// Key usage as text. GetKeyCertificateUsageFlags returns the same setting as an integer.
        /// </summary>
        public string GetKeyCertificateUsage()
        {
            return context.Target.GetTrustedServerCertificate().GetKeyUsageText() as string;
        }

        /// <summary>
        /// Sets the key usage text on the existing trusted record.
        /// </summary>
        public void SetKeyCertificateUsage(string usage)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetKeyUsageText(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Key usage as an integer, read from the same record as the text form.
        /// </summary>
        public int GetKeyCertificateUsageFlags()
        {
            return context.Target.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the flags on the existing record without checking them here.
        /// </summary>
        public void SetKeyCertificateUsageFlags(int flags)
        {
            try
            {
                context.Target.GetTrustedServerCertificate().SetKeyUsageFlags(flags);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Private key name of the trusted server certificate.
        /// </summary>
        public string GetKeyCertificatePrivateKeyName()
        {
            return context.Target.GetTrustedServerCertificate().GetPrivateKeyName() as string;
        }

        /// <summary>
        /// Installs an empty CertificateRecord as the SSL client certificate. The ClientCertificate
        /// and ClientStore getters then read that empty record.
        /// </summary>
        public void ResetClientCertificate()
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Builds a new record from encoded text and installs it as the SSL client certificate,
        /// replacing the old record.
        /// </summary>
        public void SetClientCertificate(string encoded)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// A non-null array goes through SinkBase.CloneObject before the record is built; null
        /// stays null.
        /// </summary>
        public void SetClientCertificate(byte[] encoded)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord((byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 401, 'Ɯ') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Builds the client record from store type code, store string, password and subject. The
        /// type codes are the ones named in SetClientStoreType.
        /// </summary>
        public void SetClientCertificate(int storeType, string store, string password, string subject)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Store given as text and certificate data given as bytes. Only the byte array goes
        /// through SinkBase.CloneObject.
        /// </summary>
        public void SetClientCertificate(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord(storeType, store, password, (byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 100, 'i') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Store given as bytes, selected by subject. The store array goes through
        /// SinkBase.CloneObject when it is not null.
        /// </summary>
        public void SetClientCertificate(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])((store != null) ? SinkBase.CloneObject(store, 439, 'ƺ') : null), password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Store and data arrays each go through SinkBase.CloneObject separately and only when they
        /// are not null.
        /// </summary>
        public void SetClientCertificate(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                context.Target.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])((store != null) ? SinkBase.CloneObject(store, 616, 'ɥ') : null), password, (byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 376, 'ŵ') : null)));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The ClientCertificate getters call GetSslClientCertificate on every access and reflect
        /// the record installed last.
        /// </summary>
        public string GetClientCertificateValidFrom()
        {
            return context.Target.GetSslClientCertificate().GetValidFromText() as string;
        }

        /// <summary>
        /// Export data of the SSL client certificate, or null if it is not a byte array.
        /// </summary>
        public byte[] GetClientCertificateEncoded()
        {
            return context.Target.GetSslClientCertificate().GetExportData() as byte[];
        }

        /// <summary>
        /// Loads data into the client record already installed, after SinkBase.CloneObject on a
        /// non-null array.
        /// </summary>
        public void SetClientCertificateEncoded(byte[] encoded)
        {
            try
            {
                context.Target.GetSslClientCertificate().LoadFromData((byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 157, '\u0090') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Loads only the part of buffer given by offset and length, taken out by
        /// EncodingHelper.SliceBytes.
        /// </summary>
        public void SetClientCertificateEncoded(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Text is turned into bytes by EncodingHelper.EncodeDefault before loading into the client
        /// record.
        /// </summary>
        public void SetClientCertificateEncoded(string encoded)
        {
            try
            {
                context.Target.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Valid-to text of the SSL client certificate.
        /// </summary>
        public string GetClientCertificateValidTo()
        {
            return context.Target.GetSslClientCertificate().GetValidToText() as string;
        }

        public string GetClientCertificateExtendedKeyUsage()
        {
            return context.Target.GetSslClientCertificate().GetEnhancedKeyUsage() as string;
        }

        /// <summary>
        /// Sets the enhanced key usage on the existing client record.
        /// </summary>
        public void SetClientCertificateExtendedKeyUsage(string usage)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetEnhancedKeyUsage(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetClientCertificateSshPublicKey()
        {
            return context.Target.GetSslClientCertificate().GetSshPublicKey() as string;
        }

        public string GetClientCertificateSerialNumber()
        {
            return context.Target.GetSslClientCertificate().GetSerialNumber() as string;
        }

        public string GetClientCertificateText()
        {
            return context.Target.GetSslClientCertificate().GetTextData() as string;
        }

        /// <summary>
        /// Reports whether the SSL client certificate record holds a private key.
        /// </summary>
        public bool GetClientCertificateHasPrivateKey()
        {
            return context.Target.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetClientCertificateKeyContainer()
        {
            return context.Target.GetSslClientCertificate().GetKeyContainer() as string;
        }

        public string GetClientCertificateCharData()
        {
            return context.Target.GetSslClientCertificate().GetCharData() as string;
        }

        public string GetClientCertificateKeyAlgorithm()
        {
            return context.Target.GetSslClientCertificate().GetKeyAlgorithmName() as string;
        }

        /// <summary>
        /// Sets the key algorithm name on the existing client record.
        /// </summary>
        public void SetClientCertificateKeyAlgorithm(string algorithm)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetKeyAlgorithm(algorithm);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public int GetClientCertificateVersion()
        {
            return context.Target.GetSslClientCertificate().GetVersion();
        }

        public string GetClientCertificateFriendlyName()
        {
            return context.Target.GetSslClientCertificate().GetFriendlyName() as string;
        }

        public string GetClientCertificateSubjectSummary()
        {
            return context.Target.GetSslClientCertificate().GetSubjectSummary() as string;
        }

        /// <summary>
        /// Store bytes of the SSL client certificate record.
        /// </summary>
        public byte[] GetClientStore()
        {
            return context.Target.GetSslClientCertificate().GetStoreBytes() as byte[];
        }

        /// <summary>
        /// Replaces the client record's store data. A non-null array goes through
        /// SinkBase.CloneObject first.
        /// </summary>
        public void SetClientStore(byte[] store)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetStoreData((byte[])((store != null) ? SinkBase.CloneObject(store, 869, 'ͨ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Stores only the slice of buffer given by offset and length.
        /// </summary>
        public void SetClientStore(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Store text is turned into bytes by EncodingHelper.EncodeDefault before storing.
        /// </summary>
        public void SetClientStore(string store)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Like the trusted-certificate path, this reads GetDotNetLabelText and the setter writes
        /// SetStorePath.
        /// </summary>
        public string GetClientStorePath()
        {
            return context.Target.GetSslClientCertificate().GetDotNetLabelText() as string;
        }

        public void SetClientStorePath(string path)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetStorePath(path);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Raw store type code of the client record.
        /// </summary>
        public int GetClientStoreTypeCode()
        {
            return context.Target.GetSslClientCertificate().GetStoreType();
        }

        /// <summary>
        /// Uses the same 0 to 17 name list as GetKeyStoreType. For example, 14 returns "PPKFILE",
        /// and 18 throws and is wrapped into a ClientException.
        /// </summary>
        public string GetClientStoreType()
        {
            try
            {
                int code = this.GetClientStoreTypeCode();
                switch (code)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 98, 2));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Stores any integer as the client store type without checking it here.
        /// </summary>
        public void SetClientStoreTypeCode(int type)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetStoreType(type);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Parses a client store type name through its own dictionary. For example, "XMLBLOB" gives
        /// 17 and calls SetClientStoreTypeCode(17).
        /// </summary>
        public void SetClientStoreType(string type)
        {
            try
            {
                bool flag = type == null;
                if (flag)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The TrimText result must be a string; anything else goes straight to the
                // invalid-value throw.
                object head = EnumParser.TrimText(type, 927, 918);
                bool flag2 = head is string;
                if (flag2)
                {
                    bool flag3 = LookupTables.LookupTable041 == null;
                    if (flag3)
                    {
                        // A separate table with the same 18 entries as the trusted-certificate and
                        // server tables. All must stay identical to the name switches so that
                        // names read out can be set back.
                        LookupTables.LookupTable041 = new Dictionary<string, int>(18)
                        {
                            {
                                "USER",
                                0
                            },
                            {
                                "MACHINE",
                                1
                            },
                            {
                                "PFXFILE",
                                2
                            },
                            {
                                "PFXBLOB",
                                3
                            },
                            {
                                "JKSFILE",
                                4
                            },
                            {
                                "JKSBLOB",
                                5
                            },
                            {
                                "PEMKEY_FILE",
                                6
                            },
                            {
                                "PEMKEY_BLOB",
                                7
                            },
                            {
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            {
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            {
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            {
                                "P7BFILE",
                                11
                            },
                            {
                                "P7BBLOB",
                                12
                            },
                            {
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            {
                                "PPKFILE",
                                14
                            },
                            {
                                "PPKBLOB",
                                15
                            },
                            {
                                "XMLFILE",
                                16
                            },
                            {
                                "XMLBLOB",
                                17
                            }
                        };
                    }
                    int code;
                    // A case-sensitive, exact lookup; unknown names fall through to the throw.
                    bool flag4 = LookupTables.LookupTable041.TryGetValue(head as string, out code);
                    if (flag4)
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetClientStoreTypeCode(0);
                                return;
                            case 1:
                                this.SetClientStoreTypeCode(1);
                                return;
                            case 2:
                                this.SetClientStoreTypeCode(2);
                                return;
                            case 3:
                                this.SetClientStoreTypeCode(3);
                                return;
                            case 4:
                                this.SetClientStoreTypeCode(4);
                                return;
                            case 5:
                                this.SetClientStoreTypeCode(5);
                                return;
                            case 6:
                                this.SetClientStoreTypeCode(6);
                                return;
                            case 7:
                                this.SetClientStoreTypeCode(7);
                                return;
                            case 8:
                                this.SetClientStoreTypeCode(8);
                                return;
                            case 9:
                                this.SetClientStoreTypeCode(9);
                                return;
                            case 10:
                                this.SetClientStoreTypeCode(10);
                                return;
                            case 11:
                                this.SetClientStoreTypeCode(11);
                                return;
                            case 12:
                                this.SetClientStoreTypeCode(12);
                                return;
                            case 13:
                                this.SetClientStoreTypeCode(13);
                                return;
                            case 14:
                                this.SetClientStoreTypeCode(14);
                                return;
                            case 15:
                                this.SetClientStoreTypeCode(15);
                                return;
                            case 16:
                                this.SetClientStoreTypeCode(16);
                                return;
                            case 17:
                                this.SetClientStoreTypeCode(17);
                                return;
                        }
                    }
                }
                // The message quotes the caller's original string and is formatted by
                // TransferPump.FormatMessage.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", type, "' is invalid.", '9', '2'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Subject name of the SSL client certificate.
        /// </summary>
        public string GetClientCertificateSubject()
        {
            return context.Target.GetSslClientCertificate().GetSubjectName() as string;
        }

        /// <summary>
        /// Loads the existing client record by subject instead of replacing the record.
        /// </summary>
        public void SetClientCertificateSubject(string subject)
        {
            try
            {
                context.Target.GetSslClientCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetClientCertificateSubjectAltNames()
        {
            return context.Target.GetSslClientCertificate().GetSubjectAltNameText() as string;
        }

        public string GetClientCertificateThumbprint()
        {
            return context.Target.GetSslClientCertificate().GetThumbprintText() as string;
        }

        public string GetClientCertificateIssuer()
        {
            return context.Target.GetSslClientCertificate().GetIssuerText() as string;
        }

        /// <summary>
        /// Key usage of the client certificate as text. The flags getter returns the same setting
        /// as an integer.
        /// </summary>
        public string GetClientCertificateUsage()
        {
            return context.Target.GetSslClientCertificate().GetKeyUsageText() as string;
        }

        public void SetClientCertificateUsage(string usage)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetKeyUsageText(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        public int GetClientCertificateUsageFlags()
        {
            return context.Target.GetSslClientCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the flags on the existing client record without checking them here.
        /// </summary>
        public void SetClientCertificateUsageFlags(int flags)
        {
            try
            {
                context.Target.GetSslClientCertificate().SetKeyUsageFlags(flags);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetClientCertificatePrivateKeyName()
        {
            return context.Target.GetSslClientCertificate().GetPrivateKeyName() as string;
        }

        /// <summary>
        /// The ServerCertificate and ServerStore members work on the record that GetPeerCertificate
        /// returns. Unlike the other two certificate groups, this group has no Reset or
        /// whole-record setter, so it only changes the record that is already there.
        /// </summary>
        public string GetServerCertificateValidFrom()
        {
            return context.Target.GetPeerCertificate().GetValidFromText() as string;
        }

        /// <summary>
        /// Export data of the peer certificate, or null if it is not a byte array.
        /// </summary>
        public byte[] GetServerCertificateEncoded()
        {
            return context.Target.GetPeerCertificate().GetExportData() as byte[];
        }

        /// <summary>
        /// Loads data into the peer record in place. A non-null array goes through
        /// SinkBase.CloneObject first.
        /// </summary>
        public void SetServerCertificateEncoded(byte[] encoded)
        {
            try
            {
                context.Target.GetPeerCertificate().LoadFromData((byte[])((encoded != null) ? SinkBase.CloneObject(encoded, 115, '~') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Loads only the part of buffer given by offset and length.
        /// </summary>
        public void SetServerCertificateEncoded(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Text is turned into bytes by EncodingHelper.EncodeDefault before loading into the peer
        /// record.
        /// </summary>
        public void SetServerCertificateEncoded(string encoded)
        {
            try
            {
                context.Target.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetServerCertificateValidTo()
        {
            return context.Target.GetPeerCertificate().GetValidToText() as string;
        }

        public string GetServerCertificateExtendedKeyUsage()
        {
            return context.Target.GetPeerCertificate().GetEnhancedKeyUsage() as string;
        }

        public void SetServerCertificateExtendedKeyUsage(string usage)
        {
            try
            {
                context.Target.GetPeerCertificate().SetEnhancedKeyUsage(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetServerCertificateSshPublicKey()
        {
            return context.Target.GetPeerCertificate().GetSshPublicKey() as string;
        }

        public string GetServerCertificateSerialNumber()
        {
            return context.Target.GetPeerCertificate().GetSerialNumber() as string;
        }

        public string GetServerCertificateText()
        {
            return context.Target.GetPeerCertificate().GetTextData() as string;
        }

        /// <summary>
        /// Reports whether the peer certificate record holds a private key.
        /// </summary>
        public bool GetServerCertificateHasPrivateKey()
        {
            return context.Target.GetPeerCertificate().HasPrivateKey();
        }

        public string GetServerCertificateKeyContainer()
        {
            return context.Target.GetPeerCertificate().GetKeyContainer() as string;
        }

        public string GetServerCertificateCharData()
        {
            return context.Target.GetPeerCertificate().GetCharData() as string;
        }

        public string GetServerCertificateKeyAlgorithm()
        {
            return context.Target.GetPeerCertificate().GetKeyAlgorithmName() as string;
        }

        public void SetServerCertificateKeyAlgorithm(string algorithm)
        {
            try
            {
                context.Target.GetPeerCertificate().SetKeyAlgorithm(algorithm);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public int GetServerCertificateVersion()
        {
            return context.Target.GetPeerCertificate().GetVersion();
        }

        public string GetServerCertificateFriendlyName()
        {
            return context.Target.GetPeerCertificate().GetFriendlyName() as string;
        }

        public string GetServerCertificateSubjectSummary()
        {
            return context.Target.GetPeerCertificate().GetSubjectSummary() as string;
        }

        /// <summary>
        /// Store bytes of the peer certificate record.
        /// </summary>
        public byte[] GetServerStore()
        {
            return context.Target.GetPeerCertificate().GetStoreBytes() as byte[];
        }

        /// <summary>
        /// Replaces the peer record's store data after SinkBase.CloneObject on a non-null array.
        /// </summary>
        public void SetServerStore(byte[] store)
        {
            try
            {
                context.Target.GetPeerCertificate().SetStoreData((byte[])((store != null) ? SinkBase.CloneObject(store, 1017, 'ϴ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public void SetServerStore(byte[] buffer, int offset, int length)
        {
            try
            {
                context.Target.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        public void SetServerStore(string store)
        {
            try
            {
                context.Target.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Store path of the peer record, read through GetDotNetLabelText.
        /// </summary>
        public string GetServerStorePath()
        {
            return context.Target.GetPeerCertificate().GetDotNetLabelText() as string;
        }

        public void SetServerStorePath(string path)
        {
            try
            {
                context.Target.GetPeerCertificate().SetStorePath(path);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Raw store type code of the peer record.
        /// </summary>
        public int GetServerStoreTypeCode()
        {
            return context.Target.GetPeerCertificate().GetStoreType();
        }

        /// <summary>
        /// Same 0 to 17 name list as the other two store type getters. For example, 0 returns
        /// "USER" and 1 returns "MACHINE".
        /// </summary>
        public string GetServerStoreType()
        {
            try
            {
                int code = this.GetServerStoreTypeCode();
                switch (code)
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
                        // Out-of-range codes throw here and reach the caller as a ClientException.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 688, 720));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        public void SetServerStoreTypeCode(int type)
        {
            try
            {
                context.Target.GetPeerCertificate().SetStoreType(type);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Parses a server store type name. For example, "P7BBLOB" gives 12 and calls
        /// SetServerStoreTypeCode(12).
        /// </summary>
        public void SetServerStoreType(string type)
        {
            try
            {
                bool flag = type == null;
                if (flag)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // EnumParser.TrimText runs with its own extra arguments; a non-string result skips
                // the lookup.
                object head = EnumParser.TrimText(type, 498, 507);
                bool flag2 = head is string;
                if (flag2)
                {
                    bool flag3 = LookupTables.LookupTable042 == null;
                    if (flag3)
                    {
                        // The third copy of the 18-entry store type table, built on first use and
                        // shared through LookupTables.
                        LookupTables.LookupTable042 = new Dictionary<string, int>(18)
                        {
                            {
                                "USER",
                                0
                            },
                            {
                                "MACHINE",
                                1
                            },
                            {
                                "PFXFILE",
                                2
                            },
                            {
                                "PFXBLOB",
                                3
                            },
                            {
                                "JKSFILE",
                                4
                            },
                            {
                                "JKSBLOB",
                                5
                            },
                            {
                                "PEMKEY_FILE",
                                6
                            },
                            {
                                "PEMKEY_BLOB",
                                7
                            },
                            {
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            {
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            {
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            {
                                "P7BFILE",
                                11
                            },
                            {
                                "P7BBLOB",
                                12
                            },
                            {
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            {
                                "PPKFILE",
                                14
                            },
                            {
                                "PPKBLOB",
                                15
                            },
                            {
                                "XMLFILE",
                                16
                            },
                            {
                                "XMLBLOB",
                                17
                            }
                        };
                    }
                    int code;
                    // Exact, case-sensitive lookup; an unknown name leads to the throw below.
                    bool flag4 = LookupTables.LookupTable042.TryGetValue(head as string, out code);
                    if (flag4)
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetServerStoreTypeCode(0);
                                return;
                            case 1:
                                this.SetServerStoreTypeCode(1);
                                return;
                            case 2:
                                this.SetServerStoreTypeCode(2);
                                return;
                            case 3:
                                this.SetServerStoreTypeCode(3);
                                return;
                            case 4:
                                this.SetServerStoreTypeCode(4);
                                return;
                            case 5:
                                this.SetServerStoreTypeCode(5);
                                return;
                            case 6:
                                this.SetServerStoreTypeCode(6);
                                return;
                            case 7:
                                this.SetServerStoreTypeCode(7);
                                return;
                            case 8:
                                this.SetServerStoreTypeCode(8);
                                return;
                            case 9:
                                this.SetServerStoreTypeCode(9);
                                return;
                            case 10:
                                this.SetServerStoreTypeCode(10);
                                return;
                            case 11:
                                this.SetServerStoreTypeCode(11);
                                return;
                            case 12:
                                this.SetServerStoreTypeCode(12);
                                return;
                            case 13:
                                this.SetServerStoreTypeCode(13);
                                return;
                            case 14:
                                this.SetServerStoreTypeCode(14);
                                return;
                            case 15:
                                this.SetServerStoreTypeCode(15);
                                return;
                            case 16:
                                this.SetServerStoreTypeCode(16);
                                return;
                            case 17:
                                this.SetServerStoreTypeCode(17);
                                return;
                        }
                    }
                }
                // The invalid-value message quotes the input as given and is wrapped into a
                // ClientException below.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", type, "' is invalid.", '\u008F', '\u0084'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        public string GetServerCertificateSubject()
        {
            return context.Target.GetPeerCertificate().GetSubjectName() as string;
        }

        /// <summary>
        /// Loads the peer record by subject name.
        /// </summary>
        public void SetServerCertificateSubject(string subject)
        {
            try
            {
                context.Target.GetPeerCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetServerCertificateSubjectAltNames()
        {
            return context.Target.GetPeerCertificate().GetSubjectAltNameText() as string;
        }

        public string GetServerCertificateThumbprint()
        {
            return context.Target.GetPeerCertificate().GetThumbprintText() as string;
        }

        public string GetServerCertificateIssuer()
        {
            return context.Target.GetPeerCertificate().GetIssuerText() as string;
        }

        public string GetServerCertificateUsage()
        {
            return context.Target.GetPeerCertificate().GetKeyUsageText() as string;
        }

        public void SetServerCertificateUsage(string usage)
        {
            try
            {
                context.Target.GetPeerCertificate().SetKeyUsageText(usage);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public int GetServerCertificateUsageFlags()
        {
            return context.Target.GetPeerCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores key usage flags on the peer record without checking them here.
        /// </summary>
        public void SetServerCertificateUsageFlags(int flags)
        {
            try
            {
                context.Target.GetPeerCertificate().SetKeyUsageFlags(flags);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        public string GetServerCertificatePrivateKeyName()
        {
            return context.Target.GetPeerCertificate().GetPrivateKeyName() as string;
        }

        /// <summary>
        /// The status text is read from the client's GetStatusLine.
        /// </summary>
        public string GetStatusText()
        {
            return context.Target.GetStatusLine() as string;
        }

        /// <summary>
        /// The constructor starts this at 60.
        /// </summary>
        public int GetTimeout()
        {
            return context.Target.GetTimeoutSetting();
        }

        /// <summary>
        /// Passes the value straight to the client; no range is enforced here.
        /// </summary>
        public void SetTimeout(int seconds)
        {
            try
            {
                context.Target.SetTimeoutSetting(seconds);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The visibility timeout is read from the client's GetPath, while the setter writes it
        /// through SetVisibilityTimeout.
        /// </summary>
        public int GetVisibilityTimeout()
        {
            return context.Target.GetPath();
        }

        /// <summary>
        /// The constructor starts this at -1; other values go straight to the client.
        /// </summary>
        public void SetVisibilityTimeout(int timeout)
        {
            try
            {
                context.Target.SetVisibilityTimeout(timeout);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// The queue operations share one shape: call the client, convert its result to string, and
        /// wrap a ConnectionException. Here "as string" turns a non-string result into null.
        /// </summary>
        public string AddPermission(string queue, string label, string account, string action)
        {
            string result;
            try
            {
                result = (context.Target.AddPermission(queue, label, account, action) as string);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
            return result;
        }

        /// <summary>
        /// Takes a receipt handle as returned by GetMessageReceiptHandle. The (string) cast throws
        /// InvalidCastException on a non-string result, which is not wrapped into a
        /// ClientException.
        /// </summary>
        public string ChangeMessageVisibility(string queue, string receiptHandle, int timeout)
        {
            string result;
            try
            {
                result = (string)context.Target.ChangeMessageVisibility(queue, receiptHandle, timeout);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
            return result;
        }

        /// <summary>
        /// Passes the queue to the client's b member and casts its result to string.
        /// </summary>
        public string CheckQueue(string queue)
        {
            string result;
            try
            {
                result = (string)context.Target.b(queue);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// Sends the body to the queue and returns the client's result as a string, or null if it
        /// is not a string.
        /// </summary>
        public string SendMessage(string queue, string body)
        {
            string result;
            try
            {
                result = (context.Target.SendMessage(queue, body) as string);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// Creates a queue by name and returns the client's result through a direct string cast.
        /// </summary>
        public string CreateQueue(string name)
        {
            string result;
            try
            {
                result = (string)context.Target.CreateQueue(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes one received message, identified by the receipt handle from the message list.
        /// Nothing is returned.
        /// </summary>
        public void DeleteMessage(string queue, string receiptHandle)
        {
            try
            {
                context.Target.DeleteMessage(queue, receiptHandle);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Deletes the named queue through the client. Nothing is returned.
        /// </summary>
        public void DeleteQueue(string queue)
        {
            try
            {
                context.Target.DeleteQueue(queue);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Lets the client run its pending event processing. Callbacks raised during it come back
        /// through the IFileTransferEvents members below.
        /// </summary>
        public void DoEvents()
        {
            try
            {
                context.Target.ProcessEvents();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Requests queue attributes. The returned text is passed back, and the attribute list read
        /// by GetAttributeCount is the client's GetRegion list.
        /// </summary>
        public string GetQueueAttributes(string queue)
        {
            string result;
            try
            {
                result = (context.Target.GetQueueAttributes(queue) as string);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// Looks up a queue by name through the client's GetQueueUrl and returns the result through
        /// a direct string cast.
        /// </summary>
        public string LookupQueue(string name)
        {
            string result;
            try
            {
                result = (string)context.Target.GetQueueUrl(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
            return result;
        }

        /// <summary>
        /// Asks the client to interrupt. Any ConnectionException from that call is wrapped like the
        /// others.
        /// </summary>
        public void Interrupt()
        {
            try
            {
                context.Target.Interrupt();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Receives from the queue. Results are read afterwards through GetMessageCount and the
        /// indexed message getters, not from a return value.
        /// </summary>
        public void ReceiveMessage(string queue)
        {
            try
            {
                context.Target.ReceiveMessage(queue);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Calls the client's GetUrl and discards its return value, so queue results must be read
        /// from the client afterwards.
        /// </summary>
        public void ListQueues()
        {
            try
            {
                context.Target.GetUrl();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Removes the permission with the given label and returns the client's result as a string,
        /// or null.
        /// </summary>
        public string RemovePermission(string queue, string label)
        {
            string result;
            try
            {
                result = (context.Target.RemovePermission(queue, label) as string);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// Calls the client's GetAccessKeyId and discards the value; only a ConnectionException
        /// from that call has any effect, and it is wrapped.
        /// </summary>
        public void Reset()
        {
            try
            {
                context.Target.GetAccessKeyId();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
        }

        /// <summary>
        /// Runs the client's CheckInterrupted, and a ConnectionException from it reaches the caller
        /// as a ClientException.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                context.Target.CheckInterrupted();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException((ConnectionException)ex);
            }
        }

        /// <summary>
        /// Passes queue, name and value to the client's ProcessRequest and returns its result as a
        /// string, or null.
        /// </summary>
        public string ProcessRequest(string queue, string name, string value)
        {
            string result;
            try
            {
                result = (context.Target.ProcessRequest(queue, name, value) as string);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// Adds a string parameter through the client's AddStringParam and returns the result
        /// through a direct string cast.
        /// </summary>
        public string AddParameter(string queue, string name, string value)
        {
            string result;
            try
            {
                result = (string)context.Target.AddStringParam(queue, name, value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex as ConnectionException);
            }
            return result;
        }

        /// <summary>
        /// The short-named event methods share one pattern: when a listener is set the call is
        /// passed on unchanged, otherwise it is dropped. This one receives OnStatus and calls
        /// OnWriteMessage.
        /// </summary>
        public virtual void ux(int code, string message)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnWriteMessage(code, message);
            }
        }

        /// <summary>
        /// Receives OnError from the client and passes it to the listener's OnReadMessage. The
        /// callback names on the two sides differ, so follow the mapping rather than the names.
        /// </summary>
        public virtual void uR(int code, string message)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnReadMessage(code, message);
            }
        }

        /// <summary>
        /// Receives OnStarted and passes the value to OnStatusCode.
        /// </summary>
        public virtual void OC(int code)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnStatusCode(code);
            }
        }

        /// <summary>
        /// Receives OnWarning and passes it to OnAlertMessage.
        /// </summary>
        public virtual void uV(int code, string message)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnAlertMessage(code, message);
            }
        }

        /// <summary>
        /// Receives OnHeader name and value pairs and passes them to OnCertificateInfo.
        /// </summary>
        public virtual void uf(string name, string value)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnCertificateInfo(name, value);
            }
        }

        /// <summary>
        /// Receives OnDetails with four strings and passes them, in the same order, to
        /// OnHandshakeDetails.
        /// </summary>
        public virtual void e(string version, string cipher, string hash, string keyExchange)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnHandshakeDetails(version, cipher, hash, keyExchange);
            }
        }

        /// <summary>
        /// Receives OnPair and passes it to OnHostResolved.
        /// </summary>
        public virtual void uZ(string host, string address)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnHostResolved(host, address);
            }
        }

        /// <summary>
        /// Receives OnBinaryData. The bool array is passed by reference, so values the listener
        /// writes into it are visible to the code that raised the event; with no listener the array
        /// is left as it was.
        /// </summary>
        public virtual void t(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnTokenReceived(certificate, subject, issuer, status, accept);
            }
        }

        /// <summary>
        /// Receives OnMessage text and passes it to OnErrorText.
        /// </summary>
        public virtual void ON(string message)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnErrorText(message);
            }
        }

        /// <summary>
        /// Receives OnEnded and passes the value to OnErrorCode.
        /// </summary>
        public virtual void Os(int code)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnErrorCode(code);
            }
        }

        /// <summary>
        /// Receives OnLog and passes it to OnPeerInfo, with the integer in the middle position.
        /// </summary>
        public virtual void h(string host, int port, string message)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnPeerInfo(host, port, message);
            }
        }

        /// <summary>
        /// Receives OnDataChunk and passes all four arguments to the listener's OnDataChunk. The
        /// data array is handed on as received.
        /// </summary>
        public virtual void M(int direction, long position, int length, byte[] data)
        {
            bool flag = this.listener != null;
            if (flag)
            {
                this.listener.OnDataChunk(direction, position, length, data);
            }
        }
        /// <summary>
        /// The explicit interface members only route each client callback to its virtual method, so
        /// a subclass can override that method to change handling. For example, OnStatus(200, "ok")
        /// reaches the listener as OnWriteMessage(200, "ok").
        /// </summary>
        void IFileTransferEvents.OnStatus(int code, string message) { ux(code, message); }
        /// <summary>
        /// OnError is routed to uR and from there to the listener's OnReadMessage.
        /// </summary>
        void IFileTransferEvents.OnError(int code, string message) { uR(code, message); }
        /// <summary>
        /// OnHeader goes to uf and then to OnCertificateInfo.
        /// </summary>
        void IFileTransferEvents.OnHeader(string name, string value) { uf(name, value); }
        /// <summary>
        /// The chunk's index, offset, length and data are passed on unchanged through M.
        /// </summary>
        void IFileTransferEvents.OnDataChunk(int index, long offset, int length, byte[] data) { M(index, offset, length, data); }
        /// <summary>
        /// OnWarning goes to uV and then to OnAlertMessage.
        /// </summary>
        void IFileTransferEvents.OnWarning(int code, string message) { uV(code, message); }
        /// <summary>
        /// OnStarted goes to OC and then to OnStatusCode.
        /// </summary>
        void IFileTransferEvents.OnStarted(int value) { OC(value); }
        /// <summary>
        /// OnEnded goes to Os and then to OnErrorCode.
        /// </summary>
        void IFileTransferEvents.OnEnded(int value) { Os(value); }
        /// <summary>
        /// OnLog goes to h, with the code in the port position.
        /// </summary>
        void IFileTransferEvents.OnLog(string name, int code, string message) { h(name, code, message); }
        /// <summary>
        /// OnDetails goes to e, keeping the argument order.
        /// </summary>
        void IFileTransferEvents.OnDetails(string name, string type, string value, string description) { e(name, type, value, description); }
        /// <summary>
        /// OnPair goes to uZ and then to OnHostResolved.
        /// </summary>
        void IFileTransferEvents.OnPair(string name, string value) { uZ(name, value); }
        /// <summary>
        /// OnMessage goes to ON and then to OnErrorText.
        /// </summary>
        void IFileTransferEvents.OnMessage(string text) { ON(text); }
        /// <summary>
        /// OnBinaryData goes to t with the same flags array, so the listener's answer written into
        /// it returns to the caller.
        /// </summary>
        void IFileTransferEvents.OnBinaryData(byte[] data, string name, string type, string description, bool[] flags) { t(data, name, type, description, flags); }
    }
}
