/*
 * Runs a TLS layer over an IBufferStream using Windows security-context and certificate-chain
 * calls. SetBufferStream gets or reuses a credential handle and, on the client side, sends the
 * first handshake token. Network bytes arrive through WriteChunk and are appended to the shared
 * receive buffer m_objParameters.F. PrivateReceiveBytes then passes them to HandleSSLHandshake
 * until the context is established, and to DecryptReceivedData after that; the plaintext goes to
 * the inner channel or is pulled by ReadChunk. Outgoing data is encrypted by WriteFramedChunk in
 * pieces sized by GetSSLLimits. All paths share m_iExtraSize, the count of bytes held in F, and
 * the phase flags bInHandshake, bConnected, bPendingShutdown and m_objParameters.j.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	internal sealed class SecureChannel : ExpectSession, IStreamHandler
	{
		/// <summary>
		/// Set once by the static constructor; together with isAlertWorkaroundEnabled it turns on
		/// the alert check in DecryptReceivedData.
		/// </summary>
		private static bool isWindowsXP = false;
		/// <summary>
		/// Read only in DecryptReceivedData, where it enables the same alert check as isWindowsXP
		/// on any OS version.
		/// </summary>
		private static bool isAlertWorkaroundEnabled = false;

		/// <summary>
		/// Only version 5.1 sets isWindowsXP, for example 5.1 gives true, while 5.2 or 6.1 give
		/// false.
		/// </summary>
		static SecureChannel()
		{
			Version os_version;
			os_version = Environment.OSVersion.Version;
			isWindowsXP = os_version.Major == 5 && os_version.Minor == 1;
		}

		/// <summary>
		/// Deletes the native security context if one is still held; exceptions are swallowed
		/// because an exception escaping a finalizer would terminate the process.
		/// </summary>
		~SecureChannel()
		{
			try
			{
				FreeSecurityContext();
			}
			catch
			{
			}
		}

		#region Private members
		private bool bConnected;
		private bool bPendingShutdown;
		private bool bInHandshake;
		private bool bIsClient;
		private bool bReuseCredentials;
		private bool bMutualAuth;
		private bool bIncludeCertChain;
		private bool bAllowRenegotiation;

		/// <summary>
		/// Protocol selection from SetLimit, passed unchanged to credential acquisition and to the
		/// reuse check.
		/// </summary>
		private int m_iProtocol;
		/// <summary>
		/// Number of valid bytes at the front of m_objParameters.F, covering both decrypted
		/// plaintext and not yet processed encrypted bytes.
		/// </summary>
		private int m_iExtraSize;
		/// <summary>
		/// Header and trailer sizes come from GetSSLLimits; WriteFramedChunk places plaintext at
		/// offset m_iHeaderSize so the encryption can fill both around it in place.
		/// </summary>
		private int m_iHeaderSize;
		private int m_iTrailerSize;
		/// <summary>
		/// Passed to chain building in VerifyCertificate; it is not assigned anywhere in this
		/// class.
		/// </summary>
		private int m_iChainFlags;

		private string m_strTargetServer;
		private string m_strHost;
		/// <summary>
		/// Allocated by GetSSLLimits once the handshake completes, sized header plus maximum
		/// message plus trailer.
		/// </summary>
		private byte[] m_internalbufWrite;

		/// <summary>
		/// Serialises WriteFramedChunk calls, while m_objReceiveLocker serialises WriteChunk, so
		/// sending and receiving use separate locks.
		/// </summary>
		private object m_objLocker;
		private object m_objReceiveLocker;
		private CredentialHandle m_hCredentials;
		private nsoftware.Sys.Internal.Public.SecHandle m_hContext;
		private IBufferStream m_objInternalChannel;
		private IStreamSink m_objLog;
		/// <summary>
		/// Shared connection state: F is the receive buffer, C the decrypted byte count at its
		/// front once connected, j marks encryption as active, U a pending renegotiation, K the
		/// largest plaintext piece.
		/// </summary>
		private EnvelopedWriter.ConnectionState m_objParameters;
		#endregion

		#region SecureSocket Creator
		public void SetName(string val)
		{
			m_objParameters.V = val;
		}

		public void SetLabel(string val)
		{
			m_strTargetServer = val;
		}

		/// <summary>
		/// Despite the name, this switches mutual authentication: a server then requests and
		/// verifies a client certificate.
		/// </summary>
		public void SetEnabled(bool val)
		{
			bMutualAuth = val;
		}

		public void SetHandler(Certificate val)
		{
			m_objParameters.X = val;
		}

		/// <summary>
		/// Exposes the credential handle so another channel can take it through SetTag and reuse it
		/// when bReuseCredentials is set.
		/// </summary>
		public object GetState()
		{
			return m_hCredentials;
		}

		public void SetTag(object val)
		{
			// Any object that is not a CredentialHandle makes this cast throw
			// InvalidCastException.
			m_hCredentials = ((CredentialHandle)val);
		}

		public void SetLimit(int val)
		{
			m_iProtocol = val;
		}

		public void SetFilter(ResponseCache val)
		{
		}

		public void SetSink(IStreamSink val)
		{
			m_objLog = val;
		}

		/// <summary>
		/// Enables reuse of a credential handle supplied earlier through SetTag.
		/// </summary>
		public void SetVerbose(bool val)
		{
			bReuseCredentials = val;
		}

		/// <summary>
		/// When set, VerifyCertificate reports the PEM of every certificate in the built chain
		/// rather than only the peer's.
		/// </summary>
		public void SetCompressed(bool val)
		{
			bIncludeCertChain = val;
		}

		/// <summary>
		/// Controls whether a peer renegotiation request restarts the handshake; when it is off,
		/// any other decrypt error also triggers FatalError.
		/// </summary>
		public void SetStrict(bool val)
		{
			bAllowRenegotiation = val;
		}

		public object GetContext()
		{
			return m_hContext;
		}

		/// <summary>
		/// Starts the session, so every setter must run first because credentials are acquired from
		/// their values. It gives F a fresh 64 KiB buffer and resets the phase flags with
		/// bInHandshake set.
		/// </summary>
		public void SetBufferStream(IBufferStream val)
		{
			m_objInternalChannel = val;

			//alloc internal buffers
			m_objParameters.F = new byte[65536];

			bPendingShutdown = false;
			m_objParameters.j = false;
			bConnected = false;
			bInHandshake = true;

			//establish a secure connection..
			try
			{
				IntPtr certHandle = m_objParameters.X == null ? IntPtr.Zero : m_objParameters.X.GetNativeHandle();

				// When K returns false for the current parameters, the cached handle is disposed
				// and cleared, which sends control into the fresh acquisition below.
				if (bReuseCredentials && (m_hCredentials != null))
				{
					if (!m_hCredentials.K(m_iProtocol, bIsClient, bMutualAuth, m_objParameters.M, m_objParameters.w, m_objParameters.V, m_strHost, certHandle))
					{
						m_hCredentials.Dispose();
						m_hCredentials = null;
					}
				}

				// Runs when reuse is off or no usable handle is left; any handle still present is
				// disposed before a new one is acquired.
				if (!bReuseCredentials || (m_hCredentials == null))
				{
					object obj;
					try
					{
						obj = null;
						if (m_hCredentials != null)
						{
							m_hCredentials.Dispose();
							m_hCredentials = null;
						}
						obj = CertLib.AcquireCredentials(m_iProtocol, bIsClient, bMutualAuth, m_objParameters.M, m_objParameters.w, m_objParameters.V, m_strHost, certHandle, null);

						m_hCredentials = new CredentialHandle(obj as SecHandle);
						// Records the same parameter set on the new handle that was used to
						// acquire it.
						m_hCredentials.v(m_iProtocol, bIsClient, bMutualAuth, m_objParameters.M, m_objParameters.w, m_objParameters.V, m_strHost, certHandle);
					}
					catch (NSSystemException localNSSystemException)
					{
						NSSystemException localSSLException1;
						localSSLException1 = localNSSystemException;

						// The outer catch below wraps this code-273 exception again, so callers
						// see it nested inside another ConnectorException2.
						throw new ConnectorException2(localSSLException1, 273, localSSLException1.Message);
					}
				}
				// Only a client opens the handshake; a server waits for the peer's first bytes to
				// reach WriteChunk.
				if (bIsClient)
				{
					m_objLog.WriteText("Starting secure channel handshake.");
					DoHandshake();
				}

				m_objParameters.C = m_iExtraSize;
			}
			catch (Exception ex)
			{
				Exception ex3;
				ex3 = ex;

				throw new ConnectorException2(ex3);
			}
		}
		#endregion

		#region Network functions
		/// <summary>
		/// During the handshake nothing is readable; once connected, only decrypted bytes count;
		/// after a failed or abandoned handshake, raw buffered bytes count.
		/// </summary>
		public bool IsReady2()
		{
			bool result;
			if (bConnected)
			{
				result = m_objParameters.C > 0;
			}
			else if (!bInHandshake)
			{
				result = m_iExtraSize > 0;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Copies the smallest of the requested count, the room left in the target and the
		/// available bytes, then shifts the rest of F down. For example, with 10 buffered bytes of
		/// which C is 6, a request for 4 copies 4 bytes and leaves m_iExtraSize at 6 and C at 2.
		/// </summary>
		public int ReadChunk(byte[] initbufferAry, int initoffset, int initbytesRecievable)
		{
			int finalbytesRecievable = Math.Min(initbufferAry.Length - initoffset, initbytesRecievable);
			int result;
			if (bConnected)
			{
				finalbytesRecievable = Math.Min(m_objParameters.C, finalbytesRecievable);
			}
			else
			{
				finalbytesRecievable = Math.Min(m_iExtraSize, finalbytesRecievable);
			}

			Array.Copy(m_objParameters.F, 0, initbufferAry, initoffset, finalbytesRecievable);

			Array.Copy(m_objParameters.F, finalbytesRecievable, m_objParameters.F, 0, m_iExtraSize - finalbytesRecievable);

			m_iExtraSize -= finalbytesRecievable;
			if (bConnected)
			{
				//set the outstanding
				m_objParameters.C -= finalbytesRecievable;
			}

			// When the peer has ended the session and the buffer has fully drained, the close
			// token is sent and the inner stream is marked complete.
			if (bPendingShutdown && (0 == m_iExtraSize))
			{
				//send shutdown
				ClientShutdownImpl();
				//complete shutdown..
				m_objInternalChannel.SetBool(true);
			}

			result = finalbytesRecievable;
			return result;
		}

		public void WriteChunk(byte[] bufferAry, int offset, int numOfBytes)
		{
			object sEx = m_objReceiveLocker;
			Monitor.Enter(sEx);
			try
			{
				// Incoming bytes are appended after any partial record already held in F. F is
				// enlarged when m_iExtraSize + numOfBytes would exceed its current length.
				if (m_iExtraSize + numOfBytes > m_objParameters.F.Length)
				{
					// For example, 65000 held bytes plus 1000 new ones gives a new 66000-byte
					// array, with the held bytes copied to its start.
					byte[] grown = new byte[m_iExtraSize + numOfBytes];
					Array.Copy(m_objParameters.F, 0, grown, 0, m_iExtraSize);
					m_objParameters.F = grown;
				}
				Array.Copy(bufferAry, offset, m_objParameters.F, m_iExtraSize, numOfBytes);
				PrivateReceiveBytes(numOfBytes);
			}
			finally
			{
				Monitor.Exit(sEx);
			}
		}

		/// <summary>
		/// Receives numOfBytes already appended to F. A zero count means the remote end closed;
		/// during the handshake this is only logged and bInHandshake is cleared.
		/// </summary>
		private void PrivateReceiveBytes(int numOfBytes)
		{
			if (numOfBytes == 0)
			{
				if (bInHandshake)
				{
					string localStr1 = "Remote end disconnected during SSL handshake.";
					m_objLog.WriteText(localStr1);

					bInHandshake = false;
				}
			}
			else
			{
				m_iExtraSize = numOfBytes + m_iExtraSize;

				if (bInHandshake)
				{
					m_objLog.WriteText("Receiving " + numOfBytes + " bytes of handshake data.");
				}

				// Each pass handles one record; the handshake and decrypt steps return true only
				// while complete data is still waiting behind what they consumed.
				bool flag2 = bConnected || bInHandshake;

				while (flag2)
				{
					// A server returns to handshake mode inside the loop when a renegotiation was
					// flagged; a client handles the flag after the loop.
					if (m_objParameters.U && !bIsClient)
					{
						bInHandshake = true;
						m_objParameters.U = false;
					}

					if (bInHandshake)
					{
						flag2 = HandleSSLHandshake();
					}
					else
					{
						flag2 = bConnected && DecryptReceivedData();
					}
				}
			}

			// A client answers a renegotiation by creating a new handshake token through
			// DoHandshake.
			if (m_objParameters.U)
			{
				if (bIsClient)
				{
					DoHandshake();
				}
				bInHandshake = true;
				m_objParameters.U = false;
			}

			if (!bInHandshake)
			{
				// Once connected, only the decrypted bytes are offered; otherwise every buffered
				// byte is passed through raw. ReadBytes returns how many bytes it took, and the
				// rest is moved to the front of F.
				int intBytesToProcess = bConnected ? m_objParameters.C : m_iExtraSize;

				//try to deliver bytes..
				intBytesToProcess = m_objInternalChannel.ReadBytes(m_objParameters.F, 0, intBytesToProcess);

				if (bConnected)
				{
					//set the outstanding
					m_objParameters.C -= intBytesToProcess;
				}

				m_iExtraSize -= intBytesToProcess;

				Array.Copy(m_objParameters.F, intBytesToProcess, m_objParameters.F, 0, m_iExtraSize);
			}

			// Unlike ReadChunk, this only marks the stream complete and sends no close token.
			if (bPendingShutdown && (0 == m_iExtraSize))
			{
				//complete shutdown..
				m_objInternalChannel.SetBool(true);
			}
		}

		/// <summary>
		/// Sends under m_objLocker. ThrowPending rethrows a stored error first, and while the
		/// handshake runs a WouldBlock SocketException tells the caller to retry. For example,
		/// 40000 bytes with K at 16384 are encrypted as 16384, 16384 and 7232.
		/// </summary>
		public void WriteFramedChunk(byte[] data, int offset, int length, int messageType)
		{
			object objLoaclVarObject;

			Monitor.Enter(objLoaclVarObject = m_objLocker);
			try
			{
				base.ThrowPending();

				if (bInHandshake)
				{
					throw new SocketException((int)SocketError.WouldBlock);
				}

				if (m_objParameters.j)
				{
					while (0 < length)
					{
						int sizeToDoResult = Math.Min(length, m_objParameters.K);

						Array.Copy(data, offset, m_internalbufWrite, m_iHeaderSize, sizeToDoResult);

						int secureDataSizeResult = 0;
						try
						{
							secureDataSizeResult = SSLSockFilter.Encrypt(m_internalbufWrite, m_iHeaderSize, m_iTrailerSize, sizeToDoResult, m_hContext);
						}
						catch (NSSystemException Ex)
						{
							NSSystemException localNSSEx = Ex;
							throw new ConnectorException2(localNSSEx, 283, localNSSEx.Message);
						}

						// Each encrypted piece is written as type 1, along with the plaintext
						// length it carries.
						m_objInternalChannel.WriteRegion(m_internalbufWrite, 0, secureDataSizeResult, 1, sizeToDoResult);

						// Type 2 also writes a copy of the plaintext piece, and type 3 writes null
						// once per piece.
						if (messageType == 2)
						{
							byte[] localByteArray = new byte[sizeToDoResult];

							Array.Copy(data, offset, localByteArray, 0, sizeToDoResult);

							m_objInternalChannel.WriteAll(localByteArray);
						}
						else if (messageType == 3)
						{
							m_objInternalChannel.WriteAll(null);
						}

						length = length - sizeToDoResult;
						offset += sizeToDoResult;
					}
				}
				else
				{
					// Before encryption is active, data passes through unchanged with the caller's
					// message type.
					m_objInternalChannel.WriteRegion(data, offset, length, messageType, length);
				}
			}
			finally
			{
				Monitor.Exit(objLoaclVarObject);
			}
		}

		#endregion

		#region SSL functions
		/// <summary>
		/// Creates the client context for m_strTargetServer. On status 590610 with a non-empty
		/// output token it sends the token and frees the native buffer even if sending fails. A
		/// negative status ends the handshake with error 276, and other statuses send nothing.
		/// </summary>
		private void DoHandshake()
		{
			SecBuffer outSecBuffer = default(SecBuffer);

			uint contextReq = 49436;
			uint contextAttr = 0;

			ulong localLifetime = 0;

			int i = SSLSockFilter.InitalizeSecurityContext(m_hCredentials.e(), m_strTargetServer, contextReq, ref contextAttr, ref localLifetime, ref m_hContext, ref outSecBuffer);

			if ((590610L == i) && (0 != outSecBuffer.cbBuffer) && (SSLSockFilter.GetPVBuffer(outSecBuffer) != IntPtr.Zero))
			{
				try
				{
					if (m_objLog != null)
					{
						string localStr1 = "Sending ";
						string localStr2 = " bytes of handshake data.";
						m_objLog.WriteText(localStr1 + outSecBuffer.cbBuffer + localStr2);
					}

					SendBuffer(outSecBuffer);

					bInHandshake = true;
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(outSecBuffer);
				}
			}
			else if (i < 0)
			{
				bInHandshake = false;

				throw new ConnectorException2(276, string.Format("Error during handshake: {0}", NSSystem.FormatMessage(i)));
			}
		}

		/// <summary>
		/// Passes the buffered bytes to the context call, on the server or the client side. It
		/// returns true when another pass over the remaining bytes is needed. In messages, caller
		/// names the peer, so a server speaks of the "client" certificate.
		/// </summary>
		private bool HandleSSLHandshake()
		{
			SecBuffer[] secBuffers = new SecBuffer[2];
			SecBuffer outSecBuffer = default(SecBuffer);
			uint contextReq;
			uint contextAttr = 0;
			ulong localLifetime = 0;
			int nRes = 0;
			bool flag1;
			contextReq = 49436;

			bool isServer = !bIsClient;
			string caller = isServer ? "client" : "server";
			if (isServer && bMutualAuth)
			{
				// A server that requires mutual authentication adds bit 2 to the context request
				// flags.
				contextReq |= 2;
			}

			nRes = SSLSockFilter.GetSecurityContext(m_objParameters.F, secBuffers, contextReq, m_hCredentials.e(), isServer, m_iExtraSize, m_objParameters.C, ref outSecBuffer, ref m_hContext, ref contextAttr, ref localLifetime);

			// An output token is sent on success, on 590610, and on a failure status when bit
			// 16384 is set in the returned attributes.
			if ((nRes == 0L) || (nRes == 590610L) || ((nRes < 0) && ((contextAttr & 16384) != 0)))
			{
				if ((outSecBuffer.cbBuffer != 0) && (SSLSockFilter.GetPVBuffer(outSecBuffer) != IntPtr.Zero))
				{
					try
					{
						m_objLog.WriteText("Sending " + outSecBuffer.cbBuffer + " bytes of handshake data.");
						SendBuffer(outSecBuffer);
					}
					finally
					{
						SSLSockFilter.FreeContextBuffer(outSecBuffer);
					}
				}
			}

			// For this status nothing is consumed and false ends the receive loop, so the call is
			// repeated after more bytes arrive.
			if (-2146893032L == nRes)
			{
				flag1 = false;
			}
			else
			{
				if (nRes < 0)
				{
					string localStr19 = string.Format("Error during handshake: {0}", NSSystem.FormatMessage(nRes));

					bInHandshake = false;

					CommitChannelWithError(new ConnectorException2(276, localStr19));
					FatalError();
				}

				// Starting from C, SaveExtra sets m_iExtraSize to the bytes that the context call
				// left unconsumed.
				m_iExtraSize = m_objParameters.C;
				SSLSockFilter.SaveExtra(m_objParameters.F, secBuffers, ref m_iExtraSize);

				// Status 0 completes the handshake. A client always checks the peer certificate,
				// and a server checks it only with mutual authentication.
				if (nRes == 0L)
				{
					//validate remote certificate
					if (!isServer || bMutualAuth)
					{
						IntPtr localCtx = IntPtr.Zero;
						string strStatus = null;
						string strSubject = null;
						string strIssuer = null;
						string strRootIssuer = null;
						try
						{
							int result = SSLSockFilter.QueryContextAttributes(m_hContext, ref localCtx);
							if (result != 0L)
							{
								string localStr15 = "Can't find " + caller + " certificate. Error " + result.ToString("X8");
								m_objLog.WriteText(localStr15);
								// This records the error and raises OnError without throwing, so
								// the verdict below is still logged and decides whether to abort.
								HandleSSLException(new ConnectorException2(280, localStr15));
							}
							else
							{
								result = VerifyCertificate(localCtx, isServer ? "" : m_strTargetServer, (uint)(isServer ? 1 : 2), ref strStatus, ref strSubject, ref strIssuer, ref strRootIssuer);

								if (result != 0L)
								{
									string localStr14 = "Error verifying " + caller + " certificate: " + result.ToString("X8");
									m_objLog.WriteText(localStr14);
									HandleSSLException(new ConnectorException2(280, localStr14));
								}
							}

							// Passed as an array so WriteFlaggedBytes can overturn the verdict;
							// the connection is aborted when the element is false after the call.
							bool[] array = new bool[] { result == 0L };

							m_objLog.WriteFlaggedBytes(CertificateCodec.EncodeLatin(strRootIssuer), strSubject, strIssuer, strStatus, array);

							if (!array[0])
							{
								m_objLog.WriteText(caller + " certificate verification failed. Aborting connection...");
								Exception localSysEx2 = new SystemException(caller + " certificate verification failed. Connection aborted.");

								CommitChannelWithError(localSysEx2);

								flag1 = false;
								return flag1;
							}
						}
						finally
						{
							if (localCtx != IntPtr.Zero)
							{
								WinSSL.CertFreeCertificateContext(localCtx);
							}
						}
					}

					// Encryption and the connected state switch on together, and GetSSLLimits must
					// run before any WriteFramedChunk can encrypt.
					bInHandshake = false;
					bool ekMerge = true;
					m_objParameters.j = ekMerge;
					bConnected = ekMerge;

					m_objLog.WriteText(SSLInfo());

					GetSSLLimits();

					CommitChannelWithError(null);
				}

				if (nRes == 590624L)
				{
					//request client cert!
					m_objLog.WriteText("Client certificate requested from server.");
					flag1 = true;
				}
				else
				{
					// Any byte beyond C left after the handshake record means another record may
					// be waiting, so the loop continues.
					flag1 = m_iExtraSize > m_objParameters.C;
				}
			}

			return flag1;
		}

		/// <summary>
		/// Converts the certificate's DER bytes into PEM text labelled CERTIFICATE; a result that
		/// is not a non-empty byte array throws a plain Exception.
		/// </summary>
		private string GetCertificatePem(IntPtr pX509Certificate)
		{
			//to MIME format
			Object base64Cert = CertLib.GetDEREncoded(pX509Certificate);
			if (!(base64Cert is byte[]) || ((byte[])base64Cert).Length == 0)
			{
				throw new Exception();
			}

			byte[] certMIMEFormat = CertificateCodec.EncodePem(CertificateCodec.CopyBytes((byte[])base64Cert), "CERTIFICATE");

			return CertificateCodec.DecodeLatin(certMIMEFormat);
		}

		/// <summary>
		/// Decrypts in place within F using four buffers; LocateData then updates C and
		/// m_iExtraSize. The result is true only when connected and encrypted bytes remain after
		/// the plaintext.
		/// </summary>
		private bool DecryptReceivedData()
		{
			SecBuffer[] secBuffers = new SecBuffer[4];
			bool result;

			int i = SSLSockFilter.DecryptData(secBuffers, m_hContext, m_objParameters.F, m_objParameters.C, m_iExtraSize);

			if (-2146893032L == i)
			{
				result = false;
			}
			else
			{
				// On an otherwise successful decrypt, if the first buffer of type 1 after index 0
				// is empty and the byte at offset C is 21, the status is forced to 590615 and the
				// session ends.
				if ((isWindowsXP || isAlertWorkaroundEnabled) && (0 == i))
				{
					for (int j = 1; j < secBuffers.Length; j++)
					{
						if (1 == secBuffers[j].BufferType && 0 == secBuffers[j].cbBuffer)
						{
							if (21 == m_objParameters.F[m_objParameters.C])
							{
								//windows ignored peer's alert message, to resolve the problem force windows to break the loop
								i = 590615;
							}
							break;
						}
					}
				}

				// The peer has ended the session, so a close token is sent if encryption is still
				// on, and the shutdown completes once the buffer drains.
				if (590615L == i)
				{
					bPendingShutdown = true;
					bConnected = false;

					m_objLog.WriteText("Remote end signaled end of session.");
					if (m_objParameters.j)
					{
						ClientShutdownImpl();
					}
				}
				else if (590625L == i)
				{
					//start renegotiate
					if (bAllowRenegotiation)
					{
						// PrivateReceiveBytes sees this flag and restarts the handshake.
						m_objParameters.U = true;
					}
					else
					{
						m_objLog.WriteText("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
						// With renegotiation off, alert 100 is sent as non-fatal and decrypted
						// data is still located below.
						SendAlertMessage(false, 100);
					}
				}
				else if (i != 0)
				{
					// Other failures always throw error 284; the session is reset first only when
					// renegotiation is disabled.
					if (!bAllowRenegotiation)
					{
						FatalError();
					}
					string localStr3 = "Error decrypting data: " + NSSystem.FormatMessage(i);
					throw new ConnectorException2(284, localStr3);
				}

				SSLSockFilter.LocateData(m_objParameters.F, secBuffers, ref m_objParameters.C, ref m_iExtraSize);

				result = bConnected && m_iExtraSize > m_objParameters.C;
			}

			return result;
		}

		/// <summary>
		/// Builds the chain with m_iChainFlags and checks its policy against netHost, which is
		/// empty on the server side. Role flag 1 is used on the server and 2 on the client. Chain
		/// and policy-call failures throw, while a policy verdict comes back as its error code cast
		/// to int.
		/// </summary>
		private int VerifyCertificate(IntPtr ppCertContext, string netHost, uint flag, ref string strStatus, ref string strSubject, ref string strIssuer, ref string strRootIssuer)
		{
			IntPtr localCertChainContext = IntPtr.Zero;
			strRootIssuer = "";
			int localError = 0;

			strSubject = CertLib.GetSubject(ppCertContext);
			strIssuer = CertLib.GetIssuer(ppCertContext);

			try
			{
				try
				{
					localCertChainContext = CertMgrLib.GetChainContext(ppCertContext, m_iChainFlags);
				}
				catch (NSSystemException Ex)
				{
					Exception localEx2 = Ex;
					localError = 274;
					ThrowError(new ConnectorException2(localEx2));
					return localError;
				}

				CERT_CHAIN_POLICY_STATUS chainPolicyStatus = default(CERT_CHAIN_POLICY_STATUS);
				bool isComplete = SSLSockFilter.VerifyCertificateChainPolicy(netHost, localCertChainContext, flag, m_objParameters.b, ref chainPolicyStatus);
				if (isComplete == false)
				{
					localError = 275;
					String str2 = "Cannot verify certificate chain: " + NSSystem.FormatLastError();
					ThrowError(new ConnectorException2(275, str2));
					return localError;
				}

				// The cast makes codes such as 0x800B0109 negative, so callers must test for
				// nonzero, not for negative.
				localError = (int)chainPolicyStatus.dwError;

				// Unless the code is 0, the message starts with the host and the eight-digit hex
				// code, for example "host [800B0109] " followed by the text.
				strStatus = netHost + " [" + chainPolicyStatus.dwError.ToString("X8") + "] ";

				switch (chainPolicyStatus.dwError)
				{
					case 0u:
						strStatus = "OK";
						break;
					case 0x800B0101u:
						strStatus = strStatus + "A required certificate is not within its validity period.";
						break;
					case 0x800B0102u:
						strStatus = strStatus + "The validity periods of the certification chain do not nest correctly.";
						break;
					case 0x800B0103u:
						strStatus = strStatus + "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
						break;
					case 0x800B0106u:
						strStatus = strStatus + "A certificate is being used for a non permitted purpose.";
						break;
					case 0x800B0109u:
						strStatus = strStatus + "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
						break;
					case 0x800B010Au:
						strStatus = strStatus + "A chain of certificates was not correctly created.";
						break;
					case 0x800B010Cu:
						strStatus = strStatus + "A certificate in the chain has been explicitly revoked by its issuer.";
						break;
					case 0x800B010Du:
						strStatus = strStatus + "The root certificate is a testing certificate and policy settings disallow test certificates.";
						break;
					case 0x800B010Eu:
						strStatus = strStatus + "The revocation process could not continue. The certificates could not be checked.";
						break;
					case 0x800B010Fu:
						strStatus = strStatus + "The certificate's CN name does not match the passed value.";
						break;
					case 0x800B0110u:
						strStatus = strStatus + "The certificate is not valid for the requested usage.";
						break;
					case 0x80096004u:
						strStatus = strStatus + "The signature of the certificate cannot be verified.";
						break;
					case 0x80096019u:
						strStatus = strStatus + "The certificate's basic constraints are invalid or missing.";
						break;
					case 0x80092010u:
						strStatus = strStatus + "The certificate or signature has been revoked.";
						break;
					case 0x80092013u:
						strStatus = strStatus + "Since the revocation server was offline, the called function was not able to complete the revocation check.";
						break;
					default:
						strStatus = strStatus + "(unknown status code)";
						break;
				}

				// With chain reporting on, the PEM of every element of every chain is joined with
				// CRLF; otherwise only the peer certificate is encoded.
				if (bIncludeCertChain && localCertChainContext != IntPtr.Zero)
				{
					IntPtr ppChainElements = CertMgrLib.GetChain(localCertChainContext);
					int cChains = CertMgrLib.GetChainCount(localCertChainContext);
					int i = 0;

					while (i < cChains)
					{
						IntPtr pChainElem = CertMgrLib.GetChainElem(ppChainElements);
						int cElements = CertMgrLib.GetChainElemCount(ppChainElements);
						int j = 0;

						while (j < cElements && CertMgrLib.GetCertContext(pChainElem) != IntPtr.Zero)
						{
							IntPtr ccValue = CertMgrLib.GetCertContext(pChainElem);

							if (strRootIssuer.Length > 0)
							{
								strRootIssuer = strRootIssuer + "\r\n";
							}

							strRootIssuer = strRootIssuer + GetCertificatePem(ccValue);

							pChainElem = CertMgrLib.GetNextChainElem(pChainElem);
							j = j + 1;
						}

						ppChainElements = CertMgrLib.GetNextChain(ppChainElements);
						i = i + 1;
					}
				}
				else
				{
					strRootIssuer = GetCertificatePem(ppCertContext);
				}
			}
			finally
			{
				if (localCertChainContext != IntPtr.Zero)
				{
					WinSSL.CertFreeCertificateChain(localCertChainContext);
				}
			}

			return localError;
		}

		/// <summary>
		/// Reads the header, maximum message and trailer sizes and sizes the write buffer from
		/// them; for example 5, 16384 and 36 give a 16425-byte buffer.
		/// </summary>
		private void GetSSLLimits()
		{
			nsoftware.Sys.Internal.Public.SecPkgContext_StreamSizes streamSizes = default(nsoftware.Sys.Internal.Public.SecPkgContext_StreamSizes);

			int result = SSLSockFilter.QueryContextAttributes(m_hContext, ref streamSizes);
			if (result != 0L)
			{
				ThrowError(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + result.ToString("x")));
			}
			else
			{
				m_iHeaderSize = streamSizes.cbHeader;
				m_objParameters.K = streamSizes.cbMaximumMessage;
				m_iTrailerSize = streamSizes.cbTrailer;

				try
				{
					m_internalbufWrite = new byte[m_iHeaderSize + m_objParameters.K + m_iTrailerSize];
				}
				catch (SystemException ExSys)
				{
					Exception localSysEx1 = ExSys;
					ThrowError(localSysEx1);
				}
			}
		}

		/// <summary>
		/// A null argument reports success: nothing is stored, the notifier receives null and the
		/// inner channel is still finished. Other exceptions are wrapped as ConnectorException2
		/// before being stored.
		/// </summary>
		private void CommitChannelWithError(Exception inEx)
		{
			object localObj = null;

			if (inEx != null)
			{
				if (inEx is ConnectorException2)
				{
					localObj = (ConnectorException2)inEx;
				}
				else
				{
					localObj = new ConnectorException2(inEx);
				}
				SetException((ConnectorException2)localObj);
			}

			if (m_objLog != null)
			{
				ErrorNotifier localNotifier = m_objLog as ErrorNotifier;
				if (localNotifier != null)
				{
					localNotifier.wI((ConnectorException2)localObj);
				}
			}

			if (m_objInternalChannel != null)
			{
				m_objInternalChannel.Finish();
			}
		}

		/// <summary>
		/// Always throws, so callers cannot return normally from this call.
		/// </summary>
		private void ThrowError(Exception ain_excep)
		{
			throw ain_excep;
		}
		#endregion

		#region key logging methods
		/// <summary>
		/// Reports an error without throwing: it is recorded on the inner channel and passed to
		/// OnError with its code, and the caller keeps running.
		/// </summary>
		private void HandleSSLException(Exception el_ex)
		{
			ConnectorException2 localObj;

			if (el_ex is ConnectorException2)
			{
				localObj = (ConnectorException2)el_ex;
			}
			else
			{
				localObj = new ConnectorException2(el_ex);
			}

			if (m_objInternalChannel != null)
			{
				m_objInternalChannel.SetRecord(localObj);
			}

			if (m_objLog != null)
			{
				ComponentBase localObj3 = m_objLog as ComponentBase;
				if (localObj3 != null)
				{
					localObj3.OnError(localObj.GetCode(), el_ex.Message);
				}
			}
		}
		#endregion

		#region SecureSocket + SSL methods
		/// <summary>
		/// Copies the native token into a managed array and writes it whole as message type 1.
		/// </summary>
		private void SendBuffer(SecBuffer inSecBuffer)
		{
			object localBytesToSend;
			localBytesToSend = SSLSockFilter.GetBuffer(inSecBuffer);

			if (m_objInternalChannel != null)
			{
				m_objInternalChannel.WriteRegion((byte[])localBytesToSend, 0, ((byte[])localBytesToSend).Length, 1, ((byte[])localBytesToSend).Length);
			}
		}

		private void FreeSecurityContext()
		{
			// Nulling the handle after deletion makes a second call, such as from the finalizer,
			// do nothing.
			if (m_hContext != null)
			{
				nsoftware.Sys.Internal.Public.WinSSL.DeleteSecurityContext(m_hContext);
				m_hContext = null;
			}
		}

		/// <summary>
		/// Only runs while encryption is active. It applies the shutdown control to the context and
		/// then asks it for a closing token, which is sent if one is produced. j is cleared on
		/// every path except an early failure of ApplyControlToken.
		/// </summary>
		private void ClientShutdownImpl()
		{
			if (!m_objParameters.j)
			{
				return;
			}

			SecBuffer outSecBuffer = default(SecBuffer);
			uint contextAttr = 0;
			ulong localLifetime = 0;

			if (SSLSockFilter.ApplyControlToken(ref outSecBuffer, ref m_hContext) < 0)
			{
				return;
			}

			uint contextReq = 49436;
			int i = SSLSockFilter.InitalizeSecurityContext(m_hCredentials.e(), m_strTargetServer, contextReq, ref contextAttr, ref localLifetime, ref m_hContext, ref outSecBuffer);
			if (i >= 0)
			{
				if ((SSLSockFilter.GetPVBuffer(outSecBuffer) != IntPtr.Zero) && (outSecBuffer.cbBuffer != 0))
				{
					try
					{
						SendBuffer(outSecBuffer);
					}
					finally
					{
						SSLSockFilter.FreeContextBuffer(outSecBuffer);
					}
				}
			}

			m_objParameters.j = false;
		}

		/// <summary>
		/// Errors from the shutdown are stored with SetException instead of being thrown.
		/// </summary>
		public void Reset()
		{
			try
			{
				ClientShutdownImpl();
			}
			catch (Exception ex)
			{
				Exception ex3 = ex;
				SetException(ex3);
			}
		}

		/// <summary>
		/// Resets the session and tells the log sink through its ErrorNotifier, if it is one.
		/// </summary>
		private void FatalError()
		{
			Reset();
			if (m_objLog != null)
			{
				ErrorNotifier localNotifier = m_objLog as ErrorNotifier;
				if (localNotifier != null)
				{
					localNotifier.xF();
				}
			}
		}

		/// <summary>
		/// Builds an alert for the current context, marked as server-side when this channel is not
		/// a client; a negative status throws before anything is sent.
		/// </summary>
		private void SendAlertMessage(bool isFatal, int alertDescription)
		{
			nsoftware.Sys.Internal.Public.SecBuffer outSecBuffer = default(nsoftware.Sys.Internal.Public.SecBuffer);
			uint contextReq = 49436;

			int i = SSLSockFilter.BuildAlertMessage(ref outSecBuffer, m_hCredentials.e(), m_hContext, contextReq, !bIsClient, isFatal, (uint)alertDescription);
			if (i < 0)
			{
				throw new ConnectorException2(string.Format("Error during build alert message: {0}", NSSystem.FormatMessage(i)));
			}

			if ((SSLSockFilter.GetPVBuffer(outSecBuffer) != IntPtr.Zero) && (outSecBuffer.cbBuffer != 0))
			{
				try
				{
					this.SendBuffer(outSecBuffer);
				}
				finally
				{
					SSLSockFilter.FreeContextBuffer(outSecBuffer);
				}
			}
		}

		/// <summary>
		/// Builds a one-line description of the negotiated protocol, cipher, hash and key exchange.
		/// Several codes can map to one name, and an unknown code is printed in hex, using eight
		/// digits for the protocol and four for the others.
		/// </summary>
		private string SSLInfo()
		{
			nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo connInfo = default(nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo);

			if (SSLSockFilter.QueryContextAttributes(m_hContext, ref connInfo) != 0L)
			{
				return "Connection info not available.";
			}

			string LocalString = "Negotiated SSL parameters:";
			LocalString += " Protocol: ";

			switch (connInfo.dwProtocol)
			{
				case 1:
				case 2:
					LocalString += "PCT1";
					break;
				case 4:
				case 8:
					LocalString += "SSL2";
					break;
				case 16:
				case 32:
					LocalString += "SSL3";
					break;
				case 0x80:
				case 64:
					LocalString += "TLS1";
					break;
				case 512:
				case 256:
					LocalString += "TLS1.1";
					break;
				case 1024:
				case 0x800:
					LocalString += "TLS1.2";
					break;
				default:
					LocalString += connInfo.dwProtocol.ToString("X8");
					break;
			}

			LocalString += " Cipher: ";

			switch (connInfo.aiCipher)
			{
				case 0x6801:
					LocalString += "RC4";
					break;
				case 0x6602:
					LocalString += "RC2";
					break;
				case 0x6601:
				case 0x660C:
					LocalString += "DES";
					break;
				case 0x6603:
					LocalString += "Triple DES";
					break;
				case 0x660A:
					LocalString += "Skipjack";
					break;
				case 0x660E:
				case 0x660F:
				case 0x6610:
				case 0x6611:
					LocalString += "AES";
					break;
				default:
					LocalString += connInfo.aiCipher.ToString("X4");
					break;
			}

			LocalString += " Cipher strength: " + connInfo.dwCipherStrength;

			LocalString += " Hash: ";

			switch (connInfo.aiHash)
			{
				case 0x8003:
					LocalString += "MD5";
					break;
				case 0x8004:
					LocalString += "SHA";
					break;
				case 0x800C:
					LocalString += "SHA256";
					break;
				case 0x800D:
					LocalString += "SHA384";
					break;
				case 0x800E:
					LocalString += "SHA512";
					break;
				default:
					LocalString += connInfo.aiHash.ToString("X4");
					break;
			}

			LocalString += " Hash strength: " + connInfo.dwHashStrength;

			LocalString += " Key exchange: ";

			switch (connInfo.aiExch)
			{
				case 0xA400:
				case 0x2400:
					LocalString += "RSA";
					break;
				case 0xAA04:
					LocalString += "KEA";
					break;
				case 0xAA02:
					LocalString += "DH Ephemeral";
					break;
				case 0xAE06:
					LocalString += "ECDH Ephemeral RSA";
					break;
				default:
					LocalString += connInfo.aiExch.ToString("X4");
					break;
			}

			LocalString += " Key exchange strength: " + connInfo.dwExchStrength;

			return LocalString;
		}
		#endregion
	}
}
