/*
 * Holds one DateTime plus a calendar and converts between dates and spreadsheet serial day numbers
 * in the 1900 and 1904 systems. Instance methods read or overwrite the single value field, so the
 * last Replace or FromParts decides what the getters return. Private helpers build tick counts
 * from date and time parts with range checks.
 */
using System;

namespace QuadeRix
{
	internal sealed class ExcelDate
	{
		private System.DateTime value;

		private OracleKeys.CalendarCache calendarCache = new OracleKeys.CalendarCache();

		private ExcelDate()
		{
			this.calendarCache.Calendar = (System.Globalization.Calendar)ReferenceNode.GetCalendar<System.Globalization.CultureInfo>(MelmeTro.ExcelOps.Open.GetInvariantCulture('ʬ', 'ʔ'), 773, '̎');
		}

		public int Year()
		{
			return MailClient.DateFromParts(ref this.value, 'ũ', 262);
		}

		public int Month()
		{
			return GisbRequestHandler.GetDayOfMonth(ref this.value, '.', 72);
		}

		public int Day()
		{
			return HourReader.H(ref this.value, 973, 983);
		}

		public int GetWeekOfYear(int a, int d)
		{
			return CacheManager.WeekOfYear<System.Globalization.Calendar>(this.calendarCache.Calendar, this.value, (System.Globalization.CalendarWeekRule)a, (System.DayOfWeek)d, 'Ƕ', 397);
		}

		public int DayOfYear()
		{
			return (int)SetSettingsCommand.GetDayOfWeek(ref this.value, 205, 236) + 1;
		}

		public int Hour()
		{
			return ValidateElement.GetDateTimePart(ref this.value, 827, '̻');
		}

		public int Minute()
		{
			return ValidateElement.GetDateTimePart(ref this.value, 144, '\u0091');
		}

		public int Second()
		{
			return VirtualFileRecord.ComputeMillisecondKey(ref this.value, 388, 'Ǣ');
		}

		public int Millisecond()
		{
			return TextPair.ComputeCode(ref this.value, 'ɿ', 'ɭ');
		}

		public int WeekdayIndex()
		{
			return MonthReader.Q(ref this.value, 'ɝ', 'Ȁ');
		}

		public System.DateTime Replace(System.DateTime a)
		{
			this.value = a;
			return this.value;
		}

		public System.DateTime FromParts(int a, int d, int h, int o, int p, int r)
		{
			this.value = new System.DateTime(a, d, h, o, p, r);
			return this.value;
		}

		public void SetCalendar(System.Globalization.Calendar a)
		{
			this.calendarCache.Calendar = a;
		}

		public void AddYears(int a)
		{
			this.value = AssociationEnd.AddMonths(ref this.value, a, '_', 42);
		}

		public void AddMonths(int a)
		{
			this.value = DateHelper.AddDaysTo(ref this.value, a, 411, 466);
		}

		public long TimeOfDayTicks()
		{
			// A day has 864,000,000,000 ticks of 100 ns, so the remainder is the time since
			// midnight; 10:30 gives 378,000,000,000.
			long result = ExcelDate.GetTicks(this.GetValue()) % 864000000000L;
			return result;
		}

		public long Ticks()
		{
			long result = ExcelDate.GetTicks(this.GetValue());
			return result;
		}

		public System.DateTime GetValue()
		{
			return this.value;
		}

		public System.DateTime GetDatePart()
		{
			return ExcelDate.FromTicks(this.Ticks() - this.TimeOfDayTicks());
		}

		public static System.DateTime Now()
		{
			return OpmlReader.GetTimestamp(312, 318);
		}

		public int DaysInMonth()
		{
			return this.calendarCache.Calendar.GetDaysInMonth(MailClient.DateFromParts(ref this.value, '˜', 691), HourReader.H(ref this.value, 971, 977));
		}

		/// <summary>
		/// Serials above 2958465.99 give DateTime.MaxValue. With d set, 1462 is added, the day gap
		/// between ToSerial's 1904-01-01 and 1899-12-30 bases. Serials below 60 gain one because
		/// ToSerial counts dates before 1900-03-01 from 1899-12-31, so 59 is converted as 60.
		/// </summary>
		public static System.DateTime FromSerial(double a, bool d)
		{
			System.DateTime result;
			if (a > 2958465.99)
			{
				result = System.DateTime.MaxValue;
			}
			else
			{
				if (d)
				{
					a += 1462.0;
				}
				if (a < 60.0)
				{
					a++;
				}
				result = ExcelFormatting.SerialToDateTime(a);
			}
			return result;
		}

		/// <summary>
		/// With d set, the result is the fractional day count since 1904-01-01, or -1 before it.
		/// Otherwise dates after 1900-03-01 count from 1899-12-30 and earlier ones from 1899-12-31;
		/// dates past 9999-12-31 23:59:59 or before the base give -1. For example 1900-02-28 gives
		/// 59 and 1900-03-02 gives 62.
		/// </summary>
		public static double ToSerial(System.DateTime a, bool d)
		{
			// A fresh instance is used because each FromParts call overwrites its value.
			ExcelDate date = new ExcelDate();
			double result;
			if (d)
			{
				long start = ExcelDate.GetTicks(date.FromParts(1904, 1, 1, 0, 0, 0));
				long ticks = ExcelDate.GetTicks(a);
				double days = ExcelDate.TicksToDays(ticks - start);
				result = (days < 0.0) ? -1.0 : days;
			}
			else
			{
				long start = ExcelDate.GetTicks(date.FromParts(1900, 3, 1, 0, 0, 0));
				long ticks = ExcelDate.GetTicks(a);
				double days = ExcelDate.TicksToDays(ticks - start);
				System.DateTime baseDate;
				if (days > 0.0)
				{
					baseDate = date.FromParts(1899, 12, 30, 0, 0, 0);
				}
				else
				{
					baseDate = date.FromParts(1899, 12, 31, 0, 0, 0);
				}
				long max = ExcelDate.GetTicks(date.FromParts(9999, 12, 31, 23, 59, 59));
				days = ExcelDate.TicksToDays(max - ticks);
				if (days < 0.0)
				{
					result = -1.0;
				}
				else
				{
					days = ExcelDate.TicksToDays(ticks - ExcelDate.GetTicks(baseDate));
					if (days < 0.0)
					{
						result = -1.0;
					}
					else
					{
						double serial = days;
						// Replace must come before the part getters, since the last FromParts left
						// a base date in value.
						date.Replace(a);
						if (date.Year() == 1900 && date.Day() == 3 && date.Month() == 1)
						{
							serial++;
						}
						result = serial;
					}
				}
			}
			return result;
		}

		public static double TicksToDays(long a)
		{
			return a * 1.1574074074074074E-12;
		}

		/// <summary>
		/// Serials outside (-657435, 2958466) give -1. Days become milliseconds rounded half away
		/// from zero; for negative serials the fraction is mirrored so the time of day stays
		/// positive: -1.25 becomes -0.75 days, one day back plus 6 hours. After the offset, results
		/// outside 0 to 315537897600000 ms also give -1.
		/// </summary>
		private static long SerialToTicks(double a)
		{
			if (a >= 2958466.0 || a <= -657435.0)
			{
				return -1L;
			}
			long milliseconds = (long)(a * 86400000.0 + ((a >= 0.0) ? 0.5 : -0.5));
			if (milliseconds < 0L)
			{
				milliseconds -= milliseconds % 86400000L * 2L;
			}
			milliseconds += 59926435200000L;
			if (milliseconds < 0L || milliseconds >= 315537897600000L)
			{
				return -1L;
			}
			return milliseconds * ExcelDate.TicksPerMillisecond;
		}

		private static long TicksToUnixMilliseconds(long a)
		{
			return (a - ExcelDate.UnixEpochTicks) / ExcelDate.TicksPerMillisecond;
		}

		private static long GetTicks(System.DateTime a)
		{
			return MimeEnvelope.GetTicks(ref a, 459, 466);
		}

		/// <summary>
		/// Counts days before the date with the Gregorian leap rule and multiplies by ticks per
		/// day: 2000-03-01 gives 1999*365 + 499 - 19 + 4 + 60 + 0 = 730179 days. Invalid parts
		/// throw.
		/// </summary>
		private static long DateToTicks(int a, int d, int h)
		{
			if (a >= 1 && a <= 9999 && (d >= 1 && d <= 12))
			{
				// Element m holds the days before month m+1, so array[d] - array[d-1] is the
				// length of month d.
				int[] array = ExcelDate.IsLeapYear(a) ? ExcelDate.DaysToMonth366 : ExcelDate.DaysToMonth365;
				if (h >= 1 && h <= array[d] - array[d - 1])
				{
					int num = a - 1;
					int num2 = num * 365 + num / 4 - num / 100 + num / 400 + array[d - 1] + h - 1;
					return (long)num2 * 864000000000L;
				}
			}
			throw new Exception(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]
			{
				"The date (",
				a,
				",",
				d,
				",",
				h,
				") is out of range."
			}, 64, '\u0003'));
		}

		/// <summary>
		/// Years outside 1 to 9999 throw; 1900 is not leap, 2000 is.
		/// </summary>
		public static bool IsLeapYear(int a)
		{
			if (a < 1 || a > 9999)
			{
				throw new Exception(Asn1BitString.JoinValues<object, object, object>("Year [", a, "] is out of range.", 418, 450));
			}
			bool result;
			if (a % 4 != 0)
			{
				result = false;
			}
			else if (a % 100 == 0)
			{
				result = (a % 400 == 0);
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// 1:02:03 is 3723 seconds, that is 37,230,000,000 ticks.
		/// </summary>
		private static long TimeToTicks(int a, int d, int h)
		{
			if (a < 0 || a >= 24 || (d < 0 || d >= 60) || (h < 0 || h >= 60))
			{
				throw new Exception(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]
				{
					"The time (",
					a,
					",",
					d,
					",",
					h,
					") is out of range."
				}, 547, 'ɠ'));
			}
			long num = (long)a * 3600L + (long)d * 60L + (long)h;
			if (num > 922337203685L || num < -922337203685L)
			{
				throw new Exception("The time part is too long.");
			}
			long result = num * 10000000L;
			return result;
		}

		private static System.DateTime FromTicks(long a)
		{
			return new System.DateTime(a);
		}

		private static int[] DaysToMonth365 = new int[]
		{
			0,
			31,
			59,
			90,
			120,
			151,
			181,
			212,
			243,
			273,
			304,
			334,
			365
		};

		private static int[] DaysToMonth366 = new int[]
		{
			0,
			31,
			60,
			91,
			121,
			152,
			182,
			213,
			244,
			274,
			305,
			335,
			366
		};

		private static long UnixEpochTicks = 621355968000000000L;

		private static long TicksPerMillisecond = 10000L;

		public static ExcelDate Default = new ExcelDate();
	}
}
