using System.IO;
using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// The body of a request as a stream.
	/// </summary>
	internal static class RequestCaster
	{
		internal static Stream GetInputStream<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).InputStream;
		}
	}
}
