/*
 * Opens a file for writing and keeps the stream for the adapter; every constructor chains to the
 * last, which defaults to overwriting with no sharing.
 */
using System;
using System.IO;

namespace HttpOpsl
{
    internal sealed class FileWriteStream : StreamAdapter
    {
        internal FileWriteStream(FileHandle file) : this(file.GetFullName(), false)
        {
        }

        internal FileWriteStream(string path) : this(path, false)
        {
        }

        internal FileWriteStream(string path, bool append) : this(path, append, FileShare.None)
        {
        }

        internal FileWriteStream(string path, bool append, FileShare share)
        {
            try
            {
                // With append set, writes go after existing content; otherwise Create truncates an
                // existing file or makes a new one.
                this.stream = FileHandle.OpenStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                // Any failure to open is rethrown as IOException, with the cause kept as its inner
                // exception.
                throw new IOException(ExceptionHelper.GetExceptionMessage<Exception>(ex, 263, '\u013B'), ex);
            }
        }
    }
}
