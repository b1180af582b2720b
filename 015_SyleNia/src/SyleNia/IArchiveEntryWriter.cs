namespace SyleNia
{
    internal interface IArchiveEntryWriter
    {
        void AddData(
            byte[] data,
            string name,
            long size,
            int flags);

        void AddNames(string[] names, bool[] flags);

        void AddHeader(string name, int size, int flags, string comment, bool[] result);

        void SetFlags(int index, bool[] flags);

        void SetIndex(int index);
    }
}
