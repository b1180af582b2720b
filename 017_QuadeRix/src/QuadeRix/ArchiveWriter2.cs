/*
 * Opens a file for writing and stores the stream in the inherited WrappedStream. Every constructor
 * overload funnels into the three-argument one, which defaults to no append and FileShare.None.
 */
#pragma warning disable
namespace QuadeRix
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    internal sealed class ArchiveWriter2 : InputStream
    {
        internal ArchiveWriter2(FileInfoWrapper file) : this(file.GetFullPath(), false)
        {
        }

        internal ArchiveWriter2(FileInfoWrapper file, bool append) : this(file.GetPath(), append)
        {
        }

        internal ArchiveWriter2(string path) : this(path, false)
        {
        }

        internal ArchiveWriter2(string path, bool append) : this(path, append, FileShare.None)
        {
        }

        internal ArchiveWriter2(string path, bool append, FileShare share)
        {
            try
            {
                // With append true, FileMode.Append keeps existing content and writes at its end;
                // otherwise FileMode.Create truncates or creates the file.
                WrappedStream = FileInfoWrapper.OpenStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                ISerializable serializable = ex;
                // Any failure while opening is rethrown as IOException, with the original
                // exception kept as its inner exception.
                throw new IOException(ExceptionMessageReader.GetExceptionMessage<Exception>(serializable as Exception, 789, 838), serializable as Exception);
            }
        }
    }
}
