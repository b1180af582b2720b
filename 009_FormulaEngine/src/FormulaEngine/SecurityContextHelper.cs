using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal partial class SecurityContextHelper : nsoftware.Sys.Internal.Public.SecurityBase
	{

		/// <summary>
		/// Deletes the context before freeing the credentials it was built from, then leaves both
		/// as fresh empty handles so a new negotiation can start without a null check.
		/// </summary>
		internal static void ResetHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context)
		{
			// A null handle is skipped, so calling this twice or on never-acquired handles does
			// nothing beyond re-creating them.
			if (context != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(context);
			}
			context = new nsoftware.Sys.Internal.Public.SecHandle();

			if (credentials != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentials);
			}
			credentials = new nsoftware.Sys.Internal.Public.SecHandle();
		}


		/*-----------------------------------------------------------------------*/
		// Complete cleanup that frees the handles immediately
		// but doesn't reinit the credential handle
		internal static void ReleaseHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context)
		{
			// Unlike ResetHandles, both refs end up null, so the next NegotiateStep or
			// PrepareContext must acquire new credentials.
			if (context != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(context);
				context = null;
			}

			if (credentials != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentials);
				credentials = null;
			}
		}

		/*-----------------------------------------------------------------------*/
		internal static byte[] NegotiateStep(string package, string target, string userName, string domain, string password, byte[] inputToken, bool useTarget, ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context, ref nsoftware.Sys.Internal.Public.SecHandle extraHandle, bool option, int contextFlags)
		{
			byte[] result;

			// Credentials are acquired only when either handle is missing; an existing pair is
			// reused across round trips of the same negotiation.
			if (credentials == null || context == null)
			{
				SecurityContextHelper.AcquireCredentials(useTarget ? target : null, package, userName, domain, password, false, ref credentials, ref context);
			}

			// An empty input token means this is the first leg and a fresh context is started; any
			// other token continues the exchange. A null inputToken throws here rather than
			// starting a context.
			result = (inputToken.Length == 0) ? SecurityContextHelper.InitializeContext(target, ref credentials, ref context, (uint)contextFlags) : SecurityContextHelper.ContinueContext(target, inputToken, useTarget, ref credentials, ref context, ref extraHandle, option, (uint)contextFlags);
			return result;
		}


		/*-----------------------------------------------------------------------*/
		private static byte[] InitializeContext(string target, ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context, uint contextFlags)
		{
			nsoftware.Sys.Internal.Public.SecBufferDesc bufferDesc;
			uint contextAttributes = 0;
			ulong expiry = 0;
			byte[] token = null;

			nsoftware.Sys.Internal.Public.SecBuffer buffer;
			// The 16 KB buffer must fit the largest token the package returns; the real length
			// comes back in buffer.cbBuffer.
			byte[] outputBuffer = new byte[0x4000];

			unsafe
			{
				int status;

				/* Allocate our output buffer */
				fixed (byte* outputPointer = outputBuffer)
				{
					buffer.pvBuffer = outputPointer;
					buffer.BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_TOKEN;
					buffer.cbBuffer = outputBuffer.Length;

					/* Package the output buffer into a security buffer description */
					bufferDesc.cBuffers = 1;
					bufferDesc.pBuffers = &buffer;
					bufferDesc.ulVersion = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_VERSION;

					/* Go make the call */
					lock (target)
					{
						status = nsoftware.Sys.Internal.Public.SecurityBase.InitializeSecurityContext(credentials, null, target, contextFlags, 0, nsoftware.Sys.Internal.Public.SecurityBase.SECURITY_NATIVE_DREP, null, 0, context, &bufferDesc, ref contextAttributes, ref expiry);
					}

					/* Check the status of the operation */
					if (status < nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
					{
						throw new SystemException(string.Format("Could not initialize security context ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage()));
					}

					/* When we are using Negotiate and first initializing the context, we may get
					   a blank token back saying no further work is needed.  SSPI doesn't return
					   an error in this case, but it is required.  If we fall through
					   the rest of the data will still be appended after this which the other side
					   then interprets as being a truncated token and returns an error. */
					if (status == nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK || status == 590610L)
					{
						/* We need to copy our buffer into one that is the actual length */
						if (buffer.cbBuffer != 0)
						{
							token = new byte[buffer.cbBuffer];
							Array.Copy(outputBuffer, 0, token, 0, token.Length);
						}
					}
				}

			}

			/* Return our output buffer */
			return token;
		}

		/*-----------------------------------------------------------------------*/
		public static byte[] EncryptData(nsoftware.Sys.Internal.Public.SecHandle context, bool noEncrypt, byte[] message, int sequenceNumber)
		{
			nsoftware.Sys.Internal.Public.SecBufferDesc bufferDesc;
			nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[3];
			byte[] securityBuffer = new byte[4096];
			// The padding buffer is sized to the message, which gives the package room for any
			// padding it adds.
			byte[] paddingBuffer = new byte[message.Length];
			byte[] dataBuffer = new byte[message.Length];

			unsafe
			{
				/* Copy the message into a buffer for encrypting that we can control */
				Array.Copy(message, dataBuffer, message.Length);

				fixed (nsoftware.Sys.Internal.Public.SecBuffer* buffersPointer = buffers)
				{
					fixed (byte* dataPointer = dataBuffer)
					{
						fixed (byte* securityPointer = securityBuffer)
						{
							fixed (byte* paddingPointer = paddingBuffer)
							{
								/* Allocate our output buffer(s)
								 * Buffer one is where the security part is built.
								 * Buffer two is where the mesage is encrypted at.
								 * Buffer 3 is where the message padding is built.	 */
								buffers[0] = new nsoftware.Sys.Internal.Public.SecBuffer();
								buffers[0].pvBuffer = securityPointer;
								buffers[0].cbBuffer = securityBuffer.Length;
								buffers[0].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_TOKEN;

								buffers[1] = new nsoftware.Sys.Internal.Public.SecBuffer();
								buffers[1].pvBuffer = dataPointer;
								buffers[1].cbBuffer = dataBuffer.Length;
								buffers[1].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_DATA;

								buffers[2] = new nsoftware.Sys.Internal.Public.SecBuffer();
								buffers[2].pvBuffer = paddingPointer;
								buffers[2].cbBuffer = paddingBuffer.Length;
								buffers[2].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_PADDING;

								/* Package the output buffer into a security buffer description */
								bufferDesc.cBuffers = (uint)buffers.Length;
								bufferDesc.pBuffers = buffersPointer;
								bufferDesc.ulVersion = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_VERSION;

								/* Make the call */
								int status = nsoftware.Sys.Internal.Public.SecurityBase.EncryptMessage(context, noEncrypt ? 0x80000001u : 0u, &bufferDesc, (uint)sequenceNumber);
								string errorMessage;
								byte[] output;

								/* Check the status of the operation */
								if (status < nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
								{
									errorMessage = string.Format("Error Encrypting Data ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage());
									throw new SystemException(errorMessage);
								}

								// Output is token, then data, then padding, each trimmed to the
								// length the package reported. Example: 60 + 100 + 0 gives 160
								// bytes.
								output = new byte[buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer];

								Array.Copy(securityBuffer, output, buffers[0].cbBuffer);
								Array.Copy(dataBuffer, 0, output, buffers[0].cbBuffer, buffers[1].cbBuffer);
								Array.Copy(paddingBuffer, 0, output, buffers[0].cbBuffer + buffers[1].cbBuffer, buffers[2].cbBuffer);

								/* Return our encrypted data */
								return output;
							}
						}
					}
				}

			}
		}

		/*-----------------------------------------------------------------------*/
		public static byte[] DecryptData(nsoftware.Sys.Internal.Public.SecHandle context, byte[] message, int sequenceNumber, ref bool notEncrypted)
		{
			nsoftware.Sys.Internal.Public.SecBufferDesc bufferDesc;
			nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[2];

			unsafe
			{
				fixed (nsoftware.Sys.Internal.Public.SecBuffer* buffersPointer = buffers)
				{
					fixed (byte* messagePointer = message)
					{
						/* Two buffers; the provided message buffer and the output buffer that we get to play with */
						buffers[0] = new nsoftware.Sys.Internal.Public.SecBuffer();
						buffers[0].pvBuffer = messagePointer;
						buffers[0].cbBuffer = message.Length;
						// The whole received blob goes in as one stream buffer; the package
						// locates the data inside it and points buffers[1] at it.
						buffers[0].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_STREAM;

						buffers[1] = new nsoftware.Sys.Internal.Public.SecBuffer();
						buffers[1].pvBuffer = null;
						buffers[1].cbBuffer = 0;
						buffers[1].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_DATA;

						bufferDesc.cBuffers = (uint)buffers.Length;
						bufferDesc.pBuffers = buffersPointer;
						bufferDesc.ulVersion = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_VERSION;

						/* Arguments */
						uint qualityOfProtection = 0;

						/* Make the call */
						int status = nsoftware.Sys.Internal.Public.SecurityBase.DecryptMessage(context, &bufferDesc, (uint)sequenceNumber, ref qualityOfProtection);
						string errorMessage;
						byte[] output;

						/* Check the status of the operation */
						if (status < nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
						{
							errorMessage = string.Format("Error decrypting message data ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage());
							throw new SystemException(errorMessage);
						}

						/* Save the quality of protection information */
						notEncrypted = ((qualityOfProtection & 0x80000001) != 0);

						/* Copy our decrypted data to its own buffer and send it back */
						output = new byte[buffers[1].cbBuffer];
						// pvBuffer points into the caller's message array, still pinned here, so
						// it must be copied before the fixed block ends.
						Marshal.Copy((IntPtr)buffers[1].pvBuffer, output, 0, buffers[1].cbBuffer);

						/* Return our decrypted buffer */
						return output;
					}
				}
			}
		}

	}
}
