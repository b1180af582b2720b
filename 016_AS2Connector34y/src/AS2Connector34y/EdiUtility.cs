using System;
using System.Collections;
using System.IO;

namespace AS2Connector34y {
    internal sealed class EdiUtility {
        /// <summary>Determines whether the specified string value is null or empty.</summary>
        /// <param name="value">Value to test.</param>
        /// <returns><b>True</b> if the given value is null or empty; otherwise <b>false</b>.</returns>
        public static bool IsNullOrEmpty(string value) {
            // A string of length zero counts as empty, the same as null; whitespace does not.
            bool empty = value == null || value.Length <= 0;
            return empty;
        }

        /// <summary>Determines whether the two specified strings are equal.</summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns><b>True</b> if the values are equal; otherwise <b>false</b>.</returns>
        public static bool IsSameValue(string first, string second) {
            // Two nulls are equal, and null never equals a non-null value, so a null first
            // argument never throws.
            bool same;
            bool hasFirst = !(first == null);
            if (!hasFirst) {
                same = second == null;
            } else {
                same = first.Equals(second);
            }
            return same;
        }

        /// <summary>Determines whether the two specified strings are equal, ignoring case.</summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns><b>True</b> if the values are equal; otherwise <b>false</b>.</returns>
        public static bool IsSameText(string first, string second) {
            // Same null rules as IsSameValue; only the non-null comparison ignores case.
            bool same;
            bool hasFirst = !(first == null);
            if (!hasFirst) {
                same = second == null;
            } else {
                same = CertificateCodec.EqualsIgnoreCase(first, second);
            }
            return same;
        }

        /// <summary>Converts the specified string into an integer.</summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>The integer value.</returns>
        public static int ParseInt(string value) {
            int result = ContentPart.ParseInt(value, '\u00db', '\u00d5');
            return result;
        }

        /// <summary>Converts the specified element type name to its equivalent type code.</summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>The equivalent type code.</returns>
        public static int GetRecordTypeCode(string value) {
            HeaderEntry text = new HeaderEntry();
            text.L(value);
            text.G();
            int code;
            // Order matters: two-letter names are tested before the one-letter names they could be
            // confused with, and any unmatched name gives code 0.
            if (text.b("DT")) {
                code = 5;
            } else if (text.b("TM")) {
                code = 6;
            } else if (text.b("R")) {
                code = 7;
            } else if (text.b("ID")) {
                code = 1;
            } else if (text.b("AN")) {
                code = 3;
            } else if (text.b("A")) {
                code = 2;
            } else if (text.b("B")) {
                code = 8;
            } else if (text.G("N")) {
                code = 4;
            } else {
                code = 0;
            }
            return code;
        }

        /// <summary>Splits the specified string into delimited tokens.</summary>
        /// <param name="value">Initial string value.</param>
        /// <param name="delimiter">Delimiter character.</param>
        /// <param name="tokens">List that receives the found tokens.</param>
        public static void SplitInto(string value, char delimiter, ContentSource tokens) {
            // The token list is emptied first, so callers get only the tokens of this value; an
            // empty string leaves it empty.
            tokens.V();
            int length = value.Length;
            if (length > 0) {
                int start = 0;
                for (int position = 0; position < length; position++) {
                    char current = value[position];
                    // Adjacent delimiters yield an empty token, so "a,,b" with ',' gives three
                    // tokens: "a", "" and "b".
                    if (current == delimiter) {
                        tokens.H(CertificateCodec.SliceString(value, start, position));
                        start = position + 1;
                    }
                }
                // A trailing delimiter adds no empty final token: "a,b," gives only "a" and "b".
                if (start < length) {
                    tokens.U(CertificateCodec.SkipChars(value, start), length - start);
                }
            }
        }

        /// <summary>Appends the specified prefix and a two-digit integer value to the specified buffer.</summary>
        /// <param name="prefix">Text to append first.</param>
        /// <param name="value">Value to append.</param>
        /// <param name="buffer">Buffer to append to.</param>
        public static void AppendIntegerField(string prefix, int value, HeaderEntry buffer) {
            buffer.F(prefix);
            // Pads a single digit with one leading zero, e.g. 7 becomes "07"; values of 10 or more
            // and negative values are appended as they are.
            if (value < 10) {
                buffer.V('0');
            }
            buffer.n(value);
        }

        /// <summary>Determines whether the supplied character is an ASCII digit.</summary>
        /// <param name="c">Character to check.</param>
        /// <returns><b>True</b> if the character is between '0' and '9'; otherwise <b>false</b>.</returns>
        public static bool IsAsciiDigit(char c) {
            bool digit = c >= '0' && c <= '9';
            return digit;
        }

        /// <summary>Determines whether the buffer holds only ASCII digits.</summary>
        /// <param name="text">Buffer to check.</param>
        /// <returns><b>True</b> if every character is a digit; otherwise <b>false</b>.</returns>
        public static bool IsAllDigits(HeaderEntry text) {
            for (int index = 0; index < text.n(); index++) {
                if (!IsAsciiDigit(text.cE(index))) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsBasicCharacter(char c) {
            bool result = CharClassifier.d(c, 672, 723);
            return result;
        }

        /// <summary>Gets the next name for the given key, counting the uses of each key.</summary>
        /// <param name="counters">Table of counters by key.</param>
        /// <param name="key">Key value.</param>
        /// <param name="getNext">Whether to always append the incremented counter.</param>
        /// <returns>The generated name.</returns>
        public static string NextCounterValue(Hashtable counters, string key, bool getNext) {
            // Counters start at zero for an unseen key; every call stores the updated counter back
            // under the key.
            int counter = 0;
            string result = key;
            object stored = counters[key];
            if (stored != null) {
                counter = (int) stored;
            }
            // With getNext the counter is incremented before use: three calls for "loop" give
            // "loop1", "loop2", "loop3".
            if (getNext) {
                counter++;
                result = key + counter;
            } else {
                // Without getNext the first call returns the bare key and stores 2, so later calls
                // give "key_2", "key_3" and so on.
                if (counter != 0) {
                    result = key + "_" + counter;
                } else {
                    counter = 1;
                }
                counter++;
            }
            stored = counter;
            counters[key] = stored;
            return result;
        }

        /// <summary>Appends the specified integer value padded to a minimum width to the specified buffer.</summary>
        /// <param name="value">Integer to append.</param>
        /// <param name="fillChar">Fill character.</param>
        /// <param name="minWidth">Minimum width of the value.</param>
        /// <param name="buffer">Buffer to append to.</param>
        public static void AppendNumberPadded(int value, char fillChar, int minWidth, HeaderEntry buffer) {
            HeaderEntry number = new HeaderEntry();
            number.n(value);
            AppendTextPadded(number.b(), fillChar, minWidth, buffer);
        }

        /// <summary>Writes the specified string padded to a minimum width into the specified buffer.</summary>
        /// <param name="value">Text to write.</param>
        /// <param name="fillChar">Fill character.</param>
        /// <param name="minWidth">Minimum width of the value.</param>
        /// <param name="buffer">Buffer to write to.</param>
        public static void AppendTextPadded(string value, char fillChar, int minWidth, HeaderEntry buffer) {
            int length = value.Length;
            // Fill characters go before the value, so 5 with '0' and width 3 becomes "005"; values
            // already at or past the width are never truncated.
            if (length < minWidth) {
                for (int index = 0; index < minWidth - length; index++) {
                    buffer.V(fillChar);
                }
            }
            buffer.F(value);
        }

        /// <summary>Appends the specified prefix and a value padded to two digits to the specified buffer.</summary>
        /// <param name="prefix">Text to append first.</param>
        /// <param name="value">Value to append.</param>
        /// <param name="buffer">Buffer to append to.</param>
        public static void AppendCountField(string prefix, int value, HeaderEntry buffer) {
            buffer.F(prefix);
            AppendNumberPadded(value, '0', 2, buffer);
        }

        /// <summary>
        /// Error code 1004 is used for a tag that is not in the schema.
        /// </summary>
        public static ConnectorException2 CreateSegmentNotFound(string tag) {
            HeaderEntry message = new HeaderEntry();
            message.L("The segment with tag ");
            message.F(tag);
            message.F(" was not found in the specified schema");
            Exception error = new ConnectorException2(1004, message.b());
            return (ConnectorException2) error;
        }

        public static ConnectorException2 CreateUnknownError(string message) {
            object error = new ConnectorException2(1010, message);
            return error as ConnectorException2;
        }

        /// <summary>
        /// Code 1011 is shared by missing elements, missing components and missing field values;
        /// HandleSegment reports a 1011 from the optional group element instead of rethrowing it.
        /// </summary>
        public static ConnectorException2 CreateMissingElement(string segment, int position) {
            HeaderEntry message = new HeaderEntry();
            message.L("Segment ");
            message.F(segment);
            message.F(" does not have an element at position ");
            message.n(position);
            Exception error = new ConnectorException2(1011, message.b());
            return (ConnectorException2) error;
        }

        /// <summary>
        /// Composite and simple mismatches share code 1020 and differ only in message text.
        /// </summary>
        public static ConnectorException2 CreateCompositeElementError(string segment, int position) {
            HeaderEntry message = new HeaderEntry();
            message.L("Element at position ");
            message.n(position);
            message.F(" in segment ");
            message.F(segment);
            message.F(" is a composite structure.");
            Exception error = new ConnectorException2(1020, message.b());
            return (ConnectorException2) error;
        }

        public static ConnectorException2 CreateSimpleElementError(string segment, int position) {
            HeaderEntry message = new HeaderEntry();
            message.L("Element at position ");
            message.n(position);
            message.F(" in segment ");
            message.F(segment);
            message.F(" is not a composite structure.");
            Exception error = new ConnectorException2(1020, message.b());
            return (ConnectorException2) error;
        }

        public static ConnectorException2 CreateMissingComponent(string element, int position) {
            HeaderEntry message = new HeaderEntry();
            message.L("Element ");
            message.F(element);
            message.F(" does not have a component at position ");
            message.n(position);
            Exception error = new ConnectorException2(1011, message.b());
            return error as ConnectorException2;
        }

        public static ConnectorException2 CreateMissingFieldValue(string segment, string field) {
            HeaderEntry message = new HeaderEntry();
            message.L("Segment ");
            message.F(segment);
            message.F(" does not have a value for field ");
            message.F(field);
            Exception error = new ConnectorException2(1011, message.b());
            return error as ConnectorException2;
        }

        /// <summary>Creates a <see cref="ConnectorException2" /> for a human-readable message.</summary>
        /// <param name="message">Human-readable message.</param>
        /// <returns>The newly created exception.</returns>
        public static ConnectorException2 CreateInvalidSchemaError(string message) {
            object error = new ConnectorException2(1044, message);
            return (ConnectorException2) error;
        }

        /// <summary>Determines whether a file exists at the specified path.</summary>
        /// <param name="path">Path to check.</param>
        /// <returns><b>True</b> if the file exists; otherwise <b>false</b>.</returns>
        public static bool IsWellFormed(string path) {
            bool exists = new SafeFile(path).Exists();
            return exists;
        }

        public static bool IsExtendedCharacter(char c) {
            bool result = PM.f(c, 391, '\u01bf');
            return result;
        }

        public static bool IsSeparatorCharacter(char c) {
            bool result = RootNode.IsDigitChar(c, 'E', '2');
            return result;
        }

        /// <summary>Removes spaces, tabs and line breaks from the buffer until it no longer changes.</summary>
        /// <param name="buffer">Buffer to clean.</param>
        internal static void TrimWhitespace(HeaderEntry buffer) {
            int length = 0;
            // Repeats until one full pass removes nothing, so interleaved whitespace runs are all
            // removed; an empty buffer ends after one pass.
            while (length != buffer.n()) {
                length = buffer.n();
                buffer.cd(' ');
                buffer.cd('\t');
                buffer.cd('\r');
                buffer.cd('\n');
            }
        }

        /// <summary>Wraps the given exception into a <see cref="ConnectorException2" /> and throws it.</summary>
        /// <param name="inner">Inner exception.</param>
        /// <returns>Never returns; the wrapped exception is always thrown.</returns>
        public static ConnectorException2 WrapParseError(Exception inner) {
            // I/O failures map to code 1000 and every other failure to 1099; the original
            // exception is kept as the inner exception.
            bool isIoError = inner is IOException;
            if (!isIoError) {
                throw new ConnectorException2(inner, 1099, inner.Message);
            }
            throw new ConnectorException2(inner, 1000, inner.Message);
        }
    }
}
