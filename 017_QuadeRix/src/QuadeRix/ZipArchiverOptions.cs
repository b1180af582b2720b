namespace QuadeRix
{
	/// <summary>Holds settings ZipArchiver keeps in its options field.</summary>
	internal sealed class ZipArchiverOptions
	{
		/// <summary>The dictionary size, the sub-allocator size and whether the archive closes after compressing.</summary>
		internal sealed class CompressSettings
		{
			internal int DictionarySize;
			internal int SubAllocatorSize;
			internal bool CloseArchiveAfterCompress;
		}
	}
}
