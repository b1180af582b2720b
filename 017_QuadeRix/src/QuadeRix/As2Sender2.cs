/*
 * Sends AS2 messages over HTTP POST and checks the MDN receipts that come back. A caller sets
 * partner IDs, certificates, MDN options and the outgoing document. BuildRequestStream then
 * assembles the body as a single document, a multipart bundle or a CEM certificate-exchange
 * package. It has SmimeMessageProcessor sign, encrypt or compress it and builds the AS2 header
 * block. SendRequest posts the result, wraps the reply in an MdnReport and passes it to VerifyMdn,
 * which checks the signature before CheckDisposition checks disposition, MIC and message ID. The
 * expected MIC and its algorithm code are shared state between building and verifying, and can be
 * saved to files so an asynchronous or resumed transfer can be verified later.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// Several inherited members hold values unrelated to their names. Attempts keeps the MIC
	/// algorithm code, Port the CEM mode (0 normal, 1 request, 2 response), RetryCount the
	/// SSLAcceptServerCertType value and Password the message ID used by the last build. UserName
	/// holds the log option string, ServerInfo the extra attachments, Credentials a temporary body
	/// file and LastActivityTicks the buffered byte count.
	/// </summary>
	internal class As2Sender2 : ISoapClientEngine, IFileNameResolver, IExtendedRecorder, IFileErrorSink
	{
		#region | Constants and Fields |

		/// <summary>
		/// These are the only values SetCompressionFormat accepts; 1 makes BuildRequestStream pass
		/// compression on to MessageBuilder.BuildMessage.
		/// </summary>
		public const int CompressionNone = 0;
		public const int CompressionZlib = 1;
		public const int DefaultCompression = 0;
		public const int SignatureNone = 1;
		public const int SignatureRequired = 2;

		public const string Version = "1.2";

		/// <summary>
		/// Text of the outgoing MIC as bytes, null until a build, a post or ParseMic fills it. It
		/// is always read together with base.Attempts, whose code (1 sha1, 2 md5, 3 sha-224, 4
		/// sha-256, 5 sha-384, 6 sha-512) names the hash. CheckDisposition compares both with the
		/// Received-Content-MIC header of the MDN.
		/// </summary>
		protected internal byte[] ExpectedMic = null;
		public MimeEnvelope OutgoingFile;
		private CertificateExchangeMessage cemMessage;

		/// <summary>The multipart body of the last CEM request or response built.</summary>
		internal string CemMultipartMessage = "";
		protected internal bool Enabled;
		public string As2From;
		public string As2To;
		public string As2Version = "1.2";
		public string MdnReplyTo;
		/// <summary>
		/// ResolveMicAlgorithm picks sha1 from this default because "sha1" appears before "md5" in
		/// the string.
		/// </summary>
		public string MdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5";
		public string ReceiptDeliveryOption;
		public string MimeContentType;
		/// <summary>
		/// Null until an MDN is parsed; GetMdn falls back to OutgoingMdn while it is null.
		/// </summary>
		protected internal MdnReport ReceivedMdn = null;
		protected internal MdnReport OutgoingMdn;
		public string MicAlgorithm;
		protected internal LogFile Logger2;
		/// <summary>
		/// When nonempty, BuildRequestStream opens Logger2, which sets the log path that ShouldLog
		/// needs before any category is written.
		/// </summary>
		public string MessageFilePath;
		/// <summary>
		/// Set through SetCustomHeaderPrefix; GetResponseFileName returns it instead of
		/// MessageFilePath once a log path is set.
		/// </summary>
		public string TempFilePath;
		public string AsyncInfoDir;
		/// <summary>
		/// A nonempty value makes ResumeOrSend take the restart path in SaveRestartInfo instead of
		/// a direct post. The value is joined straight to file names there, so it needs a trailing
		/// separator.
		/// </summary>
		public string DataDir;
		public int CompressionFormat = 0;
		public CertificateRecord ReceiptSigner = null;
		/// <summary>
		/// A value of 1 routes GetReceiptSigner and SetReceiptSigner to requestState.Session
		/// instead of ReceiptSigner; set through the ReceiptSignerCertType property.
		/// </summary>
		private int receiptSignerCertType;
		/// <summary>
		/// The file name under AsyncInfoDir for saved verification data. When hashLogNames is set
		/// it is the SHA-1 based text from ComputeHashId, so building and verifying must use the
		/// same setting.
		/// </summary>
		public string EncodedMessageId;
		public string MessageId;
		private bool hashLogNames = false;
		/// <summary>
		/// True only when the caller passed a full ID to SetMessageId; every generated or refreshed
		/// ID resets it to false.
		/// </summary>
		protected internal bool MessageIdComplete = false;
		/// <summary>
		/// When set, a signed or encrypted build first calls MessageBuilder.SetSignContent(true).
		/// </summary>
		private bool binarySignature = false;
		/// <summary>
		/// Kept in step with requestState.Context: the value for the header name at index i is
		/// Context at index i.
		/// </summary>
		private ElementList customHeaderNames = new ElementList();
		public string Subject;
		protected internal string DebugInfo;
		/// <summary>
		/// Copied into reservedHeaders by BuildHeaderNames. An empty ToHeaderName makes
		/// BuildMessageHeaders leave out the whole AS2 and Message-Id block, and an empty
		/// FromHeaderName or ToHeaderName turns off the matching check in BuildRequestStream.
		/// </summary>
		protected internal string FromHeaderName;
		protected internal string ToHeaderName;
		protected internal string VersionHeaderName;
		protected internal string FeaturesHeaderName;
		protected internal string FeaturesValue;
		protected internal bool UseBinaryEncoding;
		/// <summary>
		/// Names a custom header may not override. BuildMessageHeaders skips them, and
		/// BuildHeaderNames fills all 16 slots.
		/// </summary>
		private string[] reservedHeaders = new string[16];
		/// <summary>
		/// The headers sent with the request. BuildMessageHeaders supplies the AS2 and custom
		/// headers and BuildRequestStream appends the content headers; SaveRestartInfo stores this
		/// block and reads it back for a resumed send.
		/// </summary>
		protected internal string OutgoingHeaders;
		protected internal SmimeMessageProcessor MessageBuilder;
		/// <summary>
		/// When false, CheckDisposition turns a processed/warning disposition into an exception,
		/// except for duplicate-document.
		/// </summary>
		private bool allowMdnWarnings = false;
		/// <summary>
		/// Created only when an InSitu test is active; OnBlockReceived appends each block to it and
		/// SavePayloadFile writes it out.
		/// </summary>
		protected internal ByteBuffer5 ResponseBuffer = null;
		/// <summary>
		/// Recreated empty by every SendRequest; OnDataReceived appends to it, and SavePayloadFile
		/// writes it for a synchronous status file.
		/// </summary>
		protected internal ByteBuffer5 RequestBuffer;
		/// <summary>
		/// Directories and ID for InSitu testing, set through ApplyConfigProperty and copied into a
		/// new InSituTest by StartInSitu and by the InSitu-File property. A nonempty InSituMyId
		/// makes ProcessMdn look for a test.
		/// </summary>
		protected internal string InSituMyId;
		protected internal string InSituDataDir;
		protected internal string InSituRequestDir;
		protected internal string InSituLogDir;
		protected internal string InSituStatusDir;
		protected internal string InSituArchiveDir;
		protected internal string InSituPayloadDir;
		/// <summary>
		/// Null means no InSitu test is running. While it is set, BuildRequestStream, SendRequest
		/// and VerifyMdn write status files through SavePayloadFile.
		/// </summary>
		protected OutputSettings InSituTest = null;
		protected InSituTest InSituInfo = null;
		/// <summary>
		/// True only while VerifyMdn runs for an asynchronous receipt; SavePayloadFile reads it to
		/// pick what goes into the file.
		/// </summary>
		private bool verifyingAsync = false;
		/// <summary>
		/// Set by the UseChunkedEncoding property and read through UH in SendRequest.
		/// </summary>
		private bool useChunkedEncoding;

		/// <summary>
		/// Holds several unrelated settings. Target is our own profile and Source the CustomData
		/// text. Message is the log file name template, IsClosed the SendContentTransferEncoding
		/// switch, IsPending IncludeHeaders and IsActive LogHeadersToSeparateFile. Session is a
		/// second receipt signer, Context the custom header values and Handler the multipart
		/// builder.
		/// </summary>
		private MelmeTro.includes.oraclePortAdvancedForm_rst.PortRequestState requestState = new MelmeTro.includes.oraclePortAdvancedForm_rst.PortRequestState();

		internal string MimeContentTypeHeader;
		// The restart name (etag) of the message, read back as its message headers; the AcceptAnySignerCert
		// switch; the EncodeToTempDir folder.
		private string DomainName;
		private bool UseSsl;
		private string SessionId;
		// The head of the last request written to a file, read back as MessageHeaders.
		private string Token;
		internal string AuxiliaryText;

		#endregion

		#region | Constructor |

		/// <summary>
		/// Sets every field to its starting value and takes aa as the event logger when it is an
		/// EventSourceBase. It then creates the MIME and S/MIME helpers, generates a message ID and
		/// fills the reserved-header table. BuildHeaderNames must run after the header-name fields
		/// are set, because it copies their current values.
		/// </summary>
		public As2Sender2(object aa, object ac)
			: base(aa, ac)
		{
			ExpectedMic = null;
			OutgoingFile = new MimeEnvelope();
			cemMessage = new CertificateExchangeMessage();
			requestState.Target = "";
			base.EndpointUrl = "";
			Enabled = true;
			As2From = "";
			As2To = "";
			As2Version = "1.2";
			MdnReplyTo = "";
			MdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5";
			ReceiptDeliveryOption = "";
			MimeContentType = "";
			ReceivedMdn = null;
			OutgoingMdn = new MdnReport();
			// Log options start as "all", so ShouldLog passes every category as soon as a log path
			// exists.
			base.UserName = LogAll;
			requestState.IsActive = false;
			MicAlgorithm = "";
			Logger2 = new LogFile();
			MessageFilePath = "";
			TempFilePath = "";
			AsyncInfoDir = "";
			DataDir = "";
			CompressionFormat = 0;
			base.ServerInfo = new ElementList();
			ReceiptSigner = null;
			requestState.Session = null;
			receiptSignerCertType = 0;
			base.Password = "";
			EncodedMessageId = "";
			MessageId = "";
			hashLogNames = false;
			MessageIdComplete = false;
			binarySignature = false;
			customHeaderNames = new ElementList();
			requestState.Context = new ElementList();
			Subject = "";
			DebugInfo = "";
			FromHeaderName = "AS2-From";
			ToHeaderName = "AS2-To";
			VersionHeaderName = "AS2-Version";
			FeaturesHeaderName = "EDIINT-Features";
			FeaturesValue = "CEM, multiple-attachments, AS2-Reliability";
			UseBinaryEncoding = false;
			reservedHeaders = new string[16];
			OutgoingHeaders = "";
			DomainName = "";
			UseSsl = false;
			base.RetryCount = 0;
			requestState.Handler = null;
			MessageBuilder = null;
			SessionId = "";
			base.Credentials = null;
			// Default template returned by GetLogFilename and changed through LogFilename.
			requestState.Message = "%Timestamp%-sent";
			requestState.IsClosed = true;
			base.LastActivityTicks = 0L;
			requestState.IsPending = true;
			Token = "";
			base.Port = 0;
			requestState.Source = "";
			allowMdnWarnings = false;
			base.Attempts = 0;
			ResponseBuffer = null;
			RequestBuffer = null;
			InSituMyId = "";
			InSituDataDir = "";
			InSituRequestDir = "";
			InSituLogDir = "";
			InSituStatusDir = "";
			InSituArchiveDir = "";
			InSituPayloadDir = "";

			this.InSituTest = null;
			this.InSituInfo = null;
			this.verifyingAsync = false;

			if (aa is EventSourceBase)
			{
				base.Logger = (EventSourceBase)aa;
			}

			// Reused by BuildMultipartPayload for every multipart body; ac is passed on to it and
			// to the S/MIME processor.
			requestState.Handler = new MimeMessage(null, ac);
			MessageBuilder = new SmimeMessageProcessor(ac);
			GenerateMessageId();
			BuildHeaderNames();
			((ProxyClient)this).hasListener = true;
			SetHttpVersion("1.1");
			SetUserAgent("EDI Integrator Component - www.vendor.example");
			SetReceiveBufferSize(262144);
		}

		#endregion

		#region | Helper Methods |

		/// <summary>
		/// The 16 assignments match the array size exactly, so adding a name means enlarging the
		/// array or this throws. Header names are copied by value, so renaming a header field later
		/// needs another call.
		/// </summary>
		protected internal virtual void BuildHeaderNames()
		{
			int aa = 0;
			reservedHeaders[aa++] = "Accept";
			reservedHeaders[aa++] = "From";
			reservedHeaders[aa++] = "Referer";
			reservedHeaders[aa++] = "Pragma";
			reservedHeaders[aa++] = "Date";
			reservedHeaders[aa++] = ToHeaderName;
			reservedHeaders[aa++] = FromHeaderName;
			reservedHeaders[aa++] = VersionHeaderName;
			reservedHeaders[aa++] = FeaturesHeaderName;
			reservedHeaders[aa++] = "Subject";
			reservedHeaders[aa++] = "Message-Id";
			reservedHeaders[aa++] = "Disposition-Notification-To";
			reservedHeaders[aa++] = "Disposition-Notification-Options";
			reservedHeaders[aa++] = "Receipt-Delivery-Option";
			reservedHeaders[aa++] = "Host";
			reservedHeaders[aa++] = "Content-Length";
		}

		#endregion

		#region | Reset |

		/// <summary>
		/// Clears per-message state (partners, MDN options, IDs, custom headers, restart etag)
		/// before the next send. It leaves certificates, log settings and InSitu directories as
		/// they are.
		/// </summary>
		public virtual void ResetState()
		{
			base.ResetRequest();

			InSituTest = null;

			ExpectedMic = null;
			OutgoingFile = new MimeEnvelope();
			As2From = "";
			As2To = "";
			As2Version = "1.2";
			MdnReplyTo = "";
			MdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5";
			ReceiptDeliveryOption = "";
			CompressionFormat = 0;
			ReceivedMdn = null;
			base.Password = "";
			MicAlgorithm = "";
			// Password and MessageId both become empty here, so the next BuildRequestStream finds
			// them equal and calls RefreshMessageIdHost.
			MessageId = "";
			MessageIdComplete = false;
			Subject = "";
			DomainName = "";
			SessionId = "";
			Qd(null);
			requestState.Target = "";
			base.EndpointUrl = "";
			customHeaderNames = new ElementList();
			requestState.Context = new ElementList();
			requestState.Handler.WriteBuffer();
			requestState.IsClosed = false;
			requestState.IsPending = true;
			Token = "";
		}

		#endregion

		#region | Property Accessors |

		public string GetAs2From()
		{
			object aa = As2From;
			return aa as string;
		}

		public void SetAs2From(string aa)
		{
			As2From = aa;
		}

		public string GetAs2To()
		{
			object aa = As2To;
			return aa as string;
		}

		public void SetAs2To(string aa)
		{
			As2To = aa;
		}

		public string GetAs2Version()
		{
			object aa = As2Version;
			return aa as string;
		}

		public void SetAs2Version(string aa)
		{
			As2Version = aa;
		}

		public int GetCompressionFormat()
		{
			int aa = CompressionFormat;
			return aa;
		}

		public void SetCompressionFormat(int aa)
		{
			// Any value other than 0 or 1 throws 511 and leaves the current format unchanged.
			if (!(aa == 0 || aa == 1))
				throw new ConnectionException(511, "Unsupported compression format.");
			CompressionFormat = aa;
		}

		public MimeEnvelope GetOutgoingFile()
		{
			object aa = OutgoingFile;
			return aa as MimeEnvelope;
		}

		public void SetOutgoingFile(MimeEnvelope aa)
		{
			OutgoingFile = aa;
		}

		/// <summary>
		/// Returns the encryption algorithm name held by MessageBuilder; ApplyProfiles sets "3DES"
		/// or "". An empty name turns encryption off in BuildRequestStream even when recipient
		/// certificates exist.
		/// </summary>
		public string GetPayload()
		{
			object aa = MessageBuilder.GetAlgorithm();
			return aa as string;
		}

		public void SetPayload(string aa)
		{
			MessageBuilder.SetAlgorithm(aa);
		}

		public string GetLogDirectory()
		{
			object aa = Logger2.GetPath();
			return aa as string;
		}

		/// <summary>
		/// When Logger2 has a path this returns TempFilePath, otherwise MessageFilePath.
		/// </summary>
		public string GetResponseFileName()
		{
			object aa;
			bool ac;

			ac = !Logger2.IsPathSet();

			if (!ac)
			{
				aa = TempFilePath;
			}
			else
			{
				aa = MessageFilePath;
			}

			return (String)aa;
		}

		public void SetMessageFilePath(string aa)
		{
			MessageFilePath = aa;
		}

		public void SetCustomHeaderPrefix(string aa)
		{
			TempFilePath = aa;
		}

		/// <summary>
		/// Returns the log option string held in base.UserName, which ShouldLog searches.
		/// </summary>
		public string GetRequestUrl()
		{
			object aa = base.UserName;
			return aa as string;
		}

		public void SetRequestUrl(string aa)
		{
			base.UserName = aa;
		}

		/// <summary>
		/// A category passes when a log path is set and the option string contains "all" or the
		/// category name as a substring. For example, options "status,errors" pass "errors" but not
		/// "mdn", and with no log path every category fails.
		/// </summary>
		protected internal bool ShouldLog(string aa)
		{
			if (!Logger2.IsPathSet())
			{
				return false;
			}

			return base.UserName.IndexOf(LogAll) != -1 || base.UserName.IndexOf(aa) != -1;
		}

		public string GetAsyncInfoDir()
		{
			object aa = AsyncInfoDir;
			return aa as string;
		}

		/// <summary>
		/// An empty string clears the directory. Otherwise the path is normalized, given a trailing
		/// separator and created if missing; any failure becomes error 614, with AsyncInfoDir
		/// possibly left partly set.
		/// </summary>
		public void SetAsyncInfoDir(string aa)
		{
			AsyncInfoDir = "";

			if (aa != "")
			{
				try
				{
					AsyncInfoDir = new FileWrapper(aa).GetPath();

					if (!AsyncInfoDir.EndsWith("" + FileWrapper.SeparatorChar))
					{
						AsyncInfoDir = AsyncInfoDir + FileWrapper.SeparatorChar;
					}

					if (!(new FileWrapper(AsyncInfoDir).Exists()))
					{
						new FileWrapper(AsyncInfoDir).TryCreateDirectory();
					}
				}
				catch (Exception ac)
				{
					throw new ConnectionException(614, ConnectionException.GetExceptionText(ac));
				}
			}
		}

		public string GetReceiptDeliveryOption()
		{
			object aa = ReceiptDeliveryOption;
			return (string)aa;
		}

		public void SetReceiptDeliveryOption(string aa)
		{
			ReceiptDeliveryOption = aa;
		}

		public string GetMdnOptions()
		{
			object aa = MdnOptions;
			return aa as string;
		}

		/// <summary>
		/// A bare algorithm name such as "SHA-256" is expanded to the full option string that
		/// offers only that MIC algorithm. Any other text, including a full option string, is
		/// stored as given.
		/// </summary>
		public void SetMdnOptions(string aa)
		{
			if (aa.ToLower().Equals("sha1") || aa.ToLower().Equals("sha-1"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1";
			}
			else if (aa.ToLower().Equals("md5"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, md5";
			}
			else if (aa.ToLower().Equals("sha-256"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256";
			}
			else if (aa.ToLower().Equals("sha-384"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-384";
			}
			else if (aa.ToLower().Equals("sha-512"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-512";
			}
			else if (aa.ToLower().Equals("sha-224"))
			{
				aa = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-224";
			}
			MdnOptions = aa;
		}

		public string GetMdnTo()
		{
			object aa = MdnReplyTo;
			return aa as string;
		}

		public void SetMdnTo(string aa)
		{
			MdnReplyTo = aa;
		}

		public virtual string GetOriginatorAddress()
		{
			object aa = MessageId;
			return (string)aa;
		}

		public void SetMessageId(string aa)
		{
			MessageIdComplete = false;

			if (aa == "")
			{
				RefreshMessageIdHost();
			}
			else if (aa.StartsWith("@"))
			{
				// For example "@my.host" drops the "@", the dot becomes "_" to give "my_host",
				// MessageId becomes "x@my_host", and RefreshMessageIdHost then replaces "x" with a
				// GUID.
				aa = EncodingHelper.SubstringFrom(aa, 1);
				char[] ac = new char[] { '"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n' };

				for (int ad = 0; ad < ac.Length; ad++)
				{
					aa = aa.Replace(ac[ad], '_');
				}

				MessageId = "x@" + aa;
				RefreshMessageIdHost();
			}
			else
			{
				MessageId = aa;
				MessageIdComplete = true;
			}
		}

		/// <summary>
		/// Each line holds MIC text, a comma and an algorithm name. The text before the suffix
		/// becomes ExpectedMic and the name sets base.Attempts, so the last line wins. For example
		/// "abc=, sha-256" gives ExpectedMic "abc=" and Attempts 4. A line with no known suffix
		/// throws 524, and an empty string clears ExpectedMic.
		/// </summary>
		public void ParseMic(string aa)
		{
			if (aa == "")
			{
				ExpectedMic = null;
			}
			else
			{
				for (StringTokenizer2 ac = new StringTokenizer2(aa, SessionBase.NewLine); ac.HasMoreTokens();)
				{
					string ad = ac.NextToken() as string;
					if (ad.EndsWith(", sha1"))
					{
						base.Attempts = 1;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha1")));
					}
					else if (ad.EndsWith(", sha-1"))
					{
						base.Attempts = 1;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha-1")));
					}
					else if (ad.EndsWith(", md5"))
					{
						base.Attempts = 2;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", md5")));
					}
					else if (ad.EndsWith(", sha-256"))
					{
						base.Attempts = 4;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha-256")));
					}
					else if (ad.EndsWith(", sha-384"))
					{
						base.Attempts = 5;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha-384")));
					}
					else if (ad.EndsWith(", sha-512"))
					{
						base.Attempts = 6;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha-512")));
					}
					else if (ad.EndsWith(", sha-224"))
					{
						base.Attempts = 3;
						ExpectedMic = EncodingHelper.EncodePlatformText(ad.Substring(0, ad.ToLower().IndexOf(", sha-224")));
					}
					else
					{
						string q = "Unrecognized or absent hashing algorithm name in MIC value " + ad;
						throw new ConnectionException(524, q);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the "mic, algorithm" line from ExpectedMic and the Attempts code, ending in
		/// CRLF. It returns an empty string when ExpectedMic is null, and the bare MIC text when
		/// the code is 0.
		/// </summary>
		public string GetOriginalMic()
		{
			string aa = "";

			if (ExpectedMic != null)
			{
				aa = aa + EncodingHelper.DecodeBytesToText(ExpectedMic);
				if (base.Attempts == 2)
				{
					aa = aa + ", md5\r\n";
				}
				else if (base.Attempts == 1)
				{
					aa = aa + ", sha1\r\n";
				}
				else if (base.Attempts == 4)
				{
					aa = aa + ", sha-256\r\n";
				}
				else if (base.Attempts == 5)
				{
					aa = aa + ", sha-384\r\n";
				}
				else if (base.Attempts == 6)
				{
					aa = aa + ", sha-512\r\n";
				}
				else if (base.Attempts == 3)
				{
					aa = aa + ", sha-224\r\n";
				}
			}

			return aa;
		}

		/// <summary>
		/// Reads the same slot that SetReceiptSigner writes, picked by receiptSignerCertType.
		/// </summary>
		public CertificateRecord GetReceiptSigner()
		{
			object aa;
			aa = receiptSignerCertType == 1 ? (object)requestState.Session : ReceiptSigner;
			return aa as CertificateRecord;
		}

		public void SetReceiptSigner(CertificateRecord aa)
		{
			if (receiptSignerCertType == 1)
			{
				requestState.Session = aa;
			}
			else
			{
				ReceiptSigner = aa;
			}
		}

		/// <summary>
		/// With SSLAcceptServerCertType (base.RetryCount) equal to 1 the certificate goes to
		/// localCertificate; otherwise it becomes the trusted server certificate. GetPartnerCert
		/// reads back from the same place.
		/// </summary>
		public void SetPartnerCert(CertificateRecord aa)
		{
			if (base.RetryCount == 1)
			{
				localCertificate = aa;
			}
			else
			{
				SetTrustedServerCertificate(aa);
			}
		}

		public CertificateRecord GetPartnerCert()
		{
			object aa;
			aa = base.RetryCount == 1 ? (object)localCertificate : GetTrustedServerCertificate();
			return aa as CertificateRecord;
		}

		/// <summary>
		/// Returns the received MDN once one exists, else the outgoing MDN created in the
		/// constructor.
		/// </summary>
		public MdnReport GetMdn()
		{
			object aa = ReceivedMdn == null ? OutgoingMdn : ReceivedMdn;
			return aa as MdnReport;
		}

		/// <summary>
		/// Takes an MDN that arrived separately and restores sender state from it: the partner IDs,
		/// the original message ID and the hashed log name. Optionally it starts an InSitu lookup.
		/// Any parse failure is logged and rethrown as 611, and so is an MDN without an original
		/// message ID.
		/// </summary>
		public void ProcessMdn(MdnReport aa)
		{
			ReceivedMdn = aa;

			try
			{
				ElementList ac = new ElementList();
				MessageParser2.ParseLines(ac, ReceivedMdn.GetContent());

				// The MDN comes from the partner, so its AS2-From becomes our As2To and its AS2-To
				// becomes our As2From.
				As2To = UnquoteValue(SmimeMessage.FindHeaderValue(ac, FromHeaderName));
				As2From = UnquoteValue(SmimeMessage.FindHeaderValue(ac, ToHeaderName));

				// The InSitu lookup runs after the swap above, so LoadInSituTest sees the partner
				// IDs in sending order.
				if (!(InSituMyId == null || InSituMyId.Length <= 0))
				{
					StartInSitu();
				}

				MessageId = ReceivedMdn.GetOriginalMessageId();

				if (hashLogNames)
				{
					EncodedMessageId = ComputeHashId(MessageId);
				}
			}
			catch (Exception ad)
			{
				// Opens the log here because no request was built in this instance to open it.
				// Each category writes only when ShouldLog allows it.
				if (MessageFilePath != "" && !Logger2.IsPathSet())
				{
					Logger2.OpenLogFile(this);
				}

				if (Logger2.IsPathSet())
				{
					string ae = "Could not parse incoming message as an MDN: " + ConnectionException.GetExceptionText(ad);

					if (ShouldLog(LogStatus))
					{
						Logger2.WriteText(".log", ae);
					}

					if (ShouldLog(LogErrors))
					{
						Logger2.WriteText(".err", ae);
					}

					if (ShouldLog(LogMdn))
					{
						Logger2.WriteText(".mdn", ReceivedMdn.GetContent() + SessionBase.NewLine);
						Logger2.WriteBytes(".mdn", ReceivedMdn.GetBytes());
					}
				}

				string af = "Message was not a valid Message Disposition Notification.";
				throw new ConnectionException(611, af);
			}

			// An MDN that parses but carries no original message ID is logged and rejected with
			// 611.
			if (MessageId == null || MessageId == "")
			{
				string ac = "Could not parse Message Id in MDN.";

				if (MessageFilePath != "" && !Logger2.IsPathSet())
				{
					Logger2.OpenLogFile(this);
				}

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", ac);
				}

				if (ShouldLog(LogErrors))
				{
					Logger2.WriteText(".err", ac);
				}

				if (ShouldLog(LogMdn))
				{
					Logger2.WriteText(".mdn", ReceivedMdn.GetContent() + SessionBase.NewLine);
					Logger2.WriteBytes(".mdn", ReceivedMdn.GetBytes());
				}

				string ad = "Was not able to find a MessageId.";
				throw new ConnectionException(611, ad);
			}
		}

		public ElementList GetCustomHeaders()
		{
			object aa = MessageBuilder.GetRecipients();
			return aa as ElementList;
		}

		public string GetMicAlgorithm()
		{
			object aa = MicAlgorithm;
			return (String)aa;
		}

		/// <summary>
		/// Accepts names such as "SHA256", "sha-1" or a dotted OID in any case and stores one
		/// canonical lowercase name. Any other text throws 601. A nonempty result is also passed to
		/// SetMdnOptions, so the requested MDN MIC algorithm follows the signing algorithm.
		/// </summary>
		public void SetMicAlgorithm(string aa)
		{
			if (aa == null)
			{
				aa = "";
			}

			aa = aa.ToLower();

			if (aa.Equals(""))
			{
				MicAlgorithm = "";
			}
			else if (aa.Equals("sha1") || aa.Equals("sha-1") || aa.Equals("1.3.14.3.2.26"))
			{
				MicAlgorithm = "sha1";
			}
			else if (aa.Equals("md5") || aa.Equals("1.2.840.113549.2.5"))
			{
				MicAlgorithm = "md5";
			}
			else if (aa.Equals("sha-256") || aa.Equals("sha256") || aa.Equals("1.3.14.3.2.26"))
			{
				MicAlgorithm = "sha-256";
			}
			else if (aa.Equals("sha-384") || aa.Equals("sha384") || aa.Equals("1.3.14.3.2.26"))
			{
				MicAlgorithm = "sha-384";
			}
			else if (aa.Equals("sha-512") || aa.Equals("sha512") || aa.Equals("1.3.14.3.2.26"))
			{
				MicAlgorithm = "sha-512";
			}
			else if (aa.Equals("sha-224") || aa.Equals("sha224") || aa.Equals("1.3.14.3.2.26"))
			{
				MicAlgorithm = "sha-224";
			}
			else
			{
				throw new ConnectionException(601, "Unsupported signature algorithm.");
			}

			if (MicAlgorithm.Length > 0)
			{
				SetMdnOptions(MicAlgorithm);
			}
		}

		public CertificateRecord GetSigningCert()
		{
			object aa = MessageBuilder.GetCertificate();
			return aa as CertificateRecord;
		}

		public CertificateRecord GetRolloverSigningCert()
		{
			object aa = MessageBuilder.GetAttachments();
			return aa as CertificateRecord;
		}

		/// <summary>
		/// Signing needs the private key, so a certificate without one throws 223; null is allowed
		/// and clears signing.
		/// </summary>
		public void SetSigningCert(CertificateRecord aa)
		{
			if (aa != null && !aa.HasPrivateKey())
			{
				throw new ConnectionException(223, "SigningCert must have a private key.");
			}

			MessageBuilder.SetCertificate(aa);
		}

		public void SetRolloverSigningCert(CertificateRecord aa)
		{
			if (aa != null && !aa.HasPrivateKey())
			{
				throw new ConnectionException(223, "RolloverSigningCert must have a private key.");
			}

			MessageBuilder.SetSigningCertificate(aa);
		}

		public bool GetAcceptAnySignerCert()
		{
			bool aa = UseSsl;
			return aa;
		}

		public void SetAcceptAnySignerCert(bool aa)
		{
			UseSsl = aa;
		}

		public string GetSubject()
		{
			object aa = Subject;
			return aa as string;
		}

		public void SetSubject(string aa)
		{
			Subject = aa;
		}

		/// <summary>
		/// The extra attachments held in base.ServerInfo. A nonempty list makes BuildRequestStream
		/// wrap the document in a multipart/related body.
		/// </summary>
		public ElementList GetMimeParts()
		{
			object aa = base.ServerInfo;
			return aa as ElementList;
		}

		/// <summary>
		/// BuildCemPayload attaches these certificate entries, and SendCemRequest and
		/// SendCemResponse check them first.
		/// </summary>
		public ElementList GetCemDetails()
		{
			object aa = cemMessage.GetCertificates();
			return aa as ElementList;
		}

		public void SetMimeParts(ElementList aa)
		{
			base.ServerInfo = aa;
		}

		public string GetMessageHeaders()
		{
			object aa = DomainName;
			return aa as string;
		}

		/// <summary>
		/// Setting a saved etag here and then calling SaveRestartInfo directly takes its resume
		/// branch; ResumeOrSend clears this value first.
		/// </summary>
		public void SetMessageHeaders(string aa)
		{
			DomainName = aa;
		}

		public string GetDataDir()
		{
			object aa = DataDir;
			return aa as string;
		}

		public void SetDataDir(string aa)
		{
			DataDir = aa;
		}

		public string GetLogFilename()
		{
			object aa = requestState.Message;
			return aa as string;
		}

		public void SetLogFileName(string aa)
		{
			requestState.Message = aa;
		}

		/// <summary>
		/// Imports a profile and files it as our own (partner "self") or the partner's.
		/// ApplyProfiles then applies both, but only once both have been given.
		/// </summary>
		public void SetAddressFromHeader(string aa)
		{
			ConnectionBase2 ac = new ProfileManager(null, this);
			((ProfileManager)ac).ImportAggregateProfile(aa);

			if (((ProfileManager)ac).GetCurrentPartner() == "self")
			{
				requestState.Target = aa;
			}
			else
			{
				base.EndpointUrl = aa;
			}

			ApplyProfiles();
		}

		/// <summary>
		/// The ID has the form "guid@guid"; only a later SetMessageId with a full ID marks it
		/// complete.
		/// </summary>
		private void GenerateMessageId()
		{
			MessageId = ElementBase.CreateGuid(520, 617).ToString() + "@" + ElementBase.CreateGuid(311, 342).ToString();
			MessageIdComplete = false;
		}

		/// <summary>
		/// Replaces everything before the first "@" with a new GUID and keeps "@" and the host. Any
		/// exception, such as one from a missing "@", falls back to a whole new ID.
		/// </summary>
		private void RefreshMessageIdHost()
		{
			try
			{
				string aa = ElementBase.CreateGuid(157, 252).ToString();
				int ac = MessageId.IndexOf('@');
				MessageId = aa + EncodingHelper.SubstringFrom(MessageId, ac);
				MessageIdComplete = false;
			}
			catch (Exception)
			{
				GenerateMessageId();
			}
		}

		/// <summary>
		/// Each event override below forwards to base.Logger when it is set; without it the event
		/// is dropped.
		/// </summary>
		public override void OnError(int aa, string ac)
		{
			if (base.Logger != null)
			{
				base.Logger.OO(aa, ac);
			}
		}

		public override void OnClosed(int aa, string ac)
		{
			if (base.Logger != null)
			{
				base.Logger.OY(aa, ac);
			}
		}

		public override void OnResult(int aa, string ac)
		{
			if (base.Logger != null)
			{
				base.Logger.OB(aa, ac);
			}
		}

		public override void OnHeader(string aa, string ac)
		{
			if (base.Logger != null)
			{
				base.Logger.Od(aa, ac);
			}
		}

		public override void OnFinished(int aa)
		{
			if (base.Logger != null)
			{
				base.Logger.BB(aa);
			}
		}

		public override void OnTransferStart(int aa)
		{
			if (base.Logger != null)
			{
				base.Logger.BY(aa);
			}
		}

		// The same two events under the names of the writer interfaces (IRowWriter2, IBulkWriter) that MessageSender implements.
		public void RemoveColumn(int aa) { OnFinished(aa); }

		public void ClearRow(int aa) { OnTransferStart(aa); }

		public override void OnTransfer(int aa, long ac, int ad, byte[] ae)
		{
			if (base.Logger != null)
			{
				base.Logger.W(aa, ac, ad, ae);
			}
		}

		/// <summary>
		/// The base handler runs first. The text from "Negotiated SSL parameters" onward is copied
		/// into the .log file only when the status category is on and the object returned by
		/// NetworkHelper.CreateWorkerThread is masterThread.
		/// </summary>
		public override void OnMessage(string aa)
		{
			base.OnMessage(aa);

			if (masterThread != null && (object)NetworkHelper.CreateWorkerThread() == (object)masterThread && (ShouldLog(LogStatus) && aa.Contains("Negotiated SSL parameters")))
			{
				int ac = aa.IndexOf("Negotiated SSL parameters");
				aa = EncodingHelper.SubstringFrom(aa, ac);
				Logger2.WriteText(".log", SessionBase.NewLine + aa + SessionBase.NewLine);
			}
		}

		public void WriteFlags(string aa, string ac, bool ad, bool ae, bool af)
		{
		}

		public void ReportMessage(string aa, string ac, string ad)
		{
		}

		public void ReportProgress(string aa, string ac)
		{
		}

		/// <summary>
		/// Every chunk is collected before the base handler sees it, with a line end added when ac
		/// is true. SavePayloadFile later writes the buffer as the synchronous status content.
		/// </summary>
		public override void OnDataReceived(byte[] aa, bool ac)
		{
			if (this.RequestBuffer != null)
			{
				this.RequestBuffer.Append(aa);

				if (ac)
				{
					this.RequestBuffer.Append(this.GetLineEnd());
				}
			}

			base.OnDataReceived(aa, ac);
		}

		/// <summary>
		/// Collects blocks only when ResponseBuffer exists, that is during an InSitu test.
		/// </summary>
		public override void OnBlockReceived(int aa, byte[] ac)
		{
			if (ResponseBuffer != null)
			{
				ResponseBuffer.Append(ac);
			}

			base.OnBlockReceived(aa, ac);
		}

		/// <summary>
		/// Case-insensitive lookup that returns the index shared by customHeaderNames and
		/// requestState.Context, or -1.
		/// </summary>
		public int FindCustomHeaderIndex(string aa)
		{
			for (int ac = 0; ac < customHeaderNames.GetCount(); ac++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(aa, (String)customHeaderNames.GetAt(ac)))
				{
					return ac;
				}
			}

			return -1;
		}

		private bool IsReservedHeader(string aa)
		{
			for (int ac = 0; ac < reservedHeaders.Length; ac++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(aa, reservedHeaders[ac]))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// aa is our own profile (requestState.Target) and ac the partner's (base.EndpointUrl); it
		/// returns unless both are set. Steps then run in order: IDs, client SSL certificate, log
		/// directory, MDN address and options, encryption, receipt signer, signing, partner SSL
		/// certificate, compression, URL and async folder. An error 618 partway leaves the earlier
		/// steps applied.
		/// </summary>
		private void ApplyProfiles()
		{
			ConnectionBase2 aa = new ProfileManager(null, this);
			ConnectionBase2 ac = new ProfileManager(null, this);

			if (requestState.Target == "" || base.EndpointUrl == "")
			{
				return;
			}

			((ProfileManager)aa).ImportAggregateProfile(requestState.Target);
			((ProfileManager)ac).ImportAggregateProfile(base.EndpointUrl);

			if (((ProfileManager)aa).GetOrganization() != null)
			{
				SetAs2From(((ProfileManager)aa).GetOrganization());
			}

			if (((ProfileManager)ac).GetOrganization() != null)
			{
				SetAs2To(((ProfileManager)ac).GetOrganization());
			}

			// A client SSL certificate without a password is rejected before it is set.
			if (((ProfileManager)aa).GetSslCert() != null)
			{
				if (((ProfileManager)aa).GetSslCertPassword() == null)
				{
					string ad = "SSL cert specified, but SSL cert password omitted.";
					throw new ConnectionException(618, ad);
				}

				SetSslClientCertificate(((ProfileManager)aa).GetSslCert());
			}

			// Logs go to a "Sent" folder under the partner's log directory. Failure to create it
			// is ignored and leaves MessageFilePath unchanged.
			if (((ProfileManager)ac).GetLogsDir() != null)
			{
				try
				{
					FileWrapper ad = new FileWrapper(((ProfileManager)ac).GetLogsDir(), "Sent");

					if (!ad.Exists())
					{
						ad.TryCreateDirectory();
					}

					if (ad.Exists() && ad.IsDirectory())
					{
						SetMessageFilePath(ad.GetPath());
					}
				}
				catch (Exception)
				{
				}
			}

			// With no e-mail in our profile a placeholder address is used, because a nonempty
			// MdnReplyTo is what requests an MDN.
			if (((ProfileManager)ac).GetRequestMdn())
			{
				if (((ProfileManager)aa).GetEmail() != null && ((ProfileManager)aa).GetEmail() != "")
				{
					SetMdnTo(((ProfileManager)aa).GetEmail());
				}
				else
				{
					SetMdnTo("request-mdn@none.org");
				}
			}

			// Also applies when MdnReplyTo was set by the caller. An unsigned MDN request empties
			// MdnOptions, and an asynchronous one needs our async URL or throws 618.
			if (MdnReplyTo != "")
			{
				if (!((ProfileManager)ac).GetRequestMdnSigned())
				{
					MdnOptions = "";
				}

				if (!((ProfileManager)ac).GetRequestMdnSynchronous())
				{
					if (((ProfileManager)aa).GetAsyncMdnUrl() == null)
					{
						string ad = "Async MDN requested, but url for Async MDN not specified.";
						throw new ConnectionException(618, ad);
					}

					SetReceiptDeliveryOption(((ProfileManager)aa).GetAsyncMdnUrl());
				}
			}

			// A partner encryption certificate replaces the whole recipient list, so only that one
			// certificate is used for encryption.
			object af = ((ProfileManager)ac).GetEncryptionCert();

			if (af is CertificateRecord)
			{
				MessageBuilder.GetRecipients().Clear();
				MessageBuilder.GetRecipients().Add((CertificateRecord)af);
			}

			// The algorithm name is what switches encryption on, so "3DES" is set only when an
			// encryption certificate exists.
			if (!((ProfileManager)ac).GetOptionEncrypt())
			{
				SetPayload("");
			}
			else
			{
				if (af == null)
				{
					string ad = "Encryption preferred, but partner's encryption cert not specified.";
					throw new ConnectionException(618, ad);
				}

				SetPayload("3DES");
			}

			// The partner's signing certificate verifies signed MDNs; its encryption certificate
			// is the fallback.
			if (((ProfileManager)ac).GetRequestMdnSigned())
			{
				object ae = ((ProfileManager)ac).GetSigningCert();

				if (ae is CertificateRecord)
				{
					SetReceiptSigner((CertificateRecord)ae);
				}
				else if (af is CertificateRecord)
				{
					SetReceiptSigner((CertificateRecord)af);
				}
				else
				{
					string ad = "Requesting signed MDN, but partner's signing cert unknown.";
					throw new ConnectionException(618, ad);
				}
			}

			// Our signing certificate is preferred; our encryption certificate is the fallback.
			// SetSigningCert still requires a private key.
			if (((ProfileManager)ac).GetOptionSign())
			{
				object ad = ((ProfileManager)aa).GetSigningCert();
				object ae = ((ProfileManager)aa).GetEncryptionCert();

				if (ad is CertificateRecord)
				{
					SetSigningCert((CertificateRecord)ad);
				}
				else if (ae is CertificateRecord)
				{
					SetSigningCert((CertificateRecord)ae);
				}
				else
				{
					string ct = "Preference to sign outgoing data, but neither signing nor encryption cert" + "(is also used for signing if a separate signing cert is not configured) is specified.";
					throw new ConnectionException(618, ct);
				}
			}

			if (((ProfileManager)ac).GetSslCert() != null)
			{
				SetPartnerCert((ac as ProfileManager).GetSslCert());
			}

			if ((ac as ProfileManager).GetOptionCompress())
			{
				SetCompressionFormat(1);
			}

			if ((ac as ProfileManager).GetUrl() != null)
			{
				SetTargetUrl(((ProfileManager)ac).GetUrl());
			}

			if ((ac as ProfileManager).GetPendingInfoFile() != null)
			{
				SetAsyncInfoDir((ac as ProfileManager).GetPendingInfoFile());
			}
		}

		private void ApplyStandardHeaders()
		{
			int aa;

			if ((aa = FindCustomHeaderIndex("Accept")) != -1)
			{
				SetRequestAccept((string)requestState.Context.GetAt(aa));
			}

			if ((aa = FindCustomHeaderIndex("From")) != -1)
			{
				SetFrom((string)requestState.Context.GetAt(aa));
			}

			if ((aa = FindCustomHeaderIndex("Referer")) != -1)
			{
				SetRequestReferer((string)requestState.Context.GetAt(aa));
			}

			if ((aa = FindCustomHeaderIndex("Pragma")) != -1)
			{
				SetPragma((string)requestState.Context.GetAt(aa));
			}
		}

		/// <summary>
		/// Builds the AS2 headers in a fixed order: To, From, Version, Features, Date, Subject and
		/// Message-Id in angle brackets. Then come the MDN request headers and the custom headers
		/// that are not reserved. The value comes from Context at the same index as the name.
		/// </summary>
		public string BuildMessageHeaders()
		{
			string aa = "";

			if (ToHeaderName != "")
			{
				aa = aa + SmimeMessage.FormatError(ToHeaderName, QuoteIfNeeded(As2To));
				aa = aa + SmimeMessage.FormatError(FromHeaderName, QuoteIfNeeded(As2From));
				aa = aa + SmimeMessage.FormatError(VersionHeaderName, As2Version);
				aa = aa + SmimeMessage.FormatError(FeaturesHeaderName, FeaturesValue);

				// A custom Date header replaces the generated HTTP date.
				int ac = FindCustomHeaderIndex("Date");

				if (ac == -1)
				{
					aa = aa + SmimeMessage.FormatError("Date", GetHttpDate());
				}
				else
				{
					aa = aa + SmimeMessage.FormatError("Date", (string)requestState.Context.GetAt(ac));
				}

				aa = aa + SmimeMessage.FormatError("Subject", Subject);
				aa = aa + SmimeMessage.FormatError("Message-Id", "<" + MessageId + ">");
			}

			// Disposition-Notification-To is appended even when empty; the options and delivery
			// option follow only when an MDN address is set.
			aa = aa + SmimeMessage.FormatError("Disposition-Notification-To", MdnReplyTo);

			if (MdnReplyTo != "")
			{
				aa = aa + SmimeMessage.FormatError("Disposition-Notification-Options", MdnOptions);
				aa = aa + SmimeMessage.FormatError("Receipt-delivery-option", ReceiptDeliveryOption);
			}

			for (int ad = 0; ad < customHeaderNames.GetCount(); ad++)
			{
				if (IsReservedHeader((string)customHeaderNames.GetAt(ad)))
				{
					continue;
				}

				aa = aa + SmimeMessage.FormatError((string)customHeaderNames.GetAt(ad), (string)requestState.Context.GetAt(ad));
			}

			return aa;
		}

		/// <summary>
		/// When no algorithm was chosen, it is taken from MdnOptions with sha1 as the default, then
		/// lowercased so SelectMicKind matches it.
		/// </summary>
		private void ResolveMicAlgorithmDefault()
		{
			if (MicAlgorithm == "")
			{
				MicAlgorithm = ResolveMicAlgorithm(MdnOptions, "sha1");
			}

			MicAlgorithm = MicAlgorithm.ToLower();
		}

		/// <summary>
		/// Finds the earliest position of each known name, with and without a dash, and returns the
		/// name that appears first. For "sha-256, sha1" it returns "sha-256". A null or empty
		/// string, or one with no known name, returns ac.
		/// </summary>
		public static string ResolveMicAlgorithm(string aa, string ac)
		{
			if (aa == null || aa.Length <= 0)
			{
				return ac;
			}

			aa = aa.ToLower();
			int ad = aa.IndexOf("sha1");

			if (ad < 0)
			{
				ad = aa.IndexOf("sha-1");
			}

			int ae = aa.IndexOf("md5");
			int af = aa.IndexOf("sha-256");

			if (af == -1)
			{
				af = aa.IndexOf("sha256");
			}

			int ag = aa.IndexOf("sha-384");

			if (ag == -1)
			{
				ag = aa.IndexOf("sha384");
			}

			int ah = aa.IndexOf("sha-512");

			if (ah == -1)
			{
				ah = aa.IndexOf("sha512");
			}

			int ai = aa.IndexOf("sha-224");

			if (ai == -1)
			{
				ai = aa.IndexOf("sha224");
			}

			int aj = ad;

			if (aj == -1)
			{
				aj = int.MaxValue;
			}

			if (ae != -1)
			{
				aj = Math.Min(aj, ae);
			}

			if (af != -1)
			{
				aj = Math.Min(aj, af);
			}

			if (ag != -1)
			{
				aj = Math.Min(aj, ag);
			}

			if (ah != -1)
			{
				aj = Math.Min(aj, ah);
			}

			if (ai != -1)
			{
				aj = Math.Min(aj, ai);
			}

			if (aj == -1)
			{
				return ac;
			}

			if (aj == ad)
			{
				return "sha1";
			}

			if (aj == ae)
			{
				return "md5";
			}

			if (aj == af)
			{
				return "sha-256";
			}

			if (aj == ag)
			{
				return "sha-384";
			}

			if (aj == ah)
			{
				return "sha-512";
			}

			if (aj == ai)
			{
				return "sha-224";
			}

			return ac;
		}

		/// <summary>
		/// base.Attempts stays 0 unless we sign or request a signed MDN. The codes set here must
		/// match those in ParseMic, GetOriginalMic and CheckDisposition.
		/// </summary>
		private void SelectMicKind()
		{
			base.Attempts = 0;

			if (!(GetSigningCert() == null && (MdnReplyTo == "" || MdnOptions == "")))
			{
				string aa = MicAlgorithm.ToLower();

				if (aa == "sha1")
				{
					base.Attempts = 1;
				}
				else if (aa == "md5")
				{
					base.Attempts = 2;
				}
				else if (aa == "sha-256")
				{
					base.Attempts = 4;
				}
				else if (aa == "sha-384")
				{
					base.Attempts = 5;
				}
				else if (aa == "sha-512")
				{
					base.Attempts = 6;
				}
				else if (aa.Equals("sha-224"))
				{
					base.Attempts = 3;
				}
			}
		}

		/// <summary>
		/// One log line with a formatted date and the Unix time in milliseconds in brackets.
		/// </summary>
		internal static string BuildTimestampLine()
		{
			string aa = "" + "---TIMESTAMP " + DateTimeHelper.FormatDate("") + " [" + UtilityHelpers.CurrentUnixMillis() + "]---" + "\r\n";
			return aa;
		}

		/// <summary>
		/// The "r" format gives the RFC 1123 form used in HTTP Date headers, in invariant culture.
		/// </summary>
		internal static string GetHttpDate()
		{
			string aa = OpmlReader.GetTimestamp(415, 408).ToString("r", CultureInfo.InvariantCulture);
			return aa;
		}

		/// <summary>
		/// aa asks for the MIC check and ac for the message ID check. Failure dispositions are
		/// checked first, then a missing "processed", then MIC, then ID, then warnings. The first
		/// problem found throws, and the raw Disposition value is stored in ReceivedMdn beforehand.
		/// </summary>
		private void CheckDisposition(bool aa, bool ac)
		{
			ElementList ad = new ElementList();
			MessageParser2.ParseLines(ad, ReceivedMdn.GetNotification());
			string ae = SmimeMessage.FindHeaderValue(ad, "Disposition");
			ReceivedMdn.SetSourceName(ae);
			string af = ae.ToLower();

			// "failed/" is 7 characters, so the text after it starts with the modifier. For
			// example "...; failed/Failure: unsupported format" gives 600, and any other modifier
			// gives 602.
			int ag = af.IndexOf("failed/");

			if (ag != -1)
			{
				string ah = EncodingHelper.SubstringFrom(ae, ag + 7);

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Failure: unsupported format"))
				{
					throw new ConnectionException(600, "MDN Error: Unsupported signing protocol");
				}

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Failure: unsupported MIC-algorithms"))
				{
					throw new ConnectionException(601, "MDN Error: Unsupported MIC algorithms");
				}

				throw new ConnectionException(602, "MDN Error: " + ah);
			}

			// Adding 10 skips "processed/". For example "...; processed/Error: decryption-failed"
			// leaves "Error: decryption-failed" and throws 611; unknown errors give 615.
			int ai = af.IndexOf("processed/error");

			if (ai != -1)
			{
				string ah = EncodingHelper.SubstringFrom(ae, ai + 10);

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Error: decryption-failed"))
				{
					throw new ConnectionException(611, "MDN Error: Decryption failed.");
				}

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Error: authentication-failed"))
				{
					throw new ConnectionException(612, "MDN Error: Authentication failed.");
				}

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Error: integrity-check-failed"))
				{
					throw new ConnectionException(613, "MDN Error: Could not verify content integrity.");
				}

				if (EncodingHelper.EqualsIgnoreCaseText(ah, "Error: unexpected-processing-error"))
				{
					throw new ConnectionException(614, "MDN Error: Unexpected processing error.");
				}

				throw new ConnectionException(615, "MDN Error: " + ah);
			}

			int aj = af.IndexOf("processed/failure");

			if (aj != -1)
			{
				string ah = EncodingHelper.SubstringFrom(ae, aj + 10);
				throw new ConnectionException(602, "MDN Error: " + ah);
			}

			// Any disposition without "processed" cannot be read and is rejected with 611.
			int al = af.IndexOf("processed");

			if (al == -1)
			{
				throw new ConnectionException(611, "Unable to parse MDN. Disposition: " + ae);
			}

			if (aa)
			{
				string an = SmimeMessage.FindHeaderValue(ad, "Received-Content-MIC");

				if (an == "")
				{
					string ao = "A Message Integrity Check was requested, but not provided in the MDN.";
					throw new ConnectionException(521, ao);
				}

				// The header is split at its first comma. For example "abc=, sha1" gives MIC
				// "abc=" and algorithm "sha1".
				int ap = an.IndexOf(',');

				if (ap == -1)
				{
					throw new ConnectionException(523, "Unable to parse Message Integrity Check.");
				}

				string aq = EncodingHelper.SubstringFrom(an, ap + 1).Trim();
				aq = aq.ToLower();
				string @as = EncodingHelper.Substring(an, 0, ap).Trim();
				string at = "<not calculated for this algorithm>";

				// The returned algorithm must match the one recorded in base.Attempts for our MIC,
				// or 524 is thrown before any values are compared.
				if (EncodingHelper.EqualsIgnoreCaseText(aq, "sha1") || EncodingHelper.EqualsIgnoreCaseText(aq, "sha-1"))
				{
					if (ExpectedMic == null || base.Attempts != 1)
					{
						string ao = "Unexpected SHA1 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(aq, "md5"))
				{
					if (ExpectedMic == null || base.Attempts != 2)
					{
						string ao = "Unexpected MD5 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(aq, "sha-256") || EncodingHelper.EqualsIgnoreCaseText(aq, "sha256"))
				{
					if (ExpectedMic == null || base.Attempts != 4)
					{
						string ao = "Unexpected SHA-256 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(aq, "sha-384") || EncodingHelper.EqualsIgnoreCaseText(aq, "sha384"))
				{
					if (ExpectedMic == null || base.Attempts != 5)
					{
						string ao = "Unexpected SHA-384 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(aq, "sha-512") || EncodingHelper.EqualsIgnoreCaseText(aq, "sha512"))
				{
					if (ExpectedMic == null || base.Attempts != 6)
					{
						string ao = "Unexpected SHA-512 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(aq, "sha-224") || EncodingHelper.EqualsIgnoreCaseText(aq, "sha224"))
				{
					if (ExpectedMic == null || base.Attempts != 3)
					{
						string ao = "Unexpected SHA-224 hashing algorithm used. (Check MDNOptions.)";
						throw new ConnectionException(524, ao);
					}

					at = EncodingHelper.DecodeBytesToText(ExpectedMic);
				}
				else
				{
					string ao = "Unsupported " + aq + " hashing algorithm used.";
					throw new ConnectionException(524, ao);
				}

				// The values are compared as exact text, so a difference in padding or case gives
				// 522.
				if (at != @as)
				{
					string ao = "The Message Integrity Check returned by the server is incorrect. Expected: " + at + "; Received : " + @as;
					throw new ConnectionException(522, ao);
				}
			}

			// Angle brackets are removed from both ends before the value is compared with
			// MessageId.
			if (ac)
			{
				string au = SmimeMessage.FindHeaderValue(ad, "Original-Message-ID");

				if (au.StartsWith("<"))
				{
					au = EncodingHelper.SubstringFrom(au, 1);
				}

				if (au.EndsWith(">"))
				{
					au = EncodingHelper.Substring(au, 0, au.Length - 1);
				}

				if (au != MessageId)
				{
					string ao = "The Message ID returned by the server does not match. Expected: " + MessageId + "; Received: " + au;
					throw new ConnectionException(522, ao);
				}
			}

			// duplicate-document passes; the authentication-failed warning gives 621, and other
			// warnings give 622.
			if (!allowMdnWarnings)
			{
				int av = af.IndexOf("processed/warning");

				if (av != -1)
				{
					string ah = EncodingHelper.SubstringFrom(ae, av + 10);

					if (!EncodingHelper.EqualsIgnoreCaseText(ah, "Warning: duplicate-document"))
					{
						if (EncodingHelper.EqualsIgnoreCaseText(ah, "Warning: authentication-failed, processing continued"))
						{
							string ao = "MDN Warning: Authentication failed, processing continued by receiver.";
							throw new ConnectionException(621, ao);
						}

						throw new ConnectionException(622, "MDN Warning: " + ah);
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole file, splits it at the first blank line into header text and body bytes,
		/// and hands both to ProcessMdn. Read errors become CodeReadError.
		/// </summary>
		private void LoadMdnFile(string aa)
		{
			StreamWrapper ac = null;
			ByteBuffer5 ad = new ByteBuffer5();

			try
			{
				ac = new FileReadStream(aa);
				byte[] ae = new byte[4096];

				for (int af = ac.Read(ae); af > 0; af = ac.Read(ae))
				{
					ad.AppendRange(ae, 0, af);
				}
			}
			catch (ConnectionException ag)
			{
				throw ag;
			}
			catch (Exception ah)
			{
				throw new ConnectionException(SessionBase.CodeReadError, "Failed to process MDN file (" + ConnectionException.GetExceptionText(ah) + ").");
			}
			finally
			{
				if (ac != null)
				{
					try
					{
						ac.Flush();
						ac = null;
					}
					catch (Exception)
					{
					}
				}
			}

			int ai = ad.FindInContent(SessionBase.crLfBytesFull);

			// The separator must come after at least one byte; a file that starts with it, or has
			// none, is rejected.
			if (ai > 0)
			{
				string aj = EncodingHelper.DecodePlatformText(ad.GetRange(0, ai));
				byte[] al = ad.GetFrom(ai + SessionBase.crLfBytesFull.Length);
				ProcessMdn(new MdnReport(aj, al));
			}
			else
			{
				throw new ConnectionException(SessionBase.CodeReadError, "Can not find headers separator(CRLFCRLF) of MDN file.");
			}
		}

		/// <summary>
		/// The synchronous path, used after a post, with the MIC check allowed.
		/// </summary>
		private void VerifyReceivedMdn(bool aa)
		{
			VerifyMdn(aa, false);
		}

		/// <summary>
		/// aa marks an asynchronous receipt and ac skips the MIC check. Every problem is held in ad
		/// until the InSitu files are written and verifyingAsync is reset, and is thrown only after
		/// that.
		/// </summary>
		private void VerifyMdn(bool aa, bool ac)
		{
			Exception ad = null;
			verifyingAsync = aa;

			if (ShouldLog(LogMdn))
			{
				Logger2.WriteText(".log", BuildTimestampLine());
				Logger2.WriteText(".mdn", ReceivedMdn.GetContent() + SessionBase.NewLine);
				Logger2.WriteBytes(".mdn", ReceivedMdn.GetBytes());
			}

			// An MDN is expected when verifying asynchronously, or when one was requested in the
			// HTTP reply (address set, no delivery option).
			bool ae = aa || MdnReplyTo != "" && ReceiptDeliveryOption == "";
			bool af = ae && !(MdnOptions.ToLower().IndexOf("signed-receipt-protocol") == -1);
			// The MIC is checked only for a signed MDN that was asked to be signed and whose
			// options name a MIC algorithm.
			bool ag = !ac && (ReceivedMdn.IsSigned() && af != false && !(MdnOptions.ToLower().IndexOf("signed-receipt-micalg") == -1));

			if (ReceivedMdn.IsSigned())
			{
				string ah = ReceivedMdn.GetProtocol();

				if (!EncodingHelper.EqualsIgnoreCaseText(ah, "application/pkcs7-signature") && !EncodingHelper.EqualsIgnoreCaseText(ah, "application/x-pkcs7-signature"))
				{
					string ai = "The receipt is signed with an unsupported signature format: " + ReceivedMdn.GetProtocol();
					throw new ConnectionException(502, ai);
				}

				try
				{
					SmimeReader aj = new SmimeReader((IFileErrorSink)this, ((SessionBase)this).syncObject, new MemoryBufferStream(), true);
					aj.SetMasterThread(IsMasterThread());

					ElementList al = new ElementList();

					// The MDN is verified against the configured receipt signers. With none, the
					// first encryption recipient is used.
					if (this.ReceiptSigner != null || requestState.Session != null)
					{
						if (this.ReceiptSigner != null)
						{
							al.Add(this.ReceiptSigner);
						}

						if (requestState.Session != null)
						{
							al.Add(requestState.Session);
						}
					}
					else if (MessageBuilder.GetRecipients().GetCount() > 0)
					{
						al.Add(MessageBuilder.GetRecipients().GetItem(0));
					}

					aj.SetRecipients(al);
					aj.ProcessHeaders(ReceivedMdn.GetContent(), new ByteArrayStream(ReceivedMdn.GetBytes()));

					// With no certificate to check against and AcceptAnySignerCert off, a valid
					// signature still fails with 532. Otherwise ReceiptSigner is replaced by the
					// certificate found in the MDN.
					if (al.GetCount() == 0 && !UseSsl)
					{
						string ai = "Signature could be verified using the certificate included in the response, but authenticity could not be established.";
						ad = new ConnectionException(532, ai);
					}
					else
					{
						ReceiptSigner = aj.GetSignerCert();
					}
				}
				catch (ConnectionException an)
				{
					string ai = "The receipt signature could not be verified: " + an.Describe();
					ad = new ConnectionException(an, 532, ai);
				}
			}
			else if (af)
			{
				string ai = "The receipt was unsigned, and a signed receipt was expected.";
				ad = new ConnectionException(531, ai);
			}

			// The disposition is checked only when the signature step found no problem, and only
			// if an MDN was requested or the receipt is asynchronous.
			if (ad == null)
			{
				if (ReceivedMdn.GetNotification().Length > 0)
				{
					if (!(MdnReplyTo == "" && !aa))
					{
						try
						{
							CheckDisposition(ag, true);
						}
						catch (ConnectionException ao)
						{
							ad = ao;
						}
					}
				}
				else if (ae)
				{
					string ap = "An MDN was expected in the HTTP reply, but was not returned.";
					ad = new ConnectionException(533, ap);
				}
			}

			DebugInfo = DebugInfo + "[AS2Sender] Doing InSitu? " + (InSituTest != null) + SessionBase.NewLine;

			string aq = ad == null ? "" : ((ConnectionException)ad).Describe();

			// Response-side status files are written when an MDN was expected; the root file is
			// added below when this is the final receipt.
			if (InSituTest != null && ae)
			{
				SavePayloadFile(aq, InSituTest.RightTree.o, true);
				SavePayloadFile(aq, (SegmentBase)InSituTest.RightTree.H, true);

				if (InSituTest.RightTree.b != null)
				{
					SavePayloadFile(aq, InSituTest.RightTree.b, false);
				}
			}

			// The root status file closes the test when the receipt is asynchronous, none is
			// pending, or no MDN options are set.
			if (InSituTest != null && (aa || ReceiptDeliveryOption == "" || MdnOptions.Equals("")))
			{
				SavePayloadFile(aq, InSituTest.Root, false);
				DebugInfo = DebugInfo + "[AS2Sender, InSitu] Results of moving file: " + InSituInfo.CollectFileErrors(InSituTest);
			}

			verifyingAsync = false;

			if (ad != null)
			{
				throw (ConnectionException)ad;
			}
		}

		public void SetCustomHeader(string aa, string ac)
		{
			int ad = customHeaderNames.IndexOf(aa);

			// New names are appended together with their value, so both lists keep the same
			// indexes.
			if (ad == -1)
			{
				customHeaderNames.Add(aa);
				requestState.Context.Add(ac);
			}
			else
			{
				requestState.Context.InsertBefore(ac, ad);
			}
		}

		#endregion

		#region | Public Methods |

		/// <summary>
		/// Verifies an MDN loaded earlier by ProcessMdn, LoadMdnFile or ReadSamplePayload. When
		/// AsyncInfoDir is set, the MIC, MDN options and custom data saved at send time are read
		/// back first from the file named like EncodedMessageId.
		/// </summary>
		public void VerifyAsyncReceipt()
		{
			if (ReceivedMdn == null)
			{
				throw new ConnectionException(533, "No MDN was specified.");
			}

			// Any failure here, including a missing file, is rethrown as 614.
			if (AsyncInfoDir != "")
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();

					if (hashLogNames)
					{
						EncodedMessageId = ComputeHashId(EncodedMessageId);
					}

					FileWrapper aa = new FileWrapper(AsyncInfoDir, EncodedMessageId);

					if (aa.Exists())
					{
						XmlParser ac = new XmlParser(null, this);
						ac.SetBuildDom(true);
						ac.ReadFile(aa.GetPath());

						if (ac.TryParseXPath("/AsyncMDNVerificationData/CustomData"))
						{
							requestState.Source = ac.GetNodeTextCache() as string;
						}

						ac.ValidateXPath("/AsyncMDNVerificationData/OriginalContentMIC");
						object ad = ac.GetNodeTextCache();

						if (ad != null)
						{
							ParseMic((String)ad);
						}

						ac.ValidateXPath("/AsyncMDNVerificationData/OriginalMDNOptions");
						object ae = ac.GetNodeTextCache();

						if (ae != null)
						{
							SetMdnOptions((String)ae);
						}
					}
					else
					{
						string af = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new ConnectionException(615, af);
					}
				}
				catch (Exception ag)
				{
					throw new ConnectionException(614, ConnectionException.GetExceptionText(ag));
				}
			}

			DebugInfo = DebugInfo + "[AS2Sender] VerifyReceipt called.\r\n";
			DebugInfo = DebugInfo + "[AS2Sender] AS2From: " + As2From + SessionBase.NewLine;
			DebugInfo = DebugInfo + "[AS2Sender] AS2To: " + As2To + SessionBase.NewLine;

			if (InSituTest != null)
			{
				DebugInfo = DebugInfo + "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugInfo = DebugInfo + "[AS2Sender] There is not a current InSitu test.\r\n";
			}

			if (MessageFilePath != "" && !Logger2.IsPathSet())
			{
				Logger2.OpenLogFile(this);
			}

			if (ShouldLog(LogStatus))
			{
				Logger2.WriteText(".log", "MDN verification requested.\r\n");
				Logger2.WriteText(".log", "Original message Id: " + ReceivedMdn.GetOriginalMessageId() + SessionBase.NewLine);

				if (GetOriginalMic() != null && GetOriginalMic() != "")
				{
					Logger2.WriteText(".log", "Original message MIC: " + GetOriginalMic() + SessionBase.NewLine);
				}

				Logger2.WriteText(".log", "MDN Options: " + MdnOptions + SessionBase.NewLine);
			}

			// Failures are logged. Only a ConnectionException is rethrown; any other exception
			// ends here after logging.
			try
			{
				VerifyReceivedMdn(true);

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", "The receipt was successfully verified.");
				}
			}
			catch (Exception ac)
			{
				if (ShouldLog(LogErrors))
				{
					Logger2.WriteText(".err", "FAILURE: " + ConnectionException.GetExceptionText(ac));
				}

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", "FAILURE: " + ConnectionException.GetExceptionText(ac));
				}

				if (ac is ConnectionException)
				{
					throw (ConnectionException)ac;
				}
			}
		}

		/// <summary>
		/// Port 1 makes BuildRequestStream build a CEM request instead of the document. Every entry
		/// must carry a certificate, and the finally block restores normal mode even on failure.
		/// </summary>
		public void SendCemRequest(string aa)
		{
			base.Port = 1;

			try
			{
				cemMessage.SetReceiverId(aa);
				ElementList ac = cemMessage.GetCertificates();

				for (int ad = 0; ad < ac.GetCount(); ad++)
				{
					CertificateRequest ae = (CertificateRequest)ac.GetItem(ad);

					if (!ae.HasCertificate())
					{
						throw new ConnectionException(0, "Missing certificate information for the CEMDetail object at index " + ad + ".");
					}
				}

				StreamWrapper af = GetRequestStream();
				SendRequest(af);
			}
			finally
			{
				base.Port = 0;
			}
		}

		/// <summary>
		/// A CEM response needs the request ID it answers, and each entry must be complete before
		/// Port 2 is used for the build.
		/// </summary>
		public void SendCemResponse(string aa)
		{
			if (EncodingHelper.IsNullOrEmpty(aa))
			{
				throw new ConnectionException(619, "Invalid request id.");
			}

			base.Port = 2;

			try
			{
				cemMessage.SetReceiverId(aa);
				ElementList ac = cemMessage.GetCertificates();

				for (int ad = 0; ad < ac.GetCount(); ad++)
				{
					CertificateRequest ae = (CertificateRequest)ac.GetItem(ad);

					if (!ae.IsComplete3())
					{
						throw new ConnectionException(0, "Missing certificate information for the CEMDetail object at index " + ad + ".");
					}
				}

				StreamWrapper af = GetRequestStream();
				SendRequest(af);
			}
			finally
			{
				base.Port = 0;
			}
		}

		/// <summary>
		/// Loads and verifies like VerifyAsyncReceipt but skips the MIC comparison. It then returns
		/// the MIC text before the comma of Received-Content-MIC, read from the response header
		/// list.
		/// </summary>
		internal string GetVerifiedMic()
		{
			if (ReceivedMdn == null)
			{
				throw new ConnectionException(533, "No MDN was specified.");
			}

			if (AsyncInfoDir != "")
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();

					if (hashLogNames)
					{
						EncodedMessageId = ComputeHashId(EncodedMessageId);
					}

					FileWrapper aa = new FileWrapper(AsyncInfoDir, EncodedMessageId);

					if (aa.Exists())
					{
						XmlParser ac = new XmlParser(null, this);
						ac.SetBuildDom(true);
						ac.ReadFile(aa.GetPath());

						if (ac.TryParseXPath("/AsyncMDNVerificationData/CustomData"))
						{
							requestState.Source = ac.GetNodeTextCache() as string;
						}

						ac.ValidateXPath("/AsyncMDNVerificationData/OriginalContentMIC");
						object ad = ac.GetNodeTextCache();

						if (ad != null)
						{
							ParseMic((String)ad);
						}

						ac.ValidateXPath("/AsyncMDNVerificationData/OriginalMDNOptions");
						object ae = ac.GetNodeTextCache();

						if (ae != null)
						{
							SetMdnOptions((String)ae);
						}
					}
					else
					{
						string af = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new ConnectionException(615, af);
					}
				}
				catch (Exception ag)
				{
					throw new ConnectionException(614, ConnectionException.GetExceptionText(ag));
				}
			}

			DebugInfo = DebugInfo + "[AS2Sender] VerifyReceipt called.\r\n";
			DebugInfo = DebugInfo + "[AS2Sender] AS2From: " + As2From + SessionBase.NewLine;
			DebugInfo = DebugInfo + "[AS2Sender] AS2To: " + As2To + SessionBase.NewLine;

			if (InSituTest != null)
			{
				DebugInfo = DebugInfo + "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugInfo = DebugInfo + "[AS2Sender] There is not a current InSitu test.\r\n";
			}

			if (MessageFilePath != "" && !Logger2.IsPathSet())
			{
				Logger2.OpenLogFile(this);
			}

			if (ShouldLog(LogStatus))
			{
				Logger2.WriteText(".log", "MDN verification requested.\r\n");
				Logger2.WriteText(".log", "Original message Id: " + ReceivedMdn.GetOriginalMessageId() + SessionBase.NewLine);

				if (GetOriginalMic() != null && GetOriginalMic() != "")
				{
					Logger2.WriteText(".log", "Original message MIC: " + GetOriginalMic() + SessionBase.NewLine);
				}

				Logger2.WriteText(".log", "MDN Options: " + MdnOptions + SessionBase.NewLine);
			}

			try
			{
				VerifyMdn(true, true);

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", "The receipt was successfully verified.");
				}
			}
			catch (Exception ag)
			{
				if (ShouldLog(LogErrors))
				{
					Logger2.WriteText(".err", "FAILURE: " + ConnectionException.GetExceptionText(ag));
				}

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", "FAILURE: " + ConnectionException.GetExceptionText(ag));
				}

				if (ag is ConnectionException)
				{
					throw (ConnectionException)ag;
				}
			}

			// This reads the response headers rather than the MDN notification. For example "abc=,
			// sha-256" returns "abc="; a missing header gives 521 and a value without a comma
			// gives 523.
			string ah = SmimeMessage.FindHeaderValue(ResponseHeaderList, "Received-Content-MIC");

			if (ah == "")
			{
				string ai = "A Message Integrity Check was requested, but not provided in the MDN.";
				throw new ConnectionException(521, ai);
			}

			int aj = ah.IndexOf(',');

			if (aj == -1)
			{
				throw new ConnectionException(523, "Unable to parse Message Integrity Check.");
			}

			string an = EncodingHelper.Substring(ah, 0, aj).Trim();
			return an;
		}

		/// <summary>
		/// As2To is passed first because ProcessMdn has already swapped the partner IDs.
		/// </summary>
		protected internal virtual OutputSettings FindInSituTest()
		{
			object aa = LoadInSituTest(As2To, As2From);
			return aa as OutputSettings;
		}

		internal OutputSettings LoadInSituTest(string aa, string ac)
		{
			object ad = As2Receiver.FindInSituFile(aa, ac, false, InSituInfo, ref this.DebugInfo);
			return (OutputSettings)ad;
		}

		/// <summary>
		/// Prepares an InSituTest from the configured directories and looks up a matching test.
		/// When the test names a label, ReceiptSigner is loaded from that file in the request
		/// directory.
		/// </summary>
		private void StartInSitu()
		{
			this.InSituInfo = new InSituTest();
			this.InSituInfo.SetSourcePath(this.InSituDataDir);
			this.InSituInfo.SetTestDirectory(this.InSituRequestDir);
			this.InSituInfo.SetPayloadDirectory(this.InSituPayloadDir);
			this.InSituInfo.SetOutputDirectory(this.InSituStatusDir);
			this.InSituInfo.SetResultDirectory(this.InSituArchiveDir);
			this.InSituInfo.SetSubjectName(this.InSituLogDir);
			this.InSituInfo.SetLocalParticipant(this.InSituMyId);

			this.InSituTest = this.FindInSituTest();

			if (this.InSituTest != null)
			{
				this.DebugInfo = this.DebugInfo + "[AS2Sender, InSitu] Found an InSitu test request.\r\n";

				if (!string.IsNullOrEmpty(this.InSituTest.Label))
				{
					this.ReceiptSigner = new CertificateRecord(System.IO.Path.Combine(this.InSituRequestDir, InSituTest.Label));
				}
			}
		}

		/// <summary>
		/// Parses a captured HTTP message as an MDN through ProcessMdn.
		/// </summary>
		public virtual void ReadSamplePayload()
		{
			HttpMessageCapture aa = new HttpMessageCapture();
			ProcessMdn(new MdnReport(aa.GetHeaderText(), aa.GetBodyBytes()));
		}

		public static string FormatTemplate(string aa, string ac, string ad)
		{
			string ae = aa.Replace(ac, ad);
			return ae;
		}

		/// <summary>
		/// Unfolds header continuation lines: CRLF plus a space becomes a space, CRLF plus a tab
		/// becomes a tab.
		/// </summary>
		public static string UnfoldHeaderValue(string aa)
		{
			string ac = FormatTemplate(aa, "\r\n ", " ");
			string ad = FormatTemplate(ac, "\r\n\t", "\t");
			return ad;
		}

		/// <summary>
		/// Values containing a space, backslash or quote are quoted. For example My Co becomes "My
		/// Co" and a"b becomes "a\"b".
		/// </summary>
		public static string QuoteIfNeeded(string aa)
		{
			if (aa == null || aa.Length == 0)
			{
				return aa;
			}

			int ac = aa.IndexOf(" ");
			int ad = aa.IndexOf("\\");
			int ae = aa.IndexOf("\"");

			if (ac != -1 || ad != -1 || ae != -1)
			{
				// Backslashes are doubled before quotes are escaped, so the backslashes added for
				// quotes are not doubled again.
				string af = FormatTemplate(aa, "\\", "\\\\");
				af = FormatTemplate(af, "\"", "\\\"");
				return "\"" + af + "\"";
			}

			return aa;
		}

		/// <summary>
		/// Undoes QuoteIfNeeded for values that start with a quote. Text that does not start with a
		/// quote is returned unchanged.
		/// </summary>
		public static string UnquoteValue(string aa)
		{
			if (aa == null || aa.Length == 0)
			{
				return aa;
			}

			if (aa[0] != '"')
			{
				return aa;
			}

			string ac = aa.Trim();
			bool ad = aa[aa.Length - 1] == '"';

			if (ad)
			{
				ac = EncodingHelper.Substring(ac, 1, ac.Length - 1);
			}
			else
			{
				ac = EncodingHelper.Substring(ac, 1, ac.Length);
			}

			// Escaped quotes are restored before escaped backslashes, the reverse of the quoting
			// order.
			ac = FormatTemplate(ac, "\\\"", "\"");
			ac = FormatTemplate(ac, "\\\\", "\\");
			return ac;
		}

		protected internal virtual string GetFromName()
		{
			object aa = As2From;
			return (String)aa;
		}

		protected internal virtual string GetRecipientName()
		{
			object aa = As2To;
			return aa as string;
		}

		/// <summary>
		/// aa, ac and ad are the sign, encrypt and compress flags. The MDN mode is synchronous when
		/// an address is set without a delivery option, and asynchronous when both are set.
		/// </summary>
		private void LogTransmissionInfo(bool aa, bool ac, bool ad)
		{
			if (ShouldLog(LogStatus))
			{
				if (GetTargetUrl() != "")
				{
					Logger2.WriteText(".log", "OUTGOING TRANSMISSION TO " + GetTargetUrl() + SessionBase.NewLine);
				}

				Logger2.WriteText(".log", "Originator: " + GetFromName() + SessionBase.NewLine);
				Logger2.WriteText(".log", "Recipient: " + GetRecipientName() + SessionBase.NewLine);
				Logger2.WriteText(".log", "Signature: " + (aa ? "on (" + GetMicAlgorithm() + ")" : "off") + SessionBase.NewLine);
				Logger2.WriteText(".log", "Encryption: " + (ac ? "on (" + GetPayload() + ")" : "off") + SessionBase.NewLine);
				Logger2.WriteText(".log", "Compression: " + (ad ? "on" : "off") + SessionBase.NewLine);
				Logger2.WriteText(".log", "Filename: " + OutgoingFile.GetLookupText() + SessionBase.NewLine);
				Logger2.WriteText(".log", "MDN Requested: ");

				if (MdnReplyTo != "" && ReceiptDeliveryOption == "")
				{
					Logger2.WriteText(".log", "Synchronous\r\n");
				}
				else if (MdnReplyTo != "")
				{
					Logger2.WriteText(".log", "Asynchronous: " + ReceiptDeliveryOption + SessionBase.NewLine);
				}
				else
				{
					Logger2.WriteText(".log", "None\r\n");
				}

				if (!MdnReplyTo.Equals(""))
				{
					Logger2.WriteText(".log", "MDN Signature: " + (MdnOptions.ToLower().IndexOf("signed-receipt-protocol") != -1 ? "on" : "off"));
				}
			}
		}

		/// <summary>
		/// Reports success only for a synchronous MDN; a pending asynchronous MDN gets its own
		/// line.
		/// </summary>
		private void LogVerificationResult()
		{
			if (ShouldLog(LogStatus))
			{
				if (MdnReplyTo != "" && ReceiptDeliveryOption == "")
				{
					if (MdnOptions.ToLower().IndexOf("signed-receipt-protocol") != -1)
					{
						Logger2.WriteText(".log", "The MDN was signed and was successfully verified.");
					}
					else
					{
						Logger2.WriteText(".log", "The MDN was successfully verified.");
					}
				}
				else if (ReceiptDeliveryOption != "")
				{
					Logger2.WriteText(".log", "Verification of receipt is pending an asynchronous MDN.");
				}
			}
		}

		/// <summary>
		/// Each property either returns its current value when asked (IsValueRequest) or sets it
		/// and returns "". Names not listed go to the base class, and some names are only readable
		/// or only writable.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet aa)
		{
			if (aa.Is("AS2Version"))
			{
				if (aa.IsValueRequest())
				{
					return GetAs2Version();
				}

				SetAs2Version(aa.AsRawText());
			}
			else if (aa.Is("AuthScheme"))
			{
				if (aa.IsValueRequest())
				{
					return "" + this.GetRequestAuthScheme();
				}

				SetRequestAuthScheme(aa.AsInt());
			}
			else if (aa.Is("BinarySignature"))
			{
				if (aa.IsValueRequest())
				{
					return "" + binarySignature;
				}

				binarySignature = aa.AsBool();
			}
			else if (aa.Is("Data-Dir"))
			{
				InSituDataDir = aa.AsRawText();
			}
			else if (aa.Is("DebugInfo"))
			{
				return DebugInfo;
			}
			else if (aa.Is("AcceptAnySignerCert"))
			{
				if (aa.IsValueRequest())
				{
					return "" + GetAcceptAnySignerCert();
				}

				SetAcceptAnySignerCert(aa.AsBool());
			}
			else if (aa.Is("FollowRedirects"))
			{
				if (aa.IsValueRequest())
				{
					return "" + GetRedirectPolicy();
				}

				SetRedirectPolicy(aa.AsInt());
			}
			else if (aa.Is("From"))
			{
				if (aa.IsValueRequest())
				{
					return GetFrom();
				}

				SetFrom(aa.AsString());
			}
			else if (aa.Is("GetSSLUrl"))
			{
				if (aa.IsValueRequest())
				{
					return "";
				}

				DoGet(aa.AsString());
			}
			else if (aa.Is("InSitu-Archive-Dir"))
			{
				this.InSituArchiveDir = aa.AsRawText();
			}
			else if (aa.Is("InSitu-File"))
			{
				this.InSituInfo = new InSituTest();
				this.InSituInfo.SetLocalParticipant(this.InSituMyId);
				this.InSituInfo.SetSourcePath(this.InSituDataDir);
				this.InSituInfo.SetTestDirectory(this.InSituRequestDir);
				this.InSituInfo.SetPayloadDirectory(this.InSituPayloadDir);
				this.InSituInfo.SetOutputDirectory(this.InSituStatusDir);
				this.InSituInfo.SetResultDirectory(this.InSituArchiveDir);
				this.InSituInfo.SetSubjectName(this.InSituLogDir);
				this.InSituInfo.LoadTest(aa.AsRawText());
				this.DebugInfo = this.DebugInfo + "[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n" + this.InSituInfo.Log;
			}
			else if (aa.Is("InSitu-Log-Dir"))
			{
				this.InSituLogDir = aa.AsRawText();
			}
			else if (aa.Is("InSitu-MyId"))
			{
				this.InSituMyId = aa.AsRawText();
			}
			else if (aa.Is("InSitu-Originator"))
			{
				return InSituInfo.GetSenderId();
			}
			else if (aa.Is("InSitu-Payload-Dir"))
			{
				this.InSituPayloadDir = aa.AsRawText();
			}
			else if (aa.Is("InSitu-Recipient"))
			{
				return InSituInfo.GetReceiverId();
			}
			else if (aa.Is("InSitu-Request-Dir"))
			{
				this.InSituRequestDir = aa.AsRawText();
			}
			else if (aa.Is("InSitu-Start"))
			{
				// InSitu-File must be set before this, or InSituInfo is null and 0 is thrown.
				DebugInfo = DebugInfo + "[AS2Sender, InSitu] Starting InSitu test.";

				if (InSituInfo == null)
				{
					throw new ConnectionException(0, "InSituInfo is null.");
				}

				return InSituInfo.RunTest(this);
			}
			else if (aa.Is("InSitu-Status-Dir"))
			{
				this.InSituStatusDir = aa.AsRawText();
			}
			else if (aa.Is("LogOptions"))
			{
				if (aa.IsValueRequest())
				{
					return GetRequestUrl();
				}

				// Lowercased because ShouldLog compares against lowercase category names.
				SetRequestUrl(aa.AsRawText().ToLower());
			}
			else if (aa.Is("Password"))
			{
				if (aa.IsValueRequest())
				{
					return GetRequestPassword();
				}

				SetRequestPassword(aa.AsString());
			}
			else if (aa.Is("PostToFile"))
			{
				if (aa.IsValueRequest())
				{
					return "";
				}

				// The value is "path" or "path;cemreq" or "path;cemres"; the suffix picks the CEM
				// mode for this one write and finally resets it.
				string ac = aa.AsRawText();
				string ad = "";
				int ae;

				if ((ae = ac.IndexOf(";")) > 0)
				{
					ad = EncodingHelper.SubstringFrom(ac, ae + 1);
					ac = EncodingHelper.Substring(ac, 0, ae);
				}

				if (EncodingHelper.EqualsIgnoreCaseText(ad, "cemreq"))
				{
					base.Port = 1;
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(ad, "cemres"))
				{
					base.Port = 2;
				}

				try
				{
					this.PostToFile(ac);
				}
				finally
				{
					base.Port = 0;
				}
			}
			else if (aa.Is("IncludeHeaders"))
			{
				if (aa.IsValueRequest())
				{
					return requestState.IsPending ? "True" : "False";
				}

				// Decides whether PostToFile writes the full HTTP request or only the body.
				requestState.IsPending = aa.AsBool();
			}
			else if (aa.Is("MDNFile"))
			{
				if (aa.IsValueRequest())
				{
					return "";
				}

				this.LoadMdnFile(aa.AsRawText());
			}
			else if (aa.Is("MessageHeaders") && aa.IsValueRequest())
			{
				return Token;
			}
			else if (aa.Is("Subject"))
			{
				if (aa.IsValueRequest())
				{
					return GetSubject();
				}

				SetSubject(aa.AsString());
			}
			else if (aa.Is("User"))
			{
				if (aa.IsValueRequest())
				{
					return GetRequestUser();
				}

				SetRequestUser(aa.AsString());
			}
			else if (aa.Is("UserAgent"))
			{
				if (aa.IsValueRequest())
				{
					return GetUserAgent();
				}

				SetUserAgent(aa.AsString());
			}
			else if (aa.Is("EncodedMessageId"))
			{
				if (aa.IsValueRequest())
				{
					return EncodedMessageId;
				}

				EncodedMessageId = aa.AsString();
			}
			else if (aa.Is("HashLogNames"))
			{
				if (aa.IsValueRequest())
				{
					return "" + hashLogNames;
				}

				hashLogNames = aa.AsBool();
			}
			else if (aa.Is("EncodeToTempDir"))
			{
				if (aa.IsValueRequest())
				{
					return SessionId;
				}

				SessionId = aa.AsString();
			}
			else if (aa.Is("LogFilename"))
			{
				if (aa.IsValueRequest())
				{
					return GetLogFilename();
				}

				SetLogFileName(aa.AsString());
			}
			else if (aa.Is("SendContentTransferEncoding"))
			{
				if (aa.IsValueRequest())
				{
					return "" + requestState.IsClosed;
				}

				requestState.IsClosed = aa.AsBool();
			}
			else if (aa.Is("CompressFirst"))
			{
				if (aa.IsValueRequest())
				{
					return "" + MessageBuilder.HasValidHeader();
				}

				MessageBuilder.SetIsCompressed(aa.AsBool());
			}
			else if (aa.Is("LogDebug"))
			{
				if (aa.IsValueRequest())
				{
					return "" + Logger2.IsEnabled();
				}

				Logger2.SetEnabled(aa.AsBool());
			}
			else if (aa.Is("LogHeadersToSeparateFile"))
			{
				if (aa.IsValueRequest())
				{
					return "" + requestState.IsActive;
				}

				requestState.IsActive = aa.AsBool();
			}
			else if (aa.Is("CEMRequestId") && aa.IsValueRequest())
			{
				return cemMessage.GetReceiverId();
			}
			else if (aa.Is("CEMNormalizeIssuer"))
			{
				if (aa.IsValueRequest())
				{
					return "" + cemMessage.IsActive();
				}

				cemMessage.SetActive(aa.AsBool());
			}
			else if (aa.Is("SSLAcceptServerCertType"))
			{
				if (aa.IsValueRequest())
				{
					return "" + base.RetryCount;
				}

				base.RetryCount = aa.AsInt();
			}
			else if (aa.Is("ReceiptSignerCertType"))
			{
				if (aa.IsValueRequest())
				{
					return "" + receiptSignerCertType;
				}

				receiptSignerCertType = aa.AsInt();
			}
			else if (aa.Is("CustomData"))
			{
				if (aa.IsValueRequest())
				{
					return requestState.Source;
				}

				requestState.Source = aa.AsString() as string;
			}
			else if (aa.Is("MDNDisposition") && aa.IsValueRequest())
			{
				return ReceivedMdn == null ? "" : ReceivedMdn.GetFrameworkLabel();
			}
			else if (aa.Is("UseChunkedEncoding"))
			{
				if (aa.IsValueRequest())
				{
					return "" + useChunkedEncoding;
				}

				useChunkedEncoding = aa.AsBool();
			}
			else if (aa.Is("AllowMDNWarnings"))
			{
				if (aa.IsValueRequest())
				{
					return "" + allowMdnWarnings;
				}

				allowMdnWarnings = aa.AsBool();
			}
			else
			{
				return base.ApplyConfigProperty(aa);
			}

			return "";
		}

		#endregion

		#region | Post |

		// With chunked encoding the body is sent as it is read; without it, it is buffered first for its length.
		private bool UH() { return useChunkedEncoding; }

		/// <summary>
		/// Reads the whole body so its length is known. Without an EncodeToTempDir path it is kept
		/// in memory; with one it goes to a file kept in base.Credentials, which SendRequest and
		/// PostToFile delete. It returns a new stream positioned at the start, and the source
		/// stream is flushed and released.
		/// </summary>
		private StreamWrapper BufferStream(StreamWrapper aa)
		{
			base.Credentials = null;
			StreamWrapper ac = null;
			int ad = 0;
			// Counts the bytes read; PostToFile uses this count as Content-Length.
			base.LastActivityTicks = 0L;

			try
			{
				if (SessionId == null || SessionId.Length == 0)
				{
					ByteBuffer5 ae = new ByteBuffer5();
					byte[] af = new byte[SessionBase.MaxBufferSize];

					while ((ad = aa.ReadBlock(af, 0, af.Length)) > 0)
					{
						ae.AppendRange(af, 0, ad);
						base.LastActivityTicks = base.LastActivityTicks + ad;
					}

					return new ByteArrayStream(ae.ToArray());
				}

				base.Credentials = FileWrapper.CreateForPath(SessionId);
				ac = new FileWriteStream(base.Credentials, false);
				byte[] ag = new byte[4096];

				while ((ad = aa.ReadBlock(ag, 0, ag.Length)) > 0)
				{
					ac.WriteBlock(ag, 0, ad);
					base.LastActivityTicks = base.LastActivityTicks + ad;
				}

				ac.Close();
				ac.Flush();
				return new FileReadStream(base.Credentials);
			}
			catch (IOException ah)
			{
				throw new ConnectionException(751, ConnectionException.GetExceptionText(ah));
			}
			finally
			{
				if (ac != null)
				{
					try
					{
						ac.Flush();
						ac = null;
					}
					catch (IOException)
					{
					}
				}

				if (aa != null)
				{
					try
					{
						aa.Flush();
						aa = null;
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Builds a multipart/related body: the main document as part 0, then one part per extra
		/// attachment. The part IDs are "&lt;mime-part-0&gt;", "&lt;mime-part-1&gt;" and so on. A
		/// null document throws 613.
		/// </summary>
		private StreamWrapper BuildMultipartPayload(StreamWrapper aa)
		{
			if (aa == null)
			{
				throw new ConnectionException(613, "EDI Data not specified.");
			}

			byte[] ac = null;

			try
			{
				MimeEntity ad = new MimeEntity(aa);
				ad.SetContentDisposition("attachment; name=\"" + OutgoingFile.GetLookupText() + "\"; filename=\"" + OutgoingFile.GetLookupText() + "\"");

				if (OutgoingFile.GetFrameworkLabel() != null && OutgoingFile.GetFrameworkLabel() != "")
				{
					ad.SetContentType(OutgoingFile.GetFrameworkLabel());
				}
				else
				{
					ad.SetContentType("application/octet-stream");
				}

				ElementList ae = requestState.Handler.GetParts();
				ae.Clear();
				ae.AddItem(ad);

				for (int af = 0; af < base.ServerInfo.GetCount(); af++)
				{
					EdiDocument ag = (EdiDocument)base.ServerInfo.GetAt(af);
					MimeEntity ah = new MimeEntity();

					if (ag.GetContentId() != null)
					{
						ah.SetSourceStream(ag.GetContentId());
						ah.SetFileName(ag.GetFileName());
					}
					else
					{
						ah.SetSourcePath(ag.GetFileName());
					}

					string ai = ag.GetContentType();

					if (ai != null && ai.Length > 0)
					{
						ah.SetContentType(ag.GetContentType());
					}

					ae.AddItem(ah);
				}

				// Encoding index 2 is used with UseBinaryEncoding, else 4, for every part alike.
				for (int af = 0; af < ae.GetCount(); af++)
				{
					MimeEntity ah = (MimeEntity)ae.GetAt(af);
					ah.ParseContentTypeParameters("");
					ah.SetContentId("<mime-part-" + af + ">");

					if (UseBinaryEncoding)
					{
						ah.SetEncodingIndex(2);
					}
					else
					{
						ah.SetEncodingIndex(4);
					}
				}

				requestState.Handler.WriteToStream();

				// The boundary, start part and type set here become the content type used by
				// BuildRequestStream.
				MimeContentType = "multipart/related;  boundary=\"" + requestState.Handler.GetContentType() + "\";" +
					"  start=\"" + ad.GetContentId() + "\";" +
					"  type=\"" + ad.GetContentType() + "\"";

				ac = requestState.Handler.GetBody();
			}
			finally
			{
				try
				{
					aa.Flush();
				}
				catch (IOException)
				{
				}

				// The shared handler's parts are reset even on failure, so the next build starts
				// empty.
				requestState.Handler.ResetParts();
			}

			// A leading CRLF in the output is skipped so the body starts with its first boundary.
			int am = 0;

			if (ac[0] == 13 && ac[1] == 10)
			{
				am = 2;
			}

			StreamWrapper al = new ByteArrayStream(ac, am, ac.Length - am);
			return al;
		}

		/// <summary>
		/// Port 1 builds a request: the CEM XML plus one certs-only part per entry. Port 2 builds a
		/// response with the XML alone. aa[0] receives the builder's GetContentType value, which
		/// BuildRequestStream puts in the boundary parameter.
		/// </summary>
		private StreamWrapper BuildCemPayload(string[] aa)
		{
			bool ac = (base.Port == 1);
			ElementList ad = cemMessage.GetCertificates();
			cemMessage.SetSenderName(As2From);
			string ae = (ac) ? cemMessage.BuildRequestXml() : cemMessage.BuildResponseXml();

			MimeMessage af = new MimeMessage(null, new object());
			ElementList ag = af.GetParts();
			af.SetEncodeFlag(false);

			MimeEntity ah = new MimeEntity();
			ah.SetBody(EncodingHelper.EncodeAsciiText(ae));
			ah.SetContentType("application/ediint-cert-exchange+xml");
			ah.SetContentId("<" + CertificateExchangeMessage.LoadDefaultContent() + ".xml>");
			ah.SetTransferEncoding("");
			ag.Add(ah);

			for (var ai = 0; ac && ai < ad.GetCount(); ai++)
			{
				CertificateRequest aj = (CertificateRequest)ad.GetItem(ai);
				MimeEntity al = new MimeEntity();
				al.SetBody(aj.CertificateData());
				al.SetContentType("application/pkcs7-mime; smime-type=certs-only");
				al.SetContentId("<" + aj.ContentId() + ">");
				al.SetTransferEncoding("");
				ag.Add(al);
			}

			af.WriteToStream();
			aa[0] = af.GetContentType();
			CemMultipartMessage = EncodingHelper.DecodeAsciiText(af.GetBody());
			StreamWrapper an = new ByteArrayStream(af.GetBody());
			return an;
		}

		/// <summary>
		/// Fills the template token ac: AS2To, MessageId or CustomData. It returns false for any
		/// other token so the caller can try elsewhere.
		/// </summary>
		public virtual bool WriteTransactionId(TextBuffer3 aa, string ac)
		{
			if (EncodingHelper.EqualsIgnoreCaseText(ac, "AS2To"))
			{
				aa.AppendString(As2To);
			}
			else if (EncodingHelper.EqualsIgnoreCaseText(ac, "MessageId"))
			{
				// The ID without angle brackets is encoded (hashed or partner-name encoded), kept
				// in EncodedMessageId and written in braces.
				string ad = MessageId;
				int ae = 0;

				if (ad.Length > 0 && ad[0] == '<')
				{
					ae++;
				}

				int af = ad.Length;

				if (ad[af - 1] == '>')
				{
					af--;
				}

				ad = EncodingHelper.Substring(ad, ae, af);

				if (hashLogNames)
				{
					EncodedMessageId = ComputeHashId(ad);
				}
				else
				{
					EncodedMessageId = ProfileManager.EncodePartnerName(ad);
				}

				aa.AppendString("{" + EncodedMessageId + "}");
			}
			else if (EncodingHelper.EqualsIgnoreCaseText(ac, "CustomData"))
			{
				aa.AppendString(requestState.Source);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Hashes the text with SHA-1 and turns the digest into text with ProcessWithMode(8). The
		/// same input always gives the same name, which lets the send and verify sides find one
		/// file.
		/// </summary>
		public static string ComputeHashId(string aa)
		{
			try
			{
				object ac = CryptoHelper.CreateHashTransform("sha1");
				byte[] ad = ((HashAlgorithm)ac).ComputeHash(EncodingHelper.EncodePlatformText(aa));
				aa = EncodingHelper.DecodePlatformText(EncodingHelper.ProcessWithMode(8, ad));
			}
			catch (Exception ae)
			{
				throw new ConnectionException(ae);
			}

			return aa;
		}

		/// <summary>
		/// Overwrites the file with aa; write errors become 701.
		/// </summary>
		public static void WriteLogFile(byte[] aa, string ac)
		{
			FileWrapper ad = new FileWrapper(ac);
			StreamWrapper ae = null;

			try
			{
				ae = new FileWriteStream(ad, false);
				ae.WriteBlock(aa, 0, aa.Length);
			}
			catch (IOException af)
			{
				string ag = "Unable to write log file " + ad.GetName() + ": " + ConnectionException.GetExceptionText(af);
				throw new ConnectionException(701, ag);
			}
			finally
			{
				if (ae != null)
				{
					try
					{
						ae.Flush();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public StreamWrapper GetRequestStream()
		{
			StreamWrapper aa = BuildRequestStream(true);
			return aa;
		}

		/// <summary>
		/// aa turns request logging on or off; SaveRestartInfo passes false. The order matters. The
		/// source comes first, then the MIC algorithm and code, then the message ID and headers,
		/// and last the S/MIME build. The async data and the request log then wrap the result.
		/// </summary>
		private StreamWrapper BuildRequestStream(bool aa)
		{
			ExpectedMic = null;

			Qd(null);
			DebugInfo = DebugInfo + "[ --- CAS2Sender --- ]\r\n";
			DebugInfo = DebugInfo + " AS2From = " + As2From + SessionBase.NewLine;
			DebugInfo = DebugInfo + " AS2To = " + As2To + SessionBase.NewLine;
			DebugInfo = DebugInfo + " URL: " + GetTargetUrl() + SessionBase.NewLine;

			if (MessageFilePath != "")
			{
				Logger2.OpenLogFile(this);
			}
			else
			{
				Logger2.ClearPath();
			}

			// Only headers that will be sent need a value; an emptied header name turns off its
			// check.
			if (FromHeaderName != "")
			{
				if (As2From == "")
				{
					throw new ConnectionException(651, "You must set AS2From before posting.");
				}
			}

			if (ToHeaderName != "")
			{
				if (As2To == "")
				{
					throw new ConnectionException(651, "You must set AS2To before posting.");
				}
			}

			// At the start of a test, each segment gets a status file with no error text.
			if (InSituTest != null)
			{
				if (InSituTest.LeftOptions.Segments != null)
				{
					for (int ac = 0; ac < InSituTest.LeftOptions.Segments.Count; ac++)
					{
						DecimalParser ad = (DecimalParser)InSituTest.LeftOptions.Segments[ac];
						SavePayloadFile("", (SegmentBase)ad, false);
					}
				}
			}

			StreamWrapper ae = null;
			string[] af = new string[1] { "" };

			// Port 0 sends the document: a supplied stream first, then a file path, then in-memory
			// bytes.
			if (base.Port == 0)
			{
				ae = OutgoingFile.GetDocument();

				if (ae == null)
				{
					if (!(OutgoingFile.GetDotNetLabelText() == null) && OutgoingFile.GetDotNetLabelText().Length > 0)
					{
						try
						{
							ae = new FileReadStream(OutgoingFile.GetDotNetLabelText());
						}
						catch (IOException ag)
						{
							string ah = "Could not open EDI data file: " + ConnectionException.GetExceptionText(ag);
							throw new ConnectionException(ag, SessionBase.CodeRecordError, ah);
						}
					}
					else if (OutgoingFile.GetData() != null)
					{
						ae = new ByteArrayStream(OutgoingFile.GetData());
					}
				}

				if (base.ServerInfo.GetCount() > 0)
				{
					ae = BuildMultipartPayload(ae);
				}
			}
			else
			{
				ae = BuildCemPayload(af);
			}

			ResolveMicAlgorithmDefault();
			SelectMicKind();

			SetRequestPostData(null);
			SetStartOffset(0L);

			// base.Password holds the ID of the last build. Reusing it would repeat a message ID,
			// so the local part is renewed first and the new ID is recorded.
			if (base.Password == MessageId)
			{
				RefreshMessageIdHost();
			}

			base.Password = MessageId;

			ApplyStandardHeaders();
			this.OutgoingHeaders = BuildMessageHeaders();

			// Encryption needs at least one recipient certificate and a nonempty algorithm name;
			// signing needs a signing certificate.
			bool ai = GetCustomHeaders().GetCount() > 0 && GetPayload() != "";
			bool aj = GetSigningCert() != null;
			bool al = GetCompressionFormat() == 1;

			DebugInfo = DebugInfo + "[AS2Sender] Sign: " + aj + " Encrypt: " + ai + " Compress: " + al + SessionBase.NewLine;

			if (Logger2.IsPathSet())
			{
				LogTransmissionInfo(aj, ai, al);
			}

			this.MessageBuilder.SetPolicy(this.ShouldLog(LogPayload) ? this.Logger2 : null);

			// The unencoded payload is copied into a .dat log file as it is read.
			if (this.ShouldLog(LogPayload))
			{
				FileWrapper aq = new FileWrapper(Logger2.GetPath() + ".dat");

				try
				{
					FileWriteStream @as = new FileWriteStream(aq, false);
					ae = new LoggingTeeStream(ae, @as);
				}
				catch (IOException at)
				{
					string au = "Unable to write log file " + aq.GetName() + ": " + ConnectionException.GetExceptionText(at);
					throw new ConnectionException(701, au);
				}
			}

			// Without signing, encryption or compression the body is sent as plain content. With
			// binary encoding it is wrapped in one MIME part and its MIC is recorded with code 1.
			if (!(aj || ai || al))
			{
				if (UseBinaryEncoding)
				{
					ListClearer av = new ListClearer(ae, "", 1);
					MemoryBufferStream aw = new MemoryBufferStream();
					MimeMessage ax = new MimeMessage(null, ((SessionBase)this).syncObject);

					MimeEntity ay = new MimeEntity();
					ay.SetEncodingIndex(2);

					if (MimeContentType == "")
					{
						ay.SetContentType(OutgoingFile.GetFrameworkLabel());
					}
					else
					{
						ay.SetContentType(MimeContentType);
					}

					ay.SetSourceStream(av);
					ax.GetParts().AddItem(ay);
					ax.SetOutputStream(aw);
					OutgoingHeaders = OutgoingHeaders + ax.GetBoundaryText();
					base.Attempts = 1;
					ExpectedMic = EncodingHelper.ProcessBytes(av.o(), false);
					ae = WrapStreamAsFile(aw);
				}
				else
				{
					// The content headers go in OutgoingHeaders; a CEM body gets a
					// multipart/related type with the boundary from BuildCemPayload.
					ae = MessageBuilder.BuildMessage(ae, false, false, false, "", false, base.Attempts);

					if (base.Port == 0)
					{
						if (OutgoingFile.GetLookupText() != "")
						{
							OutgoingHeaders = OutgoingHeaders + SmimeMessage.FormatError("Content-Disposition", "Attachment; filename=\"" + OutgoingFile.GetLookupText() + "\"");
						}

						if (MimeContentType == "")
						{
							OutgoingHeaders = OutgoingHeaders + SmimeMessage.FormatError("Content-Type", OutgoingFile.GetFrameworkLabel());
						}
						else
						{
							OutgoingHeaders = OutgoingHeaders + SmimeMessage.FormatError("Content-Type", MimeContentType);
						}
					}
					else
					{
						OutgoingHeaders = OutgoingHeaders + SmimeMessage.FormatError("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + af[0] + "\"");
					}
				}
			}
			else
			{
				// When signing, encrypting or compressing, the content headers become inner
				// headers in au. They are sealed inside the message, and the outer headers from
				// MessageBuilder are unfolded and appended instead.
				string au = "";

				if (base.Port == 0)
				{
					if (MimeContentType == "")
					{
						au = SmimeMessage.FormatError("Content-Type", OutgoingFile.GetFrameworkLabel()) + (requestState.IsClosed ? SmimeMessage.FormatError("Content-Transfer-Encoding", "binary") : "")
						 + SmimeMessage.FormatError("Content-Disposition", "Attachment; filename=\"" + OutgoingFile.GetLookupText() + "\"");
					}
					else
					{
						au = SmimeMessage.FormatError("Content-Type", MimeContentType) + SessionBase.NewLine;
					}
				}
				else
				{
					au = au + SmimeMessage.FormatError("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + af[0] + "\"");
				}

				if (binarySignature)
				{
					MessageBuilder.SetSignContent(true);
				}

				MessageBuilder.SetHashAlgorithm(MicAlgorithm);
				ae = MessageBuilder.BuildMessage(ae, ai, al, aj, au, UseBinaryEncoding, base.Attempts);
				OutgoingHeaders = OutgoingHeaders + UnfoldHeaderValue(MessageBuilder.GetTimeoutValue());
			}

			// The verification data is stored only when both an async folder and a delivery option
			// are set. Its name is the message ID, hashed if hashLogNames, which
			// VerifyAsyncReceipt uses to look the file up.
			if (!(GetAsyncInfoDir() == "" || GetReceiptDeliveryOption() == ""))
			{
				EncodedMessageId = MessageId;

				if (hashLogNames)
				{
					EncodedMessageId = ComputeHashId(EncodedMessageId);
				}

				MessageBuilder.SetHeaders(GetAsyncInfoDir(), GetMdnOptions(), EncodedMessageId, requestState.Source);
			}

			if (aa && ShouldLog(LogRequest))
			{
				string az = OutgoingHeaders;

				// Line ends are added until the headers end with a blank line, so the .req log
				// reads as an HTTP request.
				while (!az.EndsWith("\r\n\r\n"))
				{
					az = az + SessionBase.NewLine;
				}

				byte[] ba = EncodingHelper.EncodePlatformText(az);

				// With LogHeadersToSeparateFile the headers go to their own .headers file;
				// otherwise they head the .req file, and the body is copied after them.
				if (requestState.IsActive)
				{
					WriteLogFile(ba, Logger2.GetPath() + ".headers");
				}

				FileWrapper bb = new FileWrapper(Logger2.GetPath() + ".req");

				try
				{
					FileWriteStream bc = new FileWriteStream(bb, false);

					if (!requestState.IsActive)
					{
						bc.Write(ba);
					}

					ae = new LoggingTeeStream(ae, bc);
				}
				catch (IOException bd)
				{
					string be = "Unable to write log file " + bb.GetName() + ": " + ConnectionException.GetExceptionText(bd);
					throw new ConnectionException(701, be);
				}
			}

			return ae;
		}

		/// <summary>
		/// Writes the request to a file instead of posting it. With IncludeHeaders the body is
		/// buffered for its length and written after the full HTTP head; without it only the body
		/// is written and the head is kept in Token. Any failure becomes 614.
		/// </summary>
		private void PostToFile(string aa)
		{
			StreamWrapper ac = GetRequestStream();
			FileWriteStream ad = null;

			try
			{
				FileWrapper ae = new FileWrapper(aa);
				ad = new FileWriteStream(ae);

				if (requestState.IsPending)
				{
					ac = BufferStream(ac);
					SetExtraHeaders("Content-Length: " + base.LastActivityTicks + SessionBase.NewLine + OutgoingHeaders);
					ad.Write(BuildRequestHeadBytes("POST"));
					byte[] af = new byte[4096];
					int aj = 0;

					while ((aj = ac.ReadBlock(af, 0, af.Length)) > 0)
					{
						ad.WriteBlock(af, 0, aj);
					}
				}
				else
				{
					byte[] af = new byte[4096];
					int ag = 0;
					long ah = 0;

					while ((ag = ac.ReadBlock(af, 0, af.Length)) > 0)
					{
						ad.WriteBlock(af, 0, ag);
						ah = ah + ag;
					}

					SetExtraHeaders("Content-Length: " + ah + SessionBase.NewLine + OutgoingHeaders);
					this.Token = BuildRequestHead("POST");
				}
			}
			catch (Exception ak)
			{
				throw new ConnectionException(614, ConnectionException.GetExceptionText(ak));
			}
			finally
			{
				try
				{
					// Takes the MIC from MessageBuilder when no path above set one. Any temporary
					// body file is deleted whether or not the write succeeded.
					if (ExpectedMic == null)
					{
						ExpectedMic = MessageBuilder.GetContentBytes();
					}

					ac.Flush();

					if (base.Credentials != null)
					{
						try
						{
							base.Credentials.TryRemove();
							base.Credentials = null;
						}
						catch (Exception)
						{
						}
					}
				}
				catch (IOException)
				{
				}

				try
				{
					ad.Flush();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// With DataDir set the send becomes resumable; clearing the etag makes SaveRestartInfo
		/// take its first-send branch.
		/// </summary>
		public void ResumeOrSend()
		{
			if (DataDir.Length > 0)
			{
				DomainName = "";
				SaveRestartInfo();
			}
			else
			{
				StreamWrapper aa = GetRequestStream();
				SendRequest(aa);
			}
		}

		/// <summary>
		/// Lowercase hex, two digits per byte; for example bytes 0x0a and 0xff give "0aff".
		/// </summary>
		private string ToHex(byte[] aa)
		{
			StringBuilder ac = new StringBuilder(aa.Length * 2);

			foreach (byte ad in aa)
			{
				ac.AppendFormat("{0:x2}", ad);
			}

			return ac.ToString();
		}

		/// <summary>
		/// Sends a resumable request identified by an etag. A first send, with no etag, builds the
		/// request and saves its body, headers, URL and verification data under DataDir. A resume,
		/// with an etag, reads them back instead. Both then probe the server with HEAD, post the
		/// rest of the body from the offset it reports and return the etag.
		/// </summary>
		public string SaveRestartInfo()
		{
			string aa = "";

			if (DomainName.Length == 0)
			{
				FileWrapper ac = new FileWrapper(DataDir);

				if (!ac.Exists())
				{
					ac.TryCreateDirectory();
				}

				// Four scratch files are filled first and copied to their final etag names in
				// finally, once the MIC, and so the etag, is known.
				FileWrapper ad = FileWrapper.CreateForPath(DataDir);
				FileWrapper ae = FileWrapper.CreateForPath(DataDir);
				FileWrapper af = FileWrapper.CreateForPath(DataDir);
				FileWrapper ag = FileWrapper.CreateForPath(DataDir);
				StreamWrapper ah = BuildRequestStream(false);
				FileWriteStream ai = null;
				FileWriteStream aj = null;
				FileWriteStream al = null;
				FileWriteStream an = null;

				try
				{
					ai = new FileWriteStream(af);
					byte[] ao = new byte[4096];
					int ap = 0;

					while ((ap = ah.ReadBlock(ao, 0, ao.Length)) > 0)
					{
						ai.WriteBlock(ao, 0, ap);
					}

					aj = new FileWriteStream(ae);
					aa = OutgoingHeaders;
					aj.Write(EncodingHelper.EncodePlatformText(aa));
					al = new FileWriteStream(ad);
					al.Write(EncodingHelper.EncodePlatformText(GetTargetUrl()));

					// The MIC saved in the .info file must come from this build so an asynchronous
					// MDN can be checked later.
					if (ExpectedMic == null)
					{
						ExpectedMic = MessageBuilder.GetContentBytes();
					}

					TextBuffer3 aq = new TextBuffer3();
					aq.AppendString("<RestartMDNVerificationData>" + "\n");
					aq.AppendString("<MessageId>" + MessageId + "</MessageId>" + "\n");
					aq.AppendString("<MDNTo>" + MdnReplyTo + "</MDNTo>" + "\n");
					aq.AppendString("<OriginalContentMIC>" + GetOriginalMic() + "</OriginalContentMIC>" + "\n");
					aq.AppendString("<OriginalMDNOptions>" + GetMdnOptions() + "</OriginalMDNOptions>" + "\n");

					if (!EncodingHelper.IsNullOrEmpty(requestState.Source))
					{
						aq.AppendString("<CustomData>" + requestState.Source + "</CustomData>" + "\n");
					}

					aq.AppendString("</RestartMDNVerificationData>" + "\n");
					an = new FileWriteStream(ag);
					an.Write(EncodingHelper.EncodeDefault(aq.ToText()));
				}
				catch (Exception @as)
				{
					// On failure the scratch files are deleted and 614 is thrown, after the
					// finally block has run.
					ae.TryRemove();
					af.TryRemove();
					ad.TryRemove();
					ag.TryRemove();
					throw new ConnectionException(614, ConnectionException.GetExceptionText(@as));
				}
				finally
				{
					// Without a content MIC, a SHA-1 of a new GUID is used so the etag still gets
					// a hex part.
					if (ExpectedMic == null)
					{
						ExpectedMic = MessageBuilder.GetContentBytes();

						if (ExpectedMic == null)
						{
							string at = ElementBase.CreateGuid(419, 450).ToString();
							ExpectedMic = Hasher.ComputeSha1Hash(EncodingHelper.EncodeDefault(at));
						}
					}

					try
					{
						if (ah != null)
						{
							ah.Flush();
						}
					}
					catch (IOException)
					{
					}

					try
					{
						if (al != null)
						{
							al.Flush();
						}
					}
					catch (IOException)
					{
					}

					try
					{
						if (ai != null)
						{
							ai.Flush();
						}
					}
					catch (IOException)
					{
					}

					try
					{
						if (aj != null)
						{
							aj.Flush();
						}
					}
					catch (IOException)
					{
					}

					try
					{
						if (an != null)
						{
							an.Flush();
						}
					}
					catch (IOException)
					{
					}

					// The etag is the encoded As2To, an underscore and the hex MIC. Earlier files
					// with the same name are replaced.
					DomainName = EncodingHelper.BytesToText(EncodingHelper.EncodePlatformText(As2To)) + "_" + ToHex(ExpectedMic);

					if (ShouldLog(LogEtag))
					{
						FileWrapper av = new FileWrapper(Logger2.GetPath() + ".etag");

						try
						{
							FileWriteStream aw = new FileWriteStream(av, false);
							aw.Write(EncodingHelper.EncodePlatformText(DomainName));
							aw.Flush();
						}
						catch (IOException)
						{
						}
					}

					string ax = DataDir + DomainName;
					FileWrapper ay = new FileWrapper(ax + ".url");

					if (ay.Exists())
					{
						ay.TryRemove();
					}

					ad.TryCopyTo(ay);
					FileWrapper az = new FileWrapper(ax + ".headers");

					if (az.Exists())
					{
						az.TryRemove();
					}

					ae.TryCopyTo(az);
					FileWrapper ba = new FileWrapper(ax + ".body");

					if (ba.Exists())
					{
						ba.TryRemove();
					}

					af.TryCopyTo(ba);
					FileWrapper bc = new FileWrapper(ax + ".info");

					if (bc.Exists())
					{
						bc.TryRemove();
					}

					ag.TryCopyTo(bc);
				}
			}
			else
			{
				// Restores MIC, MDN options, MDN address, message ID and custom data from the
				// saved .info file. Parse errors are ignored, so a missing file leaves the current
				// values.
				FileWrapper bc = new FileWrapper(DataDir + (DomainName + ".info"));

				try
				{
					if (bc.Exists())
					{
						XmlParser bh = new XmlParser(null, this);
						bh.SetBuildDom(true);
						bh.ReadFile(bc.GetPath());

						if (bh.TryParseXPath("/RestartMDNVerificationData/CustomData"))
						{
							requestState.Source = bh.GetNodeTextCache() as string;
						}

						bh.ValidateXPath("/RestartMDNVerificationData/OriginalContentMIC");
						object bi = bh.GetNodeTextCache();

						if (bi != null)
						{
							this.ParseMic((String)bi);
						}

						bh.ValidateXPath("/RestartMDNVerificationData/OriginalMDNOptions");
						object bj = bh.GetNodeTextCache();

						if (bj != null)
						{
							this.SetMdnOptions((String)bj);
						}

						bh.ValidateXPath("/RestartMDNVerificationData/MDNTo");
						object bk = bh.GetNodeTextCache();

						if (bk != null)
						{
							this.SetMdnTo((string)bk);
						}

						bh.ValidateXPath("/RestartMDNVerificationData/MessageId");
						object bm = bh.GetNodeTextCache();

						if (bm != null)
						{
							SetMessageId((string)bm);
						}
					}
				}
				catch (Exception)
				{
				}

				if (MessageFilePath != "")
				{
					Logger2.OpenLogFile(this);
				}
				else
				{
					Logger2.ClearPath();
				}

				FileReadStream bn = null;
				FileReadStream bp = null;

				try
				{
					bn = new FileReadStream(DataDir + (DomainName + ".headers"));
					ByteBuffer5 br = new ByteBuffer5();
					byte[] bs = new byte[4096];
					int bt = 0;

					while ((bt = bn.Read(bs)) > 0)
					{
						br.AppendRange(bs, 0, bt);
					}

					aa = br.DecodeAll();

					// The saved URL is used only when no target URL is set now.
					if (GetTargetUrl().Length == 0)
					{
						bp = new FileReadStream(DataDir + (DomainName + ".url"));
						br.ResetCapacity();

						while ((bt = bp.Read(bs)) > 0)
						{
							br.AppendRange(bs, 0, bt);
						}

						SetTargetUrl(br.DecodeAll());
					}
				}
				catch (Exception dm)
				{
					throw new ConnectionException(SessionBase.CodeRecordError, ConnectionException.GetExceptionText(dm));
				}
				finally
				{
					try
					{
						if (bn != null)
						{
							bn.Flush();
						}
					}
					catch (IOException)
					{
					}

					try
					{
						if (bp != null)
						{
							bp.Flush();
						}
					}
					catch (IOException)
					{
					}
				}
			}

			// The quoted etag heads the headers so the server can match this upload to an earlier
			// one.
			aa = SmimeMessage.FormatError("Etag", "\"" + DomainName + "\"") + aa;
			SetExtraHeaders(aa);

			// SSL is off only for the HEAD probe and is restored in finally even if DoHead throws.
			bool bu = GetSslEnabled();
			SetSslEnabled(false);

			try
			{
				DoHead(GetTargetUrl());
			}
			finally
			{
				SetSslEnabled(bu);
			}

			ElementList bv = new ElementList();

			MessageParser2.ParseLines(bv, GetResponseHeaderText());

			long bw = 0;
			// The Content-Length of the HEAD reply is taken as the offset to resume from; a
			// missing or negative value starts at 0.
			object ca = SmimeMessage.FindHeaderValue(bv, "Content-Length");

			if ((ca is string) && (string)ca != "")
			{
				bw = EncodingHelper.ParseDecimalLong((string)ca);
			}

			if (bw < 0)
			{
				bw = 0;
			}

			StreamWrapper cc = null;

			try
			{
				FileWrapper cd = new FileWrapper(DataDir + (DomainName + ".body"));
				long cf = cd.Length;
				long cg = cf - 1L;

				// The offset is clamped. For a 1000-byte body, a reported 400 gives "bytes
				// 400-999/1000" and a seek to 400. A reported 1000 or more gives start 999, and an
				// empty body gives "bytes 0-0/0".
				if (bw >= cf)
				{
					bw = cg;
				}

				if (cf == 0L)
				{
					bw = 0L;
					cg = 0L;
				}

				cc = new FileReadStream(cd);
				aa = SmimeMessage.FormatError("Content-Range", "bytes " + bw + "-" + cg + "/" + cf) + aa;

				if (bw > 0)
				{
					cc.SeekTo(bw);
				}

				OutgoingHeaders = aa;

				// The headers and resumed body are logged like a first request, in .headers and
				// .req.
				if (ShouldLog(LogRequest))
				{
					byte[] ch = EncodingHelper.EncodePlatformText(OutgoingHeaders);

					if (requestState.IsActive)
					{
						WriteLogFile(ch, Logger2.GetPath() + ".headers");
					}

					FileWrapper av = new FileWrapper(Logger2.GetPath() + ".req");

					try
					{
						FileWriteStream aw = new FileWriteStream(av, false);

						if (!requestState.IsActive)
						{
							aw.Write(ch);
						}

						cc = new LoggingTeeStream(cc, aw);
					}
					catch (IOException ac)
					{
						string ci = "Unable to write log file " + av.GetName() + ": " + ConnectionException.GetExceptionText(ac);
						throw new ConnectionException(701, ci);
					}
				}

				SendRequest(cc);
			}
			catch (ConnectionException cj)
			{
				throw cj;
			}
			catch (Exception @as)
			{
				throw new ConnectionException(SessionBase.CodeRecordError, ConnectionException.GetExceptionText(@as));
			}
			finally
			{
				try
				{
					cc.Flush();
				}
				catch (Exception)
				{
				}
			}

			return DomainName;
		}

		/// <summary>
		/// Posts the body, then reads the reply as an MDN and verifies it. Every failure is held
		/// until the finally block has removed any temporary file, logged the error and written
		/// InSitu failure files. It is thrown only after that.
		/// </summary>
		private void SendRequest(StreamWrapper aa)
		{
			bool ac = false;

			if (InSituTest != null)
			{
				ResponseBuffer = new ByteBuffer5();
			}

			RequestBuffer = new ByteBuffer5();
			ConnectionException ad = null;

			try
			{
				// With chunked encoding the stream is sent as it is; otherwise BufferStream reads
				// it fully first.
				if (UH())
				{
					SetRequestStream(aa);
				}
				else
				{
					aa = BufferStream(aa);
					SetRequestStream(aa);
				}

				SetExtraHeaders(OutgoingHeaders);
				DoPost(GetTargetUrl());

				// ExpectedMic is taken from MessageBuilder only when nothing set it yet, unless
				// DataDir is set for a normal send. For example a CEM post or an empty DataDir
				// takes it here, while a restart send already filled it in SaveRestartInfo.
				if (!((DataDir.Length != 0 && base.Port != 1 && base.Port != 2) || ExpectedMic != null))
				{
					ExpectedMic = MessageBuilder.GetContentBytes();
				}

				if (ShouldLog(LogStatus))
				{
					Logger2.WriteText(".log", "\r\nTransmission was successful.\r\n");
				}

				// ac marks that the post got through, so the finally block does not also write
				// failure files.
				if (InSituTest != null)
				{
					ac = true;
					SavePayloadFile("", InSituTest.LeftOptions.CurrentSegment, false);

					if (InSituTest.LeftOptions.Parser != null)
					{
						SavePayloadFile("", (SegmentBase)InSituTest.LeftOptions.Parser, false);
					}
				}

				// Every reply is wrapped as an MDN and verified, even when none was requested;
				// VerifyMdn decides what is required.
				ReceivedMdn = new MdnReport(GetResponseHeaderText(), GetReceivedBytes());
				VerifyReceivedMdn(false);

				if (Logger2.IsPathSet())
				{
					LogVerificationResult();
				}
			}
			catch (Exception ae)
			{
				ad = new ConnectionException(ae);
			}
			finally
			{
				SetRequestStream(null);

				if (aa != null)
				{
					try
					{
						aa.Flush();
						aa = null;
					}
					catch (IOException)
					{
					}
				}

				if (base.Credentials != null)
				{
					try
					{
						base.Credentials.TryRemove();
						base.Credentials = null;
					}
					catch (Exception)
					{
					}
				}

				// A non-null lastError on the session replaces whatever was caught and is thrown
				// even when the post itself raised nothing.
				if (((SessionBase)this).lastError != null)
				{
					ad = ((SessionBase)this).lastError;
				}

				if (ad != null)
				{
					string ah = ad.Describe();
					DebugInfo = DebugInfo + "[AS2Sender] ERROR: " + ah + SessionBase.NewLine;

					if (Logger2.IsPathSet())
					{
						if (ShouldLog(LogStatus))
						{
							Logger2.WriteText(".log", "\r\n\r\nFAILURE: " + ah);
						}

						if (ShouldLog(LogErrors))
						{
							Logger2.WriteText(".err", "FAILURE: " + ah);
						}
					}

					// Failure files go out only when the post did not reach the success branch.
					// Each segment and the parser get the error text, then the root file closes
					// the test.
					if (InSituTest != null && !ac)
					{
						if (InSituTest.LeftOptions.Segments != null)
						{
							for (int ai = 0; ai < InSituTest.LeftOptions.Segments.Count; ai++)
							{
								DecimalParser aj = (DecimalParser)InSituTest.LeftOptions.Segments[ai];
								SavePayloadFile(ah, (SegmentBase)aj, false);
							}
						}

						if (InSituTest.LeftOptions.Parser != null)
						{
							SavePayloadFile(ah, (SegmentBase)InSituTest.LeftOptions.Parser, false);
						}

						SavePayloadFile(ah, InSituTest.Root, false);

						this.DebugInfo = this.DebugInfo + "[AS2Sender, InSitu] Results of moving file: " + InSituInfo.CollectFileErrors(InSituTest);
					}
				}

				if (ad != null)
				{
					throw ad;
				}
			}
		}

		#endregion

		#region | Misc |

		/// <summary>
		/// Closes the memory stream and returns its bytes as a new readable stream; IO errors
		/// become 751.
		/// </summary>
		public virtual StreamWrapper WrapStreamAsFile(MemoryBufferStream aa)
		{
			try
			{
				aa.Close();
				StreamWrapper ac = new ByteArrayStream(aa.ToArray2());
				return ac;
			}
			catch (IOException ad)
			{
				throw new ConnectionException(ad, 751, "Error reading stream.");
			}
		}

		public void SetInSituTest(OutputSettings aa)
		{
			InSituTest = aa;
		}

		public void SetInSituInfo(InSituTest aa)
		{
			InSituInfo = aa;
		}

		/// <summary>
		/// Writes one InSitu status file named from the output directory, the element name and a
		/// suffix. The suffix is ".uld" for a DecimalParser, ".sts" for a response file, and
		/// "_P.sts" or "_N.sts" for success or failure. aa is the error text ("" for success) and
		/// ad marks the response side.
		/// </summary>
		protected void SavePayloadFile(string aa, SegmentBase ac, bool ad)
		{
			string ae = InSituInfo.GetOutputDirectory();

			// An element whose count equals SegmentCodes.MinorVersion gets a file only when there
			// is error text.
			if (ac.ElementCount == SegmentCodes.MinorVersion)
			{
				if (aa == "")
				{
					return;
				}
			}

			ae = ae + ac.ElementName;

			// When sending to ourselves, "_send" keeps these files apart from those the receiving
			// side writes under the same name.
			if (As2From == As2To && As2From != "")
			{
				ae = ae + "_send";
			}

			if (ac is DecimalParser)
			{
				ae = ae + ".uld";
			}
			else
			{
				if (ad)
				{
					ae = ae + ".sts";
				}
				else
				{
					ae = ae + (aa == "" ? "_P.sts" : "_N.sts");
				}
			}

			byte[] af;

			// Request-side content: the collected response when the row count equals
			// SegmentCodes.ReleaseVersion. Otherwise it is the test payload picked by column, or
			// the outgoing data or file.
			if (ac is DecimalParser && !ad)
			{
				if (((DecimalParser)ac).RowCount == SegmentCodes.ReleaseVersion)
				{
					af = ResponseBuffer.ToArray();
				}
				else
				{
					if (InSituTest.Entries.Count > 1)
					{
						try
						{
							DecimalParser ag = (DecimalParser)ac;
							int ah = ag.ColumnCount - 1;
							// ColumnCount is one-based here, so column 1 picks the first test
							// entry; a read error leaves no file.
							string ai = (string)InSituTest.Entries[ah];
							FileStream aj = new FileStream(this.InSituPayloadDir + ai, FileMode.Open,
								FileAccess.Read);
							af = new byte[(int)aj.Length];
							aj.Read(af, 0, (int)aj.Length);
							aj.Close();
						}
						catch
						{
							af = null;
						}
					}
					else
					{
						if (OutgoingFile.GetData() != null && OutgoingFile.GetData().Length > 0)
						{
							af = OutgoingFile.GetData();
						}
						else
						{
							if (OutgoingFile.GetDotNetLabelText() != null)
							{
								FileStream aj = new FileStream(OutgoingFile.GetDotNetLabelText(), FileMode.Open,
									FileAccess.Read);
								af = new byte[(int)aj.Length];
								aj.Read(af, 0, (int)aj.Length);
								aj.Close();
							}
							else
							{
								af = null;
							}
						}
					}
				}
			}
			else
			{
				// The synchronous response side writes the collected reply or the MDN notification
				// text.
				if (ac is DecimalParser && ad && !verifyingAsync)
				{
					if (((DecimalParser)ac).RowCount == SegmentCodes.ReleaseVersion)
					{
						af = this.RequestBuffer.ToArray();
					}
					else
					{
						af = EncodingHelper.EncodeDefault(ReceivedMdn.GetNotification());
					}
				}
				else
				{
					// For an asynchronous receipt it writes the MDN body, with the MDN header text
					// in front when the row count equals SegmentCodes.ReleaseVersion.
					if (ac is DecimalParser && ad && verifyingAsync)
					{
						ByteBuffer5 ag = new ByteBuffer5();
						if (((DecimalParser)ac).RowCount == SegmentCodes.ReleaseVersion)
						{
							ag.Append(EncodingHelper.EncodeDefault(ReceivedMdn.GetContent() + SessionBase.NewLine));
						}

						ag.Append(ReceivedMdn.GetBytes());
						af = ag.ToArray();
					}
					else
					{
						af = EncodingHelper.EncodeDefault(aa);
					}
				}
			}

			// A null content means no file is written; an existing file of the same name is
			// overwritten.
			if (af != null)
			{
				FileStream aj = new FileStream(ae, FileMode.Create,
					FileAccess.Write, FileShare.None);
				aj.Write(af, 0, af.Length);
				aj.Close();
			}
		}

		#endregion

		#region | Fields |

		/// <summary>
		/// Category names that ShouldLog looks for as substrings of the log option string; they are
		/// lowercase because LogOptions is lowercased when set.
		/// </summary>
		private static string LogAll = "all";
		private static string LogStatus = "status";
		private static string LogErrors = "errors";
		private static string LogRequest = "request";
		private static string LogPayload = "payload";
		private static string LogMdn = "mdn";
		private static string LogEtag = "etag";

		#endregion
	}
}
