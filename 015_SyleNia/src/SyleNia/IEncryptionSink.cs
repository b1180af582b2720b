namespace SyleNia
{
    internal interface IEncryptionSink
    {
        void SetEntryMode(int value);

        void SetStreamFlag(bool value);

        void WriteEntry(IZipEntry entry);

        void CloseEntry();

        void SetOutputFlag(bool value);

        void WriteBytes(byte[] buffer, int offset, int count);

        void WriteByte(int value);

        void WriteCentralDirectory();

        void Close();

        void SetEncodingName(string name);

        void SetArchiveBytes(long value);
    }
}
