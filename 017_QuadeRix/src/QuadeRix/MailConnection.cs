/*
 * Wraps one ImapClient behind a flat set of getter, setter and action members, each of which
 * forwards to a single client call. The client and an optional IQueryWriter sink live in the
 * shared state object: state.Values holds the client and state.Weights holds the sink. Setters and
 * actions catch ConnectionException and rethrow it inside ErrorCodeException, while getters that
 * only read a value have no try block and let exceptions pass unchanged. Authentication and proxy
 * types are converted between integer codes and upper-case names. The virtual On... members relay
 * notifications to the sink when one is set, and Dispose releases the client, after which every
 * forwarding member finds Values null.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QuadeRix
{

/// <summary>
/// The instance is handed to its own ImapClient as both constructor arguments. Every other member
/// reaches the client only through state.Values, so nothing works until the constructor has built
/// the client.
/// </summary>
internal class MailConnection: IMetadataWriter, IDisposable
{
    /// <summary>
    /// Authentication codes that GetAuthMethod names and SetAuthMethod produces. Code 3 is not
    /// defined, so the codes are not contiguous, and both translations use explicit tables rather
    /// than arithmetic.
    /// </summary>
    public const int UserPasswordAuth = 0;
    public const int CramMd5Auth = 1;
    public const int NtlmAuth = 2;
    public const int SaslPlainAuth = 4;
    public const int SaslDigestMd5Auth = 5;
    public const int KerberosAuth = 6;
    public const int OAuth2Auth = 7;
    /// <summary>
    /// Values is the ImapClient; it is null if client construction failed or after Dispose. Weights
    /// is the event sink and may be null at any time.
    /// </summary>
    SumSqFunction.SumSqScratch state;
    /// <summary>
    /// Starts with no event sink, so notifications are dropped until SetEventSink supplies one.
    /// </summary>
    public MailConnection(): this(null) {
    }
    
    /// <summary>
    /// Stores the sink before building the client, then applies defaults: SetPhase(0), auto-decode
    /// off, an empty target path, mailbox "Inbox", an empty server, message set, password, sort
    /// criteria and user, overwrite off, and timeout 60.
    /// </summary>
    public MailConnection(IQueryWriter sink) {
        state = new SumSqFunction.SumSqScratch();
        // Set explicitly so that Values is a definite null if the ImapClient constructor throws.
        state.Values = null;
        state.Weights = sink;
        // A ConnectionException from any step is swallowed. If the constructor threw, Values stays
        // null; if a later setter threw, the defaults after it are not applied.
        try {
            state.Values = new ImapClient(this, this);
            state.Values.SetPhase(0);
            state.Values.SetAutoDecodeParts(false);
            ((TransferConnection)state.Values).SetTargetFilePath("");
            state.Values.SetMailbox("Inbox");
            state.Values.SetMailServer("");
            state.Values.SetMessageSet("");
            state.Values.SetOverwrite(false);
            state.Values.SetPassword("");
            state.Values.SetSortCriteria("");
            state.Values.SetTimeout(60);
            state.Values.SetUser("");
        } catch (ConnectionException) {
        }
    }
    
    /// <summary>
    /// Disposes the client once and then nulls the reference, so a second Dispose does nothing. Any
    /// other member called afterwards dereferences a null Values.
    /// </summary>
    public void Dispose() {
        bool isNull = state.Values == null;
        if (!isNull) {
            state.Values.Dispose();
            state.Values = null;
        }
    }
    
    /// <summary>
    /// Can replace the sink at any time. Passing null silences every On... relay, because each one
    /// checks Weights for null first.
    /// </summary>
    public void SetEventSink(IQueryWriter sink) {
        state.Weights = sink;
    }
    
    /// <summary>
    /// Reads the client's GetAttachments value, which GetAuthMethod treats as an authentication
    /// code; SetAuthTypeCode writes through SetPhase instead. There is no try block here, so a
    /// ConnectionException surfaces unwrapped when this is called directly.
    /// </summary>
    public int GetAuthTypeCode() {
        int result = state.Values.GetAttachments();
        return result;
    }
    
    /// <summary>
    /// Translates the current code to its name: 4 gives "SASLPLAIN" and 7 gives "XOAUTH2". An
    /// undefined code such as 3 throws a ConnectionException carrying that code. The catch rewraps
    /// it, together with any ConnectionException from reading the code, as ErrorCodeException.
    /// </summary>
    public string GetAuthMethod() {
        int code;
        string name;
        try {
            code = GetAuthTypeCode();
            switch (code)
            {
            case 0:
                name = "USER_PASSWORD";
                break;
            case 1:
                name = "CRAMMD5";
                break;
            case 2:
                name = "NTLM";
                break;
            case 4:
                name = "SASLPLAIN";
                break;
            case 5:
                name = "SASLDIGEST_MD5";
                break;
            case 6:
                name = "KERBEROS";
                break;
            case 7:
                name = "XOAUTH2";
                break;
            default:
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 7, 103));
            }
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
        return name;
    }
    
    /// <summary>
    /// Passes the raw code to the client's SetPhase with no range check at this level.
    /// </summary>
    public void SetAuthTypeCode(int value) {
        try {
            state.Values.SetPhase(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Parses a name in three stages. It rejects null, trims the text through EnumParser.TrimText,
    /// then looks the result up in a shared dictionary of dense indices 0 to 6 and maps each index
    /// to the sparse auth code. For example, "SASLPLAIN" finds index 3, which the switch turns into
    /// SetAuthTypeCode(4). The dictionary uses its default comparer, so matching is case-sensitive.
    /// </summary>
    public void SetAuthMethod(string value) {
        try {
            bool hasValue = !(value == null);
            if (!hasValue) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            // If TrimText returns null, the lookup is skipped and control falls through to the
            // invalid-value exception.
            object trimmed = EnumParser.TrimText<string>(value, 328, 321);
            if ((string)trimmed != null) {
                // Built on first use and kept in LookupTables for later calls. Its values are
                // table positions, not auth codes.
                if (LookupTables.LookupTable333 == null) {
                    LookupTables.LookupTable333 = new Dictionary<string, int>(7) {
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
                            "SASLDIGEST_MD5",
                            4
                        },
                        {
                            "KERBEROS",
                            5
                        },
                        {
                            "XOAUTH2",
                            6
                        }
                    };
                }
                int index;
                // An unknown name leaves TryGetValue false and falls through to the throw below.
                if (LookupTables.LookupTable333.TryGetValue(trimmed as string, out index)) {
                    // Indices 3 to 6 shift up by one because auth code 3 is not defined: 3→4, 4→5,
                    // 5→6 and 6→7. Indices 0 to 2 map to themselves.
                    switch (index)
                    {
                    case 0:
                        SetAuthTypeCode(0);
                        return;
                    case 1:
                        SetAuthTypeCode(1);
                        return;
                    case 2:
                        SetAuthTypeCode(2);
                        return;
                    case 3:
                        SetAuthTypeCode(4);
                        return;
                    case 4:
                        SetAuthTypeCode(5);
                        return;
                    case 5:
                        SetAuthTypeCode(6);
                        return;
                    case 6:
                        SetAuthTypeCode(7);
                        return;
                    }
                }
            }
            // The message quotes the caller's original, untrimmed value. Both this throw and the
            // null check raise ConnectionException, so the catch below turns them into
            // ErrorCodeException.
            throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0286', '\u028D'));
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Reports the client's auto-decode-parts flag, which the constructor initialises to false.
    /// SetSecure writes the same flag.
    /// </summary>
    public bool IsSecure() {
        bool result = state.Values.GetAutoDecodeParts();
        return result;
    }
    
    public void SetSecure(bool value) {
        try {
            state.Values.SetAutoDecodeParts(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the value straight to the client's SendCustomCommand.
    /// </summary>
    public void SetHostName(string value) {
        try {
            state.Values.SendCustomCommand(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Reads the client's IsConnected state. SetEnabled below changes it through
    /// SetConnectionActive.
    /// </summary>
    public bool IsEnabled() {
        bool result = state.Values.IsConnected();
        return result;
    }
    
    public void SetEnabled(bool value) {
        try {
            state.Values.SetConnectionActive(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Reads the client's end byte. GetFileTime and SetFileTime work on the matching start byte.
    /// </summary>
    public long GetBufferSize() {
        long result = state.Values.GetEndByte();
        return result;
    }
    
    public void SetBufferSize(long value) {
        try {
            state.Values.SetEndByte(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Gives the client a new FirewallSettings instance. The proxy members below fetch the settings
    /// through GetFirewall on every call and keep no reference, so after this call they act on the
    /// new instance.
    /// </summary>
    public void ResetSession() {
        try {
            state.Values.SetFirewall(new FirewallSettings());
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Reads the firewall's GetFrameworkLabel flag. SetProxyEnabled writes the firewall's
    /// SetAutoDetect.
    /// </summary>
    public bool IsProxyEnabled() {
        bool result = state.Values.GetFirewall().GetFrameworkLabel();
        return result;
    }
    
    public void SetProxyEnabled(bool value) {
        try {
            state.Values.GetFirewall().SetAutoDetect(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the raw firewall type code; GetProxyType turns it into a name.
    /// </summary>
    public int GetProxyTypeCode() {
        int result = state.Values.GetFirewall().GetFirewallType();
        return result;
    }
    
    /// <summary>
    /// Maps 0 to NONE, 1 to TUNNEL, 2 to SOCKS4 and 3 to SOCKS5; unlike the auth codes, these are
    /// contiguous. Any other code, such as 4, throws and is rewrapped as ErrorCodeException.
    /// </summary>
    public string GetProxyType() {
        int code;
        string name;
        try {
            code = GetProxyTypeCode();
            switch (code)
            {
            case 0:
                name = "NONE";
                break;
            case 1:
                name = "TUNNEL";
                break;
            case 2:
                name = "SOCKS4";
                break;
            case 3:
                name = "SOCKS5";
                break;
            default:
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 819, 851));
            }
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
        return name;
    }
    
    /// <summary>
    /// Writes the code to the firewall with no range check here. GetProxyType throws later if the
    /// stored code is outside 0 to 3.
    /// </summary>
    public void SetProxyTypeCode(int value) {
        try {
            state.Values.GetFirewall().SetFirewallType(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Uses the same null check and trim as SetAuthMethod. Instead of a dictionary, it compares the
    /// trimmed text with each name in turn through SendFileOpBase.AreEqual, and the first match
    /// sets a code from 0 to 3.
    /// </summary>
    public void SetProxyType(string value) {
        try {
            bool hasValue = !(value == null);
            if (!hasValue) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            object trimmed = EnumParser.TrimText<string>(value, 470, 479);
            // A trim result that is not a string, including null, skips every comparison and
            // reaches the throw.
            if (trimmed is string) {
                string text = trimmed as string;
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", '\u034D', '\u0370')) {
                    SetProxyTypeCode(0);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", '\u01F7', '\u01CA')) {
                    SetProxyTypeCode(1);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS4", '\u01E4', '\u01D9')) {
                    SetProxyTypeCode(2);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS5", '\u00F4', '\u00C9')) {
                    SetProxyTypeCode(3);
                    return;
                }
            }
            // Reached for unmatched names and non-string trim results. The message uses the
            // caller's original text.
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// An "as string" getter returns null when the stored value is missing or is not a string.
    /// </summary>
    public string GetProxyHost() {
        object result = state.Values.GetFirewall().GetHost();
        return result as string;
    }
    
    public void SetProxyHost(string value) {
        try {
            state.Values.GetFirewall().SetHost(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// The proxy user is kept in the firewall's password slot through GetPassword and SetPassword.
    /// GetProxyPassword and SetProxyPassword use the firewall's user slot, so each getter reads
    /// back what its own setter wrote.
    /// </summary>
    public string GetProxyUser() {
        object result = state.Values.GetFirewall().GetPassword();
        return result as string;
    }
    
    public void SetProxyUser(string value) {
        try {
            state.Values.GetFirewall().SetPassword(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public int GetProxyPort() {
        int result = state.Values.GetFirewall().GetPort();
        return result;
    }
    
    public void SetProxyPort(int value) {
        try {
            state.Values.GetFirewall().SetPort(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// The (string) cast throws InvalidCastException for a value that is not a string, whereas the
    /// "as string" getters return null in that case. Both return null for a null value.
    /// </summary>
    public string GetProxyPassword() {
        object result = state.Values.GetFirewall().GetUser();
        return (string)result;
    }
    
    public void SetProxyPassword(string value) {
        try {
            state.Values.GetFirewall().SetUser(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the client's IsIdle state.
    /// </summary>
    public bool IsOpen() {
        bool result = state.Values.IsIdle();
        return result;
    }
    
    /// <summary>
    /// Returns the client's response text.
    /// </summary>
    public string GetDelimiter() {
        object result = state.Values.GetResponseText();
        return result as string;
    }
    
    /// <summary>
    /// Reaches the client as a TransferConnection to read the target file path, which the
    /// constructor set to an empty string.
    /// </summary>
    public string GetCurrentFolder() {
        object result = ((TransferConnection)state.Values).GetTargetFilePath();
        return result as string;
    }
    
    public void SetCurrentFolder(string value) {
        try {
            ((TransferConnection)state.Values).SetTargetFilePath(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetTag and SetTag read and write the client's local host value.
    /// </summary>
    public string GetTag() {
        object result = state.Values.GetLocalHost();
        return result as string;
    }
    
    public void SetTag(string value) {
        try {
            state.Values.SetLocalHost(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetCharacterSet and SetDefaultFolder read and write the same client mailbox, which starts as
    /// "Inbox".
    /// </summary>
    public string GetCharacterSet() {
        object result = state.Values.GetMailbox();
        return result as string;
    }
    
    public void SetDefaultFolder(string value) {
        try {
            state.Values.SetMailbox(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the client's mailbox flags.
    /// </summary>
    public string GetTimeZone() {
        object result = state.Values.GetMailboxFlags();
        return (string)result;
    }
    
    /// <summary>
    /// Counts the client's mailbox list. GetItemName, GetItemTitle and GetItemLabel fetch that list
    /// again on every call and cast the element at the given index to KeyedValue.
    /// </summary>
    public int GetItemCount() {
        int result = Pop3Connection.CountItems<ArrayList>(state.Values.GetMailboxList(), 262, '\u014A');
        return result;
    }
    
    /// <summary>
    /// Reads the third value of the KeyedValue; GetItemTitle reads the first value and GetItemLabel
    /// the second.
    /// </summary>
    public string GetItemName(int index) {
        object result = ((KeyedValue)ListItemGetter.GetItem<ArrayList>(state.Values.GetMailboxList(), index, '\u0389', 952)).GetThirdValue();
        return result as string;
    }
    
    public string GetItemTitle(int index) {
        object result = ((KeyedValue)ListItemGetter.GetItem<ArrayList>(state.Values.GetMailboxList(), index, '\u016F', 350)).GetFirstValue();
        return result as string;
    }
    
    public string GetItemLabel(int index) {
        object result = ((KeyedValue)ListItemGetter.GetItem<ArrayList>(state.Values.GetMailboxList(), index, '\u026D', 604)).GetSecondValue();
        return (string)result;
    }
    
    /// <summary>
    /// GetFlagCount and SetFlagValue read and write the client's mail port.
    /// </summary>
    public int GetFlagCount() {
        int result = state.Values.GetMailPort();
        return result;
    }
    
    public void SetFlagValue(int value) {
        try {
            state.Values.SetMailPort(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetSubject and SetSubject read and write the client's mail server, which starts empty.
    /// </summary>
    public string GetSubject() {
        object result = state.Values.GetMailServer();
        return result as string;
    }
    
    public void SetSubject(string value) {
        try {
            state.Values.SetMailServer(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetRawBytes and SetRawBytes read and store the client's message bytes.
    /// </summary>
    public byte[] GetRawBytes() {
        object result = state.Values.GetMessageBytes();
        return result as byte[];
    }
    
    public void SetRawBytes(byte[] value) {
        try {
            state.Values.SetMessageBytes(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes value, offset and length to EncodingHelper.SliceBytes and stores the result as the
    /// message bytes. Any bounds checking is left to that helper.
    /// </summary>
    public void SetBytesRange(byte[] value, int offset, int length) {
        try {
            state.Values.SetMessageBytes(EncodingHelper.SliceBytes(value, offset, length));
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Encodes the text through EncodingHelper.EncodeDefault and stores the bytes. SetRawBytes,
    /// SetBytesRange and SetText all write the same client property through SetMessageBytes.
    /// </summary>
    public void SetText(string value) {
        try {
            state.Values.SetMessageBytes(EncodingHelper.EncodeDefault(value));
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the message content encoding. GetBody below reads the content type, and GetSize
    /// reads the message count.
    /// </summary>
    public string GetSender() {
        object result = state.Values.GetMessageContentEncoding();
        return result as string;
    }
    
    public string GetBody() {
        object result = state.Values.GetMessageContentType();
        return result as string;
    }
    
    public int GetSize() {
        int result = state.Values.GetMessageCount();
        return result;
    }
    
    /// <summary>
    /// GetDate reads the message date and GetAddress reads the internal date. Both use the throwing
    /// (string) cast.
    /// </summary>
    public string GetDate() {
        object result = state.Values.GetMessageDate();
        return (string)result;
    }
    
    public string GetAddress() {
        object result = state.Values.GetMessageInternalDate();
        return (string)result;
    }
    
    /// <summary>
    /// GetUid and SetRecipient read and write the client's message flags. SetFileAlias adds to them
    /// through AddMessageFlags.
    /// </summary>
    public string GetUid() {
        object result = state.Values.GetMessageFlags();
        return result as string;
    }
    
    public void SetRecipient(string value) {
        try {
            state.Values.SetMessageFlags(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the message From value.
    /// </summary>
    public string GetCc() {
        object result = state.Values.GetMessageFrom();
        return (string)result;
    }
    
    /// <summary>
    /// DeleteItem, ClearItems, AddItem and AddNamedItem act on the list returned by
    /// GetMessageHeaders through helper methods. They have no try block, so every exception reaches
    /// the caller unwrapped.
    /// </summary>
    public void DeleteItem(int index) {
        BusException.RemoveItemAt<ArrayList>(state.Values.GetMessageHeaders(), index, '\u03AC', '\u03EA');
    }
    
    public void ClearItems() {
        ListClearer.ClearList<ArrayList>(state.Values.GetMessageHeaders(), '\u0311', '\u0342');
    }
    
    /// <summary>
    /// Appends a TextAccumulator2 built with no arguments. AddNamedItem builds the new entry from
    /// key and value instead.
    /// </summary>
    public void AddItem() {
        SessionHandler.CollectState<ArrayList, object>(state.Values.GetMessageHeaders(), new TextAccumulator2(), 322, 295);
    }
    
    public void AddNamedItem(string key, string value) {
        SessionHandler.CollectState<ArrayList, object>(state.Values.GetMessageHeaders(), new TextAccumulator2(key, value), 222, 187);
    }
    
    /// <summary>
    /// Counts the header list. The indexed members below fetch the list again on every call and
    /// cast the element at the given index to TextAccumulator2.
    /// </summary>
    public int GetIndexCount() {
        int result = Pop3Connection.CountItems<ArrayList>(state.Values.GetMessageHeaders(), 274, '\u015E');
        return result;
    }
    
    /// <summary>
    /// On the value side, GetItemValue reads GetFrameworkLabel and SetItemValue writes SetText. On
    /// the key side, GetItemKey reads GetBuffer and SetItemKey writes SetBuffer.
    /// </summary>
    public string GetItemValue(int index) {
        object result = ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageHeaders(), index, '\u01F5', 452)).GetFrameworkLabel();
        return result as string;
    }
    
    /// <summary>
    /// Only the setters for header entries wrap ConnectionException; the getters over the same list
    /// do not.
    /// </summary>
    public void SetItemValue(int index, string value) {
        try {
            ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageHeaders(), index, '\u03BD', 908)).SetText(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public string GetItemKey(int index) {
        object result = ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageHeaders(), index, '\u0180', 433)).GetBuffer();
        return (string)result;
    }
    
    public void SetItemKey(int index, string value) {
        try {
            ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageHeaders(), index, 'S', 98)).SetBuffer(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetHeader and SetHeader read and write the complete header string.
    /// </summary>
    public string GetHeader() {
        object result = state.Values.GetMessageHeadersString();
        return (string)result;
    }
    
    public void SetHeader(string value) {
        try {
            state.Values.SetMessageHeadersString(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the message ID.
    /// </summary>
    public string GetStatus() {
        object result = state.Values.GetMessageId();
        return (string)result;
    }
    
    /// <summary>
    /// Counts the message info list. Each record getter casts the element at the given index to
    /// RecordEntry and reads one field: Name→GetOwner, Title→GetLabel, Key→GetKind, Body→GetName,
    /// Size→GetSize and Label→GetPath.
    /// </summary>
    public int GetTotalRecords() {
        int result = Pop3Connection.CountItems<ArrayList>(state.Values.GetMessageInfoList(), 30, 'R');
        return result;
    }
    
    public string GetRecordName(int index) {
        object result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '\u0131', 256)).GetOwner();
        return (string)result;
    }
    
    public string GetRecordTitle(int index) {
        object result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '\u0360', 849)).GetLabel();
        return result as string;
    }
    
    public string GetRecordKey(int index) {
        object result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '%', 20)).GetKind();
        return result as string;
    }
    
    public string GetRecordBody(int index) {
        object result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '\u0166', 343)).GetName();
        return (string)result;
    }
    
    public long GetRecordSize(int index) {
        long result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '&', 23)).GetSize();
        return result;
    }
    
    public string GetRecordLabel(int index) {
        object result = ((RecordEntry)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessageInfoList(), index, '\u0240', 625)).GetPath();
        return (string)result;
    }
    
    /// <summary>
    /// GetName reads the message In-Reply-To value, and GetDescription below reads the message UID.
    /// </summary>
    public string GetName() {
        object result = state.Values.GetMessageInReplyTo();
        return (string)result;
    }
    
    public string GetDescription() {
        object result = state.Values.GetMessageUid();
        return result as string;
    }
    
    /// <summary>
    /// Counts the message part list. Each attachment getter casts the element at the given index to
    /// DataRecord and reads one field: Name→GetQuery, Data→GetHost, Type→GetPath, Path→GetUrl,
    /// Id→GetFrameworkLabel, Mime→GetSubject, Url→GetLookupText, Source→GetPassword and
    /// Length→GetPort, which returns a long.
    /// </summary>
    public int GetAttachmentCount() {
        int result = Pop3Connection.CountItems<ArrayList>(state.Values.GetMessagePartList(), 776, '\u0344');
        return result;
    }
    
    public string GetAttachmentName(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u00CF', 254)).GetQuery();
        return (string)result;
    }
    
    public string GetAttachmentData(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, ',', 29)).GetHost();
        return result as string;
    }
    
    public string GetAttachmentType(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u0181', 432)).GetPath();
        return result as string;
    }
    
    public string GetAttachmentPath(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u0215', 548)).GetUrl();
        return result as string;
    }
    
    public string GetAttachmentId(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u024F', 638)).GetFrameworkLabel();
        return result as string;
    }
    
    public string GetAttachmentMime(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u022A', 539)).GetSubject();
        return (string)result;
    }
    
    public string GetAttachmentUrl(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u00E3', 210)).GetLookupText();
        return result as string;
    }
    
    public string GetAttachmentSource(int index) {
        object result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u0204', 565)).GetPassword();
        return (string)result;
    }
    
    public long GetAttachmentLength(int index) {
        long result = ((DataRecord)ListItemGetter.GetItem<ArrayList>(state.Values.GetMessagePartList(), index, '\u0242', 627)).GetPort();
        return result;
    }
    
    /// <summary>
    /// Counts the recipient list, whose elements are cast to DisplayText. Name maps to Fragment,
    /// Value to Value, Label to Separator and Level to Count. Each has a getter and a setter that
    /// wraps ConnectionException.
    /// </summary>
    public int GetPriorityCount() {
        int result = Pop3Connection.CountItems<ArrayList>(state.Values.GetRecipients(), 858, '\u0316');
        return result;
    }
    
    public string GetPriorityName(int index) {
        object result = ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u0294', 677)).GetFragment();
        return result as string;
    }
    
    public void SetPriorityName(int index, string value) {
        try {
            ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '/', 30)).SetFragment(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public string GetPriorityValue(int index) {
        object result = ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u020E', 575)).GetValue();
        return (string)result;
    }
    
    public void SetPriorityValue(int index, string value) {
        try {
            ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '|', 77)).SetValue(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public string GetPriorityLabel(int index) {
        object result = ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u029D', 684)).GetSeparator();
        return (string)result;
    }
    
    public void SetPriorityLabel(int index, string value) {
        try {
            ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u034E', 895)).SetSeparator(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public int GetPriorityLevel(int index) {
        int result = ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u0083', 178)).GetCount();
        return result;
    }
    
    public void SetPriorityLevel(int index, int value) {
        try {
            ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.Values.GetRecipients(), index, '\u008F', 190)).SetCount(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the message Reply-To value. GetFileName below reads the message sender.
    /// </summary>
    public string GetFolderPath() {
        object result = state.Values.GetMessageReplyTo();
        return (string)result;
    }
    
    public string GetFileName() {
        object result = state.Values.GetMessageSender();
        return result as string;
    }
    
    /// <summary>
    /// GetFileList and SetFileName read and write the client's message set, which the constructor
    /// starts empty.
    /// </summary>
    public string GetFileList() {
        object result = state.Values.GetMessageSet();
        return result as string;
    }
    
    public void SetFileName(string value) {
        try {
            state.Values.SetMessageSet(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the message size. GetFileExtension below returns the message subject.
    /// </summary>
    public long GetFileSize() {
        long result = state.Values.GetMessageSize();
        return result;
    }
    
    public string GetFileExtension() {
        object result = state.Values.GetMessageSubject();
        return (string)result;
    }
    
    /// <summary>
    /// GetFileType and SetFileType read and write the message text.
    /// </summary>
    public string GetFileType() {
        object result = state.Values.GetMessageText();
        return (string)result;
    }
    
    public void SetFileType(string value) {
        try {
            state.Values.SetMessageText(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// IsFileReadOnly and SetFileReadOnly read and write the client's overwrite flag, which starts
    /// false.
    /// </summary>
    public bool IsFileReadOnly() {
        bool result = state.Values.GetOverwrite();
        return result;
    }
    
    public void SetFileReadOnly(bool value) {
        try {
            state.Values.SetOverwrite(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetFileOwner and SetFileOwner read and write the client's password, which starts empty.
    /// </summary>
    public string GetFileOwner() {
        object result = state.Values.GetPassword();
        return (string)result;
    }
    
    public void SetFileOwner(string value) {
        try {
            state.Values.SetPassword(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// IsFileLocked reads the client's IsPeekMode, while SetFileLocked writes SetPlainText. These
    /// are two different client members.
    /// </summary>
    public bool IsFileLocked() {
        bool result = state.Values.IsPeekMode();
        return result;
    }
    
    public void SetFileLocked(bool value) {
        try {
            state.Values.SetPlainText(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the client's recent message count.
    /// </summary>
    public int GetFileMode() {
        int result = state.Values.GetRecentMessageCount();
        return result;
    }
    
    /// <summary>
    /// GetFileHash and SetFileHash read and write the sort criteria, which start empty.
    /// </summary>
    public string GetFileHash() {
        object result = state.Values.GetSortCriteria();
        return result as string;
    }
    
    public void SetFileHash(string value) {
        try {
            state.Values.SetSortCriteria(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetFileTime and SetFileTime read and write the start byte, which pairs with the end byte of
    /// GetBufferSize.
    /// </summary>
    public long GetFileTime() {
        long result = state.Values.GetStartByte();
        return result;
    }
    
    public void SetFileTime(long value) {
        try {
            state.Values.SetStartByte(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the timeout in seconds. The constructor default is 60, and SetFileFlags writes it
    /// through SetTimeout.
    /// </summary>
    public int GetFileFlags() {
        int result = state.Values.GetTimeoutSeconds();
        return result;
    }
    
    public void SetFileFlags(int value) {
        try {
            state.Values.SetTimeout(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// IsFileHidden and SetFileHidden read and write the client's UID mode.
    /// </summary>
    public bool IsFileHidden() {
        bool result = state.Values.GetUidMode();
        return result;
    }
    
    public void SetFileHidden(bool value) {
        try {
            state.Values.SetUidMode(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// GetFileComment reads the UID validity. GetFileVersion and SetFileComment are the pair for
    /// the client user, which starts empty.
    /// </summary>
    public string GetFileComment() {
        object result = state.Values.GetUidValidity();
        return result as string;
    }
    
    public string GetFileVersion() {
        object result = state.Values.GetUser();
        return result as string;
    }
    
    public void SetFileComment(string value) {
        try {
            state.Values.SetUser(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public void SetFileAlias(string value) {
        try {
            state.Values.AddMessageFlags(value);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// From here on, each action member makes one client call inside the same
    /// ConnectionException-to-ErrorCodeException wrapper. Where that call returns a value, as
    /// GetLocalFilePath does here, the value is discarded, so only an exception reaches the caller.
    /// </summary>
    public void CommitChanges() {
        try {
            state.Values.GetLocalFilePath();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public void DiscardChanges() {
        try {
            state.Values.Check();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public void Flush() {
        try {
            state.Values.GetSigningCertificate();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Returns the client's GetConfigValue(name) cast to string. A ConnectionException is wrapped,
    /// but a value that is not a string throws InvalidCastException after the try block.
    /// </summary>
    public string ReadFile(string name) {
        object result;
        try {
            result = state.Values.GetConfigValue(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
        return (string)result;
    }
    
    /// <summary>
    /// Calls the client's MarkComplete.
    /// </summary>
    public void Connect() {
        try {
            state.Values.MarkComplete();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's GetSyncObject and discards the object it returns.
    /// </summary>
    public void Disconnect() {
        try {
            state.Values.GetSyncObject();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls GetEncryptionType and discards the result.
    /// </summary>
    public void Login() {
        try {
            state.Values.GetEncryptionType();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Runs the client's ListenLoop. This method returns only when that call does.
    /// </summary>
    public void Logout() {
        try {
            state.Values.ListenLoop();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the getter for the target file path and discards the path.
    /// </summary>
    public void Refresh() {
        try {
            state.Values.GetTargetFilePath();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the name to the client's ParseIntValue2.
    /// </summary>
    public void Open(string name) {
        try {
            state.Values.ParseIntValue2(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's GenerateKeyParameters.
    /// </summary>
    public void Close() {
        try {
            state.Values.GenerateKeyParameters();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's WaitShort.
    /// </summary>
    public void Quit() {
        try {
            state.Values.WaitShort();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls HasValidHeader and discards its result.
    /// </summary>
    public void Delete() {
        try {
            state.Values.HasValidHeader();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's Expunge.
    /// </summary>
    public void Copy() {
        try {
            state.Values.Expunge();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls FetchMessageHeaders. Entries added there appear in the list read by GetIndexCount and
    /// GetItemValue.
    /// </summary>
    public void Move() {
        try {
            state.Values.FetchMessageHeaders();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls FetchMessageInfo, whose entries are read through GetTotalRecords and the record
    /// getters.
    /// </summary>
    public void Rename() {
        try {
            state.Values.FetchMessageInfo();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the name to the client's StringToString.
    /// </summary>
    public void Select(string name) {
        try {
            state.Values.StringToString(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the name to the client's FetchPartHeaders.
    /// </summary>
    public void Unselect(string name) {
        try {
            state.Values.FetchPartHeaders(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's FetchMessageText.
    /// </summary>
    public void Expunge() {
        try {
            state.Values.FetchMessageText();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's ThrowPendingErrors. A ConnectionException raised there reaches the caller
    /// as ErrorCodeException.
    /// </summary>
    public void Search() {
        try {
            state.Values.ThrowPendingErrors();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's Abort.
    /// </summary>
    public void Store() {
        try {
            state.Values.Abort();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls ListMailboxes, whose results are read through GetItemCount and the item getters.
    /// </summary>
    public void Fetch() {
        try {
            state.Values.ListMailboxes();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's ListSubscribedMailboxes.
    /// </summary>
    public void Idle() {
        try {
            state.Values.ListSubscribedMailboxes();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Unlike the void actions, keeps the result of FormatLocalDate(name) and returns it cast to
    /// string.
    /// </summary>
    public string Examine(string name) {
        object result;
        try {
            result = state.Values.FormatLocalDate(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
        return (string)result;
    }
    
    /// <summary>
    /// Calls the client's MoveToMailbox.
    /// </summary>
    public void Subscribe() {
        try {
            state.Values.MoveToMailbox();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's Noop.
    /// </summary>
    public void Unsubscribe() {
        try {
            state.Values.Noop();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the name to the client's RenameMailbox.
    /// </summary>
    public void CreateFolder(string name) {
        try {
            state.Values.RenameMailbox(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's SetFlags with no arguments.
    /// </summary>
    public void ListFolders() {
        try {
            state.Values.SetFlags();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes the name to the client's Search.
    /// </summary>
    public void ListSubscribed(string name) {
        try {
            state.Values.Search(name);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's Select with no arguments.
    /// </summary>
    public void Noop() {
        try {
            state.Values.Select();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Passes folder and message, in that order, to the client's DecodeString.
    /// </summary>
    public void AppendMessage(string folder, string message) {
        try {
            state.Values.DecodeString(folder, message);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Casts the stream to StreamWrapper and hands it to the client as the message stream.
    /// </summary>
    public void AppendStream(Stream stream) {
        try {
            state.Values.SetMessageStream((StreamWrapper)stream);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// StartTls and GetCapability both go through DoAction, passing ImapClient.ActionIdle and
    /// ImapClient.ActionNoop respectively.
    /// </summary>
    public void StartTls() {
        try {
            state.Values.DoAction(ImapClient.ActionIdle);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    public void GetCapability() {
        try {
            state.Values.DoAction(ImapClient.ActionNoop);
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Calls the client's Subscribe.
    /// </summary>
    public void Check() {
        try {
            state.Values.Subscribe();
        } catch (ConnectionException ex) {
            throw new ErrorCodeException(ex);
        }
    }
    
    /// <summary>
    /// Each virtual On... member checks the current sink and forwards its arguments unchanged, in
    /// order, to one IQueryWriter method. With no sink, the notification is dropped silently. A
    /// derived class can override these members to intercept notifications. This one forwards to
    /// OnLogEntry.
    /// </summary>
    public virtual void OnMessageEvent(string source, int level, string message) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnLogEntry(source, level, message);
        }
    }
    
    /// <summary>
    /// Forwards the count to OnStateChanged.
    /// </summary>
    public virtual void OnCountChanged(int count) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnStateChanged(count);
        }
    }
    
    /// <summary>
    /// Relays the code and text as an error through OnErrorReceived. OnItemNamed below relays the
    /// same pair of arguments as a warning.
    /// </summary>
    public virtual void OnItemChanged(int code, string text) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnErrorReceived(code, text);
        }
    }
    
    /// <summary>
    /// Forwards the name and value to OnHeaderAdded.
    /// </summary>
    public virtual void OnTextChanged(string name, string value) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnHeaderAdded(name, value);
        }
    }
    
    /// <summary>
    /// Forwards the three strings to OnFieldUpdated.
    /// </summary>
    public virtual void OnMailboxEvent(string first, string second, string third) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnFieldUpdated(first, second, third);
        }
    }
    
    /// <summary>
    /// Forwards the three strings to OnRecordInserted.
    /// </summary>
    public virtual void OnDeliveryEvent(string first, string second, string third) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnRecordInserted(first, second, third);
        }
    }
    
    /// <summary>
    /// Forwards the five strings to OnQueryExecuted, with size as the sixth argument.
    /// </summary>
    public virtual void OnFetchEvent(string first, string second, string third, string fourth, string fifth, long size) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnQueryExecuted(first, second, third, fourth, fifth, size);
        }
    }
    
    /// <summary>
    /// Forwards the ID, the size and the seven strings, in the same order, to OnBatchCompleted.
    /// </summary>
    public virtual void OnHeaderEvent(string id, long size, string first, string second, string third, string fourth, string fifth, string sixth, string seventh) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnBatchCompleted(id, size, first, second, third, fourth, fifth, sixth, seventh);
        }
    }
    
    public virtual void OnItemNamed(int code, string text) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnWarningRaised(code, text);
        }
    }
    
    /// <summary>
    /// Forwards the index to OnProgressChanged.
    /// </summary>
    public virtual void OnIndexChanged(int index) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnProgressChanged(index);
        }
    }
    
    /// <summary>
    /// Passes direction, bytes, percent and text to OnTransferCompleted in that order.
    /// </summary>
    public virtual void OnProgress(int direction, long bytes, int percent, string text) {
        bool noSink = state.Weights == null;
        if (!noSink) {
            state.Weights.OnTransferCompleted(direction, bytes, percent, text);
        }
    }
    
    /// <summary>
    /// Holds a single SelectQuery reference in a mutable field, which is null until it is assigned.
    /// </summary>
    internal sealed class Holder
    {
        internal SelectQuery Handler;
        
        internal Holder() {
        }
    }

    /// <summary>
    /// Returns the TabPages collection of the given TabControl or subclass. A null control throws
    /// NullReferenceException.
    /// </summary>
    internal static TabControl.TabPageCollection GetTabPages<T0>(T0 control, short firstKey, short secondKey) where T0 : TabControl
    {
        return control.TabPages;
    }
    
    /// <summary>
    /// The path is cast through object to string, so T0 must be string at run time or the cast
    /// throws InvalidCastException. Directory.GetFiles then returns the paths of files directly in
    /// that directory, not in subdirectories. It throws ArgumentNullException for a null path and
    /// DirectoryNotFoundException for a missing directory.
    /// </summary>
    internal static string[] ListFilesOf<T0>(T0 path, int firstKey, int secondKey) where T0 : class
    {
        return Directory.GetFiles((string)(object)path);
    }
}
}
