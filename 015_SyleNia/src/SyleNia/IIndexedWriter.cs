namespace SyleNia
{
    internal interface IIndexedWriter
    {
        void WriteAt(int index, string value);

        void RemoveAt(int index);
    }
}
