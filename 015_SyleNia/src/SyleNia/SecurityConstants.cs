/*
 * Holds two integer flag constants and two field-only nested types. CharBuffer wraps a char array,
 * and SspiContext groups state flags, counters, a security handle, a certificate and a session
 * writer so they travel as one object. The static constructor calls
 * AsnResolverElement.RegisterResolver before first use.
 */
#pragma warning disable 1591

namespace SyleNia {
	using System.Windows.Forms;
	using System.Net.Sockets;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.ServiceProcess;


	internal sealed class SecurityConstants
	{
		internal const int FlagNone = 0;
		internal const int FlagSet = 1;
		static SecurityConstants() {
			AsnResolverElement.RegisterResolver();
		}
		internal sealed class CharBuffer {
			internal char[] Chars;
		}
		internal sealed class SspiContext {
			internal bool IsInitialized;
			internal bool IsCompleted;
			internal bool IsEncrypted;
			internal bool IsAuthenticated;
			internal int State;
			internal int Step;
			internal int Offset;
			internal int Length;
			internal nsoftware.Sys.Internal.Public.SecHandle Handle;
			internal X509Certificate3 Credentials;
			internal ITransformWriter Session;
		}
	}
}
