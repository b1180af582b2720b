/*
 * Shared text and byte constants for line endings, separators and a runtime tag, each set once by
 * the static initializers in textual order.
 */
using System;

namespace App.Data.Sql {
    internal class TextConstants {
        public static byte[] EmptyBytes = new byte[0]{};
        public static char[] EmptyChars = new Char[0]{};
        public static string EmptyString = "";
        public static string CarriageReturn = Convert.ToString('\r');
        public static string LineFeed = Convert.ToString('\n');
        public static string Colon = Convert.ToString(':');
        public static string CrLf = CarriageReturn + LineFeed;
        public static byte[] CrByte = {13};
        public static byte[] LfByte = {10};
        public static byte[] SpaceByte = {32};
        public static byte[] TabByte = {9};
        public static byte[] CrLfBytes = {13, 10};
        public static byte[] DoubleCrLfBytes = {13, 10, 13, 10};
        public static string Backslash = "\\";
        /// <summary>
        /// Resolves to TextConstants.GetNewLine, the string version, so this holds
        /// Environment.NewLine; NewLineBytes then encodes it with Encoding.Default.
        /// </summary>
        public static string NewLine = GetNewLine();
        public static byte[] NewLineBytes = EncodingHelper.GetDefaultBytes(NewLine);
        public static string VersionTag = GetVersionTag();
        public static string GetNewLine() {
            string newLine = System.Environment.NewLine;
            return newLine;
        }
        public static string GetVersionTag() {
            // On a runtime with major version 4 this gives DN4.
            string tag = "DN" + System.Environment.Version.Major;
            return tag;
        }
        /// <summary>
        /// Runs after the field initializers and swallows any exception from the
        /// ConfigurationSettings.GetConfig call, so a configuration error does not fail type
        /// initialization.
        /// </summary>
        static TextConstants() { try { System.Configuration.ConfigurationSettings.GetConfig(""); } catch (Exception) { } }
    }
}
