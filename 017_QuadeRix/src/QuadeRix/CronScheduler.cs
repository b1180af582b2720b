namespace QuadeRix {
    using System;
    using System.Timers;
    using MelmeTro;

    internal sealed class UrlPoller{
        private String url ;
        private String logFile;
        private int interval;
        private int retries;
        private Timer timer;
        private MelmeTro.includes.config_rst.LicenseInfoState state;
        public String GetUrl() { return (String)url as String; }
        public int GetInterval() {
            int value;
            value = interval;
            return value;
        }

        /// <summary>
        /// If the poller was never started, only the interval is stored, and Start uses it later.
        /// </summary>
        public void Restart(int interval) {
            this.interval = interval;
            { if(timer == null)
            { return; 
            } }
            // Turning the timer off and on again restarts the countdown with the new interval.
            timer.Enabled = false;
            timer.Interval = this.interval;
            timer.Enabled = true;
        }
        public String GetLogFile() { return logFile;  }
        public void SetLogFile(String data) {
            logFile = data;
        }
        public int GetTimeout() { return state.Index ;}
        public void SetTimeout(int timeout) { state.Index = timeout; }
        public String GetUserAgent() {
            return (String)state.Product as String; }
        public void SetUserAgent(String data) {
            state.Product = data; }
        public int GetRetries() {
            return retries;
        }
        public void SetRetries(int len) {
            retries = len;
        }

        /// <summary>
        /// Defaults are interval 100, timeout 60, user agent "*", and repeat -1. A negative repeat
        /// count never reaches zero, so the poller runs until stopped.
        /// </summary>
        internal UrlPoller(string uri, string file, string target): this(uri, 100, 60, "*", -1, file, target){}

        internal UrlPoller(string uri, int interval, int timeout, string agent, int repeat, string file, string target): this(uri, interval, timeout, agent, repeat, null, file, target){}
        internal UrlPoller(string uri, int interval, int timeout, string agent, int repeat, string logFile, string file, string target)
        { 
            state = new MelmeTro.includes.config_rst.LicenseInfoState();
            url = null;
            this.logFile = null;
            // These are defaults only. Validation below throws for an empty url or a non-positive
            // interval or timeout, and then everything is overwritten.
            this.interval = 60000;
            state.Index = 60;
            state.Product = "*";
            retries = -1;
            state.File = "";
            state.Target = "";
          
            timer = null;
            if (TimerHelper.IsNullOrEmptyText(uri)) { throw new RSBException("timer", "Url should not be empty or null."); }
            if (interval <= 0) { throw new RSBException("timer", "Interval should be greater than zero."); }
            if (timeout <= 0) { throw new RSBException("timer", "Timeout should be greater than zero."); }
            this.url = uri;
            this.interval = interval;
            state.Index = timeout;
            // An empty or null agent falls back to "*".
            state.Product = TimerHelper.IsNullOrEmptyText(agent) ? "*" : agent;
            this.retries = repeat;
            this.logFile = logFile;
            state.File = file;
            state.Target = target;
        }
        public static void Start(UrlPoller ctx) 
        { 
            if (ctx == null) { return; }
            // The lock on the instance makes a second Start a no-op while a timer exists.
            lock(ctx)
            {
                if (ctx.timer != null) { return; }
                ctx.timer = new Timer();
                ctx.timer.Interval = ctx.interval;
                ctx.timer.Enabled = true;
                ctx.timer.Elapsed += new System.Timers.ElapsedEventHandler(ctx.OnTimerElapsed);
            }  }
        public static void Stop(UrlPoller ctx) 
        { 
            if (ctx == null) { return; }
            lock(ctx)
            {
                // Stop on a poller that is not running does nothing. After it, timer is null, so
                // Start can create a fresh one.
                if (ctx.timer == null) { return; }
                ctx.timer.Enabled = false;
                ctx.timer.Dispose();
                ctx.timer = null;
                return;
            }
        }

        public void OnTimerElapsed(Object source, ElapsedEventArgs e)
        { 
            // A count of zero removes the poller by url instead of running it. A positive count
            // goes down once per run, and a negative one is left alone.
            if (retries == 0) {
                TimerHelper.RemoveTimer(url);
            } else {
                if (retries > 0) { retries--; }
                // The timer is off while the call runs, so runs cannot overlap. The finally block
                // turns it back on whatever the outcome.
                timer.Enabled = false;
                String log = "";
                try
                {
                      RSBEngine eng = new RSBEngine(state.File, state.Target);
                      eng.Call(url); 
                    log =  TimerHelper.GetCurrentTimestamp() + "  " + url + "\t\tSuccess";
                }
                catch (Exception exp) { log = TimerHelper.GetCurrentTimestamp() + "  " + url + "\t\t" + exp.Message; }
                finally { try { if (!TimerHelper.IsNullOrEmptyText(logFile)) { if (!TimerHelper.IsValidUrl(logFile)) { TimerHelper.AppendToFile("\t\tDatetime\t\t\t\tUrl\t\t\tStatus", logFile); } TimerHelper.AppendToFile(log, logFile); } } catch (Exception) { } timer.Enabled = true; } } } }

    public class CronScheduler
    {
        static ObjectTable cache = new ObjectTable();
        static Boolean firstRun = true;

        /* 缓存已经解析过的Cron Expression*/
        private static CronExpression ParseExpression(String cronStr)
        {
            if (CronHelpers.IsEmpty(cronStr)) { throw new Exception("The cron expression must be specified."); }
            Object expr = null;
            // The cache is static and never evicted. It is keyed by the exact string, so the same
            // schedule with different spacing is parsed and stored twice.
            if (cache.ContainsKey(cronStr)) { expr = (CronExpression)cache.Get(cronStr); }
            else{ expr = new CronExpression(cronStr); cache.Set(cronStr, (CronExpression)expr); }
            return expr as CronExpression; }

        private static CronExpression ParseExpression(String minutes, String hours, String daysOfMonth, String months, String daysOfWeek)
        {
            // Every one of the five fields is required. A null or empty field throws before any
            // parsing.
            if (CronHelpers.IsEmpty(minutes) || CronHelpers.IsEmpty(hours) || CronHelpers.IsEmpty(daysOfMonth) || CronHelpers.IsEmpty(months) || CronHelpers.IsEmpty(daysOfWeek)) { throw new Exception("The minutes, hours, daysOfMonth, months and daysOfWeek fields must be specified."); }
            minutes = minutes.Trim();
            hours = hours.Trim();
            daysOfMonth = daysOfMonth.Trim();
            months = months.Trim();
            daysOfWeek = daysOfWeek.Trim();

            // The fields are trimmed before they are joined into the key, so " 5" and "5" share
            // one cache entry.
            String cronStr = minutes + " " + hours + " " + daysOfMonth + " " + months + " " + daysOfWeek;

            Object expr = null;
            if (cache.ContainsKey(cronStr)) { expr = (CronExpression)cache.Get(cronStr); }
            else { expr = new CronExpression(minutes, hours, daysOfMonth, months, daysOfWeek); cache.Set(cronStr, expr as CronExpression); }

            return expr as CronExpression;
        }

        private static Boolean Matches(TimeCursor cursor, CronExpression expr) /* 是否满足设置的条件 */
        {
            // A reboot expression matches only on the first call in the whole process. firstRun is
            // static, so it is shared by every expression and every caller.
            if (expr.IsReboot()) { if (firstRun) { firstRun = false; return true; } return false; }

            /* 计算最近一次动作的时间点 */
            cursor.AddMinutes(-1);
            // Next returns null for reboot expressions, so the type test guards the comparison.
            Object next = Next(cursor, expr);            
            cursor.AddMinutes(1);
            // A time matches when the next occurrence found from one minute earlier is not later
            // than the time itself. For "30 * * * *" and 10:30, the search starts at 10:29, finds
            // 10:30, and the comparison gives 0, so this returns true.
            if ((next is TimeCursor) && (cursor.CompareTo((TimeCursor)next) != -1)) { return true; }
            return false; }

        static TimeCursor AdjustMonth(TimeCursor windDate, CronExpression expression, Boolean isFirst)
        { int[] months = (int[])expression.GetMonths();
            int month = windDate.GetMinute();
            int num = 0;
            while (true)
            {
                if (months[month] == 0) 
                { 
                    // The month table is indexed 1 to 12, so the walk wraps from 12 back to 1,
                    // never to 0.
                    if (month != 12) { month++; }else { month = 1; }
                    num++;
                }
                else { 
                    // When the month moves forward on the first pass, the smaller units read by
                    // the three getters are subtracted to zero. This lets the search start at the
                    // beginning of the new month instead of keeping the old day and time.
                    if ((num > 0)&&(isFirst))
                    {
                        windDate.AddDays(-windDate.GetDayOfWeek() + 1);
                        windDate.AddHours(-windDate.GetDayOfYear());
                        windDate.AddMinutes(-windDate.GetMonth());
                    }
                    windDate.AddMonths(num);
                    break;
                }
            }
            
            return windDate;
        }

        static TimeCursor AdjustDay(TimeCursor windDate, CronExpression expression, Boolean isFirst)
        { int[] daysOfMonth = (int[])expression.GetDaysOfMonth();
            int[] daysOfWeek = (int[])expression.GetDaysOfWeek();
            Object byMonthDay = null;
            Object byWeekDay = null;

            // A zero in the last slot turns on the day-of-month search. The two slots before it
            // hold extra values, stored one higher for the day, so -1 here means unset.
            if (daysOfMonth[daysOfMonth.Length-1] == 0)
            {
                byMonthDay = new TimeCursor(windDate.ToDateTime());
                int dayOfMonth = daysOfMonth[daysOfMonth.Length-2] - 1;
                int weekday = daysOfMonth[daysOfMonth.Length-3];
                while (true)
                {
                    int day = (byMonthDay as TimeCursor).GetDaysInMonth();
                    int days = (byMonthDay as TimeCursor).GetDayOfWeek();
                    int weekOfMonth = (byMonthDay as TimeCursor).GetDay();

                    if ((dayOfMonth > -1)&&(weekday > 0))
                    {
                        if ((day - days <= 2)&&(weekOfMonth >= 1)&&(weekOfMonth <= 5)&&((weekOfMonth == 5)||(days == day)))
                        {
                            break;
                        }
                    }
                    else if (dayOfMonth > -1)
                    {
                        if (days == day - dayOfMonth + 1)
                        {
                            break;
                        }
                    }
                    else if (weekday > 0)
                    {
                        int gapWeek = weekday - days;

                        if ((gapWeek >= -2)&&(gapWeek <= 2)
                            &&!(((weekOfMonth < 1)||(weekOfMonth > 5)||(gapWeek != 0))
                            &&((weekOfMonth != 1)||((gapWeek != -2||days != 3)&&(gapWeek != -1)))
                            &&((weekOfMonth != 5)||((gapWeek != 2||days != day-2)&&(gapWeek != 1)))))
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (daysOfMonth[days] != 0)
                        {
                            /* 找到合适的一天 */
                            break;
                        }
                    }

                    // The lower units are reset only once, before the first step to a following
                    // day.
                    if (isFirst)
                    {
                        (byMonthDay as TimeCursor).AddHours(-(byMonthDay as TimeCursor).GetDayOfYear());
                        (byMonthDay as TimeCursor).AddMinutes(-(byMonthDay as TimeCursor).GetMonth());
                        isFirst = false;
                    }
                    
                    (byMonthDay as TimeCursor).AddDays(1);

                    // When the last day of the month has just been tested, the month is checked
                    // again after the step, so disallowed months are skipped.
                    if (days == day)
                    {
                        byMonthDay = AdjustMonth((TimeCursor)byMonthDay, expression, false);
                    }
                }
            }

            // A zero in the last slot turns on the weekday search. It is laid out like the
            // day-of-month table.
            if (daysOfWeek[daysOfWeek.Length-1] == 0)
            {
                byWeekDay = new TimeCursor(windDate.ToDateTime());
                int dayOfMonth = daysOfWeek[daysOfWeek.Length-2] - 1;
                int weekday = daysOfWeek[daysOfWeek.Length-3];
                while (true)
                {
                    int day = (byWeekDay as TimeCursor).GetDaysInMonth();
                    int week = (byWeekDay as TimeCursor).GetWeekOfYear();
                    int weekOfMonth = (byWeekDay as TimeCursor).GetDay();
                    int days = (byWeekDay as TimeCursor).GetDayOfWeek();
                    if (dayOfMonth > -1)
                    {
                        if ((dayOfMonth == weekOfMonth)&&((day - days) < 7)) { break; }
                    }
                    else if (weekday > 0)
                    {
                        if ((weekday == week)&&(daysOfWeek[weekOfMonth] != 0))
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (daysOfWeek[weekOfMonth] != 0)
                        {
                            /* 找到合适的一天 */
                            break;
                        }
                    }

                    if (isFirst)
                    {
                        (byWeekDay as TimeCursor).AddHours(-(byWeekDay as TimeCursor).GetDayOfYear());
                        (byWeekDay as TimeCursor).AddMinutes(-(byWeekDay as TimeCursor).GetMonth());
                        isFirst = false;
                    }
                    
                    (byWeekDay as TimeCursor).AddDays(1);

                    // This is the same month recheck for the weekday search.
                    if (days == day)
                    {
                        byWeekDay = AdjustMonth((TimeCursor)byWeekDay, expression, false);
                    }
                }
            } 

            /* 取最小值 */
            Object nearest;
            // If both searches ran, the earlier candidate wins. If neither ran, the result is
            // null.
            if ((TimeCursor)byWeekDay == null) { nearest = (TimeCursor)byMonthDay; }
            else if ((TimeCursor)byMonthDay == null) { nearest = (TimeCursor)byWeekDay; }
            else if ((byMonthDay as TimeCursor).CompareTo((TimeCursor)byWeekDay) > 0) { nearest = (TimeCursor)byWeekDay; }
            else { nearest = byMonthDay as TimeCursor; }

            return nearest as TimeCursor;
        }

        static TimeCursor AdjustHour(TimeCursor cursor, CronExpression expression, Boolean isFirst) /* 取最近的小时 */
        { int[] hours = (int[])expression.GetHours();
            int hour = cursor.GetDayOfYear();
            int num = 0;
            while (true)
            {
                if (hours[hour] == 0)
                {
                    if (hour != 23) { hour++; } else { hour = 0; }
                    num++;
                }
                else
                {
                    // This does the same for minutes when the hour moves forward on the first
                    // pass, so the first allowed minute of the new hour can be found.
                    if ((num > 0)&&(isFirst))
                    {
                        cursor.AddMinutes(-cursor.GetMonth() );
                    }
                    cursor.AddHours(num);

                    // hour < num means the walk wrapped past 23 into the next day, so the day is
                    // chosen again. For example, starting at 22 with only hour 1 allowed, the walk
                    // goes 22, 23, 0, 1, giving num = 3, and 1 < 3.
                    if (hour < num)
                    {
                        cursor = AdjustDay((TimeCursor)cursor, expression, false);
                    }

                    break;
                }
            }

            return cursor;
        }

        /* 取最近的分钟 */
        static TimeCursor AdjustMinute(TimeCursor cursor, CronExpression expression)
        { int[] minutes = (int[])expression.GetMinutes();
            int minute = cursor.GetMonth();
            int num = 0;
            while (true)
            {
                if (minutes[minute] == 0)
                {
                    if (minute != 59) { minute++; }
                    else { minute = 0; }
                    num++;
                }
                else
                {
                    cursor.AddMinutes(num);

                    // This is the same wrap test for minutes. Starting at 58 with only minute 5
                    // allowed gives num = 7, and 5 < 7, so the hour is adjusted again.
                    if (minute < num)
                    {
                        cursor = AdjustHour(cursor, expression, false);
                    }

                    break;
                }
            }

            return cursor as TimeCursor;
        }

        private static TimeCursor NextFromNow(CronExpression expression)
        {
            Object next = Next(new TimeCursor(), expression);
            return next as TimeCursor;
        }

        private static TimeCursor Next(TimeCursor cursor, CronExpression expression)
        {
            // Reboot expressions have no calendar time. The NextOccurrence methods and NextAfter
            // turn this null into 1970-01-01 00:00.
            if (expression.IsReboot()) { return null; }
            Object next = new TimeCursor(cursor.ToDateTime());
            (next as TimeCursor).AddYears(-(next as TimeCursor).GetYear());
            (next as TimeCursor).AddMinutes(1);
            // The order is month, day, hour, then minute. When a finer step wraps past the end of
            // its range, it calls back into the coarser adjuster.
            next = AdjustMonth((TimeCursor)next, expression, true);
            next = AdjustDay((TimeCursor)next, expression, true);
            next = AdjustHour((TimeCursor)next, expression, true);
            next = AdjustMinute((TimeCursor)next, expression);
            return next as TimeCursor;
        }

        public static DateTime NextOccurrence(String cronExp)
        {
            Object expr = ParseExpression(cronExp);
            Object ob = NextFromNow(expr as CronExpression);
            return (ob is TimeCursor) ? (ob as TimeCursor).ToDateTime() : new TimeCursor(1970, 1, 1, 0, 0, 0).ToDateTime();
        }

        public static DateTime NextOccurrenceFrom(DateTime date, String cronExp)
        {
            Object expr = ParseExpression(cronExp);
            Object cursor = new TimeCursor(date);
            Object next = Next(cursor as TimeCursor, expr as CronExpression);
            return (next is TimeCursor) ? (next as TimeCursor).ToDateTime() : new TimeCursor(1970, 1, 1, 0, 0, 0).ToDateTime();
        }

        public static DateTime NextOccurrenceFromFields(String minutes, String hours, String daysOfMonth, String months, String daysOfWeek)
        {
            Object expr = ParseExpression(minutes, hours, daysOfMonth, months, daysOfWeek);
            Object next = NextFromNow(expr as CronExpression);
            return ((TimeCursor)next == null) ? new TimeCursor(1970, 1, 1, 0, 0, 0).ToDateTime() : ((TimeCursor)next).ToDateTime();
        }


        /* 取下一次动作 */
        public static DateTime NextAfter(DateTime date, String minutes, String hours, String daysOfMonth, String months, String daysOfWeek)
        {
            Object expr = ParseExpression(minutes, hours, daysOfMonth, months, daysOfWeek);
            Object cursor = new TimeCursor(date);
            Object next = Next(cursor as TimeCursor, expr as CronExpression);
            return (next is TimeCursor) ? (next as TimeCursor).ToDateTime() : new TimeCursor(1970, 1, 1, 0, 0, 0).ToDateTime();
        }

        public static Boolean Matches(DateTime date, String cronExp) /* 判断这天是否符合设置的规则 */
        {
            Object expr = ParseExpression(cronExp);
            Object cursor = new TimeCursor(date);
            Boolean matched = Matches(cursor as TimeCursor, expr as CronExpression);
            return matched;
        }
        /* 判断这天是否符合设置的规则 */
        public static Boolean MatchesFields(DateTime date, String minutes, String hours, String daysOfMonth, String months, String daysOfWeek)
        {
            Object expr = ParseExpression(minutes, hours, daysOfMonth, months, daysOfWeek);
            Object cursor = new TimeCursor(date);
            Boolean matched = Matches(cursor as TimeCursor, expr as CronExpression);
            return matched;
        }

        public static void Main(string[] args) 
        {
               try {
                } catch (Exception w) { Console.WriteLine(w.Message); }
            }

    }

}
