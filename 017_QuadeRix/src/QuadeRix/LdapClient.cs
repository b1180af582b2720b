/*
 * Exposes a client surface over one ProxyAdapter: the constructor creates it, passing this object
 * for both arguments, and seeds defaults, and nearly every later member forwards one value or call
 * to it. Values travel through direct adapter members, a request list from GetSignatureAlgorithm,
 * an error list from GetResponseText, the GetFirewallConfig object, and the certificate objects
 * from GetTrustedServerCertificate, GetSslClientCertificate and GetPeerCertificate. Name members
 * translate integer codes to fixed strings and back. Callbacks run the other way, from the Notify
 * and On methods to an optional IMessageAckSink listener. Only Dispose may be called after
 * Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
    /// <summary>
    /// Wraps one ProxyAdapter, which this class owns and disposes. Every setting, list and
    /// certificate member forwards to that adapter. Setters turn a ConnectionException into an
    /// MelmeTroException. Plain getters do not wrap and let adapter exceptions pass through
    /// unchanged.
    /// </summary>
    internal class LdapClient : ClientBase3, IEventDispatcher, IClientSession, IDisposable
    {
        /// <summary>
        /// Auth codes, the numbers GetAuthMethodName maps to SIMPLE, DIGEST_MD5, NEGOTIATE and
        /// KERBEROS and SetAuthMethod writes back. Those methods use literal cases, so a changed
        /// constant must be changed there too. Codes 3 to 5 have no name, and GetAuthMethodName
        /// throws for them.
        /// </summary>
        public const int AuthSimple = 0;
        public const int AuthDigestMd5 = 1;
        public const int AuthNegotiate = 2;
        public const int AuthKerberos = 6;
        /// <summary>
        /// Proxy codes 0 to 3, the same numbers GetProxyName and SetProxyName use as literals for
        /// NONE, TUNNEL, SOCKS4 and SOCKS5.
        /// </summary>
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;
        /// <summary>
        /// Alias codes 0 to 2. AliasAlways, code 3, is declared after the scope constants but
        /// belongs to this set, matching the ALWAYS case in GetAliasName and SetAliasNameText.
        /// </summary>
        public const int AliasNever = 0;
        public const int AliasInSearching = 1;
        public const int AliasFindingBaseObject = 2;
        /// <summary>
        /// Scope codes 0 to 2 for GetScopeName and SetScopeNameText. There is no scope code 3, so
        /// GetScopeName throws on 3 even though AliasAlways and ProxySocks5 use that number.
        /// </summary>
        public const int ScopeBaseObject = 0;
        public const int ScopeSingleLevel = 1;
        public const int ScopeWholeSubtree = 2;
        public const int AliasAlways = 3;

        /// <summary>
        /// Chains to the main constructor with a null listener, so every Notify and On callback is
        /// dropped until SetListener supplies one.
        /// </summary>
        public LdapClient() : this((IMessageAckSink)null)
        {
        }

        /// <summary>
        /// The adapter every member forwards to. It is created once in the constructor and set to
        /// null by Dispose. It also stays null if ProxyAdapter's own constructor throws a
        /// ConnectionException, because the constructor's catch swallows it.
        /// </summary>
        private ProxyAdapter connection = null;
        /// <summary>
        /// Receiver for forwarded callbacks. Null is allowed at any time: each forwarding method
        /// checks it and then does nothing.
        /// </summary>
        private IMessageAckSink listener = null;

        /// <summary>
        /// Stores the listener, creates the adapter and pushes default values into it, in that
        /// order. Each default below is noted with the members of this class that read or replace
        /// it.
        /// </summary>
        public LdapClient(IMessageAckSink listener)
        {
            this.listener = listener;
            // All setup steps share this one try, so a ConnectionException from any step skips
            // every later step, and the empty catch lets the constructor return normally with
            // whatever state was reached.
            try
            {
                // This object is given for both constructor arguments. It implements
                // IEventDispatcher and IClientSession, so the adapter holds a reference through
                // which it can reach the callback members at the end of the class.
                connection = new ProxyAdapter(this, this);
                // SetPhase is the adapter member that this class's SetProtocolVersion, and through
                // it SetAuthMethod, write. 0 is the code SetAuthMethod uses for SIMPLE.
                connection.SetPhase(0);
                // Empty bind DN, the value GetMessage reads and SetDn replaces.
                connection.SetBindDn("");
                // Page size 0, read back by GetDepth and set by SetDepth.
                connection.SetPageSize(0);
                // Dereference mode 0, which GetAliasName reports as NEVER.
                connection.SetDereferenceAliases(0);
                // Return-values flag, read by IsPaged and written by SetPaged.
                connection.SetReturnValues(true);
                // This is the value GetScopeMode reads through GetProtocolVersion and SetScopeMode
                // writes, not the one this class's SetProtocolVersion writes. 2 is the code
                // GetScopeName names WHOLE_SUBTREE.
                connection.SetProtocolVersion(2);
                // Time limit, exposed as GetMaxResults and SetMaxResults.
                connection.SetTimeLimit(0);
                // Size limit, exposed as GetTimeLimit and SetTimeLimit.
                connection.SetSizeLimit(0);
                // Host, exposed as GetFilter and SetFilter.
                connection.SetHost("");
                // Service principal, exposed as GetBaseDn and SetBaseDn. The cast call after this
                // step passes 0 the same way SetAutoMode(0) does, and 0 is the code
                // SetAutoModeName uses for AUTOMATIC.
                connection.SetServicePrincipal("");
                ((ProxyClient)connection).GetRecipient(0);
                // Timeout 60, which GetRecoveryMode reads through GetTimeoutSeconds and
                // SetRecoveryMode replaces. As the last step, it is skipped whenever any earlier
                // step throws.
                connection.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Setting the field to null makes a second Dispose call do nothing. After disposal every
        /// other member dereferences null and throws NullReferenceException rather than an
        /// MelmeTroException.
        /// </summary>
        public void Dispose()
        {
            if (connection != null)
            {
                // The adapter is released before the field is cleared. If its Dispose throws, the
                // field keeps the reference, and a later Dispose call reaches the adapter again.
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Replaces the receiver without touching the adapter. Passing null turns forwarding off,
        /// and every callback after this call sees the new value.
        /// </summary>
        public void SetListener(IMessageAckSink listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Reads GetAcceptingData from the adapter. Like the other plain reads, it has no try, so
        /// adapter exceptions reach the caller unwrapped.
        /// </summary>
        public bool IsAuthenticated()
        {
            return connection.GetAcceptingData();
        }

        /// <summary>
        /// Writes the flag through the adapter's SetSecureChannel.
        /// </summary>
        public void SetChaseReferrals(bool value)
        {
            try
            {
                connection.SetSecureChannel(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Works on the request list that GetSignatureAlgorithm returns, the same list the Add and
        /// At members use, passing it and the index to BusException.RemoveItemAt. The trailing
        /// arguments go to the helper unchanged. The call is not wrapped, so failures pass through
        /// as raised.
        /// </summary>
        public void ResetOperationAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u0344', '\u0302');
        }

        /// <summary>
        /// Passes the same request list to ListClearer.ClearList. GetRequestCount reads the list
        /// again afterwards, so it reflects the result.
        /// </summary>
        public void ResetOperations()
        {
            ListClearer.ClearList<ArrayList>(connection.GetSignatureAlgorithm(), '\u0345', '\u0316');
        }

        /// <summary>
        /// Each Add variant builds a new EncodedValue and hands it, with the request list, to
        /// SessionHandler.AddToList. The variants differ only in which EncodedValue constructor
        /// runs, and none of them wraps exceptions.
        /// </summary>
        public void AddEmptyRequest()
        {
            SessionHandler.AddToList<ArrayList, object>(connection.GetSignatureAlgorithm(), new EncodedValue(), 322, 295);
        }

        /// <summary>
        /// Builds the entry from a name only.
        /// </summary>
        public void AddRequest(string name)
        {
            SessionHandler.AddToList<ArrayList, object>(connection.GetSignatureAlgorithm(), new EncodedValue(name), 800, 837);
        }

        /// <summary>
        /// Builds the entry from a name and a value.
        /// </summary>
        public void AddRequestPair(string name, string value)
        {
            SessionHandler.AddToList<ArrayList, object>(connection.GetSignatureAlgorithm(), new EncodedValue(name, value), 123, 30);
        }

        /// <summary>
        /// The third argument becomes the entry's modification code, which GetCountAt later reads
        /// through GetModOp and SetIntAt overwrites through SetModOp.
        /// </summary>
        public void AddRequestWithScope(string name, string value, int modOp)
        {
            SessionHandler.AddToList<ArrayList, object>(connection.GetSignatureAlgorithm(), new EncodedValue(name, value, modOp), 133, 224);
        }

        /// <summary>
        /// Returns the number of entries in the request list, which is the
        /// upper bound for the index of the At accessors.
        /// </summary>
        public int GetRequestCount()
        {
            return Pop3Connection.CountItems<ArrayList>(connection.GetSignatureAlgorithm(), 521, '\u0245');
        }

        /// <summary>
        /// The At accessors share one pattern: fetch the request list again, pass it with the index
        /// to ListItemGetter.x, cast the result to EncodedValue, then call one member on it. This
        /// one returns that entry's GetOsMajorVersion text and does not wrap exceptions.
        /// </summary>
        public string GetMessageAt(int index)
        {
            return ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u00EA', 219)).GetOsMajorVersion();
        }

        /// <summary>
        /// Writes text through the entry's SetText. Unlike the At getters, the At setters wrap
        /// ConnectionException.
        /// </summary>
        public void SetStringAt(int index, string value)
        {
            try
            {
                ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u02F9', 712)).SetText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Returns the entry's GetModOp code, the counterpart of SetIntAt and of the modOp argument
        /// of AddRequestWithScope.
        /// </summary>
        public int GetCountAt(int index)
        {
            return ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u024A', 635)).GetModOp();
        }

        public void SetIntAt(int index, int value)
        {
            try
            {
                ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u0217', 550)).SetModOp(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Returns the entry's GetNormalized bytes as the entry hands them back, without the
        /// SinkBase.CloneObject step the byte setters apply to incoming arrays.
        /// </summary>
        public byte[] GetBytesAt(int index)
        {
            return ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u03B8', 905)).GetNormalized();
        }

        /// <summary>
        /// Turns the same bytes GetBytesAt returns into text. Unlike GetBytesAt, it sits in a try,
        /// so a ConnectionException from the read or the decoding arrives as MelmeTroException.
        /// </summary>
        public string GetStringAt(int index)
        {
            try
            {
                // The second argument to CodecHelper.GetString comes from GetSigningCertificate on
                // the SessionBase view of the adapter, so the resulting text depends on that
                // adapter value as well as on the bytes.
                return CodecHelper.GetString(((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u0359', 872)).GetNormalized(), ((SessionBase)connection).GetSigningCertificate());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// A non-null array goes through SinkBase.CloneObject and is cast back to byte[] before
        /// SetEncoded. Null skips that call and is handed to SetEncoded as null.
        /// </summary>
        public void SetBytesAt(int index, byte[] value)
        {
            try
            {
                ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u03EA', 987)).SetEncoded(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 799, '\u0312') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Hands the array, offset and length to EncodingHelper.SliceBytes and stores the result.
        /// Unlike SetBytesAt, it has no null branch, so what SliceBytes does with its arguments
        /// decides the outcome.
        /// </summary>
        public void SetSegmentAt(int index, byte[] value, int offset, int length)
        {
            try
            {
                ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\\', 109)).SetEncoded(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Converts the string to bytes with EncodingHelper.EncodeDefault before SetEncoded, so it
        /// writes the same field as SetBytesAt. GetStringAt reads that field back through
        /// CodecHelper, a different helper.
        /// </summary>
        public void SetEncodedAt(int index, string value)
        {
            try
            {
                ((EncodedValue)ListItemGetter.x<ArrayList>(connection.GetSignatureAlgorithm(), index, '\u0309', 824)).SetEncoded(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The cast selects the int-returning GetAttachments of TransferConnection. The uncast
        /// connection.GetAttachments call in IsSslEnabled returns a bool, so the two are different
        /// members, and the cast decides which one runs.
        /// </summary>
        public int GetStatus()
        {
            return ((TransferConnection)connection).GetAttachments();
        }

        /// <summary>
        /// Maps the numeric code from GetStatus to its name. A code outside 0, 1, 2 and 6 raises a
        /// ConnectionException, which reaches the caller wrapped as MelmeTroException. For example 6
        /// gives "KERBEROS" and 3 throws.
        /// </summary>
        public string GetAuthMethodName()
        {
            try
            {
                // The read is inside the try, so a ConnectionException from the adapter here also
                // leaves as MelmeTroException, which a direct GetStatus call does not do.
                int method = GetStatus();
                switch (method)
                {
                    case 0:
                        return "SIMPLE";
                    case 1:
                        return "DIGEST_MD5";
                    case 2:
                        return "NEGOTIATE";
                    case 6:
                        return "KERBEROS";
                    default:
                        // Asn1BitString.JoinValues assembles the message from the literal pieces
                        // and the offending code. The trailing numbers are passed to it as given.
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", method, "' is invalid.", 391, 487));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Although it shares a name with an adapter member, this writes through
        /// connection.SetPhase, while SetScopeMode uses connection.SetProtocolVersion.
        /// GetAuthMethodName reads its code through GetStatus, so the write and the read go through
        /// different adapter members.
        /// </summary>
        public void SetProtocolVersion(int value)
        {
            try
            {
                connection.SetPhase(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Parses one of the four names GetAuthMethodName produces and stores its code through this
        /// class's SetProtocolVersion. For example, a trimmed text matching NEGOTIATE becomes 2 and
        /// reaches connection.SetPhase(2).
        /// </summary>
        public void SetAuthMethod(string value)
        {
            try
            {
                // Null is rejected before trimming, with its own message, and is wrapped like
                // every other failure in this method.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The as cast yields null when TrimText returns something that is not a string.
                // That skips all the comparisons and ends at the invalid-value throw.
                string name = EnumParser.TrimText<string>(value, 556, 549) as string;
                if (name != null)
                {
                    // The comparisons run in order, and the first match returns at once. How text
                    // is matched is up to SendFileOpBase.AreEqual.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SIMPLE", '\u00B1', '\u008C'))
                    {
                        SetProtocolVersion(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "DIGEST_MD5", '\u01C3', '\u01FE'))
                    {
                        SetProtocolVersion(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEGOTIATE", '\u0362', '\u035F'))
                    {
                        SetProtocolVersion(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "KERBEROS", '\u025E', '\u0263'))
                    {
                        SetProtocolVersion(6);
                        return;
                    }
                }
                // The message quotes the caller's original value, not the trimmed text.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads IsSessionConnected from the adapter.
        /// </summary>
        public bool CanPage()
        {
            return connection.IsSessionConnected();
        }

        /// <summary>
        /// Passes the flag to the adapter's ToggleConnection.
        /// </summary>
        public void SetFollowReferrals(bool value)
        {
            try
            {
                connection.ToggleConnection(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetDeleteOldRdn, the flag that SetIgnoreErrors writes.
        /// </summary>
        public bool IsChasing()
        {
            return connection.GetDeleteOldRdn();
        }

        /// <summary>
        /// Writes through SetDeleteOldRdn, so IsChasing reads what is stored here.
        /// </summary>
        public void SetIgnoreErrors(bool value)
        {
            try
            {
                connection.SetDeleteOldRdn(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the bind DN, which the constructor seeds empty and SetDn writes.
        /// </summary>
        public string GetMessage()
        {
            return connection.GetBindDn();
        }

        public void SetDn(string value)
        {
            try
            {
                connection.SetBindDn(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Gives the adapter a newly constructed FirewallSettings through ChangeFirewall. The proxy
        /// members below call GetFirewallConfig afresh each time and keep no reference, so no
        /// member of this class holds an older settings object across this call.
        /// </summary>
        public void ClearRequests()
        {
            try
            {
                connection.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetFrameworkLabel from the current firewall settings. SetBoolOption writes the
        /// same object's SetAutoDetect.
        /// </summary>
        public bool GetBoolOption()
        {
            return connection.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetBoolOption(bool value)
        {
            try
            {
                connection.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Returns the raw firewall type code. Only codes 0 to 3 can be named by GetProxyName.
        /// </summary>
        public int GetProxyType()
        {
            return connection.GetFirewallConfig().GetFirewallType();
        }

        /// <summary>
        /// Any code outside 0 to 3 raises a ConnectionException that leaves as MelmeTroException.
        /// </summary>
        public string GetProxyName()
        {
            try
            {
                // The read is inside the try, so adapter errors here are wrapped too.
                int type = GetProxyType();
                switch (type)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", type, "' is invalid.", 829, 861));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// No range check happens in this class. If SetFirewallType accepts a code outside 0 to 3,
        /// GetProxyName will later throw for it.
        /// </summary>
        public void SetProxyType(int value)
        {
            try
            {
                connection.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Same parse as SetAuthMethod but with the proxy names. For example, a trimmed text
        /// matching SOCKS5 ends as SetProxyType(3).
        /// </summary>
        public void SetProxyName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 81, 88) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '\u035F', '\u0362'))
                    {
                        SetProxyType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '\u000C', '1'))
                    {
                        SetProxyType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", '\u035B', '\u0366'))
                    {
                        SetProxyType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'X', 'e'))
                    {
                        SetProxyType(3);
                        return;
                    }
                }
                // Unmatched input, and trimmed results that are not strings, end here with the
                // caller's original text in the message.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Host of the current firewall settings, paired with SetProxyHost.
        /// </summary>
        public string GetProxyHost()
        {
            return connection.GetFirewallConfig().GetHost();
        }

        public void SetProxyHost(string value)
        {
            try
            {
                connection.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the firewall's GetPassword. The ProxyUser pair uses the firewall's Password
        /// members and the ProxyPassword pair uses its User members, so keep each getter matched
        /// with its own setter.
        /// </summary>
        public string GetProxyUser()
        {
            return connection.GetFirewallConfig().GetPassword();
        }

        public void SetProxyUser(string value)
        {
            try
            {
                connection.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Firewall port, paired with SetProxyPort, with no range check in this class.
        /// </summary>
        public int GetProxyPort()
        {
            return connection.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                connection.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the firewall's GetUser, the counterpart of SetProxyPassword.
        /// </summary>
        public string GetProxyPassword()
        {
            return connection.GetFirewallConfig().GetUser();
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                connection.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls the bool GetAttachments on the adapter itself, which is distinct from the int one
        /// that GetStatus reaches through the TransferConnection cast.
        /// </summary>
        public bool IsSslEnabled()
        {
            return connection.GetAttachments();
        }

        /// <summary>
        /// Reads GetOutputStream. SetTimeoutValue writes its counterpart through SetVersion.
        /// </summary>
        public int GetTimeoutValue()
        {
            return connection.GetOutputStream();
        }

        public void SetTimeoutValue(int value)
        {
            try
            {
                connection.SetVersion(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Local host value, which SetBindName writes through SetLocalHost.
        /// </summary>
        public string GetBindName()
        {
            return connection.GetLocalHost();
        }

        public void SetBindName(string value)
        {
            try
            {
                connection.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetMessageCounter, a separate value from the dereference mode behind GetAliasName.
        /// </summary>
        public int GetAliasPolicy()
        {
            return connection.GetMessageCounter();
        }

        public void SetAliasPolicy(int value)
        {
            try
            {
                connection.SetMessageCounter(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Page size, seeded to 0 by the constructor.
        /// </summary>
        public int GetDepth()
        {
            return connection.GetPageSize();
        }

        public void SetDepth(int value)
        {
            try
            {
                connection.SetPageSize(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetBindPassword, which SetServerName writes.
        /// </summary>
        public string GetServerName()
        {
            return connection.GetBindPassword();
        }

        public void SetServerName(string value)
        {
            try
            {
                connection.SetBindPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Counts the list from GetResponseText, which is a different list from the request list.
        /// This class only reads it: GetErrorAt casts each entry to TextValue.
        /// </summary>
        public int GetErrorCount()
        {
            return Pop3Connection.CountItems<ArrayList>(connection.GetResponseText(), 321, '\u010D');
        }

        /// <summary>
        /// Same fetch pattern as the request At accessors, but the result is cast to TextValue and
        /// its GetText is returned.
        /// </summary>
        public string GetErrorAt(int index)
        {
            return ((TextValue)ListItemGetter.x<ArrayList>(connection.GetResponseText(), index, 'j', 91)).GetText();
        }

        /// <summary>
        /// Read-only values from the adapter: GetPort returns GetResultCode, and GetRealm and
        /// GetDomain below return GetErrorMessage and GetMatchedDn. None of the three has a setter
        /// here.
        /// </summary>
        public int GetPort()
        {
            return connection.GetResultCode();
        }

        public string GetRealm()
        {
            return connection.GetErrorMessage();
        }

        public string GetDomain()
        {
            return connection.GetMatchedDn();
        }

        /// <summary>
        /// Dereference mode, seeded to 0 (NEVER) by the constructor and named by GetAliasName.
        /// </summary>
        public int GetRefMode()
        {
            return connection.GetDereferenceAliases();
        }

        public string GetAliasName()
        {
            try
            {
                // The read is inside the try. 3 gives ALWAYS, matching AliasAlways, and any code
                // outside 0 to 3 throws.
                int mode = GetRefMode();
                switch (mode)
                {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "IN_SEARCHING";
                    case 2:
                        return "FINDING_BASE_OBJECT";
                    case 3:
                        return "ALWAYS";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", mode, "' is invalid.", 517, 613));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Writes the dereference mode directly. SetAliasNameText also stores its result through
        /// this method.
        /// </summary>
        public void SetAliasMode(int value)
        {
            try
            {
                connection.SetDereferenceAliases(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Accepts only the names GetAliasName produces and stores the matching code through
        /// SetAliasMode. Null and unknown names raise MelmeTroException.
        /// </summary>
        public void SetAliasNameText(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // Holds the trimmed text, or null when TrimText returns a non-string, which goes
                // straight to the invalid-value throw.
                string name = EnumParser.TrimText<string>(value, 111, 102) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEVER", '\u0360', '\u035D'))
                    {
                        SetAliasMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "IN_SEARCHING", '\u03D9', '\u03E4'))
                    {
                        SetAliasMode(1);
                        return;
                    }
                    // For example, a trimmed text matching FINDING_BASE_OBJECT maps to 2 and
                    // reaches SetDereferenceAliases(2) via SetAliasMode.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "FINDING_BASE_OBJECT", '\u01E1', '\u01DC'))
                    {
                        SetAliasMode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", '\u01C9', '\u01F4'))
                    {
                        SetAliasMode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetReturnValues, which the constructor seeds to true.
        /// </summary>
        public bool IsPaged()
        {
            return connection.GetReturnValues();
        }

        public void SetPaged(bool value)
        {
            try
            {
                connection.SetReturnValues(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetProtocolVersion, which the constructor seeds with 2. While the adapter keeps
        /// that value, GetScopeName reports WHOLE_SUBTREE.
        /// </summary>
        public int GetScopeMode()
        {
            return connection.GetProtocolVersion();
        }

        public string GetScopeName()
        {
            try
            {
                // Only 0 to 2 have names here, so 3, which is a valid alias or proxy code, throws
                // for scope.
                int scope = GetScopeMode();
                switch (scope)
                {
                    case 0:
                        return "BASE_OBJECT";
                    case 1:
                        return "SINGLE_LEVEL";
                    case 2:
                        return "WHOLE_SUBTREE";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", scope, "' is invalid.", 521, 617));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Writes connection.SetProtocolVersion, unlike this class's SetProtocolVersion, which
        /// writes SetPhase.
        /// </summary>
        public void SetScopeMode(int value)
        {
            try
            {
                connection.SetProtocolVersion(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Same parse shape as the other name setters, but with the three scope names. For example,
        /// a trimmed text matching SINGLE_LEVEL maps to 1.
        /// </summary>
        public void SetScopeNameText(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 566, 575) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "BASE_OBJECT", '\u00CC', '\u00F1'))
                    {
                        SetScopeMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SINGLE_LEVEL", '\u00F6', '\u00CB'))
                    {
                        SetScopeMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "WHOLE_SUBTREE", '\u0086', '\u00BB'))
                    {
                        SetScopeMode(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the adapter's time limit, seeded to 0. The size limit is exposed through
        /// GetTimeLimit instead.
        /// </summary>
        public int GetMaxResults()
        {
            return connection.GetTimeLimit();
        }

        public void SetMaxResults(int value)
        {
            try
            {
                connection.SetTimeLimit(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the adapter's size limit, whatever the method name says. SetTimeLimit writes the
        /// same value.
        /// </summary>
        public int GetTimeLimit()
        {
            return connection.GetSizeLimit();
        }

        public void SetTimeLimit(int value)
        {
            try
            {
                connection.SetSizeLimit(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the adapter's host, which the constructor seeds empty.
        /// </summary>
        public string GetFilter()
        {
            return connection.GetHost();
        }

        public void SetFilter(string value)
        {
            try
            {
                connection.SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the adapter's port, paired with SetDerefMode.
        /// </summary>
        public int GetDerefMode()
        {
            return connection.GetPort();
        }

        public void SetDerefMode(int value)
        {
            try
            {
                connection.SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads the service principal, which the constructor seeds empty.
        /// </summary>
        public string GetBaseDn()
        {
            return connection.GetServicePrincipal();
        }

        public void SetBaseDn(string value)
        {
            try
            {
                connection.SetServicePrincipal(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Each Add variant appends a new CertificateRecord through SetTrustedServerCertificate. The variants differ only in
        /// which record constructor is used.
        /// </summary>
        public void AddEmptyModification()
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Builds the record from a single string.
        /// </summary>
        public void AddModification(string value)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// A non-null array is passed through SinkBase.CloneObject before the record is built. Null
        /// reaches the CertificateRecord constructor as null.
        /// </summary>
        public void AddBinaryModification(byte[] value)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 622, '\u0263') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Four-argument form with the store and subject given as strings, which are passed on as
        /// given.
        /// </summary>
        public void AddModificationFull(int type, string store, string password, string subject)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(type, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Store as a string, data as an array. Only the array goes through CloneObject, and only
        /// when it is non-null.
        /// </summary>
        public void AddBinaryModificationFull(int type, string store, string password, byte[] data)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(type, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 819, '\u033E') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Store as an array, which goes through CloneObject when non-null, and subject as a
        /// string.
        /// </summary>
        public void AddModificationWithBytes(int type, byte[] store, string password, string subject)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(type, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 250, '\u00F7') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Each array is handled on its own: each goes through CloneObject when non-null, so one
        /// may be null while the other is not.
        /// </summary>
        public void AddBothBinaryModification(int type, byte[] store, string password, byte[] data)
        {
            try
            {
                connection.SetTrustedServerCertificate(new CertificateRecord(type, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 847, '\u0342') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 626, '\u027F') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The Credential members read and write the certificate object that GetTrustedServerCertificate returns. Each call
        /// fetches it again, so they always act on whatever GetTrustedServerCertificate currently returns.
        /// </summary>
        public string GetCredentialName()
        {
            return connection.GetTrustedServerCertificate().GetValidFromText();
        }

        /// <summary>
        /// Export data of the current trusted-server certificate object. SetCredentialBytes,
        /// SetCredentialSegment and SetCredentialText all write through LoadFromData.
        /// </summary>
        public byte[] GetCredentialBytes()
        {
            return connection.GetTrustedServerCertificate().GetExportData();
        }

        /// <summary>
        /// A non-null array is loaded after the CloneObject step. Null is handed to LoadFromData as
        /// null.
        /// </summary>
        public void SetCredentialBytes(byte[] value)
        {
            try
            {
                connection.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 847, '\u0342') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Loads the SliceBytes result for the given offset and length, with no null branch in this
        /// method.
        /// </summary>
        public void SetCredentialSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Loads the EncodeDefault bytes of the string, the same encoding SetEncodedAt uses for
        /// request entries.
        /// </summary>
        public void SetCredentialText(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetValidToText, while GetCredentialName reads GetValidFromText.
        /// </summary>
        public string GetCredentialKey()
        {
            return connection.GetTrustedServerCertificate().GetValidToText();
        }

        /// <summary>
        /// Enhanced key usage text, paired with SetCredentialType.
        /// </summary>
        public string GetCredentialType()
        {
            return connection.GetTrustedServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetCredentialType(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Read-only certificate values: the SSH public key here, then the serial number, text
        /// data, private-key presence, key container and character data in the members below.
        /// </summary>
        public string GetCredentialData()
        {
            return connection.GetTrustedServerCertificate().GetSshPublicKey();
        }

        public string GetCredentialSecret()
        {
            return connection.GetTrustedServerCertificate().GetSerialNumber();
        }

        public string GetCredentialLabel()
        {
            return connection.GetTrustedServerCertificate().GetTextData();
        }

        public bool IsCredentialValid()
        {
            return connection.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetCredentialOwner()
        {
            return connection.GetTrustedServerCertificate().GetKeyContainer();
        }

        public string GetCredentialScope()
        {
            return connection.GetTrustedServerCertificate().GetCharData();
        }

        /// <summary>
        /// Key algorithm name. SetCredentialRealm writes it through SetKeyAlgorithm.
        /// </summary>
        public string GetCredentialRealm()
        {
            return connection.GetTrustedServerCertificate().GetKeyAlgorithmName();
        }

        public void SetCredentialRealm(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Version number of the certificate object, read-only here.
        /// </summary>
        public int GetCredentialLevel()
        {
            return connection.GetTrustedServerCertificate().GetVersion();
        }

        public string GetCredentialHost()
        {
            return connection.GetTrustedServerCertificate().GetFriendlyName();
        }

        public string GetCredentialAlias()
        {
            return connection.GetTrustedServerCertificate().GetSubjectSummary();
        }

        /// <summary>
        /// Store bytes. SetCredentialBlob and its segment and text forms all write through
        /// SetStoreData.
        /// </summary>
        public byte[] GetCredentialBlob()
        {
            return connection.GetTrustedServerCertificate().GetStoreBytes();
        }

        /// <summary>
        /// Non-null arrays go through CloneObject first; null is passed on as null.
        /// </summary>
        public void SetCredentialBlob(byte[] value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 642, '\u028F') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCredentialBlobSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCredentialBlobText(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetCredentialPath writes SetStorePath, so the getter and
        /// the setter reach different members of the certificate object.
        /// </summary>
        public string GetCredentialPath()
        {
            return connection.GetTrustedServerCertificate().GetDotNetLabelText();
        }

        public void SetCredentialPath(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Raw store type code. GetCredentialFormatName can name codes 0 to 17.
        /// </summary>
        public int GetCredentialFormat()
        {
            return connection.GetTrustedServerCertificate().GetStoreType();
        }

        public string GetCredentialFormatName()
        {
            try
            {
                // The read is inside the try, so adapter errors here are wrapped as well. For
                // example, 8 gives PUBLIC_KEY_FILE, and 18 throws.
                int format = GetCredentialFormat();
                switch (format)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", format, "' is invalid.", 207, 175));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// No range check happens in this class, so a stored code outside 0 to 17 will make
        /// GetCredentialFormatName throw.
        /// </summary>
        public void SetCredentialFormat(int value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Parses one of the 18 store type names through a lookup table rather than a chain of
        /// comparisons, and stores the code through SetCredentialFormat.
        /// </summary>
        public void SetCredentialFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 23, 30) as string;
                if (name != null)
                {
                    // The table is built on first use and kept in the static
                    // LookupTables.LookupTable257 from then on. The Cert and Private groups keep
                    // their own tables, so changing a code means changing all three tables and all
                    // three switches.
                    if (LookupTables.LookupTable257 == null)
                    {
                        // The capacity of 18 matches the 18 entries. If two threads reach this
                        // point together, each builds its own table with the same contents, and
                        // the later assignment is the one kept.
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
                        LookupTables.LookupTable257 = table;
                    }
                    int format;
                    // The dictionary uses the default string comparer, so the trimmed text must
                    // match a key exactly, ordinal and case-sensitive. For example, PEMKEY_BLOB
                    // gives 7 and reaches SetStoreType(7).
                    if (LookupTables.LookupTable257.TryGetValue(name, out format))
                    {
                        SetCredentialFormat(format);
                        return;
                    }
                }
                // Unlike the comparison-based name setters, this builds its message with
                // TransferPump.FormatMessage, still quoting the caller's original value.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0383', '\u0388'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Subject name. SetStoreName writes through LoadBySubject.
        /// </summary>
        public string GetStoreName()
        {
            return connection.GetTrustedServerCertificate().GetSubjectName();
        }

        public void SetStoreName(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Read-only certificate details: the subject alternative name text here, then the
        /// thumbprint and issuer texts below.
        /// </summary>
        public string GetStoreLocation()
        {
            return connection.GetTrustedServerCertificate().GetSubjectAltNameText();
        }

        public string GetStoreUser()
        {
            return connection.GetTrustedServerCertificate().GetThumbprintText();
        }

        public string GetStoreSecret()
        {
            return connection.GetTrustedServerCertificate().GetIssuerText();
        }

        /// <summary>
        /// Key usage as text, paired with SetStoreKey. GetStoreCount and SetStoreCount reach the
        /// numeric key usage flags of the same object.
        /// </summary>
        public string GetStoreKey()
        {
            return connection.GetTrustedServerCertificate().GetKeyUsageText();
        }

        public void SetStoreKey(string value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetStoreCount()
        {
            return connection.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        public void SetStoreCount(int value)
        {
            try
            {
                connection.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Private key name, read-only here.
        /// </summary>
        public string GetStoreLabel()
        {
            return connection.GetTrustedServerCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// Same shape as the SetTrustedServerCertificate variants but appends through SetSslClientCertificate, a separate collection. Records
        /// added here do not appear in the SetTrustedServerCertificate collection.
        /// </summary>
        public void AddEmptyStoreEntry()
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Each variant below matches its trusted-server counterpart argument for argument,
        /// including the null checks around CloneObject.
        /// </summary>
        public void AddStoreEntry(string value)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// A null array is passed on as null; any other array goes through CloneObject first.
        /// </summary>
        public void AddStoreBytes(byte[] value)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 605, '\u0250') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddStoreEntryFull(int type, string store, string password, string subject)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(type, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddStoreEntryBytes(int type, string store, string password, byte[] data)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(type, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 644, '\u0289') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddStoreEntryWithBytes(int type, byte[] store, string password, string subject)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(type, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 22, '\u001B') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddStoreBothBytes(int type, byte[] store, string password, byte[] data)
        {
            try
            {
                connection.SetSslClientCertificate(new CertificateRecord(type, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 930, '\u03AF') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 178, '\u00BF') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The Cert members act on the certificate object GetSslClientCertificate returns. They mirror the Credential
        /// members, which act on GetTrustedServerCertificate.
        /// </summary>
        public string GetCertName()
        {
            return connection.GetSslClientCertificate().GetValidFromText();
        }

        /// <summary>
        /// Export data of the client certificate object. As in the Credential group, the load
        /// setters below go through LoadFromData.
        /// </summary>
        public byte[] GetCertBytes()
        {
            return connection.GetSslClientCertificate().GetExportData();
        }

        public void SetCertBytes(byte[] value)
        {
            try
            {
                connection.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 517, '\u0208') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Loads the EncodeDefault bytes of the text into the client certificate object.
        /// </summary>
        public void SetCertText(string value)
        {
            try
            {
                connection.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertKey()
        {
            return connection.GetSslClientCertificate().GetValidToText();
        }

        public string GetCertType()
        {
            return connection.GetSslClientCertificate().GetEnhancedKeyUsage();
        }

        /// <summary>
        /// Writes enhanced key usage, which GetCertType reads.
        /// </summary>
        public void SetCertType(string value)
        {
            try
            {
                connection.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertData()
        {
            return connection.GetSslClientCertificate().GetSshPublicKey();
        }

        public string GetCertSecret()
        {
            return connection.GetSslClientCertificate().GetSerialNumber();
        }

        public string GetCertLabel()
        {
            return connection.GetSslClientCertificate().GetTextData();
        }

        public bool IsCertValid()
        {
            return connection.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetCertOwner()
        {
            return connection.GetSslClientCertificate().GetKeyContainer();
        }

        public string GetCertScope()
        {
            return connection.GetSslClientCertificate().GetCharData();
        }

        /// <summary>
        /// Key algorithm name, paired with SetCertRealm through SetKeyAlgorithm.
        /// </summary>
        public string GetCertRealm()
        {
            return connection.GetSslClientCertificate().GetKeyAlgorithmName();
        }

        public void SetCertRealm(string value)
        {
            try
            {
                connection.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetCertLevel()
        {
            return connection.GetSslClientCertificate().GetVersion();
        }

        public string GetCertHost()
        {
            return connection.GetSslClientCertificate().GetFriendlyName();
        }

        public string GetCertAlias()
        {
            return connection.GetSslClientCertificate().GetSubjectSummary();
        }

        /// <summary>
        /// Store bytes of the client certificate object. The three SetCertBlob forms write through
        /// SetStoreData.
        /// </summary>
        public byte[] GetCertBlob()
        {
            return connection.GetSslClientCertificate().GetStoreBytes();
        }

        public void SetCertBlob(byte[] value)
        {
            try
            {
                connection.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 711, '\u02CA') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertBlobSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertBlobText(string value)
        {
            try
            {
                connection.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetCertPath writes SetStorePath, as in the Credential
        /// group.
        /// </summary>
        public string GetCertPath()
        {
            return connection.GetSslClientCertificate().GetDotNetLabelText();
        }

        public void SetCertPath(string value)
        {
            try
            {
                connection.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Raw store type code for the client certificate object.
        /// </summary>
        public int GetCertFormat()
        {
            return connection.GetSslClientCertificate().GetStoreType();
        }

        public string GetCertFormatName()
        {
            try
            {
                // Same 18-way mapping as GetCredentialFormatName, read inside the try. For
                // example, 11 gives P7BFILE.
                int format = GetCertFormat();
                switch (format)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", format, "' is invalid.", 281, 377));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// No range check happens here, so codes outside 0 to 17 surface only when
        /// GetCertFormatName throws.
        /// </summary>
        public void SetCertFormat(int value)
        {
            try
            {
                connection.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 93, 84) as string;
                if (name != null)
                {
                    // Separate static table LookupTable258, with the same contents and the same
                    // build-once rule as the Credential group's table.
                    if (LookupTables.LookupTable258 == null)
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
                        LookupTables.LookupTable258 = table;
                    }
                    int format;
                    // Exact-match lookup of the trimmed text. For example, JKSBLOB gives 5 and
                    // reaches SetStoreType(5) on the client certificate object.
                    if (LookupTables.LookupTable258.TryGetValue(name, out format))
                    {
                        SetCertFormat(format);
                        return;
                    }
                }
                // The message quotes the caller's original value.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u02A2', '\u02A9'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyName()
        {
            return connection.GetSslClientCertificate().GetSubjectName();
        }

        /// <summary>
        /// Writes through LoadBySubject, and GetKeyName reads back GetSubjectName.
        /// </summary>
        public void SetKeyName(string value)
        {
            try
            {
                connection.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyLocation()
        {
            return connection.GetSslClientCertificate().GetSubjectAltNameText();
        }

        public string GetKeyUser()
        {
            return connection.GetSslClientCertificate().GetThumbprintText();
        }

        public string GetKeySecret()
        {
            return connection.GetSslClientCertificate().GetIssuerText();
        }

        /// <summary>
        /// Key usage text, paired with SetKeyValue. GetKeyCount and SetKeyCount reach the numeric
        /// flags.
        /// </summary>
        public string GetKeyValue()
        {
            return connection.GetSslClientCertificate().GetKeyUsageText();
        }

        public void SetKeyValue(string value)
        {
            try
            {
                connection.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetKeyCount()
        {
            return connection.GetSslClientCertificate().GetKeyUsageFlags();
        }

        public void SetKeyCount(int value)
        {
            try
            {
                connection.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyLabel()
        {
            return connection.GetSslClientCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// The Private and Public members both act on the certificate object GetPeerCertificate returns. They
        /// mirror the Credential and Cert groups.
        /// </summary>
        public string GetPrivateName()
        {
            return connection.GetPeerCertificate().GetValidFromText();
        }

        /// <summary>
        /// Export data of the peer certificate object. The Private load setters write through
        /// LoadFromData.
        /// </summary>
        public byte[] GetPrivateBytes()
        {
            return connection.GetPeerCertificate().GetExportData();
        }

        public void SetPrivateBytes(byte[] value)
        {
            try
            {
                connection.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 133, '\u0088') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPrivateSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Loads the EncodeDefault bytes of the text into the peer certificate object.
        /// </summary>
        public void SetPrivateText(string value)
        {
            try
            {
                connection.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// GetPrivateKey reads GetValidToText, while SetPrivateKey writes SetEnhancedKeyUsage,
        /// which GetPrivateType reads, so the names pair differently here than in the Credential
        /// and Cert groups.
        /// </summary>
        public string GetPrivateKey()
        {
            return connection.GetPeerCertificate().GetValidToText();
        }

        public string GetPrivateType()
        {
            return connection.GetPeerCertificate().GetEnhancedKeyUsage();
        }

        /// <summary>
        /// Writes enhanced key usage. GetPrivateType, not GetPrivateKey, reads it back.
        /// </summary>
        public void SetPrivateKey(string value)
        {
            try
            {
                connection.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPrivateData()
        {
            return connection.GetPeerCertificate().GetSshPublicKey();
        }

        public string GetPrivateSecret()
        {
            return connection.GetPeerCertificate().GetSerialNumber();
        }

        public string GetPrivateLabel()
        {
            return connection.GetPeerCertificate().GetTextData();
        }

        public bool IsPrivateValid()
        {
            return connection.GetPeerCertificate().HasPrivateKey();
        }

        public string GetPrivateOwner()
        {
            return connection.GetPeerCertificate().GetKeyContainer();
        }

        public string GetPrivateScope()
        {
            return connection.GetPeerCertificate().GetCharData();
        }

        public string GetPrivateRealm()
        {
            return connection.GetPeerCertificate().GetKeyAlgorithmName();
        }

        public void SetPrivateRealm(string value)
        {
            try
            {
                connection.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetPrivateLevel()
        {
            return connection.GetPeerCertificate().GetVersion();
        }

        public string GetPrivateHost()
        {
            return connection.GetPeerCertificate().GetFriendlyName();
        }

        public string GetPrivateAlias()
        {
            return connection.GetPeerCertificate().GetSubjectSummary();
        }

        public byte[] GetPrivateBlob()
        {
            return connection.GetPeerCertificate().GetStoreBytes();
        }

        public void SetPrivateBlob(byte[] value)
        {
            try
            {
                connection.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 440, '\u01B5') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPrivateBlobSegment(byte[] value, int offset, int length)
        {
            try
            {
                connection.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPrivateBlobText(string value)
        {
            try
            {
                connection.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPrivatePath()
        {
            return connection.GetPeerCertificate().GetDotNetLabelText();
        }

        public void SetPrivatePath(string value)
        {
            try
            {
                connection.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Raw store type code for the peer certificate object.
        /// </summary>
        public int GetPrivateFormat()
        {
            return connection.GetPeerCertificate().GetStoreType();
        }

        public string GetPrivateFormatName()
        {
            try
            {
                // Same 18-way mapping as the other FormatName getters, read inside the try. For
                // example, 16 gives XMLFILE.
                int format = GetPrivateFormat();
                switch (format)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", format, "' is invalid.", 480, 384));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPrivateFormat(int value)
        {
            try
            {
                connection.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPrivateFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 27, 18) as string;
                if (name != null)
                {
                    // Third separate static table, LookupTable259, built once on first use like
                    // the other two.
                    if (LookupTables.LookupTable259 == null)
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
                        LookupTables.LookupTable259 = table;
                    }
                    int format;
                    // Exact-match lookup. For example, PPKBLOB gives 15 and reaches
                    // SetStoreType(15) on the peer certificate object.
                    if (LookupTables.LookupTable259.TryGetValue(name, out format))
                    {
                        SetPrivateFormat(format);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0351', '\u035A'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The Public members act on the same peer certificate object as the Private members.
        /// SetPublicName writes through LoadBySubject.
        /// </summary>
        public string GetPublicName()
        {
            return connection.GetPeerCertificate().GetSubjectName();
        }

        /// <summary>
        /// Loads by subject. GetPublicName then reads GetSubjectName from the same object.
        /// </summary>
        public void SetPublicName(string value)
        {
            try
            {
                connection.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPublicLocation()
        {
            return connection.GetPeerCertificate().GetSubjectAltNameText();
        }

        public string GetPublicUser()
        {
            return connection.GetPeerCertificate().GetThumbprintText();
        }

        public string GetPublicSecret()
        {
            return connection.GetPeerCertificate().GetIssuerText();
        }

        public string GetPublicKey()
        {
            return connection.GetPeerCertificate().GetKeyUsageText();
        }

        public void SetPublicKey(string value)
        {
            try
            {
                connection.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetPublicCount()
        {
            return connection.GetPeerCertificate().GetKeyUsageFlags();
        }

        public void SetPublicCount(int value)
        {
            try
            {
                connection.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPublicLabel()
        {
            return connection.GetPeerCertificate().GetPrivateKeyName();
        }

        /// <summary>
        /// Reads GetStartMode. SetAutoMode writes its counterpart through the ProxyClient cast.
        /// </summary>
        public int GetAutoMode()
        {
            return connection.GetStartMode();
        }

        public string GetAutoModeName()
        {
            try
            {
                // Codes 0 to 3 map to AUTOMATIC, IMPLICIT, EXPLICIT and NONE. Anything else
                // throws, and the exception is wrapped.
                int mode = GetAutoMode();
                switch (mode)
                {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "IMPLICIT";
                    case 2:
                        return "EXPLICIT";
                    case 3:
                        return "NONE";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", mode, "' is invalid.", 1020, 924));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Writes the mode by calling GetRecipient on the ProxyClient view of the adapter, the same
        /// call the constructor makes with 0.
        /// </summary>
        public void SetAutoMode(int value)
        {
            try
            {
                ((ProxyClient)connection).GetRecipient(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// For example, a trimmed text matching EXPLICIT becomes 2. NONE is code 3 here, whereas it
        /// is code 0 among the proxy names.
        /// </summary>
        public void SetAutoModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 15, 6) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", '\u017F', '\u0142'))
                    {
                        SetAutoMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "IMPLICIT", '\u0255', '\u0268'))
                    {
                        SetAutoMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "EXPLICIT", '\u013D', '\u0100'))
                    {
                        SetAutoMode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '\u0375', '\u0348'))
                    {
                        SetAutoMode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Reads GetTimeoutSeconds, which the constructor seeds to 60.
        /// </summary>
        public int GetRecoveryMode()
        {
            return connection.GetTimeoutSeconds();
        }

        /// <summary>
        /// Writes through SetTimeout, replacing the constructor's 60.
        /// </summary>
        public void SetRecoveryMode(int value)
        {
            try
            {
                connection.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Passes the integer to the adapter's Abandon.
        /// </summary>
        public void SetRecoveryLevel(int value)
        {
            try
            {
                connection.Abandon(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls GetSigningCertificate on the adapter and discards the result. The caller sees only
        /// a failure of that call, as MelmeTroException.
        /// </summary>
        public void ResetRecovery()
        {
            try
            {
                connection.GetSigningCertificate();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Returns the string that the adapter's SetCulture gives back for the value.
        /// </summary>
        public string GetRecoveryText(string value)
        {
            try
            {
                return connection.SetCulture(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls GetFileSize and discards its result.
        /// </summary>
        public void ClearRecovery()
        {
            try
            {
                connection.GetFileSize();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Runs the adapter's Compare with no arguments.
        /// </summary>
        public void CommitRecovery()
        {
            try
            {
                connection.Compare();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Returns GetConfigValue for the given text, wrapped like the setters.
        /// </summary>
        public string GetRecoveryName(string value)
        {
            try
            {
                return connection.GetConfigValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls the adapter's MarkComplete.
        /// </summary>
        public void SaveRecovery()
        {
            try
            {
                connection.MarkComplete();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls the adapter's WaitShort.
        /// </summary>
        public void FlushRecovery()
        {
            try
            {
                connection.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The array goes to ExtendedOperation as given, without the CloneObject step that the
        /// certificate and request setters use.
        /// </summary>
        public void SetRecoveryBytes(string name, byte[] value)
        {
            try
            {
                connection.ExtendedOperation(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls the adapter's Abort.
        /// </summary>
        public void StartRecovery()
        {
            try
            {
                connection.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls GetDefaultHost and discards its result.
        /// </summary>
        public void StopRecovery()
        {
            try
            {
                connection.GetDefaultHost();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Passes the text to AddSignedElementId.
        /// </summary>
        public void SetRecoveryKey(string value)
        {
            try
            {
                connection.AddSignedElementId(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Passes the text to ModifyDnKeepParent.
        /// </summary>
        public void SetRecoveryLabel(string value)
        {
            try
            {
                connection.ModifyDnKeepParent(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Passes the text to the adapter's Search.
        /// </summary>
        public void SetRecoveryValue(string value)
        {
            try
            {
                connection.Search(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Calls GetTargetFilePath and discards its result.
        /// </summary>
        public void EndRecovery()
        {
            try
            {
                connection.GetTargetFilePath();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// The Notify and On methods are virtual. Each forwards its arguments, in the same order,
        /// to one listener method and does nothing while the listener is null. This one goes to
        /// OnInfo.
        /// </summary>
        public virtual void NotifyBindResult(int code, string description)
        {
            if (listener != null)
            {
                listener.OnInfo(code, description);
            }
        }

        /// <summary>
        /// Forwards the DN, message id and description to OnWarning.
        /// </summary>
        public virtual void NotifySearchEntry(string dn, int messageId, string description)
        {
            if (listener != null)
            {
                listener.OnWarning(dn, messageId, description);
            }
        }

        /// <summary>
        /// Forwards to OnError.
        /// </summary>
        public virtual void NotifyModify(int code, string description)
        {
            if (listener != null)
            {
                listener.OnError(code, description);
            }
        }

        /// <summary>
        /// Forwards to OnDebug.
        /// </summary>
        public virtual void NotifyAdd(int code, string description)
        {
            if (listener != null)
            {
                listener.OnDebug(code, description);
            }
        }

        /// <summary>
        /// Forwards all six values to OnDataReceived. The byte array is passed as received, with no
        /// CloneObject step.
        /// </summary>
        public virtual void NotifyControlResult(int messageId, string dn, int resultCode, string description, string oid, byte[] value)
        {
            if (listener != null)
            {
                listener.OnDataReceived(messageId, dn, resultCode, description, oid, value);
            }
        }

        /// <summary>
        /// Forwards to OnRecordUpdated.
        /// </summary>
        public virtual void NotifyDelete(int messageId, string dn, int resultCode, string description)
        {
            if (listener != null)
            {
                listener.OnRecordUpdated(messageId, dn, resultCode, description);
            }
        }

        /// <summary>
        /// Forwards to OnRecordInserted.
        /// </summary>
        public virtual void NotifyRename(int messageId, string dn, int resultCode, string description)
        {
            if (listener != null)
            {
                listener.OnRecordInserted(messageId, dn, resultCode, description);
            }
        }

        /// <summary>
        /// The accept array is passed by reference, so any element values the listener writes in
        /// OnRecordFlagged are visible to whoever supplied the array once the call returns.
        /// </summary>
        public virtual void NotifyCompare(int messageId, string dn, int resultCode, string description, bool[] accept)
        {
            if (listener != null)
            {
                listener.OnRecordFlagged(messageId, dn, resultCode, description, accept);
            }
        }

        /// <summary>
        /// Forwards to OnPrompt.
        /// </summary>
        public virtual void NotifyExtended(int code, string description)
        {
            if (listener != null)
            {
                listener.OnPrompt(code, description);
            }
        }

        /// <summary>
        /// Forwards to OnAlert.
        /// </summary>
        public virtual void NotifyAbandon(int code, string description)
        {
            if (listener != null)
            {
                listener.OnAlert(code, description);
            }
        }

        /// <summary>
        /// Target of IClientSession.J. Forwards to OnBinaryReceived, where the listener can write
        /// into accept as with NotifyCompare.
        /// </summary>
        public virtual void OnAddResult(byte[] data, string name, string type, string status, bool[] accept)
        {
            if (listener != null)
            {
                listener.OnBinaryReceived(data, name, type, status, accept);
            }
        }

        /// <summary>
        /// Target of IClientSession.uN. Forwards the message to OnClosed.
        /// </summary>
        public virtual void OnAbandon(string message)
        {
            if (listener != null)
            {
                listener.OnClosed(message);
            }
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IClientSession reference. It calls
        /// the virtual OnAddResult, so a subclass override of OnAddResult also changes this path,
        /// and the certificate, subject and issuer arrive there as data, name and type.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnAddResult(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// Routes to the virtual OnAbandon, so overriding OnAbandon covers this interface path as
        /// well.
        /// </summary>
        void IClientSession.uN(string message)
        {
            OnAbandon(message);
        }
    }
}
