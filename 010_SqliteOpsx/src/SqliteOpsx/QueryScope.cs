namespace SqliteOpsx
{
    /// <summary>
    /// The sort direction of an ORDER BY entry.
    /// </summary>
    public enum QueryScope
    {
        Ascending,
        Descending
    }
}
