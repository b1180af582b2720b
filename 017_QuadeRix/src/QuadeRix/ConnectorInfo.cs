namespace QuadeRix
{
    internal sealed class ConnectorInfo
    {
        public string Label = "";
        public string Key = "";
        public string Name = "";
        public string TypeName = "";
        public string Path = "";
    }
}
