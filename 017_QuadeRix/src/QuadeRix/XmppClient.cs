/*
 * Runs an XMPP client session over a TransferConnection. It opens the XML stream and negotiates
 * TLS, authentication, compression, resource binding and a session. It then exchanges presence,
 * messages, roster changes, registration requests and in-band file transfers, and passes events to
 * an IBatchSink. Outgoing XML goes through Send. Incoming bytes go through OnDataReceived into a
 * stream parser; HandleIncoming then parses each stanza into ProgressHandlerRef and dispatches it.
 * SendAndWaitAny sets the expected reply and a waiting flag, which HandleIncoming clears on a
 * match. ResetSession must run before each stream is opened or reopened.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace QuadeRix {
	/// <summary>
	/// Implements IXmlEventSink so that the XmlParser held in state.Context can report HTML parsing
	/// events back to this instance while SetMessageHtml runs.
	/// </summary>
	internal class XmppClient : TransferConnection, ConnectionBase2, IXmlEventSink {
		/// <summary>
		/// Error codes passed to ConnectionException and OnResult. 600 is the general protocol
		/// error built by RaiseStreamError and HandleStanzaError. 601 is thrown when the server
		/// drops the link during a wait, 603 marks stanzas whose XML cannot be navigated, and 607
		/// marks failed or impossible authentication.
		/// </summary>
		public const int ErrorProtocol = 600;
		
		public const int ErrorServerDisconnected = 601;
		
		public const int ErrorInvalidState = 602;
		
		public const int ErrorInvalidXml = 603;
		
		public const int ErrorInvalidResponse = 604;
		
		public const int ErrorTlsRequired = 605;
		
		public const int ErrorSslRequired = 606;
		
		public const int ErrorAuthentication = 607;
		
		/// <summary>
		/// Codes 610 to 612 belong to file transfer: no local file or stream to send, a read, write
		/// or negotiation failure, and an unknown transfer session id.
		/// </summary>
		public const int ErrorNoFileSource = 610;
		
		public const int ErrorFileTransfer = 611;
		
		public const int ErrorUnknownSession = 612;
		
		public const int ErrorReserved = 613;
		
		/// <summary>
		/// Namespace URIs of the XMPP features and extensions this client speaks. The
		/// request-building code writes the same URIs inline as literals, so changing a constant
		/// here does not change what is sent.
		/// </summary>
		private const string NsTls = "urn:ietf:params:xml:ns:xmpp-tls";
		
		private const string NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";
		
		private const string NsBind = "urn:ietf:params:xml:ns:xmpp-bind";
		
		private const string NsSession = "urn:ietf:params:xml:ns:xmpp-session";
		
		private const string NsStreams = "http://etherx.jabber.org/streams";
		
		private const string NsIqAuth = "jabber:iq:auth";
		
		private const string NsIqRegister = "jabber:iq:register";
		
		private const string NsIqRoster = "jabber:iq:roster";
		
		private const string NsXData = "jabber:x:data";
		
		private const string NsCompress = "http://jabber.org/features/compress";
		
		private const string NsPing = "urn:xmpp:ping";
		
		private const string NsDiscoInfo = "http://jabber.org/protocol/disco#info";
		
		private const string NsSi = "http://jabber.org/protocol/si";
		
		private const string NsIbb = "http://jabber.org/protocol/ibb";
		
		private const string NsReceipts = "urn:xmpp:receipts";
		
		private const string NsDelay = "urn:xmpp:delay";
		
		/// <summary>
		/// Transfer directions. FileTransfer is constructed with one of these, and FindTransfer
		/// compares the stored value, read as transfer.totalSize, with its direction argument; -1
		/// matches either direction.
		/// </summary>
		private const int TransferSend = 0;
		
		private const int TransferReceive = 1;
		
		/// <summary>
		/// Presence status indexes, used as positions in ShowValues and StatusDescriptions.
		/// ErrorCode holds the current one, so it must stay between 0 and 4.
		/// </summary>
		private const int StatusOffline = 0;
		
		private const int StatusChat = 1;
		
		private const int StatusAway = 2;
		
		private const int StatusExtendedAway = 3;
		
		private const int StatusDoNotDisturb = 4;
		
		/// <summary>
		/// Authentication method names as they appear in AuthMethods and DefaultAuthMethods.
		/// ParseFeatures builds the advertised names by prefixing each server SASL mechanism with
		/// "SASL/". Authenticate can therefore only pick names in this form.
		/// </summary>
		private const string AuthSaslDigestMd5 = "SASL/DIGEST-MD5";
		
		private const string AuthSaslPlain = "SASL/PLAIN";
		
		private const string AuthSaslNtlm = "SASL/NTLM";
		
		private const string AuthSaslGssapi = "SASL/GSSAPI";
		
		private const string AuthSaslFacebook = "SASL/X-FACEBOOK-PLATFORM";
		
		private const string AuthSaslMessengerOAuth2 = "SASL/X-MESSENGER-OAUTH2";
		
		private const string AuthSaslExternal = "SASL/EXTERNAL";
		
		private const string AuthIqDigest = "AuthIQ/Digest";
		
		private const string AuthIqPlaintext = "AuthIQ/Plaintext";
		
		/// <summary>
		/// In Login's automatic mode, port 5222 means STARTTLS after the stream opens. 5223 is the
		/// default port when the connection starts in implicit SSL mode.
		/// </summary>
		private const int DefaultPort = 5222;
		
		private const int DefaultSslPort = 5223;
		
		/// <summary>
		/// Subscription states, equal to positions in subscriptionValues. ParseRosterItem stores
		/// the index, and MergeRosterItem treats 4 (remove) as a deletion.
		/// </summary>
		internal const int SubscriptionNone = 0;
		
		internal const int SubscriptionTo = 1;
		
		internal const int SubscriptionFrom = 2;
		
		internal const int SubscriptionBoth = 3;
		
		internal const int SubscriptionRemove = 4;
		
		/// <summary>
		/// Placeholder characters that OnAttributeList puts in place of the lt, gt, amp, nbsp and
		/// quot entities while HTML is parsed. OnBinaryData and OnElementStart can then tell an
		/// escaped character from a literal one, and write the entity into the markup and the plain
		/// character into the text.
		/// </summary>
		private const char EntityLt = '\u0001';
		
		private const char EntityGt = '\u0002';
		
		private const char EntityAmp = '\u0003';
		
		private const char EntityNbsp = '\u0004';
		
		private const char EntityQuot = '\u0005';
		
		/// <summary>
		/// Message types, equal to positions in MessageTypeNames. SendMessage writes the name at
		/// state.Position, and HandleMessage maps an incoming type attribute back to its index,
		/// with 0 as the default.
		/// </summary>
		public const int MessageTypeNormal = 0;
		
		public const int MessageTypeChat = 1;
		
		public const int MessageTypeGroupChat = 2;
		
		public const int MessageTypeHeadline = 3;
		
		public const int MessageTypeError = 4;
		
		/// <summary>
		/// Closing tag of the stream, written by CloseStream.
		/// </summary>
		private static string StreamEnd;
		
		private static byte[] StreamEndBytes;
		
		/// <summary>
		/// Set once a stream header has been sent, and cleared when the closing tag is sent or the
		/// session is reset. CloseStream and Logout only write the end tag while it is set.
		/// </summary>
		private bool streamOpen;
		
		/// <summary>
		/// Set by OnStreamStart when the server's stream header arrives. OpenStream waits for this
		/// together with the inherited IsEnabled flag.
		/// </summary>
		private bool streamStarted;
		
		/// <summary>
		/// Empty arrays passed by SendRequest. HandleIncoming then matches the reply by iq id
		/// instead of by element name.
		/// </summary>
		private static string[] NoElements;
		
		/// <summary>
		/// Parallel name and namespace arrays: entry i of an element array pairs with entry i of
		/// its namespace array in HandleIncoming's matching loop, so each pair must keep the same
		/// length and order.
		/// </summary>
		private static string[] SaslChallengeElements;
		
		private static string[] SaslChallengeNamespaces;
		
		private static string[] SaslResultElements;
		
		private static string[] SaslResultNamespaces;
		
		private static string[] NtlmElements;
		
		private static string[] NtlmNamespaces;
		
		private static string[] GssapiElements;
		
		private static string[] GssapiNamespaces;
		
		/// <summary>
		/// SendAndWaitAny compares these by reference. It skips its disconnect check when a stream
		/// error is the expected reply, as in UnregisterAccount.
		/// </summary>
		private static string[] StreamErrorElements;
		
		private static string[] StreamErrorNamespaces;
		
		/// <summary>
		/// Set by ParseFeatures from the bind and session features. Login binds a resource and
		/// starts a session only when these are set.
		/// </summary>
		private bool bindSupported;
		
		private bool sessionSupported;
		
		/// <summary>
		/// Checked by the mechanism loop in ParseFeatures, which stops adding mechanisms while it
		/// is set. ResetSession clears it.
		/// </summary>
		private bool mechanismsDone;
		
		/// <summary>
		/// RetrieveRoster option. When true, Login asks for the roster after binding.
		/// </summary>
		private bool retrieveRoster;
		
		/// <summary>
		/// UseCompression option. Login negotiates zlib only when this is set and the server listed
		/// compression methods.
		/// </summary>
		private bool useCompression;
		
		/// <summary>
		/// Authorization identity passed to the PLAIN and DIGEST-MD5 response builders.
		/// </summary>
		private string authorizationIdentity;
		
		/// <summary>
		/// XMPP domain used as the stream's 'to' address when non-empty. When it is empty,
		/// ListenLoop falls back to the server host.
		/// </summary>
		private string serverDomain;
		
		/// <summary>
		/// True when SetServer filled serverDomain automatically, so that choosing another host
		/// clears it again. SetServerDomain resets the flag, so a domain set by the caller survives
		/// host changes.
		/// </summary>
		private bool domainFromHost;
		
		/// <summary>
		/// Parallel tables indexed by status: the show keyword that is sent and parsed, and the
		/// default status text.
		/// </summary>
		private static string[] ShowValues;
		
		private static string[] StatusDescriptions;
		
		/// <summary>
		/// Every method this class knows. When state.Names refers to this exact array,
		/// GetAuthMethods reports "*".
		/// </summary>
		private static string[] AllAuthMethods;
		
		/// <summary>
		/// Backs the DefaultAuthMethods option and starts with both IQ methods.
		/// </summary>
		private string[] defaultAuthMethods;
		
		/// <summary>
		/// Registration fields keyed by element name, each an Attribute holding a name and a value.
		/// It is filled from the server's registration form and sent back by RegisterAccount.
		/// </summary>
		private Hashtable userInfo;
		
		/// <summary>
		/// Subscription attribute values, indexed the same way as the Subscription constants.
		/// </summary>
		internal static string[] subscriptionValues;
		
		/// <summary>
		/// Raw XHTML fragment inserted into the next outgoing message. SendMessage clears it after
		/// building the message.
		/// </summary>
		private string messageHtml;
		
		/// <summary>
		/// Stamp attribute of a delay element in the message being raised. It is cleared after
		/// RaiseMessage returns.
		/// </summary>
		private string delayTimestamp;
		
		/// <summary>
		/// Markup buffer that SetMessageHtml creates before parsing. While it is null, the AppendTo
		/// helpers drop writes to it.
		/// </summary>
		private TextBuffer3 htmlBuilder;
		
		/// <summary>
		/// True between an opening and a closing PRE tag. While it is set, OnBinaryData keeps
		/// whitespace instead of collapsing it.
		/// </summary>
		private bool inPreformatted;
		
		private static string[] MessageTypeNames;
		
		/// <summary>
		/// Element names and namespaces that end the current wait in HandleIncoming. ExpectElements
		/// sets them, and they are cleared on a match.
		/// </summary>
		private string[] expectedElements;
		
		private string[] expectedNamespaces;
		
		/// <summary>
		/// SendSubscriptionResponse option. When false, incoming subscribe requests take the
		/// general presence path instead of being answered.
		/// </summary>
		private bool sendSubscriptionResponse;
		
		/// <summary>
		/// Receiver of events, taken from the owner or from a later settings object. The event
		/// methods skip the sink call while it is null.
		/// </summary>
		private IBatchSink sink;
		
		/// <summary>
		/// When true, roster names, nicknames and group names are XML-escaped before they are
		/// written.
		/// </summary>
		private bool escapeNameAndGroup;
		
		/// <summary>
		/// Active file transfers in both directions. Adding and removing entries happens under
		/// syncObject.
		/// </summary>
		private ElementList transfers;
		
		/// <summary>
		/// Bytes per in-band data block. It is sent as block-size in the IBB open request and sizes
		/// SendNextBlock's buffer.
		/// </summary>
		private int blockSize;
		
		/// <summary>
		/// Shared holder for much of the session state. In this class it carries the parsers
		/// (SourceReader, TargetWriter, Context) and the JID in Options. Head holds the advertised
		/// auth methods, Body the compression methods and Footer the roster. The pending message
		/// parts are Prefix (subject), Suffix (text), Position (type) and Items (extra XML). It
		/// also holds the waiting flag IsEscaped, the STARTTLS offer IsVisible, the stream id in
		/// Content, the version flag RowCount and the compressor in Formatter. The options
		/// IgnorePresence, ParseHTML and receipts live in IsEnabled, IsCompleted and IsBusy.
		/// </summary>
		private MelmeTro.help.mft.pg_op_filewrite_rst.RequestState state = new MelmeTro.help.mft.pg_op_filewrite_rst.RequestState();
		
		/// <summary>
		/// Turns a comma-separated method list into entries of AllAuthMethods. "*" returns
		/// AllAuthMethods itself, which GetAuthMethods recognises by reference. Otherwise each part
		/// is compared with every known name through EqualsIgnoreCaseText, and the known spelling
		/// is stored. Example: "SASL/PLAIN,AuthIQ/Digest,foo" gives SASL/PLAIN and AuthIQ/Digest,
		/// "foo" alone gives an empty array, and a name listed twice is stored twice.
		/// </summary>
		public static string[] ParseAuthMethods(string value) {
			if (TextHelper2.Matches<string, string>(value, "*", 593, 614)) {
				return AllAuthMethods;
			}
			string[] parts = EncodingHelper.SplitTextSimple(value, ",", true);
			ArrayList methods = new ElementList();
			for (int i = 0; i < parts.Length; i++) {
				string part = parts[i];
				for (int j = 0; j < AllAuthMethods.Length; j++) {
					if (EncodingHelper.EqualsIgnoreCaseText(part, AllAuthMethods[j])) {
						SessionHandler.CollectState<ArrayList, object>(methods, AllAuthMethods[j], 193, 164);
					}
				}
			}
			return (string[])methods.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Several inherited members hold XMPP values in this class. ErrorCode is the presence
		/// status index, and Priority and Weight count iq and message ids. Channel holds the last
		/// id issued, Realm the auth domain, Salt the password and Nickname a domain override.
		/// Sender is the thread, Note the local file and Tag the send-stream name. Alias is the
		/// access token, Label the client id and Recipient the FireAsMessage list.
		/// </summary>
		public XmppClient(object owner, object settings) : base(owner, settings) {
			state.SourceReader = null;
			state.TargetWriter = null;
			ProgressHandlerRef = null;
			state.Context = null;
			streamOpen = false;
			streamStarted = false;
			state.RowCount = 0;
			bindSupported = false;
			sessionSupported = false;
			mechanismsDone = false;
			state.IsEnabled = false;
			retrieveRoster = true;
			useCompression = false;
			state.IsVisible = false;
			state.Options = new JabberId("", "", "");
			authorizationIdentity = "";
			Nickname = "";
			serverDomain = "";
			domainFromHost = false;
			Realm = "";
			Salt = "";
			state.Path = "";
			state.Content = "";
			// Status 1 with its description, so a new session announces itself as available for
			// chat.
			ErrorCode = 1;
			state.Label = StatusDescriptions[1];
			state.IsReadOnly = false;
			state.Names = AllAuthMethods;
			defaultAuthMethods = new string[] { AuthIqDigest, "AuthIQ/Plaintext" };
			state.Head = new ElementList();
			state.Body = new ElementList();
			userInfo = new Hashtable();
			state.Footer = new ElementList();
			state.Items = new TextBuffer3();
			Sender = "";
			state.Prefix = "";
			state.Suffix = "";
			messageHtml = "";
			state.Mode = "";
			delayTimestamp = "";
			state.Extras = null;
			htmlBuilder = null;
			state.IsCompleted = false;
			inPreformatted = false;
			Recipient = "";
			state.Position = 0;
			Priority = 0;
			Weight = 0;
			Channel = "";
			IsEnabled = false;
			state.IsEscaped = false;
			expectedElements = null;
			expectedNamespaces = null;
			sendSubscriptionResponse = true;
			state.Formatter = null;
			sink = null;
			Alias = "";
			Label = "";
			escapeNameAndGroup = true;
			Note = "";
			state.Encoding = "";
			state.ErrorHandler = null;
			Tag = "";
			state.Fallback = null;
			state.IsDirty = false;
			transfers = new ElementList();
			blockSize = 4096;
			state.IsBusy = false;
			state.Signature = "";
			// The owner becomes the event sink when it implements IBatchSink; SetSettingsObject
			// can replace it later.
			if (owner is IBatchSink) {
				sink = (IBatchSink)owner;
			}
			// UTF-8 is the charset timeoutWaiter uses when Send encodes text and OnDataReceived
			// decodes it.
			timeoutWaiter.SetCharset("utf-8");
			timeoutWaiter.TrimTrailingNewlines("utf-8");
			// Every outgoing XML string is fed to this parser, which is built without an event
			// receiver.
			state.SourceReader = new StreamParser(null, settings);
			state.SourceReader.BoolToString(false);
			// Incoming text is fed to this parser, which is given this instance as its receiver,
			// so its events are handled here.
			state.TargetWriter = new StreamParser(this, settings);
			state.TargetWriter.BoolToString(false);
			// HandleIncoming loads each stanza into this parser as a DOM; ResetSession turns DOM
			// building and text capture on. Every XPath step in the stanza handlers moves this
			// parser's cursor, so handlers restore it with ".." after visiting a child.
			ProgressHandlerRef = new XmlParser(null, settings);
			ProgressHandlerRef.BoolToString(false);
			// HTML parser used by SetMessageHtml. It reports to this instance through
			// IXmlEventSink.
			state.Context = new XmlParser(this, settings);
			state.Context.BoolToString(false);
			// A ConnectionException from applying the defaults is swallowed, so construction still
			// succeeds.
			try {
				InitializeDefaults();
			} catch (ConnectionException) {
			}
		}
		
		/// <summary>
		/// A settings object that implements IBatchSink replaces the current sink before the base
		/// class takes the settings.
		/// </summary>
		public override void SetSettingsObject(object settings) {
			if (settings is IBatchSink) {
				sink = (IBatchSink)settings;
			}
			base.SetSettingsObject(settings);
		}
		
		/// <summary>
		/// Disposes the four parsers before the base class releases the connection.
		/// </summary>
		public override void DisposeManaged(bool disposing) {
			if (state.SourceReader != null) {
				state.SourceReader.Dispose();
			}
			if (state.TargetWriter != null) {
				state.TargetWriter.Dispose();
			}
			if (ProgressHandlerRef != null) {
				ProgressHandlerRef.Dispose();
			}
			if (state.Context != null) {
				state.Context.Dispose();
			}
			base.DisposeManaged(disposing);
		}
		
		/// <summary>
		/// Looks up a registration field by name. With create set, a missing field is added with an
		/// empty value and returned.
		/// </summary>
		public Attribute GetOrAddRosterEntry(string name, bool create) {
			Attribute entry = (Attribute)NetworkHelper.GetDictionaryValue(userInfo, name);
			if (entry == null && create) {
				entry = new Attribute(name, "");
				NetworkHelper.SetDictionaryValue(userInfo, name, entry);
			}
			return entry;
		}
		
		/// <summary>
		/// Returns the registration field table itself rather than a copy, so changes made by the
		/// caller go into the next RegisterAccount.
		/// </summary>
		public Hashtable GetOutputStream() {
			return userInfo;
		}
		
		public string GetState() {
			return authorizationIdentity;
		}
		
		public void SetAuthzIdentity(string value) {
			authorizationIdentity = value;
		}
		
		/// <summary>
		/// Builds the authentication identity for PLAIN and EXTERNAL from the JID node and a
		/// domain, chosen in this order: the auth domain; then the Nickname override when it
		/// differs from the stream domain; then serverDomain when it differs from the host.
		/// Example: node u, no auth domain, Nickname d1 and stream target h1 give "u@d1". When no
		/// domain qualifies, the bare node is returned.
		/// </summary>
		public string GetSigningCertificate2() {
			string user = state.Options.Node;
			string domain = "";
			if (EncodeStream.GetStringLength<string>(Realm, 140, 187) > 0) {
				domain = Realm;
			} else if (!EncodingHelper.EqualsIgnoreCaseText(Nickname, ListenLoop())) {
				domain = Nickname;
			} else if (!EncodingHelper.EqualsIgnoreCaseText(serverDomain, GetServer())) {
				domain = serverDomain;
			}
			if (EncodeStream.GetStringLength<string>(domain, 602, 621) > 0) {
				user = TransferPump.ReplaceText<string, string, string>(user, "@", domain, '4', '?');
			}
			return user;
		}
		
		public string IsDeliveryMode() {
			return state.Options.Node;
		}
		
		/// <summary>
		/// Changing the user while connected raises 602. Otherwise the JID is rebuilt from the new
		/// value, the auth domain and the current resource.
		/// </summary>
		public void SetUser(string value) {
			if (IsSessionConnected()) {
				throw new ConnectionException(602, "Cannot change User while connected.");
			}
			SetCredentialsAndConnect(value, GetSignatureAlgorithm(), GetResponseText());
		}
		
		/// <summary>
		/// Domain used when parsing JIDs: the Nickname override if set, otherwise the domain part
		/// of the current JID.
		/// </summary>
		public string TryReadLine() {
			if (EncodeStream.GetStringLength<string>(Nickname, 763, 716) > 0) {
				return Nickname;
			}
			return state.Options.Domain;
		}
		
		public void EnsureParentDirectory(string value) {
			Nickname = value != null ? value : "";
		}
		
		/// <summary>
		/// Stream target and default 'to' address: serverDomain when set, otherwise the server
		/// host.
		/// </summary>
		public string ListenLoop() {
			if (EncodeStream.GetStringLength<string>(serverDomain, 665, 686) > 0) {
				return serverDomain;
			}
			return GetServer();
		}
		
		/// <summary>
		/// A domain set by the caller is marked as not host-derived, so a later SetServer leaves it
		/// alone.
		/// </summary>
		public void SetServerDomain(string value) {
			serverDomain = value != null ? value : "";
			domainFromHost = false;
		}
		
		public string GetSignatureAlgorithm() {
			return Realm;
		}
		
		public void SetAuthDomain(string value) {
			Realm = value != null ? value : "";
		}
		
		public string GetSigningCertificate() {
			return Salt;
		}
		
		public void SetPassword(string value) {
			Salt = value;
		}
		
		public string GetResponseText() {
			return state.Options.Resource;
		}
		
		/// <summary>
		/// Follows the same rule as SetUser. The JID is rebuilt from the current node and domain
		/// and the new resource, and changing it while connected raises 602.
		/// </summary>
		public void SetResource(string value) {
			if (IsSessionConnected()) {
				throw new ConnectionException(602, "Cannot change Resource while connected.");
			}
			SetCredentialsAndConnect(IsDeliveryMode(), TryReadLine(), value);
		}
		
		/// <summary>
		/// Parses a JID, taking a missing domain from TryReadLine.
		/// </summary>
		public JabberId ParseJid(string value) {
			return new JabberId(value, TryReadLine());
		}
		
		public string CloseStreams() {
			return state.Options.FullJid;
		}
		
		/// <summary>
		/// Clears the JID and parses it again from three parts. The bind reply also comes through
		/// here, with the full JID as the node argument and an empty domain and resource.
		/// </summary>
		public void SetCredentialsAndConnect(string node, string domain, string resource) {
			state.Options.Reset();
			state.Options.Parse(node, domain, resource);
		}
		
		public int GetFileSize() {
			return ErrorCode;
		}
		
		/// <summary>
		/// Sets a status by index together with its default description; the status must be 0 to 4.
		/// </summary>
		public void SetPresenceStatus(int status) {
			SetPresence(status, StatusDescriptions[status]);
		}
		
		public bool GetHashAlgorithm() {
			return state.IsReadOnly;
		}
		
		/// <summary>
		/// Presence is sent only when connected and IgnorePresence is off. Going available sends a
		/// bare presence and then, through SetPresence, the full show and status presence. Going
		/// unavailable sends type='unavailable' only if the session was marked available before.
		/// The flag is stored in every case.
		/// </summary>
		public void SetAvailable(bool value) {
			if (IsSessionConnected() && !state.IsEnabled) {
				if (value) {
					Send("<presence/>");
					SetPresence(ErrorCode, state.Label);
				} else if (state.IsReadOnly) {
					Send("<presence type='unavailable'/>");
				}
			}
			state.IsReadOnly = value;
		}
		
		public string GetStatusText() {
			return state.Label;
		}
		
		public void SetStatusText(string value) {
			SetPresence(ErrorCode, value);
		}
		
		/// <summary>
		/// Reports "*" when the preference list is AllAuthMethods itself; otherwise it joins the
		/// list with commas.
		/// </summary>
		public string GetAuthMethods() {
			if (state.Names == AllAuthMethods) {
				return "*";
			}
			return EncodingHelper.JoinWithSeparator(state.Names, ",");
		}
		
		/// <summary>
		/// Unrecognised names are dropped. If none remain, 202 is raised.
		/// </summary>
		public void SetAuthMethods(string value) {
			state.Names = ParseAuthMethods(value);
			if (state.Names.Length == 0) {
				throw new ConnectionException(202, "Invalid argument: authentication method list contained no recognizable methods.");
			}
		}
		
		public string GetDefaultAuthMethods() {
			return EncodingHelper.JoinWithSeparator(defaultAuthMethods, ",");
		}
		
		public void SetDefaultAuthMethods(string value) {
			defaultAuthMethods = ParseAuthMethods(value);
		}
		
		public string GetServer() {
			return GetRemoteHostText();
		}
		
		/// <summary>
		/// The host is stored first. For the two host names listed, the XMPP domain differs from
		/// the host, so serverDomain is filled in and flagged as host-derived. Moving to any other
		/// host clears only such an automatic domain. Example: setting one of those hosts and then
		/// an empty host leaves serverDomain empty again.
		/// </summary>
		public void SetServer(string value) {
			SetHeaderText(value);
			if (EncodingHelper.EqualsIgnoreCaseText(value, "talk.google.com") || EncodingHelper.EqualsIgnoreCaseText(value, "talkx.l.google.com")) {
				SetServerDomain("gmail.com");
				domainFromHost = true;
			} else if (domainFromHost) {
				SetServerDomain("");
				domainFromHost = false;
			}
		}
		
		public int GetPort() {
			return GetPortNumber();
		}
		
		public void SetPort(int value) {
			SetPortNumber(value);
		}
		
		public string GetMessageOtherData() {
			return state.Items.ToText();
		}
		
		/// <summary>
		/// Replaces the raw extra XML placed inside the next message; null is stored as empty.
		/// Holding the lock keeps the change apart from a SendMessage in progress.
		/// </summary>
		public void SetMessageOtherData(string value) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ʗ', SessionBase.CodeAborted);
			try {
				state.Items.SetCapacity(0);
				state.Items.AppendString(value == null ? "" : value);
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'Ų', 373);
			}
		}
		
		public string GetThread() {
			return Sender;
		}
		
		public void SetThread(string value) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ʟ', 694);
			try {
				Sender = value;
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'ʁ', 646);
			}
		}
		
		public string GetSubject() {
			return state.Prefix;
		}
		
		public void SetSubject(string value) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'Ľ', 276);
			try {
				state.Prefix = value;
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, '͢', 869);
			}
		}
		
		public int GetMessageType() {
			return state.Position;
		}
		
		public void SetMessageType(int value) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ʅ', 684);
			try {
				state.Position = value;
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'ǆ', 449);
			}
		}
		
		public string GetMessageText() {
			return state.Suffix;
		}
		
		public void SetMessageText(string value) {
			state.Suffix = value;
		}
		
		public string GetMessageHtml() {
			return messageHtml;
		}
		
		/// <summary>
		/// With ParseHTML on, the HTML is parsed through state.Context. The IXmlEventSink callbacks
		/// write normalised markup into htmlBuilder and plain text into state.Extras, and these
		/// become the message HTML and the message text. With ParseHTML off, the value is stored as
		/// given and the text is left unchanged.
		/// </summary>
		public void SetMessageHtml(string value) {
			if (state.IsCompleted) {
				htmlBuilder = new TextBuffer3();
				state.Extras = new TextBuffer3();
				state.Context.AppendString(value);
				messageHtml = htmlBuilder.ToText();
				state.Suffix = state.Extras.ToText();
			} else {
				messageHtml = value;
			}
		}
		
		public string GetMessageXml() {
			return state.Mode;
		}
		
		public string GetDelayTimestamp() {
			return delayTimestamp;
		}
		
		public string GetLocalFile() {
			return Note;
		}
		
		public void SetLocalFile(string value) {
			Note = value;
		}
		
		public string GetLocalDirectory() {
			return state.Encoding;
		}
		
		public void SetLocalDirectory(string value) {
			state.Encoding = value;
		}
		
		/// <summary>
		/// Returns the roster entry at index after EnsureBuddy has checked the index and filled an
		/// empty slot with a new Presence.
		/// </summary>
		public Presence GetBuddy(int index) {
			EnsureBuddy(index);
			return (Presence)state.Footer.GetAt(index);
		}
		
		private void SetBuddy(int index, Presence item) {
			EnsureBuddy(index);
			state.Footer.InsertBefore(item, index);
		}
		
		/// <summary>
		/// Raises 202 for an index outside 0 to count-1, so it never grows the list; it only fills
		/// a null slot.
		/// </summary>
		private void EnsureBuddy(int index) {
			if (index < 0 || index >= state.Footer.GetCount()) {
				throw new ConnectionException(202, "Invalid XMPPBuddyIndex.");
			}
			if (state.Footer.GetAt(index) == null) {
				state.Footer.InsertBefore(new Presence(this), index);
			}
		}
		
		public ElementList GetBuddies() {
			return state.Footer;
		}
		
		public int GetBuddyCount() {
			return state.Footer.GetCount();
		}
		
		/// <summary>
		/// Sends the buddy's JID, name and groups to the server roster. Footer entries are added or
		/// replaced when the server pushes the change back through ProcessRoster.
		/// </summary>
		public void AddBuddy(Presence item) {
			AddRosterItem(item.GetFullJid(), item.GetSubscription(), item.GetName());
		}
		
		/// <summary>
		/// Passes an empty group list, which makes RemoveRosterItem delete the whole roster item.
		/// </summary>
		public void RemoveBuddy(int index) {
			RemoveRosterItem(GetBuddy(index).GetFullJid(), "", "");
		}
		
		/// <summary>
		/// Reads or writes one named option. A value request returns the current value as text, and
		/// any other request sets it. Names not listed here go to the base class. MessageXML,
		/// MessageDeliveryReceiptId and MessageDelayTimestamp are read-only, and they are only
		/// filled while a message event is being raised.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet option) {
			string result = "";
			if (option.Is("MessageXML")) {
				if (option.IsValueRequest()) {
					result = GetMessageXml();
				}
			} else if (option.Is("ParseHTML")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsCompleted, 643, 654);
				} else {
					state.IsCompleted = option.AsBool();
				}
			} else if (option.Is("AuthorizationIdentity")) {
				if (option.IsValueRequest()) {
					result = GetState();
				} else {
					SetAuthzIdentity(option.AsString());
				}
			} else if (option.Is("DefaultAuthMethods")) {
				if (option.IsValueRequest()) {
					result = GetDefaultAuthMethods();
				} else {
					SetDefaultAuthMethods(option.AsString());
				}
			} else if (option.Is("IgnorePresence")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsEnabled, 361, 356);
				} else {
					state.IsEnabled = option.AsBool();
				}
			} else if (option.Is("RetrieveRoster")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", retrieveRoster, 940, 929);
				} else {
					retrieveRoster = option.AsBool();
				}
			} else if (option.Is("UseCompression")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", useCompression, 302, 291);
				} else {
					useCompression = option.AsBool();
				}
			} else if (option.Is("SendSubscriptionResponse")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", sendSubscriptionResponse, 345, 340);
				} else {
					sendSubscriptionResponse = option.AsBool();
				}
			} else if (option.Is("FireAsMessage")) {
				if (option.IsValueRequest()) {
					// When the stored list is non-empty, the read branch takes it from its second
					// character onward.
					result = EncodeStream.GetStringLength<string>(Recipient, 726, 737) > 0 ? EncodingHelper.Substring(Recipient, 1, EncodeStream.GetStringLength<string>(Recipient, 235, 220) - 1) : Recipient;
				} else {
					// FireAsMessage is stored wrapped in commas so that HandleMessage can look up
					// ",code," without partial matches. Example: "404,503" is stored as
					// ",404,503,", which contains ",503," but not ",50,".
					Recipient = TransferPump.ReplaceText<string, string, string>(",", option.AsString(), ",", '\u0366', '\u036D');
				}
			} else if (option.Is("FacebookAccessToken") || option.Is("AccessToken")) {
				if (option.IsValueRequest()) {
					result = Alias;
				} else {
					Alias = option.AsString();
				}
			} else if (option.Is("FacebookAppId") || option.Is("ClientId")) {
				if (option.IsValueRequest()) {
					result = Label;
				} else {
					Label = option.AsString();
				}
			} else if (option.Is("EscapeNameAndGroup")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", escapeNameAndGroup, 618, 615);
				} else {
					escapeNameAndGroup = option.AsBool();
				}
			} else if (option.Is("Overwrite")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsDirty, 296, 293);
				} else {
					state.IsDirty = option.AsBool();
				}
			} else if (option.Is("BlockSize")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", blockSize, 50, 63);
				} else {
					blockSize = option.AsInt();
				}
			} else if (option.Is("EnableMessageDeliveryReceipts")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsBusy, 905, 900);
				} else {
					state.IsBusy = option.AsBool();
				}
			} else if (option.Is("MessageDeliveryReceiptId")) {
				if (option.IsValueRequest()) {
					result = state.Signature;
				}
			} else if (option.Is("MessageId")) {
				if (option.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", Weight, 824, 821);
				} else {
					Weight = option.AsInt();
				}
			} else if (option.Is("MessageDelayTimestamp")) {
				if (option.IsValueRequest()) {
					result = GetDelayTimestamp();
				}
			} else {
				result = base.ApplyConfigProperty(option);
			}
			return result;
		}
		
		/// <summary>
		/// Clearing the domain first makes SetUser rebuild the JID from the given user and the auth
		/// domain. A failed Login is followed by Logout so that no half-open connection remains,
		/// and the error is then rethrown.
		/// </summary>
		public void ConnectAs(string user, string password) {
			state.Options.Domain = "";
			SetUser(user);
			SetPassword(password);
			UpdateTimestamp();
			try {
				Login();
			} catch (ConnectionException) {
				Logout();
				throw;
			}
		}
		
		/// <summary>
		/// Applies the startup defaults: resource name, linger, a timeout of 20 and no server. The
		/// port is 5223 only when the connection has a listener and starts in implicit SSL mode;
		/// otherwise it is 5222. ResetSession then prepares the parsers.
		/// </summary>
		private void InitializeDefaults() {
			SetResource("IP*Works! XMPP Agent");
			SetLingerOn(true);
			SetTimeout(20);
			SetServer("");
			GetRecipient(((ProxyClient)this).hasListener ? 2 : 3);
			SetPort(((ProxyClient)this).hasListener && GetStartMode() == 1 ? 5223 : 5222);
			ResetSession();
		}
		
		/// <summary>
		/// Returns the parsers and the negotiation flags to the state of a fresh stream. It clears
		/// the stream id, the version flag, the feature flags, the waiting flag, the iq counter and
		/// the advertised methods. Login and its helpers call it before each stream restart after
		/// TLS, SASL and compression. It leaves the roster, the registration fields, the transfers
		/// and the compressor untouched.
		/// </summary>
		private void ResetSession() {
			state.TargetWriter.FinalizeParser();
			state.TargetWriter.SetBuildDom(false);
			state.TargetWriter.SetValidateElements(true);
			state.SourceReader.FinalizeParser();
			state.SourceReader.SetBuildDom(false);
			state.SourceReader.SetValidateElements(true);
			ProgressHandlerRef.FinalizeParser();
			ProgressHandlerRef.SetTextCapture(true);
			ProgressHandlerRef.SetBuildDom(true);
			state.Content = "";
			state.RowCount = 0;
			bindSupported = false;
			sessionSupported = false;
			state.IsVisible = false;
			mechanismsDone = false;
			IsEnabled = false;
			Priority = 0;
			Channel = "";
			ResponseText = "";
			state.IsEscaped = false;
			streamOpen = false;
			streamStarted = false;
			state.Head.TrimTo(0);
			state.Body.TrimTo(0);
		}
		
		/// <summary>
		/// True logs in. False closes the connection through ToggleConnection when one is open.
		/// </summary>
		public void SetPresenceEnabled(bool value) {
			if (value) {
				Login();
			} else if (IsSessionConnected()) {
				ToggleConnection(false);
			}
		}
		
		/// <summary>
		/// Performs the whole login sequence under the lock. The order matters, because each step
		/// depends on what the previous stream negotiated. Pending errors stored by the receive
		/// side are thrown in the finally block, so a failure reported during any step surfaces
		/// here.
		/// </summary>
		public void Login() {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, '\u0084', 173);
			try {
				try {
					ResetSession();
					connectRetryCount = 0;
					OnMessage(2, "Connecting to server.");
					SwitchConnection(true, true);
					int sslMode = GetStartMode();
					// Implicit SSL starts before any XML is sent: in mode 1, or in automatic mode
					// 0 on any port other than 5222. Example: mode 0 on port 5223 wraps the socket
					// in SSL first, while mode 0 on port 5222 goes on to STARTTLS.
					if (sslMode == 1 || (sslMode == 0 && GetPortNumber() != 5222)) {
						BeginSsl();
					}
					OnMessage(2, "Opening XML streams.");
					OpenStream();
					sslMode = GetStartMode();
					// STARTTLS is required in mode 2, or in mode 0 on port 5222. If the features
					// did not offer it (IsVisible false), the login fails with 606.
					if (sslMode == 2 || (sslMode == 0 && GetPortNumber() == 5222)) {
						if (state.IsVisible) {
							StartTls();
						} else {
							throw new ConnectionException(606, "User requires SSL, but the server does not support it.");
						}
					}
					// SASL success reopens the stream, so compression, bind and session below see
					// the features sent after authentication.
					Authenticate();
					// Body holds the compression methods advertised in the latest features.
					if (useCompression && state.Body.GetCount() > 0) {
						NegotiateCompression();
					}
					if (bindSupported) {
						OnMessage(2, "Binding resource.");
						BindResource();
					}
					if (sessionSupported) {
						OnMessage(2, "Initiating IM session.");
						StartSession();
					}
					if (retrieveRoster) {
						RetrieveRoster();
					}
					OnMessage(2, "Setting status to 'available'.");
					SetAvailable(true);
					OnMessage(2, "Login complete.");
				} finally {
					ThrowPendingErrors();
				}
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'ʲ', 693);
			}
		}
		
		/// <summary>
		/// Ends the session only when a stream is open and the link is up. It cancels the
		/// transfers, sends unavailable presence and writes the stream end.
		/// </summary>
		public void Logout() {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ȗ', 574);
			try {
				if (streamOpen && IsSessionConnected()) {
					try {
						UpdateTimestamp();
						CancelTransfers();
						SetAvailable(false);
						CloseStream();
					} finally {
						// The disconnect, and the wait until the connection reports closed, happen
						// even if sending the goodbye failed.
						Disconnect();
						while (IsSessionConnected()) {
							WaitRemaining();
						}
						((ExpectSession)this).startTicks = 0L;
					}
				}
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'Ι', 926);
			}
		}
		
		/// <summary>
		/// Sends the stream header addressed to ListenLoop's domain and blocks under the lock until
		/// the new stream is ready.
		/// </summary>
		public void OpenStream() {
			string header = TransferPump.ReplaceText<string, string, string>("<?xml version='1.0'?><stream:stream to='", ListenLoop(), "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>", '\u001B', '\u0010');
			Send(header);
			streamOpen = true;
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'Ș', 561);
			try {
				// ResetSession clears both flags. OnStreamStart sets streamStarted, and either
				// ParseFeatures or a pre-1.0 header sets IsEnabled; without the reset, this loop
				// would return before the new stream's features were read.
				while (!streamStarted || !IsEnabled) {
					WaitRemaining();
				}
			} finally {
				Monitor.Exit(sync);
			}
		}
		
		/// <summary>
		/// Turns off element validation on both stream parsers before the end tag is written. The
		/// compressor is then flushed and dropped.
		/// </summary>
		public void CloseStream() {
			if (streamOpen) {
				state.SourceReader.SetValidateElements(false);
				state.TargetWriter.SetValidateElements(false);
				Send(StreamEnd);
				streamOpen = false;
				if (state.Formatter != null) {
					state.Formatter.Flush();
					state.Formatter = null;
				}
			}
		}
		
		/// <summary>
		/// Asks the server for its registration form. Without a connection, it opens one with only
		/// the stream (no TLS or authentication) and logs out after the reply. HandleIq passes the
		/// reply to ParseRegistrationFields, which fills userInfo.
		/// </summary>
		public void RequestRegistrationForm(string server) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ć', 302);
			try {
				bool wasDisconnected = !IsSessionConnected();
				if (wasDisconnected) {
					ResetSession();
					UpdateTimestamp();
					SetServer(server);
					SwitchConnection(true, true);
					OpenStream();
				}
				string request = PathAndCryptoSupport.JoinPaths<string, string>("<iq type='get' id='", NextId(), 42, 13);
				// A 'to' attribute is added only when an XMPP domain is set.
				if (serverDomain != null && EncodeStream.GetStringLength<string>(serverDomain, 815, 792) > 0) {
					request = TransferPump.ReplaceText<string, string, string>(request, "' to='", ListenLoop(), '˽', '˶');
				}
				request = PathAndCryptoSupport.JoinPaths<string, string>(request, "'><query xmlns='jabber:iq:register'/></iq>", 456, 495);
				try {
					SendAndWait(request, "iq", "", false);
				} finally {
					if (wasDisconnected) {
						Logout();
					}
				}
			} finally {
				Monitor.Exit(sync);
			}
		}
		
		/// <summary>
		/// Replaces userInfo with the fields of the form in the current stanza. Each child of
		/// /iq/query becomes an Attribute holding its text, except instructions and a data form.
		/// Errors while navigating the form are raised as 603.
		/// </summary>
		private void ParseRegistrationFields() {
			try {
				TripleDesHelper.ClearTable<Hashtable>(userInfo, 44, '\r');
				ProgressHandlerRef.ValidateXPath("/iq/query");
				int count = ProgressHandlerRef.Ql().GetCount();
				for (int i = 1; i <= count; i++) {
					ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("/iq/query/[", i, "]", 327, 295));
					string name = ProgressHandlerRef.GetNodeLocalName();
					if (!(EncodingHelper.EqualsIgnoreCaseText(name, "instructions") || IsElement("x", "jabber:x:data"))) {
						NetworkHelper.SetDictionaryValue(userInfo, name, new Attribute(name, ProgressHandlerRef.GetNodeTextCache()));
					}
				}
			} catch (ConnectionException ex) {
				string message = PathAndCryptoSupport.JoinPaths<string, string>("XML data is invalid: ", ConnectionException.GetExceptionText(ex), 899, 932);
				throw new ConnectionException(603, message);
			}
		}
		
		public void SetUserInfoField(string name, string value) {
			NetworkHelper.SetDictionaryValue(userInfo, name, new Attribute(name, value));
		}
		
		/// <summary>
		/// Submits every non-empty field of userInfo to the server. Like RequestRegistrationForm,
		/// it connects before the request and disconnects after it when no session is open.
		/// </summary>
		public void RegisterAccount(string server) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ͣ', 842);
			try {
				bool wasDisconnected = !IsSessionConnected();
				if (wasDisconnected) {
					ResetSession();
					UpdateTimestamp();
					SetServer(server);
					SwitchConnection(true, true);
					OpenStream();
				}
				// Username and password default to the JID node and the stored password when they
				// are empty.
				Attribute user = GetOrAddRosterEntry("username", true);
				if (EncodeStream.GetStringLength<string>(user.GetValue(), 317, 266) == 0) {
					user.SetValue(state.Options.Node);
				}
				Attribute password = GetOrAddRosterEntry("password", true);
				if (EncodeStream.GetStringLength<string>(password.GetValue(), 973, 1018) == 0) {
					password.SetValue(Salt);
				}
				TextBuffer3 fields = new TextBuffer3();
				IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(userInfo);
				while (keys.MoveNext()) {
					Attribute field = (Attribute)NetworkHelper.GetDictionaryValue(userInfo, keys.Current);
					// Empty fields are left out. Fields go out in Hashtable order, which is not
					// defined.
					if (EncodeStream.GetStringLength<string>(field.value, 770, 821) > 0) {
						fields.AppendString(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
							"<", field.name, ">", field.value, "</", field.name, ">"
						}, 684, 659));
					}
				}
				string request = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
					"<iq type='set' to='", ListenLoop(), "' id='", NextId(),
					"'><query xmlns='jabber:iq:register'>", fields.ToText(), "</query></iq>"
				}, 858, 869);
				try {
					SendAndWait(request, "iq", "", false);
				} finally {
					if (wasDisconnected) {
						Logout();
					}
				}
			} finally {
				Monitor.Exit(sync);
			}
		}
		
		/// <summary>
		/// The removal request is followed by a wait for a stream error. SendAndWaitAny accepts
		/// that reply even after the server drops the link, and Logout then closes the local side.
		/// </summary>
		public void UnregisterAccount() {
			string request = TransferPump.ReplaceText<string, string, string>("<iq type='set' id='", NextId(), "'><query xmlns='jabber:iq:register'><remove/></query></iq>", 'ΰ', 'λ');
			SendAndWaitAny(request, StreamErrorElements, StreamErrorNamespaces, true);
			Logout();
		}
		
		/// <summary>
		/// Legacy IQ authentication. It first asks which fields the server needs for this user,
		/// then answers with each field. Resource and username come from the JID; digest is sent
		/// when digest is allowed, and password only when it is not. Any other field with text is
		/// echoed back. Example: empty username, password, digest and resource elements with
		/// allowDigest true give a reply with username, digest and resource.
		/// </summary>
		public void AuthenticateIq(bool allowDigest, bool allowPlaintext) {
			string query = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
				"<iq type='get' id='", NextId(), "'><query xmlns='jabber:iq:auth'><username>", IsDeliveryMode(), "</username></query></iq>"
			}, 293, 282);
			SendRequest(query);
			ProgressHandlerRef.ValidateXPath("/iq/query/");
			bool hasDigest = ProgressHandlerRef.ExistsNode("digest");
			bool hasPassword = ProgressHandlerRef.ExistsNode("password");
			// Neither a digest nor a password field offered means no known IQ method applies.
			if (!(hasDigest || hasPassword)) {
				throw new ConnectionException(607, "Cannot authenticate using known IQ authentication methods.");
			}
			if (!(allowPlaintext || hasDigest)) {
				throw new ConnectionException(607, "Cannot authenticate using digest IQ authentication.");
			}
			if (!(allowDigest || hasPassword)) {
				throw new ConnectionException(607, "Cannot authenticate using plaintext IQ authentication.");
			}
			int count = ProgressHandlerRef.Ql().GetCount();
			TextBuffer3 request = new TextBuffer3();
			request.AppendString(TransferPump.ReplaceText<string, string, string>("<iq type='set' id='", NextId(), "'>", 'č', 'Ć'));
			request.AppendString("<query xmlns='jabber:iq:auth'>");
			// Child positions are 1-based, and each step returns to the query with "..".
			for (int i = 1; i <= count; i++) {
				ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", i, "]", 372, 276));
				if (IsElement("resource")) {
					if (EncodeStream.GetStringLength<string>(GetResponseText(), 855, 864) > 0) {
						request.AppendString(TransferPump.ReplaceText<string, string, string>("<resource>", GetResponseText(), "</resource>", 'ě', 'Đ'));
					} else {
						request.AppendString("<resource/>");
					}
				} else if (IsElement("username")) {
					request.AppendString(TransferPump.ReplaceText<string, string, string>("<username>", IsDeliveryMode(), "</username>", 'ΰ', 'λ'));
				} else if (IsElement("digest") && allowDigest) {
					request.AppendString(TransferPump.ReplaceText<string, string, string>("<digest>", ComputeDigest(), "</digest>", 'ť', 'Ů'));
				} else if (IsElement("password") && !allowDigest) {
					request.AppendString(TransferPump.ReplaceText<string, string, string>("<password>", GetSigningCertificate(), "</password>", 'ś', 'Ő'));
				} else if (EncodeStream.GetStringLength<string>(ProgressHandlerRef.GetNodeTextCache(), 549, 530) > 0) {
					string name = ProgressHandlerRef.GetNodeLocalName();
					request.AppendString(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
						"<", name, ">", ProgressHandlerRef.GetNodeTextCache(), "</", name, ">"
					}, 267, 308));
				}
				ProgressHandlerRef.ValidateXPath("..");
			}
			request.AppendString("</query>");
			request.AppendString("</iq>");
			SendRequest(request.ToText());
		}
		
		/// <summary>
		/// Runs one SASL exchange for the chosen method and then checks the final element. Failure
		/// raises 607; success resets and reopens the stream, as XMPP requires after SASL; any
		/// other reply raises 604.
		/// </summary>
		private void AuthenticateSasl(string method) {
			OnMessage(2, TransferPump.ReplaceText<string, string, string>("Authenticating using ", method, ".", 'ϴ', 'Ͽ'));
			if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/PLAIN")) {
				LoginAuthenticator plain = new LoginAuthenticator();
				string token = EncodingHelper.EncodeNumberText(1, plain.BuildResponse(GetSigningCertificate2(), GetSigningCertificate(), authorizationIdentity));
				SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>", token, "</auth>", 'ͷ', 'ͼ'), SaslResultElements, SaslResultNamespaces, false);
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/DIGEST-MD5")) {
				SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
				DigestAuthenticator digest = new DigestAuthenticator();
				((AuthenticatorBase)digest).SetSessionId(1);
				digest.SetDigestUri(PathAndCryptoSupport.JoinPaths<string, string>("xmpp/", ListenLoop(), 867, 836));
				digest.ProcessChallenge(ProgressHandlerRef.GetNodeTextCache());
				string response = digest.BuildResponse(IsDeliveryMode(), GetSigningCertificate(), authorizationIdentity);
				string body = TransferPump.ReplaceText<string, string, string>(response, SessionBase.NewLine, "", 'Ȓ', 'Ȟ');
				SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>", body, "</response>", 'ʿ', 'ʴ'), SaslChallengeElements, SaslChallengeNamespaces, false);
				if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
					digest.ProcessChallenge(ProgressHandlerRef.GetNodeTextCache());
					state.Path = digest.GetRspAuth();
					SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>", SaslResultElements, SaslResultNamespaces, false);
				}
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/NTLM")) {
				SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='NTLM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
				while (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
					string challenge = ProgressHandlerRef.GetNodeTextCache();
					if (TextHelper2.Matches<string, string>(challenge, "=", 136, 191)) {
						challenge = "";
					}
					string response = BuildAuthHeader("NTLM", IsDeliveryMode(), GetSigningCertificate(), ListenLoop(), challenge);
					SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>", response, "</response>", '˨', 'ˣ'), NtlmElements, NtlmNamespaces, false);
				}
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/GSSAPI")) {
				object servicePrincipal = GetKerberosSpn();
				if (!(servicePrincipal is string && EncodeStream.GetStringLength<string>((string)servicePrincipal, 289, 278) != 0)) {
					servicePrincipal = PathAndCryptoSupport.JoinPaths<string, string>("XMPP/", GetRemoteHostText(), 332, 363);
				}
				string token = BuildAuthHeader("Kerberos", IsDeliveryMode(), GetSigningCertificate(), (string)servicePrincipal, "");
				SendAndWait(TransferPump.ReplaceText<string, string, string>("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='GSSAPI'>", token, "</auth>", 'Ž', 'Ŷ'), "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
				if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
					SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>=</response>", GssapiElements, GssapiNamespaces, false);
					if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
						token = BuildSealedAuth(ProgressHandlerRef.GetNodeTextCache(), IsDeliveryMode());
						SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>", token, "</response>", 'Ɩ', 'Ɲ'), GssapiElements, GssapiNamespaces, false);
					}
				}
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/X-FACEBOOK-PLATFORM")) {
				// This mechanism turns the server's challenge into query text and appends
				// access_token and api_key from the AccessToken and ClientId options. The result
				// is sent back as the response.
				SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
				TextBuffer2 query = new TextBuffer2();
				query.Set(EncodingHelper.EncodeNumberToByteString(1, ProgressHandlerRef.GetNodeTextCache()));
				query.bb('&');
				query.Append('&');
				query.Append("access_token=");
				query.Append(EncodingHelper.DecodeNumberText(3, Alias));
				query.Append('&');
				query.Append("api_key=");
				query.Append(EncodingHelper.DecodeNumberText(3, Label));
				SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>", EncodingHelper.DecodeNumberText(1, query.GetText()), "</response>", '͟', '͔'), SaslResultElements, SaslResultNamespaces, false);
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/X-MESSENGER-OAUTH2")) {
				// The access token is sent as given in the initial auth element.
				SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<auth xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\" mechanism=\"X-MESSENGER-OAUTH2\">", Alias, "</auth>", 'ɧ', 'ɬ'), SaslResultElements, SaslResultNamespaces, false);
			} else if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/EXTERNAL")) {
				SendAndWaitAny(TransferPump.ReplaceText<string, string, string>("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='EXTERNAL'>", EncodingHelper.EncodeNumberText(1, GetSigningCertificate2()), "</auth>", 'ǘ', 'Ǔ'), SaslResultElements, SaslResultNamespaces, false);
			}
			if (IsElement("failure", "urn:ietf:params:xml:ns:xmpp-sasl")) {
				throw new ConnectionException(607, "SASL authentication failed.");
			}
			if (IsElement("success", "urn:ietf:params:xml:ns:xmpp-sasl")) {
				OnMessage(2, "SASL authentication succeeded. Reopening XML streams.");
				ResetSession();
				OpenStream();
			} else {
				throw new ConnectionException(604, "Invalid server response during SASL authentication.");
			}
		}
		
		/// <summary>
		/// Chooses one method. The outer loop walks the caller's preference list and the inner loop
		/// the methods the server advertised, so the first preferred method the server offers wins.
		/// That method is tried once, with no fallback to another if it fails. Example: with
		/// AllAuthMethods as preferences and an offer of SASL/PLAIN and SASL/DIGEST-MD5, DIGEST-MD5
		/// is selected.
		/// </summary>
		private void Authenticate() {
			for (int i = 0; i < state.Names.Length; i++) {
				for (int j = 0; j < state.Head.GetCount(); j++) {
					if (EncodingHelper.EqualsIgnoreCaseText(state.Names[i], (string)state.Head.GetAt(j))) {
						string method = state.Names[i];
						if (EncodingHelper.EqualsIgnoreCaseText(method, "SASL/DIGEST-MD5") || EncodingHelper.EqualsIgnoreCaseText(method, "SASL/PLAIN") ||
						    EncodingHelper.EqualsIgnoreCaseText(method, "SASL/NTLM") || EncodingHelper.EqualsIgnoreCaseText(method, "SASL/GSSAPI") ||
						    EncodingHelper.EqualsIgnoreCaseText(method, "SASL/X-FACEBOOK-PLATFORM") ||
						    EncodingHelper.EqualsIgnoreCaseText(method, "SASL/X-MESSENGER-OAUTH2") ||
						    EncodingHelper.EqualsIgnoreCaseText(method, "SASL/EXTERNAL")) {
							AuthenticateSasl(method);
						} else if (EncodingHelper.EqualsIgnoreCaseText(method, AuthIqDigest) || EncodingHelper.EqualsIgnoreCaseText(method, "AuthIQ/Plaintext")) {
							AuthenticateIq(EncodingHelper.EqualsIgnoreCaseText(method, AuthIqDigest), EncodingHelper.EqualsIgnoreCaseText(method, "AuthIQ/Plaintext"));
						}
						return;
					}
				}
			}
			// When nothing matched, IQ authentication is still attempted if the preferences
			// contain either IQ method, whether or not the server advertised it.
			bool useDigest = false;
			bool usePlaintext = false;
			for (int i = 0; i < state.Names.Length; i++) {
				if (EncodingHelper.EqualsIgnoreCaseText(state.Names[i], AuthIqDigest)) {
					useDigest = true;
				} else if (EncodingHelper.EqualsIgnoreCaseText(state.Names[i], "AuthIQ/Plaintext")) {
					usePlaintext = true;
				}
			}
			if (!(useDigest || usePlaintext)) {
				throw new ConnectionException(607, "Cannot authenticate using current AuthMethods.");
			}
			AuthenticateIq(useDigest, usePlaintext);
		}
		
		/// <summary>
		/// Compression is requested only for zlib. The compressor is installed after SendRequest
		/// has received the server's reply, so the request itself goes out uncompressed. The stream
		/// then restarts through the compressor.
		/// </summary>
		private void NegotiateCompression() {
			for (int i = 0; i < state.Body.GetCount(); i++) {
				if (EncodingHelper.EqualsIgnoreCaseText("zlib", (string)state.Body.GetAt(i))) {
					SendRequest("<compress xmlns='http://jabber.org/protocol/compress'><method>zlib</method></compress>");
					state.Formatter = new DeflateCodec();
					ResetSession();
					OpenStream();
				}
			}
		}
		
		/// <summary>
		/// Asks the server to bind the configured resource, or a resource of its choice when it is
		/// empty. HandleIq applies the JID returned in the reply.
		/// </summary>
		public void BindResource() {
			string head = TransferPump.ReplaceText<string, string, string>("<iq type='set' id='", NextId(), "'>", 'ĕ', 'Ğ');
			string bind = "";
			string resource = GetResponseText();
			if (EncodeStream.GetStringLength<string>(resource, 12, 59) > 0) {
				bind = TransferPump.ReplaceText<string, string, string>("<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>", resource, "</resource></bind>", '͒', '͙');
			} else {
				bind = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/>";
			}
			SendRequest(head + bind + "</iq>");
		}
		
		public void StartSession() {
			string request = TransferPump.ReplaceText<string, string, string>("<iq type='set' id ='", NextId(), "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>", 'ƈ', 'ƃ');
			SendRequest(request);
		}
		
		/// <summary>
		/// The reply reaches ProcessRoster through HandleIq and replaces the local roster.
		/// </summary>
		public void RetrieveRoster() {
			OnMessage(2, "Retrieving roster (buddy list).");
			string request = TransferPump.ReplaceText<string, string, string>("<iq id='", NextId(), "' type='get'><query xmlns='jabber:iq:roster'/></iq>", 'ȩ', 'Ȣ');
			SendRequest(request);
		}
		
		/// <summary>
		/// Builds and sends one message from the pending fields, then clears them so they do not
		/// carry into the next message. If no session is open, it logs in, sends, waits once and
		/// logs out. The returned id is "XMPPMessage" followed by the next message counter value;
		/// delivery receipts refer to this id. Example: message type 1 writes type='chat'.
		/// </summary>
		public string SendMessage(string recipient) {
			object sync;
			string messageId;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ʙ', 688);
			try {
				bool wasDisconnected = !IsSessionConnected();
				string to = TransferPump.ReplaceText<string, string, string>(" to='", ParseJid(recipient).FullJid, "'", 'Ȣ', 'ȩ');
				string from = TransferPump.ReplaceText<string, string, string>(" from='", CloseStreams(), "'", 'Ƭ', 'Ƨ');
				string type = TransferPump.ReplaceText<string, string, string>(" type='", MessageTypeNames[state.Position], "'", '\u001E', '\u0015');
				messageId = PathAndCryptoSupport.JoinPaths<string, string>("XMPPMessage", NextMessageId(), 900, 931);
				string thread = "";
				string subject = "";
				string body = "";
				string receipt = "";
				if (EncodeStream.GetStringLength<string>(Sender, 874, 861) > 0) {
					thread = TransferPump.ReplaceText<string, string, string>("<thread>", Sender, "</thread>", 'Ƨ', 'Ƭ');
				}
				if (EncodeStream.GetStringLength<string>(state.Prefix, 162, 149) > 0) {
					subject = TransferPump.ReplaceText<string, string, string>("<subject>", state.Prefix, "</subject>", 'F', 'M');
				}
				// The plain text is escaped. An HTML-only message still gets an empty body
				// element.
				if (EncodeStream.GetStringLength<string>(state.Suffix, 767, 712) > 0) {
					body = TransferPump.ReplaceText<string, string, string>("<body>", EscapeXml(state.Suffix), "</body>", 'ɧ', 'ɬ');
				} else if (EncodeStream.GetStringLength<string>(messageHtml, 929, 918) > 0) {
					body = "<body/>";
				}
				if (state.IsBusy) {
					receipt = "<request xmlns='urn:xmpp:receipts'/>";
				}
				string message = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
					"<message", to, from, type, " id='", messageId, "'>", thread, subject, body,
					messageHtml, state.Items.ToText(), receipt, "</message>"
				}, 752, 719);
				Sender = "";
				state.Prefix = "";
				messageHtml = "";
				state.Suffix = "";
				state.Items.SetCapacity(0);
				if (wasDisconnected) {
					Login();
				}
				Send(message);
				if (wasDisconnected) {
					WaitRemaining();
					Logout();
				}
			} finally {
				Monitor.Exit(sync);
			}
			return messageId;
		}
		
		public void SendCommand(string xml) {
			Send(xml);
		}
		
		/// <summary>
		/// Accepting sends 'subscribed' followed by a directed presence, so the new contact also
		/// receives the current availability. Both stanzas go to the bare JID.
		/// </summary>
		public void AcceptSubscription(string jid) {
			jid = ParseJid(jid).BareJid;
			Send(TransferPump.ReplaceText<string, string, string>("<presence to='", jid, "' type='subscribed'/>", 'ĉ', 'Ă'));
			Send(TransferPump.ReplaceText<string, string, string>("<presence to='", jid, "'/>", 'ǈ', 'ǃ'));
		}
		
		public void DeclineSubscription(string jid) {
			Send(TransferPump.ReplaceText<string, string, string>("<presence to='", ParseJid(jid).BareJid, "' type='unsubscribed'/>", 'Ǔ', 'ǘ'));
		}
		
		public void Subscribe(string jid) {
			Send(TransferPump.ReplaceText<string, string, string>("<presence to='", ParseJid(jid).BareJid, "' type='subscribe'/>", '\u0096', '\u009D'));
		}
		
		public void Unsubscribe(string jid) {
			Send(TransferPump.ReplaceText<string, string, string>("<presence to='", ParseJid(jid).BareJid, "' type='unsubscribe'/>", 'ǣ', 'Ǩ'));
		}
		
		/// <summary>
		/// Sends a roster set built from the buddy. Jid gives the jid attribute, and Name9 is a
		/// comma-separated group list that becomes one group element per entry. Example: Name9
		/// "A,B" yields &lt;group&gt;A&lt;/group&gt;&lt;group&gt;B&lt;/group&gt;.
		/// </summary>
		public void UpdateRosterItem(Presence item) {
			TextBuffer3 groups = new TextBuffer3();
			if (EncodeStream.GetStringLength<string>(item.Name9, 369, 326) > 0) {
				StringTokenizer2 tokens = new StringTokenizer2(item.Name9, ",");
				while (tokens.HasMoreTokens()) {
					string group = tokens.NextToken();
					if (escapeNameAndGroup) {
						group = EscapeXml(group);
					}
					groups.AppendString(TransferPump.ReplaceText<string, string, string>("<group>", group, "</group>", '£', '¨'));
				}
			}
			string[] parts = new string[12];
			parts[0] = "<iq from='";
			parts[1] = CloseStreams();
			parts[2] = "' type='set' id='";
			parts[3] = NextId();
			parts[4] = "'><query xmlns='jabber:iq:roster'><item jid='";
			parts[5] = item.Jid.BareJid;
			parts[6] = "'";
			// Subscription is written as the name attribute and Group as the nickname. Both are
			// escaped when EscapeNameAndGroup is on, and left out when empty.
			parts[7] = EncodeStream.GetStringLength<string>(item.Subscription, 180, 131) > 0 ? TransferPump.ReplaceText<string, string, string>(" name='", escapeNameAndGroup ? EscapeXml(item.Subscription) : item.Subscription, "'", 'å', 'î') : "";
			parts[8] = EncodeStream.GetStringLength<string>(item.Group, 481, 470) > 0 ? TransferPump.ReplaceText<string, string, string>(" nickname='", escapeNameAndGroup ? EscapeXml(item.Group) : item.Group, "'", 'ņ', 'ō') : "";
			parts[9] = ">";
			parts[10] = groups.ToText();
			parts[11] = "</item></query></iq>";
			SendRequest(string.Concat(parts));
		}
		
		/// <summary>
		/// Linear search that compares each roster entry with the JID through
		/// ConnectionFacade5.ValuesEqual; returns null when none matches.
		/// </summary>
		private Presence FindBuddy(JabberId jid) {
			for (int i = 0; i < GetBuddyCount(); i++) {
				if (ConnectionFacade5.ValuesEqual<object, object>(GetBuddy(i), jid, 433, 488)) {
					return GetBuddy(i);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Adds groups to a contact. The existing and new group lists are merged without
		/// duplicates, in first-seen order: "A,B" plus "B,C" gives "A,B,C". An unknown JID gets a
		/// new Presence with the given name, which is not put in the local list here.
		/// </summary>
		public void AddRosterItem(string jid, string name, string groups) {
			JabberId id = ParseJid(jid);
			Presence buddy = FindBuddy(id);
			if (buddy == null) {
				buddy = new Presence(this);
				buddy.Jid = id;
				buddy.Subscription = name;
			}
			string[] existing = EncodingHelper.SplitTextDefault(buddy.GetName(), ",");
			string[] added = EncodingHelper.SplitTextDefault(groups, ",");
			ArrayList all = new ElementList();
			for (int i = 0; i < existing.Length; i++) {
				if (ListIndexer.Y<object, ArrayList>(all, existing[i], 580, 'Ț') < 0) {
					SessionHandler.CollectState<ArrayList, object>(all, existing[i], 442, 479);
				}
			}
			for (int i = 0; i < added.Length; i++) {
				if (ListIndexer.Y<object, ArrayList>(all, added[i], 760, 'ʦ') < 0) {
					SessionHandler.CollectState<ArrayList, object>(all, added[i], 923, 1022);
				}
			}
			buddy.Name9 = EncodingHelper.JoinWithSeparator((string[])all.ToArray(typeof(string)), ",");
			UpdateRosterItem(buddy);
		}
		
		/// <summary>
		/// An unknown JID is ignored. With no groups, the whole item is removed with
		/// subscription='remove'. Otherwise the listed groups are taken out and the rest is sent
		/// again: "A,B,C" minus "B" gives "A,C".
		/// </summary>
		public void RemoveRosterItem(string jid, string name, string groups) {
			JabberId id = ParseJid(jid);
			Presence buddy = FindBuddy(id);
			if (buddy == null) {
				return;
			}
			if (groups == null || EncodeStream.GetStringLength<string>(groups, 577, 630) == 0) {
				string[] parts = new string[7];
				parts[0] = "<iq from ='";
				parts[1] = CloseStreams();
				parts[2] = "' type='set' id='";
				parts[3] = NextId();
				parts[4] = "'><query xmlns='jabber:iq:roster'><item jid='";
				parts[5] = id.BareJid;
				parts[6] = "' subscription='remove'/></query></iq>";
				SendRequest(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 304, 271));
			} else {
				string[] existing = EncodingHelper.SplitTextDefault(buddy.GetName(), ",");
				string[] removed = EncodingHelper.SplitTextDefault(groups, ",");
				ArrayList remaining = new ElementList();
				for (int i = 0; i < existing.Length; i++) {
					if (ListIndexer.Y<object, ArrayList>(remaining, existing[i], 0, '^') < 0) {
						SessionHandler.CollectState<ArrayList, object>(remaining, existing[i], 989, 952);
					}
				}
				for (int i = 0; i < removed.Length; i++) {
					AlgorithmSequence.RemoveItem<object, ArrayList>(remaining, removed[i], '̓', '̱');
				}
				buddy.Name9 = EncodingHelper.JoinWithSeparator((string[])remaining.ToArray(typeof(string)), ",");
				UpdateRosterItem(buddy);
			}
		}
		
		/// <summary>
		/// Sends the JID node as username together with the given password in a registration set.
		/// </summary>
		public void SubmitRegistration(string password) {
			string[] parts = new string[9];
			parts[0] = "<iq from='";
			parts[1] = CloseStreams();
			parts[2] = "' type='set' id='";
			parts[3] = NextId();
			parts[4] = "'><query xmlns='jabber:iq:register'><username>";
			parts[5] = state.Options.Node;
			parts[6] = "</username><password>";
			parts[7] = password;
			parts[8] = "</password></query></iq>";
			SendRequest(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 947, 908));
		}
		
		/// <summary>
		/// Stores the status index and text, and announces them at once when connected.
		/// </summary>
		public void SetPresence(int status, string text) {
			ErrorCode = status;
			state.Label = text;
			if (IsSessionConnected()) {
				SendPresence();
			}
		}
		
		public void ProbePresence(string jid) {
			Send(TransferPump.ReplaceText<string, string, string>("<presence type='probe' to='", ParseJid(jid).FullJid, "'/>", '̒', '̙'));
		}
		
		/// <summary>
		/// Offers a file to a peer by stream initiation. The source is LocalFile or the stream set
		/// by SetSendStream; with neither, 610 is raised. The sink may rename or refuse the file: a
		/// refusal that keeps a name only closes the transfer, while an empty name raises 611.
		/// After the offer is sent, the transfer is listed so that HandleStreamInitiation can find
		/// the reply by id.
		/// </summary>
		public void SendFile(string jid) {
			bool hasSource;
			if (Note == null || EncodeStream.GetStringLength<string>(Note, 583, 624) <= 0) {
				hasSource = state.ErrorHandler != null;
			} else {
				hasSource = true;
			}
			if (!hasSource) {
				throw new ConnectionException(610, "LocalFile and SendStream cannot both empty.");
			}
			string to = TransferPump.ReplaceText<string, string, string>(" to='", ParseJid(jid).FullJid, "'", '͘', '͓');
			string from = TransferPump.ReplaceText<string, string, string>(" from='", CloseStreams(), "'", 'Ϟ', 'ϕ');
			// Name carries the iq id that the reply will echo, and Title the stream session id.
			FileTransfer transfer = new FileTransfer(0);
			transfer.Name = NextId();
			transfer.Title = NextId();
			try {
				transfer.SetSource(Note, state.ErrorHandler, Tag);
			} catch (IOException ex) {
				transfer.TryClose(closeStreamAfterTransfer);
				throw new ConnectionException(611, PathAndCryptoSupport.JoinPaths<string, string>("Cannot send file: ", ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 763, 680), 280, 319));
			}
			// Single-element arrays let the sink change the file name and the accept flag in
			// place.
			bool[] accept = new bool[] { true };
			string[] fileName = new string[] { transfer.fileName };
			RaiseFileTransferRequest(transfer.totalSize, transfer.Title, jid, fileName, transfer.fileDate, transfer.total, accept);
			transfer.fileName = fileName[0];
			if (!(accept[0] && transfer.fileName != null && EncodeStream.GetStringLength<string>(transfer.fileName, 997, 978) > 0)) {
				CloseTransfer(transfer, null, false, false);
				if (!(transfer.fileName != null && EncodeStream.GetStringLength<string>(transfer.fileName, 673, 662) > 0)) {
					throw new ConnectionException(611, "Cannot send file: filename cannot be empty.");
				}
			} else {
				string file = "<file xmlns='http://jabber.org/protocol/si/profile/file-transfer'";
				file = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(file, " name='", EscapeXml(transfer.fileName), "'", 'Ȇ', 546);
				if (transfer.fileDate != null && EncodeStream.GetStringLength<string>(transfer.fileDate, 741, 722) > 0) {
					file = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(file, " date='", transfer.fileDate, "'", 'ǿ', 475);
				}
				file = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { file, " size='", transfer.total, "'/>" }, 644, 'ˇ');
				string[] parts = new string[10];
				parts[0] = "<iq type='set' id='";
				parts[1] = transfer.Name;
				parts[2] = "'";
				parts[3] = to;
				parts[4] = from;
				parts[5] = "><si xmlns='http://jabber.org/protocol/si' id='";
				parts[6] = transfer.Title;
				parts[7] = "' profile='http://jabber.org/protocol/si/profile/file-transfer'>";
				parts[8] = file;
				parts[9] = "<feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='form'><field var='stream-method' type='list-single'><option><value>http://jabber.org/protocol/ibb</value></option></field></x></feature></si></iq>";
				string request = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 618, 597);
				// If sending fails, the transfer is closed, which raises its end event, and the
				// error is then rethrown.
				try {
					Send(request);
					object sync = ((SessionBase)this).syncObject;
					Monitor.Enter(sync);
					try {
						transfers.Add(transfer);
					} finally {
						Monitor.Exit(sync);
					}
				} catch (ConnectionException) {
					CloseTransfer(transfer, null, false, false);
					throw;
				}
			}
		}
		
		/// <summary>
		/// Setting a send stream clears LocalFile, so the stream takes precedence; fileName is the
		/// name offered to the peer.
		/// </summary>
		public void SetSendStream(StreamWrapper stream, string fileName) {
			state.ErrorHandler = stream;
			Tag = fileName;
			if (state.ErrorHandler != null) {
				Note = "";
			}
		}
		
		public void SetReceiveStream(StreamWrapper stream) {
			state.Fallback = stream;
		}
		
		public override void Abort() {
			CancelTransfers();
			base.Abort();
		}
		
		/// <summary>
		/// Closes each transfer's streams and empties the list, without sending close requests to
		/// the peers.
		/// </summary>
		private void CancelTransfers() {
			for (int i = 0; i < transfers.GetCount(); i++) {
				((FileTransfer)transfers.GetItem(i)).TryClose(closeStreamAfterTransfer);
			}
			ListClearer.ClearList<ArrayList>(transfers, 'Ì', '\u009F');
		}
		
		/// <summary>
		/// Arms a wait: while IsEscaped is true, HandleIncoming compares each stanza with these
		/// arrays.
		/// </summary>
		private void ExpectElements(string[] elements, string[] namespaces) {
			expectedElements = elements;
			expectedNamespaces = namespaces;
			state.IsEscaped = true;
			UpdateTimestamp();
		}
		
		/// <summary>
		/// Checks the root of the current stanza. An iq result passes, an iq error is thrown as a
		/// stanza error, and any other stanza passes without action.
		/// </summary>
		private void CheckIqError() {
			ProgressHandlerRef.ValidateXPath("/");
			if (IsElement("iq")) {
				string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
				if (EncodingHelper.EqualsIgnoreCaseText(type, "result")) {
					return;
				}
				if (EncodingHelper.EqualsIgnoreCaseText(type, "error")) {
					RaiseStanzaError();
				}
			}
		}
		
		/// <summary>
		/// Ids come from the counter in Priority, which gives 1 first after ResetSession;
		/// EncodingHelper turns the counter into text. Channel keeps the id so that HandleIncoming
		/// can recognise the result of a SendRequest.
		/// </summary>
		private string NextId() {
			byte[] counter = EncodingHelper.EncodeIntMinimal(Priority = Priority + 1);
			string id = EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, counter));
			Channel = id;
			return id;
		}
		
		/// <summary>
		/// Message ids use a separate counter in Weight, which the MessageId option can read or
		/// preset. This method also overwrites Channel.
		/// </summary>
		private string NextMessageId() {
			byte[] counter = EncodingHelper.EncodeIntMinimal(Weight = Weight + 1);
			string id = EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, counter));
			Channel = id;
			return id;
		}
		
		private void SendAndWait(string xml, string element, string ns, bool reconnect) {
			SendAndWaitAny(xml, new string[] { element }, new string[] { ns }, reconnect);
		}
		
		/// <summary>
		/// Central request and response step, run under the lock. It arms the expected reply,
		/// sends, and waits until HandleIncoming clears IsEscaped or the connection drops. After a
		/// drop, the last stanza is checked unless a stream error was the expected reply. A stream
		/// error or an iq error is thrown; otherwise a reconnect request resets the session, and
		/// without one 601 is raised.
		/// </summary>
		private void SendAndWaitAny(string xml, string[] elements, string[] namespaces, bool reconnect) {
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, '\u0005', 44);
			try {
				ExpectElements(elements, namespaces);
				Send(xml);
				while (state.IsEscaped && IsSessionConnected()) {
					WaitRemaining();
				}
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'y', 126);
			}
			if (!(IsSessionConnected() || elements == StreamErrorElements || namespaces == StreamErrorNamespaces)) {
				ProgressHandlerRef.ValidateXPath("/");
				if (IsElement("stream:error")) {
					RaiseStreamError(true);
				} else {
					CheckIqError();
				}
				if (reconnect) {
					ResetSession();
				} else {
					throw new ConnectionException(601, "Server disconnected.");
				}
			}
			((ExpectSession)this).startTicks = 0L;
		}
		
		/// <summary>
		/// Waits for the iq result whose id equals Channel, or for any stanza that is not an iq.
		/// </summary>
		private void SendRequest(string xml) {
			SendAndWaitAny(xml, NoElements, NoElements, false);
		}
		
		/// <summary>
		/// Throws errors left by the receive side before writing. The XML is always passed through
		/// SourceReader. It is sent only while connected; it is then logged as outgoing (direction
		/// 0) and compressed when a compressor is installed.
		/// </summary>
		private void Send(string xml) {
			((SessionBase)this).ThrowPendingErrors();
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'Ȩ', 513);
			try {
				try {
					state.SourceReader.AppendString(xml);
				} finally {
					state.SourceReader.FinalizeParser();
				}
				if (IsSessionConnected()) {
					OnMessage(0, xml);
					ResponseText = "";
					if (state.Formatter != null) {
						SendData(state.Formatter.Compress(timeoutWaiter.EncodeString(xml)));
					} else {
						SendData(timeoutWaiter.EncodeString(xml));
					}
				}
			} finally {
				ResponseWrapper.ReleaseLock<object>(sync, 'Ǧ', 481);
			}
		}
		
		/// <summary>
		/// Example: status 2 with text "Away." sends
		/// &lt;presence&gt;&lt;show&gt;away&lt;/show&gt;&lt;status&gt;Away.&lt;/status&gt;&lt;/presence&gt;.
		/// </summary>
		private void SendPresence() {
			string[] parts = new string[5];
			parts[0] = "<presence><show>";
			parts[1] = ShowValues[ErrorCode];
			parts[2] = "</show><status>";
			parts[3] = state.Label;
			parts[4] = "</status></presence>";
			Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 219, 228));
		}
		
		/// <summary>
		/// Builds a 600 error from a stream error. The name of its first child becomes the message,
		/// and a str:text child adds ": " and the text, so a conflict child with text "Replaced"
		/// gives "conflict: Replaced". The error is stored and reported; with throwNow it is also
		/// thrown at once.
		/// </summary>
		private void RaiseStreamError(bool throwNow) {
			int code = 600;
			string message = "XMPP protocol error.";
			ProgressHandlerRef.ValidateXPath("/");
			if (ProgressHandlerRef.Ql().GetCount() > 0) {
				ProgressHandlerRef.ValidateXPath("[1]");
				message = ProgressHandlerRef.GetNodeLocalName();
				ProgressHandlerRef.ValidateXPath("..");
			}
			if (ProgressHandlerRef.ExistsNode("str:text")) {
				ProgressHandlerRef.ValidateXPath("str:text");
				message = PathAndCryptoSupport.JoinPaths<string, string>(EncodeStream.GetStringLength<string>(message, 372, 323) > 0 ? PathAndCryptoSupport.JoinPaths<string, string>(message, ": ", 435, 404) : "", ProgressHandlerRef.GetNodeTextCache(), 65, 102);
				ProgressHandlerRef.ValidateXPath("..");
			}
			SetError(new ConnectionException(code, message));
			ReportResult(((SessionBase)this).lastError);
			if (throwNow) {
				((SessionBase)this).ThrowPendingErrors();
			}
		}
		
		private void RaiseStanzaError() {
			HandleStanzaError(true);
		}
		
		/// <summary>
		/// Turns the error child of the current stanza into a message. It starts with "XMPP
		/// protocol error" and adds " (code)" from a code attribute, or the condition's prefix for
		/// a cancel error. It then adds ": text", or a final period when there is no text; a code
		/// of 404 without text gives "XMPP protocol error (404).". Navigation problems become 603.
		/// With throwError the exception is thrown; otherwise it is only reported.
		/// </summary>
		private void HandleStanzaError(bool throwError) {
			string message = "XMPP protocol error";
			ConnectionException error = null;
			try {
				ProgressHandlerRef.ValidateXPath("error");
				string code = ProgressHandlerRef.GetAttributeValueOrNull("code");
				string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
				if (EncodeStream.GetStringLength<string>(code, 102, 81) > 0) {
					message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(message, " (", code, ")", 'ȑ', 565);
				} else if (TextHelper2.Matches<string, string>(type, "cancel", 362, 349) && ProgressHandlerRef.GetNodeIndex() == 1) {
					XmlNode condition = (XmlNode)ProgressHandlerRef.Ql().GetItem(0);
					message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(message, " (", condition.GetPrefix(), ")", 'Ƌ', 431);
				}
				if (ProgressHandlerRef.ExistsNode("text")) {
					ProgressHandlerRef.ValidateXPath("text");
				}
				string text = ProgressHandlerRef.GetNodeTextCache();
				if (EncodeStream.GetStringLength<string>(text, 769, 822) > 0) {
					message = TransferPump.ReplaceText<string, string, string>(message, ": ", text, 'ć', 'Č');
				} else {
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, ".", 517, 546);
				}
				error = new ConnectionException(600, message);
			} catch (ConnectionException ex) {
				message = PathAndCryptoSupport.JoinPaths<string, string>("XML data is invalid: ", ConnectionException.GetExceptionText(ex), 496, 471);
				error = new ConnectionException(ex, 603, message);
			}
			if (throwError) {
				throw error;
			}
			ReportResult(error);
		}
		
		/// <summary>
		/// Reads the stream features, but only on a version 1.0 stream (RowCount 1). SASL
		/// mechanisms go to Head, legacy auth adds both IQ methods, and bind and session set their
		/// flags. STARTTLS sets IsVisible when TLS can be used, and compression methods go to Body.
		/// Setting IsEnabled at the end releases OpenStream.
		/// </summary>
		private void ParseFeatures() {
			if (state.RowCount >= 1) {
				for (int i = 1; i <= ProgressHandlerRef.Ql().GetCount(); i++) {
					ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", i, "]", 520, 616));
					if (IsElement("mechanisms", "urn:ietf:params:xml:ns:xmpp-sasl")) {
						// Mechanism positions are 1-based. Each name is stored with the "SASL/"
						// prefix so it can match the AuthMethods names.
						for (int j = 1; j <= ProgressHandlerRef.Ql().GetCount() && !mechanismsDone; j++) {
							ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("mechanism[", j, "]", 964, 932));
							SessionHandler.CollectState<ArrayList, object>(state.Head, PathAndCryptoSupport.JoinPaths<string, string>("SASL/", ProgressHandlerRef.GetNodeTextCache(), 925, 954), 381, 280);
							ProgressHandlerRef.ValidateXPath("..");
						}
					} else if (IsElement("auth", "jabber:iq:auth")) {
						SessionHandler.CollectState<ArrayList, object>(state.Head, "AuthIQ/Plaintext", 693, 720);
						SessionHandler.CollectState<ArrayList, object>(state.Head, AuthIqDigest, 908, 1001);
					} else if (IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
						bindSupported = true;
					} else if (IsElement("session", "urn:ietf:params:xml:ns:xmpp-session")) {
						sessionSupported = true;
					} else if (IsElement("starttls", "urn:ietf:params:xml:ns:xmpp-tls")) {
						// A server that demands TLS is refused with 605 when the connection has no
						// listener or SSL is turned off (mode 3).
						if (ProgressHandlerRef.ExistsNode("required")) {
							if (!((ProxyClient)this).hasListener) {
								throw new ConnectionException(605, "TLS required but component is operating in plaintext mode.");
							}
							if (GetStartMode() == 3) {
								throw new ConnectionException(605, "TLS required but SSL has been disabled.");
							}
						}
						// TLS counts as offered only when a listener exists and SSL is not turned
						// off.
						if (((ProxyClient)this).hasListener && GetStartMode() != 3) {
							state.IsVisible = true;
						}
					} else if (IsElement("compression", "http://jabber.org/features/compress")) {
						for (int j = 1; j <= ProgressHandlerRef.Ql().GetCount(); j++) {
							ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("method[", j, "]", 317, 349));
							SessionHandler.CollectState<ArrayList, object>(state.Body, ProgressHandlerRef.GetNodeTextCache(), 516, 609);
							ProgressHandlerRef.ValidateXPath("..");
						}
					}
					ProgressHandlerRef.ValidateXPath("..");
				}
			}
			IsEnabled = true;
		}
		
		private bool IsElement(string name) {
			return IsElement(name, "");
		}
		
		/// <summary>
		/// An empty namespace skips the namespace test, so IsElement(name) matches by local name
		/// alone. The name comparison uses string.Equals and is case-sensitive.
		/// </summary>
		private bool IsElement(string name, string ns) {
			if (EncodeStream.GetStringLength<string>(ns, 713, 766) > 0 && !TextHelper2.Matches<string, string>(ProgressHandlerRef.GetNodeNamespace(), ns, 907, 956)) {
				return false;
			}
			return ProgressHandlerRef.GetNodeLocalName().Equals(name);
		}
		
		private bool IsNamespace(string ns) {
			return TextHelper2.Matches<string, string>(ProgressHandlerRef.GetNodeNamespace(), ns, 207, 248);
		}
		
		/// <summary>
		/// After the server's proceed, TLS starts on the socket, and the stream is reset and
		/// reopened, because the features must be read again over TLS.
		/// </summary>
		private void StartTls() {
			SendAndWait("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>", "proceed", "urn:ietf:params:xml:ns:xmpp-tls", false);
			OnMessage(2, "Starting TLS negotiation.");
			StartSsl();
			OnMessage(2, "TLS negotiation succeeded. Reopening XML streams.");
			ResetSession();
			OpenStream();
		}
		
		internal override void UpdateState() {
			negotiationMode = 3;
		}
		
		/// <summary>
		/// Handles an incoming presence. Errors are reported without being thrown. A subscribe
		/// request, when responses are enabled, is answered according to the sink's choice, which
		/// defaults to decline. Any other presence raises a status event.
		/// </summary>
		private void HandlePresence() {
			string from = ProgressHandlerRef.GetAttributeValueOrNull("from");
			string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
			if (EncodingHelper.EqualsIgnoreCaseText(type, "error")) {
				HandleStanzaError(false);
			} else if (EncodingHelper.EqualsIgnoreCaseText(type, "subscribe") && sendSubscriptionResponse) {
				bool[] accept = new bool[1];
				RaiseSubscriptionRequest(from, accept);
				if (accept[0]) {
					AcceptSubscription(from);
				} else {
					DeclineSubscription(from);
				}
			} else {
				// Status starts at 1 (chat) for a presence with no type, and at 0 (offline) for
				// any typed one such as unavailable. A show child then sets the index. Text comes
				// from the status child, or else from the show value's description. Example:
				// <show>away</show> alone gives status 2 and "Away.", while a status child placed
				// before show keeps its own text.
				int status = EncodeStream.GetStringLength<string>(type, 580, 627) <= 0 ? 1 : 0;
				string text = "";
				int count = ProgressHandlerRef.Ql().GetCount();
				for (int i = 1; i <= count; i++) {
					ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", i, "]", 959, 991));
					string name = ProgressHandlerRef.GetNodeLocalName();
					if (EncodingHelper.EqualsIgnoreCaseText(name, "show")) {
						string show = ProgressHandlerRef.GetNodeTextCache();
						for (int j = 0; j < ShowValues.Length; j++) {
							if (EncodingHelper.EqualsIgnoreCaseText(show, ShowValues[j])) {
								status = j;
								if (EncodeStream.GetStringLength<string>(text, 608, 599) == 0) {
									text = StatusDescriptions[j];
								}
							}
						}
					} else if (EncodingHelper.EqualsIgnoreCaseText(name, "status")) {
						text = ProgressHandlerRef.GetNodeTextCache();
					}
					ProgressHandlerRef.ValidateXPath("..");
				}
				if (EncodeStream.GetStringLength<string>(text, 13, 58) == 0) {
					text = StatusDescriptions[status];
				}
				RaisePresence(from, status, text);
			}
		}
		
		/// <summary>
		/// Handles an incoming message. The type attribute is matched to an index, defaulting to
		/// normal. An error message is reported through OnResult, and is delivered as a message
		/// only when its code is listed in FireAsMessage. The children are then sorted into
		/// subject, thread, body, HTML and other XML, with receipt and delay handling, before
		/// RaiseMessage.
		/// </summary>
		private void HandleMessage() {
			string from = ProgressHandlerRef.GetAttributeValueOrNull("from");
			string to = ProgressHandlerRef.GetAttributeValueOrNull("to");
			string id = ProgressHandlerRef.GetAttributeValueOrNull("id");
			string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
			int messageType = 0;
			for (int i = 0; i < MessageTypeNames.Length; i++) {
				if (EncodingHelper.EqualsIgnoreCaseText(type, MessageTypeNames[i])) {
					messageType = i;
					break;
				}
			}
			string errorCodes = "";
			// A code that cannot be parsed as a number falls back to SessionBase.CodeProtocol. The
			// comma-wrapped form ",code," is then looked up in the FireAsMessage list.
			if (messageType == 4) {
				ProgressHandlerRef.ValidateXPath("error");
				int code = SessionBase.CodeProtocol;
				try {
					code = NumberParser.ParseIntValue<string>(ProgressHandlerRef.GetAttributeValueOrNull("code"), 850, 771);
				} catch (FormatException) {
				}
				string text = ProgressHandlerRef.GetNodeInner();
				OnResult(code, text);
				errorCodes = Asn1BitString.JoinValues<object, object, object>(",", code, ",", 868, 772);
			}
			if (messageType == 4 && (EncodeStream.GetStringLength<string>(errorCodes, 519, 560) <= 0 || ConnectionHandlerBase2.FindTextIndex<string, string>(Recipient, errorCodes, 918, 1022) < 0)) {
				return;
			}
			string subject = "";
			string thread = "";
			string body = "";
			string html = "";
			TextBuffer3 other = new TextBuffer3();
			int count = ProgressHandlerRef.Ql().GetCount();
			for (int i = 1; i <= count; i++) {
				ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("/message/[", i, "]", 450, 418));
				string name = ProgressHandlerRef.GetNodeLocalName();
				if (EncodingHelper.EqualsIgnoreCaseText(name, "body")) {
					body = ProgressHandlerRef.GetNodeTextCache();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "thread")) {
					thread = ProgressHandlerRef.GetNodeTextCache();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "html")) {
					html = ProgressHandlerRef.GetNodeValue();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "subject")) {
					subject = ProgressHandlerRef.GetNodeTextCache();
				} else if (state.IsBusy && IsElement("received", "urn:xmpp:receipts")) {
					state.Signature = ProgressHandlerRef.GetAttributeValueOrNull("id");
				} else if (state.IsBusy && IsElement("request", "urn:xmpp:receipts")) {
					string[] parts = new string[9];
					parts[0] = "<message from='";
					parts[1] = to;
					parts[2] = "' to='";
					parts[3] = from;
					parts[4] = "' id='XMPPMessage";
					parts[5] = NextMessageId();
					parts[6] = "'><received xmlns='urn:xmpp:receipts' id='";
					parts[7] = id;
					parts[8] = "'/></message>";
					Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 728, 743));
				} else if (IsElement("delay", "urn:xmpp:delay")) {
					delayTimestamp = ProgressHandlerRef.GetAttributeValueOrNull("stamp");
				} else {
					other.AppendString(ProgressHandlerRef.GetNodeValue());
				}
			}
			// The lock is held while the event runs. MessageXML exposes the raw stanza only during
			// RaiseMessage; it is cleared afterwards, along with the receipt id and the delay
			// stamp, so a handler must read them inside the event.
			object sync;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'ɽ', 596);
			try {
				state.Mode = ResponseText;
				RaiseMessage(id, from, messageType, subject, thread, body, html, other.ToText());
				state.Mode = "";
				state.Signature = "";
				delayTimestamp = "";
			} finally {
				Monitor.Exit(sync);
			}
		}
		
		/// <summary>
		/// Handles an incoming iq. The sink sees it first and may claim it. An error closes the
		/// transfer whose request id matches and throws the stanza error. Otherwise the first child
		/// picks the handler. When a handler throws, a set with an id gets an empty error reply.
		/// Afterwards, a result that no handler took advances a sending transfer, and an
		/// unprocessed set with an id gets an empty result, so the sender is not left waiting.
		/// </summary>
		private void HandleIq() {
			string id = ProgressHandlerRef.GetAttributeValueOrNull("id");
			string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
			string from = ProgressHandlerRef.GetAttributeValueOrNull("from");
			bool[] handled = new bool[1];
			RaiseIq(ResponseText, id, from, type, handled);
			if (handled[0]) {
				return;
			}
			if (EncodingHelper.EqualsIgnoreCaseText(type, "error")) {
				CloseTransfer(FindTransfer(id, false, -1), from, false, false, false);
				RaiseStanzaError();
			}
			bool processed = false;
			try {
				if (ProgressHandlerRef.Ql().GetCount() > 0) {
					ProgressHandlerRef.ValidateXPath("[1]");
					if (IsElement("query", "jabber:iq:roster")) {
						ProcessRoster(type);
					} else if (IsElement("query", "jabber:iq:register")) {
						ParseRegistrationFields();
					} else if (IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
						// The full JID bound by the server replaces the local JID.
						ProgressHandlerRef.ValidateXPath("jid");
						SetCredentialsAndConnect(ProgressHandlerRef.GetNodeTextCache(), "", "");
					} else if (IsElement("query", "http://jabber.org/protocol/disco#info")) {
						ReplyDiscoInfo(id, type, from);
					} else if (IsElement("ping", "urn:xmpp:ping")) {
						processed = true;
						string[] parts = new string[7];
						parts[0] = "<iq from='";
						parts[1] = CloseStreams();
						parts[2] = "' to='";
						parts[3] = EncodeStream.GetStringLength<string>(from, 761, 718) > 0 ? from : ListenLoop();
						parts[4] = "' id='";
						parts[5] = id;
						parts[6] = "' type='result'/>";
						Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 386, 445));
					} else if (IsElement("si", "http://jabber.org/protocol/si")) {
						processed = true;
						HandleStreamInitiation(id, type, from);
					} else if (IsNamespace("http://jabber.org/protocol/ibb")) {
						processed = true;
						HandleInBandData(id, from);
					}
				}
			} catch (Exception) {
				// A failed handler answers only a set that carries an id; other types are dropped
				// silently.
				if (EncodingHelper.EqualsIgnoreCaseText(type, "set") && EncodeStream.GetStringLength<string>(id, 472, 495) > 0) {
					string[] parts = new string[7];
					parts[0] = "<iq from='";
					parts[1] = CloseStreams();
					parts[2] = "' to='";
					parts[3] = ListenLoop();
					parts[4] = "' id='";
					parts[5] = id;
					parts[6] = "' type='error'/>";
					Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 751, 720));
				}
				return;
			}
			// An IBB acknowledgement is a bare result to the last request id of a sending
			// transfer, so it triggers the next block.
			if (EncodingHelper.EqualsIgnoreCaseText(type, "result")) {
				if (!processed) {
					FileTransfer transfer = FindTransfer(id, false, 0);
					if (transfer != null) {
						SendNextBlock(transfer, from);
					}
				}
			} else if (!processed && EncodingHelper.EqualsIgnoreCaseText(type, "set") && EncodeStream.GetStringLength<string>(id, 481, 470) > 0) {
				string[] parts = new string[7];
				parts[0] = "<iq from='";
				parts[1] = CloseStreams();
				parts[2] = "' to='";
				parts[3] = ListenLoop();
				parts[4] = "' id='";
				parts[5] = id;
				parts[6] = "' type='result'/>";
				Send(string.Concat(parts));
			}
		}
		
		/// <summary>
		/// Sends one in-band block of at most blockSize bytes. Each block gets a new request id, so
		/// the peer's result for it is found by FindTransfer and triggers the next block. A read of
		/// 0 bytes closes the transfer as successful. Example: with 4096-byte blocks, a 10000-byte
		/// file goes out as 4096, 4096 and 1808 bytes, followed by a close. The sink can cancel
		/// before each block.
		/// </summary>
		private void SendNextBlock(FileTransfer transfer, string to) {
			byte[] buffer = new byte[blockSize];
			try {
				int read = transfer.ReadChunk(buffer);
				if (read > 0) {
					bool[] cancel = new bool[1];
					RaiseTransferProgress(transfer.totalSize, transfer.Title, transfer.fileName, transfer.bytesTransferred, transfer.GetPercentComplete(), SessionBase.emptyBytes, cancel);
					if (cancel[0]) {
						CloseTransfer(transfer, to, false, true);
						return;
					}
					transfer.Name = NextId();
					object[] parts = new object[13];
					parts[0] = "<iq from='";
					parts[1] = CloseStreams();
					parts[2] = "' to='";
					parts[3] = EncodeStream.GetStringLength<string>(to, 291, 276) > 0 ? to : ListenLoop();
					parts[4] = "' id='";
					parts[5] = transfer.Name;
					parts[6] = "' type='set'><data xmlns='http://jabber.org/protocol/ibb' sid='";
					parts[7] = transfer.Title;
					parts[8] = "' seq='";
					parts[9] = transfer.unusedCounter;
					parts[10] = "'>";
					// The receiving side of this class reads data elements back with
					// DecodeBase64ToBytes.
					parts[11] = EncodingHelper.DecodeBytesToText(EncodingHelper.ConvertBytes(buffer, 0, read, false));
					parts[12] = "</data></iq>";
					string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 567, 'ɴ');
					// seq grows by one per block, after its current value has been placed in the
					// request.
					transfer.unusedCounter++;
					Send(request);
				} else {
					// A read error is caught below; the transfer is closed and reported as 611.
					CloseTransfer(transfer, to, true, true);
				}
			} catch (IOException ex) {
				CloseTransfer(transfer, to, false, true);
				OnResult(611, PathAndCryptoSupport.JoinPaths<string, string>("Read file error: ", ConnectionException.GetExceptionText(ex), 248, 223));
			}
		}
		
		/// <summary>
		/// Handles IBB open, data and close for a receiving transfer found by session id. An
		/// unknown session gets item-not-found. Open prepares the target from LocalDirectory, the
		/// receive stream and Overwrite. Data is decoded, shown to the sink and written, and close
		/// finishes the transfer. Any failure answers not-acceptable and closes the transfer;
		/// otherwise the iq is acknowledged with an empty result.
		/// </summary>
		private void HandleInBandData(string id, string from) {
			if (!(from != null && EncodeStream.GetStringLength<string>(from, 535, 544) > 0)) {
				from = ListenLoop();
			}
			// Direction 1 makes only receiving transfers match.
			FileTransfer transfer = FindTransfer(ProgressHandlerRef.GetAttributeValueOrNull("sid"), true, 1);
			if (transfer == null) {
				OnResult(612, "XMPP file transfer protocol error: Unknown file transfer session.");
				SendIqError(id, from, "item-not-found");
				return;
			}
			if (IsElement("open")) {
				try {
					transfer.OpenForWrite(state.Encoding, state.Fallback, state.IsDirty);
				} catch (ConnectionException ex) {
					SendIqError(id, from, "not-acceptable");
					CloseTransfer(transfer, from, false, false);
					OnResult(ex.ReadErrorCode(), ex.Describe());
					return;
				}
			} else if (IsElement("data")) {
				byte[] data = EncodingHelper.DecodeBase64ToBytes(ProgressHandlerRef.GetNodeTextCache());
				bool[] cancel = new bool[1];
				// The sink receives the bytes themselves only when the transfer has no output
				// stream. Otherwise it gets an empty array, and WriteChunk stores the data.
				RaiseTransferProgress(transfer.totalSize, transfer.Title, transfer.fileName, transfer.bytesTransferred + data.Length, transfer.GetPercent(transfer.bytesTransferred + data.Length), transfer.outputStream == null ? data : SessionBase.emptyBytes, cancel);
				if (cancel[0]) {
					SendIqError(id, from, "not-acceptable");
					CloseTransfer(transfer, from, false, false);
					return;
				}
				try {
					transfer.WriteChunk(data);
				} catch (IOException ex) {
					SendIqError(id, from, "not-acceptable");
					CloseTransfer(transfer, from, false, false);
					OnResult(611, PathAndCryptoSupport.JoinPaths<string, string>("Write file error: ", ConnectionException.GetExceptionText(ex), 734, 761));
					return;
				}
			} else if (IsElement("close")) {
				CloseTransfer(transfer, from, true, true);
			}
			string[] parts = new string[7];
			parts[0] = "<iq from='";
			parts[1] = CloseStreams();
			parts[2] = "' to='";
			parts[3] = from;
			parts[4] = "' id='";
			parts[5] = id;
			parts[6] = "' type='result'/>";
			Send(string.Concat(parts));
		}
		
		/// <summary>
		/// Shortcut that also notifies the peer.
		/// </summary>
		private void CloseTransfer(FileTransfer transfer, string to, bool success, bool throwOnError) {
			CloseTransfer(transfer, to, success, throwOnError, true);
		}
		
		/// <summary>
		/// Finishes a transfer. If an IBB stream was opened (the finished flag), the flag is
		/// cleared and, with notify, a close request is sent; an error while sending it is ignored.
		/// The local streams are then closed.
		/// </summary>
		private void CloseTransfer(FileTransfer transfer, string to, bool success, bool throwOnError, bool notify) {
			if (transfer == null) {
				return;
			}
			try {
				if (transfer.finished) {
					transfer.finished = false;
					transfer.Name = NextId();
					if (notify) {
						string[] parts = new string[9];
						parts[0] = "<iq from='";
						parts[1] = CloseStreams();
						parts[2] = "' to='";
						parts[3] = EncodeStream.GetStringLength<string>(to, 156, 171) > 0 ? to : ListenLoop();
						parts[4] = "' id='";
						parts[5] = transfer.Name;
						parts[6] = "' type='set'><close xmlns='http://jabber.org/protocol/ibb' sid='";
						parts[7] = transfer.Title;
						parts[8] = "'/></iq>";
						Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 14, 49));
					}
				}
			} catch (ConnectionException) {
			}
			// An I/O error while closing marks the transfer failed, and it is rethrown only when
			// throwOnError is set.
			try {
				try {
					transfer.CloseStreams(closeStreamAfterTransfer);
				} catch (IOException ex) {
					success = false;
					if (throwOnError) {
						throw new ConnectionException(ex);
					}
				}
			} finally {
				// Success is reported only when every byte arrived: with a total of 10000 and 8192
				// transferred, a successful close still reports false. The transfer then leaves
				// the list under the lock.
				RaiseTransferEnd(transfer.totalSize, transfer.Title, transfer.fileName, success && !(transfer.bytesTransferred < transfer.total));
				object sync;
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'Ü', 245);
				try {
					if (NameTextHolder.ContainsValue<object, ArrayList>(transfers, transfer, 'Ȕ', 535)) {
						transfers.RemoveItem(transfer);
					}
				} finally {
					Monitor.Exit(sync);
				}
			}
		}
		
		/// <summary>
		/// Finds a transfer by request id (Name) or, with bySessionId, by session id (Title). The
		/// search is limited to one direction unless direction is -1.
		/// </summary>
		private FileTransfer FindTransfer(string id, bool bySessionId, int direction) {
			for (int i = 0; i < transfers.GetCount(); i++) {
				FileTransfer transfer = (FileTransfer)transfers.GetItem(i);
				if (!bySessionId && TextHelper2.Matches<string, string>(transfer.Name, id, 809, 798) && (direction == -1 || transfer.totalSize == direction)) {
					return transfer;
				}
				if (bySessionId && TextHelper2.Matches<string, string>(transfer.Title, id, 216, 239) && (direction == -1 || transfer.totalSize == direction)) {
					return transfer;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Handles stream initiation. A set is a peer's offer: it needs a file element and an IBB
		/// option, and the sink may rename or refuse the file. An accepted offer is answered with
		/// IBB chosen, and the transfer is listed for HandleInBandData. A result answers our own
		/// offer: if the peer picked IBB, an IBB open with blockSize is sent and finished is set,
		/// so CloseTransfer later sends a close.
		/// </summary>
		private void HandleStreamInitiation(string id, string type, string from) {
			if (!(from != null && EncodeStream.GetStringLength<string>(from, 489, 478) > 0)) {
				from = ListenLoop();
			}
			if (EncodingHelper.EqualsIgnoreCaseText(type, "set")) {
				FileTransfer transfer = new FileTransfer(1);
				transfer.Title = ProgressHandlerRef.GetAttributeValueOrNull("id");
				if (!ProgressHandlerRef.TryParseXPath("/iq/si/file")) {
					SendIqError(id, from, "");
					return;
				}
				// GetLeafName keeps any path given by the sender out of the name used for saving.
				transfer.fileName = GetLeafName(ProgressHandlerRef.GetAttributeValueOrNull("name"));
				transfer.fileDate = ProgressHandlerRef.GetAttributeValueOrNull("date");
				transfer.Name = id;
				transfer.total = EncodingHelper.ParseDecimalLong(ProgressHandlerRef.GetAttributeValueOrNull("size"));
				if (!ProgressHandlerRef.TryParseXPath("/iq/si/feature/x/field")) {
					OnResult(611, "XMPP file transfer protocol error: Miss field element.");
					SendIqError(id, from, "");
				} else if (ConnectionHandlerBase2.FindTextIndex<string, string>(ProgressHandlerRef.GetNodeValue(), "http://jabber.org/protocol/ibb", 121, 17) < 0) {
					OnResult(611, "XMPP file transfer protocol error: Cannot found IBB protocol.");
					SendIqError(id, from, "service-unavailable");
				} else {
					string[] fileName = new string[] { transfer.fileName };
					bool[] accept = new bool[] { true };
					RaiseFileTransferRequest(transfer.totalSize, transfer.Title, from, fileName, transfer.fileDate, transfer.total, accept);
					transfer.fileName = fileName[0];
					if (!(accept[0] && transfer.fileName != null && EncodeStream.GetStringLength<string>(transfer.fileName, 833, 886) > 0)) {
						SendIqError(id, from, "not-acceptable");
						CloseTransfer(transfer, from, false, false);
						if (!(transfer.fileName != null && EncodeStream.GetStringLength<string>(transfer.fileName, 35, 20) > 0)) {
							throw new ConnectionException(611, "Cannot send file: filename cannot be empty.");
						}
					} else {
						string[] parts = new string[7];
						parts[0] = "<iq type='result' id='";
						parts[1] = id;
						parts[2] = "' to='";
						parts[3] = from;
						parts[4] = "' from='";
						parts[5] = CloseStreams();
						parts[6] = "'><si xmlns='http://jabber.org/protocol/si'><feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='submit'><field var='stream-method'><value>http://jabber.org/protocol/ibb</value></field></x></feature></si></iq>";
						Send(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 807, 792));
						object sync;
						MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, 'Ř', 369);
						try {
							SessionHandler.CollectState<ArrayList, object>(transfers, transfer, 164, 193);
						} finally {
							ResponseWrapper.ReleaseLock<object>(sync, 'ͨ', 879);
						}
					}
				}
			} else if (EncodingHelper.EqualsIgnoreCaseText(type, "result")) {
				// The peer's reply to our offer is matched by the offer's request id among sending
				// transfers.
				FileTransfer transfer = FindTransfer(id, false, 0);
				if (transfer == null) {
					OnResult(612, "XMPP file transfer protocol error: Unknown file transfer session.");
					SendIqError(id, from, "item-not-found");
				} else if (!(ProgressHandlerRef.TryParseXPath("/iq/si/feature/x/field") && ConnectionHandlerBase2.FindTextIndex<string, string>(ProgressHandlerRef.GetNodeValue(), "http://jabber.org/protocol/ibb", 130, 234) >= 0)) {
					SendIqError(id, from, "service-unavailable");
					OnResult(611, "Unsupported file transfer protocol.");
					CloseTransfer(transfer, from, false, true);
				} else {
					transfer.Name = NextId();
					object[] parts = new object[11];
					parts[0] = "<iq type='set' id='";
					parts[1] = transfer.Name;
					parts[2] = "' to='";
					parts[3] = from;
					parts[4] = "' from='";
					parts[5] = CloseStreams();
					parts[6] = "'><open xmlns='http://jabber.org/protocol/ibb' sid='";
					parts[7] = transfer.Title;
					parts[8] = "' block-size='";
					parts[9] = blockSize;
					parts[10] = "'/></iq>";
					Send(string.Concat(parts));
					// finished marks an open IBB stream, which CloseTransfer closes toward the
					// peer.
					transfer.finished = true;
				}
			}
		}
		
		/// <summary>
		/// Sends an error iq. A non-empty condition such as item-not-found adds a cancel error
		/// carrying that stanza error condition; an empty one sends a bare error.
		/// </summary>
		private void SendIqError(string id, string to, string condition) {
			string[] parts = new string[7];
			parts[0] = "<iq from='";
			parts[1] = CloseStreams();
			parts[2] = "' to='";
			parts[3] = to;
			parts[4] = "' id='";
			parts[5] = id;
			parts[6] = "' type='error'>";
			string xml = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 570, 517);
			if (condition != null && EncodeStream.GetStringLength<string>(condition, 552, 543) > 0) {
				xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "<error type='cancel'><", 535, 560);
				xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, condition, 586, 621);
				xml = xml + " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error>";
			}
			xml = xml + "</iq>";
			Send(xml);
		}
		
		/// <summary>
		/// Answers a disco#info get with the features this client handles; receipts are listed only
		/// when enabled. For any other type, nothing is sent here.
		/// </summary>
		private void ReplyDiscoInfo(string id, string type, string from) {
			if (EncodingHelper.EqualsIgnoreCaseText(type, "get")) {
				string[] parts = new string[7];
				parts[0] = "<iq type='result' id='";
				parts[1] = id;
				parts[2] = "' to='";
				parts[3] = EncodeStream.GetStringLength<string>(from, 249, 206) > 0 ? from : ListenLoop();
				parts[4] = "' from='";
				parts[5] = CloseStreams();
				parts[6] = "'><query xmlns='http://jabber.org/protocol/disco#info'><feature var='http://jabber.org/protocol/disco#info'/><feature var='http://jabber.org/protocol/si/profile/file-transfer'/><feature var='http://jabber.org/protocol/ibb'/><feature var='urn:xmpp:jingle:1'/>";
				string reply = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 335, 368);
				if (state.IsBusy) {
					reply = PathAndCryptoSupport.JoinPaths<string, string>(reply, "<feature var='urn:xmpp:receipts'/>", 66, 101);
				}
				reply = reply + "</query></iq>";
				Send(reply);
			}
		}
		
		/// <summary>
		/// A result replaces the whole local roster, while a set (roster push) merges each item.
		/// RaiseRosterEnd follows in both cases.
		/// </summary>
		private void ProcessRoster(string type) {
			int count = ProgressHandlerRef.Ql().GetCount();
			if (EncodingHelper.EqualsIgnoreCaseText(type, "result")) {
				ListClearer.ClearList<ArrayList>(state.Footer, '͛', '̈');
			}
			for (int i = 0; i < count; i++) {
				Presence item = ParseRosterItem(i);
				if (EncodingHelper.EqualsIgnoreCaseText(type, "result")) {
					SessionHandler.CollectState<ArrayList, object>(state.Footer, item, 907, 1006);
				} else if (EncodingHelper.EqualsIgnoreCaseText(type, "set")) {
					MergeRosterItem(item);
				}
			}
			RaiseRosterEnd();
		}
		
		/// <summary>
		/// Reads the item at a 0-based index, so the XPath step uses index+1. name maps to
		/// Subscription, ask to Availability and nickname to Group. The subscription value goes to
		/// Priority as its index in subscriptionValues. Any child other than item or group raises
		/// 603.
		/// </summary>
		private Presence ParseRosterItem(int index) {
			Presence item = new Presence(this);
			ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", index + 1, "]", 202, 170));
			if (!IsElement("item")) {
				string message = TransferPump.ReplaceText<string, string, string>("XML data is invalid: expected \"item\" tag but found \"", ProgressHandlerRef.GetNodeLocalName(), "\".", 'Ǡ', 'ǫ');
				throw new ConnectionException(603, message);
			}
			item.Jid = ParseJid(ProgressHandlerRef.GetAttributeValueOrNull("jid"));
			item.Subscription = ProgressHandlerRef.GetAttributeValueOrNull("name");
			item.Availability = ProgressHandlerRef.GetAttributeValueOrNull("ask");
			item.Group = ProgressHandlerRef.GetAttributeValueOrNull("nickname");
			string subscription = ProgressHandlerRef.GetAttributeValueOrNull("subscription");
			// An unknown subscription value leaves Priority at its initial value.
			for (int i = 0; i < subscriptionValues.Length; i++) {
				if (EncodingHelper.EqualsIgnoreCaseText(subscription, subscriptionValues[i])) {
					item.Priority = i;
				}
			}
			int count = ProgressHandlerRef.Ql().GetCount();
			for (int j = 1; j <= count; j++) {
				ProgressHandlerRef.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", j, "]", 933, 965));
				if (!IsElement("group")) {
					string message = TransferPump.ReplaceText<string, string, string>("XML data is invalid: expected \"group\" tag but found \"", ProgressHandlerRef.GetNodeLocalName(), "\".", 'Ϥ', 'ϯ');
					throw new ConnectionException(603, message);
				}
				// Groups are joined with commas from the second one on, so groups A and B become
				// "A,B".
				item.Name9 = TransferPump.ReplaceText<string, string, string>(item.Name9, j > 1 ? "," : "", ProgressHandlerRef.GetNodeTextCache(), 'ƪ', 'ơ');
				ProgressHandlerRef.ValidateXPath("..");
			}
			ProgressHandlerRef.ValidateXPath("..");
			return item;
		}
		
		/// <summary>
		/// Applies a roster push by finding the entry equal to the item. For a known entry, a
		/// remove (index 4) stores the item, raises the change for its index and then deletes it,
		/// so a handler can still read the entry during the event; a remove for an unknown entry is
		/// ignored. Any other item replaces the matching entry or is appended in a new slot.
		/// </summary>
		private void MergeRosterItem(Presence item) {
			int index;
			for (index = 0; index < GetBuddyCount(); index++) {
				if (ConnectionFacade5.ValuesEqual<object, object>(GetBuddy(index), item, 67, 26)) {
					break;
				}
			}
			if (item.Priority != 4) {
				if (index == GetBuddyCount()) {
					SessionHandler.CollectState<ArrayList, object>(state.Footer, new Presence(this), 912, 1013);
				}
				SetBuddy(index, item);
				OnRosterChanged(index);
			} else if (index != state.Footer.GetCount()) {
				SetBuddy(index, item);
				OnRosterChanged(index);
				state.Footer.RemoveAtIndex(index);
			}
		}
		
		/// <summary>
		/// Legacy IQ digest: the stream id from OnStreamStart followed by the password, encoded and
		/// passed through two EncodingHelper stages. It depends on the id of the current stream,
		/// which ResetSession clears.
		/// </summary>
		private string ComputeDigest() {
			byte[] data = EncodingHelper.EncodeDefault(PathAndCryptoSupport.JoinPaths<string, string>(state.Content, Salt, 464, 503));
			data = EncodingHelper.ProcessWithMode(7, data);
			data = EncodingHelper.ProcessWithMode(8, data);
			return EncodingHelper.DecodeBytesToText(data);
		}
		
		/// <summary>
		/// Receive path: decompresses when a compressor is installed, decodes with the session
		/// charset and feeds the stream parser. A ConnectionException is stored with SetError
		/// instead of being thrown here, so that the next Send or Login rethrows it.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool last) {
			try {
				if (state.Formatter != null) {
					data = state.Formatter.Decompress(data, 0, data.Length);
				}
				state.TargetWriter.AppendString(timeoutWaiter.DecodeBytes(data));
			} catch (ConnectionException ex) {
				SetError(ex);
			}
		}
		
		/// <summary>
		/// Takes the stream id for ComputeDigest. A version 1.0 header means features will follow,
		/// so OpenStream keeps waiting for ParseFeatures. An older header offers only IQ
		/// authentication and marks negotiation done at once.
		/// </summary>
		public void OnStreamStart(string xml) {
			OnMessage(1, xml);
			state.Content = state.TargetWriter.GetAttributeValueOrNull("id");
			string version = state.TargetWriter.GetAttributeValueOrNull("version");
			if (TextHelper2.Matches<string, string>(version, "1.0", 372, 323)) {
				state.RowCount = 1;
			} else {
				SessionHandler.CollectState<ArrayList, object>(state.Head, "AuthIQ/Plaintext", 497, 404);
				SessionHandler.CollectState<ArrayList, object>(state.Head, AuthIqDigest, 424, 461);
				IsEnabled = true;
			}
			streamStarted = true;
		}
		
		/// <summary>
		/// The server closing its stream is answered with our own end tag.
		/// </summary>
		public void OnStreamEnd(string xml) {
			OnMessage(1, xml);
			CloseStream();
		}
		
		/// <summary>
		/// Dispatches one complete stanza. It first decides whether the stanza ends the current
		/// wait. With expected names, a namespace and element pair must match; with none, an iq
		/// result whose id equals Channel matches, and so does any stanza that is not an iq.
		/// Handler errors are stored for the waiting caller when the stanza matched, and only
		/// reported otherwise. A stream error that is itself the awaited reply is not raised.
		/// </summary>
		public void HandleIncoming(string xml) {
			ResponseText = xml;
			OnMessage(1, xml);
			ProgressHandlerRef.Parse(xml, true);
			string name = ProgressHandlerRef.GetNodeLocalName();
			string key = ProgressHandlerRef.GetNodeKey();
			string ns = ProgressHandlerRef.GetNodeNamespace();
			bool matched = false;
			if (state.IsEscaped) {
				if (!((expectedElements == null || expectedElements.Length <= 0) && (expectedNamespaces == null || expectedNamespaces.Length <= 0))) {
					for (int i = 0; i < expectedNamespaces.Length && !matched; i++) {
						if (EncodingHelper.EqualsIgnoreCaseText(ns, expectedNamespaces[i])) {
							matched = EncodingHelper.EqualsIgnoreCaseText(name, expectedElements[i]);
						}
					}
				} else {
					ProgressHandlerRef.ValidateXPath("/");
					if (IsElement("iq")) {
						string id = ProgressHandlerRef.GetAttributeValueOrNull("id");
						string type = ProgressHandlerRef.GetAttributeValueOrNull("type");
						matched = EncodingHelper.EqualsIgnoreCaseText(id, Channel) && EncodingHelper.EqualsIgnoreCaseText(type, "result");
					} else {
						matched = true;
					}
				}
			}
			try {
				if (EncodingHelper.EqualsIgnoreCaseText(name, "stream:features")) {
					ParseFeatures();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "presence")) {
					HandlePresence();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "message")) {
					HandleMessage();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "iq")) {
					HandleIq();
				} else if (EncodingHelper.EqualsIgnoreCaseText(name, "stream:error") && !matched) {
					RaiseStreamError(false);
				} else if (EncodingHelper.EqualsIgnoreCaseText(key, "stream:stream")) {
					string message = TransferPump.ReplaceText<string, string, string>("XML data is invalid: encountered unknown root element tag \"", ProgressHandlerRef.GetNodeLocalName(), "\".", '\u038D', 'Ά');
					SetError(new ConnectionException(603, message));
				}
			} catch (ConnectionException ex) {
				if (matched) {
					SetError(ex);
				} else {
					ReportResult(ex);
				}
			}
			// The wait flag and the expectations are cleared only after the handlers have run, so
			// the waiting caller finds this stanza already parsed in ProgressHandlerRef.
			if (state.IsEscaped && matched) {
				expectedNamespaces = null;
				expectedElements = null;
				state.IsEscaped = false;
			}
			// After dispatch, syncObject is passed to NetworkHelper.ReleaseObject; it is the
			// object the wait loops in SendAndWaitAny and OpenStream block on.
			NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
		}
		
		/// <summary>
		/// Roster change notice carrying the entry index.
		/// </summary>
		public void OnRosterChanged(int index) {
			if (sink != null) {
				sink.OnCode(index);
			}
		}
		
		public override void OnMessageReceived(string text, int code, string detail, string extra) {
			if (sink != null) {
				sink.OnTextCodeText(text, code, detail);
			}
		}
		
		public override void OnError(int code, string description) {
			if (sink != null) {
				sink.OnCodeText(code, description);
			}
		}
		
		public override void OnClosed(int code, string description) {
			if (state.Formatter != null) {
				state.Formatter.Flush();
				state.Formatter = null;
			}
			if (sink != null) {
				sink.OnCodeData(code, description);
			}
		}
		
		public override void OnConnected() {
			if (sink != null) {
				sink.OnStart();
			}
		}
		
		public override void OnResult(int code, string description) {
			if (sink != null) {
				sink.OnCodeInfo(code, description);
			}
		}
		
		/// <summary>
		/// Splits the sender JID into node, domain and resource for the sink.
		/// </summary>
		public void RaiseMessage(string id, string from, int type, string subject, string thread, string body, string html, string other) {
			if (sink != null) {
				JabberId jid = new JabberId(from);
				sink.OnMessageFull(id, jid.Node, jid.Domain, jid.Resource, type, subject, thread, body, html, other);
			}
		}
		
		public override void OnMessage(int direction, string text) {
			if (sink != null) {
				sink.OnCodeDetail(direction, text);
			}
		}
		
		/// <summary>
		/// The sink may set handled[0] to stop HandleIq from processing the iq.
		/// </summary>
		public void RaiseIq(string xml, string id, string from, string type, bool[] handled) {
			if (sink != null) {
				sink.OnMessageBase(xml, id, from, type, handled);
			}
		}
		
		public void RaiseRosterEnd() {
			if (sink != null) {
				sink.OnEnd();
			}
		}
		
		public void RaisePresence(string from, int status, string text) {
			if (sink != null) {
				JabberId jid = new JabberId(from);
				sink.OnPresenceDetail(jid.Node, jid.Domain, jid.Resource, status, text);
			}
		}
		
		/// <summary>
		/// accept starts false in HandlePresence, so without a sink the request is declined.
		/// </summary>
		public void RaiseSubscriptionRequest(string from, bool[] accept) {
			if (sink != null) {
				JabberId jid = new JabberId(from);
				sink.OnFlags(jid.Node, jid.Domain, accept);
			}
		}
		
		/// <summary>
		/// The sink may change fileName[0] and clear accept[0]; the caller reads both back.
		/// </summary>
		public void RaiseFileTransferRequest(int direction, string sessionId, string from, string[] fileName, string fileDate, long size, bool[] accept) {
			if (sink != null) {
				JabberId jid = new JabberId(from);
				sink.OnFullEvent(direction, sessionId, jid.Node, jid.Domain, jid.Resource, fileName, fileDate, size, accept);
			}
		}
		
		public void RaiseTransferProgress(int direction, string sessionId, string fileName, long bytesTransferred, int percentDone, byte[] data, bool[] cancel) {
			if (sink != null) {
				sink.OnBinaryEvent(direction, sessionId, fileName, bytesTransferred, percentDone, data, cancel);
			}
		}
		
		public void RaiseTransferEnd(int direction, string sessionId, string fileName, bool success) {
			if (sink != null) {
				sink.OnCodeDataFlag(direction, sessionId, fileName, success);
			}
		}
		
		/// <summary>
		/// Escapes the five XML special characters: a&lt;b &amp; 'c' becomes a&amp;lt;b &amp;amp;
		/// &amp;apos;c&amp;apos;.
		/// </summary>
		private string EscapeXml(string value) {
			TextBuffer3 result = new TextBuffer3();
			for (int i = 0; i < EncodeStream.GetStringLength<string>(value, 501, 450); i++) {
				char c = DotStuffedReader.CharAt<string>(value, i, 'ƃ', 403);
				switch (c) {
					case '<':
						result.AppendString("&lt;");
						break;
					case '>':
						result.AppendString("&gt;");
						break;
					case '\'':
						result.AppendString("&apos;");
						break;
					case '"':
						result.AppendString("&quot;");
						break;
					case '&':
						result.AppendString("&amp;");
						break;
					default:
						result.AppendChar(c);
						break;
				}
			}
			return result.ToText();
		}
		
		/// <summary>
		/// Keeps the text after the last '/', '\\' or ':' and rejects "." and "..". So "../x/y.txt"
		/// gives "y.txt", "c:f" gives "f", and "a/.." gives an empty name, which the callers then
		/// refuse. Null stays null.
		/// </summary>
		private static string GetLeafName(string name) {
			if (name == null) {
				return null;
			}
			int index = name.LastIndexOfAny(new char[] { '/', '\\', ':' });
			string leaf = index >= 0 ? name.Substring(index + 1) : name;
			if (leaf == "." || leaf == "..") {
				return "";
			}
			return leaf;
		}
		
		/// <summary>
		/// Writes only to a buffer that exists, so the HTML callbacks can run before SetMessageHtml
		/// has created the buffers.
		/// </summary>
		private static void AppendTo(TextBuffer3 buffer, string text) {
			if (buffer != null) {
				buffer.AppendString(text);
			}
		}
		
		private static void AppendTo(TextBuffer3 buffer, char c) {
			if (buffer != null) {
				buffer.AppendChar(c);
			}
		}
		
		/// <summary>
		/// Handles character data of the HTML; each byte becomes one char. The placeholder
		/// characters become the literal character in the text and the entity in the markup. The
		/// whitespace state starts from the last character of the current message text.
		/// </summary>
		public void OnBinaryData(byte[] data) {
			bool lastWasSpace = false;
			if (EncodeStream.GetStringLength<string>(state.Suffix, 41, 30) > 0) {
				char last = DotStuffedReader.CharAt<string>(state.Suffix, EncodeStream.GetStringLength<string>(state.Suffix, 652, 699) - 1, '\u001E', 14);
				if (last == ' ' || last == '\n') {
					lastWasSpace = true;
				}
			}
			for (int i = 0; i < data.Length; i++) {
				char c = (char)data[i];
				switch (c) {
					case '\t':
					case '\n':
					case '\r':
					case ' ':
						AppendTo(htmlBuilder, c);
						if (inPreformatted) {
							AppendTo(state.Extras, c);
						} else {
							// Outside PRE, whitespace that follows other whitespace adds nothing
							// to the text. Example: "a \n b" gives "a b" in the text, while the
							// markup keeps every whitespace character.
							if (lastWasSpace) {
								break;
							}
							AppendTo(state.Extras, ' ');
						}
						lastWasSpace = true;
						break;
					case EntityLt:
						AppendTo(state.Extras, '<');
						lastWasSpace = false;
						AppendTo(htmlBuilder, "&lt;");
						break;
					case EntityGt:
						AppendTo(state.Extras, '>');
						lastWasSpace = false;
						AppendTo(htmlBuilder, "&gt;");
						break;
					case EntityAmp:
						AppendTo(state.Extras, '&');
						lastWasSpace = false;
						AppendTo(htmlBuilder, "&amp;");
						break;
					case EntityNbsp:
						AppendTo(state.Extras, ' ');
						lastWasSpace = true;
						AppendTo(htmlBuilder, "&nbsp;");
						break;
					case EntityQuot:
						AppendTo(state.Extras, '"');
						lastWasSpace = false;
						AppendTo(htmlBuilder, "&quot;");
						break;
					default:
						AppendTo(state.Extras, c);
						lastWasSpace = false;
						AppendTo(htmlBuilder, c);
						break;
				}
			}
		}
		
		public void OnProcessingInstruction(string name, string value) {
		}
		
		public void OnEndTag(string name) {
		}
		
		/// <summary>
		/// Adds a separating space to the plain text unless the message text already ends in a
		/// space or newline. The text itself goes to the markup unchanged.
		/// </summary>
		public void OnText(string text) {
			if (EncodeStream.GetStringLength<string>(state.Suffix, 797, 810) > 0) {
				char last = DotStuffedReader.CharAt<string>(state.Suffix, EncodeStream.GetStringLength<string>(state.Suffix, 641, 694) - 1, '˃', 723);
				if (!(last == ' ' || last == '\n')) {
					AppendTo(state.Extras, ' ');
				}
			}
			AppendTo(htmlBuilder, text);
		}
		
		/// <summary>
		/// Entity callback: the five known entities are replaced by the placeholder characters, and
		/// any other entity leaves value[0] as the parser set it.
		/// </summary>
		public void OnAttributeList(string entity, string[] value) {
			if (EncodingHelper.EqualsIgnoreCaseText(entity, "lt")) {
				value[0] = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EntityLt, 872, 869);
			} else if (EncodingHelper.EqualsIgnoreCaseText(entity, "gt")) {
				value[0] = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EntityGt, 429, 416);
			} else if (EncodingHelper.EqualsIgnoreCaseText(entity, "amp")) {
				value[0] = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EntityAmp, 277, 280);
			} else if (EncodingHelper.EqualsIgnoreCaseText(entity, "nbsp")) {
				value[0] = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EntityNbsp, 613, 616);
			} else if (EncodingHelper.EqualsIgnoreCaseText(entity, "quot")) {
				value[0] = string.Concat((object)"", (object)EntityQuot);
			}
		}
		
		/// <summary>
		/// Rebuilds an opening tag in the markup, escaping attribute values through the
		/// placeholders, and adds plain-text layout to state.Extras.
		/// </summary>
		public void OnElementStart(string ns, string localName, string tag, bool empty) {
			AppendTo(htmlBuilder, PathAndCryptoSupport.JoinPaths<string, string>("<", tag, 590, 617));
			if (EncodingHelper.EqualsIgnoreCaseText(tag, "PRE")) {
				inPreformatted = true;
			}
			for (int i = 0; i < state.Context.attributes.GetCount(); i++) {
				PropertyEntry attribute = (PropertyEntry)state.Context.attributes.GetAt(i);
				string name = attribute.GetKey();
				string value = attribute.GetContent();
				AppendTo(htmlBuilder, PathAndCryptoSupport.JoinPaths<string, string>(" ", name, 987, 1020));
				if (EncodeStream.GetStringLength<string>(value, 762, 717) > 0) {
					// A value that contains a double quote after its first character is quoted
					// with single quotes: say "hi" becomes 'say "hi"'. Attributes with empty
					// values are written as bare names.
					char quote = ConnectionHandlerBase2.FindTextIndex<string, string>(value, "\"", 92, 52) > 0 ? '\'' : '"';
					AppendTo(htmlBuilder, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("=", quote, 672, 685));
					char[] chars = ConfigKeys5.ConvertToChars<string>(value, 285, 368);
					for (int j = 0; j < chars.Length; j++) {
						switch (chars[j]) {
							case EntityLt:
								AppendTo(htmlBuilder, "&lt;");
								break;
							case EntityGt:
								AppendTo(htmlBuilder, "&gt;");
								break;
							case EntityAmp:
								AppendTo(htmlBuilder, "&amp;");
								break;
							case EntityNbsp:
								AppendTo(htmlBuilder, "&nbsp;");
								break;
							case EntityQuot:
								AppendTo(htmlBuilder, "&quot;");
								break;
							default:
								AppendTo(htmlBuilder, chars[j]);
								break;
						}
					}
					AppendTo(htmlBuilder, quote);
				}
			}
			AppendTo(htmlBuilder, ">");
			// P starts a blank line. BR, LI, DIV, headings, lists and TR start a new line, and
			// table cells and list items get an indent of two spaces.
			if (EncodingHelper.EqualsIgnoreCaseText(tag, "P")) {
				AppendTo(state.Extras, "\r\n\r\n");
			} else if (EncodingHelper.EqualsIgnoreCaseText(tag, "BR") || EncodingHelper.EqualsIgnoreCaseText(tag, "LI") || EncodingHelper.EqualsIgnoreCaseText(tag, "DT") || EncodingHelper.EqualsIgnoreCaseText(tag, "DD") || EncodingHelper.EqualsIgnoreCaseText(tag, "UL") ||
			           EncodingHelper.EqualsIgnoreCaseText(tag, "H1") || EncodingHelper.EqualsIgnoreCaseText(tag, "H2") || EncodingHelper.EqualsIgnoreCaseText(tag, "H3") || EncodingHelper.EqualsIgnoreCaseText(tag, "H4") || EncodingHelper.EqualsIgnoreCaseText(tag, "H5") ||
			           EncodingHelper.EqualsIgnoreCaseText(tag, "H6") || EncodingHelper.EqualsIgnoreCaseText(tag, "H7") || EncodingHelper.EqualsIgnoreCaseText(tag, "H8") || EncodingHelper.EqualsIgnoreCaseText(tag, "H9") || EncodingHelper.EqualsIgnoreCaseText(tag, "DIV") ||
			           EncodingHelper.EqualsIgnoreCaseText(tag, "OL") || EncodingHelper.EqualsIgnoreCaseText(tag, "TR")) {
				AppendTo(state.Extras, SessionBase.NewLine);
			}
			if (EncodingHelper.EqualsIgnoreCaseText(tag, "TD") || EncodingHelper.EqualsIgnoreCaseText(tag, "TH") || EncodingHelper.EqualsIgnoreCaseText(tag, "LI") || EncodingHelper.EqualsIgnoreCaseText(tag, "DT") || EncodingHelper.EqualsIgnoreCaseText(tag, "DD")) {
				AppendTo(state.Extras, "  ");
			}
		}
		
		/// <summary>
		/// Writes the closing tag, and leaves PRE mode when a PRE element closes.
		/// </summary>
		public void OnStartTag(string ns, string localName, string tag, bool empty) {
			if (EncodingHelper.EqualsIgnoreCaseText(tag, "PRE")) {
				inPreformatted = false;
			}
			AppendTo(htmlBuilder, TransferPump.ReplaceText<string, string, string>("</", tag, ">", 'ŭ', 'Ŧ'));
		}
		
		/// <summary>
		/// Writes the text wrapped as &lt;?...&gt; into the markup.
		/// </summary>
		public void OnCData(string text) {
			AppendTo(htmlBuilder, TransferPump.ReplaceText<string, string, string>("<?", text, ">", 'Y', 'R'));
		}
		
		/// <summary>
		/// Writes the text back as an HTML comment.
		/// </summary>
		public void OnComment(string text) {
			AppendTo(htmlBuilder, TransferPump.ReplaceText<string, string, string>("<!--", text, "-->", 'ĩ', 'Ģ'));
		}
		
		/// <summary>
		/// Writes a marked section as &lt;![ name [text]]&gt;.
		/// </summary>
		public void OnAttribute(string name, string text) {
			string[] parts = new string[5];
			parts[0] = "<![ ";
			parts[1] = name;
			parts[2] = " [";
			parts[3] = text;
			parts[4] = "]]>";
			AppendTo(htmlBuilder, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 366, 337));
		}
		
		/// <summary>
		/// Writes the text wrapped as &lt;!...&gt;.
		/// </summary>
		public void OnWhitespace(string text) {
			AppendTo(htmlBuilder, TransferPump.ReplaceText<string, string, string>("<!", text, ">", 'Ō', 'Ň'));
		}
		
		// The events of the XmlParser that reads a message's HTML body into text.
		void IXmlEventSink.uf(byte[] text) { OnBinaryData(text); }
		void IXmlEventSink.uV(string text) { OnComment(text); }
		/// <summary>
		/// Y is routed to OnStartTag, which writes closing tags, and B to OnElementStart, which
		/// writes opening tags; each pairing has to stay as it is.
		/// </summary>
		void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnStartTag(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.uZ(string prefix) { OnEndTag(prefix); }
		void IXmlEventSink.O(int code, string description) { OnResult(code, description); }
		void IXmlEventSink.M(string entity, string[] value) { OnAttributeList(entity, value); }
		void IXmlEventSink.Qi(string text) { OnText(text); }
		void IXmlEventSink.Qu(string text) { OnWhitespace(text); }
		void IXmlEventSink.QQ(string text) { OnCData(text); }
		void IXmlEventSink.e(string sectionId, string text) { OnAttribute(sectionId, text); }
		void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnElementStart(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.g(string prefix, string uri) { OnProcessingInstruction(prefix, uri); }
		
		/// <summary>
		/// Builds the shared tables. Each parallel array must keep a length and order that match
		/// its partner.
		/// </summary>
		static XmppClient() {
			StreamEnd = "</stream:stream>";
			StreamEndBytes = EncodingHelper.EncodeDefault(StreamEnd);
			NoElements = new string[0];
			SaslChallengeElements = new string[] { "success", "challenge", "failure" };
			SaslChallengeNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
			SaslResultElements = new string[] { "success", "failure" };
			SaslResultNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
			NtlmElements = new string[] { "success", "challenge", "failure" };
			NtlmNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
			GssapiElements = new string[] { "success", "challenge", "failure" };
			GssapiNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
			StreamErrorElements = new string[] { "stream:error" };
			StreamErrorNamespaces = new string[] { "http://etherx.jabber.org/streams" };
			// Index i belongs to the status constant with value i; for example, index 3 is xa with
			// "Extended Away.".
			ShowValues = new string[] { "offline", "chat", "away", "xa", "dnd" };
			StatusDescriptions = new string[] { "Offline.", "Available for Chat.", "Away.", "Extended Away.", "Do Not Disturb." };
			// Preference order when AuthMethods is "*": DIGEST-MD5 first, then IQ digest, PLAIN,
			// IQ plaintext and the remaining SASL mechanisms.
			AllAuthMethods = new string[] {
				"SASL/DIGEST-MD5", AuthIqDigest, "SASL/PLAIN", "AuthIQ/Plaintext", "SASL/NTLM",
				"SASL/GSSAPI", "SASL/X-FACEBOOK-PLATFORM", "SASL/X-MESSENGER-OAUTH2", "SASL/EXTERNAL"
			};
			subscriptionValues = new string[] { "none", "to", "from", "both", "remove" };
			MessageTypeNames = new string[] { "normal", "chat", "groupchat", "headline", "error" };
		}
	}
}
