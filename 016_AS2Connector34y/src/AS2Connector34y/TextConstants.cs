/*
 * Holds shared text constants: empty arrays and an empty string, CR, LF, colon and CRLF as strings
 * and as byte arrays, plus tags produced by helper calls. The static constructor fills them in
 * order, so NewLine is built after CarriageReturn and LineFeed, and SystemTagBytes is built after
 * SystemTag.
 */
using System;
using System.Configuration;

namespace AS2Connector34y
{
    internal class TextConstants
    {
        public static byte[] emptyBytes = new byte[0];
        public static char[] emptyChars = new char[0];
        public static string emptyString;
        public static string CarriageReturn;
        public static string LineFeed;
        public static string Colon;
        public static string NewLine;
        public static byte[] CarriageReturnByte;
        public static byte[] LineFeedByte;
        public static byte[] SpaceByte;
        public static byte[] TabByte;
        public static byte[] CrLfBytes;
        public static byte[] DoubleCrLfBytes;
        public static string Backslash;
        public static string SystemTag;
        public static byte[] SystemTagBytes;
        public static string DotNetTag;
        public static string GetSystemTag()
        {
            string systemTag = MelmeTro.As2connectorOps.As2SendFile.ResolveTempFile('Ɵ', 'ƈ') as string;
            return systemTag;
        }
        public static string GetDotNetTag()
        {
            string tag = "DN" + Sha224Hash.j<Version>(NumberHelper.h(593, 567), 1003, 980);
            return tag;
        }
        static TextConstants()
        {
            emptyString = "";
            CarriageReturn = "" + '\r';
            LineFeed = "" + '\n';
            Colon = "" + ':';
            NewLine = CarriageReturn + LineFeed;
            // ASCII codes: 13 is CR, 10 is LF, 32 is space and 9 is tab.
            CarriageReturnByte = new byte[] { 13 };
            LineFeedByte = new byte[] { 10 };
            SpaceByte = new byte[] { 32 };
            TabByte = new byte[] { 9 };
            CrLfBytes = new byte[] { 13, 10 };
            DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
            Backslash = "\\";
            SystemTag = GetSystemTag();
            SystemTagBytes = StringUtil.GetBytesDefault(SystemTag);
            DotNetTag = GetDotNetTag();
            // Any exception from the configuration lookup is discarded, so it cannot make the type
            // initializer fail.
            try
            {
                ConfigurationSettings.GetConfig("");
            }
            catch (Exception)
            {
            }
        }
    }
}
