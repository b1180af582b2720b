using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Holds the session state NtlmAuthenticator keeps in its sessionState field.</summary>
	internal sealed class NtlmState
	{
		/// <summary>
		/// The user, the charset of the negotiate strings, the server sealing key, the
		/// sealing transforms of the server and of the client, and the SSPI credentials handle.
		/// </summary>
		internal sealed class NtlmSessionState
		{
			internal string User;
			internal string Charset;
			internal byte[] ServerSealingKey;
			internal ICryptoTransform ServerSealer;
			internal ICryptoTransform ClientSealer;
			internal object CredentialsHandle;
		}
	}
}
