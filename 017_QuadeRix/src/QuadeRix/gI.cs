using System.Collections.Specialized;
using System.Web.SessionState;

namespace QuadeRix
{
	/// <summary>
	/// The names of the values a session holds.
	/// </summary>
	internal static class gI
	{
		internal static NameObjectCollectionBase.KeysCollection d<T0>(T0 session, int key1, int key2) where T0 : class
		{
			return (session as System.Web.SessionState.HttpSessionState).Keys;
		}
	}
}
