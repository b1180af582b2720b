namespace SyleNia
{
    internal interface IFileBatchWriter : IArchiveEntryWriter
    {
        void WriteBatch(int index, string[] names);
    }
}
