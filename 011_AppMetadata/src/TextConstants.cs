/*
 * Supplies shared static text and byte constants for CR, LF, space, tab and line separators, plus
 * environment-derived values. These are the runtime's newline, its bytes from NameMatcher.ue, and
 * a version token.
 */
using System;
using System.Configuration;

namespace App.Metadata
{
    /// <summary>
    /// Interne globale Konstanten und Systeminformationen.
    /// </summary>
    internal class TextConstants
    {
        public static byte[] emptyBuffer = new byte[0];
		public static char[] emptyCharBuffer = new char[0];
		public static String emptyText = "";
		public static String crText = "\r";
		public static String lfText = "\n";
		public static String colonText = ":";
		public static String newLineText = crText + lfText;
		public static byte[] crBytes = { (byte)13 };
        public static byte[] lfBytes = { (byte)10 };
        public static byte[] spaceBytes = { (byte)32 };
        public static byte[] tabBytes = { (byte)9 };		
        public static byte[] crLfSeparator = { (byte)13, (byte)10 };
        public static byte[] doubleCrLfSeparator = { (byte)13, (byte)10, (byte)13, (byte)10 };
        public static String backslashText = "\\";
        public static String environmentNewLine = GetNewLine();
        /// <summary>
        /// This depends on environmentNewLine, which is initialized just before it in textual
        /// order.
        /// </summary>
        public static byte[] newLineBytes = NameMatcher.ue(environmentNewLine);
        public static String versionToken = GetDotNetVersionToken();

        static TextConstants()
        {
            try
            {
                // Exceptions from this call are swallowed so the constants remain usable.
                System.Configuration.ConfigurationSettings.GetConfig( "");
            }
            catch( Exception ){}
        }

        public TextConstants()
        {
        }

        public static String GetNewLine()
        {
            return System.Environment.NewLine;
        }

        public static String GetDotNetVersionToken()
        {
            // The token is "DN" plus the runtime major version, so a version 4 runtime gives
            // "DN4".
            return "DN" + System.Environment.Version.Major;
        }

    } // *** Final of Class TextConstants ***
}
