/*
 * Subclasses TarEntry with constructors that pass through to the base, plus a generic helper that
 * sets LastWriteTime on any FileSystemInfo.
 */
namespace ZipOpsc
{
    using System;
    using System.IO;

    internal sealed class EntryTimestamps : TarEntry
    {

        public EntryTimestamps()
        {
        }

        public EntryTimestamps(string name, ReadStream stream)
            : base(name, stream)
        {
        }

        /// <summary>Sets the LastWriteTime property for an object</summary>
        internal static void SetLastWriteTime<T0>(T0 info, DateTime lastWriteTime, short reserved1, char reserved2)
            where T0 : FileSystemInfo
        {
            // Works for both files and directories through the shared FileSystemInfo base.
            info.LastWriteTime = lastWriteTime;
        }
    }
}
