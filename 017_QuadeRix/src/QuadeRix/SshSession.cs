/*
 * Wraps a SecureShellClient2 instance behind a flat set of get/set methods and passes the client's
 * callbacks on to a replaceable IStreamErrorSink. The constructor creates the client and seeds it
 * with defaults, ignoring any ConnectionException. After that, most setters and actions forward
 * one call to the held client, often after casting it to SshClientSession, SshTransport or
 * SessionBase, and rethrow a ConnectionException as BusConnectException. Getters forward their
 * call without that wrapping. Several integer settings also have string forms, which are converted
 * through switch statements and through dictionaries that are built on first use and kept in
 * LookupTables.
 */
using System;
using System.Collections.Generic;

namespace QuadeRix {

	/// <summary>
	/// The constructor passes this instance twice when it creates the client. The On* methods at
	/// the end of the class hand events on to eventSink.
	/// </summary>
	internal class SshSession : ITokenWriter, IDisposable {
		
		/// <summary>
		/// Integer codes for the proxy type read and written by GetProxyType and SetProxyType. The
		/// name methods map only codes 0 to 3, to NONE, TUNNEL, SOCKS4 and SOCKS5.
		/// </summary>
		public const int ProxyNone = 0;
		
		public const int ProxyTunnel = 1;
		
		public const int ProxySocks4 = 2;
		
		public const int ProxySocks5 = 3;
		
		/// <summary>
		/// Codes 4 and 5 have no name in GetProxyTypeName, so reading either there throws.
		/// SetProxyType(int) still passes them through unchanged.
		/// </summary>
		public const int ProxyReserved4 = 4;
		
		public const int ProxyReserved5 = 5;
		
		/// <summary>
		/// Receives the forwarded callbacks. It may be null, in which case every On* method drops
		/// its event. SetListener can replace it at any time.
		/// </summary>
		private IStreamErrorSink eventSink;
		
		/// <summary>
		/// Holds the client that every member delegates to. The constructor sets it and Dispose
		/// clears it to null. Members cast its Value to SshClientSession, SshTransport or
		/// SessionBase depending on the setting they touch, so the created client must satisfy all
		/// of these casts.
		/// </summary>
		private ConnectorInfo.Holder clientHolder;
		
		#region - Constructors -
		/// <summary>
		///  SshSession constructor.
		///  Initializes the SshSession instance with default parameter values.
		/// </summary>
		public SshSession() : this(null){
		}
		#endregion
		
		/// <summary>
		/// The sink is stored before the client is constructed with this instance, so it is already
		/// in place during that construction.
		/// </summary>
		public SshSession(IStreamErrorSink sink) {
			clientHolder.Value = null;
			eventSink = null;
			eventSink = sink;
			// A ConnectionException from any step ends setup silently: the remaining defaults are
			// skipped and the instance is still returned. Construction alone does not show whether
			// every default was applied.
			try {
				clientHolder.Value = new SecureShellClient2(this, this);
				// Seeds the following in order: local port 0 (the value GetTimeout and SetTimeout
				// use), auth mode 2 (also written by SetAuthMethod, and produced by
				// SetAuthMethodName("PASSWORD")), the compression list, and the comma-separated
				// cipher list passed to SshTransport.SetCulture, which SetSendKeyDetail replaces
				// later.
				clientHolder.Value.SetLocalPort(0);
				((SshClientSession)clientHolder.Value).SetAuthMode(2);
				((SshTransport)clientHolder.Value).SetCompressionList("zlib,none");
				((SshTransport)clientHolder.Value).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
				// Calls GetConfigValue with an empty string and ignores the result. SetRemoteName
				// makes the same call with a caller's value, and LookupRecord returns the result
				// of a similar call.
				clientHolder.Value.GetConfigValue("");
				((SshTransport)clientHolder.Value).SetKeyExchangeAlgorithms("diffie-hellman-group14-sha1,diffie-hellman-group1-sha1,diffie-hellman-group-exchange-sha256,diffie-hellman-group-exchange-sha1");
				((SshTransport)clientHolder.Value).SetMacAlgorithms("hmac-sha1,hmac-md5,hmac-sha2-256,hmac-sha2-512,hmac-ripemd160,hmac-sha1-96,hmac-md5-96,hmac-sha2-256-96,hmac-sha2-512-96,hmac-ripemd160-96");
				// Seeds an empty response text, which SetRemoteUser replaces. The key exchange and
				// MAC lists set just before this have no setter in this class, so they keep these
				// values.
				clientHolder.Value.SetResponseText("");
				((SshTransport)clientHolder.Value).SetIntSetting(22);
				((SshTransport)clientHolder.Value).AddSignedElementId("");
				((SshClientSession)clientHolder.Value).SetCulture("");
				// Sets the timeout to 60; GetRemoteWindow reads it back via GetTimeoutSeconds and
				// SetRemoteWindow changes it. The lines just above seed the integer setting with
				// 22 (changed by SetRemoteRetries), an empty signed element id (SetRemoteScheme,
				// SendRequest) and an empty SshClientSession culture (SetRemoteBanner).
				clientHolder.Value.SetTimeout(60);
			} catch (ConnectionException) {
				// exception ignored
			}
		}
		
		/// <summary>
		///  Release the class's resource.
		/// </summary>
		public void Dispose() {
			// The null check makes a second Dispose a no-op. The other members read Value without
			// checking it, so they must not be called after Dispose.
			if( clientHolder.Value != null ) {
				clientHolder.Value.Dispose();
				clientHolder.Value = null;
			}
		}

		/// <summary>
		///  Set the event sink for the client.
		/// </summary>
		public void SetListener(IStreamErrorSink sink) {
			// Replaces the sink used by the On* methods; passing null turns forwarding off for
			// events raised afterwards.
			eventSink = sink;
		}

		/// <summary>
		///  Determine the connection status.
		///  true if the client has connected to a server or false otherwise.
		/// </summary>
		public bool IsConnected() {
			// Not wrapped: any exception from the client reaches the caller unchanged. Setters
			// differ, because they convert ConnectionException to BusConnectException.
			return clientHolder.Value.IsSessionConnected();
		}

		public void SetCompressionEnabled(bool enabled) {
			try {
				// Passes the flag straight to the client's OpenConnection.
				clientHolder.Value.OpenConnection(enabled);
			} catch (ConnectionException ex) {
				// This pattern is used by every fallible setter and action: the client's
				// ConnectionException becomes the argument of a new BusConnectException, so
				// callers see BusConnectException instead.
				throw new BusConnectException(ex);
			}
		}
		
		public void Connect() {
			try {
				// Gives the client a newly constructed FirewallSettings on each call, not any
				// settings held by this class.
				clientHolder.Value.ChangeFirewall(new FirewallSettings());
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}

		
		public bool IsKeepAliveEnabled() {
			// Like the proxy, cipher, MAC, port and host name accessors below, this calls
			// GetFirewallConfig again on every access instead of caching the config here.
			return clientHolder.Value.GetFirewallConfig().GetFrameworkLabel();
		}
		
		public void SetKeepAliveEnabled(bool enabled) {
			try {
				// Writes the flag through SetAutoDetect; IsKeepAliveEnabled reads the config
				// through GetFrameworkLabel.
				clientHolder.Value.GetFirewallConfig().SetAutoDetect(enabled);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		/// <summary>
		///  Get the enum value for the property 'HttpProxyType'.
		/// </summary>
		public int GetProxyType() {
			// Returns the raw code without checking it, so it may be any integer the config holds,
			// including 4 or 5.
			return clientHolder.Value.GetFirewallConfig().GetFirewallType();
		}
		
		/// <summary>
		///  Get the enum value as string for the property 'HttpProxyType'.
		///  the enum value representation.
		/// </summary>
		public string GetProxyTypeName()  {
			try {
				int type = this.GetProxyType();
				// Example: a stored 3 returns "SOCKS5". A stored 4 falls to the default case,
				// whose ConnectionException is caught just below and rethrown as
				// BusConnectException.
				switch(type) {
					
					case(0):
						return "NONE";
					case(1):
						return "TUNNEL";
					case(2):
						return "SOCKS4";
					case(3):
						return "SOCKS5";
						
					default:
						throw new ConnectionException("The Enum value '" + type + "' is invalid.");
				}
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		/// <summary>
		///  Set the enum value for the property 'HttpProxyType'.
		///  value the enum value of the property named.
		/// </summary>
		public void SetProxyType(int value) {
			try {
				// No range check here; any integer reaches SetFirewallType.
				clientHolder.Value.GetFirewallConfig().SetFirewallType(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		/// <summary>
		///  Set the enum value for the property 'HttpProxyType' using a string representation.
		///  value the enum value representation.
		/// </summary>
		public void SetProxyTypeName(string value) {
			try {
				// A null value is rejected up front and wrapped the same way as an unknown name.
				if( value == null ) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The comparisons use TrimText's result, not the raw input, and the numeric
				// arguments are passed as given. A null result counts as invalid.
				string type = EnumParser.TrimText<string>(value, 474, 467) as string;
				if( type != null ) {
					// CompareTo is culture-sensitive and case-sensitive, so only exact spellings
					// of the four names succeed after TrimText. For example, "SOCKS4" sets code 2.
					if( type.CompareTo("NONE") == 0 ) {
						this.SetProxyType(0);
					}
					else if( type.CompareTo("TUNNEL") == 0 ) {
						this.SetProxyType(1);
					}
					else if( type.CompareTo("SOCKS4") == 0 ) {
						this.SetProxyType(2);
					}
					else if( type.CompareTo("SOCKS5") == 0 ) {
						this.SetProxyType(3);
					}
					else {
						// The error text quotes the caller's original value, not the trimmed one.
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
				else {
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetCipherList()  {
			System.Collections.IEnumerable host = clientHolder.Value.GetFirewallConfig().GetHost();
			// The as conversion yields null when the config returns something other than a string,
			// instead of throwing.
			return host as string;
		}
		
		public void SetCipherList(string value) {
			try {
				// Stored through SetHost on the firewall config; GetCipherList reads it through
				// GetHost.
				clientHolder.Value.GetFirewallConfig().SetHost(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}

		
		public string GetMacList() {
			System.Collections.IEnumerable password = clientHolder.Value.GetFirewallConfig().GetPassword();
			// A direct cast: unlike GetCipherList, a non-string result throws InvalidCastException
			// instead of returning null.
			return (string)password;
		}
		
		public void SetMacList(string value) {
			try {
				// Written through SetPassword; GetMacList reads it through GetPassword.
				clientHolder.Value.GetFirewallConfig().SetPassword(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		
		public int GetPort() {
			return clientHolder.Value.GetFirewallConfig().GetPort();
		}
		
		public void SetPort(int value) {
			try {
				// No range check; the value goes to the config as given.
				clientHolder.Value.GetFirewallConfig().SetPort(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetHostName() {
			System.IComparable<string> user = clientHolder.Value.GetFirewallConfig().GetUser();
			// A direct cast of the user value, so a result that is not a string throws.
			return (string)user;
		}
		
		public void SetHostName(string value) {
			try {
				// Written through SetUser on the firewall config, the method whose read
				// counterpart GetUser is used by GetHostName.
				clientHolder.Value.GetFirewallConfig().SetUser(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		
		public string GetUserName() {
			// Reads the client's local host directly, not the firewall config. The direct cast
			// throws if the value is not a string.
			return (string)clientHolder.Value.GetLocalHost();
		}
		
		public void SetUserName(string value) {
			try {
				// SetLocalHost pairs with the GetLocalHost call in GetUserName.
				clientHolder.Value.SetLocalHost(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}

		
		public int GetTimeout() {
			// Reads the local port, which the constructor seeds with 0.
			return clientHolder.Value.GetLocalPort();
		}
		
		public void SetTimeout(int value) {
			try {
				// Writes that same local port value without a range check.
				clientHolder.Value.SetLocalPort(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		
		public object[] GetAllSettings() {
			// The array is sized from the Count returned by one GetHashtableKeys call and filled
			// by a second call with different char and int arguments. Both calls take the client's
			// HasValidHeader() result as input.
			object[] settings = new object[UserDataSettings.GetHashtableKeys<System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), 'î', 133).Count];
			// CopyTo starts at index 0, so the array lines up with the second call's entries when
			// both calls report the same count.
			UserDataSettings.GetHashtableKeys<System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), 'ϩ', 898).CopyTo(settings, 0);
			return settings;
		}
		
		public string GetSettingString(object key) {
			// Looks the key up in the table from HasValidHeader(), casts the entry to PsProperty
			// and returns its type name, or null when that name is not a string. The three sibling
			// methods below differ only in their trailing arguments and in which PsProperty member
			// they read.
			object typeName = ((PsProperty)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), key, 'ɋ', 544)).GetTypeName();
			return typeName as string;
		}
		
		public bool GetSettingBool(object key) {
			// Returns PsProperty.IsNull() for the entry, not a stored boolean value.
			return ((PsProperty)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), key, 'ś', 304)).IsNull();
		}
		
		public string GetSettingComparable(object key) {
			System.IComparable name = ((PsProperty)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), key, 'ͬ', 775)).GetName();
			// A direct cast: a non-string name throws InvalidCastException, whereas
			// GetSettingString and GetSettingObject return null in that case.
			return (string)name;
		}
		
		public string GetSettingObject(object key) {
			object valueText = ((PsProperty)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, System.Collections.Hashtable>(clientHolder.Value.HasValidHeader(), key, 'μ', 983)).GetValueText();
			// Returns the entry's value text through as, so the result is null when that text is
			// not a string.
			return valueText as string;
		}

		
		public string GetPassword() {
			// Returns the client's GetCurrentName result, or null when it is not a string.
			return clientHolder.Value.GetCurrentName() as string;
		}

		
		public int GetRetryCount() {
			// Calls GetEncryptionType on the client without a cast, which returns an int here;
			// GetSendKeyText calls it through the SshTransport cast and gets an IEnumerable.
			return clientHolder.Value.GetEncryptionType();
		}

		
		public int GetWindowSize() {
			// Reads GetSigningCertificate on the uncast client as an int; SetWindowSize writes
			// through SetAuthMode instead.
			return clientHolder.Value.GetSigningCertificate();
		}
		
		public void SetWindowSize(int value) {
			try {
				// Calls SetAuthMode as SetAuthMethod does, but without the SshClientSession cast.
				clientHolder.Value.SetAuthMode(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		
		public string GetPassphrase() {
			// A direct cast of GetDefaultHost, so a value that is not a string throws.
			return (string)(clientHolder.Value.GetDefaultHost());
		}
		
		public void AuthenticateNone() {
			try {
				// Every Authenticate* method passes a new CertificateRecord to SetHostKey2 and
				// picks the record constructor by the shape of its arguments; this one uses the
				// parameterless record. The SendAuth* methods build the same records but pass them
				// to SetHostKey.
				clientHolder.Value.SetHostKey2(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticatePassword(string name) {
			try {
				// The record is built from the single string as given.
				clientHolder.Value.SetHostKey2(new CertificateRecord(name));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticateKey(byte[] data) {
			try {
				// The array is cloned so later changes by the caller do not reach the record; a
				// null array is passed as null instead of being cloned.
				clientHolder.Value.SetHostKey2(new CertificateRecord(data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticateKeyEntry(int type, string strName, string strPassphrase, string strProperty) {
			try {
				// The four-argument record takes only strings after the type code, so nothing
				// needs cloning.
				clientHolder.Value.SetHostKey2(new CertificateRecord(type, strName, strPassphrase, strProperty));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticateKeyBlob(int type, string strName, string strPassphrase, byte[] abProperty) {
			try {
				// Same shape as AuthenticateKeyEntry, except that the last argument is a byte
				// array, cloned when non-null.
				clientHolder.Value.SetHostKey2(new CertificateRecord(type, strName, strPassphrase, (abProperty != null ? (byte[])abProperty.Clone() : null)));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticateKeyData(int type, byte[] abContent, string strPassphrase, string strProperty) {
			try {
				// The content bytes are cloned and the two strings are passed as given.
				clientHolder.Value.SetHostKey2(new CertificateRecord(type, (abContent != null ? (byte[])abContent.Clone() : null), strPassphrase, strProperty));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void AuthenticateKeyPair(int type, byte[] abContent, string strPassphrase, byte[] abProperty) {
			try {
				// Both arrays are cloned independently, and either may be null.
				clientHolder.Value.SetHostKey2(new CertificateRecord(type, (abContent != null ? (byte[])abContent.Clone() : null), strPassphrase, (abProperty != null ? (byte[])abProperty.Clone() : null)));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyName() {
			// Every Key* accessor below acts on the object returned by
			// SshClientSession.GetSigningCertificate(), fetched again on each call; the SendKey*
			// group mirrors them on SshTransport.GetHostKey(). This one returns the valid-from
			// text, or null when it is not a string.
			System.ICloneable validFrom = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetValidFromText();
			return validFrom as string;
		}
		
		public byte[] GetKeyData() {
			Array data = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetExportData();
			// A direct cast of the exported Array, which throws InvalidCastException unless it is
			// a byte[].
			return (byte[])data;
		}
		
		public void SetKeyData(byte[] abValue) {
			// The array is cloned before LoadFromData so the caller keeps its own copy; null loads
			// null.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().LoadFromData(abValue != null ? (byte[])abValue.Clone() : null);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetKeyBytes(byte[] abValue, int nLen, int nFrom) {
			// SliceBytes receives the length before the start offset, matching the parameter order
			// here.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(abValue, nLen, nFrom));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetKeyString(string strValue) {
			// EncodeDefault turns the string into bytes first, so SetKeyData, SetKeyBytes and
			// SetKeyString all end in the same LoadFromData call.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(strValue));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyString() {
			// Returns the valid-to text, or null when it is not a string.
			System.ICloneable validTo = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetValidToText();
			return validTo as string;
		}

		public string GetKeyPassphrase() {
			System.IConvertible usage = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetEnhancedKeyUsage();
			// A direct cast from IConvertible, so a value that is not a string throws.
			return (string)usage;
		}

		public void SetKeyPassphrase(string value) {
			// SetEnhancedKeyUsage is the write side of the GetEnhancedKeyUsage call in
			// GetKeyPassphrase.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetEnhancedKeyUsage(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyComment() {
			// A direct cast of the SSH public key value.
			return (string)((SshClientSession)clientHolder.Value).GetSigningCertificate().GetSshPublicKey();
		}
		
		public string GetKeyFingerprint() {
			// A direct cast of the serial number.
			return (string)(((SshClientSession)clientHolder.Value).GetSigningCertificate().GetSerialNumber());
		}
		
		public string GetKeyAlgorithm() {
			System.ICloneable textData = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetTextData();
			return textData as string;
		}
		
		public bool IsKeyLoaded() {
			// True when the signing certificate object reports a private key.
			return ((SshClientSession)clientHolder.Value).GetSigningCertificate().HasPrivateKey();
		}
		
		public string GetKeyType() {
			System.IComparable<string> container = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetKeyContainer();
			return container as string;
		}
		
		public string GetKeyFormat() {
			System.IComparable<string> charData = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetCharData();
			return (string)charData;
		}
		
		public string GetKeyHash() {
			System.Collections.Generic.IEnumerable<char> algorithmName = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetKeyAlgorithmName();
			// A direct cast from IEnumerable<char>, so any other character sequence throws.
			return (string)algorithmName;
		}
		
		public void SetKeyComment(string value) {
			// Writes through SetKeyAlgorithm; GetKeyHash reads the certificate through
			// GetKeyAlgorithmName.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetKeyAlgorithm(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetKeyBits() {
			// Returns the certificate's GetVersion value as an int.
			return ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetVersion();
		}
		
		public string GetKeyAlias() {
			return (string)(((SshClientSession)clientHolder.Value).GetSigningCertificate().GetFriendlyName());
		}
		
		public string GetKeySource() {
			return (string)(((SshClientSession)clientHolder.Value).GetSigningCertificate().GetSubjectSummary());
		}
		
		public byte[] GetKeyBytes() {
			Array storeBytes = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetStoreBytes();
			// A direct cast of the store bytes, which throws unless they are a byte[].
			return (byte[])storeBytes;
		}
		
		public void SetKeyBlob(byte[] abValue) {
			// The array is cloned before SetStoreData. SetKeyRange and SetKeyText reach the same
			// call, starting from a slice or from an encoded string.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetStoreData(abValue != null ? (byte[])abValue.Clone() : null);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetKeyRange(byte[] abValue, int nLen, int nFrom) {
			// Takes the slice with SliceBytes(abValue, nLen, nFrom) and stores it.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(abValue, nLen, nFrom));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetKeyText(string strValue) {
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(strValue));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyLabel() {
			System.Collections.Generic.IEnumerable<char> labelText = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetDotNetLabelText();
			// A direct cast of the label text.
			return (string)labelText;
		}
		
		public void SetKeyPath(string value) {
			// Passes the value to SetStorePath on the signing certificate.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetStorePath(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetStoreType() {
			// Returns the raw store type code without checking it; GetStoreTypeName names codes 0
			// to 17.
			return ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetStoreType();
		}
		
		public string GetStoreTypeName()  {
			try {
				int type = this.GetStoreType();
				// Example: 6 returns "PEMKEY_FILE" and 13 returns "SSHPUBLIC_KEY_FILE". Code 18,
				// or any negative code, reaches the default case and surfaces as
				// BusConnectException.
				switch(type) {
					
					case(0):
						return "USER";
					case(1):
						return "MACHINE";
					case(2):
						return "PFXFILE";
					case(3):
						return "PFXBLOB";
					case(4):
						return "JKSFILE";
					case(5):
						return "JKSBLOB";
					case(6):
						return "PEMKEY_FILE";
					case(7):
						return "PEMKEY_BLOB";
					case(8):
						return "PUBLIC_KEY_FILE";
					case(9):
						return "PUBLIC_KEY_BLOB";
					case(10):
						return "SSHPUBLIC_KEY_BLOB";
					case(11):
						return "P7BFILE";
					case(12):
						return "P7BBLOB";
					case(13):
						return "SSHPUBLIC_KEY_FILE";
					case(14):
						return "PPKFILE";
					case(15):
						return "PPKBLOB";
					case(16):
						return "XMLFILE";
					case(17):
						return "XMLBLOB";
						
					default:
						throw new ConnectionException("The Enum value '" + type + "' is invalid.");
				}
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetStoreType(int value) {
			// No range check here; unlike SetStoreTypeName, this passes any integer to
			// SetStoreType.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetStoreType(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetStoreTypeName(string value) {
			try {
				if( value == null ) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A null result from TrimText skips the lookup and falls through to the
				// invalid-value throw at the end.
				string type = EnumParser.TrimText<string>(value, 642, 651) as string;
				if( type != null ) {
					// The name table is built on first use and kept in LookupTables.LookupTable195
					// for later calls. It uses the default ordinal, case-sensitive comparer, so
					// "pfxfile" is not found.
					if( LookupTables.LookupTable195 == null ) {
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable195 = table;
					}
					int res;
					// TryGetValue supplies the code: "PPKBLOB" yields 15, which calls
					// SetStoreType(15). Every code in the table has a case, so any name that is
					// found returns from inside the switch.
					if( LookupTables.LookupTable195.TryGetValue(type, out res) ) {
						switch(res) {
							
							case(0):
								this.SetStoreType(0);
								return;
							case(1):
								this.SetStoreType(1);
								return;
							case(2):
								this.SetStoreType(2);
								return;
							case(3):
								this.SetStoreType(3);
								return;
							case(4):
								this.SetStoreType(4);
								return;
							case(5):
								this.SetStoreType(5);
								return;
							case(6):
								this.SetStoreType(6);
								return;
							case(7):
								this.SetStoreType(7);
								return;
							case(8):
								this.SetStoreType(8);
								return;
							case(9):
								this.SetStoreType(9);
								return;
							case(10):
								this.SetStoreType(10);
								return;
							case(11):
								this.SetStoreType(11);
								return;
							case(12):
								this.SetStoreType(12);
								return;
							case(13):
								this.SetStoreType(13);
								return;
							case(14):
								this.SetStoreType(14);
								return;
							case(15):
								this.SetStoreType(15);
								return;
							case(16):
								this.SetStoreType(16);
								return;
							case(17):
								this.SetStoreType(17);
								return;
						}
					}
				}
				// Reached for an unknown name or a null trimmed value; the message quotes the
				// caller's original string.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyCredential()  {
			// Returns the subject name, or null when it is not a string.
			return ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetSubjectName() as string;
		}
		
		public void SetKeyHash(string value) {
			// Passes the value to LoadBySubject on the signing certificate.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().LoadBySubject(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyUser() {
			System.IEquatable<string> altName = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetSubjectAltNameText();
			// Returns the subject alternative name text, or null when it is not a string.
			return altName as string;
		}
		
		public string GetKeyOwner() {
			System.IConvertible thumbprint = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetThumbprintText();
			// A direct cast of the thumbprint text.
			return (string)thumbprint;
		}
		
		public string GetKeyTag()  {
			// A direct cast of the issuer text.
			return (string)(((SshClientSession)clientHolder.Value).GetSigningCertificate().GetIssuerText());
		}
		
		public string GetKeyScope()  {
			System.ICloneable keyUsage = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetKeyUsageText();
			// A direct cast of the key usage text.
			return (string)keyUsage;
		}
		
		public void SetKeyFile(string value) {
			// SetKeyUsageText is the write side of the GetKeyUsageText call in GetKeyScope.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetKeyUsageText(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetKeyLength() {
			// Returns the key usage flags as an int.
			return ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetKeyUsageFlags();
		}
		
		public void SetKeyIndex(int value) {
			// Written through SetKeyUsageFlags; GetKeyLength reads it through GetKeyUsageFlags.
			try {
				((SshClientSession)clientHolder.Value).GetSigningCertificate().SetKeyUsageFlags(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetKeyIdentifier() {
			System.IComparable privateKeyName = ((SshClientSession)clientHolder.Value).GetSigningCertificate().GetPrivateKeyName();
			return privateKeyName as string;
		}

		public int GetAuthMethod() {
			// Reads GetHostKey on the client as an int code, which GetAuthMethodName turns into a
			// name; SetAuthMethod writes through SetAuthMode.
			return clientHolder.Value.GetHostKey();
		}
		
		public string GetAuthMethodName()  {
			try {
				int type = this.GetAuthMethod();
				// Example: 4 returns "KEYBOARD_INTERACTIVE", while 6 reaches the default case and
				// surfaces as BusConnectException.
				switch(type) {
					
					case(0):
						return "NONE";
					case(1):
						return "MULTI_FACTOR";
					case(2):
						return "PASSWORD";
					case(3):
						return "PUBLIC_KEY";
					case(4):
						return "KEYBOARD_INTERACTIVE";
					case(5):
						return "GSSAPIWITH_MIC";
						
					default:
						throw new ConnectionException("The Enum value '" + type + "' is invalid.");
				}
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetAuthMethod(int value) {
			// Casts to SshClientSession before calling SetAuthMode. Any integer is accepted here,
			// whereas SetAuthMethodName only produces 0 to 5.
			try {
				((SshClientSession)clientHolder.Value).SetAuthMode(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetAuthMethodName(string value) {
			try {
				if( value == null ) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string type = EnumParser.TrimText<string>(value, 475, 466) as string;
				if( type != null ) {
					// A six-entry table built once and cached in LookupTables.LookupTable196.
					// "PASSWORD" maps to 2, the auth mode the constructor seeds.
					if( LookupTables.LookupTable196 == null ) {
						Dictionary<string, int> table = new Dictionary<string, int>(6);
						table.Add("NONE", 0);
						table.Add("MULTI_FACTOR", 1);
						table.Add("PASSWORD", 2);
						table.Add("PUBLIC_KEY", 3);
						table.Add("KEYBOARD_INTERACTIVE", 4);
						table.Add("GSSAPIWITH_MIC", 5);
						LookupTables.LookupTable196 = table;
					}
					int res;
					// Every code from 0 to 5 has a case, so a name found in the table always
					// returns before the final throw.
					if( LookupTables.LookupTable196.TryGetValue(type, out res) ) {
						switch(res) {
							
							case(0):
								this.SetAuthMethod(0);
								return;
							case(1):
								this.SetAuthMethod(1);
								return;
							case(2):
								this.SetAuthMethod(2);
								return;
							case(3):
								this.SetAuthMethod(3);
								return;
							case(4):
								this.SetAuthMethod(4);
								return;
							case(5):
								this.SetAuthMethod(5);
								return;
						}
					}
				}
				// Reached for an unknown name or a null trimmed value.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthNone() {
			try {
				// The SendAuth* methods mirror the Authenticate* methods one for one, but pass the
				// new CertificateRecord to SetHostKey instead of SetHostKey2.
				clientHolder.Value.SetHostKey(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthPassword(string name) {
			try {
				clientHolder.Value.SetHostKey(new CertificateRecord(name));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthKey(byte[] data) {
			try {
				// Follows the same null-or-clone rule as AuthenticateKey.
				clientHolder.Value.SetHostKey(new CertificateRecord(data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthKeyEntry(int type, string strName, string strPassphrase, string strProperty) {
			try {
				clientHolder.Value.SetHostKey(new CertificateRecord(type, strName, strPassphrase, strProperty));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthKeyBlob(int type, string strName, string strPassphrase, byte[] abProperty) {
			try {
				clientHolder.Value.SetHostKey(new CertificateRecord(type, strName, strPassphrase, (abProperty != null ? (byte[])abProperty.Clone() : null)));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthKeyData(int type, byte[] abContent, string strPassphrase, string strProperty) {
			try {
				clientHolder.Value.SetHostKey(new CertificateRecord(type, (abContent != null ? (byte[])abContent.Clone() : null), strPassphrase, strProperty));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendAuthKeyPair(int type, byte[] abContent, string strPassphrase, byte[] abProperty) {
			try {
				// Both arrays are cloned independently, and a null array stays null.
				clientHolder.Value.SetHostKey(new CertificateRecord(type, (abContent != null ? (byte[])abContent.Clone() : null), strPassphrase, (abProperty != null ? (byte[])abProperty.Clone() : null)));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyName() {
			// Every SendKey* accessor works on the object from SshTransport.GetHostKey(), fetched
			// on each call. This one returns the valid-from text, or null when it is not a string.
			System.Collections.Generic.IEnumerable<char> validFrom = ((SshTransport)clientHolder.Value).GetHostKey().GetValidFromText();
			return validFrom as string;
		}
		
		public byte[] GetSendKeyData() {
			object data = ((SshTransport)clientHolder.Value).GetHostKey().GetExportData();
			// The exported data arrives as object; the cast throws unless it is a byte[].
			return (byte[])data;
		}
		
		public void SetSendKeyData(byte[] abValue) {
			// The array is cloned before LoadFromData, and null is passed as null.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().LoadFromData(abValue != null ? (byte[])abValue.Clone() : null);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyRange(byte[] abValue, int nLen, int nFrom) {
			// SliceBytes receives the length before the start offset.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(abValue, nLen, nFrom));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyText(string strValue) {
			// EncodeDefault turns the string into bytes for the same LoadFromData call.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(strValue));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyFingerprint() {
			System.IComparable validTo = ((SshTransport)clientHolder.Value).GetHostKey().GetValidToText();
			// A direct cast of the valid-to text.
			return (string)validTo;
		}

		public string GetSendKeyAlgorithm() {
			System.IComparable<string> usage = ((SshTransport)clientHolder.Value).GetHostKey().GetEnhancedKeyUsage();
			return usage as string;
		}

		public void SetSendKeyPath(string value) {
			// SetEnhancedKeyUsage is the write side of the GetEnhancedKeyUsage call in
			// GetSendKeyAlgorithm.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetEnhancedKeyUsage(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyComment() {
			System.IComparable publicKey = ((SshTransport)clientHolder.Value).GetHostKey().GetSshPublicKey();
			return publicKey as string;
		}
		
		public string GetSendKeyFormat() {
			System.IComparable<string> serialNumber = ((SshTransport)clientHolder.Value).GetHostKey().GetSerialNumber();
			return (string)serialNumber;
		}
		
		public string GetSendKeyHash() {
			System.IComparable<string> textData = ((SshTransport)clientHolder.Value).GetHostKey().GetTextData();
			return (string)textData;
		}
		
		public bool IsSendKeyLoaded() {
			// True when the host key object reports a private key.
			return ((SshTransport)clientHolder.Value).GetHostKey().HasPrivateKey();
		}
		
		public string GetSendKeyType() {
			System.Collections.IEnumerable container = ((SshTransport)clientHolder.Value).GetHostKey().GetKeyContainer();
			return (string)container;
		}
		
		public string GetSendKeyVersion() {
			System.IComparable<string> charData = ((SshTransport)clientHolder.Value).GetHostKey().GetCharData();
			return (string)charData;
		}
		
		public string GetSendKeyFile() {
			// Returns the key algorithm name, or null when it is not a string.
			return (object)(((SshTransport)clientHolder.Value).GetHostKey().GetKeyAlgorithmName()) as string;
		}
		
		public void SetSendKeyComment(string value) {
			// Writes through SetKeyAlgorithm on the host key.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetKeyAlgorithm(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetSendKeyBits() {
			// Returns the host key's GetVersion value as an int.
			return ((SshTransport)clientHolder.Value).GetHostKey().GetVersion();
		}
		
		public string GetSendKeyLabel() {
			System.ICloneable friendlyName = ((SshTransport)clientHolder.Value).GetHostKey().GetFriendlyName();
			return friendlyName as string;
		}
		
		public string GetSendKeyOwner() {
			System.ICloneable subjectSummary = ((SshTransport)clientHolder.Value).GetHostKey().GetSubjectSummary();
			return subjectSummary as string;
		}
		
		public byte[] GetSendKeyBytes() {
			Array storeBytes = ((SshTransport)clientHolder.Value).GetHostKey().GetStoreBytes();
			return (byte[])storeBytes;
		}
		
		public void SetSendKeyBytes(byte[] abValue) {
			// The array is cloned before SetStoreData. SetSendKeyBytesRange and SetSendKeyLabel
			// reach the same call.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetStoreData(abValue != null ? (byte[])abValue.Clone() : null);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyBytesRange(byte[] abValue, int nLen, int nFrom) {
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(abValue, nLen, nFrom));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyLabel(string strValue) {
			// Encodes the string with EncodeDefault and stores the bytes through SetStoreData.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(strValue));
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyAlias() {
			System.IComparable labelText = ((SshTransport)clientHolder.Value).GetHostKey().GetDotNetLabelText();
			return labelText as string;
		}
		
		public void SetSendKeyAlias(string value) {
			// Passes the value to SetStorePath on the host key.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetStorePath(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetSendKeyStore() {
			// Returns the raw store code without checking it.
			return ((SshTransport)clientHolder.Value).GetHostKey().GetStoreType();
		}
		
		public string GetSendKeyStoreName()  {
			try {
				// Uses the same 18-name mapping as GetStoreTypeName, applied to the host key's
				// store type; for example, 17 returns "XMLBLOB".
				int type = this.GetSendKeyStore();
				switch(type) {
					
					case(0):
						return "USER";
					case(1):
						return "MACHINE";
					case(2):
						return "PFXFILE";
					case(3):
						return "PFXBLOB";
					case(4):
						return "JKSFILE";
					case(5):
						return "JKSBLOB";
					case(6):
						return "PEMKEY_FILE";
					case(7):
						return "PEMKEY_BLOB";
					case(8):
						return "PUBLIC_KEY_FILE";
					case(9):
						return "PUBLIC_KEY_BLOB";
					case(10):
						return "SSHPUBLIC_KEY_BLOB";
					case(11):
						return "P7BFILE";
					case(12):
						return "P7BBLOB";
					case(13):
						return "SSHPUBLIC_KEY_FILE";
					case(14):
						return "PPKFILE";
					case(15):
						return "PPKBLOB";
					case(16):
						return "XMLFILE";
					case(17):
						return "XMLBLOB";
						
					default:
						throw new ConnectionException("The Enum value '" + type + "' is invalid.");
				}
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyStore(int value) {
			// No range check here.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetStoreType(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SetSendKeyStoreName(string value) {
			try {
				if( value == null ) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string type = EnumParser.TrimText<string>(value, 121, 112) as string;
				if( type != null ) {
					// A separate cache, LookupTables.LookupTable197, holds the same 18 entries as
					// LookupTable195 and is built on first use.
					if( LookupTables.LookupTable197 == null ) {
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable197 = table;
					}
					int res;
					// "USER" yields 0, which calls SetSendKeyStore(0); all 18 codes have a case.
					if( LookupTables.LookupTable197.TryGetValue(type, out res) ) {
						switch(res) {
							
							case(0):
								this.SetSendKeyStore(0);
								return;
							case(1):
								this.SetSendKeyStore(1);
								return;
							case(2):
								this.SetSendKeyStore(2);
								return;
							case(3):
								this.SetSendKeyStore(3);
								return;
							case(4):
								this.SetSendKeyStore(4);
								return;
							case(5):
								this.SetSendKeyStore(5);
								return;
							case(6):
								this.SetSendKeyStore(6);
								return;
							case(7):
								this.SetSendKeyStore(7);
								return;
							case(8):
								this.SetSendKeyStore(8);
								return;
							case(9):
								this.SetSendKeyStore(9);
								return;
							case(10):
								this.SetSendKeyStore(10);
								return;
							case(11):
								this.SetSendKeyStore(11);
								return;
							case(12):
								this.SetSendKeyStore(12);
								return;
							case(13):
								this.SetSendKeyStore(13);
								return;
							case(14):
								this.SetSendKeyStore(14);
								return;
							case(15):
								this.SetSendKeyStore(15);
								return;
							case(16):
								this.SetSendKeyStore(16);
								return;
							case(17):
								this.SetSendKeyStore(17);
								return;
						}
					}
				}
				// Reached for an unknown name or a null trimmed value.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				 
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyCredential()  {
			System.IComparable<string> subjectName = ((SshTransport)clientHolder.Value).GetHostKey().GetSubjectName();
			return subjectName as string;
		}
		
		public void SetSendKeyCredential(string value) {
			// Passes the value to LoadBySubject on the host key.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().LoadBySubject(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeyUser() {
			// Casts through object to string, so a result that is not a string throws.
			return (string)(object)(((SshTransport)clientHolder.Value).GetHostKey().GetSubjectAltNameText());
		}
		
		public string GetSendKeyTag()  {
			System.IComparable thumbprint = ((SshTransport)clientHolder.Value).GetHostKey().GetThumbprintText();
			return thumbprint as string;
		}
		
		public string GetSendKeyScope()  {
			System.ICloneable issuer = ((SshTransport)clientHolder.Value).GetHostKey().GetIssuerText();
			return (string)issuer;
		}
		
		public string GetSendKeyIdentifier() {
			System.IComparable<string> keyUsage = ((SshTransport)clientHolder.Value).GetHostKey().GetKeyUsageText();
			return keyUsage as string;
		}
		
		public void SetSendKeyFile(string value) {
			// SetKeyUsageText is the write side of the GetKeyUsageText call in
			// GetSendKeyIdentifier.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetKeyUsageText(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetSendKeyLength() {
			return ((SshTransport)clientHolder.Value).GetHostKey().GetKeyUsageFlags();
		}
		
		public void SetSendKeyIndex(int value) {
			// Written through SetKeyUsageFlags; GetSendKeyLength reads it back.
			try {
				((SshTransport)clientHolder.Value).GetHostKey().SetKeyUsageFlags(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetSendKeySource() {
			System.Collections.IEnumerable privateKeyName = ((SshTransport)clientHolder.Value).GetHostKey().GetPrivateKeyName();
			return privateKeyName as string;
		}

		public string GetSendKeyText() {
			// The SshTransport cast selects a GetEncryptionType that returns an IEnumerable,
			// unlike the int GetRetryCount gets from the uncast client.
			System.Collections.IEnumerable encryptionType = ((SshTransport)clientHolder.Value).GetEncryptionType();
			return (string)encryptionType;
		}
		
		public void SetSendKeyValue(string value) {
			// Replaces the compression list that the constructor seeds with "zlib,none".
			try {
				((SshTransport)clientHolder.Value).SetCompressionList(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}

		public string GetSendKeyDetail() {
			System.Collections.IEnumerable clientEncryption = clientHolder.Value.GetClientEncryption();
			return clientEncryption as string;
		}
		
		public void SetSendKeyDetail(string value) {
			try {
				((SshTransport)clientHolder.Value).SetCulture(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteName() {
			// Through the SshTransport cast, GetSigningCertificate returns an IConvertible here.
			// GetWindowSize gets an int from the uncast client, and the Key* group uses the
			// SshClientSession object.
			System.IConvertible certificate = ((SshTransport)clientHolder.Value).GetSigningCertificate();
			return (string)certificate;
		}
		
		public void SetRemoteName(string value) {
			try {
				// Calls GetConfigValue and discards the result, as the constructor does with an
				// empty string.
				clientHolder.Value.GetConfigValue(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteAddress() {
			System.IConvertible attachments = ((SshTransport)clientHolder.Value).GetAttachments();
			return (string)attachments;
		}
		
		public void SetRemoteAddress(string value) {
			try {
				((SshTransport)clientHolder.Value).StringToString(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteHost() {
			System.IComparable<string> timeoutValue = clientHolder.Value.GetTimeoutValue();
			return timeoutValue as string;
		}
		
		public void SetRemoteHost(string name) {
			try {
				// Passes the name to the client's SetMacList.
				clientHolder.Value.SetMacList(name);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteUser() {
			System.IEquatable<string> remoteVersion = clientHolder.Value.GetRemoteVersion();
			return remoteVersion as string;
		}
		
		public void SetRemoteUser(string strPassword) {
			try {
				// Replaces the response text that the constructor seeds with an empty string.
				clientHolder.Value.SetResponseText(strPassword);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetRemoteRetries() {
			return clientHolder.Value.ReadIntSetting();
		}
		
		public void SetRemoteRetries(int nPort) {
			try {
				((SshTransport)clientHolder.Value).SetIntSetting(nPort);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteScheme() {
			System.IComparable<string> scheme = clientHolder.Value.ListenLoop();
			return (string)scheme;
		}
		
		public void SetRemoteScheme(string value) {
			try {
				((SshTransport)clientHolder.Value).AddSignedElementId(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteBanner() {
			System.Collections.IEnumerable banner = clientHolder.Value.GenerateKeyParameters();
			return banner as string;
		}
		
		public void SetRemoteBanner(string value) {
			try {
				((SshClientSession)clientHolder.Value).SetCulture(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public int GetRemoteWindow() {
			// Reads GetTimeoutSeconds. The constructor seeds the timeout with 60 through
			// SetTimeout, which SetRemoteWindow also calls.
			return clientHolder.Value.GetTimeoutSeconds();
		}
		
		public void SetRemoteWindow(int value) {
			try {
				clientHolder.Value.SetTimeout(value);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void Disconnect() {
			try {
				clientHolder.Value.ClearItems();
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string LookupRecord(string name) {
			System.Collections.IEnumerable record;
			try {
				// The SessionBase cast selects that type's GetConfigValue, and its result is kept.
				record = ((SessionBase)clientHolder.Value).GetConfigValue(name);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
			// The as conversion sits outside the try, so only the lookup itself is wrapped; a
			// non-string result returns null.
			return record as string;
		}
		
		public void Reset() {
			try {
				clientHolder.Value.WaitShort();
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendRequest(string topic) {
			try {
				// Called without a cast, unlike SetRemoteScheme.
				clientHolder.Value.AddSignedElementId(topic);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public string GetRemoteData(string idx) {
			System.ICloneable propertyValue;
			try {
				propertyValue = clientHolder.Value.GetPropertyValue(idx);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
			// The cast comes after the try, so an InvalidCastException for a non-string value is
			// not wrapped.
			return (string)propertyValue;
		}
		
		public void Flush() {
			try {
				// Flush calls Abort on the client.
				clientHolder.Value.Abort();
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void Close() {
			try {
				// Calls ResetSessionState but leaves the holder set; only Dispose clears it.
				clientHolder.Value.ResetSessionState();
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public void SendMessage(string sUsername, int uidUser) {
			try {
				// Both arguments go to OpenSession unchanged.
				clientHolder.Value.OpenSession(sUsername, uidUser);
			} catch (ConnectionException ex) {
				throw new BusConnectException(ex);
			}
		}
		
		public virtual void OnStatus(int status, string description) {
			// Each On* method forwards to a differently named sink method, here OnStatus to
			// OnSessionStarted, with the arguments in order. With no sink set, the event is
			// dropped without error.
			if (eventSink != null) {
				eventSink.OnSessionStarted(status, description);
			}
		}
		
		public virtual void OnDetail(string name, int type, string result) {
			// OnDetail maps to OnSessionRenamed.
			if (eventSink != null) {
				eventSink.OnSessionRenamed(name, type, result);
			}
		}
		
		public virtual void OnProgress(int status, string description) {
			// OnProgress maps to OnSessionClosed.
			if (eventSink != null) {
				eventSink.OnSessionClosed(status, description);
			}
		}
		
		public virtual void OnWarning(int status, string description) {
			// OnWarning maps to OnSessionFlagged.
			if (eventSink != null) {
				eventSink.OnSessionFlagged(status, description);
			}
		}
		
		public virtual void OnMessage(string message, string experr) {
			// OnMessage maps to OnSessionPair.
			if (eventSink != null) {
				eventSink.OnSessionPair(message, experr);
			}
		}
		
		public virtual void OnPrompt(string value, string strResult, string name, string[] names, bool hash) {
			// OnPrompt maps to OnBatchOpened. The names array is passed by reference, so any
			// change the sink makes to it is visible to the caller.
			if (eventSink != null) {
				eventSink.OnBatchOpened(value, strResult, name, names, hash);
			}
		}

		public virtual void OnData(byte[] item, string strResult, string name, bool[] flags) {
			// OnData maps to OnBlobBatch. The item and flags arrays are passed by reference, not
			// cloned.
			if (eventSink != null) {
				eventSink.OnBlobBatch(item, strResult, name, flags);
			}
		}

		public virtual void OnError(string topic ) {
			// OnError forwards to the sink's OnMessage, not to OnSessionPair.
			if (eventSink != null) {
				eventSink.OnMessage(topic);
			}
		}
	} // End of client class
}
