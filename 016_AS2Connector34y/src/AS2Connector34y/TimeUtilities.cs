/*
 * Converts a DateTime into milliseconds since the Unix epoch and copies array ranges.
 */
using System;

namespace AS2Connector34y
{
    internal sealed class TimeUtilities
    {
        internal static long UnixTimeMilliseconds()
        {
            DateTime now = SocketConnectionBase.GetTimeFromSeed('ʦ', 669);
            // Subtracts the tick count of the Unix epoch and divides by 10,000 ticks per
            // millisecond. A time one second past the epoch is 10,000,000 ticks and yields 1000.
            return (EdiComponent.ComputeTicks(ref now, 504, 440) - 621355968000000000L) / 10000L;
        }

        internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
        {
            // A zero or negative length returns without calling CopyRange.
            if (length > 0)
            {
                GetTaskCommand.CopyRange<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 'î', '×');
            }
        }
    }
}
