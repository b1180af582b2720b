using System.Data.Common;

namespace QuadeRix
{
	/// <summary>
	/// Adds a parameter to a command's parameters and gives its index.
	/// </summary>
	internal static class JsonParser3
	{
		internal static int AddAndGetIndex<T0, T1>(T1 parameters, T0 parameter, int key1, int key2) where T0 : class where T1 : DbParameterCollection
		{
			return parameters.Add(parameter);
		}
	}
}
