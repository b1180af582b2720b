namespace QuadeRix
{
	/// <summary>Holds a block of bytes for a parse state.</summary>
	internal sealed class DataHolder
	{
		internal byte[] Data;
	}
}
