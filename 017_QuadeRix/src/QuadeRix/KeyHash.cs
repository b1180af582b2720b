/*
 * Holds an integer, either given directly or produced from a string through
 * NumberParser.ParseIntValue, and returns it through GetValue.
 */
namespace QuadeRix
{
    internal sealed class KeyHash
    {
        internal int Value;
        public KeyHash(int value)
        {
            this.Value = value;
        }

        public KeyHash(string text)
        {
            this.Value = KeyHash.HashString(text);
        }

        public int GetValue()
        {
            int result = this.Value;
            return result;
        }

        public static int HashString(string text)
        {
            int result = NumberParser.ParseIntValue<string>(text, 754, 675);
            return result;
        }
    }
}
