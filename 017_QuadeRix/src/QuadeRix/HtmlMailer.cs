/*
 * Wraps one mail-sending object, the PgpStreamProcessorBase held in the mailer field, behind flat
 * get and set methods. These cover message headers, the attachment, inline image and recipient
 * lists, authentication, firewall settings and three certificate records, plus commands such as
 * Connect, Disconnect, ProcessQueue and QueueMessage. The constructor builds that object with this
 * instance passed for both arguments and seeds it with default values. Dispose releases it, and
 * every other member reads the field without a null check, so they all need a live, undisposed
 * instance. Numeric option codes have paired name methods that translate to and from upper-case
 * names and raise an error for anything outside the known set. Callbacks that arrive at the On...
 * methods and the two IClientSession members are forwarded to the ISlotWriter kept in a
 * LocalContext, when one is set.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
    /// <summary>
    /// Public facade over a PgpStreamProcessorBase. Each property and method passes through to that
    /// object, and every ConnectionException it throws is rethrown wrapped in MelmeTroException.
    /// Plain getters have no such wrapping and pass whatever they raise straight through.
    /// </summary>
    internal class HtmlMailer : ConnectionBase6, ILogWriter, IClientSession, IDisposable
    {
        /// <summary>
        /// Authentication mechanism codes, matched one for one by the names in GetAuthMechanismName
        /// and SetAuthMechanism(string). Codes 3 and 5 have no constant and no name, so
        /// GetAuthMechanismName throws for them even though SetAuthMechanism(int) passes them on
        /// without a check.
        /// </summary>
        public const int AuthUserPassword = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthSaslPlain = 4;
        public const int AuthKerberos = 6;
        public const int AuthXOAuth2 = 7;
        /// <summary>
        /// Firewall type codes 0 to 3. They follow the same order as the names NONE, TUNNEL, SOCKS4
        /// and SOCKS5 used by GetFirewallTypeName and SetFirewallType(string), so renumbering one
        /// side means renumbering the other.
        /// </summary>
        public const int FirewallNone = 0;
        public const int FirewallTunnel = 1;
        public const int FirewallSocks4 = 2;
        public const int FirewallSocks5 = 3;
        /// <summary>
        /// Importance codes: 1 is HIGH and 3 is LOW, so a larger number does not mean more
        /// important. GetImportanceName and SetImportance(string) depend on exactly this numbering.
        /// </summary>
        public const int ImportanceUnspecified = 0;
        public const int ImportanceHigh = 1;
        public const int ImportanceNormal = 2;
        public const int ImportanceLow = 3;
        /// <summary>
        /// Priority codes, where 2 is URGENT and 3 is NON_URGENT. GetPriorityName and
        /// SetPriority(string) use the same numbering.
        /// </summary>
        public const int PriorityUnspecified = 0;
        public const int PriorityNormal = 1;
        public const int PriorityUrgent = 2;
        public const int PriorityNonUrgent = 3;
        /// <summary>
        /// Sensitivity codes 0 to 3, kept in step with the four names handled by GetSensitivityName
        /// and SetSensitivity(string). The constructor seeds importance, priority and sensitivity
        /// with 0, which is the unspecified value of each.
        /// </summary>
        public const int SensitivityUnspecified = 0;
        public const int SensitivityPersonal = 1;
        public const int SensitivityPrivate = 2;
        public const int SensitivityCompanyConfidential = 3;

        /// <summary>
        /// The inner object that every member delegates to. It is null after Dispose. It also stays
        /// null if its own constructor throws a ConnectionException, because the constructor below
        /// swallows that exception after the field was set to null.
        /// </summary>
        private PgpStreamProcessorBase mailer;
        /// <summary>
        /// Holds the listener in its owner field. It is created once in the constructor and never
        /// reassigned, so SetWriter and every callback work on the same context object.
        /// </summary>
        private LocalAddresses.LocalContext context;

        /// <summary>
        /// Builds an instance with no listener. Callbacks are dropped until SetWriter supplies one.
        /// </summary>
        public HtmlMailer() : this((ISlotWriter)null)
        {
        }

        /// <summary>
        /// The context is created and the listener stored before the inner object exists, so any
        /// callback made during construction already finds a context to read.
        /// </summary>
        public HtmlMailer(ISlotWriter writer)
        {
            context = new LocalAddresses.LocalContext();
            mailer = null;
            context.owner = writer;
            try
            {
                // This instance is passed for both constructor parameters, so calls that the inner
                // object makes on either reference land on this class's own methods, such as the
                // IClientSession members at the end.
                mailer = new PgpStreamProcessorBase(this, this);
                // The defaults are applied in order. If any call throws a ConnectionException, the
                // catch below ends the sequence and the later defaults are never applied, yet the
                // half-configured instance is still returned.
                mailer.SetPhase(0);
                mailer.SetBccAddress("");
                mailer.SetCcAddress("");
                mailer.SetReturnReceipt("");
                mailer.SetFrom("");
                mailer.SetImportance(0);
                ((SmtpSession)mailer).SetHeaderTextChecked("");
                mailer.SetContentText("");
                // SetToAddress is called here on mailer directly and again further down through an
                // SmtpSession cast. A cast binds a call to the member that SmtpSession exposes,
                // which need not be the one reached through mailer's declared type, so the two
                // calls can run different methods.
                mailer.SetToAddress("");
                mailer.SetBypassHtmlConverter(true);
                mailer.SetPriority(0);
                mailer.SetDispositionTo("");
                ((SmtpSession)mailer).SetReplyTo("");
                ((SmtpSession)mailer).SetToAddress("");
                // The ProxyClient call that follows is the same call SetSslStartMode(int) makes,
                // here with 0.
                mailer.SetSensitivity(0);
                ((ProxyClient)mailer).GetRecipient(0);
                mailer.SetSubject("");
                // Applied last, so any ConnectionException from an earlier default skips this
                // timeout value as well.
                mailer.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// A second call finds mailer null and does nothing. Clearing the field drops the
        /// reference, but every other member reads mailer without a check, so none of them may be
        /// called after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (mailer != null)
            {
                mailer.Dispose();
                mailer = null;
            }
        }

        /// <summary>
        /// Replaces the listener at any time. Each callback reads context.owner afresh, so the
        /// change applies from the next callback on, and passing null silences them all.
        /// </summary>
        public void SetWriter(ISlotWriter writer)
        {
            context.owner = writer;
        }

        /// <summary>
        /// Attachment entries live in the ArrayList returned by mailer.GetRecipients(), and every
        /// attachment member below indexes that same list. An index read from GetAttachmentCount
        /// stays meaningful only until the list is changed again.
        /// </summary>
        public void RemoveAttachment(int index)
        {
            BusException.RemoveItemAt<ArrayList>(mailer.GetRecipients(), index, 'B', '\u0004');
        }

        /// <summary>
        /// Empties the attachment list only. The image and recipient lists below are separate and
        /// stay as they are.
        /// </summary>
        public void ClearAttachments()
        {
            ListClearer.ClearList<ArrayList>(mailer.GetRecipients(), 'Ț', 'ɉ');
        }

        /// <summary>
        /// Adds an Attachment built with no arguments. The indexed setters can then fill in its
        /// fields.
        /// </summary>
        public void AddAttachmentItem()
        {
            SessionHandler.AddToList<ArrayList, object>(mailer.GetRecipients(), new Attachment(), 69, 32);
        }

        /// <summary>
        /// Builds the entry from a file path alone. The three-argument form below also takes a
        /// display name.
        /// </summary>
        public void AddAttachmentItem(string file)
        {
            SessionHandler.AddToList<ArrayList, object>(mailer.GetRecipients(), new Attachment(file), 516, 609);
        }

        public void AddAttachmentItem(string file, string name)
        {
            SessionHandler.AddToList<ArrayList, object>(mailer.GetRecipients(), new Attachment(file, name), 846, 811);
        }

        /// <summary>
        /// The Stream is cast to StreamWrapper while the Attachment is built. There is no try here,
        /// so whatever the cast throws reaches the caller as is.
        /// </summary>
        public void AddAttachmentItem(string name, Stream stream)
        {
            SessionHandler.AddToList<ArrayList, object>(mailer.GetRecipients(), new Attachment(name, (StreamWrapper)stream), 422, 451);
        }

        /// <summary>
        /// Same as the two-argument stream form, with a content type also handed to the Attachment
        /// constructor.
        /// </summary>
        public void AddAttachmentItem(string name, Stream stream, string contentType)
        {
            SessionHandler.AddToList<ArrayList, object>(mailer.GetRecipients(), new Attachment(name, (StreamWrapper)stream, contentType), 212, 177);
        }

        /// <summary>
        /// Counts the attachment list through Pop3Connection.CountItems. The indexed getters and
        /// setters take positions within this count.
        /// </summary>
        public int GetAttachmentCount()
        {
            return Pop3Connection.CountItems<ArrayList>(mailer.GetRecipients(), 35, 'o');
        }

        public string GetAttachmentFile(int index)
        {
            // The list entry is cast to Attachment, so an entry of any other type raises
            // InvalidCastException. That happens outside any try, so it is not wrapped.
            return ((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, 'ȃ', 562)).IsDirty2() as string;
        }

        public void SetAttachmentFile(int index, string value)
        {
            // Only ConnectionExceptions are wrapped. A failed index lookup in ListItemGetter, or a
            // failed cast, becomes a MelmeTroException only if it is itself a ConnectionException.
            try
            {
                ((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, 'Ŝ', 365)).SetContentId(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public Stream GetAttachmentInputStream(int index)
        {
            // The result is cast to Stream, so an object of another type throws
            // InvalidCastException, while a null result comes back as null.
            return (Stream)((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, 'ͳ', 834)).GetAttachmentInfo();
        }

        public void SetAttachmentInputStream(int index, Stream stream)
        {
            // The StreamWrapper cast sits inside the try, but the catch takes only
            // ConnectionException, so a failed cast still escapes unwrapped.
            try
            {
                ((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, '˚', 747)).SetAttachmentInfo((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Read with as string, so a non-string value comes back as null rather than throwing.
        /// </summary>
        public string GetAttachmentName(int index)
        {
            return ((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, ';', 847)).GetFrameworkLabel() as string;
        }

        /// <summary>
        /// Changes the name of the entry at index in place, without adding or removing list
        /// entries.
        /// </summary>
        public void SetAttachmentName(int index, string value)
        {
            try
            {
                ((Attachment)ListItemGetter.GetItem<ArrayList>(mailer.GetRecipients(), index, 'ý', 204)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// GetAuthMechanismName reads through this method, so both always report from the same
        /// source.
        /// </summary>
        public int GetAuthMechanism()
        {
            return mailer.GetAttachments();
        }

        /// <summary>
        /// Converts the numeric mechanism to its name. A code outside the listed cases throws,
        /// wrapped as MelmeTroException.
        /// </summary>
        public string GetAuthMechanismName()
        {
            try
            {
                int value = GetAuthMechanism();
                // For example, a code of 4 returns SASLPLAIN. Codes 3 and 5 fall to the default
                // branch, and its ConnectionException is caught below and rethrown wrapped.
                switch (value)
                {
                    case 0:
                        return "USER_PASSWORD";
                    case 1:
                        return "CRAMMD5";
                    case 2:
                        return "NTLM";
                    case 4:
                        return "SASLPLAIN";
                    case 6:
                        return "KERBEROS";
                    case 7:
                        return "XOAUTH2";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 924, 1020));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// There is no range check here. Any int, including 3 or 5, goes straight to
        /// mailer.SetPhase, and only a ConnectionException raised there becomes an error from this
        /// method.
        /// </summary>
        public void SetAuthMechanism(int value)
        {
            try
            {
                mailer.SetPhase(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetAuthMechanism(string value)
        {
            try
            {
                // A null string is rejected first, with its own message, before
                // EnumParser.TrimText ever sees it.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // The name is whatever EnumParser.TrimText returns, taken with as string. A
                // non-string result becomes null, and a null switch value matches no case, so it
                // ends at the invalid-value throw below.
                string name = EnumParser.TrimText<string>(value, 428, 421) as string;
                // A C# switch on a string uses ordinal, case-sensitive equality, so only the exact
                // upper-case names match. For example, ntlm is rejected unless TrimText has
                // already changed its case.
                switch (name)
                {
                    case "USER_PASSWORD":
                        // Each match delegates to the int overload, so every successful name ends
                        // in the same mailer.SetPhase call. That overload wraps its own
                        // ConnectionExceptions.
                        SetAuthMechanism(0);
                        return;
                    case "CRAMMD5":
                        SetAuthMechanism(1);
                        return;
                    case "NTLM":
                        SetAuthMechanism(2);
                        return;
                    case "SASLPLAIN":
                        SetAuthMechanism(4);
                        return;
                    case "KERBEROS":
                        SetAuthMechanism(6);
                        return;
                    case "XOAUTH2":
                        SetAuthMechanism(7);
                        return;
                }

                // The message quotes the caller's original value, not the trimmed name, so a
                // rejected input is reported exactly as it was given.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '͟', '͔'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetBcc()
        {
            // Header getters return mailer's value through as string. A value of any other type
            // therefore reads as null, and nothing is cached in this class.
            return mailer.GetBccAddress() as string;
        }

        public void SetBcc(string value)
        {
            try
            {
                // No address format check is made here. The whole string goes to SetBccAddress,
                // and only a ConnectionException from it is wrapped.
                mailer.SetBccAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCc()
        {
            // Follows the same as string rule as GetBcc.
            return mailer.GetCcAddress() as string;
        }

        public void SetCc(string value)
        {
            try
            {
                // The constructor seeded this value with an empty string, and here it is replaced
                // by the caller's value without any check.
                mailer.SetCcAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCommand(string value)
        {
            try
            {
                mailer.SetHostName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Nothing is cached in this class, so each call asks mailer for its state again.
        /// </summary>
        public bool GetConnected()
        {
            return mailer.IsConnectedState();
        }

        public void SetConnected(bool value)
        {
            try
            {
                // The flag is handed to SetConnectedState, which decides what a change of state
                // means. A ConnectionException from it comes back wrapped.
                mailer.SetConnectedState(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetDeliveryNotificationTo()
        {
            // Starts out as the empty string that the constructor passed to SetReturnReceipt.
            return mailer.GetReturnReceipt() as string;
        }

        public void SetDeliveryNotificationTo(string value)
        {
            try
            {
                // Writes the same value that the getter above reads back through GetReturnReceipt.
                mailer.SetReturnReceipt(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ResetFirewall()
        {
            try
            {
                // Hands mailer a FirewallSettings built with no arguments in place of the current
                // one. The firewall setters below change fields of whatever GetFirewall returns
                // instead of replacing it.
                mailer.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool GetFirewallAutoDetect()
        {
            return mailer.GetFirewall().GetFrameworkLabel();
        }

        public void SetFirewallAutoDetect(bool value)
        {
            try
            {
                mailer.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetFirewallType()
        {
            // Every firewall getter and setter calls mailer.GetFirewall() anew rather than keeping
            // a reference, so after ResetFirewall they act on whatever that call returns.
            return mailer.GetFirewall().GetFirewallType();
        }

        public string GetFirewallTypeName()
        {
            try
            {
                int value = GetFirewallType();
                // For example, a code of 2 returns SOCKS4. Any code outside 0 to 3 reaches the
                // default branch and is rethrown as MelmeTroException.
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 19, 115));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetFirewallType(int value)
        {
            try
            {
                // Any int is passed on unchecked. Validation, if any, is done by SetFirewallType.
                mailer.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetFirewallType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // Unlike SetAuthMechanism(string), this method compares names with
                // SendFileOpBase.AreEqual in a chain of ifs. Case handling therefore follows that
                // helper rather than the switch rules.
                string name = EnumParser.TrimText<string>(value, 281, 272) as string;
                // A null name skips every comparison and drops to the invalid-value throw.
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '͜', '͡'))
                    {
                        SetFirewallType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'ʒ', 'ʯ'))
                    {
                        SetFirewallType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'θ', '΅'))
                    {
                        SetFirewallType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'ɐ', 'ɭ'))
                    {
                        SetFirewallType(3);
                        return;
                    }
                }

                // The message is built with string.Concat and quotes the original input. That
                // input cannot be null at this point because of the earlier check.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFirewallHost()
        {
            // Read with as string, so a non-string host comes back as null.
            return mailer.GetFirewall().GetHost() as string;
        }

        public void SetFirewallHost(string value)
        {
            try
            {
                mailer.GetFirewall().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFirewallPassword()
        {
            // Returns whatever the firewall's GetPassword yields. This class does no masking.
            return mailer.GetFirewall().GetPassword() as string;
        }

        public void SetFirewallPassword(string value)
        {
            try
            {
                mailer.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetFirewallPort()
        {
            return mailer.GetFirewall().GetPort();
        }

        public void SetFirewallPort(int value)
        {
            try
            {
                // The port is an int passed on with no range check, so values such as 0 or 70000
                // reach SetPort unchanged.
                mailer.GetFirewall().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFirewallUser()
        {
            return mailer.GetFirewall().GetUser() as string;
        }

        public void SetFirewallUser(string value)
        {
            try
            {
                // The user, password, host and port are set one at a time. Each call is
                // independent and wrapped on its own.
                mailer.GetFirewall().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFrom()
        {
            // Starts as the empty string that the constructor passed to SetFrom.
            return mailer.GetFrom() as string;
        }

        public void SetFrom(string value)
        {
            try
            {
                // The sender string is passed on unchanged, and only a ConnectionException from
                // SetFrom is wrapped.
                mailer.SetFrom(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetHtmlFile()
        {
            return mailer.GetStatus() as string;
        }

        public void SetHtmlFile(string value)
        {
            try
            {
                mailer.SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool GetIdle()
        {
            // Read through the SmtpSession view of mailer, like Connect and Disconnect further
            // down.
            return ((SmtpSession)mailer).IsIdle();
        }

        public void RemoveImage(int index)
        {
            // Inline images use a separate ArrayList from mailer.GetImages(), holding
            // ConnectionSettings13 entries. Indexes here have nothing to do with the attachment or
            // recipient indexes.
            BusException.RemoveItemAt<ArrayList>(mailer.GetImages(), index, 'Ŧ', 'Ġ');
        }

        public void ClearImages()
        {
            // Empties the image list only. The attachment and recipient lists stay as they are.
            ListClearer.ClearList<ArrayList>(mailer.GetImages(), 'ϩ', 'κ');
        }

        public void AddImage()
        {
            // Adds a ConnectionSettings13 built with no arguments. The indexed image setters fill
            // it in afterwards.
            SessionHandler.AddToList<ArrayList, object>(mailer.GetImages(), new ConnectionSettings13(), 400, 501);
        }

        public void AddImage(string file)
        {
            // Builds the image entry from a file path alone.
            SessionHandler.AddToList<ArrayList, object>(mailer.GetImages(), new ConnectionSettings13(file), 243, 150);
        }

        public int GetImageCount()
        {
            // Counts the image list only.
            return Pop3Connection.CountItems<ArrayList>(mailer.GetImages(), 681, '˥');
        }

        public string GetImageFile(int index)
        {
            // The entry is cast to ConnectionSettings13. Any other entry type throws
            // InvalidCastException unwrapped, and a non-string value reads as null.
            return ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'ϖ', 999)).GetName() as string;
        }

        public void SetImageFile(int index, string value)
        {
            try
            {
                ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'p', 65)).SetThird(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetImageId(int index)
        {
            // This getter and SetImageId below use the matching GetSecond and SetSecond pair on
            // the same entry.
            return ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'ʟ', 686)).GetSecond() as string;
        }

        public void SetImageId(int index, string value)
        {
            // Changes one field of the entry in place. The list itself keeps its length and order.
            try
            {
                ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'ǿ', 462)).SetSecond(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetImageType(int index)
        {
            return ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'Ά', 951)).GetOsMajorVersion() as string;
        }

        public void SetImageType(int index, string value)
        {
            try
            {
                ((ConnectionSettings13)ListItemGetter.GetItem<ArrayList>(mailer.GetImages(), index, 'Υ', 916)).SetBaseName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetImportance()
        {
            // Returns the raw code. GetImportanceName below translates it.
            return mailer.GetImportance();
        }

        public string GetImportanceName()
        {
            try
            {
                // For example, 2 returns NORMAL and 1 returns HIGH. A code of 4 is invalid and
                // comes back wrapped.
                int value = GetImportance();
                switch (value)
                {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "HIGH";
                    case 2:
                        return "NORMAL";
                    case 3:
                        return "LOW";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 407, 503));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetImportance(int value)
        {
            try
            {
                // Any int is accepted here, including codes outside 0 to 3.
                mailer.SetImportance(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetImportance(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // Same trimming step as the other string setters, each with its own helper
                // arguments. The null check above has already rejected a null input.
                string name = EnumParser.TrimText<string>(value, 771, 778) as string;
                if (name != null)
                {
                    // Tried in code order 0 to 3. The first AreEqual match wins and returns at
                    // once.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "UNSPECIFIED", 'Μ', 'Ρ'))
                    {
                        SetImportance(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HIGH", '\u0015', '('))
                    {
                        SetImportance(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NORMAL", 'ʼ', 'ʁ'))
                    {
                        SetImportance(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "LOW", 'ƀ', 'ƽ'))
                    {
                        SetImportance(3);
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

        public string GetLastReply()
        {
            // Returns the inner object's latest response text. Nothing is stored in this class.
            return mailer.GetResponseText() as string;
        }

        public string GetLocalHost()
        {
            // Read with as string, so a non-string value comes back as null.
            return mailer.GetLocalHost() as string;
        }

        public void SetLocalHost(string value)
        {
            try
            {
                // The host name string goes on unchecked, and only a ConnectionException from
                // SetLocalHost is wrapped.
                mailer.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetMailPort()
        {
            return mailer.GetConnectionState();
        }

        public void SetMailPort(int value)
        {
            try
            {
                ((SmtpSession)mailer).SetTimeout5(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetMailServer()
        {
            return mailer.GetHostName() as string;
        }

        public void SetMailServer(string value)
        {
            try
            {
                ((SmtpSession)mailer).SetHeaderTextChecked(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetMessageDate()
        {
            // The date travels as a string in both directions. This class neither parses nor
            // formats it.
            return mailer.GetDate() as string;
        }

        public void SetMessageDate(string value)
        {
            try
            {
                // Any string is accepted, and the format is left to mailer.SetDate.
                mailer.SetDate(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetMessageHtml()
        {
            return mailer.ClearStatus() as string;
        }

        public void SetMessageHtml(string value)
        {
            try
            {
                mailer.SetContentText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetMessageId()
        {
            // Read with as string, so a non-string value comes back as null.
            return mailer.GetMessageId() as string;
        }

        public void SetMessageId(string value)
        {
            try
            {
                // No format check is made here. Whatever string is given goes to
                // mailer.SetMessageId.
                mailer.SetMessageId(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void RemoveRecipient(int index)
        {
            // Recipients live in the list returned by the SmtpSession view's GetRecipientList and
            // are held as DisplayText entries. The attachment and image lists are separate.
            BusException.RemoveItemAt<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'ɺ', 'ȼ');
        }

        public void ClearRecipients()
        {
            // Empties the recipient list only.
            ListClearer.ClearList<ArrayList>(((SmtpSession)mailer).GetRecipientList(), 'X', '\u000B');
        }

        public void AddRecipient()
        {
            // Adds a DisplayText built with no arguments. The indexed recipient setters can fill
            // it in.
            SessionHandler.AddToList<ArrayList, object>(((SmtpSession)mailer).GetRecipientList(), new DisplayText(), 672, 709);
        }

        public void AddRecipient(string address)
        {
            SessionHandler.AddToList<ArrayList, object>(((SmtpSession)mailer).GetRecipientList(), new DisplayText(address), 861, 824);
        }

        public void AddRecipient(string address, int type)
        {
            // The type is an int handed to the DisplayText constructor. This class does not check
            // it against any known set of codes.
            SessionHandler.AddToList<ArrayList, object>(((SmtpSession)mailer).GetRecipientList(), new DisplayText(address, type), 55, 82);
        }

        public int GetRecipientCount()
        {
            // Counts the recipient list only.
            return Pop3Connection.CountItems<ArrayList>(((SmtpSession)mailer).GetRecipientList(), 740, 'ʨ');
        }

        public string GetRecipientAddress(int index)
        {
            // The entry is cast to DisplayText, so any other entry type throws
            // InvalidCastException unwrapped.
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'G', 118)).GetFragment() as string;
        }

        public void SetRecipientAddress(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'ƶ', 391)).SetFragment(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetRecipientName(int index)
        {
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'ϱ', 960)).GetValue() as string;
        }

        public void SetRecipientName(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'Π', 913)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetRecipientOptions(int index)
        {
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, '̣', 786)).GetSeparator() as string;
        }

        public void SetRecipientOptions(int index, string value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, 'ͬ', 861)).SetSeparator(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetRecipientType(int index)
        {
            // The type comes back as a raw int. Unlike importance or priority, there is no name
            // method for it.
            return ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, '$', 21)).GetCount();
        }

        public void SetRecipientType(int index, int value)
        {
            try
            {
                ((DisplayText)ListItemGetter.GetItem<ArrayList>(((SmtpSession)mailer).GetRecipientList(), index, '\u0095', 164)).SetCount(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Here mailer.GetRecipientList() is called without a cast and its result taken as string,
        /// while the recipient methods above call a member of the same name through the SmtpSession
        /// cast and get an ArrayList. The cast decides which member runs.
        /// </summary>
        public string GetMessageText()
        {
            return mailer.GetRecipientList() as string;
        }

        public void SetMessageText(string value)
        {
            try
            {
                mailer.SetToAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetOtherHeaders()
        {
            // Read with as string, so a non-string value comes back as null.
            return mailer.GetMessageText() as string;
        }

        public void SetOtherHeaders(string value)
        {
            try
            {
                // The whole header string is passed on in one call. This class does not split it
                // into separate headers.
                mailer.SetOtherHeaders(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool GetParseHtml()
        {
            return mailer.GetAuthUser();
        }

        public void SetParseHtml(bool value)
        {
            try
            {
                mailer.SetBypassHtmlConverter(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPassword()
        {
            // Read straight from mailer, with no masking in this class. The setter below goes
            // through the SmtpSession view instead.
            return mailer.GetPassword() as string;
        }

        public void SetPassword(string value)
        {
            try
            {
                ((SmtpSession)mailer).SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetPriority()
        {
            // Returns the raw code. GetPriorityName below translates it.
            return mailer.GetPriority();
        }

        public string GetPriorityName()
        {
            try
            {
                // For example, 3 returns NON_URGENT. A negative code, or one above 3, is reported
                // as invalid.
                int value = GetPriority();
                switch (value)
                {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "NORMAL";
                    case 2:
                        return "URGENT";
                    case 3:
                        return "NON_URGENT";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 915, 1011));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPriority(int value)
        {
            try
            {
                // Any int is passed on unchecked, including codes the name methods reject.
                mailer.SetPriority(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPriority(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // The trimmed name is compared in code order 0 to 3, and the first match sets the
                // priority and returns.
                string name = EnumParser.TrimText<string>(value, 119, 126) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "UNSPECIFIED", 'ϡ', 'Ϝ'))
                    {
                        SetPriority(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NORMAL", '̘', '̥'))
                    {
                        SetPriority(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "URGENT", 'ɷ', 'Ɋ'))
                    {
                        SetPriority(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NON_URGENT", 'ƃ', 'ƾ'))
                    {
                        SetPriority(3);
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

        public string GetReadReceiptTo()
        {
            // Starts as the empty string that the constructor passed to SetDispositionTo.
            return mailer.GetDispositionTo() as string;
        }

        public void SetReadReceiptTo(string value)
        {
            try
            {
                // The address string goes on unchanged, and only a ConnectionException from
                // SetDispositionTo is wrapped.
                mailer.SetDispositionTo(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetReplyTo()
        {
            // Read through mailer directly, but written through the SmtpSession view in SetReplyTo
            // below.
            return mailer.GetReplyTo() as string;
        }

        public void SetReplyTo(string value)
        {
            try
            {
                ((SmtpSession)mailer).SetReplyTo(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSendTo()
        {
            // Read through mailer directly, but written through the SmtpSession view in SetSendTo
            // below.
            return mailer.GetToAddress() as string;
        }

        public void SetSendTo(string value)
        {
            try
            {
                ((SmtpSession)mailer).SetToAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSensitivity()
        {
            // Returns the raw code. GetSensitivityName below translates it.
            return mailer.GetSensitivity();
        }

        public string GetSensitivityName()
        {
            try
            {
                // For example, 3 returns COMPANY_CONFIDENTIAL and 1 returns PERSONAL. Any other
                // value outside 0 to 3 is invalid.
                int value = GetSensitivity();
                switch (value)
                {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "PERSONAL";
                    case 2:
                        return "PRIVATE";
                    case 3:
                        return "COMPANY_CONFIDENTIAL";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 178, 210));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSensitivity(int value)
        {
            try
            {
                // Any int is accepted here.
                mailer.SetSensitivity(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSensitivity(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // The input is trimmed first, then matched against the four names in code order.
                string name = EnumParser.TrimText<string>(value, 546, 555) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "UNSPECIFIED", 'q', 'L'))
                    {
                        SetSensitivity(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "PERSONAL", 'Ư', 'ƒ'))
                    {
                        SetSensitivity(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "PRIVATE", 'ʁ', 'ʼ'))
                    {
                        SetSensitivity(2);
                        return;
                    }
                    // This is the last candidate. A name that fails all four comparisons falls to
                    // the throw below, which quotes the original input.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "COMPANY_CONFIDENTIAL", 'Ŏ', 'ų'))
                    {
                        SetSensitivity(3);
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

        public void SetSslAcceptServerCert()
        {
            try
            {
                // Every overload in this group builds a new CertificateRecord only from its own
                // arguments and hands it to SetAcceptServerCert in place of the current record.
                mailer.SetAcceptServerCert(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(string encoded)
        {
            try
            {
                // The string is given to CertificateRecord unchanged, and that constructor
                // interprets its format.
                mailer.SetAcceptServerCert(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(byte[] encoded)
        {
            try
            {
                // A non-null array goes through SinkBase.CloneObject and is cast back to byte[]
                // before use. A null array skips that call and is passed on as null.
                mailer.SetAcceptServerCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 852, '͙') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // storeType is passed on unchecked. GetStoreTypeName lists the codes that the name
                // methods recognise.
                mailer.SetAcceptServerCert(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                // Only the encoded array goes through CloneObject. The store path and password
                // strings are passed as they are.
                mailer.SetAcceptServerCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 984, 'ϕ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // Here the store itself is an array, so it gets the CloneObject step, while the
                // subject stays a string.
                mailer.SetAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 870, 'ͫ') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                // Each array is handled on its own: either may be null, and each non-null one gets
                // its own CloneObject call.
                mailer.SetAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 145, '\u009C') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 515, 'Ȏ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertValidFrom()
        {
            // Each getter in this group calls GetAcceptServerCert anew rather than holding a
            // record, so this class never keeps a reference to a replaced record.
            return mailer.GetAcceptServerCert().GetValidFromText() as string;
        }

        public byte[] GetSslAcceptServerCertExportData()
        {
            // Taken with as byte[], so a non-array result comes back as null.
            return mailer.GetAcceptServerCert().GetExportData() as byte[];
        }

        public void SetSslAcceptServerCertExportData(byte[] value)
        {
            try
            {
                // Loads the whole array into the current record through LoadFromData, after the
                // same CloneObject step as the overloads above.
                mailer.GetAcceptServerCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 822, '̻') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertExportData(byte[] value, int offset, int length)
        {
            try
            {
                // SliceBytes receives the raw arguments outside the null guard used by the
                // single-array form, so null and range handling here rest with that helper.
                mailer.GetAcceptServerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertExportData(string value)
        {
            try
            {
                // The text is turned into bytes by EncodingHelper.EncodeDefault before loading, so
                // all three forms end in the same LoadFromData call.
                mailer.GetAcceptServerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertValidTo()
        {
            return mailer.GetAcceptServerCert().GetValidToText() as string;
        }

        public string GetSslAcceptServerCertEnhancedKeyUsage()
        {
            return mailer.GetAcceptServerCert().GetEnhancedKeyUsage() as string;
        }

        public void SetSslAcceptServerCertEnhancedKeyUsage(string value)
        {
            try
            {
                mailer.GetAcceptServerCert().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertSshPublicKey()
        {
            return mailer.GetAcceptServerCert().GetSshPublicKey() as string;
        }

        public string GetSslAcceptServerCertSerialNumber()
        {
            return mailer.GetAcceptServerCert().GetSerialNumber() as string;
        }

        public string GetSslAcceptServerCertTextData()
        {
            return mailer.GetAcceptServerCert().GetTextData() as string;
        }

        public bool GetSslAcceptServerCertHasPrivateKey()
        {
            // Reports whether the current record holds a private key, read afresh on every call.
            return mailer.GetAcceptServerCert().HasPrivateKey();
        }

        public string GetSslAcceptServerCertKeyContainer()
        {
            return mailer.GetAcceptServerCert().GetKeyContainer() as string;
        }

        public string GetSslAcceptServerCertCharData()
        {
            return mailer.GetAcceptServerCert().GetCharData() as string;
        }

        public string GetSslAcceptServerCertKeyAlgorithm()
        {
            return mailer.GetAcceptServerCert().GetKeyAlgorithmName() as string;
        }

        public void SetSslAcceptServerCertKeyAlgorithm(string value)
        {
            try
            {
                mailer.GetAcceptServerCert().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslAcceptServerCertVersion()
        {
            // Returned as a raw int, with no translation.
            return mailer.GetAcceptServerCert().GetVersion();
        }

        public string GetSslAcceptServerCertFriendlyName()
        {
            return mailer.GetAcceptServerCert().GetFriendlyName() as string;
        }

        public string GetSslAcceptServerCertSubjectSummary()
        {
            return mailer.GetAcceptServerCert().GetSubjectSummary() as string;
        }

        public byte[] GetSslAcceptServerCertStoreData()
        {
            return mailer.GetAcceptServerCert().GetStoreBytes() as byte[];
        }

        public void SetSslAcceptServerCertStoreData(byte[] value)
        {
            try
            {
                // The store data setters accept the same three input forms as the export data
                // setters: a whole array, a slice, or text.
                mailer.GetAcceptServerCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 401, 'Ɯ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertStoreData(byte[] value, int offset, int length)
        {
            try
            {
                // As with export data, the slice form skips the CloneObject step and passes offset
                // and length straight to SliceBytes.
                mailer.GetAcceptServerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertStoreData(string value)
        {
            try
            {
                // Text is encoded with EncodingHelper.EncodeDefault before SetStoreData receives
                // it.
                mailer.GetAcceptServerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertStorePath()
        {
            return mailer.GetAcceptServerCert().GetDotNetLabelText() as string;
        }

        public void SetSslAcceptServerCertStorePath(string value)
        {
            try
            {
                mailer.GetAcceptServerCert().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslAcceptServerCertStoreType()
        {
            // Returns the raw store type code. The name method below translates it through the
            // shared table.
            return mailer.GetAcceptServerCert().GetStoreType();
        }

        public string GetSslAcceptServerCertStoreTypeName()
        {
            try
            {
                int value = GetSslAcceptServerCertStoreType();
                string name = GetStoreTypeName(value);
                // GetStoreTypeName covers codes 0 to 17. A null from it means the code is outside
                // that range, and it becomes the invalid-value error.
                if (name == null)
                {
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 850, 818));
                }

                return name;
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertStoreType(int value)
        {
            try
            {
                // The int goes to SetStoreType unchecked, so it may be a code that
                // GetStoreTypeName cannot name.
                mailer.GetAcceptServerCert().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslAcceptServerCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // TrimText runs before the table lookup. Its result taken with as string may be
                // null, which GetStoreTypeValue maps to -1.
                string name = EnumParser.TrimText<string>(value, 301, 292) as string;
                int storeType = GetStoreTypeValue(name);
                // GetStoreTypeValue returns -1 for any unknown name, so this test separates hits
                // from misses. For example, PFXBLOB gives 3 and is applied, while an unlisted name
                // gives -1 and is rejected.
                if (storeType >= 0)
                {
                    SetSslAcceptServerCertStoreType(storeType);
                    return;
                }

                // The error quotes the caller's untrimmed value.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʤ', 'ʯ'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertSubject()
        {
            return mailer.GetAcceptServerCert().GetSubjectName() as string;
        }

        public void SetSslAcceptServerCertSubject(string value)
        {
            try
            {
                // Setting the subject calls LoadBySubject on the current record. The overloads
                // above replace the record instead.
                mailer.GetAcceptServerCert().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertSubjectAltNames()
        {
            return mailer.GetAcceptServerCert().GetSubjectAltNameText() as string;
        }

        public string GetSslAcceptServerCertThumbprint()
        {
            return mailer.GetAcceptServerCert().GetThumbprintText() as string;
        }

        public string GetSslAcceptServerCertIssuer()
        {
            return mailer.GetAcceptServerCert().GetIssuerText() as string;
        }

        public string GetSslAcceptServerCertKeyUsage()
        {
            return mailer.GetAcceptServerCert().GetKeyUsageText() as string;
        }

        public void SetSslAcceptServerCertKeyUsage(string value)
        {
            try
            {
                // Key usage can be set as text here or as integer flags below, and both go through
                // GetAcceptServerCert.
                mailer.GetAcceptServerCert().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslAcceptServerCertKeyUsageFlags()
        {
            return mailer.GetAcceptServerCert().GetKeyUsageFlags();
        }

        public void SetSslAcceptServerCertKeyUsageFlags(int value)
        {
            try
            {
                // The flags int is passed on unchecked.
                mailer.GetAcceptServerCert().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslAcceptServerCertPrivateKeyName()
        {
            return mailer.GetAcceptServerCert().GetPrivateKeyName() as string;
        }

        public void SetSslCert()
        {
            try
            {
                // The client certificate overloads mirror the accept-server ones, but install
                // their new record through SetClientCert.
                mailer.SetClientCert(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(string encoded)
        {
            try
            {
                // The encoded text goes to the new CertificateRecord unchanged.
                mailer.SetClientCert(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(byte[] encoded)
        {
            try
            {
                // A non-null array gets the CloneObject step before the record is built, and null
                // is passed as null.
                mailer.SetClientCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 228, 'é') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // All four values go to the CertificateRecord constructor unchanged, and only a
                // ConnectionException from that constructor or from SetClientCert is wrapped.
                mailer.SetClientCert(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                mailer.SetClientCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 783, '̂') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                mailer.SetClientCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 232, 'å') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                // The store and encoded arrays are each null-checked and passed through
                // CloneObject on their own.
                mailer.SetClientCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 214, 'Û') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 329, 'ń') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertValidFrom()
        {
            // Client certificate getters call GetClientCert anew each time, so they read whatever
            // record is installed at that moment.
            return mailer.GetClientCert().GetValidFromText() as string;
        }

        public byte[] GetSslCertExportData()
        {
            return mailer.GetClientCert().GetExportData() as byte[];
        }

        public void SetSslCertExportData(byte[] value)
        {
            try
            {
                // A null array skips CloneObject and reaches LoadFromData as null.
                mailer.GetClientCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 828, '̱') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertExportData(byte[] value, int offset, int length)
        {
            try
            {
                // The slice form passes the raw offset and length to SliceBytes, outside any null
                // guard.
                mailer.GetClientCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertExportData(string value)
        {
            try
            {
                // Encoded with EncodingHelper.EncodeDefault and then loaded like the array forms.
                mailer.GetClientCert().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertValidTo()
        {
            return mailer.GetClientCert().GetValidToText() as string;
        }

        public string GetSslCertEnhancedKeyUsage()
        {
            return mailer.GetClientCert().GetEnhancedKeyUsage() as string;
        }

        public void SetSslCertEnhancedKeyUsage(string value)
        {
            try
            {
                mailer.GetClientCert().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertSshPublicKey()
        {
            return mailer.GetClientCert().GetSshPublicKey() as string;
        }

        public string GetSslCertSerialNumber()
        {
            return mailer.GetClientCert().GetSerialNumber() as string;
        }

        public string GetSslCertTextData()
        {
            return mailer.GetClientCert().GetTextData() as string;
        }

        public bool GetSslCertHasPrivateKey()
        {
            return mailer.GetClientCert().HasPrivateKey();
        }

        public string GetSslCertKeyContainer()
        {
            return mailer.GetClientCert().GetKeyContainer() as string;
        }

        public string GetSslCertCharData()
        {
            return mailer.GetClientCert().GetCharData() as string;
        }

        public string GetSslCertKeyAlgorithm()
        {
            return mailer.GetClientCert().GetKeyAlgorithmName() as string;
        }

        public void SetSslCertKeyAlgorithm(string value)
        {
            try
            {
                mailer.GetClientCert().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslCertVersion()
        {
            return mailer.GetClientCert().GetVersion();
        }

        public string GetSslCertFriendlyName()
        {
            return mailer.GetClientCert().GetFriendlyName() as string;
        }

        public string GetSslCertSubjectSummary()
        {
            return mailer.GetClientCert().GetSubjectSummary() as string;
        }

        public byte[] GetSslCertStoreData()
        {
            return mailer.GetClientCert().GetStoreBytes() as byte[];
        }

        public void SetSslCertStoreData(byte[] value)
        {
            try
            {
                // Whole-array store data gets the CloneObject step, like the export data setter.
                mailer.GetClientCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 695, 'ʺ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertStoreData(byte[] value, int offset, int length)
        {
            try
            {
                mailer.GetClientCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertStoreData(string value)
        {
            try
            {
                mailer.GetClientCert().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertStorePath()
        {
            return mailer.GetClientCert().GetDotNetLabelText() as string;
        }

        public void SetSslCertStorePath(string value)
        {
            try
            {
                mailer.GetClientCert().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslCertStoreType()
        {
            // Returns the raw code. GetSslCertStoreTypeName below names it.
            return mailer.GetClientCert().GetStoreType();
        }

        public string GetSslCertStoreTypeName()
        {
            try
            {
                int value = GetSslCertStoreType();
                // Uses the same shared table as the accept-server name method, so a code of 6
                // reads PEMKEY_FILE in both.
                string name = GetStoreTypeName(value);
                if (name == null)
                {
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 54, 86));
                }

                return name;
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertStoreType(int value)
        {
            try
            {
                mailer.GetClientCert().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = EnumParser.TrimText<string>(value, 325, 332) as string;
                // Unknown and null names map to -1 and fall through to the throw below.
                int storeType = GetStoreTypeValue(name);
                if (storeType >= 0)
                {
                    SetSslCertStoreType(storeType);
                    return;
                }

                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '̳', '̸'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertSubject()
        {
            return mailer.GetClientCert().GetSubjectName() as string;
        }

        public void SetSslCertSubject(string value)
        {
            try
            {
                // Loads by subject into the current client record rather than replacing it.
                mailer.GetClientCert().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertSubjectAltNames()
        {
            return mailer.GetClientCert().GetSubjectAltNameText() as string;
        }

        public string GetSslCertThumbprint()
        {
            return mailer.GetClientCert().GetThumbprintText() as string;
        }

        public string GetSslCertIssuer()
        {
            return mailer.GetClientCert().GetIssuerText() as string;
        }

        public string GetSslCertKeyUsage()
        {
            return mailer.GetClientCert().GetKeyUsageText() as string;
        }

        public void SetSslCertKeyUsage(string value)
        {
            try
            {
                mailer.GetClientCert().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslCertKeyUsageFlags()
        {
            return mailer.GetClientCert().GetKeyUsageFlags();
        }

        public void SetSslCertKeyUsageFlags(int value)
        {
            try
            {
                // The flags int is passed on unchecked.
                mailer.GetClientCert().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslCertPrivateKeyName()
        {
            return mailer.GetClientCert().GetPrivateKeyName() as string;
        }

        public string GetSslServerCertValidFrom()
        {
            // The server certificate has no method in this class that installs a new record. Its
            // setters only change the record that GetServerCert returns.
            return mailer.GetServerCert().GetValidFromText() as string;
        }

        public byte[] GetSslServerCertExportData()
        {
            return mailer.GetServerCert().GetExportData() as byte[];
        }

        public void SetSslServerCertExportData(byte[] value)
        {
            try
            {
                // Same null-aware CloneObject step as the other whole-array certificate setters.
                mailer.GetServerCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 475, 'ǖ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertExportData(byte[] value, int offset, int length)
        {
            try
            {
                // The raw offset and length go to SliceBytes, outside any null guard.
                mailer.GetServerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertExportData(string value)
        {
            try
            {
                // Text is encoded with EncodingHelper.EncodeDefault before LoadFromData.
                mailer.GetServerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertValidTo()
        {
            return mailer.GetServerCert().GetValidToText() as string;
        }

        public string GetSslServerCertEnhancedKeyUsage()
        {
            return mailer.GetServerCert().GetEnhancedKeyUsage() as string;
        }

        public void SetSslServerCertEnhancedKeyUsage(string value)
        {
            try
            {
                mailer.GetServerCert().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertSshPublicKey()
        {
            return mailer.GetServerCert().GetSshPublicKey() as string;
        }

        public string GetSslServerCertSerialNumber()
        {
            return mailer.GetServerCert().GetSerialNumber() as string;
        }

        public string GetSslServerCertTextData()
        {
            return mailer.GetServerCert().GetTextData() as string;
        }

        public bool GetSslServerCertHasPrivateKey()
        {
            // Read afresh through GetServerCert on every call.
            return mailer.GetServerCert().HasPrivateKey();
        }

        public string GetSslServerCertKeyContainer()
        {
            return mailer.GetServerCert().GetKeyContainer() as string;
        }

        public string GetSslServerCertCharData()
        {
            return mailer.GetServerCert().GetCharData() as string;
        }

        public string GetSslServerCertKeyAlgorithm()
        {
            return mailer.GetServerCert().GetKeyAlgorithmName() as string;
        }

        public void SetSslServerCertKeyAlgorithm(string value)
        {
            try
            {
                mailer.GetServerCert().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslServerCertVersion()
        {
            return mailer.GetServerCert().GetVersion();
        }

        public string GetSslServerCertFriendlyName()
        {
            return mailer.GetServerCert().GetFriendlyName() as string;
        }

        public string GetSslServerCertSubjectSummary()
        {
            return mailer.GetServerCert().GetSubjectSummary() as string;
        }

        public byte[] GetSslServerCertStoreData()
        {
            return mailer.GetServerCert().GetStoreBytes() as byte[];
        }

        public void SetSslServerCertStoreData(byte[] value)
        {
            try
            {
                // Whole-array store data for the server record, with the same CloneObject step.
                mailer.GetServerCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 752, '˽') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertStoreData(byte[] value, int offset, int length)
        {
            try
            {
                mailer.GetServerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertStoreData(string value)
        {
            try
            {
                mailer.GetServerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertStorePath()
        {
            return mailer.GetServerCert().GetDotNetLabelText() as string;
        }

        public void SetSslServerCertStorePath(string value)
        {
            try
            {
                mailer.GetServerCert().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslServerCertStoreType()
        {
            // Returns the raw code. GetSslServerCertStoreTypeName below names it through the
            // shared table.
            return mailer.GetServerCert().GetStoreType();
        }

        public string GetSslServerCertStoreTypeName()
        {
            try
            {
                int value = GetSslServerCertStoreType();
                // A code outside 0 to 17 gives null here and then the invalid-value error.
                string name = GetStoreTypeName(value);
                if (name == null)
                {
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 18, 114));
                }

                return name;
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertStoreType(int value)
        {
            try
            {
                mailer.GetServerCert().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslServerCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string name = EnumParser.TrimText<string>(value, 273, 280) as string;
                // The same name table and -1 sentinel as the other two store type setters.
                int storeType = GetStoreTypeValue(name);
                if (storeType >= 0)
                {
                    SetSslServerCertStoreType(storeType);
                    return;
                }

                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '̮', '̥'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertSubject()
        {
            return mailer.GetServerCert().GetSubjectName() as string;
        }

        public void SetSslServerCertSubject(string value)
        {
            try
            {
                // Loads by subject into the current server record. This is the only subject setter
                // for that record.
                mailer.GetServerCert().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertSubjectAltNames()
        {
            return mailer.GetServerCert().GetSubjectAltNameText() as string;
        }

        public string GetSslServerCertThumbprint()
        {
            return mailer.GetServerCert().GetThumbprintText() as string;
        }

        public string GetSslServerCertIssuer()
        {
            return mailer.GetServerCert().GetIssuerText() as string;
        }

        public string GetSslServerCertKeyUsage()
        {
            return mailer.GetServerCert().GetKeyUsageText() as string;
        }

        public void SetSslServerCertKeyUsage(string value)
        {
            try
            {
                mailer.GetServerCert().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSslServerCertKeyUsageFlags()
        {
            return mailer.GetServerCert().GetKeyUsageFlags();
        }

        public void SetSslServerCertKeyUsageFlags(int value)
        {
            try
            {
                // The flags int is passed on unchecked.
                mailer.GetServerCert().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSslServerCertPrivateKeyName()
        {
            return mailer.GetServerCert().GetPrivateKeyName() as string;
        }

        public int GetSslStartMode()
        {
            // Returns the raw start mode code. GetSslStartModeName below translates it.
            return mailer.GetStartMode();
        }

        public string GetSslStartModeName()
        {
            try
            {
                // For example, 1 returns IMPLICIT and 3 returns NONE. A code of 4 or -1 is
                // invalid.
                int value = GetSslStartMode();
                switch (value)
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 124, 28));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslStartMode(int value)
        {
            try
            {
                ((ProxyClient)mailer).GetRecipient(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSslStartMode(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                // The null check above has run first. The trimmed name is then tried in code order
                // 0 to 3 through AreEqual.
                string name = EnumParser.TrimText<string>(value, 468, 477) as string;
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", 'þ', 'Ã'))
                    {
                        SetSslStartMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "IMPLICIT", 'ķ', 'Ċ'))
                    {
                        SetSslStartMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "EXPLICIT", ',', '\u0011'))
                    {
                        SetSslStartMode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '\u0383', 'ξ'))
                    {
                        SetSslStartMode(3);
                        return;
                    }
                }

                // The message is built with string.Concat and quotes the original input.
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSubject()
        {
            // Starts as the empty string that the constructor passed to SetSubject.
            return mailer.GetSubject() as string;
        }

        public void SetSubject(string value)
        {
            try
            {
                // The subject string goes on unchanged.
                mailer.SetSubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetTimeout()
        {
            // The constructor applied 60 through SetTimeout. This getter reads through
            // GetTimeoutSeconds.
            return mailer.GetTimeoutSeconds();
        }

        public void SetTimeout(int value)
        {
            try
            {
                // Any int is accepted here, including 0 or negative values, and SetTimeout decides
                // what they mean.
                mailer.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetUser()
        {
            // Both the user getter and setter go through the SmtpSession view.
            return ((SmtpSession)mailer).GetAuthUser() as string;
        }

        public void SetUser(string value)
        {
            try
            {
                ((SmtpSession)mailer).SetAuthUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddAttachment(string fileName)
        {
            try
            {
                // Hands the file name to mailer.AddAttachment rather than building an Attachment
                // entry as the AddAttachmentItem overloads do.
                mailer.AddAttachment(fileName);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string Config(string setting)
        {
            object result;
            try
            {
                // The result is captured inside the try but converted outside it, so only the
                // lookup itself is guarded. A non-string result comes back as null.
                result = mailer.GetConfigValue(setting);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }

            return result as string;
        }

        /// <summary>
        /// Goes through the SmtpSession view. A ConnectionException from the connect call comes
        /// back wrapped.
        /// </summary>
        public void Connect()
        {
            try
            {
                ((SmtpSession)mailer).Connect();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Also goes through the SmtpSession view, and its failures are wrapped the same way.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                ((SmtpSession)mailer).Disconnect();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void DoEvents()
        {
            try
            {
                // Runs mailer.WaitShort and wraps its ConnectionExceptions. Any callbacks it
                // triggers reach the On... methods below.
                mailer.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void Interrupt()
        {
            try
            {
                mailer.Connect();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Takes a directory path and hands it to SendQueuedFiles through the SmtpSession view.
        /// </summary>
        public void ProcessQueue(string queueDir)
        {
            try
            {
                ((SmtpSession)mailer).SendQueuedFiles(queueDir);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Same capture-then-convert shape as Config: the path goes to SetLocalFilePath, and its
        /// result is returned as a string, or null if it is not one.
        /// </summary>
        public string QueueMessage(string queueDir)
        {
            object result;
            try
            {
                result = mailer.SetLocalFilePath(queueDir);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }

            return result as string;
        }

        /// <summary>
        /// Goes through the SmtpSession view's ResetSession.
        /// </summary>
        public void Reset()
        {
            try
            {
                ((SmtpSession)mailer).ResetSession();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void Send()
        {
            try
            {
                mailer.Quit();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetMessageStream(Stream stream)
        {
            try
            {
                // The StreamWrapper cast is inside the try, but only a ConnectionException is
                // caught, so a failed cast escapes unwrapped.
                mailer.SetBodyStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        /// <summary>
        /// Each callback checks context.owner just before forwarding, so with no listener it does
        /// nothing and returns normally. All of them are virtual, so a subclass can add its own
        /// handling and call base to keep the forwarding.
        /// </summary>
        public virtual void OnSendStatus(string text, int code, string detail)
        {
            if (context.owner != null)
            {
                context.owner.OnMessage(text, code, detail);
            }
        }

        public virtual void OnResponseCode(int code)
        {
            // The code is passed on unchanged. No listener means the call is simply dropped.
            if (context.owner != null)
            {
                context.owner.OnCount(code);
            }
        }

        public virtual void OnHeaderReceived(int code, string text)
        {
            // The arguments keep their order, code first and then text.
            if (context.owner != null)
            {
                context.owner.OnValue(code, text);
            }
        }

        public virtual void OnLineReceived(int code, string text)
        {
            // Forwarded under the same null-listener rule as the other callbacks.
            if (context.owner != null)
            {
                context.owner.OnLabel(code, text);
            }
        }

        /// <summary>
        /// accept is an array, so any elements the listener writes into it are visible to whoever
        /// passed it in. This lets an answer flow back from a void callback.
        /// </summary>
        public virtual void OnReceive(byte[] data, string first, string second, string third, bool[] accept)
        {
            if (context.owner != null)
            {
                context.owner.OnFlags(data, first, second, third, accept);
            }
        }

        public virtual void OnMessage(string text)
        {
            // Reached both directly and through the IClientSession member uN at the end.
            if (context.owner != null)
            {
                context.owner.OnText(text);
            }
        }

        public virtual void OnProgress(int value)
        {
            if (context.owner != null)
            {
                context.owner.OnIndex(value);
            }
        }

        /// <summary>
        /// bytes is a long, so counts beyond the int range pass through here without narrowing.
        /// </summary>
        public virtual void OnTransfer(int direction, long bytes, int percent)
        {
            if (context.owner != null)
            {
                context.owner.OnRange(direction, bytes, percent);
            }
        }

        /// <summary>
        /// This code-to-name table is shared by the three StoreTypeName getters and must stay the
        /// exact inverse of GetStoreTypeValue. For example, 13 gives SSHPUBLIC_KEY_FILE and that
        /// name gives 13 back, while 10 is SSHPUBLIC_KEY_BLOB, which breaks the FILE-then-BLOB
        /// order of the other pairs.
        /// </summary>
        private static string GetStoreTypeName(int value)
        {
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
                    // Callers treat null as an unknown code and turn it into the invalid-value
                    // error.
                    return null;
            }
        }

        /// <summary>
        /// This name-to-code table serves the three StoreType string setters. The switch matches
        /// names exactly and case-sensitively, and anything else, null included, gives -1, which
        /// callers test with &gt;= 0.
        /// </summary>
        private static int GetStoreTypeValue(string name)
        {
            switch (name)
            {
                case "USER":
                    return 0;
                case "MACHINE":
                    return 1;
                case "PFXFILE":
                    return 2;
                case "PFXBLOB":
                    return 3;
                case "JKSFILE":
                    return 4;
                case "JKSBLOB":
                    return 5;
                case "PEMKEY_FILE":
                    return 6;
                case "PEMKEY_BLOB":
                    return 7;
                case "PUBLIC_KEY_FILE":
                    return 8;
                case "PUBLIC_KEY_BLOB":
                    return 9;
                case "SSHPUBLIC_KEY_BLOB":
                    return 10;
                case "P7BFILE":
                    return 11;
                case "P7BBLOB":
                    return 12;
                case "SSHPUBLIC_KEY_FILE":
                    return 13;
                case "PPKFILE":
                    return 14;
                case "PPKBLOB":
                    return 15;
                case "XMLFILE":
                    return 16;
                case "XMLBLOB":
                    return 17;
                default:
                    // -1 lies outside the 0 to 17 range, so it cannot be mistaken for a valid
                    // code.
                    return -1;
            }
        }

        /// <summary>
        /// An explicit IClientSession member, reachable only through an interface reference. It
        /// routes to the virtual OnReceive, so a subclass override sees these calls as well.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnReceive(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// Also reachable only through the interface. It routes to the virtual OnMessage, so
        /// overrides and the null-listener rule apply here too.
        /// </summary>
        void IClientSession.uN(string message)
        {
            OnMessage(message);
        }
    }
}
