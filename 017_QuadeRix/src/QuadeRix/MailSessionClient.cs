/*
 * Presents one PgpProcessorBase session as a flat mail-client surface. It covers message fields,
 * an attachment list, a recipient list, proxy settings, three certificate records and the session
 * actions. Almost every member is a short pass-through to the session, or to an object the session
 * returns, so this class keeps no state beyond that session and a listener. Most setters and
 * actions catch ConnectionException and rethrow it as MelmeTroException, while the plain getters
 * and the list helpers let exceptions through unchanged. Integer settings have Name twins that
 * translate between numbers and upper-case strings, using switch statements and static lookup
 * tables. The session calls back into this instance, which forwards each event to an optional
 * IRowSink listener.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

#endregion

namespace QuadeRix {
/// <summary>
/// The session is created with this instance as two of its constructor arguments, so callbacks the
/// session makes on those arguments arrive at the On, Raise and explicit IClientSession members at
/// the bottom of this class.
/// </summary>
internal class MailSessionClient : IMailClient, IRowCounter, IClientSession, IDisposable {
/// <summary>
/// These are the codes SetAuthTypeName finally passes to SetAuthType and the numbers
/// GetAuthTypeName accepts. For example, the name SASLPLAIN resolves to SaslPlainAuth, which is 4.
/// </summary>
public const int UserPasswordAuth = 0;
public const int CramMd5Auth = 1;
public const int NtlmAuth = 2;
public const int SaslPlainAuth = 4;
public const int KerberosAuth = 6;
public const int XOAuth2Auth = 7;
/// <summary>
/// Proxy type codes stored on the firewall configuration object. GetProxyTypeName and
/// SetProxyTypeName translate NONE, TUNNEL, SOCKS4 and SOCKS5 to 0, 1, 2 and 3 in that order.
/// </summary>
public const int ProxyNone = 0;
public const int ProxyTunnel = 1;
public const int ProxySocks4 = 2;
public const int ProxySocks5 = 3;
/// <summary>
/// These match the numbers GetPriority and SetPriority exchange with the session's Importance
/// accessors, and the names UNSPECIFIED, HIGH, NORMAL and LOW used by the Priority Name methods, in
/// the same order.
/// </summary>
public const int PriorityUnspecified = 0;
public const int PriorityHigh = 1;
public const int PriorityNormal = 2;
public const int PriorityLow = 3;
/// <summary>
/// These match the SecurityLevel tables: 0 UNSPECIFIED, 1 PERSONAL, 2 PRIVATE, 3
/// COMPANY_CONFIDENTIAL. Those members are the ones that read and write the session's Sensitivity
/// accessors.
/// </summary>
public const int SensitivityUnspecified = 0;
public const int SensitivityPersonal = 1;
public const int SensitivityPrivate = 2;
public const int SensitivityCompanyConfidential = 3;
/// <summary>
/// These match the DeliveryOption tables: 0 UNSPECIFIED, 1 NORMAL, 2 URGENT, 3 NON_URGENT. In those
/// tables NORMAL is 1, while in the Priority tables it is 2.
/// </summary>
public const int ImportanceUnspecified = 0;
public const int ImportanceNormal = 1;
public const int ImportanceUrgent = 2;
public const int ImportanceNonUrgent = 3;
/// <summary>
/// Chains to the sink constructor with null. Until SetListener supplies a sink, every callback
/// finds the listener null and drops the event.
/// </summary>
public MailSessionClient()
  : this(null)
{}

/// <summary>
/// The single session every member delegates to. It stays null if PgpProcessorBase's constructor
/// throws, and it is set to null again by Dispose. Apart from Dispose and the callbacks, members
/// use it without a null check, so they must only be called while it is set.
/// </summary>
PgpProcessorBase session = null;
/// <summary>
/// Read by each callback at the moment the event arrives. It may be null, and SetListener can
/// replace it at any time.
/// </summary>
IRowSink listener = null;
public MailSessionClient(IRowSink sink){
	listener = sink;
	// The defaults below run in this order. A ConnectionException from any of them stops the rest
	// and is swallowed, so construction still succeeds with only the defaults applied before the
	// failure.
	try {
		// Passing this instance twice routes the session's callbacks to this object. The
		// assignment happens only if the constructor returns, so a throwing constructor leaves the
		// field null.
		this.session = new PgpProcessorBase(this, this);
		// SetPhase is the call SetAuthType makes, so this is SetAuthType(UserPasswordAuth) without
		// the MelmeTroException wrapping.
		this.session.SetPhase(0);
		// Each empty-string or zero default here uses the same session call as a public setter.
		// For example, SetBccAddress is what SetServerName uses, and SetCcAddress is what
		// SetUserName uses.
		this.session.SetBccAddress("");
		this.session.SetCcAddress("");
		// SetReturnReceipt is the call SetDomain makes, and SetFrom on the next line is the call
		// SetSenderName makes.
		this.session.SetReturnReceipt("");
		this.session.SetFrom("");
		// SetImportance(0) equals SetPriority(PriorityUnspecified) in this class's terms.
		this.session.SetImportance(0);
		this.session.SetHeaderTextChecked("");
		// SendCommand is the call SetCustomHeader makes, so this passes it an empty string.
		this.session.SendCommand("");
		// The session's SetPriority is the call SetDeliveryOption makes, so this corresponds to
		// ImportanceUnspecified.
		this.session.SetPriority(0);
		// SetDispositionTo backs the References pair. On the next lines, SetReplyTo backs the
		// Label pair and SetToAddress backs the Tag pair.
		this.session.SetDispositionTo("");
		this.session.SetReplyTo("");
		this.session.SetToAddress("");
		// The session's SetSensitivity is the call SetSecurityLevel makes, so this default
		// corresponds to SensitivityUnspecified. The ProxyClient call that follows is the same
		// call SetHostKeyPolicy makes, here with 0.
		this.session.SetSensitivity(0);
		((ProxyClient)this.session).GetRecipient(0);
		// SetSubject backs the HostKeyFile pair. SetTimeout with 60 is the same call the public
		// SetTimeout makes, so 60 is the starting timeout value handed to the session.
		this.session.SetSubject("");
		this.session.SetTimeout(60);

	} catch(ConnectionException) {

	}
}

/// <summary>
/// Setting the field to null after disposing makes a second Dispose call do nothing. Any later
/// member that uses the session will find it null.
/// </summary>
public void Dispose(){
	if (this.session != null) {
		this.session.Dispose();
		this.session = null;
	}
}

// callback
public void SetListener(IRowSink sink){
	// Takes effect for the next event, because every callback reads this field when it runs rather
	// than caching it.
	listener = sink;
}

// Methods
public void RemoveItemAt(int index){
	// The attachment list is fetched from session.SendSaml() on every call, and no copy is kept
	// here. The list helpers have no try/catch, so a ConnectionException from them reaches the
	// caller unwrapped.
	BusException.RemoveItemAt<ArrayList>(this.session.SendSaml(), index, '\u0381', 'χ');
}

public void ClearItems(){
	// Works on the same list object the other item members fetch, so an index obtained before this
	// call cannot be relied on afterwards.
	ListClearer.ClearList<ArrayList>(this.session.SendSaml(), 'Ε', 'φ');
}

public void AddEmptyItem(){
	// The Add variants differ only in the Attachment constructor they call. Each passes the list
	// and the new Attachment to SessionHandler.CollectState, and the trailing integers differ per
	// call site and are passed as given.
	SessionHandler.CollectState<ArrayList, object>(this.session.SendSaml(), new Attachment(), 94, 59);
}

public void AddTextItem(string text){
	SessionHandler.CollectState<ArrayList, object>(this.session.SendSaml(), new Attachment(text), 392, 493);
}

public void AddNamedItem(string text, string name){
	SessionHandler.CollectState<ArrayList, object>(this.session.SendSaml(), new Attachment(text, name), 711, 674);
}

public void AddStreamItem(string text, Stream stream){
	// The Stream is cast to StreamWrapper before the Attachment is built. A stream of another type
	// therefore throws InvalidCastException before CollectState runs, while null passes the cast.
	SessionHandler.CollectState<ArrayList, object>(this.session.SendSaml(), new Attachment(text, (StreamWrapper)stream), 26, 127);
}

public void AddNamedStreamItem(string text, Stream stream, string name){
	// Combines the text, stream and name overloads. The same StreamWrapper cast rule as
	// AddStreamItem applies.
	SessionHandler.CollectState<ArrayList, object>(this.session.SendSaml(), new Attachment(text, (StreamWrapper)stream, name), 710, 675);
}

// Properties
public int GetItemCount(){
	int returnValue = 0;
	// The count comes from Pop3Connection.CountItems over the list SendSaml() returns at that
	// moment. Items added or removed in between change it.
	returnValue = Pop3Connection.CountItems<ArrayList>(this.session.SendSaml(), 123, '7');
	return returnValue;
}

public string GetItemText(int index){
	string returnValue = null;
	// The object ListItemGetter.x returns for the index is cast to Attachment. A non-Attachment
	// element throws InvalidCastException, which is not wrapped because this getter has no catch.
	object temp_value = ((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, '͓', 866)).IsDirty2();
	// Only a string or null is returned. Any other result type leaves returnValue null, so null
	// alone does not tell an unset value from an unexpected type.
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetItemText(int index, string value){
	// Only ConnectionException is rewrapped as MelmeTroException. Other exceptions, such as an
	// invalid cast or a bad index, pass through unchanged.
	try {
		((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, 'h', 89)).SetContentId(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public Stream GetItemStream(int index){
	Stream returnValue = default(Stream);
	// The cast to Stream runs before the type test. A null result casts cleanly and fails the
	// is-test, so the method returns null.
	object temp_value = (Stream)((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, '̮', 799)).GetAttachmentInfo();
	if (temp_value is Stream) {
		returnValue = (Stream)temp_value;
	}
	return returnValue;
}

public void SetItemStream(int index, Stream stream){
	// The stream must be a StreamWrapper or null, as in AddStreamItem. An InvalidCastException is
	// not a ConnectionException, so it passes through unwrapped.
	try {
		((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, 'Ϲ', 968)).SetAttachmentInfo((StreamWrapper)stream);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetItemValue(int index){
	string returnValue = null;
	// Returns null unless the attachment's GetFrameworkLabel() result is a string.
	object temp_value = ((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, 'Ύ', 959)).GetFrameworkLabel();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetItemValue(int index, string value){
	try {
		((Attachment)ListItemGetter.x<ArrayList>(this.session.SendSaml(), index, 'ƙ', 424)).SetName(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetAuthType(){
	int returnValue = 0;
	// The raw session number is returned without a range check. Validation happens only in
	// GetAuthTypeName.
	returnValue = this.session.GetAttachments();
	return returnValue;
}

/// <summary>
/// Maps the sign-in number to its name. The numbers have gaps, so for example 3 or 5 is not a valid
/// value and raises the "invalid" error as MelmeTroException.
/// </summary>
public string GetAuthTypeName(){
	string returnValue = null;
	try {
		// GetAuthType is called inside the try, so the ConnectionException thrown by the default
		// case is caught here and wrapped before it leaves this method.
		int temp_value = GetAuthType();
		switch (temp_value) {
		case 0:
			returnValue = "USER_PASSWORD";
			break;
		case 1:
			returnValue = "CRAMMD5";
			break;
		case 2:
			returnValue = "NTLM";
			break;
		case 4:
			returnValue = "SASLPLAIN";
			break;
		case 6:
			returnValue = "KERBEROS";
			break;
		case 7:
			returnValue = "XOAUTH2";
			break;
		default:
			// The message is produced by passing the prefix, the unmatched number and the suffix
			// to Asn1BitString.JoinValues. The two trailing integers differ per call site and are
			// passed as given.
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 881, 785));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetAuthType(int value){
	try {
		// Any int is forwarded. Nothing here limits it to the Auth constants, so whether a value
		// such as 3 is accepted is up to the session.
		this.session.SetPhase(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

/// <summary>
/// Parses a sign-in name after trimming it. A null name, or an unknown name, throws
/// MelmeTroException.
/// </summary>
public void SetAuthTypeName(string value){
	try {
		if (value == null) {
			// Tested before TrimText runs, so TrimText never receives null from this method.
			throw new ConnectionException("The Enum string value can't be null.");
		}
		// The dictionary below uses the default string comparer, which is case-sensitive. The
		// lookup therefore matches only the exact text TrimText returns.
		object temp_value = EnumParser.TrimText<string>(value, 612, 621);
		if (temp_value is string) {
			// Built on first use and kept in a static field, so every instance reuses it after the
			// first call. Its values are positions 0 to 5, not the auth codes.
			if (LookupTables.LookupTable228 == null) {
				Dictionary<string, int> wmp_hash = new Dictionary<string, int>(6);
				wmp_hash.Add("USER_PASSWORD", 0);
				wmp_hash.Add("CRAMMD5", 1);
				wmp_hash.Add("NTLM", 2);
				wmp_hash.Add("SASLPLAIN", 3);
				wmp_hash.Add("KERBEROS", 4);
				wmp_hash.Add("XOAUTH2", 5);
				LookupTables.LookupTable228 = wmp_hash;
			}
			if (LookupTables.LookupTable228.TryGetValue((string)temp_value, out var temp_hash_value)) {
				// Turns the table position into the auth code. Positions 0, 1 and 2 stay the same,
				// 3 becomes 4, 4 becomes 6 and 5 becomes 7. For example, XOAUTH2 looks up 5 and
				// calls SetAuthType(7).
				switch (temp_hash_value) {
				case 0:
					SetAuthType(0);
					break;
				case 1:
					SetAuthType(1);
					break;
				case 2:
					SetAuthType(2);
					break;
				case 3:
					SetAuthType(4);
					break;
				case 4:
					SetAuthType(6);
					break;
				case 5:
					SetAuthType(7);
					break;
				}
				// Returning here skips the throw below. A failed lookup, or a TrimText result that
				// is not a string, falls through to it instead.
				return;
			}
		}
		// The message quotes the caller's original value, not the trimmed one, so surrounding
		// spaces still appear in it.
		throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ũ', 'ţ'));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
}

public string GetServerName(){
	string returnValue = null;
	// Backed by the session's Bcc address accessors, which SetServerName writes and the
	// constructor seeds with an empty string.
	object temp_value = this.session.GetBccAddress();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetServerName(string value){
	try {
		this.session.SetBccAddress(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetUserName(){
	string returnValue = null;
	// Backed by the session's Cc address accessors, which SetUserName writes and the constructor
	// seeds with an empty string.
	object temp_value = this.session.GetCcAddress();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetUserName(string value){
	try {
		this.session.SetCcAddress(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetPassword(string value){
	try {
		this.session.SetHostName(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public bool IsSslEnabled(){
	bool returnValue = false;
	returnValue = this.session.IsSessionConnected();
	return returnValue;
}

public void SetSslEnabled(bool value){
	try {
		this.session.ToggleConnection(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetDomain(){
	string returnValue = null;
	// Backed by the session's return-receipt accessors, which SetDomain writes and the constructor
	// seeds with an empty string.
	object temp_value = this.session.GetReturnReceipt();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetDomain(string value){
	try {
		this.session.SetReturnReceipt(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void ResetCertificateDefaults(){
	try {
		// Hands a newly constructed FirewallSettings to ChangeFirewall. The Proxy members
		// afterwards read and write whatever GetFirewallConfig() returns.
		this.session.ChangeFirewall(new FirewallSettings());
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

/// <summary>
/// All Proxy* members act on the object that GetFirewallConfig() returns, so the settings changed here are all
/// read back from that same object.
/// </summary>
public bool IsProxyEnabled(){
	bool returnValue = false;
	returnValue = this.session.GetFirewallConfig().GetFrameworkLabel();
	return returnValue;
}

public void SetProxyEnabled(bool value){
	try {
		this.session.GetFirewallConfig().SetAutoDetect(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetProxyType(){
	int returnValue = 0;
	// A raw value with no range check here. GetProxyTypeName rejects anything outside 0 to 3 when
	// the value is read back through GetFirewallType.
	returnValue = this.session.GetFirewallConfig().GetFirewallType();
	return returnValue;
}

/// <summary>
/// Valid values are 0 to 3, matching the Proxy* constants. Any other value throws MelmeTroException.
/// </summary>
public string GetProxyTypeName(){
	string returnValue = null;
	try {
		int temp_value = GetProxyType();
		switch (temp_value) {
		case 0:
			returnValue = "NONE";
			break;
		case 1:
			returnValue = "TUNNEL";
			break;
		case 2:
			returnValue = "SOCKS4";
			break;
		case 3:
			returnValue = "SOCKS5";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 165, 197));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetProxyType(int value){
	try {
		// Any int is forwarded to SetFirewallType. The range is only enforced when the name form
		// is read.
		this.session.GetFirewallConfig().SetFirewallType(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetProxyTypeName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		// Unlike the auth and certificate names, proxy names are compared one at a time with
		// SendFileOpBase.AreEqual. The first match wins: SOCKS4 fails the NONE and TUNNEL tests
		// and then calls SetProxyType(2).
		object temp_value = EnumParser.TrimText<string>(value, 919, 926);
		if (temp_value is string) {
			if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "NONE", 'Ǐ', 'ǲ')) {
				SetProxyType(0);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "TUNNEL", 'ʭ', 'ʐ')) {
				SetProxyType(1);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "SOCKS4", 'Ǔ', 'Ǯ')) {
				SetProxyType(2);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "SOCKS5", '¶', '\u008B')) {
				SetProxyType(3);
			} else {
				// Reached when the trimmed text matches none of the four names. The message
				// repeats the untrimmed input.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
		} else {
			// Reached when TrimText returns something other than a string. The same message is
			// used as for an unknown name.
			throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetProxyHost(){
	string returnValue = null;
	// Returns null when the firewall object's host is not a string.
	object temp_value = this.session.GetFirewallConfig().GetHost();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetProxyHost(string value){
	try {
		this.session.GetFirewallConfig().SetHost(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetProxyUser(){
	string returnValue = null;
	object temp_value = this.session.GetFirewallConfig().GetPassword();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetProxyUser(string value){
	try {
		this.session.GetFirewallConfig().SetPassword(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetProxyPort(){
	int returnValue = 0;
	// Returns the firewall object's port with no range check, and SetProxyPort forwards any int in
	// the same way.
	returnValue = this.session.GetFirewallConfig().GetPort();
	return returnValue;
}

public void SetProxyPort(int value){
	try {
		this.session.GetFirewallConfig().SetPort(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetProxyPassword(){
	string returnValue = null;
	object temp_value = this.session.GetFirewallConfig().GetUser();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetProxyPassword(string value){
	try {
		this.session.GetFirewallConfig().SetUser(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetSenderName(){
	string returnValue = null;
	// Backed by the session's From accessors, which SetSenderName writes and the constructor seeds
	// with an empty string.
	object temp_value = this.session.GetFrom();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetSenderName(string value){
	try {
		this.session.SetFrom(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public bool IsFlagSet(){
	bool returnValue = false;
	returnValue = this.session.dJ();
	return returnValue;
}

public int GetPriority(){
	int returnValue = 0;
	// The raw Importance value from the session. Values outside 0 to 3 are rejected only by
	// GetPriorityName.
	returnValue = this.session.GetImportance();
	return returnValue;
}

public string GetPriorityName(){
	string returnValue = null;
	try {
		// Reads through GetPriority, so the name always describes the same number that method
		// returns. For example, 2 gives NORMAL.
		int temp_value = GetPriority();
		switch (temp_value) {
		case 0:
			returnValue = "UNSPECIFIED";
			break;
		case 1:
			returnValue = "HIGH";
			break;
		case 2:
			returnValue = "NORMAL";
			break;
		case 3:
			returnValue = "LOW";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 867, 771));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetPriority(int value){
	try {
		// No range check here. A value such as 9 is forwarded, and only GetPriorityName would
		// later reject it.
		this.session.SetImportance(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

/// <summary>
/// A trimmed name is matched against UNSPECIFIED, HIGH, NORMAL and LOW, which map to 0 to 3. Null
/// or any other name throws MelmeTroException.
/// </summary>
public void SetPriorityName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 972, 965);
		if (temp_value is string) {
			if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "UNSPECIFIED", '̆', '̻')) {
				SetPriority(0);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "HIGH", 'o', 'R')) {
				SetPriority(1);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "NORMAL", 'Ǧ', 'Ǜ')) {
				SetPriority(2);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "LOW", ' ', '\u001D')) {
				SetPriority(3);
			} else {
				// Reached when no name matches. The message uses the original value, so leading or
				// trailing spaces still show in it.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
		} else {
			throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetSubject(){
	string returnValue = null;
	// Returns null both when the session holds null and when it holds a non-string object.
	object temp_value = this.session.GetResponseText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetBody(){
	string returnValue = null;
	// The body text is read through the session's LocalHost accessors, which SetBody also writes.
	object temp_value = this.session.GetLocalHost();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetBody(string value){
	try {
		this.session.SetLocalHost(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetSensitivity(){
	int returnValue = 0;
	returnValue = this.session.GetConnectionState();
	return returnValue;
}

public void SetSensitivity(int value){
	try {
		this.session.SetTimeout5(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetReplyTo(){
	string returnValue = null;
	object temp_value = this.session.GetHostName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetReplyTo(string value){
	try {
		this.session.SetHeaderTextChecked(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCharset(){
	string returnValue = null;
	// The charset is read and written through the session's Date accessors.
	object temp_value = this.session.GetDate();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCharset(string value){
	try {
		this.session.SetDate(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetEncoding(){
	string returnValue = null;
	// The encoding is read and written through the session's MessageId accessors.
	object temp_value = this.session.GetMessageId();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetEncoding(string value){
	try {
		this.session.SetMessageId(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Methods
public void RemoveRecipientAt(int index){
	// The recipient members mirror the item members but work on session.GetRecipientList() and on
	// DisplayText objects. Like the item list helpers, these list operations do not wrap
	// exceptions.
	BusException.RemoveItemAt<ArrayList>(this.session.GetRecipientList(), index, 'ʥ', 'ˣ');
}
public void ClearRecipients(){
	ListClearer.ClearList<ArrayList>(this.session.GetRecipientList(), 'w', '$');
}
public void AddEmptyRecipient(){
	// Each Add variant passes the recipient list and a new DisplayText to CollectState. The
	// trailing integers differ per call site and are passed as given.
	SessionHandler.CollectState<ArrayList, object>(this.session.GetRecipientList(), new DisplayText(), 38, 67);
}
public void AddRecipient(string text){
	SessionHandler.CollectState<ArrayList, object>(this.session.GetRecipientList(), new DisplayText(text), 146, 247);
}
public void InsertRecipient(string text, int count){
	// Builds the DisplayText from both text and count and passes it to CollectState exactly as
	// AddRecipient does. The extra constructor argument is the only difference.
	SessionHandler.CollectState<ArrayList, object>(this.session.GetRecipientList(), new DisplayText(text, count), 960, 933);
}
// Properties
public int GetRecipientCount(){
	int returnValue = 0;
	// Counted over the list fetched at call time, so it reflects every earlier add, remove and
	// clear.
	returnValue = Pop3Connection.CountItems<ArrayList>(this.session.GetRecipientList(), 219, '\u0097');
	return returnValue;
}

public string GetRecipientAddress(int index){
	string returnValue = null;
	// An element that is not a DisplayText throws InvalidCastException here, and this getter has
	// no catch to wrap it.
	DisplayText displayText = (DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, 'ƍ', 444);
	object temp_value = displayText.GetFragment();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetRecipientAddress(int index, string value){
	try {
		((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, 'ɍ', 636)).SetFragment(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetRecipientName(int index){
	string returnValue = null;
	// Returns null unless the element's GetValue() result is a string.
	object temp_value = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, 'ȸ', 521)).GetValue();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetRecipientName(int index, string value){
	try {
		((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, '͓', 866)).SetValue(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetRecipientEmail(int index){
	string returnValue = null;
	// Returns null unless the element's GetSeparator() result is a string. SetRecipientEmail
	// writes the same accessor through SetSeparator.
	object temp_value = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, 'Ƹ', 393)).GetSeparator();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetRecipientEmail(int index, string value){
	try {
		((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, '¨', 153)).SetSeparator(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetRecipientType(int index){
	int returnValue = 0;
	// Returns the element's GetCount(), the value SetRecipientType writes through SetCount.
	returnValue = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, '͗', 870)).GetCount();
	return returnValue;
}

public void SetRecipientType(int index, int value){
	try {
		((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipientList(), index, 'å', 212)).SetCount(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCustomHeader(){
	string returnValue = null;
	object temp_value = this.session.GetRecipients();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCustomHeader(string value){
	try {
		this.session.SendCommand(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetMessageId(){
	string returnValue = null;
	object temp_value = this.session.GetMessageText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetMessageId(string value){
	try {
		this.session.SetOtherHeaders(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetInReplyTo(){
	string returnValue = null;
	// Backed by the session's Password accessors, which SetInReplyTo also writes.
	object temp_value = this.session.GetPassword();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetInReplyTo(string value){
	try {
		this.session.SetPassword(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetDeliveryOption(){
	int returnValue = 0;
	// Reads the session's Priority accessor, while this class's GetPriority reads Importance. The
	// two priority-like settings are therefore stored separately.
	returnValue = this.session.GetPriority();
	return returnValue;
}

public string GetDeliveryOptionName(){
	string returnValue = null;
	try {
		// The table differs from GetPriorityName. Here 1 is NORMAL and 2 is URGENT, whereas the
		// priority table has 1 as HIGH and 2 as NORMAL.
		int temp_value = GetDeliveryOption();
		switch (temp_value) {
		case 0:
			returnValue = "UNSPECIFIED";
			break;
		case 1:
			returnValue = "NORMAL";
			break;
		case 2:
			returnValue = "URGENT";
			break;
		case 3:
			returnValue = "NON_URGENT";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 98, 2));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetDeliveryOption(int value){
	try {
		this.session.SetPriority(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetDeliveryOptionName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 261, 268);
		if (temp_value is string) {
			// NORMAL resolves to 1 here but to 2 in SetPriorityName, so the same name sets
			// different numbers in the two properties.
			if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "UNSPECIFIED", ':', '\u0007')) {
				SetDeliveryOption(0);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "NORMAL", '\u0099', '¤')) {
				SetDeliveryOption(1);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "URGENT", '̻', '̆')) {
				SetDeliveryOption(2);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "NON_URGENT", 'ĉ', 'Ĵ')) {
				SetDeliveryOption(3);
			} else {
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
		} else {
			throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetReferences(){
	string returnValue = null;
	// Backed by the session's DispositionTo accessors, which SetReferences writes and the
	// constructor seeds with an empty string.
	object temp_value = this.session.GetDispositionTo();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetReferences(string value){
	try {
		this.session.SetDispositionTo(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetLabel(){
	string returnValue = null;
	// Backed by the session's ReplyTo accessors, which SetLabel writes.
	object temp_value = this.session.GetReplyTo();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetLabel(string value){
	try {
		this.session.SetReplyTo(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetTag(){
	string returnValue = null;
	// Backed by the session's ToAddress accessors, which SetTag writes. Null is returned
	// unchanged.
	object temp_value = this.session.GetToAddress();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetTag(string value){
	try {
		this.session.SetToAddress(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetSecurityLevel(){
	int returnValue = 0;
	// The SecurityLevel members are the ones that use the session's Sensitivity accessors. Their
	// values follow the Sensitivity constants.
	returnValue = this.session.GetSensitivity();
	return returnValue;
}

public string GetSecurityLevelName(){
	string returnValue = null;
	try {
		// The switch covers 0 to 3. For example, 3 gives COMPANY_CONFIDENTIAL and 4 throws, which
		// is wrapped as MelmeTroException.
		int temp_value = GetSecurityLevel();
		switch (temp_value) {
		case 0:
			returnValue = "UNSPECIFIED";
			break;
		case 1:
			returnValue = "PERSONAL";
			break;
		case 2:
			returnValue = "PRIVATE";
			break;
		case 3:
			returnValue = "COMPANY_CONFIDENTIAL";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 383, 287));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetSecurityLevel(int value){
	try {
		this.session.SetSensitivity(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetSecurityLevelName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 146, 155);
		if (temp_value is string) {
			// Names are tested in constant order, and the first AreEqual match decides the value.
			// For example, PRIVATE calls SetSecurityLevel(2).
			if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "UNSPECIFIED", 'c', '^')) {
				SetSecurityLevel(0);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "PERSONAL", '˥', '˘')) {
				SetSecurityLevel(1);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "PRIVATE", '\u0084', '¹')) {
				SetSecurityLevel(2);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "COMPANY_CONFIDENTIAL", '͆', 'ͻ')) {
				SetSecurityLevel(3);
			} else {
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
		} else {
			throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Methods
public void ClearCertificate(){
	try {
		// Installs a newly constructed CertificateRecord as the trusted server certificate. Every
		// Certificate getter and loader below then acts on whatever GetTrustedServerCertificate()
		// returns.
		this.session.SetTrustedServerCertificate(new CertificateRecord());
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateFile(string path){
	try {
		// The path is handed to the record's string constructor. A ConnectionException from
		// building or installing the record is wrapped.
		this.session.SetTrustedServerCertificate(new CertificateRecord(path));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateData(byte[] data){
	try {
		// The byte[] cast on null picks the byte[] constructor. A bare null would be ambiguous
		// between that overload and the string overload used by SetCertificateFile.
		if (data == null) {
			this.session.SetTrustedServerCertificate(new CertificateRecord((byte[])null));
		} else {
			// A non-null array is passed through SinkBase.CloneObject, and the Array it returns is
			// cast back to byte[] before the record is built.
			this.session.SetTrustedServerCertificate(new CertificateRecord((byte[])SinkBase.CloneObject<Array>(data, 472, 'Ǖ')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateOptions(int storeType, string store, string password, string subject){
	try {
		// storeType is passed as given with no range check. GetCertificateKeyTypeName later names
		// values 0 to 17 only.
		this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateOptionsWithData(int storeType, string store, string password, byte[] data){
	try {
		if (data == null) {
			// The byte[] cast on null selects the data overload over the one ending in a subject
			// string, matching the argument types of the non-null branch.
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, (byte[])null));
		} else {
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, (byte[])SinkBase.CloneObject<Array>(data, 827, '̶')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateOptionsWithKey(int storeType, byte[] key, string password, string subject){
	try {
		// A null key takes the explicit byte[] null path, so CloneObject is only ever called on a
		// non-null array.
		if (key == null) {
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])null, password, subject));
		} else {
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 251, 'ö'), password, subject));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateOptionsWithKeyAndData(int storeType, byte[] key, string password, byte[] data){
	try {
		// The four branches cover each combination of null and non-null key and data. For example,
		// a key with null data sends the CloneObject result for the key and an explicit null for
		// the data.
		if (key == null) {
			if (data == null) {
				this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])null, password, (byte[])null));
			} else {
				this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])null, password, (byte[])SinkBase.CloneObject<Array>(data, 908, '\u0381')));
			}
		} else if (data == null) {
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 451, 'ǎ'), password, (byte[])null));
		} else {
			this.session.SetTrustedServerCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 451, 'ǎ'), password, (byte[])SinkBase.CloneObject<Array>(data, 908, '\u0381')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificateFileName(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetValidFromText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetCertificateBytes(){
	byte[] returnValue = null;
	// The Array is cast straight to byte[]. A null result gives null, but a result of another
	// array type would throw, whereas the client-certificate version tests the type first.
	Array temp_value = this.session.GetTrustedServerCertificate().GetExportData();
	returnValue = (byte[])temp_value;
	return returnValue;
}

public void SetCertificateBytes(byte[] data){
	try {
		if (data == null) {
			// The byte loaders call LoadFromData on the record currently held, changing it in
			// place rather than installing a new record as the Set...File and Set...Data methods
			// do.
			this.session.GetTrustedServerCertificate().LoadFromData(null);
		} else {
			this.session.GetTrustedServerCertificate().LoadFromData((byte[])SinkBase.CloneObject<Array>(data, 968, 'υ'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateSegment(byte[] data, int offset, int length){
	try {
		// There is no null branch here. data, offset and length go straight to
		// EncodingHelper.SliceBytes, and its result is what LoadFromData receives.
		this.session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateText(string text){
	try {
		// The text is turned into bytes by EncodingHelper.EncodeDefault first, so text and byte
		// input both end in the same LoadFromData call.
		this.session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificatePassword(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetValidToText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateThumbprint(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetEnhancedKeyUsage();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCertificatePassword(string value){
	try {
		this.session.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificateSubject(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetSshPublicKey();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateIssuer(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetSerialNumber();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateSerial(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetTextData();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public bool IsCertificateValid(){
	bool returnValue = false;
	returnValue = this.session.GetTrustedServerCertificate().HasPrivateKey();
	return returnValue;
}

public string GetCertificateAlias(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetKeyContainer();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateStore(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetCharData();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateKeyName(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetKeyAlgorithmName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCertificateKeyName(string value){
	try {
		this.session.GetTrustedServerCertificate().SetKeyAlgorithm(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetCertificateIndex(){
	int returnValue = 0;
	returnValue = this.session.GetTrustedServerCertificate().GetVersion();
	return returnValue;
}

public string GetCertificateCaption(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetFriendlyName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateOwner(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetSubjectSummary();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetCertificateKey(){
	byte[] returnValue = null;
	// Same direct byte[] cast as GetCertificateBytes, applied to the record's GetStoreBytes()
	// result.
	Array temp_value = this.session.GetTrustedServerCertificate().GetStoreBytes();
	returnValue = (byte[])temp_value;
	return returnValue;
}

public void SetCertificateKey(byte[] data){
	try {
		if (data == null) {
			this.session.GetTrustedServerCertificate().SetStoreData(null);
		} else {
			// Mirrors SetCertificateBytes but writes through SetStoreData, the accessor
			// GetCertificateKey reads back through GetStoreBytes.
			this.session.GetTrustedServerCertificate().SetStoreData((byte[])SinkBase.CloneObject<Array>(data, 235, 'æ'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateKeyRange(byte[] data, int offset, int length){
	try {
		// Same slicing path as SetCertificateSegment, with the result going to SetStoreData
		// instead of LoadFromData.
		this.session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateKeyText(string text){
	try {
		this.session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificateComment(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetDotNetLabelText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCertificateComment(string value){
	try {
		this.session.GetTrustedServerCertificate().SetStorePath(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetCertificateKeyType(){
	int returnValue = 0;
	// The raw store type of the current record, with no range check here.
	returnValue = this.session.GetTrustedServerCertificate().GetStoreType();
	return returnValue;
}

/// <summary>
/// Valid values are 0 to 17, for example 2 gives "PFXFILE". Any other value throws
/// MelmeTroException. The two copies below use the same table.
/// </summary>
public string GetCertificateKeyTypeName(){
	string returnValue = null;
	try {
		int temp_value = this.GetCertificateKeyType();
		switch (temp_value) {
		case 0:
			returnValue = "USER";
			break;
		case 1:
			returnValue = "MACHINE";
			break;
		case 2:
			returnValue = "PFXFILE";
			break;
		case 3:
			returnValue = "PFXBLOB";
			break;
		case 4:
			returnValue = "JKSFILE";
			break;
		case 5:
			returnValue = "JKSBLOB";
			break;
		case 6:
			returnValue = "PEMKEY_FILE";
			break;
		case 7:
			returnValue = "PEMKEY_BLOB";
			break;
		case 8:
			returnValue = "PUBLIC_KEY_FILE";
			break;
		case 9:
			returnValue = "PUBLIC_KEY_BLOB";
			break;
		case 10:
			returnValue = "SSHPUBLIC_KEY_BLOB";
			break;
		case 11:
			returnValue = "P7BFILE";
			break;
		case 12:
			returnValue = "P7BBLOB";
			break;
		case 13:
			returnValue = "SSHPUBLIC_KEY_FILE";
			break;
		case 14:
			returnValue = "PPKFILE";
			break;
		case 15:
			returnValue = "PPKBLOB";
			break;
		case 16:
			returnValue = "XMLFILE";
			break;
		case 17:
			returnValue = "XMLBLOB";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 93, 61));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetCertificateKeyType(int value){
	try {
		this.session.GetTrustedServerCertificate().SetStoreType(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetCertificateKeyTypeName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		// Like the auth setter, this trims the input, rejects null first and looks the name up in
		// a case-sensitive static table.
		object temp_value = EnumParser.TrimText<string>(value, 121, 112);
		if (temp_value is string) {
			// LookupTable229 serves only this property. The client-certificate and host key-type
			// setters each build their own identical table on first use.
			if (LookupTables.LookupTable229 == null) {
				Dictionary<string, int> wmp_hash = new Dictionary<string, int>(18);
				wmp_hash.Add("USER", 0);
				wmp_hash.Add("MACHINE", 1);
				wmp_hash.Add("PFXFILE", 2);
				wmp_hash.Add("PFXBLOB", 3);
				wmp_hash.Add("JKSFILE", 4);
				wmp_hash.Add("JKSBLOB", 5);
				wmp_hash.Add("PEMKEY_FILE", 6);
				wmp_hash.Add("PEMKEY_BLOB", 7);
				wmp_hash.Add("PUBLIC_KEY_FILE", 8);
				wmp_hash.Add("PUBLIC_KEY_BLOB", 9);
				wmp_hash.Add("SSHPUBLIC_KEY_BLOB", 10);
				wmp_hash.Add("P7BFILE", 11);
				wmp_hash.Add("P7BBLOB", 12);
				wmp_hash.Add("SSHPUBLIC_KEY_FILE", 13);
				wmp_hash.Add("PPKFILE", 14);
				wmp_hash.Add("PPKBLOB", 15);
				wmp_hash.Add("XMLFILE", 16);
				wmp_hash.Add("XMLBLOB", 17);
				LookupTables.LookupTable229 = wmp_hash;
			}
			if (LookupTables.LookupTable229.TryGetValue((string)temp_value, out var temp_hash_value)) {
				// Here the table value equals the code passed on, so JKSBLOB looks up 5 and calls
				// SetCertificateKeyType(5). The switch exists only to make that call for each of
				// the 18 entries.
				switch (temp_hash_value) {
				case 0:
					SetCertificateKeyType(0);
					break;
				case 1:
					SetCertificateKeyType(1);
					break;
				case 2:
					SetCertificateKeyType(2);
					break;
				case 3:
					SetCertificateKeyType(3);
					break;
				case 4:
					SetCertificateKeyType(4);
					break;
				case 5:
					SetCertificateKeyType(5);
					break;
				case 6:
					SetCertificateKeyType(6);
					break;
				case 7:
					SetCertificateKeyType(7);
					break;
				case 8:
					SetCertificateKeyType(8);
					break;
				case 9:
					SetCertificateKeyType(9);
					break;
				case 10:
					SetCertificateKeyType(10);
					break;
				case 11:
					SetCertificateKeyType(11);
					break;
				case 12:
					SetCertificateKeyType(12);
					break;
				case 13:
					SetCertificateKeyType(13);
					break;
				case 14:
					SetCertificateKeyType(14);
					break;
				case 15:
					SetCertificateKeyType(15);
					break;
				case 16:
					SetCertificateKeyType(16);
					break;
				case 17:
					SetCertificateKeyType(17);
					break;
				}
				return;
			}
		}
		// Reached for a name not in the table, or when TrimText returns a non-string. The message
		// quotes the untrimmed value.
		throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'C', 'H'));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
}

public string GetCertificateDescription(){
	string returnValue = null;
	// Reads GetSubjectName from the current record. SetCertificateDescription instead calls
	// LoadBySubject on it with the given value.
	object temp_value = this.session.GetTrustedServerCertificate().GetSubjectName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCertificateDescription(string value){
	try {
		this.session.GetTrustedServerCertificate().LoadBySubject(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificateFingerprint(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetSubjectAltNameText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateAuthority(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetThumbprintText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateUsage(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetIssuerText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetCertificateStoreName(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetKeyUsageText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetCertificateStoreName(string value){
	try {
		this.session.GetTrustedServerCertificate().SetKeyUsageText(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetCertificateFlags(){
	int returnValue = 0;
	// The key-usage flags are returned as a raw int. SetCertificateFlags forwards any int to
	// SetKeyUsageFlags.
	returnValue = this.session.GetTrustedServerCertificate().GetKeyUsageFlags();
	return returnValue;
}

public void SetCertificateFlags(int value){
	try {
		this.session.GetTrustedServerCertificate().SetKeyUsageFlags(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetCertificateNote(){
	string returnValue = null;
	object temp_value = this.session.GetTrustedServerCertificate().GetPrivateKeyName();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

/// <summary>
/// Same pattern as the SetTrustedServerCertificate group above, but the records are handed to SetSslClientCertificate and read back through GetSslClientCertificate().
/// </summary>
public void ClearKeyCertificate(){
	try {
		this.session.SetSslClientCertificate(new CertificateRecord());
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateFile(string path){
	try {
		this.session.SetSslClientCertificate(new CertificateRecord(path));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateData(byte[] data){
	try {
		if (data == null) {
			// Same overload choice as SetCertificateData. Here the record becomes the SSL client
			// certificate instead of the trusted server certificate.
			this.session.SetSslClientCertificate(new CertificateRecord((byte[])null));
		} else {
			this.session.SetSslClientCertificate(new CertificateRecord((byte[])SinkBase.CloneObject<Array>(data, 775, '̊')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateOptions(int storeType, string store, string password, string subject){
	try {
		this.session.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateOptionsWithData(int storeType, string store, string password, byte[] data){
	try {
		if (data == null) {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, store, password, (byte[])null));
		} else {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, store, password, (byte[])SinkBase.CloneObject<Array>(data, 870, 'ͫ')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateOptionsWithKey(int storeType, byte[] key, string password, string subject){
	try {
		if (key == null) {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])null, password, subject));
		} else {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 973, 'π'), password, subject));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateOptionsWithKeyAndData(int storeType, byte[] key, string password, byte[] data){
	try {
		// The same four null combinations as the server-certificate version, each handing a new
		// record to SetSslClientCertificate.
		if (key == null) {
			if (data == null) {
				this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])null, password, (byte[])null));
			} else {
				this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])null, password, (byte[])SinkBase.CloneObject<Array>(data, 483, 'Ǯ')));
			}
		} else if (data == null) {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 190, '³'), password, (byte[])null));
		} else {
			this.session.SetSslClientCertificate(new CertificateRecord(storeType, (byte[])SinkBase.CloneObject<Array>(key, 190, '³'), password, (byte[])SinkBase.CloneObject<Array>(data, 483, 'Ǯ')));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateFileName(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetValidFromText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetKeyCertificateBytes(){
	byte[] returnValue = null;
	Array temp_value = this.session.GetSslClientCertificate().GetExportData();
	// The type test means a null or non-byte[] Array yields null instead of an exception.
	if (temp_value is byte[]) {
		returnValue = (byte[])temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateBytes(byte[] data){
	try {
		if (data == null) {
			this.session.GetSslClientCertificate().LoadFromData(null);
		} else {
			// Loads into the client record currently held. Null skips CloneObject and goes to
			// LoadFromData as null.
			this.session.GetSslClientCertificate().LoadFromData((byte[])SinkBase.CloneObject<Array>(data, 31, '\u0012'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateSegment(byte[] data, int offset, int length){
	try {
		// Same as the server-certificate segment loader, applied to GetSslClientCertificate().
		this.session.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateText(string text){
	try {
		this.session.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificatePassword(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetValidToText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateThumbprint(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetEnhancedKeyUsage();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificatePassword(string value){
	try {
		this.session.GetSslClientCertificate().SetEnhancedKeyUsage(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateSubject(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetSshPublicKey();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateIssuer(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetSerialNumber();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateSerial(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetTextData();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public bool IsKeyCertificateValid(){
	bool returnValue = false;
	returnValue = this.session.GetSslClientCertificate().HasPrivateKey();
	return returnValue;
}

public string GetKeyCertificateAlias(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetKeyContainer();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateStore(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetCharData();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateKeyName(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetKeyAlgorithmName();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateKeyName(string value){
	try {
		this.session.GetSslClientCertificate().SetKeyAlgorithm(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateIndex(){
	int returnValue = 0;
	returnValue = this.session.GetSslClientCertificate().GetVersion();
	return returnValue;
}

public string GetKeyCertificateCaption(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetFriendlyName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateOwner(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetSubjectSummary();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetKeyCertificateKey(){
	byte[] returnValue = null;
	Array temp_value = this.session.GetSslClientCertificate().GetStoreBytes();
	// The type test makes this return null rather than throw when the store bytes are not a
	// byte[].
	if (temp_value is byte[]) {
		returnValue = (byte[])temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateKey(byte[] data){
	try {
		if (data == null) {
			this.session.GetSslClientCertificate().SetStoreData(null);
		} else {
			this.session.GetSslClientCertificate().SetStoreData((byte[])SinkBase.CloneObject<Array>(data, 816, '̽'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateKeyRange(byte[] data, int offset, int length){
	try {
		this.session.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateKeyText(string text){
	try {
		this.session.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateComment(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetDotNetLabelText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateComment(string value){
	try {
		this.session.GetSslClientCertificate().SetStorePath(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateKeyType(){
	int returnValue = 0;
	returnValue = this.session.GetSslClientCertificate().GetStoreType();
	return returnValue;
}

public string GetKeyCertificateKeyTypeName(){
	string returnValue = null;
	try {
		// Same 18-entry table as GetCertificateKeyTypeName. A change to it must be repeated in the
		// other two switch copies and in all three lookup tables.
		int temp_value = this.GetKeyCertificateKeyType();
		switch (temp_value) {
		case 0:
			returnValue = "USER";
			break;
		case 1:
			returnValue = "MACHINE";
			break;
		case 2:
			returnValue = "PFXFILE";
			break;
		case 3:
			returnValue = "PFXBLOB";
			break;
		case 4:
			returnValue = "JKSFILE";
			break;
		case 5:
			returnValue = "JKSBLOB";
			break;
		case 6:
			returnValue = "PEMKEY_FILE";
			break;
		case 7:
			returnValue = "PEMKEY_BLOB";
			break;
		case 8:
			returnValue = "PUBLIC_KEY_FILE";
			break;
		case 9:
			returnValue = "PUBLIC_KEY_BLOB";
			break;
		case 10:
			returnValue = "SSHPUBLIC_KEY_BLOB";
			break;
		case 11:
			returnValue = "P7BFILE";
			break;
		case 12:
			returnValue = "P7BBLOB";
			break;
		case 13:
			returnValue = "SSHPUBLIC_KEY_FILE";
			break;
		case 14:
			returnValue = "PPKFILE";
			break;
		case 15:
			returnValue = "PPKBLOB";
			break;
		case 16:
			returnValue = "XMLFILE";
			break;
		case 17:
			returnValue = "XMLBLOB";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 337, 305));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetKeyCertificateKeyType(int value){
	try {
		this.session.GetSslClientCertificate().SetStoreType(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateKeyTypeName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 495, 486);
		if (temp_value is string) {
			// LookupTable230 is separate from the tables used by the server and host certificates,
			// though its contents are the same.
			if (LookupTables.LookupTable230 == null) {
				Dictionary<string, int> wmp_hash = new Dictionary<string, int>(18);
				wmp_hash.Add("USER", 0);
				wmp_hash.Add("MACHINE", 1);
				wmp_hash.Add("PFXFILE", 2);
				wmp_hash.Add("PFXBLOB", 3);
				wmp_hash.Add("JKSFILE", 4);
				wmp_hash.Add("JKSBLOB", 5);
				wmp_hash.Add("PEMKEY_FILE", 6);
				wmp_hash.Add("PEMKEY_BLOB", 7);
				wmp_hash.Add("PUBLIC_KEY_FILE", 8);
				wmp_hash.Add("PUBLIC_KEY_BLOB", 9);
				wmp_hash.Add("SSHPUBLIC_KEY_BLOB", 10);
				wmp_hash.Add("P7BFILE", 11);
				wmp_hash.Add("P7BBLOB", 12);
				wmp_hash.Add("SSHPUBLIC_KEY_FILE", 13);
				wmp_hash.Add("PPKFILE", 14);
				wmp_hash.Add("PPKBLOB", 15);
				wmp_hash.Add("XMLFILE", 16);
				wmp_hash.Add("XMLBLOB", 17);
				LookupTables.LookupTable230 = wmp_hash;
			}
			if (LookupTables.LookupTable230.TryGetValue((string)temp_value, out var temp_hash_value)) {
				// The table value is the code itself. For example, PPKBLOB finds 15 and calls
				// SetKeyCertificateKeyType(15).
				switch (temp_hash_value) {
				case 0:
					SetKeyCertificateKeyType(0);
					break;
				case 1:
					SetKeyCertificateKeyType(1);
					break;
				case 2:
					SetKeyCertificateKeyType(2);
					break;
				case 3:
					SetKeyCertificateKeyType(3);
					break;
				case 4:
					SetKeyCertificateKeyType(4);
					break;
				case 5:
					SetKeyCertificateKeyType(5);
					break;
				case 6:
					SetKeyCertificateKeyType(6);
					break;
				case 7:
					SetKeyCertificateKeyType(7);
					break;
				case 8:
					SetKeyCertificateKeyType(8);
					break;
				case 9:
					SetKeyCertificateKeyType(9);
					break;
				case 10:
					SetKeyCertificateKeyType(10);
					break;
				case 11:
					SetKeyCertificateKeyType(11);
					break;
				case 12:
					SetKeyCertificateKeyType(12);
					break;
				case 13:
					SetKeyCertificateKeyType(13);
					break;
				case 14:
					SetKeyCertificateKeyType(14);
					break;
				case 15:
					SetKeyCertificateKeyType(15);
					break;
				case 16:
					SetKeyCertificateKeyType(16);
					break;
				case 17:
					SetKeyCertificateKeyType(17);
					break;
				}
				return;
			}
		}
		// Thrown for an unknown or non-string trimmed value and wrapped by the catch below.
		throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ŋ', 'Ł'));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
}

public string GetKeyCertificateDescription(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetSubjectName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateDescription(string value){
	try {
		this.session.GetSslClientCertificate().LoadBySubject(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateFingerprint(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetSubjectAltNameText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateAuthority(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetThumbprintText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateUsage(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetIssuerText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateStoreName(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetKeyUsageText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateStoreName(string value){
	try {
		this.session.GetSslClientCertificate().SetKeyUsageText(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateFlags(){
	int returnValue = 0;
	returnValue = this.session.GetSslClientCertificate().GetKeyUsageFlags();
	return returnValue;
}

public void SetKeyCertificateFlags(int value){
	try {
		this.session.GetSslClientCertificate().SetKeyUsageFlags(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateNote(){
	string returnValue = null;
	object temp_value = this.session.GetSslClientCertificate().GetPrivateKeyName();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

/// <summary>
/// All KeyCertificateHost* members read and write the object that GetPeerCertificate() returns. No replace method
/// is shown for it, so these members change that object in place.
/// </summary>
public string GetKeyCertificateHost(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetValidFromText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetKeyCertificateHostBytes(){
	byte[] returnValue = null;
	// Held as object before the type test. A result that is not a byte[] returns null.
	object temp_value = this.session.GetPeerCertificate().GetExportData();
	if (temp_value is byte[]) {
		returnValue = (byte[])temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostBytes(byte[] data){
	try {
		if (data == null) {
			this.session.GetPeerCertificate().LoadFromData(null);
		} else {
			// Loads into the record GetPeerCertificate() returns. Null goes straight through
			// without CloneObject.
			this.session.GetPeerCertificate().LoadFromData((byte[])SinkBase.CloneObject<Array>(data, 825, '̴'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateHostSegment(byte[] data, int offset, int length){
	try {
		// The same slicing path as the other segment loaders, applied to the peer record.
		this.session.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateHostText(string text){
	try {
		this.session.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateHostPassword(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetValidToText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostThumbprint(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetEnhancedKeyUsage();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostPassword(string value){
	try {
		this.session.GetPeerCertificate().SetEnhancedKeyUsage(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateHostSubject(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetSshPublicKey();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostIssuer(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetSerialNumber();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostSerial(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetTextData();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public bool IsKeyCertificateHostValid(){
	bool returnValue = false;
	returnValue = this.session.GetPeerCertificate().HasPrivateKey();
	return returnValue;
}

public string GetKeyCertificateHostAlias(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetKeyContainer();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostStore(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetCharData();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostKeyName(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetKeyAlgorithmName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostKeyName(string value){
	try {
		this.session.GetPeerCertificate().SetKeyAlgorithm(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateHostIndex(){
	int returnValue = 0;
	returnValue = this.session.GetPeerCertificate().GetVersion();
	return returnValue;
}

public string GetKeyCertificateHostCaption(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetFriendlyName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostOwner(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetSubjectSummary();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public byte[] GetKeyCertificateHostKey(){
	byte[] returnValue = null;
	Array temp_value = this.session.GetPeerCertificate().GetStoreBytes();
	// A direct byte[] cast with no type test, like GetCertificateKey.
	returnValue = (byte[])temp_value;
	return returnValue;
}

public void SetKeyCertificateHostKey(byte[] data){
	try {
		if (data == null) {
			this.session.GetPeerCertificate().SetStoreData(null);
		} else {
			// Writes the store bytes of the peer record. Null bypasses CloneObject.
			this.session.GetPeerCertificate().SetStoreData((byte[])SinkBase.CloneObject<Array>(data, 264, 'ą'));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateHostKeyRange(byte[] data, int offset, int length){
	try {
		this.session.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateHostKeyText(string text){
	try {
		this.session.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateHostComment(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetDotNetLabelText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostComment(string value){
	try {
		this.session.GetPeerCertificate().SetStorePath(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateHostKeyType(){
	int returnValue = 0;
	returnValue = this.session.GetPeerCertificate().GetStoreType();
	return returnValue;
}

public string GetKeyCertificateHostKeyTypeName(){
	string returnValue = null;
	try {
		// Uses the same 0 to 17 table as the other two key-type name getters. For example, 13
		// gives SSHPUBLIC_KEY_FILE.
		int temp_value = this.GetKeyCertificateHostKeyType();
		switch (temp_value) {
		case 0:
			returnValue = "USER";
			break;
		case 1:
			returnValue = "MACHINE";
			break;
		case 2:
			returnValue = "PFXFILE";
			break;
		case 3:
			returnValue = "PFXBLOB";
			break;
		case 4:
			returnValue = "JKSFILE";
			break;
		case 5:
			returnValue = "JKSBLOB";
			break;
		case 6:
			returnValue = "PEMKEY_FILE";
			break;
		case 7:
			returnValue = "PEMKEY_BLOB";
			break;
		case 8:
			returnValue = "PUBLIC_KEY_FILE";
			break;
		case 9:
			returnValue = "PUBLIC_KEY_BLOB";
			break;
		case 10:
			returnValue = "SSHPUBLIC_KEY_BLOB";
			break;
		case 11:
			returnValue = "P7BFILE";
			break;
		case 12:
			returnValue = "P7BBLOB";
			break;
		case 13:
			returnValue = "SSHPUBLIC_KEY_FILE";
			break;
		case 14:
			returnValue = "PPKFILE";
			break;
		case 15:
			returnValue = "PPKBLOB";
			break;
		case 16:
			returnValue = "XMLFILE";
			break;
		case 17:
			returnValue = "XMLBLOB";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 40, 72));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetKeyCertificateHostKeyType(int value){
	try {
		this.session.GetPeerCertificate().SetStoreType(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetKeyCertificateHostKeyTypeName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 606, 599);
		if (temp_value is string) {
			// LookupTable231 is the host property's own copy of the 18-name table, built once on
			// first use.
			if (LookupTables.LookupTable231 == null) {
				Dictionary<string, int> wmp_hash = new Dictionary<string, int>(18);
				wmp_hash.Add("USER", 0);
				wmp_hash.Add("MACHINE", 1);
				wmp_hash.Add("PFXFILE", 2);
				wmp_hash.Add("PFXBLOB", 3);
				wmp_hash.Add("JKSFILE", 4);
				wmp_hash.Add("JKSBLOB", 5);
				wmp_hash.Add("PEMKEY_FILE", 6);
				wmp_hash.Add("PEMKEY_BLOB", 7);
				wmp_hash.Add("PUBLIC_KEY_FILE", 8);
				wmp_hash.Add("PUBLIC_KEY_BLOB", 9);
				wmp_hash.Add("SSHPUBLIC_KEY_BLOB", 10);
				wmp_hash.Add("P7BFILE", 11);
				wmp_hash.Add("P7BBLOB", 12);
				wmp_hash.Add("SSHPUBLIC_KEY_FILE", 13);
				wmp_hash.Add("PPKFILE", 14);
				wmp_hash.Add("PPKBLOB", 15);
				wmp_hash.Add("XMLFILE", 16);
				wmp_hash.Add("XMLBLOB", 17);
				LookupTables.LookupTable231 = wmp_hash;
			}
			if (LookupTables.LookupTable231.TryGetValue((string)temp_value, out var temp_hash_value)) {
				// The value found is passed on unchanged. For example, MACHINE finds 1 and calls
				// SetKeyCertificateHostKeyType(1).
				switch (temp_hash_value) {
				case 0:
					SetKeyCertificateHostKeyType(0);
					break;
				case 1:
					SetKeyCertificateHostKeyType(1);
					break;
				case 2:
					SetKeyCertificateHostKeyType(2);
					break;
				case 3:
					SetKeyCertificateHostKeyType(3);
					break;
				case 4:
					SetKeyCertificateHostKeyType(4);
					break;
				case 5:
					SetKeyCertificateHostKeyType(5);
					break;
				case 6:
					SetKeyCertificateHostKeyType(6);
					break;
				case 7:
					SetKeyCertificateHostKeyType(7);
					break;
				case 8:
					SetKeyCertificateHostKeyType(8);
					break;
				case 9:
					SetKeyCertificateHostKeyType(9);
					break;
				case 10:
					SetKeyCertificateHostKeyType(10);
					break;
				case 11:
					SetKeyCertificateHostKeyType(11);
					break;
				case 12:
					SetKeyCertificateHostKeyType(12);
					break;
				case 13:
					SetKeyCertificateHostKeyType(13);
					break;
				case 14:
					SetKeyCertificateHostKeyType(14);
					break;
				case 15:
					SetKeyCertificateHostKeyType(15);
					break;
				case 16:
					SetKeyCertificateHostKeyType(16);
					break;
				case 17:
					SetKeyCertificateHostKeyType(17);
					break;
				}
				return;
			}
		}
		throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ξ', 'ε'));
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
}

public string GetKeyCertificateHostDescription(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetSubjectName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostDescription(string value){
	try {
		this.session.GetPeerCertificate().LoadBySubject(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateHostFingerprint(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetSubjectAltNameText();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostAuthority(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetThumbprintText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostUsage(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetIssuerText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public string GetKeyCertificateHostStoreName(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetKeyUsageText();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetKeyCertificateHostStoreName(string value){
	try {
		this.session.GetPeerCertificate().SetKeyUsageText(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetKeyCertificateHostFlags(){
	int returnValue = 0;
	returnValue = this.session.GetPeerCertificate().GetKeyUsageFlags();
	return returnValue;
}

public void SetKeyCertificateHostFlags(int value){
	try {
		this.session.GetPeerCertificate().SetKeyUsageFlags(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetKeyCertificateHostNote(){
	string returnValue = null;
	object temp_value = this.session.GetPeerCertificate().GetPrivateKeyName();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public int GetHostKeyPolicy(){
	int returnValue = 0;
	// Reads the session's StartMode number. The names are 0 AUTOMATIC, 1 IMPLICIT, 2 EXPLICIT and
	// 3 NONE.
	returnValue = this.session.GetStartMode();
	return returnValue;
}

public string GetHostKeyPolicyName(){
	string returnValue = null;
	try {
		int temp_value = this.GetHostKeyPolicy();
		switch (temp_value) {
		case 0:
			returnValue = "AUTOMATIC";
			break;
		case 1:
			returnValue = "IMPLICIT";
			break;
		case 2:
			returnValue = "EXPLICIT";
			break;
		case 3:
			returnValue = "NONE";
			break;
		default:
			throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)temp_value, "' is invalid.", 663, 759));
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void SetHostKeyPolicy(int value){
	// The session is cast to ProxyClient for this call, the same call the constructor makes with
	// 0. If the session is not a ProxyClient, the InvalidCastException is not wrapped.
	try {
		((ProxyClient)this.session).GetRecipient(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SetHostKeyPolicyName(string value){
	try {
		if (value == null) {
			throw new ConnectionException("The Enum string value can't be null.");
		}
		object temp_value = EnumParser.TrimText<string>(value, 325, 332);
		if (temp_value is string) {
			// AUTOMATIC is tested first and NONE last. For example, EXPLICIT fails the first two
			// tests and calls SetHostKeyPolicy(2).
			if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "AUTOMATIC", '\u009A', '§')) {
				SetHostKeyPolicy(0);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "IMPLICIT", 'ʣ', 'ʞ')) {
				SetHostKeyPolicy(1);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "EXPLICIT", 'ɺ', 'ɇ')) {
				SetHostKeyPolicy(2);
			} else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)temp_value, "NONE", 'ϻ', 'φ')) {
				SetHostKeyPolicy(3);
			} else {
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
		} else {
			throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
		}
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetHostKeyFile(){
	string returnValue = null;
	// Backed by the session's Subject accessors, which SetHostKeyFile writes and the constructor
	// seeds with an empty string. Null is returned unchanged.
	object temp_value = this.session.GetSubject();
	if ((temp_value is string) || (temp_value == null)) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetHostKeyFile(string value){
	try {
		this.session.SetSubject(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public int GetTimeout(){
	int returnValue = 0;
	// Reads GetTimeoutSeconds, while SetTimeout writes through session.SetTimeout. The
	// constructor's starting value of 60 goes through that same session call.
	returnValue = this.session.GetTimeoutSeconds();
	return returnValue;
}

public void SetTimeout(int value){
	try {
		this.session.SetTimeout(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string GetLogFile(){
	string returnValue = null;
	// Backed by the session's AuthUser accessors, which SetLogFile also writes.
	object temp_value = this.session.GetAuthUser();
	if (temp_value is string) {
		returnValue = (string)temp_value;
	}
	return returnValue;
}

public void SetLogFile(string value){
	try {
		this.session.SetAuthUser(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Public Methods
public void SetLogPath(string value){
	try {
		// Passes the string to session.WriteString. Nothing is stored in this class.
		this.session.WriteString(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string ReadLogEntry(string name){
	string returnValue = null;
	try {
		// The session result is cast to string. A non-string value throws InvalidCastException,
		// which this catch does not wrap, while null comes back as null.
		returnValue = (string)session.GetConfigValue(name);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void ConnectSession(){
	// Connect, Disconnect and ResetSession are reached through a cast to SmtpSession, so the
	// session object must also be an SmtpSession. A failed cast is not wrapped.
	try {
		((SmtpSession)this.session).Connect();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Methods
public void DisconnectSession(){
	try {
		((SmtpSession)this.session).Disconnect();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SendMessage(){
	try {
		// Calls the session's WaitShort and reports failure only as MelmeTroException. Nothing is
		// returned.
		this.session.WaitShort();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void DisposeSession(){
	try {
		// Calls Abort2 but leaves the session field set, unlike Dispose, so the other members
		// still reach the same session afterwards.
		this.session.Abort2();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Public Methods
public void SendToRecipient(string value){
	try {
		// Passes the value to session.SendQueuedFiles. Only a ConnectionException is wrapped.
		this.session.SendQueuedFiles(value);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public string ReceiveFromServer(string name){
	string returnValue = null;
	try {
		// Uses as string, so a non-string result becomes null instead of throwing, unlike the hard
		// cast in ReadLogEntry.
		returnValue = this.session.SetLocalFilePath(name) as string;
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return returnValue;
}

public void CloseSession(){
	// Goes through the SmtpSession cast like ConnectSession. ResetSession in this class calls Quit
	// directly on the session instead.
	try {
		((SmtpSession)this.session).ResetSession();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void ResetSession(){
	try {
		this.session.Quit();
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

public void SendStream(Stream stream){
	try {
		// The same StreamWrapper cast rule as the attachment stream members. A non-StreamWrapper
		// stream throws InvalidCastException, which is not wrapped.
		this.session.SetBodyStream((StreamWrapper)stream);
	} catch (ConnectionException exception) {
		throw new MelmeTroException(exception);
	}
	return;
}

// Callback events
public virtual void OnMessage(string name, int code, string text){
	// Every callback follows this shape: with no sink, the event is dropped and nothing is
	// returned to the session.
	if (this.listener != null) {
		this.listener.OnEventNamed(name, code, text);
	}
	return;
}

public virtual void OnCode(int code){
	if (this.listener != null) {
		// OnCode forwards to OnEventCount, while OnCount further down forwards to OnEventIndex.
		// The sink method names do not follow the callback names, so check this mapping before
		// rerouting an event.
		this.listener.OnEventCount(code);
	}
	return;
}

public virtual void OnPair(int code, string text){
	if (this.listener != null) {
		// OnPair forwards to OnEventValue, and OnValue below forwards to OnEventLabel. Both pass
		// the code and text unchanged.
		this.listener.OnEventValue(code, text);
	}
	return;
}

public virtual void OnValue(int code, string text){
	if (this.listener != null) {
		this.listener.OnEventLabel(code, text);
	}
	return;
}

public virtual void RaiseDataEvent(byte[] data, string first, string second, string third, bool[] flags){
	if (this.listener != null) {
		// The flags array is passed on as the same array object, so a sink that writes into it
		// changes the array the caller supplied.
		this.listener.OnEventFlags(data, first, second, third, flags);
	}
	return;
}

public virtual void RaiseMessageEvent(string text){
	if (this.listener != null) {
		this.listener.OnEventText(text);
	}
	return;
}

public virtual void OnCount(int count){
	if (this.listener != null) {
		this.listener.OnEventIndex(count);
	}
	return;
}

public virtual void OnTransfer(int code, long position, int length){
	if (this.listener != null) {
		// The position is a long and the length an int, both forwarded unchanged to OnEventRange.
		this.listener.OnEventRange(code, position, length);
	}
	return;
}


	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
	{
		// Forwards all five arguments unchanged and in order to the virtual RaiseDataEvent, so an
		// override of RaiseDataEvent also sees these calls before the listener does.
		RaiseDataEvent(certificate, subject, issuer, status, accept);
	}

	void IClientSession.uN(string message)
	{
		// Forwards to the virtual RaiseMessageEvent, which passes the text to the sink's
		// OnEventText when a sink is set.
		RaiseMessageEvent(message);
	}
}
}
