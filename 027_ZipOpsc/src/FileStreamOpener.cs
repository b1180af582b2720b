/*
 * Opens a file for reading as the base stream of a ReadStream, asking for ReadWrite sharing so
 * other handles may keep the file open for writing.
 */
using System;
using System.IO;

namespace ZipOpsc
{
    sealed class FileStreamOpener : ReadStream
    {
        internal FileStreamOpener(string path)
        {
            try
            {
                this.BaseStream = FileEntry.OpenStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other failures become an IOException with the same message and the original as
                // inner exception, so callers only need to catch IOException.
                throw new IOException(ex.Message, ex);
            }
        }

        internal sealed class StreamHolder
        {
            internal BZip2EntryReader stream;

            internal StreamHolder()
            {
            }
        }

        internal sealed class CharHolder
        {
            internal char[] chars;

            internal CharHolder()
            {
            }
        }
    }
}
