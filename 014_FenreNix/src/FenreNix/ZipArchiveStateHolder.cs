namespace FenreNix
{
	/// <summary>
	/// Holds the state of a ZipArchiveFile.
	/// </summary>
	internal static class ZipArchiveStateHolder
	{
		/// <summary>
		/// Lenient: headers are read leniently; Saved: saved since the last reset; SavedWriteTicks: the file's write time
		/// when it was saved.
		/// </summary>
		internal sealed class ArchiveState
		{
			internal bool Lenient;
			internal bool Saved;
			internal long SavedWriteTicks;
		}
	}
}
