/*
 * Wraps one PgpHashProcessorBase session behind flat getter, setter and command methods, and
 * passes the session's callbacks on to an ISchemaValidationSink. The constructor builds the
 * session with this object for both arguments, then seeds defaults through the same session calls
 * the setters use. Enum-like members convert between integer codes and fixed upper-case names in
 * both directions: getters turn a code into a name through a switch, and name setters go through
 * either a static lookup table or a chain of string comparisons. Certificate members reach one of
 * three certificate objects, which each call fetches from the session again instead of caching.
 * Dispose releases the session and leaves the field null.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// Facade over a PgpHashProcessorBase session. Setters and commands rethrow a
	/// ConnectionException as MelmeTroErrorException, so callers only handle that one type. Plain
	/// getters are not wrapped and let any session exception through unchanged.
	/// </summary>
	internal class ConnectionFacade3 : ConnectionBase7, IBulkWriter, IClientSession, IDisposable
	{
		/// <summary>
		/// The seven Auth codes are the integers that GetAuthMethodName, SetAuthMethodName and
		/// LookupTable109 use. For example, AuthSaslPlain is 4 and maps to the name SASLPLAIN.
		/// Nothing in this class checks a value against these constants, so SetAuthIndex passes any
		/// int through to the session.
		/// </summary>
		public const int AuthUserPassword = 0;
		public const int AuthCramMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthApop = 3;
		public const int AuthSaslPlain = 4;
		public const int AuthSaslDigestMd5 = 5;
		public const int AuthKerberos = 6;
		/// <summary>
		/// Proxy codes 0 to 3 match, in order, the names NONE, TUNNEL, SOCKS4 and SOCKS5 that
		/// GetProxyTypeName returns and SetProxyTypeName accepts. SetProxyType itself forwards any
		/// int, in range or not.
		/// </summary>
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;
		/// <summary>
		/// The wrapped session. It is null after Dispose, and also if the PgpHashProcessorBase
		/// constructor threw a ConnectionException. Apart from Dispose, no member tests it for null
		/// before use.
		/// </summary>
		private PgpHashProcessorBase session;
		/// <summary>
		/// Holds the current event sink. The holder is created once in the constructor and never
		/// replaced; only its Algorithm slot changes, and each forwarding method near the end of
		/// the class reads that slot at the moment it runs.
		/// </summary>
		private HmacSha224.HmacSha224Holder handlerHolder;

		/// <summary>
		/// Chains to the sink constructor with null, so every callback is dropped until SetHandler
		/// supplies a sink.
		/// </summary>
		public ConnectionFacade3() : this(null)
		{

		}
		public ConnectionFacade3(ISchemaValidationSink owner)
		{
			// The holder and its sink are set before the session is built, so any callback the
			// session makes during its own setup already finds the sink in place.
			handlerHolder = new HmacSha224.HmacSha224Holder();
			session = null;
			handlerHolder.Algorithm = null;
			handlerHolder.Algorithm = owner;
			// A ConnectionException from any step below ends the remaining steps and is dropped,
			// so the object can be left with only some defaults applied. If the
			// PgpHashProcessorBase constructor itself threw, session stays null.
			try
			{
				// This object is passed for both arguments, so the session holds a reference back
				// to it and can call the interface members this class implements, such as
				// IClientSession.J and uN.
				session = new PgpHashProcessorBase(this, this);
				// Each seeding call is the one a public setter makes: SetPhase is SetAuthIndex, dn
				// is SetOptionBool, SetTargetFilePath is SetTitle, SetServerName is SetDomain, db
				// is SetRetryCount, @do is SetMode, z is SetServerTag, GetRecipient is
				// SetPolicyIndex, SetTimeout is SetRetryLimit and WriteString is SetLogPath. For
				// example, the value SetRetryLimit writes starts at 60 and the one SetMode writes
				// starts at 1.
				session.SetPhase(0);
				session.dn(false);
				session.SetTargetFilePath("");
				session.SetServerName("");
				session.db(0);
				session.@do(1);
				session.z("");
				session.GetRecipient(0);
				session.SetTimeout(60);
				session.WriteString("");
			}
			catch (ConnectionException)
			{
			}
		}
		/// <summary>
		/// The null check makes a second Dispose do nothing. Because the field is cleared
		/// afterwards, any later member call meets a null session instead of the disposed object.
		/// </summary>
		public void Dispose()
		{
			if (this.session != null)
			{
				this.session.Dispose();
				this.session = null;
			}
		}
		/// <summary>
		/// Takes effect on the very next callback, because the forwarding methods read
		/// handlerHolder.Algorithm each time they run. Passing null stops all forwarding until a
		/// sink is set again.
		/// </summary>
		public void SetHandler(ISchemaValidationSink owner)
		{
			this.handlerHolder.Algorithm = owner;
		}
		/// <summary>
		/// Returns session.GetAttachments without a range check; GetAuthMethodName is where a code
		/// outside 0 to 6 is rejected.
		/// </summary>
		public int GetAuthIndex()
		{
			int result = this.session.GetAttachments();
			return result;
		}
		/// <summary>
		/// Maps the code from GetAuthIndex to its name, so 2 gives NTLM and 6 gives KERBEROS. The
		/// GetAuthIndex call sits inside the try, so a ConnectionException it raises is wrapped
		/// here even though GetAuthIndex alone would let it through unwrapped.
		/// </summary>
		public string GetAuthMethodName()
		{
			string result;
			try
			{
				int authScheme = this.GetAuthIndex();
				int num = authScheme;
				switch (num)
				{
					case 0:
						result = "USER_PASSWORD";
						break;
					case 1:
						result = "CRAMMD5";
						break;
					case 2:
						result = "NTLM";
						break;
					case 3:
						result = "APOP";
						break;
					case 4:
						result = "SASLPLAIN";
						break;
					case 5:
						result = "SASLDIGEST_MD5";
						break;
					case 6:
						result = "KERBEROS";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", authScheme, "' is invalid.", 60, 92));
				}
			}
			catch (ConnectionException value)
			{
				// Also catches the exception thrown by the default case just above. Unknown codes
				// therefore reach the caller as MelmeTroErrorException.
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Forwards any integer to session.SetPhase. Named values reach this method through
		/// SetAuthMethodName, and the constructor makes the same session call with 0.
		/// </summary>
		public void SetAuthIndex(int authScheme)
		{
			try
			{
				this.session.SetPhase(authScheme);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Turns a name into a code and applies it through SetAuthIndex. Null is rejected first
		/// with its own message, then the text goes through EnumParser.TrimText and only a string
		/// result is looked up.
		/// </summary>
		public void SetAuthMethodName(string authScheme)
		{
			try
			{
				if (authScheme == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// If TrimText returns anything that is not a string, null included, the is-check
				// below is false and control drops to the invalid-value throw at the end.
				IComparable comparable = EnumParser.TrimText<string>(authScheme, 374, 383);
				if (comparable is string)
				{
					// LookupTable109 is a shared static table. The first call that gets this far
					// fills it and later calls reuse it. Its seven entries repeat the Auth
					// constants pair by pair.
					if (LookupTables.LookupTable109 == null)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
						dictionary.Add("USER_PASSWORD", 0);
						dictionary.Add("CRAMMD5", 1);
						dictionary.Add("NTLM", 2);
						dictionary.Add("APOP", 3);
						dictionary.Add("SASLPLAIN", 4);
						dictionary.Add("SASLDIGEST_MD5", 5);
						dictionary.Add("KERBEROS", 6);
						LookupTables.LookupTable109 = dictionary;
					}
					int num;
					// TryGetValue uses the dictionary's default comparer, which is ordinal and
					// case-sensitive, so a name matches only if the text from TrimText equals a
					// key exactly. Example: KERBEROS finds 6 and ends in SetAuthIndex(6). A miss
					// skips the switch.
					if (LookupTables.LookupTable109.TryGetValue((string)comparable, out num))
					{
						// Every value in the table has a case, so a found key always returns here;
						// each case passes on the same number it matched.
						switch (num)
						{
							case 0:
								this.SetAuthIndex(0);
								return;
							case 1:
								this.SetAuthIndex(1);
								return;
							case 2:
								this.SetAuthIndex(2);
								return;
							case 3:
								this.SetAuthIndex(3);
								return;
							case 4:
								this.SetAuthIndex(4);
								return;
							case 5:
								this.SetAuthIndex(5);
								return;
							case 6:
								this.SetAuthIndex(6);
								return;
						}
					}
				}
				// Reached for a non-string trim result or for a name that is not in the table. The
				// message is built from the untrimmed input, and the catch below rethrows it as
				// MelmeTroErrorException.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", authScheme, "' is invalid.", 'Ŏ', 'Ņ'));
			}
			catch (ConnectionException value)
			{
				// This catch also encloses the SetAuthIndex calls. That method already wraps its
				// own session errors, so a failure from the session reaches the caller as
				// MelmeTroErrorException either way.
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Passes the string unchanged to session.dv, with no null or empty check here.
		/// </summary>
		public void SetUserName(string authScheme)
		{
			try
			{
				this.session.dv(authScheme);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Plain read of session.IsSessionConnected, outside any try.
		/// </summary>
		public bool GetEnabledFlag()
		{
			bool result = this.session.IsSessionConnected();
			return result;
		}
		/// <summary>
		/// Forwards the flag to session.ToggleConnection.
		/// </summary>
		public void SetEnabledFlag(bool useConnectionSharing)
		{
			try
			{
				this.session.ToggleConnection(useConnectionSharing);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Hands the session a newly built FirewallSettings, and this is the only place the class
		/// supplies one. Order matters: proxy values set before this call were written to the
		/// earlier settings object, so afterwards the proxy getters show the new object's state.
		/// </summary>
		public void ResetOptions()
		{
			try
			{
				this.session.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// All proxy members read and write the object returned by session.GetFirewallConfig(). After ResetOptions
		/// they refer to the new settings object.
		/// </summary>
		public bool GetProxyFlag()
		{
			// Each proxy member calls GetFirewallConfig again instead of keeping a reference, so
			// it always works on whichever settings object the session holds at that moment.
			bool result = this.session.GetFirewallConfig().GetFrameworkLabel();
			return result;
		}
		/// <summary>
		/// Writes through SetAutoDetect on the current settings object; GetProxyFlag reads back
		/// through GetFrameworkLabel.
		/// </summary>
		public void SetProxyFlag(bool value)
		{
			try
			{
				this.session.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Raw integer from GetFirewallType with no range check; GetProxyTypeName turns it into a
		/// name.
		/// </summary>
		public int GetProxyType()
		{
			int result = this.session.GetFirewallConfig().GetFirewallType();
			return result;
		}
		/// <summary>
		/// Example: a stored type of 2 returns SOCKS4. Any value outside 0 to 3 raises the
		/// invalid-value ConnectionException, which the catch wraps.
		/// </summary>
		public string GetProxyTypeName()
		{
			string result;
			try
			{
				int proxyAutoDetectMode = this.GetProxyType();
				int num = proxyAutoDetectMode;
				switch (num)
				{
					case 0:
						result = "NONE";
						break;
					case 1:
						result = "TUNNEL";
						break;
					case 2:
						result = "SOCKS4";
						break;
					case 3:
						result = "SOCKS5";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", proxyAutoDetectMode, "' is invalid.", 180, 212));
				}
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Any int goes through to SetFirewallType; only SetProxyTypeName limits its input to the
		/// four names.
		/// </summary>
		public void SetProxyType(int proxyAutoDetectMode)
		{
			try
			{
				this.session.GetFirewallConfig().SetFirewallType(proxyAutoDetectMode);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Unlike SetAuthMethodName, this uses no lookup table. It compares the trimmed text with
		/// each name in turn through SendFileOpBase.AreEqual and stops at the first match. Example:
		/// TUNNEL fails the NONE test, matches the second test and calls SetProxyType(1).
		/// </summary>
		public void SetProxyTypeName(string proxyAutoDetectMode)
		{
			try
			{
				if (proxyAutoDetectMode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A non-string or null trim result skips every comparison and reaches the throw
				// below.
				object obj = EnumParser.TrimText<string>(proxyAutoDetectMode, 424, 417);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "NONE", 'ę', 'Ĥ'))
					{
						this.SetProxyType(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "TUNNEL", 'É', 'ô'))
					{
						this.SetProxyType(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "SOCKS4", 'ĕ', 'Ĩ'))
					{
						this.SetProxyType(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "SOCKS5", 'σ', 'Ͼ'))
					{
						this.SetProxyType(3);
						return;
					}
				}
				// This message is joined with plain string concatenation and quotes the untrimmed
				// input; null never gets here because it was rejected above.
				throw new ConnectionException("The Enum string value '" + proxyAutoDetectMode + "' is invalid.");
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Plain read from the current settings object, not wrapped, so a session failure keeps its
		/// own exception type.
		/// </summary>
		public string GetProxyHost()
		{
			string result = this.session.GetFirewallConfig().GetHost();
			return result;
		}
		/// <summary>
		/// The host string reaches SetHost as given; nothing here checks it for null or empty.
		/// </summary>
		public void SetProxyHost(string value)
		{
			try
			{
				this.session.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetProxyUser()
		{
			string result = this.session.GetFirewallConfig().GetPassword();
			return result;
		}
		public void SetProxyUser(string value)
		{
			try
			{
				this.session.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Plain read of the port from the current settings object.
		/// </summary>
		public int GetProxyPort()
		{
			int result = this.session.GetFirewallConfig().GetPort();
			return result;
		}
		/// <summary>
		/// No range check here; the int reaches SetPort as given, zero or negative included.
		/// </summary>
		public void SetProxyPort(int value)
		{
			try
			{
				this.session.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetProxyPassword()
		{
			string result = this.session.GetFirewallConfig().GetUser();
			return result;
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				this.session.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads session.ThrowPendingErrors outside any try, so a ConnectionException from that
		/// call reaches the caller in its own type rather than as MelmeTroErrorException.
		/// </summary>
		public bool GetOptionK()
		{
			bool result = this.session.ThrowPendingErrors();
			return result;
		}
		/// <summary>
		/// Plain read of session.GetAllowBody.
		/// </summary>
		public bool GetOptionZ()
		{
			bool result = this.session.GetAllowBody();
			return result;
		}
		/// <summary>
		/// The same session.dn call the constructor makes with false.
		/// </summary>
		public void SetOptionBool(bool value)
		{
			try
			{
				this.session.dn(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// The cast makes the call bind to GetResponseText as declared on TransferConnection. If
		/// PgpHashProcessorBase hides that member, this read and the direct call in Send reach
		/// different methods.
		/// </summary>
		public string GetLabel()
		{
			string result = ((TransferConnection)this.session).GetResponseText();
			return result;
		}
		/// <summary>
		/// Reads session.X, which is not the member SetTitle writes.
		/// </summary>
		public string GetTitle()
		{
			string result = this.session.X();
			return result;
		}
		/// <summary>
		/// Writes through session.SetTargetFilePath, which the constructor seeds with an empty
		/// string.
		/// </summary>
		public void SetTitle(string value)
		{
			try
			{
				this.session.SetTargetFilePath(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetAddress()
		{
			// Plain read of session.GetLocalHost.
			string result = this.session.GetLocalHost();
			return result;
		}
		/// <summary>
		/// Passes the string to session.SetLocalHost as given.
		/// </summary>
		public void SetAddress(string value)
		{
			try
			{
				this.session.SetLocalHost(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads session.GetServerStatus; SetTimeout below writes a different session member.
		/// </summary>
		public int GetTimeout()
		{
			int result = this.session.GetServerStatus();
			return result;
		}
		/// <summary>
		/// This calls session.P, not session.SetTimeout; that call belongs to SetRetryLimit and is
		/// the one the constructor seeds with 60.
		/// </summary>
		public void SetTimeout(int value)
		{
			try
			{
				this.session.P(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads session.GetServerName, the member SetDomain writes.
		/// </summary>
		public string GetDomain()
		{
			string result = this.session.GetServerName();
			return result;
		}
		/// <summary>
		/// Writes session.SetServerName, which the constructor seeds with an empty string.
		/// </summary>
		public void SetDomain(string value)
		{
			try
			{
				this.session.SetServerName(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads session.GetTopLines; SetRetryCount writes through session.db.
		/// </summary>
		public int GetRetryCount()
		{
			int result = this.session.GetTopLines();
			return result;
		}
		/// <summary>
		/// Writes through session.db, the call the constructor makes with 0.
		/// </summary>
		public void SetRetryCount(int value)
		{
			try
			{
				this.session.db(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// The getters from here to GetEncoding have no matching setter in this class; they only
		/// read values the session holds.
		/// </summary>
		public byte[] GetCertificate()
		{
			byte[] result = this.session.GetBodyBytes();
			return result;
		}
		public string GetCertificatePath()
		{
			string result = this.session.GetReplyTo();
			return result;
		}
		public int GetBufferSize()
		{
			int result = this.session.GetMessageCount();
			return result;
		}
		public string GetCharset()
		{
			string result = this.session.GetDateText();
			return result;
		}
		public string GetEncoding()
		{
			string result = this.session.GetFromText();
			return result;
		}
		/// <summary>
		/// Counts the entries of session.GetHeaderList through Pop3Connection.CountItems. The list
		/// is fetched again on each call, and the List getters and setters below index into the
		/// same list.
		/// </summary>
		public int GetListCount()
		{
			int result = Pop3Connection.CountItems<ArrayList>(this.session.GetHeaderList(), 0, 'L');
			return result;
		}
		/// <summary>
		/// Gets the element at index through ListItemGetter.x and casts it to TextAccumulator2.
		/// Nothing here checks index against GetListCount, and an element of another type throws
		/// InvalidCastException.
		/// </summary>
		public string GetListItem(int index)
		{
			string result = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.GetHeaderList(), index, 'ɚ', 619)).GetFrameworkLabel();
			return result;
		}
		/// <summary>
		/// Only ConnectionException is caught, so an InvalidCastException from the cast to
		/// TextAccumulator2 passes through unwrapped.
		/// </summary>
		public void SetListItem(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.GetHeaderList(), index, 'ȣ', 530)).SetText(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads GetBuffer from the same TextAccumulator2 element that GetListItem reads through
		/// GetFrameworkLabel.
		/// </summary>
		public string GetListValue(int index)
		{
			string result = ((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.GetHeaderList(), index, 'Ɗ', 443)).GetBuffer();
			return result;
		}
		/// <summary>
		/// Writes SetBuffer on that element; the cast rule from SetListItem applies here as well.
		/// </summary>
		public void SetListValue(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<ArrayList>(this.session.GetHeaderList(), index, 'ȳ', 514)).SetBuffer(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Plain read of session.GetCcList.
		/// </summary>
		public string GetLocale()
		{
			string result = this.session.GetCcList();
			return result;
		}
		/// <summary>
		/// Plain read of session.GetMessageNumber.
		/// </summary>
		public int GetMaxLength()
		{
			int result = this.session.GetMessageNumber();
			return result;
		}
		/// <summary>
		/// Writes through session.@do, the call the constructor makes with 1.
		/// </summary>
		public void SetMode(int value)
		{
			try
			{
				this.session.@do(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Counts the entries of session.GetRecipients; the Secondary members below read and write
		/// elements of this list by index, each cast to DisplayText.
		/// </summary>
		public int GetSecondaryCount()
		{
			int result = Pop3Connection.CountItems<ArrayList>(this.session.GetRecipients(), 248, '´');
			return result;
		}
		/// <summary>
		/// An element that is not a DisplayText throws InvalidCastException, and the index is not
		/// checked against GetSecondaryCount.
		/// </summary>
		public string GetSecondaryItem(int index)
		{
			string result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'τ', 1013)).GetFragment();
			return result;
		}
		/// <summary>
		/// As in SetListItem, only ConnectionException is wrapped, so a failed cast passes through
		/// unchanged.
		/// </summary>
		public void SetSecondaryItem(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'Κ', 939)).SetFragment(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetSecondaryValue(int index)
		{
			string result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'ɿ', 590)).GetValue();
			return result;
		}
		public void SetSecondaryValue(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'ǫ', 474)).SetValue(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads GetSeparator from the element; SetSecondaryName writes back through SetSeparator.
		/// </summary>
		public string GetSecondaryName(int index)
		{
			string result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'Ƽ', 397)).GetSeparator();
			return result;
		}
		public void SetSecondaryName(int index, string value)
		{
			try
			{
				((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, '\u0004', 53)).SetSeparator(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Integer read through GetCount on the DisplayText element; SetSecondaryNumber writes the
		/// int as given through SetCount.
		/// </summary>
		public int GetSecondaryNumber(int index)
		{
			int result = ((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, '_', 110)).GetCount();
			return result;
		}
		public void SetSecondaryNumber(int index, int value)
		{
			try
			{
				((DisplayText)ListItemGetter.x<ArrayList>(this.session.GetRecipients(), index, 'Ɩ', 423)).SetCount(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// The Server getters from here to GetServerAlias are plain reads of session members; among
		/// them only GetServerTag has a setter.
		/// </summary>
		public string GetServerName()
		{
			string result = this.session.GetMessageId();
			return result;
		}
		public int GetServerPort()
		{
			int result = this.session.GetLineCount();
			return result;
		}
		public string GetServerPath()
		{
			string result = this.session.GetSubjectText();
			return result;
		}
		public string GetServerLabel()
		{
			string result = this.session.GetBodyText();
			return result;
		}
		/// <summary>
		/// Reads session.GetToText, which is not the member SetServerTag writes.
		/// </summary>
		public string GetServerTag()
		{
			string result = this.session.GetToText();
			return result;
		}
		public string GetServerKey()
		{
			string result = this.session.GetSubject();
			return result;
		}
		public string GetServerAlias()
		{
			string result = this.session.GetPassword();
			return result;
		}
		/// <summary>
		/// Writes through session.z, which the constructor seeds with an empty string.
		/// </summary>
		public void SetServerTag(string value)
		{
			try
			{
				this.session.z(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Installs an empty CertificateRecord through SetTrustedServerCertificate, which replaces any record set by the
		/// other SetTrustedServerCertificate-based setters.
		/// </summary>
		public void ResetServerTarget()
		{
			try
			{
				// The empty CertificateRecord is built here and handed over; the getters that
				// follow then read whatever object GetTrustedServerCertificate returns.
				this.session.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// The SetTrustedServerCertificate setters differ only in the CertificateRecord constructor they use: a file path,
		/// raw bytes, or a store type with path or data, plus a subject and either a signing name
		/// or hashed bytes.
		/// </summary>
		public void SetServerTarget(string filePath)
		{
			try
			{
				// filePath goes to the single-string CertificateRecord constructor as given, null
				// included.
				this.session.SetTrustedServerCertificate(new CertificateRecord(filePath));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// A null array skips CloneObject and reaches the byte-array CertificateRecord constructor
		/// as null; otherwise the CloneObject result, cast back to byte[], is passed on.
		/// </summary>
		public void SetServerTargetBytes(byte[] fileData)
		{
			try
			{
				byte[] fileData2 = null;
				if (fileData != null)
				{
					fileData2 = (byte[])SinkBase.CloneObject<Array>(fileData, 794, '\u0317');
				}
				this.session.SetTrustedServerCertificate(new CertificateRecord(fileData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Uses the four-argument constructor with a store path and a signing name; both strings go
		/// through unchanged.
		/// </summary>
		public void ConfigureTarget(int certStoreType, string storePath, string subjectCN, string signingAlg)
		{
			try
			{
				this.session.SetTrustedServerCertificate(new CertificateRecord(certStoreType, storePath, subjectCN, signingAlg));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Only the byte array goes through CloneObject, and only when it is not null; the strings
		/// pass unchanged.
		/// </summary>
		public void ConfigureTargetBytes(int certStoreType, string storePath, string subjectCN, byte[] hashedData)
		{
			try
			{
				byte[] hashedData2 = null;
				if (hashedData != null)
				{
					hashedData2 = (byte[])SinkBase.CloneObject<Array>(hashedData, 112, '}');
				}
				this.session.SetTrustedServerCertificate(new CertificateRecord(certStoreType, storePath, subjectCN, hashedData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Store data comes in as bytes here instead of a path; a null array stays null.
		/// </summary>
		public void ConfigureTargetWithKey(int certStoreType, byte[] storeData, string subjectCN, string signingAlg)
		{
			try
			{
				byte[] storeData2 = null;
				if (storeData != null)
				{
					storeData2 = (byte[])SinkBase.CloneObject<Array>(storeData, 135, '\u008A');
				}
				this.session.SetTrustedServerCertificate(new CertificateRecord(certStoreType, storeData2, subjectCN, signingAlg));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Each array is passed through CloneObject separately and each null stays null, so any mix
		/// of null and non-null arrays reaches the constructor.
		/// </summary>
		public void ConfigureTargetKeyed(int certStoreType, byte[] storeData, string subjectCN, byte[] hashedData)
		{
			try
			{
				byte[] storeData2 = null;
				if (storeData != null)
				{
					storeData2 = (byte[])SinkBase.CloneObject<Array>(storeData, 873, '\u0364');
				}
				byte[] hashedData2 = null;
				if (hashedData != null)
				{
					hashedData2 = (byte[])SinkBase.CloneObject<Array>(hashedData, 473, 'ǔ');
				}
				this.session.SetTrustedServerCertificate(new CertificateRecord(certStoreType, storeData2, subjectCN, hashedData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Members named Source, Store, Key and Vault up to GetBackupHost read three separate
		/// certificate objects. Source and Store use GetTrustedServerCertificate(), Key and Vault paths use GetSslClientCertificate(), and Vault
		/// data and Backup use GetPeerCertificate(). Changes through one object do not show in the others.
		/// </summary>
		public string GetSourceName()
		{
			// Each getter and setter in this group calls GetTrustedServerCertificate again, so
			// after ResetServerTarget or another SetTrustedServerCertificate setter it works on
			// the newly installed record.
			string result = this.session.GetTrustedServerCertificate().GetValidFromText();
			return result;
		}
		public byte[] GetSourceBytes()
		{
			byte[] result = this.session.GetTrustedServerCertificate().GetExportData();
			return result;
		}
		/// <summary>
		/// One of three ways into LoadFromData for this object, alongside SetSourceSegment and
		/// SetSourceText. A null array is passed as null without calling CloneObject.
		/// </summary>
		public void SetSourceBytes(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 25, '\u0014');
				}
				this.session.GetTrustedServerCertificate().LoadFromData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Unlike SetSourceBytes, nothing checks for null here; value, index and length go straight
		/// to EncodingHelper.SliceBytes and its result is loaded.
		/// </summary>
		public void SetSourceSegment(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// The string is turned into bytes by EncodingHelper.EncodeDefault and then loaded through
		/// the same LoadFromData call the byte setters use.
		/// </summary>
		public void SetSourceText(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetSourceLabel()
		{
			string result = this.session.GetTrustedServerCertificate().GetValidToText();
			return result;
		}
		public string GetSourceTag()
		{
			string result = this.session.GetTrustedServerCertificate().GetEnhancedKeyUsage();
			return result;
		}
		/// <summary>
		/// Writes through SetEnhancedKeyUsage, the value GetSourceTag reads.
		/// </summary>
		public void SetSourceKey(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetSourceAlias()
		{
			string result = this.session.GetTrustedServerCertificate().GetSshPublicKey();
			return result;
		}
		public string GetSourceValue()
		{
			string result = this.session.GetTrustedServerCertificate().GetSerialNumber();
			return result;
		}
		public string GetSourceMeta()
		{
			string result = this.session.GetTrustedServerCertificate().GetTextData();
			return result;
		}
		/// <summary>
		/// Reports HasPrivateKey on the trusted server certificate object.
		/// </summary>
		public bool IsSourceEnabled()
		{
			bool result = this.session.GetTrustedServerCertificate().HasPrivateKey();
			return result;
		}
		public string GetSourceRegion()
		{
			string result = this.session.GetTrustedServerCertificate().GetKeyContainer();
			return result;
		}
		public string GetSourceHeader()
		{
			string result = this.session.GetTrustedServerCertificate().GetCharData();
			return result;
		}
		public string GetSourceFooter()
		{
			string result = this.session.GetTrustedServerCertificate().GetKeyAlgorithmName();
			return result;
		}
		/// <summary>
		/// Writes through SetKeyAlgorithm; GetSourceFooter reads the matching GetKeyAlgorithmName,
		/// while GetSourceHeader reads GetCharData.
		/// </summary>
		public void SetSourceHeader(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetSourceIndex()
		{
			int result = this.session.GetTrustedServerCertificate().GetVersion();
			return result;
		}
		public string GetSourceLocation()
		{
			string result = this.session.GetTrustedServerCertificate().GetFriendlyName();
			return result;
		}
		public string GetSourceRoot()
		{
			string result = this.session.GetTrustedServerCertificate().GetSubjectSummary();
			return result;
		}
		/// <summary>
		/// Each certificate object has two byte families: the Bytes, Segment and Text setters feed
		/// LoadFromData and are read back by GetExportData, while the Data, Slice and String
		/// setters feed SetStoreData and are read back here by GetStoreBytes.
		/// </summary>
		public byte[] GetSourceData()
		{
			byte[] result = this.session.GetTrustedServerCertificate().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Null stays null; a non-null array goes through CloneObject before SetStoreData.
		/// </summary>
		public void SetSourceData(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 733, 'ː');
				}
				this.session.GetTrustedServerCertificate().SetStoreData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// No null check before SliceBytes, as with SetSourceSegment.
		/// </summary>
		public void SetSourceSlice(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public void SetSourceString(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetSourcePrefix()
		{
			string result = this.session.GetTrustedServerCertificate().GetDotNetLabelText();
			return result;
		}
		/// <summary>
		/// Writes SetStorePath; GetSourcePrefix reads GetDotNetLabelText.
		/// </summary>
		public void SetSourcePrefix(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Raw store type from the trusted server certificate, with no range check.
		/// </summary>
		public int GetStoreTypeIndex()
		{
			int result = this.session.GetTrustedServerCertificate().GetStoreType();
			return result;
		}
		/// <summary>
		/// Example: a stored type of 11 returns P7BFILE. GetKeyType and GetVaultType use the same
		/// 18 names in the same order, and a value outside 0 to 17 raises the invalid-value
		/// exception, which the catch wraps.
		/// </summary>
		public string GetStoreType()
		{
			string result;
			try
			{
				int authMode = this.GetStoreTypeIndex();
				int num = authMode;
				switch (num)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", authMode, "' is invalid.", 577, 545));
				}
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Any int goes to SetStoreType; only the name setter limits input to the 18 known values.
		/// </summary>
		public void SetStoreType(int authMode)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetStoreType(authMode);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Table-driven like SetAuthMethodName. LookupTable110 holds the 18 names, so PEMKEY_BLOB
		/// finds 7 and calls SetStoreType(7), which writes the trusted server certificate object.
		/// </summary>
		public void SetStoreTypeName(string authMode)
		{
			try
			{
				if (authMode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A non-string or null trim result fails the is-check and falls through to the
				// invalid-value throw.
				IComparable<string> comparable = EnumParser.TrimText<string>(authMode, 642, 651);
				if (comparable is string)
				{
					// Filled on the first call that gets this far and reused afterwards.
					// LookupTable111 and LookupTable112 hold the same pairs but are separate
					// statics.
					if (LookupTables.LookupTable110 == null)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable110 = dictionary;
					}
					int num;
					// Same exact, case-sensitive key match as the other tables.
					if (LookupTables.LookupTable110.TryGetValue(comparable as string, out num))
					{
						switch (num)
						{
							case 0:
								this.SetStoreType(0);
								return;
							case 1:
								this.SetStoreType(1);
								return;
							case 2:
								this.SetStoreType(2);
								return;
							case 3:
								this.SetStoreType(3);
								return;
							case 4:
								this.SetStoreType(4);
								return;
							case 5:
								this.SetStoreType(5);
								return;
							case 6:
								this.SetStoreType(6);
								return;
							case 7:
								this.SetStoreType(7);
								return;
							case 8:
								this.SetStoreType(8);
								return;
							case 9:
								this.SetStoreType(9);
								return;
							case 10:
								this.SetStoreType(10);
								return;
							case 11:
								this.SetStoreType(11);
								return;
							case 12:
								this.SetStoreType(12);
								return;
							case 13:
								this.SetStoreType(13);
								return;
							case 14:
								this.SetStoreType(14);
								return;
							case 15:
								this.SetStoreType(15);
								return;
							case 16:
								this.SetStoreType(16);
								return;
							case 17:
								this.SetStoreType(17);
								return;
						}
					}
				}
				// Thrown for a non-string trim result or an unknown name; the message quotes the
				// untrimmed input.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", authMode, "' is invalid.", 'Ÿ', 'ų'));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Reads GetSubjectName; SetStorePath writes through LoadBySubject.
		/// </summary>
		public string GetStorePath()
		{
			string result = this.session.GetTrustedServerCertificate().GetSubjectName();
			return result;
		}
		/// <summary>
		/// The string reaches LoadBySubject unchanged.
		/// </summary>
		public void SetStorePath(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetStorePassword()
		{
			string result = this.session.GetTrustedServerCertificate().GetSubjectAltNameText();
			return result;
		}
		public string GetStoreKey()
		{
			string result = this.session.GetTrustedServerCertificate().GetThumbprintText();
			return result;
		}
		public string GetStoreUser()
		{
			string result = this.session.GetTrustedServerCertificate().GetIssuerText();
			return result;
		}
		public string GetStoreSecret()
		{
			string result = this.session.GetTrustedServerCertificate().GetKeyUsageText();
			return result;
		}
		public void SetStoreSecret(string value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Integer key-usage flags read straight from the certificate object.
		/// </summary>
		public int GetStoreFlags()
		{
			int result = this.session.GetTrustedServerCertificate().GetKeyUsageFlags();
			return result;
		}
		/// <summary>
		/// The int goes to SetKeyUsageFlags as given; no bits are checked here.
		/// </summary>
		public void SetStoreFlags(int value)
		{
			try
			{
				this.session.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetStoreHost()
		{
			string result = this.session.GetTrustedServerCertificate().GetPrivateKeyName();
			return result;
		}
		/// <summary>
		/// Installs an empty CertificateRecord through SetSslClientCertificate. This is the SetSslClientCertificate counterpart of
		/// ResetServerTarget and does not touch the record set through SetTrustedServerCertificate.
		/// </summary>
		public void ResetStoreTarget()
		{
			try
			{
				// Only the record behind GetSslClientCertificate changes;
				// GetTrustedServerCertificate and GetPeerCertificate keep their objects.
				this.session.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void SetStoreTarget(string filePath)
		{
			try
			{
				// Same path-based constructor as SetServerTarget, but the record is installed
				// through SetSslClientCertificate.
				this.session.SetSslClientCertificate(new CertificateRecord(filePath));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// A null array stays null; otherwise the CloneObject result is given to the new record.
		/// </summary>
		public void SetStoreTargetBytes(byte[] fileData)
		{
			try
			{
				byte[] fileData2 = null;
				if (fileData != null)
				{
					fileData2 = (byte[])SinkBase.CloneObject<Array>(fileData, 589, 'ɀ');
				}
				this.session.SetSslClientCertificate(new CertificateRecord(fileData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Path and signing-name constructor, installed on the client certificate slot.
		/// </summary>
		public void ConfigureStoreTarget(int certStoreType, string storePath, string subjectCN, string signingAlg)
		{
			try
			{
				this.session.SetSslClientCertificate(new CertificateRecord(certStoreType, storePath, subjectCN, signingAlg));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Only a non-null hashed array goes through CloneObject.
		/// </summary>
		public void ConfigureStoreTargetBytes(int certStoreType, string storePath, string subjectCN, byte[] hashedData)
		{
			try
			{
				byte[] hashedData2 = null;
				if (hashedData != null)
				{
					hashedData2 = (byte[])SinkBase.CloneObject<Array>(hashedData, 578, 'ɏ');
				}
				this.session.SetSslClientCertificate(new CertificateRecord(certStoreType, storePath, subjectCN, hashedData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Store bytes instead of a path; a null array passes as null.
		/// </summary>
		public void ConfigureStoreTargetKeyed(int certStoreType, byte[] storeData, string subjectCN, string signingAlg)
		{
			try
			{
				byte[] storeData2 = null;
				if (storeData != null)
				{
					storeData2 = (byte[])SinkBase.CloneObject<Array>(storeData, 824, '\u0335');
				}
				this.session.SetSslClientCertificate(new CertificateRecord(certStoreType, storeData2, subjectCN, signingAlg));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Both arrays are handled independently, so either can be null.
		/// </summary>
		public void ConfigureStoreTargetBoth(int certStoreType, byte[] storeData, string subjectCN, byte[] hashedData)
		{
			try
			{
				byte[] storeData2 = null;
				if (storeData != null)
				{
					storeData2 = (byte[])SinkBase.CloneObject<Array>(storeData, 198, 'Ë');
				}
				byte[] hashedData2 = null;
				if (hashedData != null)
				{
					hashedData2 = (byte[])SinkBase.CloneObject<Array>(hashedData, 458, 'Ǉ');
				}
				this.session.SetSslClientCertificate(new CertificateRecord(certStoreType, storeData2, subjectCN, hashedData2));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// The Key members repeat the Source set one for one, but each call goes to
		/// GetSslClientCertificate, fetched again every time.
		/// </summary>
		public string GetKeyName()
		{
			string result = this.session.GetSslClientCertificate().GetValidFromText();
			return result;
		}
		public byte[] GetKeyBytes()
		{
			byte[] result = this.session.GetSslClientCertificate().GetExportData();
			return result;
		}
		/// <summary>
		/// A null array skips CloneObject and is loaded as null.
		/// </summary>
		public void SetKeyBytes(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 927, 'Β');
				}
				this.session.GetSslClientCertificate().LoadFromData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// value, index and length go straight to SliceBytes without a null check.
		/// </summary>
		public void SetKeySegment(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// EncodeDefault turns the text into bytes for the same LoadFromData call.
		/// </summary>
		public void SetKeyText(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetKeyLabel()
		{
			string result = this.session.GetSslClientCertificate().GetValidToText();
			return result;
		}
		public string GetKeyTag()
		{
			string result = this.session.GetSslClientCertificate().GetEnhancedKeyUsage();
			return result;
		}
		/// <summary>
		/// Writes through SetEnhancedKeyUsage, the value GetKeyTag reads back.
		/// </summary>
		public void SetKeyPassphrase(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetKeyAlias()
		{
			string result = this.session.GetSslClientCertificate().GetSshPublicKey();
			return result;
		}
		public string GetKeyValue()
		{
			string result = this.session.GetSslClientCertificate().GetSerialNumber();
			return result;
		}
		public string GetKeyMeta()
		{
			string result = this.session.GetSslClientCertificate().GetTextData();
			return result;
		}
		public bool IsKeyEnabled()
		{
			bool result = this.session.GetSslClientCertificate().HasPrivateKey();
			return result;
		}
		public string GetKeyRegion()
		{
			string result = this.session.GetSslClientCertificate().GetKeyContainer();
			return result;
		}
		public string GetKeyHeader()
		{
			string result = this.session.GetSslClientCertificate().GetCharData();
			return result;
		}
		public string GetKeyFooter()
		{
			string result = this.session.GetSslClientCertificate().GetKeyAlgorithmName();
			return result;
		}
		/// <summary>
		/// Writes SetKeyAlgorithm; GetKeyFooter reads the matching GetKeyAlgorithmName.
		/// </summary>
		public void SetKeyHeader(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetKeyIndex()
		{
			int result = this.session.GetSslClientCertificate().GetVersion();
			return result;
		}
		public string GetKeyLocation()
		{
			string result = this.session.GetSslClientCertificate().GetFriendlyName();
			return result;
		}
		public string GetKeyRoot()
		{
			string result = this.session.GetSslClientCertificate().GetSubjectSummary();
			return result;
		}
		/// <summary>
		/// Reads GetStoreBytes, the family the Data, Slice and String setters below feed.
		/// </summary>
		public byte[] GetKeyData()
		{
			byte[] result = this.session.GetSslClientCertificate().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Null stays null; otherwise CloneObject runs before SetStoreData.
		/// </summary>
		public void SetKeyData(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 896, '\u038D');
				}
				this.session.GetSslClientCertificate().SetStoreData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// No null check before SliceBytes.
		/// </summary>
		public void SetKeySlice(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public void SetKeyString(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetKeyPrefix()
		{
			string result = this.session.GetSslClientCertificate().GetDotNetLabelText();
			return result;
		}
		/// <summary>
		/// Writes SetStorePath; GetKeyPrefix reads GetDotNetLabelText.
		/// </summary>
		public void SetKeyPrefix(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetKeyTypeIndex()
		{
			int result = this.session.GetSslClientCertificate().GetStoreType();
			return result;
		}
		/// <summary>
		/// Same 18-name mapping as GetStoreType, read from the client certificate; for example 14
		/// returns PPKFILE.
		/// </summary>
		public string GetKeyType()
		{
			string result;
			try
			{
				int authMode = this.GetKeyTypeIndex();
				int num = authMode;
				switch (num)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", authMode, "' is invalid.", 413, 509));
				}
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Any int goes through to SetStoreType on the client certificate.
		/// </summary>
		public void SetKeyTypeIndex(int authMode)
		{
			try
			{
				this.session.GetSslClientCertificate().SetStoreType(authMode);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Same matching as SetStoreTypeName, but the result goes to the GetSslClientCertificate() certificate object
		/// and the table lives in LookupTable111.
		/// </summary>
		public void SetKeyTypeName(string authMode)
		{
			try
			{
				if (authMode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Held as object rather than as a comparable, but the is-string test and the cast
				// have the same effect as in SetStoreTypeName.
				object obj = EnumParser.TrimText<string>(authMode, 201, 192);
				if (obj is string)
				{
					if (LookupTables.LookupTable111 == null)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable111 = dictionary;
					}
					int num;
					// Exact, case-sensitive key match; for example XMLFILE finds 16 and calls
					// SetKeyTypeIndex(16).
					if (LookupTables.LookupTable111.TryGetValue((string)obj, out num))
					{
						switch (num)
						{
							case 0:
								this.SetKeyTypeIndex(0);
								return;
							case 1:
								this.SetKeyTypeIndex(1);
								return;
							case 2:
								this.SetKeyTypeIndex(2);
								return;
							case 3:
								this.SetKeyTypeIndex(3);
								return;
							case 4:
								this.SetKeyTypeIndex(4);
								return;
							case 5:
								this.SetKeyTypeIndex(5);
								return;
							case 6:
								this.SetKeyTypeIndex(6);
								return;
							case 7:
								this.SetKeyTypeIndex(7);
								return;
							case 8:
								this.SetKeyTypeIndex(8);
								return;
							case 9:
								this.SetKeyTypeIndex(9);
								return;
							case 10:
								this.SetKeyTypeIndex(10);
								return;
							case 11:
								this.SetKeyTypeIndex(11);
								return;
							case 12:
								this.SetKeyTypeIndex(12);
								return;
							case 13:
								this.SetKeyTypeIndex(13);
								return;
							case 14:
								this.SetKeyTypeIndex(14);
								return;
							case 15:
								this.SetKeyTypeIndex(15);
								return;
							case 16:
								this.SetKeyTypeIndex(16);
								return;
							case 17:
								this.SetKeyTypeIndex(17);
								return;
						}
					}
				}
				// Reached on a failed trim or an unknown name, and wrapped by the catch below.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", authMode, "' is invalid.", 'ǳ', 'Ǹ'));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public string GetVaultPath()
		{
			string result = this.session.GetSslClientCertificate().GetSubjectName();
			return result;
		}
		/// <summary>
		/// The subject string reaches LoadBySubject on the client certificate unchanged.
		/// </summary>
		public void SetVaultPath(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetVaultPassword()
		{
			string result = this.session.GetSslClientCertificate().GetSubjectAltNameText();
			return result;
		}
		public string GetVaultAlias()
		{
			string result = this.session.GetSslClientCertificate().GetThumbprintText();
			return result;
		}
		public string GetVaultUser()
		{
			string result = this.session.GetSslClientCertificate().GetIssuerText();
			return result;
		}
		public string GetVaultSecret()
		{
			string result = this.session.GetSslClientCertificate().GetKeyUsageText();
			return result;
		}
		public void SetVaultSecret(string value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetVaultFlags()
		{
			int result = this.session.GetSslClientCertificate().GetKeyUsageFlags();
			return result;
		}
		/// <summary>
		/// The int goes to SetKeyUsageFlags as given.
		/// </summary>
		public void SetVaultFlags(int value)
		{
			try
			{
				this.session.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetVaultHost()
		{
			string result = this.session.GetSslClientCertificate().GetPrivateKeyName();
			return result;
		}
		/// <summary>
		/// Nothing in this class installs a new peer certificate object, since no setter passes a
		/// record to the session here; the members from here on only read or change the object
		/// GetPeerCertificate returns.
		/// </summary>
		public string GetVaultName()
		{
			string result = this.session.GetPeerCertificate().GetValidFromText();
			return result;
		}
		public byte[] GetVaultBytes()
		{
			byte[] result = this.session.GetPeerCertificate().GetExportData();
			return result;
		}
		/// <summary>
		/// A null array is loaded as null without calling CloneObject.
		/// </summary>
		public void SetVaultBytes(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 683, 'ʦ');
				}
				this.session.GetPeerCertificate().LoadFromData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// No null check before SliceBytes.
		/// </summary>
		public void SetVaultSlice(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// EncodeDefault converts the text to bytes for LoadFromData.
		/// </summary>
		public void SetVaultText(string value)
		{
			try
			{
				this.session.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetVaultLabel()
		{
			string result = this.session.GetPeerCertificate().GetValidToText();
			return result;
		}
		public string GetVaultTag()
		{
			string result = this.session.GetPeerCertificate().GetEnhancedKeyUsage();
			return result;
		}
		public void SetVaultKey(string value)
		{
			try
			{
				this.session.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetVaultSubject()
		{
			string result = this.session.GetPeerCertificate().GetSshPublicKey();
			return result;
		}
		public string GetVaultValue()
		{
			string result = this.session.GetPeerCertificate().GetSerialNumber();
			return result;
		}
		public string GetVaultMeta()
		{
			string result = this.session.GetPeerCertificate().GetTextData();
			return result;
		}
		public bool IsVaultEnabled()
		{
			bool result = this.session.GetPeerCertificate().HasPrivateKey();
			return result;
		}
		public string GetVaultRegion()
		{
			string result = this.session.GetPeerCertificate().GetKeyContainer();
			return result;
		}
		public string GetVaultHeader()
		{
			string result = this.session.GetPeerCertificate().GetCharData();
			return result;
		}
		public string GetVaultFooter()
		{
			string result = this.session.GetPeerCertificate().GetKeyAlgorithmName();
			return result;
		}
		/// <summary>
		/// Writes SetKeyAlgorithm on the peer certificate; GetVaultFooter reads it back.
		/// </summary>
		public void SetVaultHeaderText(string value)
		{
			try
			{
				this.session.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetVaultIndex()
		{
			int result = this.session.GetPeerCertificate().GetVersion();
			return result;
		}
		public string GetVaultLocation()
		{
			string result = this.session.GetPeerCertificate().GetFriendlyName();
			return result;
		}
		public string GetVaultRoot()
		{
			string result = this.session.GetPeerCertificate().GetSubjectSummary();
			return result;
		}
		public byte[] GetVaultData()
		{
			byte[] result = this.session.GetPeerCertificate().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Null stays null; otherwise CloneObject runs before SetStoreData on the peer certificate.
		/// </summary>
		public void SetVaultDataBytes(byte[] value)
		{
			try
			{
				byte[] value3 = null;
				if (value != null)
				{
					value3 = (byte[])SinkBase.CloneObject<Array>(value, 192, 'Í');
				}
				this.session.GetPeerCertificate().SetStoreData(value3);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// value, index and length go straight to SliceBytes.
		/// </summary>
		public void SetVaultDataSlice(byte[] value, int index, int length)
		{
			try
			{
				this.session.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, index, length));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public void SetVaultDataText(string value)
		{
			try
			{
				this.session.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetVaultPrefix()
		{
			string result = this.session.GetPeerCertificate().GetDotNetLabelText();
			return result;
		}
		public void SetVaultPrefix(string value)
		{
			try
			{
				this.session.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetVaultTypeIndex()
		{
			int result = this.session.GetPeerCertificate().GetStoreType();
			return result;
		}
		/// <summary>
		/// Same 18-name mapping as GetStoreType, read from the peer certificate; for example 3
		/// returns PFXBLOB.
		/// </summary>
		public string GetVaultType()
		{
			string result;
			try
			{
				int authMode = this.GetVaultTypeIndex();
				int num = authMode;
				switch (num)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", authMode, "' is invalid.", 477, 445));
				}
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Any int goes through to SetStoreType on the peer certificate.
		/// </summary>
		public void SetVaultTypeIndex(int authMode)
		{
			try
			{
				this.session.GetPeerCertificate().SetStoreType(authMode);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Same matching as SetStoreTypeName, but for the GetPeerCertificate() certificate object, with its table
		/// in LookupTable112.
		/// </summary>
		public void SetVaultTypeName(string authMode)
		{
			try
			{
				if (authMode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A non-string or null trim result skips the lookup and reaches the throw.
				IComparable<string> comparable = EnumParser.TrimText<string>(authMode, 51, 58);
				if (comparable is string)
				{
					if (LookupTables.LookupTable112 == null)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable112 = dictionary;
					}
					int num;
					// Exact, case-sensitive key match; for example JKSBLOB finds 5 and calls
					// SetVaultTypeIndex(5).
					if (LookupTables.LookupTable112.TryGetValue(comparable as string, out num))
					{
						switch (num)
						{
							case 0:
								this.SetVaultTypeIndex(0);
								return;
							case 1:
								this.SetVaultTypeIndex(1);
								return;
							case 2:
								this.SetVaultTypeIndex(2);
								return;
							case 3:
								this.SetVaultTypeIndex(3);
								return;
							case 4:
								this.SetVaultTypeIndex(4);
								return;
							case 5:
								this.SetVaultTypeIndex(5);
								return;
							case 6:
								this.SetVaultTypeIndex(6);
								return;
							case 7:
								this.SetVaultTypeIndex(7);
								return;
							case 8:
								this.SetVaultTypeIndex(8);
								return;
							case 9:
								this.SetVaultTypeIndex(9);
								return;
							case 10:
								this.SetVaultTypeIndex(10);
								return;
							case 11:
								this.SetVaultTypeIndex(11);
								return;
							case 12:
								this.SetVaultTypeIndex(12);
								return;
							case 13:
								this.SetVaultTypeIndex(13);
								return;
							case 14:
								this.SetVaultTypeIndex(14);
								return;
							case 15:
								this.SetVaultTypeIndex(15);
								return;
							case 16:
								this.SetVaultTypeIndex(16);
								return;
							case 17:
								this.SetVaultTypeIndex(17);
								return;
						}
					}
				}
				// Quotes the untrimmed input; the catch below wraps it.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", authMode, "' is invalid.", 'ʝ', 'ʖ'));
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public string GetBackupPath()
		{
			string result = this.session.GetPeerCertificate().GetSubjectName();
			return result;
		}
		/// <summary>
		/// The string reaches LoadBySubject on the peer certificate unchanged.
		/// </summary>
		public void SetBackupPath(string value)
		{
			try
			{
				this.session.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetBackupPassword()
		{
			string result = this.session.GetPeerCertificate().GetSubjectAltNameText();
			return result;
		}
		public string GetBackupAlias()
		{
			string result = this.session.GetPeerCertificate().GetThumbprintText();
			return result;
		}
		public string GetBackupUser()
		{
			string result = this.session.GetPeerCertificate().GetIssuerText();
			return result;
		}
		public string GetBackupSecret()
		{
			string result = this.session.GetPeerCertificate().GetKeyUsageText();
			return result;
		}
		public void SetBackupSecret(string value)
		{
			try
			{
				this.session.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public int GetBackupFlags()
		{
			int result = this.session.GetPeerCertificate().GetKeyUsageFlags();
			return result;
		}
		/// <summary>
		/// The int goes to SetKeyUsageFlags as given.
		/// </summary>
		public void SetBackupFlags(int value)
		{
			try
			{
				this.session.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		public string GetBackupHost()
		{
			string result = this.session.GetPeerCertificate().GetPrivateKeyName();
			return result;
		}
		/// <summary>
		/// Raw code from session.GetStartMode; GetPolicy maps it to a name.
		/// </summary>
		public int GetPolicyIndex()
		{
			int result = this.session.GetStartMode();
			return result;
		}
		/// <summary>
		/// Example: 1 returns IMPLICIT and 3 returns NONE; any other value raises the invalid-value
		/// exception, which the catch wraps.
		/// </summary>
		public string GetPolicy()
		{
			string result;
			try
			{
				int fTPSecurity = this.GetPolicyIndex();
				int num = fTPSecurity;
				switch (num)
				{
					case 0:
						result = "AUTOMATIC";
						break;
					case 1:
						result = "IMPLICIT";
						break;
					case 2:
						result = "EXPLICIT";
						break;
					case 3:
						result = "NONE";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", fTPSecurity, "' is invalid.", 595, 563));
				}
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
			return result;
		}
		/// <summary>
		/// Forwards the int to session.GetRecipient, the call the constructor makes with 0; no
		/// range check here.
		/// </summary>
		public void SetPolicyIndex(int value)
		{
			try
			{
				this.session.GetRecipient(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Compares the trimmed text with each name in turn, like SetProxyTypeName. For example,
		/// EXPLICIT fails the first two tests and calls SetPolicyIndex(2).
		/// </summary>
		public void SetPolicy(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				IComparable<string> comparable = EnumParser.TrimText<string>(value, 901, 908);
				if (comparable is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(comparable as string, "AUTOMATIC", 'ʈ', 'ʵ'))
					{
						this.SetPolicyIndex(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(comparable as string, "IMPLICIT", 'ĸ', 'ą'))
					{
						this.SetPolicyIndex(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(comparable as string, "EXPLICIT", 'Ι', 'Τ'))
					{
						this.SetPolicyIndex(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(comparable as string, "NONE", 'ɳ', 'Ɏ'))
					{
						this.SetPolicyIndex(3);
						return;
					}
				}
				// Reached for a non-string trim result or an unknown name, with the untrimmed
				// input in the message.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Reads session.GetTimeoutSeconds.
		/// </summary>
		public int GetRetryLimit()
		{
			int result = this.session.GetTimeoutSeconds();
			return result;
		}
		/// <summary>
		/// Calls session.SetTimeout, which the constructor seeds with 60; SetTimeout in this class
		/// writes session.P instead.
		/// </summary>
		public void SetRetryLimit(int value)
		{
			try
			{
				this.session.SetTimeout(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Returns the long from session.GetMessageSizeAsync unchanged, on the calling thread.
		/// </summary>
		public long GetTotalBytes()
		{
			long result = this.session.GetMessageSizeAsync();
			return result;
		}
		public string GetLogPath()
		{
			string result = this.session.GetUserName();
			return result;
		}
		/// <summary>
		/// Writes through session.WriteString, which the constructor seeds with an empty string.
		/// </summary>
		public void SetLogPath(string value)
		{
			try
			{
				this.session.WriteString(value);
			}
			catch (ConnectionException value2)
			{
				throw new MelmeTroErrorException(value2);
			}
		}
		/// <summary>
		/// Unlike the plain getters, this lookup is wrapped, so a failure reaches the caller as
		/// MelmeTroErrorException.
		/// </summary>
		public string LookupEntry(string index)
		{
			string result;
			try
			{
				result = this.session.GetConfigValue(index);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return result;
		}
		/// <summary>
		/// Each command from here through Finish runs one session call and discards any value it
		/// returns, so the call's effect on the session is the command's only result.
		/// </summary>
		public void Connect()
		{
			try
			{
				// Connect runs session.GetSignatureAlgorithm.
				this.session.GetSignatureAlgorithm();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Reconnect()
		{
			try
			{
				// Reconnect runs session.GetSigningCertificate.
				this.session.GetSigningCertificate();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Open()
		{
			try
			{
				// Open runs session.MarkComplete.
				this.session.MarkComplete();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Close()
		{
			try
			{
				// Close runs session.WaitShort.
				this.session.WaitShort();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Start()
		{
			try
			{
				// Start runs session.Abort.
				this.session.Abort();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Stop()
		{
			try
			{
				// Stop runs session.RetrieveMessage.
				this.session.RetrieveMessage();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Flush()
		{
			try
			{
				// Flush runs session.GetLocalFilePath and drops the path it returns.
				this.session.GetLocalFilePath();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Returns the string from session.FormatPassword for the given name, wrapped like
		/// LookupEntry.
		/// </summary>
		public string ReadEntry(string name)
		{
			string result;
			try
			{
				result = this.session.FormatPassword(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return result;
		}
		/// <summary>
		/// Calls GetResponseText on the session's own type and drops the text; GetLabel reads the
		/// same name through a TransferConnection cast and returns it.
		/// </summary>
		public void Send()
		{
			try
			{
				this.session.GetResponseText();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Receive()
		{
			try
			{
				// Receive runs session.GetSyncObject and drops the object.
				this.session.GetSyncObject();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void Finish()
		{
			try
			{
				// Finish runs session.TryReadLine and drops its result.
				this.session.TryReadLine();
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		public void LoadStream(Stream stream)
		{
			try
			{
				// The cast needs a StreamWrapper: any other Stream throws InvalidCastException,
				// which the catch does not cover, while null passes the cast and reaches
				// session.b.
				this.session.b((StreamWrapper)stream);
			}
			catch (ConnectionException value)
			{
				throw new MelmeTroErrorException(value);
			}
		}
		/// <summary>
		/// Each forwarding method is virtual, checks that a sink is set and passes its arguments
		/// unchanged to one sink event; with no sink the call does nothing. The names differ from
		/// the events: WriteRecord raises OnRecordUpdated.
		/// </summary>
		public virtual void WriteRecord(string str, int a, string s)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnRecordUpdated(str, a, s);
			}
		}
		/// <summary>
		/// Raises OnRetryCountChanged with the int as given.
		/// </summary>
		public virtual void ClearRow(int a)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnRetryCountChanged(a);
			}
		}
		/// <summary>
		/// Raises OnErrorReceived with the code and text.
		/// </summary>
		public virtual void OnResult(int a, string s)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnErrorReceived(a, s);
			}
		}
		/// <summary>
		/// Raises OnKeyValueChanged with both strings.
		/// </summary>
		public virtual void WriteText(string str, string s)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnKeyValueChanged(str, s);
			}
		}
		/// <summary>
		/// Raises OnRowChanged, keeping the argument order.
		/// </summary>
		public virtual void WriteIndex(int a, string s, int a2)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnRowChanged(a, s, a2);
			}
		}
		/// <summary>
		/// Raises OnMessageReceived with the code and text.
		/// </summary>
		public virtual void SetColumn(int a, string s)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnMessageReceived(a, s);
			}
		}
		/// <summary>
		/// The bool array is a reference, so a value the sink writes into it is visible to whoever
		/// called RaiseTransfer, including the session through J.
		/// </summary>
		public virtual void RaiseTransfer(byte[] data, string str, string str2, string s, bool[] boolit)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnBinaryDataReceived(data, str, str2, s, boolit);
			}
		}
		/// <summary>
		/// Raises OnStatusTextReceived with the text.
		/// </summary>
		public virtual void RaiseNotice(string str)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnStatusTextReceived(str);
			}
		}
		/// <summary>
		/// Raises OnCodeReceived with the int.
		/// </summary>
		public virtual void RemoveColumn(int a)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnCodeReceived(a);
			}
		}
		/// <summary>
		/// Passes the id, the long, the int, the data array and the flag to OnPacketReceived in
		/// that order.
		/// </summary>
		public virtual void WriteBlockFlagged(int id, long p, int a, byte[] data, bool boolit)
		{
			if (this.handlerHolder.Algorithm != null)
			{
				this.handlerHolder.Algorithm.OnPacketReceived(id, p, a, data, boolit);
			}
		}

		/// <summary>
		/// Reachable only through an IClientSession reference, such as the one the session receives
		/// in the constructor. It forwards to the virtual RaiseTransfer, so a subclass that
		/// overrides RaiseTransfer also changes what J does.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			RaiseTransfer(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit interface member that forwards to the virtual RaiseNotice, so overriding
		/// RaiseNotice also changes what uN does.
		/// </summary>
		void IClientSession.uN(string message)
		{
			RaiseNotice(message);
		}
	}
}
