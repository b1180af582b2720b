using System;

namespace QuadeRix
{
    /// <summary>
    /// The members of ArchiveComponent2 that other classes use: the segment group of the EDIFACT
    /// interchange handler and the response lookup of the AS2 receiver and call context.
    /// </summary>
    internal partial class ArchiveComponent2
    {
        internal sealed class ArchiveFieldGroup
        {
            internal SegmentRef Primary;

            internal SegmentRef Secondary;

            internal SegmentRef Tertiary;

            internal SegmentRef Quaternary;

            internal ArchiveFieldGroup()
            {
            }
        }

        internal static System.Web.HttpResponse e<T0>(T0 context, int key1, int key2) where T0 : class
        {
            return (context as System.Web.HttpContext).Response;
        }
    }
}
