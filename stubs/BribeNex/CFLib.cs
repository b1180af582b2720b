// Stand-in for nsoftware.Sys.Internal.Public.CFLib, the component vendor's interop with the macOS
// Security and CFNetwork frameworks (not available from NuGet or Debian), as 023 uses it:
// ClientTrustEvaluate builds the chain of DER certificates (leaf first) and answers as SecTrustEvaluate
// does (1 proceed, 5 recoverable trust failure); GetMacProxy leaves address and port as they are
// (no system proxy is known off macOS).
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.Sys.Internal.Public
{
	internal static class CFLib
	{
		internal static int ClientTrustEvaluate(byte[][] chain)
		{
			X509Chain builder = new X509Chain();
			for (int i = 1; i < chain.Length; i++)
			{
				builder.ChainPolicy.ExtraStore.Add(new X509Certificate2(chain[i]));
			}
			return chain.Length > 0 && builder.Build(new X509Certificate2(chain[0])) ? 1 : 5;
		}

		internal static void GetMacProxy(string url, ref string address, ref int port)
		{
		}
	}
}
