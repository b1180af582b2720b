namespace QuadeRix
{
	/// <summary>Reads a named value of an open registry key (null when the key has no such value).</summary>
	internal static class RegistryValueGetter
	{
		internal static object N<T0, T1>(T1 key, T0 name, char key1, char key2) where T0 : class where T1 : class
		{
			return ((Microsoft.Win32.RegistryKey)(object)key).GetValue((string)(object)name);
		}
	}
}
