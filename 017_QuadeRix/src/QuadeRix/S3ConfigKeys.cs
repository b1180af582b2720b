namespace QuadeRix
{
	/// <summary>Holder of ZipArchive3's copy buffer and the file length it last saw.</summary>
	internal sealed class S3ConfigKeys
	{
		internal sealed class ChunkInfo
		{
			internal byte[] Data;
			internal long Offset;
		}
	}
}
