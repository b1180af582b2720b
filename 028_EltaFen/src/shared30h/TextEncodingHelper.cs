/*
 * Offers thin static wrappers that forward straight to TextCodec, where a null or empty encoding
 * name falls back to that class's defaults. MatchState only holds fields for a regex match, a flag
 * and a pattern, and has no behavior of its own.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace shared30h
{
    internal sealed class TextEncodingHelper
    {
        internal sealed class MatchState
        {
            internal Match LastMatch;
            internal bool IsMatched;
            internal string Pattern;
        }
        public static byte[] EncodeDefaultBytes(string s)
        {
            byte[] result = TextCodec.EncodeWithName(s, null);
            return result;
        }
        public static byte[] EncodeWithNameBytes(string s, string encodingName)
        {
            byte[] result = TextCodec.EncodeWithName(s, encodingName);
            return result;
        }
        public static string DecodeWithNameText(byte[] buf, string encodingName)
        {
            string result = TextCodec.DecodeWithName(buf, encodingName);
            return result;
        }
    }
}
