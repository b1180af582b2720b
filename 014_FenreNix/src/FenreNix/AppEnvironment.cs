/*
 * Provides shared character, string and byte-array constants for CR, LF, space, tab and colon,
 * plus a few values computed once when the type is initialized. The static constructor builds the
 * string and byte forms from the same code points as the char and byte constants. It then derives
 * DataPath, its encoded bytes and a runtime version tag.
 */
namespace FenreNix {
    using System;
    
    internal class AppEnvironment {
        public const char CarriageReturn = '\r';
        public const char LineFeed = '\n';
        public const char Space = ' ';
        public const char Tab = '\t';
        public const char Colon = ':';
        public const byte CarriageReturnByte = ((byte)(13));
        public const byte LineFeedByte = ((byte)(10));
        public const byte SpaceByte = ((byte)(32));
        public const byte TabByte = ((byte)(9));
        public const byte ColonByte = ((byte)(58));
        public static string EmptyString;
        public static string CarriageReturnString;
        public static byte[] EmptyBytes;
        public static string LineFeedString;
        public static string ColonString;
        public static string NewLine;
        public static byte[] CarriageReturnBytes;
        public static byte[] LineFeedBytes;
        public static byte[] SpaceBytes;
        public static byte[] TabBytes;
        public static byte[] CrLfBytes;
        public static byte[] DoubleCrLfBytes;
        public static string BackslashString;
        public static byte[] DataPathBytes;
        public static char[] EmptyChars;
        public static string DataPath;
        public static string DotNetVersionTag;
        static AppEnvironment() {
            AppEnvironment.EmptyString = "";
            // Concatenating with the empty string turns the single char into a one-character
            // string; the same pattern builds LineFeedString and ColonString.
            AppEnvironment.CarriageReturnString = string.Concat(EmptyString, '\r');
            AppEnvironment.EmptyBytes = new byte[0];
            AppEnvironment.LineFeedString = string.Concat(EmptyString, '\n');
            AppEnvironment.ColonString = string.Concat(EmptyString, ':');
            // NewLine is always CR followed by LF, whatever Environment.NewLine is on the host.
            AppEnvironment.NewLine = string.Concat(AppEnvironment.CarriageReturnString, AppEnvironment.LineFeedString);
            byte[] _b0 = new byte[] {
                            ((byte)(13))};
            AppEnvironment.CarriageReturnBytes = _b0;
            byte[] _b1 = new byte[] {
                            ((byte)(10))};
            AppEnvironment.LineFeedBytes = _b1;
            byte[] _b2 = new byte[] {
                            ((byte)(32))};
            AppEnvironment.SpaceBytes = _b2;
            byte[] _b3 = new byte[] {
                            ((byte)(9))};
            AppEnvironment.TabBytes = _b3;
            // CrLfBytes and DoubleCrLfBytes hold one and two CR LF pairs as single bytes, matching
            // NewLine.
            byte[] _b4 = new byte[] {
                            ((byte)(13)),
                            ((byte)(10))};
            AppEnvironment.CrLfBytes = _b4;
            byte[] _b5 = new byte[] {
                            ((byte)(13)),
                            ((byte)(10)),
                            ((byte)(13)),
                            ((byte)(10))};
            AppEnvironment.DoubleCrLfBytes = _b5;
            AppEnvironment.EmptyChars = new char[0];
            AppEnvironment.BackslashString = "\\";
            // DataPath must be set before DataPathBytes, which is encoded from it on the next
            // line; swapping them would encode the field's default null.
            AppEnvironment.DataPath = LoadStoredValue();
            AppEnvironment.DataPathBytes = TextConverter.EncodeDefault(AppEnvironment.DataPath);
            AppEnvironment.DotNetVersionTag = GetDotNetVersionTag();
            // Any exception from this configuration lookup is discarded, so it cannot become a
            // type initialization failure that would make every member of the class unusable.
            try {
                System.Configuration.ConfigurationSettings.GetConfig("");
            }
            catch (Exception) {
            }
        }
        public static string LoadStoredValue() {
            // The "as" cast yields null when the returned object is not a string, rather than
            // throwing.
            return FileHandle.GetLineSeparator(429, 506) as string;
        }
        public static string GetDotNetVersionTag() {
            // Produces "DN" followed by Version.ToString(), in major.minor.build.revision form.
            return string.Concat("DN", Environment.Version);
        }
        public static string GetFrameworkName() {
            // Returns a fixed label; unlike GetDotNetVersionTag it does not inspect the running
            // runtime.
            return ".NET 2.0";
        }
        public static int GetOsMajorVersion() {
            // Reads only the major component of the operating system version reported by
            // Environment.OSVersion.
            return Environment.OSVersion.Version.Major;
        }
        public AppEnvironment() {
            
        }
    }
}
