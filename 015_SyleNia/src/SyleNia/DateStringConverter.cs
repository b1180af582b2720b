/*
 * Converts between DateTime values and strings laid out by a fixed-width pattern of letters.
 * ParseDate reads the text and the pattern side by side, and each pattern letter chooses which
 * date part the digit at the same index feeds. FormatDate reuses the same pattern with standard
 * .NET custom formatting. A constructor or SetSource must set the pattern first; the three static
 * methods only forward their arguments to certificate and ListView calls.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Windows.Forms;
namespace SyleNia
{
    internal sealed class DateStringConverter
    {
        /// <summary>
        /// Its length fixes the exact text length that ParseDate accepts.
        /// </summary>
        private string pattern;
        static DateStringConverter()
        {
            AsnResolverElement.RegisterResolver();
        }
        internal DateStringConverter() : this("")
        {
        }
        internal DateStringConverter(string source)
        {
            pattern = source;
        }
        /// <summary>
        /// Each digit is folded into its part as part*10+digit; e.g. pattern HHmm with text 0930
        /// gives hour 0 then 9, and minute 3 then 30. Letters other than y, M, d, H, m, s and S
        /// skip their character, so separators in the text need not be digits.
        /// </summary>
        public DateTime ParseDate(string text)
        {
            if (!(text.Length == pattern.Length))
            {
                // A length mismatch is rejected before any digit is read.
                throw new Exception();
            }
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int minute = 0;
            int second = 0;
            int millisecond = 0;
            int i = 0;
            while (i < pattern.Length)
            {
                char symbol = pattern[i];
                if (symbol != 'H')
                {
                    switch (symbol)
                    {
                    case 'M':
                        // int.Parse on the single character throws for a non-digit.
                        month = month * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    case 'S':
                        millisecond = millisecond * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    case 'd':
                        day = day * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    case 'm':
                        minute = minute * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    case 's':
                        second = second * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    case 'y':
                        year = year * 10 + int.Parse(string.Concat("", text[i]));
                        break;
                    }
                }
                else
                {
                    hour = hour * 10 + int.Parse(string.Concat("", text[i]));
                }
                i++;
            }
            // Parts the pattern lacks stay 0, so a pattern without y, M or d gives year, month or
            // day 0, which the DateTime constructor rejects.
            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }
        public void SetSource(string source)
        {
            pattern = source;
        }
        public string FormatDate(DateTime date)
        {
            // ParseDate uses S for fractional seconds where .NET custom formats use f, so S is
            // swapped before the pattern goes into the format item.
            return string.Format("{0:" + pattern.Replace('S', 'f') + "}", date);
        }
        internal static void SignCertificate(IntPtr provider, int keySpec, byte[] algorithmId, CERT_REQUEST_INFO requestInfo, byte[] encoded, ref int encodedLength, short check1, int check2)
        {
            CertMgrLib.CryptSignAndEncodeCertificate(provider, keySpec, algorithmId, requestInfo, encoded, ref encodedLength);
        }
        internal static void AddCertificateToStore(IntPtr store, byte[] encoded, int encodedLength, ref IntPtr context, int check1, int check2)
        {
            CertLib.AddEncodedCertToStore(store, encoded, encodedLength, ref context);
        }
        internal static void ConfigureListView<T0>(T0 listView, bool allowColumnReorder, short check1, int check2) where T0 : ListView
        {
            listView.AllowColumnReorder = allowColumnReorder;
        }
    }
}
