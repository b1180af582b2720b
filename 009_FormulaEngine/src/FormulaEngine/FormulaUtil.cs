/*
 * Static helpers the formula engine uses to classify text, convert boxed cell values to numbers,
 * integers, dates, booleans and text, map operator text to operator objects, and translate between
 * A1-style cell names and zero-based row and column indexes. Each Try conversion reports success
 * through its bool return and writes the converted value into element 0 of an array the caller
 * supplies, so callers must pass an array with at least one element. Several helpers raise
 * FormulaException carrying a RecalcEngine error number, while ReportParseError can either throw
 * or return FormulaNode.Empty. Every bounds check compares against Worksheet.MaxRowIndex and
 * Worksheet.MaxColumnIndex.
 */
using System;
using System.Globalization;
using System.Text;
using FormulaEngine;

namespace FormulaEngine
{
    /// <summary>
    /// Helper class to handle cell value translation from and to the best appropriate type.
    /// </summary>
    internal sealed class FormulaUtil
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated from outside, since
        /// every member is static.
        /// </summary>
        private FormulaUtil()
        {
        }

        public static bool IsWhitespace(char c)
        {

            bool flag = Char.IsWhiteSpace(c);

            return flag;
        }

        public static bool IsDigit(char c)
        {

            bool flag = Char.IsDigit(c);

            return flag;
        }

        public static bool IsLetter(char c)
        {

            bool flag = Char.IsLetter(c);

            return flag;
        }

        /// <summary>
        /// This is the same test as IsWhitespace: Char.IsWhiteSpace, which also accepts tabs and
        /// line breaks.
        /// </summary>
        public static bool IsSpace(char c)
        {

            bool flag = Char.IsWhiteSpace(c);

            return flag;
        }

        /// <summary> This function determines whether a string can be a valid double,
        /// returns true if so, false otherwise.
        /// </summary>
        public static bool IsNumericText(string text)
        {

            int index;
            if (text == null || text.Length == 0)
            { return false; }
            index = 0;
            // An optional leading sign is skipped, and a sign on its own, such as "-", is rejected
            // by the next check.
            if (index < text.Length && (text[index] == '+' || text[index] == '-'))
            { index++; }
            if (index == text.Length)
            { return false; }
            // digits counts both integer and fraction digits, so ".5" and "5." pass but "." alone
            // fails.
            int digits = 0;
            while (index < text.Length && IsDigit(text[index]))
            { index++; digits++; }
            if (index < text.Length && text[index] == '.')
            { index++; }
            while (index < text.Length && IsDigit(text[index]))
            { index++; digits++; }
            if (digits == 0)
            { return false; }
            // Only an upper-case 'E' starts an exponent. In "1e5" the 'e' is never consumed, so
            // the final length check returns false.
            if (index < text.Length && text[index] == 'E')
            {
                index++;
                if (index < text.Length && (text[index] == '+' || text[index] == '-'))
                { index++; }
                // The exponent must contain at least one digit, so "1E" and "1E+" fail.
                if (index == text.Length || !IsDigit(text[index]))
                { return false; }
            }
            // This consumes the exponent digits. For "-1.5E+3" the index ends at 7, which equals
            // the length, so the result is true.
            while (index < text.Length && IsDigit(text[index]))
            { index++; }
            return index == text.Length;
        }

        /// <summary>
        /// Checks to see whether a higher layer object is a NUMBER.
        /// </summary>
        public static bool IsNumericType(object value)
        {
            // DateTime counts as numeric here, while char and bool do not, even though
            // TryConvertToDouble converts chars.
            bool flag =
              value is Double
              || value is float
              || value is Int16
              || value is Int32
              || value is byte
              || value is long
              || value is DateTime
              || value is decimal
              || value is sbyte
              || value is uint
              || value is UInt16
              || value is UInt64;
            return flag;
        }

        /// <summary> This function determines whether a string is a string literal.
        /// i.e. "abc", "abc""xyz" return true.
        /// </summary>
        public static bool IsStringLiteral(string text)
        {

            if (text == null || text.Length == 0)
            { return false; }
            // Both ends must be double quotes. A single quote character has length 1 and fails.
            if (text.Length < 2 || !text.StartsWith("\"") || !text.EndsWith("\""))
            { return false; }
            // Inner quotes must come in doubled pairs, and the loop skips the second quote of each
            // pair. For "a""b" wrapped in quotes, the pair at indexes 2 and 3 is skipped and the
            // result is true.
            for (int index = 1; index < text.Length - 1; index++)
            {
                if (text[index] == '\"')
                {
                    // Requiring index + 2 < Length means the second quote of a pair can never be
                    // the closing quote itself.
                    if (index + 2 < text.Length && text[index + 1] == '\"')
                    {
                        index += 1;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a double if the cell has some double value. If it has a string value, tries
        /// to convert it to a double value. Returns false if the value is not castable to a double.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <param name="date1904"></param>
        /// <returns></returns>
        public static bool TryGetDouble(object value, double[] result, bool date1904)
        {

            // Every optional conversion is enabled: null becomes 0, text and date text are parsed,
            // and DateTime and bool values are converted.
            bool flag = FormulaUtil.TryConvertToDouble(value, result, date1904, true, true, true, true, true);
            return flag;
        }

        /// <summary>
        /// Returns a double if the cell has some double value. If it has a string value, tries
        /// to convert it to a double value. Returns false if the value is not castable to a double.
        /// </summary>
        public static bool TryConvertToDouble(object value, double[] result, bool date1904, bool nullAsZero, bool parseText, bool parseDateText, bool convertDates, bool convertBooleans)
        {

            // When nullAsZero is false, a null fails every type test below and the method ends by
            // returning false.
            if (value == null && nullAsZero)
            {
                result[0] = 0.0;
                return true;
            }

            // Each branch tests the exact boxed type before casting, so unboxing never meets a
            // mismatched type.
            if (value is double)
            {
                result[0] = (double)value;
                return true;
            }

            if (value is float)
            {
                result[0] = (float)value;
                return true;
            }

            if (value is Int16)
            {
                result[0] = (Int16)value;
                return true;
            }

            if (value is Int32)
            {
                result[0] = (Int32)value;
                return true;
            }

            if (value is byte)
            {
                result[0] = (byte)value;
                return true;
            }

            // A char converts to its UTF-16 code, so 'A' gives 65.0.
            if (value is char)
            {
                result[0] = (char)value;
                return true;
            }

            if (value is long)
            {
                result[0] = (double)(long)value;
                return true;
            }

            // true gives 1 and false gives 0. When convertBooleans is false, a bool reaches the
            // final return false.
            if (value is bool && convertBooleans)
            {
                result[0] = ((bool)value) ? 1 : 0;
                return true;
            }

            // Date-text parsing sits inside this branch, so it is only attempted when parseText is
            // true, and numeric parsing is always tried first.
            if (value is string && parseText)
            {

                String text = (String)value;

                if (parseText)
                {
                    try
                    {
                        // NumberStyles.Any with the current culture accepts group separators,
                        // currency symbols and parentheses. A failure is caught so that date
                        // parsing can be tried next.
                        result[0] = Double.Parse(text,
                          NumberStyles.Any);
                        return true;
                    }
                    catch (Exception)
                    {
                        // Ignore.
                    }
                }
                if (parseDateText)
                {
                    TimeSpan span;
                    try
                    {
                        // Time-span text is tried before dates, so "12:30" becomes 12.5 hours / 24
                        // = 0.5208333 days rather than a date serial.
                        span = TimeSpan.Parse(text);
                        result[0] = span.TotalDays;
                        return true;
                    }
                    catch (Exception)
                    {
                        // Ignore.
                    }

                    try
                    {

                        DateTime date;
                        date = DateTime.Parse(text);
                        // ToOADate gives the OLE Automation day number, and the date1904 flag
                        // plays no part in this path.
                        result[0] = date.ToOADate();
                        return true;

                    }
                    catch (Exception)
                    {
                        // Ignore.
                    }
                }

            }

            // DateHelper.ToSerialNumber signals failure with -1, which becomes a false return.
            // result[0] is left holding -1 in that case.
            if (value is DateTime && convertDates)
            {
                result[0] = DateHelper.ToSerialNumber((DateTime)value, date1904);
                return (result[0] != -1);
            }

            if (value is decimal)
            {
                result[0] = (double)((decimal)value);
                return true;
            }

            if (value is sbyte)
            {
                result[0] = (double)((sbyte)value);
                return true;
            }

            if (value is uint)
            {
                result[0] = (double)((uint)value);
                return true;
            }

            if (value is UInt16)
            {
                result[0] = (double)((UInt16)value);
                return true;
            }

            if (value is UInt64)
            {
                result[0] = (double)((UInt64)value);
                return true;
            }

            // Any other type, ErrorValue for example, gives false, and result is not written on
            // this path.
            return false;
        }

        /// <summary>
        /// Returns an int if the cell has some int value. If it has a string value, tries
        /// to convert it to a int value. Returns false if the value is not castable to a int.
        /// </summary>
        public static bool TryGetInt(object value, int[] result, bool date1904)
        {

            // Unlike TryConvertToDouble there are no option flags: null always gives 0, and bools,
            // text and dates are always converted.
            if (value == null)
            {
                result[0] = 0;
                return true;
            }

            if (value is double)
            {
                // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                result[0] = (int)(double)value;
                return true;
            }

            if (value is float)
            {
                result[0] = (int)(float)value;
                return true;
            }

            if (value is Int16)
            {
                result[0] = (Int16)value;
                return true;
            }

            if (value is Int32)
            {
                result[0] = (Int32)value;
                return true;
            }

            if (value is byte)
            {
                result[0] = (byte)value;
                return true;
            }

            if (value is char)
            {
                result[0] = (char)value;
                return true;
            }

            if (value is long)
            {
                // long, uint and UInt64 are narrowed with a cast, which in an unchecked context
                // keeps only the low 32 bits.
                result[0] = (int)(long)value;
                return true;
            }

            if (value is bool)
            {
                result[0] = ((bool)value) ? 1 : 0;
                return true;
            }

            if (value is string)
            {

                String text = (String)value;
                try
                {

                    // Text that Int32.Parse rejects is caught. No later branch can match a string,
                    // so the method returns false.
                    result[0] = Int32.Parse(text, NumberStyles.Any);
                    return true;

                }
                catch (Exception)
                {
                    // Ignore.
                }
            }

            if (value is DateTime)
            {
                // The serial is truncated to whole days, so any time-of-day fraction is dropped. A
                // -1 failure falls through to false.
                double serial = DateHelper.ToSerialNumber((DateTime)value, date1904);
                if (serial != -1)
                {
                    result[0] = (int)serial;
                    return true;
                }
            }

            if (value is decimal)
            {
                // A decimal-to-int conversion truncates toward zero and throws OverflowException
                // when the value is outside the int range.
                result[0] = (int)(decimal)value;
                return true;
            }

            if (value is sbyte)
            {
                result[0] = (sbyte)value;
                return true;
            }

            if (value is uint)
            {
                result[0] = (int)(uint)value;
                return true;
            }

            if (value is UInt16)
            {
                result[0] = (UInt16)value;
                return true;
            }

            if (value is UInt64)
            {
                result[0] = (int)(UInt64)value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a DateTime if the cell has some DateTime value or if the value is a double or string
        /// value that can be converted to DateTime type.
        /// Returns false if the value is not castable to a DateTime.
        /// </summary>
        public static bool TryGetDateTime(object value, DateTime[] result, bool date1904, bool nullAsZero)
        {

            // With nullAsZero set, a null becomes serial 0.0 and goes through the same serial
            // conversion as a number.
            if (value == null)
            {
                if (nullAsZero) value = 0.0;
                else return false;
            }

            // Numbers are read as serial day numbers and converted by DateHelper.FromSerialDate
            // using the date1904 setting.
            if (value is double)
            {
                return TryFromSerialDate((double)value, result, date1904);
            }

            if (value is float)
            { return TryFromSerialDate((float)value, result, date1904); }

            if (value is Int16)
            { return TryFromSerialDate((Int16)value, result, date1904); }

            if (value is Int32)
            { return TryFromSerialDate((Int32)value, result, date1904); }

            if (value is byte)
            { return TryFromSerialDate((byte)value, result, date1904); }

            if (value is char)
            { return TryFromSerialDate((char)value, result, date1904); }

            if (value is long)
            { return TryFromSerialDate((long)value, result, date1904); }

            // A bool maps to serial 1 or 0 before it is converted.
            if (value is bool)
            { return TryFromSerialDate(((bool)value) ? 1 : 0, result, date1904); }

            if (value is string)
            {

                String text = (String)value;
                try
                {

                    // Text is parsed with the current culture, so the same text can give different
                    // dates under different cultures. Numeric text that DateTime.Parse rejects is
                    // not tried as a serial number; it ends in false.
                    result[0] = DateTime.Parse(text, CultureInfo.CurrentCulture);
                    return true;

                }
                catch (Exception)
                {
                    // Ignore.
                }
            }

            if (value is DateTime)
            {
                // A DateTime is returned unchanged, because date1904 only applies to serial
                // numbers.
                result[0] = (DateTime)value;
                return true;
            }

            if (value is decimal)
            {
                return TryFromSerialDate((double)(decimal)value, result, date1904);
            }

            if (value is sbyte)
            {
                return TryFromSerialDate((sbyte)value, result, date1904);
            }

            if (value is uint)
            {
                return TryFromSerialDate((uint)value, result, date1904);
            }

            if (value is UInt16)
            {
                return TryFromSerialDate((UInt16)value, result, date1904);
            }

            if (value is UInt64)
            {
                return TryFromSerialDate((UInt64)value, result, date1904);
            }

            return false;
        }

        /// <summary>
        /// Returns a bool if the cell has some bool value. If it has a string value, tries
        /// to convert it to a bool value. Returns false if the value is not castable to a bool.
        /// </summary>
        public static bool TryGetBool(object value, bool[] result, bool date1904)
        {

            // Null is rejected, and conversion of numbers, dates and text is enabled.
            bool flag = FormulaUtil.TryConvertToBool(value, result, date1904, true, true, true, true);
            return flag;
        }

        /// <summary>
        /// Returns a bool if the cell has some bool value. If it has a string value, tries
        /// to convert it to a bool value. Returns false if the value is not castable to a bool.
        /// </summary>
        public static bool TryConvertToBool(object value, bool[] result, bool date1904, bool rejectNull, bool convertNumbers, bool convertDates, bool convertText)
        {

            if (value == null && rejectNull)
            { return false; }
            // A bool is returned as it is, whatever the flags say.
            if (value is bool)
            {
                result[0] = (bool)value;
                return true;
            }
            // Every numeric type maps to true when nonzero. -0.0 compares equal to 0 and gives
            // false, while NaN compares unequal and gives true.
            if (convertNumbers)
            {
                if (value is double)
                {
                    result[0] = ((double)value) != 0;
                    return true;
                }
                if (value is float)
                {
                    result[0] = ((float)value) != 0;
                    return true;
                }
                if (value is Int16)
                {
                    result[0] = ((Int16)value) != 0;
                    return true;
                }
                if (value is Int32)
                {
                    result[0] = ((Int32)value) != 0;
                    return true;
                }
                if (value is byte)
                {
                    result[0] = ((byte)value) != 0;
                    return true;
                }
                if (value is char)
                {
                    // The char '\0' gives false, and every other char gives true.
                    result[0] = ((char)value) != 0;
                    return true;
                }
                if (value is long)
                {
                    result[0] = ((long)value) != 0;
                    return true;
                }

                if (value is decimal)
                {
                    result[0] = ((decimal)value) != 0;
                    return true;
                }

                if (value is sbyte)
                {
                    result[0] = ((sbyte)value) != 0;
                    return true;
                }

                if (value is uint)
                {
                    result[0] = ((uint)value) != 0;
                    return true;
                }

                if (value is UInt16)
                {
                    result[0] = ((UInt16)value) != 0;
                    return true;
                }

                if (value is UInt64)
                {
                    result[0] = ((UInt64)value) != 0;
                    return true;
                }
            }
            // Only the whole words TRUE and FALSE, in any letter case, are recognised. Switching
            // on the first character avoids upper-casing other text. "Yes" or "1" as text returns
            // false.
            if (value is string && convertText)
            {

                String text = (String)value;
                if (text.Length > 0)
                {

                    switch (text[0])
                    {

                        case 'T':
                        case 't':
                            if ("TRUE".Equals(text.ToUpper()))
                            {
                                result[0] = true;
                                return true;
                            }
                            break;

                        case 'F':
                        case 'f':
                            if ("FALSE".Equals(text.ToUpper()))
                            {
                                result[0] = false;
                                return true;
                            }
                            break;

                        default:
                            break;
                    }
                }

            }
            else if (value is DateTime && convertDates)
            {
                // A date converts through its serial number, and a nonzero serial gives true. A -1
                // failure from DateHelper falls through to false.
                double serial = DateHelper.ToSerialNumber((DateTime)value, date1904);
                if (serial != -1)
                {
                    result[0] = serial != 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception thrown by DateHelper.FromSerialDate becomes a false return, and result[0]
        /// is only assigned when the call succeeds.
        /// </summary>
        private static bool TryFromSerialDate(double serial, DateTime[] result, bool date1904)
        {

            bool success = true;
            try
            {
                result[0] = DateHelper.FromSerialDate(serial, date1904);
            }
            catch
            {
                // Ignore.
                success = false;
            }
            bool flag = success;
            return flag;
        }

        /// <summary>
        /// Returns a string representation of the parameter object.
        /// Translates boolean true to "TRUE" and false to "FALSE".
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToText(object value)
        {

            if (value == null)
            {
                // null maps to EmptyText, not to text such as "null".
                return EmptyText;
            }
            else if (value is Boolean)
            {
                // Booleans use the upper-case spreadsheet spelling instead of bool.ToString's
                // "True" and "False".
                return ((Boolean)value) ? "TRUE" : "FALSE";
            }
            else if (value is ErrorValue)
            {
                return ((ErrorValue)value).GetText();
            }
            else
            {
                // Other values fall back to ToString, so numbers and dates are formatted with the
                // current culture.
                return value.ToString();
            }
        }

        /// <summary>
        /// Extracts the operator from the start of a string. If it does not start with a known operator returns "".
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ExtractOperatorText(string value)
        {
            // The tests run in this fixed order and the first match wins. If one operator's text
            // begins another's, the one tested earlier is returned. A null value throws from
            // StartsWith.
            if (value.StartsWith(BinaryOperator.LessOrEqual.FunctionName()))
            {
                return BinaryOperator.LessOrEqual.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.GreaterOrEqual.FunctionName()))
            {
                return BinaryOperator.GreaterOrEqual.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.NotEqual.FunctionName()))
            {
                return BinaryOperator.NotEqual.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Divide.FunctionName()))
            {
                return BinaryOperator.Divide.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Add.FunctionName()))
            {
                return BinaryOperator.Add.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Subtract.FunctionName()))
            {
                return BinaryOperator.Subtract.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Multiply.FunctionName()))
            {
                return BinaryOperator.Multiply.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Equal.FunctionName()))
            {
                return BinaryOperator.Equal.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.LessThan.FunctionName()))
            {
                return BinaryOperator.LessThan.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Power.FunctionName()))
            {
                return BinaryOperator.Power.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Concatenation.FunctionName()))
            {
                return BinaryOperator.Concatenation.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.GreaterThan.FunctionName()))
            {
                return BinaryOperator.GreaterThan.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Colon.FunctionName()))
            {
                return BinaryOperator.Colon.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Space.FunctionName()))
            {
                return BinaryOperator.Space.FunctionName();
            }
            else if (value.StartsWith(BinaryOperator.Comma.FunctionName()))
            {
                return BinaryOperator.Comma.FunctionName();
            }
            else if (value.StartsWith(ScalarFunction.Percent.FunctionName()))
            {
                // Percent is the only operator tested here that is not a BinaryOperator.
                return ScalarFunction.Percent.FunctionName();
            }
            // When nothing matches the result is an empty string, never null.
            return "";
        }

        /// <summary>
        /// Maps exact operator text to its shared instance, within one kind only. Kind 1 looks up
        /// UnaryPlus and UnaryMinus, kind 2 looks up Percent, and kind 3 looks up the binary
        /// operators. Unknown text, or any other kind, returns null.
        /// </summary>
        public static FunctionBase FindToken(string value, int kind)
        {
            if (kind == 1)
            {
                if (value.Equals(ScalarFunction.UnaryPlus.FunctionName()))
                {
                    return ScalarFunction.UnaryPlus;
                }
                else if (value.Equals(ScalarFunction.UnaryMinus.FunctionName()))
                {
                    return ScalarFunction.UnaryMinus;
                }
            }
            else if (kind == 2)
            {
                if (value.Equals(ScalarFunction.Percent.FunctionName()))
                {
                    return ScalarFunction.Percent;
                }
            }
            else if (kind == 3)
            {
                if (value.Equals(BinaryOperator.Add.FunctionName()))
                {
                    return BinaryOperator.Add;
                }
                else if (value.Equals(BinaryOperator.Subtract.FunctionName()))
                {
                    return BinaryOperator.Subtract;
                }
                else if (value.Equals(BinaryOperator.Multiply.FunctionName()))
                {
                    return BinaryOperator.Multiply;
                }
                else if (value.Equals(BinaryOperator.Divide.FunctionName()))
                {
                    return BinaryOperator.Divide;
                }
                else if (value.Equals(BinaryOperator.Power.FunctionName()))
                {
                    return BinaryOperator.Power;
                }
                else if (value.Equals(BinaryOperator.Concatenation.FunctionName()))
                {
                    return BinaryOperator.Concatenation;
                }
                else if (value.Equals(BinaryOperator.Equal.FunctionName()))
                {
                    return BinaryOperator.Equal;
                }
                else if (value.Equals(BinaryOperator.LessThan.FunctionName()))
                {
                    return BinaryOperator.LessThan;
                }
                else if (value.Equals(BinaryOperator.GreaterThan.FunctionName()))
                {
                    return BinaryOperator.GreaterThan;
                }
                else if (value.Equals(BinaryOperator.Colon.FunctionName()))
                {
                    return BinaryOperator.Colon;
                }
                else if (value.Equals(BinaryOperator.LessOrEqual.FunctionName()))
                {
                    return BinaryOperator.LessOrEqual;
                }
                else if (value.Equals(BinaryOperator.Comma.FunctionName()))
                {
                    return BinaryOperator.Comma;
                }
                else if (value.Equals(BinaryOperator.GreaterOrEqual.FunctionName()))
                {
                    return BinaryOperator.GreaterOrEqual;
                }
                else if (value.Equals(BinaryOperator.Space.FunctionName()))
                {
                    return BinaryOperator.Space;
                }
                else if (value.Equals(BinaryOperator.NotEqual.FunctionName()))
                {
                    return BinaryOperator.NotEqual;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles a parsing exception thrown by the formula parser.
        /// </summary>
        /// <param name="throwException"></param>
        /// <param name="errorNumber"></param>
        /// <param name="message"></param>
        /// <param name="formula"></param>
        /// <param name="logger"></param>
        public static FormulaNode ReportParseError(bool throwException, int errorNumber, string message, string formula, Logger logger)
        {

            // For example, error 5 on "=1+" gives "Failed to parse the formula [=1+]. Error: 5, "
            // followed by the message.
            String text = "Failed to parse the formula [" + formula + "]. Error: "
              + errorNumber + ", " + message;
            // Logging happens before any throw, so the error is recorded whether or not it is
            // thrown.
            if (logger != null)
            {
                logger.Log("Parsing Exception: " + text + "\r\n");
            }

            if (throwException)
            {
                throw new FormulaException(errorNumber, text);
            }
            // When throwException is false the caller receives FormulaNode.Empty in place of a
            // parsed node.
            return FormulaNode.Empty;
        }

        public static bool IsIdentifier(string name)
        {
            // An empty name is rejected, and a null name throws at the Length access.
            if (name.Length > 0)
            {
                char c = name[0];
                // The first character must be a letter or an underscore. Later characters may also
                // be digits or dots, so "_Tax.Rate2" passes and "2x" fails.
                if (!IsLetter(c) && c != '_')
                {
                    return false;
                }
                for (int index = 1; index < name.Length; index++)
                {
                    c = name[index];
                    if (!IsLetter(c) && !IsDigit(c) && c != '_' && c != '.')
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Translates a columnName into the corresponding column number. A=0, 
        /// B=1, C=2... AA = 26, etc. 
        /// </summary> 
        public static int LettersToColumn(string columnName)
        {

            // The name is read as bijective base 26, with 'A' (code 65) as 1, and then shifted to
            // zero-based. For "AB": 1, then 1*26+2 = 28, then minus 1 gives 27. Only upper-case A
            // to Z map onto 1 to 26, and an empty name gives -1.
            int column = 0;
            for (int index = 0; index < columnName.Length; index++)
            {
                column = column * 26 + (int)columnName[index] - 65 + 1;
            }
            column--;
            return column;
        }

        /// <summary>
        /// Translates the column number into it's corresponding column name. E.g. 3 -> C.
        /// column numbers are zero(0) based.
        /// </summary>
        public static String ColumnToLetters(int column)
        {

            StringBuilder builder = new StringBuilder();
            // Shifting to one-based makes each base-26 digit run from 1 to 26.
            column = column + 1;
            // A column below 0 skips the loop and gives an empty string.
            while (column > 0)
            {
                int remainder = column % 26;
                // A remainder of 0 stands for 'Z' (26), which is why that digit is subtracted
                // before dividing. Column 25 becomes 26, with remainder 26 and column 0, giving
                // "Z".
                remainder = (remainder == 0) ? 26 : remainder;
                column = (column - remainder) / 26;
                // Digits come out least significant first, so each one is inserted at the front.
                // Column 27 becomes 28, giving 'B' and then 'A', for "AB".
                builder.Insert
                  (0, (char)(65 + remainder - 1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Translates the given cell name into row, column indexes. row[0] receives the row
        /// index and column[0] the column index.
        /// row and column are zero(0) based. For eg "C4" gives column 2 and row 3.
        /// </summary>
        public static void ParseCellAddress(string cellName, int[] row, int[] column)
        {

            int c, index;
            if (cellName == null)
            { throw new FormulaException(RecalcEngine.OpSpill, "Invalid cell name"); }
            // Lower-casing lets the letters be compared against 'a' to 'z' (97 to 122) whatever
            // their original case.
            cellName = cellName.ToLower();
            // column[0] and row[0] are written as parsing proceeds, so an address that fails can
            // leave partial values in the caller's arrays.
            column[0] = 0;
            for (index = 0; index < cellName.Length; index++)
            {
                c = cellName[index];
                if (c < 97 || c > 122)
                { break; }
                column[0] = column[0] * 26 + c - 97 + 1;

            }
            // There must be at least one letter and something after the letters, so "4" and "C"
            // both throw.
            if (index == 0 || index == cellName.Length)
            { throw new FormulaException(RecalcEngine.OpSpill, "Invalid cell name"); }
            column[0] = column[0] - 1;
            row[0] = 0;
            for (; index < cellName.Length; index++)
            {
                c = cellName[index];
                // The row part accepts only the digit codes 48 to 57.
                if (c < 48 || c > 57)
                { break; }
                row[0] = row[0] * 10 + cellName[index] - 48;
            }
            // Everything after the letters must be digits, and the row must be at least 1, so
            // "C4x" and "C0" both throw.
            if (index != cellName.Length || row[0] == 0)
            { throw new FormulaException(RecalcEngine.OpSpill, "Invalid cell name"); }
            row[0] = row[0] - 1;
            // An address outside the sheet throws rather than being clamped.
            if (row[0] > Worksheet.MaxRowIndex || column[0] > Worksheet.MaxColumnIndex)
            { throw new FormulaException(RecalcEngine.OpSpill, "Invalid cell name"); }
        }

        /// <summary>
        /// If this Calculator returns a result starting with '#', that is an error. This function 
        /// translates the result into a value that can be processed. Thus if x = 1/0, translates the 
        /// result into division by zero and therefore y = x+1 would be x+1 = #DIV/0! = #DIV/0! 
        /// (#DIV/0! is left unchanged).
        /// </summary>
        public static string ExtractErrorText(string value)
        {

            // Only the prefix is compared, and the comparison is case-sensitive, unlike
            // ErrorValue.Parse. "#DIV/0!abc" gives "#DIV/0!", while "#div/0!" or "#CIRCULARREF!"
            // gives EmptyText.
            if (value.StartsWith(ErrorValue.DivideByZero.GetText()))
                return ErrorValue.DivideByZero.GetText();
            if (value.StartsWith(ErrorValue.NotAvailable.GetText()))
                return ErrorValue.NotAvailable.GetText();
            if (value.StartsWith(ErrorValue.InvalidName.GetText()))
                return ErrorValue.InvalidName.GetText();
            if (value.StartsWith(ErrorValue.NullReference.GetText()))
                return ErrorValue.NullReference.GetText();
            if (value.StartsWith(ErrorValue.InvalidNumber.GetText()))
                return ErrorValue.InvalidNumber.GetText();
            if (value.StartsWith(ErrorValue.InvalidReference.GetText()))
                return ErrorValue.InvalidReference.GetText();
            if (value.StartsWith(ErrorValue.InvalidValue.GetText()))
                return ErrorValue.InvalidValue.GetText();
            return EmptyText;
        }

        /// <summary>
        /// Given a value returns the appropriate Number/#NUM! error type.
        /// </summary>
        public static object ToValueOrError(double value)
        {

            double number = value;
            // NaN and both infinities, for example the overflow in 1E308*10, become the #NUM!
            // error object. Finite values are returned boxed as a double.
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                return ErrorValue.InvalidNumber;
            }

            return number;
        }

        public static bool IsNullOrEmpty(string value)
        {
            return (value == null || value.Length == 0);
        }

        public static bool IsValidCell(CellRange range)
        {

            // The first and last row and column must each lie within 0 to MaxRowIndex or 0 to
            // MaxColumnIndex, inclusive.
            if (range.GetFirstRow() < 0
                || range.GetFirstRow() > Worksheet.MaxRowIndex
                || range.GetFirstColumn() < 0
                || range.GetFirstColumn() > Worksheet.MaxColumnIndex
                || range.GetLastRow() < 0
                || range.GetLastRow() > Worksheet.MaxRowIndex
                || range.GetLastColumn() < 0
                || range.GetLastColumn() > Worksheet.MaxColumnIndex
            )
            {

                return false;
            }

            return true;
        }

        public static bool IsValidCellIndex(int row, int column)
        {

            // This combines the same private row and column checks that the ThrowIf methods use.
            return (IsValidRow(row) && IsValidColumn(column));
        }

        public static void ThrowIfNonPositive(int value)
        {

            // Zero counts as out of range, so 0 throws as well as any negative value.
            if (value <= 0)
            {

                throw new FormulaException(RecalcEngine.OpError,
                    "Argument out of range: [" + value + "].");
            }
        }

        public static void ThrowIfIndexOutOfRange(int row, int column)
        {

            // The row is checked first, so when both indexes are out of range the message reports
            // the row.
            if (!IsValidRow(row))
            {
                throw new FormulaException(RecalcEngine.OpBlank,
                    "Index out of range: [" + row + "].");
            }
            if (!IsValidColumn(column))
            {
                throw new FormulaException(RecalcEngine.OpBlank,
                    "Index out of range: [" + column + "].");
            }
        }

        public static void ThrowIfRowOutOfRange(int row)
        {

            if (!IsValidRow(row))
            {
                throw new FormulaException(RecalcEngine.OpBlank,
                    "Index out of range: [" + row + "].");
            }
        }

        public static void ThrowIfColumnOutOfRange(int column)
        {

            if (!IsValidColumn(column))
            {
                throw new FormulaException(RecalcEngine.OpBlank,
                    "Index out of range: [" + column + "].");
            }
        }

        private static bool IsValidRow(int row)
        {

            // Both bounds are inclusive: MaxRowIndex itself is a valid row.
            if (row < 0 || row > Worksheet.MaxRowIndex)
            { return false; }
            return true;
        }

        private static bool IsValidColumn(int column)
        {

            // Both bounds are inclusive: MaxColumnIndex itself is a valid column.
            if (column < 0 || column > Worksheet.MaxColumnIndex)
            { return false; }
            return true;
        }

        /// <summary>
        /// Matches one to three letters of either case followed by one or more digits, across the
        /// whole string. It checks the form only, not sheet bounds or a nonzero row, so "A0"
        /// matches.
        /// </summary>
        private static System.Text.RegularExpressions.Regex CellReferencePattern =
          new System.Text.RegularExpressions.Regex(@"^[a-zA-Z]{1,3}[0-9]+$");
        public static string EmptyText = "";

        /// <summary>
        /// Matches the name against the regex for a CellAddress.
        /// </summary>
        public static bool IsValidRange(string name)
        {

            // A single reference such as "B7" is accepted directly.
            if (IsCellReference(name))
            { return true; }
            // Otherwise the name is split at its first colon and both parts must be references.
            // "A1:C3" passes, while "A1:C3:D4" fails because its second part still contains a
            // colon.
            int separator = name.IndexOf(":");
            if (separator > -1)
            {

                String first = TextHelper.Slice(name, 0, separator);

                String last = TextHelper.Tail(name, separator + 1);

                return IsCellReference(first) && IsCellReference(last);
            }
            return false;
        }

        public static bool IsCellReference(string name)
        {

            // Null is rejected here because Regex.IsMatch throws on a null input.
            if (name == null || name.Length <= 0)
            { return false; }
            return CellReferencePattern.IsMatch(name);
        }
    }
}
