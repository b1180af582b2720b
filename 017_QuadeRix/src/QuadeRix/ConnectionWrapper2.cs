/*
 * Adapts one EventAdapter client to a flat set of get/set and command members, and relays the
 * client's callbacks to a listener that can be replaced. Both pieces of shared state sit in the
 * _session pair: the property and command members call into First, and the on* handlers read
 * Second. The constructor must run first, because it stores the listener, builds the client around
 * this object and writes its defaults. Enum-valued settings come in pairs: a *Code member moves
 * the raw int, and a string member translates names through a private enum. After Dispose clears
 * First, any member that calls through it throws NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro.PortOps;

namespace QuadeRix
{

/// <summary>
/// Wraps one EventAdapter client (held in _session.First) and exposes its settings as get/set
/// pairs. It forwards the client's callbacks to an optional IMessageQueueEvents listener (held in
/// _session.Second). Most setters catch ConnectionException and rethrow it wrapped in
/// MelmeTroException. Most getters call the client directly, so whatever they throw reaches the
/// caller unwrapped.
/// </summary>
internal class ConnectionWrapper2 : ConnectionBase4, IConnectionWriter, IClientSession, IDisposable
{
	/// <summary>
	/// Store-type codes 0 to 17, shared by the three certificate slots. The store-type getters cast
	/// a raw code to this enum and switch on it. The three lookup tables further down map each name
	/// to the same number as its member here. For example, "PPKFILE" stores 14, and reading 14
	/// gives "PPKFILE" back. Adding a member means changing the enum, all three tables and all
	/// three switches together, or the name and code views drift apart.
	/// </summary>
	private enum SSHAuthModes
		{
		USER = 0,
		MACHINE = 1,
		PFXFILE = 2,
		PFXBLOB = 3,
		JKSFILE = 4,
		JKSBLOB = 5,
		PEMKEY_FILE = 6,
		PEMKEY_BLOB = 7,
		PUBLIC_KEY_FILE = 8,
		PUBLIC_KEY_BLOB = 9,
		SSHPUBLIC_KEY_BLOB = 10,
		P7BFILE = 11,
		P7BBLOB = 12,
		SSHPUBLIC_KEY_FILE = 13,
		PPKFILE = 14,
		PPKBLOB = 15,
		XMLFILE = 16,
		XMLBLOB = 17,
		}
	/// <summary>
	/// Codes 0 to 6, used by the request and proxy authentication-scheme pairs. The request pair
	/// handles every member. The proxy getter and the proxy lookup table stop at Negotiate (5), so
	/// a proxy code of 6 is rejected when read by name and cannot be set by name.
	/// </summary>
	private enum AuthSchemes
		{
		Basic = 0,
		Digest = 1,
		Proprietary = 2,
		None = 3,
		Ntlm = 4,
		Negotiate = 5,
		OAuth = 6,
		}
	/// <summary>
	/// Codes 0 to 2 for the feed rights, subtitle and title content types. The three setters
	/// compare against these names directly with AreEqual instead of a lookup table, so TEXT, HTML
	/// and XHTML are spelled out again in each of them.
	/// </summary>
	private enum SSHFileTypes
		{
		TEXT = 0,
		HTML = 1,
		XHTML = 2,
		}
	/// <summary>
	/// Codes 0 to 3 for the firewall type pair. Any code of 4 or more, or any negative code, read
	/// from the client makes getFirewallType end in MelmeTroException.
	/// </summary>
	private enum FirewallType
		{
		NONE = 0,
		TUNNEL = 1,
		SOCKS4 = 2,
		SOCKS5 = 3,
		}
	/// <summary>
	/// Codes 0 to 3 for the proxy use mode. TUNNEL is 3 here but 1 in FirewallType, so the same
	/// name maps to different numbers in the two pairs.
	/// </summary>
	private enum UseProxy
		{
		AUTOMATIC = 0,
		ALWAYS = 1,
		NEVER = 2,
		TUNNEL = 3,
		}
	/// <summary>
	/// Codes 0 to 2, read by both association multiplicity getters. No member of this class writes
	/// a multiplicity.
	/// </summary>
	private enum Extra
		{
		ZERO_ONE = 0,
		ONE = 1,
		MANY = 2,
		}
	/// <summary>
	/// Codes 0 and 1 for the association on-delete rule. Any other code read from the client ends
	/// in MelmeTroException.
	/// </summary>
	private enum Linebreak
		{
		NONE = 0,
		CASCADE = 1,
		}

	public const int ColumnListAgentAttributes = 0;
	public const int ColumnListAgentEnvVariables = 1;
	public const int ColumnListAgentParam = 2;
	public const int ColumnListAgentStartMode = 3;
	public const int ColumnListApplicationAttributes = 4;
	public const int ColumnListFileAttributes = 5;
	public const int ColumnListMessages = 6;
	/// <summary>
	/// Holds all state this class keeps. First is assigned in the constructor and cleared in
	/// Dispose. Second is assigned in the constructor and can be replaced at any time through
	/// setCommand. The property members dereference First without a null check, while each on*
	/// handler checks Second before using it.
	/// </summary>
	private EdiDocument.EntryPair _session;

	#region Constructors
	/// <summary>
	/// Chains to the listener constructor with null. Callbacks from the client are accepted but
	/// dropped until setCommand supplies a listener.
	/// </summary>
	public ConnectionWrapper2() : this((IMessageQueueEvents) null) {}

	/// <summary>
	/// Stores the listener before the client exists, so a callback raised while the client is being
	/// built or configured can already reach it. The client gets this object for both constructor
	/// arguments. This object implements IConnectionWriter and IClientSession, whose explicit
	/// members at the end of the class forward to the on* handlers.
	/// </summary>
	public ConnectionWrapper2(IMessageQueueEvents service) {
		this._session.First = null;
		this._session.Second = service;
		// Applies these defaults in order: empty authorization, scheme 0 (Basic), empty password,
		// timeout 60, empty user and an empty path segment. A ConnectionException from any step is
		// swallowed and ends the sequence there, so the later defaults are left as the client has
		// them. If the EventAdapter constructor itself throws, First stays null, and every later
		// accessor fails with NullReferenceException.
		try {
			this._session.First = new EventAdapter(this, this);
			this._session.First.SetRequestAuthorization("");
			this._session.First.SetRequestAuthScheme(0);
			this._session.First.SetRequestPassword("");
			this._session.First.SetTimeoutSetting(60);
			this._session.First.SetRequestUser("");
			this._session.First.AppendPathSegment("");
		}
		catch(ConnectionException) {
		}
	}
	#endregion

	#region Dispose
	/// <summary>
	/// Disposes the client and nulls the slot, so a second Dispose does nothing. The listener in
	/// Second is left in place. Any accessor called afterwards dereferences a null First and throws
	/// NullReferenceException rather than MelmeTroException.
	/// </summary>
	public void Dispose()
	{
		if (this._session.First != null)
		{
			this._session.First.Dispose();
			this._session.First = null;
		}
	}
	#endregion

	#region setCommand
	/// <summary>
	/// Replaces the listener without touching the client. Passing null turns forwarding off,
	/// because each on* handler skips a null Second, while the client's own callbacks still arrive
	/// and are simply dropped.
	/// </summary>
	public void setCommand(IMessageQueueEvents command) {
		this._session.Second = command;
	}
	#endregion

	#region Authorization
	/// <summary>
	/// Returns whatever the client currently holds. Right after construction that is the empty
	/// string the constructor wrote, unless that default step was skipped.
	/// </summary>
	public string getAuthorization() {
		string returnValue = this._session.First.GetRequestAuthorization();
		return returnValue;
	}
	/// <summary>
	/// Overwrites the authorization value. The MelmeTroException is built from the caught
	/// ConnectionException, so the client's failure travels with it to the caller.
	/// </summary>
	public void setAuthorization(string sValue) {
		try {
			this._session.First.SetRequestAuthorization(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Raw scheme code as stored by the client, 0 after construction. The value does not pass
	/// through the enum here, so an out-of-range code comes back unchanged, while getAuthScheme
	/// rejects it.
	/// </summary>
	public int getAuthSchemeCode() {
		int returnValue = this._session.First.GetRequestAuthScheme();
		return returnValue;
	}
	/// <summary>
	/// Maps the client's numeric scheme to its name. A code outside 0 to 6 raises
	/// ConnectionException, which the catch below rethrows as MelmeTroException, so callers see a
	/// single exception type.
	/// </summary>
	public string getAuthScheme() {
		try {
			int result = getAuthSchemeCode();
			// Casting an int to a C# enum never fails on its own, so the range check lives in this
			// switch. Code 4 lands on Ntlm and returns "NTLM", while code 7 matches no case and
			// falls through to default.
			switch ((AuthSchemes) result) {
				case AuthSchemes.Basic:
					return "BASIC";
				case AuthSchemes.Digest:
					return "DIGEST";
				case AuthSchemes.Proprietary:
					return "PROPRIETARY";
				case AuthSchemes.None:
					return "NONE";
				case AuthSchemes.Ntlm:
					return "NTLM";
				case AuthSchemes.Negotiate:
					return "NEGOTIATE";
				case AuthSchemes.OAuth:
					return "OAUTH";
				default:
					// Puts the failing code into the message, so the caller sees which number the
					// client held, for example 7.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 155, 251));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Forwards any int with no range check here. A value such as 9 is handed to the client, and if
	/// the client stores it, the problem shows only when getAuthScheme later reads it.
	/// </summary>
	public void setAuthSchemeCode(int value) {
		try {
			this._session.First.SetRequestAuthScheme(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Accepts a scheme name and stores its numeric code. A null name, or a name missing from the
	/// table after TrimText, is rejected with MelmeTroException. Nothing is written to the client in
	/// that case.
	/// </summary>
	public void setAuthScheme(string sValue) {
		try {
			// Checked before TrimText is reached, so a null name fails with this fixed message
			// rather than inside the helper.
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			// Only the string TrimText returns is looked up. The error message further down still
			// quotes the caller's original sValue.
			string switchVariable = EnumParser.TrimText<string>(sValue, 1020, 1013);
			if (switchVariable != null) {
				// The table is a static field built on first use, then reused by every later call
				// from any instance of this class. Its values equal the AuthSchemes numbers, so a
				// hit leads straight to setAuthSchemeCode.
				if (LookupTables.LookupTable268 == null)
				{
					LookupTables.LookupTable268 = new Dictionary<string, int>(7) {
						{"BASIC", 0},
						{"DIGEST", 1},
						{"PROPRIETARY", 2},
						{"NONE", 3},
						{"NTLM", 4},
						{"NEGOTIATE", 5},
						{"OAUTH", 6}
					};
				}
				int authschemeEnum;
				// A Dictionary created without a comparer compares strings ordinally, so the match
				// is exact and case-sensitive on the TrimText result. "NTLM" yields 4, while
				// "Ntlm" misses unless TrimText changed its case.
				if (LookupTables.LookupTable268.TryGetValue(switchVariable, out authschemeEnum))
				{
					// Each case passes the enum value that equals its key, so the switch is a
					// one-to-one mapping. For "DIGEST" the table gives 1, and case 1 calls
					// setAuthSchemeCode(1). The return keeps a successful call from reaching the
					// throw below.
					switch(authschemeEnum) {
						case 0: setAuthSchemeCode((int) AuthSchemes.Basic); return;
						case 1: setAuthSchemeCode((int) AuthSchemes.Digest); return;
						case 2: setAuthSchemeCode((int) AuthSchemes.Proprietary); return;
						case 3: setAuthSchemeCode((int) AuthSchemes.None); return;
						case 4: setAuthSchemeCode((int) AuthSchemes.Ntlm); return;
						case 5: setAuthSchemeCode((int) AuthSchemes.Negotiate); return;
						case 6: setAuthSchemeCode((int) AuthSchemes.OAuth); return;
					}
				}
			}
			// Reached when TrimText returned null or the name was not found in the table. The
			// message quotes sValue as the caller passed it.
			throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", sValue, "' is invalid.", '\u009A', '\u0091'));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Feed
	/// <summary>
	/// Hands the client a newly built AtomFeed2 in place of its current feed state, instead of
	/// clearing fields one by one. Any failure the client raises while taking it is wrapped.
	/// </summary>
	public void resetFeed() {
		try {
			this._session.First.SetFeedState(new AtomFeed2());
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Feed values live on the object GetFeedState returns, not on the client itself. Each feed
	/// accessor calls GetFeedState again instead of caching it, so it follows whatever object the
	/// client holds at that moment.
	/// </summary>
	public string getFeedAuthorEmail() {
		string returnValue = this._session.First.GetFeedState().GetAuthorEmail();
		return returnValue;
	}
	/// <summary>
	/// Writes into the current feed-state object in place. The wrapper keeps no copy, so the value
	/// lasts only as long as the client keeps that object.
	/// </summary>
	public void setFeedAuthorEmail(string sValue) {
		try {
			this._session.First.GetFeedState().SetAuthorEmail(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedAuthorName() {
		string returnValue = this._session.First.GetFeedState().GetAuthorName();
		return returnValue;
	}
	public void setFeedAuthorName(string sValue) {
		try {
			this._session.First.GetFeedState().SetAuthorName(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedAuthorUri() {
		string returnValue = this._session.First.GetFeedState().GetAuthorUri();
		return returnValue;
	}
	public void setFeedAuthorUri(string sValue) {
		try {
			this._session.First.GetFeedState().SetAuthorUri(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedCategoryLabel() {
		string returnValue = this._session.First.GetFeedState().GetCategoryLabel();
		return returnValue;
	}
	public void setFeedCategoryLabel(string sValue) {
		try {
			this._session.First.GetFeedState().SetCategoryLabel(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedCategoryScheme() {
		string returnValue = this._session.First.GetFeedState().GetCategoryScheme();
		return returnValue;
	}
	public void setFeedCategoryScheme(string sValue) {
		try {
			this._session.First.GetFeedState().SetCategoryScheme(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedCategoryTerm() {
		object returnValue = this._session.First.GetFeedState().GetOsMajorVersion();
		return returnValue as string;
	}
	public void setFeedCategoryTerm(string sValue) {
		try {
			this._session.First.GetFeedState().SetCategoryTerm(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedContributorEmail() {
		string returnValue = this._session.First.GetFeedState().GetLookupText();
		return returnValue;
	}
	public void setFeedContributorEmail(string sValue) {
		try {
			this._session.First.GetFeedState().SetContributorEmail(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// A hard cast: a null result passes through as null, but a non-string object raises
	/// InvalidCastException, which nothing here catches. Getters written with as return null in
	/// that case instead.
	/// </summary>
	public string getFeedContributorName() {
		object returnValue = this._session.First.GetFeedState().GetContributorName();
		return (string) returnValue;
	}
	public void setFeedContributorName(string sValue) {
		try {
			this._session.First.GetFeedState().SetContributorName(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedContributorUri() {
		string returnValue = this._session.First.GetFeedState().GetContributorUri();
		return returnValue;
	}
	public void setFeedContributorUri(string sValue) {
		try {
			this._session.First.GetFeedState().SetContributorUri(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedGenerator() {
		string returnValue = this._session.First.GetFeedState().GetGenerator();
		return returnValue;
	}
	public void setFeedGenerator(string sValue) {
		try {
			this._session.First.GetFeedState().SetGenerator(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedIcon() {
		string returnValue = this._session.First.GetFeedState().GetIcon();
		return returnValue;
	}
	public void setFeedIcon(string sValue) {
		try {
			this._session.First.GetFeedState().SetIcon(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedId() {
		string returnValue = this._session.First.GetFeedState().GetId();
		return returnValue;
	}
	public void setFeedId(string sValue) {
		try {
			this._session.First.GetFeedState().SetId(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The as conversion gives null both when the client holds null and when it holds an object
	/// that is not a string, so a caller cannot tell the two apart.
	/// </summary>
	public string getFeedLinkHref() {
		object returnValue = this._session.First.GetFeedState().GetLinkHref();
		return returnValue as string;
	}
	public void setFeedLinkHref(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkHref(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLinkHreflang() {
		string returnValue = this._session.First.GetFeedState().GetLinkHreflang();
		return returnValue;
	}
	public void setFeedLinkHreflang(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkHreflang(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLinkLength() {
		string returnValue = this._session.First.GetFeedState().GetLinkLength();
		return returnValue;
	}
	public void setFeedLinkLength(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkLength(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLinkRel() {
		string returnValue = this._session.First.GetFeedState().GetLinkRel();
		return returnValue;
	}
	public void setFeedLinkRel(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkRel(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLinkTitle() {
		string returnValue = this._session.First.GetFeedState().GetLinkTitle();
		return returnValue;
	}
	public void setFeedLinkTitle(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkTitle(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLinkType() {
		string returnValue = this._session.First.GetFeedState().GetLinkType();
		return returnValue;
	}
	public void setFeedLinkType(string sValue) {
		try {
			this._session.First.GetFeedState().SetLinkType(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedLogo() {
		string returnValue = this._session.First.GetFeedState().GetLogo();
		return returnValue;
	}
	public void setFeedLogo(string sValue) {
		try {
			this._session.First.GetFeedState().SetLogo(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedRights() {
		object returnValue = this._session.First.GetFeedState().GetRights();
		return returnValue as string;
	}
	public void setFeedRights(string sValue) {
		try {
			this._session.First.GetFeedState().SetRights(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Raw rights-type code. getFeedRightsType turns it into a name, and setFeedRightsTypeCode
	/// writes a code back with no range check.
	/// </summary>
	public int getFeedRightsTypeCode() {
		int returnValue = this._session.First.GetFeedState().GetRightsType();
		return returnValue;
	}
	public string getFeedRightsType() {
		try {
			int result = this.getFeedRightsTypeCode();
			// Same three-way mapping as the subtitle and title type getters: 0 gives "TEXT", 2
			// gives "XHTML", and 3 falls through to default.
			switch ((SSHFileTypes) result) {
				case SSHFileTypes.TEXT:
					return "TEXT";
				case SSHFileTypes.HTML:
					return "HTML";
				case SSHFileTypes.XHTML:
					return "XHTML";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 724, 692));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setFeedRightsTypeCode(int value) {
		try {
			this._session.First.GetFeedState().SetRightsType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setFeedRightsType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			// The value TrimText returns is tested against each name in turn with AreEqual. The
			// first match sets the code and returns, so later comparisons are skipped.
			string switchVariable = EnumParser.TrimText<string>(sValue, 661, 668);
			if (switchVariable != null) {
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "TEXT", 'ʩ', 'ʔ')) {
					setFeedRightsTypeCode((int) SSHFileTypes.TEXT);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "HTML", '́', '̼')) {
					setFeedRightsTypeCode((int) SSHFileTypes.HTML);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "XHTML", 'Ύ', 'γ')) {
					setFeedRightsTypeCode((int) SSHFileTypes.XHTML);
					return;
				}
			}
			// Built with string.Concat from the caller's original text, so for sValue "RTF" the
			// message reads: The Enum string value 'RTF' is invalid.
			throw new ConnectionException(string.Concat("The Enum string value '", sValue, "' is invalid."));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedSubtitle() {
		object returnValue = this._session.First.GetFeedState().GetSubtitle();
		return returnValue as string;
	}
	public void setFeedSubtitle(string sValue) {
		try {
			this._session.First.GetFeedState().SetSubtitle(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getFeedSubtitleTypeCode() {
		int returnValue = this._session.First.GetFeedState().GetSubtitleType();
		return returnValue;
	}
	public string getFeedSubtitleType() {
		try {
			// Reads the code through the public getter. That getter has no catch of its own, so a
			// ConnectionException it lets through is caught here and wrapped. The name getters
			// therefore wrap client failures, while the code getters do not.
			int result = getFeedSubtitleTypeCode();
			switch ((SSHFileTypes) result) {
				case SSHFileTypes.TEXT:
					return "TEXT";
				case SSHFileTypes.HTML:
					return "HTML";
				case SSHFileTypes.XHTML:
					return "XHTML";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 150, 246));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setFeedSubtitleTypeCode(int value) {
		try {
			this._session.First.GetFeedState().SetSubtitleType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Follows the same sequence as setFeedRightsType but ends in setFeedSubtitleTypeCode. For
	/// example, "HTML" stores 1.
	/// </summary>
	public void setFeedSubtitleType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 281, 272);
			if (switchVariable != null) {
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "TEXT", 'õ', 'È')) {
					setFeedSubtitleTypeCode((int) SSHFileTypes.TEXT);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "HTML", 'ʈ', 'ʵ')) {
					setFeedSubtitleTypeCode((int) SSHFileTypes.HTML);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "XHTML", 'ɳ', 'Ɏ')) {
					setFeedSubtitleTypeCode((int) SSHFileTypes.XHTML);
					return;
				}
			}
			throw new ConnectionException(string.Concat("The Enum string value '", sValue, "' is invalid."));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFeedTitle() {
		string returnValue = this._session.First.GetFeedState().GetTitle();
		return returnValue;
	}
	public void setFeedTitle(string sValue) {
		try {
			this._session.First.GetFeedState().SetTitle(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getFeedTitleTypeCode() {
		int returnValue = this._session.First.GetFeedState().GetTitleType();
		return returnValue;
	}
	/// <summary>
	/// Code 1 returns "HTML". A title type stored as 5 through setFeedTitleTypeCode is accepted on
	/// write but ends in MelmeTroException when read by name.
	/// </summary>
	public string getFeedTitleType() {
		try {
			int result = getFeedTitleTypeCode();
			switch ((SSHFileTypes) result) {
				case SSHFileTypes.TEXT:
					return "TEXT";
				case SSHFileTypes.HTML:
					return "HTML";
				case SSHFileTypes.XHTML:
					return "XHTML";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 411, 507));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setFeedTitleTypeCode(int value) {
		try {
			this._session.First.GetFeedState().SetTitleType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Same lookup sequence as the other two content-type setters. A null sValue fails before
	/// TrimText runs.
	/// </summary>
	public void setFeedTitleType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 132, 141);
			if (switchVariable != null) {
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "TEXT", 'ʖ', 'ʫ')) {
					setFeedTitleTypeCode((int) SSHFileTypes.TEXT);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "HTML", '^', 'c')) {
					setFeedTitleTypeCode((int) SSHFileTypes.HTML);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "XHTML", '̏', '̲')) {
					setFeedTitleTypeCode((int) SSHFileTypes.XHTML);
					return;
				}
			}
			throw new ConnectionException(string.Concat("The Enum string value '", sValue, "' is invalid."));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Hard cast, as in getFeedContributorName: null passes through, and a non-string raises
	/// InvalidCastException.
	/// </summary>
	public string getFeedUpdated() {
		object returnValue = this._session.First.GetFeedState().GetUpdated();
		return (string) returnValue;
	}
	public void setFeedUpdated(string sValue) {
		try {
			this._session.First.GetFeedState().SetUpdated(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Cookies
	public void setCookieCount(int value) {
		BusException.RemoveItemAt<ArrayList>(this._session.First.GetRequestCookies(), value, ')', 'o');
	}
	/// <summary>
	/// Passes the ArrayList from GetRequestCookies to ListClearer.ClearList. None of the
	/// cookie-list members have a try/catch, so any exception from the list helpers reaches the
	/// caller unwrapped.
	/// </summary>
	public void clearCookies() {
		ListClearer.ClearList<ArrayList>(this._session.First.GetRequestCookies(), '̆', '͕');
	}
	/// <summary>
	/// Adds a Cookie built with its parameterless constructor. Its name and value can then be set
	/// by position through setCookieName and setCookieValue.
	/// </summary>
	public void addCookie() {
		SessionHandler.CollectState<ArrayList, object>(this._session.First.GetRequestCookies(), new Cookie(), 336, 309);
	}
	/// <summary>
	/// Builds the Cookie from the given name and value in one step, then passes it with the cookie
	/// list to SessionHandler.CollectState.
	/// </summary>
	public void addCookie(string cookieName, string cookieValue) {
		SessionHandler.CollectState<ArrayList, object>(this._session.First.GetRequestCookies(), new Cookie(cookieName, cookieValue), 213, 176);
	}
	/// <summary>
	/// The count is whatever Pop3Connection.CountItems returns for the cookie list.
	/// </summary>
	public int getCookieCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetRequestCookies(), 37, 'i');
		return returnValue;
	}
	/// <summary>
	/// Each indexed cookie getter passes the cookie list and columnIndex to ListItemGetter.x and
	/// casts its result to Cookie. An element of another type raises InvalidCastException, and none
	/// of these getters wraps exceptions.
	/// </summary>
	public string getCookieDomain(int columnIndex) {
		string returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'ș', 552)).GetDomain();
		return returnValue;
	}
	public string getCookieExpiration(int columnIndex) {
		string returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, '\u0018', 41)).GetExpires();
		return returnValue;
	}
	public string getCookieName(int columnIndex) {
		string returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'ȼ', 525)).GetName();
		return returnValue;
	}
	/// <summary>
	/// Among the cookie members, only the name and value setters catch ConnectionException. An
	/// InvalidCastException from the cast to Cookie is not caught.
	/// </summary>
	public void setCookieName(int columnIndex, string value) {
		try {
			((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, '̔', 805)).SetName(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getCookiePath(int columnIndex) {
		string returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'Ζ', 935)).GetFrameworkLabel();
		return returnValue;
	}
	public bool getCookieSecure(int columnIndex) {
		bool returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'ˉ', 760)).GetSecure();
		return returnValue;
	}
	public string getCookieValue(int columnIndex) {
		string returnValue = ((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'i', 88)).GetValue();
		return returnValue;
	}
	public void setCookieValue(int columnIndex, string value) {
		try {
			((Cookie)ListItemGetter.x<ArrayList>(this._session.First.GetRequestCookies(), columnIndex, 'é', 216)).SetValue(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Entry
	/// <summary>
	/// Entry-level values are read and written on the client directly, not on a separate state
	/// object as the feed values are.
	/// </summary>
	public string getFormattedName() {
		string returnValue = this._session.First.GetFormattedName();
		return returnValue;
	}
	public void setFormattedName(string sValue) {
		try {
			this._session.First.SetFormattedName(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Read-only here: there is no paired setter, and the number comes straight from the client.
	/// </summary>
	public int getEntryCount() {
		int returnValue = this._session.First.GetEntryCount();
		return returnValue;
	}
	public string getEtag() {
		object returnValue = this._session.First.GetEtag();
		return (string) returnValue;
	}
	public void setEtag(string sValue) {
		try {
			this._session.First.SetEtag(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryId() {
		string returnValue = this._session.First.GetCurrentEntryId();
		return returnValue;
	}
	public void setEntryId(string sValue) {
		try {
			this._session.First.SetCurrentEntryValue(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getEntryIndex() {
		int returnValue = this._session.First.GetEntryIndex();
		return returnValue;
	}
	/// <summary>
	/// Forwards the index with no range check. The client decides what an out-of-range value does,
	/// and a ConnectionException it raises comes back as MelmeTroException.
	/// </summary>
	public void setEntryIndex(int value) {
		try {
			this._session.First.SetEntryIndex(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setEntryLinkCount(int value) {
		BusException.RemoveItemAt<ArrayList>(this._session.First.GetCurrentEntryLinks(), value, 'Ȫ', 'ɬ');
	}
	/// <summary>
	/// The entry-link members follow the cookie pattern: they act on the ArrayList from
	/// GetCurrentEntryLinks and catch nothing.
	/// </summary>
	public void clearEntryLinks() {
		ListClearer.ClearList<ArrayList>(this._session.First.GetCurrentEntryLinks(), '̳', '͠');
	}
	/// <summary>
	/// Adds an AtomLink built with its parameterless constructor. Only getEntryLinkHref and
	/// getEntryLinkTitle read links back, and this class has no setter for link fields.
	/// </summary>
	public void addEntryLink() {
		SessionHandler.CollectState<ArrayList, object>(this._session.First.GetCurrentEntryLinks(), new AtomLink(), 193, 164);
	}
	public int getEntryLinkCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetCurrentEntryLinks(), 93, '\u0011');
		return returnValue;
	}
	public string getEntryLinkHref(int columnIndex) {
		string returnValue = ((AtomLink)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryLinks(), columnIndex, 'Į', 287)).GetHref();
		return returnValue;
	}
	public string getEntryLinkTitle(int columnIndex) {
		string returnValue = ((AtomLink)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryLinks(), columnIndex, 'Ď', 319)).GetTitle();
		return returnValue;
	}
	public void setEntryPropertyCount(int value) {
		BusException.RemoveItemAt<ArrayList>(this._session.First.GetCurrentEntryChildren(), value, 'ț', 'ɝ');
	}
	public void clearEntryProperties() {
		ListClearer.ClearList<ArrayList>(this._session.First.GetCurrentEntryChildren(), '\u000B', 'X');
	}
	/// <summary>
	/// Entry properties are SchemaItem elements in the list from GetCurrentEntryChildren. This
	/// overload adds an empty one, whose fields can then be set by position.
	/// </summary>
	public void addEntryProperty() {
		SessionHandler.CollectState<ArrayList, object>(this._session.First.GetCurrentEntryChildren(), new SchemaItem(), 2, 103);
	}
	/// <summary>
	/// Fills the new SchemaItem's name and value at construction, so no follow-up setter calls are
	/// needed.
	/// </summary>
	public void addEntryProperty(string propertyName, string propertyValue) {
		SessionHandler.CollectState<ArrayList, object>(this._session.First.GetCurrentEntryChildren(), new SchemaItem(propertyName, propertyValue), 435, 470);
	}
	public int getEntryPropertyCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetCurrentEntryChildren(), 258, 'Ŏ');
		return returnValue;
	}
	public string getEntryPropertyName(int columnIndex) {
		string returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'ʎ', 703)).GetLookupText();
		return returnValue;
	}
	/// <summary>
	/// Writes through Name8 on the SchemaItem. Unlike the getter, this setter wraps a
	/// ConnectionException, but the cast can still raise InvalidCastException unwrapped.
	/// </summary>
	public void setEntryPropertyName(int columnIndex, string value) {
		try {
			((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, '2', 3)).Name8(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Reads through the parameterless IsActive overload. The setter below calls IsActive(bool), so
	/// both directions share one member name on SchemaItem.
	/// </summary>
	public bool getEntryPropertyActive(int columnIndex) {
		bool returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'ď', 318)).IsActive();
		return returnValue;
	}
	public void setEntryPropertyActive(int columnIndex, bool value) {
		try {
			((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'l', 93)).IsActive(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryPropertyTitle(int columnIndex) {
		object returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'Ǟ', 495)).GetDotNetLabelText();
		return returnValue as string;
	}
	public void setEntryPropertyTitle(int columnIndex, string value) {
		try {
			((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, '̰', 769)).Title5(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryPropertyTag(int columnIndex) {
		string returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'É', 248)).Tag5();
		return returnValue;
	}
	public void setEntryPropertyTag(int columnIndex, string value) {
		try {
			((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'K', 122)).Tag4(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryPropertyDescription(int columnIndex) {
		string returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'Ϯ', 991)).GetFrameworkLabel();
		return returnValue;
	}
	public void setEntryPropertyDescription(int columnIndex, string value) {
		try {
			((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'æ', 215)).Description4(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryPropertyPath(int columnIndex) {
		string returnValue = ((SchemaItem)ListItemGetter.x<ArrayList>(this._session.First.GetCurrentEntryChildren(), columnIndex, 'Ř', 361)).GetOsMajorVersion();
		return returnValue;
	}
	public string getEntryType() {
		string returnValue = this._session.First.GetCurrentEntryType();
		return returnValue;
	}
	public void setEntryType(string sValue) {
		try {
			this._session.First.SetCurrentEntryLink(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryName() {
		string returnValue = this._session.First.GetCurrentEntryName();
		return returnValue;
	}
	public void setEntryName(string sValue) {
		try {
			this._session.First.SetCurrentEntryName(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryUri() {
		string returnValue = this._session.First.GetCurrentEntryUri();
		return returnValue;
	}
	/// <summary>
	/// Hard cast: a non-string content object raises InvalidCastException instead of yielding null.
	/// </summary>
	public string getEntryContent() {
		object returnValue = this._session.First.GetCurrentEntryContent();
		return (string) returnValue;
	}
	public void setEntryContent(string sValue) {
		try {
			this._session.First.SetCurrentEntryContent(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Firewall
	/// <summary>
	/// Hands the client a newly built FirewallSettings. The firewall getters and setters below all
	/// reach their values through GetFirewallConfig rather than a stored reference.
	/// </summary>
	public void resetFirewall() {
		try {
			this._session.First.ApplyFirewallSettings(new FirewallSettings());
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public bool getFirewallAutoDetect() {
		bool returnValue = this._session.First.GetFirewallConfig().GetFrameworkLabel();
		return returnValue;
	}
	public void setFirewallAutoDetect(bool value) {
		try {
			this._session.First.GetFirewallConfig().SetAutoDetect(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getFirewallTypeCode() {
		int returnValue = this._session.First.GetFirewallConfig().GetFirewallType();
		return returnValue;
	}
	/// <summary>
	/// For example, code 3 returns "SOCKS5", while code 4 is outside FirewallType and ends in
	/// MelmeTroException.
	/// </summary>
	public string getFirewallType() {
		try {
			int result = getFirewallTypeCode();
			switch ((FirewallType) result) {
				case FirewallType.NONE:
					return "NONE";
				case FirewallType.TUNNEL:
					return "TUNNEL";
				case FirewallType.SOCKS4:
					return "SOCKS4";
				case FirewallType.SOCKS5:
					return "SOCKS5";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 233, 137));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setFirewallTypeCode(int value) {
		try {
			this._session.First.GetFirewallConfig().SetFirewallType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Tries four names in order; "SOCKS4" stores 2. A name that matches none of them, or a null
	/// from TrimText, reaches the throw at the end.
	/// </summary>
	public void setFirewallType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 877, 868);
			if (switchVariable != null) {
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "NONE", 'ϻ', 'φ')) {
					setFirewallTypeCode((int) FirewallType.NONE);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "TUNNEL", 'ϭ', 'ϐ')) {
					setFirewallTypeCode((int) FirewallType.TUNNEL);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "SOCKS4", 'ʽ', 'ʀ')) {
					setFirewallTypeCode((int) FirewallType.SOCKS4);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "SOCKS5", 'ʁ', 'ʼ')) {
					setFirewallTypeCode((int) FirewallType.SOCKS5);
					return;
				}
			}
			throw new ConnectionException(string.Concat("The Enum string value '", sValue, "' is invalid."));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFirewallHost() {
		string returnValue = this._session.First.GetFirewallConfig().GetHost();
		return returnValue;
	}
	public void setFirewallHost(string sValue) {
		try {
			this._session.First.GetFirewallConfig().SetHost(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFirewallPassword() {
		string returnValue = this._session.First.GetFirewallConfig().GetPassword();
		return returnValue;
	}
	public void setFirewallPassword(string sValue) {
		try {
			this._session.First.GetFirewallConfig().SetPassword(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getFirewallPort() {
		int returnValue = this._session.First.GetFirewallConfig().GetPort();
		return returnValue;
	}
	/// <summary>
	/// The port passes through as any int. This class does no range check, so 0 or 70000 reaches
	/// the client as given.
	/// </summary>
	public void setFirewallPort(int value) {
		try {
			this._session.First.GetFirewallConfig().SetPort(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getFirewallUser() {
		object returnValue = this._session.First.GetFirewallConfig().GetUser();
		return returnValue as string;
	}
	public void setFirewallUser(string sValue) {
		try {
			this._session.First.GetFirewallConfig().SetUser(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Connection
	/// <summary>
	/// Read-only flag taken from IsRequestIdle; there is no setter.
	/// </summary>
	public bool getIdle() {
		bool returnValue = this._session.First.IsRequestIdle();
		return returnValue;
	}
	public string getLocalHost() {
		string returnValue = this._session.First.GetRangeHeader();
		return returnValue;
	}
	public void setLocalHost(string sValue) {
		try {
			this._session.First.SetRangeHeader(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getQuery() {
		string returnValue = this._session.First.GetQuery();
		return returnValue;
	}
	public void setQuery(string sValue) {
		try {
			this._session.First.SetQuery(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getExtraQuery() {
		string returnValue = this._session.First.GetExtraQuery();
		return returnValue;
	}
	public void setExtraQuery(string sValue) {
		try {
			this._session.First.SetExtraQuery(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The header count and the indexed header accessors use the ArrayList from GetParameters and
	/// treat its elements as TextAccumulator2.
	/// </summary>
	public int getHeaderCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetParameters(), 95, '\u0013');
		return returnValue;
	}
	public string getHeaderField(int columnIndex) {
		object returnValue = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this._session.First.GetParameters(), columnIndex, 'Ϳ', 846)).GetFrameworkLabel();
		return returnValue as string;
	}
	public void setHeaderField(int columnIndex, string value) {
		try {
			((TextAccumulator2)ListItemGetter.x<ArrayList>(this._session.First.GetParameters(), columnIndex, 'Υ', 916)).SetText(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getHeaderValue(int columnIndex) {
		string returnValue = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this._session.First.GetParameters(), columnIndex, 'ê', 219)).GetBuffer();
		return returnValue;
	}
	/// <summary>
	/// Writes through SetBuffer, while the field setter above uses SetText. Both cast the element
	/// to TextAccumulator2 first, and an InvalidCastException from that cast is not wrapped.
	/// </summary>
	public void setHeaderValue(int columnIndex, string value) {
		try {
			((TextAccumulator2)ListItemGetter.x<ArrayList>(this._session.First.GetParameters(), columnIndex, '-', 28)).SetBuffer(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getPassword() {
		string returnValue = this._session.First.GetRequestPassword();
		return returnValue;
	}
	/// <summary>
	/// Writes the request password, which the constructor started as an empty string.
	/// </summary>
	public void setPassword(string sValue) {
		try {
			this._session.First.SetRequestPassword(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Proxy
	/// <summary>
	/// Each proxy overload hands the client a newly built ProxySettings2 instead of editing the
	/// current one. Values set earlier through the per-field proxy setters belong to the object
	/// being replaced, so those setters are only useful after this call.
	/// </summary>
	public void resetProxy() {
		try {
			this._session.First.SetRequestProxy(new ProxySettings2());
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setProxy(string server, int port) {
		try {
			this._session.First.SetRequestProxy(new ProxySettings2(server, port));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setProxy(string server, int port, string user, string password) {
		try {
			this._session.First.SetRequestProxy(new ProxySettings2(server, port, user, password));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getProxyAuthSchemeCode() {
		int returnValue = this._session.First.GetRequestProxy().GetFrameworkLabel();
		return returnValue;
	}
	/// <summary>
	/// Accepts codes 0 to 5. This switch has no OAuth case, so code 6 falls through to default and
	/// becomes MelmeTroException, unlike in getAuthScheme.
	/// </summary>
	public string getProxyAuthScheme() {
		try {
			int result = getProxyAuthSchemeCode();
			switch ((AuthSchemes) result) {
				case AuthSchemes.Basic:
					return "BASIC";
				case AuthSchemes.Digest:
					return "DIGEST";
				case AuthSchemes.Proprietary:
					return "PROPRIETARY";
				case AuthSchemes.None:
					return "NONE";
				case AuthSchemes.Ntlm:
					return "NTLM";
				case AuthSchemes.Negotiate:
					return "NEGOTIATE";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 39, 71));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Writes the code through SetStatus on the proxy object and passes on any int unchecked.
	/// </summary>
	public void setProxyAuthSchemeCode(int value) {
		try {
			this._session.First.GetRequestProxy().SetStatus(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setProxyAuthScheme(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 594, 603);
			if (switchVariable != null) {
				// A separate static table, LookupTable269, with six entries. "OAUTH" is absent, so
				// setProxyAuthScheme("OAUTH") throws while setAuthScheme("OAUTH") stores 6.
				if (LookupTables.LookupTable269 == null)
				{
					LookupTables.LookupTable269 = new Dictionary<string, int>(6) {
						{"BASIC", 0},
						{"DIGEST", 1},
						{"PROPRIETARY", 2},
						{"NONE", 3},
						{"NTLM", 4},
						{"NEGOTIATE", 5}
					};
				}
				int authschemeEnum;
				if (LookupTables.LookupTable269.TryGetValue(switchVariable, out authschemeEnum))
				{
					switch(authschemeEnum) {
						case 0: setProxyAuthSchemeCode((int) AuthSchemes.Basic); return;
						case 1: setProxyAuthSchemeCode((int) AuthSchemes.Digest); return;
						case 2: setProxyAuthSchemeCode((int) AuthSchemes.Proprietary); return;
						case 3: setProxyAuthSchemeCode((int) AuthSchemes.None); return;
						case 4: setProxyAuthSchemeCode((int) AuthSchemes.Ntlm); return;
						case 5: setProxyAuthSchemeCode((int) AuthSchemes.Negotiate); return;
					}
				}
			}
			throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", sValue, "' is invalid.", '͔', '͟'));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Auto-detect is read through IsEnabled and written through SetEnabled on the same proxy
	/// object.
	/// </summary>
	public bool getProxyAutoDetect() {
		bool returnValue = this._session.First.GetRequestProxy().IsEnabled();
		return returnValue;
	}
	public void setProxyAutoDetect(bool value) {
		try {
			this._session.First.GetRequestProxy().SetEnabled(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getProxyPassword() {
		string returnValue = this._session.First.GetRequestProxy().GetPassword();
		return returnValue;
	}
	public void setProxyPassword(string sValue) {
		try {
			this._session.First.GetRequestProxy().SetPassword(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getProxyPort() {
		int returnValue = this._session.First.GetRequestProxy().GetPort();
		return returnValue;
	}
	public void setProxyPort(int value) {
		try {
			this._session.First.GetRequestProxy().SetPort(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getProxyServer() {
		string returnValue = this._session.First.GetRequestProxy().GetServerUrl();
		return returnValue;
	}
	public void setProxyServer(string sValue) {
		try {
			this._session.First.GetRequestProxy().SetServerUrl(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getUseProxyCode() {
		int returnValue = this._session.First.GetRequestProxy().GetMode();
		return returnValue;
	}
	/// <summary>
	/// For example, code 1 returns "ALWAYS", and code 4 falls through to default.
	/// </summary>
	public string getUseProxy() {
		try {
			int result = this.getUseProxyCode();
			switch ((UseProxy) result) {
				case UseProxy.AUTOMATIC:
					return "AUTOMATIC";
				case UseProxy.ALWAYS:
					return "ALWAYS";
				case UseProxy.NEVER:
					return "NEVER";
				case UseProxy.TUNNEL:
					return "TUNNEL";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 396, 492));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setUseProxyCode(int value) {
		try {
			this._session.First.GetRequestProxy().SetMode(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// "TUNNEL" here stores 3, the UseProxy value, not the FirewallType value 1.
	/// </summary>
	public void setUseProxy(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 308, 317);
			if (switchVariable != null) {
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "AUTOMATIC", 'ͣ', '͞')) {
					setUseProxyCode((int) UseProxy.AUTOMATIC);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "ALWAYS", 'ơ', 'Ɯ')) {
					setUseProxyCode((int) UseProxy.ALWAYS);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "NEVER", 'ȸ', 'ȅ')) {
					setUseProxyCode((int) UseProxy.NEVER);
					return;
				}
				if (SendFileOpBase.AreEqual<string, string>(switchVariable, "TUNNEL", '˧', '˚')) {
					setUseProxyCode((int) UseProxy.TUNNEL);
					return;
				}
			}
			throw new ConnectionException(string.Concat("The Enum string value '", sValue, "' is invalid."));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getProxyUser() {
		string returnValue = this._session.First.GetRequestProxy().GetUserName();
		return returnValue;
	}
	public void setProxyUser(string sValue) {
		try {
			this._session.First.GetRequestProxy().SetUserName(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Query
	/// <summary>
	/// Query options are plain strings passed to the client unchanged. Skip and top are strings
	/// too, so no parsing or range check happens in this class.
	/// </summary>
	public string getFilter() {
		string returnValue = this._session.First.GetFilter();
		return returnValue;
	}
	public void setFilter(string sValue) {
		try {
			this._session.First.SetFilter(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getOrderBy() {
		string returnValue = this._session.First.GetOrderBy();
		return returnValue;
	}
	public void setOrderBy(string sValue) {
		try {
			this._session.First.SetOrderBy(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSelect() {
		string returnValue = this._session.First.GetSelect();
		return returnValue;
	}
	public void setSelect(string sValue) {
		try {
			this._session.First.SetSelect(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSkip() {
		string returnValue = this._session.First.GetSkip();
		return returnValue;
	}
	public void setSkip(string sValue) {
		try {
			this._session.First.SetSkip(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSkipToken() {
		string returnValue = this._session.First.GetSkipToken();
		return returnValue;
	}
	public void setSkipToken(string sValue) {
		try {
			this._session.First.SetSkipToken(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getTop() {
		string returnValue = this._session.First.GetTop();
		return returnValue;
	}
	public void setTop(string sValue) {
		try {
			this._session.First.SetTop(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The resource path is read and written as a string on the client, with a wrapped setter like
	/// the query options.
	/// </summary>
	public string getResourcePath() {
		string returnValue = this._session.First.GetCurrentPath();
		return returnValue;
	}
	public void setResourcePath(string sValue) {
		try {
			this._session.First.SetCurrentPath(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Schema associations
	/// <summary>
	/// The association fields are read-only in this class; only the association index has a setter.
	/// Each getter calls GetNavigationProperty again rather than caching its result.
	/// </summary>
	public string getAssociationDescription() {
		string returnValue = this._session.First.GetNavigationProperty().GetLongDescription();
		return returnValue;
	}
	public string getAssociationFromRole() {
		string returnValue = this._session.First.GetNavigationProperty().GetFrameworkLabel();
		return returnValue;
	}
	public string getAssociationFromRoleDescription() {
		string returnValue = this._session.First.GetNavigationProperty().RoleName();
		return returnValue;
	}
	public string getAssociationFromRoleEntity() {
		string returnValue = this._session.First.GetNavigationProperty().Alias2();
		return returnValue;
	}
	public int getAssociationFromRoleMultiplicityCode() {
		int returnValue = this._session.First.GetNavigationProperty().Multiplicity();
		return returnValue;
	}
	/// <summary>
	/// For example, code 2 returns "MANY". Both multiplicity getters use the same Extra mapping and
	/// the same default branch.
	/// </summary>
	public string getAssociationFromRoleMultiplicity() {
		try {
			int result = this.getAssociationFromRoleMultiplicityCode();
			switch ((Extra) result) {
				case Extra.ZERO_ONE:
					return "ZERO_ONE";
				case Extra.ONE:
					return "ONE";
				case Extra.MANY:
					return "MANY";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 109, 13));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getAssociationFromRoleSummary() {
		object returnValue = this._session.First.GetNavigationProperty().Label6();
		return (string) returnValue;
	}
	public string getAssociationName() {
		string returnValue = this._session.First.GetNavigationProperty().GetDisplayName();
		return returnValue;
	}
	public int getAssociationOnDeleteCode() {
		int returnValue = this._session.First.GetNavigationProperty().Version3();
		return returnValue;
	}
	/// <summary>
	/// Code 1 returns "CASCADE". A code outside 0 and 1 ends in MelmeTroException.
	/// </summary>
	public string getAssociationOnDelete() {
		try {
			int result = this.getAssociationOnDeleteCode();
			switch ((Linebreak) result) {
				case Linebreak.NONE:
					return "NONE";
				case Linebreak.CASCADE:
					return "CASCADE";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 417, 449));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getAssociationRelationship() {
		string returnValue = this._session.First.GetNavigationProperty().Origin();
		return returnValue;
	}
	public string getAssociationSummary() {
		string returnValue = this._session.First.GetNavigationProperty().GetSummary();
		return returnValue;
	}
	public string getAssociationToRole() {
		string returnValue = this._session.First.GetNavigationProperty().Target2();
		return returnValue;
	}
	public string getAssociationToRoleDescription() {
		string returnValue = this._session.First.GetNavigationProperty().GetOsMajorVersion();
		return returnValue;
	}
	public string getAssociationToRoleEntity() {
		string returnValue = this._session.First.GetNavigationProperty().GetName();
		return returnValue;
	}
	public int getAssociationToRoleMultiplicityCode() {
		int returnValue = this._session.First.GetNavigationProperty().GetLookupText();
		return returnValue;
	}
	public string getAssociationToRoleMultiplicity() {
		try {
			int result = getAssociationToRoleMultiplicityCode();
			switch ((Extra) result) {
				case Extra.ZERO_ONE:
					return "ZERO_ONE";
				case Extra.ONE:
					return "ONE";
				case Extra.MANY:
					return "MANY";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 77, 45));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getAssociationToRoleSummary() {
		object returnValue = this._session.First.GetNavigationProperty().Direction();
		return (string) returnValue;
	}
	public int getAssociationCount() {
		int returnValue = this._session.First.GetNavigationPropertyCount();
		return returnValue;
	}
	public int getAssociationIndex() {
		int returnValue = this._session.First.GetNavigationPropertyIndex();
		return returnValue;
	}
	/// <summary>
	/// Forwards the index unchecked and wraps a ConnectionException from the client.
	/// </summary>
	public void setAssociationIndex(int value) {
		try {
			this._session.First.SetNavigationPropertyIndex(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Schema entities and properties
	/// <summary>
	/// Entity getters read through GetEntitySet. The entity count and index come from the client
	/// itself.
	/// </summary>
	public string getEntityDescription() {
		string returnValue = this._session.First.GetEntitySet().GetLongDescription();
		return returnValue;
	}
	public string getEntityName() {
		string returnValue = this._session.First.GetEntitySet().GetDisplayName();
		return returnValue;
	}
	public string getEntitySummary() {
		string returnValue = this._session.First.GetEntitySet().GetSummary();
		return returnValue;
	}
	public int getEntityCount() {
		int returnValue = this._session.First.GetEntitySetCount();
		return returnValue;
	}
	public int getEntityIndex() {
		int returnValue = this._session.First.GetEntitySetIndex();
		return returnValue;
	}
	public void setEntityIndex(int value) {
		try {
			this._session.First.SetEntitySetIndex(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Hard cast of the key list to string[]: a null result is returned as null, and any other
	/// non-array object raises InvalidCastException.
	/// </summary>
	public string[] getEntityKeys() {
		object returnValue = this._session.First.GetKeyProperties();
		return (string[]) returnValue;
	}
	public string getPropertyAttributes() {
		string returnValue = this._session.First.GetProperty().GetSummary();
		return returnValue;
	}
	public string getPropertyDescription() {
		object returnValue = this._session.First.GetProperty().GetLongDescription();
		return returnValue as string;
	}
	public bool getPropertyIsComplexType() {
		bool returnValue = this._session.First.GetProperty().GetOsMajorVersion();
		return returnValue;
	}
	public string getPropertyName() {
		string returnValue = this._session.First.GetProperty().GetDisplayName();
		return returnValue;
	}
	public bool getPropertyNullable() {
		bool returnValue = this._session.First.GetProperty().IsNullable();
		return returnValue;
	}
	public string getPropertySummary() {
		// Casts to SchemaElement before calling GetSummary. The call therefore binds to
		// SchemaElement's GetSummary, which differs from the call in getPropertyAttributes only if
		// the property type hides that method.
		string returnValue = ((SchemaElement)this._session.First.GetProperty()).GetSummary();
		return returnValue;
	}
	public string getPropertyType() {
		string returnValue = this._session.First.GetProperty().TypeName();
		return returnValue;
	}
	public int getPropertyCount() {
		int returnValue = this._session.First.GetPropertyCount();
		return returnValue;
	}
	public int getPropertyIndex() {
		int returnValue = this._session.First.GetPropertyIndex();
		return returnValue;
	}
	/// <summary>
	/// Forwards the index unchecked and wraps a ConnectionException from the client.
	/// </summary>
	public void setPropertyIndex(int value) {
		try {
			this._session.First.SetPropertyIndex(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The complex-type property getters mirror the property getters above but read through
	/// GetComplexTypeProperty.
	/// </summary>
	public string getComplexPropertyAttributes() {
		string returnValue = this._session.First.GetComplexTypeProperty().GetSummary();
		return returnValue;
	}
	public string getComplexPropertyDescription() {
		string returnValue = this._session.First.GetComplexTypeProperty().GetLongDescription();
		return returnValue;
	}
	public bool getComplexPropertyIsComplexType() {
		bool returnValue = this._session.First.GetComplexTypeProperty().GetOsMajorVersion();
		return returnValue;
	}
	public string getComplexPropertyName() {
		string returnValue = this._session.First.GetComplexTypeProperty().GetDisplayName();
		return returnValue;
	}
	public bool getComplexPropertyNullable() {
		bool returnValue = this._session.First.GetComplexTypeProperty().IsNullable();
		return returnValue;
	}
	public string getComplexPropertySummary() {
		string returnValue = ((SchemaElement)this._session.First.GetComplexTypeProperty()).GetSummary();
		return returnValue;
	}
	public string getComplexPropertyType() {
		object returnValue = this._session.First.GetComplexTypeProperty().TypeName();
		return (string) returnValue;
	}
	public int getComplexPropertyCount() {
		int returnValue = this._session.First.GetComplexTypePropertyCount();
		return returnValue;
	}
	public int getComplexPropertyIndex() {
		int returnValue = this._session.First.GetComplexTypePropertyIndex();
		return returnValue;
	}
	public void setComplexPropertyIndex(int value) {
		try {
			this._session.First.SetComplexTypePropertyIndex(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The service root URI is a plain string handed to the client; this class does not parse or
	/// check it.
	/// </summary>
	public string getServiceRootUri() {
		string returnValue = this._session.First.GetServiceRootUri();
		return returnValue;
	}
	public void setServiceRootUri(string sValue) {
		try {
			this._session.First.SetServiceRootUri(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region SSLAcceptServerCert
	/// <summary>
	/// Three certificate slots follow: the accepted server certificate, the client certificate and
	/// the peer certificate. This slot and the client slot are replaced wholesale by reset and by
	/// the set overloads, each of which builds a new CertificateRecord. The per-field setters edit
	/// the record currently held.
	/// </summary>
	public void resetSslAcceptServerCert() {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord());
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Builds the record from a single string. CertificateRecord's constructor decides how that
	/// string is read.
	/// </summary>
	public void setSslAcceptServerCert(string certificate) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(certificate));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// A null array is passed on as null. Otherwise the array goes through SinkBase.CloneObject,
	/// and the result is cast back to byte[] before the record is built.
	/// </summary>
	public void setSslAcceptServerCert(byte[] certificate) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(certificate != null ? (byte[])SinkBase.CloneObject<Array>(certificate, 583, 'Ɋ') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Store-based form: the int storeType and the three strings go to CertificateRecord as given.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, string store, string storePassword, string subject) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store, storePassword, subject));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 1010, 'Ͽ') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 266, 'ć') : null, storePassword, subject));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Each array is null-checked on its own, so store and encoded can each be null or go through
	/// CloneObject independently.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			this._session.First.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 940, 'Ρ') : null, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 94, 'S') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The field getters for this slot call GetTrustedServerCertificate each time, so they read
	/// whichever record the latest reset or set installed.
	/// </summary>
	public string getSslAcceptServerCertValidFrom() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetValidFromText();
		return returnValue;
	}
	public byte[] getSslAcceptServerCertEncoded() {
		Array returnValue = this._session.First.GetTrustedServerCertificate().GetExportData();
		return returnValue as byte[];
	}
	/// <summary>
	/// Edits the current record through LoadFromData instead of replacing it, with the same null
	/// handling as the constructors.
	/// </summary>
	public void setSslAcceptServerCertEncoded(byte[] value) {
		try {
			this._session.First.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 996, 'ϩ') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The bytes passed on come from EncodingHelper.SliceBytes over buffer, startIndex and length.
	/// Any argument checking is left to that helper.
	/// </summary>
	public void setSslAcceptServerCertEncoded(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The string form goes through EncodingHelper.EncodeDefault before LoadFromData.
	/// </summary>
	public void setSslAcceptServerCertEncoded(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertValidTo() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetValidToText();
		return returnValue;
	}
	public string getSslAcceptServerCertEnhancedKeyUsage() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetEnhancedKeyUsage();
		return returnValue;
	}
	public void setSslAcceptServerCertEnhancedKeyUsage(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().SetEnhancedKeyUsage(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertSshPublicKey() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetSshPublicKey();
		return returnValue;
	}
	public string getSslAcceptServerCertSerialNumber() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetSerialNumber();
		return returnValue;
	}
	public string getSslAcceptServerCertTextData() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetTextData();
		return returnValue;
	}
	public bool getSslAcceptServerCertHasPrivateKey() {
		bool returnValue = this._session.First.GetTrustedServerCertificate().HasPrivateKey();
		return returnValue;
	}
	public string getSslAcceptServerCertKeyContainer() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetKeyContainer();
		return returnValue;
	}
	public string getSslAcceptServerCertCharData() {
		object returnValue = this._session.First.GetTrustedServerCertificate().GetCharData();
		return (string) returnValue;
	}
	public string getSslAcceptServerCertKeyAlgorithm() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetKeyAlgorithmName();
		return returnValue;
	}
	public void setSslAcceptServerCertKeyAlgorithm(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().SetKeyAlgorithm(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslAcceptServerCertVersion() {
		int returnValue = this._session.First.GetTrustedServerCertificate().GetVersion();
		return returnValue;
	}
	public string getSslAcceptServerCertFriendlyName() {
		object returnValue = this._session.First.GetTrustedServerCertificate().GetFriendlyName();
		return returnValue as string;
	}
	public string getSslAcceptServerCertSubjectSummary() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetSubjectSummary();
		return returnValue;
	}
	/// <summary>
	/// Hard cast of the store bytes: null passes through, and a non-byte[] result raises
	/// InvalidCastException.
	/// </summary>
	public byte[] getSslAcceptServerCertStore() {
		Array returnValue = this._session.First.GetTrustedServerCertificate().GetStoreBytes();
		return (byte[]) returnValue;
	}
	public void setSslAcceptServerCertStore(byte[] value) {
		try {
			this._session.First.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 716, 'ˁ') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCertStore(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCertStore(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertStorePath() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetDotNetLabelText();
		return returnValue;
	}
	public void setSslAcceptServerCertStorePath(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().SetStorePath(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslAcceptServerCertStoreTypeCode() {
		int returnValue = this._session.First.GetTrustedServerCertificate().GetStoreType();
		return returnValue;
	}
	/// <summary>
	/// For example, code 14 returns "PPKFILE", while codes above 17 or below 0 fall through to
	/// default.
	/// </summary>
	public string getSslAcceptServerCertStoreType() {
		try {
			int result = getSslAcceptServerCertStoreTypeCode();
			switch ((SSHAuthModes) result) {
				case SSHAuthModes.USER: return "USER";
				case SSHAuthModes.MACHINE: return "MACHINE";
				case SSHAuthModes.PFXFILE: return "PFXFILE";
				case SSHAuthModes.PFXBLOB: return "PFXBLOB";
				case SSHAuthModes.JKSFILE: return "JKSFILE";
				case SSHAuthModes.JKSBLOB: return "JKSBLOB";
				case SSHAuthModes.PEMKEY_FILE: return "PEMKEY_FILE";
				case SSHAuthModes.PEMKEY_BLOB: return "PEMKEY_BLOB";
				case SSHAuthModes.PUBLIC_KEY_FILE: return "PUBLIC_KEY_FILE";
				case SSHAuthModes.PUBLIC_KEY_BLOB: return "PUBLIC_KEY_BLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_BLOB: return "SSHPUBLIC_KEY_BLOB";
				case SSHAuthModes.P7BFILE: return "P7BFILE";
				case SSHAuthModes.P7BBLOB: return "P7BBLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_FILE: return "SSHPUBLIC_KEY_FILE";
				case SSHAuthModes.PPKFILE: return "PPKFILE";
				case SSHAuthModes.PPKBLOB: return "PPKBLOB";
				case SSHAuthModes.XMLFILE: return "XMLFILE";
				case SSHAuthModes.XMLBLOB: return "XMLBLOB";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 637, 541));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCertStoreTypeCode(int value) {
		try {
			this._session.First.GetTrustedServerCertificate().SetStoreType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslAcceptServerCertStoreType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 115, 122);
			if (switchVariable != null) {
				// LookupTable270 holds the same eighteen names as the tables for the other two
				// slots, but it is a separate static field, so an edit to one table does not reach
				// the others.
				if (LookupTables.LookupTable270 == null)
				{
					LookupTables.LookupTable270 = new Dictionary<string, int>(18) {
						{"USER", 0},
						{"MACHINE", 1},
						{"PFXFILE", 2},
						{"PFXBLOB", 3},
						{"JKSFILE", 4},
						{"JKSBLOB", 5},
						{"PEMKEY_FILE", 6},
						{"PEMKEY_BLOB", 7},
						{"PUBLIC_KEY_FILE", 8},
						{"PUBLIC_KEY_BLOB", 9},
						{"SSHPUBLIC_KEY_BLOB", 10},
						{"P7BFILE", 11},
						{"P7BBLOB", 12},
						{"SSHPUBLIC_KEY_FILE", 13},
						{"PPKFILE", 14},
						{"PPKBLOB", 15},
						{"XMLFILE", 16},
						{"XMLBLOB", 17}
					};
				}
				int sshAuthModeEnum;
				if (LookupTables.LookupTable270.TryGetValue(switchVariable, out sshAuthModeEnum))
				{
					switch(sshAuthModeEnum) {
						// Case n sets code n. For example, "XMLBLOB" gives 17 from the table and
						// stores 17.
						case 0: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.USER); return;
						case 1: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.MACHINE); return;
						case 2: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PFXFILE); return;
						case 3: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PFXBLOB); return;
						case 4: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.JKSFILE); return;
						case 5: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.JKSBLOB); return;
						case 6: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PEMKEY_FILE); return;
						case 7: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PEMKEY_BLOB); return;
						case 8: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_FILE); return;
						case 9: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_BLOB); return;
						case 10: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_BLOB); return;
						case 11: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.P7BFILE); return;
						case 12: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.P7BBLOB); return;
						case 13: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_FILE); return;
						case 14: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PPKFILE); return;
						case 15: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.PPKBLOB); return;
						case 16: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.XMLFILE); return;
						case 17: setSslAcceptServerCertStoreTypeCode((int) SSHAuthModes.XMLBLOB); return;
					}
				}
			}
			throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", sValue, "' is invalid.", '\u0002', '\t'));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertSubject() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetSubjectName();
		return returnValue;
	}
	/// <summary>
	/// LoadBySubject acts on the current record rather than building a new one.
	/// </summary>
	public void setSslAcceptServerCertSubject(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().LoadBySubject(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertSubjectAltNames() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetSubjectAltNameText();
		return returnValue;
	}
	public string getSslAcceptServerCertThumbprint() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetThumbprintText();
		return returnValue;
	}
	public string getSslAcceptServerCertIssuer() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetIssuerText();
		return returnValue;
	}
	public string getSslAcceptServerCertKeyUsage() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetKeyUsageText();
		return returnValue;
	}
	public void setSslAcceptServerCertKeyUsage(string sValue) {
		try {
			this._session.First.GetTrustedServerCertificate().SetKeyUsageText(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Key usage has two views: a text form through the get/setSslAcceptServerCertKeyUsage pair and
	/// this raw int form. Both act on the same record.
	/// </summary>
	public int getSslAcceptServerCertKeyUsageFlags() {
		int returnValue = this._session.First.GetTrustedServerCertificate().GetKeyUsageFlags();
		return returnValue;
	}
	public void setSslAcceptServerCertKeyUsageFlags(int value) {
		try {
			this._session.First.GetTrustedServerCertificate().SetKeyUsageFlags(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslAcceptServerCertPrivateKeyName() {
		string returnValue = this._session.First.GetTrustedServerCertificate().GetPrivateKeyName();
		return returnValue;
	}
	#endregion

	#region SSLCert
	/// <summary>
	/// The client certificate slot behaves like the accepted server certificate slot above, but
	/// writes through SetSslClientCertificate and reads through GetSslClientCertificate.
	/// </summary>
	public void resetSslCert() {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord());
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCert(string certificate) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(certificate));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Same null handling as the byte[] overload of the accepted-server slot: a null array is
	/// passed as null, and any other array goes through CloneObject first.
	/// </summary>
	public void setSslCert(byte[] certificate) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(certificate != null ? (byte[])SinkBase.CloneObject<Array>(certificate, 276, 'ę') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCert(int storeType, string store, string storePassword, string subject) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(storeType, store, storePassword, subject));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 631, 'ɺ') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 349, 'Ő') : null, storePassword, subject));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			this._session.First.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 151, '\u009A') : null, storePassword, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 350, 'œ') : null));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertValidFrom() {
		string returnValue = this._session.First.GetSslClientCertificate().GetValidFromText();
		return returnValue;
	}
	public byte[] getSslCertEncoded() {
		Array returnValue = this._session.First.GetSslClientCertificate().GetExportData();
		return returnValue as byte[];
	}
	/// <summary>
	/// Edits the current client record through LoadFromData, leaving the record itself in place.
	/// </summary>
	public void setSslCertEncoded(byte[] value) {
		try {
			this._session.First.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 654, 'ʃ') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertEncoded(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertEncoded(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertValidTo() {
		string returnValue = this._session.First.GetSslClientCertificate().GetValidToText();
		return returnValue;
	}
	public string getSslCertEnhancedKeyUsage() {
		string returnValue = this._session.First.GetSslClientCertificate().GetEnhancedKeyUsage();
		return returnValue;
	}
	public void setSslCertEnhancedKeyUsage(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().SetEnhancedKeyUsage(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertSshPublicKey() {
		string returnValue = this._session.First.GetSslClientCertificate().GetSshPublicKey();
		return returnValue;
	}
	public string getSslCertSerialNumber() {
		string returnValue = this._session.First.GetSslClientCertificate().GetSerialNumber();
		return returnValue;
	}
	public string getSslCertTextData() {
		object returnValue = this._session.First.GetSslClientCertificate().GetTextData();
		return (string) returnValue;
	}
	public bool getSslCertHasPrivateKey() {
		bool returnValue = this._session.First.GetSslClientCertificate().HasPrivateKey();
		return returnValue;
	}
	public string getSslCertKeyContainer() {
		string returnValue = this._session.First.GetSslClientCertificate().GetKeyContainer();
		return returnValue;
	}
	public string getSslCertCharData() {
		string returnValue = this._session.First.GetSslClientCertificate().GetCharData();
		return returnValue;
	}
	public string getSslCertKeyAlgorithm() {
		string returnValue = this._session.First.GetSslClientCertificate().GetKeyAlgorithmName();
		return returnValue;
	}
	public void setSslCertKeyAlgorithm(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().SetKeyAlgorithm(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslCertVersion() {
		int returnValue = this._session.First.GetSslClientCertificate().GetVersion();
		return returnValue;
	}
	public string getSslCertFriendlyName() {
		string returnValue = this._session.First.GetSslClientCertificate().GetFriendlyName();
		return returnValue;
	}
	public string getSslCertSubjectSummary() {
		object returnValue = this._session.First.GetSslClientCertificate().GetSubjectSummary();
		return returnValue as string;
	}
	public byte[] getSslCertStore() {
		object returnValue = this._session.First.GetSslClientCertificate().GetStoreBytes();
		return (byte[]) returnValue;
	}
	public void setSslCertStore(byte[] value) {
		try {
			this._session.First.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 929, 'ά') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertStore(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertStore(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertStorePath() {
		object returnValue = this._session.First.GetSslClientCertificate().GetDotNetLabelText();
		return (string) returnValue;
	}
	public void setSslCertStorePath(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().SetStorePath(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslCertStoreTypeCode() {
		int returnValue = this._session.First.GetSslClientCertificate().GetStoreType();
		return returnValue;
	}
	/// <summary>
	/// Same eighteen-way mapping as the accepted-server store type. For example, code 3 returns
	/// "PFXBLOB".
	/// </summary>
	public string getSslCertStoreType() {
		try {
			int result = getSslCertStoreTypeCode();
			switch ((SSHAuthModes) result) {
				case SSHAuthModes.USER: return "USER";
				case SSHAuthModes.MACHINE: return "MACHINE";
				case SSHAuthModes.PFXFILE: return "PFXFILE";
				case SSHAuthModes.PFXBLOB: return "PFXBLOB";
				case SSHAuthModes.JKSFILE: return "JKSFILE";
				case SSHAuthModes.JKSBLOB: return "JKSBLOB";
				case SSHAuthModes.PEMKEY_FILE: return "PEMKEY_FILE";
				case SSHAuthModes.PEMKEY_BLOB: return "PEMKEY_BLOB";
				case SSHAuthModes.PUBLIC_KEY_FILE: return "PUBLIC_KEY_FILE";
				case SSHAuthModes.PUBLIC_KEY_BLOB: return "PUBLIC_KEY_BLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_BLOB: return "SSHPUBLIC_KEY_BLOB";
				case SSHAuthModes.P7BFILE: return "P7BFILE";
				case SSHAuthModes.P7BBLOB: return "P7BBLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_FILE: return "SSHPUBLIC_KEY_FILE";
				case SSHAuthModes.PPKFILE: return "PPKFILE";
				case SSHAuthModes.PPKBLOB: return "PPKBLOB";
				case SSHAuthModes.XMLFILE: return "XMLFILE";
				case SSHAuthModes.XMLBLOB: return "XMLBLOB";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 1016, 920));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertStoreTypeCode(int value) {
		try {
			this._session.First.GetSslClientCertificate().SetStoreType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslCertStoreType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 139, 130);
			if (switchVariable != null) {
				// LookupTable271 is a separate static table for the client slot with the same
				// contents as the other two.
				if (LookupTables.LookupTable271 == null)
				{
					LookupTables.LookupTable271 = new Dictionary<string, int>(18) {
						{"USER", 0},
						{"MACHINE", 1},
						{"PFXFILE", 2},
						{"PFXBLOB", 3},
						{"JKSFILE", 4},
						{"JKSBLOB", 5},
						{"PEMKEY_FILE", 6},
						{"PEMKEY_BLOB", 7},
						{"PUBLIC_KEY_FILE", 8},
						{"PUBLIC_KEY_BLOB", 9},
						{"SSHPUBLIC_KEY_BLOB", 10},
						{"P7BFILE", 11},
						{"P7BBLOB", 12},
						{"SSHPUBLIC_KEY_FILE", 13},
						{"PPKFILE", 14},
						{"PPKBLOB", 15},
						{"XMLFILE", 16},
						{"XMLBLOB", 17}
					};
				}
				int sshAuthModeEnum;
				if (LookupTables.LookupTable271.TryGetValue(switchVariable, out sshAuthModeEnum))
				{
					switch(sshAuthModeEnum) {
						case 0: setSslCertStoreTypeCode((int) SSHAuthModes.USER); return;
						case 1: setSslCertStoreTypeCode((int) SSHAuthModes.MACHINE); return;
						case 2: setSslCertStoreTypeCode((int) SSHAuthModes.PFXFILE); return;
						case 3: setSslCertStoreTypeCode((int) SSHAuthModes.PFXBLOB); return;
						case 4: setSslCertStoreTypeCode((int) SSHAuthModes.JKSFILE); return;
						case 5: setSslCertStoreTypeCode((int) SSHAuthModes.JKSBLOB); return;
						case 6: setSslCertStoreTypeCode((int) SSHAuthModes.PEMKEY_FILE); return;
						case 7: setSslCertStoreTypeCode((int) SSHAuthModes.PEMKEY_BLOB); return;
						case 8: setSslCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_FILE); return;
						case 9: setSslCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_BLOB); return;
						case 10: setSslCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_BLOB); return;
						case 11: setSslCertStoreTypeCode((int) SSHAuthModes.P7BFILE); return;
						case 12: setSslCertStoreTypeCode((int) SSHAuthModes.P7BBLOB); return;
						case 13: setSslCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_FILE); return;
						case 14: setSslCertStoreTypeCode((int) SSHAuthModes.PPKFILE); return;
						case 15: setSslCertStoreTypeCode((int) SSHAuthModes.PPKBLOB); return;
						case 16: setSslCertStoreTypeCode((int) SSHAuthModes.XMLFILE); return;
						case 17: setSslCertStoreTypeCode((int) SSHAuthModes.XMLBLOB); return;
					}
				}
			}
			throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", sValue, "' is invalid.", 'ȍ', 'Ȇ'));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertSubject() {
		string returnValue = this._session.First.GetSslClientCertificate().GetSubjectName();
		return returnValue;
	}
	/// <summary>
	/// Loads by subject into the current client record rather than building a new one.
	/// </summary>
	public void setSslCertSubject(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().LoadBySubject(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertSubjectAltNames() {
		string returnValue = this._session.First.GetSslClientCertificate().GetSubjectAltNameText();
		return returnValue;
	}
	public string getSslCertThumbprint() {
		object returnValue = this._session.First.GetSslClientCertificate().GetThumbprintText();
		return (string) returnValue;
	}
	public string getSslCertIssuer() {
		string returnValue = this._session.First.GetSslClientCertificate().GetIssuerText();
		return returnValue;
	}
	public string getSslCertKeyUsage() {
		string returnValue = this._session.First.GetSslClientCertificate().GetKeyUsageText();
		return returnValue;
	}
	public void setSslCertKeyUsage(string sValue) {
		try {
			this._session.First.GetSslClientCertificate().SetKeyUsageText(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslCertKeyUsageFlags() {
		int returnValue = this._session.First.GetSslClientCertificate().GetKeyUsageFlags();
		return returnValue;
	}
	public void setSslCertKeyUsageFlags(int value) {
		try {
			this._session.First.GetSslClientCertificate().SetKeyUsageFlags(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslCertPrivateKeyName() {
		string returnValue = this._session.First.GetSslClientCertificate().GetPrivateKeyName();
		return returnValue;
	}
	#endregion

	#region SSLServerCert
	/// <summary>
	/// The peer certificate slot has no reset and no whole-record setters. Its setters edit the
	/// record GetPeerCertificate returns.
	/// </summary>
	public string getSslServerCertValidFrom() {
		string returnValue = this._session.First.GetPeerCertificate().GetValidFromText();
		return returnValue;
	}
	public byte[] getSslServerCertEncoded() {
		Array returnValue = this._session.First.GetPeerCertificate().GetExportData();
		return (byte[]) returnValue;
	}
	/// <summary>
	/// A null array is passed as null; otherwise it goes through CloneObject before LoadFromData is
	/// called on the peer record.
	/// </summary>
	public void setSslServerCertEncoded(byte[] value) {
		try {
			this._session.First.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 24, '\u0015') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertEncoded(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertEncoded(string sValue) {
		try {
			this._session.First.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertValidTo() {
		string returnValue = this._session.First.GetPeerCertificate().GetValidToText();
		return returnValue;
	}
	public string getSslServerCertEnhancedKeyUsage() {
		string returnValue = this._session.First.GetPeerCertificate().GetEnhancedKeyUsage();
		return returnValue;
	}
	public void setSslServerCertEnhancedKeyUsage(string sValue) {
		try {
			this._session.First.GetPeerCertificate().SetEnhancedKeyUsage(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertSshPublicKey() {
		string returnValue = this._session.First.GetPeerCertificate().GetSshPublicKey();
		return returnValue;
	}
	public string getSslServerCertSerialNumber() {
		string returnValue = this._session.First.GetPeerCertificate().GetSerialNumber();
		return returnValue;
	}
	public string getSslServerCertTextData() {
		string returnValue = this._session.First.GetPeerCertificate().GetTextData();
		return returnValue;
	}
	public bool getSslServerCertHasPrivateKey() {
		bool returnValue = this._session.First.GetPeerCertificate().HasPrivateKey();
		return returnValue;
	}
	public string getSslServerCertKeyContainer() {
		object returnValue = this._session.First.GetPeerCertificate().GetKeyContainer();
		return (string) returnValue;
	}
	public string getSslServerCertCharData() {
		string returnValue = this._session.First.GetPeerCertificate().GetCharData();
		return returnValue;
	}
	public string getSslServerCertKeyAlgorithm() {
		object returnValue = this._session.First.GetPeerCertificate().GetKeyAlgorithmName();
		return (string) returnValue;
	}
	public void setSslServerCertKeyAlgorithm(string sValue) {
		try {
			this._session.First.GetPeerCertificate().SetKeyAlgorithm(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslServerCertVersion() {
		int returnValue = this._session.First.GetPeerCertificate().GetVersion();
		return returnValue;
	}
	public string getSslServerCertFriendlyName() {
		object returnValue = this._session.First.GetPeerCertificate().GetFriendlyName();
		return (string) returnValue;
	}
	public string getSslServerCertSubjectSummary() {
		string returnValue = this._session.First.GetPeerCertificate().GetSubjectSummary();
		return returnValue;
	}
	public byte[] getSslServerCertStore() {
		object returnValue = this._session.First.GetPeerCertificate().GetStoreBytes();
		return (byte[]) returnValue;
	}
	public void setSslServerCertStore(byte[] value) {
		try {
			this._session.First.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 609, 'ɬ') : null);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertStore(byte[] buffer, int startIndex, int length) {
		try {
			this._session.First.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, startIndex, length));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertStore(string sValue) {
		try {
			this._session.First.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(sValue));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertStorePath() {
		string returnValue = this._session.First.GetPeerCertificate().GetDotNetLabelText();
		return returnValue;
	}
	public void setSslServerCertStorePath(string sValue) {
		try {
			this._session.First.GetPeerCertificate().SetStorePath(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslServerCertStoreTypeCode() {
		int returnValue = this._session.First.GetPeerCertificate().GetStoreType();
		return returnValue;
	}
	/// <summary>
	/// Same mapping as the other two store-type getters. For example, code 11 returns "P7BFILE",
	/// and code 18 falls through to default.
	/// </summary>
	public string getSslServerCertStoreType() {
		try {
			int result = this.getSslServerCertStoreTypeCode();
			switch ((SSHAuthModes) result) {
				case SSHAuthModes.USER: return "USER";
				case SSHAuthModes.MACHINE: return "MACHINE";
				case SSHAuthModes.PFXFILE: return "PFXFILE";
				case SSHAuthModes.PFXBLOB: return "PFXBLOB";
				case SSHAuthModes.JKSFILE: return "JKSFILE";
				case SSHAuthModes.JKSBLOB: return "JKSBLOB";
				case SSHAuthModes.PEMKEY_FILE: return "PEMKEY_FILE";
				case SSHAuthModes.PEMKEY_BLOB: return "PEMKEY_BLOB";
				case SSHAuthModes.PUBLIC_KEY_FILE: return "PUBLIC_KEY_FILE";
				case SSHAuthModes.PUBLIC_KEY_BLOB: return "PUBLIC_KEY_BLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_BLOB: return "SSHPUBLIC_KEY_BLOB";
				case SSHAuthModes.P7BFILE: return "P7BFILE";
				case SSHAuthModes.P7BBLOB: return "P7BBLOB";
				case SSHAuthModes.SSHPUBLIC_KEY_FILE: return "SSHPUBLIC_KEY_FILE";
				case SSHAuthModes.PPKFILE: return "PPKFILE";
				case SSHAuthModes.PPKBLOB: return "PPKBLOB";
				case SSHAuthModes.XMLFILE: return "XMLFILE";
				case SSHAuthModes.XMLBLOB: return "XMLBLOB";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) result, "' is invalid.", 10, 106));
			}
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertStoreTypeCode(int value) {
		try {
			this._session.First.GetPeerCertificate().SetStoreType(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setSslServerCertStoreType(string sValue) {
		try {
			if (sValue == null) {
				throw new ConnectionException("The Enum string value can't be null.");
			}
			string switchVariable = EnumParser.TrimText<string>(sValue, 698, 691);
			if (switchVariable != null) {
				// LookupTable272 is the peer slot's own copy of the eighteen-entry table.
				if (LookupTables.LookupTable272 == null)
				{
					LookupTables.LookupTable272 = new Dictionary<string, int>(18) {
						{"USER", 0},
						{"MACHINE", 1},
						{"PFXFILE", 2},
						{"PFXBLOB", 3},
						{"JKSFILE", 4},
						{"JKSBLOB", 5},
						{"PEMKEY_FILE", 6},
						{"PEMKEY_BLOB", 7},
						{"PUBLIC_KEY_FILE", 8},
						{"PUBLIC_KEY_BLOB", 9},
						{"SSHPUBLIC_KEY_BLOB", 10},
						{"P7BFILE", 11},
						{"P7BBLOB", 12},
						{"SSHPUBLIC_KEY_FILE", 13},
						{"PPKFILE", 14},
						{"PPKBLOB", 15},
						{"XMLFILE", 16},
						{"XMLBLOB", 17}
					};
				}
				int sshAuthModeEnum;
				if (LookupTables.LookupTable272.TryGetValue(switchVariable, out sshAuthModeEnum))
				{
					switch(sshAuthModeEnum) {
						case 0: setSslServerCertStoreTypeCode((int) SSHAuthModes.USER); return;
						case 1: setSslServerCertStoreTypeCode((int) SSHAuthModes.MACHINE); return;
						case 2: setSslServerCertStoreTypeCode((int) SSHAuthModes.PFXFILE); return;
						case 3: setSslServerCertStoreTypeCode((int) SSHAuthModes.PFXBLOB); return;
						case 4: setSslServerCertStoreTypeCode((int) SSHAuthModes.JKSFILE); return;
						case 5: setSslServerCertStoreTypeCode((int) SSHAuthModes.JKSBLOB); return;
						case 6: setSslServerCertStoreTypeCode((int) SSHAuthModes.PEMKEY_FILE); return;
						case 7: setSslServerCertStoreTypeCode((int) SSHAuthModes.PEMKEY_BLOB); return;
						case 8: setSslServerCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_FILE); return;
						case 9: setSslServerCertStoreTypeCode((int) SSHAuthModes.PUBLIC_KEY_BLOB); return;
						case 10: setSslServerCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_BLOB); return;
						case 11: setSslServerCertStoreTypeCode((int) SSHAuthModes.P7BFILE); return;
						case 12: setSslServerCertStoreTypeCode((int) SSHAuthModes.P7BBLOB); return;
						case 13: setSslServerCertStoreTypeCode((int) SSHAuthModes.SSHPUBLIC_KEY_FILE); return;
						case 14: setSslServerCertStoreTypeCode((int) SSHAuthModes.PPKFILE); return;
						case 15: setSslServerCertStoreTypeCode((int) SSHAuthModes.PPKBLOB); return;
						case 16: setSslServerCertStoreTypeCode((int) SSHAuthModes.XMLFILE); return;
						case 17: setSslServerCertStoreTypeCode((int) SSHAuthModes.XMLBLOB); return;
					}
				}
			}
			throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", sValue, "' is invalid.", 'ė', 'Ĝ'));
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertSubject() {
		object returnValue = this._session.First.GetPeerCertificate().GetSubjectName();
		return returnValue as string;
	}
	public void setSslServerCertSubject(string sValue) {
		try {
			this._session.First.GetPeerCertificate().LoadBySubject(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertSubjectAltNames() {
		string returnValue = this._session.First.GetPeerCertificate().GetSubjectAltNameText();
		return returnValue;
	}
	public string getSslServerCertThumbprint() {
		string returnValue = this._session.First.GetPeerCertificate().GetThumbprintText();
		return returnValue;
	}
	public string getSslServerCertIssuer() {
		string returnValue = this._session.First.GetPeerCertificate().GetIssuerText();
		return returnValue;
	}
	public string getSslServerCertKeyUsage() {
		string returnValue = this._session.First.GetPeerCertificate().GetKeyUsageText();
		return returnValue;
	}
	public void setSslServerCertKeyUsage(string sValue) {
		try {
			this._session.First.GetPeerCertificate().SetKeyUsageText(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public int getSslServerCertKeyUsageFlags() {
		int returnValue = this._session.First.GetPeerCertificate().GetKeyUsageFlags();
		return returnValue;
	}
	public void setSslServerCertKeyUsageFlags(int value) {
		try {
			this._session.First.GetPeerCertificate().SetKeyUsageFlags(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getSslServerCertPrivateKeyName() {
		string returnValue = this._session.First.GetPeerCertificate().GetPrivateKeyName();
		return returnValue;
	}
	#endregion

	#region Timeout, transfer and user
	/// <summary>
	/// Starts at 60, the value the constructor writes, unless an earlier failure skipped that
	/// default step.
	/// </summary>
	public int getTimeout() {
		int returnValue = this._session.First.GetTimeoutSetting();
		return returnValue;
	}
	public void setTimeout(int value) {
		try {
			this._session.First.SetTimeoutSetting(value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The as conversion yields null when the client holds nothing and also when it holds a value
	/// that is not a byte[].
	/// </summary>
	public byte[] getTransferredData() {
		object returnValue = this._session.First.GetReceivedBytes();
		return returnValue as byte[];
	}
	/// <summary>
	/// The as conversion yields null for a non-string user value. The constructor writes an empty
	/// user string by default.
	/// </summary>
	public string getUser() {
		object returnValue = this._session.First.GetRequestUser();
		return returnValue as string;
	}
	public void setUser(string sValue) {
		try {
			this._session.First.SetRequestUser(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region XML navigation
	/// <summary>
	/// The namespace and element lists follow the indexed pattern: the count comes from CountItems,
	/// each element is cast to PropertyEntry or XmlNode, and no exception is wrapped.
	/// </summary>
	public int getNamespaceCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetNamespaceList(), 81, '\u001D');
		return returnValue;
	}
	public string getNamespaceKey(int columnIndex) {
		object returnValue = ((PropertyEntry)ListItemGetter.x<ArrayList>(this._session.First.GetNamespaceList(), columnIndex, 'ǲ', 451)).GetKey();
		return (string) returnValue;
	}
	public string getNamespaceValue(int columnIndex) {
		string returnValue = ((PropertyEntry)ListItemGetter.x<ArrayList>(this._session.First.GetNamespaceList(), columnIndex, 'ū', 346)).GetValue();
		return returnValue;
	}
	public string getNamespacePrefix(int columnIndex) {
		string returnValue = ((PropertyEntry)ListItemGetter.x<ArrayList>(this._session.First.GetNamespaceList(), columnIndex, 'ʯ', 670)).GetPrefix();
		return returnValue;
	}
	public string getNamespaceContent(int columnIndex) {
		object returnValue = ((PropertyEntry)ListItemGetter.x<ArrayList>(this._session.First.GetNamespaceList(), columnIndex, 'Ǩ', 473)).GetContent();
		return (string) returnValue;
	}
	public int getElementCount() {
		int returnValue = Pop3Connection.CountItems<ArrayList>(this._session.First.GetElementList(), 523, 'ɇ');
		return returnValue;
	}
	public string getElementPrefix(int columnIndex) {
		string returnValue = ((XmlNode)ListItemGetter.x<ArrayList>(this._session.First.GetElementList(), columnIndex, 'ê', 219)).GetPrefix();
		return returnValue;
	}
	public string getElementNamespace(int columnIndex) {
		string returnValue = ((XmlNode)ListItemGetter.x<ArrayList>(this._session.First.GetElementList(), columnIndex, '͇', 886)).GetNamespace();
		return returnValue;
	}
	public string getElementName(int columnIndex) {
		string returnValue = ((XmlNode)ListItemGetter.x<ArrayList>(this._session.First.GetElementList(), columnIndex, '̖', 807)).GetLookupText();
		return returnValue;
	}
	public string getElementText(int columnIndex) {
		object returnValue = ((XmlNode)ListItemGetter.x<ArrayList>(this._session.First.GetElementList(), columnIndex, 'ž', 335)).GetTextContent();
		return (string) returnValue;
	}
	public string getNodeName() {
		string returnValue = this._session.First.GetNodeName();
		return returnValue;
	}
	public string getNodeValue() {
		object returnValue = this._session.First.GetNodeValue();
		return returnValue as string;
	}
	public string getNodeText() {
		string returnValue = this._session.First.GetNodeText();
		return returnValue;
	}
	public string getPath() {
		string returnValue = this._session.First.GetNodeNamespace();
		return returnValue;
	}
	/// <summary>
	/// Passes the value to AppendPathSegment, the same call the constructor makes with an empty
	/// string.
	/// </summary>
	public void setPath(string sValue) {
		try {
			this._session.First.AppendPathSegment(sValue);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getNodeAttribute() {
		string returnValue = this._session.First.GetNodeAttribute();
		return returnValue;
	}
	public string getNodeContent() {
		string returnValue = this._session.First.GetNodeContent();
		return returnValue;
	}
	public string getNodeInnerText() {
		string returnValue = this._session.First.GetNodeInnerText();
		return returnValue;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Returns the client's result through as, so a non-string comes back as null. Only the client
	/// call sits inside the try, so the conversion cannot raise a wrapped exception.
	/// </summary>
	public string getConfig(string param) {
		object returnValue;
		try {
			returnValue = this._session.First.b(param);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
		return returnValue as string;
	}
	public void createEntry() {
		try {
			this._session.First.CreateEntry();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Passes method, url and data to the client unchanged. This and the other command methods
	/// below each wrap a ConnectionException in MelmeTroException.
	/// </summary>
	public void send(string method, string url, string data) {
		try {
			this._session.First.Send(method, url, data);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void deleteEntry() {
		try {
			this._session.First.DeleteEntry();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public string getEntryProperty(string path) {
		string returnValue;
		try {
			returnValue = this._session.First.GetPropertyValue(path);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
		return returnValue;
	}
	public void loadMetadata() {
		try {
			this._session.First.LoadMetadata();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The bool from PathExists is returned directly from inside the try.
	/// </summary>
	public bool pathExists(string path) {
		try {
			return this._session.First.PathExists(path);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void executeQuery() {
		try {
			this._session.First.ExecuteQuery();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// Calls ResetState on the client. This wrapper keeps no settings of its own to clear, and the
	/// listener in Second is left as it is.
	/// </summary>
	public void reset() {
		try {
			this._session.First.ResetState();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void setEntryProperty(string path, string value) {
		try {
			this._session.First.SetPropertyValue(path, value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	/// <summary>
	/// The select methods pass the name to the client unchanged, and the client decides what a name
	/// it does not know does.
	/// </summary>
	public void selectEntitySet(string name) {
		try {
			this._session.First.SelectEntitySet(name);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void selectProperty(string name) {
		try {
			this._session.First.SelectProperty(name);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void selectComplexType(string name) {
		try {
			this._session.First.SelectComplexType(name);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void updateEntry() {
		try {
			this._session.First.UpdateEntry();
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	public void writeEntryXml(string path, string value) {
		try {
			this._session.First.WriteEntryXml(path, value);
		}
		catch(ConnectionException ex) {
			throw new MelmeTroException(ex);
		}
	}
	#endregion

	#region Events
	/// <summary>
	/// The handlers are virtual so a subclass can intercept them. Because the explicit interface
	/// members call these handlers, an override sees every forwarded callback. Each handler returns
	/// silently when no listener is set.
	/// </summary>
	public virtual void onStatusMessage(int code, string message) {
		if (this._session.Second != null) {
			this._session.Second.SetStatusMessage(code, message);
		}
	}
	public virtual void onErrorMessage(int code, string message) {
		if (this._session.Second != null) {
			this._session.Second.SetErrorMessage(code, message);
		}
	}
	public virtual void onTimeout(int value) {
		if (this._session.Second != null) {
			this._session.Second.SetTimeout(value);
		}
	}
	public virtual void onUserName(string userName) {
		if (this._session.Second != null) {
			this._session.Second.SetUserName(userName);
		}
	}
	/// <summary>
	/// The four strings reach SetCredentials in the same order they arrive.
	/// </summary>
	public virtual void onCredentials(string first, string second, string third, string fourth) {
		if (this._session.Second != null) {
			this._session.Second.SetCredentials(first, second, third, fourth);
		}
	}
	public virtual void onProgress(int code, string message) {
		if (this._session.Second != null) {
			this._session.Second.NotifyProgress(code, message);
		}
	}
	public virtual void onHeader(string field, string value) {
		if (this._session.Second != null) {
			this._session.Second.SetHeader(field, value);
		}
	}
	public virtual void onOption(string name, string value, bool flag) {
		if (this._session.Second != null) {
			this._session.Second.SetOption(name, value, flag);
		}
	}
	public virtual void onEndpoint(string first, string second, string third, string fourth, string fifth, bool flag) {
		if (this._session.Second != null) {
			this._session.Second.ConfigureEndpoint(first, second, third, fourth, fifth, flag);
		}
	}
	/// <summary>
	/// Arrays are reference types, so if the listener changes elements of flags, the code that
	/// raised the callback sees the change.
	/// </summary>
	public virtual void onPayload(byte[] data, string first, string second, string third, bool[] flags) {
		if (this._session.Second != null) {
			this._session.Second.SendPayload(data, first, second, third, flags);
		}
	}
	public virtual void onTopic(string topic) {
		if (this._session.Second != null) {
			this._session.Second.SetTopic(topic);
		}
	}
	public virtual void onRetryCount(int count) {
		if (this._session.Second != null) {
			this._session.Second.SetRetryCount(count);
		}
	}
	public virtual void onQueuePath(string path, int index, string name) {
		if (this._session.Second != null) {
			this._session.Second.SetQueuePath(path, index, name);
		}
	}
	/// <summary>
	/// The position is a long, so offsets beyond the int range pass through intact.
	/// </summary>
	public virtual void onChunk(int direction, long position, int length, byte[] data) {
		if (this._session.Second != null) {
			this._session.Second.WriteChunk(direction, position, length, data);
		}
	}
	#endregion

		/// <summary>
		/// Explicit member, reachable only through an IClientSession reference. It forwards to the
		/// virtual onPayload, passing accept as the flags array.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			onPayload(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit IClientSession member that forwards message to onTopic.
		/// </summary>
		void IClientSession.uN(string message)
		{
			onTopic(message);
		}
		/// <summary>
		/// The IConnectionWriter callbacks each forward to one on* handler: OnOpen to onUserName,
		/// OnFieldDefined to onCredentials, OnFieldEncoding to onOption and OnStatus to
		/// onStatusMessage.
		/// </summary>
		void IConnectionWriter.OnOpen(string strDataSource) { onUserName(strDataSource); }
		void IConnectionWriter.OnFieldDefined(string strDataSource, string strFieldName, string strFieldType, string strDisplayType) { onCredentials(strDataSource, strFieldName, strFieldType, strDisplayType); }
		void IConnectionWriter.OnFieldEncoding(string strDataSource, string strFieldName, bool blnElementEncoding) { onOption(strDataSource, strFieldName, blnElementEncoding); }
		void IConnectionWriter.OnStatus(int intConnectionId, string strPropertyName) { onStatusMessage(intConnectionId, strPropertyName); }
		/// <summary>
		/// OnValue goes to onErrorMessage, OnBegin passes its connection id to onTimeout, and
		/// OnProperty goes to onProgress.
		/// </summary>
		void IConnectionWriter.OnValue(int intConnectionId, string strPropertyName) { onErrorMessage(intConnectionId, strPropertyName); }
		void IConnectionWriter.OnBegin(int intConnectionId) { onTimeout(intConnectionId); }
		void IConnectionWriter.OnProperty(int intConnectionId, string strPropertyName) { onProgress(intConnectionId, strPropertyName); }
		/// <summary>
		/// OnKey goes to onHeader, and OnSource passes its five strings and flag to onEndpoint in
		/// the same order.
		/// </summary>
		void IConnectionWriter.OnKey(string strDataSource, string strPublicKey) { onHeader(strDataSource, strPublicKey); }
		void IConnectionWriter.OnSource(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal) { onEndpoint(strDataSource, strService, strServiceURL, strFolder, strResourceName, blnOriginal); }
		/// <summary>
		/// OnEnd passes its connection id to onRetryCount, and OnLog goes to onQueuePath with its
		/// level as the int argument.
		/// </summary>
		void IConnectionWriter.OnEnd(int intConnectionId) { onRetryCount(intConnectionId); }
		void IConnectionWriter.OnLog(string lDataSource, int lLogLevel, string lLogMessage) { onQueuePath(lDataSource, lLogLevel, lLogMessage); }
		/// <summary>
		/// OnWrite passes its id, offset, count and bytes to onChunk unchanged.
		/// </summary>
		void IConnectionWriter.OnWrite(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes) { onChunk(intConnectionId, lngOffset, intBytesToWrite, bBytes); }
	}

}
