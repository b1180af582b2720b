/*
 * Runs an SSPI-based TLS layer over a stream: Connect prepares credentials and, on the client
 * side, sends the first handshake token. Incoming bytes enter through ReceiveData, collect in the
 * shared Scratch buffer and go either to ContinueHandshake or, once the handshake is done, to
 * DecryptReceived. Decrypted bytes are handed to the stream's ReadBlock or pulled with ReadData.
 * SendEncrypted splits outgoing data into records sized by ReadStreamSizes. Connection flags such
 * as IsWritable (handshake in progress), IsConnected and IsOpen (renegotiation pending) live in
 * m_state and steer every method.
 */
using System;
using System.Net.Sockets;
using System.Threading;

using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U {
#pragma warning disable
#pragma warning disable 1591
#pragma warning disable 1572
#pragma warning disable 1587
#pragma warning disable 1571
#pragma warning disable 1570

  /// <summary>
  /// Connect must run before ReceiveData or SendEncrypted, because it allocates Scratch and sets
  /// the handshake flags those methods branch on.
  /// </summary>
  internal sealed class SecureChannel : ChannelSession, IStreamChannel  {

		private bool m_bHandShakeDone;
		private bool m_bEOF;
		private bool m_fIsClient;
		private bool m_ServerCertBehavior;
		private bool m_fRetrieveChainCert;
		/// <summary>
		/// Count of decrypted bytes at the front of Scratch; after the handshake, only these may be
		/// handed out.
		/// </summary>
		private int m_nextReadCount;
		/// <summary>
		/// Total bytes held in Scratch: decrypted bytes first, then any ciphertext not yet
		/// processed.
		/// </summary>
		private int m_bufferedCount;
		/// <summary>
		/// Header length from ReadStreamSizes; SendEncrypted places plaintext at this offset in
		/// ReceiveBuffer.
		/// </summary>
		private int m_headerSize;
		private string m_Hostname;
		private string m_ServerName;
		private SecurityCredentials m_CredentialHandle;
		private Certificate m_credentials;
		private static bool s_isWindowsXP;
		private static bool s_checkCloseNotify;
		private CsvRecordParser.ConnectionState m_state;

		/// <summary>
		/// s_isWindowsXP is true only when the OS version is 5.1; DecryptReceived then adds its own
		/// end-of-session check.
		/// </summary>
		static SecureChannel()
		{
			s_isWindowsXP = false;
			s_checkCloseNotify = false;
			Version version = Environment.OSVersion.Version;
			s_isWindowsXP = version.Major == 5 && version.Minor == 1;
		}

		/// <summary>
		/// Releases the security context if the object is collected without a clean close; any
		/// error is swallowed so finalization cannot throw.
		/// </summary>
		~SecureChannel()
		{
			try {
				DeleteContext();
			}
			catch {
			}
		}
    
		public void SetServerName(String hostname) { this.m_Hostname = hostname; }
		/// <summary>
		/// RemotePath becomes the target name for InitalizeSecurityContext and the name checked in
		/// VerifyCertificate on the client side.
		/// </summary>
		public void SetTargetName(String targetName) { this.m_state.RemotePath = targetName; }
		/// <summary>
		/// IsPassive makes a server request and verify a client certificate in ContinueHandshake.
		/// </summary>
		public void SetRequireClientCertificate(Boolean require) { this.m_state.IsPassive = require; }
		public void SetContextProvider(Certificate certificate) { this.m_credentials = certificate; }
		public Object GetCredentials() { return m_CredentialHandle; }
		public void SetCredentials(Object credentials) { m_CredentialHandle = (SecurityCredentials)credentials; }
		public void SetProtocols(int protocols) { this.m_state.HostTimeout = protocols; }
		/// <summary>
		/// The sink argument is ignored.
		/// </summary>
		public void SetCallbackSink(CacheManager sink) { }
		public void SetLogger(ILineSink logger) { this.m_state.ProxySettings = logger; }
		public void SetUseCredentials(Boolean useCredentials) { this.m_state.IsEncrypted = useCredentials; }
		/// <summary>
		/// m_fRetrieveChainCert decides whether VerifyCertificate reports the whole chain as PEM or
		/// only the peer certificate.
		/// </summary>
		public void SetCheckRevocation(Boolean retrieveChain) { this.m_fRetrieveChainCert = retrieveChain; }
		/// <summary>
		/// IsSecure decides whether a renegotiation request from the peer is followed or refused
		/// with an alert in DecryptReceived.
		/// </summary>
		public void SetAllowRenegotiate(Boolean allow) { this.m_state.IsSecure = allow; }
		public Object GetSecurityContext() { return this.m_state.SecurityHandle; }

		/// <summary>
		/// Every failure, including credential errors already wrapped, leaves this method as an
		/// SftpException2.
		/// </summary>
		public void Connect (IStreamOps stream) {
			this.m_state.ArsSettings = stream;
			// A fresh 64 KiB buffer replaces any earlier one, so bytes left from a previous
			// session are not reused.
			Scratch = new byte[65536];
			m_bEOF = false;
			this.m_state.IsConnected = m_bHandShakeDone = false;
			// IsWritable marks the handshake as in progress; until it clears, SendEncrypted
			// refuses data and ProcessReceived routes input to ContinueHandshake.
			this.m_state.IsWritable = true;
			try {
				IntPtr certHandle = (m_credentials == null) ? IntPtr.Zero : m_credentials.GetNativeHandle();
				// Existing credentials are reused only when SetUseCredentials(true) was called; if
				// the call on them returns false, they are disposed and cleared so the next block
				// acquires new ones.
				if (this.m_state.IsEncrypted && m_CredentialHandle != null) {
					if (!m_CredentialHandle.w(this.m_state.HostTimeout, m_fIsClient, this.m_state.IsPassive, m_ServerCertBehavior, this.m_state.HostPort, m_Hostname, m_ServerName, certHandle)) {
						m_CredentialHandle.Dispose();
						m_CredentialHandle = null;
					}
				}
				// Reached when reuse is off or failed; any leftover handle is disposed before
				// fresh credentials are acquired and wrapped.
				if (!this.m_state.IsEncrypted || m_CredentialHandle == null) {
					try {
						Object handle = null;
						if (m_CredentialHandle != null) {
							m_CredentialHandle.Dispose();
							m_CredentialHandle = null;
						}
						handle = CertLib.AcquireCredentials(this.m_state.HostTimeout, m_fIsClient, this.m_state.IsPassive, m_ServerCertBehavior, this.m_state.HostPort, m_Hostname, m_ServerName, certHandle, null);
						m_CredentialHandle = new SecurityCredentials((SecHandle)handle);
						m_CredentialHandle.M(this.m_state.HostTimeout, m_fIsClient, this.m_state.IsPassive, m_ServerCertBehavior, this.m_state.HostPort, m_Hostname, m_ServerName, certHandle);
					}
					catch (NSSystemException error) {
						throw new SftpException2(error, 273, CRas.S<Exception>(error, 332, 327));
					}
				}

				// Only a client starts the handshake; a server waits for the peer's first token,
				// which ProcessReceived passes to ContinueHandshake.
				if (m_fIsClient) {
					this.m_state.ProxySettings.SendLine("Starting secure channel handshake.");
					StartHandshake();
				}
				m_nextReadCount = m_bufferedCount;
			}
			catch (Exception error) {
				throw new SftpException2(error);
			}
		}

		/// <summary>
		/// After the handshake, only decrypted bytes count; during it, nothing is readable;
		/// otherwise, all buffered bytes count.
		/// </summary>
		public Boolean HasBufferedData() {
			if (m_bHandShakeDone) {
				return m_nextReadCount > 0;
			} else if (this.m_state.IsWritable) {
				return false;
			} else {
				return m_bufferedCount > 0;
			}
		}

		/// <summary>
		/// Scratch works as a queue: the requested bytes are copied out from its front, and the
		/// rest of the buffered bytes are shifted down to offset 0 for the next call.
		/// </summary>
		public int ReadData(byte[] buffer, int offset, int count) {
			count = MelmeTro.SftpconnectorOps.Util.GetMinimum(buffer.Length - offset, count, 68, '\u0004');
			int read;
			// After the handshake, reads are limited to the decrypted prefix so ciphertext behind
			// it is never returned.
			if (m_bHandShakeDone) {
				count = MelmeTro.SftpconnectorOps.Util.GetMinimum(m_nextReadCount, count, 576, 'Ȁ');
			} else {
				count = MelmeTro.SftpconnectorOps.Util.GetMinimum(m_bufferedCount, count, 465, 'Ƒ');
			}
			MdnMessage.S<Array, Array>(Scratch, 0, buffer, offset, count, 361, 369);
			MdnMessage.S<Array, Array>(Scratch, count, Scratch, 0, m_bufferedCount - count, 932, 956);
			// Both counters drop by the same amount, because the copied bytes came out of the
			// decrypted prefix, which is also part of the total.
			m_bufferedCount -= count;
			if (m_bHandShakeDone) {
				m_nextReadCount -= count;
			}
			// Once the peer has ended the session and Scratch is drained, the session is closed
			// and the stream is reactivated.
			if (m_bEOF && m_bufferedCount == 0) {
				EndSession();
				this.m_state.ArsSettings.SetActive(true);
			}
			read = count;
			return read;
		}

		/// <summary>
		/// Appends the new bytes at the end of the buffered data in Scratch under the State lock;
		/// the finally block releases the lock even when processing throws.
		/// </summary>
		public void ReceiveData(byte[] buffer, int offset, int count) {
			object lockObject;
			ArchiveSettings.EnterLock<object>(lockObject = State, 735, 680);
			try {
				MdnMessage.S<Array, Array>(buffer, offset, Scratch, m_bufferedCount, count, 393, 401);
				ProcessReceived(count);
			}
			finally {
				Monitor.Exit(lockObject);
			}
		}
    
		void ProcessReceived(int count) {
			// Zero bytes means the peer closed; if a handshake was in progress, the flag is
			// cleared so the code below hands buffered bytes to the stream.
			if (count == 0) {
				if (this.m_state.IsWritable) {
					this.m_state.ProxySettings.SendLine("Remote end disconnected during SSL handshake.");
					this.m_state.IsWritable = false;
				}

			} else {
				m_bufferedCount += count;
				if (this.m_state.IsWritable) {
					this.m_state.ProxySettings.SendLine("Receiving " + count + " bytes of handshake data.");
				}
     
				// The loop runs while the handshake or decryption step reports leftover
				// unprocessed bytes; it never starts if neither the handshake flag nor the
				// completed flag is set.
				bool more = m_bHandShakeDone || this.m_state.IsWritable;
				while (more) {
					// A pending renegotiation on the server side switches the loop back to
					// handshake processing at once.
					if (this.m_state.IsOpen && !m_fIsClient) {
						this.m_state.IsWritable = true;
						this.m_state.IsOpen = false;
					}
					if (this.m_state.IsWritable) {
						more = ContinueHandshake();
					} else {
						more = m_bHandShakeDone && DecryptReceived();
					}
				}
			}

			// A renegotiation still pending after the loop belongs to the client, which sends a
			// new first token before setting the handshake flag again.
			if (this.m_state.IsOpen) {
				if (m_fIsClient) {
					StartHandshake();
				}
				this.m_state.IsWritable = true;
				this.m_state.IsOpen = false;
			}

			// Outside the handshake, the readable bytes (the decrypted prefix after the handshake,
			// otherwise everything) are offered to the stream, and whatever it takes is removed
			// from the front of Scratch.
			if (!this.m_state.IsWritable) {
				int available = m_bHandShakeDone ? m_nextReadCount : m_bufferedCount;
				available = this.m_state.ArsSettings.ReadBlock(Scratch, 0, available);
				if (m_bHandShakeDone) {
					m_nextReadCount -= available;
				}
 
				m_bufferedCount -= available;
				MdnMessage.S<Array, Array>(Scratch, available, Scratch, 0, m_bufferedCount, 788, 780);
			}
			if (m_bEOF && m_bufferedCount == 0) {
				this.m_state.ArsSettings.SetActive(true);
			}
		}

        /// <summary>
        /// Sends are refused while the handshake flag is set; after the handshake, data is
        /// encrypted in records, and before it, bytes pass through unencrypted with the caller's
        /// mode.
        /// </summary>
        public void SendEncrypted(byte[] buffer, int offset, int count, int mode) {
            object lockObject;
            ArchiveSettings.EnterLock<object>(lockObject = this.m_state.UserState, 327, 304);
            try {
                ((SftpConnectionBase)this).ThrowPendingErrors();
                if (this.m_state.IsWritable) {
                    throw new SocketException(10035);
                }
                if (this.m_state.IsConnected) {
                    // Each chunk is at most DataPort bytes; for example, with DataPort 16384, a
                    // 40000-byte send goes out as 16384, 16384 and 7232 bytes.
                    while (count > 0) {
                        int chunk = MelmeTro.SftpconnectorOps.Util.GetMinimum(count, this.m_state.DataPort, 15, 'O');
                        // The plaintext is copied after the header space so Encrypt can fill in
                        // header and trailer around it in ReceiveBuffer.
                        MdnMessage.S<Array, Array>(buffer, offset, this.m_state.ReceiveBuffer, this.m_headerSize, chunk, 1000, 1008);
                        int encrypted = 0;
                        try {
                            encrypted = SSLSockFilter.Encrypt(this.m_state.ReceiveBuffer, this.m_headerSize, this.m_state.UploadLimit, chunk, this.m_state.SecurityHandle);
                        }
                        catch (NSSystemException error) {
                            throw new SftpException2(error, 283, CRas.S<Exception>(error, 416, 427));
                        }

                        this.m_state.ArsSettings.WriteBlock(this.m_state.ReceiveBuffer, 0, encrypted, 1, chunk);

                        // Mode 2 also passes a private copy of the plaintext chunk to WriteAll,
                        // and mode 3 calls WriteAll with null after each encrypted write.
                        if (mode == 2) {
                            byte[] chunkData = new byte[chunk];
                            MdnMessage.S<Array, Array>(buffer, offset, chunkData, 0, chunk, 695, 687);
                            this.m_state.ArsSettings.WriteAll(chunkData);
                        }
                        else if (mode == 3) {
                            this.m_state.ArsSettings.WriteAll(null);
                        }
                        count -= chunk;
                        offset += chunk;
                    }
                }
                else {
                    this.m_state.ArsSettings.WriteBlock(buffer, offset, count, mode, count);
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Creates the first client token; the token is sent and the handshake flag set only for
        /// that status with a non-empty buffer, and the context buffer is freed even if sending
        /// fails.
        /// </summary>
        void StartHandshake() {
			SecBuffer output = new SecBuffer();
			uint flags, attributes = 0;
			ulong expiry = 0;
			flags = 49436;
			int status = SSLSockFilter.InitalizeSecurityContext(m_CredentialHandle.C(), this.m_state.RemotePath, flags, ref attributes, ref expiry, ref this.m_state.SecurityHandle, ref output);
			if (status == 590610 && output.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(output) != IntPtr.Zero) {
				try {
					if (this.m_state.ProxySettings != null) {
						this.m_state.ProxySettings.SendLine("Sending " + output.cbBuffer + " bytes of handshake data.");
					}
					SendToken(output);
					this.m_state.IsWritable = true;
				}
				finally {
					SSLSockFilter.FreeContextBuffer(output);
				}
			}
			else if (status < 0) {
				this.m_state.IsWritable = false;
				throw new SftpException2(276, "Error during handshake: " + NSSystem.FormatMessage(status));
			}
		}

		/// <summary>
		/// Feeds Scratch to the security context; the return value tells ProcessReceived whether to
		/// loop again.
		/// </summary>
		bool ContinueHandshake() {
			SecBuffer[] buffers = new SecBuffer[2];
			SecBuffer output = new SecBuffer();
			uint flags, attributes = 0;
			ulong expiry = 0;
			int status = 0;
			flags = 49436;
			bool isServer = !m_fIsClient;
			string side = isServer ? "client" : "server";
			// When SetRequireClientCertificate(true) was set on a server, an extra flag is added
			// to the context call.
			if (isServer && this.m_state.IsPassive) {
				flags |= 0x00002;
			}
    
			status = SSLSockFilter.GetSecurityContext(Scratch, buffers, flags, m_CredentialHandle.C(), isServer, m_bufferedCount, m_nextReadCount, ref output, ref this.m_state.SecurityHandle, ref attributes, ref expiry);
			// An output token is sent on success, on the continue status, and on a negative status
			// whose returned attributes have that bit set, so the peer can still receive the
			// reply.
			if (status == 0 || status == 590610 || (status < 0 && (attributes & 16384) != 0)) {
				if (output.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(output) != IntPtr.Zero) {
					try {
						this.m_state.ProxySettings.SendLine("Sending " + output.cbBuffer + " bytes of handshake data.");
						SendToken(output);
					}
					finally {
						SSLSockFilter.FreeContextBuffer(output);
					}
				}
			}
    
			// This status returns false before the counters change, so the partial bytes stay in
			// Scratch until ReceiveData appends more.
			if (status == -2146893032) {
				return false;
			}
		  
			// Errors are reported through CompleteHandshake and the channel is aborted; the method
			// does not return here.
			if (status < 0) {
				string message = "Error during handshake: " + NSSystem.FormatMessage(status);
				this.m_state.IsWritable = false;
				CompleteHandshake(new SftpException2(276, message));
				Abort();
			}
  
			// Input consumed by the handshake is dropped from the count; SaveExtra gets the
			// buffers and the count by ref so any bytes left unconsumed are kept.
			m_bufferedCount = m_nextReadCount;
			SSLSockFilter.SaveExtra(Scratch, buffers, ref m_bufferedCount);
     
			if (status == 0) {
				// A client always checks the server certificate; a server checks the client
				// certificate only when one was required.
				if (!isServer || this.m_state.IsPassive) {
					IntPtr certContext = IntPtr.Zero;
					string statusText = null;
					string subject = null;
					string issuer = null;
					string chainText = null;
					try {
						string message;
						int result = SSLSockFilter.QueryContextAttributes(this.m_state.SecurityHandle, ref certContext);
						if (result != 0) {
							message = "Can't find " + side + " certificate. Error " + result.ToString("X8");
							this.m_state.ProxySettings.SendLine(message);
							RaiseCertificateError(new SftpException2(280, message));
						}
						else {
							// A server passes an empty name and authType 1; a client passes the
							// target name and authType 2, so the name is checked only against a
							// server certificate.
							result = VerifyCertificate(certContext, isServer ? "" : this.m_state.RemotePath, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer, ref chainText);
							if (result != 0) {
								message = "Error verifying " + side + " certificate: " + result.ToString("X8");
								this.m_state.ProxySettings.SendLine(message);
								RaiseCertificateError(new SftpException2(280, message));
							}
						}
						// The one-element array goes to SendBundle preset to the verification
						// result and is read back afterwards, so its value after that call decides
						// whether the connection proceeds.
						bool[] accepted = new bool[1];
						accepted[0] = result == 0;
						this.m_state.ProxySettings.SendBundle(PemCodec.EncodeAsciiOrLatin1(chainText), subject, issuer, statusText, accepted);
						if (!accepted[0]) {
							this.m_state.ProxySettings.SendLine(side + " certificate verification failed. Aborting connection...");
							SystemException failure = new SystemException(side + " certificate verification failed. Connection aborted.");
							CompleteHandshake(failure);
							return false;
						}
					}
					finally {
						if (certContext != IntPtr.Zero) {
							// The certificate context from QueryContextAttributes is freed on
							// every path, including rejection and exceptions.
							WinSSL.CertFreeCertificateContext(certContext);
						}
					}
				}
				// The flags switch to decrypt mode before the record sizes are read, so
				// SendEncrypted can use the buffer that ReadStreamSizes allocates.
				this.m_state.IsWritable = false;
				this.m_state.IsConnected = m_bHandShakeDone = true;
				this.m_state.ProxySettings.SendLine(GetConnectionInfo());
				ReadStreamSizes();
				CompleteHandshake(null);
			}

			// For this status, true is returned so the loop calls the handshake again.
			if (status == 590624) {
				this.m_state.ProxySettings.SendLine("Client certificate requested from server.");
				return true;
			}
			// True while ciphertext remains behind the decrypted prefix.
			return m_bufferedCount > m_nextReadCount;
		}

		/// <summary>
		/// Throws a plain Exception when the DER form is missing or empty, and otherwise wraps it
		/// as a CERTIFICATE PEM block in ASCII text.
		/// </summary>
		String ToPem(IntPtr certContext) {
			System.Array der = CertLib.GetDEREncoded(certContext);
			if (!(der is byte[]) || ((byte[])der).Length == 0) {
				throw new Exception();
			}
			byte[] pem = PemCodec.ExtractPem(PemCodec.CopyBytes((byte[])der), "CERTIFICATE");
			return PemCodec.BytesToAsciiText(pem);
		}

		/// <summary>
		/// Decrypts records found after the decrypted prefix in Scratch; LocateData updates both
		/// counters to match the new layout.
		/// </summary>
		Boolean DecryptReceived() {
			SecBuffer[] buffers = new SecBuffer[4];
			int status = SSLSockFilter.DecryptData(buffers, this.m_state.SecurityHandle, Scratch, m_nextReadCount, m_bufferedCount);
			// With this status, nothing is changed and false is returned, so the bytes wait for
			// more input.
			if (status == -2146893032) {
				return false;
			}

			// On a successful decrypt, an empty buffer of type 1 whose first byte at the prefix
			// end is 21 is handled as the end-of-session status.
			if (s_isWindowsXP || s_checkCloseNotify) {
				if (status == 0) {
					for (int index = 1; index < buffers.Length; index++) {
						if (buffers[index].BufferType == 1 && buffers[index].cbBuffer == 0) {
							if (Scratch[m_nextReadCount] == 21) {
								// server side initiated close notify
								status = 590615;
							}
							break;
						}
					}
				}
			}
    
			// Clearing m_bHandShakeDone stops the receive loop and lets ReadData return all
			// remaining buffered bytes before EOF closes the session.
			if (status == 590615) {
				m_bEOF = true;
				m_bHandShakeDone = false;
				this.m_state.ProxySettings.SendLine("Remote end signaled end of session.");
				if (this.m_state.IsConnected) {
					EndSession();
				}
			}
			else if (status == 590625) {
				if (this.m_state.IsSecure) {
					this.m_state.IsOpen = true;
				}
				else {
					this.m_state.ProxySettings.SendLine("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
					SendAlert(false, 100);
				}
			}
			else if (status != 0) {
				if (!this.m_state.IsSecure) {
					Abort();
				}
				string message = "Error decrypting data: " + NSSystem.FormatMessage(status);
				throw new SftpException2(284, message);
			}
			SSLSockFilter.LocateData(Scratch, buffers, ref m_nextReadCount, ref m_bufferedCount);
			return m_bHandShakeDone && m_bufferedCount > m_nextReadCount;
		}

		/// <summary>
		/// Returns 0 when the chain policy passes, otherwise the policy error code; statusText,
		/// subject, issuer and chainText are filled for the SendBundle report.
		/// </summary>
		int VerifyCertificate(IntPtr certContext, string name, uint authType, ref string statusText, ref string subject, ref string issuer, ref string chainText) {
			IntPtr chain = IntPtr.Zero;
			chainText = "";
			int result = 0;
			subject = CertLib.GetSubject(certContext);
			issuer = CertLib.GetIssuer(certContext);
			try {
				try {
					chain = CertMgrLib.GetChainContext(certContext, Cursor);
				}
				catch (NSSystemException error) {
					result = 274;
					Fail(new SftpException2(error));
					return result;
				}
				CERT_CHAIN_POLICY_STATUS policyStatus = new CERT_CHAIN_POLICY_STATUS();
				if (!SSLSockFilter.VerifyCertificateChainPolicy(name, chain, authType, this.m_state.MaxRetries, ref policyStatus)) {
					result = 275;
					string message = "Cannot verify certificate chain: " + NSSystem.FormatLastError();
					Fail(new SftpException2(275, message));
					return result;
				}
				result = (int)policyStatus.dwError;
				// For example, name "srv" with error 0x800B010F gives "srv [800B010F] The
				// certificate's CN name does not match the passed value."
				statusText = name + " [" + policyStatus.dwError.ToString("X8") + "] ";
  
				switch (policyStatus.dwError) {
					case 0:
						statusText = "OK";
						break;
					case 0x80096004:
						statusText += "The signature of the certificate cannot be verified.";
						break;
					case 0x80096019:
						statusText += "The certificate's basic constraints are invalid or missing.";
						break;
					case 0x80092010:
						statusText += "The certificate or signature has been revoked.";
						break;
					case 0x80092013:
						statusText += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
						break;
					case 0x800B0101:
						statusText += "A required certificate is not within its validity period.";
						break;
					case 0x800B0102:
						statusText += "The validity periods of the certification chain do not nest correctly.";
						break;
					case 0x800B0103:
						statusText += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
						break;
					case 0x800B0106:
						statusText += "A certificate is being used for a non permitted purpose.";
						break;
					case 0x800B0109:
						statusText += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
						break;
					case 0x800B010A:
						statusText += "A chain of certificates was not correctly created.";
						break;
					case 0x800B010C:
						statusText += "A certificate in the chain has been explicitly revoked by its issuer.";
						break;
					case 0x800B010D:
						statusText += "The root certificate is a testing certificate and policy settings disallow test certificates.";
						break;
					case 0x800B010E:
						statusText += "The revocation process could not continue. The certificates could not be checked.";
						break;
					case 0x800B010F:
						statusText += "The certificate's CN name does not match the passed value.";
						break;
					case 0x800B0110:
						statusText += "The certificate is not valid for the requested usage.";
						break;
					default:
						statusText += "(unknown status code)";
						break;
				}
  
				// Walks every element of every simple chain and joins their PEM blocks with CRLF;
				// the inner loop also stops at an element without a certificate context.
				if (m_fRetrieveChainCert && chain != IntPtr.Zero) {
					IntPtr simpleChain = CertMgrLib.GetChain(chain);
					int chainCount = CertMgrLib.GetChainCount(chain);
					for (int chainIndex = 0; chainIndex < chainCount; chainIndex++) {
						IntPtr element = CertMgrLib.GetChainElem(simpleChain);
						int elementCount = CertMgrLib.GetChainElemCount(simpleChain);
						for (int elementIndex = 0; elementIndex < elementCount && CertMgrLib.GetCertContext(element) != IntPtr.Zero; elementIndex++) {
							IntPtr elementContext = CertMgrLib.GetCertContext(element);
							if (chainText.Length > 0) {
								chainText += "\r\n";
							}
							chainText += ToPem(elementContext);
							element = CertMgrLib.GetNextChainElem(element);
						}
						simpleChain = CertMgrLib.GetNextChain(simpleChain);
					}
				}
				else {
					chainText = ToPem(certContext);
				}
			}
			finally {
				// The chain context is freed on every path, including the exceptions thrown by
				// Fail.
				if (chain != IntPtr.Zero) {
					WinSSL.CertFreeCertificateChain(chain);
				}
			}
			return result;
		}

		/// <summary>
		/// Record limits come from the context; ReceiveBuffer is sized header + message + trailer,
		/// for example 5 + 16384 + 36 = 16425 bytes.
		/// </summary>
		void ReadStreamSizes() {
			SecPkgContext_StreamSizes sizes = new SecPkgContext_StreamSizes();
			int status = SSLSockFilter.QueryContextAttributes(this.m_state.SecurityHandle, ref sizes);
			if (status != 0) {
				Fail(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + status.ToString("x")));
			}
			else {
				this.m_headerSize = sizes.cbHeader;
				this.m_state.DataPort = sizes.cbMaximumMessage;
				this.m_state.UploadLimit = sizes.cbTrailer;
				try {
					this.m_state.ReceiveBuffer = new byte[this.m_headerSize + this.m_state.DataPort + this.m_state.UploadLimit];
				}
				catch (SystemException error) {
					Fail(error);
				}
			}
		}

		/// <summary>
		/// The error goes to the stream's sink, and also to the connection's WriteValue when
		/// ProxySettings is an SftpConnectionBase; nothing is thrown here, so the caller decides
		/// whether to continue.
		/// </summary>
		void RaiseCertificateError(Exception exception) {
			SftpException2 error;
			if (exception is SftpException2) {
				error = (SftpException2)exception;
			}
			else {
				error = new SftpException2(exception);
			}
			if (this.m_state.ArsSettings != null) {
				this.m_state.ArsSettings.SetSink(error);
			}
			if (this.m_state.ProxySettings != null) {
				SftpConnectionBase connection = this.m_state.ProxySettings as SftpConnectionBase;
				if (connection != null) {
					connection.WriteValue(error.a(), CRas.S<Exception>(exception, 504, 499));
				}
			}
		}

		/// <summary>
		/// Tokens are written with mode 1 and skipped when no stream is attached.
		/// </summary>
		void SendToken(SecBuffer token) {
			Object data = SSLSockFilter.GetBuffer(token);
			if (this.m_state.ArsSettings != null) {
				this.m_state.ArsSettings.WriteBlock((byte[])data, 0, ((byte[])data).Length, 1, ((byte[])data).Length);
			}
		}

		void DeleteContext() {
			if (this.m_state.SecurityHandle != null) {
				WinSSL.DeleteSecurityContext(this.m_state.SecurityHandle);
				this.m_state.SecurityHandle = null;
			}
		}

		/// <summary>
		/// Does nothing unless connected; if ApplyControlToken fails, it returns early and
		/// IsConnected stays set.
		/// </summary>
		void EndSession() {
			if (this.m_state.IsConnected) {
				SecBuffer token = new SecBuffer();
				uint attributes = 0;
				ulong expiry = 0;
				if (SSLSockFilter.ApplyControlToken(ref token, ref this.m_state.SecurityHandle) < 0) {
					return;
				}
				uint flags = 49436;
				int status = SSLSockFilter.InitalizeSecurityContext(m_CredentialHandle.C(), this.m_state.RemotePath, flags, ref attributes, ref expiry, ref this.m_state.SecurityHandle, ref token);
				// A closing token is sent only for a non-negative status with a non-empty buffer;
				// in either case the connection is marked as closed.
				if (status >= 0) {
					if (SSLSockFilter.GetPVBuffer(token) != IntPtr.Zero && token.cbBuffer != 0) {
						try {
							SendToken(token);
						}
						finally {
							SSLSockFilter.FreeContextBuffer(token);
						}
					}
				}
				this.m_state.IsConnected = false;
			}
		}

        /// <summary>
        /// Errors from EndSession are stored with SetError instead of thrown, so Abort and other
        /// callers always finish.
        /// </summary>
        public void CloseSafely() {
            try {
                EndSession();
            }
            catch (Exception error) {
                SetError(error);
            }
        }

        /// <summary>
        /// After the close, a FirewallSocketClient listener is asked to reconnect; other listener
        /// types get only the close.
        /// </summary>
        void Abort() {
            CloseSafely();
            if (this.m_state.ProxySettings != null) {
                FirewallSocketClient client = this.m_state.ProxySettings as FirewallSocketClient;
                if (client != null) {
                    client.Reconnect();
                }
            }
		}

		/// <summary>
		/// The server flag is taken from !m_fIsClient; a negative status throws before anything is
		/// sent.
		/// </summary>
		void SendAlert(bool fatal, int alertCode) {
			SecBuffer alert = new SecBuffer();
			uint flags = 49436;
			int status = SSLSockFilter.BuildAlertMessage(ref alert, m_CredentialHandle.C(), this.m_state.SecurityHandle, flags, !m_fIsClient, fatal, (uint)alertCode);
			if (status < 0) {
				throw new SftpException2("Error during build alert message: " + NSSystem.FormatMessage(status));
			}
			if (SSLSockFilter.GetPVBuffer(alert) != IntPtr.Zero && alert.cbBuffer != 0) {
				try {
					SendToken(alert);
				}
				finally {
					SSLSockFilter.FreeContextBuffer(alert);
				}
			}
		}
		
		/// <summary>
		/// Builds one log line from the negotiated protocol, cipher, hash and key exchange; values
		/// not listed appear in hexadecimal.
		/// </summary>
		string GetConnectionInfo() {
			SecPkgContext_ConnectionInfo info = new SecPkgContext_ConnectionInfo();
			string text;
			if (SSLSockFilter.QueryContextAttributes(this.m_state.SecurityHandle, ref info) != 0) {
				text = "Connection info not available.";
			}
			else {
				text = "Negotiated SSL parameters:";
				text = text + " Protocol: ";
				switch (info.dwProtocol) {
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
					case 256:
					case 512:
						text = text + "TLS1.1";
						break;
					case 1024:
					case 2048:
						text = text + "TLS1.2";
						break;
					default:
						text = text + info.dwProtocol.ToString("X8");
						break;
				}
  
				text = text + " Cipher: ";
				switch (info.aiCipher) {
					case 26625:
						text = text + "RC4";
						break;
					case 26115:
						text = text + "Triple DES";
						break;
					case 26114:
						text = text + "RC2";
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
						text = text + info.aiCipher.ToString("X4");
						break;
				}
    
				text = text + " Cipher strength: " + info.dwCipherStrength;
				text = text + " Hash: ";
				switch (info.aiHash) {
					case 32771:
						text = text + "MD5";
						break;
					case 32772:
						text = text + "SHA";
						break;
					case 32780:
						text = text + "SHA256";
						break;
					case 32781:
						text = text + "SHA384";
						break;
					case 32782:
						text = text + "SHA512";
						break;
					default:
						text = text + info.aiHash.ToString("X4");
						break;
				}
   
				text = text + " Hash strength: " + info.dwHashStrength;
				text = text + " Key exchange: ";
				switch (info.aiExch) {
					case 9216:
					case 41984:
						text = text + "RSA";
						break;
					case 43522:
						text = text + "DH Ephemeral";
						break;
					case 44550:
						text = text + "ECDH Ephemeral RSA";
						break;
					case 43524:
						text = text + "KEA";
						break;
					default:
						text = text + info.aiExch.ToString("X4");
						break;
				}
  
				text = text + " Key exchange strength: " + info.dwExchStrength;
			}
			return text;
		}

		/// <summary>
		/// Always throws, so code after a call to Fail does not run.
		/// </summary>
		void Fail(Exception error) {
			throw error;
		}

		/// <summary>
		/// A null exception reports success; otherwise the error is stored with SetError, the
		/// FirewallSocketClient listener is notified, and the stream is started in both cases.
		/// </summary>
		void CompleteHandshake(Exception exception) {
			SftpException2 error = null;
			if (exception != null) {
				if (exception is SftpException2) {
					error = (SftpException2)exception;
				}
				else {
					error = new SftpException2(exception);
				}
				SetError(error);
			}

			if (this.m_state.ProxySettings != null) {
				FirewallSocketClient client = this.m_state.ProxySettings as FirewallSocketClient;
				if (client != null) {
					client.OnSslHandshakeDone(error);
				}
			}

			if (this.m_state.ArsSettings != null) {
				this.m_state.ArsSettings.Start();
			}
		}
	}
#pragma warning restore 1570
#pragma warning restore 1571
#pragma warning restore 1587
#pragma warning restore 1572
#pragma warning restore 1591
#pragma warning restore
}
