using System;
using System.Runtime.InteropServices;

using nsoftware.Sys.Internal.Public;

namespace zalvodor {
	/// <summary>
	/// The Schannel steps of SSLSockFilter: the handshake, record encryption and decryption, and
	/// keeping the bytes of the receive buffer in order between the steps. The receive buffer
	/// holds plaintext not yet read before the encrypted index and received ciphertext from
	/// there up to the free index.
	/// </summary>
	internal sealed partial class SecurityBufferHelpers {
		private const uint SECBUFFER_EMPTY = 0;
		private const uint SECBUFFER_DATA = 1;
		private const uint SECBUFFER_TOKEN = 2;
		private const uint SECBUFFER_EXTRA = 5;
		private const uint SECBUFFER_STREAM_TRAILER = 6;
		private const uint SECBUFFER_STREAM_HEADER = 7;

		[StructLayout(LayoutKind.Sequential)]
		private unsafe struct SslPolicyParameters {
			public int cbSize;
			public uint dwAuthType;
			public int fdwChecks;
			public char* pwszServerName;
		}

		[StructLayout(LayoutKind.Sequential)]
		private unsafe struct ChainPolicyParameters {
			public int cbSize;
			public int dwFlags;
			public void* pvExtraPolicyPara;
		}

		private static bool IsEmpty(SecHandle handle) {
			return handle == null || (handle.dwLower == IntPtr.Zero && handle.dwUpper == IntPtr.Zero);
		}

		/// <summary>
		/// Encrypts the toSend bytes that follow the header room of buffer in place; returns the
		/// length of the record (header, data and trailer).
		/// </summary>
		internal static unsafe int EncryptBuffer(byte[] buffer, int headerSize, int trailerSize, int toSend, SecHandle context) {
			SecBuffer[] buffers = new SecBuffer[4];
			fixed (byte* bufferPointer = buffer) {
				fixed (SecBuffer* buffersPointer = buffers) {
					buffers[0].pvBuffer = bufferPointer;
					buffers[0].cbBuffer = headerSize;
					buffers[0].BufferType = SECBUFFER_STREAM_HEADER;
					buffers[1].pvBuffer = bufferPointer + headerSize;
					buffers[1].cbBuffer = toSend;
					buffers[1].BufferType = SECBUFFER_DATA;
					buffers[2].pvBuffer = bufferPointer + headerSize + toSend;
					buffers[2].cbBuffer = trailerSize;
					buffers[2].BufferType = SECBUFFER_STREAM_TRAILER;
					buffers[3].BufferType = SECBUFFER_EMPTY;
					SecBufferDesc description = default(SecBufferDesc);
					description.ulVersion = 0;
					description.cBuffers = 4;
					description.pBuffers = buffersPointer;
					int status = NativeSecurityApi.EncryptMessage(context, 0, &description, 0);
					if (status != 0) {
						throw new NSSystemException("Error encrypting data: " + NativeMethods.FormatErrorMessage(status));
					}
					return buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer;
				}
			}
		}

		/// <summary>
		/// Starts a client handshake; outBuffer receives the token the package allocated.
		/// </summary>
		internal static unsafe int InitializeContext(SecHandle credentials, string hostName, uint flags, ref uint outFlags, ref ulong expiry, ref SecHandle context, byte[] inBuffer, uint inBufferType, ref SecBuffer outBuffer) {
			SecBuffer input = default(SecBuffer);
			SecBufferDesc inputDescription = default(SecBufferDesc);
			SecBufferDesc outputDescription = default(SecBufferDesc);
			if (context == null) context = new SecHandle();
			outBuffer.pvBuffer = null;
			outBuffer.cbBuffer = 0;
			outBuffer.BufferType = SECBUFFER_TOKEN;
			fixed (byte* inPointer = inBuffer) {
				fixed (SecBuffer* outPointer = &outBuffer) {
					input.pvBuffer = inPointer;
					input.cbBuffer = inBuffer == null ? 0 : inBuffer.Length;
					input.BufferType = inBufferType;
					inputDescription.cBuffers = 1;
					inputDescription.pBuffers = &input;
					outputDescription.cBuffers = 1;
					outputDescription.pBuffers = outPointer;
					return SecurityBase.InitializeSecurityContext(credentials, null, hostName, flags, 0, 16, inBuffer == null ? null : &inputDescription, 0, context, &outputDescription, ref outFlags, ref expiry);
				}
			}
		}

		/// <summary>
		/// Feeds the received handshake bytes (from the encrypted index up to the free index) to
		/// the package; buffers[1] reports the bytes it did not use (see SaveExtraData).
		/// </summary>
		internal static unsafe int ProcessHandshake(byte[] inBuffer, SecBuffer[] buffers, uint flags, SecHandle credentials, bool serverSide, int freeIndex, int encryptedIndex, ref SecBuffer outBuffer, ref SecHandle context, ref uint outFlags, ref ulong expiry) {
			SecBufferDesc inputDescription = default(SecBufferDesc);
			SecBufferDesc outputDescription = default(SecBufferDesc);
			bool first = IsEmpty(context);
			if (context == null) context = new SecHandle();
			outBuffer.pvBuffer = null;
			outBuffer.cbBuffer = 0;
			outBuffer.BufferType = SECBUFFER_TOKEN;
			fixed (byte* inPointer = inBuffer) {
				fixed (SecBuffer* buffersPointer = buffers) {
					fixed (SecBuffer* outPointer = &outBuffer) {
						buffers[0].pvBuffer = inPointer + encryptedIndex;
						buffers[0].cbBuffer = freeIndex - encryptedIndex;
						buffers[0].BufferType = SECBUFFER_TOKEN;
						buffers[1].pvBuffer = null;
						buffers[1].cbBuffer = 0;
						buffers[1].BufferType = SECBUFFER_EMPTY;
						inputDescription.cBuffers = 2;
						inputDescription.pBuffers = buffersPointer;
						outputDescription.cBuffers = 1;
						outputDescription.pBuffers = outPointer;
						if (serverSide) {
							return SecurityBase.AcceptSecurityContext(credentials, first ? null : context, &inputDescription, flags, 16, first ? context : null, &outputDescription, ref outFlags, ref expiry);
						}
						return SecurityBase.InitializeSecurityContext(credentials, context, null, flags, 0, 16, &inputDescription, 0, null, &outputDescription, ref outFlags, ref expiry);
					}
				}
			}
		}

		internal static unsafe byte[] GetBufferBytes(SecBuffer buffer) {
			byte[] bytes = new byte[buffer.cbBuffer];
			if (bytes.Length > 0) Marshal.Copy((IntPtr)buffer.pvBuffer, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// After a handshake step the bytes the package did not use (an EXTRA buffer) are the
		/// last ones of the input; they are moved to freeIndex, which the caller set to the
		/// encrypted index, and freeIndex moves past them.
		/// </summary>
		internal static void SaveExtraData(byte[] inBuffer, SecBuffer[] buffers, ref int freeIndex) {
			if (buffers.Length < 2 || buffers[1].BufferType != SECBUFFER_EXTRA || buffers[1].cbBuffer <= 0) {
				return;
			}
			int extra = buffers[1].cbBuffer;
			Array.Copy(inBuffer, freeIndex + buffers[0].cbBuffer - extra, inBuffer, freeIndex, extra);
			freeIndex += extra;
		}

		/// <summary>
		/// Decrypts the record that starts at the encrypted index in place (see LocateDataBuffers
		/// for where its plaintext goes).
		/// </summary>
		internal static unsafe int DecryptBuffers(SecBuffer[] buffers, SecHandle context, byte[] inBuffer, int encryptedIndex, int freeIndex) {
			fixed (byte* inPointer = inBuffer) {
				fixed (SecBuffer* buffersPointer = buffers) {
					buffers[0].pvBuffer = inPointer + encryptedIndex;
					buffers[0].cbBuffer = freeIndex - encryptedIndex;
					buffers[0].BufferType = SECBUFFER_DATA;
					for (int index = 1; index < buffers.Length; index++) {
						buffers[index].pvBuffer = null;
						buffers[index].cbBuffer = 0;
						buffers[index].BufferType = SECBUFFER_EMPTY;
					}
					SecBufferDesc description = default(SecBufferDesc);
					description.cBuffers = (uint)buffers.Length;
					description.pBuffers = buffersPointer;
					return NativeSecurityApi.DecryptMessage(context, &description, 0, null);
				}
			}
		}

		/// <summary>
		/// After a record was decrypted in place at the encrypted index (header, data, trailer,
		/// then maybe the start of the next record), its plaintext is moved to the encrypted index,
		/// which then moves past it, and the undecrypted rest follows; freeIndex ends after it.
		/// </summary>
		internal static void LocateDataBuffers(byte[] inBuffer, SecBuffer[] buffers, ref int encryptedIndex, ref int freeIndex) {
			int headerLength = 0;
			int dataLength = 0;
			int extraLength = 0;
			foreach (SecBuffer buffer in buffers) {
				if (buffer.BufferType == SECBUFFER_STREAM_HEADER) headerLength = buffer.cbBuffer;
				else if (buffer.BufferType == SECBUFFER_DATA) dataLength = buffer.cbBuffer;
				else if (buffer.BufferType == SECBUFFER_EXTRA) extraLength = buffer.cbBuffer;
			}
			int extraStart = freeIndex - extraLength;
			Array.Copy(inBuffer, encryptedIndex + headerLength, inBuffer, encryptedIndex, dataLength);
			encryptedIndex += dataLength;
			Array.Copy(inBuffer, extraStart, inBuffer, encryptedIndex, extraLength);
			freeIndex = encryptedIndex + extraLength;
		}

		/// <summary>
		/// Checks the chain against the SSL policy for the server name; status receives the
		/// policy error.
		/// </summary>
		internal static unsafe bool VerifyChainPolicy(string principal, IntPtr chainContext, uint authType, int securityFlags, ref CERT_CHAIN_POLICY_STATUS status) {
			fixed (char* principalPointer = principal) {
				SslPolicyParameters sslParameters = default(SslPolicyParameters);
				sslParameters.cbSize = sizeof(SslPolicyParameters);
				sslParameters.dwAuthType = authType;
				sslParameters.fdwChecks = securityFlags;
				sslParameters.pwszServerName = principalPointer;
				ChainPolicyParameters parameters = default(ChainPolicyParameters);
				parameters.cbSize = sizeof(ChainPolicyParameters);
				parameters.pvExtraPolicyPara = &sslParameters;
				status.cbSize = sizeof(CERT_CHAIN_POLICY_STATUS);
				fixed (CERT_CHAIN_POLICY_STATUS* statusPointer = &status) {
					// CERT_CHAIN_POLICY_SSL
					return NativeSecurityApi.CertVerifyCertificateChainPolicy((void*)4, (void*)chainContext, &parameters, statusPointer);
				}
			}
		}
	}
}
