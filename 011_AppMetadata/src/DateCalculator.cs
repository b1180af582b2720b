/*
 * Converts between DateTime and serial day numbers and offers calendar arithmetic on one held
 * date. Instance methods read and change the current field, so a shared object such as Instance
 * carries state between calls; ToExcelSerial creates its own instance and leaves Instance
 * untouched. Serials count from 1899-12-30 or 1899-12-31 by default, or from 1904-01-01 when
 * isLotusMode is set.
 */
using System;
using System.Globalization;

namespace App.Metadata
{
	internal sealed class DateCalculator
	{
		private static int[] cumulativeDays = new int[] { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365 };
		private static int[] cumulativeDaysLeap = new int[] { 0, 31, 60, 91, 121, 152, 182, 213, 244, 274, 305, 335, 366 };


		private static long epochTicks = 621355968000000000L;
		private static long ticksPerMillisecond = 10000L;

		private System.Globalization.Calendar calendar;
		private System.DateTime current;



	    public static DateCalculator Instance = new DateCalculator();

	    private DateCalculator()
		{
			calendar = new System.Globalization.GregorianCalendar();
		}

		public int GetYear()
		{
			int year = current.Year;
			return year;
		}

		public int GetDay()
		{
			int day = current.Day;
			return day;
		}

		public int GetMonth()
		{
			int m = current.Month;
			return m;
		}

		/// <summary>
		/// rule and firstDayOfWeek are cast straight to CalendarWeekRule and DayOfWeek, so they
		/// must be valid values of those enums (DayOfWeek 0 is Sunday).
		/// </summary>
		public int GetWeekOfYear(int rule, int firstDayOfWeek)
		{
			int week = calendar.GetWeekOfYear(current, (CalendarWeekRule)rule, (DayOfWeek)firstDayOfWeek);
			return week;
		}

		/// <summary>
		/// Shifts DayOfWeek by one, giving 1 for Sunday through 7 for Saturday.
		/// </summary>
		public int GetWeekday()
		{
			int index = (int)current.DayOfWeek + 1;
			return index;
		}

		public System.DateTime SetDate(System.DateTime datetime)
		{
			current = datetime;
			System.DateTime time2 = current;
			return time2;
		}

		public System.DateTime SetDateTimeParts(int year, int month, int day, int hour, int minutes, int seconds)
		{
			current = new System.DateTime(year, month, day, hour, minutes, seconds);
			System.DateTime time = current;
			return time;
		}

		public void AddMonths(int nr_of_months)
		{
			current = current.AddMonths(nr_of_months);
		}

		public void AddDays(int nr_of_days)
		{
			current = current.AddDays((double)nr_of_days);
		}

		/// <summary>
		/// Remainder after whole days of 864,000,000,000 ticks each, i.e. the time of day;
		/// GetDateOnly subtracts it to reach midnight.
		/// </summary>
		public long GetTimeTicks()
		{
			long num = ToTicks(this.GetDate());
			long num2 = num % 864000000000L;
			return num2;
		}

		public long GetTicks()
		{
			long num = ToTicks(this.GetDate());
			return num;
		}

		public System.DateTime GetDate()
		{
			System.DateTime time = current;
			return time;
		}

		public System.DateTime GetDateOnly()
		{
			System.DateTime time = FromTicks((this.GetTicks() - this.GetTimeTicks()));
			return time;
		}

		public static System.DateTime GetNow()
		{
			System.DateTime time = System.DateTime.Now;
			return time;
		}

		public int GetDaysInMonth()
		{
			int num = calendar.GetDaysInMonth(current.Year, current.Month);
			return num;
		}

		/// <summary>
		/// Serials above 2958465.99 return DateTime.MaxValue. Lotus mode adds 1462 days, and
		/// serials below 60 gain one day before FromOADate, whose day 0 is 1899-12-30; e.g. 1
		/// becomes 2, which is 1900-01-01, while 61 maps directly to 1900-03-01.
		/// </summary>
		public static System.DateTime FromExcelSerial(double double1, bool isLotusMode)
		{
			System.DateTime time;
			if ((double1 > 2958465.99d))
			{
				time = System.DateTime.MaxValue;
			}
			else {
				if (isLotusMode)
				{
					double1 = (double1 + 1462d);
				}
				if ((double1 < 60d))
				{
					double1 = (double1 + 1d);
				}
				time = System.DateTime.FromOADate(double1);
			}
			return time;
		}

		/// <summary>
		/// Returns -1 for dates outside the serial range. Lotus mode counts days from 1904-01-01.
		/// Otherwise dates after 1900-03-01 midnight count from 1899-12-30 and earlier ones from
		/// 1899-12-31, with dates on 1900-03-01 given one extra day, so 1900-01-01 gives 1,
		/// 1900-03-01 gives 61 and 1900-03-02 gives 62.
		/// </summary>
		public static double ToExcelSerial(System.DateTime date1, bool isLotusMode)
		{
			double num;
			DateCalculator calc = new DateCalculator();
			if (isLotusMode)
			{
				long ticks = ToTicks(calc.SetDateTimeParts(1904, 1, 1, 0, 0, 0));
				long num2 = ToTicks(date1);
				double num3 = TicksToDays(num2 - ticks);
				if ((num3 < 0d))
				{
					num = -1d;
				}
				else {
					num = num3;
				}
			}
			else {
				long num5 = ToTicks(calc.SetDateTimeParts(0x76c, 3, 1, 0, 0, 0));
				long num6 = ToTicks(date1);
				double num7 = TicksToDays((num6 - num5));
				System.DateTime baseDate;
				if ((num7 > 0d))
				{
					baseDate = calc.SetDateTimeParts(0x76b, 12, 30, 0, 0, 0);
				}
				else {
					baseDate = calc.SetDateTimeParts(0x76b, 12, 0x1f, 0, 0, 0);
				}
				// Dates after 9999-12-31 23:59:59 give -1.
				long num8 = ToTicks(calc.SetDateTimeParts(0x270f, 12, 0x1f, 0x17, 0x3b, 0x3b));
				double num9 = TicksToDays((num8 - num6));
				if ((num9 < 0d))
				{
					num = -1d;
				}
				else {
					long num10 = (num6 - ToTicks(baseDate));
					double num11 = TicksToDays(num10);
					if ((num11 < 0d))
					{
						num = -1d;
					}
					else {
						double num12 = num11;
						calc.SetDate(date1);
						if ((((calc.GetYear() == 0x76c) && (calc.GetMonth() == 3)) && (calc.GetDay() == 1)))
						{
							num12 += 1d;
						}
						num = num12;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Multiplies by 1/864,000,000,000, the number of ticks in a day; e.g. 1,296,000,000,000
		/// ticks is 1.5 days.
		/// </summary>
		public static double TicksToDays(long ticks)
		{
			double num = (ticks * 1.1574074074074074E-12);
			return num;
		}

		private static long ToTicks(System.DateTime datetime)
		{
			long ticks = datetime.Ticks;
			return ticks;
		}

		private static System.DateTime FromTicks(long ticks)
		{
			System.DateTime time = new System.DateTime(ticks);
			return time;
		}
	}
}
