/*
 * Exposes a flat set of typed get/set pairs and commands that all forward to one SessionAdapter,
 * which the constructor creates and keeps in state.Owner. Event callbacks travel the other way, to
 * the optional IMessagePublishSink kept in state.Pending. Most accessors reach a setting on the
 * adapter directly. Others go one level deeper, through an object the adapter returns: the
 * firewall config, the request proxy, one of three certificate records, or one of three lists read
 * by position. Integer-coded settings also get a name-based pair that maps each code to a fixed
 * uppercase string and back, and throws on any code or name outside its table. Members that
 * dereference state.Owner need the constructor to have stored an adapter, and must not run after
 * Dispose, which sets it to null.
 */
namespace QuadeRix
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.Common;
	
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Xml.XPath;
	using MelmeTro;
	using MelmeTro.PortOps;

	/// <summary>
	/// Wraps a SessionAdapter held in state.Owner and exposes its settings through typed get/set
	/// pairs. Setters and commands turn a ConnectionException into an MelmeTroException; plain
	/// getters pass calls through without that wrapping.
	/// </summary>
	internal class RemoteConnection : BaseConnection2, IQueryWriter2, IClientSession, IDisposable {
		/// <summary>
		/// Codes for the authentication scheme given to SetAuthMethod. Each one matches the name
		/// GetAuthMethodName returns for it, so AuthNtlm (4) reads back as "NTLM" and AuthOAuth (6)
		/// as "OAUTH".
		/// </summary>
		public const int AuthBasic = 0;
		public const int AuthDigest = 1;
		public const int AuthProprietary = 2;
		public const int AuthNone = 3;
		public const int AuthNtlm = 4;
		public const int AuthNegotiate = 5;
		public const int AuthOAuth = 6;

		/// <summary>
		/// Codes accepted by SetSslMode and named by GetSslModeName: 0 is "NEVER", 1 is "ALWAYS"
		/// and 2 is "SAME_SCHEME". They are separate from the SSL verify codes, where 0 means
		/// "AUTOMATIC" and "NEVER" is 2.
		/// </summary>
		public const int SslNever = 0;
		public const int SslAlways = 1;
		public const int SslSameScheme = 2;

		/// <summary>
		/// Owner holds the adapter and Pending holds the event listener. Owner is null if the
		/// adapter constructor threw, and again after Dispose; any accessor that dereferences it
		/// then throws NullReferenceException. Pending may be null at any time, and that only mutes
		/// the event relays.
		/// </summary>
		private OutputStreamBase.PendingState state;

		/// <summary>
		/// Builds a connection with no listener, so events are dropped until SetListener supplies
		/// one.
		/// </summary>
		public RemoteConnection() : this(null) {}

		public RemoteConnection(IMessagePublishSink events) {
			// The state object is created before anything else, so the field is non-null even if
			// creating the adapter fails below.
			state = new OutputStreamBase.PendingState();

			// Both slots are cleared first. Pending then takes the listener argument, which may
			// itself be null.
			state.Owner = null;
            state.Pending = null;

			state.Pending = events;

			try {
				// The adapter gets this object for both constructor arguments. Owner is assigned
				// before any default is applied, so a failure in a later default step still leaves
				// the adapter in place.
				state.Owner = new SessionAdapter(this, this);
			
				// Defaults applied here are empty strings for the text settings, auth scheme 0
				// (named "BASIC" by GetAuthMethodName), redirect policy 0 (named "NEVER" by
				// GetSslModeName, which reads that policy), timeout 60 and start offset 0. If any
				// of these calls throws a ConnectionException, the catch below swallows it and the
				// defaults after it are skipped.
				state.Owner.SetRequestAccept("");
				state.Owner.SetRequestAuthorization("");
				state.Owner.SetRequestAuthScheme(0);
				// This is the same adapter member that SetKeepAlive calls, so the value passed
				// here is the starting state that setter later replaces.
				state.Owner.c(true);
				state.Owner.SetRedirectPolicy(0);
				((TransferConnection)state.Owner).SetTargetFilePath("");
				state.Owner.SetRequestPassword("");
				// GetReconnectCount reads this same setting, so it returns 60 on a fresh
				// connection unless an earlier default failed.
				state.Owner.SetTimeoutSetting(60);
				state.Owner.SetStartOffset(0);
				state.Owner.SetTargetUrl("");
				state.Owner.SetRequestUser("");
				// These are the members that SetSourceFile and SetTargetName write, so both
				// settings start as empty strings.
				state.Owner.j("");
				state.Owner.w("");
			}
			catch (ConnectionException) {
			}
		}

		/// <summary>
		/// Disposes the adapter and clears Owner, so a second call does nothing. The event relays
		/// keep working afterwards, but any accessor that reaches Owner then throws
		/// NullReferenceException.
		/// </summary>
		public void Dispose() {
			if (state.Owner != null) {
				state.Owner.Dispose();
				state.Owner = null;
			}
		}

		/// <summary>
		/// Replaces the listener that the On* relays forward to. Passing null stops forwarding and
		/// leaves the adapter untouched.
		/// </summary>
		public void SetListener(IMessagePublishSink events) {
			state.Pending = events;
		}

		/// <summary>
		/// Reads the adapter's request-accept setting, which is the value SetUserName writes and
		/// the constructor starts as an empty string.
		/// </summary>
		public string GetUserName() {
			return (string)state.Owner.GetRequestAccept();
		}

		public void SetUserName(string value) {
			// As in every setter here, only a ConnectionException is converted to
			// MelmeTroException; an exception of any other type passes out unchanged.
			try {
				state.Owner.SetRequestAccept(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// GetPassword and SetPassword share the adapter's request-authorization setting, which the
		/// constructor starts as an empty string.
		/// </summary>
		public string GetPassword() {
			return (string)state.Owner.GetRequestAuthorization();
		}

		public void SetPassword(string value) {
			try {
				state.Owner.SetRequestAuthorization(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the raw code without a range check. Codes outside 0 to 6 are rejected only by
		/// GetAuthMethodName.
		/// </summary>
		public int GetAuthMethod() {
			return (int)state.Owner.GetRequestAuthScheme();
		}

		/// <summary>
		/// Only codes 0 to 6 have names. Any other stored code throws, and the exception reaches
		/// the caller as an MelmeTroException.
		/// </summary>
		public string GetAuthMethodName() {
			try {
				// GetAuthMethod is called inside this try, so a ConnectionException thrown while
				// reading is wrapped here, unlike a direct call to GetAuthMethod.
				int value = GetAuthMethod();
				switch (value) {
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
					case 6:
						return "OAUTH";
					default:
						// Example: a stored code of 9 builds the message "The Enum value '9' is
						// invalid.", and the catch below turns it into an MelmeTroException.
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthMethod(int value) {
			try {
				state.Owner.SetRequestAuthScheme(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthMethodName(string value) {
			try {
				// A null name is rejected before parsing, and the catch at the end wraps that
				// ConnectionException like any other.
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The match runs on the result of EnumParser.TrimText, not on value. If that
				// result is not a string, the switch is skipped and the method returns without
				// changing anything.
				object strValue = EnumParser.TrimText(value, 142, 135);
				if (strValue is string) {
					// The switch uses ordinary C# string equality, so the parsed text must match
					// exactly: "BASIC" sets code 0 and "OAUTH" sets 6.
					switch ((string)strValue) {
						case "BASIC":
							SetAuthMethod(0);
							break;
						case "DIGEST":
							SetAuthMethod(1);
							break;
						case "PROPRIETARY":
							SetAuthMethod(2);
							break;
						case "NONE":
							SetAuthMethod(3);
							break;
						case "NTLM":
							SetAuthMethod(4);
							break;
						case "NEGOTIATE":
							SetAuthMethod(5);
							break;
						case "OAUTH":
							SetAuthMethod(6);
							break;
						default:
							// The message quotes the caller's original argument, not the parsed
							// text.
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Read-only here. SetKeepAlive writes a different adapter member, so the two are not a
		/// get/set pair.
		/// </summary>
		public bool IsUsingSsl() {
			return (bool)state.Owner.q();
		}

		public void SetKeepAlive(bool value) {
			try {
				state.Owner.c(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Read-only. It reads the adapter's IsSessionConnected, while SetVerbose below writes
		/// through SetRequestConnected.
		/// </summary>
		public bool IsPassive() {
			return (bool)state.Owner.IsSessionConnected();
		}

		public void SetVerbose(bool value) {
			try {
				state.Owner.SetRequestConnected(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// GetHost and SetHost reach the adapter through Uo and Qd. Only the setter wraps a
		/// ConnectionException.
		/// </summary>
		public string GetHost() {
			return (string)state.Owner.Uo();
		}

		public void SetHost(string value) {
			try {
				state.Owner.Qd(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// RemoveItem, ClearItems, AddItem and AddEntry all work on the same list from GetRequestCookies(). The
		/// indexed Item getters and setters below read that list by position.
		/// </summary>
		public void RemoveItem(int index) {
			// The index is passed on unchecked, so range handling is left to
			// BusException.RemoveItemAt.
			BusException.RemoveItemAt(state.Owner.GetRequestCookies(), index, 'Ɵ', 'Ǚ');
		}

		public void ClearItems() {
			ListClearer.ClearList(state.Owner.GetRequestCookies(), 'J', '\u0019');
		}

		/// <summary>
		/// AddItem adds a Cookie built with no arguments, and AddEntry builds one from its two
		/// strings; both go through SessionHandler.AddToList into the same list.
		/// </summary>
		public void AddItem() {
			SessionHandler.AddToList<ArrayList, object>(state.Owner.GetRequestCookies(), new Cookie(), 733, 696);
		}

		public void AddEntry(string CustomHeaderName, string CustomHeaderValue) {
			SessionHandler.AddToList<ArrayList, object>(state.Owner.GetRequestCookies(), new Cookie(CustomHeaderName, CustomHeaderValue), 577, 548);
		}

		public int GetItemCount() {
			// The count comes from the same GetRequestCookies list that the indexed accessors
			// below read, so valid indexes depend on it.
			return Pop3Connection.CountItems(state.Owner.GetRequestCookies(), 651, 'ˇ');
		}

		/// <summary>
		/// Each indexed accessor fetches element i of the GetRequestCookies() list and casts it to Cookie. An
		/// element of any other type fails the cast.
		/// </summary>
		public string GetItemName(int i) {
			// Returns GetDomain of element i. GetItemValue returns its GetExpires and GetItemPath
			// returns its GetName, so each accessor name maps to one fixed Cookie member.
			return (string)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'Ÿ', 329)).GetDomain();
		}

		public string GetItemValue(int i) {
			return (string)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'ɍ', 636)).GetExpires();
		}

		public string GetItemPath(int i) {
			return (string)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'ɂ', 627)).GetName();
		}

		/// <summary>
		/// SetItemPath writes the Cookie's name, which GetItemPath reads back through GetName on
		/// the same element.
		/// </summary>
		public void SetItemPath(int i, string value) {
			try {
				((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, '̸', 777)).SetName(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetItemTitle(int i) {
			return (string)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'Æ', 247)).GetFrameworkLabel();
		}

		public bool IsItemEnabled(int i) {
			// Returns the element's GetSecure flag as the enabled state. There is no matching
			// setter.
			return (bool)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'Ǌ', 507)).GetSecure();
		}

		public string GetItemDescription(int i) {
			return (string)((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, 'Ο', 942)).GetValue();
		}

		/// <summary>
		/// SetItemDescription writes the Cookie's value, which GetItemDescription reads back
		/// through GetValue.
		/// </summary>
		public void SetItemDescription(int i, string value) {
			try {
				((Cookie)ListItemGetter.x(state.Owner.GetRequestCookies(), i, '\u0380', 945)).SetValue(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SendEmptyRequest() {
			try {
				// Hands the adapter a newly constructed FirewallSettings instead of editing the
				// current config. The proxy accessors below work on whatever GetFirewallConfig
				// returns afterwards.
				state.Owner.ApplyFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool IsProxyEnabled() {
			// Reads GetFrameworkLabel on the firewall config as the enabled flag, while
			// SetProxyEnabled writes SetAutoDetect on that same config object.
			return (bool)state.Owner.GetFirewallConfig().GetFrameworkLabel();
		}

		public void SetProxyEnabled(bool value) {
			try {
				state.Owner.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetProxyType() {
			// Returns the raw firewall type code. Only 0 to 3 have names in GetProxyTypeName.
			return (int)state.Owner.GetFirewallConfig().GetFirewallType();
		}

		/// <summary>
		/// Only codes 0 to 3 have names. Any other code throws, wrapped in an MelmeTroException.
		/// </summary>
		public string GetProxyTypeName() {
			try {
				// The read happens inside the try, so a ConnectionException from the firewall
				// config is wrapped as well.
				int value = GetProxyType();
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
						// Example: a stored code of 4 throws "The Enum value '4' is invalid.",
						// wrapped as MelmeTroException.
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetProxyType(int value) {
			try {
				state.Owner.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetProxyTypeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// This parser tests the TrimText result against null and casts it to string. A
				// non-null result of another type would throw InvalidCastException, and that is
				// not converted by the catch.
				object strValue = EnumParser.TrimText(value, 201, 192);
				if (strValue != null) {
					// Names are tried in the order NONE, TUNNEL, SOCKS4, SOCKS5, using
					// SendFileOpBase.AreEqual, so the comparison rules are those of that helper. A
					// match on "SOCKS5" sets code 3.
					if (SendFileOpBase.AreEqual((string)strValue, "NONE", 'ǎ', 'ǳ')) {
						this.SetProxyType(0);
					} else if (SendFileOpBase.AreEqual((string)strValue, "TUNNEL", 'ʖ', 'ʫ')) {
						this.SetProxyType(1);
					} else if (SendFileOpBase.AreEqual((string)strValue, "SOCKS4", 'ý', 'À')) {
						this.SetProxyType(2);
					} else if (SendFileOpBase.AreEqual((string)strValue, "SOCKS5", 'Ǡ', 'ǝ')) {
						this.SetProxyType(3);
					}
					else {
						// Reached only when TrimText gave text that matched no name. A null
						// TrimText result skips this and leaves the type unchanged.
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetProxyHost() {
			return (string)state.Owner.GetFirewallConfig().GetHost();
		}

		public void SetProxyHost(string value) {
			try {
				// The host string is stored on the firewall config as given, with no check here.
				state.Owner.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetProxyUser() {
			return (string)state.Owner.GetFirewallConfig().GetPassword();
		}

		public void SetProxyUser(string value) {
			try {
				state.Owner.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetProxyPort() {
			// The port is an int passed through with no range check in this class.
			return (int)state.Owner.GetFirewallConfig().GetPort();
		}

		public void SetProxyPort(int value) {
			try {
				state.Owner.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetProxyPassword() {
			return (string)state.Owner.GetFirewallConfig().GetUser();
		}

		public void SetProxyPassword(string value) {
			try {
				state.Owner.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetSslMode() {
			// The SSL mode is stored as the adapter's redirect policy. The constructor sets it to
			// 0, so GetSslModeName returns "NEVER" on a fresh connection.
			return (int)state.Owner.GetRedirectPolicy();
		}

		/// <summary>
		/// Only codes 0 to 2 have names. Any other code throws, wrapped in an MelmeTroException.
		/// </summary>
		public string GetSslModeName() {
			try {
				// Reading inside the try means a ConnectionException from the adapter is wrapped
				// here, but not by a direct GetSslMode call.
				int value = this.GetSslMode();
				switch (value) {
					case 0:
						return "NEVER";
					case 1:
						return "ALWAYS";
					case 2:
						return "SAME_SCHEME";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslMode(int value) {
			try {
				state.Owner.SetRedirectPolicy(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslModeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Same structure as SetProxyTypeName: a null TrimText result changes nothing and a
				// string that matches no name throws. Example: "SAME_SCHEME" sets code 2.
				object strValue = EnumParser.TrimText(value, 660, 669);
				if (strValue != null) {
					if (SendFileOpBase.AreEqual((string)strValue, "NEVER", 'ɮ', 'ɓ')) {
						this.SetSslMode(0);
					} else if (SendFileOpBase.AreEqual((string)strValue, "ALWAYS", 'α', 'Ό')) {
						this.SetSslMode(1);
					} else if (SendFileOpBase.AreEqual((string)strValue, "SAME_SCHEME", 'ʈ', 'ʵ')) {
						this.SetSslMode(2);
					}
					else {
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetStartupPath() {
			// GetStartupPath and SetStartupPath share the adapter's From setting.
			return (string)state.Owner.GetFrom();
		}

		public void SetStartupPath(string value) {
			try {
				state.Owner.SetFrom(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetRemotePath() {
			// Reads GetHttpMethod, the value SetRemotePath writes through SetHttpVerb.
			return (string)state.Owner.GetHttpMethod();
		}

		public void SetRemotePath(string value) {
			try {
				state.Owner.SetHttpVerb(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool IsRecursive() {
			// Read-only flag taken from the adapter's IsRequestIdle, with no setter in this class.
			return (bool)state.Owner.IsRequestIdle();
		}

		public string GetLocalPath() {
			// GetLocalPath and SetLocalPath share the adapter's if-modified-since setting.
			return (string)state.Owner.GetRequestIfModifiedSince();
		}

		public void SetLocalPath(string value) {
			try {
				state.Owner.SetRequestIfModifiedSince(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetDisplayName() {
			// This pair casts the adapter to TransferConnection, as the constructor does. If the
			// adapter were not that type, the cast would throw InvalidCastException, which the
			// setter's catch does not convert.
			return (string)((TransferConnection)state.Owner).GetTargetFilePath();
		}

		public void SetDisplayName(string value) {
			try {
				((TransferConnection)state.Owner).SetTargetFilePath(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetComment() {
			// GetComment and SetComment share the adapter's range header setting.
			return (string)state.Owner.GetRangeHeader();
		}

		public void SetComment(string value) {
			try {
				state.Owner.SetRangeHeader(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetOwner() {
			// GetOwner and SetOwner share the adapter's extra headers setting, stored as one
			// string.
			return (string)state.Owner.GetExtraHeaders();
		}

		public void SetOwner(string value) {
			try {
				state.Owner.SetExtraHeaders(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The Option accessors read the GetParameters() list by position and cast each element to
		/// TextAccumulator2.
		/// </summary>
		public int GetOptionCount() {
			// The count comes from the same GetParameters list that the indexed option accessors
			// read, so valid indexes depend on it.
			return Pop3Connection.CountItems(state.Owner.GetParameters(), 261, 'ŉ');
		}

		public string GetOptionName(int i) {
			return (string)((TextAccumulator2)ListItemGetter.x(state.Owner.GetParameters(), i, 'Τ', 917)).GetFrameworkLabel();
		}

		/// <summary>
		/// SetOptionValue writes the element's buffer, which GetOptionValue reads back through
		/// GetBuffer on the same element.
		/// </summary>
		public void SetOptionValue(int i, string value) {
			try {
				((TextAccumulator2)ListItemGetter.x(state.Owner.GetParameters(), i, 'Ɏ', 639)).SetBuffer(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetOptionValue(int i) {
			return (string)((TextAccumulator2)ListItemGetter.x(state.Owner.GetParameters(), i, 'ʊ', 699)).GetBuffer();
		}

		/// <summary>
		/// SetOptionName writes the element's text through SetText.
		/// </summary>
		public void SetOptionName(int i, string value) {
			try {
				((TextAccumulator2)ListItemGetter.x(state.Owner.GetParameters(), i, 'Ϝ', 1005)).SetText(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetVersion() {
			// GetVersion and SetVersion share the adapter's request-password setting, which the
			// constructor starts as an empty string.
			return (string)state.Owner.GetRequestPassword();
		}

		public void SetVersion(string value) {
			try {
				state.Owner.SetRequestPassword(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public byte[] GetPayload() {
			// Returns whatever array the adapter holds as post data.
			return (byte[])state.Owner.GetRequestPostData();
		}

		/// <summary>
		/// Passes the caller's array itself, not a clone, unlike the certificate and key setters
		/// further down.
		/// </summary>
		public void SetPayload(byte[] value) {
			try {
				state.Owner.SetRequestPostData(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPayloadSegment(byte[] arr, int startIndex, int count) {
			try {
				// The payload is built from part of arr by EncodingHelper.SliceBytes. This method
				// does no argument checking of its own on startIndex or count.
				state.Owner.SetRequestPostData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPayloadText(string value) {
			try {
				// The text is turned into bytes by EncodingHelper.EncodeDefault before it is
				// stored, so the post data is always bytes whichever setter was used.
				state.Owner.SetRequestPostData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Each of the three request-proxy methods passes a fresh ProxySettings2. Values set
		/// earlier through the Authentication accessors stay on the old object. ResetHostEndpoint
		/// uses the default constructor, SetHostEndpoint adds host and port, and SetHostCredentials
		/// also adds user name and password.
		/// </summary>
		public void ResetHostEndpoint() {
			try {
				state.Owner.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetHostEndpoint(string host, int port) {
			try {
				state.Owner.SetRequestProxy(new ProxySettings2(host, port));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetHostCredentials(string host, int port, string username, string password) {
			try {
				state.Owner.SetRequestProxy(new ProxySettings2(host, port, username, password));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetAuthenticationType() {
			// The Authentication accessors all reach the object returned by GetRequestProxy. This
			// one reads its GetFrameworkLabel value as the type code, and SetAuthenticationType
			// writes it through SetStatus.
			return (int)state.Owner.GetRequestProxy().GetFrameworkLabel();
		}

		public string GetAuthenticationTypeName() {
			try {
				// Knows codes 0 to 5 only. Unlike GetAuthMethodName there is no code 6, so a
				// stored 6 throws and comes out as MelmeTroException.
				int value = GetAuthenticationType();
				switch (value) {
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthenticationType(int value) {
			try {
				state.Owner.GetRequestProxy().SetStatus(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthenticationTypeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Takes the same names as SetAuthMethodName except "OAUTH", which falls to the
				// default case here and throws.
				object strValue = EnumParser.TrimText(value, 573, 564);
				if (strValue is string) {
					switch ((string)strValue) {
						case "BASIC":
							SetAuthenticationType(0);
							break;
						case "DIGEST":
							SetAuthenticationType(1);
							break;
						case "PROPRIETARY":
							SetAuthenticationType(2);
							break;
						case "NONE":
							SetAuthenticationType(3);
							break;
						case "NTLM":
							SetAuthenticationType(4);
							break;
						case "NEGOTIATE":
							SetAuthenticationType(5);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool IsAuthenticationEnabled() {
			// IsAuthenticationEnabled and SetAuthenticationEnabled share the proxy object's
			// enabled flag.
			return (bool)state.Owner.GetRequestProxy().IsEnabled();
		}

		public void SetAuthenticationEnabled(bool value) {
			try {
				state.Owner.GetRequestProxy().SetEnabled(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetAuthenticationLabel() {
			// GetAuthenticationLabel and SetAuthenticationLabel share the proxy object's password
			// field.
			return (string)state.Owner.GetRequestProxy().GetPassword();
		}

		public void SetAuthenticationLabel(string value) {
			try {
				state.Owner.GetRequestProxy().SetPassword(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetAuthenticationBufferSize() {
			// GetAuthenticationBufferSize and SetAuthenticationBufferSize share the proxy object's
			// port field, an int with no range check here.
			return (int)state.Owner.GetRequestProxy().GetPort();
		}

		public void SetAuthenticationBufferSize(int value) {
			try {
				state.Owner.GetRequestProxy().SetPort(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetAuthenticationSource() {
			// GetAuthenticationSource and SetAuthenticationSource share the proxy object's server
			// URL, stored as given.
			return (string)state.Owner.GetRequestProxy().GetServerUrl();
		}

		public void SetAuthenticationSource(string value) {
			try {
				state.Owner.GetRequestProxy().SetServerUrl(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetSslVerifyMode() {
			// Returns the proxy object's mode code without a range check.
			return (int)state.Owner.GetRequestProxy().GetMode();
		}

		/// <summary>
		/// Only codes 0 to 3 have names. Any other code throws, wrapped in an MelmeTroException.
		/// </summary>
		public string GetSslVerifyModeName() {
			try {
				// This table differs from the SSL mode table even where names repeat: "NEVER" is 2
				// here but 0 in GetSslModeName, while "ALWAYS" is 1 in both.
				int value = this.GetSslVerifyMode();
				switch (value) {
					case 0:
						return "AUTOMATIC";
					case 1:
						return "ALWAYS";
					case 2:
						return "NEVER";
					case 3:
						return "TUNNEL";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslVerifyMode(int value) {
			try {
				state.Owner.GetRequestProxy().SetMode(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslVerifyModeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Example: "TUNNEL" sets code 3. A name that matches none of the four, such as
				// "AUTO", throws and is wrapped.
				object strValue = EnumParser.TrimText(value, 435, 442);
				if (strValue != null) {
					if (SendFileOpBase.AreEqual((string)strValue, "AUTOMATIC", '̧', '̚')) {
						this.SetSslVerifyMode(0);
					} else if (SendFileOpBase.AreEqual((string)strValue, "ALWAYS", 'Ĳ', 'ď')) {
						this.SetSslVerifyMode(1);
					} else if (SendFileOpBase.AreEqual((string)strValue, "NEVER", 'ĝ', 'Ġ')) {
						this.SetSslVerifyMode(2);
					} else if (SendFileOpBase.AreEqual((string)strValue, "TUNNEL", 'ƃ', 'ƾ')) {
						this.SetSslVerifyMode(3);
					}
					else {
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetAuthRealm() {
			// GetAuthRealm and SetAuthRealm share the proxy object's user name field.
			return (string)state.Owner.GetRequestProxy().GetUserName();
		}

		public void SetAuthRealm(string value) {
			try {
				state.Owner.GetRequestProxy().SetUserName(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetAuthDomain() {
			// GetAuthDomain and SetAuthDomain share the adapter's referer setting.
			return (string)state.Owner.GetRequestReferer();
		}

		public void SetAuthDomain(string value) {
			try {
				state.Owner.SetRequestReferer(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void ResetCertificate() {
			try {
				// The certificate setters each replace the adapter's trusted-server record with a
				// new CertificateRecord. The record is built from nothing, from a string, from a
				// byte array, or from the four-part form with an algorithm code.
				state.Owner.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificateFile(string value) {
			try {
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificateData(byte[] bblob) {
			try {
				// The blob is cloned before it reaches the record, so the caller may go on
				// changing its own array. A null blob is passed through as null.
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(bblob !=null ? (byte[]) bblob.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificateFields(int algorithm, string kcont, string cipher, string kdef) {
			try {
				// The four-argument forms differ only in whether kcont and kdef are strings or
				// byte arrays. Each byte-array argument is cloned, and strings are passed as they
				// are.
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(algorithm, kcont, cipher, kdef));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificateWithData(int algorithm, string kcont, string cipher, byte[] kdef) {
			try {
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(algorithm, kcont, cipher, kdef !=null ? (byte[]) kdef.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificateWithBlob(int algorithm, byte[] kcont, string cipher, string kdef) {
			try {
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(algorithm, kcont !=null ? (byte[]) kcont.Clone() : null, cipher, kdef));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCertificatePair(int algorithm, byte[] kcont, string cipher, byte[] kdef) {
			try {
				state.Owner.SetTrustedServerCertificate(new CertificateRecord(algorithm, kcont !=null ? (byte[]) kcont.Clone() : null, cipher, kdef !=null ? (byte[]) kdef.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyName() {
			// The Key accessors read and edit the record that GetTrustedServerCertificate
			// currently returns, so after a Set*Certificate* or ResetCertificate call they work on
			// the replacement.
			return (string)state.Owner.GetTrustedServerCertificate().GetValidFromText();
		}

		public byte[] GetKeyData() {
			return (byte[])state.Owner.GetTrustedServerCertificate().GetExportData();
		}

		public void SetKeyData(byte[] value) {
			try {
				// Clones value before loading, as the record constructors above do, and keeps null
				// as null.
				state.Owner.GetTrustedServerCertificate().LoadFromData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyDataSegment(byte[] arr, int startIndex, int count) {
			try {
				// The segment and text forms load bytes produced by EncodingHelper instead of a
				// cloned array.
				state.Owner.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyText(string value) {
			try {
				state.Owner.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyPassphrase() {
			return (string)state.Owner.GetTrustedServerCertificate().GetValidToText();
		}

		public string GetKeyAlias() {
			return (string)state.Owner.GetTrustedServerCertificate().GetEnhancedKeyUsage();
		}

		public void SetKeyAlias(string value) {
			try {
				// SetKeyAlias and GetKeyAlias share the record's enhanced key usage text.
				state.Owner.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyFormat() {
			return (string)state.Owner.GetTrustedServerCertificate().GetSshPublicKey();
		}

		public string GetKeyIssuer() {
			return (string)state.Owner.GetTrustedServerCertificate().GetSerialNumber();
		}

		public string GetKeyComment() {
			return (string)state.Owner.GetTrustedServerCertificate().GetTextData();
		}

		public bool IsKeyEncrypted() {
			// Read-only flag from the record's HasPrivateKey.
			return (bool)state.Owner.GetTrustedServerCertificate().HasPrivateKey();
		}

		public string GetKeyFingerprint() {
			return (string)state.Owner.GetTrustedServerCertificate().GetKeyContainer();
		}

		public string GetKeyType() {
			return (string)state.Owner.GetTrustedServerCertificate().GetCharData();
		}

		public string GetKeyLabel() {
			return (string)state.Owner.GetTrustedServerCertificate().GetKeyAlgorithmName();
		}

		public void SetKeyLabel(string value) {
			try {
				// SetKeyLabel writes SetKeyAlgorithm, and GetKeyLabel reads it back through
				// GetKeyAlgorithmName.
				state.Owner.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetKeyLength() {
			return (int)state.Owner.GetTrustedServerCertificate().GetVersion();
		}

		public string GetKeyUsage() {
			return (string)state.Owner.GetTrustedServerCertificate().GetFriendlyName();
		}

		public string GetKeyAlgorithm() {
			return (string)state.Owner.GetTrustedServerCertificate().GetSubjectSummary();
		}

		public byte[] GetKeyBytes() {
			return (byte[])state.Owner.GetTrustedServerCertificate().GetStoreBytes();
		}

		public void SetKeyBytes(byte[] value) {
			try {
				// Store data gets the same treatment as LoadFromData above: a cloned array, or
				// null as null.
				state.Owner.GetTrustedServerCertificate().SetStoreData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyBytesSegment(byte[] arr, int startIndex, int count) {
			try {
				state.Owner.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyBytesFromText(string value) {
			try {
				state.Owner.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyPath() {
			return (string)state.Owner.GetTrustedServerCertificate().GetDotNetLabelText();
		}

		public void SetKeyPath(string value) {
			try {
				// SetKeyPath writes SetStorePath, while GetKeyPath reads GetDotNetLabelText.
				state.Owner.GetTrustedServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetKeyStoreType() {
			// Returns the raw store type code. GetKeyStoreTypeName maps it to a name.
			return (int)state.Owner.GetTrustedServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Codes 0 to 17 each have a name. Any other code throws, wrapped in an MelmeTroException.
		/// The same table is used for the private and public key stores.
		/// </summary>
		public string GetKeyStoreTypeName() {
			try {
				int value = GetKeyStoreType();
				// Example: code 3 returns "PFXBLOB" and code 13 returns "SSHPUBLIC_KEY_FILE". For
				// SSH public keys the blob form is 10 and the file form 13, unlike the PFX, JKS
				// and PEM pairs, where the file form comes first.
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyStoreType(int value) {
			try {
				state.Owner.GetTrustedServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyStoreTypeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object strValue = EnumParser.TrimText(value, 610, 619);
				// Names map to the codes listed in GetKeyStoreTypeName, so "PPKFILE" sets 14. A
				// TrimText result that is not a string leaves the type unchanged.
				if (strValue is string) {
					switch ((string)strValue) {
						case "USER":
							SetKeyStoreType(0);
							break;
						case "MACHINE":
							SetKeyStoreType(1);
							break;
						case "PFXFILE":
							SetKeyStoreType(2);
							break;
						case "PFXBLOB":
							SetKeyStoreType(3);
							break;
						case "JKSFILE":
							SetKeyStoreType(4);
							break;
						case "JKSBLOB":
							SetKeyStoreType(5);
							break;
						case "PEMKEY_FILE":
							SetKeyStoreType(6);
							break;
						case "PEMKEY_BLOB":
							SetKeyStoreType(7);
							break;
						case "PUBLIC_KEY_FILE":
							SetKeyStoreType(8);
							break;
						case "PUBLIC_KEY_BLOB":
							SetKeyStoreType(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							SetKeyStoreType(10);
							break;
						case "P7BFILE":
							SetKeyStoreType(11);
							break;
						case "P7BBLOB":
							SetKeyStoreType(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							SetKeyStoreType(13);
							break;
						case "PPKFILE":
							SetKeyStoreType(14);
							break;
						case "PPKBLOB":
							SetKeyStoreType(15);
							break;
						case "XMLFILE":
							SetKeyStoreType(16);
							break;
						case "XMLBLOB":
							SetKeyStoreType(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyStoreLocation() {
			// Reads the record's subject name, the value that SetKeyStoreLocation passes to
			// LoadBySubject.
			return (string)state.Owner.GetTrustedServerCertificate().GetSubjectName();
		}

		/// <summary>
		/// Sets the location by calling LoadBySubject on the GetTrustedServerCertificate() record, which is not a plain
		/// field assignment.
		/// </summary>
		public void SetKeyStoreLocation(string value) {
			try {
				state.Owner.GetTrustedServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyStorePassword() {
			return (string)state.Owner.GetTrustedServerCertificate().GetSubjectAltNameText();
		}

		public string GetKeyStoreAlias() {
			return (string)state.Owner.GetTrustedServerCertificate().GetThumbprintText();
		}

		public string GetKeyStoreFile() {
			return (string)state.Owner.GetTrustedServerCertificate().GetIssuerText();
		}

		public string GetKeyStoreName() {
			return (string)state.Owner.GetTrustedServerCertificate().GetKeyUsageText();
		}

		public void SetKeyStoreName(string value) {
			try {
				// SetKeyStoreName and GetKeyStoreName share the record's key usage text.
				state.Owner.GetTrustedServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetKeyStoreSize() {
			// The key usage flags pass to and from the record as a plain int, with no check in
			// this class.
			return (int)state.Owner.GetTrustedServerCertificate().GetKeyUsageFlags();
		}

		public void SetKeyStoreSize(int value) {
			try {
				state.Owner.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyStoreDescription() {
			return (string)state.Owner.GetTrustedServerCertificate().GetPrivateKeyName();
		}

		/// <summary>
		/// The private-key record is reached through SetSslClientCertificate and GetSslClientCertificate, the same way the certificate record
		/// is reached through SetTrustedServerCertificate and GetTrustedServerCertificate.
		/// </summary>
		public void ResetPrivateKey() {
			try {
				// Like ResetCertificate, this hands over a new, empty CertificateRecord instead of
				// clearing fields on the current one.
				state.Owner.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyFile(string value) {
			try {
				state.Owner.SetSslClientCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyBlob(byte[] bblob) {
			try {
				// The blob is cloned before the record is built, and null stays null.
				state.Owner.SetSslClientCertificate(new CertificateRecord(bblob !=null ? (byte[]) bblob.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyFields(int algorithm, string kcont, string cipher, string kdef) {
			try {
				// Strings go in as given. In the neighbouring overloads each byte-array argument
				// is cloned first.
				state.Owner.SetSslClientCertificate(new CertificateRecord(algorithm, kcont, cipher, kdef));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyWithData(int algorithm, string kcont, string cipher, byte[] kdef) {
			try {
				state.Owner.SetSslClientCertificate(new CertificateRecord(algorithm, kcont, cipher, kdef !=null ? (byte[]) kdef.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyWithBlob(int algorithm, byte[] kcont, string cipher, string kdef) {
			try {
				state.Owner.SetSslClientCertificate(new CertificateRecord(algorithm, kcont !=null ? (byte[]) kcont.Clone() : null, cipher, kdef));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyPair(int algorithm, byte[] kcont, string cipher, byte[] kdef) {
			try {
				state.Owner.SetSslClientCertificate(new CertificateRecord(algorithm, kcont !=null ? (byte[]) kcont.Clone() : null, cipher, kdef !=null ? (byte[]) kdef.Clone() : null));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyName() {
			// The private-key getters and setters mirror the Key group one to one, only through
			// GetSslClientCertificate.
			return (string)state.Owner.GetSslClientCertificate().GetValidFromText();
		}

		public byte[] GetPrivateKeyData() {
			return (byte[])state.Owner.GetSslClientCertificate().GetExportData();
		}

		public void SetPrivateKeyData(byte[] value) {
			try {
				// Clones value before loading, and keeps null as null.
				state.Owner.GetSslClientCertificate().LoadFromData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyDataSegment(byte[] arr, int startIndex, int count) {
			try {
				// The segment and text forms load bytes produced by EncodingHelper without a
				// further clone.
				state.Owner.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyText(string value) {
			try {
				state.Owner.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyPassphrase() {
			return (string)state.Owner.GetSslClientCertificate().GetValidToText();
		}

		public string GetPrivateKeyAlias() {
			return (string)state.Owner.GetSslClientCertificate().GetEnhancedKeyUsage();
		}

		public void SetPrivateKeyAlias(string value) {
			try {
				state.Owner.GetSslClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyFormat() {
			return (string)state.Owner.GetSslClientCertificate().GetSshPublicKey();
		}

		public string GetPrivateKeyIssuer() {
			return (string)state.Owner.GetSslClientCertificate().GetSerialNumber();
		}

		public string GetPrivateKeyComment() {
			return (string)state.Owner.GetSslClientCertificate().GetTextData();
		}

		public bool IsPrivateKeyEncrypted() {
			return (bool)state.Owner.GetSslClientCertificate().HasPrivateKey();
		}

		public string GetPrivateKeyFingerprint() {
			return (string)state.Owner.GetSslClientCertificate().GetKeyContainer();
		}

		public string GetPrivateKeyType() {
			return (string)state.Owner.GetSslClientCertificate().GetCharData();
		}

		public string GetPrivateKeyLabel() {
			return (string)state.Owner.GetSslClientCertificate().GetKeyAlgorithmName();
		}

		public void SetPrivateKeyLabel(string value) {
			try {
				state.Owner.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPrivateKeyLength() {
			return (int)state.Owner.GetSslClientCertificate().GetVersion();
		}

		public string GetPrivateKeyUsage() {
			return (string)state.Owner.GetSslClientCertificate().GetFriendlyName();
		}

		public string GetPrivateKeyAlgorithm() {
			return (string)state.Owner.GetSslClientCertificate().GetSubjectSummary();
		}

		public byte[] GetPrivateKeyBytes() {
			return (byte[])state.Owner.GetSslClientCertificate().GetStoreBytes();
		}

		public void SetPrivateKeyBytes(byte[] value) {
			try {
				// Store data is cloned here as well, and null passes through.
				state.Owner.GetSslClientCertificate().SetStoreData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyBytesSegment(byte[] arr, int startIndex, int count) {
			try {
				state.Owner.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyBytesFromText(string value) {
			try {
				state.Owner.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyPath() {
			return (string)state.Owner.GetSslClientCertificate().GetDotNetLabelText();
		}

		public void SetPrivateKeyPath(string value) {
			try {
				// SetPrivateKeyPath writes SetStorePath, while GetPrivateKeyPath reads
				// GetDotNetLabelText.
				state.Owner.GetSslClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPrivateKeyStoreType() {
			return (int)state.Owner.GetSslClientCertificate().GetStoreType();
		}

		public string GetPrivateKeyStoreTypeName() {
			try {
				// Uses the same 18-entry table as GetKeyStoreTypeName, so code 0 returns "USER"
				// and code 17 returns "XMLBLOB".
				int value = GetPrivateKeyStoreType();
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPrivateKeyStoreType(int value) {
			try {
				state.Owner.GetSslClientCertificate().SetStoreType(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The rules are the same as in SetKeyStoreTypeName, applied to the GetSslClientCertificate() record.
		/// </summary>
		public void SetPrivateKeyStoreTypeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Example: "JKSFILE" calls SetPrivateKeyStoreType(4), and an unknown name throws,
				// wrapped as MelmeTroException.
				object strValue = EnumParser.TrimText(value, 132, 141);
				if (strValue is string) {
					switch ((string)strValue) {
						case "USER":
							SetPrivateKeyStoreType(0);
							break;
						case "MACHINE":
							SetPrivateKeyStoreType(1);
							break;
						case "PFXFILE":
							SetPrivateKeyStoreType(2);
							break;
						case "PFXBLOB":
							SetPrivateKeyStoreType(3);
							break;
						case "JKSFILE":
							SetPrivateKeyStoreType(4);
							break;
						case "JKSBLOB":
							SetPrivateKeyStoreType(5);
							break;
						case "PEMKEY_FILE":
							SetPrivateKeyStoreType(6);
							break;
						case "PEMKEY_BLOB":
							SetPrivateKeyStoreType(7);
							break;
						case "PUBLIC_KEY_FILE":
							SetPrivateKeyStoreType(8);
							break;
						case "PUBLIC_KEY_BLOB":
							SetPrivateKeyStoreType(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							SetPrivateKeyStoreType(10);
							break;
						case "P7BFILE":
							SetPrivateKeyStoreType(11);
							break;
						case "P7BBLOB":
							SetPrivateKeyStoreType(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							SetPrivateKeyStoreType(13);
							break;
						case "PPKFILE":
							SetPrivateKeyStoreType(14);
							break;
						case "PPKBLOB":
							SetPrivateKeyStoreType(15);
							break;
						case "XMLFILE":
							SetPrivateKeyStoreType(16);
							break;
						case "XMLBLOB":
							SetPrivateKeyStoreType(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyStoreLocation() {
			return (string)state.Owner.GetSslClientCertificate().GetSubjectName();
		}

		public void SetPrivateKeyStoreLocation(string value) {
			try {
				// As with the trusted-server record, the location is set by LoadBySubject, not by
				// a field assignment.
				state.Owner.GetSslClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyStorePassword() {
			return (string)state.Owner.GetSslClientCertificate().GetSubjectAltNameText();
		}

		public string GetPrivateKeyStoreAlias() {
			return (string)state.Owner.GetSslClientCertificate().GetThumbprintText();
		}

		public string GetPrivateKeyStoreFile() {
			return (string)state.Owner.GetSslClientCertificate().GetIssuerText();
		}

		public string GetPrivateKeyStoreName() {
			return (string)state.Owner.GetSslClientCertificate().GetKeyUsageText();
		}

		public void SetPrivateKeyStoreName(string value) {
			try {
				state.Owner.GetSslClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPrivateKeyStoreSize() {
			return (int)state.Owner.GetSslClientCertificate().GetKeyUsageFlags();
		}

		public void SetPrivateKeyStoreSize(int value) {
			try {
				state.Owner.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyStoreDescription() {
			return (string)state.Owner.GetSslClientCertificate().GetPrivateKeyName();
		}

		/// <summary>
		/// The public-key accessors reach the GetPeerCertificate() record and follow the same layout as the GetTrustedServerCertificate()
		/// and GetSslClientCertificate() groups.
		/// </summary>
		public string GetPublicKeyName() {
			return (string)state.Owner.GetPeerCertificate().GetValidFromText();
		}

		public byte[] GetPublicKeyData() {
			return (byte[])state.Owner.GetPeerCertificate().GetExportData();
		}

		public void SetPublicKeyData(byte[] value) {
			try {
				// Clones value before loading into the peer record, and keeps null as null.
				state.Owner.GetPeerCertificate().LoadFromData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPublicKeyDataSegment(byte[] arr, int startIndex, int count) {
			try {
				// The segment and text forms load bytes from EncodingHelper without a clone.
				state.Owner.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPublicKeyText(string value) {
			try {
				state.Owner.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyPassphrase() {
			return (string)state.Owner.GetPeerCertificate().GetValidToText();
		}

		public string GetPublicKeyAlias() {
			return (string)state.Owner.GetPeerCertificate().GetEnhancedKeyUsage();
		}

		public void SetPublicKeyAlias(string value) {
			try {
				state.Owner.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyFormat() {
			return (string)state.Owner.GetPeerCertificate().GetSshPublicKey();
		}

		public string GetPublicKeyIssuer() {
			return (string)state.Owner.GetPeerCertificate().GetSerialNumber();
		}

		public string GetPublicKeyComment() {
			return (string)state.Owner.GetPeerCertificate().GetTextData();
		}

		public bool IsPublicKeyEncrypted() {
			return (bool)state.Owner.GetPeerCertificate().HasPrivateKey();
		}

		public string GetPublicKeyFingerprint() {
			return (string)state.Owner.GetPeerCertificate().GetKeyContainer();
		}

		public string GetPublicKeyType() {
			return (string)state.Owner.GetPeerCertificate().GetCharData();
		}

		public string GetPublicKeyLabel() {
			return (string)state.Owner.GetPeerCertificate().GetKeyAlgorithmName();
		}

		public void SetPublicKeyLabel(string value) {
			try {
				state.Owner.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPublicKeyLength() {
			return (int)state.Owner.GetPeerCertificate().GetVersion();
		}

		public string GetPublicKeyUsage() {
			return (string)state.Owner.GetPeerCertificate().GetFriendlyName();
		}

		public string GetPublicKeyAlgorithm() {
			return (string)state.Owner.GetPeerCertificate().GetSubjectSummary();
		}

		public byte[] GetPublicKeyBytes() {
			return (byte[])state.Owner.GetPeerCertificate().GetStoreBytes();
		}

		public void SetPublicKeyBytes(byte[] value) {
			try {
				// Store data for the peer record is cloned, as in the other two groups.
				state.Owner.GetPeerCertificate().SetStoreData(value !=null ? (byte[]) value.Clone() : null);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPublicKeyBytesSegment(byte[] arr, int startIndex, int count) {
			try {
				state.Owner.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPublicKeyBytesFromText(string value) {
			try {
				state.Owner.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyPath() {
			return (string)state.Owner.GetPeerCertificate().GetDotNetLabelText();
		}

		public void SetPublicKeyPath(string value) {
			try {
				state.Owner.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPublicKeyStoreType() {
			return (int)state.Owner.GetPeerCertificate().GetStoreType();
		}

		public string GetPublicKeyStoreTypeName() {
			try {
				// Same table as the other two store-type name getters, so a code of 11 returns
				// "P7BFILE".
				int value = GetPublicKeyStoreType();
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetPublicKeyStoreType(int value) {
			try {
				state.Owner.GetPeerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The rules are the same as in SetKeyStoreTypeName, applied to the GetPeerCertificate() record.
		/// </summary>
		public void SetPublicKeyStoreTypeName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Example: "XMLFILE" calls SetPublicKeyStoreType(16). A TrimText result that is
				// not a string leaves the type unchanged.
				object strValue = EnumParser.TrimText(value, 971, 962);
				if (strValue is string) {
					switch ((string)strValue) {
						case "USER":
							SetPublicKeyStoreType(0);
							break;
						case "MACHINE":
							SetPublicKeyStoreType(1);
							break;
						case "PFXFILE":
							SetPublicKeyStoreType(2);
							break;
						case "PFXBLOB":
							SetPublicKeyStoreType(3);
							break;
						case "JKSFILE":
							SetPublicKeyStoreType(4);
							break;
						case "JKSBLOB":
							SetPublicKeyStoreType(5);
							break;
						case "PEMKEY_FILE":
							SetPublicKeyStoreType(6);
							break;
						case "PEMKEY_BLOB":
							SetPublicKeyStoreType(7);
							break;
						case "PUBLIC_KEY_FILE":
							SetPublicKeyStoreType(8);
							break;
						case "PUBLIC_KEY_BLOB":
							SetPublicKeyStoreType(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							SetPublicKeyStoreType(10);
							break;
						case "P7BFILE":
							SetPublicKeyStoreType(11);
							break;
						case "P7BBLOB":
							SetPublicKeyStoreType(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							SetPublicKeyStoreType(13);
							break;
						case "PPKFILE":
							SetPublicKeyStoreType(14);
							break;
						case "PPKBLOB":
							SetPublicKeyStoreType(15);
							break;
						case "XMLFILE":
							SetPublicKeyStoreType(16);
							break;
						case "XMLBLOB":
							SetPublicKeyStoreType(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyStoreLocation() {
			return (string)state.Owner.GetPeerCertificate().GetSubjectName();
		}

		public void SetPublicKeyStoreLocation(string value) {
			try {
				// The location is set by LoadBySubject on the peer record.
				state.Owner.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyStorePassword() {
			return (string)state.Owner.GetPeerCertificate().GetSubjectAltNameText();
		}

		public string GetPublicKeyStoreAlias() {
			return (string)state.Owner.GetPeerCertificate().GetThumbprintText();
		}

		public string GetPublicKeyStoreFile() {
			return (string)state.Owner.GetPeerCertificate().GetIssuerText();
		}

		public string GetPublicKeyStoreName() {
			return (string)state.Owner.GetPeerCertificate().GetKeyUsageText();
		}

		public void SetPublicKeyStoreName(string value) {
			try {
				state.Owner.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetPublicKeyStoreSize() {
			return (int)state.Owner.GetPeerCertificate().GetKeyUsageFlags();
		}

		public void SetPublicKeyStoreSize(int value) {
			try {
				state.Owner.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPublicKeyStoreDescription() {
			return (string)state.Owner.GetPeerCertificate().GetPrivateKeyName();
		}

		public string GetServerName() {
			// Read-only: returns the adapter's status line text.
			return (string)state.Owner.GetStatusLine();
		}

		public int GetReconnectCount() {
			// Reads GetTimeoutSetting, the value that SetTimeout writes and the constructor sets
			// to 60.
			return (int)state.Owner.GetTimeoutSetting();
		}

		public void SetTimeout(int value) {
			try {
				state.Owner.SetTimeoutSetting(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public byte[] GetFrameData() {
			// Returns the adapter's received bytes. The three setters below pass their bytes to dB
			// instead, whole, sliced or encoded from text.
			return (byte[])state.Owner.GetReceivedBytes();
		}

		public void SetFrameData(byte[] value) {
			try {
				// The caller's array is passed as is, without a clone.
				state.Owner.dB(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetFrameDataSegment(byte[] arr, int startIndex, int count) {
			try {
				state.Owner.dB(EncodingHelper.SliceBytes(arr, startIndex, count));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetFrameText(string value) {
			try {
				state.Owner.dB(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public long GetByteOffset() {
			// The offset is a long and the constructor sets it to 0.
			return (long)state.Owner.GetStartOffset();
		}

		public void SetByteOffset(long value) {
			try {
				state.Owner.SetStartOffset(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetBookmark() {
			// Read-only: returns the adapter's response header text.
			return (string)state.Owner.GetResponseHeaderText();
		}

		public string GetPrefix() {
			// GetPrefix and SetPrefix share the adapter's target URL, and GetSuffix and SetSuffix
			// share its request user. The constructor starts both as empty strings.
			return (string)state.Owner.GetTargetUrl();
		}

		public void SetPrefix(string value) {
			try {
				state.Owner.SetTargetUrl(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetSuffix() {
			return (string)state.Owner.GetRequestUser();
		}

		public void SetSuffix(string value) {
			try {
				state.Owner.SetRequestUser(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetEntryCount() {
			// Counts the list returned by L(). GetEntryName and GetEntryLabel read element i of
			// that same list cast to TreeNode, so an element of another type fails the cast.
			return Pop3Connection.CountItems(state.Owner.L(), 847, '̃');
		}

		public string GetEntryName(int i) {
			return (string)((TreeNode)ListItemGetter.x(state.Owner.L(), i, 'ʑ', 672)).GetName();
		}

		public string GetEntryLabel(int i) {
			return (string)((TreeNode)ListItemGetter.x(state.Owner.L(), i, 'Ɔ', 439)).GetContent();
		}

		public string GetSourceName() {
			// The Source and Target accessors forward to single-letter adapter members. Only
			// SetSourceFile, SetTargetName and SetSourceTarget write; the others are read-only.
			return (string)state.Owner.U();
		}

		public string GetSourceFile() {
			return (string)state.Owner.I();
		}

		public void SetSourceFile(string value) {
			try {
				state.Owner.j(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetSourceUser() {
			return (string)state.Owner.P();
		}

		public string GetTargetName() {
			return (string)state.Owner.w();
		}

		public void SetTargetName(string value) {
			try {
				state.Owner.w(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetTargetPath() {
			return (string)state.Owner.n();
		}

		public string GetTargetHost() {
			return (string)state.Owner.A();
		}

		public void SetSourceTarget(string name, string value) {
			try {
				// Passes both strings to the adapter in the order given, name first.
				state.Owner.h(name, value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string ResolvePath(string name) {
			try {
				// Unlike the plain getters, this lookup is wrapped, so a ConnectionException from
				// it comes out as MelmeTroException.
				return (string)state.Owner.b(name);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SendLine(string value) {
			try {
				((ISoapClientEngine)state.Owner).DoDelete(value);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Connect() {
			try {
				// Connect runs the adapter's ProcessEvents and, like the other commands, converts
				// only ConnectionException.
				state.Owner.ProcessEvents();
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKnownHost(string path) {
			try {
				// SetKnownHost calls DoGet with the path, while IsKnownHost asks L(path) and
				// returns its result as a bool. They are separate adapter calls.
				state.Owner.DoGet(path);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool IsKnownHost(string path) {
			try {
				return (bool)state.Owner.L(path);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Register(string path) {
			try {
				state.Owner.y(path);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Flush() {
			try {
				// Flush calls the adapter's Interrupt.
				state.Owner.Interrupt();
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetCommand(string path) {
			try {
				state.Owner.n(path);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Upload(string user) {
			try {
				// Upload passes its argument to DoPost, and Download passes its argument to DoPut.
				state.Owner.DoPost(user);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Download(string path) {
			try {
				state.Owner.DoPut(path);
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void Cancel() {
			try {
				// Cancel calls the parameterless b on the adapter, a different overload from the
				// b(name) that ResolvePath uses.
				state.Owner.b();
			}
			catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public virtual void OnDataReceived(byte[] paramArrayOfByte)
		{
			// Each relay below forwards its arguments unchanged to one IMessagePublishSink method
			// when Pending is set, and does nothing otherwise. They are virtual, so a subclass can
			// act on an event before or instead of forwarding it.
			if (state.Pending != null)
			{
				state.Pending.OnBytesReceived(paramArrayOfByte);
			}
		}
	
		/// <summary>
		/// OnHeaderReceived feeds the sink's OnIntTextMessage. Relay names and sink names differ,
		/// so trace an event by these pairings rather than by name.
		/// </summary>
		public virtual void OnHeaderReceived(int paramInt, string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnIntTextMessage(paramInt, paramString);
			}
		}
	
		public virtual void OnLogMessage(string paramString1, int paramInt, string paramString2)
		{
			if (state.Pending != null)
			{
				state.Pending.OnTripleFieldMessage(paramString1, paramInt, paramString2);
			}
		}
	
		public virtual void OnProgress(int paramInt, string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnStatusUpdate(paramInt, paramString);
			}
		}
	
		public virtual void OnMessage(string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnTextReceived(paramString);
			}
		}
	
		/// <summary>
		/// OnWarning feeds the sink's OnErrorReport, and OnSessionEnded further down feeds
		/// OnWarningReceived.
		/// </summary>
		public virtual void OnWarning(int paramInt, string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnErrorReport(paramInt, paramString);
			}
		}
	
		public virtual void OnInfo(string paramString1, string paramString2)
		{
			if (state.Pending != null)
			{
				state.Pending.OnNamedValue(paramString1, paramString2);
			}
		}
	
		/// <summary>
		/// OnClosed feeds the sink's OnCommandReceived.
		/// </summary>
		public virtual void OnClosed(string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnCommandReceived(paramString);
			}
		}
	
		public virtual void OnFlagsChanged(string paramString, bool[] paramArrayOfBoolean)
		{
			if (state.Pending != null)
			{
				state.Pending.OnFlagsUpdate(paramString, paramArrayOfBoolean);
			}
		}
	
		/// <summary>
		/// All six arguments go to OnFullRecordReceived in the same order.
		/// </summary>
		public virtual void OnAuthenticationRequired(string paramString1, string paramString2, string paramString3, string paramString4, string paramString5, bool paramBoolean)
		{
			if (state.Pending != null)
			{
				state.Pending.OnFullRecordReceived(paramString1, paramString2, paramString3, paramString4, paramString5, paramBoolean);
			}
		}
	
		public virtual void OnFileInfo(byte[] paramArrayOfByte, string paramString1, string paramString2, string paramString3, bool[] paramArrayOfBoolean)
		{
			// The bool array is a reference, so anything the sink writes into it is seen by
			// whoever called OnFileInfo, including callers of IClientSession.J.
			if (state.Pending != null)
			{
				state.Pending.OnPayloadWithFlags(paramArrayOfByte, paramString1, paramString2, paramString3, paramArrayOfBoolean);
			}
		}
	
		public virtual void OnPath(string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnKeyReceived(paramString);
			}
		}
	
		public virtual void OnSessionEnded(string paramString)
		{
			if (state.Pending != null)
			{
				state.Pending.OnWarningReceived(paramString);
			}
		}
	
		/// <summary>
		/// This relay feeds the sink's OnCounterMessage. The sink's own OnStatusUpdate is fed by
		/// OnProgress above.
		/// </summary>
		public virtual void OnStatusUpdate(string paramString1, int paramInt, string paramString2)
		{
			if (state.Pending != null)
			{
				state.Pending.OnCounterMessage(paramString1, paramInt, paramString2);
			}
		}


		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			// Explicit IClientSession member that routes its certificate, subject, issuer, status
			// and accept arguments to OnFileInfo, so an override of OnFileInfo also sees these
			// calls.
			OnFileInfo(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			// Explicit IClientSession member that routes its message to OnPath, which reaches the
			// sink's OnKeyReceived.
			OnPath(message);
		}
	}
}
