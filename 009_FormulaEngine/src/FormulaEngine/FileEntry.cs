/*
 * Listing record filled by LocalFileService.ListEntries. Numbers start at 0 and strings start null
 * until set.
 */
namespace FormulaEngine
{

    internal sealed class FileEntry
    {

        public string Name;
        public string Path;
        public long Size;
        public long ContentLength;
        public string Kind;
        public string CreatedTime;
        public string AccessedTime;
        public string ModifiedTime;
        public string Attributes;

        public FileEntry()
        {

        }
    }
}
