namespace QuadeRix
{
	/// <summary>The writer a feed handler renders its items with (N) and the operation it describes (W).</summary>
	internal sealed class FeedWriterState
	{
		internal IProgressHandler N;

		internal OperationInfo W;
	}
}
