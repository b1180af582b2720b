using nsoftware.Sys.Internal.Public;

namespace shared30l
{
	/// <summary>
	/// The NTLM or Negotiate exchange of a connection through an authenticating proxy, run by the
	/// system security provider: Authenticate gives the next token, Seal and Unseal wrap messages
	/// in the context it built. (The fuller 019_shared30l/src/shared30l/NtlmAuthenticator.cs also
	/// builds the NTLM messages itself; it waits for its part's gaps.)
	/// </summary>
	internal sealed class NtlmAuthenticator
	{
		private bool useNegotiate;
		private SecHandle credentialHandle;
		private SecHandle contextHandle;

		public NtlmAuthenticator(bool useNegotiate, bool useSspi)
		{
			this.useNegotiate = useNegotiate;
		}

		~NtlmAuthenticator()
		{
			if (credentialHandle != null || contextHandle != null)
			{
				SystemNTLM.FreeHandles(ref credentialHandle, ref contextHandle);
			}
		}

		/// <summary>
		/// An empty token starts a new exchange. When the domain is empty, a user given as
		/// "DOMAIN\name" is split at the last backslash.
		/// </summary>
		public byte[] Authenticate(string package, string user, string domain, string password, string target, byte[] token)
		{
			int index = user.LastIndexOf('\\');
			if (domain.Length == 0 && index > -1)
			{
				domain = user.Substring(0, index);
				user = user.Substring(index + 1);
			}
			if (token.Length == 0 && (credentialHandle != null || contextHandle != null))
			{
				SystemNTLM.FreeHandles(ref credentialHandle, ref contextHandle);
			}
			return SystemNTLM.GetAuthenticationToken(useNegotiate ? "Negotiate" : package, target, user, domain, password, token, false, ref credentialHandle, ref contextHandle);
		}

		public byte[] Seal(byte[] data, int sequence, bool signOnly)
		{
			return SystemNTLM.EncryptMessage(contextHandle, signOnly, data, sequence);
		}

		/// <summary>
		/// The first element of state receives whether the message was only signed.
		/// </summary>
		public byte[] Unseal(byte[] data, int sequence, bool[] state)
		{
			return SystemNTLM.DecryptMessage(contextHandle, data, sequence, ref state[0]);
		}
	}
}
