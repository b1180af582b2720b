using System.Globalization;

namespace SqliteOpsx
{
    /// <summary>
    /// Reads whole numbers from statement and parameter text.
    /// </summary>
    internal static class NumberParser
    {
        public static int f(string text, int key1, int key2)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
