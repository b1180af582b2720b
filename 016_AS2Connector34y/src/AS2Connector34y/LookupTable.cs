/*
 * ConditionalEncoder subclass that adds only a shared static integer array, Entries.
 */
namespace AS2Connector34y
{
    internal sealed class LookupTable : ConditionalEncoder
    {
        internal static int[] Entries;
    }
}
