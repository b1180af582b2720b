/*
 * Runs a TLS session through the Windows security package (SChannel) over a byte transport held in
 * session.Options. BeginHandshake acquires or reuses credentials and, for a client, sends the
 * first token. Bytes arriving from the transport enter through SendApplicationData, and
 * ProcessReceived loops over ContinueHandshake or DecryptData until a step reports nothing more to
 * do. session.Buffer holds plaintext ready for the reader in [0, decryptedCount) and unprocessed
 * input in [decryptedCount, session.Port). After the handshake, ReadStreamSizes sizes
 * encryptBuffer, which WriteData needs to encrypt outgoing chunks; the handshake steps, Shutdown
 * and SendAlert all send through SendToken.
 */
using MelmeTro;
using System;
using System.Runtime.CompilerServices;

namespace QuadeRix
{
    /// <summary>
    /// Two separate locks are used: writeLock around WriteData and readLock around
    /// SendApplicationData, so outgoing encryption and incoming processing never wait on the same
    /// lock.
    /// </summary>
    internal sealed class SecureChannel : ExpectSession, IBinaryStream
    {
        /// <summary>
        /// Chooses the role: the client sends the first handshake token and restarts the handshake
        /// on renegotiation itself, while the server verifies a peer certificate only when
        /// session.IsMultiplexed is set.
        /// </summary>
        private bool isClient;
        /// <summary>
        /// True while handshake tokens are exchanged; it routes ProcessReceived to
        /// ContinueHandshake instead of DecryptData, makes HasBufferedData report nothing and makes
        /// WriteData throw.
        /// </summary>
        private bool handshakeInProgress;

        /// <summary>
        /// When true, BeginHandshake keeps a credential holder set through SetResumeSession if
        /// Matches accepts it; when false any such holder is disposed and new credentials are
        /// acquired.
        /// </summary>
        private bool sessionResumable = false;

        /// <summary>
        /// Passed as the default-credentials argument to AcquireCredentials, Configure and Matches.
        /// </summary>
        private bool credentialFlag;

        /// <summary>
        /// Selects whether the PEM text given to the owner holds every certificate of the built
        /// chain or only the peer's own certificate.
        /// </summary>
        private bool chainComplete = false;

        /// <summary>
        /// Decides what DecryptData does on a renegotiation status: restart the handshake, or
        /// answer with a non-fatal alert. It also keeps DecryptData from aborting before it throws
        /// on a decryption error.
        /// </summary>
        private bool renegotiationAllowed;

        /// <summary>
        /// Holds the constructor's cipherStrength value, used only in credential acquisition and
        /// the resume comparison.
        /// </summary>
        private int credentialFlags;

        /// <summary>
        /// Read only in BeginHandshake, so a change takes effect at the next BeginHandshake.
        /// </summary>
        private int protocolFlags;

        /// <summary>
        /// Handed to VerifyChainPolicy as its flags when the peer's chain is checked.
        /// </summary>
        private int chainPolicyFlags;

        /// <summary>
        /// Count of plaintext bytes at the front of session.Buffer that the reader may take; bytes
        /// from here up to session.Port are still unprocessed input. During the handshake it is the
        /// offset handed to each context step.
        /// </summary>
        private int decryptedCount;

        /// <summary>
        /// Header, maximum payload and trailer sizes are read from the context by ReadStreamSizes
        /// once the handshake completes; until then they keep their default of zero.
        /// </summary>
        private int headerSize;

        /// <summary>
        /// WriteData splits outgoing data into chunks no larger than this.
        /// </summary>
        private int maxMessageSize;

        private int trailerSize;

        /// <summary>
        /// Passed with the other credential parameters to AcquireCredentials and the resume
        /// comparison.
        /// </summary>
        private string cipherSpec;

        /// <summary>
        /// Target name for InitializeContext, and the host name for chain policy when this side is
        /// the client.
        /// </summary>
        private string serverName;

        /// <summary>
        /// Comma-separated protocol names from WriteString, turned into the ALPN extension by
        /// BuildAlpnExtension.
        /// </summary>
        private string alpnProtocols;

        /// <summary>
        /// Allocated by ReadStreamSizes as header plus maximum message plus trailer bytes, and
        /// reused for every outgoing chunk in WriteData.
        /// </summary>
        private byte[] encryptBuffer;

        private object writeLock = new object();

        private object readLock = new object();

        /// <summary>
        /// Set in the static constructor; DecryptData runs an extra end-of-session check when this
        /// or isPatchedXp is true.
        /// </summary>
        private static bool isWindowsXp;

        private static bool isPatchedXp;

        /// <summary>
        /// True only when the packed system version is 6.3 or later; otherwise StartClientHandshake
        /// drops the ALPN extension.
        /// </summary>
        private static bool alpnSupported;

        /// <summary>
        /// Per-connection state shared by the methods below: receive buffer and its fill count
        /// (Port), transport (Options), owner, credential holder (Certificate), context handle
        /// (Handle) and the IsGranted, IsAllowed, IsTrusted and IsEncrypted flags.
        /// </summary>
        private LoadMemoryQuery.SessionState2 session;

        /// <summary>
        /// Computes the platform flags once per process; a failure in the version query is
        /// swallowed and leaves alpnSupported false instead of failing type initialization.
        /// </summary>
        static SecureChannel()
        {
            SecureChannel.isWindowsXp = false;
            SecureChannel.isPatchedXp = false;
            SecureChannel.alpnSupported = false;
            object version = SqlFunction.y<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(888, 837), 990, 935);
            // isWindowsXp is true only when the two values taken from the returned version object
            // are 5 and 1.
            SecureChannel.isWindowsXp = FieldInfoEncoder.N<Version>(version as Version, 760, SessionBase.CodeAborted) == 5 && FindFunction.b<Version>(version as Version, 'Ƿ', 'ƙ') == 1;
            try
            {
                // The packed value keeps the major number in the upper 16 bits and the minor in
                // the lower 16: 0x00060003 gives 6.3 and enables ALPN, 0x00060002 gives 6.2 and
                // does not, and any major above 6 does.
                int packedVersion = zalvodor.Win32Platform.GetWindowsVersion();
                int minor = packedVersion & 65535;
                int major = packedVersion >> 16;
                bool flag = (major > 6 || (major == 6 && minor >= 3));
                if (flag)
                {
                    SecureChannel.alpnSupported = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The finalizer releases the native context, and any exception is ignored so finalization
        /// cannot fail.
        /// </summary>
        /// <summary>
        /// A channel over the system's TLS (SChannel): client or server, whether the default
        /// credentials are used, the cipher strength, the security provider, the chain policy
        /// (SSL security) flags, whether a session may be resumed, the chain build flags and
        /// whether the full chain goes into the PEM text.
        /// </summary>
        public SecureChannel(bool client, bool useDefaultCredentials, int cipherStrength, string provider, int securityFlags, bool resumable, int chainFlags, bool fullChain)
            : base(new object())
        {
            // The provider and chain build flags are kept in session.Host and session.Timeout;
            // Host later goes to credential acquisition, and Timeout goes to ResolveChainContext
            // when the peer's chain is built.
            session = new LoadMemoryQuery.SessionState2();
            isClient = client;
            credentialFlag = useDefaultCredentials;
            credentialFlags = cipherStrength;
            session.Host = provider;
            chainPolicyFlags = securityFlags;
            sessionResumable = resumable;
            session.Timeout = chainFlags;
            chainComplete = fullChain;
        }

        /// <summary>The error that ended the handshake, or null.</summary>
        public ConnectionException k()
        {
            return GenerateKeyParameters();
        }

        ~SecureChannel()
        {
            try
            {
                DeleteContext();
            }
            catch
            {
            }
        }

        public void SetCipherSpec(string value)
        {
            cipherSpec = value;
        }

        public void SetServerName(string value)
        {
            serverName = value;
        }

        /// <summary>
        /// Stored in session.IsMultiplexed; a server then adds 2 to its request flags and verifies
        /// the client certificate in ContinueHandshake.
        /// </summary>
        public void SetAuthenticateClients(bool value)
        {
            session.IsMultiplexed = value;
        }

        /// <summary>
        /// Its native handle takes part in both the resume comparison and new credential
        /// acquisition; null stands for IntPtr.Zero there.
        /// </summary>
        public void SetLocalCertificate(CertificateRecord value)
        {
            session.Credentials = value;
        }

        /// <summary>
        /// Returns the credential holder, which another channel can take through SetResumeSession.
        /// </summary>
        public object GetResumeSession()
        {
            object holder = session.Certificate;
            return holder;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any object that is not a SecHandleHolder; null
        /// clears the holder.
        /// </summary>
        public void SetResumeSession(object value)
        {
            session.Certificate = (SecHandleHolder)value;
        }

        public void SetProtocolFlags(int value)
        {
            protocolFlags = value;
        }

        public void SetSessionStore(CacheManager value)
        {
        }

        /// <summary>
        /// The owner receives the uN text calls and the certificate decision through J, and gets
        /// extra callbacks when it is a ProxyClient or a SessionBase.
        /// </summary>
        public void SetObserver(IClientSession value)
        {
            session.Owner = value;
        }

        public void SetSessionResumable(bool value)
        {
            sessionResumable = value;
        }

        public void SetChainComplete(bool value)
        {
            chainComplete = value;
        }

        public void SetRenegotiationAllowed(bool value)
        {
            renegotiationAllowed = value;
        }

        /// <summary>
        /// Returns the security context handle, which DeleteContext sets back to null.
        /// </summary>
        public object GetEmptySession()
        {
            object handle = session.Handle;
            return handle;
        }

        /// <summary>
        /// Only stores the ALPN protocol list, read at the next StartClientHandshake.
        /// </summary>
        public void WriteString(string value)
        {
            alpnProtocols = value;
        }

        /// <summary>
        /// Must run before any data moves: it installs the transport in session.Options, allocates
        /// the receive buffer and clears three state flags.
        /// </summary>
        public void BeginHandshake(IBufferProcessor processor)
        {
            session.Options = processor;
            // The receive buffer has the fixed size SessionBase.MaxBufferSize and is allocated
            // anew on each call.
            session.Buffer = new byte[SessionBase.MaxBufferSize];
            session.IsTrusted = false;
            session.IsGranted = false;
            session.IsAllowed = false;
            handshakeInProgress = true;
            try
            {
                IntPtr certHandle = (session.Credentials == null) ? IntPtr.Zero : session.Credentials.GetNativeHandle();
                // A holder is kept only if resumption is on and Matches accepts the same eight
                // values that Configure was given; a holder that fails the comparison is disposed
                // here.
                bool flag = sessionResumable && session.Certificate != null;
                if (flag)
                {
                    flag = session.Certificate.Matches(protocolFlags, isClient, session.IsMultiplexed, credentialFlag, credentialFlags, cipherSpec, session.Host, certHandle);
                    if (!flag)
                    {
                        session.Certificate.Dispose();
                        session.Certificate = null;
                    }
                }
                // With resumption off but a holder set through SetResumeSession, this path still
                // disposes that holder before new credentials are acquired.
                flag = (sessionResumable && session.Certificate != null);
                if (!flag)
                {
                    try
                    {
                        object credentials = null;
                        flag = (session.Certificate != null);
                        if (flag)
                        {
                            session.Certificate.Dispose();
                            session.Certificate = null;
                        }
                        credentials = PairSequenceParser.AcquireCredentials<nsoftware.Sys.Internal.Public.SecHandle, string, string>(protocolFlags, isClient, session.IsMultiplexed, credentialFlag, credentialFlags, cipherSpec, session.Host, certHandle, null, 421, 'ǿ');
                        session.Certificate = new SecHandleHolder((nsoftware.Sys.Internal.Public.SecHandle)credentials);
                        // Configure gets the same values Matches compares, so a later
                        // BeginHandshake, here or on another channel, can test this holder for
                        // reuse.
                        session.Certificate.Configure(protocolFlags, isClient, session.IsMultiplexed, credentialFlag, credentialFlags, cipherSpec, session.Host, certHandle);
                    }
                    catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
                    {
                        // Native failures become ConnectionException 273 carrying the native
                        // message; the outer catch then wraps that exception again.
                        throw new ConnectionException(ex, 273, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 855, 772));
                    }
                }
                // Only the client speaks first; a server waits for the peer's first bytes in
                // ProcessReceived.
                flag = isClient;
                if (flag)
                {
                    session.Owner.uN("Starting secure channel handshake.");
                    StartClientHandshake();
                }
                // decryptedCount starts at the current fill count, which is the offset the first
                // ContinueHandshake step is given.
                decryptedCount = session.Port;
            }
            catch (Exception value)
            {
                // Every exception leaving the try, including the ConnectionException thrown above,
                // is wrapped in a new ConnectionException.
                throw new ConnectionException(value);
            }
        }

        /// <summary>
        /// Answers by mode: with decryption active only decrypted bytes count, during the handshake
        /// nothing is readable, and otherwise any raw byte in the buffer counts, since data then
        /// passes through undecrypted.
        /// </summary>
        public bool HasBufferedData()
        {
            bool result;
            bool flag = session.IsAllowed;
            if (flag)
            {
                result = (decryptedCount > 0);
            }
            else
            {
                flag = handshakeInProgress;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    result = (session.Port > 0);
                }
            }
            return result;
        }

        public int ConsumeBufferedData(byte[] buffer, int offset, int count)
        {
            // count is bounded first by the space after offset and then by what is readable.
            // Example: buffer length 10, offset 4, count 100 and decryptedCount 3 give 6, then 3,
            // so 3 is returned.
            count = MathHelper.ComputeMinimum(buffer.Length - offset, count, 469, 467);
            int result;
            bool flag = session.IsAllowed;
            if (flag)
            {
                count = MathHelper.ComputeMinimum(decryptedCount, count, 898, 900);
            }
            else
            {
                count = MathHelper.ComputeMinimum(session.Port, count, 984, 990);
            }
            ArrayCopier.o<Array, Array>(session.Buffer, 0, buffer, offset, count, 890, '\u031F');
            ArrayCopier.o<Array, Array>(session.Buffer, count, session.Buffer, 0, session.Port - count, 330, 'į');
            // Port drops by count in both modes and decryptedCount only while decryption is
            // active, so decryptedCount never exceeds Port here.
            session.Port -= count;
            flag = session.IsAllowed;
            if (flag)
            {
                decryptedCount -= count;
            }
            // Once the peer has ended the session and the last byte is taken, this side sends its
            // own close and resets the transport.
            flag = (session.IsTrusted && session.Port == 0);
            if (flag)
            {
                Shutdown();
                session.Options.ResetTransfer(true);
            }
            result = count;
            return result;
        }

        /// <summary>
        /// This is the receive path despite its name: under readLock the incoming range goes to
        /// session.Buffer at offset session.Port, and ProcessReceived then counts it in.
        /// </summary>
        public void SendApplicationData(byte[] data, int offset, int count)
        {
            object lockObject;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = this.readLock, '?', 22);
            try
            {
                ArrayCopier.o<Array, Array>(data, offset, session.Buffer, session.Port, count, 254, '\u009B');
                ProcessReceived(count);
            }
            finally
            {
                // Paired with the SyncAcquire above; the finally releases the lock even when
                // processing throws.
                System.Threading.Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Advances the fill count, runs handshake or decryption steps until one returns false,
        /// then offers readable bytes to the transport's ReadChunk.
        /// </summary>
        private void ProcessReceived(int count)
        {
            // A zero count during the handshake only ends handshake mode after passing the
            // disconnect text to the owner; nothing is thrown.
            bool flag = count == 0;
            if (flag)
            {
                flag = handshakeInProgress;
                if (flag)
                {
                    string value = "Remote end disconnected during SSL handshake.";
                    session.Owner.uN(value);
                    handshakeInProgress = false;
                }
            }
            else
            {
                session.Port += count;
                flag = handshakeInProgress;
                if (flag)
                {
                    session.Owner.uN(Asn1BitString.JoinValues<object, object, object>("Receiving ", count, " bytes of handshake data.", 488, 392));
                }
                // Loop example: after a decryption step, Port 100 and decryptedCount 40 leave 60
                // unprocessed bytes, so DecryptData returns true and runs again; a step that needs
                // more input returns false.
                bool more = session.IsAllowed || handshakeInProgress;
                while (more)
                {
                    // A server that got a renegotiation request in DecryptData switches back to
                    // handshake mode inside the loop, so the remaining bytes go to
                    // ContinueHandshake.
                    flag = (session.IsEncrypted && !isClient);
                    if (flag)
                    {
                        handshakeInProgress = true;
                        session.IsEncrypted = false;
                    }
                    flag = handshakeInProgress;
                    if (flag)
                    {
                        more = ContinueHandshake();
                    }
                    else
                    {
                        more = session.IsAllowed && DecryptData();
                    }
                }
            }
            // A renegotiation request still pending after the loop restarts the handshake; only
            // the client sends a new first token, and the server waits for the peer's.
            flag = session.IsEncrypted;
            if (flag)
            {
                flag = isClient;
                if (flag)
                {
                    StartClientHandshake();
                }
                handshakeInProgress = true;
                session.IsEncrypted = false;
            }
            flag = handshakeInProgress;
            if (!flag)
            {
                // Without decryption every buffered byte is readable. ReadChunk returns how many
                // it took, and both counters drop by that amount, with the remaining bytes moved
                // to the front of the buffer.
                int read = session.IsAllowed ? decryptedCount : session.Port;
                read = session.Options.ReadChunk(session.Buffer, 0, read);
                flag = session.IsAllowed;
                if (flag)
                {
                    decryptedCount -= read;
                }
                session.Port -= read;
                ArrayCopier.o<Array, Array>(session.Buffer, read, session.Buffer, 0, session.Port, 549, 'ɀ');
            }
            // Peer closed and nothing left: the transport is reset. No Shutdown is needed here,
            // because DecryptData already sent one when it saw the close.
            flag = (session.IsTrusted && session.Port == 0);
            if (flag)
            {
                session.Options.ResetTransfer(true);
            }
        }

        /// <summary>
        /// With a context established (IsGranted), data is encrypted and sent in chunks of at most
        /// maxMessageSize; otherwise it goes out unchanged, with mode passed through.
        /// </summary>
        public void WriteData(byte[] data, int offset, int count, int mode)
        {
            object lockObject = this.writeLock;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject, 'Ϡ', 969);
            try
            {
                ThrowPendingErrors();
                bool flag = handshakeInProgress;
                if (flag)
                {
                    // No data is sent mid-handshake; the caller gets SocketException 10035 instead
                    // of a queued write.
                    throw new System.Net.Sockets.SocketException(10035);
                }
                flag = session.IsGranted;
                if (flag)
                {
                    // Example: 40000 bytes with maxMessageSize 16384 become chunks of 16384, 16384
                    // and 7232, each encrypted and sent on its own.
                    while (count > 0)
                    {
                        int chunk = MathHelper.ComputeMinimum(count, maxMessageSize, 181, 179);
                        // The chunk is placed after headerSize bytes, leaving the room that the
                        // header and trailer sizes passed to EncryptBuffer describe; EncryptBuffer
                        // returns the byte count to send.
                        ArrayCopier.o<Array, Array>(data, offset, encryptBuffer, headerSize, chunk, 806, '\u0313');
                        int length = 0;
                        try
                        {
                            length = zalvodor.SecurityBufferHelpers.EncryptBuffer(encryptBuffer, headerSize, trailerSize, chunk, session.Handle);
                        }
                        catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
                        {
                            // An encryption failure throws ConnectionException 283 while the write
                            // lock is held; the finally below releases it.
                            throw new ConnectionException(ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 837, 790));
                        }
                        // The call gets both the encrypted length and the plaintext chunk size.
                        session.Options.SendWithBookmark(encryptBuffer, 0, length, 1, chunk);
                        // Mode 2 gives ResendSaved its own copy of the plaintext chunk, so later
                        // changes to the caller's array do not reach it; mode 3 passes null.
                        flag = (mode == 2);
                        if (flag)
                        {
                            byte[] copy = new byte[chunk];
                            ArrayCopier.o<Array, Array>(data, offset, copy, 0, chunk, 369, 'Ĕ');
                            session.Options.ResendSaved(copy);
                        }
                        else
                        {
                            flag = (mode == 3);
                            if (flag)
                            {
                                session.Options.ResendSaved(null);
                            }
                        }
                        count -= chunk;
                        offset += chunk;
                    }
                }
                else
                {
                    // Before the handshake, or after Shutdown clears IsGranted, data goes out
                    // unencrypted with the caller's mode.
                    session.Options.SendWithBookmark(data, offset, count, mode, count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Produces the client's first token: optional ALPN data, InitializeContext with
        /// serverName, and a send when a token comes back.
        /// </summary>
        private void StartClientHandshake()
        {
            nsoftware.Sys.Internal.Public.SecBuffer outBuffer = default(nsoftware.Sys.Internal.Public.SecBuffer);
            uint contextAttributes = 0u;
            ulong expiry = 0uL;
            uint requestFlags = 49436u;
            int status = 0;
            byte[] alpn = BuildAlpnExtension();
            // Without system support the extension is dropped with a warning rather than failing
            // the handshake.
            bool flag = (alpn != null && !alpnSupported);
            if (flag)
            {
                alpn = null;
                flag = (session.Owner != null);
                if (flag)
                {
                    session.Owner.uN("WARNING: The ALPN extension is not supported on this system. The ALPN extension is only supported on Windows 8.1/Windows Server 2012 or later.");
                }
            }
            flag = (alpn == null);
            if (flag)
            {
                status = zalvodor.SecurityBufferHelpers.InitializeContext(session.Certificate.GetHandle(), serverName, requestFlags, ref contextAttributes, ref expiry, ref session.Handle, null, 0u, ref outBuffer);
            }
            else
            {
                // This variant passes 18 as the extension length argument.
                status = zalvodor.SecurityBufferHelpers.InitializeContext(session.Certificate.GetHandle(), serverName, requestFlags, ref contextAttributes, ref expiry, ref session.Handle, alpn, 18u, ref outBuffer);
            }
            // Only status 590610 with a non-empty token sends data and enters handshake mode; the
            // native token is freed in the finally even if sending throws.
            flag = (status == 590610L && outBuffer.cbBuffer != 0u && LookupEntry.IsDifferent(MelmeTro.S3portOps.AutomationService.GetPvBuffer(outBuffer, 289, 321), System.IntPtr.Zero, 'ĸ', 297));
            if (flag)
            {
                try
                {
                    flag = (session.Owner != null);
                    if (flag)
                    {
                        session.Owner.uN(Asn1BitString.JoinValues<object, object, object>("Sending ", outBuffer.cbBuffer, " bytes of handshake data.", 939, 971));
                    }
                    SendToken(outBuffer);
                    handshakeInProgress = true;
                }
                finally
                {
                    nsoftware.Sys.Internal.Public.SSLSockFilter.FreeContextBuffer(outBuffer);
                }
            }
            else
            {
                // Other non-negative statuses return quietly; negative ones leave handshake mode
                // and throw ConnectionException 276 with the formatted status.
                flag = (status < 0);
                if (flag)
                {
                    object message = DictionaryLookup.i<object, string>("Error during handshake: {0}", ErrorCodeException.BuildMessage(status, 42, 121), 'Ȇ', 557);
                    handshakeInProgress = false;
                    throw new ConnectionException(276, message as string);
                }
            }
        }

        /// <summary>
        /// Feeds buffered handshake bytes to one context step and reports whether ProcessReceived
        /// should run another step.
        /// </summary>
        private bool ContinueHandshake()
        {
            nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[2];
            nsoftware.Sys.Internal.Public.SecBuffer outBuffer = default(nsoftware.Sys.Internal.Public.SecBuffer);
            bool result;
            uint contextAttributes = 0u;
            ulong expiry = 0uL;
            int status = 0;
            uint requestFlags = 49436u;
            bool isServer = !isClient;
            string peer = isServer ? "client" : "server";
            // A server that requires client certificates adds 2 to the request flags.
            bool flag = (isServer && session.IsMultiplexed);
            if (flag)
            {
                requestFlags |= 2u;
            }
            // The step is given the buffer, its fill count and the offset decryptedCount, and
            // updates the output token, context handle, attributes and expiry by reference.
            status = MelmeTro.PortOps.WebEnd.RunSecurityContextStep<nsoftware.Sys.Internal.Public.SecHandle>(session.Buffer, buffers, requestFlags, session.Certificate.GetHandle(), isServer, session.Port, decryptedCount, ref outBuffer, ref session.Handle, ref contextAttributes, ref expiry, 457, 413);
            // An output token is sent for status 0 or 590610, and also for a negative status when
            // bit 16384 is set in the returned attributes; any other status sends nothing.
            flag = ((long)status != 0L && status != 590610L && (status >= 0 || (contextAttributes & 16384u) == 0u));
            if (!flag)
            {
                flag = (outBuffer.cbBuffer != 0u && LookupEntry.IsDifferent(MelmeTro.S3portOps.AutomationService.GetPvBuffer(outBuffer, 325, 293), System.IntPtr.Zero, '\u009B', 138));
                if (flag)
                {
                    try
                    {
                        session.Owner.uN(Asn1BitString.JoinValues<object, object, object>("Sending ", outBuffer.cbBuffer, " bytes of handshake data.", 871, 775));
                        SendToken(outBuffer);
                    }
                    finally
                    {
                        zalvodor.SecurityBufferHelpers.FreeBuffer(outBuffer);
                    }
                }
            }
            // Status -2146893032 returns false with the buffer untouched, so the loop stops and
            // the bytes wait for the next arrival.
            flag = (status == -2146893032);
            if (flag)
            {
                result = false;
            }
            else
            {
                // A negative status leaves handshake mode, reports the error and aborts, but
                // execution then continues to the buffer update below.
                flag = (status < 0);
                if (flag)
                {
                    object message = DictionaryLookup.i<object, string>("Error during handshake: {0}", ErrorCodeException.BuildMessage(status, 42, 121), 'Ȇ', 557);
                    handshakeInProgress = false;
                    CompleteHandshake(new ConnectionException(276, message as string));
                    Abort();
                }
                // Port falls back to decryptedCount before SaveExtraData, which gets the step's
                // buffers and Port by reference and can raise Port again for bytes the step left.
                session.Port = decryptedCount;
                zalvodor.SecurityBufferHelpers.SaveExtraData(session.Buffer, buffers, ref session.Port);
                flag = (status == 0L);
                if (flag)
                {
                    // A server that did not ask for client certificates skips verification; a
                    // client always verifies the server.
                    flag = (isServer && !session.IsMultiplexed);
                    if (!flag)
                    {
                        IntPtr certContext = IntPtr.Zero;
                        string statusText = null;
                        string subject = null;
                        string issuer = null;
                        string pemChain = null;
                        try
                        {
                            // A nonzero code here still reaches the owner's decision below, with
                            // accepted set to false.
                            int code = MelmeTro.BeldeVio.ListFormatters.QueryAttributes<nsoftware.Sys.Internal.Public.SecHandle>(session.Handle, ref certContext, 'č', 335);
                            object message;
                            flag = (code == 0L);
                            if (!flag)
                            {
                                message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Can't find ", peer, " certificate. Error ", code.ToString("X8"), '˕', 753);
                                session.Owner.uN(message as string);
                                ReportError(new ConnectionException(280, (string)message));
                            }
                            else
                            {
                                // A server verifies with an empty host name and role 1; a client
                                // uses serverName and role 2.
                                code = VerifyCertificateChain(certContext, isServer ? "" : serverName, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer, ref pemChain);
                                flag = (code == 0L);
                                if (!flag)
                                {
                                    message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Error verifying ", peer, " certificate: ", code.ToString("X8"), 'ʝ', 697);
                                    session.Owner.uN((string)message);
                                    ReportError(new ConnectionException(280, (string)message));
                                }
                            }
                            // A one-element array is passed, so a value stored into it by the
                            // callee is visible here; the handshake goes on only if accepted[0] is
                            // true after the call.
                            bool[] accepted = new bool[1];
                            accepted[0] = (code == 0L);
                            session.Owner.J(EncodingHelper.EncodePlatformText(pemChain), subject, issuer, statusText, accepted);
                            flag = accepted[0];
                            if (!flag)
                            {
                                session.Owner.uN(PathAndCryptoSupport.JoinPaths<string, string>(peer, " certificate verification failed. Aborting connection...", 114, 85));
                                // On rejection the error goes to CompleteHandshake and false stops
                                // the loop; handshakeInProgress stays true.
                                Exception error = new SystemException(PathAndCryptoSupport.JoinPaths<string, string>(peer, " certificate verification failed. Connection aborted.", 1017, 990));
                                CompleteHandshake(error);
                                return false;
                            }
                        }
                        finally
                        {
                            // The certificate context is freed on every path out of the try,
                            // including the early return.
                            flag = LookupEntry.IsDifferent(certContext, IntPtr.Zero, 'â', 243);
                            if (flag)
                            {
                                SearchRange.FreeCertificate(certContext, 'ƀ', 393);
                            }
                        }
                    }
                    // Success: both directions are enabled, the connection text is built from the
                    // finished context, the sizes WriteData needs are read, and CompleteHandshake
                    // reports no error.
                    handshakeInProgress = false;
                    session.IsGranted = true;
                    session.IsAllowed = true;
                    session.Owner.uN(GetConnectionInfo());
                    ReadStreamSizes();
                    CompleteHandshake(null);
                }
                // Status 590624 returns true so the loop runs another step; otherwise another step
                // runs only if bytes remain beyond decryptedCount.
                flag = (status == 590624L);
                if (flag)
                {
                    session.Owner.uN("Client certificate requested from server.");
                    result = true;
                }
                else
                {
                    result = (session.Port > decryptedCount);
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the certificate's DER encoding with the CERTIFICATE label and returns it as text;
        /// a missing or empty encoding throws a plain Exception, which leaves
        /// VerifyCertificateChain.
        /// </summary>
        private string GetCertificatePem(IntPtr certContext)
        {
            Array encoded = PointerSupport.GetDerEncoded(certContext, 27, '\u001D');
            bool flag = !(encoded is byte[]) || ((encoded as byte[]).Length == 0);
            if (flag)
            {
                throw new Exception();
            }
            Array pem = EncodingHelper.WrapWithLabel(EncodingHelper.CopyBytes((byte[])encoded), "CERTIFICATE");
            object text = EncodingHelper.DecodePlatformText((byte[])pem);
            return (string)text;
        }

        /// <summary>
        /// Runs the decryption call over the bytes between decryptedCount and session.Port with
        /// four security buffers, then handles close, renegotiation and error statuses.
        /// </summary>
        private bool DecryptData()
        {
            nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[4];
            int status = zalvodor.SecurityBufferHelpers.DecryptBuffers(buffers, session.Handle, session.Buffer, decryptedCount, session.Port);
            // The same status as in ContinueHandshake stops the loop without changing any counter.
            bool flag = (status == -2146893032);
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                // Under the version flags, a status of 0 is scanned from index 1: the first buffer
                // with type 1 and zero length ends the scan, and if the byte at decryptedCount is
                // 21 the status becomes 590615.
                flag = (SecureChannel.isWindowsXp || SecureChannel.isPatchedXp);
                if (flag)
                {
                    flag = (status == 0L);
                    if (flag)
                    {
                        for (int i = 1; i < buffers.Length; i++)
                        {
                            flag = (buffers[i].BufferType == 1u && buffers[i].cbBuffer == 0u);
                            if (flag)
                            {
                                flag = (session.Buffer[decryptedCount] == 21);
                                if (flag)
                                {
                                    status = 590615;
                                }
                                break;
                            }
                        }
                    }
                }
                // On close the reader path stops decrypting, and a context still able to send
                // answers with its own Shutdown.
                flag = (status == 590615L);
                if (flag)
                {
                    session.IsTrusted = true;
                    session.IsAllowed = false;
                    session.Owner.uN("Remote end signaled end of session.");
                    flag = session.IsGranted;
                    if (flag)
                    {
                        Shutdown();
                    }
                }
                else
                {
                    // With renegotiation allowed, IsEncrypted marks it for ProcessReceived to
                    // restart the handshake; otherwise a non-fatal alert with code 100 is sent and
                    // processing continues.
                    flag = (status == 590625L);
                    if (flag)
                    {
                        flag = renegotiationAllowed;
                        if (flag)
                        {
                            session.IsEncrypted = true;
                        }
                        else
                        {
                            session.Owner.uN("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                            SendAlert(false, 100);
                        }
                    }
                    else
                    {
                        // Any other nonzero status throws ConnectionException 284; when
                        // renegotiation is disallowed, the connection is aborted first.
                        flag = (status != 0L);
                        if (flag)
                        {
                            flag = renegotiationAllowed;
                            if (!flag)
                            {
                                Abort();
                            }
                            string message = PathAndCryptoSupport.JoinPaths<string, string>("Error decrypting data: ", ErrorCodeException.BuildMessage(status, 117, 38), 749, 714);
                            throw new ConnectionException(284, message);
                        }
                    }
                }
                // LocateDataBuffers updates decryptedCount and Port by reference; true means
                // decryption is still on and unprocessed bytes remain.
                zalvodor.SecurityBufferHelpers.LocateDataBuffers(session.Buffer, buffers, ref decryptedCount, ref session.Port);
                result = (session.IsAllowed && session.Port > decryptedCount);
            }
            return result;
        }

        /// <summary>
        /// Builds and checks the peer's chain and fills the subject, issuer, status text and PEM
        /// outputs. It returns the policy error code, where 0 means the chain passed.
        /// </summary>
        private int VerifyCertificateChain(IntPtr certContext, string hostName, uint policyRole, ref string statusText, ref string subject, ref string issuer, ref string pemChain)
        {
            IntPtr chainContext = IntPtr.Zero;
            pemChain = "";
            int result = 0;
            subject = nsoftware.Sys.Internal.Public.CertLib.GetSubject(certContext);
            issuer = RemoteQueryClient.GetIssuerName(certContext, 595, 632);
            bool flag;
            try
            {
                try
                {
                    // A chain build failure and a failed policy call both go to Fail, which
                    // throws, so those errors propagate instead of being returned.
                    chainContext = BearerAuthenticator.ResolveChainContext(certContext, session.Timeout, 541, 'ɢ');
                }
                catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
                {
                    result = 274;
                    Fail(new ConnectionException(ex));
                    return result;
                }
                nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS policyStatus = default(nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS);
                flag = zalvodor.SecurityBufferHelpers.VerifyChainPolicy(hostName, chainContext, policyRole, chainPolicyFlags, ref policyStatus);
                if (!flag)
                {
                    result = 275;
                    string message = PathAndCryptoSupport.JoinPaths<string, string>("Cannot verify certificate chain: ", HmacSha256.GetErrorText(3, 1), 183, 144);
                    Fail(new ConnectionException(275, message));
                    return result;
                }
                result = (int)policyStatus.dwError;
                // Status text is hostName, ' [', the code as eight upper-case hex digits, '] ' and
                // then the message; a server's empty host name makes it start with ' ['. Code 0
                // replaces all of it with OK.
                statusText = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(hostName, " [", policyStatus.dwError.ToString("X8"), "] ", '˫', 719);
                switch (policyStatus.dwError)
                {
                    case 0u:
                        statusText = "OK";
                        break;
                    case 2148081680u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The certificate or signature has been revoked.", 711, 736);
                        break;
                    case 2148081683u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "Since the revocation server was offline, the called function was not able to complete the revocation check.", 918, 945);
                        break;
                    case 2148098052u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The signature of the certificate cannot be verified.", 380, 347);
                        break;
                    case 2148098073u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The certificate's basic constraints are invalid or missing.", 7, 32);
                        break;
                    case 2148204801u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A required certificate is not within its validity period.", 272, 311);
                        break;
                    case 2148204802u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The validity periods of the certification chain do not nest correctly.", 417, 390);
                        break;
                    case 2148204803u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A certificate that can only be used as an end-entity is being used as a CA or visa versa.", 241, 214);
                        break;
                    case 2148204806u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A certificate is being used for a non permitted purpose.", 208, 247);
                        break;
                    case 2148204809u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.", 618, 589);
                        break;
                    case 2148204810u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A chain of certificates was not correctly created.", 777, 814);
                        break;
                    case 2148204812u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "A certificate in the chain has been explicitly revoked by its issuer.", 102, 65);
                        break;
                    case 2148204813u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The root certificate is a testing certificate and policy settings disallow test certificates.", 769, 806);
                        break;
                    case 2148204814u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The revocation process could not continue. The certificates could not be checked.", 126, 89);
                        break;
                    case 2148204815u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The certificate's CN name does not match the passed value.", 204, 235);
                        break;
                    case 2148204816u:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "The certificate is not valid for the requested usage.", 757, 722);
                        break;
                    default:
                        statusText = PathAndCryptoSupport.JoinPaths<string, string>(statusText, "(unknown status code)", 81, 118);
                        break;
                }
                bool useSingleCertificate;
                // The full chain is used only when requested and a chain context exists; otherwise
                // only the peer's own certificate.
                if (chainComplete)
                {
                    useSingleCertificate = !LookupEntry.IsDifferent(chainContext, IntPtr.Zero, 'Ρ', 944);
                }
                else
                {
                    useSingleCertificate = true;
                }
                flag = useSingleCertificate;
                if (!flag)
                {
                    IntPtr chain = nsoftware.Sys.Internal.Public.CertMgrLib.GetChain(chainContext);
                    int chainCount = nsoftware.Sys.Internal.Public.CertMgrLib.GetChainCount(chainContext);
                    // Walks each simple chain and its elements, stops an inner walk at an element
                    // whose certificate context is zero, and joins the PEM blocks with
                    // SessionBase.NewLine.
                    for (int i = 0; i < chainCount; i++)
                    {
                        IntPtr element = nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElem(chain);
                        int elementCount = nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElemCount(chain);
                        for (int k = 0; k < elementCount && nsoftware.Sys.Internal.Public.CertMgrLib.GetCertContext(element) != IntPtr.Zero; k++)
                        {
                            IntPtr elementCertificate = PrivateKeyAttributes2.FindCertContext(element, '\u0336', 836);
                            flag = (pemChain.Length > 0);
                            if (flag)
                            {
                                pemChain += SessionBase.NewLine;
                            }
                            pemChain += GetCertificatePem(elementCertificate);
                            element = nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChainElem(element);
                        }
                        chain = nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChain(chain);
                    }
                }
                else
                {
                    pemChain = GetCertificatePem(certContext);
                }
            }
            finally
            {
                // The chain context is released even when Fail throws or PEM conversion fails.
                flag = (chainContext != IntPtr.Zero);
                if (flag)
                {
                    nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(chainContext);
                }
            }
            return result;
        }

        /// <summary>
        /// Must run after the handshake completes, because WriteData depends on these sizes and on
        /// encryptBuffer. A nonzero status throws through Fail, with the status in lower-case hex.
        /// </summary>
        private void ReadStreamSizes()
        {
            nsoftware.Sys.Internal.Public.SecPkgContext_StreamSizes streamSizes = default(nsoftware.Sys.Internal.Public.SecPkgContext_StreamSizes);
            int status = zalvodor.SecurityBufferHelpers.QueryStreamSizes(session.Handle, ref streamSizes);
            bool flag = status != 0L;
            if (flag)
            {
                Fail(new SystemException(PathAndCryptoSupport.JoinPaths<string, string>("Could not retrieve needed SSL parameters from the system: 0x", status.ToString("x"), 914, 949)));
            }
            else
            {
                headerSize = (int)streamSizes.cbHeader;
                maxMessageSize = (int)streamSizes.cbMaximumMessage;
                trailerSize = (int)streamSizes.cbTrailer;
                try
                {
                    // Example: header 5, maximum message 16384 and trailer 36 give a 16425-byte
                    // buffer reused for every chunk.
                    encryptBuffer = new byte[headerSize + maxMessageSize + trailerSize];
                }
                catch (SystemException ex)
                {
                    Fail(ex);
                }
            }
        }

        /// <summary>
        /// Wraps errors that are not connection errors, passes them to the transport's OnFailure
        /// and, for a SessionBase owner, to OnResult with the code and the original message. It
        /// does not throw, so the handshake goes on to the acceptance step.
        /// </summary>
        private void ReportError(Exception exception)
        {
            Exception error;
            bool flag = !(exception is ConnectionException);
            if (flag)
            {
                error = new ConnectionException(exception);
            }
            else
            {
                error = (ConnectionException)exception;
            }
            flag = (session.Options != null);
            if (flag)
            {
                session.Options.OnFailure(error as ConnectionException);
            }
            flag = (session.Owner != null);
            if (flag)
            {
                SessionBase owner = session.Owner as SessionBase;
                flag = (owner != null);
                if (flag)
                {
                    owner.OnResult((error as ConnectionException).ReadErrorCode(), ExceptionMessageReader.GetExceptionMessage<Exception>(exception, 763, 680));
                }
            }
        }

        /// <summary>
        /// Sends a native token's bytes through the transport with mode 1; when no transport is
        /// set, the token is dropped silently.
        /// </summary>
        private void SendToken(nsoftware.Sys.Internal.Public.SecBuffer buffer)
        {
            object token = zalvodor.SecurityBufferHelpers.GetBufferBytes(buffer);
            bool flag = (session.Options != null);
            if (flag)
            {
                session.Options.SendWithBookmark(token as byte[], 0, (token as byte[]).Length, 1, (token as byte[]).Length);
            }
        }

        /// <summary>
        /// Setting Handle to null after the native delete makes further calls, such as the one from
        /// the finalizer, do nothing.
        /// </summary>
        private void DeleteContext()
        {
            bool flag = (object)session.Handle == null;
            if (!flag)
            {
                nsoftware.Sys.Internal.Public.WinSSL.DeleteSecurityContext.Invoke(session.Handle);
                object value = null;
                session.Handle = (nsoftware.Sys.Internal.Public.SecHandle)value;
            }
        }

        /// <summary>
        /// Sends the close token only while IsGranted; clearing IsGranted afterwards turns repeat
        /// calls into no-ops and switches WriteData to plain sends.
        /// </summary>
        private void Shutdown()
        {
            bool flag = session.IsGranted;
            if (flag)
            {
                nsoftware.Sys.Internal.Public.SecBuffer secBuffer = default(nsoftware.Sys.Internal.Public.SecBuffer);
                uint contextAttributes = 0u;
                ulong expiry = 0uL;
                flag = (zalvodor.SecurityBufferHelpers.ApplyShutdownToken(ref secBuffer, ref session.Handle) >= 0);
                if (flag)
                {
                    uint requestFlags = 49436u;
                    // After the shutdown control token is applied, another InitializeContext call
                    // produces the bytes to send.
                    int status = zalvodor.SecurityBufferHelpers.InitializeContext(session.Certificate.GetHandle(), serverName, requestFlags, ref contextAttributes, ref expiry, ref session.Handle, null, 0u, ref secBuffer);
                    flag = (status >= 0);
                    if (flag)
                    {
                        flag = (LookupEntry.IsDifferent(MelmeTro.S3portOps.AutomationService.GetPvBuffer(secBuffer, 600, 568), IntPtr.Zero, 'ŕ', 324) && secBuffer.cbBuffer != 0u);
                        if (flag)
                        {
                            try
                            {
                                SendToken(secBuffer);
                            }
                            finally
                            {
                                zalvodor.SecurityBufferHelpers.FreeBuffer(secBuffer);
                            }
                        }
                    }
                    // IsGranted is cleared even when InitializeContext fails, but not when
                    // applying the shutdown token fails.
                    session.IsGranted = false;
                }
            }
        }

        /// <summary>
        /// Errors from Shutdown are recorded through SetError instead of thrown.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                Shutdown();
            }
            catch (Exception ex)
            {
                SetError(ex);
            }
        }

        /// <summary>
        /// Closes the connection, then lets a ProxyClient owner cancel its negotiation; other
        /// owners get no callback.
        /// </summary>
        private void Abort()
        {
            CloseConnection();
            bool flag = (session.Owner != null);
            if (flag)
            {
                ProxyClient client = session.Owner as ProxyClient;
                flag = (client != null);
                if (flag)
                {
                    client.CancelNegotiation();
                }
            }
        }

        /// <summary>
        /// Builds an alert with the server flag set when this side is not the client; a negative
        /// status throws, and a non-empty result is sent and then freed.
        /// </summary>
        private void SendAlert(bool fatal, int alertCode)
        {
            nsoftware.Sys.Internal.Public.SecBuffer secBuffer = default(nsoftware.Sys.Internal.Public.SecBuffer);
            uint requestFlags = 49436u;
            int status = zalvodor.SecurityBufferHelpers.SendTlsAlert(ref secBuffer, session.Certificate.GetHandle(), session.Handle, requestFlags, !isClient, fatal, (uint)alertCode);
            bool flag = status < 0;
            if (flag)
            {
                throw new ConnectionException(DictionaryLookup.i<object, string>("Error during build alert message: {0}", ErrorCodeException.BuildMessage(status, 935, 1012), 'ʸ', 659));
            }
            flag = (LookupEntry.IsDifferent(MelmeTro.S3portOps.AutomationService.GetPvBuffer(secBuffer, 487, 391), IntPtr.Zero, 'Ψ', 953) && secBuffer.cbBuffer != 0u);
            if (flag)
            {
                try
                {
                    SendToken(secBuffer);
                }
                finally
                {
                    nsoftware.Sys.Internal.Public.SSLSockFilter.FreeContextBuffer(secBuffer);
                }
            }
        }

        /// <summary>
        /// Describes the negotiated protocol, cipher, hash and key exchange from the context; a
        /// failed query gives a fixed text.
        /// </summary>
        private string GetConnectionInfo()
        {
            nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo connectionInfo = default(nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo);
            bool flag = zalvodor.SecurityBufferHelpers.QueryConnectionInfo(session.Handle, ref connectionInfo) == 0L;
            string result;
            if (!flag)
            {
                result = "Connection info not available.";
            }
            else
            {
                // Example with protocol 2048, cipher 26128, hash 32780 and exchange 41984:
                // 'Negotiated SSL parameters: Protocol: TLS1.2 Cipher: AES Cipher strength: 256
                // Hash: SHA256 Hash strength: 0 Key exchange: RSA Key exchange strength: 2048'.
                string text = "Negotiated SSL parameters:";
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, " Protocol: ", 316, 283);
                // Two values map to each protocol name; unknown values append eight hex digits.
                switch (connectionInfo.dwProtocol)
                {
                    case 1u:
                    case 2u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "PCT1", 738, 709);
                        break;
                    case 4u:
                    case 8u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SSL2", 936, 911);
                        break;
                    case 16u:
                    case 32u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SSL3", 112, 87);
                        break;
                    case 64u:
                    case 128u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "TLS1", 460, 491);
                        break;
                    case 256u:
                    case 512u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "TLS1.1", 908, 939);
                        break;
                    case 1024u:
                    case 2048u:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "TLS1.2", 720, 759);
                        break;
                    default:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, connectionInfo.dwProtocol.ToString("X8"), 497, 470);
                        break;
                }
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, " Cipher: ", 230, 193);
                // Unlisted cipher ids append as four hex digits.
                ushort algorithm = connectionInfo.aiCipher;
                switch (algorithm)
                {
                    case 26625:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "RC4", 118, 81);
                        break;
                    case 26115:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "Triple DES", 964, 995);
                        break;
                    case 26114:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "RC2", 140, 171);
                        break;
                    case 26113:
                    case 26124:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "DES", 919, 944);
                        break;
                    case 26122:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "Skipjack", 331, 364);
                        break;
                    case 26126:
                    case 26127:
                    case 26128:
                    case 26129:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "AES", 445, 410);
                        break;
                    default:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, MelmeTro.DatabaseOps.SetTemplate.FormatValue<string>(ref connectionInfo.aiCipher, "X4", 285, 'ě'), 519, 544);
                        break;
                }
                // Strengths append as decimal numbers.
                text = Asn1BitString.JoinValues<object, object, object>(text, " Cipher strength: ", connectionInfo.dwCipherStrength, 252, 156);
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, " Hash: ", 789, 818);
                algorithm = connectionInfo.aiHash;
                switch (algorithm)
                {
                    case 32771:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "MD5", 401, 438);
                        break;
                    case 32772:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SHA", 76, 107);
                        break;
                    case 32780:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SHA256", 630, 593);
                        break;
                    case 32781:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SHA384", 69, 98);
                        break;
                    case 32782:
                        text = PathAndCryptoSupport.JoinPaths<string, string>(text, "SHA512", 42, 13);
                        break;
                    default:
                        // Unlisted hash ids, like unlisted key exchange ids below, append as four
                        // hex digits with no label.
                        text = text + connectionInfo.aiHash.ToString("X4");
                        break;
                }
                text = string.Concat(new object[]
                {
                    text,
                    " Hash strength: ",
                    connectionInfo.dwHashStrength
                });
                text = text + " Key exchange: ";
                algorithm = connectionInfo.aiExch;
                switch (algorithm)
                {
                    case 9216:
                    case 41984:
                        text = text + "RSA";
                        break;
                    case 43522:
                        text = text + "DH Ephemeral";
                        break;
                    case 43524:
                        text = text + "KEA";
                        break;
                    case 44550:
                        text = text + "ECDH Ephemeral RSA";
                        break;
                    default:
                        text = text + connectionInfo.aiExch.ToString("X4");
                        break;
                }
                text = string.Concat(new object[]
                {
                    text,
                    " Key exchange strength: ",
                    connectionInfo.dwExchStrength
                });
                result = text;
            }
            return result;
        }

        /// <summary>
        /// Always throws the given exception, so nothing after a Fail call runs.
        /// </summary>
        private void Fail(Exception exception)
        {
            throw exception;
        }

        /// <summary>
        /// A non-null error is wrapped if needed and recorded with SetError, a ProxyClient owner
        /// gets OnSslHandshake with the error or null, and the transport's OnIdle runs last.
        /// </summary>
        private void CompleteHandshake(Exception exception)
        {
            Exception error = null;
            bool flag = (exception != null);
            if (flag)
            {
                flag = !(exception is ConnectionException);
                if (flag)
                {
                    error = new ConnectionException(exception);
                }
                else
                {
                    error = (ConnectionException)exception;
                }
                SetError(error as ConnectionException);
            }
            flag = (session.Owner != null);
            if (flag)
            {
                ProxyClient client = session.Owner as ProxyClient;
                flag = (client != null);
                if (flag)
                {
                    client.OnSslHandshake(error as ConnectionException);
                }
            }
            flag = (session.Options != null);
            if (flag)
            {
                session.Options.OnIdle();
            }
        }

        /// <summary>
        /// Returns null when the list is empty or splits into nothing, so the handshake runs
        /// without ALPN.
        /// </summary>
        private byte[] BuildAlpnExtension()
        {
            object result;
            bool flag = EncodingHelper.IsNullOrEmpty(alpnProtocols);
            if (flag)
            {
                result = null;
            }
            else
            {
                DefaultPacketBuffer extension = new DefaultPacketBuffer();
                string[] protocols = EncodingHelper.SplitTextDefault(alpnProtocols, ",") as string[];
                flag = (protocols.Length == 0);
                if (flag)
                {
                    result = null;
                }
                else
                {
                    DefaultPacketBuffer protocolList = new DefaultPacketBuffer();
                    for (int i = 0; i < protocols.Length; i++)
                    {
                        // Names longer than 255 are skipped, because each entry carries a one-byte
                        // length prefix.
                        flag = (EncodeStream.GetStringLength<string>(protocols[i], 994, 981) > 255);
                        if (!flag)
                        {
                            protocolList.PutByte((byte)(EncodeStream.GetStringLength<string>(protocols[i], 266, 317) & 255));
                            protocolList.AppendBytes(EncodingHelper.EncodePlatformText(protocols[i]));
                        }
                    }
                    byte[] protocolBytes = protocolList.ToArray();
                    // Example 'ab,cde': entries of 3 and 4 bytes give a 7-byte list, and the
                    // output is int 13, int 2, ushort 7 and then the list, 17 bytes in all.
                    extension.WriteInt32(protocolBytes.Length + 4 + 2);
                    extension.WriteInt32(2);
                    extension.WriteUInt16(protocolBytes.Length);
                    extension.AppendBytes(protocolBytes);
                    result = extension.ToArray();
                }
            }
            return (byte[])result;
        }
    }
}
