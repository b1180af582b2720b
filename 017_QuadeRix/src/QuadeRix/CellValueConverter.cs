/*
 * Classifies characters and text, converts boxed cell values into double, int, DateTime and bool
 * results, maps between column letters and zero-based indexes, and matches operator and error
 * names for formula parsing and evaluation. Each TryGet method writes its result into element 0 of
 * an array the caller supplies and returns whether the conversion worked, so the array needs at
 * least one element and its content matters only on success. TryGetDouble and TryGetBool forward
 * to their Core variants with every allow flag set. TryGetBoolCore in turn calls TryGetDouble, so
 * numeric text and dates become numbers before the zero test. Date conversions go through
 * ExcelDate serials, with the date1904 flag passed along, and a serial of -1.0 from
 * ExcelDate.ToSerial counts as failure.
 */
using System;
using System.Text.RegularExpressions;
using MelmeTro;

namespace QuadeRix {
    // Summary:
    //      General utilities class with methods to convert values from and to different formats (e.g. formula functions).
    internal sealed class CellValueConverter
    {
        public const string EmptyText = "";
        public const int HoursPerDay = 24;
        public const int MinutesPerHour = 60;
        public const int SecondsPerMinute = 60;
        /// <summary>
        /// Equals HoursPerDay * MinutesPerHour * SecondsPerMinute, that is 24 * 60 * 60 = 86400.
        /// </summary>
        public const int SecondsPerDay = 86400;
        // Summary:
        //      This class cannot be instantiated.
        private CellValueConverter() 
        {
        }

        /// <summary>
        /// Gets its answer by delegating to SignerInfoParser.IsDelimiter with fixed extra
        /// arguments, so the set of characters it accepts is decided in that call, not here.
        /// </summary>
        public static bool IsWhitespaceChar(char ch)
        {
            bool result = SignerInfoParser.IsDelimiter(ch, 1006, 899);
            return result;
        }
        
        // Summary:
        //      Returns whether a specified character is a digit.
        // Parameters:
        //   ch:
        //      The character.
        // Returns:
        //      Whether the character is a digit.
        public static bool IsDigitChar(char ch)
        {
            // The digit test is delegated to WebStart.IsDigitCheck, and both IsFloatingPointText
            // and IsIdentifier accept exactly the characters this call accepts.
            bool result = MelmeTro.ScpportOps.WebStart.IsDigitCheck(ch, 164, 241);
            return result;
        }

        // Summary:
        //      Returns whether a specified character is a letter.
        // Parameters:
        //   ch:
        //      The character.
        // Returns:
        //      Whether the character is a letter.
        public static bool IsLetterChar(char ch)
        {
            // Only the 52 ASCII letters pass, so accented or other Unicode letters such as 'é'
            // return false, which keeps IsIdentifier limited to ASCII names.
            bool result = ((int)ch >= (int)'a' && (int)ch <= (int)'z') || ((int)ch >= (int)'A' && (int)ch <= (int)'Z');
            return result;
        }

        /// <summary>
        /// Like IsWhitespaceChar, this hands the decision to SignerInfoParser.IsDelimiter, here
        /// with a different pair of fixed arguments.
        /// </summary>
        public static bool IsPunctuationChar(char ch)
        {
            bool result = SignerInfoParser.IsDelimiter(ch, 822, 859);
            return result;
        }

        // Summary:
        //      Returns whether a specified string has a valid numeric format.
        // Parameters:
        //   text:
        //      The string.
        // Returns:
        //      Whether the string has a valid numeric format.
        public static bool IsFloatingPointText(string text)
        {
            int index;
            bool result;
            // Null and empty text are rejected before any indexing, so the scans below never read
            // past the end of an empty string.
            if ((text == null) || (text.Length == 0))
            {
                result = false;
            } 
            else
            {
                // Summary:
                //      Skip sign.
                index = 0;
                // digits counts mantissa digits from both the integer and the fractional part, so
                // "." or "+." ends with zero digits and fails the final check.
                int digits = 0;
                if ((index < text.Length) && ((text[index] == '+') || (text[index] == '-')))
                {
                    index++;
                }
                // A lone sign such as "+" or "-" has nothing after it and is rejected here.
                if (index == text.Length)
                {
                    result = false;
                } 
                else
                {
                    // Summary:
                    //      Skip integer part.
                    while ((index < text.Length) && IsDigitChar(text[index]))
                    {
                        index++;
                        digits++;
                    }

                    // Summary:
                    //      Consume decimal separator (we are sure it is a '.').
                    if ((index < text.Length) && (text[index] == '.'))
                    {
                        // The separator is optional and consumed at most once, so "1.2.3" stops at
                        // the second '.' and fails the end-of-text test, while "1." and ".5" both
                        // pass.
                        index++;
                    }

                    // Summary:
                    //      Skip decimals now.
                    while ((index < text.Length) && IsDigitChar(text[index]))
                    {
                        index++;
                        digits++;
                    }

                    // Only an upper-case 'E' starts an exponent. The digits > 0 guard stops text
                    // with no mantissa digit (such as "E5" or ".E5") from being read as an
                    // exponent, so such text fails.
                    if ((digits > 0) && (index < text.Length) && (text[index] == 'E'))
                    {
                        // Summary:
                        //      Consume 'E' - found. Skip.
                        index++;
                        // The count restarts so the exponent must bring its own digit: "1E" and
                        // "1E+" end with digits at zero and fail, while "1E5" passes.
                        digits = 0;

                        // Summary:
                        //      A sign is fine.
                        if ((index < text.Length) && ((text[index] == '+') || (text[index] == '-')))
                        {
                            index++;
                        }
                    }

                    // Summary:
                    //      Skip exponent digits.
                    while ((index > 0) && (index < text.Length) && IsDigitChar(text[index]))
                    {
                        index++;
                        digits++;
                    }

                    // Success needs the whole text consumed and at least one digit in the last
                    // counted part. Trace "-1.5E+3": the sign moves index to 1, "1.5" leaves index
                    // 4 with digits 2, "E+" moves to 6 and resets digits, "3" ends at 7, equal to
                    // the length, with digits 1, so true. Lower-case "1e5" stops at 'e' and fails.
                    result = (index == text.Length) && (digits > 0);
                }
            }
            return result;
        }

        // Summary:
        //      Returns whether a specified object is a number.
        // Returns:
        //      Whether the object is a number.
        public static bool IsNumericType(object value)
        {
            // DateTime counts as numeric here, while char and bool do not, even though
            // TryGetDouble converts both of them.
            bool result = (value is double) || (value is float) || (value is short) ||
                (value is int) || (value is byte) || (value is long) || (value is DateTime) ||
                (value is decimal) || (value is sbyte) || (value is uint) || 
                (value is ushort) || (value is ulong);
            return result;
        }
        
        // Summary:
        //      Returns whether a specified string has a valid quoted string format.
        // Parameters:
        //   text:
        //      The string.
        // Returns:
        //      Whether the string has a valid quoted string format.
        public static bool IsQuotedText(string text)
        {
            int index;
            bool result;
            if ((text == null) || (text.Length == 0))
            {
                result = false;
            }
            else
            {
                // Text must be at least two characters long and pass both the TextHelper2.Matches
                // and the GetTemplate.MatchesSuffix checks against a double quote, so a lone quote
                // fails the length test.
                if ((text.Length < 2) || !TextHelper2.Matches(text, "\"", 503, 463) || !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(text, "\"", 690, 'ʯ'))
                {
                    result = false;
                }
                else
                {
                    // Summary:
                    //      Scan contents between quotes.
                    for (index = 1; index < (text.Length - 1); index++)
                    {
                        // Summary:
                        //      Quoting of twin double-quote characters allowed.
                        if (text[index] == '"')
                        {
                            // An inner quote passes only when the next character is also a quote,
                            // and the pair is skipped as one: "a""b" inside quotes passes, while
                            // "a"b" fails at its unpaired quote.
                            if ((index + 2 < text.Length) && (text[index + 1] == '"'))
                            {
                                // Steps onto the second quote of the pair, and the loop's own
                                // increment then moves past it.
                                index += 1;
                                continue;
                            } 
                            else
                            {
                                return false;
                            }
                        }
                    }
                    // Reached only when every inner quote belonged to a pair.
                    result = true;
                }
            }
            return result;
        }

        // Summary:
        //      Returns whether an object represents a number.
        public static bool TryGetDouble(object value, double[] result, bool date1904)
        {
            // Forwards with allowNull, allowText, allowFormattedText, allowDates and allowBooleans
            // all true. As a result null gives 0.0, and text is tried first as a number and then
            // as a date.
            bool success = TryGetDoubleCore(value, result, date1904, true, true, true, true, true);
            return success;
        }

        // Summary:
        //      Returns whether an object represents a number.
        public static bool TryGetDoubleCore(object value, double[] result, bool date1904, bool allowNull, bool allowText, bool allowFormattedText, bool allowDates, bool allowBooleans)
        {
            string text;
            bool success;
            // Null becomes 0.0 only when allowNull is set. Otherwise null falls into the type
            // tests below, matches none of them and returns false.
            if (value == null && allowNull)
            {
                result[0] = 0.0;
                success = true;
            } 
            else
            {
                if (value is double) {
                    result[0] = (double) value;
                    success = true;
                } 
                else if (value is float) {
                    result[0] = (float) value;
                    success = true;
                } 
                else if (value is short) {
                    result[0] = (short) value;
                    success = true;
                } 
                else if (value is int) {
                    result[0] = (int) value;
                    success = true;
                } 
                else if (value is byte) {
                    result[0] = (byte) value;
                    success = true;
                } 
                else if (value is char) {
                    // A char converts through its UTF-16 code, so 'A' gives 65.0. Only strings are
                    // parsed as text.
                    result[0] = (char) value;
                    success = true;
                } 
                else if (value is long) {
                    result[0] = (long) value;
                    success = true;
                } 
                else if (value is bool && allowBooleans) {
                    result[0] = ((bool) value) ? 1 : 0;
                    success = true;
                } 
                else if (value is string && allowText) {
                    text = (string) value;
                    // Numeric parsing comes first, so text that ExcelFormatting.TryParseDouble
                    // accepts is never read as a date. The date parse writes a serial under the
                    // date1904 setting and runs only when allowFormattedText is set.
                    if (allowText && ExcelFormatting.TryParseDouble(text, result)) {
                        success = true;
                    }
                    else if (allowFormattedText && ExcelFormatting.TryParseDate(text, result, date1904)) {
                        success = true;
                    }
                    else {
                        success = false;
                    }
                } 
                else if (value is DateTime && allowDates) {
                    // A DateTime becomes its ExcelDate serial, and -1.0 is the failure value. On
                    // failure result[0] is left holding -1.0, so callers must check the return
                    // value.
                    result[0] = ExcelDate.ToSerial((DateTime) value, date1904);
                    success = result[0] != -1.0;
                } 
                else if (value is decimal) {
                    // decimal, and ulong below, are converted to double, so values beyond double
                    // precision are rounded, as with ulong values above 2^53.
                    result[0] = (double) (decimal) value;
                    success = true;
                } 
                else if (value is sbyte) {
                    result[0] = (sbyte) value;
                    success = true;
                } else if (value is uint) {
                    result[0] = (uint) value;
                    success = true;
                } else if (value is ushort) {
                    result[0] = (ushort) value;
                    success = true;
                } else if (value is ulong) {
                    result[0] = (ulong) value;
                    success = true;
                }
                else {
                    success = false;
                }
            }
            return success;
        }

        // Summary:
        //      Returns whether an object represents an integer.
        public static bool TryGetInt(object value, int[] result, bool date1904)
        {
            double serial;
            bool success;
            // Unlike TryGetDouble there are no allow flags here: null always yields 0, and every
            // listed type is accepted.
            if (value == null)
            {
                result[0] = (int) 0;
                success = true;
            } else {
                if (value is double) {
                    // Casting double or float to int truncates toward zero, so 2.9 gives 2 and
                    // -2.9 gives -2. In an unchecked context, values outside the int range give an
                    // unspecified result.
                    result[0] = (int) (double) value;
                    success = true;
                } else if (value is float) {
                    result[0] = (int) (float) value;
                    success = true;
                } else if (value is short) {
                    result[0] = (short) value;
                    success = true;
                } else if (value is int) {
                    result[0] = (int) value;
                    success = true;
                } else if (value is byte) {
                    result[0] = (byte) value;
                    success = true;
                } else if (value is char) {
                    result[0] = (char) value;
                    success = true;
                } else if (value is long) {
                    // long, uint and ulong are narrowed with a plain cast, and in an unchecked
                    // context only the low 32 bits survive, so 4294967297L gives 1.
                    result[0] = (int) (long) value;
                    success = true;
                } else if (value is bool) {
                    result[0] = ((bool) value) ? 1 : 0;
                    success = true;
                } else if (value is string) {
                    try {
                        // Text is parsed by SendFile.ParseNumber with NumberStyles.Any. Any
                        // exception it raises is caught and reported as failure instead of
                        // reaching the caller.
                        result[0] = MelmeTro.PdfportOps.SendFile.ParseNumber((string) value, System.Globalization.NumberStyles.Any, 778, 895);
                        success = true;
                    } catch {
                        success = false;
                    }
                } else if (value is DateTime) {
                    // date1904 affects only this branch. The DateTime becomes a serial whose
                    // fraction is then truncated away, so a serial of 45000.75 yields 45000.
                    serial = ExcelDate.ToSerial((DateTime) value, date1904);
                    if (serial != -1.0) {
                        result[0] = (int) serial;
                        success = true;
                    } else {
                        success = false;
                    }
                } else if (value is decimal) {
                    // The decimal conversion rule, including rounding and range handling, is
                    // decided in DecimalParser.DecimalToInt.
                    result[0] = DecimalParser.DecimalToInt((decimal) value, 'ʴ', 742);
                    success = true;
                } else if (value is sbyte) {
                    result[0] = (sbyte) value;
                    success = true;
                } else if (value is uint) {
                    result[0] = (int) (uint) value;
                    success = true;
                } else if (value is ushort) {
                    result[0] = (ushort) value;
                    success = true;
                } else if (value is ulong) {
                    result[0] = (int) (ulong) value;
                    success = true;
                } else {
                    success = false;
                }
            }
            return success;
        }

        // Summary:
        //      Returns whether an object represents a date and time.
        public static bool TryGetDateTime(object value, DateTime[] result, bool date1904, bool allowNull)
        {
            bool success;
            if (value == null)
            {
                // Null fails unless allowNull is set. In that case it is replaced by serial 0.0
                // and goes through TryFromSerial like any other double.
                if (!allowNull)
                {
                    return false;
                }
                value = 0.0;
            }
            // Every numeric type, and a bool as 1 or 0, is treated as a day serial and converted
            // by TryFromSerial under the date1904 setting.
            if (value is double)
            {
                success = TryFromSerial((double) value, result, date1904);
            } 
            else if (value is float)
            {
                success = TryFromSerial((float) value, result, date1904);
            } 
            else if (value is short)
            {
                success = TryFromSerial((short) value, result, date1904);
            } 
            else if (value is int)
            {
                success = TryFromSerial((int) value, result, date1904);
            } 
            else if (value is byte)
            {
                success = TryFromSerial((byte) value, result, date1904);
            } 
            else if (value is char)
            {
                success = TryFromSerial((char) value, result, date1904);
            } 
            else if (value is long)
            {
                success = TryFromSerial((long) value, result, date1904);
            } 
            else if (value is bool)
            {
                success = TryFromSerial((bool) value ? 1 : 0, result, date1904);
            } 
            else if (value is string)
            {
                try
                {
                    // Text is parsed by DnsResolver.ParseDate with the culture from
                    // SheetReaderBase.GetCurrentCulture, not read as a serial, so date1904 plays
                    // no part here. Any exception means failure.
                    result[0] = DnsResolver.ParseDate<string, System.IFormatProvider>((string) value, SheetReaderBase.GetCurrentCulture(242, 187), 945, 921);
                    success = true;
                } 
                catch (System.Exception)
                {
                    success = false;
                }
            } 
            else if (value is DateTime)
            {
                // A DateTime is passed through unchanged, with no round trip through a serial.
                result[0] = (DateTime) value;
                success = true;
            } 
            else if (value is decimal) {
                // A decimal is converted to double before it is used as a serial.
                success = TryFromSerial((double) (decimal) value, result, date1904);
            } 
            else if (value is sbyte) {
                success = TryFromSerial((sbyte) value, result, date1904);
            } 
            else if (value is uint) {
                success = TryFromSerial((uint) value, result, date1904);
            } 
            else if (value is ushort) {
                success = TryFromSerial((ushort) value, result, date1904);
            } 
            else if (value is ulong) {
                success = TryFromSerial((ulong) value, result, date1904);
            }
            else
            {
                success = false;
            }
            return success;
        }



        // Summary:
        //      Returns whether an object represents a boolean.
        public static bool TryGetBool(object value, bool[] result, bool date1904)
        {
            // Forwards with allowNull, allowNumbers, allowDates and allowText all true.
            bool success = TryGetBoolCore(value, result, date1904, true, true, true, true);
            return success;
        }

        // Summary:
        //      Returns whether an object represents a boolean.
        public static bool TryGetBoolCore(object value, bool[] result, bool date1904, bool allowNull, bool allowNumbers, bool allowDates, bool allowText)
        {
            double[] numbers;
            string text;
            double serial;
            // With allowNull set, null returns false at once and result is not written. With
            // allowNull clear and allowNumbers set, null goes on to TryGetDouble, becomes 0.0, and
            // the call returns true with result false.
            if (value == null && allowNull)
            {
                return false;
            } 
            // A bool is returned as it is before any flag is checked, so no allow flag can block
            // it.
            if (value is bool)
            {
                result[0] = (bool) value;
                return true;
            } 
            if (allowNumbers) {
                numbers = new double[1];
                // TryGetDouble runs with all of its own flags on, so numeric text, date text and
                // DateTime values become a double here: "0" gives false and "2.5" gives true. When
                // it fails, value keeps its original type and moves on to the text and date tests
                // below.
                if (TryGetDouble(value, numbers, date1904)) {
                    value = numbers[0];
                }
                if (value is double) {
                    // Any nonzero number is true, negative ones included. NaN is also true because
                    // NaN != 0.0 holds.
                    result[0] = ((double) value) != 0.0;
                    return true;
                } else if (value is float) {
                    result[0] = ((float) value) != 0.0;
                    return true;
                } else if (value is short) {
                    result[0] = ((short) value) != 0.0;
                    return true;
                } else if (value is int) {
                    result[0] = ((int) value) != 0.0;
                    return true;
                } else if (value is byte) {
                    result[0] = ((byte) value) != 0.0;
                    return true;
                } else if (value is char) {
                    result[0] = ((char) value) != 0.0;
                    return true;
                } else if (value is long) {
                    result[0] = ((long) value) != 0.0;
                    return true;
                } else if (value is decimal) {
                    result[0] = (decimal) value != 0m;
                    return true;
                } else if (value is sbyte) {
                    result[0] = ((sbyte) value) != 0;
                    return true;
                } else if (value is uint) {
                    result[0] = ((uint) value) != 0u;
                    return true;
                } else if (value is ushort) {
                    result[0] = ((ushort) value) != 0;
                    return true;
                } else if (value is ulong) {
                    result[0] = ((ulong) value) != 0ul;
                    return true;
                }
            }
            // Text gets here when allowNumbers is clear or the text did not parse as a number.
            // Only the first character picks the candidate word, so text not starting with T, t, F
            // or f fails.
            if (value is string && allowText) {
                text = (string) value;
                if (text.Length > 0) {
                    switch (text[0]) {
                        case 'T':
                        case 't':
                            // The text goes through TransferEventsBase.EncodeValue before
                            // TextHelper2.Matches compares it with "true". Any handling of letter
                            // case comes from those two calls.
                            if (TextHelper2.Matches(TransferEventsBase.EncodeValue(text, 'Ʋ', 425), "true", 407, 416)) {
                                result[0] = true;
                                return true;
                            }
                            break;
                        case 'F':
                        case 'f':
                            if (TextHelper2.Matches(TransferEventsBase.EncodeValue(text, 'ǎ', 469), "false", 218, 237)) {
                                result[0] = false;
                                return true;
                            }
                            break;
                    }
                }
            } else if (value is DateTime && allowDates) {
                // A DateTime gets here only when the numeric path did not already convert it. A
                // valid serial other than 0.0 gives true.
                serial = ExcelDate.ToSerial((DateTime) value, date1904);
                if (serial != -1.0) {
                    result[0] = serial != 0.0;
                    return true;
                }
            }
            // Text that is neither word, unsupported types and kinds whose flag is clear all end
            // here, with result not written.
            return false;
        }

        // Summary:
        //      Returns whether a serial number represents a date and time.
        private static bool TryFromSerial(double serial, DateTime[] result, bool date1904)
        {
            // FromSerial reports a serial it cannot map by throwing. The catch turns that into
            // false and leaves result[0] as it was.
            bool converted = true;
            try
            {
                result[0] = ExcelDate.FromSerial(serial, date1904);
            } 
            catch
            {
                converted = false;
            }
            bool success = converted;
            return success;
        }


        // Summary:
        //      Returns the string representation of an object.
        public static string ToDisplayString(object value)
        {
            object text;
            if (value == null)
            {
                // Null displays as empty text, not as "0".
                text = "";
            } 
            else
            {
                if (value is bool)
                {
                    // Booleans display in upper case as TRUE or FALSE.
                    text = ((bool) value) ? "TRUE" : "FALSE";
                } 
                else if (value is ExcelError)
                {
                    // An error value displays as its own text from GetText.
                    text = ((ExcelError) value).GetText();
                } 
                else
                {
                    // Every other value, numbers and dates included, is formatted by
                    // EdiHelpers.FormatAsString.
                    text = EdiHelpers.FormatAsString<object>(value, 'ǉ', 399);
                }
            }
            return (string) text;
        }
        
        /// <summary>
        /// Tests text against a fixed list of BinaryOperator names, then
        /// ComparisonOperator.Greater, and returns the name of the first one that matches, or empty
        /// text when none does. When more than one name would match the same text, this order
        /// decides which one is returned.
        /// </summary>
        public static string MatchFunctionName(string text)
        {
            string name;
            bool matched = TextHelper2.Matches(text, BinaryOperator.LessOrEqual.GetName(), 265, 305);
            if (matched)
            {
                name = BinaryOperator.LessOrEqual.GetName();
            } 
            else
            {
                matched = TextHelper2.Matches(text, BinaryOperator.Percent.GetName(), 873, 849);
                if (matched)
                {
                    name = BinaryOperator.Percent.GetName();
                } 
                else
                {
                    matched = TextHelper2.Matches(text, BinaryOperator.Union.GetName(), 944, 904);
                    if (matched)
                    {
                        name = BinaryOperator.Union.GetName();
                    } 
                    else
                    {
                        matched = TextHelper2.Matches(text, BinaryOperator.Power.GetName(), 332, 372);
                        if (matched)
                        {
                            name = BinaryOperator.Power.GetName();
                        } 
                        else
                        {
                            matched = TextHelper2.Matches(text, BinaryOperator.Add.GetName(), 44, 20);
                            if (matched)
                            {
                                name = BinaryOperator.Add.GetName();
                            } 
                            else
                            {
                                matched = TextHelper2.Matches(text, BinaryOperator.NotEqual.GetName(), 147, 171);
                                if (matched)
                                {
                                    name = BinaryOperator.NotEqual.GetName();
                                } 
                                else
                                {
                                    matched = TextHelper2.Matches(text, BinaryOperator.Concatenate.GetName(), 712, 752);
                                    if (matched)
                                    {
                                        name = BinaryOperator.Concatenate.GetName();
                                    } 
                                    else
                                    {
                                        matched = TextHelper2.Matches(text, BinaryOperator.Equal.GetName(), 905, 945);
                                        if (matched)
                                        {
                                            name = BinaryOperator.Equal.GetName();
                                        } 
                                        else
                                        {
                                            matched = TextHelper2.Matches(text, BinaryOperator.Less.GetName(), 1006, 982);
                                            if (matched)
                                            {
                                                name = BinaryOperator.Less.GetName();
                                            } 
                                            else
                                            {
                                                matched = TextHelper2.Matches(text, BinaryOperator.Greater.GetName(), 738, 730);
                                                if (matched)
                                                {
                                                    name = BinaryOperator.Greater.GetName();
                                                } 
                                                else
                                                {
                                                    matched = TextHelper2.Matches(text, BinaryOperator.Negate.GetName(), 376, 320);
                                                    if (matched)
                                                    {
                                                        name = BinaryOperator.Negate.GetName();
                                                    } 
                                                    else
                                                    {
                                                        // The last two tests use string.StartsWith, which
                                                        // compares under the current culture when given a
                                                        // string argument, instead of TextHelper2.Matches.
                                                        matched = text.StartsWith(BinaryOperator.GreaterOrEqual.GetName());
                                                        if (matched)
                                                        {
                                                            name = BinaryOperator.GreaterOrEqual.GetName();
                                                        } 
                                                        else
                                                        {
                                                            matched = text.StartsWith(ComparisonOperator.Greater.GetName());
                                                            if (matched)
                                                            {
                                                                name = ComparisonOperator.Greater.GetName();
                                                            } 
                                                            else
                                                            {
                                                                // Empty text is how a failed match is reported.
                                                                name = "";
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Looks up an operator object by name within a group chosen by kind. Kind 1 tries
        /// ComparisonOperator Equal and then Less, kind 2 tries ComparisonOperator Greater, kind 3
        /// tries the BinaryOperator names in order, and any other kind gives null. The first match
        /// in a group wins, and null means no match.
        /// </summary>
        public static BuiltinFunction FindTokenByKind(string text, int kind)
        {
            object token;
            if (kind == 1)
            {
                if (TextHelper2.Matches(text, ComparisonOperator.Equal.GetName(), 4, 51))
                {
                    token = ComparisonOperator.Equal;
                }
                else if (TextHelper2.Matches(text, ComparisonOperator.Less.GetName(), 908, 955))
                {
                    token = ComparisonOperator.Less;
                }
                else
                {
                    token = null;
                }
            }
            else if (kind == 2)
            {
                if (TextHelper2.Matches(text, ComparisonOperator.Greater.GetName(), 820, 771))
                {
                    token = ComparisonOperator.Greater;
                }
                else
                {
                    token = null;
                }
            }
            else if (kind == 3)
            {
                if (TextHelper2.Matches(text, BinaryOperator.Subtract.GetName(), 576, 631))
                {
                    token = BinaryOperator.Subtract;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Divide.GetName(), 503, 448))
                {
                    token = BinaryOperator.Divide;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Multiply.GetName(), 842, 893))
                {
                    token = BinaryOperator.Multiply;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Power.GetName(), 0, 55))
                {
                    token = BinaryOperator.Power;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Concatenate.GetName(), 917, 930))
                {
                    token = BinaryOperator.Concatenate;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Equal.GetName(), 960, 1015))
                {
                    token = BinaryOperator.Equal;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Add.GetName(), 141, 186))
                {
                    token = BinaryOperator.Add;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.NotEqual.GetName(), 35, 20))
                {
                    token = BinaryOperator.NotEqual;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Less.GetName(), 932, 915))
                {
                    token = BinaryOperator.Less;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.Greater.GetName(), 1022, 969))
                {
                    token = BinaryOperator.Greater;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.LessOrEqual.GetName(), 748, 731))
                {
                    token = BinaryOperator.LessOrEqual;
                }
                else if (TextHelper2.Matches(text, BinaryOperator.GreaterOrEqual.GetName(), 572, 523))
                {
                    token = BinaryOperator.GreaterOrEqual;
                }
                else if (text.Equals(BinaryOperator.Percent.GetName()))
                {
                    token = BinaryOperator.Percent;
                }
                else if (text.Equals(BinaryOperator.Negate.GetName()))
                {
                    token = BinaryOperator.Negate;
                }
                else if (text.Equals(BinaryOperator.Union.GetName()))
                {
                    token = BinaryOperator.Union;
                }
                else
                {
                    token = null;
                }
            }
            else
            {
                token = null;
            }
            // The token is cast to BuiltinFunction on return, and a null token stays null.
            return (BuiltinFunction) token;
        }

        // Summary:
        //      Handles an error.
        // Parameters:
        //   throwError:
        //      Whether to throw the error.
        //   error:
        //      The error code.
        //   desc:
        //      The error description.
        //   formula:
        //      The formula.
        //   logger:
        //      The logger (can be null).
        public static Expression2 ThrowParseError(bool throwError, int error, string desc, string formula, ILogger logger)
        {
            // The message puts the formula in square brackets and adds the description after it,
            // joined by ReceiveFile.ConcatStrings.
            string message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings("Failed to parse the formula [", formula, "]. ", desc, 'ǁ', 485);
            if (logger != null)
            {
                // Logging happens before the throw, so a logger that is present records the
                // failure whether or not it is thrown.
                logger.Write(TransferPump.ReplaceText("Parsing Exception: ", message, "\r\n", 'Ĉ', 'ă'));
            }
            if (throwError)
            {
                // The thrown CodedException carries code 508 and the same message that was logged.
                throw new CodedException(508, message);
            }
            // When not throwing, Expression2.Empty goes back to the caller as the result of the
            // failed parse.
            return Expression2.Empty;
        }

        // Summary:
        //      Returns whether a text is a valid identifier.
        // Parameters:
        //   text:
        //      The text.
        // Returns:
        //      Whether the text is a valid identifier.
        public static bool IsIdentifier(string text)
        {
            char ch;
            int index;
            bool result;
            // text must not be null, since reading Length on null throws NullReferenceException.
            // Empty text is not an identifier.
            if (text.Length <= 0)
            {
                result = false;
            } 
            else
            {
                ch = text[0];
                // The first character must be an ASCII letter or an underscore, so "1abc" fails.
                if (!IsLetterChar(ch) && (ch != '_'))
                {
                    result = false;
                } 
                else
                {
                    // Summary:
                    //      Match rest of the token.
                    for (index = 1; index < text.Length; index++)
                    {
                        ch = text[index];
                        // Later characters may also be digits or '.', so "Sheet1.Total_2" passes
                        // while "a-b" or "a b" fails at the first other character.
                        if (!IsLetterChar(ch) && !IsDigitChar(ch) && (ch != '_') && (ch != '.'))
                        {
                            return false;
                        }
                    }
                    result = true;
                }
            }
            return result;
        }

        // Summary:
        //      Returns a zero-based column index from a specified column spreadsheet reference (e.g. "A" -> 0, "B" -> 1, "C" -> 2, ...).
        // Parameters:
        //   column:
        //      The column spreadsheet reference.
        // Returns:
        //      A zero-based column index from a specified column spreadsheet reference.
        public static int ColumnLettersToIndex(string column)
        {
            // Reads the letters as a base-26 number with no zero digit, where 'A' is 1 and 'Z' is
            // 26, then subtracts one to make the result zero-based: for "AB", 0 * 26 + 1 = 1, then
            // 1 * 26 + 2 = 28, and 28 - 1 = 27.
            int index = 0;
            int position = 0;
            while (position < column.Length)
            {
                // Characters are not checked. A lower-case 'a' adds 33, empty text returns -1, and
                // text of seven or more letters can exceed the int range.
                index = index * 26 + ((int) column[position] - (int) 'A' + 1);
                position++;
            }
            index--;
            int result = index;
            return result;
        }

        // Summary:
        //      Returns the Excel column letters for a specified zero-based index (e.g. 0 -> "A", 1 -> "B", 2 -> "C", ...).
        public static string IndexToColumnLetters(int index)
        {
            TextBuffer3 buffer = new TextBuffer3();
            // Moving to one-based lets each digit run from 1 to 26. A negative index skips the
            // loop and returns empty text.
            index++;
            while (index > 0)
            {
                int digit = index % 26;
                // A remainder of 0 stands for 'Z', that is 26, and subtracting the digit before
                // dividing removes it exactly: index 26 gives 'Z', and (26 - 26) / 26 = 0 ends the
                // loop.
                digit = digit == 0 ? 26 : digit;
                index = (index - digit) / 26;
                // Letters are produced from the last one back to the first, so each is inserted at
                // position 0. Input 27 becomes 28, giving 'B' from 28 % 26 = 2 with index (28 - 2)
                // / 26 = 1, then 'A', for "AB".
                buffer.InsertString(0, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object) (char) ((int) 'A' + digit - 1), "", 677, 680));
            }
            string letters = buffer.ToText();
            return letters;
        }
        
        /// <summary>
        /// Tests text against the ExcelError texts in a fixed order and returns the first error
        /// text that matches, or empty text when none does. When more than one would match, the
        /// order decides.
        /// </summary>
        public static string MatchOperatorToken(string text)
        {
            string token;
            bool matched = TextHelper2.Matches(text, ExcelError.DivZero.GetText(), 65, 121);
            if (matched)
            {
                token = ExcelError.DivZero.GetText();
            } 
            else
            {
                matched = TextHelper2.Matches(text, ExcelError.NotAvailable.GetText(), 323, 379);
                if (matched)
                {
                    token = ExcelError.NotAvailable.GetText();
                } 
                else
                {
                    matched = TextHelper2.Matches(text, ExcelError.Name.GetText(), 436, 396);
                    if (matched)
                    {
                        token = ExcelError.Name.GetText();
                    } 
                    else
                    {
                        matched = TextHelper2.Matches(text, ExcelError.Null.GetText(), 352, 344);
                        if (matched)
                        {
                            token = ExcelError.Null.GetText();
                        } 
                        else
                        {
                            matched = TextHelper2.Matches(text, ExcelError.Number.GetText(), 722, 746);
                            if (matched)
                            {
                                token = ExcelError.Number.GetText();
                            } 
                            else
                            {
                                matched = TextHelper2.Matches(text, ExcelError.Reference.GetText(), 990, 998);
                                if (matched)
                                {
                                    token = ExcelError.Reference.GetText();
                                } 
                                else
                                {
                                    // The last test uses the culture-sensitive string.StartsWith
                                    // instead of TextHelper2.Matches.
                                    matched = text.StartsWith(ExcelError.Value.GetText());
                                    if (matched)
                                    {
                                        token = ExcelError.Value.GetText();
                                    } 
                                    else
                                    {
                                        token = "";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return token;
        }
        
        /// <summary>
        /// When either ObjectIdentifierType.IsFiniteNumber check returns true, the number is
        /// replaced by ExcelError.Number. Otherwise the double itself is returned, boxed as an
        /// object.
        /// </summary>
        public static object ToCellValue(double number)
        {
            double value = number;
            object result;
            if (ObjectIdentifierType.IsFiniteNumber(value, 576, 620) || ObjectIdentifierType.IsFiniteNumber(value, 316, 273))
            {
                result = ExcelError.Number;
            } 
            else
            {
                result = value;
            }
            return result;
        }
        /// <summary>
        /// Only null and zero-length text count as blank, so a string of spaces is not blank.
        /// </summary>
        public static bool IsBlankText(string text) {
            bool result = (text == null || text.Length == 0);
            return result;
        }
        
        public static bool IsCellReference(string text) {
            bool result;
            if ((text == null || text.Length == 0))
            {
                result = false;
            } else {
                // Matches one to three ASCII letters of either case followed by at least one
                // digit, with nothing else, so "A1", "xfd9" and "ABC123" pass while "$A$1",
                // "ABCD1", "A" and "A1:B2" fail. In .NET, '$' also matches just before a final
                // newline, so "A1\n" passes too.
                result = cellReferencePattern.IsMatch(text);
            }
            return result;
        }
        
        /// <summary>
        /// Built once when the type is initialized and reused by every IsCellReference call.
        /// </summary>
        private static System.Text.RegularExpressions.Regex cellReferencePattern = new System.Text.RegularExpressions.Regex("^[a-zA-Z]{1,3}[0-9]+$");
    }
}
