/*
 * Presents a ForwardingAdapter as a flat set of typed getters, setters and commands, and relays
 * the adapter-facing callbacks to an optional IBindingWriter listener. Most members make one
 * adapter call and cast the result. Connection, proxy and transfer settings go straight to the
 * adapter, while certificate settings go to one of three records it returns: the trusted server
 * certificate, the SSL client certificate and the peer certificate. Several integer settings also
 * have a name form, handled by switch tables and upper-cased string matching that share one error
 * path. The class implements IRecordEvents and IClientSession and passes itself to the adapter's
 * constructor. Its handler methods forward each call to the listener when one is set, and after
 * Dispose the adapter reference is gone.
 */
using System;
using System.Linq;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Wraps a ForwardingAdapter and exposes its settings as typed get/set pairs. Setters and
	/// commands rethrow ConnectionException as MelmeTroException. Getters are not wrapped, so
	/// anything they throw reaches the caller unchanged.
	/// </summary>
	internal class SecureTransferClient : TransferClientBase, IRecordEvents, IClientSession, IDisposable {
		/// <summary>
		/// These four codes match the integers that GetProxyTypeName turns into NONE, TUNNEL,
		/// SOCKS4 and SOCKS5, and that SetProxyTypeFromString passes to SetProxyType.
		/// </summary>
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;
		/// <summary>
		/// These three codes match the integers that GetTextModeName names DEFAULT, ASCII and
		/// BINARY. The constructor passes 0, the DefaultMode code, to SetTransferType.
		/// </summary>
		public const int DefaultMode = 0;
		public const int AsciiMode = 1;
		public const int BinaryMode = 2;

		/// <summary>
		/// Set to null by Dispose. After that every member that uses it throws
		/// NullReferenceException, which is not wrapped as MelmeTroException.
		/// </summary>
		private ForwardingAdapter connector;
		/// <summary>
		/// This listener may be null from construction or SetEventSink. Every relay method below
		/// checks it before use, so with no listener the callbacks are silently dropped.
		/// </summary>
		private IBindingWriter eventListener;
		
		/// <summary>
		/// Dispose can be called any number of times. Only the first call reaches the adapter,
		/// because the null check skips the rest.
		/// </summary>
		public void Dispose()
		{
			if (this.connector != null)
			{
				this.connector.Dispose();
				// The field is cleared after the adapter is disposed, so a second Dispose finds
				// null and does nothing.
				this.connector = null;
			}
		}
	
		/// <summary>
		/// Chains to the main constructor with a null listener. Events are dropped until
		/// SetEventSink supplies one.
		/// </summary>
		public SecureTransferClient() : this(null) { }
		public SecureTransferClient(IBindingWriter eventListener)
		{
			// The listener is assigned before the adapter is built. It is therefore already in
			// place if any relay method runs during the setup calls below.
			this.eventListener = eventListener;
			// A ConnectionException from any step here is swallowed. Setup then stops at the
			// failing call, and later calls are skipped. If the ForwardingAdapter constructor
			// itself throws, connector stays null.
			try
			{
				// The same object is passed for both constructor arguments. This class supplies
				// the IRecordEvents and IClientSession implementations whose relay methods appear
				// at the end of the class.
				this.connector = new ForwardingAdapter(this, this);
				
				// Each of these calls is one a public setter below also makes: iK is SetHostname,
				// SetUser is SetUser, iC and iD are the connection and transfer flags, iV is the
				// account text, iM is the command text, SetHostText is the header text, and ig is
				// the working directory.
				connector.iK("");
				connector.SetUser("");
				connector.iC(false);
				connector.iD(true);
				connector.iV("");
				connector.iM("");
				connector.SetHostText("");
				connector.ig("");
				// Start mode 0 is the code GetSslModeName reports as AUTOMATIC.
				connector.SetStartMode(0);
				// The timeout starts at 60. GetTimeout later reads it back through
				// ReadTimeoutSeconds.
				connector.SetTimeout(60);
				// Transfer type 0 is the DefaultMode code, and ib("") below is the same call
				// SetFilter makes.
				connector.SetTransferType(0);
				connector.ib("");
				
			} catch(ConnectionException ) { }
		}
		
		/// <summary>
		/// Replaces the listener with no synchronisation. Relay methods read the field on each
		/// call, so a change takes effect from the next callback, and passing null stops
		/// forwarding.
		/// </summary>
		public void SetEventSink(IBindingWriter eventListener){ 
			this.eventListener = eventListener;
		}
		/// <summary>
		/// Reads through WM while SetHostname writes through iK, so the getter reports whatever WM
		/// returns, not a stored copy of the last value set.
		/// </summary>
		public string GetHostname(){	return (string)(connector.WM()); }
		/// <summary>
		/// Also used with an empty string during construction. A ConnectionException raised by iK
		/// surfaces as MelmeTroException.
		/// </summary>
		public void SetHostname(string value) { 
			try { connector.iK((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Writes through the adapter's SetFileName. It is separate from SetUser further down,
		/// which calls the adapter's SetUser.
		/// </summary>
		public void SetUsername(string value) { 
			try { connector.SetFileName((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reports IsSessionConnected, which need not equal the last value given to SetUseSsl.
		/// </summary>
		public bool GetUseSsl(){	return (bool)(connector.IsSessionConnected()); }
		/// <summary>
		/// Passes the flag to ConnectOrDisconnect, so calling this setter invokes that adapter
		/// operation rather than only recording a value.
		/// </summary>
		public void SetUseSsl(bool value) { 
			try { connector.ConnectOrDisconnect((bool)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the number of entries in GetDirEntries. The GetResult getters accept indexes
		/// from 0 to this count minus one. With a count of 3, indexes 0, 1 and 2 are valid.
		/// </summary>
		public int GetPort(){	return (int)(connector.GetDirEntries().Count); }
		/// <summary>
		/// Each GetResult getter fetches the list again, indexes it and casts the entry to
		/// TransferRecord. An out-of-range index or an entry of another type fails in the indexer
		/// or the cast, not in the adapter.
		/// </summary>
		public string GetResultString(int index){	return (string)(((TransferRecord)connector.GetDirEntries()[index]).GetLabel()); }
		public string GetResultName(int index){	return (string)(((TransferRecord)connector.GetDirEntries()[index]).GetOsMajorVersion()); }
		/// <summary>
		/// Reads the record's size as a long. It is a separate read of the list from
		/// GetResultString, so two calls can see different lists if the adapter replaces it in
		/// between.
		/// </summary>
		public long GetResultLong(int index){	return (long)(((TransferRecord)connector.GetDirEntries()[index]).GetSize()); }
		public string GetResultNote(int index){	return (string)(((TransferRecord)connector.GetDirEntries()[index]).GetNote()); }
		public bool GetResultBool(int index){	return (bool)(((TransferRecord)connector.GetDirEntries()[index]).GetIsActive()); }
		/// <summary>
		/// Returns ReadResponseLoop's boolean directly. Any exception it raises reaches the caller
		/// unwrapped.
		/// </summary>
		public bool IsResponseReady(){	return (bool)(connector.ReadResponseLoop()); }
		/// <summary>
		/// Reads GetFileSizeSafe, whereas RequestFileSize below calls GetFileSize and discards the
		/// result.
		/// </summary>
		public long GetRemoteFileSize(){	return (long)(connector.GetFileSizeSafe()); }
		public string GetRemoteModifiedTime(){	return (string)(connector.GetModifiedTimeSafe()); }
		/// <summary>
		/// Hands ChangeFirewall a newly constructed FirewallSettings. Values previously written
		/// through the proxy setters are not copied into it by this method.
		/// </summary>
		public void SendEmptyPayload() { 
			try { connector.ChangeFirewall(new FirewallSettings());} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The proxy getters and setters below all act on the object returned by GetFirewallConfig(), so each
		/// change applies to whatever that call returns at that moment.
		/// </summary>
		public bool GetProxyUseAuth(){	return (bool)(connector.GetFirewallConfig().GetFrameworkLabel()); }
		/// <summary>
		/// The setter writes SetAutoDetect while GetProxyUseAuth reads GetFrameworkLabel, so the
		/// pair touch different members of the firewall object.
		/// </summary>
		public void SetProxyUseAuth(bool value) { 
			try { connector.GetFirewallConfig().SetAutoDetect((bool)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the raw proxy code without range checks. GetProxyTypeName is the form that
		/// rejects codes outside 0 to 3.
		/// </summary>
		public int GetProxyTypeValue(){	return (int)(connector.GetFirewallConfig().GetFirewallType()); }
		/// <summary>
		/// Codes outside 0..3 throw, and the error is wrapped as MelmeTroException like the setters.
		/// </summary>
		public string GetProxyTypeName(){	
			try {
				// The read happens inside the try. A ConnectionException raised by
				// GetProxyTypeValue is therefore wrapped here, although calling GetProxyTypeValue
				// directly would not wrap it.
				int value = this.GetProxyTypeValue();
				switch(value)
				{
					case 0: return "NONE";
					case 1: return "TUNNEL";
					case 2: return "SOCKS4";
					case 3: return "SOCKS5";
					// For example, a code of 4 throws here, is caught at the end of this method
					// and reaches the caller as MelmeTroException.
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// No range check is made in this class. Any int, including values outside 0 to 3, is
		/// handed to SetFirewallType.
		/// </summary>
		public void SetProxyType(int value) { 
			try { connector.GetFirewallConfig().SetFirewallType((int)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Converts a case-insensitive name to a proxy code. For example, "socks5" becomes "SOCKS5"
		/// and sets code 3, while "http" throws and is wrapped.
		/// </summary>
		public void SetProxyTypeFromString(string value) { 
			try { 
				// A null name is rejected before ToUpper, so it surfaces as a wrapped
				// ConnectionException rather than a NullReferenceException.
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// ToUpper uses the current culture, so which inputs match depends on that
				// culture's casing rules.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("NONE")) {
						// A MelmeTroException from SetProxyType passes through this method's catch
						// unchanged, because the catch only handles ConnectionException. Errors
						// are therefore wrapped once, not twice.
						this.SetProxyType(0); 
					} else if(((String)enum_cs_value).Equals("TUNNEL")) {
						this.SetProxyType(1); 
					} else if(((String)enum_cs_value).Equals("SOCKS4")) {
						this.SetProxyType(2); 
					} else if(((String)enum_cs_value).Equals("SOCKS5")) {
						this.SetProxyType(3); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetProxyServer(){	return (string)(connector.GetFirewallConfig().GetHost()); }
		/// <summary>
		/// Each proxy setter fetches the firewall object anew and writes one field. A failure in
		/// one setter leaves the fields already set by earlier calls in place.
		/// </summary>
		public void SetProxyServer(string value) { 
			try { connector.GetFirewallConfig().SetHost((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetProxyPassword(){	return (string)(connector.GetFirewallConfig().GetPassword()); }
		/// <summary>
		/// The password goes to the firewall object as given. GetProxyPassword reads it back from
		/// the same object.
		/// </summary>
		public void SetProxyPassword(string value) { 
			try { connector.GetFirewallConfig().SetPassword((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public int GetProxyPort(){	return (int)(connector.GetFirewallConfig().GetPort()); }
		/// <summary>
		/// The port is passed through unchecked, so range validation, if any, is up to the firewall
		/// object.
		/// </summary>
		public void SetProxyPort(int value) { 
			try { connector.GetFirewallConfig().SetPort((int)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetProxyUser(){	return (string)(connector.GetFirewallConfig().GetUser()); }
		public void SetProxyUser(string value) { 
			try { connector.GetFirewallConfig().SetUser((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the adapter's idle flag unwrapped.
		/// </summary>
		public bool IsIdle(){	return (bool)(connector.IsIdle()); }
		/// <summary>
		/// Reaches GetResponseText through a TransferConnection-typed view of the adapter instead
		/// of calling it on ForwardingAdapter directly.
		/// </summary>
		public string GetResponseText(){	return (string)(((TransferConnection)connector).GetResponseText()); }
		/// <summary>
		/// Reads GetTargetFilePath, while SetUser writes through the adapter's SetUser, so the
		/// getter does not necessarily echo the setter.
		/// </summary>
		public string GetUser(){	return (string)(connector.GetTargetFilePath()); }
		/// <summary>
		/// This is the same adapter call the constructor makes with an empty string.
		/// </summary>
		public void SetUser(string value) { 
			try { connector.SetUser((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Get and set go through GetLocalHostName and SetLocalHostName. Only the setter wraps
		/// failures.
		/// </summary>
		public string GetLocalHost(){	return (string)(connector.GetLocalHostName()); }
		public void SetLocalHost(string value) { 
			try { connector.SetLocalHostName((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads WN and writes iC. The constructor passes false through iC.
		/// </summary>
		public bool GetConnectionFlag(){	return (bool)(connector.WN()); }
		public void SetConnectionFlag(bool value) { 
			try { connector.iC((bool)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads WR and writes iD. The constructor passes true through iD.
		/// </summary>
		public bool GetTransferFlag(){	return (bool)(connector.WR()); }
		public void SetTransferFlag(bool value) { 
			try { connector.iD((bool)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads Wc and writes iV. The constructor passes an empty string through iV.
		/// </summary>
		public string GetAccountText(){	return (string)(connector.Wc()); }
		public void SetAccountText(string value) { 
			try { connector.iV((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads Wh and writes iM. The constructor passes an empty string through iM.
		/// </summary>
		public string GetCommandText(){	return (string)(connector.Wh()); }
		public void SetCommandText(string value) { 
			try { connector.iM((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads GetRemoteHostText but writes SetHostText, which the constructor also calls with an
		/// empty string.
		/// </summary>
		public string GetHeaderText(){	return (string)(connector.GetRemoteHostText()); }
		public void SetHeaderText(string value) { 
			try { connector.SetHostText((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The getter goes through ParseWorkingDirectory and the setter through ig, so the value
		/// read back comes from the adapter's own processing.
		/// </summary>
		public string GetWorkingDirectory(){	return (string)(connector.ParseWorkingDirectory()); }
		public void SetWorkingDirectory(string value) { 
			try { connector.ig((string)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads and writes the adapter's port number as an int, with no checks in this class.
		/// </summary>
		public int GetNumericOption(){	return (int)(connector.GetPortNumber()); }
		public void SetNumericOption(int value) { 
			try { connector.SetPortNumber((int)value); } 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Replaces the trusted-server record with a new CertificateRecord built from its
		/// parameterless constructor.
		/// </summary>
		public void SetAcceptedCert() { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord());} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Builds the new record from a single string. Strings are immutable, so no copy is made
		/// here.
		/// </summary>
		public void SetAcceptedCert(string keystore) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (string)keystore));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Clones the array before building the record, so the caller's later changes to their
		/// array do not reach it. A null array stays null.
		/// </summary>
		public void SetAcceptedCert(byte[] keystore) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (byte[])((keystore == null) ? null : (byte[])keystore.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the store type, store, password-like store argument and alias straight to the
		/// four-argument CertificateRecord constructor.
		/// </summary>
		public void SetAcceptedCert(int keystoreType, string keystore, string store, string alias) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (int)keystoreType, (string)keystore, (string)store, (string)alias));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Only the byte-array argument is cloned. The strings and the type code pass unchanged.
		/// </summary>
		public void SetAcceptedCert(int keystoreType, string keystore, string store, byte[] alias) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (int)keystoreType, (string)keystore, (string)store, (byte[])((alias == null) ? null : (byte[])alias.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The keystore array is cloned when non-null, while the store and alias strings pass
		/// through.
		/// </summary>
		public void SetAcceptedCert(int keystoreType, byte[] keystore, string store, string alias) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (int)keystoreType, (byte[])((keystore == null) ? null : (byte[])keystore.Clone()), (string)store, (string)alias));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Both arrays are cloned independently, and either may be null.
		/// </summary>
		public void SetAcceptedCert(int keystoreType, byte[] keystore, string store, byte[] alias) { 
			try { connector.SetTrustedServerCertificate(new CertificateRecord( (int)keystoreType, (byte[])((keystore == null) ? null : (byte[])keystore.Clone()), (string)store, (byte[])((alias == null) ? null : (byte[])alias.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The accepted-certificate getters and setters below act on the object returned by GetTrustedServerCertificate().
		/// SetKeyStoreType and GetKeyStoreType also use that slot.
		/// </summary>
		public string GetAcceptedCertValidFrom(){	return (string)(connector.GetTrustedServerCertificate().GetValidFromText()); }
		/// <summary>
		/// Returns GetExportData's array. Unlike the setters below, this method makes no copy of
		/// its own.
		/// </summary>
		public byte[] GetAcceptedCertEncoded(){	return (byte[])(connector.GetTrustedServerCertificate().GetExportData()); }
		/// <summary>
		/// Loads the record from a clone of the bytes, so the caller's array is not kept.
		/// </summary>
		public void SetAcceptedCertEncoded(byte[] value) { 
			try { connector.GetTrustedServerCertificate().LoadFromData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Loads only the part of the array selected by offset and length, as SliceBytes returns
		/// it, instead of cloning the whole array.
		/// </summary>
		public void SetAcceptedCertEncoded(byte[] value, int offset, int length) { 
			try { connector.GetTrustedServerCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Turns the text into bytes with EncodingHelper.EncodeDefault before loading, so the text
		/// form and the byte form take the same LoadFromData path.
		/// </summary>
		public void SetAcceptedCertEncoded(string value) { 
			try { connector.GetTrustedServerCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetAcceptedCertValidTo(){	return (string)(connector.GetTrustedServerCertificate().GetValidToText()); }
		public string GetAcceptedCertEnhancedKeyUsage(){	return (string)(connector.GetTrustedServerCertificate().GetEnhancedKeyUsage()); }
		/// <summary>
		/// Writes the enhanced key usage text to whatever object GetTrustedServerCertificate
		/// returns at the time of the call.
		/// </summary>
		public void SetAcceptedCertEnhancedKeyUsage(string value) { 
			try { connector.GetTrustedServerCertificate().SetEnhancedKeyUsage((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetAcceptedCertSshPublicKey(){	return (string)(connector.GetTrustedServerCertificate().GetSshPublicKey()); }
		public string GetAcceptedCertSerialNumber(){	return (string)(connector.GetTrustedServerCertificate().GetSerialNumber()); }
		public string GetAcceptedCertTextData(){	return (string)(connector.GetTrustedServerCertificate().GetTextData()); }
		/// <summary>
		/// Returns the record's HasPrivateKey result unwrapped.
		/// </summary>
		public bool GetAcceptedCertHasPrivateKey(){	return (bool)(connector.GetTrustedServerCertificate().HasPrivateKey()); }
		public string GetAcceptedCertKeyContainer(){	return (string)(connector.GetTrustedServerCertificate().GetKeyContainer()); }
		public string GetAcceptedCertCharData(){	return (string)(connector.GetTrustedServerCertificate().GetCharData()); }
		public string GetAcceptedCertKeyAlgorithm(){	return (string)(connector.GetTrustedServerCertificate().GetKeyAlgorithmName()); }
		/// <summary>
		/// Sets the key algorithm text, which GetAcceptedCertKeyAlgorithm reads back through
		/// GetKeyAlgorithmName.
		/// </summary>
		public void SetAcceptedCertKeyAlgorithm(string value) { 
			try { connector.GetTrustedServerCertificate().SetKeyAlgorithm((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public int GetAcceptedCertVersion(){	return (int)(connector.GetTrustedServerCertificate().GetVersion()); }
		public string GetAcceptedCertFriendlyName(){	return (string)(connector.GetTrustedServerCertificate().GetFriendlyName()); }
		public string GetAcceptedCertSubjectSummary(){	return (string)(connector.GetTrustedServerCertificate().GetSubjectSummary()); }
		/// <summary>
		/// Returns GetStoreBytes, which SetAcceptedCertStore fills through SetStoreData.
		/// </summary>
		public byte[] GetAcceptedCertStore(){	return (byte[])(connector.GetTrustedServerCertificate().GetStoreBytes()); }
		/// <summary>
		/// Clones the array before SetStoreData, with the same null handling as the encoded setter.
		/// </summary>
		public void SetAcceptedCertStore(byte[] value) { 
			try { connector.GetTrustedServerCertificate().SetStoreData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the SliceBytes result for the given offset and length to SetStoreData.
		/// </summary>
		public void SetAcceptedCertStore(byte[] value, int offset, int length) { 
			try { connector.GetTrustedServerCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetAcceptedCertStore(string value) { 
			try { connector.GetTrustedServerCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The getter reads GetDotNetLabelText while the setter writes SetStorePath, so the two use
		/// different record members.
		/// </summary>
		public string GetAcceptedCertStorePath(){	return (string)(connector.GetTrustedServerCertificate().GetDotNetLabelText()); }
		public void SetAcceptedCertStorePath(string value) { 
			try { connector.GetTrustedServerCertificate().SetStorePath((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the raw store-type code without range checks.
		/// </summary>
		public int GetKeyStoreType(){	return (int)(connector.GetTrustedServerCertificate().GetStoreType()); }
		public string GetKeyStoreTypeName(){	
			try {
				// Maps the code through the 18-entry table below, for example 2 to "PFXFILE" and
				// 13 to "SSHPUBLIC_KEY_FILE". The client and server store-type name methods use
				// the same table.
				int value = this.GetKeyStoreType();
				switch(value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					// For example, a code of 18 or -1 lands here and reaches the caller as
					// MelmeTroException.
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Sets the store type on the trusted-server record with no range check here.
		/// </summary>
		public void SetKeyStoreType(int value) { 
			try { connector.GetTrustedServerCertificate().SetStoreType((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Acts on the accepted-certificate slot (GetTrustedServerCertificate()), the same slot as SetKeyStoreType.
		/// </summary>
		public void SetKeyStoreTypeFromString(string value) { 
			try { 
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// For example, "pemkey_file" is upper-cased to "PEMKEY_FILE", matches the seventh
				// test and sets code 6.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("USER")) {
						this.SetKeyStoreType(0); 
					} else if(((String)enum_cs_value).Equals("MACHINE")) {
						this.SetKeyStoreType(1); 
					} else if(((String)enum_cs_value).Equals("PFXFILE")) {
						this.SetKeyStoreType(2); 
					} else if(((String)enum_cs_value).Equals("PFXBLOB")) {
						this.SetKeyStoreType(3); 
					} else if(((String)enum_cs_value).Equals("JKSFILE")) {
						this.SetKeyStoreType(4); 
					} else if(((String)enum_cs_value).Equals("JKSBLOB")) {
						this.SetKeyStoreType(5); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_FILE")) {
						this.SetKeyStoreType(6); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_BLOB")) {
						this.SetKeyStoreType(7); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_FILE")) {
						this.SetKeyStoreType(8); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_BLOB")) {
						this.SetKeyStoreType(9); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_BLOB")) {
						this.SetKeyStoreType(10); 
					} else if(((String)enum_cs_value).Equals("P7BFILE")) {
						this.SetKeyStoreType(11); 
					} else if(((String)enum_cs_value).Equals("P7BBLOB")) {
						this.SetKeyStoreType(12); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_FILE")) {
						this.SetKeyStoreType(13); 
					} else if(((String)enum_cs_value).Equals("PPKFILE")) {
						this.SetKeyStoreType(14); 
					} else if(((String)enum_cs_value).Equals("PPKBLOB")) {
						this.SetKeyStoreType(15); 
					} else if(((String)enum_cs_value).Equals("XMLFILE")) {
						this.SetKeyStoreType(16); 
					} else if(((String)enum_cs_value).Equals("XMLBLOB")) {
						this.SetKeyStoreType(17); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads GetSubjectName from the record, while the setter below calls LoadBySubject.
		/// </summary>
		public string GetAcceptedCertSubject(){	return (string)(connector.GetTrustedServerCertificate().GetSubjectName()); }
		/// <summary>
		/// Setting the subject invokes LoadBySubject on the record, so the record acts on the
		/// subject text rather than just storing it.
		/// </summary>
		public void SetAcceptedCertSubject(string value) { 
			try { connector.GetTrustedServerCertificate().LoadBySubject((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetAcceptedCertSubjectAltName(){	return (string)(connector.GetTrustedServerCertificate().GetSubjectAltNameText()); }
		/// <summary>
		/// The thumbprint, issuer and subject alternative name are read-only here, and each getter
		/// is one unwrapped call.
		/// </summary>
		public string GetAcceptedCertThumbprint(){	return (string)(connector.GetTrustedServerCertificate().GetThumbprintText()); }
		public string GetAcceptedCertIssuer(){	return (string)(connector.GetTrustedServerCertificate().GetIssuerText()); }
		public string GetAcceptedCertKeyUsageText(){	return (string)(connector.GetTrustedServerCertificate().GetKeyUsageText()); }
		/// <summary>
		/// Sets the key usage text on the record, the counterpart of GetKeyUsageText.
		/// </summary>
		public void SetAcceptedCertKeyUsageText(string value) { 
			try { connector.GetTrustedServerCertificate().SetKeyUsageText((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads and writes the key usage as an int code. No validation is done in this class.
		/// </summary>
		public int GetAcceptedCertKeyUsageFlags(){	return (int)(connector.GetTrustedServerCertificate().GetKeyUsageFlags()); }
		public void SetAcceptedCertKeyUsageFlags(int value) { 
			try { connector.GetTrustedServerCertificate().SetKeyUsageFlags((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the private key name without wrapping.
		/// </summary>
		public string GetAcceptedCertPrivateKeyName(){	return (string)(connector.GetTrustedServerCertificate().GetPrivateKeyName()); }
		/// <summary>
		/// The client-certificate members below mirror the accepted-certificate ones but act on the
		/// object returned by GetSslClientCertificate().
		/// </summary>
		public void SetClientCert() { 
			// Replaces the SSL client-certificate record with a new CertificateRecord from its
			// parameterless constructor.
			try { connector.SetSslClientCertificate(new CertificateRecord());} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(string keystore) { 
			try { connector.SetSslClientCertificate(new CertificateRecord( (string)keystore));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(byte[] keystore) { 
			// Clones the keystore array when non-null, as the accepted-certificate overload does.
			try { connector.SetSslClientCertificate(new CertificateRecord( (byte[])((keystore == null) ? null : (byte[])keystore.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(int keystoreType, string keystore, string store, string alias) { 
			try { connector.SetSslClientCertificate(new CertificateRecord( (int)keystoreType, (string)keystore, (string)store, (string)alias));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(int keystoreType, string keystore, string store, byte[] alias) { 
			try { connector.SetSslClientCertificate(new CertificateRecord( (int)keystoreType, (string)keystore, (string)store, (byte[])((alias == null) ? null : (byte[])alias.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(int keystoreType, byte[] keystore, string store, string alias) { 
			try { connector.SetSslClientCertificate(new CertificateRecord( (int)keystoreType, (byte[])((keystore == null) ? null : (byte[])keystore.Clone()), (string)store, (string)alias));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCert(int keystoreType, byte[] keystore, string store, byte[] alias) { 
			// Clones both the keystore and alias arrays independently before building the record.
			try { connector.SetSslClientCertificate(new CertificateRecord( (int)keystoreType, (byte[])((keystore == null) ? null : (byte[])keystore.Clone()), (string)store, (byte[])((alias == null) ? null : (byte[])alias.Clone())));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetClientCertValidFrom(){	return (string)(connector.GetSslClientCertificate().GetValidFromText()); }
		/// <summary>
		/// Returns the client record's export data without a copy made here.
		/// </summary>
		public byte[] GetClientCertEncoded(){	return (byte[])(connector.GetSslClientCertificate().GetExportData()); }
		public void SetClientCertEncoded(byte[] value) { 
			// The client encoded setters clone, slice or encode exactly as the
			// accepted-certificate setters do, but load into the client record.
			try { connector.GetSslClientCertificate().LoadFromData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the SliceBytes result for offset and length to LoadFromData.
		/// </summary>
		public void SetClientCertEncoded(byte[] value, int offset, int length) { 
			try { connector.GetSslClientCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCertEncoded(string value) { 
			try { connector.GetSslClientCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetClientCertValidTo(){	return (string)(connector.GetSslClientCertificate().GetValidToText()); }
		public string GetClientCertEnhancedKeyUsage(){	return (string)(connector.GetSslClientCertificate().GetEnhancedKeyUsage()); }
		public void SetClientCertEnhancedKeyUsage(string value) { 
			try { connector.GetSslClientCertificate().SetEnhancedKeyUsage((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetClientCertSshPublicKey(){	return (string)(connector.GetSslClientCertificate().GetSshPublicKey()); }
		public string GetClientCertSerialNumber(){	return (string)(connector.GetSslClientCertificate().GetSerialNumber()); }
		public string GetClientCertTextData(){	return (string)(connector.GetSslClientCertificate().GetTextData()); }
		/// <summary>
		/// Reports whether the client record holds a private key, read through HasPrivateKey.
		/// </summary>
		public bool GetClientCertHasPrivateKey(){	return (bool)(connector.GetSslClientCertificate().HasPrivateKey()); }
		public string GetClientCertKeyContainer(){	return (string)(connector.GetSslClientCertificate().GetKeyContainer()); }
		public string GetClientCertCharData(){	return (string)(connector.GetSslClientCertificate().GetCharData()); }
		public string GetClientCertKeyAlgorithm(){	return (string)(connector.GetSslClientCertificate().GetKeyAlgorithmName()); }
		public void SetClientCertKeyAlgorithm(string value) { 
			try { connector.GetSslClientCertificate().SetKeyAlgorithm((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public int GetClientCertVersion(){	return (int)(connector.GetSslClientCertificate().GetVersion()); }
		public string GetClientCertFriendlyName(){	return (string)(connector.GetSslClientCertificate().GetFriendlyName()); }
		public string GetClientCertSubjectSummary(){	return (string)(connector.GetSslClientCertificate().GetSubjectSummary()); }
		public byte[] GetClientCertStore(){	return (byte[])(connector.GetSslClientCertificate().GetStoreBytes()); }
		/// <summary>
		/// Clones the array before SetStoreData on the client record.
		/// </summary>
		public void SetClientCertStore(byte[] value) { 
			try { connector.GetSslClientCertificate().SetStoreData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCertStore(byte[] value, int offset, int length) { 
			try { connector.GetSslClientCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCertStore(string value) { 
			try { connector.GetSslClientCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads GetDotNetLabelText, while the setter writes through SetStorePath.
		/// </summary>
		public string GetClientCertStorePath(){	return (string)(connector.GetSslClientCertificate().GetDotNetLabelText()); }
		public void SetClientCertStorePath(string value) { 
			try { connector.GetSslClientCertificate().SetStorePath((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the client record's raw store-type code.
		/// </summary>
		public int GetClientCertStoreType(){	return (int)(connector.GetSslClientCertificate().GetStoreType()); }
		public string GetClientCertStoreTypeName(){	
			try {
				// Uses the same 0 to 17 table as GetKeyStoreTypeName. For example, code 14 becomes
				// "PPKFILE".
				int value = this.GetClientCertStoreType();
				switch(value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Writes the store type to the client record with no range check in this class.
		/// </summary>
		public void SetClientCertStoreType(int value) { 
			try { connector.GetSslClientCertificate().SetStoreType((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetClientCertStoreTypeFromString(string value) { 
			try { 
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// For example, "xmlblob" becomes "XMLBLOB" and sets code 17 on the client record.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("USER")) {
						this.SetClientCertStoreType(0); 
					} else if(((String)enum_cs_value).Equals("MACHINE")) {
						this.SetClientCertStoreType(1); 
					} else if(((String)enum_cs_value).Equals("PFXFILE")) {
						this.SetClientCertStoreType(2); 
					} else if(((String)enum_cs_value).Equals("PFXBLOB")) {
						this.SetClientCertStoreType(3); 
					} else if(((String)enum_cs_value).Equals("JKSFILE")) {
						this.SetClientCertStoreType(4); 
					} else if(((String)enum_cs_value).Equals("JKSBLOB")) {
						this.SetClientCertStoreType(5); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_FILE")) {
						this.SetClientCertStoreType(6); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_BLOB")) {
						this.SetClientCertStoreType(7); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_FILE")) {
						this.SetClientCertStoreType(8); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_BLOB")) {
						this.SetClientCertStoreType(9); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_BLOB")) {
						this.SetClientCertStoreType(10); 
					} else if(((String)enum_cs_value).Equals("P7BFILE")) {
						this.SetClientCertStoreType(11); 
					} else if(((String)enum_cs_value).Equals("P7BBLOB")) {
						this.SetClientCertStoreType(12); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_FILE")) {
						this.SetClientCertStoreType(13); 
					} else if(((String)enum_cs_value).Equals("PPKFILE")) {
						this.SetClientCertStoreType(14); 
					} else if(((String)enum_cs_value).Equals("PPKBLOB")) {
						this.SetClientCertStoreType(15); 
					} else if(((String)enum_cs_value).Equals("XMLFILE")) {
						this.SetClientCertStoreType(16); 
					} else if(((String)enum_cs_value).Equals("XMLBLOB")) {
						this.SetClientCertStoreType(17); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetClientCertSubject(){	return (string)(connector.GetSslClientCertificate().GetSubjectName()); }
		/// <summary>
		/// Calls LoadBySubject on the client record.
		/// </summary>
		public void SetClientCertSubject(string value) { 
			try { connector.GetSslClientCertificate().LoadBySubject((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetClientCertSubjectAltName(){	return (string)(connector.GetSslClientCertificate().GetSubjectAltNameText()); }
		public string GetClientCertThumbprint(){	return (string)(connector.GetSslClientCertificate().GetThumbprintText()); }
		public string GetClientCertIssuer(){	return (string)(connector.GetSslClientCertificate().GetIssuerText()); }
		public string GetClientCertKeyUsageText(){	return (string)(connector.GetSslClientCertificate().GetKeyUsageText()); }
		public void SetClientCertKeyUsageText(string value) { 
			try { connector.GetSslClientCertificate().SetKeyUsageText((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads the client record's key usage as an int code.
		/// </summary>
		public int GetClientCertKeyUsageFlags(){	return (int)(connector.GetSslClientCertificate().GetKeyUsageFlags()); }
		public void SetClientCertKeyUsageFlags(int value) { 
			try { connector.GetSslClientCertificate().SetKeyUsageFlags((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the client record's private key name unwrapped.
		/// </summary>
		public string GetClientCertPrivateKeyName(){	return (string)(connector.GetSslClientCertificate().GetPrivateKeyName()); }
		/// <summary>
		/// The server-certificate members act on the object returned by GetPeerCertificate(). This slot has no
		/// whole-record setter.
		/// </summary>
		public string GetServerCertValidFrom(){	return (string)(connector.GetPeerCertificate().GetValidFromText()); }
		/// <summary>
		/// Returns the peer record's export data without a copy made here.
		/// </summary>
		public byte[] GetServerCertEncoded(){	return (byte[])(connector.GetPeerCertificate().GetExportData()); }
		/// <summary>
		/// Loads the peer record from a clone of the caller's array, or from null.
		/// </summary>
		public void SetServerCertEncoded(byte[] value) { 
			try { connector.GetPeerCertificate().LoadFromData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Loads the peer record from the SliceBytes result for the given offset and length.
		/// </summary>
		public void SetServerCertEncoded(byte[] value, int offset, int length) { 
			try { connector.GetPeerCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetServerCertEncoded(string value) { 
			try { connector.GetPeerCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertValidTo(){	return (string)(connector.GetPeerCertificate().GetValidToText()); }
		public string GetServerCertEnhancedKeyUsage(){	return (string)(connector.GetPeerCertificate().GetEnhancedKeyUsage()); }
		public void SetServerCertEnhancedKeyUsage(string value) { 
			try { connector.GetPeerCertificate().SetEnhancedKeyUsage((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertSshPublicKey(){	return (string)(connector.GetPeerCertificate().GetSshPublicKey()); }
		public string GetServerCertSerialNumber(){	return (string)(connector.GetPeerCertificate().GetSerialNumber()); }
		public string GetServerCertTextData(){	return (string)(connector.GetPeerCertificate().GetTextData()); }
		/// <summary>
		/// Reports whether the peer record holds a private key.
		/// </summary>
		public bool GetServerCertHasPrivateKey(){	return (bool)(connector.GetPeerCertificate().HasPrivateKey()); }
		public string GetServerCertKeyContainer(){	return (string)(connector.GetPeerCertificate().GetKeyContainer()); }
		public string GetServerCertCharData(){	return (string)(connector.GetPeerCertificate().GetCharData()); }
		public string GetServerCertKeyAlgorithm(){	return (string)(connector.GetPeerCertificate().GetKeyAlgorithmName()); }
		public void SetServerCertKeyAlgorithm(string value) { 
			try { connector.GetPeerCertificate().SetKeyAlgorithm((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public int GetServerCertVersion(){	return (int)(connector.GetPeerCertificate().GetVersion()); }
		public string GetServerCertFriendlyName(){	return (string)(connector.GetPeerCertificate().GetFriendlyName()); }
		public string GetServerCertSubjectSummary(){	return (string)(connector.GetPeerCertificate().GetSubjectSummary()); }
		public byte[] GetServerCertStore(){	return (byte[])(connector.GetPeerCertificate().GetStoreBytes()); }
		/// <summary>
		/// Clones the array before SetStoreData on the peer record.
		/// </summary>
		public void SetServerCertStore(byte[] value) { 
			try { connector.GetPeerCertificate().SetStoreData( (byte[])((value == null) ? null : (byte[])value.Clone()));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetServerCertStore(byte[] value, int offset, int length) { 
			try { connector.GetPeerCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes(value, offset, length));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetServerCertStore(string value) { 
			try { connector.GetPeerCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault(value));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertStorePath(){	return (string)(connector.GetPeerCertificate().GetDotNetLabelText()); }
		public void SetServerCertStorePath(string value) { 
			try { connector.GetPeerCertificate().SetStorePath((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns the peer record's raw store-type code.
		/// </summary>
		public int GetServerCertStoreType(){	return (int)(connector.GetPeerCertificate().GetStoreType()); }
		public string GetServerCertStoreTypeName(){	
			try {
				// Uses the same 18-name table as the other two slots. For example, code 11 becomes
				// "P7BFILE".
				int value = this.GetServerCertStoreType();
				switch(value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Writes the store type to the peer record with no range check here.
		/// </summary>
		public void SetServerCertStoreType(int value) { 
			try { connector.GetPeerCertificate().SetStoreType((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Sets the server-certificate store type through
		/// SetServerCertStoreType, not the accepted-certificate slot.
		/// </summary>
		public void SetServerCertStoreTypeFromString(string value) { 
			try { 
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// For example, "machine" is upper-cased to "MACHINE" under casing rules that keep
				// i as I, and sets code 1 on the peer record.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("USER")) {
						this.SetServerCertStoreType(0); 
					} else if(((String)enum_cs_value).Equals("MACHINE")) {
						this.SetServerCertStoreType(1); 
					} else if(((String)enum_cs_value).Equals("PFXFILE")) {
						this.SetServerCertStoreType(2); 
					} else if(((String)enum_cs_value).Equals("PFXBLOB")) {
						this.SetServerCertStoreType(3); 
					} else if(((String)enum_cs_value).Equals("JKSFILE")) {
						this.SetServerCertStoreType(4); 
					} else if(((String)enum_cs_value).Equals("JKSBLOB")) {
						this.SetServerCertStoreType(5); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_FILE")) {
						this.SetServerCertStoreType(6); 
					} else if(((String)enum_cs_value).Equals("PEMKEY_BLOB")) {
						this.SetServerCertStoreType(7); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_FILE")) {
						this.SetServerCertStoreType(8); 
					} else if(((String)enum_cs_value).Equals("PUBLIC_KEY_BLOB")) {
						this.SetServerCertStoreType(9); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_BLOB")) {
						this.SetServerCertStoreType(10); 
					} else if(((String)enum_cs_value).Equals("P7BFILE")) {
						this.SetServerCertStoreType(11); 
					} else if(((String)enum_cs_value).Equals("P7BBLOB")) {
						this.SetServerCertStoreType(12); 
					} else if(((String)enum_cs_value).Equals("SSHPUBLIC_KEY_FILE")) {
						this.SetServerCertStoreType(13); 
					} else if(((String)enum_cs_value).Equals("PPKFILE")) {
						this.SetServerCertStoreType(14); 
					} else if(((String)enum_cs_value).Equals("PPKBLOB")) {
						this.SetServerCertStoreType(15); 
					} else if(((String)enum_cs_value).Equals("XMLFILE")) {
						this.SetServerCertStoreType(16); 
					} else if(((String)enum_cs_value).Equals("XMLBLOB")) {
						this.SetServerCertStoreType(17); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertSubject(){	return (string)(connector.GetPeerCertificate().GetSubjectName()); }
		/// <summary>
		/// Calls LoadBySubject on the peer record.
		/// </summary>
		public void SetServerCertSubject(string value) { 
			try { connector.GetPeerCertificate().LoadBySubject((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertSubjectAltName(){	return (string)(connector.GetPeerCertificate().GetSubjectAltNameText()); }
		public string GetServerCertThumbprint(){	return (string)(connector.GetPeerCertificate().GetThumbprintText()); }
		public string GetServerCertIssuer(){	return (string)(connector.GetPeerCertificate().GetIssuerText()); }
		public string GetServerCertKeyUsageText(){	return (string)(connector.GetPeerCertificate().GetKeyUsageText()); }
		public void SetServerCertKeyUsageText(string value) { 
			try { connector.GetPeerCertificate().SetKeyUsageText((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads the peer record's key usage as an int code.
		/// </summary>
		public int GetServerCertKeyUsageFlags(){	return (int)(connector.GetPeerCertificate().GetKeyUsageFlags()); }
		public void SetServerCertKeyUsageFlags(int value) { 
			try { connector.GetPeerCertificate().SetKeyUsageFlags((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public string GetServerCertPrivateKeyName(){	return (string)(connector.GetPeerCertificate().GetPrivateKeyName()); }
		/// <summary>
		/// Reads GetStartMode, the value the constructor sets to 0.
		/// </summary>
		public int GetSslModeValue(){	return (int)(connector.GetStartMode()); }
		public string GetSslModeName(){	
			try {
				// For example, 0 becomes "AUTOMATIC" and 3 becomes "NONE", while 4 throws and is
				// wrapped.
				int value = this.GetSslModeValue();
				switch(value)
				{
					case 0: return "AUTOMATIC";
					case 1: return "IMPLICIT";
					case 2: return "EXPLICIT";
					case 3: return "NONE";
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes any int to SetStartMode. Only the name methods limit the range to 0 to 3.
		/// </summary>
		public void SetSslMode(int value) { 
			try { connector.SetStartMode((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetSslModeFromString(string value) { 
			try { 
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// For example, "explicit" becomes "EXPLICIT" and sets mode 2.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("AUTOMATIC")) {
						this.SetSslMode(0); 
					} else if(((String)enum_cs_value).Equals("IMPLICIT")) {
						this.SetSslMode(1); 
					} else if(((String)enum_cs_value).Equals("EXPLICIT")) {
						this.SetSslMode(2); 
					} else if(((String)enum_cs_value).Equals("NONE")) {
						this.SetSslMode(3); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Gets and sets the start-byte text through the adapter's GetStartByte and SetStartByte.
		/// </summary>
		public string GetStartByte(){	return (string)(connector.GetStartByte()); }
		public void SetStartByte(string value) { 
			try { connector.SetStartByte((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads ReadTimeoutSeconds, which starts from the 60 passed during construction.
		/// </summary>
		public int GetTimeout(){	return (int)(connector.ReadTimeoutSeconds()); }
		/// <summary>
		/// Passes the value to SetTimeout unchecked, so zero or negative values reach the adapter
		/// as given.
		/// </summary>
		public void SetTimeout(int value) { 
			try { connector.SetTimeout((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads GetTransferType, whose codes 0 to 2 match DefaultMode, AsciiMode and BinaryMode.
		/// </summary>
		public int GetTextModeValue(){	return (int)(connector.GetTransferType()); }
		public string GetTextModeName(){	
			try {
				// For example, 2 becomes "BINARY", while 3 is rejected and wrapped.
				int value = this.GetTextModeValue();
				switch(value)
				{
					case 0: return "DEFAULT";
					case 1: return "ASCII";
					case 2: return "BINARY";
					default: throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes any int to SetTransferType with no range check here.
		/// </summary>
		public void SetTextMode(int value) { 
			try { connector.SetTransferType((int)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void SetTextModeFromString(string value) { 
			try { 
				if(value == null) 
						throw new ConnectionException("The Enum string value can't be null.");
				// For example, "ascii" becomes "ASCII" and sets code 1, the AsciiMode value.
				object enum_cs_value = value.ToUpper();
				if(enum_cs_value is String) {
					if(((String)enum_cs_value).Equals("DEFAULT")) {
						this.SetTextMode(0); 
					} else if(((String)enum_cs_value).Equals("ASCII")) {
						this.SetTextMode(1); 
					} else if(((String)enum_cs_value).Equals("BINARY")) {
						this.SetTextMode(2); 
					} else throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				} else  throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Reads Wa and writes ib. The constructor passes an empty string through ib.
		/// </summary>
		public string GetFilter(){	return (string)(connector.Wa()); }
		public void SetFilter(string value) { 
			try { connector.ib((string)value);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Calls GetSigningCertificate2 and discards any return value, so this is useful only for
		/// the call's effect on the adapter.
		/// </summary>
		public void LoadSigningCertificate() { 
			try { connector.GetSigningCertificate2();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Calls TryReadLine and ignores whatever it returns.
		/// </summary>
		public void ReadLine() { 
			try { connector.TryReadLine();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Returns GetSetting's string for the given name. Unlike most commands here, this one
		/// hands a result back.
		/// </summary>
		public string ApplySetting(string setting) { 
			try { return (string)(connector.GetSetting( (string)setting));} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the path to the adapter unchanged. Null or empty values are not checked here.
		/// </summary>
		public void SetLocalFilePath(string path) { 
			try { connector.SetLocalFilePath( (string)path);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Runs the adapter's RunPendingEvents. Any callbacks it makes flow through the relay
		/// methods at the end of this class.
		/// </summary>
		public void Poll() { 
			try { connector.RunPendingEvents();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Calls GetFileSize and keeps no result. GetRemoteFileSize reads GetFileSizeSafe
		/// separately.
		/// </summary>
		public void RequestFileSize() { 
			try { connector.GetFileSize();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Abort and Quit each make a single adapter call. Only ConnectionException is translated.
		/// </summary>
		public void Abort() { 
			try { connector.Abort();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void Quit() { 
			try { connector.Quit();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Calls GetSignatureAlgorithm and discards any return value.
		/// </summary>
		public void RequestSignatureAlgorithm() { 
			try { connector.GetSignatureAlgorithm();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Upload calls Stor and Download calls Retr, with no arguments passed from this class.
		/// </summary>
		public void Upload() { 
			try { connector.Stor();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		public void Download() { 
			try { connector.Retr();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the path unchanged to the adapter's ChangeDirectory.
		/// </summary>
		public void ChangeDirectory(string path) { 
			try { connector.ChangeDirectory((string)path);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the path unchanged to MakeDirectory.
		/// </summary>
		public void MakeDirectory(string path) { 
			try { connector.MakeDirectory((string)path);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Passes the name unchanged to RenameFrom.
		/// </summary>
		public void RenameFrom(string fileName) { 
			try { connector.RenameFrom((string)fileName);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// The stream must actually be a StreamWrapper. Any other Stream throws
		/// InvalidCastException here, and that is not wrapped as MelmeTroException. The same applies
		/// to UploadFromStream.
		/// </summary>
		public void DownloadToStream(System.IO.Stream stream) { 
			// A null stream passes the cast, because casting null to a class type yields null, so
			// DownloadStream receives null.
			try { connector.DownloadStream((StreamWrapper)stream);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Like DownloadToStream, this casts to StreamWrapper before calling the adapter.
		/// </summary>
		public void UploadFromStream(System.IO.Stream stream) { 
			try { connector.UploadStream((StreamWrapper)stream);} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Runs ListDirectory. GetPort and the GetResult getters read the adapter's GetDirEntries
		/// list.
		/// </summary>
		public void ListDirectory() { 
			try { connector.ListDirectory();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		/// <summary>
		/// Runs ListNames with no arguments.
		/// </summary>
		public void ListNames() { 
			try { connector.ListNames();} 
			catch(ConnectionException __ex__) { throw new MelmeTroException(__ex__);}
		}
		
		/// <summary>
		/// Forwards to OnNodeConnected with the arguments in the same order. The method is virtual,
		/// so a subclass can replace the relay.
		/// </summary>
		public virtual void WriteRecord(string bytes, int length, string direction){
			if(this.eventListener != null) {
				this.eventListener.OnNodeConnected((string)bytes, (int)length, (string)direction);
			}
		}

		/// <summary>
		/// Forwards all five values to OnTransferProgress unchanged, including the long count.
		/// </summary>
		public virtual void WriteRow(string subject, string bodyHTML, bool withAttachments, long attachmentsCount, string date){
			if(this.eventListener != null) {
				this.eventListener.OnTransferProgress((string)subject, (string)bodyHTML, (bool)withAttachments, (long)attachmentsCount, (string)date);
			}
		}

		/// <summary>
		/// Forwards the count to OnRetryDelay.
		/// </summary>
		public virtual void ClearRow(int messageCount){
			if(this.eventListener != null) {
				this.eventListener.OnRetryDelay((int)messageCount);
			}
		}

		/// <summary>
		/// Forwards the code and text to OnErrorReported.
		/// </summary>
		public virtual void OnResult(int i, string key){
			if(this.eventListener != null) {
				this.eventListener.OnErrorReported((int)i, (string)key);
			}
		}

		/// <summary>
		/// Forwards the code and text to OnWarningReported. It mirrors OnResult but reaches a
		/// different listener method.
		/// </summary>
		public virtual void SetColumn(int i, string key){
			if(this.eventListener != null) {
				this.eventListener.OnWarningReported((int)i, (string)key);
			}
		}

		/// <summary>
		/// The skip array is passed as the same reference, so a listener that writes into it
		/// changes the caller's array. IClientSession.J routes its accept array here.
		/// </summary>
		public virtual void OnDataReceived(byte[] content, string mimeType, string filename, string alternativeContent, bool[] skip){
			if(this.eventListener != null) {
				this.eventListener.OnBufferReceived((byte[])content, (string)mimeType, (string)filename, (string)alternativeContent, (bool[])skip);
			}
		}

		/// <summary>
		/// Forwards the text to OnStatusChanged. IClientSession.uN also arrives here.
		/// </summary>
		public virtual void OnNameReceived(string text){
			if(this.eventListener != null) {
				this.eventListener.OnStatusChanged((string)text);
			}
		}

		/// <summary>
		/// Forwards the int to OnTimeoutElapsed.
		/// </summary>
		public virtual void RemoveColumn(int percentComplete){
			if(this.eventListener != null) {
				this.eventListener.OnTimeoutElapsed((int)percentComplete);
			}
		}

		/// <summary>
		/// Forwards all four arguments to OnPacketSent. The entry array is passed as the same
		/// reference, not cloned.
		/// </summary>
		public virtual void WriteBlock(int startPosition, long length, int level, byte[] entry){
			if(this.eventListener != null) {
				this.eventListener.OnPacketSent((int)startPosition, (long)length, (int)level, (byte[])entry);
			}
		}

		/// <summary>
		/// Holds a Regex with a FormatParser and an XPathNode. The fields are internal and set
		/// directly, and the empty constructor leaves all three null.
		/// </summary>
		internal sealed class RegexCache {
			internal System.Text.RegularExpressions.Regex Pattern;
			internal FormatParser Options;
			internal XPathNode Handler;
			internal RegexCache() {
			}
		}

		/// <summary>
		/// Explicit interface implementation, reachable only through an IClientSession reference.
		/// Its arguments are passed in order to OnDataReceived, so subject becomes mimeType, issuer
		/// becomes filename, status becomes alternativeContent, and the accept array becomes skip.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnDataReceived(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit implementation that routes the message through OnNameReceived. An override of
		/// OnNameReceived therefore also changes what happens here.
		/// </summary>
		void IClientSession.uN(string message)
		{
			OnNameReceived(message);
		}
	}
}
