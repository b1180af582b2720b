using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// The value of a cookie.
	/// </summary>
	internal static class ValueItem
	{
		internal static string y<T0>(T0 cookie, int key1, int key2) where T0 : class
		{
			return (cookie as System.Web.HttpCookie).Value;
		}
	}
}
