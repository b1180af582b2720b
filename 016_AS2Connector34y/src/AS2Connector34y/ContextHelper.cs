using System;
using System.Web;
using System.Security.Cryptography;
using System.Collections.Specialized;
using MelmeTro;
namespace AS2Connector34y {
    sealed class ContextHelper {
        public static MelmeTro.RSBException CreateException(string a, string d) {
            return new MelmeTro.RSBException(a, d);
        }
        /// <summary>
        /// Each header becomes one "name:value" line ended by CRLF, in the order the key array
        /// gives, so a request with no headers yields an empty string.
        /// </summary>
        public static string BuildHeaderText(HttpRequest a) {
            TextBuilder d = new TextBuilder();
            string[] keys = (string[])ArrayCaster.A<NameValueCollection>(ClientException.C<HttpRequest>(a, 'Ż', 'ď'), 'œ', 345);
            if (keys != null) {
                for (int e = 0; e < keys.Length; e++) {
                    d.AppendString(MessageDecryptor.n<string, string, string, string>(keys[e], ":", As2SettingsBuilder.GetCollectionValue<string, NameValueCollection>(ClientException.C<HttpRequest>(a, '\u001E', 'j'), keys[e], 932, 'Δ'), "\r\n", 6, 'k'));
                }
            }
            return d.ToString();
        }
        /// <summary>
        /// Writes an empty marker file named after the message plus ".filename" into directory d;
        /// nothing is written when the context is null or the checks on d and e fail.
        /// </summary>
        public static void SaveFilename(RSBContext a, string d, string e) {
            try {
                if (a != null && !FileHelper.RY(e) && FileHelper.V(d) && FileHelper.i(d)) {
                    As2Helper.WriteAsciiFile(a, FileHelper.L(d, JoinStrings<string, string>(FileHelper.n(a, e), ".filename", 'ǅ', 'ƌ')), "", false);
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Same rules as SaveFilename, but the empty marker file ends in ".attachment".
        /// </summary>
        public static void SaveAttachment(MelmeTro.RSBContext a, string d, string e) {
            try {
                if (a != null && !FileHelper.RY(e) && FileHelper.V(d) && FileHelper.i(d)) {
                    As2Helper.WriteAsciiFile(a, FileHelper.L(d, JoinStrings<string, string>(FileHelper.n(a, e), ".attachment", 'ȏ', 'Ɇ')), "", false);
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// The two trailing chars are ignored; both values are cast to string and concatenated, so
        /// a non-string argument throws InvalidCastException.
        /// </summary>
        internal static string JoinStrings<T0, T1>(T0 a, T1 d, char e, char h) where T0 : class where T1 : class {
            return string.Concat((string)(object)a, (string)(object)d);
        }
        internal static DSAParameters ExportDsaParameters<T0>(T0 a, bool d, short e, int h) where T0 : DSA {
            return a.ExportParameters(d);
        }
    }
}
