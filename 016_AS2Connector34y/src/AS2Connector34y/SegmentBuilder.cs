/*
 * Creates new, empty EdiSegment instances, and Reset has no effect. A static helper forwards a
 * daylight-saving check to TimeZone.IsDaylightSavingTime.
 */
using System;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class SegmentBuilder : EdiNodeBase
    {
        internal SegmentBuilder()
        {
        }
        public void Reset()
        {
        }
        public EdiSegment CreateSegment()
        {
            return (new EdiSegment() as EdiSegment);
        }
        internal static bool IsDaylightTime<T>(T timeZone, DateTime date, char seed1, short seed2)
            where T : TimeZone
        {
            return timeZone.IsDaylightSavingTime(date);
        }
    }
}
