namespace SyleNia
{
    internal interface IArchiveWriter
    {
        void SetHeaderLines(string value);

        void TryValidate(
            byte[] data,
            string first,
            string second,
            string third,
            bool[] result);
    }
}
