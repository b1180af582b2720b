/*
 * Orders feed items during a sort. Compare treats both objects as RSBItem and walks the configured
 * attribute names in order. Each pair of attribute values is compared as a date, as case-sensitive
 * text, as lowercased text or as a float, chosen by the matching entry in the type array. The
 * first key whose result is nonzero decides, with its sign flipped for descending keys; if every
 * key ties, the items are equal. The three constructor arrays are parallel lists, read at the same
 * index.
 */
using System;
using System.Collections;
using System.Globalization;
using EltaFen;

namespace MelmeTro.FeedOps
{
    public class RSBItemSorter : IComparer
    {
        /// <summary>
        /// Codes for the type array. An unknown code leaves that key's result at 0, because any
        /// earlier nonzero result would already have ended the loop.
        /// </summary>
        public const int DATE = 1;
        public const int TEXT_CASE_SENSITIVE = 2;
        public const int TEXT_CASE_INSENSITIVE = 3;
        public const int NUMBER = 4;

        private string[] sortelement;
        private bool[] sortAscending;
        private int[] comparisonType;

        /// <summary>
        /// The arrays are stored as given. The type array and sortAscending need at least as many
        /// entries as elem, or DoCompare throws IndexOutOfRangeException.
        /// </summary>
        public RSBItemSorter(string[] elem, bool[] sortAscending, int[] type)
        {
            sortelement = elem;
            this.sortAscending = sortAscending;
            comparisonType = type;
        }

        public int Compare(object x, object y)
        {
            try
            {
                return DoCompare(x, y);
            }
            catch (RSBException)
            {
                // An RSBException raised while reading or comparing values makes x sort before y,
                // and the exception does not escape into the sort.
                return -1;
            }
        }

        private int DoCompare(object x, object y)
        {
            int result = 0;
            // Null items are handled before any key is read and ignore sortAscending, so a null
            // always sorts ahead of a real item.
            if (x == null || y == null)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                return x == null ? -1 : 1;
            }

            // With an empty key list the loop never runs and every pair compares equal.
            for (int index = 0; index < sortelement.Length; index++)
            {
                // A non-RSBItem argument throws InvalidCastException. That is not an RSBException,
                // so it propagates out of Compare.
                string left = ((RSBItem)x).GetAttr(sortelement[index]);
                string right = ((RSBItem)y).GetAttr(sortelement[index]);
                if (left != null && right != null)
                {
                    switch (comparisonType[index])
                    {
                        case DATE:
                        {
                            DateTime leftDate = default(DateTime);
                            DateTime rightDate = default(DateTime);
                            bool leftParsed = Deflate64Inflater.TryParseDate<string>(left, ref leftDate, 750, '˿');
                            bool rightParsed = Deflate64Inflater.TryParseDate<string>(right, ref rightDate, 421, 'ƴ');
                            // A value that parses as a date ranks above one that does not. Two
                            // unparsable dates tie, and the next key decides.
                            if (leftParsed && rightParsed)
                            {
                                result = EncryptedDataEntry.CompareDates(leftDate, rightDate, 766, 'ʡ');
                            }
                            else if (!leftParsed && !rightParsed)
                            {
                                result = 0;
                            }
                            else
                            {
                                result = leftParsed ? 1 : -1;
                            }
                            break;
                        }
                        case TEXT_CASE_SENSITIVE:
                            result = Save.CompareValues<string, string>(left, right, 394, 'Ʋ');
                            break;
                        case TEXT_CASE_INSENSITIVE:
                            // Both values are lowercased and then compared with string.CompareTo,
                            // the same comparison the case-sensitive branch uses.
                            result = Save.CompareValues<string, string>(ObjectStack.ToLowerText<string>(left, 711, 762), ObjectStack.ToLowerText<string>(right, 171, 150), 611, 'ɛ');
                            break;
                        case NUMBER:
                        {
                            float leftNumber = 0f;
                            float rightNumber = 0f;
                            bool leftParsed = InfoKeyword.TryParseFloat<string>(left, ref leftNumber, '$', 86);
                            bool rightParsed = InfoKeyword.TryParseFloat<string>(right, ref rightNumber, 'ɭ', 543);
                            // Values are compared as floats, not text. For example, "10" against
                            // "9.5" gives 1, where text order would put "10" first. Against "n/a",
                            // "10" also gives 1, because only the left side parsed.
                            if (leftParsed && rightParsed)
                            {
                                if (leftNumber > rightNumber)
                                {
                                    result = 1;
                                }
                                else if (leftNumber == rightNumber)
                                {
                                    result = 0;
                                }
                                else
                                {
                                    result = -1;
                                }
                            }
                            else if (!leftParsed && !rightParsed)
                            {
                                result = 0;
                            }
                            else
                            {
                                result = leftParsed ? 1 : -1;
                            }
                            break;
                        }
                    }
                }
                else if (left == null && right == null)
                {
                    result = 0;
                }
                else
                {
                    // A missing attribute counts as smaller than a present one before the
                    // direction is applied, so under a descending key missing values sort last.
                    result = left == null ? -1 : 1;
                }

                // Example: sorting by date descending, then title ascending. Equal dates give 0
                // and fall through to the title comparison. An earlier left date gives -1, which
                // is flipped to 1 and places x after y.
                if (!sortAscending[index])
                {
                    result = result * -1;
                }
                if (result != 0)
                {
                    break;
                }
            }
            return result;
        }

        internal static int CompareStrings<T0, T1>(T0 first, T1 second, StringComparison comparison, int seed, char salt) where T0 : class where T1 : class
        {
            // The arguments are cast through object, so a non-string argument throws
            // InvalidCastException. The comparison argument selects the culture and case rules.
            return string.Compare((string)(object)first, (string)(object)second, comparison);
        }

        internal static DateTime ParseDate<T0, T1>(T0 value, T1 provider, DateTimeStyles styles, char seed, int salt) where T0 : class where T1 : IFormatProvider
        {
            // DateTime.Parse throws FormatException for text it cannot read and
            // ArgumentNullException for null.
            return DateTime.Parse((string)(object)value, provider, styles);
        }
    }
}
