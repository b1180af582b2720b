namespace SyleNia
{
    internal interface IRecordWriter
    {
        void WriteRecord(int code, string text);

        void WriteRecord(string name, int code, string text);

        void WriteData(byte[] data, bool last);

        void WriteHeader(int code, string text);

        void WriteTrailer(int code, string text);

        void Flush();
    }
}
