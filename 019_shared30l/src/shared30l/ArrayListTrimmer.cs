using System.Collections;

namespace shared30l
{
    /// <summary>
    /// Encodes as an octet string; the int arguments are ignored.
    /// </summary>
    internal sealed class ArrayListTrimmer : Asn1OctetString
    {
        public ArrayListTrimmer()
        {
        }

        internal static void RemoveRange(ArrayList list, int index, int count, int guard1, int guard2)
        {
            // Throws if the range exceeds the list bounds.
            list.RemoveRange(index, count);
        }
    }
}
