/*
 * Runs a TLS channel over a Windows security-context handle: Initialize builds or reuses
 * credentials and, on the client side, starts the handshake, and Write feeds raw bytes from the
 * connection in. ProcessReceivedData then loops through ContinueHandshake while the handshake
 * runs, or through DecryptData once it is done, and passes plaintext to state.connection. Send
 * encrypts outgoing data in chunks sized by QueryStreamSizes. The buffer, bufferLength and
 * decryptedLength fields are shared by every stage and must stay consistent, and the handshaking,
 * encrypting and isProxyEnabled flags pick which stage handles the next bytes. Handshake and
 * certificate results are logged through listener as readable text parsed from raw TLS records.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
	internal sealed class SecureChannel : TimedSession, IChannelHandler
	{
		/// <summary>
		/// Per-connection values kept in one struct. Because it is a struct held in a field,
		/// members are changed in place through state and passed by ref to native calls.
		/// </summary>
		public struct ChannelState
		{
			/// <summary>
			/// Set by DecryptData when the peer asks for renegotiation, and cleared once
			/// ProcessReceivedData restarts the handshake.
			/// </summary>
			public bool renegotiatePending;

			public string targetHost;

			public string serviceName;

			public StoreCertificate certificate;

			public SecHandle context;

			/// <summary>
			/// Holds incoming bytes. During encryption the decrypted plaintext sits at the front up
			/// to decryptedLength, and bytes still to be processed run from there up to
			/// bufferLength.
			/// </summary>
			public byte[] buffer;

			/// <summary>
			/// Count of valid bytes in buffer. Every consumer shifts the rest of the buffer to the
			/// front and lowers this count.
			/// </summary>
			public int bufferLength;

			public int protocols;

			/// <summary>
			/// Trailer size from QueryStreamSizes. Send reserves this much room after each chunk.
			/// </summary>
			public int trailerSize;

			public rK connection;

			/// <summary>
			/// Lock taken by Write around buffer growth and processing.
			/// </summary>
			public object syncRoot;

			public bool isClient;

			public bool encrypting;

			public bool closeReceived;

			public bool externalCredentials;

			/// <summary>
			/// When true, VerifyCertificate reports every certificate in the built chain as PEM.
			/// Otherwise it reports only the peer certificate.
			/// </summary>
			public bool includeCertChain;

			public string alpnProtocols;

			public string selectedProtocols;

			public string credentialName;

			public int chainFlags;
		}

		/// <summary>
		/// True while handshake records are still expected. Send refuses data and HasPendingData
		/// reports nothing while it is set.
		/// </summary>
		private bool handshaking;

		/// <summary>
		/// Only in client mode can a cached credentialHandle be reused across Initialize calls.
		/// </summary>
		private bool clientMode;

		/// <summary>
		/// On a server this makes ContinueHandshake add flag 2 and verify the client certificate.
		/// Clients verify the server certificate in any case.
		/// </summary>
		private bool checkCertificate;

		/// <summary>
		/// When true, a renegotiation request is answered with an alert instead of a new handshake.
		/// </summary>
		private bool renegotiationFlag;

		private int credentialFlags;

		private int chainPolicyFlags;

		/// <summary>
		/// Boundary in buffer: bytes before it are decrypted output ready for Read or the
		/// connection, and bytes from it to bufferLength still await decryption.
		/// </summary>
		private int decryptedLength;

		/// <summary>
		/// Header size from QueryStreamSizes. Send copies each plaintext chunk to this offset so
		/// the header fits in front.
		/// </summary>
		private int headerSize;

		private int maxMessageSize;

		/// <summary>
		/// Sized header plus maximum message plus trailer by QueryStreamSizes. It only exists once
		/// the handshake has finished.
		/// </summary>
		private byte[] sendBuffer;

		/// <summary>
		/// Credential handle. In client mode it is kept across Initialize calls while its recorded
		/// settings still match.
		/// </summary>
		private SecureHandle credentialHandle;

		private IConnectionListener listener;

		public static bool isWindowsXp;

		public static bool supportsAlpn;

		private ChannelState state;

		/// <summary>
		/// Decides once per process whether the platform is the 5.1 release and whether ALPN can be
		/// offered. A failure in the probe leaves supportsAlpn false.
		/// </summary>
		static SecureChannel()
		{
			isWindowsXp = false;
			supportsAlpn = false;
			Version version = (Version)Environment.OSVersion.Version;
			isWindowsXp = ((version.Major == 5) & (version.Minor == 1));
			try
			{
				int num = LimitedStream.GetPlatformStatus(380, 275);
				// The probe result is split into high and low 16-bit halves. For example
				// 0x00060003 gives 6 and 3 and passes the test, while 0x00060002 fails.
				int num2 = num & 0xFFFF;
				int num3 = num >> 16;
				supportsAlpn = num3 > 6 || (num3 == 6 && num2 >= 3);
			}
			catch (Exception ex)
			{
				_ = ex;
			}
		}

		/// <summary>
		/// Releases the native security context if the object is collected without cleanup. Errors
		/// are swallowed because a finalizer must not throw.
		/// </summary>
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

		public void SetTargetHost(string Host)
		{
			state.targetHost = Host;
		}

		public void SetServiceName(string Domain)
		{
			state.serviceName = Domain;
		}

		public void SetCheckCertificate(bool serverauth)
		{
			checkCertificate = serverauth;
		}

		public void SetCertificate(StoreCertificate binding)
		{
			state.certificate = binding;
		}

		public object GetSecContext()
		{
			return credentialHandle;
		}

		public void SetSecContext(object con)
		{
			credentialHandle = (SecureHandle)con;
		}

		/// <summary>
		/// Stores the protocol bit mask that goes into credential creation and DescribeProtocols.
		/// </summary>
		public void SetBufferSize(int proto)
		{
			state.protocols = proto;
		}

		public void SetCallback(EntryTable authinfo)
		{
		}

		public void SetLogger(IConnectionListener logger)
		{
			listener = logger;
		}

		public void SetClientMode(bool clientMode)
		{
			this.clientMode = clientMode;
		}

		/// <summary>
		/// Stores into includeCertChain, which VerifyCertificate reads when it builds chainText.
		/// </summary>
		public void SetPeerRequired(bool externalcreds)
		{
			state.includeCertChain = externalcreds;
		}

		public void SetRenegotiationDisabled(bool disableRenegotiate)
		{
			renegotiationFlag = disableRenegotiate;
		}

		public object GetSecHandle()
		{
			return state.context;
		}

		public void SetProtocols(string p)
		{
			state.alpnProtocols = p;
		}

		public string GetAlpnProtocols()
		{
			return state.selectedProtocols;
		}

		/// <summary>
		/// Must run after the setters, because it reads target host, certificate, protocols and
		/// mode when it builds credentials. It resets the buffer to 64 KiB and enters the
		/// handshaking state.
		/// </summary>
		public void Initialize(rK obj)
		{
			state.connection = obj;
			state.buffer = new byte[65536];
			state.closeReceived = false;
			isProxyEnabled = (state.encrypting = false);
			state.selectedProtocols = "";
			handshaking = true;
			try
			{
				IntPtr nulTerminatedString = state.certificate == null ? IntPtr.Zero : state.certificate.GetNativeHandle();
				// A client reuses its cached credential only if MatchesState confirms that every
				// setting and the certificate handle are unchanged. Otherwise the credential is
				// disposed so that a fresh one is built below.
				if (clientMode && credentialHandle != null)
				{
					if (!credentialHandle.MatchesState(state.protocols, state.isClient, checkCertificate, state.externalCredentials, credentialFlags, state.targetHost, state.credentialName, nulTerminatedString))
					{
						credentialHandle.Dispose();
						credentialHandle = null;
					}
				}
				// Server mode always rebuilds the credential. Client mode rebuilds only when no
				// matching cached one is left.
				if (!clientMode || credentialHandle == null)
				{
					try
					{
						object obj2 = null;
						if (credentialHandle != null)
						{
							credentialHandle.Dispose();
							credentialHandle = null;
						}
						obj2 = Asn1Collection.G<SecHandle, string, string>(state.protocols, state.isClient, checkCertificate, state.externalCredentials, credentialFlags, state.targetHost, state.credentialName, nulTerminatedString, null, 683, '\u02FC');
						credentialHandle = new SecureHandle((SecHandle)obj2);
						// Records the settings the handle was built with, so the MatchesState
						// check on a later Initialize can compare them.
						credentialHandle.SetState(state.protocols, state.isClient, checkCertificate, state.externalCredentials, credentialFlags, state.targetHost, state.credentialName, nulTerminatedString);
						listener.DispatchMessage(DescribeProtocols(state.protocols));
					}
					catch (NSSystemException ex)
					{
						throw new HttpOpsException(ex, 273, ExceptionHelper.L<Exception>(ex, 482, '\u01DE'));
					}
				}
				// The client sends the first token now. A server waits until Write delivers the
				// peer's first handshake bytes.
				if (state.isClient)
				{
					listener.DispatchMessage("Starting secure channel handshake.");
					StartHandshake();
				}
				decryptedLength = state.bufferLength;
			}
			catch (Exception ex2)
			{
				throw new HttpOpsException(ex2);
			}
		}

		/// <summary>
		/// While encrypting, only decrypted bytes count. During a handshake nothing is readable.
		/// Otherwise all buffered bytes are passed through as they are.
		/// </summary>
		public bool HasPendingData()
		{
			if (isProxyEnabled)
			{
				return decryptedLength > 0;
			}
			if (handshaking)
			{
				return false;
			}
			return state.bufferLength > 0;
		}

		/// <summary>
		/// The byte count is limited through ClampHelper.L, first by the room left after offset in
		/// the caller's buffer and then by the available count. That count is decryptedLength while
		/// encrypting and bufferLength otherwise.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			count = ClampHelper.L(buffer.Length - offset, count, 941, '\u03CF');
			count = ((!isProxyEnabled) ? ClampHelper.L(state.bufferLength, count, 226, '\u0080') : ClampHelper.L(decryptedLength, count, 826, '\u0358'));
			CertificateUtilities.o<Array, Array>(state.buffer, 0, buffer, offset, count, 722, '\u02DB');
			// Moves the unread remainder to the front so that buffer always starts with the next
			// unread byte.
			CertificateUtilities.o<Array, Array>(state.buffer, count, state.buffer, 0, state.bufferLength - count, 898, '\u038B');
			state.bufferLength -= count;
			if (isProxyEnabled)
			{
				decryptedLength -= count;
			}
			// After the peer's close has been seen and everything has been read, the close notify
			// is sent and the connection is told with xH(true).
			if (state.closeReceived && state.bufferLength == 0)
			{
				SendCloseNotify();
				state.connection.xH(true);
			}
			return count;
		}

		/// <summary>
		/// Entry point for raw bytes arriving from the network. The bytes are appended after
		/// bufferLength and processed while the lock is held.
		/// </summary>
		public void Write(byte[] data, int offset, int numBytes)
		{
			object syncRoot;
			VersionInfoEncoder.LockObject<object>(syncRoot = state.syncRoot, '\u00FE', 152);
			try
			{
				// Grows the buffer to exactly what is needed plus one. For example, 65,000
				// buffered bytes plus 1,000 new ones give a 66,001-byte array, with the old
				// contents carried over.
				if (numBytes > state.buffer.Length - state.bufferLength)
				{
					byte[] array2 = new byte[state.bufferLength + numBytes + 1];
					CertificateUtilities.o<Array, Array>(state.buffer, 0, array2, 0, state.buffer.Length, 525, '\u0204');
					state.buffer = array2;
				}
				CertificateUtilities.o<Array, Array>(data, offset, state.buffer, state.bufferLength, numBytes, 308, '\u013D');
				ProcessReceivedData(numBytes);
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Called after cbRead new bytes have been placed at bufferLength. A cbRead of 0 means the
		/// remote end is gone. Handshake processing and decryption then repeat until neither can
		/// make progress.
		/// </summary>
		private void ProcessReceivedData(int cbRead)
		{
			if (cbRead == 0)
			{
				if (handshaking)
				{
					string text = "Remote end disconnected during SSL handshake.";
					listener.DispatchMessage(text);
					handshaking = false;
				}
			}
			else
			{
				state.bufferLength += cbRead;
				if (handshaking)
				{
					listener.DispatchMessage("Receiving " + cbRead + " bytes of handshake data.");
				}
				// The loop runs only while there is handshake work or encrypted input. Plain
				// pass-through data skips it.
				bool more = isProxyEnabled || handshaking;
				while (more)
				{
					// A server-side renegotiation re-enters the handshake inside the loop, because
					// the client's new handshake records may already be buffered.
					if (state.renegotiatePending && !state.isClient)
					{
						handshaking = true;
						state.renegotiatePending = false;
					}
					if (handshaking)
					{
						more = ContinueHandshake();
					}
					else
					{
						more = isProxyEnabled && DecryptData();
					}
				}
			}
			// A client answers a pending renegotiation by sending a new first token. In both roles
			// the next bytes are then treated as handshake data.
			if (state.renegotiatePending)
			{
				if (state.isClient)
				{
					StartHandshake();
				}
				handshaking = true;
				state.renegotiatePending = false;
			}
			// Once not handshaking, the plaintext region (or every byte when not encrypting) is
			// offered to the connection. Only the count it returns is taken off the front of the
			// buffer, and the rest stays for later.
			if (!handshaking)
			{
				int num = ((!isProxyEnabled) ? state.bufferLength : decryptedLength);
				num = state.connection.L(state.buffer, 0, num);
				if (isProxyEnabled)
				{
					decryptedLength -= num;
				}
				state.bufferLength -= num;
				CertificateUtilities.o<Array, Array>(state.buffer, num, state.buffer, 0, state.bufferLength, 153, '\u0090');
			}
			if (state.closeReceived && state.bufferLength == 0)
			{
				state.connection.xH(true);
			}
		}

		/// <summary>
		/// Sends application data. Plain data goes through in one call, while encrypted data is
		/// split into chunks that each become one encrypted record.
		/// </summary>
		public void Send(byte[] pData, int offset, int length, int mode)
		{
			object syncRoot;
			VersionInfoEncoder.LockObject<object>(syncRoot = contextObject, '\u0318', 894);
			try
			{
				((ConfigurableBase)this).ThrowPendingErrors();
				if (handshaking)
				{
					// Data cannot be sent before the handshake completes, so the caller gets a
					// SocketException with code 10035 and must retry later.
					throw new SocketException(10035);
				}
				if (state.encrypting)
				{
					while (length > 0)
					{
						// Each chunk is limited through maxMessageSize so that it fits sendBuffer
						// between the header and trailer room.
						int num = ClampHelper.L(length, maxMessageSize, 259, '\u0161');
						CertificateUtilities.o<Array, Array>(pData, offset, sendBuffer, headerSize, num, 610, '\u026B');
						int num2 = 0;
						try
						{
							// The returned value is the size of the encrypted record in
							// sendBuffer, and that many bytes are sent.
							num2 = be.x<SecHandle>(sendBuffer, headerSize, state.trailerSize, num, state.context, 675, '\u02C1');
						}
						catch (NSSystemException ex)
						{
							throw new HttpOpsException(ex, 283, ExceptionHelper.L<Exception>(ex, 689, '\u028D'));
						}
						state.connection.L(sendBuffer, 0, num2, 1, num);
						// Mode 2 hands the connection a copy of the plaintext chunk.
						if (mode == 2)
						{
							byte[] copy = new byte[num];
							CertificateUtilities.o<Array, Array>(pData, offset, copy, 0, num, 947, '\u03BA');
							state.connection.Hz(copy);
						}
						else if (mode == 3)
						{
							state.connection.Hz(null);
						}
						length -= num;
						offset += num;
					}
				}
				else
				{
					state.connection.L(pData, offset, length, mode, length);
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Produces the client's first handshake token and sends it. The ALPN list is attached only
		/// when the platform supports it.
		/// </summary>
		private void StartHandshake()
		{
			int initializeSecurityContext;
			SecBuffer output = default(SecBuffer);
			uint pfContextAttr = 0u;
			ulong ptsExpiry = 0uL;
			uint flags = 49436u;
			object obj = BuildAlpnExtension();
			if (obj is byte[] && !supportsAlpn)
			{
				obj = null;
				if (listener != null)
				{
					listener.DispatchMessage("WARNING: The ALPN extension is not supported on this system. The ALPN extension is only supported on Windows 8.1/Windows Server 2012 or later.");
				}
			}
			if (obj == null)
			{
				initializeSecurityContext = Md5Sha1Hash.NegotiateSecurityContext<string, SecHandle>(credentialHandle.GetHandle(), state.serviceName, flags, ref pfContextAttr, ref ptsExpiry, ref state.context, null, 0u, ref output, 73, '\u000C');
			}
			else
			{
				initializeSecurityContext = Md5Sha1Hash.NegotiateSecurityContext<string, SecHandle>(credentialHandle.GetHandle(), state.serviceName, flags, ref pfContextAttr, ref ptsExpiry, ref state.context, obj as byte[], 18u, ref output, 862, '\u031B');
			}
			// A token is sent only when the status is 590610 and the output buffer has a size and
			// a pointer. Any other non-negative result returns without sending anything.
			bool flag = initializeSecurityContext == 590610L && output.cbBuffer != 0 && ElGamalBase.CompareHandles(StreamProxy.GetBufferPointer(output, 448, 491), IntPtr.Zero, '\u021E', 553);
			if (!flag)
			{
				if (initializeSecurityContext < 0)
				{
					handshaking = false;
					throw new HttpOpsException(276, ElGamalCipher.FormatMessage<object, string>("Error during handshake: {0}", HeaderReader.GY(initializeSecurityContext, 338, 333), 671, '\u0281'));
				}
				return;
			}
			try
			{
				if (listener != null)
				{
					// Logs the cipher suites parsed from the client's own outgoing token, which
					// holds the offered list.
					listener.DispatchMessage(DescribeCipherSuites(ByteStream.GetSecBufferBytes(output, 498, 477)));
					listener.DispatchMessage("Sending " + output.cbBuffer + " bytes of handshake data.");
				}
				SendToken(output);
				handshaking = true;
			}
			finally
			{
				// The output buffer is released even if sending fails.
				SSLSockFilter.FreeContextBuffer(output);
			}
		}

		/// <summary>
		/// Feeds the buffered bytes to the security context for one handshake step and sends any
		/// reply token. It returns true when ProcessReceivedData should call it again, either
		/// because unprocessed bytes remain or because a client certificate was requested.
		/// </summary>
		private bool ContinueHandshake()
		{
			SecBuffer[] buffers = new SecBuffer[2];
			SecBuffer output = default(SecBuffer);
			uint pfContextAttr = 0u;
			ulong ptsExpiry = 0uL;
			int initializeSecurityContext;
			uint flags = 49436u;
			bool isServer = !state.isClient;
			// Names the peer role used in the certificate error messages: a server checks the
			// client and a client checks the server.
			string text = (isServer ? "client" : "server");
			if (isServer && checkCertificate)
			{
				flags |= 2u;
			}
			initializeSecurityContext = SspiContext.InitializeSecurityContext<SecHandle>(state.buffer, buffers, flags, credentialHandle.GetHandle(), isServer, state.bufferLength, decryptedLength, ref output, ref state.context, ref pfContextAttr, ref ptsExpiry, 758, 652);
			// Inspection and reply sending also happen on a negative status when attribute bit
			// 0x4000 is set, so an error token produced by the context is still sent to the peer.
			if (initializeSecurityContext == 0 || initializeSecurityContext == 590610 || (initializeSecurityContext < 0 && (pfContextAttr & 0x4000) != 0))
			{
				if (isServer)
				{
					// GetHandshakeType reads the first handshake byte after the 5-byte record
					// header. A server logs the peer's offered suites when it sees type 1, and a
					// client parses the reply when it sees type 2.
					if (GetHandshakeType(state.buffer) == 1)
					{
						listener.DispatchMessage(DescribeCipherSuites(state.buffer));
						listener.DispatchMessage(DescribeVersion(ByteStream.GetSecBufferBytes(output, 388, 427)));
						listener.DispatchMessage(DescribeSelectedCipherSuite(ByteStream.GetSecBufferBytes(output, 515, 556)));
					}
				}
				else if (GetHandshakeType(state.buffer) == 2)
				{
					int recordSize = 0;
					if (ParseServerHello(state.buffer, ref recordSize))
					{
						listener.DispatchMessage(DescribeVersion(state.buffer));
						listener.DispatchMessage(DescribeSelectedCipherSuite(state.buffer));
						if (recordSize >= 16384)
						{
							listener.DispatchMessage("Error in response record: The server returned a record larger than the maximum supported size (16K).");
						}
					}
				}
				if (output.cbBuffer != 0 && ElGamalBase.CompareHandles(StreamProxy.GetBufferPointer(output, 959, 916), IntPtr.Zero, '\u00D8', 239))
				{
					try
					{
						listener.DispatchMessage("Sending " + output.cbBuffer + " bytes of handshake data.");
						SendToken(output);
					}
					finally
					{
						ElGamalCipher.FreeBuffer(output, 642, 694);
					}
				}
			}
			// This status is negative, so it has to be tested before the general error branch. It
			// means the buffered bytes are not yet enough, so the loop stops and waits for the
			// next Write.
			if (initializeSecurityContext == -2146893032)
			{
				return false;
			}
			if (initializeSecurityContext < 0)
			{
				string message = ElGamalCipher.FormatMessage<object, string>("Error during handshake: {0}", HeaderReader.GY(initializeSecurityContext, 338, 333), 671, '\u0281');
				handshaking = false;
				CompleteHandshake(new HttpOpsException(276, message));
				AbortConnection();
			}
			// Drops the consumed handshake bytes from the count. DelegateInvoker.J then adjusts
			// bufferLength using the returned buffers, so leftover bytes stay for the next step.
			state.bufferLength = decryptedLength;
			DelegateInvoker.J(state.buffer, buffers, ref state.bufferLength, 924, '\u038B');
			if (initializeSecurityContext == 0)
			{
				// Certificate verification runs on every client and on a server only when
				// checkCertificate is set.
				if (!isServer || checkCertificate)
				{
					IntPtr intPtr = IntPtr.Zero;
					string statusText = null;
					string subjectName = null;
					string certificateDetail = null;
					string chainText = null;
					try
					{
						int num2 = Qu.k<SecHandle>(state.context, ref intPtr, '>', 'A');
						if (num2 != 0)
						{
							string text2 = "Can't find " + text + " certificate. Error " + HashInitializer.D<string>(ref num2, "X8", '\u02FC', '\u02E2');
							listener.DispatchMessage(text2);
							ReportCertificateError(new HttpOpsException(280, text2));
						}
						else
						{
							// A server verifies with an empty host name and flag 1, and a client
							// verifies against serviceName with flag 2.
							num2 = VerifyCertificate(intPtr, isServer ? "" : state.serviceName, (uint)(isServer ? 1 : 2), ref statusText, ref subjectName, ref certificateDetail, ref chainText);
							if (num2 != 0)
							{
								string text3 = "Error verifying " + text + " certificate: " + HashInitializer.D<string>(ref num2, "X8", '\u0083', '\u009D');
								listener.DispatchMessage(text3);
								ReportCertificateError(new HttpOpsException(280, text3));
							}
						}
						// The verdict goes through a one-element array so that
						// listener.ProcessReceive can reverse it. The connection is rejected if
						// the listener leaves it false.
						bool[] accepted = new bool[1]
						{
							num2 == 0
						};
						listener.ProcessReceive(CertificateCodec.EncodeAsciiOrLatin1(chainText), subjectName, certificateDetail, statusText, accepted);
						if (!accepted[0])
						{
							listener.DispatchMessage(text + " certificate verification failed. Aborting connection...");
							SystemException ex = new SystemException(text + " certificate verification failed. Connection aborted.");
							CompleteHandshake(ex);
							return false;
						}
					}
					finally
					{
						// Releases the peer certificate context in the finally block, so it is
						// freed on every path, including rejection.
						if (ElGamalBase.CompareHandles(intPtr, IntPtr.Zero, '\u0098', 175))
						{
							CipherParameters.CountExtensions(intPtr, '\u0212', 597);
						}
					}
				}
				// Completion order matters: the flags switch ProcessReceivedData to decryption,
				// QueryStreamSizes sizes sendBuffer so Send can encrypt, and then completion is
				// reported.
				handshaking = false;
				isProxyEnabled = (state.encrypting = true);
				listener.DispatchMessage(GetConnectionInfo());
				QueryStreamSizes();
				CompleteHandshake(null);
			}
			else if (initializeSecurityContext == 590624)
			{
				listener.DispatchMessage("Client certificate requested from server.");
				return true;
			}
			// True when undecrypted bytes remain past the handshake boundary, so the caller's loop
			// runs again.
			return state.bufferLength > decryptedLength;
		}

		/// <summary>
		/// Returns the certificate as PEM text for the listener. A certificate with no DER encoding
		/// throws.
		/// </summary>
		private string GetCertificatePem(IntPtr CertContext)
		{
			byte[] array = PkcsRsaKey.GetDerEncoding(CertContext, 311, 358);
			if (array == null || array.Length == 0)
			{
				throw new Exception();
			}
			byte[] pem = CertificateCodec.ReadPemSection(CertificateCodec.CopyOrEmptyBytes(array), "CERTIFICATE");
			return CertificateCodec.DecodeAsciiOrLatin1(pem);
		}

		/// <summary>
		/// Decrypts one record starting at decryptedLength. It returns true while still decrypting
		/// and more undecrypted bytes remain. A status of -2146893032 returns false and waits for
		/// more input.
		/// </summary>
		private bool DecryptData()
		{
			SecBuffer[] buffers = new SecBuffer[4];
			int retCode = XteaDecryptor2.DecryptBuffer<SecHandle>(buffers, state.context, state.buffer, decryptedLength, state.bufferLength, 419, 481);
			if (retCode == -2146893032)
			{
				return false;
			}
			// On the 5.1 platform, a successful call whose type-1 buffer came back empty is
			// checked at decryptedLength. If that byte is 21 the status is changed to the close
			// status, so the next branch handles it.
			if (isWindowsXp && retCode == 0)
			{
				int num = 1;
				while (num < buffers.Length)
				{
					if (buffers[num].BufferType == 1 && buffers[num].cbBuffer == 0)
					{
						if (state.buffer[decryptedLength] == 21)
						{
							retCode = 590615;
						}
						break;
					}
					num++;
				}
			}
			// A close from the peer stops decryption and sends the answering close notify. Read
			// and ProcessReceivedData then end the connection once the buffer is drained.
			if (retCode == 590615)
			{
				state.closeReceived = true;
				isProxyEnabled = false;
				listener.DispatchMessage("Remote end signaled end of session.");
				if (state.encrypting)
				{
					SendCloseNotify();
				}
			}
			else if (retCode == 590625)
			{
				// A renegotiation request is only flagged here. ProcessReceivedData acts on it
				// once the current loop pass ends.
				if (!renegotiationFlag)
				{
					state.renegotiatePending = true;
				}
				else
				{
					listener.DispatchMessage("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
					SendAlert(serverSide: false, 100);
				}
			}
			else if (retCode != 0)
			{
				// The connection is torn down before the error is thrown unless renegotiationFlag
				// is set.
				if (!renegotiationFlag)
				{
					AbortConnection();
				}
				throw new HttpOpsException(284, "Error decrypting data: " + HeaderReader.GY(retCode, 1000, 1015));
			}
			// Moves decryptedLength and bufferLength to the positions reported by the returned
			// buffers, so new plaintext joins the readable region and any extra bytes stay queued.
			Hash128Algorithm.LocateBuffers(state.buffer, buffers, ref decryptedLength, ref state.bufferLength, 1017, 985);
			return isProxyEnabled && state.bufferLength > decryptedLength;
		}

		/// <summary>
		/// Builds the peer's chain and checks it against policy. The policy error code is returned
		/// (0 means OK), and the status text, subject, detail and PEM chain come back through the
		/// ref parameters. ThrowException always throws, so a failure to build or check the chain
		/// becomes an exception instead of a return value.
		/// </summary>
		private int VerifyCertificate(IntPtr pCertContext, string sHostName, uint dwCertFlags, ref string statusText, ref string subjectName, ref string certificateDetail, ref string chainText)
		{
			IntPtr intPtr = IntPtr.Zero;
			chainText = "";
			int num = 0;
			subjectName = HuffmanDecoder.GetSubjectName(pCertContext, 304, 331);
			certificateDetail = WordBlock.GetCertificateDetail(pCertContext, '\u03F9', '\u03F4');
			try
			{
				try
				{
					intPtr = HmacRipemd160.GetChainContext(pCertContext, state.chainFlags, '\u0260', '\u0209');
				}
				catch (NSSystemException ex)
				{
					num = 274;
					ThrowException(new HttpOpsException(ex));
					return num;
				}
				CERT_CHAIN_POLICY_STATUS pPolicyStatus = default(CERT_CHAIN_POLICY_STATUS);
				if (!NetworkChecks.VerifyCertificateChain<string>(sHostName, intPtr, dwCertFlags, chainPolicyFlags, ref pPolicyStatus, 680, 749))
				{
					num = 275;
					string text = "Cannot verify certificate chain: " + ContentInfoSet.FormatSystemError(994, 967);
					ThrowException(new HttpOpsException(275, text));
					return num;
				}
				num = (int)pPolicyStatus.dwError;
				// The status text starts as host plus the eight-digit hex code and then gets a
				// description. For example, code 0 is replaced with just "OK".
				statusText = sHostName + " [" + CertificateUtilities.ConvertToString<string>(ref pPolicyStatus.dwError, "X8", 582, 543) + "] ";
				switch (pPolicyStatus.dwError)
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
				// With includeCertChain set, each simple chain and each of its elements is
				// appended as PEM, separated by CRLF. Otherwise only the peer certificate is
				// reported.
				if (state.includeCertChain && ElGamalBase.CompareHandles(intPtr, IntPtr.Zero, '|', 75))
				{
					IntPtr chain = Http2Frame.GetCertificateChain(intPtr, '\u01FA', '\u01EC');
					int num3 = Qu.h(intPtr, '\u00BE', '\u00A5');
					int num2 = 0;
					while (num2 < num3)
					{
						IntPtr element = TransformBase.ReadChainElement(chain, '\u001F', 93);
						int num4 = NetworkHelpers2.GetChainElementCount(chain, 0, '?');
						int num5 = 0;
						while (num5 < num4 && CertMgrLib.GetCertContext(element) != IntPtr.Zero)
						{
							IntPtr intPtr2 = DesEncryptor2.ResolveCertContext(element, 683, '\u02F2');
							if (chainText.Length > 0)
							{
								chainText += "\r\n";
							}
							chainText += GetCertificatePem(intPtr2);
							element = CertMgrLib.GetNextChainElem(element);
							num5++;
						}
						chain = CertMgrLib.GetNextChain(chain);
						num2++;
					}
				}
				else
				{
					chainText = GetCertificatePem(pCertContext);
				}
			}
			finally
			{
				// The chain context is released even when verification threw.
				if (intPtr != IntPtr.Zero)
				{
					WinSSL.CertFreeCertificateChain(intPtr);
				}
			}
			return num;
		}

		/// <summary>
		/// Reads header, maximum message and trailer sizes from the finished context and sizes
		/// sendBuffer. For example, sizes 5, 16384 and 36 give a 16,425-byte buffer. A failed query
		/// throws.
		/// </summary>
		private void QueryStreamSizes()
		{
			SecPkgContext_StreamSizes pBuffer = default(SecPkgContext_StreamSizes);
			int num = DsaContext.a<SecHandle>(state.context, ref pBuffer, 672, 710);
			if (num != 0)
			{
				ThrowException(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + HashInitializer.D<string>(ref num, "x", '\u0128', '\u0136')));
				return;
			}
			headerSize = pBuffer.cbHeader;
			maxMessageSize = pBuffer.cbMaximumMessage;
			state.trailerSize = pBuffer.cbTrailer;
			try
			{
				sendBuffer = new byte[headerSize + maxMessageSize + state.trailerSize];
			}
			catch (SystemException ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Passes a certificate error to the connection and, when the listener is a
		/// ConfigurableBase, raises OnError with its code. Other exception types are wrapped first,
		/// so both receive an HttpOpsException.
		/// </summary>
		private void ReportCertificateError(Exception e)
		{
			Exception error;
			if (e is HttpOpsException)
			{
				error = (HttpOpsException)e;
			}
			else
			{
				error = new HttpOpsException(e);
			}
			if (state.connection != null)
			{
				state.connection.xa(error as HttpOpsException);
			}
			if (listener == null)
			{
				return;
			}
			ConfigurableBase target = listener as ConfigurableBase;
			if (target != null)
			{
				target.OnError(((HttpOpsException)error).ReadErrorCode(), ExceptionHelper.L<Exception>(e, 656, '\u02AC'));
			}
		}

		/// <summary>
		/// Sends a token with mode 1. It does nothing when there is no connection yet.
		/// </summary>
		private void SendToken(SecBuffer buf)
		{
			byte[] b = ByteStream.GetSecBufferBytes(buf, 917, 954);
			if (state.connection != null)
			{
				state.connection.L(b, 0, b.Length, 1, b.Length);
			}
		}

		/// <summary>
		/// Clearing the field after deletion means a second call does nothing.
		/// </summary>
		private void DeleteContext()
		{
			if (state.context != null)
			{
				WinSSL.DeleteSecurityContext(state.context);
				state.context = null;
			}
		}

		/// <summary>
		/// Produces and sends a close notify once. encrypting is cleared after the attempt, so
		/// later calls from Read, DecryptData or Shutdown return at the top.
		/// </summary>
		private void SendCloseNotify()
		{
			if (!state.encrypting)
			{
				return;
			}
			SecBuffer pOutput = default(SecBuffer);
			uint pfContextAttr = 0u;
			ulong ptsExpiry = 0uL;
			// The context is first switched to shutdown, and the next negotiate call produces the
			// close token.
			if (ContentInfoSet.ApplyTokenControl(ref pOutput, ref state.context, '\u030E', 853) >= 0)
			{
				uint flags = 49436u;
				if (Md5Sha1Hash.NegotiateSecurityContext<string, SecHandle>(credentialHandle.GetHandle(), state.serviceName, flags, ref pfContextAttr, ref ptsExpiry, ref state.context, null, 0u, ref pOutput, 305, '\u0174') >= 0 && ElGamalBase.CompareHandles(StreamProxy.GetBufferPointer(pOutput, 378, 337), IntPtr.Zero, '\u009B', 172) && pOutput.cbBuffer != 0)
				{
					try
					{
						SendToken(pOutput);
					}
					finally
					{
						ElGamalCipher.FreeBuffer(pOutput, 469, 481);
					}
				}
				state.encrypting = false;
			}
		}

		/// <summary>
		/// Errors from sending the close notify are recorded, not thrown, so shutdown can always go
		/// on.
		/// </summary>
		public void Shutdown()
		{
			try
			{
				SendCloseNotify();
			}
			catch (Exception e)
			{
				((ConfigurableBase)this).RecordException(e);
			}
		}

		/// <summary>
		/// Sends the close notify and asks a ProxyConnection listener to reconnect.
		/// </summary>
		private void AbortConnection()
		{
			Shutdown();
			if (listener == null)
			{
				return;
			}
			ProxyConnection connection = listener as ProxyConnection;
			if (connection != null)
			{
				connection.Reconnect();
			}
		}

		/// <summary>
		/// Builds a TLS alert from the current context and sends it. DecryptData uses code 100 to
		/// refuse renegotiation. A negative build result throws.
		/// </summary>
		private void SendAlert(bool serverSide, int alertMessage)
		{
			SecBuffer pOutput = default(SecBuffer);
			uint flags = 49436u;
			int num2 = ParameterKeyDecoder.BuildSecureAlert<SecHandle, SecHandle>(ref pOutput, credentialHandle.GetHandle(), state.context, flags, !state.isClient, serverSide, (uint)alertMessage, '\u02F6', '\u02EF');
			if (num2 < 0)
			{
				throw new HttpOpsException(ElGamalCipher.FormatMessage<object, string>("Error during build alert message: {0}", HeaderReader.GY(num2, 783, 784), 101, '{'));
			}
			if (ElGamalBase.CompareHandles(StreamProxy.GetBufferPointer(pOutput, 353, 330), IntPtr.Zero, '\u01B4', 387) && pOutput.cbBuffer != 0)
			{
				try
				{
					SendToken(pOutput);
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(pOutput);
				}
			}
		}

		/// <summary>
		/// Formats the negotiated protocol, cipher, hash and key exchange for the log. Each
		/// protocol is matched by either of its two bits, and unknown values are printed in hex.
		/// </summary>
		private string GetConnectionInfo()
		{
			SecPkgContext_ConnectionInfo pBuffer = default(SecPkgContext_ConnectionInfo);
			if (KeyBase.QueryConnectionInfo<SecHandle>(state.context, ref pBuffer, 105, 117) != 0)
			{
				return "Connection info not available.";
			}
			string text = "Negotiated SSL parameters:";
			uint num = 0u;
			text = text + " Protocol: ";
			switch (pBuffer.dwProtocol)
			{
				case 1u:
				case 2u:
					text = text + "PCT1";
					break;
				case 4u:
				case 8u:
					text = text + "SSL2";
					break;
				case 16u:
				case 32u:
					text = text + "SSL3";
					break;
				case 64u:
				case 128u:
					text = text + "TLS1";
					break;
				case 256u:
				case 512u:
					text = text + "TLS1.1";
					break;
				case 1024u:
				case 2048u:
					text = text + "TLS1.2";
					break;
				default:
					text = text + CertificateUtilities.ConvertToString<string>(ref pBuffer.dwProtocol, "X8", 396, 469);
					break;
			}
			text = text + " Cipher: ";
			switch (pBuffer.aiCipher)
			{
				case 26114:
					text = text + "RC2";
					break;
				case 26115:
					text = text + "Triple DES";
					break;
				case 26625:
					text = text + "RC4";
					break;
				case 26113:
				case 26124:
					text = text + "DES";
					break;
				case 26122:
					text = text + "Skipjack";
					break;
				case 26126:
				case 26127:
				case 26128:
				case 26129:
					text = text + "AES";
					break;
				default:
					text = text + ChainedStage.ConvertToString<string>(ref pBuffer.aiCipher, "X4", '\u027D', 513);
					break;
			}
			text = text + " Cipher strength: " + pBuffer.dwCipherStrength;
			text += " Hash: ";
			switch (pBuffer.aiHash)
			{
				case 32771:
					text += "MD5";
					num = 128u;
					break;
				case 32772:
					text += "SHA";
					num = 160u;
					break;
				case 32780:
					text += "SHA256";
					num = 256u;
					break;
				case 32781:
					text += "SHA384";
					num = 384u;
					break;
				case 32782:
					text += "SHA512";
					num = 512u;
					break;
				default:
					text += ChainedStage.ConvertToString<string>(ref pBuffer.aiHash, "X4", '\u0135', 329);
					break;
			}
			// When the context reports a hash strength of 0, the table value chosen above is used.
			// For example, hash 32780 with strength 0 prints "SHA256 Hash strength: 256".
			text = text + " Hash strength: " + ((pBuffer.dwHashStrength != 0) ? pBuffer.dwHashStrength : num);
			text += " Key exchange: ";
			switch (pBuffer.aiExch)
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
					text += pBuffer.aiExch.ToString("X4");
					break;
			}
			text = text + " Key exchange strength: " + pBuffer.dwExchStrength;
			return text;
		}

		/// <summary>
		/// Always throws the given exception, which turns status checks into exceptions.
		/// </summary>
		private void ThrowException(Exception e)
		{
			throw e;
		}

		/// <summary>
		/// Reports the handshake outcome. A null argument means success, and an error is recorded
		/// first. A ProxyConnection listener receives the result, and the connection is then
		/// notified through xs().
		/// </summary>
		private void CompleteHandshake(Exception e)
		{
			HttpOpsException ex = null;
			if (e != null)
			{
				if (e is HttpOpsException)
				{
					ex = (HttpOpsException)e;
				}
				else
				{
					ex = new HttpOpsException(e);
				}
				((ConfigurableBase)this).RecordException(ex);
			}
			if (listener != null)
			{
				ProxyConnection connection = listener as ProxyConnection;
				if (connection != null)
				{
					connection.OnSslHandshakeResult(ex);
				}
			}
			if (state.connection != null)
			{
				state.connection.xs();
			}
		}

		/// <summary>
		/// Builds the ALPN blob from the comma-separated list. Names longer than 255 bytes are left
		/// out. For "h2,http/1.1" the list is 12 bytes (1+2+1+8), so the result is Int32 18, Int32
		/// 2, Int16 12 and then the list: 22 bytes.
		/// </summary>
		private byte[] BuildAlpnExtension()
		{
			if (CertificateCodec.IsNullOrEmpty(state.alpnProtocols))
			{
				return null;
			}
			FastPacketBuffer result = new FastPacketBuffer();
			string[] array = CertificateCodec.SplitStringSimple(state.alpnProtocols, ",") as string[];
			if (array.Length == 0)
			{
				return null;
			}
			FastPacketBuffer list = new FastPacketBuffer();
			for (int num = 0; num < array.Length; num++)
			{
				if (FileReadStream.GetStringLength<string>(array[num], 953, '\u03A8') <= 255)
				{
					list.WriteByte((byte)(FileReadStream.GetStringLength<string>(array[num], 822, '\u0327') & 0xFF));
					list.WriteBytes(CertificateCodec.EncodeAsciiOrLatin1(array[num]));
				}
			}
			byte[] array2 = list.ToArray();
			result.WriteInt32(array2.Length + 4 + 2);
			result.WriteInt32(2);
			result.WriteInt16(array2.Length);
			result.WriteBytes(array2);
			return result.ToArray();
		}

		/// <summary>
		/// Walks a ServerHello record to reach its extensions and appends each protocol named in
		/// extension 16 to selectedProtocols. It returns false when the record is cut short or
		/// parsing throws.
		/// </summary>
		private bool ParseServerHello(byte[] pData, ref int recordSize)
		{
			try
			{
				PacketBuffer message = new PacketBuffer();
				message.SetData(pData);
				message.ReadByte();
				message.ReadInt16();
				recordSize = message.ReadInt16();
				// The record must fit the buffer, so a 5-byte header plus recordSize bytes is
				// needed. For example, recordSize 80 requires at least 85 bytes.
				if (recordSize + 5 > pData.Length)
				{
					return false;
				}
				if (recordSize >= 16384)
				{
					listener.DispatchMessage("Error in response record: The server returned a record larger than the maximum supported size (16K).");
				}
				// Skips handshake type, 24-bit length, version, 32-byte random, session id, cipher
				// suite and compression to reach the extension block length.
				message.ReadByte();
				message.ReadInt24();
				message.ReadInt16();
				message.ReadBytesChecked(32);
				message.ReadBytesChecked(message.ReadByte());
				message.ReadInt16();
				message.ReadByte();
				int num2 = message.ReadInt16();
				while (num2 > 0)
				{
					int num3 = message.ReadInt16();
					int num4 = message.ReadInt16();
					if (num3 == 16)
					{
						int num5 = message.ReadInt16();
						while (num5 > 0)
						{
							int num6 = message.ReadByte();
							if (FileReadStream.GetStringLength<string>(state.selectedProtocols, 788, '\u0305') > 0)
							{
								state.selectedProtocols += ",";
							}
							state.selectedProtocols += CertificateCodec.DecodeAsciiOrLatin1(message.ReadBytesChecked(num6));
							// Each protocol entry is one length byte plus the name. For example,
							// "h2" takes 3 bytes of the list.
							num5 -= num6 + 1;
						}
					}
					else
					{
						message.ReadBytesChecked(num4);
					}
					// Each extension costs a 4-byte type and length header plus its body, and the
					// loop ends when the declared block is used up.
					num2 -= 4 + num4;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the byte after the 5-byte record header, or -1 if the data is too short to
		/// parse.
		/// </summary>
		private int GetHandshakeType(byte[] pData)
		{
			try
			{
				PacketBuffer message = new PacketBuffer();
				message.SetData(pData);
				message.ReadByte();
				message.ReadInt16();
				message.ReadInt16();
				return message.ReadByte();
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Lists the cipher suites from a hello that carries a suite list. If parsing fails the
		/// text is cleared, so an empty string is logged.
		/// </summary>
		private string DescribeCipherSuites(byte[] pData)
		{
			TextBuilder2 builder = new TextBuilder2();
			try
			{
				PacketBuffer packet = new PacketBuffer();
				packet.SetData(pData);
				packet.ReadByte();
				packet.ReadInt16();
				packet.ReadInt16();
				packet.ReadByte();
				packet.ReadInt24();
				packet.ReadInt16();
				packet.ReadBytesChecked(32);
				packet.ReadBytesChecked(packet.ReadByte());
				// Each suite is two bytes, so a list length of 6 gives 3 suites.
				int num = packet.ReadInt16() / 2;
				builder.Append("Cipher Suites:\r\n    ");
				for (int num2 = 0; num2 < num; num2++)
				{
					int i = packet.ReadInt16() & 0xFFFF;
					if (num2 > 0)
					{
						builder.Append(";\r\n    ");
					}
					builder.Append(CipherSuite.LookupName(i));
				}
			}
			catch
			{
				builder.TruncateTo(0);
			}
			return builder.ToText();
		}

		/// <summary>
		/// Reads the single suite that follows the session id in a ServerHello. Failure yields an
		/// empty string.
		/// </summary>
		private string DescribeSelectedCipherSuite(byte[] pData)
		{
			TextBuilder2 result = new TextBuilder2();
			try
			{
				PacketBuffer packet = new PacketBuffer();
				packet.SetData(pData);
				packet.ReadByte();
				packet.ReadInt16();
				packet.ReadInt16();
				packet.ReadByte();
				packet.ReadInt24();
				packet.ReadInt16();
				packet.ReadBytesChecked(32);
				packet.ReadBytesChecked(packet.ReadByte());
				int i = packet.ReadInt16() & 0xFFFF;
				result.Append("Selected Cipher Suite: ");
				result.Append(CipherSuite.LookupName(i));
			}
			catch
			{
				result.TruncateTo(0);
			}
			return result.ToText();
		}

		/// <summary>
		/// Reads the record-layer version after the content-type byte. For example, 771 (0x0303)
		/// prints TLS1.2, and unlisted values print their decimal number.
		/// </summary>
		private string DescribeVersion(byte[] pData)
		{
			TextBuilder2 builder = new TextBuilder2();
			try
			{
				PacketBuffer packet = new PacketBuffer();
				packet.SetData(pData);
				packet.ReadByte();
				int num = packet.ReadInt16();
				builder.Append("Selected TLS Version: ");
				switch (num)
				{
					case 769:
						builder.Append("TLS1.0");
						break;
					case 770:
						builder.Append("TLS1.1");
						break;
					case 771:
						builder.Append("TLS1.2");
						break;
					case 768:
						builder.Append("SSL3.0");
						break;
					default:
						builder.Append("Unknown (" + num + ")");
						break;
				}
			}
			catch
			{
				builder.TruncateTo(0);
			}
			return builder.ToText();
		}

		/// <summary>
		/// Lists the versions enabled in the protocol mask, checking two bits per version. For
		/// example, 0xA00 has bits in both 0xC00 and 0x300 and gives "Enabling TLS versions: TLS1.2
		/// TLS1.1 ".
		/// </summary>
		private string DescribeProtocols(int protocols)
		{
			string text = "Enabling TLS versions: ";
			if ((protocols & 0xC00) != 0)
			{
				text += "TLS1.2 ";
			}
			if ((protocols & 0x300) != 0)
			{
				text += "TLS1.1 ";
			}
			if ((protocols & 0xC0) != 0)
			{
				text += "TLS1.0 ";
			}
			if ((protocols & 0x30) != 0)
			{
				text += "SSL3.0 ";
			}
			if ((protocols & 0xC) != 0)
			{
				text += "SSL2.0 ";
			}
			if ((protocols & 0xC0000000L) != 0)
			{
				text += "UNI ";
			}
			if ((protocols & 3) != 0)
			{
				text += "PCT1";
			}
			return text;
		}
	}
}
