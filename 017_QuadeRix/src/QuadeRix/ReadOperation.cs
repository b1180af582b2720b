namespace QuadeRix
{
	/// <summary>Reads the run-time type of an operation or a stored value.</summary>
	internal static class ReadOperation
	{
		internal static System.Type ResolveType<T0>(T0 value, int key1, int key2)
		{
			return value.GetType();
		}
	}
}
