namespace SyleNia
{
    internal interface IBlockWriter
    {
        void WriteOrIgnore(byte[] buffer, int offset, int count);
    }
}
