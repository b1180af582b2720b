/*
 * Opens a file for writing; the shorter constructors chain into the four-argument one, defaulting
 * to create mode and no sharing.
 */
using System;

namespace ZipOpsc
{
    sealed class ConstantTableC : ReadStream
    {
        internal ConstantTableC(FileEntry entry) :
            this(entry.GetFullName(), false)
        {
        }

        internal ConstantTableC(String path) :
            this(path, false)
        {
        }

        internal ConstantTableC(String path, bool append) :
            this(path, append, System.IO.FileShare.None)
        {
        }

        internal ConstantTableC(String path, bool append, System.IO.FileShare share)
        {
            try
            {
                // Create truncates an existing file to zero length; Append keeps its content and
                // writes at the end.
                baseStream = FileEntry.OpenStream(path, append ? System.IO.FileMode.Append :
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                // Any failure to open is rethrown as an IOException, with the original as the
                // inner exception.
                throw new System.IO.IOException(Tea256Decryptor.GetExceptionMessage(ex, 761, 760), ex);
            }
        }

        internal static byte[] ScratchBuffer;
    }
}
