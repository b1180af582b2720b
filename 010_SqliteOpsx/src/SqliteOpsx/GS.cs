namespace SqliteOpsx
{
    /// <summary>
    /// Tells whether a connection string already names a setting.
    /// </summary>
    internal static class GS
    {
        public static bool a(string text, string value, int key1, int key2)
        {
            return text.Contains(value);
        }
    }
}
