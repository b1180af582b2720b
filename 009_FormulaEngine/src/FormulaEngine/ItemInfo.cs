namespace FormulaEngine
{
    /// <summary>
    /// Describes an item with its source and its query provider.
    /// </summary>
    internal sealed class ItemInfo
    {
        public string Caption;
        public string Description;
        public ObjectTable Source;
        public QueryCacheItem Provider;

        public ItemInfo()
        {
        }
    }
}
