/*
 * Wraps one SmtpSession behind a flat get/set API for message settings, firewall settings,
 * recipient lists and session commands, and forwards its IRowWriter2 calls to an optional
 * IRecordSink. The constructor creates the session, passing this instance to it, then seeds its
 * numeric and text settings; Dispose releases it. Setters and commands catch ConnectionException
 * from the session and rethrow it wrapped in ErrorCodeException, while plain getters return the
 * session value cast to the expected type with no catch at all. The *Name methods translate
 * between the integer codes declared at the top and their string names, and report bad values
 * through the same wrapping.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using QuadeRix;
using MelmeTro;
namespace QuadeRix
{
    /// <summary>
    /// Implements IRowWriter2 through the virtual forwarding methods at the end of the class, and
    /// IDisposable to release the owned SmtpSession.
    /// </summary>
    internal class MailClientConfig : QuadeRix.IRowWriter2, IDisposable
    {
        /// <summary>
        /// Authentication codes; 3 and 5 are skipped, and GetAuthTypeName fails with
        /// ErrorCodeException for any code outside these six.
        /// </summary>
        public const int AuthUserPassword = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthSaslPlain = 4;
        public const int AuthKerberos = 6;
        public const int AuthXOAuth2 = 7;
        /// <summary>
        /// Firewall codes 0 to 3, tied to the names NONE, TUNNEL, SOCKS4 and SOCKS5 by
        /// GetFirewallTypeName and SetFirewallTypeName.
        /// </summary>
        public const int FirewallNone = 0;
        public const int FirewallTunnel = 1;
        public const int FirewallSocks4 = 2;
        public const int FirewallSocks5 = 3;
        /// <summary>
        /// Priority codes as translated by GetPriorityName and SetPriorityName; SetPriority hands
        /// them to the session's SetImportance.
        /// </summary>
        public const int PriorityUnspecified = 0;
        public const int PriorityHigh = 1;
        public const int PriorityNormal = 2;
        public const int PriorityLow = 3;
        /// <summary>
        /// Importance codes as translated by GetImportanceName and SetImportanceName; SetImportance
        /// hands them to the session's SetPriority. Sensitivity has no constants: its names map to
        /// 0 UNSPECIFIED, 1 PERSONAL, 2 PRIVATE and 3 COMPANY_CONFIDENTIAL.
        /// </summary>
        public const int ImportanceUnspecified = 0;
        public const int ImportanceNormal = 1;
        public const int ImportanceUrgent = 2;
        public const int ImportanceNonUrgent = 3;

        /// <summary>
        /// Builds an instance with no event sink, so the IRowWriter2 methods below drop every call
        /// until SetEventSink supplies one.
        /// </summary>
        public MailClientConfig() : this(null)
        {
        }

        /// <summary>
        /// The owned session behind every accessor; it is null after Dispose or when the
        /// SmtpSession constructor threw, and any accessor called then fails with
        /// NullReferenceException.
        /// </summary>
        private SmtpSession smtp = null;

        /// <summary>
        /// Receiver for forwarded events; may be null, which each forwarding method checks before
        /// calling it.
        /// </summary>
        private IRecordSink eventHandler = null;

        public MailClientConfig(IRecordSink h)
        {
            // The sink is stored before the session is created, so it is already in place if the
            // session calls back while being constructed.
            eventHandler = h;
            // A ConnectionException from any step ends the seeding at that point without failing
            // construction; if it comes from the SmtpSession constructor itself, smtp stays null.
            try
            {
                // The session receives this instance in both constructor arguments.
                smtp = new SmtpSession(this, this);
                // Numeric settings are seeded with 0 through the same session calls the setters
                // use: SetPhase is what SetAuthType calls (0 = AuthUserPassword), SetImportance is
                // what SetPriority calls (0 = PriorityUnspecified), and SetPriority below is what
                // SetImportance calls (0 = ImportanceUnspecified).
                smtp.SetPhase(0);
                smtp.SetBccAddress("");
                smtp.SetCcAddress("");
                smtp.SetReturnReceipt("");
                smtp.SetFrom("");
                smtp.SetImportance(0);
                smtp.SetHeaderTextChecked("");
                smtp.SetBodyText("");
                smtp.SetPriority(0);
                smtp.SetDispositionTo("");
                smtp.SetReplyTo("");
                smtp.SetReturnPath("");
                smtp.SetToAddress("");
                // 0 is the code GetSensitivityName maps to UNSPECIFIED.
                smtp.SetSensitivity(0);
                smtp.SetSubject("");
                // The 60 goes through smtp.SetTimeout, the call SetRetryCount makes, not
                // SetTimeout5, which this class's SetTimeout uses.
                smtp.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// A second call finds smtp null and does nothing; after the first call, every member
        /// except SetEventSink and the event forwarders dereferences the null session.
        /// </summary>
        public void Dispose()
        {
            if (smtp != null)
            {
                smtp.Dispose();
                smtp = null;
            }
        }

        /// <summary>
        /// Replaces or clears the sink at any time; later forwarded calls use the new value, and
        /// passing null silences them.
        /// </summary>
        public void SetEventSink(IRecordSink h)
        {
            eventHandler = h;
        }

        // PropertyGet/PropertySet Methods

        public bool IsEnabled()
        {
            // Unboxing a non-bool value throws InvalidCastException, and a null value throws
            // NullReferenceException; getters have no catch, so neither becomes
            // ErrorCodeException.
            return (bool)smtp.GetUseEhlo();
        }

        public void SetEnabled(bool enabled)
        {
            try
            {
                smtp.SetUseEhlo(enabled);
            }
            catch (ConnectionException ex)
            {
                // The wrapping means callers of setters never see a raw ConnectionException; any
                // other exception type passes through unchanged.
                throw new ErrorCodeException(ex);
            }
        }

        public int GetAuthType()
        {
            // The code comes from the session's GetAttachments value, unboxed to int.
            return (int)smtp.GetAttachments();
        }

        /// <summary>
        /// Translates the current code to its name, for example 6 to KERBEROS; a code of 3, which
        /// no constant uses, takes the default branch, and its ConnectionException is caught below
        /// and rethrown as ErrorCodeException.
        /// </summary>
        public string GetAuthTypeName()
        {
            int g;
            try
            {
                g = GetAuthType();
                switch (g)
                {
                    case 0: return "USER_PASSWORD";
                    case 1: return "CRAMMD5";
                    case 2: return "NTLM";
                    case 4: return "SASLPLAIN";
                    case 6: return "KERBEROS";
                    case 7: return "XOAUTH2";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", g, "' is invalid.", 962, 930));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetAuthType(int authType)
        {
            try
            {
                // The int is forwarded without checking it against the Auth constants; only
                // SetAuthTypeName restricts input to the six names.
                smtp.SetPhase(authType);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetAuthTypeName(string authType)
        {
            try
            {
                // Null is rejected up front with its own message instead of reaching
                // EnumParser.TrimText.
                if (authType == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // Matching works on what EnumParser.TrimText returns, not on authType itself; a
                // non-string result skips the switch and falls through to the invalid-value throw.
                Object enumVal = EnumParser.TrimText<string>(authType, 620, 613);
                if (enumVal is string)
                {
                    // A string switch compares exactly, case included; each match returns at once,
                    // so reaching the throw below means no name matched. For example, "NTLM" leads
                    // to SetAuthType(2).
                    switch ((string)enumVal)
                    {
                        case "USER_PASSWORD": { SetAuthType(0); return; }
                        case "CRAMMD5": { SetAuthType(1); return; }
                        case "NTLM": { SetAuthType(2); return; }
                        case "SASLPLAIN": { SetAuthType(4); return; }
                        case "KERBEROS": { SetAuthType(6); return; }
                        case "XOAUTH2": { SetAuthType(7); return; }
                    }
                }
                // The message quotes the caller's original authType, not the TrimText result.
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", authType, "' is invalid.", '\u034F', '\u0344'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetHostName()
        {
            // as string yields null when the session value is not a string, whereas the (string)
            // casts in other getters throw InvalidCastException.
            return smtp.GetBccAddress() as string;
        }

        public void SetHostName(string hostName)
        {
            try
            {
                smtp.SetBccAddress(hostName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetUserName()
        {
            return (string)smtp.GetCcAddress();
        }

        public void SetUserName(string userName)
        {
            try
            {
                smtp.SetCcAddress(userName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The password is handed to the session's SetHostName, and this class has no getter for
        /// it.
        /// </summary>
        public void SetPassword(string password)
        {
            try
            {
                smtp.SetHostName(password);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public bool IsSecureConnection()
        {
            return (bool)smtp.GetUseSsl();
        }

        public void SetSecureConnection(bool secure)
        {
            try
            {
                smtp.SetUseSsl(secure);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetSubject()
        {
            return (string)smtp.GetReturnReceipt();
        }

        public void SetSubject(string subject)
        {
            try
            {
                smtp.SetReturnReceipt(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Hands a newly constructed FirewallSettings to the session. Each firewall accessor below
        /// fetches smtp.GetFirewall() again on every call, so after this they act on whatever
        /// object the session returns.
        /// </summary>
        public void ResetSettings()
        {
            try
            {
                smtp.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public bool IsFirewallEnabled()
        {
            return (bool)smtp.GetFirewall().GetFrameworkLabel();
        }

        public void SetFirewallEnabled(bool autoDetect)
        {
            try
            {
                smtp.GetFirewall().SetAutoDetect(autoDetect);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetFirewallType()
        {
            return (int)smtp.GetFirewall().GetFirewallType();
        }

        /// <summary>
        /// Same translation scheme as GetAuthTypeName over the four firewall codes: 3 gives SOCKS5,
        /// and 4 ends as ErrorCodeException.
        /// </summary>
        public string GetFirewallTypeName()
        {
            int g;
            try
            {
                g = this.GetFirewallType();
                switch (g)
                {
                    case 0: return "NONE";
                    case 1: return "TUNNEL";
                    case 2: return "SOCKS4";
                    case 3: return "SOCKS5";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", g, "' is invalid.", 657, 753));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetFirewallType(int firewallType)
        {
            try
            {
                smtp.GetFirewall().SetFirewallType(firewallType);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetFirewallTypeName(string firewallType)
        {
            try
            {
                if (firewallType == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                Object enumVal = EnumParser.TrimText<string>(firewallType, 399, 390);
                // The TrimText result is cast with (string), so a non-string result throws
                // InvalidCastException, which the ConnectionException catch does not wrap; a null
                // result goes to the invalid-value branch.
                if ((string)enumVal != null)
                {
                    // Candidates are tried in order through SendFileOpBase.AreEqual, and the first
                    // match sets the code, so "SOCKS4" ends in SetFirewallType(2); if none
                    // matches, the invalid-value exception is thrown.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "NONE", 'ʸ', 'ʅ')) { SetFirewallType(0); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "TUNNEL", 'Ǹ', 'ǅ')) { SetFirewallType(1); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "SOCKS4", 'ʾ', 'ʃ')) { SetFirewallType(2); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "SOCKS5", 'Ό', 'α')) { SetFirewallType(3); }
                    else { throw new ConnectionException("The Enum string value '" + firewallType + "' is invalid."); }
                }
                else
                {
                    throw new ConnectionException("The Enum string value '" + firewallType + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetFirewallHost()
        {
            return smtp.GetFirewall().GetHost() as string;
        }

        public void SetFirewallHost(string firewallHost)
        {
            try
            {
                smtp.GetFirewall().SetHost(firewallHost);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The firewall user pair goes through the firewall object's Password accessors, and the
        /// firewall password pair through its User accessors.
        /// </summary>
        public string GetFirewallUser()
        {
            return (string)smtp.GetFirewall().GetPassword();
        }

        public void SetFirewallUser(string firewallUser)
        {
            try
            {
                smtp.GetFirewall().SetPassword(firewallUser);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetFirewallPort()
        {
            return (int)smtp.GetFirewall().GetPort();
        }

        public void SetFirewallPort(int firewallPort)
        {
            try
            {
                smtp.GetFirewall().SetPort(firewallPort);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetFirewallPassword()
        {
            return smtp.GetFirewall().GetUser() as string;
        }

        public void SetFirewallPassword(string firewallPassword)
        {
            try
            {
                smtp.GetFirewall().SetUser(firewallPassword);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetCharset()
        {
            return smtp.GetFrom() as string;
        }

        public void SetCharset(string charset)
        {
            try
            {
                smtp.SetFrom(charset);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// There is no setter; the value is the session's IsIdle result unboxed to bool.
        /// </summary>
        public bool IsAutoDetect()
        {
            return (bool)smtp.IsIdle();
        }

        /// <summary>
        /// Priority is stored through the session's importance accessors, and Importance below
        /// through its priority accessors; the codes follow the Priority* constants.
        /// </summary>
        public int GetPriority()
        {
            return (int)smtp.GetImportance();
        }

        /// <summary>
        /// Maps 0 to 3 to the Priority* names, so PriorityLow (3) gives LOW; any value outside 0 to
        /// 3 ends as ErrorCodeException.
        /// </summary>
        public string GetPriorityName()
        {
            int g;
            try
            {
                g = this.GetPriority();
                switch (g)
                {
                    case 0: return "UNSPECIFIED";
                    case 1: return "HIGH";
                    case 2: return "NORMAL";
                    case 3: return "LOW";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", g, "' is invalid.", 211, 179));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetPriority(int priority)
        {
            try
            {
                smtp.SetImportance(priority);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetPriorityName(string priority)
        {
            try
            {
                if (priority == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // Follows the same null test and ordered AreEqual checks as SetFirewallTypeName;
                // "HIGH" leads to SetPriority(1).
                Object enumVal = EnumParser.TrimText<string>(priority, 229, 236);
                if ((string)enumVal != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "UNSPECIFIED", 'Ì', 'ñ')) { SetPriority(0); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "HIGH", 'ď', 'Ĳ')) { SetPriority(1); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "NORMAL", 'Ã', 'þ')) { SetPriority(2); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "LOW", 'ʑ', 'ʬ')) { SetPriority(3); }
                    else { throw new ConnectionException("The Enum string value '" + priority + "' is invalid."); }
                }
                else
                {
                    throw new ConnectionException("The Enum string value '" + priority + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// There is no setter; the text comes from the session's GetResponseText.
        /// </summary>
        public string GetContent()
        {
            return smtp.GetResponseText() as string;
        }

        public string GetTextBody()
        {
            return smtp.GetLocalHost() as string;
        }

        public void SetTextBody(string textBody)
        {
            try
            {
                smtp.SetLocalHost(textBody);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// This getter reads the session's GetConnectionState unboxed to int, while SetTimeout
        /// writes SetTimeout5.
        /// </summary>
        public int GetTimeout()
        {
            return (int)smtp.GetConnectionState();
        }

        public void SetTimeout(int timeout)
        {
            try
            {
                smtp.SetTimeout5(timeout);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetReplyTo()
        {
            return (string)smtp.GetHostName();
        }

        public void SetReplyTo(string replyTo)
        {
            try
            {
                smtp.SetHeaderTextChecked(replyTo);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public byte[] GetAttachmentData()
        {
            return (byte[])smtp.GetBodyBytes();
        }

        /// <summary>
        /// All three setters below end in smtp.SetBodyBytes, so the last call wins whichever form
        /// it used.
        /// </summary>
        public void SetAttachmentData(byte[] data)
        {
            try
            {
                smtp.SetBodyBytes(data);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Only the window selected by dataOffset and dataLength, as cut by
        /// EncodingHelper.SliceBytes, is passed on; an exception from SliceBytes is wrapped only if
        /// it is a ConnectionException.
        /// </summary>
        public void SetAttachmentDataRange(byte[] dataB, int dataOffset, int dataLength)
        {
            try
            {
                smtp.SetBodyBytes(EncodingHelper.SliceBytes(dataB, dataOffset, dataLength));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The string is converted to bytes by EncodingHelper.EncodeDefault before being stored, so
        /// the stored form is bytes, not the string.
        /// </summary>
        public void SetAttachmentFromString(string data)
        {
            try
            {
                smtp.SetBodyBytes(EncodingHelper.EncodeDefault(data));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetSubjectLine()
        {
            return (string)smtp.GetDate();
        }

        public void SetSubjectLine(string subjectLine)
        {
            try
            {
                smtp.SetDate(subjectLine);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Counts the list from smtp.GetRecipients(). The add, remove and clear methods, GetCcCount
        /// and the Cc, Bcc and flag accessors use smtp.GetRecipientList() instead, so
        /// GetRecipientAt, GetRecipientAddress and their setters take indexes in terms of this
        /// count.
        /// </summary>
        public int GetRecipientCount()
        {
            return Pop3Connection.CountItems<ArrayList>(smtp.GetRecipients(), 146, 'Þ');
        }

        public string GetRecipientAt(int index)
        {
            // Fetches the item at index through ListItemGetter.GetItem and casts it to
            // TextAccumulator2; an item of another type throws InvalidCastException, which is
            // never wrapped.
            return (string)((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipients(), index, '\u008E', 191)).GetFrameworkLabel();
        }

        /// <summary>
        /// Edits the fetched item through SetText; the list itself is not changed.
        /// </summary>
        public void SetRecipientAt(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipients(), index, 'ä', 213)).SetText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Reads the same item as GetRecipientAt but returns its GetBuffer value via as string,
        /// giving null for a non-string.
        /// </summary>
        public string GetRecipientAddress(int index)
        {
            return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipients(), index, 'ȥ', 532)).GetBuffer() as string;
        }

        public void SetRecipientAddress(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipients(), index, 'Ĺ', 264)).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetLastError()
        {
            return (string)smtp.GetHeaders();
        }

        public string GetLastWarning()
        {
            return smtp.GetMessageId() as string;
        }

        public void SetCustomHeader(string header)
        {
            try
            {
                smtp.SetMessageId(header);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Removes through BusException.RemoveItemAt on GetRecipientList; the list operations have
        /// no catch, so every exception reaches the caller as thrown.
        /// </summary>
        public void RemoveRecipientAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(smtp.GetRecipientList(), index, 'ɩ', 'ȯ');
        }

        public void ClearRecipients()
        {
            ListClearer.ClearList<ArrayList>(smtp.GetRecipientList(), '\u0315', '\u0346');
        }

        /// <summary>
        /// The three Add methods differ only in the DisplayText constructor they use: no arguments,
        /// an address, or an address plus an int kind. Each passes the new object with
        /// GetRecipientList to SessionHandler.CollectState.
        /// </summary>
        public void AddRecipient()
        {
            SessionHandler.CollectState<ArrayList, object>(smtp.GetRecipientList(), new DisplayText(), 368, 277);
        }

        public void AddRecipientAddress(string address)
        {
            SessionHandler.CollectState<ArrayList, object>(smtp.GetRecipientList(), new DisplayText(address), 254, 155);
        }

        public void AddRecipientNamed(string address, int kind)
        {
            SessionHandler.CollectState<ArrayList, object>(smtp.GetRecipientList(), new DisplayText(address, kind), 986, 959);
        }

        /// <summary>
        /// Counts GetRecipientList, the list that the DisplayText accessors below and
        /// RemoveRecipientAt index into.
        /// </summary>
        public int GetCcCount()
        {
            return Pop3Connection.CountItems<ArrayList>(smtp.GetRecipientList(), 432, 'Ǽ');
        }

        /// <summary>
        /// Each DisplayText accessor fetches the item at index and uses a different member of it:
        /// Fragment for Cc, Value for the Cc address, Separator for Bcc and Count for the flags.
        /// </summary>
        public string GetCcAt(int index)
        {
            return (string)((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'Í', 252)).GetFragment();
        }

        public void SetCcAt(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'ï', 222)).SetFragment(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetCcAddress(int index)
        {
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'Δ', 933)).GetValue() as string;
        }

        public void SetCcAddress(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, '\u0081', 176)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetBccAt(int index)
        {
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'ø', 201)).GetSeparator() as string;
        }

        public void SetBccAt(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, '\u0083', 178)).SetSeparator(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The item's GetCount value is unboxed to int; SetRecipientFlags writes the same item's
        /// SetCount.
        /// </summary>
        public int GetRecipientFlags(int index)
        {
            return (int)((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'è', 217)).GetCount();
        }

        public void SetRecipientFlags(int index, int flags)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(smtp.GetRecipientList(), index, 'Ɓ', 432)).SetCount(flags);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetSender()
        {
            return smtp.GetBodyText() as string;
        }

        public void SetSender(string sender)
        {
            try
            {
                smtp.SetBodyText(sender);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetCharsetName()
        {
            return smtp.GetMessageText() as string;
        }

        public void SetCharsetName(string charsetName)
        {
            try
            {
                smtp.SetOtherHeaders(charsetName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetFileName()
        {
            return (string)smtp.GetPassword();
        }

        public void SetFileName(string fileName)
        {
            try
            {
                smtp.SetPassword(fileName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetImportance()
        {
            return (int)smtp.GetPriority();
        }

        /// <summary>
        /// Maps 0 to 3 to the Importance* names, so ImportanceUrgent (2) gives URGENT.
        /// </summary>
        public string GetImportanceName()
        {
            int g;
            try
            {
                g = GetImportance();
                switch (g)
                {
                    case 0: return "UNSPECIFIED";
                    case 1: return "NORMAL";
                    case 2: return "URGENT";
                    case 3: return "NON_URGENT";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", g, "' is invalid.", 889, 793));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetImportance(int importance)
        {
            try
            {
                smtp.SetPriority(importance);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetImportanceName(string importance)
        {
            try
            {
                if (importance == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                Object enumVal = EnumParser.TrimText<string>(importance, 386, 395);
                // The is string test sends a non-string TrimText result to the invalid-value
                // branch instead of throwing InvalidCastException; "NON_URGENT" leads to
                // SetImportance(3).
                if (enumVal is string)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "UNSPECIFIED", 'Ɍ', 'ɱ')) { SetImportance(0); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "NORMAL", 'Q', 'l')) { SetImportance(1); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "URGENT", 'w', 'J')) { SetImportance(2); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "NON_URGENT", 'd', 'Y')) { SetImportance(3); }
                    else { throw new ConnectionException("The Enum string value '" + importance + "' is invalid."); }
                }
                else
                {
                    throw new ConnectionException("The Enum string value '" + importance + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetReplyAddress()
        {
            return smtp.GetDispositionTo() as string;
        }

        public void SetReplyAddress(string replyAddress)
        {
            try
            {
                smtp.SetDispositionTo(replyAddress);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetOrganization()
        {
            return (string)smtp.GetReplyTo();
        }

        public void SetOrganization(string organization)
        {
            try
            {
                smtp.SetReplyTo(organization);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetDisplayName()
        {
            return smtp.GetReturnPath() as string;
        }

        public void SetDisplayName(string displayName)
        {
            try
            {
                smtp.SetReturnPath(displayName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetHeaderValue()
        {
            return (string)smtp.GetToAddress();
        }

        public void SetHeaderValue(string headerValue)
        {
            try
            {
                smtp.SetToAddress(headerValue);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetSensitivity()
        {
            return (int)smtp.GetSensitivity();
        }

        /// <summary>
        /// With no constants for sensitivity, this switch and SetSensitivityName are where 0 to 3
        /// are tied to names; 3 gives COMPANY_CONFIDENTIAL.
        /// </summary>
        public string GetSensitivityName()
        {
            int g;
            try
            {
                g = this.GetSensitivity();
                switch (g)
                {
                    case 0: return "UNSPECIFIED";
                    case 1: return "PERSONAL";
                    case 2: return "PRIVATE";
                    case 3: return "COMPANY_CONFIDENTIAL";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", g, "' is invalid.", 165, 197));
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetSensitivity(int sensitivity)
        {
            try
            {
                smtp.SetSensitivity(sensitivity);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetSensitivityName(string sensitivity)
        {
            try
            {
                if (sensitivity == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // Same scheme as SetImportanceName, ending in SetSensitivity with the matched
                // code; "PRIVATE" gives 2.
                Object enumVal = EnumParser.TrimText<string>(sensitivity, 402, 411);
                if (enumVal is string)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "UNSPECIFIED", 'ή', 'Γ')) { SetSensitivity(0); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "PERSONAL", 'ƥ', 'Ƙ')) { SetSensitivity(1); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "PRIVATE", 'ǀ', 'ǽ')) { SetSensitivity(2); }
                    else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumVal, "COMPANY_CONFIDENTIAL", 'Ŕ', 'ũ')) { SetSensitivity(3); }
                    else { throw new ConnectionException("The Enum string value '" + sensitivity + "' is invalid."); }
                }
                else
                {
                    throw new ConnectionException("The Enum string value '" + sensitivity + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetHeaderName()
        {
            return smtp.GetSubject() as string;
        }

        public void SetHeaderName(string headerName)
        {
            try
            {
                smtp.SetSubject(headerName);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Reads the session's GetTimeoutSeconds; SetRetryCount writes smtp.SetTimeout, the call
        /// the constructor used to seed 60.
        /// </summary>
        public int GetRetryCount()
        {
            return (int)smtp.GetTimeoutSeconds();
        }

        public void SetRetryCount(int retryCount)
        {
            try
            {
                smtp.SetTimeout(retryCount);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetBoundary()
        {
            return smtp.GetAuthUser() as string;
        }

        public void SetBoundary(string boundary)
        {
            try
            {
                smtp.SetAuthUser(boundary);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Only the session call is inside the try; the (string) cast runs afterwards, so a
        /// non-string result throws InvalidCastException unwrapped.
        /// </summary>
        public string EncodeText(string text)
        {
            object result;
            try
            {
                result = smtp.GetConfigValue(text);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
            return (string)result;
        }

        /// <summary>
        /// Each session command forwards to one SmtpSession method and rewraps ConnectionException
        /// as ErrorCodeException; this class enforces no order among the commands.
        /// </summary>
        public void Connect()
        {
            try
            {
                smtp.Connect();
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
                smtp.Disconnect();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Flush()
        {
            try
            {
                smtp.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Login(string value)
        {
            try
            {
                smtp.AddSignedElementId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Logout()
        {
            try
            {
                smtp.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Authenticate(string value)
        {
            try
            {
                smtp.SendQueuedFiles(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Unlike EncodeText, the result is converted with as string, so a non-string result
        /// returns null instead of throwing.
        /// </summary>
        public string ReadHeader(string name)
        {
            object result;
            try
            {
                result = smtp.SetLocalFilePath(name);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
            return result as string;
        }

        public void Send()
        {
            try
            {
                smtp.ResetSession();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Receive()
        {
            try
            {
                smtp.Quit();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Quit()
        {
            try
            {
                smtp.SendSaml();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void Noop()
        {
            try
            {
                smtp.SendSend();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Close only sends a command through the session; the session object stays allocated until
        /// Dispose.
        /// </summary>
        public void Close()
        {
            try
            {
                smtp.SendSoml();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The Stream must be a StreamWrapper: any other Stream makes the cast throw
        /// InvalidCastException, which is not wrapped, while null passes the cast unchanged.
        /// </summary>
        public void SetMessageStream(System.IO.Stream dataStream)
        {
            try
            {
                smtp.SetBodyStream((StreamWrapper)dataStream);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetContentId(string contentId)
        {
            try
            {
                smtp.AddVerifyRecipient(contentId);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException(ex);
            }
        }


        /// <summary>
        /// Each IRowWriter2 member below passes its arguments unchanged to one IRecordSink method
        /// when a sink is set, and does nothing otherwise; they are virtual, so a subclass can
        /// intercept them.
        /// </summary>
        public virtual void WriteRecord(string connection, int code, string description)
        {
            if (eventHandler != null) eventHandler.OnMessageSent(connection, code, description);
        }

        public virtual void ClearRow(int status)
        {
            if (eventHandler != null) eventHandler.OnStatusChanged(status);
        }

        public virtual void OnResult(int code, string description)
        {
            if (eventHandler != null) eventHandler.OnErrorReceived(code, description);
        }

        public virtual void FlushRows(string message)
        {
            if (eventHandler != null) eventHandler.OnLoginFailed(message);
        }

        public virtual void SetColumn(int code, string text)
        {
            if (eventHandler != null) eventHandler.OnResponseReceived(code, text);
        }

        public virtual void RemoveColumn(int code)
        {
            if (eventHandler != null) eventHandler.OnTimeout(code);
        }

        public virtual void WriteRange(int recipient, long bytesTransferred, int percentDone)
        {
            if (eventHandler != null) eventHandler.OnDataReceived(recipient, bytesTransferred, percentDone);
        }
    }
}
