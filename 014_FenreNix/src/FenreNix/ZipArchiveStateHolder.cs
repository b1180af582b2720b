namespace FenreNix
{
	/// <summary>
	/// Holds the state of a ZipArchiveFile.
	/// </summary>
	internal static class ZipArchiveStateHolder
	{
		/// <summary>
		/// y: headers are read leniently; D: saved since the last reset; L: the file's write time
		/// when it was saved.
		/// </summary>
		internal sealed class ArchiveState
		{
			internal bool y;
			internal bool D;
			internal long L;
		}
	}
}
