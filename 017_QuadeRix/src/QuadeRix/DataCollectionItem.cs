namespace QuadeRix
{
	/// <summary>
	/// SelectionParameter's fields: its name (k), title (kpn) and count (M).
	/// </summary>
	internal sealed class DataCollectionItem
	{
		internal TextBuffer2 k;
		internal TextBuffer2 kpn;
		internal int M;
	}
}
