/*
 * Runs an SSL 3.0 / TLS 1.0 record and handshake engine over an IBufferStream transport, as either
 * client or server. Received bytes enter through WriteData, are cut into records by ExtractRecord,
 * decrypted and MAC-checked once a read cipher is active, and dispatched by content type to
 * handshake, alert, change-cipher-spec or application-data handling. Outgoing plaintext goes
 * through ReadDecryptedData into encrypted type-23 records. Negotiation fills the pending
 * TlsContext, which ChangeCipherSpec promotes into current, while handshakeState gates which
 * message may come next. StartHandshake must run first to attach the transport, and the nested
 * DistinguishedNameCodec checks peer certificate chains and builds the CA name list.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Received ciphertext comes in through WriteData and plaintext to send goes out through
    /// ReadDecryptedData. Both paths report failures through HandleException before rethrowing them
    /// as ProtocolException.
    /// </summary>
    internal sealed class SslConnection : IStreamSession
    {
        /// <summary>
        /// Client path: SendClientHello sets StateNone, ServerHello moves it to StateHelloWait, and
        /// ServerHelloDone or a resumed session moves it to StateServerDone. Server path:
        /// StateHelloSent, then StateServerDone once its hello flight is out, StateCertificateWait
        /// after a CertificateRequest, StateKeyExchange after the client Certificate, and
        /// StateServerDone again after CertificateVerify. Finished leads to StateEstablished, and
        /// close_notify or a fatal alert leads to StateClosed.
        /// </summary>
        public const int StateNone = 0;
        public const int StateHelloWait = 1;
        public const int StateHelloSent = 2;
        public const int StateCertificateWait = 3;
        public const int StateKeyExchange = 4;

        public const int StateServerDone = 8;

        public const int StateEstablished = 10;

        public const int StateClosed = 20;
        /// <summary>
        /// 0x4000 is 16384 bytes, the same plaintext chunk size that SendApplicationData uses as a
        /// literal.
        /// </summary>
        public const int MaxFragmentLength = 0x4000;
        public const int MaxBufferLength = 0x4c00;
        /// <summary>
        /// These codes go into ProtocolException. ErrorBadPadding is also used for MAC failures,
        /// received fatal alerts and a Finished mismatch, and ErrorUnrecognizedRecord for several
        /// handshake rejections.
        /// </summary>
        public const int ErrorUnrecognizedRecord = 276;
        public const int ErrorHandshakeFailure = 278;
        public const int ErrorCertificateChain = 279;
        public const int ErrorCertificateValidation = 280;
        public const int ErrorBadPadding = 286;
        /// <summary>
        /// These masks are tested against protocolFlags. IsSsl3Enabled checks Ssl3ProtocolMask and
        /// IsTls1Enabled checks TlsProtocolMask; the constructor default of 65535 sets every bit of
        /// both masks.
        /// </summary>
        public const int Ssl2ProtocolMask = 12;
        public const int Ssl3ProtocolMask = 48;
        public const int TlsProtocolMask = 192;
        private static long DefaultLimit = (1 << 30);

        /// <summary>
        /// readLock serializes ReadDecryptedData, while the separate state.k lock guards only the
        /// leftover merge in WriteData, so sending and receiving do not block each other.
        /// </summary>
        private object readLock;
        /// <summary>
        /// Holds the trailing bytes of an incomplete record, saved by SaveRemainder, so that the
        /// next WriteData can put them in front of the new data. It is null when every byte was
        /// consumed.
        /// </summary>
        private byte[] leftover;
        /// <summary>
        /// current holds the context whose cipher states protect records right now. pending is the
        /// context being negotiated and is copied into current by the ChangeCipherSpec handlers.
        /// </summary>
        private TlsContext current;
        private TlsContext pending;
        /// <summary>
        /// Holds one of the State constants; IsHandshakeIncomplete and each handshake handler test
        /// it before acting.
        /// </summary>
        private int handshakeState;
        /// <summary>
        /// Running transcript of the handshake messages that Finished and CertificateVerify hash.
        /// It is recreated when a ClientHello is sent or received and set to null by
        /// CompleteHandshake.
        /// </summary>
        private PacketBuffer3 handshakeMessages;
        private Certificate localCertificate;
        /// <summary>
        /// On the client, SendChangeCipherSpec replaces this with the negotiated session, and
        /// CreateContext offers it again on the next hello. On the server, sessions go to
        /// sessionCache instead.
        /// </summary>
        private CacheEntry2 session;
        private bool allowSessionResume;
        private bool sessionResumed;
        private EntryCache sessionCache;
        private int protocolFlags;
        /// <summary>
        /// While non-null, SendRaw appends finished records here instead of writing them, so that a
        /// whole flight reaches the transport in one SendWithCount call.
        /// </summary>
        private PacketBuffer3 outputBuffer;
        /// <summary>
        /// Decrypted application bytes that the transport did not accept yet. They are delivered
        /// ahead of newer data and can also be pulled with ReadPending.
        /// </summary>
        private byte[] pendingPlaintext;
        /// <summary>
        /// While non-null and state.A is set, SendHandshakeMessage collects handshake messages
        /// here, and FlushHandshakeBuffer sends them together as a single type-22 record.
        /// </summary>
        private PacketBuffer3 handshakeBuffer;
        private IBufferStream transport;
        private IBlobHandler logger;
        private RequestMessage.RequestState state;

        /// <summary>
        /// state.F is first set to true and then overwritten with isClient at the end, so it ends
        /// up holding the role; IsServer and every role branch read it. The "*" in state.h is the
        /// same default that SetServerName substitutes for an empty name.
        /// </summary>
        public SslConnection(bool isClient)
        {
            state = new RequestMessage.RequestState();
            state.F = true;
            readLock = new object();
            state.k = new object();
            leftover = null;
            current = null;
            pending = null;
            handshakeState = 0;
            handshakeMessages = null;
            state.O = false;
            localCertificate = null;
            session = null;
            allowSessionResume = true;
            sessionResumed = false;
            sessionCache = null;
            protocolFlags = 65535;
            state.J = null;
            outputBuffer = null;
            state.h = "*";
            pendingPlaintext = null;
            state.x = null;
            handshakeBuffer = null;
            state.A = false;
            state.Q = 0L;
            state.R = DefaultLimit;
            transport = null;
            logger = null;
            state.F = isClient;
        }

        public bool IsServer()
        {
            return !state.F;
        }

        public void SetLocalCertificate(Certificate certificate)
        {
            localCertificate = certificate;
        }

        public void SetRequireClientCertificate(bool value)
        {
            state.O = value;
        }

        /// <summary>
        /// Returns the session the client saved during its last ChangeCipherSpec, or whatever
        /// SetResumableSession stored; it can be handed to another connection to resume.
        /// </summary>
        public object GetResumableSession()
        {
            return session;
        }

        /// <summary>
        /// Values that are not a CacheEntry2, including null, are ignored, so this call cannot
        /// clear an already stored session.
        /// </summary>
        public void SetResumableSession(object value)
        {
            if (value is CacheEntry2)
            {
                session = (CacheEntry2)value;
            }
        }

        public void SetSessionCache(EntryCache cache)
        {
            sessionCache = cache;
        }

        public void SetProtocolFlags(int flags)
        {
            protocolFlags = flags;
        }

        public bool IsSsl3Enabled()
        {
            return (protocolFlags & Ssl3ProtocolMask) != 0;
        }

        public bool IsTls1Enabled()
        {
            return (protocolFlags & TlsProtocolMask) != 0;
        }

        public void SetTargetHost(string host)
        {
            state.J = host;
        }

        public string GetTargetHost()
        {
            return state.J;
        }

        /// <summary>
        /// A null or empty name becomes "*". The stored string is what CipherSuite2.SelectSuites
        /// and CipherSuite2.ParseIds receive when suites are chosen or offered.
        /// </summary>
        public void SetServerName(string name)
        {
            if (name == null || EncodeStream.GetStringLength<string>(name, 419, 404) == 0)
            {
                name = "*";
            }
            state.h = EnumParser.I<string>(name, 663, 670) as string;
        }

        public bool GetAllowSessionResume()
        {
            return allowSessionResume;
        }

        public void SetAllowSessionResume(bool value)
        {
            allowSessionResume = value;
        }

        public bool IsSessionResumed()
        {
            return sessionResumed;
        }

        /// <summary>
        /// True in every state except StateEstablished and StateClosed. ReadDecryptedData and
        /// SendApplicationData keep calling PumpCallbacks while it holds, so application data waits
        /// for the handshake to end.
        /// </summary>
        public bool IsHandshakeIncomplete()
        {
            return handshakeState != StateEstablished && handshakeState != StateClosed;
        }

        /// <summary>
        /// A client sends its ClientHello right away and moves to StateNone. A server only moves to
        /// StateHelloSent and waits for the peer's hello. current and pending are cleared first so
        /// that old keys cannot leak into the new handshake.
        /// </summary>
        public void StartHandshake(IBufferStream stream)
        {
            transport = stream;
            try
            {
                current = null;
                pending = null;
                if (state.F)
                {
                    SendClientHello();
                }
                else
                {
                    handshakeState = StateHelloSent;
                }
            }
            catch (Exception ex)
            {
                // The error is reported first and then wrapped; a ProtocolException thrown here is
                // therefore wrapped again inside a new ProtocolException.
                HandleException(ex);
                throw new ProtocolException(ex);
            }
        }

        /// <summary>
        /// Before StateClosed this sends a warning-level close_notify alert (level 1, description
        /// 0), ignores any failure, and leaves handshakeState unchanged. Once the state is closed,
        /// it only drops the transport reference.
        /// </summary>
        public void Close()
        {
            if (handshakeState != StateClosed)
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
                transport = null;
            }
        }

        public bool HasPendingPlaintext()
        {
            return pendingPlaintext != null;
        }

        /// <summary>
        /// Requires pendingPlaintext to be non-null, which HasPendingPlaintext checks. For example,
        /// with 10 queued bytes and room for 4 in buffer, 4 bytes are copied and the remaining 6
        /// become the new queue; copying everything sets the queue to null.
        /// </summary>
        public int ReadPending(byte[] buffer, int offset, int count)
        {
            count = MathHelper.ComputeMinimum(buffer.Length - offset, count, 115, 117);
            count = MathHelper.ComputeMinimum(pendingPlaintext.Length, count, 843, 845);
            ArrayUtil.A(pendingPlaintext, 0, buffer, offset, count);
            if (count < pendingPlaintext.Length)
            {
                pendingPlaintext = DataCodec.SliceBytes(pendingPlaintext, count, pendingPlaintext.Length - count);
            }
            else
            {
                pendingPlaintext = null;
            }
            return count;
        }

        /// <summary>
        /// Merges leftover and the new bytes into a fresh buffer while holding state.k, then parses
        /// records outside the lock. A zero count returns at once and leaves leftover untouched.
        /// </summary>
        public void WriteData(byte[] data, int offset, int count)
        {
            if (count == 0)
            {
                return;
            }
            Exception error = null;
            PacketBuffer3 buffer;
            object syncRoot;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot = state.k, 'Ʀ', 399);
            try
            {
                // For example, 3 saved bytes plus count 100 gives a 103-byte buffer, with the
                // saved bytes first so that a record split across two calls is rebuilt in order.
                int leftoverLength = leftover != null ? leftover.Length : 0;
                buffer = new PacketBuffer3(leftoverLength + count);
                if (leftoverLength > 0)
                {
                    buffer.WriteBytes(leftover);
                }
                buffer.WriteSegment(data, offset, count);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(syncRoot, 'Ƣ', 421);
            }
            try
            {
                ProcessIncoming(buffer);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // The error is caught first and handled outside the try, so HandleException reports it
            // exactly once before it is rethrown. An existing ProtocolException is rethrown as it
            // is, and any other exception is wrapped.
            if (error != null)
            {
                HandleException(error);
                if (error is ProtocolException)
                {
                    throw (ProtocolException)error;
                }
                throw new ProtocolException(error);
            }
            // A close_notify processed in this batch has set StateClosed, so the transport is told
            // to close after all complete records have been handled.
            if (handshakeState == StateClosed && transport != null)
            {
                transport.CloseHandler(true);
            }
        }

        /// <summary>
        /// Sends plaintext under readLock. After StateClosed, the bytes go to the transport exactly
        /// as given, without a record layer. Before the handshake ends, the call blocks by pumping
        /// transport callbacks.
        /// </summary>
        public void ReadDecryptedData(byte[] data, int offset, int count, int mode)
        {
            object syncRoot;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot = readLock, 'ě', 306);
            try
            {
                if (handshakeState == StateClosed && transport != null)
                {
                    transport.SendWithCount(data, offset, count, mode, count);
                    return;
                }
                while (IsHandshakeIncomplete())
                {
                    PumpCallbacks();
                }
                try
                {
                    SendApplicationData(data, offset, count, mode);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    if (ex is ProtocolException)
                    {
                        throw;
                    }
                    throw new ProtocolException(ex);
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(syncRoot, 'Ƶ', 434);
            }
        }

        public void SetLogger(IBlobHandler handler)
        {
            logger = handler;
        }

        public void SetEnforceCertificateCheck(bool value)
        {
            state.A = value;
        }

        /// <summary>
        /// Passes a non-fatal error to the transport's socket-error hook and, when the logger is a
        /// CipherRunner, to its OnError. Unlike HandleException, it does not signal that the
        /// handshake is finished.
        /// </summary>
        private void ReportError(int code, string message)
        {
            if (transport != null)
            {
                transport.OnSocketError(new ProtocolException(code, message));
            }
            if (logger != null)
            {
                CipherRunner runner = logger as CipherRunner;
                if (runner != null)
                {
                    runner.OnError(code, message);
                }
            }
        }

        /// <summary>
        /// Turns any exception into a ProtocolException and notifies the transport and a
        /// CipherRunner logger. While the connection is not established, it also ends the handshake
        /// through NotifyHandshakeComplete with that error.
        /// </summary>
        private void HandleException(Exception error)
        {
            ProtocolException protocolError;
            if (error is ProtocolException)
            {
                protocolError = (ProtocolException)error;
            }
            else
            {
                protocolError = new ProtocolException(error);
            }
            if (transport != null)
            {
                transport.OnSocketError(protocolError);
            }
            if (logger != null)
            {
                CipherRunner runner = logger as CipherRunner;
                if (runner != null)
                {
                    runner.OnError(protocolError.GetErrorCode(), ExceptionMessageReader.GetExceptionMessage<Exception>(error, 386, 465));
                }
            }
            if (handshakeState != StateEstablished)
            {
                NotifyHandshakeComplete(protocolError);
            }
        }

        private void Log(string message)
        {
            if (logger != null)
            {
                logger.AppendText(message);
            }
        }

        /// <summary>
        /// Without a logger, only CertStatusOk is accepted. With a logger, the one-element array
        /// starts with that default, and ValidateCredentials may flip it to accept or reject the
        /// certificate.
        /// </summary>
        private bool ValidateCertificate(byte[] data, Certificate certificate, uint status, string message)
        {
            if (logger != null)
            {
                bool[] accept = new bool[1];
                accept[0] = status == TlsConstants2.CertStatusOk;
                logger.ValidateCredentials(data, certificate.GetSubject(), certificate.GetIssuer(), message, accept);
                return accept[0];
            }
            return status == TlsConstants2.CertStatusOk;
        }

        /// <summary>
        /// A null error means success and is passed on that way from CompleteHandshake.
        /// transport.OnClosed is called in both the success and the error case.
        /// </summary>
        private void NotifyHandshakeComplete(ProtocolException error)
        {
            if (logger != null)
            {
                FirewallConnection connection = logger as FirewallConnection;
                if (connection != null)
                {
                    connection.OnSslComplete(error);
                }
            }
            if (transport != null)
            {
                transport.OnClosed();
            }
        }

        private void PumpCallbacks()
        {
            if (transport != null)
            {
                transport.ProcessCallbacks();
            }
        }

        /// <summary>
        /// Starts collecting records. It must be paired with FlushOutputBuffer, usually in a
        /// finally block, or the records never reach the transport.
        /// </summary>
        private void BeginOutputBuffering()
        {
            outputBuffer = new PacketBuffer3(16384);
        }

        private void FlushOutputBuffer()
        {
            // The field is cleared before SendRaw runs, so SendRaw writes the collected bytes
            // straight to the transport instead of appending them back into the same buffer.
            PacketBuffer3 buffered = outputBuffer;
            outputBuffer = null;
            SendRaw(buffered);
        }

        private void BeginHandshakeBuffering()
        {
            handshakeBuffer = new PacketBuffer3();
        }

        /// <summary>
        /// Sends every collected handshake message as one record that carries pending's protocol
        /// version. Clearing the field first makes later SendHandshakeMessage calls send directly
        /// until BeginHandshakeBuffering runs again.
        /// </summary>
        private void FlushHandshakeBuffer()
        {
            PacketBuffer3 buffered = handshakeBuffer;
            handshakeBuffer = null;
            SendRecord((byte)22, pending.ProtocolVersion, buffered);
        }

        /// <summary>
        /// Splits data into records of at most 16384 bytes; for example, 40000 bytes go out as
        /// 16384, 16384 and 7232. Mode 2 reports a copy of each chunk through OnSent, mode 3
        /// reports null, and other modes report nothing.
        /// </summary>
        private void SendApplicationData(byte[] data, int offset, int count, int mode)
        {
            int remaining = count;
            while (remaining > 0)
            {
                int chunk = MathHelper.ComputeMinimum(16384, remaining, 672, 678);
                // The check sits inside the loop, so a renegotiation that starts between chunks
                // holds back the remaining chunks until the new handshake finishes.
                while (IsHandshakeIncomplete())
                {
                    PumpCallbacks();
                }
                WriteRecord(23, current.ProtocolVersion, data, offset, chunk);
                if (mode == 2 && transport != null)
                {
                    transport.OnSent(DataCodec.SliceBytes(data, offset, chunk));
                }
                else if (mode == 3 && transport != null)
                {
                    transport.OnSent(null);
                }
                offset += chunk;
                remaining -= chunk;
            }
        }

        private void SendRecord(byte type, short version, PacketBuffer3 body)
        {
            WriteRecord(type, version, body.GetBuffer(), 0, body.GetLength());
        }

        /// <summary>
        /// Builds the 5-byte header (type, version, 2-byte length) plus the body. Once current has
        /// an active write cipher, the plaintext record goes through EncryptAndSend; before that it
        /// is sent as it is.
        /// </summary>
        private void WriteRecord(byte type, short version, byte[] data, int offset, int count)
        {
            PacketBuffer3 record = CreateRecordHeader(type, version);
            record.WriteUInt16(count);
            record.WriteSegment(data, offset, count);
            if (current != null && current.IsWriteCipherReady())
            {
                EncryptAndSend(new PacketBuffer3(record.ToArray()));
            }
            else
            {
                SendRaw(record);
            }
        }

        /// <summary>
        /// Patches the 24-bit length and then adds the message to the transcript before sending it.
        /// Hashes computed later therefore include it, while hashes computed before this call, such
        /// as the sender's own Finished value, do not.
        /// </summary>
        private void SendHandshakeMessage(PacketBuffer3 message)
        {
            SetHandshakeLength(message);
            handshakeMessages.WriteSegment(message.GetBuffer(), 0, message.GetLength());
            if (state.A && handshakeBuffer != null)
            {
                handshakeBuffer.WriteSegment(message.GetBuffer(), 0, message.GetLength());
            }
            else
            {
                SendRecord((byte)22, pending.ProtocolVersion, message);
            }
        }

        /// <summary>
        /// The length excludes the 4-byte header (one type byte and three length bytes) and is
        /// written at offset 1. For example, a 40-byte message stores 36.
        /// </summary>
        private void SetHandshakeLength(PacketBuffer3 message)
        {
            int length = message.GetLength() - 4;
            message.PutInt24At(1, length);
        }

        /// <summary>
        /// Re-reads the header from the plaintext record, appends the MAC computed with the next
        /// write sequence number, pads to the cipher block size and encrypts, and sends the result
        /// under a header with the new length.
        /// </summary>
        private void EncryptAndSend(PacketBuffer3 record)
        {
            byte type = record.ReadByte();
            short version = record.ReadInt16();
            int length = record.ReadInt16();
            PacketBuffer3 plain = new PacketBuffer3();
            int blockSize = current.WriteCipherState.Cipher.GetBlockSize();
            byte[] payload = record.ReadBytes(length);
            plain.WriteBytes(payload);
            long sequence = current.WriteCipherState.NextSequence();
            AppendMac(payload, plain, sequence, type);
            int plainLength = plain.GetLength();
            // With block size 16 and 37 bytes of payload plus MAC, (37+1)%16 is 6, so padding is
            // 10. Ten bytes of value 10 plus the length byte 10 give 48 bytes. When plainLength+1
            // is already a multiple, the formula yields blockSize, which is reset to 0.
            int padding = blockSize - (plainLength + 1) % blockSize;
            if (padding == blockSize)
            {
                padding = 0;
            }
            for (int i = 0; i < padding; i++)
            {
                plain.WriteByte(padding);
            }
            // The padding-length byte is always written, even when no padding bytes precede it, so
            // the receiver can always read the last byte as the padding count.
            plain.WriteByte(padding);
            byte[] encrypted = current.WriteCipherState.Cipher.Encrypt(plain.ToArray());
            PacketBuffer3 output = CreateRecordHeader(type, version);
            output.WriteUInt16(encrypted.Length);
            output.WriteBytes(encrypted);
            SendRaw(output);
        }

        /// <summary>
        /// Without an output buffer and without a transport, the record is dropped and nothing is
        /// sent.
        /// </summary>
        private void SendRaw(PacketBuffer3 record)
        {
            byte[] data = record.GetBuffer();
            int length = record.GetLength();
            if (outputBuffer == null)
            {
                if (transport != null)
                {
                    transport.SendWithCount(data, 0, length, 1, length);
                }
            }
            else
            {
                outputBuffer.WriteSegment(data, 0, length);
            }
        }

        /// <summary>
        /// Writes only the type and version; callers add the 2-byte length themselves, because for
        /// encrypted records it is known only after encryption.
        /// </summary>
        private PacketBuffer3 CreateRecordHeader(byte type, short version)
        {
            PacketBuffer3 record = new PacketBuffer3();
            record.AppendByte(type);
            record.WriteInt16(version);
            return record;
        }

        /// <summary>
        /// The 3-byte zero is a placeholder that SetHandshakeLength overwrites once the body is
        /// complete.
        /// </summary>
        private PacketBuffer3 CreateHandshakeHeader(byte type)
        {
            PacketBuffer3 message = new PacketBuffer3();
            message.AppendByte(type);
            message.WriteInt24(0);
            return message;
        }

        /// <summary>
        /// Handles one complete record from ExtractRecord. After StateClosed, the raw bytes, header
        /// included, go straight to the transport. Otherwise the record is decrypted when a read
        /// cipher is active and then dispatched by its content type.
        /// </summary>
        private void ProcessRecord(PacketBuffer3 record)
        {
            PacketBuffer3 packet = record;
            if (handshakeState == StateClosed)
            {
                DeliverToTransport(packet.GetBuffer(), 0, packet.GetLength());
                return;
            }
            if (current != null && current.IsReadCipherReady())
            {
                packet = DecryptRecord(packet);
            }
            byte contentType = 0;
            int version = current != null ? current.ProtocolVersion : pending != null ? pending.ProtocolVersion : GetDefaultVersion();
            int length = 0;
            // state.x holds the start of a handshake message cut off by the previous record. The
            // new record's payload, from offset 5 past its header, is appended to it and handled
            // as handshake data, whatever type the new header names.
            if (state.x != null)
            {
                byte[] combined = TlsConstants2.Concat(state.x, packet.ToArrayFrom(5));
                packet = new PacketBuffer3(combined);
                contentType = 22;
                length = combined.Length;
                state.x = null;
            }
            else
            {
                contentType = packet.ReadByte();
                version = packet.ReadInt16();
                length = packet.ReadInt16();
            }
            // Content types follow the record layer: 22 handshake, 21 alert, 20
            // change_cipher_spec, 23 application data.
            switch (contentType)
            {
                case 22:
                    ProcessHandshakeRecord(packet, length);
                    break;
                case 21:
                    ProcessAlert(packet);
                    break;
                case 20:
                    ProcessChangeCipherSpec();
                    break;
                case 23:
                    DeliverApplicationData(packet, length);
                    break;
                default:
                    // Only a server that is still waiting for the first hello treats an unknown
                    // first byte as an SSL 2.0-format ClientHello. It passes the original record
                    // as received, not the decrypted copy.
                    if (handshakeState == StateHelloSent)
                    {
                        ProcessSsl2Record(record);
                    }
                    else
                    {
                        throw new ProtocolException(ErrorHandshakeFailure, "SSL data packet with unknown Content Type");
                    }
                    break;
            }
        }

        /// <summary>
        /// The SSL 2.0 header is a 2-byte length whose top bit is a flag, removed by the mask
        /// 32767. For example, bytes 0x80 0x2E give 46. Only message type 1 (client hello) is
        /// accepted. The transcript starts fresh and holds the message body without the 2-byte
        /// header.
        /// </summary>
        private void ProcessSsl2Record(PacketBuffer3 record)
        {
            record.ResetPosition();
            int length = record.ReadInt16() & 32767;
            byte type = record.ReadByte();
            if (type != 1)
            {
                throw new ProtocolException(ErrorHandshakeFailure, "SSL 2.0 not supported");
            }
            handshakeMessages = new PacketBuffer3();
            AppendToHandshakeHash(type, record, 2, length);
            OnSsl2ClientHello(record);
        }

        /// <summary>
        /// Type 0 (HelloRequest) is the only message kept out of the transcript.
        /// </summary>
        private void AppendToHandshakeHash(byte type, PacketBuffer3 message, int offset, int length)
        {
            if (type != 0)
            {
                handshakeMessages.WriteSegment(message.GetBuffer(), offset, length);
            }
        }

        /// <summary>
        /// Decrypts a record, then checks the padding and MAC while collecting every mismatch in
        /// difference, and returns a plaintext record with the reduced length. The MAC check uses
        /// the next read sequence number, which is used up even when the check fails.
        /// </summary>
        private PacketBuffer3 DecryptRecord(PacketBuffer3 record)
        {
            PacketBuffer3 result = new PacketBuffer3();
            byte type = record.ReadByte();
            result.AppendByte(type);
            short version = record.ReadInt16();
            result.WriteInt16(version);
            int length = record.ReadInt16();
            byte[] encrypted = record.ReadBytes(length);
            byte[] decrypted = current.ReadCipherState.Cipher.Decrypt(encrypted);
            int decryptedLength = decrypted.Length;
            int macLength = current.ReadCipherState.Cipher.GetMacLength();
            // A result shorter than MAC length plus one padding byte cannot hold a valid record
            // and is rejected at once with fatal alert 20 (bad_record_mac).
            if (decryptedLength < macLength + 1)
            {
                SendAlert(2, 20);
                throw new ProtocolException(ErrorBadPadding, "Invalid MAC found in encrypted packet");
            }
            int padding = decrypted[decryptedLength - 1];
            int difference = 0;
            // A padding count larger than the space left after the MAC is marked as a failure, but
            // processing continues with padding 0 so that the MAC check still runs on a fixed
            // layout.
            if (padding > decryptedLength - 1 - macLength)
            {
                difference = 1;
                padding = 0;
            }
            // Only in this branch is each padding byte checked to equal the count. For example,
            // with 48 decrypted bytes and a last byte of 10, bytes 37 to 46 must each be 10.
            if (current.IsTls11OrLater())
            {
                for (int i = decryptedLength - 2; i > decryptedLength - 1 - padding; i--)
                {
                    difference |= decrypted[i] ^ padding;
                }
            }
            // Continuing the example with a 20-byte MAC: 48-1-10-20 gives 17 data bytes, and the
            // MAC is expected at bytes 17 to 36.
            int dataLength = decryptedLength - 1 - padding - macLength;
            long sequence = current.ReadCipherState.NextSequence();
            byte[] mac = ComputeMac(current.ReadCipherState, decrypted, 0, dataLength, sequence, type);
            if (mac == null || mac.Length < macLength)
            {
                difference = 1;
            }
            else
            {
                for (int i = 0; i < macLength; i++)
                {
                    difference |= decrypted[dataLength + i] ^ mac[i];
                }
            }
            // Padding and MAC failures end in the same alert and the same exception message.
            if (difference != 0)
            {
                SendAlert(2, 20);
                throw new ProtocolException(ErrorBadPadding, "Invalid MAC found in encrypted packet");
            }
            result.WriteUInt16(dataLength);
            result.WriteSegment(decrypted, 0, dataLength);
            return new PacketBuffer3(result.GetBuffer(), 0, result.GetLength());
        }

        /// <summary>
        /// Keeps the unconsumed tail of data in leftover for the next WriteData; a tail of zero
        /// bytes clears leftover.
        /// </summary>
        private void SaveRemainder(PacketBuffer3 data, int offset)
        {
            int remaining = data.GetLength() - offset;
            if (remaining == 0)
            {
                leftover = null;
            }
            else
            {
                leftover = data.ToArrayFrom(offset);
            }
        }

        /// <summary>
        /// Returns the next whole record starting at offset, or null after saving the tail when
        /// fewer than 5 header bytes or fewer than the declared length remain. For example, with
        /// 100 bytes left and a header length of 300, all 100 bytes are saved.
        /// </summary>
        private PacketBuffer3 ExtractRecord(PacketBuffer3 data, int offset)
        {
            int remaining = data.GetLength() - offset;
            if (remaining < 5)
            {
                SaveRemainder(data, offset);
                return null;
            }
            byte type = data.GetByteAt(offset);
            if (TlsConstants2.IsRecordContentType(type))
            {
                int length = data.GetInt16At(offset + 3);
                if (remaining < length + 5)
                {
                    SaveRemainder(data, offset);
                    return null;
                }
                return new PacketBuffer3(data.GetBuffer(), offset, length + 5);
            }
            // A client stops on bytes that do not start a record. A server instead reads a 2-byte
            // SSL 2.0 length from the start of data, masked to 15 bits, and returns that many
            // bytes plus the two header bytes.
            if (state.F)
            {
                throw new ProtocolException(ErrorUnrecognizedRecord, "Unrecognized SSL packet data received.");
            }
            int ssl2Length = data.GetInt16At(0) & 32767;
            if (remaining < ssl2Length + 2)
            {
                SaveRemainder(data, offset);
                return null;
            }
            return new PacketBuffer3(data.GetBuffer(), offset, ssl2Length + 2);
        }

        /// <summary>
        /// Processes complete records in arrival order until ExtractRecord returns null; by then
        /// ExtractRecord has stored any partial tail in leftover. An exception from ProcessRecord
        /// stops the loop, and the remaining records are not processed.
        /// </summary>
        private void ProcessIncoming(PacketBuffer3 data)
        {
            int offset = 0;
            bool more = true;
            while (more)
            {
                PacketBuffer3 record = ExtractRecord(data, offset);
                if (record != null && record.GetLength() != 0)
                {
                    offset += record.GetLength();
                    ProcessRecord(record);
                }
                else
                {
                    more = false;
                }
            }
        }

        /// <summary>
        /// Keeps application data in order. Queued plaintext is offered first; if the transport
        /// still refuses part of it, the new record is added behind the rest and nothing more is
        /// delivered. For example, with 5 queued bytes of which 2 are taken and a 10-byte record,
        /// 13 bytes stay queued.
        /// </summary>
        private void DeliverApplicationData(PacketBuffer3 record, int length)
        {
            // Without a transport, the decrypted data is discarded.
            if (transport == null)
            {
                return;
            }
            int delivered = 0;
            int position = record.GetPosition();
            byte[] buffer = record.GetBuffer();
            if (pendingPlaintext != null)
            {
                delivered = DeliverToTransport(pendingPlaintext, 0, pendingPlaintext.Length);
                if (delivered < pendingPlaintext.Length)
                {
                    PacketBuffer3 combined = new PacketBuffer3(pendingPlaintext.Length - delivered + length);
                    combined.WriteSegment(pendingPlaintext, delivered, pendingPlaintext.Length - delivered);
                    combined.WriteSegment(buffer, position, length);
                    pendingPlaintext = combined.GetBuffer();
                    return;
                }
            }
            delivered = DeliverToTransport(buffer, position, length);
            if (delivered < length)
            {
                pendingPlaintext = DataCodec.SliceBytes(buffer, position + delivered, length - delivered);
            }
            else
            {
                pendingPlaintext = null;
            }
        }

        /// <summary>
        /// ReceiveData returns how many bytes the transport took. Without a transport, the full
        /// count is reported as consumed.
        /// </summary>
        private int DeliverToTransport(byte[] data, int offset, int count)
        {
            if (transport != null)
            {
                return transport.ReceiveData(data, offset, count);
            }
            return count;
        }

        private void FlushPendingPlaintext()
        {
            if (transport != null && pendingPlaintext != null)
            {
                DeliverToTransport(pendingPlaintext, 0, pendingPlaintext.Length);
            }
        }

        /// <summary>
        /// Alert description 0 (close_notify) closes the connection at either level, after handing
        /// queued plaintext to the transport once. Any other fatal (level 2) alert also closes the
        /// connection and then throws, and warnings are only logged.
        /// </summary>
        private void ProcessAlert(PacketBuffer3 record)
        {
            byte level = record.ReadByte();
            byte description = record.ReadByte();
            string alertName = TlsConstants2.AlertDescriptionName(description);
            if (description == 0)
            {
                FlushPendingPlaintext();
                Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
                handshakeState = StateClosed;
            }
            else if (level == 2)
            {
                handshakeState = StateClosed;
                throw new ProtocolException(ErrorBadPadding, PathAndCryptoSupport.JoinPaths<string, string>("Received fatal alert: ", alertName, 409, 446));
            }
            else
            {
                Log(PathAndCryptoSupport.JoinPaths<string, string>("Warning Alert: ", alertName, 479, 504));
            }
        }

        /// <summary>
        /// Requires current to exist: the server creates it in SendServerHandshake, and the client
        /// sets it in SendChangeCipherSpec or on resumption. The pending read cipher is moved over
        /// first, and CopyFrom(pending) runs after that.
        /// </summary>
        private void ProcessChangeCipherSpec()
        {
            current.ReadCipherState = pending.ReadCipherState;
            current.ReadCipherState.Close();
            Log("ChangeCipherSpec message received. Switching read context");
            current.CopyFrom(pending);
        }

        /// <summary>
        /// Walks the handshake messages in one record. A message that fills the rest exactly is
        /// handled in place, a shorter one is copied out first, and a message that runs past the
        /// record end is saved in state.x. For example, with 100 bytes and a 36-byte body, 40 bytes
        /// are handled; if the next body is 80, the remaining 60 are saved.
        /// </summary>
        private void ProcessHandshakeRecord(PacketBuffer3 record, int length)
        {
            while (length > 0)
            {
                int position = record.GetPosition();
                int messageLength = record.GetInt24At(position + 1);
                int total = messageLength + 4;
                if (total == length)
                {
                    ProcessHandshakeMessage(record);
                    state.x = null;
                    length -= total;
                }
                else if (total < length)
                {
                    PacketBuffer3 message = new PacketBuffer3(record.ReadBytes(total));
                    ProcessHandshakeMessage(message);
                    state.x = null;
                    length -= total;
                }
                else
                {
                    state.x = record.ToArrayFrom(position);
                    length = 0;
                }
            }
        }

        /// <summary>
        /// position is taken before the header is read, so the transcript entry covers the whole
        /// message, its 4-byte header included.
        /// </summary>
        private void ProcessHandshakeMessage(PacketBuffer3 message)
        {
            int position = message.GetPosition();
            byte type = message.ReadByte();
            int length = message.ReadInt24();
            int total = length + 4;
            switch (type)
            {
                case 1:
                    handshakeMessages = new PacketBuffer3();
                    AppendToHandshakeHash(type, message, position, total);
                    OnClientHello(message, length);
                    break;
                case 2:
                    AppendToHandshakeHash(type, message, position, total);
                    OnServerHello(message, length);
                    break;
                case 11:
                    AppendToHandshakeHash(type, message, position, total);
                    OnCertificate(message, length);
                    break;
                case 12:
                    AppendToHandshakeHash(type, message, position, total);
                    OnServerKeyExchange(message, length);
                    break;
                case 13:
                    AppendToHandshakeHash(type, message, position, total);
                    OnCertificateRequest(message, length);
                    break;
                // CertificateVerify and Finished are checked before being added, because their
                // expected value covers the transcript only up to the message before them.
                case 15:
                    OnCertificateVerify(message, length);
                    AppendToHandshakeHash(type, message, position, total);
                    break;
                case 14:
                    AppendToHandshakeHash(type, message, position, total);
                    OnServerHelloDone(length);
                    break;
                case 16:
                    AppendToHandshakeHash(type, message, position, total);
                    OnClientKeyExchange(message, length);
                    // Keys are derived right after the server obtains the master secret, so they
                    // are ready when the client's ChangeCipherSpec arrives.
                    DeriveKeys(pending);
                    break;
                case 20:
                    OnFinished(message, length);
                    AppendToHandshakeHash(type, message, position, total);
                    // The side that has not yet sent its own Finished answers here. In a full
                    // handshake, that is the server, since the client already sent its Finished in
                    // OnServerHelloDone; in a resumed session, it is the client, since the server
                    // sent its Finished first in SendServerHandshake.
                    if ((state.F && sessionResumed) || (!state.F && !sessionResumed))
                    {
                        if (state.A)
                        {
                            BeginOutputBuffering();
                        }
                        SendChangeCipherSpec();
                        SendFinished(pending);
                        if (state.A)
                        {
                            FlushOutputBuffer();
                        }
                    }
                    CompleteHandshake();
                    break;
                case 0:
                    OnHelloRequest(message, length);
                    break;
                default:
                    Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected Handshake message: ", (object)type, 130, 143));
                    break;
            }
        }

        /// <summary>
        /// A renegotiation request is acted on only once the connection is established; at any
        /// other time it is only logged.
        /// </summary>
        private void OnHelloRequest(PacketBuffer3 message, int length)
        {
            Log("HelloRequest message received; server wants to renegotiate connection");
            if (handshakeState == StateEstablished)
            {
                SendClientHello();
            }
        }

        /// <summary>
        /// Accepted at StateHelloSent for the first handshake and at StateEstablished for
        /// renegotiation; UnexpectedMessage throws in every other state. The client's offered
        /// version stays in pending.CipherSuite, and ReadRsaClientKeyExchange later compares it
        /// with the first two pre-master bytes.
        /// </summary>
        private void OnClientHello(PacketBuffer3 message, int length)
        {
            Log("ClientHello message received");
            if (handshakeState != StateEstablished && handshakeState != StateHelloSent)
            {
                UnexpectedMessage("ClientHello");
            }
            pending = CreateContext();
            short version = message.ReadInt16();
            pending.CipherSuite = version;
            version = NegotiateVersion(version);
            pending.ProtocolVersion = version;
            // The 32-byte client random is stored in pending.SessionId, which is where the
            // master-secret and key-derivation code later reads it from.
            pending.SessionId = message.ReadBytes(32);
            byte[] sessionId = message.ReadBytes(message.ReadByte());
            CacheEntry2 cached = FindSession(sessionId);
            // An unknown or empty session id gets a fresh 32-byte id. A cached id is echoed back
            // to the client and later starts the resumption branch of SendServerHandshake.
            if (cached == null)
            {
                sessionId = NewSessionId();
            }
            int suiteCount = message.ReadInt16() / 2;
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = message.ReadInt16();
            }
            CipherSuite2 suite = CipherSuite2.SelectSuites(suites, localCertificate, state.h, state.O);
            if (suite == null)
            {
                SendAlert(2, 40);
                throw new ProtocolException(ErrorHandshakeFailure, "Could not agree on a cipher suite");
            }
            Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Choosing Cipher Suite ", suite, 792, 789));
            byte[] compressionMethods = message.ReadBytes(message.ReadByte());
            // The null compression method (0) must be in the list; otherwise the connection fails
            // with fatal alert 40 (handshake_failure). Any extensions after this list are not
            // read.
            int compression = -1;
            for (int i = 0; i < compressionMethods.Length; i++)
            {
                if (compressionMethods[i] == 0)
                {
                    compression = compressionMethods[i];
                    break;
                }
            }
            if (compression != 0)
            {
                SendAlert(2, 40);
                throw new ProtocolException(ErrorHandshakeFailure, "Could not agree on a compression method");
            }
            pending.ClientRandom = sessionId;
            pending.ReadCipherState.AssignCipher(suite);
            pending.ReadCipherState.SetLevel(compression);
            // The write state gets a clone of the suite, so the read and write directions keep
            // separate cipher objects.
            pending.WriteCipherState.AssignCipher(suite.Clone());
            pending.WriteCipherState.SetLevel(compression);
            SendServerHandshake(cached);
        }

        /// <summary>
        /// Handles an SSL 2.0-format hello for version 768 or higher. Cipher specs are 3 bytes
        /// each, the session id is always replaced by a new one, and resumption is never attempted.
        /// </summary>
        private void OnSsl2ClientHello(PacketBuffer3 message)
        {
            Log("ClientHello (SSL2) message received");
            short version = message.ReadInt16();
            if (version < 768)
            {
                throw new ProtocolException(ErrorHandshakeFailure, "SSL2 not supported");
            }
            pending = CreateContext();
            pending.CipherSuite = version;
            version = NegotiateVersion(version);
            pending.ProtocolVersion = version;
            int suiteCount = message.ReadInt16() / 3;
            int sessionIdLength = message.ReadInt16();
            int challengeLength = message.ReadInt16();
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = message.ReadInt24();
            }
            CipherSuite2 suite = CipherSuite2.SelectSuites(suites, localCertificate, state.h, state.O);
            if (suite == null)
            {
                SendAlert(2, 40);
                throw new ProtocolException(ErrorHandshakeFailure, "Could not agree on a cipher suite");
            }
            Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Choosing Cipher Suite ", suite, 271, 258));
            byte[] sessionId = message.ReadBytes(sessionIdLength);
            sessionId = NewSessionId();
            byte[] challenge = message.ReadBytes(challengeLength);
            // The challenge must be at least 16 bytes. A shorter-than-32 challenge is
            // right-aligned in 32 zero bytes; for example, 16 bytes land at offset 16. A longer
            // one keeps only its last 32 bytes.
            if (challengeLength < 16)
            {
                throw new ProtocolException(ErrorHandshakeFailure, "SSL2 ClientHello challenge too short");
            }
            if (challengeLength >= 16 && challengeLength < 32)
            {
                byte[] padded = new byte[32];
                ArrayUtil.A(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
                challenge = padded;
            }
            else if (challengeLength > 32)
            {
                byte[] trimmed = new byte[32];
                ArrayUtil.A(challenge, challenge.Length - trimmed.Length, trimmed, 0, trimmed.Length);
                challenge = trimmed;
            }
            pending.ClientRandom = sessionId;
            pending.SessionId = challenge;
            pending.ReadCipherState.AssignCipher(suite);
            pending.WriteCipherState.AssignCipher(suite);
            pending.ReadCipherState.SetLevel(0);
            pending.WriteCipherState.SetLevel(0);
            SendServerHandshake(null);
        }

        /// <summary>
        /// Sends the server's first flight after ServerHello. With a cached session, it sets
        /// pending.ServerRandom from the cache, derives keys, and sends ChangeCipherSpec and
        /// Finished at once. Otherwise it sends the optional Certificate, ServerKeyExchange and
        /// CertificateRequest, then ServerHelloDone.
        /// </summary>
        private void SendServerHandshake(CacheEntry2 cached)
        {
            if (state.A)
            {
                BeginHandshakeBuffering();
            }
            try
            {
                SendServerHello(pending);
                handshakeState = StateServerDone;
                // current must exist before the client's ChangeCipherSpec arrives, because
                // ProcessChangeCipherSpec writes into it.
                if (current == null)
                {
                    current = CreateContext();
                }
                if (cached != null)
                {
                    pending.ServerRandom = cached.GetSignature();
                    sessionResumed = true;
                    DeriveKeys(pending);
                    // The handshake record collected so far must go out before the
                    // ChangeCipherSpec record, which is not part of handshakeBuffer. Collection
                    // then restarts so that Finished is sent by the final flush.
                    if (state.A)
                    {
                        FlushHandshakeBuffer();
                        BeginHandshakeBuffering();
                    }
                    SendChangeCipherSpec();
                    SendFinished(pending);
                }
                else
                {
                    // When handshake messages are not being collected into one record, the
                    // separate records are collected into outputBuffer instead and flushed
                    // together in the finally block.
                    if (handshakeBuffer == null)
                    {
                        BeginOutputBuffering();
                    }
                    try
                    {
                        if (localCertificate != null && !pending.ReadCipherState.Cipher.IsAnonymous())
                        {
                            SendCertificate();
                        }
                        SendServerKeyExchange();
                        if (state.O && !pending.ReadCipherState.Cipher.IsAnonymous())
                        {
                            SendCertificateRequest();
                        }
                        SendServerHelloDone();
                    }
                    finally
                    {
                        if (handshakeBuffer == null)
                        {
                            FlushOutputBuffer();
                        }
                    }
                }
            }
            finally
            {
                if (state.A)
                {
                    FlushHandshakeBuffer();
                }
            }
        }

        /// <summary>
        /// Accepted only at StateNone, right after this client's hello. The 32-byte server random
        /// goes to pending.MasterSecret and the session id to pending.ClientRandom; length is
        /// reduced by each field so that extension bytes can be detected. For example, 70 bytes
        /// with a 32-byte id leave 70-2-32-33-3 = 0, so there are no extensions.
        /// </summary>
        private void OnServerHello(PacketBuffer3 message, int length)
        {
            Log("ServerHello message received");
            if (handshakeState != StateNone)
            {
                UnexpectedMessage("ServerHello");
            }
            short version = message.ReadInt16();
            length -= 2;
            pending.MasterSecret = message.ReadBytes(32);
            length -= 32;
            byte[] sessionId = message.ReadBytes(message.ReadByte());
            length -= sessionId.Length + 1;
            int suiteId = message.ReadInt16();
            byte compression = message.ReadByte();
            length -= 3;
            pending.ProtocolVersion = version;
            pending.ClientRandom = sessionId;
            pending.ReadCipherState.SelectCipher(suiteId);
            pending.ReadCipherState.SetLevel(compression);
            pending.WriteCipherState.SelectCipher(suiteId);
            pending.WriteCipherState.SetLevel(compression);
            if (length > 0)
            {
                int extensionsLength = message.ReadInt16();
                if (extensionsLength > 0)
                {
                    message.ReadBytes(extensionsLength);
                }
            }
            Log(Asn1BitString.JoinValues<object, object, object>("Selected ", pending.ReadCipherState.Cipher, " cipher suite", 992, 896));
            handshakeState = StateHelloWait;
            sessionResumed = false;
            // When the server echoes the offered session id, CreateContext has already put the
            // cached master secret in pending.ServerRandom. Keys are then derived at once and the
            // state moves straight to StateServerDone, ready for the server's ChangeCipherSpec and
            // Finished.
            if (session != null && sessionId.Length > 0)
            {
                if (session.SamePayload(sessionId))
                {
                    handshakeState = StateServerDone;
                    DeriveKeys(pending);
                    if (current == null)
                    {
                        current = pending;
                    }
                    else
                    {
                        current.CopyFrom(pending);
                    }
                    sessionResumed = true;
                    Log("Resuming previous SSL session.");
                }
            }
        }

        /// <summary>
        /// The client expects this at StateHelloWait and the server at StateCertificateWait. Only
        /// the first non-empty certificate in the list is read and stored in
        /// pending.LocalCertificate; the rest of the chain is left unread.
        /// </summary>
        private void OnCertificate(PacketBuffer3 message, int length)
        {
            Log("Certificate message received");
            if ((state.F && handshakeState != StateHelloWait) || (!state.F && handshakeState != StateCertificateWait))
            {
                UnexpectedMessage("Certificate");
            }
            int listLength = message.ReadInt24();
            int read = 0;
            while (read < listLength)
            {
                int certificateLength = message.ReadInt24();
                read += 3;
                if (certificateLength > 0)
                {
                    byte[] encoded = message.ReadBytes(certificateLength);
                    Certificate certificate = new Certificate(encoded);
                    read += certificateLength;
                    pending.LocalCertificate = certificate;
                    break;
                }
            }
            // A server that set SetRequireClientCertificate rejects an empty certificate list; the
            // client sends such a list from SendCertificate when it has no certificate of its own.
            if (pending.LocalCertificate == null && !state.F && state.O)
            {
                throw new ProtocolException(ErrorUnrecognizedRecord, "Client did not send any certificates and SSLAuthenticateClients is true");
            }
            VerifyPeerCertificate(pending.LocalCertificate);
            if (!state.F)
            {
                handshakeState = StateKeyExchange;
            }
        }

        /// <summary>
        /// Verifies the client's signature over the transcript up to the previous message. The
        /// IsTls10 branch uses the SSL 3.0 construction keyed with the master secret from
        /// pending.ServerRandom, and the other branch uses a combined MD5SHA1 digest. Success moves
        /// the server to StateServerDone.
        /// </summary>
        private void OnCertificateVerify(PacketBuffer3 message, int length)
        {
            Log("CertificateVerify message received");
            if (handshakeState != StateKeyExchange)
            {
                UnexpectedMessage("CertificateVerify");
            }
            byte[] signature = message.ReadBytes(message.ReadInt16());
            byte[] messages = GetHandshakeMessages();
            byte[] hash = null;
            if (pending.IsTls10())
            {
                hash = ComputeSsl3Hash(null, pending.ServerRandom, messages);
            }
            else
            {
                hash = HashComputer.C<HashAlgorithm>(CryptoHelper2.CreateHashAlgorithm("MD5SHA1"), messages, 362, 319);
            }
            if (!pending.VerifySignature(hash, signature))
            {
                Log("Could not validate client certificate verify message");
                throw new ProtocolException(ErrorUnrecognizedRecord, "Could not verify certificate verify signature");
            }
            handshakeState = StateServerDone;
        }

        private void OnServerKeyExchange(PacketBuffer3 message, int length)
        {
            Log("ServerKeyExchange message received");
            if (handshakeState != StateHelloWait)
            {
                UnexpectedMessage("ServerKeyExchange");
            }
            // Key exchange values 1 and 2 carry RSA parameters, and every other value is read as
            // Diffie-Hellman parameters.
            switch (pending.ReadCipherState.Cipher.GetKeyExchange())
            {
                case 1:
                case 2:
                    ReadRsaServerKeyExchange(message, length);
                    break;
                default:
                    ReadDhServerKeyExchange(message, length);
                    break;
            }
        }

        /// <summary>
        /// The certificate types and CA names are read only to skip over them. Setting
        /// pending.ExtendedMaster is what makes OnServerHelloDone send Certificate and
        /// CertificateVerify.
        /// </summary>
        private void OnCertificateRequest(PacketBuffer3 message, int length)
        {
            Log("CertificateRequest message received");
            if (handshakeState != StateHelloWait)
            {
                UnexpectedMessage("CertificateRequest");
            }
            int typeCount = message.ReadByte();
            int[] types = new int[typeCount];
            for (int i = 0; i < typeCount; i++)
            {
                types[i] = message.ReadByte();
            }
            int authoritiesLength = message.ReadInt16();
            message.ReadBytes(authoritiesLength);
            pending.ExtendedMaster = true;
        }

        /// <summary>
        /// Reads p, g and the server public value, each with a 2-byte length prefix. The signature
        /// covers exactly the bytes from start to end. Anonymous suites skip the signature check,
        /// and the agreement stays in pending.Cipher for SendDhClientKeyExchange.
        /// </summary>
        private void ReadDhServerKeyExchange(PacketBuffer3 message, int length)
        {
            KeyAgreement agreement = KeyAgreement.CreateFirstExchange();
            int start = message.GetPosition();
            agreement.SetModulus(message.ReadBytes(message.ReadInt16()));
            agreement.SetExponent(message.ReadBytes(message.ReadInt16()));
            agreement.SetSecondResultBytes(message.ReadBytes(message.ReadInt16()));
            int end = message.GetPosition();
            byte[] parameters = message.ReadSegment(start, end - start);
            if (!pending.ReadCipherState.Cipher.IsAnonymous())
            {
                VerifyKeyExchangeSignature(parameters, message);
            }
            pending.Cipher = agreement;
        }

        /// <summary>
        /// Reads the modulus and exponent with 2-byte length prefixes. The signature over those
        /// exact bytes is checked before the key is stored in pending.
        /// </summary>
        private void ReadRsaServerKeyExchange(PacketBuffer3 message, int length)
        {
            RSAParameters parameters = default(RSAParameters);
            int start = message.GetPosition();
            parameters.Modulus = message.ReadBytes(message.ReadInt16());
            parameters.Exponent = message.ReadBytes(message.ReadInt16());
            int end = message.GetPosition();
            byte[] signed = message.ReadSegment(start, end - start);
            VerifyKeyExchangeSignature(signed, message);
            pending.SetRsaParameters(parameters);
        }

        /// <summary>
        /// Builds the client's whole reply in one output buffer: Certificate when requested,
        /// ClientKeyExchange, CertificateVerify when requested, then ChangeCipherSpec and Finished.
        /// The finally block sends whatever was built even if a step throws. StateServerDone is
        /// what allows the server's Finished to be accepted.
        /// </summary>
        private void OnServerHelloDone(int length)
        {
            Log("ServerHelloDone message received");
            handshakeState = StateServerDone;
            BeginOutputBuffering();
            try
            {
                if (pending.ExtendedMaster)
                {
                    SendCertificate();
                }
                SendClientKeyExchange();
                if (pending.ExtendedMaster)
                {
                    SendCertificateVerify();
                }
                SendChangeCipherSpec();
                SendFinished(pending);
            }
            finally
            {
                FlushOutputBuffer();
            }
        }

        /// <summary>
        /// The expected value uses the peer's label (GetFinishedLabel(false)) over the transcript,
        /// which does not yet include this message. Each byte difference is collected instead of
        /// stopping at the first one, and a value shorter than expected fails. A mismatch sends
        /// fatal alert 40.
        /// </summary>
        private void OnFinished(PacketBuffer3 message, int length)
        {
            if (handshakeState != StateServerDone)
            {
                UnexpectedMessage("Finished");
            }
            byte[] received = message.ReadBytes(length);
            byte[] label = current.GetFinishedLabel(false);
            byte[] expected = ComputeFinishedHash(current, label);
            int difference = received.Length < expected.Length ? 1 : 0;
            for (int i = 0; i < expected.Length && i < received.Length; i++)
            {
                difference |= expected[i] ^ received[i];
            }
            if (difference != 0)
            {
                SendAlert(2, 40);
                throw new ProtocolException(ErrorBadPadding, "Could not verify the Finished message received");
            }
            Log("Finished message received and verified successfully");
        }

        /// <summary>
        /// Allowed at StateServerDone, after the server flight, and at StateKeyExchange, after a
        /// client Certificate. The key exchange type chooses between the RSA and DH readers.
        /// </summary>
        private void OnClientKeyExchange(PacketBuffer3 message, int length)
        {
            if (handshakeState != StateServerDone && handshakeState != StateKeyExchange)
            {
                UnexpectedMessage("ClientKeyExchange");
            }
            switch (pending.ReadCipherState.Cipher.GetKeyExchange())
            {
                case 1:
                case 2:
                    ReadRsaClientKeyExchange(message, length);
                    break;
                default:
                    ReadDhClientKeyExchange(message, length);
                    break;
            }
        }

        /// <summary>
        /// In the IsTls11OrLater branch, the ciphertext has a 2-byte length prefix; otherwise it
        /// fills the whole message body. The recovered pre-master secret must start with the
        /// version the client offered; for example, 769 gives bytes 0x03 and 0x01.
        /// </summary>
        private void ReadRsaClientKeyExchange(PacketBuffer3 message, int length)
        {
            Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");
            int encryptedLength = length;
            if (pending.IsTls11OrLater())
            {
                encryptedLength = message.ReadInt16();
            }
            byte[] encrypted = message.ReadBytes(encryptedLength);
            byte[] preMaster = pending.EncryptWithPublicKey(encrypted);
            byte major = (byte)(pending.CipherSuite >> 8);
            byte minor = (byte)(pending.CipherSuite & 255);
            // On a mismatch, 48 random bytes replace the value and the handshake goes on. The
            // master secret then differs from the client's, and the failure shows up as a Finished
            // mismatch.
            if (preMaster[0] != major || preMaster[1] != minor)
            {
                preMaster = CryptoHelper2.GenerateRandomBytes(48);
                Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
            }
            GenerateMasterSecret(preMaster);
            Wipe(preMaster);
        }

        /// <summary>
        /// An empty public value would mean a fixed-DH client certificate, and both such cases are
        /// rejected. The shared secret has its leading zero stripped before use and is zeroed
        /// afterwards.
        /// </summary>
        private void ReadDhClientKeyExchange(PacketBuffer3 message, int length)
        {
            Log("ClientKeyExchange with client's diffie-hellman public key received");
            byte[] publicValue = message.ReadBytes(message.ReadInt16());
            if (publicValue.Length == 0)
            {
                if (pending.LocalCertificate == null)
                {
                    throw new ProtocolException(ErrorUnrecognizedRecord, "Client has no certificate and didn't provide DH keys");
                }
                throw new ProtocolException(ErrorHandshakeFailure, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
            }
            pending.Cipher.SetSecondResultBytes(publicValue);
            byte[] sharedSecret = pending.Cipher.GetSharedSecret();
            GenerateMasterSecret(TlsContext.StripLeadingZero(sharedSecret));
            Wipe(sharedSecret);
        }

        /// <summary>
        /// Logs the negotiated parameters; the IsTls10 branch is labelled SSL3. Cipher strength is
        /// the key length times 8, so a 16-byte key shows as 128. The transcript is then dropped,
        /// the state becomes StateEstablished, and a null error is reported as success.
        /// </summary>
        private void CompleteHandshake()
        {
            string summary = "Negotiated SSL parameters:";
            summary = TransferPump.ReplaceText<string, string, string>(summary, " Protocol: ", current.IsTls10() ? "SSL3" : "TLS1", '˼', '˷');
            CipherSuite2 suite = current.ReadCipherState.Cipher;
            object[] parts = new object[5];
            parts[0] = summary;
            parts[1] = " Cipher: ";
            parts[2] = suite.GetCipherName();
            parts[3] = " Cipher strength: ";
            parts[4] = suite.GetKeyLength() * 8;
            summary = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 373, 'Ķ');
            summary = TransferPump.ReplaceText<string, string, string>(summary, " Hash: ", suite.GetHashName(), '˶', '˽');
            summary = TransferPump.ReplaceText<string, string, string>(summary, " Hash Strength: ", DataCodec.FormatLongBytes(suite.GetMacLength(), 4), 'ͺ', 'ͱ');
            summary = TransferPump.ReplaceText<string, string, string>(summary, " Key exchange: ", suite.GetKeyExchangeName(), '̢', '̩');
            summary = Asn1BitString.JoinValues<object, object, object>(summary, " Key exchange strength: ", (object)current.GetKeyLength(), 716, 684);
            Log(summary);
            handshakeMessages = null;
            handshakeState = StateEstablished;
            NotifyHandshakeComplete(null);
        }

        /// <summary>
        /// Sends fatal alert 10 (unexpected_message) and always throws; the handlers rely on that
        /// throw to stop processing the bad message.
        /// </summary>
        private void UnexpectedMessage(string messageName)
        {
            SendAlert(2, 10);
            Log(TransferPump.ReplaceText<string, string, string>("Unexpected ", messageName, " message received from peer. Aborting.", 'ɽ', 'ɶ'));
            throw new ProtocolException(ErrorUnrecognizedRecord, messageName);
        }

        /// <summary>
        /// Starts a new handshake: StateNone, no partial handshake data, a new transcript, and a
        /// new pending context. The version from GetDefaultVersion is stored in
        /// pending.CipherSuite, and SendRsaClientKeyExchange later writes it into the pre-master
        /// secret.
        /// </summary>
        private void SendClientHello()
        {
            handshakeState = StateNone;
            state.x = null;
            handshakeMessages = new PacketBuffer3();
            pending = CreateContext();
            PacketBuffer3 hello = CreateHandshakeHeader((byte)1);
            pending.CipherSuite = GetDefaultVersion();
            hello.WriteInt16(pending.CipherSuite);
            hello.WriteBytes(pending.SessionId);
            // pending.ClientRandom is non-null only when CreateContext picked up a resumable
            // session or an earlier context; its bytes are sent as the session id to ask for
            // resumption.
            if (pending.ClientRandom != null)
            {
                hello.WriteByte(pending.ClientRandom.Length);
                hello.WriteBytes(pending.ClientRandom);
            }
            else
            {
                hello.WriteByte(0);
            }
            int[] suites = CipherSuite2.ParseIds(state.h);
            hello.WriteUInt16(suites.Length * 2);
            for (int i = 0; i < suites.Length; i++)
            {
                hello.WriteUInt16(suites[i]);
            }
            // One compression method, 0 (null), which is the only method OnClientHello accepts on
            // the server side.
            hello.WriteByte(1);
            hello.WriteByte(0);
            PacketBuffer3 extensions = BuildExtensions();
            if (extensions.GetLength() > 0)
            {
                hello.WriteUInt16(extensions.GetLength());
                hello.WriteBytes(extensions.ToArray());
            }
            SendHandshakeMessage(hello);
            Log("ClientHello message sent");
        }

        /// <summary>
        /// Adds a server_name extension (type 0) only when the target host is a DNS name. The three
        /// lengths nest: for an 11-byte name, the extension length is 16, the list length is 14,
        /// and the name type byte 0 is followed by the 2-byte name length 11.
        /// </summary>
        private PacketBuffer3 BuildExtensions()
        {
            PacketBuffer3 extensions = new PacketBuffer3();
            if (IsDnsName(state.J))
            {
                byte[] hostName = DataCodec.EncodeDefaultAlt(state.J);
                extensions.WriteUInt16(0);
                extensions.WriteUInt16(hostName.Length + 1 + 2 + 2);
                extensions.WriteUInt16(hostName.Length + 1 + 2);
                extensions.WriteByte(0);
                extensions.WriteUInt16(hostName.Length);
                extensions.WriteBytes(hostName);
            }
            return extensions;
        }

        /// <summary>
        /// Echoes the fields filled in by OnClientHello: version, the 32-byte server random from
        /// CreateContext (kept in MasterSecret), the session id held in ClientRandom, the chosen
        /// suite id and the compression level.
        /// </summary>
        private void SendServerHello(TlsContext context)
        {
            PacketBuffer3 hello = CreateHandshakeHeader((byte)2);
            hello.WriteInt16(context.ProtocolVersion);
            hello.WriteBytes(context.MasterSecret);
            hello.WriteByte(context.ClientRandom.Length);
            hello.WriteBytes(context.ClientRandom);
            hello.WriteUInt16(context.ReadCipherState.Cipher.GetId());
            hello.WriteByte(context.ReadCipherState.GetLevel());
            SendHandshakeMessage(hello);
            Log("ServerHello message sent");
        }

        private void SendServerHelloDone()
        {
            PacketBuffer3 message = CreateHandshakeHeader((byte)14);
            SendHandshakeMessage(message);
            Log("ServerHelloDone message sent");
        }

        /// <summary>
        /// Requests certificate types 1 and 2 (rsa_sign and dss_sign). Then comes a 2-byte
        /// placeholder that is patched with the total size of the length-prefixed CA names; for
        /// example, names of 50 and 70 bytes give 124. StateCertificateWait lets OnCertificate
        /// accept the client's reply.
        /// </summary>
        private void SendCertificateRequest()
        {
            PacketBuffer3 request = CreateHandshakeHeader((byte)13);
            request.WriteByte(2);
            request.WriteByte(1);
            request.WriteByte(2);
            DistinguishedNameCodec codec = new DistinguishedNameCodec();
            UntypedList authorities = codec.BuildDistinguishedNameList();
            int lengthPosition = request.GetPosition();
            request.WriteUInt16(0);
            int total = 0;
            for (int i = 0; i < authorities.CountItems(); i++)
            {
                byte[] name = (byte[])authorities.PeekAt(i);
                request.WriteUInt16(name.Length);
                request.WriteBytes(name);
                total += name.Length + 2;
            }
            request.PutInt16At(lengthPosition, total);
            SendHandshakeMessage(request);
            handshakeState = StateCertificateWait;
            Log("CertificateRequest message sent");
        }

        /// <summary>
        /// The ChangeCipherSpec record (type 20, body 1) is sent before the write cipher switches,
        /// so it still goes out under the old state and only later records use the new keys.
        /// </summary>
        private void SendChangeCipherSpec()
        {
            PacketBuffer3 message = new PacketBuffer3();
            message.WriteByte(1);
            SendRecord((byte)20, pending.ProtocolVersion, message);
            // The client keeps the new session as its resumable session tagged with the target
            // host, and the server stores it in the cache for FindSession.
            if (state.F)
            {
                session = pending.GetRandomPair();
                session.SetKey(state.J);
            }
            else
            {
                StoreSession(pending.GetRandomPair());
            }
            // The server always makes pending current here. The client does so only when current
            // is still null, because ProcessChangeCipherSpec already copied pending into it.
            if (!state.F || current == null)
            {
                current = pending;
            }
            current.WriteCipherState = pending.WriteCipherState;
            current.WriteCipherState.Close();
            Log("ChangeCipherSpec message sent. Switching write context");
        }

        /// <summary>
        /// Uses this side's own label (GetFinishedLabel(true)). The value covers the transcript
        /// before this message; SendHandshakeMessage then adds the message, so the peer's check and
        /// any later answer match.
        /// </summary>
        private void SendFinished(TlsContext context)
        {
            byte[] label = context.GetFinishedLabel(true);
            PacketBuffer3 finished = CreateHandshakeHeader((byte)20);
            finished.WriteBytes(ComputeFinishedHash(context, label));
            SendHandshakeMessage(finished);
            Log("Finished message sent");
        }

        /// <summary>
        /// Levels are 1 for warning and 2 for fatal. The version comes from pending when it exists
        /// and from current otherwise.
        /// </summary>
        private void SendAlert(int level, int description)
        {
            PacketBuffer3 alert = new PacketBuffer3(2);
            alert.WriteByte(level);
            alert.WriteByte(description);
            short version = pending != null ? pending.ProtocolVersion : current.ProtocolVersion;
            SendRecord((byte)21, version, alert);
        }

        private byte[] GetHandshakeMessages()
        {
            return handshakeMessages.ToArray();
        }

        /// <summary>
        /// Sends localCertificate's chain, or an empty list when there is none. If the chain cannot
        /// be built, the error is reported and the single certificate is sent instead.
        /// </summary>
        private void SendCertificate()
        {
            PacketBuffer3 message = CreateHandshakeHeader((byte)11);
            if (localCertificate == null)
            {
                message.WriteInt24(0);
            }
            else
            {
                PacketBuffer3 chain = new PacketBuffer3();
                Certificate[] certificates = null;
                try
                {
                    certificates = localCertificate.GetChain();
                }
                catch (ProtocolException)
                {
                    ReportError(ErrorCertificateChain, "Could not get certificate chain for our certificate");
                    certificates = new Certificate[1];
                    certificates[0] = localCertificate;
                }
                for (int i = 0; i < certificates.Length; i++)
                {
                    // The last entry of a chain with more than one certificate is skipped; for
                    // example, a chain of 3 sends the first two, and a chain of 1 still sends its
                    // only certificate. Entries with no encoded bytes are skipped as well.
                    if (i == certificates.Length - 1 && i > 0)
                    {
                        break;
                    }
                    byte[] encoded = certificates[i].GetNativeBytes();
                    if (encoded != null && encoded.Length > 0)
                    {
                        chain.WriteInt24(encoded.Length);
                        chain.WriteBytes(encoded);
                    }
                }
                message.WriteInt24(chain.GetLength());
                message.WriteSegment(chain.GetBuffer(), 0, chain.GetLength());
            }
            SendHandshakeMessage(message);
            Log("Certificate sent to peer");
        }

        /// <summary>
        /// Key exchange type 2 sends ephemeral RSA parameters only when HasLargeRsaKey holds. Types
        /// 5 to 10 send Diffie-Hellman parameters, and other types send no ServerKeyExchange at
        /// all.
        /// </summary>
        private void SendServerKeyExchange()
        {
            int keyExchange = pending.ReadCipherState.Cipher.GetKeyExchange();
            switch (keyExchange)
            {
                case 2:
                    if (pending.HasLargeRsaKey())
                    {
                        SendRsaServerKeyExchange();
                    }
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    SendDhServerKeyExchange();
                    break;
            }
        }

        /// <summary>
        /// The default RSA parameters are also stored in pending so that the client's encrypted
        /// pre-master secret can be processed with them. The 4 extra capacity bytes are the two
        /// 2-byte length prefixes.
        /// </summary>
        private void SendRsaServerKeyExchange()
        {
            RSAParameters parameters = TlsContext.GetDefaultRsaParameters();
            byte[] modulus = TlsContext.StripLeadingZero(parameters.Modulus);
            byte[] exponent = TlsContext.StripLeadingZero(parameters.Exponent);
            pending.SetRsaParameters(parameters);
            PacketBuffer3 keys = new PacketBuffer3(modulus.Length + exponent.Length + 4);
            keys.WriteUInt16(modulus.Length);
            keys.WriteBytes(modulus);
            keys.WriteUInt16(exponent.Length);
            keys.WriteBytes(exponent);
            byte[] signed = keys.ToArray();
            PacketBuffer3 message = CreateHandshakeHeader((byte)12);
            message.WriteBytes(signed);
            byte[] signature = SignKeyExchange(signed);
            message.WriteUInt16(signature.Length);
            message.WriteBytes(signature);
            SendHandshakeMessage(message);
            Log("ServerKeyExchange message with ephemeral RSA keys sent");
        }

        /// <summary>
        /// The group is chosen by whether the suite is export grade. The 6 extra bytes are the
        /// three 2-byte length prefixes. Anonymous suites send no signature, and the agreement
        /// stays in pending.Cipher for ReadDhClientKeyExchange.
        /// </summary>
        private void SendDhServerKeyExchange()
        {
            KeyAgreement agreement = KeyAgreement.CreateSecondExchange();
            agreement.SelectGroup(pending.ReadCipherState.Cipher.IsExportGrade());
            byte[] modulus = TlsContext.StripLeadingZero(agreement.GetModulus());
            byte[] exponent = agreement.GetExponent();
            byte[] publicValue = TlsContext.StripLeadingZero(agreement.GetPublicValue());
            PacketBuffer3 keys = new PacketBuffer3(modulus.Length + exponent.Length + publicValue.Length + 6);
            keys.WriteUInt16(modulus.Length);
            keys.WriteBytes(modulus);
            keys.WriteUInt16(exponent.Length);
            keys.WriteBytes(exponent);
            keys.WriteUInt16(publicValue.Length);
            keys.WriteBytes(publicValue);
            byte[] signed = keys.ToArray();
            PacketBuffer3 message = CreateHandshakeHeader((byte)12);
            message.WriteBytes(signed);
            if (!pending.ReadCipherState.Cipher.IsAnonymous())
            {
                byte[] signature = SignKeyExchange(signed);
                message.WriteUInt16(signature.Length);
                message.WriteBytes(signature);
            }
            pending.Cipher = agreement;
            SendHandshakeMessage(message);
            Log("ServerKeyExchange message with Diffie-Hellman keys sent");
        }

        /// <summary>
        /// Keys can only be derived after the chosen exchange has put the master secret into
        /// pending.ServerRandom, so DeriveKeys must follow the switch.
        /// </summary>
        private void SendClientKeyExchange()
        {
            switch (pending.WriteCipherState.Cipher.GetKeyExchange())
            {
                case 1:
                case 2:
                    SendRsaClientKeyExchange();
                    break;
                default:
                    SendDhClientKeyExchange();
                    break;
            }
            DeriveKeys(pending);
        }

        /// <summary>
        /// The 48-byte pre-master secret starts with the offered version, for example 0x03 0x01 for
        /// 769, which is what the server checks. The master secret is computed before encryption,
        /// and the plaintext copy is zeroed after sending.
        /// </summary>
        private void SendRsaClientKeyExchange()
        {
            byte[] preMaster = CryptoHelper2.GenerateRandomBytes(48);
            preMaster[0] = (byte)(pending.CipherSuite >> 8);
            preMaster[1] = (byte)(pending.CipherSuite & 255);
            GenerateMasterSecret(preMaster);
            PacketBuffer3 message = CreateHandshakeHeader((byte)16);
            pending.WriteEncryptedPreMaster(preMaster, message);
            SendHandshakeMessage(message);
            Log("ClientKeyExchange message with encrypted pre-master-secret sent");
            Wipe(preMaster);
        }

        private void SendDhClientKeyExchange()
        {
            pending.Cipher.GenerateKey();
            byte[] publicValue = pending.Cipher.GetPublicValue();
            PacketBuffer3 message = CreateHandshakeHeader((byte)16);
            // An odd-length public value is sent without its first byte; for example, 129 bytes go
            // out as 128 bytes starting at offset 1.
            if ((publicValue.Length & 1) != 0)
            {
                message.WriteUInt16(publicValue.Length - 1);
                message.WriteSegment(publicValue, 1, publicValue.Length - 1);
            }
            else
            {
                message.WriteUInt16(publicValue.Length);
                message.WriteBytes(publicValue);
            }
            SendHandshakeMessage(message);
            Log("ClientKeyExchange message with Diffie-Hellman public key sent");
            byte[] sharedSecret = pending.Cipher.GetSharedSecret();
            GenerateMasterSecret(TlsContext.StripLeadingZero(sharedSecret));
            Wipe(sharedSecret);
        }

        /// <summary>
        /// Nothing is sent without a local certificate. The signed digest covers the transcript so
        /// far, which already includes this client's Certificate and ClientKeyExchange.
        /// </summary>
        private void SendCertificateVerify()
        {
            if (localCertificate == null)
            {
                return;
            }
            PacketBuffer3 message = CreateHandshakeHeader((byte)15);
            byte[] messages = GetHandshakeMessages();
            byte[] hash = null;
            if (pending.IsTls10())
            {
                hash = ComputeSsl3Hash(null, pending.ServerRandom, messages);
            }
            else
            {
                hash = HashComputer.C<HashAlgorithm>(CryptoHelper2.CreateHashAlgorithm("MD5SHA1"), messages, 796, 841);
            }
            byte[] signature = pending.SignData(hash);
            message.WriteUInt16(signature.Length);
            message.WriteBytes(signature);
            SendHandshakeMessage(message);
        }

        /// <summary>
        /// The master secret is read from context.ServerRandom. The IsTls10 branch uses the SSL 3.0
        /// construction, IsTls12 is rejected, and otherwise the MD5SHA1 digest of the transcript
        /// goes through current.ComputeVerifyData to give 12 bytes.
        /// </summary>
        private byte[] ComputeFinishedHash(TlsContext context, byte[] label)
        {
            byte[] masterSecret = context.ServerRandom;
            byte[] messages = GetHandshakeMessages();
            if (context.IsTls10())
            {
                return ComputeSsl3Hash(label, masterSecret, messages);
            }
            if (context.IsTls12())
            {
                throw new ProtocolException(ErrorHandshakeFailure, "TLS v1.2 not supported yet");
            }
            byte[] hash = HashComputer.C<HashAlgorithm>(CryptoHelper2.CreateHashAlgorithm("MD5SHA1"), messages, 197, 144);
            return current.ComputeVerifyData(masterSecret, label, hash, 12);
        }

        /// <summary>
        /// Builds inner = H(messages, sender, master secret, inner pad) and outer = H(master
        /// secret, outer pad, inner) for both MD5 and SHA-1, and joins them into 16 + 20 = 36
        /// bytes. CertificateVerify passes a null sender.
        /// </summary>
        private byte[] ComputeSsl3Hash(byte[] sender, byte[] masterSecret, byte[] messages)
        {
            HashAlgorithm md5 = SocketConnectionBase.CreateHashAlgorithm<string>("MD5", 925, 'ε');
            HashAlgorithm sha1 = SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 971, 'ϣ');
            PacketBuffer3 data = new PacketBuffer3();
            data.WriteBytes(messages);
            if (sender != null)
            {
                data.WriteBytes(sender);
            }
            data.WriteBytes(masterSecret);
            byte[] md5Hash = HashTriple(md5, masterSecret, CipherSuite2.OuterPadMd5, HashPair(md5, data.ToArray(), CipherSuite2.InnerPadMd5));
            byte[] sha1Hash = HashTriple(sha1, masterSecret, CipherSuite2.OuterPadSha1, HashPair(sha1, data.ToArray(), CipherSuite2.InnerPadSha1));
            return TlsConstants2.Concat(md5Hash, sha1Hash);
        }

        /// <summary>
        /// The 48-byte result is stored in pending.ServerRandom, which ComputeFinishedHash,
        /// DeriveKeys and ComputeSsl3Hash read as the master secret.
        /// </summary>
        private void GenerateMasterSecret(byte[] preMaster)
        {
            TraceKeyMaterial("pre-master-secret", preMaster);
            pending.ServerRandom = pending.IsTls11OrLater() ? ComputeTlsMasterSecret(preMaster) : ComputeSsl3MasterSecret(preMaster);
            TraceKeyMaterial("master-secret", pending.ServerRandom);
            Log("Master Secret Key generated");
        }

        /// <summary>
        /// The seed is the master-secret label, followed by the client random (kept in
        /// pending.SessionId), followed by the server random (kept in pending.MasterSecret).
        /// </summary>
        private byte[] ComputeTlsMasterSecret(byte[] preMaster)
        {
            byte[] label = TlsConstants2.MasterSecretLabel;
            byte[] clientRandom = pending.SessionId;
            TraceKeyMaterial("client-random", clientRandom);
            byte[] serverRandom = pending.MasterSecret;
            TraceKeyMaterial("server-random", serverRandom);
            byte[] seed = TlsConstants2.ConcatThree(label, clientRandom, serverRandom);
            return pending.ComputePrf(preMaster, seed, 48);
        }

        /// <summary>
        /// Same inputs as the TLS branch but with no label in the seed, just client random followed
        /// by server random.
        /// </summary>
        private byte[] ComputeSsl3MasterSecret(byte[] preMaster)
        {
            byte[] clientRandom = pending.SessionId;
            TraceKeyMaterial("client-random", clientRandom);
            byte[] serverRandom = pending.MasterSecret;
            TraceKeyMaterial("server-random", serverRandom);
            byte[] seed = TlsConstants2.Concat(clientRandom, serverRandom);
            return pending.ComputePrf(preMaster, seed, 48);
        }

        /// <summary>
        /// Hashes data and then the pad in one fresh computation. The algorithm is initialized
        /// first, so one instance can be reused for both the inner and outer hashes in
        /// ComputeSsl3Hash.
        /// </summary>
        private byte[] HashPair(HashAlgorithm algorithm, byte[] data, byte[] pad)
        {
            SshClient2.InitializeHash<HashAlgorithm>(algorithm, 641, '˹');
            ProviderCommand.TransformChunk<HashAlgorithm>(algorithm, data, 0, data.Length, data, 0, 112, 8);
            MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(algorithm, pad, 0, pad.Length, 68, 7);
            return CryptoHelper2.GetHashValue(algorithm);
        }

        /// <summary>
        /// Hashes first, second and third in order as one computation; TransformFinalBlock on the
        /// last part closes it before the value is read.
        /// </summary>
        private byte[] HashTriple(HashAlgorithm algorithm, byte[] first, byte[] second, byte[] third)
        {
            SshClient2.InitializeHash<HashAlgorithm>(algorithm, 841, '̱');
            ProviderCommand.TransformChunk<HashAlgorithm>(algorithm, first, 0, first.Length, first, 0, 381, 261);
            ProviderCommand.TransformChunk<HashAlgorithm>(algorithm, second, 0, second.Length, second, 0, 141, 245);
            algorithm.TransformFinalBlock(third, 0, third.Length);
            return CryptoHelper2.GetHashValue(algorithm);
        }

        /// <summary>
        /// New contexts start at version 769. During renegotiation they inherit ClientRandom,
        /// LocalCertificate and ServerRandom from current. A fresh saved session whose key matches
        /// the target host replaces ClientRandom and ServerRandom when resumption is allowed.
        /// </summary>
        private TlsContext CreateContext()
        {
            TlsContext context = new TlsContext();
            context.IsClient = state.F;
            context.ProtocolVersion = 769;
            context.RemoteCertificate = localCertificate;
            if (current != null)
            {
                context.ClientRandom = current.ClientRandom;
                context.LocalCertificate = current.LocalCertificate;
                context.ServerRandom = current.ServerRandom;
            }
            if (session != null && session.IsFresh())
            {
                if (allowSessionResume && session.MatchesKey(state.J))
                {
                    context.ClientRandom = session.GetPayload();
                    context.ServerRandom = session.GetSignature();
                }
            }
            // A 4-byte value derived from ArrayUtil.A() divided by 1000, plus 28 random bytes,
            // gives the 32 bytes that the hello readers expect. The client keeps it in SessionId
            // and the server in MasterSecret.
            PacketBuffer3 random = new PacketBuffer3();
            random.WriteInt32Long(ArrayUtil.A() / 1000L);
            random.WriteBytes(CryptoHelper2.GenerateRandomBytes(28));
            if (state.F)
            {
                context.SessionId = random.ToArray();
            }
            else
            {
                context.MasterSecret = random.ToArray();
            }
            return context;
        }

        /// <summary>
        /// Expands the master secret with the server random and then the client random into a
        /// 256-byte block. The block is cut into client MAC key, server MAC key, client key, server
        /// key, client IV and server IV. For example, a 20-byte MAC, 16-byte key and 16-byte block
        /// use 104 bytes.
        /// </summary>
        private void DeriveKeys(TlsContext context)
        {
            byte[] masterSecret = context.ServerRandom;
            CipherSuite2 suite = context.ReadCipherState.Cipher;
            byte[] label = context.IsTls10() ? ProviderBase.EmptyBytes : TlsConstants2.KeyExpansionLabel;
            byte[] seed = TlsConstants2.Concat(context.MasterSecret, context.SessionId);
            byte[] keyBlock = context.ComputeVerifyData(masterSecret, label, seed, 256);
            TraceKeyMaterial("Key Block", keyBlock);
            PacketBuffer3 keys = new PacketBuffer3(keyBlock);
            byte[] clientMacKey = keys.ReadBytes(suite.GetMacLength());
            TraceKeyMaterial("Client MAC Key", clientMacKey);
            byte[] serverMacKey = keys.ReadBytes(suite.GetMacLength());
            TraceKeyMaterial("Server MAC Key", serverMacKey);
            byte[] clientKey = keys.ReadBytes(suite.GetKeyLength());
            byte[] serverKey = keys.ReadBytes(suite.GetKeyLength());
            // Export-grade suites stretch each short key with its own label and a seed in
            // client-then-server order, and take both IVs from a separate expansion of twice the
            // block size instead of the key block.
            if (suite.IsExportGrade())
            {
                seed = TlsConstants2.Concat(context.SessionId, context.MasterSecret);
                clientKey = context.ComputeVerifyData(clientKey, TlsConstants2.ClientWriteKeyLabel, seed, suite.GetIvLength());
                serverKey = context.ComputeVerifyData(serverKey, TlsConstants2.ServerWriteKeyLabel, seed, suite.GetIvLength());
                keys = new PacketBuffer3(context.ComputeVerifyData(ProviderBase.EmptyBytes, TlsConstants2.IvBlockLabel, seed, 2 * suite.GetBlockSize()));
            }
            byte[] clientIv = keys.ReadBytes(suite.GetBlockSize());
            byte[] serverIv = keys.ReadBytes(suite.GetBlockSize());
            TraceKeyMaterial("Client Encryption Key", clientKey);
            TraceKeyMaterial("Server Encryption Key", serverKey);
            TraceKeyMaterial("Client IV", clientIv);
            TraceKeyMaterial("server IV", serverIv);
            // The client material goes to UpdateWriteKeys and the server material to
            // UpdateReadKeys, together with both MAC keys through SwapKeys.
            context.SwapKeys(clientMacKey, serverMacKey);
            context.UpdateWriteKeys(clientKey, clientIv);
            context.UpdateReadKeys(serverKey, serverIv);
        }

        /// <summary>
        /// Each failed check overwrites the previous status, in this order: validity period, chain
        /// trust, and on the client the host-name match against the subject. For example, an
        /// expired certificate with a good chain and matching host ends with the expired status.
        /// Problems are logged and reported, but ValidateCertificate decides whether the connection
        /// continues.
        /// </summary>
        private bool VerifyPeerCertificate(Certificate certificate)
        {
            uint status = TlsConstants2.CertStatusOk;
            string message = "OK";
            int validity = certificate.GetValidityState();
            if (validity != 0)
            {
                message = "A required certificate is not within its validity period.";
                status = TlsConstants2.CertStatusExpired;
            }
            try
            {
                DistinguishedNameCodec codec = new DistinguishedNameCodec();
                if (codec.BuildAndValidateChain(certificate) != 0)
                {
                    status = TlsConstants2.CertStatusUntrustedRoot;
                    message = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                }
            }
            catch (Exception ex)
            {
                ReportError(ErrorCertificateValidation, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Error verifying certificate chain: ", ex, 473, 468));
                status = TlsConstants2.CertStatusUntrustedRoot;
                message = "The certification chain could not be built or validated.";
            }
            if (state.F)
            {
                if (!TlsConstants2.HasCommonName(certificate.GetSubject(), state.J))
                {
                    status = 275u;
                    message = "Server name does not match server certificate";
                }
            }
            string peer = state.F ? "Server" : "Client";
            if (status != TlsConstants2.CertStatusOk)
            {
                string[] parts = new string[6];
                parts[0] = "Error verifying ";
                parts[1] = peer;
                parts[2] = " certificate: ";
                parts[3] = DataCodec.FormatLongWithFlag(status, 4, true);
                parts[4] = " ";
                parts[5] = message;
                string error = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 713, 758);
                Log(error);
                ReportError(ErrorCertificateValidation, error);
            }
            byte[] encoded = certificate.GetRawBytes();
            bool accepted = ValidateCertificate(encoded, certificate, status, message);
            // A rejection sends fatal alert 46 (certificate_unknown) and throws, so the method
            // only ever returns true.
            if (!accepted)
            {
                SendAlert(2, 46);
                Log(PathAndCryptoSupport.JoinPaths<string, string>(peer, " certificate validation failed. Aborting connection...", 403, 436));
                throw new ProtocolException(ErrorCertificateValidation, peer + " certificate validation failed. Connection aborted.");
            }
            return accepted;
        }

        private void AppendMac(byte[] data, PacketBuffer3 output, long sequence, byte type)
        {
            byte[] mac = ComputeMac(current.WriteCipherState, data, 0, data.Length, sequence, type);
            output.WriteBytes(mac);
        }

        /// <summary>
        /// The TLS or SSL 3.0 layout is chosen from current's version, whichever cipher state
        /// context is passed in.
        /// </summary>
        private byte[] ComputeMac(CryptoContext context, byte[] data, int offset, int count, long sequence, byte type)
        {
            if (current.IsTls11OrLater())
            {
                return ComputeTlsMac(context, data, offset, count, sequence, type);
            }
            return ComputeSsl3Mac(context, data, offset, count, sequence, type);
        }

        /// <summary>
        /// The MAC input is an 8-byte sequence number, 1-byte type, 2-byte version and 2-byte
        /// length, 13 bytes in all, followed by the data; the keyed hash is done by the suite's
        /// ComputeHash.
        /// </summary>
        private byte[] ComputeTlsMac(CryptoContext context, byte[] data, int offset, int count, long sequence, byte type)
        {
            PacketBuffer3 input = new PacketBuffer3(13 + count);
            input.WriteInt64(sequence);
            input.AppendByte(type);
            input.WriteInt16(current.ProtocolVersion);
            input.WriteUInt16(count);
            input.WriteSegment(data, offset, count);
            return context.Cipher.ComputeHash(input.ToArray());
        }

        /// <summary>
        /// Uses the SSL 3.0 layout: the inner hash covers the MAC key, inner pad, sequence number,
        /// type, 2-byte length and data, with no version field. The outer hash covers the MAC key,
        /// outer pad and inner hash.
        /// </summary>
        private byte[] ComputeSsl3Mac(CryptoContext context, byte[] data, int offset, int count, long sequence, byte type)
        {
            CipherSuite2 suite = context.Cipher;
            byte[] macKey = suite.GetMacKey();
            byte[] innerPad = suite.GetInnerPad();
            PacketBuffer3 input = new PacketBuffer3(macKey.Length + 8 + 1 + 2 + count + innerPad.Length);
            input.WriteBytes(macKey);
            input.WriteBytes(innerPad);
            input.WriteInt64(sequence);
            input.AppendByte(type);
            input.WriteUInt16(count);
            input.WriteSegment(data, offset, count);
            string hashName = suite.GetHashName();
            byte[] innerHash = Hash(hashName, input.ToArray());
            byte[] outerInput = TlsConstants2.ConcatThree(macKey, suite.GetOuterPad(), innerHash);
            return Hash(hashName, outerInput);
        }

        /// <summary>
        /// Creates a new hash instance for each call, so no state carries over between the inner
        /// and outer MAC hashes.
        /// </summary>
        private static byte[] Hash(string algorithmName, byte[] data)
        {
            return HashComputer.C<HashAlgorithm>(SocketConnectionBase.CreateHashAlgorithm<string>(algorithmName, 758, '˞'), data, 409, 460);
        }

        /// <summary>
        /// The signed data is client random, then server random, then the exact parameter bytes.
        /// RSA suites hash with MD5SHA1 and others with SHA1, and the 2-byte-length signature is
        /// read right after the parameters. A failure sends alert level 1 with description 40 and
        /// then throws.
        /// </summary>
        private void VerifyKeyExchangeSignature(byte[] parameters, PacketBuffer3 message)
        {
            byte[] signed = TlsConstants2.ConcatThree(pending.SessionId, pending.MasterSecret, parameters);
            HashAlgorithm hash = null;
            if (pending.ReadCipherState.Cipher.IsRsa())
            {
                hash = CryptoHelper2.CreateHashAlgorithm("MD5SHA1");
            }
            else
            {
                hash = CryptoHelper2.CreateHashAlgorithm("SHA1");
            }
            signed = HashComputer.C<HashAlgorithm>(hash, signed, 456, 413);
            byte[] signature = message.ReadBytes(message.ReadInt16());
            if (!pending.VerifySignature(signed, signature))
            {
                SendAlert(1, 40);
                throw new ProtocolException(ErrorUnrecognizedRecord, "Failed to verify key exchange signature");
            }
        }

        /// <summary>
        /// Mirrors VerifyKeyExchangeSignature: the same concatenation and the same choice of hash,
        /// then signed with pending's private key.
        /// </summary>
        private byte[] SignKeyExchange(byte[] parameters)
        {
            byte[] signed = TlsConstants2.ConcatThree(pending.SessionId, pending.MasterSecret, parameters);
            if (pending.ReadCipherState.Cipher.IsRsa())
            {
                signed = HashComputer.C<HashAlgorithm>(CryptoHelper2.CreateHashAlgorithm("MD5SHA1"), signed, 598, 515);
            }
            else
            {
                signed = HashComputer.C<HashAlgorithm>(CryptoHelper2.CreateHashAlgorithm("SHA1"), signed, 103, 50);
            }
            return pending.SignData(signed);
        }

        private byte[] NewSessionId()
        {
            return CryptoHelper2.GenerateRandomBytes(32);
        }

        /// <summary>
        /// Zeroes pre-master and shared secrets in place once the master secret has been derived
        /// from them.
        /// </summary>
        private void Wipe(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0;
            }
        }

        private void StoreSession(CacheEntry2 entry)
        {
            if (sessionCache != null)
            {
                sessionCache.Store(entry);
            }
        }

        private CacheEntry2 FindSession(byte[] sessionId)
        {
            if (sessionCache != null)
            {
                return sessionCache.Find(sessionId);
            }
            return null;
        }

        /// <summary>
        /// Prefers 769 (TLS 1.0) over 768 (SSL 3.0), and throws when neither mask bit is set.
        /// </summary>
        private short GetDefaultVersion()
        {
            if (IsTls1Enabled())
            {
                return 769;
            }
            if (IsSsl3Enabled())
            {
                return 768;
            }
            throw new ProtocolException(ErrorHandshakeFailure, "No supported protocol versions enabled");
        }

        /// <summary>
        /// A client offering 771 is lowered to 769, then to 768 if TLS is disabled; if SSL3 is
        /// disabled too, fatal alert 40 is sent and the call throws. Offers below 768 are rejected
        /// outright.
        /// </summary>
        private short NegotiateVersion(short version)
        {
            if (version < 768)
            {
                throw new ProtocolException(ErrorHandshakeFailure, "SSL 2.0 not supported");
            }
            if (version > 769)
            {
                version = 769;
            }
            if (version > 768 && !IsTls1Enabled())
            {
                version = 768;
            }
            if (version == 768 && !IsSsl3Enabled())
            {
                SendAlert(2, 40);
                throw new ProtocolException(ErrorUnrecognizedRecord, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
            }
            return version;
        }

        /// <summary>
        /// A non-empty string that ParseAddress rejects by throwing counts as a DNS name, while an
        /// IP address literal returns false, so BuildExtensions sends no server_name for it.
        /// </summary>
        internal static bool IsDnsName(string name)
        {
            if (name == null || EncodeStream.GetStringLength<string>(name, 905, 958) == 0)
            {
                return false;
            }
            try
            {
                ProperFunction.ParseAddress<string>(name, 58, 55);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The body is empty, so every key-material trace call in this class has no effect.
        /// </summary>
        internal void TraceKeyMaterial(string label, byte[] data)
        {
        }

        /// <summary>
        /// Acts as the callback target for CertificateManager. SetChainStatus records the chain
        /// status that BuildAndValidateChain returns, and AddCertificateName collects DER-encoded
        /// subject names for CertificateRequest.
        /// </summary>
        private sealed class DistinguishedNameCodec : IFileWriter
        {
            public const int Ia5StringTag = 22;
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
            public const string MailOid = "0.9.2342.19200300.100.1.3";
            public const string EmailAddressOid = "1.2.840.113549.1.9.1";
            public const string DomainComponentOid = "0.9.2342.19200300.100.1.25";
            public const string UnstructuredNameOid = "1.2.840.113549.1.9.2";
            public const string UnstructuredAddressOid = "1.2.840.113549.1.9.8";

            private ObjectTable certificateNames;
            private ObjectTable oidsByName;
            private MacData.MacState chainState;

            /// <summary>
            /// Returns the status delivered through SetChainStatus during GetCertificateStatus. It
            /// stays 0 from the constructor when no callback arrives, and VerifyPeerCertificate
            /// treats any non-zero value as an untrusted root.
            /// </summary>
            public int BuildAndValidateChain(Certificate certificate)
            {
                CertificateManager manager = new CertificateManager(this, this);
                manager.SetCertificate(certificate);
                manager.GetCertificateStatus();
                return chainState.Count;
            }

            /// <summary>
            /// InitializeOids must run first so that EncodeName can map attribute keys to OIDs.
            /// Names are gathered through AddCertificateName while the first export runs, one entry
            /// per distinct subject, and returned as a list of encoded names.
            /// </summary>
            public UntypedList BuildDistinguishedNameList()
            {
                InitializeOids();
                CertificateManager manager = new CertificateManager(this, this);
                manager.SetCertificateBytes(DataCodec.EncodeAsciiOrLatin1("Root"));
                manager.SetStoreType(1);
                certificateNames = new ObjectTable();
                manager.ExportCertificateText();
                manager.Reset();
                manager.SetCertificateBytes(DataCodec.EncodeAsciiOrLatin1("Root"));
                manager.SetStoreType(0);
                UntypedList names = new UntypedList();
                IEnumerator entries = (IEnumerator)NetworkHelpers.GetDictionaryEnumerator(certificateNames);
                while (entries.MoveNext())
                {
                    SessionHandler.CollectState<ArrayList, object>(names, NetworkHelpers.GetValue(certificateNames, entries.Current), 662, 755);
                }
                return names;
            }

            /// <summary>
            /// Only the status argument is kept; the certificate, names, message and flags are
            /// ignored.
            /// </summary>
            public void SetChainStatus(byte[] certificate, string subject, string issuer, string message, int status, int flags)
            {
                chainState.Count = status;
            }

            /// <summary>
            /// Each subject is encoded once; later certificates with the same subject keep the
            /// first encoding.
            /// </summary>
            public void AddCertificateName(byte[] certificate, string subject, string issuer, string thumbprint, bool hasPrivateKey)
            {
                if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(certificateNames, subject, 490, 'Ʊ'))
                {
                    NetworkHelpers.SetValue(certificateNames, subject, EncodeName(subject));
                }
            }

            public void OnCertificateStart(int index, string name)
            {
            }

            public void OnChainItem(string name, int index, string value, int flags)
            {
            }

            public void OnChainEnd(string name)
            {
            }

            /// <summary>
            /// Parses text such as "CN=Test, O=Org" into key and value pairs. Spaces are dropped
            /// from keys but kept in values, and double quotes are removed while letting a value
            /// contain commas. Each pair becomes an attribute wrapped in a SET (tag 49) and
            /// appended to the outer SEQUENCE (tag 48), keeping the text order.
            /// </summary>
            private byte[] EncodeName(string name)
            {
                BerCodec2 sequence = new BerCodec2();
                TextBuilder key = new TextBuilder();
                TextBuilder value = new TextBuilder();
                bool readingKey = true;
                bool quoted = false;
                bool complete = false;
                for (int i = 0; i < EncodeStream.GetStringLength<string>(name, 404, 419); i++)
                {
                    char c = DotStuffedReader.CharAt<string>(name, i, 'ή', 958);
                    if (readingKey)
                    {
                        if (c == '=')
                        {
                            readingKey = false;
                        }
                        else
                        {
                            if (c != ' ')
                            {
                                key.Append(c);
                            }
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
                        else
                        {
                            if (c == '"')
                            {
                                quoted = true;
                            }
                            else
                            {
                                if (c == ',')
                                {
                                    readingKey = true;
                                    complete = true;
                                }
                                else
                                {
                                    value.Append(c);
                                }
                            }
                        }
                        // The last character of the string also finishes a pair, so the final
                        // attribute is emitted without a trailing comma.
                        if (i == EncodeStream.GetStringLength<string>(name, 572, 523) - 1)
                        {
                            complete = true;
                        }
                        if (complete)
                        {
                            BerCodec2 attribute = EncodeAttribute(EdiHelpers.FormatAsString<object>(key, '¤', 226), EdiHelpers.FormatAsString<object>(value, 'ɧ', 545));
                            BerCodec2 set = WrapInSet(attribute);
                            sequence.WriteRawBytes(set.BuildEncodedValue(), set.GetUseDefiniteLength(), set.GetWrittenCount(), set.GetUseIndefinite());
                            value.SetLength(0);
                            key.SetLength(0);
                            complete = false;
                        }
                    }
                }
                sequence.SetTagValue(48);
                return sequence.BuildEncodedValue();
            }

            private BerCodec2 WrapInSet(BerCodec2 attribute)
            {
                BerCodec2 set = new BerCodec2();
                set.SetTagValue(49);
                set.WriteRawBytes(attribute.BuildEncodedValue(), attribute.GetUseDefiniteLength(), attribute.GetWrittenCount(), attribute.GetUseIndefinite());
                return set;
            }

            /// <summary>
            /// Writes the attribute OID with tag 6 (OBJECT IDENTIFIER) and the value with the
            /// string tag from GetStringTag. A key that has no entry in oidsByName is used as the
            /// OID text as it stands.
            /// </summary>
            private BerCodec2 EncodeAttribute(string key, string value)
            {
                BerCodec2 attribute = new BerCodec2();
                string oid = LookupOid(key);
                attribute.WriteObjectIdentifierWithTag(oid, 6);
                attribute.WriteBytesWithTag(DataCodec.EncodeDefaultAlt(value), GetStringTag(oid));
                attribute.BeginSequence();
                return attribute;
            }

            private string LookupOid(string key)
            {
                string oid = (string)NetworkHelpers.GetValue(oidsByName, key);
                if (oid == null)
                {
                    oid = key;
                }
                return oid;
            }

            /// <summary>
            /// Country, serial number and unstructured address use tag 19 (PrintableString). Email,
            /// domain component, mail and unstructured name use tag 22 (IA5String). Every other
            /// attribute uses tag 12 (UTF8String).
            /// </summary>
            private int GetStringTag(string oid)
            {
                if (TextHelper2.Matches<string, string>(oid, CountryOid, 124, 75) || TextHelper2.Matches<string, string>(oid, SerialNumberOid, 426, 413) || TextHelper2.Matches<string, string>(oid, UnstructuredAddressOid, 786, 805))
                {
                    return 19;
                }
                if (TextHelper2.Matches<string, string>(oid, EmailAddressOid, 605, 618) || TextHelper2.Matches<string, string>(oid, DomainComponentOid, 330, 381) || TextHelper2.Matches<string, string>(oid, MailOid, 498, 453) || oid.Equals(UnstructuredNameOid))
                {
                    return Ia5StringTag;
                }
                return 12;
            }

            /// <summary>
            /// Maps the short attribute keys used in subject strings to their OIDs; "S" stands for
            /// the state attribute and "T" for title.
            /// </summary>
            private void InitializeOids()
            {
                oidsByName = new ObjectTable();
                NetworkHelpers.SetValue(oidsByName, "E", EmailAddressOid);
                NetworkHelpers.SetValue(oidsByName, "DC", DomainComponentOid);
                NetworkHelpers.SetValue(oidsByName, "CN", CommonNameOid);
                NetworkHelpers.SetValue(oidsByName, "C", CountryOid);
                NetworkHelpers.SetValue(oidsByName, "L", LocalityOid);
                NetworkHelpers.SetValue(oidsByName, "S", StateOid);
                NetworkHelpers.SetValue(oidsByName, "STREET", StreetOid);
                NetworkHelpers.SetValue(oidsByName, "O", OrganizationOid);
                NetworkHelpers.SetValue(oidsByName, "OU", OrganizationalUnitOid);
                NetworkHelpers.SetValue(oidsByName, "T", TitleOid);
                NetworkHelpers.SetValue(oidsByName, "PostalCode", PostalCodeOid);
                NetworkHelpers.SetValue(oidsByName, "SERIALNUMBER", SerialNumberOid);
                NetworkHelpers.SetValue(oidsByName, "UNSTRUCTUREDNAME", UnstructuredNameOid);
                NetworkHelpers.SetValue(oidsByName, "UNSTRUCTUREDADDRESS", UnstructuredAddressOid);
            }

            /// <summary>
            /// Starting chainState.Count at 0 means a chain check that never calls SetChainStatus
            /// counts as success.
            /// </summary>
            public DistinguishedNameCodec() : base()
            {
                this.chainState = new MacData.MacState();
                chainState.Count = 0;
            }
        }
    }
}
