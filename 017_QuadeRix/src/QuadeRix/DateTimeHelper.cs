using System;
using System.Globalization;

namespace QuadeRix
{
	/// <summary>
	/// A point in time (local, by default now) with the date formats and parsers the protocol
	/// code uses: OFTP timestamps (yyyyMMddHHmmssffff), certificate dates (dd-MMM-yyyy HH:mm:ss),
	/// ASN.1 times, RFC 822 mail dates and the %Timestamp% macro.
	/// </summary>
	internal class DateTimeHelper
	{
		private const string OftpTimestampFormat = "yyyyMMddHHmmssffff";
		private const string MacroTimestampFormat = "yyyy-MM-dd-HH-mm-ss-fff";
		private const string Rfc822Format = "ddd, dd MMM yyyy HH:mm:ss ";
		private static readonly string[] KnownFormats = new string[] {
			"yyyyMMddHHmmssffff", "yyyyMMddHHmmss", "MM/dd/yyyy HH:mm:ss", "dd-MMM-yyyy HH:mm:ss"
		};
		private static readonly string[] Asn1Formats = new string[] {
			"yyyyMMddHHmmssZ", "yyyyMMddHHmmZ", "yyyyMMddHHmmss.fffZ"
		};

		private DateTime value;

		public DateTimeHelper() : this(DateTime.Now)
		{
		}

		public DateTimeHelper(DateTime value)
		{
			this.value = value;
		}

		public static DateTimeHelper Create()
		{
			return new DateTimeHelper();
		}

		public DateTime GetDateTime()
		{
			return value;
		}

		public int CompareTo2(DateTimeHelper other)
		{
			return value.CompareTo(other.value);
		}

		/// <summary>The day of the month.</summary>
		public int GetDay()
		{
			return value.Day;
		}

		public DateTimeHelper AddHours(int hours)
		{
			value = value.AddHours(hours);
			return this;
		}

		public DateTimeHelper AddSeconds(int seconds)
		{
			value = value.AddSeconds(seconds);
			return this;
		}

		public DateTimeHelper AddMilliseconds(int milliseconds)
		{
			value = value.AddMilliseconds(milliseconds);
			return this;
		}

		public long GetUnixMilliseconds()
		{
			return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>
		/// This time in the given format; an empty format gives the OFTP timestamp.
		/// </summary>
		public string Format(string format)
		{
			return value.ToString(string.IsNullOrEmpty(format) ? OftpTimestampFormat : format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This time in the given format; an empty format gives the UTC form yyyy-MM-ddTHH:mm:ssZ.
		/// </summary>
		public string FormatTimestamp(string format)
		{
			if (string.IsNullOrEmpty(format))
			{
				return value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
			}
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The offset of local time from UTC at this time, as +hhmm or -hhmm.
		/// </summary>
		public string GetOffsetString()
		{
			return FormatOffset(TimeZone.CurrentTimeZone.GetUtcOffset(value));
		}

		/// <summary>
		/// Now in the given format; an empty format gives the %Timestamp% form.
		/// </summary>
		public static string FormatDate(string format)
		{
			return DateTime.Now.ToString(string.IsNullOrEmpty(format) ? MacroTimestampFormat : format, CultureInfo.InvariantCulture);
		}

		public static string FormatNumericOffset(DateTime date, string format)
		{
			return date.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Now as an RFC 822 date (Date header).
		/// </summary>
		public static string GetRfc822Date()
		{
			return FormatRfc822(DateTime.Now);
		}

		/// <summary>
		/// A mail date in local time, in RFC 822 form. A comment such as "(PST)" is ignored.
		/// </summary>
		public static string NormalizeToLocal(string date)
		{
			string text = date.Trim();
			int comment = text.IndexOf('(');
			if (comment > 0)
			{
				text = text.Substring(0, comment).Trim();
			}
			return FormatRfc822(DateTime.Parse(text, CultureInfo.InvariantCulture).ToLocalTime());
		}

		/// <summary>
		/// Parses a certificate date, an ASN.1 time (UTC when it ends in Z) or any invariant date.
		/// </summary>
		public static DateTime ParseDate(string text)
		{
			DateTime result;
			if (DateTime.TryParseExact(text, Asn1Formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result)
				|| DateTime.TryParseExact(text, KnownFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				return result;
			}
			return DateTime.Parse(text, CultureInfo.InvariantCulture);
		}

		public static DateTime ParseDateStrict(string text, string[] formats, bool utc)
		{
			return DateTime.ParseExact(text, formats, CultureInfo.InvariantCulture, utc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.None);
		}

		/// <summary>
		/// Parses an OFTP timestamp or another known or invariant date; utc reads it as UTC.
		/// </summary>
		public static DateTime ParseDateAdjusted(string text, bool utc)
		{
			DateTimeStyles styles = utc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.None;
			DateTime result;
			if (DateTime.TryParseExact(text, KnownFormats, CultureInfo.InvariantCulture, styles, out result))
			{
				return result;
			}
			return DateTime.Parse(text, CultureInfo.InvariantCulture, styles);
		}

		private static string FormatRfc822(DateTime date)
		{
			return date.ToString(Rfc822Format, CultureInfo.InvariantCulture) + FormatOffset(TimeZone.CurrentTimeZone.GetUtcOffset(date));
		}

		private static string FormatOffset(TimeSpan offset)
		{
			return (offset < TimeSpan.Zero ? "-" : "+") + Math.Abs(offset.Hours).ToString("00") + Math.Abs(offset.Minutes).ToString("00");
		}

		/// <summary>The local time the given milliseconds after 1970-01-01 UTC.</summary>
		public DateTimeHelper(long unixMilliseconds) : this(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixMilliseconds).ToLocalTime())
		{
		}

		/// <summary>The local time of a yyyyMMddHHmmss text with its UTC offset, such as 19700101000000+00:00.</summary>
		public DateTimeHelper(string text) : this(DateTime.ParseExact(text, "yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture))
		{
		}
	}
}
