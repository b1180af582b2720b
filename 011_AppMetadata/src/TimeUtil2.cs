namespace App.Metadata
{
    using System;

    internal sealed class TimeUtil2
    {
        internal static long GetUnixMilliseconds()
        {
            //Milliseconds since the Unix epoch (January 1, 1970);
            //System.DateTime.Ticks count from January 1, 0001 Gregorian Calendar
            //and there are 10,000 ticks per millisecond
            long result = (System.DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
            return result;
        }

        internal static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length)
        {
            System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }
    }
}
