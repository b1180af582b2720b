namespace SyleNia
{
    internal interface IByteSource
    {
        byte[] GetEncoded();
    }
}
