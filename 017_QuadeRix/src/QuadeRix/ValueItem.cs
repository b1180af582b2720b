using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// A value node of a configuration section (ConfigSection.AddValue, GetValue); y reads the
	/// value of a cookie.
	/// </summary>
	internal sealed class ValueItem : EdiNodeBase
	{
		internal static string y<T0>(T0 cookie, int key1, int key2) where T0 : class
		{
			return (cookie as System.Web.HttpCookie).Value;
		}
	}
}
