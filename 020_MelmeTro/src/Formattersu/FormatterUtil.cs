using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using MelmeTro.core;

namespace Formattersu
{
    /// <summary>
    /// Value helpers of the formatters: a text that does not parse gives the default passed in,
    /// numbers are read and written in the invariant culture.
    /// </summary>
    public class FormatterUtil
    {
        public static bool IsNullOrEmpty(string value) { return Utilities.IsNullOrEmpty(value); }
        public static bool IsEmpty(string value) { return IsNullOrEmpty(value); }
        public static bool isEmpty(string value) { return IsNullOrEmpty(value); }

        public static bool SafeIsEmpty(string value) { return IsNullOrEmpty(value); }
        public static bool isValidString(string value) { return !IsNullOrEmpty(value); }
        public static double SafeDouble(string value, double defaultValue) { return ParseDouble(value, defaultValue); }
        public static double GetDouble(string value, double defaultValue) { return ParseDouble(value, defaultValue); }
        public static int SafeInt(string value, int defaultValue) { return ParseInt(value, defaultValue); }
        public static bool SafeBool(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
        public static bool GetBoolean(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }

        /// <summary>
        /// With escapeSpaces each space becomes &amp;nbsp;.
        /// </summary>
        public static string HtmlEncode(string value, bool escapeSpaces)
        {
            string encoded = HtmlEncode(value);
            return escapeSpaces ? encoded.Replace(" ", "&nbsp;") : encoded;
        }
        public static string HtmlDecode(string value) { return HttpUtility.HtmlDecode(value); }
        public static string RegexEncode(string value) { return Utilities.RegexEscape(value); }

        /// <summary>
        /// True for a path that ends in a directory separator, which names no file.
        /// </summary>
        public static bool EndsWithSeparator(string path) { return path.EndsWith("/") || path.EndsWith("\\"); }

        public static string FormatterTypeName(object formatter) { return formatter.GetType().Name; }
        public static string GetTag(object formatter) { return FormatterTypeName(formatter); }
        public static string getFormatterName(object formatter) { return FormatterTypeName(formatter); }
        public static string GetFormatterName(object formatter) { return FormatterTypeName(formatter); }
        public static string GetTypeName(object formatter) { return FormatterTypeName(formatter); }
        public static string ToText(object formatter) { return FormatterTypeName(formatter); }
        public static string ToText(long value) { return value.ToString(CultureInfo.InvariantCulture); }

        public static string ExceptionMessage(Exception e) { return e.Message; }
        public static string ErrorMessage(Exception e) { return e.Message; }
        public static string GetInnerException(Exception e) { return (e.InnerException ?? e).Message; }

        public static double ParseDouble(string value, double defaultValue)
        {
            double result;
            return value != null && double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
        public static double ToNumber(string value, double defaultValue) { return ParseDouble(value, defaultValue); }
        public static double getDouble(string value, double defaultValue) { return ParseDouble(value, defaultValue); }

        /// <summary>
        /// A number with a fraction, such as "3.7", gives its whole part.
        /// </summary>
        public static int ParseInt(string value, int defaultValue)
        {
            double result = ParseDouble(value, double.NaN);
            return double.IsNaN(result) || result > int.MaxValue || result < int.MinValue ? defaultValue : (int)result;
        }
        public static int getInt(string value, int defaultValue) { return ParseInt(value, defaultValue); }
        public static int ToInteger(string value, int defaultValue) { return ParseInt(value, defaultValue); }
        public static string IntToText(int value) { return FormatInt(value); }

        /// <summary>
        /// true, yes and 1 are true; false, no and 0 are false, in any letter case.
        /// </summary>
        public static bool ParseBool(string value, bool defaultValue)
        {
            string v = value == null ? "" : value.Trim().ToLowerInvariant();
            if (v == "true" || v == "yes" || v == "1") return true;
            if (v == "false" || v == "no" || v == "0") return false;
            return defaultValue;
        }
        public static bool ToBoolean(string value, bool defaultValue) { return ParseBool(value, defaultValue); }

        public static string FormatDouble(double value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToString(double value) { return FormatDouble(value); }
        public static string FormatInt(int value) { return value.ToString(CultureInfo.InvariantCulture); }

        public static string ConvertToString(string value, string defaultValue) { return IsNullOrEmpty(value) ? defaultValue : value; }
        public static string EmptyAttr(string value, string defaultValue) { return ConvertToString(value, defaultValue); }
        public static string ValueOrDefault(string value, string defaultValue) { return value ?? defaultValue; }

        public static string Escape(string value) { return HttpUtility.HtmlEncode(value); }
        public static string HtmlAttributeEncode(string value) { return HttpUtility.HtmlAttributeEncode(value); }
        public static string EscapeXml(string value) { return Utilities.XmlEncode(value); }
        public static string EscapeElement(string name) { return System.Xml.XmlConvert.EncodeLocalName(name); }
        public static string URLEncode(string value) { return Utilities.UrlEncode(value); }
        public static string UrlEscape(string value) { return URLEncode(value); }
        public static string JsonEscape(string value) { return Utilities.JsonEscape(value); }

        /// <summary>
        /// Escapes a value for a JavaScript string literal, in double quotes when pad is set.
        /// </summary>
        public static string JavaScriptEncode(string value, bool pad)
        {
            string escaped = HttpUtility.JavaScriptStringEncode(value);
            return pad ? "\"" + escaped + "\"" : escaped;
        }

        public static string[] SortArray(string[] values) { return Utilities.Sort(values); }
        public static string[] Sort(string[] values) { return SortArray(values); }
        public static string[] SortNames(string[] values) { return SortArray(values); }

        /// <summary>
        /// Leaves out the names that start with an underscore, which are hidden.
        /// </summary>
        public static string[] FilterAttrNames(string[] names)
        {
            return Array.FindAll(names, name => !name.StartsWith("_"));
        }

        public static string[] SplitValue(string value, bool removeEmpty, string separator)
        {
            return value.Split(new string[] { separator }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }
        public static string[] Split(string value, bool removeEmpty, string separator) { return SplitValue(value, removeEmpty, separator); }

        public static string ToHex(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
        public static string ByteArrayToString(byte[] bytes) { return ToHex(bytes); }

        /// <summary>
        /// A copy of the bytes, in their order when inOrder is set and reversed otherwise.
        /// </summary>
        public static byte[] ToByteArray(byte[] bytes, bool inOrder)
        {
            byte[] copy = (byte[])bytes.Clone();
            if (!inOrder) Array.Reverse(copy);
            return copy;
        }

        /// <summary>
        /// The letter of the simple chart encoding for a position: A-Z, a-z, then 0-9.
        /// </summary>
        public static string VPosition(int position)
        {
            return "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"[position % 62].ToString();
        }

        public static string FullPath(string path) { return Path.GetFullPath(path); }
        public static string PathRoot(string path) { return Utilities.GetPathRoot(path); }
        public static string ToAbsoluteFilePath(string basePath, string subPath) { return Path.GetFullPath(Path.Combine(basePath, subPath)); }
        public static DateTime CurrentTime() { return DateTime.Now; }

        /// <summary>
        /// An empty value gives the default date; any other value must parse.
        /// </summary>
        public static RSBDateTime GetDate(string value, RSBDateTime defaultValue, string format)
        {
            return IsNullOrEmpty(value) ? defaultValue : RSBDateTime.Parse(value, format);
        }
        public static RSBDateTime ConvertToDate(string value, RSBDateTime defaultValue, string format) { return GetDate(value, defaultValue, format); }
        public static RSBDateTime ParseDate(string value, RSBDateTime defaultValue) { return GetDate(value, defaultValue, null); }
            /// <summary>
        /// Reads the key and label of each {...} column definition into attrs and labels; a
        /// column without a label is labelled with its key.
        /// </summary>
        public static void ReadColumnDefinitions(string columnDefinitions, JsonArrayList labels, JsonArrayList attrs)
        {
            foreach (System.Text.RegularExpressions.Match column in System.Text.RegularExpressions.Regex.Matches(columnDefinitions, @"\{[^}]*\}"))
            {
                System.Text.RegularExpressions.Match key = System.Text.RegularExpressions.Regex.Match(column.Value, @"key\s*:\s*['""]([^'""]*)['""]");
                System.Text.RegularExpressions.Match label = System.Text.RegularExpressions.Regex.Match(column.Value, @"label\s*:\s*['""]([^'""]*)['""]");
                if (!key.Success) continue;
                attrs.Add(key.Groups[1].Value);
                labels.Add(label.Success ? label.Groups[1].Value : key.Groups[1].Value);
            }
        }

        /// <summary>
        /// The values in the order of their ordinals, which stand at the same positions.
        /// </summary>
        public static JsonArrayList SortByOrdinals(JsonArrayList values, JsonArrayList ordinals)
        {
            object[] keys = ordinals.ToArray();
            object[] items = values.ToArray();
            Array.Sort(keys, items);
            return new JsonArrayList(items);
        }

        /// <summary>
        /// One line per row of rows, its values joined by separator, each in double quotes when
        /// quote is set.
        /// </summary>
        public static string JoinRows(JsonArrayList rows, string separator, bool quote)
        {
            StringBuilder text = new StringBuilder();
            foreach (System.Collections.ICollection row in rows)
            {
                if (text.Length > 0) text.Append("\n");
                bool first = true;
                foreach (object value in row)
                {
                    if (!first) text.Append(separator);
                    text.Append(quote ? "\"" + value + "\"" : Convert.ToString(value));
                    first = false;
                }
            }
            return text.ToString();
        }
    }
}
