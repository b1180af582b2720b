/*
 * Builds the literal nodes of a formula tree and a catalogue of text and information spreadsheet
 * functions. TextOperand and ArrayConstant evaluate to their stored values and format themselves
 * back into formula syntax with doubled quotes. Each SpreadsheetFunction receives
 * already-evaluated arguments as an object array and returns a string, number, bool or ErrorValue,
 * often passing an error argument straight through. Numeric arguments are read with
 * FormulaUtil.TryGetInt, TryGetDouble or TryGetBool into a one-element array, with
 * flags.IsEnabled() forwarded; a failed conversion yields ErrorValue.InvalidValue. Positions
 * written in formulas are 1-based and are turned into 0-based indexes by subtracting 1.
 */
namespace FormulaEngine {
    using System;

    /// <summary>
    /// Leaf node for a quoted text literal; the stored string is both its value and, after quote
    /// escaping, its formula text.
    /// </summary>
    internal sealed class TextOperand : FormulaNode {
        /// <summary>
        /// Raw text without surrounding quotes and without doubled inner quotes.
        /// </summary>
        private string text;

        public TextOperand(string text) {
            this.text = text;
        }

        /// <summary>
        /// Ignores position, sheet and flags, because a literal has the same value wherever it is
        /// evaluated.
        /// </summary>
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags) {
            object result = this.text;
            return result;
        }

        public override string Format(int row, int column, FeatureFlags flags) {
            TextBuilder builder = new TextBuilder();
            builder.Append("\"");
            // Inner quotes are doubled so the output reads back as one literal; for example He
            // said "hi" is written as "He said ""hi""" once the outer quotes are added.
            builder.Append(this.text.Replace("\"", "\"\""));
            builder.Append("\"");
            string result = builder.Text();
            return result;
        }

        public override object Clone() {
            // Strings cannot change, so the clone can share the same text instance.
            object result = new TextOperand(this.text);
            return result;
        }
    }

    /// <summary>
    /// Leaf node for an inline array literal, stored as a jagged array in which each inner array is
    /// one row.
    /// </summary>
    internal sealed class ArrayConstant : FormulaNode {
        /// <summary>
        /// Rows may have different lengths; Format and Clone walk each row by its own length.
        /// </summary>
        private object[][] rows;

        public ArrayConstant(object[][] rows) {
            this.rows = rows;
        }

        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags) {
            // Wraps the stored rows in a ValueBlock without copying them, so the block and this
            // node refer to the same arrays.
            object result = new ValueBlock(this.rows);
            return result;
        }

        /// <summary>
        /// Rebuilds the literal with rows joined by semicolons and the values of a row joined by
        /// commas; for rows [["a","b"],["c"]] the output is {"a","b";"c"}.
        /// </summary>
        public override string Format(int row, int column, FeatureFlags flags) {
            TextBuilder builder = new TextBuilder();
            builder.Append("{");
            for (int rowIndex = 0; rowIndex < this.rows.Length; ++rowIndex) {
                if (rowIndex > 0) {
                    builder.Append(";");
                }

                object[] values = this.rows[rowIndex];
                for (int columnIndex = 0; columnIndex < values.Length; ++columnIndex) {
                    if (columnIndex > 0) {
                        builder.Append(",");
                    }

                    // Only strings are quoted, with inner quotes doubled; numbers, bools and
                    // errors are written as FormulaUtil.ToText renders them.
                    if (values[columnIndex] is string) {
                        builder.Append("\"");
                        builder.Append(((string)values[columnIndex]).Replace("\"", "\"\""));
                        builder.Append("\"");
                    } else {
                        builder.Append(FormulaUtil.ToText(values[columnIndex]));
                    }
                }
            }

            builder.Append("}");
            string result = builder.Text();
            return result;
        }

        /// <summary>
        /// Allocates a fresh outer array and a fresh array for each row, filling each from the
        /// matching source row through TimeUtility.CopyArray, so changing a row of the clone leaves
        /// the original's row arrays alone.
        /// </summary>
        public override object Clone() {
            object[][] copy = new object[this.rows.Length][];
            for (int index = 0; index < copy.Length; ++index) {
                copy[index] = new object[this.rows[index].Length];
                TimeUtility.CopyArray(this.rows[index], 0, copy[index], 0, this.rows[index].Length);
            }

            object result = new ArrayConstant(copy);
            return result;
        }
    }

    /// <summary>
    /// Mutable pair of evaluation settings; visible starts true and locked starts false until the
    /// setters change them.
    /// </summary>
    internal sealed class EvaluationFlags {
        private bool visible = true;

        private bool locked = false;

        public bool IsVisible() {
            bool result = this.visible;
            return result;
        }

        public void SetVisible(bool value) {
            this.visible = value;
        }

        public bool IsLocked() {
            bool result = this.locked;
            return result;
        }

        public void SetLocked(bool value) {
            this.locked = value;
        }
    }

    /// <summary>
    /// Describes a function to the engine: its name, a numeric kind, and whether it yields a scalar
    /// and accepts references, which default to yes and no respectively.
    /// </summary>
    internal abstract class FunctionBase {
        /// <summary>
        /// Three shared instances, created once when the type is first used and exposed as public
        /// static fields.
        /// </summary>
        public static FunctionBase DefaultFunction = new OpenParenToken();

        public static FunctionBase ArrayFunction = new CloseParenToken();

        public static FunctionBase ReferenceFunction = new ArgumentSeparator();

        public abstract string FunctionName();

        public abstract int Kind();

        public virtual bool ReturnsScalar() {
            bool result = true;
            return result;
        }

        public virtual bool AcceptsReferences() {
            bool result = false;
            return result;
        }
    }

    /// <summary>
    /// Base for functions that work on evaluated argument values alone; Evaluate is the required
    /// entry point, and MinArgs and MaxArgs give the allowed argument range.
    /// </summary>
    internal abstract class SpreadsheetFunction : FunctionBase {
        public abstract object Evaluate(object[] args, FeatureFlags flags);

        public abstract int MaxArgs();

        public abstract int MinArgs();

        /// <summary>
        /// Defaults to false; subclasses return true for particular counts, such as LEFT and RIGHT
        /// for 1, FIND and SEARCH for 2, and SUBSTITUTE for 3.
        /// </summary>
        public virtual bool AcceptsArgCount(int count) {
            bool result = false;
            return result;
        }

        /// <summary>
        /// Reports kind 0; none of the functions in this file override it.
        /// </summary>
        public override int Kind() {
            int result = 0;
            return result;
        }

        /// <summary>
        /// Only functions that override this can use the cell position and worksheet; the default
        /// refuses with NotSupportedException.
        /// </summary>
        public virtual object EvaluateInContext(object[] args, int row, int column, Worksheet sheet) {
            throw new NotSupportedException("The method cannot work with context free functions.");
        }

        /// <summary>
        /// Defaults here are not volatile, not returning a reference, and cacheable; ISREF is the
        /// one function in this file that changes the reference-related defaults.
        /// </summary>
        public virtual bool IsVolatile() {
            bool result = false;
            return result;
        }

        public virtual bool ReturnsReference() {
            bool result = false;
            return result;
        }

        public virtual bool IsCacheable() {
            bool result = true;
            return result;
        }
    }

    internal sealed class LengthFunction : SpreadsheetFunction {
        /// <summary>
        /// Returns the length of the argument's text as an int, counting UTF-16 units, for example
        /// 3 for "abc"; an error argument is returned unchanged.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // ToText is applied first, so a non-text value is measured by the length of its
                // text form.
                result = text.Length;
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "LEN";
            return result;
        }
    }

    internal sealed class LowerFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // The parameterless string.ToLower follows the current culture, so the result can
                // differ between cultures.
                result = text.ToLower();
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "LOWER";
            return result;
        }
    }

    /// <summary>
    /// Turns an integer character code into a one-character string; codes outside 0 to 255 give
    /// InvalidValue.
    /// </summary>
    internal sealed class CharFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                // One-element array that TryGetInt fills with the converted number.
                int[] number = new int[1];
                if (!FormulaUtil.TryGetInt(args[0], number, flags.IsEnabled())) {
                    result = ErrorValue.InvalidValue;
                } else {
                    int code = number[0];
                    // Rejects -1 and 256 alike; the accepted range is 0 through 255 inclusive.
                    if (code < 0 || code >= 256) {
                        result = ErrorValue.InvalidValue;
                    } else {
                        char[] chars = new char[1];
                        // The code is cast straight to a UTF-16 char, with no code-page
                        // translation.
                        chars[0] = (char)code;
                        result = new string(chars);
                    }
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "CHAR";
            return result;
        }
    }

    internal sealed class UpperFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // Like LOWER, relies on the current culture through the parameterless ToUpper.
                result = text.ToUpper();
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "UPPER";
            return result;
        }
    }

    /// <summary>
    /// Removes leading and trailing space characters and shortens each run of whitespace inside the
    /// text to a single character.
    /// </summary>
    internal sealed class TrimFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // Empty text is returned directly, skipping the scans below.
                if (text.Length <= 0) {
                    result = text;
                } else {
                    int start = 0;
                    int end;
                    // Advances start past leading ' ' characters only; the start < end test stops
                    // it on an all-space string, which then yields empty text.
                    for (end = text.Length; start < end && text[start] == ' '; ++start) {
                    }

                    // Moves end back over trailing ' ' characters, never past start.
                    for (; end > start && text[end - 1] == ' '; --end) {
                    }

                    TextBuilder builder = new TextBuilder(text.Length);
                    for (int index = start; index < end; ++index) {
                        char current = text[index];
                        // A whitespace character is dropped when the next one is whitespace too,
                        // so each run keeps only its last character; "  a   b  " gives start 2 and
                        // end 7, the three inner spaces shrink to one, and the result is "a b".
                        if (FormulaUtil.IsWhitespace(current) && index + 1 < text.Length && FormulaUtil.IsWhitespace(text[index + 1])) {
                            continue;
                        }

                        builder.Append(current);
                    }

                    result = builder.Text();
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "TRIM";
            return result;
        }
    }

    /// <summary>
    /// Removes control characters from the argument's text, returning empty text as it is and
    /// passing an error argument through.
    /// </summary>
    internal sealed class CleanFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                if (text.Length <= 0) {
                    result = text;
                } else {
                    int start = 0;
                    int end = text.Length;
                    TextBuilder builder = new TextBuilder(text.Length);
                    for (int index = start; index < end; ++index) {
                        char current = text[index];
                        // Every character with a code below 32 is dropped and all others are kept,
                        // so "a", tab, "b" becomes "ab" because a tab is code 9.
                        if (current >= 32) {
                            builder.Append(current);
                        }
                    }

                    result = builder.Text();
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "CLEAN";
            return result;
        }
    }

    /// <summary>
    /// Extracts count characters starting at a 1-based position, with both ends clamped to the text
    /// length.
    /// </summary>
    internal sealed class MidFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // Empty text is returned before the position and count are converted, so their
                // values do not matter in that case.
                if (text.Length <= 0) {
                    result = text;
                } else {
                    int[] number = new int[1];
                    if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                        result = ErrorValue.InvalidValue;
                    } else {
                        // Converts the 1-based position to a 0-based index; position 1 becomes 0
                        // and position 0 becomes -1, which the check below rejects.
                        int start = number[0] - 1;
                        if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled())) {
                            result = ErrorValue.InvalidValue;
                        } else {
                            int count = number[0];
                            if (start < 0 || count < 0) {
                                result = ErrorValue.InvalidValue;
                            } else {
                                int length = text.Length;
                                // Clamping lets a far start or large count yield shorter or empty
                                // text instead of an error: for "spreadsheet", position 3 and
                                // count 4 give start 2, end 6 and "read", while position 20 gives
                                // start 11 and an empty result.
                                start = System.Math.Min(start, length);
                                int end = System.Math.Min(start + count, length);
                                result = TextHelper.Slice(text, start, end);
                            }
                        }
                    }
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 3;
            return result;
        }

        public override int MinArgs() {
            int result = 3;
            return result;
        }

        public override string FunctionName() {
            string result = "MID";
            return result;
        }
    }

    /// <summary>
    /// Takes characters from the start of the text, with an optional count argument, sharing its
    /// slicing with RIGHT through SliceText.
    /// </summary>
    internal sealed class LeftFunction : SpreadsheetFunction {
        /// <summary>
        /// Returns true only for the one-argument form.
        /// </summary>
        public override bool AcceptsArgCount(int count) {
            bool result = count == 1;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = LeftFunction.SliceText(args, flags, true);
            return result;
        }

        public override int MaxArgs() {
            int result = 2;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "LEFT";
            return result;
        }

        /// <summary>
        /// Shared by LEFT and RIGHT: fromLeft true takes the first count characters and false the
        /// last count; the count defaults to 1 when only the text is given.
        /// </summary>
        internal static object SliceText(object[] args, FeatureFlags flags, bool fromLeft) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                if (text.Length <= 0) {
                    result = text;
                } else {
                    int start = 0;
                    int count = 1;
                    if (args.Length > 1) {
                        int[] number = new int[1];
                        if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                            // A count that cannot be read as an integer ends the call with
                            // InvalidValue.
                            return ErrorValue.InvalidValue;
                        }

                        count = number[0];
                    }

                    // Zero is allowed and gives empty text; only negative counts fail.
                    if (count < 0) {
                        result = ErrorValue.InvalidValue;
                    } else if (fromLeft) {
                        // For "formula" and count 3 this is Slice(0, 3), giving "for"; a count
                        // above the length is clamped to the whole text.
                        int end = System.Math.Min(text.Length, start + count);
                        result = TextHelper.Slice(text, start, end);
                    } else {
                        int end = text.Length;
                        // For "formula" and count 3, start is 7 - 3 = 4 and the result is "ula";
                        // Math.Max keeps start at 0 when the count exceeds the length.
                        start = System.Math.Max(0, end - count);
                        result = TextHelper.Slice(text, start, end);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Same argument rules as LEFT; only the fromLeft flag passed to SliceText differs.
    /// </summary>
    internal sealed class RightFunction : SpreadsheetFunction {
        public override bool AcceptsArgCount(int count) {
            bool result = count == 1;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = LeftFunction.SliceText(args, flags, false);
            return result;
        }

        public override int MaxArgs() {
            int result = 2;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "RIGHT";
            return result;
        }
    }

    /// <summary>
    /// Joins the text of all arguments in order, expanding ValueBlock arguments into their
    /// individual values.
    /// </summary>
    internal sealed class ConcatenateFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            TextBuilder builder = new TextBuilder();
            for (int index = 0; index < args.Length; ++index) {
                if (args[index] is ValueBlock) {
                    // Each block is flattened into one array, whose values are appended in the
                    // order Flatten returns them.
                    object[] values = ((ValueBlock)args[index]).Flatten(true);
                    for (int valueIndex = 0; valueIndex < values.Length; ++valueIndex) {
                        object value = values[valueIndex];
                        // The first error met, scanning arguments left to right and block values
                        // in order, is returned instead of the partial text.
                        if (value is ErrorValue) {
                            return value;
                        }

                        builder.Append(FormulaUtil.ToText(value));
                    }
                } else {
                    if (args[index] is ErrorValue) {
                        return args[index];
                    }

                    // For "a", a block holding "b" and "c", and then "d", the result is "abcd".
                    builder.Append(FormulaUtil.ToText(args[index]));
                }
            }

            result = builder.Text();
            return result;
        }

        /// <summary>
        /// Allows up to 255 arguments, each of which may itself be a block.
        /// </summary>
        public override int MaxArgs() {
            int result = 255;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "CONCATENATE";
            return result;
        }
    }

    /// <summary>
    /// Compares the text of both arguments with string.Equals, which is ordinal and case-sensitive,
    /// so "A" and "a" give false.
    /// </summary>
    internal sealed class ExactFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            // An error in the first argument is returned in preference to one in the second.
            if (args[0] is ErrorValue) {
                result = args[0];
            } else if (args[1] is ErrorValue) {
                result = args[1];
            } else {
                string first = FormulaUtil.ToText(args[0]);
                string second = FormulaUtil.ToText(args[1]);
                result = first.Equals(second);
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 2;
            return result;
        }

        public override int MinArgs() {
            int result = 2;
            return result;
        }

        public override string FunctionName() {
            string result = "EXACT";
            return result;
        }
    }

    /// <summary>
    /// Repeats text a given number of times, refusing results longer than 32767 characters.
    /// </summary>
    internal sealed class RepeatFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            // An error in the first argument is returned as it is; otherwise the argument is
            // converted to text and the count is validated.
            if (args[0] is ErrorValue) {
                return args[0];
            }

            string text = FormulaUtil.ToText(args[0]);
            int[] number = new int[1];
            object result;
            if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                result = ErrorValue.InvalidValue;
            } else {
                // The length check below multiplies in long, so a huge count cannot wrap around
                // int and slip under the limit; "ab" with count 20000 needs 40000 characters and
                // is rejected.
                int times = number[0];
                if (times < 0) {
                    result = ErrorValue.InvalidValue;
                } else if ((long)times * text.Length > 32767) {
                    result = ErrorValue.InvalidValue;
                } else {
                    // A count of 0, or empty text with any non-negative count, produces empty
                    // text.
                    TextBuilder builder = new TextBuilder();
                    for (int index = 0; index < times; ++index) {
                        builder.Append(text);
                    }

                    result = builder.Text();
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 2;
            return result;
        }

        public override int MinArgs() {
            int result = 2;
            return result;
        }

        public override string FunctionName() {
            string result = "REPT";
            return result;
        }
    }

    /// <summary>
    /// Locates one text inside another and returns the 1-based position of the match.
    /// </summary>
    internal sealed class FindFunction : SpreadsheetFunction {
        /// <summary>
        /// Returns true only for the form without a start position.
        /// </summary>
        public override bool AcceptsArgCount(int count) {
            bool result = count == 2;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            string findText = FormulaUtil.ToText(args[0]);
            string withinText = FormulaUtil.ToText(args[1]);
            int start = 0;
            if (args.Length > 2) {
                int[] number = new int[1];
                if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled())) {
                    return ErrorValue.InvalidValue;
                }

                // The optional third argument is a 1-based start position; without it the search
                // begins at index 0.
                start = number[0] - 1;
            }

            // The start must fall inside withinText, so an empty withinText gives InvalidValue for
            // any start.
            if (start < 0 || start >= withinText.Length) {
                result = ErrorValue.InvalidValue;
            } else if (findText == "") {
                result = start + 1;
            } else {
                // string.IndexOf(string, int) compares with the current culture; for "c" in
                // "abcabc" from position 4 it finds index 5 and the function returns 6.
                int position = withinText.IndexOf(findText, start);
                if (position == -1) {
                    result = ErrorValue.InvalidValue;
                } else {
                    result = position + 1;
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 3;
            return result;
        }

        public override int MinArgs() {
            int result = 2;
            return result;
        }

        public override string FunctionName() {
            string result = "FIND";
            return result;
        }
    }

    /// <summary>
    /// Capitalizes the first letter of each word and lowers the rest, using the current culture.
    /// </summary>
    internal sealed class ProperFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                result = this.ToProperCase(text);
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "PROPER";
            return result;
        }

        private string ToProperCase(string text) {
            // Lowering first matters because TextInfo.ToTitleCase leaves words that are entirely
            // upper case as they are; with it, "hELLO WORLD" becomes "Hello World".
            string result = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower(System.Globalization.CultureInfo.CurrentCulture));
            return result;
        }
    }

    /// <summary>
    /// Replaces count characters at a 1-based position with new text; the arguments are old text,
    /// position, count and new text, in that order.
    /// </summary>
    internal sealed class ReplaceFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            // Errors in the two text arguments are checked before the numeric ones are converted.
            if (args[0] is ErrorValue) {
                result = args[0];
            } else if (args[3] is ErrorValue) {
                result = args[3];
            } else {
                string oldText = FormulaUtil.ToText(args[0]);
                string newText = FormulaUtil.ToText(args[3]);
                int[] number = new int[1];
                if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                    result = ErrorValue.InvalidValue;
                } else {
                    // Position 1 maps to index 0; position 0 or below becomes negative and is
                    // rejected together with a negative count.
                    int start = number[0] - 1;
                    if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled())) {
                        result = ErrorValue.InvalidValue;
                    } else {
                        int count = number[0];
                        if (start < 0 || count < 0) {
                            result = ErrorValue.InvalidValue;
                        } else {
                            // For "abcdef", position 2, count 3 and "X": the prefix is "a", the
                            // tail starts at min(1 + 3, 6) = 4, so the result is "aXef".
                            start = System.Math.Min(start, oldText.Length);
                            TextBuilder builder = new TextBuilder();
                            builder.Append(TextHelper.Slice(oldText, 0, start));
                            builder.Append(newText);
                            // A position past the end appends: "abc" with position 10 and count 1
                            // clamps both indexes to 3 and yields "abcZ" for new text "Z".
                            start = System.Math.Min(start + count, oldText.Length);
                            builder.Append(TextHelper.Tail(oldText, start));
                            result = builder.Text();
                        }
                    }
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 4;
            return result;
        }

        public override int MinArgs() {
            int result = 4;
            return result;
        }

        public override string FunctionName() {
            string result = "REPLACE";
            return result;
        }
    }

    /// <summary>
    /// Replaces occurrences of one text with another, either all of them or only the nth when a
    /// fourth argument is given.
    /// </summary>
    internal sealed class SubstituteFunction : SpreadsheetFunction {
        /// <summary>
        /// Returns true only for the three-argument form.
        /// </summary>
        public override bool AcceptsArgCount(int count) {
            bool result = count == 3;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                string oldText = FormulaUtil.ToText(args[1]);
                string newText = FormulaUtil.ToText(args[2]);
                if (args.Length <= 3) {
                    // string.Replace throws on an empty search string, so empty old text returns
                    // the text unchanged instead.
                    if (oldText.Length == 0) {
                        result = text;
                    } else {
                        // string.Replace with string arguments matches ordinally and replaces
                        // every non-overlapping occurrence.
                        result = text.Replace(oldText, newText);
                    }
                } else {
                    int[] number = new int[1];
                    if (!FormulaUtil.TryGetInt(args[3], number, flags.IsEnabled())) {
                        result = ErrorValue.InvalidValue;
                    } else {
                        int instance = number[0];
                        // Instance numbers start at 1; zero or a negative number is rejected.
                        if (instance <= 0) {
                            return ErrorValue.InvalidValue;
                        }

                        int position = 0;
                        // Each found occurrence moves position past its end, so matches do not
                        // overlap; after the loop position is the end of the nth match.
                        for (int occurrence = 1; occurrence <= instance; ++occurrence) {
                            // IndexOf(string, int) compares with the current culture, unlike the
                            // ordinal Replace of the three-argument form.
                            int found = text.IndexOf(oldText, position);
                            if (found == -1) {
                                // Fewer than instance occurrences leaves the text unchanged rather
                                // than giving an error.
                                return text;
                            }

                            position = found + oldText.Length;
                        }

                        TextBuilder builder = new TextBuilder();
                        // For "a-b-c", "-", "+" and instance 2, matches at 1 and 3 leave position
                        // 4, so the parts are "a-b", "+" and "c", giving "a-b+c".
                        builder.Append(TextHelper.Slice(text, 0, position - oldText.Length));
                        builder.Append(newText);
                        builder.Append(TextHelper.Tail(text, position));
                        result = builder.Text();
                    }
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 4;
            return result;
        }

        public override int MinArgs() {
            int result = 3;
            return result;
        }

        public override string FunctionName() {
            string result = "SUBSTITUTE";
            return result;
        }
    }

    /// <summary>
    /// Returns its argument only when it is a string; any other value, errors included, becomes
    /// FormulaUtil.EmptyText.
    /// </summary>
    internal sealed class TextTypeFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is string) {
                result = args[0];
            } else {
                result = FormulaUtil.EmptyText;
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "T";
            return result;
        }
    }

    /// <summary>
    /// Turns an argument into a number, first as a plain number and, failing that, as a date
    /// converted to its numeric form.
    /// </summary>
    internal sealed class ValueFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            double[] number = new double[1];
            if (FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())) {
                result = number[0];
            } else {
                System.DateTime[] date = new System.DateTime[1];
                // Both steps must succeed: the value must read as a DateTime and that DateTime
                // must convert to a double; otherwise the result is InvalidValue.
                if (FormulaUtil.TryGetDateTime(args[0], date, flags.IsEnabled(), true) && FormulaUtil.TryGetDouble(date[0], number, flags.IsEnabled())) {
                    result = number[0];
                } else {
                    result = ErrorValue.InvalidValue;
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "VALUE";
            return result;
        }
    }

    /// <summary>
    /// Formats a rounded number as text with a fixed number of decimals, optionally without digit
    /// grouping.
    /// </summary>
    internal sealed class FixedFunction : SpreadsheetFunction {
        /// <summary>
        /// Returns true for any positive count.
        /// </summary>
        public override bool AcceptsArgCount(int count) {
            bool result = count > 0;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            // Two decimals are used when the second argument is absent.
            int decimals = 2;
            if (args.Length > 1) {
                int[] number = new int[1];
                if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                    return ErrorValue.InvalidValue;
                }

                decimals = number[0];
            }

            // The third argument is true to suppress grouping, so its value is inverted; without
            // it grouping is on.
            bool useGrouping = true;
            if (args.Length > 2) {
                bool[] noCommas = new bool[1];
                if (!FormulaUtil.TryGetBool(args[2], noCommas, flags.IsEnabled())) {
                    return ErrorValue.InvalidValue;
                }

                useGrouping = !noCommas[0];
            }

            object[] roundArgs = new object[] {args[0], decimals
            };
            // Rounding goes through RoundFunction with a two-element argument array, and any
            // ErrorValue it returns is passed through.
            object rounded = FunctionRegistry2.RoundFunction.Evaluate(roundArgs, flags);
            if (rounded is ErrorValue) {
                result = rounded;
            } else {
                double value = (double)rounded;
                System.Text.StringBuilder format = new System.Text.StringBuilder();
                if (useGrouping) {
                    format.Append("N");
                } else {
                    format.Append("F");
                }

                // The format string takes no negative precision, so negative decimals use zero
                // digits while the rounding above still receives the negative count.
                if (decimals <= 0) {
                    format.Append(0);
                } else {
                    format.Append(decimals);
                }

                // For 1234.567 with decimals 1 and grouping on, the format is "N1", and in a
                // culture using commas for grouping and a point for decimals the text is
                // "1,234.6".
                result = value.ToString(format.ToString(), (System.IFormatProvider) System.Globalization.CultureInfo.CurrentCulture);
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 3;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "FIXED";
            return result;
        }
    }

    /// <summary>
    /// Formats a rounded number as currency text in the current culture with a chosen number of
    /// decimals.
    /// </summary>
    internal sealed class DollarFunction : SpreadsheetFunction {
        public override bool AcceptsArgCount(int count) {
            bool result = count > 0;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            int decimals = 2;
            if (args.Length > 1) {
                int[] number = new int[1];
                if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled())) {
                    return ErrorValue.InvalidValue;
                }

                decimals = number[0];
            }

            // NumberFormatInfo.CurrencyDecimalDigits accepts only 0 through 99, so larger counts
            // are rejected here and negative ones are clamped to 0 below.
            if (decimals > 99) {
                result = ErrorValue.InvalidValue;
            } else {
                object[] roundArgs = new object[] {args[0], decimals
                };
                object rounded = FunctionRegistry2.RoundFunction.Evaluate(roundArgs, flags);
                if (rounded is ErrorValue) {
                    result = rounded;
                } else {
                    double value = (double)rounded;
                    // Cloning gives a writable copy, so the current culture's shared format object
                    // is left unchanged.
                    System.Globalization.NumberFormatInfo format = (System.Globalization.NumberFormatInfo) System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
                    format.CurrencyDecimalDigits = decimals < 0 ? 0 : decimals;
                    // With decimals 2, a value such as 1234.5 is written with two decimals, using
                    // the culture's currency symbol and pattern.
                    result = value.ToString("C", (System.IFormatProvider)format);
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 2;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "DOLLAR";
            return result;
        }
    }

    /// <summary>
    /// Returns the numeric UTF-16 value of the first character of the argument's text.
    /// </summary>
    internal sealed class CodeFunction : SpreadsheetFunction {
        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else {
                string text = FormulaUtil.ToText(args[0]);
                // Empty text has no first character and gives InvalidValue.
                if (FormulaUtil.IsNullOrEmpty(text)) {
                    result = ErrorValue.InvalidValue;
                } else {
                    char first = text[0];
                    // Only text[0] is read, so a character outside the basic plane yields the
                    // first unit of its surrogate pair.
                    result = (int)first;
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        public override string FunctionName() {
            string result = "CODE";
            return result;
        }
    }

    /// <summary>
    /// Finds one text inside another through TextCriterion matching and returns the 1-based
    /// position of the match.
    /// </summary>
    internal sealed class SearchFunction : SpreadsheetFunction {
        public override bool AcceptsArgCount(int count) {
            bool result = count == 2;
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else if (args[1] is ErrorValue) {
                result = args[1];
            } else {
                string findText = FormulaUtil.ToText(args[0]);
                string withinText = FormulaUtil.ToText(args[1]);
                int start = 0;
                if (args.Length > 2) {
                    int[] number = new int[1];
                    if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled())) {
                        return ErrorValue.InvalidValue;
                    }

                    // Converts the optional 1-based start to 0-based; the converted value goes
                    // straight to IndexOfMatch.
                    start = number[0] - 1;
                }

                // The criterion is built with ComparisonOperator.None and the two flags shown; how
                // text matches is decided by TextCriterion.
                TextCriterion criterion = new TextCriterion(ComparisonOperator.None, findText, true, false);
                int position = criterion.IndexOfMatch(withinText, start);
                // IndexOfMatch reports no match as -1, which becomes InvalidValue; a found index
                // is returned plus one.
                if (position == -1) {
                    result = ErrorValue.InvalidValue;
                } else {
                    result = position + 1;
                }
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 3;
            return result;
        }

        public override int MinArgs() {
            int result = 2;
            return result;
        }

        public override string FunctionName() {
            string result = "SEARCH";
            return result;
        }
    }

    /// <summary>
    /// Reports true for any ErrorValue argument, NotAvailable included, and false for everything
    /// else.
    /// </summary>
    internal sealed class IsErrorFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISERROR";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            string text = FormulaUtil.ToText(args[0]);
            object result = args[0] is ErrorValue;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    internal sealed class ErrorTypeFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ERROR.TYPE";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            // Each known error instance maps to a number from 1 to 7 by reference identity; any
            // other argument, a non-error included, yields the NotAvailable error value itself.
            object value = args[0];
            return value == (object)ErrorValue.NullReference ? 1
                : value == (object)ErrorValue.DivideByZero ? 2
                : value == (object)ErrorValue.InvalidValue ? 3
                : value == (object)ErrorValue.InvalidReference ? 4
                : value == (object)ErrorValue.InvalidName ? 5
                : value == (object)ErrorValue.InvalidNumber ? 6
                : value == (object)ErrorValue.NotAvailable ? 7
                : (object)ErrorValue.NotAvailable;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// True only when the evaluated argument is null; empty text counts as not blank.
    /// </summary>
    internal sealed class IsBlankFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISBLANK";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] == null;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Like ISERROR but false for NotAvailable, which is compared by reference.
    /// </summary>
    internal sealed class IsErrFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISERR";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] is ErrorValue && !(args[0] == (object)ErrorValue.NotAvailable);
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// True only for a boxed bool; text such as "TRUE" gives false.
    /// </summary>
    internal sealed class IsLogicalFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISLOGICAL";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] is bool;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Tests whether a number is even after StatsMath.FloorSafe is applied to its absolute value.
    /// </summary>
    internal sealed class IsEvenFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISEVEN";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            double[] number = new double[1];
            // Values that cannot be read as a number give InvalidValue rather than false.
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())) {
                result = ErrorValue.InvalidValue;
            } else {
                // Taking the absolute value first makes negative inputs test like their positive
                // counterparts: -4 becomes 4, 4 % 2.0 is 0, and the result is true.
                double value = StatsMath.FloorSafe(System.Math.Abs(number[0]));
                result = value % 2.0 == 0.0;
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// True only for the NotAvailable instance, compared by reference.
    /// </summary>
    internal sealed class IsNaFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISNA";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] == (object)ErrorValue.NotAvailable;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Negation of the ISTEXT test, so null, numbers, bools and errors all give true.
    /// </summary>
    internal sealed class IsNonTextFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISNONTEXT";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = !(args[0] is string);
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Delegates to FormulaUtil.IsNumericType, so only values of a numeric type count; text that
    /// looks like a number is not converted here.
    /// </summary>
    internal sealed class IsNumberFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISNUMBER";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = FormulaUtil.IsNumericType(args[0]);
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Tests whether a number is odd, using the same floor and absolute-value steps as ISEVEN.
    /// </summary>
    internal sealed class IsOddFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISODD";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            double[] number = new double[1];
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())) {
                result = ErrorValue.InvalidValue;
            } else {
                double value = StatsMath.FloorSafe(System.Math.Abs(number[0]));
                // Exact negation of the ISEVEN test: -3 becomes 3, 3 % 2.0 is 1, and the result is
                // true.
                result = !(value % 2.0 == 0.0);
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// True only for a ValueBlock whose GetRange returns a non-null range.
    /// </summary>
    internal sealed class IsReferenceFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISREF";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] is ValueBlock && ((ValueBlock)args[0]).GetRange() != null;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }

        /// <summary>
        /// Marks the function as returning a non-scalar reference and accepting references, the
        /// only function in this file to change these defaults.
        /// </summary>
        public override bool ReturnsScalar() {
            bool result = false;
            return result;
        }

        public override bool ReturnsReference() {
            bool result = true;
            return result;
        }

        public override bool AcceptsReferences() {
            bool result = true;
            return result;
        }
    }

    /// <summary>
    /// True only for a string argument; null and numbers give false.
    /// </summary>
    internal sealed class IsTextFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "ISTEXT";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result = args[0] is string;
            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }

    /// <summary>
    /// Converts an argument to a number: numeric values as themselves, true to 1.0 and false to
    /// 0.0, errors unchanged, and anything else, text and null included, to 0.0.
    /// </summary>
    internal sealed class NumberFunction : SpreadsheetFunction {
        public override string FunctionName() {
            string result = "N";
            return result;
        }

        public override object Evaluate(object[] args, FeatureFlags flags) {
            object result;
            if (args[0] is ErrorValue) {
                result = args[0];
            } else if (FormulaUtil.IsNumericType(args[0])) {
                double[] number = new double[1];
                // IsNumericType has already been checked, so the TryGetDouble result is not
                // tested.
                FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled());
                result = number[0];
            } else if (args[0] is bool) {
                double value = (bool)args[0] ? 1.0 : 0.0;
                result = value;
            } else {
                result = 0.0;
            }

            return result;
        }

        public override int MaxArgs() {
            int result = 1;
            return result;
        }

        public override int MinArgs() {
            int result = 1;
            return result;
        }
    }
}
