using System;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// The input of a decoder read from a file: the file itself, or, where it does not stand, the
	/// pieces path.1, path.2 ... that CollectionHelper splits its output into, read one after the
	/// other; K() tells how many files it read.
	/// </summary>
	internal sealed class CountingReader : ByteSink
	{
		private readonly string path;
		private readonly bool split;
		private int fileCount;

		internal CountingReader(string path)
		{
			this.path = path;
			split = !File.Exists(path) && File.Exists(path + ".1");
			NextFile();
		}

		public int K()
		{
			return fileCount;
		}

		private bool NextFile()
		{
			string name = split ? path + "." + (fileCount + 1) : path;
			if (fileCount > 0 && (!split || !File.Exists(name)))
			{
				return false;
			}
			if (wrappedStream != null)
			{
				wrappedStream.Close();
			}
			wrappedStream = FileHandle.OpenStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			fileCount++;
			return true;
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = base.Read(buffer, offset, length);
			while (count < 0 && NextFile())
			{
				count = base.Read(buffer, offset, length);
			}
			return count;
		}
	}
}
