/*
 * Two static utilities: the current UTC time in milliseconds since the Unix epoch, and an array
 * copy that skips zero or negative lengths.
 */
using System;
namespace XmlOpsu {
    internal sealed class SystemHelpers2 {
        internal static long UnixTimeMillis() {
            long result;
            DateTime now = SecurityRecord.GetUtcTimestamp(794, 867);
            // 621355968000000000 is the tick count of the Unix epoch and one tick is 100 ns, so
            // subtracting it and dividing by 10000 gives milliseconds; a value 25000 ticks past
            // the epoch yields 2, because integer division truncates.
            result = (CipherTransformBase.GetDateValue(ref now, 561, 619) - 621355968000000000L) / 10000L;
            return result;
        }

        internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length) {
            bool hasItems = length > 0;
            // A zero or negative length skips the copy call entirely.
            if (hasItems) {
                CryptoProvider.CopyArray(source, sourceIndex, destination, destinationIndex, length, 592, 563);
            }
        }
    }
}
