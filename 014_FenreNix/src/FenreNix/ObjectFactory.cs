namespace FenreNix
{
	/// <summary>
	/// Creates an object of a type found by name.
	/// </summary>
	internal static class ObjectFactory
	{
		internal static object CreateInstance<T0>(T0 type, int key1, char key2) where T0 : System.Type {
			return System.Activator.CreateInstance(type);
		}
	}
}
