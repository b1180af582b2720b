/*
 * Opens a write-only file stream from a path or a file handle, either truncating or appending, and
 * rethrows any failure to open as an IOException that wraps the original.
 */
using System;

namespace FenreNix
{
    internal sealed class ByteWriter : ByteSink
    {
        /// <summary>
        /// Without an append flag, the handle's existing path is used; the appending overload below
        /// uses its display path instead.
        /// </summary>
        internal ByteWriter(FileHandle handle) : this(handle.GetExistingPath(), false)
        {
        }

        internal ByteWriter(FileHandle handle, bool append) : this(handle.GetDisplayPath(), append)
        {
        }

        internal ByteWriter(string path) : this(path, false)
        {
        }

        internal ByteWriter(string path, bool append) : this(path, append, System.IO.FileShare.None)
        {
        }

        internal ByteWriter(string path, bool append, System.IO.FileShare share)
        {
            try
            {
                // FileMode.Create truncates an existing file, while Append writes after its
                // current end.
                this.wrappedStream = FileHandle.OpenStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (Exception exception)
            {
                Exception ex = exception;
                throw new System.IO.IOException(NativeHelpers.GetExceptionMessage(exception, 'ǐ', 'Ɠ'), ex);
            }
        }
    }
}
