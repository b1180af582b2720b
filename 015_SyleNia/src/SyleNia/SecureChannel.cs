/*
 * Runs an SSPI-based TLS channel over a session: it builds a credentials handle, drives the
 * handshake token exchange, verifies the peer certificate, then encrypts outgoing data and
 * decrypts incoming data. Bytes from the network pass through EnqueueReceived into a 64 KiB
 * receiveBuffer, where ProcessReceived either feeds them to ContinueHandshake or DecryptReceived.
 * It then hands readable bytes to the session's ReadBuffered. Outgoing data goes through
 * SendEncrypted, which encrypts in chunks sized by ReadStreamSizes once the handshake has
 * finished. Connect must be called first, since it allocates the receive buffer and resets the
 * flags the other methods test.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
	/// <summary>
	/// ErrorCode serves as the count of bytes held in receiveBuffer. While channel.IsInitialized is
	/// true, the first channel.Step of those bytes are readable plaintext.
	/// </summary>
	internal sealed class SecureChannel : RecordingSession, IStreamProcessor
	{
		static SecureChannel()
		{
			// The OS check sets isWindowsXp only for version 5.1. It and closeNotifyCheck turn on
			// the extra end-of-session byte test in DecryptReceived.
			AsnResolverElement.RegisterResolver();
			isWindowsXp = false;
			closeNotifyCheck = false;
			Version version = Environment.OSVersion.Version;
			isWindowsXp = version.Major == 5 && version.Minor == 1;
		}

		/// <summary>
		/// Frees the security context when the object is collected.
		/// </summary>
		~SecureChannel()
		{
			// Any exception is swallowed, because one escaping a finalizer would end the process.
			try
			{
				this.DeleteContext();
			}
			catch
			{
			}
		}

		public void SetTarget(string target)
		{
			// The target is kept in base.LastError, which Connect passes on when it builds the
			// credentials handle.
			base.LastError = target;
		}

		public void SetHostName(string hostName)
		{
			this.hostName = hostName;
		}

		public void SetVerifyPeer(bool verify)
		{
			// The same flag asks for a client certificate on the server side (ContinueHandshake)
			// and for a credentials setting in Connect.
			this.channel.IsAuthenticated = verify;
		}

		public void SetCertificate(X509Certificate3 certificate)
		{
			this.channel.Credentials = certificate;
		}

		public object GetContextHandle()
		{
			return this.channel.Handle;
		}

		/// <summary>
		/// The handle must be a SecHandle, or the cast throws InvalidCastException. Together with
		/// SetReuseSession this lets Connect skip building a new handle.
		/// </summary>
		public void SetContextHandle(object handle)
		{
			this.channel.Handle = (SecHandle)handle;
		}

		public void SetProtocols(int protocols)
		{
			this.protocols = protocols;
		}

		public void SetEventSink(CacheManager sink)
		{
		}

		public void SetLogger(IArchiveWriter logger)
		{
			this.logger = logger;
		}

		public void SetReuseSession(bool reuse)
		{
			this.reuseSession = reuse;
		}

		/// <summary>
		/// Resets per-connection state, makes or reuses the credentials handle, and starts the
		/// handshake at once when acting as client. A server waits for the first bytes in
		/// ProcessReceived.
		/// </summary>
		public void Connect(ITransformWriter session)
		{
			this.channel.Session = session;
			this.receiveBuffer = new byte[65536];
			this.remoteClosed = false;
			this.IsAborted = false;
			this.channel.IsInitialized = false;
			// IsCompleted true marks the handshake as in progress. ProcessReceived routes data to
			// ContinueHandshake and SendEncrypted refuses to send while it is set.
			this.channel.IsCompleted = true;
			try
			{
				// A new handle is built unless reuse was asked for and a handle already exists.
				bool flag = this.reuseSession && this.channel.Handle != null;
				if (!flag)
				{
					try
					{
						this.channel.Handle = (SecHandle)IntParser.G<SecHandle, string, string>(this.protocols, this.isClient, this.channel.IsAuthenticated, this.credentialFlag, this.AbortCode, base.LastError, this.credentialName, (this.channel.Credentials == null) ? IntPtr.Zero : this.channel.Credentials.GetNativeHandle(), this.channel.Handle, 466, 399);
					}
					catch (NSSystemException ex)
					{
						throw new SslChainException(ex, 273, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'ͻ', 840));
					}
				}
				flag = this.isClient;
				if (flag)
				{
					this.logger.SetHeaderLines("Starting secure channel handshake.");
					this.StartHandshake();
				}
				// Step is set to the bytes currently counted as buffered.
				this.channel.Step = this.ErrorCode;
			}
			catch (Exception ex3)
			{
				// Every failure, including the SslChainException from the inner catch, is wrapped
				// once more in a new SslChainException.
				throw new SslChainException(ex3);
			}
		}

		public bool HasBufferedData()
		{
			// After the handshake, only decrypted bytes (Step) count. Otherwise raw bytes count
			// only while no handshake is running.
			return this.channel.IsInitialized ? (this.channel.Step > 0) : (!this.channel.IsCompleted && this.ErrorCode > 0);
		}

		/// <summary>
		/// Copies at most Step bytes (after the handshake) or all buffered bytes (before it), then
		/// shifts the rest to the buffer's front. Example: ErrorCode 100, Step 40, count 64 gives
		/// 40 copied, 60 bytes shifted, ErrorCode 60, Step 0.
		/// </summary>
		public int ReadDecrypted(byte[] buffer, int offset, int count)
		{
			count = Math.Min(buffer.Length - offset, count);
			if (this.channel.IsInitialized)
			{
				count = Math.Min(this.channel.Step, count);
			}
			else
			{
				count = Math.Min(this.ErrorCode, count);
			}
			Array.Copy(this.receiveBuffer, 0, buffer, offset, count);
			Array.Copy(this.receiveBuffer, count, this.receiveBuffer, 0, this.ErrorCode - count);
			this.ErrorCode -= count;
			if (this.channel.IsInitialized)
			{
				this.channel.Step -= count;
			}
			// Once the peer has ended the session and the buffer is drained, our own
			// end-of-session token is sent and the session is told the handler closed.
			if (this.remoteClosed && this.ErrorCode == 0)
			{
				this.SendCloseNotify();
				this.channel.Session.OnHandlerClosed(true);
			}
			return count;
		}

		/// <summary>
		/// The caller must keep ErrorCode plus count within the 65536-byte buffer, or Array.Copy
		/// throws. The lock keeps appends and processing from interleaving.
		/// </summary>
		public void EnqueueReceived(byte[] buffer, int offset, int count)
		{
			object obj = this.receiveLock;
			Monitor.Enter(obj);
			try
			{
				Array.Copy(buffer, offset, this.receiveBuffer, this.ErrorCode, count);
				this.ProcessReceived(count);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		/// <summary>
		/// Zero bytes means the peer disconnected. A running handshake is then marked as stopped.
		/// </summary>
		private void ProcessReceived(int count)
		{
			if (count == 0)
			{
				if (this.channel.IsCompleted)
				{
					this.logger.SetHeaderLines("Remote end disconnected during SSL handshake.");
					this.channel.IsCompleted = false;
				}
			}
			else
			{
				this.ErrorCode += count;
				if (this.channel.IsCompleted)
				{
					this.logger.SetHeaderLines("Receiving " + count + " bytes of handshake data.");
				}
				// The loop keeps calling the handshake or decrypt step while it reports more bytes
				// to work on. Once neither mode is active, it does not run.
				bool more = this.channel.IsInitialized || this.channel.IsCompleted;
				while (more)
				{
					if (this.channel.IsCompleted)
					{
						more = this.ContinueHandshake();
					}
					else
					{
						more = this.channel.IsInitialized && this.DecryptReceived();
					}
				}
			}
			// IsEncrypted, set by DecryptReceived, makes a client start a new handshake, and
			// either side marks the handshake as running again.
			if (this.channel.IsEncrypted)
			{
				if (this.isClient)
				{
					this.StartHandshake();
				}
				this.channel.IsCompleted = true;
				this.channel.IsEncrypted = false;
			}
			if (!this.channel.IsCompleted)
			{
				// The session's ReadBuffered returns how many bytes it took. Those are removed
				// from the counts and the rest moved to the front.
				int num = this.channel.IsInitialized ? this.channel.Step : this.ErrorCode;
				num = this.channel.Session.ReadBuffered(this.receiveBuffer, 0, num);
				if (this.channel.IsInitialized)
				{
					this.channel.Step -= num;
				}
				this.ErrorCode -= num;
				Array.Copy(this.receiveBuffer, num, this.receiveBuffer, 0, this.ErrorCode);
			}
			if (this.remoteClosed && this.ErrorCode == 0)
			{
				this.channel.Session.OnHandlerClosed(true);
			}
		}

		/// <summary>
		/// Before the handshake is done (IsAborted false), data passes to the session unchanged.
		/// After it, data is encrypted in chunks no larger than the maximum message size from
		/// ReadStreamSizes. Example: 40000 bytes with a 16384 maximum gives chunks of 16384, 16384
		/// and 7232.
		/// </summary>
		public void SendEncrypted(byte[] buffer, int offset, int count, int mode)
		{
			object obj = this.sendLock;
			Monitor.Enter(obj);
			try
			{
				((SessionBase)this).RethrowPending();
				// Sending while a handshake runs throws SocketException with code 10035, after any
				// pending error has been rethrown.
				if (this.channel.IsCompleted)
				{
					throw new SocketException(10035);
				}
				if (this.IsAborted)
				{
					while (count > 0)
					{
						int chunk = Math.Min(count, this.channel.Offset);
						// Plaintext goes after headerSize bytes, so the header, message and
						// trailer all fit in the sendBuffer sized by ReadStreamSizes.
						Array.Copy(buffer, offset, this.sendBuffer, this.headerSize, chunk);
						int length;
						try
						{
							length = ExtractOptions.H<SecHandle>(this.sendBuffer, this.headerSize, this.channel.Length, chunk, this.securityContext, 336, 375);
						}
						catch (NSSystemException ex)
						{
							throw new SslChainException(ex, 283, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'ϰ', 963));
						}
						this.channel.Session.SendBufferedEx(this.sendBuffer, 0, length, 1, chunk);
						// After each encrypted chunk, mode 2 also queues a copy of that chunk's
						// plaintext and mode 3 queues null.
						if (mode == 2)
						{
							byte[] copy = new byte[chunk];
							Array.Copy(buffer, offset, copy, 0, chunk);
							this.channel.Session.SendBuffered(copy);
						}
						else if (mode == 3)
						{
							this.channel.Session.SendBuffered(null);
						}
						count -= chunk;
						offset += chunk;
					}
				}
				else
				{
					this.channel.Session.SendBufferedEx(buffer, offset, count, mode, count);
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		/// <summary>
		/// Makes the first client token with no input. It sends it and marks the handshake running
		/// only for status 590610 with a non-empty token; a negative status stops the handshake and
		/// throws.
		/// </summary>
		private void StartHandshake()
		{
			SecBuffer token;
			token = default(SecBuffer);
			uint contextAttributes = 0U;
			ulong expiry = 0UL;
			uint flags = 49436U;
			int status = HuffmanNode.InitSecurityContext<SecHandle, string>(this.channel.Handle, this.hostName, flags, ref contextAttributes, ref expiry, ref this.securityContext, null, 0U, ref token, 246, 190);
			if (status == 590610 && token.cbBuffer != 0 && PrefixedName.GetSecBufferPointer(token, 'ȅ', 631) != IntPtr.Zero)
			{
				try
				{
					if (this.logger != null)
					{
						this.logger.SetHeaderLines("Sending " + token.cbBuffer + " bytes of handshake data.");
					}
					this.SendToken(token);
					this.channel.IsCompleted = true;
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(token);
				}
			}
			else if (status < 0)
			{
				this.channel.IsCompleted = false;
				throw new SslChainException(276, string.Format("Error during handshake: {0}", FileStreamWrapper.g(status, 371, 'Ţ')));
			}
		}

		/// <summary>
		/// Feeds buffered bytes to the negotiate call and sends any reply token. On status 0 it
		/// checks the peer certificate and switches the channel into data mode. It returns true
		/// when the caller should loop again.
		/// </summary>
		private bool ContinueHandshake()
		{
			SecBuffer[] buffers = new SecBuffer[2];
			SecBuffer token;
			token = default(SecBuffer);
			uint contextAttributes = 0U;
			ulong expiry = 0UL;
			int status = 0;
			uint flags = 49436U;
			bool isServer = !this.isClient;
			string peer = isServer ? "client" : "server";
			// A server that was asked to verify peers adds bit 2 to the request flags.
			if (isServer && this.channel.IsAuthenticated)
			{
				flags |= 2U;
			}
			status = Pkcs12KeyStore.NegotiateSecurityContext<SecHandle>(this.receiveBuffer, buffers, flags, this.channel.Handle, isServer, this.ErrorCode, this.channel.Step, ref token, ref this.securityContext, ref contextAttributes, ref expiry, 'ʞ', 'ʱ');
			// A reply token is also sent for a failing status when bit 16384 of the context
			// attributes is set.
			if (status == 0 || status == 590610 || (status < 0 && (contextAttributes & 16384U) != 0U))
			{
				if (token.cbBuffer != 0 && PrefixedName.GetSecBufferPointer(token, 'Ǧ', 404) != IntPtr.Zero)
				{
					try
					{
						this.logger.SetHeaderLines("Sending " + token.cbBuffer + " bytes of handshake data.");
						this.SendToken(token);
					}
					finally
					{
						RsaKeyBase.ReleaseSecBuffer(token, 'Α', 'Ϝ');
					}
				}
			}
			bool result;
			// Status -2146893032 returns false and leaves the buffer as it is, so processing waits
			// for more bytes.
			if (status == -2146893032)
			{
				result = false;
			}
			else
			{
				if (status < 0)
				{
					string message = string.Format("Error during handshake: {0}", FileStreamWrapper.g(status, 371, 'Ţ'));
					this.channel.IsCompleted = false;
					this.NotifyHandshakeDone(new SslChainException(276, message));
					this.CloseConnection();
				}
				// The buffered count is reset to Step and then adjusted by SaveExtraData from the
				// buffers, so only what that call leaves counts as buffered.
				this.ErrorCode = this.channel.Step;
				ProxyCredential.SaveExtraData(this.receiveBuffer, buffers, ref this.ErrorCode, 'Ǹ', 'Ǔ');
				if (status == 0)
				{
					// A client always checks the server certificate. A server checks only when
					// peer verification is on.
					if (!isServer || this.channel.IsAuthenticated)
					{
						IntPtr certContext = IntPtr.Zero;
						string statusText = null;
						string subject = null;
						string issuer = null;
						try
						{
							int code = AsnElementBase.QueryAttributes<SecHandle>(this.securityContext, ref certContext, 409, 430);
							if (code != 0)
							{
								string message = "Can't find " + peer + " certificate. Error " + code.ToString("X8");
								this.logger.SetHeaderLines(message);
								this.ReportError(new SslChainException(280, message));
							}
							else
							{
								code = this.VerifyCertificateChain(certContext, isServer ? "" : this.hostName, (uint)(isServer ? 1 : 2), ref statusText, ref subject, ref issuer);
								if (code != 0)
								{
									string message = "Error verifying " + peer + " certificate: " + code.ToString("X8");
									this.logger.SetHeaderLines(message);
									this.ReportError(new SslChainException(280, message));
								}
							}
							// A one-element array lets the logger's TryValidate change the accept
							// decision, which is read back below.
							bool[] accepted = new bool[]
							{
								code == 0
							};
							byte[] certificate = BufferedWriter.GetCertificateDer(certContext, 'ƣ', 408);
							if (certificate == null || certificate.Length == 0)
							{
								throw new Exception();
							}
							certificate = ByteArrayHelper.f(ByteArrayHelper.I(certificate), "CERTIFICATE");
							this.logger.TryValidate(certificate, subject, issuer, statusText, accepted);
							if (!accepted[0])
							{
								this.logger.SetHeaderLines(peer + " certificate verification failed. Aborting connection...");
								SystemException failure = new SystemException(peer + " certificate verification failed. Connection aborted.");
								this.NotifyHandshakeDone(failure);
								return false;
							}
						}
						finally
						{
							if (certContext != IntPtr.Zero)
							{
								// Whenever a certificate context was obtained, it is passed to
								// GetChainLength here, even on early return.
								ExtendedHashtable.GetChainLength(certContext, '̱', 799);
							}
						}
					}
					// Success clears the running-handshake flag, turns on encryption for sends and
					// decryption for receives, then sizes the send buffer.
					this.channel.IsCompleted = false;
					this.IsAborted = true;
					this.channel.IsInitialized = true;
					this.logger.SetHeaderLines(this.DescribeConnection());
					this.ReadStreamSizes();
					this.NotifyHandshakeDone(null);
				}
				if (status == 590624)
				{
					this.logger.SetHeaderLines("Client certificate requested from server.");
					result = true;
				}
				else
				{
					// True when bytes beyond Step remain, so the loop in ProcessReceived tries
					// again.
					result = (this.ErrorCode > this.channel.Step);
				}
			}
			return result;
		}

		/// <summary>
		/// Decrypts in place and updates Step and ErrorCode through IZipEntry.N. It returns true
		/// while decrypting continues and undecrypted bytes remain.
		/// </summary>
		private bool DecryptReceived()
		{
			SecBuffer[] buffers = new SecBuffer[4];
			int status = AltPacketBuffer.DecryptPayload<SecHandle>(buffers, this.securityContext, this.receiveBuffer, this.channel.Step, this.ErrorCode, 725, '˱');
			bool result;
			if (status == -2146893032)
			{
				result = false;
			}
			else
			{
				// With either static flag set, a status-0 result with an empty data buffer and
				// byte 21 at Step is treated as status 590615.
				if ((isWindowsXp || closeNotifyCheck) && status == 0)
				{
					for (int i = 1; i < buffers.Length; i++)
					{
						if (buffers[i].BufferType == 1U && buffers[i].cbBuffer == 0)
						{
							if (this.receiveBuffer[this.channel.Step] == 21)
							{
								status = 590615;
							}
							break;
						}
					}
				}
				// Status 590615 ends data mode and records the remote close; ReadDecrypted and
				// ProcessReceived then finish the shutdown once the buffer empties.
				if (status == 590615)
				{
					this.remoteClosed = true;
					this.channel.IsInitialized = false;
					this.logger.SetHeaderLines("Remote end signaled end of session.");
				}
				else if (status == 590625)
				{
					this.channel.IsEncrypted = true;
				}
				else if (status != 0)
				{
					throw new SslChainException(284, "Error decrypting data: " + FileStreamWrapper.g(status, 229, 'ô'));
				}
				IZipEntry.N(this.receiveBuffer, buffers, ref this.channel.Step, ref this.ErrorCode, 'Ħ', 380);
				result = (this.channel.IsInitialized && this.ErrorCode > this.channel.Step);
			}
			return result;
		}

		/// <summary>
		/// Returns 0 on success or the chain policy error code, and fills subject, issuer and a
		/// status text. Example: an unlisted code gives "host [XXXXXXXX] (unknown status code)",
		/// while code 0 gives just "OK".
		/// </summary>
		private int VerifyCertificateChain(IntPtr certContext, string serverName, uint authType, ref string statusText, ref string subject, ref string issuer)
		{
			IntPtr chain = IntPtr.Zero;
			int result = 0;
			subject = HmacSha256.GetCertSubject(certContext, 818, 787);
			issuer = TimestampValue.ResolveCertField(certContext, 387, 'ǳ');
			try
			{
				try
				{
					chain = EncryptedKeyReader.GetCertificateChain(certContext, this.chainFlags, 925, 923);
				}
				catch (NSSystemException ex)
				{
					result = 274;
					this.Raise(new SslChainException(ex));
					return result;
				}
				CERT_CHAIN_POLICY_STATUS policyStatus;
				policyStatus = default(CERT_CHAIN_POLICY_STATUS);
				// The server side passes an empty name and authType 1, the client passes hostName
				// and 2.
				bool flag = SslChainException.VerifyChain<string>(serverName, chain, authType, this.channel.State, ref policyStatus, 'ɱ', 563);
				if (!flag)
				{
					result = 275;
					this.Raise(new SslChainException(275, "Cannot verify certificate chain: " + CacheManager.GetLastErrorText(604, 537)));
					return result;
				}
				result = (int)policyStatus.dwError;
				statusText = serverName + " [" + policyStatus.dwError.ToString("X8") + "] ";
				switch (policyStatus.dwError)
				{
				case 0U:
					statusText = "OK";
					break;
				case 2148081680U:
					statusText = statusText + "The certificate or signature has been revoked.";
					break;
				case 2148081683U:
					statusText = statusText + "Since the revocation server was offline, the called function was not able to complete the revocation check.";
					break;
				case 2148098052U:
					statusText = statusText + "The signature of the certificate cannot be verified.";
					break;
				case 2148098073U:
					statusText = statusText + "The certificate's basic constraints are invalid or missing.";
					break;
				case 2148204801U:
					statusText = statusText + "A required certificate is not within its validity period.";
					break;
				case 2148204802U:
					statusText = statusText + "The validity periods of the certification chain do not nest correctly.";
					break;
				case 2148204803U:
					statusText = statusText + "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
					break;
				case 2148204806U:
					statusText = statusText + "A certificate is being used for a non permitted purpose.";
					break;
				case 2148204809U:
					statusText = statusText + "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
					break;
				case 2148204810U:
					statusText = statusText + "A chain of certificates was not correctly created.";
					break;
				case 2148204812U:
					statusText = statusText + "A certificate in the chain has been explicitly revoked by its issuer.";
					break;
				case 2148204813U:
					statusText = statusText + "The root certificate is a testing certificate and policy settings disallow test certificates.";
					break;
				case 2148204814U:
					statusText = statusText + "The revocation process could not continue. The certificates could not be checked.";
					break;
				case 2148204815U:
					statusText = statusText + "The certificate's CN name does not match the passed value.";
					break;
				case 2148204816U:
					statusText = statusText + "The certificate is not valid for the requested usage.";
					break;
				default:
					statusText = statusText + "(unknown status code)";
					break;
				}
			}
			finally
			{
				if (chain != IntPtr.Zero)
				{
					// The chain is freed on every path once it was built.
					WinSSL.CertFreeCertificateChain(chain);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads header, maximum message and trailer sizes and allocates sendBuffer to hold all
		/// three. Example: 5, 16384 and 36 give 16425 bytes.
		/// </summary>
		private void ReadStreamSizes()
		{
			SecPkgContext_StreamSizes sizes;
			sizes = default(SecPkgContext_StreamSizes);
			int status = WideKeyCipher.QueryStreamSizes<SecHandle>(this.securityContext, ref sizes, '¡', 171);
			if (status != 0)
			{
				this.Raise(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + status.ToString("x")));
			}
			else
			{
				this.headerSize = sizes.cbHeader;
				this.channel.Offset = sizes.cbMaximumMessage;
				this.channel.Length = sizes.cbTrailer;
				try
				{
					this.sendBuffer = new byte[this.headerSize + this.channel.Offset + this.channel.Length];
				}
				catch (SystemException ex)
				{
					this.Raise(ex);
				}
			}
		}

		/// <summary>
		/// Wraps non-SslChainException errors, reports them to the session, and sends a status code
		/// and message when the logger is a SocketSession.
		/// </summary>
		private void ReportError(Exception exception)
		{
			SslChainException error;
			if (exception is SslChainException)
			{
				error = (exception as SslChainException);
			}
			else
			{
				error = new SslChainException(exception);
			}
			if (!(this.channel.Session == null))
			{
				this.channel.Session.OnSendError(error);
			}
			if (!(this.logger == null))
			{
				SocketSession session = this.logger as SocketSession;
				if (!(session == null))
				{
					session.OnStatus(error.GetCode(), ExceptionCodec.GetExceptionMessage<Exception>(exception, 'ų', 320));
				}
			}
		}

		/// <summary>
		/// Copies the token bytes and sends them with mode 1, doing nothing if no session is set.
		/// </summary>
		private void SendToken(SecBuffer token)
		{
			byte[] data = NetworkHelper.GetSecBufferBytes(token, 400, 499);
			if (!(this.channel.Session == null))
			{
				this.channel.Session.SendBufferedEx(data, 0, data.Length, 1, data.Length);
			}
		}

		/// <summary>
		/// Clears the field after deleting, so a second call does nothing.
		/// </summary>
		private void DeleteContext()
		{
			if (!(this.securityContext == null))
			{
				WinSSL.DeleteSecurityContext(this.securityContext);
				this.securityContext = null;
			}
		}

		/// <summary>
		/// Runs only after a completed handshake. It applies a token to the context, makes a final
		/// token with the same flags as the handshake, and sends it if non-empty. IsAborted is
		/// cleared only when applying the token succeeds.
		/// </summary>
		private void SendCloseNotify()
		{
			if (this.IsAborted)
			{
				SecBuffer token;
				token = default(SecBuffer);
				uint contextAttributes = 0U;
				ulong expiry = 0UL;
				if (TreeDeserializer.ApplySecurityToken(ref token, ref this.securityContext, 137, 220) >= 0)
				{
					uint flags = 49436U;
					int status = HuffmanNode.InitSecurityContext<SecHandle, string>(this.channel.Handle, this.hostName, flags, ref contextAttributes, ref expiry, ref this.securityContext, null, 0U, ref token, 122, 50);
					if (status >= 0)
					{
						if (PrefixedName.GetSecBufferPointer(token, '1', 67) != IntPtr.Zero && token.cbBuffer != 0)
						{
							try
							{
								this.SendToken(token);
							}
							finally
							{
								SSLSockFilter.FreeContextBuffer(token);
							}
						}
					}
					this.IsAborted = false;
				}
			}
		}

		/// <summary>
		/// Sends the end-of-session token, recording any exception instead of throwing it.
		/// </summary>
		public void TryContinueHandshake()
		{
			try
			{
				this.SendCloseNotify();
			}
			catch (Exception ex)
			{
				this.RecordException(ex);
			}
		}

		/// <summary>
		/// Sends the end-of-session token, then disconnects when the logger is a SocketControl.
		/// </summary>
		private void CloseConnection()
		{
			this.TryContinueHandshake();
			if (this.logger != null)
			{
				SocketControl control = this.logger as SocketControl;
				if (control != null)
				{
					control.Disconnect();
				}
			}
		}

		/// <summary>
		/// Builds a log line of the negotiated parameters. Each listed pair of protocol values maps
		/// to one name, and unknown values appear in hex.
		/// </summary>
		private string DescribeConnection()
		{
			SecPkgContext_ConnectionInfo info;
			info = default(SecPkgContext_ConnectionInfo);
			string result;
			if (DecodedKeyReader.QueryConnectionInfo<SecHandle>(this.securityContext, ref info, 408, 'ǳ') != 0L)
			{
				result = "Connection info not available.";
			}
			else
			{
				string text = "Negotiated SSL parameters:";
				text += " Protocol: ";
				switch (info.dwProtocol)
				{
				case 1U:
				case 2U:
					text += "PCT1";
					break;
				case 4U:
				case 8U:
					text += "SSL2";
					break;
				case 16U:
				case 32U:
					text += "SSL3";
					break;
				case 64U:
				case 128U:
					text += "TLS1";
					break;
				default:
					text += info.dwProtocol.ToString("X8");
					break;
				}
				text += " Cipher: ";
				switch (info.aiCipher)
				{
				case 26625U:
					text += "RC4";
					break;
				case 26115U:
					text += "Triple DES";
					break;
				case 26114U:
					text += "RC2";
					break;
				case 26113U:
				case 26124U:
					text += "DES";
					break;
				case 26122U:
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
				case 32771U:
					text += "MD5";
					break;
				case 32772U:
					text += "SHA";
					break;
				default:
					text += info.aiHash.ToString("X4");
					break;
				}
				text = text + " Hash strength: " + info.dwHashStrength.ToString("X8");
				text += " Key exchange: ";
				switch (info.aiExch)
				{
				case 9216U:
				case 41984U:
					text += "RSA";
					break;
				case 43524U:
					text += "KEA";
					break;
				case 43522U:
					text += "DH Ephemeral";
					break;
				default:
					text += info.aiExch.ToString("X4");
					break;
				}
				result = string.Concat(text, "Key exchange strength: ", info.dwExchStrength);
			}
			return result;
		}

		/// <summary>
		/// Throws the given exception unchanged, so a call to Raise always ends its caller by
		/// exception.
		/// </summary>
		private void Raise(Exception exception)
		{
			throw exception;
		}

		/// <summary>
		/// Converts any error to SslChainException, passes it (null on success) to OnSslComplete
		/// when the logger is a SocketControl, and then always calls the session's OnDisconnected.
		/// </summary>
		private void NotifyHandshakeDone(Exception error)
		{
			Exception ex = null;
			if (error != null)
			{
				if (error is SslChainException)
				{
					ex = (error as SslChainException);
				}
				else
				{
					ex = new SslChainException(error);
				}
			}
			if (!(this.logger == null))
			{
				SocketControl control = this.logger as SocketControl;
				if (control != null)
				{
					control.OnSslComplete((SslChainException)ex);
				}
			}
			if (!(this.channel.Session == null))
			{
				this.channel.Session.OnDisconnected();
			}
		}

		/// <summary>
		/// Set when the peer signals end of session. It triggers the close calls once the receive
		/// buffer is empty.
		/// </summary>
		private bool remoteClosed;

		private bool isClient;

		private bool reuseSession;

		private bool credentialFlag;

		private int protocols;

		/// <summary>
		/// Bytes reserved before the plaintext in sendBuffer, from the stream sizes.
		/// </summary>
		private int headerSize;

		private int chainFlags;

		private string hostName;

		private string credentialName;

		private byte[] receiveBuffer;

		private byte[] sendBuffer;

		/// <summary>
		/// Serializes SendEncrypted calls.
		/// </summary>
		private object sendLock;

		/// <summary>
		/// Serializes EnqueueReceived and the processing it runs.
		/// </summary>
		private object receiveLock;

		/// <summary>
		/// The negotiated context used for encrypt, decrypt and attribute queries. DeleteContext
		/// sets it to null.
		/// </summary>
		private SecHandle securityContext;

		private IArchiveWriter logger;

		private static bool isWindowsXp;

		private static bool closeNotifyCheck;

		/// <summary>
		/// Shared handshake and data state: Handle, Session, the mode flags, Step, and the maximum
		/// message (Offset) and trailer (Length) sizes.
		/// </summary>
		private SecurityConstants.SspiContext channel;
	}
}
