/*
 * Runs the SSL 3.0 and TLS 1.0 to 1.2 record and handshake protocol, as client or server, over an
 * IBufferProcessor that sends bytes (SendWithBookmark), takes decrypted data (ReadChunk) and
 * drives progress (Tick). Received bytes enter through SendApplicationData, are cut into records
 * by ExtractRecord, decrypted when state.K.L() is true, and dispatched by content type to the
 * handshake, alert, change-cipher-spec and application-data handlers. Outgoing data goes through
 * WriteData, which waits until the handshake is done. Send methods build handshake messages and
 * Process methods parse them, sharing pendingContext for the negotiation in progress,
 * handshakeMessages as the transcript that Finished and CertificateVerify hash, and handshakeState
 * as the guard that rejects messages arriving out of order. The nested CertificateChainBuilder
 * checks peer chains and lists trusted root names for CertificateRequest.
 */
using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class TlsConnection : IBinaryStream
	{
		public const int ZeroCode = 0;

		public const int OneCode = 1;

		public const int TwoCode = 2;

		public const int ThreeCode = 3;

		public const int FourCode = 4;

		public const int EightCode = 8;

		public const int EstablishedState = 10;

		public const int TwentyCode = 20;

		public const int MaxFragmentLength = 0x00004000;

		public const int CipherMaskHigh = 0x00004C00;

		public const int ProtocolErrorCode = 276;

		public const int HandshakeFailureCode = 278;

		public const int CertificateErrorCode = 279;

		public const int ChainErrorCode = 280;

		public const int InvalidPaddingCode = 286;

		public const int AuthMaskLow = 12;

		public const int MacAlgorithmMask = 48;

		public const int CipherMaskBits = 192;

		public const int Ssl3Version = 0x0300;

		public const int Tls12Flag = 0x0C00;

		/// <summary>
		/// Starting value of state.u. BuildExtensions turns these ten pairs into 20 bytes for
		/// extension 13, and VerifyCertificate checks the server certificate's signature algorithm
		/// against the same list when pendingContext.D() is true.
		/// </summary>
		public const string DefaultSignatureAlgorithms =
			"sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";

		/// <summary>
		/// Each id that ParseSignatureAlgorithms writes equals the name's index in these arrays, so
		/// sha256 is 4 and dsa is 2. MatchSignatureAlgorithm accepts a name only if it appears here
		/// or is "all".
		/// </summary>
		private static readonly string[] HashNames = { "none", "md5", "sha1", "sha224", "sha256", "sha384", "sha512" };

		private static readonly string[] SignatureNames = { "anonymous", "rsa", "dsa", "ecdsa" };

		/// <summary>
		/// Decides which side sends the first hello, which random field CreateContext fills, which
		/// peer answers a Finished, and whether the server-name and signature checks run on the
		/// peer certificate.
		/// </summary>
		private bool isClient = true;

		/// <summary>
		/// Held for the whole of WriteData, so one caller's records, including its wait for the
		/// handshake, are not interleaved with another caller's.
		/// </summary>
		private object writeLock = new object();

		/// <summary>
		/// The negotiation in progress. It is replaced by every ClientHello sent or received,
		/// filled in by the handshake messages that follow, and moved into state.K when our change
		/// cipher spec is sent.
		/// </summary>
		private TlsSecurityContext pendingContext;

		/// <summary>
		/// Values this class sets: 0 after sending a ClientHello, 1 after a ServerHello, 2 while a
		/// server waits for a ClientHello, 3 after a CertificateRequest, 4 after the client's
		/// Certificate, 8 while Finished is awaited, EstablishedState once done, and 20 after a
		/// close or a fatal alert.
		/// </summary>
		private int handshakeState;

		/// <summary>
		/// Transcript of handshake messages. A new one starts with each hello and CompleteHandshake
		/// drops it, so it is null outside a handshake.
		/// </summary>
		private PacketBuffer2 handshakeMessages;

		private bool authenticateClients;

		/// <summary>
		/// Our certificate. It is sent in the Certificate message, copied into each context's q by
		/// CreateContext, and must be present for a CertificateVerify to be sent.
		/// </summary>
		private CertificateRecord localCertificate;

		/// <summary>
		/// On a client, replaced after every change cipher spec we send. CreateContext offers its
		/// id and secret in the next hello when it is fresh, sessionResumable is true and its label
		/// matches the server name.
		/// </summary>
		private CacheEntry resumeSession;

		private bool sessionResumable = true;

		/// <summary>
		/// The default 0xFFFF has bits in every version mask, so all four versions start enabled.
		/// </summary>
		private int protocolFlags = 0xFFFF;

		/// <summary>
		/// Start of a handshake message that ran past the end of its record, kept until the next
		/// record completes it.
		/// </summary>
		private byte[] pendingHandshakeData;

		/// <summary>
		/// Read only by BuildExtensions, which splits it at commas into the length-prefixed list of
		/// extension 16.
		/// </summary>
		private String hostName = "";

		private bool allowWeakCiphers;

		/// <summary>
		/// Passed to KeyExchange.SelectGroup when a server sends Diffie-Hellman parameters.
		/// </summary>
		private int dhKeySize = 1024;

		/// <summary>
		/// Set by SignalHandshakeResult, and only for a ProxyClient observer: null after a
		/// successful handshake, the error otherwise.
		/// </summary>
		protected internal ConnectionException fatalException = null;

		/// <summary>
		/// Transport for all output and delivery. While it is null, Output sends nothing and
		/// Deliver reports every byte as taken.
		/// </summary>
		private IBufferProcessor processor = null;

		private JsonWriter.WriterState state = new JsonWriter.WriterState();

		/// <summary>
		/// Sets the defaults the rest of the class reads from state: cipher spec "*", renegotiation
		/// allowed, DefaultSignatureAlgorithms in state.u, and no observer, session store, buffered
		/// data or contexts. The flags go to state.B, whose top bit (0x80000000) makes a client
		/// skip the server-name check in VerifyCertificate.
		/// </summary>
		public TlsConnection(bool isClient, int flags)
		{
			this.state.A = new object();
			this.state.koa = null;
			this.state.K = null;
			this.state.p = false;
			this.state.T = false;
			this.state.Y = null;
			this.state.H = null;
			this.state.i = null;
			this.state.N = "*";
			this.state.Q = null;
			this.state.B = 0;
			this.state.w = true;
			this.state.u = DefaultSignatureAlgorithms;
			this.state.l = 0L;
			// maxApplicationDataSize is static, so it already holds its value when this copy runs,
			// even though it is declared at the end of the class.
			this.state.g = maxApplicationDataSize;
			this.state.S = null;
			this.isClient = isClient;
			this.state.B = flags;
		}

		public bool IsClient()
		{
			return this.isClient;
		}

		public void SetLocalCertificate(CertificateRecord certificate)
		{
			this.localCertificate = certificate;
		}

		public void SetAuthenticateClients(bool value)
		{
			this.authenticateClients = value;
		}

		public object GetResumeSession()
		{
			return this.resumeSession;
		}

		/// <summary>
		/// Anything that is not a CacheEntry, null included, is ignored and the previous session
		/// stays.
		/// </summary>
		public void SetResumeSession(object session)
		{
			if (session is CacheEntry) {
				this.resumeSession = (CacheEntry)session;
			}
		}

		public void SetSessionStore(CacheManager store)
		{
			this.state.Y = store as CacheManager;
		}

		public void SetProtocolFlags(int flags)
		{
			this.protocolFlags = flags;
		}

		/// <summary>
		/// Both accessors use state.u, the field that BuildExtensions sends as the
		/// signature-algorithm list and that VerifyCertificate matches against, so SetTargetHost
		/// changes those too.
		/// </summary>
		public String GetTargetHost()
		{
			return this.state.u;
		}

		public void SetTargetHost(String value)
		{
			this.state.u = value;
		}

		public String GetHostName()
		{
			return this.hostName;
		}

		public void SetHostName(String value)
		{
			this.hostName = value;
		}

		public bool GetAllowWeakCiphers()
		{
			return this.allowWeakCiphers;
		}

		public void SetAllowWeakCiphers(bool value)
		{
			this.allowWeakCiphers = value;
		}

		public int GetDhKeySize()
		{
			return this.dhKeySize;
		}

		public void SetDhKeySize(int value)
		{
			this.dhKeySize = value;
		}

		/// <summary>
		/// Each version test is true when any bit of its mask is set in protocolFlags.
		/// IsVersionEnabled, GetHighestVersion and NegotiateVersion all rely on these four tests.
		/// </summary>
		public bool IsSsl3Enabled()
		{
			return (0 != (this.protocolFlags & 48));
		}

		public bool IsTls10Enabled()
		{
			return (0 != (this.protocolFlags & 192));
		}

		public bool IsTls11Enabled()
		{
			return (0 != (this.protocolFlags & Ssl3Version));
		}

		public bool IsTls12Enabled()
		{
			return (0 != (this.protocolFlags & Tls12Flag));
		}

		public void SetServerName(String value)
		{
			this.state.H = value as String;
		}

		public String GetCipherSpec()
		{
			return this.state.N;
		}

		/// <summary>
		/// Null or empty falls back to "*". The trimmed value goes to CipherSuite.ResolveSuiteList
		/// for our own hello and to SelectSuite for the peer's.
		/// </summary>
		public void SetCipherSpec(String value)
		{
			if (value == null || (value.Length == 0)) {
				value = "*";
			}

			this.state.N = value.Trim();
		}

		public bool IsSessionResumable()
		{
			return this.sessionResumable;
		}

		public void SetSessionResumable(bool value)
		{
			this.sessionResumable = value;
		}

		public bool IsChainComplete()
		{
			return this.state.p;
		}

		/// <summary>
		/// False by default, in which case ProcessCertificate keeps only the first certificate of
		/// the peer's list.
		/// </summary>
		public void SetChainComplete(bool value)
		{
			this.state.p = value;
		}

		public void SetRenegotiationAllowed(bool value)
		{
			this.state.w = value;
		}

		public bool IsRenegotiationAllowed()
		{
			return this.state.w;
		}

		public bool IsSessionResumed()
		{
			return this.state.T;
		}

		/// <summary>
		/// Also false after close (state 20), so the waits in WriteData and SendRecords end on a
		/// closed connection too.
		/// </summary>
		public bool IsHandshakeIncomplete()
		{
			return this.handshakeState != EstablishedState && this.handshakeState != 20;
		}

		public Object GetEmptySession()
		{
			Object session = null;
			return session;
		}

		/// <summary>
		/// The processor must be set first, since Output and the failure callbacks go through it.
		/// Clearing pendingContext and state.K starts from nothing. A client sends its hello at
		/// once, while a server enters state 2, where ProcessClientHello and the SSL 2.0 path
		/// accept a hello. Failures are reported once through HandleException and then thrown as
		/// ConnectionException.
		/// </summary>
		public void BeginHandshake(IBufferProcessor bufferProcessor)
		{
			this.processor = bufferProcessor;

			try {
				this.pendingContext = null;
				this.state.K = null;

				// A client starts with a ClientHello, a server waits for one.
				if (this.isClient) {
					this.SendClientHello();
				}
				else {
					this.handshakeState = 2;
				}
			}
			catch (System.Exception ex) {
				this.HandleException(ex);
				throw new ConnectionException(ex);
			}
		}

		/// <summary>
		/// The first call sends a warning alert with code 0, which ProcessAlert treats as close
		/// notify, ignores any send error and moves to state 20. A second call only drops the
		/// processor, so nothing more is sent or delivered.
		/// </summary>
		public void CloseConnection()
		{
			if (this.handshakeState != 20) {
				try {
					this.SendAlert(1, 0);
				}
				catch (System.Exception) {
				}

				this.handshakeState = 20;
			}
			else {
				this.processor = null;
			}
		}

		public bool HasBufferedData()
		{
			return this.state.Q != null;
		}

		/// <summary>
		/// Precondition: HasBufferedData is true, because state.Q is read without a check. count is
		/// clamped to the room in buffer and to the held bytes. For example, with 10 bytes held and
		/// count 4, four are copied and six stay in state.Q, while taking all ten sets it to null.
		/// </summary>
		public int ConsumeBufferedData(byte[] buffer, int offset, int count)
		{
			count = Math.Min(buffer.Length - offset, count);

			count = Math.Min(this.state.Q.Length, count);
			UtilityHelpers.CopyArray(this.state.Q, 0, buffer, offset, count);

			if (count < this.state.Q.Length) {
				this.state.Q = (byte[])EncodingHelper.SliceBytes(this.state.Q, count, this.state.Q.Length - count);
			}
			else {
				this.state.Q = null;
			}

			return count;
		}

		/// <summary>
		/// Despite the name, this is the entry point for bytes received from the transport. Under
		/// the state.A lock, state.koa (the partial record left by the previous call) is put in
		/// front of the new bytes, so a record split across reads is parsed whole. ProcessRecords
		/// saves any new partial tail back there. A zero count returns before anything is parsed.
		/// </summary>
		public void SendApplicationData(byte[] data, int offset, int count)
		{
			if (count == 0) {
				return;
			}

			Exception error = null;

			PacketBuffer2 buffer = null;

			lock (this.state.A)
			{
				int savedLength = (this.state.koa != null) ? this.state.koa.Length : 0;
				buffer = new PacketBuffer2(savedLength + count);

				if (savedLength > 0)
				{
					buffer.AppendBytes(this.state.koa);
				}

				buffer.AppendRange(data, offset, count);
			}

			// Errors are held so they can be reported through HandleException after the try and
			// then rethrown. An error that is already a ConnectionException is rethrown as it is.
			try
			{
				this.ProcessRecords(buffer);
			}
			catch (System.Exception ex)
			{
				error = ex;
			}

			if (error != null)
			{
				this.HandleException(error);
				if (error is ConnectionException) {
					throw (ConnectionException)error;
				}
				else {
					throw new ConnectionException(error);
				}
			}
			else
			{
				// If the data closed the connection (state 20), the processor is told to reset its
				// transfer.
				if (this.handshakeState == 20 && this.processor != null) {
					this.processor.ResetTransfer(true);
				}
			}
		}

		/// <summary>
		/// Outgoing application data. After close, the bytes bypass the record layer and go
		/// straight to the processor. Otherwise the caller loops on Tick until the handshake is
		/// done, and SendRecords splits the data into records.
		/// </summary>
		public void WriteData(byte[] data, int offset, int count, int mode)
		{
			lock (this.writeLock)
			{
				if (this.handshakeState == 20 && this.processor != null) {
					this.processor.SendWithBookmark(data, offset, count, mode, count);
					return;
				}

				while (this.IsHandshakeIncomplete())
				{
					this.WaitForHandshake();
				}

				try
				{
					this.SendRecords(data, offset, count, mode);
				}
				catch (System.Exception ex)
				{
					this.HandleException(ex);
					if (ex is ConnectionException)
					{
						throw;
					}
					throw new ConnectionException(ex);
				}
			}
		}

		public void SetObserver(IClientSession observer)
		{
			this.state.S = observer;
		}

		/// <summary>
		/// Uses CryptoHelper.CreateHashAlgorithm when state.K or pendingContext reports H() true
		/// with n() and D() false, and CreateHashTransform otherwise. Both key-exchange signature
		/// paths hash through this method.
		/// </summary>
		private HashAlgorithm CreateHandshakeHash(String name)
		{
			bool useTls12Hash = (this.state.K != null && this.state.K.H() && !this.state.K.n() && !this.state.K.D()) || (this.pendingContext != null && this.pendingContext.H() && !this.pendingContext.n() && !this.pendingContext.D());
			if (useTls12Hash)
			{
				return (HashAlgorithm)CryptoHelper.CreateHashAlgorithm(name);
			}
			return (HashAlgorithm)CryptoHelper.CreateHashTransform(name);
		}

		/// <summary>
		/// Notifies the processor and a SessionBase observer, but does not throw or end the
		/// handshake wait, so callers keep going after it.
		/// </summary>
		private void ReportError(int code, String message)
		{
			if (this.processor != null)
			{
				this.processor.OnFailure(new ConnectionException(code, message));
			}

			if (this.state.S != null)
			{
				SessionBase session = this.state.S as SessionBase;
				if (session != null)
				{
					session.OnResult(code, message);
				}
			}
		}

		/// <summary>
		/// Single failure path. Errors that are not ConnectionException are wrapped, the processor
		/// and a SessionBase observer are told, and if the handshake is not established
		/// SignalHandshakeResult wakes anyone waiting for it.
		/// </summary>
		private void HandleException(Exception error)
		{
			ConnectionException exception;

			if ((error is ConnectionException))
			{
				exception = (ConnectionException)error;
			}
			else
			{
				exception = new ConnectionException(error);
			}

			if (this.processor != null)
			{
				this.processor.OnFailure(exception);
			}
			if (this.state.S != null)
			{
				SessionBase session = this.state.S as SessionBase;
				if (session != null)
				{
					session.OnResult(exception.ReadErrorCode(), error.Message);
				}
			}
			if (this.handshakeState != EstablishedState)
			{
				this.SignalHandshakeResult(exception);
			}
		}

		private void Log(String message)
		{
			if (this.state.S != null)
			{
				this.state.S.uN(message);
			}
		}

		/// <summary>
		/// Without an observer, the answer is whether status equals TlsUtilities.gnb. With one, the
		/// observer gets the encoded chain, subject, serial and description and may overwrite
		/// result[0], the one-element array acting as an in-out flag. A status other than gnb is
		/// put in front of the description as bracketed hex.
		/// </summary>
		private bool ConfirmCertificate(byte[] encoded, CertificateRecord certificate, uint status, String description)
		{
			bool accepted = status == TlsUtilities.gnb;

			if (this.state.S != null)
			{
				bool[] result = new bool[1];
				result[0] = status == TlsUtilities.gnb;
				if (status != TlsUtilities.gnb)
				{
					description = string.Concat("[", EncodingHelper.FormatHexInt((int)status), "] ", description);
				}
				this.state.S.J(encoded, certificate.GetSubjectName(), certificate.GetSerialNumber(), description, result);
				accepted = result[0];
			}
			return accepted;
		}

		/// <summary>
		/// Called with null from CompleteHandshake and with the error from HandleException. Only a
		/// ProxyClient observer stores the value and is called, while the processor's OnIdle runs
		/// either way.
		/// </summary>
		private void SignalHandshakeResult(ConnectionException error)
		{
			if (this.state.S != null)
			{
				ProxyClient client = this.state.S as ProxyClient;
				if (client != null)
				{
					this.fatalException = error;
					client.OnSslHandshake(error);
				}
			}
			if (this.processor != null)
			{
				this.processor.OnIdle();
			}
		}

		/// <summary>
		/// Each pass of the wait loops calls Tick once. Those loops end only when processing driven
		/// by Tick changes handshakeState.
		/// </summary>
		private void WaitForHandshake()
		{
			if (this.processor != null)
			{
				this.processor.Tick();
			}
		}

		/// <summary>
		/// While state.i is set, Output appends to it instead of sending, so a whole handshake
		/// flight leaves in one send. 16384 is only the starting capacity.
		/// </summary>
		private void BeginBuffering() {
			this.state.i = new PacketBuffer2(MaxFragmentLength);
		}

		/// <summary>
		/// state.i is cleared before Output, so Output sends the collected bytes instead of
		/// appending them to the same buffer.
		/// </summary>
		private void FlushBuffered() {
			PacketBuffer2 buffered = this.state.i;
			this.state.i = null;
			this.Output(buffered);
		}

		/// <summary>
		/// Chunks are at most MaxFragmentLength bytes, so 40000 bytes go out as 16384, 16384 and
		/// 7232. The handshake wait is repeated per chunk, so a renegotiation that starts mid-write
		/// finishes before the next chunk. Mode 2 hands a copy of each chunk to ResendSaved, mode 3
		/// calls it with null, and other modes do neither.
		/// </summary>
		private void SendRecords(byte[] data, int offset, int count, int mode)
		{
			// Split the data so that it fits into the maximum fragment size.
			for (int remaining = count; remaining > 0;)
			{
				int chunk = Math.Min(MaxFragmentLength, remaining);
				while (this.IsHandshakeIncomplete())
				{
					this.WaitForHandshake();
				}

				// Type 23 is the content type that ProcessRecord routes to ProcessApplicationData
				// on the receiving side.
				this.WriteRecord(23, this.state.K.i, data, offset, chunk);

				if (mode == 2 && this.processor != null)
				{
					this.processor.ResendSaved((byte[])EncodingHelper.SliceBytes(data, offset, chunk));
				}
				else if (mode == 3 && this.processor != null)
				{
					this.processor.ResendSaved(null);
				}

				offset += chunk;
				remaining -= chunk;
			}
		}

		private void SendRecord(byte type, short version, PacketBuffer2 content)
		{
			this.WriteRecord(type, version, content.GetRawBuffer(), 0, content.GetLength());
		}

		/// <summary>
		/// Builds the header (type, version, two-byte length) and the body. When state.K.S() is
		/// true, the read position is reset so EncryptAndSend can read the header back from the
		/// start; otherwise the plain record is output as is.
		/// </summary>
		private void WriteRecord(byte type, short version, byte[] data, int offset, int length)
		{
			PacketBuffer2 record = this.CreateRecordHeader(type, version);
			record.WriteUInt16(length);
			record.AppendRange(data, offset, length);

			if (this.state.K != null && this.state.K.S())
			{
				record.ResetReadPosition();
				this.EncryptAndSend(record);
			}
			else
			{
				this.Output(record);
			}
		}

		/// <summary>
		/// The length is written before the bytes join the transcript, so handshakeMessages holds
		/// the final message as sent.
		/// </summary>
		private void SendHandshake(PacketBuffer2 message)
		{
			this.SetHandshakeLength(message);
			this.handshakeMessages.AppendBytes(message.GetRawBuffer());
			this.SendRecord(22, this.pendingContext.i, message);
		}

		/// <summary>
		/// Writes the body length into the handshake message header.
		/// </summary>
		private void SetHandshakeLength(PacketBuffer2 message)
		{
			// The four header bytes are not counted, so a ServerHelloDone, which is only its
			// header, gets length 0.
			int length = message.GetLength() - 4;
			message.WriteInt24At(1, length);
		}

		/// <summary>
		/// Adds the MAC and padding to a record, encrypts it and sends it.
		/// </summary>
		private void EncryptAndSend(PacketBuffer2 record)
		{
			byte type = record.ReadByte();
			short version = record.ReadShort();
			int length = record.ReadShort();

			PacketBuffer2 plain = new PacketBuffer2();

			int blockSize = this.state.K.gnk.Channel.GetBlockByteSize();

			// Only for non-wrapper channels when state.K.w() is true, a random block goes before
			// the content. The MAC below is computed on the content alone, without this block.
			if (!this.state.K.gnk.Channel.IsWrapperCipher() && this.state.K.w())
			{
				plain.AppendBytes((byte[])CryptoHelper.GenerateRandomBytes(blockSize));
			}

			byte[] content = record.ReadBytes(length);
			plain.AppendBytes(content);

			// NextSequence is taken once per record, so the write-side count moves with every
			// record encrypted here.
			this.AppendMac(content, plain, this.state.K.gnk.NextSequence(), type);

			if (!this.state.K.gnk.Channel.IsWrapperCipher())
			{
				int used = plain.GetLength();
				// Padding and its length byte fill to a block boundary. With 16-byte blocks and 37
				// bytes used, (37+1)%16 is 6, giving 10 bytes of value 10 plus a length byte of
				// 10, 48 bytes in all. With 31 bytes used, the result 16 becomes 0 and only the
				// length byte 0 is added.
				int padding = blockSize - (used + 1) % blockSize;
				if (padding == blockSize)
				{
					padding = 0;
				}
				for (int index = 0; index < padding; index++)
				{
					plain.WriteByte(padding);
				}
				plain.WriteByte(padding);
			}

			byte[] encrypted = (byte[])this.state.K.gnk.Channel.EncryptBlock(plain.ToArray());

			// A new header carries the ciphertext length, since the IV, MAC and padding change the
			// size.
			PacketBuffer2 output = this.CreateRecordHeader(type, version);
			output.WriteUInt16(encrypted.Length);
			output.AppendBytes(encrypted);

			this.Output(output);
		}

		/// <summary>
		/// Without buffering, the record is sent at once in mode 1, or dropped when there is no
		/// processor. With buffering, it waits in state.i for FlushBuffered.
		/// </summary>
		private void Output(PacketBuffer2 record)
		{
			byte[] raw = record.GetRawBuffer();
			int length = record.GetLength();
			if (this.state.i == null)
			{
				if (this.processor != null)
				{
					this.processor.SendWithBookmark(raw, 0, length, 1, length);
				}
			}
			else {
				this.state.i.AppendRange(raw, 0, length);
			}
		}

		private PacketBuffer2 CreateRecordHeader(byte type, short version)
		{
			PacketBuffer2 record = new PacketBuffer2();

			record.PutByte(type);
			record.WriteInt16(version);

			return record;
		}

		/// <summary>
		/// Type plus a three-byte zero placeholder, which SetHandshakeLength fills in when
		/// SendHandshake sends the message.
		/// </summary>
		private PacketBuffer2 CreateHandshakeMessage(byte type)
		{
			PacketBuffer2 message = new PacketBuffer2();

			message.PutByte(type);
			message.WriteInt24(0);

			return message;
		}

		/// <summary>
		/// After close (state 20), records are passed through undecoded. Otherwise the record is
		/// decrypted when state.K.L() is true and dispatched by content type. If a handshake
		/// message was left unfinished, this record's bytes after its five-byte header are joined
		/// to the stored start and handled as type 22 with the joined length, whatever the header
		/// says. Unknown types are taken as SSL 2.0 only in state 2 and end the connection anywhere
		/// else.
		/// </summary>
		private void ProcessRecord(PacketBuffer2 record)
		{
			PacketBuffer2 current = record;

			if (this.handshakeState == 20)
			{
				this.Deliver(current.GetRawBuffer(), 0, current.GetLength());
				return;
			}

			if (this.state.K != null && this.state.K.L()) {
				current = this.DecryptRecord(current);
			}

			byte type = 0;
			// Only a default; the normal path overwrites it from the record header.
			int version = (this.state.K != null) ? this.state.K.i : ((this.pendingContext != null) ? this.pendingContext.i : this.GetHighestVersion());
			int length = 0;

			if (this.pendingHandshakeData != null)
			{
				byte[] combined = (byte[])TlsUtilities.S(this.pendingHandshakeData, (byte[])current.SliceFrom(5));

				current = new PacketBuffer2(combined);

				type = 22;
				length = combined.Length;
				this.pendingHandshakeData = null;
			}
			else
			{
				type = current.ReadByte();
				version = current.ReadShort();
				length = current.ReadShort();
			}

			switch (type)
			{
				case 22:
				{
					this.ProcessHandshakeRecord(current, length);
					break;
				}

				case 21:
				{
					this.ProcessAlert(current);
					break;
				}

				case 20:
				{
					this.ProcessChangeCipherSpec();
					break;
				}

				case 23:
				{
					this.ProcessApplicationData(current, length);
					break;
				}

				default:
				{
					if (this.handshakeState == 2)
					{
						// The original record is passed because ProcessSsl2Record re-reads it from
						// the start with the SSL 2.0 layout.
						this.ProcessSsl2Record(record);
					}
					else
					{
						throw new ConnectionException(HandshakeFailureCode, "SSL data packet with unknown Content Type");
					}
					break;
				}
			}
		}

		/// <summary>
		/// The SSL 2.0 header is two length bytes with the top bit set, so only the low 15 bits are
		/// the length. Only message type 1 is accepted, and it begins a new transcript. The
		/// transcript gets the message from offset 2, leaving out the length bytes, which matches
		/// what SendSsl2ClientHello records.
		/// </summary>
		private void ProcessSsl2Record(PacketBuffer2 record)
		{
			record.ResetReadPosition();
			int length = record.ReadShort() & 0x7FFF;
			byte messageType = record.ReadByte();

			switch (messageType)
			{
				case (byte)1:
				{
					this.handshakeMessages = new PacketBuffer2();
					this.UpdateHandshakeDigest(messageType, record, 2, length);
					this.ProcessSsl2ClientHello(record);
					break;
				}

				default:
				{
					throw new ConnectionException(HandshakeFailureCode, "SSL 2.0 not supported");
				}
			}
		}

		/// <summary>
		/// Appends the slice of the message's raw buffer that callers give, normally the message
		/// start and its length including the header.
		/// </summary>
		private void UpdateHandshakeDigest(byte type, PacketBuffer2 message, int offset, int length)
		{
			if (type == 0)
			{
				// HelloRequest messages are not part of the digest
				return;
			}

			this.handshakeMessages.AppendRange(message.GetRawBuffer(), offset, length);
		}

		/// <summary>
		/// Rebuilds a plain record with the same type and version. For non-wrapper channels, the
		/// last byte is the padding length and must be smaller than the data. With state.K.w()
		/// true, one block at the front is treated as the IV and left out of the MAC and of the
		/// result. For example, 48 decrypted bytes with a 20-byte MAC and a last byte of 10 leave
		/// 48-20-11 = 17 content bytes, or 1 after a 16-byte IV.
		/// </summary>
		private PacketBuffer2 DecryptRecord(PacketBuffer2 record)
		{
			PacketBuffer2 result = new PacketBuffer2();
			byte type = record.ReadByte();
			result.PutByte(type);
			short version = record.ReadShort();
			result.WriteInt16(version);

			int length = record.ReadShort(); // encrypted length
			byte[] encrypted = record.ReadBytes(length);

			byte[] decrypted = (byte[])this.state.K.l.Channel.DecryptBlock(encrypted);

			int total = decrypted.Length;

			int padding = 0; // padding length
			int ivLength = 0; // explicit IV length

			if (!this.state.K.l.Channel.IsWrapperCipher())
			{
				padding = decrypted[total - 1] & 0xFF;

				if (padding < 0 || padding >= total)
				{
					this.SendAlert(2, 20);
					throw new ConnectionException(InvalidPaddingCode, "Invalid padding found in encrypted packet");
				}

				if (this.state.K.w())
				{
					ivLength += this.state.K.l.Channel.GetBlockByteSize(); // IV is at the front
				}
			}

			int macLength = this.state.K.l.Channel.GetHashSize();
			int contentLength = total - macLength - (this.state.K.l.Channel.IsWrapperCipher() ? 0 : (padding + 1)); // without mac or padding
			// The sequence is taken before any check, so a rejected record still advances it. Each
			// failure sends an alert with level 2 and code 20, then throws InvalidPaddingCode.
			long sequence = this.state.K.l.NextSequence();
			byte[] calculatedMac = this.ComputeMac(this.state.K.l, decrypted, ivLength, contentLength - ivLength, sequence, type);

			if (!this.state.K.l.Channel.IsWrapperCipher())
			{
				if (this.state.K.H())
				{
					// Only when state.K.H() is true, the bytes from index total-padding to total-2
					// must equal the padding value. For total 48 and padding 10, that is indices
					// 38 to 46.
					for (int index = total - 2; index > (total - 1) - padding; index--)
					{
						if (decrypted[index] != ((byte) padding))
						{
							this.SendAlert(2, 20);
							throw new ConnectionException(InvalidPaddingCode, "Invalid padding found in encrypted packet");
						}
					}
				}
			}

			// The received MAC sits right after the content and must match the computed one byte
			// for byte.
			for (int index = 0; index < macLength; index++)
			{
				if (decrypted[contentLength + index] != calculatedMac[index])
				{
					this.SendAlert(2, 20);
					throw new ConnectionException(InvalidPaddingCode, "Invalid MAC found in encrypted packet");
				}
			}

			// Adjust the length
			result.WriteUInt16(contentLength - ivLength);
			// Append body, discard padding
			result.AppendRange(decrypted, ivLength, contentLength - ivLength);
			// Reset to beginning
			result.ResetReadPosition();

			return result;
		}

		/// <summary>
		/// Keeps the bytes from offset onward in state.koa for the next SendApplicationData call,
		/// or clears it when none are left, so stale bytes are never prepended.
		/// </summary>
		private void SaveRemainder(PacketBuffer2 buffer, int offset)
		{
			int remaining = buffer.GetLength() - offset;

			if (remaining == 0)
			{
				this.state.koa = null;
			}
			else
			{
				this.state.koa = (byte[])buffer.SliceFrom(offset);
			}
		}

		/// <summary>
		/// Returns the next complete record at offset, or null after saving the partial tail. Five
		/// bytes are needed before the TLS length can be read; for example, 10 bytes whose header
		/// says 20 need 25, so they are saved. A first byte for which TlsUtilities.U is false is
		/// fatal on a client. A server reads it as an SSL 2.0 record of its 15-bit length plus two,
		/// taking that length from the start of the buffer.
		/// </summary>
		private PacketBuffer2 ExtractRecord(PacketBuffer2 buffer, int offset)
		{
			int remaining = buffer.GetLength() - offset;

			if (remaining < 5)
			{
				this.SaveRemainder(buffer, offset);
				return null;
			}

			byte type = buffer.GetByte(offset);

			if (TlsUtilities.U(type))
			{
				int length = buffer.ReadShortAt(offset + 3);

				if (remaining < (length + 5))
				{
					this.SaveRemainder(buffer, offset);
					return null;
				}

				return new PacketBuffer2(buffer.GetRawBuffer(), offset, length + 5);
			}

			if (this.isClient)
			{
				throw new ConnectionException(ProtocolErrorCode, "Unrecognized SSL packet data received.");
			}

			int ssl2Length = buffer.ReadShortAt(0) & 0x7FFF;

			if (remaining < (ssl2Length + 2))
			{
				this.SaveRemainder(buffer, offset);
				return null;
			}

			return new PacketBuffer2(buffer.GetRawBuffer(), offset, ssl2Length + 2);
		}

		/// <summary>
		/// Loops until ExtractRecord returns nothing, moving offset by each record's full length,
		/// so several records in one read are all handled before the tail is saved.
		/// </summary>
		private void ProcessRecords(PacketBuffer2 buffer)
		{
			int offset = 0;
			bool more = true;

			while (more)
			{
				PacketBuffer2 record = this.ExtractRecord(buffer, offset);
				if (record != null && record.GetLength() != 0)
				{
					offset += record.GetLength();
					this.ProcessRecord(record);
				}
				else
				{
					more = false;
				}
			}
		}

		/// <summary>
		/// Keeps order: bytes held in state.Q are offered first. If the processor still leaves
		/// some, this record is appended behind them and nothing new is offered; for example, 5
		/// held and 2 taken leave 3 plus this record's length. Otherwise the record is offered and
		/// whatever is not taken becomes state.Q. With no processor, the data is neither delivered
		/// nor held.
		/// </summary>
		private void ProcessApplicationData(PacketBuffer2 record, int length)
		{
			if (this.processor != null)
			{
				int delivered = 0;

				int position = record.GetReadPosition();
				byte[] raw = record.GetRawBuffer();

				if (this.state.Q != null)
				{
					delivered = this.Deliver(this.state.Q, 0, this.state.Q.Length);
					if (delivered < this.state.Q.Length)
					{
						PacketBuffer2 combined = new PacketBuffer2(this.state.Q.Length - delivered + length);
						combined.AppendRange(this.state.Q, delivered, this.state.Q.Length - delivered);
						combined.AppendRange(raw, position, length);
						this.state.Q = combined.GetRawBuffer();
						return;
					}
				}

				delivered = this.Deliver(raw, position, length);
				if (delivered < length)
				{
					this.state.Q = (byte[])EncodingHelper.SliceBytes(raw, position + delivered, length - delivered);
				}
				else
				{
					this.state.Q = null;
				}
			}
		}

		/// <summary>
		/// Returns how many bytes the processor took; with no processor, all count as taken.
		/// </summary>
		private int Deliver(byte[] data, int offset, int count)
		{
			int delivered;
			if (this.processor != null)
			{
				delivered = this.processor.ReadChunk(data, offset, count);
			}
			else
			{
				delivered = count;
			}
			return delivered;
		}

		/// <summary>
		/// Gives held data one more delivery before closing. The taken count is ignored and state.Q
		/// is not trimmed.
		/// </summary>
		private void DeliverBuffered()
		{
			if (this.processor != null && this.state.Q != null)
			{
				this.Deliver(this.state.Q, 0, this.state.Q.Length);
			}
		}

		/// <summary>
		/// Code 0 is handled as close notify at any level: held data is delivered, a close alert is
		/// sent back unless already closed, and the state becomes 20. Other codes at level 2 close
		/// and throw. Anything else is only logged, and the connection continues.
		/// </summary>
		private void ProcessAlert(PacketBuffer2 record)
		{
			byte level = record.ReadByte();
			byte code = record.ReadByte();

			String description = (string)TlsUtilities.q((int)code);

			if (code == 0)
			{
				this.DeliverBuffered();

				this.Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");

				if (this.handshakeState != 20)
				{
					try {
						this.SendAlert(1, 0);
					} catch (ConnectionException) { }
				}

				this.handshakeState = 20;
			}
			else if (level == 2)
			{
				this.handshakeState = 20;
				throw new ConnectionException(InvalidPaddingCode, string.Concat("Received fatal alert: ", description));
			}
			else
			{
				this.Log("Warning Alert: " + description);
			}
		}

		/// <summary>
		/// Installs pendingContext's read side into state.K and calls Reset on it, then applies
		/// pendingContext through w and calls v. This must happen before the peer's Finished
		/// arrives, since ProcessFinished and DecryptRecord work from state.K. Precondition:
		/// state.K exists. CompleteServerHello creates it on a server, and ProcessServerHello or
		/// SendChangeCipherSpec creates it on a client.
		/// </summary>
		private void ProcessChangeCipherSpec()
		{
			this.state.K.l = this.pendingContext.l;
			this.state.K.l.Reset();
			this.Log("ChangeCipherSpec message received. Switching read context");
			this.state.K.w(this.pendingContext);
			this.state.K.v();
		}

		/// <summary>
		/// A record may hold several handshake messages or only part of one. Each message has a
		/// four-byte header with a 24-bit body length. An 82-byte record holding bodies of 70 and 4
		/// processes the first 74 bytes as a copy, then the last 8 in place. If a message needs
		/// more than is left, its start goes to pendingHandshakeData, and ProcessRecord joins it
		/// with the next record.
		/// </summary>
		private void ProcessHandshakeRecord(PacketBuffer2 record, int remaining)
		{
			while (remaining > 0)
			{
				int position = record.GetReadPosition();
				int bodyLength = record.ReadInt24At(position + 1);
				int messageLength = bodyLength + 4;

				if (messageLength == remaining)
				{
					this.ProcessHandshakeMessage(record);
					this.pendingHandshakeData = null;
					remaining -= messageLength;
				}
				else if (messageLength < remaining)
				{
					PacketBuffer2 message = new PacketBuffer2(record.ReadBytes(messageLength));

					this.ProcessHandshakeMessage(message);
					this.pendingHandshakeData = null;
					remaining -= messageLength;
				}
				else
				{
					this.pendingHandshakeData = (byte[])record.SliceFrom(position);
					remaining = 0;
				}
			}
		}

		/// <summary>
		/// Reads the four-byte header, adds the message to the transcript and dispatches by type. A
		/// ClientHello starts a fresh transcript first, so a renegotiation does not carry old
		/// messages.
		/// </summary>
		private void ProcessHandshakeMessage(PacketBuffer2 message)
		{
			int position = message.GetReadPosition();
			byte type = message.ReadByte();
			int length = message.ReadInt24();
			int total = length + 4;

			switch (type)
			{
				case 1:
				{
					this.handshakeMessages = new PacketBuffer2();
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessClientHello(message, length);
					break;
				}

				case 2:
				{
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessServerHello(message, length);
					break;
				}

				case 11:
				{
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessCertificate(message, length);
					break;
				}

				case 12:
				{
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessServerKeyExchange(message, length);
					break;
				}

				case 13:
				{
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessCertificateRequest(message, length);
					break;
				}

				// Checked before being hashed, because the signature covers only the messages that
				// come before it.
				case 15:
				{
					this.ProcessCertificateVerify(message, length);
					this.UpdateHandshakeDigest(type, message, position, total);
					break;
				}

				case 14:
				{
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessServerHelloDone(length);
					break;
				}

				case 16:
				{
					// The server derives keys as soon as the master secret exists, ready for the
					// client's change cipher spec.
					this.UpdateHandshakeDigest(type, message, position, total);
					this.ProcessClientKeyExchange(message, length);
					this.GenerateKeys(this.pendingContext);
					break;
				}

				// Checked before hashing, so the expected value excludes the message itself; then
				// hashed, so our own Finished covers it. Only the side that finishes second
				// replies here. On a resumed session that is the client, because the server sent
				// first in CompleteServerHello. On a full handshake it is the server, because the
				// client sent first in ProcessServerHelloDone.
				case 20:
				{
					this.ProcessFinished(message, length);

					// Hash it for later
					this.UpdateHandshakeDigest(type, message, position, total);

					if ((this.isClient && this.state.T) || (!this.isClient && !this.state.T))
					{
						this.SendChangeCipherSpec();
						this.SendFinished(this.pendingContext);
					}
					this.CompleteHandshake();
					break;
				}

				case 0:
				{
					this.ProcessHelloRequest(message, length);
					break;
				}

				// Unknown types are only logged and kept out of the transcript.
				default:
				{
					this.Log("Unexpected Handshake message: " + type);
					break;
				}
			}
		}

		/// <summary>
		/// Ignored unless established, so a request during a handshake does nothing. With
		/// renegotiation off, a warning alert with code 100 is sent and the session stays as it is.
		/// Otherwise a TLS-format ClientHello starts a new handshake, even when SSL 3.0 is enabled.
		/// </summary>
		private void ProcessHelloRequest(PacketBuffer2 message, int length)
		{
			this.Log("HelloRequest message received; server wants to renegotiate connection");
			if (this.handshakeState != EstablishedState)
			{
				return;
			}

			if (!this.IsRenegotiationAllowed())
			{
				this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				this.SendAlert(1, 100);
				return;
			}

			this.SendTlsClientHello();
		}

		/// <summary>
		/// Accepted in state 2 for a first handshake, or in EstablishedState for a renegotiation,
		/// which is refused with a warning alert when disabled. Reads the version, 32-byte random,
		/// session id, suites and compression methods, picks a suite and compression, fills
		/// pendingContext and answers through CompleteServerHello. Extensions after the compression
		/// list are not read.
		/// </summary>
		private void ProcessClientHello(PacketBuffer2 message, int length)
		{
			this.Log("ClientHello message received");
			if (this.handshakeState == EstablishedState && !this.IsRenegotiationAllowed())
			{
				this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				this.SendAlert(1, 100);
				return;
			}

			if (this.handshakeState != EstablishedState && this.handshakeState != 2)
			{
				this.UnexpectedMessage("ClientHello");
			}

			this.pendingContext = this.CreateContext();

			// The offered version stays in u, which ProcessRsaClientKeyExchange compares with the
			// pre-master secret; i gets the negotiated version.
			short version = message.ReadShort();
			this.pendingContext.u = version;

			version = this.NegotiateVersion(version);

			this.pendingContext.i = version;

			this.pendingContext.gng = message.ReadBytes(32);

			// A session id found in the store is kept, so the ServerHello echoes it and
			// CompleteServerHello resumes. An id not found, which is always the case without a
			// store, is replaced by a fresh 32-byte one.
			byte[] sessionId = message.ReadBytes(message.ReadByte());
			CacheEntry session = this.FindSession(sessionId);
			if (session == null)
			{
				sessionId = this.GenerateSessionId();
			}

			// The list length is in bytes, two per suite, so 8 bytes give four suites.
			int suiteCount = message.ReadShort() / 2;
			int[] suites = new int[suiteCount];
			for (int index = 0; index < suiteCount; index++)
			{
				suites[index] = message.ReadShort();
			}

			CipherSuite suite = CipherSuite.SelectSuite(suites, this.localCertificate, this.state.N, this.authenticateClients, this.allowWeakCiphers);
			if (suite == null)
			{
				this.SendAlert(2, 40);
				throw new ConnectionException(HandshakeFailureCode, "Could not agree on a cipher suite");
			}

			this.Log("Choosing Cipher Suite " + suite);

			// Only the null method 0 is accepted. {1, 0} selects 0, while {1} leaves -1 and ends
			// with a fatal alert.
			byte[] compressionMethods = message.ReadBytes(message.ReadByte());
			int compression = -1;

			for (int index = 0; index < compressionMethods.Length; index++)
			{
				if (compressionMethods[index] == 0)
				{
					compression = compressionMethods[index];
					break;
				}
			}

			if (compression != 0)
			{
				this.SendAlert(2, 40);
				throw new ConnectionException(HandshakeFailureCode, "Could not agree on a compression method");
			}

			this.pendingContext.gnf = sessionId;

			this.pendingContext.l.SetChannel(suite);
			this.pendingContext.l.SetCounter(compression);

			// The write side gets a clone, so read and write hold separate CipherSuite objects.
			this.pendingContext.gnk.SetChannel(suite.CloneSuite());
			this.pendingContext.gnk.SetCounter(compression);

			this.pendingContext.v();

			this.CompleteServerHello(session);
		}

		/// <summary>
		/// SSL 2.0-format hello: version, spec list length (three bytes per spec), session id
		/// length and challenge length, then the specs, session id and challenge. Versions below
		/// SSL 3.0 are refused. The session id is read and discarded, and a fresh one is issued.
		/// </summary>
		private void ProcessSsl2ClientHello(PacketBuffer2 message)
		{
			this.Log("ClientHello (SSL2) message received");

			short version = message.ReadShort();

			if (version < Ssl3Version)
			{
				throw new ConnectionException(HandshakeFailureCode, "SSL2 not supported");
			}

			this.pendingContext = this.CreateContext();

			this.pendingContext.u = version;

			version = this.NegotiateVersion(version);

			this.pendingContext.i = version;

			int suiteCount = message.ReadShort() / 3;
			int sessionIdLength = message.ReadShort();
			int challengeLength = message.ReadShort();

			int[] suites = new int[suiteCount];

			for (int index = 0; index < suiteCount; index++)
			{
				suites[index] = message.ReadInt24();
			}

			CipherSuite suite = CipherSuite.SelectSuite(suites, this.localCertificate, this.state.N, this.authenticateClients, this.allowWeakCiphers);

			if (suite == null)
			{
				this.SendAlert(2, 40);
				throw new ConnectionException(HandshakeFailureCode, "Could not agree on a cipher suite");
			}

			this.Log("Choosing Cipher Suite " + suite);

			message.ReadBytes(sessionIdLength);

			byte[] sessionId = this.GenerateSessionId();
			byte[] challenge = message.ReadBytes(challengeLength);

			if (challengeLength < 16)
			{
				throw new ConnectionException(HandshakeFailureCode, "SSL2 ClientHello challenge too short");
			}

			// Challenges of 16 to 31 bytes are right-aligned in 32 bytes with leading zeros;
			// longer ones keep their last 32 bytes. A 16-byte challenge from SendSsl2ClientHello
			// lands in bytes 16 to 31 with zeros before it. These are the same 32 bytes that
			// client holds after zeroing the first half of its random.
			if (challengeLength >= 16 && challengeLength < 32)
			{
				byte[] padded = new byte[32];
				UtilityHelpers.CopyArray(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
				challenge = padded;
			}
			else if (challengeLength > 32)
			{
				byte[] truncated = new byte[32];
				UtilityHelpers.CopyArray(challenge, challenge.Length - truncated.Length, truncated, 0, truncated.Length);
				challenge = truncated;
			}

			this.pendingContext.gnf = sessionId;
			this.pendingContext.gng = challenge;
			this.pendingContext.l.SetChannel(suite);
			this.pendingContext.gnk.SetChannel(suite);
			this.pendingContext.l.SetCounter(0);
			this.pendingContext.gnk.SetCounter(0);
			this.pendingContext.v();

			// No session is looked up here, so an SSL 2.0 hello never resumes.
			this.CompleteServerHello(null);
		}

		/// <summary>
		/// Sends the ServerHello and enters state 8. For a found session, its stored value becomes
		/// V, keys are derived, and change cipher spec and Finished go out at once, so the client
		/// answers second. Otherwise these messages are buffered and sent together: Certificate
		/// (unless there is no certificate or the suite is anonymous), ServerKeyExchange,
		/// CertificateRequest (only for non-anonymous suites when authenticating clients) and
		/// ServerHelloDone. The finally block flushes whatever was built, even when a step throws.
		/// </summary>
		private void CompleteServerHello(CacheEntry session)
		{
			this.SendServerHello(this.pendingContext);

			this.handshakeState = 8;

			// ProcessChangeCipherSpec writes into state.K, so state.K must exist before the
			// client's change cipher spec arrives.
			if (this.state.K == null)
			{
				this.state.K = this.CreateContext();
			}

			if (session != null)
			{
				this.pendingContext.V = session.GetRawValue();
				this.state.T = true;
				this.GenerateKeys(this.pendingContext);
				this.SendChangeCipherSpec();
				this.SendFinished(this.pendingContext);
				return;
			}

			this.BeginBuffering();

			try
			{
				if (this.localCertificate != null && !this.pendingContext.l.Channel.IsAnonymous())
				{
					this.SendCertificate();
				}

				this.SendServerKeyExchange();

				if (this.authenticateClients && !this.pendingContext.l.Channel.IsAnonymous())
				{
					this.SendCertificateRequest();
				}

				this.SendServerHelloDone();
			}
			finally
			{
				this.FlushBuffered();
			}
		}

		/// <summary>
		/// Accepted only in state 0, right after our ClientHello. The fixed part is the version (2
		/// bytes), random (32), id length (1) plus the id, suite (2) and compression (1).
		/// </summary>
		private void ProcessServerHello(PacketBuffer2 message, int length)
		{
			this.Log("ServerHello message received");

			if (this.handshakeState != 0)
			{
				this.UnexpectedMessage("ServerHello");
			}

			short version = message.ReadShort();
			if (!this.IsVersionEnabled(version))
			{
				throw new ConnectionException(ProtocolErrorCode, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
			}

			// length tracks what is left, to detect extensions. With a 32-byte id the fixed part
			// is 70 bytes, so a length of 70 leaves 0 and no extensions are read, while 76 leaves
			// 6 and the extension block is skipped unparsed.
			length -= 2;

			this.pendingContext.p = message.ReadBytes(32);
			length -= 32;

			byte[] sessionId = message.ReadBytes(message.ReadByte());
			length -= sessionId.Length + 1;

			int cipherId = message.ReadShort();
			byte compression = message.ReadByte();
			length -= 2 + 1;

			this.pendingContext.i = version;
			this.pendingContext.gnf = sessionId;
			this.pendingContext.l.SetChannelFromId(cipherId);
			this.pendingContext.l.SetCounter(compression);
			this.pendingContext.gnk.SetChannelFromId(cipherId);
			this.pendingContext.gnk.SetCounter(compression);
			this.pendingContext.v();

			if (length > 0)
			{
				int extensionsLength = message.ReadShort();
				if (extensionsLength > 0)
				{
					message.ReadBytes(extensionsLength);
				}
			}

			this.Log("Selected " + this.pendingContext.l.Channel + " cipher suite");

			this.handshakeState = 1;
			this.state.T = false;

			// Resumption is chosen only when the server echoes the non-empty id of resumeSession.
			// Keys then come from V, which CreateContext copied from that session; state 8 awaits
			// the server's Finished, and our own Finished is sent when it arrives. Otherwise state
			// 1 expects a Certificate or key exchange.
			if (this.resumeSession != null && (sessionId.Length > 0) && this.resumeSession.KeyEquals(sessionId))
			{
				this.handshakeState = 8;
				this.GenerateKeys(this.pendingContext);
				if (this.state.K == null)
				{
					this.state.K = this.pendingContext;
				}
				else
				{
					this.state.K.w(this.pendingContext);
				}

				this.state.T = true;

				this.Log("Resuming previous SSL session.");
			}

		}

		/// <summary>
		/// Accepted by a client in state 1, and by a server only in state 3, after it sent a
		/// CertificateRequest. Reads the 24-bit list length, then entries each prefixed by a 24-bit
		/// length; empty entries are skipped. The first certificate becomes gnh, which
		/// VerifyCertificate checks. A server that authenticates clients and gets none throws;
		/// otherwise a server moves to state 4.
		/// </summary>
		private void ProcessCertificate(PacketBuffer2 message, int length)
		{
			this.Log("Certificate message received");

			if ((this.isClient && this.handshakeState != 1) || (!this.isClient && this.handshakeState != 3))
			{
				this.UnexpectedMessage("Certificate");
			}

			ElementList certificates = new ElementList();
			int total = message.ReadInt24();
			int read = 0;

			while (read < total)
			{
				int certificateLength = message.ReadInt24();
				read += 3;

				if (certificateLength <= 0)
				{
					continue;
				}

				byte[] der = message.ReadBytes(certificateLength);

				certificates.Add(der);
				read += certificateLength;

				// Stopping here when IsChainComplete is false means only the leaf is kept and
				// verified.
				if (!this.IsChainComplete()) {
					break;
				}
			}

			if (certificates.GetCount() > 0)
			{
				this.pendingContext.gnh = new CertificateRecord((byte[])certificates.GetItem(0));
			}

			if (this.pendingContext.gnh == null)
			{
				if (!this.isClient && this.authenticateClients)
				{
					throw new ConnectionException(ProtocolErrorCode, "Client did not send any certificates and SSLAuthenticateClients is true");
				}
			}

			this.VerifyCertificate(this.pendingContext.gnh, certificates);

			if (!this.isClient)
			{
				this.handshakeState = 4;
			}

		}

		/// <summary>
		/// Accepted only in state 4. When pendingContext.D() is true, a two-byte algorithm id is
		/// skipped. The hash is computed over the transcript so far, in the same way as
		/// SendCertificateVerify, and on success the server enters state 8 to await Finished.
		/// </summary>
		private void ProcessCertificateVerify(PacketBuffer2 message, int length)
		{
			this.Log("CertificateVerify message received");

			if (this.handshakeState != 4)
			{
				this.UnexpectedMessage("CertificateVerify");
			}

			if (this.pendingContext.D())
			{
				message.ReadShort();
			}

			byte[] signature = message.ReadBytes(message.ReadShort());
			byte[] messages = this.GetHandshakeMessages();

			byte[] hash = null;
			if (this.pendingContext.n())
			{
				hash = this.ComputeSsl3Finished(null, this.pendingContext.V, messages);
			}
			else
			{
				hash = this.pendingContext.gnh.GetKeyKind() == 1 ? (byte[])this.pendingContext.n(messages) : CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(messages);
			}

			// A key of kind 1 is checked with SHA256 when D() is true and with MD5SHA1 otherwise;
			// other keys use SHA1.
			String algorithm = this.pendingContext.gnh.GetKeyKind() == 1 ? (this.pendingContext.D() ? "SHA256" : "MD5SHA1") : "SHA1";

			if (!this.pendingContext.n(hash, signature, algorithm))
			{
				this.Log("Could not validate client certificate verify message");
				throw new ConnectionException(ProtocolErrorCode, "Could not verify certificate verify signature");
			}

			this.handshakeState = 8;
		}

		/// <summary>
		/// Accepted only in state 1. Exchange kinds 1 and 2 carry RSA parameters; every other kind
		/// carries Diffie-Hellman ones.
		/// </summary>
		private void ProcessServerKeyExchange(PacketBuffer2 message, int length)
		{
			this.Log("ServerKeyExchange message received");

			if (this.handshakeState != 1)
			{
				this.UnexpectedMessage("ServerKeyExchange");
			}

			switch (this.pendingContext.l.Channel.GetExchangeKind())
			{
				case 1:
				case 2:
				{
					this.ProcessRsaServerKeyExchange(message, length);
					break;
				}

				default:
				{
					this.ProcessDhServerKeyExchange(message, length);
					break;
				}
			}
		}

		/// <summary>
		/// Accepted only in state 1. The certificate types and authority names are read and
		/// discarded. Only gne is set, which makes ProcessServerHelloDone send Certificate and
		/// CertificateVerify.
		/// </summary>
		private void ProcessCertificateRequest(PacketBuffer2 message, int length)
		{
			this.Log("CertificateRequest message received");

			if (this.handshakeState != 1)
			{
				this.UnexpectedMessage("CertificateRequest");
			}

			int typeCount = message.ReadByte() & 0xffff;
			int[] certificateTypes = new int[typeCount];

			for (int index = 0; index < typeCount; index++)
			{
				certificateTypes[index] = message.ReadByte();
			}

			int authoritiesLength = message.ReadShort();
			message.ReadBytes(authoritiesLength);

			this.pendingContext.gne = true;
		}

		/// <summary>
		/// Reads the prime, generator and public value, each behind a two-byte length. Without weak
		/// ciphers allowed, a prime under 1024 bits is fatal; for example, a 96-byte prime is 768
		/// bits. The signed bytes are exactly the span just read. For non-anonymous suites a
		/// signature follows, preceded by a two-byte algorithm id when D() is true. The exchange is
		/// kept in gnj for the ClientKeyExchange.
		/// </summary>
		private void ProcessDhServerKeyExchange(PacketBuffer2 message, int length)
		{
			KeyExchange keyExchange = (KeyExchange)KeyExchange.CreateClient();

			int start = message.GetReadPosition();

			keyExchange.SetPrime(message.ReadBytes(message.ReadShort()));
			keyExchange.SetGenerator(message.ReadBytes(message.ReadShort()));
			keyExchange.ReceiveRemoteBytes(message.ReadBytes(message.ReadShort()));

			if (!this.allowWeakCiphers && ((keyExchange.GetPrimeBytes().Length * 8) < 1024))
			{
				this.SendAlert(2, 47);
				throw new ConnectionException(InvalidPaddingCode, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
			}

			int end = message.GetReadPosition();
			int paramsLength = end - start;

			byte[] parameters = (byte[])message.CopyBytes(start, paramsLength);

			if (!this.pendingContext.l.Channel.IsAnonymous())
			{
				String algorithm = this.pendingContext.l.Channel.RequiresRsa() ? "MD5SHA1" : "SHA1";

				if (this.pendingContext.D())
				{
					int signatureAlgorithm = message.ReadShort();

					if (this.pendingContext.l.Channel.RequiresRsa())
					{
						algorithm = "SHA256";
					}
					// 513 is the byte pair 2, 1, which ParseSignatureAlgorithms produces for
					// sha1-rsa.
					if (signatureAlgorithm == 513)
					{
						algorithm = "SHA1";
					}
				}

				this.VerifyKeyExchangeSignature(parameters, message, algorithm);
			}

			this.pendingContext.gnj = keyExchange;
		}

		/// <summary>
		/// The modulus and exponent, each behind a two-byte length, form the signed span. The
		/// signature is verified before the parameters are handed to pendingContext.k.
		/// </summary>
		private void ProcessRsaServerKeyExchange(PacketBuffer2 message, int length)
		{
			RSAParameters parameters = new RSAParameters();

			int start = message.GetReadPosition();

			parameters.Modulus = message.ReadBytes(message.ReadShort());
			parameters.Exponent = message.ReadBytes(message.ReadShort());

			int end = message.GetReadPosition();
			byte[] signedParams = (byte[])message.CopyBytes(start, end - start);

			String algorithm = this.pendingContext.l.Channel.RequiresRsa() ? "MD5SHA1" : "SHA1";
			if (this.pendingContext.D())
			{
				int signatureAlgorithm = message.ReadShort();

				if (this.pendingContext.l.Channel.RequiresRsa())
				{
					algorithm = "SHA256";
				}
				if (signatureAlgorithm == 513)
				{
					algorithm = "SHA1";
				}
			}

			this.VerifyKeyExchangeSignature(signedParams, message, algorithm);

			this.pendingContext.k(parameters);
		}

		/// <summary>
		/// Moves to state 8 and sends the client's flight as one buffered send. Certificate and
		/// CertificateVerify go only when requested. CertificateVerify follows ClientKeyExchange
		/// because, when n() is true, its hash uses the V set there, and in every case the
		/// transcript it signs includes the key exchange. Change cipher spec then switches the
		/// write side, so Finished goes out encrypted.
		/// </summary>
		private void ProcessServerHelloDone(int length)
		{
			this.Log("ServerHelloDone message received");

			this.handshakeState = 8;

			this.BeginBuffering();
			try
			{
				if (this.pendingContext.gne)
				{
					this.SendCertificate();
				}

				this.SendClientKeyExchange();

				if (this.pendingContext.gne)
				{
					this.SendCertificateVerify();
				}

				this.SendChangeCipherSpec();

				this.SendFinished(this.pendingContext);
			}
			finally
			{
				this.FlushBuffered();
			}
		}

		/// <summary>
		/// Accepted only in state 8. The expected bytes come from the transcript, which does not
		/// yet include this message, and from state.K.U(false). A mismatch sends a fatal alert with
		/// code 40 and throws.
		/// </summary>
		private void ProcessFinished(PacketBuffer2 message, int length)
		{
			if (this.handshakeState != 8)
			{
				this.UnexpectedMessage("Finished");
			}

			byte[] received = message.ReadBytes(length);

			byte[] label = (byte[])this.state.K.U(false);

			byte[] expected = this.ComputeFinished(this.state.K, label);

			for (int index = 0; index < expected.Length; index++)
			{
				if (expected[index] != received[index])
				{
					this.SendAlert(2, 40);
					throw new ConnectionException(InvalidPaddingCode, "Could not verify the Finished message received");
				}
			}

			this.Log("Finished message received and verified successfully");
		}

		/// <summary>
		/// Accepted in state 8, or in state 4 after a client certificate was received.
		/// </summary>
		private void ProcessClientKeyExchange(PacketBuffer2 message, int length)
		{
			if (this.handshakeState != 8 && this.handshakeState != 4)
			{
				this.UnexpectedMessage("ClientKeyExchange");
			}

			switch (this.pendingContext.l.Channel.GetExchangeKind())
			{
				case 1:
				case 2:
				{
					this.ProcessRsaClientKeyExchange(message, length);
					break;
				}

				default:
				{
					this.ProcessDhClientKeyExchange(message, length);
					break;
				}
			}
		}

		/// <summary>
		/// When pendingContext.H() is true, the encrypted block has its own two-byte length;
		/// otherwise it fills the message. The decrypted secret must start with the two bytes of
		/// the version the client offered, such as 3, 3 for 771. If it does not, a random 48-byte
		/// secret is used instead, so no error is raised here and the handshake fails later at
		/// Finished, because the two sides then hold different master secrets.
		/// </summary>
		private void ProcessRsaClientKeyExchange(PacketBuffer2 message, int length)
		{
			this.Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");

			int encryptedLength = length;
			if (this.pendingContext.H())
			{
				encryptedLength = message.ReadShort();
			}

			byte[] encrypted = message.ReadBytes(encryptedLength);

			byte[] preMasterSecret = (byte[])this.pendingContext.y(encrypted);

			short major = (byte)(this.pendingContext.u >> 8);
			short minor = (byte)(this.pendingContext.u & 255);

			if (preMasterSecret[0] != major || preMasterSecret[1] != minor)
			{
				preMasterSecret = (byte[])CryptoHelper.GenerateRandomBytes(48);
				this.Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
			}

			this.GenerateMasterSecret(preMasterSecret);
			// The pre-master secret is zeroed once the master secret is derived.
			this.Clear(preMasterSecret);
		}

		/// <summary>
		/// An empty public value is refused, with one of two errors depending on whether a client
		/// certificate arrived. Otherwise the shared secret, passed through TlsSecurityContext.v,
		/// feeds the master secret and is then zeroed.
		/// </summary>
		private void ProcessDhClientKeyExchange(PacketBuffer2 message, int length)
		{
			this.Log("ClientKeyExchange with client's diffie-hellman public key received");

			byte[] publicValue = message.ReadBytes(message.ReadShort());

			if (publicValue.Length != 0)
			{
				this.pendingContext.gnj.ReceiveRemoteBytes(publicValue);
			}
			else
			{
				if (this.pendingContext.gnh == null)
				{
					throw new ConnectionException(ProtocolErrorCode, "Client has no certificate and didn't provide DH keys");
				}

				throw new ConnectionException(HandshakeFailureCode, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
			}

			byte[] sharedSecret = (byte[])this.pendingContext.gnj.GetSharedSecretBytes();

			this.GenerateMasterSecret(TlsSecurityContext.v(sharedSecret));
			this.Clear(sharedSecret);
		}

		/// <summary>
		/// Logs the negotiated parameters, drops the transcript and enters EstablishedState, which
		/// releases WriteData's wait; SignalHandshakeResult(null) then reports success. Versions
		/// other than the four known ones add nothing after "Protocol: ".
		/// </summary>
		private void CompleteHandshake()
		{
			String log = "Negotiated SSL parameters:";

			log = log + " Protocol: ";
			switch (this.state.K.i)
			{
				case 768:
				{
					log = log + "SSL3";
					break;
				}
				case 769:
				{
					log = log + "TLS1";
					break;
				}
				case 770:
				{
					log = log + "TLS1.1";
					break;
				}
				case 771:
				{
					log = log + "TLS1.2";
					break;
				}
			}

			CipherSuite suite = this.state.K.l.Channel;

			log = string.Concat(new object[] { log, " Cipher: ", suite.GetName(), " Cipher strength: ", suite.GetIvLength() * 8 });
			log = log + " Hash: " + suite.GetHashName();
			log = log + " Hash Strength: " + EncodingHelper.FormatLongAsText(suite.GetHashSize(), 4);
			log = log + " Key exchange: " + suite.GetExchangeName();
			log = string.Concat(log, " Key exchange strength: ", this.state.K.b());
			this.Log(log);

			this.handshakeMessages = null;
			this.handshakeState = EstablishedState;

			this.SignalHandshakeResult(null);
		}

		/// <summary>
		/// Sends a fatal alert whose code is EstablishedState's value, 10, and throws, so
		/// processing stops at the first message that arrives out of order.
		/// </summary>
		private void UnexpectedMessage(String messageName)
		{
			this.SendAlert(2, EstablishedState);
			this.Log("Unexpected " + messageName + " message received from peer. Aborting.");
			throw new ConnectionException(ProtocolErrorCode, messageName);
		}

		/// <summary>
		/// With SSL 3.0 enabled, which the default flags include, the hello uses the SSL
		/// 2.0-compatible format; otherwise it uses the TLS format.
		/// </summary>
		private void SendClientHello()
		{
			if (this.IsSsl3Enabled())
			{
				this.SendSsl2ClientHello();
			}
			else
			{
				this.SendTlsClientHello();
			}
		}

		/// <summary>
		/// Resets the handshake to state 0 with a new context and transcript. The record starts
		/// with a two-byte placeholder for the length, then type 1, the version, the spec list
		/// length (three bytes per suite), the session id length and a challenge length of 16. The
		/// suites follow as 24-bit values, then the session id and the challenge.
		/// </summary>
		private void SendSsl2ClientHello()
		{
			this.handshakeState = 0;

			this.pendingHandshakeData = null;

			this.handshakeMessages = new PacketBuffer2();

			this.pendingContext = this.CreateContext();

			PacketBuffer2 message = new PacketBuffer2();

			message.WriteUInt16(0);
			message.PutByte(1);

			this.pendingContext.u = this.GetHighestVersion();

			message.WriteInt16(this.pendingContext.u);

			int[] suites = (int[])CipherSuite.ResolveSuiteList(this.state.N, (int)this.pendingContext.u, this.allowWeakCiphers);

			byte[] sessionId = this.pendingContext.gnf;

			if (sessionId == null)
			{
				sessionId = (byte[])SessionBase.emptyBytes;
			}

			message.WriteUInt16(suites.Length * 3);
			message.WriteUInt16(sessionId.Length);
			message.WriteUInt16(16);

			for (int index = 0; index < suites.Length; index++)
			{
				message.WriteInt24(suites[index]);
			}

			message.AppendBytes(sessionId);

			// Zeroing the first 16 bytes of the random and sending bytes 16 to 31 as the challenge
			// makes this side's 32-byte random match the one ProcessSsl2ClientHello builds from a
			// 16-byte challenge.
			for (int index = 0; index < 16; index++)
			{
				this.pendingContext.gng[index] = (byte) 0;
			}

			message.AppendRange(this.pendingContext.gng, 16, 16);

			// The length excludes its own two bytes and has the top bit set. Three suites and no
			// session id give 36 bytes, so 34 is written as 0x8022. The transcript gets the same
			// 34 bytes.
			int length = message.GetLength() - 2;
			length = (length & 0x7FFF) | 0x8000;
			message.WriteShortAt(0, length);

			this.handshakeMessages.AppendRange(message.GetRawBuffer(), 2, message.GetLength() - 2);

			this.Output(message);

			this.Log("ClientHello (SSL2) message sent");
		}

		/// <summary>
		/// Resets the handshake to state 0 with a new context and transcript, and offers the
		/// highest enabled version, which also becomes the working version. Then it writes the
		/// random, the session id (empty when there is none), the suites at two bytes each and the
		/// null compression method. Extensions get a two-byte block length only when at least one
		/// was built.
		/// </summary>
		private void SendTlsClientHello()
		{
			this.handshakeState = 0;

			this.pendingHandshakeData = null;

			this.handshakeMessages = new PacketBuffer2();

			this.pendingContext = this.CreateContext();

			PacketBuffer2 message = this.CreateHandshakeMessage(1);

			this.pendingContext.u = this.GetHighestVersion();
			this.pendingContext.i = this.pendingContext.u;

			message.WriteInt16(this.pendingContext.u);

			message.AppendBytes(this.pendingContext.gng);

			if (this.pendingContext.gnf != null)
			{
				message.WriteByte(this.pendingContext.gnf.Length);
				message.AppendBytes(this.pendingContext.gnf);
			}
			else
			{
				message.WriteByte(0);
			}

			int[] suites = (int[])CipherSuite.ResolveSuiteList(this.state.N, (int)this.pendingContext.u, this.allowWeakCiphers);

			message.WriteUInt16(suites.Length * 2);

			for (int index = 0; index < suites.Length; index++)
			{
				message.WriteUInt16(suites[index]);
			}

			message.WriteByte(1); // Compression methods length
			message.WriteByte(0); // Compression methods: null

			PacketBuffer2 extensions = this.BuildExtensions();

			if (extensions.GetLength() > 0)
			{
				message.WriteUInt16(extensions.GetLength());
				message.AppendBytes(extensions.ToArray());
			}

			this.SendHandshake(message);

			this.Log("ClientHello message sent");
		}

		/// <summary>
		/// Builds extension 0 from state.H, extension 13 from state.u when IsTls12Enabled is true,
		/// and extension 16 from hostName, each as type, two-byte length and data.
		/// IsIpAddressString is true for text that IPAddress.Parse rejects, so the name is sent
		/// only when it is not a literal address.
		/// </summary>
		private PacketBuffer2 BuildExtensions()
		{
			PacketBuffer2 extensions = new PacketBuffer2();

			if (TlsConnection.IsIpAddressString(this.state.H))
			{
				byte[] serverName = (byte[])EncodingHelper.EncodeAsciiText(this.state.H);

				extensions.WriteUInt16(0);
				// Lengths for an 11-byte name: extension length 16, list length 14, then name type
				// 0 and name length 11.
				extensions.WriteUInt16(serverName.Length + 1 + 2 + 2);
				extensions.WriteUInt16(serverName.Length + 1 + 2);
				extensions.WriteByte(0);
				extensions.WriteUInt16(serverName.Length);
				extensions.AppendBytes(serverName);
			}

			if (this.IsTls12Enabled() && !EncodingHelper.IsNullOrEmpty(this.state.u))
			{
				// The default list parses to 20 bytes, written as extension length 22 and list
				// length 20.
				byte[] signatureAlgorithms = TlsConnection.ParseSignatureAlgorithms(this.state.u);

				if (signatureAlgorithms.Length > 0)
				{
					extensions.WriteUInt16(13);
					extensions.WriteUInt16(signatureAlgorithms.Length + 2);
					extensions.WriteUInt16(signatureAlgorithms.Length);
					extensions.AppendBytes(signatureAlgorithms);
				}
			}

			if (!EncodingHelper.IsNullOrEmpty(this.hostName))
			{
				String[] protocols = (String[])EncodingHelper.SplitTextDefault(this.hostName, ",");

				if (protocols.Length > 0)
				{
					PacketBuffer2 protocolList = new PacketBuffer2();

					for (int index = 0; index < protocols.Length; index++)
					{
						// Each entry is written as its length byte followed by its text, and
						// entries over 255 characters are skipped. For ASCII, "a,bc" encodes as 1
						// a 2 b c, which is 5 bytes, so the extension length is 7 and the list
						// length 5.
						if (protocols[index].Length > 255)
						{
							continue;
						}

						protocolList.PutByte((byte)(protocols[index].Length & 0xFF));
						protocolList.AppendBytes(EncodingHelper.EncodePlatformText(protocols[index]));
					}

					byte[] encoded = protocolList.ToArray();

					extensions.WriteUInt16(16);
					extensions.WriteUInt16(encoded.Length + 2);
					extensions.WriteUInt16(encoded.Length);
					extensions.AppendBytes(encoded);
				}
			}

			return extensions;
		}

		/// <summary>
		/// Writes version i, our random p, the session id, the chosen suite id and the compression
		/// value from the read side.
		/// </summary>
		private void SendServerHello(TlsSecurityContext context)
		{
			PacketBuffer2 message = this.CreateHandshakeMessage(2);

			message.WriteInt16(context.i);
			message.AppendBytes(context.p);
			message.WriteByte(context.gnf.Length);
			message.AppendBytes(context.gnf);
			message.WriteUInt16(context.l.Channel.GetCipherId());
			message.WriteByte(context.l.GetCounter());

			this.SendHandshake(message);

			this.Log("ServerHello message sent");
		}

		private void SendServerHelloDone()
		{
			PacketBuffer2 message = this.CreateHandshakeMessage(14);

			this.SendHandshake(message);

			this.Log("ServerHelloDone message sent");
		}

		/// <summary>
		/// Lists certificate types 1 and 2; when pendingContext.D() is true it also adds sha256-rsa
		/// and sha1-dsa as the bytes 4, 1, 2, 2. The authority list starts with a two-byte
		/// placeholder that is filled with the total at the end. A name is added only while
		/// GetReadPosition plus its length and two stays within MaxFragmentLength; the first name
		/// that does not fit stops the list with a log line. State 3 then lets ProcessCertificate
		/// accept the client's certificate.
		/// </summary>
		private void SendCertificateRequest()
		{
			PacketBuffer2 message = this.CreateHandshakeMessage(13);

			message.WriteByte(2);
			message.WriteByte(1);
			message.WriteByte(2);

			if (this.pendingContext.D())
			{
				byte[] signatureAlgorithms = TlsConnection.ParseSignatureAlgorithms("sha256-rsa,sha1-dsa");
				message.WriteUInt16(signatureAlgorithms.Length);
				message.AppendBytes(signatureAlgorithms);
			}

			CertificateChainBuilder builder = new CertificateChainBuilder();

			ElementList roots = builder.BuildTrustedRootList();
			int lengthPosition = message.GetReadPosition();
			message.WriteUInt16(0);
			int total = 0;

			for (int index = 0; index < roots.GetCount(); index++)
			{
				byte[] name = (byte[])roots.GetItem(index);

				if (message.GetReadPosition() + name.Length + 2 > MaxFragmentLength)
				{
					this.Log("CA certificates list exceeds 16K. The list will be truncated.");
					break;
				}

				message.WriteUInt16(name.Length);
				message.AppendBytes(name);

				total += name.Length + 2;
			}
			message.WriteShortAt(lengthPosition, total);

			this.SendHandshake(message);

			this.handshakeState = 3;

			this.Log("CertificateRequest message sent");
		}

		/// <summary>
		/// The record itself is a single byte 1, sent under the old write state. Only afterwards is
		/// pendingContext's write side put into state.K and Reset, so the following Finished is
		/// encrypted. The session is kept at this point: a client keeps it in resumeSession
		/// labelled with the server name, and a server adds it to the store. A client that already
		/// has state.K keeps it and only takes the write side.
		/// </summary>
		private void SendChangeCipherSpec()
		{
			PacketBuffer2 message = new PacketBuffer2();

			message.WriteByte(1);

			this.SendRecord(20, this.pendingContext.i, message);

			if (this.isClient)
			{
				this.resumeSession = this.pendingContext.A();
				this.resumeSession.SetLabel(this.state.H);
			}
			else
			{
				this.StoreSession(this.pendingContext.A());
			}

			if (!this.isClient || this.state.K == null)
			{
				this.state.K = this.pendingContext;
			}

			this.state.K.gnk = this.pendingContext.gnk;
			this.state.K.gnk.Reset();

			this.Log("ChangeCipherSpec message sent. Switching write context");

		}

		/// <summary>
		/// Sent after SendChangeCipherSpec so the new write state covers it. The label is
		/// context.U(true), while ProcessFinished uses state.K.U(false).
		/// </summary>
		private void SendFinished(TlsSecurityContext context)
		{
			byte[] label = (byte[])context.U(true);

			PacketBuffer2 message = this.CreateHandshakeMessage(20);

			message.AppendBytes(this.ComputeFinished(context, label));

			this.SendHandshake(message);

			this.Log("Finished message sent");
		}

		/// <summary>
		/// A two-byte body of level and code, sent as content type 21 with pendingContext's
		/// version, or with state.K's version when no negotiation is pending.
		/// </summary>
		private void SendAlert(int level, int code)
		{
			PacketBuffer2 alert = new PacketBuffer2(2);

			alert.WriteByte(level);
			alert.WriteByte(code);

			short version = (this.pendingContext != null) ? this.pendingContext.i : this.state.K.i;

			this.SendRecord(21, version, alert);
		}

		private byte[] GetHandshakeMessages()
		{
			return (byte[])this.handshakeMessages.ToArray();
		}

		/// <summary>
		/// With no certificate, an empty list is sent. Otherwise the chain comes from GetChain,
		/// falling back to the leaf alone if that throws ConnectionException. The last entry is
		/// left out when the chain has more than one, so 3 certificates send 2 and 1 sends 1, and
		/// empty encodings are skipped. Each entry and the whole list carry 24-bit lengths.
		/// </summary>
		private void SendCertificate()
		{
			PacketBuffer2 message = this.CreateHandshakeMessage(11);

			if (this.localCertificate == null)
			{
				message.WriteInt24(0);
			}
			else
			{
				PacketBuffer2 chain = new PacketBuffer2();

				CertificateRecord[] certificates = null;

				try
				{
					certificates = (CertificateRecord[])this.localCertificate.GetChain();
				}
				catch (ConnectionException)
				{
					this.ReportError(CertificateErrorCode, "Could not get certificate chain for our certificate");
					certificates = new CertificateRecord[1];
					certificates[0] = this.localCertificate;
				}
				for (int index = 0; index < certificates.Length; index++)
				{
					if ((index == certificates.Length - 1 && index > 0))
					{
						// Don't send the root certificate
						break;
					}

					byte[] der = certificates[index].GetCertBytes();

					if (der != null && der.Length > 0)
					{
						chain.WriteInt24(der.Length);
						chain.AppendBytes(der);
					}
				}

				message.WriteInt24(chain.GetLength());
				message.AppendRange(chain.GetRawBuffer(), 0, chain.GetLength());
			}

			this.SendHandshake(message);

			this.Log("Certificate sent to peer");
		}

		/// <summary>
		/// Kind 2 sends RSA parameters only when pendingContext.z() is true, and kinds 5 to 10 send
		/// Diffie-Hellman parameters. Any other kind sends no ServerKeyExchange.
		/// </summary>
		private void SendServerKeyExchange()
		{
			int exchangeKind = this.pendingContext.l.Channel.GetExchangeKind();

			switch (exchangeKind)
			{
				case 2:
				{
					if (this.pendingContext.z())
					{
						this.SendRsaServerKeyExchange();
					}
					break;
				}
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
				{
					this.SendDhServerKeyExchange();
					break;
				}
			}
		}

		/// <summary>
		/// pendingContext.k receives the parameters before the message is built. The signed bytes
		/// are the encoded modulus and exponent only; the algorithm id that D() adds sits between
		/// them and the signature and is not signed.
		/// </summary>
		private void SendRsaServerKeyExchange()
		{
			RSAParameters parameters = TlsSecurityContext.Yn();

			byte[] modulus = TlsSecurityContext.v(parameters.Modulus);
			byte[] exponent = TlsSecurityContext.v(parameters.Exponent);

			this.pendingContext.k(parameters);

			PacketBuffer2 buffer = new PacketBuffer2(modulus.Length + exponent.Length + 4);

			buffer.WriteUInt16(modulus.Length);
			buffer.AppendBytes(modulus);
			buffer.WriteUInt16(exponent.Length);
			buffer.AppendBytes(exponent);

			byte[] encodedParams = buffer.ToArray();

			PacketBuffer2 message = this.CreateHandshakeMessage(12);

			message.AppendBytes(encodedParams);

			String algorithm = this.pendingContext.l.Channel.RequiresRsa() ? "MD5SHA1" : "SHA1";

			if (this.pendingContext.D())
			{
				message.AppendBytes(this.pendingContext.l.Channel.RequiresRsa() ? TlsConnection.ParseSignatureAlgorithms("sha256-rsa") : TlsConnection.ParseSignatureAlgorithms("sha1-dsa"));

				if (this.pendingContext.l.Channel.RequiresRsa())
				{
					algorithm = "SHA256";
				}
			}

			// Sign params
			byte[] signature = this.SignKeyExchange(encodedParams, algorithm);

			message.WriteUInt16(signature.Length);
			message.AppendBytes(signature);

			this.SendHandshake(message);

			this.Log("ServerKeyExchange message with ephemeral RSA keys sent");
		}

		/// <summary>
		/// The group comes from SelectGroup with the suite's block-cipher flag and dhKeySize. The
		/// prime, generator and public value each get a two-byte length, hence the 6 extra bytes of
		/// capacity. Anonymous suites send the parameters unsigned. The exchange is kept in gnj so
		/// ProcessDhClientKeyExchange can finish it.
		/// </summary>
		private void SendDhServerKeyExchange()
		{
			KeyExchange keyExchange = (KeyExchange)KeyExchange.CreateServer();

			keyExchange.SelectGroup(this.pendingContext.l.Channel.IsBlockCipher(), this.dhKeySize);

			byte[] prime = TlsSecurityContext.v(keyExchange.GetPrimeBytes());
			byte[] generator = (byte[])keyExchange.GetGeneratorBytes();
			byte[] publicValue = TlsSecurityContext.v(keyExchange.ExportPublicValue());

			PacketBuffer2 buffer = new PacketBuffer2(prime.Length + generator.Length + publicValue.Length + 6);
			buffer.WriteUInt16(prime.Length);
			buffer.AppendBytes(prime);
			buffer.WriteUInt16(generator.Length);
			buffer.AppendBytes(generator);
			buffer.WriteUInt16(publicValue.Length);
			buffer.AppendBytes(publicValue);

			byte[] encodedParams = buffer.ToArray();

			PacketBuffer2 message = this.CreateHandshakeMessage(12);

			message.AppendBytes(encodedParams);

			if (!this.pendingContext.l.Channel.IsAnonymous())
			{
				String algorithm = this.pendingContext.l.Channel.RequiresRsa() ? "MD5SHA1" : "SHA1";
				if (this.pendingContext.D())
				{
					message.AppendBytes(this.pendingContext.l.Channel.RequiresRsa() ? TlsConnection.ParseSignatureAlgorithms("sha256-rsa") : TlsConnection.ParseSignatureAlgorithms("sha1-dsa"));

					if (this.pendingContext.l.Channel.RequiresRsa())
					{
						algorithm = "SHA256";
					}
				}

				// Sign params
				byte[] signature = this.SignKeyExchange(encodedParams, algorithm);

				message.WriteUInt16(signature.Length);
				message.AppendBytes(signature);
			}

			this.pendingContext.gnj = keyExchange;

			this.SendHandshake(message);

			this.Log("ServerKeyExchange message with Diffie-Hellman keys sent");
		}

		/// <summary>
		/// Chooses by the write side's exchange kind, mirroring ProcessClientKeyExchange, and
		/// derives keys as soon as the master secret exists, before the change cipher spec.
		/// </summary>
		private void SendClientKeyExchange()
		{
			switch (this.pendingContext.gnk.Channel.GetExchangeKind())
			{
				case 1:
				case 2:
				{
					this.SendRsaClientKeyExchange();
					break;
				}

				default:
				{
					this.SendDhClientKeyExchange();
					break;
				}
			}
			this.GenerateKeys(this.pendingContext);
		}

		/// <summary>
		/// 48 random bytes whose first two are the version offered in our hello, such as 3, 3 for
		/// 771; this is the check ProcessRsaClientKeyExchange makes. The master secret is derived
		/// before the secret and message are passed to pendingContext.n, and the secret is zeroed
		/// after sending.
		/// </summary>
		private void SendRsaClientKeyExchange()
		{
			byte[] preMasterSecret = (byte[])CryptoHelper.GenerateRandomBytes(48);
			preMasterSecret[0] = (byte)(this.pendingContext.u >> 8);
			preMasterSecret[1] = (byte)(this.pendingContext.u & 0xFF);

			this.GenerateMasterSecret(preMasterSecret);

			PacketBuffer2 message = this.CreateHandshakeMessage(16);

			this.pendingContext.n(preMasterSecret, message);

			this.SendHandshake(message);

			this.Log("ClientKeyExchange message with encrypted pre-master-secret sent");

			this.Clear(preMasterSecret);
		}

		/// <summary>
		/// A new exponent is made for this exchange. An odd-length public value loses its first
		/// byte, so 129 bytes are sent as the 128 starting at index 1.
		/// </summary>
		private void SendDhClientKeyExchange()
		{
			this.pendingContext.gnj.RegenerateExponent();

			byte[] publicValue = (byte[])this.pendingContext.gnj.ExportPublicValue();
			PacketBuffer2 message = this.CreateHandshakeMessage(16);

			if ((publicValue.Length & 1) != 0)
			{
				message.WriteUInt16(publicValue.Length - 1);
				message.AppendRange(publicValue, 1, publicValue.Length - 1);
			}
			else
			{
				message.WriteUInt16(publicValue.Length);
				message.AppendBytes(publicValue);
			}

			this.SendHandshake(message);

			this.Log("ClientKeyExchange message with Diffie-Hellman public key sent");

			byte[] sharedSecret = (byte[])this.pendingContext.gnj.GetSharedSecretBytes();

			this.GenerateMasterSecret(TlsSecurityContext.v(sharedSecret));

			this.Clear(sharedSecret);
		}

		/// <summary>
		/// Sends nothing without a local certificate, even when one was requested. The hash covers
		/// the transcript so far, so this message is not part of it. When D() is true, an algorithm
		/// id chosen by our key kind goes before the signature.
		/// </summary>
		private void SendCertificateVerify()
		{
			if (this.localCertificate == null)
			{
				return;
			}

			PacketBuffer2 message = this.CreateHandshakeMessage(15);

			byte[] messages = this.GetHandshakeMessages();
			byte[] hash = null;

			if (this.pendingContext.n())
			{
				hash = this.ComputeSsl3Finished(null, this.pendingContext.V, messages);
			}
			else
			{
				hash = this.pendingContext.q.GetKeyKind() == 1 ? (byte[])this.pendingContext.n(messages) : CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(messages);
			}

			byte[] signature = (byte[])this.pendingContext.E(hash);

			if (this.pendingContext.D())
			{
				message.AppendBytes(this.pendingContext.q.GetKeyKind() == 1 ? TlsConnection.ParseSignatureAlgorithms("sha256-rsa") : TlsConnection.ParseSignatureAlgorithms("sha1-dsa"));
			}

			message.WriteUInt16(signature.Length);
			message.AppendBytes(signature);

			this.SendHandshake(message);
		}

		/// <summary>
		/// When context.n() is true, the nested MD5 and SHA1 construction is used. Otherwise the
		/// transcript is hashed with context.n and passed through state.K.c with the master secret
		/// and label, producing GetMacLength bytes of the write-side suite, or of the read side's
		/// suite when the write side's is null.
		/// </summary>
		private byte[] ComputeFinished(TlsSecurityContext context, byte[] label)
		{
			byte[] masterSecret = context.V;
			byte[] messages = this.GetHandshakeMessages();

			if (context.n())
			{
				return this.ComputeSsl3Finished(label, masterSecret, messages);
			}

			byte[] hash = (byte[])context.n(messages);

			CipherSuite suite = context.gnk.Channel;

			if (suite == null)
			{
				suite = context.l.Channel;
			}

			return (byte[])this.state.K.c(masterSecret, label, hash, suite.GetMacLength());
		}

		/// <summary>
		/// Each hash runs twice. The inner pass covers the transcript, the sender (omitted for
		/// CertificateVerify), the master secret and the inner pad; the outer pass covers the
		/// master secret, the outer pad and the inner result. The MD5 and SHA1 results are joined
		/// by TlsUtilities.S.
		/// </summary>
		private byte[] ComputeSsl3Finished(byte[] sender, byte[] masterSecret, byte[] messages)
		{
			HashAlgorithm md5 = HashAlgorithm.Create("MD5");
			HashAlgorithm sha1 = HashAlgorithm.Create("SHA1");

			PacketBuffer2 buffer = new PacketBuffer2();
			buffer.AppendBytes(messages);

			if (sender != null)
			{
				buffer.AppendBytes(sender);
			}

			buffer.AppendBytes(masterSecret);
			byte[] md5Hash = this.HashOuter(md5, masterSecret, CipherSuite.OuterPadLong, this.HashInner(md5, buffer.ToArray(), CipherSuite.InnerPadLong));
			byte[] sha1Hash = this.HashOuter(sha1, masterSecret, CipherSuite.OuterPadShort, this.HashInner(sha1, buffer.ToArray(), CipherSuite.InnerPadShort));
			return (byte[])TlsUtilities.S(md5Hash, sha1Hash);
		}

		/// <summary>
		/// Stores the result in pendingContext.V. H() selects between the two derivations, each
		/// producing 48 bytes.
		/// </summary>
		private void GenerateMasterSecret(byte[] preMasterSecret)
		{
			this.TraceBytes("pre-master-secret", preMasterSecret);

			this.pendingContext.V = this.pendingContext.H() ? this.ComputeTlsMasterSecret(preMasterSecret) : this.ComputeSsl3MasterSecret(preMasterSecret);

			this.TraceBytes("master-secret", this.pendingContext.V);

			this.Log("Master Secret Key generated");
		}

		/// <summary>
		/// The seed is built by TlsUtilities.q from TlsUtilities.gmw and both hello randoms, gng
		/// then p.
		/// </summary>
		private byte[] ComputeTlsMasterSecret(byte[] preMasterSecret)
		{
			byte[] label = TlsUtilities.gmw;

			byte[] clientRandom = this.pendingContext.gng;
			this.TraceBytes("client-random", clientRandom);
			byte[] serverRandom = this.pendingContext.p;
			this.TraceBytes("server-random", serverRandom);

			byte[] seed = (byte[])TlsUtilities.q(label, clientRandom, serverRandom);

			return (byte[])this.pendingContext.F(preMasterSecret, seed, 48);
		}

		/// <summary>
		/// The seed is TlsUtilities.S of gng and p, with no label.
		/// </summary>
		private byte[] ComputeSsl3MasterSecret(byte[] preMasterSecret)
		{
			byte[] clientRandom = this.pendingContext.gng;
			this.TraceBytes("client-random", clientRandom);
			byte[] serverRandom = this.pendingContext.p;
			this.TraceBytes("server-random", serverRandom);

			byte[] seed = (byte[])TlsUtilities.S(clientRandom, serverRandom);

			return (byte[])this.pendingContext.F(preMasterSecret, seed, 48);
		}

		/// <summary>
		/// Initialize lets one HashAlgorithm be reused for the inner pass and then the outer pass.
		/// </summary>
		private byte[] HashInner(HashAlgorithm hash, byte[] data, byte[] pad)
		{
			hash.Initialize();
			hash.TransformBlock(data, 0, data.Length, data, 0);
			hash.TransformFinalBlock(pad, 0, pad.Length);
			return (byte[])CryptoHelper.GetHashValue(hash);
		}

		private byte[] HashOuter(HashAlgorithm hash, byte[] secret, byte[] pad, byte[] inner)
		{
			hash.Initialize();
			hash.TransformBlock(secret, 0, secret.Length, secret, 0);
			hash.TransformBlock(pad, 0, pad.Length, pad, 0);
			hash.TransformFinalBlock(inner, 0, inner.Length);
			return (byte[])CryptoHelper.GetHashValue(hash);
		}

		/// <summary>
		/// The context starts at version 769 until a hello sets the real one, and inherits the
		/// session id, peer certificate and V from state.K. It takes the cached session's key and
		/// raw value as gnf and V when the session is fresh, resumption is on and its label matches
		/// the server name. The random is 4 bytes of Unix seconds plus 28 random bytes, 32 in all,
		/// stored as gng on a client and as p on a server.
		/// </summary>
		private TlsSecurityContext CreateContext()
		{
			TlsSecurityContext context = new TlsSecurityContext();

			context.j = this.isClient;
			context.i = 769;

			context.q = this.localCertificate;

			if (this.state.K != null)
			{
				context.gnf = this.state.K.gnf;
				context.gnh = this.state.K.gnh;
				context.V = this.state.K.V;
			}

			if (this.resumeSession != null && this.resumeSession.IsFresh())
			{
				if (this.sessionResumable && this.resumeSession.MatchesLabel(this.state.H))
				{
					context.gnf = this.resumeSession.GetKey();
					context.V = this.resumeSession.GetRawValue();
				}
			}

			PacketBuffer2 random = new PacketBuffer2();
			random.WriteUInt32(UtilityHelpers.CurrentUnixMillis() / 1000L);
			random.AppendBytes((byte[])CryptoHelper.GenerateRandomBytes(28));

			if (this.isClient)
			{
				context.gng = random.ToArray();
			}
			else
			{
				context.p = random.ToArray();
			}

			return context;
		}

		/// <summary>
		/// Requests 256 bytes from context.c and reads the MAC keys (hash size each), then the keys
		/// (GetIvLength each), then the IVs (block size each). With sizes 20, 16 and 16 that is
		/// 20+20+16+16+16+16 = 104 bytes. When IsBlockCipher is true, the keys are derived again
		/// with a seed of gng then p, and the IVs come from a separate block of twice the block
		/// size made from an empty secret.
		/// </summary>
		private void GenerateKeys(TlsSecurityContext context)
		{
			byte[] masterSecret = context.V;
			CipherSuite suite = context.l.Channel;

			byte[] label = (byte[])(context.n() ? SessionBase.emptyBytes : TlsUtilities.O);

			byte[] seed = (byte[])TlsUtilities.S(context.p, context.gng);

			byte[] keyBlock = (byte[])context.c(masterSecret, label, seed, 256);

			this.TraceBytes("Key Block", keyBlock);

			PacketBuffer2 reader = new PacketBuffer2(keyBlock);

			byte[] clientMacKey = reader.ReadBytes(suite.GetHashSize());

			this.TraceBytes("Client MAC Key", clientMacKey);

			byte[] serverMacKey = reader.ReadBytes(suite.GetHashSize());

			this.TraceBytes("Server MAC Key", serverMacKey);

			byte[] clientKey = reader.ReadBytes(suite.GetIvLength());

			byte[] serverKey = reader.ReadBytes(suite.GetIvLength());
			byte[] clientIv, serverIv;

			if (suite.IsBlockCipher())
			{
				seed = (byte[])TlsUtilities.S(context.gng, context.p);

				clientKey = (byte[])context.c(clientKey, TlsUtilities.Y, seed, suite.GetEffectiveKeySize());
				serverKey = (byte[])context.c(serverKey, TlsUtilities.gmz, seed, suite.GetEffectiveKeySize());

				reader = new PacketBuffer2((byte[])context.c((byte[])SessionBase.emptyBytes, TlsUtilities.d, seed, 2 * suite.GetBlockByteSize()));
			}

			clientIv = reader.ReadBytes(suite.GetBlockByteSize());
			serverIv = reader.ReadBytes(suite.GetBlockByteSize());

			this.TraceBytes("Client Encryption Key", clientKey);
			this.TraceBytes("Server Encryption Key", serverKey);
			this.TraceBytes("Client IV", clientIv);
			this.TraceBytes("server IV", serverIv);

			context.P(clientMacKey, serverMacKey);
			context.k(clientKey, clientIv);
			context.S(serverKey, serverIv);
		}

		/// <summary>
		/// Only the four version numbers that CompleteHandshake names are accepted, each one when
		/// its flag test is true.
		/// </summary>
		private bool IsVersionEnabled(short version)
		{
			if ((version == Ssl3Version && this.IsSsl3Enabled()))
			{
				return true;
			}

			if (version == 769 && this.IsTls10Enabled())
			{
				return true;
			}

			if (version == 770 && this.IsTls11Enabled())
			{
				return true;
			}

			if (version == 771 && this.IsTls12Enabled())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a status and description, lets ConfirmCertificate decide, and on rejection sends
		/// a fatal alert with code 46 and throws. Validity and chain failures only change the
		/// status. A client also checks the subject against state.H unless the top flag bit is set.
		/// When D() is true, it also checks the certificate's signature algorithm against state.u;
		/// unknown or unlisted algorithms throw at once.
		/// </summary>
		private bool VerifyCertificate(CertificateRecord certificate, ElementList certificates)
		{
			uint status = TlsUtilities.gnb;
			String description = "OK";

			int validity = certificate.CheckValidity();
			if (validity != 0)
			{
				description = "A required certificate is not within its validity period.";
				status = TlsUtilities.gnc;
			}

			String certificateText = "";

			// All received certificates are wrapped with the CERTIFICATE label and joined with
			// CRLF. This text is the chain handed to the builder and to the observer.
			for (int index = 0; index < certificates.GetCount(); index++)
			{
				byte[] der = (byte[])certificates.GetItem(index);

				if ((certificateText.Length > 0))
				{
					certificateText = string.Concat(certificateText, "\r\n");
				}

				certificateText = string.Concat(certificateText, EncodingHelper.DecodePlatformText(EncodingHelper.WrapWithLabel(der, "CERTIFICATE")));
			}

			try
			{
				// Always verify certificates against trusted CAs
				CertificateChainBuilder builder = new CertificateChainBuilder();

				CertificateRecord chain = certificate;
				// With more than one certificate, the builder gets the joined text; otherwise it
				// gets the leaf itself.
				if (certificates.GetCount() > 1 && certificateText.Length > 0)
				{
					chain = new CertificateRecord(9, certificateText, "", certificate.GetSubjectName());
				}

				int chainStatus = builder.ValidateChain(chain);

				if (chainStatus != 0) // 0 indicates success
				{
					status = TlsUtilities.gnd;
					description = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
				}
			}
			catch (System.Exception ex)
			{
				this.ReportError(ChainErrorCode, "Error verifying certificate chain: " + ex);
				status = TlsUtilities.gnd;
				description = "Error verifying certificate chain: " + ex.Message;
			}

			if (this.isClient)
			{
				if ((this.state.B & 2147483648L) == 0L)
				{
					if (!TlsUtilities.w(certificate.GetSubjectName(), this.state.H))
					{
						status = 275u;
						description = "Server name does not match server certificate";
					}
				}

				// Verify the signing hash algorithm if needed
				if (!EncodingHelper.IsNullOrEmpty(this.state.u))
				{
					if (this.pendingContext.D() && (certificate != null) && (certificate.GetSubjectSummary() != null))
					{
						String algorithm = certificate.GetSubjectSummary().Trim();

						bool supported = true;

						// Each known summary name maps to a hash and signature pair checked by
						// MatchSignatureAlgorithm; "DATA_STRUCTURE" maps to sha1 with dsa.
						if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "sha1RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha1", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "DATA_STRUCTURE"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha1", "dsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_MD5"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "md5", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_MD5RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "md5", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_SHA1RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha1", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_SHA256RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha256", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_SHA384RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha384", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_SHA512RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha512", "rsa");
						}

						else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "RSA_SHA224RSA"))
						{
							supported = TlsConnection.MatchSignatureAlgorithm(this.state.u, "sha224", "rsa");
						}

						else
						{
							description = "Unrecognized server certificate signature algorithm (" + algorithm + ").";
							this.Log(description);
							throw new ConnectionException(ChainErrorCode, description);
						}

						if (!supported)
						{
							description = "Unsupported certificate signature algorithm (" + algorithm + "). Supported signature algorithms: " + this.state.u;
							this.Log(description);
							throw new ConnectionException(ChainErrorCode, description);
						}
					}
				}
			}

			String role = this.isClient ? "Server" : "Client";

			// A bad status is logged and reported but is not yet fatal, since ConfirmCertificate
			// may still accept it.
			if (status != TlsUtilities.gnb)
			{
				String log = "Error verifying " + role + " certificate: " + EncodingHelper.FormatLongWithFlag(status, 4, true) + " " + description;
				this.Log(log);
				this.ReportError(ChainErrorCode, log);
			}

			bool accepted = this.ConfirmCertificate(EncodingHelper.EncodePlatformText(certificateText), certificate, status, description);

			if (!accepted)
			{
				this.SendAlert(2, 46);
				this.Log(role + " certificate validation failed. Aborting connection...");
				throw new ConnectionException(ChainErrorCode, role + " certificate validation failed. Connection aborted.");
			}

			return accepted;
		}

		/// <summary>
		/// Uses the write side with the sequence number that EncryptAndSend took.
		/// </summary>
		private void AppendMac(byte[] content, PacketBuffer2 output, long sequence, byte type)
		{
			byte[] mac = this.ComputeMac(this.state.K.gnk, content, 0, content.Length, sequence, type);
			output.AppendBytes(mac);
		}

		/// <summary>
		/// state.K.H() picks the MAC form for both directions.
		/// </summary>
		private byte[] ComputeMac(SessionState2 session, byte[] data, int offset, int count, long sequence, byte type)
		{
			if (this.state.K.H())
			{
				return this.ComputeTlsMac(session, data, offset, count, sequence, type);
			}
			else
			{
				return this.ComputeSsl3Mac(session, data, offset, count, sequence, type);
			}
		}

		/// <summary>
		/// A 13-byte header of sequence (8), type (1), version (2) and length (2), followed by the
		/// data. 100 data bytes make a 113-byte input to the channel's ComputeHash.
		/// </summary>
		private byte[] ComputeTlsMac(SessionState2 session, byte[] data, int offset, int count, long sequence, byte type)
		{
			PacketBuffer2 buffer = new PacketBuffer2(13 + count);

			buffer.WriteInt64(sequence);
			buffer.PutByte(type);
			buffer.WriteInt16(this.state.K.i);

			buffer.WriteUInt16(count);
			buffer.AppendRange(data, offset, count);

			return (byte[])session.Channel.ComputeHash(buffer.ToArray());
		}

		/// <summary>
		/// The inner hash covers the MAC key, client pad, sequence, type, length and data, with no
		/// version. The outer hash covers the MAC key, server pad and inner hash, joined by
		/// TlsUtilities.q.
		/// </summary>
		private byte[] ComputeSsl3Mac(SessionState2 session, byte[] data, int offset, int count, long sequence, byte type)
		{
			CipherSuite suite = session.Channel;
			byte[] macKey = (byte[])suite.GetMacKey();
			byte[] innerPad = (byte[])suite.GetClientPad();

			PacketBuffer2 buffer = new PacketBuffer2(macKey.Length + 8 + 1 + 2 + count + innerPad.Length);

			buffer.AppendBytes(macKey);
			buffer.AppendBytes(innerPad);
			buffer.WriteInt64(sequence);

			buffer.PutByte(type);
			buffer.WriteUInt16(count); // data length
			buffer.AppendRange(data, offset, count);

			String hashName = suite.GetHashName();
			byte[] inner = TlsConnection.Hash(hashName, buffer.ToArray());
			byte[] outer = (byte[])TlsUtilities.q(macKey, suite.GetServerPad(), inner);

			return TlsConnection.Hash(hashName, outer);
		}

		/// <summary>
		/// Creates a new HashAlgorithm by name on each call.
		/// </summary>
		private static byte[] Hash(String hashName, byte[] data)
		{
			return HashAlgorithm.Create(hashName).ComputeHash(data);
		}

		/// <summary>
		/// The hashed bytes are both hello randoms followed by the parameters. The signature
		/// follows in the message behind a two-byte length. Failure sends a warning alert with code
		/// 40 and throws.
		/// </summary>
		private void VerifyKeyExchangeSignature(byte[] parameters, PacketBuffer2 message, String algorithm)
		{
			byte[] signedData = (byte[])TlsUtilities.q(this.pendingContext.gng, this.pendingContext.p, parameters);

			HashAlgorithm hash = this.CreateHandshakeHash(algorithm);

			signedData = hash.ComputeHash(signedData);

			byte[] signature = message.ReadBytes(message.ReadShort());

			bool verified = this.pendingContext.n(signedData, signature, algorithm);

			if (!verified)
			{
				this.SendAlert(1, 40);
				throw new ConnectionException(ProtocolErrorCode, "Failed to verify key exchange signature");
			}
		}

		/// <summary>
		/// Uses the same bytes and hash as VerifyKeyExchangeSignature, signed with
		/// pendingContext.E.
		/// </summary>
		private byte[] SignKeyExchange(byte[] parameters, String algorithm)
		{
			byte[] signedData = (byte[])TlsUtilities.q(this.pendingContext.gng, this.pendingContext.p, parameters);

			signedData = this.CreateHandshakeHash(algorithm).ComputeHash(signedData);

			return (byte[])this.pendingContext.E(signedData);
		}

		private byte[] GenerateSessionId()
		{
			return (byte[])CryptoHelper.GenerateRandomBytes(32);
		}

		/// <summary>
		/// Overwrites a secret in place so it does not stay in memory after use.
		/// </summary>
		private void Clear(byte[] secret)
		{
			for (int index = 0; index < secret.Length; index++)
			{
				secret[index] = (byte) 0;
			}
		}

		/// <summary>
		/// Without a store set by SetSessionStore, sessions are not kept and FindSession finds
		/// none.
		/// </summary>
		private void StoreSession(CacheEntry session)
		{
			if (this.state.Y != null)
			{
				this.state.Y.Add(session);
			}
		}

		private CacheEntry FindSession(byte[] sessionId)
		{
			CacheEntry session;

			if (this.state.Y != null)
			{
				session = this.state.Y.Get(sessionId) as CacheEntry;
			}
			else
			{
				session = null;
			}

			return session;
		}

		/// <summary>
		/// Picks the highest enabled version, which is 771 with the default flags, and throws when
		/// all four are disabled.
		/// </summary>
		private short GetHighestVersion()
		{
			short version;
			if (this.IsTls12Enabled())
			{
				version = 771;
			}
			else
			{
				if (this.IsTls11Enabled())
				{
					version = 770;
				}
				else
				{
					if (this.IsTls10Enabled())
					{
						version = 769;
					}
					else
					{
						if (this.IsSsl3Enabled())
						{
							version = Ssl3Version;
						}
						else
						{
							throw new ConnectionException(HandshakeFailureCode, "No supported protocol versions enabled");
						}
					}
				}
			}
			return version;
		}

		/// <summary>
		/// Lowers the offered version to the highest one we allow. With only TLS 1.0 enabled, 771
		/// steps to 770, then 769, and stops there. Versions above 771 become 771, versions below
		/// SSL 3.0 throw, and landing on SSL 3.0 while it is disabled sends a fatal alert and
		/// throws.
		/// </summary>
		private short NegotiateVersion(short version)
		{
			if (version < Ssl3Version)
			{
				throw new ConnectionException(HandshakeFailureCode, "SSL 2.0 not supported");
			}
			if (version > 771)
			{
				version = 771;
			}
			if (version > 770 && !this.IsTls12Enabled())
			{
				version = 770;
			}
			if (version > 769 && !this.IsTls11Enabled() && !this.IsTls12Enabled())
			{
				version = 769;
			}
			if (version > Ssl3Version && !this.IsTls10Enabled() && !this.IsTls11Enabled() && !this.IsTls12Enabled())
			{
				version = Ssl3Version;
			}
			if ((version == Ssl3Version && !this.IsSsl3Enabled()))
			{
				this.SendAlert(2, 40);

				throw new ConnectionException(ProtocolErrorCode, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
			}

			return version;
		}

		/// <summary>
		/// True when the text is non-empty and IPAddress.Parse rejects it. Null, empty and literal
		/// addresses give false.
		/// </summary>
		internal static bool IsIpAddressString(String host)
		{
			if (host == null || (host.Length == 0))
			{
				return false;
			}

			try
			{
				IPAddress.Parse(host);
				return false;
			}
			catch
			{
				return true;
			}
		}

		/// <summary>
		/// Each "hash-signature" pair becomes two bytes, with ids as in HashNames and
		/// SignatureNames and "all" as 0xff. Pairs with an unknown name, or without exactly two
		/// parts, are skipped, so "sha256-rsa,foo-rsa,sha1-dsa" gives 4, 1, 2, 2.
		/// </summary>
		internal static byte[] ParseSignatureAlgorithms(String algorithms)
		{
			String[] pairs = (String[])EncodingHelper.SplitText(algorithms, ",", true, true);

			ByteBuffer5 buffer = new ByteBuffer5();

			for (int index = 0; index < pairs.Length; index++)
			{
				String[] parts = (String[])EncodingHelper.SplitText(pairs[index], "-", true, true);

				if (parts.Length == 2)
				{
					int hashId = -1;
					int signatureId = -1;

					String hash = parts[0].Trim().ToLower();
					String signature = parts[1].Trim().ToLower();

					if (hash.Equals("none"))
					{
						hashId = 0;
					}
					else if (hash.Equals("md5"))
					{
						hashId = 1;
					}
					else if (hash.Equals("sha1"))
					{
						hashId = 2;
					}
					else if (hash.Equals("sha224"))
					{
						hashId = 3;
					}
					else if (hash.Equals("sha256"))
					{
						hashId = 4;
					}
					else if (hash.Equals("sha384"))
					{
						hashId = 5;
					}
					else if (hash.Equals("sha512"))
					{
						hashId = 6;
					}
					else if (hash.Equals("all"))
					{
						hashId = 0xff;
					}

					if (signature.Equals("anonymous"))
					{
						signatureId = 0;
					}
					else if (signature.Equals("rsa"))
					{
						signatureId = 1;
					}
					else if (signature.Equals("dsa"))
					{
						signatureId = 2;
					}
					else if (signature.Equals("ecdsa"))
					{
						signatureId = 3;
					}
					else if (signature.Equals("all"))
					{
						signatureId = 0xff;
					}

					if (hashId >= 0 && signatureId >= 0)
					{
						buffer.Append(new byte[] {(byte) hashId, (byte) signatureId});
					}
				}
			}

			return (byte[])buffer.ToArray();
		}

		/// <summary>
		/// The hash and the signature are found independently across pairs. "sha1-dsa,sha256-rsa"
		/// matches sha1 with rsa, since sha1 occurs in the first pair and rsa in the second. "all"
		/// matches on either side.
		/// </summary>
		internal static bool MatchSignatureAlgorithm(String algorithms, String hash, String signature)
		{
			String[] pairs = (String[])EncodingHelper.SplitText(algorithms, ",", true, true);

			bool hashFound = false;
			bool signatureFound = false;

			for (int index = 0; index < pairs.Length; index++)
			{
				String[] parts = (String[])EncodingHelper.SplitText(pairs[index], "-", true, true);

				if (parts.Length == 2)
				{
					String hashName = parts[0].Trim().ToLower();
					String signatureName = parts[1].Trim().ToLower();

					if (hashFound == false && (hashName.Equals("all") || (hashName.Equals(hash) && Array.IndexOf(HashNames, hashName) >= 0)))
					{
						hashFound = true;
					}

					if (signatureFound == false && (signatureName.Equals("all") || (signatureName.Equals(signature) && Array.IndexOf(SignatureNames, signatureName) >= 0)))
					{
						signatureFound = true;
					}

					if (hashFound && signatureFound)
					{
						break;
					}
				}
			}

			return hashFound && signatureFound;
		}

		internal void TraceBytes(String label, byte[] data)
			{}

		private static long maxApplicationDataSize = 1073741824L;

		/// <summary>
		/// Validates certificate chains and lists the trusted root certificates
		/// of the system store.
		/// </summary>
		private sealed class CertificateChainBuilder : CertificateSource
		{
			public const int AttributeTag = 22;

			public const String CommonNameOid = "2.5.4.3";

			public const String SerialNumberOid = "2.5.4.5";

			public const String CountryOid = "2.5.4.6";

			public const String LocalityOid = "2.5.4.7";

			public const String StateOid = "2.5.4.8";

			public const String StreetOid = "2.5.4.9";

			public const String OrganizationOid = "2.5.4.10";

			public const String OrgUnitOid = "2.5.4.11";

			public const String TitleOid = "2.5.4.12";

			public const String PostalCodeOid = "2.5.4.17";

			public const String UidOid = "0.9.2342.19200300.100.1.1";

			public const String MailOid = "0.9.2342.19200300.100.1.3";

			public const String EmailOid = "1.2.840.113549.1.9.1";

			public const String DomainComponentOid = "0.9.2342.19200300.100.1.25";

			public const String UnstructuredNameOid = "1.2.840.113549.1.9.2";

			public const String UnstructuredAddressOid = "1.2.840.113549.1.9.8";

			// Table of CA certificates
			private Hashtable rootCertificates;
			/// <summary>
			/// Maps attribute names to OIDs and is filled by InitializeOidNames. It must be set
			/// before EncodeDistinguishedName runs, because ResolveOid reads it.
			/// </summary>
			private Hashtable oidNames;

			/// <summary>
			/// Its Count carries the last chain status reported through SetChainDepth, and is zero
			/// until then.
			/// </summary>
			private MacData.MacState chainState;

			public CertificateChainBuilder()
			{
				this.chainState = new MacData.MacState();
				this.chainState.Count = 0;
			}

			/// <summary>
			/// Checks the certificate chain of the given certificate.
			/// </summary>
			/// <returns>Zero if the chain is valid.</returns>
			public int ValidateChain(CertificateRecord certificate)
			{
				// The store reports back through this builder's CertificateSource methods. The
				// status last given to SetChainDepth is returned, or 0 when none was reported.
				CertificateStore store = new CertificateStore(this, this);
				store.SetCertificate(certificate);
				store.GetCertificateChainStatus();
				int status = this.chainState.Count;
				return status;
			}

			/// <summary>
			/// Loads the certificates of the system's Root store.
			/// </summary>
			/// <returns>Encoded subject names of the trusted roots.</returns>
			public ElementList BuildTrustedRootList()
			{
				// oidNames and rootCertificates are set before the listing, because the store
				// calls AddCertificateBlob, which encodes names with them. Subjects become keys,
				// so a root that appears twice yields one entry.
				this.InitializeOidNames();
				CertificateStore store = new CertificateStore(this, this);
				store.SetData(EncodingHelper.EncodePlatformText("Root"));
				store.SetStoreType(1);
				this.rootCertificates = new Hashtable();
				store.GetStoreListing();
				store.Reset();
				store.SetData(EncodingHelper.EncodePlatformText("Root"));
				store.SetStoreType(0);
				ElementList roots = new ElementList();

				foreach (object subject in this.rootCertificates.Keys)
				{
					roots.Add(this.rootCertificates[subject]);
				}
				return roots;
			}

			public void SetChainDepth(byte[] data, String subject, String issuer, String text, int status, int depth)
			{
				this.chainState.Count = status;
			}

			/// <summary>
			/// The first subject wins; later certificates with the same subject are not encoded
			/// again.
			/// </summary>
			public void AddCertificateBlob(byte[] data, String subject, String issuer, String text, bool flag)
			{
				if (!this.rootCertificates.ContainsKey(subject))
				{
					NetworkHelper.SetDictionaryValue(this.rootCertificates, subject, this.EncodeDistinguishedName(subject));
				}
			}

			public void HandleErrorCode(int code, String description) { }

			public void HandleWarning(String text, int code, String description, int level) { }

			public void HandleMessage(String message) { }
			/// <summary>
			/// These explicit interface members forward the store's callbacks to the named methods
			/// above.
			/// </summary>
			void CertificateSource.i(byte[] data, String subject, String issuer, String text, int status, int depth) { SetChainDepth(data, subject, issuer, text, status, depth); }
			void CertificateSource.d(byte[] data, String subject, String issuer, String text, bool flag) { AddCertificateBlob(data, subject, issuer, text, flag); }
			void CertificateSource.u(String text, int code, String description, int level) { HandleWarning(text, code, description, level); }
			void CertificateSource.Q(int code, String description) { HandleErrorCode(code, description); }
			void CertificateSource.x(String message) { HandleMessage(message); }

			/// <summary>
			/// Returns the DER encoding of the given distinguished name.
			/// </summary>
			private byte[] EncodeDistinguishedName(String distinguishedName)
			{
				// Parses "name=value" pairs separated by commas. Spaces in names are dropped,
				// double quotes protect commas in values, and a pair ends at a comma outside
				// quotes or at the last character, so "CN=a, O=b" gives CN/a and O/b. Each pair is
				// encoded as an attribute inside a set and appended to the outer sequence. A
				// string that ends while a name is being read adds nothing for that part.
				BerCodec sequence = new BerCodec();
				TextBuffer3 name = new TextBuffer3();
				TextBuffer3 value = new TextBuffer3();
				bool readingName = true;
				bool quoted = false;
				bool complete = false;
				int index = 0;

				while (index < distinguishedName.Length)
				{
					char current = distinguishedName[index];

					if (readingName)
					{
						if (current == '=')
						{
							readingName = false;
						}
						else
						{
							if (current != ' ')
							{
								name.AppendChar(current);
							}
						}
					}
					else
					{
						if (quoted)
						{
							if (current == '"')
							{
								quoted = false;
							}
							else
							{
								value.AppendChar(current);
							}
						}
						else
						{
							if (current == '"')
							{
								quoted = true;
							}
							else
							{
								if (current == ',')
								{
									readingName = true;
									complete = true;
								}
								else
								{
									value.AppendChar(current);
								}
							}
						}

						if (index == distinguishedName.Length - 1)
						{
							complete = true;
						}

						if (complete)
						{
							BerCodec attribute = this.EncodeAttribute(name.ToText(), value.ToText());
							BerCodec set = this.WrapInSet(attribute);
							sequence.WriteNestedReader(set);

							// Both buffers are reset with SetCapacity(0) before the next pair.
							value.SetCapacity(0);
							name.SetCapacity(0);

							complete = false;
						}
					}

					index++;
				}

				sequence.SetDepth(48);

				return (byte[])sequence.GetEncodedBytes();
			}

			/// <summary>
			/// Returns the DER encoding of a set that contains the given item.
			/// </summary>
			private BerCodec WrapInSet(BerCodec item)
			{
				BerCodec set = new BerCodec();
				// write tag
				set.SetDepth(49);
				// write item
				set.WriteNestedReader(item);
				return set;
			}

			/// <summary>
			/// Returns the encoding of an attribute (object id and value).
			/// </summary>
			private BerCodec EncodeAttribute(String oidName, String value)
			{
				// The name is mapped to its OID, and the value is encoded as ASCII with the tag
				// that GetStringTag picks for that OID.
				BerCodec attribute = new BerCodec();
				String oid = this.ResolveOid(oidName);
				attribute.WriteObjectIdTagged(oid, 6);
				attribute.WriteBytesTagged((byte[])EncodingHelper.EncodeAsciiText(value), this.GetStringTag(oid));
				attribute.BeginSequence();
				return attribute;
			}

			/// <summary>
			/// Returns the dotted object id for a textual attribute name (e.g. CN, OU, C),
			/// or the given value when it is not a known name.
			/// </summary>
			private String ResolveOid(String oidName)
			{
				String oid = (String)this.oidNames[oidName];

				if (oid == null)
				{
					oid = oidName;
				}

				return oid;
			}

			/// <summary>
			/// Returns the DER string tag for the given attribute.
			/// </summary>
			private int GetStringTag(String oid)
			{
				// Country, serial number and the UnstructuredAddressOid value get 19. The e-mail,
				// domain component, mail and unstructured name OIDs get AttributeTag (22), and
				// everything else gets 12.
				if (oid.Equals(CountryOid) || oid.Equals("2.5.4.5") || oid.Equals(UnstructuredAddressOid))
				{
					return 19;
				}
				else if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals(DomainComponentOid) || oid.Equals(MailOid) || oid.Equals("1.2.840.113549.1.9.2"))
				{
					return AttributeTag;
				}
				else
				{
					return 12;
				}
			}

			/// <summary>
			/// Maps textual attribute names to object ids.
			/// </summary>
			private void InitializeOidNames()
			{
				// Keys are case-sensitive, so "cn" is not mapped and passes through ResolveOid
				// unchanged.
				this.oidNames = new Hashtable();
				NetworkHelper.SetDictionaryValue(this.oidNames, "E", "1.2.840.113549.1.9.1");
				NetworkHelper.SetDictionaryValue(this.oidNames, "DC", DomainComponentOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "CN", CommonNameOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "C", CountryOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "L", LocalityOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "S", StateOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "STREET", StreetOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "O", "2.5.4.10");
				NetworkHelper.SetDictionaryValue(this.oidNames, "OU", "2.5.4.11");
				NetworkHelper.SetDictionaryValue(this.oidNames, "T", TitleOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "PostalCode", PostalCodeOid);
				NetworkHelper.SetDictionaryValue(this.oidNames, "SERIALNUMBER", "2.5.4.5");
				NetworkHelper.SetDictionaryValue(this.oidNames, "UNSTRUCTUREDNAME", "1.2.840.113549.1.9.2");
				NetworkHelper.SetDictionaryValue(this.oidNames, "UNSTRUCTUREDADDRESS", "1.2.840.113549.1.9.2");
			}
		}
	}
}
