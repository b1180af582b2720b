namespace QuadeRix
{
	/// <summary>
	/// The table a ValueCursor.DecodeState keeps; no shown code sets or reads it, so it holds nothing.
	/// </summary>
	internal sealed class DecodeTable
	{
	}
}
