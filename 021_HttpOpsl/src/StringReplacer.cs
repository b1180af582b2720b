/*
 * Adds a helper to Asn1Container that casts text to string and replaces every oldChar with newChar
 * when b XOR a is 54, returning null otherwise.
 */
using System;

namespace HttpOpsl
{
    internal sealed class StringReplacer : Asn1Container
    {
        public StringReplacer()
        {
        }

        internal static string ReplaceText<T0>(T0 text, char oldChar, char newChar, char a, char b) where T0 : class
        {
            if ((b ^ a) - 54 != 0)
                return null;
            return ((string)(object)text).Replace(oldChar, newChar);
        }
    }
}
