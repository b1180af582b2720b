/*
 * Runs a TLS client or server channel over the platform security provider, sitting between a raw
 * transport and a RecordWriter that receives plaintext. StartHandshake acquires or reuses a
 * credential handle and, on the client side, sends the first token. FeedEncrypted then accepts
 * transport bytes into state.Token, and ProcessReceived loops through ContinueHandshake while the
 * handshake runs and through DecryptIncoming once it is authenticated. Decrypted bytes sit at the
 * front of state.Token and are counted by state.Flags; receivedLength counts every buffered byte.
 * SendRecord encrypts outgoing data in chunks sized by LoadStreamSizes. Certificate checks,
 * shutdown alerts and log text describing the negotiation fill in the rest.
 */
using System;
using nsoftware.Sys.Internal.Public;
namespace SmtpOpsu
{
	internal sealed class SslClientStream : ExpectSession, ISecureStream
	{
		private const int SecIContinueNeeded = 0x00090312;
		private const int SecIContextExpired = 0x00090317;
		private const int SecIIncompleteCredentials = 0x00090320;
		private const int SecIRenegotiate = 0x00090321;
		private const int SecEIncompleteMessage = unchecked((int)0x80090318);
		private bool remoteClosed;
		private bool renegotiationPending;
		private bool verifyPeer;
		private bool credentialFlag;
		private int credentialOption;
		private int protocolFlags;
		private int chainPolicyFlags;
		private int receivedLength;
		private string targetHost;
		private RecordWriter writer;
		private LogWriter logger;
		public static bool isLegacyWindows;
		public static bool isWindows81OrLater;
		private CertificateWriter.AuthState state;
		/// <summary>
		/// Computes the two platform flags once per process. The version call returns major in the
		/// high 16 bits and minor in the low 16, so 0x00060003 gives major 6 and minor 3, which
		/// counts as 8.1 or later. If the call throws, isWindows81OrLater stays false and ALPN is
		/// not offered.
		/// </summary>
		static SslClientStream()
		{
			isLegacyWindows = false;
			isWindows81OrLater = false;
			Version version = Environment.OSVersion.Version;
			isLegacyWindows = version.Major == 5 && version.Minor == 1;
			try
			{
				int int32 = Rc5Core.GetWin32Version(268, 256);
				int num = int32 & 0xFFFF;
				int num2 = int32 >> 16;
				isWindows81OrLater = num2 > 6 || (num2 == 6 && num >= 3);
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Releases the native security context when the object is collected; any exception is
		/// swallowed because a finalizer must not throw.
		/// </summary>
		~SslClientStream()
		{
			try
			{
				DeleteContext();
			}
			catch
			{
			}
		}
		public void SetTargetHost(string s)
		{
			targetHost = s;
		}
		/// <summary>
		/// The name is stored in state.UserName, which is passed as the target to every context
		/// call and used for the chain policy check on the client side.
		/// </summary>
		public void SetTargetName(string s)
		{
			state.UserName = s;
		}
		public void SetVerifyPeer(bool b)
		{
			verifyPeer = b;
		}
		public void SetCertificateProvider(Certificate h)
		{
			FallbackHandler = h;
		}
		public object GetContext()
		{
			return state.Context;
		}
		public void SetContext(object obj)
		{
			state.Context = (SecurityHandleWrapper)obj;
		}
		public void SetProtocolFlags(int i)
		{
			protocolFlags = i;
		}
		/// <summary>
		/// Accepts the cache argument and does nothing with it.
		/// </summary>
		public void SetIgnored(EntryCache q)
		{
		}
		public void SetLogger(LogWriter a)
		{
			logger = a;
		}
		/// <summary>
		/// Stored in state.IsEncrypted; StartHandshake reads it to decide whether an existing
		/// credential handle may be reused.
		/// </summary>
		public void SetInitialized(bool b)
		{
			state.IsEncrypted = b;
		}
		/// <summary>
		/// Stored in state.IsClosed; VerifyCertificate reads it to decide whether the PEM text
		/// covers the whole chain or only the peer certificate.
		/// </summary>
		public void SetCheckRevocation(bool b)
		{
			state.IsClosed = b;
		}
		/// <summary>
		/// Stored in state.IsConnected; DecryptIncoming reads it to accept a renegotiation request
		/// or refuse it with an alert.
		/// </summary>
		public void SetRenegotiationAllowed(bool b)
		{
			state.IsConnected = b;
		}
		public object GetSecurityContext()
		{
			return state.Handle;
		}
		/// <summary>
		/// The comma-separated list goes into state.Password, which BuildAlpnExtension encodes into
		/// the client hello.
		/// </summary>
		public void SetAlpnList(string s)
		{
			state.Password = s;
		}
		/// <summary>
		/// Returns ServerBanner, which ParseServerHello fills with the ALPN names the server
		/// selected, joined by commas.
		/// </summary>
		public string IsWindowsPlatform()
		{
			return ServerBanner;
		}
		/// <summary>
		/// Resets the receive buffer to 64 KiB and marks the handshake as running (state.IsServer
		/// true) before any token is exchanged, so SendRecord refuses data until the handshake
		/// finishes.
		/// </summary>
		public void StartHandshake(RecordWriter w)
		{
			writer = w;
			state.Token = new byte[65536];
			remoteClosed = false;
			state.IsComplete = false;
			state.IsAuthenticated = false;
			ServerBanner = "";
			state.IsServer = true;
			try
			{
				IntPtr certificateContext = ((FallbackHandler == null) ? IntPtr.Zero : FallbackHandler.GetNativeHandle());
				// A cached handle is kept only when reuse is enabled and every setting, including
				// the certificate, matches; otherwise it is disposed here.
				if (state.IsEncrypted && state.Context != null)
				{
					if (!state.Context.MatchesSettings(protocolFlags, IsTimedOut, verifyPeer, credentialFlag, credentialOption, targetHost, state.Domain, certificateContext))
					{
						state.Context.Dispose();
						state.Context = null;
					}
				}
				if (!state.IsEncrypted || state.Context == null)
				{
					try
					{
						if (state.Context != null)
						{
							state.Context.Dispose();
							state.Context = null;
						}
						// Failures from credential acquisition are reported as SmtpException code
						// 273 with the provider's message.
						object obj = SetOfAttributeValues.AcquireCredentialHandle<string, string, SecHandle>(protocolFlags, IsTimedOut, verifyPeer, credentialFlag, credentialOption, targetHost, state.Domain, certificateContext, null, 359, 337);
						state.Context = new SecurityHandleWrapper((SecHandle)obj);
						state.Context.Configure(protocolFlags, IsTimedOut, verifyPeer, credentialFlag, credentialOption, targetHost, state.Domain, certificateContext);
						logger.RaiseTextEvent(DescribeProtocols(protocolFlags));
					}
					catch (NSSystemException exception)
					{
						throw new SmtpException(exception, 273, exception.Message);
					}
				}
				// Only the side for which IsTimedOut is true starts the exchange; the other side
				// waits for the peer's first token in ProcessReceived.
				if (IsTimedOut)
				{
					logger.RaiseTextEvent("Starting secure channel handshake.");
					InitiateHandshake();
				}
				// Marks any bytes already buffered as the processed prefix, so a later handshake
				// call starts reading after them.
				state.Flags = receivedLength;
			}
			catch (Exception exception2)
			{
				throw new SmtpException(exception2);
			}
		}
		/// <summary>
		/// After authentication, only decrypted bytes count as pending; during the handshake any
		/// buffered byte does.
		/// </summary>
		public bool HasPendingData()
		{
			if (state.IsAuthenticated)
			{
				return state.Flags > 0;
			}
			if (state.IsServer)
			{
				return receivedLength > 0;
			}
			return false;
		}
		/// <summary>
		/// Copies at most the free room in b and at most the bytes available, then shifts the rest
		/// of state.Token to the front. For example, with 100 decrypted bytes and i2 = 40, 40 bytes
		/// are returned and 60 stay for the next call.
		/// </summary>
		public int ReadPlaintext(byte[] b, int i, int i2)
		{
			i2 = Math.Min(b.Length - i, i2);
			if (state.IsAuthenticated)
			{
				i2 = Math.Min(state.Flags, i2);
			}
			else
			{
				i2 = Math.Min(receivedLength, i2);
			}
			Array.Copy(state.Token, 0, b, i, i2);
			Array.Copy(state.Token, i2, state.Token, 0, receivedLength - i2);
			receivedLength -= i2;
			if (state.IsAuthenticated)
			{
				state.Flags -= i2;
			}
			// Once the peer has closed and the buffer is drained, this side answers with its own
			// close notification and marks the writer closed.
			if (remoteClosed && receivedLength == 0)
			{
				SendCloseNotify();
				writer.SetClosed(true);
			}
			return i2;
		}
		/// <summary>
		/// Appends transport bytes under the ErrorInfo lock so concurrent feeds do not interleave
		/// in state.Token.
		/// </summary>
		public void FeedEncrypted(byte[] b, int i, int i2)
		{
			object syncRoot = ErrorInfo;
			lock (syncRoot)
			{
				// Grows the buffer to exactly fit plus one byte: with a 65536-byte token, 65000
				// bytes buffered and 1000 arriving, the new array holds 66001 bytes.
				if (i2 > state.Token.Length - receivedLength)
				{
					byte[] array = new byte[receivedLength + i2 + 1];
					Array.Copy(state.Token, 0, array, 0, state.Token.Length);
					state.Token = array;
				}
				Array.Copy(b, i, state.Token, receivedLength, i2);
				ProcessReceived(i2);
			}
		}
		/// <summary>
		/// A count of zero means the transport reached end of stream. Otherwise the bytes are
		/// driven through the handshake or decryption until no step makes progress, and then any
		/// plaintext is handed to the writer.
		/// </summary>
		private void ProcessReceived(int i)
		{
			if (i == 0)
			{
				if (state.IsServer)
				{
					string obj = "Remote end disconnected during SSL handshake.";
					logger.RaiseTextEvent(obj);
					state.IsServer = false;
				}
			}
			else
			{
				receivedLength += i;
				if (state.IsServer)
				{
					logger.RaiseTextEvent("Receiving " + i + " bytes of handshake data.");
				}
				// Each pass either advances the handshake or decrypts one record; the loop ends
				// when a step reports it needs more input.
				bool flag = state.IsAuthenticated || state.IsServer;
				while (flag)
				{
					// When the peer requested renegotiation and this side does not start
					// handshakes, it re-enters handshake mode and lets ContinueHandshake answer
					// the peer's hello.
					if (renegotiationPending && !IsTimedOut)
					{
						state.IsServer = true;
						renegotiationPending = false;
					}
					if (state.IsServer)
					{
						flag = ContinueHandshake();
					}
					else
					{
						flag = state.IsAuthenticated && DecryptIncoming();
					}
				}
			}
			// On the side that starts handshakes, a pending renegotiation sends a fresh hello once
			// the current input is consumed.
			if (renegotiationPending)
			{
				if (IsTimedOut)
				{
					InitiateHandshake();
				}
				state.IsServer = true;
				renegotiationPending = false;
			}
			// Outside a handshake the writer gets the decrypted prefix, or all raw bytes if no
			// session was ever authenticated. The writer returns how many it consumed, and only
			// that many are removed from the front.
			if (!state.IsServer)
			{
				int num = (state.IsAuthenticated ? state.Flags : receivedLength);
				num = writer.Receive(state.Token, 0, num);
				if (state.IsAuthenticated)
				{
					state.Flags -= num;
				}
				receivedLength -= num;
				Array.Copy(state.Token, num, state.Token, 0, receivedLength);
			}
			if (remoteClosed && receivedLength == 0)
			{
				writer.SetClosed(true);
			}
		}
		/// <summary>
		/// Encrypts and sends b[i..i+i2). The value of j is passed to the writer, and for 2 or 3
		/// each chunk is also recorded. Sending is serialized on the LastResult lock.
		/// </summary>
		public void SendRecord(byte[] b, int i, int i2, int j)
		{
			object syncRoot = LastResult;
			lock (syncRoot)
			{
				ThrowPendingErrors();
				// During the handshake, writes fail with socket error 10035 (would block) so the
				// caller retries later.
				if (state.IsServer)
				{
					throw new System.Net.Sockets.SocketException(10035);
				}
				if (state.IsComplete)
				{
					int num = 0;
					// Splits the data into chunks of at most the provider's maximum message size.
					// For example, 40000 bytes with a 16384-byte maximum are sent as 16384, 16384
					// and 7232. Each chunk is placed after the header space in state.Challenge and
					// encrypted in place.
					while (i2 > 0)
					{
						int num2 = Math.Min(i2, state.Port);
						Array.Copy(b, i, state.Challenge, state.Status, num2);
						int num3 = 0;
						try
						{
							num3 = Pkcs12SafeBag.EncryptBuffer<SecHandle>(state.Challenge, state.Status, state.Timeout, num2, state.Handle, 453, 431);
						}
						catch (NSSystemException ssSystemException)
						{
							throw new SmtpException(ssSystemException, 283, ssSystemException.Message);
						}
						// The writer gets the encrypted length for transmission and the plaintext
						// length of the chunk.
						writer.Send(state.Challenge, 0, num3, 1, num2);
						if (j == 2)
						{
							byte[] array = new byte[num2];
							Array.Copy(b, i, array, 0, num2);
							writer.WriteRecord(array);
						}
						else if (j == 3)
						{
							writer.WriteRecord(null);
						}
						i2 -= num2;
						i += num2;
						num += num2;
					}
				}
				else
				{
					// Before the first completed handshake the data is passed through unencrypted
					// with the caller's j.
					writer.Send(b, i, i2, j, i2);
				}
			}
		}
		/// <summary>
		/// Builds the first handshake token, optionally carrying the ALPN extension, and sends it.
		/// The flag word 49436 is the same request set used by every context call in this class.
		/// </summary>
		private void InitiateHandshake()
		{
			SecBuffer sb;
			sb = default(SecBuffer);
			uint planarity = 49436u;
			uint pfContextAttr = 0u;
			ulong ptsExpiry = 0L;
			int num = 0;
			byte[] array = BuildAlpnExtension();
			// ALPN is dropped with a warning on systems older than 8.1 rather than failing the
			// handshake.
			if (array != null && !isWindows81OrLater)
			{
				array = null;
				if (logger != null)
				{
					logger.RaiseTextEvent("WARNING: The ALPN extension is not supported on this system. The ALPN extension is only supported on Windows 8.1/Windows Server 2012 or later.");
				}
			}
			num = ((array == null) ? NativeSslHelper.CallInitializeSecurityContext<string, SecHandle>(state.Context.GetHandle(), state.UserName, planarity, ref pfContextAttr, ref ptsExpiry, ref state.Handle, null, 0u, ref sb, 474, 487) : NativeSslHelper.CallInitializeSecurityContext<string, SecHandle>(state.Context.GetHandle(), state.UserName, planarity, ref pfContextAttr, ref ptsExpiry, ref state.Handle, array, 18u, ref sb, 197, 248));
			// Only a continue-needed status with a non-empty output buffer is sent; the
			// provider-allocated buffer is always freed afterwards.
			if (num == SecIContinueNeeded && sb.cbBuffer != 0 && Rc5Decryptor.GetBufferPointer(sb, 40, 'r') != IntPtr.Zero)
			{
				try
				{
					if (logger != null)
					{
						logger.RaiseTextEvent(DescribeCipherSuites(BufferFrame.GetBufferBytes(sb, 1000, 915)));
						logger.RaiseTextEvent("Sending " + sb.cbBuffer + " bytes of handshake data.");
					}
					SendToken(sb);
					state.IsServer = true;
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(sb);
				}
			}
			else if (num < 0)
			{
				state.IsServer = false;
				throw new SmtpException(276, "Error during handshake: " + OtherName.FormatErrorMessage(num, 371, 269));
			}
		}
		/// <summary>
		/// Feeds buffered peer bytes to the provider, sends any reply token and, on success,
		/// verifies the peer and switches to encrypted mode. Returns true when ProcessReceived
		/// should call again, and false when more input is needed or the handshake has ended.
		/// </summary>
		private bool ContinueHandshake()
		{
			SecBuffer[] data = new SecBuffer[2];
			SecBuffer secBuffer;
			secBuffer = default(SecBuffer);
			uint planarity = 49436u;
			uint pfContextAttr = 0u;
			ulong ptsExpiry = 0L;
			int num = 0;
			// flag is true when this side answers the handshake; then the log text calls the peer
			// certificate the client certificate.
			bool flag = !IsTimedOut;
			string text = (flag ? "client" : "server");
			if (flag && verifyPeer)
			{
				planarity |= 2;
			}
			num = PrimeInfo.AcquireSecurityContext<SecHandle>(state.Token, data, planarity, state.Context.GetHandle(), flag, receivedLength, state.Flags, ref secBuffer, ref state.Handle, ref pfContextAttr, ref ptsExpiry, 68, 110);
			// Output is also sent for some failures when the returned attribute bit 16384 is set,
			// so the peer can receive the error token.
			if (num == 0 || num == SecIContinueNeeded || (num < 0 && (pfContextAttr & 16384) != 0))
			{
				int num2 = 0;
				// On the answering side the incoming token is the client hello (handshake type 1),
				// and the outgoing token is this side's server hello, which gives the version and
				// suite.
				if (flag)
				{
					if (GetHandshakeType(state.Token) == 1)
					{
						logger.RaiseTextEvent(DescribeCipherSuites(state.Token));
						logger.RaiseTextEvent(DescribeVersion(BufferFrame.GetBufferBytes(secBuffer, 295, 348)));
						logger.RaiseTextEvent(DescribeSelectedSuite(BufferFrame.GetBufferBytes(secBuffer, 446, 453)));
					}
				}
				else if (GetHandshakeType(state.Token) == 2 && ParseServerHello(state.Token, ref num2))
				{
					logger.RaiseTextEvent(DescribeVersion(state.Token));
					logger.RaiseTextEvent(DescribeSelectedSuite(state.Token));
					if (num2 >= 16384)
					{
						logger.RaiseTextEvent("Error in response record: The server returned a record larger than the maximum supported size (16K).");
					}
				}
				// Sends the provider's reply token and frees its buffer even if sending throws.
				if (secBuffer.cbBuffer != 0 && Rc5Decryptor.GetBufferPointer(secBuffer, 697, 'ˣ') != IntPtr.Zero)
				{
					try
					{
						logger.RaiseTextEvent("Sending " + secBuffer.cbBuffer + " bytes of handshake data.");
						SendToken(secBuffer);
					}
					finally
					{
						ContextHelper.FreeBuffer(secBuffer, 142, 247);
					}
				}
			}
			// An incomplete-message status means the record is not fully buffered; returning false
			// waits for more bytes from FeedEncrypted.
			if (num == SecEIncompleteMessage)
			{
				return false;
			}
			if (num < 0)
			{
				Exception innerException2 = new SmtpException(276, "Error during handshake: " + OtherName.FormatErrorMessage(num, 371, 269));
				state.IsServer = false;
				CompleteHandshake(innerException2);
				AbortConnection();
			}
			// Resets the count to the processed prefix, then lets SaveExtraData restore any
			// unconsumed trailing bytes the provider reported, so they are processed on the next
			// pass.
			receivedLength = state.Flags;
			CertificateHelper2.SaveExtraData(state.Token, data, ref receivedLength, 499, 409);
			if (num == 0)
			{
				// The peer certificate is checked here whenever this side acts as client, and on
				// the server side when verifyPeer is set. The chain is verified by this code rather
				// than by the provider, and the result is reported through the data event.
				if (!flag || verifyPeer)
				{
					IntPtr intPtr = IntPtr.Zero;
					string text2 = null;
					string text3 = null;
					string text4 = null;
					string text5 = null;
					try
					{
						int num2 = FrameStream.QueryAttributes<SecHandle>(state.Handle, ref intPtr, 316, 311);
						if (num2 != 0)
						{
							string obj = "Can't find " + text + " certificate. Error " + num2.ToString("X8");
							logger.RaiseTextEvent(obj);
							ReportError(new SmtpException(280, obj));
						}
						else
						{
							// Client-side verification checks the server against the target name
							// with policy value 1; server-side verification uses an empty name and
							// value 2.
							num2 = VerifyCertificate(intPtr, (!flag) ? state.UserName : "", flag ? 1u : 2u, ref text2, ref text3, ref text4, ref text5);
							if (num2 != 0)
							{
								string text7 = "Error verifying " + text + " certificate: " + num2.ToString("X8");
								logger.RaiseTextEvent(text7);
								ReportError(new SmtpException(280, text7));
							}
						}
						// The single-element array lets the data event handler override the
						// verification result before it is acted on.
						bool[] array = new bool[1] { num2 == 0 };
						logger.RaiseDataEvent(CertificateCodec.EncodeAscii(text5), text3, text4, text2, array);
						if (!array[0])
						{
							logger.RaiseTextEvent(text + " certificate verification failed. Aborting connection...");
							Exception ex = new SystemException(text + " certificate verification failed. Connection aborted.");
							CompleteHandshake(ex);
							return false;
						}
					}
					finally
					{
						if (intPtr != IntPtr.Zero)
						{
							Rc5Encryptor.FreeCertificateContext(intPtr, 338, 'Ŕ');
						}
					}
				}
				// Leaves handshake mode, enables encryption for SendRecord and decryption in
				// ProcessReceived, and sizes the encryption buffer before any application data is
				// sent.
				state.IsServer = false;
				state.IsComplete = true;
				state.IsAuthenticated = true;
				logger.RaiseTextEvent(DescribeConnection());
				LoadStreamSizes();
				CompleteHandshake(null);
			}
			// The server asked for a client certificate; returning true makes the loop call the
			// provider again.
			if (num == SecIIncompleteCredentials)
			{
				logger.RaiseTextEvent("Client certificate requested from server.");
				return true;
			}
			// True when bytes remain beyond the processed prefix, which means another record is
			// already buffered.
			return receivedLength > state.Flags;
		}
		/// <summary>
		/// Converts the certificate's DER bytes to PEM text; an empty or non-byte result throws.
		/// </summary>
		private string GetCertificatePem(IntPtr intptr)
		{
			object obj = MelmeTro.SmtpOps.Core.GetCertificateDer(intptr, 578, 617);
			if (!(obj is byte[] && ((byte[])obj).Length != 0))
			{
				throw new Exception();
			}
			object obj2 = CertificateCodec.ExtractPemBlock(CertificateCodec.CopyBytesOrEmpty((byte[])obj), "CERTIFICATE");
			return CertificateCodec.DecodeAsciiOrLatin((byte[])obj2);
		}
		/// <summary>
		/// Decrypts one record from the bytes after the decrypted prefix and handles close,
		/// renegotiation and error statuses. Returns true when another undecrypted record is
		/// already buffered.
		/// </summary>
		private bool DecryptIncoming()
		{
			SecBuffer[] data = new SecBuffer[4];
			int num = ParameterItem.DecryptBuffers<SecHandle>(data, state.Handle, state.Token, state.Flags, receivedLength, 44, '\u0001');
			if (num == SecEIncompleteMessage)
			{
				return false;
			}
			// On major version 5, minor 1, a successful decrypt with an empty data buffer and a
			// record whose first byte is 21 (the TLS alert content type) is treated as the peer
			// closing the session.
			if (isLegacyWindows && num == 0)
			{
				for (int i = 1; i < data.Length; i++)
				{
					if (data[i].BufferType == 1 && data[i].cbBuffer == 0)
					{
						if (state.Token[state.Flags] == 21)
						{
							num = SecIContextExpired;
						}
						break;
					}
				}
			}
			// The peer closed: later reads drain the remaining plaintext, and a close notification
			// is sent back if the session had completed.
			if (num == SecIContextExpired)
			{
				remoteClosed = true;
				state.IsAuthenticated = false;
				logger.RaiseTextEvent("Remote end signaled end of session.");
				if (state.IsComplete)
				{
					SendCloseNotify();
				}
			}
			else if (num == SecIRenegotiate)
			{
				if (state.IsConnected)
				{
					renegotiationPending = true;
				}
				else
				{
					logger.RaiseTextEvent("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
					SendAlert(false, 100);
				}
			}
			else if (num != 0)
			{
				// When renegotiation is not allowed, the connection is also shut down before the
				// decryption error is thrown.
				if (!state.IsConnected)
				{
					AbortConnection();
				}
				string obj = "Error decrypting data: " + OtherName.FormatErrorMessage(num, 879, 785);
				throw new SmtpException(284, obj);
			}
			// Moves the decrypted bytes to extend the plaintext prefix and updates both counters
			// from the buffer descriptors.
			DigestAlgorithmIdentifiers.CopyLocatedData(state.Token, data, ref state.Flags, ref receivedLength, 724, 720);
			return state.IsAuthenticated && receivedLength > state.Flags;
		}
		/// <summary>
		/// Builds and checks the peer's chain, returning the policy error code (0 on success). The
		/// description, subject, issuer and PEM text are returned through the ref strings. Chain
		/// resolution and verification failures go through Fail, which throws.
		/// </summary>
		private int VerifyCertificate(IntPtr intptr, string s, uint i, ref string text, ref string text2, ref string text3, ref string s2)
		{
			IntPtr intPtr = IntPtr.Zero;
			s2 = "";
			int result = 0;
			text2 = EcKeyFromPkcs8.GetCertSubject(intptr, 'ʣ', 725);
			text3 = EcDomainParameters.GetIssuerName(intptr, 678, 720);
			CERT_CHAIN_POLICY_STATUS pPaPolicyStatus;
			try
			{
				try
				{
					intPtr = GcmCipher.GcmEncryptor.ResolveChainContext(intptr, state.Length, 452, 432);
				}
				catch (NSSystemException ssSystemException)
				{
					result = 274;
					Fail(new SmtpException(ssSystemException));
					return result;
				}
				pPaPolicyStatus = default(CERT_CHAIN_POLICY_STATUS);
				if (!ExtendedCertificatesAndCertificates.VerifyCertificateChain<string>(s, intPtr, i, chainPolicyFlags, ref pPaPolicyStatus, 930, 1016))
				{
					result = 275;
					string message = "Cannot verify certificate chain: " + OverwriteFileWriter.CreateTempFileName(235, 'ä');
					Fail(new SmtpException(275, message));
					return result;
				}
				result = (int)pPaPolicyStatus.dwError;
				// For a nonzero status the text reads the checked name, then the hex code in
				// brackets, then the message; a zero status replaces it all with "OK".
				text = s + " [" + pPaPolicyStatus.dwError.ToString("X8") + "] ";
				uint dwError = pPaPolicyStatus.dwError;
				switch (dwError)
				{
				case 0u:
					text = "OK";
					break;
				case 2148081680u:
					text += "The certificate or signature has been revoked.";
					break;
				case 2148081683u:
					text += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
					break;
				case 2148098052u:
					text += "The signature of the certificate cannot be verified.";
					break;
				case 2148098073u:
					text += "The certificate's basic constraints are invalid or missing.";
					break;
				case 2148204801u:
					text += "A required certificate is not within its validity period.";
					break;
				case 2148204802u:
					text += "The validity periods of the certification chain do not nest correctly.";
					break;
				case 2148204803u:
					text += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
					break;
				case 2148204806u:
					text += "A certificate is being used for a non permitted purpose.";
					break;
				case 2148204809u:
					text += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
					break;
				case 2148204810u:
					text += "A chain of certificates was not correctly created.";
					break;
				case 2148204812u:
					text += "A certificate in the chain has been explicitly revoked by its issuer.";
					break;
				case 2148204813u:
					text += "The root certificate is a testing certificate and policy settings disallow test certificates.";
					break;
				case 2148204814u:
					text += "The revocation process could not continue. The certificates could not be checked.";
					break;
				case 2148204815u:
					text += "The certificate's CN name does not match the passed value.";
					break;
				case 2148204816u:
					text += "The certificate is not valid for the requested usage.";
					break;
				default:
					text += "(unknown status code)";
					break;
				}
				// Walks each simple chain and each element in it, joining the certificates' PEM
				// blocks with CRLF.
				if (state.IsClosed && intPtr != IntPtr.Zero)
				{
					IntPtr chain = MailSession.BuildCertificateChain(intPtr, 497, 496);
					int @int = CbcCipher.ResolveChainCount(intPtr, 1013, 993);
					for (int j = 0; j < @int; j++)
					{
						IntPtr intPtr2 = ShakeBase.ResolveChainElement(chain, 'ˮ', 686);
						int int2 = DigestAlgorithmIdentifiers.GetChainLength(chain, 493, 429);
						for (int k = 0; k < int2 && CertMgrLib.GetCertContext(intPtr2) != IntPtr.Zero; k++)
						{
							IntPtr intPtr3 = RandomKeyDecryptor.GetCertificateContext(intPtr2, 786, 863);
							if (s2.Length > 0)
							{
								s2 += "\r\n";
							}
							s2 += GetCertificatePem(intPtr3);
							intPtr2 = CertMgrLib.GetNextChainElem(intPtr2);
						}
						chain = CertMgrLib.GetNextChain(chain);
					}
				}
				else
				{
					s2 = GetCertificatePem(intptr);
				}
			}
			finally
			{
				if (IntPtr.Zero != intPtr)
				{
					WinSSL.CertFreeCertificateChain(intPtr);
				}
			}
			return result;
		}
		/// <summary>
		/// Reads the header, maximum message and trailer sizes for the session and allocates one
		/// buffer that fits a full record. For example, 5 + 16384 + 36 gives 16425 bytes. A failed
		/// query throws.
		/// </summary>
		private void LoadStreamSizes()
		{
			SecPkgContext_StreamSizes streamSizes = default(SecPkgContext_StreamSizes);
			int num = RecordEncoder.QueryStreamSizes<SecHandle>(state.Handle, ref streamSizes, 281, 'Ů');
			if (num != 0)
			{
				Fail(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + num.ToString("x")));
			}
			state.Status = streamSizes.cbHeader;
			state.Port = streamSizes.cbMaximumMessage;
			state.Timeout = streamSizes.cbTrailer;
			try
			{
				state.Challenge = new byte[state.Status + state.Port + state.Timeout];
			}
			catch (SystemException exception)
			{
				Fail(exception);
			}
		}
		/// <summary>
		/// Hands the error to the writer and, if the logger is a CodecBase, reports its code and
		/// message; it does not throw.
		/// </summary>
		private void ReportError(Exception exc)
		{
			SmtpException smtpException = ((exc is SmtpException) ? ((SmtpException)exc) : new SmtpException(exc));
			if (writer != null)
			{
				writer.OnError(smtpException);
			}
			if (logger != null)
			{
				CodecBase codec = logger as CodecBase;
				if (codec != null)
				{
					codec.OnResult(smtpException.GetErrorCode(), exc.Message);
				}
			}
		}
		/// <summary>
		/// Copies the provider's buffer into a managed array and sends it with record type 1;
		/// nothing is sent when no writer is set.
		/// </summary>
		private void SendToken(SecBuffer sb)
		{
			byte[] owner = BufferFrame.GetBufferBytes(sb, 299, 336);
			if (writer != null)
			{
				writer.Send(owner, 0, owner.Length, 1, owner.Length);
			}
		}
		private void DeleteContext()
		{
			if (state.Handle != null)
			{
				WinSSL.DeleteSecurityContext.Invoke(state.Handle);
				state.Handle = null;
			}
		}
		/// <summary>
		/// Applies a shutdown control to the context and asks the provider for the closing token.
		/// It acts only while state.IsComplete is set and clears it afterwards, so repeated calls
		/// send nothing until another handshake completes.
		/// </summary>
		private void SendCloseNotify()
		{
			SecBuffer sb;
			uint planarity;
			uint pfContextAttr;
			ulong ptsExpiry;
			int num;
			if (state.IsComplete)
			{
				sb = default(SecBuffer);
				pfContextAttr = 0u;
				ptsExpiry = 0L;
				// If the control call fails, the method returns at once and state.IsComplete stays
				// set.
				if (RecipientInfoSet.ApplyControlToBuffer(ref sb, ref state.Handle, '˔', 690) < 0)
				{
					return;
				}
				planarity = 49436u;
				num = NativeSslHelper.CallInitializeSecurityContext<string, SecHandle>(state.Context.GetHandle(), state.UserName, planarity, ref pfContextAttr, ref ptsExpiry, ref state.Handle, null, 0u, ref sb, 284, 289);
				if (num >= 0 && Rc5Decryptor.GetBufferPointer(sb, 182, 'ì') != IntPtr.Zero && sb.cbBuffer != 0)
				{
					try
					{
						SendToken(sb);
					}
					finally
					{
						ContextHelper.FreeBuffer(sb, 963, 954);
					}
				}
				state.IsComplete = false;
			}
		}
		/// <summary>
		/// Shutdown errors are stored with SetError instead of being thrown, so close paths can
		/// continue.
		/// </summary>
		public void TrySendShutdown()
		{
			try
			{
				SendCloseNotify();
			}
			catch (Exception ex)
			{
				SetError(ex);
			}
		}
		private void AbortConnection()
		{
			TrySendShutdown();
			ErrorHandler handler;
			if (logger != null && (handler = logger as ErrorHandler) != null)
			{
				handler.Je();
			}
		}
		/// <summary>
		/// Builds an alert token through the provider and sends it. DecryptIncoming passes 100 for
		/// the no-renegotiation alert. A failed build throws.
		/// </summary>
		private void SendAlert(bool bsl, int i)
		{
			SecBuffer sb;
			sb = default(SecBuffer);
			uint planarity = 49436u;
			int num = wX.e<SecHandle, SecHandle>(ref sb, state.Context.GetHandle(), state.Handle, planarity, !IsTimedOut, bsl, (uint)i, '0', 56);
			if (num < 0)
			{
				throw new SmtpException("Error during build alert message: " + OtherName.FormatErrorMessage(num, 381, 259));
			}
			if (Rc5Decryptor.GetBufferPointer(sb, 334, 'Ĕ') != IntPtr.Zero && sb.cbBuffer != 0)
			{
				try
				{
					SendToken(sb);
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(sb);
				}
			}
		}
		/// <summary>
		/// Queries the negotiated connection and formats the protocol, cipher, hash and
		/// key-exchange names and strengths. Codes without a mapping are printed in hex.
		/// </summary>
		private string DescribeConnection()
		{
			SecPkgContext_ConnectionInfo infoConnect = default(SecPkgContext_ConnectionInfo);
			if (SignerInfo.QueryConnectionInfo<SecHandle>(state.Handle, ref infoConnect, 'b', 110) != 0)
			{
				return "Connection info not available.";
			}
			string text = "Negotiated SSL parameters:";
			text = text + " Protocol: ";
			switch (infoConnect.dwProtocol)
			{
			case 4u:
			case 8u:
				text += "SSL2";
				break;
			case 1u:
			case 2u:
				text += "PCT1";
				break;
			case 16u:
			case 32u:
				text += "SSL3";
				break;
			case 1024u:
			case 2048u:
				text += "TLS1.2";
				break;
			case 256u:
			case 512u:
				text += "TLS1.1";
				break;
			case 64u:
			case 128u:
				text += "TLS1";
				break;
			default:
				text += infoConnect.dwProtocol.ToString("X8");
				break;
			}
			text += " Cipher: ";
			ushort aiCipher = infoConnect.aiCipher;
			switch (aiCipher)
			{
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
			case 26625:
				text += "RC4";
				break;
			case 26115:
				text += "Triple DES";
				break;
			case 26126:
			case 26127:
			case 26128:
			case 26129:
				text += "AES";
				break;
			default:
				text += infoConnect.aiCipher.ToString("X4");
				break;
			}
			text = text + " Cipher strength: " + infoConnect.dwCipherStrength;
			text += " Hash: ";
			uint num2 = 0u;
			int aiHash = infoConnect.aiHash;
			if (aiHash == 32771)
			{
				text += "MD5";
				num2 = 128u;
			}
			else if (aiHash == 32772)
			{
				text += "SHA";
				num2 = 160u;
			}
			else if (aiHash == 32780)
			{
				text += "SHA256";
				num2 = 256u;
			}
			else if (aiHash == 32781)
			{
				text += "SHA384";
				num2 = 384u;
			}
			else if (aiHash == 32782)
			{
				text += "SHA512";
				num2 = 512u;
			}
			else
			{
				text += infoConnect.aiHash.ToString("X4");
			}
			// When the provider reports a hash strength of 0, the nominal size of the recognised
			// hash is shown instead, such as 256 for SHA256.
			text = text + " Hash strength: " + ((infoConnect.dwHashStrength == 0) ? num2 : infoConnect.dwHashStrength);
			text += " Key exchange: ";
			switch (infoConnect.aiExch)
			{
			case 9216:
			case 41984:
				text += "RSA";
				break;
			case 43522:
				text += "DH Ephemeral";
				break;
			case 43524:
				text += "KEA";
				break;
			case 44550:
				text += "ECDH Ephemeral RSA";
				break;
			default:
				text += infoConnect.aiExch.ToString("X4");
				break;
			}
			text = text + " Key exchange strength: " + infoConnect.dwExchStrength;
			return text;
		}
		/// <summary>
		/// Always throws the given exception; callers use it to abort the current operation.
		/// </summary>
		private void Fail(Exception exc)
		{
			throw exc;
		}
		/// <summary>
		/// Ends the handshake either way. An error is wrapped as SmtpException and stored with
		/// SetError, the logger's ErrorHandler is told the result (null on success), and the writer
		/// is closed.
		/// </summary>
		private void CompleteHandshake(Exception exc)
		{
			Exception ex = null;
			if (exc != null)
			{
				ex = ((exc is SmtpException) ? ((SmtpException)exc) : new SmtpException(exc));
				SetError(ex);
			}
			ErrorHandler handler;
			if (logger != null && (handler = logger as ErrorHandler) != null)
			{
				handler.Hf((SmtpException)ex);
			}
			if (writer != null)
			{
				writer.Close();
			}
		}
		/// <summary>
		/// Encodes state.Password as an ALPN list, or returns null when it is empty. For
		/// "h2,http/1.1" the list is 1+2 and 1+8 bytes (12 in all), preceded by 18, 2 and the
		/// 16-bit length 12, giving 22 bytes.
		/// </summary>
		private byte[] BuildAlpnExtension()
		{
			PacketBuffer oT;
			if (!CertificateCodec.IsEmptyText(state.Password))
			{
				oT = new MacPacketBuffer();
				string[] obj = (string[])CertificateCodec.SplitTextSimple(state.Password, ",");
				if (obj.Length == 0)
				{
					return null;
				}
				MacPacketBuffer obj2 = new MacPacketBuffer();
				for (int i = 0; i < obj.Length; i++)
				{
					// Names longer than 255 characters cannot fit in a one-byte length and are
					// skipped.
					if (obj[i].Length > 255)
					{
						continue;
					}
					obj2.WriteByte((byte)(obj[i].Length & 0xFF));
					obj2.WriteBytes(CertificateCodec.EncodeAscii(obj[i]));
				}
				byte[] obj3 = obj2.ToArray();
				oT.WriteInt32(obj3.Length + 4 + 2);
				oT.WriteInt32(2);
				oT.WriteInt16Value(obj3.Length);
				oT.WriteBytes(obj3);
				return oT.ToArray();
			}
			return null;
		}
		/// <summary>
		/// Parses a buffered server hello record, sends the record length out through num2 and
		/// collects ALPN names into ServerBanner. Returns false when the record is not fully
		/// buffered or parsing throws.
		/// </summary>
		private bool ParseServerHello(byte[] data, ref int num2)
		{
			try
			{
				PacketBuffer obj = new PacketBuffer();
				obj.SetData(data);
				obj.ReadByte();
				obj.ReadInt16();
				num2 = obj.ReadInt16();
				// The 5-byte record header plus the body must already be in the buffer; otherwise
				// the parse is abandoned.
				if (num2 + 5 > data.Length)
				{
					return false;
				}
				if (num2 >= 16384)
				{
					logger.RaiseTextEvent("Error in response record: The server returned a record larger than the maximum supported size (16K).");
				}
				// Skips the handshake type, 24-bit length, version, 32-byte random, session id,
				// selected suite and compression byte to reach the extensions length.
				obj.ReadByte();
				obj.ReadInt24();
				obj.ReadInt16();
				obj.ReadBytes(32);
				obj.ReadBytes(obj.ReadByte());
				obj.ReadInt16();
				obj.ReadByte();
				int num3 = obj.ReadInt16();
				while (num3 > 0)
				{
					int num6 = obj.ReadInt16();
					int srvLen = obj.ReadInt16();
					// Extension 16 is ALPN: a 16-bit list length followed by names, each with a
					// one-byte length.
					if (num6 == 16)
					{
						int num7 = obj.ReadInt16();
						while (num7 > 0)
						{
							int num8 = obj.ReadByte();
							if (ServerBanner.Length > 0)
							{
								ServerBanner += ",";
							}
							ServerBanner += CertificateCodec.DecodeAsciiOrLatin(obj.ReadBytes(num8));
							num7 -= num8 + 1;
						}
					}
					else
					{
						obj.ReadBytes(srvLen);
					}
					num3 -= 4 + srvLen;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the handshake type byte at offset 5, after the record header, or -1 if the data
		/// is too short.
		/// </summary>
		private int GetHandshakeType(byte[] data)
		{
			try
			{
				PacketBuffer obj = new PacketBuffer();
				obj.SetData(data);
				obj.ReadByte();
				obj.ReadInt16();
				obj.ReadInt16();
				return obj.ReadByte();
			}
			catch
			{
			}
			return -1;
		}
		/// <summary>
		/// Lists the cipher suites offered in a client hello; the suite list length is in bytes, so
		/// 6 means 3 suites. On a parse error the text built so far is returned.
		/// </summary>
		private string DescribeCipherSuites(byte[] data)
		{
			TextBuilder obj = new TextBuilder();
			try
			{
				PacketBuffer obj2 = new PacketBuffer();
				obj2.SetData(data);
				obj2.ReadByte();
				obj2.ReadInt16();
				obj2.ReadInt16();
				obj2.ReadByte();
				obj2.ReadInt24();
				obj2.ReadInt16();
				obj2.ReadBytes(32);
				obj2.ReadBytes(obj2.ReadByte());
				int num = obj2.ReadInt16() / 2;
				obj.Append("Cipher Suites:\r\n    ");
				for (int i = 0; i < num; i++)
				{
					int val = obj2.ReadInt16() & 0xFFFF;
					if (i > 0)
					{
						obj.Append(";\r\n    ");
					}
					obj.Append(CipherSuite.GetSuiteName(val));
				}
			}
			catch
			{
				obj.ToString(0);
			}
			return obj.ToString() as string;
		}
		/// <summary>
		/// Reads the two bytes after the session id of a server hello, which name the chosen suite.
		/// </summary>
		private string DescribeSelectedSuite(byte[] data)
		{
			TextBuilder obj = new TextBuilder();
			try
			{
				PacketBuffer obj2 = new PacketBuffer();
				obj2.SetData(data);
				obj2.ReadByte();
				obj2.ReadInt16();
				obj2.ReadInt16();
				obj2.ReadByte();
				obj2.ReadInt24();
				obj2.ReadInt16();
				obj2.ReadBytes(32);
				obj2.ReadBytes(obj2.ReadByte());
				int num = obj2.ReadInt16() & 0xFFFF;
				obj.Append("Selected Cipher Suite: ");
				obj.Append(CipherSuite.GetSuiteName(num));
			}
			catch
			{
				obj.ToString(0);
			}
			return obj.ToString() as string;
		}
		/// <summary>
		/// Maps the record-layer version from the header, such as 771 (0x0303) to TLS1.2.
		/// </summary>
		private string DescribeVersion(byte[] data)
		{
			TextBuilder obj = new TextBuilder();
			try
			{
				PacketBuffer obj2 = new PacketBuffer();
				obj2.SetData(data);
				obj2.ReadByte();
				int num = obj2.ReadInt16();
				obj.Append("Selected TLS Version: ");
				switch (num)
				{
				case 771:
					obj.Append("TLS1.2");
					break;
				case 770:
					obj.Append("TLS1.1");
					break;
				case 769:
					obj.Append("TLS1.0");
					break;
				case 768:
					obj.Append("SSL3.0");
					break;
				default:
					obj.Append("Unknown (" + num + ")");
					break;
				}
			}
			catch
			{
				obj.ToString(0);
			}
			return obj.ToString() as string;
		}
		/// <summary>
		/// Each protocol has two flag bits, and either one enables it. For example, 0xC00 | 0x300
		/// gives "TLS1.2 TLS1.1 ".
		/// </summary>
		private string DescribeProtocols(int flags)
		{
			string text = "Enabling TLS versions: ";
			if ((flags & 0xC00) != 0)
			{
				text += "TLS1.2 ";
			}
			if ((flags & 0x300) != 0)
			{
				text += "TLS1.1 ";
			}
			if ((flags & 0xC0) != 0)
			{
				text += "TLS1.0 ";
			}
			if ((flags & 0x30) != 0)
			{
				text += "SSL3.0 ";
			}
			if ((flags & 0xC) != 0)
			{
				text += "SSL2.0 ";
			}
			if ((flags & -1073741824) != 0)
			{
				text += "UNI ";
			}
			if ((flags & 3) != 0)
			{
				text += "PCT1";
			}
			return text;
		}
	}
}
