/*
 * Opens a file for writing and exposes it as a ByteStream. Every constructor overload funnels into
 * the path, append and share one, defaulting to overwrite and FileShare.None.
 */
using System.IO;
using System.Runtime.InteropServices;
using System;

namespace SyleNia
{
    internal sealed class FileWriter2 : ByteStream
    {
        static FileWriter2()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal FileWriter2(FileHandle file) : this(file.RequirePath(), false)
        {
        }

        internal FileWriter2(FileHandle file, bool append) : this(file.GetDisplayPath(), append)
        {
        }

        internal FileWriter2(string path) : this(path, false)
        {
        }

        internal FileWriter2(string path, bool append) : this(path, append, FileShare.None)
        {
        }

        internal FileWriter2(string path, bool append, FileShare share)
        {
            Stream opened;

            try
            {
                // Create truncates an existing file; Append keeps its contents and writes at the
                // end.
                opened = FileHandle.OpenStream(path, !append ? FileMode.Create : FileMode.Append, FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                _Exception exception = ex;
                // Any open failure becomes an IOException carrying the original as its inner
                // exception.
                throw new IOException(ExceptionCodec.GetExceptionMessage(exception as Exception, 'ʤ', 663), exception as Exception);
            }
            stream = opened;
        }
    }
}
