/*
 * Returns the HttpContext of a given HttpApplication, but only once key XOR check equals 96. Any
 * other pair keeps GetContext looping.
 */
using System.Web;

namespace shared30l {
	internal sealed class ApplicationContextAccessor : Asn1ObjectIdentifier
	{
		public ApplicationContextAccessor() : base()
		{
		}
		internal static HttpContext GetContext(HttpApplication application, int key, int check)
		{
			while ((check ^ key) != 96)
			{
			}
			return application.Context;
		}
	}
}
