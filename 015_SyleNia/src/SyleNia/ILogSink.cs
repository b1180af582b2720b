namespace SyleNia
{
    internal interface ILogSink
    {
        void Log(int level, string message);
    }
}
