using System;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix{
/// <summary>
/// Exposes the underlying FileSender through a flat get/set API. Only ConnectionException from the
/// sender is wrapped in MelmeTroErrorException. Other exceptions, such as bad indexes, bad casts or
/// use after Dispose, pass through unchanged.
/// </summary>
class ConnectionFacade5 : ClientBase, IClientSession, IDisposable {
	/// <summary>
	/// These values match the integers that GetCompressionName and SetCompressionName map to "NONE"
	/// and "ZLIB".
	/// </summary>
	public const int CompressionNone = 0;
	public const int CompressionZlib = 1;

	/// <summary>
	/// These values match the integers that GetSslModeName and SetSslModeName map to "AUTOMATIC",
	/// "IMPLICIT", "EXPLICIT" and "NONE".
	/// </summary>
	public const int AutomaticMode = 0;
	public const int ImplicitMode = 1;
	public const int ExplicitMode = 2;
	public const int NoneMode = 3;

	/// <summary>
	/// Builds an instance with no listener, so every Notify method does nothing until
	/// SetEventHandler is called.
	/// </summary>
	public ConnectionFacade5() : this(null) {}
	private FileSender sender = null;
	private IPacketWriter listener = null;
	/// <summary>
	/// The listener may be null. Each Notify method checks for null before forwarding.
	/// </summary>
	public ConnectionFacade5(IPacketWriter o)
	  { 
		this.listener = o;
		// The defaults run in order inside one try. A ConnectionException from any step is
		// swallowed, and the defaults after that step are then not applied. If the FileSender
		// constructor itself throws, sender stays null and later members fail with
		// NullReferenceException.
		try {
			// This instance is passed twice, presumably as the owner and as the event sink for the
			// sender's callbacks.
			sender = new FileSender(this, this);
            sender.SetFrom("");
            sender.SetTo("");
            sender.SetAs2From("1.0");
            // 0 is CompressionNone.
            sender.SetCompressionFormat(0);
            ((As2Sender2)sender).SetPayload("3DES");
            sender.SetMessageFilePath("");
            sender.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5");
            sender.SetMdnTo("");
            sender.ParseMic("");
            sender.SetDebugMode(true);
            sender.SetRemoteHost("");
            sender.SetRemotePassword("");
            sender.SetPayload("");
            sender.SetMicAlgorithm("sha1");
            // 3 is NoneMode, the value that GetSslModeName reports as "NONE".
            sender.GetRecipient(3);
            sender.SetSubject("");
            sender.ShouldLog("");
		} catch (ConnectionException) {
		}

	}

	/// <summary>
	/// This can be called more than once. Clearing the field makes later calls do nothing. Any
	/// other member called after Dispose dereferences a null sender.
	/// </summary>
	public void Dispose() {
		if (sender != null) {
			sender.Dispose();
			sender = null;
		}
	}
	/// <summary>
	/// The listener can be swapped or cleared at any time. The next Notify call uses whatever is
	/// current.
	/// </summary>
	public void SetEventHandler(IPacketWriter lsr) {
		this.listener = lsr;
	}
	/// <summary>
	/// Getters use "as string", so a non-string value from the sender comes back as null instead of
	/// throwing.
	/// </summary>
	public string GetSessionData() {
		return sender.GetFrom() as string;
	}
	public void SetHost(string val) {
		try {
			sender.SetFrom(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetHostName() {
		return sender.GetTo() as string;
	}
	public void SetUserName(string val) {
		try {
			sender.SetTo(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPassword() {
		return sender.GetVersion() as string;
	}
	public void SetProtocolVersion(string val) {
		try {
			sender.SetAs2From(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Header members use an index into the sender's MIME part list. An out-of-range index throws
	/// from the list itself and is not wrapped.
	/// </summary>
	public void RemoveHeaderAt(int index) {
		sender.GetMimeParts().RemoveAt(index);
	}
	public void ClearHeaders() {
		sender.GetMimeParts().Clear();
	}
	public void AddEmptyHeader() {
		sender.GetMimeParts().Add(new EdiDocument());
	}
	public void AddHeader(string name) {
		sender.GetMimeParts().Add(new EdiDocument(name));
	}
	public void AddHeaderPair(string name, string value) {
		sender.GetMimeParts().Add(new EdiDocument(name, value));
	}
	public void AddHeaderTriple(string name, string value, string extra) {
		sender.GetMimeParts().Add(new EdiDocument(name, value, extra));
	}
	public int GetHeaderCount() {
		return sender.GetMimeParts().Count;
	}
	/// <summary>
	/// The cast holds as long as every element was added through the Add*Header methods, which only
	/// add EdiDocument.
	/// </summary>
	private EdiDocument GetHeader(int index) {
		return (EdiDocument)sender.GetMimeParts()[index];
	}
	public string GetHeaderValue(int index) {
		return GetHeader(index).GetContentType() as string;
	}
	public void SetHeaderValue(int index, string val) {
		try {
			GetHeader(index).SetContentType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public byte[] GetHeaderBytes(int index) {
		return GetHeader(index).GetBytes() as byte[];
	}
	/// <summary>
	/// The bytes are decoded with the sender's signing certificate as the second argument. Decode
	/// failures of type ConnectionException are wrapped.
	/// </summary>
	public string GetHeaderDecoded(int index) {
		object val;
		try {
			val = CodecHelper.GetString(GetHeader(index).GetBytes(), ((SessionBase)sender).GetSigningCertificate());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return val as string;
	}
	/// <summary>
	/// The array is cloned so that later changes by the caller do not alter the stored header. A
	/// null array stays null.
	/// </summary>
	public void SetHeaderBytes(int index, byte[] val) {
		try {
			GetHeader(index).SetBytes(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Only len bytes starting at off are stored. For example, off 2 and len 3 on a 10-byte array
	/// keep bytes 2 to 4.
	/// </summary>
	public void SetHeaderSegment(int index, byte[] value, int off, int len) {
		try {
			GetHeader(index).SetBytes(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// The string is turned into bytes with the helper's default encoding before it is stored.
	/// </summary>
	public void SetHeaderEncoded(int index, string value) {
		try {
			GetHeader(index).SetBytes(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetHeaderName(int index) {
		return GetHeader(index).GetFileName() as string;
	}
	public void SetHeaderName(int index, string val) {
		try {
			GetHeader(index).SetFileName(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetHeaderLabel(int index) {
		return GetHeader(index).GetHeadersText() as string;
	}
	public void SetHeaderLabel(int index, string val) {
		try {
			GetHeader(index).SetHeadersFromText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public Stream GetHeaderStream(int index) {
		return (Stream)GetHeader(index).GetContentId();
	}
	/// <summary>
	/// The stream must be a StreamWrapper. Any other Stream type throws InvalidCastException, which
	/// is not wrapped.
	/// </summary>
	public void SetHeaderStream(int index, Stream val) {
		try {
			GetHeader(index).SetFile((StreamWrapper)val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetHeaderText(int index) {
		return GetHeader(index).GetFrameworkLabel() as string;
	}
	public void SetHeaderText(int index, string val) {
		try {
			GetHeader(index).SetName(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public Stream GetHeaderStreamCopy(int index) {
		return (Stream)GetHeader(index).TryGetFile();
	}
	public void SetHeaderStreamCopy(int index, Stream val) {
		try {
			GetHeader(index).AddFile((StreamWrapper)val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetCompressionMode() {
		return sender.GetCompressionFormat();
	}
	/// <summary>
	/// Only 0 and 1 have names. Any other stored value raises an error instead of returning a
	/// fallback.
	/// </summary>
	public string GetCompressionName() {
		string enumValue;
		try {
			int enumInt = GetCompressionMode();
			switch (enumInt) {
			case 0:
				enumValue = "NONE";
				break;
			case 1:
				enumValue = "ZLIB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetCompressionMode(int val) {
		try {
			sender.SetCompressionFormat(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Input is trimmed, then compared case-sensitively. " ZLIB " is accepted, but "zlib" is
	/// rejected. The error message quotes the untrimmed input.
	/// </summary>
	public void SetCompressionName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			if (val_string == "NONE")
				SetCompressionMode(0);
			else if (val_string == "ZLIB")
				SetCompressionMode(1);
			else
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public bool IsSecure() {
		return sender.GetOutgoingFile();
	}
	public void SetSecure(bool val) {
		try {
			sender.SetConnection(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void ClearCertificate() {
		try {
			sender.SetOutgoingFile(new MimeEnvelope());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// The data is cloned before it is wrapped, so the caller keeps ownership of its own array.
	/// </summary>
	public void SetCertificateData(byte[] data, string name) {
		try {
			sender.SetOutgoingFile(new MimeEnvelope(data == null ? null : (byte[])data.Clone(), name));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetCertificateFile(string path, string name) {
		try {
			sender.SetOutgoingFile(new MimeEnvelope(path, name));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Key members cast the sender to As2Sender2. This cast throws InvalidCastException if the
	/// sender is not of that type.
	/// </summary>
	public byte[] GetKeyBytes() {
		return ((As2Sender2)sender).GetOutgoingFile().GetData() as byte[];
	}
	public void SetKeyBytes(byte[] val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetKeySegment(byte[] value, int off, int len) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetKeyText(string value) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetKeyText() {
		return ((As2Sender2)sender).GetOutgoingFile().GetFrameworkLabel() as string;
	}
	public void SetKeyPath(string val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().ParseMimeType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetKeyAlias() {
		return ((As2Sender2)sender).GetOutgoingFile().GetDotNetLabelText() as string;
	}
	public void SetKeyAlias(string val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetName(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public Stream OpenKeyStream() {
		return (Stream)((As2Sender2)sender).GetOutgoingFile().GetDocument();
	}
	public void SetKeyStream(Stream val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetDocument((StreamWrapper)val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetKeyPassword() {
		return ((As2Sender2)sender).GetOutgoingFile().GetLookupText() as string;
	}
	public void SetKeyPassword(string val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetFileName(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public Stream GetKeyStoreStream() {
		return (Stream)((As2Sender2)sender).GetOutgoingFile().GetOsMajorVersion();
	}
	public void SetKeyStoreStream(Stream val) {
		try {
			((As2Sender2)sender).GetOutgoingFile().SetAttachment((StreamWrapper)val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetKeyStoreType() {
		return ((As2Sender2)sender).GetPayload() as string;
	}
	public void SetKeyStoreType(string val) {
		try {
			((As2Sender2)sender).SetPayload(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void ResetProxy() {
		try {
			sender.SetFirewall(new FirewallSettings());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public bool IsProxyEnabled() {
		return sender.GetFirewall().GetFrameworkLabel();
	}
	public void SetProxyEnabled(bool val) {
		try {
			sender.GetFirewall().SetAutoDetect(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetProxyType() {
		return sender.GetFirewall().GetFirewallType();
	}
	/// <summary>
	/// The names cover 0 to 3 only. Any other type value set through SetProxyType makes this method
	/// throw.
	/// </summary>
	public string GetProxyTypeName() {
		string enumValue;
		try {
			int enumInt = GetProxyType();
			switch (enumInt) {
			case 0:
				enumValue = "NONE";
				break;
			case 1:
				enumValue = "TUNNEL";
				break;
			case 2:
				enumValue = "SOCKS4";
				break;
			case 3:
				enumValue = "SOCKS5";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetProxyType(int val) {
		try {
			sender.GetFirewall().SetFirewallType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Trimmed, case-sensitive match against the four names, mapped to 0 to 3 in the same order as
	/// GetProxyTypeName.
	/// </summary>
	public void SetProxyTypeName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			if (val_string == "NONE")
				SetProxyType(0);
			else if (val_string == "TUNNEL")
				SetProxyType(1);
			else if (val_string == "SOCKS4")
				SetProxyType(2);
			else if (val_string == "SOCKS5")
				SetProxyType(3);
			else
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetProxyHost() {
		return sender.GetFirewall().GetHost() as string;
	}
	public void SetProxyHost(string val) {
		try {
			sender.GetFirewall().SetHost(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetProxyUser() {
		return sender.GetFirewall().GetPassword() as string;
	}
	public void SetProxyUser(string val) {
		try {
			sender.GetFirewall().SetPassword(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetProxyPort() {
		return sender.GetFirewall().GetPort();
	}
	public void SetProxyPort(int val) {
		try {
			sender.GetFirewall().SetPort(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetProxyPassword() {
		return sender.GetFirewall().GetUser() as string;
	}
	public void SetProxyPassword(string val) {
		try {
			sender.GetFirewall().SetUser(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetServerName(string val) {
		try {
			((As2Sender2)sender).SetAsyncInfoDir(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetServerName() {
		return sender.GetAsyncInfoDir() as string;
	}
	public string GetServerVersion() {
		return sender.GetLocalHost() as string;
	}
	public void SetServerVersion(string val) {
		try {
			sender.SetLocalHost(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetLocalPath() {
		return sender.GetResponseFileName() as string;
	}
	public void SetLocalPath(string val) {
		try {
			sender.SetMessageFilePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWorkingDirectory() {
		return ((As2Sender2)sender).GetLogDirectory() as string;
	}
	public string GetRemoteDirectory() {
		return sender.GetMdnOptions() as string;
	}
	public void SetSignedReceiptPolicy(string val) {
		try {
			sender.SetMdnOptions(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void ClearSignatureInfo() {
		try {
			sender.ProcessMdn(new MdnReport());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// A null data array is passed on as null. Otherwise a copy is stored.
	/// </summary>
	public void SetSignatureInfo(string name, byte[] data) {
		try {
			sender.ProcessMdn(new MdnReport(name, data == null ? null : (byte[])data.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public byte[] GetSignatureBytes() {
		return sender.GetMdn().GetBytes() as byte[];
	}
	public string GetSignatureName() {
		return sender.GetMdn().GetContent() as string;
	}
	public string GetSignatureAlgorithm() {
		return sender.GetMdn().GetNotification() as string;
	}
	public string GetSignatureDigest() {
		return sender.GetMdn().GetTextBody() as string;
	}
	public string GetSignatureLabel() {
		return sender.GetMdn().GetReceivedMic() as string;
	}
	public string GetSignatureHash() {
		return sender.GetMdn().GetProtocol() as string;
	}
	public string GetSignatureSubject() {
		return sender.GetMdnTo() as string;
	}
	public void SetSignatureSubject(string val) {
		try {
			sender.SetMdnTo(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetSignatureIssuer() {
		return sender.GetOriginatorAddress() as string;
	}
	public void SetSignatureIssuer(string val) {
		try {
			sender.SetMessageId(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetSignatureSerial() {
		return ((As2Sender2)sender).GetOriginalMic() as string;
	}
	public void SetSignatureSerial(string val) {
		try {
			sender.ParseMic(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public bool IsSignatureEnabled() {
		return sender.IsDebugMode();
	}
	public void SetSignatureEnabled(bool val) {
		try {
			sender.SetDebugMode(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetEncryptionName() {
		return sender.GetHashAlgorithmName() as string;
	}
	public void SetEncryptionName(string val) {
		try {
			sender.SetRemoteHost(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void ClearMessage() {
		try {
			sender.SetReceiptSigner(new CertificateRecord());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Each SetMessage overload replaces the whole receipt-signer record. It does not edit the
	/// existing one, so fields set earlier through the SetBody methods are lost.
	/// </summary>
	public void SetMessageText(string cert) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(cert));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetMessageBytes(byte[] cert) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(cert == null ? null : (byte[])cert.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// The storeType values are the same 0 to 17 codes that GetStoreTypeName names.
	/// </summary>
	public void SetMessageFields(int storeType, string store, string password, string subject) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(storeType, store, password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetMessageFieldsBytes(int storeType, string store, string password, byte[] encoded) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(storeType, store, password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetMessageFirstBytes(int storeType, byte[] store, string password, string subject) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetMessageBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			sender.SetReceiptSigner(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetBodyText() {
		return sender.GetReceiptSigner().GetValidFromText() as string;
	}
	public byte[] GetBodyBytes() {
		return sender.GetReceiptSigner().GetExportData() as byte[];
	}
	/// <summary>
	/// This loads into the current receipt-signer record in place, unlike the SetMessage overloads,
	/// which replace it.
	/// </summary>
	public void SetBodyBytes(byte[] val) {
		try {
			sender.GetReceiptSigner().LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetBodySegment(byte[] value, int off, int len) {
		try {
			sender.GetReceiptSigner().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetBodyText(string value) {
		try {
			sender.GetReceiptSigner().LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetBodyTag() {
		return sender.GetReceiptSigner().GetValidToText() as string;
	}
	public string GetBodyLabel() {
		return sender.GetReceiptSigner().GetEnhancedKeyUsage() as string;
	}
	public void SetBodyLabel(string val) {
		try {
			sender.GetReceiptSigner().SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetBodyMeta() {
		return sender.GetReceiptSigner().GetSshPublicKey() as string;
	}
	public string GetBodyKey() {
		return sender.GetReceiptSigner().GetSerialNumber() as string;
	}
	public string GetBodyValue() {
		return sender.GetReceiptSigner().GetTextData() as string;
	}
	public bool IsBodyFlag() {
		return sender.GetReceiptSigner().HasPrivateKey();
	}
	public string GetBodyKind() {
		return sender.GetReceiptSigner().GetKeyContainer() as string;
	}
	public string GetBodyOwner() {
		return sender.GetReceiptSigner().GetCharData() as string;
	}
	public string GetBodyOrigin() {
		return sender.GetReceiptSigner().GetKeyAlgorithmName() as string;
	}
	public void SetBodyOrigin(string val) {
		try {
			sender.GetReceiptSigner().SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetBodyCount() {
		return sender.GetReceiptSigner().GetVersion();
	}
	public string GetBodyChecksum() {
		return sender.GetReceiptSigner().GetFriendlyName() as string;
	}
	public string GetBodyDigest() {
		return sender.GetReceiptSigner().GetSubjectSummary() as string;
	}
	public byte[] GetBodyHash() {
		return sender.GetReceiptSigner().GetStoreBytes() as byte[];
	}
	public void SetBodyHash(byte[] val) {
		try {
			sender.GetReceiptSigner().SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetBodyHashSegment(byte[] value, int off, int len) {
		try {
			sender.GetReceiptSigner().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetBodyHashText(string value) {
		try {
			sender.GetReceiptSigner().SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetBodyHashName() {
		return sender.GetReceiptSigner().GetDotNetLabelText() as string;
	}
	public void SetBodyHashName(string val) {
		try {
			sender.GetReceiptSigner().SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetStoreType() {
		return sender.GetReceiptSigner().GetStoreType();
	}
	/// <summary>
	/// The names cover the store type codes 0 to 17. Any other value raises an error.
	/// </summary>
	public string GetStoreTypeName() {
		string enumValue;
		try {
			int enumInt = GetStoreType();
			switch (enumInt) {
			case 0:
				enumValue = "USER";
				break;
			case 1:
				enumValue = "MACHINE";
				break;
			case 2:
				enumValue = "PFXFILE";
				break;
			case 3:
				enumValue = "PFXBLOB";
				break;
			case 4:
				enumValue = "JKSFILE";
				break;
			case 5:
				enumValue = "JKSBLOB";
				break;
			case 6:
				enumValue = "PEMKEY_FILE";
				break;
			case 7:
				enumValue = "PEMKEY_BLOB";
				break;
			case 8:
				enumValue = "PUBLIC_KEY_FILE";
				break;
			case 9:
				enumValue = "PUBLIC_KEY_BLOB";
				break;
			case 10:
				enumValue = "SSHPUBLIC_KEY_BLOB";
				break;
			case 11:
				enumValue = "P7BFILE";
				break;
			case 12:
				enumValue = "P7BBLOB";
				break;
			case 13:
				enumValue = "SSHPUBLIC_KEY_FILE";
				break;
			case 14:
				enumValue = "PPKFILE";
				break;
			case 15:
				enumValue = "PPKBLOB";
				break;
			case 16:
				enumValue = "XMLFILE";
				break;
			case 17:
				enumValue = "XMLBLOB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetStoreType(int val) {
		try {
			sender.GetReceiptSigner().SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Input is trimmed and matched case-sensitively against the 18 store type names.
	/// </summary>
	public void SetStoreTypeName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			// The table is built lazily and shared statically. There is no lock, so two threads
			// may each build it. Both build identical contents, and the last assignment wins.
			if (LookupTables.LookupTable073 == null) {
				Dictionary<string, int> keys = new Dictionary<string, int>(18);
				keys.Add("USER", 0);
				keys.Add("MACHINE", 1);
				keys.Add("PFXFILE", 2);
				keys.Add("PFXBLOB", 3);
				keys.Add("JKSFILE", 4);
				keys.Add("JKSBLOB", 5);
				keys.Add("PEMKEY_FILE", 6);
				keys.Add("PEMKEY_BLOB", 7);
				keys.Add("PUBLIC_KEY_FILE", 8);
				keys.Add("PUBLIC_KEY_BLOB", 9);
				keys.Add("SSHPUBLIC_KEY_BLOB", 10);
				keys.Add("P7BFILE", 11);
				keys.Add("P7BBLOB", 12);
				keys.Add("SSHPUBLIC_KEY_FILE", 13);
				keys.Add("PPKFILE", 14);
				keys.Add("PPKBLOB", 15);
				keys.Add("XMLFILE", 16);
				keys.Add("XMLBLOB", 17);
				LookupTables.LookupTable073 = keys;
			}
			int val_int;
			// An unknown name throws before the switch runs. So the switch only ever sees 0 to 17,
			// and each case forwards the same number.
			if (!LookupTables.LookupTable073.TryGetValue(val_string, out val_int))
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
			switch (val_int) {
			case 0:
				SetStoreType(0);
				break;
			case 1:
				SetStoreType(1);
				break;
			case 2:
				SetStoreType(2);
				break;
			case 3:
				SetStoreType(3);
				break;
			case 4:
				SetStoreType(4);
				break;
			case 5:
				SetStoreType(5);
				break;
			case 6:
				SetStoreType(6);
				break;
			case 7:
				SetStoreType(7);
				break;
			case 8:
				SetStoreType(8);
				break;
			case 9:
				SetStoreType(9);
				break;
			case 10:
				SetStoreType(10);
				break;
			case 11:
				SetStoreType(11);
				break;
			case 12:
				SetStoreType(12);
				break;
			case 13:
				SetStoreType(13);
				break;
			case 14:
				SetStoreType(14);
				break;
			case 15:
				SetStoreType(15);
				break;
			case 16:
				SetStoreType(16);
				break;
			case 17:
				SetStoreType(17);
				break;
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetStoreLabel() {
		return sender.GetReceiptSigner().GetSubjectName() as string;
	}
	public void SetStoreLabel(string val) {
		try {
			sender.GetReceiptSigner().LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetStoreKey() {
		return sender.GetReceiptSigner().GetSubjectAltNameText() as string;
	}
	public string GetStoreValue() {
		return sender.GetReceiptSigner().GetThumbprintText() as string;
	}
	public string GetStoreAlias() {
		return sender.GetReceiptSigner().GetIssuerText() as string;
	}
	public string GetStoreOwner() {
		return sender.GetReceiptSigner().GetKeyUsageText() as string;
	}
	public void SetStoreOwner(string val) {
		try {
			sender.GetReceiptSigner().SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetStoreFlags() {
		return sender.GetReceiptSigner().GetKeyUsageFlags();
	}
	public void SetStoreFlags(int val) {
		try {
			sender.GetReceiptSigner().SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetStoreDescription() {
		return sender.GetReceiptSigner().GetPrivateKeyName() as string;
	}
	/// <summary>
	/// Attachment members index into the sender's custom header list. An out-of-range index throws
	/// from the list and is not wrapped.
	/// </summary>
	public void RemoveAttachmentAt(int index) {
		sender.GetCustomHeaders().RemoveAt(index);
	}
	public void ClearAttachments() {
		sender.GetCustomHeaders().Clear();
	}
	public void AddEmptyAttachment() {
		sender.GetCustomHeaders().Add(new CertificateRecord());
	}
	public void AddAttachmentName(string cert) {
		sender.GetCustomHeaders().Add(new CertificateRecord(cert));
	}
	public void AddAttachmentBytes(byte[] cert) {
		sender.GetCustomHeaders().Add(new CertificateRecord(cert == null ? null : (byte[])cert.Clone()));
	}
	public void AddAttachmentFull(int storeType, string store, string password, string subject) {
		sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store, password, subject));
	}
	public void AddAttachmentFullBytes(int storeType, string store, string password, byte[] encoded) {
		sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store, password, encoded == null ? null : (byte[])encoded.Clone()));
	}
	public void AddAttachmentFirstBytes(int storeType, byte[] store, string password, string subject) {
		sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, subject));
	}
	public void AddAttachmentBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
		sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, encoded == null ? null : (byte[])encoded.Clone()));
	}
	public int GetAttachmentCount() {
		return sender.GetCustomHeaders().Count;
	}
	/// <summary>
	/// The cast holds as long as elements were added only through the AddAttachment methods, which
	/// always add CertificateRecord.
	/// </summary>
	private CertificateRecord GetAttachment(int index) {
		return (CertificateRecord)sender.GetCustomHeaders()[index];
	}
	public string GetAttachmentName(int index) {
		return GetAttachment(index).GetValidFromText() as string;
	}
	public byte[] GetAttachmentBytes(int index) {
		return GetAttachment(index).GetExportData() as byte[];
	}
	/// <summary>
	/// This decodes the exported certificate data using the sender's signing certificate, in the
	/// same way as GetHeaderDecoded.
	/// </summary>
	public string GetAttachmentText(int index) {
		object val;
		try {
			val = CodecHelper.GetString(GetAttachment(index).GetExportData(), ((SessionBase)sender).GetSigningCertificate());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return val as string;
	}
	public void SetAttachmentBytes(int index, byte[] val) {
		try {
			GetAttachment(index).LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetAttachmentSegment(int index, byte[] value, int off, int len) {
		try {
			GetAttachment(index).LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetAttachmentText(int index, string value) {
		try {
			GetAttachment(index).LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentTag(int index) {
		return GetAttachment(index).GetValidToText() as string;
	}
	public string GetAttachmentLabel(int index) {
		return GetAttachment(index).GetEnhancedKeyUsage() as string;
	}
	public void SetAttachmentLabel(int index, string val) {
		try {
			GetAttachment(index).SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentMeta(int index) {
		return GetAttachment(index).GetSshPublicKey() as string;
	}
	public string GetAttachmentKey(int index) {
		return GetAttachment(index).GetSerialNumber() as string;
	}
	public string GetAttachmentValue(int index) {
		return GetAttachment(index).GetTextData() as string;
	}
	public bool IsAttachmentFlag(int index) {
		return GetAttachment(index).HasPrivateKey();
	}
	public string GetAttachmentKind(int index) {
		return GetAttachment(index).GetKeyContainer() as string;
	}
	public string GetAttachmentOwner(int index) {
		return GetAttachment(index).GetCharData() as string;
	}
	public string GetAttachmentOrigin(int index) {
		return GetAttachment(index).GetKeyAlgorithmName() as string;
	}
	public void SetAttachmentOrigin(int index, string val) {
		try {
			GetAttachment(index).SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetAttachmentCountOf(int index) {
		return GetAttachment(index).GetVersion();
	}
	public string GetAttachmentChecksum(int index) {
		return GetAttachment(index).GetFriendlyName() as string;
	}
	public string GetAttachmentDigest(int index) {
		return GetAttachment(index).GetSubjectSummary() as string;
	}
	public byte[] GetAttachmentHash(int index) {
		return GetAttachment(index).GetStoreBytes() as byte[];
	}
	/// <summary>
	/// This decodes the store bytes rather than the export data.
	/// </summary>
	public string GetAttachmentHashText(int index) {
		object val;
		try {
			val = CodecHelper.GetString(GetAttachment(index).GetStoreBytes(), ((SessionBase)sender).GetSigningCertificate());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return val as string;
	}
	public void SetAttachmentHash(int index, byte[] val) {
		try {
			GetAttachment(index).SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetAttachmentHashSegment(int index, byte[] value, int off, int len) {
		try {
			GetAttachment(index).SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetAttachmentHashText(int index, string value) {
		try {
			GetAttachment(index).SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentHashName(int index) {
		return GetAttachment(index).GetDotNetLabelText() as string;
	}
	public void SetAttachmentHashName(int index, string val) {
		try {
			GetAttachment(index).SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetAttachmentFlags(int index) {
		return GetAttachment(index).GetStoreType();
	}
	public void SetAttachmentFlags(int index, int val) {
		try {
			GetAttachment(index).SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentTitle(int index) {
		return GetAttachment(index).GetSubjectName() as string;
	}
	public void SetAttachmentTitle(int index, string val) {
		try {
			GetAttachment(index).LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentSubtitle(int index) {
		return GetAttachment(index).GetSubjectAltNameText() as string;
	}
	public string GetAttachmentNote(int index) {
		return GetAttachment(index).GetThumbprintText() as string;
	}
	public string GetAttachmentRef(int index) {
		return GetAttachment(index).GetIssuerText() as string;
	}
	public string GetAttachmentTarget(int index) {
		return GetAttachment(index).GetKeyUsageText() as string;
	}
	public void SetAttachmentTarget(int index, string val) {
		try {
			GetAttachment(index).SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetAttachmentIndex(int index) {
		return GetAttachment(index).GetKeyUsageFlags();
	}
	public void SetAttachmentIndex(int index, int val) {
		try {
			GetAttachment(index).SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetAttachmentRank(int index) {
		return GetAttachment(index).GetPrivateKeyName() as string;
	}
	public string GetWorkingFolder() {
		return sender.GetRemoteHost() as string;
	}
	public void SetWorkingFolder(string val) {
		try {
			sender.SetRemotePassword(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetLastValue() {
		return sender.GetReceiptDeliveryOption() as string;
	}
	public void SetLastValue(string val) {
		try {
			sender.SetPayload(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetWatchCount() {
		return sender.GetRemotePort();
	}
	public void SetWatchCount(int val) {
		try {
			sender.SetRemotePort(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchValue() {
		return sender.GetMicAlgorithm() as string;
	}
	public void SetWatchValue(string val) {
		try {
			sender.SetMicAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Replaces the signing certificate with an empty record.
	/// </summary>
	public void ClearWatchItems() {
		try {
			sender.SetSigningCert(new CertificateRecord());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Despite the name, each AddWatchItem overload replaces the single signing certificate. It
	/// does not append.
	/// </summary>
	public void AddWatchItem(string cert) {
		try {
			sender.SetSigningCert(new CertificateRecord(cert));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddWatchItemBytes(byte[] cert) {
		try {
			sender.SetSigningCert(new CertificateRecord(cert == null ? null : (byte[])cert.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddWatchItemFull(int storeType, string store, string password, string subject) {
		try {
			sender.SetSigningCert(new CertificateRecord(storeType, store, password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddWatchItemFullBytes(int storeType, string store, string password, byte[] encoded) {
		try {
			sender.SetSigningCert(new CertificateRecord(storeType, store, password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddWatchItemFirstBytes(int storeType, byte[] store, string password, string subject) {
		try {
			sender.SetSigningCert(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddWatchItemBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			sender.SetSigningCert(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchName() {
		return sender.GetSigningCert().GetValidFromText() as string;
	}
	public byte[] GetWatchBytes() {
		return sender.GetSigningCert().GetExportData() as byte[];
	}
	public void SetWatchBytes(byte[] val) {
		try {
			sender.GetSigningCert().LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetWatchSegment(byte[] value, int off, int len) {
		try {
			sender.GetSigningCert().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetWatchText(string value) {
		try {
			sender.GetSigningCert().LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchTag() {
		return sender.GetSigningCert().GetValidToText() as string;
	}
	public string GetWatchLabel() {
		return sender.GetSigningCert().GetEnhancedKeyUsage() as string;
	}
	public void SetWatchLabel(string val) {
		try {
			sender.GetSigningCert().SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchMeta() {
		return sender.GetSigningCert().GetSshPublicKey() as string;
	}
	public string GetWatchKey() {
		return sender.GetSigningCert().GetSerialNumber() as string;
	}
	public string GetWatchContent() {
		return sender.GetSigningCert().GetTextData() as string;
	}
	public bool IsWatchFlag() {
		return sender.GetSigningCert().HasPrivateKey();
	}
	public string GetWatchKind() {
		return sender.GetSigningCert().GetKeyContainer() as string;
	}
	public string GetWatchOwner() {
		return sender.GetSigningCert().GetCharData() as string;
	}
	public string GetWatchOrigin() {
		return sender.GetSigningCert().GetKeyAlgorithmName() as string;
	}
	public void SetWatchOrigin(string val) {
		try {
			sender.GetSigningCert().SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetWatchTotal() {
		return sender.GetSigningCert().GetVersion();
	}
	public string GetWatchChecksum() {
		return sender.GetSigningCert().GetFriendlyName() as string;
	}
	public string GetWatchDigest() {
		return sender.GetSigningCert().GetSubjectSummary() as string;
	}
	public byte[] GetWatchHash() {
		return sender.GetSigningCert().GetStoreBytes() as byte[];
	}
	public void SetWatchHash(byte[] val) {
		try {
			sender.GetSigningCert().SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetWatchHashSegment(byte[] value, int off, int len) {
		try {
			sender.GetSigningCert().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetWatchHashText(string value) {
		try {
			sender.GetSigningCert().SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchHashName() {
		return sender.GetSigningCert().GetDotNetLabelText() as string;
	}
	public void SetWatchHashName(string val) {
		try {
			sender.GetSigningCert().SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetWatchFlags() {
		return sender.GetSigningCert().GetStoreType();
	}
	/// <summary>
	/// The mapping is the same 0 to 17 names as GetStoreTypeName, applied to the signing
	/// certificate.
	/// </summary>
	public string GetWatchFlagsName() {
		string enumValue;
		try {
			int enumInt = GetWatchFlags();
			switch (enumInt) {
			case 0:
				enumValue = "USER";
				break;
			case 1:
				enumValue = "MACHINE";
				break;
			case 2:
				enumValue = "PFXFILE";
				break;
			case 3:
				enumValue = "PFXBLOB";
				break;
			case 4:
				enumValue = "JKSFILE";
				break;
			case 5:
				enumValue = "JKSBLOB";
				break;
			case 6:
				enumValue = "PEMKEY_FILE";
				break;
			case 7:
				enumValue = "PEMKEY_BLOB";
				break;
			case 8:
				enumValue = "PUBLIC_KEY_FILE";
				break;
			case 9:
				enumValue = "PUBLIC_KEY_BLOB";
				break;
			case 10:
				enumValue = "SSHPUBLIC_KEY_BLOB";
				break;
			case 11:
				enumValue = "P7BFILE";
				break;
			case 12:
				enumValue = "P7BBLOB";
				break;
			case 13:
				enumValue = "SSHPUBLIC_KEY_FILE";
				break;
			case 14:
				enumValue = "PPKFILE";
				break;
			case 15:
				enumValue = "PPKBLOB";
				break;
			case 16:
				enumValue = "XMLFILE";
				break;
			case 17:
				enumValue = "XMLBLOB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetWatchFlags(int val) {
		try {
			sender.GetSigningCert().SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetWatchFlagsName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			// Same lazy, unlocked shared table pattern as LookupTable073, kept in a separate
			// field.
			if (LookupTables.LookupTable074 == null) {
				Dictionary<string, int> keys = new Dictionary<string, int>(18);
				keys.Add("USER", 0);
				keys.Add("MACHINE", 1);
				keys.Add("PFXFILE", 2);
				keys.Add("PFXBLOB", 3);
				keys.Add("JKSFILE", 4);
				keys.Add("JKSBLOB", 5);
				keys.Add("PEMKEY_FILE", 6);
				keys.Add("PEMKEY_BLOB", 7);
				keys.Add("PUBLIC_KEY_FILE", 8);
				keys.Add("PUBLIC_KEY_BLOB", 9);
				keys.Add("SSHPUBLIC_KEY_BLOB", 10);
				keys.Add("P7BFILE", 11);
				keys.Add("P7BBLOB", 12);
				keys.Add("SSHPUBLIC_KEY_FILE", 13);
				keys.Add("PPKFILE", 14);
				keys.Add("PPKBLOB", 15);
				keys.Add("XMLFILE", 16);
				keys.Add("XMLBLOB", 17);
				LookupTables.LookupTable074 = keys;
			}
			int val_int;
			if (!LookupTables.LookupTable074.TryGetValue(val_string, out val_int))
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
			switch (val_int) {
			case 0:
				SetWatchFlags(0);
				break;
			case 1:
				SetWatchFlags(1);
				break;
			case 2:
				SetWatchFlags(2);
				break;
			case 3:
				SetWatchFlags(3);
				break;
			case 4:
				SetWatchFlags(4);
				break;
			case 5:
				SetWatchFlags(5);
				break;
			case 6:
				SetWatchFlags(6);
				break;
			case 7:
				SetWatchFlags(7);
				break;
			case 8:
				SetWatchFlags(8);
				break;
			case 9:
				SetWatchFlags(9);
				break;
			case 10:
				SetWatchFlags(10);
				break;
			case 11:
				SetWatchFlags(11);
				break;
			case 12:
				SetWatchFlags(12);
				break;
			case 13:
				SetWatchFlags(13);
				break;
			case 14:
				SetWatchFlags(14);
				break;
			case 15:
				SetWatchFlags(15);
				break;
			case 16:
				SetWatchFlags(16);
				break;
			case 17:
				SetWatchFlags(17);
				break;
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchTitle() {
		return sender.GetSigningCert().GetSubjectName() as string;
	}
	public void SetWatchTitle(string val) {
		try {
			sender.GetSigningCert().LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchSubtitle() {
		return sender.GetSigningCert().GetSubjectAltNameText() as string;
	}
	public string GetWatchNote() {
		return sender.GetSigningCert().GetThumbprintText() as string;
	}
	public string GetWatchRef() {
		return sender.GetSigningCert().GetIssuerText() as string;
	}
	public string GetWatchTarget() {
		return sender.GetSigningCert().GetKeyUsageText() as string;
	}
	public void SetWatchTarget(string val) {
		try {
			sender.GetSigningCert().SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetWatchIndex() {
		return sender.GetSigningCert().GetKeyUsageFlags();
	}
	public void SetWatchIndex(int val) {
		try {
			sender.GetSigningCert().SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetWatchRank() {
		return sender.GetSigningCert().GetPrivateKeyName() as string;
	}
	/// <summary>
	/// Replaces the transfer certificate with an empty record.
	/// </summary>
	public void ClearTransferItems() {
		try {
			sender.SetTrustedCertificate(new CertificateRecord());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Each AddTransferItem overload replaces the single transfer certificate. It does not append.
	/// </summary>
	public void AddTransferItem(string cert) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(cert));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddTransferItemBytes(byte[] cert) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(cert == null ? null : (byte[])cert.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddTransferItemFull(int storeType, string store, string password, string subject) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(storeType, store, password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddTransferItemFullBytes(int storeType, string store, string password, byte[] encoded) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(storeType, store, password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddTransferItemFirstBytes(int storeType, byte[] store, string password, string subject) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddTransferItemBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			sender.SetTrustedCertificate(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferName() {
		return sender.GetTrustedCertificate().GetValidFromText() as string;
	}
	public byte[] GetTransferBytes() {
		return sender.GetTrustedCertificate().GetExportData() as byte[];
	}
	public void SetTransferBytes(byte[] val) {
		try {
			sender.GetTrustedCertificate().LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetTransferSegment(byte[] value, int off, int len) {
		try {
			sender.GetTrustedCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetTransferText(string value) {
		try {
			sender.GetTrustedCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferTag() {
		return sender.GetTrustedCertificate().GetValidToText() as string;
	}
	public string GetTransferLabel() {
		return sender.GetTrustedCertificate().GetEnhancedKeyUsage() as string;
	}
	public void SetTransferLabel(string val) {
		try {
			sender.GetTrustedCertificate().SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferMeta() {
		return sender.GetTrustedCertificate().GetSshPublicKey() as string;
	}
	public string GetTransferKey() {
		return sender.GetTrustedCertificate().GetSerialNumber() as string;
	}
	public string GetTransferValue() {
		return sender.GetTrustedCertificate().GetTextData() as string;
	}
	public bool IsTransferFlag() {
		return sender.GetTrustedCertificate().HasPrivateKey();
	}
	public string GetTransferKind() {
		return sender.GetTrustedCertificate().GetKeyContainer() as string;
	}
	public string GetTransferOwner() {
		return sender.GetTrustedCertificate().GetCharData() as string;
	}
	public string GetTransferOrigin() {
		return sender.GetTrustedCertificate().GetKeyAlgorithmName() as string;
	}
	public void SetTransferOrigin(string val) {
		try {
			sender.GetTrustedCertificate().SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetTransferTotal() {
		return sender.GetTrustedCertificate().GetVersion();
	}
	public string GetTransferChecksum() {
		return sender.GetTrustedCertificate().GetFriendlyName() as string;
	}
	public string GetTransferDigest() {
		return sender.GetTrustedCertificate().GetSubjectSummary() as string;
	}
	public byte[] GetTransferHash() {
		return sender.GetTrustedCertificate().GetStoreBytes() as byte[];
	}
	public void SetTransferHash(byte[] val) {
		try {
			sender.GetTrustedCertificate().SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetTransferHashSegment(byte[] value, int off, int len) {
		try {
			sender.GetTrustedCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetTransferHashText(string value) {
		try {
			sender.GetTrustedCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferHashName() {
		return sender.GetTrustedCertificate().GetDotNetLabelText() as string;
	}
	public void SetTransferHashName(string val) {
		try {
			sender.GetTrustedCertificate().SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetTransferFlags() {
		return sender.GetTrustedCertificate().GetStoreType();
	}
	public string GetTransferFlagsName() {
		string enumValue;
		try {
			int enumInt = GetTransferFlags();
			switch (enumInt) {
			case 0:
				enumValue = "USER";
				break;
			case 1:
				enumValue = "MACHINE";
				break;
			case 2:
				enumValue = "PFXFILE";
				break;
			case 3:
				enumValue = "PFXBLOB";
				break;
			case 4:
				enumValue = "JKSFILE";
				break;
			case 5:
				enumValue = "JKSBLOB";
				break;
			case 6:
				enumValue = "PEMKEY_FILE";
				break;
			case 7:
				enumValue = "PEMKEY_BLOB";
				break;
			case 8:
				enumValue = "PUBLIC_KEY_FILE";
				break;
			case 9:
				enumValue = "PUBLIC_KEY_BLOB";
				break;
			case 10:
				enumValue = "SSHPUBLIC_KEY_BLOB";
				break;
			case 11:
				enumValue = "P7BFILE";
				break;
			case 12:
				enumValue = "P7BBLOB";
				break;
			case 13:
				enumValue = "SSHPUBLIC_KEY_FILE";
				break;
			case 14:
				enumValue = "PPKFILE";
				break;
			case 15:
				enumValue = "PPKBLOB";
				break;
			case 16:
				enumValue = "XMLFILE";
				break;
			case 17:
				enumValue = "XMLBLOB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetTransferFlags(int val) {
		try {
			sender.GetTrustedCertificate().SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetTransferFlagsName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			// Same lazy, unlocked shared table pattern, stored in LookupTable075.
			if (LookupTables.LookupTable075 == null) {
				Dictionary<string, int> keys = new Dictionary<string, int>(18);
				keys.Add("USER", 0);
				keys.Add("MACHINE", 1);
				keys.Add("PFXFILE", 2);
				keys.Add("PFXBLOB", 3);
				keys.Add("JKSFILE", 4);
				keys.Add("JKSBLOB", 5);
				keys.Add("PEMKEY_FILE", 6);
				keys.Add("PEMKEY_BLOB", 7);
				keys.Add("PUBLIC_KEY_FILE", 8);
				keys.Add("PUBLIC_KEY_BLOB", 9);
				keys.Add("SSHPUBLIC_KEY_BLOB", 10);
				keys.Add("P7BFILE", 11);
				keys.Add("P7BBLOB", 12);
				keys.Add("SSHPUBLIC_KEY_FILE", 13);
				keys.Add("PPKFILE", 14);
				keys.Add("PPKBLOB", 15);
				keys.Add("XMLFILE", 16);
				keys.Add("XMLBLOB", 17);
				LookupTables.LookupTable075 = keys;
			}
			int val_int;
			if (!LookupTables.LookupTable075.TryGetValue(val_string, out val_int))
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
			switch (val_int) {
			case 0:
				SetTransferFlags(0);
				break;
			case 1:
				SetTransferFlags(1);
				break;
			case 2:
				SetTransferFlags(2);
				break;
			case 3:
				SetTransferFlags(3);
				break;
			case 4:
				SetTransferFlags(4);
				break;
			case 5:
				SetTransferFlags(5);
				break;
			case 6:
				SetTransferFlags(6);
				break;
			case 7:
				SetTransferFlags(7);
				break;
			case 8:
				SetTransferFlags(8);
				break;
			case 9:
				SetTransferFlags(9);
				break;
			case 10:
				SetTransferFlags(10);
				break;
			case 11:
				SetTransferFlags(11);
				break;
			case 12:
				SetTransferFlags(12);
				break;
			case 13:
				SetTransferFlags(13);
				break;
			case 14:
				SetTransferFlags(14);
				break;
			case 15:
				SetTransferFlags(15);
				break;
			case 16:
				SetTransferFlags(16);
				break;
			case 17:
				SetTransferFlags(17);
				break;
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferTitle() {
		return sender.GetTrustedCertificate().GetSubjectName() as string;
	}
	public void SetTransferTitle(string val) {
		try {
			sender.GetTrustedCertificate().LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferSubtitle() {
		return sender.GetTrustedCertificate().GetSubjectAltNameText() as string;
	}
	public string GetTransferNote() {
		return sender.GetTrustedCertificate().GetThumbprintText() as string;
	}
	public string GetTransferRef() {
		return sender.GetTrustedCertificate().GetIssuerText() as string;
	}
	public string GetTransferTarget() {
		return sender.GetTrustedCertificate().GetKeyUsageText() as string;
	}
	public void SetTransferTarget(string val) {
		try {
			sender.GetTrustedCertificate().SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetTransferIndex() {
		return sender.GetTrustedCertificate().GetKeyUsageFlags();
	}
	public void SetTransferIndex(int val) {
		try {
			sender.GetTrustedCertificate().SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetTransferRank() {
		return sender.GetTrustedCertificate().GetPrivateKeyName() as string;
	}
	/// <summary>
	/// Replaces the pending certificate with an empty record.
	/// </summary>
	public void ClearPendingItems() {
		try {
			sender.SetSslCertificate(new CertificateRecord());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Each AddPendingItem overload replaces the single pending certificate. It does not append.
	/// </summary>
	public void AddPendingItem(string cert) {
		try {
			sender.SetSslCertificate(new CertificateRecord(cert));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddPendingItemBytes(byte[] cert) {
		try {
			sender.SetSslCertificate(new CertificateRecord(cert == null ? null : (byte[])cert.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddPendingItemFull(int storeType, string store, string password, string subject) {
		try {
			sender.SetSslCertificate(new CertificateRecord(storeType, store, password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddPendingItemFullBytes(int storeType, string store, string password, byte[] encoded) {
		try {
			sender.SetSslCertificate(new CertificateRecord(storeType, store, password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddPendingItemFirstBytes(int storeType, byte[] store, string password, string subject) {
		try {
			sender.SetSslCertificate(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, subject));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void AddPendingItemBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			sender.SetSslCertificate(new CertificateRecord(storeType, store == null ? null : (byte[])store.Clone(), password, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingName() {
		return sender.GetSslCertificate().GetValidFromText() as string;
	}
	public byte[] GetPendingBytes() {
		return sender.GetSslCertificate().GetExportData() as byte[];
	}
	public void SetPendingBytes(byte[] val) {
		try {
			sender.GetSslCertificate().LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetPendingSegment(byte[] value, int off, int len) {
		try {
			sender.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetPendingText(string value) {
		try {
			sender.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingTag() {
		return sender.GetSslCertificate().GetValidToText() as string;
	}
	public string GetPendingLabel() {
		return sender.GetSslCertificate().GetEnhancedKeyUsage() as string;
	}
	public void SetPendingLabel(string val) {
		try {
			sender.GetSslCertificate().SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingMeta() {
		return sender.GetSslCertificate().GetSshPublicKey() as string;
	}
	public string GetPendingKey() {
		return sender.GetSslCertificate().GetSerialNumber() as string;
	}
	public string GetPendingValue() {
		return sender.GetSslCertificate().GetTextData() as string;
	}
	public bool IsPendingFlag() {
		return sender.GetSslCertificate().HasPrivateKey();
	}
	public string GetPendingKind() {
		return sender.GetSslCertificate().GetKeyContainer() as string;
	}
	public string GetPendingOwner() {
		return sender.GetSslCertificate().GetCharData() as string;
	}
	public string GetPendingOrigin() {
		return sender.GetSslCertificate().GetKeyAlgorithmName() as string;
	}
	public void SetPendingOrigin(string val) {
		try {
			sender.GetSslCertificate().SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetPendingTotal() {
		return sender.GetSslCertificate().GetVersion();
	}
	public string GetPendingChecksum() {
		return sender.GetSslCertificate().GetFriendlyName() as string;
	}
	public string GetPendingDigest() {
		return sender.GetSslCertificate().GetSubjectSummary() as string;
	}
	public byte[] GetPendingHash() {
		return sender.GetSslCertificate().GetStoreBytes() as byte[];
	}
	public void SetPendingHash(byte[] val) {
		try {
			sender.GetSslCertificate().SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetPendingHashSegment(byte[] value, int off, int len) {
		try {
			sender.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetPendingHashText(string value) {
		try {
			sender.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingHashName() {
		return sender.GetSslCertificate().GetDotNetLabelText() as string;
	}
	public void SetPendingHashName(string val) {
		try {
			sender.GetSslCertificate().SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetPendingFlags() {
		return sender.GetSslCertificate().GetStoreType();
	}
	public string GetPendingFlagsName() {
		string enumValue;
		try {
			int enumInt = GetPendingFlags();
			switch (enumInt) {
			case 0:
				enumValue = "USER";
				break;
			case 1:
				enumValue = "MACHINE";
				break;
			case 2:
				enumValue = "PFXFILE";
				break;
			case 3:
				enumValue = "PFXBLOB";
				break;
			case 4:
				enumValue = "JKSFILE";
				break;
			case 5:
				enumValue = "JKSBLOB";
				break;
			case 6:
				enumValue = "PEMKEY_FILE";
				break;
			case 7:
				enumValue = "PEMKEY_BLOB";
				break;
			case 8:
				enumValue = "PUBLIC_KEY_FILE";
				break;
			case 9:
				enumValue = "PUBLIC_KEY_BLOB";
				break;
			case 10:
				enumValue = "SSHPUBLIC_KEY_BLOB";
				break;
			case 11:
				enumValue = "P7BFILE";
				break;
			case 12:
				enumValue = "P7BBLOB";
				break;
			case 13:
				enumValue = "SSHPUBLIC_KEY_FILE";
				break;
			case 14:
				enumValue = "PPKFILE";
				break;
			case 15:
				enumValue = "PPKBLOB";
				break;
			case 16:
				enumValue = "XMLFILE";
				break;
			case 17:
				enumValue = "XMLBLOB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetPendingFlags(int val) {
		try {
			sender.GetSslCertificate().SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetPendingFlagsName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			// Same lazy, unlocked shared table pattern, stored in LookupTable076.
			if (LookupTables.LookupTable076 == null) {
				Dictionary<string, int> keys = new Dictionary<string, int>(18);
				keys.Add("USER", 0);
				keys.Add("MACHINE", 1);
				keys.Add("PFXFILE", 2);
				keys.Add("PFXBLOB", 3);
				keys.Add("JKSFILE", 4);
				keys.Add("JKSBLOB", 5);
				keys.Add("PEMKEY_FILE", 6);
				keys.Add("PEMKEY_BLOB", 7);
				keys.Add("PUBLIC_KEY_FILE", 8);
				keys.Add("PUBLIC_KEY_BLOB", 9);
				keys.Add("SSHPUBLIC_KEY_BLOB", 10);
				keys.Add("P7BFILE", 11);
				keys.Add("P7BBLOB", 12);
				keys.Add("SSHPUBLIC_KEY_FILE", 13);
				keys.Add("PPKFILE", 14);
				keys.Add("PPKBLOB", 15);
				keys.Add("XMLFILE", 16);
				keys.Add("XMLBLOB", 17);
				LookupTables.LookupTable076 = keys;
			}
			int val_int;
			if (!LookupTables.LookupTable076.TryGetValue(val_string, out val_int))
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
			switch (val_int) {
			case 0:
				SetPendingFlags(0);
				break;
			case 1:
				SetPendingFlags(1);
				break;
			case 2:
				SetPendingFlags(2);
				break;
			case 3:
				SetPendingFlags(3);
				break;
			case 4:
				SetPendingFlags(4);
				break;
			case 5:
				SetPendingFlags(5);
				break;
			case 6:
				SetPendingFlags(6);
				break;
			case 7:
				SetPendingFlags(7);
				break;
			case 8:
				SetPendingFlags(8);
				break;
			case 9:
				SetPendingFlags(9);
				break;
			case 10:
				SetPendingFlags(10);
				break;
			case 11:
				SetPendingFlags(11);
				break;
			case 12:
				SetPendingFlags(12);
				break;
			case 13:
				SetPendingFlags(13);
				break;
			case 14:
				SetPendingFlags(14);
				break;
			case 15:
				SetPendingFlags(15);
				break;
			case 16:
				SetPendingFlags(16);
				break;
			case 17:
				SetPendingFlags(17);
				break;
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingTitle() {
		return sender.GetSslCertificate().GetSubjectName() as string;
	}
	public void SetPendingTitle(string val) {
		try {
			sender.GetSslCertificate().LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingSubtitle() {
		return sender.GetSslCertificate().GetSubjectAltNameText() as string;
	}
	public string GetPendingNote() {
		return sender.GetSslCertificate().GetThumbprintText() as string;
	}
	public string GetPendingRef() {
		return sender.GetSslCertificate().GetIssuerText() as string;
	}
	public string GetPendingTarget() {
		return sender.GetSslCertificate().GetKeyUsageText() as string;
	}
	public void SetPendingTarget(string val) {
		try {
			sender.GetSslCertificate().SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetPendingIndex() {
		return sender.GetSslCertificate().GetKeyUsageFlags();
	}
	public void SetPendingIndex(int val) {
		try {
			sender.GetSslCertificate().SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetPendingRank() {
		return sender.GetSslCertificate().GetPrivateKeyName() as string;
	}
	/// <summary>
	/// The outbound certificate has no replace methods here. It is only read, or edited in place.
	/// </summary>
	public string GetOutboundName() {
		return sender.GetServerCertificate().GetValidFromText() as string;
	}
	public byte[] GetOutboundBytes() {
		return sender.GetServerCertificate().GetExportData() as byte[];
	}
	public void SetOutboundBytes(byte[] val) {
		try {
			sender.GetServerCertificate().LoadFromData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetOutboundSegment(byte[] value, int off, int len) {
		try {
			sender.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetOutboundText(string value) {
		try {
			sender.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundTag() {
		return sender.GetServerCertificate().GetValidToText() as string;
	}
	public string GetOutboundLabel() {
		return sender.GetServerCertificate().GetEnhancedKeyUsage() as string;
	}
	public void SetOutboundLabel(string val) {
		try {
			sender.GetServerCertificate().SetEnhancedKeyUsage(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundMeta() {
		return sender.GetServerCertificate().GetSshPublicKey() as string;
	}
	public string GetOutboundKey() {
		return sender.GetServerCertificate().GetSerialNumber() as string;
	}
	public string GetOutboundValue() {
		return sender.GetServerCertificate().GetTextData() as string;
	}
	public bool IsOutboundFlag() {
		return sender.GetServerCertificate().HasPrivateKey();
	}
	public string GetOutboundKind() {
		return sender.GetServerCertificate().GetKeyContainer() as string;
	}
	public string GetOutboundOwner() {
		return sender.GetServerCertificate().GetCharData() as string;
	}
	public string GetOutboundOrigin() {
		return sender.GetServerCertificate().GetKeyAlgorithmName() as string;
	}
	public void SetOutboundOrigin(string val) {
		try {
			sender.GetServerCertificate().SetKeyAlgorithm(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetOutboundTotal() {
		return sender.GetServerCertificate().GetVersion();
	}
	public string GetOutboundChecksum() {
		return sender.GetServerCertificate().GetFriendlyName() as string;
	}
	public string GetOutboundDigest() {
		return sender.GetServerCertificate().GetSubjectSummary() as string;
	}
	public byte[] GetOutboundHash() {
		return sender.GetServerCertificate().GetStoreBytes() as byte[];
	}
	public void SetOutboundHash(byte[] val) {
		try {
			sender.GetServerCertificate().SetStoreData(val == null ? null : (byte[])val.Clone());
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetOutboundHashSegment(byte[] value, int off, int len) {
		try {
			sender.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, off, len));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetOutboundHashText(string value) {
		try {
			sender.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundHashName() {
		return sender.GetServerCertificate().GetDotNetLabelText() as string;
	}
	public void SetOutboundHashName(string val) {
		try {
			sender.GetServerCertificate().SetStorePath(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetOutboundFlags() {
		return sender.GetServerCertificate().GetStoreType();
	}
	public string GetOutboundFlagsName() {
		string enumValue;
		try {
			int enumInt = GetOutboundFlags();
			switch (enumInt) {
			case 0:
				enumValue = "USER";
				break;
			case 1:
				enumValue = "MACHINE";
				break;
			case 2:
				enumValue = "PFXFILE";
				break;
			case 3:
				enumValue = "PFXBLOB";
				break;
			case 4:
				enumValue = "JKSFILE";
				break;
			case 5:
				enumValue = "JKSBLOB";
				break;
			case 6:
				enumValue = "PEMKEY_FILE";
				break;
			case 7:
				enumValue = "PEMKEY_BLOB";
				break;
			case 8:
				enumValue = "PUBLIC_KEY_FILE";
				break;
			case 9:
				enumValue = "PUBLIC_KEY_BLOB";
				break;
			case 10:
				enumValue = "SSHPUBLIC_KEY_BLOB";
				break;
			case 11:
				enumValue = "P7BFILE";
				break;
			case 12:
				enumValue = "P7BBLOB";
				break;
			case 13:
				enumValue = "SSHPUBLIC_KEY_FILE";
				break;
			case 14:
				enumValue = "PPKFILE";
				break;
			case 15:
				enumValue = "PPKBLOB";
				break;
			case 16:
				enumValue = "XMLFILE";
				break;
			case 17:
				enumValue = "XMLBLOB";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetOutboundFlags(int val) {
		try {
			sender.GetServerCertificate().SetStoreType(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void SetOutboundFlagsName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			// Same lazy, unlocked shared table pattern, stored in LookupTable077.
			if (LookupTables.LookupTable077 == null) {
				Dictionary<string, int> keys = new Dictionary<string, int>(18);
				keys.Add("USER", 0);
				keys.Add("MACHINE", 1);
				keys.Add("PFXFILE", 2);
				keys.Add("PFXBLOB", 3);
				keys.Add("JKSFILE", 4);
				keys.Add("JKSBLOB", 5);
				keys.Add("PEMKEY_FILE", 6);
				keys.Add("PEMKEY_BLOB", 7);
				keys.Add("PUBLIC_KEY_FILE", 8);
				keys.Add("PUBLIC_KEY_BLOB", 9);
				keys.Add("SSHPUBLIC_KEY_BLOB", 10);
				keys.Add("P7BFILE", 11);
				keys.Add("P7BBLOB", 12);
				keys.Add("SSHPUBLIC_KEY_FILE", 13);
				keys.Add("PPKFILE", 14);
				keys.Add("PPKBLOB", 15);
				keys.Add("XMLFILE", 16);
				keys.Add("XMLBLOB", 17);
				LookupTables.LookupTable077 = keys;
			}
			int val_int;
			if (!LookupTables.LookupTable077.TryGetValue(val_string, out val_int))
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
			switch (val_int) {
			case 0:
				SetOutboundFlags(0);
				break;
			case 1:
				SetOutboundFlags(1);
				break;
			case 2:
				SetOutboundFlags(2);
				break;
			case 3:
				SetOutboundFlags(3);
				break;
			case 4:
				SetOutboundFlags(4);
				break;
			case 5:
				SetOutboundFlags(5);
				break;
			case 6:
				SetOutboundFlags(6);
				break;
			case 7:
				SetOutboundFlags(7);
				break;
			case 8:
				SetOutboundFlags(8);
				break;
			case 9:
				SetOutboundFlags(9);
				break;
			case 10:
				SetOutboundFlags(10);
				break;
			case 11:
				SetOutboundFlags(11);
				break;
			case 12:
				SetOutboundFlags(12);
				break;
			case 13:
				SetOutboundFlags(13);
				break;
			case 14:
				SetOutboundFlags(14);
				break;
			case 15:
				SetOutboundFlags(15);
				break;
			case 16:
				SetOutboundFlags(16);
				break;
			case 17:
				SetOutboundFlags(17);
				break;
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundTitle() {
		return sender.GetServerCertificate().GetSubjectName() as string;
	}
	public void SetOutboundTitle(string val) {
		try {
			sender.GetServerCertificate().LoadBySubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundSubtitle() {
		return sender.GetServerCertificate().GetSubjectAltNameText() as string;
	}
	public string GetOutboundNote() {
		return sender.GetServerCertificate().GetThumbprintText() as string;
	}
	public string GetOutboundRef() {
		return sender.GetServerCertificate().GetIssuerText() as string;
	}
	public string GetOutboundTarget() {
		return sender.GetServerCertificate().GetKeyUsageText() as string;
	}
	public void SetOutboundTarget(string val) {
		try {
			sender.GetServerCertificate().SetKeyUsageText(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public int GetOutboundIndex() {
		return sender.GetServerCertificate().GetKeyUsageFlags();
	}
	public void SetOutboundIndex(int val) {
		try {
			sender.GetServerCertificate().SetKeyUsageFlags(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetOutboundRank() {
		return sender.GetServerCertificate().GetPrivateKeyName() as string;
	}
	public int GetSslMode() {
		return sender.GetSslStartMode();
	}
	/// <summary>
	/// The names cover 0 to 3, matching AutomaticMode through NoneMode.
	/// </summary>
	public string GetSslModeName() {
		string enumValue;
		try {
			int enumInt = GetSslMode();
			switch (enumInt) {
			case 0:
				enumValue = "AUTOMATIC";
				break;
			case 1:
				enumValue = "IMPLICIT";
				break;
			case 2:
				enumValue = "EXPLICIT";
				break;
			case 3:
				enumValue = "NONE";
				break;
			default:
				throw new ConnectionException("The Enum value '" + enumInt + "' is invalid.");
			}
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return enumValue;
	}
	public void SetSslMode(int val) {
		try {
			sender.GetRecipient(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Trimmed, case-sensitive match. The mapping is "AUTOMATIC" to 0, "IMPLICIT" to 1, "EXPLICIT"
	/// to 2 and "NONE" to 3.
	/// </summary>
	public void SetSslModeName(string val) {
		try {
			if (val == null)
				throw new ConnectionException("The Enum string value can't be null.");
			string val_string = val.Trim();
			if (val_string == "AUTOMATIC")
				SetSslMode(0);
			else if (val_string == "IMPLICIT")
				SetSslMode(1);
			else if (val_string == "EXPLICIT")
				SetSslMode(2);
			else if (val_string == "NONE")
				SetSslMode(3);
			else
				throw new ConnectionException("The Enum string value '" + val + "' is invalid.");
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetSslTag() {
		return sender.GetSubject() as string;
	}
	public void SetSslTag(string val) {
		try {
			sender.SetSubject(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public string GetBaseDirectory() {
		return sender.GetOriginalMic() as string;
	}
	public void SetBaseDirectory(string val) {
		try {
			sender.ShouldLog(val);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// The operations below forward to the sender and wrap only ConnectionException.
	/// </summary>
	public void Connect() {
		try {
			sender.Logon();
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// Returns null if the sender yields a non-string value.
	/// </summary>
	public string ResolvePath(string path) {
		object val;
		try {
			val = ((SessionBase)sender).GetConfigValue(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
		return val as string;
	}
	public void ChangeDirectory(string path) {
		try {
			sender.SetLocalFile(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void MakeDirectory(string path) {
		try {
			sender.SetAs2To(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void RemoveFile(string path) {
		try {
			sender.GetRemoteFileTime(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void RenameFile(string path) {
		try {
			sender.SetRequestUrl(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void DeleteDirectory(string path) {
		try {
			sender.DeleteRemoteFile(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void Disconnect() {
		try {
			sender.GetAs2From();
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void Flush() {
		try {
			sender.GetLogDirectory();
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void UploadFile(string path) {
		try {
			sender.ReceiveMdn(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void Commit() {
		try {
			sender.ResetState();
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void DownloadFile(string path) {
		try {
			sender.SetAsyncInfoDir(path);
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	public void Cancel() {
		try {
			sender.VerifyAsyncReceipt();
		} catch (ConnectionException ex) {
			throw new MelmeTroErrorException(ex);
		}
	}
	/// <summary>
	/// The Notify methods are virtual, so a subclass can intercept events. When no listener is set,
	/// each one silently does nothing.
	/// </summary>
	public virtual void NotifyStatus(string message, int code, string detail) {
		if (listener != null) {
			listener.OnMessage(message, code, detail);
		}
	}
	public virtual void NotifyTransfer(string direction, string name, bool complete, long size, string detail) {
		if (listener != null) {
			listener.OnFileEntry(direction, name, complete, size, detail);
		}
	}
	public virtual void NotifyCode(int code) {
		if (listener != null) {
			listener.OnProgress(code);
		}
	}
	public virtual void NotifyError(int code, string description) {
		if (listener != null) {
			listener.OnStatus(code, description);
		}
	}
	public virtual void NotifyWarning(int code, string description) {
		if (listener != null) {
			listener.OnProtocolLine(code, description);
		}
	}
	/// <summary>
	/// The accept array is passed by reference, so a listener can write its decision back into it
	/// for the caller to read.
	/// </summary>
	public virtual void NotifyData(byte[] data, string name, string value, string extra, bool[] accept) {
		if (listener != null) {
			listener.OnCertificate(data, name, value, extra, accept);
		}
	}
	public virtual void NotifyMessage(string message) {
		if (listener != null) {
			listener.OnSslMessage(message);
		}
	}
	public virtual void NotifyCount(int count) {
		if (listener != null) {
			listener.OnAlert(count);
		}
	}
	/// <summary>
	/// Arguments are forwarded unchanged. The range of percent and the meaning of direction are not
	/// checked here.
	/// </summary>
	public virtual void NotifyBlock(int direction, long position, int percent, byte[] data) {
		if (listener != null) {
			listener.OnDataReceived(direction, position, percent, data);
		}
	}

	internal static bool ValuesEqual<T0, T1>(T0 first, T1 second, int key1, int key2)
	{
		return ((object)first).Equals(second);
	}

	internal override void ul(string name, int code, string text) { NotifyStatus(name, code, text); }
	internal override void ON(int code, string text) { NotifyError(code, text); }
	internal override void V(string name, string text, bool flag, long size, string details) { NotifyTransfer(name, text, flag, size, details); }
	internal override void Bs(int code) { NotifyCode(code); }
	internal override void Ol(int code, string text) { NotifyWarning(code, text); }
	internal override void BC(int code) { NotifyCount(code); }
	internal override void t(int code, long total, int percent, byte[] data) { NotifyBlock(code, total, percent, data); }

	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
	{
		NotifyData(certificate, subject, issuer, status, accept);
	}

	void IClientSession.uN(string message)
	{
		NotifyMessage(message);
	}
}
}
