namespace QuadeRix
{
	/// <summary>The writer a feed handler renders its items with and the operation it describes.</summary>
	internal sealed class FeedWriterState
	{
		internal IProgressHandler Writer;

		internal OperationInfo Operation;
	}
}
