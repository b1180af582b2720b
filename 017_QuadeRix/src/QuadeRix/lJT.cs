using System.Web.Caching;

namespace QuadeRix
{
	/// <summary>
	/// An entry of the application cache, by its key.
	/// </summary>
	internal static class lJT
	{
		internal static object Q<T0, T1>(T0 cache, T1 key, int key1, int key2) where T0 : class where T1 : class
		{
			return (cache as Cache)[key as string];
		}
	}
}
