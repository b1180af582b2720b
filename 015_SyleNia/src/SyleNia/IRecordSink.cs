namespace SyleNia
{
    internal interface IRecordSink
    {
        void OnMessage(int code, string text);

        void OnEntry(string name, int code, string text);

        void OnError(int code, string text);

        void OnEntry(int code);

        void OnWarning(int code, string text);

        void OnHeader(string name, string value);

        void OnFlags(string name, bool[] flags);

        void OnMessage(
            string first,
            string second,
            string third,
            string fourth,
            string fifth,
            bool flag);

        void OnStatus(string name, int code, string text);

        void OnStatus(int code);

        void OnProgress(int code, long position, int count, byte[] data);
    }
}
