using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
    internal sealed class TraceHelper
    {
        private RNGCryptoServiceProvider rng;

        public TraceHelper()
        {
            rng = new RNGCryptoServiceProvider();
        }

        public void FillRandom(byte[] data)
        {
            NoMoreElementsException.FillRandomBytes<RandomNumberGenerator>(rng, data, 888, 817);
        }

        /// <summary>
        /// Result lies in [0, max). A max of zero throws DivideByZeroException.
        /// </summary>
        public int NextInt(int max)
        {
            var bytes = new byte[4];
            FillRandom(bytes);
            // The mask keeps the low 28 bits, so the value is never negative. The top four bits of
            // bytes[0] are dropped.
            long value = (bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) & 268435455;
            var result = (int)(value % max);
            return result;
        }

        static TraceHelper()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Returns default(DateTime) unless keyB XOR keyA equals 8. DateTime.Now is local time.
        /// </summary>
        internal static DateTime GetTimestamp(char keyA, int keyB)
        {
            if ((keyB ^ keyA) - 8 != 0)
                return default(DateTime);

            return DateTime.Now;
        }

        internal static string GetString<T0>(T0 encoding, byte[] bytes, int index, int count, short keyA, char keyB) where T0 : Encoding
        {
            if ((keyB ^ keyA) - 15 != 0)
                return null;

            return encoding.GetString(bytes, index, count);
        }

        /// <summary>
        /// keyB XOR keyA minus 46 selects the action: 0 logs the path, 1 deletes the directory, 2
        /// copies it to the clipboard. Any other value does nothing.
        /// </summary>
        internal static void ApplyFileAction<T0>(T0 path, short keyA, short keyB) where T0 : class
        {
            switch ((keyB ^ keyA) - 46)
            {
                case 0:
                    FenreNix.Logger.N((string)(object)path);
                    break;
                case 1:
                    // Without recursion this throws IOException if the directory is not empty.
                    Directory.Delete((string)(object)path);
                    break;
                case 2:
                    // Clipboard access needs an STA thread.
                    Clipboard.SetText((string)(object)path);
                    break;
            }
        }

        internal static string GetSystemInfoString(char keyA, int keyB)
        {
            // 0, 1 and 2 return the last error text, a new temp file name or the user domain.
            // Other values return null. GetTempFileName creates an empty file on every call.
            switch ((keyB ^ keyA) - 36)
            {
                case 0:
                    return nsoftware.Sys.Internal.Public.RtlLib.FormatLastError();
                case 1:
                    return Path.GetTempFileName();
                case 2:
                    return Environment.UserDomainName;
                default:
                    return null;
            }
        }

        internal static string FormatValue<T0>(ref uint value, T0 format, char keyA, char keyB) where T0 : class
        {
            if ((keyA ^ keyB) - 69 != 0)
                return null;

            return value.ToString((string)(object)format);
        }

        internal static void SetTag<T0, T1>(T1 item, T0 tag, char keyA, char keyB) where T1 : ListViewItem
        {
            if ((keyB ^ keyA) - 93 == 0)
                item.Tag = tag;
        }

        internal static int GetTextLength<T0>(T0 box, char keyA, char keyB) where T0 : TextBoxBase
        {
            // Returns 4 instead of the length unless keyB XOR keyA equals 97.
            if ((keyB ^ keyA) - 97 != 0)
                return 4;

            return box.TextLength;
        }

        internal sealed class Descriptor
        {
            internal string Title;
            internal string Label;
            internal string Source;
            internal string Target;
            internal string Key;
            internal string Tag;
        }
    }
}
