/*
 * Static helpers for a millisecond Unix timestamp and for bounded array copies, plus two nested
 * plain state holders with no behavior of their own.
 */
using System;
using System.Runtime.InteropServices;

namespace ZipOpsc
{
    internal sealed class ZipUtilities
    {
        internal static long GetUnixTimeMilliseconds()
        {
            DateTime now = TeaCore2.GetTimestamp('\u001A', 43);
            // 621355968000000000 is the tick count of the Unix epoch, so subtracting it and
            // dividing by 10000 ticks per millisecond gives epoch milliseconds.
            long result = (now.Ticks - 621355968000000000L) / 10000L;
            return result;
        }

        internal static void CopyBlock(Array array, int srcOffset, Array destArray, int destOffset, int length)
        {
            // A zero or negative length returns without copying, so Array.Copy never sees those
            // counts.
            if (length <= 0)
            {
                return;
            }
            Array.Copy(array, srcOffset, destArray, destOffset, length);
        }

        public ZipUtilities()
        {
        }

        internal sealed class EntryState
        {
            internal bool IsDirty;
            internal CipherContext Head;
            internal CipherContext Tail;

            internal EntryState()
            {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct CompressionState
        {
            internal uint[] Table;
            internal int Position;
            internal byte[] Window;
            internal uint Hash;
            internal uint Offset;
            internal uint[] Lengths;
        }
    }
}
