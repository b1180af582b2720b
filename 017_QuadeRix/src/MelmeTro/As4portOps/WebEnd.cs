/*
 * Declares an operation for the end of the web application whose Exec does nothing, plus a
 * culture-aware upper-casing helper.
 */
using System;
using System.Globalization;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.As4portOps {
    public class WebEnd : RSBOperation {
        public string Info() {
            return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
        }

        public void Exec(RSBContext context) {

        }

        /// <summary>
        /// Returns null unless key1 XOR key2 is 84. Otherwise it upper-cases value with the given
        /// culture, and value must be a string at run time or the cast throws.
        /// </summary>
        internal static string ToUpperWithCulture<T0, T1>(T1 value, T0 culture, int key1, int key2) where T0 : CultureInfo where T1 : class {
            if ((key1 ^ key2) - 84 != 0) {
                return null;
            }

            return ((string)(object)value).ToUpper(culture);
        }
    }
}
