using System;
using System.Xml;

namespace SqliteOpsx
{
    /// <summary>
    /// Small conversions of input values and names.
    /// </summary>
    internal static class InputHelper
    {
        /// <summary>
        /// An input value with surrounding white space removed; null stays null.
        /// </summary>
        public static string GetFileName(string value)
        {
            return value == null ? null : value.Trim();
        }

        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The details of an error: its type, message and stack.
        /// </summary>
        public static string ErrorDetails(Exception ex)
        {
            return ex.ToString();
        }

        public static string FormatLong(long value)
        {
            return value.ToString();
        }

        public static double ParseDouble(string text, double value, IFormatProvider provider)
        {
            return double.Parse(text, provider);
        }

        /// <summary>
        /// A column name made fit to name an output attribute.
        /// </summary>
        public static string ToOutputName(string name)
        {
            return XmlConvert.EncodeLocalName(name);
        }
    }
}
