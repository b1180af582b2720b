/*
 * Holds small helpers: a setter for the system date through Visual Basic's DateAndTime.Today, a
 * string splitter and a mutable int box.
 */
using System;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class CSystemTime
    {

        public static void SetSystemTime(System.DateTime local)
        {
            AS2Connector34y.InputStream.q(local, 793, 883);
            Microsoft.VisualBasic.DateAndTime.Today = local;
        }

        internal static string[] SplitString<T0>(T0 text, char[] separators, StringSplitOptions options, short reserved1, short reserved2) where T0 : class
        {
            // Any T0 other than string throws InvalidCastException at this cast.
            return ((string)(object)text).Split(separators, options);
        }

        internal sealed class IntHolder
        {
            internal int Value;
        }
    }
}
