namespace ZipOpsc
{
	/// <summary>The file holder of ArchiveStream (file, the random-access file it reads): a struct, as
	/// ArchiveStream uses it without making one.</summary>
	internal sealed class CryptoTransforms
	{
		internal struct StreamHolder
		{
			internal RandomAccessFile file;
		}
	}
}
