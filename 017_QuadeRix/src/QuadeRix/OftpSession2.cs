/*
 * Runs one OFTP session on top of TransferConnection. The property methods fill in the local
 * session header, the certificate slots and the file settings. SendCommand and ExecuteCommand then
 * run each action under the shared sync lock: start the session, send a file, receive files, or
 * send an end-to-end response. OnDataReceived assembles every incoming packet into
 * transferState.Buffer, writes data subrecords to disk and clears waitingForResponse so that
 * ProcessPackets returns, after which HandlePacket dispatches on the command byte. Outgoing data
 * is signed, compressed and encrypted before being cut into subrecords, received files are decoded
 * in reverse order, and results reach the host only through the SessionCallback handler.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix {
	/**
	 * <summary>An OFTP session that sends and receives virtual files, end-to-end responses and session commands.</summary>
	 **/
	internal sealed class OftpSession2 : TransferConnection
	{
		// Error codes
		public const int ProtocolError = 671;
		/// <summary>
		/// Codes carried by the ConnectionException errors and OnResult reports raised here.
		/// HandleEndSession maps the partner's end-session reasons onto several of these codes, but
		/// reason 9 uses the separate code 201, which ExecuteCommand checks for.
		/// </summary>
		public const int InvalidSsidError = 672;
		public const int InvalidSfidError = 673;
		public const int InvalidPasswordError = 674;
		public const int InvalidClientSsidError = 675;
		public const int InvalidClientSfidError = 676;
		public const int InvalidClientPasswordError = 677;
		public const int PacketBuildError = 678;
		public const int FileError = 679;
		public const int FileWriteError = 680;
		public const int LocalFileExistsError = 681;
		public const int HashMismatchError = 682;
		public const int ReceiptError = 683;
		public const int SignatureError = 684;
		public const int NoCertificateError = 685;
		public const int CertificateSecurityError = 686;
		public const int FileRejectedError = 687;
		public const int VersionError = 688;
		public const int CertificateRequiredError = 689;
		public const int ProcessingError = 690;
		public const int CommandError = 691;

		private const char PathSeparator = '/';
		public const int DefaultWindowSize = 7;

		private const int KeyTypeNone = 0;
		private const int KeyTypePublic = 1;
		private const int KeyTypePrivate = 2;

		// OFTP commands
		private const int CmdSfpa = 50;
		/// <summary>
		/// Each command code is the character code of the letter that SendOftpCommand writes first
		/// into the packet body, so CD is 82 ('R'), RTR is 80 ('P') and SFPA is 50 ('2'). Received
		/// packets are matched on byte 0 of transferState.Buffer, and LogPacket matches sent
		/// packets on byte 4 of the built packet.
		/// </summary>
		private const int CmdSfna = 51;
		private const int CmdEfpa = 52;
		private const int CmdEfna = 53;
		private const int CmdAuch = 65;
		private const int CmdCdt = 67;
		private const int CmdData = 68;
		private const int CmdEerp = 69;
		private const int CmdEsid = 70;
		private const int CmdSfid = 72;
		private const int CmdSsrm = 73;
		private const int CmdSecd = 74;
		private const int CmdNerp = 78;
		private const int CmdRtr = 80;
		private const int CmdCd = 82;
		private const int CmdAurp = 83;
		private const int CmdEfid = 84;
		private const int CmdSsid = 88;

		// session actions
		private const int ActionSendFile = 19;
		/// <summary>
		/// Actions passed to SendCommand, next to 0 (abort) and 2 (start the session).
		/// ExecuteCommand keeps the running action in busyCount, so ListenLoop reports idle only
		/// while no action runs.
		/// </summary>
		private const int ActionReceiveFiles = 20;
		private const int ActionSendReceipt = 21;

		public const int RoleClient = 0;
		public const int RoleServer = 1;
		public const int RoleRelay = 2;
		public const int RoleOther = 3;

		public const int DirectionSend = 0;
		public const int DirectionReceive = 1;
		public const int DirectionBoth = 2;

		// ports
		private const int DefaultPort = 3305;
		/// <summary>
		/// SetUseSsl picks SecurePort when SSL is on and DefaultPort otherwise, and ResetSession
		/// starts from DefaultPort.
		/// </summary>
		private const int SecurePort = 6619;

		// record formats
		private const int FormatUnstructured = 0;
		/// <summary>
		/// Record format indexes. The SFIDFormat setting shows 0 as U, 1 as T, 2 as F and
		/// FlagCompressed (3) as V, and SetRecordFormat accepts only 0 to 3.
		/// </summary>
		private const int FormatText = 1;
		private const int FormatFixed = 2;

		public const int FlagNone = 0;
		public const int FlagSigned = 1;
		public const int FlagEncrypted = 2;
		public const int FlagCompressed = 3;

		public const int CertTypeNone = 0;
		public const int CertTypeX509 = 1;

		public const int CertTypeSmime = 1;
		public const int CertTypeAll = 2;

		public const int HashNone = 0;
		public const int HashSha1 = 1;
		public const int HashSha256 = 2;
		public const int HashSha512 = 3;

		public const int AlgNone = 0;
		public const int AlgDes = 1;
		public const int AlgAes = 2;
		public const int AlgAes256 = 3;
		public const int AlgOther = 4;

		public const int ReceiptNone = 10;

		public const int ReceiptPending = 0;
		public const int ReceiptSent = 1;
		public const int ReceiptSigned = 2;
		public const int ReceiptFailed = 3;
		public const int ReceiptSkipped = 4;
		public const int ExchangeNone = 10;
		public const int ExchangeMax = 11;

		/// <summary>
		/// State of OnDataReceived. In readState 0 it collects the four packet header bytes into
		/// transferState.Payload, counting them in readOffset; in readState 1 it collects the
		/// packet body.
		/// </summary>
		private int readOffset;
		private int readState;
		/// <summary>
		/// Number of the action in progress, or 0 when idle. ExecuteCommand puts back the previous
		/// value when it finishes, so a nested call such as the automatic session start unwinds to
		/// the caller's value.
		/// </summary>
		private int busyCount;
		/// <summary>
		/// Local certificate type that selects the slot CloseStreams and SetOutputStream use (0
		/// means all, then 1, 2, 3, 4 or 10). It is not a transfer direction.
		/// </summary>
		private int direction;
		/// <summary>
		/// Negotiated version number. HandleSsid replaces it with the partner's value. The feature
		/// checks treat 3 and above as OFTP 2.0, and SendOftpCommand uses the wider numeric fields
		/// only when it equals exactly 3.
		/// </summary>
		private int protocolVersion;
		private int recipientCertType;
		/// <summary>
		/// IsEncryptionActive treats 1 and 3 as encrypt and IsSigningActive treats 2 and 3 as sign,
		/// so 3 means both. Any non-zero value turns on enveloping from version 3 on.
		/// </summary>
		private int securityLevel; // virtual file security level
		private bool useCompression;
		private bool signedReceipt;
		/// <summary>
		/// Set by ProcessPackets and cleared by OnDataReceived once a complete packet has arrived.
		/// ProcessPackets keeps waiting while it is true.
		/// </summary>
		private bool waitingForResponse;
		/// <summary>
		/// Set when a file action starts. While it is true, an ESID arriving in OnDataReceived
		/// closes the connection and is handled at once. ExecuteCommand clears it when it catches a
		/// ConnectionException.
		/// </summary>
		private bool inTransfer;
		/// <summary>
		/// Whether this side may send commands. LogPacket flips it for every CD sent or received,
		/// and the receipt action waits until it becomes true.
		/// </summary>
		private bool isSpeaker;
		private bool friendlyLogFormat;
		/// <summary>
		/// Answer written into EFPA as Y or N. HandleEndFile sets it back to true before the
		/// end-transfer callback may change it, and the receive loops read it to choose their exit
		/// test.
		/// </summary>
		private bool changeDirection;
		private bool disconnectAfterEndSession;
		private bool allowRouting;
		private bool acceptAnySfidCode;
		private string originator;
		private string processedFilePath;
		private string destination;
		private string tempPath;
		private ByteBuffer5 outgoingBuffer;
		private int dataPacketCount;
		private int maxRecordSize;
		private int restartPosition;
		private int recordFormat;
		private FileWriteStream receiveFile; // local file being received
		private CertificateRecord authenticationCert;
		private CertificateRecord localCertificate;
		private CertificateRecord encryptionCert;
		private CertificateRecord verificationCert;
		private CertificateRecord receiptVerificationCert;
		private CertificateRecord secondaryVerificationCert;
		private DateTimeHelper sendFileTime;
		private VirtualFileHeader outgoingHeader;
		private SessionHeader remoteSessionHeader;
		private VirtualFileRecord outgoingReceipt;
		private ElementList trustedCerts;
		private string remotePassword;
		/// <summary>
		/// Progress marker kept by LogPacket: 1 after SSRM, 2 after the partner's SSID or a
		/// direction change, 3 SFID, 4 SFPA or SFNA, 5 EFID, 6 EFPA or EFNA, 7 EERP or NERP, 8
		/// ESID.
		/// </summary>
		private int sessionState;
		private string exchangeCertSubject;
		private string answerReasonText;
		private SessionCallback callback;
		/// <summary>
		/// Shared store used across the class. Buffer holds the last received packet body and
		/// Payload its four header bytes. Handle is the local file being sent and Names[0] the file
		/// being received. Title is the receive directory and Path the temporary receive file.
		/// StartTicks and EndTicks count the bytes sent and received, and Count counts records.
		/// IsOpen keeps the receive wait running, Options is the received start-file header, Info
		/// is the ESID reply, and Head, Middle, Tail, Last and Default are certificate slots.
		/// </summary>
		private MelmeTro.help.mft.pg_op_excelclose_rst.ExcelCloseState transferState;

		/**
		 * <summary>Creates a new session.</summary>
		 * <param name="handler">The event handler; used when it is a session callback.</param>
		 * <param name="context">The context passed to the base connection.</param>
		 **/
		public OftpSession2(object handler, object context)
		: base(handler, context)
		{
			// Further settings also live in transferState: IsClosed is overwrite, IsDirty is
			// FailOnUntrustedCert, IsReady is SendCDAfterEFPA, IsReadOnly is FireEndResponseOnSend
			// and IsBusy is EnforceProtocolVersion. Length is the encryption algorithm index, Name
			// the date format, FileLabel the expected partner SSID, FileFlag Retry, KeyFlag
			// AllowRetry, and KeyName the reason sent in SFNA.
			transferState = new MelmeTro.help.mft.pg_op_excelclose_rst.ExcelCloseState();
			transferState.Buffer = SessionBase.emptyBytes;
			transferState.Payload = new byte[4];
			transferState.Offset = 0;
			readOffset = 0;
			readState = 0;
			busyCount = 0;
			direction = 0;
			transferState.Length = 0;
			recipientCertType = 0;
			securityLevel = 0;
			protocolVersion = 0;
			transferState.Position = 0;
			useCompression = false;
			transferState.IsClosed = false;
			transferState.IsOpen = false;
			IsCompressed = false;
			signedReceipt = false;
			waitingForResponse = false;
			inTransfer = false;
			isSpeaker = true;
			friendlyLogFormat = true;
			IsChunked = true;
			transferState.IsReady = false;
			transferState.IsDirty = true;
			changeDirection = true;
			transferState.IsReadOnly = false;
			disconnectAfterEndSession = true;
			transferState.IsBusy = false;
			allowRouting = true;
			acceptAnySfidCode = false;
			// Default date format used by GetSendFileTime, by end responses and by received file
			// times until VirtualFileDateFormat replaces it.
			transferState.Name = "MM/dd/yyyy HH:mm:ss";
			originator = "";
			ContentType = "";
			processedFilePath = "";
			destination = "";
			tempPath = "";
			// Default value of the TrustedCertsData setting, passed as the first argument to
			// TrustList.ImportTrustList.
			ContentEncoding = "http://www.odette.org/tsl/tsl_oftp2.xml";
			transferState.Title = ".\\";
			transferState.Names = new string[1];
			transferState.Path = "";
			outgoingBuffer = new ByteBuffer5();
			CurrentName = "";
			transferState.Handle = "";
			LastStatus = "";
			dataPacketCount = 0;
			maxRecordSize = 0;
			transferState.Count = 0;
			restartPosition = 0;
			recordFormat = 0;
			transferState.StartTicks = 0L;
			transferState.EndTicks = 0L;
			receiveFile = null;
			transferState.Head = null;
			authenticationCert = null;
			transferState.Tail = null;
			transferState.Middle = null;
			localCertificate = null;
			encryptionCert = null;
			verificationCert = null;
			receiptVerificationCert = null;
			transferState.Last = null;
			transferState.Default = null;
			secondaryVerificationCert = null;
			sendFileTime = null;
			CommandText = "";
			outgoingHeader = new VirtualFileHeader();
			transferState.Options = new VirtualFileHeader();
			CertificateInfo = new SessionHeader();
			remoteSessionHeader = new SessionHeader();
			outgoingReceipt = new VirtualFileRecord();
			CredentialStore = new VirtualFileRecord();
			transferState.Info = new EsidReply();
			trustedCerts = new ElementList();
			transferState.FileLabel = "";
			remotePassword = "";
			sessionState = 0;
			// Store type passed to TrustList.ExportCertificate by SendCertificateExchange, and
			// exposed as ExchangeCertStoreType.
			transferState.FileFlags = 8;
			exchangeCertSubject = "*";
			// Template for received file names. HandleStartFile expands it through
			// Options.ExpandTokens and appends it to the receive directory.
			transferState.FileWorkbook = "%VirtualFileName%";
			transferState.FileFlag = false;
			transferState.KeyName = "";
			answerReasonText = "";
			transferState.KeyFlag = false;
			callback = null;

			// The handler is kept as the callback only when it is a SessionCallback. Otherwise
			// every Fire method and OnResult stays silent.
			if (handler is SessionCallback)
			{
				callback = (SessionCallback)handler;
			}
			// ResetSession repeats most of these assignments and also sets the port, the SSL mode
			// and the four-byte first read. Fields it does not touch keep whatever value they hold
			// when it runs, such as allowRouting, acceptAnySfidCode, disconnectAfterEndSession,
			// IsReady, IsReadOnly, IsBusy, FileFlags, exchangeCertSubject, FileWorkbook, KeyFlag
			// and Info.
			ResetSession();
		}

		/**
		 * <summary>Update the event callback handler.</summary>
		 * <param name="handler">The new callback handler.</param>
		 **/
		public override void SetSettingsObject(object handler) {
			// Same rule as the constructor: only a SessionCallback replaces the callback, while
			// the base always receives the handler.
			if (handler is SessionCallback)
			{
				callback = (SessionCallback)handler;
			}
			base.SetSettingsObject(handler);
		}

		/**
		 * <summary>Get the local certificate for the current certificate type.</summary>
		 * <returns>CertificateRecord: The certificate.</returns>
		 */
		public CertificateRecord CloseStreams() {
			// Types 0 and 1 both read localCertificate, which HandleAuthenticationChallenge signs
			// with. Head is given to SmimeMessage when received files are decoded, Middle signs
			// outgoing files, Tail signs end responses, and authenticationCert (type 10) is the
			// SmimeMessage recipient in authentication and decoding. Any other type gives null.
			switch (direction)
			{
				case 0:
					return localCertificate;
				case 1:
					return localCertificate;
				case 2:
					return transferState.Head;
				case 3:
					return transferState.Middle;
				case 4:
					return transferState.Tail;
				case 10:
					return authenticationCert;
				default:
					return null;
			}
		}

		/**
		 * <summary>Set the local certificate for the current certificate type.</summary>
		 * <param name="cert">The certificate.</param>
		 */
		public void SetOutputStream(CertificateRecord cert) {
			// The trust check runs first. When FailOnUntrustedCert is set, a failure throws before
			// any slot changes. Type 0 stores the certificate in localCertificate, Head, Middle
			// and Tail and clears authenticationCert. An unknown type stores nothing.
			CheckCertificate(cert);
			switch (direction)
			{
				case 0:
					transferState.Tail = cert;
					transferState.Middle = cert;
					transferState.Head = cert;
					localCertificate = cert;
					authenticationCert = null;
					break;
				case 1:
					localCertificate = cert;
					break;
				case 2:
					transferState.Head = cert;
					break;
				case 3:
					transferState.Middle = cert;
					break;
				case 4:
					transferState.Tail = cert;
					break;
				case 10:
					authenticationCert = cert;
					break;
			}
		}

		// The proxy settings, under the names the component calls (ProxyClient's GetFirewall and SetFirewall).
		public FirewallSettings GetFirewallSettings() { return GetFirewall(); }
		public void SetFirewallSettings(FirewallSettings settings) { SetFirewall(settings); }

		/**
		 * <summary>Get the local certificate type.</summary>
		 */
		public int GetDefaultHost() {
			// Returns the certificate type selector held in direction.
			return direction;
		}

		/**
		 * <summary>Set the local certificate type.</summary>
		 */
		public void SetCertificateType(int type) {
			direction = type;
		}

		/**
		 * <summary>Get the local password sent in the SSID.</summary>
		 */
		public string HasValidHeader() {
			// Reads from CertificateInfo, the local session header that goes into SSID packets.
			// The password expected from the partner is kept separately in remotePassword.
			return CertificateInfo.GetRemotePassword();
		}

		/**
		 * <summary>Set the local password sent in the SSID.</summary>
		 */
		public void ParseInt(string value) {
			CertificateInfo.SetRemotePassword(value);
		}

		/**
		 * <summary>Get the originator code of outgoing files.</summary>
		 */
		public string GetOutputStream() {
			return originator;
		}

		/**
		 * <summary>Set the originator code of outgoing files.</summary>
		 */
		public void StringToString(string value) {
			// HandleStartFile (with AcceptAnySFIDCode) and both end-response handlers also
			// overwrite this value with codes taken from received packets.
			originator = value;
		}

		/**
		 * <summary>Get the local SSID code.</summary>
		 */
		public string TryReadLine() {
			return CertificateInfo.GetRemoteSsid();
		}

		/**
		 * <summary>Set the local SSID code.</summary>
		 */
		public void SetSsidCode(string value) {
			CertificateInfo.SetRemoteSsid(value);
		}

		/**
		 * <summary>Check whether files are compressed.</summary>
		 */
		public bool GetAttachments() {
			return useCompression;
		}

		/**
		 * <summary>Set whether files are compressed.</summary>
		 */
		public void SetCompression(bool value) {
			useCompression = value;
		}

		/**
		 * <summary>Get the directory received files are written to.</summary>
		 */
		public string GetSigningCertificate() {
			// Returns the receive directory kept in transferState.Title.
			return transferState.Title;
		}

		/**
		 * <summary>Set the directory received files are written to.</summary>
		 * <param name="path">The directory; a separator is appended when missing.</param>
		 **/
		public void SetInputPath(string path) {
			// A zero length clears the directory, which later stops received data from being
			// written to any file. A value ending in a backslash or slash is kept as it is.
			// Anything else gets a backslash, so "recv" becomes "recv\\" and "recv/" stays
			// unchanged.
			if (EncodeStream.GetLength<string>(path, 709, 754) == 0)
			{
				transferState.Title = "";
			}
			else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, "\\", 886, '\u036B') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, "/", 101, 'x'))
			{
				transferState.Title = path;
			}
			else
			{
				transferState.Title = path + "\\";
			}
		}

		/**
		 * <summary>Get the encryption algorithm index.</summary>
		 **/
		public int GetResponseText() {
			// Encryption algorithm index: 0 selects 3DES and 1 selects AESCBC256 in SmimeMessage,
			// and they become cipher selections 1 and 2 in the start-file header. Other values set
			// neither.
			return transferState.Length;
		}

		/**
		 * <summary>Set the encryption algorithm index.</summary>
		 **/
		public void GetRecipient(int value) {
			transferState.Length = value;
		}

		/**
		 * <summary>Check whether no command is running.</summary>
		 */
		public bool ListenLoop() {
			// True only while no action is recorded in busyCount.
			return busyCount == 0;
		}

		/**
		 * <summary>Get the maximum record size.</summary>
		 */
		public int GetMaxRecordSize() {
			return maxRecordSize;
		}

		/**
		 * <summary>Set the maximum record size.</summary>
		 */
		public void IntToString(int value) {
			maxRecordSize = value;
		}

		/**
		 * <summary>Check whether existing local files are overwritten.</summary>
		 **/
		public bool MarkComplete() {
			// Overwrite flag. HandleDataBuffer refuses an existing local file when it is false,
			// and DecodeReceivedFile deletes the target before moving when it is true.
			return transferState.IsClosed;
		}

		/**
		 * <summary>Set whether existing local files are overwritten.</summary>
		 **/
		public void SetOverwrite(bool value) {
			transferState.IsClosed = value;
		}

		/**
		 * <summary>Get the recipient certificate for the current recipient certificate type.</summary>
		 */
		public CertificateRecord GetTimeoutValue() {
			// Type 0 and 1 both read Last, the certificate that encrypts the secure-authentication
			// challenge. encryptionCert and Default are the file encryption recipients,
			// verificationCert and secondaryVerificationCert are used for signature verification,
			// and receiptVerificationCert checks signed end responses.
			switch (recipientCertType)
			{
				case 0:
					return transferState.Last;
				case 1:
					return transferState.Last;
				case 2:
					return encryptionCert;
				case 3:
					return verificationCert;
				case 4:
					return receiptVerificationCert;
				case 10:
					return transferState.Default;
				case 11:
					return secondaryVerificationCert;
				default:
					return null;
			}
		}

		/**
		 * <summary>Set the recipient certificate for the current recipient certificate type.</summary>
		 * <param name="cert">The certificate.</param>
		 **/
		public void SetRecipientCert(CertificateRecord cert) {
			// Type 0 stores the certificate in Last, encryptionCert, verificationCert and
			// receiptVerificationCert and clears Default and secondaryVerificationCert. Types 10
			// and 11 set only their own slot, and unknown types store nothing.
			CheckCertificate(cert);
			switch (recipientCertType)
			{
				case 0:
					receiptVerificationCert = cert;
					verificationCert = cert;
					encryptionCert = cert;
					transferState.Last = cert;
					transferState.Default = null;
					secondaryVerificationCert = null;
					break;
				case 1:
					transferState.Last = cert;
					break;
				case 2:
					encryptionCert = cert;
					break;
				case 3:
					verificationCert = cert;
					break;
				case 4:
					receiptVerificationCert = cert;
					break;
				case 11:
					secondaryVerificationCert = cert;
					break;
				case 10:
					transferState.Default = cert;
					break;
			}
		}

		/**
		 * <summary>Get the recipient certificate type.</summary>
		 */
		public int GetHashAlgorithm() {
			return recipientCertType;
		}

		/**
		 * <summary>Set the recipient certificate type.</summary>
		 */
		public void SetRecipientCertType(int type) {
			recipientCertType = type;
		}

		/**
		 * <summary>Check whether secure authentication is requested.</summary>
		 **/
		public bool GetSecureAuthentication() {
			// Secure authentication is a flag on the local session header, so it is announced in
			// our SSID and HandleSsid compares it with the partner's flag.
			return CertificateInfo.IsConfirmed();
		}

		/**
		 * <summary>Set whether secure authentication is requested.</summary>
		 **/
		public void SetSecureAuthentication(bool value) {
			CertificateInfo.SetConfirmFromBool(value);
		}

		/**
		 * <summary>Get the password expected from the partner.</summary>
		 */
		public string GetRemotePassword() {
			return remotePassword;
		}

		/**
		 * <summary>Set the password expected from the partner.</summary>
		 */
		public void SetRemotePassword(string value) {
			remotePassword = value;
		}

		/**
		 * <summary>Get the destination code of outgoing files.</summary>
		 */
		public string GetDestination() {
			return destination;
		}

		/**
		 * <summary>Set the destination code of outgoing files.</summary>
		 **/
		public void SetDestination(string value) {
			destination = value;
		}

		/**
		 * <summary>Get the SSID code expected from the partner.</summary>
		 **/
		public string GetRemoteSsid() {
			return transferState.FileLabel;
		}

		/**
		 * <summary>Set the SSID code expected from the partner.</summary>
		 **/
		public void SetRemoteSsid(string value) {
			transferState.FileLabel = value;
		}

		/**
		 * <summary>Check whether signed receipts are requested.</summary>
		 **/
		public bool GetSignedReceipt() {
			return signedReceipt;
		}

		/**
		 * <summary>Set whether signed receipts are requested.</summary>
		 **/
		public void SetSignedReceipt(bool value) {
			signedReceipt = value;
		}

		/**
		 * <summary>Get the directory for temporary files.</summary>
		 */
		public string GetTempPath() {
			return tempPath;
		}

		/**
		 * <summary>Set the directory for temporary files.</summary>
		 */
		public void SetTempPath(string value) {
			tempPath = value;
		}

		/**
		 * <summary>Get the exchange buffer credit count.</summary>
		 */
		public int GetCreditCount() {
			return CertificateInfo.GetCreditCount();
		}

		/**
		 * <summary>Set the exchange buffer credit count.</summary>
		 */
		public void SetCreditCount(int value) {
			CertificateInfo.SetCreditCount(value);
		}

		/**
		 * <summary>Get the user data sent in the SSID.</summary>
		 */
		public string GetUserData() {
			return CertificateInfo.GetUserData();
		}

		/**
		 * <summary>Set the user data sent in the SSID.</summary>
		 */
		public void SetUserData(string value) {
			CertificateInfo.SetUserData(value);
		}

		/**
		 * <summary>Check whether the connection uses SSL.</summary>
		 **/
		public bool GetUseSsl() {
			// Reports SSL for any start mode other than 3. SetUseSsl writes 3 when SSL is off.
			return GetSslStartMode() != 3;
		}

		/**
		 * <summary>Set whether the connection uses SSL; also selects the matching port.</summary>
		 **/
		public void SetUseSsl(bool useSsl) {
			// The port changes together with the mode, so a custom port must be set after this
			// call.
			SetRemotePort(useSsl ? SecurePort : DefaultPort);
			base.GetRecipient(useSsl ? 1 : 3);
		}

		/**
		 * <summary>Get the OFTP protocol version.</summary>
		 */
		public int GetProtocolVersion() {
			return protocolVersion;
		}

		/**
		 * <summary>Set the OFTP protocol version.</summary>
		 */
		public void SetProtocolVersion(int value) {
			// Also written as the packet type of the local session header, so the SSID we send
			// announces this version.
			protocolVersion = value;
			CertificateInfo.SetPacketType(value);
		}

		/**
		 * <summary>Get the date and time of the file being sent.</summary>
		 */
		public string GetSendFileTime() {
			// Empty when no time is set. Below version 2 the time is formatted with the fixed
			// pattern, parsed again through ParseDateAdjusted and then formatted with the
			// configured pattern. From version 2 on it is formatted directly.
			string result;
			if (sendFileTime == null)
			{
				result = "";
			}
			else if (protocolVersion < 2)
			{
				string formatted = sendFileTime.Format("MM/dd/yyyy HH:mm:ss");
				result = new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(formatted, false)).Format(transferState.Name);
			}
			else
			{
				result = sendFileTime.Format(transferState.Name);
			}
			return result;
		}

		/**
		 * <summary>Set the date and time of the file being sent.</summary>
		 **/
		public void SetSendFileTime(string value) {
			// A zero-length value clears the time, and SendFile then fills in the current time.
			sendFileTime = EncodeStream.GetLength<string>(value, 1000, 991) == 0 ? null : new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(value, false));
		}

		/**
		 * <summary>Get the record format.</summary>
		 */
		public int GetRecordFormat() {
			return recordFormat;
		}

		/**
		 * <summary>Set the record format; values out of range select the unstructured format.</summary>
		 */
		public void SetRecordFormat(int format) {
			// Accepts 0 to 3 only, so 5 or -1 become the unstructured format. HandleStartFile
			// assigns recordFormat directly and does not pass through this check.
			if (format < FormatUnstructured || format > FlagCompressed)
			{
				format = FormatUnstructured;
			}
			recordFormat = format;
		}

		/**
		 * <summary>Get the virtual file security level.</summary>
		*/
		public int GetSecurityLevel() {
			return securityLevel;
		}

		/**
		 * <summary>Set the virtual file security level.</summary>
		 */
		public void SetSecurityLevel(int value) {
			securityLevel = value;
		}

		/**
		 * <summary>Get the trusted certificate list.</summary>
		 */
		public ElementList GetTrustedCertificates() {
			return trustedCerts;
		}

		/**
		 * <summary>Check whether negative end responses are signed.</summary>
		 */
		public bool GetSignNerpCreator() {
			// Reads the flag from outgoingReceipt. The setter writes it to both outgoingReceipt
			// and CredentialStore so that both stay in step.
			return outgoingReceipt.GetCompressFlag();
		}

		/**
		 * <summary>Set whether negative end responses are signed.</summary>
		 */
		public void SetSignNerpCreator(bool value) {
			outgoingReceipt.SetCompressFlag(value);
			CredentialStore.SetCompressFlag(value);
		}

		/**
		 * <summary>Check that the settings needed for an action are present.</summary>
		 * <param name="action">0 when starting a session, 1 when sending a file.</param>
		 */
		private void ValidateSettings(int action) {
			// Action 0 checks the session start and action 1 checks a file send. Each feature
			// below version 3 raises VersionError, and a missing certificate raises
			// CertificateRequiredError. Routed files skip the receipt and security checks because
			// they are passed on unprocessed.
			if (action == 0)
			{
				if (GetSecureAuthentication())
				{
					if (protocolVersion < 3)
					{
						throw new ConnectionException(VersionError, "SecureAuthentication is only supported when using OFTP version 2.0.");
					}
					if (localCertificate == null)
					{
						throw new ConnectionException(CertificateRequiredError, "Certificate must be set for secure authentication.");
					}
					if (transferState.Last == null)
					{
						throw new ConnectionException(CertificateRequiredError, "RecipientCert must be set for secure authentication.");
					}
				}
			}
			if (action == 1)
			{
				if (signedReceipt && !IsRouted())
				{
					if (protocolVersion < 3)
					{
						throw new ConnectionException(VersionError, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (receiptVerificationCert == null)
					{
						throw new ConnectionException(CertificateRequiredError, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (securityLevel != 0 && !IsRouted())
				{
					if (protocolVersion < 3)
					{
						throw new ConnectionException(VersionError, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (IsSigningActive() && transferState.Middle == null)
					{
						throw new ConnectionException(CertificateRequiredError, "Certificate must be set in order to sign the file.");
					}
					// Encryption needs at least one recipient, either encryptionCert or the
					// Default slot, and ProcessOutgoingFile adds every one that is set.
					if (IsEncryptionActive() && encryptionCert == null && transferState.Default == null)
					{
						throw new ConnectionException(CertificateRequiredError, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}

		/**
		 * <summary>Set the stream to send instead of a local file.</summary>
		 * <param name="stream">The stream.</param>
		 **/
		public void SetUploadStream(StreamWrapper stream) {
			LocalStream = stream;
		}

		/**
		 * <summary>Send a file.</summary>
		 * <param name="localFile">The local file to send.</param>
		 * <param name="virtualName">The virtual file name; the local file name is used when empty.</param>
		 */
		public void SendFile(string localFile, string virtualName) {
			// The settings are checked before any state changes, so a missing certificate leaves
			// the previous file settings in place.
			ValidateSettings(1);
			transferState.Handle = localFile == null ? "" : localFile;
			// The local name comes from FileWrapper.GetName on the path. A null or zero-length
			// path gives an empty name, used when data comes from LocalStream.
			string name = localFile == null || EncodeStream.GetLength<string>(localFile, 732, 747) == 0 ? "" : new FileWrapper(localFile).GetName();
			// The virtual file name wins when given. For example, local "out\\a.txt" with virtual
			// name "ORDERS" sends ORDERS; with an empty virtual name it sends the local name.
			LastStatus = EncodeStream.GetLength<string>(virtualName, 394, 445) == 0 ? name : virtualName;
			// The time is set once and kept for later sends until SetSendFileTime clears it.
			if (sendFileTime == null)
			{
				sendFileTime = new DateTimeHelper();
			}
			// Clears the retry flag that HandleStartFileNegative sets when the partner allows a
			// retry.
			transferState.FileFlag = false;
			SendCommand(ActionSendFile);
		}

		/**
		 * <summary>Export a certificate and send it as a certificate exchange file.</summary>
		 * <param name="file">The certificate file.</param>
		 * <param name="operation">The certificate operation.</param>
		 */
		public void SendCertificateExchange(string file, int operation) {
			bool exported = false;
			try
			{
				// The exported temporary file is deleted in the finally block only when the export
				// succeeded, even if sending it then throws.
				file = TrustList.ExportCertificate(file, transferState.FileFlags, exchangeCertSubject, tempPath);
				exported = true;
				SendFile(file, OdetteFtpHelper.GetCertificateOperationName(operation));
			}
			finally
			{
				if (exported)
				{
					new FileWrapper(file).TryRemove();
				}
			}
		}

		/**
		 * <summary>Send an end-to-end response (EERP, or NERP when the reason code is not 0).</summary>
		 */
		public void SendEndResponse(string virtualFileName, string fileDateTime, string destinationCode, string originatorCode, string creator, int reasonCode, string reasonText, string hash, string signature)
		{
			// The reason code chooses the command: ExecuteCommand sends EERP for 0 and NERP for
			// any other value. NERP throws VersionError below version 2.
			outgoingReceipt.SetVirtualFileName(virtualFileName);
			outgoingReceipt.SetFileDateTime(fileDateTime, protocolVersion);
			outgoingReceipt.SetDestination(destinationCode);
			outgoingReceipt.SetOriginator(originatorCode);
			outgoingReceipt.SetCreator(creator);
			outgoingReceipt.SetReasonCode(reasonCode);
			outgoingReceipt.SetReasonText(reasonText);
			outgoingReceipt.SetPayloadFromText(hash);
			outgoingReceipt.SetSecondaryFromText(signature);
			SendCommand(ActionSendReceipt);
			// After the response is sent, waits for the partner's next packet without handling it
			// here.
			ProcessPackets();
		}

		/**
		 * <summary>Load the trusted certificate list.</summary>
		 **/
		public void LoadTrustedCertificates() {
			// The last argument is transferState.Position, which the FollowRedirects setting sets.
			TrustList.ImportTrustList(ContentEncoding, trustedCerts, base.GetSigningCertificate(), transferState.Position);
		}

		/**
		 * <summary>Start a session.</summary>
		 **/
		public void SendFileRequest() {
			// Checks that secure authentication has its certificates before action 2 connects and
			// exchanges SSID packets.
			ValidateSettings(0);
			SendCommand(2);
		}

		/**
		 * <summary>End the session.</summary>
		 **/
		public void EndSession() {
			// Only the speaker sends ESID. With DisconnectAfterEndSession off, it waits until the
			// partner closes the connection. A listener never sends ESID and only disconnects when
			// that setting is on.
			if (IsConnected())
			{
				if (isSpeaker)
				{
					SendOftpCommand(CmdEsid, false);
					if (disconnectAfterEndSession)
					{
						CloseSession();
					}
					else
					{
						while (IsConnected())
						{
							WaitRemaining();
						}
					}
				}
				else if (disconnectAfterEndSession)
				{
					CloseSession();
				}
			}
		}

		/**
		 * <summary>Receive files until the partner ends or the direction changes.</summary>
		 **/
		public void RunSendLoop() {
			// Receives files as the listener. Each pass asks for files (sending CD first when
			// speaking) and waits until IsOpen is cleared. It stops when no file was completed in
			// that pass.
			while (true)
			{
				transferState.IsOpen = true;
				// IsCompressed is set to true only by HandleEndFile, so here it means that a file
				// was completed during this pass.
				IsCompressed = false;
				SendCommand(ActionReceiveFiles);
				SetAcceptData(true);
				while (transferState.IsOpen)
				{
					WaitRemaining();
				}
				SetAcceptData(false);
				if (!IsCompressed)
				{
					break;
				}
				// Answers the completed file with EFPA, whose Y or N comes from changeDirection,
				// and handles the partner's reply.
				SendAndReceive(CmdEfpa);
				if (changeDirection)
				{
					// With a direction change, the end response is built from the received
					// start-file header and sent. The loop ends if the partner then answers with
					// CD.
					outgoingReceipt.ReadFromReader(transferState.Options);
					SendCommand(ActionSendReceipt);
					ProcessPackets();
					if (transferState.Buffer[0] == CmdCd)
					{
						break;
					}
				}
				else if (transferState.Buffer[0] == CmdCd || transferState.Buffer[0] == CmdEsid)
				{
					break;
				}
			}
		}

		/**
		 * <summary>Reset the session state.</summary>
		 **/
		public void ResetSession() {
			// Sets the first read back to the four header bytes, so the next packet is parsed from
			// its start.
			SetImportance(4);
			SetLocalHost("*");
			SetRemotePort(DefaultPort);
			// Also resets the port to DefaultPort and the SSL mode to off.
			SetUseSsl(false);
			transferState.Buffer = SessionBase.emptyBytes;
			transferState.Payload = new byte[4];
			transferState.Offset = 0;
			readOffset = 0;
			readState = 0;
			busyCount = 0;
			direction = 0;
			transferState.Length = 0;
			recipientCertType = 0;
			securityLevel = 0;
			protocolVersion = 0;
			useCompression = false;
			transferState.IsClosed = false;
			transferState.IsOpen = false;
			IsCompressed = false;
			signedReceipt = false;
			waitingForResponse = false;
			inTransfer = false;
			isSpeaker = true;
			friendlyLogFormat = true;
			IsChunked = true;
			transferState.IsDirty = true;
			changeDirection = true;
			transferState.Name = "MM/dd/yyyy HH:mm:ss";
			originator = "";
			ContentType = "";
			processedFilePath = "";
			destination = "";
			tempPath = "";
			ContentEncoding = "http://www.odette.org/tsl/tsl_oftp2.xml";
			transferState.Title = ".\\";
			transferState.Names = new string[1];
			outgoingBuffer = new ByteBuffer5();
			CurrentName = "";
			transferState.Handle = "";
			LastStatus = "";
			dataPacketCount = 0;
			maxRecordSize = 0;
			transferState.Count = 0;
			restartPosition = 0;
			recordFormat = 0;
			transferState.StartTicks = 0L;
			transferState.EndTicks = 0L;
			receiveFile = null;
			transferState.Head = null;
			authenticationCert = null;
			transferState.Tail = null;
			transferState.Middle = null;
			localCertificate = null;
			encryptionCert = null;
			verificationCert = null;
			receiptVerificationCert = null;
			transferState.Last = null;
			secondaryVerificationCert = null;
			transferState.Default = null;
			sendFileTime = null;
			CommandText = "";
			outgoingHeader = new VirtualFileHeader();
			transferState.Options = new VirtualFileHeader();
			CertificateInfo = new SessionHeader();
			remoteSessionHeader = new SessionHeader();
			outgoingReceipt = new VirtualFileRecord();
			CredentialStore = new VirtualFileRecord();
			trustedCerts = new ElementList();
			transferState.FileLabel = "";
			remotePassword = "";
			sessionState = 0;
		}

		/**
		 * <summary>Abort the session.</summary>
		 **/
		public override void Abort() {
			// Action 0 makes ExecuteCommand call AbortInternal under the lock and return at once.
			SendCommand(0);
		}

		/**
		 * <summary>Get or set a configuration setting.</summary>
		 * <param name="option">The setting.</param>
		 * <returns>string: The value when the setting is read, otherwise an empty string.</returns>
		 */
		protected internal override string ApplyConfigProperty(OptionSet option) {
			// A query returns the current value as text, and a set returns an empty string. Names
			// not known here go to the base class.
			if (option.IsNamed("SFIDFormat"))
			{
				if (option.IsQuery())
				{
					switch (recordFormat)
					{
						case FormatUnstructured:
							return "U";
						case FormatText:
							return "T";
						case FormatFixed:
							return "F";
						case FlagCompressed:
							return "V";
					}
				}
				string format = option.GetValue();
				// Values are checked against U, T, V and F in that order through
				// TextHelper2.Contains2, and the first that matches sets the format. A value that
				// matches none leaves the format unchanged.
				if (TextHelper2.Contains2<string, string>(format, "U", 9, 62))
				{
					SetRecordFormat(FormatUnstructured);
				}
				else if (TextHelper2.Contains2<string, string>(format, "T", 169, 158))
				{
					SetRecordFormat(FormatText);
				}
				else if (TextHelper2.Contains2<string, string>(format, "V", 81, 102))
				{
					SetRecordFormat(FlagCompressed);
				}
				else if (TextHelper2.Contains2<string, string>(format, "F", 856, 879))
				{
					SetRecordFormat(FormatFixed);
				}
			}
			else if (option.IsNamed("RestartSupported"))
			{
				if (option.IsQuery())
				{
					return CertificateInfo.GetHeaderCode();
				}
				CertificateInfo.SetHeaderCode(option.GetValue());
			}
			else if (option.IsNamed("RestartPosition"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", restartPosition, 601, 596);
				}
				restartPosition = option.GetIntValue();
			}
			else if (option.IsNamed("MaxRecordSize"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", maxRecordSize, 851, 862);
				}
				maxRecordSize = option.GetIntValue();
			}
			else if (option.IsNamed("RecordCount"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.Count, 650, 647);
				}
				transferState.Count = option.GetIntValue();
			}
			else if (option.IsNamed("CreditCount"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetCreditCount(), 273, 284);
				}
				SetCreditCount(option.GetIntValue());
			}
			else if (option.IsNamed("FileDescription"))
			{
				if (option.IsQuery())
				{
					return CurrentName;
				}
				CurrentName = option.GetRawValue();
			}
			else if (option.IsNamed("TempPath"))
			{
				if (option.IsQuery())
				{
					return tempPath;
				}
				tempPath = option.GetRawValue();
			}
			else if (option.IsNamed("TrustedCertsData"))
			{
				if (option.IsQuery())
				{
					return ContentEncoding;
				}
				ContentEncoding = option.GetRawValue();
			}
			else if (option.IsNamed("EncodeFile"))
			{
				if (!option.IsQuery())
				{
					// Runs the outgoing sign, compress and encrypt steps on the named file with
					// cleanUp on, and returns the processed path stored in ContentType.
					string path = option.GetRawValue();
					StreamWrapper stream = null;
					try
					{
						try
						{
							stream = new FileReadStream(path);
							ProcessOutgoingFile(stream, path, true);
						}
						catch (Exception ex)
						{
							throw new ConnectionException(FileError, PathAndCryptoSupport.Concat2<string, string>("Error encoding file: ", ConnectionException.GetExceptionText(ex), 864, 839));
						}
					}
					finally
					{
						if (stream != null)
						{
							try
							{
								stream.Flush();
							}
							catch (Exception)
							{
							}
							stream = null;
						}
					}
					return ContentType;
				}
			}
			else if (option.IsNamed("DecodeFile"))
			{
				if (!option.IsQuery())
				{
					string path = option.GetRawValue();
					// Decodes the file in place, because the same path serves as both the final
					// name and the source.
					return DecodeReceivedFile(path, path);
				}
			}
			else if (option.IsNamed("ConnectionType"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", CertificateInfo.GetCapabilityCode(), 232, 229);
				}
				CertificateInfo.SetCapabilityCode(option.GetIntValue());
			}
			else if (option.IsNamed("ReceivedConnectionType"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", remoteSessionHeader.GetCapabilityCode(), 271, 258);
				}
				remoteSessionHeader.SetCapabilityCode(option.GetIntValue());
			}
			else if (option.IsNamed("FriendlyLogFormat"))
			{
				if (option.IsQuery())
				{
					return friendlyLogFormat ? "True" : "False";
				}
				friendlyLogFormat = option.GetBoolValue();
			}
			else if (option.IsNamed("DeleteOnError"))
			{
				if (option.IsQuery())
				{
					return IsChunked ? "True" : "False";
				}
				IsChunked = option.GetBoolValue();
			}
			else if (option.IsNamed("FollowRedirects"))
			{
				if (option.IsQuery())
				{
					// Position is not read by any redirect code here. Its only other use is as the
					// last argument of ImportTrustList.
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.Position, CmdSsid, 85);
				}
				transferState.Position = option.GetIntValue();
			}
			else if (option.IsNamed("CertificateType"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetDefaultHost(), 637, 624);
				}
				SetCertificateType(option.GetIntValue());
			}
			else if (option.IsNamed("RecipientCertificateType"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetHashAlgorithm(), 471, 474);
				}
				SetRecipientCertType(option.GetIntValue());
			}
			else if (option.IsNamed("FailOnUntrustedCert"))
			{
				if (option.IsQuery())
				{
					return transferState.IsDirty ? "True" : "False";
				}
				transferState.IsDirty = option.GetBoolValue();
			}
			else if (option.IsNamed("AllowRouting"))
			{
				if (option.IsQuery())
				{
					return allowRouting ? "True" : "False";
				}
				allowRouting = option.GetBoolValue();
			}
			else if (option.IsNamed("AcceptAnySFIDCode"))
			{
				if (option.IsQuery())
				{
					return acceptAnySfidCode ? "True" : "False";
				}
				acceptAnySfidCode = option.GetBoolValue();
			}
			else if (option.IsNamed("VirtualFileDateFormat"))
			{
				if (option.IsQuery())
				{
					return transferState.Name;
				}
				transferState.Name = option.GetValue();
			}
			else if (option.IsNamed("ChangeDirection") && option.IsQuery())
			{
				// Reading this setting does more than read: it sends a CD packet, and LogPacket
				// then swaps the speaker role.
				SendOftpCommand(CmdCd, false);
			}
			else if (option.IsNamed("SignNERPCreator"))
			{
				if (option.IsQuery())
				{
					return GetSignNerpCreator() ? "True" : "False";
				}
				SetSignNerpCreator(option.GetBoolValue());
			}
			else if (option.IsNamed("FireEndResponseOnSend"))
			{
				if (option.IsQuery())
				{
					return transferState.IsReadOnly ? "True" : "False";
				}
				transferState.IsReadOnly = option.GetBoolValue();
			}
			else if (option.IsNamed("DisconnectAfterEndSession"))
			{
				if (option.IsQuery())
				{
					return disconnectAfterEndSession ? "True" : "False";
				}
				disconnectAfterEndSession = option.GetBoolValue();
			}
			else if (option.IsNamed("EnforceProtocolVersion"))
			{
				if (option.IsQuery())
				{
					return transferState.IsBusy ? "True" : "False";
				}
				transferState.IsBusy = option.GetBoolValue();
			}
			else if (option.IsNamed("ExchangeBufferSize"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", CertificateInfo.GetDataBufferSize(), 127, 114);
				}
				CertificateInfo.SetDataBufferSize(option.GetIntValue());
			}
			else if (option.IsNamed("ExchangeCertStoreType"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.FileFlags, 156, 145);
				}
				transferState.FileFlags = option.GetIntValue();
			}
			else if (option.IsNamed("ExchangeCertSubject"))
			{
				if (option.IsQuery())
				{
					return exchangeCertSubject;
				}
				exchangeCertSubject = option.GetValue();
			}
			else if (option.IsNamed("ReceivedFileDescription") && option.IsQuery())
			{
				return transferState.Options.GetFileDescription();
			}
			else if (option.IsNamed("ReceivedFileEncryptionAlg") && option.IsQuery())
			{
				return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.Options.GetCipherSelection(), 517, 520);
			}
			else if (option.IsNamed("ReceivedFileNameFormat"))
			{
				if (option.IsQuery())
				{
					return transferState.FileWorkbook;
				}
				transferState.FileWorkbook = option.GetValue();
			}
			else if (option.IsNamed("ReceivedFileName") && option.IsQuery())
			{
				// The local path chosen for the last received file, or empty when no receive
				// directory was set.
				return transferState.Names.Length > 0 ? transferState.Names[0] : "";
			}
			else if (option.IsNamed("SendingFileDateTime"))
			{
				if (option.IsQuery())
				{
					return CommandText;
				}
				CommandText = option.GetValue();
			}
			else if (option.IsNamed("ReceivedFileDateTime") && option.IsQuery())
			{
				// The received date and time, joined from the file date and file time fields of
				// the received start-file header.
				return PathAndCryptoSupport.Concat2<string, string>(transferState.Options.GetFileDate(), transferState.Options.GetFileTime(), 932, 899);
			}
			else if (option.IsNamed("SendCDAfterEFPA"))
			{
				if (option.IsQuery())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.IsReady, 757, 760);
				}
				transferState.IsReady = option.GetBoolValue();
			}
			else if (option.IsNamed("Retry"))
			{
				if (option.IsQuery())
				{
					// True after the partner rejected a file with its retry flag set to Y.
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.FileFlag, 17, 28);
				}
				transferState.FileFlag = option.GetBoolValue();
			}
			else if (option.IsNamed("AllowRetry"))
			{
				if (option.IsQuery())
				{
					// Read by SendOftpCommand as the Y or N retry flag in the SFNA packets we
					// send.
					return "" + transferState.KeyFlag;
				}
				transferState.KeyFlag = option.GetBoolValue();
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
			// Every set path and every query without its own return ends here with an empty
			// string.
			return "";
		}

		/**
		 * <summary>Run a session action.</summary>
		 * <param name="action">The action: 0 aborts, 2 starts the session.</param>
		 */
		public void SendCommand(int action)
		{
			ExecuteCommand(action);
		}

		/**
		 * <summary>Run a session action while holding the session lock.</summary>
		 * <param name="action">The action.</param>
		 */
		private void ExecuteCommand(int action)
		{
			// The previous busyCount is saved so that the nested session start, and the outer
			// caller, see their own value again in the finally block.
			int previousBusy = busyCount;
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncObject, 'b', 75);
			try
			{
				if (action == 0)
				{
					AbortInternal();
					return;
				}
				base.MarkComplete();
				// Any action other than 2 on a closed connection first runs action 2 recursively,
				// then carries on with the original action.
				if (action != 2 && !IsConnected())
				{
					SendCommand(2);
				}
				else
				{
					busyCount = action;
				}
				try
				{
					switch (action)
					{
						// Action 2 connects only when not yet connected and becomes the speaker.
						// It waits for the partner's first packet, exchanges SSID packets
						// (HandleSsid checks the reply), and with secure authentication sends SECD
						// and handles the answer.
						case 2:
							if (!IsConnected())
							{
								GenerateKeyParameters();
								isSpeaker = true;
							}
							ProcessPackets();
							SendAndReceive(CmdSsid);
							if (IsSecureAuthenticationActive())
							{
								SendAndReceive(CmdSecd);
							}
							break;
						// Action 19 builds the start-file header, sends SFID and waits. SFPA leads
						// to the data transfer, SFNA to HandleStartFileNegative, which throws the
						// rejection, and any other packet goes to HandlePacket.
						case ActionSendFile:
							inTransfer = true;
							PrepareOutgoingHeader();
							SendOftpCommand(CmdSfid, false);
							ProcessPackets();
							switch (transferState.Buffer[0])
							{
								case CmdSfpa:
									HandleStartFilePositive();
									SendFileData();
									break;
								case CmdSfna:
									HandleStartFileNegative();
									SendCommand(ActionSendFile);
									break;
								default:
									HandlePacket();
									break;
							}
							break;
						// Action 20 sends CD first when speaking, which hands the speaker role to
						// the partner. A lost connection or a CD answer clears IsOpen, so the
						// receive loops stop waiting.
						case ActionReceiveFiles:
							inTransfer = true;
							if (isSpeaker)
							{
								SendAndReceive(CmdCd);
							}
							if (!IsConnected() || transferState.Buffer[0] == CmdCd)
							{
								transferState.IsOpen = false;
							}
							break;
						// Action 21 waits until this side holds the speaker role, because only the
						// speaker may send EERP or NERP. With FireEndResponseOnSend set, the
						// response just sent is also reported with direction 1.
						case ActionSendReceipt:
							while (!isSpeaker)
							{
								WaitRemaining();
							}
							if (outgoingReceipt.GetReasonCode() == 0)
							{
								SendOftpCommand(CmdEerp, false);
							}
							else
							{
								SendOftpCommand(CmdNerp, false);
							}
							if (transferState.IsReadOnly)
							{
								string[] hashes = new string[1];
								hashes[0] = outgoingReceipt.GetPayloadText();
								FireEndResponse(outgoingReceipt.GetVirtualFileName(), outgoingReceipt.BuildFileLabel(transferState.Name), outgoingReceipt.GetFileId(), outgoingReceipt.GetDestination(), outgoingReceipt.GetOriginator(), outgoingReceipt.GetCreator(), outgoingReceipt.GetReasonCode(), outgoingReceipt.GetReasonText(), hashes, outgoingReceipt.GetSecondaryText(), 1);
							}
							break;
					}
				}
				catch (ConnectionException ex)
				{
					inTransfer = false;
					SetError(ex);
				}
				try
				{
					if (lastError != null)
					{
						// Code 201 comes from an ESID with reason 9 in HandleEndSession. For it,
						// ChangeConnection is attempted and its own failure is ignored before the
						// stored error is thrown.
						if (lastError.ReadErrorCode() == 201)
						{
							try
							{
								ChangeConnection(false, true);
							}
							catch (ConnectionException)
							{
							}
						}
						ThrowPendingErrors();
					}
				}
				finally
				{
					// busyCount is restored before any pending error is thrown, so a failed action
					// never leaves the session marked busy.
					busyCount = previousBusy;
					ThrowPendingErrors();
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, 'B', CmdEerp);
			}
		}

		/**
		 * <summary>Wait until the next response has been received.</summary>
		 */
		protected internal void ProcessPackets() {
			// The flag is raised before data is accepted, so a packet that arrives at once still
			// finds it set and clears it. The wait then repeats WaitRemaining until OnDataReceived
			// reports a complete packet.
			waitingForResponse = true;
			SetAcceptData(true);
			WaitForMilliseconds(0);
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncObject, '\u00A9', 128);
			try
			{
				try
				{
					while (waitingForResponse)
					{
						WaitRemaining();
					}
				}
				finally
				{
					// The flag is cleared even when the wait throws, so the next wait starts from
					// a clean state.
					waitingForResponse = false;
					NetworkHelper.ReleaseObject(syncObject);
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, '\u027C', 635);
			}
		}

		/**
		 * <summary>Send a built packet and log it.</summary>
		 * <param name="packet">The packet to send.</param>
		 */
		private void SendPacketBytes(byte[] packet)
		{
			// Used for packets built outside SendOftpCommand: the authentication challenge and its
			// answer, data packets and credit packets. Logging them also updates sessionState.
			SendRaw(packet);
			LogPacket(0, packet);
		}

		/**
		 * <summary>Handle the last received packet.</summary>
		 */
		private void HandlePacket() {
			// Dispatches on the command byte of the last received body. The commands not listed
			// with a handler below are ignored.
			int command = transferState.Buffer[0];
			switch (command)
			{
				case CmdSsrm:
					break;
				case CmdSsid:
					HandleSsid();
					break;
				case CmdSfid:
					// While speaking or while a receive wait is open, the start-file command is
					// handled directly. Otherwise it starts the ReceiveFiles loop, which handles
					// this packet first.
					if (isSpeaker || transferState.IsOpen)
					{
						HandleStartFile();
					}
					else
					{
						ReceiveFiles();
					}
					break;
				case CmdSfpa:
					HandleStartFilePositive();
					break;
				case CmdSfna:
					HandleStartFileNegative();
					break;
				case CmdEfpa:
					HandleEndFilePositive();
					break;
				// The connection is closed before HandleEndFileNegative throws the partner's
				// reason.
				case CmdEfna:
					CloseSession();
					HandleEndFileNegative();
					break;
				case CmdAuch:
					HandleAuthenticationChallenge();
					break;
				case CmdCdt:
					break;
				// After an end-to-end response, RTR is sent so that the partner can continue or
				// send its next file.
				case CmdEerp:
					HandleEndToEndResponse();
					SendReadyToReceive();
					break;
				case CmdSecd:
				{
					// A received SECD makes this side issue a challenge of 20 random bytes. The
					// bytes are encrypted by S/MIME for the Last certificate with the algorithm
					// chosen by Length, and only the raw content is kept.
					byte[] challenge = new byte[20];
					CryptoHelper.FillRandomBytes(challenge);
					SmimeMessage smime = new SmimeMessage(null, syncObject);
					smime.SetApplyBase64(false);
					smime.GetConfigValue("IncludeHeaders=false");
					smime.GetConfigValue("IncludeInternalHeaders=false");
					smime.SetContent(challenge);
					SessionHandler.AddToList<ArrayList, object>(smime.GetRecipients(), transferState.Last, 804, 833);
					switch (transferState.Length)
					{
						case 0:
							smime.SetEncryptionAlgorithm("3DES");
							break;
						case 1:
							smime.SetEncryptionAlgorithm("AESCBC256");
							break;
					}
					smime.GenerateKeyParameters();
					byte[] encrypted = smime.GetContent();
					PacketBuffer packet = new PacketBuffer(true);
					// AUCH layout: the letter A, a two-byte big-endian length, then the encrypted
					// bytes. For example, 300 bytes give the length bytes 1 and 44.
					packet.WriteText("A");
					packet.WriteByteValue(encrypted.Length >> 8 & 255);
					packet.WriteByteValue(encrypted.Length & 255);
					packet.WriteBytes(encrypted);
					packet.WriteHeader();
					SendPacketBytes(packet.buffer);
					ProcessPackets();
					// The partner may end the session instead of answering; otherwise only AURP is
					// accepted.
					if (transferState.Buffer[0] == CmdEsid)
					{
						HandleEndSession();
					}
					else
					{
						if (transferState.Buffer[0] != CmdAurp)
						{
							throw new ConnectionException(ProtocolError, TransferPump.FormatMessage<string, string, string>("Authentication failed: Incorrect response packet type (", OdetteFtpHelper.GetCommandDescription(transferState.Buffer[0]), ").", '3', '8'));
						}
						// Bytes 1 to 20 of the AURP body must equal the original challenge. Any
						// other value throws ProtocolError.
						byte[] response = EncodingHelper.SliceBytes(transferState.Buffer, 1, 20);
						if (!ByteBuffer5.ContentEquals(response, challenge))
						{
							throw new ConnectionException(ProtocolError, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
						}
					}
					break;
				}
				case CmdNerp:
					HandleNegativeEndResponse();
					SendReadyToReceive();
					break;
				case CmdCd:
					break;
				case CmdRtr:
					break;
				case CmdEsid:
					CloseSession();
					HandleEndSession();
					break;
				case 66:
					break;
				case CmdData:
					break;
				case 71:
					break;
				case 75:
					break;
				case 76:
					break;
				case 77:
					break;
				case 79:
					break;
				case 81:
					break;
			}
		}

		/**
		 * <summary>Send a ready-to-receive command and handle the answer.</summary>
		 */
		private void SendReadyToReceive()
		{
			// After RTR, a new SFID starts the receive loop and any other packet goes back through
			// HandlePacket.
			SendOftpCommand(CmdRtr, false);
			ProcessPackets();
			if (transferState.Buffer[0] == CmdSfid)
			{
				ReceiveFiles();
			}
			else
			{
				HandlePacket();
			}
		}

		/**
		 * <summary>Receive files, starting with the start-file command already received.</summary>
		 */
		private void ReceiveFiles()
		{
			// Runs the same cycle as RunSendLoop, but its first pass handles the SFID already in
			// the buffer instead of asking for files.
			bool first = true;
			while (true)
			{
				transferState.IsOpen = true;
				IsCompressed = false;
				if (first)
				{
					HandlePacket();
					first = false;
				}
				else
				{
					SendCommand(ActionReceiveFiles);
				}
				while (transferState.IsOpen)
				{
					WaitRemaining();
				}
				if (!IsCompressed)
				{
					break;
				}
				SendAndReceive(CmdEfpa);
				if (changeDirection)
				{
					outgoingReceipt.ReadFromReader(transferState.Options);
					SendCommand(ActionSendReceipt);
					ProcessPackets();
					if (transferState.Buffer[0] == CmdCd)
					{
						break;
					}
				}
				else if (transferState.Buffer[0] == CmdCd || transferState.Buffer[0] == CmdEsid)
				{
					break;
				}
			}
		}

		/**
		 * <summary>Swap the speaker and listener roles.</summary>
		 **/
		private void ToggleDirection() {
			// Runs for every CD sent or received. After an end response (state 7) the session
			// returns to state 2.
			isSpeaker = !isSpeaker;
			if (sessionState == 7)
			{
				sessionState = 2;
			}
		}

		private bool IsCompressionActive() {
			// Each optional feature needs version 3 or above; below that the settings are kept but
			// ignored.
			return useCompression && protocolVersion >= 3;
		}

		private bool IsSecureAuthenticationActive() {
			return GetSecureAuthentication() && protocolVersion >= 3;
		}

		private bool IsSignedReceiptActive() {
			return signedReceipt && protocolVersion >= 3;
		}

		private bool IsSigningActive() {
			// Security levels 2 and 3 sign, and 1 and 3 encrypt, so level 3 both signs and
			// encrypts.
			return (securityLevel == 2 || securityLevel == 3) && protocolVersion >= 3;
		}

		private bool IsEncryptionActive() {
			return (securityLevel == 1 || securityLevel == 3) && protocolVersion >= 3;
		}

		/**
		 * <summary>Check whether files are routed through this session for another destination.</summary>
		 */
		private bool IsRouted() {
			// Routing counts only when AllowRouting is set and TextHelper2.Contains2 does not
			// match the local SSID code with the originator code. Routed files skip signing,
			// encryption, hashing and signature checks.
			bool routed;
			if (allowRouting)
			{
				routed = !TextHelper2.Contains2<string, string>(TryReadLine(), GetOutputStream(), 811, 796);
			}
			else
			{
				routed = false;
			}
			return routed;
		}

		private bool IsEnvelopingActive() {
			return securityLevel != 0 && protocolVersion >= 3;
		}

		/**
		 * <summary>Get the size of the file being sent.</summary>
		 * <returns>int: The size in KB.</returns>
		 */
		private int GetFileSizeKb() {
			// Sizes use integer division, so 1023 bytes give 0. The header adds 1, which makes it
			// 1. A failure to read the size is reported through OnResult, and the size is taken as
			// 0 so the send goes on.
			int size;
			if (LocalStream != null)
			{
				try
				{
					size = LocalStream.GetAvailable() / 1024;
				}
				catch (Exception ex)
				{
					OnResult(VersionError, TransferPump.FormatMessage<string, string, string>("Failed to get the size of upload stream.(", ConnectionException.GetExceptionText(ex), ")", 'P', '['));
					size = 0;
				}
			}
			else
			{
				try
				{
					size = (int)(new FileWrapper(transferState.Handle).Length / 1024L);
				}
				catch (Exception ex)
				{
					OnResult(VersionError, TransferPump.FormatMessage<string, string, string>("Failed to get the size of sending file.(", ConnectionException.GetExceptionText(ex), ")", 'G', 'L'));
					size = 0;
				}
			}
			return size;
		}

		/**
		 * <summary>Fill in the start-file header of the file being sent.</summary>
		 */
		private void PrepareOutgoingHeader() {
			outgoingHeader.ResetFields();
			outgoingHeader.SetVirtualFileName(LastStatus);
			outgoingHeader.ApplyTimestamp(sendFileTime, protocolVersion);
			outgoingHeader.SetOriginator(originator);
			outgoingHeader.SetDestination(destination);
			// Enveloped or compressed data always goes as unstructured, whatever record format is
			// set.
			outgoingHeader.SetFormatIndex(IsEnvelopingActive() || IsCompressionActive() ? 0 : recordFormat);
			outgoingHeader.SetMaxRecordSize(OdetteFtpHelper.GetBufferSize(recordFormat, IsCompressionActive() || IsEnvelopingActive(), maxRecordSize));
			// A SendingFileDateTime value replaces the timestamp applied from sendFileTime.
			if (EncodeStream.GetLength<string>(CommandText, 839, 880) > 0)
			{
				outgoingHeader.ApplyTimestampText(CommandText, protocolVersion);
			}
			// Only version 3 adds the original size, security level, cipher, compression,
			// enveloping, signed-receipt flag and description.
			if (protocolVersion != 3)
			{
				outgoingHeader.SetFileSize(GetFileSizeKb() + 1);
				outgoingHeader.SetRestartPosition(restartPosition);
			}
			else
			{
				outgoingHeader.SetFileSize(GetFileSizeKb() + 1);
				outgoingHeader.SetOriginalSize(GetFileSizeKb() + 1);
				outgoingHeader.SetRestartPosition(restartPosition);
				outgoingHeader.SetSecurityLevel(securityLevel);
				if (IsEnvelopingActive() || IsSignedReceiptActive())
				{
					// The cipher is set only when enveloping or signed receipts are active. Length
					// 0 gives 1 and Length 1 gives 2, and any other Length leaves the value from
					// ResetFields.
					switch (transferState.Length)
					{
						case 0:
							outgoingHeader.SetCipherSelection(1);
							break;
						case 1:
							outgoingHeader.SetCipherSelection(2);
							break;
					}
				}
				else
				{
					outgoingHeader.SetCipherSelection(0);
				}
				outgoingHeader.SetCompression(IsCompressionActive() ? 1 : 0);
				if (IsEnvelopingActive() || IsCompressionActive())
				{
					outgoingHeader.SetEnvelopingFormat(1);
				}
				else
				{
					outgoingHeader.SetEnvelopingFormat(0);
				}
				outgoingHeader.SetSignedFlag(IsSignedReceiptActive() ? "Y" : "N");
				outgoingHeader.SetFileDescription(CurrentName);
			}
		}

		/**
		 * <summary>Check a certificate against the trusted certificate list.</summary>
		 * <param name="cert">The certificate to check.</param>
		 */
		private void CheckCertificate(CertificateRecord cert) {
			// With FailOnUntrustedCert set, an untrusted certificate throws ProcessingError.
			// Otherwise the problem is only reported through OnResult and the certificate is
			// accepted.
			try
			{
				TrustList.ValidateCertificate(cert, trustedCerts);
			}
			catch (Exception ex)
			{
				string message = ConnectionException.GetExceptionText(ex);
				if (transferState.IsDirty)
				{
					throw new ConnectionException(ProcessingError, message);
				}
				OnResult(ProcessingError, message);
			}
		}

		/**
		 * <summary>Sign, compress and encrypt the outgoing data as configured, unless it is routed.</summary>
		 * <param name="input">The data to send.</param>
		 * <returns>StreamWrapper: The data to send.</returns>
		 */
		private StreamWrapper PrepareOutgoingStream(StreamWrapper input) {
			StreamWrapper result;
			// Routed data is passed on exactly as received from the caller.
			if (IsRouted())
			{
				result = input;
			}
			else
			{
				result = ProcessOutgoingFile(input, "", false);
			}
			return result;
		}

		/**
		 * <summary>Sign, compress and encrypt data as configured.</summary>
		 * <param name="input">The data.</param>
		 * <param name="name">The base name of the temporary files.</param>
		 * <param name="cleanUp">Whether to store the result as a processed file instead of returning it.</param>
		 * <returns>StreamWrapper: The processed data, or null when stored.</returns>
		 */
		private StreamWrapper ProcessOutgoingFile(StreamWrapper input, string name, bool cleanUp) {
			// The steps run in a fixed order: sign, then compress, then encrypt. Each step writes
			// a temporary file named from the base path plus .signed, .compressed or .encrypted,
			// reopens it as the next input and deletes the file from the previous step.
			string basePath = "";
			string currentFile = "";
			if (IsEnvelopingActive() || IsCompressionActive())
			{
				// The temporary base path comes from the temp directory and the name. It is set
				// only when enveloping or compression is active, which covers every step below.
				basePath = OdetteFtpHelper.ReadFileViaTempCopy(tempPath, name);
			}
			// Signing needs the Middle certificate and produces detached-free binary S/MIME
			// without headers or a certificate chain.
			if (IsSigningActive())
			{
				if (transferState.Middle == null)
				{
					throw new ConnectionException(CertificateSecurityError, "No certificate was specified.");
				}
				FileWriteStream output = new FileWriteStream(PathAndCryptoSupport.Concat2<string, string>(basePath, ".signed", 888, 863));
				SmimeMessage smime = new SmimeMessage(null, new object());
				smime.SetApplyBase64(false);
				smime.GetConfigValue("IncludeHeaders=false");
				smime.GetConfigValue("IncludeInternalHeaders=false");
				smime.SetIncludeCertChain(false);
				smime.SetSigningId(transferState.Middle);
				smime.SetInputStream(input);
				smime.SetOutputStream(output);
				smime.SignMultipart();
				input.Flush();
				output.Flush();
				if (EncodeStream.GetLength<string>(currentFile, 491, 476) > 0)
				{
					new FileWrapper(currentFile).TryRemove();
				}
				currentFile = PathAndCryptoSupport.Concat2<string, string>(basePath, ".signed", 1002, 973);
				input = new FileReadStream(currentFile);
			}
			// Compression reads the input through CompressingStream in MaxBufferSize chunks and
			// copies it into the .compressed file.
			if (IsCompressionActive())
			{
				StreamWrapper output = new FileWriteStream(PathAndCryptoSupport.Concat2<string, string>(basePath, ".compressed", 120, 95));
				input = new CompressingStream(input, "");
				int count = 0;
				byte[] chunk = new byte[SessionBase.MaxBufferSize];
				while ((count = input.ReadBlock(chunk, 0, chunk.Length)) > 0)
				{
					output.WriteBlock(chunk, 0, count);
				}
				input.Flush();
				output.Flush();
				if (EncodeStream.GetLength<string>(currentFile, 171, 156) > 0)
				{
					new FileWrapper(currentFile).TryRemove();
				}
				currentFile = PathAndCryptoSupport.Concat2<string, string>(basePath, ".compressed", 375, 336);
				input = new FileReadStream(currentFile);
			}
			// Encryption adds every recipient that is set, encryptionCert and Default, and picks
			// 3DES or AESCBC256 from Length.
			if (IsEncryptionActive())
			{
				if (encryptionCert == null && transferState.Default == null)
				{
					throw new ConnectionException(NoCertificateError, "No certificate was specified.");
				}
				FileWriteStream output = new FileWriteStream(PathAndCryptoSupport.Concat2<string, string>(basePath, ".encrypted", 1002, 973));
				SmimeMessage smime = new SmimeMessage(null, new object());
				smime.SetApplyBase64(false);
				smime.GetConfigValue("IncludeHeaders=false");
				smime.GetConfigValue("IncludeInternalHeaders=false");
				smime.SetInputStream(input);
				smime.SetOutputStream(output);
				if (encryptionCert != null)
				{
					SessionHandler.AddToList<ArrayList, object>(smime.GetRecipients(), encryptionCert, 950, 979);
				}
				if (transferState.Default != null)
				{
					SessionHandler.AddToList<ArrayList, object>(smime.GetRecipients(), transferState.Default, 149, 240);
				}
				switch (transferState.Length)
				{
					case 0:
						smime.SetEncryptionAlgorithm("3DES");
						break;
					case 1:
						smime.SetEncryptionAlgorithm("AESCBC256");
						break;
				}
				smime.GenerateKeyParameters();
				input.Flush();
				output.Flush();
				if (EncodeStream.GetLength<string>(currentFile, 649, SessionBase.CodeAborted) > 0)
				{
					new FileWrapper(currentFile).TryRemove();
				}
				currentFile = PathAndCryptoSupport.Concat2<string, string>(basePath, ".encrypted", 261, 290);
				input = new FileReadStream(currentFile);
			}
			// For EncodeFile, the result is copied next to itself under the given name with
			// .processed appended, and its path is stored in ContentType; null is returned.
			if (cleanUp)
			{
				input.Flush();
				FileWrapper processed = new FileWrapper(currentFile);
				processed.TryCopyTo(new FileWrapper(System.IO.Path.Combine(processed.GetDirectory(), name + ".processed")));
				ContentType = processed.GetPathOrFallback();
				input = null;
			}
			else
			{
				// For a send, the last temporary path is remembered so that SendFileData can
				// delete it after the transfer.
				processedFilePath = currentFile;
			}
			return input;
		}

		/**
		 * <summary>Send the data of the current file.</summary>
		 */
		private void SendFileData() {
			outgoingBuffer.ResetCapacity();
			transferState.StartTicks = 0L;
			string fileTime = GetSendFileTime();
			string[] files = new string[1];
			files[0] = transferState.Handle;
			FireStartTransfer(0, files, LastStatus, fileTime, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator());
			// An upload stream set through SetUploadStream takes priority, and the local file is
			// opened only when none is set.
			StreamWrapper input = LocalStream;
			try
			{
				try
				{
					if (input == null)
					{
						input = new FileReadStream(transferState.Handle);
					}
					// The hash for a signed receipt is taken over the processed bytes actually
					// sent, not over the original file.
					if (IsSignedReceiptActive() && !IsRouted())
					{
						outgoingHeader.CreateHasher();
					}
					input = PrepareOutgoingStream(input);
					int credits = 1;
					int read = 0;
					transferState.Count = 0;
					transferState.StartTicks = 0L;
					// The record buffer size follows the format and the processing state. A size
					// of 0 falls back to a 4096-byte read buffer, and it also means no record ends
					// are flagged by size.
					int recordSize = OdetteFtpHelper.GetBufferSize(recordFormat, IsCompressionActive() || IsEnvelopingActive(), maxRecordSize);
					byte[] data = recordSize > 0 ? new byte[recordSize] : new byte[4096];
					int format = IsEnvelopingActive() || IsCompressionActive() ? 0 : recordFormat;
					input = new BufferedReadStream3(input);
					PacketBuffer packet = new PacketBuffer(true);
					// Every data packet body starts with the letter D, so a packet holding only
					// that letter has a payload length of 1.
					packet.WriteText("D");
					while (true)
					{
						read = input.Read(data);
						// A negative count from Read ends the loop.
						if (read < 0)
						{
							break;
						}
						int position = 0;
						int bufferSize = CertificateInfo.GetDataBufferSize();
						transferState.StartTicks = transferState.StartTicks + read;
						while (position < read)
						{
							// Each subrecord holds at most 63 bytes and must fit in what is left
							// of the exchange buffer. With buffer size 200, three 63-byte
							// subrecords bring the payload to 193, and the next gets min(63, 200 -
							// 194) = 6, filling the buffer exactly.
							int count = MathHelper.ComputeMinimum(63, read - position, 845, 843);
							count = MathHelper.ComputeMinimum(count, bufferSize - (packet.PayloadLength() + 1), 269, 267);
							// A record ends with the last subrecord of a read when a record size
							// applies. For unstructured data the flag instead says whether the
							// buffered stream has no more data.
							bool endOfRecord = recordSize != 0 && position + count >= read;
							if (endOfRecord)
							{
								transferState.Count = transferState.Count + 1;
							}
							if (format == 0)
							{
								endOfRecord = !((BufferedReadStream3)input).HasBufferedData();
							}
							packet.WriteByte(BuildSubrecordHeader(endOfRecord, false, count));
							if (IsSignedReceiptActive() && !IsRouted())
							{
								outgoingHeader.HashBytes(EncodingHelper.SliceBytes(data, position, count));
							}
							packet.WriteRange(data, position, count);
							position += count;
							// A full packet is sent under the lock, so it cannot interleave with
							// commands sent by other paths.
							if (packet.PayloadLength() >= bufferSize)
							{
								packet.WriteHeader();
								object lockObject;
								MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncObject, '\u00E6', 207);
								try
								{
									SendPacketBytes(packet.buffer);
								}
								finally
								{
									ResponseWrapper.ReleaseLock<object>(lockObject, '\u02AE', 681);
								}
								int remaining = read - position;
								// Progress excludes the bytes of the current read not yet packed:
								// StartTicks minus what remains.
								FireTransfer(0, LastStatus, fileTime, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), transferState.StartTicks - remaining, SessionBase.emptyBytes);
								// With credit count 3, the first two packets raise the counter to
								// 2 and 3, and the third waits for the partner's next packet,
								// normally a credit, before the counter goes back to 1.
								if (credits == GetCreditCount())
								{
									ProcessPackets();
									credits = 1;
								}
								else
								{
									credits++;
								}
								packet = new PacketBuffer(true);
								packet.WriteText("D");
							}
						}
					}
					// A last packet is sent only if it holds more than the D letter.
					if (packet.PayloadLength() > 1)
					{
						packet.WriteHeader();
						SendPacketBytes(packet.buffer);
						FireTransfer(0, LastStatus, fileTime, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), transferState.StartTicks, SessionBase.emptyBytes);
						if (credits == GetCreditCount())
						{
							ProcessPackets();
							credits = 1;
						}
						else
						{
							credits++;
						}
					}
					WaitRemaining();
				}
				catch (Exception ex)
				{
					// Any failure while reading, processing or sending is raised as one FileError
					// with the original text.
					throw new ConnectionException(FileError, PathAndCryptoSupport.Concat2<string, string>("Error sending files specified: ", ConnectionException.GetExceptionText(ex), 41, 14));
				}
			}
			finally
			{
				// The input is closed and the processed temporary file deleted only when the
				// connection is set to close streams after a transfer. I/O errors here are
				// ignored.
				if (input != null && closeStreamAfterTransfer)
				{
					try
					{
						input.Flush();
						if (((SessionBase)this).AddSignedElementId(processedFilePath) > 0)
						{
							new FileWrapper(processedFilePath).TryRemove();
						}
					}
					catch (IOException)
					{
					}
					input = null;
				}
				if (IsSignedReceiptActive() && !IsRouted())
				{
					outgoingHeader.FinishHash();
				}
			}
			bool[] flags = new bool[1];
			flags[0] = true;
			// The end-transfer event reports the total bytes, StartTicks, and the record text of
			// the header. Only after it does EFID announce the record and byte counts and wait for
			// EFPA or EFNA.
			FireEndTransfer(0, LastStatus, fileTime, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), transferState.StartTicks, outgoingHeader.GetRecordText(), flags);
			SendAndReceive(CmdEfid);
		}

		/**
		 * <summary>Build a subrecord header byte.</summary>
		 * <param name="endOfRecord">The end-of-record flag.</param>
		 * <param name="compressed">The compression flag.</param>
		 * <param name="count">The subrecord length.</param>
		 * <returns>byte: The header byte.</returns>
		 */
		private byte BuildSubrecordHeader(bool endOfRecord, bool compressed, int count) {
			// Bit 7 marks the end of a record, bit 6 compression, and the low six bits hold the
			// length. An ending 37-byte subrecord gives 128 + 37 = 165. Lengths above 63 lose
			// their high bits.
			int header = 0;
			header += endOfRecord ? 128 : 0;
			header += compressed ? 64 : 0;
			header += count & 63;
			return (byte)header;
		}

		/**
		 * <summary>Send a command and handle the answer.</summary>
		 * <param name="command">The command.</param>
		 */
		private void SendAndReceive(int command)
		{
			// Sends the command, then waits for the reply and handles it.
			SendOftpCommand(command, true);
		}

		/**
		 * <summary>Build and send a command.</summary>
		 * <param name="command">The command.</param>
		 * <param name="readBack">Whether to wait for and handle the answer.</param>
		 */
		private void SendOftpCommand(int command, bool readBack)
		{
			// The check runs before anything is built or sent.
			if (command == CmdNerp && protocolVersion < 2)
			{
				throw new ConnectionException(VersionError, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}
			PacketBuffer packet = new PacketBuffer(true);
			try
			{
				switch (command)
				{
					// SSID content comes entirely from CertificateInfo, the local session header.
					case CmdSsid:
						CertificateInfo.WriteRecord(packet);
						break;
					case CmdSfid:
						outgoingHeader.WriteHeaderTo(packet, protocolVersion);
						break;
					case CmdCd:
						packet.WriteText("R");
						break;
					case CmdCdt:
						packet.WriteText("C");
						packet.WriteBoundedString("", 2, "Reserved");
						break;
					// SFPA carries the answer count, 0, in 17 digits in version 3 and in 9 digits
					// otherwise.
					case CmdSfpa:
						if (protocolVersion == 3)
						{
							packet.WriteText("2");
							packet.WriteNumericText(0L, 17, "");
						}
						else
						{
							packet.WriteText("2");
							packet.WriteNumericText(0L, 9, "");
						}
						break;
					// SFNA layout: 3, the reason in KeyName, the retry flag from AllowRetry and,
					// in version 3, a three-digit text length and the text.
					// HandleStartFileNegative parses the same layout.
					case CmdSfna:
						packet.WriteText("3");
						packet.WriteText(transferState.KeyName);
						packet.WriteText(transferState.KeyFlag ? "Y" : "N");
						if (protocolVersion == 3)
						{
							packet.WriteNumericText((long)EncodeStream.GetLength<string>(answerReasonText, 273, 294), 3, "Answer Reason Length");
							packet.WriteText(answerReasonText);
						}
						break;
					case CmdEfna:
						packet.WriteText("5");
						packet.WriteNumericText(99L, 2, "");
						break;
					// EFPA carries the direction-change answer. Answering N moves sessionState
					// back to 2.
					case CmdEfpa:
						packet.WriteText("4");
						packet.WriteText(changeDirection ? "Y" : "N");
						if (!changeDirection)
						{
							sessionState = 2;
						}
						break;
					// EFID carries the record count and byte count, each 17 digits wide in version
					// 3. Otherwise the widths are 9 and 12.
					case CmdEfid:
						if (protocolVersion == 3)
						{
							packet.WriteText("T");
							packet.WriteNumericText((long)transferState.Count, 17, "");
							packet.WriteNumericText(transferState.StartTicks, 17, "Total Sent");
						}
						else
						{
							packet.WriteText("T");
							packet.WriteNumericText((long)transferState.Count, 9, "");
							packet.WriteNumericText(transferState.StartTicks, 12, "Total Sent");
						}
						break;
					case CmdRtr:
						packet.WriteText("P");
						break;
					// The ESID reply is reset after writing, so a reason set for one ESID, such as
					// 10 in HandleSsid, is not sent again.
					case CmdEsid:
						transferState.Info.WriteEsid(packet, protocolVersion);
						transferState.Info.Reset();
						break;
					// The end response is signed with the Tail certificate only when signed
					// receipts are active. Routing is passed along so the receipt writer can tell
					// routed files apart.
					case CmdEerp:
						outgoingReceipt.WriteVirtualFile(packet, protocolVersion, IsSignedReceiptActive() ? transferState.Tail : null, syncObject, IsRouted());
						break;
					case CmdNerp:
						outgoingReceipt.WriteResponse(packet, protocolVersion, IsSignedReceiptActive() ? transferState.Tail : null, syncObject, IsRouted());
						break;
					case CmdSecd:
						packet.WriteText("J");
						break;
				}
				packet.WriteHeader();
				SendRawAll(packet.buffer, 1);
				LogPacket(0, packet.buffer);
			}
			catch (Exception ex)
			{
				// Any error while building or sending the packet becomes PacketBuildError. Errors
				// from the readBack handling below keep their own codes.
				throw new ConnectionException(PacketBuildError, PathAndCryptoSupport.Concat2<string, string>("Error building packet to send: ", ConnectionException.GetExceptionText(ex), 142, 169));
			}
			if (readBack)
			{
				ProcessPackets();
				HandlePacket();
			}
		}

		/**
		 * <summary>Close the connection, ending SSL first when used.</summary>
		 */
		private void CloseSession() {
			// SSL negotiation is cancelled first when SSL is in use, then the connection is
			// dropped.
			if (GetUseSsl())
			{
				CancelNegotiation();
			}
			Disconnect();
		}

		/**
		 * <summary>Handle the partner's start-session command.</summary>
		 */
		private void HandleSsid() {
			// With EnforceProtocolVersion set, a version other than ours is answered with an ESID
			// carrying reason 10 before the session fails. Without it, the partner's version is
			// adopted.
			remoteSessionHeader.ParseRecord(transferState.Buffer, 0);
			if (remoteSessionHeader.GetPacketType() != GetProtocolVersion() && transferState.IsBusy)
			{
				transferState.Info.SetEsidCode(10);
				SendOftpCommand(CmdEsid, false);
				throw new ConnectionException(ProtocolError, "Server does not support current OFTP version.");
			}
			SetProtocolVersion(remoteSessionHeader.GetPacketType());
			// The partner must present the SSID code in RemoteSsid and the password in
			// RemotePassword, compared through TextHelper2.Contains2.
			if (!TextHelper2.Contains2<string, string>(remoteSessionHeader.GetRemoteSsid(), transferState.FileLabel, 310, 257))
			{
				throw new ConnectionException(InvalidSsidError, "Server supplied an invalid SSID code.");
			}
			if (!TextHelper2.Contains2<string, string>(remoteSessionHeader.GetRemotePassword(), remotePassword, 564, 515))
			{
				throw new ConnectionException(InvalidPasswordError, "Server supplied an invalid password.");
			}
			// The credit count may only shrink. Local 7 with partner 5 becomes 5, while local 5
			// with partner 7 throws ProtocolError.
			if (GetCreditCount() < remoteSessionHeader.GetCreditCount())
			{
				throw new ConnectionException(ProtocolError, "OFTP protocol error.");
			}
			SetCreditCount(remoteSessionHeader.GetCreditCount());
			// The exchange buffer size takes the smaller of the two sides, which bounds the data
			// packets SendFileData builds.
			if (remoteSessionHeader.GetDataBufferSize() < CertificateInfo.GetDataBufferSize())
			{
				CertificateInfo.SetDataBufferSize(remoteSessionHeader.GetDataBufferSize());
			}
			// In version 3 both sides must agree on secure authentication. The error text says
			// which side lacks it.
			if (protocolVersion == 3 && GetSecureAuthentication() != remoteSessionHeader.IsConfirmed())
			{
				if (IsSecureAuthenticationActive())
				{
					throw new ConnectionException(ProtocolError, "Server does not support secure authorization.");
				}
				throw new ConnectionException(ProtocolError, "Server requires secure authorization.");
			}
		}

		/**
		 * <summary>Answer the partner's authentication challenge.</summary>
		 */
		private void HandleAuthenticationChallenge() {
			// The challenge length comes from the two big-endian bytes after the command letter,
			// and the challenge starts at byte 3.
			int length = PacketBuffer.ToInt16Big(transferState.Buffer[1], transferState.Buffer[2]);
			byte[] challenge = EncodingHelper.SliceBytes(transferState.Buffer, 3, length);
			SmimeMessage smime = new SmimeMessage(null, syncObject);
			try
			{
				smime.SetContent(challenge);
				smime.SetSigningId(localCertificate);
				smime.SetRecipient(authenticationCert);
				smime.GetConfigValue("parseInternalHeaders=false");
				smime.GetSigningCertificate();
			}
			catch (Exception ex)
			{
				throw new ConnectionException(ProtocolError, PathAndCryptoSupport.Concat2<string, string>("Authentication failed: ", ConnectionException.GetExceptionText(ex), 354, 325));
			}
			// The processed content goes back in a packet starting with S, and the partner's next
			// packet is handled directly.
			PacketBuffer packet = new PacketBuffer(true);
			packet.WriteText("S");
			packet.WriteBytes(smime.GetContent());
			packet.WriteHeader();
			SendPacketBytes(packet.buffer);
			ProcessPackets();
			HandlePacket();
		}

		/**
		 * <summary>Handle the partner's start-file command.</summary>
		 */
		private void HandleStartFile() {
			// The SFNA reason and text are cleared first, so a rejection below never carries
			// values from an earlier file.
			transferState.Options.ParseHeader(transferState.Buffer, 0, protocolVersion);
			transferState.KeyName = "";
			answerReasonText = "";
			// A session that announced it cannot receive rejects every file with reason 14 and
			// closes the receive wait.
			if (!CertificateInfo.IsReceiveCapable())
			{
				transferState.KeyName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", 14, 217, 212);
				answerReasonText = "The client cannot receive files (SSIDSR=S).";
				SendOftpCommand(CmdSfna, true);
				transferState.IsOpen = false;
			}
			else
			{
				// With AcceptAnySFIDCode, the codes from the file are swapped into the local
				// originator and destination, so later replies are addressed back to the sender.
				if (acceptAnySfidCode)
				{
					originator = transferState.Options.GetDestination();
					destination = transferState.Options.GetOriginator();
				}
				else
				{
					// The file's destination must match our originator or our SSID code. Otherwise
					// the file is rejected, the session ends and InvalidClientSfidError is thrown.
					if (!(TextHelper2.Contains2<string, string>(originator, transferState.Options.GetDestination(), 239, 216) || TextHelper2.Contains2<string, string>(CertificateInfo.GetRemoteSsid(), transferState.Options.GetDestination(), 704, 759)))
					{
						transferState.KeyName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("0", 2, 298, 295);
						answerReasonText = "Unexpected destination.";
						SendOftpCommand(CmdSfna, true);
						EndSession();
						throw new ConnectionException(InvalidClientSfidError, "Server returned an invalid client SFID code.");
					}
					if (!TextHelper2.Contains2<string, string>(destination, transferState.Options.GetOriginator(), 964, 1011))
					{
						throw new ConnectionException(InvalidSfidError, "Server supplied an invalid SFID code.");
					}
				}
				// The sender's record format, size and counts replace the local settings for the
				// rest of this transfer. Fixed and V formats restart the record count.
				recordFormat = transferState.Options.GetFormatIndex();
				if (recordFormat == FormatFixed || recordFormat == FlagCompressed)
				{
					transferState.Count = 0;
				}
				maxRecordSize = transferState.Options.GetMaxRecordSize();
				// In version 3 the file's security level, compression, signed-receipt flag and
				// description also replace the local settings, so DecodeReceivedFile and the hash
				// follow what the sender used.
				if (protocolVersion == 3)
				{
					restartPosition = transferState.Options.GetRestartPosition();
					securityLevel = transferState.Options.GetSecurityLevel();
					useCompression = transferState.Options.GetCompression() == 1;
					signedReceipt = EncodingHelper.EqualsIgnoreCaseText(transferState.Options.GetSignedFlag(), "Y");
					CurrentName = transferState.Options.GetFileDescription();
				}
				else
				{
					restartPosition = transferState.Options.GetRestartPosition();
				}
				// The local name is the receive directory followed by the expanded name template.
				// With no receive directory the name is empty, and the data is only reported
				// through events.
				string receivedName = EncodeStream.GetLength<string>(transferState.Title, 1023, 968) > 0 ? PathAndCryptoSupport.Concat2<string, string>(transferState.Title, transferState.Options.ExpandTokens(transferState.FileWorkbook), 470, 497) : "";
				// A name that resolves outside the receive directory is rejected with reason 1.
				// For example, receive directory "in\\" with an expanded name of "..\\x" ends
				// outside it.
				if (receivedName.Length > 0 && !IsInsideDirectory(transferState.Title, receivedName))
				{
					transferState.KeyName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("0", 1, 298, 295);
					answerReasonText = "Invalid file name.";
					SendOftpCommand(CmdSfna, true);
					transferState.IsOpen = false;
					return;
				}
				transferState.Names[0] = receivedName;
				if (IsSignedReceiptActive() && !IsRouted())
				{
					transferState.Options.CreateHasher();
				}
				FireStartTransfer(1, transferState.Names, transferState.Options.GetVirtualFileName(), transferState.Options.ResolveFileTime(transferState.Name), transferState.Options.GetDestination(), transferState.Options.GetOriginator());
				// Credits restart for each file, so HandleDataBuffer counts data packets from
				// zero.
				dataPacketCount = 0;
				SendOftpCommand(CmdSfpa, false);
			}
		}

		/**
		 * <summary>Check whether a path lies inside a directory.</summary>
		 * <param name="directory">The directory.</param>
		 * <param name="path">The path to check.</param>
		 * <returns>bool: True when the path lies inside the directory.</returns>
		 **/
		private static bool IsInsideDirectory(string directory, string path)
		{
			// The full base path always ends in a separator, so "C:\\in" does not accept
			// "C:\\inbox\\f". The comparison ignores case, and any path error means the path is
			// not inside.
			try
			{
				string basePath = System.IO.Path.GetFullPath(directory);
				if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
				{
					basePath += System.IO.Path.DirectorySeparatorChar;
				}
				return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/**
		 * <summary>Handle the partner's start-file positive answer.</summary>
		 **/
		private void HandleStartFilePositive() {
			EncodingHelper.DecodePlatformRange(transferState.Buffer, 1, transferState.Buffer.Length - 2);
		}

		/**
		 * <summary>Handle the partner's start-file negative answer.</summary>
		 **/
		private void HandleStartFileNegative() {
			// Reads the same layout SendOftpCommand writes for SFNA: a two-digit reason at byte 1,
			// a retry flag at byte 3 and, in version 3, a three-digit text length at byte 4 with
			// the text from byte 7. Every path ends in a throw.
			int reason = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 1, 2), CmdSfna, 98);
			string retry = EncodingHelper.DecodePlatformRange(transferState.Buffer, 3, 1);
			// A retry flag of y, in either case, is kept in FileFlag, readable as the Retry
			// setting.
			if (EncodingHelper.EqualsIgnoreCaseText(retry, "y"))
			{
				transferState.FileFlag = true;
			}
			if (protocolVersion == 3)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 4, 3), 544, 625);
				if (length > 0)
				{
					string text = length > 0 ? EncodingHelper.DecodePlatformRange(transferState.Buffer, 7, length) : "";
					throw new ConnectionException(ProtocolError, Asn1BitString.JoinValues<object, object, object>(reason, ": ", text, CmdSfna, CmdAurp));
				}
			}
			string message = OdetteFtpHelper.GetFileErrorText(reason);
			// Reason 13 gets its own message about an existing file and the overwrite setting.
			if (reason == 13)
			{
				message = "File exists and overwrite is set to false.";
			}
			throw new ConnectionException(ProtocolError, message);
		}

		/**
		 * <summary>Handle the partner's end-file positive answer.</summary>
		 **/
		private void HandleEndFilePositive() {
			// Sends CD when the partner asks for a direction change with Y, or always when
			// SendCDAfterEFPA is set.
			string answer = EncodingHelper.DecodePlatformRange(transferState.Buffer, 1, 1);
			if (TextHelper2.Contains2<string, string>(answer, "Y", 567, 512) || transferState.IsReady)
			{
				SendAndReceive(CmdCd);
			}
		}

		/**
		 * <summary>Handle an end-to-end response and verify its signature.</summary>
		 **/
		private void HandleEndToEndResponse() {
			// The response's destination and originator become our originator and destination, so
			// the next file goes back to the sender of this response.
			CredentialStore.ParseVirtualFile(transferState.Buffer, 0, protocolVersion);
			StringToString(CredentialStore.GetDestination());
			SetDestination(CredentialStore.GetOriginator());
			string[] hashes = new string[1];
			hashes[0] = CredentialStore.GetPayloadText();
			// The event is raised before the hash check, so the host sees the response even when
			// verification then fails.
			FireEndResponse(CredentialStore.GetVirtualFileName(), CredentialStore.BuildFileLabel(transferState.Name), CredentialStore.GetFileId(), CredentialStore.GetDestination(), CredentialStore.GetOriginator(), CredentialStore.GetCreator(), CredentialStore.GetReasonCode(), CredentialStore.GetReasonText(), hashes, CredentialStore.GetSecondaryText(), 0);
			byte[] hash = EncodingHelper.DecodeBase64ToBytes(hashes[0]);
			byte[] signature = CredentialStore.GetSecondaryPayload();
			// A hash is checked only for non-routed files. It must equal
			// CredentialStore.GetPayloadBytes() or HashMismatchError is thrown, and the signature
			// is then processed against receiptVerificationCert.
			if (hash.Length > 0 && !IsRouted())
			{
				if (!ByteBuffer5.ContentEquals(hash, CredentialStore.GetPayloadBytes()))
				{
					throw new ConnectionException(HashMismatchError, "Received hash did not match original hash.");
				}
				SmimeMessage smime = new SmimeMessage(null, syncObject);
				smime.SetApplyBase64(false);
				smime.SetContent(signature);
				smime.SetVerifiedSigner(receiptVerificationCert);
				smime.GetConfigValue("parseInternalHeaders=false");
				smime.GetSignatureAlgorithm();
			}
		}

		/**
		 * <summary>Handle a negative end response and verify its signature.</summary>
		 */
		private void HandleNegativeEndResponse() {
			// Handled like an EERP, but parsed with the long format, and the reason text is then
			// also reported through OnResult for non-routed files.
			CredentialStore.ParseLongFormat(transferState.Buffer, 0, protocolVersion);
			StringToString(CredentialStore.GetDestination());
			SetDestination(CredentialStore.GetOriginator());
			string[] hashes = new string[1];
			hashes[0] = CredentialStore.GetPayloadText();
			FireEndResponse(CredentialStore.GetVirtualFileName(), CredentialStore.BuildFileLabel(transferState.Name), CredentialStore.GetFileId(), CredentialStore.GetDestination(), CredentialStore.GetOriginator(), CredentialStore.GetCreator(), CredentialStore.GetReasonCode(), CredentialStore.GetReasonText(), hashes, CredentialStore.GetSecondaryText(), 0);
			byte[] hash = EncodingHelper.DecodeBase64ToBytes(hashes[0]);
			byte[] signature = CredentialStore.GetSecondaryPayload();
			if (hash.Length > 0 && !IsRouted())
			{
				if (!ByteBuffer5.ContentEquals(hash, CredentialStore.GetPayloadBytes()))
				{
					throw new ConnectionException(HashMismatchError, "Received hash did not match original hash.");
				}
				SmimeMessage smime = new SmimeMessage(null, syncObject);
				smime.SetApplyBase64(false);
				smime.SetContent(signature);
				smime.SetVerifiedSigner(receiptVerificationCert);
				smime.GetConfigValue("parseInternalHeaders=false");
				smime.GetSignatureAlgorithm();
			}
			if (!IsRouted())
			{
				string reasonText = OdetteFtpHelper.GetSessionAbortText(CredentialStore.GetReasonCode());
				OnResult(ProtocolError, reasonText);
			}
		}

		/**
		 * <summary>Handle the partner's end-session command.</summary>
		 **/
		private void HandleEndSession()
		{
			// The reason is the two digits after the command letter. Any reason not listed leaves
			// the message empty.
			int reason = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 1, 2), 213, 132);
			string message = "";
			switch (reason)
			{
				case 1:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Command not recognized.", 25, 62);
					break;
				case 2:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Protocol violation.", 365, 330);
					break;
				case 3:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Invalid client SSID code.", 790, 817);
					break;
				case 4:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Invalid client password.", 106, 77);
					break;
				case 5:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Local site emergency close down.", 504, 479);
					break;
				case 6:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Command contained invalid data.", SessionBase.CodeRecordError, 264);
					break;
				case 7:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Exchange Buffer size error.", 762, 733);
					break;
				case 8:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Resources not available.", 167, 128);
					break;
				case 9:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Timeout.", 594, 629);
					break;
				case 10:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Mode or capabilities incompatible.", 782, 809);
					break;
				case 11:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Invalid challenge response.", 110, CmdSsrm);
					break;
				case 12:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Secure authentication requirements incompatible", 790, 817);
					break;
				case 99:
					message = PathAndCryptoSupport.Concat2<string, string>(message, "Unspecified OFTP protocol error.", 279, 304);
					break;
			}
			// In version 3 a three-digit length at byte 3 gives the detail text from byte 6. For
			// example, reason 9 with detail "no data" gives "Timeout. (no data)".
			if (protocolVersion == 3 && transferState.Buffer.Length > 6)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 3, 3), 825, 872);
				string detail = EncodingHelper.DecodePlatformRange(transferState.Buffer, 6, length);
				if (EncodeStream.GetLength<string>(detail, 962, 1013) > 0)
				{
					message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(message, " (", detail, ")", '\u03F5', 977);
				}
			}
			// Reasons 3 and 4 map to the client SSID and password errors, reason 9 to code 201,
			// and every other listed reason to ProtocolError.
			switch (reason)
			{
				case 1:
					throw new ConnectionException(ProtocolError, message);
				case 2:
					throw new ConnectionException(ProtocolError, message);
				case 3:
					throw new ConnectionException(InvalidClientSsidError, message);
				case 4:
					throw new ConnectionException(InvalidClientPasswordError, message);
				case 5:
					throw new ConnectionException(ProtocolError, message);
				case 6:
					throw new ConnectionException(ProtocolError, message);
				case 7:
					throw new ConnectionException(ProtocolError, message);
				case 8:
					throw new ConnectionException(ProtocolError, message);
				case 9:
					throw new ConnectionException(201, message);
				case 10:
					throw new ConnectionException(ProtocolError, message);
				case 11:
					throw new ConnectionException(ProtocolError, message);
				case 12:
					throw new ConnectionException(ProtocolError, message);
				case 99:
					throw new ConnectionException(ProtocolError, message);
				// An unlisted reason, such as 0, only closes the receive wait instead of throwing.
				default:
					transferState.IsOpen = false;
					return;
			}
		}

		/**
		 * <summary>Handle the partner's end-file negative answer.</summary>
		 **/
		private void HandleEndFileNegative() {
			int reason = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 1, 2), 763, 682);
			// The message is built as "[EFNA:" plus the reason plus "] " and the extended file
			// error text. The version 3 detail follows in parentheses.
			string message = Asn1BitString.JoinValues<object, object, object>("[EFNA:", reason, "] ", 802, 834);
			message = PathAndCryptoSupport.Concat2<string, string>(message, OdetteFtpHelper.GetExtendedFileErrorText(reason), 669, 698);
			if (protocolVersion == 3 && transferState.Buffer.Length > 6)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(transferState.Buffer, 3, 3), 794, 843);
				string detail = EncodingHelper.DecodePlatformRange(transferState.Buffer, 6, length);
				if (EncodeStream.GetLength<string>(detail, 530, 549) > 0)
				{
					message = message + " (" + detail + ")";
				}
			}
			// The receive wait is closed before throwing, so the receive loops can stop.
			transferState.IsOpen = false;
			throw new ConnectionException(ProtocolError, message);
		}

		/**
		 * <summary>Get the subrecord length from a subrecord header.</summary>
		 * <param name="header">The header; the first byte is used.</param>
		 * <returns>int: The subrecord length.</returns>
		 **/
		private static int GetSubrecordCount(byte[] header)
		{
			// Keeps the low six bits, so header 165 gives 37.
			short value = (short)(header[0] & 255);
			return (byte)(value & 63);
		}

		/**
		 * <summary>Write the subrecords of a received data buffer and send a credit when needed.</summary>
		 **/
		private void HandleDataBuffer()
		{
			// The overwrite check runs only while no file is open, that is, before the first data
			// of a file is written.
			if (receiveFile == null)
			{
				if (!transferState.IsClosed && EncodeStream.GetLength<string>(transferState.Names[0], 485, 466) > 0 && new FileWrapper(transferState.Names[0]).Exists())
				{
					throw new ConnectionException(LocalFileExistsError, "Local file exists and overwrite is set to false.");
				}
			}
			dataPacketCount++;
			// Subrecords start after the D letter. Each header byte gives the length of the data
			// that follows, and the position moves past both.
			int position = 1;
			while (position < transferState.Buffer.Length)
			{
				int count = GetSubrecordCount(EncodingHelper.SliceBytes(transferState.Buffer, position, 1));
				position++;
				if (IsSignedReceiptActive() && !IsRouted())
				{
					transferState.Options.HashBytes(EncodingHelper.SliceBytes(transferState.Buffer, position, count));
				}
				WriteReceivedData(transferState.Buffer, position, count);
				position += count;
				// Records are counted per subrecord for fixed and V formats, but only when the
				// data is not enveloped or compressed.
				if (!IsEnvelopingActive() && !IsCompressionActive() && (recordFormat == FormatFixed || recordFormat == FlagCompressed))
				{
					transferState.Count = transferState.Count + 1;
				}
			}
			// After as many data packets as there are credits, a credit packet (C with two
			// reserved characters) is sent and the count restarts. With 7 credits this happens
			// after every seventh packet.
			if (dataPacketCount >= GetCreditCount())
			{
				try
				{
					PacketBuffer packet = new PacketBuffer(true);
					packet.WriteText("C");
					packet.WriteBoundedString("", 2, "Reserved");
					packet.WriteHeader();
					SendPacketBytes(packet.buffer);
					dataPacketCount = 0;
				}
				catch (Exception ex)
				{
					throw new ConnectionException(PacketBuildError, PathAndCryptoSupport.Concat2<string, string>("Error sending packet: ", ConnectionException.GetExceptionText(ex), 675, 644));
				}
			}
		}

		/**
		 * <summary>Complete a received file.</summary>
		 **/
		private void HandleEndFile() {
			// The hash is finished before the file is closed, because all data has already passed
			// through HandleDataBuffer.
			if (IsSignedReceiptActive() && !IsRouted())
			{
				transferState.Options.FinishHash();
			}
			try
			{
				if (receiveFile != null)
				{
					receiveFile.Flush();
				}
				receiveFile = null;
				// Path is set only when the data went to a temporary file for enveloped or
				// compressed content. It is then decoded into the final name.
				if (EncodeStream.GetLength<string>(transferState.Path, 252, 203) > 0)
				{
					DecodeReceivedFile(transferState.Names[0], transferState.Path);
				}
			}
			catch (Exception ex)
			{
				OnResult(FileError, PathAndCryptoSupport.Concat2<string, string>("Error closing file: ", ConnectionException.GetExceptionText(ex), 298, 269));
				throw new ConnectionException(FileError, PathAndCryptoSupport.Concat2<string, string>("Error closing file: ", ConnectionException.GetExceptionText(ex), 848, 887));
			}
			// The end-transfer callback may change flags[0], and that value becomes the EFPA
			// answer.
			changeDirection = true;
			bool[] flags = new bool[1];
			flags[0] = changeDirection;
			FireEndTransfer(1, transferState.Options.GetVirtualFileName(), transferState.Options.ResolveFileTime(transferState.Name), transferState.Options.GetDestination(), transferState.Options.GetOriginator(), transferState.EndTicks, transferState.Options.GetRecordText(), flags);
			changeDirection = flags[0];
			// A file with a marker, whose destination matches our SSID code, is also reported
			// through SendStringWithCode.
			if (transferState.Options.HasMarker() && TextHelper2.Contains2<string, string>(transferState.Options.GetDestination(), CertificateInfo.GetRemoteSsid(), 231, 208))
			{
				SendStringWithCode(transferState.Names[0], transferState.Options.GetMarkerIndex());
			}
			// Marks a completed file for the receive loops, then closes the wait so they send
			// EFPA.
			IsCompressed = true;
			transferState.IsOpen = false;
			NetworkHelper.ReleaseObject(syncObject);
		}

		/**
		 * <summary>Decrypt, decompress and verify a received file as configured.</summary>
		 * <param name="fileName">The final file name.</param>
		 * <param name="sourceFile">The received file.</param>
		 * <returns>string: The final file name.</returns>
		 */
		private string DecodeReceivedFile(string fileName, string sourceFile) {
			// The steps undo the sender's in reverse order: the encryption step, then
			// decompression, then signature verification. Each writes a temporary file, deletes
			// its input and passes its output on. A failure stops the later steps.
			StreamWrapper input = null;
			StreamWrapper output = null;
			bool failed = false;
			string decryptedFile = "";
			string decompressedFile = "";
			string verifiedFile = "";
			try
			{
				// The first step runs SmimeMessage.EncryptToFile from the received file into a
				// .decrypted temporary file, with the Head certificate and authenticationCert.
				if (IsEncryptionActive())
				{
					try
					{
						try
						{
							decryptedFile = OdetteFtpHelper.ReadFileViaTempCopy(tempPath, PathAndCryptoSupport.Concat2<string, string>(fileName, ".decrypted", 376, 351));
							SmimeMessage smime = new SmimeMessage(null, new object());
							smime.SetSigningId(transferState.Head);
							smime.SetRecipient(authenticationCert);
							smime.GetConfigValue("parseInternalHeaders=false");
							smime.EncryptToFile(sourceFile, decryptedFile);
							new FileWrapper(sourceFile).TryRemove();
							sourceFile = decryptedFile;
						}
						catch (Exception ex)
						{
							// The reason code is stored on outgoingReceipt; ExecuteCommand sends a
							// NERP instead of an EERP whenever that code is not 0. Steps two and
							// three use 32 and 31.
							outgoingReceipt.SetReasonCode(33);
							object[] parts = new object[6];
							parts[0] = 33;
							parts[1] = ":";
							parts[2] = OdetteFtpHelper.GetSessionAbortText(33);
							parts[3] = " (";
							parts[4] = ConnectionException.GetExceptionText(ex);
							parts[5] = ")";
							OnResult(ProtocolError, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 592, '\u0213'));
							failed = true;
						}
					}
					finally
					{
						// The temporary output is deleted unless it became the new source, which
						// is the case only after success.
						if (!TextHelper2.Contains2<string, string>(sourceFile, decryptedFile, 898, 949))
						{
							OdetteFtpHelper.TryDeleteFile(decryptedFile);
						}
					}
				}
				if (!failed && IsCompressionActive())
				{
					try
					{
						try
						{
							decompressedFile = OdetteFtpHelper.ReadFileViaTempCopy(tempPath, PathAndCryptoSupport.Concat2<string, string>(fileName, ".decompressed", 628, 595));
							input = new FileReadStream(sourceFile);
							output = new FileWriteStream(decompressedFile);
							SmimeReader reader = new SmimeReader((IFileErrorSink)null, syncObject, output, true);
							reader.SetMasterThread(IsMasterThread());
							reader.SetEnvelopeFlag(false);
							reader.SetCloseStream(false);
							reader.SetProcessingEnabled(false);
							// Decompression reads the file as S/MIME compressed data, giving this
							// header text instead of headers from the file.
							reader.ProcessHeaders("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);
							input.Flush();
							input = null;
							output.Flush();
							output = null;
							new FileWrapper(sourceFile).TryRemove();
							sourceFile = decompressedFile;
						}
						catch (Exception ex)
						{
							outgoingReceipt.SetReasonCode(32);
							object[] parts = new object[6];
							parts[0] = 32;
							parts[1] = ":";
							parts[2] = OdetteFtpHelper.GetSessionAbortText(32);
							parts[3] = " (";
							parts[4] = ConnectionException.GetExceptionText(ex);
							parts[5] = ")";
							OnResult(ProtocolError, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 533, '\u0256'));
							failed = true;
						}
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Flush();
								input = null;
							}
							catch (IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Flush();
								output = null;
							}
							catch (IOException)
							{
							}
						}
						if (!TextHelper2.Contains2<string, string>(sourceFile, decompressedFile, 718, 761))
						{
							OdetteFtpHelper.TryDeleteFile(decompressedFile);
						}
					}
				}
				if (!failed && IsSigningActive())
				{
					try
					{
						try
						{
							verifiedFile = OdetteFtpHelper.ReadFileViaTempCopy(tempPath, PathAndCryptoSupport.Concat2<string, string>(fileName, ".verified", 629, 594));
							input = new FileReadStream(sourceFile);
							output = new FileWriteStream(verifiedFile);
							SmimeMessage smime = new SmimeMessage(null, new object());
							// Both verification certificates are offered to SmimeMessage as extra
							// certificates when set.
							if (secondaryVerificationCert != null)
							{
								SessionHandler.AddToList<ArrayList, object>(smime.GetExtraCertificates(), secondaryVerificationCert, 242, 151);
							}
							if (verificationCert != null)
							{
								SessionHandler.AddToList<ArrayList, object>(smime.GetExtraCertificates(), verificationCert, 889, 796);
							}
							smime.SetInputStream(input);
							smime.SetOutputStream(output);
							smime.GetConfigValue("parseInternalHeaders=false");
							smime.GetSignatureAlgorithm();
							input.Flush();
							input = null;
							output.Flush();
							output = null;
							new FileWrapper(sourceFile).TryRemove();
							sourceFile = verifiedFile;
						}
						catch (Exception ex)
						{
							outgoingReceipt.SetReasonCode(31);
							object[] parts = new object[6];
							parts[0] = 31;
							parts[1] = ":";
							parts[2] = OdetteFtpHelper.GetSessionAbortText(31);
							parts[3] = " (";
							parts[4] = ConnectionException.GetExceptionText(ex);
							parts[5] = ")";
							OnResult(ProtocolError, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 977, '\u0392'));
							failed = true;
						}
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Flush();
								input = null;
							}
							catch (IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Flush();
								output = null;
							}
							catch (IOException)
							{
							}
						}
						if (!TextHelper2.Contains2<string, string>(sourceFile, verifiedFile, 958, 905))
						{
							OdetteFtpHelper.TryDeleteFile(verifiedFile);
						}
					}
				}
				// The final move happens only for processed content. After a failure, the
				// intermediate file is deleted only when DeleteOnError is set. On success, an
				// existing target is deleted first when overwrite is set.
				if (IsEnvelopingActive() || IsCompressionActive())
				{
					if (failed)
					{
						if (IsChunked)
						{
							new FileWrapper(sourceFile).TryRemove();
						}
					}
					else
					{
						if (transferState.IsClosed)
						{
							new FileWrapper(fileName).TryRemove();
						}
						if (!MoveFile(sourceFile, fileName))
						{
							string[] parts = new string[5];
							parts[0] = "Error processing file: Failed to move the result file from '";
							parts[1] = sourceFile;
							parts[2] = "' to '";
							parts[3] = fileName;
							parts[4] = "'.";
							OnResult(FileError, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 806, 793));
							parts = new string[5];
							parts[0] = "Error processing file: Failed to move the result file from '";
							parts[1] = sourceFile;
							parts[2] = "' to '";
							parts[3] = fileName;
							parts[4] = "'.";
							throw new ConnectionException(FileError, string.Concat(parts));
						}
					}
				}
			}
			catch (Exception ex)
			{
				OnResult(FileError, "Error processing file: " + ConnectionException.GetExceptionText(ex));
				throw new ConnectionException(FileError, "Error processing file: " + ConnectionException.GetExceptionText(ex));
			}
			return fileName;
		}

		/**
		 * <summary>Write received data to the local file, opening it first when needed.</summary>
		 * <param name="data">The data.</param>
		 * <param name="offset">The position to start copying from.</param>
		 * <param name="count">The number of bytes.</param>
		 */
		private void WriteReceivedData(byte[] data, int offset, int count) {
			try
			{
				// The file opens lazily on the first data. With no local name, nothing is written,
				// but bytes are still counted and reported.
				if (receiveFile == null && EncodeStream.GetLength<string>(transferState.Names[0], 862, 873) > 0)
				{
					transferState.EndTicks = 0L;
					string target = transferState.Names[0];
					// Enveloped or compressed content goes to a .tmp file in the temp directory
					// first, and Path records it for HandleEndFile.
					if ((IsEnvelopingActive() || IsCompressionActive()) && !IsRouted())
					{
						target = OdetteFtpHelper.ReadFileViaTempCopy(tempPath, PathAndCryptoSupport.Concat2<string, string>(target, ".tmp", 571, 540));
						transferState.Path = target;
					}
					else
					{
						transferState.Path = "";
					}
					receiveFile = new FileWriteStream(target);
				}
				transferState.EndTicks = transferState.EndTicks + count;
				// Each progress event carries the running byte count and a copy of just the bytes
				// of this subrecord.
				FireTransfer(1, transferState.Options.GetVirtualFileName(), transferState.Options.ResolveFileTime(transferState.Name), transferState.Options.GetDestination(), transferState.Options.GetOriginator(), transferState.EndTicks, EncodingHelper.SliceBytes(data, offset, count));
				if (receiveFile != null)
				{
					receiveFile.WriteBlock(data, offset, count);
				}
			}
			catch (Exception ex)
			{
				OnResult(FileError, PathAndCryptoSupport.Concat2<string, string>("Error writing data to file: ", ConnectionException.GetExceptionText(ex), 396, 427));
				throw new ConnectionException(FileError, string.Concat("Error writing data to file: ", ConnectionException.GetExceptionText(ex)));
			}
		}

		/**
		 * <summary>Handle incoming data: first the packet header, then the packet body.</summary>
		 * <param name="data">The data received.</param>
		 * <param name="isLast">Whether this is the last block.</param>
		 */
		public override void OnDataReceived(byte[] data, bool isLast)
		{
			try
			{
				// Works as a two-step reader. SetImportance is always given the number of bytes
				// still expected for the current header or body.
				switch (readState)
				{
					case 0:
						UtilityHelpers.CopyArray(data, 0, transferState.Payload, readOffset, data.Length);
						readOffset += data.Length;
						if (readOffset < transferState.Payload.Length)
						{
							SetImportance(transferState.Payload.Length - readOffset);
						}
						else
						{
							readState = 1;
							// The length is read big-endian from the header by ReadBigEndianInt(…,
							// 1, 3) and includes the four header bytes, so a stated 100 leaves a
							// 96-byte body.
							int length = EncodingHelper.ReadBigEndianInt(transferState.Payload, 1, 3);
							transferState.Buffer = new byte[length - readOffset];
							SetImportance(length - readOffset);
							transferState.Offset = 0;
						}
						break;
					case 1:
					{
						UtilityHelpers.CopyArray(data, 0, transferState.Buffer, transferState.Offset, data.Length);
						transferState.Offset = transferState.Offset + data.Length;
						if (transferState.Offset < transferState.Buffer.Length)
						{
							SetImportance(transferState.Buffer.Length - transferState.Offset);
						}
						else
						{
							// Data packets are written before logging. The reader is then set back
							// to expect a header, so the next packet starts cleanly.
							if (transferState.Buffer[0] == CmdData)
							{
								HandleDataBuffer();
							}
							SetImportance(4);
							readState = 0;
							LogPacket(1, transferState.Buffer);
							// EFID finishes the received file from here, before waiting callers
							// are released.
							if (transferState.Buffer[0] == CmdEfid)
							{
								HandleEndFile();
							}
							readOffset = 0;
							// Clearing the flag releases ProcessPackets for every complete packet,
							// data packets included.
							waitingForResponse = false;
							// During a transfer, an ESID is handled here because no caller may be
							// waiting to handle it through HandlePacket.
							if (inTransfer && transferState.Buffer[0] == CmdEsid)
							{
								CloseSession();
								HandleEndSession();
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are stored through SetError instead of thrown, and ExecuteCommand throws
				// them later through ThrowPendingErrors.
				SetError(ex is ConnectionException ? (ConnectionException)ex : new ConnectionException(ex));
			}
			NetworkHelper.ReleaseObject(syncObject);
		}

		/**
		 * <summary>Close the file being received when the connection closes.</summary>
		 * <param name="code">The status code.</param>
		 * <param name="description">The status description.</param>
		 */
		public override void OnClosed(int code, string description)
		{
			// A partly received file is closed when the connection closes, and errors from that
			// close are ignored.
			if (receiveFile != null)
			{
				try
				{
					receiveFile.Flush();
				}
				catch (Exception)
				{
				}
				receiveFile = null;
			}
			base.OnClosed(code, description);
		}

		/**
		 * <summary>Track the session state for a packet and raise the packet trace event.</summary>
		 * <param name="source">0 for a sent packet, 1 for a received packet.</param>
		 * <param name="packet">The packet.</param>
		 **/
		private void LogPacket(int source, byte[] packet) {
			// Sent packets carry the command at byte 4 after the header, and received bodies carry
			// it at byte 0. Each known command updates sessionState, and unknown commands return
			// without a trace event.
			int command = source == 0 ? packet[4] : packet[0];
			bool incoming = source == 1;
			switch (command)
			{
				case CmdSsrm:
					sessionState = 1;
					break;
				case CmdSsid:
					if (incoming)
					{
						sessionState = 2;
					}
					break;
				case CmdSfid:
					sessionState = 3;
					break;
				case CmdSfpa:
					sessionState = 4;
					break;
				case CmdSfna:
					sessionState = 4;
					// SFNA, EFNA and a received NERP are also reported through OnResult as
					// FileRejectedError, whichever side sent the SFNA or EFNA.
					OnResult(FileRejectedError, "File was not accepted by the destination.");
					break;
				case CmdData:
					break;
				case CmdCdt:
					break;
				case CmdEfid:
					sessionState = 5;
					break;
				case CmdEfpa:
					sessionState = 6;
					break;
				case CmdEfna:
					sessionState = 6;
					OnResult(FileRejectedError, "File was not successfully received by the destination.");
					break;
				case CmdEsid:
					sessionState = 8;
					break;
				case CmdCd:
					break;
				case CmdEerp:
					sessionState = 7;
					break;
				case CmdNerp:
					sessionState = 7;
					if (incoming)
					{
						OnResult(FileRejectedError, "The file was not processed successfully by the destination.");
					}
					break;
				case CmdRtr:
					break;
				case CmdSecd:
					break;
				case CmdAuch:
					break;
				case CmdAurp:
					break;
				default:
					return;
			}
			byte[] logged = packet;
			// A received body is logged with its four header bytes in front, so both directions
			// show whole packets.
			if (source == 1)
			{
				logged = new byte[packet.Length + transferState.Payload.Length];
				UtilityHelpers.CopyArray(transferState.Payload, 0, logged, 0, transferState.Payload.Length);
				UtilityHelpers.CopyArray(packet, 0, logged, transferState.Payload.Length, packet.Length);
			}
			if (friendlyLogFormat)
			{
				// With FriendlyLogFormat set, the trace gets a hex and text dump instead of the
				// raw bytes.
				logged = HexDump(logged);
			}
			FirePITrail(source, logged, command, OdetteFtpHelper.GetCommandDescription(command));
			// The roles swap after the trace for every CD, sent or received.
			if (command == CmdCd)
			{
				ToggleDirection();
			}
		}

		/**
		 * <summary>Raise the end response event.</summary>
		 **/
		public void FireEndResponse(string virtualFileName, string fileDateTime, string fileId, string destinationCode, string originatorCode, string creator, int reasonCode, string reasonText, string[] hashes, string signature, int direction) {
			// Events are suppressed once an error is pending, so the host gets no events after a
			// failure. This holds for the other Fire methods and OnResult too.
			if (lastError == null && callback != null)
			{
				callback.NotifyProgress(virtualFileName, fileDateTime, fileId, destinationCode, originatorCode, creator, reasonCode, reasonText, hashes, signature, direction);
			}
		}

		/**
		 * <summary>Raise the error event.</summary>
		 * <param name="code">The error code.</param>
		 * <param name="message">The message.</param>
		 */
		public override void OnResult(int code, string message)
		{
			if (lastError == null && callback != null)
			{
				callback.NotifyItem(code, message);
			}
		}

		/**
		 * <summary>Raise the end transfer event.</summary>
		 */
		public void FireEndTransfer(int direction, string virtualFileName, string fileDateTime, string destinationCode, string originatorCode, long bytes, string recordText, bool[] flags)
		{
			// flags is passed by reference so the callback can change it, and HandleEndFile reads
			// back the direction-change answer.
			if (lastError == null && callback != null)
			{
				callback.NotifyTransfer(direction, virtualFileName, fileDateTime, destinationCode, originatorCode, bytes, recordText, flags);
			}
		}

		/**
		 * <summary>Raise the start transfer event.</summary>
		 */
		public void FireStartTransfer(int direction, string[] localFiles, string virtualFileName, string fileDateTime, string destinationCode, string originatorCode)
		{
			if (lastError == null && callback != null)
			{
				callback.NotifyListing(direction, localFiles, virtualFileName, fileDateTime, destinationCode, originatorCode);
			}
		}

		/**
		 * <summary>Raise the transfer progress event.</summary>
		 */
		public void FireTransfer(int direction, string virtualFileName, string fileDateTime, string destinationCode, string originatorCode, long bytes, byte[] data) {
			if (lastError == null && callback != null)
			{
				callback.NotifyTransferCompleted(direction, virtualFileName, fileDateTime, destinationCode, originatorCode, bytes, data);
			}
		}

		/**
		 * <summary>Raise the event for a received file that carries a marker.</summary>
		 * <param name="fileName">The received file.</param>
		 * <param name="marker">The marker index.</param>
		 */
		public void SendStringWithCode(string fileName, int marker) {
			// Only a missing callback stops this event and the trace event, while a pending error
			// does not.
			if (callback != null)
			{
				callback.NotifyMessage(fileName, marker);
			}
		}

		/**
		 * <summary>Raise the packet trace event.</summary>
		 * <param name="source">0 for a sent packet, 1 for a received packet.</param>
		 * <param name="packet">The packet.</param>
		 * <param name="command">The command code.</param>
		 * <param name="description">The command description.</param>
		 */
		public void FirePITrail(int source, byte[] packet, int command, string description)
		{
			if (callback != null)
			{
				callback.NotifyDataChunk(source, packet, command, description);
			}
		}

		/**
		 * <summary>Build a hex and ASCII dump of a byte sequence.</summary>
		 * <param name="data">The bytes.</param>
		 * <returns>byte[]: The dump.</returns>
		 */
		public static byte[] HexDump(byte[] data) {
			TextBuffer3 dump = new TextBuffer3();
			TextBuffer3 text = new TextBuffer3();
			int length = data.Length;
			// The dump is padded to whole rows of 16. For 20 bytes, it has 32 positions in two
			// rows, and the second row shows 4 bytes and 12 blanks.
			int padded = length % 16 == 0 ? length : length + (16 - length % 16);
			int index = 0;
			while (index < padded)
			{
				dump.AppendString(EncodingHelper.FormatLongWithFlag((long)index, 4, true));
				dump.AppendString("  ");
				text.SetCapacity(0);
				for (int column = 0; column < 16; column++)
				{
					char ch;
					if (index < length)
					{
						dump.AppendString(EncodingHelper.FormatLongWithFlag((long)data[index], 1, true));
						// Bytes outside 32 to 126 show as a dot in the text column.
						ch = data[index] >= 32 && data[index] <= 126 ? (char)data[index] : '.';
					}
					else
					{
						dump.AppendString("  ");
						ch = ' ';
					}
					dump.AppendChar(' ');
					text.AppendChar(ch);
					index++;
				}
				dump.AppendString("  ").AppendString(text.ToText());
				// Rows are separated by NewLine, with none after the last row.
				if (index < padded)
				{
					dump.AppendString(SessionBase.NewLine);
				}
			}
			return EncodingHelper.EncodePlatformText(dump.ToText());
		}

		/**
		 * <summary>Move a file or directory; a directory target receives the source name.</summary>
		 * <param name="source">The source path.</param>
		 * <param name="target">The target path.</param>
		 * <returns>bool: Always true.</returns>
		 **/
		public static bool MoveFile(string source, string target)
		{
			// A directory source moves to the target followed by its name, so the target needs its
			// trailing separator. A file into a directory target also takes its own name, and
			// otherwise File.Move renames it directly.
			FileWrapper targetFile = new FileWrapper(target);
			FileWrapper sourceFile = new FileWrapper(source);
			if (sourceFile.IsDirectory())
			{
				StyleSettings.MoveDirectory<string, string>(source, PathAndCryptoSupport.Concat2<string, string>(target, sourceFile.GetName(), 784, 824), '\u02C2', '\u02B7');
			}
			else if (targetFile.IsDirectory())
			{
				MelmeTro.api_rst.MoveFile<string, string>(source, PathAndCryptoSupport.Concat2<string, string>(target, sourceFile.GetName(), 564, 540), 535, '\u027F');
			}
			else
			{
				System.IO.File.Move(source, target);
			}
			// Any failure in the move throws instead of returning false.
			return true;
		}
	}
}
