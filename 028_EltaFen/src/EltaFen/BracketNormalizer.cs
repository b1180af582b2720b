/*
 * Unwraps doubled square brackets and escapes lone ones in a string. The generic helpers each
 * forward to one framework member and ignore their extra numeric and char arguments.
 */
using System;
using System.Text;
using System.Threading;

namespace EltaFen {
    /// <summary>
    /// Bracket handling and small runtime helpers
    /// </summary>
    internal sealed class BracketNormalizer {
        /// <summary>
        /// Reads the text as overlapping pairs, starting at index 1 so each step emits the previous
        /// character. An outermost "[[" or "]]" becomes one bracket, nested pairs stay doubled, and
        /// a lone bracket gets a backslash before it. For example, "a[[b]]c" gives "a[b]c" and
        /// "x[y" gives "x\[y".
        /// </summary>
        internal static string ExtractBracketed(string text)
        {
            int index = 1;
            int depth = 0;
            string result = "";

            while (index < text.Length) {
                char previous = text[index - 1];
                char current = text[index];

                if (previous == '[') {
                    if (current == '[') {
                        result = result + "[";
                        index++;

                        if (depth++ != 0) {
                            result = result + "[";
                        }
                    }
                    else {
                        result = result + "\\";
                        result = result + "[";
                    }
                }
                else if (previous == ']') {
                    if (current == ']') {
                        result = result + "]";
                        index++;

                        if (depth-- != 1) {
                            result = result + "]";
                        }
                    }
                    else {
                        result = result + "\\";
                        result = result + "]";
                    }
                }
                else {
                    result = result + previous;
                }

                index++;
            }

            // Consuming a pair on the last step leaves index at Length + 1 with nothing pending.
            // Otherwise the final character has not been emitted yet. Empty text returns "".
            if (index == text.Length) {
                result = result + text[text.Length - 1];
            }

            return result;
        }

        internal static int GetCodePage<T0>(T0 encoding, short first, short second) where T0 : Encoding
        {
            return encoding.CodePage;
        }

        /// <summary>
        /// Monitor.Wait throws unless the caller holds the lock on target, and it returns false on
        /// timeout.
        /// </summary>
        internal static bool WaitOn<T0>(T0 target, int timeout, short first, short second)
        {
            return Monitor.Wait((object) target, timeout);
        }

        internal static void WriteToConsole<T0>(T0 text, int first, char second) where T0 : class
        {
            Console.Write((string) (object) text);
        }

        internal static string GetStackTrace<T0>(T0 error, short first, short second) where T0 : Exception
        {
            return error.StackTrace;
        }
    }
}
