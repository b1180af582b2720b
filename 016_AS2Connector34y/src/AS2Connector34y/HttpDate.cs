/*
 * Wraps a DateTime and converts it to and from text with a fixed en-US culture. Parsing tries one
 * shared list of exact patterns and can then move the result by an hour, depending on the Windows
 * daylight-saving registry setting. Formatting removes the colon from numeric zone offsets such as
 * "+05:00". The offset helpers report the local zone's UTC offset in whole hours.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	internal sealed class HttpDate
	{
		public static string[] Formats;

		private static DateTimeFormatInfo formatInfo;

		private static DateTime zeroDate;

		static HttpDate()
		{
			// Covers mail-style dates with textual or numeric zones, .NET standard patterns such
			// as "R" and "s", and compact numeric stamps; ParseExact accepts input that matches
			// any single entry.
			object[] array = new string[]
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
				"yyyyMMddHHmmssffff",
				"dd-MMM-yyyy HH:mm:ss"
			};
			HttpDate.Formats = (string[])array;
			// Using en-US keeps day and month names English whatever the machine culture is.
			HttpDate.formatInfo = new CultureInfo("en-US").DateTimeFormat;
			// A DateTime with zero ticks equals DateTime.MinValue and serves as the "unset" marker
			// checked by IsEmpty.
			HttpDate.zeroDate = new DateTime(0L);
		}

		private DateTime date;

		public HttpDate() : this(SSLSockFilter.GetCurrentTime(890, 869))
		{
		}

		public HttpDate(DateTime a)
		{
			this.date = a;
		}

		private static bool IsEmpty(DateTime a)
		{
			return a == HttpDate.zeroDate;
		}

		public override string ToString()
		{
			return this.FormatDate("MM/dd/yyyy HH:mm:ss");
		}

		public string FormatDate(string a)
		{
			return HttpDate.FormatNumericZone(this.GetDate(), a);
		}

		public static string FormatNow(string a)
		{
			return new HttpDate().FormatDate(a);
		}

		public static string FormatDefault()
		{
			// An empty format makes DateTime.ToString use the general "G" pattern of en-US.
			return HttpDate.FormatNow("");
		}

		public DateTime GetDate()
		{
			return this.date;
		}

		public int GetOffsetHoursNow()
		{
			return HttpDate.GetOffsetHours(this.GetDate());
		}

		public string GetOffsetString()
		{
			int num = this.GetOffsetHoursNow();
			// Only whole hours are shown, because TimeSpan.Hours truncates: an offset of 5:30
			// becomes "+05:00", -5 becomes "-05:00", and 0 becomes "+00:00".
			string left = (num > 0) ? num.ToString() : (-num).ToString();
			if (num <= -10)
			{
				return "-" + left + ":00";
			}
			if (num < 0)
			{
				return "-0" + left + ":00";
			}
			if (num < 10)
			{
				return "+0" + left + ":00";
			}
			return "+" + left + ":00";
		}

		internal static DateTime ParseWithDst(string a)
		{
			return HttpDate.ParseWithAdjust(a, true);
		}

		internal static DateTime ParseWithAdjust(string a, bool b)
		{
			return HttpDate.ParseWithFormats(a, HttpDate.Formats, b);
		}

		internal static DateTime ParseWithFormats(string a, string[] b, bool d)
		{
			DateTime result;
			try
			{
				// If no pattern matches, or the input is null, the outer catch turns the error
				// into ConnectorException2 202.
				DateTime dateTime = DateTime.ParseExact(a, b, HttpDate.formatInfo, DateTimeStyles.AllowWhiteSpaces);
				if (d)
				{
					try
					{
						// Any failure in this block, including a non-integer registry value, is
						// swallowed, and the date is returned unadjusted.
						IDisposable disposable = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation");
						if (disposable is RegistryKey)
						{
							// A value of 1 means automatic daylight adjustment is turned off, so
							// no shift is applied.
							bool flag = (int)((RegistryKey)disposable).GetValue("DisableAutoDaylightTimeSet", 0) == 1;
							if (!flag)
							{
								TimeZone timeZone = TimeZone.CurrentTimeZone;
								// The DST state of the parsed date is compared with that of the
								// value from SSLSockFilter.GetCurrentTime; when they differ, the
								// date moves by one hour toward it.
								if (timeZone.IsDaylightSavingTime(dateTime) && !timeZone.IsDaylightSavingTime(SSLSockFilter.GetCurrentTime(837, 858)))
								{
									dateTime = dateTime.AddHours(-1.0);
								}
								else if (!timeZone.IsDaylightSavingTime(dateTime) && timeZone.IsDaylightSavingTime(SSLSockFilter.GetCurrentTime(256, 287)))
								{
									dateTime = dateTime.AddHours(1.0);
								}
							}
							((RegistryKey)disposable).Close();
						}
					}
					catch
					{
					}
				}
				result = dateTime;
			}
			catch (Exception)
			{
				throw new ConnectorException2(202, "Date string is in an unknown format.");
			}
			return result;
		}

		internal static string FormatNumericZone(DateTime a, string b)
		{
			string result;
			try
			{
				string input = a.ToString(b, HttpDate.formatInfo);
				// Numeric zones such as "+05:00" become "+0500", and the rest of the text is left
				// as it was.
				result = Regex.Replace(input, "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (Exception)
			{
				throw new ConnectorException2(202, "Could not understand date format string.");
			}
			return result;
		}

		public static int GetOffsetHours(DateTime a)
		{
			TimeZone timeZone = TimeZone.CurrentTimeZone;
			// An unset date is replaced by the value from SSLSockFilter.GetCurrentTime before its
			// offset is looked up.
			return timeZone.GetUtcOffset(HttpDate.IsEmpty(a) ? SSLSockFilter.GetCurrentTime(635, 612) : a).Hours;
		}
	}
}
