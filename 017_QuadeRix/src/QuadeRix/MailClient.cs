/*
 * Presents one PgpVerifyProcessor as a flat set of getters, setters and operations. Each member
 * forwards to the processor built in the constructor, or to a sub-object it hands out: the
 * firewall settings, one of three certificate records, or one of its lists. Setters and operations
 * catch ConnectionException from the processor and rethrow it as ResultCodeException, while plain
 * getters and the list add, remove and clear members let any exception pass unchanged. Integer
 * settings with a fixed set of values get paired Name accessors that map numbers to upper-case
 * names and back, and throw for anything outside that table. Notifications reaching the virtual On
 * methods and the two IClientSession members go to the current listener, and are dropped while it
 * is null.
 */
using System;

namespace QuadeRix
{
	/// <summary>
	/// Keeps no data of its own apart from the processor and the listener, so every value read back
	/// comes from the processor at the time of the call.
	/// </summary>
	internal class MailClient : IRemoteSession, IMailMessages, IMetadataWriter, IClientSession, IDisposable
	{
		/// <summary>
		/// Scheme numbers that GetAuthSchemeName and SetAuthSchemeName translate; 3 has no
		/// constant, so a stored scheme of 3 has no name and makes GetAuthSchemeName throw.
		/// </summary>
		public const int UserPasswordAuth = 0;
		public const int CramMd5Auth = 1;
		public const int NtlmAuth = 2;
		public const int SaslPlainAuth = 4;
		public const int SaslDigestMd5Auth = 5;
		public const int KerberosAuth = 6;
		public const int XOAuth2Auth = 7;
		/// <summary>
		/// Firewall type numbers 0 to 3 that GetFirewallTypeName and SetFirewallTypeName translate
		/// to and from NONE, TUNNEL, SOCKS4 and SOCKS5.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;

		/// <summary>
		/// Chains to the listener constructor with null, so notifications are dropped until
		/// SetListener supplies a sink.
		/// </summary>
		public MailClient() : this((IRecordEventSink) null)
		{
		}

		/// <summary>
		/// Owned by this instance and released in Dispose. It stays null if the PgpVerifyProcessor
		/// constructor throws ConnectionException, because the constructor's catch swallows that
		/// exception.
		/// </summary>
		private PgpVerifyProcessor processor = null;
		/// <summary>
		/// Read afresh by every On method, so replacing it through SetListener takes effect on the
		/// next notification.
		/// </summary>
		private IRecordEventSink listener = null;

		public MailClient(IRecordEventSink listener)
		{
			// Stored before the processor is built, so the listener is already in place when the
			// processor is given this instance.
			this.listener = listener;
			// A ConnectionException from any call in this block is caught and not rethrown.
			// Construction still succeeds, but the defaults after the failing call are never
			// applied, and processor is left null if its own constructor threw.
			try
			{
				// Passes this instance for both constructor arguments; the class implements the
				// session, message and writer interfaces named in its declaration.
				processor = new PgpVerifyProcessor(this, this);
				// SetPhase is the call SetAuthScheme makes, so the starting scheme is 0, which
				// GetAuthSchemeName reports as USER_PASSWORD.
				processor.SetPhase(0 /* UserPasswordAuth */);
				processor.SetAutoDecodeParts(false);
				// Gives GetCurrentFolder the value "Inbox" until SetMailbox changes it.
				processor.SetMailbox("Inbox");
				// These empty strings seed the fields that SetMessagePath, SetToText, SetUserId
				// and SetSearchText write later, through SetMailServer, SetMessageSet, SetPassword
				// and SetSortCriteria.
				processor.SetMailServer("");
				processor.SetMessageSet("");
				// SetOverwrite is the member SetUsedFlag writes and GetUsedFlag reads, so that
				// flag starts false.
				processor.SetOverwrite(false);
				processor.SetPassword("");
				processor.SetSortCriteria("");
				// GetRecipient is the call SetSslStartMode makes, so the start mode begins at 3,
				// which GetSslStartModeName reports as NONE.
				processor.GetRecipient(3);
				// Uses the same processor call as the public SetTimeout; GetTimeout reads the
				// value back through GetTimeoutSeconds.
				processor.SetTimeout(60);
				// SetUser is the member SetStartPath writes, so GetStartPath starts out empty.
				processor.SetUser("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Releases the processor and clears the field. The null check makes a second Dispose call
		/// do nothing. Every other member dereferences processor without a check, so calling them
		/// after Dispose throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (processor != null)
			{
				processor.Dispose();
				processor = null;
			}
		}

		/// <summary>
		/// Accepts null, which silences every On method until a sink is set again.
		/// </summary>
		public void SetListener(IRecordEventSink listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Casts the processor to TransferConnection and uses its integer GetAttachments() result
		/// as the scheme number. The cast is not guarded and not wrapped, so it throws
		/// InvalidCastException if the processor is of another type.
		/// </summary>
		public int GetAuthScheme()
		{
			int value = ((TransferConnection) processor).GetAttachments();
			return value;
		}

		/// <summary>
		/// Maps the scheme number to its name through the constants above. For example, 6 returns
		/// "KERBEROS", while 3 reaches the default branch and fails.
		/// </summary>
		public string GetAuthSchemeName()
		{
			int value;

			try
			{
				value = GetAuthScheme();
				switch (value)
				{
					case UserPasswordAuth:
						return "USER_PASSWORD";
					case CramMd5Auth:
						return "CRAMMD5";
					case NtlmAuth:
						return "NTLM";
					case SaslPlainAuth:
						return "SASLPLAIN";
					case SaslDigestMd5Auth:
						return "SASLDIGEST_MD5";
					case KerberosAuth:
						return "KERBEROS";
					case XOAuth2Auth:
						return "XOAUTH2";
					default:
						// The value is concatenated into the message, so scheme 3 produces "The
						// Enum value '3' is invalid.".
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				// The ConnectionException thrown by the default branch is caught here as well, so
				// an unknown value reaches callers as a ResultCodeException, like processor
				// failures do.
				throw new ResultCodeException((ConnectionException) e);
			}
		}

		/// <summary>
		/// Does no range check of its own; any integer goes straight to SetPhase, and only a
		/// ConnectionException from there is converted.
		/// </summary>
		public void SetAuthScheme(int authScheme)
		{
			try
			{
				processor.SetPhase(authScheme);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse of GetAuthSchemeName. The text is checked for null, passed through
		/// EnumParser.TrimText, and the result must equal one of the seven names exactly; "NTLM",
		/// for example, ends in SetAuthScheme(2).
		/// </summary>
		public void SetAuthSchemeName(string authScheme)
		{
			try
			{
				if (authScheme == null)
				{
					// Raised inside the try, so a null argument reaches the caller as a
					// ResultCodeException, not as an ArgumentNullException.
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A null result from TrimText matches no case label, so it falls through to the
				// invalid-value throw below.
				switch (EnumParser.TrimText<string>(authScheme, 966, 975))
				{
					case "USER_PASSWORD":
						SetAuthScheme(UserPasswordAuth);
						return;
					case "CRAMMD5":
						SetAuthScheme(CramMd5Auth);
						return;
					case "NTLM":
						SetAuthScheme(NtlmAuth);
						return;
					case "SASLPLAIN":
						SetAuthScheme(SaslPlainAuth);
						return;
					case "SASLDIGEST_MD5":
						SetAuthScheme(SaslDigestMd5Auth);
						return;
					case "KERBEROS":
						SetAuthScheme(KerberosAuth);
						return;
					case "XOAUTH2":
						SetAuthScheme(XOAuth2Auth);
						return;
				}
				// Quotes the caller's original text, not the TrimText result, so the message shows
				// exactly what was passed in.
				throw new ConnectionException(string.Concat("The Enum string value '", authScheme, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Reads the same processor flag that the constructor sets to false.
		/// </summary>
		public bool GetDecodeFlag()
		{
			bool value = processor.GetAutoDecodeParts();
			return value;
		}

		public void SetDecodeFlag(bool decodeFlag)
		{
			try
			{
				processor.SetAutoDecodeParts(decodeFlag);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Hands the option string to SendCustomCommand unchanged; this class parses nothing and
		/// builds no command text.
		/// </summary>
		public void SetOption(string option)
		{
			try
			{
				processor.SendCustomCommand(option);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Reports the processor's IsSessionConnected() result as the flag.
		/// </summary>
		public bool GetDeleteFlag()
		{
			bool value = processor.IsSessionConnected();
			return value;
		}

		/// <summary>
		/// The flag goes to ToggleConnection, which is a different processor member from the
		/// IsSessionConnected getter that GetDeleteFlag reads.
		/// </summary>
		public void SetDeleteFlag(bool deleteFlag)
		{
			try
			{
				processor.ToggleConnection(deleteFlag);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Reads the processor's end byte as a long.
		/// </summary>
		public long GetCounter()
		{
			long num = processor.GetEndByte();
			return num;
		}

		/// <summary>
		/// Forwards the value to SetEndByte with no range check here, so negative or very large
		/// values reach the processor as given.
		/// </summary>
		public void SetCounter(long counter)
		{
			try
			{
				processor.SetEndByte(counter);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Replaces the whole firewall configuration with a fresh FirewallSettings. Host, port,
		/// user, password, type and auto-detect values set earlier are lost, because those
		/// accessors edit the object that GetFirewallConfig returns.
		/// </summary>
		public void ResetFirewall()
		{
			try
			{
				processor.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// The firewall accessors below read and write the object returned by GetFirewallConfig(). Its changes
		/// take effect without a separate commit call.
		/// </summary>
		public bool GetFirewallAutoDetect()
		{
			// The auto-detect value comes from GetFrameworkLabel() on the current firewall
			// configuration.
			bool value = processor.GetFirewallConfig().GetFrameworkLabel();
			return value;
		}

		public void SetFirewallAutoDetect(bool autoDetect)
		{
			try
			{
				// Writes straight into the live configuration object, so a later ResetFirewall
				// discards this setting.
				processor.GetFirewallConfig().SetAutoDetect(autoDetect);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetFirewallType()
		{
			// Reads the type stored on the current firewall configuration, which may differ from a
			// value set before the last ResetFirewall.
			int value = processor.GetFirewallConfig().GetFirewallType();
			return value;
		}

		/// <summary>
		/// Translates the stored type through the firewall constants. For example, 3 returns
		/// "SOCKS5", and any value outside 0 to 3 ends as a ResultCodeException.
		/// </summary>
		public string GetFirewallTypeName()
		{
			int value;

			try
			{
				value = GetFirewallType();
				switch (value)
				{
					case FirewallNone:
						return "NONE";
					case FirewallTunnel:
						return "TUNNEL";
					case FirewallSocks4:
						return "SOCKS4";
					case FirewallSocks5:
						return "SOCKS5";
					default:
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// No range check here. Whatever the configuration accepts can later make
		/// GetFirewallTypeName throw if it lies outside 0 to 3.
		/// </summary>
		public void SetFirewallType(int firewallType)
		{
			try
			{
				processor.GetFirewallConfig().SetFirewallType(firewallType);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse of GetFirewallTypeName, with the same null check and TrimText step as the other
		/// Name setters.
		/// </summary>
		public void SetFirewallTypeName(string firewallType)
		{
			try
			{
				if (firewallType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The two numeric arguments are passed to TrimText as they stand. Its result, not
				// the raw argument, is what the switch compares.
				string item = EnumParser.TrimText<string>(firewallType, 42, 35);
				// A null result skips the switch and reaches the invalid-value throw, as an
				// unmatched name does.
				if (item != null)
				{
					switch (item)
					{
						case "NONE":
							SetFirewallType(FirewallNone);
							return;
						case "TUNNEL":
							SetFirewallType(FirewallTunnel);
							return;
						case "SOCKS4":
							SetFirewallType(FirewallSocks4);
							return;
						case "SOCKS5":
							SetFirewallType(FirewallSocks5);
							return;
					}
				}
				// The error message quotes the original argument, so "socks5", for example,
				// appears exactly as it was passed.
				throw new ConnectionException(string.Concat("The Enum string value '", firewallType, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetFirewallHost()
		{
			// Read from the current configuration object each time, so this returns null or the
			// new default after ResetFirewall if the fresh FirewallSettings has no host.
			string value = processor.GetFirewallConfig().GetHost();
			return value;
		}

		public void SetFirewallHost(string hostname)
		{
			try
			{
				// Stored on the configuration without checks here; an empty or null host is passed
				// on as given.
				processor.GetFirewallConfig().SetHost(hostname);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetFirewallPassword()
		{
			// Returns the stored firewall password exactly as the configuration holds it.
			string text = processor.GetFirewallConfig().GetPassword();
			return text;
		}

		public void SetFirewallPassword(string password)
		{
			try
			{
				// Passed to the configuration as given; this class does not encode or copy the
				// string.
				processor.GetFirewallConfig().SetPassword(password);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetFirewallPort()
		{
			// Returns the port number held by the current firewall configuration.
			int value = processor.GetFirewallConfig().GetPort();
			return value;
		}

		public void SetFirewallPort(int port)
		{
			try
			{
				// No range check here; the integer goes straight to the configuration's SetPort.
				processor.GetFirewallConfig().SetPort(port);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetFirewallUser()
		{
			// Reads the user name from the current firewall configuration.
			string value = processor.GetFirewallConfig().GetUser();
			return value;
		}

		public void SetFirewallUser(string user)
		{
			try
			{
				// Stored on the live configuration, so it survives until the next ResetFirewall.
				processor.GetFirewallConfig().SetUser(user);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// The result is the processor's IsIdle() value.
		/// </summary>
		public bool IsConnected()
		{
			bool value = processor.IsIdle();
			return value;
		}

		/// <summary>
		/// The attachment list holds PgpKey objects. The index goes to the list unchecked, and this
		/// member has no try block, so any error from RemoveAt reaches the caller unconverted.
		/// </summary>
		public void RemoveAttachment(int index)
		{
			processor.GetAttachments().RemoveAt(index);
		}

		/// <summary>
		/// Empties the list, after which GetAttachmentCount returns 0 and every indexed attachment
		/// accessor fails for any index.
		/// </summary>
		public void ClearAttachments()
		{
			processor.GetAttachments().Clear();
		}

		/// <summary>
		/// Each AddAttachment overload appends one new PgpKey at the end, so the new entry's index
		/// equals the count before the call.
		/// </summary>
		public void AddAttachment(string attachment)
		{
			processor.GetAttachments().Add(new PgpKey(attachment));
		}

		public void AddAttachment(byte[] attachment)
		{
			// Clones the caller's array first, so later changes to it do not reach the stored key;
			// null is passed on as null.
			processor.GetAttachments().Add(new PgpKey((attachment != null) ? ((byte[])attachment.Clone()) : null));
		}

		public void AddAttachment(string name, string value)
		{
			// Builds the key from a name and a value, with no copying or checks in this class.
			processor.GetAttachments().Add(new PgpKey(name, value));
		}

		public void AddAttachment(string name, string value, string type, string encoding)
		{
			// Passes all four strings to the PgpKey constructor in the same order they are
			// received.
			processor.GetAttachments().Add(new PgpKey(name, value, type, encoding));
		}

		public void AddAttachment(byte[] attachment, string value)
		{
			// Only the byte array is cloned; the string needs no copy because strings are
			// immutable.
			processor.GetAttachments().Add(new PgpKey((attachment != null) ? ((byte[])attachment.Clone()) : null, value));
		}

		/// <summary>
		/// Valid indexes for the attachment accessors are 0 through this count minus one.
		/// </summary>
		public int GetAttachmentCount()
		{
			int value = processor.GetAttachments().Count;
			return value;
		}

		public string GetAttachmentPublicText(int index)
		{
			// Casts the list item to PgpKey. An item of any other type would throw
			// InvalidCastException, which is not converted.
			string value = ((PgpKey)processor.GetAttachments()[index]).ExportPublicText();
			return value;
		}

		public byte[] GetAttachmentSignatureBytes(int index)
		{
			// A hard cast: a non-null signature value that is not a byte array throws
			// InvalidCastException, while null comes back as null.
			byte[] result = (byte[])((PgpKey)processor.GetAttachments()[index]).GetSignatureBytes();
			return result;
		}

		/// <summary>
		/// Turns the indexed key's signature bytes into text.
		/// </summary>
		public string GetAttachmentSignatureString(int index)
		{
			string value;

			try
			{
				// The bytes are decoded by CodecHelper.GetString, using the processor's
				// GetSigningCertificate() value, read after casting it to SessionBase, as the
				// second argument. Only ConnectionException is converted.
				value = CodecHelper.GetString(((PgpKey)processor.GetAttachments()[index]).GetSignatureBytes(), ((SessionBase)processor).GetSigningCertificate());
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
			return value;
		}

		/// <summary>
		/// Replaces the key's content through ImportAllBytes with a clone of the caller's array, or
		/// with null when null is passed.
		/// </summary>
		public void SetAttachmentBytes(int index, byte[] val)
		{
			try
			{
				((PgpKey)processor.GetAttachments()[index]).ImportAllBytes((val != null) ? ((byte[])val.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Imports only the range that EncodingHelper.SliceBytes takes from val, using valOff and
		/// valLen; the bounds are not checked in this class.
		/// </summary>
		public void SetAttachmentBytes(int index, byte[] val, int valOff, int valLen)
		{
			try
			{
				((PgpKey)processor.GetAttachments()[index]).ImportAllBytes(EncodingHelper.SliceBytes(val, valOff, valLen));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// The text is turned into bytes by EncodingHelper.EncodeDefault and then imported the same
		/// way as the byte overloads.
		/// </summary>
		public void SetAttachmentText(int index, string val)
		{
			try
			{
				((PgpKey)processor.GetAttachments()[index]).ImportAllBytes(EncodingHelper.EncodeDefault(val));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// The as string step gives null when GetSecretKeyText() returns something other than a
		/// string.
		/// </summary>
		public string GetAttachmentSecretKeyText(int index)
		{
			var value = ((PgpKey)processor.GetAttachments()[index]).GetSecretKeyText();
			return value as string;
		}

		public string GetAttachmentKeyIdText(int index)
		{
			// Returns the indexed key's key-id text without conversion.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetKeyIdText();
			return value;
		}

		public string GetAttachmentHashText(int index)
		{
			// Returns the indexed key's hash text as the key provides it.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetHashText();
			return value;
		}

		public string GetAttachmentOwnerText(int index)
		{
			// Gives null if the owner value is not a string.
			var value = ((PgpKey)processor.GetAttachments()[index]).GetOwnerText();
			return value as string;
		}

		public string GetAttachmentKeyIdentity(int index)
		{
			// Reads the identity that SetAttachmentKeyIdentity writes for the same index.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetKeyIdentity();
			return value;
		}

		/// <summary>
		/// Sets the identity on the existing list item in place; the list order and count do not
		/// change.
		/// </summary>
		public void SetAttachmentKeyIdentity(int index, string val)
		{
			try
			{
				((PgpKey)processor.GetAttachments()[index]).SetKeyIdentity(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Null results from the as string cast show that the listing was not a string.
		/// </summary>
		public string GetAttachmentUserIdListing(int index)
		{
			var value = ((PgpKey)processor.GetAttachments()[index]).GetUserIdListing();
			return value as string;
		}

		public string GetAttachmentName(int index)
		{
			// Returns the name of the PgpKey stored at that index.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetName();
			return value;
		}

		public int GetAttachmentFrameworkLabel(int index)
		{
			// Returns the integer that PgpKey.GetFrameworkLabel reports for that entry.
			int value = ((PgpKey)processor.GetAttachments()[index]).GetFrameworkLabel();
			return value;
		}

		public bool HasAttachmentValidSignature(int index)
		{
			// Returns the key's own HasValidSignature() result; this class performs no check of
			// its own.
			bool value = ((PgpKey)processor.GetAttachments()[index]).HasValidSignature();
			return value;
		}

		public string GetAttachmentSignatureListing(int index)
		{
			// Returns the key's signature listing text unchanged.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetSignatureListing();
			return value;
		}

		public bool HasAttachmentSecretKey(int index)
		{
			// Reports whether the indexed key has a secret key, as HasSecretKey() returns it.
			bool value = ((PgpKey)processor.GetAttachments()[index]).HasSecretKey();
			return value;
		}

		public string GetAttachmentTrustText(int index)
		{
			// Returns the trust text of that entry.
			string value = ((PgpKey)processor.GetAttachments()[index]).GetTrustText();
			return value;
		}

		public int GetAttachmentTrustLevel(int index)
		{
			// Returns the trust level of that entry as an integer.
			int value = ((PgpKey)processor.GetAttachments()[index]).GetTrustLevel();
			return value;
		}

		public string GetAttachmentFingerprint(int index)
		{
			// The fingerprint text, or null if the key's value is not a string.
			var value = ((PgpKey)processor.GetAttachments()[index]).GetFingerprintHex();
			return value as string;
		}

		/// <summary>
		/// Calls ImportUserId on the existing entry, so the list keeps the same count.
		/// </summary>
		public void SetAttachmentUserId(int index, string val)
		{
			try
			{
				((PgpKey)processor.GetAttachments()[index]).ImportUserId(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetResponseText()
		{
			// Returns whatever text the processor last stored as its response; nothing is cached
			// here.
			string value = processor.GetResponseText();
			return value;
		}

		public string GetLocalHost()
		{
			// Reads the processor's local host setting.
			string value = processor.GetLocalHost();
			return value;
		}

		public void SetLocalHost(string localHost)
		{
			try
			{
				// Stores the value unchanged; no address check is done here.
				processor.SetLocalHost(localHost);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetCurrentFolder()
		{
			// Reads the processor's mailbox setting, which starts as "Inbox".
			string value = processor.GetMailbox();
			return value;
		}

		public void SetMailbox(string mailbox)
		{
			try
			{
				// Only records the name on the processor; Resume, Poll and similar operations then
				// act on whatever the processor holds.
				processor.SetMailbox(mailbox);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetStatusText()
		{
			// The status text is the processor's GetMailboxFlags() string.
			string value = processor.GetMailboxFlags();
			return value;
		}

		/// <summary>
		/// Keyed values are read-only here. Nothing in this class adds to or removes from GetMailboxList().
		/// </summary>
		public int GetKeyedValueCount()
		{
			// The list holds KeyedValue objects, and the three accessors below each read one of
			// their values by index.
			int value = processor.GetMailboxList().Count;
			return value;
		}

		public string GetKeyedValueThird(int index)
		{
			// Index goes to the list unchecked; the item is cast to KeyedValue before
			// GetThirdValue is called.
			string value = ((KeyedValue)processor.GetMailboxList()[index]).GetThirdValue();
			return value;
		}

		public string GetKeyedValueFirst(int index)
		{
			// Returns GetFirstValue() of the item at that index.
			string value = ((KeyedValue)processor.GetMailboxList()[index]).GetFirstValue();
			return value;
		}

		public string GetKeyedValueSecond(int index)
		{
			// Returns GetSecondValue() of the item at that index.
			string value = ((KeyedValue)processor.GetMailboxList()[index]).GetSecondValue();
			return value;
		}

		public int GetMessageKind()
		{
			// Reads the processor's mail port as the message kind.
			int value = processor.GetMailPort();
			return value;
		}

		public void SetMessageKind(int messageKind)
		{
			try
			{
				// The integer goes to SetMailPort unchanged.
				processor.SetMailPort(messageKind);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessagePath()
		{
			// Reads the mail server string, which the constructor set to empty.
			string value = processor.GetMailServer();
			return value;
		}

		public void SetMessagePath(string path)
		{
			try
			{
				// Stored through SetMailServer.
				processor.SetMailServer(path);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public byte[] GetMessageData()
		{
			// Returns whatever array GetMessageBytes gives; nothing is cloned on this path.
			byte[] value = processor.GetMessageBytes();
			return value;
		}

		public void SetMessageData(byte[] data)
		{
			try
			{
				// The caller's array is passed as given, without the Clone that the attachment and
				// certificate setters use.
				processor.SetMessageBytes(data);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetMessageData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Stores the SliceBytes result for the given offset and length.
				processor.SetMessageBytes(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetMessageDataText(string data)
		{
			try
			{
				// Encodes the text with EncodingHelper.EncodeDefault before storing it as the
				// message bytes.
				processor.SetMessageBytes(EncodingHelper.EncodeDefault(data));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageContentType()
		{
			// The value comes from the processor's GetMessageContentEncoding().
			string value = processor.GetMessageContentEncoding();
			return value;
		}

		public string GetMessageEncoding()
		{
			// The value comes from the processor's GetMessageContentType().
			string text = processor.GetMessageContentType();
			return text;
		}

		public int GetMessageSize()
		{
			// Returns the processor's GetMessageCount() as the size.
			int value = processor.GetMessageCount();
			return value;
		}

		public string GetMessageDescription()
		{
			// GetMessageDate() is read and converted with as string, so a non-string value becomes
			// null.
			var value = processor.GetMessageDate();
			return value as string;
		}

		public string GetMessageId()
		{
			// Returns the processor's internal-date string.
			string value = processor.GetMessageInternalDate();
			return value;
		}

		public string GetMessageFileName()
		{
			// Returns the processor's message flags string.
			string value = processor.GetMessageFlags();
			return value;
		}

		public void SetMessageFileName(string fileName)
		{
			try
			{
				// The file name argument is written through SetMessageFlags.
				processor.SetMessageFlags(fileName);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageHeaders()
		{
			// Returns the processor's GetMessageFrom() string.
			string text = processor.GetMessageFrom();
			return text;
		}

		public void RemoveTextItem(int index)
		{
			// The text-item list holds TextAccumulator2 entries. Removal is unchecked here and not
			// converted.
			processor.GetMessageHeaders().RemoveAt(index);
		}

		public void ClearTextItems()
		{
			// Empties the text-item list held by the processor.
			processor.GetMessageHeaders().Clear();
		}

		public void AddTextItem()
		{
			// Appends an empty TextAccumulator2; its label and text can then be set by index.
			processor.GetMessageHeaders().Add(new TextAccumulator2());
		}

		public void AddTextItem(string name, string value)
		{
			// Appends an entry built from name and value; its index is the previous count.
			processor.GetMessageHeaders().Add(new TextAccumulator2(name, value));
		}

		public int GetTextItemCount()
		{
			// Bounds for the text-item indexes: 0 through this count minus one.
			int value = processor.GetMessageHeaders().Count;
			return value;
		}

		public string GetTextItemLabel(int index)
		{
			// Returns GetFrameworkLabel() of the entry, cast to TextAccumulator2.
			string value = ((TextAccumulator2)processor.GetMessageHeaders()[index]).GetFrameworkLabel();
			return value;
		}

		/// <summary>
		/// Writes through SetText on the existing entry; the list shape does not change.
		/// </summary>
		public void SetTextItemText(int index, string val)
		{
			try
			{
				((TextAccumulator2)processor.GetMessageHeaders()[index]).SetText(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Reads the entry's buffer, which SetTextItemBuffer replaces.
		/// </summary>
		public string GetTextItemBuffer(int index)
		{
			string value = ((TextAccumulator2)processor.GetMessageHeaders()[index]).GetBuffer();
			return value;
		}

		/// <summary>
		/// Overwrites the buffer of the entry at that index.
		/// </summary>
		public void SetTextItemBuffer(int index, string val)
		{
			try
			{
				((TextAccumulator2)processor.GetMessageHeaders()[index]).SetBuffer(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageDate()
		{
			// Returns the processor's combined headers string.
			string value = processor.GetMessageHeadersString();
			return value;
		}

		public void SetMessageDate(string date)
		{
			try
			{
				// The date string is stored through SetMessageHeadersString.
				processor.SetMessageHeadersString(date);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageFlags()
		{
			// Returns the processor's message id.
			string value = processor.GetMessageId();
			return value;
		}

		public int GetEntryCount()
		{
			// The entry list holds RecordEntry objects; this class only reads it, so its size
			// changes only inside the processor.
			int value = processor.GetMessageInfoList().Count;
			return value;
		}

		public string GetEntryOwner(int index)
		{
			// Returns the owner of the RecordEntry at the index.
			string value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetOwner();
			return value;
		}

		public string GetEntryLabel(int index)
		{
			// Returns the entry's label.
			string value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetLabel();
			return value;
		}

		public string GetEntryKind(int index)
		{
			// Becomes null if the entry's kind is not a string.
			var value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetKind();
			return value as string;
		}

		public string GetEntryName(int index)
		{
			// Returns the entry's name.
			string value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetName();
			return value;
		}

		public long GetEntrySize(int index)
		{
			// Returns the entry's size as a long.
			long value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetSize();
			return value;
		}

		public string GetEntryPath(int index)
		{
			// Returns the entry's path.
			string value = ((RecordEntry)processor.GetMessageInfoList()[index]).GetPath();
			return value;
		}

		public string GetMessageFrom()
		{
			// Reads the processor's in-reply-to value.
			string text = processor.GetMessageInReplyTo();
			return text;
		}

		public string GetMessageInReplyTo()
		{
			// Reads the processor's uid value.
			string value = processor.GetMessageUid();
			return value;
		}

		public int GetRecordCount()
		{
			// The record list holds DataRecord objects and is read-only from this class.
			int value = processor.GetMessagePartList().Count;
			return value;
		}

		public string GetRecordQuery(int index)
		{
			// Returns the record's query string.
			string value = ((DataRecord)processor.GetMessagePartList()[index]).GetQuery();
			return value;
		}

		public string GetRecordHost(int index)
		{
			// Returns the record's host.
			string text = ((DataRecord)processor.GetMessagePartList()[index]).GetHost();
			return text;
		}

		public string GetRecordPath(int index)
		{
			// Returns the record's path.
			string text = ((DataRecord)processor.GetMessagePartList()[index]).GetPath();
			return text;
		}

		public string GetRecordUrl(int index)
		{
			// Returns the record's URL text.
			string text = ((DataRecord)processor.GetMessagePartList()[index]).GetUrl();
			return text;
		}

		public string GetRecordLabel(int index)
		{
			// Returns the record's label.
			string value = ((DataRecord)processor.GetMessagePartList()[index]).GetFrameworkLabel();
			return value;
		}

		public string GetRecordSubject(int index)
		{
			// Returns the record's subject.
			string value = ((DataRecord)processor.GetMessagePartList()[index]).GetSubject();
			return value;
		}

		public string GetRecordLookupText(int index)
		{
			// Returns the record's lookup text.
			string value = ((DataRecord)processor.GetMessagePartList()[index]).GetLookupText();
			return value;
		}

		public string GetRecordPassword(int index)
		{
			// Returns the record's stored password string as is.
			string value = ((DataRecord)processor.GetMessagePartList()[index]).GetPassword();
			return value;
		}

		public long GetRecordPort(int index)
		{
			// The port comes back as a long, not an int.
			long value = ((DataRecord)processor.GetMessagePartList()[index]).GetPort();
			return value;
		}

		public int GetDisplayTextCount()
		{
			// The display-text list comes from GetRecipients() and holds DisplayText entries;
			// entries can be edited here but not added or removed.
			int value = processor.GetRecipients().Count;
			return value;
		}

		public string GetDisplayFragment(int index)
		{
			// Null if the fragment is not a string.
			var value = ((DisplayText)processor.GetRecipients()[index]).GetFragment();
			return value as string;
		}

		/// <summary>
		/// Sets the fragment on the existing entry in place.
		/// </summary>
		public void SetDisplayFragment(int index, string val)
		{
			try
			{
				((DisplayText)processor.GetRecipients()[index]).SetFragment(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetDisplayValue(int index)
		{
			// Returns the entry's value.
			string value = ((DisplayText)processor.GetRecipients()[index]).GetValue();
			return value;
		}

		/// <summary>
		/// Replaces the entry's value.
		/// </summary>
		public void SetDisplayValue(int index, string val)
		{
			try
			{
				((DisplayText)processor.GetRecipients()[index]).SetValue(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetDisplaySeparator(int index)
		{
			// Returns the entry's separator.
			string text = ((DisplayText)processor.GetRecipients()[index]).GetSeparator();
			return text;
		}

		/// <summary>
		/// Replaces the entry's separator string.
		/// </summary>
		public void SetDisplaySeparator(int index, string val)
		{
			try
			{
				((DisplayText)processor.GetRecipients()[index]).SetSeparator(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetDisplayCount(int index)
		{
			// Returns the entry's count.
			int value = ((DisplayText)processor.GetRecipients()[index]).GetCount();
			return value;
		}

		/// <summary>
		/// The integer is stored on the entry without checks here.
		/// </summary>
		public void SetDisplayCount(int index, int val)
		{
			try
			{
				((DisplayText)processor.GetRecipients()[index]).SetCount(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageReplyTo()
		{
			// Returns the processor's reply-to value.
			string value = processor.GetMessageReplyTo();
			return value;
		}

		public string GetMessageSubject()
		{
			// The subject text comes from GetMessageSender().
			string value = processor.GetMessageSender();
			return value;
		}

		public string GetToText()
		{
			// Reads the processor's message set, which starts empty.
			string value = processor.GetMessageSet();
			return value;
		}

		public void SetToText(string to)
		{
			try
			{
				// Stored through SetMessageSet.
				processor.SetMessageSet(to);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public long GetMessageUid()
		{
			// Returns the processor's message size as a long.
			long value = processor.GetMessageSize();
			return value;
		}

		public string GetMessageUniqueId()
		{
			// Returns the processor's message subject string.
			string value = processor.GetMessageSubject();
			return value;
		}

		public string GetUri()
		{
			// Returns the processor's message text.
			string value = processor.GetMessageText();
			return value;
		}

		public void SetUri(string uri)
		{
			try
			{
				// Stores the URI through SetMessageText.
				processor.SetMessageText(uri);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public bool GetUsedFlag()
		{
			// Reads the overwrite flag, which starts false.
			bool value = processor.GetOverwrite();
			return value;
		}

		public void SetUsedFlag(bool used)
		{
			try
			{
				// Writes the overwrite flag.
				processor.SetOverwrite(used);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetUserId()
		{
			// Reads GetPassword(), which starts empty.
			var text = processor.GetPassword();
			return text as string;
		}

		public void SetUserId(string userId)
		{
			try
			{
				// Stored through SetPassword.
				processor.SetPassword(userId);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public bool GetVisibleFlag()
		{
			// The getter reads IsPeekMode(), while the setter below calls SetPlainText(), a
			// different processor member.
			bool value = processor.IsPeekMode();
			return value;
		}

		public void SetVisibleFlag(bool visible)
		{
			try
			{
				// Writes SetPlainText; GetVisibleFlag does not read this member.
				processor.SetPlainText(visible);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetMessageCount()
		{
			// Returns the processor's recent-message count.
			int value = processor.GetRecentMessageCount();
			return value;
		}

		public void RemovePart(int index)
		{
			// The part list is the collection that HasValidHeader() returns; it holds PgpKey
			// entries like the attachment list, and removal errors are not converted.
			processor.HasValidHeader().RemoveAt(index);
		}

		public void ClearParts()
		{
			// Empties the part list; the attachment list is a separate collection and keeps its
			// entries.
			processor.HasValidHeader().Clear();
		}

		public void AddPart(string part)
		{
			// Like the AddAttachment overloads, each AddPart appends one new PgpKey whose index is
			// the previous count.
			processor.HasValidHeader().Add(new PgpKey(part));
		}

		public void AddPart(byte[] part)
		{
			// Clones the array, or passes null through.
			processor.HasValidHeader().Add(new PgpKey((part != null) ? ((byte[])part.Clone()) : null));
		}

		public void AddPart(string name, string value)
		{
			// Builds the entry from a name and a value.
			processor.HasValidHeader().Add(new PgpKey(name, value));
		}

		public void AddPart(string name, string value, string type, string encoding)
		{
			// The four strings go to the PgpKey constructor in the order received.
			processor.HasValidHeader().Add(new PgpKey(name, value, type, encoding));
		}

		public void AddPart(byte[] part, string value)
		{
			// Only the byte array is cloned.
			processor.HasValidHeader().Add(new PgpKey((part != null) ? ((byte[])part.Clone()) : null, value));
		}

		public int GetPartCount()
		{
			// Bounds for the part indexes below.
			int value = processor.HasValidHeader().Count;
			return value;
		}

		public string GetPartPublicText(int index)
		{
			// Exports the public text of the part key.
			string value = ((PgpKey)processor.HasValidHeader()[index]).ExportPublicText();
			return value;
		}

		public byte[] GetPartSignatureBytes(int index)
		{
			// Hard cast: a non-byte-array, non-null value throws InvalidCastException.
			byte[] result = (byte[])((PgpKey)processor.HasValidHeader()[index]).GetSignatureBytes();
			return result;
		}

		/// <summary>
		/// Same decoding as GetAttachmentSignatureString, but on the part list.
		/// </summary>
		public string GetPartSignatureString(int index)
		{
			string value;

			try
			{
				// Uses the processor's signing certificate, read through a SessionBase cast, to
				// decode the bytes with CodecHelper.GetString.
				value = CodecHelper.GetString(((PgpKey)processor.HasValidHeader()[index]).GetSignatureBytes(), ((SessionBase)processor).GetSigningCertificate());
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
			return value;
		}

		/// <summary>
		/// Imports a clone of val, so the caller's later changes do not reach the key.
		/// </summary>
		public void SetPartBytes(int index, byte[] val)
		{
			try
			{
				((PgpKey)processor.HasValidHeader()[index]).ImportAllBytes((val != null) ? ((byte[])val.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Imports the SliceBytes range of val; the bounds are not checked here.
		/// </summary>
		public void SetPartBytes(int index, byte[] val, int valOff, int valLen)
		{
			try
			{
				((PgpKey)processor.HasValidHeader()[index]).ImportAllBytes(EncodingHelper.SliceBytes(val, valOff, valLen));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Encodes with EncodingHelper.EncodeDefault, then imports the bytes.
		/// </summary>
		public void SetPartText(int index, string val)
		{
			try
			{
				((PgpKey)processor.HasValidHeader()[index]).ImportAllBytes(EncodingHelper.EncodeDefault(val));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetPartSecretKeyText(int index)
		{
			// Null if the secret-key value is not a string.
			var value = ((PgpKey)processor.HasValidHeader()[index]).GetSecretKeyText();
			return value as string;
		}

		public string GetPartKeyIdText(int index)
		{
			// Returns the part's key-id text.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetKeyIdText();
			return value;
		}

		public string GetPartHashText(int index)
		{
			// Here the hash is passed through as string, unlike the attachment form.
			var value = ((PgpKey)processor.HasValidHeader()[index]).GetHashText();
			return value as string;
		}

		public string GetPartOwnerText(int index)
		{
			// Returns the part's owner text.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetOwnerText();
			return value;
		}

		public string GetPartKeyIdentity(int index)
		{
			// Null if the identity value is not a string.
			var value = ((PgpKey)processor.HasValidHeader()[index]).GetKeyIdentity();
			return value as string;
		}

		/// <summary>
		/// Updates the identity on the existing entry.
		/// </summary>
		public void SetPartKeyIdentity(int index, string val)
		{
			try
			{
				((PgpKey)processor.HasValidHeader()[index]).SetKeyIdentity(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetPartUserIdListing(int index)
		{
			// Null if the listing is not a string.
			var value = ((PgpKey)processor.HasValidHeader()[index]).GetUserIdListing();
			return value as string;
		}

		public string GetPartName(int index)
		{
			// Returns the part's name.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetName();
			return value;
		}

		public int GetPartFrameworkLabel(int index)
		{
			// Returns the part's integer label.
			int value = ((PgpKey)processor.HasValidHeader()[index]).GetFrameworkLabel();
			return value;
		}

		public bool HasPartValidSignature(int index)
		{
			// Returns the part key's own signature result.
			bool value = ((PgpKey)processor.HasValidHeader()[index]).HasValidSignature();
			return value;
		}

		public string GetPartSignatureListing(int index)
		{
			// Returns the part's signature listing.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetSignatureListing();
			return value;
		}

		public bool HasPartSecretKey(int index)
		{
			// Reports whether the part has a secret key.
			bool value = ((PgpKey)processor.HasValidHeader()[index]).HasSecretKey();
			return value;
		}

		public string GetPartTrustText(int index)
		{
			// Returns the part's trust text.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetTrustText();
			return value;
		}

		public int GetPartTrustLevel(int index)
		{
			// Returns the part's trust level.
			int value = ((PgpKey)processor.HasValidHeader()[index]).GetTrustLevel();
			return value;
		}

		public string GetPartFingerprint(int index)
		{
			// Returns the part's fingerprint in hex.
			string value = ((PgpKey)processor.HasValidHeader()[index]).GetFingerprintHex();
			return value;
		}

		/// <summary>
		/// Calls ImportUserId on the existing part.
		/// </summary>
		public void SetPartUserId(int index, string val)
		{
			try
			{
				((PgpKey)processor.HasValidHeader()[index]).ImportUserId(val);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetMessageText()
		{
			// Reads the sort criteria, which start empty.
			string value = processor.GetSortCriteria();
			return value;
		}

		public void SetSearchText(string searchText)
		{
			try
			{
				// The search text is stored as the sort criteria.
				processor.SetSortCriteria(searchText);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Installs an empty CertificateRecord as the trusted certificate, replacing the previous
		/// one.
		/// </summary>
		public void ResetTrustedCert()
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCert(string certificate)
		{
			try
			{
				// Each LoadTrustedCert overload builds a new CertificateRecord and replaces the
				// current one as a whole.
				processor.SetTrustedServerCertificate(new CertificateRecord(certificate));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCert(byte[] certificate)
		{
			try
			{
				// Clones the encoded certificate, or passes null.
				processor.SetTrustedServerCertificate(new CertificateRecord((certificate != null) ? ((byte[])certificate.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// storeType takes the numbers 0 to 17 that GetTrustedCertStoreTypeName translates.
		/// </summary>
		public void LoadTrustedCert(int storeType, string store, string password, string subject)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCert(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				// Only the encoded bytes are cloned; the store path and password are strings.
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				// Clones the store bytes before building the record.
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCert(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				// Clones both arrays independently; either may be null.
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// The GetTrustedServerCertificate() accessors act on the trusted certificate that is loaded now. Loading another
		/// one replaces what they return.
		/// </summary>
		public string GetTrustedCertValidFrom()
		{
			// Returns the valid-from text of the currently loaded record.
			string text = processor.GetTrustedServerCertificate().GetValidFromText();
			return text;
		}

		public byte[] GetTrustedCertExportData()
		{
			// as byte[] gives null for a value that is not a byte array.
			byte[] result = processor.GetTrustedServerCertificate().GetExportData() as byte[];
			return result;
		}

		/// <summary>
		/// Unlike LoadTrustedCert, this loads data into the existing record instead of replacing
		/// it.
		/// </summary>
		public void LoadTrustedCertData(byte[] data)
		{
			try
			{
				processor.GetTrustedServerCertificate().LoadFromData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCertData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Loads the SliceBytes range into the same existing record.
				processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadTrustedCertText(string data)
		{
			try
			{
				// Encodes the text first with EncodingHelper.EncodeDefault.
				processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(data));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertValidTo()
		{
			// Null if the valid-to value is not a string.
			var text = processor.GetTrustedServerCertificate().GetValidToText();
			return text as string;
		}

		public string GetTrustedCertEnhancedKeyUsage()
		{
			string value = processor.GetTrustedServerCertificate().GetEnhancedKeyUsage();
			return value;
		}

		public void SetTrustedCertEnhancedKeyUsage(string usage)
		{
			try
			{
				// Edits the current record in place.
				processor.GetTrustedServerCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertSshPublicKey()
		{
			// Returns the SSH form of the public key.
			string value = processor.GetTrustedServerCertificate().GetSshPublicKey();
			return value;
		}

		public string GetTrustedCertSerialNumber()
		{
			// Returns the serial number text.
			string value = processor.GetTrustedServerCertificate().GetSerialNumber();
			return value;
		}

		public string GetTrustedCertTextData()
		{
			// Returns the record's text data.
			string value = processor.GetTrustedServerCertificate().GetTextData();
			return value;
		}

		public bool TrustedCertHasPrivateKey()
		{
			// Returns the record's HasPrivateKey() result.
			bool value = processor.GetTrustedServerCertificate().HasPrivateKey();
			return value;
		}

		public string GetTrustedCertKeyContainer()
		{
			// Returns the key container name.
			string text = processor.GetTrustedServerCertificate().GetKeyContainer();
			return text;
		}

		public string GetTrustedCertCharData()
		{
			// Returns the record's character data.
			string value = processor.GetTrustedServerCertificate().GetCharData();
			return value;
		}

		public string GetTrustedCertKeyAlgorithm()
		{
			// Returns the algorithm name.
			string value = processor.GetTrustedServerCertificate().GetKeyAlgorithmName();
			return value;
		}

		public void SetTrustedCertKeyAlgorithm(string algorithm)
		{
			try
			{
				// Sets the algorithm on the current record.
				processor.GetTrustedServerCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetTrustedCertVersion()
		{
			// Returns the certificate version number.
			int value = processor.GetTrustedServerCertificate().GetVersion();
			return value;
		}

		public string GetTrustedCertFriendlyName()
		{
			// Returns the friendly name.
			string value = processor.GetTrustedServerCertificate().GetFriendlyName();
			return value;
		}

		public string GetTrustedCertSubjectSummary()
		{
			// Returns the subject summary.
			string value = processor.GetTrustedServerCertificate().GetSubjectSummary();
			return value;
		}

		public byte[] GetTrustedCertStoreBytes()
		{
			// Null if the store bytes are not a byte array.
			byte[] result = processor.GetTrustedServerCertificate().GetStoreBytes() as byte[];
			return result;
		}

		public void SetTrustedCertStoreData(byte[] store)
		{
			try
			{
				// Stores a clone of the array, or null.
				processor.GetTrustedServerCertificate().SetStoreData((store != null) ? ((byte[])store.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetTrustedCertStoreData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Stores the SliceBytes range.
				processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetTrustedCertStoreText(string store)
		{
			try
			{
				// Encodes the text with EncodingHelper.EncodeDefault before storing it.
				processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertDotNetLabel()
		{
			// Null if the label value is not a string.
			var value = processor.GetTrustedServerCertificate().GetDotNetLabelText();
			return value as string;
		}

		public void SetTrustedCertStorePath(string storePath)
		{
			try
			{
				// Sets the path on the current record.
				processor.GetTrustedServerCertificate().SetStorePath(storePath);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetTrustedCertStoreType()
		{
			// Returns the number in the 0 to 17 table.
			int value = processor.GetTrustedServerCertificate().GetStoreType();
			return value;
		}

		/// <summary>
		/// For example, 6 returns "PEMKEY_FILE", and 18 or a negative value ends as a
		/// ResultCodeException.
		/// </summary>
		public string GetTrustedCertStoreTypeName()
		{
			int value;

			try
			{
				value = GetTrustedCertStoreType();
				switch (value)
				{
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
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetTrustedCertStoreType(int storeType)
		{
			try
			{
				// No range check here.
				processor.GetTrustedServerCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse of GetTrustedCertStoreTypeName: "PEMKEY_FILE" becomes
		/// SetTrustedCertStoreType(6), and reading the name back gives the same text.
		/// </summary>
		public void SetTrustedCertStoreTypeName(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The numeric arguments to TrimText are used as they stand; the switch compares
				// TrimText's output.
				switch (EnumParser.TrimText<string>(storeType, 1017, 1008))
				{
					case "USER":
						SetTrustedCertStoreType(0);
						return;
					case "MACHINE":
						SetTrustedCertStoreType(1);
						return;
					case "PFXFILE":
						SetTrustedCertStoreType(2);
						return;
					case "PFXBLOB":
						SetTrustedCertStoreType(3);
						return;
					case "JKSFILE":
						SetTrustedCertStoreType(4);
						return;
					case "JKSBLOB":
						SetTrustedCertStoreType(5);
						return;
					case "PEMKEY_FILE":
						SetTrustedCertStoreType(6);
						return;
					case "PEMKEY_BLOB":
						SetTrustedCertStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						SetTrustedCertStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						SetTrustedCertStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						SetTrustedCertStoreType(10);
						return;
					case "P7BFILE":
						SetTrustedCertStoreType(11);
						return;
					case "P7BBLOB":
						SetTrustedCertStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						SetTrustedCertStoreType(13);
						return;
					case "PPKFILE":
						SetTrustedCertStoreType(14);
						return;
					case "PPKBLOB":
						SetTrustedCertStoreType(15);
						return;
					case "XMLFILE":
						SetTrustedCertStoreType(16);
						return;
					case "XMLBLOB":
						SetTrustedCertStoreType(17);
						return;
				}
				// The message quotes the original argument.
				throw new ConnectionException(string.Concat("The Enum string value '", storeType, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertSubjectName()
		{
			// Returns the subject name.
			string value = processor.GetTrustedServerCertificate().GetSubjectName();
			return value;
		}

		public void LoadTrustedCertBySubject(string subject)
		{
			try
			{
				// Loads into the existing record by subject text.
				processor.GetTrustedServerCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertSubjectAltName()
		{
			// Returns the alternative-name text.
			string value = processor.GetTrustedServerCertificate().GetSubjectAltNameText();
			return value;
		}

		public string GetTrustedCertThumbprint()
		{
			// Returns the thumbprint text.
			string value = processor.GetTrustedServerCertificate().GetThumbprintText();
			return value;
		}

		public string GetTrustedCertIssuer()
		{
			// Returns the issuer text.
			string text = processor.GetTrustedServerCertificate().GetIssuerText();
			return text;
		}

		public string GetTrustedCertKeyUsageText()
		{
			// Returns the key-usage text.
			string text = processor.GetTrustedServerCertificate().GetKeyUsageText();
			return text;
		}

		public void SetTrustedCertKeyUsageText(string usage)
		{
			try
			{
				// Sets the text form of key usage.
				processor.GetTrustedServerCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetTrustedCertKeyUsageFlags()
		{
			// The numeric form of key usage, read independently of the text form.
			int value = processor.GetTrustedServerCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetTrustedCertKeyUsageFlags(int flags)
		{
			try
			{
				// Stored without checks here.
				processor.GetTrustedServerCertificate().SetKeyUsageFlags(flags);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetTrustedCertPrivateKeyName()
		{
			// Returns the private-key name.
			string value = processor.GetTrustedServerCertificate().GetPrivateKeyName();
			return value;
		}

		/// <summary>
		/// Replaces the client certificate with a new CertificateRecord. GetSslClientCertificate() returns the record
		/// that the client certificate accessors below use.
		/// </summary>
		public void ResetClientCert()
		{
			// After this reset, the client certificate accessors below read and edit the new empty
			// record.
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(string certificate)
		{
			try
			{
				// Each LoadClientCert overload replaces the record as a whole, in the same way as
				// LoadTrustedCert.
				processor.SetSslClientCertificate(new CertificateRecord(certificate));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(byte[] certificate)
		{
			try
			{
				// Clones the encoded bytes, or passes null.
				processor.SetSslClientCertificate(new CertificateRecord((certificate != null) ? ((byte[])certificate.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(int storeType, string store, string password, string subject)
		{
			try
			{
				// storeType follows the same 0 to 17 table as GetClientCertStoreTypeName.
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				// Only the encoded array is cloned.
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				// Clones the store array.
				processor.SetSslClientCertificate(new CertificateRecord(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCert(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				// Clones both arrays independently.
				processor.SetSslClientCertificate(new CertificateRecord(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertValidFrom()
		{
			// Null if the value is not a string.
			var value = processor.GetSslClientCertificate().GetValidFromText();
			return value as string;
		}

		public byte[] GetClientCertExportData()
		{
			var item = processor.GetSslClientCertificate().GetExportData();
			// Hard cast, unlike the as byte[] in the trusted form: a non-byte-array value throws
			// InvalidCastException.
			return (byte[])item;
		}

		public void LoadClientCertData(byte[] data)
		{
			try
			{
				// Loads into the existing client record without replacing it.
				processor.GetSslClientCertificate().LoadFromData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCertData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Loads the SliceBytes range.
				processor.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadClientCertText(string data)
		{
			try
			{
				// Encodes with EncodingHelper.EncodeDefault first.
				processor.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(data));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertValidTo()
		{
			// Returns the valid-to text.
			string text = processor.GetSslClientCertificate().GetValidToText();
			return text;
		}

		public string GetClientCertEnhancedKeyUsage()
		{
			var value = processor.GetSslClientCertificate().GetEnhancedKeyUsage();
			// Null if the value is not a string.
			return value as string;
		}

		public void SetClientCertEnhancedKeyUsage(string usage)
		{
			try
			{
				// Edits the current client record.
				processor.GetSslClientCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertSshPublicKey()
		{
			// Returns the SSH public key text.
			string text = processor.GetSslClientCertificate().GetSshPublicKey();
			return text;
		}

		public string GetClientCertSerialNumber()
		{
			// Returns the serial number.
			string text = processor.GetSslClientCertificate().GetSerialNumber();
			return text;
		}

		public string GetClientCertTextData()
		{
			// Null if the text data is not a string.
			var value = processor.GetSslClientCertificate().GetTextData();
			return value as string;
		}

		public bool ClientCertHasPrivateKey()
		{
			// Returns the record's HasPrivateKey() result.
			bool value = processor.GetSslClientCertificate().HasPrivateKey();
			return value;
		}

		public string GetClientCertKeyContainer()
		{
			// Returns the key container.
			string value = processor.GetSslClientCertificate().GetKeyContainer();
			return value;
		}

		public string GetClientCertCharData()
		{
			// Null if the character data is not a string.
			var text = processor.GetSslClientCertificate().GetCharData();
			return text as string;
		}

		public string GetClientCertKeyAlgorithm()
		{
			// Null if the algorithm name is not a string.
			var text = processor.GetSslClientCertificate().GetKeyAlgorithmName();
			return text as string;
		}

		public void SetClientCertKeyAlgorithm(string algorithm)
		{
			try
			{
				// Sets the algorithm on the record.
				processor.GetSslClientCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetClientCertVersion()
		{
			// Returns the version.
			int value = processor.GetSslClientCertificate().GetVersion();
			return value;
		}

		public string GetClientCertFriendlyName()
		{
			// Returns the friendly name.
			string value = processor.GetSslClientCertificate().GetFriendlyName();
			return value;
		}

		public string GetClientCertSubjectSummary()
		{
			// Returns the subject summary.
			string value = processor.GetSslClientCertificate().GetSubjectSummary();
			return value;
		}

		public byte[] GetClientCertStoreBytes()
		{
			// Hard cast; throws InvalidCastException for a value that is not a byte array.
			byte[] result = (byte[])processor.GetSslClientCertificate().GetStoreBytes();
			return result;
		}

		public void SetClientCertStoreData(byte[] store)
		{
			try
			{
				// Stores a clone, or null.
				processor.GetSslClientCertificate().SetStoreData((store != null) ? ((byte[])store.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetClientCertStoreData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Stores the SliceBytes range.
				processor.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetClientCertStoreText(string store)
		{
			try
			{
				// Encodes the text, then stores it.
				processor.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertDotNetLabel()
		{
			// Returns the label text.
			string value = processor.GetSslClientCertificate().GetDotNetLabelText();
			return value;
		}

		public void SetClientCertStorePath(string storePath)
		{
			try
			{
				// Sets the store path.
				processor.GetSslClientCertificate().SetStorePath(storePath);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetClientCertStoreType()
		{
			// Returns the number in the 0 to 17 table.
			int value = processor.GetSslClientCertificate().GetStoreType();
			return value;
		}

		/// <summary>
		/// Same table as the trusted form; for example, 2 returns "PFXFILE".
		/// </summary>
		public string GetClientCertStoreTypeName()
		{
			int value;

			try
			{
				value = GetClientCertStoreType();
				switch (value)
				{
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
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetClientCertStoreType(int storeType)
		{
			try
			{
				// No range check here.
				processor.GetSslClientCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse mapping; for example, "PFXFILE" becomes SetClientCertStoreType(2).
		/// </summary>
		public void SetClientCertStoreTypeName(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Uses its own numeric arguments to TrimText, which are passed as they stand.
				switch (EnumParser.TrimText<string>(storeType, 270, 263))
				{
					case "USER":
						SetClientCertStoreType(0);
						return;
					case "MACHINE":
						SetClientCertStoreType(1);
						return;
					case "PFXFILE":
						SetClientCertStoreType(2);
						return;
					case "PFXBLOB":
						SetClientCertStoreType(3);
						return;
					case "JKSFILE":
						SetClientCertStoreType(4);
						return;
					case "JKSBLOB":
						SetClientCertStoreType(5);
						return;
					case "PEMKEY_FILE":
						SetClientCertStoreType(6);
						return;
					case "PEMKEY_BLOB":
						SetClientCertStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						SetClientCertStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						SetClientCertStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						SetClientCertStoreType(10);
						return;
					case "P7BFILE":
						SetClientCertStoreType(11);
						return;
					case "P7BBLOB":
						SetClientCertStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						SetClientCertStoreType(13);
						return;
					case "PPKFILE":
						SetClientCertStoreType(14);
						return;
					case "PPKBLOB":
						SetClientCertStoreType(15);
						return;
					case "XMLFILE":
						SetClientCertStoreType(16);
						return;
					case "XMLBLOB":
						SetClientCertStoreType(17);
						return;
				}
				// The message quotes the original argument.
				throw new ConnectionException(string.Concat("The Enum string value '", storeType, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertSubjectName()
		{
			// Returns the subject name.
			string text = processor.GetSslClientCertificate().GetSubjectName();
			return text;
		}

		public void LoadClientCertBySubject(string subject)
		{
			try
			{
				// Loads into the existing record by subject.
				processor.GetSslClientCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertSubjectAltName()
		{
			// Returns the alternative-name text.
			string value = processor.GetSslClientCertificate().GetSubjectAltNameText();
			return value;
		}

		public string GetClientCertThumbprint()
		{
			// Stored as object, so as string gives null for any non-string.
			object value = processor.GetSslClientCertificate().GetThumbprintText();
			return value as string;
		}

		public string GetClientCertIssuer()
		{
			// Null if the issuer value is not a string.
			var value = processor.GetSslClientCertificate().GetIssuerText();
			return value as string;
		}

		public string GetClientCertKeyUsageText()
		{
			// Null if the value is not a string.
			var value = processor.GetSslClientCertificate().GetKeyUsageText();
			return value as string;
		}

		public void SetClientCertKeyUsageText(string usage)
		{
			try
			{
				// Sets the usage text on the record.
				processor.GetSslClientCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetClientCertKeyUsageFlags()
		{
			// Returns the usage flags.
			int value = processor.GetSslClientCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetClientCertKeyUsageFlags(int flags)
		{
			try
			{
				// Stored without checks here.
				processor.GetSslClientCertificate().SetKeyUsageFlags(flags);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetClientCertPrivateKeyName()
		{
			// Null if the value is not a string.
			var value = processor.GetSslClientCertificate().GetPrivateKeyName();
			return value as string;
		}

		/// <summary>
		/// GetPeerCertificate() gives the server certificate record. This class has no reset or load-by-store-type
		/// overloads for it, only data, store and subject loaders.
		/// </summary>
		public string GetServerCertValidFrom()
		{
			// Every server certificate accessor goes through GetPeerCertificate() on each call, so
			// none of them caches a record.
			string value = processor.GetPeerCertificate().GetValidFromText();
			return value;
		}

		public byte[] GetServerCertExportData()
		{
			// Null if the export data is not a byte array.
			var item = processor.GetPeerCertificate().GetExportData();
			return item as byte[];
		}

		public void LoadServerCertData(byte[] data)
		{
			try
			{
				// Loads a clone into the peer record in place.
				processor.GetPeerCertificate().LoadFromData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadServerCertData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Loads the SliceBytes range.
				processor.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void LoadServerCertText(string data)
		{
			try
			{
				// Encodes with EncodingHelper.EncodeDefault first.
				processor.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(data));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertValidTo()
		{
			// Returns the valid-to text.
			string text = processor.GetPeerCertificate().GetValidToText();
			return text;
		}

		public string GetServerCertEnhancedKeyUsage()
		{
			// Returns the enhanced key usage.
			string text = processor.GetPeerCertificate().GetEnhancedKeyUsage();
			return text;
		}

		public void SetServerCertEnhancedKeyUsage(string usage)
		{
			try
			{
				// Edits the peer record.
				processor.GetPeerCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertSshPublicKey()
		{
			// Returns the SSH public key.
			string text = processor.GetPeerCertificate().GetSshPublicKey();
			return text;
		}

		public string GetServerCertSerialNumber()
		{
			// Returns the serial number.
			string value = processor.GetPeerCertificate().GetSerialNumber();
			return value;
		}

		public string GetServerCertTextData()
		{
			// Null if the value is not a string.
			var text = processor.GetPeerCertificate().GetTextData();
			return text as string;
		}

		public bool ServerCertHasPrivateKey()
		{
			// Returns the peer record's HasPrivateKey() result.
			bool value = processor.GetPeerCertificate().HasPrivateKey();
			return value;
		}

		public string GetServerCertKeyContainer()
		{
			// Returns the key container.
			string value = processor.GetPeerCertificate().GetKeyContainer();
			return value;
		}

		public string GetServerCertCharData()
		{
			// Null if the value is not a string.
			var text = processor.GetPeerCertificate().GetCharData();
			return text as string;
		}

		public string GetServerCertKeyAlgorithm()
		{
			// Null if the value is not a string.
			var text = processor.GetPeerCertificate().GetKeyAlgorithmName();
			return text as string;
		}

		public void SetServerCertKeyAlgorithm(string algorithm)
		{
			try
			{
				// Sets the algorithm.
				processor.GetPeerCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetServerCertVersion()
		{
			// Returns the version.
			int value = processor.GetPeerCertificate().GetVersion();
			return value;
		}

		public string GetServerCertFriendlyName()
		{
			// Returns the friendly name.
			string text = processor.GetPeerCertificate().GetFriendlyName();
			return text;
		}

		public string GetServerCertSubjectSummary()
		{
			// Returns the subject summary.
			string value = processor.GetPeerCertificate().GetSubjectSummary();
			return value;
		}

		public byte[] GetServerCertStoreBytes()
		{
			// Hard cast to byte[].
			byte[] result = (byte[])processor.GetPeerCertificate().GetStoreBytes();
			return result;
		}

		public void SetServerCertStoreData(byte[] store)
		{
			try
			{
				// Stores a clone, or null.
				processor.GetPeerCertificate().SetStoreData((store != null) ? ((byte[])store.Clone()) : null);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetServerCertStoreData(byte[] value, int valueOffset, int valueLength)
		{
			try
			{
				// Stores the SliceBytes range.
				processor.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, valueOffset, valueLength));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetServerCertStoreText(string store)
		{
			try
			{
				// Encodes the text first.
				processor.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertDotNetLabel()
		{
			// Returns the label.
			string text = processor.GetPeerCertificate().GetDotNetLabelText();
			return text;
		}

		public void SetServerCertStorePath(string storePath)
		{
			try
			{
				// Sets the store path.
				processor.GetPeerCertificate().SetStorePath(storePath);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetServerCertStoreType()
		{
			// Returns the store type number.
			int value = processor.GetPeerCertificate().GetStoreType();
			return value;
		}

		/// <summary>
		/// Same 0 to 17 name table as the trusted and client forms.
		/// </summary>
		public string GetServerCertStoreTypeName()
		{
			int value;

			try
			{
				value = GetServerCertStoreType();
				switch (value)
				{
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
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetServerCertStoreType(int storeType)
		{
			try
			{
				// No range check here.
				processor.GetPeerCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse of GetServerCertStoreTypeName, for example "XMLBLOB" becomes 17.
		/// </summary>
		public void SetServerCertStoreTypeName(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The TrimText arguments are used as they stand.
				switch (EnumParser.TrimText<string>(storeType, 442, 435))
				{
					case "USER":
						SetServerCertStoreType(0);
						return;
					case "MACHINE":
						SetServerCertStoreType(1);
						return;
					case "PFXFILE":
						SetServerCertStoreType(2);
						return;
					case "PFXBLOB":
						SetServerCertStoreType(3);
						return;
					case "JKSFILE":
						SetServerCertStoreType(4);
						return;
					case "JKSBLOB":
						SetServerCertStoreType(5);
						return;
					case "PEMKEY_FILE":
						SetServerCertStoreType(6);
						return;
					case "PEMKEY_BLOB":
						SetServerCertStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						SetServerCertStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						SetServerCertStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						SetServerCertStoreType(10);
						return;
					case "P7BFILE":
						SetServerCertStoreType(11);
						return;
					case "P7BBLOB":
						SetServerCertStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						SetServerCertStoreType(13);
						return;
					case "PPKFILE":
						SetServerCertStoreType(14);
						return;
					case "PPKBLOB":
						SetServerCertStoreType(15);
						return;
					case "XMLFILE":
						SetServerCertStoreType(16);
						return;
					case "XMLBLOB":
						SetServerCertStoreType(17);
						return;
				}
				// The message quotes the original argument.
				throw new ConnectionException(string.Concat("The Enum string value '", storeType, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertSubjectName()
		{
			// Returns the subject name.
			string value = processor.GetPeerCertificate().GetSubjectName();
			return value;
		}

		public void LoadServerCertBySubject(string subject)
		{
			try
			{
				// Loads into the peer record by subject.
				processor.GetPeerCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertSubjectAltName()
		{
			// Returns the alternative-name text.
			string value = processor.GetPeerCertificate().GetSubjectAltNameText();
			return value;
		}

		public string GetServerCertThumbprint()
		{
			// Returns the thumbprint.
			string value = processor.GetPeerCertificate().GetThumbprintText();
			return value;
		}

		public string GetServerCertIssuer()
		{
			// Returns the issuer.
			string value = processor.GetPeerCertificate().GetIssuerText();
			return value;
		}

		public string GetServerCertKeyUsageText()
		{
			// Null if the value is not a string.
			var value = processor.GetPeerCertificate().GetKeyUsageText();
			return value as string;
		}

		public void SetServerCertKeyUsageText(string usage)
		{
			try
			{
				// Sets the usage text.
				processor.GetPeerCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetServerCertKeyUsageFlags()
		{
			// Returns the usage flags.
			int value = processor.GetPeerCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetServerCertKeyUsageFlags(int flags)
		{
			try
			{
				// Stored without checks here.
				processor.GetPeerCertificate().SetKeyUsageFlags(flags);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetServerCertPrivateKeyName()
		{
			// Null if the value is not a string.
			var value = processor.GetPeerCertificate().GetPrivateKeyName();
			return value as string;
		}

		public int GetSslStartMode()
		{
			// Returns the processor's start mode.
			int value = processor.GetStartMode();
			return value;
		}

		/// <summary>
		/// Maps 0 to 3 onto AUTOMATIC, IMPLICIT, EXPLICIT and NONE; the constructor's value of 3
		/// reads as "NONE", and anything else ends as a ResultCodeException.
		/// </summary>
		public string GetSslStartModeName()
		{
			int value;

			try
			{
				value = GetSslStartMode();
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
						throw new ConnectionException(string.Concat("The Enum value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetSslStartMode(int sslStartMode)
		{
			try
			{
				// The mode is written through GetRecipient, the same call the constructor makes
				// with 3.
				processor.GetRecipient(sslStartMode);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Inverse mapping; for example, "EXPLICIT" becomes SetSslStartMode(2).
		/// </summary>
		public void SetSslStartModeName(string sslStartMode)
		{
			try
			{
				if (sslStartMode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				switch (EnumParser.TrimText<string>(sslStartMode, 1022, 1015))
				{
					case "AUTOMATIC":
						SetSslStartMode(0);
						return;
					case "IMPLICIT":
						SetSslStartMode(1);
						return;
					case "EXPLICIT":
						SetSslStartMode(2);
						return;
					case "NONE":
						SetSslStartMode(3);
						return;
				}
				// The message quotes the original argument.
				throw new ConnectionException(string.Concat("The Enum string value '", sslStartMode, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public long GetMaxSize()
		{
			// Reads the processor's start byte as a long.
			long value = processor.GetStartByte();
			return value;
		}

		public void SetMaxSize(long limit)
		{
			try
			{
				// Written through SetStartByte without checks here.
				processor.SetStartByte(limit);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public int GetTimeout()
		{
			// Reads GetTimeoutSeconds(), which starts at 60 from the constructor.
			int value = processor.GetTimeoutSeconds();
			return value;
		}

		public void SetTimeout(int timeout)
		{
			try
			{
				// No range check here; 0 or negative values go to the processor as given.
				processor.SetTimeout(timeout);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public bool GetUpdateFlag()
		{
			// Reads the processor's uid mode.
			bool value = processor.GetUidMode();
			return value;
		}

		public void SetUpdateFlag(bool updateFlag)
		{
			try
			{
				// Writes the uid mode.
				processor.SetUidMode(updateFlag);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetLastReply()
		{
			// Returns the processor's uid-validity string.
			string value = processor.GetUidValidity();
			return value;
		}

		public string GetStartPath()
		{
			// Reads GetUser(), which starts empty.
			string text = processor.GetUser();
			return text;
		}

		public void SetStartPath(string startPath)
		{
			try
			{
				// Stored through SetUser.
				processor.SetUser(startPath);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void SetConfigText(string configText)
		{
			try
			{
				// The text goes to AddMessageFlags.
				processor.AddMessageFlags(configText);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Casts the processor to ImapClient before the call. An InvalidCastException from that
		/// cast is not converted.
		/// </summary>
		public void RefreshLocalFilePath()
		{
			try
			{
				((ImapClient)processor).GetLocalFilePath();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Calls the processor's Check. This class's own Check method calls SetFlags instead.
		/// </summary>
		public void Execute()
		{
			try
			{
				processor.Check();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshSigningCertificate()
		{
			try
			{
				// Called for its effect in the processor; nothing is returned to the caller.
				processor.GetSigningCertificate();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetConfigValue(string name)
		{
			string result;

			try
			{
				// Null when the processor's value for that name is not a string.
				result = processor.GetConfigValue(name) as string;
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
			return result;
		}

		/// <summary>
		/// Reaches MarkComplete through an ImapClient cast, which is not guarded.
		/// </summary>
		public void MarkComplete()
		{
			try
			{
				((ImapClient)processor).MarkComplete();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshSyncObject()
		{
			try
			{
				// Nothing is returned; only a ConnectionException is surfaced, as a
				// ResultCodeException.
				processor.GetSyncObject();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshEncryptionType()
		{
			try
			{
				// Returns nothing to the caller.
				processor.GetEncryptionType();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshLocalFile()
		{
			try
			{
				// Calls GetLocalFilePath directly, without the ImapClient cast used in
				// RefreshLocalFilePath.
				processor.GetLocalFilePath();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshTimeout()
		{
			try
			{
				// Returns nothing to the caller.
				processor.GetTimeoutValue();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Listen()
		{
			try
			{
				// Returns once the processor's ListenLoop returns.
				processor.ListenLoop();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshTargetFile()
		{
			try
			{
				// Returns nothing to the caller.
				processor.GetTargetFilePath();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void ParseValue(string text)
		{
			try
			{
				// The text goes to ParseIntValue2 unchanged.
				processor.ParseIntValue2(text);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void GenerateKeyParameters()
		{
			try
			{
				// Forwards to the processor method of the same name.
				processor.GenerateKeyParameters();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void WaitShort()
		{
			try
			{
				// Forwards to the processor method of the same name.
				processor.WaitShort();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Calls HasValidHeader through an ImapClient cast. The same member also serves as the
		/// part-list accessor elsewhere in this class.
		/// </summary>
		public void ValidateHeader()
		{
			try
			{
				((ImapClient)processor).HasValidHeader();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Complete()
		{
			try
			{
				// The processor's Expunge call.
				processor.Expunge();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Start()
		{
			try
			{
				// Calls FetchMessageHeaders.
				processor.FetchMessageHeaders();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Reload()
		{
			try
			{
				// Calls FetchMessageInfo.
				processor.FetchMessageInfo();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void ConvertString(string path)
		{
			try
			{
				// The path goes to StringToString.
				processor.StringToString(path);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Send(string text)
		{
			try
			{
				// The text goes to FetchPartHeaders.
				processor.FetchPartHeaders(text);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Stop()
		{
			try
			{
				// Calls FetchMessageText.
				processor.FetchMessageText();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void ThrowPendingErrors()
		{
			try
			{
				// Any pending error that the processor reports as a ConnectionException comes out
				// as a ResultCodeException.
				processor.ThrowPendingErrors();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Abort()
		{
			try
			{
				// Forwards to the processor's Abort.
				processor.Abort();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Refresh()
		{
			try
			{
				// Calls ListMailboxes.
				processor.ListMailboxes();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Synchronize()
		{
			try
			{
				// Calls ListSubscribedMailboxes.
				processor.ListSubscribedMailboxes();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public string GetValue(string name)
		{
			string result;

			try
			{
				// FormatLocalDate's result, or null if it is not a string.
				result = processor.FormatLocalDate(name) as string;
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
			return result;
		}

		public void Poll()
		{
			try
			{
				// Calls MoveToMailbox, with no arguments from this class.
				processor.MoveToMailbox();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Purge()
		{
			try
			{
				// Calls Noop, the same processor call that Begin makes.
				processor.Noop();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Open(string path)
		{
			try
			{
				// The path is passed to RenameMailbox.
				processor.RenameMailbox(path);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Check()
		{
			try
			{
				// Calls SetFlags, not the processor's Check, which Execute calls.
				processor.SetFlags();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Select(string text)
		{
			try
			{
				// The text goes to the processor's Search. Resume is the member that calls the
				// processor's Select.
				processor.Search(text);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Resume()
		{
			try
			{
				// Calls the processor's Select.
				processor.Select();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void DecodeString(string path, string headers)
		{
			try
			{
				// Both strings are forwarded in the same order.
				processor.DecodeString(path, headers);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void ProcessStream(System.IO.Stream stream)
		{
			try
			{
				// Casts the stream to StreamWrapper. Any other stream type throws
				// InvalidCastException, which is not converted; null casts to null and is passed
				// on.
				processor.SetMessageStream((StreamWrapper)stream);
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Finish()
		{
			try
			{
				// Calls StartIdle.
				processor.StartIdle();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Begin()
		{
			try
			{
				// Same Noop call as Purge.
				processor.Noop();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void Restart()
		{
			try
			{
				// Calls Subscribe.
				processor.Subscribe();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		public void RefreshDefaultHost()
		{
			try
			{
				// Returns nothing to the caller.
				processor.GetDefaultHost();
			}
			catch (ConnectionException e)
			{
				throw new ResultCodeException(e);
			}
		}

		/// <summary>
		/// Each virtual On method checks the listener once and forwards its arguments unchanged to
		/// one sink method. When no listener is set, the notification is dropped, and a subclass
		/// may override any of them.
		/// </summary>
		public virtual void OnMessageEvent(string uId, int size, string message)
		{
			if (listener != null)
			{
				// Forwards to OnStatusMessage.
				listener.OnStatusMessage(uId, size, message);
			}
		}

		public virtual void OnCountChanged(int statusCode)
		{
			if (listener != null)
			{
				// Forwards to OnProgress.
				listener.OnProgress(statusCode);
			}
		}

		public virtual void OnItemChanged(int index, string headers)
		{
			if (listener != null)
			{
				// Forwards to OnWarning.
				listener.OnWarning(index, headers);
			}
		}

		public virtual void OnTextChanged(string name, string value)
		{
			if (listener != null)
			{
				// Forwards to OnColumnValue.
				listener.OnColumnValue(name, value);
			}
		}

		public virtual void OnAttachmentAdded(string host, string port, string[] headers)
		{
			if (listener != null)
			{
				// Forwards the headers array itself, not a copy.
				listener.OnParametersSet(host, port, headers);
			}
		}

		public virtual void OnMailboxEvent(string tunnelHost, string tunnelPort, string customHeaders)
		{
			if (listener != null)
			{
				// Forwards to OnTableChanged.
				listener.OnTableChanged(tunnelHost, tunnelPort, customHeaders);
			}
		}

		public virtual void OnDeliveryEvent(string tunnelHost, string tunnelPort, string customHeaders)
		{
			if (listener != null)
			{
				// Forwards to OnSchemaChanged.
				listener.OnSchemaChanged(tunnelHost, tunnelPort, customHeaders);
			}
		}

		public virtual void OnFetchEvent(string attachmentID, string name, string entityHeaders, string contentType, string transferEncoding, long bytesTransferred)
		{
			if (listener != null)
			{
				// Forwards all six arguments to OnRowInserted.
				listener.OnRowInserted(attachmentID, name, entityHeaders, contentType, transferEncoding, bytesTransferred);
			}
		}

		public virtual void OnHeaderEvent(string messageId, long size, string from, string replyTo, string cc, string bcc, string date, string subject, string deliveryDate)
		{
			if (listener != null)
			{
				// Forwards all nine arguments to OnRowUpdated.
				listener.OnRowUpdated(messageId, size, from, replyTo, cc, bcc, date, subject, deliveryDate);
			}
		}

		public virtual void OnItemNamed(int index, string headers)
		{
			if (listener != null)
			{
				// Forwards to OnIndexed.
				listener.OnIndexed(index, headers);
			}
		}

		public virtual void OnSizeChanged(long connectionDuration, int statusCode)
		{
			if (listener != null)
			{
				// Forwards to OnBatchCompleted.
				listener.OnBatchCompleted(connectionDuration, statusCode);
			}
		}

		public virtual void OnDateChanged(string username, string password)
		{
			if (listener != null)
			{
				// Forwards both strings to OnCatalogLoaded.
				listener.OnCatalogLoaded(username, password);
			}
		}

		public virtual void OnRecipientChanged(string id, string callerId, string toNumber)
		{
			if (listener != null)
			{
				// Forwards to OnTransactionStarted.
				listener.OnTransactionStarted(id, callerId, toNumber);
			}
		}

		/// <summary>
		/// Arrays are passed by reference, so whatever the listener writes into the cancel elements
		/// is visible to the caller after this returns.
		/// </summary>
		public virtual void OnAttachmentData(byte[] responseAsByteArray, string from, string to, string subject, bool[] cancel)
		{
			if (listener != null)
			{
				listener.OnBlobReceived(responseAsByteArray, from, to, subject, cancel);
			}
		}

		public virtual void OnFolderRenamed(string response)
		{
			if (listener != null)
			{
				// Forwards to OnConnectionOpened.
				listener.OnConnectionOpened(response);
			}
		}

		public virtual void OnIndexChanged(int connectionID)
		{
			if (listener != null)
			{
				// Forwards to OnConnectionClosed.
				listener.OnConnectionClosed(connectionID);
			}
		}

		public virtual void OnFolderCreated(string connectionDuration)
		{
			if (listener != null)
			{
				// Forwards to OnQueryStarted.
				listener.OnQueryStarted(connectionDuration);
			}
		}

		public virtual void OnProgress(int id, long uid, int size, string direction)
		{
			if (listener != null)
			{
				// Forwards to OnQueryCompleted.
				listener.OnQueryCompleted(id, uid, size, direction);
			}
		}

		public virtual void OnQuotaChanged(string user, int connectionID)
		{
			if (listener != null)
			{
				// Forwards to OnTimeout.
				listener.OnTimeout(user, connectionID);
			}
		}

		/// <summary>
		/// The year of the date (the key pair XOR 111, as every caller passes it).
		/// </summary>
		internal static int DateFromParts(ref DateTime date, char first, short second)
		{
			// Traced: first 'a' is 97 and second 14, so 97 XOR 14 is 111 and the date's Year comes
			// back. Any pair whose XOR is not 111 returns 0. The ref date is only read.
			return (first ^ second) == 111 ? date.Year : 0;
		}

		/// <summary>
		/// Explicit interface member reachable only through IClientSession. It passes certificate,
		/// subject, issuer, status and accept to OnAttachmentData in that order, so the accept
		/// array reaches the listener as cancel.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnAttachmentData(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit interface member that sends the message to OnFolderRenamed, and from there to
		/// the listener's OnConnectionOpened.
		/// </summary>
		void IClientSession.uN(string message)
		{
			OnFolderRenamed(message);
		}
	}
}
