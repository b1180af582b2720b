namespace SyleNia
{
    internal interface ILogWriter
    {
        void WriteInfo(string message);

        void WriteWarning(string message);

        void WriteEntry(int level, string message);

        void WriteError(string message);

        void WriteDebug(string message);
    }
}
