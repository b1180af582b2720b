/*
 * Implements a set of named string formatters: each takes an attribute value plus an array of
 * string parameters and returns a string, by overriding Format and supplying an Info method that
 * returns descriptor markup for its title, inputs and output. Optional parameters are read by
 * checking the array length, so a missing trailing entry falls back to a built-in default such as
 * Core.TRUE, Core.FALSE, 2 or 100. Numeric formatters parse text with ParseDoubleOr or ParseIntOr,
 * giving each call its own fallback value, compute with doubles and turn the result back into text
 * with DoubleToString. Empty classes such as join, lessthan, mathadd and rand derive from another
 * formatter and add nothing, so they behave exactly like their base under another type name. Only
 * random and randomtext keep state: each holds a static System.Random shared by all calls.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Resources;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using FormulaEngine;

namespace MelmeTro.Formatters {
    public class isleap : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([ifleap][, ifnotleap])]' " +
                "desc='Returns true(or ifleap) if the year represented by the attribute value(4 digits) is a leap year. Otherwise returnes false(or ifnotleap).'>" +
                Core.FDATENS + "<input name='ifleap'    desc='Value returned if the attribute value is a leap year.' default='true'  />" +
                "<input name='ifnotleap' desc='Value returned if the attribute value is not a leap year.' default='false' />" +
                "<output desc='True(or ifleap) if the year is leap. False(or ifnotleap) otherwise.' /></rsb:info>";
        }

        /// <summary>
        /// The first parameter replaces the true result and the second replaces the false result;
        /// an empty attribute value gives the false result before any parsing. The year is parsed
        /// with 1 as the fallback passed to ParseIntOr, and FlexibleDateTime.IsLeapYear makes the
        /// decision, so "2024" gives the ifleap value and "1900" gives the ifnotleap value.
        /// </summary>
        public override string Format(string aval, string[] param) {
            string pTrue = (param != null && param.Length > 0) ? param[0] : Core.TRUE;
            string pFalse = (param != null && param.Length > 1) ? param[1] : Core.FALSE;
            if (GeneralHelper.IsNullOrEmpty(aval)) return pFalse;
            int year = GeneralHelper.ParseIntOr(aval, 1);
            return FlexibleDateTime.IsLeapYear(year) ? pTrue : pFalse;
        }
    }

    public class isless : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(value[, ifless][, ifnotless])]' " +
                "desc='Returns true(or ifless) if the attribute value is less than the parameter value, false(or ifnotless) otherwise.'>" + Core.FMATHNS +
                "<input name='value' desc='The numeric value to compare with the attribute value.' required='true' />" +
                "<input name='ifless'    desc='Value returned if the attribute value is less than the parameter value.' default='true'  />" +
                "<input name='ifnotless' desc='Value returned if the attribute value is not less than the parameter value.' default='false' />" +
                "<output desc='The string true/false or ifless/ifnotless as described.'/></rsb:info>";
        }

        /// <summary>
        /// The comparison is numeric, not textual. The attribute value and the first parameter are
        /// each parsed with 0 as the fallback, so for attribute "3" and parameter "5" the test 3
        /// &lt; 5 returns ifless, while an unparsable attribute is compared as 0. The second and
        /// third parameters override the true and false results.
        /// </summary>
        public override string Format(string aval, string[] param) {
            // The first parameter is the number to compare against and is required.
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            double aval_d = GeneralHelper.ParseDoubleOr(aval, 0), num = GeneralHelper.ParseDoubleOr(param[0], 0);
            
            string pTrue  = (param != null && param.Length > 1) ? param[1] : Core.TRUE;
            string pFalse = (param != null && param.Length > 2) ? param[2] : Core.FALSE;

            return aval_d < num ? pTrue : pFalse;
        }
    }

    public class islower : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | islower([iflower][, ifnotlower])]'" +
                "desc='Returns true(or iflower) if all cased characters in the attribute value are lowercase and there is at least one cased character, false(or ifnotlower) otherwise.'>" + Core.FSTRINGNS +
                "<input name='iflower' desc='The value returned if attribute value is lower case.' default= 'true' />" +
                "<input name='ifnotlower' desc='The value returned if attribute value is not lower case.' default= 'false' />" +
                "<output desc='The string true/false or iflower/ifnotlower as described.'/></rsb:info>";
        }

        /// <summary>
        /// The first parameter replaces the true result and the second replaces the false result.
        /// </summary>
        public override string Format(string aval, string[] param) {
            
            string pTrue  = (param != null && param.Length > 0) ? param[0] : Core.TRUE;
            string pFalse = (param != null && param.Length > 1) ? param[1] : Core.FALSE;

            if (GeneralHelper.IsNullOrEmpty(aval)) return pFalse;

            // Every cased character must be lowercase, and at least one must be present. Digits,
            // spaces and punctuation marks are not considered.
            bool cased = false;
            // Traced: "abc1" sets cased at 'a' and never finds an upper-case letter, so it returns
            // the true value; "aB" returns false at 'B'; "123" finds no cased character, so cased
            // stays false and the false value comes back.
            for (int x = 0; x < aval.Length; x++) {
                char c = aval[x];
                if (Char.IsUpper(c)) return pFalse;
                if (Char.IsLower(c)) cased = true;
            }
            return cased ? pTrue : pFalse;
        }
    }

    public class isspace : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | isspace([ifspace][, ifnotspace])]' " +
                "desc='Return true(or ifspace) if there are only whitespace characters in the attribute value and there is at least one character, false(or ifnotspace) otherwise.'>" + Core.FSTRINGNS +
                "<input name='ifspace' desc='The value returned if attribute value is space.' default= 'true' />" +
                "<input name='ifnotspace' desc='The value returned if attribute value is not space.' default= 'false' />" +
                "<output desc='The string true/false or ifspace/ifnotspace as described.'/></rsb:info>";
        }

        /// <summary>
        /// The first parameter replaces the true result and the second replaces the false result;
        /// an empty value counts as not whitespace.
        /// </summary>
        public override string Format(string aval, string[] param) {
            
            string pTrue  = (param != null && param.Length > 0) ? param[0] : Core.TRUE;
            string pFalse = (param != null && param.Length > 1) ? param[1] : Core.FALSE;

            if (GeneralHelper.IsNullOrEmpty(aval)) return pFalse;

            // The first character for which Char.IsWhiteSpace fails ends the loop with the false
            // value, so " \t\n" gives the true value and " x " gives the false value.
            for (int x = 0; x < aval.Length; x++) {
                char c = aval[x];
                if (!Char.IsWhiteSpace(c)) return pFalse;
            }
            return pTrue;
        }
    }

    public class isupper : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | isupper([ifupper][, ifnotupper])]'" + 
                "desc='Returns true(or ifupper) if all cased characters in the attribute value are uppercase and there is at least one cased character, false(or ifnotupper) otherwise.'>" + Core.FSTRINGNS +
                "<input name='ifupper' desc='The value returned if attribute value is upper case.' default= 'true' />" +
                "<input name='ifnotupper' desc='The value returned if attribute value is not upper case.' default= 'false' />" +
                "<output desc='The string true/false or ifupper/ifnotupper as described.'/></rsb:info>";
        }

        /// <summary>
        /// Mirrors islower with the two case tests swapped. For example, "ABC-1" gives the true
        /// value, "AbC" gives false at 'b', and "42" gives false because no cased character is
        /// found.
        /// </summary>
        public override string Format(string aval, string[] param) {
            
            string pTrue  = (param != null && param.Length > 0) ? param[0] : Core.TRUE;
            string pFalse = (param != null && param.Length > 1) ? param[1] : Core.FALSE;

            if (GeneralHelper.IsNullOrEmpty(aval)) return pFalse;

            // Every cased character must be uppercase, and at least one must be present. Digits
            // and spaces are not considered.
            bool cased = false;
            for (int x = 0; x < aval.Length; x++) {
                char c = aval[x];
                if (Char.IsLower(c)) return pFalse;
                if (Char.IsUpper(c)) cased = true;
            }
            return cased ? pTrue : pFalse;
        }
    }

    public class join : implode { }

    public class ljust : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(width[, character])]' " +
                "desc='Returns the attribute value left justified in a string of length specified by the second parameter. Padding is done using the fillchar specified by the first parameter.'>" + Core.FSTRINGNS +
                "<input name='width'     desc='The total width of the output string.' required='true'/>" +
                "<input name='character' desc='The character used for padding, if not specified this defaults to a space.' default=' ' />" +
                "<output desc='The string left justified with the required padding.  The original string is returned if the requested width is less than length of the attribute.'/></rsb:info>";
        }

        /// <summary>
        /// Pads on the right with the given character until the string is width characters long.
        /// For attribute "ab" with width "5" and character "*", diff is 3 and the result is
        /// "ab***". A width that is unparsable (fallback 0) or not greater than the current length
        /// returns the value unchanged.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            char pad = ' ';
            // Only the first character of the second parameter is used, so "-=" pads with '-'.
            if (param.Length > 1) pad = param[1][0];
            Int32 width = GeneralHelper.ParseIntOr(param[0], 0);
            if (aval.Length < width) {
                int diff = width - aval.Length;
                string padstr = Core.EMPTY;
                // The padding is built one character at a time by string concatenation, so the
                // cost grows with the number of padding characters.
                for (int x = 0; x < diff; x++)
                    padstr += pad;
                return aval + padstr;
            } else
                return aval;
        }
    }


    public class lessthan : isless { }

    public class lsplit : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(delimiter, index)]' " +
                "desc='Splits the string represented by the attribute value, using the first parameter as a delimiter, into tokens, and returns the token at the index specified by the second parameter, counting from the left.'>" + Core.FSTRINGNS +
                "<input name='delimiter' desc='The string used as a separator for splitting the string into tokens.' required='true' />" +
                "<input name='index' desc='The index of the token requested, where the first token is at index 1.' required='true' />" +
                "<output desc='The requested token.'/></rsb:info>";
        }

        /// <summary>
        /// Selects one token from the split value. A positive index counts from the left starting
        /// at 1, and a negative index counts from the right. An index of 0, an empty value or an
        /// index outside the token range gives an empty string. An unparsable index falls back to
        /// 1, which selects the first token.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 2) throw new RSBException(GeneralHelper.GetTypeName(this), "Not enough arguments.");
            Int32 index = GeneralHelper.ParseIntOr(param[1], 1);
            if ((index == 0) || GeneralHelper.IsNullOrEmpty(aval)) return Core.EMPTY;
            // An empty delimiter parameter is treated as a single space.
            string delim = GeneralHelper.IsNullOrEmpty(param[0]) ? " " : param[0];
            string[] tokens = GeneralHelper.SplitTrimmedWith(aval, false, delim);
            int max = tokens.Length;
            // Turns the index into a zero-based array position. For tokens ["a","b","c"], max is
            // 3: index 2 becomes 1 and selects "b"; index -1 becomes 3 + -1 = 2 and selects "c";
            // index -3 becomes 0 and selects "a"; index 4 or -4 falls outside both ranges and
            // gives an empty string.
            if ((index >= 1) && (index <= max)) index--;
            else
                if ((index < 0) && ((max + index) >= 0)) index = max + index;
                else return Core.EMPTY;
            return tokens[index];
        }
    }

    public class match : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(pattern[, index][, option])]' " +
                "desc='Searches the string represented by the attribute value for an occurence of the regular expression supplied in the pattern parameter.'>" + Core.FSTRINGNS +
                "<input name='pattern' desc='The regular expression pattern to match.' required='true' />" +
                "<input name='index'   desc='The numbered index of the match to return.' default='0'/>" +
                "<input name='option'   desc='Comma separated list of regular expression options. Some of the options commonly used are: IgnoreCase, Multiline, Singleline, IgnorePatternWhitespace.' default='' />" +
                "<output                     desc='The result of the regular expression match.'/></rsb:info>";
        }

        /// <summary>
        /// Returns the text of a regular-expression match in the attribute value. An empty
        /// attribute value is returned as it is, and an empty pattern returns an empty string
        /// without running any regex.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "This formatter requires the pattern to be specified.");
            if (GeneralHelper.IsNullOrEmpty(aval)) return aval;
            if (GeneralHelper.IsNullOrEmpty(param[0])) return Core.EMPTY;
            // -1 means "no index given" and selects the first match through the static
            // Regex.Match, whose Value is an empty string when nothing matches. An explicitly
            // negative index takes that same path.
            int occ = -1;
            if (param.Length > 1) occ = GeneralHelper.ParseIntOr(param[1], 0);
            RegexOptions reo = RegexOptions.None;
            // The options parameter is matched by lower-cased substring, so "IgnoreCase,Multiline"
            // and "ignorecase multiline" both turn on the same flags. Option names that are not
            // recognised are ignored rather than rejected.
            if (param.Length > 2) {
                string opt = param[2].ToLower();
                if (opt.IndexOf("singleline") >= 0) reo |= RegexOptions.Singleline;
                if (opt.IndexOf("multiline") >= 0) reo |= RegexOptions.Multiline;
                if (opt.IndexOf("ignorecase") >= 0) reo |= RegexOptions.IgnoreCase;
                if (opt.IndexOf("ignorepatternwhitespace") >= 0) reo |= RegexOptions.IgnorePatternWhitespace;
            }
            if (occ < 0) return System.Text.RegularExpressions.Regex.Match(aval, param[0], reo).Value;
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(param[0], reo);
            System.Text.RegularExpressions.MatchCollection mc = r.Matches(aval);
            // The index is zero-based into all non-overlapping matches. For the value "a1b22" with
            // pattern \d+, index 0 gives "1" and index 1 gives "22". An index past the last match
            // returns an empty string.
            if (occ >= mc.Count) return "";
            return mc[occ].Value;
        }
    }

    public class mathadd : add { }

    public class modulus : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(value)]' " +
                "desc='Returns the modulus of the numeric attribute value divided by the specified parameter value.'>" + Core.FMATHNS +
                "<input name='value' desc='The number to divide the attribute value by.' required='true' />" +
                "<output desc='The modulus of the attribute value divided by the specified parameter.'/></rsb:info>";
        }

        /// <summary>
        /// Uses the C# remainder on doubles, so the result takes the sign of the attribute value:
        /// -7 with divisor 3 gives -1, and 7.5 with divisor 2 gives 1.5. The attribute falls back
        /// to 0 and the divisor to 1 when either is unparsable. A divisor of 0 yields NaN, which is
        /// then passed to DoubleToString.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            return GeneralHelper.DoubleToString((GeneralHelper.ParseDoubleOr(aval, 0) % GeneralHelper.ParseDoubleOr(param[0], 1)));
        }
    }

    public class mathmod : modulus { }


    public class mathpow : pow { }

    public class round : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
                "desc='Returns the numeric attribute value, rounded to the number of decimal places specified by the parameter.'>" + Core.FMATHNS +
                "<input name='value' desc='Number of decimal places.' default='2' />" +
                "<output desc='Result of rounding the attribute value to the specified number of decimal places.'/></rsb:info>";
        }

        /// <summary>
        /// Rounds by scaling: the value is multiplied by 10^dec, rounded to a whole number and
        /// divided back. For example, 3.14159 with dec 2 becomes 314.159, then 314, then 3.14.
        /// </summary>
        public override string Format(string aval, string[] param) {
            int dec = 2;
            if (param != null && param.Length > 0) dec = GeneralHelper.ParseIntOr(param[0], 2);
            double num = GeneralHelper.ParseDoubleOr(aval, 0);
            num = num * Math.Pow(10, dec);
            // Math.Round with no MidpointRounding argument rounds halves to the even neighbour, so
            // 0.125 with dec 2 scales to 12.5, rounds to 12 and gives 0.12. A negative dec rounds
            // to tens, hundreds and so on, because 10^-1 scales by 0.1.
            num = Math.Round(num);
            num = num / Math.Pow(10, dec);
            string sNum = GeneralHelper.DoubleToString(num);
            return sNum;
        }
    }

    public class mathround : round { }

    public class subtract : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
                "desc='Returns the difference between the numeric attribute value and the value specified by the parameter.'>" + Core.FMATHNS +
                "<input name='value' desc='The numeric value to subtract the attribute value by.' default='1' />" +
                "<output desc='Result of subtracting the specified parameter value from the attribute value .'/></rsb:info>";
        }

        /// <summary>
        /// With no parameter, or an unparsable one, the value decreases by 1; an unparsable
        /// attribute counts as 0, so "abc" with parameter "5" gives -5.
        /// </summary>
        public override string Format(string aval, string[] param) {
            double sub = 1.0;
            if (param != null && param.Length > 0) sub = GeneralHelper.ParseDoubleOr(param[0], 1.0);
            return GeneralHelper.DoubleToString(GeneralHelper.ParseDoubleOr(aval, 0) - sub);
        }
    }

    public class mathsub : subtract { }

    public class md5hash : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | md5hash()]' desc='Computes the MD5 hash of the attribute value.'>" + Core.FMISCNS +
                "<output desc='The base64 encoded MD5 hash.'/></rsb:info>";
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the value, so the same text always gives the same result. The
        /// 16-byte MD5 digest is returned as Base64, which makes a 24-character string ending in
        /// "==".
        /// </summary>
        public override string Format(string aval, string[] param) {
            string s = aval;
            System.Security.Cryptography.HashAlgorithm algorithm = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hashMD5 = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s));
            return Convert.ToBase64String(hashMD5);
        }
    }

    public class month : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
                "desc='Returns the month component of the date represented by the attribute value, expressed as a value between 1 and 12.'>" + Core.FDATENS +
                "<input name='inputformat' desc='The input format specifier. Default is auto detected.'>" +
                "<output desc='The number representation of the month of the year.'/></rsb:info>";
        }

        /// <summary>
        /// An optional first parameter is passed as the input format. The current time from
        /// FlexibleDateTime.Now() is given to ParseOrDefaultWithFormat as its default date. Any
        /// exception raised while parsing or reading the month is rethrown as an RSBException that
        /// carries this formatter's type name and the original message.
        /// </summary>
        public override string Format(string aval, string[] param) {
            try {
                string formatter = null;
                if (param != null && param.Length > 0) {
                    formatter = param[0];
                }
                FlexibleDateTime d = GeneralHelper.ParseOrDefaultWithFormat(aval, FlexibleDateTime.Now(), formatter);
                return GeneralHelper.IntToString(d.GetMonth());
            } catch (Exception ex) {
                throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(ex));
            }
        }
    }

    public class multiply : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
                "desc='Returns the result of multiplying the numeric attribute value with the specified value of the parameter.'>" + Core.FMATHNS +
                "<input name='value' desc='The numeric value to multiply the numeric attribute value by. Default is 2.' default='2'/>" +
                "<output desc='The results of multiplying the numeric attribute value with the specified parameter value.'/></rsb:info>";
        }

        /// <summary>
        /// The multiplier defaults to 2 when the parameter is missing or unparsable, so "4" with no
        /// parameter gives 8; an unparsable attribute counts as 0.
        /// </summary>
        public override string Format(string aval, string[] param) {
            double value_d = GeneralHelper.ParseDoubleOr(aval, 0), times = 2;
            if (param != null && param.Length > 0) times = GeneralHelper.ParseDoubleOr(param[0], 2);
            string value_s = GeneralHelper.DoubleToString(value_d * times);
            return value_s;
        }
    }

    public class notequals : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | notequals(value[, equals][, notequals])]' " +
                "desc='Compares the attribute value with the first parameter value returns true (or equals) if they are not equal and false (or notequals) if they are.'>" + Core.FSTRINGNS +
                "<input name='value' desc='The string to compare with the attribute value.' required='true' />" +
                "<input name='equals' desc='The value returned if attribute value does not equal the value represented by the first parameter.' default= 'true' />" +
                "<input name='notequals'    desc='The value returned if attribute value equals the value represented by the first parameter.' default= 'false' />" +
                "<output desc='The string true/false or equals/notequals as described.'/></rsb:info>";
        }

        /// <summary>
        /// The comparison uses string.Equals, which is ordinal and case-sensitive, so "A" and "a"
        /// differ. Despite the local names, the second parameter (default Core.TRUE) is returned
        /// when the values differ and the third (default Core.FALSE) when they are equal.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            string notequals = (param != null && param.Length > 1) ? param[1] : Core.TRUE;
            string equals    = (param != null && param.Length > 2) ? param[2] : Core.FALSE;
            return aval.Equals(param[0]) ? equals : notequals;
        }
    }

    public class nowhitespace : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | nowhitespace() ]' " +
                "desc='Removes the whitespace from the string represented by the atttribute value.'>" + Core.FSTRINGNS +
                "<output desc='The string without the space.'/></rsb:info>";
        }

        public override string Format(string aval, string[] param) {
            // Every run of whitespace, including tabs and line breaks, is deleted rather than
            // collapsed, so "a b\r\nc" becomes "abc". Neither Multiline nor IgnoreCase changes
            // what \s matches.
            string s = Regex.Replace(aval, WhitespacePattern, Core.EMPTY, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return s;
        }

        internal static string WhitespacePattern = @"\s+";
    }


    public class pathcombine : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | pathcombine(path)]'" +
                "desc='Combines two path strings .'>" + Core.FPATHNS +
                "<input value='path' desc='The path to be combined with the path represented by the attribute value' required='true'/>" +
                "<output desc='The combined path.' /></rsb:info>";
        }

        /// <summary>
        /// A second path starting with '/' is returned unchanged and the attribute path is
        /// discarded. Paths starting with '~' are combined purely as text, segment by segment. Any
        /// other base goes through GeneralHelper.ResolvePath and then Path.GetFullPath, which turns
        /// a relative result into an absolute file-system path based on the current directory.
        /// </summary>
        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            string path1 = aval, path2 = param[0];
            if (path2.StartsWith("/"))
                return path2;
            if (path1.StartsWith("~")) {
                // Trailing slashes are removed first, so each appended segment adds exactly one
                // separator.
                path1 = trim(path1, '/');
                string[] p2s = TextHelper.Split(path2, "/");
                for (int x = 0; x < p2s.Length; x++) {
                    // A ".." segment cuts the path back at its last '/', and any other segment is
                    // appended. For example, "~/a/b/" combined with "../c" goes through "~/a/b",
                    // then "~/a", then "~/a/c".
                    if (p2s[x].Equals("..")) {
                        path1 = TextHelper.Slice(path1, 0, path1.LastIndexOf('/'));
                    } else {
                        path1 = path1 + "/" + p2s[x];
                    }
                }
                // A trailing slash on the second path is kept on the result.
                if (path2.EndsWith("/") && !path1.EndsWith("/")) path1 += "/";
            } else {
                path1 = GeneralHelper.ResolvePath(path1, path2);
                path1 = System.IO.Path.GetFullPath(path1);
            }
            return path1;
        }
        /// <summary>
        /// Removes only trailing occurrences of c. It walks from the end of s and shortens ret by
        /// one character for each match, stopping at the first non-matching character, so "~/x//"
        /// becomes "~/x".
        /// </summary>
        private string trim(string s, char c) {
            string ret = s;
            for (int x = (s.Length - 1); x >= 0; x--) {
                if (s[x] == c) {
                    ret = TextHelper.Slice(ret, 0, ret.Length - 1);
                } else {
                    break;
                }
            }
            return ret;
        }
    }

    public class percentage : MelmeTro.SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | percentage([count])]' " +
                "desc='Returns the numeric value, formatted as percentage.'>" + Core.FFORMATNS +
                "<input name='count' desc='Indicates how many places to the right of the decimal are displayed.' default='2'/>" +
                "<output desc='The original value formated as percentage'/></rsb:info>";
        }

        /// <summary>
        /// Uses .NET "P" formatting, which multiplies by 100 and appends a percent sign, so 0.1234
        /// with 2 places shows 12.34. The en-US culture is created with useUserOverride false, so
        /// the format is fixed and does not follow the machine's regional settings. A negative
        /// count is ignored and the culture's own default precision applies.
        /// </summary>
        public override string Format(string aval, string[] param) {
            int places = 2;
            if (param != null && param.Length > 0) places = GeneralHelper.ParseIntOr(param[0], 2);
            double aval_d = GeneralHelper.ParseDoubleOr(aval, 0);
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            if (places >= 0) nfi.PercentDecimalDigits = places;
            string ret = aval_d.ToString("P", nfi);
            return ret;
        }
    }

    public class platform : MelmeTro.SingleValueFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='platform' " +
                "desc='The platform formatter returns various aspects of the current runtime.'>" +
                "<input name='detail' desc='The information sought about the platform. If detail is not specified, Java or .NET is returned.'" +
                " values='osname, osversion, version, username'>" +
                "<output desc='The platform detail sought.'/></rsb:info>";
        }

        /// <summary>
        /// The attribute value is not used. The first parameter, compared in lower case, chooses
        /// the detail: "version" and "majorversion" read the runtime version from
        /// Environment.Version, "osversion" and "osname" read the operating system, and "username"
        /// reads the current user name. A missing, empty or unrecognised detail returns ".net".
        /// </summary>
        public override string Format(string aval, string[] param) {
            string s = "";
            if (param.Length < 1) {
                s = ".net";
                return s;
            }
            string name = param[0];
            if (GeneralHelper.IsNullOrEmpty(name)) {
                s = ".net";
                return s;
            }

            name = name.ToLower();
            if (name.Equals("version")) {
                s = Environment.Version.ToString();
            } else if (name.Equals("osversion")) {
                s = Environment.OSVersion.Version.ToString();
            } else if (name.Equals("osname")) {
                s = Environment.OSVersion.Platform.ToString();
            } else if (name.Equals("username")) {
                s = Environment.UserName;
            } else if (name.Equals("majorversion")) {
                s = Environment.Version.Major.ToString();
            } else {
                s = ".net";
            }
            return s;
        }
    }


    public class random : MelmeTro.SingleValueFormatter, MelmeTro.RSBFormatter {
        /// <summary>
        /// Static, so one generator is shared by every instance and every call instead of being
        /// seeded again for each call.
        /// </summary>
        private static System.Random generator = new System.Random();

        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
                "desc='Returns a random integer between 0 and the parameter value.'>" + Core.FMATHNS +
                "<input name='value' desc='The random integer between 0 and the specified this value.' default='100' />" +
                "<output desc='A random integer between 0 and the specified parameter value.'/></rsb:info>";
        }

        /// <summary>
        /// Random.Next treats the upper bound as exclusive, so the default limit 100 yields 0 to
        /// 99, and a limit of 0 or 1 always yields 0. A negative limit makes Next throw
        /// ArgumentOutOfRangeException. The attribute value is ignored.
        /// </summary>
        public override string Format(string aval, string[] param) {
            int limit = 100;
            if (param != null && param.Length > 0) limit = GeneralHelper.ParseIntOr(param[0], 100);
            return GeneralHelper.IntToString(generator.Next(0, limit));
        }
    }

    public class rand : random { }

    public class randomtext : MelmeTro.SingleValueFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[ rss:attr | randomtext([count])]' " +
                "desc='Returns random text for the specified amount of characters.  If empty, the default is 8.'>" + Core.FMISCNS +
                "<input name='count' desc='The number of characters to return.  The default is 8.' default='8'/>" +
                "<output desc='The random text.'/></rsb:info>";
        }

        static System.Random random = new System.Random();

        /// <summary>
        /// The count is read only when exactly one parameter is given; with none or with several
        /// parameters, 8 characters are produced. A count of zero or below gives an empty string.
        /// </summary>
        public override string Format(string aval, string[] param) {
            int numChars = 8;
            if (param.Length == 1) {
                try {
                    numChars = GeneralHelper.ParseIntOr(param[0], 8);
                } catch (Exception) { }
            }
            string ret = "";
            // The character class depends on the position: even positions get a digit, odd
            // positions divisible by 3 get an upper-case letter, and other odd positions get a
            // lower-case letter. For 8 characters the pattern is digit, lower, digit, upper,
            // digit, lower, digit, lower.
            for (int x = 0; x < numChars; x++) {
                if ((x % 2) == 0) {
                    ret += (char)((int)'0' + random.Next(10));
                } else if ((x % 3) == 0) {
                    ret += (char)((int)'A' + random.Next(26));
                } else {
                    ret += (char)((int)'a' + random.Next(26));
                }
            }
            return ret;
        }
    }
}
