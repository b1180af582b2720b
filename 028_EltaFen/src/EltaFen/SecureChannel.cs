/*
 * Runs an SSL/TLS session over an ISocketConnection using Windows security-context structures such
 * as SecBuffer and SecHandle. BeginHandshake gets credentials and, on the client side, sends the
 * first handshake token. Received bytes come in through WriteEncrypted into one shared 64 KiB
 * buffer, session.token. ProcessReceived passes them to ContinueHandshake until the handshake
 * succeeds, and after that to DecryptIncoming, then hands plaintext on through context.DeliverData
 * or ReadPlaintext. EncryptAndSend cuts outgoing plaintext into records sized by ReadStreamSizes.
 * The setters store what BeginHandshake reads, so they have to run before it.
 */
using System;
using System.Net.Sockets;

using nsoftware.Sys.Internal.Public;

namespace EltaFen
{
    /// <summary>
    /// Two counters describe session.token. session.maxMessageSize is the number of bytes held in
    /// it, and session.receiveBufferSize is how many of those, counted from index 0, are already
    /// decrypted plaintext. session.isConnected marks a handshake in progress. canEncrypt and
    /// canDecrypt become true only after a handshake completes.
    /// </summary>
    internal sealed class SecureChannel : ExpectSession, IDataHandler
    {
        public void SetHostName(string name)
        {
            this.hostName = name;
        }
        public void SetTargetName(string name)
        {
            this.targetName = name;
        }
        public void SetVerifyPeer(bool verify)
        {
            // Stored in session.isAuthenticated and passed to AcquireCredentials.
            // ContinueHandshake also uses it to decide whether a server requests and verifies a
            // client certificate.
            this.session.isAuthenticated = verify;
        }
        public void SetCredentials(Certificate certificate)
        {
            // With a null certificate, BeginHandshake passes IntPtr.Zero to AcquireCredentials in
            // place of a store handle.
            this.session.credentials = certificate;
        }
        public object GetSecurityHandle()
        {
            // Together with SetSecurityHandle and SetIsEstablished(true), this lets one
            // credentials handle be carried to another channel so that BeginHandshake can skip
            // AcquireCredentials.
            object result = this.ContextHandle;
            return result;
        }
        public void SetSecurityHandle(object handle)
        {
            // A value that is not a SecHandle makes this cast throw.
            this.ContextHandle = (SecHandle)handle;
        }
        public void SetCredentialFlags(int flags)
        {
            // The value goes into session.sendBufferSize, which BeginHandshake passes as the first
            // argument of AcquireCredentials.
            this.session.sendBufferSize = flags;
        }
        public void SetStatusHandler(BoundedCache handler)
        {
        }
        public void SetLogSink(SecureLogger sink)
        {
            // BeginHandshake, ProcessReceived, ContinueHandshake and DecryptIncoming call
            // logSink.ReportStatus without a null check, so a sink has to be set before data
            // flows.
            this.logSink = sink;
        }
        public void SetIsEstablished(bool established)
        {
            // When this is true and ContextHandle already holds a handle, BeginHandshake reuses
            // that handle and does not acquire new credentials.
            this.session.isSigned = established;
        }
        /// <summary>
        /// Puts the channel into handshake mode with an empty decrypt state. Any failure, including
        /// the ArchiveException with code 273 from credential acquisition, is wrapped once more by
        /// the outer catch.
        /// </summary>
        public void BeginHandshake(ISocketConnection connection)
        {
            this.session.context = connection;
            // WriteEncrypted appends at offset session.maxMessageSize, so buffered input larger
            // than these 65536 bytes makes Array.Copy throw.
            this.session.token = new byte[65536];
            this.session.isOpen = false;
            this.canEncrypt = false;
            this.canDecrypt = false;
            // While this flag is set, ProcessReceived routes input to ContinueHandshake and
            // EncryptAndSend refuses to send.
            this.session.isConnected = true;
            try
            {
                if (!this.session.isSigned || this.ContextHandle == null)
                {
                    try
                    {
                        this.ContextHandle = Tokenizer.AcquireCredentials<string, SecHandle, string>(this.session.sendBufferSize, this.isClient, this.session.isAuthenticated, this.session.isClosed, this.credentialOptions, this.hostName, this.session.targetName, ((this.session.credentials == null) ? IntPtr.Zero : this.session.credentials.GetStoreHandle()), this.ContextHandle, 879, '̌');
                    }
                    catch (NSSystemException ex)
                    {
                        throw new ArchiveException(ex, 273, ex.Message);
                    }
                }
                // Only the client speaks first. A server waits for the peer's first token to
                // arrive through WriteEncrypted.
                if (this.isClient)
                {
                    this.logSink.ReportStatus("Starting secure channel handshake.");
                    this.StartHandshake();
                }
                this.session.receiveBufferSize = this.session.maxMessageSize;
            }
            catch (Exception ex2)
            {
                throw new ArchiveException(ex2);
            }
        }
        /// <summary>
        /// After the handshake, data is readable only when decrypted plaintext is waiting. During a
        /// handshake nothing is readable. With decryption off, for example after DecryptIncoming
        /// saw the end of session, any buffered byte counts as readable.
        /// </summary>
        public bool CanReadNow()
        {
            bool result;
            if (this.canDecrypt)
            {
                result = (this.session.receiveBufferSize > 0);
            }
            else if (this.session.isConnected)
            {
                result = false;
            }
            else
            {
                result = (this.session.maxMessageSize > 0);
            }
            return result;
        }
        /// <summary>
        /// Copies plaintext from the front of session.token. Example: 100 bytes buffered, 40 of
        /// them decrypted, and a request for 64 into a 64-byte buffer. The count goes 64, then
        /// min(40, 64) = 40. Forty bytes are copied out, the other 60 move to index 0,
        /// maxMessageSize becomes 60 and receiveBufferSize becomes 0.
        /// </summary>
        public int ReadPlaintext(byte[] buffer, int offset, int count)
        {
            count = Math.Min(buffer.Length - offset, count);
            if (this.canDecrypt)
            {
                count = Math.Min(this.session.receiveBufferSize, count);
            }
            else
            {
                count = Math.Min(this.session.maxMessageSize, count);
            }
            Array.Copy(this.session.token, 0, buffer, offset, count);
            // Moves the remaining bytes, plaintext and still-encrypted alike, down to index 0 so
            // that both counters keep measuring from the start of the buffer.
            Array.Copy(this.session.token, count, this.session.token, 0, this.session.maxMessageSize - count);
            this.session.maxMessageSize -= count;
            if (this.canDecrypt)
            {
                this.session.receiveBufferSize -= count;
            }
            // Once the peer has ended the session and the buffer is drained, the channel sends its
            // own closing token through Shutdown and marks the stream as ended.
            if (this.session.isOpen && this.session.maxMessageSize == 0)
            {
                this.Shutdown();
                this.session.context.SetEndOfStream(true);
            }
            int result = count;
            return result;
        }
        /// <summary>
        /// Entry point for bytes read from the network. Holding the lock on Tag() keeps the append
        /// and all processing it triggers as one step, so two calls cannot append at the same
        /// offset.
        /// </summary>
        public void WriteEncrypted(byte[] buffer, int offset, int count)
        {
            lock (this.Tag())
            {
                Array.Copy(buffer, offset, this.session.token, this.session.maxMessageSize, count);
                this.ProcessReceived(count);
            }
        }
        private void ProcessReceived(int count)
        {
            // A zero count is taken as the remote end closing. During a handshake this only clears
            // the handshake flag, and the step below then delivers whatever is buffered.
            if (count == 0)
            {
                if (this.session.isConnected)
                {
                    this.logSink.ReportStatus("Remote end disconnected during SSL handshake.");
                    this.session.isConnected = false;
                }
            }
            else
            {
                this.session.maxMessageSize += count;
                if (this.session.isConnected)
                {
                    this.logSink.ReportStatus("Receiving " + count.ToString() + " bytes of handshake data.");
                }
                // Repeats while the step reports more complete input. If ContinueHandshake
                // finishes the handshake partway through, isConnected turns false and the next
                // pass decrypts any application data that came in the same read.
                bool more = this.canDecrypt || this.session.isConnected;
                while (more)
                {
                    if (this.session.isConnected)
                    {
                        more = this.ContinueHandshake();
                    }
                    else
                    {
                        more = this.canDecrypt && this.DecryptIncoming();
                    }
                }
            }
            // DecryptIncoming sets session.isEncrypted for a status that asks for a new handshake.
            // A client then starts one, and both sides return to handshake mode.
            if (this.session.isEncrypted)
            {
                if (this.isClient)
                {
                    this.StartHandshake();
                }
                this.session.isConnected = true;
                this.session.isEncrypted = false;
            }
            // Outside a handshake, DeliverData reports how many bytes it took. Example: 50
            // buffered, 30 decrypted, and 30 taken leaves receiveBufferSize 0 and maxMessageSize
            // 20, with those 20 bytes moved to the front.
            if (!this.session.isConnected)
            {
                int num = this.canDecrypt ? this.session.receiveBufferSize : this.session.maxMessageSize;
                num = this.session.context.DeliverData(this.session.token, 0, num);
                if (this.canDecrypt)
                {
                    this.session.receiveBufferSize -= num;
                }
                this.session.maxMessageSize -= num;
                Array.Copy(this.session.token, num, this.session.token, 0, this.session.maxMessageSize);
            }
            // After the peer's end of session, an empty buffer means the consumer has everything,
            // so the stream is marked as ended.
            if (this.session.isOpen && this.session.maxMessageSize == 0)
            {
                this.session.context.SetEndOfStream(true);
            }
        }
        /// <summary>
        /// Sending is serialised on sendLock. Errors stored in the base class are thrown first, so
        /// a failure from an earlier call surfaces on the next send.
        /// </summary>
        public void EncryptAndSend(byte[] buffer, int offset, int count, int mode)
        {
            lock (this.sendLock)
            {
                base.ThrowPendingErrors();
                if (this.session.isConnected)
                {
                    // Sending is refused with a SocketException while a handshake is in progress.
                    throw new SocketException(10035);
                }
                if (this.canEncrypt)
                {
                    while (count > 0)
                    {
                        // Each record carries at most maximumMessage plaintext bytes. Example:
                        // with a count of 250 and a maximum of 100, three records of 100, 100 and
                        // 50 bytes go out.
                        int chunk = Math.Min(count, this.maximumMessage);
                        // The plaintext is placed after room for the record header, whose size
                        // ReadStreamSizes stored in session.sequenceNumber. The trailer room
                        // follows in session.flags.
                        Array.Copy(buffer, offset, base.RecordBuffer, this.session.sequenceNumber, chunk);
                        int num = 0;
                        try
                        {
                            // Encrypt returns the full record length, header and trailer included.
                            // That many bytes are sent from offset 0, with the plaintext chunk
                            // length passed alongside it.
                            num = BufferedWriter.Encrypt<SecHandle>(base.RecordBuffer, this.session.sequenceNumber, this.session.flags, chunk, this.session.securityHandle, 715, 760);
                        }
                        catch (NSSystemException ex)
                        {
                            throw new ArchiveException(ex, 283, ex.Message);
                        }
                        this.session.context.SendData(base.RecordBuffer, 0, num, 1, chunk);
                        // Mode 2 stores a copy of each plaintext chunk as the last sent data, and
                        // mode 3 clears it. Each encrypted record itself is sent with mode 1.
                        if (mode == 2)
                        {
                            byte[] value = new byte[chunk];
                            Array.Copy(buffer, offset, value, 0, chunk);
                            this.session.context.SetLastSentData(value);
                        }
                        else if (mode == 3)
                        {
                            this.session.context.SetLastSentData(null);
                        }
                        count -= chunk;
                        offset += chunk;
                    }
                }
                else
                {
                    // Before a handshake completes, or after Shutdown clears canEncrypt, the bytes
                    // go out unencrypted with the caller's own mode.
                    this.session.context.SendData(buffer, offset, count, mode, count);
                }
            }
        }
        private void StartHandshake()
        {
            SecBuffer output = default(SecBuffer);
            uint contextFlags = 0u;
            ulong expiry = 0ul;
            uint requestFlags = 49436u;
            // No input token is passed, so this call produces the opening token for the context.
            int status = NumberConverter.InitializeContext<string, SecHandle>(this.ContextHandle, this.targetName, requestFlags, ref contextFlags, ref expiry, ref this.session.securityHandle, null, 0u, ref output, 474, 'Ǿ');
            // A token is sent only for this one status with a non-empty output buffer. Other
            // non-negative statuses leave the channel unchanged.
            if (status == 590610 && output.cbBuffer != 0 && output.pvBuffer != IntPtr.Zero)
            {
                try
                {
                    if (this.logSink != null)
                    {
                        this.logSink.ReportStatus("Sending " + output.cbBuffer.ToString() + " bytes of handshake data.");
                    }
                    this.SendToken(output);
                    this.session.isConnected = true;
                }
                finally
                {
                    // The native output buffer is freed even when sending throws.
                    SSLSockFilter.FreeContextBuffer(output);
                }
            }
            else if (status < 0)
            {
                // A negative status ends handshake mode and throws an ArchiveException with code
                // 276 that carries the formatted error text.
                this.session.isConnected = false;
                throw new ArchiveException(276, string.Format("Error during handshake: {0}", TableItemFormatter.FormatErrorMessage(status, 'Ď', 'Ŗ')));
            }
        }
        /// <summary>
        /// Feeds the buffered bytes between the two counters to the security context. It returns
        /// true when ProcessReceived should call again at once.
        /// </summary>
        private bool ContinueHandshake()
        {
            SecBuffer[] input = new SecBuffer[2];
            SecBuffer secBuffer = default(SecBuffer);
            uint contextFlags = 0u;
            ulong expiry = 0ul;
            int status = 0;
            uint requestFlags = 49436u;
            bool isServer = !this.isClient;
            string peer = isServer ? "client" : "server";
            bool result;
            if (isServer && this.session.isAuthenticated)
            {
                // Bit 2 is added to the request flags only for a server that has to verify its
                // peer.
                requestFlags |= 2u;
            }
            status = MelmeTro.FileOps.ReadLine.InitSecurityContext<SecHandle>(this.session.token, input, requestFlags, this.ContextHandle, isServer, this.session.maxMessageSize, this.session.receiveBufferSize, ref secBuffer, ref this.session.securityHandle, ref contextFlags, ref expiry, 712, 748);
            // The output token is sent on these two statuses. It is also sent on a failure that
            // returns bit 16384 in contextFlags, so the peer still gets the token produced for the
            // error.
            if (status == 0 || status == 590610 || (status < 0 && (contextFlags & 16384u) != 0u))
            {
                if (secBuffer.cbBuffer != 0 && secBuffer.pvBuffer != IntPtr.Zero)
                {
                    try
                    {
                        this.logSink.ReportStatus("Sending " + secBuffer.cbBuffer.ToString() + " bytes of handshake data.");
                        this.SendToken(secBuffer);
                    }
                    finally
                    {
                        Rc2Cipher.FreeSecBuffer(secBuffer, 'ȸ', 622);
                    }
                }
            }
            // This status leaves both counters as they were, so the partial message stays buffered
            // until the next WriteEncrypted appends more bytes.
            if (status == -2146893032)
            {
                result = false;
            }
            else
            {
                // After a failure, listeners are told of the error and the connection is closed,
                // and the buffer bookkeeping below still runs.
                if (status < 0)
                {
                    string message = string.Format("Error during handshake: {0}", TableItemFormatter.FormatErrorMessage(status, 'Ď', 'Ŗ'));
                    this.session.isConnected = false;
                    this.CompleteHandshake(new ArchiveException(276, message));
                    this.AbortConnection();
                }
                this.session.maxMessageSize = this.session.receiveBufferSize;
                // Resets the buffered count and lets ProcessSecBuffers recompute it by ref from
                // the input buffers. The comparison at the end of the method depends on this
                // value.
                ExtKeyUsage.ProcessSecBuffers(this.session.token, input, ref this.session.maxMessageSize, '˨', 684);
                if (status == 0)
                {
                    // A client always checks the server certificate. A server checks the client
                    // certificate only when verification was requested.
                    if (!isServer || this.session.isAuthenticated)
                    {
                        IntPtr remoteCertificate = IntPtr.Zero;
                        string statusText = null;
                        string subject = null;
                        string issuer = null;
                        try
                        {
                            int error = PacketHandler.QueryContext<SecHandle>(this.session.securityHandle, ref remoteCertificate, 976, 952);
                            if (error != 0)
                            {
                                string message = "Can't find " + peer + " certificate. Error " + error.ToString("X8");
                                this.logSink.ReportStatus(message);
                                // RaiseError reports without throwing, so the code goes on to the
                                // verdict below with a non-zero error.
                                this.RaiseError(new ArchiveException(280, message));
                            }
                            else
                            {
                                // A server passes an empty name, and the final argument differs by
                                // role, 1 on the server side and 2 on the client side.
                                error = this.VerifyCertificateChain(remoteCertificate, isServer ? "" : this.targetName, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer);
                                if (error != 0)
                                {
                                    string message = "Error verifying " + peer + " certificate: " + error.ToString("X8");
                                    this.logSink.ReportStatus(message);
                                    this.RaiseError(new ArchiveException(280, message));
                                }
                            }
                            // A one-element array lets OnCertificateReceived overturn the verdict.
                            // It starts as accepted only when the query and chain check both
                            // returned 0.
                            bool[] accept = new bool[]
                            {
                                error == 0
                            };
                            Array certificate = NullTag.GetDerEncoding(remoteCertificate, '8', 6);
                            byte[] encoded = certificate as byte[];
                            if (encoded == null || encoded.Length == 0)
                            {
                                // An empty DER encoding throws a bare Exception. The finally block
                                // still frees the certificate.
                                throw new Exception();
                            }
                            certificate = CertificateCodec.WrapPemBytes(CertificateCodec.CopyBytes(encoded), "CERTIFICATE");
                            this.logSink.OnCertificateReceived(certificate as byte[], subject, issuer, statusText, accept);
                            // On rejection the handshake flag stays set and canEncrypt stays
                            // false, so EncryptAndSend keeps refusing.
                            if (!accept[0])
                            {
                                this.logSink.ReportStatus(peer + " certificate verification failed. Aborting connection...");
                                Exception failure = new SystemException(peer + " certificate verification failed. Connection aborted.");
                                this.CompleteHandshake(failure);
                                result = false;
                                return result;
                            }
                        }
                        finally
                        {
                            if (remoteCertificate != IntPtr.Zero)
                            {
                                MelmeTro.FileOps.Create.FreeCertificate(remoteCertificate, 181, 213);
                            }
                        }
                    }
                    // Switches to data mode. ReadStreamSizes runs before CompleteHandshake so the
                    // record buffer exists before anyone notified can send.
                    this.session.isConnected = false;
                    this.canEncrypt = true;
                    this.canDecrypt = true;
                    this.logSink.ReportStatus(this.DescribeConnection());
                    this.ReadStreamSizes();
                    this.CompleteHandshake(null);
                }
                if (status == 590624)
                {
                    this.logSink.ReportStatus("Client certificate requested from server.");
                    result = true;
                }
                else
                {
                    // Returns true while bytes beyond the plaintext are still buffered, so the
                    // loop in ProcessReceived processes them.
                    result = (this.session.maxMessageSize > this.session.receiveBufferSize);
                }
            }
            return result;
        }
        private bool DecryptIncoming()
        {
            SecBuffer[] output = new SecBuffer[4];
            // Decrypts from offset receiveBufferSize up to maxMessageSize into four output
            // descriptors.
            int num = RsaPublicKeyReader.DecryptRecord<SecHandle>(output, this.session.securityHandle, this.session.token, this.session.receiveBufferSize, this.session.maxMessageSize, '̝', 885);
            bool result;
            // An incomplete record leaves the counters unchanged until more bytes arrive.
            if (num == -2146893032)
            {
                result = false;
            }
            else
            {
                // The static constructor sets checkCloseNotify to false, so only hosts reporting
                // OS version 5.1 take this path. There, a successful call with an empty type-1
                // descriptor and a first undecrypted byte of 21 is treated as the end-of-session
                // status.
                if ((SecureChannel.isWindowsXp || SecureChannel.checkCloseNotify) && num == 0)
                {
                    for (int i = 1; i < output.Length; i++)
                    {
                        if (output[i].BufferType == 1u && output[i].cbBuffer == 0)
                        {
                            if (this.session.token[this.session.receiveBufferSize] == 21)
                            {
                                num = 590615;
                            }
                            break;
                        }
                    }
                }
                if (num == 590615)
                {
                    // Turning off decryption makes later deliveries and reads count every buffered
                    // byte as plain data.
                    this.session.isOpen = true;
                    this.canDecrypt = false;
                    this.logSink.ReportStatus("Remote end signaled end of session.");
                }
                else if (num == 590625)
                {
                    // ProcessReceived picks this flag up after its loop and re-enters handshake
                    // mode.
                    this.session.isEncrypted = true;
                }
                else if (num != 0)
                {
                    string message = "Error decrypting data: " + TableItemFormatter.FormatErrorMessage(num, 'ʱ', '˩');
                    throw new ArchiveException(284, message);
                }
                // Moves the decrypted bytes into place and updates both counters by ref.
                MelmeTro.RSBConsole.LocateSecurityData(this.session.token, output, ref this.session.receiveBufferSize, ref this.session.maxMessageSize, 644, 'ʘ');
                result = (this.canDecrypt && this.session.maxMessageSize > this.session.receiveBufferSize);
            }
            return result;
        }
        /// <summary>
        /// Returns the chain policy error code, 0 when the chain is accepted, and fills in the
        /// subject, the issuer and a readable status line.
        /// </summary>
        private int VerifyCertificateChain(IntPtr certificate, string serverName, uint authType, ref string statusText, ref string subject, ref string issuer)
        {
            IntPtr chain = IntPtr.Zero;
            int result = 0;
            subject = CertificateHelper.GetSubjectName(certificate, 'ß', '\u0080');
            issuer = StoredInflater.GetCertificateInfo(certificate, 117, 80);
            try
            {
                try
                {
                    // Fail always throws, so a chain-building or policy-call failure leaves this
                    // method as an exception.
                    chain = Formatter.GetChainContext(certificate, this.chainEngineFlags, 35, 'X');
                }
                catch (NSSystemException ex)
                {
                    result = 274;
                    this.Fail(new ArchiveException(ex));
                    return result;
                }
                CERT_CHAIN_POLICY_STATUS policyStatus = default(CERT_CHAIN_POLICY_STATUS);
                if (!NativeInt64Codec.VerifyChainPolicy<string>(serverName, chain, authType, this.chainPolicyFlags, ref policyStatus, 376, 304))
                {
                    result = 275;
                    string message = "Cannot verify certificate chain: " + MelmeTro.BeldeVio.AuthenticateUser.GetLastErrorText(988, 'ό');
                    this.Fail(new ArchiveException(275, message));
                    return result;
                }
                result = (int)policyStatus.dwError;
                // Example: for server name "host" and dwError 2148204809, the text becomes "host
                // [800B0109] " followed by the message about an untrusted root.
                statusText = serverName + " [" + policyStatus.dwError.ToString("X8") + "] ";
                switch (policyStatus.dwError)
                {
                    case 0u:
                        statusText = "OK";
                        break;
                    case 2148081680u:
                        statusText += "The certificate or signature has been revoked.";
                        break;
                    case 2148081683u:
                        statusText += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
                        break;
                    case 2148098052u:
                        statusText += "The signature of the certificate cannot be verified.";
                        break;
                    case 2148098073u:
                        statusText += "The certificate's basic constraints are invalid or missing.";
                        break;
                    case 2148204801u:
                        statusText += "A required certificate is not within its validity period.";
                        break;
                    case 2148204802u:
                        statusText += "The validity periods of the certification chain do not nest correctly.";
                        break;
                    case 2148204803u:
                        statusText += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
                        break;
                    case 2148204806u:
                        statusText += "A certificate is being used for a non permitted purpose.";
                        break;
                    case 2148204809u:
                        statusText += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                        break;
                    case 2148204810u:
                        statusText += "A chain of certificates was not correctly created.";
                        break;
                    case 2148204812u:
                        statusText += "A certificate in the chain has been explicitly revoked by its issuer.";
                        break;
                    case 2148204813u:
                        statusText += "The root certificate is a testing certificate and policy settings disallow test certificates.";
                        break;
                    case 2148204814u:
                        statusText += "The revocation process could not continue. The certificates could not be checked.";
                        break;
                    case 2148204815u:
                        statusText += "The certificate's CN name does not match the passed value.";
                        break;
                    case 2148204816u:
                        statusText += "The certificate is not valid for the requested usage.";
                        break;
                    default:
                        statusText += "(unknown status code)";
                        break;
                }
            }
            finally
            {
                if (chain != IntPtr.Zero)
                {
                    // The chain context is freed on every path, including when Fail throws.
                    WinSSL.CertFreeCertificateChain(chain);
                }
            }
            return result;
        }
        /// <summary>
        /// Example: with a header of 5, a maximum message of 100 and a trailer of 20, RecordBuffer
        /// gets 125 bytes. That is exactly enough for one full record from EncryptAndSend.
        /// </summary>
        private void ReadStreamSizes()
        {
            SecPkgContext_StreamSizes sizes = default(SecPkgContext_StreamSizes);
            int num = ControlLookup.QueryStreamSizes<SecHandle>(this.session.securityHandle, ref sizes, 680, 752);
            if (num != 0)
            {
                this.Fail(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + num.ToString("x")));
            }
            else
            {
                this.session.sequenceNumber = sizes.cbHeader;
                this.maximumMessage = sizes.cbMaximumMessage;
                this.session.flags = sizes.cbTrailer;
                try
                {
                    base.RecordBuffer = new byte[this.session.sequenceNumber + this.maximumMessage + this.session.flags];
                }
                catch (SystemException ex)
                {
                    this.Fail(ex);
                }
            }
        }
        /// <summary>
        /// Passes an error to the connection and the sink without throwing. Exceptions of other
        /// types are wrapped so the sink gets a code through GetCode.
        /// </summary>
        private void RaiseError(Exception exception)
        {
            ArchiveException error;
            if (exception is ArchiveException)
            {
                error = (ArchiveException)exception;
            }
            else
            {
                error = new ArchiveException(exception);
            }
            if (this.session.context != null)
            {
                this.session.context.OnError(error);
            }
            if (this.logSink != null)
            {
                ConnectionBase connection = this.logSink as ConnectionBase;
                if (connection != null)
                {
                    connection.OnErrorReported(error.GetCode(), exception.Message);
                }
            }
        }
        private void SendToken(SecBuffer output)
        {
            // Copies the native token into a managed array. Freeing the native buffer is left to
            // the caller's finally block.
            byte[] data = (byte[])SecBufferReader.ReadBytes(output, 1, 123);
            if (this.session.context != null)
            {
                this.session.context.SendData(data, 0, data.Length, 1, data.Length);
            }
        }
        private void DeleteContext()
        {
            // Setting the handle to null after deleting it means a second call does nothing.
            if (this.session.securityHandle != null)
            {
                WinSSL.DeleteSecurityContext(this.session.securityHandle);
                this.session.securityHandle = null;
            }
        }
        /// <summary>
        /// Asks the context for a closing token and sends it. It does nothing unless encryption is
        /// active.
        /// </summary>
        private void Shutdown()
        {
            if (this.canEncrypt)
            {
                SecBuffer output = default(SecBuffer);
                uint contextFlags = 0u;
                ulong expiry = 0ul;
                if (MatchElement.ApplyControlToken(ref output, ref this.session.securityHandle, 225, 186) >= 0)
                {
                    uint requestFlags = 49436u;
                    int status = NumberConverter.InitializeContext<string, SecHandle>(this.ContextHandle, this.targetName, requestFlags, ref contextFlags, ref expiry, ref this.session.securityHandle, null, 0u, ref output, 487, 'ǃ');
                    if (status >= 0)
                    {
                        if (output.pvBuffer != IntPtr.Zero && output.cbBuffer != 0)
                        {
                            try
                            {
                                this.SendToken(output);
                            }
                            finally
                            {
                                SSLSockFilter.FreeContextBuffer(output);
                            }
                        }
                    }
                    // canEncrypt is cleared only when ApplyControlToken succeeded. After that,
                    // EncryptAndSend sends data unencrypted.
                    this.canEncrypt = false;
                }
            }
        }
        /// <summary>
        /// Any exception from Shutdown is stored through SetError, where the next EncryptAndSend
        /// rethrows it by way of ThrowPendingErrors.
        /// </summary>
        public void FlushSafely()
        {
            try
            {
                this.Shutdown();
            }
            catch (Exception ex)
            {
                this.SetError(ex);
            }
        }
        /// <summary>
        /// Sends a closing token if possible, then disconnects when the sink is a
        /// FirewallTcpClient.
        /// </summary>
        private void AbortConnection()
        {
            this.FlushSafely();
            if (this.logSink != null)
            {
                FirewallTcpClient client = this.logSink as FirewallTcpClient;
                if (client != null)
                {
                    client.Disconnect();
                }
            }
        }
        /// <summary>
        /// Builds the status line logged after a successful handshake. If the query fails it
        /// returns a fixed message, and it prints codes it does not know in hexadecimal.
        /// </summary>
        private string DescribeConnection()
        {
            SecPkgContext_ConnectionInfo info = default(SecPkgContext_ConnectionInfo);
            string result;
            if (SecurityContext.QueryConnectionInfo<SecHandle>(this.session.securityHandle, ref info, 752, 692) != 0)
            {
                result = "Connection info not available.";
            }
            else
            {
                string text = "Negotiated SSL parameters:";
                text += " Protocol: ";
                switch (info.dwProtocol)
                {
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
                    default:
                        text += info.dwProtocol.ToString("X8");
                        break;
                }
                text += " Cipher: ";
                switch (info.aiCipher)
                {
                    case 26625u:
                        text += "RC4";
                        break;
                    case 26115u:
                        text += "Triple DES";
                        break;
                    case 26114u:
                        text += "RC2";
                        break;
                    case 26113u:
                    case 26124u:
                        text += "DES";
                        break;
                    case 26122u:
                        text += "Skipjack";
                        break;
                    default:
                        text += info.aiCipher.ToString("X4");
                        break;
                }
                text = text + " Cipher strength: " + info.dwCipherStrength;
                text += " Hash: ";
                switch (info.aiHash)
                {
                    case 32771u:
                        text += "MD5";
                        break;
                    case 32772u:
                        text += "SHA";
                        break;
                    default:
                        text += info.aiHash.ToString("X4");
                        break;
                }
                text = text + " Hash strength: " + info.dwHashStrength.ToString("X8");
                text = text + " Key exchange: ";
                switch (info.aiExch)
                {
                    case 9216u:
                    case 41984u:
                        text = text + "RSA";
                        break;
                    case 43524u:
                        text = text + "KEA";
                        break;
                    case 43522u:
                        text = text + "DH Ephemeral";
                        break;
                    default:
                        text = text + info.aiExch.ToString("X4");
                        break;
                }
                text = text + "Key exchange strength: " + info.dwExchStrength;
                result = text;
            }
            return result;
        }
        /// <summary>
        /// Always throws the given exception. Callers' return statements after it are never
        /// reached.
        /// </summary>
        private void Fail(Exception ex)
        {
            throw ex;
        }
        /// <summary>
        /// A null exception reports success. Any other type is wrapped as an ArchiveException for
        /// OnSslHandshakeDone.
        /// </summary>
        private void CompleteHandshake(Exception exception)
        {
            ArchiveException error = null;
            if (exception != null)
            {
                if (exception is ArchiveException)
                {
                    error = (ArchiveException)exception;
                }
                else
                {
                    error = new ArchiveException(exception);
                }
            }
            if (this.logSink != null)
            {
                FirewallTcpClient client = this.logSink as FirewallTcpClient;
                if (client != null)
                {
                    client.OnSslHandshakeDone(error);
                }
            }
            if (this.session.context != null)
            {
                this.session.context.OnHandshakeComplete();
            }
        }

        static SecureChannel()
        {
            SecureChannel.isWindowsXp = false;
            SecureChannel.checkCloseNotify = false;
            Version version = Environment.OSVersion.Version;
            // Only OS version 5.1 sets this flag. It enables the extra end-of-session check in
            // DecryptIncoming.
            SecureChannel.isWindowsXp = (version.Major == 5 && version.Minor == 1);
        }

        ~SecureChannel()
        {
            try
            {
                // Releases the native context if Dispose-style cleanup never ran. Any exception is
                // swallowed, since a finalizer must not throw.
                this.DeleteContext();
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only between a completed handshake and the peer's end of session. It decides
        /// whether the counters treat the front of session.token as decrypted plaintext.
        /// </summary>
        private bool canDecrypt;

        /// <summary>
        /// True only between a completed handshake and a successful Shutdown. It decides whether
        /// EncryptAndSend encrypts.
        /// </summary>
        private bool canEncrypt;

        private bool isClient;

        private int credentialOptions;

        private int chainPolicyFlags;

        /// <summary>
        /// Largest plaintext size per record, taken from the stream sizes after the handshake.
        /// </summary>
        private int maximumMessage;

        private int chainEngineFlags;

        private string hostName;

        private string targetName;

        private object sendLock;

        private SecureLogger logSink;

        private static bool isWindowsXp;

        private static bool checkCloseNotify;

        /// <summary>
        /// Shared state for the whole channel: the receive buffer and its two counters, the mode
        /// flags, the record sizes and the security handle.
        /// </summary>
        private PrivateKeyProvider.SessionState2 session;
    }
}
