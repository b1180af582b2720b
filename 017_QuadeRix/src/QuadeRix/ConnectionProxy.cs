namespace QuadeRix
{
    using System;
    using System.IO;

    /// <summary>
    /// Acts as the facade and, through its explicit IClientSession and IRemoteWriter members, as
    /// the callback sink for the processor it owns; disposing it disposes that processor.
    /// </summary>
    internal class ConnectionProxy : IRemoteWriter, ConnectionBase6, ILogWriter, IClientSession, System.IDisposable
    {

        /// <summary>
        /// Auth scheme codes as GetAuthMethod and SetAuthMethod translate them; the values skip 3
        /// and 5, so those two codes have no name and GetAuthMethod rejects them.
        /// </summary>
        public const int AuthUserPassword = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthSaslPlain = 4;
        public const int AuthKerberos = 6;
        public const int AuthXOAuth2 = 7;

        /// <summary>
        /// Priority codes 0 to 3 in the order GetPriority and SetPriority use: UNSPECIFIED, HIGH,
        /// NORMAL, LOW.
        /// </summary>
        public const int PriorityUnspecified = 0;
        public const int PriorityHigh = 1;
        public const int PriorityNormal = 2;
        public const int PriorityLow = 3;

        /// <summary>
        /// Importance codes; NORMAL is 1 here but 2 in the priority set, so a priority code and an
        /// importance code with the same number do not mean the same thing.
        /// </summary>
        public const int ImportanceUnspecified = 0;
        public const int ImportanceNormal = 1;
        public const int ImportanceUrgent = 2;
        public const int ImportanceNonUrgent = 3;

        /// <summary>
        /// Sensitivity codes as GetPrivacyLevel and SetPrivacyLevel map them, 0 to 3 ending in
        /// COMPANY_CONFIDENTIAL.
        /// </summary>
        public const int SensitivityUnspecified = 0;
        public const int SensitivityPersonal = 1;
        public const int SensitivityPrivate = 2;
        public const int SensitivityCompanyConfidential = 3;

        /// <summary>
        /// SSL start mode codes as GetSslMode and SetSslMode map them; the constructor writes 3,
        /// the value for NONE.
        /// </summary>
        public const int SslAutomatic = 0;
        public const int SslImplicit = 1;
        public const int SslExplicit = 2;
        public const int SslNone = 3;

        /// <summary>
        /// The processor every API member delegates to; some calls reach it through SmtpSession,
        /// ProxyClient, TransferConnection or SessionBase casts because the called member is
        /// reached through those types.
        /// </summary>
        private PgpEncryptionProcessor _obj;
        /// <summary>
        /// Holds the listener for relayed events; it is created once in the constructor and never
        /// replaced, and only its Context property is changed afterwards, by the constructor and by
        /// SetTarget.
        /// </summary>
        private SubjectAltName.ContextHolder _context;

        // Class Constructors

        public ConnectionProxy() : this((IRecordBatchReader)null) {}

        /// <summary>
        /// target may be null, as the parameterless constructor passes; events are then dropped
        /// until SetTarget supplies a listener.
        /// </summary>
        public ConnectionProxy(IRecordBatchReader target)
        {
            // The holder exists before the processor is built, so a callback raised while the
            // processor is being built would find a holder and not a null field.
            _context = new SubjectAltName.ContextHolder();
            // If the processor constructor throws ConnectionException, the catch below leaves _obj
            // null, Dispose skips it, and later API calls dereference null.
            _obj = null;
            // The listener is stored before the processor exists, so no callback from it can
            // arrive ahead of the listener being set.
            _context.Context = target;
            // All defaults share one try block: the first ConnectionException skips every later
            // default and is swallowed, so the constructor can return with the processor only
            // partly set up and no error reported.
            try
            {
                // this is passed for both constructor arguments, which makes this proxy the object
                // the processor can call back into.
                _obj = new PgpEncryptionProcessor(this, this);
                // Phase 0 is the code SetAuthSchemeCode writes for USER_PASSWORD, so the auth
                // scheme starts there.
                _obj.SetPhase(0);
                // The address and header fields start as empty strings through the calls SetBcc,
                // SetCc, SetReturnReceipt, SetFrom, SetHeaderText, SetContent,
                // SetRecipientListText, SetToAddress, SetDispositionTo, SetReplyTo and SetSubject
                // also make.
                _obj.SetBccAddress("");
                _obj.SetCcAddress("");
                // "zip" goes through SetPassphrase, the member SetCompression writes.
                _obj.SetPassphrase("zip");
                _obj.SetReturnReceipt("");
                // "AES128" goes through SetTargetFilePath, the member SetEncryptionAlgorithm
                // writes.
                _obj.SetTargetFilePath("AES128");
                _obj.SetFrom("");
                // SetImportance(0) is the call SetPriorityCode(0) makes, so priority starts at
                // UNSPECIFIED.
                _obj.SetImportance(0);
                ((SmtpSession)_obj).SetHeaderTextChecked("");
                _obj.SetContentText("");
                _obj.SetToAddress("");
                // The bypass flag starts true, through the same member SetBypassHtmlConverter
                // calls.
                _obj.SetBypassHtmlConverter(true);
                // SetPriority(0) is the call SetImportanceCode(0) makes, so importance also starts
                // at UNSPECIFIED.
                _obj.SetPriority(0);
                _obj.SetDispositionTo("");
                ((SmtpSession)_obj).SetReplyTo("");
                ((SmtpSession)_obj).SetToAddress("");
                // Sensitivity starts at 0, which GetPrivacyLevel names UNSPECIFIED.
                _obj.SetSensitivity(0);
                // "SHA1" goes through EnsureParentDirectory, the member SetHashAlgorithm writes.
                _obj.EnsureParentDirectory("SHA1");
                ((ProxyClient)_obj).GetRecipient(3);
                // The GetRecipient(3) call on the ProxyClient view just before this is the call
                // SetSslModeValue makes, and SetSslMode reaches code 3 from "NONE".
                _obj.SetSubject("");
                // 60 is written through the same SetTimeout member the public SetTimeout uses; it
                // is the last default, so any earlier ConnectionException leaves it unset.
                _obj.SetTimeout(60);
            }
            catch (ConnectionException)
            {
                // suppress
            }
        }

        // Methods
        public void Dispose()
        {
            // Only the processor is released; _context and its listener are left in place.
            if (_obj != null)
            {
                _obj.Dispose();
                // Clearing the field makes a second Dispose do nothing; any API member called
                // after this dereferences null.
                _obj = null;
            }
        }

        /// <summary>
        /// Each event relay reads Context when the event fires, so a new listener receives the next
        /// event; passing null stops relaying.
        /// </summary>
        public void SetTarget(IRecordBatchReader target)
        {
            _context.Context = target as IRecordBatchReader;
        }

        // Attachments
        public void RemoveAttachment(int index)
        {
            // Attachments live in the list _obj.GetRecipients returns; index goes to RemoveAt
            // unchecked here and nothing is translated.
            _obj.GetRecipients().RemoveAt(index);
        }

        public void ClearAttachments()
        {
            // Removed entries are not disposed by this method, and neither are any streams they
            // hold.
            _obj.GetRecipients().Clear();
        }

        public void AddAttachment()
        {
            // The entry starts empty and is filled through the index-based setters; where Add
            // appends, the new entry is at GetAttachmentCount() - 1, so after two adds it is at
            // index 1.
            _obj.GetRecipients().Add(new Attachment());
        }

        public void AddAttachment(string name)
        {
            // Builds the entry from a name alone.
            _obj.GetRecipients().Add(new Attachment(name));
        }

        public void AddAttachment(string name, string value)
        {
            // Builds the entry from a name and a string value, both passed as given.
            _obj.GetRecipients().Add(new Attachment(name, value));
        }

        public void AddAttachment(string name, System.IO.Stream stream)
        {
            // The Stream is cast to StreamWrapper outside any try block, so a failed cast reaches
            // the caller unchanged.
            _obj.GetRecipients().Add(new Attachment(name, (StreamWrapper)stream));
        }

        public void AddAttachment(string name, System.IO.Stream stream, string mimeType)
        {
            // Like the two-argument stream overload, with mimeType passed to the Attachment
            // constructor as given.
            _obj.GetRecipients().Add(new Attachment(name, (StreamWrapper)stream, mimeType));
        }

        public int GetAttachmentCount()
        {
            // Valid indexes for the attachment accessors run from 0 to this count minus one.
            return _obj.GetRecipients().Count;
        }

        public string GetAttachmentContentId(int index)
        {
            // The content id is read from the entry's IsDirty2 member; the cast to Attachment
            // relies on every entry having been added through the methods above.
            return ((Attachment)_obj.GetRecipients()[index]).IsDirty2();
        }

        public void SetAttachmentContentId(int index, string value)
        {
            // Only ConnectionException is wrapped; anything the indexer or the Attachment cast
            // throws passes through as it is.
            try
            {
                ((Attachment)_obj.GetRecipients()[index]).SetContentId(value);
            }
            catch (ConnectionException ex)
            {
                // The caught exception goes into ResultCodeException, the type the setters here
                // report failure with.
                throw new ResultCodeException(ex);
            }
        }

        public System.IO.Stream GetAttachmentStream(int index)
        {
            // GetAttachmentInfo's result is cast to Stream for the caller; this getter has no
            // exception translation.
            return (System.IO.Stream)((Attachment)_obj.GetRecipients()[index]).GetAttachmentInfo();
        }

        public void SetAttachmentStream(int index, System.IO.Stream value)
        {
            // Here the StreamWrapper cast is inside the try block, but it is still not translated
            // unless it throws ConnectionException.
            try
            {
                ((Attachment)_obj.GetRecipients()[index]).SetAttachmentInfo((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetAttachmentName(int index)
        {
            // The name is read from the entry's GetFrameworkLabel member and written by SetName
            // below.
            return ((Attachment)_obj.GetRecipients()[index]).GetFrameworkLabel();
        }

        public void SetAttachmentName(int index, string value)
        {
            // Writes through the entry's SetName, the counterpart of GetAttachmentName.
            try
            {
                ((Attachment)_obj.GetRecipients()[index]).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // AuthScheme
        public int GetAuthSchemeCode()
        {
            // Reads the code through the TransferConnection view's GetAttachments;
            // SetAuthSchemeCode writes it through SetPhase.
            return ((TransferConnection)_obj).GetAttachments();
        }

        /// <summary>
        /// Maps the code to its name, for example 6 gives "KERBEROS"; a code outside 0, 1, 2, 4, 6
        /// and 7, such as 3, raises ConnectionException, which the catch turns into
        /// ResultCodeException.
        /// </summary>
        public string GetAuthMethod()
        {
            try
            {
                int value = this.GetAuthSchemeCode();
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
                        // The message quotes the code, so code 3 gives "The Enum value '3' is
                        // invalid.".
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        /// <summary>
        /// Passes the raw code to SetPhase with no check against the named set; if SetPhase accepts
        /// a value such as 5, GetAuthMethod will later reject it.
        /// </summary>
        public void SetAuthSchemeCode(int value)
        {
            try
            {
                _obj.SetPhase(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetAuthMethod(string value)
        {
            try
            {
                // A null name is rejected before TrimText, so the switch never receives null.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The name is passed through EnumParser.TrimText before matching; the switch
                // itself compares case-sensitively, so any normalising is done by TrimText.
                switch (EnumParser.TrimText<string>(value, 239, 230))
                {
                    case "USER_PASSWORD":
                        SetAuthSchemeCode(0);
                        break;
                    case "CRAMMD5":
                        SetAuthSchemeCode(1);
                        break;
                    case "NTLM":
                        SetAuthSchemeCode(2);
                        break;
                    case "SASLPLAIN":
                        // For example "SASLPLAIN" becomes code 4, and GetAuthMethod maps 4 back to
                        // the same name.
                        SetAuthSchemeCode(4);
                        break;
                    case "KERBEROS":
                        SetAuthSchemeCode(6);
                        break;
                    case "XOAUTH2":
                        SetAuthSchemeCode(7);
                        break;
                    default:
                        // The error quotes the caller's original string, not the TrimText result.
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetBcc()
        {
            // Returns the processor's Bcc value unchanged; the constructor starts it as an empty
            // string.
            return _obj.GetBccAddress();
        }

        public void SetBcc(string value)
        {
            try
            {
                // A ConnectionException from the processor becomes ResultCodeException.
                _obj.SetBccAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetCc()
        {
            // Returns the Cc value; the constructor starts it as an empty string.
            return _obj.GetCcAddress();
        }

        public void SetCc(string value)
        {
            try
            {
                // Writes through SetCcAddress, the same member the constructor seeds.
                _obj.SetCcAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetHostName(string value)
        {
            try
            {
                // GetHostName further down reads this value back through _obj.GetHostName.
                _obj.SetHostName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetCompression()
        {
            // Returns what _obj.CloseStreams returns; SetCompression writes through SetPassphrase,
            // so reading and writing use differently named members.
            return _obj.CloseStreams();
        }

        public void SetCompression(string value)
        {
            try
            {
                // Writes through SetPassphrase, which the constructor seeds with "zip".
                _obj.SetPassphrase(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public bool GetAsciiArmor()
        {
            // Reads the armor flag directly from the processor.
            return _obj.GetAsciiArmor();
        }

        public void SetAsciiArmor(bool value)
        {
            try
            {
                // Writes the armor flag; the constructor does not set it, so its start value is
                // the processor's own.
                _obj.SetAsciiArmor(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetReturnReceipt()
        {
            // Returns the return-receipt value, empty after construction unless changed.
            return _obj.GetReturnReceipt();
        }

        public void SetReturnReceipt(string value)
        {
            try
            {
                // Writes through SetReturnReceipt, also used by the constructor.
                _obj.SetReturnReceipt(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetEncryptionAlgorithm()
        {
            // Reads through _obj.GetDefaultHost, while the setter writes through
            // SetTargetFilePath.
            return _obj.GetDefaultHost();
        }

        public void SetEncryptionAlgorithm(string value)
        {
            try
            {
                // The constructor seeds this member with "AES128".
                _obj.SetTargetFilePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Firewall
        public void ResetFirewall()
        {
            try
            {
                // Replaces the whole firewall object with a new FirewallSettings, so host, port,
                // user, password, type and auto-detect all return to that type's defaults at once.
                _obj.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public bool GetFirewallAutoDetect()
        {
            // The auto-detect flag is read from the firewall object's GetFrameworkLabel member.
            return _obj.GetFirewall().GetFrameworkLabel();
        }

        public void SetFirewallAutoDetect(bool value)
        {
            try
            {
                // Each firewall accessor fetches GetFirewall again, so after ResetFirewall it
                // works on whatever object GetFirewall returns then.
                _obj.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetFirewallTypeCode()
        {
            // Returns the raw firewall type code with no translation.
            return _obj.GetFirewall().GetFirewallType();
        }

        public string GetFirewallType()
        {
            try
            {
                // Maps codes 0 to 3 to NONE, TUNNEL, SOCKS4 and SOCKS5; for example 2 gives
                // "SOCKS4", and any other code ends in ResultCodeException.
                int value = GetFirewallTypeCode();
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetFirewallTypeCode(int value)
        {
            try
            {
                // Writes the raw code; no check against 0 to 3 is made here.
                _obj.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetFirewallType(string value)
        {
            try
            {
                if (value == null)
                {
                    // A null name fails here and becomes ResultCodeException through the catch
                    // below.
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // After TrimText, for example "SOCKS5" becomes code 3 through SetFirewallTypeCode.
                switch (EnumParser.TrimText<string>(value, 933, 940))
                {
                    case "NONE":
                        SetFirewallTypeCode(0);
                        break;
                    case "TUNNEL":
                        SetFirewallTypeCode(1);
                        break;
                    case "SOCKS4":
                        SetFirewallTypeCode(2);
                        break;
                    case "SOCKS5":
                        SetFirewallTypeCode(3);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetFirewallHost()
        {
            // Reads the host from the current firewall object.
            return _obj.GetFirewall().GetHost();
        }

        public void SetFirewallHost(string value)
        {
            try
            {
                // Writes the host on the current firewall object; ResetFirewall discards it.
                _obj.GetFirewall().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetFirewallPassword()
        {
            // Returns the firewall password as the firewall object holds it.
            return _obj.GetFirewall().GetPassword();
        }

        public void SetFirewallPassword(string value)
        {
            try
            {
                // Writes the firewall password on the current firewall object.
                _obj.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetFirewallPort()
        {
            // Returns the port as an int from the firewall object.
            return _obj.GetFirewall().GetPort();
        }

        public void SetFirewallPort(int value)
        {
            try
            {
                // The port is passed as given; any range check belongs to the firewall object.
                _obj.GetFirewall().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetFirewallUser()
        {
            // Returns the firewall user name.
            return _obj.GetFirewall().GetUser();
        }

        public void SetFirewallUser(string value)
        {
            try
            {
                // Writes the firewall user name on the current firewall object.
                _obj.GetFirewall().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetFrom()
        {
            // Returns the From value, empty after construction unless changed.
            return _obj.GetFrom();
        }

        public void SetFrom(string value)
        {
            try
            {
                // Writes through SetFrom, which the constructor also calls with an empty string.
                _obj.SetFrom(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetStatus()
        {
            // Reads through _obj.GetStatus.
            return _obj.GetStatus();
        }

        public void SetStatus(string value)
        {
            try
            {
                // Writes through _obj.SetPassword, the same member name SetPassword reaches
                // through the SmtpSession view.
                _obj.SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public bool IsIdle()
        {
            // Reached through the SmtpSession view; no exception translation.
            return ((SmtpSession)_obj).IsIdle();
        }

        // Images
        public void RemoveImage(int index)
        {
            // Images live in the list _obj.GetImages returns, holding ConnectionSettings13
            // entries.
            _obj.GetImages().RemoveAt(index);
        }

        public void ClearImages()
        {
            // Empties the image list; nothing is translated or disposed here.
            _obj.GetImages().Clear();
        }

        public void AddImage()
        {
            // Adds an entry built with no arguments, to be filled by the index-based setters.
            _obj.GetImages().Add(new ConnectionSettings13());
        }

        public void AddImage(string name)
        {
            // Adds an entry built from a name.
            _obj.GetImages().Add(new ConnectionSettings13(name));
        }

        public int GetImageCount()
        {
            // Valid image indexes run from 0 to this count minus one.
            return _obj.GetImages().Count;
        }

        public string GetImageName(int index)
        {
            // The name is read with GetName but written by SetImageName through SetThird.
            return ((ConnectionSettings13)_obj.GetImages()[index]).GetName();
        }

        public void SetImageName(int index, string value)
        {
            try
            {
                ((ConnectionSettings13)_obj.GetImages()[index]).SetThird(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetImageValue(int index)
        {
            // The value is read with GetSecond and written with SetSecond.
            return ((ConnectionSettings13)_obj.GetImages()[index]).GetSecond();
        }

        public void SetImageValue(int index, string value)
        {
            // Only ConnectionException from SetSecond is translated; index and cast errors pass
            // through.
            try
            {
                ((ConnectionSettings13)_obj.GetImages()[index]).SetSecond(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetImageBaseName(int index)
        {
            // The base name is read from the entry's GetOsMajorVersion and written through
            // SetBaseName.
            return ((ConnectionSettings13)_obj.GetImages()[index]).GetOsMajorVersion();
        }

        public void SetImageBaseName(int index, string value)
        {
            // Writes through SetBaseName.
            try
            {
                ((ConnectionSettings13)_obj.GetImages()[index]).SetBaseName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Priority
        public int GetPriorityCode()
        {
            // Priority is read through _obj.GetImportance, and SetPriorityCode writes through
            // _obj.SetImportance.
            return _obj.GetImportance();
        }

        public string GetPriority()
        {
            try
            {
                // Maps 0 to 3 to UNSPECIFIED, HIGH, NORMAL and LOW; for example 1 gives "HIGH",
                // and any other code becomes ResultCodeException.
                int value = GetPriorityCode();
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetPriorityCode(int value)
        {
            try
            {
                // Writes the raw code through SetImportance, the same call the constructor makes
                // with 0.
                _obj.SetImportance(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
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
                // After TrimText, for example "NORMAL" becomes priority code 2, while the same
                // word is importance code 1.
                switch (EnumParser.TrimText<string>(value, 232, 225))
                {
                    case "UNSPECIFIED":
                        this.SetPriorityCode(0);
                        break;
                    case "HIGH":
                        this.SetPriorityCode(1);
                        break;
                    case "NORMAL":
                        this.SetPriorityCode(2);
                        break;
                    case "LOW":
                        this.SetPriorityCode(3);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // RecipientKeys
        public void RemoveRecipientKey(int index)
        {
            // Recipient keys live in the list _obj.GetOutputStream returns, holding PgpKey
            // entries; every call fetches that list again.
            _obj.GetOutputStream().RemoveAt(index);
        }

        public void ClearRecipientKeys()
        {
            // Empties the recipient key list without translating errors.
            _obj.GetOutputStream().Clear();
        }

        public void AddRecipientKey(string userId)
        {
            // Builds a key from a user id string passed as given.
            _obj.GetOutputStream().Add(new PgpKey(userId));
        }

        public void AddRecipientKey(byte[] value)
        {
            // The byte array is cloned first, so later changes to the caller's array do not reach
            // the key; null passes through as null.
            _obj.GetOutputStream().Add(new PgpKey(value != null ? (byte[])value.Clone() : null));
        }

        public void AddRecipientKey(string first, string second)
        {
            // Uses the two-string PgpKey constructor; both strings go in as given.
            _obj.GetOutputStream().Add(new PgpKey(first, second));
        }

        public void AddRecipientKey(string first, string second, string third, string fourth)
        {
            // Uses the four-string PgpKey constructor with the arguments in the same order.
            _obj.GetOutputStream().Add(new PgpKey(first, second, third, fourth));
        }

        public void AddRecipientKey(byte[] value, string userId)
        {
            // Clones the key bytes as the single-array overload does, and adds the user id.
            _obj.GetOutputStream().Add(new PgpKey(value != null ? (byte[])value.Clone() : null, userId));
        }

        public int GetRecipientKeyCount()
        {
            // Valid recipient key indexes run from 0 to this count minus one.
            return _obj.GetOutputStream().Count;
        }

        public string GetRecipientKeyPublicText(int index)
        {
            // Returns the key's ExportPublicText result.
            return ((PgpKey)_obj.GetOutputStream()[index]).ExportPublicText();
        }

        public byte[] GetRecipientKeyData(int index)
        {
            // The bytes come from GetSignatureBytes and are not cloned on the way out here.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetSignatureBytes();
        }

        public string GetRecipientKeyDataString(int index)
        {
            try
            {
                // Converts the key bytes with CodecHelper.GetString, passing as second argument
                // what the SessionBase view's GetSigningCertificate returns, and casts the result
                // to string.
                return (string)CodecHelper.GetString(((PgpKey)_obj.GetOutputStream()[index]).GetSignatureBytes(), ((SessionBase)_obj).GetSigningCertificate());
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        /// <summary>
        /// This overload imports a clone of the whole array, or null.
        /// </summary>
        public void SetRecipientKeyData(int index, byte[] value)
        {
            try
            {
                ((PgpKey)_obj.GetOutputStream()[index]).ImportAllBytes(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        /// <summary>
        /// Passes bytes, offset and length to EncodingHelper.SliceBytes and imports what it
        /// returns; any range check is SliceBytes' own.
        /// </summary>
        public void SetRecipientKeyData(int index, byte[] bytes, int offset, int length)
        {
            try
            {
                ((PgpKey)_obj.GetOutputStream()[index]).ImportAllBytes(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        /// <summary>
        /// Encodes the string with EncodingHelper.EncodeDefault and imports the resulting bytes.
        /// </summary>
        public void SetRecipientKeyDataString(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.GetOutputStream()[index]).ImportAllBytes(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetRecipientKeySecretText(int index)
        {
            // Returns the key's GetSecretKeyText result.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetSecretKeyText();
        }

        public string GetRecipientKeyId(int index)
        {
            // Returns the key id as text from GetKeyIdText.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetKeyIdText();
        }

        public string GetRecipientKeyHash(int index)
        {
            // Returns the key's hash as text.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetHashText();
        }

        public string GetRecipientKeyOwner(int index)
        {
            // Returns the key's owner text.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetOwnerText();
        }

        public string GetRecipientKeyIdentity(int index)
        {
            // Returns the identity that SetRecipientKeyIdentity writes through SetKeyIdentity.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetKeyIdentity();
        }

        public void SetRecipientKeyIdentity(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.GetOutputStream()[index]).SetKeyIdentity(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetRecipientKeyUserIds(int index)
        {
            // Returns the key's user id listing as one string.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetUserIdListing();
        }

        public string GetRecipientKeyName(int index)
        {
            // Returns the key's GetName result.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetName();
        }

        public int GetRecipientKeyLabel(int index)
        {
            // Returns the int from the key's GetFrameworkLabel.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetFrameworkLabel();
        }

        public bool RecipientKeyHasValidSignature(int index)
        {
            // Returns the key's HasValidSignature result.
            return ((PgpKey)_obj.GetOutputStream()[index]).HasValidSignature();
        }

        public string GetRecipientKeySignatures(int index)
        {
            // Returns the key's signature listing as one string.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetSignatureListing();
        }

        public bool RecipientKeyHasSecretKey(int index)
        {
            // Returns whether the indexed key reports a secret key.
            return ((PgpKey)_obj.GetOutputStream()[index]).HasSecretKey();
        }

        public string GetRecipientKeyTrust(int index)
        {
            // Returns the trust as text; GetRecipientKeyTrustLevel gives the int form.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetTrustText();
        }

        public int GetRecipientKeyTrustLevel(int index)
        {
            // Returns the trust level as an int.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetTrustLevel();
        }

        public string GetRecipientKeyFingerprint(int index)
        {
            // Returns the fingerprint as hex text.
            return ((PgpKey)_obj.GetOutputStream()[index]).GetFingerprintHex();
        }

        public void SetRecipientKeyUserId(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.GetOutputStream()[index]).ImportUserId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetResponseText()
        {
            // Reads through the TransferConnection view; Execute calls _obj.GetResponseText
            // directly and discards the result.
            return ((TransferConnection)_obj).GetResponseText();
        }

        public string GetLocalHost()
        {
            // Returns the processor's local host value.
            return _obj.GetLocalHost();
        }

        public void SetLocalHost(string value)
        {
            try
            {
                // Writes the local host value on the processor.
                _obj.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetConnectionState()
        {
            // Reads through _obj.GetConnectionState.
            return _obj.GetConnectionState();
        }

        public void SetConnectionState(int value)
        {
            try
            {
                ((SmtpSession)_obj).SetTimeout5(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetHostName()
        {
            // Returns what SetHostName wrote through _obj.SetHostName, as the processor reports
            // it.
            return _obj.GetHostName();
        }

        public void SetHeaderText(string value)
        {
            try
            {
                ((SmtpSession)_obj).SetHeaderTextChecked(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetDate()
        {
            // Returns the date string from the processor.
            return _obj.GetDate();
        }

        public void SetDate(string value)
        {
            try
            {
                // Passes the date string as given; no parsing happens here.
                _obj.SetDate(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetContent()
        {
            // Returns what _obj.ClearStatus returns.
            return _obj.ClearStatus();
        }

        public void SetContent(string value)
        {
            try
            {
                // Writes through SetContentText, which the constructor seeds with an empty string.
                _obj.SetContentText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetMessageId()
        {
            // Returns the processor's message id.
            return _obj.GetMessageId();
        }

        public void SetMessageId(string value)
        {
            try
            {
                // Passes the message id as given.
                _obj.SetMessageId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Recipients
        public void RemoveRecipient(int index)
        {
            ((SmtpSession)_obj).GetRecipientList().RemoveAt(index);
        }

        /// <summary>
        /// Recipients live in the list the SmtpSession view's GetRecipientList returns, holding
        /// DisplayText entries.
        /// </summary>
        public void ClearRecipients()
        {
            ((SmtpSession)_obj).GetRecipientList().Clear();
        }

        /// <summary>
        /// Adds a DisplayText built with no arguments.
        /// </summary>
        public void AddRecipient()
        {
            ((SmtpSession)_obj).GetRecipientList().Add(new DisplayText());
        }

        /// <summary>
        /// Adds a DisplayText built from a single value.
        /// </summary>
        public void AddRecipient(string value)
        {
            ((SmtpSession)_obj).GetRecipientList().Add(new DisplayText(value));
        }

        /// <summary>
        /// Adds a DisplayText built from a value and a count.
        /// </summary>
        public void AddRecipient(string value, int count)
        {
            ((SmtpSession)_obj).GetRecipientList().Add(new DisplayText(value, count));
        }

        public int GetRecipientCount()
        {
            // Valid recipient indexes run from 0 to this count minus one.
            return ((SmtpSession)_obj).GetRecipientList().Count;
        }

        public string GetRecipientFragment(int index)
        {
            // Returns the entry's fragment text.
            return ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).GetFragment();
        }

        public void SetRecipientFragment(int index, string value)
        {
            try
            {
                ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).SetFragment(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetRecipientValue(int index)
        {
            // Returns the entry's value as GetValue reports it.
            return ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).GetValue();
        }

        public void SetRecipientValue(int index, string value)
        {
            try
            {
                ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetRecipientSeparator(int index)
        {
            // Returns the entry's separator.
            return ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).GetSeparator();
        }

        public void SetRecipientSeparator(int index, string value)
        {
            try
            {
                ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).SetSeparator(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetRecipientCounter(int index)
        {
            // Returns the entry's count, the same number AddRecipient(value, count) can set.
            return ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).GetCount();
        }

        public void SetRecipientCounter(int index, int value)
        {
            try
            {
                ((DisplayText)((SmtpSession)_obj).GetRecipientList()[index]).SetCount(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetRecipientListText()
        {
            // Calls GetRecipientList on _obj itself, not on the SmtpSession view used by the
            // recipient methods above.
            object list = _obj.GetRecipientList();
            // The as-cast returns null whenever the object is not a string.
            return list as string;
        }

        public void SetRecipientListText(string value)
        {
            try
            {
                // Writes through _obj.SetToAddress, while SetToAddress below goes through the
                // SmtpSession view's SetToAddress.
                _obj.SetToAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetMessageText()
        {
            // Returns the processor's message text.
            return _obj.GetMessageText();
        }

        public void SetMessageText(string value)
        {
            try
            {
                // Writes through SetOtherHeaders.
                _obj.SetOtherHeaders(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public bool GetBypassHtmlConverter()
        {
            // Reads the flag through _obj.GetAuthUser, used here as a bool; GetUser reads the
            // SmtpSession view's GetAuthUser and treats it as a string.
            return _obj.GetAuthUser();
        }

        public void SetBypassHtmlConverter(bool value)
        {
            try
            {
                // Writes through SetBypassHtmlConverter, which the constructor sets to true.
                _obj.SetBypassHtmlConverter(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetPassword()
        {
            // Reads through _obj.GetPassword.
            return _obj.GetPassword();
        }

        public void SetPassword(string value)
        {
            try
            {
                ((SmtpSession)_obj).SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Importance
        public int GetImportanceCode()
        {
            // Importance is read through _obj.GetPriority, and SetImportanceCode writes through
            // _obj.SetPriority.
            return _obj.GetPriority();
        }

        public string GetImportance()
        {
            try
            {
                // Maps 0 to 3 to UNSPECIFIED, NORMAL, URGENT and NON_URGENT; for example 3 gives
                // "NON_URGENT".
                int value = GetImportanceCode();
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetImportanceCode(int value)
        {
            try
            {
                // Writes the raw code through SetPriority, the same call the constructor makes
                // with 0.
                _obj.SetPriority(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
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
                // After TrimText, for example "URGENT" becomes importance code 2; note the
                // underscore in "NON_URGENT".
                switch (EnumParser.TrimText<string>(value, 998, 1007))
                {
                    case "UNSPECIFIED":
                        SetImportanceCode(0);
                        break;
                    case "NORMAL":
                        SetImportanceCode(1);
                        break;
                    case "URGENT":
                        SetImportanceCode(2);
                        break;
                    case "NON_URGENT":
                        SetImportanceCode(3);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetDispositionTo()
        {
            // Returns the disposition target, empty after construction unless changed.
            return _obj.GetDispositionTo();
        }

        public void SetDispositionTo(string value)
        {
            try
            {
                // Writes through SetDispositionTo, which the constructor also calls.
                _obj.SetDispositionTo(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // SignerKeys
        public void RemoveSignerKey(int index)
        {
            // Signer keys live in a separate list, the one _obj.TryReadLine returns, with the same
            // PgpKey entries and operations as the recipient keys.
            _obj.TryReadLine().RemoveAt(index);
        }

        public void ClearSignerKeys()
        {
            // Empties the signer key list only; the recipient key list is untouched.
            _obj.TryReadLine().Clear();
        }

        public void AddSignerKey(string userId)
        {
            // Adds a signer key built from a user id.
            _obj.TryReadLine().Add(new PgpKey(userId));
        }

        public void AddSignerKey(byte[] value)
        {
            // Clones the array before building the key, so the caller may reuse its buffer.
            _obj.TryReadLine().Add(new PgpKey(value != null ? (byte[])value.Clone() : null));
        }

        public void AddSignerKey(string first, string second)
        {
            // Uses the two-string PgpKey constructor.
            _obj.TryReadLine().Add(new PgpKey(first, second));
        }

        public void AddSignerKey(string first, string second, string third, string fourth)
        {
            // Uses the four-string PgpKey constructor.
            _obj.TryReadLine().Add(new PgpKey(first, second, third, fourth));
        }

        public void AddSignerKey(byte[] value, string userId)
        {
            // Clones the bytes and adds the user id, as AddRecipientKey does for recipients.
            _obj.TryReadLine().Add(new PgpKey(value != null ? (byte[])value.Clone() : null, userId));
        }

        public int GetSignerKeyCount()
        {
            // Valid signer key indexes run from 0 to this count minus one.
            return _obj.TryReadLine().Count;
        }

        public string GetSignerKeyPublicText(int index)
        {
            // Returns the signer key's public text.
            return ((PgpKey)_obj.TryReadLine()[index]).ExportPublicText();
        }

        public byte[] GetSignerKeyData(int index)
        {
            // Returns GetSignatureBytes without a copy made here.
            return ((PgpKey)_obj.TryReadLine()[index]).GetSignatureBytes();
        }

        public string GetSignerKeyDataString(int index)
        {
            try
            {
                // Uses the same CodecHelper.GetString conversion as GetRecipientKeyDataString,
                // with the second argument taken from the SessionBase view.
                return (string)CodecHelper.GetString(((PgpKey)_obj.TryReadLine()[index]).GetSignatureBytes(), ((SessionBase)_obj).GetSigningCertificate());
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSignerKeyData(int index, byte[] value)
        {
            try
            {
                ((PgpKey)_obj.TryReadLine()[index]).ImportAllBytes(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSignerKeyData(int index, byte[] bytes, int offset, int length)
        {
            try
            {
                ((PgpKey)_obj.TryReadLine()[index]).ImportAllBytes(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSignerKeyDataString(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.TryReadLine()[index]).ImportAllBytes(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSignerKeySecretText(int index)
        {
            // Returns the signer key's secret key text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetSecretKeyText();
        }

        public string GetSignerKeyId(int index)
        {
            // Returns the signer key id as text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetKeyIdText();
        }

        public string GetSignerKeyHash(int index)
        {
            // Returns the signer key's hash text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetHashText();
        }

        public string GetSignerKeyOwner(int index)
        {
            // Returns the signer key's owner text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetOwnerText();
        }

        public string GetSignerKeyIdentity(int index)
        {
            // Returns the identity set by SetSignerKeyIdentity.
            return ((PgpKey)_obj.TryReadLine()[index]).GetKeyIdentity();
        }

        public void SetSignerKeyIdentity(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.TryReadLine()[index]).SetKeyIdentity(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSignerKeyUserIds(int index)
        {
            // Returns the signer key's user id listing.
            return ((PgpKey)_obj.TryReadLine()[index]).GetUserIdListing();
        }

        public string GetSignerKeyName(int index)
        {
            // Returns the signer key's name.
            return ((PgpKey)_obj.TryReadLine()[index]).GetName();
        }

        public int GetSignerKeyLabel(int index)
        {
            // Returns the int label of the signer key.
            return ((PgpKey)_obj.TryReadLine()[index]).GetFrameworkLabel();
        }

        public bool SignerKeyHasValidSignature(int index)
        {
            // Returns whether the signer key reports a valid signature.
            return ((PgpKey)_obj.TryReadLine()[index]).HasValidSignature();
        }

        public string GetSignerKeySignatures(int index)
        {
            // Returns the signer key's signature listing.
            return ((PgpKey)_obj.TryReadLine()[index]).GetSignatureListing();
        }

        public bool SignerKeyHasSecretKey(int index)
        {
            // Returns whether the signer key reports a secret key.
            return ((PgpKey)_obj.TryReadLine()[index]).HasSecretKey();
        }

        public string GetSignerKeyTrust(int index)
        {
            // Returns the trust as text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetTrustText();
        }

        public int GetSignerKeyTrustLevel(int index)
        {
            // Returns the trust level as an int.
            return ((PgpKey)_obj.TryReadLine()[index]).GetTrustLevel();
        }

        public string GetSignerKeyFingerprint(int index)
        {
            // Returns the fingerprint as hex text.
            return ((PgpKey)_obj.TryReadLine()[index]).GetFingerprintHex();
        }

        public void SetSignerKeyUserId(int index, string value)
        {
            try
            {
                ((PgpKey)_obj.TryReadLine()[index]).ImportUserId(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetReplyTo()
        {
            // Reads through _obj.GetReplyTo, while the setter writes through the SmtpSession view.
            return _obj.GetReplyTo();
        }

        public void SetReplyTo(string value)
        {
            try
            {
                ((SmtpSession)_obj).SetReplyTo(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetToAddress()
        {
            // Reads through _obj.GetToAddress.
            return _obj.GetToAddress();
        }

        public void SetToAddress(string value)
        {
            try
            {
                ((SmtpSession)_obj).SetToAddress(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Sensitivity
        public int GetSensitivityCode()
        {
            // Returns the raw sensitivity code.
            return _obj.GetSensitivity();
        }

        public string GetPrivacyLevel()
        {
            try
            {
                // Maps 0 to 3 to UNSPECIFIED, PERSONAL, PRIVATE and COMPANY_CONFIDENTIAL; for
                // example 2 gives "PRIVATE".
                int value = this.GetSensitivityCode();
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSensitivityCode(int value)
        {
            try
            {
                // Writes the raw code with no range check here.
                _obj.SetSensitivity(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetPrivacyLevel(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // After TrimText, for example "COMPANY_CONFIDENTIAL" becomes code 3.
                switch (EnumParser.TrimText<string>(value, 686, 679))
                {
                    case "UNSPECIFIED":
                        SetSensitivityCode(0);
                        break;
                    case "PERSONAL":
                        SetSensitivityCode(1);
                        break;
                    case "PRIVATE":
                        SetSensitivityCode(2);
                        break;
                    case "COMPANY_CONFIDENTIAL":
                        SetSensitivityCode(3);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetHashAlgorithm()
        {
            // Reads through _obj.HasValidHeader, and the setter writes through
            // EnsureParentDirectory.
            return _obj.HasValidHeader();
        }

        public void SetHashAlgorithm(string value)
        {
            try
            {
                // The constructor seeds this member with "SHA1".
                _obj.EnsureParentDirectory(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // SslCert
        public void SetSslCert()
        {
            try
            {
                // Replaces the current certificate record with an empty one; the SslCert getters
                // then report on that new record.
                _obj.SetSslCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(string value)
        {
            try
            {
                // Replaces the record with one built from a single string.
                _obj.SetSslCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(byte[] value)
        {
            try
            {
                // Clones the bytes before building the new record; null passes through.
                _obj.SetSslCertificate(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // Builds the record from a store type code, a store string, a password and a
                // subject, all passed as given.
                _obj.SetSslCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(int storeType, string store, string password, byte[] data)
        {
            try
            {
                // As the previous overload, but with certificate data as a cloned byte array.
                _obj.SetSslCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // Takes the store as bytes and clones them; the subject string passes as given.
                _obj.SetSslCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCert(int storeType, byte[] store, string password, byte[] data)
        {
            try
            {
                // Clones both the store bytes and the data bytes, each only when not null.
                _obj.SetSslCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertValidFrom()
        {
            // Each SslCert getter fetches GetSslCertificate again, so it reports on the record
            // currently set.
            return _obj.GetSslCertificate().GetValidFromText();
        }

        public byte[] GetSslCertData()
        {
            // Returns the record's export bytes without a copy made here.
            return _obj.GetSslCertificate().GetExportData();
        }

        public void SetSslCertData(byte[] value)
        {
            try
            {
                // Loads a clone of the bytes into the existing record rather than replacing it as
                // SetSslCert does.
                _obj.GetSslCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCertData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Loads the slice SliceBytes returns into the existing record.
                _obj.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCertDataString(string value)
        {
            try
            {
                // Loads the EncodeDefault bytes of the string.
                _obj.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertValidTo()
        {
            // Returns the end of the validity period as text.
            return _obj.GetSslCertificate().GetValidToText();
        }

        public string GetSslCertExtendedKeyUsage()
        {
            // Returns the enhanced key usage text.
            return _obj.GetSslCertificate().GetEnhancedKeyUsage();
        }

        public void SetSslCertExtendedKeyUsage(string value)
        {
            try
            {
                // Writes the enhanced key usage on the current record.
                _obj.GetSslCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertSshPublicKey()
        {
            // Returns the record's SSH public key text.
            return _obj.GetSslCertificate().GetSshPublicKey();
        }

        public string GetSslCertSerialNumber()
        {
            // Returns the serial number text.
            return _obj.GetSslCertificate().GetSerialNumber();
        }

        public string GetSslCertText()
        {
            // Returns the record's text form from GetTextData.
            return _obj.GetSslCertificate().GetTextData();
        }

        public bool SslCertHasPrivateKey()
        {
            // Returns whether the record reports a private key.
            return _obj.GetSslCertificate().HasPrivateKey();
        }

        public string GetSslCertKeyContainer()
        {
            // Returns the key container name.
            return _obj.GetSslCertificate().GetKeyContainer();
        }

        public string GetSslCertCharData()
        {
            // Returns the record's GetCharData result.
            return _obj.GetSslCertificate().GetCharData();
        }

        public string GetSslCertKeyAlgorithm()
        {
            // Returns the key algorithm name.
            return _obj.GetSslCertificate().GetKeyAlgorithmName();
        }

        public void SetSslCertKeyAlgorithm(string value)
        {
            try
            {
                // Writes the key algorithm on the current record.
                _obj.GetSslCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslCertVersion()
        {
            // Returns the version number as an int.
            return _obj.GetSslCertificate().GetVersion();
        }

        public string GetSslCertFriendlyName()
        {
            // Returns the friendly name.
            return _obj.GetSslCertificate().GetFriendlyName();
        }

        public string GetSslCertSubjectSummary()
        {
            // Returns the subject summary text.
            return _obj.GetSslCertificate().GetSubjectSummary();
        }

        public byte[] GetSslCertStoreData()
        {
            // Returns the store bytes without a copy made here.
            return _obj.GetSslCertificate().GetStoreBytes();
        }

        public void SetSslCertStoreData(byte[] value)
        {
            try
            {
                // Sets a clone of the store bytes on the current record.
                _obj.GetSslCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCertStoreData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Sets the sliced store bytes.
                _obj.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCertStoreDataString(string value)
        {
            try
            {
                // Sets the store bytes encoded from the string.
                _obj.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertStorePath()
        {
            // Reads through GetDotNetLabelText, while the setter writes through SetStorePath.
            return _obj.GetSslCertificate().GetDotNetLabelText();
        }

        public void SetSslCertStorePath(string value)
        {
            try
            {
                // Writes the store path on the current record.
                _obj.GetSslCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslCertStoreTypeCode()
        {
            // Returns the raw store type code of the SslCert record.
            return _obj.GetSslCertificate().GetStoreType();
        }

        public string GetKeyStoreType()
        {
            try
            {
                // Maps codes 0 to 17 to names, for example 2 gives "PFXFILE" and 13 gives
                // "SSHPUBLIC_KEY_FILE"; 18 and above or negatives become ResultCodeException.
                int value = this.GetSslCertStoreTypeCode();
                switch (value)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslCertStoreTypeCode(int value)
        {
            try
            {
                // Writes the raw code; no check against 0 to 17 is made here.
                _obj.GetSslCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetKeyStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // After TrimText, for example "PFXFILE" becomes code 2, which GetKeyStoreType maps
                // back to the same name.
                switch (EnumParser.TrimText<string>(value, 194, 203))
                {
                    case "USER": SetSslCertStoreTypeCode(0); break;
                    case "MACHINE": SetSslCertStoreTypeCode(1); break;
                    case "PFXFILE": SetSslCertStoreTypeCode(2); break;
                    case "PFXBLOB": SetSslCertStoreTypeCode(3); break;
                    case "JKSFILE": SetSslCertStoreTypeCode(4); break;
                    case "JKSBLOB": SetSslCertStoreTypeCode(5); break;
                    case "PEMKEY_FILE": SetSslCertStoreTypeCode(6); break;
                    case "PEMKEY_BLOB": SetSslCertStoreTypeCode(7); break;
                    case "PUBLIC_KEY_FILE": SetSslCertStoreTypeCode(8); break;
                    case "PUBLIC_KEY_BLOB": SetSslCertStoreTypeCode(9); break;
                    case "SSHPUBLIC_KEY_BLOB": SetSslCertStoreTypeCode(10); break;
                    case "P7BFILE": SetSslCertStoreTypeCode(11); break;
                    case "P7BBLOB": SetSslCertStoreTypeCode(12); break;
                    case "SSHPUBLIC_KEY_FILE": SetSslCertStoreTypeCode(13); break;
                    case "PPKFILE": SetSslCertStoreTypeCode(14); break;
                    case "PPKBLOB": SetSslCertStoreTypeCode(15); break;
                    case "XMLFILE": SetSslCertStoreTypeCode(16); break;
                    case "XMLBLOB": SetSslCertStoreTypeCode(17); break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertSubject()
        {
            // Returns the subject name.
            return _obj.GetSslCertificate().GetSubjectName();
        }

        public void SetSslCertSubject(string value)
        {
            try
            {
                // Loads by subject into the existing record rather than replacing it.
                _obj.GetSslCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertSubjectAltNames()
        {
            // Returns the subject alternative names as text.
            return _obj.GetSslCertificate().GetSubjectAltNameText();
        }

        public string GetSslCertThumbprint()
        {
            // Returns the thumbprint as text.
            return _obj.GetSslCertificate().GetThumbprintText();
        }

        public string GetSslCertIssuer()
        {
            // Returns the issuer text.
            return _obj.GetSslCertificate().GetIssuerText();
        }

        public string GetSslCertKeyUsageText()
        {
            // Returns key usage as text; GetSslCertKeyUsageFlags gives the int form.
            return _obj.GetSslCertificate().GetKeyUsageText();
        }

        public void SetSslCertKeyUsageText(string value)
        {
            try
            {
                // Writes key usage as text.
                _obj.GetSslCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslCertKeyUsageFlags()
        {
            // Returns key usage as an int of flags.
            return _obj.GetSslCertificate().GetKeyUsageFlags();
        }

        public void SetSslCertKeyUsageFlags(int value)
        {
            try
            {
                // Writes key usage as an int of flags.
                _obj.GetSslCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslCertPrivateKeyName()
        {
            // Returns the private key name.
            return _obj.GetSslCertificate().GetPrivateKeyName();
        }

        // SslAcceptCert
        public void SetSslAcceptCert()
        {
            try
            {
                // Replaces the accept certificate record, which is separate from the SslCert
                // record, with an empty one.
                _obj.SetSslAcceptCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(string value)
        {
            try
            {
                // Replaces the accept record with one built from a string.
                _obj.SetSslAcceptCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(byte[] value)
        {
            try
            {
                // Clones the bytes before building the accept record.
                _obj.SetSslAcceptCertificate(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // Builds the accept record from a store type code and three strings.
                _obj.SetSslAcceptCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(int storeType, string store, string password, byte[] data)
        {
            try
            {
                // Builds the accept record from strings and cloned data bytes.
                _obj.SetSslAcceptCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // Builds the accept record from cloned store bytes and two strings.
                _obj.SetSslAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCert(int storeType, byte[] store, string password, byte[] data)
        {
            try
            {
                // Clones both arrays, each only when not null.
                _obj.SetSslAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertValidFrom()
        {
            // Each SslAcceptCert getter fetches GetSslAcceptCertificate again.
            return _obj.GetSslAcceptCertificate().GetValidFromText();
        }

        public byte[] GetSslAcceptCertData()
        {
            // Returns the accept record's export bytes.
            return _obj.GetSslAcceptCertificate().GetExportData();
        }

        public void SetSslAcceptCertData(byte[] value)
        {
            try
            {
                // Loads a clone into the existing accept record.
                _obj.GetSslAcceptCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Loads the sliced bytes.
                _obj.GetSslAcceptCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertDataString(string value)
        {
            try
            {
                // Loads the EncodeDefault bytes.
                _obj.GetSslAcceptCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertValidTo()
        {
            // Returns the end of the accept record's validity as text.
            return _obj.GetSslAcceptCertificate().GetValidToText();
        }

        public string GetSslAcceptCertExtendedKeyUsage()
        {
            // Returns the enhanced key usage of the accept record.
            return _obj.GetSslAcceptCertificate().GetEnhancedKeyUsage();
        }

        public void SetSslAcceptCertExtendedKeyUsage(string value)
        {
            try
            {
                // Writes the enhanced key usage of the accept record.
                _obj.GetSslAcceptCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertSshPublicKey()
        {
            // Returns the SSH public key text.
            return _obj.GetSslAcceptCertificate().GetSshPublicKey();
        }

        public string GetSslAcceptCertSerialNumber()
        {
            // Returns the serial number.
            return _obj.GetSslAcceptCertificate().GetSerialNumber();
        }

        public string GetSslAcceptCertText()
        {
            // Returns the text form.
            return _obj.GetSslAcceptCertificate().GetTextData();
        }

        public bool SslAcceptCertHasPrivateKey()
        {
            // Returns whether the accept record reports a private key.
            return _obj.GetSslAcceptCertificate().HasPrivateKey();
        }

        public string GetSslAcceptCertKeyContainer()
        {
            // Returns the key container.
            return _obj.GetSslAcceptCertificate().GetKeyContainer();
        }

        public string GetSslAcceptCertCharData()
        {
            // Returns the GetCharData result.
            return _obj.GetSslAcceptCertificate().GetCharData();
        }

        public string GetSslAcceptCertKeyAlgorithm()
        {
            // Returns the key algorithm name.
            return _obj.GetSslAcceptCertificate().GetKeyAlgorithmName();
        }

        public void SetSslAcceptCertKeyAlgorithm(string value)
        {
            try
            {
                // Writes the key algorithm.
                _obj.GetSslAcceptCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslAcceptCertVersion()
        {
            // Returns the version.
            return _obj.GetSslAcceptCertificate().GetVersion();
        }

        public string GetSslAcceptCertFriendlyName()
        {
            // Returns the friendly name.
            return _obj.GetSslAcceptCertificate().GetFriendlyName();
        }

        public string GetSslAcceptCertSubjectSummary()
        {
            // Returns the subject summary.
            return _obj.GetSslAcceptCertificate().GetSubjectSummary();
        }

        public byte[] GetSslAcceptCertStoreData()
        {
            // Returns the store bytes.
            return _obj.GetSslAcceptCertificate().GetStoreBytes();
        }

        public void SetSslAcceptCertStoreData(byte[] value)
        {
            try
            {
                // Sets a clone of the store bytes.
                _obj.GetSslAcceptCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertStoreData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Sets the sliced store bytes.
                _obj.GetSslAcceptCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertStoreDataString(string value)
        {
            try
            {
                // Sets the encoded store bytes.
                _obj.GetSslAcceptCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertStorePath()
        {
            // Reads the store path through GetDotNetLabelText.
            return _obj.GetSslAcceptCertificate().GetDotNetLabelText();
        }

        public void SetSslAcceptCertStorePath(string value)
        {
            try
            {
                // Writes the store path.
                _obj.GetSslAcceptCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslAcceptCertStoreTypeCode()
        {
            // Returns the raw store type code of the accept record.
            return _obj.GetSslAcceptCertificate().GetStoreType();
        }

        public string GetSslAcceptCertStoreType()
        {
            try
            {
                // Uses the same 0 to 17 table as GetKeyStoreType, for example 5 gives "JKSBLOB".
                int value = GetSslAcceptCertStoreTypeCode();
                switch (value)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertStoreTypeCode(int value)
        {
            try
            {
                // Writes the raw store type code to the accept record.
                _obj.GetSslAcceptCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslAcceptCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // After TrimText, for example "PPKBLOB" becomes code 15.
                switch (EnumParser.TrimText<string>(value, 481, 488))
                {
                    case "USER": SetSslAcceptCertStoreTypeCode(0); break;
                    case "MACHINE": SetSslAcceptCertStoreTypeCode(1); break;
                    case "PFXFILE": SetSslAcceptCertStoreTypeCode(2); break;
                    case "PFXBLOB": SetSslAcceptCertStoreTypeCode(3); break;
                    case "JKSFILE": SetSslAcceptCertStoreTypeCode(4); break;
                    case "JKSBLOB": SetSslAcceptCertStoreTypeCode(5); break;
                    case "PEMKEY_FILE": SetSslAcceptCertStoreTypeCode(6); break;
                    case "PEMKEY_BLOB": SetSslAcceptCertStoreTypeCode(7); break;
                    case "PUBLIC_KEY_FILE": SetSslAcceptCertStoreTypeCode(8); break;
                    case "PUBLIC_KEY_BLOB": SetSslAcceptCertStoreTypeCode(9); break;
                    case "SSHPUBLIC_KEY_BLOB": SetSslAcceptCertStoreTypeCode(10); break;
                    case "P7BFILE": SetSslAcceptCertStoreTypeCode(11); break;
                    case "P7BBLOB": SetSslAcceptCertStoreTypeCode(12); break;
                    case "SSHPUBLIC_KEY_FILE": SetSslAcceptCertStoreTypeCode(13); break;
                    case "PPKFILE": SetSslAcceptCertStoreTypeCode(14); break;
                    case "PPKBLOB": SetSslAcceptCertStoreTypeCode(15); break;
                    case "XMLFILE": SetSslAcceptCertStoreTypeCode(16); break;
                    case "XMLBLOB": SetSslAcceptCertStoreTypeCode(17); break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertSubject()
        {
            // Returns the accept record's subject name.
            return _obj.GetSslAcceptCertificate().GetSubjectName();
        }

        public void SetSslAcceptCertSubject(string value)
        {
            try
            {
                // Loads by subject into the existing accept record.
                _obj.GetSslAcceptCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertSubjectAltNames()
        {
            // Returns the subject alternative names.
            return _obj.GetSslAcceptCertificate().GetSubjectAltNameText();
        }

        public string GetSslAcceptCertThumbprint()
        {
            // Returns the thumbprint.
            return _obj.GetSslAcceptCertificate().GetThumbprintText();
        }

        public string GetSslAcceptCertIssuer()
        {
            // Returns the issuer.
            return _obj.GetSslAcceptCertificate().GetIssuerText();
        }

        public string GetSslAcceptCertKeyUsageText()
        {
            // Returns key usage as text.
            return _obj.GetSslAcceptCertificate().GetKeyUsageText();
        }

        public void SetSslAcceptCertKeyUsageText(string value)
        {
            try
            {
                // Writes key usage as text.
                _obj.GetSslAcceptCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslAcceptCertKeyUsageFlags()
        {
            // Returns key usage flags.
            return _obj.GetSslAcceptCertificate().GetKeyUsageFlags();
        }

        public void SetSslAcceptCertKeyUsageFlags(int value)
        {
            try
            {
                // Writes key usage flags.
                _obj.GetSslAcceptCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslAcceptCertPrivateKeyName()
        {
            // Returns the private key name.
            return _obj.GetSslAcceptCertificate().GetPrivateKeyName();
        }

        // SslServerCert
        public string GetSslServerCertValidFrom()
        {
            // There is no method here that replaces the server certificate record; every change
            // goes to whatever GetSslServerCertificate returns at the time.
            return _obj.GetSslServerCertificate().GetValidFromText();
        }

        public byte[] GetSslServerCertData()
        {
            // Returns the server record's export bytes.
            return _obj.GetSslServerCertificate().GetExportData();
        }

        public void SetSslServerCertData(byte[] value)
        {
            try
            {
                // Loads a clone into the server record.
                _obj.GetSslServerCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslServerCertData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Loads the sliced bytes.
                _obj.GetSslServerCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslServerCertDataString(string value)
        {
            try
            {
                // Loads the encoded bytes.
                _obj.GetSslServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertValidTo()
        {
            // Returns the end of validity as text.
            return _obj.GetSslServerCertificate().GetValidToText();
        }

        public string GetSslServerCertExtendedKeyUsage()
        {
            // Returns the enhanced key usage.
            return _obj.GetSslServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetSslServerCertExtendedKeyUsage(string value)
        {
            try
            {
                // Writes the enhanced key usage.
                _obj.GetSslServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertSshPublicKey()
        {
            // Returns the SSH public key text.
            return _obj.GetSslServerCertificate().GetSshPublicKey();
        }

        public string GetSslServerCertSerialNumber()
        {
            // Returns the serial number.
            return _obj.GetSslServerCertificate().GetSerialNumber();
        }

        public string GetSslServerCertText()
        {
            // Returns the text form.
            return _obj.GetSslServerCertificate().GetTextData();
        }

        public bool SslServerCertHasPrivateKey()
        {
            // Returns whether a private key is reported.
            return _obj.GetSslServerCertificate().HasPrivateKey();
        }

        public string GetSslServerCertKeyContainer()
        {
            // Returns the key container.
            return _obj.GetSslServerCertificate().GetKeyContainer();
        }

        public string GetSslServerCertCharData()
        {
            // Returns the GetCharData result.
            return _obj.GetSslServerCertificate().GetCharData();
        }

        public string GetSslServerCertKeyAlgorithm()
        {
            // Returns the key algorithm name.
            return _obj.GetSslServerCertificate().GetKeyAlgorithmName();
        }

        public void SetSslServerCertKeyAlgorithm(string value)
        {
            try
            {
                // Writes the key algorithm.
                _obj.GetSslServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslServerCertVersion()
        {
            // Returns the version.
            return _obj.GetSslServerCertificate().GetVersion();
        }

        public string GetSslServerCertFriendlyName()
        {
            // Returns the friendly name.
            return _obj.GetSslServerCertificate().GetFriendlyName();
        }

        public string GetSslServerCertSubjectSummary()
        {
            // Returns the subject summary.
            return _obj.GetSslServerCertificate().GetSubjectSummary();
        }

        public byte[] GetSslServerCertStoreData()
        {
            // Returns the store bytes.
            return _obj.GetSslServerCertificate().GetStoreBytes();
        }

        public void SetSslServerCertStoreData(byte[] value)
        {
            try
            {
                // Sets a clone of the store bytes.
                _obj.GetSslServerCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslServerCertStoreData(byte[] bytes, int offset, int length)
        {
            try
            {
                // Sets the sliced store bytes.
                _obj.GetSslServerCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslServerCertStoreDataString(string value)
        {
            try
            {
                // Sets the encoded store bytes.
                _obj.GetSslServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertStorePath()
        {
            // Reads the store path through GetDotNetLabelText.
            return _obj.GetSslServerCertificate().GetDotNetLabelText();
        }

        public void SetSslServerCertStorePath(string value)
        {
            try
            {
                // Writes the store path.
                _obj.GetSslServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslServerCertStoreTypeCode()
        {
            // Returns the raw store type code of the server record.
            return _obj.GetSslServerCertificate().GetStoreType();
        }

        public string GetSslServerCertStoreType()
        {
            try
            {
                // Same 0 to 17 table, for example 16 gives "XMLFILE".
                int value = GetSslServerCertStoreTypeCode();
                switch (value)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslServerCertStoreTypeCode(int value)
        {
            try
            {
                // Writes the raw code to the server record.
                _obj.GetSslServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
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
                // After TrimText, for example "XMLBLOB" becomes code 17.
                switch (EnumParser.TrimText<string>(value, 454, 463))
                {
                    case "USER": SetSslServerCertStoreTypeCode(0); break;
                    case "MACHINE": SetSslServerCertStoreTypeCode(1); break;
                    case "PFXFILE": SetSslServerCertStoreTypeCode(2); break;
                    case "PFXBLOB": SetSslServerCertStoreTypeCode(3); break;
                    case "JKSFILE": SetSslServerCertStoreTypeCode(4); break;
                    case "JKSBLOB": SetSslServerCertStoreTypeCode(5); break;
                    case "PEMKEY_FILE": SetSslServerCertStoreTypeCode(6); break;
                    case "PEMKEY_BLOB": SetSslServerCertStoreTypeCode(7); break;
                    case "PUBLIC_KEY_FILE": SetSslServerCertStoreTypeCode(8); break;
                    case "PUBLIC_KEY_BLOB": SetSslServerCertStoreTypeCode(9); break;
                    case "SSHPUBLIC_KEY_BLOB": SetSslServerCertStoreTypeCode(10); break;
                    case "P7BFILE": SetSslServerCertStoreTypeCode(11); break;
                    case "P7BBLOB": SetSslServerCertStoreTypeCode(12); break;
                    case "SSHPUBLIC_KEY_FILE": SetSslServerCertStoreTypeCode(13); break;
                    case "PPKFILE": SetSslServerCertStoreTypeCode(14); break;
                    case "PPKBLOB": SetSslServerCertStoreTypeCode(15); break;
                    case "XMLFILE": SetSslServerCertStoreTypeCode(16); break;
                    case "XMLBLOB": SetSslServerCertStoreTypeCode(17); break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertSubject()
        {
            // Returns the server record's subject name.
            return _obj.GetSslServerCertificate().GetSubjectName();
        }

        public void SetSslServerCertSubject(string value)
        {
            try
            {
                // Loads by subject into the server record.
                _obj.GetSslServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertSubjectAltNames()
        {
            // Returns the subject alternative names.
            return _obj.GetSslServerCertificate().GetSubjectAltNameText();
        }

        public string GetSslServerCertThumbprint()
        {
            // Returns the thumbprint.
            return _obj.GetSslServerCertificate().GetThumbprintText();
        }

        public string GetSslServerCertIssuer()
        {
            // Returns the issuer.
            return _obj.GetSslServerCertificate().GetIssuerText();
        }

        public string GetSslServerCertKeyUsageText()
        {
            // Returns key usage as text.
            return _obj.GetSslServerCertificate().GetKeyUsageText();
        }

        public void SetSslServerCertKeyUsageText(string value)
        {
            try
            {
                // Writes key usage as text.
                _obj.GetSslServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetSslServerCertKeyUsageFlags()
        {
            // Returns key usage flags.
            return _obj.GetSslServerCertificate().GetKeyUsageFlags();
        }

        public void SetSslServerCertKeyUsageFlags(int value)
        {
            try
            {
                // Writes key usage flags.
                _obj.GetSslServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSslServerCertPrivateKeyName()
        {
            // Returns the private key name.
            return _obj.GetSslServerCertificate().GetPrivateKeyName();
        }

        // SslStartMode
        public int GetSslStartModeCode()
        {
            // Reads the mode through _obj.GetSslStartMode, while writes go through the ProxyClient
            // view's GetRecipient.
            return _obj.GetSslStartMode();
        }

        public string GetSslMode()
        {
            try
            {
                // Maps 0 to 3 to AUTOMATIC, IMPLICIT, EXPLICIT and NONE, matching the Ssl
                // constants; for example 1 gives "IMPLICIT".
                int value = GetSslStartModeCode();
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
                        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        /// <summary>
        /// Writes the mode by calling GetRecipient on the ProxyClient view with the raw code, as
        /// the constructor does with 3.
        /// </summary>
        public void SetSslModeValue(int value)
        {
            try
            {
                ((ProxyClient)_obj).GetRecipient(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetSslMode(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // After TrimText, for example "EXPLICIT" becomes code 2 through SetSslModeValue.
                switch (EnumParser.TrimText<string>(value, 39, 46))
                {
                    case "AUTOMATIC":
                        SetSslModeValue(0);
                        break;
                    case "IMPLICIT":
                        SetSslModeValue(1);
                        break;
                    case "EXPLICIT":
                        SetSslModeValue(2);
                        break;
                    case "NONE":
                        SetSslModeValue(3);
                        break;
                    default:
                        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetSubject()
        {
            // Returns the subject, empty after construction unless changed.
            return _obj.GetSubject();
        }

        public void SetSubject(string value)
        {
            try
            {
                // Writes through SetSubject, which the constructor calls with an empty string.
                _obj.SetSubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public int GetTimeout()
        {
            // Reads the timeout through GetTimeoutSeconds.
            return _obj.GetTimeoutSeconds();
        }

        public void SetTimeout(int value)
        {
            try
            {
                // Writes through SetTimeout, which the constructor calls with 60.
                _obj.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string GetUser()
        {
            // Reads GetAuthUser through the SmtpSession view as an object.
            object user = ((SmtpSession)_obj).GetAuthUser();
            // The as-cast gives null whenever the value is not a string.
            return user as string;
        }

        public void SetUser(string value)
        {
            try
            {
                ((SmtpSession)_obj).SetAuthUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void AttachFile(string value)
        {
            try
            {
                // Hands the value to the processor's AddAttachment; no Attachment entry is built
                // here.
                _obj.AddAttachment(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string Config(string value)
        {
            try
            {
                // Returns whatever GetConfigValue returns for the given value.
                return _obj.GetConfigValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Connect()
        {
            try
            {
                ((SmtpSession)_obj).Connect();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                ((SmtpSession)_obj).Disconnect();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void WaitShort()
        {
            try
            {
                // Passes straight to the processor's WaitShort.
                _obj.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Prepare()
        {
            try
            {
                // Calls _obj.GetAttachments and drops its result.
                _obj.GetAttachments();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Open()
        {
            try
            {
                // Calls Connect on _obj itself, not through the SmtpSession view Connect uses.
                _obj.Connect();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SendFiles(string value)
        {
            try
            {
                ((SmtpSession)_obj).SendQueuedFiles(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public string SetLocalFile(string value)
        {
            try
            {
                // Returns the string SetLocalFilePath gives back.
                return _obj.SetLocalFilePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void ResetSession()
        {
            try
            {
                ((SmtpSession)_obj).ResetSession();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Quit()
        {
            try
            {
                // Passes straight to the processor's Quit.
                _obj.Quit();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void SetMessageStream(System.IO.Stream value)
        {
            try
            {
                // The StreamWrapper cast happens inside the try block, but a failed cast is not
                // ConnectionException and passes through.
                _obj.SetBodyStream((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Sign()
        {
            try
            {
                // Calls _obj.GetSigningCertificate and drops its result.
                _obj.GetSigningCertificate();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        public void Execute()
        {
            try
            {
                // Calls _obj.GetResponseText and drops its result; GetResponseText on this proxy
                // returns that text via the TransferConnection view.
                _obj.GetResponseText();
            }
            catch (ConnectionException ex)
            {
                throw new ResultCodeException(ex);
            }
        }

        // Events

        public virtual void OnSendStatus(string name, int code, string text)
        {
            // Passes name, code and text to the listener's OnRecordReceived; with no listener the
            // event is dropped.
            if (_context.Context != null)
            {
                _context.Context.OnRecordReceived(name, code, text);
            }
        }

        public virtual void OnResponseCode(int code)
        {
            // Passes the code to OnStatusCodeChanged.
            if (_context.Context != null)
            {
                _context.Context.OnStatusCodeChanged(code);
            }
        }

        public virtual void OnHeaderReceived(int code, string text)
        {
            // Passes code and text to OnErrorReported.
            if (_context.Context != null)
            {
                _context.Context.OnErrorReported(code, text);
            }
        }

        public virtual void ForwardListEvent(string name, string value, string[] items)
        {
            // Passes name, value and the items array to OnListUpdated; the array is passed by
            // reference, not copied.
            if (_context.Context != null)
            {
                _context.Context.OnListUpdated(name, value, items);
            }
        }

        public virtual void OnLineReceived(int code, string text)
        {
            // Passes code and text to OnSessionAssigned.
            if (_context.Context != null)
            {
                _context.Context.OnSessionAssigned(code, text);
            }
        }

        public virtual void ForwardProgressEvent(long bytes, int percent)
        {
            // Passes the byte count and percent to OnTimeoutElapsed.
            if (_context.Context != null)
            {
                _context.Context.OnTimeoutElapsed(bytes, percent);
            }
        }

        public virtual void ForwardBlockEvent(byte[] data, string first, string second, string third, bool[] flags)
        {
            // The flags array is passed by reference, so values the listener writes into it are
            // visible to the code that raised the event.
            if (_context.Context != null)
            {
                _context.Context.OnPayloadReceived(data, first, second, third, flags);
            }
        }

        public virtual void OnMessage(string text)
        {
            // Passes the text to OnNameResolved; uN and ForwardText both arrive here.
            if (_context.Context != null)
            {
                _context.Context.OnNameResolved(text);
            }
        }

        public virtual void OnProgress(int value)
        {
            // Passes the value to OnRetryScheduled.
            if (_context.Context != null)
            {
                _context.Context.OnRetryScheduled(value);
            }
        }

        public virtual void OnBeforeWrite(string text)
        {
            // Passes the text to OnWarningRaised.
            if (_context.Context != null)
            {
                _context.Context.OnWarningRaised(text);
            }
        }

        public virtual void OnTransfer(int direction, long bytes, int percent)
        {
            // Passes direction, byte count and percent to OnProgressChanged.
            if (_context.Context != null)
            {
                _context.Context.OnProgressChanged(direction, bytes, percent);
            }
        }

        /// <summary>
        /// Goes through the virtual ForwardBlockEvent, so a subclass override also sees calls made
        /// through this interface member; the accept array is the one the listener can write into.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            ForwardBlockEvent(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// Goes through the virtual OnMessage, so an override there also applies here.
        /// </summary>
        void IClientSession.uN(string message)
        {
            OnMessage(message);
        }
        /// <summary>
        /// Also routes to OnMessage, so text from this interface and from uN reaches the listener
        /// the same way.
        /// </summary>
        void IRemoteWriter.ForwardText(string value) { OnMessage(value); }
    }
}
