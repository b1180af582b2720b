using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	/// <summary>
	/// NtlmAuthenticator's path through the system security provider (SSPI), over SystemNTLM; the
	/// handles are kept as objects by the caller.
	/// </summary>
	internal static class SecHandleInterop
	{
		/// <summary>Frees the credentials and context handles and clears both.</summary>
		internal static void SyncSecHandles(ref object credentials, ref object context)
		{
			SecHandle credentialHandle = credentials as SecHandle;
			SecHandle contextHandle = context as SecHandle;
			SystemNTLM.FreeHandles(ref credentialHandle, ref contextHandle);
			credentials = null;
			context = null;
		}

		/// <summary>The next token of the exchange; channel is the TLS context bound when extendedProtection is set.</summary>
		internal static byte[] ProcessSecureBytes(string package, string target, string user, string domain, string password, byte[] token, bool serverSide, ref object credentials, ref object context, object channel, bool extendedProtection, int flags)
		{
			SecHandle credentialHandle = credentials as SecHandle;
			SecHandle contextHandle = context as SecHandle;
			SecHandle channelHandle = channel as SecHandle;
			byte[] result = SystemNTLM.GetAuthenticationToken(package, target, user, domain, password, token, serverSide, ref credentialHandle, ref contextHandle, ref channelHandle, extendedProtection, flags);
			credentials = credentialHandle;
			context = contextHandle;
			return result;
		}

		/// <summary>Seals (or, with signOnly, signs) a message.</summary>
		internal static byte[] ConvertHandleArray(object context, bool signOnly, byte[] message, int sequence)
		{
			return SystemNTLM.EncryptMessage(context as SecHandle, signOnly, message, sequence);
		}

		/// <summary>Unseals a message; signedOnly tells whether it was only signed.</summary>
		internal static byte[] InvokeHandleRequest(object context, byte[] message, int sequence, ref bool signedOnly)
		{
			return SystemNTLM.DecryptMessage(context as SecHandle, message, sequence, ref signedOnly);
		}
	}
}
