namespace QuadeRix
{
	/// <summary>Holds settings ZipArchiver keeps in its options field.</summary>
	internal sealed class ZipArchiverOptions
	{
		/// <summary>The dictionary size (position), the sub-allocator size (length) and whether the archive closes after compressing (found).</summary>
		internal sealed class ScanState
		{
			internal int position;
			internal int length;
			internal bool found;
		}
	}
}
