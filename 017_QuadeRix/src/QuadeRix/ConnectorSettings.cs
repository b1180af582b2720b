/*
 * Plain settings record whose fields default to null, except Index, which defaults to -1, and
 * TimeoutSeconds, which defaults to 60.
 */
namespace QuadeRix
{
    public class ConnectorSettings
    {
        public int Index = -1;
        public string Name = null;
        public string Description = null;
        public string Namespace = null;
        public string Url = null;
        public string Key = null;
        public string Path = null;
        public int TimeoutSeconds = 60;
        public string Label = null;
        public string Group = null;
        public string Title = null;
        public string Type = null;
        public string Mode = null;
        public string Format = null;
        public string Header = null;
        public string Detail = null;

        /// <summary>
        /// Numeric mode constants 0, 1 and 2; the Mode field itself is a string, so any mapping
        /// between the two happens elsewhere.
        /// </summary>
        public static int ModeOff = 0;
        public static int ModeRead = 1;
        public static int ModeWrite = 2;
    }
}
