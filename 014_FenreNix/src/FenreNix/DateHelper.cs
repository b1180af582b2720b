/*
 * Parses date/time text against a fixed list of patterns and formats date/times through one shared
 * format provider. A DateHelper instance wraps a single timestamp held in a stamp object; its
 * accessors read that timestamp, and its Add methods replace it and return the same instance.
 * Static formatting such as FormatDefault builds a fresh instance, so the timestamp it formats
 * comes from the parameterless constructor. ParseDate throws CodecException 202 on text it cannot
 * read, while ParseOrNull returns null instead.
 */
using System;
using Microsoft.Win32;
using System.Globalization;

namespace FenreNix
{
	/// <summary>
	/// Utility functions for date/time object conversion.
	/// </summary>
	internal sealed class DateHelper
	{
		/// <summary>
		/// Two-digit month and day, four-digit year and a 24-hour clock; ToString, ToUsDateString
		/// and ParseToLocalString all produce this shape.
		/// </summary>
		public const string UsDateTimeFormat = "MM/dd/yyyy HH:mm:ss";
		public const string RfcTwoDigitYearFormat = "ddd, d MMM yy HH:mm:ss zzz";
		public const string RfcFourDigitYearFormat = "ddd, d MMM yyyy HH:mm:ss zzz";
		public const string ShortTwoDigitYearFormat = "d MMM yy HH:mm:ss zzz";
		public const string ShortFourDigitYearFormat = "d MMM yyyy HH:mm:ss zzz";
		public const string DashedDateFormat = "dd-MMM-yyyy HH:mm:ss";

		/// <summary>
		/// Date/time patterns used to parse string values.
		/// </summary>
		public static string[] ParseFormats = 
			{ 
				RfcTwoDigitYearFormat,
				"ddd, d MMM yyyy HH:mm:ss zzz",
				ShortTwoDigitYearFormat,
				ShortFourDigitYearFormat,
				UsDateTimeFormat,
				"ddd, d MMM yy HH:mm:ss zz",
				"ddd, d MMM yyyy HH:mm:ss zz",
				RfcTwoDigitYearFormat,
				"ddd, d MMM yyyy HH:mm:ss zzz",
				"ddd, d MMM yy HH:mm:ss z",
				"ddd, d MMM yyyy HH:mm:ss z",
				"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
				"dddd, MMMM dd, yyyy h:mm:ss tt",
				"dddd, MMMM dd yyyy h:mm tt",
				"R",
				"s",
				"U",
				"u",
				"G",
				"g",
				"F",
				"f",
				"yyMMddHHmmssZ",
				"yyyyMMddHHmmssZ",
				"yyMMddHHmmsszzzz",
				"yyyyMMddHHmmsszzzz",
				"dd-MMM-yyyy HH:mm:ss",
			};

		/// <summary>
		/// Shared provider for every parse and format in this class, built once from an en-US
		/// culture when the class is first used.
		/// </summary>
		private static System.Globalization.DateTimeFormatInfo formatInfo = RegistryHelper.GetDateTimeFormat<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("en-US"), 385, 386);

    /// <summary>
    /// Returns a boxed DateTime on success, so callers must test for null before unboxing.
    /// </summary>
    internal static object ParseOrNull(string text)
    {
      // Tries to parse a date/time in a string using all date formats.
      try
			{
				return (System.DateTime) SymmetricTransformBase.ParseDate<string, System.IFormatProvider>(text, ParseFormats, formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces, 'Ż', 'ă');
			}
			catch
			{
				// Any parse exception is swallowed here, unlike ParseDate, which reports it as a
				// CodecException.
				return null;
			}
    }

		/// <summary>
		/// Get the current date/time in MM/dd/yyyy HH:mm:ss format.
		/// </summary>
		/// <returns>Current date/time in MM/dd/yyyy HH:mm:ss format</returns>
		public static string ToUsDateString()
		{
			object text = FormatDefault(UsDateTimeFormat);
			// FormatDefault already returns a string, so the cast only reshapes the value and
			// cannot yield null from a wrong type.
			return text as string;
		}

		public static string FormatDefault(string format)
		{
			// A new instance is created on every call, so each call formats its own timestamp
			// taken at construction.
			string value = new DateHelper().FormatWith(format);
			return value;
		}

		/// <summary>
		/// Parses the specified string into a date/time value, adjusting it for daylight saving time.
		/// </summary>
		/// <param name="text">Date/time string.</param>
		/// <returns>The parsed date/time.</returns>
		internal static System.DateTime ParseDate(string text)
		{
			DateTime date;
		    try
		    {
				date = (System.DateTime) SymmetricTransformBase.ParseDate<string, System.IFormatProvider>(text, ParseFormats, formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces, '2', 'J');

			    // Check to see if we need to fix the time
				try
				{
					// The daylight-time adjustment below sits in its own catch-all block, so a
					// missing key or failed read leaves the parsed date unchanged instead of
					// failing the parse.
					RegistryKey timezone = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation");

					if (timezone != null)
					{
						// Adjustment runs only when the value read for DisableAutoDaylightTimeSet
						// is not 1.
						if ((int) TripleDesCrypto.g<string, Microsoft.Win32.RegistryKey, object>((Microsoft.Win32.RegistryKey) timezone, "DisableAutoDaylightTimeSet", 0, 458, 402) != 1)
						{
							System.Object timeZone = ArrayGetHelper.i('ͤ', '̠');
							// The parsed date is compared with a second timestamp. If only the
							// parsed date falls in daylight time, it goes through OffsetTime with
							// -1.
							if (EncodedStringPacket.IsDaylightTime<System.TimeZone>((System.TimeZone) timeZone, date, 691, 'ʜ') && !EncodedStringPacket.IsDaylightTime<System.TimeZone>((System.TimeZone) timeZone, TripleDesCrypto.GetTimestamp('Ƅ', 403), 520, 'ȧ'))
							{
								date = ByteArrayPacket.OffsetTime(ref date, -1, 781, 873);
							}
							else if (!EncodedStringPacket.IsDaylightTime<System.TimeZone>((System.TimeZone) timeZone, date, 357, 'Ŋ') && EncodedStringPacket.IsDaylightTime<System.TimeZone>((System.TimeZone) timeZone, TripleDesCrypto.GetTimestamp('ʄ', 659), 886, '͙'))
							{
								// In the mirror case, where only the second timestamp is in
								// daylight time, one hour is added.
								date = date.AddHours(1);
							}
						}

						timezone.Close();
					}
				}
				catch
				{
				}

				return date;
			}
			catch (Exception)
			{
				// Only failures from the parse step reach here, because exceptions in the
				// adjustment block are swallowed above.
				throw new CodecException(202, "Date string is in an unknown format.");
			}
		}

		/// <summary>
		/// Converts the date/time to a string using the specified format.
		/// </summary>
		/// <returns>The date/time string.</returns>
		internal static string FormatDateString(System.DateTime date, string format)
		{
			try
			{
				string val = date.ToString(format, (System.IFormatProvider) formatInfo);
				
				// The pattern removes the colon from a numeric offset, so "+05:30" becomes
				// "+0530".
				return RegexMatcher.K((object)val as string, "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch
			{
				// An invalid format string is reported with the same code 202 as an unparseable
				// date.
				throw new CodecException(202, "Could not understand date format string.");
			}
		}

		/// <summary>
		/// Strips a parenthesized time zone name from the string and returns the
		/// date/time as a local MM/dd/yyyy HH:mm:ss string.
		/// </summary>
		internal static string ParseToLocalString(string text)
		{
			int firstParenIndex		= CertificateStore4.FindCharIndex<string>(text, '(', 'ƣ', 'ƫ');
			int secondParenIndex	= CertificateStore4.FindCharIndex<string>(text, ')', 'ņ', 'Ŏ');

			// The text between the '(' and ')' positions is cut out only when ')' comes after '('.
			// For example, "... +0100 (CET)" keeps everything before "(CET)".
			if(firstParenIndex > -1 && secondParenIndex > firstParenIndex)
				text = TextConverter.Substring(text, 0, firstParenIndex) + TextConverter.TailOf(text, secondParenIndex + 1);

			//get string ready to parse, if needed
			DateTime foo = ParseDate(text);

			//Convert to local time before formatting.
			foo = foo.ToLocalTime();

			// ParseDate may already have thrown CodecException 202, so this line is reached only
			// with a parsed value converted to local time.
			return FormatDateString(foo, UsDateTimeFormat);
		}

		public static string FormatEmpty()
		{
			object text = FormatDefault("");
			return (string) text;
		}

		public static string FormatString(string format)
		{
			return FormatDefault(format);
		}

		public static DateHelper Create()
		{
			return new DateHelper();
		}

		/// <summary>
		/// The default constructor passes a helper-supplied timestamp to the DateTime constructor.
		/// </summary>
		public DateHelper() : this(TripleDesCrypto.GetTimestamp('˥', 754))
		{
		}

		/// <summary>
		/// Field initializers run before constructor bodies, so stamp already exists when the
		/// DateTime constructor assigns its Timestamp.
		/// </summary>
		private PfxExporter.ExportStamp stamp = new PfxExporter.ExportStamp();

		public DateHelper(System.DateTime date)
		{
			stamp.Timestamp = date;
		}

		/// <summary>
		/// Throws CodecException 202 when the text matches none of ParseFormats.
		/// </summary>
		public DateHelper(string text) : this(ParseDate(text))
		{
		}

		public override string ToString()
		{
			return FormatWith(UsDateTimeFormat);
		}

		public string FormatWith(string format)
		{
			return FormatDateString(GetDate(), format);
		}

		public System.DateTime GetDate()
		{
			return stamp.Timestamp;
		}

		public string FormatValue(string format)
		{
			// Unlike FormatWith, the stored timestamp is passed through ConvertToUtc before
			// formatting.
			System.DateTime converted = IntStack.ConvertToUtc(ref stamp.Timestamp, 860, 817);
			return FormatDateString(converted, format);
		}

		public int Year()
		{
			// Each component accessor passes the stored timestamp by reference to a helper and
			// returns that helper's int result.
			return ProxyConfiguration.GetDay(ref stamp.Timestamp, 122, 31);
		}

		public int Month()
		{
			return (int) HttpGetClient.CC(ref stamp.Timestamp, 607, 'ɀ');
		}

		public int Day()
		{
			return DsaKeyBase.GetDayOfYear(ref stamp.Timestamp, '½', 234);
		}

		public int Hour()
		{
			return BlockCursor.Y(ref stamp.Timestamp, 675, 717);
		}

		public int Minute()
		{
			return BlockCursor.Y(ref stamp.Timestamp, 254, 145);
		}

		public int Second()
		{
			return RsaPublicKey.GetTimeComponent(ref stamp.Timestamp, 154, '¸');
		}

		public int Millisecond()
		{
			return MonthReader.x(ref stamp.Timestamp, 'ȶ', 537);
		}

		public int DayOfYear()
		{
			return YG.a(ref stamp.Timestamp, 573, 553);
		}

		public int WeekOfYear()
		{
			return CertificateEntry2.GetYear(ref stamp.Timestamp, 567, 594);
		}

		public DateHelper AddDays(int days)
		{
			// Each Add method stores the helper's result back into stamp and returns this, so
			// Create().AddDays(1).AddMinutes(30) changes one instance rather than producing
			// copies.
			stamp.Timestamp = TypeHelpers.AddDaysTo(ref stamp.Timestamp, days, 624, 601);
			return this;
		}

		public DateHelper AddYears(int years)
		{
			stamp.Timestamp = ByteArrayPacket.OffsetTime(ref stamp.Timestamp, years, 288, 324);
			return this;
		}

		public DateHelper AddTicks(long ticks)
		{
			stamp.Timestamp = NumberFormatter.Y(ref stamp.Timestamp, ticks, 108, '\u001D');
			return this;
		}

		public DateHelper AddSeconds(int seconds)
		{
			stamp.Timestamp = TextUtil.AddMinutesOffset(ref stamp.Timestamp, seconds, 147, 'Ô');
			return this;
		}

		public DateHelper AddMilliseconds(int milliseconds)
		{
			stamp.Timestamp = BlockCursor.b(ref stamp.Timestamp, milliseconds, 'Ƅ', 501);
			return this;
		}

		public DateHelper AddMinutes(int minutes)
		{
			stamp.Timestamp = StreamLoader.OffsetDateTime(ref stamp.Timestamp, minutes, 75, 17);
			return this;
		}

		public DateHelper AddWeeks(int weeks)
		{
			stamp.Timestamp = CompactKeyReader.AddYearsValue(ref stamp.Timestamp, weeks, 807, 786);
			return this;
		}

		public int CompareTo2(DateHelper other)
		{
			// Returns a negative, zero or positive value from DateTime.CompareTo on the two stored
			// timestamps. A null other throws NullReferenceException.
			return GetDate().CompareTo(other.GetDate());
		}
	}
}
