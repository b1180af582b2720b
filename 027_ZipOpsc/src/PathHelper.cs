using System.IO;
using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// The TAR reader the Scan operation lists an archive with: a facade over the tar worker
	/// (TarArchiver). R sets the input stream, A reads the headers, d() is the entry count; d, Q,
	/// C and l of an index give an entry's name, compressed size, size and last-modified time in
	/// milliseconds since 1970. Concat joins two texts (the tar worker's path and message parts).
	/// </summary>
	internal sealed class PathHelper
	{
		private readonly ITarEvents events;
		private readonly TarArchiver worker = new TarArchiver(null, new object());

		public PathHelper(ITarEvents events)
		{
			this.events = events;
		}

		internal static string Concat<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(first, second);
		}

		internal static string F(string first, string second, int key1, int key2)
		{
			return string.Concat(first, second);
		}

		public void SetInput(Stream stream)
		{
			worker.SetInputSource((ReadStream)stream);
		}

		public void Open()
		{
			try
			{
				worker.Open();
			}
			catch (CodecException error)
			{
				throw new ArchiveException(new ZipException(error.GetCode(), error.Message));
			}
		}

		public int EntryCount()
		{
			return worker.Entries.Count;
		}

		private FileItem Entry(int index)
		{
			return (FileItem)worker.Entries[index];
		}

		public string EntryName(int index)
		{
			return Entry(index).GetName();
		}

		public long CompressedSize(int index)
		{
			return Entry(index).GetTimestamp();
		}

		public long DecompressedSize(int index)
		{
			return Entry(index).GetSize();
		}

		public long LastModifiedMillis(int index)
		{
			return DateTimeConverter.ToUnixMilliseconds(Entry(index).GetModifiedTime());
		}
	}
}
