/*
 * Receives one AS2 message from the current ASP.NET request or from a request file and answers it
 * with an MDN receipt. ReadHttpRequest or ReadRequestHeaders fill headers and requestStream.
 * ParseRequest then routes the body to As2Message for secured data, to MimePartReader for plain
 * data, or to the certificate-exchange handler, and sets a processingFlags bit for each failure.
 * SendMdn turns those bits into receipt text and a disposition, and SendResponse returns the
 * receipt in the HTTP response or posts or mails it afterwards. LogOptions decides which side
 * files are written through auditLog.
 */
using System;

namespace AS2Connector34y
{
	/// <summary>
	/// Holds the state of one received message. ResetState puts most of it back to its defaults so
	/// the instance can take another request. Each notification method checks Dispatcher for null,
	/// so events are dropped when no listener is attached.
	/// </summary>
	internal sealed class As2Receiver : ExpectSession, Hz, IRecordWriter, IStreamSink, LogContext, qP, ContextBase
	{
		/// <summary>
		/// Shared option block. ApplyConfig shows which configuration key writes each of its
		/// members, and the processing methods below read them back.
		/// </summary>
		private PathQuery.ConnectionSettings settings = new PathQuery.ConnectionSettings();
		/// <summary>
		/// Set through RequireEncrypt. It is passed to As2Message, it forces the secured path in
		/// ParseRequest, and StoreAttachments rejects the message with code 773 and bit 64 when no
		/// encryption type was recorded.
		/// </summary>
		private bool requireEncrypt;
		/// <summary>
		/// Filled from message.GetDecryptedContent() only when ProcessSecuredMessage finds
		/// encryption. ApplyConfig's EncryptionAlgorithm read maps it through
		/// AlgorithmEntry.FindName.
		/// </summary>
		private string encryptionAlgorithm;
		/// <summary>
		/// Destination directory for stored payloads. When it is empty, StoreAttachments copies
		/// nothing and the first multipart part stays in memory on Matcher.
		/// </summary>
		private string workDirectory;
		/// <summary>
		/// Body source for the current request. It is replaced in place by wrappers:
		/// CapturingStream for request logging and InSitu uploads, FileBackedStream for RequestFile
		/// and for the reassembled restart file.
		/// </summary>
		protected internal EdiStream requestStream;
		protected internal EdiStream responseStream;
		protected internal bool isAsyncPending;
		protected internal bool autoLogging;
		protected internal bool assumeEncrypted;
		protected internal bool assumeSigned;
		/// <summary>
		/// When non-empty, ParseRequest opens this file as the request body instead of reading from
		/// the HTTP context, and it then owns and closes that stream.
		/// </summary>
		protected internal string requestFile;
		/// <summary>
		/// Option text tested by HasLogOption. The default LogOptionAll turns on every category
		/// whenever a log path exists.
		/// </summary>
		private string logOptions;
		/// <summary>
		/// Setting codes used by GetReceiptMicAlgorithmName: 1 means sha1 unless the sender asked
		/// for something, 2 sha1, 3 md5, 4 no MIC, 5 sha-256, 6 sha-384, 7 sha-512, 8 sha-224. 0
		/// and any other value follow the sender's request.
		/// </summary>
		public int MicAlgorithm;
		/// <summary>
		/// 1 forces a signed receipt, 2 forces an unsigned one, and any other value follows the
		/// requested protocol (see GetReceiptSigningProtocol).
		/// </summary>
		public int SignatureType;
		/// <summary>
		/// Chooses the action-mode prefix of the Disposition field: 0, 1 and 2 map to the three
		/// prefixes in BuildDisposition; other values leave the prefix out.
		/// </summary>
		public int MdnSendingMode;
		/// <summary>
		/// Becomes 1 when As2Message reports compressed content. LogSummary then logs "Zlib", and
		/// the InSitu checks compare against it.
		/// </summary>
		public int CompressionType;
		/// <summary>
		/// Written as the AS2-Version header of the outgoing receipt; it is not compared with the
		/// incoming version.
		/// </summary>
		public string OutgoingAs2Version;
		public string As2From;
		public string As2To;
		public string IncomingAs2Version;
		/// <summary>
		/// Brace-free form of the message id that AppendHeaderField builds for file names.
		/// CheckDuplicate's marker file name comes from the same call.
		/// </summary>
		public string encodedMessageId;
		public string messageId;
		/// <summary>
		/// Non-empty when the sender asked for a receipt. SendResponse and SendAcknowledgement
		/// branch on it.
		/// </summary>
		public string dispositionNotificationTo;
		/// <summary>
		/// Non-empty when the receipt should go out asynchronously to this URL. Together with
		/// dispositionNotificationTo it chooses between a sync MDN, an async MDN and a plain 200
		/// reply.
		/// </summary>
		public string receiptDeliveryOption;
		public string subject;
		public string signedReceiptProtocol;
		public string receiptMicAlgorithm;
		public string ediintFeatures;
		public string senderSignatureAlgorithm;
		/// <summary>
		/// A non-empty value is what lets StartLogging prepare the log file. GetLogFile returns it
		/// when auditLog has no path.
		/// </summary>
		public string mdnUrl;
		public string mdnSecureUrl;
		/// <summary>
		/// Writes the .log, .err, .wrn, .debug, .req, .dat and .mdn side files. HasLogOption
		/// returns false whenever it has no path, which silences every logging branch.
		/// </summary>
		protected internal FileLogger auditLog;
		/// <summary>
		/// Built by SendMdn and null until then. SendResponse, LogReceipt and SendInSituReceipt
		/// read it, so they must run after SendMdn.
		/// </summary>
		protected internal AS2Message receipt;
		/// <summary>
		/// Parallel lists: entry i of mdnFieldNames goes with entry i of mdnFieldValues.
		/// BuildDispositionFields uses them to override or add MDN fields.
		/// </summary>
		private SegmentArrayList mdnFieldNames;
		private SegmentArrayList mdnFieldValues;
		private string reportingUa;
		/// <summary>
		/// Bits that stop the exception for the same bit in processingFlags. For example, bit 16
		/// set here lets an unsupported signature protocol pass without code 733.
		/// </summary>
		private int errorProcessingFlags;
		/// <summary>
		/// Bits masked out of processingFlags before the receipt text and disposition are chosen. A
		/// failure reported here still counts internally but is not shown in the receipt.
		/// </summary>
		private int errorReportingFlags;
		/// <summary>
		/// Failure bits: 1 decryption, 2 decompression, 4 integrity, 8 authentication, 16 signature
		/// protocol, 32 MIC algorithm, 64 missing security, 128 unexpected, 256/512/1024 duplicate,
		/// illegal and missing filename. 32768 marks that nothing has been processed yet.
		/// </summary>
		private int processingFlags;
		/// <summary>
		/// 1 sends AddSignerCertificates to the second signer slot; any other value uses the first.
		/// </summary>
		private int signerCertType;
		/// <summary>
		/// When true, receipt delivery failures go to the .wrn file instead of the error logs.
		/// </summary>
		private bool warnOnMdnFailure;
		private string signatureProtocol;
		private string contentType;
		private string inSituMyId;
		private string inSituRequestDir;
		private string inSituPayloadDir;
		/// <summary>
		/// Request headers as NameValue entries, filled from the HTTP header collection or parsed
		/// from the stream.
		/// </summary>
		protected internal SegmentArrayList headers;
		protected internal byte[] responseBody;

		// Header names
		protected internal string as2FromHeader;
		/// <summary>
		/// An empty as2FromHeader turns off both reading AS2-From/To/Version in ParseHeaders and
		/// writing the AS2 header block in BuildReceiptHeaders.
		/// </summary>
		protected internal string as2ToHeader;
		protected internal string as2VersionHeader;
		protected internal string ediintFeaturesHeader;

		/// <summary>
		/// When true, ProcessSecuredMessage calls message.GetAbsoluteTimeout() right after
		/// processing.
		/// </summary>
		protected internal bool closeStreamAfterProcessing;
		/// <summary>
		/// Chooses between the buffered request stream and a streaming HttpRequestStream in
		/// ReadHttpRequest.
		/// </summary>
		protected internal bool bufferRequest;
		/// <summary>
		/// Posts asynchronous receipts over HTTP. The proxy, firewall and buffer configuration keys
		/// are also forwarded to it.
		/// </summary>
		private FileScanner asyncPoster;
		/// <summary>
		/// Splits multipart bodies. Its parts list is what StoreAttachments copies and what the
		/// InSitu report compares.
		/// </summary>
		private FlatMimeBuilder mimeParser;
		/// <summary>
		/// Set by ProcessSecuredMessage. While it is non-null, AddSignerCertificates pushes new
		/// signer certificates into it.
		/// </summary>
		private As2Message message;
		/// <summary>
		/// 0 ignores filename problems, 1 records an MDN warning, 2 rejects the payload (see
		/// NoOpNotifyFull).
		/// </summary>
		private int invalidFilenameAction;
		/// <summary>
		/// 1 after a certificate-exchange request, 2 after a certificate-exchange response, 0
		/// otherwise.
		/// </summary>
		private int requestType;
		/// <summary>
		/// Non-null only when an InSitu request file matched this message. This switches on the
		/// InSitu reports in ParseRequest and SendResponse.
		/// </summary>
		protected MessageContext inSituFile;
		protected InSituTestRunner inSituDirectory;
		private string inSituReport;

		public As2Receiver(object ae, object @as) : base(@as)
		{
			bool au;
			settings.F = false;
			requireEncrypt = false;
			settings.c = false;
			base.Connected = true;
			settings.t = "";
			encryptionAlgorithm = "";
			workDirectory = "";
			base.Banner = "";
			base.HostName = null;
			settings.d = "";
			base.ErrorText = "";
			requestStream = null;
			responseStream = null;
			isAsyncPending = false;
			base.Recording = false;
			Prompt = "";
			Script = "";
			Retries = 0;
			autoLogging = true;
			assumeEncrypted = false;
			assumeSigned = false;
			requestFile = "";
			logOptions = LogOptionAll;
			MicAlgorithm = 0;
			SignatureType = 0;
			MdnSendingMode = 0;
			CompressionType = 0;
			settings.w = null;
			Paused = false;
			Closed = false;
			OutgoingAs2Version = "1.2";
			As2From = "";
			As2To = "";
			IncomingAs2Version = "";
			encodedMessageId = "";
			messageId = "";
			dispositionNotificationTo = "";
			receiptDeliveryOption = "";
			subject = "";
			signedReceiptProtocol = "";
			receiptMicAlgorithm = "";
			ediintFeatures = "";
			senderSignatureAlgorithm = "";
			mdnUrl = "";
			mdnSecureUrl = "";
			auditLog = new FileLogger();
			receipt = null;
			mdnFieldNames = new SegmentArrayList();
			mdnFieldValues = new SegmentArrayList();
			Label2 = "";
			reportingUa = "";
			errorProcessingFlags = 0;
			errorReportingFlags = 0;
			// 32768 makes BuildReceiptText answer "No EDI data has been processed." until
			// ParseRequest clears the flags to 0.
			processingFlags = 32768;
			Flagged = false;
			settings.n = null;
			settings.E = null;
			settings.L = null;
			settings.s = null;
			settings.V = null;
			Reader = null;
			settings.u = null;
			settings.o = null;
			Writer = null;
			settings.I = null;
			signerCertType = 0;
			Depth = 0;
			base.Counter = 0;
			base.IsOpen2 = false;
			settings.q = false;
			settings.P = true;
			base.Dirty = false;
			Aborted = false;
			warnOnMdnFailure = false;
			Expression = "";
			signatureProtocol = "";
			settings.h = "";
			settings.b = "";
			Matcher = new EdiMimeBody();
			settings.k = new CertificateExchange();
			Pattern = null;
			contentType = "";
			// Default Subject header of the receipt; SMTPSubject or ResponseSubject replace it.
			settings.y = "Message Disposition Notification";
			settings.R = "";
			Directory = "";
			Prefix = "";
			inSituMyId = "";
			inSituRequestDir = "";
			Output = "";
			Username = "";
			settings.X = "";
			inSituPayloadDir = "";
			headers = new SegmentArrayList();
			responseBody = ComponentBase.EmptyBytes;
			settings.G = false;
			Verbose = false;

			// Header names
			as2FromHeader = "AS2-From";
			as2ToHeader = "AS2-To";
			as2VersionHeader = "AS2-Version";
			ediintFeaturesHeader = "EDIINT-Features";

			closeStreamAfterProcessing = true;
			bufferRequest = true;
			settings.A = new FirewallSettings();
			asyncPoster = null;
			mimeParser = null;
			message = null;
			base.Active = false;
			base.Ready = false;
			Dispatcher = null;

			// Default log name template; LogFilename replaces it.
			settings.M = "%Timestamp%";
			Marker = "";

			invalidFilenameAction = 0;
			requestType = 0;

			settings.j = "";

			Echo = false;

			inSituFile = null;
			inSituDirectory = null;
			inSituReport = "";
			// The parser and poster are created only after every field has its default, so the
			// poster is built on a fully initialised receiver.
			mimeParser = new FlatMimeBuilder(@as);
			asyncPoster = new FileScanner(this, @as);
			asyncPoster.yE(262144);
			au = !(ae is IMetadataSink);
			if (!au)
			{
				Dispatcher = (IMetadataSink) ae;
			}
		}

		/// <summary>
		/// Same rule as the constructor: a listener that does not implement IMetadataSink leaves
		/// the current Dispatcher in place.
		/// </summary>
		public void AttachListener(object ae)
		{
			bool @as = !(ae is IMetadataSink);
			if (!@as)
			{
				Dispatcher = (IMetadataSink) ae;
			}
		}

		public void SetTransportSetting(string ae)
		{
			asyncPoster.yU(ae);
		}

		public string GetTransportSetting()
		{
			object ae = asyncPoster.xD();
			return (string) ae;
		}

		/// <summary>
		/// HostName wrapped in angle brackets and used as the receipt's Message-ID. A null HostName
		/// gives "&lt;&gt;" because string concatenation treats null as empty.
		/// </summary>
		public string GetBracketedFromAddress()
		{
			object ae = "<" + base.HostName + ">";
			return (string) ae;
		}

		/// <summary>
		/// Normalises a message id for the receipt. One leading "&lt;" and one trailing "&gt;" are
		/// removed. A value that then starts with "@" is treated as a domain and prefixed with a
		/// new GUID; any other value is stored as given. Null or empty input leaves HostName
		/// unchanged.
		/// </summary>
		public void SetText(string ae)
		{
			char[] @as;
			int au;

			if (!CertificateCodec.IsNullOrEmpty(ae))
			{
				if (FlaggedEnvelope.StartsWithText(ae, "<", 639, 'ȁ'))
				{
					ae = CertificateCodec.SkipChars(ae, 1);
				}
				if (As2Message.EndsWithToken(ae, ">", 357, 308))
				{
					ae = CertificateCodec.SliceString(ae, 0, HashDeriveBytes.GetStringLength(ae, 'Ͷ', 'ͥ') - 1);
				}
				if (FlaggedEnvelope.StartsWithText(ae, "@", 462, 'ư'))
				{
					// The listed characters include '@' itself. Each is passed with '_' through
					// AdapterItem.x before the leading character is dropped by SkipChars.
					@as = new char[16] {'"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n'};
					for (au = 0; au < @as.Length; au++)
					{
						ae = AdapterItem.x<string>(ae, @as[au], '_', 127, 'h');
					}
					// If the GUID cannot be produced, HostName becomes null, and the Message-ID
					// later comes out as "<>".
					try
					{
						string bb = ObjectHashtable.CreateGuid(871, 775).ToString();
						base.HostName = bb + "@" + CertificateCodec.SkipChars(ae, 1);
					}
					catch (System.Exception)
					{
						base.HostName = null;
					}
				}
				else
				{
					base.HostName = ae;
				}
			}
		}

		public string GetAs2From()
		{
			object ae = As2From;
			return (string) ae;
		}

		/// <summary>
		/// Returns the AS2-To value that ParseHeaders read, unquoted.
		/// </summary>
		public string GetAbsoluteTimeout()
		{
			object ae = As2To;
			return (string) ae;
		}

		public string GetIncomingAs2Version()
		{
			object ae = IncomingAs2Version;
			return (string) ae;
		}

		/// <summary>
		/// Returns the AS2 version written into outgoing receipts.
		/// </summary>
		public string GetException()
		{
			object ae = OutgoingAs2Version;
			return (string) ae;
		}

		public void SetAs2Version(string ae)
		{
			OutgoingAs2Version = ae;
		}

		/// <summary>
		/// Returns errorProcessingFlags; ApplyConfig uses it for the ErrorProcessingFlags read.
		/// </summary>
		public int IsOpen3()
		{
			int ae = errorProcessingFlags;
			return ae;
		}

		public void SetErrorProcessingFlags(int ae)
		{
			errorProcessingFlags = ae;
		}

		/// <summary>
		/// Returns errorReportingFlags; ApplyConfig uses it for the ErrorReportingFlags read.
		/// </summary>
		public int AttachCurrentThread()
		{
			int ae = errorReportingFlags;
			return ae;
		}

		public void SetErrorReportingFlags(int ae)
		{
			errorReportingFlags = ae;
		}

		/// <summary>
		/// A non-null certificate without a private key is rejected with 223, while null is
		/// accepted and clears the slot. Depth, set by CertificateType, picks the slot: 0 is the
		/// certificate As2Message decrypts with and the default receipt signer, 1 is the signer
		/// SendMdn prefers, and 2 is the certificate SendMdn passes as encryption certificate. Any
		/// other Depth falls back to slot 0.
		/// </summary>
		public void SetSigningCertificate(Certificate ae)
		{
			bool @as;

			@as = ((ae != null) && (!ae.HasPrivateKey()));
			if (@as)
			{
				throw new ConnectorException2(223, "Certificate must have a private key.");
			}

			if (Depth == 0)
			{
				settings.E = ae;
			}
			else if (Depth == 1)
			{
				Reader = ae;
			}
			else if (Depth == 2)
			{
				settings.u = ae;
			}
			else
			{
				settings.E = ae;
			}
		}

		/// <summary>
		/// Stored for As2Message as its rollover certificate. SendMdn also uses it as the
		/// encryption certificate when slot 2 of SetSigningCertificate is empty.
		/// </summary>
		public void SetRolloverCertificate(Certificate ae)
		{
			bool @as = ((ae != null) && (!ae.HasPrivateKey()));
			if (@as)
			{
				throw new ConnectorException2(223, "RolloverCertificate must have a private key.");
			}
			settings.n = ae;
		}

		/// <summary>
		/// Stored and handed to the asynchronous poster in SendAsyncMdn.
		/// </summary>
		public void SetSslCertificate(Certificate ae)
		{
			bool @as = ((ae != null) && (!ae.HasPrivateKey()));
			if (@as)
			{
				throw new ConnectorException2(223, "SSLCert must have a private key.");
			}
			settings.o = ae;
		}

		public int GetCompressionType()
		{
			int ae = CompressionType;
			return ae;
		}

		/// <summary>
		/// Returns Matcher, which holds the received payload's body, content type, file name and
		/// target part.
		/// </summary>
		public EdiMimeBody GetUICulture()
		{
			object ae = Matcher;
			return (EdiMimeBody) ae;
		}

		/// <summary>
		/// Returns "application/pkcs7-mime" after an encrypted message was unwrapped, and ""
		/// otherwise.
		/// </summary>
		public string GetEncryptionType()
		{
			object ae = Expression;
			return (string) ae;
		}

		public string GetDoubleByteFlag()
		{
			object ae = encryptionAlgorithm;
			return (string) ae;
		}

		public string GetLogPath()
		{
			object ae = auditLog.GetPath();
			return (string) ae;
		}

		/// <summary>
		/// CheckDuplicate uses this value as the directory for duplicate markers. mdnSecureUrl is
		/// returned when auditLog has a path, mdnUrl otherwise.
		/// </summary>
		public string GetLogFile()
		{
			object ae;
			if (auditLog.HasPath()) { ae = mdnSecureUrl; } else { ae = mdnUrl; }
			return (string) ae;
		}

		public void SetMdnUrl(string ae)
		{
			mdnUrl = ae;
		}

		public void SetAltLogFileName(string ae)
		{
			mdnSecureUrl = ae;
		}

		public string GetLogOptions()
		{
			object ae = logOptions;
			return (string) ae;
		}

		public void SetLogOptions(string ae)
		{
			logOptions = ae;
		}

		/// <summary>
		/// Returns false whenever auditLog has no path. Otherwise the option is on when
		/// StringIndexer.b does not give -1 for either LogOptionAll or the requested option within
		/// logOptions.
		/// </summary>
		protected internal bool HasLogOption(string ae)
		{
			bool @as;
			bool au = auditLog.HasPath();
			if (!au)
			{
				@as = false;
			}
			else
			{
				@as = ((StringIndexer.b(logOptions, LogOptionAll, 485, 450) != -1) || (!(StringIndexer.b(logOptions, ae, 223, 248) == -1)));
			}
			return @as;
		}

		public string GetCulture()
		{
			object ae = workDirectory;
			return (string) ae;
		}

		public void SetWorkDir(string ae)
		{
			workDirectory = ae;
		}

		public string GetCemCertDir()
		{
			object ae = Marker;
			return (string) ae;
		}

		public void SetCemCertDir(string ae)
		{
			Marker = ae;
		}

		public int GetMicAlgorithm()
		{
			int ae = MicAlgorithm;
			return ae;
		}

		public void SetMicAlgorithm(int ae)
		{
			MicAlgorithm = ae;
		}

		/// <summary>
		/// Formats the stored digest for Received-Content-MIC as "&lt;text&gt;,
		/// &lt;algorithm&gt;\r\n". The algorithm comes from the decoded byte length, which differs
		/// per digest: 16 md5, 20 sha1, 28 sha-224, 32 sha-256, 48 sha-384, 64 sha-512. For
		/// example, a 32-byte value yields "&lt;text&gt;, sha-256\r\n". A null or empty value
		/// yields "".
		/// </summary>
		public string BuildReceivedMic()
		{
			string ae;
			int @as;
			string au;
			if (settings.w != null && settings.w.Length > 0)
			{
				ae = CertificateCodec.BytesToString(settings.w) + ", ";
				@as = CertificateCodec.DecodeTextBytes(settings.w).Length;
				switch (@as)
				{
					case 16:
						ae = ae + "md5";
						break;
					case 20:
						ae = ae + "sha1";
						break;
					case 28:
						ae = ae + "sha-224";
						break;
					case 32:
						ae = ae + "sha-256";
						break;
					case 48:
						ae = ae + "sha-384";
						break;
					case 64:
						ae = ae + "sha-512";
						break;
					default:
						// Any other length falls back to the receipt algorithm name if it is one
						// of the six known names, and to "sha1" otherwise.
						au = GetReceiptMicAlgorithmName();
						if ((CertificateCodec.EqualsIgnoreCase(au, "sha1")) || (CertificateCodec.EqualsIgnoreCase(au, "md5")) || (CertificateCodec.EqualsIgnoreCase(au, "sha-256")) || (CertificateCodec.EqualsIgnoreCase(au, "sha-384")) || (CertificateCodec.EqualsIgnoreCase(au, "sha-512")) || (CertificateCodec.EqualsIgnoreCase(au, "sha-224")))
						{
							ae = ae + au.ToLower();
						}
						else
						{
							ae = ae + "sha1";
						}
						break;
				}
				au = ae + "\r\n";
			}
			else
			{
				au = "";
			}
			return au;
		}

		public AS2Message GetReceipt()
		{
			object ae = this.receipt;
			return (AS2Message) ae;
		}

		public string GetReportingUa()
		{
			object ae = reportingUa;
			return (string) ae;
		}

		public void SetReportingUa(string ae)
		{
			reportingUa = ae;
		}

		public int GetMdnSendingMode()
		{
			int ae = MdnSendingMode;
			return ae;
		}

		public void SetMdnSendingMode(int ae)
		{
			MdnSendingMode = ae;
		}

		public string GetMdnWarning()
		{
			object ae = Label2;
			return (string) ae;
		}

		public void SetMdnWarning(string ae)
		{
			Label2 = ae;
		}

		public string GetMessageId()
		{
			object ae = messageId;
			return (string) ae;
		}

		public string GetReceiptDeliveryOption()
		{
			object ae = receiptDeliveryOption;
			return (string) ae;
		}

		public void SetSenderSignatureAlgorithm(string ae)
		{
			senderSignatureAlgorithm = ae;
		}

		public string GetSenderSignatureAlgorithm()
		{
			object ae = senderSignatureAlgorithm;
			return (string) ae;
		}

		/// <summary>
		/// Stores the certificate in the slot chosen by SignerCertType. When a message is already
		/// being processed, its signer list is rebuilt from the non-null slots, primary slot first,
		/// so the change takes effect immediately.
		/// </summary>
		public void AddSignerCertificates(Certificate ae)
		{
			SegmentArrayList @as;

			if (signerCertType == 1)
			{
				settings.V = ae;
			}
			else
			{
				settings.s = ae;
			}

			if (message != null)
			{
				@as = new SegmentArrayList();
				if (!(settings.s == null))
				{
					nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(@as, settings.s, 136, 251);
				}

				if (!(settings.V == null))
				{
					nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(@as, settings.V, 961, 946);
				}

				message.SetSigningKey(@as);
			}
		}

		/// <summary>
		/// Flagged holds AcceptAnySignerCert. When no signer certificate is configured and this is
		/// true, ProcessSecuredMessage adopts the certificate found in the message.
		/// </summary>
		public bool GetAcceptAnySigner()
		{
			bool ae = Flagged;
			return ae;
		}

		public void SetAcceptAnySigner(bool ae)
		{
			Flagged = ae;
		}

		public int GetSignatureType()
		{
			int ae = SignatureType;
			return ae;
		}

		public void SetSignatureType(int ae)
		{
			SignatureType = ae;
		}

		public SegmentArrayList GetHeaders()
		{
			object ae = headers;
			return (SegmentArrayList) ae;
		}

		/// <summary>
		/// Text form of the current headers. As2Message, MimePartReader, the request log and the
		/// InSitu upload file all receive this text as the header block.
		/// </summary>
		public string GetHeadersText()
		{
			object ae = MimeHeaders.ToHeaderText(headers);
			return (string) ae;
		}

		/// <summary>
		/// Replaces the request headers with parsed text, marks the message as not yet processed
		/// (32768), and re-derives the AS2 and disposition fields through ParseHeaders.
		/// </summary>
		public void SetHeadersFromText(string ae)
		{
			MimeHeaders.ParseInto(headers, ae);
			processingFlags = 32768;
			ParseHeaders();
		}

		public string GetReceiptMicAlgorithm()
		{
			object ae = receiptMicAlgorithm;
			return (string) ae;
		}

		public string GetSignedReceiptProtocol()
		{
			object ae = signedReceiptProtocol;
			return (string) ae;
		}

		public int GetProcessingFlags()
		{
			int ae = processingFlags;
			return ae;
		}

		public string GetSignatureProtocol()
		{
			object ae = signatureProtocol;
			return (string) ae;
		}

		public SegmentArrayList GetPayloadParts()
		{
			object ae = mimeParser.GetParts();
			return (SegmentArrayList) ae;
		}

		public SegmentArrayList GetCertificateList()
		{
			object ae = settings.k.GetEntries();
			return (SegmentArrayList) ae;
		}

		public FirewallSettings GetCertificateTrust()
		{
			object ae = settings.A;
			return (FirewallSettings) ae;
		}

		public string GetLogNameTemplate()
		{
			object ae = settings.M;
			return (string) ae;
		}

		public void SetLogFilename(string ae)
		{
			settings.M = ae;
		}

		/// <summary>
		/// Always false here, so StartLogging takes the PrepareLogFile branch.
		/// </summary>
		protected internal bool ShouldSendAsyncMdn()
		{
			bool ae = false;
			return ae;
		}

		/// <summary>
		/// Supplies values for log file name template fields. It returns false and appends nothing
		/// for unknown names. For MessageId, one '&lt;' and one '&gt;' are removed, the id is
		/// hashed when HashLogNames is on or escaped otherwise, stored in encodedMessageId, and
		/// appended in braces. For example, "&lt;abc@host&gt;" becomes "abc@host" before encoding.
		/// </summary>
		public bool AppendHeaderField(TextBuffer ae, string @as)
		{
			if (CertificateCodec.EqualsIgnoreCase(@as, "AS2From"))
			{
				ae.AppendText(As2From);
			}
			else if (CertificateCodec.EqualsIgnoreCase(@as, "MessageId"))
			{
				string au = messageId;
				int bb = 0;
				if (HashDeriveBytes.GetStringLength(au, 'Ɲ', 'Ǝ') > 0 && MelmeTro.As2connectorOps.CheckLicense.CharAt(au, 0, 'ö', 194) == '<')
				{
					bb++;
				}
				int bc = HashDeriveBytes.GetStringLength(au, 'ʴ', 'ʧ');
				if (MelmeTro.As2connectorOps.CheckLicense.CharAt(au, bc - 1, '¼', 136) == '>')
				{
					bc--;
				}
				au = CertificateCodec.SliceString(au, bb, bc);
				if (base.Dirty)
				{
					encodedMessageId = As2Sender.HashString(au);
				}
				else
				{
					encodedMessageId = ProfileManager.EscapeDirectoryName(au);
				}
				ae.AppendText("{" + encodedMessageId + "}");
			}
			else if (CertificateCodec.EqualsIgnoreCase(@as, "CustomData"))
			{
				ae.AppendText(settings.j);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only runs when mdnUrl is non-empty; otherwise auditLog keeps no path and every
		/// HasLogOption check returns false. A timestamp line goes to .log when the status option
		/// is on.
		/// </summary>
		private void StartLogging()
		{
			bool ae = ((mdnUrl != null) && (mdnUrl).Length > 0);
			if (ae)
			{
				if (!ShouldSendAsyncMdn())
				{
					auditLog.PrepareLogFile(this);
				}
				else
				{
					auditLog.ClearPath();
				}
				ae = (HasLogOption(LogOptionStatus));
				if (ae)
				{
					auditLog.WriteText(".log", As2Sender.BuildTimestampLog());
				}
			}
		}

		/// <summary>
		/// Writes one status summary per message: signature, encryption, compression, stored file
		/// name, the count of extra attachments, and Banner, which carries the AsyncMDN warning.
		/// </summary>
		private void LogSummary()
		{
			bool ae;
			bool @as = HasLogOption(LogOptionStatus);
			if (@as)
			{
				ae = (signatureProtocol != null) && ((signatureProtocol).Length > 0);
				if (ae)
				{
					auditLog.WriteText(".log", "\r\nSignature: " + signatureProtocol + "\r\n");
				}
				ae = (Expression != null) && ((Expression).Length > 0);
				if (ae)
				{
					auditLog.WriteText(".log", "\r\nEncryption: " + Expression + "\r\n");
				}
				ae = (CompressionType == 1);
				if (ae)
				{
					auditLog.WriteText(".log", "\r\nCompression: Zlib\r\n");
				}
				ae = (settings.h != null) && ((settings.h).Length > 0);

				if (ae)
				{
					auditLog.WriteText(".log", "\r\nFilename: " + settings.h + "\r\n");
				}
				ae = mimeParser.GetParts().CountItems() > 0;
				if (ae)
				{
					auditLog.WriteText(".log", "\r\n\tWith " + mimeParser.GetParts().CountItems() + " attachments.\r\n");
				}
				auditLog.WriteText(".log", base.Banner);
			}
		}

		/// <summary>
		/// The same message goes to .err under the errors option and to .log under the status
		/// option, so both may receive it.
		/// </summary>
		private void LogError(string ae)
		{
			bool @as = HasLogOption(LogOptionErrors);
			if (@as)
			{
				auditLog.WriteText(".err", "\r\nERROR: " + ae + "\r\n");
			}
			@as = HasLogOption(LogOptionStatus);
			if (@as)
			{
				auditLog.WriteText(".log", "\r\nERROR: " + ae + "\r\n");
			}
		}

		/// <summary>
		/// Writes the receipt's header text, a CRLF and the receipt body to "&lt;log path&gt;.mdn".
		/// It reads receipt, so it belongs after SendMdn. A write failure becomes 701, and a
		/// failure while closing the file is ignored.
		/// </summary>
		private void LogReceipt()
		{
			SafeFile ae;
			LocalFileWriter @as;
			byte[] au;
			bool bb = HasLogOption(LogOptionMdn);
			if (bb)
			{
				ae = new SafeFile(auditLog.GetPath() + ".mdn");
				@as = null;
				try
				{
					try
					{
						@as = new LocalFileWriter(ae, false);
						au = CertificateCodec.EncodeDefault(this.receipt.GetRawMessage());
						@as.WriteBytes(au, 0, au.Length);
						@as.WriteBytes(ComponentBase.CrLfBytes, 0, 2);
						@as.WriteBytes(this.receipt.GetBytes(), 0, (this.receipt.GetBytes()).Length);
					}
					catch (System.IO.IOException bc)
					{
						throw new ConnectorException2(701, "Unable to write log file " + ae.GetParentDirectory() + ": " + ConnectorException2.GetMessage(bc));
					}
				}
				finally
				{
					if (@as != null)
					{
						try
						{
							@as.Close();
						}
						catch (System.IO.IOException)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the request from the current HttpContext and fails with 704 when there is no
		/// context or no request. Headers are copied from the request's header collection rather
		/// than parsed from the body, so ReadRequestHeaders later skips its own header parsing.
		/// </summary>
		public void ReadHttpRequest()
		{
			object ae = DsaRawKey.GetHttpContext(771, 785);
			object @as;
			object au;
			bool bb = !(ae is System.Web.HttpContext);
			if (bb)
			{
				throw new ConnectorException2(704, "There is not a current HTTP Context.");
			}
			@as = nsoftware.Sys.Internal.Public.NetworkParameters.k<System.Web.HttpContext>((System.Web.HttpContext) ae, 'i', 'A');
			bb = ((System.Web.HttpRequest) @as == null);
			if (bb)
			{
				throw new ConnectorException2(704, "There is no valid HTTP session from which to read a request.");
			}
			// Prefix collects a trace that ApplyConfig returns for "debuginfo".
			Prefix = Prefix + "[AS2Receiver] Reading request.\r\n";
			try
			{
				bb = bufferRequest;
				if (bb)
				{
					requestStream = (EdiStream) BuilderRemover.f<System.Web.HttpRequest>((System.Web.HttpRequest) @as, 133, 214);
				}
				else
				{
					requestStream = (EdiStream) (System.IO.Stream) new HttpRequestStream((System.Web.HttpRequest) @as);
				}
				// The header list is cleared first so a second call does not append a second copy
				// of every header.
				XmlNode.ClearList<System.Collections.ArrayList>(headers, 966, 914);

				au = ClientException.C<System.Web.HttpRequest>((System.Web.HttpRequest) @as, 'P', '$');
				string[] keys = (string[]) (object) ArrayCaster.A<System.Collections.Specialized.NameValueCollection>((System.Collections.Specialized.NameValueCollection) au, 'ͪ', 864);
				for (int i = 0; i < keys.Length; i++)
				{
					string key = keys[i];
					object v = Rc4Unsupported.LookupValue<System.Collections.Specialized.NameValueCollection, string>((System.Collections.Specialized.NameValueCollection) au, key, 'Ǵ', 'Ǯ');
					nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(headers, new NameValue(key, (string) v), 158, 237);
				}
			}
			catch (System.Exception ah)
			{
				// Any failure while wrapping the stream or copying headers is reported as 703,
				// keeping the original exception inside.
				throw new ConnectorException2(ah, 703, ConnectorException2.GetMessage(ah));
			}

			ParseHeaders();
			Prefix += "[AS2Receiver] Finished reading request.\r\n";
		}

		/// <summary>
		/// SmimeMessage.JoinHeaders returns an object; the as-cast turns a non-string result into
		/// null.
		/// </summary>
		private string GetHeader(string ae)
		{
			object @as = SmimeMessage.JoinHeaders(headers, ae);
			return @as as string;
		}

		/// <summary>
		/// Re-derives the header-based fields from the current header list. AS2-From, AS2-To and
		/// AS2-Version are read only when as2FromHeader is non-empty. The signed receipt protocol
		/// and MIC list come out of Disposition-Notification-Options via ExtractParameter, each
		/// ending at ';' or CR.
		/// </summary>
		protected internal void ParseHeaders()
		{
			object ae;
			bool @as = !ConnectorBase.AreEqual(as2FromHeader, "", 943, 'Ζ');
			if (@as)
			{
				As2From = As2Sender.UnquoteValue(this.GetHeader(as2FromHeader));
				As2To = As2Sender.UnquoteValue(this.GetHeader(as2ToHeader));
				IncomingAs2Version = this.GetHeader(as2VersionHeader);
			}

			messageId = this.GetHeader("Message-Id");

			dispositionNotificationTo = this.GetHeader("Disposition-Notification-To");
			receiptDeliveryOption = this.GetHeader("Receipt-delivery-option");

			subject = this.GetHeader("Subject");

			contentType = this.GetHeader("Content-Type");
			ae = this.GetHeader("Disposition-Notification-Options");
			signedReceiptProtocol = ExtractParameter((string) ae, 0, "signed-receipt-protocol=", ";\r");
			receiptMicAlgorithm = ExtractParameter((string) ae, 0, "signed-receipt-micalg=", ";\r");
			ediintFeatures = this.GetHeader("EDIINT-Features");
		}

		/// <summary>
		/// One branch per configuration key. When ae.M() is true, a branch returns the current
		/// value as text; otherwise it stores the value read from ae and the method returns "".
		/// Keys that no branch matches go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader ae)
		{
			if (ae.e("AcceptAnySignerCert"))
			{
				if (ae.M())
				{
					return "" + GetAcceptAnySigner();
				}
				SetAcceptAnySigner(ae.D());
			}
			else if (ae.e("AcceptAnySSLServerCert") || ae.e("AcceptAnyServerCert"))
			{
				if (ae.M())
				{
					return "" + base.IsOpen2;
				}
				base.IsOpen2 = ae.D();
			}
			else if (ae.e("AssumeEncrypted"))
			{
				if (ae.M())
				{
					return "" + assumeEncrypted;
				}
				assumeEncrypted = ae.D();
			}
			else if (ae.e("AssumeSigned"))
			{
				if (ae.M())
				{
					return "" + assumeSigned;
				}
				assumeSigned = ae.D();
			}
			else if (ae.e("AsyncMDNClientAuth"))
			{
				if (ae.M())
				{
					return "" + base.Recording;
				}
				base.Recording = ae.D();
			}
			else if (ae.e("User"))
			{
				if (ae.M())
				{
					return this.Prompt;
				}
				this.Prompt = ae.e();
			}
			else if (ae.e("Password"))
			{
				if (ae.M())
				{
					return Script;
				}
				Script = ae.e();
			}
			else if (ae.e("AuthScheme"))
			{
				if (ae.M())
				{
					return "" + Retries;
				}
				Retries = ae.G();
			}
			else if (ae.e("MaxParts"))
			{
				if (ae.M())
				{
					return "" + mimeParser.GetBufferSize();
				}
				mimeParser.SetMaxParts(ae.G());
			}
			else if (ae.e("AS2Version") || ae.e("AS2VersionOutgoing"))
			{
				if (ae.M())
				{
					return GetException();
				}
				SetAs2Version(ae.e());
			}
			else if (ae.e("AS2VersionIncoming") && ae.M())
			{
				return GetIncomingAs2Version();
			}
			else if (ae.e("data-dir"))
			{
				Pattern = ae.e();
			}
			else if (ae.e("debuginfo"))
			{
				return Prefix;
			}
			else if (ae.e("DecodeQuotedPrintable"))
			{
				if (ae.M())
				{
					return "" + base.Connected;
				}
				base.Connected = ae.D();
			}
			else if (ae.e("EncryptionAlgorithm") && ae.M())
			{
				return AlgorithmEntry.FindName(GetDoubleByteFlag());
			}
			else if (ae.e("EncryptionType") && ae.M())
			{
				return GetEncryptionType();
			}
			else if (ae.e("ErrorProcessingFlags"))
			{
				if (ae.M())
				{
					return "" + IsOpen3();
				}
				SetErrorProcessingFlags(ae.G());
			}
			else if (ae.e("ErrorReportingFlags"))
			{
				if (ae.M())
				{
					return "" + AttachCurrentThread();
				}
				SetErrorReportingFlags(ae.G());
			}
			else if (ae.e("FileName") && ae.M())
			{
				return settings.h;
			}
			else if (ae.e("InSitu-Archive-Dir"))
			{
				settings.X = ae.e();
			}
			else if (ae.e("InSitu-Log-Dir"))
			{
				Output = ae.e();
			}
			else if (ae.e("InSitu-MyId"))
			{
				inSituMyId = ae.e();
			}
			else if (ae.e("InSitu-Payload-Dir"))
			{
				inSituPayloadDir = ae.e();
			}
			else if (ae.e("InSitu-Request-Dir"))
			{
				inSituRequestDir = ae.e();
				inSituDirectory = new InSituTestRunner();
			}
			else if (ae.e("InSitu-Status-Dir"))
			{
				Username = ae.e();
			}
			else if (ae.e("LogOptions"))
			{
				if (ae.M())
				{
					return GetLogOptions();
				}
				// The text is passed through GetTaskCommand.TransformString before storing, so
				// HasLogOption tests the transformed text.
				this.SetLogOptions(GetTaskCommand.TransformString(ae.e(), 'ɗ', 'ɮ'));
			}
			else if (ae.e("MDNMessageId"))
			{
				if (ae.M())
				{
					return GetBracketedFromAddress();
				}
				SetText(ae.O());
			}
			else if (ae.e("MDNMICAlgorithm"))
			{
				if (ae.M())
				{
					return "" + this.GetMicAlgorithm();
				}
				SetMicAlgorithm(ae.G());
			}
			else if (ae.e("MDNReportingUA"))
			{
				if (ae.M())
				{
					return this.GetReportingUa();
				}
				this.SetReportingUa(ae.O());
			}
			else if (ae.e("MDNSendingMode"))
			{
				if (ae.M())
				{
					return "" + this.GetMdnSendingMode();
				}
				this.SetMdnSendingMode(ae.G());
			}
			else if (ae.e("MDNWarning"))
			{
				if (ae.M())
				{
					return GetMdnWarning();
				}
				this.SetMdnWarning(ae.O());
			}
			else if (ae.e("ProcessingError"))
			{
				// Reading answers whether any bit is set, including the 32768 "not processed"
				// marker. Writing true adds bit 128, and writing false clears every bit, which
				// also removes that marker.
				if (ae.M())
				{
					return "" + (processingFlags != 0);
				}
				if (ae.D())
				{
					processingFlags = processingFlags | 128;
				}
				else
				{
					processingFlags = 0;
				}
			}
			else if (ae.e("ProcessMIMEHeaders"))
			{
				if (ae.M())
				{
					return "" + settings.P;
				}
				settings.P = ae.D();
			}
			else if (ae.e("ProxyAuthorization"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxyAuthScheme"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxyPassword"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxyPort"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxyServer"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxySSL"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("ProxyUser"))
			{
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("AsyncMDNTimeout"))
			{
				if (ae.M())
				{
					return "" + ((ExpectSession) asyncPoster).GetText();
				}
				asyncPoster.SetPriority(ae.G());
			}
			else if (ae.e("UseIPv6"))
			{
				if (ae.M())
				{
					return "" + ((ErrorNotifier) asyncPoster).D();
				}
				asyncPoster.SetAbsoluteTimeout(ae.D());
			}
			else if (ae.e("SSLEnabledProtocols"))
			{
				if (ae.M())
				{
					return asyncPoster.ApplyConfig(ae);
				}
				asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("RequireAS2To"))
			{
				if (ae.M())
				{
					return settings.d;
				}
				settings.d = ae.e();
			}
			else if (ae.e("ReceiptSigningProtocol"))
			{
				if (ae.M())
				{
					return "" + GetSignatureType();
				}
				SetSignatureType(ae.G());
			}
			else if (ae.e("RequestFile"))
			{
				if (ae.M())
				{
					return "" + this.requestFile;
				}
				this.requestFile = ae.e();
			}
			else if (ae.e("RequestedMICAlgorithms") && ae.M())
			{
				return this.GetReceiptMicAlgorithm();
			}
			else if (ae.e("RequestedSignatureProtocol") && ae.M())
			{
				return this.GetSignedReceiptProtocol();
			}
			else if (ae.e("RequireEncrypt"))
			{
				if (ae.M())
				{
					return "" + requireEncrypt;
				}
				requireEncrypt = ae.D();
			}
			else if (ae.e("RequireSign"))
			{
				if (ae.M())
				{
					return "" + settings.F;
				}
				settings.F = ae.D();
			}
			else if (ae.e("SenderSignatureAlgorithm"))
			{
				if (ae.M())
				{
					return GetSenderSignatureAlgorithm();
				}
				this.SetSenderSignatureAlgorithm(ae.e());
			}
			else if (ae.e("SignatureType") && ae.M())
			{
				return GetSignatureProtocol();
			}
			else if (ae.e("SignWithSecondary"))
			{
				if (ae.M())
				{
					return "" + settings.q;
				}
				settings.q = ae.D();
			}
			else if (ae.e("SMTPFrom"))
			{
				if (ae.M())
				{
					return Directory;
				}
				Directory = ae.e();
			}
			else if (ae.e("SMTPServer"))
			{
				if (ae.M())
				{
					return settings.R;
				}
				settings.R = ae.e();
			}
			else if (ae.e("SMTPSubject") || ae.e("ResponseSubject"))
			{
				if (ae.M())
				{
					return settings.y;
				}
				settings.y = ae.e();
			}
			else if (ae.e("UseCryptoAPI"))
			{
				if (ae.M())
				{
					return "" + Verbose;
				}
				Verbose = ae.D();
			}
			else if (ae.e("UseStatusCodeOnly"))
			{
				if (ae.M())
				{
					return "" + settings.c;
				}
				settings.c = ae.D();
			}
			else if (ae.e("DecodeTempDirectory"))
			{
				if (ae.M())
				{
					return settings.t;
				}
				settings.t = ae.e();
			}
			else if (ae.e("CloseStreamAfterProcessing"))
			{
				if (ae.M())
				{
					return "" + closeStreamAfterProcessing;
				}
				closeStreamAfterProcessing = ae.D();
			}
			else if (ae.e("BufferRequest"))
			{
				if (ae.M())
				{
					return "" + bufferRequest;
				}
				bufferRequest = ae.D();
			}
			else if (ae.e("EncodedMessageId"))
			{
				if (ae.M())
				{
					return "" + encodedMessageId;
				}
				encodedMessageId = ae.e();
			}
			else if (ae.e("FirewallData"))
			{
				return asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("InBufferSize"))
			{
				return asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("OutBufferSize"))
			{
				return asyncPoster.ApplyConfig(ae);
			}
			else if (ae.e("HashLogNames"))
			{
				if (ae.M())
				{
					return "" + base.Dirty;
				}
				base.Dirty = ae.D();
			}
			else if (ae.e("DetectDuplicates"))
			{
				if (ae.M())
				{
					return "" + Aborted;
				}
				Aborted = ae.D();
			}
			else if (ae.e("WarnOnMDNFailure"))
			{
				if (ae.M())
				{
					return "" + warnOnMdnFailure;
				}
				warnOnMdnFailure = ae.D();
			}
			else if (ae.e("NormalizeMIC"))
			{
				if (ae.M())
				{
					return "" + base.Active;
				}
				base.Active = ae.D();
			}
			else if (ae.e("LogDebug"))
			{
				if (ae.M())
				{
					return "" + auditLog.HasMore();
				}
				auditLog.SetEnabled(ae.D());
			}
			else if (ae.e("LogHeadersToSeparateFile"))
			{
				if (ae.M())
				{
					return "" + base.Ready;
				}
				base.Ready = ae.D();
			}
			else if (ae.e("LogFilename"))
			{
				if (ae.M())
				{
					return GetLogNameTemplate();
				}
				SetLogFilename(ae.O());
			}
			else if (ae.e("ETag") && ae.M())
			{
				string @as = GetEtag();
				return @as == null ? "" : @as;
			}
			else if (ae.e("CEMCertDir"))
			{
				if (ae.M())
				{
					return GetCemCertDir();
				}
				SetCemCertDir(ae.e());
			}
			else if (ae.e("InvalidFilenameMDNAction"))
			{
				if (ae.M())
				{
					return "" + invalidFilenameAction;
				}
				invalidFilenameAction = ae.G();
			}
			else if (ae.e("SignerCertType"))
			{
				if (ae.M())
				{
					return "" + signerCertType;
				}
				signerCertType = ae.G();
			}
			else if (ae.e("CertificateType"))
			{
				if (ae.M())
				{
					return "" + Depth;
				}
				Depth = ae.G();
			}
			else if (ae.e("SSLAcceptServerCertType"))
			{
				if (ae.M())
				{
					return "" + base.Counter;
				}
				base.Counter = ae.G();
			}
			else if (ae.e("RequestType") && ae.M())
			{
				return "" + requestType;
			}
			else if (ae.e("CEMRequestId") && ae.M())
			{
				return settings.k.GetRequestId();
			}
			else if (ae.e("CustomData"))
			{
				if (ae.M())
				{
					return settings.j;
				}
				settings.j = ae.O();
			}
			else if (ae.e("OverwriteCEMCerts"))
			{
				if (ae.M())
				{
					return "" + Echo;
				}
				Echo = ae.D();
			}
			else
			{
				return base.ApplyConfig(ae);
			}
			return "";
		}

		/// <summary>
		/// Counter 1 stores the certificate in the second slot, any other value in Writer.
		/// WriteFlaggedBytes accepts a server certificate that equals either slot.
		/// </summary>
		public void SetSslAcceptServerCert(Certificate ae)
		{
			bool @as;
			@as = (base.Counter == 1);
			if (@as)
			{
				settings.I = ae;
			}
			else
			{
				Writer = ae;
			}
		}

		/// <summary>
		/// ErrorText is the restart directory; the Etag handling in ParseRequest and
		/// ReceiveAndStore keeps partial uploads there.
		/// </summary>
		public void SetRestartDirectory(string ae)
		{
			base.ErrorText = ae;
		}

		public void SetIndexedText(int ae, string @as)
		{
		}

		public void WriteTriple(string ae, int @as, string au)
		{
		}

		public void SetNumberedText(int ae, string @as)
		{
		}

		public void Flush(int ae)
		{
		}

		/// <summary>
		/// Forwards the error code and text to the listener; ProcessCertificateExchange reports
		/// certificate file problems here with code 306.
		/// </summary>
		public override void OnError(int ae, string @as)
		{
			bool au = (Dispatcher != null);
			if (au)
			{
				Dispatcher.MetadataIndexed(ae, @as);
			}
		}

		public void NotifyCemRequest(string ae, string @as)
		{
			bool au = (Dispatcher != null);
			if (au)
			{
				Dispatcher.MetadataText(ae, @as);
			}
		}

		public void NotifyCemResponse(string ae, string @as)
		{
			bool au = (Dispatcher != null);
			if (au)
			{
				Dispatcher.MetadataLabel(ae, @as);
			}
		}

		/// <summary>
		/// Asks the listener about the payload file name through NotifyFileName, then applies
		/// InvalidFilenameMDNAction. The parameters mark a missing name (au), an illegal name (bb)
		/// and a duplicate (bc, which the listener may change). Nothing happens for certificate
		/// exchanges or when the action is 0. Checks go in the order duplicate, illegal, missing,
		/// so only the first true one counts.
		/// </summary>
		public void NoOpNotifyFull(string ae, string @as, bool au, bool bb, bool bc)
		{
			bool[] be = new bool[1];
			be[0] = bc;
			NotifyFileName(ae, @as, be);
			bc = be[0];
			bool ce = (!(base.Closed)) ? (invalidFilenameAction == 0) : true;
			if (!ce)
			{
				// Action 1 keeps the payload and records an MDN warning plus a .log line.
				ce = (invalidFilenameAction == 1);
				if (ce)
				{
					ce = bc;
					if (ce)
					{
						this.SetMdnWarning("Duplicate-filename-encountered, unique filename generated");
						auditLog.WriteText(".log", "Duplicate document detected, unique filename generated.\r\n");
					}
					else
					{
						ce = bb;
						if (ce)
						{
							this.SetMdnWarning("Illegal filename, unique filename generated");
							auditLog.WriteText(".log", "Illegal filename, unique filename generated.\r\n");
						}
						else
						{
							ce = au;
							if (ce)
							{
								this.SetMdnWarning("Filename for payload not provided, unique filename generated");
								auditLog.WriteText(".log", "Filename for payload not provided, unique filename generated.\r\n");
							}
						}
					}
				}
				else
				{
					// Action 2 sets bit 256, 512 or 1024 and throws a ConnectorEndpoint error
					// unless the same bit is set in errorProcessingFlags. For example, an illegal
					// name with errorProcessingFlags 512 only sets the bit, and BuildDisposition
					// later reports "Illegal filename, payload rejected".
					ce = (invalidFilenameAction == 2);
					if (ce)
					{
						ce = bc;
						if (ce)
						{
							processingFlags = processingFlags | 256;
							ce = ((errorProcessingFlags & 256) == 0);
							if (ce)
							{
								throw new ConnectorEndpoint(776, "Duplicate filename.");
							}
						}
						else
						{
							ce = bb;
							if (ce)
							{
								processingFlags = processingFlags | 512;
								ce = ((errorProcessingFlags & 512) == 0);
								if (ce)
								{
									throw new ConnectorEndpoint(777, "Do not accept illegal filename.");
								}
							}
							else
							{
								ce = au;
								if (ce)
								{
									processingFlags = processingFlags | 1024;
									ce = ((errorProcessingFlags & 1024) == 0);
									if (ce)
									{
										throw new ConnectorEndpoint(778, "Do not accept empty filename.");
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The one-element array lets the listener change the duplicate flag that NoOpNotifyFull
		/// reads back.
		/// </summary>
		public void NotifyFileName(string ae, string @as, bool[] au)
		{
			bool bb = (Dispatcher != null);
			if (bb)
			{
				Dispatcher.MetadataRecord(ae, @as, au);
			}
		}

		public void LogWithSource(string ae, string @as, string au)
		{
			bool bb = (Dispatcher != null);
			if (bb)
			{
				Dispatcher.MetadataTriple(ae, @as, au);
			}
		}

		public void LogMessage(string ae, string @as)
		{
			bool au = (Dispatcher != null);
			if (au)
			{
				Dispatcher.MetadataPair(ae, @as);
			}
		}

		public void WritePair(string ae, string @as)
		{
		}

		public void WriteFlags(string ae, bool[] @as)
		{
		}

		public void WriteDetails(string ae, string @as, string au, string bb, string bc, bool be)
		{
		}

		public void ClearRows(int ae)
		{
		}

		public void WriteRow(string ae, int @as, string au)
		{
		}

		public void AppendBlock(int ae, long @as, int au, byte[] bb)
		{
		}

		/// <summary>
		/// The listener is cast to IStreamSink here, which the other notifications do not require.
		/// </summary>
		public void WriteText(string ae)
		{
			bool @as = Dispatcher != null;
			if (@as)
			{
				((IStreamSink) Dispatcher).WriteText(ae);
			}
		}

		/// <summary>
		/// Marks bc[0] true when the presented certificate bytes equal either SSL accept
		/// certificate, before the listener sees the same array and may change it.
		/// </summary>
		public void WriteFlaggedBytes(byte[] ae, string @as, string au, string bb, bool[] bc)
		{
			bool by, cb, @do;
			by = Writer != null && (CertificateCodec.CertificatesEqual(ae, Writer.GetData()));
			if (by)
			{
				bc[0] = true;
			}
			cb = !bc[0] && (settings.I != null && (CertificateCodec.CertificatesEqual(ae, settings.I.GetData())));
			if (cb)
			{
				bc[0] = true;
			}
			@do = Dispatcher != null;
			if (@do)
			{
				Dispatcher.WriteFlaggedBytes(ae, @as, au, bb, bc);
			}
		}

		/// <summary>
		/// Validates its inputs (772), then delivers by scheme. A transformed URL that starts with
		/// "http" is posted through the asynchronous poster; "mailto:" is mailed through SMTP; any
		/// other value fails with 702. Setup errors and post errors are both reported as 762, mail
		/// errors as 761.
		/// </summary>
		public void SendAsyncMdn(string ae, byte[] @as, string au)
		{
			string bb;
			bool bool_1 = ae == null;
			if (bool_1)
			{
				bb = "Could not send Async MDN: you must specify the URL.";
				throw new ConnectorException2(772, bb);
			}
			bool_1 = ((@as == null) || ((@as).Length == 0));
			if (bool_1)
			{
				bb = "Could not send Async MDN: you must specify the receipt to be sent.";
				throw new ConnectorException2(772, bb);
			}
			bool_1 = ((au == null) || ((au).Length == 0));
			if (bool_1)
			{
				bb = "Could not send Async MDN: you must specify the receipt headers to be sent.";
				throw new ConnectorException2(772, bb);
			}
			bool_1 = FlaggedEnvelope.StartsWithText(GetTaskCommand.TransformString(ae, 'ʝ', 'ʤ'), "http", 777, 'ͷ');
			if (bool_1)
			{
				try
				{
					bool_1 = asyncPoster == null;
					if (bool_1)
					{
						// The poster is recreated when it is null, so delivery also works after
						// state that cleared it.
						asyncPoster = new FileScanner(this, SyncRoot);
					}
					((ComponentBase) asyncPoster).GetConfigValue("RecordToFile=" + ((ComponentBase) this).GetConfigValue("RecordToFile"));
					asyncPoster.vc = true;
					// Credentials and the AuthScheme value are passed only when a User is
					// configured.
					bool_1 = ((Prompt == null) || (CertificateCodec.EqualsIgnoreCase(Prompt, "")));
					if (!(bool_1))
					{
						asyncPoster.Kd(Retries);
						asyncPoster.Ku(Prompt);
						asyncPoster.Kq(Script);
					}
					asyncPoster.yP(base.IsOpen2);
					asyncPoster.n(Writer);
					asyncPoster.ov(settings.o);
					asyncPoster.yF(settings.A);
					// A Date header is appended when the date can be formatted; a formatting
					// failure leaves the headers as they were.
					try
					{
						au = au + "Date: " + As2Sender.FormatHttpDate() + "\r\n";
					}
					catch (System.Exception)
					{
					}
					asyncPoster.Bp(au);
					asyncPoster.KY(@as);
				}
				catch (System.Exception bd)
				{
					bb = "Could not configure asynchronous post: " + ConnectorException2.GetMessage(bd);
					throw new ConnectorException2(762, bb);
				}

				try
				{
					asyncPoster.O(ae);
				}
				catch (System.Exception bd)
				{
					bb = "Unable to post asynchronous receipt: " + ConnectorException2.GetMessage(bd);
					throw new ConnectorException2(762, bb);
				}
			}
			else
			{
				// The mail address is what follows the seven characters of "mailto:". SMTPServer
				// and SMTPFrom must both be set, or the send fails with 761.
				bool_1 = FlaggedEnvelope.StartsWithText(ae, "mailto:", 228, '\u009A');
				if (bool_1)
				{
					bool_1 = ConnectorBase.AreEqual(settings.R, "", 800, '̙');
					if (bool_1)
					{
						bb = "Could not mail asynchronous receipt: you must specify a mail server.";
						throw new ConnectorException2(761, bb);
					}
					bool_1 = ConnectorBase.AreEqual(Directory, "", 889, '̀');
					if (bool_1)
					{
						bb = "Could not mail asynchronous receipt: you must specify smtpFrom.";
						throw new ConnectorException2(761, bb);
					}
					try
					{
						string qvar_1 = CertificateCodec.SkipChars(ae, 7);
						SmtpMailSession qvar_3 = new SmtpMailSession(null, this);
						qvar_3.yL(settings.R);
						qvar_3.SetFrom(Directory);
						qvar_3.SetSubject(au);
						qvar_3.SetBodyBytes(@as);
						qvar_3.SetTo(qvar_1);
						qvar_3.SendMail();
					}
					catch (ConnectorException2 verr_28)
					{
						bb = "Could not mail asynchronous receipt: " + verr_28.GetDescription();
						throw new ConnectorException2(761, bb);
					}
				}
				else
				{
					bb = "Unrecognized value for ReceiptDeliveryOption: " + receiptDeliveryOption;
					throw new ConnectorException2(702, bb);
				}
			}
		}

		/// <summary>
		/// Delivers the receipt built by SendMdn. When no receipt was requested, or an async
		/// receipt was requested, the client first gets a plain acknowledgement. A sync receipt is
		/// written into the HTTP response; an async one goes through SendAsyncMdn. Delivery errors
		/// are logged, held until the InSitu receipt is written, and then thrown.
		/// </summary>
		public void SendResponse()
		{
			ConnectorException2 ae = null;
			bool @as = false;
			object au, bb;
			bool bool_1;

			bool_1 = CertificateCodec.IsNullOrEmpty(dispositionNotificationTo);
			if (bool_1)
			{
				bool_1 = HasLogOption(LogOptionStatus);
				if (bool_1)
				{
					bool_1 = settings.G;
					if (bool_1)
					{
						auditLog.WriteText(".log", "Request was already acknowledged. No response to send.\r\n");
					}
					else
					{
						auditLog.WriteText(".log", "200 OK returned to client (no receipt requested).\r\n");
					}
				}
				// settings.G is set by SendAcknowledgement, so a request already acknowledged is
				// not acknowledged twice.
				@as = !settings.G;
			}
			bool_1 = !ConnectorBase.AreEqual(receiptDeliveryOption, "", 858, 'ͣ');
			if (bool_1)
			{
				bool_1 = HasLogOption(LogOptionStatus);
				if (bool_1)
				{
					bool_1 = settings.G;
					if (bool_1)
					{
						auditLog.WriteText(".log", "200 OK already returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.\r\n");
					}
					else
					{
						auditLog.WriteText(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.\r\n");
					}
				}
				@as = !settings.G;
			}
			if (@as)
			{
				this.SendAcknowledgement();
			}

			// Logged before delivery is attempted, so the .mdn file exists even if sending fails.
			LogReceipt();
			// Sync case: a receipt was requested and no delivery option was given.
			bool_1 = !ConnectorBase.AreEqual(dispositionNotificationTo, "", 278, 'į') && ConnectorBase.AreEqual(receiptDeliveryOption, "", 673, 'ʘ');
			if (bool_1)
			{
				au = DsaRawKey.GetHttpContext(299, 313);
				bool_1 = !(au is System.Web.HttpContext);
				if (bool_1)
				{
					throw new ConnectorException2(721, "There is no HTTP environment in which to send a response.");
				}
				bb = TextBuilder.b<System.Web.HttpContext>((System.Web.HttpContext) au, 'ɺ', 520);
				bool_1 = (System.Web.HttpResponse) bb == null;
				if (bool_1)
				{
					throw new ConnectorException2(721, "There is no HTTP session in which to send a response.");
				}
				bool_1 = (this.receipt == null);
				if (bool_1)
				{
					throw new ConnectorException2(705, "There is no receipt to send.");
				}
				try
				{
					MimeHeaders bc = new MimeHeaders();
					bc.SetRaw(this.receipt.GetRawMessage());
					bc.Parse();
					// The receipt's header text is parsed and each header is copied onto the
					// response before the Content-Length and the body.
					for (int be = 0; be < bc.Count(); be++)
					{
						Md4Hash.q<string, string, System.Web.HttpResponse>((System.Web.HttpResponse) bb, bc.GetName(be), bc.GetValue(be), 624, 'ș');
					}

					Md4Hash.q<string, string, System.Web.HttpResponse>((System.Web.HttpResponse) bb, "Content-Length", "" + this.receipt.GetBytes().Length, 681, 'ˀ');
					As2ConfigClient.R<System.Web.HttpResponse>((System.Web.HttpResponse) bb, this.receipt.GetBytes(), 715, 737);
					LicenseChecker.g<System.Web.HttpResponse>((System.Web.HttpResponse) bb, 'X', 106);
					// A failure in this last call on the HttpApplication is only logged; the
					// receipt has already been written.
					try
					{
						Pt.A<System.Web.HttpApplication>(ItemReader.y<System.Web.HttpContext>((System.Web.HttpContext) au, 111, 'w'), 885, 'ͥ');
					}
					catch (System.Exception by)
					{
						bool_1 = warnOnMdnFailure;
						if (bool_1)
						{
							auditLog.WriteText(".wrn", "Error in closing response: " + FeedItemCallback.GetExceptionMessage<System.Exception>(by, 'Q', 39));
						}
						else
						{
							this.LogError("Error in closing response: " + FeedItemCallback.GetExceptionMessage<System.Exception>(by, 'æ', 144));
						}
					}
				}
				catch (System.Exception by)
				{
					bool_1 = warnOnMdnFailure;
					if (bool_1)
					{
						auditLog.WriteText(".wrn", ConnectorException2.GetMessage(by));
					}
					else
					{
						this.LogError(ConnectorException2.GetMessage(by));
					}
					bool_1 = by is ConnectorException2;
					if (bool_1)
					{
						ae = (ConnectorException2) by;
					}
					else
					{
						ae = new ConnectorException2(by, 771, "Cannot send response: " + ConnectorException2.GetMessage(by));
					}
				}
			}
			else
			{
				// Async case: both fields are non-empty. When both are empty, nothing is sent at
				// this point.
				bool_1 = ConnectorBase.AreEqual(dispositionNotificationTo, "", 521, 'Ȱ') || ConnectorBase.AreEqual(receiptDeliveryOption, "", 889, '̀');
				if (!bool_1)
				{
					try
					{
						this.SendAsyncMdn(receiptDeliveryOption, this.receipt.GetBytes(), this.receipt.GetRawMessage());
						bool_1 = HasLogOption(LogOptionStatus);
						if (bool_1)
						{
							auditLog.WriteText(".log", "Asynchronous receipt delivered successfully.\r\n");
						}
					}
					catch (System.Exception by)
					{
						bool_1 = auditLog.HasPath();
						if (bool_1)
						{
							string co = "FAILURE delivering asynchronous receipt: " + ConnectorException2.GetMessage(by);
							// On async failure, the trace and stack trace go to .debug whenever a
							// log path exists, regardless of LogOptions.
							auditLog.WriteText(".debug", Prefix);
							auditLog.WriteText(".debug", StackTraceHelper.GetStackTrace<System.Exception>(by, 'ʛ', 670));
							bool_1 = HasLogOption(LogOptionStatus);
							if (bool_1)
							{
								auditLog.WriteText(".log", co);
							}
							bool_1 = HasLogOption(LogOptionErrors);
							if (bool_1)
							{
								auditLog.WriteText((warnOnMdnFailure) ? ".wrn" : ".err", co);
							}
						}
						bool_1 = by is ConnectorException2;
						if (bool_1)
						{
							ae = (ConnectorException2) by;
						}
						else
						{
							ae = new ConnectorException2(by, 771, "Exception: " + ConnectorException2.GetMessage(by));
						}
					}
				}
			}
			bool_1 = !(inSituFile == null);
			if (bool_1)
			{
				SendInSituReceipt(ae);
			}
			else
			{
				Prefix = Prefix + "[AS2Receiver] Not doing InSitu currently.\r\n";
			}

			bool_1 = !(ae == null);
			if (bool_1)
			{
				throw ae;
			}
		}

		private static string ExtractParameter(string ae, int @as, string au, string bb)
		{
			// The search runs on transformed copies of both strings, while the slice below is
			// taken from the untransformed ae.
			int bc = SspiNative.IndexOfText<string, string>(GetTaskCommand.TransformString(ae, 'ĩ', 'Đ'), GetTaskCommand.TransformString(au, '~', 'G'), @as, '`', 79);
			int be, by, cb, ce;
			string ch;
			bool bool_1 = (bc == -1);
			if (bool_1)
			{
				ch = "";
			}
			else
			{
				be = bc + HashDeriveBytes.GetStringLength(au, '̡', '̲');
				by = HashDeriveBytes.GetStringLength(ae, '\u009A', '\u0089');
				for (cb = 0; cb < (bb).Length; cb++)
				{
					ce = CharBuffer.IndexOfChar<string>(ae, MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(bb, cb, 'Ȋ', 574), be, 359, 256);
					bool_1 = (ce) != (-1) && (by) > (ce);
					if (bool_1)
					{
						by = ce;
					}
				}
				ch = CertificateCodec.SliceString(ae, be, by);
			}
			return ch;
		}

		/// <summary>
		/// Answers an Etag restart probe with the byte count already held in the restart file as
		/// Content-Length and no body. Context errors are 721, send errors 771, and a failure in
		/// the final call is only logged.
		/// </summary>
		private void SendRestartResponse(long ae)
		{
			object @as = DsaRawKey.GetHttpContext(582, 596);
			object au;
			bool bb = !(@as is System.Web.HttpContext);
			if (bb)
			{
				throw new ConnectorException2(721, "There is no HTTP environment in which to send a response.");
			}
			au = TextBuilder.b<System.Web.HttpContext>((System.Web.HttpContext) @as, 'Ϲ', 907);
			bb = (System.Web.HttpResponse) au == null;
			if (bb)
			{
				throw new ConnectorException2(721, "There is no HTTP session in which to send a response.");
			}
			try
			{
				XteaEncryptor.N<System.Web.HttpResponse>((System.Web.HttpResponse) au, 200, '\u03A2', 987);
				Md4Hash.q<string, string, System.Web.HttpResponse>((System.Web.HttpResponse) au, "Content-Length", "" + ae, 104, '\u0001');
				LicenseChecker.g<System.Web.HttpResponse>((System.Web.HttpResponse) au, 'ʀ', 690);
				try
				{
					Pt.A<System.Web.HttpApplication>(ItemReader.y<System.Web.HttpContext>((System.Web.HttpContext) @as, 977, 'ω'), 383, 'ů');
				}
				catch (System.Exception by)
				{
					this.LogError("Error in closing response: " + by.Message);
				}
			}
			catch (System.Exception by)
			{
				throw new ConnectorException2(771, ConnectorException2.GetMessage(by));
			}
		}

		/// <summary>
		/// Restores the constructor defaults for a new message. Dispatcher, the rollover
		/// certificate, the CertificateType, SignerCertType and SSLAcceptServerCertType selectors,
		/// the log name template, the CEM settings and results, the InSitu state, and Closed keep
		/// their current values.
		/// </summary>
		public void ResetState()
		{
			settings.F = false;
			requireEncrypt = false;
			settings.c = false;
			base.Connected = true;
			settings.t = "";
			encryptionAlgorithm = "";
			workDirectory = "";
			base.Banner = "";
			base.HostName = null;
			settings.d = "";
			base.ErrorText = "";
			requestStream = null;
			responseStream = null;
			isAsyncPending = false;
			base.Recording = false;
			Prompt = "";
			Script = "";
			Retries = 0;
			autoLogging = true;
			assumeEncrypted = false;
			assumeSigned = false;
			requestFile = "";
			logOptions = LogOptionAll;
			MicAlgorithm = 0;
			SignatureType = 0;
			MdnSendingMode = 0;
			CompressionType = 0;
			settings.w = null;
			Paused = false;
			OutgoingAs2Version = "1.2";
			As2From = "";
			As2To = "";
			IncomingAs2Version = "";
			encodedMessageId = "";
			messageId = "";
			dispositionNotificationTo = "";
			receiptDeliveryOption = "";
			subject = "";
			signedReceiptProtocol = "";
			receiptMicAlgorithm = "";
			senderSignatureAlgorithm = "";
			mdnUrl = "";
			mdnSecureUrl = "";
			auditLog = new FileLogger();
			receipt = null;
			mdnFieldNames = new SegmentArrayList();
			mdnFieldValues = new SegmentArrayList();
			Label2 = "";
			reportingUa = "";
			errorProcessingFlags = 0;
			errorReportingFlags = 0;
			processingFlags = 32768;
			Flagged = false;
			settings.E = null;
			Reader = null;
			settings.u = null;
			settings.L = null;
			settings.s = null;
			settings.V = null;
			settings.o = null;
			Writer = null;
			settings.I = null;
			base.IsOpen2 = false;
			settings.q = false;
			settings.P = true;
			base.Dirty = false;
			Aborted = false;
			warnOnMdnFailure = false;
			Expression = "";
			signatureProtocol = "";
			settings.h = "";
			settings.b = "";
			Matcher = new EdiMimeBody();
			Pattern = null;
			contentType = "";
			settings.y = "Message Disposition Notification";
			settings.R = "";
			Directory = "";
			Prefix = "";
			inSituMyId = "";
			inSituRequestDir = "";
			Output = "";
			Username = "";
			settings.X = "";
			inSituPayloadDir = "";
			headers = new SegmentArrayList();
			responseBody = ComponentBase.EmptyBytes;
			settings.G = false;
			Verbose = false;

			// Header names
			as2FromHeader = "AS2-From";
			as2ToHeader = "AS2-To";
			as2VersionHeader = "AS2-Version";
			ediintFeaturesHeader = "EDIINT-Features";

			closeStreamAfterProcessing = true;
			bufferRequest = true;
			settings.A = new FirewallSettings();
			asyncPoster = null;
			mimeParser = null;
			message = null;
			base.Active = false;
			// A fresh parser and poster are built, so proxy and firewall settings applied to the
			// previous poster are lost.
			mimeParser = new FlatMimeBuilder(SyncRoot);
			asyncPoster = new FileScanner(this, SyncRoot);
			asyncPoster.yE(262144);
		}

		/// <summary>
		/// Sends the plain 200 reply used when no sync receipt will follow: either no receipt was
		/// requested, or async delivery was requested. The body is "200 OK", six bytes, hence
		/// Content-Length "6". With UseStatusCodeOnly the body is empty and the length is "0".
		/// </summary>
		public void SendAcknowledgement()
		{
			object ae, @as;
			bool bool_1 = dispositionNotificationTo == null || dispositionNotificationTo.Length <= 0 || !ConnectorBase.AreEqual(receiptDeliveryOption, "", 13, '4');
			if (bool_1)
			{
				ae = DsaRawKey.GetHttpContext(575, 557);
				bool_1 = (System.Web.HttpContext) ae == null;
				if (bool_1)
				{
					throw new ConnectorException2(721, "There is no HTTP environment in which to send a response.");
				}
				@as = TextBuilder.b<System.Web.HttpContext>((System.Web.HttpContext) ae, 'ɴ', 518);
				bool_1 = (System.Web.HttpResponse) @as == null;
				if (bool_1)
				{
					throw new ConnectorException2(721, "There is no HTTP session in which to send a response.");
				}
				bool_1 = HasLogOption(LogOptionStatus);
				if (bool_1)
				{
					bool_1 = CertificateCodec.IsNullOrEmpty(dispositionNotificationTo);
					if (bool_1)
					{
						auditLog.WriteText(".log", "200 OK returned to client (no receipt requested).\r\n");
					}
					else
					{
						bool_1 = ConnectorBase.AreEqual(receiptDeliveryOption, "", 756, 'ˍ');
						if (!bool_1)
						{
							auditLog.WriteText(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.");
						}
					}
				}
				try
				{
					try
					{
						XteaEncryptor.N<System.Web.HttpResponse>((System.Web.HttpResponse) @as, 200, '\u0006', 127);
						bool_1 = settings.c;
						if (!bool_1)
						{
							Md4Hash.q<string, string, System.Web.HttpResponse>((System.Web.HttpResponse) @as, "Content-Length", "6", 463, 'Ʀ');
							MelmeTro.As2connectorOps.As2ReceiveFile.D<System.Web.HttpResponse, string>((System.Web.HttpResponse) @as, "200 OK", 399, 'ư');
						}
						else
						{
							Md4Hash.q<string, string, System.Web.HttpResponse>((System.Web.HttpResponse) @as, "Content-Length", "0", 675, 'ˊ');
						}
						LicenseChecker.g<System.Web.HttpResponse>((System.Web.HttpResponse) @as, 'ɡ', 595);
						try
						{
							Pt.A<System.Web.HttpApplication>(ItemReader.y<System.Web.HttpContext>((System.Web.HttpContext) ae, 76, 'T'), 315, 'ī');
						}
						catch (System.Exception by)
						{
							this.LogError("Error in closing response: " + by.Message);
						}
					}
					catch (System.Exception by)
					{
						throw new ConnectorException2(771, ConnectorException2.GetMessage(by));
					}
				}
				finally
				{
					// settings.G is set in finally, so even a failed acknowledgement counts as
					// sent and SendResponse will not try again.
					settings.G = true;
				}
			}
		}

		/// <summary>
		/// Unwraps a signed, encrypted or compressed message with As2Message, then turns the
		/// outcome into processingFlags bits and receipt data. Any error is held in bc and thrown
		/// only after encryption, compression and signature details have been recorded, so the log
		/// summary and receipt still show what was found.
		/// </summary>
		private void ProcessSecuredMessage(EdiStream ae)
		{
			message = new As2Message((ContextBase) this, SyncRoot, ae, true, requireEncrypt, settings.F);
			message.g(IsReady());
			string @as = GetReceiptMicAlgorithmName();
			bool au = !ConnectorBase.AreEqual(@as, "", 289, 'Ę');
			message.SetEncodingPending(true);
			// Hash mode comes from the receipt MIC algorithm name; an empty name selects mode 0.
			message.SetHashMode(au ? this.GetMicAlgorithmId(@as) : 0);
			message.SetCertificate(settings.E);
			message.SetRolloverCertificate(settings.n);
			SegmentArrayList bb = new SegmentArrayList();
			bool bool_1 = settings.s != null;
			if (bool_1)
			{
				nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(bb, settings.s, 480, 403);
			}
			bool_1 = settings.V != null;
			if (bool_1)
			{
				nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(bb, settings.V, 419, 464);
			}
			message.SetSigningKey(bb);
			message.SetPersistOutput(base.Connected);
			// Decoded output goes to DecodeTempDirectory when it is set, otherwise straight to the
			// work directory.
			message.SetOutputPath(HashDeriveBytes.GetStringLength(settings.t, 'ʲ', 'ʡ') > 0 ? settings.t : workDirectory);
			message.SetStrictSignature(base.Active);
			message.SetLogger((IChunkReader) (HasLogOption(LogOptionPayload) ? auditLog : null));

			bool_1 = HasLogOption(LogOptionPayload);
			if (bool_1)
			{
				message.GetLength(auditLog.GetPath() + ".dat");
			}

			ConnectorException2 bc = null;
			try
			{
				message.ProcessMessage(GetHeadersText(), requestStream);
				bool_1 = closeStreamAfterProcessing;
				if (bool_1)
				{
					message.GetAbsoluteTimeout();
				}
				base.Closed = StringIndexer.b(message.GetException(), "application/ediint-cert-exchange+xml", 185, 158) >= 0;
				bool_1 = !base.Closed;
				if (bool_1)
				{
					string hc = message.GetCertificateSubject();
					settings.h = hc;
					settings.b = hc;

					Matcher.SetBody(message.GetCertificateData());
					Matcher.ParseContentType(message.GetCertificateText());
					Matcher.ParseFileName(message.PopMasterThread());
					Matcher.SetTransferEncoding(settings.b);
					Matcher.SetContentTypeRaw(settings.h);
				}
			}
			catch (ConnectorException2 by)
			{
				// After a failure, the rest of a captured body is read and discarded in 256 KiB
				// chunks, so the request log still receives the full body.
				bool_1 = requestStream is CapturingStream;
				if (bool_1)
				{
					try
					{
						byte[] qvar_1 = new byte[262144];
						do
						{
							bool_1 = requestStream.FillBuffer(qvar_1) > 0;
						} while (bool_1);
					}
					catch (System.Exception)
					{
					}
				}
				try
				{
					message.GetAbsoluteTimeout();
				}
				catch (System.Exception)
				{
				}
				// A partially written output file is deleted when an output directory was in use.
				bool_1 = (HashDeriveBytes.GetStringLength(settings.t, '̨', '̻') > 0 || HashDeriveBytes.GetStringLength(workDirectory, 'w', 'd') > 0) && HashDeriveBytes.GetStringLength(message.GetCertificateSubject(), 'ɀ', 'ɓ') > 0;
				if (bool_1)
				{
					new SafeFile(message.GetCertificateSubject()).TryDelete();
				}
				string cb = by.GetDescription();
				int ce = by.GetCode();
				// Error mapping: SocketCloser becomes bit 1 (decryption), ErrorDescriber bit 2
				// (decompression). ConnectorException code 201 becomes bit 8 (authentication), and
				// its other codes bit 4 (integrity), with separate texts for 447 and 304.
				// ConnectorEndpoint filename rejections pass through unchanged, and anything else
				// becomes bit 128. Only some of these paths honour errorProcessingFlags.
				bool_1 = (by is SocketCloser);
				if (bool_1)
				{
					bool_1 = ce == 447;
					if (bool_1)
					{
						processingFlags = processingFlags | 1;
						bool_1 = ((errorProcessingFlags & 1) == 0);
						if (bool_1)
						{
							bc = new ConnectorException2(by, 712, "Unable to decrypt data: Missing data (check content-length).");
						}
					}
					else
					{
						processingFlags = processingFlags | 1;
						bc = new ConnectorException2(by, 712, cb);
					}
				}
				else
				{
					bool_1 = (by is ErrorDescriber);
					if (bool_1)
					{
						processingFlags = processingFlags | 2;
						bc = new ConnectorException2(by, 712, cb);
					}
					else
					{
						bool_1 = (by is ConnectorException);
						if (bool_1)
						{
							bool_1 = ce == 201;
							if (bool_1)
							{
								processingFlags = processingFlags | 8;
								bool_1 = ((errorProcessingFlags & 8) == 0);
								if (bool_1)
								{
									bc = new ConnectorException2(by, 731, "Unable to authenticate signature: " + cb);
								}
							}
							else
							{
								bool_1 = ce == 447;
								if (bool_1)
								{
									processingFlags = processingFlags | 4;
									bool_1 = ((errorProcessingFlags & 4) == 0);
									if (bool_1)
									{
										bc = new ConnectorException2(by, 732, "Unable to verify content integrity: Missing data (check content-length).");
									}
								}
								else
								{
									bool_1 = ce == 304;
									if (bool_1)
									{
										processingFlags = processingFlags | 4;
										bool_1 = ((errorProcessingFlags & 4) == 0);
										if (bool_1)
										{
											bc = new ConnectorException2(by, 732, "Unable to write incoming file: " + cb);
										}
									}
									else
									{
										processingFlags = processingFlags | 4;
										bool_1 = ((errorProcessingFlags & 4) == 0);
										if (bool_1)
										{
											bc = new ConnectorException2(by, 732, "Unable to verify content integrity: " + cb);
										}
									}
								}
							}
						}
						else
						{
							bool_1 = (by is ConnectorEndpoint);
							if (bool_1)
							{
								bc = by;
							}
							else
							{
								processingFlags = processingFlags | 128;
								bc = new ConnectorException2(by);
							}
						}
					}
				}
			}

			string cn = message.GetText();
			bool_1 = HashDeriveBytes.GetStringLength(cn, 'Ɯ', 'Ə') > 0;
			if (bool_1)
			{
				encryptionAlgorithm = message.GetDecryptedContent();
				Expression = "application/pkcs7-mime";
			}
			string co = message.GetHeaderText();
			bool_1 = HashDeriveBytes.GetStringLength(co, '8', '+') > 0;
			if (bool_1)
			{
				CompressionType = 1;
			}

			string cp = message.ThrowPending();
			bool_1 = HashDeriveBytes.GetStringLength(cp, 'ɡ', 'ɲ') > 0;
			if (bool_1)
			{
				senderSignatureAlgorithm = message.GetSignatureBytes();
				int cs = StringIndexer.b(GetTaskCommand.TransformString(cp, 'Û', 'â'), "multipart/signed", 811, 780);
				bool_1 = cs > 0;
				if (bool_1)
				{
					signatureProtocol = ExtractParameter(cp, cs, "protocol=\"", "\"");
					// A signature with no configured signer certificate is accepted by adopting
					// the message's certificate when AcceptAnySignerCert is on. Otherwise it is
					// rejected with 731, unless an earlier error is already pending.
					bool_1 = settings.s == null && settings.V == null && Flagged;
					if (bool_1)
					{
						settings.s = (object) message.GetSignerCertificate() as Certificate;
					}
					else
					{
						bool_1 = settings.s == null && settings.V == null && Flagged == false;
						if (bool_1)
						{
							processingFlags = processingFlags | 128;
							bool_1 = bc == null;
							if (bool_1)
							{
								bc = new ConnectorException2(731, "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.");
							}
						}
					}
				}
			}

			bool_1 = bc != null;
			if (bool_1)
			{
				throw bc;
			}

			// Stored for the Received-Content-MIC field and for duplicate markers.
			settings.w = (object) message.GetContentBytes() as byte[];
			SegmentArrayList qvar_6 = new SegmentArrayList();
			MimeHeaders.ParseInto(qvar_6, message.GetException());
			string ch = SmimeMessage.JoinHeaders(qvar_6, "Content-Type") as string;
			bool_1 = (ch.ToLower().IndexOf("multipart/related") != -1);
			if (bool_1)
			{
				Paused = true;
			}

			bool_1 = (ch.ToLower().IndexOf("disposition-notification") != -1);
			if (bool_1)
			{
				// A disposition-notification body here usually means a receipt was posted to the
				// message URL, so a warning is added to the log summary.
				base.Banner += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
			}

			bool_1 = base.Closed;
			if (bool_1)
			{
				ProcessCertificateExchange(message.GetCertificateData(), message.GetException());
			}
		}

		/// <summary>
		/// Maps an algorithm name to As2Message's hash mode: sha1 1, md5 2, sha-224 3, sha-256 4,
		/// sha-384 5, sha-512 6, anything else 0. These numbers differ from the MicAlgorithm
		/// setting codes.
		/// </summary>
		private int GetMicAlgorithmId(string ae)
		{
			int @as;
			if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, '\u0001', '8'), "sha1", 756, 'ˍ'))
			{
				@as = 1;
			}
			else if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'T', 'm'), "md5", 789, '̬'))
			{
				@as = 2;
			}
			else if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'ĺ', 'ă'), "sha-256", 94, 'g'))
			{
				@as = 4;
			}
			else if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, '\t', '0'), "sha-384", 779, '̲'))
			{
				@as = 5;
			}
			else if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'λ', '\u0382'), "sha-512", 194, 'û'))
			{
				@as = 6;
			}
			else if (ae.ToLower().Equals("sha-224"))
			{
				@as = 3;
			}
			else
			{
				@as = 0;
			}
			return @as;
		}

		/// <summary>
		/// Makes sure headers are available. It reads the HTTP request when no stream exists yet.
		/// When the header list is already filled (from the HTTP collection), the stream is taken
		/// to start at the body; otherwise the header block is read byte by byte from the stream.
		/// </summary>
		protected internal void ReadRequestHeaders()
		{
			ByteBuffer ae;
			bool @as;
			int au;
			bool be_1 = requestStream == null;
			if (be_1)
			{
				this.ReadHttpRequest();
			}
			be_1 = requestStream == null;
			if (be_1)
			{
				throw new ConnectorException2(704, "No request present.");
			}
			be_1 = headers.CountItems() == 0;
			if (be_1)
			{
				ae = new ByteBuffer();
				try
				{
					// @as records that the previous two bytes were CR LF, so a second CR LF in a
					// row ends the header block. A stream that ends first, or a block longer than
					// 5000 bytes, is reported as 702.
					@as = false;
					while (true)
					{
						au = requestStream.ReadByte();
						be_1 = au != -1 && ae.GetLength() <= 5000;
						if (!be_1)
						{
							throw new ConnectorException2(702, "Invalid headers: no message headers.");
						}
						ae.AppendInt32(au);
						if (au == 13)
						{
							au = requestStream.ReadByte();
							ae.AppendInt32(au);
							if (au == 10)
							{
								if (@as)
								{
									break;
								}
								@as = true;
								continue;
							}
						}
						@as = false;
					}
				}
				catch (System.IO.IOException verr_31)
				{
					throw new ConnectorException2(703, "Cannot read request stream: " + ConnectorException2.GetMessage(verr_31));
				}
				this.SetHeadersFromText(ae.ToText());
			}
		}

		/// <summary>
		/// Removes one "-duplicate-N" suffix, where N is any run of digits. For example,
		/// "order-duplicate-12.edi" becomes "order.edi". A name without the marker is returned as
		/// is.
		/// </summary>
		private string StripDuplicateSuffix(string ae)
		{
			int @as = StringIndexer.b(ae, "-duplicate-", 103, 64);
			string au;
			int bb;
			int bc;

			bool be = @as < 0;
			if (!be)
			{
				bc = @as + GetLength("-duplicate-");
				bb = 0;
				while (bc + bb < GetLength(ae) && RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(ae, bc + bb, 'ș', 557), 'ǣ', 'Ɣ'))
				{
					bb = bb + 1;
				}
				au = CertificateCodec.SliceString(ae, 0, @as) + CertificateCodec.SkipChars(ae, bc + bb);
			}
			else
			{
				au = ae;
			}

			return au;
		}

		public static string ResolveFilePath(string ae, string @as, string au)
		{
			string bb = "", bc = "";
			string be;
			@as = GetBaseFileName(@as);
			bool bool_1 = CertificateCodec.IsNullOrEmpty(@as);
			if (bool_1)
			{
				@as = au;
			}
			int by = StringIndexer.b(@as, ".", 1008, 983);
			bool_1 = by > -1;
			if (bool_1)
			{
				bb = As2FileTransfer.CombinePaths(ae, CertificateCodec.SliceString(@as, 0, by), 823, '͞');
				bc = CertificateCodec.SkipChars(@as, by);
			}
			else
			{
				bb = As2FileTransfer.CombinePaths(ae, @as, 911, 'Ϧ');
				bc = "";
			}
			be = bb + bc;
			// If the uniqueness check fails, the plain joined path is returned instead.
			try
			{
				be = MakeUniqueFileName(bb, bc);
			}
			catch (System.Exception)
			{
			}
			return be;
		}

		/// <summary>
		/// Keeps what follows the last '/', '\\' or ':', so no directory part of a sender-supplied
		/// name is used. A tail that trims to "." or ".." gives "", and the caller then substitutes
		/// its default name. Otherwise the untrimmed tail is returned.
		/// </summary>
		private static string GetBaseFileName(string ae)
		{
			if (ae == null)
			{
				return null;
			}
			int @as = ae.LastIndexOfAny(new char[] { '/', '\\', ':' });
			string au = @as >= 0 ? ae.Substring(@as + 1) : ae;
			string bb = au.Trim(new char[] { '"', ' ' });
			if (bb == "." || bb == "..")
			{
				return "";
			}
			return au;
		}

		private static string MakeUniqueFileName(string ae, string @as)
		{
			string au = ae + @as;
			SafeFile bb = new SafeFile(au);
			int bc = 1;
			while (bb.Exists() && (bc <= 1000))
			{
				au = ae + "-duplicate-" + bc + @as;
				bb = new SafeFile(au);
				bc = bc + 1;
			}
			return au;
		}

		/// <summary>
		/// Runs after a successful parse. It enforces RequireAS2To, RequireSign and RequireEncrypt
		/// (773, the last two also setting bit 64), then copies each extra MIME part into the work
		/// directory. Every part must be copied, or the whole store fails with 774.
		/// </summary>
		private void StoreAttachments()
		{
			string ae;
			int @as;
			SegmentArrayList bb;
			int bc;

			bool cb_1 = ConnectorBase.AreEqual(settings.d, "", 370, 'ŋ') || ConnectorBase.AreEqual(As2To, settings.d, 917, 'ά');
			if (!cb_1)
			{
				ae = "Post to unkown trading partner " + As2To + ". Post was from " + As2From + ".";
				throw new ConnectorException2(773, ae);
			}

			cb_1 = settings.F && ConnectorBase.AreEqual(GetSignatureProtocol(), "", 987, 'Ϣ');
			if (cb_1)
			{
				processingFlags = processingFlags | 64;
				ae = "A signature was expected and not provided.";
				throw new ConnectorException2(773, ae);
			}

			cb_1 = requireEncrypt && ConnectorBase.AreEqual(GetEncryptionType(), "", 985, 'Ϡ');
			if (cb_1)
			{
				processingFlags = processingFlags | 64;
				ae = "Encryption was expected, and an unencrypted message was received.";
				throw new ConnectorException2(773, ae);
			}

			cb_1 = !ConnectorBase.AreEqual(workDirectory, "", 36, '\u001D');
			if (cb_1)
			{
				@as = 0;
				try
				{
					bb = mimeParser.GetParts();
					for (bc = 0; bc < bb.CountItems(); bc++)
					{
						MimePart be = (MimePart) bb.GetAt(bc);
						string cb = be.SourceFile();
						string by = be.GetDnName();
						try
						{
							// fileLock is static, so receivers in the same process do not pick the
							// same unique name between the existence check and the copy.
							lock (fileLock)
							{
								string caux8 = ResolveFilePath(workDirectory, by, "_attachment.dat");
								SafeFile ch = new SafeFile(cb);
								SafeFile cn = new SafeFile(caux8);
								be.SetFileName(cn.GetParentDirectory());
								ch.TryCopyTo(cn);
							}
							@as = @as + 1;
						}
						catch (System.Exception)
						{
						}
					}
				}
				catch (System.Exception qvar_2)
				{
					ae = "Unable to write the incoming data to the directory specified in partner profile:" + ConnectorException2.GetMessage(qvar_2);
					throw new ConnectorException2(qvar_2, 774, ae);
				}
				cb_1 = @as == mimeParser.GetParts().CountItems();
				if (!cb_1)
				{
					ae = "Unable to write incoming data.";
					throw new ConnectorException2(774, ae);
				}
				// The primary temporary file is deleted when it lives in a separate temp
				// directory, or when it was a multipart container whose parts were extracted.
				if ((HashDeriveBytes.GetStringLength(settings.t, ']', 'N') > 0 && !ConnectorBase.AreEqual(settings.t, workDirectory, 307, 'Ċ')) || (settings.P && Paused))
				{
					new SafeFile(settings.h).TryDelete();
				}
			}
		}

		/// <summary>
		/// Handles an Etag restart probe without reading a body: it reports how many bytes the
		/// restart file holds (0 when there is none) through SendRestartResponse.
		/// </summary>
		public void ReceiveAndStore()
		{
			this.ReadRequestHeaders();
			this.StartLogging();
			string ae;
			SafeFile @as;
			long au;
			bool @do;
			ae = GetEtag();
			@do = HashDeriveBytes.GetStringLength(ae, 'ŋ', 'Ř') > 0;
			if (@do)
			{
				@as = new SafeFile(As2FileTransfer.CombinePaths(base.ErrorText, SanitizeFileName(ae, false), 247, '\u009E'));
				au = 0L;
				@do = @as.Exists();
				if (@do)
				{
					au = @as.Length();
				}
				SendRestartResponse(au);
			}
		}

		/// <summary>
		/// Unquoted Etag header with one surrounding pair of angle brackets removed. The result
		/// names the restart file after SanitizeFileName.
		/// </summary>
		private string GetEtag()
		{
			string ae = As2Sender.UnquoteValue(this.GetHeader("Etag"));
			bool au = FlaggedEnvelope.StartsWithText(ae, "<", 839, '̹');
			if (au)
			{
				ae = CertificateCodec.SkipChars(ae, 1);
			}
			au = As2Message.EndsWithToken(ae, ">", 350, 271);
			if (au)
			{
				ae = CertificateCodec.SliceString(ae, 0, HashDeriveBytes.GetStringLength(ae, 'Ā', 'ē') - 1);
			}
			return ae;
		}

		/// <summary>
		/// Processes the request body and sets processingFlags. Restart uploads are first assembled
		/// in the restart directory, and duplicates can end the call early. The body goes down the
		/// secured, plain or certificate-exchange path, and multipart payloads are split. Errors
		/// are held until the InSitu report, stream close and log summary are done. A successful
		/// non-certificate-exchange message is then stored and, with DetectDuplicates, recorded.
		/// </summary>
		public void ParseRequest()
		{
			bool @as;
			this.settings.q = false;
			Expression = "";
			signatureProtocol = "";
			CompressionType = 0;
			base.HostName = null;
			requestType = 0;

			if (!Verbose)
			{
				senderSignatureAlgorithm = "";
			}

			// ae records that this method opened the stream and must close it.
			bool ae = false;
			if (!CertificateCodec.IsNullOrEmpty(this.requestFile))
			{
				try
				{
					requestStream = new FileBackedStream(this.requestFile);
					ae = true;
				}
				catch (System.IO.IOException verr_6)
				{
					throw new ConnectorException2(751, ConnectorException2.GetMessage(verr_6));
				}
			}
			this.ReadRequestHeaders();

			// Clearing the flags here removes the 32768 marker, so an empty result now means
			// success.
			processingFlags = 0;
			this.StartLogging();
			bool au = true;
			string bb = GetHeadersText();

			// Restart path: no RequestFile, a restart directory set, and an etag header present.
			@as = CertificateCodec.IsNullOrEmpty(this.requestFile) && HashDeriveBytes.GetStringLength(base.ErrorText, 'Ľ', 'Į') > 0 && StringIndexer.b(GetTaskCommand.TransformString(bb, 'α', 'Έ'), "etag", 513, 550) > -1;
			if (@as)
			{
				string bc = GetEtag();
				string be = this.GetHeader("Content-Range");

				long by = 0L;
				long cb = 0L;
				long ce = 0L;

				@as = HashDeriveBytes.GetStringLength(be, 'Z', 'I') > 0;
				// Content-Range parsing. For "bytes 100-199/1000", the start is taken after
				// "bytes", the end before the last '-', and the total after '/', giving 100, 199
				// and 1000. Each slice passes through NormalizeDirectory before ParseDecimalLong.
				if (@as)
				{
					int ch = StringIndexer.b(be, "bytes", 423, 384) + HashDeriveBytes.GetStringLength("bytes", 'Ŀ', 'Ĭ');
					int cn = WriteElementsOperation.LastIndexOfText<string, string>(be, "-", 898, 1017);
					int co = StringIndexer.b(be, "/", 209, 246);

					by = CertificateCodec.ParseDecimalLong(EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(be, ch, cn), 981, 960));
					cb = CertificateCodec.ParseDecimalLong(EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(be, cn + 1, co), 173, 184));
					ce = CertificateCodec.ParseDecimalLong(EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SkipChars(be, co + 1), 118, 99));
				}

				SafeFile cp = new SafeFile(As2FileTransfer.CombinePaths(base.ErrorText, SanitizeFileName(bc, false), 349, 'Ĵ'));
				RandomAccessFile cs = null;
				try
				{
					try
					{
						SafeFile cu = new SafeFile(base.ErrorText);
						@as = cu.Exists();
						if (!@as)
						{
							cu.TryCreateDirectory();
						}
						@as = HasLogOption(LogOptionRequest);
						if (@as)
						{
							LogRequestToFile(ae);
						}
						// The request is logged here, before the streams are swapped, and au stops
						// it from being logged a second time below.
						au = false;
						try
						{
							cs = new RandomAccessFile(cp, "rw");
							// The chunk is written at its range start; without a range, or with
							// start 0, writing begins at the file's start.
							@as = HashDeriveBytes.GetStringLength(be, 'ʢ', 'ʱ') > 0 && by > 0L;
							if (@as)
							{
								cs.Seek(by);
							}
						}
						catch (System.IO.IOException verr_79)
						{
							throw new ConnectorException2(775, "Unable to open restart log file " + cp.GetParentDirectory() + ": " + ConnectorException2.GetMessage(verr_79));
						}

						int ea;
						byte[] ee = new byte[65536];
						while ((ea = requestStream.ReadBytes(ee, 0, ee.Length)) > 0)
						{
							cs.Write(ee, 0, ea);
						}
					}
					catch (System.IO.IOException verr_35)
					{
						throw new ConnectorException2(701, "Unable to write log file " + cp.GetParentDirectory() + ": " + ConnectorException2.GetMessage(verr_35));
					}
				}
				finally
				{
					@as = ae || requestStream is CapturingStream;
					if (@as)
					{
						try
						{
							requestStream.Close();
						}
						catch (System.Exception)
						{
							throw new ConnectorException2(304, "Logging file failed to close.");
						}
					}
					@as = cs != null;
					if (@as)
					{
						try
						{
							cs.Close();
						}
						catch (System.Exception)
						{
						}
					}
				}
				try
				{
					// Processing continues from the whole restart file, so the payload is parsed
					// from everything gathered so far.
					requestStream = new FileBackedStream(cp.Path());
					ae = true;
				}
				catch (System.IO.IOException verr_67)
				{
					throw new ConnectorException2(751, ConnectorException2.GetMessage(verr_67));
				}
			}
			else
			{
				// DetectDuplicates: a marker already present (result 1) ends processing with a
				// "duplicate-document" warning. settings.w is loaded from the marker so the
				// receipt can still carry the earlier MIC.
				@as = Aborted;
				if (@as)
				{
					@as = CheckDuplicate(false) == 1;
					if (@as)
					{
						this.SetMdnWarning("duplicate-document");
						auditLog.WriteText(".log", "Duplicate document detected.\r\n");
						return;
					}
				}
			}
			ConnectorException2 ek = null;
			try
			{
				try
				{
					// InSitu mode: when a matching expectation file exists, the body is also
					// captured into an upload file, and a signer certificate named in it is loaded
					// from the request directory.
					@as = inSituDirectory != null;
					if (@as)
					{
						inSituDirectory.SetTestFolder(inSituRequestDir);
						inSituDirectory.SetOutboxFolder(inSituPayloadDir);
						inSituDirectory.SetRemoteFolder(Username);
						inSituDirectory.SetResultsFolder(settings.X);
						inSituDirectory.SetProfilePath(Output);
						inSituDirectory.SetLocalParticipantId(inSituMyId);
						inSituFile = this.FindInSituFile();
						@as = inSituFile != null;
						if (@as)
						{
							StartInSituUpload(ae);
							@as = (inSituFile.contentType != null && PrivateKeyEntry.AreNotEqual<string, string>(inSituFile.contentType, "", 'ű', 'į'));
							if (@as)
							{
								settings.s = new Certificate(As2FileTransfer.CombinePaths(inSituRequestDir, inSituFile.contentType, 955, 'ϒ'));
							}
						}
					}

					// An empty request passes; otherwise the requested protocol text must contain
					// "pkcs7-signature", or bit 16 is set and 733 is thrown unless suppressed.
					@as = (CertificateCodec.IsNullOrEmpty(signedReceiptProtocol) || !(StringIndexer.b(GetTaskCommand.TransformString(signedReceiptProtocol, '˳', 'ˊ'), "pkcs7-signature", 224, 199) == (-1)));
					if (!(@as))
					{
						processingFlags = processingFlags | 16;
						@as = ((errorProcessingFlags & 16) == 0);
						if (@as)
						{
							throw new ConnectorException2(733, "Unsupported signature protocol " + signedReceiptProtocol + " requested.");
						}
					}

					// Accepts an empty list or any list naming one of the supported digests, with
					// or without the hyphen. Otherwise bit 32 is set and 734 is thrown unless
					// suppressed.
					@as = CertificateCodec.IsNullOrEmpty(receiptMicAlgorithm)
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'ɥ', 'ɜ'), "sha1", 608, 583) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, '̃', '̺'), "sha-1", 213, 242) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 's', 'J'), "md5", 343, 368) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'Τ', 'Ν'), "sha-256", 682, 653) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'µ', '\u008C'), "sha256", 468, 499) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'ȓ', 'Ȫ'), "sha-384", 319, 280) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, '÷', 'Î'), "sha384", 93, 122) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'ō', 'Ŵ'), "sha-512", 815, 776) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'ā', 'ĸ'), "sha512", 954, 925) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, '\u009F', '¦'), "sha-224", 726, 753) != -1
						|| StringIndexer.b(GetTaskCommand.TransformString(receiptMicAlgorithm, 'Ʊ', 'ƈ'), "sha224", 92, 123) != -1;
					if (!(@as))
					{
						processingFlags = processingFlags | 32;
						@as = ((errorProcessingFlags & 32) == 0);
						if (@as)
						{
							throw new ConnectorException2(734, "Unsupported MIC algorithm(s) requested.");
						}
					}

					string ep = GetTaskCommand.TransformString(contentType, 'Ϭ', 'ϕ');
					@as = au && HasLogOption(LogOptionRequest);
					if (@as)
					{
						LogRequestToFile(ae);
					}
					@as = FlaggedEnvelope.StartsWithText(ep, "multipart/encrypted", 187, 'Å');

					if (@as)
					{
						throw new ConnectorException2(711, "The AS2 message was encrypted with an unknown protocol.");
					}

					// RequireEncrypt or RequireSign sends even an unsigned, unencrypted body
					// through As2Message, which then reports what is missing. bb then holds the
					// inner MIME headers.
					@as = FlaggedEnvelope.StartsWithText(ep, "multipart/signed", 888, '̆') || FlaggedEnvelope.StartsWithText(ep, "application/pkcs7-mime", 677, '˛') || requireEncrypt || settings.F;
					if (@as)
					{
						this.ProcessSecuredMessage(Matcher.GetLastPart());
						bb = message.GetException();
					}
					else
					{
						@as = StringIndexer.b(ep, "multipart/related", 341, 370) != -1;
						if (@as)
						{
							Paused = true;
						}

						base.Closed = StringIndexer.b(ep, "application/ediint-cert-exchange+xml", 228, 195) >= 0;
						// A certificate-exchange body is handled directly only when it arrives as
						// multipart/related.
						@as = Paused && base.Closed;
						if (@as)
						{
							byte[] eq = ReadCertExchangePayload(requestStream);
							ProcessCertificateExchange(eq, GetHeadersText());
						}
						else
						{
							@as = StringIndexer.b(ep, "disposition-notification", 402, 437) != -1;
							if (@as)
							{
								base.Banner = base.Banner + "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
							}
							ReadPlainPayload();
						}
					}
					responseBody = ComponentBase.EmptyBytes;
					@as = !(base.Closed);
					if (@as)
					{
						mimeParser.ResetState();
						// Split case: ProcessMIMEHeaders is on, the body is multipart/related, and
						// no target part was set. The first MIME part becomes the main payload and
						// is removed from the list; the remaining parts stay for StoreAttachments.
						@as = (settings.P && (Paused && (Matcher.GetLastPart() == null)));
						if (@as)
						{
							mimeParser.SetContentString(bb);
							// With settings.b set, its Latin-encoded text is given to the parser;
							// otherwise the in-memory body is.
							@as = HashDeriveBytes.GetStringLength(settings.b, 'Ɩ', 'ƅ') > 0;
							if (@as)
							{
								mimeParser.SetContentBytes(CertificateCodec.EncodeLatin(settings.b));
								mimeParser.IsOpen3();
							}
							else
							{
								mimeParser.SetContentBytes(Matcher.GetBody());
								mimeParser.LoadFromBytes();
							}
							SegmentArrayList es = mimeParser.GetParts();
							@as = es.CountItems() > 0;
							if (@as)
							{
								MimeAttachment ev = (MimeAttachment) es.GetAt(0);
								es.DeleteAt(0);
								Matcher.ParseContentType(ev.GetContentType());
								settings.b = As2FileTransfer.CombinePaths(workDirectory, ev.GetDnName(), 442, 'Ǔ');
								Matcher.SetContentType(settings.b);
								Matcher.SetTransferEncoding(settings.b);
								@as = Matcher.GetLastPart() != null;
								if (@as)
								{
									ev.WriteTo(Matcher.GetLastPart());
								}
								else
								{
									@as = HashDeriveBytes.GetStringLength(workDirectory, 'ʓ', 'ʀ') > 0;
									if (@as)
									{
										// The first part is copied to a unique name in the work
										// directory, with "edi.data" as the fallback name. A
										// failed copy fails the message with 774.
										try
										{
											string gh = ev.SourceFile();
											string gn = ev.GetDnName();
											lock (fileLock)
											{
												string go = ResolveFilePath(workDirectory, gn, "edi.data");
												SafeFile ha = new SafeFile(gh);
												SafeFile hc = new SafeFile(go);
												Matcher.SetContentType(go);
												if (!ha.TryCopyTo(hc))
													throw new ConnectorException2(774, "Unable to write incoming data.");
											}
										}
										catch (System.Exception lf)
										{
											throw new ConnectorException2(lf, 774, "Unable to write the incoming data to the directory specified in partner profile:" + ConnectorException2.GetMessage(lf));
										}
									}
									else
									{
										Matcher.SetBody(ev.GetData());
										Matcher.SetCharset(ev.GetKeyText());
									}
								}
							}
						}
						else
						{
							// When decoding went to a separate temp directory, the file is copied
							// to the work directory. Any "-duplicate-N" suffix from the temp name
							// is removed before a unique target name is chosen.
							@as = HashDeriveBytes.GetStringLength(settings.t, ']', 'N') > 0 && !ConnectorBase.AreEqual(settings.t, workDirectory, 307, 'Ċ');
							if (@as)
							{
								lock (fileLock)
								{
									SafeFile hg = new SafeFile(settings.h);
									string hh = this.StripDuplicateSuffix(hg.GetParentDirectory());
									SafeFile hl = new SafeFile(ResolveFilePath(workDirectory, hh, "edi.data"));
									Matcher.SetContentType(hl.GetParentDirectory());
									hg.TryCopyTo(hl);
								}
							}
							// The stored file name reported afterwards comes from the filename
							// parameter of Content-Disposition.
							settings.b = this.GetFileNameParameter(new MimeHeaderCodec().DecodeHeader(CertificateCodec.UnfoldHeaderValue(bb, "content-disposition")));
						}
					}
				}
				catch (ConnectorException2 lo)
				{
					this.LogError(ConnectorException2.GetMessage(lo));
					ek = lo;
				}
			}
			finally
			{
				@as = inSituFile != null;
				if (@as)
				{
					this.WriteInSituParseReport(ek);
				}
				else
				{
					Prefix = Prefix + "[AS2Receiver] Finished with ParseRequest. ";
				}
				// The stream is closed when this method opened it or when a capture wrapper must
				// be flushed to its log file.
				@as = ae || requestStream is CapturingStream;
				if (@as)
				{
					try
					{
						requestStream.Close();
					}
					catch (System.Exception)
					{
						if (ek != null)
						{
							throw new ConnectorException2(304, "Logging file failed to close.");
						}
					}
				}
				this.LogSummary();
			}
			if (ek != null)
			{
				throw ek;
			}
			@as = base.Closed;
			if (@as == false)
			{
				// With an InSitu-MyId set, the extra parts are not copied into the work directory.
				@as = inSituMyId.Equals("");
				if (@as)
				{
					this.StoreAttachments();
				}
				@as = Aborted;
				if (@as)
				{
					CheckDuplicate(true);
				}
			}
		}

		/// <summary>
		/// Duplicate marker check, keyed by message id. It returns 1 when a marker exists and loads
		/// its stored MIC into settings.w. When no marker exists and ae is true, it creates one
		/// holding settings.w and returns 0. It returns 2 when the marker is missing and ae is
		/// false, or on any failure.
		/// </summary>
		private int CheckDuplicate(bool ae)
		{
			bool cn;
			try
			{
				string @as = EdiElementNode2.NormalizeDirectory<string>(GetLogFile(), 26, 15);
				// A trailing separator is removed so exactly one separator joins directory and
				// name. For example, "logs/" plus "{abc@host}" gives "logs" + separator +
				// "{abc@host}", with the id escaped or hashed as AppendHeaderField does.
				cn = As2Message.EndsWithToken(@as, "\\", 398, 479) || As2Message.EndsWithToken(@as, "/", 363, 314);
				if (cn)
				{
					@as = CertificateCodec.SliceString(@as, 0, HashDeriveBytes.GetStringLength(@as, 'z', 'i') - 1);
				}
				TextBuffer au = new TextBuffer();
				au.AppendText(@as + SafeFile.Separator());
				cn = this.AppendHeaderField(au, "MessageId");
				if (cn)
				{
					SafeFile bb = new SafeFile(au.ToText());
					cn = bb.Exists();
					if (cn)
					{
						EdiStream bc = null;
						try
						{
							bc = new FileBackedStream(bb);
							byte[] be = new byte[256];
							ByteBuffer by = new ByteBuffer();
							int cb = bc.ReadBytes(be, 0, be.Length);
							while (cb > 0)
							{
								by.AppendRange(be, 0, cb);
								cb = bc.ReadBytes(be, 0, be.Length);
							}
							settings.w = by.ToArray();
							bc.Close();
							bc = null;
						}
						catch (System.Exception)
						{
							if (bc != null)
							{
								bc.Close();
							}
							bb.TryDelete();
							return 2;
						}
						return 1;
					}
					// TryCreateNew is used so that two receivers cannot both record the same id;
					// the second one falls through to result 2.
					cn = ae && bb.TryCreateNew();
					if (cn)
					{
						EdiStream bc = null;
						try
						{
							cn = settings.w != null && (settings.w.Length > 0);
							if (cn)
							{
								bc = new LocalFileWriter(bb);
								bc.Write(settings.w);
								bc.Flush();
								bc.Close();
								bc = null;
							}
						}
						catch (System.Exception)
						{
							if (bc != null)
							{
								bc.Close();
							}
							bb.TryDelete();
							return 2;
						}
						return 0;
					}
				}
			}
			catch (System.Exception)
			{
			}
			return 2;
		}

		/// <summary>
		/// Starts the request log. The header block is padded until it ends with a blank line (for
		/// example, "A\r\n" becomes "A\r\n\r\n"). With LogHeadersToSeparateFile it goes to .headers
		/// and .req holds only the body; otherwise .req holds both. The stream is then wrapped so
		/// each body byte read is copied to .req.
		/// </summary>
		private void LogRequestToFile(bool ae)
		{
			string @as = GetHeadersText();
			while (!As2Message.EndsWithToken(@as, "\r\n\r\n", 843, 794))
			{
				@as = @as + "\r\n";
			}
			byte[] au = CertificateCodec.EncodeDefault(@as);
			bool cb = base.Ready;
			if (cb)
			{
				As2Sender.WriteBytesToFile(au, auditLog.GetPath() + ".headers");
			}
			SafeFile bb = new SafeFile(auditLog.GetPath() + ".req");
			try
			{
				LocalFileWriter bc = new LocalFileWriter(bb, false);
				cb = base.Ready;
				if (!cb)
				{
					bc.WriteBytes(au, 0, au.Length);
				}
				requestStream = new CapturingStream(requestStream, bc, ae);
			}
			catch (System.IO.IOException ce)
			{
				string caux7 = "Unable to write log file " + bb.GetParentDirectory() + ": " + ConnectorException2.GetMessage(ce);
				throw new ConnectorException2(701, caux7);
			}
		}

		/// <summary>
		/// Returns the filename parameter of a Content-Disposition value, or null when it is
		/// missing. A ';' after position 0 is taken as the end of the disposition type, and only
		/// the parameters after it are parsed.
		/// </summary>
		private string GetFileNameParameter(string ae)
		{
			int @as = StringIndexer.b(ae, ";", 550, 513);
			object au;
			object bb;
			bool bc = @as > 0;
			if (bc)
			{
				ae = CertificateCodec.SkipChars(ae, @as + 1);
			}
			au = HeaderParameter.ParseList(ae);
			bb = HeaderParameter.FindValue((SegmentArrayList) au, "filename");
			return bb as string;
		}

		/// <summary>
		/// Reads an unsecured body. Every byte passes through a SHA1 hashing stream into
		/// MimePartReader, which decodes the content and writes it to the temp or work directory
		/// (and to .dat under the payload option). The hash becomes the stored MIC, and the output
		/// path and decoded metadata go to settings and Matcher.
		/// </summary>
		private void ReadPlainPayload()
		{
			string ae = "";
			bool cb;
			MimePartReader @as;
			HashingStream au = null;
			int bb;
			byte[] bc;

			cb = HasLogOption(LogOptionPayload);
			if (cb)
			{
				ae = auditLog.GetPath() + ".dat";
			}
			@as = new MimePartReader(HashDeriveBytes.GetStringLength(settings.t, '+', '8') > 0 ? settings.t : workDirectory, GetHeadersText(), false, ae, Matcher.GetLastPart(), this);
			try
			{
				au = new HashingStream("SHA1", (EdiStream) @as);
				bb = 0;
				bc = new byte[4096];
				while ((bb = requestStream.FillBuffer(bc)) > 0)
				{
					au.WriteBytes(bc, 0, bb);
				}
				au.Close();
			}
			catch (System.Exception be)
			{
				throw new ConnectorException2(be, 751, "Cannot calculate MIC: " + ConnectorException2.GetMessage(be));
			}
			settings.w = (byte[]) CertificateCodec.Transform(au.GetHash(), false);
			settings.h = @as.GetOutputPath();
			settings.b = settings.h;
			Matcher.SetBody(@as.GetDecodedBody());
			Matcher.ParseContentType(@as.GetContentType());
			Matcher.ParseFileName(@as.GetFileName());
			Matcher.SetTransferEncoding(settings.b);
			Matcher.SetContentTypeRaw(settings.h);
		}

		/// <summary>
		/// Same hashing read as ReadPlainPayload, but with no output directory or target part: the
		/// decoded certificate-exchange body is returned in memory for ProcessCertificateExchange.
		/// </summary>
		private byte[] ReadCertExchangePayload(EdiStream ae)
		{
			int bc;
			string bb = "";
			bool @as = HasLogOption(LogOptionPayload);
			if (@as)
			{
				bb = auditLog.GetPath() + ".dat";
			}
			MimePartReader au = new MimePartReader("", GetHeadersText(), false, bb, null, this);
			HashingStream hasher = null;
			try
			{
				hasher = new HashingStream("SHA1", (EdiStream) au);
				bc = 0;
				byte[] be = new byte[4096];
				while ((bc = ae.FillBuffer(be)) > 0)
				{
					hasher.WriteBytes(be, 0, bc);
				}
				hasher.Close();
			}
			catch (System.Exception by)
			{
				throw new ConnectorException2(by, 751, "Cannot calculate MIC: " + ConnectorException2.GetMessage(by));
			}
			settings.w = (byte[]) CertificateCodec.Transform(hasher.GetHash(), false);
			object ce = au.GetDecodedBody();
			return (byte[]) ce;
		}

		/// <summary>
		/// Parses a certificate-exchange MIME body. The first cert-exchange XML part sets the
		/// request or response type through ParseDocument. Each pkcs7 "certs-only" part is handed
		/// to the exchange object, and is also written as a .cer file when CEMCertDir is set.
		/// Afterwards the listener gets a CEM request or response notification.
		/// </summary>
		private void ProcessCertificateExchange(byte[] ae, string @as)
		{
			MimeAttachment be;
			string cb;
			bool bool_1;

			mimeParser.ResetState();
			mimeParser.SetContentString(@as);
			mimeParser.SetContentBytes(ae);
			mimeParser.LoadFromBytes();

			SegmentArrayList au = mimeParser.GetParts();
			int bb = 0;
			int bc;
			for (bc = 0; bc < au.CountItems(); bc++)
			{
				be = (MimeAttachment) au.Get(bc);
				bool_1 = StringIndexer.b(be.GetContentType(), "application/ediint-cert-exchange+xml", 559, 520) >= 0;
				if (bool_1)
				{
					bb = settings.k.ParseDocument(CertificateCodec.DecodeLatin(be.GetData()));
					break;
				}
			}
			for (bc = 0; bc < au.CountItems(); bc++)
			{
				be = (MimeAttachment) au.Get(bc);
				bool_1 = StringIndexer.b(be.GetContentType(), "application/pkcs7-mime", 455, 480) >= 0 && StringIndexer.b(be.ContentTypeHeader(), "certs-only", 597, 626) >= 0;
				if (bool_1)
				{
					cb = "";
					bool_1 = HashDeriveBytes.GetStringLength(Marker, 'ɭ', 'ɾ') > 0;
					if (bool_1)
					{
						// The file name is "<request id>_<content id>" cut at the first dot and
						// limited to letters, digits, '_' and '-', plus ".cer".
						string ce = SanitizeFileName(settings.k.GetRequestId() + "_" + be.ContentIdValue(), true) + ".cer";
						cb = As2FileTransfer.CombinePaths(Marker, ce, 919, 'Ͼ');
						try
						{
							SafeFile ch = new SafeFile(cb);
							try
							{
								cb = ch.Path();
							}
							catch (System.Exception)
							{
							}
							bool_1 = ch.Exists();
							if (bool_1)
							{
								// An existing file is kept unless OverwriteCEMCerts is on. The
								// error is reported through OnError, and the certificate is still
								// processed, with an empty file path.
								bool_1 = Echo;
								if (!bool_1)
								{
									OnError(306, "Failed to create local certificate file \"" + cb + "\": It already exists.");
									cb = "";
								}
							}
							else
							{
								bool_1 = ch.TryCreateNew();
								if (bool_1 == false)
								{
									OnError(306, "Failed to create local certificate file \"" + cb + "\".");
									cb = "";
								}
							}
						}
						catch (System.IO.IOException verr_22)
						{
							OnError(306, "Failed to create local certificate file \"" + cb + "\": " + ConnectorException2.GetMessage(verr_22));
							cb = "";
						}
					}
					try
					{
						settings.k.SetCertificateData(be.ContentIdValue(), be.GetData(), cb);
					}
					catch (ConnectorException2)
					{
						// When the certificate data is rejected, a file created for it is removed
						// before the error is rethrown.
						bool_1 = HashDeriveBytes.GetStringLength(cb, '~', 'm') > 0;
						if (bool_1)
						{
							try
							{
								new SafeFile(cb).TryDelete();
							}
							catch (System.Exception)
							{
							}
						}
						throw;
					}
				}
			}
			bool_1 = bb == 1;
			if (bool_1)
			{
				requestType = 1;
				this.NotifyCemRequest(settings.k.GetRequestId(), As2From);
			}
			else
			{
				bool_1 = bb == 2;
				if (bool_1)
				{
					requestType = 2;
					NotifyCemResponse(settings.k.GetRequestId(), As2From);
				}
			}
		}

		/// <summary>
		/// Writes a configured override for a standard MDN field and marks its index used, so
		/// BuildDispositionFields does not append it again at the end. It returns false when no
		/// override exists.
		/// </summary>
		private bool AppendCustomMdnField(string ae, TextBuffer @as, bool[] au)
		{
			int bb = VdaWriter.IndexOfItem<System.Collections.ArrayList, object>(mdnFieldNames, ae, 87, 97);
			bool bc;
			bool be = bb != -1;
			if (be)
			{
				@as.AppendText(ae + ": " + (string) mdnFieldValues.GetAt(bb) + "\r\n");
				au[bb] = true;
				bc = true;
			}
			else
			{
				bc = false;
			}
			return bc;
		}

		private static string SanitizeFileName(string ae, bool @as)
		{
			string au = "";
			for (int bb = 0; bb < HashDeriveBytes.GetStringLength(ae, '̨', '̻'); bb++)
			{
				char bc = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(ae, bb, '́', 821);
				bool be = bc != '.' || !@as;
				if (!be)
				{
					break;
				}
				be = bc != '_' && bc != '-' && !ExtendedCertificateSet.IsAlphanumeric(bc, '{', 44);
				if (!be)
				{
					au = au + bc;
				}
			}
			return au;
		}

		/// <summary>
		/// Chooses the MIC algorithm name for the receipt from the MicAlgorithm setting first. When
		/// the setting does not fix a name, the sender's request wins, picked by
		/// As2Sender.PickHashAlgorithm. Code 1 falls back to "sha1" only when nothing was
		/// requested; 0 with no request gives "", which drops the MIC field.
		/// </summary>
		private string GetReceiptMicAlgorithmName()
		{
			string ae = null;
			string @as;
			bool au = !ConnectorBase.AreEqual(receiptMicAlgorithm, "", 706, '˻');
			if (au)
			{
				ae = As2Sender.PickHashAlgorithm(receiptMicAlgorithm, null);
			}
			au = MicAlgorithm == 3;
			if (au)
			{
				@as = "md5";
			}
			else
			{
				au = MicAlgorithm == 2;
				if (au)
				{
					@as = "sha1";
				}
				else
				{
					au = MicAlgorithm == 5;
					if (au)
					{
						@as = "sha-256";
					}
					else
					{
						au = MicAlgorithm == 6;
						if (au)
						{
							@as = "sha-384";
						}
						else
						{
							au = MicAlgorithm == 7;
							if (au)
							{
								@as = "sha-512";
							}
							else
							{
								au = MicAlgorithm == 8;
								if (au)
								{
									@as = "sha-224";
								}
								else
								{
									au = MicAlgorithm == 4;
									if (au)
									{
										@as = "";
									}
									else
									{
										au = ae != null;
										if (au)
										{
											@as = ae;
										}
										else
										{
											au = MicAlgorithm == 1;
											if (au)
											{
												@as = "sha1";
											}
											else
											{
												@as = "";
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return @as;
		}

		/// <summary>
		/// 1 forces "pkcs7-signature", 2 forces "" (unsigned), and any other SignatureType returns
		/// "pkcs7-signature" only when the sender's requested protocol contains it.
		/// </summary>
		private string GetReceiptSigningProtocol()
		{
			int ae = 0;
			string @as;
			bool au = StringIndexer.b(GetTaskCommand.TransformString(signedReceiptProtocol, '¢', '\u009B'), "pkcs7-signature", 292, 259) == -1;
			if (!au)
			{
				ae = 1;
			}

			au = this.SignatureType == 1;
			if (au)
			{
				@as = "pkcs7-signature";
			}
			else
			{
				au = this.SignatureType == 2;
				if (au)
				{
					@as = "";
				}
				else
				{
					au = ae == 1;
					if (au)
					{
						@as = "pkcs7-signature";
					}
					else
					{
						@as = "";
					}
				}
			}
			return @as;
		}

		/// <summary>
		/// Builds the human-readable receipt part from the effective bits, processingFlags without
		/// errorReportingFlags. 0 gives the success text plus any MDN warning. Exactly 32768 gives
		/// the "no EDI data" line. Anything else lists one line per reported failure; bits 64, 256,
		/// 512 and 1024 add no line of their own. For example, effective 1|8 lists decryption and
		/// authentication.
		/// </summary>
		private string BuildReceiptText()
		{
			bool ae;
			long au = processingFlags & ~errorReportingFlags;
			string bb;

			if (au == 0L)
			{
				bb = "The incoming message from " + this.GetAs2FromName() + " to " + GetAs2ToName() + " with Id " + messageId + " was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n";
				ae = ConnectorBase.AreEqual(Label2, "", 943, 'Ζ');
				if (!(ae))
				{
					bb = bb + "\r\nA warning has occurred: " + Label2;
				}
				return bb;
			}
			else if (au == 32768L)
			{
				return "No EDI data has been processed.";
			}
			else
			{
				bb = "The incoming message from " + As2From + " to " + As2To + " with Id " + messageId + " was NOT processed successfully. The following error(s) have occurred:\r\n";
				if ((au & 16L) != 0L)
				{
					bb = bb + "\r\nAn unsupported signature protocol was requested.";
				}
				if ((au & 32L) != 0L)
				{
					bb = bb + "\r\nUnsupported MIC algorithms were requested.";
				}
				if ((au & 1L) != 0L)
				{
					bb = bb + "\r\nThe message could not be decrypted.";
				}
				if ((au & 8L) != 0L)
				{
					bb = bb + "\r\nThe sender could not be authenticated.";
				}
				if ((au & 4L) != 0L)
				{
					bb = bb + "\r\nThe message integrity check failed.";
				}
				if ((au & 2L) != 0L)
				{
					bb = bb + "\r\nThe message could not be decompressed.";
				}
				if ((au & 128L) != 0L)
				{
					bb = bb + "\r\nUnexpected processing error.";
				}
				bb = bb + "\r\n";
				return bb;
			}
		}

		/// <summary>
		/// Builds the Disposition value: an action-mode prefix followed by the first matching
		/// outcome, in the order shown. For example, effective bits 4|8 report
		/// authentication-failed because bit 8 is checked before bit 4. Effective 32768 alone
		/// matches no test and ends as unexpected-processing-error.
		/// </summary>
		private string BuildDisposition()
		{
			string ae = "";
			long @as;
			if (MdnSendingMode == 0)
			{
				ae = ae + "automatic-action/MDN-sent-automatically; ";
			}
			else if (MdnSendingMode == 1)
			{
				ae = ae + "manual-action/MDN-sent-automatically; ";
			}
			else if (MdnSendingMode == 2)
			{
				ae = ae + "manual-action/MDN-sent-manually; ";
			}
			@as = processingFlags & ~errorReportingFlags;
			if (@as == 0L && CertificateCodec.IsNullOrEmpty(Label2))
			{
				return ae + "processed";
			}
			if (@as == 0L)
			{
				return ae + "processed/Warning: " + Label2;
			}
			if ((@as & 16L) != 0L)
			{
				return ae + "failed/Failure: unsupported format";
			}
			if ((@as & 32L) != 0L)
			{
				return ae + "failed/Failure: unsupported MIC-algorithms";
			}
			if ((@as & 1L) != 0L)
			{
				return ae + "processed/Error: decryption-failed";
			}
			if ((@as & 8L) != 0L)
			{
				return ae + "processed/Error: authentication-failed";
			}
			if ((@as & 4L) != 0L)
			{
				return ae + "processed/Error: integrity-check-failed";
			}
			if ((@as & 2L) != 0L)
			{
				return ae + "processed/Error: decompression-failed";
			}
			if ((@as & 64L) != 0L)
			{
				return ae + "processed/Error: insufficient-message-security";
			}
			if ((@as & 128L) != 0L)
			{
				return ae + "processed/Error: unexpected-processing-error";
			}
			if ((@as & 256L) != 0L)
			{
				return ae + "failed/Failure: Duplicate-filename-encountered, payload rejected";
			}
			if ((@as & 512L) != 0L)
			{
				return ae + "failed/Failure: Illegal filename, payload rejected";
			}
			if ((@as & 1024L) != 0L)
			{
				return ae + "failed/Failure: Filename for payload not provided, payload rejected";
			}
			return ae + "processed/Error: unexpected-processing-error";
		}

		/// <summary>
		/// Adds the Received-Content-MIC field only when an algorithm was chosen and a digest is
		/// stored.
		/// </summary>
		private string BuildReceivedMicField()
		{
			string ae, @as, au;
			ae = GetReceiptMicAlgorithmName();
			if (ConnectorBase.AreEqual(ae, "", 491, 'ǒ'))
			{
				au = "";
			}
			else
			{
				@as = this.BuildReceivedMic();
				au = CertificateCodec.IsNullOrEmpty(@as) ? "" : "Received-Content-MIC: " + @as;
			}
			return au;
		}

		protected internal string GetAs2FromName()
		{
			object ae = As2From;
			return ((string) ae);
		}

		protected internal string GetAs2ToName()
		{
			object ae = As2To;
			return ((string) ae);
		}

		/// <summary>
		/// Writes the MDN fields in a fixed order, each replaceable by a configured override of the
		/// same name. Overrides whose names match no standard field are appended at the end. Both
		/// recipient fields use the incoming AS2-To, since the receiving side is the one reporting.
		/// </summary>
		private string BuildDispositionFields()
		{
			TextBuffer ae = new TextBuffer();
			bool[] @as = new bool[mdnFieldNames.CountItems()];
			int au;
			bool bool_;

			for (au = 0; au < @as.Length; au++)
			{
				@as[au] = false;
			}

			bool_ = this.AppendCustomMdnField("Reporting-UA", ae, @as);
			if (!bool_)
			{
				bool_ = reportingUa != null;
				if (bool_)
				{
					bool_ = ConnectorBase.AreEqual(reportingUa, "", 105, 'P');
					if (!bool_)
					{
						ae.AppendText("Reporting-UA: " + reportingUa + "\r\n");
					}
				}
			}
			this.AppendCustomMdnField("Reporting-UA", ae, @as);
			this.AppendCustomMdnField("MDN-Gateway", ae, @as);
			bool_ = this.AppendCustomMdnField("Original-Recipient", ae, @as);
			if (!bool_)
			{
				ae.AppendText("Original-Recipient: rfc822;" + As2Sender.QuoteValue(GetAs2ToName()) + "\r\n");
			}
			bool_ = this.AppendCustomMdnField("Final-Recipient", ae, @as);
			if (!bool_)
			{
				ae.AppendText("Final-Recipient: rfc822;" + As2Sender.QuoteValue(GetAs2ToName()) + "\r\n");
			}
			bool_ = this.AppendCustomMdnField("Original-Message-ID", ae, @as);
			if (!bool_)
			{
				ae.AppendText("Original-Message-ID: " + messageId + "\r\n");
			}
			bool_ = this.AppendCustomMdnField("Disposition", ae, @as);
			if (!bool_)
			{
				ae.AppendText("Disposition: " + BuildDisposition() + "\r\n");
			}
			bool_ = this.AppendCustomMdnField("Received-Content-MIC", ae, @as);
			if (!bool_)
			{
				ae.AppendText(this.BuildReceivedMicField());
			}
			for (au = 0; au < @as.Length; au++)
			{
				bool_ = @as[au];
				if (!bool_)
				{
					ae.AppendText(mdnFieldNames.GetAt(au) + ": " + mdnFieldValues.GetAt(au) + "\r\n");
				}
			}

			return ae.ToText();
		}

		private string BuildReceiptHeaders()
		{
			string ae;
			bool bool_1;
			ae = "";
			bool_1 = as2FromHeader != null && (as2FromHeader).Length > 0;
			if (bool_1)
			{
				ae = ae + as2FromHeader + ": " + As2Sender.QuoteValue(As2To) + "\r\n";
				ae = ae + as2ToHeader + ": " + As2Sender.QuoteValue(As2From) + "\r\n";
				ae = ae + as2VersionHeader + ": " + OutgoingAs2Version + "\r\n";
				ae = ae + ediintFeaturesHeader + ": " + EdiintFeaturesValue + "\r\n";
				ae = ae + "Subject: " + settings.y + "\r\n";
				ae = ae + "Content-Description: MIME Message\r\n";
				bool_1 = base.HostName == null;
				if (bool_1)
				{
					SetText("@" + As2From);
				}
				else
				{
					SetText(base.HostName);
				}
				ae = ae + "Message-ID: " + this.GetBracketedFromAddress() + "\r\n";
			}
			return ae;
		}

		public void SendMdn(string ae, string @as, string au)
		{
			string bb;
			bool bool_1;

			bool_1 = @as != null && FlaggedEnvelope.StartsWithText(@as, "@", 75, '5');
			if (bool_1)
			{
				@as = CertificateCodec.SkipChars(@as, 1);
			}
			else
			{
				bb = BuildDispositionFields();
				bool_1 = @as != null && @as.Length > 0;
				if (bool_1)
				{
					bb = bb + @as;
				}
				@as = bb;
			}
			bool_1 = au != null && (au).Length != 0;
			if (!bool_1)
			{
				au = this.BuildReceiptText();
			}
			bool_1 = ae == null;
			if (bool_1)
			{
				ae = "";
			}
			MimeBuilder bc = new MimeBuilder(null, SyncRoot);
			bc.SetDontFoldHeaders(true);
			bc.GetParts().AddItem(new MimePart("Content-Type: text/plain", CertificateCodec.EncodeDefault(au)));
			bc.GetParts().AddItem(new MimePart("Content-Type: message/disposition-notification", CertificateCodec.EncodeDefault(@as)));
			// The boundary is set before writing, so the Content-Type below quotes the boundary
			// actually used.
			bc.SetText("MDNBoundary");
			bc.WriteToMemory();
			string be = "Content-Type: multipart/report; report-type=disposition-notification; boundary=\"" + bc.GetBoundaryString() + "\"\r\n";
			string by = GetReceiptSigningProtocol();
			byte[] cb = ComponentBase.EmptyBytes;

			bool_1 = CertificateCodec.EqualsIgnoreCase(by, "pkcs7-signature") && (settings.E != null || Reader != null);
			if (bool_1)
			{
				SmimeMessage ce = new SmimeMessage(null, SyncRoot);
				bool_1 = Verbose;
				if (bool_1)
				{
					ce.GetConfigValue("UseCryptoAPI=true");
				}
				// SignWithSecondary signs with a certificate of its own and passes no encryption
				// certificate. Otherwise the preferred signer (slot 1, else slot 0) and the
				// encryption certificate (slot 2, else rollover) are used.
				if (settings.q == false)
				{
					if (Reader == null)
					{
						ce.SetSigningCertificate(settings.E);
					}
					else
					{
						ce.SetSigningCertificate(Reader);
					}
					if (settings.u == null)
					{
						ce.SetEncryptionCertificate(settings.n);
					}
					else
					{
						ce.SetEncryptionCertificate(settings.u);
					}
				}
				else
				{
					ce.SetSigningCertificate(settings.L);
				}
				ce.SetRawData(bc.GetContentBytes());
				ce.AddHeader(be);
				ce.SetText(GetTaskCommand.TransformString(GetReceiptMicAlgorithmName(), '˃', '˹'));
				ce.Seal();
				be = ce.BuildHeaderString();
				cb = ce.GetRawData();
			}
			else
			{
				cb = bc.GetContentBytes();
			}
			ae = BuildReceiptHeaders() + be + ae;
			string ch = "";

			bool_1 = settings.w != null && settings.w.Length > 0;
			if (bool_1)
			{
				ch = CertificateCodec.BytesToString(settings.w);
			}
			this.receipt = new AS2Message(As2Sender.UnfoldHeaderValue(ae), cb, @as, au, ch);
			by = GetReceiptSigningProtocol();
			// The receipt is stored before this check, so when a signed receipt was required but
			// no certificate exists, an unsigned receipt is available even though 741 is thrown.
			bool_1 = CertificateCodec.EqualsIgnoreCase(by, "pkcs7-signature") && settings.E == null && Reader == null;
			if (bool_1)
			{
				throw new ConnectorException2(741, "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.");
			}
		}

		/// <summary>
		/// A parse failure does not stop the receipt: it is recorded and the MDN still reports it
		/// through processingFlags. A non-connector failure while building the MDN is wrapped as
		/// 801, and any recorded error is raised at the end.
		/// </summary>
		public void ReceiveAndReply()
		{
			try
			{
				this.ParseRequest();
			}
			catch (ConnectorException2 verr_1)
			{
				this.SetException(verr_1);
			}
			try
			{
				SendMdn("", "", "");
			}
			catch (System.Exception ex)
			{
				if (ex is ConnectorException2)
				{
					this.SetException(ex);
				}
				else
				{
					this.SetException(new ConnectorException2(801, ConnectorException2.GetMessage(ex)));
				}
			}
			this.ThrowPending();
		}

		protected internal MessageContext FindInSituFile()
		{
			object ae = this.FindInSituFileFor(As2From, As2To);
			return (MessageContext) ae;
		}

		internal MessageContext FindInSituFileFor(string ae, string @as)
		{
			object au = FindInSituFileInDir(ae, @as, true, inSituDirectory, ref Prefix);
			return (MessageContext) au;
		}

		internal static MessageContext FindInSituFileInDir(string ae, string @as, bool au, InSituTestRunner bb, ref string bc)
		{
			bc = bc + "[AS2Receiver, InSitu] Looking for InSitu File from " + ae + ".\r\n";
			System.IO.DirectoryInfo be = new System.IO.DirectoryInfo(bb.GetTestFolder());
			System.IO.FileInfo[] by = (System.IO.FileInfo[]) (object) SegmentBuilder.p<string, System.IO.DirectoryInfo>(be, "*.xml", 399, 471);
			long cb = 0L;
			int ce = -1;
			MessageContext ch = null;
			System.IO.FileInfo co;
			for (int cn = 0; cn < by.Length; cn++)
			{
				co = by[cn];
				try
				{
					bc = bc + "[AS2Receiver, InSitu] Examining file in directory : " + RijndaelTransform.GetFullName<System.IO.FileSystemInfo>(co, 714, 741) + "\r\n";
					MessageContext cp = bb.ParseXmlRequest(RijndaelTransform.GetFullName<System.IO.FileSystemInfo>(co, 399, 416));
					string cs = au ? cp.receiverQualifier : cp.controlNumber;
					string cu = au ? cp.controlNumber : cp.receiverQualifier;
					bc = bc + "[AS2Receiver, InSitu] Looking for " + ae + "; this file from " + cs + " to " + cu + ".\r\n";
					bool ei = StringIndexer.b(ae, cs, 514, 549) > -1 && StringIndexer.b(@as, cu, 928, 903) > -1;
					if (ei)
					{
						System.DateTime ek = nsoftware.Sys.Internal.Public.CertMgrLib.GetLastWriteTime<System.IO.FileSystemInfo>(co, 957, 'π');
						bc = bc + "[AS2Receiver, InSitu] Timestamp is " + ek.ToString("r", (System.IFormatProvider) Session.GetDateFormat(90, 18)) + ".\r\n";
						ek = nsoftware.Sys.Internal.Public.CertMgrLib.GetLastWriteTime<System.IO.FileSystemInfo>(co, 757, 'ʈ');
						long cx = EdiComponent.ComputeTicks(ref ek, 479, 415);
						if (cx > cb)
						{
							cb = cx;
							ce = cn;
							ch = cp;
						}
					}
				}
				catch (System.Exception ha)
				{
					bc = bc + "[AS2Receiver, InSitu] An InSitu error has occured. " + FeedItemCallback.GetExceptionMessage<System.Exception>(ha, 'ɏ', 569) + "\r\n\r\nDebug info: \r\n" + bb.DebugLog;
				}
			}
			if (ce == -1)
			{
				return null;
			}
			co = by[ce];
			bc = bc + "[AS2Receiver, InSitu] Returning the file " + co.FullName + ".\r\n";
			// The results folder and the file name are joined by plain concatenation, so the
			// folder value must already end with a separator.
			System.IO.File.Copy(co.FullName, bb.GetResultsFolder() + co.Name, true);
			System.IO.File.Delete(co.FullName);
			return ch;
		}

		private void WriteTextFile(string ae, string @as)
		{
			WriteBytesFile(ae, CertificateCodec.EncodeDefault(@as));
		}

		/// <summary>
		/// Creates or truncates the file and writes all bytes.
		/// </summary>
		private void WriteBytesFile(string ae, byte[] @as)
		{
			var bb = new System.IO.FileStream(ae, System.IO.FileMode.Create);
			TbsCertificate.WriteToStream<System.IO.Stream>(bb, @as, 0, @as.Length, '\u000B', 19);
			bb.Close();
		}

		private bool ShouldReport(CryptoHelper ae, bool @as)
		{
			bool au;
			if (ae == null)
			{
				au = false;
			}
			else
			{
				if (@as && ae.RetryCount == ResultCodes.StatusWarning)
				{
					au = false;
				}
				else
				{
					au = true;
				}
			}
			return au;
		}

		/// <summary>
		/// Writes the request headers and a CRLF to "&lt;label&gt;.uld" in the InSitu remote
		/// folder, then wraps the request stream so the body is appended to that file as it is
		/// read.
		/// </summary>
		private void StartInSituUpload(bool ae)
		{
			var @as = inSituDirectory.GetRemoteFolder();
			var au = inSituFile.outboundHasher;
			var bb = @as + ((CryptoContext) (object) au).range.label + ".uld";
			var bc = new System.IO.FileStream(bb, System.IO.FileMode.Create);
			var be = CertificateCodec.EncodeDefault(GetHeadersText());
			TbsCertificate.WriteToStream<System.IO.Stream>(bc, be, 0, be.Length, '6', 46);
			TbsCertificate.WriteToStream<System.IO.Stream>(bc, ComponentBase.CrLfBytes, 0, 2, 'ɾ', 614);
			requestStream = new CapturingStream(requestStream, (EdiStream) (System.IO.Stream) bc, ae);
		}

		/// <summary>
		/// Writes InSitu status files after parsing. "_P" files are empty and mean pass; "_N" files
		/// carry the error text. Encryption status uses bit 1, signature bits 4|8 (mask 12), and
		/// compression bit 2. The payload goes out as "&lt;label&gt;.wip" and is then handed with
		/// the ".uld" name to StringIndexer.K.
		/// </summary>
		private void WriteInSituParseReport(ConnectorException2 ae)
		{
			string @as = "";
			object au;
			string bb, bc;
			bool be;
			if (ae != null)
			{
				@as = ae.GetDescription();
				inSituReport = @as;
			}
			Prefix = Prefix + "[AS2Receiver, InSitu] After-parse report. Message: " + @as + "\r\n";
			au = inSituFile.outboundHasher;
			if (au is CryptoContext)
			{
				CryptoContext ctx = (CryptoContext) au;
				bb = inSituDirectory.GetRemoteFolder();
				if (ShouldReport(ctx.parent, true))
				{
					bc = bb + ctx.parent.label + ".sts";
					WriteTextFile(bc, "");
				}
				be = ae == null;
				if (ShouldReport((CryptoHelper) (CryptoSettings) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(ctx.entries, 0, 'ʷ', 693), be))
				{
					bc = bb + ((CryptoSettings) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(ctx.entries, 0, '̀', 834)).label + ".uld";
					string by = bb + ((CryptoSettings) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(ctx.entries, 0, 'Æ', 196)).label + ".wip";
					if (Matcher != null)
					{
						object cb = Matcher.GetBody();
						if (cb is byte[] && (((byte[]) cb).Length > 0))
						{
							WriteBytesFile(by, Matcher.GetBody());
							StringIndexer.K<string, string>(by, bc, 536, 'ɖ');
						}
						else
						{
							if (HashDeriveBytes.GetStringLength(Matcher.GetContentType(), 'ş', 'Ō') > 0)
							{
								StringIndexer.K<string, string>(As2FileTransfer.CombinePaths(workDirectory, Matcher.GetContentType(), 951, 'Ϟ'), bc, 838, '̈');
							}
						}
					}
				}
				// Extra attachments are reported only when the parser holds exactly one part fewer
				// than the expected entries, since entry 0 is the main payload.
				if (nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<System.Collections.ArrayList>(ctx.entries, 271, 296) > 1 && mimeParser.GetParts().CountItems() == nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<System.Collections.ArrayList>(ctx.entries, 190, 153) - 1)
				{
					for (int ce = 1; ce < nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<System.Collections.ArrayList>(ctx.entries, 520, 559); ce++)
					{
						CryptoSettings ch = (CryptoSettings) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(ctx.entries, ce, 'ƣ', 417);
						if (ShouldReport(ch, be))
						{
							bc = bb + ch.label + ".uld";
							StringIndexer.K<string, string>(((MimeAttachment) mimeParser.GetParts().GetAt(ce - 1)).SourceFile(), bc, 582, 'Ȉ');
						}
					}
				}
				if (ShouldReport(ctx.left, be))
				{
					if (!ConnectorBase.AreEqual(Expression, "", 259, 'ĺ'))
					{
						bool cn = ((processingFlags & 1) == 0);
						bc = bb + ctx.left.label + (cn ? "_P" : "_N") + ".sts";
						WriteTextFile(bc, cn ? "" : @as);
					}
				}
				if (ShouldReport(ctx.right, be))
				{
					if (!ConnectorBase.AreEqual(signatureProtocol, "", 432, 'Ɖ'))
					{
						bool cn = ((processingFlags & 12) == 0);
						bc = bb + ctx.right.label + (cn ? "_P" : "_N") + ".sts";
						WriteTextFile(bc, cn ? "" : @as);
					}
				}
				if (ShouldReport(ctx.tail, be))
				{
					if (CompressionType != 0)
					{
						bool cn = ((processingFlags & 2) == 0);
						bc = bb + ctx.tail.label + (cn ? "_P" : "_N") + ".sts";
						WriteTextFile(bc, cn ? "" : @as);
					}
				}
				// Entry 0 is compared with the stored main payload name and later entries with the
				// parser parts shifted by one. Surrounding quotes and spaces are trimmed first.
				for (int ce = 0; ce < ctx.pending.Count; ce++)
				{
					CryptoHelper co = (CryptoHelper) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(ctx.pending, ce, 'ř', 347);
					if (ShouldReport(co, be))
					{
						string cp = (string) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(inSituFile.attachments, ce, 'ǲ', 496);
						string cs;
						if (ce == 0)
						{
							cs = SmimeMessageBuilder.ConvertToString<object>(settings.b, 295, 287).Trim(new char[] { '"', ' ' });
						}
						else
						{
							cs = ((MimeAttachment) mimeParser.GetParts().GetAt(ce - 1)).GetDnName().Trim(new char[] { '"', ' ' });
						}
						bool cn = cp.Equals(cs);
						bc = bb + co.label + (cn ? "_P" : "_N") + ".sts";
						WriteTextFile(bc, cn ? "" : "Expected " + cp + "; received " + cs);
					}
				}
			}
		}

		/// <summary>
		/// Compares each expected property of the InSitu file with what this message showed and
		/// appends one line per mismatch to inSituReport. It returns false if any line was added.
		/// The synchronous and asynchronous MDN checks apply only when the file's function code
		/// compares as "AS2".
		/// </summary>
		private bool CompareInSituExpectations()
		{
			bool ae = true;
			bool be;
			be = inSituFile.isCompressed == !ConnectorBase.AreEqual(Expression, "", 977, 'Ϩ');
			if (!be)
			{
				ae = false;
				inSituReport = inSituReport + "\r\nEncryption mismatch. Expected: " + inSituFile.isCompressed + "; Received: " + !ConnectorBase.AreEqual(Expression, "", 699, 'ʂ');
			}
			be = inSituFile.isSigned == !ConnectorBase.AreEqual(signatureProtocol, "", 314, 'ă');
			if (!be)
			{
				ae = false;
				inSituReport = inSituReport + "\r\nSignature mismatch. Expected: " + inSituFile.isSigned + "; Received: " + !ConnectorBase.AreEqual(signatureProtocol, "", 150, '¯');
			}
			be = inSituFile.isEncrypted == CompressionType.Equals(1);
			if (!be)
			{
				ae = false;
				inSituReport = inSituReport + "\r\nCompression mismatch. Expected: " + inSituFile.isEncrypted + "; Received: " + CompressionType.Equals(1);
			}
			be = inSituFile.isAcknowledged == !ConnectorBase.AreEqual(dispositionNotificationTo, "", 833, '\u0378');
			if (!be)
			{
				ae = false;
				inSituReport = inSituReport + "\r\nMDN request mismatch. Expected: " + inSituFile.isAcknowledged + "; Received: " + !ConnectorBase.AreEqual(dispositionNotificationTo, "", 497, 'ǈ');
			}
			be = inSituFile.isRequired == !ConnectorBase.AreEqual(signedReceiptProtocol, "", 450, 'ǻ');
			if (!be)
			{
				ae = false;
				inSituReport = inSituReport + "\r\nMDN signature request mismatch. Expected: " + inSituFile.isRequired + "; Received: " + !ConnectorBase.AreEqual(signedReceiptProtocol, "", 584, 'ɱ');
			}
			be = MelmeTro.As2connectorOps.DummyClass.CompareStrings<string, string>(inSituFile.functionCode, "AS2", '˞', 662);
			if (be)
			{
				be = inSituFile.isEnabled == ConnectorBase.AreEqual(receiptDeliveryOption, "", 98, '[');
				if (!be)
				{
					ae = false;
					inSituReport = inSituReport + "\r\nMDN sync request mismatch. Expected: " + inSituFile.isEnabled + "; Received: " + ConnectorBase.AreEqual(receiptDeliveryOption, "", 326, 'ſ');
				}
				be = inSituFile.isEnabled;
				if (!be)
				{
					be = inSituFile.isActive == !(StringIndexer.b(GetTaskCommand.TransformString(receiptDeliveryOption, '{', 'B'), "https", 428, 395) == -1);
					if (!be)
					{
						ae = false;
						inSituReport = inSituReport + "\r\nMDN async SSL request mismatch. Expected: " + inSituFile.isActive + "; Received: " + receiptDeliveryOption;
					}
				}
			}
			be = inSituFile.outboundHasher == null || !(nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<System.Collections.ArrayList>(inSituFile.outboundHasher.pending, 817, 790) > 0);
			if (!be)
			{
				for (int au = 0; au < inSituFile.attachments.Count; au++)
				{
					string bc = (string) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(inSituFile.attachments, au, '\u0379', 891);
					string bb;
					if (au == 0)
					{
						bb = ErrorDescriber.DecodeTrimmed<string>(SmimeMessageBuilder.ConvertToString<object>(settings.b, 162, 154), new char[] { '"', ' ' }, 'ϣ', 960);
					}
					else
					{
						bb = ((MimeAttachment) mimeParser.GetParts().GetAt(au - 1)).GetDnName().Trim(new char[] { '"', ' ' });
					}
					be = bc.Equals(bb);
					if (!be)
					{
						ae = false;
						inSituReport = inSituReport + "\r\nExpected " + bc + "; received " + bb;
					}
				}
			}
			return ae;
		}

		/// <summary>
		/// Writes the InSitu results after the receipt was handled: a detail status, a copy of the
		/// full receipt, body-only copies for each listed header entry, and an overall status. The
		/// overall status passes only when sending succeeded and, with no processing bits set,
		/// every expectation matched. Entries flagged as warnings are skipped when there was no
		/// error.
		/// </summary>
		protected void SendInSituReceipt(ConnectorException2 ae)
		{
			bool @as;
			string au;
			bool bb;
			string bc;
			object be;
			object by;
			@as = ae == null;
			au = @as ? "" : ae.GetDescription();
			bb = processingFlags == 0;
			if (bb)
			{
				bb = CompareInSituExpectations();
			}
			bc = inSituDirectory.GetRemoteFolder();
			be = inSituFile.responseInfo;
			by = inSituFile.hasher;
			if (be is ResponseInfo)
			{
				ResponseInfo info = (ResponseInfo) be;
				if (info.detail != null)
				{
					if (!(info.detail.RetryCount == ResultCodes.StatusWarning && ae == null))
					{
						string cb = bc + info.detail.label + (@as ? "_P" : "_N") + ".sts";
						WriteTextFile(cb, @as ? "" : au);
					}
				}
				if (info.summary != null)
				{
					if (!(info.summary.RetryCount == ResultCodes.StatusWarning && ae == null))
					{
						string cb = bc + info.summary.label + ".uld";
						var ce = new System.IO.FileStream(cb, System.IO.FileMode.Create);
						byte[] ch = CertificateCodec.EncodeDefault(this.receipt.GetRawMessage() + "\r\n");
						TbsCertificate.WriteToStream<System.IO.Stream>(ce, ch, 0, ch.Length, 'Ͷ', 878);
						ch = this.receipt.GetBytes();
						TbsCertificate.WriteToStream<System.IO.Stream>(ce, ch, 0, ch.Length, 'ɀ', 600);
						PartnerContext.CloseStream<System.IO.Stream>(ce, 'υ', 'Ϝ');
					}
				}
				if (info.headers != null)
				{
					for (int cn = 0; cn < nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<System.Collections.ArrayList>(info.headers, 378, 349); cn++)
					{
						CryptoSettings co = (CryptoSettings) XxteaEncryptTransform.GetItemAt<System.Collections.ArrayList>(info.headers, cn, 'ˑ', 723);
						if (!(co.RetryCount == ResultCodes.StatusWarning && ae == null))
						{
							string cb = bc + co.label + ".uld";
							WriteBytesFile(cb, this.receipt.GetBytes());
						}
					}
				}
			}
			if (by is CryptoHelper)
			{
				bool cp = @as && bb;
				string cs = "";
				if (!cp)
				{
					if (!bb)
					{
						cs = cs + "Receive failed: " + inSituReport + "\r\n";
					}
					if (!@as)
					{
						cs = cs + "Send MDN failed: " + au + "\r\n";
					}
				}
				string cb = bc + ((CryptoHelper) by).label + (cp ? "_P" : "_N") + ".sts";
				WriteTextFile(cb, cp ? "" : cs);
			}
		}

		/// <summary>
		/// Static, so every receiver in the process shares it while picking and writing unique
		/// payload names.
		/// </summary>
		private static object fileLock = new object();

		/// <summary>
		/// Option names tested by HasLogOption; "all" turns every category on.
		/// </summary>
		private static string LogOptionAll = "all";

		private static string LogOptionStatus = "status";

		private static string LogOptionErrors = "errors";

		private static string LogOptionRequest = "request";

		private static string LogOptionPayload = "payload";

		private static string LogOptionMdn = "mdn";

		/// <summary>
		/// Sent as the EDIINT-Features header of every receipt built here.
		/// </summary>
		private static string EdiintFeaturesValue = "CEM, multiple-attachments";
	}
}
