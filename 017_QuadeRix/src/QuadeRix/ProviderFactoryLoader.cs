using System.Data.Common;

namespace QuadeRix
{
	/// <summary>Finds the ADO.NET provider factory registered under an invariant name; the keys are not used.</summary>
	internal static class ProviderFactoryLoader
	{
		internal static object I<T0>(T0 providerName, int key1, int key2) where T0 : class
		{
			return DbProviderFactories.GetFactory((string)(object)providerName);
		}

		internal static object GetFactory<T0>(T0 providerName, int key1, int key2) where T0 : class
		{
			return DbProviderFactories.GetFactory((string)(object)providerName);
		}
	}
}
