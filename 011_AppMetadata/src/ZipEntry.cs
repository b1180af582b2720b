namespace App.Metadata
{
    /// <summary>
    /// An entry of a ZIP archive.
    /// </summary>
    internal sealed class ZipEntry : FileEntry3
    {
        public ZipEntry()
        {
        }

        /// <summary>
        /// Creates an entry from a name and a data stream.
        /// </summary>
        public ZipEntry(string name, ArchiveStream input)
            : base(name, input)
        {
        }
    }
}
