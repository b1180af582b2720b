/*
 * Opens a file for writing and installs it as the wrapper's BaseStream. Setting append chooses
 * FileMode.Append, otherwise FileMode.Create is used, and sharing defaults to FileShare.None.
 */
using System;
using System.IO;

namespace FormulaEngine
{
	internal sealed class FileByteStream : StreamWrapper3
	{
		internal FileByteStream(string path) : this(path, false)
		{
		}

		internal FileByteStream(string path, bool append) : this(path, append, FileShare.None)
		{
		}

		internal FileByteStream(string path, bool append, FileShare share)
		{
			try
			{
				base.BaseStream = FileEntry2.OpenStream(path, (!append) ? FileMode.Create : FileMode.Append, FileAccess.Write, share);
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as an IOException that keeps the original message and
				// the inner exception.
				throw new IOException(ex.Message, ex);
			}
		}
	}
}
