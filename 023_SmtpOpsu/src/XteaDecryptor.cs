using System.Net;

namespace SmtpOpsu
{
	internal sealed class XteaDecryptor
	{
		internal static IPAddress[] ResolveHostAddresses<T0>(T0 a, int c, int d) where T0 : class
		{
			return Dns.GetHostAddresses(a as string);
		}
	}
}
