using System;

namespace MelmeTro.core.j2cs
{

	/// <summary>
	/// Simple wrapper for a FileStream
	/// </summary>
	class FileOutputStream : CoreStream
	{
		/// <summary>
		/// Open the specified file for output
		/// </summary>
		/// <param name="file">The file to open</param>
		/// <exception cref="IOException"> There was a problem with the IO operation</exception>
		internal FileOutputStream(JavaFile file) : this(file.GetCanonicalPath(), false)
		{
		}

		/// <summary>
		/// Open the specified file for output
		/// </summary>
		/// <param name="file">The file to open</param>
		/// <param name="append">Whether to append output to the file if it already exists</param>
		/// <exception cref="IOException"> There was a problem with the IO operation</exception>
		internal FileOutputStream(JavaFile file, bool append) : this(file.GetAbsolutePath(), append)
		{
		}


		/// <summary>
		/// Open the specified file for output
		/// </summary>
		/// <param name="filename">The name of the file to open</param>
		/// <exception cref="IOException"> There was a problem with the IO operation</exception>
		internal FileOutputStream(string filename) : this(filename, false)
		{
		}

		/// <summary>
		/// Open the specified file for output
		/// </summary>
		/// <param name="filename">The name of the file to open</param>
		/// <param name="append">Whether to append output to the file if it already exists</param>
		/// <exception cref="IOException"> There was a problem with the IO operation</exception>
		internal FileOutputStream(string filename, bool append) : this(filename, append, System.IO.FileShare.None)
		{
		}



		/// <summary>
		/// Open the specified file for output
		/// </summary>
		/// <param name="filename">The name of the file to open</param>
		/// <param name="append">Whether to append output to the file if it already exists</param>
		/// <param name="share">Whether to share access with other processes</param>
		/// <exception cref="IOException"> There was a problem with the IO operation</exception>
		internal FileOutputStream(string filename, bool append, System.IO.FileShare share)
		{
			try
			{
				// Append adds to the end of an existing file and needs write-only access, which is
				// always requested here. Create truncates an existing file to zero length. Share
				// is passed through unchanged, and the shorter overloads use FileShare.None.
				this.BaseStream = JavaFile.OpenFile(filename, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			}
			catch (Exception e)
			{
                // Every failure, including bad-argument and access errors, is rethrown as
                // IOException so callers handle one exception type; the original stays as the
                // inner exception.
                throw new System.IO.IOException(e.Message, e);
			}
		}
	}
}
