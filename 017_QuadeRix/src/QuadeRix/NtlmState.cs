using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Holds the session state NtlmAuthenticator keeps in its sessionState field.</summary>
	internal sealed class NtlmState
	{
		/// <summary>
		/// The user (g), the charset of the negotiate strings (K), the server sealing key (u), the
		/// sealing transforms of the server (w) and of the client (ixv), and the SSPI credentials handle (h).
		/// </summary>
		internal sealed class NtlmSessionState
		{
			internal string g;
			internal string K;
			internal byte[] u;
			internal ICryptoTransform w;
			internal ICryptoTransform ixv;
			internal object h;
		}
	}
}
