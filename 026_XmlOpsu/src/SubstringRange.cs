/*
 * Matches text against a shell-style wildcard pattern; most other members each forward one
 * framework or certificate call. WildcardMatch runs MatchPattern from position 0 of both char
 * arrays. MatchPattern walks the two arrays together and recurses only at '*', trying the rest of
 * the pattern at each later text position.
 */
using System;
using System.IO;
using nsoftware.BribeNexSSL;
namespace XmlOpsu {
    internal sealed class SubstringRange {
        public static bool WildcardMatch(string text, string pattern, bool ignoreCase) {
            bool result = MatchPattern(BribeNexSSLException.N(text, 170, 167), 0, BribeNexSSLException.N(pattern, 360, 357), 0, ignoreCase);
            return result;
        }
        /// <summary>
        /// Rules: '*' matches any run, including none, and '?' matches any one char. '[...]'
        /// matches one char from a set of chars and ranges such as a-z, and '\\' makes the next
        /// char literal. Any other char must match, after both chars pass through
        /// Asn1Wrapper.ToUpperChar when ignoreCase is set. Example: 'log?.t[a-x]t' matches
        /// 'log1.txt'.
        /// </summary>
        public static bool MatchPattern(char[] text, int textPos, char[] pattern, int patternPos, bool ignoreCase) {
            while (true) {
                // Once the pattern is used up, it matches only if the text is too.
                if (pattern.Length == patternPos) return text.Length == textPos;
                // Out of text, only '*' can still match, as an empty run.
                if (text.Length == textPos && pattern[patternPos] != '*') return false;
                if (pattern[patternPos] == '*') {
                    patternPos++;
                    // A trailing '*' matches whatever text remains.
                    if (pattern.Length == patternPos) return true;
                    while (true) {
                        if (MatchPattern(text, textPos, pattern, patternPos, ignoreCase)) return true;
                        if (text.Length == textPos) return false;
                        textPos++;
                    }
                }
                if (pattern[patternPos] == '?') {
                    patternPos++;
                    textPos++;
                }
                else if (pattern[patternPos] == '[') {
                    patternPos++;
                    while (true) {
                        // Set members are compared without case folding. Reaching ']' or the
                        // pattern's end with no match fails, so an empty set never matches.
                        if (pattern.Length == patternPos || pattern[patternPos] == ']') return false;
                        if (pattern[patternPos] == text[textPos]) break;
                        if (patternPos + 1 < pattern.Length && pattern[patternPos + 1] == '-') {
                            if (pattern.Length <= patternPos + 2) return false;
                            char rangeEnd = pattern[patternPos + 2];
                            if (pattern[patternPos] <= text[textPos] && rangeEnd >= text[textPos]) break;
                            // A reversed range such as z-a also matches.
                            if (pattern[patternPos] >= text[textPos] && rangeEnd <= text[textPos]) break;
                            // Steps over the '-' and the range's end char; the increment below
                            // then reaches the next member.
                            patternPos += 2;
                        }
                        patternPos++;
                    }
                    // After a match, skips to the closing ']'; an unclosed set runs to the
                    // pattern's end.
                    while (patternPos < pattern.Length && pattern[patternPos] != ']') {
                        patternPos++;
                    }
                    if (pattern.Length == patternPos) patternPos--;
                    patternPos++;
                    textPos++;
                }
                else {
                    if (pattern[patternPos] == '\\') {
                        patternPos++;
                        // A trailing backslash with nothing to escape fails.
                        if (pattern.Length == patternPos) return false;
                    }
                    char patternChar = pattern[patternPos];
                    char textChar = text[textPos];
                    if (ignoreCase) {
                        patternChar = Asn1Wrapper.ToUpperChar(patternChar, 391, 445);
                        textChar = Asn1Wrapper.ToUpperChar(textChar, 965, 1023);
                    }
                    if (patternChar != textChar) return false;
                    patternPos++;
                    textPos++;
                }
            }
        }
        internal static System.Text.StringBuilder AppendString(System.Text.StringBuilder builder, string value, int key1, int key2) {
            return builder.Append(value);
        }
        internal static void SetFeedbackSize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int size, int key1, int key2) {
            algorithm.FeedbackSize = size;
        }
        internal static int ReadStream(System.IO.Stream stream, byte[] buffer, int offset, int count, int key1, int key2) {
            return stream.Read(buffer, offset, count);
        }
        internal static string SubstringOf(string value, int start, int length, int key1, int key2) {
            return value.Substring(start, length);
        }
        internal static void ImportRsaParameters(System.Security.Cryptography.RSA rsa, System.Security.Cryptography.RSAParameters parameters, int key1, int key2) {
            rsa.ImportParameters(parameters);
        }
        internal static PlatformID GetPlatform(System.OperatingSystem system, int key1, int key2) {
            return system.Platform;
        }
        internal static bool VerifySignature(System.Security.Cryptography.RSACryptoServiceProvider rsa, byte[] hash, string hashAlgorithm, byte[] signature, int key1, int key2) {
            return rsa.VerifyHash(hash, hashAlgorithm, signature);
        }
        internal static System.Security.Cryptography.ICryptoTransform CreateEncryptor(System.Security.Cryptography.SymmetricAlgorithm algorithm, int key1, int key2) {
            return algorithm.CreateEncryptor();
        }
        // AppendString, SubstringOf and GetPlatform under the short names their callers use
        internal static System.Text.StringBuilder x(System.Text.StringBuilder builder, string value, int key1, int key2) { return AppendString(builder, value, key1, key2); }
        internal static string h(string value, int start, int length, int key1, int key2) { return SubstringOf(value, start, length, key1, key2); }
        internal static PlatformID N(System.OperatingSystem system, int key1, int key2) { return GetPlatform(system, key1, key2); }
    }
}
