/*
 * Mutable pair of a Name string and a Value string.
 */
namespace QuadeRix
{
    internal class KeyValueItem
    {
        public string Name;
        public string Value;
    }
}
