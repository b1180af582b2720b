using System;

namespace FenreNix
{
	/// <summary>
	/// Reads a file as a byte sink; others may read the file too while it is open.
	/// </summary>
	internal sealed class DeflateReader : ByteSink
	{
		internal DeflateReader(FileHandle handle) : this(handle.GetExistingPath())
		{
		}

		internal DeflateReader(string path)
		{
			try
			{
				this.wrappedStream = FileHandle.OpenStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
			}
			catch (Exception exception)
			{
				throw new System.IO.IOException(NativeHelpers.GetExceptionMessage(exception, 'ǐ', 'Ɠ'), exception);
			}
		}
	}
}
