/*
 * Adapts an inner PgpProcessorBase into a flat API of integer and string settings, two indexed
 * lists and session commands, and relays its callbacks to an optional IPageSink listener. The
 * constructor passes this instance twice to the inner object's constructor, then writes a fixed
 * set of defaults. Each integer setting also has a name form: the name getter switches the code to
 * a fixed string, and the name setter trims the input and matches it back to a code. List members
 * fetch SendSaml or GetRecipientList and go through shared list helpers. Dispose nulls the inner
 * object, so it must be the last call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;

namespace QuadeRix
{
/// <summary>
/// Wraps one SmtpSession and exposes its settings as named getters and setters. Setters and name
/// lookups rethrow ConnectionException as ErrorCodeException. Plain getters pass the inner value
/// through unwrapped.
/// </summary>
internal class ConnectSession : IRowCounter, IDisposable
	{
	
	/// <summary>
	/// Authentication codes as stored by SetPhase; 3 and 5 are not used, so GetAuthMethod rejects
	/// them and SetAuthMethod remaps its contiguous table indexes onto these values.
	/// </summary>
	public const int AuthUserPassword = 0;
	public const int AuthCramMd5 = 1;
	public const int AuthNtlm = 2;
	public const int AuthSaslPlain = 4;
	public const int AuthKerberos = 6;
	public const int AuthXOAuth2 = 7;

	/// <summary>
	/// Proxy type codes, matching the names GetProxyTypeName returns and SetProxyTypeName accepts.
	/// </summary>
	public const int ProxyNone = 0;
	public const int ProxyTunnel = 1;
	public const int ProxySocks4 = 2;
	public const int ProxySocks5 = 3;

	/// <summary>
	/// Priority codes, in the order GetPriorityName and SetPriorityName name them.
	/// </summary>
	public const int PriorityUnspecified = 0;
	public const int PriorityHigh = 1;
	public const int PriorityNormal = 2;
	public const int PriorityLow = 3;

	/// <summary>
	/// Sensitivity codes, in the same order as the names GetSensitivityName and SetSensitivityName
	/// use.
	/// </summary>
	public const int SensitivityUnspecified = 0;
	public const int SensitivityPersonal = 1;
	public const int SensitivityPrivate = 2;
	public const int SensitivityCompanyConfidential = 3;
	
	/// <summary>
	/// With no listener, every On method does nothing until SetListener supplies one.
	/// </summary>
	public ConnectSession() : this(null) { 
	}

		/// <summary>
		/// Inner object that holds every setting and runs every session command; it is null after
		/// Dispose, so any later call throws NullReferenceException.
		/// </summary>
		private PgpProcessorBase _dhi = null;

		/// <summary>The Delegate object.</summary>
		IPageSink _delegate = null;

		/// <summary>Constructor.</summary>
		public ConnectSession(IPageSink portes)
		{
		// The listener is stored before the SmtpSession is built, because the session passes itself
		// to it as a callback target.
		_delegate = portes;
		// Defaults are auth code 0 (AuthUserPassword), code 0 for priority, sensitivity and body
		// type, empty strings for the text settings, and 60 through the setter SetFlags uses. A
		// ConnectionException from any step is caught here, so construction still completes,
		// keeping only the settings written before that step.
		try {
			_dhi = new PgpProcessorBase(this, this);

			_dhi.SetPhase(0);
			_dhi.SetBccAddress("");
			_dhi.SetCcAddress("");
			_dhi.SetReturnReceipt("");
			_dhi.SetFrom("");
			_dhi.SetImportance(0);
			_dhi.SetHeaderTextChecked("");
			_dhi.SendCommand("");
			_dhi.SetPriority(0);
			_dhi.SetDispositionTo("");
			_dhi.SetReplyTo("");
			_dhi.SetToAddress("");
			_dhi.SetSensitivity(0);
			_dhi.SetSubject("");
			_dhi.SetTimeout(60 );
		}
		catch ( ConnectionException ) {
		}

	}

	/// <summary>
	/// Can be called more than once: after the first call the null check turns later calls into
	/// no-ops.
	/// </summary>
	public void Dispose()
	{
		// Check to see if Dispose has already been called.
		if( _dhi != null ) {
			_dhi.Dispose();
			_dhi = null;
		}
	}

		/// <summary>
		/// Takes effect for the next event; passing null silences all On methods.
		/// </summary>
		public void SetListener(IPageSink portes)
		{
			_delegate = portes;
		}


		/// <summary>
		/// Removes the item at cfgidx from the SendSaml list; no ConnectionException wrapping is
		/// applied here.
		/// </summary>
		public void SetOption(int cfgidx ) {
		BusException.RemoveItemAt<ArrayList>( _dhi.SendSaml(), cfgidx, '\u0209', '\u024F' );
		}

		/// <summary>
		/// Empties the SendSaml list, so any index a caller held no longer refers to an item.
		/// </summary>
		public void ResetOptions() {
		ListClearer.ClearList<ArrayList>( _dhi.SendSaml(), '\u015B', '\u0108' );
		}

		/// <summary>
		/// AddEmptyItem, AddItem, AddPair, AddStream and AddNamedStream each build one Attachment
		/// with a different constructor overload and hand it to the shared AddToList helper with
		/// the SendSaml list.
		/// </summary>
		public void AddEmptyItem() {
		SessionHandler.AddToList<ArrayList, object>( _dhi.SendSaml(), new Attachment(), 760, 669 );
		}

		public void AddItem(string What) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.SendSaml(), new Attachment( What ), 261, 352 );
		}

		public void AddPair(string _ConfigData, string What) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.SendSaml(), new Attachment( _ConfigData, What ), 553, 588 );
		}

		/// <summary>
		/// The Stream argument is cast to StreamWrapper before it reaches the Attachment; a failed
		/// cast is not wrapped.
		/// </summary>
		public void AddStream(string What, System.IO.Stream _Value) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.SendSaml(), new Attachment( What, ( StreamWrapper ) _Value ), 331, 302 );
		}

		public void AddNamedStream(string What, System.IO.Stream _Value, string _Index) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.SendSaml(), new Attachment( What, ( StreamWrapper ) _Value, _Index ), 871, 770 );
		}

		/// <summary>
		/// Count of the SendSaml list, for checking an index before calling the indexed getters and
		/// setters below.
		/// </summary>
		public int GetItemCount() {
		int retval = Pop3Connection.CountItems<ArrayList>( _dhi.SendSaml(), 446, '\u01F2' );
		return retval;
		}

		/// <summary>
		/// The fetched item is cast to Attachment; an item of another type throws
		/// InvalidCastException, which no catch here turns into ErrorCodeException.
		/// </summary>
		public string GetText(int cfgidx) {
		object retval = ( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u0330', 769 ) ).IsDirty2();
		return ( string ) retval;
		}

		/// <summary>
		/// Writes through SetContentId, while GetText reads IsDirty2; only ConnectionException is
		/// wrapped.
		/// </summary>
		public void SetText(int cfgidx, string _Value) {
		try {
			( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u01C7', 502 ) ).SetContentId( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// The Attachment value is cast to Stream, stored as object and cast again; a non-stream
		/// value fails at the first cast.
		/// </summary>
		public System.IO.Stream GetStream(int cfgidx) {
		object retval = ( System.IO.Stream ) ( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u0108', 313 ) ).GetAttachmentInfo();
		return ( System.IO.Stream )retval;
		}

		/// <summary>
		/// The new stream is cast to StreamWrapper and written through SetAttachmentInfo, the
		/// member GetStream reads.
		/// </summary>
		public void SetStream(int cfgidx, System.IO.Stream _Value) {
		try {
			( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u008B', 186 ) ).SetAttachmentInfo( ( StreamWrapper ) _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Reads the Attachment through GetFrameworkLabel.
		/// </summary>
		public string GetValue(int cfgidx) {
		object retval = ( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u0288', 697 ) ).GetFrameworkLabel();
		return ( string ) retval;
		}

		/// <summary>
		/// Writes through SetName, not the member GetValue reads.
		/// </summary>
		public void SetValue(int cfgidx, string _Value) {
		try {
			( ( Attachment ) ListItemGetter.GetItem<ArrayList>( _dhi.SendSaml(), cfgidx, '\u0081', 176 ) ).SetName( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Raw code with no range check, so it can hold a value GetAuthMethod cannot name.
		/// </summary>
		public int GetAuthMethodCode() {
		int retval = _dhi.GetAttachments();
		return retval;
		}

		/// <summary>
		/// Each known code maps to a fixed name; any other code, such as 3 or 5, raises
		/// ConnectionException, which the catch wraps. GetAuthMethodCode is read a second time to
		/// build the message.
		/// </summary>
		public string GetAuthMethod() {
		try {
			switch ( GetAuthMethodCode() ) {
				case 0 :
					return ( "USER_PASSWORD" );
				case 1 :
					return ( "CRAMMD5" );
				case 2 :
					return ( "NTLM" );
				case 4 :
					return ( "SASLPLAIN" );
				case 6 :
					return ( "KERBEROS" );
				case 7 :
					return ( "XOAUTH2" );
				default:
					throw new ConnectionException( "The Enum value '" + GetAuthMethodCode() + "' is invalid." );
			}
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// No range check here; any ConnectionException from SetPhase is wrapped.
		/// </summary>
		public void SetAuthMethodCode(int _value) {
		try {
			_dhi.SetPhase( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Name becomes code in two steps: the trimmed name is looked up in a contiguous 0 to 5
		/// table, then a switch turns that index into the stored code. Example: "SASLPLAIN" finds
		/// 3, and case 3 calls SetAuthMethodCode(4), the AuthSaslPlain value.
		/// </summary>
		public void SetAuthMethod(string what) {
		try {
			if ( what == null ) {
				throw new ConnectionException( "The Enum string value can't be null." );
			}
			// If TrimText does not return a string, the name counts as unknown and the throw at
			// the end runs.
			object _v = EnumParser.TrimText<string>( what, 1011, 1018 );
			if ( _v is string ) {
				// The table is built on first use and kept in a static field shared by all
				// instances; the default string comparer makes the lookup case-sensitive.
				if ( LookupTables.LookupTable329 == null ) {
					Dictionary<string, int> dictionary = new Dictionary<string, int>( 6 );
					dictionary.Add( "USER_PASSWORD", 0 );
					dictionary.Add( "CRAMMD5", 1 );
					dictionary.Add( "NTLM", 2 );
					dictionary.Add( "SASLPLAIN", 3 );
					dictionary.Add( "KERBEROS", 4 );
					dictionary.Add( "XOAUTH2", 5 );
					LookupTables.LookupTable329 = dictionary;
				}
				int num;
				// A name missing from the table falls out of this block to the throw below.
				if ( LookupTables.LookupTable329.TryGetValue( (string)_v, out num ) ) {
					switch ( num ) {
						case 0 :
							SetAuthMethodCode( 0 );
							return;
						case 1 :
							SetAuthMethodCode( 1 );
							return;
						case 2 :
							SetAuthMethodCode( 2 );
							return;
						case 3 :
							SetAuthMethodCode( 4 );
							return;
						case 4 :
							SetAuthMethodCode( 6 );
							return;
						case 5 :
							SetAuthMethodCode( 7 );
							return;
					}
				}
			}
			// The message quotes the caller's original text, not the trimmed form.
			throw new ConnectionException( "The Enum string value '" + what + "' is invalid." );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Server is held in the inner Bcc address member, read and written through its getter and
		/// setter.
		/// </summary>
		public string GetServer() {
		object retval = _dhi.GetBccAddress();
		return ( string ) retval;
		}

		public void SetServer(string _value) {
		try {
			_dhi.SetBccAddress( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// User is held in the inner Cc address member.
		/// </summary>
		public string GetUser() {
		object retval = _dhi.GetCcAddress();
		return ( string ) retval;
		}

		public void SetUser(string _value) {
		try {
			_dhi.SetCcAddress( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Write-only, with no matching getter; the value goes to SetHostName, the member whose
		/// getter GetBody reads.
		/// </summary>
		public void SetPassword(string _value) {
		try {
			_dhi.SetHostName( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public bool GetUseSsl() {
		bool retval = _dhi.GetUseSsl();
		return retval;
		}

		public void SetUseSsl(bool  _value) {
		try {
			_dhi.SetUseSsl( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Domain is held in the inner return-receipt member.
		/// </summary>
		public string GetDomain() {
		object retval = _dhi.GetReturnReceipt();
		return ( string ) retval;
		}

		public void SetDomain(string _value) {
		try {
			_dhi.SetReturnReceipt( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Installs a new FirewallSettings; every proxy accessor below goes through
		/// GetFirewallSettings, so each acts on whatever object that returns.
		/// </summary>
		public void ResetCertificate() {
		try {
			_dhi.SetFirewallSettings( new FirewallSettings() );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Each proxy accessor fetches the firewall settings afresh; if that returns null, the call
		/// throws NullReferenceException, unwrapped. The enabled flag is read through
		/// GetFrameworkLabel.
		/// </summary>
		public bool GetProxyEnabled() {
		bool retval = _dhi.GetFirewallSettings().GetFrameworkLabel();
		return retval;
		}

		/// <summary>
		/// The enabled flag is written through SetAutoDetect.
		/// </summary>
		public void SetProxyEnabled(bool  _value) {
		try {
			_dhi.GetFirewallSettings().SetAutoDetect( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public int GetProxyType() {
		int retval = _dhi.GetFirewallSettings().GetFirewallType();
		return retval;
		}

		/// <summary>
		/// Same pattern as GetAuthMethod, over codes 0 to 3; any other code ends as
		/// ErrorCodeException.
		/// </summary>
		public string GetProxyTypeName() {
		try {
			switch ( GetProxyType() ) {
				case 0 :
					return ( "NONE" );
				case 1 :
					return ( "TUNNEL" );
				case 2 :
					return ( "SOCKS4" );
				case 3 :
					return ( "SOCKS5" );
				default:
					throw new ConnectionException( "The Enum value '" + GetProxyType() + "' is invalid." );
			}
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void SetProxyType(int _value) {
		try {
			_dhi.GetFirewallSettings().SetFirewallType( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Compares the trimmed text with each name in turn through AreEqual and stops at the first
		/// match; for example "SOCKS5" fails three checks and sets 3.
		/// </summary>
		public void SetProxyTypeName(string what) {
		try {
			if ( what == null ) {
				throw new ConnectionException( "The Enum string value can't be null." );
			}
			object _v = EnumParser.TrimText<string>( what, 182, 191 );
			if ( _v is string ) {
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "NONE", '\u0011', ',' ) ) {
					SetProxyType( 0 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "TUNNEL", '\u01CF', '\u01F2' ) ) {
					SetProxyType( 1 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "SOCKS4", '\u0187', '\u01BA' ) ) {
					SetProxyType( 2 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "SOCKS5", '\u03B8', '\u0385' ) ) {
					SetProxyType( 3 );
					return;
				}
			}
			throw new ConnectionException( "The Enum string value '" + what + "' is invalid." );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public string GetProxyHost() {
		object retval = _dhi.GetFirewallSettings().GetHost();
		return ( string ) retval;
		}

		public void SetProxyHost(string _value) {
		try {
			_dhi.GetFirewallSettings().SetHost( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Proxy user is held in the FirewallSettings password member, and proxy password, below,
		/// in its user member.
		/// </summary>
		public string GetProxyUser() {
		object retval = _dhi.GetFirewallSettings().GetPassword();
		return ( string ) retval;
		}

		public void SetProxyUser(string _value) {
		try {
			_dhi.GetFirewallSettings().SetPassword( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public int GetProxyPort() {
		int retval = _dhi.GetFirewallSettings().GetPort();
		return retval;
		}

		public void SetProxyPort(int  _value) {
		try {
			_dhi.GetFirewallSettings().SetPort( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public string GetProxyPassword() {
		object retval = _dhi.GetFirewallSettings().GetUser();
		return ( string ) retval;
		}

		public void SetProxyPassword(string _value) {
		try {
			_dhi.GetFirewallSettings().SetUser( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Local name reads GetFrom and writes SetFrom.
		/// </summary>
		public string GetLocalName() {
		object retval = _dhi.GetFrom();
		return ( string ) retval;
		}

		public void SetLocalName(string _value) {
		try {
			_dhi.SetFrom( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public bool IsConnected() {
		bool retval = _dhi.dJ();
		return retval;
		}

		/// <summary>
		/// Priority is the inner importance value; the inner priority value serves the body type
		/// accessors.
		/// </summary>
		public int GetPriority() {
		int retval = _dhi.GetImportance();
		return retval;
		}

		public string GetPriorityName() {
		try {
			switch ( GetPriority() ) {
				case 0 :
					return ( "UNSPECIFIED" );
				case 1 :
					return ( "HIGH" );
				case 2 :
					return ( "NORMAL" );
				case 3 :
					return ( "LOW" );
				default:
					throw new ConnectionException( "The Enum value '" + GetPriority() + "' is invalid." );
			}
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void SetPriority(int _value) {
		try {
			_dhi.SetImportance( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Unlike SetAuthMethod, any non-null trim result enters the chain; UNSPECIFIED, HIGH,
		/// NORMAL and LOW are tried in that order, and the first match sets 0 to 3.
		/// </summary>
		public void SetPriorityName(string what) {
		try {
			if ( what == null ) {
				throw new ConnectionException( "The Enum string value can't be null." );
			}
			object _v = EnumParser.TrimText<string>( what, 716, 709 );
			if ( _v != null ) {
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( _v as string, "UNSPECIFIED", '\u027F', '\u0242' ) ) {
					SetPriority( 0 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "HIGH", '\u0303', '\u033E' ) ) {
					SetPriority( 1 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( _v as string, "NORMAL", '\u01D1', '\u01EC' ) ) {
					SetPriority( 2 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( _v as string, "LOW", ']', '`' ) ) {
					SetPriority( 3 );
					return;
				}
			}
			throw new ConnectionException( "The Enum string value '" + what + "' is invalid." );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Read-only; returns the inner response text.
		/// </summary>
		public string GetMessageId() {
		object retval = _dhi.GetResponseText();
		return ( string ) retval;
		}

		/// <summary>
		/// Headers read GetLocalHost and write SetLocalHost.
		/// </summary>
		public string GetHeaders() {
		object retval = _dhi.GetLocalHost();
		return ( string ) retval;
		}

		public void SetHeaders(string _value) {
		try {
			_dhi.SetLocalHost( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// The read and write paths use different members of SmtpSession: GetConnectionState and
		/// SetTimeout5.
		/// </summary>
		public int GetTimeout() {
		int retval = _dhi.GetConnectionState();
		return retval;
		}

		public void SetTimeout(int  _value) {
		try {
			_dhi.SetTimeout5( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Body reads GetHostName but writes SetHeaderTextChecked, the setter the constructor calls
		/// with an empty string.
		/// </summary>
		public string GetBody() {
		object retval = _dhi.GetHostName();
		return ( string ) retval;
		}

		public void SetBody(string _value) {
		try {
			_dhi.SetHeaderTextChecked( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Reply address is held in the inner date member.
		/// </summary>
		public string GetReplyAddress() {
		object retval = _dhi.GetDate();
		return ( string ) retval;
		}

		public void SetReplyAddress(string _value) {
		try {
			_dhi.SetDate( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Sender is held in the inner message id, while GetMessageId above reads the response
		/// text.
		/// </summary>
		public string GetSender() {
		object retval = _dhi.GetMessageId();
		return ( string ) retval;
		}

		public void SetSender(string _value) {
		try {
			_dhi.SetMessageId( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Removes the recipient at cfgidx from the GetRecipientList list, which holds DisplayText
		/// items.
		/// </summary>
		public void SetRecipientOption(int cfgidx ) {
		BusException.RemoveItemAt<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u0101', '\u0147' );
		}

		/// <summary>
		/// Clears all recipients, so earlier indexes no longer refer to anything.
		/// </summary>
		public void ResetRecipients() {
		ListClearer.ClearList<ArrayList>( _dhi.GetRecipientList(), '\u02A1', '\u02F2' );
		}

		/// <summary>
		/// Each add builds one DisplayText with a different overload; AddRecipientAt passes its int
		/// as the second constructor argument.
		/// </summary>
		public void AddEmptyRecipient() {
		SessionHandler.AddToList<ArrayList, object>( _dhi.GetRecipientList(), new DisplayText(), 543, 634 );
		}

		public void AddRecipient(string What) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.GetRecipientList(), new DisplayText( What ), 360, 269 );
		}

		public void AddRecipientAt(string _ConfigData, int What) {
		SessionHandler.AddToList<ArrayList, object>( _dhi.GetRecipientList(), new DisplayText( _ConfigData, What ), 133, 224 );
		}

		public int GetRecipientCount() {
		int retval = Pop3Connection.CountItems<ArrayList>( _dhi.GetRecipientList(), 311, '\u017B' );
		return retval;
		}

		/// <summary>
		/// Address reads GetFragment on the DisplayText at cfgidx; an item of another type throws
		/// InvalidCastException, unwrapped.
		/// </summary>
		public string GetRecipientAddress(int cfgidx) {
		object retval = ( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u020C', 573 ) ).GetFragment();
		return ( string ) retval;
		}

		public void SetRecipientAddress(int cfgidx, string _Value) {
		try {
			( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u0006', 55 ) ).SetFragment( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Recipient name is the DisplayText value member.
		/// </summary>
		public string GetRecipientName(int cfgidx) {
		object retval = ( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u001A', 43 ) ).GetValue();
		return ( string ) retval;
		}

		public void SetRecipientName(int cfgidx, string _Value) {
		try {
			( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u0289', 696 ) ).SetValue( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Recipient email is the DisplayText separator member.
		/// </summary>
		public string GetRecipientEmail(int cfgidx) {
		object retval = ( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u0280', 689 ) ).GetSeparator();
		return ( string ) retval;
		}

		public void SetRecipientEmail(int cfgidx, string _Value) {
		try {
			( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, 'C', 114 ) ).SetSeparator( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Recipient type is the DisplayText count member, an int with no range check here.
		/// </summary>
		public int GetRecipientType(int cfgidx) {
		int retval = ( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u0236', 519 ) ).GetCount();
		return retval;
		}

		public void SetRecipientType(int cfgidx, int _Value) {
		try {
			( ( DisplayText ) ListItemGetter.GetItem<ArrayList>( _dhi.GetRecipientList(), cfgidx, '\u01E1', 464 ) ).SetCount( _Value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Encoding reads GetRecipients and writes through SendCommand, which the constructor calls
		/// with an empty string.
		/// </summary>
		public string GetEncoding() {
		object retval = _dhi.GetRecipients();
		return ( string ) retval;
		}

		public void SetEncoding(string _value) {
		try {
			_dhi.SendCommand( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Format reads GetMessageText and writes SetOtherHeaders.
		/// </summary>
		public string GetFormat() {
		object retval = _dhi.GetMessageText();
		return ( string ) retval;
		}

		public void SetFormat(string _value) {
		try {
			_dhi.SetOtherHeaders( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Content type is held in the inner password member.
		/// </summary>
		public string GetContentType() {
		object retval = _dhi.GetPassword();
		return ( string ) retval;
		}

		public void SetContentType(string _value) {
		try {
			_dhi.SetPassword( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Body type uses the inner priority member and its own names: UNSPECIFIED, NORMAL, URGENT
		/// and NON_URGENT for 0 to 3.
		/// </summary>
		public int GetBodyType() {
		int retval = _dhi.GetPriority();
		return retval;
		}

		public string GetBodyTypeName() {
		try {
			switch ( GetBodyType() ) {
				case 0 :
					return ( "UNSPECIFIED" );
				case 1 :
					return ( "NORMAL" );
				case 2 :
					return ( "URGENT" );
				case 3 :
					return ( "NON_URGENT" );
				default:
					throw new ConnectionException( "The Enum value '" + GetBodyType() + "' is invalid." );
			}
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void SetBodyType(int _value) {
		try {
			_dhi.SetPriority( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Same first-match chain as SetProxyTypeName; for example "URGENT" fails UNSPECIFIED and
		/// NORMAL, then sets 2.
		/// </summary>
		public void SetBodyTypeName(string what) {
		try {
			if ( what == null ) {
				throw new ConnectionException( "The Enum string value can't be null." );
			}
			object _v = EnumParser.TrimText<string>( what, 360, 353 );
			if ( _v is string ) {
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "UNSPECIFIED", '\u01ED', '\u01D0' ) ) {
					SetBodyType( 0 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "NORMAL", '\u017A', '\u0147' ) ) {
					SetBodyType( 1 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "URGENT", '\u0394', '\u03A9' ) ) {
					SetBodyType( 2 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "NON_URGENT", '\u01AA', '\u0197' ) ) {
					SetBodyType( 3 );
					return;
				}
			}
			throw new ConnectionException( "The Enum string value '" + what + "' is invalid." );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Template is held in the inner disposition-to member.
		/// </summary>
		public string GetTemplate() {
		object retval = _dhi.GetDispositionTo();
		return ( string ) retval;
		}

		public void SetTemplate(string _value) {
		try {
			_dhi.SetDispositionTo( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Tag is held in the inner reply-to member.
		/// </summary>
		public string GetTag() {
		object retval = _dhi.GetReplyTo();
		return ( string ) retval;
		}

		public void SetTag(string _value) {
		try {
			_dhi.SetReplyTo( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Category is held in the inner to-address member.
		/// </summary>
		public string GetCategory() {
		object retval = _dhi.GetToAddress();
		return ( string ) retval;
		}

		public void SetCategory(string _value) {
		try {
			_dhi.SetToAddress( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public int GetSensitivity() {
		int retval = _dhi.GetSensitivity();
		return retval;
		}

		public string GetSensitivityName() {
		try {
			switch ( GetSensitivity() ) {
				case 0 :
					return ( "UNSPECIFIED" );
				case 1 :
					return ( "PERSONAL" );
				case 2 :
					return ( "PRIVATE" );
				case 3 :
					return ( "COMPANY_CONFIDENTIAL" );
				default:
					throw new ConnectionException( "The Enum value '" + GetSensitivity() + "' is invalid." );
			}
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void SetSensitivity(int _value) {
		try {
			_dhi.SetSensitivity( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// A non-null trim result enters the chain; for example "PRIVATE" sets 2 after two failed
		/// comparisons.
		/// </summary>
		public void SetSensitivityName(string what) {
		try {
			if ( what == null ) {
				throw new ConnectionException( "The Enum string value can't be null." );
			}
			object _v = EnumParser.TrimText<string>( what, 522, 515 );
			if ( _v != null ) {
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "UNSPECIFIED", '\u0008', '5' ) ) {
					this.SetSensitivity( 0 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "PERSONAL", '\u033F', '\u0302' ) ) {
					this.SetSensitivity( 1 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "PRIVATE", '\u0246', '\u027B' ) ) {
					this.SetSensitivity( 2 );
					return;
				}
				if ( MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>( (string)_v, "COMPANY_CONFIDENTIAL", '\u0175', '\u0148' ) ) {
					this.SetSensitivity( 3 );
					return;
				}
			}
			throw new ConnectionException( "The Enum string value '" + what + "' is invalid." );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Keywords are held in the inner subject.
		/// </summary>
		public string GetKeywords() {
		object retval = _dhi.GetSubject();
		return ( string ) retval;
		}

		public void SetKeywords(string _value) {
		try {
			_dhi.SetSubject( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Flags read GetTimeoutSeconds and write SetTimeout, the setter the constructor gives 60.
		/// </summary>
		public int GetFlags() {
		int retval = _dhi.GetTimeoutSeconds();
		return retval;
		}

		public void SetFlags(int  _value) {
		try {
			_dhi.SetTimeout( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Title is held in the inner auth user.
		/// </summary>
		public string GetTitle() {
		object retval = _dhi.GetAuthUser();
		return ( string ) retval;
		}

		public void SetTitle(string _value) {
		try {
			_dhi.SetAuthUser( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Write-only; passes the text to WriteString.
		/// </summary>
		public void SetNote(string _value) {
		try {
			_dhi.WriteString( _value );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Looks up one value by key; a result that is not a string is returned as null.
		/// </summary>
		public string GetField(string cid) {
		object result;
		try {
			result = _dhi.GetConfigValue( cid );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		return result as string;
		}

		/// <summary>
		/// ResetSession calls Connect and CommitSession calls Disconnect through a cast to
		/// SmtpSession; if the inner object is not one, InvalidCastException escapes unwrapped.
		/// </summary>
		public void ResetSession() {
		try {
			((SmtpSession) _dhi).Connect();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void CommitSession() {
		try {
			((SmtpSession) _dhi).Disconnect();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// CloseSession runs WaitShort; FinishSession below runs Abort.
		/// </summary>
		public void CloseSession() {
		try {
			_dhi.WaitShort();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void FinishSession() {
		try {
			_dhi.Abort();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Passes the key to SendQueuedFiles and returns nothing.
		/// </summary>
		public void SetHeader(string cid) {
		try {
			_dhi.SendQueuedFiles( cid );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Returns the SetLocalFilePath result when it is a string, else null.
		/// </summary>
		public string GetHeader(string con) {
		object result;
		try {
			result = _dhi.SetLocalFilePath( con );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		return result as string;
		}

		/// <summary>
		/// Calls the inner ResetSession through a SmtpSession cast; SubmitSession below calls Quit.
		/// </summary>
		public void StartSession() {
		try {
			((SmtpSession) _dhi).ResetSession();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		public void SubmitSession() {
		try {
			_dhi.Quit();
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}

		/// <summary>
		/// Casts the stream to StreamWrapper before SetBodyStream; a failed cast is not wrapped.
		/// </summary>
		public void LoadBody(System.IO.Stream What) {
		try {
			_dhi.SetBodyStream( ( StreamWrapper ) What );
		}
		catch ( ConnectionException miex ) {
			throw new ErrorCodeException( miex );
		}
		}
		//-----------------------------------------------------------------
		//	Event firing methods.
		//
		
		public virtual void OnMessage(string EventType, int Key, string PropName) { 
			// Each On method forwards its arguments unchanged to one listener method and does
			// nothing when no listener is set; being virtual, a subclass can intercept events
			// first. This one forwards to ReportError.
			if( _delegate != null ) 
				_delegate.ReportError(EventType, Key, PropName); 
			}
		/// <summary>
		/// Forwards to ReportState.
		/// </summary>
		public virtual void OnCode(int MessageId) { 
			if( _delegate != null ) 
				_delegate.ReportState(MessageId); 
			}
		/// <summary>
		/// Forwards to ReportMessage.
		/// </summary>
		public virtual void OnPair(int CartIndex, string PID) { 
			if( _delegate != null ) 
				_delegate.ReportMessage(CartIndex, PID); 
			}
		/// <summary>
		/// Forwards to ReportWarning.
		/// </summary>
		public virtual void OnValue(int CartIndex, string PID) { 
			if( _delegate != null ) 
				_delegate.ReportWarning(CartIndex, PID); 
			}
		/// <summary>
		/// Forwards to ReportCode.
		/// </summary>
		public virtual void OnCount(int Index) { 
			if( _delegate != null ) 
				_delegate.ReportCode(Index); 
			}
		/// <summary>
		/// Forwards progress, with the byte count as a long, to ReportProgress.
		/// </summary>
		public virtual void OnTransfer(int Index, long BytesTransferred, int PercentDone) { 
			if( _delegate != null ) 
				_delegate.ReportProgress(Index, BytesTransferred, PercentDone); 
			} 
	}
}
