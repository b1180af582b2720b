/*
 * Provides shared static constants for text and byte handling, set up once by the static
 * constructor. They include empty arrays, line-break and separator strings, their single-byte
 * forms, a path string with its encoded bytes, and a version tag. EncodingHelper derives from this
 * class, so it reaches these values through inheritance.
 */
using System;

namespace Formattersu
{
    public class TextConstants {
        public static byte[] EmptyBytes;
        public static char[] EmptyChars;
        public static string EmptyString;
        public static string CarriageReturn;
        public static string LineFeed;
        public static string ColonText;
        public static string NewLine;
        public static byte[] CarriageReturnBytes;
        public static byte[] LineFeedBytes;
        public static byte[] SpaceBytes;
        public static byte[] TabBytes;
        public static byte[] CrLfBytes;
        public static byte[] DoubleCrLfBytes;
        public static string BackslashText;
        public static string CurrentPath;
        public static byte[] PathBytes;
        public static string VersionTag;

        public static string GetCurrentPath() {
            object x = MelmeTro.Formatters.getfullpath.GetNewLine(900, 1007);
            return x as string;
        }

        public static string GetVersionTag() {
            // The tag is "DN" followed by the helper's text for the runtime version.
            object x = string.Concat((object)"DN", (object)MelmeTro.Formatters.utcnow.V<Version>(MelmeTro.Formatters.arraysum.GetRuntimeVersion(339, '\u0104'), '\u0242', 558));
            return (string)x;
        }

        /// <summary>
        /// Fields are assigned in dependency order: NewLine needs CarriageReturn and LineFeed, and
        /// PathBytes needs CurrentPath.
        /// </summary>
        static TextConstants() {
            EmptyBytes = new byte[0];
            EmptyChars = new char[0];
            EmptyString = "";
            CarriageReturn = MelmeTro.Formatters.urldecode.t<object, object>("", (object)'\r', '\u0290', 743);
            LineFeed = MelmeTro.Formatters.urldecode.t<object, object>("", (object)'\n', '\u010C', 379);
            ColonText = MelmeTro.Formatters.urldecode.t<object, object>("", (object)':', '\u01D9', 430);
            NewLine = MelmeTro.Formatters.platform.ConcatStrings<string, string>(CarriageReturn, LineFeed, '\u000B', 90);
            // The raw bytes for CR (13), LF (10), space (32) and tab (9) are fixed values rather
            // than encoded text, so they do not depend on any Encoding.
            CarriageReturnBytes = new byte[] { 13 };
            LineFeedBytes = new byte[] { 10 };
            SpaceBytes = new byte[] { 32 };
            TabBytes = new byte[] { 9 };
            CrLfBytes = new byte[] { 13, 10 };
            DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
            BackslashText = "\\";
            CurrentPath = GetCurrentPath();
            PathBytes = EncodingHelper.EncodeText(CurrentPath);
            VersionTag = GetVersionTag();
            // Any exception from reading the configuration is swallowed, because an exception
            // escaping a static constructor would make every later use of the type throw
            // TypeInitializationException.
            try {
                System.Configuration.ConfigurationSettings.GetConfig("");
            } catch (Exception) {
            }
        }
    }
}
