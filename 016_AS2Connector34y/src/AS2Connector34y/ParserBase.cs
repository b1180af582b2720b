/*
 * Holds constants for the parser types derived from it, built once in the static constructor:
 * empty arrays, strings built through JoinStrings from the CR, LF and colon characters, their
 * combined line break, and byte arrays for CR, LF, space, tab, CRLF and the double CRLF that ends
 * a header block in HTTP and MIME. It also fixes a charset name with its encoded bytes and a DN
 * name string when the type loads. Instances add per-parse fields such as raw data, text slots and
 * ready and done flags.
 */
#pragma warning disable 1591

namespace AS2Connector34y
{
    using System;
    using System.IO.Compression;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Configuration;
    internal class ParserBase
    {
        static ParserBase()
        {
            EmptyBytes = new byte[0];
            EmptyChars = new char[0];
            CarriageReturn = RandomAccessFile.JoinStrings<object, object>("", '\r', 'ȝ', 569);
            LineFeed = RandomAccessFile.JoinStrings<object, object>("", '\n', '̏', 811);
            Colon = RandomAccessFile.JoinStrings<object, object>("", ':', 'ϧ', 963);
            // LineBreak is built from the two strings above, so they must be set first.
            LineBreak = ContextHelper.JoinStrings<string, string>(CarriageReturn, LineFeed, '×', '\u009E');
            CrBytes = new byte[] { 13 };
            LfBytes = new byte[] { 10 };
            SpaceBytes = new byte[] { 32 };
            TabBytes = new byte[] { 9 };
            CrLfBytes = new byte[] { 13, 10 };
            DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
            CharsetName = GetCharsetName();
            // Must follow CharsetName, whose value it encodes.
            CharsetBytes = CertificateCodec.EncodeDefault(CharsetName);
            DnName = GetDnName();
            try
            {
                // Any exception from this configuration read is caught, so it cannot make the type
                // initializer fail and leave the class unusable.
                ConfigurationSettings.GetConfig("");
            }
            catch (Exception)
            {
            }
        }

        public ParserBase()
        {
        }

        public static byte[] EmptyBytes;
        public static char[] EmptyChars;
        internal int Counter;
        internal byte[] RawData;
        internal string SourceText;
        internal string TargetText;
        internal string ExtraText;
        internal bool IsReady;
        internal object Context;
        internal object StateObject;
        internal bool IsDone;
        public static string CarriageReturn;
        public static string LineFeed;
        public static string Colon;
        public static string CharsetName;
        public static byte[] CrBytes;
        public static byte[] LfBytes;
        public static byte[] SpaceBytes;
        public static byte[] TabBytes;
        public static byte[] CrLfBytes;
        public static string DnName;
        public static byte[] DoubleCrLfBytes;
        public static string LineBreak;
        public static byte[] CharsetBytes;

        public static string GetCharsetName()
        {
            return MelmeTro.As2connectorOps.As2SendFile.ResolveTempFile('ʇ', 'ʐ');
        }

        public static string GetDnName()
        {
            return string.Concat("DN", Sha224Hash.j<Version>(NumberHelper.h(1014, 912), 496, 463));
        }

        public static int GetOsMajorVersion()
        {
            // Returns the Major part of the OperatingSystem value that NodeFactory.U yields.
            return NodeFactory.U<OperatingSystem>(CipherBase.R(408, 'Ǆ'), 'º', 'Ä').Major;
        }
    }
}
