/*
 * Static helpers return a value only when two of their arguments XORed together equal a set
 * number, and a default otherwise: the default encoding, a minimum of two integers, a date's
 * minute or hour, or the results of a WMI query.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;

namespace DbOperations
{
    internal sealed class DbHelpers
    {
        internal static Dictionary<string, int> ColumnOrdinals;
        internal static Dictionary<string, int> ParameterOrdinals;
        internal static Dictionary<string, int> TableOrdinals;

        internal static Encoding ResolveEncoding(char code, int check)
        {
            if ((check ^ code) - 51 == 0)
            {
                return Encoding.Default;
            }

            return null;
        }

        internal static int ComputeLimit(int first, int second, char code, short check)
        {
            if ((check ^ code) - 121 == 0)
            {
                // When the XOR is 121, a first of 7 and a second of 4 give 4; any other XOR gives
                // 0.
                return Math.Min(first, second);
            }

            return 0;
        }

        internal static int GetTimeComponent(ref DateTime value, int check, short code)
        {
            // An XOR of 28 gives Minute and 29 gives Hour; for example, code 28 with check 0 gives
            // Minute.
            switch ((code ^ check) - 28)
            {
                case 0:
                    return value.Minute;
                case 1:
                    return value.Hour;
                default:
                    return 0;
            }
        }

        internal static ManagementObjectCollection ExecuteSearch<TSearcher>(TSearcher searcher, short check, short code) where TSearcher : ManagementObjectSearcher
        {
            if ((check ^ code) - 51 == 0)
            {
                // The searcher query runs only when the XOR equals 51; otherwise the method
                // returns null.
                return searcher.Get();
            }

            return null;
        }
    }
}
