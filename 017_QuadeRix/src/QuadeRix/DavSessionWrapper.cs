/*
 * Exposes a flat get/set surface over one CalDavConnection kept in a
 * ConnectionWrapper7.ConnectionHolder, including indexed access to several lists it holds. All
 * members except SetListener, Dispose and the Notify methods reach the connection through
 * connection.target, so they depend on construction having built it and on Dispose not having run
 * yet. Setters and action methods catch ConnectionException and rethrow it wrapped in
 * ErrorCodeException. Plain getters and the list add, remove, clear and count helpers let
 * exceptions through unchanged. Integer settings that have names get paired name methods: reads
 * map a code to a name through a switch, and writes map a name back through string comparisons or
 * a lazily built static table. The Notify methods forward to an optional IStatementWriter listener
 * and do nothing when none is set.
 */
using MelmeTro.PortOps;
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable
namespace QuadeRix {
	/// <summary>
	/// Besides the connection-facing members, the class holds the code constants that the name
	/// methods switch on. It implements IDisposable, so the owner should call Dispose to release
	/// the connection held in the holder.
	/// </summary>
	internal class DavSessionWrapper: IValueWriter2, IDisposable {
		/// <summary>
		/// Authentication codes 0 through 6. GetAuthMethodName and SetAuthMethodName accept all
		/// seven. GetHoldName and SetHoldName reuse only 0 through 5, so AuthOAuth (6) has a name
		/// for the auth method but is rejected as a hold value.
		/// </summary>
		public const int AuthBasic = 0;

		public const int AuthDigest = 1;

		public const int AuthProprietary = 2;

		public const int AuthNone = 3;

		public const int AuthNtlm = 4;

		public const int AuthNegotiate = 5;

		public const int AuthOAuth = 6;

		/// <summary>
		/// Depth codes 0 through 3, mapped one-to-one to upper-case names by GetDepthName and
		/// SetDepthName. For example, 2 maps to IMMEDIATE_CHILDREN and back.
		/// </summary>
		public const int DepthUnspecified = 0;

		public const int DepthResourceOnly = 1;

		public const int DepthImmediateChildren = 2;

		public const int DepthInfinity = 3;

		/// <summary>
		/// Proxy kind codes 0 through 3. They are read and written on the object returned by
		/// GetFirewallConfig(), not on the connection itself.
		/// </summary>
		public const int ProxyNone = 0;

		public const int ProxyTunnel = 1;

		public const int ProxySocks4 = 2;

		public const int ProxySocks5 = 3;

		/// <summary>
		/// Redirect policy codes 0 through 2, named NEVER, ALWAYS and SAME_SCHEME by the redirect
		/// name methods.
		/// </summary>
		public const int RedirectNever = 0;

		public const int RedirectAlways = 1;

		public const int RedirectSameScheme = 2;

		/// <summary>
		/// Receives the forwarded Notify calls and is read only by those methods. It may be null,
		/// and then every Notify method does nothing. The constructor sets it, and SetListener can
		/// replace it later.
		/// </summary>
		private IStatementWriter listener;

		/// <summary>
		/// Holds the one connection in its target field. The holder object is created once in the
		/// constructor and never replaced. Only target changes, and it becomes null on Dispose.
		/// </summary>
		private ConnectionWrapper7.ConnectionHolder connection;

		/// <summary>
		/// Same as passing a null listener, so Notify calls are dropped until SetListener supplies
		/// one.
		/// </summary>
		public DavSessionWrapper()
			: this((IStatementWriter)null)
		{
		}

		public DavSessionWrapper(IStatementWriter eventListener)
		{
			// The holder is created before the try block. If building the connection then fails,
			// connection is still non-null, and Dispose's test of connection.target works instead
			// of throwing.
			connection = new ConnectionWrapper7.ConnectionHolder();
			connection.target = null;
			listener = eventListener;
			// Each setter below gets a neutral starting value (empty text or zero, and 60 for SetTimeoutValue)
			// so the session starts from a known state. A ConnectionException here is swallowed,
			// so construction still succeeds. If the failure came after the connection was built,
			// connection.target stays set but later settings are left unapplied. If the
			// CalDavConnection constructor itself threw, connection.target stays null and every
			// member except Dispose and the Notify methods will fail with NullReferenceException.
			try {
				// This wrapper instance is passed in both argument positions of the
				// CalDavConnection constructor.
				connection.target = new CalDavConnection(this, this);
				connection.target.SetAttendees("");
				connection.target.SetRequestAuthorization("");
				connection.target.SetRequestAuthScheme(0);
				connection.target.SetCategories("");
				connection.target.PutResource("");
				connection.target.SetCompleted("");
				connection.target.SetCreated("");
				connection.target.SetDepth(0);
				connection.target.SetDescription("");
				connection.target.SetDisplayName("");
				connection.target.SetDueDate("");
				connection.target.MakeCollection("");
				connection.target.SetEndDate("");
				connection.target.SetEventType(0);
				connection.target.SetRedirectPolicy(0);
				connection.target.SetLastModified("");
				connection.target.SetLocation("");
				connection.target.SetOrganizer("");
				connection.target.SetOwnerText("");
				connection.target.I(0);
				connection.target.k(0);
				connection.target.SetStartDate("");
				connection.target.SetStatus("");
				connection.target.SetSummary("");
				// The only non-zero default. After construction GetRetryLimit reads back whatever
				// SetTimeoutValue stored, starting from 60.
				connection.target.SetTimeoutSetting(60);
				connection.target.PatchProperties("");
				connection.target.Lock("");
				connection.target.SetUid("");
				connection.target.SetSourcePath("");
			}
			catch (ConnectionException) {
			}
		}

		/// <summary>
		/// A second call finds target null and does nothing. Because target is cleared after
		/// disposal, any later property access fails with NullReferenceException instead of
		/// reaching a disposed connection.
		/// </summary>
		public void Dispose()
		{
			if (connection.target != null) {
				connection.target.Dispose();
				connection.target = null;
			}
		}

		/// <summary>
		/// The listener can be swapped at any time without rebuilding the connection. Passing null
		/// turns every Notify method into a no-op from then on.
		/// </summary>
		public void SetListener(IStatementWriter eventListener)
		{
			listener = eventListener;
		}

		/// <summary>
		/// The entry methods all work on the ArrayList returned by GetAlarms(). This one, like the
		/// add, clear and count helpers, has no try block, so a ConnectionException from the helper
		/// reaches the caller unwrapped rather than as ErrorCodeException.
		/// </summary>
		public void RemoveEntry(int index)
		{
			BusException.RemoveItemAt<ArrayList>(connection.target.GetAlarms(), index, 'Š', 'Ħ');
		}

		public void ClearEntries()
		{
			// Clears the same alarm list that the indexed entry accessors read. The extra
			// character arguments are passed through to ListClearer unchanged.
			ListClearer.ClearList<ArrayList>(connection.target.GetAlarms(), 'ξ', 'ϭ');
		}

		public void AddEntry()
		{
			// Builds a CalendarAlarm with its parameterless constructor and hands it, together
			// with the alarm list, to SessionHandler.CollectState. AddNamedEntry differs only in
			// using the (name, value) constructor.
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetAlarms(), new CalendarAlarm(), 351, 314);
		}

		public void AddNamedEntry(string name, int value)
		{
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetAlarms(), new CalendarAlarm(name, value), 537, 636);
		}

		public int CountEntries()
		{
			// The size comes from Pop3Connection.CountItems over the same alarm ArrayList that the
			// indexed entry methods use.
			return Pop3Connection.CountItems<ArrayList>(connection.target.GetAlarms(), 148, 'Ø');
		}

		public int GetEntryRank(int index)
		{
			// The list element is cast straight to CalendarAlarm. Any other type stored in the
			// alarm list raises InvalidCastException, and since getters have no try block, nothing
			// wraps it. The value returned is the alarm's GetAction result, which SetEntryRank
			// writes through SetAction.
			return ((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'Ĭ', 285)).GetAction();
		}

		public void SetEntryRank(int index, int value)
		{
			// Only ConnectionException is converted here, to ErrorCodeException with the original
			// as its argument. An InvalidCastException from the cast, or any other exception type,
			// passes through as is.
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'Ǉ', 502)).SetAction(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryName(int index)
		{
			// The (string) cast returns null for a null attachment but throws InvalidCastException
			// for a non-string value. Compare GetEntryNotes, which uses as and yields null in that
			// case instead.
			return (string)((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ɵ', 580)).GetAttachment();
		}

		/// <summary>
		/// The entry accessors pair up by the CalendarAlarm member they call, not by their names.
		/// Action: GetEntryRank and SetEntryRank. Attachment: GetEntryName and this method.
		/// FormatType: GetEntryDetail and SetEntryAlias. Duration: GetEntryAlias and SetEntryOwner.
		/// Description: GetEntryOwner and SetEntryNotes. Attendee: GetEntryNotes and SetEntryTitle.
		/// RepeatCount, Summary and Trigger use matching Order, State and Region names.
		/// </summary>
		public void SetEntryDetail(int index, string value)
		{
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'Φ', 919)).SetAttachment(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryDetail(int index)
		{
			// Reads the format type, which is written by SetEntryAlias, not by SetEntryDetail.
			return (string)((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ɧ', 598)).GetFormatType();
		}

		/// <summary>
		/// Writes the format type, so the value shows up in GetEntryDetail rather than in
		/// GetEntryAlias.
		/// </summary>
		public void SetEntryAlias(int index, string value)
		{
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, '±', 128)).SetFormatType(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryAlias(int index)
		{
			// Reads the alarm's duration, which SetEntryOwner writes.
			return (string)((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ư', 385)).GetDuration();
		}

		public void SetEntryOwner(int index, string value)
		{
			// Writes the duration that GetEntryAlias reads back.
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'Ǚ', 488)).SetDuration(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryOwner(int index)
		{
			// Reads the description, which SetEntryNotes writes.
			return (string)((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ș', 552)).GetDescription();
		}

		public void SetEntryNotes(int index, string value)
		{
			// Writes the description that GetEntryOwner returns.
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'π', 1009)).SetDescription(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryNotes(int index)
		{
			// Uses as instead of a cast, so an attendee that is not a string comes back as null
			// instead of throwing.
			return ((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ʐ', 673)).GetAttendee() as string;
		}

		public void SetEntryTitle(int index, string value)
		{
			// Writes the attendee that GetEntryNotes reads.
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'N', 127)).SetAttendee(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetEntryOrder(int index)
		{
			// Returns the repeat count from the alarm at that index. Only the element cast can
			// fail here; there is no string conversion.
			return ((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ǭ', 476)).GetRepeatCount();
		}

		public void SetEntryOrder(int index, int value)
		{
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ɑ', 608)).SetRepeatCount(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryState(int index)
		{
			// The as conversion turns a non-string summary into null.
			return ((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'B', 115)).GetSummary() as string;
		}

		public void SetEntryState(int index, string value)
		{
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'ȴ', 517)).SetSummary(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEntryRegion(int index)
		{
			// The as conversion turns a non-string trigger into null.
			return ((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'q', 64)).GetTrigger() as string;
		}

		public void SetEntryRegion(int index, string value)
		{
			try {
				((CalendarAlarm)ListItemGetter.x<ArrayList>(connection.target.GetAlarms(), index, 'Ɍ', 637)).SetTrigger(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// Reads the connection's attendees value. ChangeDirectory writes it through SetAttendees,
		/// and the constructor first set it to empty text, so an unchanged session returns that
		/// value.
		/// </summary>
		public string GetCurrentPath()
		{
			return (string)connection.target.GetAttendees();
		}

		public void ChangeDirectory(string value)
		{
			try {
				// Any ConnectionException raised while storing the value reaches the caller as
				// ErrorCodeException.
				connection.target.SetAttendees(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetHost()
		{
			// A non-string value yields null through as. SetHost writes the same request
			// authorization value.
			return connection.target.GetRequestAuthorization() as string;
		}

		public void SetHost(string value)
		{
			try {
				connection.target.SetRequestAuthorization(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetAuthMethod()
		{
			// Returns the raw code with no validation, so a value outside 0 through 6 stored
			// through SetAuthMethod is returned as is. Only GetAuthMethodName rejects it.
			return connection.target.GetRequestAuthScheme();
		}

		/// <summary>
		/// Reads the code through GetAuthMethod and names it. For example, 4 gives NTLM. Any
		/// ConnectionException raised by GetAuthMethod itself is caught by the same handler below.
		/// </summary>
		public string GetAuthMethodName()
		{
			try {
				int method = GetAuthMethod();
				switch (method) {
				case AuthBasic:
					return "BASIC";
				case AuthDigest:
					return "DIGEST";
				case AuthProprietary:
					return "PROPRIETARY";
				case AuthNone:
					return "NONE";
				case AuthNtlm:
					return "NTLM";
				case AuthNegotiate:
					return "NEGOTIATE";
				case AuthOAuth:
					return "OAUTH";
				default:
					// Codes outside 0 through 6 build a message with Asn1BitString.JoinValues and
					// throw ConnectionException. The catch just below wraps it at once, so callers
					// only ever see ErrorCodeException here.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)method, "' is invalid.", 59, 91));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetAuthMethod(int value)
		{
			try {
				// This wrapper does no range check. Any int is handed to SetRequestAuthScheme,
				// including codes that GetAuthMethodName would later reject.
				connection.target.SetRequestAuthScheme(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetAuthMethodName(string value)
		{
			try {
				// Null is rejected before trimming, so the null case gets its own message instead
				// of the invalid-value one.
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The result of EnumParser.TrimText is converted with as. A non-string result
				// becomes null, skips the lookup, and ends at the invalid-value throw.
				string name = EnumParser.TrimText<string>(value, 300, 293) as string;
				if (name != null) {
					// The name table is built on first use and kept in the shared static
					// LookupTables.LookupTable326, so every wrapper instance reuses one
					// dictionary. Its default comparer is ordinal and case-sensitive, so the
					// lookup matches exactly the text TrimText returns.
					if (LookupTables.LookupTable326 == null) {
						Dictionary<string, int> table = new Dictionary<string, int>(7);
						table.Add("BASIC", 0);
						table.Add("DIGEST", 1);
						table.Add("PROPRIETARY", 2);
						table.Add("NONE", 3);
						table.Add("NTLM", 4);
						table.Add("NEGOTIATE", 5);
						table.Add("OAUTH", 6);
						LookupTables.LookupTable326 = table;
					}
					int code;
					if (LookupTables.LookupTable326.TryGetValue(name, out code)) {
						// Turns the table's code back into the matching constant. Each of the
						// seven table values 0 through 6 has a case, so a successful lookup always
						// returns from here.
						switch (code) {
						case 0:
							// SetAuthMethod has its own catch, so a failure there arrives already
							// as ErrorCodeException. It passes the outer catch unless
							// ErrorCodeException derives from ConnectionException.
							SetAuthMethod(AuthBasic);
							return;
						case 1:
							SetAuthMethod(AuthDigest);
							return;
						case 2:
							SetAuthMethod(AuthProprietary);
							return;
						case 3:
							SetAuthMethod(AuthNone);
							return;
						case 4:
							SetAuthMethod(AuthNtlm);
							return;
						case 5:
							SetAuthMethod(AuthNegotiate);
							return;
						case 6:
							SetAuthMethod(AuthOAuth);
							return;
						}
					}
				}
				// The message quotes the caller's original value, not the trimmed name. For
				// example, passing "basic" produces a message containing 'basic'.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ͫ', '͠'));
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetUserName()
		{
			// Reads the categories value, which SetUserName writes. A non-string result becomes
			// null through as.
			return connection.target.GetCategories() as string;
		}

		public void SetUserName(string value)
		{
			try {
				connection.target.SetCategories(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPassword()
		{
			// The getter reads GetClass while SetPassword writes through PutResource. Whether one
			// reflects the other depends on CalDavConnection, since they are separate members.
			return connection.target.GetClass() as string;
		}

		public void SetPassword(string value)
		{
			try {
				// PutResource was also called with empty text by the constructor, so that is the
				// starting state this setter replaces.
				connection.target.PutResource(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetDomain()
		{
			// Reads the completed value, which SetDomain writes. The (string) cast throws on a
			// non-string value instead of returning null.
			return (string)connection.target.GetCompleted();
		}

		public void SetDomain(string value)
		{
			try {
				connection.target.SetCompleted(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public bool GetIgnoreCertErrors()
		{
			// Returns IsSessionConnected(), while the setter calls SetRequestConnected. These are
			// separate members of the connection.
			return connection.target.IsSessionConnected();
		}

		public void SetIgnoreCertErrors(bool value)
		{
			try {
				connection.target.SetRequestConnected(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void RemoveAttachment(int index)
		{
			// The attachment methods work on the ArrayList from GetRequestCookies(), whose
			// elements they cast to Cookie. As with the alarm list, the remove, clear, add and
			// count helpers have no try block.
			BusException.RemoveItemAt<ArrayList>(connection.target.GetRequestCookies(), index, 'ū', 'ĭ');
		}

		public void ClearAttachments()
		{
			ListClearer.ClearList<ArrayList>(connection.target.GetRequestCookies(), 'ƕ', 'ǆ');
		}

		public void AddAttachment()
		{
			// Adds a Cookie made with its parameterless constructor. AddNamedAttachment uses the
			// (name, value) constructor instead.
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetRequestCookies(), new Cookie(), 27, 126);
		}

		public void AddNamedAttachment(string name, string value)
		{
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetRequestCookies(), new Cookie(name, value), 387, 486);
		}

		public int CountAttachments()
		{
			// Counts the same cookie list that the indexed attachment accessors read.
			return Pop3Connection.CountItems<ArrayList>(connection.target.GetRequestCookies(), 221, '\u0091');
		}

		public string GetAttachmentLink(int index)
		{
			// Reads the cookie's domain through as, so a non-string domain returns null.
			return ((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'ɾ', 591)).GetDomain() as string;
		}

		public string GetAttachmentKind(int index)
		{
			// Reads the cookie's expiry. There is no matching setter in this class, so it can only
			// be read here.
			return ((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, '·', 134)).GetExpires() as string;
		}

		public string GetAttachmentSize(int index)
		{
			// Reads the cookie's name, which is written by SetAttachmentLink, not by any Size
			// setter.
			return ((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'ȕ', 548)).GetName() as string;
		}

		public void SetAttachmentLink(int index, string value)
		{
			// Uses the same lookup arguments as GetAttachmentLink but calls SetName. The name is
			// read back by GetAttachmentSize, while GetAttachmentLink reads the domain.
			try {
				((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'ɾ', 591)).SetName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetAttachmentLabel(int index)
		{
			// The (string) cast on GetFrameworkLabel throws for a non-string value. This label has
			// no setter here.
			return (string)((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'Ł', 368)).GetFrameworkLabel();
		}

		public bool GetAttachmentFlag(int index)
		{
			// Returns the cookie's secure flag. It is read-only through this class.
			return ((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, '¤', 149)).GetSecure();
		}

		public string GetAttachmentType(int index)
		{
			// Reads the cookie's value, which SetAttachmentType writes.
			return ((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'ʑ', 672)).GetValue() as string;
		}

		public void SetAttachmentType(int index, string value)
		{
			try {
				((Cookie)ListItemGetter.x<ArrayList>(connection.target.GetRequestCookies(), index, 'ǩ', 472)).SetValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetAttachmentSummary()
		{
			// Reads the created value, which SetAttachmentFilter writes and the constructor
			// initialised to empty text.
			return (string)connection.target.GetCreated();
		}

		public void SetAttachmentFilter(string value)
		{
			try {
				connection.target.SetCreated(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void RemoveRecurrence(int index)
		{
			// Called without a cast, the connection's GetDepth() returns the ArrayList that all
			// recurrence methods use. GetDepthValue casts to DavConnection to reach the int depth
			// instead.
			BusException.RemoveItemAt<ArrayList>(connection.target.GetDepth(), index, 'Ʒ', 'Ǳ');
		}

		public void ClearRecurrences()
		{
			ListClearer.ClearList<ArrayList>(connection.target.GetDepth(), '˿', 'ʬ');
		}

		public void AddRecurrence()
		{
			// The three recurrence adders differ only in the CalendarField constructor they use:
			// none, (name, value) or (name, value, label).
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetDepth(), new CalendarField(), 794, 895);
		}

		public void AddNamedRecurrence(string name, string value)
		{
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetDepth(), new CalendarField(name, value), 0, 101);
		}

		public void AddFullRecurrence(string name, string value, string label)
		{
			SessionHandler.CollectState<ArrayList, object>(connection.target.GetDepth(), new CalendarField(name, value, label), 452, 417);
		}

		public int CountRecurrences()
		{
			// Counts the same recurrence list that the indexed recurrence accessors read.
			return Pop3Connection.CountItems<ArrayList>(connection.target.GetDepth(), 209, '\u009D');
		}

		public string GetRecurrenceRule(int index)
		{
			// The recurrence accessors pair by CalendarField member. Rule uses the label, Start
			// uses the value, and End uses the name.
			return (string)((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, '͌', 893)).GetLabel();
		}

		public void SetRecurrenceRule(int index, string value)
		{
			try {
				((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, '͑', 864)).SetLabel(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRecurrenceStart(int index)
		{
			// Returns the field's value through as, so a non-string value becomes null.
			return ((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, 'ɐ', 609)).GetValue() as string;
		}

		public void SetRecurrenceStart(int index, string value)
		{
			try {
				((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, '΅', 948)).SetValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRecurrenceEnd(int index)
		{
			// Reads the field's name, which SetRecurrenceEnd writes.
			return (string)((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, 'Ɛ', 417)).GetName();
		}

		public void SetRecurrenceEnd(int index, string value)
		{
			try {
				((CalendarField)ListItemGetter.x<ArrayList>(connection.target.GetDepth(), index, '\u000B', 58)).SetName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetDepthValue()
		{
			// The cast to DavConnection selects that type's GetDepth, which returns an int. The
			// uncast call elsewhere yields the recurrence list.
			return ((DavConnection)connection.target).GetDepth();
		}

		public string GetDepthName()
		{
			try {
				// Reads the int depth through GetDepthValue and names it. For example, 3 gives
				// INFINITY. Any other code is wrapped as ErrorCodeException.
				int depth = GetDepthValue();
				switch (depth) {
				case DepthUnspecified:
					return "UNSPECIFIED";
				case DepthResourceOnly:
					return "RESOURCE_ONLY";
				case DepthImmediateChildren:
					return "IMMEDIATE_CHILDREN";
				case DepthInfinity:
					return "INFINITY";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)depth, "' is invalid.", 655, 751));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetDepthValue(int value)
		{
			try {
				// There is no range check here. Any int reaches SetDepth, and only GetDepthName
				// rejects codes outside 0 through 3.
				connection.target.SetDepth(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetDepthName(string value)
		{
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Here the trimmed name is checked with chained SendFileOpBase.AreEqual tests
				// rather than a table. The first test that matches sets the code and returns.
				string name = EnumParser.TrimText<string>(value, 53, 60) as string;
				if (name != null) {
					if (SendFileOpBase.AreEqual<string, string>(name, "UNSPECIFIED", 'ł', 'ſ')) {
						SetDepthValue(DepthUnspecified);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "RESOURCE_ONLY", 'ų', 'Ŏ')) {
						SetDepthValue(DepthResourceOnly);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "IMMEDIATE_CHILDREN", '\u0089', '´')) {
						SetDepthValue(DepthImmediateChildren);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "INFINITY", 'Ɯ', 'ơ')) {
						SetDepthValue(DepthInfinity);
						return;
					}
				}
				// Plain concatenation quotes the original argument. The null case was already
				// handled above, so value is non-null here.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBaseUrl()
		{
			// Reads the description value, which SetBaseUrl writes.
			return (string)connection.target.GetDescription();
		}

		public void SetBaseUrl(string value)
		{
			try {
				connection.target.SetDescription(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetContentType()
		{
			return (string)connection.target.GetDisplayName();
		}

		public void SetContentType(string value)
		{
			try {
				connection.target.SetDisplayName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetEtag()
		{
			// Reads GetDuration, while SetEtag writes through SetDueDate. They are separate
			// connection members.
			return (string)connection.target.GetDuration();
		}

		public void SetEtag(string value)
		{
			try {
				connection.target.SetDueDate(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLastModified()
		{
			// Reads GetDtEnd, while SetLastModified writes through MakeCollection.
			return (string)connection.target.GetDtEnd();
		}

		public void SetLastModified(string value)
		{
			try {
				connection.target.MakeCollection(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetCollectionName()
		{
			// Reads GetTimeRangeStart, while SetCollectionName writes through SetEndDate.
			return (string)connection.target.GetTimeRangeStart();
		}

		public void SetCollectionName(string value)
		{
			try {
				connection.target.SetEndDate(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetComponentKind()
		{
			// Returns the raw event-type code with no range check.
			return connection.target.GetEventType();
		}

		public string GetComponentName()
		{
			try {
				int kind = GetComponentKind();
				switch (kind) {
				case 0:
					return "EVENT";
				case 1:
					return "TODO";
				case 2:
					return "JOURNAL";
				case 3:
					return "FREE_BUSY";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)kind, "' is invalid.", 292, 324));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetComponentKind(int value)
		{
			try {
				connection.target.SetEventType(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetComponentName(string value)
		{
			// Follows the same null check, trim and ordered AreEqual pattern as SetDepthName, and
			// accepts only the four names GetComponentName produces.
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 253, 244) as string;
				if (name != null) {
					if (SendFileOpBase.AreEqual<string, string>(name, "EVENT", 'ĕ', 'Ĩ')) {
						SetComponentKind(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "TODO", 'σ', 'Ͼ')) {
						SetComponentKind(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "JOURNAL", '=', '\0')) {
						SetComponentKind(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "FREE_BUSY", 'ɧ', 'ɚ')) {
						SetComponentKind(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// Replaces the whole object given to ApplyFirewallSettings with a fresh FirewallSettings, so every value set
		/// on the previous one is discarded at once.
		/// </summary>
		public void ClearSyncFilters()
		{
			try {
				connection.target.ApplyFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// Reads from the object returned by GetFirewallConfig(). After ClearSyncFilters these values reflect
		/// whatever the new object starts with.
		/// </summary>
		public bool IsProxyEnabled()
		{
			return connection.target.GetFirewallConfig().GetFrameworkLabel();
		}

		public void SetProxyEnabled(bool value)
		{
			try {
				// Writes SetAutoDetect on the firewall object, whose read side here is
				// GetFrameworkLabel in IsProxyEnabled.
				connection.target.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetProxyKind()
		{
			// Returns the firewall object's type code unchanged. Only GetProxyKindName validates
			// it.
			return connection.target.GetFirewallConfig().GetFirewallType();
		}

		public string GetProxyKindName()
		{
			try {
				// Names the proxy kind. For example, 3 gives SOCKS5. A code of 4 or above is
				// wrapped as ErrorCodeException.
				int kind = GetProxyKind();
				switch (kind) {
				case ProxyNone:
					return "NONE";
				case ProxyTunnel:
					return "TUNNEL";
				case ProxySocks4:
					return "SOCKS4";
				case ProxySocks5:
					return "SOCKS5";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)kind, "' is invalid.", 547, 579));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetProxyKind(int value)
		{
			try {
				connection.target.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetProxyKindName(string value)
		{
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Trims the value and compares it in order against NONE, TUNNEL, SOCKS4 and
				// SOCKS5. The first match sets the matching Proxy constant.
				string name = EnumParser.TrimText<string>(value, 387, 394) as string;
				if (name != null) {
					if (SendFileOpBase.AreEqual<string, string>(name, "NONE", 'Ȏ', 'ȳ')) {
						SetProxyKind(ProxyNone);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'Å', 'ø')) {
						SetProxyKind(ProxyTunnel);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'Ϲ', 'τ')) {
						SetProxyKind(ProxySocks4);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'Χ', 'Κ')) {
						SetProxyKind(ProxySocks5);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetProxyHost()
		{
			// Reads the firewall object's host through as, so a non-string host returns null.
			return connection.target.GetFirewallConfig().GetHost() as string;
		}

		public void SetProxyHost(string value)
		{
			try {
				connection.target.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetProxyUser()
		{
			// The proxy user and password accessors cross over. GetProxyUser reads the firewall
			// object's password and SetProxyUser writes it, while GetProxyPassword and
			// SetProxyPassword use its user.
			return connection.target.GetFirewallConfig().GetPassword() as string;
		}

		public void SetProxyUser(string value)
		{
			try {
				connection.target.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetProxyPort()
		{
			// Returns the port as stored, with no range check in this class.
			return connection.target.GetFirewallConfig().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try {
				connection.target.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetProxyPassword()
		{
			// Reads the firewall object's user field. See the note on GetProxyUser for how the two
			// are paired.
			return connection.target.GetFirewallConfig().GetUser() as string;
		}

		public void SetProxyPassword(string value)
		{
			try {
				connection.target.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetRedirectPolicy()
		{
			// Returns the raw policy code. Only the name method checks its range.
			return connection.target.GetRedirectPolicy();
		}

		public string GetRedirectPolicyName()
		{
			try {
				// Names the policy. For example, 2 gives SAME_SCHEME. Any other code is wrapped as
				// ErrorCodeException.
				int policy = GetRedirectPolicy();
				switch (policy) {
				case RedirectNever:
					return "NEVER";
				case RedirectAlways:
					return "ALWAYS";
				case RedirectSameScheme:
					return "SAME_SCHEME";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)policy, "' is invalid.", 639, 543));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetRedirectPolicy(int value)
		{
			try {
				connection.target.SetRedirectPolicy(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetRedirectPolicyName(string value)
		{
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Trims the value and compares it in order against NEVER, ALWAYS and SAME_SCHEME,
				// then calls SetRedirectPolicy with the matching constant.
				string name = EnumParser.TrimText<string>(value, 482, 491) as string;
				if (name != null) {
					if (SendFileOpBase.AreEqual<string, string>(name, "NEVER", 'Ɓ', 'Ƽ')) {
						SetRedirectPolicy(RedirectNever);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", '9', '\u0004')) {
						SetRedirectPolicy(RedirectAlways);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "SAME_SCHEME", 'b', '_')) {
						SetRedirectPolicy(RedirectSameScheme);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int CountReminders()
		{
			// Reminders come from the ArrayList returned by GetFreeBusy(). This class only counts
			// and reads them and has no add, remove or set member for this list.
			return Pop3Connection.CountItems<ArrayList>(connection.target.GetFreeBusy(), 406, 'ǚ');
		}

		public string GetReminderTrigger(int index)
		{
			// The trigger is the pair's second value, and GetReminderOffset returns the first.
			return ((ValuePair)ListItemGetter.x<ArrayList>(connection.target.GetFreeBusy(), index, '̚', 811)).GetSecondValue() as string;
		}

		public string GetReminderOffset(int index)
		{
			return (string)((ValuePair)ListItemGetter.x<ArrayList>(connection.target.GetFreeBusy(), index, 'p', 65)).GetFirstValue();
		}

		public bool GetSyncEnabled()
		{
			// Returns IsRequestIdle(). There is no setter for it in this class.
			return connection.target.IsRequestIdle();
		}

		public string GetRemoteName()
		{
			// Reads the connection's last-modified value through as. It is written by
			// SetRemoteName, not by this class's SetLastModified, which calls MakeCollection.
			return connection.target.GetLastModified() as string;
		}

		public void SetRemoteName(string value)
		{
			try {
				connection.target.SetLastModified(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLocalName()
		{
			// Reads the range header, which SetLocalName writes. The (string) cast throws on a
			// non-string value.
			return (string)connection.target.GetRangeHeader();
		}

		public void SetLocalName(string value)
		{
			try {
				connection.target.SetRangeHeader(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetDisplayName()
		{
			// Reads the location value, which SetDisplayName writes.
			return connection.target.GetLocation() as string;
		}

		public void SetDisplayName(string value)
		{
			try {
				connection.target.SetLocation(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ResetFilter()
		{
			try {
				// Hands a new ServerSettings to SetLockSettings. All filter accessors below go
				// through GetLockSettings(), so they act on whatever object that returns after the
				// reset.
				connection.target.SetLockSettings(new ServerSettings());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetFilterQuery()
		{
			// Reads the hint on the lock-settings object, which SetFilterQuery writes.
			return (string)connection.target.GetLockSettings().GetHint();
		}

		public void SetFilterQuery(string value)
		{
			try {
				connection.target.GetLockSettings().SetHint(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetFilterName()
		{
			return (string)connection.target.GetLockSettings().GetLabel();
		}

		public void SetFilterName(string value)
		{
			try {
				connection.target.GetLockSettings().SetLabel(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetFilterValue()
		{
			return (string)connection.target.GetLockSettings().GetSecondText();
		}

		public void SetFilterValue(string value)
		{
			try {
				connection.target.GetLockSettings().SetSecondText(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetFilterIndex()
		{
			// Returns the lock-settings count, which SetFilterIndex writes, with no range check.
			return connection.target.GetLockSettings().GetCount();
		}

		public void SetFilterIndex(int value)
		{
			try {
				connection.target.GetLockSettings().SetCount(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetFilterLabel()
		{
			return connection.target.GetLockSettings().GetFirstText() as string;
		}

		public void SetFilterLabel(string value)
		{
			try {
				connection.target.GetLockSettings().SetFirstText(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetCalendarHome()
		{
			return (string)connection.target.GetOrganizer();
		}

		public void SetCalendarHome(string value)
		{
			try {
				connection.target.SetOrganizer(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPrincipalUrl()
		{
			return (string)connection.target.GetBaseUrl();
		}

		public void SetPrincipalUrl(string value)
		{
			try {
				connection.target.SetBaseUrl(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int CountPropertyItems()
		{
			// Property items come from the ArrayList returned by GetParameters(), whose elements
			// are cast to TextAccumulator2. No add or remove member exists for this list here.
			return Pop3Connection.CountItems<ArrayList>(connection.target.GetParameters(), 135, 'Ë');
		}

		public string GetPropertyValue(int index)
		{
			// Reads GetFrameworkLabel, while SetPropertyValue writes through SetText. They are
			// separate members of the element.
			return (string)((TextAccumulator2)ListItemGetter.x<ArrayList>(connection.target.GetParameters(), index, 'ͩ', 856)).GetFrameworkLabel();
		}

		public void SetPropertyValue(int index, string value)
		{
			try {
				((TextAccumulator2)ListItemGetter.x<ArrayList>(connection.target.GetParameters(), index, 'Ǚ', 488)).SetText(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPropertyKind(int index)
		{
			// Reads the element's buffer through as. SetPropertyKind writes it through SetBuffer.
			return ((TextAccumulator2)ListItemGetter.x<ArrayList>(connection.target.GetParameters(), index, '\u0019', 40)).GetBuffer() as string;
		}

		public void SetPropertyKind(int index, string value)
		{
			try {
				((TextAccumulator2)ListItemGetter.x<ArrayList>(connection.target.GetParameters(), index, '˝', 748)).SetBuffer(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPropertyText()
		{
			// Reads the owner text, which SetPropertyText writes and the constructor set to empty
			// text.
			return connection.target.GetOwnerText() as string;
		}

		public void SetPropertyText(string value)
		{
			try {
				connection.target.SetOwnerText(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetTimeout()
		{
			// Called without a cast, GetSourcePath returns an int here. GetBackupTarget casts to
			// DavConnection and treats its GetSourcePath result as a string.
			return connection.target.GetSourcePath();
		}

		public void SetTimeout(int value)
		{
			try {
				// Writes through I, which the constructor called with 0.
				connection.target.I(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// The three overloads differ only in which ProxySettings2 constructor runs. Each passes a
		/// freshly built object to SetRequestProxy.
		/// </summary>
		public void AddNewEvent()
		{
			try {
				connection.target.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddEventWithPriority(string name, int priority)
		{
			try {
				connection.target.SetRequestProxy(new ProxySettings2(name, priority));
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddFullEvent(string name, int priority, string user, string password)
		{
			try {
				connection.target.SetRequestProxy(new ProxySettings2(name, priority, user, password));
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetHoldCount()
		{
			// Reads GetFrameworkLabel on the object from GetRequestProxy(), while SetHoldCount
			// writes SetStatus on it.
			return connection.target.GetRequestProxy().GetFrameworkLabel();
		}

		public string GetHoldName()
		{
			try {
				// Names the hold code using the Auth constants. For example, 5 gives NEGOTIATE.
				// There is no OAUTH case, so 6 reaches the default and comes back as
				// ErrorCodeException.
				int method = GetHoldCount();
				switch (method) {
				case AuthBasic:
					return "BASIC";
				case AuthDigest:
					return "DIGEST";
				case AuthProprietary:
					return "PROPRIETARY";
				case AuthNone:
					return "NONE";
				case AuthNtlm:
					return "NTLM";
				case AuthNegotiate:
					return "NEGOTIATE";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)method, "' is invalid.", 577, 545));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetHoldCount(int value)
		{
			try {
				// No range check is done. Any int, including 6, is passed to SetStatus even though
				// GetHoldName rejects it.
				connection.target.GetRequestProxy().SetStatus(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetHoldName(string value)
		{
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 642, 651) as string;
				if (name != null) {
					// This table is separate from the auth-method table and is cached in its own
					// static field, LookupTables.LookupTable327. It has six entries, so "OAUTH" is
					// not found and ends at the invalid-value throw.
					if (LookupTables.LookupTable327 == null) {
						Dictionary<string, int> table = new Dictionary<string, int>(6);
						table.Add("BASIC", 0);
						table.Add("DIGEST", 1);
						table.Add("PROPRIETARY", 2);
						table.Add("NONE", 3);
						table.Add("NTLM", 4);
						table.Add("NEGOTIATE", 5);
						LookupTables.LookupTable327 = table;
					}
					int code;
					if (LookupTables.LookupTable327.TryGetValue(name, out code)) {
						switch (code) {
						case 0:
							SetHoldCount(AuthBasic);
							return;
						case 1:
							SetHoldCount(AuthDigest);
							return;
						case 2:
							SetHoldCount(AuthProprietary);
							return;
						case 3:
							SetHoldCount(AuthNone);
							return;
						case 4:
							SetHoldCount(AuthNtlm);
							return;
						case 5:
							SetHoldCount(AuthNegotiate);
							return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ÿ', 'ų'));
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public bool IsHoldActive()
		{
			// Reads the enabled flag on the request-proxy object, which SetHoldActive writes.
			return connection.target.GetRequestProxy().IsEnabled();
		}

		public void SetHoldActive(bool value)
		{
			try {
				connection.target.GetRequestProxy().SetEnabled(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetHoldLabel()
		{
			// The hold label is stored as the request-proxy object's password. The (string) cast
			// throws on a non-string value.
			return (string)connection.target.GetRequestProxy().GetPassword();
		}

		public void SetHoldLabel(string value)
		{
			try {
				connection.target.GetRequestProxy().SetPassword(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetHoldSlot()
		{
			// Returns the request-proxy port with no range check.
			return connection.target.GetRequestProxy().GetPort();
		}

		public void SetHoldSlot(int value)
		{
			try {
				connection.target.GetRequestProxy().SetPort(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetHoldNote()
		{
			// Reads the request-proxy server URL, which SetHoldNote writes.
			return (string)connection.target.GetRequestProxy().GetServerUrl();
		}

		public void SetHoldNote(string value)
		{
			try {
				connection.target.GetRequestProxy().SetServerUrl(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetHoldTag()
		{
			// Reads the request-proxy user name through as, so a non-string value becomes null.
			return connection.target.GetRequestProxy().GetUserName() as string;
		}

		public void SetHoldTag(string value)
		{
			try {
				connection.target.GetRequestProxy().SetUserName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// Replaces the object behind GetRequestProxy() with a new ConnectionInfo3. All hold values return to
		/// that object's initial state.
		/// </summary>
		public void ResetHolds()
		{
			try {
				connection.target.SetRecurrence(new ConnectionInfo3());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLockOwner()
		{
			// Each lock accessor calls GetLockOwner() again and works on the object it returns.
			// The owner is that object's first value.
			return (string)connection.target.GetLockOwner().GetFirstValue();
		}

		public void SetLockOwner(string value)
		{
			try {
				connection.target.GetLockOwner().SetFirstValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLockToken()
		{
			// The lock token is stored as the lock-owner object's user name.
			return connection.target.GetLockOwner().GetUserName() as string;
		}

		public void SetLockToken(string value)
		{
			try {
				connection.target.GetLockOwner().SetUserName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLockScope()
		{
			// The lock scope is stored as the lock-owner object's secret value.
			return connection.target.GetLockOwner().GetSecretValue() as string;
		}

		public void SetLockScope(string value)
		{
			try {
				connection.target.GetLockOwner().SetSecretValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLockType()
		{
			// The lock type is the lock-owner object's token value. The (string) cast throws on a
			// non-string value.
			return (string)connection.target.GetLockOwner().GetTokenValue();
		}

		public void SetLockType(string value)
		{
			try {
				connection.target.GetLockOwner().SetTokenValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetLockDepth()
		{
			// The lock depth is kept as text in the lock-owner object's server name, unlike the
			// int depth on the connection.
			return (string)connection.target.GetLockOwner().GetServerName();
		}

		public void SetLockDepth(string value)
		{
			try {
				connection.target.GetLockOwner().SetServerName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ResetPending()
		{
			try {
				// Passes a new EventRecord to SetReportFilter. The pending accessors below read
				// and write through GetNamespaceList() instead.
				connection.target.SetReportFilter(new EventRecord());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingText()
		{
			// Reads the description on the GetNamespaceList() object, which SetPendingText writes.
			return (string)connection.target.GetNamespaceList().GetDescription();
		}

		public void SetPendingText(string value)
		{
			try {
				connection.target.GetNamespaceList().SetDescription(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingKey()
		{
			return connection.target.GetNamespaceList().GetName() as string;
		}

		public void SetPendingKey(string value)
		{
			try {
				connection.target.GetNamespaceList().SetName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingOwner()
		{
			return (string)connection.target.GetNamespaceList().GetKey();
		}

		public void SetPendingOwner(string value)
		{
			try {
				connection.target.GetNamespaceList().SetKey(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingTag()
		{
			return connection.target.GetNamespaceList().GetFirstLine() as string;
		}

		public void SetPendingTag(string value)
		{
			try {
				connection.target.GetNamespaceList().SetFirstLine(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetPendingCode()
		{
			// Returns the raw event-type code from the namespace-list object with no range check.
			return connection.target.GetNamespaceList().GetEventType();
		}

		public string GetPendingCodeName()
		{
			try {
				int code = GetPendingCode();
				switch (code) {
				case 0:
					return "EVENT";
				case 1:
					return "TODO";
				case 2:
					return "JOURNAL";
				case 3:
					return "FREE_BUSY";
				// This switch adds ALL as code 4 on top of the four component names. For example,
				// 4 gives ALL here, while GetComponentName rejects 4.
				case 4:
					return "ALL";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 589, 557));
				}
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetPendingCode(int value)
		{
			try {
				connection.target.GetNamespaceList().SetEventType(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetPendingCodeName(string value)
		{
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 587, 578) as string;
				if (name != null) {
					if (SendFileOpBase.AreEqual<string, string>(name, "EVENT", '̅', '̸')) {
						SetPendingCode(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "TODO", 'û', 'Æ')) {
						SetPendingCode(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "JOURNAL", 'Ƿ', 'Ǌ')) {
						SetPendingCode(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "FREE_BUSY", '\u03A2', 'Ο')) {
						SetPendingCode(3);
						return;
					}
					// ALL is tested last, after the four names shared with SetComponentName, and
					// maps to code 4.
					if (SendFileOpBase.AreEqual<string, string>(name, "ALL", 'ν', '\u0380')) {
						SetPendingCode(4);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingHash()
		{
			// Reads the namespace-list tag, which SetPendingHash writes.
			return (string)connection.target.GetNamespaceList().GetTag();
		}

		public void SetPendingHash(string value)
		{
			try {
				connection.target.GetNamespaceList().SetTag(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingRevision()
		{
			return (string)connection.target.GetNamespaceList().GetLocation();
		}

		public void SetPendingRevision(string value)
		{
			try {
				connection.target.GetNamespaceList().SetLocation(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingDate()
		{
			return (string)connection.target.GetNamespaceList().GetOwner();
		}

		public void SetPendingDate(string value)
		{
			try {
				connection.target.GetNamespaceList().SetOwner(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public bool IsPendingFlag()
		{
			return connection.target.GetNamespaceList().IsEnabled();
		}

		public void SetPendingFlag(bool value)
		{
			try {
				connection.target.GetNamespaceList().SetEnabled(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingGroup()
		{
			return connection.target.GetNamespaceList().GetNote() as string;
		}

		public void SetPendingGroup(string value)
		{
			try {
				connection.target.GetNamespaceList().SetNote(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetPendingSource()
		{
			return connection.target.GetNamespaceList().GetSecondLine() as string;
		}

		public void SetPendingSource(string value)
		{
			try {
				connection.target.GetNamespaceList().SetSecondLine(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetRetryCount()
		{
			// Reads GetBufferSize, while SetRetryCount writes through k, which the constructor
			// called with 0.
			return connection.target.GetBufferSize();
		}

		public void SetRetryCount(int value)
		{
			try {
				connection.target.k(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRetryReason()
		{
			// Reads GetDtStart, while SetRetryReason writes through SetStartDate.
			return connection.target.GetDtStart() as string;
		}

		public void SetRetryReason(string value)
		{
			try {
				connection.target.SetStartDate(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRetryStamp()
		{
			// Reads the connection's status, which SetRetryStamp writes and the constructor set to
			// empty text.
			return (string)connection.target.GetStatus();
		}

		public void SetRetryStamp(string value)
		{
			try {
				connection.target.SetStatus(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRetryTarget()
		{
			// Reads the status line through as. There is no setter for it in this class.
			return connection.target.GetStatusLine() as string;
		}

		public string GetRetryTargetName()
		{
			// Reads the summary, which SetRetryTargetName writes.
			return connection.target.GetSummary() as string;
		}

		public void SetRetryTargetName(string value)
		{
			try {
				connection.target.SetSummary(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public int GetRetryLimit()
		{
			// Returns the timeout setting as stored, with no range check.
			return connection.target.GetTimeoutSetting();
		}

		public void SetRetryLimit(int value)
		{
			try {
				connection.target.SetTimeoutSetting(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetRetryDelay()
		{
			// Reads GetDtStamp, while SetRetryDelay writes through PatchProperties.
			return connection.target.GetDtStamp() as string;
		}

		public void SetRetryDelay(string value)
		{
			try {
				connection.target.PatchProperties(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ResetRetries()
		{
			try {
				// Passes a new TimeZoneComponent to SetTimeZone. Every Backup accessor below calls
				// U() on the connection for each read and write rather than keeping a reference.
				connection.target.SetTimeZone(new TimeZoneComponent());
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupPath()
		{
			// Daylight fields map to Path, Name, Owner, Tag and Note. List reads the U() object's
			// last-modified value. Standard fields map to Hash, Revision, Date, Group and Source.
			// Key is the time-zone id and Size is the URL.
			return (string)connection.target.U().GetDaylightName();
		}

		public void SetBackupPath(string value)
		{
			try {
				connection.target.U().SetDaylightName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupName()
		{
			return connection.target.U().GetDaylightOffsetFrom() as string;
		}

		public void SetBackupName(string value)
		{
			try {
				connection.target.U().SetDaylightOffsetFrom(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupOwner()
		{
			return connection.target.U().GetDaylightOffsetTo() as string;
		}

		public void SetBackupOwner(string value)
		{
			try {
				connection.target.U().SetDaylightOffsetTo(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupTag()
		{
			return connection.target.U().GetDaylightRule() as string;
		}

		public void SetBackupTag(string value)
		{
			try {
				connection.target.U().SetDaylightRule(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupNote()
		{
			return connection.target.U().GetDaylightStart() as string;
		}

		public void SetBackupNote(string value)
		{
			try {
				connection.target.U().SetDaylightStart(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupList()
		{
			return connection.target.U().GetLastModified() as string;
		}

		public void SetBackupList(string value)
		{
			try {
				connection.target.U().SetLastModified(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupHash()
		{
			return connection.target.U().GetStandardName() as string;
		}

		public void SetBackupHash(string value)
		{
			try {
				connection.target.U().SetStandardName(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupRevision()
		{
			return (string)connection.target.U().GetStandardOffsetFrom();
		}

		public void SetBackupRevision(string value)
		{
			try {
				connection.target.U().SetStandardOffsetFrom(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupDate()
		{
			return (string)connection.target.U().GetStandardOffsetTo();
		}

		public void SetBackupDate(string value)
		{
			try {
				connection.target.U().SetStandardOffsetTo(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupGroup()
		{
			return connection.target.U().GetStandardRule() as string;
		}

		public void SetBackupGroup(string value)
		{
			try {
				connection.target.U().SetStandardRule(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupSource()
		{
			return (string)connection.target.U().GetStandardStart();
		}

		public void SetBackupSource(string value)
		{
			try {
				connection.target.U().SetStandardStart(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupKey()
		{
			return connection.target.U().GetTimeZoneId() as string;
		}

		public void SetBackupKey(string value)
		{
			try {
				connection.target.U().SetTimeZoneId(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupSize()
		{
			return (string)connection.target.U().GetUrl();
		}

		public void SetBackupSize(string value)
		{
			try {
				connection.target.U().SetUrl(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupStatus()
		{
			// Reads GetTransparency, while SetBackupStatus writes through Lock.
			return (string)connection.target.GetTransparency();
		}

		public void SetBackupStatus(string value)
		{
			try {
				connection.target.Lock(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupLabel()
		{
			// Reads the UID through as, so a non-string value becomes null.
			return connection.target.GetUid() as string;
		}

		public void SetBackupLabel(string value)
		{
			try {
				connection.target.SetUid(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetBackupRank()
		{
			// Reads GetUrlValue. There is no setter for it in this class.
			return connection.target.GetUrlValue() as string;
		}

		public string GetBackupTarget()
		{
			// The cast to DavConnection selects the GetSourcePath whose result is cast to string.
			// SetBackupTarget writes through SetSourcePath.
			return (string)((DavConnection)connection.target).GetSourcePath();
		}

		public void SetBackupTarget(string value)
		{
			try {
				connection.target.SetSourcePath(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddHeader(string name, string value)
		{
			try {
				// Passes both strings unchanged to the connection's h. Only ConnectionException is
				// converted.
				connection.target.h(name, value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddQueryParam(string name, string value)
		{
			try {
				// Passes name and value unchanged to AddCustomProperty.
				connection.target.AddCustomProperty(name, value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string ReadPathValue(string path)
		{
			try {
				// The (string) cast sits inside the try, but only ConnectionException is caught.
				// An InvalidCastException from a non-string result reaches the caller as is.
				return (string)connection.target.b(path);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddFormField(string name, string value)
		{
			try {
				// Passes both strings unchanged to the connection's y.
				connection.target.y(name, value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void RemoveHeader(string value)
		{
			try {
				// Forwards the value to CreateCalendar.
				connection.target.CreateCalendar(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void RemoveQueryParam(string value)
		{
			try {
				// Forwards the value to PutCalendarBody.
				connection.target.PutCalendarBody(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ResetCache()
		{
			try {
				// Calls ProcessEvents with no arguments, converting only ConnectionException.
				connection.target.ProcessEvents();
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public string GetCacheKey()
		{
			try {
				// Unlike most getters, this one is wrapped, so a ConnectionException from
				// ExportCalendar arrives as ErrorCodeException. A non-string result becomes null.
				return connection.target.ExportCalendar() as string;
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheKey(string value)
		{
			try {
				// Forwards the value to the connection's sY.
				connection.target.sY(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheTag(string value)
		{
			try {
				// Forwards the value to RequestOptions.
				connection.target.RequestOptions(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCachePath(string value)
		{
			try {
				// Forwards the value to QueryCalendar.
				connection.target.QueryCalendar(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheOwner(string value)
		{
			try {
				// Forwards the value to QueryFreeBusy.
				connection.target.QueryFreeBusy(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheScope(string value)
		{
			try {
				// Forwards the value to SetCalendarText.
				connection.target.SetCalendarText(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ClearCache()
		{
			try {
				// Calls Interrupt, converting only ConnectionException.
				connection.target.Interrupt();
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheName(string value)
		{
			try {
				// Forwards the value to ImportCalendarBody.
				connection.target.ImportCalendarBody(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void AddCookie(string name, string value)
		{
			try {
				// Passes both strings unchanged to the connection's n.
				connection.target.n(name, value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheMode(string value)
		{
			try {
				// The return value of GetPropertyValue is discarded, so the call matters here only
				// for what it does on the connection.
				connection.target.GetPropertyValue(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void ResetSession()
		{
			try {
				// Calls Reset on the existing connection. The holder and its target are not
				// replaced.
				connection.target.Reset();
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		public void SetCacheUrl(string value)
		{
			try {
				// Forwards the value to ImportCalendarXml.
				connection.target.ImportCalendarXml(value);
			}
			catch (ConnectionException ex) {
				throw new ErrorCodeException(ex);
			}
		}

		/// <summary>
		/// Each Notify method checks listener for null and then passes its arguments unchanged to
		/// one IStatementWriter callback. This one goes to OnSessionMessage. They are virtual, so a
		/// subclass can intercept them before the listener sees the call.
		/// </summary>
		public virtual void NotifyItemChanged(int code, string text)
		{
			if (listener != null) {
				listener.OnSessionMessage(code, text);
			}
		}

		/// <summary>
		/// Forwards to OnRequestReceived.
		/// </summary>
		public virtual void NotifyRecordChanged(string name, int code, string text)
		{
			if (listener != null) {
				listener.OnRequestReceived(name, code, text);
			}
		}

		/// <summary>
		/// Forwards to OnStatusUpdate.
		/// </summary>
		public virtual void NotifyValueChanged(int code, string text)
		{
			if (listener != null) {
				listener.OnStatusUpdate(code, text);
			}
		}

		/// <summary>
		/// Forwards to OnCodeReceived.
		/// </summary>
		public virtual void NotifyStatusChanged(int code)
		{
			if (listener != null) {
				listener.OnCodeReceived(code);
			}
		}

		/// <summary>
		/// Forwards to OnErrorReceived.
		/// </summary>
		public virtual void NotifyNameChanged(int code, string text)
		{
			if (listener != null) {
				listener.OnErrorReceived(code, text);
			}
		}

		/// <summary>
		/// Forwards to OnDocumentPublished, with the four strings in the same order.
		/// </summary>
		public virtual void NotifyFullChange(string first, string second, string third, string fourth)
		{
			if (listener != null) {
				listener.OnDocumentPublished(first, second, third, fourth);
			}
		}

		/// <summary>
		/// Forwards to OnSubscribed.
		/// </summary>
		public virtual void NotifyTextChanged(string name, string value)
		{
			if (listener != null) {
				listener.OnSubscribed(name, value);
			}
		}

		/// <summary>
		/// Forwards to OnUnsubscribed.
		/// </summary>
		public virtual void NotifyPairChanged(string name, string value)
		{
			if (listener != null) {
				listener.OnUnsubscribed(name, value);
			}
		}

		/// <summary>
		/// The flags array reference is passed to OnFlagsUpdated as is, with no copy made here.
		/// </summary>
		public virtual void NotifyFlagsChanged(string name, bool[] flags)
		{
			if (listener != null) {
				listener.OnFlagsUpdated(name, flags);
			}
		}

		/// <summary>
		/// Forwards to OnRecordChanged, keeping the five strings and the flag in order.
		/// </summary>
		public virtual void NotifyEventCreated(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (listener != null) {
				listener.OnRecordChanged(first, second, third, fourth, fifth, flag);
			}
		}

		/// <summary>
		/// Forwards to OnCountChanged.
		/// </summary>
		public virtual void NotifyCountChanged(int count)
		{
			if (listener != null) {
				listener.OnCountChanged(count);
			}
		}

		/// <summary>
		/// Forwards to OnItemAdded.
		/// </summary>
		public virtual void NotifyLinkChanged(string name, int code, string text)
		{
			if (listener != null) {
				listener.OnItemAdded(name, code, text);
			}
		}

		/// <summary>
		/// The same data array goes to OnBlockReceived with position and length unchanged. No
		/// bounds check or copy is done here, so the listener reads length bytes from the caller's
		/// buffer.
		/// </summary>
		public virtual void NotifyDataChanged(int code, long position, int length, byte[] data)
		{
			if (listener != null) {
				listener.OnBlockReceived(code, position, length, data);
			}
		}
	}
}
