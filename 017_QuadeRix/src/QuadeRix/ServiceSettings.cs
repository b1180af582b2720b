using System;

namespace QuadeRix
{
    internal sealed class ServiceSettings
    {
        public const int ModeNone = 0;
        public const int ModeBasic = 1;
        public const int ModeFull = 4;

        public const int LevelNone = 0;
        public const int LevelInfo = 1;
        public const int LevelWarning = 2;
        public const int LevelError = 3;

        public int MaxItems = -1;
        public string Title = null;
        public string Author = null;
        public string Description = null;
        public string Link = null;
        public string Category = null;
        public string Language = null;
        public int TimeoutSeconds = 60;
        public string Format = null;
        public int RetryCount = 0;
        public string Namespace = null;
        public string Version = null;
        public int StartIndex = -1;
        public int EndIndex = -1;

        public ServiceSettings()
        {
        }
    }
}
