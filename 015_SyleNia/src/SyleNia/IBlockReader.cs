namespace SyleNia
{
    internal interface IBlockReader
    {
        void Update(byte[] buffer, int offset, int count);

        byte[] GetHash();

        long GetValue();
    }
}
