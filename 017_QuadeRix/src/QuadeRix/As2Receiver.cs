/*
 * Receives one AS2 message, decodes it, and builds and delivers the MDN receipt. The message can
 * come from the current HTTP request, from a request file, or from bytes the caller supplies.
 * ReadHeaders or Prepare fill requestHeaders and requestStream. ParseRequest then sends the body
 * through ProcessSmime, DecodePlainPayload or the certificate-exchange path, stores attachments,
 * and records each failure as a bit in us. CreateReceipt turns those bits, the MIC kept in
 * base.sendBuffer and the parsed headers into an MdnReport, and SendResponse returns it in the
 * HTTP response, posts or mails it asynchronously, or only answers 200 OK. The expected order is
 * ParseRequest, CreateReceipt, SendResponse; ResetState runs the first two and throws any errors
 * they recorded, and an optional InSitu test mode writes pass/fail status files along the way.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;

namespace QuadeRix {
    /// <summary>
    /// Implements the callback interfaces that the decoders, the file-name checks and the HTTP
    /// client call into. Most of those callbacks are empty here; the others forward to the owner in
    /// state.B, and only when an owner is set.
    /// </summary>
    internal class As2Receiver : ExpectSession, IConnectionOptions, IFileWriteSink, IClientSession, IFileNameResolver, IExtendedRecorder, IFileErrorSink {
        /// <summary>
        /// Values for micAlgorithm, read by GetMicAlgorithmName. The explicit codes force their
        /// algorithm and 4 gives no MIC. 0 uses whatever the partner requested, or nothing; 1 uses
        /// the partner's request or falls back to sha1.
        /// </summary>
        public const int MicAlgorithmAsRequested = 0;
        public const int MicAlgorithmAsRequestedOrSha1 = 1;
        public const int MicAlgorithmSha1 = 2;
        public const int MicAlgorithmMd5 = 3;
        public const int MicAlgorithmNone = 4;
        public const int MicAlgorithmSha256 = 5;
        public const int MicAlgorithmSha384 = 6;
        public const int MicAlgorithmSha512 = 7;
        public const int MicAlgorithmSha224 = 8;
        /// <summary>
        /// Values for mdnSendingMode. BuildDisposition turns 0, 1 and 2 into the action-mode prefix
        /// of the Disposition field; any other value leaves the prefix out.
        /// </summary>
        public const int MdnModeAutomatic = 0;
        public const int MdnModeManualActionSentAutomatically = 1;
        public const int MdnModeManual = 2;
        /// <summary>
        /// Values for receiptSigningProtocol, read by GetSigningProtocol. 1 forces a
        /// pkcs7-signature receipt, 2 forces an unsigned receipt, and 0 follows the partner's
        /// signed-receipt-protocol request.
        /// </summary>
        public const int SigningProtocolAsRequested = 0;
        public const int SigningProtocolPkcs7 = 1;
        public const int SigningProtocolNone = 2;
        /// <summary>
        /// The value 1 matches the secondary branch of the uo switch in GetSignerCert and
        /// SetSignerCert; any other value there selects the primary signer certificate.
        /// </summary>
        public const int CertSlotPrimary = 0;
        public const int CertSlotSecondary = 1;
        /// <summary>
        /// Set by the RequireSign option or by a partner profile. It sends every message down the
        /// S/MIME path in ParseRequest, and CheckSecurityAndStore rejects a message that arrives
        /// without a signature.
        /// </summary>
        private bool requireSign;
        /// <summary>
        /// Passed to SmimeReader.SetStrictMode for each message; the DecodeQuotedPrintable option
        /// sets it.
        /// </summary>
        private bool decodeQuotedPrintable;
        /// <summary>
        /// When non-empty, the decoders write here instead of incomingDirectory. ParseRequest then
        /// copies the decoded file to incomingDirectory, and CheckSecurityAndStore removes the
        /// temporary copy.
        /// </summary>
        private string decodeTempDirectory;
        /// <summary>
        /// OID of the content-encryption algorithm, taken from the S/MIME reader. The
        /// EncryptionAlgorithm option converts it to a name through OidTable.
        /// </summary>
        private string encryptionAlgorithm;
        /// <summary>
        /// Target directory for stored payloads and attachments. Paths are formed by plain
        /// concatenation with file names, so the value must already end with a separator.
        /// </summary>
        private string incomingDirectory;
        /// <summary>
        /// Appended unchanged to the .log summary by WriteSummaryLog. It receives the AsyncMDN
        /// warning when the body's content type names a disposition notification.
        /// </summary>
        private string warningText;
        /// <summary>
        /// The receipt's Message-ID without angle brackets. It stays null until SetSubject or
        /// BuildAs2Headers produces one, and ParseRequest clears it for each message.
        /// </summary>
        private string mdnMessageId;
        /// <summary>
        /// When set, CheckSecurityAndStore fails with 773 unless the incoming AS2-To matches it. A
        /// profile for the "self" partner fills it from the organization.
        /// </summary>
        private string requiredAs2To;
        /// <summary>
        /// Directory for partial uploads kept by ETag. It is concatenated directly with the
        /// sanitized ETag, so it needs its trailing separator.
        /// </summary>
        private string restartDirectory;
        /// <summary>
        /// Body source for the current message. ReadHeaders consumes the header block from it.
        /// LogRequestHeaders, StartInSituUpload and the restart branch of ParseRequest may replace
        /// it with a tee or a file stream, and they must do so before the body is read.
        /// </summary>
        protected internal StreamWrapper requestStream;
        protected internal bool assumeEncrypted;
        protected internal bool assumeSigned;
        /// <summary>
        /// When set, ParseRequest reads the entire request, headers included, from this file
        /// instead of the HTTP context. An unreadable file becomes error 751.
        /// </summary>
        protected internal string requestFile;
        public int micAlgorithm;
        public int receiptSigningProtocol;
        public int mdnSendingMode;
        /// <summary>
        /// Set to 1 when the S/MIME reader reports saved headers for a compression layer; this code
        /// only ever sets 0 or 1.
        /// </summary>
        public int compressionFormat;
        /// <summary>
        /// True for multipart/related bodies. It makes ParseRequest split the body into a payload
        /// and attachments, and makes CheckSecurityAndStore delete the combined decoded file.
        /// </summary>
        private bool isMultipartRelated;
        /// <summary>
        /// True when the content type names application/ediint-cert-exchange+xml. Such messages
        /// skip the file-name actions in WriteFlags, the attachment storing and the duplicate
        /// record.
        /// </summary>
        private bool isCemMessage;
        /// <summary>
        /// Written into the receipt's AS2-Version header; it defaults to 1.2.
        /// </summary>
        public string as2VersionOutgoing;
        /// <summary>
        /// AS2-From of the request. BuildAs2Headers writes it into the receipt's AS2-To header,
        /// because sender and receiver swap for the reply.
        /// </summary>
        public string as2From;
        public string as2To;
        public string as2VersionIncoming;
        /// <summary>
        /// Message-Id as rewritten by WriteTransactionId: hashed when HashLogNames is on, encoded
        /// otherwise. It names the duplicate-detection record file.
        /// </summary>
        public string encodedMessageId;
        public string messageId;
        public string dispositionNotificationTo;
        /// <summary>
        /// Receipt-delivery-option header. A non-empty value asks for an asynchronous MDN, sent to
        /// an http URL, a mailto: address, or rejected as unrecognized.
        /// </summary>
        public string receiptDeliveryOption;
        public string subjectHeader;
        /// <summary>
        /// This field and requestedMicAlgorithms are both cut out of
        /// Disposition-Notification-Options by ExtractParameter. They drive the
        /// unsupported-protocol and unsupported-MIC checks in ParseRequest.
        /// </summary>
        public string requestedSignatureProtocol;
        public string requestedMicAlgorithms;
        public string ediintFeatures;
        public string senderSignatureAlgorithm;
        public string logDirectory;
        public string logFilePrefix;
        /// <summary>
        /// Per-message log files. Most writes go through IsInList, which stays false until OpenLog
        /// has given the logger a path.
        /// </summary>
        protected internal LogFile logger;
        /// <summary>
        /// Built by CreateReceipt. SendResponse, LogMdn and FinishInSitu read its headers and
        /// bytes, so it must exist before they run.
        /// </summary>
        protected internal MdnReport receipt;
        /// <summary>
        /// Values of the custom MDN fields. Each value sits at the same index as its field name in
        /// state.c.
        /// </summary>
        private ElementList mdnHeaderValues;
        /// <summary>
        /// Our own key material sits in three slots chosen by uE: signingCert, signingCertAlt and
        /// state.E. signerCert and secondarySignerCert verify the partner's signatures, and
        /// sslAcceptServerCert or state.A (chosen by uy) is the trusted server certificate.
        /// </summary>
        private CertificateRecord signingCert;
        private CertificateRecord secondarySigningCert;
        private CertificateRecord signerCert;
        private CertificateRecord secondarySignerCert;
        private CertificateRecord signingCertAlt;
        private CertificateRecord sslAcceptServerCert;
        private bool acceptAnyServerCert;
        /// <summary>
        /// For multipart/related bodies, enables splitting the body into a payload and attachments
        /// and deleting the combined decoded file afterwards.
        /// </summary>
        private bool processMimeHeaders;
        /// <summary>
        /// When true, WriteTransactionId hashes the message id instead of encoding it.
        /// </summary>
        private bool hashLogNames;
        private string encryptionType;
        private string signatureType;
        private string payloadFileName;
        /// <summary>
        /// Describes the decoded payload: its data or file, MIME type and names. Its
        /// GetOsMajorVersion value is passed to the decoders as a caller-supplied output stream;
        /// when that value is null, decoded data goes to a file in the decode or incoming
        /// directory.
        /// </summary>
        private MimeEnvelope payload;
        /// <summary>
        /// Mail server used only for asynchronous receipts sent to mailto: addresses.
        /// </summary>
        private string smtpServer;
        /// <summary>
        /// A non-empty value makes ParseRequest skip CheckSecurityAndStore.
        /// </summary>
        private string inSituMyId;
        /// <summary>
        /// Processing-status bits read by BuildDisposition and BuildHumanReadableText: 1
        /// decryption, 2 decompression, 4 integrity, 8 authentication, 16 signature protocol, 32
        /// MIC algorithms, 64 insufficient security, 128 unexpected error, 256 duplicate, 512
        /// illegal and 1024 missing file name. The value 32768 means no EDI data was processed; it
        /// stands until ParseRequest clears the field.
        /// </summary>
        private int us;
        /// <summary>
        /// ErrorProcessingFlags. A bit set here stops the matching failure from throwing, so
        /// processing continues and only the receipt reports the failure.
        /// </summary>
        private int uD;
        /// <summary>
        /// ErrorReportingFlags: bits masked out of us before the receipt text is built. Example: us
        /// = 9 (decryption and authentication) with ua = 8 leaves 1, so the disposition reads
        /// decryption-failed.
        /// </summary>
        private int ua;
        /// <summary>
        /// SignerCertType: the value 1 sends GetSignerCert and SetSignerCert to
        /// secondarySignerCert.
        /// </summary>
        private int uo;
        /// <summary>
        /// CertificateType: 1 selects signingCert, 2 selects state.E, and 0 or any other value
        /// selects signingCert, for both GetAttachments and SetCertificate.
        /// </summary>
        private int uE;
        /// <summary>
        /// SSLAcceptServerCertType: the value 1 selects state.A, and anything else selects
        /// sslAcceptServerCert.
        /// </summary>
        private int uy;
        /// <summary>
        /// DetectDuplicates. It enables the duplicate lookup before decoding and the record write
        /// after a successful parse.
        /// </summary>
        private bool ayu;
        /// <summary>
        /// Set by SendMdnHttp once a 200 OK has been attempted, so SendResponse does not
        /// acknowledge the same request twice.
        /// </summary>
        private bool ayv;
        /// <summary>
        /// The request's Content-Type header, filled by ParseHeaderFields. ParseRequest uses it to
        /// choose the decoding path.
        /// </summary>
        private string dw;
        /// <summary>
        /// SMTPFrom: the sender address for mailto: receipts. SendAsyncMdn refuses that path while
        /// this is empty.
        /// </summary>
        private string dq;
        /// <summary>
        /// dL (InSitu-Log-Dir), dk (InSitu-Archive-Dir) and dC (InSitu-Payload-Dir) are handed to
        /// inSituTest at the start of ParseRequest.
        /// </summary>
        private string dL;
        private string dk;
        private string dC;
        /// <summary>
        /// Collects InSitu failure text: the parse error first, then every expectation mismatch.
        /// FinishInSitu writes it out.
        /// </summary>
        private string by;
        /// <summary>
        /// Path of the decoded output file reported by the decoder. It is also the FileName option
        /// value, and it names the file removed after the attachments are stored.
        /// </summary>
        private string da;
        /// <summary>
        /// Setting InSitu-Request-Dir creates inSituTest, which turns InSitu mode on. It is also
        /// the directory scanned for *.xml test files.
        /// </summary>
        private string inSituRequestDir;
        /// <summary>
        /// Request headers as name/value entries. A non-empty list makes ReadHeaders skip reading a
        /// header block from the stream.
        /// </summary>
        protected internal ElementList requestHeaders;
        /// <summary>
        /// Bytes given through SetRequestData; ParseRequest resets them to empty after decoding.
        /// </summary>
        protected internal byte[] requestData;
        /// <summary>
        /// When true, ParseRequest keeps senderSignatureAlgorithm between messages, and the receipt
        /// signer gets UseCryptoAPI=true.
        /// </summary>
        private bool useCryptoApi;
        /// <summary>
        /// Names of the AS2 identity headers. With an empty AS2-From name, BuildAs2Headers writes
        /// no AS2 headers, no Subject and no Message-ID. ParseHeaderFields reads the identity
        /// headers only when the name passes its non-empty test.
        /// </summary>
        protected internal string as2FromHeaderName;
        protected internal string as2ToHeaderName;
        protected internal string as2VersionHeaderName;
        protected internal string featuresHeaderName;
        /// <summary>
        /// When true, the S/MIME reader's output is flushed as soon as processing finishes.
        /// </summary>
        protected internal bool closeStreamAfterProcessing;
        /// <summary>
        /// Chooses in Prepare between the request's own input stream and a RequestStreamAdapter
        /// over the request.
        /// </summary>
        protected internal bool bufferRequest;
        private FirewallSettings firewall;
        /// <summary>
        /// Created for each message by ProcessSmime. SetSignerCert refreshes its recipient list
        /// when a reader exists.
        /// </summary>
        private SmimeReader smimeReader;
        /// <summary>
        /// When true, request headers go to a .headers log file instead of the start of the .req
        /// file.
        /// </summary>
        private bool logHeadersToSeparateFile;
        private string cemCertDir;
        /// <summary>
        /// InvalidFilenameMDNAction: 0 ignores file-name problems, 1 warns and keeps a generated
        /// name, 2 rejects the payload (see WriteFlags).
        /// </summary>
        private int invalidFilenameAction;
        /// <summary>
        /// 0 for an ordinary message, 1 for a certificate-exchange request, 2 for a
        /// certificate-exchange response. ParseRequest resets it to 0.
        /// </summary>
        private int requestType;
        private string customData;
        /// <summary>
        /// Non-null only when an InSitu test file matched this message. It switches on the
        /// status-file writers.
        /// </summary>
        protected OutputSettings inSituResult;
        /// <summary>
        /// Created when InSitu-Request-Dir is set. It holds the directories the InSitu writers use.
        /// </summary>
        protected InSituTest inSituTest;
        /// <summary>The receiver's settings and parts: certificates, the owner, the bus and service channels, options.</summary>
        internal sealed class ConnectionState2 {
            /// <summary>
            /// A is the trusted server certificate when uy is 1. E is the third own-certificate
            /// slot (uE 2), and the receipt signer also gets it as its encryption certificate. N is
            /// the client certificate for asynchronous HTTPS posts. v is the rollover certificate.
            /// </summary>
            internal CertificateRecord A, E, N, v;
            /// <summary>
            /// B receives the forwarded events; it stays null unless the owner is a
            /// ConnectionWrapper4.
            /// </summary>
            internal ConnectionWrapper4 B;
            /// <summary>
            /// d is the HTTP client that posts asynchronous receipts. The proxy, timeout, buffer
            /// and firewall options are delegated to it.
            /// </summary>
            internal ISoapClientEngine d;
            /// <summary>
            /// j splits multipart bodies into parts. It also holds the attachment list and the
            /// MaxParts limit.
            /// </summary>
            internal ServiceChannel j;
            /// <summary>
            /// hpy processes certificate-exchange XML and collects the certificates attached to it.
            /// </summary>
            internal CertificateExchangeMessage hpy;
            /// <summary>
            /// c holds the custom MDN field names; their values sit at the same indexes in
            /// mdnHeaderValues.
            /// </summary>
            internal ElementList c;
            /// <summary>
            /// Option flags: F AsyncMDNClientAuth, K AcceptAnySignerCert, M UseStatusCodeOnly, R
            /// RequireEncrypt, X OverwriteCEMCerts, g WarnOnMDNFailure, p NormalizeMIC, y
            /// SignWithSecondary.
            /// </summary>
            internal bool F, K, M, R, X, g, p, y;
            internal string I, O, S, W, h, l, t, u;
        }

        private ConnectionState2 state;
        /// <summary>
        /// Sets the defaults that InitializeProtocol later restores. us starts at 32768, so a
        /// receipt built before any parsing says no EDI data was processed. state.d gets a
        /// 262144-byte buffer. The owner is kept only when it is a ConnectionWrapper4; otherwise no
        /// events are forwarded.
        /// </summary>
        public As2Receiver(object owner, object syncRoot) : base(syncRoot) {
            state = new ConnectionState2();
            requireSign = false;
            state.R = false;
            state.M = false;
            decodeQuotedPrintable = true;
            decodeTempDirectory = "";
            encryptionAlgorithm = "";
            incomingDirectory = "";
            warningText = "";
            mdnMessageId = null;
            requiredAs2To = "";
            restartDirectory = "";
            requestStream = null;
            state.F = false;
            state.S = "";
            state.t = "";
            matchIndex = 0;
            assumeEncrypted = false;
            assumeSigned = false;
            requestFile = "";
            state.h = LogOptionAll;
            micAlgorithm = 0;
            receiptSigningProtocol = 0;
            mdnSendingMode = 0;
            compressionFormat = 0;
            base.sendBuffer = null;
            isMultipartRelated = false;
            isCemMessage = false;
            as2VersionOutgoing = "1.2";
            as2From = "";
            as2To = "";
            as2VersionIncoming = "";
            encodedMessageId = "";
            messageId = "";
            dispositionNotificationTo = "";
            receiptDeliveryOption = "";
            subjectHeader = "";
            requestedSignatureProtocol = "";
            requestedMicAlgorithms = "";
            ediintFeatures = "";
            senderSignatureAlgorithm = "";
            logDirectory = "";
            logFilePrefix = "";
            logger = new LogFile();
            receipt = null;
            state.c = new ElementList();
            mdnHeaderValues = new ElementList();
            pattern = "";
            response = "";
            uD = 0;
            ua = 0;
            us = 32768;
            state.K = false;
            state.v = null;
            signingCert = null;
            secondarySigningCert = null;
            signerCert = null;
            secondarySignerCert = null;
            signingCertAlt = null;
            state.E = null;
            state.N = null;
            sslAcceptServerCert = null;
            state.A = null;
            uo = 0;
            uE = 0;
            uy = 0;
            acceptAnyServerCert = false;
            state.y = false;
            processMimeHeaders = true;
            hashLogNames = false;
            ayu = false;
            state.g = false;
            encryptionType = "";
            signatureType = "";
            da = "";
            payloadFileName = "";
            payload = new MimeEnvelope();
            state.hpy = new CertificateExchangeMessage();
            state.I = null;
            dw = "";
            state.l = "Message Disposition Notification";
            smtpServer = "";
            dq = "";
            state.u = "";
            inSituMyId = "";
            inSituRequestDir = "";
            dL = "";
            state.O = "";
            dk = "";
            dC = "";
            requestHeaders = new ElementList();
            requestData = SessionBase.emptyBytes;
            ayv = false;
            useCryptoApi = false;
            as2FromHeaderName = "AS2-From";
            as2ToHeaderName = "AS2-To";
            as2VersionHeaderName = "AS2-Version";
            featuresHeaderName = "EDIINT-Features";
            closeStreamAfterProcessing = true;
            bufferRequest = true;
            firewall = new FirewallSettings();
            state.d = null;
            state.j = null;
            smimeReader = null;
            state.p = false;
            logHeadersToSeparateFile = false;
            state.B = null;
            state.W = "%Timestamp%";
            cemCertDir = "";
            invalidFilenameAction = 0;
            requestType = 0;
            customData = "";
            state.X = false;
            inSituResult = null;
            inSituTest = null;
            by = "";
            state.j = new ServiceChannel(syncRoot);
            state.d = new ISoapClientEngine(this, syncRoot);
            state.d.SetBufferSize(262144);
            if (owner is ConnectionWrapper4) {
                state.B = (ConnectionWrapper4)owner;
            }
        }
        /// <summary>
        /// Replaces the event target only for ConnectionWrapper4 owners; any other value leaves the
        /// current owner in place.
        /// </summary>
        public virtual void SetOwner(object owner) {
            if (owner is ConnectionWrapper4) {
                state.B = (ConnectionWrapper4)owner;
            }
        }
        /// <summary>
        /// Passes the name to state.d.SetLocalHost; GetRemoteName reads it back from the same
        /// place.
        /// </summary>
        public virtual void SetRemoteName(string name) {
            state.d.SetLocalHost(name);
        }
        public virtual string GetRemoteName() {
            return (string)state.d.GetLocalHost();
        }
        /// <summary>
        /// Returns the receipt Message-ID in angle brackets. While mdnMessageId is still null, the
        /// result is "&lt;&gt;".
        /// </summary>
        public string GetSigningCertificate() {
            return "<" + mdnMessageId + ">";
        }
        public void SetSubject(string value) {
            if (!EncodingHelper.IsNullOrEmpty(value)) {
                if (TextHelper2.Matches<string, string>(value, "<", 1009, 969)) {
                    value = EncodingHelper.SubstringFrom(value, 1);
                }
                if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, ">", 462, 'Ǔ')) {
                    value = EncodingHelper.Substring(value, 0, EncodeStream.GetStringLength<string>(value, 711, 752) - 1);
                }
                if (TextHelper2.Matches<string, string>(value, "@", 515, 571)) {
                    char[] invalidChars = new[] { '"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n' };
                    for (int i = 0; i < invalidChars.Length; i++) {
                        value = ServiceClient.ReplaceCharacters<string>(value, invalidChars[i], '_', 180, '\u009C');
                    }
                    // If creating the GUID fails, mdnMessageId becomes null, and the Message-ID
                    // header then comes out as "<>".
                    try {
                        string localPart = ElementBase.CreateGuid(126, 31).ToString();
                        mdnMessageId = localPart + "@" + EncodingHelper.SubstringFrom(value, 1);
                    } catch (Exception) {
                        mdnMessageId = null;
                    }
                } else {
                    mdnMessageId = value;
                }
            }
        }
        public string GetAs2From() {
            return as2From;
        }
        /// <summary>
        /// Returns the AS2-To value read from the request.
        /// </summary>
        public string GetTimestamp() {
            return as2To;
        }
        /// <summary>
        /// Returns the AS2-Version header the partner sent.
        /// </summary>
        public string GetMessageText() {
            return as2VersionIncoming;
        }
        public string GetAs2Version() {
            return as2VersionOutgoing;
        }
        /// <summary>
        /// Sets the AS2-Version written into the receipt; the AS2Version and AS2VersionOutgoing
        /// options use it.
        /// </summary>
        public void ParseInt(string version) {
            as2VersionOutgoing = version;
        }
        /// <summary>
        /// Returns uD, the ErrorProcessingFlags bits; SetPort below writes them.
        /// </summary>
        public int GetFileName() {
            return uD;
        }
        public void SetPort(int flags) {
            uD = flags;
        }
        /// <summary>
        /// Returns ua, the bits BuildDisposition and BuildHumanReadableText mask out of us.
        /// </summary>
        public int GetErrorReportingFlags() {
            return ua;
        }
        public void SetErrorReportingFlags(int flags) {
            ua = flags;
        }
        /// <summary>
        /// Returns our own certificate from the slot uE selects; an unknown slot value falls back
        /// to signingCert.
        /// </summary>
        public CertificateRecord GetAttachments() {
            if (uE == 0) {
                return signingCert;
            } else if (uE == 1) {
                return signingCertAlt;
            } else if (uE == 2) {
                return state.E;
            } else {
                return signingCert;
            }
        }
        /// <summary>
        /// Stores the certificate in the slot uE selects. null is accepted and empties the slot. A
        /// certificate without a private key fails with 223, since these slots decrypt incoming
        /// data or sign receipts.
        /// </summary>
        public void SetCertificate(CertificateRecord cert) {
            if (cert != null && !cert.HasPrivateKey()) {
                throw new ConnectionException(223, "Certificate must have a private key.");
            }
            if (uE == 0) {
                signingCert = cert;
            } else if (uE == 1) {
                signingCertAlt = cert;
            } else if (uE == 2) {
                state.E = cert;
            } else {
                signingCert = cert;
            }
        }
        public CertificateRecord GetBody() {
            return state.v;
        }
        /// <summary>
        /// The rollover certificate is offered to the S/MIME reader next to signingCert. It also
        /// becomes the signed receipt's encryption certificate when state.E is empty, so it too
        /// needs a private key.
        /// </summary>
        public void SetRolloverCertificate(CertificateRecord cert) {
            if (cert != null && !cert.HasPrivateKey()) {
                throw new ConnectionException(223, "RolloverCertificate must have a private key.");
            }
            state.v = cert;
        }
        public CertificateRecord GetTimeoutValue() {
            return secondarySigningCert;
        }
        /// <summary>
        /// Signs receipts in place of the primary certificates when SignWithSecondary is on; it
        /// needs a private key.
        /// </summary>
        public void SetSecondaryCertificate(CertificateRecord cert) {
            if (cert != null && !cert.HasPrivateKey()) {
                throw new ConnectionException(223, "SecondaryCertificate must have a private key.");
            }
            secondarySigningCert = cert;
        }
        public CertificateRecord GetSslCert() {
            return state.N;
        }
        /// <summary>
        /// Client certificate that SendAsyncMdn hands to the HTTP client for asynchronous posts.
        /// </summary>
        public void SetSslCert(CertificateRecord cert) {
            if (cert != null && !cert.HasPrivateKey()) {
                throw new ConnectionException(223, "SSLCert must have a private key.");
            }
            state.N = cert;
        }
        public int GenerateKeyParameters() {
            return compressionFormat;
        }
        public MimeEnvelope GetSignatureAlgorithm() {
            return payload;
        }
        public void SetPayload(MimeEnvelope value) {
            payload = value;
        }
        /// <summary>
        /// Returns encryptionType, which is non-empty only after an encrypted message was parsed.
        /// CheckSecurityAndStore uses it to enforce RequireEncrypt.
        /// </summary>
        public string ThrowPendingErrors() {
            return encryptionType;
        }
        public string GetSender() {
            return encryptionAlgorithm;
        }
        public string GetHashAlgorithm() {
            return logger.GetPath();
        }
        /// <summary>
        /// Returns logFilePrefix once the logger has a path, and logDirectory otherwise.
        /// CheckDuplicate uses the result as the directory of its duplicate records.
        /// </summary>
        public string GetResponseFileName() {
            if (logger.IsPathSet()) {
                return logFilePrefix;
            } else {
                return logDirectory;
            }
        }
        /// <summary>
        /// Sets logDirectory; OpenLog does nothing while it is empty.
        /// </summary>
        public void StringToString(string directory) {
            logDirectory = directory;
        }
        public void SetCustomHeaderPrefix(string prefix) {
            logFilePrefix = prefix;
        }
        public string GetLogOptions() {
            return state.h;
        }
        public void SetLogOptions(string options) {
            state.h = options;
        }
        /// <summary>
        /// Decides whether one log category is written. It is false while the logger has no path.
        /// Otherwise it is true when state.h contains "all" or the category text. Example: options
        /// "status,errors" enable "errors" but not "payload".
        /// </summary>
        protected internal bool IsInList(string option) {
            if (!logger.IsPathSet()) {
                return false;
            } else {
                return ConnectionHandlerBase2.FindTextIndex<string, string>(state.h, LogOptionAll, 616, 512) != -1 || ConnectionHandlerBase2.FindTextIndex<string, string>(state.h, option, 424, 448) != -1;
            }
        }
        public string GetIncomingDirectory() {
            return incomingDirectory;
        }
        public void SetIncomingDirectory(string directory) {
            incomingDirectory = directory;
        }
        public string GetCemCertDir() {
            return cemCertDir;
        }
        public void SetCemCertDir(string directory) {
            cemCertDir = directory;
        }
        /// <summary>
        /// Returns micAlgorithm, one of the MicAlgorithm codes above.
        /// </summary>
        public int GetMdnMicAlgorithm() {
            return micAlgorithm;
        }
        public void SetMdnMicAlgorithm(int algorithm) {
            micAlgorithm = algorithm;
        }
        /// <summary>
        /// Formats the Received-Content-MIC value from base.sendBuffer as "text, algorithm"
        /// followed by a new line; with no MIC it returns "". The byte count that ToPemBytes
        /// returns selects the name from the standard digest sizes: 16 md5, 20 sha1, 28 sha-224, 32
        /// sha-256, 48 sha-384, 64 sha-512. Any other count uses the configured or requested
        /// algorithm if it is a known name, and sha1 otherwise.
        /// </summary>
        public string GetReceivedMic() {
            string mic;
            if (base.sendBuffer == null || base.sendBuffer.Length <= 0) {
                return "";
            } else {
                mic = EncodingHelper.DecodeBytesToText(base.sendBuffer) + ", ";
                switch (EncodingHelper.ToPemBytes(base.sendBuffer).Length) {
                case 16:
                    mic = mic + "md5";
                    break;
                case 20:
                    mic = mic + "sha1";
                    break;
                case 28:
                    mic = mic + "sha-224";
                    break;
                case 32:
                    mic = mic + "sha-256";
                    break;
                case 48:
                    mic = mic + "sha-384";
                    break;
                case 64:
                    mic = mic + "sha-512";
                    break;
                default:
                    string algorithm = GetMicAlgorithmName();
                    if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha1") || EncodingHelper.EqualsIgnoreCaseText(algorithm, "md5") || EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha-256") || EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha-384") || EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha-512") || EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha-224")) {
                        mic = mic + algorithm.ToLower();
                    } else {
                        mic = mic + "sha1";
                    }
                    break;
                }
                return mic + SessionBase.NewLine;
            }
        }
        public MdnReport GetReceipt() {
            return receipt;
        }
        public void SetReceipt(MdnReport value) {
            receipt = value;
        }
        public string GetReportingUa() {
            return response;
        }
        /// <summary>
        /// response holds the Reporting-UA value; an empty value leaves that field out of the
        /// disposition notification.
        /// </summary>
        public void SetReportingUa(string value) {
            response = value;
        }
        public int GetMdnSendingMode() {
            return mdnSendingMode;
        }
        public void SetMdnSendingMode(int mode) {
            mdnSendingMode = mode;
        }
        public string GetDispositionNotificationTo() {
            return dispositionNotificationTo;
        }
        public string GetMdnWarning() {
            return pattern;
        }
        /// <summary>
        /// pattern holds the MDN warning. A non-empty value turns a clean "processed" disposition
        /// into "processed/Warning: " plus the text.
        /// </summary>
        public void SetMdnWarning(string warning) {
            pattern = warning;
        }
        public string GetMessageId() {
            return messageId;
        }
        public string GetReceiptDeliveryOption() {
            return receiptDeliveryOption;
        }
        public void SetSenderSignatureAlgorithm(string algorithm) {
            senderSignatureAlgorithm = algorithm;
        }
        public string GetSenderSignatureAlgorithm() {
            return senderSignatureAlgorithm;
        }
        /// <summary>
        /// Returns the partner's certificate from the slot uo selects.
        /// </summary>
        public CertificateRecord GetSignerCert() {
            if (uo == 1) {
                return secondarySignerCert;
            } else {
                return signerCert;
            }
        }
        /// <summary>
        /// Stores the partner's certificate in the slot uo selects. If a reader from an earlier
        /// ProcessSmime exists, its recipient list is rebuilt from both signer certificates, the
        /// same list ProcessSmime builds.
        /// </summary>
        public void SetSignerCert(CertificateRecord cert) {
            if (uo == 1) {
                secondarySignerCert = cert;
            } else {
                signerCert = cert;
            }
            if (smimeReader != null) {
                ElementList recipients = new ElementList();
                if (signerCert != null) {
                    SessionHandler.CollectState<ArrayList, object>(recipients, signerCert, 169, 204);
                }
                if (secondarySignerCert != null) {
                    SessionHandler.CollectState<ArrayList, object>(recipients, secondarySignerCert, 81, 52);
                }
                smimeReader.SetRecipients(recipients);
            }
        }
        public bool GetAcceptAnySignerCert() {
            return state.K;
        }
        /// <summary>
        /// With this on and no signer certificate configured, ProcessSmime adopts the certificate
        /// found in the signature instead of failing with 731.
        /// </summary>
        public void SetAcceptAnySignerCert(bool accept) {
            state.K = accept;
        }
        public int GetReceiptSigningProtocol() {
            return receiptSigningProtocol;
        }
        public void SetReceiptSigningProtocol(int protocol) {
            receiptSigningProtocol = protocol;
        }
        public byte[] GetRequestData() {
            return requestData;
        }
        /// <summary>
        /// Copies the given range of the array and installs it like SetRequestData.
        /// </summary>
        public void SetRequestDataRange(byte[] data, int offset, int length) {
            SetRequestData(EncodingHelper.SliceBytes(data, offset, length));
        }
        /// <summary>
        /// Installs an in-memory request and resets us to 32768. null becomes the shared empty
        /// array, and empty data creates no stream, so ReadHeaders then falls back to Prepare and
        /// the HTTP context.
        /// </summary>
        public void SetRequestData(byte[] data) {
            us = 32768;
            requestStream = null;
            requestData = data != null ? data : SessionBase.emptyBytes;
            if (requestData.Length > 0) {
                requestStream = new ByteArrayStream(data);
            }
        }
        public ElementList GetRequestHeaders() {
            return requestHeaders;
        }
        /// <summary>
        /// Replaces the header list and reads the AS2, MDN and content-type fields again. A
        /// non-empty list also makes ReadHeaders skip the header block on the stream.
        /// </summary>
        public void SetRequestHeaders(ElementList headers) {
            requestHeaders = headers;
            ParseHeaderFields();
        }
        public string GetRequestHeadersText() {
            return MessageParser2.JoinHeaders(requestHeaders);
        }
        /// <summary>
        /// Parses header text into requestHeaders, resets us to 32768, and reads the fields again.
        /// ReadHeaders uses it for headers taken from the stream.
        /// </summary>
        public void SetRequestHeadersText(string headers) {
            MessageParser2.ParseLines(requestHeaders, headers);
            us = 32768;
            ParseHeaderFields();
        }
        public string GetRequestedMicAlgorithms() {
            return requestedMicAlgorithms;
        }
        public string GetRequestedSignatureProtocol() {
            return requestedSignatureProtocol;
        }
        public int GetProcessingFlags() {
            return us;
        }
        public string GetSignatureType() {
            return signatureType;
        }
        /// <summary>
        /// Attachments split out of a multipart/related body. The first part has already been
        /// removed from this list and became the payload.
        /// </summary>
        public ElementList GetAttachmentParts() {
            return state.j.GetParts();
        }
        /// <summary>
        /// Certificates gathered from certificate-exchange messages.
        /// </summary>
        public ElementList GetCemCertificates() {
            return state.hpy.GetCertificates();
        }
        public void SetFirewall(FirewallSettings settings) {
            firewall = settings;
        }
        public FirewallSettings GetFirewall() {
            return firewall;
        }
        public void SetProxy(ProxySettings2 proxy) {
            state.d.SetRequestProxy(proxy);
        }
        public ProxySettings2 GetProxy() {
            return (ProxySettings2)state.d.GetRequestProxy();
        }
        public string GetLogFilename() {
            return state.W;
        }
        public void SetLogFilename(string fileName) {
            state.W = fileName;
        }
        /// <summary>
        /// Returns false here, so OpenLog opens a new log file. An override that returns true makes
        /// OpenLog clear the log path instead.
        /// </summary>
        protected internal virtual bool IsReady() {
            return false;
        }
        /// <summary>
        /// Expands one log-name token into the buffer and returns true for a known token: AS2From,
        /// MessageId or CustomData. Other names return false and write nothing. For MessageId the
        /// id loses its angle brackets, is hashed or encoded, and is wrapped in braces;
        /// encodedMessageId keeps the result. Example: "&lt;abc@host&gt;" becomes "{" +
        /// encoded("abc@host") + "}".
        /// </summary>
        public virtual bool WriteTransactionId(TextBuffer3 buffer, string name) {
            if (EncodingHelper.EqualsIgnoreCaseText(name, "AS2From")) {
                buffer.AppendString(as2From);
            } else if (EncodingHelper.EqualsIgnoreCaseText(name, "MessageId")) {
                string id = messageId;
                int start = 0;
                // Only one leading '<' and one trailing '>' are dropped; Substring takes an end
                // index, not a length.
                if (EncodeStream.GetStringLength<string>(id, 856, 879) > 0 && DotStuffedReader.CharAt<string>(id, 0, 'ɔ', 580) == '<') {
                    start++;
                }
                int end = EncodeStream.GetStringLength<string>(id, 862, 873);
                if (DotStuffedReader.CharAt<string>(id, end - 1, 'ʇ', 663) == '>') {
                    end--;
                }
                id = EncodingHelper.Substring(id, start, end);
                if (hashLogNames) {
                    encodedMessageId = As2Sender2.ComputeHashId(id);
                } else {
                    encodedMessageId = ProfileManager.EncodePartnerName(id);
                }
                buffer.AppendString("{" + encodedMessageId + "}");
            } else if (EncodingHelper.EqualsIgnoreCaseText(name, "CustomData")) {
                buffer.AppendString(customData);
            } else {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens the per-message log when logDirectory is set, and writes a timestamp line to .log
        /// if status logging is on.
        /// </summary>
        private void OpenLog() {
            if (logDirectory == null || !(EncodeStream.GetStringLength<string>(logDirectory, 864, 855) > 0)) {
                return;
            }
            if (!IsReady()) {
                logger.OpenLogFile(this);
            } else {
                logger.ClearPath();
            }
            if (IsInList(LogOptionStatus)) {
                logger.WriteText(".log", As2Sender2.BuildTimestampLine());
            }
        }
        /// <summary>
        /// Appends what was learned about the message to .log when status logging is on. That
        /// covers the signature and encryption types, Zlib compression, the decoded file name, the
        /// attachment count and any warningText.
        /// </summary>
        private void WriteSummaryLog() {
            if (!IsInList(LogOptionStatus)) {
                return;
            }
            if (signatureType != null && EncodeStream.GetStringLength<string>(signatureType, 229, 210) > 0) {
                logger.WriteText(".log", "\r\nSignature: " + signatureType + SessionBase.NewLine);
            }
            if (encryptionType != null && EncodeStream.GetStringLength<string>(encryptionType, 85, 98) > 0) {
                logger.WriteText(".log", "\r\nEncryption: " + encryptionType + SessionBase.NewLine);
            }
            if (compressionFormat == 1) {
                logger.WriteText(".log", "\r\nCompression: Zlib\r\n");
            }
            if (da != null && EncodeStream.GetStringLength<string>(da, 474, 493) > 0) {
                logger.WriteText(".log", "\r\nFilename: " + da + SessionBase.NewLine);
            }
            if (state.j.GetParts().GetCount() > 0) {
                logger.WriteText(".log", "\r\n\tWith " + state.j.GetParts().GetCount() + " attachments.\r\n");
            }
            logger.WriteText(".log", warningText);
        }
        /// <summary>
        /// Writes the same ERROR line to .err and to .log, each only when its own log option is
        /// enabled.
        /// </summary>
        private void LogError(string message) {
            if (IsInList(LogOptionErrors)) {
                logger.WriteText(".err", "\r\nERROR: " + message + SessionBase.NewLine);
            }
            if (IsInList(LogOptionStatus)) {
                logger.WriteText(".log", "\r\nERROR: " + message + SessionBase.NewLine);
            }
        }
        /// <summary>
        /// Saves the receipt as a .mdn file next to the log: header text, a CRLF, then the body
        /// bytes. receipt must be set, and an IOException becomes error 701.
        /// </summary>
        private void LogMdn() {
            if (IsInList(LogOptionMdn)) {
                FileWrapper file = new FileWrapper(logger.GetPath() + ".mdn");
                StreamWrapper output = null;
                try {
                    output = new FileWriteStream(file, false);
                    byte[] headers = EncodingHelper.EncodeDefault(receipt.GetContent());
                    ((FileWriteStream)output).WriteBlock(headers, 0, headers.Length);
                    ((FileWriteStream)output).WriteBlock(SessionBase.crLfBytes, 0, 2);
                    ((FileWriteStream)output).WriteBlock(receipt.GetBytes(), 0, receipt.GetBytes().Length);
                } catch (IOException ex) {
                    string message = "Unable to write log file " + file.GetName() + ": " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(701, message);
                } finally {
                    if (output is FileWriteStream) {
                        try {
                            ((FileWriteStream)output).Flush();
                        } catch (IOException) {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the body source directly. ReadHeaders and Prepare then leave the HTTP context
        /// alone, because the stream is no longer null.
        /// </summary>
        public void SetRequestStream(StreamWrapper stream) {
            requestStream = stream;
        }
        /// <summary>
        /// Reads the request from the current HTTP context. The body stream is chosen by
        /// bufferRequest, and each HTTP header is copied into requestHeaders as a name/value entry.
        /// It fails with 704 when there is no context or request, and any read error becomes 703.
        /// The header fields are parsed only after the copy succeeds.
        /// </summary>
        public virtual void Prepare() {
            HttpContext context = ContextProvider.GetCurrentContext('\u001C', 'x') as HttpContext;
            if (context == null) {
                throw new ConnectionException(704, "There is not a current HTTP Context.");
            }
            object request = HttpServiceAccessor.GetRequest<HttpContext>(context, 98, 31);
            if (!(request is HttpRequest)) {
                throw new ConnectionException(704, "There is no valid HTTP session from which to read a request.");
            }
            // state.u is the trace that the debuginfo option returns.
            state.u += "[AS2Receiver] Reading request.\r\n";
            try {
                if (bufferRequest) {
                    requestStream = (StreamWrapper)RequestCaster.GetInputStream<HttpRequest>((HttpRequest)request, 153, 169);
                } else {
                    requestStream = (StreamWrapper)(Stream)new RequestStreamAdapter((HttpRequest)request);
                }
                // Clears earlier headers so the list holds this request's headers only.
                ListClearer.ClearList<ArrayList>(requestHeaders, 'Ȩ', 'ɻ');
                NameObjectCollectionBase headers = MelmeTro.api.profile_rsd.GetHeaders<HttpRequest>((HttpRequest)request, 772, 804);
                string[] keys = (string[])PgpEncryptionProcessor.GetAllKeys<NameValueCollection>((NameValueCollection)headers, 'L', 51);
                for (int i = 0; i < keys.Length; i++) {
                    string value = SignedDataStructParser.GetCollectionValue<NameValueCollection, string>((NameValueCollection)headers, keys[i], '͡', 811);
                    SessionHandler.CollectState<ArrayList, object>(requestHeaders, new TextAccumulator2(keys[i], value), 80, 53);
                }
            } catch (Exception ex) {
                throw new ConnectionException(ex, 703, ConnectionException.GetExceptionText(ex));
            }
            ParseHeaderFields();
            state.u += "[AS2Receiver] Finished reading request.\r\n";
        }
        /// <summary>
        /// Looks up one request header by name through SmimeMessage.FindHeaderValue.
        /// </summary>
        private string GetHeader(string name) {
            return SmimeMessage.FindHeaderValue(requestHeaders, name);
        }
        /// <summary>
        /// Copies the header values this class uses into fields. Disposition-Notification-Options
        /// is split into requestedSignatureProtocol and requestedMicAlgorithms.
        /// </summary>
        protected internal void ParseHeaderFields() {
            if (!TextHelper2.Matches<string, string>(as2FromHeaderName, "", 71, 112)) {
                as2From = As2Sender2.UnquoteValue(GetHeader(as2FromHeaderName));
                as2To = As2Sender2.UnquoteValue(GetHeader(as2ToHeaderName));
                as2VersionIncoming = GetHeader(as2VersionHeaderName);
            }
            messageId = GetHeader("Message-Id");
            dispositionNotificationTo = GetHeader("Disposition-Notification-To");
            receiptDeliveryOption = GetHeader("Receipt-delivery-option");
            subjectHeader = GetHeader("Subject");
            dw = GetHeader("Content-Type");
            string options = GetHeader("Disposition-Notification-Options");
            // Example: options "signed-receipt-protocol=optional, pkcs7-signature;
            // signed-receipt-micalg=optional, sha1" give "optional, pkcs7-signature" here, because
            // the value stops at the first ';' or CR.
            requestedSignatureProtocol = ExtractParameter(options, 0, "signed-receipt-protocol=", ";\r");
            requestedMicAlgorithms = ExtractParameter(options, 0, "signed-receipt-micalg=", ";\r");
            ediintFeatures = GetHeader("EDIINT-Features");
        }
        /// <summary>
        /// Handles one configuration option. Each branch either answers a value request with the
        /// current setting as text or applies the new value, and then returns "". Branches whose
        /// condition includes IsValueRequest are query-only; setting them falls through to the base
        /// class. Proxy, buffer and firewall names are delegated to state.d, and unknown names go
        /// to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            if (option.Is("AcceptAnySignerCert")) {
                if (option.IsValueRequest()) {
                    return "" + GetAcceptAnySignerCert();
                }
                SetAcceptAnySignerCert(option.AsBool());
            } else if (option.Is("AcceptAnySSLServerCert") || option.Is("AcceptAnyServerCert")) {
                if (option.IsValueRequest()) {
                    return "" + acceptAnyServerCert;
                }
                acceptAnyServerCert = option.AsBool();
            } else if (option.Is("AssumeEncrypted")) {
                if (option.IsValueRequest()) {
                    return "" + assumeEncrypted;
                }
                assumeEncrypted = option.AsBool();
            } else if (option.Is("AssumeSigned")) {
                if (option.IsValueRequest()) {
                    return "" + assumeSigned;
                }
                assumeSigned = option.AsBool();
            } else if (option.Is("AsyncMDNClientAuth")) {
                if (option.IsValueRequest()) {
                    return "" + state.F;
                }
                state.F = option.AsBool();
            } else if (option.Is("User")) {
                if (option.IsValueRequest()) {
                    return state.S;
                }
                state.S = option.AsRawText();
            } else if (option.Is("Password")) {
                if (option.IsValueRequest()) {
                    return state.t;
                }
                state.t = option.AsRawText();
            } else if (option.Is("AuthScheme")) {
                if (option.IsValueRequest()) {
                    return "" + matchIndex;
                }
                matchIndex = option.AsInt();
            } else if (option.Is("MaxParts")) {
                if (option.IsValueRequest()) {
                    return "" + state.j.GetSigningCertificate2();
                }
                state.j.SetPartCount(option.AsInt());
            } else if (option.Is("AS2Version") || option.Is("AS2VersionOutgoing")) {
                if (option.IsValueRequest()) {
                    return GetAs2Version();
                }
                ParseInt(option.AsRawText());
            } else if (option.Is("AS2VersionIncoming") && option.IsValueRequest()) {
                return GetMessageText();
            } else if (option.Is("data-dir")) {
                state.I = option.AsRawText();
            } else if (option.Is("debuginfo")) {
                return state.u;
            } else if (option.Is("DecodeQuotedPrintable")) {
                if (option.IsValueRequest()) {
                    return "" + decodeQuotedPrintable;
                }
                decodeQuotedPrintable = option.AsBool();
            } else if (option.Is("EncryptionAlgorithm") && option.IsValueRequest()) {
                return OidTable.OidToName(GetSender());
            } else if (option.Is("EncryptionType") && option.IsValueRequest()) {
                return ThrowPendingErrors();
            } else if (option.Is("ErrorProcessingFlags")) {
                if (option.IsValueRequest()) {
                    return "" + GetFileName();
                }
                SetPort(option.AsInt());
            } else if (option.Is("ErrorReportingFlags")) {
                if (option.IsValueRequest()) {
                    return "" + GetErrorReportingFlags();
                }
                SetErrorReportingFlags(option.AsInt());
            } else if (option.Is("FileName") && option.IsValueRequest()) {
                return da;
            } else if (option.Is("InSitu-Archive-Dir")) {
                dk = option.AsRawText();
            } else if (option.Is("InSitu-Log-Dir")) {
                dL = option.AsRawText();
            } else if (option.Is("InSitu-MyId")) {
                inSituMyId = option.AsRawText();
            } else if (option.Is("InSitu-Payload-Dir")) {
                dC = option.AsRawText();
            } else if (option.Is("InSitu-Request-Dir")) {
                inSituRequestDir = option.AsRawText();
                inSituTest = new InSituTest();
            } else if (option.Is("InSitu-Status-Dir")) {
                state.O = option.AsRawText();
            } else if (option.Is("LogOptions")) {
                if (option.IsValueRequest()) {
                    return GetLogOptions();
                }
                // The LogOptions text passes through EncodeValue before it is stored; IsInList
                // searches the stored form.
                SetLogOptions(TransferEventsBase.EncodeValue<string>(option.AsRawText(), 'ʒ', 649));
            } else if (option.Is("MDNMessageId")) {
                if (option.IsValueRequest()) {
                    return GetSigningCertificate();
                }
                SetSubject(option.AsString());
            } else if (option.Is("MDNMICAlgorithm")) {
                if (option.IsValueRequest()) {
                    return "" + GetMdnMicAlgorithm();
                }
                SetMdnMicAlgorithm(option.AsInt());
            } else if (option.Is("MDNReportingUA")) {
                if (option.IsValueRequest()) {
                    return GetReportingUa();
                }
                SetReportingUa(option.AsString());
            } else if (option.Is("MDNSendingMode")) {
                if (option.IsValueRequest()) {
                    return "" + GetMdnSendingMode();
                }
                SetMdnSendingMode(option.AsInt());
            } else if (option.Is("MDNWarning")) {
                if (option.IsValueRequest()) {
                    return GetMdnWarning();
                }
                SetMdnWarning(option.AsString());
            } else if (option.Is("ProcessingError")) {
                // Querying reports whether any bit of us is set, 32768 included. Setting true adds
                // the unexpected-error bit 128, and setting false clears every bit.
                if (option.IsValueRequest()) {
                    return "" + (us != 0);
                }
                if (option.AsBool()) {
                    us |= 128;
                } else {
                    us = 0;
                }
            } else if (option.Is("ProcessMIMEHeaders")) {
                if (option.IsValueRequest()) {
                    return "" + processMimeHeaders;
                }
                processMimeHeaders = option.AsBool();
            } else if (option.Is("ProxyAuthorization")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxyAuthScheme")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxyPassword")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxyPort")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxyServer")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxySSL")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("ProxyUser")) {
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("AsyncMDNTimeout")) {
                if (option.IsValueRequest()) {
                    return "" + state.d.GetTimeoutSeconds();
                }
                state.d.SetTimeout(option.AsInt());
            } else if (option.Is("UseIPv6")) {
                if (option.IsValueRequest()) {
                    return "" + ((ProxyClient)state.d).GetDefaultHost();
                }
                state.d.SetConnected(option.AsBool());
            } else if (option.Is("SSLEnabledProtocols")) {
                if (option.IsValueRequest()) {
                    return state.d.ApplyConfigProperty(option);
                }
                state.d.ApplyConfigProperty(option);
            } else if (option.Is("RequireAS2To")) {
                if (option.IsValueRequest()) {
                    return requiredAs2To;
                }
                requiredAs2To = option.AsRawText();
            } else if (option.Is("ReceiptSigningProtocol")) {
                if (option.IsValueRequest()) {
                    return "" + GetReceiptSigningProtocol();
                }
                SetReceiptSigningProtocol(option.AsInt());
            } else if (option.Is("RequestFile")) {
                if (option.IsValueRequest()) {
                    return "" + requestFile;
                }
                requestFile = option.AsRawText();
            } else if (option.Is("RequestedMICAlgorithms") && option.IsValueRequest()) {
                return GetRequestedMicAlgorithms();
            } else if (option.Is("RequestedSignatureProtocol") && option.IsValueRequest()) {
                return GetRequestedSignatureProtocol();
            } else if (option.Is("RequireEncrypt")) {
                if (option.IsValueRequest()) {
                    return "" + state.R;
                }
                state.R = option.AsBool();
            } else if (option.Is("RequireSign")) {
                if (option.IsValueRequest()) {
                    return "" + requireSign;
                }
                requireSign = option.AsBool();
            } else if (option.Is("SenderSignatureAlgorithm")) {
                if (option.IsValueRequest()) {
                    return GetSenderSignatureAlgorithm();
                }
                SetSenderSignatureAlgorithm(option.AsRawText());
            } else if (option.Is("SignatureType") && option.IsValueRequest()) {
                return GetSignatureType();
            } else if (option.Is("SignWithSecondary")) {
                if (option.IsValueRequest()) {
                    return "" + state.y;
                }
                state.y = option.AsBool();
            } else if (option.Is("SMTPFrom")) {
                if (option.IsValueRequest()) {
                    return dq;
                }
                dq = option.AsRawText();
            } else if (option.Is("SMTPServer")) {
                if (option.IsValueRequest()) {
                    return smtpServer;
                }
                smtpServer = option.AsRawText();
            } else if (option.Is("SMTPSubject") || option.Is("ResponseSubject")) {
                if (option.IsValueRequest()) {
                    return state.l;
                }
                state.l = option.AsRawText();
            } else if (option.Is("UseCryptoAPI")) {
                if (option.IsValueRequest()) {
                    return "" + useCryptoApi;
                }
                useCryptoApi = option.AsBool();
            } else if (option.Is("UseStatusCodeOnly")) {
                if (option.IsValueRequest()) {
                    return "" + state.M;
                }
                state.M = option.AsBool();
            } else if (option.Is("DecodeTempDirectory")) {
                if (option.IsValueRequest()) {
                    return decodeTempDirectory;
                }
                decodeTempDirectory = option.AsRawText();
            } else if (option.Is("CloseStreamAfterProcessing")) {
                if (option.IsValueRequest()) {
                    return "" + closeStreamAfterProcessing;
                }
                closeStreamAfterProcessing = option.AsBool();
            } else if (option.Is("BufferRequest")) {
                if (option.IsValueRequest()) {
                    return "" + bufferRequest;
                }
                bufferRequest = option.AsBool();
            } else if (option.Is("EncodedMessageId")) {
                if (option.IsValueRequest()) {
                    return "" + encodedMessageId;
                }
                encodedMessageId = option.AsRawText();
            } else if (option.Is("FirewallData")) {
                return state.d.ApplyConfigProperty(option);
            } else if (option.Is("InBufferSize")) {
                return state.d.ApplyConfigProperty(option);
            } else if (option.Is("OutBufferSize")) {
                return state.d.ApplyConfigProperty(option);
            } else if (option.Is("HashLogNames")) {
                if (option.IsValueRequest()) {
                    return "" + hashLogNames;
                }
                hashLogNames = option.AsBool();
            } else if (option.Is("DetectDuplicates")) {
                if (option.IsValueRequest()) {
                    return "" + ayu;
                }
                ayu = option.AsBool();
            } else if (option.Is("WarnOnMDNFailure")) {
                if (option.IsValueRequest()) {
                    return "" + state.g;
                }
                state.g = option.AsBool();
            } else if (option.Is("NormalizeMIC")) {
                if (option.IsValueRequest()) {
                    return "" + state.p;
                }
                state.p = option.AsBool();
            } else if (option.Is("LogDebug")) {
                if (option.IsValueRequest()) {
                    return "" + logger.IsEnabled();
                }
                logger.SetEnabled(option.AsBool());
            } else if (option.Is("LogHeadersToSeparateFile")) {
                if (option.IsValueRequest()) {
                    return "" + logHeadersToSeparateFile;
                }
                logHeadersToSeparateFile = option.AsBool();
            } else if (option.Is("LogFilename")) {
                if (option.IsValueRequest()) {
                    return GetLogFilename();
                }
                SetLogFilename(option.AsString());
            } else if (option.Is("ETag") && option.IsValueRequest()) {
                string etag = GetETag();
                return etag != null ? etag : "";
            } else if (option.Is("CEMCertDir")) {
                if (option.IsValueRequest()) {
                    return GetCemCertDir();
                }
                SetCemCertDir(option.AsRawText());
            } else if (option.Is("InvalidFilenameMDNAction")) {
                if (option.IsValueRequest()) {
                    return "" + invalidFilenameAction;
                }
                invalidFilenameAction = option.AsInt();
            } else if (option.Is("SignerCertType")) {
                if (option.IsValueRequest()) {
                    return "" + uo;
                }
                uo = option.AsInt();
            } else if (option.Is("CertificateType")) {
                if (option.IsValueRequest()) {
                    return "" + uE;
                }
                uE = option.AsInt();
            } else if (option.Is("SSLAcceptServerCertType")) {
                if (option.IsValueRequest()) {
                    return "" + uy;
                }
                uy = option.AsInt();
            } else if (option.Is("RequestType") && option.IsValueRequest()) {
                return "" + requestType;
            } else if (option.Is("CEMRequestId") && option.IsValueRequest()) {
                return state.hpy.GetReceiverId();
            } else if (option.Is("CustomData")) {
                if (option.IsValueRequest()) {
                    return customData;
                }
                customData = option.AsString();
            } else if (option.Is("OverwriteCEMCerts")) {
                if (option.IsValueRequest()) {
                    return "" + state.X;
                }
                state.X = option.AsBool();
            } else {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }
        /// <summary>
        /// Stores the trusted server certificate in the slot uy selects.
        /// </summary>
        public void SetSslAcceptServerCert(CertificateRecord cert) {
            if (uy == 1) {
                state.A = cert;
            } else {
                sslAcceptServerCert = cert;
            }
        }
        public CertificateRecord GetSslAcceptServerCert() {
            if (uy == 1) {
                return state.A;
            } else {
                return sslAcceptServerCert;
            }
        }
        public string GetRestartDirectory() {
            return restartDirectory;
        }
        public void SetRestartDirectory(string directory) {
            restartDirectory = directory;
        }
        /// <summary>
        /// Loads an aggregate profile text and applies it with ApplyProfile.
        /// </summary>
        public void ImportProfile(string profileData) {
            ProfileManager profile = new ProfileManager(null, this);
            profile.ImportAggregateProfile(profileData);
            ApplyProfile(profile);
        }
        /// <summary>
        /// This receiver ignores these notifications.
        /// </summary>
        public void OnMessage(int code, string text) {
        }
        public void WriteRecord(string name, int index, string value) {
        }
        public void OnData(int code, string text) {
        }
        public void ClearRow(int row) {
        }
        /// <summary>
        /// Forwards result messages, such as the 306 certificate-file warnings from ProcessCem, to
        /// the owner when one is set.
        /// </summary>
        public override void OnResult(int code, string text) {
            if (state.B != null) {
                state.B.ForwardQZ(code, text);
            }
        }
        /// <summary>
        /// Raised by ProcessCem for a certificate-exchange request, with the request id and the
        /// sending partner.
        /// </summary>
        public void RaiseCemRequest(string requestId, string partner) {
            if (state.B != null) {
                state.B.ForwardOu(requestId, partner);
            }
        }
        /// <summary>
        /// Raised by ProcessCem for a certificate-exchange response.
        /// </summary>
        public void RaiseCemResponse(string requestId, string partner) {
            if (state.B != null) {
                state.B.ForwardOQ(requestId, partner);
            }
        }
        /// <summary>
        /// Decoder callback for a problem with the payload file name. The owner first sees the name
        /// and may change the duplicate flag. Certificate-exchange messages and action 0 ignore the
        /// problem. Action 1 sets a warning and logs it, keeping the generated name. Action 2 sets
        /// bit 256, 512 or 1024 and throws unless that bit is in uD. A duplicate outranks an
        /// illegal name, which outranks a missing one.
        /// </summary>
        public void WriteFlags(string fileName, string originalName, bool isEmpty, bool isIllegal, bool isDuplicate) {
            // A one-element array carries the flag through the owner's handler so the handler can
            // change it.
            bool[] duplicate = new[] { isDuplicate };
            RaiseFileNameCheck(fileName, originalName, duplicate);
            isDuplicate = duplicate[0];
            bool skip;
            if (!isCemMessage) {
                skip = invalidFilenameAction == 0;
            } else {
                skip = true;
            }
            if (!skip) {
                if (invalidFilenameAction == 1) {
                    if (isDuplicate) {
                        SetMdnWarning("Duplicate-filename-encountered, unique filename generated");
                        logger.WriteText(".log", "Duplicate document detected, unique filename generated.\r\n");
                    } else if (isIllegal) {
                        SetMdnWarning("Illegal filename, unique filename generated");
                        logger.WriteText(".log", "Illegal filename, unique filename generated.\r\n");
                    } else if (isEmpty) {
                        SetMdnWarning("Filename for payload not provided, unique filename generated");
                        logger.WriteText(".log", "Filename for payload not provided, unique filename generated.\r\n");
                    }
                } else if (invalidFilenameAction == 2) {
                    // Example: action 2, isIllegal true and uD = 512 add 512 to us without
                    // throwing. The receipt then reads "failed/Failure: Illegal filename, payload
                    // rejected", unless a higher-ranked bit is also set.
                    if (isDuplicate) {
                        us |= 256;
                        if ((uD & 256) == 0) {
                            throw new RasDialException(776, "Duplicate filename.");
                        }
                    } else if (isIllegal) {
                        us |= 512;
                        if ((uD & 512) == 0) {
                            throw new RasDialException(777, "Do not accept illegal filename.");
                        }
                    } else if (isEmpty) {
                        us |= 1024;
                        if ((uD & 1024) == 0) {
                            throw new RasDialException(778, "Do not accept empty filename.");
                        }
                    }
                }
            }
        }
        public void RaiseFileNameCheck(string fileName, string originalName, bool[] isDuplicate) {
            if (state.B != null) {
                state.B.ForwardUs(fileName, originalName, isDuplicate);
            }
        }
        /// <summary>
        /// Forwards a categorized message to the owner when one is set.
        /// </summary>
        public void ReportMessage(string category, string name, string text) {
            if (state.B != null) {
                state.B.ForwardUC(category, name, text);
            }
        }
        public void ReportProgress(string name, string text) {
            if (state.B != null) {
                state.B.ForwardOi(name, text);
            }
        }
        public void WriteText(string name, string value) {
        }
        public void OnFlags(string name, bool[] flags) {
        }
        public void OnDetails(string a, string b, string c, string d, string e, bool flag) {
        }
        public void RemoveColumn(int column) {
        }
        public void OnFile(string name, int index, string value) {
        }
        public void WriteBlock(int code, long offset, int length, byte[] data) {
        }
        /// <summary>
        /// Forwards a plain text message to the owner when one is set.
        /// </summary>
        public void NotifyMessage(string text) {
            if (state.B != null) {
                state.B.ForwardUN(text);
            }
        }
        /// <summary>
        /// Decides whether a server certificate presented during a post is trusted. A byte match
        /// with sslAcceptServerCert, or otherwise with state.A, sets accept[0] to true. The owner
        /// then sees the certificate and the flag and may change it. With no match and no owner,
        /// accept[0] keeps the value the caller passed.
        /// </summary>
        public void NotifyAttachments(byte[] certData, string subject, string issuer, string serial, bool[] accept) {
            bool differs;
            if (sslAcceptServerCert != null) {
                differs = !EncodingHelper.CertificatesEqual(certData, sslAcceptServerCert.GetExportData());
            } else {
                differs = true;
            }
            if (!differs) {
                accept[0] = true;
            }
            bool differsSecondary;
            if (!accept[0] && state.A != null) {
                differsSecondary = !EncodingHelper.CertificatesEqual(certData, state.A.GetExportData());
            } else {
                differsSecondary = true;
            }
            if (!differsSecondary) {
                accept[0] = true;
            }
            if (state.B != null) {
                state.B.ForwardJ(certData, subject, issuer, serial, accept);
            }
        }

        /// <summary>
        /// Sends a finished receipt to an asynchronous target. The URL, data and headers must all
        /// be present, or it fails with 772. An http URL is posted with state.d, a mailto: address
        /// is mailed through smtpServer, and any other value fails with an unrecognized-option
        /// error.
        /// </summary>
        public void SendAsyncMdn(string url, byte[] data, string headers) {
            if (url == null) {
                throw new ConnectionException(772, "Could not send Async MDN: you must specify the URL.");
            }
            if (data == null || data.Length == 0) {
                throw new ConnectionException(772, "Could not send Async MDN: you must specify the receipt to be sent.");
            }
            if (headers == null || EncodeStream.GetStringLength<string>(headers, 106, 93) == 0) {
                throw new ConnectionException(772, "Could not send Async MDN: you must specify the receipt headers to be sent.");
            }
            // This branch posts the receipt. Missing engines are created again, and the
            // RecordToFile setting is copied across.
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(url, 'ǣ', 504), "http", SessionBase.CodeRecordError, 279)) {
                try {
                    if (state.d == null) {
                        state.d = new ISoapClientEngine(this, syncObject);
                    }
                    state.d.GetConfigValue("RecordToFile=" + GetConfigValue("RecordToFile"));
                    ((ProxyClient)state.d).hasListener = true;
                    // Credentials are sent only when a user name is configured; the password and
                    // AuthScheme go with it.
                    if (state.S != null && !EncodingHelper.EqualsIgnoreCaseText(state.S, "")) {
                        state.d.SetRequestAuthScheme(matchIndex);
                        state.d.SetRequestUser(state.S);
                        state.d.SetRequestPassword(state.t);
                    }
                    state.d.SetAcceptAnyServerCertificate(acceptAnyServerCert);
                    state.d.SetTrustedServerCertificate(sslAcceptServerCert);
                    state.d.SetSslClientCertificate(state.N);
                    state.d.ApplyFirewallSettings(firewall);
                    // A Date header is added when it can be formatted; a formatting failure leaves
                    // the headers as they were.
                    try {
                        headers = headers + "Date: " + As2Sender2.GetHttpDate() + SessionBase.NewLine;
                    } catch (Exception) {
                    }
                    state.d.SetExtraHeaders(headers);
                    state.d.SetRequestPostData(data);
                } catch (Exception ex) {
                    throw new ConnectionException(762, "Could not configure asynchronous post: " + ConnectionException.GetExceptionText(ex));
                }
                // Configuration and posting fail separately, with their own messages, both under
                // 762.
                try {
                    state.d.DoPost(url);
                } catch (Exception ex) {
                    throw new ConnectionException(762, "Unable to post asynchronous receipt: " + ConnectionException.GetExceptionText(ex));
                }
            } else if (TextHelper2.Matches<string, string>(url, "mailto:", 110, 86)) {
                if (TextHelper2.Matches<string, string>(smtpServer, "", 790, 801)) {
                    throw new ConnectionException(761, "Could not mail asynchronous receipt: you must specify a mail server.");
                }
                if (TextHelper2.Matches<string, string>(dq, "", 279, 288)) {
                    throw new ConnectionException(761, "Could not mail asynchronous receipt: you must specify smtpFrom.");
                }
                try {
                    // Everything after the seven characters of "mailto:" is the recipient address.
                    string recipient = EncodingHelper.SubstringFrom(url, 7);
                    SmtpSession mail = new SmtpSession(null, this);
                    ((ProxyClient)mail).SetHeaderText(smtpServer);
                    mail.SetFrom(dq);
                    mail.SetOtherHeaders(headers);
                    mail.SetBodyBytes(data);
                    mail.SetToAddress(recipient);
                    mail.Quit();
                } catch (ConnectionException ex) {
                    throw new ConnectionException(761, "Could not mail asynchronous receipt: " + ex.Describe());
                }
            } else {
                throw new ConnectionException(SessionBase.CodeAborted, "Unrecognized value for ReceiptDeliveryOption: " + receiptDeliveryOption);
            }
        }

        /// <summary>
        /// Delivers the outcome over the channel the partner asked for. Without
        /// Disposition-Notification-To there is only a 200 OK. With it and an empty
        /// Receipt-delivery-option, the receipt itself becomes the HTTP response. With both, a 200
        /// OK goes out now and the receipt goes to the asynchronous target. Send failures are
        /// logged and kept, passed to FinishInSitu, and thrown only afterwards, so InSitu status
        /// files still record them. CreateReceipt must run first.
        /// </summary>
        public virtual void SendResponse() {
            ConnectionException error = null;
            bool acknowledge = false;
            if (EncodingHelper.IsNullOrEmpty(dispositionNotificationTo)) {
                if (IsInList(LogOptionStatus)) {
                    if (ayv) {
                        logger.WriteText(".log", "Request was already acknowledged. No response to send.\r\n");
                    } else {
                        logger.WriteText(".log", "200 OK returned to client (no receipt requested).\r\n");
                    }
                }
                // If SendMdnHttp already ran for this request, ayv is true and the acknowledgement
                // is skipped; only the log line changes.
                acknowledge = !ayv;
            }
            if (!TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 825, 782)) {
                if (IsInList(LogOptionStatus)) {
                    if (ayv) {
                        logger.WriteText(".log", "200 OK already returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.\r\n");
                    } else {
                        logger.WriteText(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.\r\n");
                    }
                }
                acknowledge = !ayv;
            }
            if (acknowledge) {
                SendMdnHttp();
            }
            // The receipt is logged before it is delivered, so the .mdn file exists even when
            // delivery then fails.
            LogMdn();
            // Synchronous receipt: the receipt's header text is parsed into name/value pairs for
            // the response, followed by the body bytes.
            if (!TextHelper2.Matches<string, string>(dispositionNotificationTo, "", 763, 716) && TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 802, 789)) {
                HttpContext context = ContextProvider.GetCurrentContext('ʝ', '˹') as HttpContext;
                if (context == null) {
                    throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
                }
                HttpResponse httpResponse = ArchiveComponent2.e<HttpContext>(context, 794, 785) as HttpResponse;
                if (httpResponse == null) {
                    throw new ConnectionException(721, "There is no HTTP session in which to send a response.");
                }
                if (receipt == null) {
                    throw new ConnectionException(705, "There is no receipt to send.");
                }
                try {
                    MessageParser2 parser = new MessageParser2();
                    parser.SetText(receipt.GetContent());
                    parser.Parse();
                    for (int i = 0; i < parser.Count(); i++) {
                        AtanFunction.W<string, HttpResponse, string>(httpResponse, parser.GetName(i), parser.GetValue(i), 530, 'ɻ');
                    }
                    // Content-Length counts the body bytes only; the headers are sent separately.
                    AtanFunction.W<string, HttpResponse, string>(httpResponse, "Content-Length", "" + receipt.GetBytes().Length, 675, 'ˊ');
                    httpResponse.BinaryWrite(receipt.GetBytes());
                    httpResponse.Flush();
                    // A failure while finishing the request comes after the receipt is flushed, so
                    // it is only logged and never reaches error.
                    try {
                        ArchiveWriter3.FinishRequest<HttpApplication>(ConnectorAssembly.S<HttpContext>(context, 885, '͐'), 231, 148);
                    } catch (Exception ex) {
                        // With WarnOnMDNFailure on, delivery problems go to a .wrn file instead of
                        // the error logs.
                        if (state.g) {
                            logger.WriteText(".wrn", "Error in closing response: " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 299, 376));
                        } else {
                            LogError("Error in closing response: " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 977, 898));
                        }
                    }
                } catch (Exception ex) {
                    if (state.g) {
                        logger.WriteText(".wrn", ConnectionException.GetExceptionText(ex));
                    } else {
                        LogError(ConnectionException.GetExceptionText(ex));
                    }
                    if (ex is ConnectionException) {
                        error = (ConnectionException)ex;
                    } else {
                        error = new ConnectionException(ex, 771, "Cannot send response: " + ConnectionException.GetExceptionText(ex));
                    }
                }
            } else if (!TextHelper2.Matches<string, string>(dispositionNotificationTo, "", 718, 761) && !TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 629, 578)) {
                try {
                    SendAsyncMdn(receiptDeliveryOption, receipt.GetBytes(), receipt.GetContent());
                    if (IsInList(LogOptionStatus)) {
                        logger.WriteText(".log", "Asynchronous receipt delivered successfully.\r\n");
                    }
                } catch (Exception ex) {
                    if (logger.IsPathSet()) {
                        string message = "FAILURE delivering asynchronous receipt: " + ConnectionException.GetExceptionText(ex);
                        logger.WriteText(".debug", state.u);
                        logger.WriteText(".debug", FileUtils.ExceptionText(ex));
                        if (IsInList(LogOptionStatus)) {
                            logger.WriteText(".log", message);
                        }
                        if (IsInList(LogOptionErrors)) {
                            logger.WriteText(state.g ? ".wrn" : ".err", message);
                        }
                    }
                    if (ex is ConnectionException) {
                        error = (ConnectionException)ex;
                    } else {
                        error = new ConnectionException(ex, 771, "Exception: " + ConnectionException.GetExceptionText(ex));
                    }
                }
            }
            // InSitu status is written before the error is thrown, so a failed send still produces
            // its _N file.
            if (inSituResult != null) {
                FinishInSitu(error);
            } else {
                state.u += "[AS2Receiver] Not doing InSitu currently.\r\n";
            }
            if (error != null) {
                throw error;
            }
        }

        /// <summary>
        /// Returns the value of a name=value parameter in text, searching from start. The value
        /// runs from just after the name to the earliest of the delimiter characters, or to the end
        /// of the text; a missing name gives "". Example: name "protocol=\"" and delimiters "\"" on
        /// "multipart/signed; protocol=\"application/pkcs7-signature\"" give
        /// application/pkcs7-signature.
        /// </summary>
        private static string ExtractParameter(string text, int start, string name, string delimiters) {
            int index = EventSinkBase6.FindIndexOf<string, string>(TransferEventsBase.EncodeValue<string>(text, '\u000B', 16), TransferEventsBase.EncodeValue<string>(name, '\u0091', 138), start, 68, '<');
            if (index == -1) {
                return "";
            } else {
                int valueStart = index + EncodeStream.GetStringLength<string>(name, 516, 563);
                int valueEnd = EncodeStream.GetStringLength<string>(text, 312, 271);
                for (int i = 0; i < delimiters.Length; i++) {
                    int delimiterIndex = SearchHelper.FindIndex<string>(text, DotStuffedReader.CharAt<string>(delimiters, i, '˾', 750), valueStart, 153, 193);
                    if (delimiterIndex != -1 && valueEnd > delimiterIndex) {
                        valueEnd = delimiterIndex;
                    }
                }
                return EncodingHelper.Substring(text, valueStart, valueEnd);
            }
        }
        /// <summary>
        /// Answers a restart probe with status 200 and a Content-Length equal to the bytes already
        /// held for that ETag, with no body. Missing HTTP context or response gives 721, and any
        /// other failure gives 771.
        /// </summary>
        private void SendRestartResponse(long length) {
            HttpContext context = ContextProvider.GetCurrentContext('ȗ', 'ɳ') as HttpContext;
            if (context == null) {
                throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
            }
            HttpResponse httpResponse = ArchiveComponent2.e<HttpContext>(context, 72, 67) as HttpResponse;
            if (httpResponse == null) {
                throw new ConnectionException(721, "There is no HTTP session in which to send a response.");
            }
            try {
                As2Sender.SetStatusCode<HttpResponse>(httpResponse, 200, 673, 'ʹ');
                AtanFunction.W<string, HttpResponse, string>(httpResponse, "Content-Length", "" + length, 73, ' ');
                httpResponse.Flush();
                try {
                    ArchiveWriter3.FinishRequest<HttpApplication>(ConnectorAssembly.S<HttpContext>(context, 793, '̼'), 8, 123);
                } catch (Exception ex) {
                    LogError("Error in closing response: " + ex.Message);
                }
            } catch (Exception ex) {
                throw new ConnectionException(771, ConnectionException.GetExceptionText(ex));
            }
        }
        /// <summary>
        /// Restores the constructor defaults and creates a fresh logger, header list, payload, part
        /// parser and HTTP client. It leaves some state alone: the rollover certificate,
        /// certificate-exchange state, isCemMessage, requestType, ediintFeatures, uo, uE, uy, the
        /// owner, the InSitu objects, and the LogFilename, CEMCertDir, InvalidFilenameMDNAction,
        /// CustomData, OverwriteCEMCerts and LogHeadersToSeparateFile settings.
        /// </summary>
        public virtual void InitializeProtocol() {
            requireSign = false;
            state.R = false;
            state.M = false;
            decodeQuotedPrintable = true;
            decodeTempDirectory = "";
            encryptionAlgorithm = "";
            incomingDirectory = "";
            warningText = "";
            mdnMessageId = null;
            requiredAs2To = "";
            restartDirectory = "";
            requestStream = null;
            state.F = false;
            state.S = "";
            state.t = "";
            matchIndex = 0;
            assumeEncrypted = false;
            assumeSigned = false;
            requestFile = "";
            state.h = LogOptionAll;
            micAlgorithm = 0;
            receiptSigningProtocol = 0;
            mdnSendingMode = 0;
            compressionFormat = 0;
            base.sendBuffer = null;
            isMultipartRelated = false;
            as2VersionOutgoing = "1.2";
            as2From = "";
            as2To = "";
            as2VersionIncoming = "";
            encodedMessageId = "";
            messageId = "";
            dispositionNotificationTo = "";
            receiptDeliveryOption = "";
            subjectHeader = "";
            requestedSignatureProtocol = "";
            requestedMicAlgorithms = "";
            senderSignatureAlgorithm = "";
            logDirectory = "";
            logFilePrefix = "";
            logger = new LogFile();
            receipt = null;
            state.c = new ElementList();
            mdnHeaderValues = new ElementList();
            pattern = "";
            response = "";
            uD = 0;
            ua = 0;
            us = 32768;
            state.K = false;
            signingCert = null;
            signingCertAlt = null;
            state.E = null;
            secondarySigningCert = null;
            signerCert = null;
            secondarySignerCert = null;
            state.N = null;
            sslAcceptServerCert = null;
            state.A = null;
            acceptAnyServerCert = false;
            state.y = false;
            processMimeHeaders = true;
            hashLogNames = false;
            ayu = false;
            state.g = false;
            encryptionType = "";
            signatureType = "";
            da = "";
            payloadFileName = "";
            payload = new MimeEnvelope();
            state.I = null;
            dw = "";
            state.l = "Message Disposition Notification";
            smtpServer = "";
            dq = "";
            state.u = "";
            inSituMyId = "";
            inSituRequestDir = "";
            dL = "";
            state.O = "";
            dk = "";
            dC = "";
            requestHeaders = new ElementList();
            requestData = SessionBase.emptyBytes;
            ayv = false;
            useCryptoApi = false;
            as2FromHeaderName = "AS2-From";
            as2ToHeaderName = "AS2-To";
            as2VersionHeaderName = "AS2-Version";
            featuresHeaderName = "EDIINT-Features";
            closeStreamAfterProcessing = true;
            bufferRequest = true;
            firewall = new FirewallSettings();
            state.d = null;
            state.j = null;
            smimeReader = null;
            state.p = false;
            state.j = new ServiceChannel(syncObject);
            state.d = new ISoapClientEngine(this, syncObject);
            state.d.SetBufferSize(262144);
        }
        /// <summary>
        /// Answers the HTTP request with 200 OK when no synchronous receipt is due. It returns at
        /// once when Disposition-Notification-To is set and Receipt-delivery-option is empty,
        /// because SendResponse then writes the receipt as the response instead.
        /// </summary>
        public void SendMdnHttp() {
            if (dispositionNotificationTo != null && EncodeStream.GetStringLength<string>(dispositionNotificationTo, 830, 777) > 0 && TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 222, 233)) {
                return;
            }
            HttpContext context = ContextProvider.GetCurrentContext('\u0086', 'â') as HttpContext;
            if (context == null) {
                throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
            }
            HttpResponse httpResponse = ArchiveComponent2.e<HttpContext>(context, 724, 735) as HttpResponse;
            if (httpResponse == null) {
                throw new ConnectionException(721, "There is no HTTP session in which to send a response.");
            }
            if (IsInList(LogOptionStatus)) {
                if (EncodingHelper.IsNullOrEmpty(dispositionNotificationTo)) {
                    logger.WriteText(".log", "200 OK returned to client (no receipt requested).\r\n");
                } else if (!TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 221, 234)) {
                    logger.WriteText(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + receiptDeliveryOption + " requested.");
                }
            }
            try {
                try {
                    As2Sender.SetStatusCode<HttpResponse>(httpResponse, 200, 384, 'Ƙ');
                    // UseStatusCodeOnly sends an empty body with Content-Length 0; otherwise the
                    // body is the six bytes "200 OK".
                    if (!state.M) {
                        AtanFunction.W<string, HttpResponse, string>(httpResponse, "Content-Length", "6", 832, '̩');
                        httpResponse.Write("200 OK");
                    } else {
                        AtanFunction.W<string, HttpResponse, string>(httpResponse, "Content-Length", "0", 315, 'Œ');
                    }
                    httpResponse.Flush();
                    // A failure to complete the request is only logged, because the status and
                    // body are already flushed.
                    try {
                        ConnectorAssembly.S<HttpContext>(context, 623, 'Ɋ').CompleteRequest();
                    } catch (Exception ex) {
                        LogError("Error in closing response: " + ex.Message);
                    }
                } catch (Exception ex) {
                    throw new ConnectionException(771, ConnectionException.GetExceptionText(ex));
                }
            } finally {
                ayv = true;
            }
        }

        /// <summary>
        /// Decodes a signed, encrypted or compressed body with a new SmimeReader. Failures from the
        /// reader are mapped to bits in us and to errors, unless uD suppresses them. Afterwards it
        /// records the encryption, compression and signature found, checks the signer certificate,
        /// stores the MIC in base.sendBuffer, and detects multipart/related, AsyncMDN-like and
        /// certificate-exchange content. output is the caller-supplied stream from payload, or
        /// null.
        /// </summary>
        private void ProcessSmime(StreamWrapper output) {
            // The reader is told whether encryption and a signature are required, so it can reject
            // a message that lacks them.
            smimeReader = new SmimeReader((IFileErrorSink)this, syncObject, output, true, state.R, requireSign);
            smimeReader.SetMasterThread(IsMasterThread());
            string micName = GetMicAlgorithmName();
            bool hasMicName = !TextHelper2.Matches<string, string>(micName, "", 886, 833);
            smimeReader.SetPassThrough(true);
            // Digest code 0 is used when GetMicAlgorithmName yields no algorithm; that is the
            // no-MIC case.
            smimeReader.SetDigestAlgorithm(hasMicName ? GetDigestAlgorithmCode(micName) : 0);
            // Decryption is offered signingCert and the rollover certificate; signingCertAlt and
            // state.E serve only for signing receipts.
            smimeReader.SetRecipientCert(signingCert);
            smimeReader.SetRolloverCert(state.v);
            ElementList signers = new ElementList();
            if (signerCert != null) {
                SessionHandler.CollectState<ArrayList, object>(signers, signerCert, 192, 165);
            }
            if (secondarySignerCert != null) {
                SessionHandler.CollectState<ArrayList, object>(signers, secondarySignerCert, 945, 980);
            }
            smimeReader.SetRecipients(signers);
            smimeReader.SetStrictMode(decodeQuotedPrintable);
            // The decoded payload goes to decodeTempDirectory when it is set, and to
            // incomingDirectory otherwise.
            smimeReader.SetOutputName(EncodeStream.GetStringLength<string>(decodeTempDirectory, 946, 901) > 0 ? decodeTempDirectory : incomingDirectory);
            smimeReader.SetVerifyEnabled(state.p);
            // The raw payload log is written only when payload logging is on, into a .dat file
            // next to the log.
            smimeReader.SetLogSink((IReader)(IsInList(LogOptionPayload) ? logger : null));
            if (IsInList(LogOptionPayload)) {
                smimeReader.SetContentType(logger.GetPath() + ".dat");
            }
            ConnectionException error = null;
            try {
                smimeReader.ProcessHeaders(GetRequestHeadersText(), requestStream);
                if (closeStreamAfterProcessing) {
                    smimeReader.FlushOutput();
                }
                // A certificate-exchange message is recognized by its content type in the inner
                // headers. The payload fields are filled only for other messages.
                isCemMessage = ConnectionHandlerBase2.FindTextIndex<string, string>(smimeReader.GetAttachments(), "application/ediint-cert-exchange+xml", 175, 199) >= 0;
                if (!isCemMessage) {
                    string outputFile = smimeReader.GetSigningCertificate();
                    da = outputFile;
                    payloadFileName = outputFile;
                    payload.SetData(smimeReader.GetEnvelopeBytes());
                    payload.ParseMimeType(smimeReader.HasValidHeader());
                    payload.SetFileName(smimeReader.GetEnvelopeText());
                    payload.SetCharset(payloadFileName);
                    payload.SetLabel(da);
                }
            } catch (ConnectionException ex) {
                // After a failure the rest of the body is still read through the tee, so the .req
                // log gets the whole request.
                if (requestStream is LoggingTeeStream) {
                    try {
                        byte[] buffer = new byte[262144];
                        while (requestStream.Read(buffer) > 0) ;
                    } catch (Exception) {
                    }
                }
                try {
                    smimeReader.FlushOutput();
                } catch (Exception) {
                }
                // A partly written output file is deleted, but only when a decode or incoming
                // directory made the reader write one.
                if ((EncodeStream.GetStringLength<string>(decodeTempDirectory, 376, 335) > 0 || EncodeStream.GetStringLength<string>(incomingDirectory, 126, 73) > 0) && EncodeStream.GetStringLength<string>(smimeReader.GetSigningCertificate(), 113, 70) > 0) {
                    new FileWrapper(smimeReader.GetSigningCertificate()).TryRemove();
                }
                string message = ex.Describe();
                int code = ex.ReadErrorCode();
                // Maps reader failures to status bits and receipt errors. Example: a
                // FetchException with code 447 while uD includes 1 sets us bit 1 without an error.
                // Processing then goes on, and the receipt reports decryption-failed unless ua
                // masks it. A RasDialException from the file-name callback passes through
                // unchanged.
                if (ex is FetchException) {
                    if (code == 447) {
                        us |= 1;
                        if ((uD & 1) == 0) {
                            error = new ConnectionException(ex, 712, "Unable to decrypt data: Missing data (check content-length).");
                        }
                    } else {
                        us |= 1;
                        error = new ConnectionException(ex, 712, message);
                    }
                } else if (ex is WriteException) {
                    us |= 2;
                    error = new ConnectionException(ex, 712, message);
                } else if (ex is ParseException) {
                    if (code == 201) {
                        us |= 8;
                        if ((uD & 8) == 0) {
                            error = new ConnectionException(ex, 731, "Unable to authenticate signature: " + message);
                        }
                    } else if (code == 447) {
                        us |= 4;
                        if ((uD & 4) == 0) {
                            error = new ConnectionException(ex, 732, "Unable to verify content integrity: Missing data (check content-length).");
                        }
                    } else if (code == 304) {
                        us |= 4;
                        if ((uD & 4) == 0) {
                            error = new ConnectionException(ex, 732, "Unable to write incoming file: " + message);
                        }
                    } else {
                        us |= 4;
                        if ((uD & 4) == 0) {
                            error = new ConnectionException(ex, 732, "Unable to verify content integrity: " + message);
                        }
                    }
                } else if (ex is RasDialException) {
                    error = ex;
                } else {
                    us |= 128;
                    error = new ConnectionException(ex);
                }
            }
            // These results are recorded even after a failure, so the log summary and the InSitu
            // checks still see what was found.
            if (EncodeStream.GetStringLength<string>(smimeReader.GetSigningCertificate2(), 64, 119) > 0) {
                encryptionAlgorithm = smimeReader.GenerateKeyParameters();
                encryptionType = "application/pkcs7-mime";
            }
            if (EncodeStream.GetStringLength<string>(smimeReader.GetSavedHeaders(), 300, 283) > 0) {
                compressionFormat = 1;
            }
            string signatureHeader = smimeReader.GetSignatureHeader();
            if (EncodeStream.GetStringLength<string>(signatureHeader, 616, 607) > 0) {
                senderSignatureAlgorithm = smimeReader.GetSyncObject();
                int index = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(signatureHeader, 'ͺ', 865), "multipart/signed", 366, 262);
                if (index > 0) {
                    signatureType = ExtractParameter(signatureHeader, index, "protocol=\"", "\"");
                    // A multipart/signed body needs a signer certificate. With AcceptAnySignerCert
                    // on, the one in the signature is adopted; otherwise bit 128 is set and 731
                    // becomes the error unless an earlier error is already pending.
                    if (signerCert == null && secondarySignerCert == null && state.K) {
                        signerCert = smimeReader.GetSignerCert();
                    } else if (signerCert == null && secondarySignerCert == null && !state.K) {
                        us |= 128;
                        if (error == null) {
                            error = new ConnectionException(731, "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.");
                        }
                    }
                }
            }
            // Errors are thrown only after the encryption, compression and signature details above
            // have been recorded.
            if (error != null) {
                throw error;
            }
            // The MIC computed by the reader becomes the value the receipt reports.
            base.sendBuffer = smimeReader.GetDigestIfEnabled();
            ElementList contentHeaders = new ElementList();
            MessageParser2.ParseLines(contentHeaders, smimeReader.GetAttachments());
            string contentType = SmimeMessage.FindHeaderValue(contentHeaders, "Content-Type");
            if (contentType.ToLower().IndexOf("multipart/related") != -1) {
                isMultipartRelated = true;
            }
            if (contentType.ToLower().IndexOf("disposition-notification") != -1) {
                warningText += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
            }
            if (isCemMessage) {
                ProcessCem(smimeReader.GetEnvelopeBytes(), smimeReader.GetAttachments());
            }
        }

        /// <summary>
        /// Maps a MIC algorithm name to the digest code that SmimeReader.SetDigestAlgorithm takes:
        /// sha1 1, md5 2, sha-224 3, sha-256 4, sha-384 5, sha-512 6, and anything else 0.
        /// </summary>
        private int GetDigestAlgorithmCode(string algorithm) {
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(algorithm, 'ɘ', 579), "sha1", 1011, 964)) {
                return 1;
            } else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(algorithm, 'ǝ', 454), "md5", 507, 460)) {
                return 2;
            } else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(algorithm, 'ˮ', 757), "sha-256", 599, 608)) {
                return 4;
            } else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(algorithm, 'ȥ', 574), "sha-384", 572, 523)) {
                return 5;
            } else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(algorithm, '\u0344', 863), "sha-512", 491, 476)) {
                return 6;
            } else if (algorithm.ToLower().Equals("sha-224")) {
                return 3;
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Ensures requestStream and requestHeaders are ready. Without a stream it calls Prepare,
        /// and it fails with 704 if there is still none. When no headers are known it reads bytes
        /// up to the first empty line (CRLF CRLF) and parses them. End of stream, or more than 5000
        /// bytes of headers, fails the message.
        /// </summary>
        protected internal void ReadHeaders() {
            if (requestStream == null) {
                Prepare();
            }
            if (requestStream == null) {
                throw new ConnectionException(704, "No request present.");
            }
            if (requestHeaders.GetCount() == 0) {
                ByteBuffer5 buffer = new ByteBuffer5();
                try {
                    for (bool afterLineEnd = false; ; ) {
                        int value = requestStream.ReadByte();
                        if (value == -1 || buffer.Length() > 5000) {
                            throw new ConnectionException(SessionBase.CodeAborted, "Invalid headers: no message headers.");
                        }
                        buffer.AppendInt32(value);
                        if (value == 13) {
                            value = requestStream.ReadByte();
                            buffer.AppendInt32(value);
                            // afterLineEnd is true only when the previous bytes were CRLF, so a
                            // second CRLF right after it ends the header block. Any other byte
                            // resets it.
                            if (value == 10) {
                                if (afterLineEnd) {
                                    break;
                                }
                                afterLineEnd = true;
                                continue;
                            }
                        }
                        afterLineEnd = false;
                    }
                } catch (IOException ex) {
                    throw new ConnectionException(703, "Cannot read request stream: " + ConnectionException.GetExceptionText(ex));
                }
                SetRequestHeadersText(buffer.ToText());
            }
        }
        /// <summary>
        /// Removes a "-duplicate-N" marker from a file name, so a temporary copy is stored under
        /// its original name. AddSignedElementId serves as the length bound in the loop, so for
        /// "report-duplicate-3.edi" the marker and its digits are cut, leaving "report.edi". Names
        /// without the marker come back unchanged.
        /// </summary>
        private string RemoveDuplicateSuffix(string name) {
            int index = ConnectionHandlerBase2.FindTextIndex<string, string>(name, "-duplicate-", 447, 471);
            if (index >= 0) {
                int start = index + AddSignedElementId("-duplicate-");
                int digits;
                for (digits = 0; start + digits < AddSignedElementId(name) && MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(name, start + digits, 'ͦ', 886), 958, 1003); digits++) ;
                return EncodingHelper.Substring(name, 0, index) + EncodingHelper.SubstringFrom(name, start + digits);
            } else {
                return name;
            }
        }
        /// <summary>
        /// Builds a free file path in directory for a sender-supplied name. The name is cut to its
        /// last path segment, and defaultName replaces it when empty. The name is split at its
        /// first dot so numbering goes before the extension. Example: with "in/a.b.edi" taken,
        /// "a.b.edi" becomes "in/a-duplicate-1.b.edi". The directory is prefixed as it is, so it
        /// needs its trailing separator.
        /// </summary>
        public static string GetUniqueFileName(string directory, string fileName, string defaultName) {
            fileName = GetLastPathSegment(fileName);
            if (EncodingHelper.IsNullOrEmpty(fileName)) {
                fileName = defaultName;
            }
            int dot = ConnectionHandlerBase2.FindTextIndex<string, string>(fileName, ".", 71, 47);
            string baseName;
            string extension;
            if (dot > -1) {
                baseName = directory + EncodingHelper.Substring(fileName, 0, dot);
                extension = EncodingHelper.SubstringFrom(fileName, dot);
            } else {
                baseName = directory + fileName;
                extension = "";
            }
            string result = baseName + extension;
            // If probing the file system fails, the plain name is used.
            try {
                result = FindFreeFileName(baseName, extension);
            } catch (Exception) {
            }
            return result;
        }

        /// <summary>
        /// Keeps the text after the last '/' or '\', so a sender's name cannot point outside the
        /// target directory; "." and ".." become "", and null stays null. Example: "..\\x\\y.edi"
        /// gives "y.edi".
        /// </summary>
        private static string GetLastPathSegment(string fileName) {
            if (fileName == null) {
                return fileName;
            }
            int separator = Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\'));
            if (separator >= 0) {
                fileName = fileName.Substring(separator + 1);
            }
            if (fileName == "." || fileName == "..") {
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// Tries baseName + extension, then "-duplicate-1" up to "-duplicate-1000". After 1000
        /// taken names it returns the -1000 name whether or not that file exists.
        /// </summary>
        private static string FindFreeFileName(string baseName, string extension) {
            string path = baseName + extension;
            FileWrapper file = new FileWrapper(path);
            for (int i = 1; file.Exists() && i <= 1000; i++) {
                path = baseName + "-duplicate-" + i + extension;
                file = new FileWrapper(path);
            }
            return path;
        }

        /// <summary>
        /// Runs after a successful parse unless InSitu MyId is set. It enforces RequireAS2To,
        /// RequireSign and RequireEncrypt, setting bit 64 for a missing signature or missing
        /// encryption. Then it copies each attachment into incomingDirectory under a unique name
        /// and fails with 774 unless every attachment was stored.
        /// </summary>
        private void CheckSecurityAndStore() {
            if (!TextHelper2.Matches<string, string>(requiredAs2To, "", 751, 728) && !TextHelper2.Matches<string, string>(as2To, requiredAs2To, 905, 958)) {
                throw new ConnectionException(773, "Post to unkown trading partner " + as2To + ". Post was from " + as2From + ".");
            }
            if (requireSign && TextHelper2.Matches<string, string>(GetSignatureType(), "", 710, 753)) {
                us |= 64;
                throw new ConnectionException(773, "A signature was expected and not provided.");
            }
            if (state.R && TextHelper2.Matches<string, string>(ThrowPendingErrors(), "", SessionBase.CodeAborted, 649)) {
                us |= 64;
                throw new ConnectionException(773, "Encryption was expected, and an unencrypted message was received.");
            }
            if (!TextHelper2.Matches<string, string>(incomingDirectory, "", 918, 929)) {
                int stored = 0;
                try {
                    ElementList parts = state.j.GetParts();
                    for (int i = 0; i < parts.GetCount(); i++) {
                        MimeEntity part = (MimeEntity)parts.GetAt(i);
                        string source = part.GetSource();
                        string name = part.GetFileName();
                        try {
                            // Choosing a free name and copying happen under one static lock, so
                            // two receivers cannot pick the same name between the check and the
                            // copy.
                            lock (syncLock) {
                                string target = GetUniqueFileName(incomingDirectory, name, "_attachment.dat");
                                FileWrapper from = new FileWrapper(source);
                                FileWrapper to = new FileWrapper(target);
                                part.SetFileName(to.GetName());
                                from.TryCopyTo(to);
                            }
                            stored++;
                        } catch (Exception) {
                        }
                    }
                } catch (Exception ex) {
                    throw new ConnectionException(ex, 774, "Unable to write the incoming data to the directory specified in partner profile:" + ConnectionException.GetExceptionText(ex));
                }
                if (stored != state.j.GetParts().GetCount()) {
                    throw new ConnectionException(774, "Unable to write incoming data.");
                }
                // The decoded temp file is removed once the attachments are stored. A payload
                // decoded straight into the incoming directory is the stored file and stays.
                bool decodedElsewhere = EncodeStream.GetStringLength<string>(decodeTempDirectory, 344, 367) > 0 && !TextHelper2.Matches<string, string>(decodeTempDirectory, incomingDirectory, 370, 325);
                if (decodedElsewhere || (processMimeHeaders && isMultipartRelated)) {
                    new FileWrapper(da).TryRemove();
                }
            }
        }

        /// <summary>
        /// Applies a partner profile. For "self", its encryption certificate becomes our own
        /// certificate in the slot uE selects, and its organization becomes the required AS2-To.
        /// For a partner, the signer and trusted server certificates come from the profile, falling
        /// back to its encryption certificate; InSitu mode accepts any server certificate instead.
        /// Logs go to a Received folder, and the require flags are only ever switched on.
        /// </summary>
        private void ApplyProfile(ProfileManager profile) {
            if (TextHelper2.Matches<string, string>(profile.GetCurrentPartner(), "self", 659, 676)) {
                if (profile.GetEncryptionCert() != null) {
                    SetCertificate(profile.GetEncryptionCert());
                }
                if (profile.GetOrganization() != null) {
                    requiredAs2To = profile.GetOrganization();
                }
            } else {
                if (!EncodingHelper.IsNullOrEmpty(inSituRequestDir)) {
                    acceptAnyServerCert = true;
                } else {
                    if (profile.GetSigningCert() != null) {
                        SetSignerCert(profile.GetSigningCert());
                    } else if (profile.GetEncryptionCert() != null) {
                        SetSignerCert(profile.GetEncryptionCert());
                    }
                    if (profile.GetSslCert() != null) {
                        SetSslAcceptServerCert(profile.GetSslCert());
                    } else if (profile.GetEncryptionCert() != null) {
                        SetSslAcceptServerCert(profile.GetEncryptionCert());
                    }
                }
                if (profile.GetLogsDir() != null) {
                    try {
                        FileWrapper directory = new FileWrapper(profile.GetLogsDir(), "Received");
                        if (!directory.Exists()) {
                            directory.TryCreateDirectory();
                        }
                        if (directory.Exists() && directory.IsDirectory()) {
                            StringToString(directory.GetPath());
                        }
                    } catch (IOException) {
                        // Only an IOException from creating or checking the folder is turned into
                        // 701.
                        throw new ConnectionException(701, "Uanble to access the log directory " + profile.GetLogsDir() + FileWrapper.DirectorySeparator + "Received.");
                    }
                }
                if (profile.GetRequireEncrypt()) {
                    state.R = true;
                }
                if (profile.GetRequireSign()) {
                    requireSign = true;
                }
                if (profile.GetIncomingDir() != null) {
                    incomingDirectory = profile.GetIncomingDir();
                }
            }
        }

        /// <summary>
        /// Handles a restart probe. After the headers are read and the log opened, a request with
        /// an ETag is answered with the size of the partial upload stored under that ETag, or 0
        /// when none exists.
        /// </summary>
        public void ProcessRequest() {
            ReadHeaders();
            OpenLog();
            string etag = GetETag();
            if (EncodeStream.GetStringLength<string>(etag, 530, 549) > 0) {
                FileWrapper restartFile = new FileWrapper(restartDirectory + SanitizeFileName(etag, false));
                long length = 0L;
                if (restartFile.Exists()) {
                    length = restartFile.Length;
                }
                SendRestartResponse(length);
            }
        }
        /// <summary>
        /// Reads the Etag header, then removes quotes and one pair of angle brackets.
        /// </summary>
        private string GetETag() {
            string etag = As2Sender2.UnquoteValue(GetHeader("Etag"));
            if (TextHelper2.Matches<string, string>(etag, "<", 466, 490)) {
                etag = EncodingHelper.SubstringFrom(etag, 1);
            }
            if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(etag, ">", 516, 'ș')) {
                etag = EncodingHelper.Substring(etag, 0, EncodeStream.GetStringLength<string>(etag, 327, 368) - 1);
            }
            return etag;
        }
        /// <summary>
        /// Decodes and stores one incoming message and leaves the results in fields for
        /// CreateReceipt. Per-message results are cleared and the headers read, and a restartable
        /// upload is first written to disk. Duplicate detection may end processing early. Requested
        /// protocols and MIC algorithms are then checked and the body decoded by the right path. A
        /// multipart/related payload is split into parts, and the payload is stored. Errors are
        /// logged and thrown only after InSitu status and the summary log are written.
        /// </summary>
        public void ParseRequest() {
            state.y = false;
            encryptionType = "";
            signatureType = "";
            compressionFormat = 0;
            mdnMessageId = null;
            requestType = 0;
            // With UseCryptoAPI on, the sender signature algorithm from the previous message is
            // kept.
            if (!useCryptoApi) {
                senderSignatureAlgorithm = "";
            }
            bool fromFile = false;
            if (!EncodingHelper.IsNullOrEmpty(requestFile)) {
                try {
                    requestStream = new FileReadStream(requestFile);
                    fromFile = true;
                } catch (IOException ex) {
                    throw new ConnectionException(751, ConnectionException.GetExceptionText(ex));
                }
            }
            ReadHeaders();
            // us is cleared here because reading the headers goes through SetRequestHeadersText,
            // which sets it back to 32768.
            us = 0;
            OpenLog();
            bool logRequest = true;
            string headers = GetRequestHeadersText();
            // Restart path: only for live requests with a restart directory and an ETag header.
            // The body is written into a file named by the ETag, starting at the Content-Range
            // offset, and the whole file then becomes the request body.
            if (EncodingHelper.IsNullOrEmpty(requestFile) && EncodeStream.GetStringLength<string>(restartDirectory, 584, 639) > 0 && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(headers, 'T', 79), "etag", 128, 232) > -1) {
                string etag = GetETag();
                string range = GetHeader("Content-Range");
                long rangeStart = 0L;
                long rangeEnd = 0L;
                long rangeTotal = 0L;
                if (EncodeStream.GetStringLength<string>(range, 616, 607) > 0) {
                    // Example: "bytes 1000-1999/5000" gives rangeStart 1000, rangeEnd 1999 and
                    // rangeTotal 5000; the text between the marker and the last '-' holds the
                    // start.
                    int startIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(range, "bytes", 370, 282) + EncodeStream.GetStringLength<string>("bytes", 374, 321);
                    int dashIndex = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(range, "-", 362, 'đ');
                    int slashIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(range, "/", 714, 674);
                    rangeStart = EncodingHelper.ParseDecimalLong(EnumParser.TrimText<string>(EncodingHelper.Substring(range, startIndex, dashIndex), 629, 639));
                    rangeEnd = EncodingHelper.ParseDecimalLong(EnumParser.TrimText<string>(EncodingHelper.Substring(range, dashIndex + 1, slashIndex), 691, 697));
                    rangeTotal = EncodingHelper.ParseDecimalLong(EnumParser.TrimText<string>(EncodingHelper.SubstringFrom(range, slashIndex + 1), 80, 90));
                }
                FileWrapper restartFile = new FileWrapper(restartDirectory + SanitizeFileName(etag, false));
                RandomAccessFile output = null;
                try {
                    try {
                        FileWrapper directory = new FileWrapper(restartDirectory);
                        if (!directory.Exists()) {
                            directory.TryCreateDirectory();
                        }
                        if (IsInList(LogOptionRequest)) {
                            LogRequestHeaders(fromFile);
                        }
                        // The request log is set up here, before the body is copied, so the check
                        // further down must not wrap the stream a second time.
                        logRequest = false;
                        try {
                            output = new RandomAccessFile(restartFile, "rw");
                            // Without a range, or with a start of 0, writing begins at the start
                            // of the file.
                            if (EncodeStream.GetStringLength<string>(range, 829, 778) > 0 && rangeStart > 0L) {
                                output.Seek(rangeStart);
                            }
                        } catch (IOException ex) {
                            throw new ConnectionException(775, "Unable to open restart log file " + restartFile.GetName() + ": " + ConnectionException.GetExceptionText(ex));
                        }
                        int read = 0;
                        byte[] buffer = new byte[SessionBase.MaxBufferSize];
                        while ((read = requestStream.ReadBlock(buffer, 0, buffer.Length)) > 0) {
                            output.WriteRange(buffer, 0, read);
                        }
                    } catch (IOException ex) {
                        throw new ConnectionException(701, "Unable to write log file " + restartFile.GetName() + ": " + ConnectionException.GetExceptionText(ex));
                    }
                } finally {
                    // Flushing the tee or file stream completes the .req log; a failure here is
                    // reported as 304.
                    if (fromFile || requestStream is LoggingTeeStream) {
                        try {
                            requestStream.Flush();
                        } catch (Exception) {
                            throw new ConnectionException(304, "Logging file failed to close.");
                        }
                    }
                    if (output != null) {
                        try {
                            output.Close();
                        } catch (Exception) {
                        }
                    }
                }
                // From here on, the request is read from the reassembled restart file; the
                // configured RequestFile is left as it was.
                string restartPath = restartFile.GetPathOrFallback();
                try {
                    requestStream = new FileReadStream(restartPath);
                    fromFile = true;
                } catch (IOException ex) {
                    throw new ConnectionException(751, ConnectionException.GetExceptionText(ex));
                }
            } else if (ayu) {
                if (CheckDuplicate(false) == 1) {
                    SetMdnWarning("duplicate-document");
                    logger.WriteText(".log", "Duplicate document detected.\r\n");
                    return;
                }
            }
            ConnectionException error = null;
            try {
                try {
                    // InSitu mode: find the test file for this sender and receiver, start copying
                    // the raw request to the upload file, and load a signer certificate named in
                    // the test file.
                    if (inSituTest != null) {
                        inSituTest.SetTestDirectory(inSituRequestDir);
                        inSituTest.SetPayloadDirectory(dC);
                        inSituTest.SetOutputDirectory(state.O);
                        inSituTest.SetResultDirectory(dk);
                        inSituTest.SetSubjectName(dL);
                        inSituTest.SetLocalParticipant(inSituMyId);
                        inSituResult = CreateResult();
                        if (inSituResult != null) {
                            StartInSituUpload(fromFile);
                            if (inSituResult.Owner != null && !Extensions.MatchesValue<string, string>(inSituResult.Owner, "", 524, 538)) {
                                signerCert = new CertificateRecord(inSituRequestDir + inSituResult.Owner);
                            }
                        }
                    }
                    // A requested signature protocol other than pkcs7-signature sets bit 16, and
                    // throws unless uD suppresses it.
                    if (!EncodingHelper.IsNullOrEmpty(requestedSignatureProtocol) && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedSignatureProtocol, 'Ð', 203), "pkcs7-signature", 570, 594) == -1) {
                        us |= 16;
                        if ((uD & 16) == 0) {
                            throw new ConnectionException(733, "Unsupported signature protocol " + requestedSignatureProtocol + " requested.");
                        }
                    }
                    // The request passes if any known algorithm name appears in it. Example:
                    // "optional, sha-256" passes, while "optional, sha3-256" contains none of the
                    // names, sets bit 32 and throws unless uD includes 32.
                    if (!EncodingHelper.IsNullOrEmpty(requestedMicAlgorithms)
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'λ', 928), "sha1", 404, 508) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'ǉ', 466), "sha-1", 767, 663) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, ' ', 59), "md5", 53, 93) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, '¸', 163), "sha-256", 750, 646) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, '̸', 803), "sha256", 376, 272) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, '0', 43), "sha-384", 213, 189) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, '˶', 749), "sha384", 1022, 918) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'ʐ', 651), "sha-512", 252, 148) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'Ω', 946), "sha512", 280, 368) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'ˌ', 727), "sha-224", 937, 961) == -1
                        && ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedMicAlgorithms, 'ě', 256), "sha224", 852, 828) == -1) {
                        us |= 32;
                        if ((uD & 32) == 0) {
                            throw new ConnectionException(734, "Unsupported MIC algorithm(s) requested.");
                        }
                    }
                    string contentType = TransferEventsBase.EncodeValue<string>(dw, '͉', 850);
                    // Headers are logged now unless the restart path already did, so the tee sees
                    // the body from its first byte.
                    if (logRequest && IsInList(LogOptionRequest)) {
                        LogRequestHeaders(fromFile);
                    }
                    if (TextHelper2.Matches<string, string>(contentType, "multipart/encrypted", 863, 871)) {
                        throw new ConnectionException(711, "The AS2 message was encrypted with an unknown protocol.");
                    }
                    // The S/MIME path is taken for signed or encrypted content, and also whenever
                    // encryption or a signature is required, so a plain message is rejected by the
                    // reader. headers then hold the inner MIME headers.
                    if (TextHelper2.Matches<string, string>(contentType, "multipart/signed", 237, 213) || TextHelper2.Matches<string, string>(contentType, "application/pkcs7-mime", 840, 880) || state.R || requireSign) {
                        ProcessSmime(payload.GetOsMajorVersion());
                        headers = smimeReader.GetAttachments();
                    } else {
                        // Unsigned path: a multipart/related certificate-exchange message is
                        // decoded into memory for ProcessCem, and anything else is decoded as a
                        // plain payload.
                        if (ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, "multipart/related", 274, 378) != -1) {
                            isMultipartRelated = true;
                        }
                        isCemMessage = ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, "application/ediint-cert-exchange+xml", 289, 329) >= 0;
                        if (isMultipartRelated && isCemMessage) {
                            byte[] cemData = DecodeCemPayload(requestStream);
                            ProcessCem(cemData, GetRequestHeadersText());
                        } else {
                            if (ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, "disposition-notification", 56, 80) != -1) {
                                warningText += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
                            }
                            DecodePlainPayload();
                        }
                    }
                    // The in-memory request is dropped once decoded.
                    requestData = SessionBase.emptyBytes;
                    if (!isCemMessage) {
                        state.j.WriteBuffer();
                        // Splitting happens only when no caller-supplied output stream exists. The
                        // first part becomes the payload and the rest remain as attachments.
                        if (processMimeHeaders && isMultipartRelated && payload.GetOsMajorVersion() == null) {
                            state.j.SetBoundaryText(headers);
                            // The body is parsed from the decoded file when there is one, and from
                            // the in-memory data otherwise.
                            if (EncodeStream.GetStringLength<string>(payloadFileName, 198, 241) > 0) {
                                state.j.SetBody(EncodingHelper.EncodePlatformText(payloadFileName));
                                state.j.ParseFile();
                            } else {
                                state.j.SetBody(payload.GetData());
                                state.j.GetHashAlgorithm();
                            }
                            ElementList parts = state.j.GetParts();
                            if (parts.GetCount() > 0) {
                                EdiDocument first = (EdiDocument)parts.GetAt(0);
                                parts.RemoveAtIndex(0);
                                payload.ParseMimeType(first.GetContentType());
                                payloadFileName = incomingDirectory + first.GetFileName();
                                payload.SetName(payloadFileName);
                                payload.SetCharset(payloadFileName);
                                // The first part is saved to the caller's stream, copied to a
                                // unique file in incomingDirectory, or kept in memory, in that
                                // order of preference.
                                if (payload.GetOsMajorVersion() != null) {
                                    first.SaveTo(payload.GetOsMajorVersion());
                                } else if (EncodeStream.GetStringLength<string>(incomingDirectory, 137, 190) > 0) {
                                    try {
                                        string source = first.GetSource();
                                        string name = first.GetFileName();
                                        try {
                                            lock (syncLock) {
                                                string target = GetUniqueFileName(incomingDirectory, name, "edi.data");
                                                FileWrapper from = new FileWrapper(source);
                                                FileWrapper to = new FileWrapper(target);
                                                payload.SetName(target);
                                                if (!from.TryCopyTo(to)) {
                                                    throw new ConnectionException(774, "Unable to write incoming data.");
                                                }
                                            }
                                        } catch (Exception) {
                                            throw;
                                        }
                                    } catch (Exception ex) {
                                        throw new ConnectionException(ex, 774, "Unable to write the incoming data to the directory specified in partner profile:" + ConnectionException.GetExceptionText(ex));
                                    }
                                } else {
                                    payload.SetData(first.GetBody());
                                    payload.SetLanguage(first.GetCharSequence());
                                }
                            }
                        } else {
                            // A payload decoded into a separate temporary directory is copied to
                            // incomingDirectory under its original name, made unique there.
                            if (EncodeStream.GetStringLength<string>(decodeTempDirectory, 344, 367) > 0 && !TextHelper2.Matches<string, string>(decodeTempDirectory, incomingDirectory, 370, 325)) {
                                lock (syncLock) {
                                    FileWrapper from = new FileWrapper(da);
                                    string name = RemoveDuplicateSuffix(from.GetName());
                                    FileWrapper to = new FileWrapper(GetUniqueFileName(incomingDirectory, name, "edi.data"));
                                    payload.SetName(to.GetName());
                                    from.TryCopyTo(to);
                                }
                            }
                            // The payload file name is the filename parameter of
                            // Content-Disposition, or null when there is none.
                            payloadFileName = GetDispositionFileName(new MailHeaderCodec().DecodeHeader(EncodingHelper.ReadHeaderValue(headers, "content-disposition")));
                        }
                    }
                } catch (ConnectionException ex) {
                    LogError(ConnectionException.GetExceptionText(ex));
                    error = ex;
                }
            } finally {
                // Runs on every outcome: InSitu status, closing the request log, and the summary
                // log.
                if (inSituResult != null) {
                    WriteInSituStatus(error);
                } else {
                    state.u += "[AS2Receiver] Finished with ParseRequest. ";
                }
                // A flush failure is reported only when the parse already failed; otherwise it is
                // ignored.
                if (fromFile || requestStream is LoggingTeeStream) {
                    try {
                        requestStream.Flush();
                    } catch (Exception) {
                        if (error != null) {
                            throw new ConnectionException(304, "Logging file failed to close.");
                        }
                    }
                }
                WriteSummaryLog();
            }
            if (error != null) {
                throw error;
            }
            // Security checks, storing and recording the duplicate run only for successfully
            // parsed messages that are not certificate exchanges.
            if (!isCemMessage) {
                if (inSituMyId.Equals("")) {
                    CheckSecurityAndStore();
                }
                if (ayu) {
                    CheckDuplicate(true);
                }
            }
        }

        /// <summary>
        /// Looks up or creates the duplicate record for the message id. The record is a file named
        /// by WriteTransactionId's MessageId token in the log directory. It returns 1 when the
        /// record exists, loading its stored MIC into base.sendBuffer. It returns 0 when store is
        /// true and a new record was created holding the current MIC. Every other case returns 2,
        /// including store false with no record and any I/O failure.
        /// </summary>
        private int CheckDuplicate(bool store) {
            try {
                // One trailing '\' or '/' is removed so that exactly one separator sits before the
                // file name.
                string directory = EnumParser.TrimText<string>(GetResponseFileName(), 908, 902);
                if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(directory, "\\", 888, 'ͥ') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(directory, "/", 574, 'ȣ')) {
                    directory = EncodingHelper.Substring(directory, 0, EncodeStream.GetStringLength<string>(directory, 934, 913) - 1);
                }
                TextBuffer3 path = new TextBuffer3();
                path.AppendString(directory + FileWrapper.DirectorySeparator);
                if (WriteTransactionId(path, "MessageId")) {
                    FileWrapper file = new FileWrapper(path.ToText());
                    if (file.Exists()) {
                        StreamWrapper input = null;
                        try {
                            input = new FileReadStream(file);
                            byte[] buffer = new byte[256];
                            ByteBuffer5 content = new ByteBuffer5();
                            int read = input.ReadBlock(buffer, 0, buffer.Length);
                            while (read > 0) {
                                content.AppendRange(buffer, 0, read);
                                read = input.ReadBlock(buffer, 0, buffer.Length);
                            }
                            base.sendBuffer = content.ToArray();
                            input.Flush();
                            input = null;
                        } catch (Exception) {
                            if (input != null) {
                                input.Flush();
                            }
                            // A record that cannot be read is deleted, so the next message with
                            // this id is treated as new.
                            file.TryRemove();
                            return 2;
                        }
                        return 1;
                    } else if (store && file.TryCreateNewFile()) {
                        StreamWrapper output = null;
                        try {
                            if (base.sendBuffer != null && base.sendBuffer.Length > 0) {
                                output = new FileWriteStream(file);
                                output.Write(base.sendBuffer);
                                output.Close();
                                output.Flush();
                                output = null;
                            }
                        } catch (Exception) {
                            if (output != null) {
                                output.Flush();
                            }
                            file.TryRemove();
                            return 2;
                        }
                        return 0;
                    }
                }
            } catch (Exception) {
            }
            return 2;
        }
        /// <summary>
        /// Starts the .req log for the request. The header text is padded to end with a blank line
        /// and written first, unless it goes to a separate .headers file. requestStream is then
        /// wrapped in a tee that copies the body into the same file, so this must run before the
        /// body is read. An open failure becomes 701.
        /// </summary>
        private void LogRequestHeaders(bool fromFile) {
            string headers = GetRequestHeadersText();
            while (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(headers, "\r\n\r\n", 921, '΄')) {
                headers = headers + SessionBase.NewLine;
            }
            byte[] data = EncodingHelper.EncodeDefault(headers);
            if (logHeadersToSeparateFile) {
                As2Sender2.WriteLogFile(data, logger.GetPath() + ".headers");
            }
            FileWrapper file = new FileWrapper(logger.GetPath() + ".req");
            try {
                StreamWrapper output = new FileWriteStream(file, false);
                if (!logHeadersToSeparateFile) {
                    ((FileWriteStream)output).WriteBlock(data, 0, data.Length);
                }
                requestStream = new LoggingTeeStream(requestStream, output, fromFile);
            } catch (IOException ex) {
                throw new ConnectionException(701, "Unable to write log file " + file.GetName() + ": " + ConnectionException.GetExceptionText(ex));
            }
        }
        /// <summary>
        /// Returns the filename parameter of a Content-Disposition value, or null when it has none.
        /// The disposition type before the first ';' is dropped before the parameters are parsed.
        /// </summary>
        private string GetDispositionFileName(string disposition) {
            int index = ConnectionHandlerBase2.FindTextIndex<string, string>(disposition, ";", 211, 187);
            if (index > 0) {
                disposition = EncodingHelper.SubstringFrom(disposition, index + 1);
            }
            ArrayList parameters = ParamEntry.ParseList(disposition);
            return ParamEntry.FindValue((ElementList)parameters, "filename") as string;
        }
        /// <summary>
        /// Decodes an unsigned body. The request stream is copied through a SHA1 HashingStream into
        /// a MimeDecodingStream. The decoder writes the payload to the temporary or incoming
        /// directory, or to the caller's stream, and records its name and type. The SHA1 digest
        /// becomes the MIC the receipt reports. Any failure becomes 751.
        /// </summary>
        private void DecodePlainPayload() {
            string debugFile = "";
            if (IsInList(LogOptionPayload)) {
                debugFile = logger.GetPath() + ".dat";
            }
            MimeDecodingStream decoder = new MimeDecodingStream(EncodeStream.GetStringLength<string>(decodeTempDirectory, 615, 592) > 0 ? decodeTempDirectory : incomingDirectory, GetRequestHeadersText(), false, debugFile, payload.GetOsMajorVersion(), this);
            HashingStream hasher = null;
            try {
                hasher = new HashingStream("SHA1", (StreamWrapper)decoder);
                int read = 0;
                byte[] buffer = new byte[4096];
                while ((read = requestStream.Read(buffer)) > 0) {
                    hasher.WriteBlock(buffer, 0, read);
                }
                hasher.Flush();
            } catch (Exception ex) {
                throw new ConnectionException(ex, 751, "Cannot calculate MIC: " + ConnectionException.GetExceptionText(ex));
            }
            base.sendBuffer = EncodingHelper.ProcessBytes(hasher.GetHash(), false);
            da = decoder.GetOutputPath();
            payloadFileName = da;
            payload.SetData(decoder.GetDecodedBytes());
            payload.ParseMimeType(decoder.GetContentType());
            payload.SetFileName(decoder.GetFileName());
            payload.SetCharset(payloadFileName);
            payload.SetLabel(da);
        }
        /// <summary>
        /// Decodes a certificate-exchange body the same way, but with no output directory, and
        /// returns the decoded bytes. The SHA1 digest is still kept as the MIC.
        /// </summary>
        private byte[] DecodeCemPayload(StreamWrapper input) {
            string debugFile = "";
            if (IsInList(LogOptionPayload)) {
                debugFile = logger.GetPath() + ".dat";
            }
            MimeDecodingStream decoder = new MimeDecodingStream("", GetRequestHeadersText(), false, debugFile, null, this);
            HashingStream hasher = null;
            try {
                hasher = new HashingStream("SHA1", (StreamWrapper)decoder);
                int read = 0;
                byte[] buffer = new byte[4096];
                while ((read = input.Read(buffer)) > 0) {
                    hasher.WriteBlock(buffer, 0, read);
                }
                hasher.Flush();
            } catch (Exception ex) {
                throw new ConnectionException(ex, 751, "Cannot calculate MIC: " + ConnectionException.GetExceptionText(ex));
            }
            base.sendBuffer = EncodingHelper.ProcessBytes(hasher.GetHash(), false);
            return decoder.GetDecodedBytes();
        }
        /// <summary>
        /// Processes a certificate-exchange message. The body is split into parts, and the first
        /// part of type application/ediint-cert-exchange+xml sets the message kind. Each pkcs7-mime
        /// certs-only part is then attached to the exchange and, when CEMCertDir is set, saved as a
        /// .cer file named from the request id and content id. Kind 1 raises a request event and
        /// kind 2 a response event, each with the sending partner.
        /// </summary>
        private void ProcessCem(byte[] data, string headers) {
            state.j.WriteBuffer();
            state.j.SetBoundaryText(headers);
            state.j.SetBody(data);
            state.j.GetHashAlgorithm();
            ElementList parts = state.j.GetParts();
            int messageKind = 0;
            for (int i = 0; i < parts.GetCount(); i++) {
                EdiDocument part = (EdiDocument)parts.GetItem(i);
                string contentType = part.GetContentType();
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, "application/ediint-cert-exchange+xml", 652, 740) >= 0) {
                    messageKind = state.hpy.ProcessMessage(EncodingHelper.DecodePlatformText(part.GetBody()));
                    break;
                }
            }
            for (int i = 0; i < parts.GetCount(); i++) {
                EdiDocument part = (EdiDocument)parts.GetItem(i);
                string contentType = part.GetContentType();
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(contentType, "application/pkcs7-mime", 76, 36) >= 0 && ConnectionHandlerBase2.FindTextIndex<string, string>(part.GetContentTypeParameters(), "certs-only", 577, 553) >= 0) {
                    string certFile = "";
                    if (EncodeStream.GetStringLength<string>(cemCertDir, 626, 581) > 0) {
                        string name = SanitizeFileName(state.hpy.GetReceiverId() + "_" + ((MimeEntity)part).GetContentId(), true) + ".cer";
                        certFile = cemCertDir + name;
                        try {
                            FileWrapper file = new FileWrapper(certFile);
                            try {
                                certFile = file.GetPathOrFallback();
                            } catch (Exception) {
                            }
                            // An existing certificate file is kept, and the certificate is not
                            // written there, unless OverwriteCEMCerts is on. Clearing certFile
                            // tells AttachCertificateContent not to write a file.
                            if (file.Exists()) {
                                if (!state.X) {
                                    OnResult(306, "Failed to create local certificate file \"" + certFile + "\": It already exists.");
                                    certFile = "";
                                }
                            } else if (!file.TryCreateNewFile()) {
                                OnResult(306, "Failed to create local certificate file \"" + certFile + "\".");
                                certFile = "";
                            }
                        } catch (IOException ex) {
                            OnResult(306, "Failed to create local certificate file \"" + certFile + "\": " + ConnectionException.GetExceptionText(ex));
                            certFile = "";
                        }
                    }
                    // If attaching fails, the file created for it is deleted before the error is
                    // rethrown.
                    try {
                        state.hpy.AttachCertificateContent(((MimeEntity)part).GetContentId(), part.GetBody(), certFile);
                    } catch (ConnectionException) {
                        if (EncodeStream.GetStringLength<string>(certFile, 177, 134) > 0) {
                            try {
                                new FileWrapper(certFile).TryRemove();
                            } catch (Exception) {
                            }
                        }
                        throw;
                    }
                }
            }
            if (messageKind == 1) {
                requestType = 1;
                RaiseCemRequest(state.hpy.GetReceiverId(), as2From);
            } else if (messageKind == 2) {
                requestType = 2;
                RaiseCemResponse(state.hpy.GetReceiverId(), as2From);
            }
        }
        /// <summary>
        /// Writes a custom value for name when one is configured, and marks its index as used so
        /// the final loop of BuildDispositionNotification skips it. It returns false when there is
        /// no custom value, and the caller then writes its own default.
        /// </summary>
        private bool AppendCustomHeader(string name, TextBuffer3 buffer, bool[] used) {
            int index = ListIndexer.Y<object, ArrayList>(state.c, name, 454, 'Ƙ');
            if (index != -1) {
                buffer.AppendString(name + ": " + (string)mdnHeaderValues.GetAt(index) + SessionBase.NewLine);
                used[index] = true;
                return true;
            } else {
                return false;
            }
        }
        /// <summary>
        /// Keeps only letters, digits, '_' and '-'. With stopAtDot it also stops at the first '.'.
        /// Example: "&lt;id.1@x&gt;" gives "id" with stopAtDot and "id1x" without.
        /// </summary>
        private static string SanitizeFileName(string name, bool stopAtDot) {
            string result = "";
            for (int i = 0; i < EncodeStream.GetStringLength<string>(name, 932, 915); i++) {
                char current = DotStuffedReader.CharAt<string>(name, i, 'ʡ', 689);
                if (stopAtDot && current == '.') {
                    break;
                }
                if (current == '_' || current == '-' || char.IsLetterOrDigit(current)) {
                    result = result + current;
                }
            }
            return result;
        }
        /// <summary>
        /// Chooses the MIC algorithm for the receipt. Explicit micAlgorithm codes win, and code 4
        /// means none. Otherwise the algorithm resolved from the partner's request is used, and
        /// code 1 falls back to sha1 when nothing was requested. Example: micAlgorithm 0 with
        /// "optional, sha1" gives whatever ResolveMicAlgorithm returns, and with no request gives
        /// "".
        /// </summary>
        private string GetMicAlgorithmName() {
            string requested = null;
            if (!TextHelper2.Matches<string, string>(requestedMicAlgorithms, "", 576, 631)) {
                requested = As2Sender2.ResolveMicAlgorithm(requestedMicAlgorithms, null);
            }
            if (micAlgorithm == 3) {
                return "md5";
            } else if (micAlgorithm == 2) {
                return "sha1";
            } else if (micAlgorithm == 5) {
                return "sha-256";
            } else if (micAlgorithm == 6) {
                return "sha-384";
            } else if (micAlgorithm == 7) {
                return "sha-512";
            } else if (micAlgorithm == 8) {
                return "sha-224";
            } else if (micAlgorithm == 4) {
                return "";
            } else if (requested != null) {
                return requested;
            } else if (micAlgorithm == 1) {
                return "sha1";
            }
            return "";
        }
        /// <summary>
        /// Chooses the receipt signature protocol: forced by receiptSigningProtocol 1 or 2, and
        /// otherwise pkcs7-signature only if the partner requested it.
        /// </summary>
        private string GetSigningProtocol() {
            int requested = 0;
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(requestedSignatureProtocol, 'Ä', 223), "pkcs7-signature", 849, 825) != -1) {
                requested = 1;
            }
            if (receiptSigningProtocol == 1) {
                return "pkcs7-signature";
            } else if (receiptSigningProtocol == 2) {
                return "";
            } else if (requested == 1) {
                return "pkcs7-signature";
            }
            return "";
        }
        /// <summary>
        /// Writes the human-readable part of the receipt from us without the ua bits. 0 means
        /// success, with any warning added. Exactly 32768 means nothing was processed. Anything
        /// else lists one sentence per set failure bit. Example: flags 5 list the decryption and
        /// integrity failures.
        /// </summary>
        private string BuildHumanReadableText() {
            long flags = us & ~ua;
            string text;
            if (flags == 0L) {
                text = "The incoming message from " + GetToAddress() + " to " + GetFromAddress() + " with Id " + messageId + " was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n";
                if (!TextHelper2.Matches<string, string>(pattern, "", 733, 746)) {
                    text = text + "\r\nA warning has occurred: " + pattern;
                }
                return text;
            } else if (flags == 32768L) {
                return "No EDI data has been processed.";
            } else {
                text = "The incoming message from " + as2From + " to " + as2To + " with Id " + messageId + " was NOT processed successfully. The following error(s) have occurred:\r\n";
                if ((flags & 16L) != 0L) {
                    text = text + "\r\nAn unsupported signature protocol was requested.";
                }
                if ((flags & 32L) != 0L) {
                    text = text + "\r\nUnsupported MIC algorithms were requested.";
                }
                if ((flags & 1L) != 0L) {
                    text = text + "\r\nThe message could not be decrypted.";
                }
                if ((flags & 8L) != 0L) {
                    text = text + "\r\nThe sender could not be authenticated.";
                }
                if ((flags & 4L) != 0L) {
                    text = text + "\r\nThe message integrity check failed.";
                }
                if ((flags & 2L) != 0L) {
                    text = text + "\r\nThe message could not be decompressed.";
                }
                if ((flags & 128L) != 0L) {
                    text = text + "\r\nUnexpected processing error.";
                }
                text = text + SessionBase.NewLine;
                return text;
            }
        }
        /// <summary>
        /// Builds the Disposition value: the sending-mode prefix, then one outcome from us without
        /// the ua bits. Only the first matching bit counts, in this order: 16, 32, 1, 8, 4, 2, 64,
        /// 128, 256, 512, 1024. Example: flags 12 (integrity and authentication) give
        /// authentication-failed. 32768 alone matches no bit and falls to
        /// unexpected-processing-error.
        /// </summary>
        private string BuildDisposition() {
            string disposition = "";
            if (mdnSendingMode == 0) {
                disposition = disposition + "automatic-action/MDN-sent-automatically; ";
            } else if (mdnSendingMode == 1) {
                disposition = disposition + "manual-action/MDN-sent-automatically; ";
            } else if (mdnSendingMode == 2) {
                disposition = disposition + "manual-action/MDN-sent-manually; ";
            }
            long flags = us & ~ua;
            if (flags == 0L && EncodingHelper.IsNullOrEmpty(pattern)) {
                return disposition + "processed";
            } else if (flags == 0L) {
                return disposition + "processed/Warning: " + pattern;
            } else if ((flags & 16L) != 0L) {
                return disposition + "failed/Failure: unsupported format";
            } else if ((flags & 32L) != 0L) {
                return disposition + "failed/Failure: unsupported MIC-algorithms";
            } else if ((flags & 1L) != 0L) {
                return disposition + "processed/Error: decryption-failed";
            } else if ((flags & 8L) != 0L) {
                return disposition + "processed/Error: authentication-failed";
            } else if ((flags & 4L) != 0L) {
                return disposition + "processed/Error: integrity-check-failed";
            } else if ((flags & 2L) != 0L) {
                return disposition + "processed/Error: decompression-failed";
            } else if ((flags & 64L) != 0L) {
                return disposition + "processed/Error: insufficient-message-security";
            } else if ((flags & 128L) != 0L) {
                return disposition + "processed/Error: unexpected-processing-error";
            } else if ((flags & 256L) != 0L) {
                return disposition + "failed/Failure: Duplicate-filename-encountered, payload rejected";
            } else if ((flags & 512L) != 0L) {
                return disposition + "failed/Failure: Illegal filename, payload rejected";
            } else if ((flags & 1024L) != 0L) {
                return disposition + "failed/Failure: Filename for payload not provided, payload rejected";
            } else {
                return disposition + "processed/Error: unexpected-processing-error";
            }
        }
        /// <summary>
        /// Returns the Received-Content-MIC line, or "" when no algorithm is chosen or no MIC was
        /// computed.
        /// </summary>
        private string BuildMicLine() {
            string algorithm = GetMicAlgorithmName();
            if (TextHelper2.Matches<string, string>(algorithm, "", 85, 98)) {
                return "";
            }
            string mic = GetReceivedMic();
            return EncodingHelper.IsNullOrEmpty(mic) ? "" : "Received-Content-MIC: " + mic;
        }
        /// <summary>
        /// The receipt text calls the partner the sender; these two accessors supply the addresses
        /// for it and can be overridden.
        /// </summary>
        protected internal virtual string GetToAddress() {
            return as2From;
        }
        protected internal virtual string GetFromAddress() {
            return as2To;
        }
        /// <summary>
        /// Builds the machine-readable disposition notification. Fields come in a fixed order:
        /// Reporting-UA, MDN-Gateway, Original-Recipient, Final-Recipient, Original-Message-ID,
        /// Disposition, Received-Content-MIC. A custom value replaces the generated one for a
        /// field, and custom fields not named above are appended at the end in their list order.
        /// </summary>
        private string BuildDispositionNotification() {
            TextBuffer3 buffer = new TextBuffer3();
            bool[] used = new bool[state.c.GetCount()];
            for (int i = 0; i < used.Length; i++) {
                used[i] = false;
            }
            if (!AppendCustomHeader("Reporting-UA", buffer, used)) {
                if (response != null) {
                    if (!TextHelper2.Matches<string, string>(response, "", 824, 783)) {
                        buffer.AppendString("Reporting-UA: " + response + SessionBase.NewLine);
                    }
                }
            }
            AppendCustomHeader("MDN-Gateway", buffer, used);
            if (!AppendCustomHeader("Original-Recipient", buffer, used)) {
                buffer.AppendString("Original-Recipient: rfc822;" + As2Sender2.QuoteIfNeeded(GetFromAddress()) + SessionBase.NewLine);
            }
            if (!AppendCustomHeader("Final-Recipient", buffer, used)) {
                buffer.AppendString("Final-Recipient: rfc822;" + As2Sender2.QuoteIfNeeded(GetFromAddress()) + SessionBase.NewLine);
            }
            if (!AppendCustomHeader("Original-Message-ID", buffer, used)) {
                buffer.AppendString("Original-Message-ID: " + messageId + SessionBase.NewLine);
            }
            if (!AppendCustomHeader("Disposition", buffer, used)) {
                buffer.AppendString("Disposition: " + BuildDisposition() + SessionBase.NewLine);
            }
            if (!AppendCustomHeader("Received-Content-MIC", buffer, used)) {
                buffer.AppendString(BuildMicLine());
            }
            for (int i = 0; i < used.Length; i++) {
                if (!used[i]) {
                    buffer.AppendString(state.c.GetAt(i) + ": " + mdnHeaderValues.GetAt(i) + SessionBase.NewLine);
                }
            }
            return buffer.ToText();
        }
        /// <summary>
        /// Builds the AS2 headers of the receipt with sender and receiver swapped from the request,
        /// plus the Subject and Content-Description. If no MDN Message-ID is set, one is generated
        /// from a GUID and the partner's AS2-From (see SetSubject).
        /// </summary>
        private string BuildAs2Headers() {
            string headers = "";
            if (as2FromHeaderName != null && EncodeStream.GetStringLength<string>(as2FromHeaderName, 674, 661) > 0) {
                headers = headers + as2FromHeaderName + ": " + As2Sender2.QuoteIfNeeded(as2To) + SessionBase.NewLine;
                headers = headers + as2ToHeaderName + ": " + As2Sender2.QuoteIfNeeded(as2From) + SessionBase.NewLine;
                headers = headers + as2VersionHeaderName + ": " + as2VersionOutgoing + SessionBase.NewLine;
                headers = headers + featuresHeaderName + ": " + SupportedFeatures + SessionBase.NewLine;
                headers = headers + "Subject: " + state.l + SessionBase.NewLine;
                headers = headers + "Content-Description: MIME Message\r\n";
                if (mdnMessageId == null) {
                    SetSubject("@" + as2From);
                } else {
                    SetSubject(mdnMessageId);
                }
                headers = headers + "Message-ID: " + GetSigningCertificate() + SessionBase.NewLine;
            }
            return headers;
        }
        /// <summary>
        /// Builds the receipt. A notification starting with '@' is used as given, without the '@';
        /// otherwise it is appended to the generated one. An empty humanText is generated from the
        /// status bits. The two parts form a multipart/report, which is signed when the protocol
        /// asks for it and a certificate exists. The AS2 headers, report headers and extraHeaders
        /// then form the receipt's header text.
        /// </summary>
        public virtual void CreateReceipt(string extraHeaders, string notification, string humanText) {
            if (notification != null && TextHelper2.Matches<string, string>(notification, "@", 335, 375)) {
                notification = EncodingHelper.SubstringFrom(notification, 1);
            } else {
                string generated = BuildDispositionNotification();
                if (notification != null && EncodeStream.GetStringLength<string>(notification, 820, 771) > 0) {
                    generated = generated + notification;
                }
                notification = generated;
            }
            if (humanText == null || EncodeStream.GetStringLength<string>(humanText, 730, 749) == 0) {
                humanText = BuildHumanReadableText();
            }
            if (extraHeaders == null) {
                extraHeaders = "";
            }
            MimeMessage report = new MimeMessage(null, syncObject);
            report.SetPrintEnabled(true);
            report.GetParts().AddItem(new MimeEntity("Content-Type: text/plain", EncodingHelper.EncodeDefault(humanText)));
            report.GetParts().AddItem(new MimeEntity("Content-Type: message/disposition-notification", EncodingHelper.EncodeDefault(notification)));
            report.SetContentType("MDNBoundary");
            report.WriteToStream();
            string contentHeaders = "Content-Type: multipart/report; report-type=disposition-notification; boundary=\"" + report.GetContentType() + "\"\r\n";
            string protocol = GetSigningProtocol();
            byte[] body = SessionBase.emptyBytes;
            if (EncodingHelper.EqualsIgnoreCaseText(protocol, "pkcs7-signature") && (signingCert != null || signingCertAlt != null)) {
                SmimeMessage smime = new SmimeMessage(null, syncObject);
                if (useCryptoApi) {
                    smime.GetConfigValue("UseCryptoAPI=true");
                }
                // With SignWithSecondary on, only the secondary certificate signs. Otherwise
                // signingCertAlt is preferred over signingCert, and state.E over the rollover
                // certificate.
                if (!state.y) {
                    if (signingCertAlt == null) {
                        smime.SetSigningId(signingCert);
                    } else {
                        smime.SetSigningId(signingCertAlt);
                    }
                    if (state.E == null) {
                        smime.SetEncryptionCert(state.v);
                    } else {
                        smime.SetEncryptionCert(state.E);
                    }
                } else {
                    smime.SetSigningId(secondarySigningCert);
                }
                smime.SetContent(report.GetBody());
                smime.AddHeaderLine(contentHeaders);
                smime.SetDigestAlgorithm(EnumParser.TrimText<string>(GetMicAlgorithmName(), 243, 250));
                smime.SignMultipart();
                contentHeaders = smime.JoinHeaders();
                body = smime.GetContent();
            } else {
                body = report.GetBody();
            }
            extraHeaders = BuildAs2Headers() + contentHeaders + extraHeaders;
            string mic = "";
            if (base.sendBuffer != null && base.sendBuffer.Length > 0) {
                mic = EncodingHelper.DecodeBytesToText(base.sendBuffer);
            }
            receipt = new MdnReport(As2Sender2.UnfoldHeaderValue(extraHeaders), body, notification, humanText, mic);
            protocol = GetSigningProtocol();
            // The receipt is already stored, unsigned, when 741 is thrown for a requested
            // signature with no certificate.
            if (EncodingHelper.EqualsIgnoreCaseText(protocol, "pkcs7-signature") && signingCert == null && signingCertAlt == null) {
                throw new ConnectionException(741, "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.");
            }
        }
        /// <summary>
        /// Parses the request and builds the receipt, collecting errors from both with SetError.
        /// The receipt is built even after a parse failure, so a failure MDN exists. The collected
        /// errors are then thrown.
        /// </summary>
        public virtual void ResetState() {
            try {
                ParseRequest();
            } catch (ConnectionException ex) {
                SetError(ex);
            }
            try {
                CreateReceipt("", "", "");
            } catch (Exception ex) {
                if (ex is ConnectionException) {
                    SetError(ex);
                } else {
                    SetError(new ConnectionException(801, ConnectionException.GetExceptionText(ex)));
                }
            }
            ((SessionBase)this).ThrowPendingErrors();
        }
        /// <summary>
        /// Looks up the InSitu test file for this sender and receiver; an override can supply
        /// another lookup.
        /// </summary>
        protected internal virtual OutputSettings CreateResult() {
            return FindInSituResult(as2From, as2To);
        }
        internal OutputSettings FindInSituResult(string from, string to) {
            return FindInSituFile(from, to, true, inSituTest, ref state.u);
        }
        /// <summary>
        /// Scans the test directory for *.xml files and parses each. A file matches when from
        /// contains its expected sender and to its expected receiver, taken from DateText and
        /// TimeText and swapped when matchSender is false. Among matching files the newest
        /// timestamp wins. It is copied into the result directory and deleted, so it is used once.
        /// Unreadable files are logged and skipped, and null means no match.
        /// </summary>
        internal static OutputSettings FindInSituFile(string from, string to, bool matchSender, InSituTest test, ref string log) {
            log = log + "[AS2Receiver, InSitu] Looking for InSitu File from " + from + ".\r\n";
            DirectoryInfo directory = new DirectoryInfo(test.GetTestDirectory());
            FileInfo[] files = directory.GetFiles("*.xml");
            long newest = 0L;
            int newestIndex = -1;
            OutputSettings found = null;
            for (int i = 0; i < files.Length; i++) {
                FileInfo file = files[i];
                try {
                    log = log + "[AS2Receiver, InSitu] Examining file in directory : " + MelmeTro.api.importProfiles_rsb.GetFullName<FileSystemInfo>(file, 552, 528) + SessionBase.NewLine;
                    OutputSettings settings = test.ParseTestXml(MelmeTro.api.importProfiles_rsb.GetFullName<FileSystemInfo>(file, 262, 318));
                    string expectedFrom = matchSender ? settings.DateText : settings.TimeText;
                    string expectedTo = matchSender ? settings.TimeText : settings.DateText;
                    log = log + "[AS2Receiver, InSitu] Looking for " + from + "; this file from " + expectedFrom + " to " + expectedTo + ".\r\n";
                    if (ConnectionHandlerBase2.FindTextIndex<string, string>(from, expectedFrom, 695, 735) > -1 && ConnectionHandlerBase2.FindTextIndex<string, string>(to, expectedTo, 391, 495) > -1) {
                        DateTime timestamp = Atan2Function.FileTimestamp<FileSystemInfo>(file, 'Ï', '¸');
                        log = log + "[AS2Receiver, InSitu] Timestamp is " + timestamp.ToString("r", (IFormatProvider)CultureUtil.GetInvariantCulture(328, 275)) + ".\r\n";
                        timestamp = Atan2Function.FileTimestamp<FileSystemInfo>(file, 'δ', 'σ');
                        long ticks = MimeEnvelope.GetTicks(ref timestamp, 267, 274);
                        if (ticks > newest) {
                            newest = ticks;
                            newestIndex = i;
                            found = settings;
                        }
                    }
                } catch (Exception ex) {
                    log = log + "[AS2Receiver, InSitu] An InSitu error has occured. " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 686, 765) + "\r\n\r\nDebug info: \r\n" + test.Log;
                }
            }
            if (newestIndex == -1) {
                return null;
            } else {
                FileInfo chosen = files[newestIndex];
                log = log + "[AS2Receiver, InSitu] Returning the file " + chosen.FullName + ".\r\n";
                File.Copy(chosen.FullName, test.GetResultDirectory() + chosen.Name, true);
                File.Delete(chosen.FullName);
                return found;
            }
        }
        private void WriteTextFile(string path, string text) {
            WriteBinaryFile(path, EncodingHelper.EncodeDefault(text));
        }
        /// <summary>
        /// Creates or overwrites the file and writes all the bytes.
        /// </summary>
        private void WriteBinaryFile(string path, byte[] data) {
            FileStream stream = new FileStream(path, FileMode.Create);
            RsaPublicKeyDecoder.WriteToStream<Stream>(stream, data, 0, data.Length, 741, 720);
            stream.Close();
        }
        /// <summary>
        /// A null segment is never written. After success, a segment whose ElementCount equals
        /// SegmentCodes.MinorVersion is skipped as well; after a failure every segment is written.
        /// </summary>
        private bool ShouldWrite(SegmentBase segment, bool success) {
            if (segment == null) {
                return false;
            } else if (success && segment.ElementCount == SegmentCodes.MinorVersion) {
                return false;
            } else {
                return true;
            }
        }
        /// <summary>
        /// Starts the InSitu upload file: the request headers and a CRLF, then the body through a
        /// tee around requestStream. It must run before the body is read.
        /// </summary>
        private void StartInSituUpload(bool fromFile) {
            string directory = inSituTest.GetOutputDirectory();
            InterchangeGroup tree = (InterchangeGroup)inSituResult.LeftTree;
            string path = directory + tree.Footer.ElementName + ".uld";
            Stream stream = new FileStream(path, FileMode.Create);
            byte[] headers = EncodingHelper.EncodeDefault(GetRequestHeadersText());
            RsaPublicKeyDecoder.WriteToStream<Stream>((FileStream)stream, headers, 0, headers.Length, 148, 161);
            RsaPublicKeyDecoder.WriteToStream<Stream>((FileStream)stream, SessionBase.crLfBytes, 0, 2, 844, 889);
            requestStream = new LoggingTeeStream(requestStream, (StreamWrapper)stream, fromFile);
        }
        /// <summary>
        /// Writes InSitu status files after parsing, one per segment that ShouldWrite allows. These
        /// are a header .sts, the payload as a .uld (written to a .wip path, then moved), and the
        /// attachments moved to .uld files when their count matches. _P/_N files record the
        /// encryption, signature and compression checks, and one _P/_N file per expected file name.
        /// Element 0 is compared with payloadFileName, and element i with the file name of
        /// attachment i-1.
        /// </summary>
        private void WriteInSituStatus(ConnectionException error) {
            string message = "";
            if (error != null) {
                message = error.Describe();
                by = message;
            }
            state.u = state.u + "[AS2Receiver, InSitu] After-parse report. Message: " + message + SessionBase.NewLine;
            SegmentBase tree = inSituResult.LeftTree;
            if (tree is InterchangeGroup) {
                InterchangeGroup group = (InterchangeGroup)tree;
                string directory = inSituTest.GetOutputDirectory();
                string path;
                if (ShouldWrite(group.Header, true)) {
                    path = directory + group.Header.ElementName + ".sts";
                    WriteTextFile(path, "");
                }
                bool success = error == null;
                if (ShouldWrite((SegmentBase)(DecimalParser)ListItemGetter.x<ArrayList>(group.Children, 0, 'ϛ', 1002), success)) {
                    path = directory + ((DecimalParser)ListItemGetter.x<ArrayList>(group.Children, 0, 'α', 896)).ElementName + ".uld";
                    string workPath = directory + ((DecimalParser)ListItemGetter.x<ArrayList>(group.Children, 0, 'ː', 737)).ElementName + ".wip";
                    if (payload != null) {
                        byte[] data = payload.GetData();
                        if (data != null && data.Length > 0) {
                            WriteBinaryFile(workPath, payload.GetData());
                            MelmeTro.api_rst.MoveFile<string, string>(workPath, path, 993, 'Ή');
                        } else if (EncodeStream.GetStringLength<string>(payload.GetDotNetLabelText(), 330, 381) > 0) {
                            MelmeTro.api_rst.MoveFile<string, string>(incomingDirectory + payload.GetDotNetLabelText(), path, 804, '͌');
                        }
                    }
                }
                // Attachments are moved only when the group has one more child than there are
                // attachments, so child i lines up with attachment i-1.
                if (Pop3Connection.CountItems<ArrayList>(group.Children, 690, '˾') > 1 && state.j.GetParts().GetCount() == Pop3Connection.CountItems<ArrayList>(group.Children, 167, 'ë') - 1) {
                    for (int i = 1; i < Pop3Connection.CountItems<ArrayList>(group.Children, 447, 'ǳ'); i++) {
                        DecimalParser child = (DecimalParser)ListItemGetter.x<ArrayList>(group.Children, i, '\u0381', 944);
                        if (ShouldWrite(child, success)) {
                            path = directory + child.ElementName + ".uld";
                            MelmeTro.api_rst.MoveFile<string, string>(((EdiDocument)state.j.GetParts().GetAt(i - 1)).GetSource(), path, 584, 'Ƞ');
                        }
                    }
                }
                if (ShouldWrite(group.Trailer, success) && !TextHelper2.Matches<string, string>(encryptionType, "", 464, 487)) {
                    // Encryption passes when bit 1 is clear, and the signature when bits 4 and 8
                    // are clear.
                    bool passed = (us & 1) == 0;
                    path = directory + group.Trailer.ElementName + (passed ? "_P" : "_N") + ".sts";
                    WriteTextFile(path, passed ? "" : message);
                }
                if (ShouldWrite(group.Envelope, success) && !TextHelper2.Matches<string, string>(signatureType, "", 832, 887)) {
                    bool passed = (us & 12) == 0;
                    path = directory + group.Envelope.ElementName + (passed ? "_P" : "_N") + ".sts";
                    WriteTextFile(path, passed ? "" : message);
                }
                if (ShouldWrite(group.Sibling, success) && compressionFormat != 0) {
                    bool passed = (us & 2) == 0;
                    path = directory + group.Sibling.ElementName + (passed ? "_P" : "_N") + ".sts";
                    WriteTextFile(path, passed ? "" : message);
                }
                for (int i = 0; i < group.Elements.Count; i++) {
                    SegmentBase element = (SegmentBase)ListItemGetter.x<ArrayList>(group.Elements, i, 'Ǝ', 447);
                    if (ShouldWrite(element, success)) {
                        string expected = (string)ListItemGetter.x<ArrayList>(inSituResult.Entries, i, 'ĸ', 265);
                        string received;
                        if (i == 0) {
                            string value = EdiHelpers.FormatAsString<object>(payloadFileName, '\n', 76);
                            received = value.Trim(new char[] { '"', ' ' });
                        } else {
                            string value = ((EdiDocument)state.j.GetParts().GetAt(i - 1)).GetFileName();
                            received = value.Trim(new char[] { '"', ' ' });
                        }
                        bool matches = expected.Equals(received);
                        path = directory + element.ElementName + (matches ? "_P" : "_N") + ".sts";
                        WriteTextFile(path, matches ? "" : "Expected " + expected + "; received " + received);
                    }
                }
            }
        }
        /// <summary>
        /// Compares what was received with the expectations in the test file and adds each mismatch
        /// to by. The flags IsValidated, IsCompressed and IsEncrypted are compared with encryption,
        /// signature and compression as found. IsEnabled and IsActive are compared with the MDN and
        /// signed-MDN requests. For AS2 the synchronous and HTTPS delivery requests are compared
        /// too, and then each expected file name.
        /// </summary>
        private bool CompareInSituExpectations() {
            bool matches = true;
            if (inSituResult.IsValidated != !TextHelper2.Matches<string, string>(encryptionType, "", 390, 433)) {
                matches = false;
                by = by + "\r\nEncryption mismatch. Expected: " + inSituResult.IsValidated + "; Received: " + !TextHelper2.Matches<string, string>(encryptionType, "", 751, 728);
            }
            if (inSituResult.IsCompressed != !TextHelper2.Matches<string, string>(signatureType, "", 253, 202)) {
                matches = false;
                by = by + "\r\nSignature mismatch. Expected: " + inSituResult.IsCompressed + "; Received: " + !TextHelper2.Matches<string, string>(signatureType, "", 573, 522);
            }
            if (inSituResult.IsEncrypted != compressionFormat.Equals(1)) {
                matches = false;
                by = by + "\r\nCompression mismatch. Expected: " + inSituResult.IsEncrypted + "; Received: " + compressionFormat.Equals(1);
            }
            if (inSituResult.IsEnabled != !TextHelper2.Matches<string, string>(dispositionNotificationTo, "", 827, 780)) {
                matches = false;
                by = by + "\r\nMDN request mismatch. Expected: " + inSituResult.IsEnabled + "; Received: " + !TextHelper2.Matches<string, string>(dispositionNotificationTo, "", 341, 354);
            }
            if (inSituResult.IsActive != !TextHelper2.Matches<string, string>(requestedSignatureProtocol, "", 267, 316)) {
                matches = false;
                by = by + "\r\nMDN signature request mismatch. Expected: " + inSituResult.IsActive + "; Received: " + !TextHelper2.Matches<string, string>(requestedSignatureProtocol, "", 984, 1007);
            }
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(inSituResult.ReleaseText, "AS2", '\u00AD', '\u0090')) {
                if (inSituResult.IsReady != TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 508, 459)) {
                    matches = false;
                    by = by + "\r\nMDN sync request mismatch. Expected: " + inSituResult.IsReady + "; Received: " + TextHelper2.Matches<string, string>(receiptDeliveryOption, "", 218, 237);
                }
                if (!inSituResult.IsReady) {
                    if (inSituResult.IsFlagged != (ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(receiptDeliveryOption, 'Ķ', 301), "https", 709, 685) != -1)) {
                        matches = false;
                        by = by + "\r\nMDN async SSL request mismatch. Expected: " + inSituResult.IsFlagged + "; Received: " + receiptDeliveryOption;
                    }
                }
            }
            if (inSituResult.LeftTree != null && Pop3Connection.CountItems<ArrayList>(inSituResult.LeftTree.Elements, 497, 'ƽ') > 0) {
                for (int i = 0; i < inSituResult.Entries.Count; i++) {
                    string expected = (string)ListItemGetter.x<ArrayList>(inSituResult.Entries, i, 'Ɛ', 417);
                    string received;
                    if (i == 0) {
                        string value = EdiHelpers.FormatAsString<object>(payloadFileName, 'ʐ', 726);
                        received = TextBuffer3.TrimChars<string>(value, new char[] { '"', ' ' }, 945, 'ω');
                    } else {
                        string value = ((EdiDocument)state.j.GetParts().GetAt(i - 1)).GetFileName();
                        received = value.Trim(new char[] { '"', ' ' });
                    }
                    if (!expected.Equals(received)) {
                        matches = false;
                        by = by + "\r\nExpected " + expected + "; received " + received;
                    }
                }
            }
            return matches;
        }
        /// <summary>
        /// Writes the final InSitu files after the receipt step. The MDN status goes to a _P/_N
        /// file, and the receipt is written as .uld files, headers included for the parser segment.
        /// The overall status passes only when the MDN was sent, us is 0 and every expectation
        /// matched, and the failure text names which side failed.
        /// </summary>
        protected void FinishInSitu(ConnectionException error) {
            bool mdnSent = error == null;
            string message = mdnSent ? "" : error.Describe();
            bool received = us == 0;
            if (received) {
                received = CompareInSituExpectations();
            }
            string directory = inSituTest.GetOutputDirectory();
            object options = inSituResult.RightOptions;
            object status = inSituResult.Root;
            if (options is SegmentList) {
                SegmentList list = (SegmentList)options;
                if (list.CurrentSegment != null) {
                    if (!(list.CurrentSegment.ElementCount == SegmentCodes.MinorVersion && error == null)) {
                        string path = directory + list.CurrentSegment.ElementName + (mdnSent ? "_P" : "_N") + ".sts";
                        WriteTextFile(path, mdnSent ? "" : message);
                    }
                }
                if (list.Parser != null) {
                    if (!(list.Parser.ElementCount == SegmentCodes.MinorVersion && error == null)) {
                        string path = directory + list.Parser.ElementName + ".uld";
                        Stream stream = new FileStream(path, FileMode.Create);
                        byte[] data = EncodingHelper.EncodeDefault(receipt.GetContent() + SessionBase.NewLine);
                        RsaPublicKeyDecoder.WriteToStream<Stream>((FileStream)stream, data, 0, data.Length, 582, 627);
                        data = receipt.GetBytes();
                        RsaPublicKeyDecoder.WriteToStream<Stream>((FileStream)stream, data, 0, data.Length, 340, 353);
                        IoHelper.CloseStream<Stream>((FileStream)stream, 'ϸ', 1011);
                    }
                }
                if (list.Segments != null) {
                    for (int i = 0; i < Pop3Connection.CountItems<ArrayList>(list.Segments, 674, 'ˮ'); i++) {
                        DecimalParser segment = (DecimalParser)ListItemGetter.x<ArrayList>(list.Segments, i, 'ϧ', 982);
                        if (!(segment.ElementCount == SegmentCodes.MinorVersion && error == null)) {
                            string path = directory + segment.ElementName + ".uld";
                            WriteBinaryFile(path, receipt.GetBytes());
                        }
                    }
                }
            }
            if (status is SegmentBase) {
                bool passed = mdnSent && received;
                string text = "";
                if (!passed) {
                    if (!received) {
                        text = text + "Receive failed: " + by + SessionBase.NewLine;
                    }
                    if (!mdnSent) {
                        text = text + "Send MDN failed: " + message + SessionBase.NewLine;
                    }
                }
                string path = directory + ((SegmentBase)status).ElementName + (passed ? "_P" : "_N") + ".sts";
                WriteTextFile(path, passed ? "" : text);
            }
        }
        /// <summary>
        /// Static, so every receiver instance shares it when choosing and copying file names.
        /// </summary>
        private static object syncLock = new object();
        /// <summary>
        /// Log option names that IsInList searches for in the LogOptions text; "all" enables every
        /// category.
        /// </summary>
        private static string LogOptionAll = "all";
        private static string LogOptionStatus = "status";
        private static string LogOptionErrors = "errors";
        private static string LogOptionRequest = "request";
        private static string LogOptionPayload = "payload";
        private static string LogOptionMdn = "mdn";
        /// <summary>
        /// Value of the EDIINT-Features header in every receipt.
        /// </summary>
        private static string SupportedFeatures = "CEM, multiple-attachments";

        /// <summary>
        /// Explicit interface members that route to NotifyAttachments and NotifyMessage.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            NotifyAttachments(certificate, subject, issuer, status, accept);
        }
        void IClientSession.uN(string message) { NotifyMessage(message); }
    }
}
