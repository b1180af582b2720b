namespace QuadeRix
{
	/// <summary>
	/// A position in a scan: the current item's index and the count (or end) that bounds it.
	/// </summary>
	internal sealed class ScanContext
	{
		internal int ItemIndex;
		internal int ItemCount;
	}
}
