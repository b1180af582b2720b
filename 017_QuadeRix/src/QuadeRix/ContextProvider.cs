using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// The HTTP context of the request being served on this thread; null outside a web request.
	/// The socket classes (RemoteSocket, MockSocket) derive from this class too.
	/// </summary>
	internal partial class ContextProvider
	{
		internal static HttpContext GetCurrentContext(int key1, int key2)
		{
			return HttpContext.Current;
		}
	}
}
