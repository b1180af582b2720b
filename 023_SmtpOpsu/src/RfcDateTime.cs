/*
 * Formats and parses mail date strings with en-US format settings. Parsing tries each pattern in
 * ParseFormats and, on request, shifts the result by an hour when the parsed date and the current
 * moment differ in daylight saving status; formatting strips the colon from numeric offsets. The
 * static constructor fills ParseFormats and formatInfo before any use.
 */
namespace SmtpOpsu
{
	using System;
	using System.Globalization;
	using Microsoft.Win32;

	internal sealed class RfcDateTime
	{
		public static string[] ParseFormats;
		/// <summary>
		/// Built from an en-US CultureInfo, so day and month names are English whatever the
		/// machine's culture.
		/// </summary>
		private static DateTimeFormatInfo formatInfo;
		private DateTime dateValue;

		public static string FormatCurrent(string format)
		{
			string text = new RfcDateTime().FormatPattern(format);
			return text;
		}

		internal static DateTime ParseDate(string text)
		{
			DateTime date = ParseDateWithZone(text, true);
			return date;
		}

		internal static DateTime ParseDateWithZone(string text, bool adjustDaylight)
		{
			DateTime date = ParseWithFormats(text, ParseFormats, adjustDaylight);
			return date;
		}

		internal static DateTime ParseWithFormats(string text, string[] formats, bool adjustDaylight)
		{
			DateTime date;
			try
			{
				// Any parse failure, whatever its kind, becomes SmtpException 202.
				date = SecurityHandleWrapper.ParseDate<string, IFormatProvider>(text, formats, formatInfo,
					DateTimeStyles.AllowWhiteSpaces,
					'ɘ', 'ɣ');
				if (adjustDaylight)
				{
					try
					{
						// The adjustment runs only if the TimeZoneInformation key opens and
						// DisableAutoDaylightTimeSet isn't 1; every error in this block is
						// swallowed, leaving the parsed date as it was.
						RegistryKey key = (RegistryKey)SafeContentsSet.OpenSubKey<RegistryKey, string>(Registry.LocalMachine,
							"SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation",
							222, 147);
						if (key != null)
						{
							bool disabled = (int)HmacSha384.GetRegistryValue<RegistryKey, object, string>(key,
								"DisableAutoDaylightTimeSet", 0, 265, 'Ŋ') == 1;
							if (!disabled)
							{
								TimeZone zone = (TimeZone)ParameterSequence.GetCurrentTimeZone(426, 'Ʊ');
								// A date in daylight time parsed while now is standard time is
								// shifted with AddTime and -1; the opposite case gains one hour;
								// matching states leave it unchanged.
								if (SecurityContext.IsDaylightTime<TimeZone>(zone, date, 'U', 33) &&
									!SecurityContext.IsDaylightTime<TimeZone>(zone, AsnWriter.GetNow('ʔ', 'ˇ'), 'ő', 293))
								{
									date = ExtendedMailClient.AddTime(ref date, -1, 334, 378);
								}
								else if (!SecurityContext.IsDaylightTime<TimeZone>(zone, date, 'ψ', 956) &&
									SecurityContext.IsDaylightTime<TimeZone>(zone, AsnWriter.GetNow('Η', 'τ'), 'Ɗ', 510))
								{
									date = date.AddHours(1);
								}
							}
							key.Close();
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
				throw new SmtpException(202, "Date string is in an unknown format.");
			}
			return date;
		}

		internal static string FormatWithOffset(DateTime date, string format)
		{
			try
			{
				string text = date.ToString(format, formatInfo);
				// Removes the colon in numeric offsets, e.g. "+01:00" becomes "+0100"; a bad
				// pattern becomes SmtpException 202.
				return RegexPattern.Replace(text,
					"([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (Exception)
			{
				throw new SmtpException(202, "Could not understand date format string.");
			}
		}

		/// <summary>The current time as a mail Date header writes it (RFC 2822: "Sun, 13 Dec 2026 18:08:28 +0000").</summary>
		public static string FormatDefault()
		{
			string text = FormatCurrent("ddd, dd MMM yyyy HH:mm:ss zzz");
			return text;
		}

		// Current time
		public RfcDateTime() : this(AsnWriter.GetNow('Å', '\u0096'))
		{
		}

		// Make the object this date
		public RfcDateTime(DateTime date)
		{
			dateValue = date;
		}

		// Milliseconds since the Unix epoch
		public RfcDateTime(long milliseconds)
		{
			// Counts milliseconds from the UTC epoch and converts to local time, so 0 gives the
			// epoch in the local zone.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			epoch = StringInternPool.PoolBucket.AddMillis(ref epoch, milliseconds, 249, 151);
			dateValue = NavigationNode.ToLocalDateTime(ref epoch, 'Ă', 314);
		}

		public override string ToString()
		{
			// This pattern is also in ParseFormats, so ParseDate can read the output back.
			string text = FormatPattern("MM/dd/yyyy HH:mm:ss");
			return text;
		}

		public string FormatPattern(string format)
		{
			string text = FormatWithOffset(this.GetDateValue(), format);
			return text;
		}

		public DateTime GetDateValue()
		{
			DateTime date = dateValue;
			return date;
		}
		static RfcDateTime()
		{
			ParseFormats = new string[]
			{
				"ddd, d MMM yy HH:mm:ss zzz",
				"ddd, d MMM yyyy HH:mm:ss zzz",
				"d MMM yy HH:mm:ss zzz",
				"d MMM yyyy HH:mm:ss zzz",
				"MM/dd/yyyy HH:mm:ss",
				"ddd, d MMM yy HH:mm:ss zz",
				"ddd, d MMM yyyy HH:mm:ss zz",
				"ddd, d MMM yy HH:mm:ss zzz",
				"ddd, d MMM yyyy HH:mm:ss zzz",
				"ddd, d MMM yy HH:mm:ss z",
				"ddd, d MMM yyyy HH:mm:ss z",
				"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
				"dddd, MMMM dd, yyyy h:mm:ss tt",
				"dddd, MMMM dd yyyy h:mm tt",
				"R", "s", "U", "u", "G", "g",
				"F", "f", "yyMMddHHmmssZ",
				"yyyyMMddHHmmssZ",
				"yyMMddHHmmsszzzz",
				"yyyyMMddHHmmsszzzz",
				"yyyyMMddHHmmssffff",
				"dd-MMM-yyyy HH:mm:ss"
			};
			formatInfo = AlgorithmSet.GetDateTimeFormat<CultureInfo>(new CultureInfo("en-US"), 'ë', 213);
		}
	}
}
