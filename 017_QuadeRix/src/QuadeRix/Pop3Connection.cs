/*
 * Exposes one mail connection as a flat set of get and set members over a handler object that the
 * constructor builds and Dispose releases. Each member reaches its value on every call through the
 * handler or a sub-object the handler returns, such as the firewall settings, a header or
 * recipient list item, or one of three certificate records, so replacing a sub-object changes what
 * later calls see. Enum-like settings travel as integer codes or as names from the static arrays,
 * where a name's index is its code. Notifications go the other way: the handler is given this
 * object, and the virtual event methods and the two IClientSession members pass each one to the
 * optional sink in state.target. After Dispose, members that touch the handler throw
 * NullReferenceException, while SetEventSink and the event methods still work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Thin facade over a single handler object created in the constructor. Every public member
	/// forwards to state.handler, and most setters rethrow ConnectionException wrapped in
	/// MelmeTroException, so callers only see the outer exception type. Getters are not wrapped and
	/// let handler exceptions through unchanged.
	/// </summary>
	internal class Pop3Connection : ConnectionBase7, IBulkWriter, IClientSession, IDisposable
	{
		/// <summary>
		/// Each authentication code equals the index of its name in AuthSchemeNames; for example
		/// Apop is 3 and AuthSchemeNames[3] is "APOP". The constants and the array must keep the
		/// same order, because GetAuthScheme and SetAuthScheme convert between codes and names
		/// through that index alone.
		/// </summary>
		public const int UserPassword = 0;
		public const int CramMd5 = 1;
		public const int Ntlm = 2;
		public const int Apop = 3;
		public const int SaslPlain = 4;
		public const int SaslDigestMd5 = 5;
		public const int Kerberos = 6;
		/// <summary>
		/// Firewall codes match the positions in FirewallTypeNames: 0 "NONE", 1 "TUNNEL", 2
		/// "SOCKS4", 3 "SOCKS5". SetFirewallType maps names to these constants, and GetFirewallType
		/// maps codes back through the array.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;

		/// <summary>
		/// The index of each name is its code. The getters reject any code below 0 or at or past
		/// Length. AuthSchemeNames also seeds the shared lookup table in SetAuthScheme, so a name
		/// added here becomes accepted input there too.
		/// </summary>
		private static readonly string[] AuthSchemeNames = { "USER_PASSWORD", "CRAMMD5", "NTLM", "APOP", "SASLPLAIN", "SASLDIGEST_MD5", "KERBEROS" };
		private static readonly string[] FirewallTypeNames = { "NONE", "TUNNEL", "SOCKS4", "SOCKS5" };
		/// <summary>
		/// SetSslStartMode does not read this array; it tests the same four names in the same order
		/// and hard-codes the codes 0 to 3. A change here needs a matching change there.
		/// </summary>
		private static readonly string[] SslStartModeNames = { "AUTOMATIC", "IMPLICIT", "EXPLICIT", "NONE" };
		/// <summary>
		/// The 18 store type names serve all three certificate groups. Reading a store type indexes
		/// this array, and parsing goes through tables built from it by CreateStoreTypeTable, so
		/// "PFXFILE" maps to 2 and 2 reads back as "PFXFILE".
		/// </summary>
		private static readonly string[] StoreTypeNames = { "USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB", "PEMKEY_FILE", "PEMKEY_BLOB", "PUBLIC_KEY_FILE", "PUBLIC_KEY_BLOB", "SSHPUBLIC_KEY_BLOB", "P7BFILE", "P7BBLOB", "SSHPUBLIC_KEY_FILE", "PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB" };

		/// <summary>
		/// Holds the handler and the event sink. Every forwarding member reads the handler from
		/// here. It is null after Dispose, or if the handler's constructor threw, because the
		/// constructor's catch then leaves the assignment undone.
		/// </summary>
		private MelmeTro.OpenpgpportOps.WebStart.WebStartState state;

		public Pop3Connection() : this((IMessageRetrySink)null)
		{
		}

		public Pop3Connection(IMessageRetrySink sink)
		{
			// The state object is created before the handler, so SetEventSink and the event
			// methods work even when handler creation fails.
			state = new MelmeTro.OpenpgpportOps.WebStart.WebStartState();
			state.handler = null;
			state.target = null;
			state.target = sink;
			try
			{
				// The handler is given this object twice. If this constructor throws
				// ConnectionException, the catch below swallows it and state.handler stays null.
				// If a later default fails, the handler stays assigned but the remaining defaults
				// are skipped.
				state.handler = new PgpHashProcessorBase(this, this);
				// SetPhase is what SetAuthSchemeCode writes, so 0 makes the starting scheme
				// USER_PASSWORD. SetAllowBody(false) is the AutoReconnect default, and the two
				// empty strings are the starting SenderName and From.
				state.handler.SetPhase(0);
				state.handler.SetAllowBody(false);
				state.handler.SetTargetFilePath("");
				state.handler.SetServerName("");
				// TopLines 0 is what GetTimeout reports. MessageNumber 1 is what GetMaxRetries
				// reports, and the empty password is what GetFileName reports.
				state.handler.SetTopLines(0);
				state.handler.SetMessageNumber(1);
				state.handler.SetPassword("");
				// SetSslStartModeCode makes this same call, so 0 here matches the AUTOMATIC entry
				// in SslStartModeNames.
				state.handler.GetRecipient(0);
				// SetTimeout is what SetSslTimeout calls, so 60 is the starting SSL timeout.
				// WriteString("") is the default SetReserved would write.
				state.handler.SetTimeout(60);
				state.handler.WriteString("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Disposes the handler only once: the null check together with nulling the field makes a
		/// second Dispose do nothing. The sink in state.target is kept.
		/// </summary>
		public void Dispose()
		{
			if (state.handler != null)
			{
				state.handler.Dispose();
				state.handler = null;
			}
		}

		/// <summary>
		/// Replaces the sink that the event methods forward to. Passing null makes every event
		/// method do nothing, with no error.
		/// </summary>
		public void SetEventSink(IMessageRetrySink sink)
		{
			state.target = sink;
		}

		/// <summary>
		/// Returns the raw code from the handler's GetAttachments without checking its range, so a
		/// value outside 0 to 6 reaches the caller as it is.
		/// </summary>
		public int GetAuthSchemeCode()
		{
			return state.handler.GetAttachments();
		}

		/// <summary>
		/// Reads the code inside the try, so a ConnectionException from the handler is wrapped
		/// here, unlike in GetAuthSchemeCode. A code of 4 returns "SASLPLAIN"; a code of 7 raises
		/// the invalid-value error.
		/// </summary>
		public string GetAuthScheme()
		{
			int value;
			try
			{
				value = GetAuthSchemeCode();
				if (value < 0 || value >= AuthSchemeNames.Length)
				{
					// This throw is caught by the catch just below and comes out as
					// MelmeTroException. The return after the try runs only for codes that passed
					// this check.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 110, 14));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return AuthSchemeNames[value];
		}

		/// <summary>
		/// The code goes to the handler's SetPhase unchecked, so a range check, if there is one,
		/// happens in the handler.
		/// </summary>
		public void SetAuthSchemeCode(int value)
		{
			try
			{
				state.handler.SetPhase(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Parses a scheme name into its code. A null value gets its own message. Any other
		/// rejected value produces a message quoting the caller's original text, not the trimmed
		/// form.
		/// </summary>
		public void SetAuthScheme(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// EnumParser.TrimText can return something other than a string. In that case the
				// lookup is skipped and the invalid-value error below is raised.
				object name = EnumParser.TrimText<string>(value, 601, 592);
				if (name is string)
				{
					// The name-to-code table is built on first use and stored in the static
					// LookupTables.LookupTable273, so every instance shares it. Capacity 7 matches
					// the seven auth scheme names.
					if (LookupTables.LookupTable273 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(7);
						for (int i = 0; i < AuthSchemeNames.Length; i++)
						{
							table.Add(AuthSchemeNames[i], i);
						}
						LookupTables.LookupTable273 = table;
					}
					int code;
					// The Dictionary uses the default string comparer, which is ordinal and
					// case-sensitive. So "CRAMMD5" finds code 1, while any different spelling
					// falls through to the error unless TrimText has already normalized it.
					if (LookupTables.LookupTable273.TryGetValue((string)name, out code))
					{
						// SetAuthSchemeCode already turns handler errors into MelmeTroException.
						// The catch below handles only ConnectionException, so such an error
						// leaves here as it is, not wrapped a second time.
						SetAuthSchemeCode(code);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '͟', '͔'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Passes the user name straight to the handler's SetUser. Null or empty values are
		/// handled, or rejected, by the handler.
		/// </summary>
		public void SetUserName(string value)
		{
			try
			{
				state.handler.SetUser(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the handler's IsAuthenticated result directly. Handler exceptions are not
		/// wrapped here.
		/// </summary>
		public bool IsAuthenticated()
		{
			return state.handler.IsAuthenticated();
		}

		public void SetVerifySsl(bool value)
		{
			try
			{
				state.handler.SetVerifySsl(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Replaces the firewall object with a new FirewallSettings. The firewall accessors below
		/// call GetFirewall on every use, so after Reset they work on the new object, and values
		/// set earlier through them stop being visible.
		/// </summary>
		public void Reset()
		{
			try
			{
				state.handler.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Reads GetFrameworkLabel from the current firewall object, while SetFirewallEnabled
		/// writes through SetAutoDetect.
		/// </summary>
		public bool GetFirewallEnabled()
		{
			return state.handler.GetFirewall().GetFrameworkLabel();
		}

		public void SetFirewallEnabled(bool value)
		{
			try
			{
				state.handler.GetFirewall().SetAutoDetect(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetFirewallTypeCode()
		{
			return state.handler.GetFirewall().GetFirewallType();
		}

		/// <summary>
		/// Applies the same range check as GetAuthScheme, against the four firewall names. For
		/// example, 3 returns "SOCKS5" and 4 raises a MelmeTroException.
		/// </summary>
		public string GetFirewallType()
		{
			int value;
			try
			{
				value = GetFirewallTypeCode();
				if (value < 0 || value >= FirewallTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 413, 509));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return FirewallTypeNames[value];
		}

		public void SetFirewallTypeCode(int value)
		{
			try
			{
				state.handler.GetFirewall().SetFirewallType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Checks the trimmed name against the four firewall names in array order and stops at the
		/// first match reported by AreEqual. The error message quotes the caller's untrimmed text.
		/// </summary>
		public void SetFirewallType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 997, 1004);
				if (name is string)
				{
					// A match calls SetFirewallTypeCode. Its MelmeTroException passes through the
					// catch below unchanged, because that catch handles only ConnectionException.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "NONE", 'ǧ', 'ǚ'))
					{
						SetFirewallTypeCode(FirewallNone);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "TUNNEL", 'ì', 'Ñ'))
					{
						SetFirewallTypeCode(FirewallTunnel);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "SOCKS4", '͍', 'Ͱ'))
					{
						SetFirewallTypeCode(FirewallSocks4);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "SOCKS5", 'Ó', 'î'))
					{
						SetFirewallTypeCode(FirewallSocks5);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetFirewallHost()
		{
			return state.handler.GetFirewall().GetHost();
		}

		public void SetFirewallHost(string value)
		{
			try
			{
				state.handler.GetFirewall().SetHost(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The firewall User accessors are paired with the firewall object's Password members, and
		/// the Password accessors further down with its User members. When editing, keep each
		/// getter and setter on the same pair of calls, or a value written through one accessor
		/// will not read back through its partner.
		/// </summary>
		public string GetFirewallUser()
		{
			return state.handler.GetFirewall().GetPassword();
		}

		public void SetFirewallUser(string value)
		{
			try
			{
				state.handler.GetFirewall().SetPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The port is passed through as given, with no range check here.
		/// </summary>
		public int GetFirewallPort()
		{
			return state.handler.GetFirewall().GetPort();
		}

		public void SetFirewallPort(int value)
		{
			try
			{
				state.handler.GetFirewall().SetPort(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetFirewallPassword()
		{
			return state.handler.GetFirewall().GetUser();
		}

		public void SetFirewallPassword(string value)
		{
			try
			{
				state.handler.GetFirewall().SetUser(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the boolean result of the handler's ThrowPendingErrors. Any exception that call
		/// raises reaches the caller unwrapped.
		/// </summary>
		public bool IsSslEnabled()
		{
			return state.handler.ThrowPendingErrors();
		}

		/// <summary>
		/// Getter and setter both use the handler's AllowBody value, which the constructor sets to
		/// false.
		/// </summary>
		public bool GetAutoReconnect()
		{
			return state.handler.GetAllowBody();
		}

		public void SetAutoReconnect(bool value)
		{
			try
			{
				state.handler.SetAllowBody(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Casts the handler to TransferConnection, so a handler of another type raises
		/// InvalidCastException. That exception is not a ConnectionException and would pass through
		/// a wrapper anyway.
		/// </summary>
		public string GetSenderName()
		{
			return ((TransferConnection)state.handler).GetResponseText();
		}

		/// <summary>
		/// Reads GetTargetFilePath, which is the value SetSenderName writes. GetSenderName reads a
		/// different handler value, GetResponseText.
		/// </summary>
		public string GetReplyTo()
		{
			return state.handler.GetTargetFilePath();
		}

		public void SetSenderName(string value)
		{
			try
			{
				state.handler.SetTargetFilePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Subject getter and setter both go through the handler's LocalHost value.
		/// </summary>
		public string GetSubject()
		{
			return state.handler.GetLocalHost();
		}

		public void SetSubject(string value)
		{
			try
			{
				state.handler.SetLocalHost(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Priority getter and setter both use the handler's ServerStatus value, passed through as
		/// given.
		/// </summary>
		public int GetPriority()
		{
			return state.handler.GetServerStatus();
		}

		public void SetPriority(int value)
		{
			try
			{
				state.handler.SetServerStatus(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// From getter and setter both use the handler's ServerName value, which the constructor
		/// sets to an empty string.
		/// </summary>
		public string GetFrom()
		{
			return state.handler.GetServerName();
		}

		public void SetFrom(string value)
		{
			try
			{
				state.handler.SetServerName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Timeout is stored as the handler's TopLines, starting at 0. It is a separate value from
		/// the SSL timeout, which starts at 60.
		/// </summary>
		public int GetTimeout()
		{
			return state.handler.GetTopLines();
		}

		public void SetTimeout(int value)
		{
			try
			{
				state.handler.SetTopLines(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The getters from here to GetUserAgent read single handler values that have no setter in
		/// this class.
		/// </summary>
		public byte[] GetCertificateData()
		{
			return state.handler.GetBodyBytes();
		}

		public string GetCharSet()
		{
			return state.handler.GetReplyTo();
		}

		public int GetPort()
		{
			return state.handler.GetMessageCount();
		}

		public string GetHost()
		{
			return state.handler.GetDateText();
		}

		public string GetUserAgent()
		{
			return state.handler.GetFromText();
		}

		/// <summary>
		/// Counts the header list fresh on each call. An index that was valid before the handler
		/// rebuilt its list may no longer point at the same header.
		/// </summary>
		public int GetHeaderCount()
		{
			return CountItems<ArrayList>(state.handler.GetHeaderList(), 922, 'ϖ');
		}

		/// <summary>
		/// Fetches the header list on every call, picks the item with ListItemGetter and casts it
		/// to TextAccumulator2. An item of another type raises InvalidCastException. Field names
		/// come from GetFrameworkLabel and are written with SetText.
		/// </summary>
		public string GetHeaderField(int index)
		{
			return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.handler.GetHeaderList(), index, 'Ì', 253)).GetFrameworkLabel();
		}

		public void SetHeaderField(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.handler.GetHeaderList(), index, 'ȼ', 525)).SetText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Header values use the item's Buffer members: GetBuffer here and SetBuffer in the setter.
		/// The field name uses other members of the same item.
		/// </summary>
		public string GetHeaderValue(int index)
		{
			return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.handler.GetHeaderList(), index, 'ų', 322)).GetBuffer();
		}

		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(state.handler.GetHeaderList(), index, 't', 69)).SetBuffer(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetBody()
		{
			return state.handler.GetCcList();
		}

		public int GetMaxRetries()
		{
			return state.handler.GetMessageNumber();
		}

		public void SetMaxRetries(int value)
		{
			try
			{
				state.handler.SetMessageNumber(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Recipients come from the handler's recipient list, fetched on each call, with items cast
		/// to DisplayText. Address maps to Fragment, name to Value, options to Separator, and type
		/// to Count.
		/// </summary>
		public int GetRecipientCount()
		{
			return CountItems<ArrayList>(state.handler.GetRecipients(), 374, 'ĺ');
		}

		public string GetRecipientAddress(int index)
		{
			return ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'ʹ', 837)).GetFragment();
		}

		public void SetRecipientAddress(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, '\u0016', 39)).SetFragment(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetRecipientName(int index)
		{
			return ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'E', 116)).GetValue();
		}

		public void SetRecipientName(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'Έ', 953)).SetValue(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetRecipientOptions(int index)
		{
			return ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'Θ', 937)).GetSeparator();
		}

		public void SetRecipientOptions(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'c', 82)).SetSeparator(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The recipient type is an int read from the item's Count member. It is passed through as
		/// given in both directions.
		/// </summary>
		public int GetRecipientType(int index)
		{
			return ((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'υ', 1012)).GetCount();
		}

		public void SetRecipientType(int index, int value)
		{
			try
			{
				((DisplayText)ListItemGetter.GetItem<ArrayList>(state.handler.GetRecipients(), index, 'ɍ', 636)).SetCount(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The getters from here to GetDescription read single handler values without a setter in
		/// this class; each result is returned unchanged.
		/// </summary>
		public string GetEncoding()
		{
			return state.handler.GetMessageId();
		}

		public int GetBufferSize()
		{
			return state.handler.GetLineCount();
		}

		public string GetMimeType()
		{
			return state.handler.GetSubjectText();
		}

		public string GetBoundary()
		{
			return state.handler.GetBodyText();
		}

		public string GetContentId()
		{
			return state.handler.GetToText();
		}

		public string GetDescription()
		{
			return state.handler.GetSubject();
		}

		/// <summary>
		/// FileName is stored as the handler's password value, which the constructor sets to an
		/// empty string.
		/// </summary>
		public string GetFileName()
		{
			return state.handler.GetPassword();
		}

		public void SetFileName(string value)
		{
			try
			{
				state.handler.SetPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Each Add method builds a new CertificateRecord and installs it with
		/// SetClientCertificate. This replaces the record that the ClientCert accessors below read,
		/// rather than adding to a collection.
		/// </summary>
		public void AddAttachment()
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void AddAttachmentText(string value)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// A non-null array goes through SinkBase.CloneObject before the record is built. A null
		/// array is passed as null, and the record decides how to handle it.
		/// </summary>
		public void AddAttachmentData(byte[] data)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 355, 'Ů') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Store type, store, password and subject go straight into the record's constructor.
		/// Overloads differ only in whether the store and last argument are string or byte[].
		/// </summary>
		public void AddAttachmentParts(int storeType, string store, string password, string subject)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void AddEncodedAttachment(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 390, 'Ƌ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void AddBinaryAttachment(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 345, 'Ŕ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void AddBinaryAttachmentData(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				state.handler.SetClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 206, 'Ã') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 583, 'Ɋ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The ClientCert accessors call GetClientCertificate on every use, so after any Add method
		/// they work on the newly installed record.
		/// </summary>
		public string GetClientCertSubject()
		{
			return state.handler.GetClientCertificate().GetValidFromText();
		}

		public byte[] GetClientCertData()
		{
			return state.handler.GetClientCertificate().GetExportData();
		}

		public void SetClientCertData(byte[] data)
		{
			try
			{
				// Loads bytes into the existing record instead of replacing it. The caller's array
				// goes through CloneObject first, unless it is null.
				state.handler.GetClientCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 275, 'Ğ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetClientCertDataRange(byte[] data, int offset, int length)
		{
			try
			{
				// EncodingHelper.SliceBytes selects length bytes starting at offset. For example,
				// offset 2 and length 3 on a 10-byte array select bytes 2 through 4. Bounds are
				// handled by SliceBytes.
				state.handler.GetClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetClientCertText(string value)
		{
			try
			{
				// The text is turned into bytes by EncodingHelper.EncodeDefault and loaded through
				// the same LoadFromData call as SetClientCertData.
				state.handler.GetClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertThumbprint()
		{
			return state.handler.GetClientCertificate().GetValidToText();
		}

		public string GetClientCertSerial()
		{
			return state.handler.GetClientCertificate().GetEnhancedKeyUsage();
		}

		public void SetClientCertPassword(string value)
		{
			try
			{
				state.handler.GetClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertPath()
		{
			return state.handler.GetClientCertificate().GetSshPublicKey();
		}

		public string GetClientCertStore()
		{
			return state.handler.GetClientCertificate().GetSerialNumber();
		}

		public string GetClientCertIssuer()
		{
			return state.handler.GetClientCertificate().GetTextData();
		}

		public bool IsClientCertValid()
		{
			return state.handler.GetClientCertificate().HasPrivateKey();
		}

		public string GetClientCertPrivateKey()
		{
			return state.handler.GetClientCertificate().GetKeyContainer();
		}

		public string GetClientCertFriendlyName()
		{
			return state.handler.GetClientCertificate().GetCharData();
		}

		public string GetClientCertAlgorithm()
		{
			return state.handler.GetClientCertificate().GetKeyAlgorithmName();
		}

		public void SetClientCertPath(string value)
		{
			try
			{
				state.handler.GetClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetClientCertFlags()
		{
			return state.handler.GetClientCertificate().GetVersion();
		}

		public string GetClientCertName()
		{
			return state.handler.GetClientCertificate().GetFriendlyName();
		}

		public string GetClientCertUsage()
		{
			return state.handler.GetClientCertificate().GetSubjectSummary();
		}

		public byte[] GetClientCertRaw()
		{
			return state.handler.GetClientCertificate().GetStoreBytes();
		}

		public void SetClientCertRaw(byte[] data)
		{
			try
			{
				// Raw data goes to the record's SetStoreData, not LoadFromData. The Range and File
				// variants below feed that same call.
				state.handler.GetClientCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 741, '˨') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetClientCertRawRange(byte[] data, int offset, int length)
		{
			try
			{
				state.handler.GetClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetClientCertFile(string value)
		{
			try
			{
				state.handler.GetClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertExtension()
		{
			return state.handler.GetClientCertificate().GetDotNetLabelText();
		}

		public void SetClientCertStore(string value)
		{
			try
			{
				state.handler.GetClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetClientCertStoreCode()
		{
			return state.handler.GetClientCertificate().GetStoreType();
		}

		/// <summary>
		/// The store type is range-checked against the 18 names, so a code of 18 or more, or below
		/// 0, comes out as MelmeTroException.
		/// </summary>
		public string GetClientCertStoreType()
		{
			int value;
			try
			{
				value = GetClientCertStoreCode();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 983, 951));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return StoreTypeNames[value];
		}

		public void SetClientCertStoreCode(int value)
		{
			try
			{
				state.handler.GetClientCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetClientCertStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 612, 621);
				if (name is string)
				{
					// This setter uses LookupTable274, built on first use from
					// CreateStoreTypeTable. The ServerCert and SslCert setters use their own
					// tables with the same contents.
					if (LookupTables.LookupTable274 == null)
					{
						LookupTables.LookupTable274 = CreateStoreTypeTable();
					}
					int code;
					if (LookupTables.LookupTable274.TryGetValue((string)name, out code))
					{
						SetClientCertStoreCode(code);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ȣ', 'Ȩ'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertAlias()
		{
			return state.handler.GetClientCertificate().GetSubjectName();
		}

		public void SetClientCertAlias(string value)
		{
			try
			{
				// LoadBySubject receives the alias text, while GetClientCertAlias reads
				// GetSubjectName back.
				state.handler.GetClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertSubjectKey()
		{
			return state.handler.GetClientCertificate().GetSubjectAltNameText();
		}

		public string GetClientCertHash()
		{
			return state.handler.GetClientCertificate().GetThumbprintText();
		}

		public string GetClientCertSigner()
		{
			return state.handler.GetClientCertificate().GetIssuerText();
		}

		public string GetClientCertPolicy()
		{
			return state.handler.GetClientCertificate().GetKeyUsageText();
		}

		public void SetClientCertPolicy(string value)
		{
			try
			{
				state.handler.GetClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetClientCertLength()
		{
			return state.handler.GetClientCertificate().GetKeyUsageFlags();
		}

		public void SetClientCertLength(int value)
		{
			try
			{
				state.handler.GetClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetClientCertComment()
		{
			return state.handler.GetClientCertificate().GetPrivateKeyName();
		}

		/// <summary>
		/// This method and the Import* methods below replace the handler's SSL client certificate,
		/// which the ServerCert getters read.
		/// </summary>
		public void ClearClientCert()
		{
			try
			{
				// Installs an empty CertificateRecord with SetServerCertificate.
				// GetServerCertificate is the call the SslCert accessors further down read
				// through; the ServerCert accessors use GetSslCertificate instead.
				state.handler.SetServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertText(string value)
		{
			try
			{
				state.handler.SetServerCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertData(byte[] data)
		{
			try
			{
				// Uses the same null handling and CloneObject step as the Add methods, but
				// installs the record with SetServerCertificate rather than SetClientCertificate.
				state.handler.SetServerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 326, 'ŋ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertParts(int storeType, string store, string password, string subject)
		{
			try
			{
				state.handler.SetServerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertPartsData(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				state.handler.SetServerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 218, '×') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertFrom(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				state.handler.SetServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 235, 'æ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void ImportClientCertFull(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				state.handler.SetServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 855, '͚') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 664, 'ʕ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The ServerCert accessors read and write whatever GetSslCertificate returns at the moment
		/// of the call. The member mapping is the same as in the ClientCert group, for example
		/// Subject maps to GetValidFromText and Thumbprint to GetValidToText.
		/// </summary>
		public string GetServerCertSubject()
		{
			return state.handler.GetSslCertificate().GetValidFromText();
		}

		public byte[] GetServerCertData()
		{
			return state.handler.GetSslCertificate().GetExportData();
		}

		public void SetServerCertData(byte[] data)
		{
			try
			{
				// Loads bytes into the current GetSslCertificate record in place; no new record is
				// created.
				state.handler.GetSslCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 351, 'Œ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetServerCertDataRange(byte[] data, int offset, int length)
		{
			try
			{
				state.handler.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetServerCertText(string value)
		{
			try
			{
				state.handler.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertThumbprint()
		{
			return state.handler.GetSslCertificate().GetValidToText();
		}

		public string GetServerCertSerial()
		{
			return state.handler.GetSslCertificate().GetEnhancedKeyUsage();
		}

		public void SetServerCertPassword(string value)
		{
			try
			{
				state.handler.GetSslCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertPath()
		{
			return state.handler.GetSslCertificate().GetSshPublicKey();
		}

		public string GetServerCertStore()
		{
			return state.handler.GetSslCertificate().GetSerialNumber();
		}

		public string GetServerCertIssuer()
		{
			return state.handler.GetSslCertificate().GetTextData();
		}

		public bool IsServerCertValid()
		{
			return state.handler.GetSslCertificate().HasPrivateKey();
		}

		public string GetServerCertPrivateKey()
		{
			return state.handler.GetSslCertificate().GetKeyContainer();
		}

		public string GetServerCertFriendlyName()
		{
			return state.handler.GetSslCertificate().GetCharData();
		}

		public string GetServerCertAlgorithm()
		{
			return state.handler.GetSslCertificate().GetKeyAlgorithmName();
		}

		public void SetServerCertPath(string value)
		{
			try
			{
				state.handler.GetSslCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetServerCertFlags()
		{
			return state.handler.GetSslCertificate().GetVersion();
		}

		public string GetServerCertName()
		{
			return state.handler.GetSslCertificate().GetFriendlyName();
		}

		public string GetServerCertUsage()
		{
			return state.handler.GetSslCertificate().GetSubjectSummary();
		}

		public byte[] GetServerCertRaw()
		{
			return state.handler.GetSslCertificate().GetStoreBytes();
		}

		public void SetServerCertRaw(byte[] data)
		{
			try
			{
				// Raw data is handled the same way as in the ClientCert group: it goes through
				// CloneObject and then the record's SetStoreData.
				state.handler.GetSslCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 345, 'Ŕ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetServerCertRawRange(byte[] data, int offset, int length)
		{
			try
			{
				state.handler.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetServerCertFile(string value)
		{
			try
			{
				state.handler.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertExtension()
		{
			return state.handler.GetSslCertificate().GetDotNetLabelText();
		}

		public void SetServerCertStore(string value)
		{
			try
			{
				state.handler.GetSslCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetServerCertStoreCode()
		{
			return state.handler.GetSslCertificate().GetStoreType();
		}

		/// <summary>
		/// Applies the same 18-name range check as the client store type, against the record
		/// returned by GetSslCertificate.
		/// </summary>
		public string GetServerCertStoreType()
		{
			int value;
			try
			{
				value = GetServerCertStoreCode();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 265, 361));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return StoreTypeNames[value];
		}

		public void SetServerCertStoreCode(int value)
		{
			try
			{
				state.handler.GetSslCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetServerCertStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 905, 896);
				if (name is string)
				{
					// LookupTable275 is this group's own name-to-code table, built from the same
					// StoreTypeNames. So "JKSFILE" maps to code 4 here just as it does in the
					// other groups.
					if (LookupTables.LookupTable275 == null)
					{
						LookupTables.LookupTable275 = CreateStoreTypeTable();
					}
					int code;
					if (LookupTables.LookupTable275.TryGetValue((string)name, out code))
					{
						SetServerCertStoreCode(code);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '̤', '̯'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertAlias()
		{
			return state.handler.GetSslCertificate().GetSubjectName();
		}

		public void SetServerCertAlias(string value)
		{
			try
			{
				state.handler.GetSslCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertSubjectKey()
		{
			return state.handler.GetSslCertificate().GetSubjectAltNameText();
		}

		public string GetServerCertHash()
		{
			return state.handler.GetSslCertificate().GetThumbprintText();
		}

		public string GetServerCertSigner()
		{
			return state.handler.GetSslCertificate().GetIssuerText();
		}

		public string GetServerCertPolicy()
		{
			return state.handler.GetSslCertificate().GetKeyUsageText();
		}

		public void SetServerCertPolicy(string value)
		{
			try
			{
				state.handler.GetSslCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetServerCertLength()
		{
			return state.handler.GetSslCertificate().GetKeyUsageFlags();
		}

		public void SetServerCertLength(int value)
		{
			try
			{
				state.handler.GetSslCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetServerCertComment()
		{
			return state.handler.GetSslCertificate().GetPrivateKeyName();
		}

		/// <summary>
		/// The SslCert accessors read the certificate the server presented, which is separate
		/// from both the accepted and the SSL client certificate records.
		/// </summary>
		public string GetSslCertSubject()
		{
			// Each SslCert accessor calls GetServerCertificate anew. A record installed by
			// ClearClientCert or an Import method is therefore what the next SslCert call works
			// on, as long as the handler returns the record it was given.
			return state.handler.GetServerCertificate().GetValidFromText();
		}

		public byte[] GetSslCertData()
		{
			return state.handler.GetServerCertificate().GetExportData();
		}

		public void SetSslCertData(byte[] data)
		{
			try
			{
				// Loads bytes into the record in place; a null array is passed as null.
				state.handler.GetServerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 382, 'ų') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetSslCertDataRange(byte[] data, int offset, int length)
		{
			try
			{
				state.handler.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetSslCertText(string value)
		{
			try
			{
				state.handler.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertThumbprint()
		{
			return state.handler.GetServerCertificate().GetValidToText();
		}

		public string GetSslCertSerial()
		{
			return state.handler.GetServerCertificate().GetEnhancedKeyUsage();
		}

		public void SetSslCertPassword(string value)
		{
			try
			{
				state.handler.GetServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertPath()
		{
			return state.handler.GetServerCertificate().GetSshPublicKey();
		}

		public string GetSslCertStore()
		{
			return state.handler.GetServerCertificate().GetSerialNumber();
		}

		public string GetSslCertIssuer()
		{
			return state.handler.GetServerCertificate().GetTextData();
		}

		public bool IsSslCertValid()
		{
			return state.handler.GetServerCertificate().HasPrivateKey();
		}

		public string GetSslCertPrivateKey()
		{
			return state.handler.GetServerCertificate().GetKeyContainer();
		}

		public string GetSslCertFriendlyName()
		{
			return state.handler.GetServerCertificate().GetCharData();
		}

		public string GetSslCertAlgorithm()
		{
			return state.handler.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetSslCertPath(string value)
		{
			try
			{
				state.handler.GetServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetSslCertFlags()
		{
			return state.handler.GetServerCertificate().GetVersion();
		}

		public string GetSslCertName()
		{
			return state.handler.GetServerCertificate().GetFriendlyName();
		}

		public string GetSslCertUsage()
		{
			return state.handler.GetServerCertificate().GetSubjectSummary();
		}

		public byte[] GetSslCertRaw()
		{
			return state.handler.GetServerCertificate().GetStoreBytes();
		}

		public void SetSslCertRaw(byte[] data)
		{
			try
			{
				state.handler.GetServerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 609, 'ɬ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetSslCertRawRange(byte[] data, int offset, int length)
		{
			try
			{
				state.handler.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void SetSslCertFile(string value)
		{
			try
			{
				state.handler.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertExtension()
		{
			return state.handler.GetServerCertificate().GetDotNetLabelText();
		}

		public void SetSslCertStore(string value)
		{
			try
			{
				state.handler.GetServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetSslCertStoreCode()
		{
			return state.handler.GetServerCertificate().GetStoreType();
		}

		public string GetSslCertStoreType()
		{
			int value;
			try
			{
				// Reads the store type of the record returned by GetServerCertificate and checks
				// it against the 18 names.
				value = GetSslCertStoreCode();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 575, 607));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return StoreTypeNames[value];
		}

		public void SetSslCertStoreCode(int value)
		{
			try
			{
				state.handler.GetServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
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
				object name = EnumParser.TrimText<string>(value, 96, 105);
				if (name is string)
				{
					// LookupTable276 is built only the first time this setter needs it and is then
					// reused by every instance.
					if (LookupTables.LookupTable276 == null)
					{
						LookupTables.LookupTable276 = CreateStoreTypeTable();
					}
					int code;
					if (LookupTables.LookupTable276.TryGetValue((string)name, out code))
					{
						SetSslCertStoreCode(code);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'N', 'E'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertAlias()
		{
			return state.handler.GetServerCertificate().GetSubjectName();
		}

		public void SetSslCertAlias(string value)
		{
			try
			{
				state.handler.GetServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertSubjectKey()
		{
			return state.handler.GetServerCertificate().GetSubjectAltNameText();
		}

		public string GetSslCertHash()
		{
			return state.handler.GetServerCertificate().GetThumbprintText();
		}

		public string GetSslCertSigner()
		{
			return state.handler.GetServerCertificate().GetIssuerText();
		}

		public string GetSslCertPolicy()
		{
			return state.handler.GetServerCertificate().GetKeyUsageText();
		}

		public void SetSslCertPolicy(string value)
		{
			try
			{
				state.handler.GetServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetSslCertLength()
		{
			return state.handler.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetSslCertLength(int value)
		{
			try
			{
				state.handler.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertComment()
		{
			return state.handler.GetServerCertificate().GetPrivateKeyName();
		}

		/// <summary>
		/// Returns the handler's GetSslStartMode value unchecked. GetSslStartMode applies the 0 to
		/// 3 range check before indexing SslStartModeNames.
		/// </summary>
		public int GetSslStartModeCode()
		{
			return state.handler.GetSslStartMode();
		}

		public string GetSslStartMode()
		{
			int value;
			try
			{
				value = GetSslStartModeCode();
				if (value < 0 || value >= SslStartModeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 916, 1012));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return SslStartModeNames[value];
		}

		public void SetSslStartModeCode(int value)
		{
			try
			{
				// Forwards the code to the handler's GetRecipient. This is the same call the
				// constructor makes with 0, the AUTOMATIC index, and SetSslStartMode makes it with
				// codes 0 to 3.
				state.handler.GetRecipient(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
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
				object name = EnumParser.TrimText<string>(value, 148, 157);
				if (name is string)
				{
					// The names are tested in SslStartModeNames order. For example, "EXPLICIT"
					// leads to SetSslStartModeCode(2), and any other text reaches the error below
					// with the caller's original value quoted.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "AUTOMATIC", 'Ε', 'Ψ'))
					{
						SetSslStartModeCode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "IMPLICIT", 'ú', 'Ç'))
					{
						SetSslStartModeCode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "EXPLICIT", 'Ĥ', 'ę'))
					{
						SetSslStartModeCode(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)name, "NONE", '̖', '̫'))
					{
						SetSslStartModeCode(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public int GetSslTimeout()
		{
			// Reads GetTimeoutSeconds, while SetSslTimeout writes through SetTimeout, which starts
			// at 60 from the constructor.
			return state.handler.GetTimeoutSeconds();
		}

		public void SetSslTimeout(int value)
		{
			try
			{
				state.handler.SetTimeout(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public long GetLongValue()
		{
			// Returns the handler's 64-bit GetMessageSizeAsync result directly, without wrapping.
			return state.handler.GetMessageSizeAsync();
		}

		public string GetReserved()
		{
			// Reserved is read through GetUserName and written through WriteString; the
			// constructor writes an empty string through the same call.
			return state.handler.GetUserName();
		}

		public void SetReserved(string value)
		{
			try
			{
				state.handler.WriteString(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string ReadChunk(string name)
		{
			string result;
			try
			{
				// Looks up the named value with the handler's GetConfigValue. The result is kept
				// in a local so the return happens outside the try block.
				result = state.handler.GetConfigValue(name);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return result;
		}

		public void Open()
		{
			try
			{
				// The operations from Open to Logout each make one handler call, discard any
				// return value, and wrap a ConnectionException. Their effect is whatever that
				// handler call does: Open calls GetSignatureAlgorithm and Close calls
				// GetSigningCertificate.
				state.handler.GetSignatureAlgorithm();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Close()
		{
			try
			{
				state.handler.GetSigningCertificate();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Flush()
		{
			try
			{
				// Flush, Retrieve, Delete and Send call MarkComplete, WaitShort, Abort and
				// RetrieveMessage respectively.
				state.handler.MarkComplete();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Retrieve()
		{
			try
			{
				state.handler.WaitShort();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Delete()
		{
			try
			{
				state.handler.Abort();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Send()
		{
			try
			{
				state.handler.RetrieveMessage();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Receive()
		{
			try
			{
				// Receive calls GetLocalFilePath and ignores its result.
				state.handler.GetLocalFilePath();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public string ExecuteCommand(string command)
		{
			string result;
			try
			{
				// Passes the command text to the handler's FormatPassword and returns the string
				// it produces.
				result = state.handler.FormatPassword(command);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
			return result;
		}

		public void Abort()
		{
			try
			{
				// Abort calls Interrupt, which is a different handler call from the Abort used by
				// Delete.
				state.handler.Interrupt();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Login()
		{
			try
			{
				// Login calls GetSyncObject and Logout calls TryReadLine; neither uses the
				// returned value.
				state.handler.GetSyncObject();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void Logout()
		{
			try
			{
				state.handler.TryReadLine();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		public void UploadStream(Stream stream)
		{
			try
			{
				// Casts the stream to StreamWrapper. Any other Stream type raises
				// InvalidCastException, which the ConnectionException catch does not handle; a
				// null stream passes through as null.
				state.handler.SetMessageStream((StreamWrapper)stream);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The event methods from here on each forward their arguments unchanged to one sink
		/// callback when a sink is set, and do nothing otherwise. They are virtual, so a subclass
		/// can intercept a notification before it reaches the sink.
		/// </summary>
		public virtual void WriteRecord(string text, int code, string detail)
		{
			if (state.target != null)
			{
				state.target.OnWarning(text, code, detail);
			}
		}

		public virtual void ClearRow(int status)
		{
			if (state.target != null)
			{
				state.target.OnStatusChanged(status);
			}
		}

		public virtual void OnResult(int code, string text)
		{
			if (state.target != null)
			{
				state.target.OnRecordInserted(code, text);
			}
		}

		public virtual void WriteText(string field, string value)
		{
			if (state.target != null)
			{
				state.target.OnFieldUpdated(field, value);
			}
		}

		public virtual void WriteIndex(int index, string text, int count)
		{
			if (state.target != null)
			{
				state.target.OnRowCount(index, text, count);
			}
		}

		public virtual void SetColumn(int code, string text)
		{
			if (state.target != null)
			{
				state.target.OnMessage(code, text);
			}
		}

		/// <summary>
		/// The flags array is passed by reference to OnBinaryData, so any element the sink sets is
		/// visible to whoever supplied the array.
		/// </summary>
		public virtual void RaiseDataReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (state.target != null)
			{
				state.target.OnBinaryData(data, first, second, third, flags);
			}
		}

		public virtual void RaiseNotify(string text)
		{
			if (state.target != null)
			{
				state.target.OnClosed(text);
			}
		}

		public virtual void RemoveColumn(int progress)
		{
			if (state.target != null)
			{
				state.target.OnProgress(progress);
			}
		}

		/// <summary>
		/// Passes the chunk position, length, data and last-chunk flag through exactly as received.
		/// </summary>
		public virtual void WriteBlockFlagged(int code, long position, int length, byte[] data, bool last)
		{
			if (state.target != null)
			{
				state.target.OnChunkReceived(code, position, length, data, last);
			}
		}

		/// <summary>
		/// Returns the list's Count. The seed and check arguments do not affect the result.
		/// </summary>
		internal static int CountItems<T0>(T0 list, short seed, char check) where T0 : ArrayList
		{
			return list.Count;
		}

		/// <summary>
		/// Builds a new table on each call, so the three store type tables are separate objects.
		/// Dictionary.Add would throw on a repeated name, which means StoreTypeNames must keep its
		/// 18 names distinct.
		/// </summary>
		private static Dictionary<string, int> CreateStoreTypeTable()
		{
			Dictionary<string, int> table = new Dictionary<string, int>(18);
			for (int i = 0; i < StoreTypeNames.Length; i++)
			{
				table.Add(StoreTypeNames[i], i);
			}
			return table;
		}

		/// <summary>
		/// Routes the certificate notification through the virtual RaiseDataReceived, so an
		/// override there also sees this path. The accept array reaches the sink unchanged.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			RaiseDataReceived(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Forwards the message to RaiseNotify, which calls the sink's OnClosed when a sink is set.
		/// </summary>
		void IClientSession.uN(string message)
		{
			RaiseNotify(message);
		}
	}
}
