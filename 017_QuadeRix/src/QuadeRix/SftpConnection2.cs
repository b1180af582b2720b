using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using MelmeTro.PortOps;

namespace QuadeRix
{
	/// <summary>
	/// Wraps one SSH session and forwards its events to an optional listener. Setters and
	/// operations rethrow ConnectionException as MelmeTroErrorException. Plain getters call the
	/// session directly and pass any exception through unchanged.
	/// </summary>
	public class SftpConnection2 : IParameterSink, IBaseSink, IDisposable
	{
		public const int CodeZero = 0;

		public const int CodeOne = 1;

		public const int CodeTwo = 2;

		public const int CodeThree = 3;

		public const int CodeFour = 4;

		public const int CodeFive = 5;

		public const int CodeSix = 6;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SftpConnection2() : this(null)
		{
		}

		SshSession2 session = null;

		IPublicDiagnosticsEvents portEvents = null;

		/// <summary>
		/// The session is assigned before any defaults are applied. If one of the default calls
		/// throws, the object keeps that session, and only the defaults applied before the failure
		/// are in effect.
		/// </summary>
		public SftpConnection2(IPublicDiagnosticsEvents aPortEvents)
		{
			// May be null. Every event method checks for null and does nothing when no listener is
			// set.
			portEvents = aPortEvents;
			try
			{
				session = new SshSession2(this, (IBaseSink)this);
				session.SetLocalFile("");
				session.SetLocalPort(0);
				session.SetOverwrite(false);
				session.StringToString("");
				session.SetRemotePath("");
				// Each of these calls sets the starting value that the matching public setter
				// later changes.
				session.b(2);
				((SshTransport)session).SetCompressionList("none,zlib");
				((SshTransport)session).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
				// Compression and cipher names are given in preference order, separated by commas
				// and without spaces.
				session.b("");
				session.SetResponseText("");
				((SshTransport)session).SetIntSetting(22);
				session.y("");
				session.SetStartByte(0L);
				// The starting timeout is 60, the same value GetTimeoutSeconds reads back.
				session.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Releases object resources.
		/// </summary>
		public void Dispose()
		{
			// Dispose sets the field to null, so a second Dispose does nothing. Any other member
			// called after Dispose dereferences a null session and throws NullReferenceException,
			// which is not wrapped.
			if (session != null)
			{
				session.Dispose();
				session = null;
			}
		}

		/// <summary>
		/// Sets a PortEvents object.
		/// </summary>
		/// <param name="aPortEvents"></param>
		public void SetHandler(IPublicDiagnosticsEvents aPortEvents)
		{
			// The listener can be replaced or cleared at any time. Events raised afterwards go to
			// the new value.
			portEvents = aPortEvents;
		}

		public bool IsConnected()
		{
			return session.IsSessionConnected();
		}

		public void SetKeepAlive(bool aConnected)
		{
			try
			{
				session.G(aConnected);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		#region Port Tables
			#region TableRowCount

		public int GetListCount()
		{
			// Returns the number of rows that the indexed item getters below accept.
			int num = Pop3Connection.CountItems<ArrayList>(session.GetAttachments(), 427, 'ǧ');
			return num;
		}

			#endregion

			#region GetCell

		public string GetStringItem(int q)
		{
			// The row index q is passed to the list lookup as it is. Each item getter casts the
			// row to TransferRecord, so a row of any other type throws InvalidCastException.
			string text = (string)((TransferRecord)ListItemGetter.x<ArrayList>(session.GetAttachments(), q, '̂', 819)).GetLabel();
			return text;
		}

		public string GetComparableItem(int q)
		{
			string text = (string)((TransferRecord)ListItemGetter.x<ArrayList>(session.GetAttachments(), q, '\u0084', 181)).GetOsMajorVersion();
			return text;
		}

		public long GetLongItem(int q)
		{
			long num = ((TransferRecord)ListItemGetter.x<ArrayList>(session.GetAttachments(), q, 'Ă', 307)).GetSize();
			return num;
		}

		public string GetObjectItem(int q)
		{
			string text = (string)((TransferRecord)ListItemGetter.x<ArrayList>(session.GetAttachments(), q, 'Ů', 351)).GetNote();
			return text;
		}

		public bool GetBoolItem(int q)
		{
			bool h = ((TransferRecord)ListItemGetter.x<ArrayList>(session.GetAttachments(), q, 'Ő', 353)).GetIsActive();
			return h;
		}

			#endregion
		#endregion


		#region SFTPSession
		public long GetSize()
		{
			long offsize = session.GetFileAttributes().GetAccessed();
			return offsize;
		}

		public void SetSize(long aOffset)
		{
			try
			{
				session.GetFileAttributes().SetAccessed(aOffset);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPermissions()
		{
			int bufferSize = session.GetFileAttributes().GetAccessNanos();
			return bufferSize;
		}

		public void SetPermissions(int aBufferSize)
		{
			try
			{
				session.GetFileAttributes().SetAccessNanos(aBufferSize);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetOwner()
		{
			string log = (string)session.GetFileAttributes().GetAcl();
			return log;
		}

		public void SetOwner(string aLog)
		{
			try
			{
				session.GetFileAttributes().SetAcl(aLog);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public long GetAccessTime()
		{
			long bytesTransferred = session.GetFileAttributes().GetAllocationSize();
			return bytesTransferred;
		}

		public int GetGroupId()
		{
			int connState = session.GetFileAttributes().GetAttributeBits();
			return connState;
		}

		public int GetUserId()
		{
			int transState = session.GetFileAttributes().GetAttributeBitsValid();
			return transState;
		}

		public long GetModifiedTime()
		{
			long utimes = session.GetFileAttributes().GetCreated();
			return utimes;
		}

		public void SetModifiedTime(long autimes)
		{
			try
			{
				session.GetFileAttributes().SetCreated(autimes);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetFlags()
		{
			int connectTimeout = session.GetFileAttributes().GetCreatedNanos();
			return connectTimeout;
		}

		public void SetFlags(int aconnectTimeout)
		{
			try
			{
				session.GetFileAttributes().SetCreatedNanos(aconnectTimeout);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetFileType()
		{
			int MODEType = session.GetFileAttributes().GetFileType();
			return MODEType;
		}

		public string GetFileTypeName()
		{
			try
			{
				// Only codes 1 through 9 have names; code 0 is not in the table. Any other code
				// raises ConnectionException inside the try, so callers always receive
				// MelmeTroErrorException.
				int MODEType = GetFileType();
				switch (MODEType)
				{
					case 0x1:
						return "REGULAR";
					case 0x2:
						return "DIRECTORY";
					case 0x3:
						return "SYM_LINK";
					case 0x4:
						return "SPECIAL";
					case 0x5:
						return "UNKNOWN";
					case 0x6:
						return "SOCKET";
					case 0x7:
						return "CHAR_DEVICE";
					case 0x8:
						return "BLOCK_DEVICE";
					case 0x9:
						return "FIFO";
				}
				// This throw is caught a few lines below and wrapped, so it never reaches the
				// caller as a ConnectionException.
				throw new ConnectionException("The Enum value '" + MODEType + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetEncoding()
		{
			int TYPEType = session.GetFileAttributes().GetFlags();
			return TYPEType;
		}

		public void SetEncoding(int aTYPEType)
		{
			try
			{
				session.GetFileAttributes().SetFlags(aTYPEType);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetLinkTarget()
		{
			string apptype = (string)session.GetFileAttributes().GetGroup();
			return apptype;
		}

		public void SetLinkTarget(string aApplicationType)
		{
			try
			{
				session.GetFileAttributes().SetGroup(aApplicationType);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public bool IsHidden()
		{
			bool forceLoad = session.GetFileAttributes().IsDirectory();
			return forceLoad;
		}

		public int GetChildCount()
		{
			int host = session.GetFileAttributes().GetLinkCount();
			return host;
		}

		public string GetCreator()
		{
			string hostKey = (string)session.GetFileAttributes().GetMimeType();
			return hostKey;
		}

		public void SetCreator(string aHostKey)
		{
			try
			{
				session.GetFileAttributes().SetMimeType(aHostKey);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public long GetCreatedTime()
		{
			long lastModified = session.GetFileAttributes().GetModified();
			return lastModified;
		}

		public void SetCreatedTime(long alastModified)
		{
			try
			{
				session.GetFileAttributes().SetModified(alastModified);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetMode()
		{
			int size = session.GetFileAttributes().GetModifiedNanos();
			return size;
		}

		public void SetMode(int asize)
		{
			try
			{
				session.GetFileAttributes().SetModifiedNanos(asize);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetDescription()
		{
			string remoteDir = (string)session.GetFileAttributes().GetOwner();
			return remoteDir;
		}

		public void SetDescription(string aremoteDir)
		{
			try
			{
				session.GetFileAttributes().SetOwner(aremoteDir);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPriority()
		{
			int timeOut = session.GetFileAttributes().GetPermissions();
			return timeOut;
		}

		public void SetPriority(int atimeOut)
		{
			try
			{
				session.GetFileAttributes().SetPermissions(atimeOut);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public long GetLength()
		{
			long totalTransferred = session.GetFileAttributes().GetSize();
			return totalTransferred;
		}

		public int GetBlockCount()
		{
			int transLimit = session.GetFileAttributes().GetTextHint();
			return transLimit;
		}

		public string GetLabel()
		{
			string remoteDir = (string)session.GetFileAttributes().GetUntranslatedName();
			return remoteDir;
		}

		#endregion

		#region SSHConnection
		public bool IsOpen()
		{
			bool isConnected = session.FileExists();
			return isConnected;
		}

		public void ResetOptions()
		{
			try
			{
				session.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public bool IsProxyEnabled()
		{
			bool useProxy = session.GetFirewallConfig().GetFrameworkLabel();
			return useProxy;
		}

		public void SetProxyEnabled(bool auseProxy)
		{
			try
			{
				session.GetFirewallConfig().SetAutoDetect(auseProxy);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetProxyType()
		{
			int proxyType = session.GetFirewallConfig().GetFirewallType();
			return proxyType;
		}

		public string GetProxyTypeName()
		{
			try
			{
				// Codes 0 through 3 map to names that SetProxyTypeName accepts back, so a name
				// read here can be passed to that setter. Keep the two methods in step.
				int proxyType = GetProxyType();
				switch (proxyType)
				{
					case 0x0:
						return "NONE";
					case 0x1:
						return "TUNNEL";
					case 0x2:
						return "SOCKS4";
					case 0x3:
						return "SOCKS5";
				}
				throw new ConnectionException("The Enum value '" + proxyType + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetProxyType(int aproxyType)
		{
			try
			{
				session.GetFirewallConfig().SetFirewallType(aproxyType);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetProxyTypeName(string aproxyType)
		{
			try
			{
				// Null is rejected before trimming. An unknown name reaches the final else branch
				// instead, and both cases end as MelmeTroErrorException.
				if (aproxyType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A null result from trimming counts as invalid input, just like an unknown name.
				string text = (string)EnumParser.TrimText<string>(aproxyType, 648, 641);
				if (text == null)
				{
					throw new ConnectionException("The Enum string value '" + aproxyType + "' is invalid.");
				}
				else if (SendFileOpBase.AreEqual<string, string>(text, "NONE", 'å', 'Ø'))
				{
					// Nested calls to SetProxyType wrap their own failures. The outer catch sees
					// only ConnectionException, so an exception that is already wrapped passes
					// through without being wrapped twice.
					SetProxyType(0);
				}
				else if (SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", 'Ɗ', 'Ʒ'))
				{
					SetProxyType(1);
				}
				else if (SendFileOpBase.AreEqual<string, string>(text, "SOCKS4", '̩', '̔'))
				{
					SetProxyType(2);
				}
				else if (SendFileOpBase.AreEqual<string, string>(text, "SOCKS5", 'Υ', 'Θ'))
				{
					SetProxyType(3);
				}
				else
				{
					throw new ConnectionException("The Enum string value '" + aproxyType + "' is invalid.");
				}
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetProxyHost()
		{
			string proxyAutoDetect = (string)session.GetFirewallConfig().GetHost();
			return proxyAutoDetect;
		}

		public void SetProxyHost(string aproxyAutoDetect)
		{
			try
			{
				session.GetFirewallConfig().SetHost(aproxyAutoDetect);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetProxyUser()
		{
			string proxyDomain = (string)session.GetFirewallConfig().GetPassword();
			return proxyDomain;
		}

		public void SetProxyUser(string aproxyDomain)
		{
			try
			{
				session.GetFirewallConfig().SetPassword(aproxyDomain);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetProxyPort()
		{
			int proxyPort = session.GetFirewallConfig().GetPort();
			return proxyPort;
		}

		public void SetProxyPort(int aproxyPort)
		{
			try
			{
				session.GetFirewallConfig().SetPort(aproxyPort);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetProxyPassword()
		{
			string proxyPassword = (string)session.GetFirewallConfig().GetUser();
			return proxyPassword;
		}

		public void SetProxyPassword(string aproxyPassword)
		{
			try
			{
				session.GetFirewallConfig().SetUser(aproxyPassword);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public bool IsCompressed()
		{
			bool proxyPropTunnelRedirect = session.IsIdle();
			return proxyPropTunnelRedirect;
		}

		public string GetCurrentDirectory()
		{
			string proxySourcePassword = (string)session.GetChannels();
			return proxySourcePassword;
		}

		public void SetCurrentDirectory(string aproxySourcePassword)
		{
			try
			{
				session.SetLocalFile(aproxySourcePassword);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetServerBanner()
		{
			string proxyTo = (string)session.GetLocalHost();
			return proxyTo;
		}

		public void SetServerBanner(string aproxyTo)
		{
			try
			{
				session.SetLocalHost(aproxyTo);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetRetryCount()
		{
			int proxyType = session.GetLocalPort();
			return proxyType;
		}

		public void SetRetryCount(int aproxyType)
		{
			try
			{
				session.SetLocalPort(aproxyType);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public bool IsAuthenticated()
		{
			bool reconnect = session.GetOverwrite();
			return reconnect;
		}

		public void SetCompressed(bool areconnect)
		{
			try
			{
				session.SetOverwrite(areconnect);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetHostName()
		{
			string firewallHost = (string)session.GetRemoteFile();
			return firewallHost;
		}

		public void SetHostName(string afirewallHost)
		{
			try
			{
				session.StringToString(afirewallHost);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetWorkingPath()
		{
			string firewallUser = (string)session.GetRemotePath();
			return firewallUser;
		}

		public void SetWorkingPath(string afirewallUser)
		{
			try
			{
				session.SetRemotePath(afirewallUser);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void ClearCertificate()
		{
			try
			{
				// Each certificate setter replaces the current value with a new record. This one
				// installs an empty record, which clears the setting.
				session.w(new CertificateRecord());
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificatePath(string apassword)
		{
			try
			{
				session.w(new CertificateRecord(apassword));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificateData(byte[] apassword)
		{
			try
			{
				// A null array is passed through as null without the helper call. Every byte-array
				// overload below follows the same rule.
				session.w(new CertificateRecord((apassword == null) ? null : ((byte[])SinkBase.CloneObject<Array>(apassword, 37, '('))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificate(int akey, string afingerprint, string apassword, string akeyPath)
		{
			try
			{
				session.w(new CertificateRecord(akey, afingerprint, apassword, akeyPath));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificateBlob(int akey, string afingerprint, string apassword, byte[] akeyBlob)
		{
			try
			{
				session.w(new CertificateRecord(akey, afingerprint, apassword, (akeyBlob == null) ? null : ((byte[])SinkBase.CloneObject<Array>(akeyBlob, 937, 'Τ'))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificateKeyBlob(int akey, byte[] afingerprint, string apassword, string akeyPath)
		{
			try
			{
				session.w(new CertificateRecord(akey, (afingerprint == null) ? null : ((byte[])SinkBase.CloneObject<Array>(afingerprint, 886, 'ͻ')), apassword, akeyPath));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetCertificateBlobs(int akey, byte[] afingerprint, string apassword, byte[] akeyBlob)
		{
			try
			{
				session.w(new CertificateRecord(akey, (afingerprint == null) ? null : ((byte[])SinkBase.CloneObject<Array>(afingerprint, 100, 'i')), apassword, (akeyBlob == null) ? null : ((byte[])SinkBase.CloneObject<Array>(akeyBlob, 122, 'w'))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyPath()
		{
			string protocol = (string)session.q().GetValidFromText();
			return protocol;
		}

		public byte[] GetPrivateKeyData()
		{
			byte[] userData = (byte[])session.q().GetExportData();
			return userData;
		}

		public void SetPrivateKeyData(byte[] auserData)
		{
			try
			{
				session.q().LoadFromData((auserData == null) ? null : ((byte[])SinkBase.CloneObject<Array>(auserData, 402, 'Ɵ')));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyDataRange(byte[] auserData, int aoffset, int asize)
		{
			try
			{
				// The offset and size select the part of the array to load. Whether they fit
				// within the array is left to SliceBytes.
				session.q().LoadFromData(EncodingHelper.SliceBytes(auserData, aoffset, asize));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyText(string auserData)
		{
			try
			{
				// The text is turned into bytes with EncodingHelper.EncodeDefault and then loaded
				// like the byte-array overload.
				session.q().LoadFromData(EncodingHelper.EncodeDefault(auserData));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyAlgorithm()
		{
			string userData = (string)session.q().GetValidToText();
			return userData;
		}

		public string GetPrivateKeyFingerprint()
		{
			string bytesTransferred = (string)session.q().GetEnhancedKeyUsage();
			return bytesTransferred;
		}

		public void SetPrivateKeyFingerprint(string asessionId)
		{
			try
			{
				session.q().SetEnhancedKeyUsage(asessionId);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyPassphrase()
		{
			string sessionId = (string)session.q().GetSshPublicKey();
			return sessionId;
		}

		public string GetPrivateKeyOwner()
		{
			string timestamp = (string)session.q().GetSerialNumber();
			return timestamp;
		}

		public string GetPrivateKeyType()
		{
			string timeStamp = (string)session.q().GetTextData();
			return timeStamp;
		}

		public bool IsPrivateKeyEncrypted()
		{
			bool aquire = session.q().HasPrivateKey();
			return aquire;
		}

		public string GetPrivateKeyComment()
		{
			string path = (string)session.q().GetKeyContainer();
			return path;
		}

		public string GetPrivateKeyHash()
		{
			string value = (string)session.q().GetCharData();
			return value;
		}

		public string GetPrivateKeyAlias()
		{
			string applicationData = (string)session.q().GetKeyAlgorithmName();
			return applicationData;
		}

		public void SetPrivateKeyAlias(string aapplicationPath)
		{
			try
			{
				session.q().SetKeyAlgorithm(aapplicationPath);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPrivateKeyBits()
		{
			int count = session.q().GetVersion();
			return count;
		}

		public string GetPrivateKeySource()
		{
			string itemData = (string)session.q().GetFriendlyName();
			return itemData;
		}

		public string GetPrivateKeyEncoding()
		{
			string itemName = (string)session.q().GetSubjectSummary();
			return itemName;
		}

		public byte[] GetPrivateKeyBlob()
		{
			byte[] value = (byte[])session.q().GetStoreBytes();
			return value;
		}

		public void SetPrivateKeyBlob(byte[] avalue)
		{
			try
			{
				session.q().SetStoreData((avalue == null) ? null : ((byte[])SinkBase.CloneObject<Array>(avalue, 727, '˚')));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyBlobRange(byte[] avalue, int aoffset, int asize)
		{
			try
			{
				session.q().SetStoreData(EncodingHelper.SliceBytes(avalue, aoffset, asize));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyBlobText(string avalue)
		{
			try
			{
				session.q().SetStoreData(EncodingHelper.EncodeDefault(avalue));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyName()
		{
			string value = (string)session.q().GetDotNetLabelText();
			return value;
		}

		public void SetPrivateKeyName(string alastAccess)
		{
			try
			{
				session.q().SetStorePath(alastAccess);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPrivateKeyStoreCode()
		{
			int storeLocation = session.q().GetStoreType();
			return storeLocation;
		}

		public string GetPrivateKeyStoreKind()
		{
			try
			{
				// The names and order here must match the table in SetPrivateKeyStoreKind, which
				// maps names 0 through 17 back to the same codes.
				int storeLocation = GetPrivateKeyStoreCode();
				switch (storeLocation)
				{
					case 0x0:
						return "USER";
					case 0x1:
						return "MACHINE";
					case 0x2:
						return "PFXFILE";
					case 0x3:
						return "PFXBLOB";
					case 0x4:
						return "JKSFILE";
					case 0x5:
						return "JKSBLOB";
					case 0x6:
						return "PEMKEY_FILE";
					case 0x7:
						return "PEMKEY_BLOB";
					case 0x8:
						return "PUBLIC_KEY_FILE";
					case 0x9:
						return "PUBLIC_KEY_BLOB";
					case 0xa:
						return "SSHPUBLIC_KEY_BLOB";
					case 0xb:
						return "P7BFILE";
					case 0xc:
						return "P7BBLOB";
					case 0xd:
						return "SSHPUBLIC_KEY_FILE";
					case 0xe:
						return "PPKFILE";
					case 0xf:
						return "PPKBLOB";
					case 0x10:
						return "XMLFILE";
					case 0x11:
						return "XMLBLOB";
				}
				throw new ConnectionException("The Enum value '" + storeLocation + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyStoreCode(int astoreLocation)
		{
			try
			{
				session.q().SetStoreType(astoreLocation);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPrivateKeyStoreKind(string astoreLocation)
		{
			try
			{
				if (astoreLocation == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = (string)EnumParser.TrimText<string>(astoreLocation, 784, 793);
				if (text != null)
				{
					// The table is built on the first call and then reused by every instance.
					// Later calls only look names up.
					if (LookupTables.LookupTable127 == null)
					{
						// The capacity of 18 equals the number of entries. Add throws on a
						// duplicate key, so each name may appear only once.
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
						LookupTables.LookupTable127 = dictionary;
					}
					int num;
					// The name must match the trimmed text exactly as stored. A name that is not
					// found falls through to the invalid-value throw after the block.
					if (LookupTables.LookupTable127.TryGetValue(text, out num))
					{
						switch (num)
						{
							case 0x0:
								SetPrivateKeyStoreCode(0);
								return;
							case 0x1:
								SetPrivateKeyStoreCode(1);
								return;
							case 0x2:
								SetPrivateKeyStoreCode(2);
								return;
							case 0x3:
								SetPrivateKeyStoreCode(3);
								return;
							case 0x4:
								SetPrivateKeyStoreCode(4);
								return;
							case 0x5:
								SetPrivateKeyStoreCode(5);
								return;
							case 0x6:
								SetPrivateKeyStoreCode(6);
								return;
							case 0x7:
								SetPrivateKeyStoreCode(7);
								return;
							case 0x8:
								SetPrivateKeyStoreCode(8);
								return;
							case 0x9:
								SetPrivateKeyStoreCode(9);
								return;
							case 0xa:
								SetPrivateKeyStoreCode(10);
								return;
							case 0xb:
								SetPrivateKeyStoreCode(11);
								return;
							case 0xc:
								SetPrivateKeyStoreCode(12);
								return;
							case 0xd:
								SetPrivateKeyStoreCode(13);
								return;
							case 0xe:
								SetPrivateKeyStoreCode(14);
								return;
							case 0xf:
								SetPrivateKeyStoreCode(15);
								return;
							case 0x10:
								SetPrivateKeyStoreCode(16);
								return;
							case 0x11:
								SetPrivateKeyStoreCode(17);
								return;
						}
					}
				}
				// This is reached for a null trim result, a name not in the table, or a code with
				// no case.
				throw new ConnectionException("The Enum string value '" + astoreLocation + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyFile()
		{
			string storeFileName = (string)session.q().GetSubjectName();
			return storeFileName;
		}

		public void SetPrivateKeyFile(string astoreFileName)
		{
			try
			{
				session.q().LoadBySubject(astoreFileName);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeySubject()
		{
			string subPath = (string)session.q().GetSubjectAltNameText();
			return subPath;
		}

		public string GetPrivateKeyIssuer()
		{
			string transferOperation = (string)session.q().GetThumbprintText();
			return transferOperation;
		}

		public string GetPrivateKeySerial()
		{
			string aquireResult = (string)session.q().GetIssuerText();
			return aquireResult;
		}

		public string GetPrivateKeyExpiry()
		{
			string lastClient = (string)session.q().GetKeyUsageText();
			return lastClient;
		}

		public void SetPrivateKeySerial(string aappPath)
		{
			try
			{
				session.q().SetKeyUsageText(aappPath);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPrivateKeyIterations()
		{
			int expired = session.q().GetKeyUsageFlags();
			return expired;
		}

		public void SetPrivateKeyIterations(int aexpired)
		{
			try
			{
				session.q().SetKeyUsageFlags(aexpired);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPrivateKeyUsage()
		{
			string transferFlags = (string)session.q().GetPrivateKeyName();
			return transferFlags;
		}

		public int GetAuthMethodCode()
		{
			int authenticationMethod = session.D();
			return authenticationMethod;
		}

		public string GetAuthMethod()
		{
			try
			{
				// Codes 0 through 6 must stay in the same order as the table in SetAuthMethod.
				int sSHAuthenticationMethodType = GetAuthMethodCode();
				switch (sSHAuthenticationMethodType)
				{
					case 0x0:
						return "NONE";
					case 0x1:
						return "MULTI_FACTOR";
					case 0x2:
						return "PASSWORD";
					case 0x3:
						return "PUBLIC_KEY";
					case 0x4:
						return "KEYBOARD_INTERACTIVE";
					case 0x5:
						return "GSSAPIWITH_MIC";
					case 0x6:
						return "CUSTOM";
				}
				throw new ConnectionException("The Enum value '" + sSHAuthenticationMethodType + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetAuthMethodCode(int apreferredAuthType)
		{
			try
			{
				session.b(apreferredAuthType);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetAuthMethod(string apreferredAuthType)
		{
			try
			{
				if (apreferredAuthType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = (string)EnumParser.TrimText<string>(apreferredAuthType, 583, 590);
				if (text != null)
				{
					// This table is shared and built once in the same way as the store-kind table.
					// It has 7 entries for codes 0 through 6.
					if (LookupTables.LookupTable128 == null)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
						dictionary.Add("NONE", 0);
						dictionary.Add("MULTI_FACTOR", 1);
						dictionary.Add("PASSWORD", 2);
						dictionary.Add("PUBLIC_KEY", 3);
						dictionary.Add("KEYBOARD_INTERACTIVE", 4);
						dictionary.Add("GSSAPIWITH_MIC", 5);
						dictionary.Add("CUSTOM", 6);
						LookupTables.LookupTable128 = dictionary;
					}
					int num;
					if (LookupTables.LookupTable128.TryGetValue(text, out num))
					{
						switch (num)
						{
							case 0x0:
								SetAuthMethodCode(0);
								return;
							case 0x1:
								SetAuthMethodCode(1);
								return;
							case 0x2:
								SetAuthMethodCode(2);
								return;
							case 0x3:
								SetAuthMethodCode(3);
								return;
							case 0x4:
								SetAuthMethodCode(4);
								return;
							case 0x5:
								SetAuthMethodCode(5);
								return;
							case 0x6:
								SetAuthMethodCode(6);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + apreferredAuthType + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void ClearPublicKey()
		{
			try
			{
				// The host-key setters mirror the certificate setters above, but go through
				// SetHostKey. An empty record clears the host key.
				session.SetHostKey(new CertificateRecord());
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyPath(string apassword)
		{
			try
			{
				session.SetHostKey(new CertificateRecord(apassword));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyData(byte[] apassword)
		{
			try
			{
				session.SetHostKey(new CertificateRecord((apassword == null) ? null : ((byte[])SinkBase.CloneObject<Array>(apassword, 562, 'ȿ'))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyFile(int akey, string afingerprint, string apassword, string akeyPath)
		{
			try
			{
				session.SetHostKey(new CertificateRecord(akey, afingerprint, apassword, akeyPath));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyBlob(int akey, string afingerprint, string apassword, byte[] akeyBlob)
		{
			try
			{
				session.SetHostKey(new CertificateRecord(akey, afingerprint, apassword, (akeyBlob == null) ? null : ((byte[])SinkBase.CloneObject<Array>(akeyBlob, 159, '\u0092'))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyKeyBlob(int akey, byte[] afingerprint, string apassword, string akeyPath)
		{
			try
			{
				session.SetHostKey(new CertificateRecord(akey, (afingerprint == null) ? null : ((byte[])SinkBase.CloneObject<Array>(afingerprint, 600, 'ɕ')), apassword, akeyPath));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyBlobs(int akey, byte[] afingerprint, string apassword, byte[] akeyBlob)
		{
			try
			{
				session.SetHostKey(new CertificateRecord(akey, (afingerprint == null) ? null : ((byte[])SinkBase.CloneObject<Array>(afingerprint, 713, '˄')), apassword, (akeyBlob == null) ? null : ((byte[])SinkBase.CloneObject<Array>(akeyBlob, 658, 'ʟ'))));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyPath()
		{
			// The host-key getters read from the SshTransport view of the session.
			string protocol = (string)((SshTransport)session).GetHostKey().GetValidFromText();
			return protocol;
		}

		public byte[] GetPublicKeyData()
		{
			byte[] userData = (byte[])((SshTransport)session).GetHostKey().GetExportData();
			return userData;
		}

		public void SetPublicKeyBytes(byte[] auserData)
		{
			try
			{
				((SshTransport)session).GetHostKey().LoadFromData((auserData == null) ? null : ((byte[])SinkBase.CloneObject<Array>(auserData, 2, '\u000F')));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyBytesRange(byte[] auserData, int aoffset, int asize)
		{
			try
			{
				((SshTransport)session).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(auserData, aoffset, asize));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyText(string auserData)
		{
			try
			{
				((SshTransport)session).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(auserData));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyAlgorithm()
		{
			string userData = (string)((SshTransport)session).GetHostKey().GetValidToText();
			return userData;
		}

		public string GetPublicKeyFingerprint()
		{
			string bytesTransferred = (string)((SshTransport)session).GetHostKey().GetEnhancedKeyUsage();
			return bytesTransferred;
		}

		public void SetPublicKeyFingerprint(string asessionId)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetEnhancedKeyUsage(asessionId);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyPassphrase()
		{
			string sessionId = (string)((SshTransport)session).GetHostKey().GetSshPublicKey();
			return sessionId;
		}

		public string GetPublicKeyOwner()
		{
			string timestamp = (string)((SshTransport)session).GetHostKey().GetSerialNumber();
			return timestamp;
		}

		public string GetPublicKeyType()
		{
			string timeStamp = (string)((SshTransport)session).GetHostKey().GetTextData();
			return timeStamp;
		}

		public bool IsPublicKeyEncrypted()
		{
			bool aquire = ((SshTransport)session).GetHostKey().HasPrivateKey();
			return aquire;
		}

		public string GetPublicKeyComment()
		{
			string path = (string)((SshTransport)session).GetHostKey().GetKeyContainer();
			return path;
		}

		public string GetPublicKeyHash()
		{
			string value = (string)((SshTransport)session).GetHostKey().GetCharData();
			return value;
		}

		public string GetPublicKeyAlias()
		{
			string applicationData = (string)((SshTransport)session).GetHostKey().GetKeyAlgorithmName();
			return applicationData;
		}

		public void SetPublicKeyAlias(string aapplicationPath)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetKeyAlgorithm(aapplicationPath);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPublicKeyBits()
		{
			int count = ((SshTransport)session).GetHostKey().GetVersion();
			return count;
		}

		public string GetPublicKeySource()
		{
			string itemData = (string)((SshTransport)session).GetHostKey().GetFriendlyName();
			return itemData;
		}

		public string GetPublicKeyEncoding()
		{
			string itemName = (string)((SshTransport)session).GetHostKey().GetSubjectSummary();
			return itemName;
		}

		public byte[] GetPublicKeyBlob()
		{
			byte[] value = (byte[])((SshTransport)session).GetHostKey().GetStoreBytes();
			return value;
		}

		public void SetPublicKeyBlobBytes(byte[] avalue)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetStoreData((avalue == null) ? null : ((byte[])SinkBase.CloneObject<Array>(avalue, 63, '2')));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyBlobRange(byte[] avalue, int aoffset, int asize)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(avalue, aoffset, asize));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyBlobText(string avalue)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(avalue));
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyName()
		{
			string value = (string)((SshTransport)session).GetHostKey().GetDotNetLabelText();
			return value;
		}

		public void SetPublicKeyName(string alastAccess)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetStorePath(alastAccess);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPublicKeyStoreCode()
		{
			int storeLocation = ((SshTransport)session).GetHostKey().GetStoreType();
			return storeLocation;
		}

		public string GetPublicKeyStoreKind()
		{
			try
			{
				int storeLocation = GetPublicKeyStoreCode();
				switch (storeLocation)
				{
					case 0x0:
						return "USER";
					case 0x1:
						return "MACHINE";
					case 0x2:
						return "PFXFILE";
					case 0x3:
						return "PFXBLOB";
					case 0x4:
						return "JKSFILE";
					case 0x5:
						return "JKSBLOB";
					case 0x6:
						return "PEMKEY_FILE";
					case 0x7:
						return "PEMKEY_BLOB";
					case 0x8:
						return "PUBLIC_KEY_FILE";
					case 0x9:
						return "PUBLIC_KEY_BLOB";
					case 0xa:
						return "SSHPUBLIC_KEY_BLOB";
					case 0xb:
						return "P7BFILE";
					case 0xc:
						return "P7BBLOB";
					case 0xd:
						return "SSHPUBLIC_KEY_FILE";
					case 0xe:
						return "PPKFILE";
					case 0xf:
						return "PPKBLOB";
					case 0x10:
						return "XMLFILE";
					case 0x11:
						return "XMLBLOB";
				}
				throw new ConnectionException("The Enum value '" + storeLocation + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyStoreCode(int astoreLocation)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetStoreType(astoreLocation);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void SetPublicKeyStoreKind(string astoreLocation)
		{
			try
			{
				if (astoreLocation == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = (string)EnumParser.TrimText<string>(astoreLocation, 845, 836);
				if (text != null)
				{
					// This table is separate from LookupTable127 but holds the same 18 names and
					// codes. Edit both tables together.
					if (LookupTables.LookupTable129 == null)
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
						LookupTables.LookupTable129 = dictionary;
					}
					int num;
					if (LookupTables.LookupTable129.TryGetValue(text, out num))
					{
						switch (num)
						{
							case 0x0:
								SetPublicKeyStoreCode(0);
								return;
							case 0x1:
								SetPublicKeyStoreCode(1);
								return;
							case 0x2:
								SetPublicKeyStoreCode(2);
								return;
							case 0x3:
								SetPublicKeyStoreCode(3);
								return;
							case 0x4:
								SetPublicKeyStoreCode(4);
								return;
							case 0x5:
								SetPublicKeyStoreCode(5);
								return;
							case 0x6:
								SetPublicKeyStoreCode(6);
								return;
							case 0x7:
								SetPublicKeyStoreCode(7);
								return;
							case 0x8:
								SetPublicKeyStoreCode(8);
								return;
							case 0x9:
								SetPublicKeyStoreCode(9);
								return;
							case 0xa:
								SetPublicKeyStoreCode(10);
								return;
							case 0xb:
								SetPublicKeyStoreCode(11);
								return;
							case 0xc:
								SetPublicKeyStoreCode(12);
								return;
							case 0xd:
								SetPublicKeyStoreCode(13);
								return;
							case 0xe:
								SetPublicKeyStoreCode(14);
								return;
							case 0xf:
								SetPublicKeyStoreCode(15);
								return;
							case 0x10:
								SetPublicKeyStoreCode(16);
								return;
							case 0x11:
								SetPublicKeyStoreCode(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + astoreLocation + "' is invalid.");
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyFile()
		{
			string storeFileName = (string)((SshTransport)session).GetHostKey().GetSubjectName();
			return storeFileName;
		}

		public void SetPublicKeyFileName(string astoreFileName)
		{
			try
			{
				((SshTransport)session).GetHostKey().LoadBySubject(astoreFileName);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeySubject()
		{
			string subPath = (string)((SshTransport)session).GetHostKey().GetSubjectAltNameText();
			return subPath;
		}

		public string GetPublicKeyIssuer()
		{
			string transferOperation = (string)((SshTransport)session).GetHostKey().GetThumbprintText();
			return transferOperation;
		}

		public string GetPublicKeySerial()
		{
			string aquireResult = (string)((SshTransport)session).GetHostKey().GetIssuerText();
			return aquireResult;
		}

		public string GetPublicKeyExpiry()
		{
			string lastClient = (string)((SshTransport)session).GetHostKey().GetKeyUsageText();
			return lastClient;
		}

		public void SetPublicKeySerial(string aappPath)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetKeyUsageText(aappPath);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetPublicKeyIterations()
		{
			int expired = ((SshTransport)session).GetHostKey().GetKeyUsageFlags();
			return expired;
		}

		public void SetPublicKeyIterations(int aexpired)
		{
			try
			{
				((SshTransport)session).GetHostKey().SetKeyUsageFlags(aexpired);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetPublicKeyUsage()
		{
			string transferFlags = (string)((SshTransport)session).GetHostKey().GetPrivateKeyName();
			return transferFlags;
		}

		public string GetSessionKey()
		{
			// The setter below writes the compression list given at construction, here as a single
			// comma-separated string.
			string clientProtocol = (string)((SshTransport)session).GetEncryptionType();
			return clientProtocol;
		}

		public void SetSessionKey(string aclientProtocol)
		{
			try
			{
				((SshTransport)session).SetCompressionList(aclientProtocol);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetServerVersion()
		{
			string query = (string)session.GetClientEncryption();
			return query;
		}

		public void SetServerVersion(string aquery)
		{
			try
			{
				((SshTransport)session).SetCulture(aquery);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetSessionId()
		{
			string availableSession = (string)((SshTransport)session).GetRemoteHost();
			return availableSession;
		}

		public void SetSessionId(string aavailableSession)
		{
			try
			{
				session.b(aavailableSession);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetTransferMode()
		{
			string lastModified = (string)session.GetRemoteVersion();
			return lastModified;
		}

		public void SetTransferMode(string alastModified)
		{
			try
			{
				session.SetResponseText(alastModified);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetTransferBufferSize()
		{
			// This reads the integer that the constructor set to 22.
			int port = ((SshTransport)session).ReadIntSetting();
			return port;
		}

		public void SetTransferBufferSize(int aport)
		{
			try
			{
				((SshTransport)session).SetIntSetting(aport);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string GetTransferPath()
		{
			string proxyPropRemoteHost = (string)session.k();
			return proxyPropRemoteHost;
		}

		public void SetTransferPath(string aproxyPropRemoteHost)
		{
			try
			{
				session.y(aproxyPropRemoteHost);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public long GetFreeSpace()
		{
			long offset = session.GetStartByte();
			return offset;
		}

		public void SetFreeSpace(long aoffset)
		{
			try
			{
				session.SetStartByte(aoffset);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public int GetTimeoutSeconds()
		{
			int heartbeatInterval = session.GetTimeoutSeconds();
			return heartbeatInterval;
		}

		public void SetTimeoutSeconds(int aheartbeatInterval)
		{
			try
			{
				session.SetTimeout(aheartbeatInterval);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void FlushBuffers()
		{
			try
			{
				session.fK();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string ReadRemoteText(string apath)
		{
			try
			{
				string text = (string)((SessionBase)session).GetConfigValue(apath);
				return text;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public byte[] ReadRemoteBytes(string apath)
		{
			try
			{
				byte[] array = (byte[])session.FromHex(apath);
				return array;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void DeleteRemote(string aafx)
		{
			try
			{
				session.DeleteFile(aafx);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void CommitChanges()
		{
			try
			{
				session.WaitShort();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void DiscardChanges()
		{
			try
			{
				session.fj();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string HashBytesToText(byte[] apublicKey)
		{
			try
			{
				string text = (string)session.ToHex(apublicKey);
				return text;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public string SignDataToText(byte[] apublicKey, string aformat)
		{
			try
			{
				string text = (string)session.EncodeString(apublicKey, aformat);
				return text;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public byte[] SignDataRaw(byte[] akey, string akeyType)
		{
			try
			{
				byte[] array = (byte[])session.DecodeBytes(akey, akeyType);
				return array;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void RefreshHostKeys()
		{
			try
			{
				session.Abort();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void ClearSession()
		{
			try
			{
				session.fh();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void RemoveRemote(string adestinationDir)
		{
			try
			{
				session.RemoveDirectory(adestinationDir);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void RenameRemote(string aoldPath, string anewPath)
		{
			try
			{
				session.AddToQueue(aoldPath, anewPath);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void ChangeRemoteMode(string adestinationDir)
		{
			try
			{
				session.RemoveDirectory(adestinationDir);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void ChangeRemoteOwner(string adestinationDir)
		{
			try
			{
				session.RenameFile(adestinationDir);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void CloseSession()
		{
			try
			{
				session.ClearQueue();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void UploadStream(Stream alocalFile)
		{
			try
			{
				// The explicit cast throws InvalidCastException when the stream is not a
				// StreamWrapper. Only ConnectionException is caught here, so that exception
				// reaches the caller unwrapped.
				session.SetUploadStream((StreamWrapper)alocalFile);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public byte[] EncryptData(byte[] asid, string aauthPublicKey, string apassword)
		{
			try
			{
				byte[] array = (byte[])session.AppendPayloadField(asid, aauthPublicKey, apassword);
				return array;
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void DownloadStream(Stream asourceFile)
		{
			try
			{
				// The same cast rule as UploadStream applies: any other Stream type fails before
				// the session is called.
				session.SetDownloadStream((StreamWrapper)asourceFile);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		/// <summary>The remote file the next Download reads (a path, or a file mask for ListDirectory).</summary>
		public void On(string aremoteFile)
		{
			try
			{
				session.SetRemoteFile(aremoteFile);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		/// <summary>Downloads the remote file set by On into the stream given to DownloadStream.</summary>
		public void bn()
		{
			try
			{
				session.Download();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		/// <summary>Lists the current remote directory, filtered by the mask set by On; entries arrive as events.</summary>
		public void by()
		{
			try
			{
				session.ListDirectory();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		/// <summary>Creates a directory on the server.</summary>
		public void Re(string aremoteDir)
		{
			try
			{
				session.MakeDirectory(aremoteDir);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void Reconnect()
		{
			try
			{
				session.GetState();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void OpenRemote(string ahostname, int aport)
		{
			try
			{
				// The host and port go straight to the session, with no check on the port range
				// here.
				session.y(ahostname, aport);
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void StartSession()
		{
			try
			{
				session.UpdateFileAttributes();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}

		public void CloseConnection()
		{
			try
			{
				session.fy();
			}
			catch (ConnectionException ex1)
			{
				throw new MelmeTroErrorException(ex1);
			}
		}
		#endregion

		#region ServerEvent

		/// <summary>
		/// Each event method forwards its arguments unchanged to one listener method. All of them
		/// are virtual, so a subclass can intercept an event before it is forwarded.
		/// </summary>
		public virtual void OnStatusChanged(int aTableId, string aSchema)
		{
			if (portEvents != null)
			{
				portEvents.NotifyError(aTableId, aSchema);
			}
		}

		public virtual void OnMessageReceived(string aFileName, int aType, string aAttributes)
		{
			if (portEvents != null)
			{
				portEvents.NotifyFileInfo(aFileName, aType, aAttributes);
			}
		}

		public virtual void OnTransferProgress(string aSchema, string aCatalog, bool aIsFinished, long aSize, string aCustomData)
		{
			if (portEvents != null)
			{
				portEvents.NotifyTransferState(aSchema, aCatalog, aIsFinished, aSize, aCustomData);
			}
		}

		public virtual void OnErrorRaised(int aTableId, string aFolder)
		{
			if (portEvents != null)
			{
				portEvents.NotifyWarning(aTableId, aFolder);
			}
		}

		public virtual void OnDataReceived(int action, string path, string entry)
		{
			if (portEvents != null)
			{
				portEvents.NotifyMessage(action, path, entry);
			}
		}

		public virtual void OnAuthPrompt(int aAction, string aFolder, string aCatalog, string aHandle)
		{
			if (portEvents != null)
			{
				portEvents.NotifyDetailedEvent(aAction, aFolder, aCatalog, aHandle);
			}
		}

		/// <summary>
		/// The array is forwarded as it is, without a null check on the array itself.
		/// </summary>
		public virtual void RaiseChannelList(string[] aIncluded)
		{
			if (portEvents != null)
			{
				portEvents.NotifyNameList(aIncluded);
			}
		}

		public virtual void RaiseAuthRequest(string aIP, string aHost, string aCommunity, string[] aVarBinds, bool aError)
		{
			if (portEvents != null)
			{
				portEvents.NotifyRecordUpdate(aIP, aHost, aCommunity, aVarBinds, aError);
			}
		}

		public virtual void RaiseSignatureRequest(byte[] aiPAddress, string aMACAddress, string aEnterpriseOID, bool[] aVariables)
		{
			if (portEvents != null)
			{
				portEvents.NotifyBinaryData(aiPAddress, aMACAddress, aEnterpriseOID, aVariables);
			}
		}

		public virtual void RaiseWarning(string aIncluded)
		{
			if (portEvents != null)
			{
				portEvents.NotifyStatusText(aIncluded);
			}
		}

		public virtual void OnCodeReceived(int aTableId, string aBase, string aFilter)
		{
			if (portEvents != null)
			{
				portEvents.NotifyResultCode(aTableId, aBase, aFilter);
			}
		}

		public virtual void OnPacketReceived(int aTableId, string aDN, string aRDN, long aSize, int aType, byte[] aLonData, bool[] aBool)
		{
			if (portEvents != null)
			{
				portEvents.NotifyFullRecord(aTableId, aDN, aRDN, aSize, aType, aLonData, aBool);
			}
		}

		#endregion
	}
}
