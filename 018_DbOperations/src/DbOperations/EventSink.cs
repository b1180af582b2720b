namespace DbOperations
{
	/// <summary>
	/// The sort direction of an ORDER BY entry.
	/// </summary>
	public enum EventSink
	{
		Ascending,
		Descending
	}
}
