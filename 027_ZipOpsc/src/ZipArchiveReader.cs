using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// The ZIP file reader of the archive engine (FenreNix.ZipArchiveFile) under the names of this
	/// part's callers: Reader is the archive's stream, entryContext its file (for cutting it back), updateWriter the
	/// writer of an archive opened for update, Close closes the archive, ReadUInt16Le reads a
	/// little-endian 16-bit value.
	/// </summary>
	internal class ZipArchiveReader : ZipArchiveFile
	{
		internal IUpdateWriter updateWriter;
		internal EntryContext entryContext;

		public ZipArchiveReader() : this(null)
		{
		}

		public ZipArchiveReader(IChunkWriter handler) : base(handler)
		{
		}

		internal HybridStream Reader
		{
			get { return ArchiveStream; }
		}

		public virtual void Close()
		{
			Close2();
		}

		internal static int ReadUInt16Le(byte[] data, int offset)
		{
			return ReadShortAt(data, offset);
		}
	}

	/// <summary>The writer of an archive opened for update; S starts writing at the position set by WriteLong.</summary>
	internal interface IUpdateWriter : IRecordWriter
	{
		void S();
	}
}
