/*
 * Exception thrown when an enumerator runs out of elements, with two static helpers that forward
 * to Stream.Write and char.IsSurrogatePair.
 */
using System;
using System.IO;

namespace ZipOpsc
{
    internal sealed class EndOfDataException : Exception
    {
        internal EndOfDataException()
            : base("No more elements.")
        {
        }

        internal static void WriteStreamBlock<T0>(T0 stream, byte[] buffer, int offset, int count, char key1, int key2) where T0 : Stream
        {
            stream.Write(buffer, offset, count);
        }

        internal static bool IsSurrogatePair(char high, char low, int key1, int key2)
        {
            return char.IsSurrogatePair(high, low);
        }
    }
}
