namespace SqliteOpsx
{
    /// <summary>
    /// Reads an optional input as text, empty when it is not given.
    /// </summary>
    internal static class OptionalInput
    {
        public static string AsText(string value)
        {
            return value == null ? "" : value;
        }
    }
}
