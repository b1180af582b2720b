/*
 * Implements spreadsheet text functions, each a ScalarFunction subclass that reports its formula
 * name and argument-count bounds and computes its result in Evaluate from an array of already
 * evaluated arguments. Arguments are turned into text through CellValueConverter.ToDisplayString,
 * and numeric arguments such as positions, lengths and counts are read through
 * CellValueConverter.TryGetInt into a one-element array; a failed read yields ExcelError.Value.
 * Most Evaluate methods return an ExcelError argument unchanged before doing any work. Results are
 * usually assembled in a TextBuffer3 and read back with ToText. LEFT and RIGHT share one slicing
 * routine, parameterised by direction.
 */
using System;
using System.Text;

namespace QuadeRix
{
    /// <summary>
    /// Removes every character whose code is below 32 from the display text of its single argument,
    /// so tabs, line feeds and other control characters disappear while the space and all higher
    /// characters stay.
    /// </summary>
    sealed class CleanFunction : ScalarFunction
    {
            public override object Evaluate(object[] args, bool timeVary)
            {
                // An error value passes through untouched instead of being rendered as text.
                if (args[0] is ExcelError)
                    return args[0];

                object obj_text = CellValueConverter.ToDisplayString(args[0]);
                // A null or empty display string is returned as it is, so null stays null rather
                // than becoming an empty string.
                if (obj_text as string == null || (obj_text as string).Length <= 0)
                {
                    return (obj_text as string);
                }

                // The capacity is the input length because filtering can only shrink the text.
                StringBuilder str_return = new StringBuilder((obj_text as string).Length);

                for (int i = 0; i < (obj_text as string).Length; i++)
                {
                    char ch = (obj_text as string)[i];
                    // Code 32 is the space, which is kept; for example "a\tb\n" becomes "ab".
                    if (ch >= (char)32)
                        str_return.Append(ch);
                }

                return str_return.ToString();
            }

            public override int GetMaxArgs()
            {
                return 1;
            }

            public override int GetMinArgs()
            {
                return 1;
            }

        public override string GetName()
        {
            return "CLEAN";
        }

        internal static void StartThread<T0>(T0 thread, int key1, int key2) where T0 : class
        {
            (thread as System.Threading.Thread).Start();
        }
    }
    sealed class ConcatenateFunction : ScalarFunction
    {
        internal sealed class ValueHolder {
            internal System.IntPtr Handle;
        }
            public override object Evaluate(object[] args, bool timeVary)
            {
                // All arguments are appended in order into one buffer; nothing is returned until
                // every argument has been checked for errors.
                object text = new TextBuffer3();
                for (int i = 0; i < args.Length; i++)
                {
                    // A DataGrid argument is flattened with ToArray(true) and its elements are
                    // appended one by one, so a range contributes all its values in sequence.
                    if (args[i] is DataGrid)
                    {
                        object[] tempArgs = ((DataGrid)args[i]).ToArray(true);
                        for (int j = 0; j < tempArgs.Length; j++)
                        {
                            // The first error met, whether inside a grid or as a plain argument,
                            // is returned at once and the text gathered so far is discarded.
                            if (tempArgs[j] is ExcelError)
                                return tempArgs[j];
                            (text as TextBuffer3).AppendString(CellValueConverter.ToDisplayString(tempArgs[j]));
                        }
                    }
                    else
                    {
                        if (args[i] is ExcelError)
                            return args[i];
                        (text as TextBuffer3).AppendString(CellValueConverter.ToDisplayString(args[i]));
                    }
                }
                return (text as TextBuffer3).ToText();
            }

            public override int GetMaxArgs()
            {
                return 1;
            }

            public override int GetMinArgs()
            {
                return 255;
            }

        public override string GetName()
        {
            return "CONCATENATE";
        }
    }

    sealed class ExactFunction : ScalarFunction
    {
        /// <summary>A new connection of the provider; the last two arguments are not used.</summary>
        internal static System.Data.Common.DbConnection OpenConnection<T0>(T0 factory, char check1, char check2) where T0 : System.Data.Common.DbProviderFactory
        {
            return factory.CreateConnection();
        }

        public override object Evaluate(object[] args, bool timeVary)
        {
            // Errors are checked in argument order, so when both arguments are errors the first
            // one wins.
            if (args[0] is ExcelError)
                return args[0];
            if (args[1] is ExcelError)
                return args[1];

            string obj1 = CellValueConverter.ToDisplayString(args[0]);
            string obj2 = CellValueConverter.ToDisplayString(args[1]);
            // The comparison is ordinal and so case-sensitive: "abc" against "ABC" gives false.
            // Both sides are compared as display strings, so a number and a text equal to its
            // display form compare as equal.
            return string.Equals(obj1, obj2, StringComparison.Ordinal);
        }

        public override int GetMaxArgs()
        {
            return 2;
        }

        public override int GetMinArgs()
        {
            return 2;
        }

        public override string GetName()
        {
            return "EXACT";
        }
    }

    sealed class FindFunction : ScalarFunction
    {
		/// <summary>The minor number of a version; the last two arguments are not used.</summary>
		internal static int b<T0>(T0 version, int key1, int key2) where T0 : class
		{
			return ((System.Version)(object)version).Minor;
		}

		/// <summary>The minor number of a version; the last two arguments are not used.</summary>
		internal static int GetMinor<T0>(T0 version, int key1, int key2) where T0 : class
		{
			return ((System.Version)(object)version).Minor;
		}

        internal sealed class SearchState {
            internal int Index;
            internal IRecordReader2 Owner;
        }
        /// <summary>
        /// Only the third argument, the start position, is flagged by this override.
        /// </summary>
        public override bool IsArgumentRef(int index)
        {
            return index == 2;
        }

        public override object Evaluate(object[] args, bool timeVary)
        {
            string findText = CellValueConverter.ToDisplayString(args[0]);
            string withinText = CellValueConverter.ToDisplayString(args[1]);
            // The start is kept zero-based internally; without a third argument the search begins
            // at the first character.
            int start = 0;

            if (args.Length > 2)
            {
                int[] value = new int[1];
                if (!CellValueConverter.TryGetInt(args[2], value, timeVary))
                    return ExcelError.Value;
                // The formula's start position is one-based, so 1 maps to index 0.
                start = value[0] - 1;
            }

            // A start outside the text is #VALUE!. An empty search text therefore also gives
            // #VALUE!, because no start index is valid for it, even when the search text is empty.
            if (start < 0 || start >= withinText.Length)
                return ExcelError.Value;

            // An empty search text matches immediately at the start position, which is returned
            // one-based.
            if (string.Equals(findText, ""))
                return start + 1;

            // An ordinal search, so case matters and the culture plays no part.
            int index = withinText.IndexOf(findText, start, StringComparison.Ordinal);
            if (index == -1)
                return ExcelError.Value;

            // Converted back to one-based. Example: FIND("b","abcb",3) gives start 2, IndexOf
            // returns 3, and the result is 4.
            return index + 1;
        }

        public override int GetMaxArgs()
        {
            return 2;
        }
        public override int GetMinArgs()
        {
            return 3;
        }
        public override string GetName()
        {
            return "FIND";
        }
    }

    sealed class LeftFunction : ScalarFunction
    {
        /// <summary>
        /// Only the second argument, the character count, is flagged by this override.
        /// </summary>
        public override bool IsArgumentRef(int index)
        {
            return index == 1;
        }

        public override object Evaluate(object[] args, bool timeVary)
        {
            return SliceText(args, timeVary, true);
        }

        /// <summary>
        /// Shared by LEFT (fromLeft true) and RIGHT (fromLeft false): it takes the first or the
        /// last count characters of the first argument's display text, with count defaulting to 1.
        /// </summary>
        internal static object SliceText(object[] args, bool timeVary, bool fromLeft)
        {
            if (args[0] is ExcelError)
                return args[0];

            string sText = CellValueConverter.ToDisplayString(args[0]);
            // Empty or null text is returned before the count is read, so an invalid count is not
            // reported for empty text.
            if (string.IsNullOrEmpty(sText))
                return sText;

            int start = 0;
            int length = 1;

            if (args.Length > 1)
            {
                int[] value = new int[1];
                if (!CellValueConverter.TryGetInt(args[1], value, timeVary))
                    return ExcelError.Value;
                length = value[0];
            }

            // A negative count is #VALUE!; a count of zero is allowed and yields an empty string.
            if (length < 0)
                return ExcelError.Value;

            int end;
            if (fromLeft)
            {
                // The end is clamped to the text length, so an oversize count returns the whole
                // text. Example: "hello" with 3 gives end 3 and "hel".
                end = Math.Min(sText.Length, start + length);
            }
            else
            {
                end = sText.Length;
                // The start is clamped at 0. Example: "hello" with 3 gives start 2 and "llo"; with
                // 10 the start becomes 0 and the whole text is returned.
                start = Math.Max(0, end - length);
            }

            return sText.Substring(start, end - start);
        }

        public override int GetMaxArgs()
        {
            return 1;
        }
        public override string GetName()
        {
            return "LEFT";
        }
        public override int GetMinArgs()
        {
            return 2;
        }
    }

    sealed class MidFunction : ScalarFunction
    {
        public override object Evaluate(object[] args, bool timeVary)
        {
            if (args[0] is ExcelError)
                return args[0];

            string sText = CellValueConverter.ToDisplayString(args[0]);
            // Empty text is returned before either number is read, so bad positions go unreported
            // in that case.
            if (string.IsNullOrEmpty(sText))
                return sText;

            int[] value = new int[1];

            // Start index
            if (!CellValueConverter.TryGetInt(args[1], value, timeVary))
                return ExcelError.Value;
            // The one-based start position becomes a zero-based index.
            int index = value[0] - 1;

            // Length
            if (!CellValueConverter.TryGetInt(args[2], value, timeVary))
                return ExcelError.Value;
            int length = value[0];

            // A start below 1 or a negative length is #VALUE!.
            if (index < 0 || length < 0)
                return ExcelError.Value;

            int textLength = sText.Length;
            // A start past the end is clamped, which makes the result empty rather than an error.
            // Example: MID("abc",5,2) gives index 3, end 3 and "".
            index = Math.Min(index, textLength);
            // The end is clamped so a long length just runs to the end of the text:
            // MID("abcdef",2,3) gives index 1, end 4 and "bcd".
            int end = Math.Min(index + length, textLength);

            return sText.Substring(index, end - index);
        }

        public override int GetMaxArgs()
        {
            return 3;
        }
        public override int GetMinArgs()
        {
            return 3;
        }
        public override string GetName()
        {
            return "MID";
        }
    }

    sealed class ProperFunction : ScalarFunction
    {
		/// <summary>Parses an IP address; throws when the text is none. The last two arguments are not used.</summary>
		internal static System.Net.IPAddress ParseAddress<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return System.Net.IPAddress.Parse((string)(object)text);
		}

        public override object Evaluate(object[] args, bool timeVary)
        {
            if (args[0] is ExcelError)
                return args[0];

            string str_text = CellValueConverter.ToDisplayString(args[0]);
            return Proper(str_text);
        }
        /// <summary>
        /// Leading and trailing spaces are copied unchanged. In between, an ASCII letter becomes
        /// upper case when it starts a word and lower case otherwise, and only a space starts a new
        /// word. Any other character is copied without changing the word state, so "1abc" becomes
        /// "1Abc" and "o'NEIL" becomes "O'neil".
        /// </summary>
        string Proper(string str_text)
        {
            // Text for which IsBlankText reports true is returned unchanged.
            if (CellValueConverter.IsBlankText(str_text))
                return str_text;

            object sb = new TextBuffer3();
            int i = 0;
            int j = str_text.Length;
            // i and j bound the part between the leading and the trailing spaces; only that part
            // is case-converted.
            while (i < j && str_text[i] == ' ')
                i++;
            while (i < j && str_text[j - 1] == ' ')
                j--;
            (sb as TextBuffer3).AppendString(str_text.Substring(0, i));
            bool bNewWord = true;
            for (int x = i; x < j; x++)
            {
                char ch = str_text[x];
                if (ch == ' ')
                {
                    (sb as TextBuffer3).AppendChar(ch);
                    bNewWord = true;
                    continue;
                }
                if (ch >= 'a' && ch <= 'z')
                {
                    if (bNewWord)
                        ch = (char)(ch - 32);
                    bNewWord = false;
                }
                else if (ch >= 'A' && ch <= 'Z')
                {
                    if (!bNewWord)
                        ch = (char)(ch + 32);
                    bNewWord = false;
                }
                (sb as TextBuffer3).AppendChar(ch);
            }
            (sb as TextBuffer3).AppendString(str_text.Substring(j));
            return (sb as TextBuffer3).ToText();
        }
        public override int GetMaxArgs()
        {
            return 1;
        }
        public override int GetMinArgs()
        {
            return 1;
        }
        public override string GetName()
        {
            return "PROPER";
        }
    }
    sealed class ReplaceFunction : ScalarFunction
    {
        public override object Evaluate(object[] args, bool timeVary)
        {
            if (args[0] is ExcelError)
                return args[0];

            // The third argument's error, if any, surfaces through TryGetInt as #VALUE!, while
            // errors in the text and the replacement are returned as they are.
            if (args[3] is ExcelError)
                return args[3];

            string sText = CellValueConverter.ToDisplayString(args[0]);
            string sNewText = CellValueConverter.ToDisplayString(args[3]);

            int[] value = new int[1];
            if (!CellValueConverter.TryGetInt(args[1], value, timeVary))
                return ExcelError.Value;
            // The one-based start becomes zero-based; a start below 1 or a negative length fails
            // the check that follows.
            int start = value[0] - 1;

            if (!CellValueConverter.TryGetInt(args[2], value, timeVary))
                return ExcelError.Value;
            int length = value[0];

            if (start < 0 || length < 0)
                return ExcelError.Value;

            // A start beyond the end is clamped, so the new text is appended at the end.
            start = Math.Min(start, sText.Length);
            object text = new TextBuffer3();
            (text as TextBuffer3).AppendString(sText.Substring(0, start));
            (text as TextBuffer3).AppendString(sNewText);
            // The remainder resumes after the replaced span, clamped to the text length. Example:
            // REPLACE("abcdef",2,3,"X") keeps "a", adds "X", then resumes at index 4 to give
            // "aXef".
            start = Math.Min(start + length, sText.Length);
            (text as TextBuffer3).AppendString(sText.Substring(start));
            return (text as TextBuffer3).ToText();
        }

        public override int GetMaxArgs()
        {
            return 4;
        }
        public override int GetMinArgs()
        {
            return 4;
        }
        public override string GetName()
        {
            return "REPLACE";
        }
    }


    sealed class RepeatFunction : ScalarFunction
    {
        public override object Evaluate(object[] args, bool timeVary)
        {
            string o0 = CellValueConverter.ToDisplayString(args[0]);

            int[] value = new int[1];
            if (!CellValueConverter.TryGetInt(args[1], value, timeVary))
                return ExcelError.Value;

            int countOfRepetitions = value[0];
            if (countOfRepetitions < 0)
                return ExcelError.Value;

            // The product is computed in long so that a huge count cannot overflow int. Results
            // longer than 32767 characters are #VALUE!: "ab" repeated 20000 times would be 40000
            // characters.
            if ((long)countOfRepetitions * o0.Length > 32767)
                return ExcelError.Value;
            object text = new TextBuffer3();

            // A count of zero produces an empty string.
            for (int i = 0; i < countOfRepetitions; i++)
            {
                (text as TextBuffer3).AppendString(o0);
            }
            return (text as TextBuffer3).ToText();
        }


        public override int GetMaxArgs()
        {
            return 2;
        }
        public override int GetMinArgs()
        {
            return 2;
        }
        public override string GetName()
        {
            return "REPT";
        }
    }

    sealed class RightFunction : ScalarFunction
    {
        public override bool IsArgumentRef(int index)
        {
            return index == 1;
        }

        public override object Evaluate(object[] args, bool timeVary)
        {
            // The same slicing as LEFT, taken from the end of the text.
            return LeftFunction.SliceText(args, timeVary, false);
        }

        public override int GetMaxArgs()
        {
            return 1;
        }
        public override int GetMinArgs()
        {
            return 2;
        }
        public override string GetName()
        {
            return "RIGHT";
        }
    }

    sealed class SubstituteFunction : ScalarFunction
    {
        internal sealed class SubstituteState {
            internal CertificateRecord Builder;
            internal bool Matched;
            internal string NewText, OldText, Text;
        }
            /// <summary>
            /// Only the fourth argument, the instance number, is flagged by this override.
            /// </summary>
            public override bool IsArgumentRef(int index)
            {
                return index == 3;
            }

            public override object Evaluate(object[] args, bool timeVary)
            {
                if (args[0] is ExcelError)
                    return args[0];

                string oText = CellValueConverter.ToDisplayString(args[0]);
                string oOldText = CellValueConverter.ToDisplayString(args[1]);
                string oNewText = CellValueConverter.ToDisplayString(args[2]);
                // With an instance number only that one occurrence is replaced; without it every
                // occurrence is.
                if (args.Length > 3)
                {
                    int[] value = new int[1];
                    if (!CellValueConverter.TryGetInt(args[3], value, timeVary))
                        return ExcelError.Value;

                    int nInstance = value[0];
                    if (nInstance < 1)
                        return ExcelError.Value;

                    int nPosition = 0;
                    // Each search resumes just past the previous match, so matches never overlap,
                    // and after the loop nPosition sits just after the nth match.
                    for (int i = 1; i <= nInstance; i++)
                    {
                        int nFound = oText.IndexOf(oOldText, nPosition, StringComparison.Ordinal);
                        // Fewer than n occurrences leaves the text unchanged instead of producing
                        // an error.
                        if (nFound == -1)
                            return oText;
                        nPosition = nFound + oOldText.Length;
                    }

                    // Example: SUBSTITUTE("aXbXc","X","-",2) finds index 1 and then index 3, so
                    // nPosition is 4; the output is "aXb" plus "-" plus "c".
                    object text = new TextBuffer3();
                    (text as TextBuffer3).AppendString(oText.Substring(0, nPosition - oOldText.Length));
                    (text as TextBuffer3).AppendString(oNewText);
                    (text as TextBuffer3).AppendString(oText.Substring(nPosition));
                    return (text as TextBuffer3).ToText();
                }
                else
                {
                    // String.Replace throws on an empty old value, so an empty search text returns
                    // the original text instead.
                    if (oOldText.Length == 0)
                        return oText;

                    // String.Replace with two strings compares ordinally and replaces every
                    // non-overlapping occurrence from left to right.
                    return oText.Replace(oOldText, oNewText);
                }
            }
        public override int GetMaxArgs()
        {
            return 3;
        }
        public override int GetMinArgs()
        {
            return 4;
        }
        public override string GetName()
        {
            return "SUBSTITUTE";
        }
    }

    sealed class TextOrEmptyFunction : ScalarFunction
    {
        internal sealed class FunctionArgs {
            internal ElementList Primary;
            internal ILogger Secondary;
            internal SheetEngine Tertiary;
        }
        public override object Evaluate(object[] args, bool timeVary)
        {
            // Only a string value passes through; numbers, booleans, errors and anything else
            // become an empty string. No display conversion happens here.
            if (args[0] is string)
                return args[0];
            return "";
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override int GetMinArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "T";
        }
    }

    sealed class TrimFunction : ScalarFunction
    {
        public override object Evaluate(object[] args, bool timeVary)
        {
            if (args[0] is ExcelError)
                return args[0];

            string obj_text = CellValueConverter.ToDisplayString(args[0]);

            if (string.IsNullOrEmpty(obj_text))
            {
                return obj_text;
            }
            else
            {
                return trim(obj_text);
            }
        }

        /// <summary>
        /// Removes leading and trailing spaces and collapses each inner run of whitespace
        /// characters to a single character.
        /// </summary>
        string trim(string str_text)
        {
            int i = 0;
            int j = str_text.Length;
            // Only the space character counts when stripping the ends; other whitespace at the
            // ends is handled by the loop below.
            while (i < j && str_text[i] == ' ')
                i++;
            while (i < j && str_text[j - 1] == ' ')
                j--;
            object text = new TextBuffer3(str_text.Length);
            for (int k = i; k < j; k++)
            {
                char ch = str_text[k];
                // A character is dropped when it and the character after it are both whitespace,
                // so in each run only the last character survives. Example: "a   b" becomes "a b".
                if (!CellValueConverter.IsWhitespaceChar(ch)
                    || k + 1 >= str_text.Length
                    || !CellValueConverter.IsWhitespaceChar(str_text[k + 1]))
                {
                    (text as TextBuffer3).AppendChar(ch);
                }
            }
            return (text as TextBuffer3).ToText();
        }
        public override int GetMaxArgs()
        {
            return 1;
        }
        public override int GetMinArgs()
        {
            return 1;
        }
        public override string GetName()
        {

            return "TRIM";
        }
    }

    sealed class UpperFunction : ScalarFunction
    {
        internal sealed class PackedInfo {
            internal int Flags;
            internal long Position;
        }
        public override object Evaluate(object[] args, bool timeVary)
        {
            if (args[0] is ExcelError)
                return args[0];

            // ToUpper without arguments uses the current culture's casing rules, so non-ASCII
            // letters are upper-cased as well.
            return CellValueConverter.ToDisplayString(args[0]).ToUpper();
        }
        public override int GetMaxArgs()
        {
            return 1;
        }
        public override int GetMinArgs()
        {
            return 1;
        }
        public override string GetName()
        {
            return "UPPER";
        }

        internal static string ReadColumnName<T0>(T0 column, int key1, int key2) where T0 : System.Data.DataColumn
        {
            return column.ColumnName;
        }
    }
}
