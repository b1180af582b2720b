/*
 * Runs a TLS/SSL channel over a byte stream using the platform security package. Raw network bytes
 * enter through WriteChunk, where they either drive the handshake or are decrypted in place, and
 * the plaintext goes to the attached IByteSink. WriteFrame encrypts outgoing data into records and
 * writes them to the same sink. The receive buffer context.Token keeps plaintext in its first
 * decryptedLength bytes and unprocessed bytes up to receivedLength, and each stage shifts consumed
 * bytes to the front. The setters must run before SetSink, which acquires credentials and, for a
 * client, sends the first handshake token. ContinueHandshake then finishes the handshake, checks
 * the peer certificate and reports the outcome through the IHeaderWriter.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
    /// <summary>
    /// Dotted object identifiers for the RSA and DSA key algorithms, kept as string constants.
    /// </summary>
    internal sealed class KeyOids
    {
        internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
        internal const string DsaOid = "1.2.840.10040.4.1";

        public KeyOids() { }
    }

    internal sealed class SslChannel : ExpectSession, IStreamWriter {

        /// <summary>
        /// Is the SSL connection valid, and can traffic be encrypted or decrypted.
        /// </summary>
        private bool secureChannelReady;
        /// <summary>
        /// Is the SSL handshake occurring.
        /// </summary>
        private bool handshaking;
        /// <summary>
        /// Whether a server asks for and verifies the client certificate.
        /// </summary>
        private bool verifyPeerCertificate;
        /// <summary>
        /// Cipher strength from the constructor, passed to credential acquisition in SetSink.
        /// </summary>
        private int credentialSetting;
        /// <summary>
        /// Set through SetLimit and passed as the first argument to credential acquisition.
        /// </summary>
        private int protocolSetting;
        /// <summary>
        /// The length of decrypted data at the start of the receive buffer.
        /// </summary>
        private int decryptedLength;
        /// <summary>
        /// The length of data received in the SSL buffer.
        /// </summary>
        private int receivedLength;
        /// <summary>
        /// Trailer size of one record, read in LoadStreamSizes; it is room reserved after each
        /// encrypted chunk in recordBuffer.
        /// </summary>
        private int trailerSize;
        /// <summary>
        /// Target name for the client handshake and the name a server certificate must match in
        /// VerifyCertificate.
        /// </summary>
        private string serverName;
        /// <summary>
        /// Holds an SSL record.
        /// </summary>
        private byte[] recordBuffer;
        /// <summary>
        /// Receives progress text, certificate details and handshake results; several paths call it
        /// without a null check, so it must be set before SetSink.
        /// </summary>
        private IHeaderWriter eventTarget;
        /// <summary>
        /// Set once in the static constructor; with checkCloseAlert it turns on the manual
        /// close-alert check in DecryptReceived.
        /// </summary>
        private static bool isWindowsXp;
        private static bool checkCloseAlert;
        /// <summary>
        /// Shared session state: the credential and context handles, the 64 KiB receive buffer, the
        /// lock objects and the side flag. IsAuthenticated true means client side, and IsClosed is
        /// true while the channel is established and decrypting.
        /// </summary>
        private ParseUtilities.SecurityContext context;

        /// <summary>
        /// Records whether the OS version is 5.1, so DecryptReceived can detect close alerts by
        /// inspecting the record itself.
        /// </summary>
        static SslChannel() {
            isWindowsXp = false;
            checkCloseAlert = false;
            Version version = Environment.OSVersion.Version;
            isWindowsXp = (version.Major == 5 && version.Minor == 1);
        }

        /// <summary>
        /// The settings of the connection that credentials are acquired with: the side, whether the
        /// logged-on user's credentials are used, the cipher strength, the provider, the chain
        /// policy flags, whether an earlier credential handle is reused and the chain flags.
        /// </summary>
        public SslChannel(bool clientMode, bool useDefaultCredentials, int cipherStrength, string provider, int policyFlags, bool reuseCredentials, int chainFlags) : base(new object()) {
            context = new ParseUtilities.SecurityContext();
            context.Context = new object();
            context.State = new object();
            context.IsAuthenticated = clientMode;
            context.Principal = provider;
            context.Flags = chainFlags;
            isAuthenticated = useDefaultCredentials;
            credentialSetting = cipherStrength;
            tickCount = policyFlags;
            isReady = reuseCredentials;
        }

        /// <summary>
        /// Releases the security context when the object is collected; exceptions are swallowed
        /// because a finalizer must not throw.
        /// </summary>
        ~SslChannel() {
            try {
                DeleteContext();
            }
            catch {}
        }

        /// <summary>
        /// Target name handed to credential acquisition in SetSink.
        /// </summary>
        public void Touch(string value) {
            context.TargetName = value;
        }

        public void Tag(string value) {
            serverName = value;
        }

        /// <summary>
        /// On a server this makes the handshake request a client certificate and verify it; on a
        /// client it forces the server certificate check even though the check runs anyway.
        /// </summary>
        public void SetFlag(bool value) {
            verifyPeerCertificate = value;
        }

        /// <summary>
        /// Certificate whose handle is passed when credentials are acquired; null passes
        /// IntPtr.Zero.
        /// </summary>
        public void SetRoute(Certificate value) {
            context.Credentials = value;
        }

        /// <summary>
        /// Exposes the credential handle so another channel can take it through SetContext and,
        /// with reuse enabled, skip acquiring its own.
        /// </summary>
        public object GetState() {
            object value = context.CredentialHandle;
            return value;
        }

        /// <summary>
        /// The explicit cast throws if the value is not a SecHandle.
        /// </summary>
        public void SetContext(object value) {
            context.CredentialHandle = (SecHandle)value;
        }

        public void SetLimit(int value) {
            protocolSetting = value;
        }

        public void SetPolicy(EntryCache value) {
        }

        public void SetHeader(IHeaderWriter value) {
            eventTarget = value;
        }

        /// <summary>
        /// Overrides the credential-reuse flag given to the constructor.
        /// </summary>
        public void SetEnabled(bool value) {
            isReady = value;
        }

        /// <summary>
        /// Starts a session on a new sink: allocates a fresh 64 KiB receive buffer, clears the
        /// close and secure flags and enters handshaking. The order matters because the client's
        /// first token is sent through the sink set here.
        /// </summary>
        public void SetSink(IByteSink value) {
            base.recorder = value;
            context.Token = new byte[65536];
            isDirty = false;
            secureChannelReady = false;
            context.IsClosed = false;
            handshaking = true;

            try {
                // New credentials are acquired unless reuse is enabled and a handle already
                // exists, for example one passed in through SetContext.
                if (!(isReady && context.CredentialHandle != null)) {
                    try {
                        object handle = RegistryHelper.AcquireCredentialsHandle<string, SecHandle, string>(protocolSetting, context.IsAuthenticated, verifyPeerCertificate, isAuthenticated, credentialSetting, context.TargetName, context.Principal, context.Credentials == null ? IntPtr.Zero : context.Credentials.GetHandle(), context.CredentialHandle, 'ǥ', 457);
                        context.CredentialHandle = handle as SecHandle;
                    } catch (NSSystemException ex) {
                        throw new CodecException(ex, 273, ex.Message);
                    }
                }
                // Only the client sends the first token; a server waits for the peer's data in
                // WriteChunk.
                if (context.IsAuthenticated) {
                    eventTarget.AddHeader("Starting secure channel handshake.");
                    StartHandshake();
                }
                // Aligns the plaintext boundary with the received count, so nothing already in the
                // buffer is treated as decrypted.
                decryptedLength = receivedLength;
            } catch (Exception ex) {
                throw new CodecException(ex);
            }
        }

        /// <summary>
        /// While the channel is established, only decrypted bytes count as readable. Once
        /// handshaking has ended without a secure channel, or after the peer closed it, every
        /// received byte counts. During the handshake nothing is readable.
        /// </summary>
        public bool IsReady() {
            if (context.IsClosed) {
                return decryptedLength > 0;
            }
            if (!handshaking) {
                return receivedLength > 0;
            }
            return false;
        }

        /// <summary>
        /// Copies readable bytes from the front of the receive buffer and shifts the rest down.
        /// Example: with decryptedLength 100, receivedLength 150 and count 40, bytes 0 to 39 are
        /// returned and the counts become 60 and 110.
        /// </summary>
        public int ReadChunk(byte[] buffer, int offset, int count) {
            count = Math.Min(buffer.Length - offset, count);
            if (context.IsClosed) {
                count = Math.Min(decryptedLength, count);
            } else {
                count = Math.Min(receivedLength, count);
            }

            Array.Copy(context.Token, 0, buffer, offset, count);
            Array.Copy(context.Token, count, context.Token, 0, receivedLength - count);

            receivedLength -= count;
            if (context.IsClosed) {
                decryptedLength -= count;
            }

            // After the peer signalled the end of the session and the last buffered byte has been
            // read, a close token is sent and the sink is paused.
            if (isDirty && receivedLength == 0) {
                SendCloseNotify();
                base.recorder.SetPaused(true);
            }
            return count;
        }

        /// <summary>
        /// Network input entry point: appends count bytes after the received data under the receive
        /// lock. This lock is separate from the one WriteFrame uses, so sending and receiving do
        /// not block each other.
        /// </summary>
        public void WriteChunk(byte[] buffer, int offset, int count) {
            object lockObject = context.State;
            Monitor.Enter(lockObject);
            try {
                Array.Copy(buffer, offset, context.Token, receivedLength, count);
                ProcessReceived(count);
            } finally {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// A zero count means the peer disconnected. Otherwise the bytes are processed in a loop:
        /// while the handshake returns true or records remain to decrypt, the loop goes on. After
        /// that, any readable bytes are pushed to the sink.
        /// </summary>
        private void ProcessReceived(int count) {
            bool more;
            int consumed;
            if (count == 0) {
                if (handshaking) {
                    eventTarget.AddHeader("Remote end disconnected during SSL handshake.");
                    handshaking = false;
                }
            } else {
                receivedLength += count;
                if (handshaking) {
                    eventTarget.AddHeader("Receiving " + count + " bytes of handshake data.");
                }
                // ContinueHandshake can end the handshake and set IsClosed in the same pass, so
                // the loop then moves on to decrypt any application data that followed the final
                // handshake message.
                more = context.IsClosed || handshaking;
                while (more) {
                    if (handshaking) {
                        more = ContinueHandshake();
                    } else {
                        more = context.IsClosed && DecryptReceived();
                    }
                }
            }
            // isConnected is set by DecryptReceived when the peer asks to renegotiate. The client
            // sends a new first token, and both sides return to handshaking so later bytes feed
            // ContinueHandshake.
            if (isConnected) {
                if (context.IsAuthenticated) {
                    StartHandshake();
                }
                handshaking = true;
                isConnected = false;
            }
            // Offers the readable bytes to the sink, which returns how many it took. The
            // unconsumed remainder is moved to the front of the buffer.
            if (!handshaking) {
                consumed = context.IsClosed ? decryptedLength : receivedLength;
                consumed = base.recorder.ReadBlock(context.Token, 0, consumed);
                if (context.IsClosed) {
                    decryptedLength -= consumed;
                }
                receivedLength -= consumed;
                Array.Copy(context.Token, consumed, context.Token, 0, receivedLength);
            }
            if (isDirty && receivedLength == 0) {
                base.recorder.SetPaused(true);
            }
        }

        /// <summary>
        /// Sends application data. It refuses with SocketException 10035 while handshaking and
        /// writes plainly when no secure channel exists. Otherwise it splits the data into chunks
        /// of at most the maximum message size. Example: with a maximum of 16384, 40000 bytes go
        /// out as 16384, 16384 and 7232.
        /// </summary>
        public void WriteFrame(byte[] buffer, int offset, int count, int mode) {
            int chunk;
            int encrypted;
            object lockObject = context.Context;
            Monitor.Enter(lockObject);
            try {
                // Raises any error stored earlier before anything is written.
                ThrowPending();
                if (handshaking) {
                    throw new SocketException(10035);
                }
                if (secureChannelReady) {
                    while (count > 0) {
                        chunk = Math.Min(count, sessionId);
                        // The plaintext goes after header-size bytes (base.versionNumber), so the
                        // encryption call can fill the header and trailer around it in
                        // recordBuffer.
                        Array.Copy(buffer, offset, recordBuffer, base.versionNumber, chunk);

                        encrypted = 0;
                        try {
                            encrypted = RelativeDistinguishedName.EncryptData<SecHandle>(recordBuffer, base.versionNumber, trailerSize, chunk, context.ContextHandle, 'Ȗ', 'Ʉ');
                        } catch (NSSystemException ex) {
                            throw new CodecException(ex, 283, ex.Message);
                        }

                        // Writes the encrypted length while also passing the plaintext length of
                        // the chunk.
                        base.recorder.WriteRegion(recordBuffer, 0, encrypted, 1, chunk);

                        // Mode 2 gives the sink a copy of each plaintext chunk, and mode 3 signals
                        // it with null. Other modes pass nothing.
                        if (mode == 2) {
                            byte[] plain = new byte[chunk];
                            Array.Copy(buffer, offset, plain, 0, chunk);
                            base.recorder.Consume(plain);
                        } else {
                            if (mode == 3) {
                                base.recorder.Consume(null);
                            }
                        }

                        count -= chunk;
                        offset += chunk;
                    }
                } else {
                    base.recorder.WriteRegion(buffer, offset, count, mode, count);
                }
            } finally {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Produces the client's first handshake token with no peer input and sends it. A negative
        /// status ends the handshake and throws, and any other status without a token does nothing.
        /// </summary>
        private void StartHandshake() {
            SecBuffer outToken = default(SecBuffer);
            uint attributes = 0u;
            ulong expiry = 0ul;
            uint requestFlags = 49436u;
            int status = Md5Hmac.InitSecurityContext<SecHandle, string>(context.CredentialHandle, serverName, requestFlags, ref attributes, ref expiry, ref context.ContextHandle, null, 0u, ref outToken, 231, 216);
            if (status == 590610 && outToken.cbBuffer != 0 && NetUtil.GetSecBufferPointer(outToken, 352, 360) != IntPtr.Zero) {
                try {
                    if (eventTarget != null) {
                        eventTarget.AddHeader("Sending " + outToken.cbBuffer + " bytes of handshake data.");
                    }
                    SendToken(outToken);
                    handshaking = true;
                } finally {
                    // The token buffer belongs to the security package, so it is freed even if
                    // sending fails.
                    SSLSockFilter.FreeContextBuffer(outToken);
                }
            } else if (status < 0) {
                handshaking = false;
                throw new CodecException(276, string.Format("Error during handshake: {0}", RsaPrivateKey.FormatError(status, 440, 428)));
            }
        }

        /// <summary>
        /// Feeds the bytes between decryptedLength and receivedLength to the security package and
        /// sends any reply token. When the handshake completes, it checks the certificate and
        /// switches to the established state. It returns true when the caller should loop again.
        /// </summary>
        private bool ContinueHandshake() {
            SecBuffer[] extraBuffers = new SecBuffer[2];
            SecBuffer outToken = default(SecBuffer);
            uint attributes = 0u;
            ulong expiry = 0ul;
            uint requestFlags = 49436u;
            bool isServer = !context.IsAuthenticated;
            string side = isServer ? "client" : "server";
            string message;
            int status;
            bool result;

            if (isServer && verifyPeerCertificate) {
                // On a server that verifies peers, bit 2 is added to the request flags so the
                // client certificate is asked for.
                requestFlags |= 2u;
            }
            status = TextUtil.InitSecurityContext<SecHandle>(context.Token, extraBuffers, requestFlags, context.CredentialHandle, isServer, receivedLength, decryptedLength, ref outToken, ref context.ContextHandle, ref attributes, ref expiry, 'Σ', 994);
            // A reply token is sent on success, on the continue status, and on failure when
            // attribute bit 16384 is set, so a token produced alongside an error still reaches the
            // peer.
            if (status == 0 || status == 590610 || (status < 0 && (attributes & 16384u) != 0u)) {
                if (outToken.cbBuffer != 0 && NetUtil.GetSecBufferPointer(outToken, 840, 832) != IntPtr.Zero) {
                    try {
                        eventTarget.AddHeader("Sending " + outToken.cbBuffer + " bytes of handshake data.");
                        SendToken(outToken);
                    } finally {
                        Md4Hash.FreeBuffer(outToken, 462, 400);
                    }
                }
            }

            // This status returns false without touching the buffer, so the partial record stays
            // and the next WriteChunk appends the rest.
            if (status == -2146893032) {
                result = false;
            } else {
                if (status < 0) {
                    message = string.Format("Error during handshake: {0}", RsaPrivateKey.FormatError(status, 440, 428));
                    // A failed handshake is reported to the client object and the connection is
                    // torn down.
                    handshaking = false;
                    NotifyHandshakeResult(new CodecException(276, message));
                    AbortConnection();
                }
                // Drops the consumed handshake bytes and moves any unprocessed extra bytes after
                // the decrypted region.
                receivedLength = decryptedLength;
                ObjectStack.SaveExtraBuffers(context.Token, extraBuffers, ref receivedLength, 'Ή', 985);

                if (status == 0) {
                    // The certificate check is skipped only on a server that does not verify
                    // peers; a client always checks the server certificate.
                    if (!(isServer && !verifyPeerCertificate)) {
                        IntPtr certContext = IntPtr.Zero;
                        string statusText = null;
                        string subject = null;
                        string issuer = null;
                        int error;
                        try {
                            error = SecurityHelper.QueryHandleAttribute<SecHandle>(context.ContextHandle, ref certContext, 344, 262);
                            if (error != 0) {
                                message = "Can't find " + side + " certificate. Error " + error.ToString("X8");
                                eventTarget.AddHeader(message);
                                ReportError(new CodecException(280, message));
                            } else {
                                // A server checks the client chain with an empty name and policy
                                // 1, while a client checks the server chain against serverName
                                // with policy 2.
                                error = VerifyCertificate(certContext, isServer ? "" : serverName, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer);
                                if (error != 0) {
                                    message = "Error verifying " + side + " certificate: " + error.ToString("X8");
                                    eventTarget.AddHeader(message);
                                    ReportError(new CodecException(280, message));
                                }
                            }

                            // Passed as an array so the event target's WriteHeader can overturn
                            // the verdict; the value is read again afterwards.
                            bool[] accepted = new bool[] { error == 0 };
                            byte[] certificate = Md4Hash.GetDerEncoding(certContext, '˧', 648);
                            if (certificate == null || certificate.Length == 0) {
                                throw new Exception();
                            }
                            // The DER bytes are turned into a PEM CERTIFICATE section before they
                            // go to the event target.
                            certificate = PemConverter.ExtractPemSection(PemConverter.CopyBytes(certificate), "CERTIFICATE");
                            eventTarget.WriteHeader(certificate, subject, issuer, statusText, accepted);
                            // A rejected certificate returns false before the established state is
                            // set, so handshaking stays true and nothing is sent encrypted.
                            if (!accepted[0]) {
                                eventTarget.AddHeader(side + " certificate verification failed. Aborting connection...");
                                NotifyHandshakeResult(new SystemException(side + " certificate verification failed. Connection aborted."));
                                return false;
                            }
                        } finally {
                            // The certificate context is freed on every path, including the throw
                            // on an empty encoding.
                            if (certContext != IntPtr.Zero) {
                                CodecStreamReader.l(certContext, 712, 671);
                            }
                        }
                    }
                    // IsClosed true marks the channel as established; decryption and the plaintext
                    // boundary depend on it from here on.
                    handshaking = false;
                    secureChannelReady = true;
                    context.IsClosed = true;
                    eventTarget.AddHeader(GetConnectionInfo());
                    // Record sizes must be loaded before WriteFrame encrypts, since they size
                    // recordBuffer.
                    LoadStreamSizes();
                    NotifyHandshakeResult(null);
                }

                if (status == 590624) {
                    eventTarget.AddHeader("Client certificate requested from server.");
                    result = true;
                } else {
                    // Returns true if bytes are left after the handshake, so the caller's loop
                    // goes on to process them.
                    result = receivedLength > decryptedLength;
                }
            }
            return result;
        }

        /// <summary>
        /// Decrypts one record in place and updates both boundaries, so the plaintext joins the
        /// decrypted region and leftover bytes follow it. It returns true while the channel is
        /// established and more bytes remain.
        /// </summary>
        private bool DecryptReceived() {
            SecBuffer[] buffers = new SecBuffer[4];
            int status = ByteArrayPacket.DecryptSegment<SecHandle>(buffers, context.ContextHandle, context.Token, decryptedLength, receivedLength, '°', '¾');
            // An incomplete record returns false and waits for more input.
            if (status == -2146893032) {
                return false;
            }

            if (isWindowsXp || checkCloseAlert) {
                if (status == 0) {
                    for (int i = 1; i < buffers.Length; i++) {
                        if (buffers[i].BufferType == 1u && buffers[i].cbBuffer == 0) {
                            // Byte 21 is the TLS alert content type. A successful decrypt of an
                            // alert record with an empty data buffer is treated like the
                            // end-of-session status.
                            if (context.Token[decryptedLength] == 21) {
                                status = 590615;
                            }
                            break;
                        }
                    }
                }
            }

            // The peer ended the session: isDirty makes ReadChunk and ProcessReceived send a close
            // token and pause once the buffer drains, and IsClosed goes false.
            if (status == 590615) {
                isDirty = true;
                context.IsClosed = false;
                eventTarget.AddHeader("Remote end signaled end of session.");
            } else if (status == 590625) {
                // Triggers the renegotiation step in ProcessReceived.
                isConnected = true;
            } else if (status != 0) {
                throw new CodecException(284, "Error decrypting data: " + RsaPrivateKey.FormatError(status, 596, 576));
            }

            AspNetServerHost.ProcessSecBuffers(context.Token, buffers, ref decryptedLength, ref receivedLength, 245, 229);
            return context.IsClosed && receivedLength > decryptedLength;
        }

        /// <summary>
        /// Builds the peer's chain with context.Flags and checks it against the policy using the
        /// flags stored in tickCount. It returns the policy error code, 0 when the chain is
        /// accepted, and fills in the subject, issuer and a status text for the event target.
        /// </summary>
        private int VerifyCertificate(IntPtr certContext, string name, uint policy, ref string statusText, ref string subject, ref string issuer) {
            IntPtr chainContext = IntPtr.Zero;
            int error = 0;
            subject = CertificateReader.ReadCertificateField(certContext, 672, 'ʩ');
            issuer = KeyAlgorithm.GetCertIssuer(certContext, 191, 194);
            CERT_CHAIN_POLICY_STATUS policyStatus;
            try {
                try {
                    chainContext = DiagnosticsHelper.GetChainContextHandle(certContext, context.Flags, 638, 'Ȧ');
                } catch (NSSystemException ex) {
                    error = 274;
                    ThrowException(new CodecException(ex));
                    return error;
                }

                policyStatus = default(CERT_CHAIN_POLICY_STATUS);
                if (!CertificateEntry2.CheckChainPolicy<string>(name, chainContext, policy, tickCount, ref policyStatus, 558, 'ɤ')) {
                    error = 275;
                    ThrowException(new CodecException(275, "Cannot verify certificate chain: " + CertificateStore4.GetLastErrorText('ɼ', 524)));
                    return error;
                }

                error = (int)policyStatus.dwError;
                // The prefix holds the checked name and the hex code. Example: name "host" with
                // code 0x800B0109 gives "host [800B0109] A certification chain processed correctly
                // but ...", while code 0 gives just "OK".
                statusText = name + " [" + policyStatus.dwError.ToString("X8") + "] ";
                switch (policyStatus.dwError) {
                    case 0u:
                        statusText = "OK";
                        break;
                    case 0x80096004u:
                        statusText = statusText + "The signature of the certificate cannot be verified.";
                        break;
                    case 0x80096019u:
                        statusText = statusText + "The certificate's basic constraints are invalid or missing.";
                        break;
                    case 0x80092010u:
                        statusText = statusText + "The certificate or signature has been revoked.";
                        break;
                    case 0x80092013u:
                        statusText = statusText + "Since the revocation server was offline, the called function was not able to complete the revocation check.";
                        break;
                    case 0x800B0101u:
                        statusText = statusText + "A required certificate is not within its validity period.";
                        break;
                    case 0x800B0102u:
                        statusText = statusText + "The validity periods of the certification chain do not nest correctly.";
                        break;
                    case 0x800B0103u:
                        statusText = statusText + "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
                        break;
                    case 0x800B0106u:
                        statusText = statusText + "A certificate is being used for a non permitted purpose.";
                        break;
                    case 0x800B0109u:
                        statusText = statusText + "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                        break;
                    case 0x800B010Au:
                        statusText = statusText + "A chain of certificates was not correctly created.";
                        break;
                    case 0x800B010Cu:
                        statusText = statusText + "A certificate in the chain has been explicitly revoked by its issuer.";
                        break;
                    case 0x800B010Du:
                        statusText = statusText + "The root certificate is a testing certificate and policy settings disallow test certificates.";
                        break;
                    case 0x800B010Eu:
                        statusText = statusText + "The revocation process could not continue. The certificates could not be checked.";
                        break;
                    case 0x800B010Fu:
                        statusText = statusText + "The certificate's CN name does not match the passed value.";
                        break;
                    case 0x800B0110u:
                        statusText = statusText + "The certificate is not valid for the requested usage.";
                        break;
                    default:
                        statusText = statusText + "(unknown status code)";
                        break;
                }
            } finally {
                // The chain context is freed on every path, including the early returns.
                if (chainContext != IntPtr.Zero) {
                    WinSSL.CertFreeCertificateChain(chainContext);
                }
            }
            return error;
        }

        /// <summary>
        /// Asks the security package for header, maximum message and trailer sizes. It stores them
        /// in base.versionNumber, sessionId and trailerSize, and allocates recordBuffer to hold one
        /// full record.
        /// </summary>
        private void LoadStreamSizes() {
            SecPkgContext_StreamSizes value = default(SecPkgContext_StreamSizes);
            int status = ExtensionList.QueryStreamSizes<SecHandle>(context.ContextHandle, ref value, 571, 562);
            if (status != 0) {
                ThrowException(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + status.ToString("x")));
            } else {
                base.versionNumber = value.cbHeader;
                sessionId = value.cbMaximumMessage;
                trailerSize = value.cbTrailer;
                try {
                    recordBuffer = new byte[base.versionNumber + sessionId + trailerSize];
                } catch (SystemException ex) {
                    ThrowException(ex);
                }
            }
        }

        /// <summary>
        /// Wraps any exception as a CodecException, attaches it to the sink and, when the event
        /// target is a SocketConnection, raises its error event with the code and message.
        /// </summary>
        private void ReportError(Exception error) {
            CodecException codecError;
            if (error is CodecException) {
                codecError = (CodecException)error;
            } else {
                codecError = new CodecException(error);
            }
            if (base.recorder != null) {
                base.recorder.Attach(codecError);
            }
            if (eventTarget != null) {
                SocketConnection connection = eventTarget as SocketConnection;
                if (connection != null) {
                    connection.OnError(codecError.GetCode(), error.Message);
                }
            }
        }

        /// <summary>
        /// Copies a token out of the security buffer and writes it to the sink unencrypted in mode
        /// 1; nothing is sent if no sink is attached.
        /// </summary>
        private void SendToken(SecBuffer token) {
            byte[] data = SortedListHelper.GetSecBufferBytes(token, 401, 411) as byte[];
            if (base.recorder != null) {
                base.recorder.WriteRegion(data, 0, data.Length, 1, data.Length);
            }
        }

        private void DeleteContext() {
            if (context.ContextHandle != null) {
                WinSSL.DeleteSecurityContext.Invoke(context.ContextHandle);
                context.ContextHandle = null;
            }
        }

        /// <summary>
        /// Applies a control token to the context and then asks the security package for the
        /// resulting close message, which is sent unencrypted. Afterwards the channel is no longer
        /// marked secure, unless applying the control failed.
        /// </summary>
        private void SendCloseNotify() {
            SecBuffer outToken;
            uint attributes;
            ulong expiry;
            int status;
            if (secureChannelReady) {
                outToken = default(SecBuffer);
                attributes = 0u;
                expiry = 0ul;
                if (FileCertificateStore.ApplySecurityControl(ref outToken, ref context.ContextHandle, 236, 'Ç') < 0) {
                    return;
                }
                status = Md5Hmac.InitSecurityContext<SecHandle, string>(context.CredentialHandle, serverName, 49436u, ref attributes, ref expiry, ref context.ContextHandle, null, 0u, ref outToken, 588, 627);
                if (status >= 0) {
                    if (NetUtil.GetSecBufferPointer(outToken, 361, 353) != IntPtr.Zero && outToken.cbBuffer != 0) {
                        try {
                            SendToken(outToken);
                        } finally {
                            SSLSockFilter.FreeContextBuffer(outToken);
                        }
                    }
                }
                secureChannelReady = false;
            }
        }

        /// <summary>
        /// Sends the close token without throwing; a failure is stored through SetException
        /// instead.
        /// </summary>
        public void Clear() {
            try {
                SendCloseNotify();
            } catch (Exception ex) {
                SetException(ex);
            }
        }

        /// <summary>
        /// Sends the close token and then disconnects the socket when the event target is a
        /// ProxiedTcpClient.
        /// </summary>
        private void AbortConnection() {
            this.Clear();
            if (eventTarget != null) {
                ProxiedTcpClient client = eventTarget as ProxiedTcpClient;
                if (client != null) {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// Formats the negotiated parameters as one log line. Each protocol name covers two values,
        /// and unknown values print as hex. For example, dwProtocol 64 gives "TLS1" and 2048 gives
        /// "00000800". Hash strength is printed in hex, while the other strengths are decimal.
        /// </summary>
        private string GetConnectionInfo() {
            SecPkgContext_ConnectionInfo value = default(SecPkgContext_ConnectionInfo);
            if (PublicKeySpec.QueryConnectionInfo<SecHandle>(context.ContextHandle, ref value, 369, 'ė') != 0) {
                return "Connection info not available.";
            }

            string text = "Negotiated SSL parameters:";
            text += " Protocol: ";
            switch (value.dwProtocol) {
                case 1:
                case 2:
                    text += "PCT1";
                    break;
                case 4:
                case 8:
                    text += "SSL2";
                    break;
                case 16:
                case 32:
                    text += "SSL3";
                    break;
                case 64:
                case 128:
                    text += "TLS1";
                    break;
                default:
                    text += value.dwProtocol.ToString("X8");
                    break;
            }

            text += " Cipher: ";
            switch (value.aiCipher) {
                case 0x6801:
                    text += "RC4";
                    break;
                case 0x6603:
                    text += "Triple DES";
                    break;
                case 0x6602:
                    text += "RC2";
                    break;
                case 0x6601:
                case 0x660C:
                    text += "DES";
                    break;
                case 0x660A:
                    text += "Skipjack";
                    break;
                default:
                    text += value.aiCipher.ToString("X4");
                    break;
            }
            text += " Cipher strength: " + value.dwCipherStrength;

            text += " Hash: ";
            switch (value.aiHash) {
                case 0x8003:
                    text += "MD5";
                    break;
                case 0x8004:
                    text += "SHA";
                    break;
                default:
                    text += value.aiHash.ToString("X4");
                    break;
            }
            text += " Hash strength: " + value.dwHashStrength.ToString("X8");

            text += " Key exchange: ";
            switch (value.aiExch) {
                case 0x2400:
                case 0xA400:
                    text += "RSA";
                    break;
                case 0xAA04:
                    text += "KEA";
                    break;
                case 0xAA02:
                    text += "DH Ephemeral";
                    break;
                default:
                    text += value.aiExch.ToString("X4");
                    break;
            }
            text += " Key exchange strength: " + value.dwExchStrength;
            return text;
        }

        /// <summary>
        /// Throws the given exception as it stands; callers still return afterwards.
        /// </summary>
        private void ThrowException(Exception error) {
            throw error;
        }

        /// <summary>
        /// Reports the handshake outcome, null meaning success, to the event target when it is a
        /// ProxiedTcpClient. It then pauses the sink in either case.
        /// </summary>
        private void NotifyHandshakeResult(Exception error) {
            CodecException codecError = null;
            if (error != null) {
                if (error is CodecException) {
                    codecError = (CodecException)error;
                } else {
                    codecError = new CodecException(error);
                }
            }
            if (eventTarget != null) {
                ProxiedTcpClient client = eventTarget as ProxiedTcpClient;
                if (client != null) {
                    client.HandleSslResult(codecError);
                }
            }

            if (base.recorder != null) {
                base.recorder.Pause();
            }
        }
    }

}
