namespace DbOperations
{
	/// <summary>
	/// Where a stream stands.
	/// </summary>
	internal static class CollectionWrapper
	{
		internal static long O(System.IO.Stream stream, int reserved1, int reserved2)
		{
			return stream.Position;
		}
	}
}
