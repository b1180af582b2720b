/*
 * Manages one client-side SSPI security context, using the Kerberos package unless
 * SetSecurityPackage names another. After SetCredentials, PrepareContext fills the credential and
 * context handles, either from a static token cache shared by all instances when caching is on or
 * by acquiring new credentials. Authenticate then passes both handles by reference to Negotiate to
 * exchange tokens. The established context handle backs signing, signature checks, user-name and
 * access-token queries. Dispose picks its cleanup by whether the credential came from the cache,
 * and QueryDomainController is a separate lookup through Netapi32.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed partial class KerberosClient : SecurityContextHelper
	{
		/*-----------------------------------------------------------------------*/
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern uint DsGetDcName(string dpc, string domain, IntPtr migrate, string site, uint flags, out IntPtr pdci);

		/*-----------------------------------------------------------------------*/
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// Null means not yet acquired; PrepareContext and Authenticate test both handles together
		/// and acquire when either is null.
		/// </summary>
		private nsoftware.Sys.Internal.Public.SecHandle credentialHandle = null;
		private nsoftware.Sys.Internal.Public.SecHandle contextHandle = null;

		private string targetName = null;
		private string userName = null;
		private string password = null;
		private string domain = null;

		/// <summary>
		/// Set only on a cache hit in PrepareContext. While it is set, credentialHandle is the
		/// cached token's shared handle, and this decides which cleanup path Dispose takes.
		/// </summary>
		private CachedToken cachedToken = null;

		/// <summary>
		/// IsKerberos compares this string exactly, so a package set as "kerberos" in lower case
		/// takes the non-Kerberos user-name path.
		/// </summary>
		private string securityPackage = "Kerberos";

		/*===========================================================================*/
		public KerberosClient()
		{
		}


		/*-----------------------------------------------------------------------*/
		public bool IsKerberos()
		{
			bool result = securityPackage == "Kerberos";
			return result;
		}


		/// <summary>
		/// Changes the package passed to AcquireCredentials and Negotiate, and the branch
		/// GetAuthenticatedUser takes.
		/// </summary>
		public void SetSecurityPackage(string package)
		{
			securityPackage = package;
		}

		/*-----------------------------------------------------------------------*/
		public override void Dispose()
		{
			if (cachedToken != null)
			{
				// On the cached path only the context is deleted. The credential handle belongs to
				// the cached token and is left for TokenCache.RemoveExpired to free once no client
				// holds it.
				if (this.contextHandle != null)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(this.contextHandle);
					this.contextHandle = null;
				}

				cachedToken.Release();
				cachedToken = null;
				// Cleared without being freed, so this instance no longer refers to the shared
				// handle.
				credentialHandle = null;
			}
			else
			{
				// On the uncached path this instance owns both handles; it frees them and sets the
				// fields to null.
				SecurityContextHelper.ReleaseHandles(ref credentialHandle, ref this.contextHandle);
			}
		}

		/*-----------------------------------------------------------------------*/
		public void SetCredentials(string userName, string domain, string password)
		{
			// These values are only stored here. PrepareContext reads them for the cache key and
			// for AcquireCredentials, so this must be called first.
			this.userName = userName;
			this.password = password;
			this.domain = domain;
		}


		/*-----------------------------------------------------------------------*/
		public static void SetCachingEnabled(bool enabled)
		{
			cachingEnabled = enabled;
		}


		/*-----------------------------------------------------------------------*/
		public static bool IsCachingEnabled()
		{
			bool result = cachingEnabled;
			return result;
		}


		/*-----------------------------------------------------------------------*/
		public static void PurgeExpiredTokens()
		{
			tokenCache.RemoveExpired();
		}


		/*-----------------------------------------------------------------------*/
		public static int GetTokenLifetime()
		{
			int result = tokenLifetime;
			return result;
		}


		/*-----------------------------------------------------------------------*/
		public static void SetTokenLifetime(int lifetime)
		{
			tokenLifetime = lifetime;
		}


		/*-----------------------------------------------------------------------*/
		public void PrepareContext(string target, bool option)
		{
			// Recorded even when both handles already exist, in which case nothing else happens.
			targetName = target;

			if (credentialHandle == null)
			{
				if (cachingEnabled)
				{
					// The lookup key comes from the stored user name, the domain and this target,
					// and only a token that is still valid is returned.
					cachedToken = tokenCache.FindToken(userName, domain, targetName);
					if (cachedToken != null)
					{
						// Counts this client as a holder, so RemoveExpired keeps the token while
						// it is in use.
						cachedToken.Acquire();
						credentialHandle = cachedToken.GetCredentialHandle();

						// A fresh empty context handle makes both fields non-null. The acquire
						// check below and the one in Authenticate are then skipped, and the cached
						// credential is reused.
						this.contextHandle = new nsoftware.Sys.Internal.Public.SecHandle();
						return;
					}
				}
			}

			if (credentialHandle == null || this.contextHandle == null)
			{
				// Both handles are passed by reference to be filled; handles acquired here are not
				// shared through the cache.
				SecurityContextHelper.AcquireCredentials(target, securityPackage, userName, domain, password, option, ref credentialHandle, ref this.contextHandle);
			}
		}

		/*-----------------------------------------------------------------------*/
		public string GetAuthenticatedUser()
		{
			string name;
			// With no context there is no authenticated user, so an empty string is returned
			// without a query.
			if (this.contextHandle != null)
			{
				// Kerberos contexts are read through QueryNameAttributes with attribute 13u; other
				// packages go through SECPKG_ATTR_NAMES.
				if (IsKerberos())
				{
					name = GetNativeUserName();
				}
				else
				{
					name = GetContextUserName();
				}
			}
			else
			{
				name = "";
			}
			return name;
		}


		/*-----------------------------------------------------------------------*/
		public IntPtr GetAccessToken()
		{
			IntPtr token;
			IntPtr result;
			if (this.contextHandle != null)
			{
				token = IntPtr.Zero;
				// On success the token is a handle the caller owns and should pass to
				// CloseTokenHandle.
				int status = nsoftware.Sys.Internal.Public.SecurityBase.QuerySecurityContextToken(this.contextHandle, out token);

				// Any status other than SEC_E_OK throws, with the status printed as eight hex
				// digits, so a status of -1 appears as FFFFFFFF.
				if (status != nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
				{
					string errorMessage = string.Format("Error consuming security token ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage());
					throw new SystemException(errorMessage);
				}

				result = token;
			}
			else
			{
				result = IntPtr.Zero;
			}
			return result;
		}


		/*-----------------------------------------------------------------------*/
		public void CloseTokenHandle(IntPtr token)
		{
			// Ignores IntPtr.Zero, so the value GetAccessToken returns when there is no context
			// can be passed back without a native call.
			if (token != IntPtr.Zero)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.CloseHandle(token);
			}
		}

		/*-----------------------------------------------------------------------*/
		public bool Authenticate(string target, bool flag, bool option, byte[] inputToken, out byte[] outputToken)
		{
			outputToken = null;

			// The context is prepared only when a handle is missing, so later rounds of a
			// multi-step exchange reuse the existing handles.
			if (credentialHandle == null || this.contextHandle == null)
			{
				PrepareContext(target, option);
			}
			// Both handles are passed by reference so the negotiation can replace them; the return
			// value and outputToken come from Negotiate.
			bool result = this.Negotiate(this.securityPackage, target, flag, inputToken, option, ref credentialHandle, ref this.contextHandle, out outputToken);
			return result;
		}

		/*-----------------------------------------------------------------------*/
		public byte[] GetSignature(byte[] data)
		{
			// Signs with sequence number 0, the same number VerifyData passes when checking.
			byte[] result = SignData(data, 0);
			return result;
		}

		/*-----------------------------------------------------------------------*/
		public void VerifyData(byte[] data, byte[] signature)
		{
			VerifySignature(data, 0, signature);
		}

		/*-----------------------------------------------------------------------*/
		public string QueryDomainController(string domainName)
		{
			IntPtr infoPointer = IntPtr.Zero;
			uint status;
			string errorMessage;
			DomainControllerInfo info;
			string result;
			try
			{
				// The first try passes domainName as the first argument. Any nonzero status
				// triggers a retry with every name null, and only a second failure throws.
				status = DsGetDcName(domainName, null, IntPtr.Zero, null, nsoftware.Sys.Internal.Public.SecurityBase.DS_RETURN_DNS_NAME, out infoPointer);
				if (status != 0)
				{
					status = DsGetDcName(null, null, IntPtr.Zero, null, nsoftware.Sys.Internal.Public.SecurityBase.DS_RETURN_DNS_NAME, out infoPointer);
				}

				if (status != 0)
				{
					errorMessage = string.Format("Could not query for the Domain Controller information ({0:X8}): {1}", status, QosNativeInterop.FormatWin32Error((int)status));

					throw new SystemException(errorMessage);
				}

				// Copies the native structure into managed memory before the finally block frees
				// the buffer.
				info = (DomainControllerInfo)Marshal.PtrToStructure(infoPointer, typeof(DomainControllerInfo));
				result = info.f;
			}
			finally
			{
				// Frees the buffer on both the return path and the throw path.
				if (infoPointer != IntPtr.Zero)
				{
					NetApiBufferFree(infoPointer);
				}
			}
			return result;
		}

		/*-----------------------------------------------------------------------*/
		internal unsafe byte[] SignData(byte[] data, uint sequenceNumber)
		{
			nsoftware.Sys.Internal.Public.SecBufferDesc bufferDesc;
			nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[2];

			/* because we have fixed size variables in the structures used by SSPI
			   we must allocate outside the fixed block so the addresses remain stable */
			byte[] signature = null;
			// Offers 16384 bytes for the signature; MakeSignature reports the length it actually
			// wrote in buffers[1].cbBuffer.
			byte[] signatureBuffer = new byte[0x4000];

			fixed (nsoftware.Sys.Internal.Public.SecBuffer* buffersPointer = buffers)
			{
				fixed (byte* dataPointer = data)
				{
					fixed (byte* signaturePointer = signatureBuffer)
					{
						/* Two buffers; the message, and the output buffer to write the signature into */
						buffers[0] = new nsoftware.Sys.Internal.Public.SecBuffer();
						buffers[0].pvBuffer = dataPointer;
						// data must not be null, because data.Length would throw. An empty array
						// pins as a null pointer with length 0.
						buffers[0].cbBuffer = data.Length;
						buffers[0].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_DATA;

						buffers[1] = new nsoftware.Sys.Internal.Public.SecBuffer();
						buffers[1].pvBuffer = signaturePointer;
						buffers[1].cbBuffer = signatureBuffer.Length;
						buffers[1].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_TOKEN;

						bufferDesc.cBuffers = 2;
						bufferDesc.pBuffers = buffersPointer;
						bufferDesc.ulVersion = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_VERSION;

						/* Make the call */
						int status = nsoftware.Sys.Internal.Public.SecurityBase.MakeSignature(this.contextHandle, 0, &bufferDesc, sequenceNumber);
						string errorMessage;

						/* Check the status of the operation */
						if (status < nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
						{
							errorMessage = string.Format("Error Signing Data ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage());
							throw new SystemException(errorMessage);
						}

						// Trims the result to the written length, so a 28-byte signature yields a
						// 28-byte array rather than the whole 16384-byte buffer.
						signature = new byte[buffers[1].cbBuffer];
						Array.Copy(signatureBuffer, 0, signature, 0, signature.Length);

						/* Return our output buffer */
						return signature;
					}
				}
			}
		}

		/*-----------------------------------------------------------------------*/
		internal unsafe void VerifySignature(byte[] data, uint sequenceNumber, byte[] signature)
		{
			nsoftware.Sys.Internal.Public.SecBufferDesc bufferDesc;
			nsoftware.Sys.Internal.Public.SecBuffer[] buffers = new nsoftware.Sys.Internal.Public.SecBuffer[2];

			fixed (nsoftware.Sys.Internal.Public.SecBuffer* buffersPointer = buffers)
			{
				fixed (byte* dataPointer = data, signaturePointer = signature)
				{
					/* Two buffers; the signed message from the user, and the signature we are checking they have */
					buffers[0] = new nsoftware.Sys.Internal.Public.SecBuffer();
					buffers[0].pvBuffer = dataPointer;
					buffers[0].cbBuffer = data.Length;
					buffers[0].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_DATA;

					buffers[1] = new nsoftware.Sys.Internal.Public.SecBuffer();
					buffers[1].pvBuffer = signaturePointer;
					buffers[1].cbBuffer = signature.Length;
					buffers[1].BufferType = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_TOKEN;

					bufferDesc.cBuffers = 2;
					bufferDesc.pBuffers = buffersPointer;
					bufferDesc.ulVersion = nsoftware.Sys.Internal.Public.SecurityBase.SECBUFFER_VERSION;

					/* Arguments */
					uint qualityOfProtection = 0;

					/* Make the call */
					int status = nsoftware.Sys.Internal.Public.SecurityBase.VerifySignature(this.contextHandle, &bufferDesc, sequenceNumber, ref qualityOfProtection);
					string errorMessage;

					/* Check the status of the operation */
					if (status < nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
					{
						// A status below SEC_E_OK throws, so returning normally means the check
						// passed; the quality of protection value that comes back is not used.
						errorMessage = string.Format("Error Verifying Signature ({0:X8}): {1}", status, QosNativeInterop.GetLastErrorMessage());
						throw new SystemException(errorMessage);
					}
				}
			}
		}

		/*-----------------------------------------------------------------------*/
		private unsafe int QueryNameAttributes(nsoftware.Sys.Internal.Public.SecHandle context, uint attribute, ref NameAttributes names)
		{
			// Pins the caller's struct so QueryContextAttributes writes straight into it, and the
			// filled fields are visible through the ref parameter.
			fixed (NameAttributes* namesPointer = &names)
			{
				int status = nsoftware.Sys.Internal.Public.SecurityBase.QueryContextAttributes(context, attribute, namesPointer);
				return status;
			}
		}
		/*-----------------------------------------------------------------------*/
		private unsafe int QueryUserNameAttribute(nsoftware.Sys.Internal.Public.SecHandle context, uint attribute, ref UserNameAttribute userNameAttribute)
		{
			fixed (UserNameAttribute* attributePointer = &userNameAttribute)
			{
				int status = nsoftware.Sys.Internal.Public.SecurityBase.QueryContextAttributes(context, attribute, attributePointer);
				return status;
			}
		}

		/*-----------------------------------------------------------------------*/
		private unsafe string GetNativeUserName()
		{
			NameAttributes names;

			names = new NameAttributes();
			int status = QueryNameAttributes(this.contextHandle, 13u, ref names);
			string errorMessage, name;

			// Throws on any status other than SEC_E_OK before any returned buffer is touched.
			if (status != nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
			{
				errorMessage = string.Format("Could not query for authenticated user name ({0:X8}): {1}", status, QosNativeInterop.FormatWin32Error(status));
				throw new SystemException(errorMessage);
			}

			try
			{
				if (names.U != IntPtr.Zero)
				{
					name = Marshal.PtrToStringAnsi((IntPtr)names.U);
					return name;
				}
			}
			finally
			{
				// The finally block frees each non-zero pointer the query returned, including on
				// the early return, because PtrToStringAnsi has already copied the string.
				if (names.U != IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(((IntPtr)names.U).ToPointer());
				}

				if (names.M != IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(((IntPtr)names.M).ToPointer());
				}
			}

			// Reached only when names.U is zero, giving an empty name.
			name = "";
			return name;
		}

		/*-----------------------------------------------------------------------*/
		private unsafe string GetContextUserName()
		{
			UserNameAttribute userNameAttribute;
			userNameAttribute = new UserNameAttribute();
			int status = QueryUserNameAttribute(this.contextHandle, nsoftware.Sys.Internal.Public.SecurityBase.SECPKG_ATTR_NAMES, ref userNameAttribute);
			string errorMessage, name;

			if (status != nsoftware.Sys.Internal.Public.SecurityBase.SEC_E_OK)
			{
				errorMessage = string.Format("Could not query for authenticated user name ({0:X8}): {1}", status, QosNativeInterop.FormatWin32Error(status));
				throw new SystemException(errorMessage);
			}

			// Follows the same pattern as GetNativeUserName, but with a single returned pointer to
			// free.
			try
			{
				if (userNameAttribute.U != IntPtr.Zero)
				{
					name = Marshal.PtrToStringAnsi((IntPtr)userNameAttribute.U);
					return name;
				}
			}
			finally
			{
				if (userNameAttribute.U != IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(((IntPtr)userNameAttribute.U).ToPointer());
				}
			}

			name = "";
			return name;
		}


		/*-----------------------------------------------------------------------*/
		private static bool cachingEnabled = false;
		/// <summary>
		/// Shared by all instances. PurgeExpiredTokens removes and frees every entry no client
		/// holds, whether it has expired or not.
		/// </summary>
		private static TokenCache tokenCache = new TokenCache();
		/// <summary>
		/// The default GetTokenLifetime returns until SetTokenLifetime replaces it.
		/// </summary>
		private static int tokenLifetime = 3600;

	}
}
