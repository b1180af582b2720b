/*
 * A console entry point on the partial class that runs its constructors, date arithmetic,
 * comparison, formatting and parsing, and prints each result. Every step after the first line runs
 * inside one try block, so the first exception ends all remaining checks and only its message is
 * printed. Console.Read then waits for input.
 */
using System;

namespace MelmeTro.core {
    public partial class RSBDateTime {
        public static void Main(String[] args) {
            RSBDateTime test = Now();
            Console.Out.WriteLine(test.ToString());

            try {
                // The adds run in order from 2001-01-01 01:01:01: a year gives 2002-01-01, two
                // months give 2002-03-01, three days give 2002-03-04, and the time parts give
                // 05:06:07.007. Moving months before days matters because month lengths differ.
                RSBDateTime test2 = new RSBDateTime(2001, 01, 01, 01, 01, 01);

                test2.AddYears(1);
                test2.AddMonths(2);
                test2.AddDays(3);
                test2.AddHours(4);
                test2.AddMinutes(5);
                test2.AddSeconds(6);
                test2.AddMilliseconds(7);

                // The default format contains K, so ToString converts to UTC first. This value was
                // built with unspecified kind, so the conversion treats it as local time.
                Console.Out.WriteLine(test2.ToString());

                RSBDateTime test3 = Now();
                Console.Out.WriteLine(test2.CompareTo(test3));
                // 200 is inside the accepted 1..9999 range, so nothing is thrown. It is divisible
                // by 100 but not by 400, so it is not a leap year, while 2004 is.
                Console.Out.WriteLine("Leap year 200: " + IsLeapYear(200));
                Console.Out.WriteLine("Leap year 2004: " + IsLeapYear(2004));
                Console.Out.WriteLine("Long date: " + test2.ToLongDate());
                Console.Out.WriteLine("Short date: " + test2.ToShortDate());
                Console.Out.WriteLine("Long time: " + test2.ToLongTime());
                Console.Out.WriteLine("Short time: " + test2.ToShortTime());

                RSBDateTime test4 = new RSBDateTime(2001, 01, 01, 01, 01, 01);
                RSBDateTime test5 = new RSBDateTime(2001, 01, 01, 01, 01, 01);

                Console.Out.WriteLine(test4.CompareTo(test5));
                Console.Out.WriteLine(test4.Equals(test5));

                test5 = new RSBDateTime(2001, 01, 04, 02, 03, 05);
                // Between subtracts the argument from this object. 01-01 01:01:01 minus 01-04
                // 02:03:05 is minus 3 days 1 hour 2 minutes 4 seconds, which is -262924 seconds,
                // truncated toward zero by the cast.
                Console.Out.WriteLine("Between: " + test4.Between(test5, RSBDateTime.SECOND));
                Console.Out.WriteLine("d MMMM yy: " + test5.ToString("d MMMM yy"));
                Console.Out.WriteLine("ddmmmy: " + test5.ToString("ddmmmy"));
                Console.Out.WriteLine("d/M/y hh:mm.ss: " + test5.ToString("d/M/y hh:mm.ss"));
                Console.Out.WriteLine("dd/mm-mmm-y: " + test5.ToString("dd/mm-mmm-y"));
                Console.Out.WriteLine("dd/m/yyyy h:m:s: " + test5.ToString("dd/m/yyyy h:m:s"));
                Console.Out.WriteLine("MM-dd-y hh.m.s: " + test5.ToString("MM-dd-y hh.m.s"));
                Console.Out.WriteLine("M/d/y HH:mm:ss.SSS: " + test5.ToString("M/d/y HH:mm:ss.SSS"));
                // Any format whose lowercase form contains z, or that contains K, is written in
                // UTC. That covers this line and the ones with Z or K below.
                Console.Out.WriteLine("HH:mm:ssZ: " + test5.ToString("HH:mm:ssZ"));
                Console.Out.WriteLine("yyyyMMdd hh:mm:ssZ: " + test5.ToString("yyyyMMdd hh:mm:ssZ"));
                Console.Out.WriteLine("s:m:h H:h:m M-d-y: " + test5.ToString("s:m:h H:h:m M-d-y"));
                Console.Out.WriteLine("K: " + test5.ToString("K"));
                Console.Out.WriteLine("s:m:h M/d/y h s m: " + test5.ToString("s:m:h M/d/y h s m"));
                Console.Out.WriteLine("yyyy-MM-dd hh:mm:ss.FFF: " + test5.ToString("yyyy-MM-dd hh:mm:ss.FFF"));
                // These lines format test, which holds the current time, and not test5.
                Console.Out.WriteLine("yyyy-MM-ddTHH:mm:ss.FFF: " + test.ToString("yyyy-MM-ddTHH:mm:ss.FFF"));
                Console.Out.WriteLine("yyyy-MM-ddTHH:mm:ss.FFFZ: " + test.ToString("yyyy-MM-ddTHH:mm:ss.FFFZ"));
                Console.Out.WriteLine("yyyy-MM-ddTHH:mm:ss.FFFK: " + test.ToString("yyyy-MM-ddTHH:mm:ss.FFFK"));
                Console.Out.WriteLine("dddd, MMMM dd, yyyy: " + test.ToString("dddd, MMMM dd, yyyy"));
                Console.Out.WriteLine("h:mm tt: " + test.ToString("h:mm tt"));
                Console.Out.WriteLine("MMM d, yyyy HH:mm:ss: " + test5.ToString("MMM d, yyyy HH:mm:ss"));

                Int64 test6 = 129300428476875000L;
                // With isFileTime true, the value is read as a Windows file time through
                // FromFileTime and stored converted to UTC.
                RSBDateTime d4 = new RSBDateTime(test6, true);

                Console.Out.WriteLine("File time: " + d4.ToString("yyyyMMddhhmmss"));

                // ms holds the DateTime ticks, not milliseconds. It round-trips through the ticks
                // constructor, and Equals compares the two values.
                long ms = test5.GetTicks();
                Console.Out.WriteLine("Ticks: " + ms);

                RSBDateTime d2 = new RSBDateTime(ms);
                Console.Out.WriteLine(d2.ToString() + " equals: " + test5.Equals(d2));
                Console.Out.WriteLine("Year: " + d2.GetYear());
                Console.Out.WriteLine("Month: " + d2.GetMonth());
                Console.Out.WriteLine("Day: " + d2.GetDay());

                Console.Out.WriteLine("Day of week: " + d2.GetDayOfWeek());
                Console.Out.WriteLine("Day of year: " + d2.GetDayOfYear());

                Console.Out.WriteLine("Hour: " + d2.GetHour());
                Console.Out.WriteLine("Minute: " + d2.GetMinute());
                Console.Out.WriteLine("Second: " + d2.GetSecond());
                Console.Out.WriteLine("Millisecond: " + d2.GetMillisecond());

                RSBDateTime res;

                // Before ParseExact, trimTrailingZ turns the trailing Z into +00:00. The -05:00
                // input on the next call keeps its suffix unchanged.
                res = Parse("2011-07-13T19:00:00.000Z", "yyyy-MM-ddTHH:mm:ss.FFF-05:00");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-ddTHH:mm:ss.FFFK"));

                res = Parse("2011-07-13T19:00:00.000-05:00", "yyyy-MM-ddTHH:mm:ss.FFFZ");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-ddTHH:mm:ss.FFFZ"));

                // Because the zzz offset is parsed and no styles are passed, ParseExact returns
                // the instant converted to local time. The output format has no z or K, so it
                // prints that local time.
                res = Parse("2011-07-18T19:00:00.000-04:00", "yyyy-MM-ddTHH:mm:ss.FFFzzz");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-dd HH:mm:ss"));

                res = Parse("2011-07-13T19:00:00.000-07:00", "yyyy-MM-ddTHH:mm:ss.FFFK");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFK"));

                res = Parse("2011-07-13T19:00:00.000+06:00", "yyyy-MM-ddTHH:mm:ss.FFFK");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFK"));

                // Seven fraction digits match FFFFFFF, and the Z, rewritten to +00:00, is read by
                // K.
                res = Parse("2011-06-29T18:03:28.9022697Z", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK");
                Console.Out.WriteLine("Parsing: " + res.ToString("yyyy-MM-dd HH:mm:ss.FFF"));

                // No offset is present, so the result has unspecified kind. The K in the output
                // format then makes the UTC conversion treat it as local time.
                res = Parse("13 Jul 2011 19:00:00", "dd MMM yyyy HH:mm:ss");
                Console.Out.WriteLine("Parsing: " + res.ToString("dd MMM yyyy HH:mm:ss K"));

                // Parse without a format tries DateTime.Parse with the invariant culture first.
                // Only on failure does it try a positive numeric file time, then each entry of
                // possibleDateFormats in order.
                res = Parse("2011-07-13T19:00:00.000Z");
                Console.Out.WriteLine("Warning: " + res.ToString("yyyy-MM-dd HH:mm"));

                res = Parse("Wed, 13 Jul 2011 19:00:00.000");
                Console.Out.WriteLine("Parse: " + res.ToString("yyyy-MM-ddTHH:mm:ss.FFF"));

                res = Parse("2011-07-18T19:00:00.000-04:00");
                Console.Out.WriteLine("Parse: " + res.ToString("ddd, dd MMM yyyy HH:mm:ss.FFFK"));

                res = Parse(@"Thu, 07 Jul 2011 19:10:19 GMT");
                // Passing true forces UTC output even when the format has no z or K.
                Console.Out.WriteLine(@"Warning: " + res.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFK", true));

                res = Parse(@"Wed, 13 Jul 2011 19:00:00 GMT");
                Console.Out.WriteLine(@"Parse: " + res.ToString("yyyy-MM-ddTHH:mm:ss.FFFK"));

                res = Parse(@"2011-06-29T18:03:28.9022697Z");
                Console.Out.WriteLine(@"Parse: " + res.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK"));

                res = Parse("2011-07-13 19:00:00");
                Console.Out.WriteLine(@"Parse: " + res.ToString("dd MMM yyyy HH:mm:ss"));
            } catch (Exception e) {
                Console.Out.WriteLine(e.Message);

            }

            Console.Read();
        }
    }
}
