using System;
using MelmeTro;
using MelmeTro.PortOps;
using System.Web;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Resources;

namespace QuadeRix
{
	internal class SmsClient: ISmsConnection, IRecordBuilder2, IClientSession, System.IDisposable
	{
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;
		public const int ProtocolSmpp = 0;
		public const int ProtocolCimd2 = 1;
		public const int ServiceDefault = 0;
		public const int ServiceCmt = 1;
		public const int ServiceCpt = 2;
		public const int ServiceVmn = 3;
		public const int ServiceVma = 4;
		public const int ServiceWap = 5;
		public const int ServiceUssd = 6;
		public const int ServiceCbs = 7;
		public const int VersionFifty = 0;
		public const int VersionThirtyFour = 1;
		public const int VersionThirtyThree = 2;
		public const int TlsAutomatic = 0;
		public const int TlsImplicit = 1;
		public const int TlsExplicit = 2;
		public const int TlsNone = 3;

		#region Constructors

		/// <summary>
		/// Creates an instance without an event sink.
		/// </summary>
		public SmsClient() : this((ISessionBatchSink)null) {}
		#endregion

		#region Members
		private ProfileAdapter m_adapter = null;
		private ISessionBatchSink m_sink = null;
		#endregion

		#region contructor 

		/// <summary>
		/// Creates an instance with a specified event sink.
		/// </summary>
		public SmsClient(ISessionBatchSink f)
		{
			m_sink = f;
			try {
			  m_adapter = new ProfileAdapter(this, this);
			  m_adapter.SetAddressRange("");
			  m_adapter.SetMessagePriority(1);
			  m_adapter.SetPassword("");
			  m_adapter.SetUnknownFeatureFlags(0);
			  m_adapter.SetSourceAddress("");
			  m_adapter.SetHostName("");
			  m_adapter.SetServiceType(0);
			  m_adapter.y(3551);
			  m_adapter.SetSystemType("");
			  m_adapter.SetSmppVersion(1);
			  m_adapter.GetRecipient(0);
			  m_adapter.SetSystemTypeChecked("");
			  m_adapter.SetTimeout(60);
			  m_adapter.GetConfigValue("");
			}
			catch(ConnectionException) {}
		}


		#endregion
		#region Dispose

		/// <summary>
		/// This method frees the resources used by this object.
		/// </summary>
		public void Dispose()
		{
			if(m_adapter!= null) {
				m_adapter.Dispose();
				m_adapter = null;
			} 
		}
		#endregion

		#region Event Handling Methods

		/// <summary>
		/// Set A Callback
		/// </summary>
		
		public void SetEventSink(ISessionBatchSink f)
		{
			m_sink = f;
		}
		#endregion

		public bool IsConnected()
		{
			return m_adapter.TH ();
		}
		public void ResetConfiguration()
		{
			 try {
			  m_adapter.Us (new FirewallSettings ());
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public bool IsSecureConnection()
		{
			return m_adapter.GetFirewallConfig().GetFrameworkLabel ();
		}
		public void SetSecureConnection(bool value)
		{
			try {
			 m_adapter.GetFirewallConfig().SetAutoDetect (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetProxyType()
		{
			return m_adapter.GetFirewallConfig().GetFirewallType ();
		}

		
		public string GetProxyTypeName ()
		{
			try {
			 int i = GetProxyType();
			 switch(i) {
			  case ProxyNone: return "NONE";
			  case ProxyTunnel: return "TUNNEL";
			  case ProxySocks4: return "SOCKS4";
			  case ProxySocks5: return "SOCKS5";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetProxyType(int value)
		{
			try {
			 m_adapter.GetFirewallConfig().SetFirewallType (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetProxyTypeName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException ("The Enum string value can't be null.");

			  switch (value) {
			   case "NONE": {SetProxyType(0); return;}
			   case "TUNNEL": {SetProxyType(1); return;}
			   case "SOCKS4": {SetProxyType(2); return;}
			   case "SOCKS5": {SetProxyType(3); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetServerAddress()
		{
			return m_adapter.GetFirewallConfig().GetHost () as string;
		}
		public void SetServerAddress(string value)
		{
			 try {
			   m_adapter.GetFirewallConfig().SetHost (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetAccountName()
		{
			return m_adapter.GetFirewallConfig().GetPassword () as string;
		}
		public void SetAccountName(string value)
		{
			try {
			 m_adapter.GetFirewallConfig().SetPassword (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetServerPort()
		{
			return m_adapter.GetFirewallConfig().GetPort ();
		}
		public void SetServerPort(int value)
		{
			 try {
			   m_adapter.GetFirewallConfig().SetPort (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetPassword()
		{
			return m_adapter.GetFirewallConfig().GetUser () as string;
		}
		public void SetPassword(string value)
		{
			try {
			 m_adapter.GetFirewallConfig().SetUser (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public bool IsAuthenticated()
		{
			return m_adapter.GetSigningCertificate ();
		}

		public string GetSystemId()
		{
			return m_adapter.GetLocalHost () as string;
		}
		public void SetSystemId(string value)
		{
			try {
			  m_adapter.SetLocalHost (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetSystemType()
		{
			return m_adapter.GetSignatureAlgorithm () as string;
		}
		public void SetSystemType(string value)
		{
			try {
			 m_adapter.SetAddressRange (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetBindPassword()
		{
			return m_adapter.GetHashAlgorithm() as string;
		}

		public int GetPriorityLevel()
		{
			return m_adapter.GetResponseText ();
		}

		public string GetPriorityName ()
		{
			try {
			 int i = GetPriorityLevel();
			 switch(i) {
			  case 0: return "MESSAGE_PRIORITY_LOW";
			  case 1: return "MESSAGE_PRIORITY_NORMAL";
			  case 2: return "MESSAGE_PRIORITY_HIGH";
			  case 3: return "MESSAGE_PRIORITY_URGENT";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetPriorityLevel(int value)
		{
			 try {
			   m_adapter.SetMessagePriority (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SetPriorityName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			  switch (value) {
			   case "MESSAGE_PRIORITY_LOW": {SetPriorityLevel(0); return;}
			   case "MESSAGE_PRIORITY_NORMAL": {SetPriorityLevel(1); return;}
			   case "MESSAGE_PRIORITY_HIGH": {SetPriorityLevel(2); return;}
			   case "MESSAGE_PRIORITY_URGENT": {SetPriorityLevel(3); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetAddressRange()
		{
			return m_adapter.GetPassword () as string;
		}
		public void SetAddressRange(string value)
		{
			try {
			 m_adapter.SetPassword (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public int GetProtocolKind()
		{
			return m_adapter.GetUnknownFeatureFlags ();
		}

		public string GetProtocolName ()
		{
			try {
			 int i = GetProtocolKind();
			 switch(i) {
			  case ProtocolSmpp: return "SMPP";
			  case ProtocolCimd2: return "CIMD2";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetProtocolKind(int value)
		{
			 try {
			   m_adapter.SetUnknownFeatureFlags (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetProtocolName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException ("The Enum string value can't be null.");

			  switch (value) {
			   case "SMPP": {SetProtocolKind(0); return;}
			   case "CIMD2": {SetProtocolKind(1); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void RemoveParameterAt(int index)
		{
			m_adapter.GetRecipients ().RemoveAt(index);
		}

		public void ClearParameters()
		{
			m_adapter.GetRecipients ().Clear();
		}

		public void AddEmptyParameter()
		{
			m_adapter.GetRecipients ().Add (new MessageParameter());
		}
		public void AddParameter(string Command)
		{
			m_adapter.GetRecipients ().Add (new MessageParameter(Command));
		}
		public void AddNumberedParameter(string Command, int TimeoutExpiredConfig)
		{
			m_adapter.GetRecipients ().Add (new MessageParameter(Command, TimeoutExpiredConfig));
		}

		public int GetParameterCount()
		{
			return m_adapter.GetRecipients().Count;
		}

		public string GetParameterValue(int index)
		{
			return (m_adapter.GetRecipients()[index] as MessageParameter).A() as string;
		}
		public void SetParameterValue(int index, string Command)
		{
			try {
			  (m_adapter.GetRecipients()[index] as MessageParameter).sR(Command);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public int GetParameterNumber(int index)
		{
			return (m_adapter.GetRecipients()[index] as MessageParameter).T ();
		}
		public void SetParameterNumber(int index, int TimeoutExpiredConfig)
		{
			 try {
			  (m_adapter.GetRecipients()[index] as MessageParameter).sf (TimeoutExpiredConfig);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetStatusText()
		{
			return m_adapter.ThrowPendingErrors() as string;
		}
		public void SetLabel(string value)
		{
			try {
			  m_adapter.SetSourceAddress(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetLabel()
		{
			return m_adapter.GetSourceAddressOrLocalhost () as string;
		}
		public void SetDescription(string value)
		{
			try {
			 m_adapter.SetHostName (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetMessageCount()
		{
			return m_adapter.GetServiceType ();
		}

		public string GetServiceTypeName ()
		{
			try {
			 int i = GetMessageCount();
			 switch(i) {
			  case ServiceDefault: return "SERVICE_DEFAULT";
			  case ServiceCmt: return "SERVICE_CMT";
			  case ServiceCpt: return "SERVICE_CPT";
			  case ServiceVmn: return "SERVICE_VMN";
			  case ServiceVma: return "SERVICE_VMA";
			  case ServiceWap: return "SERVICE_WAP";
			  case ServiceUssd: return "SERVICE_USSD";
			  case ServiceCbs: return "SERVICE_CBS";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SetServiceType(int value)
		{
			 try {
			   m_adapter.SetServiceType (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SetServiceTypeName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			   switch (value) {
			   case "SERVICE_DEFAULT": { SetServiceType(0); return;}
			   case "SERVICE_CMT": { SetServiceType(1); return;}
			   case "SERVICE_CPT": { SetServiceType(2); return;}
			   case "SERVICE_VMN": { SetServiceType(3); return;}
			   case "SERVICE_VMA": { SetServiceType(4); return;}
			   case "SERVICE_WAP": { SetServiceType(5); return;}
			   case "SERVICE_USSD": { SetServiceType(6); return;}
			   case "SERVICE_CBS": { SetServiceType(7); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public int GetRetryCount()
		{
			return m_adapter.GetDefaultHost ();
		}
		public void SetRetryCount(int value)
		{
			 try {
			   m_adapter.y (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetHostLabel()
		{
			return m_adapter.GetSystemTypeText() as string;
		}
		public void SetHostLabel(string value)
		{
			try {
			  m_adapter.SetSystemType (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetVersion()
		{
			return m_adapter.GetSmppVersion ();
		}

		public string GetVersionName ()
		{
			try {
			 int i = GetVersion();
			 switch(i) {
			  case VersionFifty: return "VERSION_50";
			  case VersionThirtyFour: return "VERSION_34";
			  case VersionThirtyThree: return "VERSION_33";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SetVersion(int value)
		{
			 try {
			   m_adapter.SetSmppVersion (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SetVersionName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			  switch (value) {
			   case "VERSION_50": {SetVersion(0); return;}
			   case "VERSION_34": {SetVersion(1); return;}
			   case "VERSION_33": {SetVersion(2); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SubmitEmptyMessage()
		{
			try {
			  m_adapter.SetTrustedServerCertificate (new CertificateRecord());
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitTextMessage(string FileName)
		{
			try {
			  m_adapter.SetTrustedServerCertificate (new CertificateRecord(FileName));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitBinaryMessage(byte[] Blob)
		{
			try {
			  m_adapter.SetTrustedServerCertificate(new CertificateRecord(Blob != null ? (byte[])Blob.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitAddressedTextMessage(int CertEncodedLen, string CertEncoded, string CertStore, string CertStorePassword)
		{
			try {
			  m_adapter.SetTrustedServerCertificate(new CertificateRecord(CertEncodedLen, CertEncoded, CertStore, CertStorePassword));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitAddressedBinaryMessage(int CertEncodedLen, string CertEncoded, string CertStore, byte[] CertStorePassword)
		{
			try {
			  m_adapter.SetTrustedServerCertificate (new CertificateRecord(CertEncodedLen, CertEncoded, CertStore, CertStorePassword != null ? (byte[])CertStorePassword.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitMixedMessage(int CertEncodedLen, byte[] CertEncoded, string CertStore, string CertStorePassword)
		{
			try {
			  m_adapter.SetTrustedServerCertificate(new CertificateRecord(CertEncodedLen, CertEncoded != null ? (byte[])CertEncoded.Clone() : null, CertStore, CertStorePassword));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitBinaryMessagePair(int CertEncodedLen, byte[] CertEncoded, string CertStore, byte[] CertStorePassword)
		{
			try {
			  m_adapter.SetTrustedServerCertificate(new CertificateRecord(CertEncodedLen, CertEncoded != null ? (byte[])CertEncoded.Clone() : null, CertStore, CertStorePassword != null ? (byte[])CertStorePassword.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetCertificateName()
		{
			return m_adapter.GetTrustedServerCertificate().GetValidFromText() as string;
		}

		public byte[] GetCertificateBytes()
		{
			return m_adapter.GetTrustedServerCertificate().GetExportData () as byte[];
		}
		public void SetCertificateBytes(byte[] value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetCertificateSegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetCertificateText(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetCertificatePath()
		{
			return m_adapter.GetTrustedServerCertificate().GetValidToText() as string;
		}

		public string GetCertificateSubject()
		{
			return m_adapter.GetTrustedServerCertificate().GetEnhancedKeyUsage () as string;
		}

		public void SetCertificatePassword(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetEnhancedKeyUsage (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

	
		public string GetCertificateIssuer()
		{
			return m_adapter.GetTrustedServerCertificate().GetSshPublicKey () as string;
		}

		public string GetCertificateThumbprint()
		{
			return m_adapter.GetTrustedServerCertificate().GetSerialNumber () as string;
		}

    
		public string GetCertificateSerial()
		{
			return m_adapter.GetTrustedServerCertificate().GetTextData() as string;
		}

    
		public bool HasCertificate()
		{
			return m_adapter.GetTrustedServerCertificate().HasPrivateKey();
		}

    
		public string GetCertificateAlias()
		{
			return m_adapter.GetTrustedServerCertificate().GetKeyContainer () as string;
		}

    
		public string GetCertificateUsage()
		{
			return m_adapter.GetTrustedServerCertificate().GetCharData () as string;
		}

    
		public string GetCertificateExpiry()
		{
			return m_adapter.GetTrustedServerCertificate().GetKeyAlgorithmName () as string;
		}
		public void SetCertificateAlias(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

    
		public int GetCertificateLength()
		{
			return m_adapter.GetTrustedServerCertificate().GetVersion();
		}

    
		public string GetCertificateAlgorithm()
		{
			return m_adapter.GetTrustedServerCertificate().GetFriendlyName() as string;
		}

    
		public string GetCertificateFormat()
		{
			return m_adapter.GetTrustedServerCertificate().GetSubjectSummary () as string;
		}

    
		public byte[] GetCertificateData()
		{
			return m_adapter.GetTrustedServerCertificate().GetStoreBytes() as byte[];
		}
		public void SetCertificateData(byte[] value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetCertificateDataSegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetCertificateFilePath(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetCertificateKeyName()
		{
			return m_adapter.GetTrustedServerCertificate().GetDotNetLabelText () as string;
		}
		public void SetCertificateKeyName(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetStorePath (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetCertificateStoreType()
		{
			return m_adapter.GetTrustedServerCertificate().GetStoreType ();
		}

		public string GetCertificateStoreName ()
		{
			try {
			 int i = GetCertificateStoreType();
			 switch(i) {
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
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetCertificateStoreType(int value)
		{
			 try {
			  m_adapter.GetTrustedServerCertificate().SetStoreType(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetCertificateStoreName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			  switch (value) {
			   case "USER": {SetCertificateStoreType(0); return;}
			   case "MACHINE": {SetCertificateStoreType(1); return;}
			   case "PFXFILE": {SetCertificateStoreType(2); return;}
			   case "PFXBLOB": {SetCertificateStoreType(3); return;}
			   case "JKSFILE": {SetCertificateStoreType(4); return;}
			   case "JKSBLOB": {SetCertificateStoreType(5); return;}
			   case "PEMKEY_FILE": {SetCertificateStoreType(6); return;}
			   case "PEMKEY_BLOB": {SetCertificateStoreType(7); return;}
			   case "PUBLIC_KEY_FILE": {SetCertificateStoreType(8); return;}
			   case "PUBLIC_KEY_BLOB": {SetCertificateStoreType(9); return;}
			   case "SSHPUBLIC_KEY_BLOB": {SetCertificateStoreType(10); return;}
			   case "P7BFILE": {SetCertificateStoreType(11); return;}
			   case "P7BBLOB": {SetCertificateStoreType(12); return;}
			   case "SSHPUBLIC_KEY_FILE": {SetCertificateStoreType(13); return;}
			   case "PPKFILE": {SetCertificateStoreType(14); return;}
			   case "PPKBLOB": {SetCertificateStoreType(15); return;}
			   case "XMLFILE": {SetCertificateStoreType(16); return;}
			   case "XMLBLOB": {SetCertificateStoreType(17); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public string GetCertificateProvider()
		{
			return m_adapter.GetTrustedServerCertificate().GetSubjectName() as string;
		}
		public void SetCertificateProvider(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().LoadBySubject (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

    
		public string GetCertificateSecret()
		{
			return m_adapter.GetTrustedServerCertificate().GetSubjectAltNameText() as string;
		}

	
		public string GetCertificateSigner()
		{
			return m_adapter.GetTrustedServerCertificate().GetThumbprintText () as string;
		}

		public string GetCertificateSource()
		{
			return m_adapter.GetTrustedServerCertificate().GetIssuerText() as string;
		}

    
		public string GetCertificateStatus()
		{
			return m_adapter.GetTrustedServerCertificate().GetKeyUsageText() as string;
		}
		public void SetCertificateStatus(string value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetKeyUsageText (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

    
		public int GetCertificateKeySize()
		{
			return m_adapter.GetTrustedServerCertificate().GetKeyUsageFlags();
		}
		public void SetCertificateKeySize(int value)
		{
			try {
			  m_adapter.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

    
		public string GetCertificateBackup()
		{
			return m_adapter.GetTrustedServerCertificate().GetPrivateKeyName() as string;
		}

		public void SubmitEmptyRecord()
		{
			 try {
			  m_adapter.SetSslClientCertificate(new CertificateRecord());
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SubmitRecordText(string FileName)
		{
			try {
			    m_adapter.SetSslClientCertificate (new CertificateRecord(FileName));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SubmitRecordBytes(byte[] Blob)
		{
			try {
			 	m_adapter.SetSslClientCertificate(new CertificateRecord(Blob != null ? (byte[])Blob.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SubmitRecordDetails(int CertEncodedLen, string CertEncoded, string CertStore, string CertStorePassword)
		{
			try {
			  m_adapter.SetSslClientCertificate(new CertificateRecord(CertEncodedLen, CertEncoded, CertStore, CertStorePassword));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SubmitRecordDetailsBinary(int CertEncodedLen, string CertEncoded, string CertStore, byte[] CertStorePassword)
		{
			try {
			    m_adapter.SetSslClientCertificate(new CertificateRecord(CertEncodedLen, CertEncoded, CertStore, CertStorePassword != null ? (byte[])CertStorePassword.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SubmitRecordMixed(int CertEncodedLen, byte[] CertEncoded, string CertStore, string CertStorePassword)
		{
			try {
			    m_adapter.SetSslClientCertificate(new CertificateRecord(CertEncodedLen, CertEncoded != null ? (byte[])CertEncoded.Clone() : null, CertStore, CertStorePassword));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SubmitRecordPair(int CertEncodedLen, byte[] CertEncoded, string CertStore, byte[] CertStorePassword)
		{
			try {
			    m_adapter.SetSslClientCertificate(new CertificateRecord(CertEncodedLen, CertEncoded != null ? (byte[])CertEncoded.Clone() : null, CertStore, CertStorePassword != null ? (byte[])CertStorePassword.Clone() : null));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetPrivateKeyName()
		{
			return m_adapter.GetSslClientCertificate().GetValidFromText() as string;
		}

		public byte[] GetPrivateKeyBytes()
		{
			return m_adapter.GetSslClientCertificate().GetExportData () as byte[];
		}
		public void SetPrivateKeyBytes(byte[] value)
		{
			try {
			  m_adapter.GetSslClientCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetPrivateKeySegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetPrivateKeyText(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetPrivateKeyPath()
		{
			return m_adapter.GetSslClientCertificate().GetValidToText() as string;
		}

		public string GetPrivateKeySubject()
		{
			return m_adapter.GetSslClientCertificate().GetEnhancedKeyUsage () as string;
		}

		public void SetPrivateKeyPassword(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetEnhancedKeyUsage (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}


		public string GetPrivateKeyIssuer()
		{
			return m_adapter.GetSslClientCertificate().GetSshPublicKey () as string;
		}


		public string GetPrivateKeyThumbprint()
		{
			return m_adapter.GetSslClientCertificate().GetSerialNumber() as string;
		}


		public string GetPrivateKeySerial()
		{
			return m_adapter.GetSslClientCertificate().GetTextData () as string;
		}


		public bool HasPrivateKey()
		{
			return m_adapter.GetSslClientCertificate().HasPrivateKey();
		}


		public string GetPrivateKeyAlias()
		{
			return m_adapter.GetSslClientCertificate().GetKeyContainer() as string;
		}


		public string GetPrivateKeyUsage()
		{
			return m_adapter.GetSslClientCertificate().GetCharData () as string;
		}


		public string GetPrivateKeyExpiry()
		{
			return m_adapter.GetSslClientCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetPrivateKeyAlias(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public int GetPrivateKeyLength()
		{
			return m_adapter.GetSslClientCertificate().GetVersion();
		}


		public string GetPrivateKeyAlgorithm()
		{
			return m_adapter.GetSslClientCertificate().GetFriendlyName () as string;
		}


		public string GetPrivateKeyFormat()
		{
			return m_adapter.GetSslClientCertificate().GetSubjectSummary () as string;
		}


		public byte[] GetPrivateKeyData()
		{
			return m_adapter.GetSslClientCertificate().GetStoreBytes() as byte[];
		}
		public void SetPrivateKeyDataBytes(byte[] value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetPrivateKeyDataSegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetPrivateKeyPath(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetPrivateKeyKeyName()
		{
			return m_adapter.GetSslClientCertificate().GetDotNetLabelText() as string;
		}
		public void SetPrivateKeyKeyName(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetStorePath (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public int GetPrivateKeyStoreType()
		{
			return m_adapter.GetSslClientCertificate().GetStoreType ();
		}

		public string GetPrivateKeyStoreName ()
		{
			try {
			 int i = GetPrivateKeyStoreType();
			 switch(i) {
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
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetPrivateKeyStoreType(int value)
		{
			 try {
			  m_adapter.GetSslClientCertificate().SetStoreType(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetPrivateKeyStoreName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			   switch (value) {
			   case "USER": { SetPrivateKeyStoreType(0); return;}
			   case "MACHINE": { SetPrivateKeyStoreType(1); return;}
			   case "PFXFILE": { SetPrivateKeyStoreType(2); return;}
			   case "PFXBLOB": { SetPrivateKeyStoreType(3); return;}
			   case "JKSFILE": { SetPrivateKeyStoreType(4); return;}
			   case "JKSBLOB": { SetPrivateKeyStoreType(5); return;}
			   case "PEMKEY_FILE": { SetPrivateKeyStoreType(6); return;}
			   case "PEMKEY_BLOB": { SetPrivateKeyStoreType(7); return;}
			   case "PUBLIC_KEY_FILE": { SetPrivateKeyStoreType(8); return;}
			   case "PUBLIC_KEY_BLOB": { SetPrivateKeyStoreType(9); return;}
			   case "SSHPUBLIC_KEY_BLOB": { SetPrivateKeyStoreType(10); return;}
			   case "P7BFILE": { SetPrivateKeyStoreType(11); return;}
			   case "P7BBLOB": { SetPrivateKeyStoreType(12); return;}
			   case "SSHPUBLIC_KEY_FILE": { SetPrivateKeyStoreType(13); return;}
			   case "PPKFILE": { SetPrivateKeyStoreType(14); return;}
			   case "PPKBLOB": { SetPrivateKeyStoreType(15); return;}
			   case "XMLFILE": { SetPrivateKeyStoreType(16); return;}
			   case "XMLBLOB": { SetPrivateKeyStoreType(17); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetPrivateKeyProvider()
		{
			return m_adapter.GetSslClientCertificate().GetSubjectName() as string;
		}
		public void SetPrivateKeyProvider(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().LoadBySubject (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetPrivateKeySecret()
		{
			return m_adapter.GetSslClientCertificate().GetSubjectAltNameText() as string;
		}


		public string GetPrivateKeySigner()
		{
			return m_adapter.GetSslClientCertificate().GetThumbprintText() as string;
		}


		public string GetPrivateKeySource()
		{
			return m_adapter.GetSslClientCertificate().GetIssuerText () as string;
		}


		public string GetPrivateKeyStatus()
		{
			return m_adapter.GetSslClientCertificate().GetKeyUsageText() as string;
		}
		public void SetPrivateKeyStatus(string value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetKeyUsageText (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}


		public int GetPrivateKeySize()
		{
			return m_adapter.GetSslClientCertificate().GetKeyUsageFlags();
		}
		public void SetPrivateKeySize(int value)
		{
			try {
			  m_adapter.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}


		public string GetPrivateKeyBackup()
		{
			return m_adapter.GetSslClientCertificate().GetPrivateKeyName() as string;
		}


		public string GetCaCertificateName()
		{
			return m_adapter.GetPeerCertificate().GetValidFromText() as string;
		}


		public byte[] GetCaCertificateBytes()
		{
			return m_adapter.GetPeerCertificate().GetExportData() as byte[];
		}
		public void SetCaCertificateBytes(byte[] value)
		{
			try {
			  m_adapter.GetPeerCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SetCaCertificateSegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SetCaCertificateText(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetCaCertificatePath()
		{
			return m_adapter.GetPeerCertificate().GetValidToText() as string;
		}


		public string GetCaCertificateSubject()
		{
			return m_adapter.GetPeerCertificate().GetEnhancedKeyUsage() as string;
		}

		public void SetCaCertificatePassword(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public string GetCaCertificateIssuer()
		{
			return m_adapter.GetPeerCertificate().GetSshPublicKey () as string;
		}


		public string GetCaCertificateThumbprint()
		{
			return m_adapter.GetPeerCertificate().GetSerialNumber () as string;
		}


		public string GetCaCertificateSerial()
		{
			return m_adapter.GetPeerCertificate().GetTextData () as string;
		}


		public bool HasCaCertificate()
		{
			return m_adapter.GetPeerCertificate().HasPrivateKey();
		}


		public string GetCaCertificateAlias()
		{
			return m_adapter.GetPeerCertificate().GetKeyContainer() as string;
		}


		public string GetCaCertificateUsage()
		{
			return m_adapter.GetPeerCertificate().GetCharData() as string;
		}


		public string GetCaCertificateExpiry()
		{
			return m_adapter.GetPeerCertificate().GetKeyAlgorithmName () as string;
		}
		public void SetCaCertificateAlias(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetKeyAlgorithm (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public int GetCaCertificateLength()
		{
			return m_adapter.GetPeerCertificate().GetVersion();
		}


		public string GetCaCertificateAlgorithm()
		{
			return m_adapter.GetPeerCertificate().GetFriendlyName () as string;
		}


		public string GetCaCertificateFormat()
		{
			return m_adapter.GetPeerCertificate().GetSubjectSummary() as string;
		}


		public byte[] GetCaCertificateData()
		{
			return m_adapter.GetPeerCertificate().GetStoreBytes() as byte[];
		}
		public void SetCaCertificateDataBytes(byte[] value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetCaCertificateDataSegment (byte[] value, int off, int len)
		{
			try {
			  m_adapter.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetCaCertificatePath(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetCaCertificateKeyName()
		{
			return m_adapter.GetPeerCertificate().GetDotNetLabelText () as string;
		}
		public void SetCaCertificateKeyName(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetStorePath (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public int GetCaCertificateStoreType()
		{
			return m_adapter.GetPeerCertificate().GetStoreType();
		}


		public string GetCaCertificateStoreName()
		{
			try {
			 int i = GetCaCertificateStoreType();
			 switch(i) {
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
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SetCaCertificateStoreType(int value)
		{
			 try {
			  m_adapter.GetPeerCertificate().SetStoreType(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetCaCertificateStoreName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			   switch (value) {
			   case "USER": { SetCaCertificateStoreType(0); return;}
			   case "MACHINE": { SetCaCertificateStoreType(1); return;}
			   case "PFXFILE": { SetCaCertificateStoreType(2); return;}
			   case "PFXBLOB": { SetCaCertificateStoreType(3); return;}
			   case "JKSFILE": { SetCaCertificateStoreType(4); return;}
			   case "JKSBLOB": { SetCaCertificateStoreType(5); return;}
			   case "PEMKEY_FILE": { SetCaCertificateStoreType(6); return;}
			   case "PEMKEY_BLOB": { SetCaCertificateStoreType(7); return;}
			   case "PUBLIC_KEY_FILE": { SetCaCertificateStoreType(8); return;}
			   case "PUBLIC_KEY_BLOB": { SetCaCertificateStoreType(9); return;}
			   case "SSHPUBLIC_KEY_BLOB": { SetCaCertificateStoreType(10); return;}
			   case "P7BFILE": { SetCaCertificateStoreType(11); return;}
			   case "P7BBLOB": { SetCaCertificateStoreType(12); return;}
			   case "SSHPUBLIC_KEY_FILE": { SetCaCertificateStoreType(13); return;}
			   case "PPKFILE": { SetCaCertificateStoreType(14); return;}
			   case "PPKBLOB": { SetCaCertificateStoreType(15); return;}
			   case "XMLFILE": { SetCaCertificateStoreType(16); return;}
			   case "XMLBLOB": { SetCaCertificateStoreType(17); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public string GetCaCertificateProvider()
		{
			return m_adapter.GetPeerCertificate().GetSubjectName () as string;
		}
		public void SetCaCertificateProvider(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().LoadBySubject (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetCaCertificateSecret()
		{
			return m_adapter.GetPeerCertificate().GetSubjectAltNameText () as string;
		}


		public string GetCaCertificateSigner()
		{
			return m_adapter.GetPeerCertificate().GetThumbprintText() as string;
		}

		public string GetCaCertificateSource()
		{
			return m_adapter.GetPeerCertificate().GetIssuerText() as string;
		}


		public string GetCaCertificateStatus()
		{
			return m_adapter.GetPeerCertificate().GetKeyUsageText () as string;
		}
		public void SetCaCertificateStatus(string value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetKeyUsageText (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public int GetCaCertificateSize()
		{
			return m_adapter.GetPeerCertificate().GetKeyUsageFlags();
		}
		public void SetCaCertificateSize(int value)
		{
			try {
			  m_adapter.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public string GetCaCertificateBackup()
		{
			return m_adapter.GetPeerCertificate().GetPrivateKeyName() as string;
		}


		public int GetTlsMode()
		{
			return m_adapter.HN();
		}

		public string GetTlsModeName ()
		{
			try {
			 int i = GetTlsMode();
			 switch(i) {
			  case TlsAutomatic: return "AUTOMATIC";
			  case TlsImplicit: return "IMPLICIT";
			  case TlsExplicit: return "EXPLICIT";
			  case TlsNone: return "NONE";
			  default: throw new ConnectionException ("The Enum value '" + i + "' is invalid.");
			 }
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void SetTlsMode(int value)
		{
			 try {
			   m_adapter.GetRecipient (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetTlsModeName(string value)
		{
			 try {
			  if(value == null) throw new ConnectionException("The Enum string value can't be null.");

			  switch (value) {
			   case "AUTOMATIC": {SetTlsMode(0); return;}
			   case "IMPLICIT": {SetTlsMode(1); return;}
			   case "EXPLICIT": {SetTlsMode(2); return;}
			   case "NONE": {SetTlsMode(3); return;}
			   default: throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			  }
			 }
			 catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string GetAuthToken()
		{
			return m_adapter.GetSystemType() as string;
		}
		public void SetAuthToken(string value)
		{
			try {
			  m_adapter.SetSystemTypeChecked (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public int GetTimeoutSeconds()
		{
			return m_adapter.GetTimeoutSeconds();
		}
		public void SetTimeoutSeconds(int value)
		{
			try {
			  m_adapter.SetTimeout(value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}


		public string GetLogFile()
		{
			return m_adapter.GetUserId () as string;
		}
		public void SetLogFile(string value)
		{
			try {
			  m_adapter.GetConfigValue (value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void AppendLogEntry(int CmdIndex, string Value)
		{
			 try {
			  m_adapter.AddRecipientWithType(CmdIndex, Value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void LoadLog(string Host)
		{
			 try {
			  m_adapter.SubmitMessageToRecipient(Host);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void FlushQueue()
		{
			 try {
			   m_adapter.SendEnquireLink();
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void SaveLog(string FilePath)
		{
			 try {
			   m_adapter.SubmitMessageText(FilePath);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string ReadLog(string FilePath)
		{
			 try {
			   return ((SessionBase)m_adapter).GetConfigValue(FilePath) as string;
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}
		public void SetHeader(string Key, string Value)
		{
			 try {
			  m_adapter.BindWithCredentials(Key, Value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void ResetSession()
		{
			 try {
			  m_adapter.Disconnect();
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public void ReconnectSession()
		{
			 try {
			   m_adapter.WaitShort();
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public void CloseSession()
		{
			 try {
			  m_adapter.Abort();
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}
		public void SetSessionParameter(string Key, string Value)
		{
			 try {
			  m_adapter.SendUnbindSubmit(Key, Value);
			}
			catch(ConnectionException e) {throw new MelmeTroException(e);}
		}

		public byte[] ExecuteCommand(int CmdIndex, byte[] Value)
		{
			 try {
			   return m_adapter.n(CmdIndex, Value) as byte[];
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string DecodeResponse(byte[] PublicKeyFingerprint)
		{
			 try {
			   return m_adapter.SubmitMessage(PublicKeyFingerprint) as string;
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}

		public string EncodeRequest(string PublicKeyFingerprint)
		{
			 try {
			   return m_adapter.EncodeMessage(PublicKeyFingerprint) as string;
			}
			catch(ConnectionException e) {throw new MelmeTroException(e as ConnectionException);}
		}



		/// <summary>Event receiver</summary>
		public virtual void NotifyStatus(int param0, string param1)
		{
			if(m_sink != null) 
				m_sink.HandleStatus(param0, param1);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyMessage(string param0, int param1, string param2)
		{
			if(m_sink != null) 
				m_sink.HandleError(param0, param1, param2);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyError(int param0, string param1)
		{
			if(m_sink != null) 
				m_sink.HandleNotice(param0, param1);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyConnect(int param0, string param1)
		{
			if(m_sink != null) 
				m_sink.HandleWarning(param0, param1);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifySubmit(string param0, string param1, string param2, string param3, int param4, int param5, int param6, string param7, int[] param8)
		{
			if(m_sink != null) 
				m_sink.SubmitQuery(param0, param1, param2, param3, param4, param5, param6, param7, param8);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyDelivery(string param0, int param1, int param2, string param3)
		{
			if(m_sink != null) 
				m_sink.ReadRecord(param0, param1, param2, param3);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyData(int param0, byte[] param1, int param2, int param3, string param4, string param5, int param6)
		{
			if(m_sink != null) 
				m_sink.WriteBlock(param0, param1, param2, param3, param4, param5, param6);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyClosed()
		{
			if(m_sink != null) 
				m_sink.Reset();
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyFileTransfer(byte[] param0, string param1, string param2, string param3, bool[] param4)
		{
			if(m_sink != null) 
				m_sink.ApplyOptions(param0, param1, param2, param3, param4);
		}

		/// <summary>Event receiver</summary>
		public virtual void NotifyTextEvent(string param0)
		{
			if(m_sink != null) 
				m_sink.Log(param0);
		}

			void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				NotifyFileTransfer(certificate, subject, issuer, status, accept);
			}

			void IClientSession.uN(string message)
			{
				NotifyTextEvent(message);
			}
		}   
}
