/*
 * Implements the SSL 3.0 and TLS 1.0 record layer and handshake for one socket, as either client
 * or server. Incoming bytes arrive through Write and are buffered until whole records exist. Once
 * read keys are active they are decrypted and MAC-checked, then dispatched by content type to the
 * handshake, alert, change-cipher-spec or application-data handlers. The handshake methods advance
 * the state field, append each message to the transcript in context.reader, and reply with
 * messages that SendHandshakeMessage and SendRecord frame, encrypt and pass to Transmit. Outgoing
 * application data goes through SendAppData, which waits until the handshake reaches
 * StateConnected. The nested X509NameEncoder checks certificate chains and builds the DER names
 * listed in a CertificateRequest.
 */
namespace EltaFen {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    /// <summary>
    /// SSL/TLS record and handshake processing for a client or server socket.
    /// </summary>
    internal sealed class SslConnection : IDataHandler
    {
        /// <summary>
        /// Values of the state field. A client moves from StateStart to StateHelloSent to
        /// StateFinished. A server moves from StateClientHello to StateFinished, passing through
        /// StateCertificate and StateCertificateVerify when it asks for a client certificate. Both
        /// reach StateConnected in CompleteHandshake, and StateClosed follows a close-notify or a
        /// fatal alert.
        /// </summary>
        public const int StateStart = 0;
        public const int StateHelloSent = 1;
        public const int StateClientHello = 2;
        public const int StateCertificate = 3;
        public const int StateCertificateVerify = 4;
        public const int StateFinished = 8;
        public const int StateConnected = 10;
        public const int StateClosed = 20;
        /// <summary>
        /// Largest plaintext chunk that WriteApplicationData puts into one record, and the capacity
        /// of the batch buffer that BeginBatch creates.
        /// </summary>
        public const int MaxRecordLength = 16384;
        public const int SecureFlagsMask = 19456;
        public const int ProtocolErrorCode = 276;
        public const int HandshakeErrorCode = 278;
        public const int CertChainErrorCode = 279;
        public const int CertVerifyErrorCode = 280;
        public const int BadMacErrorCode = 286;
        public const int DefaultKeyType = 12;
        /// <summary>
        /// Bit masks tested against protocolFlags: any bit of Ssl3Flags (bits 4 and 5) enables SSL
        /// 3.0, and any bit of TlsFlags (bits 6 and 7) enables TLS 1.0.
        /// </summary>
        public const int Ssl3Flags = 48;
        public const int TlsFlags = 192;

        private bool isClient;
        private object recordLock;
        /// <summary>
        /// Bytes received after the last whole record; Write puts them in front of the next
        /// incoming data so a record split across reads is rebuilt.
        /// </summary>
        private byte[] pendingInput;
        /// <summary>
        /// Session state being negotiated by the current handshake. SendChangeCipherSpec makes it
        /// the current session, except on a client that already has one.
        /// </summary>
        private SslSessionState handshakeState;
        private int state;
        private bool requireClientCertificate;
        private Certificate localCertificate;
        private bool sessionResumed;
        private BoundedCache sessionCache;
        private int protocolFlags;
        /// <summary>
        /// When non-null, Transmit appends records here instead of writing them, so FlushBatch can
        /// send several records in one write.
        /// </summary>
        private PacketBuffer outputBuffer;
        private string cipherList;
        /// <summary>
        /// Decrypted application bytes the connection has not accepted yet; they stay ahead of
        /// newer data so the stream order is kept.
        /// </summary>
        private byte[] pendingPlaintext;
        /// <summary>
        /// Start of a handshake message that runs past the end of its record; ProcessRecord joins
        /// it with the body of the next record.
        /// </summary>
        private byte[] partialHandshake;
        /// <summary>
        /// While useHandshakeLog is set and a batch is open, handshake messages collect here, and
        /// FlushHandshakeBatch sends them as one handshake record.
        /// </summary>
        private PacketBuffer handshakeBatch;
        private bool useHandshakeLog;
        private long byteCount;
        private long byteLimit;
        private ISocketConnection connection;
        /// <summary>
        /// Holds shared per-connection data. p is the lock for SendAppData, source is the session
        /// whose keys protect records, reader is the handshake transcript, node is the saved
        /// session entry, isComplete is the reuse flag, name is the server name and parent is the
        /// logger.
        /// </summary>
        private ScriptInputKeyword.RenderState context;

        /// <summary>
        /// Every field gets a default. isClient is set to true first and to the argument last, so
        /// the argument decides. protocolFlags 0xffff sets every flag bit, so SSL 3.0 and TLS 1.0
        /// both start enabled, and session reuse starts on through context.isComplete.
        /// </summary>
        public SslConnection(bool client)
        {
            this.context = new ScriptInputKeyword.RenderState();
            this.isClient = true;
            this.context.p = new object();
            this.recordLock = new object();
            this.pendingInput = null;
            this.context.source = null;
            this.handshakeState = null;
            this.state = 0;
            this.context.reader = null;
            this.requireClientCertificate = false;
            this.localCertificate = null;
            this.context.node = null;
            this.context.isComplete = true;
            this.sessionResumed = false;
            this.sessionCache = null;
            this.protocolFlags = 0xffff;
            this.context.name = null;
            this.outputBuffer = null;
            this.cipherList = "*";
            this.pendingPlaintext = null;
            this.partialHandshake = null;
            this.handshakeBatch = null;
            this.useHandshakeLog = false;
            this.byteCount = 0;
            this.byteLimit = DefaultByteLimit;
            this.connection = null;
            this.context.parent = null;
            this.isClient = client;
        }

        #region Methods
        public bool IsServer()
        {
            return !isClient;
        }

        public void SetLocalCertificate(Certificate certificate)
        {
            localCertificate = certificate;
        }

        public void SetRequireClientCertificate(bool require)
        {
            requireClientCertificate = require;
        }

        /// <summary>
        /// Returns the session entry saved by a client's ChangeCipherSpec or given to SetSession;
        /// handing it to another connection's SetSession lets that connection offer resumption.
        /// </summary>
        public object GetSessionObject()
        {
            return context.node;
        }

        /// <summary>
        /// Only a CacheEntry is kept; any other object, including null, leaves the current session
        /// entry unchanged.
        /// </summary>
        public void SetSession(object session)
        {
            if (session is CacheEntry)
            {
                context.node = (CacheEntry)session;
            }
        }

        /// <summary>
        /// Server-side cache that ProcessClientHello consults and SendChangeCipherSpec fills; while
        /// it is null the server issues a new session id for every ClientHello.
        /// </summary>
        public void SetSessionCache(BoundedCache cache)
        {
            sessionCache = cache;
        }

        /// <summary>
        /// Only the Ssl3Flags and TlsFlags bits are read. Clearing both makes GetDefaultVersion and
        /// NegotiateVersion throw.
        /// </summary>
        public void SetProtocolFlags(int flags)
        {
            protocolFlags = flags;
        }

        public bool IsSsl3Enabled()
        {
            return (protocolFlags & Ssl3Flags) != 0;
        }

        public bool IsTlsEnabled()
        {
            return (protocolFlags & TlsFlags) != 0;
        }

        /// <summary>
        /// The name is sent in the client's server name extension, checked against the server
        /// certificate, and matched when CreateSessionState picks a saved session to resume.
        /// </summary>
        public void SetServerName(string name)
        {
            context.name = name;
        }

        public string GetCipherList()
        {
            return cipherList;
        }

        /// <summary>
        /// A null or zero-length list becomes "*", and the stored list is uppercased, so "aes" is
        /// kept as "AES". SendClientHello and ProcessClientHello pass it to CipherSuite.
        /// </summary>
        public void SetCipherList(string list)
        {
            if (list == null || ConnectionBase.MeasureLength<string>(list, 15, '\u001b') == 0)
            {
                list = "*";
            }
            cipherList = list.ToUpper();
        }

        /// <summary>
        /// Reads the same flag that CreateSessionState checks before taking the session id and
        /// master secret from context.node.
        /// </summary>
        public bool GetReuseSession()
        {
            return context.isComplete;
        }

        public void SetReuseSession(bool reuse)
        {
            context.isComplete = reuse;
        }

        public bool IsSessionResumed()
        {
            return sessionResumed;
        }

        /// <summary>
        /// True in every state except StateConnected and StateClosed. SendAppData and
        /// WriteApplicationData keep calling WaitForHandshake while it holds.
        /// </summary>
        public bool IsHandshakeIncomplete()
        {
            return state != StateConnected && state != StateClosed;
        }

        /// <summary>
        /// Starts negotiation on the given connection, which every later callback and write goes
        /// through. A client sends its ClientHello at once. A server only moves to StateClientHello
        /// and waits for Write to deliver the peer's hello. Any failure goes through HandleError
        /// and is rethrown wrapped in an ArchiveException.
        /// </summary>
        public void BeginHandshake(ISocketConnection client)
        {
            connection = client;

            try
            {
                // Both session slots are cleared, so the new handshake does not build on state
                // left in handshakeState or context.source by an earlier handshake.
                handshakeState = null;
                context.source = null;
                if (isClient)
                {
                    SendClientHello();
                }
                else
                {
                    state = StateClientHello;
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
                throw new ArchiveException(ex);
            }
        }

        /// <summary>
        /// Unless the connection is already closed, sends a warning-level close-notify alert (level
        /// 1, description 0). A failure to send it is swallowed, so Shutdown does not throw from
        /// that call. Shutdown does not change state; only an already-closed connection drops its
        /// socket reference here.
        /// </summary>
        public void Shutdown()
        {
            if (state != StateClosed)
            {
                try
                {
                    SendAlert(1, 0);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                connection = null;
            }
        }

        public bool HasPendingPlaintext()
        {
            return pendingPlaintext != null;
        }

        /// <summary>
        /// Copies out plaintext left over by DeliverApplicationData. pendingPlaintext must be
        /// non-null, so callers check HasPendingPlaintext first. The count is clamped to the free
        /// space in buffer and to the bytes held: with 100 bytes held, 40 free and 60 asked, 40
        /// bytes are copied and 60 are kept.
        /// </summary>
        public int ReadPlaintext(byte[] buffer, int offset, int count)
        {
            count = ItemFilter.SmallerOf(buffer.Length - offset, count, 'Ɋ', 'Ȕ');
            count = ItemFilter.SmallerOf(pendingPlaintext.Length, count, 'ĵ', 'ū');
            ArrayCopier.w(pendingPlaintext, 0, buffer, offset, count);
            // A partial read keeps the unread tail. Reading everything clears the field, so
            // HasPendingPlaintext turns false.
            if (count < pendingPlaintext.Length)
            {
                pendingPlaintext = CertificateCodec.CopyBytesRange(pendingPlaintext, count, pendingPlaintext.Length - count);
            }
            else
            {
                pendingPlaintext = null;
            }
            return count;
        }

        /// <summary>
        /// Entry point for bytes received from the socket. Bytes left over from the previous call
        /// are joined with the new ones under recordLock. ProcessInput then cuts out and handles
        /// every whole record. Errors go through HandleError and leave as an ArchiveException. If
        /// the data closed the connection, connection.yK(true) is called.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            // An empty write returns before any locking or buffer work.
            if (count == 0)
            {
                return;
            }

            Exception error = null;
            PacketBuffer data;
            object lockObject;
            // Only the merge of pendingInput with the new bytes is locked; record processing below
            // runs outside recordLock.
            MelmeTro.FeedOps.Diff.LockObject<object>(lockObject = this.recordLock, 623, 527);
            try
            {
                int pending = (this.pendingInput != null) ? this.pendingInput.Length : 0;
                // The buffer is sized for both parts. For example, 3 saved bytes plus 100 new
                // bytes give a 103-byte buffer with the saved bytes first, which keeps stream
                // order.
                data = new PacketBuffer(pending + count);
                if (pending > 0)
                {
                    data.AppendBytes(this.pendingInput);
                }
                data.AppendRange(buffer, offset, count);
            }
            finally
            {
                PushElement.ReleaseLock<object>(lockObject, '˵', 664);
            }

            // The exception is captured and handled after the try, so HandleError runs once and an
            // existing ArchiveException is rethrown as is rather than wrapped again.
            try
            {
                this.ProcessInput(data);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            if (error != null)
            {
                this.HandleError(error);
                if (error is ArchiveException)
                {
                    throw (ArchiveException)error;
                }
                throw new ArchiveException(error);
            }
            if (this.state == StateClosed && this.connection != null)
            {
                this.connection.yK(true);
            }
        }

        /// <summary>
        /// Sends caller data as encrypted application-data records. The context.p lock keeps
        /// concurrent senders from interleaving records, and the loop calls WaitForHandshake until
        /// negotiation ends. After the connection has closed, data is passed to connection.x
        /// without record framing. Errors are reported and rethrown as ArchiveException.
        /// </summary>
        public void SendAppData(byte[] data, int offset, int count, int mode)
        {
            object lockObject;
            MelmeTro.FeedOps.Diff.LockObject<object>(lockObject = this.context.p, 82, 50);
            try
            {
                if (this.state == StateClosed && this.connection != null)
                {
                    this.connection.x(data, offset, count, mode, count);
                    return;
                }
                while (this.IsHandshakeIncomplete())
                {
                    this.WaitForHandshake();
                }
                try
                {
                    this.WriteApplicationData(data, offset, count, mode);
                }
                catch (Exception ex)
                {
                    this.HandleError(ex);
                    if (ex is ArchiveException)
                    {
                        throw;
                    }
                    throw new ArchiveException(ex);
                }
            }
            finally
            {
                PushElement.ReleaseLock<object>(lockObject, '̱', 860);
            }
        }

        /// <summary>
        /// The logger receives Log text and certificate decisions. When it is also a ConnectionBase
        /// or a FirewallTcpClient, it also gets error reports or handshake completion.
        /// </summary>
        public void SetLogger(SecureLogger logger)
        {
            context.parent = logger;
        }

        /// <summary>
        /// When true, handshake messages are combined into shared handshake records instead of one
        /// record each.
        /// </summary>
        public void SetUseHandshakeLog(bool use)
        {
            this.useHandshakeLog = use;
        }

        /// <summary>
        /// Reports a non-fatal problem to the connection and, when the logger is a ConnectionBase,
        /// to its OnErrorReported. Unlike HandleError, it does not signal the end of the handshake.
        /// </summary>
        private void ReportWarning(int code, string message)
        {
            if (connection != null)
            {
                connection.ye(new ArchiveException(code, message));
            }
            if (context.parent != null)
            {
                ConnectionBase target = (object)context.parent as ConnectionBase;
                if (target != null)
                {
                    target.OnErrorReported(code, message);
                }
            }
        }

        /// <summary>
        /// Turns any failure into a single ArchiveException and informs the connection and the
        /// logger. If the handshake had not reached StateConnected, it also calls
        /// NotifyHandshakeDone with that error, so handshake completion is signalled as failed.
        /// </summary>
        private void HandleError(Exception e)
        {
            ArchiveException error;
            if (e is ArchiveException)
            {
                error = (ArchiveException)e;
            }
            else
            {
                error = new ArchiveException(e);
            }
            if (connection != null)
            {
                connection.ye(error);
            }
            if (context.parent != null)
            {
                ConnectionBase target = (object)context.parent as ConnectionBase;
                if (target != null)
                {
                    target.OnErrorReported(error.E(), ErrorText.l<Exception>(e, 'έ', 930));
                }
            }
            if (state != StateConnected)
            {
                this.NotifyHandshakeDone(error);
            }
        }

        /// <summary>
        /// Messages are dropped when no logger is set.
        /// </summary>
        private void Log(string message)
        {
            if (context.parent != null)
            {
                context.parent.yh(message);
            }
        }

        /// <summary>
        /// Decides whether a checked certificate is accepted. The default is acceptance only when
        /// status equals SslUtil.bbi. With a logger, that default is passed in a one-element array
        /// to context.parent.T, and whatever the array holds afterwards is returned, so the handler
        /// can override it.
        /// </summary>
        private bool ConfirmCertificate(byte[] rawCert, Certificate certificate, uint status, string message)
        {
            if (context.parent != null)
            {
                bool[] accept = new bool[1];
                accept[0] = status == SslUtil.bbi;
                context.parent.T(rawCert, certificate.GetPassword(), certificate.GetIssuer(), message, accept);
                return accept[0];
            }
            return status == SslUtil.bbi;
        }

        /// <summary>
        /// Signals the end of a handshake, with null on success or the error on failure, to a
        /// FirewallTcpClient logger and to the connection.
        /// </summary>
        private void NotifyHandshakeDone(ArchiveException error)
        {
            if (context.parent != null)
            {
                FirewallTcpClient client = (object)context.parent as FirewallTcpClient;
                if (client != null)
                {
                    client.OnSslHandshakeDone(error);
                }
            }
            if (connection != null)
            {
                connection.yM();
            }
        }

        /// <summary>
        /// One wait step for the loops in SendAppData and WriteApplicationData; without a
        /// connection it returns immediately.
        /// </summary>
        private void WaitForHandshake()
        {
            if (connection != null)
            {
                connection.yA();
            }
        }

        /// <summary>
        /// Turns on output batching: until FlushBatch runs, Transmit appends records to this
        /// buffer.
        /// </summary>
        private void BeginBatch()
        {
            outputBuffer = new PacketBuffer(MaxRecordLength);
        }

        /// <summary>
        /// The field is cleared before Transmit, so the batched bytes go to the connection instead
        /// of back into the buffer.
        /// </summary>
        private void FlushBatch()
        {
            PacketBuffer batch = outputBuffer;
            outputBuffer = null;
            this.Transmit(batch);
        }

        private void BeginHandshakeBatch()
        {
            handshakeBatch = new PacketBuffer();
        }

        /// <summary>
        /// Clearing the field first means later SendHandshakeMessage calls send directly until
        /// BeginHandshakeBatch runs again. All collected messages go out as one record of content
        /// type 22 (handshake).
        /// </summary>
        private void FlushHandshakeBatch()
        {
            PacketBuffer batch = handshakeBatch;
            handshakeBatch = null;
            this.SendRecord((byte)22, handshakeState.bbm, batch);
        }

        /// <summary>
        /// Splits the data into records of at most MaxRecordLength bytes; for example, 40000 bytes
        /// go out as 16384, 16384 and 7232. The handshake check runs before each record, so a
        /// renegotiation started midway holds back the remaining chunks. Mode 2 passes a copy of
        /// each chunk to connection.yB, mode 3 passes null, and any other mode skips that call.
        /// </summary>
        private void WriteApplicationData(byte[] data, int offset, int count, int mode)
        {
            int remaining = count;
            while (remaining > 0)
            {
                int length = ItemFilter.SmallerOf(MaxRecordLength, remaining, 'Ʋ', 'Ǭ');
                while (this.IsHandshakeIncomplete())
                {
                    this.WaitForHandshake();
                }
                // Content type 23 marks application data. The version comes from context.source,
                // which is set once the handshake loop above has ended.
                this.SendRecord((byte)23, context.source.bbm, data, offset, length);
                if (mode == 2 && connection != null)
                {
                    connection.yB(CertificateCodec.CopyBytesRange(data, offset, length));
                }
                else if (mode == 3 && connection != null)
                {
                    connection.yB(null);
                }
                offset += length;
                remaining -= length;
            }
        }

        /// <summary>
        /// Overload for a whole PacketBuffer; only the bytes up to GetLength are sent, not the
        /// unused capacity.
        /// </summary>
        private void SendRecord(byte contentType, short version, PacketBuffer message)
        {
            this.SendRecord(contentType, version, message.GetRawBuffer(), 0, message.GetLength());
        }

        /// <summary>
        /// Builds the 5-byte record header (type, version, 2-byte length) followed by the body.
        /// While context.source.d() is true, the record goes to SendEncrypted, which re-reads this
        /// header; before that, the plain record goes to Transmit.
        /// </summary>
        private void SendRecord(byte contentType, short version, byte[] data, int offset, int length)
        {
            PacketBuffer record = this.CreateRecordHeader(contentType, version);
            record.WriteIntAsShort(length);
            record.AppendRange(data, offset, length);
            if (context.source != null && context.source.d())
            {
                this.SendEncrypted(new PacketBuffer(record.ToArray()));
            }
            else
            {
                this.Transmit(record);
            }
        }

        /// <summary>
        /// Writes the 24-bit length into the header, then appends the message to the transcript in
        /// context.reader before sending. Finished and CertificateVerify hash the messages this
        /// side sent as well as those it received. With useHandshakeLog and an open batch the
        /// message waits in handshakeBatch; otherwise it becomes its own handshake record.
        /// </summary>
        private void SendHandshakeMessage(PacketBuffer message)
        {
            this.SetHandshakeLength(message);
            context.reader.AppendBytes(message.GetRawBuffer());
            if (useHandshakeLog && handshakeBatch != null)
            {
                handshakeBatch.AppendBytes(message.GetRawBuffer());
            }
            else
            {
                this.SendRecord((byte)22, handshakeState.bbm, message);
            }
        }

        /// <summary>
        /// Handshake messages start with a 1-byte type and a 24-bit length that
        /// CreateHandshakeHeader wrote as 0. The length excludes those 4 bytes, so a 38-byte
        /// message gets 34 written at offset 1.
        /// </summary>
        private void SetHandshakeLength(PacketBuffer message)
        {
            int length = message.GetLength() - 4;
            message.SetInt24At(1, length);
        }

        /// <summary>
        /// Produces the protected form of a plain record. The body is followed by a MAC computed
        /// with the next write sequence number, padded to whole cipher blocks and encrypted by
        /// context.source.bbr's channel. A new header carrying the ciphertext length replaces the
        /// old one.
        /// </summary>
        private void SendEncrypted(PacketBuffer record)
        {
            byte contentType = record.ReadByte();
            short version = record.ReadInt16();
            int length = record.ReadInt16();
            PacketBuffer payload = new PacketBuffer();
            int blockSize = context.source.bbr.Channel.E();
            byte[] data = record.ReadBytes(length);
            payload.AppendBytes(data);
            long sequence = context.source.bbr.NextSequence();
            this.AppendMac(data, payload, sequence, contentType);
            // The padding bytes plus a final length byte fill the last block. With blockSize 16
            // and 37 bytes of data and MAC, (37+1)%16 is 6, so padding is 10: ten bytes of 10 and
            // a length byte of 10 make 48 bytes. With 31 bytes the formula gives 16, which the
            // check below turns into 0, leaving only the length byte.
            int padding = blockSize - (payload.GetLength() + 1) % blockSize;
            if (padding == blockSize)
            {
                padding = 0;
            }
            for (int i = 0; i < padding; ++i)
            {
                payload.WriteByteValue(padding);
            }
            payload.WriteByteValue(padding);
            byte[] encrypted = context.source.bbr.Channel.p(payload.ToArray());
            PacketBuffer output = this.CreateRecordHeader(contentType, version);
            output.WriteIntAsShort(encrypted.Length);
            output.AppendBytes(encrypted);
            this.Transmit(output);
        }

        /// <summary>
        /// Every outgoing record ends here. It is written to the connection at once, or appended to
        /// outputBuffer while a batch is open. Without a connection and without a batch, the bytes
        /// are dropped.
        /// </summary>
        private void Transmit(PacketBuffer record)
        {
            byte[] data = record.GetRawBuffer();
            int length = record.GetLength();
            if (outputBuffer == null)
            {
                if (connection != null)
                {
                    connection.x(data, 0, length, 1, length);
                }
            }
            else
            {
                outputBuffer.AppendRange(data, 0, length);
            }
        }

        /// <summary>
        /// Writes the first 3 of the 5 header bytes; callers append the 2-byte length themselves.
        /// </summary>
        private PacketBuffer CreateRecordHeader(byte contentType, short version)
        {
            PacketBuffer record = new PacketBuffer();
            record.WriteByte(contentType);
            record.WriteShort(version);
            return record;
        }

        /// <summary>
        /// The 24-bit length is written as 0 and filled in by SetHandshakeLength once the body is
        /// complete.
        /// </summary>
        private PacketBuffer CreateHandshakeHeader(byte messageType)
        {
            PacketBuffer message = new PacketBuffer();
            message.WriteByte(messageType);
            message.WriteInt24(0);
            return message;
        }

        /// <summary>
        /// Handles one whole record cut out by ExtractRecord. After closing, the raw bytes pass
        /// straight to the connection. Otherwise the record is decrypted when context.source.o() is
        /// true, and its header is parsed unless a partial handshake message is waiting. Dispatch
        /// uses the content types 22 handshake, 21 alert, 20 change cipher spec and 23 application
        /// data.
        /// </summary>
        private void ProcessRecord(PacketBuffer record)
        {
            PacketBuffer current = record;
            if (state == StateClosed)
            {
                this.DeliverToConnection(current.GetRawBuffer(), 0, current.GetLength());
                return;
            }
            if (context.source != null && context.source.o())
            {
                current = this.DecryptRecord(current);
            }
            byte contentType = 0;
            int version = (context.source != null) ? context.source.bbm : ((handshakeState != null) ? handshakeState.bbm : this.GetDefaultVersion());
            int length = 0;
            if (partialHandshake != null)
            {
                // ReadBytesFrom(5) skips this record's 5-byte header, so only its body is joined
                // with the saved bytes by SslUtil.L. The result is handled as handshake content.
                byte[] payload = SslUtil.L(partialHandshake, current.ReadBytesFrom(5));
                current = new PacketBuffer(payload);
                contentType = 22;
                length = payload.Length;
                partialHandshake = null;
            }
            else
            {
                contentType = current.ReadByte();
                version = current.ReadInt16();
                length = current.ReadInt16();
            }
            switch (contentType)
            {
                case 22:
                    this.ProcessHandshakeRecord(current, length);
                    break;
                case 21:
                    this.ProcessAlert(current);
                    break;
                case 20:
                    this.ProcessChangeCipherSpec();
                    break;
                case 23:
                    this.DeliverApplicationData(current, length);
                    break;
                default:
                    // A record whose first byte is not a known content type is read as an SSL 2.0
                    // ClientHello, but only while a server waits in StateClientHello. The original
                    // record is passed so its header can be read again from the start.
                    if (state == StateClientHello)
                    {
                        this.ProcessSsl2Record(record);
                    }
                    else
                    {
                        throw new ArchiveException(HandshakeErrorCode, "SSL data packet with unknown Content Type");
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the SSL 2.0 header: a 2-byte length whose top bit is masked off (32767 keeps the
        /// low 15 bits), then a message type, of which only 1 (ClientHello) is accepted. The
        /// transcript restarts with the message bytes after the 2-byte length, so later Finished
        /// hashes cover this hello.
        /// </summary>
        private void ProcessSsl2Record(PacketBuffer record)
        {
            record.ResetPosition();
            int messageLength = record.ReadInt16() & 32767;
            byte messageType = record.ReadByte();
            if (messageType != 1)
            {
                throw new ArchiveException(HandshakeErrorCode, "SSL 2.0 not supported");
            }
            context.reader = new PacketBuffer();
            this.AppendHandshakeHash(messageType, record, 2, messageLength);
            this.ProcessSsl2ClientHello(record);
        }

        /// <summary>
        /// Adds one received handshake message to the transcript. Type 0 (HelloRequest) is never
        /// added.
        /// </summary>
        private void AppendHandshakeHash(byte messageType, PacketBuffer message, int offset, int length)
        {
            if (messageType == 0)
            {
                return;
            }
            context.reader.AppendRange(message.GetRawBuffer(), offset, length);
        }

        /// <summary>
        /// Reverses SendEncrypted. It decrypts the body with context.source.bbq's channel, takes
        /// the padding count from the last byte, and checks the padding bytes when
        /// context.source.n() is true. It then strips MAC and padding and compares the MAC with one
        /// recomputed from the next read sequence number. The result is a plain record whose header
        /// carries the data length.
        /// </summary>
        private PacketBuffer DecryptRecord(PacketBuffer record)
        {
            PacketBuffer output = new PacketBuffer();
            byte contentType = record.ReadByte();
            output.WriteByte(contentType);
            short version = record.ReadInt16();
            output.WriteShort(version);
            int length = record.ReadInt16();
            byte[] encrypted = record.ReadBytes(length);
            byte[] decrypted = context.source.bbq.Channel.J(encrypted);
            int total = decrypted.Length;
            // The last decrypted byte is the padding length. With total 48, padding 10 and a
            // 20-byte MAC, the data is 48 - 1 - 10 - 20 = 17 bytes, and the MAC sits at offsets 17
            // to 36.
            int padding = decrypted[total - 1];
            if (context.source.n())
            {
                for (int i = total - 2; i > total - 1 - padding; --i)
                {
                    if (decrypted[i] != (byte)padding)
                    {
                        // Alert level 2 is fatal and description 20 is bad_record_mac; padding and
                        // MAC failures send the same alert.
                        this.SendAlert(2, 20);
                        throw new ArchiveException(BadMacErrorCode, "Invalid padding found in encrypted packet");
                    }
                }
            }
            int macLength = context.source.bbq.Channel.n();
            int dataLength = total - 1 - padding - macLength;
            long sequence = context.source.bbq.NextSequence();
            byte[] mac = this.ComputeMac(context.source.bbq, decrypted, 0, dataLength, sequence, contentType);
            // Differences are ORed over every MAC byte and tested once after the loop, so the
            // comparison does not stop at the first mismatching byte.
            int macDifference = 0;
            for (int i = 0; i < macLength; ++i)
            {
                macDifference |= decrypted[dataLength + i] ^ mac[i];
            }
            if (macDifference != 0)
            {
                this.SendAlert(2, 20);
                throw new ArchiveException(BadMacErrorCode, "Invalid MAC found in encrypted packet");
            }
            output.WriteIntAsShort(dataLength);
            output.AppendRange(decrypted, 0, dataLength);
            // The output is copied into a buffer of exactly GetLength bytes, so callers see only
            // the header and the data.
            return new PacketBuffer(output.GetRawBuffer(), 0, output.GetLength());
        }

        /// <summary>
        /// Keeps the unconsumed tail from offset onward for the next Write. An empty tail clears
        /// pendingInput so old bytes are not processed again.
        /// </summary>
        private void SavePendingInput(PacketBuffer data, int offset)
        {
            if (data.GetLength() - offset == 0)
            {
                pendingInput = null;
            }
            else
            {
                pendingInput = data.ReadBytesFrom(offset);
            }
        }

        /// <summary>
        /// Returns the next whole record starting at offset, or saves the remainder and returns
        /// null when the record is incomplete. Normal records have a 5-byte header whose bytes 3
        /// and 4 give the body length, so a length of 100 needs 105 bytes. A first byte that
        /// SslUtil.v rejects is an error on a client. A server reads it as an SSL 2.0 message whose
        /// 2-byte header holds a 15-bit length.
        /// </summary>
        private PacketBuffer ExtractRecord(PacketBuffer data, int offset)
        {
            int available = data.GetLength() - offset;
            if (available < 5)
            {
                this.SavePendingInput(data, offset);
                return null;
            }
            byte contentType = data.PeekByte(offset);
            if (SslUtil.v(contentType))
            {
                int length = data.GetShortAt(offset + 3);
                if (available < length + 5)
                {
                    this.SavePendingInput(data, offset);
                    return null;
                }
                return new PacketBuffer(data.GetRawBuffer(), offset, length + 5);
            }
            if (this.isClient)
            {
                throw new ArchiveException(ProtocolErrorCode, "Unrecognized SSL packet data received.");
            }
            int messageSize = data.GetShortAt(0) & 32767;
            if (available < messageSize + 2)
            {
                this.SavePendingInput(data, offset);
                return null;
            }
            return new PacketBuffer(data.GetRawBuffer(), offset, messageSize + 2);
        }

        /// <summary>
        /// Walks the buffer record by record, advancing offset by each record's length. The loop
        /// ends when ExtractRecord returns null, which has already stored any partial tail, so a
        /// record split across two Writes is completed on the next call.
        /// </summary>
        private void ProcessInput(PacketBuffer data)
        {
            int offset = 0;
            bool more = true;
            while (more)
            {
                PacketBuffer record = this.ExtractRecord(data, offset);
                if (record == null || record.GetLength() == 0)
                {
                    more = false;
                }
                else
                {
                    offset += record.GetLength();
                    this.ProcessRecord(record);
                }
            }
        }

        /// <summary>
        /// Hands decrypted application bytes to the connection, which may accept fewer than
        /// offered. Older pending bytes go first. If they still cannot all be taken, the new record
        /// is appended behind them and nothing new is delivered. Otherwise, whatever part of the
        /// new record is refused is kept for ReadPlaintext. Without a connection the record is
        /// dropped.
        /// </summary>
        private void DeliverApplicationData(PacketBuffer record, int length)
        {
            if (connection == null)
            {
                return;
            }
            int delivered = 0;
            int offset = record.GetPosition();
            byte[] buffer = record.GetRawBuffer();
            if (pendingPlaintext != null)
            {
                delivered = this.DeliverToConnection(pendingPlaintext, 0, pendingPlaintext.Length);
                if (delivered < pendingPlaintext.Length)
                {
                    PacketBuffer remaining = new PacketBuffer(pendingPlaintext.Length - delivered + length);
                    remaining.AppendRange(pendingPlaintext, delivered, pendingPlaintext.Length - delivered);
                    remaining.AppendRange(buffer, offset, length);
                    pendingPlaintext = remaining.GetRawBuffer();
                    return;
                }
            }
            delivered = this.DeliverToConnection(buffer, offset, length);
            if (delivered < length)
            {
                pendingPlaintext = CertificateCodec.CopyBytesRange(buffer, offset + delivered, length - delivered);
            }
            else
            {
                pendingPlaintext = null;
            }
        }

        /// <summary>
        /// Returns the count the connection accepted; without a connection, everything counts as
        /// delivered.
        /// </summary>
        private int DeliverToConnection(byte[] data, int offset, int count)
        {
            if (connection != null)
            {
                return connection.x(data, offset, count);
            }
            return count;
        }

        /// <summary>
        /// On a close-notify, offers the held plaintext to the connection before the state turns
        /// closed; the field itself is not cleared here.
        /// </summary>
        private void FlushPendingPlaintext()
        {
            if (connection == null || pendingPlaintext == null)
            {
                return;
            }
            this.DeliverToConnection(pendingPlaintext, 0, pendingPlaintext.Length);
        }

        /// <summary>
        /// Reads the 2-byte alert body. Description 0 (close_notify) flushes held plaintext and
        /// closes without an error. Any other fatal (level 2) alert closes and throws. Remaining
        /// warning alerts are only logged.
        /// </summary>
        private void ProcessAlert(PacketBuffer record)
        {
            byte level = record.ReadByte();
            byte description = record.ReadByte();
            string text = SslUtil.E(description);
            if (description == 0)
            {
                this.FlushPendingPlaintext();
                this.Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
                state = StateClosed;
                return;
            }
            if (level == 2)
            {
                state = StateClosed;
                throw new ArchiveException(BadMacErrorCode, EventDispatcher.JoinPair<string, string>("Received fatal alert: ", text, 153, 221));
            }
            this.Log(EventDispatcher.JoinPair<string, string>("Warning Alert: ", text, 717, 649));
        }

        /// <summary>
        /// Switches the read side to the newly negotiated keys. The channel that DecryptRecord uses
        /// is taken from handshakeState and reset, so the next incoming record is decrypted with
        /// the new keys. context.source must already be set, which SendChangeCipherSpec,
        /// RespondToClientHello or the resume path of ProcessServerHello ensure.
        /// </summary>
        private void ProcessChangeCipherSpec()
        {
            context.source.bbq = handshakeState.bbq;
            context.source.bbq.Reset();
            this.Log("ChangeCipherSpec message received. Switching read context");
            context.source.i(handshakeState);
        }

        /// <summary>
        /// A handshake record can hold several messages, each with a 4-byte header, or only the
        /// start of one. With a 60-byte body holding messages of 26 and 34 bytes, the first is
        /// copied out and processed, leaving 34, and the second matches the rest and is processed
        /// in place. A message longer than what remains is saved in partialHandshake.
        /// </summary>
        private void ProcessHandshakeRecord(PacketBuffer record, int length)
        {
            while (length > 0)
            {
                int position = record.GetPosition();
                int messageLength = record.GetInt24At(position + 1) + 4;
                if (messageLength == length)
                {
                    this.ProcessHandshakeMessage(record);
                    partialHandshake = null;
                    length -= messageLength;
                }
                else if (messageLength < length)
                {
                    PacketBuffer message = new PacketBuffer(record.ReadBytes(messageLength));
                    this.ProcessHandshakeMessage(message);
                    partialHandshake = null;
                    length -= messageLength;
                }
                else
                {
                    partialHandshake = record.ReadBytesFrom(position);
                    length = 0;
                }
            }
        }

        /// <summary>
        /// Dispatches on the handshake type byte and keeps the transcript in step. ClientHello
        /// starts a new transcript. Most messages are hashed before they are handled, but
        /// CertificateVerify and Finished are hashed after, because their checks cover only the
        /// messages before them.
        /// </summary>
        private void ProcessHandshakeMessage(PacketBuffer message)
        {
            int position = message.GetPosition();
            byte messageType = message.ReadByte();
            int length = message.ReadInt24();
            int total = length + 4;
            switch (messageType)
            {
                case 1:
                    context.reader = new PacketBuffer();
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessClientHello(message, length);
                    break;
                case 2:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessServerHello(message, length);
                    break;
                case 11:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessCertificate(message, length);
                    break;
                case 12:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessServerKeyExchange(message, length);
                    break;
                case 13:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessCertificateRequest(message, length);
                    break;
                case 15:
                    this.ProcessCertificateVerify(message, length);
                    this.AppendHandshakeHash(messageType, message, position, total);
                    break;
                case 14:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessServerHelloDone(length);
                    break;
                case 16:
                    this.AppendHandshakeHash(messageType, message, position, total);
                    this.ProcessClientKeyExchange(message, length);
                    // Keys are derived as soon as the master secret exists, before the client's
                    // ChangeCipherSpec arrives and needs them.
                    this.DeriveKeys(handshakeState);
                    break;
                case 20:
                    this.ProcessFinished(message, length);
                    this.AppendHandshakeHash(messageType, message, position, total);
                    // The side that receives the first Finished answers with its own
                    // ChangeCipherSpec and Finished: the server in a full handshake, the client
                    // when resuming. In each case the other side has already sent its pair.
                    if ((isClient && sessionResumed) || (!isClient && !sessionResumed))
                    {
                        // With useHandshakeLog, the ChangeCipherSpec and Finished records go out
                        // together in one write.
                        if (useHandshakeLog)
                        {
                            this.BeginBatch();
                        }
                        this.SendChangeCipherSpec();
                        this.SendFinished(handshakeState);
                        if (useHandshakeLog)
                        {
                            this.FlushBatch();
                        }
                    }
                    this.CompleteHandshake();
                    break;
                case 0:
                    this.ProcessHelloRequest(message, length);
                    break;
                default:
                    this.Log(RandomAccessFile.ConcatStrings<object, object>("Unexpected Handshake message: ", (object)messageType, 'ǧ', 457));
                    break;
            }
        }

        /// <summary>
        /// Renegotiation starts only from StateConnected; a HelloRequest in any other state is only
        /// logged.
        /// </summary>
        private void ProcessHelloRequest(PacketBuffer message, int length)
        {
            this.Log("HelloRequest message received; server wants to renegotiate connection");
            if (state == StateConnected)
            {
                this.SendClientHello();
            }
        }

        /// <summary>
        /// Server handling of a ClientHello. It creates session state, negotiates the version,
        /// reads the 32-byte client random, looks up the session id in the cache, picks a cipher
        /// suite and requires the null compression method (0). A suite or compression mismatch
        /// sends a fatal handshake_failure alert (40) and throws. On success the channels are set
        /// from the chosen suite, and RespondToClientHello answers, resuming when the cache had the
        /// id.
        /// </summary>
        private void ProcessClientHello(PacketBuffer message, int length)
        {
            this.Log("ClientHello message received");
            // A ClientHello is accepted while the server is waiting for one, or on an established
            // connection as a renegotiation; in any other state UnexpectedMessage throws.
            if (state != StateConnected && state != StateClientHello)
            {
                this.UnexpectedMessage("ClientHello");
            }
            handshakeState = this.CreateSessionState();
            // The offered version is saved before NegotiateVersion may lower it.
            // ReadRsaClientKeyExchange compares the first two bytes of the pre-master secret with
            // that saved value.
            short version = message.ReadInt16();
            handshakeState.D = version;
            version = this.NegotiateVersion(version);
            handshakeState.bbm = version;
            handshakeState.bbo = message.ReadBytes(32);
            // A length byte precedes the id. When FindCachedSession finds nothing, a new id from
            // GenerateSessionId replaces it.
            byte[] sessionId = message.ReadBytes(message.ReadByte());
            CacheEntry cached = this.FindCachedSession(sessionId);
            if (cached == null)
            {
                sessionId = this.GenerateSessionId();
            }
            // The suite list length is in bytes and each suite id takes 2, so a length of 8 means
            // 4 suites.
            int count = message.ReadInt16() / 2;
            int[] suites = new int[count];
            for (int i = 0; i < count; ++i)
            {
                suites[i] = message.ReadInt16();
            }
            CipherSuite suite = CipherSuite.D(suites, localCertificate, cipherList, requireClientCertificate);
            if (suite == null)
            {
                this.SendAlert(2, 40);
                throw new ArchiveException(HandshakeErrorCode, "Could not agree on a cipher suite");
            }
            this.Log(RandomAccessFile.ConcatStrings<object, object>("Choosing Cipher Suite ", suite, 'Ă', 300));
            byte[] methods = message.ReadBytes(message.ReadByte());
            // compression stays -1 unless method 0 is offered, so a list without the null method
            // is rejected below.
            int compression = -1;
            for (int i = 0; i < methods.Length; ++i)
            {
                if (methods[i] == 0)
                {
                    compression = methods[i];
                    break;
                }
            }
            if (compression != 0)
            {
                this.SendAlert(2, 40);
                throw new ArchiveException(HandshakeErrorCode, "Could not agree on a compression method");
            }
            handshakeState.I = sessionId;
            handshakeState.bbq.AssignChannel(suite);
            handshakeState.bbq.SetPendingCount(compression);
            handshakeState.bbr.AssignChannel(suite.ha());
            handshakeState.bbr.SetPendingCount(compression);
            this.RespondToClientHello(cached);
        }

        /// <summary>
        /// Reads an SSL 2.0 format ClientHello that asks for version 768 or later. Cipher specs
        /// take 3 bytes each. The offered session id is skipped and a new one is always issued, so
        /// this path never resumes a session.
        /// </summary>
        private void ProcessSsl2ClientHello(PacketBuffer message)
        {
            this.Log("ClientHello (SSL2) message received");
            short version = message.ReadInt16();
            if (version < 768)
            {
                throw new ArchiveException(HandshakeErrorCode, "SSL2 not supported");
            }
            handshakeState = this.CreateSessionState();
            handshakeState.D = version;
            version = this.NegotiateVersion(version);
            handshakeState.bbm = version;
            int suiteCount = message.ReadInt16() / 3;
            int sessionIdLength = message.ReadInt16();
            int challengeLength = message.ReadInt16();
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; ++i)
            {
                suites[i] = message.ReadInt24();
            }
            CipherSuite suite = CipherSuite.D(suites, localCertificate, cipherList, requireClientCertificate);
            if (suite == null)
            {
                this.SendAlert(2, 40);
                throw new ArchiveException(HandshakeErrorCode, "Could not agree on a cipher suite");
            }
            this.Log(RandomAccessFile.ConcatStrings<object, object>("Choosing Cipher Suite ", suite, 'ƛ', 437));
            message.ReadBytes(sessionIdLength);
            byte[] sessionId = this.GenerateSessionId();
            byte[] challenge = message.ReadBytes(challengeLength);
            // The challenge becomes the 32-byte client random. Fewer than 16 bytes is an error. 16
            // to 31 bytes are right-aligned after leading zeros, so a 20-byte challenge lands at
            // offsets 12 to 31. More than 32 bytes keep only the last 32.
            if (challengeLength < 16)
            {
                throw new ArchiveException(HandshakeErrorCode, "SSL2 ClientHello challenge too short");
            }
            if (challengeLength >= 16 && challengeLength < 32)
            {
                byte[] padded = new byte[32];
                ArrayCopier.w(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
                challenge = padded;
            }
            else if (challengeLength > 32)
            {
                byte[] trimmed = new byte[32];
                ArrayCopier.w(challenge, challenge.Length - trimmed.Length, trimmed, 0, trimmed.Length);
                challenge = trimmed;
            }
            handshakeState.I = sessionId;
            handshakeState.bbo = challenge;
            handshakeState.bbq.AssignChannel(suite);
            handshakeState.bbr.AssignChannel(suite);
            handshakeState.bbq.SetPendingCount(0);
            handshakeState.bbr.SetPendingCount(0);
            this.RespondToClientHello(null);
        }

        /// <summary>
        /// Sends the server's reply after a ClientHello. With a cached session, the cached master
        /// secret is reused, keys are derived, and ChangeCipherSpec and Finished follow the
        /// ServerHello at once. Otherwise the certificate, key exchange, optional certificate
        /// request and ServerHelloDone are sent, and the client's flight is awaited.
        /// </summary>
        private void RespondToClientHello(CacheEntry cached)
        {
            if (useHandshakeLog)
            {
                this.BeginHandshakeBatch();
            }
            try
            {
                this.SendServerHello(handshakeState);
                // The state is set before the messages below, because SendCertificateRequest later
                // moves it to StateCertificate.
                state = StateFinished;
                // context.source gets a new session object so the client's ChangeCipherSpec has
                // somewhere to install read keys.
                if (context.source == null)
                {
                    context.source = this.CreateSessionState();
                }
                if (cached != null)
                {
                    handshakeState.bbn = cached.GetMetaData();
                    sessionResumed = true;
                    this.DeriveKeys(handshakeState);
                    // ChangeCipherSpec is its own record type. The handshake batch holding the
                    // ServerHello is therefore sent first, and a new batch is opened for the
                    // Finished message.
                    if (useHandshakeLog)
                    {
                        this.FlushHandshakeBatch();
                        this.BeginHandshakeBatch();
                    }
                    this.SendChangeCipherSpec();
                    this.SendFinished(handshakeState);
                }
                else
                {
                    // Without a handshake batch, the records are collected in outputBuffer
                    // instead, and the finally below sends them in one write even if a step
                    // throws.
                    if (handshakeBatch == null)
                    {
                        this.BeginBatch();
                    }
                    try
                    {
                        if (localCertificate != null && !handshakeState.bbq.Channel.hg())
                        {
                            this.SendCertificate();
                        }
                        this.SendServerKeyExchange();
                        if (requireClientCertificate && !handshakeState.bbq.Channel.hg())
                        {
                            this.SendCertificateRequest();
                        }
                        this.SendServerHelloDone();
                    }
                    finally
                    {
                        if (handshakeBatch == null)
                        {
                            this.FlushBatch();
                        }
                    }
                }
            }
            finally
            {
                // Sends whatever handshake messages were collected, on both the resumed and the
                // full path.
                if (useHandshakeLog)
                {
                    this.FlushHandshakeBatch();
                }
            }
        }

        /// <summary>
        /// Client handling of a ServerHello. It reads version, server random, session id, chosen
        /// suite and compression, skips any extensions and moves to StateHelloSent. If the server
        /// echoes the session id from context.node, the handshake resumes: keys are derived from
        /// the saved master secret and the state jumps to StateFinished to await the server's
        /// Finished.
        /// </summary>
        private void ProcessServerHello(PacketBuffer message, int length)
        {
            this.Log("ServerHello message received");
            if (state != StateStart)
            {
                this.UnexpectedMessage("ServerHello");
            }
            short version = message.ReadInt16();
            // length counts down over the fixed fields; anything left after them is the extensions
            // block, which is read and discarded.
            length -= 2;
            handshakeState.j = message.ReadBytes(32);
            length -= 32;
            byte[] sessionId = message.ReadBytes(message.ReadByte());
            length -= sessionId.Length + 1;
            int suite = message.ReadInt16();
            byte compression = message.ReadByte();
            length -= 3;
            handshakeState.bbm = version;
            handshakeState.I = sessionId;
            handshakeState.bbq.SelectChannel(suite);
            handshakeState.bbq.SetPendingCount((int)compression);
            handshakeState.bbr.SelectChannel(suite);
            handshakeState.bbr.SetPendingCount((int)compression);
            if (length > 0)
            {
                int extensionsLength = message.ReadInt16();
                if (extensionsLength > 0)
                {
                    message.ReadBytes(extensionsLength);
                }
            }
            this.Log(SystemHelpers.ConcatValues<object, object, object>("Selected ", handshakeState.bbq.Channel, " cipher suite", 652, 747));
            state = StateHelloSent;
            sessionResumed = false;
            if (context.node != null && sessionId.Length > 0)
            {
                if (context.node.ContentEquals(sessionId))
                {
                    state = StateFinished;
                    this.DeriveKeys(handshakeState);
                    if (context.source == null)
                    {
                        // On a first connection the new session becomes the current one. When a
                        // session already exists, context.source.i(handshakeState) is called
                        // instead.
                        context.source = handshakeState;
                    }
                    else
                    {
                        context.source.i(handshakeState);
                    }
                    sessionResumed = true;
                    this.Log("Resuming previous SSL session.");
                }
            }
        }

        /// <summary>
        /// Reads the peer's certificate list and keeps only the first non-empty entry, which
        /// VerifyPeerCertificate then checks. A client expects this message in StateHelloSent. A
        /// server accepts it only after sending a CertificateRequest (StateCertificate) and then
        /// moves to StateCertificateVerify.
        /// </summary>
        private void ProcessCertificate(PacketBuffer message, int length)
        {
            this.Log("Certificate message received");
            if ((isClient && state != StateHelloSent) || (!isClient && state != StateCertificate))
            {
                this.UnexpectedMessage("Certificate");
            }
            // total is the 24-bit byte length of the whole list; each entry carries its own 24-bit
            // length.
            int total = message.ReadInt24();
            int read = 0;
            while (read < total)
            {
                int certLength = message.ReadInt24();
                read += 3;
                if (certLength > 0)
                {
                    byte[] cert = message.ReadBytes(certLength);
                    read += certLength;
                    handshakeState.bbp = new Certificate(cert);
                    break;
                }
            }
            // An empty list from a client is an error only when client certificates are required.
            if (handshakeState.bbp == null && !isClient && requireClientCertificate)
            {
                throw new ArchiveException(ProtocolErrorCode, "Client did not send any certificates and SSLAuthenticateClients is true");
            }
            this.VerifyPeerCertificate(handshakeState.bbp);
            if (!isClient)
            {
                state = StateCertificateVerify;
            }
        }

        /// <summary>
        /// Checks the client's signature over the transcript up to but not including this message,
        /// since ProcessHandshakeMessage appends it only afterwards. The hash comes from
        /// ComputeSsl3Hash with the master secret when handshakeState.H() is true, and otherwise
        /// from the algorithm KeyUtility.K returns for "MD5SHA1". A bad signature throws; a good
        /// one moves to StateFinished.
        /// </summary>
        private void ProcessCertificateVerify(PacketBuffer message, int length)
        {
            this.Log("CertificateVerify message received");
            if (state != StateCertificateVerify)
            {
                this.UnexpectedMessage("CertificateVerify");
            }
            byte[] signature = message.ReadBytes(message.ReadInt16());
            byte[] messages = this.GetHandshakeMessages();
            byte[] hash = null;
            if (handshakeState.H())
            {
                hash = this.ComputeSsl3Hash(null, handshakeState.bbn, messages);
            }
            else
            {
                hash = HashComputer.ComputeDigest<HashAlgorithm>(EltaFen.KeyUtility.K("MD5SHA1"), messages, 'Ǐ', 486);
            }
            if (!handshakeState.V(hash, signature))
            {
                this.Log("Could not validate client certificate verify message");
                throw new ArchiveException(ProtocolErrorCode, "Could not verify certificate verify signature");
            }
            state = StateFinished;
        }

        /// <summary>
        /// Client handling of a ServerKeyExchange. The suite's Q() value picks the parser: 1 and 2
        /// read RSA parameters, any other value reads Diffie-Hellman parameters.
        /// </summary>
        private void ProcessServerKeyExchange(PacketBuffer message, int length)
        {
            this.Log("ServerKeyExchange message received");
            if (state != StateHelloSent)
            {
                this.UnexpectedMessage("ServerKeyExchange");
            }
            switch (handshakeState.bbq.Channel.Q())
            {
                case 1:
                case 2:
                    this.ReadRsaServerParams(message, length);
                    break;
                default:
                    this.ReadDhServerParams(message, length);
                    break;
            }
        }

        /// <summary>
        /// Reads and discards the requested certificate types and names. Only the fact of the
        /// request is kept, which makes ProcessServerHelloDone send a Certificate and a
        /// CertificateVerify.
        /// </summary>
        private void ProcessCertificateRequest(PacketBuffer message, int length)
        {
            this.Log("CertificateRequest message received");
            if (state != StateHelloSent)
            {
                this.UnexpectedMessage("CertificateRequest");
            }
            int count = message.ReadByte();
            int[] types = new int[count];
            for (int i = 0; i < count; ++i)
            {
                types[i] = message.ReadByte();
            }
            int namesLength = message.ReadInt16();
            message.ReadBytes(namesLength);
            handshakeState.Q = true;
        }

        /// <summary>
        /// Reads three values, each with a 2-byte length, into a new DhKeyExchange and copies the
        /// raw bytes between start and end, which are what the server signed. The signature that
        /// follows is checked unless the suite's hg() is true.
        /// </summary>
        private void ReadDhServerParams(PacketBuffer message, int length)
        {
            DhKeyExchange exchange = DhKeyExchange.X();
            int start = message.GetPosition();
            exchange.n(message.ReadBytes(message.ReadInt16()));
            exchange.H(message.ReadBytes(message.ReadInt16()));
            exchange.o(message.ReadBytes(message.ReadInt16()));
            int end = message.GetPosition();
            byte[] signed = message.GetBytesAt(start, end - start);
            if (!handshakeState.bbq.Channel.hg())
            {
                this.VerifyKeyExchangeSignature(signed, message);
            }
            handshakeState.g = exchange;
        }

        /// <summary>
        /// Reads the RSA modulus and exponent, each with a 2-byte length, and verifies the server's
        /// signature over exactly those bytes before passing them to handshakeState.o.
        /// </summary>
        private void ReadRsaServerParams(PacketBuffer message, int length)
        {
            RSAParameters parameters = default(RSAParameters);
            int start = message.GetPosition();
            parameters.Modulus = message.ReadBytes(message.ReadInt16());
            parameters.Exponent = message.ReadBytes(message.ReadInt16());
            int end = message.GetPosition();
            byte[] signed = message.GetBytesAt(start, end - start);
            this.VerifyKeyExchangeSignature(signed, message);
            handshakeState.o(parameters);
        }

        /// <summary>
        /// Client response to ServerHelloDone, sent as one batched write. A Certificate and a
        /// CertificateVerify go out only when the server asked for a certificate; then come
        /// ClientKeyExchange, ChangeCipherSpec and Finished. The state moves to StateFinished first
        /// so the server's Finished is accepted.
        /// </summary>
        private void ProcessServerHelloDone(int length)
        {
            this.Log("ServerHelloDone message received");
            state = StateFinished;
            this.BeginBatch();
            try
            {
                if (handshakeState.Q)
                {
                    this.SendCertificate();
                }
                this.SendClientKeyExchange();
                if (handshakeState.Q)
                {
                    this.SendCertificateVerify();
                }
                this.SendChangeCipherSpec();
                this.SendFinished(handshakeState);
            }
            finally
            {
                this.FlushBatch();
            }
        }

        /// <summary>
        /// Recomputes the expected Finished value from the transcript so far (this message is
        /// appended only afterwards), using the bytes from context.source.u(false), and compares it
        /// byte by byte. A mismatch sends a fatal alert and throws.
        /// </summary>
        private void ProcessFinished(PacketBuffer message, int length)
        {
            if (state != StateFinished)
            {
                this.UnexpectedMessage("Finished");
            }
            byte[] received = message.ReadBytes(length);
            byte[] label = context.source.u(false);
            byte[] expected = this.ComputeFinishedHash(context.source, label);
            for (int i = 0; i < expected.Length; ++i)
            {
                if (expected[i] != received[i])
                {
                    this.SendAlert(2, 40);
                    throw new ArchiveException(BadMacErrorCode, "Could not verify the Finished message received");
                }
            }
            this.Log("Finished message received and verified successfully");
        }

        /// <summary>
        /// Accepted in StateFinished, or in StateCertificateVerify when a client certificate came
        /// first. The suite's Q() value then picks the RSA or Diffie-Hellman reader.
        /// </summary>
        private void ProcessClientKeyExchange(PacketBuffer message, int length)
        {
            if (state != StateFinished && state != StateCertificateVerify)
            {
                this.UnexpectedMessage("ClientKeyExchange");
            }
            switch (handshakeState.bbq.Channel.Q())
            {
                case 1:
                case 2:
                    this.ReadRsaClientKeyExchange(message, length);
                    break;
                default:
                    this.ReadDhClientKeyExchange(message, length);
                    break;
            }
        }

        /// <summary>
        /// Decrypts the RSA-encrypted pre-master secret. When handshakeState.n() is true the
        /// ciphertext has a 2-byte length prefix; otherwise the whole message body is the
        /// ciphertext.
        /// </summary>
        private void ReadRsaClientKeyExchange(PacketBuffer message, int length)
        {
            this.Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");
            int size = length;
            if (handshakeState.n())
            {
                size = message.ReadInt16();
            }
            byte[] encrypted = message.ReadBytes(size);
            byte[] secret = handshakeState.a(encrypted);
            // The first two secret bytes must equal the version the client first offered, e.g.
            // 0x03 0x01 for an offer of 769. If they do not, a 48-byte value from KeyUtility.m is
            // used instead and the handshake continues, so the two sides hold different master
            // secrets and their Finished values will not match.
            short major = (byte)(handshakeState.D >> 8);
            short minor = (byte)(handshakeState.D & 255);
            if (!(secret[0] == major && secret[1] == minor))
            {
                secret = EltaFen.KeyUtility.m(48);
                this.Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
            }
            this.GenerateMasterSecret(secret);
            // Only the master secret is needed from here on, so the pre-master secret is wiped.
            this.ClearBytes(secret);
        }

        /// <summary>
        /// Reads the client's Diffie-Hellman public value into the exchange saved when the server
        /// sent its parameters, then computes the shared secret. An empty value is refused with one
        /// error when no client certificate arrived and with another otherwise.
        /// </summary>
        private void ReadDhClientKeyExchange(PacketBuffer message, int length)
        {
            this.Log("ClientKeyExchange with client's diffie-hellman public key received");
            byte[] publicKey = message.ReadBytes(message.ReadInt16());
            if (publicKey.Length != 0)
            {
                handshakeState.g.o(publicKey);
            }
            else
            {
                if (handshakeState.bbp == null)
                {
                    throw new ArchiveException(ProtocolErrorCode, "Client has no certificate and didn't provide DH keys");
                }
                throw new ArchiveException(HandshakeErrorCode, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
            }
            byte[] secret = handshakeState.g.v();
            this.GenerateMasterSecret(SslSessionState.L(secret));
            this.ClearBytes(secret);
        }

        /// <summary>
        /// Logs the negotiated protocol, cipher, hash and key exchange, and drops the transcript.
        /// It then moves to StateConnected, which ends the IsHandshakeIncomplete loops in
        /// SendAppData, and signals success through NotifyHandshakeDone.
        /// </summary>
        private void CompleteHandshake()
        {
            string text = "Negotiated SSL parameters:";
            text = AttributeEncoder.JoinText<string, string, string>(text, " Protocol: ", context.source.H() ? "SSL3" : "TLS1", 'ǚ', 396);
            CipherSuite suite = context.source.bbq.Channel;
            object[] parts = new object[5];
            parts[0] = text;
            parts[1] = " Cipher: ";
            parts[2] = suite.X();
            parts[3] = " Cipher strength: ";
            parts[4] = suite.d() * 8;
            text = SoapResponseWriter.ConcatArgs(parts, '0', 97);
            text = AttributeEncoder.JoinText<string, string, string>(text, " Hash: ", suite.hX(), 'Ŧ', 304);
            text = AttributeEncoder.JoinText<string, string, string>(text, " Hash Strength: ", CertificateCodec.LongToTextBytes((long)suite.n(), 4), '+', 125);
            text = AttributeEncoder.JoinText<string, string, string>(text, " Key exchange: ", suite.L(), 'Ϡ', 950);
            text = SystemHelpers.ConcatValues<object, object, object>(text, " Key exchange strength: ", (object)context.source.c(), 70, 33);
            this.Log(text);
            context.reader = null;
            state = StateConnected;
            this.NotifyHandshakeDone(null);
        }

        /// <summary>
        /// Sends a fatal unexpected_message alert (level 2, description 10) before throwing, so
        /// every out-of-order message ends the handshake.
        /// </summary>
        private void UnexpectedMessage(string messageName)
        {
            this.SendAlert(2, 10);
            this.Log(AttributeEncoder.JoinText<string, string, string>("Unexpected ", messageName, " message received from peer. Aborting.", 'Ĉ', 350));
            throw new ArchiveException(ProtocolErrorCode, messageName);
        }

        /// <summary>
        /// Starts a client handshake and is also used for renegotiation. It resets the state and
        /// transcript, builds new session state, and sends the version, client random, any session
        /// id CreateSessionState took for resumption, the cipher list, one compression method and
        /// any extensions. The state stays at StateStart until a ServerHello arrives.
        /// </summary>
        private void SendClientHello()
        {
            state = StateStart;
            partialHandshake = null;
            context.reader = new PacketBuffer();
            handshakeState = this.CreateSessionState();
            PacketBuffer message = this.CreateHandshakeHeader((byte)1);
            handshakeState.D = this.GetDefaultVersion();
            message.WriteShort(handshakeState.D);
            message.AppendBytes(handshakeState.bbo);
            if (handshakeState.I != null)
            {
                message.WriteByteValue(handshakeState.I.Length);
                message.AppendBytes(handshakeState.I);
            }
            else
            {
                message.WriteByteValue(0);
            }
            int[] suites = CipherSuite.X(cipherList);
            // The suite list length is in bytes at 2 per suite id, so 5 suites are announced as
            // 10.
            message.WriteIntAsShort(suites.Length * 2);
            for (int i = 0; i < suites.Length; ++i)
            {
                message.WriteIntAsShort(suites[i]);
            }
            // A count of 1 followed by method 0, the null compression method.
            message.WriteByteValue(1);
            message.WriteByteValue(0);
            PacketBuffer extensions = this.BuildExtensions();
            // The extensions block and its 2-byte length are left out entirely when
            // BuildExtensions produced nothing.
            if (extensions.GetLength() > 0)
            {
                message.WriteIntAsShort(extensions.GetLength());
                message.AppendBytes(extensions.ToArray());
            }
            this.SendHandshakeMessage(message);
            this.Log("ClientHello message sent");
        }

        /// <summary>
        /// Adds a server name extension (type 0) only when IsHostName treats context.name as a host
        /// name rather than an IP address. For an 11-byte name, the lengths written are 16 for the
        /// extension, 14 for the name list and 11 for the name, after a name type of 0.
        /// </summary>
        private PacketBuffer BuildExtensions()
        {
            PacketBuffer extensions = new PacketBuffer();
            if (IsHostName(context.name))
            {
                byte[] host = CertificateCodec.EncodeAsciiBytes(context.name);
                extensions.WriteIntAsShort(0);
                extensions.WriteIntAsShort(host.Length + 1 + 2 + 2);
                extensions.WriteIntAsShort(host.Length + 1 + 2);
                extensions.WriteByteValue(0);
                extensions.WriteIntAsShort(host.Length);
                extensions.AppendBytes(host);
            }
            return extensions;
        }

        /// <summary>
        /// Writes the ServerHello fields in order: version, the random in session.j that
        /// CreateSessionState filled on a server, the session id with its length byte, the 2-byte
        /// value from the suite's hw(), and one byte from GetPendingCount.
        /// </summary>
        private void SendServerHello(SslSessionState session)
        {
            PacketBuffer message = this.CreateHandshakeHeader((byte)2);
            message.WriteShort(session.bbm);
            message.AppendBytes(session.j);
            message.WriteByteValue(session.I.Length);
            message.AppendBytes(session.I);
            message.WriteIntAsShort(session.bbq.Channel.hw());
            message.WriteByteValue(session.bbq.GetPendingCount());
            this.SendHandshakeMessage(message);
            this.Log("ServerHello message sent");
        }

        private void SendServerHelloDone()
        {
            PacketBuffer message = this.CreateHandshakeHeader((byte)14);
            this.SendHandshakeMessage(message);
            this.Log("ServerHelloDone message sent");
        }

        /// <summary>
        /// Asks the client for a certificate, listing certificate types 1 and 2 and the DER names
        /// from BuildRootNameList, each with a 2-byte length. The list length is written as 0 first
        /// and filled in once the names are counted. The state moves to StateCertificate so
        /// ProcessCertificate accepts the reply.
        /// </summary>
        private void SendCertificateRequest()
        {
            PacketBuffer message = this.CreateHandshakeHeader((byte)13);
            message.WriteByteValue(2);
            message.WriteByteValue(1);
            message.WriteByteValue(2);
            X509NameEncoder encoder = new X509NameEncoder();
            ObjectList names = encoder.BuildRootNameList();
            int lengthPosition = message.GetPosition();
            message.WriteIntAsShort(0);
            int namesLength = 0;
            for (int i = 0; i < names.t(); ++i)
            {
                byte[] name = (byte[])names.G(i);
                message.WriteIntAsShort(name.Length);
                message.AppendBytes(name);
                namesLength += name.Length + 2;
            }
            message.SetShortAt(lengthPosition, namesLength);
            this.SendHandshakeMessage(message);
            state = StateCertificate;
            this.Log("CertificateRequest message sent");
        }

        /// <summary>
        /// Sends the one-byte ChangeCipherSpec record before switching, so the record itself still
        /// goes out under the previous keys. It then saves the session for resumption: a client in
        /// context.node tagged with the server name, a server in the cache. Finally the outgoing
        /// channel from handshakeState is installed in context.source and reset, so later records
        /// use the new keys.
        /// </summary>
        private void SendChangeCipherSpec()
        {
            PacketBuffer message = new PacketBuffer();
            message.WriteByteValue(1);
            this.SendRecord((byte)20, handshakeState.bbm, message);
            if (isClient)
            {
                context.node = handshakeState.G();
                context.node.SetTag(context.name);
            }
            else
            {
                this.CacheSession(handshakeState.G());
            }
            // A client that already has a session keeps that object and only takes the new
            // outgoing channel; otherwise handshakeState becomes the current session.
            if (!(isClient && context.source != null))
            {
                context.source = handshakeState;
            }
            context.source.bbr = handshakeState.bbr;
            context.source.bbr.Reset();
            this.Log("ChangeCipherSpec message sent. Switching write context");
        }

        /// <summary>
        /// Sends this side's Finished, computed from the transcript with session.u(true). Because
        /// SendHandshakeMessage adds it to the transcript, the peer's Finished covers it.
        /// </summary>
        private void SendFinished(SslSessionState session)
        {
            byte[] label = session.u(true);
            PacketBuffer message = this.CreateHandshakeHeader((byte)20);
            message.AppendBytes(this.ComputeFinishedHash(session, label));
            this.SendHandshakeMessage(message);
            this.Log("Finished message sent");
        }

        /// <summary>
        /// Sends a 2-byte alert record (level, description), where level 1 is warning and 2 is
        /// fatal. The version comes from handshakeState during a handshake and otherwise from
        /// context.source. SendRecord encrypts the alert whenever context.source.d() is true.
        /// </summary>
        private void SendAlert(int level, int description)
        {
            PacketBuffer message = new PacketBuffer(2);
            message.WriteByteValue(level);
            message.WriteByteValue(description);
            short version = handshakeState != null ? handshakeState.bbm : context.source.bbm;
            this.SendRecord((byte)21, version, message);
        }

        /// <summary>
        /// Returns the transcript so far. context.reader must be non-null, which holds from the
        /// hello until CompleteHandshake.
        /// </summary>
        private byte[] GetHandshakeMessages()
        {
            return context.reader.ToArray();
        }

        /// <summary>
        /// Sends this side's certificate chain, each entry with a 24-bit length inside a list with
        /// a 24-bit total. Without a local certificate an empty list is sent, which is what a
        /// client does when asked for a certificate it lacks. If the chain cannot be built, a
        /// warning is reported and the certificate is sent alone. Null or empty encodings are
        /// skipped.
        /// </summary>
        private void SendCertificate()
        {
            PacketBuffer message = this.CreateHandshakeHeader((byte)11);
            if (localCertificate == null)
            {
                message.WriteInt24(0);
            }
            else
            {
                PacketBuffer certificates = new PacketBuffer();
                Certificate[] chain = null;
                try
                {
                    chain = localCertificate.GetChain();
                }
                catch (ArchiveException)
                {
                    this.ReportWarning(CertChainErrorCode, "Could not get certificate chain for our certificate");
                    chain = new Certificate[1];
                    chain[0] = localCertificate;
                }
                for (int i = 0; i < chain.Length; ++i)
                {
                    // The root of a longer chain is not sent.
                    if (i == chain.Length - 1 && i > 0)
                    {
                        break;
                    }
                    byte[] cert = chain[i].GetRawCertificate();
                    if (cert != null && cert.Length > 0)
                    {
                        certificates.WriteInt24(cert.Length);
                        certificates.AppendBytes(cert);
                    }
                }
                message.WriteInt24(certificates.GetLength());
                message.AppendRange(certificates.GetRawBuffer(), 0, certificates.GetLength());
            }
            this.SendHandshakeMessage(message);
            this.Log("Certificate sent to peer");
        }

        /// <summary>
        /// Only some values of the suite's Q() send this message. 2 sends RSA parameters when
        /// handshakeState.k() is true, 5 to 10 send Diffie-Hellman parameters, and any other value
        /// sends nothing.
        /// </summary>
        private void SendServerKeyExchange()
        {
            int keyType = handshakeState.bbq.Channel.Q();

            switch (keyType)
            {
                case 2:
                    if (handshakeState.k())
                    {
                        this.SendRsaServerKeyExchange();
                    }
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    this.SendDhServerKeyExchange();
                    break;
            }
        }

        /// <summary>
        /// Takes RSA parameters from SslSessionState.L() and passes them to handshakeState.o. It
        /// then sends the modulus and exponent, each with a 2-byte length, followed by a
        /// SignKeyExchange signature over those same bytes.
        /// </summary>
        private void SendRsaServerKeyExchange()
        {
            RSAParameters parameters = SslSessionState.L();
            byte[] modulus = SslSessionState.L(parameters.Modulus);
            byte[] exponent = SslSessionState.L(parameters.Exponent);
            handshakeState.o(parameters);
            // Capacity is the two values plus two 2-byte lengths.
            PacketBuffer data = new PacketBuffer(modulus.Length + exponent.Length + 4);
            data.WriteIntAsShort(modulus.Length);
            data.AppendBytes(modulus);
            data.WriteIntAsShort(exponent.Length);
            data.AppendBytes(exponent);
            byte[] signed = data.ToArray();
            PacketBuffer message = this.CreateHandshakeHeader((byte)12);
            message.AppendBytes(signed);
            byte[] signature = this.SignKeyExchange(signed);
            message.WriteIntAsShort(signature.Length);
            message.AppendBytes(signature);
            this.SendHandshakeMessage(message);
            this.Log("ServerKeyExchange message with ephemeral RSA keys sent");
        }

        /// <summary>
        /// Sends prime, generator and public value, each with a 2-byte length, plus a signature
        /// over them unless the suite's hg() is true. The exchange object is kept in
        /// handshakeState.g so ReadDhClientKeyExchange can complete it with the client's public
        /// value.
        /// </summary>
        private void SendDhServerKeyExchange()
        {
            DhKeyExchange exchange = DhKeyExchange.s();
            exchange.c(handshakeState.bbq.Channel.hn());
            byte[] prime = SslSessionState.L(exchange.c());
            byte[] generator = exchange.m();
            byte[] publicKey = SslSessionState.L(exchange.yh());
            // Capacity is the three values plus three 2-byte lengths, 6 bytes.
            PacketBuffer data = new PacketBuffer(prime.Length + generator.Length + publicKey.Length + 6);
            data.WriteIntAsShort(prime.Length);
            data.AppendBytes(prime);
            data.WriteIntAsShort(generator.Length);
            data.AppendBytes(generator);
            data.WriteIntAsShort(publicKey.Length);
            data.AppendBytes(publicKey);
            byte[] signed = data.ToArray();
            PacketBuffer message = this.CreateHandshakeHeader((byte)12);
            message.AppendBytes(signed);
            if (!handshakeState.bbq.Channel.hg())
            {
                byte[] signature = this.SignKeyExchange(signed);
                message.WriteIntAsShort(signature.Length);
                message.AppendBytes(signature);
            }
            handshakeState.g = exchange;
            this.SendHandshakeMessage(message);
            this.Log("ServerKeyExchange message with Diffie-Hellman keys sent");
        }

        /// <summary>
        /// The outgoing channel's Q() value picks RSA (1 or 2) or Diffie-Hellman. Keys are derived
        /// right after, because the master secret now exists and ChangeCipherSpec follows in the
        /// same batch.
        /// </summary>
        private void SendClientKeyExchange()
        {
            switch (handshakeState.bbr.Channel.Q())
            {
                case 1:
                case 2:
                    this.SendRsaClientKeyExchange();
                    break;
                default:
                    this.SendDhClientKeyExchange();
                    break;
            }
            this.DeriveKeys(handshakeState);
        }

        /// <summary>
        /// Builds a 48-byte pre-master secret whose first two bytes are the offered version, e.g.
        /// 769 gives 0x03 0x01, which the server checks in ReadRsaClientKeyExchange. The master
        /// secret is derived before the secret and message go to handshakeState.O, and the secret
        /// is wiped after sending.
        /// </summary>
        private void SendRsaClientKeyExchange()
        {
            byte[] secret = EltaFen.KeyUtility.m(48);
            secret[0] = (byte)(handshakeState.D >> 8);
            secret[1] = (byte)(handshakeState.D & 255);
            this.GenerateMasterSecret(secret);
            PacketBuffer message = this.CreateHandshakeHeader((byte)16);
            handshakeState.O(secret, message);
            this.SendHandshakeMessage(message);
            this.Log("ClientKeyExchange message with encrypted pre-master-secret sent");
            this.ClearBytes(secret);
        }

        /// <summary>
        /// Calls g.Q() on the exchange built from the server's parameters and sends its public
        /// value with a 2-byte length, then derives the master secret from the shared value. An
        /// odd-length public value is sent without its first byte, so 129 bytes go out as 128.
        /// </summary>
        private void SendDhClientKeyExchange()
        {
            handshakeState.g.Q();
            byte[] publicKey = handshakeState.g.yh();
            PacketBuffer message = this.CreateHandshakeHeader((byte)16);
            if ((publicKey.Length & 1) != 0)
            {
                message.WriteIntAsShort(publicKey.Length - 1);
                message.AppendRange(publicKey, 1, publicKey.Length - 1);
            }
            else
            {
                message.WriteIntAsShort(publicKey.Length);
                message.AppendBytes(publicKey);
            }
            this.SendHandshakeMessage(message);
            this.Log("ClientKeyExchange message with Diffie-Hellman public key sent");
            byte[] secret = handshakeState.g.v();
            this.GenerateMasterSecret(SslSessionState.L(secret));
            this.ClearBytes(secret);
        }

        /// <summary>
        /// Signs the transcript so far so the server can check the client holds the key for the
        /// certificate it sent. With no local certificate nothing is sent, which matches the empty
        /// Certificate message. The hash is chosen the same way ProcessCertificateVerify recomputes
        /// it.
        /// </summary>
        private void SendCertificateVerify()
        {
            if (localCertificate == null)
            {
                return;
            }
            PacketBuffer message = this.CreateHandshakeHeader((byte)15);
            byte[] messages = this.GetHandshakeMessages();
            byte[] hash = null;
            if (handshakeState.H())
            {
                hash = this.ComputeSsl3Hash(null, handshakeState.bbn, messages);
            }
            else
            {
                hash = HashComputer.ComputeDigest<HashAlgorithm>(EltaFen.KeyUtility.K("MD5SHA1"), messages, '\u0092', 187);
            }
            byte[] signature = handshakeState.E(hash);
            message.WriteIntAsShort(signature.Length);
            message.AppendBytes(signature);
            this.SendHandshakeMessage(message);
        }

        /// <summary>
        /// Produces the Finished value over the transcript. When session.H() is true it comes from
        /// ComputeSsl3Hash with the label. Otherwise the transcript digest from
        /// KeyUtility.K("MD5SHA1"), the master secret and the label go through context.source.T,
        /// yielding 12 bytes. Sessions for which p() is true are refused.
        /// </summary>
        private byte[] ComputeFinishedHash(SslSessionState session, byte[] label)
        {
            byte[] masterSecret = session.bbn;
            byte[] messages = this.GetHandshakeMessages();
            byte[] result;
            if (session.H())
            {
                result = this.ComputeSsl3Hash(label, masterSecret, messages);
            }
            else
            {
                if (session.p())
                {
                    throw new ArchiveException(HandshakeErrorCode, "TLS v1.2 not supported yet");
                }
                byte[] hash = HashComputer.ComputeDigest<HashAlgorithm>(EltaFen.KeyUtility.K("MD5SHA1"), messages, 'ƥ', 396);
                result = context.source.T(masterSecret, label, hash, 12);
            }
            return result;
        }

        /// <summary>
        /// Builds two nested hashes, one with MD5 and one with SHA1, over the transcript, the
        /// optional label and the master secret. The inner hash adds one pad from CipherSuite; the
        /// outer hash covers the master secret, a second pad and the inner result. Both results go
        /// to SslUtil.L for the return value. CertificateVerify passes a null label and Finished
        /// passes one.
        /// </summary>
        private byte[] ComputeSsl3Hash(byte[] label, byte[] masterSecret, byte[] messages)
        {
            HashAlgorithm md5 = ByteBuffer2.CreateHashAlgorithm<string>("MD5", 167, 185);
            HashAlgorithm sha1 = ByteBuffer2.CreateHashAlgorithm<string>("SHA1", 95, 65);
            PacketBuffer data = new PacketBuffer();
            data.AppendBytes(messages);
            if (label != null)
            {
                data.AppendBytes(label);
            }
            data.AppendBytes(masterSecret);
            byte[] md5Hash = this.ComputeOuterHash(md5, masterSecret, CipherSuite.bad, this.ComputeInnerHash(md5, data.ToArray(), CipherSuite.bab));
            byte[] sha1Hash = this.ComputeOuterHash(sha1, masterSecret, CipherSuite.q, this.ComputeInnerHash(sha1, data.ToArray(), CipherSuite.bac));
            return SslUtil.L(md5Hash, sha1Hash);
        }

        /// <summary>
        /// Produces a 48-byte master secret from the pre-master secret, choosing the labeled or
        /// plain derivation by handshakeState.n(). Both hellos have been processed by then, so both
        /// randoms are set.
        /// </summary>
        private void GenerateMasterSecret(byte[] preMasterSecret)
        {
            LogBuffer("pre-master-secret", preMasterSecret);
            handshakeState.bbn = handshakeState.n() ? this.DeriveLabeledMasterSecret(preMasterSecret) : this.DeriveMasterSecret(preMasterSecret);
            LogBuffer("master-secret", handshakeState.bbn);
            this.Log("Master Secret Key generated");
        }

        /// <summary>
        /// The seed is the label, client random and server random joined by SslUtil.w, and it goes
        /// with the pre-master secret to handshakeState.E for 48 bytes.
        /// </summary>
        private byte[] DeriveLabeledMasterSecret(byte[] preMasterSecret)
        {
            byte[] label = SslUtil.bbc;
            byte[] clientRandom = handshakeState.bbo;
            LogBuffer("client-random", clientRandom);
            byte[] serverRandom = handshakeState.j;
            LogBuffer("server-random", serverRandom);
            byte[] seed = SslUtil.w(label, clientRandom, serverRandom);
            return handshakeState.E(preMasterSecret, seed, 48);
        }

        /// <summary>
        /// Same as the labeled form, except the seed is only the client random followed by the
        /// server random.
        /// </summary>
        private byte[] DeriveMasterSecret(byte[] preMasterSecret)
        {
            byte[] clientRandom = handshakeState.bbo;
            LogBuffer("client-random", clientRandom);
            byte[] serverRandom = handshakeState.j;
            LogBuffer("server-random", serverRandom);
            byte[] seed = SslUtil.L(clientRandom, serverRandom);
            return handshakeState.E(preMasterSecret, seed, 48);
        }

        /// <summary>
        /// Resets the hash, feeds the data and then the pad, and returns the digest through
        /// KeyUtility.E. The hash object is reused by the outer step, so the reset keeps earlier
        /// input out.
        /// </summary>
        private byte[] ComputeInnerHash(HashAlgorithm hash, byte[] data, byte[] pad)
        {
            DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(hash, 261, 319);
            DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(hash, data, 0, data.Length, data, 0, 'ǝ', 414);
            MatchElement.HashBytes<HashAlgorithm>(hash, pad, 0, pad.Length, 903, 'ϳ');
            return EltaFen.KeyUtility.E(hash);
        }

        /// <summary>
        /// Resets the hash, feeds the secret and pad, and finishes with the inner digest,
        /// completing the nested construction.
        /// </summary>
        private byte[] ComputeOuterHash(HashAlgorithm hash, byte[] secret, byte[] pad, byte[] inner)
        {
            DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(hash, 415, 421);
            DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(hash, secret, 0, secret.Length, secret, 0, 'ɺ', 569);
            DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(hash, pad, 0, pad.Length, pad, 0, 'À', 131);
            hash.TransformFinalBlock(inner, 0, inner.Length);
            return EltaFen.KeyUtility.E(hash);
        }

        /// <summary>
        /// Creates session state for a new handshake, with version 769 and the local certificate.
        /// It carries over the session id, peer certificate and master secret from the current
        /// session. When reuse is on and the saved entry is fresh and matches context.name, the id
        /// and master secret come from that entry instead, which lets SendClientHello offer
        /// resumption.
        /// </summary>
        private SslSessionState CreateSessionState()
        {
            SslSessionState session = new SslSessionState();
            session.bbl = isClient;
            session.bbm = 769;
            session.b = localCertificate;
            if (context.source != null)
            {
                session.I = context.source.I;
                session.bbp = context.source.bbp;
                session.bbn = context.source.bbn;
            }
            if (context.node != null && context.node.IsFresh())
            {
                if (context.isComplete && context.node.Matches(context.name))
                {
                    session.I = context.node.GetData();
                    session.bbn = context.node.GetMetaData();
                }
            }

            PacketBuffer random = new PacketBuffer();
            // The random starts with ArrayCopier.E() / 1000 as a 4-byte value, and WriteFill(28)
            // adds 28 more bytes, 32 in all. It goes into bbo on a client and j on a server; the
            // peer's random fills the other field from its hello.
            random.WriteLongAsInt32(ArrayCopier.E() / 1000L);
            random.WriteFill(28);
            if (isClient)
            {
                session.bbo = random.ToArray();
            }
            else
            {
                session.j = random.ToArray();
            }
            return session;
        }

        /// <summary>
        /// Expands the master secret into a 256-byte key block, seeded with server random then
        /// client random, and cuts it in order: client MAC key, server MAC key, client key, server
        /// key, client IV, server IV. With n() of 20, d() of 16 and E() of 16, the cuts use 104 of
        /// the 256 bytes. When suite.hn() is true, the keys are re-derived to suite.v() bytes and
        /// the IVs come from a separate derivation.
        /// </summary>
        private void DeriveKeys(SslSessionState session)
        {
            byte[] masterSecret = session.bbn;
            CipherSuite suite = session.bbq.Channel;
            byte[] label = session.H() ? TextProcessorBase.EmptyBytes : SslUtil.bbe;
            byte[] seed = SslUtil.L(session.j, session.bbo);
            byte[] keyBlock = session.T(masterSecret, label, seed, 256);
            LogBuffer("Key Block", keyBlock);
            PacketBuffer keys = new PacketBuffer(keyBlock);

            byte[] clientMacKey = keys.ReadBytes(suite.n());
            LogBuffer("Client MAC Key", clientMacKey);
            byte[] serverMacKey = keys.ReadBytes(suite.n());
            LogBuffer("Server MAC Key", serverMacKey);
            byte[] clientKey = keys.ReadBytes(suite.d());
            byte[] serverKey = keys.ReadBytes(suite.d());
            if (suite.hn())
            {
                seed = SslUtil.L(session.bbo, session.j);
                clientKey = session.T(clientKey, SslUtil.bbf, seed, suite.v());
                serverKey = session.T(serverKey, SslUtil.g, seed, suite.v());
                keys = new PacketBuffer(session.T(TextProcessorBase.EmptyBytes, SslUtil.y, seed, 2 * suite.E()));
            }
            byte[] clientIv = keys.ReadBytes(suite.E());
            byte[] serverIv = keys.ReadBytes(suite.E());
            LogBuffer("Client Encryption Key", clientKey);
            LogBuffer("Server Encryption Key", serverKey);
            LogBuffer("Client IV", clientIv);
            LogBuffer("server IV", serverIv);
            session.w(clientMacKey, serverMacKey);
            session.d(clientKey, clientIv);
            session.F(serverKey, serverIv);
        }

        /// <summary>
        /// Checks the validity period, the trust chain and, on a client, that the certificate
        /// matches context.name. Each failing check overwrites status and message, so the last
        /// failure is the one reported. A non-OK status is logged and reported as a warning.
        /// ConfirmCertificate then decides, and a rejection sends a fatal certificate_unknown alert
        /// (46) and throws.
        /// </summary>
        private bool VerifyPeerCertificate(Certificate certificate)
        {
            uint status = SslUtil.bbi;
            string message = "OK";
            if (certificate.GetValidityStatus() != 0)
            {
                message = "A required certificate is not within its validity period.";
                status = SslUtil.bbj;
            }

            try
            {
                X509NameEncoder encoder = new X509NameEncoder();
                if (encoder.VerifyChainStatus(certificate) != 0)
                {
                    status = SslUtil.bbk;
                    message = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                }
            }
            catch (Exception ex)
            {
                // A failure inside chain verification is recorded as an untrusted chain rather
                // than ending the check here; its text goes out as a warning.
                status = SslUtil.bbk;
                message = "The certification chain could not be verified.";
                this.ReportWarning(CertVerifyErrorCode, RandomAccessFile.ConcatStrings<object, object>("Error verifying certificate chain: ", ex, 'ü', 210));
            }
            if (isClient && !SslUtil.F(certificate.GetPassword(), context.name))
            {
                status = 275u;
                message = "Server name does not match server certificate";
            }
            string peer = isClient ? "Server" : "Client";
            if (status != SslUtil.bbi)
            {
                string[] parts = new string[6];
                parts[0] = "Error verifying ";
                parts[1] = peer;
                parts[2] = " certificate: ";
                parts[3] = CertificateCodec.LongToTextFlagged(status, 4, true);
                parts[4] = " ";
                parts[5] = message;
                string text = IncludeTag.ConcatenateParts(parts, '\u0092', '±');
                this.Log(text);
                this.ReportWarning(CertVerifyErrorCode, text);
            }
            byte[] raw = certificate.GetEncodedCertificate();
            bool accepted = this.ConfirmCertificate(raw, certificate, status, message);
            if (!accepted)
            {
                this.SendAlert(2, 46);
                this.Log(EventDispatcher.JoinPair<string, string>(peer, " certificate validation failed. Aborting connection...", 54, 114));
                throw new ArchiveException(CertVerifyErrorCode, peer + " certificate validation failed. Connection aborted.");
            }
            return accepted;
        }

        /// <summary>
        /// Appends the MAC for an outgoing record, using the outgoing channel and the sequence
        /// number SendEncrypted took.
        /// </summary>
        private void AppendMac(byte[] data, PacketBuffer output, long sequence, byte contentType)
        {
            byte[] mac = this.ComputeMac(context.source.bbr, data, 0, data.Length, sequence, contentType);
            output.AppendBytes(mac);
        }

        /// <summary>
        /// context.source.n() chooses between ComputeHmac and ComputeSsl3Mac, for incoming and
        /// outgoing records alike.
        /// </summary>
        private byte[] ComputeMac(ConnectionHelper channel, byte[] data, int offset, int size, long sequence, byte contentType)
        {
            if (context.source.n())
            {
                return this.ComputeHmac(channel, data, offset, size, sequence, contentType);
            }
            return this.ComputeSsl3Mac(channel, data, offset, size, sequence, contentType);
        }

        /// <summary>
        /// The MAC input is a 13-byte header (8-byte sequence number, content type, 2-byte version,
        /// 2-byte length) followed by the data, and the whole buffer is passed to
        /// channel.Channel.W.
        /// </summary>
        private byte[] ComputeHmac(ConnectionHelper channel, byte[] data, int offset, int size, long sequence, byte contentType)
        {
            PacketBuffer input = new PacketBuffer(13 + size);
            input.WriteInt64(sequence);
            input.WriteByte(contentType);
            input.WriteShort(context.source.bbm);
            input.WriteIntAsShort(size);
            input.AppendRange(data, offset, size);
            return channel.Channel.W(input.ToArray());
        }

        /// <summary>
        /// Nested construction. The inner hash covers the MAC key, the bytes from suite.hh(),
        /// sequence number, content type, 2-byte length and data, with no version field. The outer
        /// hash covers the MAC key, the bytes from suite.hU() and the inner hash. Both use the
        /// algorithm named by suite.hX().
        /// </summary>
        private byte[] ComputeSsl3Mac(ConnectionHelper channel, byte[] data, int offset, int size, long sequence, byte contentType)
        {
            CipherSuite suite = channel.Channel;
            byte[] macKey = suite.o();
            byte[] innerPad = suite.hh();
            PacketBuffer inner = new PacketBuffer(macKey.Length + 8 + 1 + 2 + size + innerPad.Length);
            inner.AppendBytes(macKey);
            inner.AppendBytes(innerPad);
            inner.WriteInt64(sequence);
            inner.WriteByte(contentType);
            inner.WriteIntAsShort(size);
            inner.AppendRange(data, offset, size);
            string algorithm = suite.hX();
            byte[] innerHash = Hash(algorithm, inner.ToArray());
            byte[] outer = SslUtil.w(macKey, suite.hU(), innerHash);
            return Hash(algorithm, outer);
        }

        /// <summary>
        /// Creates a new hash object by name on each call, so nothing carries over between the
        /// inner and outer hashes.
        /// </summary>
        private static byte[] Hash(string algorithm, byte[] data)
        {
            return HashComputer.ComputeDigest<HashAlgorithm>(ByteBuffer2.CreateHashAlgorithm<string>(algorithm, 650, 660), data, 'ʻ', 658);
        }

        /// <summary>
        /// The signature covers client random, server random and the parameter bytes, hashed with
        /// MD5SHA1 when the suite's hy() is true and SHA1 otherwise. The signature is read right
        /// after the parameters, so the caller must have consumed exactly those bytes.
        /// </summary>
        private void VerifyKeyExchangeSignature(byte[] signed, PacketBuffer message)
        {
            byte[] data = SslUtil.w(handshakeState.bbo, handshakeState.j, signed);
            HashAlgorithm algorithm = null;
            if (handshakeState.bbq.Channel.hy())
            {
                algorithm = EltaFen.KeyUtility.K("MD5SHA1");
            }
            else
            {
                algorithm = EltaFen.KeyUtility.K("SHA1");
            }
            byte[] hash = HashComputer.ComputeDigest<HashAlgorithm>(algorithm, data, 'ƌ', 421);
            byte[] signature = message.ReadBytes(message.ReadInt16());
            if (!handshakeState.V(hash, signature))
            {
                this.SendAlert(1, 40);
                throw new ArchiveException(ProtocolErrorCode, "Failed to verify key exchange signature");
            }
        }

        /// <summary>
        /// Server-side mirror of VerifyKeyExchangeSignature: the same data and hash choice, with
        /// handshakeState.E producing the signature.
        /// </summary>
        private byte[] SignKeyExchange(byte[] data)
        {
            byte[] signed = SslUtil.w(handshakeState.bbo, handshakeState.j, data);
            if (handshakeState.bbq.Channel.hy())
            {
                signed = HashComputer.ComputeDigest<HashAlgorithm>(EltaFen.KeyUtility.K("MD5SHA1"), signed, ';', 855);
            }
            else
            {
                signed = HashComputer.ComputeDigest<HashAlgorithm>(EltaFen.KeyUtility.K("SHA1"), signed, '\u0001', 40);
            }
            return handshakeState.E(signed);
        }

        private byte[] GenerateSessionId()
        {
            return EltaFen.KeyUtility.m(32);
        }

        /// <summary>
        /// Overwrites a secret with zeros in place once it has been used.
        /// </summary>
        private void ClearBytes(byte[] key)
        {
            for (int i = 0; i < key.Length; ++i)
            {
                key[i] = 0;
            }
        }

        /// <summary>
        /// Without a cache, a server cannot find this session again, so later ClientHellos get new
        /// ids.
        /// </summary>
        private void CacheSession(CacheEntry entry)
        {
            if (sessionCache != null)
            {
                sessionCache.Add(entry);
            }
        }

        /// <summary>
        /// Returns null without a cache, which makes ProcessClientHello issue a new session id.
        /// </summary>
        private CacheEntry FindCachedSession(byte[] sessionId)
        {
            if (sessionCache != null)
            {
                return sessionCache.Get(sessionId);
            }
            return null;
        }

        /// <summary>
        /// TLS 1.0 (769) is preferred when enabled, otherwise SSL 3.0 (768). With neither enabled,
        /// the handshake cannot start.
        /// </summary>
        private short GetDefaultVersion()
        {
            if (IsTlsEnabled())
            {
                return 769;
            }
            if (IsSsl3Enabled())
            {
                return 768;
            }
            throw new ArchiveException(HandshakeErrorCode, "No supported protocol versions enabled");
        }

        /// <summary>
        /// Picks the version from the client's offer. Below 768 is refused and above 769 is capped
        /// at 769. A TLS offer falls back to 768 when TLS is off, and 768 is refused when SSL 3.0
        /// is off. An offer of 771 gives 769 with both enabled and 768 with TLS disabled.
        /// </summary>
        private short NegotiateVersion(short version)
        {
            if (version < 768)
            {
                throw new ArchiveException(HandshakeErrorCode, "SSL 2.0 not supported");
            }
            if (version > 769)
            {
                version = 769;
            }
            if (version > 768 && !IsTlsEnabled())
            {
                version = 768;
            }
            if (version == 768 && !IsSsl3Enabled())
            {
                this.SendAlert(2, 40);
                throw new ArchiveException(ProtocolErrorCode, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
            }
            return version;
        }

        /// <summary>
        /// Null or empty names are not host names. A name that RsaPrivateKey.ParseIpAddress accepts
        /// without throwing is an address; any name that makes it throw counts as a host name.
        /// </summary>
        internal static bool IsHostName(string name)
        {
            if (name == null || ConnectionBase.MeasureLength<string>(name, 811, '̿') == 0)
            {
                return false;
            }
            try
            {
                RsaPrivateKey.ParseIpAddress<string>(name, 27, 111);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Called with labels and key material throughout the derivation code; its body is empty,
        /// so nothing is recorded.
        /// </summary>
        internal void LogBuffer(string label, byte[] data)
        {
        }
        #endregion

        /// <summary>
        /// 1073741824 is 2^30 bytes; the constructor copies it into byteLimit.
        /// </summary>
        private static long DefaultByteLimit = 1073741824L;

        /// <summary>
        /// Serves two tasks through CertStore, passing itself as both constructor arguments. It
        /// reads a chain status for VerifyPeerCertificate and collects DER-encoded subject names of
        /// root certificates for SendCertificateRequest.
        /// </summary>
        private sealed class X509NameEncoder : X509NameBase
        {
            /// <summary>
            /// 22 is the ASN.1 IA5String tag number, used by GetStringTag for e-mail style
            /// attributes.
            /// </summary>
            public const int CommonNameKeyType = 22;
            public const string CommonNameOid = "2.5.4.3";
            public const string SerialNumberOid = "2.5.4.5";
            public const string CountryOid = "2.5.4.6";
            public const string LocalityOid = "2.5.4.7";
            public const string StateOid = "2.5.4.8";
            public const string StreetOid = "2.5.4.9";
            public const string OrganizationOid = "2.5.4.10";
            public const string OrganizationalUnitOid = "2.5.4.11";
            public const string TitleOid = "2.5.4.12";
            public const string PostalCodeOid = "2.5.4.17";
            public const string UserIdOid = "0.9.2342.19200300.100.1.1";
            public const string Rfc822MailboxOid = "0.9.2342.19200300.100.1.3";
            public const string EmailAddressOid = "1.2.840.113549.1.9.1";
            public const string DomainComponentOid = "0.9.2342.19200300.100.1.25";
            public const string UnstructuredNameOid = "1.2.840.113549.1.9.2";
            public const string UnstructuredAddressOid = "1.2.840.113549.1.9.8";
            /// <summary>
            /// rootNames maps each subject string to its DER name while BuildRootNameList runs.
            /// state carries the value SetChainLimit stores and the OID map in state.owner.
            /// </summary>
            private ArgumentTable rootNames;
            private AsnInteger.HandleInfo state;

            /// <summary>
            /// Returns the value SetChainLimit stored in state, which is 0 if nothing was stored
            /// since construction. VerifyPeerCertificate treats any non-zero result as an untrusted
            /// chain.
            /// </summary>
            public int VerifyChainStatus(Certificate certificate)
            {
                CertStore store = new CertStore(this, this);
                store.SetCertificate(certificate);
                store.GetTrustStatus();
                return state.L;
            }

            /// <summary>
            /// Fills the OID map, opens the "Root" store with store type 1, and sets rootNames to a
            /// new empty table before DescribeCertificate; only AddAttribute adds entries. The
            /// store is then reset to type 0, and the collected DER names, one per distinct
            /// subject, are returned.
            /// </summary>
            public ObjectList BuildRootNameList()
            {
                this.InitializeOidMap();
                CertStore store = new CertStore(this, this);
                store.SetCertData(CertificateCodec.EncodeAsciiOrLatin1Bytes("Root"));
                store.SetStoreType(1);
                rootNames = new ArgumentTable();
                store.DescribeCertificate();
                store.Reset();
                store.SetCertData(CertificateCodec.EncodeAsciiOrLatin1Bytes("Root"));
                store.SetStoreType(0);
                ObjectList names = new ObjectList();
                IEnumerator keys = (IEnumerator)FileHelper.V(rootNames);
                while (keys.MoveNext())
                {
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(names, FileHelper.j(rootNames, keys.Current), 362, 364);
                }
                return names;
            }

            public void SetChainLimit(byte[] encoded, string subject, string issuer, string serial, int status, int level)
            {
                this.state.L = status;
            }

            /// <summary>
            /// Entries are keyed by subject, so a subject seen twice is encoded only once.
            /// </summary>
            public void AddAttribute(byte[] encoded, string subject, string issuer, string serial, bool hasPrivateKey)
            {
                bool known = AesDecryptStream.TableHasKey<object, Hashtable>(rootNames, subject, 'Ǝ', 421);
                if (!known)
                {
                    FileHelper.H((IDictionary)rootNames, (object)subject, (object)EncodeDistinguishedName(subject));
                }
            }

            /// <summary>
            /// Warnings, info and messages from the store are ignored.
            /// </summary>
            public void OnWarning(int code, string message)
            {
            }

            public void OnInfo(string text, int code, string detail, int level)
            {
            }

            public void OnMessage(string message)
            {
            }

            /// <summary>
            /// Parses a name such as CN=Host, O=Org into a DER SEQUENCE (tag 48) of SETs (tag 49),
            /// each wrapping one attribute. Spaces are dropped from keys but kept in values, and
            /// double quotes let a value contain commas. A pair ends at an unquoted comma or at the
            /// last character. For CN=Host, O=Org the pairs are CN/Host and O/Org, giving two SETs;
            /// an empty name gives an empty SEQUENCE.
            /// </summary>
            private byte[] EncodeDistinguishedName(string name)
            {
                BerStream sequence = new BerStream();
                TextBuffer key = new TextBuffer();
                TextBuffer value = new TextBuffer();
                bool readingKey = true;
                bool quoted = false;
                bool complete = false;
                for (int i = 0; i < ConnectionBase.MeasureLength<string>(name, 696, 'ʬ'); ++i)
                {
                    char c = CharAccessor.V<string>(name, i, 'Ȱ', 635);
                    if (readingKey)
                    {
                        if (c == '=')
                        {
                            readingKey = false;
                        }
                        else if (c != ' ')
                        {
                            key.Append(c);
                        }
                    }
                    else
                    {
                        if (quoted)
                        {
                            if (c == '"')
                            {
                                quoted = false;
                            }
                            else
                            {
                                value.Append(c);
                            }
                        }
                        else if (c == '"')
                        {
                            quoted = true;
                        }
                        else if (c == ',')
                        {
                            readingKey = true;
                            complete = true;
                        }
                        else
                        {
                            value.Append(c);
                        }
                        // The last character closes the pending pair, so a name without a trailing
                        // comma still emits its final attribute.
                        if (i == ConnectionBase.MeasureLength<string>(name, 159, '\u008b') - 1)
                        {
                            complete = true;
                        }
                        if (complete)
                        {
                            BerStream attribute = this.EncodeAttribute(AesCounter.FormatValue<object>(key, 181, 240), AesCounter.FormatValue<object>(value, 1013, 944));
                            BerStream set = this.WrapInSet(attribute);
                            sequence.AppendEncoded(set.FinalizeEncoding(), set.GetIsFinal(), set.GetWrittenCount(), set.GetNeedsPadding());
                            // Both buffers are emptied so the next pair starts clean.
                            value.SetLength(0);
                            key.SetLength(0);
                            complete = false;
                        }
                    }
                }
                sequence.SetTagNumber(48);
                return sequence.FinalizeEncoding();
            }

            private BerStream WrapInSet(BerStream inner)
            {
                BerStream set = new BerStream();
                set.SetTagNumber(49);
                set.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
                return set;
            }

            /// <summary>
            /// An attribute is a SEQUENCE of the OID (tag 6, OBJECT IDENTIFIER) and the value as
            /// ASCII bytes under the string tag GetStringTag picks.
            /// </summary>
            private BerStream EncodeAttribute(string key, string value)
            {
                BerStream attribute = new BerStream();
                string oid = ResolveOid(key);
                attribute.WriteOidWithTag(oid, 6);
                attribute.WriteRawBytesWithTag(CertificateCodec.EncodeAsciiBytes(value), GetStringTag(oid));
                attribute.MarkAsSequence();
                return attribute;
            }

            private string ResolveOid(string key)
            {
                string oid = (string)FileHelper.j(state.owner, key);
                if (oid == null)
                {
                    oid = key;
                }
                return oid;
            }

            /// <summary>
            /// 19 is the PrintableString tag, used for country, serial number and unstructured
            /// address. 22 (IA5String) is used for e-mail, domain component, mailbox and
            /// unstructured name. Any other attribute gets DefaultKeyType, 12, the UTF8String tag.
            /// </summary>
            private int GetStringTag(string oid)
            {
                if (S3FileService.S3Location.StringEquals<string, string>(oid, CountryOid, 420, 478)
                    || S3FileService.S3Location.StringEquals<string, string>(oid, SerialNumberOid, 906, 1008)
                    || S3FileService.S3Location.StringEquals<string, string>(oid, UnstructuredAddressOid, 810, 848))
                {
                    return 19;
                }
                if (S3FileService.S3Location.StringEquals<string, string>(oid, EmailAddressOid, 343, 301)
                    || S3FileService.S3Location.StringEquals<string, string>(oid, DomainComponentOid, 91, 33)
                    || S3FileService.S3Location.StringEquals<string, string>(oid, Rfc822MailboxOid, 938, 976)
                    || oid.Equals(UnstructuredNameOid))
                {
                    return CommonNameKeyType;
                }
                return SslConnection.DefaultKeyType;
            }

            /// <summary>
            /// Builds the short-name table that ResolveOid reads; BuildRootNameList calls it before
            /// any name is encoded.
            /// </summary>
            private void InitializeOidMap()
            {
                this.state.owner = new ArgumentTable();
                FileHelper.H((IDictionary)state.owner, (object)"E", (object)EmailAddressOid);
                FileHelper.H((IDictionary)state.owner, (object)"DC", (object)DomainComponentOid);
                FileHelper.H((IDictionary)state.owner, (object)"CN", (object)CommonNameOid);
                FileHelper.H((IDictionary)state.owner, (object)"C", (object)CountryOid);
                FileHelper.H((IDictionary)state.owner, (object)"L", (object)LocalityOid);
                FileHelper.H((IDictionary)state.owner, (object)"S", (object)StateOid);
                FileHelper.H((IDictionary)state.owner, (object)"STREET", (object)StreetOid);
                FileHelper.H((IDictionary)state.owner, (object)"O", (object)OrganizationOid);
                FileHelper.H((IDictionary)state.owner, (object)"OU", (object)OrganizationalUnitOid);
                FileHelper.H((IDictionary)state.owner, (object)"T", (object)TitleOid);
                FileHelper.H((IDictionary)state.owner, (object)"PostalCode", (object)PostalCodeOid);
                FileHelper.H((IDictionary)state.owner, (object)"SERIALNUMBER", (object)SerialNumberOid);
                FileHelper.H((IDictionary)state.owner, (object)"UNSTRUCTUREDNAME", (object)UnstructuredNameOid);
                FileHelper.H((IDictionary)state.owner, (object)"UNSTRUCTUREDADDRESS", (object)UnstructuredAddressOid);
            }

            /// <summary>
            /// The status starts at 0, so VerifyChainStatus reports 0 when SetChainLimit never
            /// stored a value.
            /// </summary>
            public X509NameEncoder()
                : base()
            {
                state = new AsnInteger.HandleInfo();
                this.state.L = 0;
            }
        }
    }
}
