using System.IO;
using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// The ZIP reader the Scan operation lists an archive with: a facade over the archive engine's
	/// zip worker (FenreNix.ZipArchive). m sets the input stream, d reads the central directory,
	/// l is the entry count; N, o, C and F give an entry's name, compressed size, size and the
	/// last-modified time in milliseconds since 1970. The worker stores the entry's modified time
	/// in ticks as its Size, its compressed size as its Timestamp and its size as its
	/// CompressedSize (ZipArchive.LoadEntries).
	/// </summary>
	internal sealed class ZipReader
	{
		private readonly IZipEvents events;
		private readonly ZipArchive worker = new ZipArchive(null, new object());

		public ZipReader(IZipEvents events)
		{
			this.events = events;
		}

		internal static bool a<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return Path.HasExtension((string)(object)path);
		}

		internal static void CloseStream<T0>(T0 stream, int key1, int key2) where T0 : Stream
		{
			stream.Close();
		}

		public void m(Stream stream)
		{
			worker.SetInputStream((ReadStream)stream);
		}

		public void d()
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

		public int l()
		{
			return worker.GetEntries().Count;
		}

		private FenreNix.TarEntry Entry(int index)
		{
			return (FenreNix.TarEntry)worker.GetEntries()[index];
		}

		public string N(int index)
		{
			return Entry(index).GetEntryName();
		}

		public long o(int index)
		{
			return Entry(index).GetTimestamp();
		}

		public long C(int index)
		{
			return Entry(index).GetCompressedSize();
		}

		public long F(int index)
		{
			return DateTimeConverter.ToUnixMilliseconds(Entry(index).GetSize());
		}
	}
}
