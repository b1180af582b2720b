using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Wraps a single request handle kept in state.Handle. Setters and actions turn any
    /// ConnectionException into a ClientException, while plain getters pass exceptions through
    /// unchanged. Events raised by the handle are forwarded to the listener held in state.Options.
    /// </summary>
    internal class ConnectionSettings10 : IFileStatusReporter, IDisposable
    {
        public const int FirstMode = 0;
        public const int SecondMode = 1;
        public const int ThirdMode = 2;

        private ErrorResponseParser.ConnectionContext state;

        /// <summary>
        /// Builds an instance with no listener, so every Notify method does nothing until
        /// SetListener is called.
        /// </summary>
        public ConnectionSettings10() : this((IBlobCollector)null)
        {
        }

        /// <summary>
        /// The listener may be null, and each Notify method checks for that on every call.
        /// </summary>
        public ConnectionSettings10(IBlobCollector listener)
        {
            state = new ErrorResponseParser.ConnectionContext();
            state.Options = listener;
            // The initial values are applied in this order: access key, domain name, redirect mode
            // 0, the value read back by GetServerName, secret key, then a 60 second timeout. A
            // ConnectionException here is swallowed, so construction never fails for that reason,
            // but any step after the failing one is not applied.
            try
            {
                // The handle receives this instance twice, so callbacks it raises come back to the
                // Notify methods of this class.
                state.Handle = new SdbRequest(this, this);
                state.Handle.SetAccessKeyId("");
                state.Handle.AppendDomainName("");
                state.Handle.SetFollowRedirects(0);
                state.Handle.CountParams("");
                state.Handle.SetSecretKey("");
                // The default timeout is 60, the value returned by GetIdleTimeout until
                // SetIdleTimeout changes it.
                state.Handle.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Disposing a second time does nothing, because Handle is cleared after the first call.
        /// After disposal every other member dereferences a null Handle and throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (state.Handle != null)
            {
                state.Handle.Dispose();
                state.Handle = null;
            }
        }

        /// <summary>
        /// Replaces the listener at any time. Passing null stops all event forwarding.
        /// </summary>
        public void SetListener(IBlobCollector listener)
        {
            state.Options = listener;
        }

        public string GetSessionId()
        {
            return state.Handle.GetAccessKeyId();
        }

        /// <summary>
        /// Writes the same field that GetSessionId reads back.
        /// </summary>
        public void SetHost(string value)
        {
            try
            {
                state.Handle.SetAccessKeyId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The request-item methods below all work on the list returned by SendGetRequest, and
        /// every element of that list is cast to SdbAttribute. Any other object in the list makes
        /// the casts fail with InvalidCastException.
        /// </summary>
        public void RemoveItemAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(state.Handle.SendGetRequest(), index, 'Ğ', 'Ř');
        }

        public void ClearItems()
        {
            ListClearer.ClearList<ArrayList>(state.Handle.SendGetRequest(), '¼', 'ï');
        }

        /// <summary>
        /// The four Add methods differ only in the SdbAttribute constructor used: no arguments, a
        /// name, a name and value, or a name, value and replace flag.
        /// </summary>
        public void AddEntry()
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.SendGetRequest(), new SdbAttribute(), 192, 165);
        }

        public void AddNamedEntry(string name)
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.SendGetRequest(), new SdbAttribute(name), 179, 214);
        }

        public void AddKeyValueEntry(string name, string value)
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.SendGetRequest(), new SdbAttribute(name, value), 976, 949);
        }

        public void AddFlaggedEntry(string name, string value, bool replace)
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.SendGetRequest(), new SdbAttribute(name, value, replace), 207, 170);
        }

        public int GetItemCount()
        {
            return Pop3Connection.CountItems<ArrayList>(state.Handle.SendGetRequest(), 24, 'T');
        }

        /// <summary>
        /// Reads the attribute's name, the same field that SetItemText writes.
        /// </summary>
        public string GetItemText(int index)
        {
            return ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, 'ǽ', 460)).GetName();
        }

        public void SetItemText(int index, string value)
        {
            try
            {
                ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, '\u0382', 947)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads the replace flag that AddFlaggedEntry sets and SetItemFlag changes.
        /// </summary>
        public bool GetItemFlag(int index)
        {
            return ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, '̷', 774)).IsReplace();
        }

        public void SetItemFlag(int index, bool value)
        {
            try
            {
                ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, 'Ȗ', 551)).SetReplace(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads the attribute's value, the same field that SetItemName writes.
        /// </summary>
        public string GetItemName(int index)
        {
            return ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, 'ǡ', 464)).GetValue();
        }

        public void SetItemName(int index, string value)
        {
            try
            {
                ((SdbAttribute)ListItemGetter.GetItem<ArrayList>(state.Handle.SendGetRequest(), index, 'ƃ', 434)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads the domain name that SetSessionToken writes through AppendDomainName.
        /// </summary>
        public string GetSessionToken()
        {
            return state.Handle.GetDomainName();
        }

        public void SetSessionToken(string value)
        {
            try
            {
                state.Handle.AppendDomainName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string[] GetSessionNames()
        {
            return state.Handle.GetValues();
        }

        /// <summary>
        /// Replaces the whole firewall settings object with a new FirewallSettings, so all values
        /// set through the proxy setters below are discarded.
        /// </summary>
        public void ResetSession()
        {
            try
            {
                state.Handle.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The proxy getters and setters below read the current firewall object on every call, so
        /// their values belong to whichever object ResetSession last installed.
        /// </summary>
        public bool GetProxyFlag()
        {
            return state.Handle.GetFirewall().GetFrameworkLabel();
        }

        public void SetProxyFlag(bool value)
        {
            try
            {
                state.Handle.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetProxyType()
        {
            return state.Handle.GetFirewall().GetFirewallType();
        }

        /// <summary>
        /// The names must match the numbers in SetProxyTypeName: NONE 0, TUNNEL 1, SOCKS4 2, SOCKS5
        /// 3. Any other stored number throws, and the exception reaches the caller as a
        /// ClientException.
        /// </summary>
        public string GetProxyTypeName()
        {
            try
            {
                int value = GetProxyType();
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 822, 854));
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
                state.Handle.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// A null value is rejected before trimming with its own message. For a name that does not
        /// match, the message quotes the original value as given, before trimming.
        /// </summary>
        public void SetProxyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // Only the trimmed text is compared, so a value with surrounding whitespace, such
                // as " TUNNEL ", maps to 1.
                string name = EnumParser.TrimText<string>(value, 498, 507);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'α', 'Ό'))
                    {
                        SetProxyType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'ƃ', 'ƾ'))
                    {
                        SetProxyType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 't', 'I'))
                    {
                        SetProxyType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", '͔', 'ͩ'))
                    {
                        SetProxyType(3);
                        return;
                    }
                }
                // This line is reached both when trimming yields null and when no name matches.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyHost()
        {
            return state.Handle.GetFirewall().GetHost();
        }

        public void SetProxyHost(string value)
        {
            try
            {
                state.Handle.GetFirewall().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyUser()
        {
            return state.Handle.GetFirewall().GetPassword();
        }

        public void SetProxyUser(string value)
        {
            try
            {
                state.Handle.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetProxyPort()
        {
            return state.Handle.GetFirewall().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                state.Handle.GetFirewall().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetProxyPassword()
        {
            return state.Handle.GetFirewall().GetUser();
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                state.Handle.GetFirewall().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The firewall type methods are backed by the handle's redirect setting, the same value
        /// the constructor sets to 0.
        /// </summary>
        public int GetFirewallType()
        {
            return state.Handle.GetFollowRedirects();
        }

        /// <summary>
        /// The names must match SetFirewallTypeName: NEVER 0, ALWAYS 1, SAME_SCHEME 2.
        /// </summary>
        public string GetFirewallTypeName()
        {
            try
            {
                int value = GetFirewallType();
                switch (value)
                {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 954, 986));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetFirewallType(int value)
        {
            try
            {
                state.Handle.SetFollowRedirects(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Follows the same null check, trim and match rules as SetProxyTypeName. An unmatched
        /// value is reported with its original, untrimmed text.
        /// </summary>
        public void SetFirewallTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 730, 723);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEVER", 'ó', 'Î'))
                    {
                        SetFirewallType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", '\u0080', '½'))
                    {
                        SetFirewallType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SAME_SCHEME", 'ʷ', 'ʊ'))
                    {
                        SetFirewallType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The auth-item methods below work on the list returned by GetSavedItems, and every
        /// element is cast to SdbItem.
        /// </summary>
        public void RemoveAuthItemAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(state.Handle.GetSavedItems(), index, ')', 'o');
        }

        public void ClearAuthItems()
        {
            ListClearer.ClearList<ArrayList>(state.Handle.GetSavedItems(), '<', 'o');
        }

        /// <summary>
        /// AddAuthEntry adds an SdbItem with no arguments, and AddAuthNamedEntry passes the name to
        /// its constructor.
        /// </summary>
        public void AddAuthEntry()
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.GetSavedItems(), new SdbItem(), 102, 3);
        }

        public void AddAuthNamedEntry(string name)
        {
            SessionHandler.AddToList<ArrayList, object>(state.Handle.GetSavedItems(), new SdbItem(name), 893, 792);
        }

        public int GetAuthItemCount()
        {
            return Pop3Connection.CountItems<ArrayList>(state.Handle.GetSavedItems(), 508, 'ư');
        }

        /// <summary>
        /// Reads CountAttributes, while SetAuthItemValue calls EnsureCapacity, so a value written
        /// may not be the value read back.
        /// </summary>
        public int GetAuthItemValue(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'ű', 320)).CountAttributes();
        }

        public void SetAuthItemValue(int index, int value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, '͚', 875)).EnsureCapacity(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAuthItemNumber(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, '͙', 872)).GetIndex();
        }

        public void SetAuthItemNumber(int index, int value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'À', 241)).SetIndex(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthItemList(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, '̵', 772)).GetCurrentName();
        }

        public void SetAuthItemLabel(int index, string value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'ǽ', 460)).SetCurrentName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool GetAuthItemEnabled(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, '1', 0)).IsCurrentReplace();
        }

        public void SetAuthItemEnabled(int index, bool value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'ƒ', 419)).SetCurrentReplace(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthItemText(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'Ö', 231)).GetCurrentValue();
        }

        public void SetAuthItemText(int index, string value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'ţ', 338)).SetCurrentValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthItemTag(int index)
        {
            return ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, 'ś', 362)).GetItemName();
        }

        public void SetAuthItemTag(int index, string value)
        {
            try
            {
                ((SdbItem)ListItemGetter.GetItem<ArrayList>(state.Handle.GetSavedItems(), index, '̘', 809)).SetItemName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetLocalAddress()
        {
            return state.Handle.GetLocalHost();
        }

        public void SetLocalAddress(string value)
        {
            try
            {
                state.Handle.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetServerName()
        {
            return state.Handle.GetNextToken();
        }

        public void SetServerName(string value)
        {
            try
            {
                state.Handle.CountParams(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The three Add*Proxy methods each replace the proxy object with a new ProxySettings2,
        /// dropping every value set through the auth getters and setters below.
        /// </summary>
        public void AddDefaultProxy()
        {
            try
            {
                state.Handle.SetProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddProxy(string server, int port)
        {
            try
            {
                state.Handle.SetProxy(new ProxySettings2(server, port));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddProxyWithCredentials(string server, int port, string user, string password)
        {
            try
            {
                state.Handle.SetProxy(new ProxySettings2(server, port, user, password));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Reads GetFrameworkLabel, while SetAuthScheme writes through SetStatus.
        /// </summary>
        public int GetAuthScheme()
        {
            return state.Handle.GetProxy().GetFrameworkLabel();
        }

        /// <summary>
        /// The names must match SetAuthSchemeName: BASIC 0, DIGEST 1, PROPRIETARY 2, NONE 3, NTLM
        /// 4, NEGOTIATE 5.
        /// </summary>
        public string GetAuthSchemeName()
        {
            try
            {
                int value = GetAuthScheme();
                switch (value)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 765, 669));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAuthScheme(int value)
        {
            try
            {
                state.Handle.GetProxy().SetStatus(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// A C# switch on a null string takes no case, so a null result from trimming falls through
        /// to the invalid-value exception. Matching is exact and case-sensitive.
        /// </summary>
        public void SetAuthSchemeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 416, 425);
                switch (name)
                {
                    case "BASIC":
                        SetAuthScheme(0);
                        return;
                    case "DIGEST":
                        SetAuthScheme(1);
                        return;
                    case "PROPRIETARY":
                        SetAuthScheme(2);
                        return;
                    case "NONE":
                        SetAuthScheme(3);
                        return;
                    case "NTLM":
                        SetAuthScheme(4);
                        return;
                    case "NEGOTIATE":
                        SetAuthScheme(5);
                        return;
                }
                // The message is built from the original value, not the trimmed one.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ɩ', 'ɢ'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool GetAuthRequired()
        {
            return state.Handle.GetProxy().IsEnabled();
        }

        public void SetAuthRequired(bool value)
        {
            try
            {
                state.Handle.GetProxy().SetEnabled(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthRealm()
        {
            return state.Handle.GetProxy().GetPassword();
        }

        public void SetAuthRealm(string value)
        {
            try
            {
                state.Handle.GetProxy().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAuthLevel()
        {
            return state.Handle.GetProxy().GetPort();
        }

        public void SetAuthLevel(int value)
        {
            try
            {
                state.Handle.GetProxy().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthDomain()
        {
            return state.Handle.GetProxy().GetServerUrl();
        }

        public void SetAuthDomain(string value)
        {
            try
            {
                state.Handle.GetProxy().SetServerUrl(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAuthMode()
        {
            return state.Handle.GetProxy().GetMode();
        }

        /// <summary>
        /// The names must match SetAuthModeName: AUTOMATIC 0, ALWAYS 1, NEVER 2, TUNNEL 3. ALWAYS,
        /// NEVER and TUNNEL have different numbers here than in the firewall type and proxy type
        /// tables.
        /// </summary>
        public string GetAuthModeName()
        {
            try
            {
                int value = GetAuthMode();
                switch (value)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 174, 206));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAuthMode(int value)
        {
            try
            {
                state.Handle.GetProxy().SetMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Follows the same null check, trim and match rules as SetProxyTypeName.
        /// </summary>
        public void SetAuthModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 450, 459);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", 'ɢ', 'ɟ'))
                    {
                        SetAuthMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", 'ϵ', 'ψ'))
                    {
                        SetAuthMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEVER", 'ǰ', 'Ǎ'))
                    {
                        SetAuthMode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '͕', 'ͨ'))
                    {
                        SetAuthMode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAuthUser()
        {
            return state.Handle.GetProxy().GetUserName();
        }

        public void SetAuthUser(string value)
        {
            try
            {
                state.Handle.GetProxy().SetUserName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Casts the handle to SignedQueryRequest, so this getter throws InvalidCastException if
        /// the handle is not of that type. The setter needs no such cast.
        /// </summary>
        public string GetAuthToken()
        {
            return ((SignedQueryRequest)state.Handle).GetSecretKey();
        }

        public void SetAuthToken(string value)
        {
            try
            {
                state.Handle.SetSecretKey(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Each AddCertificate* method replaces the handle's certificate with a new
        /// CertificateRecord. Every byte array argument that is not null goes through
        /// SinkBase.CloneObject first, while null is passed on as null without that call.
        /// </summary>
        public void AddDefaultCertificate()
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateFile(string encoded)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateBlob(byte[] encoded)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 150, '\u009B') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateInfo(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(storeType, store, storePassword, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateWithBlob(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 977, 'Ϝ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateWithBytes(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 371, 'ž') : null, storePassword, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void AddCertificateWithBlobs(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                state.Handle.SetSslCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 108, 'a') : null, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 60, '1') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The Key* getters and setters below act on the record returned by GetSslCertificate on
        /// each call, so a later AddCertificate* call changes what they see.
        /// </summary>
        public string GetKeyPath()
        {
            return state.Handle.GetSslCertificate().GetValidFromText();
        }

        public byte[] GetKeyBytes()
        {
            return state.Handle.GetSslCertificate().GetExportData();
        }

        public void SetKeyBytes(byte[] value)
        {
            try
            {
                state.Handle.GetSslCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 138, '\u0087') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Only the slice chosen by offset and length is loaded. For example, offset 4 and length
        /// 10 on a 20-byte array selects bytes 4 through 13.
        /// </summary>
        public void SetKeyBlobRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The text is turned into bytes by EncodingHelper.EncodeDefault before loading, so text
        /// and byte input reach the same LoadFromData call.
        /// </summary>
        public void SetKeyText(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyPassword()
        {
            return state.Handle.GetSslCertificate().GetValidToText();
        }

        public string GetKeyAlias()
        {
            return state.Handle.GetSslCertificate().GetEnhancedKeyUsage();
        }

        public void SetKeyAlias(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyCertificate()
        {
            return state.Handle.GetSslCertificate().GetSshPublicKey();
        }

        public string GetKeyFormat()
        {
            return state.Handle.GetSslCertificate().GetSerialNumber();
        }

        public string GetKeyTag()
        {
            return state.Handle.GetSslCertificate().GetTextData();
        }

        public bool IsKeyLocked()
        {
            return state.Handle.GetSslCertificate().HasPrivateKey();
        }

        public string GetKeyComment()
        {
            return state.Handle.GetSslCertificate().GetKeyContainer();
        }

        public string GetKeyHash()
        {
            return state.Handle.GetSslCertificate().GetCharData();
        }

        public string GetKeyDate()
        {
            return state.Handle.GetSslCertificate().GetKeyAlgorithmName();
        }

        public void SetKeyDate(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetKeyVersion()
        {
            return state.Handle.GetSslCertificate().GetVersion();
        }

        public string GetKeyIssuer()
        {
            return state.Handle.GetSslCertificate().GetFriendlyName();
        }

        public string GetKeySubject()
        {
            return state.Handle.GetSslCertificate().GetSubjectSummary();
        }

        public byte[] GetKeyData()
        {
            return state.Handle.GetSslCertificate().GetStoreBytes();
        }

        /// <summary>
        /// SetKeyData, SetKeyDataRange and SetKeyDataText write the store data, not the certificate
        /// data, which SetKeyBytes, SetKeyBlobRange and SetKeyText load.
        /// </summary>
        public void SetKeyData(byte[] value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 49, '<') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyDataRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyDataText(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyUsage()
        {
            return state.Handle.GetSslCertificate().GetDotNetLabelText();
        }

        public void SetKeyUsage(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetKeyType()
        {
            return state.Handle.GetSslCertificate().GetStoreType();
        }

        /// <summary>
        /// Stores 0 to 17 have names, in the same order that SetKeyTypeName uses. The AltKey and
        /// BackupKey methods use the same table, so all three must change together.
        /// </summary>
        public string GetKeyTypeName()
        {
            try
            {
                int value = GetKeyType();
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 566, 598));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetKeyType(int value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Follows the same null, trim and exact-match rules as SetAuthSchemeName.
        /// </summary>
        public void SetKeyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 74, 67);
                switch (name)
                {
                    case "USER":
                        SetKeyType(0);
                        return;
                    case "MACHINE":
                        SetKeyType(1);
                        return;
                    case "PFXFILE":
                        SetKeyType(2);
                        return;
                    case "PFXBLOB":
                        SetKeyType(3);
                        return;
                    case "JKSFILE":
                        SetKeyType(4);
                        return;
                    case "JKSBLOB":
                        SetKeyType(5);
                        return;
                    case "PEMKEY_FILE":
                        SetKeyType(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetKeyType(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetKeyType(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetKeyType(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetKeyType(10);
                        return;
                    case "P7BFILE":
                        SetKeyType(11);
                        return;
                    case "P7BBLOB":
                        SetKeyType(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetKeyType(13);
                        return;
                    case "PPKFILE":
                        SetKeyType(14);
                        return;
                    case "PPKBLOB":
                        SetKeyType(15);
                        return;
                    case "XMLFILE":
                        SetKeyType(16);
                        return;
                    case "XMLBLOB":
                        SetKeyType(17);
                        return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '͠', 'ͫ'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyFile()
        {
            return state.Handle.GetSslCertificate().GetSubjectName();
        }

        /// <summary>
        /// Loads a certificate by subject rather than storing text, so the value read back by
        /// GetKeyFile may differ from the value given.
        /// </summary>
        public void SetKeyFile(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeyName()
        {
            return state.Handle.GetSslCertificate().GetSubjectAltNameText();
        }

        public string GetKeyOwner()
        {
            return state.Handle.GetSslCertificate().GetThumbprintText();
        }

        public string GetKeyLabel()
        {
            return state.Handle.GetSslCertificate().GetIssuerText();
        }

        public string GetKeyNote()
        {
            return state.Handle.GetSslCertificate().GetKeyUsageText();
        }

        public void SetKeyNote(string value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetKeyCount()
        {
            return state.Handle.GetSslCertificate().GetKeyUsageFlags();
        }

        public void SetKeyCount(int value)
        {
            try
            {
                state.Handle.GetSslCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetKeySecret()
        {
            return state.Handle.GetSslCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// The Replace* methods mirror the AddCertificate* methods but install the accept
        /// certificate through SetSslAcceptCertificate. The AltKey methods below act on that
        /// record.
        /// </summary>
        public void ReplaceDefaultCertificate()
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateFile(string encoded)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateBlob(byte[] encoded)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 105, 'd') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateInfo(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(storeType, store, storePassword, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateWithBlob(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 155, '\u0096') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateWithBytes(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 1, '\u000C') : null, storePassword, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ReplaceCertificateWithBlobs(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                state.Handle.SetSslAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 528, 'ȝ') : null, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 988, 'ϑ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyPath()
        {
            return state.Handle.GetSslAcceptCertificate().GetValidFromText();
        }

        public byte[] GetAltKeyBytes()
        {
            return state.Handle.GetSslAcceptCertificate().GetExportData();
        }

        public void SetAltKeyBytes(byte[] value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 701, 'ʰ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAltKeyBlobRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAltKeyText(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyPassword()
        {
            return state.Handle.GetSslAcceptCertificate().GetValidToText();
        }

        public string GetAltKeyAlias()
        {
            return state.Handle.GetSslAcceptCertificate().GetEnhancedKeyUsage();
        }

        public void SetAltKeyAlias(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyCertificate()
        {
            return state.Handle.GetSslAcceptCertificate().GetSshPublicKey();
        }

        public string GetAltKeyFormat()
        {
            return state.Handle.GetSslAcceptCertificate().GetSerialNumber();
        }

        public string GetAltKeyTag()
        {
            return state.Handle.GetSslAcceptCertificate().GetTextData();
        }

        public bool IsAltKeyLocked()
        {
            return state.Handle.GetSslAcceptCertificate().HasPrivateKey();
        }

        public string GetAltKeyComment()
        {
            return state.Handle.GetSslAcceptCertificate().GetKeyContainer();
        }

        public string GetAltKeyHash()
        {
            return state.Handle.GetSslAcceptCertificate().GetCharData();
        }

        public string GetAltKeyDate()
        {
            return state.Handle.GetSslAcceptCertificate().GetKeyAlgorithmName();
        }

        public void SetAltKeyDate(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAltKeyVersion()
        {
            return state.Handle.GetSslAcceptCertificate().GetVersion();
        }

        public string GetAltKeyIssuer()
        {
            return state.Handle.GetSslAcceptCertificate().GetFriendlyName();
        }

        public string GetAltKeySubject()
        {
            return state.Handle.GetSslAcceptCertificate().GetSubjectSummary();
        }

        public byte[] GetAltKeyData()
        {
            return state.Handle.GetSslAcceptCertificate().GetStoreBytes();
        }

        public void SetAltKeyData(byte[] value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 288, 'ĭ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAltKeyDataRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAltKeyDataText(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyUsage()
        {
            return state.Handle.GetSslAcceptCertificate().GetDotNetLabelText();
        }

        public void SetAltKeyUsage(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAltKeyType()
        {
            return state.Handle.GetSslAcceptCertificate().GetStoreType();
        }

        /// <summary>
        /// Uses the same 0 to 17 name table as GetKeyTypeName.
        /// </summary>
        public string GetAltKeyTypeName()
        {
            try
            {
                int value = GetAltKeyType();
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 590, 558));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetAltKeyType(int value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Must map names to the same numbers as SetKeyTypeName.
        /// </summary>
        public void SetAltKeyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 305, 312);
                switch (name)
                {
                    case "USER":
                        SetAltKeyType(0);
                        return;
                    case "MACHINE":
                        SetAltKeyType(1);
                        return;
                    case "PFXFILE":
                        SetAltKeyType(2);
                        return;
                    case "PFXBLOB":
                        SetAltKeyType(3);
                        return;
                    case "JKSFILE":
                        SetAltKeyType(4);
                        return;
                    case "JKSBLOB":
                        SetAltKeyType(5);
                        return;
                    case "PEMKEY_FILE":
                        SetAltKeyType(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetAltKeyType(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetAltKeyType(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetAltKeyType(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetAltKeyType(10);
                        return;
                    case "P7BFILE":
                        SetAltKeyType(11);
                        return;
                    case "P7BBLOB":
                        SetAltKeyType(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetAltKeyType(13);
                        return;
                    case "PPKFILE":
                        SetAltKeyType(14);
                        return;
                    case "PPKBLOB":
                        SetAltKeyType(15);
                        return;
                    case "XMLFILE":
                        SetAltKeyType(16);
                        return;
                    case "XMLBLOB":
                        SetAltKeyType(17);
                        return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ǉ', 'ǂ'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyFile()
        {
            return state.Handle.GetSslAcceptCertificate().GetSubjectName();
        }

        public void SetAltKeyFile(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeyName()
        {
            return state.Handle.GetSslAcceptCertificate().GetSubjectAltNameText();
        }

        public string GetAltKeyOwner()
        {
            return state.Handle.GetSslAcceptCertificate().GetThumbprintText();
        }

        public string GetAltKeyLabel()
        {
            return state.Handle.GetSslAcceptCertificate().GetIssuerText();
        }

        public string GetAltKeyNote()
        {
            return state.Handle.GetSslAcceptCertificate().GetKeyUsageText();
        }

        public void SetAltKeyNote(string value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetAltKeyCount()
        {
            return state.Handle.GetSslAcceptCertificate().GetKeyUsageFlags();
        }

        public void SetAltKeyCount(int value)
        {
            try
            {
                state.Handle.GetSslAcceptCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetAltKeySecret()
        {
            return state.Handle.GetSslAcceptCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// The BackupKey methods act on the record returned by GetSslServerCertificate. This class
        /// has no method that installs a new record there, so these methods can only read or edit
        /// the record the handle already holds.
        /// </summary>
        public string GetBackupKeyPath()
        {
            return state.Handle.GetSslServerCertificate().GetValidFromText();
        }

        public byte[] GetBackupKeyBytes()
        {
            return state.Handle.GetSslServerCertificate().GetExportData();
        }

        public void SetBackupKeyBytes(byte[] value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 505, 'Ǵ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetBackupKeyBlobRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetBackupKeyText(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeyPassword()
        {
            return state.Handle.GetSslServerCertificate().GetValidToText();
        }

        public string GetBackupKeyAlias()
        {
            return state.Handle.GetSslServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetBackupKeyAlias(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeyCertificate()
        {
            return state.Handle.GetSslServerCertificate().GetSshPublicKey();
        }

        public string GetBackupKeyFormat()
        {
            return state.Handle.GetSslServerCertificate().GetSerialNumber();
        }

        public string GetBackupKeyTag()
        {
            return state.Handle.GetSslServerCertificate().GetTextData();
        }

        public bool IsBackupKeyLocked()
        {
            return state.Handle.GetSslServerCertificate().HasPrivateKey();
        }

        public string GetBackupKeyComment()
        {
            return state.Handle.GetSslServerCertificate().GetKeyContainer();
        }

        public string GetBackupKeyHash()
        {
            return state.Handle.GetSslServerCertificate().GetCharData();
        }

        public string GetBackupKeyDate()
        {
            return state.Handle.GetSslServerCertificate().GetKeyAlgorithmName();
        }

        public void SetBackupKeyDate(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetBackupKeyVersion()
        {
            return state.Handle.GetSslServerCertificate().GetVersion();
        }

        public string GetBackupKeyIssuer()
        {
            return state.Handle.GetSslServerCertificate().GetFriendlyName();
        }

        public string GetBackupKeySubject()
        {
            return state.Handle.GetSslServerCertificate().GetSubjectSummary();
        }

        public byte[] GetBackupKeyData()
        {
            return state.Handle.GetSslServerCertificate().GetStoreBytes();
        }

        public void SetBackupKeyData(byte[] value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 231, 'ê') : null);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetBackupKeyDataRange(byte[] value, int offset, int length)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetBackupKeyDataText(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeyUsage()
        {
            return state.Handle.GetSslServerCertificate().GetDotNetLabelText();
        }

        public void SetBackupKeyUsage(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetBackupKeyType()
        {
            return state.Handle.GetSslServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Uses the same 0 to 17 name table as GetKeyTypeName.
        /// </summary>
        public string GetBackupKeyTypeName()
        {
            try
            {
                int value = GetBackupKeyType();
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 742, 646));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetBackupKeyType(int value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Must map names to the same numbers as SetKeyTypeName.
        /// </summary>
        public void SetBackupKeyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 516, 525);
                switch (name)
                {
                    case "USER":
                        SetBackupKeyType(0);
                        return;
                    case "MACHINE":
                        SetBackupKeyType(1);
                        return;
                    case "PFXFILE":
                        SetBackupKeyType(2);
                        return;
                    case "PFXBLOB":
                        SetBackupKeyType(3);
                        return;
                    case "JKSFILE":
                        SetBackupKeyType(4);
                        return;
                    case "JKSBLOB":
                        SetBackupKeyType(5);
                        return;
                    case "PEMKEY_FILE":
                        SetBackupKeyType(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetBackupKeyType(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetBackupKeyType(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetBackupKeyType(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetBackupKeyType(10);
                        return;
                    case "P7BFILE":
                        SetBackupKeyType(11);
                        return;
                    case "P7BBLOB":
                        SetBackupKeyType(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetBackupKeyType(13);
                        return;
                    case "PPKFILE":
                        SetBackupKeyType(14);
                        return;
                    case "PPKBLOB":
                        SetBackupKeyType(15);
                        return;
                    case "XMLFILE":
                        SetBackupKeyType(16);
                        return;
                    case "XMLBLOB":
                        SetBackupKeyType(17);
                        return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '¢', '©'));
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeyFile()
        {
            return state.Handle.GetSslServerCertificate().GetSubjectName();
        }

        public void SetBackupKeyFile(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeyName()
        {
            return state.Handle.GetSslServerCertificate().GetSubjectAltNameText();
        }

        public string GetBackupKeyOwner()
        {
            return state.Handle.GetSslServerCertificate().GetThumbprintText();
        }

        public string GetBackupKeyLabel()
        {
            return state.Handle.GetSslServerCertificate().GetIssuerText();
        }

        public string GetBackupKeyNote()
        {
            return state.Handle.GetSslServerCertificate().GetKeyUsageText();
        }

        public void SetBackupKeyNote(string value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public int GetBackupKeyCount()
        {
            return state.Handle.GetSslServerCertificate().GetKeyUsageFlags();
        }

        public void SetBackupKeyCount(int value)
        {
            try
            {
                state.Handle.GetSslServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public string GetBackupKeySecret()
        {
            return state.Handle.GetSslServerCertificate().GetPrivateKeyName();
        }

        public string GetSessionLabel()
        {
            return state.Handle.GetStatusLine();
        }

        public int GetIdleTimeout()
        {
            return state.Handle.GetTimeoutSeconds();
        }

        /// <summary>
        /// Overrides the timeout of 60 that the constructor applies.
        /// </summary>
        public void SetIdleTimeout(int value)
        {
            try
            {
                state.Handle.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public bool IsConnected()
        {
            return state.Handle.GetApiVersion();
        }

        public void SetConnected(bool value)
        {
            try
            {
                state.Handle.SetSecure3(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void RestartSession()
        {
            try
            {
                state.Handle.BatchPutAttributes();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Unlike the plain getters, this one is wrapped, so a lookup that fails reaches the caller
        /// as a ClientException.
        /// </summary>
        public string GetSessionDetail(string name)
        {
            try
            {
                return state.Handle.GetConfigValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void FlushSession()
        {
            try
            {
                state.Handle.CreateDomain();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ExecuteSessionCommand(string value)
        {
            try
            {
                state.Handle.DeleteAttributes(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void CloseSession()
        {
            try
            {
                state.Handle.DeleteDomain();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ClearSessionState()
        {
            try
            {
                state.Handle.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SendSessionMessage(string value)
        {
            try
            {
                state.Handle.GetAttributes(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Wrapped like GetSessionDetail, so a failing header lookup reaches the caller as a
        /// ClientException.
        /// </summary>
        public string GetSessionEntry(string name)
        {
            try
            {
                return state.Handle.GetResponseHeader(name);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void BeginSession()
        {
            try
            {
                state.Handle.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void EndSession()
        {
            try
            {
                state.Handle.ListDomains();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void OpenSession(string value)
        {
            try
            {
                state.Handle.PutAttributes(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void ConnectSession()
        {
            try
            {
                state.Handle.GetHttpMethod();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void LogoutSession()
        {
            try
            {
                state.Handle.ClearItems();
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        public void SetSessionPath(string value)
        {
            try
            {
                state.Handle.SelectItems(value);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// Returns whatever ProcessRequest produces for the given method, URL and body. Only a
        /// ConnectionException is converted to ClientException.
        /// </summary>
        public string QuerySession(string method, string url, string body)
        {
            try
            {
                return state.Handle.ProcessRequest(method, url, body);
            }
            catch (ConnectionException ex)
            {
                throw new ClientException(ex);
            }
        }

        /// <summary>
        /// The Notify methods are virtual, so a subclass can intercept events. Each one drops its
        /// event without any effect when no listener is set.
        /// </summary>
        public virtual void NotifyMessage(string first, string second, string third)
        {
            if (state.Options != null)
            {
                state.Options.OnSessionOpen(first, second, third);
            }
        }

        public virtual void NotifyStatus(string message)
        {
            if (state.Options != null)
            {
                state.Options.OnMessage(message);
            }
        }

        public virtual void NotifyCode(int code, string description)
        {
            if (state.Options != null)
            {
                state.Options.OnStatusChanged(code, description);
            }
        }

        public virtual void NotifyWarning(string message)
        {
            if (state.Options != null)
            {
                state.Options.OnError(message);
            }
        }

        public virtual void NotifyProgress(string first, string second)
        {
            if (state.Options != null)
            {
                state.Options.OnDataReceived(first, second);
            }
        }

        /// <summary>
        /// The accept array is passed to the listener by reference, so a value the listener writes
        /// into it is visible to the caller after this returns.
        /// </summary>
        public virtual void NotifyBinaryData(byte[] data, string first, string second, string third, bool[] accept)
        {
            if (state.Options != null)
            {
                state.Options.OnBinaryReceived(data, first, second, third, accept);
            }
        }

        public virtual void NotifyError(string message)
        {
            if (state.Options != null)
            {
                state.Options.OnClosed(message);
            }
        }

        /// <summary>
        /// Holds a single IRemoteQuery reference, and its constructor takes no arguments.
        /// </summary>
        internal sealed class Holder
        {
            internal IRemoteQuery context;

            internal Holder()
            {
            }
        }
    }
}
