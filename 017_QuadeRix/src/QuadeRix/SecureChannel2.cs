/*
 * Wraps a Windows SSPI security context around a buffered byte stream. Incoming bytes enter
 * through WriteData into a shared receive buffer, where ProcessReceived runs either handshake
 * steps or record decryption and then hands plaintext to state.Reader.ReceiveData. Outgoing data
 * goes through ReadDecryptedData, which encrypts it in chunks once the channel is secured and
 * sends raw bytes before that. StartHandshake must run first: it acquires or reuses a credential
 * handle and, on the client side, sends the opening token. The file also holds two key-algorithm
 * identifier constants with a handle-wait helper, a private-key factory for RSA and DSA, and a
 * two-value key specification.
 */
namespace QuadeRix
{
    using System;
    using System.Threading;
    using SecHandle = nsoftware.Sys.Internal.Public.SecHandle;
    using SecBuffer = nsoftware.Sys.Internal.Public.SecBuffer;
    using SecPkgContext_StreamSizes = nsoftware.Sys.Internal.Public.SecPkgContext_StreamSizes;
    using SecPkgContext_ConnectionInfo = nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo;
    using SSLSockFilter = nsoftware.Sys.Internal.Public.SSLSockFilter;
    using WinSSL = nsoftware.Sys.Internal.Public.WinSSL;
    using CERT_CHAIN_POLICY_STATUS = nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS;
    using NSSystemException = nsoftware.Sys.Internal.Public.NSSystemException;

    internal sealed class SecureChannel2 : CodecBase2, IStreamSession
    {
        #region Fields
        /// <summary>
        /// Request flags for every InitializeContext call and handshake step; ContinueHandshake
        /// adds MutualAuthFlag on the server side when a client certificate is required.
        /// </summary>
        private const uint ContextRequestFlags = 0xC11C;
        private const uint MutualAuthFlag = 0x2;
        /// <summary>
        /// Checked in the attributes a failed handshake step returns; when it is set, the step's
        /// output token is still sent before the failure is handled.
        /// </summary>
        private const uint ExtendedErrorFlag = 0x4000;
        /// <summary>
        /// Buffer type that DecryptIncoming looks for when checking for a zero-length data buffer.
        /// </summary>
        private const uint SecBufferData = 1;
        private const int SecEOk = 0;
        /// <summary>
        /// SSPI status codes compared with handshake, decrypt and shutdown results; failure codes
        /// are negative as int, so the code tests status &lt; SecEOk for errors.
        /// </summary>
        private const int SecIContinueNeeded = 0x00090312;
        private const int SecIContextExpired = 0x00090317;
        private const int SecIIncompleteCredentials = 0x00090320;
        private const int SecIRenegotiate = 0x00090321;
        private const int SecEIncompleteMessage = unchecked((int)0x80090318);

        /// <summary>
        /// Set together with base.i when the handshake succeeds and cleared by SendShutdown; it
        /// decides whether ReadDecryptedData encrypts and whether a shutdown message is sent.
        /// </summary>
        private bool channelSecured;
        /// <summary>
        /// Set when DecryptIncoming sees the peer end the session; once receivedCount drains to
        /// zero, the reader's CloseHandler is called.
        /// </summary>
        private bool sessionEnded;
        /// <summary>
        /// Raised by DecryptIncoming and consumed after the receive loop in ProcessReceived, which
        /// puts the channel back into handshake mode.
        /// </summary>
        private bool renegotiate;
        private bool allowSessionResume;
        private bool credentialOption;
        private int credentialFlags;
        private int protocolFlags;
        /// <summary>
        /// Both sizes come from ReadStreamSizes after the handshake and stay zero before it, so
        /// encryption can only run on a secured channel.
        /// </summary>
        private int maxMessageSize;
        private int trailerSize;
        private int chainFlags;
        /// <summary>
        /// Receive buffer laid out as plaintext in [0, state.Offset) followed by unread ciphertext
        /// or handshake bytes in [state.Offset, receivedCount).
        /// </summary>
        private byte[] receiveBuffer;
        private int receivedCount;
        private string serverName;
        /// <summary>
        /// Credential handle from AcquireCredentials; it also serves as the resumable session
        /// object returned by GetResumableSession.
        /// </summary>
        private SecHandle credentialsHandle;
        /// <summary>
        /// Serializes WriteData and so all receive processing; sends lock state.Context instead, so
        /// receiving and sending do not block each other.
        /// </summary>
        private object syncLock;
        private SecHandle contextHandle;
        private IBlobHandler logger;
        /// <summary>
        /// Set once by the static constructor; it enables the zero-length record check in
        /// DecryptIncoming.
        /// </summary>
        private static bool isWindowsXp;
        /// <summary>
        /// Also enables that check, but only the static constructor assigns it, and it assigns
        /// false.
        /// </summary>
        private static bool alertWorkaround;
        /// <summary>
        /// Holds most of the session settings under reused names: IsDone is the client side, Text
        /// the provider, Retries the policy flags, Path the target host, IsValid the
        /// client-certificate requirement, Source the local certificate, Reader the stream, IsBusy
        /// the handshake-in-progress flag, Offset the plaintext count, Buffer and Length the send
        /// buffer and header size, and Context the send lock.
        /// </summary>
        private SolviTiaion4.RequestState state;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The settings the credentials are acquired with: the side, whether the logged-on user's
        /// credentials are used, the cipher strength, the provider, the chain policy flags, whether
        /// an earlier credential handle is reused and the chain flags.
        /// </summary>
        public SecureChannel2(bool clientMode, bool useDefaultCredentials, int cipherStrength, string provider, int policyFlags, bool reuseCredentials, int chainFlags) : base(new object())
        {
            state = new SolviTiaion4.RequestState();
            state.Context = new object();
            syncLock = new object();
            // True selects the client side, so StartHandshake sends the first token; false leaves
            // the server waiting for the client's bytes through WriteData.
            state.IsDone = clientMode;
            state.Text = provider;
            this.chainFlags = chainFlags;
            credentialOption = useDefaultCredentials;
            credentialFlags = cipherStrength;
            state.Retries = policyFlags;
            allowSessionResume = reuseCredentials;
        }

        static SecureChannel2()
        {
            isWindowsXp = false;
            alertWorkaround = false;
            Version osVersion = Environment.OSVersion.Version;
            // Windows XP reports version 5.1, so only major 5 with minor 1 sets the flag.
            isWindowsXp = (osVersion.Major == 5) && (osVersion.Minor == 1);
        }

        ~SecureChannel2()
        {
            // Exceptions are swallowed here because an exception escaping a finalizer ends the
            // process.
            try
            {
                DeleteContext();
            }
            catch
            {
            }
        }
        #endregion

        #region Methods
        public void SetServerName(string name)
        {
            serverName = name;
        }

        public void SetTargetHost(string host)
        {
            state.Path = host;
        }

        public void SetRequireClientCertificate(bool require)
        {
            state.IsValid = require;
        }

        public void SetLocalCertificate(Certificate certificate)
        {
            state.Source = certificate;
        }

        public object GetResumableSession()
        {
            // StartHandshake reuses this handle instead of acquiring a new one when
            // allowSessionResume is set.
            object session = credentialsHandle;
            return session;
        }

        public void SetResumableSession(object session)
        {
            // A null session is stored as null, which makes the next StartHandshake acquire fresh
            // credentials; any object that is not a SecHandle throws InvalidCastException.
            credentialsHandle = (SecHandle)session;
        }

        public void SetProtocolFlags(int flags)
        {
            protocolFlags = flags;
        }

        public void SetSessionCache(EntryCache cache)
        {
        }

        public void SetLogger(IBlobHandler handler)
        {
            logger = handler;
        }

        public void SetAllowSessionResume(bool allow)
        {
            allowSessionResume = allow;
        }

        public void StartHandshake(IBufferStream stream)
        {
            state.Reader = stream;
            // Each handshake starts with a fresh receive buffer; receivedCount counts the bytes held in it
            // and is expected to be zero here.
            receiveBuffer = new byte[ProviderBase.MaxBufferSize];
            // Clearing channelSecured and base.i makes incoming bytes count as raw data until the
            // handshake succeeds, and setting IsBusy sends them to ContinueHandshake while sends
            // throw would-block.
            sessionEnded = false;
            channelSecured = base.i = false;
            state.IsBusy = true;

            try
            {
                // New credentials are acquired unless resuming is allowed and a handle already
                // exists; the old handle is passed along as well.
                if ((!allowSessionResume) || (credentialsHandle == null))
                {
                    try
                    {
                        // The local certificate's store handle is used when a certificate was set,
                        // otherwise IntPtr.Zero.
                        credentialsHandle = PairSequenceParser.AcquireCredentials<SecHandle, string, string>(protocolFlags, state.IsDone, state.IsValid, credentialOption, credentialFlags, serverName, state.Text, (state.Source == null) ? IntPtr.Zero : state.Source.GetStoreHandle(), credentialsHandle, 974, 'Δ');
                    }
                    catch (NSSystemException ex)
                    {
                        // The outer catch below wraps this ProtocolException once more, so callers
                        // receive it as an inner exception.
                        throw new ProtocolException(ex, 273, ex.Message);
                    }
                }

                // logger is not null-checked on this path, so SetLogger must be called before a
                // client handshake starts.
                if (state.IsDone)
                {
                    logger.AppendText("Starting secure channel handshake.");
                    StartClientHandshake();
                }

                // Marks where handshake data starts in the receive buffer; with receivedCount at
                // zero this is 0.
                state.Offset = receivedCount;
            }
            catch (Exception ex)
            {
                throw new ProtocolException(ex);
            }
        }

        /// <summary>
        /// While secured, only decrypted bytes (state.Offset) count as pending; after the session
        /// ends or if it was never secured, the raw buffered bytes in receivedCount count.
        /// </summary>
        public bool HasPendingPlaintext()
        {
            if (base.i)
            {
                return state.Offset > 0;
            }
            else if (!state.IsBusy)
            {
                return receivedCount > 0;
            }

            return false;
        }

        /// <summary>
        /// Copies bytes from the front of the receive buffer and shifts the rest down. For example,
        /// with state.Offset 30, receivedCount 40 and a request for 100 while base.i is set, 30
        /// bytes are copied, 10 move to the front, receivedCount becomes 10 and state.Offset 0.
        /// </summary>
        public int ReadPending(byte[] buffer, int offset, int count)
        {
            // Clamps the request to the room left in the caller's buffer after offset.
            count = Math.Min(buffer.Length - offset, count);

            if (base.i)
            {
                count = Math.Min(state.Offset, count);
            }
            else
            {
                count = Math.Min(receivedCount, count);
            }

            Array.Copy(receiveBuffer, 0, buffer, offset, count);
            // Shifting keeps plaintext at index 0, which ProcessReceived and DecryptIncoming rely
            // on.
            Array.Copy(receiveBuffer, count, receiveBuffer, 0, receivedCount - count);
            receivedCount -= count;

            if (base.i)
            {
                state.Offset = state.Offset - count;
            }

            // After the peer ended the session and the buffer is drained, the shutdown message is
            // sent and the reader's CloseHandler is called.
            if (sessionEnded && (receivedCount == 0))
            {
                SendShutdown();
                state.Reader.CloseHandler(true);
            }

            return count;
        }

        public void WriteData(byte[] data, int offset, int count)
        {
            lock (syncLock)
            {
                // Array.Copy throws if count does not fit after receivedCount, before any counter
                // changes.
                Array.Copy(data, offset, receiveBuffer, receivedCount, count);
                ProcessReceived(count);
            }
        }

        private void ProcessReceived(int count)
        {
            // A zero count means the peer closed the connection; during a handshake, IsBusy is
            // only cleared and nothing is decrypted.
            if (count == 0)
            {
                if (state.IsBusy)
                {
                    logger.AppendText("Remote end disconnected during SSL handshake.");
                    state.IsBusy = false;
                }
            }
            else
            {
                receivedCount += count;

                if (state.IsBusy)
                {
                    logger.AppendText("Receiving " + count + " bytes of handshake data.");
                }

                // Each step reports whether buffered bytes are left to work on; a handshake that
                // completes inside the loop switches later passes to decryption of any remaining
                // bytes.
                bool more = base.i || state.IsBusy;

                while (more)
                {
                    if (state.IsBusy)
                    {
                        more = ContinueHandshake();
                    }
                    else
                    {
                        more = base.i && DecryptIncoming();
                    }
                }
            }

            // On renegotiation, the client sends a new opening token, while the server only goes
            // back into handshake mode and waits for the client.
            if (renegotiate)
            {
                if (state.IsDone)
                {
                    StartClientHandshake();
                }

                state.IsBusy = true;
                renegotiate = false;
            }

            // Hands plaintext (or raw bytes when base.i is clear) to the reader, which returns how
            // many it took. For example, with state.Offset 80 and receivedCount 80, if the reader
            // takes 50, both drop to 30 and bytes 50..79 move to the front.
            if (!state.IsBusy)
            {
                int delivered = base.i ? state.Offset : receivedCount;
                delivered = state.Reader.ReceiveData(receiveBuffer, 0, delivered);

                if (base.i)
                {
                    state.Offset = state.Offset - delivered;
                }

                receivedCount -= delivered;
                Array.Copy(receiveBuffer, delivered, receiveBuffer, 0, receivedCount);
            }

            // Closes the reader after a peer-ended session once every buffered byte has been
            // delivered.
            if (sessionEnded && (receivedCount == 0))
            {
                state.Reader.CloseHandler(true);
            }
        }

        public void ReadDecryptedData(byte[] data, int offset, int count, int mode)
        {
            lock (state.Context)
            {
                // Errors recorded earlier by the base class are thrown here before anything is
                // sent.
                ThrowPendingErrors();

                if (state.IsBusy)
                {
                    // 10035 is the Winsock would-block code; callers must wait until the handshake
                    // has finished.
                    throw new System.Net.Sockets.SocketException(10035);
                }

                if (channelSecured)
                {
                    int sent = 0;
                    while (count > 0)
                    {
                        // Plaintext is split into records of at most maxMessageSize bytes; for
                        // example, 40000 bytes with a maximum of 16384 go out as 16384, 16384 and
                        // 7232.
                        int chunk = Math.Min(count, maxMessageSize);
                        // Plaintext is placed after the header slot of state.Length bytes that
                        // ReadStreamSizes reserved.
                        Array.Copy(data, offset, state.Buffer, state.Length, chunk);
                        int encrypted = 0;

                        try
                        {
                            encrypted = zalvodor.SecurityBufferHelpers.EncryptBuffer(state.Buffer, state.Length, trailerSize, chunk, contextHandle);
                        }
                        catch (NSSystemException ex)
                        {
                            throw new ProtocolException(ex, 283, ex.Message);
                        }

                        // The encrypted length is what gets sent, while the plaintext chunk length
                        // is passed on as the count.
                        state.Reader.SendWithCount(state.Buffer, 0, encrypted, 1, chunk);
                        // Mode 2 passes the reader a copy of each chunk's plaintext, and mode 3
                        // passes null per chunk.
                        if (mode == 2)
                        {
                            byte[] copy = new byte[chunk];
                            Array.Copy(data, offset, copy, 0, chunk);
                            state.Reader.OnSent(copy);
                        }
                        else if (mode == 3)
                        {
                            state.Reader.OnSent(null);
                        }

                        count -= chunk;
                        offset += chunk;
                        sent += chunk;
                    }
                }
                else
                {
                    // Before the channel is secured, data is sent unencrypted with the caller's
                    // mode.
                    state.Reader.SendWithCount(data, offset, count, mode, count);
                }
            }
        }

        private void StartClientHandshake()
        {
            SecBuffer token = default(SecBuffer);
            uint flags;
            uint attributes = 0;
            ulong expiry = 0;
            flags = ContextRequestFlags;
            // No input token is passed because this is the opening step; contextHandle is filled
            // in through the ref argument.
            int status = zalvodor.SecurityBufferHelpers.InitializeContext(credentialsHandle, state.Path, flags, ref attributes, ref expiry, ref contextHandle, null, 0u, ref token);

            // The token is sent only when more handshake steps are needed and it is non-empty; it
            // is freed in finally even if sending throws.
            if ((status == SecIContinueNeeded) && (token.cbBuffer != 0) && (!zalvodor.SecurityBufferHelpers.GetBufferPointer(token).Equals(IntPtr.Zero)))
            {
                try
                {
                    if (logger != null)
                    {
                        logger.AppendText("Sending " + token.cbBuffer + " bytes of handshake data.");
                    }

                    SendToken(token);
                    state.IsBusy = true;
                }
                finally
                {
                    SSLSockFilter.FreeContextBuffer(token);
                }
            }
            else if (status < SecEOk)
            {
                state.IsBusy = false;
                throw new ProtocolException(276, string.Format("Error during handshake: {0}", ErrorCodeException.BuildMessage(status, 787, 832)));
            }
        }

        private bool ContinueHandshake()
        {
            SecBuffer[] buffers = new SecBuffer[2];
            SecBuffer outToken = default(SecBuffer);
            uint flags;
            uint attributes = 0;
            ulong expiry = 0;
            int status = 0;
            flags = ContextRequestFlags;
            // IsDone false means server side, so the peer whose certificate is checked is the
            // client.
            bool isServer = !state.IsDone;
            string peer = isServer ? "client" : "server";

            if (isServer && state.IsValid)
            {
                flags |= MutualAuthFlag;
            }

            // Runs one handshake step over the bytes in [state.Offset, receivedCount), filling
            // outToken, contextHandle, attributes and expiry.
            status = MelmeTro.PortOps.WebEnd.RunSecurityContextStep<SecHandle>(receiveBuffer, buffers, flags, credentialsHandle, isServer, receivedCount, state.Offset, ref outToken, ref contextHandle, ref attributes, ref expiry, 852, 768);

            // A token is sent on success, on continue-needed, and on a failure whose attributes
            // carry ExtendedErrorFlag.
            if ((status == SecEOk) || (status == SecIContinueNeeded) || ((status < SecEOk) && ((attributes & ExtendedErrorFlag) != 0)))
            {
                if ((outToken.cbBuffer != 0) && (!zalvodor.SecurityBufferHelpers.GetBufferPointer(outToken).Equals(IntPtr.Zero)))
                {
                    try
                    {
                        logger.AppendText("Sending " + outToken.cbBuffer + " bytes of handshake data.");
                        SendToken(outToken);
                    }
                    finally
                    {
                        zalvodor.SecurityBufferHelpers.FreeBuffer(outToken);
                    }
                }
            }

            // An incomplete message leaves the bytes buffered and stops the loop until WriteData
            // brings more.
            if (status == SecEIncompleteMessage)
            {
                return false;
            }
            else if (status < SecEOk)
            {
                string message = string.Format("Error during handshake: {0}", ErrorCodeException.BuildMessage(status, 787, 832));
                state.IsBusy = false;
                NotifyHandshakeComplete(new ProtocolException(276, message));
                Abort();
                return false;
            }

            // Drops the bytes this step consumed; SaveExtraData then gets the step's buffers and
            // can raise receivedCount to keep unconsumed bytes.
            receivedCount = state.Offset;

            zalvodor.SecurityBufferHelpers.SaveExtraData(receiveBuffer, buffers, ref receivedCount);

            if (status == SecEOk)
            {
                // The client always checks the server certificate; the server checks the client
                // certificate only when one is required.
                if (!isServer || state.IsValid)
                {
                    IntPtr certContext = IntPtr.Zero;
                    string statusText = null;
                    string subjectName = null;
                    string issuerName = null;

                    try
                    {
                        // A failure here is reported through ReportError without stopping, and the
                        // non-zero result makes the verdict false.
                        int result = MelmeTro.BeldeVio.ListFormatters.QueryAttributes<SecHandle>(contextHandle, ref certContext, 'ú', 184);

                        if (result != 0)
                        {
                            string message = "Can't find " + peer + " certificate. Error " + result.ToString("X8");
                            logger.AppendText(message);
                            ReportError(new ProtocolException(280, message));
                        }
                        else
                        {
                            // The host name is checked only on the client side; the policy value
                            // is 1 on the server side and 2 on the client side.
                            result = VerifyCertificateChain(certContext, isServer ? "" : state.Path, isServer ? 1u : 2u, ref statusText, ref subjectName, ref issuerName);

                            if (result != 0)
                            {
                                string message = "Error verifying " + peer + " certificate: " + result.ToString("X8");
                                logger.AppendText(message);
                                ReportError(new ProtocolException(280, message));
                            }
                        }

                        // The one-element array is read back after ValidateCredentials, so the
                        // handler can change the verdict.
                        bool[] accepted = new bool[] {
                            result == 0
                        };
                        object encoded = PointerSupport.GetDerEncoded(certContext, 407, 'Ƒ');
                        // Missing or empty DER bytes end this step with an exception; the finally
                        // block still frees the certificate context.
                        if ((!(encoded is byte[])) || ((encoded as byte[]).Length == 0))
                        {
                            throw new Exception();
                        }

                        encoded = DataCodec.WrapPem(DataCodec.CopyBytes(encoded as byte[]), "CERTIFICATE");
                        logger.ValidateCredentials(encoded as byte[], subjectName, issuerName, statusText, accepted);

                        // On rejection the handshake is reported as failed and false stops the
                        // loop, but IsBusy stays set.
                        if (!accepted[0])
                        {
                            logger.AppendText(peer + " certificate verification failed. Aborting connection...");
                            NotifyHandshakeComplete(new SystemException(peer + " certificate verification failed. Connection aborted."));
                            return false;
                        }
                    }
                    finally
                    {
                        // The certificate context is freed on every path, including exceptions
                        // from verification or the handler.
                        if (certContext != IntPtr.Zero)
                        {
                            SearchRange.FreeCertificate(certContext, 'W', 94);
                        }
                    }
                }

                // Clearing IsBusy and setting channelSecured with base.i switches later incoming
                // bytes to decryption and lets sends encrypt.
                state.IsBusy = false;
                channelSecured = base.i = true;
                logger.AppendText(DescribeConnection());
                // Stream sizes are read before the completion notice so the send buffer exists
                // when the owner starts writing.
                ReadStreamSizes();
                NotifyHandshakeComplete(null);
            }

            // Returning true runs another step at once, because the server asked for a client
            // certificate.
            if (status == SecIIncompleteCredentials)
            {
                logger.AppendText("Client certificate requested from server.");
                return true;
            }

            // The loop continues only while unconsumed handshake bytes remain.
            return receivedCount > state.Offset;
        }

        private bool DecryptIncoming()
        {
            SecBuffer[] buffers = new SecBuffer[4];
            // Decrypts the ciphertext in [state.Offset, receivedCount) in place, using four
            // buffers for the results.
            int status = zalvodor.SecurityBufferHelpers.DecryptBuffers(buffers, contextHandle, receiveBuffer, state.Offset, receivedCount);

            // An incomplete record stays buffered until more bytes arrive.
            if (status == SecEIncompleteMessage)
            {
                return false;
            }

            // On Windows XP, a successful decrypt whose first data buffer from index 1 is empty,
            // with the record starting with byte 0x15, is treated as the peer ending the session.
            if ((isWindowsXp || alertWorkaround) && (status == SecEOk))
            {
                int index = 1;
                while (index < buffers.Length)
                {
                    if ((buffers[index].BufferType == SecBufferData) && (buffers[index].cbBuffer == 0))
                    {
                        if (receiveBuffer[state.Offset] == 0x15)
                        {
                            status = SecIContextExpired;
                        }

                        break;
                    }

                    index++;
                }
            }

            // The peer ended the session: clearing base.i stops further decryption, and the
            // remaining bytes are delivered once sessionEnded is checked.
            if (status == SecIContextExpired)
            {
                sessionEnded = true;
                base.i = false;
                logger.AppendText("Remote end signaled end of session.");
            }
            else if (status == SecIRenegotiate)
            {
                renegotiate = true;
            }
            else if (status != SecEOk)
            {
                string message = "Error decrypting data: " + ErrorCodeException.BuildMessage(status, 643, 720);
                throw new ProtocolException(284, message);
            }

            // Moves decrypted plaintext to the front region counted by state.Offset and leaves any
            // extra ciphertext after it, updating both counters. Callers rely on plaintext
            // occupying receiveBuffer[0, state.Offset) and unread ciphertext occupying
            // [state.Offset, receivedCount).
            zalvodor.SecurityBufferHelpers.LocateDataBuffers(receiveBuffer, buffers, ref state.Offset, ref receivedCount);

            // Decryption continues while base.i is set and ciphertext remains past the plaintext
            // region.
            return base.i && (receivedCount > state.Offset);
        }

        /// <summary>
        /// Returns the chain-policy error code, with 0 meaning accepted, and fills the subject,
        /// issuer and a readable status line. Raise always throws, so failures to build the chain
        /// or run the policy check reach the caller as exceptions.
        /// </summary>
        private int VerifyCertificateChain(IntPtr certContext, string hostName, uint policy, ref string statusText, ref string subjectName, ref string issuerName)
        {
            IntPtr chainContext = IntPtr.Zero;
            int result = 0;
            subjectName = nsoftware.Sys.Internal.Public.CertLib.GetSubject(certContext);
            issuerName = RemoteQueryClient.GetIssuerName(certContext, 734, 757);

            try
            {
                try
                {
                    // Builds the certificate chain with the chainFlags given to the constructor.
                    chainContext = BearerAuthenticator.ResolveChainContext(certContext, chainFlags, 615, 'Ș');
                }
                catch (NSSystemException ex)
                {
                    result = 274;
                    Raise(new ProtocolException(ex));
                    return result;
                }

                CERT_CHAIN_POLICY_STATUS policyStatus = default(CERT_CHAIN_POLICY_STATUS);

                // The policy check uses state.Retries, which holds the policy flags from the
                // constructor.
                if (!zalvodor.SecurityBufferHelpers.VerifyChainPolicy(hostName, chainContext, policy, state.Retries, ref policyStatus))
                {
                    result = 275;
                    string message = "Cannot verify certificate chain: " + HmacSha256.GetErrorText(462, 460);
                    Raise(new ProtocolException(275, message));
                    return result;
                }

                result = (int)policyStatus.dwError;

                // Non-zero codes get the host and hex code as a prefix; for example, 0x800B0101
                // for host h gives "h [800B0101] A required certificate is not within its validity
                // period."
                statusText = hostName + " [" + policyStatus.dwError.ToString("X8") + "] ";

                switch (policyStatus.dwError)
                {
                    case 0x00000000u:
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
            }
            finally
            {
                // The chain is freed on every path, including the early returns and thrown
                // exceptions.
                if (chainContext != IntPtr.Zero)
                {
                    WinSSL.CertFreeCertificateChain(chainContext);
                }
            }

            return result;
        }

        private void ReadStreamSizes()
        {
            SecPkgContext_StreamSizes sizes = default(SecPkgContext_StreamSizes);
            int status = zalvodor.SecurityBufferHelpers.QueryStreamSizes(contextHandle, ref sizes);

            // Raise throws, so a failed query leaves the stream sizes at zero and propagates to
            // ContinueHandshake.
            if (status != 0)
            {
                Raise(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + status.ToString("x")));
                return;
            }

            // The send buffer starts with a header slot of cbHeader bytes; the plaintext goes
            // after it.
            state.Length = sizes.cbHeader;

            maxMessageSize = sizes.cbMaximumMessage;
            trailerSize = sizes.cbTrailer;

            try
            {
                // Sized for one full record; for example, header 5, maximum 16384 and trailer 36
                // give 16425 bytes.
                state.Buffer = new byte[state.Length + maxMessageSize + trailerSize];
            }
            catch (SystemException ex)
            {
                Raise(ex);
            }
        }

        /// <summary>
        /// Wraps non-protocol exceptions and passes the error to the reader's OnSocketError and to
        /// the logger's OnError when the logger is a CipherRunner; it does not stop the handshake.
        /// </summary>
        private void ReportError(Exception exception)
        {
            ProtocolException error;

            if (exception is ProtocolException)
            {
                error = (ProtocolException)exception;
            }
            else
            {
                error = new ProtocolException(exception);
            }

            if (state.Reader != null)
            {
                state.Reader.OnSocketError(error);
            }

            if (logger != null)
            {
                CipherRunner runner = logger as CipherRunner;

                if (runner != null)
                {
                    runner.OnError(error.GetErrorCode(), exception.Message);
                }
            }
        }

        private void SendToken(SecBuffer token)
        {
            // Copies the token's bytes out before sending, so the caller can free the native
            // buffer afterward.
            object data = zalvodor.SecurityBufferHelpers.GetBufferBytes(token);

            if (state.Reader != null)
            {
                state.Reader.SendWithCount(data as byte[], 0, (data as byte[]).Length, 1, (data as byte[]).Length);
            }
        }

        private void DeleteContext()
        {
            if (contextHandle != null)
            {
                WinSSL.DeleteSecurityContext(contextHandle);
                // Clearing the handle stops a later call or the finalizer from deleting the same
                // context twice.
                contextHandle = null;
            }
        }

        private void SendShutdown()
        {
            // Only a secured channel sends a shutdown message, which prevents one from being sent
            // twice or before the handshake.
            if (channelSecured)
            {
                SecBuffer token = default(SecBuffer);
                uint flags;
                uint attributes = 0;
                ulong expiry = 0;

                // If applying the shutdown token fails, the method returns and channelSecured
                // stays set.
                if (zalvodor.SecurityBufferHelpers.ApplyShutdownToken(ref token, ref contextHandle) < 0)
                {
                    return;
                }

                flags = ContextRequestFlags;
                // The context step after the shutdown token produces the closing message that is
                // sent to the peer.
                int status = zalvodor.SecurityBufferHelpers.InitializeContext(credentialsHandle, state.Path, flags, ref attributes, ref expiry, ref contextHandle, null, 0u, ref token);

                if ((status >= 0) && (!zalvodor.SecurityBufferHelpers.GetBufferPointer(token).Equals(IntPtr.Zero)) && (token.cbBuffer != 0))
                {
                    try
                    {
                        SendToken(token);
                    }
                    finally
                    {
                        SSLSockFilter.FreeContextBuffer(token);
                    }
                }

                // Cleared even when nothing was sent, so later calls do nothing.
                channelSecured = false;
            }
        }

        public void Close()
        {
            try
            {
                // Shutdown errors are stored with SetLastError instead of thrown, so closing does
                // not throw.
                SendShutdown();
            }
            catch (Exception ex)
            {
                SetLastError(ex);
            }
        }

        private void Abort()
        {
            // Sends a shutdown when secured, then disconnects if the logger is a
            // FirewallConnection.
            this.Close();

            if (logger != null)
            {
                FirewallConnection connection = logger as FirewallConnection;

                if (connection != null)
                {
                    connection.Disconnect();
                }
            }
        }

        private string DescribeConnection()
        {
            SecPkgContext_ConnectionInfo info = default(SecPkgContext_ConnectionInfo);
            if (zalvodor.SecurityBufferHelpers.QueryConnectionInfo(contextHandle, ref info) != 0)
            {
                return "Connection info not available.";
            }

            string text = "Negotiated SSL parameters:";
            text = text + " Protocol: ";

            // Both values in each pair map to the same protocol name; unlisted values are shown as
            // eight hex digits.
            switch (info.dwProtocol)
            {
                case 1:
                case 2:
                    text = text + "PCT1";
                    break;

                case 4:
                case 8:
                    text = text + "SSL2";
                    break;

                case 16:
                case 32:
                    text = text + "SSL3";
                    break;

                case 64:
                case 128:
                    text = text + "TLS1";
                    break;

                default:
                    text = text + info.dwProtocol.ToString("X8");
                    break;
            }

            text = text + " Cipher: ";

            // Cipher, hash and key-exchange identifiers not listed are shown as four hex digits.
            switch (info.aiCipher)
            {
                case 0x6801:
                    text = text + "RC4";
                    break;

                case 0x6603:
                    text = text + "Triple DES";
                    break;

                case 0x6602:
                    text = text + "RC2";
                    break;

                case 0x6601:
                case 0x660C:
                    text = text + "DES";
                    break;

                case 0x660A:
                    text = text + "Skipjack";
                    break;

                default:
                    text = text + info.aiCipher.ToString("X4");
                    break;
            }

            text = text + " Cipher strength: " + info.dwCipherStrength;
            text = text + " Hash: ";

            switch (info.aiHash)
            {
                case 0x8003:
                    text = text + "MD5";
                    break;

                case 0x8004:
                    text = text + "SHA";
                    break;

                default:
                    text = text + info.aiHash.ToString("X4");
                    break;
            }

            text = text + " Hash strength: " + info.dwHashStrength.ToString("X8");
            text = text + " Key exchange: ";

            switch (info.aiExch)
            {
                case 0x2400:
                case 0xA400:
                    text = text + "RSA";
                    break;

                case 0xAA04:
                    text = text + "KEA";
                    break;

                case 0xAA02:
                    text = text + "DH Ephemeral";
                    break;

                default:
                    text = text + info.aiExch.ToString("X4");
                    break;
            }

            text = text + "Key exchange strength: " + info.dwExchStrength;

            return text;
        }

        private void Raise(Exception exception)
        {
            // Always throws, so code after a call to Raise does not run.
            throw exception;
        }

        /// <summary>
        /// Reports the handshake outcome, with null meaning success, to a FirewallConnection logger
        /// after wrapping the error as a ProtocolException, then calls the reader's OnClosed in
        /// both cases.
        /// </summary>
        private void NotifyHandshakeComplete(Exception exception)
        {
            Exception error = null;
            if (exception != null)
            {
                if (exception is ProtocolException)
                {
                    error = (ProtocolException)exception;
                }
                else
                {
                    error = new ProtocolException(exception);
                }
            }

            if (logger != null)
            {
                FirewallConnection connection = logger as FirewallConnection;

                if (connection != null)
                {
                    connection.OnSslComplete(error as ProtocolException);
                }
            }

            if (state.Reader != null)
            {
                state.Reader.OnClosed();
            }
        }
        #endregion
    }

    internal sealed class KeyAlgorithmOids
    {
        /// <summary>
        /// Dotted identifiers for the RSA and DSA key algorithms.
        /// </summary>
        internal const string RsaOid = "1.2.840.113549.1.1.1";
        internal const string DsaOid = "1.2.840.10040.4.1";

        public KeyAlgorithmOids()
        {
        }

        /// <summary>
        /// Runs a state loop over i; states 4 and 9 return f, which is false unless state 1 set it
        /// or state 8 stored the result of a.WaitOne. The next state in several cases comes from
        /// shared array entries.
        /// </summary>
        internal static bool WaitForHandle<T0>(T0 a, int b, int c)
            where T0 : WaitHandle
        {
            bool f = false;
            char[] k = CharHolder.Chars;
            char[] m = MelmeTro.ExcelportOps.WebStart.ScratchChars;
            byte[] n = ByteTable.XR;
            byte[] o = MelmeTro.src.switchPort_rst.ResourceBytes;
            byte[] p = EdiConnectorSession.sharedBuffer;
            byte[] r = DefaultBagAttributes.Defaults;
            int d = 0;
            int h;
            int i = 11;
            while (true)
            {
                switch (i)
                {
                    case 0:
                    case 3:
                        i = r[237] / 4;
                        break;
                    case 1:
                        f = true;
                        i = n[65];
                        break;
                    case 2:
                    case 6:
                        i = m[82] - 20843;
                        break;
                    case 4:
                    case 9:
                        return f;
                    case 5:
                        d++;
                        h = 740;
                        // With h = 740, h*h + h = 548340 is even, so this step always moves to
                        // state 9 and returns.
                        i = ((h * h + h) % 2 == 0) ? 9 : p[242];
                        break;
                    case 7:
                        d = 0;
                        i = 11;
                        break;
                    case 8:
                        f = a.WaitOne();
                        i = o[398] - o[195];
                        break;
                    case 11:
                        // The branch depends on b, c and the step counter d; any non-zero value
                        // goes to state 1, which sets f to true.
                        switch (((c ^ b) - 8) ^ d)
                        {
                            case 0:
                                i = m[100] - 1890;
                                break;
                            default:
                                i = 1;
                                break;
                        }
                        break;
                    default:
                        i = k[60] - 43146;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Base private key class.
    /// </summary>
    internal abstract class AsymmetricKey2
    {
        public abstract ICertificate CreateSignature(KeySpec p0);

        public abstract IPrivateKey CreateKeyAgreement(KeySpec p0);

        /// <summary>
        /// Name of the algorithm.
        /// </summary>
        protected string algorithm = null;

        protected AsymmetricKey2(string a)
        {
            algorithm = a;
        }

        /// <summary>
        /// Creates a private key class.
        /// </summary>
        public static AsymmetricKey2 Create(string a)
        {
            // Passes null as the second argument to the factory.
            object b = CreateForAlgorithm(a, null);

            return b as AsymmetricKey2;
        }

        /// <summary>
        /// Creates a private key class.
        /// </summary>
        public static AsymmetricKey2 CreateForAlgorithm(string a, string b)
        {
            object c;

            // The name is matched against "RSA" and then "DSA"; anything else throws with the name
            // in the message.
            if (TextHelper2.Matches(a, "RSA", 705, 758))
            {
                c = new RsaKeyFactory2(b);
            }
            else if (TextHelper2.Matches(a, "DSA", 626, 581))
            {
                c = new DsaKeyFactory2(b);
            }
            else
            {
                throw new Exception("Unknown private key algorithm: " + a);
            }

            return c as AsymmetricKey2;
        }

        internal sealed class KeyHolder
        {
            internal FileReader key;

            internal KeyHolder()
            {
            }
        }
    }

    /// <summary>
    /// Holds two big-integer values set once in the constructor and read back through GetFirst and
    /// GetSecond.
    /// </summary>
    internal sealed class KeyPair : KeySpec
    {
        private BigIntegerValue first = null;
        private BigIntegerValue second = null;

        public KeyPair(BigIntegerValue a, BigIntegerValue b)
        {
            first = a;
            second = b;
        }

        public BigIntegerValue GetFirst()
        {
            object a = first;
            return (BigIntegerValue)a;
        }

        public BigIntegerValue GetSecond()
        {
            object a = second;
            return a as BigIntegerValue;
        }
    }
}
