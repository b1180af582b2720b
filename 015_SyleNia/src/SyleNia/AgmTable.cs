namespace SyleNia
{
    /// <summary>
    /// Holds an integer set once, either given directly or parsed from text by ParseValue. GetValue
    /// returns it unchanged.
    /// </summary>
    internal sealed class AgmTable
    {
        internal static byte[] Table;
        internal int number;

        public AgmTable(int number)
        {
            this.number = number;
        }

        public AgmTable(string text)
        {
            number = ParseValue(text);
        }

        public int GetValue()
        {
            return number;
        }

        public static int ParseValue(string text)
        {
            var result = StatefulKeyCipher.ParseInt(text, 172, (char)249);
            return result;
        }
    }
}
