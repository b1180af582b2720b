/*
 * Wraps one session object, created in the constructor, and exposes its settings and operations as
 * get and set methods. The methods fall into groups: host and login values, proxy values read
 * through the session's firewall configuration, message fields, two record lists, three
 * certificate objects, an SSL mode and session commands. Integer codes for authentication, proxy
 * type, priority, importance, sensitivity, certificate store type and SSL mode also have name
 * accessors that switch on the code or match a name before calling the code setter. Setters,
 * commands and name accessors rethrow a ConnectionException as MelmeTroException, while plain
 * getters pass exceptions through and cast their results to string or byte[]. The virtual
 * notification methods at the end forward to an optional ISessionStatusSink and do nothing without
 * one. After Dispose the session reference is null, so most calls on the instance then fail.
 */
namespace QuadeRix {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Mail component that wraps a mail session and exposes its settings and operations.
    /// </summary>
    internal class MailClient2 : ConnectionBase8, IRowWriter2, IClientSession, IDisposable {

        #region Events

        /// <summary>
        /// Optional receiver for the forwarded notifications. Null makes every notification method
        /// below return without doing anything. It is set by the constructor or replaced later
        /// through SetEventSink.
        /// </summary>
        private ISessionStatusSink _events;
        #endregion

        /// <summary>
        /// Authentication mechanism values.
        /// </summary>
        public const int AuthUserPassword = 0;

        /// <summary>
        /// Code 1, which GetAuthScheme names CRAMMD5. The codes are not contiguous: 3 and 5 have no
        /// constant.
        /// </summary>
        public const int AuthCramMd5 = 1;

        /// <summary>
        /// Code 2, named NTLM by GetAuthScheme and written by SetAuthScheme for table position 2.
        /// </summary>
        public const int AuthNtlm = 2;

        /// <summary>
        /// Code 4, named SASLPLAIN. SetAuthScheme reaches it from table position 3, not from
        /// position 4.
        /// </summary>
        public const int AuthSaslPlain = 4;

        /// <summary>
        /// Code 6, named KERBEROS and written by SetAuthScheme for table position 4.
        /// </summary>
        public const int AuthKerberos = 6;

        /// <summary>
        /// Code 7, named XOAUTH2 and written for table position 5, the last entry of the
        /// authentication name table.
        /// </summary>
        public const int AuthXOAuth2 = 7;

        /// <summary>
        /// Firewall type values.
        /// </summary>
        public const int FirewallNone = 0;

        /// <summary>
        /// Code 1, which GetProxyType names TUNNEL and SetProxyType writes for that name.
        /// </summary>
        public const int FirewallTunnel = 1;

        /// <summary>
        /// Code 2, named SOCKS4 by both proxy type accessors.
        /// </summary>
        public const int FirewallSocks4 = 2;

        /// <summary>
        /// Code 3, named SOCKS5. It is the highest code GetProxyType accepts, so larger values
        /// raise an error there.
        /// </summary>
        public const int FirewallSocks5 = 3;

        /// <summary>
        /// Message priority values.
        /// </summary>
        public const int PriorityUnspecified = 0;

        /// <summary>
        /// Code 1, named HIGH by GetPriority. Priority codes travel through the session's
        /// Importance getter and setter.
        /// </summary>
        public const int PriorityHigh = 1;

        /// <summary>
        /// Code 2, named NORMAL by GetPriority and written by SetPriority for that name.
        /// </summary>
        public const int PriorityNormal = 2;

        /// <summary>
        /// Code 3, named LOW. GetPriority rejects any code above it.
        /// </summary>
        public const int PriorityLow = 3;

        /// <summary>
        /// Message sensitivity values.
        /// </summary>
        public const int SensitivityUnspecified = 0;

        /// <summary>
        /// Code 1, named PERSONAL by GetSensitivity.
        /// </summary>
        public const int SensitivityPersonal = 1;

        /// <summary>
        /// Code 2, named PRIVATE by GetSensitivity.
        /// </summary>
        public const int SensitivityPrivate = 2;

        /// <summary>
        /// Code 3, named COMPANY_CONFIDENTIAL, the last value the sensitivity switch accepts.
        /// </summary>
        public const int SensitivityCompanyConfidential = 3;

        /// <summary>
        /// Message importance values.
        /// </summary>
        public const int ImportanceUnspecified = 0;

        /// <summary>
        /// Code 1, named NORMAL by GetImportance. Importance codes travel through the session's
        /// Priority getter and setter, the reverse of the priority codes.
        /// </summary>
        public const int ImportanceNormal = 1;

        /// <summary>
        /// Code 2, named URGENT by GetImportance.
        /// </summary>
        public const int ImportanceUrgent = 2;

        /// <summary>
        /// Code 3, named NON_URGENT. The importance switch rejects anything higher.
        /// </summary>
        public const int ImportanceNonUrgent = 3;

        /// <summary>
        /// Holds the single session object that every accessor reads or writes through. Dispose
        /// sets its Session to null.
        /// </summary>
        private MailClientState.SessionHolder session;

        /// <summary>
        /// Creates a new instance of MailClient2.
        /// </summary>
        public MailClient2() : 
                this(null) {
        }

        /// <summary>
        /// Creates a new instance of MailClient2 with the specified events handler.
        /// </summary>
        public MailClient2(ISessionStatusSink events) {
            // Session is cleared first. If building the session throws a ConnectionException,
            // Session stays null, and Dispose later skips it.
            this.session.Session = null;
            this._events = events;
            try {
                // The session receives this instance for both of its constructor arguments.
                this.session.Session = new FileStreamProcessorBase(this, this);
                // Starting values are written one call at a time: code 0 here and for importance,
                // priority, sensitivity and the ProxyClient call, an empty string for each text
                // field, and 60 for the timeout. If any call throws a ConnectionException, the
                // calls after it are skipped.
                this.session.Session.SetPhase(0);
                this.session.Session.SetBccAddress("");
                this.session.Session.SetCcAddress("");
                this.session.Session.SetReturnReceipt("");
                this.session.Session.SetFrom("");
                // SetPriorityCode writes through the same SetImportance call, so the priority code
                // starts from this 0.
                this.session.Session.SetImportance(0);
                this.session.Session.SetHeaderTextChecked("");
                this.session.Session.SetBodyText("");
                // SetImportanceCode writes through the same session SetPriority call, so the
                // importance code starts from this 0.
                this.session.Session.SetPriority(0);
                this.session.Session.SetDispositionTo("");
                this.session.Session.SetReplyTo("");
                this.session.Session.SetReturnPath("");
                this.session.Session.SetToAddress("");
                // SetSensitivityCode writes through the same call, so the sensitivity code starts
                // from this 0.
                this.session.Session.SetSensitivity(0);
                ((ProxyClient)this.session.Session).GetRecipient(0);
                // The ProxyClient call just above passes code 0, the same call SetSslModeCode
                // makes. A session that is not a ProxyClient throws InvalidCastException there,
                // which the ConnectionException catch below does not handle.
                this.session.Session.SetSubject("");
                // 60 goes through the same session SetTimeout call that the public SetTimeout
                // method uses.
                this.session.Session.SetTimeout(60);
            }
            catch (ConnectionException) {
            }

        }

        /// <summary>
        /// Disposes of the resources used by the instance.
        /// </summary>
        public void Dispose() {
            // The null check lets Dispose run more than once. It also covers a session that was
            // never created because the constructor failed.
            if ((this.session.Session != null)) {
                this.session.Session.Dispose();
                // Session is cleared after disposal, so later accessors hit a null Session instead
                // of a disposed object.
                this.session.Session = null;
            }

        }

        /// <summary>
        /// Sets the events handler for the component.
        /// </summary>
        public void SetEventSink(ISessionStatusSink events) {
            // Replaces the sink used by the notification methods. Passing null turns all
            // notifications off.
            this._events = events;
        }

        /// <summary>
        /// Reads the session's UseEhlo flag. Unlike the setter, this has no exception wrapping.
        /// </summary>
        public bool IsTlsEnabled() {
            bool result = this.session.Session.GetUseEhlo();
            return result;
        }

        /// <summary>
        /// Writes the UseEhlo flag. A ConnectionException from the session comes back as
        /// MelmeTroException, the pattern the setters below follow.
        /// </summary>
        public void SetTlsEnabled(bool value) {
            try {
                this.session.Session.SetUseEhlo(value);
            }
            catch (ConnectionException ex) {
                {
                    // Only ConnectionException is caught here. Other exception types pass through
                    // unchanged.
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the authentication mechanism code.
        /// </summary>
        public int GetAuthSchemeCode() {
            // Reads the code through the session's GetAttachments, while SetAuthSchemeCode writes
            // through SetPhase. Changes to either session call affect this pair.
            int result = this.session.Session.GetAttachments();
            return result;
        }

        /// <summary>
        /// Returns the authentication mechanism name.
        /// </summary>
        public string GetAuthScheme() {
            // The ConnectionException thrown by the default branch is caught by this same try and
            // leaves as MelmeTroException.
            try {
                {
                    // Any code outside the six Auth constants, including 3 and 5, reaches the
                    // default branch and is raised as an MelmeTroException.
                    int value = this.GetAuthSchemeCode();
                    // Example: code 6 returns KERBEROS, and code 1 returns CRAMMD5.
                    switch (value) {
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
                            // The message includes the raw code. For code 9 it reads "The Enum
                            // value '9' is invalid."
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the authentication mechanism code.
        /// </summary>
        public void SetAuthSchemeCode(int value) {
            // No range check happens here. Any value, including 3, 5 or a negative number, reaches
            // SetPhase, and only the session can reject it.
            try {
                this.session.Session.SetPhase(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the authentication mechanism by name.
        /// </summary>
        public void SetAuthScheme(string value) {
            // Converts a name to its code in three steps: trim through EnumParser, look up a table
            // position, then switch from the position to the code.
            try {
                // Null gets its own message. The throw is inside the try, so it also surfaces as
                // MelmeTroException.
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // A null result from TrimText skips the lookup and falls through to the
                // invalid-value exception at the end.
                string enumValue = EnumParser.TrimText<string>(value, 587, 578);
                if ((enumValue != null)) {
                    // The table is shared through LookupTables and built on first use. Later calls
                    // reuse it.
                    if ((LookupTables.LookupTable291 == null)) {
                        // The values are table positions, not authentication codes. Positions 3, 4
                        // and 5 become codes 4, 6 and 7 through the switch below.
                        LookupTables.LookupTable291 = new Dictionary<string, int>(6) {
                                {
                                    "USER_PASSWORD",
                                    0
                                },
                                {
                                    "CRAMMD5",
                                    1
                                },
                                {
                                    "NTLM",
                                    2
                                },
                                {
                                    "SASLPLAIN",
                                    3
                                },
                                {
                                    "KERBEROS",
                                    4
                                },
                                {
                                    "XOAUTH2",
                                    5
                                }};
                    }
                    int enumPos;
                    // TryGetValue uses the dictionary's default string comparer, which is ordinal
                    // and case-sensitive. The trimmed text must therefore match an upper-case key
                    // exactly.
                    if (LookupTables.LookupTable291.TryGetValue(enumValue, out enumPos)) {
                        // Example: "SASLPLAIN" finds position 3, and case 3 calls
                        // SetAuthSchemeCode(4), the value of AuthSaslPlain.
                        switch (enumPos) {
                            case 0:
                                this.SetAuthSchemeCode(0);
                                return;
                            case 1:
                                this.SetAuthSchemeCode(1);
                                return;
                            case 2:
                                this.SetAuthSchemeCode(2);
                                return;
                            case 3:
                                this.SetAuthSchemeCode(4);
                                return;
                            case 4:
                                this.SetAuthSchemeCode(6);
                                return;
                            case 5:
                                this.SetAuthSchemeCode(7);
                                return;
                        }
                    }
                }
                // Reached for a null trim result or an unknown name. The message quotes the
                // caller's original text, not the trimmed text.
                throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's BccAddress value. SetHost writes the same value, and the constructor
        /// starts it as an empty string.
        /// </summary>
        public string GetHost() {
            // A result that is not a string makes this cast throw InvalidCastException. Getters
            // are not wrapped in MelmeTroException.
            IComparable result = this.session.Session.GetBccAddress();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the value GetHost reads back. A ConnectionException is rethrown as
        /// MelmeTroException.
        /// </summary>
        public void SetHost(string value) {
            try {
                this.session.Session.SetBccAddress(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's CcAddress value, the same value SetUserName writes.
        /// </summary>
        public string GetUserName() {
            object result = this.session.Session.GetCcAddress();
            return ((string)(result));
        }

        /// <summary>
        /// Stores the name through SetCcAddress, which the constructor starts as an empty string.
        /// </summary>
        public void SetUserName(string value) {
            try {
                this.session.Session.SetCcAddress(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Writes the session's HostName value. GetMessageId reads the same session value through
        /// GetHostName.
        /// </summary>
        public void SetDomain(string value) {
            try {
                this.session.Session.SetHostName(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The flag comes from IsSessionConnected, while SetRequireAuth writes through
        /// ToggleConnection.
        /// </summary>
        public bool GetRequireAuth() {
            bool result = this.session.Session.IsSessionConnected();
            return result;
        }

        /// <summary>
        /// Passes the flag to ToggleConnection. A ConnectionException becomes MelmeTroException.
        /// </summary>
        public void SetRequireAuth(bool value) {
            try {
                this.session.Session.ToggleConnection(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's ReturnReceipt value, which the constructor sets to an empty string
        /// and SetPassword overwrites.
        /// </summary>
        public string GetPassword() {
            ICloneable result = this.session.Session.GetReturnReceipt();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetReturnReceipt, the same session value GetPassword reads.
        /// </summary>
        public void SetPassword(string value) {
            try {
                this.session.Session.SetReturnReceipt(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Replaces the firewall settings with new defaults.
        /// </summary>
        public void ExecuteCommand() {
            // A ConnectionException from ChangeFirewall becomes MelmeTroException. Nothing from
            // the previous settings is passed to the new FirewallSettings object.
            try {
                this.session.Session.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The enabled flag is the configuration's GetFrameworkLabel value, and SetProxyEnabled
        /// writes it with SetAutoDetect.
        /// </summary>
        public bool IsProxyEnabled() {
            // Every proxy accessor goes through the object returned by GetFirewallConfig(), so the proxy settings
            // live on that object and not on this component.
            bool result = this.session.Session.GetFirewallConfig().GetFrameworkLabel();
            return result;
        }

        /// <summary>
        /// GetFirewallConfig is called on every access, so this writes to whichever configuration
        /// object the session returns at that moment.
        /// </summary>
        public void SetProxyEnabled(bool value) {
            try {
                this.session.Session.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the firewall type code.
        /// </summary>
        public int GetProxyCode() {
            // Returns the raw firewall type code without range checks. GetProxyType maps it to a
            // name.
            int result = this.session.Session.GetFirewallConfig().GetFirewallType();
            return result;
        }

        /// <summary>
        /// Returns the firewall type name.
        /// </summary>
        public string GetProxyType() {
            // Example: code 3 returns SOCKS5. Code 4 or -1 reaches the default branch and is
            // raised as MelmeTroException by the catch below.
            try {
                {
                    int value = this.GetProxyCode();
                    switch (value) {
                        case 0:
                            return "NONE";
                        case 1:
                            return "TUNNEL";
                        case 2:
                            return "SOCKS4";
                        case 3:
                            return "SOCKS5";
                        default:
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the firewall type code.
        /// </summary>
        public void SetProxyCode(int value) {
            // Any integer is forwarded to SetFirewallType. No range check against 0 to 3 happens
            // here.
            try {
                this.session.Session.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the firewall type by name.
        /// </summary>
        public void SetProxyType(string value) {
            // Matches the trimmed name with a chain of string comparisons rather than a lookup
            // table. The first match calls SetProxyCode and returns.
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // The result is held as IConvertible, but Equals dispatches to string.Equals, an
                // ordinal, case-sensitive comparison.
                System.IConvertible enumValue = EnumParser.TrimText<string>(value, 232, 225);
                if ((enumValue != null)) {
                    // "NONE" writes code 0, the same value as FirewallNone.
                    if (enumValue.Equals("NONE")) {
                        this.SetProxyCode(0);
                        return;
                    }
                    if (enumValue.Equals("TUNNEL")) {
                        this.SetProxyCode(1);
                        return;
                    }
                    // Example: "SOCKS4" fails the first two checks, matches here at the third, and
                    // writes code 2.
                    if (enumValue.Equals("SOCKS4")) {
                        this.SetProxyCode(2);
                        return;
                    }
                    if (enumValue.Equals("SOCKS5")) {
                        this.SetProxyCode(3);
                        return;
                    }
                }
                // Reached when TrimText returns null or no name matched. The quoted text is the
                // caller's original value.
                throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The host name or IP address of the firewall.
        /// </summary>
        public string GetProxyHost() {
            // Reads the host from the firewall configuration object, not from the session's own
            // fields.
            IEquatable<string> result = this.session.Session.GetFirewallConfig().GetHost();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the host on the configuration that GetFirewallConfig returns. A
        /// ConnectionException is rethrown as MelmeTroException.
        /// </summary>
        public void SetProxyHost(string value) {
            try {
                this.session.Session.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The password used to log into the firewall.
        /// </summary>
        public string GetProxyExtra() {
            // Reads the firewall password. The cast to string throws InvalidCastException for any
            // other result type.
            IEnumerable result = this.session.Session.GetFirewallConfig().GetPassword();
            return ((string)(result));
        }

        /// <summary>
        /// Stores the firewall password through the configuration's SetPassword.
        /// </summary>
        public void SetProxyExtra(string value) {
            try {
                this.session.Session.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The TCP port for the firewall.
        /// </summary>
        public int GetProxyPort() {
            // The port is returned as the configuration gives it, with no range check.
            int result = this.session.Session.GetFirewallConfig().GetPort();
            return result;
        }

        /// <summary>
        /// Any int is forwarded here, including zero, negative numbers and values above 65535.
        /// Range rules, if any, belong to SetPort.
        /// </summary>
        public void SetProxyPort(int value) {
            try {
                this.session.Session.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The user ID for the firewall.
        /// </summary>
        public string GetProxyUser() {
            // Reads the user from the firewall configuration object.
            IEquatable<string> result = this.session.Session.GetFirewallConfig().GetUser();
            return ((string)(result));
        }

        /// <summary>
        /// Stores the user on the firewall configuration object.
        /// </summary>
        public void SetProxyUser(string value) {
            try {
                this.session.Session.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's From value, which SetDescription writes and the constructor starts
        /// as an empty string.
        /// </summary>
        public string GetDescription() {
            IEquatable<string> result = this.session.Session.GetFrom();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the session's From value through SetFrom.
        /// </summary>
        public void SetDescription(string value) {
            try {
                this.session.Session.SetFrom(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the session's IsIdle flag. This class has no setter for it.
        /// </summary>
        public bool IsFlagged() {
            bool result = this.session.Session.IsIdle();
            return result;
        }

        /// <summary>
        /// The message priority code:
        /// 
        /// <ul>
        /// <li>UNSPECIFIED (0)</li>
        /// <li>HIGH (1)</li> 
        /// <li>NORMAL (2)</li>
        /// <li>LOW (3)</li>
        /// </ul>
        /// </summary>
        public int GetPriorityCode() {
            // SetPriorityCode writes through the matching SetImportance call, which the
            // constructor makes with 0.
            int result = this.session.Session.GetImportance();
            return result;
        }

        /// <summary>
        /// The message priority name.
        /// </summary>
        public string GetPriority() {
            // Example: code 1 returns HIGH, and code 7 reaches the default branch and leaves as
            // MelmeTroException.
            try {
                {
                    int value = this.GetPriorityCode();
                    switch (value) {
                        case 0:
                            return "UNSPECIFIED";
                        case 1:
                            return "HIGH";
                        case 2:
                            return "NORMAL";
                        case 3:
                            return "LOW";
                        default:
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Forwards any code to SetImportance without checking it against 0 to 3.
        /// </summary>
        public void SetPriorityCode(int value) {
            try {
                this.session.Session.SetImportance(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Null input, a null TrimText result and an unknown name each end in a ConnectionException
        /// inside this try, which the catch turns into MelmeTroException.
        /// </summary>
        public void SetPriority(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // The result is held as IEnumerable, but Equals still runs string.Equals, so each
                // check is exact and case-sensitive.
                IEnumerable enumValue = EnumParser.TrimText<string>(value, 488, 481);
                if ((enumValue != null)) {
                    // Example: "NORMAL" fails the first two comparisons and writes code 2 at the
                    // third.
                    if (enumValue.Equals("UNSPECIFIED")) {
                        this.SetPriorityCode(0);
                        return;
                    }
                    else {
                        if (enumValue.Equals("HIGH")) {
                            this.SetPriorityCode(1);
                            return;
                        }
                        else {
                            if (((enumValue).Equals("NORMAL"))) {
                                this.SetPriorityCode(2);
                                return;
                            }
                            else {
                                if (((enumValue).Equals("LOW"))) {
                                    this.SetPriorityCode(3);
                                    return;
                                }
                                else {
                                    // The name was non-null but matched none of the four priority
                                    // names.
                                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                                }
                            }
                        }
                    }
                }
                else {
                    // TrimText returned null for a non-null input.
                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The label is read-only here and comes from the session's ResponseText.
        /// </summary>
        public string GetLabel() {
            object result = this.session.Session.GetResponseText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the session's LocalHost value, the same value SetBody writes.
        /// </summary>
        public string GetBody() {
            IEnumerable<char> result = this.session.Session.GetLocalHost();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetLocalHost. A ConnectionException becomes MelmeTroException.
        /// </summary>
        public void SetBody(string value) {
            try {
                this.session.Session.SetLocalHost(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the session's GetConnectionState value unchanged.
        /// </summary>
        public int GetPartCount() {
            int result = this.session.Session.GetConnectionState();
            return result;
        }

        /// <summary>
        /// Forwards to SetTimeout5, a different session call from the SetTimeout used by the
        /// constructor and by the SetTimeout method.
        /// </summary>
        public void SetPartIndex(int value) {
            try {
                this.session.Session.SetTimeout5(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's HostName value, which SetDomain writes. SetMessageId below writes
        /// through SetHeaderTextChecked instead.
        /// </summary>
        public string GetMessageId() {
            IComparable result = this.session.Session.GetHostName();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetHeaderTextChecked, which the constructor starts as an empty string.
        /// </summary>
        public void SetMessageId(string value) {
            try {
                this.session.Session.SetHeaderTextChecked(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the message body as a byte array.
        /// </summary>
        public byte[] GetData() {
            // Returns the session's body bytes. The cast throws InvalidCastException if the result
            // is not a byte array.
            object result = this.session.Session.GetBodyBytes();
            return ((byte[])(result));
        }

        /// <summary>
        /// Sets the message body as a byte array.
        /// </summary>
        public void SetData(byte[] value) {
            // Passes the array to SetBodyBytes as given. The certificate byte setters, by
            // contrast, route non-null arrays through SinkBase.CloneObject first.
            try {
                this.session.Session.SetBodyBytes(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the message body from a range of a byte array.
        /// </summary>
        public void SetDataRange(byte[] data, int offset, int count) {
            // Passes only the selected range to SetBodyBytes. Handling of offset and count is left
            // to EncodingHelper.SliceBytes.
            try {
                this.session.Session.SetBodyBytes(EncodingHelper.SliceBytes(data, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the message body from a string.
        /// </summary>
        public void SetDataText(string value) {
            // The string becomes bytes through EncodingHelper.EncodeDefault. SetData, SetDataRange
            // and SetDataText all write through the same SetBodyBytes call.
            try {
                this.session.Session.SetBodyBytes(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's Date value, which SetCharset writes.
        /// </summary>
        public string GetCharset() {
            ICloneable result = this.session.Session.GetDate();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the value through SetDate.
        /// </summary>
        public void SetCharset(string value) {
            try {
                this.session.Session.SetDate(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns Pop3Connection.CountItems for the ArrayList from GetRecipients, the same list
        /// the Entry accessors below index.
        /// </summary>
        public int GetEntryCount() {
            int result = Pop3Connection.CountItems<ArrayList>(this.session.Session.GetRecipients(), 833, '\u030D');
            return result;
        }

        /// <summary>
        /// The item that ListItemGetter.x returns for itemIndex is cast to TextAccumulator2, so an
        /// item of another type throws InvalidCastException. The name is that item's
        /// GetFrameworkLabel value.
        /// </summary>
        public string GetEntryName(int itemIndex) {
            IConvertible result = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipients(), itemIndex, '\u0126', 279)).GetFrameworkLabel();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the name through the TextAccumulator2's SetText. Only a ConnectionException is
        /// wrapped, not a cast failure.
        /// </summary>
        public void SetEntryName(int itemIndex, string value) {
            try {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipients(), itemIndex, '\u009D', 172)).SetText(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the entry value from the same item's GetBuffer.
        /// </summary>
        public string GetEntryValue(int itemIndex) {
            ICloneable result = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipients(), itemIndex, '\u0228', 537)).GetBuffer();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the entry value with SetBuffer on the TextAccumulator2 at itemIndex.
        /// </summary>
        public void SetEntryValue(int itemIndex, string value) {
            try {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipients(), itemIndex, '5', 4)).SetBuffer(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's GetHeaders result as the sender. This class has no setter for it.
        /// </summary>
        public string GetSender() {
            IEnumerable result = this.session.Session.GetHeaders();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the session's MessageId value, which SetReplyTo writes.
        /// </summary>
        public string GetReplyTo() {
            IEnumerable result = this.session.Session.GetMessageId();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through the session's SetMessageId.
        /// </summary>
        public void SetReplyTo(string value) {
            try {
                this.session.Session.SetMessageId(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The Record methods work on the ArrayList from GetRecipientList, whose added items are
        /// DisplayText objects. The remove, clear and add methods have no try block, so their
        /// exceptions leave unchanged.
        /// </summary>
        public void RemoveRecordAt(int itemIndex) {
            BusException.RemoveItemAt<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u00F3', '\u00B5');
        }

        /// <summary>
        /// Uses ListClearer.ClearList on the same list that AddRecord appends to.
        /// </summary>
        public void ClearRecords() {
            ListClearer.ClearList<ArrayList>(this.session.Session.GetRecipientList(), '\u0100', '\u0153');
        }

        /// <summary>
        /// Appends a new DisplayText made with no arguments.
        /// </summary>
        public void AddRecord() {
            SessionHandler.AddToList<ArrayList, object>(this.session.Session.GetRecipientList(), new DisplayText(), 232, 141);
        }

        /// <summary>
        /// Appends a DisplayText built from the given string.
        /// </summary>
        public void AddNamedRecord(string value) {
            SessionHandler.AddToList<ArrayList, object>(this.session.Session.GetRecipientList(), new DisplayText(value), 1021, 920);
        }

        /// <summary>
        /// Appends a DisplayText built from the string and the length value.
        /// </summary>
        public void AddIndexedRecord(string value, int length) {
            SessionHandler.AddToList<ArrayList, object>(this.session.Session.GetRecipientList(), new DisplayText(value, length), 630, 531);
        }

        /// <summary>
        /// Returns Pop3Connection.CountItems for the list from GetRecipientList, the list the
        /// Record accessors index.
        /// </summary>
        public int GetRecordCount() {
            int result = Pop3Connection.CountItems<ArrayList>(this.session.Session.GetRecipientList(), 840, '\u0304');
            return result;
        }

        /// <summary>
        /// Casts the item at itemIndex to DisplayText and returns its GetFragment value.
        /// SetRecordName writes SetFragment on the same item.
        /// </summary>
        public string GetRecordName(int itemIndex) {
            object result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u013F', 270)).GetFragment();
            return ((string)(result));
        }

        /// <summary>
        /// Writes SetFragment on the DisplayText at itemIndex. A ConnectionException becomes
        /// MelmeTroException.
        /// </summary>
        public void SetRecordName(int itemIndex, string value) {
            try {
                ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u0266', 599)).SetFragment(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The record value comes from the DisplayText's GetValue.
        /// </summary>
        public string GetRecordValue(int itemIndex) {
            IEnumerable result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u031E', 815)).GetValue();
            return ((string)(result));
        }

        /// <summary>
        /// Writes SetValue on the DisplayText at itemIndex.
        /// </summary>
        public void SetRecordValue(int itemIndex, string value) {
            try {
                ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, ';', 10)).SetValue(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The label is the DisplayText's separator, read through GetSeparator.
        /// </summary>
        public string GetRecordLabel(int itemIndex) {
            object result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u012A', 283)).GetSeparator();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the separator of the DisplayText at itemIndex.
        /// </summary>
        public void SetRecordLabel(int itemIndex, string value) {
            try {
                ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u02C4', 757)).SetSeparator(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The flag is the DisplayText's GetCount value.
        /// </summary>
        public int GetRecordFlag(int itemIndex) {
            int result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u02D3', 738)).GetCount();
            return result;
        }

        /// <summary>
        /// Writes the count of the DisplayText at itemIndex with SetCount.
        /// </summary>
        public void SetRecordFlag(int itemIndex, int value) {
            try {
                ((DisplayText)ListItemGetter.x<ArrayList>(this.session.Session.GetRecipientList(), itemIndex, '\u02B1', 640)).SetCount(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's BodyText, which SetTag writes and the constructor starts as an empty
        /// string.
        /// </summary>
        public string GetTag() {
            IComparable result = this.session.Session.GetBodyText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetBodyText.
        /// </summary>
        public void SetTag(string value) {
            try {
                this.session.Session.SetBodyText(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads GetMessageText, while SetComments writes SetOtherHeaders, a different session
        /// call.
        /// </summary>
        public string GetComments() {
            IEnumerable result = this.session.Session.GetMessageText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetOtherHeaders.
        /// </summary>
        public void SetComments(string value) {
            try {
                this.session.Session.SetOtherHeaders(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's GetPassword result, the same value SetReference writes.
        /// </summary>
        public string GetReference() {
            IEnumerable<char> result = this.session.Session.GetPassword();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through the session's SetPassword, not through the SetReturnReceipt call that
        /// this class's SetPassword uses.
        /// </summary>
        public void SetReference(string value) {
            try {
                this.session.Session.SetPassword(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The message importance code:
        /// 
        /// <ul>
        /// <li>UNSPECIFIED (0)</li>
        /// <li>NORMAL (1)</li>
        /// <li>URGENT (2)</li>
        /// <li>NON_URGENT (3)</li>
        /// </ul>
        /// </summary>
        public int GetImportanceCode() {
            // Reads the importance code through the session's GetPriority.
            int result = this.session.Session.GetPriority();
            return result;
        }

        /// <summary>
        /// The message importance name.
        /// </summary>
        public string GetImportance() {
            // Example: code 2 returns URGENT. Anything outside 0 to 3 becomes MelmeTroException.
            try {
                {
                    int value = this.GetImportanceCode();
                    switch (value) {
                        case 0:
                            return "UNSPECIFIED";
                        case 1:
                            return "NORMAL";
                        case 2:
                            return "URGENT";
                        case 3:
                            return "NON_URGENT";
                        default:
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Any code is forwarded to the session's SetPriority, the call the constructor makes with
        /// 0.
        /// </summary>
        public void SetImportanceCode(int value) {
            try {
                this.session.Session.SetPriority(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Same shape as SetPriority: null, a null trim result and an unknown name each raise a
        /// ConnectionException that leaves as MelmeTroException.
        /// </summary>
        public void SetImportance(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // The string's own Equals decides each match, an exact ordinal comparison.
                IEquatable<string> enumValue = EnumParser.TrimText<string>(value, 971, 962);
                if ((enumValue != null)) {
                    if (((enumValue).Equals("UNSPECIFIED"))) {
                        this.SetImportanceCode(0);
                        return;
                    }
                    else {
                        if (((enumValue).Equals("NORMAL"))) {
                            this.SetImportanceCode(1);
                            return;
                        }
                        else {
                            if (((enumValue).Equals("URGENT"))) {
                                this.SetImportanceCode(2);
                                return;
                            }
                            else {
                                // Example: "NON_URGENT" is the fourth name tried and writes code
                                // 3.
                                if (((enumValue).Equals("NON_URGENT"))) {
                                    this.SetImportanceCode(3);
                                    return;
                                }
                                else {
                                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                                }
                            }
                        }
                    }
                }
                else {
                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's DispositionTo value, which SetLanguage writes.
        /// </summary>
        public string GetLanguage() {
            IConvertible result = this.session.Session.GetDispositionTo();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetDispositionTo, which the constructor sets to an empty string.
        /// </summary>
        public void SetLanguage(string value) {
            try {
                this.session.Session.SetDispositionTo(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's ReplyTo value. This class's SetReplyTo uses a different session
        /// call.
        /// </summary>
        public string GetCulture() {
            IConvertible result = this.session.Session.GetReplyTo();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through the session's SetReplyTo, which the constructor starts as an empty
        /// string.
        /// </summary>
        public void SetCulture(string value) {
            try {
                this.session.Session.SetReplyTo(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the ReturnPath value that SetLocale writes.
        /// </summary>
        public string GetLocale() {
            ICloneable result = this.session.Session.GetReturnPath();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetReturnPath.
        /// </summary>
        public void SetLocale(string value) {
            try {
                this.session.Session.SetReturnPath(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's ToAddress value, which SetCategory writes.
        /// </summary>
        public string GetCategory() {
            ICloneable result = this.session.Session.GetToAddress();
            return ((string)(result));
        }

        /// <summary>
        /// Writes through SetToAddress.
        /// </summary>
        public void SetCategory(string value) {
            try {
                this.session.Session.SetToAddress(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The message sensitivity code:
        /// 
        /// <ul>
        /// <li>UNSPECIFIED (0)</li>
        /// <li>PERSONAL (1)</li>
        /// <li>PRIVATE (2)</li>
        /// <li>COMPANY_CONFIDENTIAL (3)</li>
        /// </ul>
        /// </summary>
        public int GetSensitivityCode() {
            // Reads the sensitivity code directly from the session's GetSensitivity.
            int result = this.session.Session.GetSensitivity();
            return result;
        }

        /// <summary>
        /// The message sensitivity name.
        /// </summary>
        public string GetSensitivity() {
            // Example: code 3 returns COMPANY_CONFIDENTIAL, and code 4 fails.
            try {
                {
                    int value = this.GetSensitivityCode();
                    switch (value) {
                        case 0:
                            return "UNSPECIFIED";
                        case 1:
                            return "PERSONAL";
                        case 2:
                            return "PRIVATE";
                        case 3:
                            return "COMPANY_CONFIDENTIAL";
                        default:
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// No range check happens here; the code goes straight to the session's SetSensitivity.
        /// </summary>
        public void SetSensitivityCode(int value) {
            try {
                this.session.Session.SetSensitivity(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Trims the name, then tries the four sensitivity names in order. The first match writes
        /// its code.
        /// </summary>
        public void SetSensitivity(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // Example: "PRIVATE" fails two comparisons and writes code 2.
                IConvertible enumValue = EnumParser.TrimText<string>(value, 156, 149);
                if ((enumValue != null)) {
                    if (enumValue.Equals("UNSPECIFIED")) {
                        this.SetSensitivityCode(0);
                        return;
                    }
                    else {
                        if (((enumValue).Equals("PERSONAL"))) {
                            this.SetSensitivityCode(1);
                            return;
                        }
                        else {
                            if (((enumValue).Equals("PRIVATE"))) {
                                this.SetSensitivityCode(2);
                                return;
                            }
                            else {
                                if (((enumValue).Equals("COMPANY_CONFIDENTIAL"))) {
                                    this.SetSensitivityCode(3);
                                    return;
                                }
                                else {
                                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                                }
                            }
                        }
                    }
                }
                else {
                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The new record is built with no arguments.
        /// </summary>
        public void SetEmptyFile() {
            try {
                // Each SetFile overload replaces the certificate passed to SetTrustedServerCertificate with a newly built
                // CertificateRecord.
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The string is passed to CertificateRecord's single-string constructor.
        /// </summary>
        public void SetFileName(string value) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// A null array is passed on as null. Any other array goes through SinkBase.CloneObject and
        /// is cast back to byte[] before the record is built.
        /// </summary>
        public void SetFileData(byte[] value) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(((byte[])(value != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(value, 965, 'ψ')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// All four arguments go to the CertificateRecord constructor unchanged.
        /// </summary>
        public void SetFileFull(int storeType, string store, string password, string subject) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Only the data array goes through SinkBase.CloneObject; a null array stays null.
        /// </summary>
        public void SetFileFullData(int storeType, string store, string password, byte[] data) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, ((byte[])(data != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(data, 24, '\u0015')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Here the store is a byte array, and it goes through SinkBase.CloneObject when non-null.
        /// </summary>
        public void SetFileMixedA(int storeType, byte[] store, string password, string subject) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(storeType, ((byte[])(store != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(store, 633, 'ɴ')))
                                    : null)), password, subject));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Each array goes through SinkBase.CloneObject on its own, so either may be null without
        /// affecting the other.
        /// </summary>
        public void SetFileMixedB(int storeType, byte[] store, string password, byte[] data) {
            try {
                this.session.Session.SetTrustedServerCertificate(new CertificateRecord(storeType, ((byte[])(store != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(store, 446, 'Ƴ')))
                                    : null)), password, ((byte[])(data != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(data, 545, 'Ȭ')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the ValidFromText of the trusted server certificate.
        /// </summary>
        public string GetAttachmentName() {
            // All Attachment accessors act on the certificate object returned by GetTrustedServerCertificate(). Setting a
            // field there changes that object directly.
            IConvertible result = this.session.Session.GetTrustedServerCertificate().GetValidFromText();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the GetExportData result of the trusted server certificate as a byte array.
        /// </summary>
        public byte[] GetAttachmentBytes() {
            Array result = this.session.Session.GetTrustedServerCertificate().GetExportData();
            return ((byte[])(result));
        }

        /// <summary>
        /// Loads data into the current trusted server certificate through LoadFromData. A non-null
        /// buffer goes through SinkBase.CloneObject first.
        /// </summary>
        public void SetAttachmentBytes(byte[] buf) {
            try {
                this.session.Session.GetTrustedServerCertificate().LoadFromData(((byte[])(buf != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(buf, 150, '\u009B')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Loads only the selected range. Offset and count handling is left to
        /// EncodingHelper.SliceBytes.
        /// </summary>
        public void SetAttachmentSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The text is encoded with EncodingHelper.EncodeDefault before LoadFromData receives it.
        /// </summary>
        public void SetAttachmentText(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the ValidToText of the trusted server certificate.
        /// </summary>
        public string GetAttachmentKey() {
            IComparable result = this.session.Session.GetTrustedServerCertificate().GetValidToText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads EnhancedKeyUsage, which SetAttachmentPath writes.
        /// </summary>
        public string GetAttachmentMime() {
            IComparable result = this.session.Session.GetTrustedServerCertificate().GetEnhancedKeyUsage();
            return ((string)(result));
        }

        /// <summary>
        /// Writes EnhancedKeyUsage on the trusted server certificate.
        /// </summary>
        public void SetAttachmentPath(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the certificate's SshPublicKey text.
        /// </summary>
        public string GetAttachmentSource() {
            object result = this.session.Session.GetTrustedServerCertificate().GetSshPublicKey();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's SerialNumber.
        /// </summary>
        public string GetAttachmentOwner() {
            IEquatable<string> result = this.session.Session.GetTrustedServerCertificate().GetSerialNumber();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's GetTextData result.
        /// </summary>
        public string GetAttachmentLabel() {
            IComparable result = this.session.Session.GetTrustedServerCertificate().GetTextData();
            return ((string)(result));
        }

        /// <summary>
        /// Reports HasPrivateKey for the trusted server certificate.
        /// </summary>
        public bool IsAttachmentInline() {
            bool result = this.session.Session.GetTrustedServerCertificate().HasPrivateKey();
            return result;
        }

        /// <summary>
        /// Reads the certificate's KeyContainer.
        /// </summary>
        public string GetAttachmentDescription() {
            IEnumerable<char> result = this.session.Session.GetTrustedServerCertificate().GetKeyContainer();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's GetCharData result.
        /// </summary>
        public string GetAttachmentTitle() {
            IComparable result = this.session.Session.GetTrustedServerCertificate().GetCharData();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyAlgorithmName, which SetAttachmentRef writes through SetKeyAlgorithm.
        /// </summary>
        public string GetAttachmentRef() {
            object result = this.session.Session.GetTrustedServerCertificate().GetKeyAlgorithmName();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key algorithm with SetKeyAlgorithm.
        /// </summary>
        public void SetAttachmentRef(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the certificate's GetVersion value.
        /// </summary>
        public int GetAttachmentCount() {
            int result = this.session.Session.GetTrustedServerCertificate().GetVersion();
            return result;
        }

        /// <summary>
        /// Reads the certificate's FriendlyName.
        /// </summary>
        public string GetAttachmentTag() {
            object result = this.session.Session.GetTrustedServerCertificate().GetFriendlyName();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's SubjectSummary.
        /// </summary>
        public string GetAttachmentCode() {
            IComparable result = this.session.Session.GetTrustedServerCertificate().GetSubjectSummary();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the store bytes, which the three SetAttachmentRaw methods write through
        /// SetStoreData.
        /// </summary>
        public byte[] GetAttachmentRaw() {
            object result = this.session.Session.GetTrustedServerCertificate().GetStoreBytes();
            return ((byte[])(result));
        }

        /// <summary>
        /// A non-null buffer goes through SinkBase.CloneObject before SetStoreData.
        /// </summary>
        public void SetAttachmentRaw(byte[] buf) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetStoreData(((byte[])(buf != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(buf, 407, 'ƚ')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Range handling belongs to EncodingHelper.SliceBytes.
        /// </summary>
        public void SetAttachmentRawSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Encodes the string with EncodingHelper.EncodeDefault and stores it through SetStoreData.
        /// </summary>
        public void SetAttachmentRawText(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads GetDotNetLabelText. SetAttachmentLink writes SetStorePath, a different certificate
        /// member.
        /// </summary>
        public string GetAttachmentLink() {
            IConvertible result = this.session.Session.GetTrustedServerCertificate().GetDotNetLabelText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the store path through SetStorePath.
        /// </summary>
        public void SetAttachmentLink(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The certificate store type code.
        /// </summary>
        public int GetAttachmentKind() {
            // Returns the store type code of the trusted server certificate without range checks.
            int result = this.session.Session.GetTrustedServerCertificate().GetStoreType();
            return result;
        }

        /// <summary>
        /// The certificate store type name.
        /// </summary>
        public string GetAttachmentKindName() {
            // Example: code 2 returns PFXFILE, code 17 returns XMLBLOB, and 18 reaches the default
            // branch.
            try {
                {
                    int value = this.GetAttachmentKind();
                    switch (value) {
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
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Any code is forwarded to SetStoreType unchecked.
        /// </summary>
        public void SetAttachmentKind(int value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Unlike the authentication table, positions here equal the store type codes, so a found
        /// position goes straight to SetAttachmentKind.
        /// </summary>
        public void SetAttachmentKindName(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string enumValue = EnumParser.TrimText<string>(value, 50, 59);
                if ((enumValue != null)) {
                    // Built on first use and kept in LookupTables for later calls.
                    if ((LookupTables.LookupTable292 == null)) {
                        LookupTables.LookupTable292 = new Dictionary<string, int>(18) {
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
                                }};
                    }
                    int enumPos;
                    if (LookupTables.LookupTable292.TryGetValue(enumValue, out enumPos)) {
                        // Every value in the table lies between 0 and 17, so this check passes for
                        // any name that was found.
                        if (enumPos >= 0 && enumPos <= 17) {
                            // Example: "PEMKEY_FILE" finds 6 and calls SetAttachmentKind(6).
                            this.SetAttachmentKind(enumPos);
                            return;
                        }
                    }
                }
                // Reached for a null trim result or a name missing from the table.
                throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads SubjectName. SetAttachmentNote passes its value to LoadBySubject instead of a
        /// plain setter.
        /// </summary>
        public string GetAttachmentNote() {
            IEnumerable result = this.session.Session.GetTrustedServerCertificate().GetSubjectName();
            return ((string)(result));
        }

        /// <summary>
        /// Calls LoadBySubject on the trusted server certificate with the given subject text.
        /// </summary>
        public void SetAttachmentNote(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the certificate's SubjectAltNameText.
        /// </summary>
        public string GetAttachmentTag2() {
            IEquatable<string> result = this.session.Session.GetTrustedServerCertificate().GetSubjectAltNameText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's ThumbprintText.
        /// </summary>
        public string GetAttachmentSpan() {
            object result = this.session.Session.GetTrustedServerCertificate().GetThumbprintText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the certificate's IssuerText.
        /// </summary>
        public string GetAttachmentUnit() {
            IEquatable<string> result = this.session.Session.GetTrustedServerCertificate().GetIssuerText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyUsageText, which SetAttachmentOffset writes.
        /// </summary>
        public string GetAttachmentOffset() {
            object result = this.session.Session.GetTrustedServerCertificate().GetKeyUsageText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key usage text through SetKeyUsageText.
        /// </summary>
        public void SetAttachmentOffset(string value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the key usage flags as an int.
        /// </summary>
        public int GetAttachmentSize() {
            int result = this.session.Session.GetTrustedServerCertificate().GetKeyUsageFlags();
            return result;
        }

        /// <summary>
        /// Writes the flags with SetKeyUsageFlags without checking them.
        /// </summary>
        public void SetAttachmentSize(int value) {
            try {
                this.session.Session.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the certificate's PrivateKeyName.
        /// </summary>
        public string GetAttachmentFormat() {
            IEnumerable result = this.session.Session.GetTrustedServerCertificate().GetPrivateKeyName();
            return ((string)(result));
        }

        /// <summary>
        /// Passes a CertificateRecord built with no arguments to SetSslClientCertificate.
        /// </summary>
        public void AddEmptyAttachment() {
            try {
                // The SetSslClientCertificate overloads add a certificate record, while SetTrustedServerCertificate above replaces one.
                this.session.Session.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Builds the record from a single string.
        /// </summary>
        public void AddNamedAttachment(string value) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// A non-null array goes through SinkBase.CloneObject first; null stays null.
        /// </summary>
        public void AddBytesAttachment(byte[] value) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(((byte[])(value != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(value, 346, 'ŗ')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// All four arguments are forwarded unchanged to the record constructor.
        /// </summary>
        public void AddFullAttachment(int storeType, string store, string password, string subject) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Only the data array goes through SinkBase.CloneObject.
        /// </summary>
        public void AddFullAttachmentBytes(int storeType, string store, string password, byte[] data) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(storeType, store, password, ((byte[])(data != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(data, 268, 'ā')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The byte store goes through SinkBase.CloneObject when non-null.
        /// </summary>
        public void AddMixedAttachment(int storeType, byte[] store, string password, string subject) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(storeType, ((byte[])(store != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(store, 632, 'ɵ')))
                                    : null)), password, subject));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Each array goes through SinkBase.CloneObject on its own; a null array stays null.
        /// </summary>
        public void AddMixedAttachmentBytes(int storeType, byte[] store, string password, byte[] data) {
            try {
                this.session.Session.SetSslClientCertificate(new CertificateRecord(storeType, ((byte[])(store != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(store, 408, 'ƕ')))
                                    : null)), password, ((byte[])(data != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(data, 933, 'Ψ')))
                                    : null))));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the ValidFromText of the SSL client certificate.
        /// </summary>
        public string GetSpanName() {
            // Span accessors act on the object returned by GetSslClientCertificate(), following the same pattern as the
            // Attachment ones.
            IEnumerable<char> result = this.session.Session.GetSslClientCertificate().GetValidFromText();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the export data of the SSL client certificate as bytes.
        /// </summary>
        public byte[] GetSpanBytes() {
            Array result = this.session.Session.GetSslClientCertificate().GetExportData();
            return ((byte[])(result));
        }

        /// <summary>
        /// Loads data into the SSL client certificate object. Non-null input goes through
        /// SinkBase.CloneObject first.
        /// </summary>
        public void SetSpanBytes(byte[] value) {
            try {
                this.session.Session.GetSslClientCertificate().LoadFromData(((byte[])(value != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(value, 303, 'Ģ')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Loads the selected range into the SSL client certificate. Bounds handling is left to
        /// EncodingHelper.SliceBytes.
        /// </summary>
        public void SetSpanSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault and loads it into the SSL client
        /// certificate.
        /// </summary>
        public void SetSpanText(string value) {
            try {
                this.session.Session.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the SSL client certificate's ValidToText.
        /// </summary>
        public string GetSpanKey() {
            object result = this.session.Session.GetSslClientCertificate().GetValidToText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads EnhancedKeyUsage, which SetSpanPath writes.
        /// </summary>
        public string GetSpanMime() {
            IEquatable<string> result = this.session.Session.GetSslClientCertificate().GetEnhancedKeyUsage();
            return ((string)(result));
        }

        /// <summary>
        /// Writes EnhancedKeyUsage on the SSL client certificate.
        /// </summary>
        public void SetSpanPath(string value) {
            try {
                this.session.Session.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the SSL client certificate's SshPublicKey.
        /// </summary>
        public string GetSpanSource() {
            IEquatable<string> result = this.session.Session.GetSslClientCertificate().GetSshPublicKey();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's SerialNumber.
        /// </summary>
        public string GetSpanOwner() {
            IEnumerable result = this.session.Session.GetSslClientCertificate().GetSerialNumber();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's GetTextData result.
        /// </summary>
        public string GetSpanLabel() {
            object result = this.session.Session.GetSslClientCertificate().GetTextData();
            return ((string)(result));
        }

        /// <summary>
        /// Reports HasPrivateKey for the SSL client certificate.
        /// </summary>
        public bool IsSpanInline() {
            bool result = this.session.Session.GetSslClientCertificate().HasPrivateKey();
            return result;
        }

        /// <summary>
        /// Reads the SSL client certificate's KeyContainer.
        /// </summary>
        public string GetSpanDescription() {
            IEquatable<string> result = this.session.Session.GetSslClientCertificate().GetKeyContainer();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's GetCharData result.
        /// </summary>
        public string GetSpanTitle() {
            IEnumerable<char> result = this.session.Session.GetSslClientCertificate().GetCharData();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyAlgorithmName, which SetSpanRef writes through SetKeyAlgorithm.
        /// </summary>
        public string GetSpanRef() {
            IComparable<string> result = this.session.Session.GetSslClientCertificate().GetKeyAlgorithmName();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key algorithm of the SSL client certificate.
        /// </summary>
        public void SetSpanRef(string value) {
            try {
                this.session.Session.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the SSL client certificate's GetVersion value.
        /// </summary>
        public int GetSpanCount() {
            int result = this.session.Session.GetSslClientCertificate().GetVersion();
            return result;
        }

        /// <summary>
        /// Reads the SSL client certificate's FriendlyName.
        /// </summary>
        public string GetSpanTag() {
            ICloneable result = this.session.Session.GetSslClientCertificate().GetFriendlyName();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's SubjectSummary.
        /// </summary>
        public string GetSpanCode() {
            IEquatable<string> result = this.session.Session.GetSslClientCertificate().GetSubjectSummary();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the store bytes written by the three SetSpanRaw methods.
        /// </summary>
        public byte[] GetSpanRaw() {
            Array result = this.session.Session.GetSslClientCertificate().GetStoreBytes();
            return ((byte[])(result));
        }

        /// <summary>
        /// A non-null buffer goes through SinkBase.CloneObject before SetStoreData.
        /// </summary>
        public void SetSpanRaw(byte[] buf) {
            try {
                this.session.Session.GetSslClientCertificate().SetStoreData(((byte[])(buf != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(buf, 516, 'ȉ')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Stores only the selected range; bounds handling belongs to EncodingHelper.SliceBytes.
        /// </summary>
        public void SetSpanRawSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault and stores it through SetStoreData.
        /// </summary>
        public void SetSpanRawText(string value) {
            try {
                this.session.Session.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetSpanLink writes SetStorePath.
        /// </summary>
        public string GetSpanLink() {
            IEnumerable result = this.session.Session.GetSslClientCertificate().GetDotNetLabelText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the store path of the SSL client certificate.
        /// </summary>
        public void SetSpanLink(string value) {
            try {
                this.session.Session.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the store type code of the SSL client certificate unchecked.
        /// </summary>
        public int GetSpanKind() {
            int result = this.session.Session.GetSslClientCertificate().GetStoreType();
            return result;
        }

        /// <summary>
        /// Same code-to-name mapping as GetAttachmentKindName. Example: code 13 returns
        /// SSHPUBLIC_KEY_FILE.
        /// </summary>
        public string GetSpanKindName() {
            try {
                {
                    int value = this.GetSpanKind();
                    switch (value) {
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
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Any code is forwarded to SetStoreType on the SSL client certificate.
        /// </summary>
        public void SetSpanKind(int value) {
            try {
                this.session.Session.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Uses its own shared table, with the same names and positions as the trusted certificate
        /// table. A found position is used directly as the store type code.
        /// </summary>
        public void SetSpanKindName(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string enumValue = EnumParser.TrimText<string>(value, 628, 637);
                if ((enumValue != null)) {
                    // Built once on first use and kept in LookupTables.
                    if ((LookupTables.LookupTable293 == null)) {
                        LookupTables.LookupTable293 = new Dictionary<string, int>(18) {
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
                                }};
                    }
                    int enumPos;
                    if (LookupTables.LookupTable293.TryGetValue(enumValue, out enumPos)) {
                        // Every table value is between 0 and 17, so a found name always passes
                        // this check.
                        if (enumPos >= 0 && enumPos <= 17) {
                            this.SetSpanKind(enumPos);
                            return;
                        }
                    }
                }
                // Reached for a null trim result or an unknown name, quoting the original input.
                throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads SubjectName of the SSL client certificate.
        /// </summary>
        public string GetSpanNote() {
            IComparable result = this.session.Session.GetSslClientCertificate().GetSubjectName();
            return ((string)(result));
        }

        /// <summary>
        /// Calls LoadBySubject on the SSL client certificate with the given subject.
        /// </summary>
        public void SetSpanNote(string value) {
            try {
                this.session.Session.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the SSL client certificate's SubjectAltNameText.
        /// </summary>
        public string GetSpanTag2() {
            IComparable<string> result = this.session.Session.GetSslClientCertificate().GetSubjectAltNameText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's ThumbprintText.
        /// </summary>
        public string GetSpanSpan() {
            IComparable result = this.session.Session.GetSslClientCertificate().GetThumbprintText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the SSL client certificate's IssuerText.
        /// </summary>
        public string GetSpanUnit() {
            object result = this.session.Session.GetSslClientCertificate().GetIssuerText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyUsageText, which SetSpanOffset writes.
        /// </summary>
        public string GetSpanOffset() {
            IEnumerable result = this.session.Session.GetSslClientCertificate().GetKeyUsageText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key usage text of the SSL client certificate.
        /// </summary>
        public void SetSpanOffset(string value) {
            try {
                this.session.Session.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the SSL client certificate's key usage flags.
        /// </summary>
        public int GetSpanSize() {
            int result = this.session.Session.GetSslClientCertificate().GetKeyUsageFlags();
            return result;
        }

        /// <summary>
        /// Writes the key usage flags without checking them.
        /// </summary>
        public void SetSpanSize(int value) {
            try {
                this.session.Session.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the SSL client certificate's PrivateKeyName.
        /// </summary>
        public string GetSpanFormat() {
            IComparable result = this.session.Session.GetSslClientCertificate().GetPrivateKeyName();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the ValidFromText of the peer certificate.
        /// </summary>
        public string GetSignatureName() {
            // Signature accessors act on the object returned by GetPeerCertificate(), following the same pattern.
            object result = this.session.Session.GetPeerCertificate().GetValidFromText();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the peer certificate's export data cast to byte[].
        /// </summary>
        public byte[] GetSignatureBytes() {
            object result = this.session.Session.GetPeerCertificate().GetExportData();
            return ((byte[])(result));
        }

        /// <summary>
        /// Loads data into the peer certificate object. Non-null input goes through
        /// SinkBase.CloneObject first.
        /// </summary>
        public void SetSignatureBytes(byte[] value) {
            try {
                this.session.Session.GetPeerCertificate().LoadFromData(((byte[])(value != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(value, 115, '~')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Loads the selected range into the peer certificate; bounds handling is left to
        /// EncodingHelper.SliceBytes.
        /// </summary>
        public void SetSignatureSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault and loads it into the peer
        /// certificate.
        /// </summary>
        public void SetSignatureText(string value) {
            try {
                this.session.Session.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the peer certificate's ValidToText.
        /// </summary>
        public string GetSignatureKey() {
            IComparable result = this.session.Session.GetPeerCertificate().GetValidToText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads EnhancedKeyUsage, which SetSignaturePath writes.
        /// </summary>
        public string GetSignatureMime() {
            IEnumerable<char> result = this.session.Session.GetPeerCertificate().GetEnhancedKeyUsage();
            return ((string)(result));
        }

        /// <summary>
        /// Writes EnhancedKeyUsage on the peer certificate.
        /// </summary>
        public void SetSignaturePath(string value) {
            try {
                this.session.Session.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the peer certificate's SshPublicKey.
        /// </summary>
        public string GetSignatureSource() {
            object result = this.session.Session.GetPeerCertificate().GetSshPublicKey();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's SerialNumber.
        /// </summary>
        public string GetSignatureOwner() {
            IComparable result = this.session.Session.GetPeerCertificate().GetSerialNumber();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's GetTextData result.
        /// </summary>
        public string GetSignatureLabel() {
            IConvertible result = this.session.Session.GetPeerCertificate().GetTextData();
            return ((string)(result));
        }

        /// <summary>
        /// Reports HasPrivateKey for the peer certificate.
        /// </summary>
        public bool IsSignatureInline() {
            bool result = this.session.Session.GetPeerCertificate().HasPrivateKey();
            return result;
        }

        /// <summary>
        /// Reads the peer certificate's KeyContainer.
        /// </summary>
        public string GetSignatureDescription() {
            IComparable<string> result = this.session.Session.GetPeerCertificate().GetKeyContainer();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's GetCharData result.
        /// </summary>
        public string GetSignatureTitle() {
            IEnumerable result = this.session.Session.GetPeerCertificate().GetCharData();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyAlgorithmName, which SetSignatureRef writes through SetKeyAlgorithm.
        /// </summary>
        public string GetSignatureRef() {
            IComparable result = this.session.Session.GetPeerCertificate().GetKeyAlgorithmName();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key algorithm of the peer certificate.
        /// </summary>
        public void SetSignatureRef(string value) {
            try {
                this.session.Session.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the peer certificate's GetVersion value.
        /// </summary>
        public int GetSignatureCount() {
            int result = this.session.Session.GetPeerCertificate().GetVersion();
            return result;
        }

        /// <summary>
        /// Reads the peer certificate's FriendlyName.
        /// </summary>
        public string GetSignatureTag() {
            IComparable<string> result = this.session.Session.GetPeerCertificate().GetFriendlyName();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's SubjectSummary.
        /// </summary>
        public string GetSignatureCode() {
            object result = this.session.Session.GetPeerCertificate().GetSubjectSummary();
            return ((string)(result));
        }

        /// <summary>
        /// Returns the store bytes written by the three SetSignatureRaw methods.
        /// </summary>
        public byte[] GetSignatureRaw() {
            object result = this.session.Session.GetPeerCertificate().GetStoreBytes();
            return ((byte[])(result));
        }

        /// <summary>
        /// A non-null buffer goes through SinkBase.CloneObject before SetStoreData.
        /// </summary>
        public void SetSignatureRaw(byte[] buf) {
            try {
                this.session.Session.GetPeerCertificate().SetStoreData(((byte[])(buf != null
                                    ? ((byte[])(SinkBase.CloneObject<Array>(buf, 400, 'Ɲ')))
                                    : null)));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Stores only the selected range; bounds handling belongs to EncodingHelper.SliceBytes.
        /// </summary>
        public void SetSignatureRawSlice(byte[] buf, int offset, int count) {
            try {
                this.session.Session.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(buf, offset, count));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Encodes the text with EncodingHelper.EncodeDefault and stores it through SetStoreData.
        /// </summary>
        public void SetSignatureRawText(string value) {
            try {
                this.session.Session.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads GetDotNetLabelText, while SetSignatureLink writes SetStorePath.
        /// </summary>
        public string GetSignatureLink() {
            IEquatable<string> result = this.session.Session.GetPeerCertificate().GetDotNetLabelText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the store path of the peer certificate.
        /// </summary>
        public void SetSignatureLink(string value) {
            try {
                this.session.Session.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the peer certificate's store type code unchecked.
        /// </summary>
        public int GetSignatureKind() {
            int result = this.session.Session.GetPeerCertificate().GetStoreType();
            return result;
        }

        /// <summary>
        /// Same mapping as the other store type names. Example: code 1 returns MACHINE, and 18
        /// fails.
        /// </summary>
        public string GetSignatureKindName() {
            try {
                {
                    int value = this.GetSignatureKind();
                    switch (value) {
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
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Any code is forwarded to SetStoreType on the peer certificate.
        /// </summary>
        public void SetSignatureKind(int value) {
            try {
                this.session.Session.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Works like SetSpanKindName but with its own shared table, so the three store type tables
        /// are built independently.
        /// </summary>
        public void SetSignatureKindName(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string enumValue = EnumParser.TrimText<string>(value, 37, 44);
                if ((enumValue != null)) {
                    // Built once on first use and kept in LookupTables.
                    if ((LookupTables.LookupTable294 == null)) {
                        LookupTables.LookupTable294 = new Dictionary<string, int>(18) {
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
                                }};
                    }
                    int enumPos;
                    if (LookupTables.LookupTable294.TryGetValue(enumValue, out enumPos)) {
                        // Every table value is between 0 and 17, so a found name always passes.
                        if (enumPos >= 0 && enumPos <= 17) {
                            this.SetSignatureKind(enumPos);
                            return;
                        }
                    }
                }
                // Reached for a null trim result or an unknown name.
                throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads SubjectName of the peer certificate.
        /// </summary>
        public string GetSignatureNote() {
            IEnumerable result = this.session.Session.GetPeerCertificate().GetSubjectName();
            return ((string)(result));
        }

        /// <summary>
        /// Calls LoadBySubject on the peer certificate with the given subject.
        /// </summary>
        public void SetSignatureNote(string value) {
            try {
                this.session.Session.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the peer certificate's SubjectAltNameText.
        /// </summary>
        public string GetSignatureTag2() {
            object result = this.session.Session.GetPeerCertificate().GetSubjectAltNameText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's ThumbprintText.
        /// </summary>
        public string GetSignatureSpan() {
            object result = this.session.Session.GetPeerCertificate().GetThumbprintText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads the peer certificate's IssuerText.
        /// </summary>
        public string GetSignatureUnit() {
            IConvertible result = this.session.Session.GetPeerCertificate().GetIssuerText();
            return ((string)(result));
        }

        /// <summary>
        /// Reads KeyUsageText, which SetSignatureOffset writes.
        /// </summary>
        public string GetSignatureOffset() {
            IComparable<string> result = this.session.Session.GetPeerCertificate().GetKeyUsageText();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the key usage text of the peer certificate.
        /// </summary>
        public void SetSignatureOffset(string value) {
            try {
                this.session.Session.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns the peer certificate's key usage flags.
        /// </summary>
        public int GetSignatureSize() {
            int result = this.session.Session.GetPeerCertificate().GetKeyUsageFlags();
            return result;
        }

        /// <summary>
        /// Writes the peer certificate's key usage flags without checking them.
        /// </summary>
        public void SetSignatureSize(int value) {
            try {
                this.session.Session.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the peer certificate's PrivateKeyName.
        /// </summary>
        public string GetSignatureFormat() {
            IComparable<string> result = this.session.Session.GetPeerCertificate().GetPrivateKeyName();
            return ((string)(result));
        }

        /// <summary>
        /// The SSL start mode code:
        /// 
        /// <ul>
        /// <li>AUTOMATIC (0)</li>
        /// <li>IMPLICIT (1)</li>
        /// <li>EXPLICIT (2)</li>
        /// <li>NONE (3)</li>
        /// </ul>
        /// </summary>
        public int GetSslModeCode() {
            // Reads the start mode from the session's GetStartMode.
            int result = this.session.Session.GetStartMode();
            return result;
        }

        /// <summary>
        /// The SSL start mode name.
        /// </summary>
        public string GetSslMode() {
            // Example: code 2 returns EXPLICIT, and 4 reaches the default branch.
            try {
                {
                    int value = this.GetSslModeCode();
                    switch (value) {
                        case 0:
                            return "AUTOMATIC";
                        case 1:
                            return "IMPLICIT";
                        case 2:
                            return "EXPLICIT";
                        case 3:
                            return "NONE";
                        default:
                            throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                    }
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void SetSslModeCode(int value) {
            // Writes the code through GetRecipient on the session cast to ProxyClient, the same
            // call the constructor makes with 0. A session of another type throws
            // InvalidCastException, which is not wrapped.
            try {
                ((ProxyClient)this.session.Session).GetRecipient(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Tries AUTOMATIC, IMPLICIT, EXPLICIT and NONE in that order and writes the position of
        /// the first match as the code.
        /// </summary>
        public void SetSslMode(string value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                // Held as IEnumerable<char>, but Equals still runs the string's exact,
                // case-sensitive comparison.
                IEnumerable<char> enumValue = EnumParser.TrimText<string>(value, 291, 298);
                if ((enumValue != null)) {
                    if (((enumValue).Equals("AUTOMATIC"))) {
                        this.SetSslModeCode(0);
                        return;
                    }
                    else {
                        if (((enumValue).Equals("IMPLICIT"))) {
                            this.SetSslModeCode(1);
                            return;
                        }
                        else {
                            if (((enumValue).Equals("EXPLICIT"))) {
                                this.SetSslModeCode(2);
                                return;
                            }
                            else {
                                if (((enumValue).Equals("NONE"))) {
                                    // Example: "NONE" fails three comparisons and writes code 3.
                                    this.SetSslModeCode(3);
                                    return;
                                }
                                else {
                                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                                }
                            }
                        }
                    }
                }
                else {
                    throw new ConnectionException(("The Enum string value \'" + (value + "\' is invalid.")));
                }
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's Subject, which SetCommand writes and the constructor starts as an
        /// empty string.
        /// </summary>
        public string GetFirewallPolicy() {
            IComparable result = this.session.Session.GetSubject();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the session's Subject.
        /// </summary>
        public void SetCommand(string value) {
            try {
                this.session.Session.SetSubject(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Returns GetTimeoutSeconds. The SetTimeout method writes through the session's
        /// SetTimeout, which the constructor calls with 60.
        /// </summary>
        public int GetSessionFlags() {
            int result = this.session.Session.GetTimeoutSeconds();
            return result;
        }

        /// <summary>
        /// No range check happens here; zero or negative values go straight to the session.
        /// </summary>
        public void SetTimeout(int value) {
            try {
                this.session.Session.SetTimeout(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Reads the session's AuthUser, which SetSessionLabel writes.
        /// </summary>
        public string GetSessionLabel() {
            IComparable result = this.session.Session.GetAuthUser();
            return ((string)(result));
        }

        /// <summary>
        /// Writes the session's AuthUser.
        /// </summary>
        public void SetSessionLabel(string value) {
            try {
                this.session.Session.SetAuthUser(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// The path string goes to GetConfigValue. Unlike the plain getters this one is wrapped,
        /// but a non-string result throws InvalidCastException, which is not.
        /// </summary>
        public string GetSessionValue(string path) {
            try {
                object result = this.session.Session.GetConfigValue(path);
                return ((string)(result));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Connects to the mail server.
        /// </summary>
        public void ResetSession() {
            // This method calls the session's Connect, while CloseSession further down calls the
            // session's ResetSession.
            try {
                // Errors from connect, disconnect, quit and send all reach callers only as
                // MelmeTroException.
                this.session.Session.Connect();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Disconnects from the mail server.
        /// </summary>
        public void ClearSession() {
            // Forwards to the session's Disconnect.
            try {
                this.session.Session.Disconnect();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void CommitSession() {
            // Forwards to the session's WaitShort; failures become MelmeTroException.
            try {
                this.session.Session.WaitShort();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void SetSessionKey(string value) {
            // Passes the value to the session's AddSignedElementId.
            try {
                this.session.Session.AddSignedElementId(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void RefreshSession() {
            // Forwards to the session's Abort.
            try {
                this.session.Session.Abort();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void SetSessionPath(string value) {
            // Passes the value to the session's SendQueuedFiles.
            try {
                this.session.Session.SendQueuedFiles(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public string GetSessionPath(string value) {
            // Returns the result of the session's SetLocalFilePath for the value, cast to string.
            // Both a ConnectionException and the call itself sit inside the try.
            try {
                ICloneable result = this.session.Session.SetLocalFilePath(value);
                return ((string)(result));
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void CloseSession() {
            // Calls the session's own ResetSession, not Connect.
            try {
                this.session.Session.ResetSession();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Quits the mail session.
        /// </summary>
        public void FlushSession() {
            try {
                // Forwards to the session's Quit.
                this.session.Session.Quit();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void StopSession() {
            // Forwards to the session's SendSaml.
            try {
                this.session.Session.SendSaml();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        public void PauseSession() {
            try {
                // Forwards to the session's SendSend.
                this.session.Session.SendSend();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void DisposeSession() {
            try {
                // Forwards to the session's SendSoml.
                this.session.Session.SendSoml();
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Sets the stream that supplies the message body.
        /// </summary>
        public void SetStream(Stream value) {
            // The Stream is cast to StreamWrapper, so any other stream type throws
            // InvalidCastException, which the catch does not handle.
            try {
                this.session.Session.SetBodyStream((StreamWrapper)value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        public void SetStreamName(string value) {
            // Passes the name to the session's AddVerifyRecipient.
            try {
                this.session.Session.AddVerifyRecipient(value);
            }
            catch (ConnectionException ex) {
                {
                    throw new MelmeTroException(ex);
                }
            }

        }

        /// <summary>
        /// Forwards progress text, code and detail to the sink's OnProgress. The method is virtual,
        /// so a subclass may replace the forwarding.
        /// </summary>
        public virtual void WriteRecord(string text, int code, string detail) {
            if((this._events != null))
            {
                this._events.OnProgress(text, code, detail);
            }
        }

        /// <summary>
        /// Forwards the value to the sink's OnTimeout when a sink is set.
        /// </summary>
        public virtual void ClearRow(int value) {
            if((this._events != null))
            {
                this._events.OnTimeout(value);
            }
        }

        /// <summary>
        /// Despite the name, this goes to the sink's OnWarning. SetColumn is the method that calls
        /// the sink's OnResult.
        /// </summary>
        public virtual void OnResult(int code, string text) {
            if((this._events != null))
            {
                this._events.OnWarning(code, text);
            }
        }

        /// <summary>
        /// Forwards the text to the sink's OnInfo.
        /// </summary>
        public virtual void FlushRows(string text) {
            if((this._events != null))
            {
                this._events.OnInfo(text);
            }
        }

        /// <summary>
        /// Forwards code and text to the sink's OnResult.
        /// </summary>
        public virtual void SetColumn(int code, string text) {
            if((this._events != null))
            {
                this._events.OnResult(code, text);
            }
        }

        /// <summary>
        /// Passes all five arguments to OnData unchanged. The sink receives the same flags array
        /// instance, so values it writes there are visible to the caller.
        /// </summary>
        public virtual void NotifyData(byte[] data, string first, string second, string third, bool[] flags) {
            if((this._events != null))
            {
                this._events.OnData(data, first, second, third, flags);
            }
        }

        /// <summary>
        /// Forwards the text to the sink's OnMessage.
        /// </summary>
        public virtual void NotifyPath(string text) {
            if((this._events != null))
            {
                this._events.OnMessage(text);
            }
        }

        /// <summary>
        /// Forwards the value to the sink's OnCounter.
        /// </summary>
        public virtual void RemoveColumn(int value) {
            if((this._events != null))
            {
                this._events.OnCounter(value);
            }
        }

        /// <summary>
        /// Forwards direction, byte count and percent to the sink's OnRangeUpdate.
        /// </summary>
        public virtual void WriteRange(int direction, long bytes, int percent) {
            if((this._events != null))
            {
                this._events.OnRangeUpdate(direction, bytes, percent);
            }
        }

        /// <summary>
        /// Explicit IClientSession member that hands its certificate, subject, issuer, status and
        /// accept array to NotifyData. An override of NotifyData therefore also changes what this
        /// member does.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            NotifyData(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// Explicit IClientSession member that passes the message to NotifyPath, which forwards it
        /// to OnMessage when a sink is set.
        /// </summary>
        void IClientSession.uN(string message)
        {
            NotifyPath(message);
        }
    }
}
