using System.Collections;

namespace ZipOpsc
{
	/// <summary>The fields TarArchiver keeps in its holder state.</summary>
	internal sealed class ArchiveState
	{
		internal bool KeepOpen;
		internal long LastModified;
		internal ArrayList TempFiles;
	}
}
