/*
 * Wraps a stream in a TLS record layer, driven by native security-context calls, for either a
 * client or a server. OpenRecordStream acquires or reuses credentials and, for a client, sends the
 * first handshake token. Incoming bytes then arrive through AppendReceivedData, which loops over
 * ContinueHandshake until the context completes and then over DecryptRecords, handing the results
 * to the stream reader. EncryptAndSend splits outgoing data into records sized by
 * QueryStreamSizes. receiveBuffer is shared by both phases: its first decryptedCount bytes are
 * ready plaintext, and the bytes up to bufferCount still await processing.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Net.Sockets;
using nsoftware.BribeNexSSL;
using nsoftware.BribeNex;
using nsoftware.Sys;
namespace XmlOpsu
{
    internal sealed class SslChannel : TimedSession, IStreamCodec
    {
        /// <summary>
        /// Set once per process; when true, DecryptRecords inspects successful decrypts for an
        /// alert record itself.
        /// </summary>
        private static bool isWindowsXp;
        private static bool forceAlertCheck;
        /// <summary>
        /// The check matches only major version 5, minor version 1; forceAlertCheck is left false
        /// here, so only that version turns on the extra alert test.
        /// </summary>
        static SslChannel() {
            isWindowsXp = false;
            forceAlertCheck = false;
            Version ver = System.Environment.OSVersion.Version;
            isWindowsXp = (ver.Major.Equals(5) && ver.Minor.Equals(1));
        }
        /// <summary>
        /// connected means the handshake finished and incoming records are decrypted; secure means
        /// outgoing data is encrypted and a close notify can still be sent. ContinueHandshake sets
        /// both together, but DecryptRecords clears only connected and SendCloseNotify clears only
        /// secure.
        /// </summary>
        private bool connected = false;
        private bool secure = false;
        /// <summary>
        /// sessionEnded is set when the peer ends the session; once the buffer drains, the stream's
        /// wb is called with true.
        /// </summary>
        private bool sessionEnded = false;
        private bool handshaking = false;
        private bool isClient = true;
        /// <summary>
        /// renegotiate is raised by DecryptRecords and consumed by ProcessReceived, which turns it
        /// back into a handshake.
        /// </summary>
        private bool renegotiate = false;
        private bool reuseSession = false;
        private bool verifyCertificate = true;
        private bool credentialSwitch = false;
        private bool checkRevocation = false;
        private bool allowRenegotiation = true;
        private int credentialFlags = 0;
        private int securityProtocol = 0;
        private int policyFlags = 0;
        /// <summary>
        /// decryptedCount counts plaintext bytes at the front of receiveBuffer and marks where
        /// unprocessed input begins; bufferCount is the total held, so bufferCount - decryptedCount
        /// bytes are what the native handshake and decrypt calls are given.
        /// </summary>
        private int decryptedCount = 0;
        private int bufferCount = 0;
        /// <summary>
        /// Filled in by QueryStreamSizes once the handshake completes; EncryptAndSend depends on
        /// these and on sendBuffer, so it cannot encrypt before that point.
        /// </summary>
        private int headerSize = 0;
        private int maxMessageSize = 0;
        private int trailerSize = 0;
        private int chainFlags = 0;
        private string certificateName = "";
        private string expectedHost = "";
        private string storeName = "";
        /// <summary>
        /// Allocated at 65536 bytes by OpenRecordStream; AppendReceivedData must not be handed more
        /// bytes than fit after bufferCount, or Array.Copy throws.
        /// </summary>
        private byte[] receiveBuffer = null;
        private byte[] sendBuffer = null;
        /// <summary>
        /// Separate locks let a sender and a receiver run on different threads without waiting on
        /// each other.
        /// </summary>
        private object sendLock = new object();
        private object receiveLock = new object();
        /// <summary>
        /// Holds the acquired credential handle; another channel's handle can be passed in through
        /// SetSecurityContext so OpenRecordStream reuses it when reuseSession is true.
        /// </summary>
        private SecurityContextHandle credentials = null;
        private SecHandle context = null;
        private CertificateStore certificateStore = null;
        private IStreamReader stream = null;
        private IPayloadWriter logger = null;
        /// <summary>
        /// Only configuration is stored; no native resource is acquired until OpenRecordStream
        /// runs.
        /// </summary>
        public SslChannel(bool isClient, bool credentialSwitch, int credentialFlags, string storeName, int policyFlags, bool reuseSession, int chainFlags, bool checkRevocation) : base(new object()) {
            this.isClient = isClient;
            this.credentialSwitch = credentialSwitch;
            this.credentialFlags = credentialFlags;
            this.storeName = storeName;
            this.policyFlags = policyFlags;
            this.reuseSession = reuseSession;
            this.chainFlags = chainFlags;
            this.checkRevocation = checkRevocation;
        }
        /// <summary>
        /// Releases the native context if the owner never did; exceptions are swallowed because one
        /// escaping a finalizer would end the process.
        /// </summary>
        ~SslChannel()
        {
            try {
                DeleteContext();
            } catch {
            }
        }
        public void SetCertificateName(string value)
        {
            certificateName = value;
        }
        public void SetExpectedHost(string value)
        {
            expectedHost = value;
        }
        public void SetVerifyCertificate(bool value)
        {
            verifyCertificate = value;
        }
        public void SetCertificateSelector(CertificateStore value)
        {
            certificateStore = value;
        }
        public object GetSecurityContext()
        {
            return credentials;
        }
        /// <summary>
        /// The cast throws InvalidCastException for any other object type; null is accepted and
        /// makes OpenRecordStream acquire fresh credentials.
        /// </summary>
        public void SetSecurityContext(object value)
        {
            credentials = (SecurityContextHandle) value;
        }
        public void SetSecurityProtocol(int value)
        {
            securityProtocol = value;
        }
        public void SetOptions(CertificateCache value)
        {
        }
        public void SetTraceLogger(IPayloadWriter value)
        {
            logger = value;
        }
        public void SetReuseSession(bool value)
        {
            reuseSession = value;
        }
        public void SetCheckRevocation(bool value)
        {
            checkRevocation = value;
        }
        public void SetAllowRenegotiation(bool value)
        {
            allowRenegotiation = value;
        }
        public void OpenRecordStream(IStreamReader reader)
        {
            stream = reader;
            receiveBuffer = new byte[65536];
            sessionEnded = false;
            connected = secure = false;
            handshaking = true;
            try {
                // Fresh credentials are acquired unless reuseSession is on and a handle already
                // exists; the previous handle is disposed first so replacing it does not leak it.
                if ((!(reuseSession && credentials != null))) {
                    SecHandle ph;
                    try {
                        ph = null;
                        if (credentials != null) {
                            credentials.Dispose();
                            credentials = null;
                        }
                        // With no certificate selector set, a zero native store handle is passed.
                        ph = SecureChannelUtil.AcquireCredentials(securityProtocol, isClient, verifyCertificate, credentialSwitch, credentialFlags, certificateName, storeName, certificateStore == null ? System.IntPtr.Zero : certificateStore.GetNativeHandle(), null, 869, 772);
                        credentials = new SecurityContextHandle(ph);
                    } catch (NSSystemException e) {
                        throw new Command(e, 273, HttpConnection2.GetErrorMessage(e, 978, 900));
                    }
                }
                // Only the client speaks first; a server waits for the peer's handshake bytes to
                // arrive through AppendReceivedData.
                if ((isClient)) {
                    logger.ww("Starting secure channel handshake.");
                    StartHandshake();
                }
                // Aligns the two counters so the handshake starts with no bytes counted as pending
                // between them.
                decryptedCount = bufferCount;
            } catch (Exception e) {
                throw new Command(e);
            }
        }
        /// <summary>
        /// Raw bytes pass through before any handshake and after one ends, so availability depends
        /// on the phase: decrypted bytes when connected, nothing mid-handshake, raw buffered bytes
        /// otherwise.
        /// </summary>
        public bool CanRead()
        {
            if ((connected)) {
                return (decryptedCount > 0);
            } else if ((handshaking)) {
                return false;
            } else {
                return (bufferCount > 0);
            }
        }
        /// <summary>
        /// Example: bufferCount 100, decryptedCount 40, and a request for 64 bytes at offset 0 into
        /// a 64-byte array. count becomes min(64, 64) = 64, then min(40, 64) = 40. Those 40 bytes
        /// are copied out and the remaining 60 slide to the front, leaving bufferCount 60 and
        /// decryptedCount 0.
        /// </summary>
        public int ReadDecrypted(byte[] buffer, int offset, int count)
        {
            count = Math.Min(buffer.Length - offset, count);
            if ((connected)) {
                count = Math.Min(decryptedCount, count);
            } else {
                count = Math.Min(bufferCount, count);
            }
            Array.Copy(receiveBuffer, 0, buffer, offset, count);
            // Shifting keeps pending data starting at index 0, which every other method assumes.
            Array.Copy(receiveBuffer, count, receiveBuffer, 0, bufferCount - count);
            bufferCount -= count;
            if ((connected)) {
                decryptedCount -= count;
            }
            // After the peer ended the session, draining the last byte sends this side's close
            // notify and then calls wb(true) on the stream.
            if ((sessionEnded && bufferCount == 0)) {
                SendCloseNotify();
                stream.wb(true);
            }
            return count;
        }
        /// <summary>
        /// Holding receiveLock across the copy and the processing keeps bufferCount consistent
        /// while ContinueHandshake or DecryptRecords rewrites the buffer.
        /// </summary>
        public void AppendReceivedData(byte[] buffer, int offset, int count)
        {
            lock(receiveLock) {
                Array.Copy(buffer, offset, receiveBuffer, bufferCount, count);
                ProcessReceived(count);
            }
        }
        private void ProcessReceived(int count)
        {
            // A zero count signals that the remote end closed; mid-handshake this only clears the
            // handshake state, and nothing more is parsed.
            if ((count == 0)) {
                if ((handshaking)) {
                    logger.ww("Remote end disconnected during SSL handshake.");
                    handshaking = false;
                }
            } else {
                bufferCount += count;
                if ((handshaking)) {
                    logger.ww("Receiving " + count + " bytes of handshake data.");
                }
                // Loops while ContinueHandshake or DecryptRecords report that more unprocessed
                // bytes remain; each pass takes one step over the buffer.
                bool more = connected || handshaking;
                while ((more)) {
                    // A server that saw a renegotiation request switches to handshaking inside the
                    // loop, so the remaining bytes are fed to ContinueHandshake in the same pass.
                    if ((renegotiate && !isClient)) {
                        handshaking = true;
                        renegotiate = false;
                    }
                    if ((handshaking)) {
                        more = ContinueHandshake();
                    } else {
                        more = connected && DecryptRecords();
                    }
                }
            }
            // A client instead restarts by sending a new first token after the loop; both sides
            // then stay in handshaking until the context completes again.
            if ((renegotiate)) {
                if ((isClient)) {
                    StartHandshake();
                }
                handshaking = true;
                renegotiate = false;
            }
            // Hands plaintext, or raw bytes when not connected, to the stream's N, and only the
            // count it returns is removed. Example: decryptedCount 30, bufferCount 50, and N
            // returns 20. decryptedCount becomes 10, bufferCount becomes 30, and those 30 bytes
            // move to index 0.
            if ((!handshaking)) {
                int available = connected ? decryptedCount : bufferCount;
                available = stream.N(receiveBuffer, 0, available);
                if ((connected)) {
                    decryptedCount -= available;
                }
                bufferCount -= available;
                Array.Copy(receiveBuffer, available, receiveBuffer, 0, bufferCount);
            }
            if ((sessionEnded && bufferCount == 0)) {
                stream.wb(true);
            }
        }
        /// <summary>
        /// When not secure, mode is passed through unchanged with the raw bytes. When secure, each
        /// record goes out as mode 1, and modes 2 and 3 also call wl, with a copy of the chunk or
        /// with null.
        /// </summary>
        public void EncryptAndSend(byte[] buffer, int offset, int count, int mode)
        {
            lock(sendLock) {
                hU();
                // Application data cannot be interleaved with handshake records, so the call fails
                // with SocketException 10035 instead.
                if ((handshaking)) {
                    throw new SocketException(10035);
                }
                if ((secure)) {
                    // Splits the data into records of at most maxMessageSize bytes; for example,
                    // 40000 bytes with maxMessageSize 16384 go out as 16384, 16384 and 7232.
                    // Plaintext is placed after headerSize so the record is built inside
                    // sendBuffer, and EncryptData returns the full record length sent from offset
                    // 0.
                    while ((count > 0)) {
                        int chunk = Math.Min(count, maxMessageSize);
                        Array.Copy(buffer, offset, sendBuffer, headerSize, chunk);
                        int length = 0;
                        try {
                            length = SetOfAttributeValues.EncryptData(sendBuffer, headerSize, trailerSize, chunk, context, 698, 755);
                        } catch (NSSystemException e) {
                            throw new Command(e, 283, HttpConnection2.GetErrorMessage(e, 975, 921));
                        }
                        stream.k(sendBuffer, 0, length, 1, chunk);
                        if ((mode == 2)) {
                            // The chunk is copied out of the caller's array so wl receives an
                            // array of exactly chunk bytes.
                            byte[] copy = new byte[chunk];
                            Array.Copy(buffer, offset, copy, 0, chunk);
                            stream.wl(copy);
                        } else if ((mode == 3)) {
                            stream.wl(null);
                        }
                        count -= chunk;
                        offset += chunk;
                    }
                } else {
                    stream.k(buffer, offset, count, mode, count);
                }
            }
        }
        /// <summary>
        /// Only status 590610 with a non-empty token sends anything and sets handshaking. Other
        /// non-negative statuses leave the state unchanged, and a negative status clears
        /// handshaking and throws Command 276.
        /// </summary>
        private void StartHandshake()
        {
            SecBuffer token = default(SecBuffer);
            uint attributes = 0u;
            ulong expiry = 0ul;
            uint contextFlags = 49436u;
            int status = SignedCertificate.InitializeSecurityContext(credentials.GetHandle(), expectedHost, contextFlags, ref attributes, ref expiry, ref context, ref token, 757, 759);
            if ((status == 590610 && token.cbBuffer != 0 && SecBufferPointer.y(token, 1021, 982) != IntPtr.Zero)) {
                try {
                    if ((logger != null)) {
                        logger.ww("Sending " + token.cbBuffer + " bytes of handshake data.");
                    }
                    SendToken(token);
                    handshaking = true;
                } finally {
                    // The native token buffer is freed even if sending throws.
                    SSLSockFilter.FreeContextBuffer(token);
                }
            } else if ((status < 0)) {
                handshaking = false;
                throw new Command(276, string.Format("Error during handshake: {0}", DsaBlobPrivateKey.FormatErrorMessage(status, 31, 64)));
            }
        }
        /// <summary>
        /// Feeds the bytes between decryptedCount and bufferCount to the native context; returning
        /// true asks the loop in ProcessReceived to call it again.
        /// </summary>
        private bool ContinueHandshake()
        {
            SecBuffer[] buffers = new SecBuffer[2];
            SecBuffer token = default(SecBuffer);
            uint attributes = 0u;
            ulong expiry = 0ul;
            int status = 0;
            uint contextFlags = 49436u;
            bool isServer = !isClient;
            string peer = isServer ? "client" : "server";
            string message;
            // A server that verifies certificates adds bit 2 to the request flags; a client always
            // uses the base flags.
            if ((isServer && verifyCertificate)) {
                contextFlags |= 2u;
            }
            status = XPathNode2.RequestSecurityContext(receiveBuffer, buffers, contextFlags, credentials.GetHandle(), isServer, bufferCount, decryptedCount, ref token, ref context, ref attributes, ref expiry, 648, 762);
            // Tokens are also sent on a failing status when attribute bit 16384 is set, so output
            // produced alongside an error still goes out.
            if ((status == 0 || status == 590610 || (status < 0 && (attributes & 16384u) != 0u))) {
                if ((token.cbBuffer != 0 && SecBufferPointer.y(token, 52, 31) != IntPtr.Zero)) {
                    try {
                        logger.ww("Sending " + token.cbBuffer + " bytes of handshake data.");
                        SendToken(token);
                    } finally {
                        BribeNexException.ReleaseBuffer(token, 634, 615);
                    }
                }
            }
            // This status stops the loop without touching the buffer, so the same bytes are
            // retried once more data is appended.
            if ((status == -2146893032)) {
                return false;
            }
            // Any other negative status is reported through CompleteHandshake, and then Abort
            // sends a close notify.
            if ((status < 0)) {
                message = string.Format("Error during handshake: {0}", DsaBlobPrivateKey.FormatErrorMessage(status, 31, 64));
                handshaking = false;
                CompleteHandshake(new Command(276, message));
                Abort();
            }
            // Drops consumed handshake bytes: bufferCount is cut back to decryptedCount, and
            // SaveExtraData re-adds any bytes the native call left unread.
            bufferCount = decryptedCount;
            MiscHelpers.SaveExtraData(receiveBuffer, buffers, ref bufferCount, 563, 561);
            // On completion, the peer certificate is checked, except on a server that does not
            // verify its clients.
            if ((status == 0)) {
                if ((!isServer || verifyCertificate)) {
                    IntPtr remoteCertificate = IntPtr.Zero;
                    string verifyStatus = null;
                    string subject = null;
                    string issuer = null;
                    string pem = null;
                    try {
                        int result = SubjectPublicKeyInfo.QueryAttributes(context, ref remoteCertificate, 714, 692);
                        if ((result != 0)) {
                            message = "Can't find " + peer + " certificate. Error " + result.ToString("X8");
                            logger.ww(message);
                            ReportError(new Command(280, message));
                        } else {
                            // Servers pass an empty host and authType 1; clients pass expectedHost
                            // and authType 2.
                            result = VerifyCertificate(remoteCertificate, isServer ? "" : expectedHost, (uint)(isServer ? 1 : 2), ref verifyStatus, ref subject, ref issuer, ref pem);
                            if ((result != 0)) {
                                message = "Error verifying " + peer + " certificate: " + result.ToString("X8");
                                logger.ww(message);
                                ReportError(new Command(280, message));
                            }
                        }
                        // accept starts from the verification result and is read back after the
                        // logging call. A false value ends the handshake with a SystemException
                        // and returns false, so connected is never set.
                        bool[] accept = new bool[] { result == 0 };
                        logger.N(CertificateEncoder.hT(pem), subject, issuer, verifyStatus, accept);
                        if ((!accept[0])) {
                            logger.ww(peer + " certificate verification failed. Aborting connection...");
                            CompleteHandshake(new SystemException(peer + " certificate verification failed. Connection aborted."));
                            return false;
                        }
                    } finally {
                        // The peer certificate handle is released whether verification passed,
                        // failed or threw.
                        if ((remoteCertificate != IntPtr.Zero)) {
                            Asn1AttributeSet.w(remoteCertificate, 37, 14);
                        }
                    }
                }
                // The state becomes connected and QueryStreamSizes allocates sendBuffer before
                // CompleteHandshake notifies the stream and the sink, so data can be sent right
                // after that notice.
                handshaking = false;
                connected = secure = true;
                logger.ww(DescribeConnection());
                QueryStreamSizes();
                CompleteHandshake(null);
            }
            // Status 590624 keeps the loop running; the log records it as a client certificate
            // request.
            if ((status == 590624)) {
                logger.ww("Client certificate requested from server.");
                return true;
            }
            // Otherwise the loop continues only if unprocessed bytes remain beyond decryptedCount.
            return bufferCount > decryptedCount;
        }
        /// <summary>
        /// Returns the certificate's encoding as PEM text labeled CERTIFICATE; a null or empty
        /// encoding throws a plain Exception.
        /// </summary>
        private string ExportCertificatePem(IntPtr certificateContext)
        {
            byte[] encoded = CertBlobReader.h(certificateContext, 761, 722);
            if ((encoded == null || encoded.Length == 0)) {
                throw new Exception();
            }
            byte[] pem = CertificateEncoder.T(CertificateEncoder.hk(encoded), "CERTIFICATE");
            return CertificateEncoder.hI(pem);
        }
        /// <summary>
        /// Decrypts the records between decryptedCount and bufferCount in place; true means another
        /// record may follow.
        /// </summary>
        private bool DecryptRecords()
        {
            SecBuffer[] buffers = new SecBuffer[4];
            int status = HelperMethods.DecryptSocketData(buffers, context, receiveBuffer, decryptedCount, bufferCount, 813, 768);
            if ((status == -2146893032)) {
                return false;
            }
            // On the flagged platform, a successful call is checked further. The first buffer at
            // index 1 to 3 with type 1 and length 0 is examined, and if the byte at decryptedCount
            // is 21, the status is replaced with the end-of-session value. Only that first
            // matching buffer is examined.
            if ((isWindowsXp || forceAlertCheck)) {
                if ((status == 0)) {
                    for (int i = 1; i < buffers.Length; i++) {
                        if ((buffers[i].BufferType == 1u && buffers[i].cbBuffer == 0)) {
                            if ((receiveBuffer[decryptedCount] == 21)) {
                                status = 590615;
                            }
                            break;
                        }
                    }
                }
            }
            // End of session: decrypting stops, and this side sends its own close notify if it has
            // not already.
            if ((status == 590615)) {
                sessionEnded = true;
                connected = false;
                logger.ww("Remote end signaled end of session.");
                if ((secure)) {
                    SendCloseNotify();
                }
            } else if ((status == 590625)) {
                if ((allowRenegotiation)) {
                    renegotiate = true;
                } else {
                    logger.ww("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                    SendAlert(false, 100);
                }
            } else if ((status != 0)) {
                if ((!allowRenegotiation)) {
                    Abort();
                }
                string message = "Error decrypting data: " + DsaBlobPrivateKey.FormatErrorMessage(status, 679, 760);
                throw new Command(284, message);
            }
            // Moves decryptedCount past the new plaintext and adjusts bufferCount for what the
            // native call left unread.
            CertificateEnvelope.LocateSecureData(receiveBuffer, buffers, ref decryptedCount, ref bufferCount, 761, 734);
            return connected && bufferCount > decryptedCount;
        }
        /// <summary>
        /// Builds the chain with chainFlags and checks it with policyFlags against hostName.
        /// Returns the policy error, 0 on success, and fills in a status text, the subject, the
        /// issuer and PEM text for the logger.
        /// </summary>
        private int VerifyCertificate(IntPtr certificateContext, string hostName, uint authType, ref string status, ref string subject, ref string issuer, ref string pem)
        {
            IntPtr chain = IntPtr.Zero;
            pem = "";
            int result = 0;
            subject = ExtendedSequence.GetSubject(certificateContext, 738, 683);
            issuer = BribeNexException.GetCertificateProperty(certificateContext, 228, 205);
            try {
                try {
                    // Fail throws, so a chain or policy failure leaves this method as a Command
                    // exception.
                    chain = DsaKeyBase.GetCertificateChain(certificateContext, chainFlags, 726, 757);
                } catch (NSSystemException e) {
                    result = 274;
                    Fail(new Command(e));
                    return result;
                }
                CERT_CHAIN_POLICY_STATUS policyStatus = default(CERT_CHAIN_POLICY_STATUS);
                if ((!BribeNexSSLException.j(hostName, chain, authType, policyFlags, ref policyStatus, 998, 942))) {
                    result = 275;
                    string message = "Cannot verify certificate chain: " + WideDecryptor.FormatLastErrorText(189, 225);
                    Fail(new Command(275, message));
                    return result;
                }
                result = (int)policyStatus.dwError;
                // For code 0x800B010F, for example, the text is the host name, then [800B010F],
                // then the name-mismatch sentence; success replaces all of it with OK.
                status = hostName + " [" + policyStatus.dwError.ToString("X8") + "] ";
                switch (policyStatus.dwError) {
                    case 0u:
                        status = "OK";
                        break;
                    case 0x80092010u:
                        status += "The certificate or signature has been revoked.";
                        break;
                    case 0x80092013u:
                        status += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
                        break;
                    case 0x80096004u:
                        status += "The signature of the certificate cannot be verified.";
                        break;
                    case 0x80096019u:
                        status += "The certificate's basic constraints are invalid or missing.";
                        break;
                    case 0x800B0101u:
                        status += "A required certificate is not within its validity period.";
                        break;
                    case 0x800B0102u:
                        status += "The validity periods of the certification chain do not nest correctly.";
                        break;
                    case 0x800B0103u:
                        status += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
                        break;
                    case 0x800B0106u:
                        status += "A certificate is being used for a non permitted purpose.";
                        break;
                    case 0x800B0109u:
                        status += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                        break;
                    case 0x800B010Au:
                        status += "A chain of certificates was not correctly created.";
                        break;
                    case 0x800B010Cu:
                        status += "A certificate in the chain has been explicitly revoked by its issuer.";
                        break;
                    case 0x800B010Du:
                        status += "The root certificate is a testing certificate and policy settings disallow test certificates.";
                        break;
                    case 0x800B010Eu:
                        status += "The revocation process could not continue. The certificates could not be checked.";
                        break;
                    case 0x800B010Fu:
                        status += "The certificate's CN name does not match the passed value.";
                        break;
                    case 0x800B0110u:
                        status += "The certificate is not valid for the requested usage.";
                        break;
                    default:
                        status += "(unknown status code)";
                        break;
                }
                // With revocation checking on, pem holds every certificate of every simple chain,
                // joined by CRLF; otherwise it holds only the peer's own certificate.
                if ((checkRevocation && chain != IntPtr.Zero)) {
                    IntPtr simpleChain = CertChainInfo.x(chain, 275, 335);
                    int chainCount = PropertyTable.CountChains(chain, 486, 485);
                    for (int i = 0; i < chainCount; i++) {
                        IntPtr element = ChainElementNative.w(simpleChain, 365, 268);
                        int elementCount = ChainInfoNative.w(simpleChain, 812, 768);
                        // The inner loop stops at elementCount or at the first element without a
                        // certificate context.
                        for (int j = 0; j < elementCount && CertMgrLib.GetCertContext(element) != IntPtr.Zero; j++) {
                            IntPtr certificate = CertContextNative.w(element, 671, 667);
                            if ((pem.Length > 0)) {
                                pem = pem + "\r\n";
                            }
                            pem = pem + ExportCertificatePem(certificate);
                            element = CertMgrLib.GetNextChainElem(element);
                        }
                        simpleChain = CertMgrLib.GetNextChain(simpleChain);
                    }
                } else {
                    pem = ExportCertificatePem(certificateContext);
                }
            } finally {
                // The chain is freed on every exit, including early returns and exceptions.
                if ((chain != IntPtr.Zero)) {
                    WinSSL.CertFreeCertificateChain(chain);
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the header, maximum message and trailer sizes from the completed context and sizes
        /// sendBuffer as their sum; any failure is rethrown through Fail.
        /// </summary>
        private void QueryStreamSizes()
        {
            SecPkgContext_StreamSizes sizes = default(SecPkgContext_StreamSizes);
            int result = StreamSizesQuery.w(context, ref sizes, 1005, 948);
            if ((result != 0)) {
                Fail(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + result.ToString("x")));
            } else {
                headerSize = sizes.cbHeader;
                maxMessageSize = sizes.cbMaximumMessage;
                trailerSize = sizes.cbTrailer;
                try {
                    sendBuffer = new byte[headerSize + maxMessageSize + trailerSize];
                } catch (SystemException e) {
                    Fail(e);
                }
            }
        }
        /// <summary>
        /// Wraps a non-Command error, then forwards it to the stream and, if the logger is also an
        /// ILogSink, to that sink with the error text.
        /// </summary>
        private void ReportError(Exception error)
        {
            Command command;
            if ((error is Command)) {
                command = (Command)error;
            } else {
                command = new Command(error);
            }
            if ((stream != null)) {
                stream.wU(command);
            }
            if ((logger != null)) {
                ILogSink sink = logger as ILogSink;
                if ((sink != null)) {
                    sink.M(command.hQ(), HttpConnection2.GetErrorMessage(error, 40, 126));
                }
            }
        }
        /// <summary>
        /// Copies the native token bytes into a managed array and passes them to the stream as mode
        /// 1; with no stream set, the token is dropped.
        /// </summary>
        private void SendToken(SecBuffer token)
        {
            byte[] data = CryptoProvider.GetSecBufferBytes(token, 980, 920);
            if ((stream != null)) {
                stream.k(data, 0, data.Length, 1, data.Length);
            }
        }
        /// <summary>
        /// Nulling context after deletion keeps a second call, such as one from the finalizer, from
        /// deleting it again.
        /// </summary>
        private void DeleteContext()
        {
            if ((context != null)) {
                WinSSL.DeleteSecurityContext.Invoke(context);
                context = null;
            }
        }
        /// <summary>
        /// Applies a control token to the context, then runs one more InitializeSecurityContext
        /// step to produce the close notify record. If applying fails, nothing is sent and secure
        /// stays set. Otherwise secure is cleared even when the step fails, so no second attempt
        /// follows.
        /// </summary>
        private void SendCloseNotify()
        {
            if ((secure)) {
                SecBuffer token = default(SecBuffer);
                uint attributes = 0u;
                ulong expiry = 0ul;
                if ((SignedData.ApplySecurityControlToken(ref token, ref context, 717, 679) < 0)) {
                    return;
                }
                uint contextFlags = 49436u;
                int status = SignedCertificate.InitializeSecurityContext(credentials.GetHandle(), expectedHost, contextFlags, ref attributes, ref expiry, ref context, ref token, 453, 455);
                if ((status >= 0)) {
                    if ((SecBufferPointer.y(token, 40, 3) != IntPtr.Zero && token.cbBuffer != 0)) {
                        try {
                            SendToken(token);
                        } finally {
                            SSLSockFilter.FreeContextBuffer(token);
                        }
                    }
                }
                secure = false;
            }
        }
        /// <summary>
        /// Errors raised while sending close notify are passed to hU instead of propagating.
        /// </summary>
        public void SafeShutdown()
        {
            try {
                SendCloseNotify();
            } catch (Exception e) {
                hU(e);
            }
        }
        /// <summary>
        /// Sends close notify, then calls Pj on the logger when it implements INegotiationSink.
        /// </summary>
        private void Abort()
        {
            SafeShutdown();
            if ((logger != null)) {
                INegotiationSink sink = logger as INegotiationSink;
                if ((sink != null)) {
                    sink.Pj();
                }
            }
        }
        /// <summary>
        /// Builds an alert record carrying alertCode through the current context, with the server
        /// flag set to !isClient. A negative status throws a Command; an empty token sends nothing.
        /// </summary>
        private void SendAlert(bool fatal, int alertCode)
        {
            SecBuffer token = default(SecBuffer);
            uint contextFlags = 49436u;
            int status = AlertMessageBuilder.BuildAlert(ref token, credentials.GetHandle(), context, contextFlags, !isClient, fatal, (uint)alertCode, 32, 2);
            if ((status < 0)) {
                throw new Command(string.Format("Error during build alert message: {0}", DsaBlobPrivateKey.FormatErrorMessage(status, 683, 756)));
            }
            if ((SecBufferPointer.y(token, 404, 447) != IntPtr.Zero && token.cbBuffer != 0)) {
                try {
                    SendToken(token);
                } finally {
                    SSLSockFilter.FreeContextBuffer(token);
                }
            }
        }
        /// <summary>
        /// Each named protocol covers two codes; unlisted protocol, cipher, hash and key exchange
        /// codes are written in hex, so unknown values still appear in the log.
        /// </summary>
        private string DescribeConnection()
        {
            SecPkgContext_ConnectionInfo info = default(SecPkgContext_ConnectionInfo);
            if ((ConnectionInfoQuery.N(context, ref info, 171, 214) != 0)) {
                return "Connection info not available.";
            }
            string text = "Negotiated SSL parameters:";
            text = text + " Protocol: ";
            switch (info.dwProtocol) {
                case 1u:
                case 2u:
                    text += "PCT1";
                    break;
                case 4u:
                case 8u:
                    text += "SSL2";
                    break;
                case 16u:
                case 32u:
                    text += "SSL3";
                    break;
                case 64u:
                case 128u:
                    text += "TLS1";
                    break;
                case 256u:
                case 512u:
                    text += "TLS1.1";
                    break;
                case 1024u:
                case 2048u:
                    text += "TLS1.2";
                    break;
                default:
                    text += info.dwProtocol.ToString("X8");
                    break;
            }
            text += " Cipher: ";
            switch (info.aiCipher) {
                case 26625:
                    text += "RC4";
                    break;
                case 26115:
                    text += "Triple DES";
                    break;
                case 26114:
                    text += "RC2";
                    break;
                case 26113:
                case 26124:
                    text += "DES";
                    break;
                case 26122:
                    text += "Skipjack";
                    break;
                case 26126:
                case 26127:
                case 26128:
                case 26129:
                    text += "AES";
                    break;
                default:
                    text += info.aiCipher.ToString("X4");
                    break;
            }
            text = text + " Cipher strength: " + info.dwCipherStrength;
            text += " Hash: ";
            switch (info.aiHash) {
                case 32771:
                    text += "MD5";
                    break;
                case 32772:
                    text += "SHA";
                    break;
                case 32780:
                    text += "SHA256";
                    break;
                default:
                    text += info.aiHash.ToString("X4");
                    break;
            }
            text = text + " Hash strength: " + info.dwHashStrength.ToString("X8");
            text += " Key exchange: ";
            switch (info.aiExch) {
                case 9216:
                case 41984:
                    text += "RSA";
                    break;
                case 43524:
                    text += "KEA";
                    break;
                case 43522:
                    text += "DH Ephemeral";
                    break;
                default:
                    text += info.aiExch.ToString("X4");
                    break;
            }
            text = text + "Key exchange strength: " + info.dwExchStrength;
            return text;
        }
        /// <summary>
        /// Throws the given error as is; callers rely on this to leave the calling method.
        /// </summary>
        private void Fail(Exception error)
        {
            throw error;
        }
        /// <summary>
        /// A null error means success, and listeners then receive a null Command. A non-null error
        /// is wrapped as a Command and passed to hU first. The stream's wO is called in both cases.
        /// </summary>
        private void CompleteHandshake(Exception error)
        {
            Command command = null;
            if ((error != null)) {
                if ((error is Command)) {
                    command = (Command)error;
                } else {
                    command = new Command(error);
                }
                hU(command);
            }
            if ((logger != null)) {
                INegotiationSink sink = logger as INegotiationSink;
                if ((sink != null)) {
                    sink.hw(command);
                }
            }
            if ((stream != null)) {
                stream.wO();
            }
        }
    }
}
