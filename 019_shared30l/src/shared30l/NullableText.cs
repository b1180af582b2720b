namespace shared30l
{
    /// <summary>
    /// Has no members of its own. It encodes exactly as its base class does.
    /// </summary>
    internal sealed class NullableText : ConfigurationSection2
    {
        public NullableText()
        {
        }

        internal static bool IsEmptyText(string text, int key1, int key2)
        {

            return string.IsNullOrEmpty(text);

        }
    }


}
