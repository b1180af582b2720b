using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal class MailConstants
    {
        public static byte[] EmptyBytes;
        public static char[] EmptyChars;
        public static string CrSeparator;
        public static string LfSeparator;
        public static string ColonSeparator;
        public static string LineBreaks;
        public static byte[] CarriageReturn;
        public static byte[] LineFeed;
        public static byte[] Space;
        public static byte[] Tab;
        public static byte[] CrLf;
        public static byte[] DoubleCrLf;
        public static string Token;
        public static byte[] TokenKey;
        public static string DnPrefix;

        internal int retryCount;
        internal bool isClosed;
        internal ICryptoTransform transform;
        internal byte[] buffer;
        internal bool isAuthenticated;
        internal object state;
        internal Certificate handler;

        public static string LoadToken()
        {
            return SmtpException.CreateTempToken('\u0084', 182);
        }

        public static string BuildDnPrefix()
        {
            return "DN" + Environment.Version.Major;
        }

        public static int GetOsMajorVersion()
        {
            return Environment.OSVersion.Version.Major;
        }

        static MailConstants()
        {
            // Shared empty arrays avoid allocating new ones for every empty result.
            EmptyBytes = new byte[0];
            EmptyChars = new char[0];
            CrSeparator = "\r";
            LfSeparator = "\n";
            ColonSeparator = ":";
            // Line endings in the mail protocol are CR followed by LF. This is built from the two
            // separators above.
            LineBreaks = CrSeparator + LfSeparator;
            CarriageReturn = new byte[] { 13 };
            LineFeed = new byte[] { 10 };
            Space = new byte[] { 32 };
            Tab = new byte[] { 9 };
            CrLf = new byte[] { 13, 10 };
            // A blank line, CRLF CRLF, separates the headers from the body.
            DoubleCrLf = new byte[] { 13, 10, 13, 10 };
            // Token must be assigned before TokenKey, which is derived from it. The static field
            // order here matters.
            Token = LoadToken();
            TokenKey = CertificateCodec.EncodeDefault(Token);
            // For example, a runtime major version of 4 gives "DN4".
            DnPrefix = BuildDnPrefix();
            // Exceptions are swallowed so that a configuration problem can never make the type
            // initializer fail.
            try
            {
                System.Configuration.ConfigurationSettings.GetConfig("");
            }
            catch (Exception)
            {
            }
        }

        public MailConstants()
        {
        }
    }
}
