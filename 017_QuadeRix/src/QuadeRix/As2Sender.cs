using System.Net;
using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// Sets the status code of a response, and resolves a host name to its addresses.
	/// </summary>
	internal static class As2Sender
	{
		internal static void SetStatusCode<T0>(T0 response, int code, int key1, int key2) where T0 : class
		{
			(response as System.Web.HttpResponse).StatusCode = code;
		}

		internal static object ResolveHost<T0>(T0 host, int key1, int key2) where T0 : class
		{
			return Dns.GetHostEntry(host as string);
		}
	}
}
