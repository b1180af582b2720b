namespace SyleNia
{
    internal interface IBufferedSink
    {
        void SetActive(bool value);

        void Write(byte[] buffer, int offset, int count);

        void WriteByte(int value);

        void Finish();

        void Close();

        void AddEntry(string name);

        bool SeekEntry(string name);

        void RestorePosition();

        bool CanSeek();
    }
}
