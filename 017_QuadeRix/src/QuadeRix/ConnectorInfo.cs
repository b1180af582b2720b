/*
 * Holds five string fields (label, key, name, type name and path), each initialised to an empty
 * string.
 */
namespace QuadeRix
{
    internal sealed partial class ConnectorInfo
    {
        public string Label = "";
        public string Key = "";
        public string Name = "";
        public string TypeName = "";
        public string Path = "";
    }
}
