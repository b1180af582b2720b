/*
 * Computes next cron run times and checks whether a given time is due. The public NextRunTime and
 * CheckCron methods turn either a whole expression or five separate fields into CronValues, cached
 * in a static Hashtable by expression text. GetNextRun copies a start time and moves it forward
 * through AdvanceMonth, AdvanceDay, AdvanceHour and AdvanceMinute in that order, each step moving
 * to the next allowed value of its field. A startup expression has no next run; instead it matches
 * a single time per process, through the static firstStartupCheck flag.
 */
namespace MelmeTro.SchedulerOps {
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;

	public class CronTrigger {
		private static CronValues GetCronValues(string expr) {
			if (VarUtils.IsNullOrEmpty(expr)) {
				throw new Exception("The cron expression must be specified.");
			}
			CronValues value = null;
			// The raw expression text is the key, so the same schedule written with different
			// spacing gets its own cache entry.
			if (cache.ContainsKey(expr)) {
				value = (CronValues)cache[expr];
			}
			else {
				value = new CronValues(expr);
				cache[expr] = value;
			}
			return value;
		}

		private static CronValues GetCronValues(string minutes, string hours, string daysOfMonth, string months, string daysOfWeek) {
			if ((((VarUtils.IsNullOrEmpty(minutes) || VarUtils.IsNullOrEmpty(hours)) || VarUtils.IsNullOrEmpty(daysOfMonth)) || VarUtils.IsNullOrEmpty(months)) || VarUtils.IsNullOrEmpty(daysOfWeek)) {
				throw new Exception("The minutes, hours, daysOfMonth, months and daysOfWeek fields must be specified.");
			}
			minutes = StringUtils.Trim(minutes);
			hours = StringUtils.Trim(hours);
			daysOfMonth = StringUtils.Trim(daysOfMonth);
			months = StringUtils.Trim(months);
			daysOfWeek = StringUtils.Trim(daysOfWeek);
			// Trimmed fields joined by single spaces form the key, so padded field values reuse
			// one entry.
			string key = string.Concat(new string[] { minutes, " ", hours, " ", daysOfMonth, " ", months, " ", daysOfWeek });
			CronValues value = null;
			if (cache.ContainsKey(key)) {
				value = (CronValues)cache[key];
			}
			else {
				value = new CronValues(minutes, hours, daysOfMonth, months, daysOfWeek);
				cache[key] = value;
			}
			return value;
		}

		private static bool Matches(CalendarValues time, CronValues cron) {
			// The flag is shared by all startup expressions, so only the first such check in the
			// process returns true.
			if (cron.IsStartup()) {
				if (firstStartupCheck) {
					firstStartupCheck = false;
					return true;
				}
				else {
					return false;
				}
			}
			// A time matches when the next run computed from one minute earlier is not later than
			// it. For example, at 10:05:30 with minute field 5, the next run from 10:04:30 is
			// 10:05:00, and the call returns true. GetNextRun works on a copy, and the second
			// AddMinutes restores the caller's object.
			time.AddMinutes(-1);
			CalendarValues next = GetNextRun(time, cron);
			time.AddMinutes(1);
			if ((next != null) && (time.CompareTo(next) != -1)) {
				return true;
			}
			else {
				return false;
			}
		}

		private static CalendarValues AdvanceMonth(CalendarValues time, CronValues cron, bool reset) {
			int[] months = cron.GetMonths();
			int month = time.GetMonth();
			int count = 0;
			while (true) {
				// months is indexed by month number 1 to 12, and a nonzero entry marks an allowed
				// month. count is the number of months skipped, wrapping from 12 to 1.
				if (months[month] == 0) {
					if (month == 12) {
						month = 1;
					}
					else {
						month++;
					}
					count++;
					continue;
				}
				// When months are skipped, the time first moves to day 1 at 00:00, so the earliest
				// moment of the target month is used. Nov 20 10:30 with only March allowed gives
				// count 4, then Mar 1 00:00.
				if ((count != 0) && reset) {
					time.AddDays(-time.GetDay() + 1);
					time.AddHours(-time.GetHour());
					time.AddMinutes(-time.GetMinute());
				}
				time.AddMonths(count);
				break;
			}
			return time;
		}

		private static CalendarValues AdvanceDay(CalendarValues time, CronValues cron, bool reset) {
			int[] daysOfMonth = cron.GetDaysOfMonth();
			int[] daysOfWeek = cron.GetDaysOfWeek();
			CalendarValues byDayOfMonth = null;
			CalendarValues byDayOfWeek = null;
			// The day-of-month search runs only when the array's last element is 0. The element
			// before it holds a month-end offset plus one, and the one before that holds a target
			// day for the nearest-weekday rule.
			if (daysOfMonth[daysOfMonth.Length - 1] == 0) {
				byDayOfMonth = new CalendarValues(time.ToDateTime());
				int lastDayOffset = daysOfMonth[daysOfMonth.Length - 2] - 1;
				int nearestWeekday = daysOfMonth[daysOfMonth.Length - 3];
				while (true) {
					int daysInMonth = byDayOfMonth.GetDaysInMonth();
					int day = byDayOfMonth.GetDay();
					int dayOfWeek = byDayOfMonth.GetDayOfWeek();
					if ((lastDayOffset > -1) && (nearestWeekday > 0)) {
						// For both rules together, a day matches when it is within two days of
						// month end, its weekday value is 1 to 5, and it is either weekday 5 or
						// the last day. For example, in a 30-day month that ends on weekday 7, day
						// 28 matches.
						if (((daysInMonth - day) <= 2) && (dayOfWeek >= 1) && (dayOfWeek <= 5) && ((dayOfWeek == 5) || (daysInMonth == day))) {
							break;
						}
					}
					else if (lastDayOffset > -1) {
						// The stored value counts back from the month end: with 30 days and a
						// stored 3, lastDayOffset is 2 and day 29 matches.
						if (day == ((daysInMonth - lastDayOffset) + 1)) {
							break;
						}
					}
					else if (nearestWeekday > 0) {
						// The target day itself matches if its weekday value is 1 to 5. Otherwise
						// weekday 1 matches a day after it, or the 3rd when the target is the 1st.
						// Weekday 5 matches a day before it, or the day two before month end when
						// the target is the last day.
						int diff = nearestWeekday - day;
						bool found = false;
						if ((diff <= 2) && (diff >= -2)) {
							if ((dayOfWeek >= 1) && (dayOfWeek <= 5) && (diff == 0)) {
								found = true;
							}
							else if ((dayOfWeek == 1) && (((diff == -2) && (day == 3)) || (diff == -1))) {
								found = true;
							}
							else if ((dayOfWeek == 5) && (((diff == 2) && (day == (daysInMonth - 2))) || (diff == 1))) {
								found = true;
							}
						}
						if (found) {
							break;
						}
					}
					else if (daysOfMonth[day] != 0) {
						break;
					}
					// Hour and minute are cleared only on the first step forward, so a later day
					// starts at 00:00 while an immediate match keeps the current time.
					if (reset) {
						byDayOfMonth.AddHours(-byDayOfMonth.GetHour());
						byDayOfMonth.AddMinutes(-byDayOfMonth.GetMinute());
						reset = false;
					}
					byDayOfMonth.AddDays(1);
					// After passing month end, AdvanceMonth without reset skips months that are
					// not allowed.
					if (day == daysInMonth) {
						byDayOfMonth = AdvanceMonth(byDayOfMonth, cron, false);
					}
				}
			}

			// The day-of-week search likewise runs only when the last element is 0. The element
			// before it is a weekday plus one, for a "last such weekday" match within the final
			// seven days, and the one before that is an occurrence compared with GetWeekOfMonth.
			if (daysOfWeek[daysOfWeek.Length - 1] == 0) {
				byDayOfWeek = new CalendarValues(time.ToDateTime());
				int lastDayOfWeek = daysOfWeek[daysOfWeek.Length - 2] - 1;
				int occurrence = daysOfWeek[daysOfWeek.Length - 3];
				while (true) {
					int daysInMonth = byDayOfWeek.GetDaysInMonth();
					int weekOfMonth = byDayOfWeek.GetWeekOfMonth();
					int dayOfWeek = byDayOfWeek.GetDayOfWeek();
					int day = byDayOfWeek.GetDay();
					if (lastDayOfWeek > -1) {
						if ((lastDayOfWeek == dayOfWeek) && ((daysInMonth - day) < 7)) {
							break;
						}
					}
					else if (occurrence > 0) {
						if ((occurrence == weekOfMonth) && (daysOfWeek[dayOfWeek] != 0)) {
							break;
						}
					}
					else if (daysOfWeek[dayOfWeek] != 0) {
						break;
					}
					if (reset) {
						byDayOfWeek.AddHours(-byDayOfWeek.GetHour());
						byDayOfWeek.AddMinutes(-byDayOfWeek.GetMinute());
						reset = false;
					}
					byDayOfWeek.AddDays(1);
					if (day == daysInMonth) {
						byDayOfWeek = AdvanceMonth(byDayOfWeek, cron, false);
					}
				}
			}
			if (byDayOfWeek == null) {
				return byDayOfMonth;
			}
			if (byDayOfMonth == null) {
				return byDayOfWeek;
			}
			// When both searches ran, the earlier date wins.
			if (byDayOfMonth.CompareTo(byDayOfWeek) > 0) {
				return byDayOfWeek;
			}
			return byDayOfMonth;
		}

		private static CalendarValues AdvanceHour(CalendarValues time, CronValues cron, bool reset) {
			int[] hours = cron.GetHours();
			int hour = time.GetHour();
			int count = 0;
			while (true) {
				if (hours[hour] == 0) {
					if (hour == 23) {
						hour = 0;
					}
					else {
						hour++;
					}
					count++;
					continue;
				}
				if ((count != 0) && reset) {
					time.AddMinutes(-time.GetMinute());
				}
				time.AddHours(count);
				// hour < count means the search wrapped past 23 into the next day. For example,
				// 22:10 with only hour 3 gives count 5, and AdvanceDay then rechecks the day.
				if (hour < count) {
					time = AdvanceDay(time, cron, false);
				}
				break;
			}
			return time;
		}

		private static CalendarValues AdvanceMinute(CalendarValues time, CronValues cron) {
			int[] minutes = cron.GetMinutes();
			int minute = time.GetMinute();
			int count = 0;
			while (true) {
				if (minutes[minute] == 0) {
					if (minute == 59) {
						minute = 0;
					}
					else {
						minute++;
					}
					count++;
					continue;
				}
				time.AddMinutes(count);
				// minute < count means the search wrapped past 59, so the hour has to be checked
				// again.
				if (minute < count) {
					time = AdvanceHour(time, cron, false);
				}
				break;
			}
			return time;
		}

		private static CalendarValues GetNextRun(CronValues cron) {
			return GetNextRun(new CalendarValues(), cron);
		}

		private static CalendarValues GetNextRun(CalendarValues time, CronValues cron) {
			CalendarValues next;
			if (cron.IsStartup()) {
				next = null;
			}
			else {
				// GetNextRun works on a copy, with seconds dropped and one minute added, so the
				// result falls strictly after the start minute: 10:04:30 starts the search at
				// 10:05:00.
				next = new CalendarValues(time.ToDateTime());
				next.AddSeconds(-next.GetSecond());
				next.AddMinutes(1);
				next = AdvanceMonth(next, cron, true);
				next = AdvanceDay(next, cron, true);
				next = AdvanceHour(next, cron, true);
				next = AdvanceMinute(next, cron);
			}
			return next;
		}

		public static System.DateTime NextRunTime(string expr) {
			CronValues cron = GetCronValues(expr);
			CalendarValues next = GetNextRun(cron);
			// 1970-01-01 00:00 is returned when there is no next run, as for startup expressions.
			return ((next != null) ? next.ToDateTime() : new CalendarValues(1970, 1, 1, 0, 0, 0).ToDateTime());
		}

		public static System.DateTime NextRunTime(System.DateTime dt, string expr) {
			CronValues cron = GetCronValues(expr);
			CalendarValues time = new CalendarValues(dt);
			CalendarValues next = GetNextRun(time, cron);
			return ((next != null) ? next.ToDateTime() : new CalendarValues(1970, 1, 1, 0, 0, 0).ToDateTime());
		}

		public static System.DateTime NextRunTime(string minutes, string hours, string daysOfMonth, string months, string daysOfWeek) {
			CronValues cron = GetCronValues(minutes, hours, daysOfMonth, months, daysOfWeek);
			CalendarValues next = GetNextRun(cron);
			return (next == null ? new CalendarValues(1970, 1, 1, 0, 0, 0).ToDateTime() : next.ToDateTime());
		}

		public static System.DateTime NextRunTime(System.DateTime dt, string minutes, string hours, string daysOfMonth, string months, string daysOfWeek) {
			CronValues cron = GetCronValues(minutes, hours, daysOfMonth, months, daysOfWeek);
			CalendarValues time = new CalendarValues(dt);
			CalendarValues next = GetNextRun(time, cron);
			return (next == null ? new CalendarValues(1970, 1, 1, 0, 0, 0).ToDateTime() : next.ToDateTime());
		}

		public static bool CheckCron(System.DateTime dt, string expr) {
			CronValues cron = GetCronValues(expr);
			CalendarValues time = new CalendarValues(dt);
			return Matches(time, cron);
		}

		public static bool CheckCron(System.DateTime dt, string minutes, string hours, string daysOfMonth, string months, string daysOfWeek) {
			CronValues cron = GetCronValues(minutes, hours, daysOfMonth, months, daysOfWeek);
			CalendarValues time = new CalendarValues(dt);
			return Matches(time, cron);
		}

		public static void Main(string[] args) {
			try {
			}
			catch (Exception exception) {
				Console.WriteLine(exception.ToString());
			}
		}

		/// <summary>
		/// Entries are only ever added, keyed by expression text, and shared by all callers.
		/// </summary>
		private static Hashtable cache = new Hashtable();
		private static bool firstStartupCheck = true;
	}
}
