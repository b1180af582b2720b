namespace ZipOpsc
{
	/// <summary>The file holder of ArchiveStream (s, the random-access file it reads).</summary>
	internal sealed class CryptoTransforms
	{
		internal sealed class StreamHolder
		{
			internal RandomAccessFile s;
		}
	}
}
