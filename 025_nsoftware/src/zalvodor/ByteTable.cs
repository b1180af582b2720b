namespace zalvodor
{
	using System;
	using System.Runtime.InteropServices;
	using nsoftware.Sys.Internal.Public;

	/// <summary>
	/// An SSPI (NTLM, Kerberos, Negotiate) security context: its credentials and context handles,
	/// the target, user, domain and password it authenticates with, and the cache entry its
	/// credentials came from. The static members run the same steps on
	/// handles that the caller keeps (SystemNTLM).
	/// </summary>
	internal class ByteTable : SecurityBase, IDisposable
	{
		internal SecHandle credentials;
		internal SecHandle context;
		internal string target;
		internal string user;
		internal string password;
		internal string domain;
		internal ContextEntry cacheEntry;

		private const uint SECBUFFER_CHANNEL_BINDINGS = 14;
		private const uint SignOnlyQuality = 0x80000001;

		[DllImport("secur32.dll")]
		private static extern unsafe int QueryCredentialsAttributes(SecHandle phCredential, uint ulAttribute, void* pBuffer);

		/// <summary>
		/// SEC_WINNT_AUTH_IDENTITY (ANSI): explicit user, domain and password.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct AuthIdentity
		{
			public string User;
			public int UserLength;
			public string Domain;
			public int DomainLength;
			public string Password;
			public int PasswordLength;
			public int Flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct ContextSizes
		{
			public int cbMaxToken;
			public int cbMaxSignature;
			public int cbBlockSize;
			public int cbSecurityTrailer;
		}

		public virtual void Dispose()
		{
			FreeHandles(ref credentials, ref context);
		}

		private static bool IsEmpty(SecHandle handle)
		{
			return handle.dwLower == IntPtr.Zero && handle.dwUpper == IntPtr.Zero;
		}

		/// <summary>
		/// Deletes the context, then frees the credentials; both end up null. A handle still empty
		/// (its acquisition failed or never ran) holds nothing to release.
		/// </summary>
		internal static void FreeHandles(ref SecHandle credentials, ref SecHandle context)
		{
			if (context != null)
			{
				if (!IsEmpty(context)) DeleteSecurityContext(context);
				context = null;
			}
			if (credentials != null)
			{
				if (!IsEmpty(credentials)) FreeCredentialsHandle(credentials);
				credentials = null;
			}
		}

		/// <summary>
		/// Acquires credentials of the package, inbound for a server and outbound for a client:
		/// the given user's when one is set, else the logged-on user's; the context starts empty.
		/// </summary>
		internal static unsafe void m(string target, string package, string user, string domain, string password, bool serverSide, ref SecHandle credentials, ref SecHandle context)
		{
			credentials = new SecHandle();
			context = new SecHandle();
			IntPtr identity = IntPtr.Zero;
			ulong expiry = 0;
			try
			{
				if (!string.IsNullOrEmpty(user))
				{
					AuthIdentity value = new AuthIdentity();
					value.User = user;
					value.UserLength = user.Length;
					value.Domain = domain;
					value.DomainLength = domain == null ? 0 : domain.Length;
					value.Password = password;
					value.PasswordLength = password == null ? 0 : password.Length;
					// SEC_WINNT_AUTH_IDENTITY_ANSI
					value.Flags = 1;
					identity = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AuthIdentity)));
					Marshal.StructureToPtr(value, identity, false);
				}
				int status = AcquireCredentialsHandle(null, package, serverSide ? 1u : 2u, null, (void*)identity, 0, 0, credentials, &expiry);
				if (status != SEC_E_OK)
				{
					throw new SystemException(string.Format("Could not acquire credentials ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
				}
			}
			finally
			{
				if (identity != IntPtr.Zero)
				{
					Marshal.DestroyStructure(identity, typeof(AuthIdentity));
					Marshal.FreeHGlobal(identity);
				}
			}
		}

		/// <summary>
		/// One step of the token exchange: the input token (empty on a client's first step) goes
		/// in, the token for the peer comes out. Returns true once the context is complete.
		/// </summary>
		internal static unsafe bool Step(string target, bool withDelegation, byte[] input, bool serverSide, int flags, SecHandle credentials, SecHandle context, SecHandle schannelContext, bool extendedProtection, out byte[] output)
		{
			// Mutual authentication, replay and sequence detection, confidentiality.
			uint requirements = (uint)flags | 2 | 4 | 8 | 16 | (withDelegation ? 1u : 0u);
			byte[] outputToken = new byte[0x4000];
			SecBuffer[] inputBuffers = new SecBuffer[2];
			SecBuffer outputBuffer = default(SecBuffer);
			SecPkgContext_Bindings bindings = default(SecPkgContext_Bindings);
			if (extendedProtection && schannelContext != null)
			{
				// SECPKG_ATTR_UNIQUE_BINDINGS
				QueryContextAttributes(schannelContext, 25, &bindings);
			}
			uint attributes = 0;
			ulong expiry = 0;
			bool first = IsEmpty(context);
			int status;
			fixed (byte* inputPointer = input, outputPointer = outputToken)
			{
				fixed (SecBuffer* inputBuffersPointer = inputBuffers)
				{
					inputBuffers[0].pvBuffer = inputPointer;
					inputBuffers[0].cbBuffer = input == null ? 0 : input.Length;
					inputBuffers[0].BufferType = SECBUFFER_TOKEN;
					inputBuffers[1].pvBuffer = (byte*)bindings.Bindings;
					inputBuffers[1].cbBuffer = (int)bindings.BindingsLength;
					inputBuffers[1].BufferType = SECBUFFER_CHANNEL_BINDINGS;
					SecBufferDesc inputDescription = default(SecBufferDesc);
					inputDescription.ulVersion = SECBUFFER_VERSION;
					inputDescription.cBuffers = bindings.Bindings == null ? 1u : 2u;
					inputDescription.pBuffers = inputBuffersPointer;
					outputBuffer.pvBuffer = outputPointer;
					outputBuffer.cbBuffer = outputToken.Length;
					outputBuffer.BufferType = SECBUFFER_TOKEN;
					SecBufferDesc outputDescription = default(SecBufferDesc);
					outputDescription.ulVersion = SECBUFFER_VERSION;
					outputDescription.cBuffers = 1;
					outputDescription.pBuffers = &outputBuffer;
					if (serverSide)
					{
						status = AcceptSecurityContext(credentials, first ? null : context, &inputDescription, requirements, SECURITY_NATIVE_DREP, context, &outputDescription, ref attributes, ref expiry);
					}
					else
					{
						SecBufferDesc* inputPointerDescription = (input == null || input.Length == 0) ? null : &inputDescription;
						status = InitializeSecurityContext(credentials, first ? null : context, target, requirements, 0, SECURITY_NATIVE_DREP, inputPointerDescription, 0, context, &outputDescription, ref attributes, ref expiry);
					}
				}
			}
			if (status < SEC_E_OK)
			{
				throw new SystemException(string.Format("Could not initialize security context ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
			}
			output = new byte[outputBuffer.cbBuffer];
			Array.Copy(outputToken, output, output.Length);
			return status == SEC_E_OK;
		}

		internal static byte[] GetAuthenticationToken(string package, string remoteHost, string userName, string domainName, string password, byte[] input, bool serverSide, ref SecHandle credentials, ref SecHandle context, ref SecHandle schannelContext, bool extendedProtection, int flags)
		{
			if (credentials == null || context == null)
			{
				m(remoteHost, package, userName, domainName, password, serverSide, ref credentials, ref context);
			}
			byte[] output;
			Step(remoteHost, false, input, serverSide, flags, credentials, context, schannelContext, extendedProtection, out output);
			return output;
		}

		internal bool AcquireAndStep(string package, string target, bool withDelegation, byte[] input, bool serverSide, ref SecHandle credentials, ref SecHandle context, out byte[] output)
		{
			if (credentials == null || context == null)
			{
				m(target, package, user, domain, password, serverSide, ref credentials, ref context);
			}
			return Step(target, withDelegation, input, serverSide, 0, credentials, context, null, false, out output);
		}

		/// <summary>
		/// Seals (or, with signOnly, signs) the message: the security token, the data and the
		/// padding, one after the other.
		/// </summary>
		internal static unsafe byte[] EncryptMessage(SecHandle context, bool signOnly, byte[] message, int sequenceNumber)
		{
			ContextSizes sizes;
			// SECPKG_ATTR_SIZES
			int status = QueryContextAttributes(context, 0, &sizes);
			if (status < SEC_E_OK)
			{
				throw new SystemException(string.Format("Error encrypting data ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
			}
			byte[] token = new byte[sizes.cbSecurityTrailer];
			byte[] data = (byte[])message.Clone();
			byte[] padding = new byte[sizes.cbBlockSize];
			SecBuffer[] buffers = new SecBuffer[3];
			fixed (byte* tokenPointer = token, dataPointer = data, paddingPointer = padding)
			{
				fixed (SecBuffer* buffersPointer = buffers)
				{
					buffers[0].pvBuffer = tokenPointer;
					buffers[0].cbBuffer = token.Length;
					buffers[0].BufferType = SECBUFFER_TOKEN;
					buffers[1].pvBuffer = dataPointer;
					buffers[1].cbBuffer = data.Length;
					buffers[1].BufferType = SECBUFFER_DATA;
					buffers[2].pvBuffer = paddingPointer;
					buffers[2].cbBuffer = padding.Length;
					buffers[2].BufferType = SECBUFFER_PADDING;
					SecBufferDesc description = default(SecBufferDesc);
					description.ulVersion = SECBUFFER_VERSION;
					description.cBuffers = 3;
					description.pBuffers = buffersPointer;
					status = SecurityBase.EncryptMessage(context, signOnly ? SignOnlyQuality : 0u, &description, (uint)sequenceNumber);
				}
			}
			if (status < SEC_E_OK)
			{
				throw new SystemException(string.Format("Error encrypting data ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
			}
			byte[] output = new byte[buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer];
			Array.Copy(token, output, buffers[0].cbBuffer);
			Array.Copy(data, 0, output, buffers[0].cbBuffer, buffers[1].cbBuffer);
			Array.Copy(padding, 0, output, buffers[0].cbBuffer + buffers[1].cbBuffer, buffers[2].cbBuffer);
			return output;
		}

		/// <summary>
		/// Unseals a message made by EncryptMessage; signedOnly tells whether it was only signed.
		/// </summary>
		internal static unsafe byte[] DecryptMessage(SecHandle context, byte[] message, int sequenceNumber, ref bool signedOnly)
		{
			SecBuffer[] buffers = new SecBuffer[2];
			uint quality = 0;
			fixed (byte* messagePointer = message)
			{
				fixed (SecBuffer* buffersPointer = buffers)
				{
					buffers[0].pvBuffer = messagePointer;
					buffers[0].cbBuffer = message.Length;
					buffers[0].BufferType = SECBUFFER_STREAM;
					buffers[1].BufferType = SECBUFFER_DATA;
					SecBufferDesc description = default(SecBufferDesc);
					description.ulVersion = SECBUFFER_VERSION;
					description.cBuffers = 2;
					description.pBuffers = buffersPointer;
					int status = SecurityBase.DecryptMessage(context, &description, (uint)sequenceNumber, ref quality);
					if (status < SEC_E_OK)
					{
						throw new SystemException(string.Format("Error decrypting message data ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
					}
					signedOnly = (quality & SignOnlyQuality) != 0;
					byte[] output = new byte[buffers[1].cbBuffer];
					Marshal.Copy((IntPtr)buffers[1].pvBuffer, output, 0, output.Length);
					return output;
				}
			}
		}

		/// <summary>
		/// The user name the context authenticated (SECPKG_ATTR_NAMES).
		/// </summary>
		internal static unsafe string QueryContextAttributeNames(SecHandle context)
		{
			SecPkgContext_Names names = new SecPkgContext_Names();
			int status = QueryContextAttributes(context, SECPKG_ATTR_NAMES, &names);
			return TakeName(status, names.sUserName);
		}

		/// <summary>
		/// The user name the credentials belong to (SECPKG_CRED_ATTR_NAMES).
		/// </summary>
		internal static unsafe string QueryCredentialsAttributeNames(SecHandle credentials)
		{
			SecPkgContext_Names names = new SecPkgContext_Names();
			int status = QueryCredentialsAttributes(credentials, 1, &names);
			return TakeName(status, names.sUserName);
		}

		private static unsafe string TakeName(int status, IntPtr name)
		{
			if (status != SEC_E_OK)
			{
				throw new SystemException(string.Format("Could not query for user name ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
			}
			if (name == IntPtr.Zero) return "";
			string text = Marshal.PtrToStringAnsi(name);
			FreeContextBuffer(name.ToPointer());
			return text;
		}

		/// <summary>
		/// The signature of the data (MakeSignature).
		/// </summary>
		internal unsafe object D(byte[] data, uint sequenceNumber)
		{
			byte[] signature = new byte[0x4000];
			SecBuffer[] buffers = new SecBuffer[2];
			fixed (byte* dataPointer = data, signaturePointer = signature)
			{
				fixed (SecBuffer* buffersPointer = buffers)
				{
					SecBufferDesc description = Describe(buffersPointer, dataPointer, data.Length, signaturePointer, signature.Length);
					int status = MakeSignature(context, 0, &description, sequenceNumber);
					if (status < SEC_E_OK)
					{
						throw new SystemException(string.Format("Error signing data ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
					}
				}
			}
			Array.Resize(ref signature, buffers[1].cbBuffer);
			return signature;
		}

		/// <summary>
		/// Checks the signature of the data (VerifySignature); throws when it does not match.
		/// </summary>
		internal unsafe void O(byte[] data, uint sequenceNumber, byte[] signature)
		{
			SecBuffer[] buffers = new SecBuffer[2];
			uint quality = 0;
			fixed (byte* dataPointer = data, signaturePointer = signature)
			{
				fixed (SecBuffer* buffersPointer = buffers)
				{
					SecBufferDesc description = Describe(buffersPointer, dataPointer, data.Length, signaturePointer, signature.Length);
					int status = VerifySignature(context, &description, sequenceNumber, ref quality);
					if (status < SEC_E_OK)
					{
						throw new SystemException(string.Format("Error verifying signature ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
					}
				}
			}
		}

		private static unsafe SecBufferDesc Describe(SecBuffer* buffers, byte* data, int dataLength, byte* signature, int signatureLength)
		{
			buffers[0].pvBuffer = data;
			buffers[0].cbBuffer = dataLength;
			buffers[0].BufferType = SECBUFFER_DATA;
			buffers[1].pvBuffer = signature;
			buffers[1].cbBuffer = signatureLength;
			buffers[1].BufferType = SECBUFFER_TOKEN;
			SecBufferDesc description = default(SecBufferDesc);
			description.ulVersion = SECBUFFER_VERSION;
			description.cBuffers = 2;
			description.pBuffers = buffers;
			return description;
		}
	}
}
