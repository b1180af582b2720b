using System.Net;

namespace AS2Connector34y
{
	internal sealed class ProxyAwareEncoder : ConditionalEncoder
	{
		public ProxyAwareEncoder()
		{
		}

		internal static System.Net.WebHeaderCollection GetRequestHeaders<T0>(T0 request, char key, int salt) where T0 : System.Net.WebRequest
		{
			return request.Headers;
		}

		internal static System.Net.WebProxy GetSystemProxy(int key, char salt)
		{
			return System.Net.WebProxy.GetDefaultProxy();
		}
	}
}
