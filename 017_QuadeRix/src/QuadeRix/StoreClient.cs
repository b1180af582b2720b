namespace QuadeRix
{
	/// <summary>
	/// Holds BerCodec2's element state (StateHolder): the element index it has reached and the
	/// buffer an encoding is written to.
	/// </summary>
	internal static class StoreClient
	{
		internal sealed class StateHolder
		{
			internal int Index;
			internal StreamBuffer Target;
		}
	}
}
