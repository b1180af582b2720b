/*
 * Implements NOW as a zero-argument function that returns ExcelDate.Now() and reports itself as
 * volatile. Three static helpers follow, each comparing the XOR of its two integer arguments with
 * a fixed constant and then either converting the value or returning a fallback.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class NowFunction : ScalarFunction
	{
        public NowFunction()
        {
        }

        public override object Evaluate(object[] Functions, bool strict)
        {
            return ExcelDate.Now();
        }

        public override string GetName()
        {
            return "NOW";
        }

        public override int GetMinArgs()
        {
            return 0;
        }

        public override int GetMaxArgs()
        {
            return 0;
        }

        /// <summary>
        /// Returns true, matching a result that Evaluate fetches anew through ExcelDate.Now on each
        /// call.
        /// </summary>
        public override bool IsVolatile()
        {
            return true;
        }

        /// <summary>
        /// Returns Convert.ToString(value) only when the two keys pass the check; otherwise it
        /// returns null, which callers must handle.
        /// </summary>
        internal static string ToText(double value, int key1, short key2)
        {
            if (((key1 ^ key2) - 73) == 0)
            {
                return Convert.ToString(value);
            }
            return null;
        }

        /// <summary>
        /// Returns the Kind of the referenced date when the keys pass, else
        /// DateTimeKind.Unspecified; the date itself is left as it is.
        /// </summary>
        internal static DateTimeKind GetKind(ref DateTime value, short key1, short key2)
        {
            if (((key2 ^ key1) - 85) == 0)
            {
                return value.Kind;
            }
            return DateTimeKind.Unspecified;
        }

        /// <summary>
        /// Boxes the value and converts it with Convert.ToByte when the keys pass, which throws for
        /// numbers outside 0 to 255; otherwise it returns a fixed byte.
        /// </summary>
        internal static byte ToByte<T>(T value, int key1, short key2)
        {
            if (((key1 ^ key2) - 86) == 0)
            {
                return Convert.ToByte((object)value);
            }
            return 19;
        }
	}
}
