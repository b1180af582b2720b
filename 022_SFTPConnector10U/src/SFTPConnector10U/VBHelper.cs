/*
 * Turns date strings in mail-header and ISO-style layouts into DateTime values, and loads
 * certificate-style entries from a byte buffer. DateParser.ParseWithOffsets is the entry point for
 * dates: it tries a helper parse first, then the same parse with any parenthesised comment
 * handled, and then a zoned parse. The zoned parse first rewrites named or single-letter zone
 * suffixes as numeric offsets so they match a cached list of exact formats. CertificateReader.Load
 * configures a connection object, writes the buffer to it, and flushes. It then copies each
 * indexed result into a CertificateEntry held by a CertificateStore2.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
    /// <summary>
    /// Stateless apart from the lazily built format cache, so callers use only the static members.
    /// </summary>
    public class DateParser
    {
        /// <summary>
        /// An empty array means the cache is not built yet; GetFormats fills it on first use and
        /// returns the same array afterwards.
        /// </summary>
        private static string[] formats = new string[0];

        /// <summary>
        /// Builds the exact-format list once and then returns the cached array, so later calls do
        /// no allocation.
        /// </summary>
        [SpecialName]
        private static string[] GetFormats()
        {
            // A non-empty cache is returned as is, and the list below is never rebuilt.
            if (formats.Length > 0)
            {
                return formats;
            }
            List<string> list = new List<string>();
            // Mail-style patterns vary the year (four or two digits), the day (one or two digits),
            // fraction digits (seven down to none) and offset width, so a value such as "…
            // 12:30:00 +00:00" or one with an hour-only offset can match. The ISO entries cover
            // round-trip text with a fraction and a K zone, and plain text with neither.
            string[] collection = new string[] {
            "ddd',' dd MMM yyyy HH':'mm':'ss'.'fffffff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'ffffff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'fffff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'ffff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'fff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'ff zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss'.'f zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss zzzz", "ddd',' dd MMM yyyy HH':'mm':'ss zzz", "ddd',' dd MMM yyyy HH':'mm':'ss zz",
            "ddd',' dd MMM yy HH':'mm':'ss'.'fffffff zzzz", "ddd',' dd MMM yy HH':'mm':'ss'.'ffffff zzzz", "ddd',' dd MMM yy HH':'mm':'ss'.'fffff zzzz", "ddd',' dd MMM yy HH':'mm':'ss'.'fff zzzz", "ddd',' dd MMM yy HH':'mm':'ss'.'ff zzzz", "ddd',' dd MMM yy HH':'mm':'ss'.'f zzzz", "ddd',' dd MMM yy HH':'mm':'ss zzzz", "ddd',' dd MMM yy HH':'mm':'ss zzz", "ddd',' dd MMM yy HH':'mm':'ss zz",
            "ddd',' d MMM yyyy HH':'mm':'ss'.'fffffff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'ffffff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'fffff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'ffff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'fff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'ff zzzz", "ddd',' d MMM yyyy HH':'mm':'ss'.'f zzzz", "ddd',' d MMM yyyy HH':'mm':'ss zzzz", "ddd',' d MMM yyyy HH':'mm':'ss zzz", "ddd',' d MMM yyyy HH':'mm':'ss zz",
            "ddd',' d MMM yy HH':'mm':'ss'.'fffffff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'ffffff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'fffff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'ffff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'fff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'ff zzzz", "ddd',' d MMM yy HH':'mm':'ss'.'f zzzz", "ddd',' d MMM yy HH':'mm':'ss zzzz", "ddd',' d MMM yy HH':'mm':'ss zzz", "ddd',' d MMM yy HH':'mm':'ss zz",
            "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK", "yyyy'-'MM'-'dd'T'HH':'mm':'ss", ReflectionHelpers.M<DateTimeFormatInfo>(CharDecoder.J('ŗ', 'Ŋ'), 211, 'ý'), FormatLookup.i<DateTimeFormatInfo>(CharDecoder.J('Ώ', 'Β'), 37, ':')
        };
            list.AddRange(collection);
            formats = list.ToArray();
            return formats;
        }

        /// <summary>
        /// Each fallback runs only after the first parse throws. Callers get a value, or the
        /// exception from that first attempt if every fallback fails too.
        /// </summary>
        public static DateTime ParseWithOffsets(string text, IFormatProvider provider)
        {
            DateTime result;
            try
            {
                // The first attempt uses the caller's provider. Its exception is kept for
                // rethrowing at the end.
                result = WebRequestHelpers.ParseDate<IFormatProvider, string>(text, provider, 144, 248);
            }
            catch (Exception exception)
            {
                bool parsed;
                // A comment-free retry reports success through the flag, because its DateTime is
                // default(DateTime) on failure.
                DateTime withoutComment = DateParser.TryParseWithoutComment(text, provider, out parsed);
                if (parsed)
                {
                    return withoutComment;
                }
                // "UTC" is replaced before "UT"; in the other order "UTC" would become "GMTC".
                // Both replacements are case-sensitive (Binary), so "utc" is left alone.
                text = Strings.Replace(Strings.Replace(text, "UTC", "GMT", 1, -1, CompareMethod.Binary), "UT", "GMT", 1, -1, CompareMethod.Binary);
                DateTime zoned;
                if (DateParser.TryParseZoned(text, out zoned))
                {
                    return zoned;
                }
                // Rethrows the original failure, so callers see why the primary parse failed and
                // not why the fallbacks did.
                throw exception;
            }

            return result;
        }

        /// <summary>
        /// Never throws: any parse failure becomes parsed = false with the default DateTime result.
        /// </summary>
        private static DateTime TryParseWithoutComment(string text, IFormatProvider provider, out bool parsed)
        {
            parsed = false;
            DateTime result = default(DateTime);
            // The comment is handled before parsing, so text such as "… +0000 (UTC)" can succeed.
            string trimmed = DateParser.StripComment(text);
            try
            {
                result = WebRequestHelpers.ParseDate<IFormatProvider, string>(trimmed, provider, 341, 317);
                parsed = true;
            }
            catch (Exception)
            {
                // Swallows the exception so ParseWithOffsets can go on to its zoned attempt.
                parsed = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the input unchanged when the first check on '(' fails. Otherwise it returns the
        /// helper-shortened text, with one more final character removed when the check against a
        /// single space passes.
        /// </summary>
        private static string StripComment(string text)
        {
            string result = text;
            if (CharFinder.j<string>(text, '(', 417, 504) > -1)
            {
                result = CertificateStore3.RemoveFrom<string>(text, CharFinder.j<string>(text, '(', 126, 39), 362, 330);
                // Substring drops exactly one character from the end, which keeps, for example, "…
                // +0000 (UTC)" from leaving "… +0000 " with a trailing space.
                if (TcpConnection.EvaluateState<string, string>(result, " ", 624, 583))
                    result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// The first matching suffix wins and is swapped for a fixed numeric offset. The branch
        /// keeps the space before the suffix, which the "ss zzz" formats need. Named zones map as
        /// UT, GMT and Z to +00:00, EST and CDT to -05:00, and PDT and MST to -07:00; the single
        /// letters map as A to -01:00, M to -12:00, N to +01:00 and Y to +12:00.
        /// </summary>
        private static string ReplaceZoneAbbreviation(string text)
        {
            string result;
            // Trace for the Z branch: "…12:30:00 Z" gives LastIndexOf(" Z") + 1 at the space, so
            // the kept part is "…12:30:00 " and the result is "…12:30:00 +00:00".
            if (HeaderCollection.EndsWithOrdinal<string, string>(text, " UT", StringComparison.OrdinalIgnoreCase, 3, 121))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " UT", 677, 'ʃ') + 1, 560, 'ɇ'), "+00:00", 859, '̩');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " GMT", StringComparison.OrdinalIgnoreCase, 605, 551))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " GMT", 447, 'ƙ') + 1, 415, 'Ǩ'), "+00:00", 598, 'Ȥ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " EST", StringComparison.OrdinalIgnoreCase, 458, 432))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " EST", 7, '!') + 1, 702, 'ˉ'), "-05:00", 167, 'Õ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " EDT", StringComparison.OrdinalIgnoreCase, 462, 436))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " EDT", 697, 'ʟ') + 1, 75, '<'), "-04:00", 278, 'Ť');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " CST", StringComparison.OrdinalIgnoreCase, 550, 604))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " CST", 863, '\u0379') + 1, 360, 'ğ'), "-06:00", 948, 'φ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " CDT", StringComparison.OrdinalIgnoreCase, 1018, 896))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " CDT", 556, 'Ȋ') + 1, 248, '\u008F'), "-05:00", 614, 'Ȕ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " MST", StringComparison.OrdinalIgnoreCase, 109, 23))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " MST", 374, 'Ő') + 1, 996, 'Γ'), "-07:00", 721, 'ʣ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " MDT", StringComparison.OrdinalIgnoreCase, 678, 732))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " MDT", 222, 'ø') + 1, 31, 'h'), "-06:00", 901, 'Ϸ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " PST", StringComparison.OrdinalIgnoreCase, 139, 241))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " PST", 796, '̺') + 1, 360, 'ğ'), "-08:00", 559, 'ɝ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " PDT", StringComparison.OrdinalIgnoreCase, 968, 946))
                result = StringJoiner.JoinStrings<string, string>(ContentInfosSerializer.ExtractSubstring<string>(text, 0, ItemCollector.LastIndexOfText<string, string>(text, " PDT", 208, 'ö') + 1, 690, '˅'), "-07:00", 730, 'ʨ');
            else if (HeaderCollection.EndsWithOrdinal<string, string>(text, " Z", StringComparison.OrdinalIgnoreCase, 191, 197))
                result = text.Substring(0, text.LastIndexOf(" Z") + 1) + "+00:00";
            else if (text.EndsWith(" A", StringComparison.OrdinalIgnoreCase))
                result = text.Substring(0, text.LastIndexOf(" A") + 1) + "-01:00";
            else if (text.EndsWith(" M", StringComparison.OrdinalIgnoreCase))
                result = text.Substring(0, text.LastIndexOf(" M") + 1) + "-12:00";
            else if (text.EndsWith(" N", StringComparison.OrdinalIgnoreCase))
                result = text.Substring(0, text.LastIndexOf(" N") + 1) + "+01:00";
            else if (text.EndsWith(" Y", StringComparison.OrdinalIgnoreCase))
                result = text.Substring(0, text.LastIndexOf(" Y") + 1) + "+12:00";
            else
                result = text;
            // Text with no known suffix passes through unchanged, so an existing numeric offset is
            // left untouched.
            return result;
        }

        /// <summary>
        /// Returns false with value = DateTime.MinValue when the input fails the emptiness check or
        /// both parse attempts fail. On success the result is always labelled Utc.
        /// </summary>
        private static bool TryParseZoned(string text, out DateTime value)
        {
            bool result = false;
            value = DateTime.MinValue;
            DateTime parsed = default(DateTime);
            // Nothing is parsed when the helper reports the text as empty or missing, so the
            // method returns false.
            if (!VerifyCert.IsEmptyOrMissing<string>(text, 651, 'ʣ'))
            {
                // The rewritten text is kept for the second attempt. The first attempt rewrites
                // the same input again and gets the same string.
                string adjusted = DateParser.ReplaceZoneAbbreviation(text);
                // Exact matching against the cached formats with AdjustToUniversal shifts any
                // offset in the text into UTC.
                if (As2profileGetSelf.TryParseDate<IFormatProvider, string>(DateParser.ReplaceZoneAbbreviation(text), DateParser.GetFormats(), CharDecoder.J('ƽ', 'Ơ'), DateTimeStyles.AdjustToUniversal, ref parsed, 1000, 957))
                {
                    // The kind is set to Utc after adjustment, so callers can compare the value
                    // with other UTC values.
                    value = DeletePartnerOperation.ConvertTimeKind(parsed, DateTimeKind.Utc, '\u02cd', 670);
                    result = true;
                }
                else
                {
                    if (!result && ValidityRange.TryParseDate<string>(adjusted, ref parsed, '\u035f', 863))
                    {
                        // SpecifyKind only relabels the kind and does not shift the clock. The
                        // looser parse's wall time is therefore taken as UTC.
                        value = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
                        result = true;
                    }
                }
            }
            return result;
        }

        public DateParser()
        {
        }
    }
    /// <summary>
    /// Builds a certificate store from raw bytes by running them through a connection object and
    /// reading the indexed results back.
    /// </summary>
    public class CertificateReader
    {
        /// <summary>
        /// The directory and charSet settings are applied before the data is written. The write and
        /// flush must come before any count or indexed getter is read.
        /// </summary>
        public static CertificateStore2 Load(byte[] data, string directory, string charSet)
        {
			CertificateStore2 store = new CertificateStore2();
			// Each call gets its own connection, so no state is shared between loads.
			var connection = new SftpConnection();
			// This setting is sent first, before the optional directory and character-set
			// settings.
			connection.ListDirectory("GUIAvailable=false");
			// The directory is applied only when StringHelper.Z returns false for it.
			if (!StringHelper.Z(directory))
			{
				connection.ChangeDirectory(directory);
			}
			// The character set is passed as a "CharSet=" setting, and only when StringHelper.Z
			// returns false for it.
			if (!StringHelper.Z(charSet))
			{
				connection.ListDirectory("CharSet=" + charSet);
			}
			connection.Write(data);
			connection.Flush();
			// The array is sized from the count after the flush, so it holds one slot per result
			// the connection reports.
			CertificateEntry[] array = new CertificateEntry[connection.GetCount()];
			for (int index = 0; index < connection.GetCount(); index++)
			{
				CertificateEntry entry = new CertificateEntry();
				array[index] = entry;
				// Each entry copies ten per-index values, pairing each getter with one setter
				// (description to alias, flags to ordinal, and so on).
				entry.SetAlias(connection.GetDescription(index));
				entry.SetOrdinal(connection.GetFlags(index));
				entry.SetThumbprint(connection.GetOwner(index));
				entry.SetFriendlyName(connection.GetPath(index));
				entry.SetKeyLength(connection.GetSize(index));
				entry.SetSubject(connection.GetAccessed(index));
				entry.SetIssuer(connection.GetPermissions(index));
				entry.SetLocation(connection.GetName(index));
				entry.SetPath(connection.GetModified(index));
				entry.SetKeyData(connection.GetContent(index));
			}
			store.SetEntries(array);
			// The store's name is taken from the connection's version string.
			store.SetName(connection.GetVersion());
            return store;
		}
	}
    /// <summary>
    /// Holds the loaded entries and a name. It exposes the array itself, not a copy.
    /// </summary>
    public class CertificateStore2
    {
        private  CertificateEntry[] entries;
        private  string name;

        /// <summary>
        /// Returns the stored reference, so changes made by a caller to the array are seen by the
        /// store.
        /// </summary>
        public CertificateEntry[] GetEntries()
        {
            return entries;
        }

        public void SetEntries(CertificateEntry[] value)
        {
            entries = value;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public CertificateStore2()
        {
        }
    }
    public partial class CertificateEntry
    {
        private string location;
        private int ordinal;
        private string friendlyName;
        /// <summary>
        /// Most setters write into this record; location, ordinal and friendlyName are held
        /// directly on the entry instead.
        /// </summary>
        private RecordHolder.EntryRecord record;

        public void SetAlias(string value)
        {
            record.t = value;
        }
        public string GetSubject()
        {
            return record.j;
        }

        public void SetSubject(string value)
        {
            record.j = value;
        }

        public string GetIssuer()
        {
            return record.L;
        }

        public void SetIssuer(string value)
        {
            record.L = value;
        }
        public void SetLocation(string value)
        {
            location = value;
        }

        public void SetThumbprint(string value)
        {
            record.i = value;
        }

        public void SetKeyLength(int value)
        {
            record.E = value;
        }
        /// <summary>
        /// The cast holds for values stored through SetKeyData, which takes only byte[].
        /// </summary>
        public byte[] GetKeyData()
        {
            return (byte[])record.B;
        }

        public void SetKeyData(byte[] value)
        {
            record.B = value;
        }

        public void SetOrdinal(int value)
        {
            ordinal = value;
        }

        public void SetFriendlyName(string value)
        {
            friendlyName = value;
        }

        public void SetPath(string value)
        {
            record.q = value;
        }

        public CertificateEntry()
        {
        }
    }
}
