/*
 * Gives a CharBuffer subclass two gated helpers and two nested data holders. The helpers are a
 * list setter and a local-time converter, and each acts only when its two trailing arguments XOR
 * to a fixed value.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace HttpOpsl
{
    internal sealed class AttributeListCodec : CharBuffer
    {
        public AttributeListCodec()
        {
        }

        internal static void SetListItem<T0, T1>(T0 list, int index, T1 value, int b, char c) where T0 : ArrayList
        {
            // Writes only when c XOR b is exactly 111. Any other pair leaves the list unchanged.
            if ((c ^ b) - 111 == 0)
                list[index] = (object)value;
        }

        internal static DateTime ToLocalTimestamp(ref DateTime value, short a, char b)
        {
            if ((a ^ b) - 88 != 0)
                return default(DateTime);
            return value.ToLocalTime();
        }

        internal sealed class WordBuffer
        {
            internal uint[] Words;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct AttributeSlot
        {
            internal TreeNode Identifier;
            internal int Length;
            internal NodeContext Value;
        }
    }
}
