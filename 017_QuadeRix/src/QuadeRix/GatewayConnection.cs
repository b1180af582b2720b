/*
 * Wraps one SmppClient, kept in clientHolder.Definition, behind a flat set of getters, setters and
 * actions, and passes the client's notifications on to an optional IResultReader sink. The
 * constructor creates the client and applies defaults, Activate opens it, and the remaining
 * methods read or change its settings, edit its recipient list or send through it. Numeric codes
 * for proxy type, priority, protocol, service type and SMPP version are also exposed as upper-case
 * names, converted both ways by switch and lookup code. Setters that reach the client and all
 * session actions rethrow a ConnectionException as ErrorCodeException, while plain getters and the
 * recipient list methods let exceptions pass unchanged.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// The Notify methods near the end are virtual, so a subclass can handle events itself instead
    /// of, or before, the sink.
    /// </summary>
    internal class GatewayConnection : IRecordBuilder2, IDisposable
    {
        /// <summary>
        /// Proxy type codes kept on the client's firewall object. ProxyType and SetProxyType map
        /// them to and from "NONE", "TUNNEL", "SOCKS4" and "SOCKS5".
        /// </summary>
        public const int ProxyNone = 0;

        public const int ProxyTunnel = 1;

        public const int ProxySocks4 = 2;

        public const int ProxySocks5 = 3;

        /// <summary>
        /// Protocol codes returned by ProtocolCode. The constructor starts at ProtocolSmpp by
        /// passing 0 to SetUnknownFeatureFlags.
        /// </summary>
        public const int ProtocolSmpp = 0;

        public const int ProtocolCimd2 = 1;

        /// <summary>
        /// Service type codes 0 to 7. They equal the values in the lookup table that SetServiceType
        /// builds, and the constructor starts at ServiceDefault.
        /// </summary>
        public const int ServiceDefault = 0;

        public const int ServiceCmt = 1;

        public const int ServiceCpt = 2;

        public const int ServiceVmn = 3;

        public const int ServiceVma = 4;

        public const int ServiceWap = 5;

        public const int ServiceUssd = 6;

        public const int ServiceCbs = 7;

        /// <summary>
        /// SMPP version codes count down as the version number rises, so Version50 is 0. The
        /// constructor passes 1, which reads back as Version34.
        /// </summary>
        public const int Version50 = 0;

        public const int Version34 = 1;

        public const int Version33 = 2;

        /// <summary>
        /// Receiver for the Notify methods. It may be null, and then every notification is dropped;
        /// SetEventSink can replace it at any time.
        /// </summary>
        private IResultReader eventSink;

        /// <summary>
        /// Holds the single client; every accessor goes through clientHolder.Definition, and
        /// Dispose sets it back to null.
        /// </summary>
        private TimeValue.DefinitionCarrier clientHolder;

        /// <summary>
        /// Starts with no sink, so notifications are discarded until SetEventSink supplies one.
        /// </summary>
        public GatewayConnection()
            : this((IResultReader)null)
        {
        }

        public GatewayConnection(IResultReader sink)
        {
            // Definition is cleared before the client is built. If the SmppClient constructor
            // throws a ConnectionException, the field stays null and Dispose skips it.
            clientHolder = new TimeValue.DefinitionCarrier();
            clientHolder.Definition = null;
            eventSink = sink;
            try
            {
                // The client receives this object in both constructor arguments; whatever reaches
                // the Notify methods below is passed on to eventSink.
                clientHolder.Definition = new SmppClient(this, this);
                // Defaults, in order: empty address range, priority 1 (MESSAGE_PRIORITY_NORMAL),
                // empty password, protocol 0 (SMPP), empty source address and host name, service 0
                // (SERVICE_DEFAULT), port 2775, empty system types, version 1 (VERSION_34),
                // timeout 60, and an empty user id through GetConfigValue, the same call SetUserId
                // makes.
                clientHolder.Definition.SetAddressRange("");
                clientHolder.Definition.SetMessagePriority(1);
                clientHolder.Definition.SetPassword("");
                clientHolder.Definition.SetUnknownFeatureFlags(0);
                clientHolder.Definition.SetSourceAddress("");
                clientHolder.Definition.SetHostName("");
                clientHolder.Definition.SetServiceType(0);
                clientHolder.Definition.SetRemotePort(2775);
                clientHolder.Definition.SetSystemType("");
                clientHolder.Definition.SetSmppVersion(1);
                clientHolder.Definition.SetSystemTypeChecked("");
                clientHolder.Definition.SetTimeout(60);
                clientHolder.Definition.GetConfigValue("");
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Releases the client once. A second call finds Definition null and does nothing. Every
        /// other member dereferences Definition, so none of them may be called after disposal.
        /// </summary>
        public void Dispose()
        {
            if (clientHolder.Definition != null)
            {
                clientHolder.Definition.Dispose();
                clientHolder.Definition = null;
            }
        }

        /// <summary>
        /// Replaces only the sink and leaves the client untouched. Passing null silences all
        /// notifications.
        /// </summary>
        public void SetEventSink(IResultReader sink)
        {
            eventSink = sink;
        }

        /// <summary>
        /// Reads straight from the client. Unlike the setters, a ConnectionException thrown here is
        /// not wrapped.
        /// </summary>
        public bool IsConnected()
        {
            return clientHolder.Definition.IsConnected();
        }

        /// <summary>
        /// Opens the client with a new FirewallSettings object on each call, and rethrows a
        /// ConnectionException as ErrorCodeException.
        /// </summary>
        public void Activate()
        {
            try
            {
                clientHolder.Definition.Open(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Returns the firewall object's GetFrameworkLabel flag. SetEnabled writes through the
        /// firewall's SetAutoDetect.
        /// </summary>
        public bool IsEnabled()
        {
            return clientHolder.Definition.GetFirewall().GetFrameworkLabel();
        }

        public void SetEnabled(bool enabled)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetAutoDetect(enabled);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Raw proxy code from the firewall object, returned without checks; ProxyType is the
        /// checking string form.
        /// </summary>
        public int ProxyTypeCode()
        {
            return clientHolder.Definition.GetFirewall().GetFirewallType();
        }

        /// <summary>
        /// Example: a stored code of 2 returns "SOCKS4", while a code of 9 throws a
        /// ConnectionException inside the try. That exception is caught just below and rethrown as
        /// ErrorCodeException, so a bad code and a client failure reach the caller the same way.
        /// </summary>
        public string ProxyType()
        {
            try
            {
                int code = ProxyTypeCode();
                switch (code)
                {
                    case ProxyNone:
                        return "NONE";
                    case ProxyTunnel:
                        return "TUNNEL";
                    case ProxySocks4:
                        return "SOCKS4";
                    case ProxySocks5:
                        return "SOCKS5";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 144, 240));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Passes the code to the firewall without checking its range here. SetProxyType only
        /// accepts the four names.
        /// </summary>
        public void SetProxyTypeCode(int code)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetFirewallType(code);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Parses a name into a proxy code. The null check throws inside the try, so a null
        /// argument also reaches the caller as ErrorCodeException.
        /// </summary>
        public void SetProxyType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The input first goes through EnumParser.TrimText. A null result skips every
                // comparison and falls to the invalid-value throw, as does a name that matches
                // none of the four.
                string text = EnumParser.TrimText<string>(value, 625, 632);
                if (text != null)
                {
                    // Each match stores its code through SetProxyTypeCode and returns at once; for
                    // example, "SOCKS5" stores 3.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", 'ʐ', 'ʭ'))
                    {
                        SetProxyTypeCode(ProxyNone);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", '\u0379', '\u0344'))
                    {
                        SetProxyTypeCode(ProxyTunnel);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS4", 'b', '_'))
                    {
                        SetProxyTypeCode(ProxySocks4);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS5", 'θ', '΅'))
                    {
                        SetProxyTypeCode(ProxySocks5);
                        return;
                    }
                }
                // The message quotes the original argument, not the trimmed text.
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Host, password, port and user for the proxy all live on the client's firewall object.
        /// Their getters read it directly, and their setters wrap ConnectionException.
        /// </summary>
        public string Host()
        {
            return (string)clientHolder.Definition.GetFirewall().GetHost();
        }

        public void SetHost(string host)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetHost(host);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string FirewallPassword()
        {
            return clientHolder.Definition.GetFirewall().GetPassword();
        }

        public void SetFirewallPassword(string password)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetPassword(password);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int FirewallPort()
        {
            return clientHolder.Definition.GetFirewall().GetPort();
        }

        public void SetFirewallPort(int port)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetPort(port);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string FirewallUser()
        {
            return clientHolder.Definition.GetFirewall().GetUser();
        }

        public void SetFirewallUser(string user)
        {
            try
            {
                clientHolder.Definition.GetFirewall().SetUser(user);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Returns the client's GetSigningCertificate result as the flag.
        /// </summary>
        public bool IsIdle()
        {
            return clientHolder.Definition.GetSigningCertificate();
        }

        /// <summary>
        /// Local host is a property of the client itself, separate from the firewall Host above.
        /// </summary>
        public string LocalHost()
        {
            return clientHolder.Definition.GetLocalHost();
        }

        public void SetLocalHost(string host)
        {
            try
            {
                clientHolder.Definition.SetLocalHost(host);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Reads through the client's GetSignatureAlgorithm, while SetAddressRange writes through
        /// the client's SetAddressRange. The constructor starts the range as an empty string.
        /// </summary>
        public string AddressRange()
        {
            return clientHolder.Definition.GetSignatureAlgorithm();
        }

        public void SetAddressRange(string range)
        {
            try
            {
                clientHolder.Definition.SetAddressRange(range);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string HashAlgorithm()
        {
            return clientHolder.Definition.GetHashAlgorithm();
        }

        /// <summary>
        /// Raw priority code, read through the client's GetResponseText; the constructor sets it to
        /// 1.
        /// </summary>
        public int MessagePriorityCode()
        {
            return clientHolder.Definition.GetResponseText();
        }

        /// <summary>
        /// Maps 0 to 3 onto LOW, NORMAL, HIGH and URGENT, so the default code 1 reads as
        /// "MESSAGE_PRIORITY_NORMAL". Any other code becomes an ErrorCodeException.
        /// </summary>
        public string MessagePriority()
        {
            try
            {
                int code = MessagePriorityCode();
                switch (code)
                {
                    case 0:
                        return "MESSAGE_PRIORITY_LOW";
                    case 1:
                        return "MESSAGE_PRIORITY_NORMAL";
                    case 2:
                        return "MESSAGE_PRIORITY_HIGH";
                    case 3:
                        return "MESSAGE_PRIORITY_URGENT";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 625, 529));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The range is not checked here. MessagePriority throws if it later reads a code outside 0
        /// to 3.
        /// </summary>
        public void SetMessagePriorityCode(int code)
        {
            try
            {
                clientHolder.Definition.SetMessagePriority(code);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Follows the same steps as SetProxyType: a null or unmatched name raises
        /// ErrorCodeException, and a match stores its code; for example, "MESSAGE_PRIORITY_HIGH"
        /// stores 2.
        /// </summary>
        public void SetMessagePriority(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 614, 623);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "MESSAGE_PRIORITY_LOW", 'Ǳ', 'ǌ'))
                    {
                        SetMessagePriorityCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "MESSAGE_PRIORITY_NORMAL", 'þ', 'Ã'))
                    {
                        SetMessagePriorityCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "MESSAGE_PRIORITY_HIGH", 'ʯ', 'ʒ'))
                    {
                        SetMessagePriorityCode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "MESSAGE_PRIORITY_URGENT", 'Ʊ', 'ƌ'))
                    {
                        SetMessagePriorityCode(3);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Client password, kept apart from the proxy FirewallPassword above.
        /// </summary>
        public string Password()
        {
            return clientHolder.Definition.GetPassword();
        }

        public void SetPassword(string password)
        {
            try
            {
                clientHolder.Definition.SetPassword(password);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The protocol code is stored through the client's feature-flag accessors: 0 is SMPP and 1
        /// is CIMD2.
        /// </summary>
        public int ProtocolCode()
        {
            return clientHolder.Definition.GetUnknownFeatureFlags();
        }

        /// <summary>
        /// Only two codes are valid. Any other code, including one set directly through
        /// SetProtocolCode, throws when it is read here.
        /// </summary>
        public string Protocol()
        {
            try
            {
                int code = ProtocolCode();
                switch (code)
                {
                    case ProtocolSmpp:
                        return "SMPP";
                    case ProtocolCimd2:
                        return "CIMD2";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 188, 220));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetProtocolCode(int code)
        {
            try
            {
                clientHolder.Definition.SetUnknownFeatureFlags(code);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Accepts "SMPP" or "CIMD2" after trimming. The invalid-value message is built through
        /// TransferPump.FormatMessage from the same three pieces the other parsers join.
        /// </summary>
        public void SetProtocol(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 362, 355);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SMPP", '̧', '̚'))
                    {
                        SetProtocolCode(ProtocolSmpp);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "CIMD2", 'Ŷ', 'ŋ'))
                    {
                        SetProtocolCode(ProtocolCimd2);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '˫', 'ˠ'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Recipients are held in the ArrayList the client returns from GetRecipients. The methods
        /// below add, remove, count and read them by position through helpers, and do not wrap
        /// their exceptions.
        /// </summary>
        public void RemoveRecipient(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), index, 'Ⱦ', 'ɸ');
        }

        public void ClearRecipients()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), 'Ŷ', 'ĥ');
        }

        /// <summary>
        /// Each overload adds a new MessageParameter: empty, with an address, or with an address
        /// and a type. Items must stay MessageParameter objects, because the indexed accessors
        /// below cast every item they read.
        /// </summary>
        public void AddRecipient()
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(clientHolder.Definition.GetRecipients(), new MessageParameter(), 866, 775);
        }

        public void AddRecipient(string address)
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(clientHolder.Definition.GetRecipients(), new MessageParameter(address), 676, 705);
        }

        public void AddRecipient(string address, int type)
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(clientHolder.Definition.GetRecipients(), new MessageParameter(address, type), 24, 125);
        }

        public int RecipientCount()
        {
            return Pop3Connection.CountItems<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), 972, '\u0380');
        }

        /// <summary>
        /// Fetches the item at index through ListItemGetter.GetItem and casts it. An item of
        /// another type throws InvalidCastException.
        /// </summary>
        public string RecipientAddress(int index)
        {
            return ((MessageParameter)ListItemGetter.GetItem<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), index, '6', 7)).GetAddress();
        }

        /// <summary>
        /// Changes the address of an existing recipient in place. Only a ConnectionException from
        /// the lookup or from SetAddress is rewrapped.
        /// </summary>
        public void SetRecipientAddress(int index, string address)
        {
            try
            {
                ((MessageParameter)ListItemGetter.GetItem<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), index, 'ˆ', 759)).SetAddress(address);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Same lookup and cast as RecipientAddress, but returns the stored address type.
        /// </summary>
        public int RecipientType(int index)
        {
            return ((MessageParameter)ListItemGetter.GetItem<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), index, 'ʨ', 665)).GetAddressType();
        }

        /// <summary>
        /// Changes the type of an existing recipient in place; the recipient count does not change.
        /// </summary>
        public void SetRecipientType(int index, int type)
        {
            try
            {
                ((MessageParameter)ListItemGetter.GetItem<System.Collections.ArrayList>(clientHolder.Definition.GetRecipients(), index, 'ƈ', 441)).SetAddressType(type);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Returns the string from the client's ThrowPendingErrors as the source address.
        /// SetSourceAddress writes through the client's SetSourceAddress.
        /// </summary>
        public string SourceAddress()
        {
            return clientHolder.Definition.ThrowPendingErrors();
        }

        public void SetSourceAddress(string address)
        {
            try
            {
                clientHolder.Definition.SetSourceAddress(address);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Reads through GetSourceAddressOrLocalhost and casts the result to string. Writes go
        /// through the client's SetHostName.
        /// </summary>
        public string HostName()
        {
            return (string)clientHolder.Definition.GetSourceAddressOrLocalhost();
        }

        public void SetHostName(string hostName)
        {
            try
            {
                clientHolder.Definition.SetHostName(hostName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int ServiceTypeCode()
        {
            return clientHolder.Definition.GetServiceType();
        }

        /// <summary>
        /// Maps eight codes, 0 to 7, to their SERVICE_ names; for example, the default 0 reads as
        /// "SERVICE_DEFAULT".
        /// </summary>
        public string ServiceType()
        {
            try
            {
                int code = ServiceTypeCode();
                switch (code)
                {
                    case ServiceDefault:
                        return "SERVICE_DEFAULT";
                    case ServiceCmt:
                        return "SERVICE_CMT";
                    case ServiceCpt:
                        return "SERVICE_CPT";
                    case ServiceVmn:
                        return "SERVICE_VMN";
                    case ServiceVma:
                        return "SERVICE_VMA";
                    case ServiceWap:
                        return "SERVICE_WAP";
                    case ServiceUssd:
                        return "SERVICE_USSD";
                    case ServiceCbs:
                        return "SERVICE_CBS";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 70, 38));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetServiceTypeCode(int code)
        {
            try
            {
                clientHolder.Definition.SetServiceType(code);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Parses a service name with a dictionary lookup rather than a chain of comparisons.
        /// </summary>
        public void SetServiceType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 435, 442);
                if (text != null)
                {
                    // The table is built when a call finds the shared field null, and reused after
                    // that. Its default comparer matches keys exactly, case included, so
                    // "service_cmt" is rejected.
                    if (LookupTables.LookupTable344 == null)
                    {
                        System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(8);
                        table.Add("SERVICE_DEFAULT", 0);
                        table.Add("SERVICE_CMT", 1);
                        table.Add("SERVICE_CPT", 2);
                        table.Add("SERVICE_VMN", 3);
                        table.Add("SERVICE_VMA", 4);
                        table.Add("SERVICE_WAP", 5);
                        table.Add("SERVICE_USSD", 6);
                        table.Add("SERVICE_CBS", 7);
                        LookupTables.LookupTable344 = table;
                    }
                    int index;
                    // The value found already equals the matching code; for example, "SERVICE_WAP"
                    // gives 5 and stores ServiceWap. A missing key falls through to the throw
                    // below.
                    if (LookupTables.LookupTable344.TryGetValue(text, out index))
                    {
                        switch (index)
                        {
                            case 0:
                                SetServiceTypeCode(ServiceDefault);
                                return;
                            case 1:
                                SetServiceTypeCode(ServiceCmt);
                                return;
                            case 2:
                                SetServiceTypeCode(ServiceCpt);
                                return;
                            case 3:
                                SetServiceTypeCode(ServiceVmn);
                                return;
                            case 4:
                                SetServiceTypeCode(ServiceVma);
                                return;
                            case 5:
                                SetServiceTypeCode(ServiceWap);
                                return;
                            case 6:
                                SetServiceTypeCode(ServiceUssd);
                                return;
                            case 7:
                                SetServiceTypeCode(ServiceCbs);
                                return;
                        }
                    }
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'φ', 'ύ'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Returns the client's GetDefaultHost value as the remote port. SetPort writes through
        /// SetRemotePort, and the constructor starts it at 2775.
        /// </summary>
        public int Port()
        {
            return clientHolder.Definition.GetDefaultHost();
        }

        public void SetPort(int port)
        {
            try
            {
                clientHolder.Definition.SetRemotePort(port);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// SystemType and SystemTypeChecked are two separate client values. This pair uses
        /// GetSystemTypeText and SetSystemType; the other uses GetSystemType and
        /// SetSystemTypeChecked.
        /// </summary>
        public string SystemType()
        {
            return clientHolder.Definition.GetSystemTypeText();
        }

        public void SetSystemType(string systemType)
        {
            try
            {
                clientHolder.Definition.SetSystemType(systemType);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int SmppVersionCode()
        {
            return clientHolder.Definition.GetSmppVersion();
        }

        /// <summary>
        /// Example: the default code 1 reads as "VERSION_34". Codes outside 0 to 2 become
        /// ErrorCodeException.
        /// </summary>
        public string SmppVersion()
        {
            try
            {
                int code = SmppVersionCode();
                switch (code)
                {
                    case Version50:
                        return "VERSION_50";
                    case Version34:
                        return "VERSION_34";
                    case Version33:
                        return "VERSION_33";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 460, 428));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetSmppVersionCode(int code)
        {
            try
            {
                clientHolder.Definition.SetSmppVersion(code);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Accepts "VERSION_50", "VERSION_34" or "VERSION_33" after trimming, and stores 0, 1 or 2.
        /// </summary>
        public void SetSmppVersion(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 297, 288);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "VERSION_50", '˟', 'ˢ'))
                    {
                        SetSmppVersionCode(Version50);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "VERSION_34", 'ϝ', 'Ϡ'))
                    {
                        SetSmppVersionCode(Version34);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "VERSION_33", 'β', 'Ώ'))
                    {
                        SetSmppVersionCode(Version33);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Casts the client's GetSystemType result to string.
        /// </summary>
        public string SystemTypeChecked()
        {
            return (string)clientHolder.Definition.GetSystemType();
        }

        public void SetSystemTypeChecked(string systemType)
        {
            try
            {
                clientHolder.Definition.SetSystemTypeChecked(systemType);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Read directly from the client; the constructor sets 60.
        /// </summary>
        public int Timeout()
        {
            return clientHolder.Definition.GetTimeoutSeconds();
        }

        public void SetTimeout(int seconds)
        {
            try
            {
                clientHolder.Definition.SetTimeout(seconds);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string UserId()
        {
            return clientHolder.Definition.GetUserId();
        }

        /// <summary>
        /// Hands the id to the client's GetConfigValue, the same call the constructor makes with an
        /// empty string. UserId reads it back through GetUserId.
        /// </summary>
        public void SetUserId(string userId)
        {
            try
            {
                clientHolder.Definition.GetConfigValue(userId);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Takes the type before the address, the reverse order of the AddRecipient(address, type)
        /// overload.
        /// </summary>
        public void AddRecipientWithType(int type, string address)
        {
            try
            {
                clientHolder.Definition.AddRecipientWithType(type, address);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The session actions from here on share one shape: delegate to the client, return its
        /// result where there is one, and rethrow a ConnectionException as ErrorCodeException.
        /// </summary>
        public void SubmitMessageToRecipient(string message)
        {
            try
            {
                clientHolder.Definition.SubmitMessageToRecipient(message);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SendEnquireLink()
        {
            try
            {
                clientHolder.Definition.SendEnquireLink();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SubmitMessageText(string message)
        {
            try
            {
                clientHolder.Definition.SubmitMessageText(message);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Calls GetConfigValue through a SessionBase cast of the client and returns its string.
        /// SetUserId calls it on the client directly and ignores the result.
        /// </summary>
        public string GetConfig(string setting)
        {
            try
            {
                return ((SessionBase)clientHolder.Definition).GetConfigValue(setting);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void BindWithCredentials(string user, string password)
        {
            try
            {
                clientHolder.Definition.BindWithCredentials(user, password);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                clientHolder.Definition.Disconnect();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void WaitShort()
        {
            try
            {
                clientHolder.Definition.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Abort()
        {
            try
            {
                clientHolder.Definition.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SendUnbindSubmit(string first, string second)
        {
            try
            {
                clientHolder.Definition.SendUnbindSubmit(first, second);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The result is converted with as, so a result that is not a byte array comes back as null
        /// instead of throwing.
        /// </summary>
        public byte[] SendCommand(int command, byte[] payload)
        {
            try
            {
                return clientHolder.Definition.SendCommand(command, payload) as byte[];
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string SubmitMessage(byte[] message)
        {
            try
            {
                return clientHolder.Definition.SubmitMessage(message);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string EncodeMessage(string message)
        {
            try
            {
                return clientHolder.Definition.EncodeMessage(message);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Each Notify method calls the matching sink callback only when a sink is set, so events
        /// raised with no sink are lost.
        /// </summary>
        public virtual void NotifyStatus(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnStatus(code, description);
            }
        }

        public virtual void NotifyMessage(string eventName, int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnMessage(eventName, code, description);
            }
        }

        public virtual void NotifyError(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnError(code, description);
            }
        }

        /// <summary>
        /// Connect events go to the same OnStatus callback as NotifyStatus, so the sink cannot tell
        /// them from status reports.
        /// </summary>
        public virtual void NotifyConnect(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnStatus(code, description);
            }
        }

        /// <summary>
        /// All nine submit fields go to OnEntry unchanged and in the same order.
        /// </summary>
        public virtual void NotifySubmit(string address, string schedule, string validity, string message, int esmClass, int priority, int dataCoding, string serviceType, int[] flags)
        {
            if (eventSink != null)
            {
                eventSink.OnEntry(address, schedule, validity, message, esmClass, priority, dataCoding, serviceType, flags);
            }
        }

        /// <summary>
        /// Delivery details go to OnItem in the same order.
        /// </summary>
        public virtual void NotifyDelivery(string messageId, int state, int errorCode, string finalDate)
        {
            if (eventSink != null)
            {
                eventSink.OnItem(messageId, state, errorCode, finalDate);
            }
        }

        /// <summary>
        /// The same array reference is passed to OnData, and its length travels as a separate
        /// argument.
        /// </summary>
        public virtual void NotifyData(int direction, byte[] data, int length, int command, string description, string status, int sequence)
        {
            if (eventSink != null)
            {
                eventSink.OnData(direction, data, length, command, description, status, sequence);
            }
        }

        /// <summary>
        /// Closing carries no data; the sink only receives OnEnd.
        /// </summary>
        public virtual void NotifyClosed()
        {
            if (eventSink != null)
            {
                eventSink.OnEnd();
            }
        }

        /// <summary>
        /// Calls WinSSL.CertOpenStore only when check XOR key equals 73; otherwise it returns
        /// cryptProvider unchanged. The parameter is converted with as, so anything other than a
        /// string reaches CertOpenStore as null.
        /// </summary>
        internal static nint OpenCertStore<T0>(int storeProvider, int encodingType, nint cryptProvider, int flags, T0 parameter, char key, int check) where T0 : class
        {
            if ((check ^ key) == 73)
            {
                return nsoftware.Sys.Internal.Public.WinSSL.CertOpenStore(storeProvider, encodingType, cryptProvider, flags, parameter as string);
            }
            return cryptProvider;
        }
    }
}
