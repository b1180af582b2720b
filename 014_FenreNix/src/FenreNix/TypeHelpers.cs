/*
 * Static wrappers for reflective method invocation and for DateTime arithmetic and parsing, on a
 * ByteArrayPacket subclass with an empty constructor.
 */
using System;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class TypeHelpers : ByteArrayPacket
    {
        public TypeHelpers()
        {
        }

        internal static object InvokeMethod<T0, T1>(T1 b, T0 c, object[] f, char h, short i) where T1:System.Reflection.MethodBase
        {
            object obj2 = b.Invoke((object) c, f);
            return obj2;
        }

        internal static System.DateTime AddDaysTo(ref System.DateTime b, double c, int f, short h)
        {
            // DateTime is immutable, so b stays unchanged and the sum is returned. For example, c
            // = 1.5 adds 36 hours.
            System.DateTime dateTime = b.AddDays(c);
            return dateTime;
        }

        internal static System.DateTime ParseDate<T0>(T0 b, int c, short f) where T0:class
        {
            // Parsing uses the current culture and throws FormatException on text it cannot
            // recognize.
            System.DateTime dateTime = System.DateTime.Parse((string)(object) b);
            return dateTime;
        }
    }
    #pragma warning restore 1591
}
