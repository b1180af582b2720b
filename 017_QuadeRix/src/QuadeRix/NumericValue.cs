using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// The location a response redirects to.
	/// </summary>
	internal static class NumericValue
	{
		internal static string I<T0>(T0 response, int key1, int key2) where T0 : class
		{
			return (response as System.Web.HttpResponse).RedirectLocation;
		}
	}
}
