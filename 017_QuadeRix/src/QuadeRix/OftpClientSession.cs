/*
 * Runs one side of an OFTP conversation over a socket connection. OnDataReceived rebuilds each
 * packet from its 4-byte header and body, and HandleIncomingPacket acts on it by the command byte
 * at index 4. Outgoing work goes through ChangeState, which runs one step under syncObject while
 * TimeoutMs holds the step. LogPacket sees every packet in both directions: it tracks the protocol
 * phase in ErrorCount and flips isSpeaker whenever a change-direction packet passes. Files are
 * sent as 63-byte-or-smaller subrecords in "D" packets, optionally signed, compressed and
 * encrypted through temp files first. Received files are written to disk and decoded in the
 * reverse order, and every event is reported to the owning OftpSession through the Notify calls
 * near the end.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// OFTP (Odette File Transfer Protocol) client session.
	/// </summary>
	internal sealed class OftpClientSession : SocketConnection
	{
		/// <summary>
		/// Public error codes passed to ConnectionException and OnResult; 671 is the general
		/// protocol error that most handlers raise.
		/// </summary>
		public const int ErrorProtocol = 671;
		public const int ErrorCode672 = 672;
		public const int ErrorCode673 = 673;
		public const int ErrorCode674 = 674;
		public const int ErrorInvalidSsid = 675;
		public const int ErrorCode676 = 676;
		public const int ErrorInvalidPassword = 677;
		public const int ErrorPacketBuild = 678;
		public const int ErrorFileProcessing = 679;
		public const int ErrorCode680 = 680;
		public const int ErrorLocalFileExists = 681;
		public const int ErrorInvalidHash = 682;
		public const int ErrorVerification = 683;
		public const int ErrorCode684 = 684;
		public const int ErrorNoEncryptionCertificate = 685;
		public const int ErrorNoSigningCertificate = 686;
		public const int ErrorFileRejected = 687;
		public const int ErrorUnsupported = 688;
		public const int ErrorCertificateRequired = 689;
		public const int ErrorCode690 = 690;
		public const int ErrorCode691 = 691;

		private const char ForwardSlash = '/';

		/// <summary>
		/// Values held in TimeoutMs while ChangeStateCore runs a step; passing StateNone makes
		/// ChangeStateCore abort instead of storing it.
		/// </summary>
		private const int StateNone = 0;
		private const int StateConnected = 1;
		private const int StateResendFile = 2;
		private const int StateSendData = 3;
		private const int StateSendEndResponse = 4;
		private const int StateReady = 5;
		private const int StateAbort = 6;
		private const int StateSendFile = 7;
		private const int StateEndSession = 8;

		/// <summary>
		/// Compared with byte 4 of a packet, the first byte after the 4-byte header; each value is
		/// the character code of the letter SendCommand writes, e.g. "R" is 82 for
		/// CommandChangeDirection and "D" is 68 for CommandData.
		/// </summary>
		private const int CommandReady = 22;
		private const int CommandStartFilePositive = 50;
		private const int CommandStartFileNegative = 51;
		private const int CommandEndFilePositive = 52;
		private const int CommandEndFileNegative = 53;
		private const int CommandAuthChallenge = 65;
		private const int CommandSetCredit = 67;
		private const int CommandData = 68;
		private const int CommandEndToEndResponse = 69;
		private const int CommandEndSession = 70;
		private const int CommandStartFile = 72;
		private const int CommandReadyMessage = 73;
		private const int CommandSecurityChange = 74;
		private const int CommandNegativeEndResponse = 78;
		private const int CommandReadyToReceive = 80;
		private const int CommandChangeDirection = 82;
		private const int CommandAuthResponse = 83;
		private const int CommandEndFile = 84;
		private const int CommandStartSession = 88;

		/// <summary>
		/// File formats kept in transferState.Precision; ApplyConfigProperty maps them to the
		/// letters U, T, F and V, and formats 2 and 3 are the ones that count records.
		/// </summary>
		public const int FileFormatUnstructured = 0;
		public const int FileFormatText = 1;
		public const int FileFormatFixed = 2;
		public const int FileFormatVariable = 3;

		public const int TransferModeBoth = 0;
		public const int TransferModeSend = 1;
		public const int TransferModeReceive = 2;

		/// <summary>
		/// SetOftpSecurityMode picks SecurePort when true, DefaultPort when false; the constructor
		/// starts on DefaultPort.
		/// </summary>
		private const int DefaultPort = 3305;
		private const int SecurePort = 6619;

		/// <summary>
		/// States of the packet reader in OnDataReceived, stored in transferState.Size.
		/// </summary>
		private const int ReadHeader = 0;
		private const int ReadBody = 1;
		private const int ReadDone = 2;

		/// <summary>
		/// Values of RetryCount; level 3 makes both IsSigningActive and IsEncryptionActive true.
		/// </summary>
		public const int SecurityLevelNone = 0;
		public const int SecurityLevelEncrypted = 1;
		public const int SecurityLevelSigned = 2;
		public const int SecurityLevelEncryptedAndSigned = 3;

		/// <summary>
		/// Values of cipherSuite, turned into "3DES" or "AESCBC256" for SmimeMessage and into
		/// cipher selection 1 or 2 in the start-file header.
		/// </summary>
		public const int CipherTripleDes = 0;
		public const int CipherAes256 = 1;

		public const int CertificateStoreUser = 0;
		public const int CertificateStoreMachine = 1;
		public const int CertificateStoreFile = 2;
		public const int CertificateStoreBlob = 3;

		/// <summary>
		/// HandleStartSession rejects a partner credit count above this with error 671, e.g. 1000
		/// fails and 999 passes.
		/// </summary>
		public const int MaxCreditCount = 999;

		/// <summary>
		/// Owning session: it receives every Notify event and supplies options such as routing and
		/// delete-on-error; several members return null or do nothing while it is null.
		/// </summary>
		private OftpSession server;
		private int cipherSuite;
		private bool signedReceipt;
		/// <summary>
		/// True while this side may send commands; ToggleSpeaker flips it on every change-direction
		/// packet, sent or received.
		/// </summary>
		private bool isSpeaker;
		/// <summary>
		/// When true, a received ready-to-receive packet makes the speaker give the turn back at
		/// once with a change-direction packet.
		/// </summary>
		private bool sendChangeDirection;
		private string virtualFileName;
		/// <summary>
		/// Data packets received since the last credit packet; HandleData sends a new credit and
		/// resets it once it reaches the credit count.
		/// </summary>
		private int dataPacketCount;
		private int recordCount;
		private long bytesSent;
		private long bytesReceived;
		private string sendingFileDateTime;
		/// <summary>
		/// End-to-end response this side sends; StateSendEndResponse picks the negative form when
		/// its reason code is not 0, and decode failures set codes 31 to 33 on it.
		/// </summary>
		private VirtualFileRecord endResponse;
		private byte[] uploadData;
		private string certificatePassword;
		/// <summary>
		/// Holds many unrelated values: the header reader (RawData, Position, Size), overwrite and
		/// restart flags, record limits, the local file slot AllowedValues[0], the partner's
		/// session header and the received end response.
		/// </summary>
		private InterchangeGroup.ElementInfo transferState;
		// The session's own state, read and set by the members below.
		private byte[] ReceiveBuffer; // packet being read
		private byte[] SendBuffer; // challenge sent to the partner
		private int Timeout; // bytes of the packet read so far
		private int TimeoutMs; // session state
		/// <summary>
		/// Holds the virtual file security level (SecurityLevel constants), which the signing,
		/// encryption and file-security checks read together with the protocol version.
		/// </summary>
		private int RetryCount; // restart position
		private int Port; // protocol version
		/// <summary>
		/// Compression flag: IsCompressionActive requires it and a protocol version of at least 3,
		/// and HandleStartFile sets it from the partner's header.
		/// </summary>
		private bool IsSecure; // auto retry
		/// <summary>
		/// Set by CompleteReceivedFile once a received file is done; SendFileData and the
		/// change-direction handler use it to send the end-file answer and end response only once.
		/// </summary>
		private bool IsEncrypted;
		/// <summary>
		/// True from a received start-file command until an abort; HandleData ignores data while it
		/// is false, and StateAbort sends a session end only while it is true.
		/// </summary>
		private bool IsCompressed;
		/// <summary>
		/// True while StateSendFile is running; clearing it (StateAbort) stops SendFileContents
		/// after its current subrecord and makes StateSendFile throw.
		/// </summary>
		private bool IsAuthenticated;
		private string Host;
		private string Password; // temp path
		private string Token; // local directory
		private ByteBuffer5 Serializer;
		private string Location; // file description
		private string Label; // local file being sent
		private FileWriteStream Options; // local file being received
		/// <summary>
		/// Certificate slots filled by SetActiveCertificate according to the server's recipient
		/// certificate type; encryption uses InputQueue and Receiver, signature checks use
		/// OutputQueue, Pipe and transferState.Validator, session authentication uses Sender.
		/// </summary>
		private CertificateRecord InputQueue;
		private CertificateRecord OutputQueue;
		private CertificateRecord Sender;
		private CertificateRecord Receiver;
		private CertificateRecord Pipe;
		private DateTimeHelper CipherState; // virtual file date being sent
		private VirtualFileHeader ReadStream;
		private VirtualFileHeader WriteStream;
		private SessionHeader Mode;
		private string Realm;
		private string Domain;
		/// <summary>
		/// Written as the retry flag "Y" or "N" in a start-file negative answer; read and set
		/// through IsEncrypted3 and SetEncrypted.
		/// </summary>
		private new bool IsConnected;
		/// <summary>
		/// Protocol phase set by LogPacket: 1 after the ready message, 2 after the outgoing
		/// start-session, then 3 to 8 through start-file, its answer, end-file, its answer, end
		/// response and session end.
		/// </summary>
		private int ErrorCount; // transfer direction
		private StreamWrapper CurrentPacket; // upload stream
		/// <summary>
		/// Certificate subject text; SetPasswordAndDigest replaces the value it is given with the
		/// subject name of the certificate it builds.
		/// </summary>
		private string Destination;
		/// <summary>
		/// First argument of the CertificateRecord built in SetPasswordAndDigest, read and set
		/// through GetRecordSize and SetRecordSize.
		/// </summary>
		private int StateCode;

		#region Constructors
		/// <summary>
		/// Sets every field to a known default before storing server, so nothing is null except the
		/// optional streams and certificates; AllowedValues gets one element because it is the
		/// single local-file slot passed to callbacks.
		/// </summary>
		internal OftpClientSession(OftpSession server, System.Net.Sockets.Socket socket, object owner, string name) : base(server, socket, owner, name)
		{
			this.server = null;
			ReceiveBuffer = SessionBase.emptyBytes;
			transferState.RawData = new byte[4];
			SendBuffer = SessionBase.emptyBytes;
			Timeout = 0;
			transferState.Position = 0;
			transferState.Size = 0;
			TimeoutMs = 0;
			cipherSuite = 0;
			RetryCount = 0;
			Port = 0;
			IsSecure = false;
			transferState.IsRequired = false;
			transferState.IsRepeatable = false;
			IsEncrypted = false;
			signedReceipt = false;
			isSpeaker = false;
			IsCompressed = false;
			IsAuthenticated = false;
			transferState.IsComposite = true;
			sendChangeDirection = true;
			transferState.IsNumeric = false;
			Host = "";
			transferState.FieldName = "";
			transferState.FieldDescription = "";
			transferState.FieldCode = "";
			Password = "";
			Token = ".\\";
			transferState.AllowedValues = new string[1];
			transferState.Pattern = "";
			Serializer = new ByteBuffer5();
			Location = "";
			Label = "";
			virtualFileName = "";
			dataPacketCount = 0;
			transferState.MinLength = 0;
			recordCount = 0;
			transferState.MaxLength = 0;
			transferState.Precision = 0;
			bytesSent = 0L;
			bytesReceived = 0L;
			Options = null;
			InputQueue = null;
			OutputQueue = null;
			transferState.Validator = null;
			Sender = null;
			Receiver = null;
			Pipe = null;
			CipherState = null;
			sendingFileDateTime = "";
			ReadStream = new VirtualFileHeader();
			WriteStream = new VirtualFileHeader();
			Mode = new SessionHeader();
			transferState.Converter = new SessionHeader();
			endResponse = new VirtualFileRecord();
			transferState.Formatter = new VirtualFileRecord();
			transferState.Mapper = new EsidReply();
			transferState.Prefix = "";
			Realm = "";
			Domain = "";
			transferState.Suffix = "";
			IsConnected = false;
			transferState.IsOptional = false;
			ErrorCount = 0;
			CurrentPacket = null;
			uploadData = null;
			transferState.Bytes = SessionBase.emptyBytes;
			certificatePassword = "";
			Destination = "";
			StateCode = 0;
			this.server = server;
			// Asks for the 4 header bytes of the first packet, the same count OnDataReceived
			// requests after each full packet.
			SetImportance(4);
			SetPortNumber(DefaultPort);
			// Clears the virtual file name, local file, file date and date text so the first
			// SendFile starts without stale values.
			ResetSessionState();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Only stores the stream; SendFileContents reads from it instead of the file named by
		/// Label, and GetFileSizeKb uses its available byte count.
		/// </summary>
		public override void Send(StreamWrapper stream)
		{
			CurrentPacket = stream;
		}

		/// <summary>
		/// Kept as a copy; SendFileContents uses it only when no stream was given through Send.
		/// </summary>
		public void SendRaw(byte[] data)
		{
			uploadData = EncodingHelper.CopyBytes(data);
		}

		public VirtualFileHeader IsDeliveryMode()
		{
			return WriteStream;
		}

		public SessionHeader HasPendingWrite()
		{
			return Mode;
		}

		public SessionHeader ListenLoop()
		{
			return transferState.Converter;
		}

		public CertificateRecord GetCertificate(int index)
		{
			// Returns null while no server is attached; indices 1, 2, 3, 4 and 10 are the ones
			// this class asks for.
			return server == null ? null : (CertificateRecord)server.GetMessageByIndex(index);
		}

		public bool IsReceiving()
		{
			return IsSecure;
		}

		public void SetAutoRetry(bool value)
		{
			IsSecure = value;
		}

		public string GetLocalDirectory()
		{
			return Token;
		}

		public void SetLocalDirectory(string value)
		{
			// An empty value clears the directory; a value ending in "\" or "/" is kept, anything
			// else gets FileWrapper.SeparatorChar appended, e.g. "in" becomes "in" plus the
			// separator.
			if (EncodeStream.GetStringLength<string>(value, 1, 54) == 0)
			{
				Token = "";
			}
			else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 525, 'Ȑ') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "/", 961, 'Ϝ'))
			{
				Token = value;
			}
			else
			{
				Token = value + FileWrapper.SeparatorChar;
			}
		}

		public int GetEncryptionType2()
		{
			return cipherSuite;
		}

		public void SetEncryptionType(int value)
		{
			cipherSuite = value;
		}

		public bool GetResponseText()
		{
			// True when no ChangeState step is running, because ChangeStateCore restores TimeoutMs
			// to the previous value, which is 0 outside any step.
			return TimeoutMs == 0;
		}

		public int GetDefaultHost()
		{
			return transferState.MinLength;
		}

		public void SetRecordLimit(int value)
		{
			transferState.MinLength = value;
		}

		public bool GetState()
		{
			return transferState.IsRequired;
		}

		public void SetOverwriteFlag(bool value)
		{
			transferState.IsRequired = value;
		}

		public string GetFileDescription()
		{
			return Location;
		}

		public void SetFileDescription(string value)
		{
			Location = value;
		}

		public bool IsReadyToReceive()
		{
			// A new file may be offered only when this side holds the turn and the phase is 2, the
			// value set after the start-session and reset to 2 after a finished file exchange.
			return isSpeaker && ErrorCount == 2;
		}

		public CertificateRecord GetSyncObject()
		{
			if (server == null)
			{
				return null;
			}

			// The slot read depends on the server's current recipient certificate type; types 0
			// and 1 both return Sender and any other type returns null.
			switch (server.GetRecipientCertificateType())
			{
				case 0:
					return Sender;
				case 1:
					return Sender;
				case 2:
					return InputQueue;
				case 3:
					return OutputQueue;
				case 4:
					return transferState.Validator;
				case 10:
					return Receiver;
				case 11:
					return Pipe;
			}
			return null;
		}

		public void SetActiveCertificate(CertificateRecord value)
		{
			if (server == null)
			{
				return;
			}

			// The server gets the certificate first; then type 0 fills every sending and verifying
			// slot with it and clears Pipe and Receiver, while other types replace only their own
			// slot.
			server.SendMessage(value);
			switch (server.GetRecipientCertificateType())
			{
				case 0:
					transferState.Validator = value;
					OutputQueue = value;
					InputQueue = value;
					Sender = value;
					Pipe = null;
					Receiver = null;
					break;
				case 1:
					Sender = value;
					break;
				case 2:
					InputQueue = value;
					break;
				case 3:
					OutputQueue = value;
					break;
				case 4:
					transferState.Validator = value;
					break;
				case 10:
					Receiver = value;
					break;
				case 11:
					Pipe = value;
					break;
			}
		}

		public string GetAttachments()
		{
			return Destination;
		}

		public void SetPasswordAndDigest(string value)
		{
			Destination = value;
			// Builds the certificate from the record size value, the input key bytes and the
			// stored certificate password, so those must be set before this call.
			CertificateRecord certificate = new CertificateRecord(StateCode, transferState.Bytes, certificatePassword, Destination);
			SetActiveCertificate(certificate);
			Destination = certificate.GetSubjectName();
		}

		public byte[] GetTimeoutValue()
		{
			return transferState.Bytes;
		}

		public void SetInputKey(byte[] value)
		{
			transferState.Bytes = EncodingHelper.CopyBytes(value);
		}

		public void SetInputKey(byte[] buffer, int offset, int length)
		{
			transferState.Bytes = EncodingHelper.SliceBytes(buffer, offset, length);
		}

		public int GetRecordSize()
		{
			return StateCode;
		}

		public void SetRecordSize(int value)
		{
			StateCode = value;
		}

		public string GetPassword()
		{
			return certificatePassword;
		}

		public void SetPassword(string value)
		{
			certificatePassword = value;
		}

		public bool IsSignedReceipt()
		{
			return sendChangeDirection;
		}

		public void SetSignedReceipt(bool value)
		{
			sendChangeDirection = value;
		}

		public bool IsEncrypted3()
		{
			return IsConnected;
		}

		public void SetEncrypted(bool value)
		{
			IsConnected = value;
		}

		public bool IsCompressed3()
		{
			return transferState.IsOptional;
		}

		public void SetCompressed(bool value)
		{
			transferState.IsOptional = value;
		}

		public void SendEndOfFileAck()
		{
			// Sends a change-direction packet, which LogPacket turns into a flip of the speaker
			// flag.
			SendCommand(CommandChangeDirection);
		}

		public bool HasSecureAuthentication()
		{
			return Mode.IsConfirmed();
		}

		public void SetSecureAuthentication(bool value)
		{
			Mode.SetConfirmFromBool(value);
		}

		public string GetRecipientName()
		{
			return Mode.GetRemotePassword();
		}

		public void SetRecipientName(string value)
		{
			Mode.SetRemotePassword(value);
		}

		public string GetSenderName()
		{
			return transferState.FieldCode;
		}

		public void SetSenderName(string value)
		{
			transferState.FieldCode = value;
		}

		public string GetRecipientCode()
		{
			return Mode.GetRemoteSsid();
		}

		public void SetRecipientCode(string value)
		{
			Mode.SetRemoteSsid(value);
		}

		public bool IsAuthenticated2()
		{
			return signedReceipt;
		}

		public void SetAuthenticated(bool value)
		{
			signedReceipt = value;
		}

		public string GetTempPath()
		{
			return Password;
		}

		public void SetTempPath(string value)
		{
			Password = value;
		}

		public string GetSendingFileName()
		{
			return Realm;
		}

		public void SetSendingFileName(string value)
		{
			Realm = value;
		}

		public string GetUserId()
		{
			return GetSessionUser();
		}

		public void SetUserId(string value)
		{
			SetSessionUser(value);
		}

		public string GetSessionUser()
		{
			return transferState.FieldDescription;
		}

		public void SetSessionUser(string value)
		{
			transferState.FieldDescription = value;
		}

		public string GetSessionCode()
		{
			return transferState.Prefix;
		}

		public void SetSessionCode(string value)
		{
			transferState.Prefix = value;
		}

		public int GetCreditCount()
		{
			return Mode.GetCreditCount();
		}

		public void SetCreditCount(int value)
		{
			Mode.SetCreditCount(value);
		}

		public string GetSessionFileName()
		{
			return Mode.GetUserData();
		}

		public void SetSessionFileName(string value)
		{
			Mode.SetUserData(value);
		}

		public bool IsOftpVersionAtLeast3()
		{
			// True unless GetStartMode returns 3; FinishConnection uses it to decide whether to
			// call StopNegotiation before disconnecting.
			return GetStartMode() != 3;
		}

		public void SetOftpSecurityMode(bool value)
		{
			// Switches between the two ports and passes 1 or 3 to GetRecipient.
			SetPortNumber(value ? SecurePort : DefaultPort);
			GetRecipient(value ? 1 : 3);
		}

		public int GetProtocolVersion()
		{
			return Port;
		}

		public void SetProtocolVersion(int value)
		{
			Port = value;
			// The version is also copied into the outgoing session header so the start-session
			// packet carries it.
			Mode.SetPacketType(value);
		}

		public string GetSendingDateTime()
		{
			if (CipherState == null)
			{
				return "";
			}

			// For versions below 2 the stored date is formatted and parsed again through
			// ParseDateAdjusted before the final format from server.GetTimeoutValue() is applied;
			// higher versions format directly.
			if (Port < 2)
			{
				string text = CipherState.Format("MM/dd/yyyy HH:mm:ss");
				return new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(text, false)).Format(server.GetTimeoutValue());
			}
			return CipherState.Format(server.GetTimeoutValue());
		}

		public void SetSendingDateTime(string value)
		{
			// An empty value clears the date, and SendFile then supplies a new DateTimeHelper.
			CipherState = EncodeStream.GetStringLength<string>(value, 701, 650) == 0 ? null : new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(value, false));
		}

		public int GetFileCompression()
		{
			return transferState.Precision;
		}

		public void SetFileCompression(int value)
		{
			// Values outside 0 to 3 become 0, unstructured, so the start-file header never carries
			// an unknown format.
			if (value < 0 || value > 3)
			{
				value = 0;
			}
			transferState.Precision = value;
		}

		public int GetVirtualFileSecurityLevel()
		{
			return RetryCount;
		}

		public void SetVirtualFileSecurityLevel(int value)
		{
			RetryCount = value;
		}

		public bool IsSecureFlagSet()
		{
			return endResponse.GetCompressFlag();
		}

		public void SetSecureFlag(bool value)
		{
			// Sets the flag on both the outgoing and the received end-response records.
			endResponse.SetCompressFlag(value);
			transferState.Formatter.SetCompressFlag(value);
		}

		public string GetRecipientCertName()
		{
			// Returns the local file path chosen for the file being received, or "" when none was
			// set.
			return transferState.AllowedValues.Length > 0 ? transferState.AllowedValues[0] : "";
		}
		#endregion

		/// <summary>
		/// Operation 0 checks session authentication and operation 1 checks a file send; each
		/// option needs version 3 (the messages call it OFTP 2.0) and the matching certificates,
		/// and routed files skip the file checks.
		/// </summary>
		private void ValidateSecurity(int operation)
		{
			if (operation == 0 && HasSecureAuthentication())
			{
				if (Port < 3)
				{
					throw new ConnectionException(688, "SecureAuthentication is only supported when using OFTP version 2.0.");
				}
				if (GetCertificate(1) == null && GetCertificate(10) == null)
				{
					throw new ConnectionException(ErrorCertificateRequired, "Certificate must be set for secure authentication.");
				}
				if (Sender == null)
				{
					throw new ConnectionException(ErrorCertificateRequired, "RecipientCert must be set for secure authentication.");
				}
			}

			if (operation == 1)
			{
				if (signedReceipt && !IsRoutingThrough())
				{
					if (Port < 3)
					{
						throw new ConnectionException(688, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (transferState.Validator == null)
					{
						throw new ConnectionException(ErrorCertificateRequired, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (RetryCount != 0 && !IsRoutingThrough())
				{
					if (Port < 3)
					{
						throw new ConnectionException(688, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (IsSigningActive() && GetCertificate(3) == null)
					{
						throw new ConnectionException(ErrorCertificateRequired, "Certificate must be set in order to sign the file.");
					}
					if (IsEncryptionActive() && InputQueue == null && Receiver == null)
					{
						throw new ConnectionException(ErrorCertificateRequired, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}

		public void SendFile(string userId, string fileName, string targetName)
		{
			ValidateSecurity(1);
			// When the other side holds the turn after the session started, waits once before
			// checking whether a file may be offered.
			if (!isSpeaker && ErrorCount != 0)
			{
				WaitShort();
			}
			// Throws 687 unless this side is speaker in phase 2.
			if (!IsReadyToReceive())
			{
				throw new ConnectionException(687, "The client is not ready to receive files.");
			}

			transferState.FieldDescription = userId;
			Label = fileName == null ? "" : fileName;
			// The virtual file name defaults to the name FileWrapper.GetName gives for the local
			// file, e.g. an empty target with a local file "a.txt" sends "a.txt".
			string defaultName = fileName == null || EncodeStream.GetStringLength<string>(fileName, 288, 279) == 0 ? "" : new FileWrapper(fileName).GetName();
			virtualFileName = EncodeStream.GetStringLength<string>(targetName, 590, 633) == 0 ? defaultName : targetName;
			if (CipherState == null)
			{
				CipherState = new DateTimeHelper();
			}
			// Clears the retry flag that a start-file negative answer may set.
			transferState.IsOptional = false;
			ChangeState(StateSendFile);
		}

		public void SendEndToEndResponse(string fileName, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string hash, string signature)
		{
			endResponse.SetVirtualFileName(fileName);
			endResponse.SetFileDateTime(dateTime, Port);
			endResponse.SetDestination(destination);
			endResponse.SetOriginator(originator);
			endResponse.SetCreator(creator);
			endResponse.SetReasonCode(reasonCode);
			endResponse.SetReasonText(reasonText);
			endResponse.SetPayloadFromText(hash);
			endResponse.SetSecondaryFromText(signature);
			transferState.IsNumeric = false;
			ChangeState(StateSendEndResponse);
			// IsNumeric is set by the ready-to-receive handler, so this blocks until the partner
			// acknowledges the end response.
			while (!transferState.IsNumeric)
			{
				WaitRemaining();
			}
		}

		public void SendEndSession()
		{
			ChangeState(StateEndSession);
		}

		public void SendFileData()
		{
			// Gives the turn to the partner and waits for files; each pass ends when a file
			// completes, the session ends or the partner hands the turn back.
			while (true)
			{
				transferState.IsRepeatable = true;
				IsEncrypted = false;
				ChangeState(StateSendData);
				SetAcceptingData(true);
				while (transferState.IsRepeatable)
				{
					WaitRemaining();
				}
				SetAcceptingData(false);
				// IsEncrypted false means no file was completed in this pass, so there is nothing
				// to acknowledge and the loop stops.
				if (!IsEncrypted)
				{
					break;
				}
				SendCommand(CommandEndFilePositive);
				// The end response is sent only when the application accepted the file in
				// SendFileEnd.
				if (transferState.IsComposite)
				{
					endResponse.ReadFromReader(WriteStream);
					ChangeState(StateSendEndResponse);
				}
			}
		}

		public void ResetSessionState()
		{
			virtualFileName = "";
			Label = "";
			CipherState = null;
			sendingFileDateTime = "";
		}

		/// <summary>
		/// Aborting is itself a ChangeState step, so it runs under the same lock as other steps.
		/// </summary>
		internal override void AbortInternal()
		{
			ChangeState(StateAbort);
		}

		protected internal override string ApplyConfigProperty(OptionSet settings)
		{
			// Each recognized key returns its current value when the option asks for one and
			// otherwise stores the new value; keys not listed go to the base class.
			if (settings.Is("SFIDFormat"))
			{
				if (settings.IsValueRequest())
				{
					switch (transferState.Precision)
					{
						case 0:
							return "U";
						case 1:
							return "T";
						case 2:
							return "F";
						case 3:
							return "V";
					}
				}
				string format = settings.AsString();
				if (TextHelper2.Matches<string, string>(format, "U", 312, 271))
				{
					SetFileCompression(0);
				}
				else if (TextHelper2.Matches<string, string>(format, "T", 457, 510))
				{
					SetFileCompression(1);
				}
				else if (TextHelper2.Matches<string, string>(format, "V", 505, 462))
				{
					SetFileCompression(3);
				}
				else if (TextHelper2.Matches<string, string>(format, "F", 231, 208))
				{
					SetFileCompression(2);
				}
			}
			else if (settings.Is("RestartSupported"))
			{
				if (settings.IsValueRequest())
				{
					return Mode.GetHeaderCode();
				}
				Mode.SetHeaderCode(settings.AsString());
			}
			else if (settings.Is("RestartPosition"))
			{
				if (settings.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.MaxLength, 747, 742);
				}
				transferState.MaxLength = settings.AsInt();
			}
			else if (settings.Is("MaxRecordSize"))
			{
				if (settings.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", transferState.MinLength, 512, 525);
				}
				transferState.MinLength = settings.AsInt();
			}
			else if (settings.Is("RecordCount"))
			{
				if (settings.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", recordCount, 175, 162);
				}
				recordCount = settings.AsInt();
			}
			else if (settings.Is("CreditCount"))
			{
				if (settings.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetCreditCount(), 987, 982);
				}
				SetCreditCount(settings.AsInt());
			}
			else if (settings.Is("FileDescription"))
			{
				if (settings.IsValueRequest())
				{
					return Location;
				}
				Location = settings.AsRawText();
			}
			else if (settings.Is("TempPath"))
			{
				if (settings.IsValueRequest())
				{
					return Password;
				}
				Password = settings.AsRawText();
			}
			else if (settings.Is("EncodeFile"))
			{
				// EncodeFile runs the outbound sign, compress and encrypt steps on a local file
				// and returns the path of the result kept in Host.
				if (!settings.IsValueRequest())
				{
					string path = settings.AsRawText();
					FileReadStream input = null;
					try
					{
						input = new FileReadStream(path);
						ApplyOutboundSecurity(input, path, true);
					}
					catch (Exception ex)
					{
						throw new ConnectionException(ErrorFileProcessing, PathAndCryptoSupport.JoinPaths<string, string>("Error encoding file: ", ConnectionException.GetExceptionText(ex), 804, 771));
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Flush();
							}
							catch (Exception)
							{
							}
							input = null;
						}
					}
					// Host holds the path set by ApplyOutboundSecurity when it keeps its result.
					return Host;
				}
			}
			else if (settings.Is("DecodeFile"))
			{
				if (!settings.IsValueRequest())
				{
					string path = settings.AsRawText();
					// DecodeFile decodes the named file in place and returns its path.
					return DecodeReceivedFile(path, path);
				}
			}
			else if (settings.Is("ConnectionType"))
			{
				if (settings.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", Mode.GetCapabilityCode(), 606, 595);
				}
				Mode.SetCapabilityCode(settings.AsInt());
			}
			else if (settings.Is("SendingFileDateTime"))
			{
				if (settings.IsValueRequest())
				{
					return sendingFileDateTime;
				}
				sendingFileDateTime = settings.AsString();
			}
			else if (settings.Is("ReceivedFileDateTime") && settings.IsValueRequest())
			{
				return WriteStream.GetFileDate() + WriteStream.GetFileTime();
			}
			else
			{
				return base.ApplyConfigProperty(settings);
			}
			// Setters and keys without a readable value return "".
			return "";
		}

		public void ChangeState(int newState)
		{
			ChangeStateCore(newState);
		}

		private void ChangeStateCore(int newState)
		{
			// Kept so the finally block can restore TimeoutMs; nested ChangeState calls therefore
			// leave the outer step's value in place.
			int previousState = TimeoutMs;
			object syncRoot = syncObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot, 'Ǜ', 498);
			try
			{
				// StateNone turns into an abort through AbortInternal, which calls ChangeState
				// with StateAbort.
				if (newState == StateNone)
				{
					AbortInternal();
					return;
				}
				BeginOperation();
				// No step runs on a closed session; TimeoutMs stays unchanged in that case.
				if (!IsSessionConnected())
				{
					return;
				}
				TimeoutMs = newState;
				try
				{
					switch (newState)
					{
						case StateReady:
							SendCommand(CommandReady);
							break;
						// Sends the start-file command again and acts on the packet currently in
						// ReceiveBuffer: a positive answer starts the data, a negative one is
						// handled and retried, anything else goes to the normal dispatcher.
						case StateResendFile:
							BuildStartFileHeader();
							SendCommand(CommandStartFile);
							switch (ReceiveBuffer[4])
							{
								case CommandStartFilePositive:
									HandleStartFilePositive();
									SendFileContents();
									break;
								case CommandStartFileNegative:
									HandleStartFileNegative();
									ChangeState(StateResendFile);
									break;
								default:
									HandleIncomingPacket();
									break;
							}
							break;
						// The speaker first hands the turn over; when the last packet already was
						// a change-direction or the session closed, the wait in SendFileData is
						// released at once.
						case StateSendData:
							if (isSpeaker)
							{
								SendCommand(CommandChangeDirection);
							}
							if (!IsSessionConnected() || ReceiveBuffer[4] == CommandChangeDirection)
							{
								transferState.IsRepeatable = false;
							}
							break;
						// Waits for the turn, since only the speaker may send the response, then
						// sends the negative form when a reason code is set.
						case StateSendEndResponse:
							while (!isSpeaker)
							{
								WaitRemaining();
							}
							if (endResponse.GetReasonCode() != 0)
							{
								SendCommand(CommandNegativeEndResponse);
							}
							else
							{
								SendCommand(CommandEndToEndResponse);
							}
							if (server != null && server.GetFireEndResponseOnSend())
							{
								SendFileMetadata(endResponse.GetVirtualFileName(), endResponse.BuildFileLabel(server.GetTimeoutValue()), endResponse.GetFileId(), endResponse.GetDestination(), endResponse.GetOriginator(), endResponse.GetCreator(), endResponse.GetReasonCode(), endResponse.GetReasonText(), new string[] { endResponse.GetPayloadText() }, endResponse.GetSecondaryText(), 1);
							}
							break;
						// While receiving a file the partner is told with a session end, reason
						// 99; while sending, clearing IsAuthenticated stops SendFileContents.
						case StateAbort:
							if (IsCompressed)
							{
								SendEndSessionWithReason(99, "Server interrupt.");
								IsCompressed = false;
							}
							else if (IsAuthenticated)
							{
								IsAuthenticated = false;
							}
							break;
						// IsAuthenticated marks a send in progress until the partner's answers
						// return the phase to 2 with this side as speaker; an abort meanwhile
						// clears it and turns into error 671.
						case StateSendFile:
							IsAuthenticated = true;
							BuildStartFileHeader();
							SendCommand(CommandStartFile);
							try
							{
								while (!IsReadyToReceive())
								{
									WaitRemaining();
								}
								if (!IsAuthenticated)
								{
									throw new ConnectionException(671, "Unspecified OFTP protocol error. (Server interrupt.)");
								}
							}
							finally
							{
								IsAuthenticated = false;
							}
							break;
						// Only the speaker can end the session; otherwise this side asks for the
						// turn with a change-direction packet.
						case StateEndSession:
							if (isSpeaker)
							{
								SendCommand(CommandEndSession);
								if (server != null && server.GetDisconnectAfterEndSession())
								{
									FinishConnection();
								}
							}
							else
							{
								SendCommand(CommandChangeDirection);
							}
							break;
					}
				}
				catch (ConnectionException ex)
				{
					SetError(ex);
				}

				try
				{
					// Errors raised by the step or stored earlier are rethrown here; code 201,
					// which a session end with reason 9 produces, first calls SwitchConnection and
					// ignores its failure.
					if (lastError != null)
					{
						if (lastError.ReadErrorCode() == 201)
						{
							try
							{
								SwitchConnection(false, true);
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
					// Restores the state held before this step and raises any error still pending,
					// even if the block above threw.
					TimeoutMs = previousState;
					ThrowPendingErrors();
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(syncRoot, 'ʤ', 675);
			}
		}

		/// <summary>
		/// Runs once per complete packet from OnDataReceived; command byte 4 selects the handler,
		/// and some commands need no action.
		/// </summary>
		private void HandleIncomingPacket()
		{
			int command = ReceiveBuffer[4];
			switch (command)
			{
				case CommandReadyMessage:
					break;
				// The partner's session header is handed to the server, which may change the
				// version or refuse through the one-element arrays; the answer is a start-session
				// on acceptance or a session end with the returned reason.
				case CommandStartSession:
				{
					HandleStartSession();
					int[] version = new int[] { GetProtocolVersion() };
					bool[] accept = new bool[] { true };
					int[] reasonCode = new int[1];
					string[] reasonText = new string[] { "" };
					SendPreparedPacket(transferState.Prefix, Realm, GetProtocolVersion(), version, accept, reasonCode, reasonText);
					SetProtocolVersion(version[0]);
					if (accept[0])
					{
						SendCommand(CommandStartSession);
					}
					else
					{
						SendEndSessionWithReason(reasonCode[0], reasonText[0]);
					}
					break;
				}
				case CommandStartFile:
					HandleStartFile();
					break;
				case CommandStartFilePositive:
					HandleStartFilePositive();
					SendFileContents();
					break;
				case CommandStartFileNegative:
					HandleStartFileNegative();
					break;
				case CommandEndFilePositive:
					HandleEndFilePositive();
					break;
				case CommandEndFileNegative:
					transferState.IsRepeatable = false;
					FinishConnection();
					HandleEndFileNegative();
					break;
				case CommandAuthChallenge:
					HandleAuthenticationChallenge();
					break;
				case CommandSetCredit:
					break;
				case CommandEndToEndResponse:
					HandleEndToEndResponse();
					SendCommand(CommandReadyToReceive);
					break;
				// Starts session authentication: a 20-byte random challenge is encrypted for the
				// Sender certificate and sent as "A" with a 2-byte big-endian length, e.g. 300
				// bytes gives 1 and 44.
				case CommandSecurityChange:
				{
					if (Sender == null)
					{
						throw new ConnectionException(671, "Authentication failed: session authentication certificate is not set.");
					}
					byte[] challenge = new byte[20];
					CryptoHelper.FillRandomBytes(challenge);
					SmimeMessage message = new SmimeMessage(null, syncObject);
					message.SetApplyBase64(false);
					message.GetConfigValue("IncludeHeaders=false");
					message.GetConfigValue("IncludeInternalHeaders=false");
					message.SetContent(challenge);
					SessionHandler.CollectState<System.Collections.ArrayList, object>(message.GetRecipients(), Sender, 528, 629);
					switch (cipherSuite)
					{
						case CipherTripleDes:
							message.SetEncryptionAlgorithm("3DES");
							break;
						case CipherAes256:
							message.SetEncryptionAlgorithm("AESCBC256");
							break;
					}
					message.GenerateKeyParameters();
					byte[] encrypted = message.GetContent();
					PacketBuffer packet = new PacketBuffer(true);
					packet.WriteText("A");
					packet.WriteByteValue(encrypted.Length >> 8 & 255);
					packet.WriteByteValue(encrypted.Length & 255);
					packet.WriteBytes(encrypted);
					SendPacket(packet);
					// Kept so the authentication response handler can compare the partner's answer
					// with it.
					SendBuffer = challenge;
					break;
				}
				case CommandNegativeEndResponse:
					HandleNegativeEndResponse();
					SendCommand(CommandReadyToReceive);
					break;
				// A change-direction packet after a completed file sends the end response once
				// when the file was accepted; IsEncrypted is then cleared so it is not sent again.
				case CommandChangeDirection:
					if (IsEncrypted)
					{
						if (transferState.IsComposite)
						{
							endResponse.ReadFromReader(WriteStream);
							ChangeState(StateSendEndResponse);
						}
						IsEncrypted = false;
					}
					break;
				// IsNumeric releases SendEndToEndResponse.
				case CommandReadyToReceive:
					if (isSpeaker && sendChangeDirection)
					{
						SendCommand(CommandChangeDirection);
					}
					transferState.IsNumeric = true;
					break;
				case CommandEndSession:
					transferState.IsRepeatable = false;
					FinishConnection();
					HandleEndSession();
					break;
				// The partner closed the file: it is completed and acknowledged.
				case CommandEndFile:
					CompleteReceivedFile();
					SendCommand(CommandEndFilePositive);
					break;
				case CommandData:
					HandleData();
					break;
				// The 20 bytes after the command byte must equal the stored challenge; a match is
				// confirmed with a security-change packet.
				case CommandAuthResponse:
				{
					byte[] response = EncodingHelper.SliceBytes(ReceiveBuffer, 5, 20);
					if (!ByteBuffer5.ContentEquals(response, SendBuffer))
					{
						throw new ConnectionException(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
					}
					SendCommand(CommandSecurityChange);
					break;
				}
			}
		}

		/// <summary>
		/// After a change of direction, phase 7 (end response) and phase 6 with a refused file both
		/// return to phase 2; the server is notified whenever the new state allows sending a file.
		/// </summary>
		private void ToggleSpeaker()
		{
			isSpeaker = !isSpeaker;
			if (ErrorCount == 7)
			{
				ErrorCount = 2;
			}
			if (ErrorCount == 6 && !transferState.IsComposite)
			{
				ErrorCount = 2;
			}
			if (IsReadyToReceive())
			{
				OnSessionClosed();
			}
		}

		/// <summary>
		/// Each security feature requires protocol version 3 or higher as well as its own setting.
		/// </summary>
		private bool IsCompressionActive()
		{
			return IsSecure && Port >= 3;
		}

		private bool IsSecureAuthenticationActive()
		{
			return HasSecureAuthentication() && Port >= 3;
		}

		private bool IsSignedReceiptActive()
		{
			return signedReceipt && Port >= 3;
		}

		private bool IsSigningActive()
		{
			return (RetryCount == SecurityLevelSigned || RetryCount == SecurityLevelEncryptedAndSigned) && Port >= 3;
		}

		private bool IsEncryptionActive()
		{
			return (RetryCount == SecurityLevelEncrypted || RetryCount == SecurityLevelEncryptedAndSigned) && Port >= 3;
		}

		private bool IsFileSecurityActive()
		{
			return RetryCount != SecurityLevelNone && Port >= 3;
		}

		/// <summary>
		/// With routing allowed, a file counts as routed when the recipient code does not match the
		/// sender name per TextHelper2.Matches; routed files are passed on without security
		/// processing or hash checks.
		/// </summary>
		private bool IsRoutingThrough()
		{
			if (server != null && server.GetAllowRouting())
			{
				return !TextHelper2.Matches<string, string>(GetRecipientCode(), GetSenderName(), 157, 170);
			}
			return false;
		}

		private bool UseSimplifiedTransferEvents()
		{
			return server != null && server.GetSimplifyTransferEvent();
		}

		/// <summary>
		/// Size in whole kilobytes, truncated, from the upload stream or the file named by Label;
		/// on failure the error is reported with 688 and 0 is returned.
		/// </summary>
		private int GetFileSizeKb()
		{
			if (CurrentPacket != null)
			{
				try
				{
					return CurrentPacket.GetAvailable() / 1024;
				}
				catch (Exception ex)
				{
					OnResult(688, TransferPump.ReplaceText<string, string, string>("Failed to get the size of upload stream.(", ConnectionException.GetExceptionText(ex), ")", 'Ư', 'Ƥ'));
					return 0;
				}
			}

			try
			{
				return (int)(new FileWrapper(Label).Length / 1024L);
			}
			catch (Exception ex)
			{
				OnResult(688, TransferPump.ReplaceText<string, string, string>("Failed to get the size of sending file.(", ConnectionException.GetExceptionText(ex), ")", 'ʔ', 'ʟ'));
				return 0;
			}
		}

		/// <summary>
		/// Fills the outgoing start-file header from the current settings; version 3 adds size,
		/// security, cipher, compression, envelope, signed-receipt and description fields.
		/// </summary>
		private void BuildStartFileHeader()
		{
			ReadStream.ResetFields();
			ReadStream.SetVirtualFileName(virtualFileName);
			ReadStream.ApplyTimestamp(CipherState, Port);
			ReadStream.SetOriginator(transferState.FieldCode);
			ReadStream.SetDestination(transferState.FieldDescription);
			// Secured or compressed data is sent as unstructured, format 0, and the record size
			// follows the same rule.
			ReadStream.SetFormatIndex(IsFileSecurityActive() || IsCompressionActive() ? 0 : transferState.Precision);
			ReadStream.SetMaxRecordSize(OdetteFtpHelper.GetBufferSize(transferState.Precision, IsCompressionActive() || IsFileSecurityActive(), transferState.MinLength));
			if (EncodeStream.GetStringLength<string>(sendingFileDateTime, 218, 237) > 0)
			{
				ReadStream.ApplyTimestampText(sendingFileDateTime, Port);
			}

			if (Port != 3)
			{
				// Sizes are rounded up by one, e.g. 2500 bytes is 2 KB plus 1, giving 3.
				ReadStream.SetFileSize(GetFileSizeKb() + 1);
				ReadStream.SetRestartPosition(transferState.MaxLength);
			}
			else
			{
				ReadStream.SetFileSize(GetFileSizeKb() + 1);
				ReadStream.SetOriginalSize(GetFileSizeKb() + 1);
				ReadStream.SetRestartPosition(transferState.MaxLength);
				ReadStream.SetSecurityLevel(RetryCount);
				if (IsFileSecurityActive() || IsSignedReceiptActive())
				{
					switch (cipherSuite)
					{
						case CipherTripleDes:
							ReadStream.SetCipherSelection(1);
							break;
						case CipherAes256:
							ReadStream.SetCipherSelection(2);
							break;
					}
				}
				else
				{
					ReadStream.SetCipherSelection(0);
				}
				ReadStream.SetCompression(IsCompressionActive() ? 1 : 0);
				if (IsFileSecurityActive() || IsCompressionActive())
				{
					ReadStream.SetEnvelopingFormat(1);
				}
				else
				{
					ReadStream.SetEnvelopingFormat(0);
				}
				ReadStream.SetSignedFlag(IsSignedReceiptActive() ? "Y" : "N");
				ReadStream.SetFileDescription(Location);
			}
		}

		/// <summary>
		/// Every outgoing packet gets its header, goes out in full and then passes through
		/// LogPacket, which updates the phase and speaker flag.
		/// </summary>
		private void SendPacket(PacketBuffer packet)
		{
			packet.WriteHeader();
			SendRawAll(packet.buffer, 1);
			LogPacket(1, packet.buffer);
		}

		private StreamWrapper PrepareUploadStream(StreamWrapper stream)
		{
			// Routed files go out exactly as received; others get signing, compression and
			// encryption as configured.
			return IsRoutingThrough() ? stream : ApplyOutboundSecurity(stream, "", false);
		}

		/// <summary>
		/// Runs the stages sign, compress, encrypt in that order, each writing a temp file next to
		/// basePath and reading it back, so decoding must undo them in reverse; each stage deletes
		/// the previous intermediate file.
		/// </summary>
		private StreamWrapper ApplyOutboundSecurity(StreamWrapper stream, string fileName, bool keepResult)
		{
			string basePath = "";
			string currentPath = "";
			if (IsFileSecurityActive() || IsCompressionActive())
			{
				// A temp base path is needed only when some stage will run; with no stage active
				// currentPath stays "" and the stream is returned unchanged.
				basePath = OdetteFtpHelper.ReadFileViaTempCopy(Password, fileName);
			}

			// Signing uses certificate 3 and writes "<basePath>.signed".
			if (IsSigningActive())
			{
				if (GetCertificate(3) == null)
				{
					throw new ConnectionException(ErrorNoSigningCertificate, "No certificate was specified.");
				}
				FileWriteStream signedOutput = new FileWriteStream(PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".signed", 905, 942));
				SmimeMessage signer = new SmimeMessage(null, new object());
				signer.SetApplyBase64(false);
				signer.GetConfigValue("IncludeHeaders=false");
				signer.GetConfigValue("IncludeInternalHeaders=false");
				signer.SetIncludeCertChain(false);
				signer.SetSigningId(GetCertificate(3));
				signer.SetInputStream(stream);
				signer.SetOutputStream(signedOutput);
				signer.SignMultipart();
				stream.Flush();
				signedOutput.Flush();
				if (EncodeStream.GetStringLength<string>(currentPath, 486, 465) > 0)
				{
					new FileWrapper(currentPath).TryRemove();
				}
				currentPath = PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".signed", 83, 116);
				stream = new FileReadStream(currentPath);
			}

			// Compression copies the wrapped stream in blocks of SessionBase.MaxBufferSize into
			// "<basePath>.compressed".
			if (IsCompressionActive())
			{
				FileWriteStream compressedOutput = new FileWriteStream(PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".compressed", 760, 735));
				stream = new CompressingStream(stream, "");
				int read = 0;
				byte[] chunk = new byte[SessionBase.MaxBufferSize];
				while ((read = stream.ReadBlock(chunk, 0, chunk.Length)) > 0)
				{
					compressedOutput.WriteBlock(chunk, 0, read);
				}
				stream.Flush();
				compressedOutput.Flush();
				if (EncodeStream.GetStringLength<string>(currentPath, 371, 324) > 0)
				{
					new FileWrapper(currentPath).TryRemove();
				}
				currentPath = PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".compressed", 0, 39);
				stream = new FileReadStream(currentPath);
			}

			// Encryption addresses every set recipient among InputQueue and Receiver and throws
			// 685 when neither is set.
			if (IsEncryptionActive())
			{
				if (InputQueue == null && Receiver == null)
				{
					throw new ConnectionException(ErrorNoEncryptionCertificate, "No certificate was specified.");
				}
				FileWriteStream encryptedOutput = new FileWriteStream(PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".encrypted", 860, 891));
				SmimeMessage encryptor = new SmimeMessage(null, new object());
				encryptor.SetApplyBase64(false);
				encryptor.GetConfigValue("IncludeHeaders=false");
				encryptor.GetConfigValue("IncludeInternalHeaders=false");
				encryptor.SetInputStream(stream);
				encryptor.SetOutputStream(encryptedOutput);
				if (InputQueue != null)
				{
					SessionHandler.CollectState<System.Collections.ArrayList, object>(encryptor.GetRecipients(), InputQueue, 146, 247);
				}
				if (Receiver != null)
				{
					SessionHandler.CollectState<System.Collections.ArrayList, object>(encryptor.GetRecipients(), Receiver, 515, 614);
				}
				switch (cipherSuite)
				{
					case CipherTripleDes:
						encryptor.SetEncryptionAlgorithm("3DES");
						break;
					case CipherAes256:
						encryptor.SetEncryptionAlgorithm("AESCBC256");
						break;
				}
				encryptor.GenerateKeyParameters();
				stream.Flush();
				encryptedOutput.Flush();
				if (EncodeStream.GetStringLength<string>(currentPath, 241, 198) > 0)
				{
					new FileWrapper(currentPath).TryRemove();
				}
				currentPath = PathAndCryptoSupport.JoinPaths<string, string>(basePath, ".encrypted", 636, 603);
				stream = new FileReadStream(currentPath);
			}

			// For EncodeFile the final file is copied as "<fileName>.processed" in its own
			// directory, Host gets the resulting path and no stream is returned.
			if (keepResult)
			{
				stream.Flush();
				FileWrapper result = new FileWrapper(currentPath);
				result.TryCopyTo(new FileWrapper(System.IO.Path.Combine(result.GetDirectory(), fileName + ".processed")));
				Host = result.GetPathOrFallback();
				stream = null;
			}
			else
			{
				// The temp path is kept so SendFileContents can delete it after sending.
				transferState.FieldName = currentPath;
			}
			return stream;
		}

		/// <summary>
		/// Called after a positive start-file answer; streams the file as data packets under the
		/// partner's buffer size, keeps the signed-receipt hash and byte and record counts, then
		/// reports the end and sends the end-file command.
		/// </summary>
		private void SendFileContents()
		{
			Serializer.ResetCapacity();
			bytesSent = 0L;
			string dateTime = GetSendingDateTime();
			SendFileStart(1, new string[] { Label }, virtualFileName, dateTime, ReadStream.GetDestination(), ReadStream.GetOriginator());
			StreamWrapper source = CurrentPacket;
			try
			{
				try
				{
					// Source order: the stream from Send, then raw bytes from SendRaw, then the
					// file named by Label.
					if (source == null && uploadData != null)
					{
						source = new ByteArrayStream(uploadData);
					}
					else if (source == null)
					{
						source = new FileReadStream(Label);
					}
					// The hash covers the bytes actually sent, so it must be created before
					// security processing changes the stream.
					if (IsSignedReceiptActive() && !IsRoutingThrough())
					{
						ReadStream.CreateHasher();
					}
					source = PrepareUploadStream(source);
					int creditIndex = 1;
					int read = 0;
					bytesSent = recordCount = 0;
					int recordSize = OdetteFtpHelper.GetBufferSize(transferState.Precision, IsCompressionActive() || IsFileSecurityActive(), transferState.MinLength);
					// Each read takes one record when a record size applies, otherwise up to 4096
					// bytes.
					byte[] chunk = recordSize > 0 ? new byte[recordSize] : new byte[4096];
					int formatIndex = IsFileSecurityActive() || IsCompressionActive() ? 0 : transferState.Precision;
					source = new BufferedReadStream3(source);
					PacketBuffer packet = new PacketBuffer(true);
					packet.WriteText("D");
					while (true)
					{
						read = source.Read(chunk);
						// Only a negative read ends the loop.
						if (read < 0)
						{
							break;
						}
						int offset = 0;
						int bufferSize = Mode.GetDataBufferSize();
						bytesSent += read;
						while (offset < read)
						{
							// An abort cleared the flag: the file is closed with an end-file
							// command and the rest is not sent.
							if (!IsAuthenticated)
							{
								SendCommand(CommandEndFile);
								return;
							}
							// A subrecord holds at most 63 bytes, the 6-bit length limit, and
							// never more than fits the packet, e.g. a 100-byte chunk with room
							// left gives 63, then 37.
							int length = MathHelper.ComputeMinimum(63, read - offset, 762, 764);
							length = MathHelper.ComputeMinimum(length, bufferSize - (packet.PayloadLength() + 1), 926, 920);
							// For record formats the last subrecord of a read ends the record; for
							// unstructured data the flag instead marks the last subrecord before
							// the buffered stream is empty.
							bool endOfRecord = recordSize != 0 && offset + length >= read;
							if (endOfRecord)
							{
								recordCount++;
							}
							if (formatIndex == 0)
							{
								endOfRecord = !((BufferedReadStream3)source).HasBufferedData();
							}
							packet.WriteByte(BuildSubrecordHeader(endOfRecord, false, length));
							if (IsSignedReceiptActive() && !IsRoutingThrough())
							{
								ReadStream.HashBytes(EncodingHelper.SliceBytes(chunk, offset, length));
							}
							packet.WriteRange(chunk, offset, length);
							offset += length;
							// A full packet goes out under the session lock; the progress event
							// reports bytes packed so far, e.g. after reading 4096 bytes with 1000
							// packed it reports 1000.
							if (packet.PayloadLength() >= bufferSize)
							{
								object syncRoot = syncObject;
								MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot, 'ʌ', 677);
								try
								{
									SendPacket(packet);
								}
								finally
								{
									ResponseWrapper.ReleaseLock<object>(syncRoot, 'Ƿ', 496);
								}
								int remaining = read - offset;
								SendDataChunk(1, virtualFileName, dateTime, ReadStream.GetDestination(), ReadStream.GetOriginator(), bytesSent - remaining, SessionBase.emptyBytes);
								if (creditIndex == GetCreditCount())
								{
									creditIndex = 1;
								}
								else
								{
									creditIndex++;
								}
								packet = new PacketBuffer(true);
								packet.WriteText("D");
							}
						}
					}
					// A packet holding more than the "D" command byte is still waiting to be sent.
					if (packet.PayloadLength() > 1)
					{
						SendPacket(packet);
						SendDataChunk(1, virtualFileName, dateTime, ReadStream.GetDestination(), ReadStream.GetOriginator(), bytesSent, SessionBase.emptyBytes);
						if (creditIndex == GetCreditCount())
						{
							creditIndex = 1;
						}
						else
						{
							creditIndex++;
						}
					}
				}
				catch (Exception ex)
				{
					throw new ConnectionException(ErrorFileProcessing, PathAndCryptoSupport.JoinPaths<string, string>("Error sending files specified: ", ConnectionException.GetExceptionText(ex), 170, 141));
				}
			}
			finally
			{
				// The source and any temp file from security processing are closed and deleted
				// only when the server asks streams to be closed after transfer.
				if (source != null && server.closeStreamAfterTransfer)
				{
					try
					{
						source.Flush();
						if (AddSignedElementId(transferState.FieldName) > 0)
						{
							new FileWrapper(transferState.FieldName).TryRemove();
						}
					}
					catch (System.IO.IOException)
					{
					}
					source = null;
				}
				if (IsSignedReceiptActive() && !IsRoutingThrough())
				{
					ReadStream.FinishHash();
				}
			}
			// Reached only after the whole file was sent; the early return on abort skips this
			// event.
			SendFileEnd(1, virtualFileName, dateTime, ReadStream.GetDestination(), ReadStream.GetOriginator(), bytesSent, ReadStream.GetRecordText(), new bool[] { true });
			SendCommand(CommandEndFile);
		}

		/// <summary>
		/// Subrecord header byte: bit 7 ends a record, bit 6 marks compression, the low 6 bits hold
		/// the length, e.g. end of record with 40 bytes gives 128 + 40 = 168.
		/// </summary>
		private byte BuildSubrecordHeader(bool endOfRecord, bool compressed, int length)
		{
			int value = 0;
			value += endOfRecord ? 128 : 0;
			value += compressed ? 64 : 0;
			value += length & 63;
			return (byte)value;
		}

		/// <summary>
		/// The mapper is reset after sending so a later session end does not reuse this reason.
		/// </summary>
		private void SendEndSessionWithReason(int reasonCode, string reasonText)
		{
			PacketBuffer packet = new PacketBuffer(true);
			transferState.Mapper.SetEsidCode(reasonCode);
			transferState.Mapper.SetEsidKey(reasonText);
			transferState.Mapper.WriteEsid(packet, Port);
			SendPacket(packet);
			transferState.Mapper.Reset();
		}

		/// <summary>
		/// Builds and sends one command packet from the current fields; any failure while building
		/// or sending is reported as 678.
		/// </summary>
		private void SendCommand(int command)
		{
			// Negative end responses need version 2 or higher; this check throws 688 directly,
			// outside the 678 wrapping.
			if (command == CommandNegativeEndResponse && Port < 2)
			{
				throw new ConnectionException(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}

			PacketBuffer packet = new PacketBuffer(true);
			try
			{
				switch (command)
				{
					case CommandReady:
						packet.WriteText("IODETTE FTP READY ");
						packet.WriteBytes(SessionBase.crLfBytesCr);
						packet.WriteHeader();
						break;
					case CommandStartSession:
						Mode.WriteRecord(packet);
						break;
					case CommandStartFile:
						ReadStream.WriteHeaderTo(packet, Port);
						break;
					case CommandChangeDirection:
						packet.WriteText("R");
						break;
					case CommandSetCredit:
						packet.WriteText("C");
						packet.WriteBoundedString("", 2, "Reserved");
						break;
					case CommandStartFilePositive:
						packet.WriteText("2");
						if (Port == 3)
						{
							packet.WriteNumericText(0L, 17, "");
						}
						else
						{
							packet.WriteNumericText(0L, 9, "");
						}
						break;
					case CommandStartFileNegative:
						packet.WriteText("3");
						packet.WriteText(Domain);
						packet.WriteText(IsConnected ? "Y" : "N");
						// Version 3 adds the answer reason text with its length as 3 digits.
						if (Port == 3)
						{
							packet.WriteNumericText((long)EncodeStream.GetStringLength<string>(transferState.Suffix, 16, 39), 3, "Answer Reason Length");
							packet.WriteText(transferState.Suffix);
						}
						break;
					case CommandEndFileNegative:
						packet.WriteText("5");
						packet.WriteNumericText(99L, 2, "");
						break;
					case CommandEndFilePositive:
						packet.WriteText("4");
						packet.WriteText(transferState.IsComposite ? "Y" : "N");
						// A refused file (answer "N") returns the phase to 2.
						if (!transferState.IsComposite)
						{
							ErrorCount = 2;
						}
						break;
					// Record and byte counts use 17-digit fields under version 3 and 9 and 12
					// digits otherwise.
					case CommandEndFile:
						if (Port == 3)
						{
							packet.WriteText("T");
							packet.WriteNumericText((long)recordCount, 17, "");
							packet.WriteNumericText(bytesSent, 17, "Total Sent");
						}
						else
						{
							packet.WriteText("T");
							packet.WriteNumericText((long)recordCount, 9, "");
							packet.WriteNumericText(bytesSent, 12, "Total Sent");
						}
						break;
					case CommandReadyToReceive:
						packet.WriteText("P");
						break;
					case CommandEndSession:
						transferState.Mapper.WriteEsid(packet, Port);
						transferState.Mapper.Reset();
						break;
					case CommandEndToEndResponse:
					{
						CertificateRecord signer = IsSignedReceiptActive() ? GetCertificate(4) : null;
						endResponse.WriteVirtualFile(packet, Port, signer, syncObject, IsRoutingThrough());
						break;
					}
					case CommandNegativeEndResponse:
					{
						CertificateRecord signer = IsSignedReceiptActive() ? GetCertificate(4) : null;
						endResponse.WriteResponse(packet, Port, signer, syncObject, IsRoutingThrough());
						break;
					}
					case CommandSecurityChange:
						packet.WriteText("J");
						break;
				}
				SendPacket(packet);
			}
			catch (Exception ex)
			{
				throw new ConnectionException(678, PathAndCryptoSupport.JoinPaths<string, string>("Error building packet to send: ", ConnectionException.GetExceptionText(ex), 655, 680));
			}
		}

		/// <summary>
		/// StopNegotiation runs only when IsOftpVersionAtLeast3 holds; the socket is then
		/// disconnected.
		/// </summary>
		private void FinishConnection()
		{
			if (IsOftpVersionAtLeast3())
			{
				StopNegotiation();
			}
			Disconnect();
		}

		/// <summary>
		/// Takes version, partner SSID, password, buffer size and credit from the partner's
		/// start-session; buffer size and credit are copied into this side's header so both sides
		/// use them.
		/// </summary>
		private void HandleStartSession()
		{
			transferState.Converter.ParseRecord(ReceiveBuffer, 4);
			SetProtocolVersion(transferState.Converter.GetPacketType());
			transferState.Prefix = transferState.Converter.GetRemoteSsid();
			Realm = transferState.Converter.GetRemotePassword();
			Mode.SetDataBufferSize(transferState.Converter.GetDataBufferSize());
			if (transferState.Converter.GetCreditCount() > MaxCreditCount)
			{
				throw new ConnectionException(671, "OFTP protocol error.");
			}
			SetCreditCount(transferState.Converter.GetCreditCount());
			// Only version 3 carries the secure authentication flag.
			if (Port == 3)
			{
				SetSecureAuthentication(transferState.Converter.IsConfirmed());
			}
		}

		/// <summary>
		/// The challenge length is read big-endian from bytes 5 and 6 and the challenge from byte
		/// 7; it is processed with certificates 1 and 10 and returned in an "S" packet, and any
		/// failure is reported and thrown as 671.
		/// </summary>
		private void HandleAuthenticationChallenge()
		{
			int length = PacketBuffer.ToInt16Big(ReceiveBuffer[5], ReceiveBuffer[6]);
			byte[] challenge = EncodingHelper.SliceBytes(ReceiveBuffer, 7, length);
			SmimeMessage message = new SmimeMessage(null, syncObject);
			try
			{
				message.SetContent(challenge);
				message.SetSigningId(GetCertificate(1));
				message.SetRecipient(GetCertificate(10));
				message.GetConfigValue("parseInternalHeaders=false");
				message.GetSigningCertificate();
			}
			catch (Exception ex)
			{
				OnResult(671, PathAndCryptoSupport.JoinPaths<string, string>("Authentication failed: ", ConnectionException.GetExceptionText(ex), 4, 35));
				throw new ConnectionException(671, PathAndCryptoSupport.JoinPaths<string, string>("Authentication failed: ", ConnectionException.GetExceptionText(ex), 366, 329));
			}
			PacketBuffer packet = new PacketBuffer(true);
			packet.WriteText("S");
			packet.WriteBytes(message.GetContent());
			SendPacket(packet);
		}

		/// <summary>
		/// Handles an incoming file offer: reads the header, picks the local path, asks the server
		/// whether to accept, and answers positively or negatively.
		/// </summary>
		private void HandleStartFile()
		{
			// Marks a file reception in progress; HandleData ignores data until this is set.
			IsCompressed = true;
			IsEncrypted = false;
			WriteStream.ParseHeader(ReceiveBuffer, 4, Port);
			transferState.FieldDescription = WriteStream.GetOriginator();
			transferState.FieldCode = WriteStream.GetDestination();
			transferState.Precision = WriteStream.GetFormatIndex();
			// Record formats F and V restart the received record count.
			if (transferState.Precision == 2 || transferState.Precision == 3)
			{
				recordCount = 0;
			}
			transferState.MinLength = WriteStream.GetMaxRecordSize();
			if (Port == 3)
			{
				transferState.MaxLength = WriteStream.GetRestartPosition();
				RetryCount = WriteStream.GetSecurityLevel();
				IsSecure = WriteStream.GetCompression() == 1;
				signedReceipt = EncodingHelper.EqualsIgnoreCaseText(WriteStream.GetSignedFlag(), "Y");
				Location = WriteStream.GetFileDescription();
			}
			else
			{
				transferState.MaxLength = WriteStream.GetRestartPosition();
			}

			// Without a local directory the local file slot stays empty, and WriteReceivedData
			// then opens no file.
			if (EncodeStream.GetStringLength<string>(Token, 942, 921) <= 0)
			{
				transferState.AllowedValues[0] = "";
			}
			else
			{
				string localPath = PathAndCryptoSupport.JoinPaths<string, string>(Token, WriteStream.ExpandTokens(server.GetMaxLineLength()), 234, 205);
				// A file name that resolves outside the local directory is refused with 679 before
				// any file is created.
				if (!IsWithinDirectory(Token, localPath))
				{
					throw new ConnectionException(ErrorFileProcessing, "Error processing file: the local file path is outside the local directory.");
				}
				transferState.AllowedValues[0] = localPath;
			}
			if (IsSignedReceiptActive() && !IsRoutingThrough())
			{
				WriteStream.CreateHasher();
			}

			// The server may change acceptance, local path, overwrite and reason through these
			// one-element arrays and transferState.AllowedValues.
			bool[] accept = new bool[] { true };
			bool[] overwrite = new bool[1];
			int[] reasonCode = new int[1];
			string[] reasonText = new string[] { "" };
			SendFileHeader(WriteStream.GetVirtualFileName(), WriteStream.ResolveFileTime(server.GetTimeoutValue()), WriteStream.GetDestination(), WriteStream.GetOriginator(), accept, transferState.AllowedValues, overwrite, reasonCode, reasonText);
			transferState.IsRequired = overwrite[0];
			Domain = "";
			// A refusal uses the server's reason code and text, or a default text for the code; an
			// accepted file that exists without overwrite is refused with code 13.
			if (!accept[0])
			{
				Domain = OdetteFtpHelper.FormatDirectoryCode(reasonCode[0]);
				transferState.Suffix = reasonText[0];
				if (transferState.Suffix == null || EncodeStream.GetStringLength<string>(transferState.Suffix, 869, 850) == 0)
				{
					transferState.Suffix = OdetteFtpHelper.ParseReasonText(Domain);
				}
			}
			else if (!overwrite[0] && new FileWrapper(transferState.AllowedValues[0]).Exists())
			{
				Domain = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", 13, 964, 969);
				transferState.Suffix = "File exists and overwrite is set to false.";
			}

			// A non-empty reason code means refusal.
			if (EncodeStream.GetStringLength<string>(Domain, 102, 81) > 0)
			{
				SendCommand(CommandStartFileNegative);
			}
			else
			{
				SendFileStart(0, transferState.AllowedValues, WriteStream.GetVirtualFileName(), WriteStream.ResolveFileTime(server.GetTimeoutValue()), WriteStream.GetDestination(), WriteStream.GetOriginator());
				dataPacketCount = 0;
				SendCommand(CommandStartFilePositive);
			}
		}

		/// <summary>
		/// Compares full paths case-insensitively after adding a trailing separator to the base, so
		/// "C:\in\..\x" fails and "C:\inbox\a" does not match "C:\in"; any path error counts as
		/// outside.
		/// </summary>
		private static bool IsWithinDirectory(string directory, string path)
		{
			try
			{
				string basePath = System.IO.Path.GetFullPath(directory);
				if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
				{
					basePath += System.IO.Path.DirectorySeparatorChar;
				}
				string fullPath = System.IO.Path.GetFullPath(path);
				return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void HandleStartFilePositive()
		{
			EncodingHelper.DecodePlatformRange(ReceiveBuffer, 5, ReceiveBuffer.Length - 5);
		}

		/// <summary>
		/// Reads the reason from bytes 5 and 6 and the retry flag from byte 7; every path ends in a
		/// ConnectionException 671 that ChangeState stores.
		/// </summary>
		private void HandleStartFileNegative()
		{
			int reasonCode = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 5, 2), 357, 308);
			string retryFlag = EncodingHelper.DecodePlatformRange(ReceiveBuffer, 7, 1);
			// A "y" in any case sets the retry flag read by IsCompressed3.
			if (EncodingHelper.EqualsIgnoreCaseText(retryFlag, "y"))
			{
				transferState.IsOptional = true;
			}
			// Under version 3 a non-zero text length in bytes 8 to 10 puts the partner's text
			// after the code, e.g. "13: text".
			if (Port == 3)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 8, 3), 478, 399);
				if (length > 0)
				{
					string reasonText = EncodingHelper.DecodePlatformRange(ReceiveBuffer, 11, length);
					throw new ConnectionException(671, Asn1BitString.JoinValues<object, object, object>(reasonCode, ": ", reasonText, 90, 58));
				}
			}
			string message = OdetteFtpHelper.GetFileErrorText(reasonCode);
			if (reasonCode == 13)
			{
				message = "File exists and overwrite is set to false.";
			}
			throw new ConnectionException(671, message);
		}

		/// <summary>
		/// An answer "Y" or the server's change-direction-after-answer option hands the turn over;
		/// otherwise phase 2 lets the next file be sent.
		/// </summary>
		private void HandleEndFilePositive()
		{
			string answer = EncodingHelper.DecodePlatformRange(ReceiveBuffer, 5, 1);
			bool forceChangeDirection = server != null && server.GetSendCdAfterEfpa();
			if (TextHelper2.Matches<string, string>(answer, "Y", 415, 424) || forceChangeDirection)
			{
				SendCommand(CommandChangeDirection);
			}
			else
			{
				ErrorCount = 2;
			}
		}

		/// <summary>
		/// Reports the received end response to the server, then checks the returned hash against
		/// the received payload and verifies the signature with transferState.Validator; failures
		/// are reported, not thrown.
		/// </summary>
		private void HandleEndToEndResponse()
		{
			transferState.Formatter.ParseVirtualFile(ReceiveBuffer, 4, Port);
			SetSenderName(transferState.Formatter.GetDestination());
			SetSessionUser(transferState.Formatter.GetOriginator());
			string[] hashes = new string[] { transferState.Formatter.GetPayloadText() };
			SendFileMetadata(transferState.Formatter.GetVirtualFileName(), transferState.Formatter.BuildFileLabel(server.GetTimeoutValue()), transferState.Formatter.GetFileId(), transferState.Formatter.GetDestination(), transferState.Formatter.GetOriginator(), transferState.Formatter.GetCreator(), transferState.Formatter.GetReasonCode(), transferState.Formatter.GetReasonText(), hashes, transferState.Formatter.GetSecondaryText(), 0);
			// The hash comes from the array after the server callback, which may replace it.
			byte[] hash = EncodingHelper.DecodeBase64ToBytes(hashes[0]);
			byte[] signature = transferState.Formatter.GetSecondaryPayload();
			// An empty hash or a routed file skips both checks.
			if (hash.Length > 0 && !IsRoutingThrough())
			{
				if (!ByteBuffer5.ContentEquals(hash, transferState.Formatter.GetPayloadBytes()))
				{
					OnResult(ErrorInvalidHash, "Invalid hash.");
				}
				try
				{
					SmimeMessage verifier = new SmimeMessage(null, syncObject);
					verifier.SetApplyBase64(false);
					verifier.SetContent(signature);
					verifier.SetVerifiedSigner(transferState.Validator);
					verifier.GetConfigValue("parseInternalHeaders=false");
					verifier.GetSignatureAlgorithm();
				}
				catch (Exception ex)
				{
					OnResult(ErrorVerification, ConnectionException.GetExceptionText(ex));
				}
			}
		}

		/// <summary>
		/// Same checks as the positive response, followed by a 671 report carrying the abort text
		/// for the partner's reason code unless the file is routed.
		/// </summary>
		private void HandleNegativeEndResponse()
		{
			transferState.Formatter.ParseLongFormat(ReceiveBuffer, 4, Port);
			SetSenderName(transferState.Formatter.GetDestination());
			SetSessionUser(transferState.Formatter.GetOriginator());
			string[] hashes = new string[] { transferState.Formatter.GetPayloadText() };
			SendFileMetadata(transferState.Formatter.GetVirtualFileName(), transferState.Formatter.BuildFileLabel(server.GetTimeoutValue()), transferState.Formatter.GetFileId(), transferState.Formatter.GetDestination(), transferState.Formatter.GetOriginator(), transferState.Formatter.GetCreator(), transferState.Formatter.GetReasonCode(), transferState.Formatter.GetReasonText(), hashes, transferState.Formatter.GetSecondaryText(), 0);
			byte[] hash = EncodingHelper.DecodeBase64ToBytes(hashes[0]);
			byte[] signature = transferState.Formatter.GetSecondaryPayload();
			if (hash.Length > 0 && !IsRoutingThrough())
			{
				if (!ByteBuffer5.ContentEquals(hash, transferState.Formatter.GetPayloadBytes()))
				{
					OnResult(ErrorInvalidHash, "Invalid hash.");
				}
				try
				{
					SmimeMessage verifier = new SmimeMessage(null, syncObject);
					verifier.SetApplyBase64(false);
					verifier.SetContent(signature);
					verifier.SetVerifiedSigner(transferState.Validator);
					verifier.GetConfigValue("parseInternalHeaders=false");
					verifier.GetSignatureAlgorithm();
				}
				catch (Exception ex)
				{
					OnResult(ErrorVerification, ConnectionException.GetExceptionText(ex));
				}
			}
			if (!IsRoutingThrough())
			{
				OnResult(671, OdetteFtpHelper.GetSessionAbortText(transferState.Formatter.GetReasonCode()));
			}
		}

		/// <summary>
		/// Maps the reason in bytes 5 and 6 to a message, adds the partner's text under version 3,
		/// and reports it; reason 9 is reported as 201, which ChangeStateCore answers with
		/// SwitchConnection.
		/// </summary>
		private void HandleEndSession()
		{
			int reasonCode = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 5, 2), 335, 286);
			string message = "";
			switch (reasonCode)
			{
				case 1:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Command not recognized.", 972, 1003);
					break;
				case 2:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Protocol violation.", 748, 715);
					break;
				case 3:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Invalid client SSID code.", 364, 331);
					break;
				case 4:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Invalid client password.", 310, 273);
					break;
				case 5:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Local site emergency close down.", 83, 116);
					break;
				case 6:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Command contained invalid data.", 215, 240);
					break;
				case 7:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Exchange Buffer size error.", 205, 234);
					break;
				case 8:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Resources not available.", 853, 882);
					break;
				case 9:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Timeout.", 965, 994);
					break;
				case 10:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Mode or capabilities incompatible.", 457, 494);
					break;
				case 11:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Invalid challenge response.", 669, 698);
					break;
				case 12:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Secure authentication requirements incompatible", 85, 114);
					break;
				case 99:
					message = PathAndCryptoSupport.JoinPaths<string, string>(message, "Unspecified OFTP protocol error.", 226, 197);
					break;
			}

			// The text length sits in bytes 7 to 9 and the text starts at byte 10; a packet of 10
			// bytes or less carries none.
			if (Port == 3 && ReceiveBuffer.Length > 10)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 7, 3), 284, 333);
				string reasonText = EncodingHelper.DecodePlatformRange(ReceiveBuffer, 10, length);
				if (EncodeStream.GetStringLength<string>(reasonText, 550, 529) > 0)
				{
					message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(message, " (", reasonText, ")", 'ý', 217);
				}
			}

			// Reasons not listed are not reported, but the send wait is still released.
			switch (reasonCode)
			{
				case 3:
					OnResult(ErrorInvalidSsid, message);
					break;
				case 4:
					OnResult(ErrorInvalidPassword, message);
					break;
				case 9:
					OnResult(201, message);
					break;
				case 1:
				case 2:
				case 5:
				case 6:
				case 7:
				case 8:
				case 10:
				case 11:
				case 12:
				case 99:
					OnResult(671, message);
					break;
			}
			transferState.IsRepeatable = false;
		}

		/// <summary>
		/// The message starts with "[EFNA:" and the code, e.g. reason 3 gives "[EFNA:3] " followed
		/// by the text for 3.
		/// </summary>
		private void HandleEndFileNegative()
		{
			int reasonCode = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 5, 2), 908, 989);
			string message = Asn1BitString.JoinValues<object, object, object>("[EFNA:", reasonCode, "] ", 966, 934);
			message = PathAndCryptoSupport.JoinPaths<string, string>(message, OdetteFtpHelper.GetExtendedFileErrorText(reasonCode), 1003, 972);
			if (Port == 3 && ReceiveBuffer.Length > 10)
			{
				int length = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(ReceiveBuffer, 7, 3), 505, 424);
				string reasonText = EncodingHelper.DecodePlatformRange(ReceiveBuffer, 10, length);
				if (EncodeStream.GetStringLength<string>(reasonText, 511, 456) > 0)
				{
					message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(message, " (", reasonText, ")", 'Ȫ', 526);
				}
			}
			OnResult(671, message);
			transferState.IsRepeatable = false;
		}

		/// <summary>
		/// These decode the subrecord header built by BuildSubrecordHeader.
		/// </summary>
		private static int GetSubrecordLength(byte[] header)
		{
			return header[0] & 63;
		}

		private static bool IsEndOfRecord(byte[] header)
		{
			return (header[0] & 128) == 128;
		}

		private static bool IsCompressedSubrecord(byte[] header)
		{
			return (header[0] & 64) == 64;
		}

		/// <summary>
		/// Writes each subrecord of a data packet to the local file and returns a credit packet
		/// after every credit-count packets.
		/// </summary>
		private void HandleData()
		{
			// Data without a file in progress completes the file once, unless CompleteReceivedFile
			// already ran.
			if (!IsCompressed)
			{
				if (!IsEncrypted)
				{
					CompleteReceivedFile();
				}
				return;
			}

			// Checked while no file is open yet, so an existing local file stops the transfer
			// before anything is written unless overwrite is set.
			if (Options == null && !transferState.IsRequired && EncodeStream.GetStringLength<string>(transferState.AllowedValues[0], 427, 412) > 0 && new FileWrapper(transferState.AllowedValues[0]).Exists())
			{
				throw new ConnectionException(ErrorLocalFileExists, "Local file exists and overwrite is set to false.");
			}

			dataPacketCount++;
			// Subrecords start after the 4-byte header and the "D" command byte.
			int offset = 5;
			while (offset < ReceiveBuffer.Length)
			{
				if (!IsCompressed)
				{
					if (!IsEncrypted)
					{
						CompleteReceivedFile();
					}
					return;
				}
				// Only the low 6 bits give the length; the end-of-record and compression bits are
				// not read here.
				int length = GetSubrecordLength(EncodingHelper.SliceBytes(ReceiveBuffer, offset, 1));
				offset++;
				if (IsSignedReceiptActive() && !IsRoutingThrough())
				{
					WriteStream.HashBytes(EncodingHelper.SliceBytes(ReceiveBuffer, offset, length));
				}
				WriteReceivedData(ReceiveBuffer, offset, length);
				offset += length;
				// Record formats count one record for each subrecord when the data is not secured
				// or compressed.
				if (!IsFileSecurityActive() && !IsCompressionActive() && (transferState.Precision == 2 || transferState.Precision == 3))
				{
					recordCount++;
				}
			}

			if (UseSimplifiedTransferEvents())
			{
				SendDataChunk(0, WriteStream.GetVirtualFileName(), WriteStream.ResolveFileTime(server.GetTimeoutValue()), WriteStream.GetDestination(), WriteStream.GetOriginator(), bytesReceived, SessionBase.emptyBytes);
			}

			// E.g. with a credit of 64, the 64th packet triggers a new credit and the count
			// restarts.
			if (dataPacketCount >= GetCreditCount())
			{
				try
				{
					PacketBuffer packet = new PacketBuffer(true);
					packet.WriteText("C");
					packet.WriteBoundedString("", 2, "Reserved");
					SendPacket(packet);
					dataPacketCount = 0;
				}
				catch (Exception ex)
				{
					throw new ConnectionException(678, PathAndCryptoSupport.JoinPaths<string, string>("Error sending packet: ", ConnectionException.GetExceptionText(ex), 294, 257));
				}
			}
		}

		/// <summary>
		/// Finishes the hash, closes the local file and decodes a secured file, then lets the
		/// server accept or refuse it and flags completion for SendFileData and the
		/// change-direction handler.
		/// </summary>
		private void CompleteReceivedFile()
		{
			if (IsSignedReceiptActive() && !IsRoutingThrough())
			{
				WriteStream.FinishHash();
			}
			try
			{
				if (Options != null)
				{
					Options.Flush();
				}
				Options = null;
				// A temp path is set only when secured or compressed data was written to a temp
				// file; decoding moves the result to the local file path.
				if (EncodeStream.GetStringLength<string>(transferState.Pattern, 300, 283) > 0)
				{
					DecodeReceivedFile(transferState.AllowedValues[0], transferState.Pattern);
				}
			}
			catch (Exception ex)
			{
				OnResult(ErrorFileProcessing, PathAndCryptoSupport.JoinPaths<string, string>("Error closing file: ", ConnectionException.GetExceptionText(ex), 670, 697));
				throw new ConnectionException(ErrorFileProcessing, PathAndCryptoSupport.JoinPaths<string, string>("Error closing file: ", ConnectionException.GetExceptionText(ex), 640, 679));
			}

			// Accepted by default; SendFileEnd may set the flag to false, which answers the
			// end-file with "N".
			transferState.IsComposite = true;
			bool[] accepted = new bool[] { transferState.IsComposite };
			SendFileEnd(0, WriteStream.GetVirtualFileName(), WriteStream.ResolveFileTime(server.GetTimeoutValue()), WriteStream.GetDestination(), WriteStream.GetOriginator(), bytesReceived, WriteStream.GetRecordText(), accepted);
			transferState.IsComposite = accepted[0];
			// When the header carries a marker and the destination matches this side's SSID, the
			// server is told the local file and marker index.
			if (WriteStream.HasMarker() && TextHelper2.Matches<string, string>(WriteStream.GetDestination(), Mode.GetRemoteSsid(), 138, 189))
			{
				SendStatusCode(transferState.AllowedValues[0], WriteStream.GetMarkerIndex());
			}
			// IsEncrypted marks a completed file; clearing IsRepeatable ends the wait in
			// SendFileData.
			IsEncrypted = true;
			transferState.IsRepeatable = false;
			NetworkHelper.ReleaseObject(syncObject);
		}

		/// <summary>
		/// Undoes outbound security in reverse order: decrypt, decompress, then verify, each into a
		/// temp file that replaces the previous one; a failed stage sets reason code 33, 32 or 31,
		/// is reported, and skips the later stages.
		/// </summary>
		private string DecodeReceivedFile(string targetPath, string sourcePath)
		{
			FileReadStream input = null;
			FileWriteStream output = null;
			bool failed = false;
			string decryptedPath = "";
			string decompressedPath = "";
			string verifiedPath = "";
			try
			{
				// Decryption uses certificates 2 and 10 and writes the temp file through
				// EncryptToFile.
				if (IsEncryptionActive())
				{
					try
					{
						decryptedPath = OdetteFtpHelper.ReadFileViaTempCopy(Password, PathAndCryptoSupport.JoinPaths<string, string>(targetPath, ".decrypted", 658, 693));
						SmimeMessage decryptor = new SmimeMessage(null, new object());
						decryptor.SetSigningId(GetCertificate(2));
						decryptor.SetRecipient(GetCertificate(10));
						decryptor.GetConfigValue("parseInternalHeaders=false");
						decryptor.EncryptToFile(sourcePath, decryptedPath);
						new FileWrapper(sourcePath).TryRemove();
						sourcePath = decryptedPath;
					}
					catch (Exception ex)
					{
						endResponse.SetReasonCode(33);
						OnResult(671, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { 33, ":", OdetteFtpHelper.GetSessionAbortText(33), " (", ConnectionException.GetExceptionText(ex), ")" }, 78, '\r'));
						failed = true;
					}
					finally
					{
						// Each stage deletes its temp output unless it became the new source.
						if (!TextHelper2.Matches<string, string>(sourcePath, decryptedPath, 545, 534))
						{
							OdetteFtpHelper.TryDeleteFile(decryptedPath);
						}
					}
				}

				if (!failed && IsCompressionActive())
				{
					try
					{
						decompressedPath = OdetteFtpHelper.ReadFileViaTempCopy(Password, PathAndCryptoSupport.JoinPaths<string, string>(targetPath, ".decompressed", 769, 806));
						input = new FileReadStream(sourcePath);
						output = new FileWriteStream(decompressedPath);
						SmimeReader reader = new SmimeReader((IFileErrorSink)null, syncObject, output);
						reader.SetMasterThread(IsMasterThread());
						reader.SetEnvelopeFlag(false);
						reader.SetCloseStream(false);
						reader.SetProcessingEnabled(false);
						reader.ProcessHeaders("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);
						input.Flush();
						input = null;
						output.Flush();
						output = null;
						new FileWrapper(sourcePath).TryRemove();
						sourcePath = decompressedPath;
					}
					catch (Exception ex)
					{
						endResponse.SetReasonCode(32);
						OnResult(671, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { 32, ":", OdetteFtpHelper.GetSessionAbortText(32), " (", ConnectionException.GetExceptionText(ex), ")" }, 688, '˳'));
						failed = true;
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
							catch (System.IO.IOException)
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
							catch (System.IO.IOException)
							{
							}
						}
						if (!TextHelper2.Matches<string, string>(sourcePath, decompressedPath, 179, 132))
						{
							OdetteFtpHelper.TryDeleteFile(decompressedPath);
						}
					}
				}

				// Signature checking uses OutputQueue and Pipe when set, and the check's output
				// file becomes the new source.
				if (!failed && IsSigningActive())
				{
					try
					{
						verifiedPath = OdetteFtpHelper.ReadFileViaTempCopy(Password, PathAndCryptoSupport.JoinPaths<string, string>(targetPath, ".verified", 293, 258));
						input = new FileReadStream(sourcePath);
						output = new FileWriteStream(verifiedPath);
						SmimeMessage verifier = new SmimeMessage(null, new object());
						if (OutputQueue != null)
						{
							verifier.SetVerifiedSigner(OutputQueue);
						}
						if (Pipe != null)
						{
							verifier.SetVerifiedSigner(Pipe);
						}
						verifier.SetInputStream(input);
						verifier.SetOutputStream(output);
						verifier.GetConfigValue("parseInternalHeaders=false");
						verifier.GetSignatureAlgorithm();
						input.Flush();
						input = null;
						output.Flush();
						output = null;
						new FileWrapper(sourcePath).TryRemove();
						sourcePath = verifiedPath;
					}
					catch (Exception ex)
					{
						endResponse.SetReasonCode(31);
						OnResult(671, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { 31, ":", OdetteFtpHelper.GetSessionAbortText(31), " (", ConnectionException.GetExceptionText(ex), ")" }, 979, 'ΐ'));
						failed = true;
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
							catch (System.IO.IOException)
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
							catch (System.IO.IOException)
							{
							}
						}
						if (!TextHelper2.Matches<string, string>(sourcePath, verifiedPath, 400, 423))
						{
							OdetteFtpHelper.TryDeleteFile(verifiedPath);
						}
					}
				}

				// Only secured or compressed files went through temp files: on failure the temp
				// source is deleted when the server asks, on success it is moved to the target,
				// replacing the target when overwrite is set.
				if (IsFileSecurityActive() || IsCompressionActive())
				{
					if (failed)
					{
						if (server.GetDeleteOnError())
						{
							new FileWrapper(sourcePath).TryRemove();
						}
					}
					else
					{
						if (transferState.IsRequired)
						{
							new FileWrapper(targetPath).TryRemove();
						}
						if (!OftpSession2.MoveFile(sourcePath, targetPath))
						{
							OnResult(ErrorFileProcessing, MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Error processing file: Failed to move the result file from '", sourcePath, "' to '", targetPath, "'." }, 605, 610));
							throw new ConnectionException(ErrorFileProcessing, string.Concat(new string[] { "Error processing file: Failed to move the result file from '", sourcePath, "' to '", targetPath, "'." }));
						}
					}
				}
			}
			catch (Exception ex)
			{
				OnResult(ErrorFileProcessing, string.Concat("Error processing file: ", ConnectionException.GetExceptionText(ex)));
				throw new ConnectionException(ErrorFileProcessing, string.Concat("Error processing file: ", ConnectionException.GetExceptionText(ex)));
			}
			return targetPath;
		}

		/// <summary>
		/// Opens the output on the first write, reports progress and appends the block; write
		/// errors are reported and thrown as 679.
		/// </summary>
		private void WriteReceivedData(byte[] data, int offset, int length)
		{
			try
			{
				// Opening resets the byte count, so it counts this file only.
				if (Options == null && EncodeStream.GetStringLength<string>(transferState.AllowedValues[0], 569, 526) > 0)
				{
					bytesReceived = 0L;
					string path = transferState.AllowedValues[0];
					// Secured or compressed data that is not routed goes to a temp file whose path
					// in transferState.Pattern tells CompleteReceivedFile to decode it.
					if ((IsFileSecurityActive() || IsCompressionActive()) && !IsRoutingThrough())
					{
						path = OdetteFtpHelper.ReadFileViaTempCopy(Password, PathAndCryptoSupport.JoinPaths<string, string>(path, ".tmp", 281, 318));
						transferState.Pattern = path;
					}
					else
					{
						transferState.Pattern = "";
					}
					Options = new FileWriteStream(path);
				}
				bytesReceived += length;
				// Unless events are simplified each block is reported with its bytes; simplified
				// mode reports once per packet from HandleData.
				if (!UseSimplifiedTransferEvents())
				{
					SendDataChunk(0, WriteStream.GetVirtualFileName(), WriteStream.ResolveFileTime(server.GetTimeoutValue()), WriteStream.GetDestination(), WriteStream.GetOriginator(), bytesReceived, EncodingHelper.SliceBytes(data, offset, length));
				}
				if (Options != null)
				{
					Options.WriteBlock(data, offset, length);
				}
			}
			catch (Exception ex)
			{
				OnResult(ErrorFileProcessing, PathAndCryptoSupport.JoinPaths<string, string>("Error writing data to file: ", ConnectionException.GetExceptionText(ex), 989, 1018));
				throw new ConnectionException(ErrorFileProcessing, string.Concat("Error writing data to file: ", ConnectionException.GetExceptionText(ex)));
			}
		}

		/// <summary>
		/// Collects a packet in two stages: the 4-byte header gives the length, then the body is
		/// read until the buffer is full and dispatched; any error is stored and answered with a
		/// session end, reason 99.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool isEndOfStream)
		{
			try
			{
				switch (transferState.Size)
				{
					// Header bytes go into RawData; the remaining count is passed to SetImportance
					// until all 4 have arrived.
					case ReadHeader:
						UtilityHelpers.CopyArray(data, 0, transferState.RawData, transferState.Position, data.Length);
						transferState.Position += data.Length;
						if (transferState.Position < transferState.RawData.Length)
						{
							SetImportance(transferState.RawData.Length - transferState.Position);
						}
						else
						{
							transferState.Size = ReadBody;
							// Bytes 1 to 3 give the whole packet length, header included, e.g. a
							// length of 16 means 12 body bytes after the header.
							int packetLength = EncodingHelper.ReadBigEndianInt(transferState.RawData, 1, 3);
							ReceiveBuffer = new byte[packetLength];
							UtilityHelpers.CopyArray(transferState.RawData, 0, ReceiveBuffer, 0, transferState.RawData.Length);
							SetImportance(packetLength - transferState.Position);
							// The body is written after the 4 copied header bytes.
							Timeout = 4;
						}
						break;
					case ReadBody:
						UtilityHelpers.CopyArray(data, 0, ReceiveBuffer, Timeout, data.Length);
						Timeout += data.Length;
						if (Timeout < ReceiveBuffer.Length)
						{
							SetImportance(ReceiveBuffer.Length - Timeout);
						}
						else
						{
							// The reader is reset for the next header before dispatch, so a
							// throwing handler leaves it ready for the next packet.
							LogPacket(0, ReceiveBuffer);
							SetImportance(4);
							transferState.Size = ReadHeader;
							transferState.Position = 0;
							HandleIncomingPacket();
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Errors from handlers are not rethrown here; the session end tells the partner
				// why.
				SetError(ex is ConnectionException ? (ConnectionException)ex : new ConnectionException(ex));
				string message = ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 232, 187);
				SendEndSessionWithReason(99, message);
			}
			NetworkHelper.ReleaseObject(syncObject);
			base.OnDataReceived(data, isEndOfStream);
		}

		/// <summary>
		/// Updates the phase from the command byte and reports refusals with 687, then hands the
		/// packet, hex-dumped when the friendly log format is on, to the server.
		/// </summary>
		private void LogPacket(int direction, byte[] packet)
		{
			int command = packet[4];
			bool incoming = direction == 0;
			switch (command)
			{
				case CommandReadyMessage:
					ErrorCount = 1;
					break;
				case CommandStartSession:
					// Only an outgoing start-session enters phase 2.
					if (!incoming)
					{
						ErrorCount = 2;
					}
					break;
				case CommandStartFile:
					ErrorCount = 3;
					break;
				case CommandStartFilePositive:
					ErrorCount = 4;
					break;
				case CommandStartFileNegative:
					ErrorCount = 4;
					OnResult(687, "File was not accepted by the destination.");
					break;
				case CommandEndFile:
					ErrorCount = 5;
					break;
				case CommandEndFilePositive:
					ErrorCount = 6;
					break;
				case CommandEndFileNegative:
					ErrorCount = 6;
					OnResult(687, "File was not successfully received by the destination.");
					break;
				case CommandEndSession:
					ErrorCount = 8;
					break;
				case CommandEndToEndResponse:
					ErrorCount = 7;
					break;
				case CommandNegativeEndResponse:
					ErrorCount = 7;
					if (incoming)
					{
						OnResult(687, "The file was not processed successfully by the destination.");
					}
					break;
			}
			if (server != null && server.GetFriendlyLogFormat())
			{
				packet = OftpSession2.HexDump(packet);
			}
			SendRawPacket(direction, packet, command, OdetteFtpHelper.GetCommandDescription(command));
			// Every change-direction packet flips the speaker flag, whichever side sent it.
			if (command == CommandChangeDirection)
			{
				ToggleSpeaker();
			}
		}

		/// <summary>
		/// Asks for the 4 header bytes of the first packet and sends the ready message.
		/// </summary>
		public override void OnConnected()
		{
			SetImportance(4);
			SendCommand(CommandReady);
		}

		/// <summary>
		/// Called by ToggleSpeaker once this side may offer a file.
		/// </summary>
		public void OnSessionClosed()
		{
			server.NotifyMessage(ConnectionId);
		}

		/// <summary>
		/// The array parameters let the server return values: SendPreparedPacket reads back the
		/// version, acceptance and reason, SendFileHeader also the local file and overwrite flag.
		/// </summary>
		public void SendPreparedPacket(string ssid, string password, int version, int[] versionOut, bool[] accept, int[] reasonCode, string[] reasonText)
		{
			server.NotifyReceiveStart(ConnectionId, ssid, password, version, versionOut, accept, reasonCode, reasonText);
		}

		public void SendFileHeader(string fileName, string dateTime, string destination, string originator, bool[] accept, string[] localFile, bool[] overwrite, int[] reasonCode, string[] reasonText)
		{
			server.NotifySendStart(ConnectionId, fileName, dateTime, destination, originator, accept, localFile, overwrite, reasonCode, reasonText);
		}

		public void SendRawPacket(int direction, byte[] packet, int command, string description)
		{
			server.NotifyBinaryChunk(ConnectionId, direction, packet, command, description);
		}

		public void SendFileStart(int direction, string[] localFile, string fileName, string dateTime, string destination, string originator)
		{
			server.NotifyFileList(ConnectionId, direction, localFile, fileName, dateTime, destination, originator);
		}

		public void SendDataChunk(int direction, string fileName, string dateTime, string destination, string originator, long bytesTransferred, byte[] data)
		{
			server.NotifyDataBlock(ConnectionId, direction, fileName, dateTime, destination, originator, bytesTransferred, data);
		}

		/// <summary>
		/// The server may set accepted[0] to false to refuse the file just received.
		/// </summary>
		public void SendFileEnd(int direction, string fileName, string dateTime, string destination, string originator, long bytesTransferred, string recordText, bool[] accepted)
		{
			server.NotifyFileReceived(ConnectionId, direction, fileName, dateTime, destination, originator, bytesTransferred, recordText, accepted);
		}

		public void SendFileMetadata(string fileName, string dateTime, string fileId, string destination, string originator, string creator, int reasonCode, string reasonText, string[] hash, string signature, int direction)
		{
			server.NotifyRoutingInfo(ConnectionId, fileName, dateTime, fileId, destination, originator, creator, reasonCode, reasonText, hash, signature, direction);
		}

		public void SendStatusCode(string localFile, int markerIndex)
		{
			server.NotifyUpdate(ConnectionId, localFile, markerIndex);
		}

		/// <summary>
		/// True when FileWrapper.SeparatorChar is a forward slash.
		/// </summary>
		private static bool isUnixSeparator = ForwardSlash == FileWrapper.SeparatorChar;
	}
}
