namespace SyleNia
{
    internal interface IFileOperations
    {
        void LogEntry(
            byte[] data,
            string first,
            string second,
            string third,
            int code,
            int flags);

        void LogEntryWithFlag(
            byte[] data,
            string first,
            string second,
            string third,
            bool flag);

        void LogMessage(string source, int code, string text, int level);

        void OnStatus(int code, string text);

        void OnText(string text);
    }
}
