/*
 * Implements the sheet functions TYPE, NOW, DATE, DAYS360, DATEVALUE, YEAR, MONTH, DAY, HOUR,
 * MINUTE, Second, EDATE, EOMONTH, TIME, TIMEVALUE, TODAY, WEEKDAY, WEEKNUM, ABS, ACOS, ACOSH,
 * ASIN, ASINH, ATAN, ATAN2, ATANH, AVERAGE, CEILING, COMBIN, COS, COSH, DEGREES, EVEN, EXP, FACT,
 * FACTDOUBLE, FLOOR and GCD as ArgFunction subclasses. Each Evaluate takes its arguments as an
 * object array plus ScanOptions, converts them through StringUtil calls that fill one-element
 * arrays, and reads the converted value from element 0. A failed conversion or an out-of-range
 * input returns one of the ErrorValue members instead of throwing. Several date functions share
 * the static DateCalculator.cur, so each one calls SetDate or SetDateTimeParts before reading from
 * it, and the state it leaves behind is what the next caller overwrites.
 */
using System;

namespace App.Metadata
{
	/// <summary>
	/// Sheet func: TYPE.
	/// </summary>
	internal sealed class TypeFunction : ArgFunction
	{
		public override string GetName()
		{
			return "TYPE";
		}
		/// <summary>
		/// The tests run in a fixed order and stop at the first match, so a value for which
		/// StringUtil.ut holds yields 1 even if it is also a string. Strings yield 2, bools 4,
		/// ErrorValue 16 and ValueGrid 64, and any other type yields ErrorValue.k.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			object o = q[0];
			if( StringUtil.ut( o ) ) {
				return 1d;
			}
			else if( o is string ) {
				return 2d;
			}
			else if( o is bool ) {
				return 4d;
			}
			else if( o is ErrorValue ) {
				return 16d;
			}
			else if( o is ValueGrid ) {
				return 64d;
			}
			else {
				return ErrorValue.k;
			}
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
	}

	/// <summary>
	/// Sheet func: NOW.
	/// </summary>
	internal sealed class NowFunction : ArgFunction
	{
		public override string GetName()
		{
			return "NOW";
		}
		/// <summary>
		/// The result comes straight from DateCalculator.GetNow and does not go through the shared
		/// calculator instance.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			return DateCalculator.GetNow();
		}
		public override int GetMinArgs()
		{
			return 0;
		}
		public override int GetMaxArgs()
		{
			return 0;
		}
		public override bool IsArrayFormula()
		{
			return true;
		}
	}

	/// <summary>
	/// Sheet func: DATE.
	/// </summary>
	internal sealed class DateFunction : ArgFunction
	{
		/// <summary>
		/// The three arguments are year, month and day in that order, and any that fails conversion
		/// makes the result ErrorValue.k.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] year = new double[1];
			double[] month = new double[1];
			double[] day = new double[1];

			if( !StringUtil.f( q[0], year, u.GetSkipHeader() )
					|| !StringUtil.f( q[1], month, u.GetSkipHeader() )
					|| !StringUtil.f( q[2], day, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			// The range check runs before the two-digit adjustment, so the accepted raw years are
			// 0 to 9999.
			if( year[0] < 0 || year[0] > 9999 ) {
				return ErrorValue.o;
			}

			// Years 0 to 99 are read as 1900 to 1999, so 5 becomes 1905, while 100 stays year 100.
			// Example: DATE(2024, 14, 1) starts at 1 January 2024 and adds 13 months, which gives
			// 1 February 2025.
			if( year[0] >= 0 && year[0] <= 99 ) {
				year[0] = year[0] + 1900;
			}

			// The casts truncate fractional parts. Month and day are applied as offsets from the
			// first of January, so a month outside 1 to 12 or a day beyond the month rolls over.
			return new DateTime( (int)year[0], 1, 1 ).AddMonths( (int)month[0] - 1 ).AddDays( (int)day[0] - 1 );
		}
		public override int GetMinArgs()
		{
			return 3;
		}
		public override int GetMaxArgs()
		{
			return 3;
		}
		public override string GetName()
		{
			return "DATE";
		}
	}

	/// <summary>
	/// Sheet func: DAYS360.
	/// </summary>
	internal sealed class Days360Function : ArgFunction
	{
		public override bool AcceptsCount( int q )
		{
			return q == 2;
		}
		/// <summary>
		/// Computes the day difference on a 30-day-month, 360-day-year basis from the calendar
		/// parts of the two dates. The optional third argument selects the European rule when true,
		/// and when it is absent it stays false, which selects the US rule.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] sd = new DateTime[1];
			DateTime[] ed = new DateTime[1];

			if( !StringUtil.J( q[0], sd, u.GetSkipHeader(), true )
					|| !StringUtil.J( q[1], ed, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			bool[] m = new bool[1];
			if( q.Length > 2 ) {
				if( !StringUtil.Y( q[2], m, u.GetSkipHeader() ) ) {
					return ErrorValue.k;
				}
			}

			int sy, smm, sdd;
			int ey, emm, edd;

			// The shared calculator is loaded first with the start date and then with the end
			// date, so each date's parts must be read before the next SetDate replaces them.
			DateCalculator c = DateCalculator.cur;

			c.SetDate( sd[0] );
			sy = c.GetYear();
			smm = c.GetMonth();
			sdd = c.GetDay();

			c.SetDate( ed[0] );
			ey = c.GetYear();
			emm = c.GetMonth();
			edd = c.GetDay();

			if( m[0] ) {					// European method
				if( edd == 31 ) {
					edd = 30;
				}
				if( sdd == 31 ) {
					sdd = 30;
				}
			}
			else {						// US method
				// The start day is clamped before the end day is tested, because the end-day rule
				// checks the adjusted start day.
				if( sdd == 31 ) {
					sdd = 30;
				}
				// Example: from 15 January to 31 March, the end becomes 1 April, giving (4 − 1) ×
				// 30 + (1 − 15) = 76. From 30 January to 31 March the end becomes 30 March, giving
				// 60. An end of 31 December moves to 1 January of the next year.
				if( edd == 31 ) {
					if( sdd >= 30 ) {
						edd = 30;
					}
					else {
						edd = 1;
						++emm;
						if( emm > 12 ) {
							emm = 1;
							++ey;
						}
					}
				}
			}

			// Whole months count as 30 days each and are combined with the signed day difference.
			// The result is negative when the end date comes before the start date.
			return ((ey - sy) * 12 + (emm - smm)) * 30 + (edd - sdd);
		}
		public override int GetMinArgs()
		{
			return 3;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "DAYS360";
		}
	}

	/// <summary>
	/// Sheet func: DATEVALUE.
	/// </summary>
	internal sealed class DateValueFunction : ArgFunction
	{
		/// <summary>
		/// Rejects an argument whose StringUtil.uI text is empty before trying any date conversion.
		/// Otherwise it converts the argument to a DateTime and then converts that DateTime to a
		/// double, which is the value returned.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			string sv = StringUtil.uI( q[0] );
			DateTime[] d = new DateTime[1];
			double[] v = new double[1];

			if( sv.Length == 0 ) {
				return ErrorValue.k;
			}

			if( !StringUtil.J( q[0], d, u.GetSkipHeader(), true )
					|| !StringUtil.f( d[0], v, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return v[0];
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "DATEVALUE";
		}
	}

	/// <summary>
	/// Sheet func: YEAR.
	/// </summary>
	internal sealed class YearFunction : ArgFunction
	{
		/// <summary>
		/// YEAR, MONTH, DAY, HOUR, MINUTE and Second all follow this pattern: convert the single
		/// argument to a DateTime, then return one component as a boxed int instead of a double.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Year;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "YEAR";
		}
	}

	/// <summary>
	/// Sheet func: MONTH.
	/// </summary>
	internal sealed class MonthFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Month;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "MONTH";
		}
	}

	/// <summary>
	/// Sheet func: DAY.
	/// </summary>
	internal sealed class DayFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Day;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "DAY";
		}
	}

	/// <summary>
	/// Sheet func: HOUR.
	/// </summary>
	internal sealed class HourFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Hour;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "HOUR";
		}
	}

	/// <summary>
	/// Sheet func: MINUTE.
	/// </summary>
	internal sealed class MinuteFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Minute;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "MINUTE";
		}
	}

	/// <summary>
	/// Sheet func: Second.
	/// </summary>
	internal sealed class SecondFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			return t[0].Second;
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "Second";
		}
	}

	/// <summary>
	/// Sheet func: EDATE.
	/// </summary>
	internal sealed class EDateFunction : ArgFunction
	{
		/// <summary>
		/// The month offset comes from StringUtil.v as an int, and the shifting is done by the
		/// shared calculator. SetDate, AddMonths and GetDate must run in this order.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] a = new DateTime[1];
			int[] m = new int[1];

			if( !StringUtil.J( q[0], a, u.GetSkipHeader(), true )
					|| !StringUtil.v( q[1], m, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			DateCalculator.cur.SetDate( a[0] );
			DateCalculator.cur.AddMonths( m[0] );
			return DateCalculator.cur.GetDate();
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "EDATE";
		}
	}

	/// <summary>
	/// Sheet func: EOMONTH.
	/// </summary>
	internal sealed class EOMonthFunction : ArgFunction
	{
		/// <summary>
		/// A date that fails conversion returns ErrorValue.o here, but a month count that fails
		/// conversion returns ErrorValue.k.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] a = new DateTime[1];

			if( !StringUtil.J( q[0], a, u.GetSkipHeader(), true ) ) {
				return ErrorValue.o;
			}

			int[] m = new int[1];
			if( !StringUtil.v( q[1], m, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			DateCalculator c = DateCalculator.cur;

			c.SetDate( a[0] );
			c.AddMonths( m[0] );
			// After the month shift, the date moves forward by the days left in that month.
			// Example: 15 January 2023 plus one month is 15 February. With GetDaysInMonth giving
			// 28, adding 13 days lands on 28 February.
			c.AddDays( c.GetDaysInMonth() - c.GetDay() );

			return c.GetDate();
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "EOMONTH";
		}
	}

	/// <summary>
	/// Sheet func: TIME.
	/// </summary>
	internal sealed class TimeFunction : ArgFunction
	{
		/// <summary>
		/// The time is built on 1 January 1900 and the same day's midnight is built next.
		/// Subtracting their converted values removes the date part, so only the time of day
		/// remains. Hour, minute and second are passed as ints to SetDateTimeParts without range
		/// checks here.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			int[] h = new int[1];
			int[] m = new int[1];
			int[] s = new int[1];

			if( !StringUtil.v( q[0], h, u.GetSkipHeader() )
					|| !StringUtil.v( q[1], m, u.GetSkipHeader() )
					|| !StringUtil.v( q[2], s, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			DateCalculator.cur.SetDateTimeParts( 1900, 1, 1, h[0], m[0], s[0] );
			DateTime t = DateCalculator.cur.GetDate();
			// This second SetDateTimeParts call overwrites the shared calculator, so t must be
			// read before it runs. The calculator is left at midnight when the method returns.
			DateCalculator.cur.SetDateTimeParts( 1900, 1, 1, 0, 0, 0 );
			DateTime t0 = DateCalculator.cur.GetDate();

			double[] v = new double[1];
			double[] v0 = new double[1];

			if( !StringUtil.f( t, v, u.GetSkipHeader() ) || !StringUtil.f( t0, v0, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return v[0] - v0[0];
		}
		public override int GetMinArgs()
		{
			return 3;
		}
		public override int GetMaxArgs()
		{
			return 3;
		}
		public override string GetName()
		{
			return "TIME";
		}
	}

	/// <summary>
	/// Sheet func: TIMEVALUE.
	/// </summary>
	internal sealed class TimeValueFunction : ArgFunction
	{
		/// <summary>
		/// The text from StringUtil.uI is checked with StringUtil.Nq and then converted to a
		/// DateTime. Only the time-of-day ticks of that DateTime are turned into the returned day
		/// value through DateCalculator.TicksToDays.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			string sv = StringUtil.uI( q[0] );
			DateTime[] v = new DateTime[1];

			if( StringUtil.Nq( sv ) ) {
				return ErrorValue.k;
			}

			if( !StringUtil.J( sv, v, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			DateCalculator.cur.SetDate( v[0] );
			return DateCalculator.TicksToDays( DateCalculator.cur.GetTimeTicks() );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "TIMEVALUE";
		}
	}

	/// <summary>
	/// Sheet func: TODAY.
	/// </summary>
	internal sealed class TodayFunction : ArgFunction
	{
		/// <summary>
		/// Building a DateTime from raw ticks yields DateTimeKind.Unspecified, whatever kind GetNow
		/// returned.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			System.DateTime now = DateCalculator.GetNow();
			// The current moment is reduced to its date, dropping the time of day, without the
			// shared calculator.
			return new System.DateTime( now.Date.Ticks );
		}
		public override int GetMinArgs()
		{
			return 0;
		}
		public override int GetMaxArgs()
		{
			return 0;
		}
		public override string GetName()
		{
			return "TODAY";
		}
	}

	/// <summary>
	/// Sheet func: WEEKDAY.
	/// </summary>
	internal sealed class WeekdayFunction : ArgFunction
	{
		public override bool AcceptsCount( int q )
		{
			return q == 1;
		}
		/// <summary>
		/// The second argument selects the numbering scheme and defaults to 1 when absent. The
		/// shared calculator supplies the weekday, which case 1 treats as Sunday = 1 through
		/// Saturday = 7. The cases below shift it and wrap it by 7.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			int[] k = new int[1];
			k[0] = 1;

			if( q.Length > 1 ) {
				if( !StringUtil.v( q[1], k, u.GetSkipHeader() ) ) {
					return ErrorValue.k;
				}
			}

			DateCalculator.cur.SetDate( t[0] );

			int j = DateCalculator.cur.GetWeekday();
			switch( k[0] ) {
				case 1:					// Sun(1) - Sat(7)
					break;
				case 2:
				case 11:				// Mon(1) - Sun(7)
					// Example: Sunday (1) becomes 0 and wraps to 7, and Monday (2) becomes 1.
					--j;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 3:				// Mon(0) - Sun(6)
					// This case wraps only below zero, so Monday (2) becomes 0 and Sunday (1)
					// becomes −1, then 6.
					j -= 2;
					if( j < 0 ) {
						j += 7;
					}
					break;
				case 12:				// Tue(1) - Mon(7)
					// Example: Tuesday (3) becomes 1, and Monday (2) becomes 0, then 7.
					j -= 2;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 13:				// Wed(1) - Tue(7)
					j -= 3;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 14:				// Thu(1) - Wed(7)
					j -= 4;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 15:				// Fri(1) - Thu(7)
					j -= 5;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 16:				// Sat(1) - Fri(7)
					j -= 6;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				case 17:				// Sun(1) - Sat(7)
					// Subtracting 7 and adding it back leaves every value from 1 to 7 unchanged,
					// so this case gives the same numbering as case 1.
					j -= 7;
					if( j <= 0 ) {
						j += 7;
					}
					break;
				default:
					return ErrorValue.o;
			}
			return j;
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "WEEKDAY";
		}
	}

	/// <summary>
	/// Sheet func: WEEKNUM.
	/// </summary>
	internal sealed class WeekNumFunction : ArgFunction
	{
		public override bool AcceptsCount( int q )
		{
			return q == 1;
		}
		/// <summary>
		/// Converts the date into the shared calculator and maps the type argument, which defaults
		/// to 1, to the second parameter of GetWeekOfYear: 0 for type 1 and 1 for type 2. Any other
		/// type returns ErrorValue.o. The first parameter m is always passed as 0.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			DateTime[] t = new DateTime[1];

			if( !StringUtil.J( q[0], t, u.GetSkipHeader(), true ) ) {
				return ErrorValue.k;
			}

			int[] k = new int[1];
			k[0] = 1;

			if( q.Length > 1 ) {
				if( !StringUtil.v( q[1], k, u.GetSkipHeader() ) ) {
					return ErrorValue.k;
				}
			}

			DateCalculator.cur.SetDate( t[0] );

			int m = 0;
			int p = 0;
			switch( k[0] ) {
				case 1:
					p = 0;
					break;
				case 2:
					p = 1;
					break;
				default:
					return ErrorValue.o;
			}

			return DateCalculator.cur.GetWeekOfYear( m, p );
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "WEEKNUM";
		}
	}

	/// <summary>
	/// Sheet func: ABS.
	/// </summary>
	internal sealed class AbsFunction : ArgFunction
	{
		/// <summary>
		/// The trigonometric and simple numeric functions below share one shape: convert one
		/// argument, return ErrorValue.k on failure, apply the System.Math operation, and pass the
		/// result through StringUtil.uZ.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Abs( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ABS";
		}
	}

	/// <summary>
	/// Sheet func: ACOS.
	/// </summary>
	internal sealed class AcosFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Acos( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ACOS";
		}
	}

	/// <summary>
	/// Sheet func: ACOSH.
	/// </summary>
	internal sealed class AcoshFunction : ArgFunction
	{
		/// <summary>
		/// Computes the inverse hyperbolic cosine as ln(x + √(x² − 1)). Inputs below 1 are rejected
		/// before the square root could receive a negative value. For x = 1 the result is ln 1 = 0.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] p = new double[1];
			if( !StringUtil.f( q[0], p, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( p[0] < 1 ) {
				return ErrorValue.o;
			}

			return StringUtil.uZ( Math.Log( p[0] + Math.Sqrt( p[0] * p[0] - 1 ) ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ACOSH";
		}
	}

	/// <summary>
	/// Sheet func: ASIN.
	/// </summary>
	internal sealed class AsinFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			// Math.Asin is defined only on −1 to 1, so values outside that range return
			// ErrorValue.o.
			if( k[0] < -1 || k[0] > 1 ) {
				return ErrorValue.o;
			}

			return StringUtil.uZ( Math.Asin( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ASIN";
		}
	}

	/// <summary>
	/// Sheet func: ASINH.
	/// </summary>
	internal sealed class AsinhFunction : ArgFunction
	{
		/// <summary>
		/// Computes ln(x + √(x² + 1)). The term under the root is at least 1, so no input needs a
		/// range check; for x = 0 the result is 0.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] p = new double[1];
			if( !StringUtil.f( q[0], p, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Log( p[0] + Math.Sqrt( p[0] * p[0] + 1 ) ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ASINH";
		}
	}

	/// <summary>
	/// Sheet func: ATAN.
	/// </summary>
	internal sealed class AtanFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] p = new double[1];
			if( !StringUtil.f( q[0], p, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Atan( p[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ATAN";
		}
	}

	/// <summary>
	/// Sheet func: ATAN2.
	/// </summary>
	internal sealed class Atan2Function : ArgFunction
	{
		/// <summary>
		/// The first argument is x and the second is y. Example: ATAN2(0, 1) calls Math.Atan2(1, 0)
		/// and gives π/2, about 1.5708.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] x = new double[1];
			double[] y = new double[1];

			if( !StringUtil.f( q[0], x, u.GetSkipHeader() ) || !StringUtil.f( q[1], y, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( x[0] == 0 && y[0] == 0 ) {
				return ErrorValue.cul;
			}

			// Math.Atan2 takes y as its first
			// parameter.
			return StringUtil.uZ( Math.Atan2( y[0], x[0] ) );
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "ATAN2";
		}
	}

	/// <summary>
	/// Sheet func: ATANH.
	/// </summary>
	internal sealed class AtanhFunction : ArgFunction
	{
		/// <summary>
		/// Computes 0.5 × ln((1 + x) / (1 − x)). The exclusive bounds keep the divisor nonzero and
		/// the logarithm's argument positive. For x = 0.5 the result is 0.5 × ln 3, about 0.5493.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] p = new double[1];
			if( !StringUtil.f( q[0], p, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( p[0] <= -1 || p[0] >= 1 ) {
				return ErrorValue.o;
			}

			return StringUtil.uZ( 0.5 * Math.Log( (1.0 + p[0]) / (1.0 - p[0]) ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "ATANH";
		}
	}

	/// <summary>
	/// Sheet func: AVERAGE.
	/// </summary>
	internal sealed class AverageFunction : ArgFunction
	{
		/// <summary>
		/// Sums every value that converts and counts them, flattening ValueGrid arguments with
		/// Flatten(true). Values that fail conversion are skipped rather than counted. The first
		/// ErrorValue met, whether inside a grid or as a direct argument, is returned at once.
		/// Example: values 2 and 4 plus one value the conversion rejects give 6 / 2 = 3.
		/// </summary>
		public override object Evaluate(object[] q, ScanOptions u)
		{
			double av = 0;
			int ac = 0;
			double[] x = new double[1];

			for( int i = 0; i < q.Length; i++ ) {
				if( q[i] is ValueGrid ) {
					object[] rg = ((ValueGrid)q[i]).Flatten( true );
					foreach( object o in rg ) {
						if( o is ErrorValue ) {
							return o;
						}
						if( !StringUtil.f( o, x, u.GetSkipHeader() ) ) {
							continue;
						}
						av += x[0];
						++ac;
					}
				}
				else if( q[i] is ErrorValue ) {
					return q[i];
				}
				else {
					if( !StringUtil.f( q[i], x, u.GetSkipHeader() ) ) {
						continue;
					}
					av += x[0];
					++ac;
				}
			}

			// With no value counted, the division is never attempted and ErrorValue.cul is
			// returned.
			if( ac == 0 ) {
				return ErrorValue.cul;
			}

			return StringUtil.uZ( av / ac );
		}

		public override int GetMinArgs()
		{
			return 255;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "AVERAGE";
		}
	}

	/// <summary>
	/// Sheet func: CEILING.
	/// </summary>
	internal sealed class CeilingFunction : ArgFunction
	{
		/// <summary>
		/// A number and a significance with opposite signs are rejected. Otherwise the quotient x /
		/// sig goes to NumericHelper.RoundUpSafe and is multiplied back by sig. For 7 and 2 the
		/// quotient is 3.5.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] x = new double[1];
			double[] sig = new double[1];
			if( !StringUtil.f( q[0], x, u.GetSkipHeader() )
					|| !StringUtil.f( q[1], sig, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( (x[0] < 0 && sig[0] > 0) || (sig[0] < 0 && x[0] > 0) ) {
				return ErrorValue.o;
			}

			return StringUtil.uZ( NumericHelper.RoundUpSafe( x[0] / sig[0] ) * sig[0] );
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "CEILING";
		}
	}

	/// <summary>
	/// Sheet func: COMBIN.
	/// </summary>
	internal sealed class CombinFunction : ArgFunction
	{
		/// <summary>
		/// Computes the binomial coefficient by the product formula, alternately multiplying and
		/// dividing so intermediate values stay near the running result instead of full factorials.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] n = new double[1];
			double[] k = new double[1];
			double p = 1.0;
			if( !StringUtil.f( q[0], n, u.GetSkipHeader() )
					|| !StringUtil.f( q[1], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( n[0] < 0 || k[0] < 0 || n[0] < k[0] ) {
				return ErrorValue.o;
			}

			int i;
			// Using the smaller of k and n − k shortens the loop. Example: n = 5, k = 3 becomes k
			// = 2: p = 5 / 1 = 5, then 5 × 4 / 2 = 10.
			k[0] = Math.Min( n[0] - k[0], k[0] );
			for( i = 1; i <= k[0]; i++ ) {
				p *= (n[0] - i + 1);
				p /= (i);
			}
			return StringUtil.uZ( p );
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "COMBIN";
		}
	}

	/// <summary>
	/// Sheet func: COS.
	/// </summary>
	internal sealed class CosFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Cos( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "COS";
		}
	}

	/// <summary>
	/// Sheet func: COSH.
	/// </summary>
	internal sealed class CoshFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Cosh( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "COSH";
		}
	}

	/// <summary>
	/// Sheet func: DEGREES.
	/// </summary>
	internal sealed class DegreesFunction : ArgFunction
	{
		/// <summary>
		/// Converts radians to degrees by multiplying by 180 / π, so an input of π gives 180.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] x = new double[1];
			if( !StringUtil.f( q[0], x, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( (180.0 * x[0]) / Math.PI );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "DEGREES";
		}
	}

	/// <summary>
	/// Sheet func: EVEN.
	/// </summary>
	internal sealed class EvenFunction : ArgFunction
	{
		/// <summary>
		/// Rounds away from zero to an even number: negatives go through FloorSafe and then step
		/// down by one if odd, and other values go through RoundUpSafe and then step up by one if
		/// odd.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			double k2;

			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			k2 = k[0];
			if( k2 < 0 ) {
				k2 = NumericHelper.FloorSafe( k2 );
				// The C# remainder of a negative odd double is −1, so the test is for a nonzero
				// remainder rather than for 1.
				if( (k2 % 2) != 0 ) {
					--k2;
				}
			}
			else {
				k2 = NumericHelper.RoundUpSafe( k2 );
				// Example: if RoundUpSafe leaves 3 unchanged, 3 % 2 is 1 and the result is 4.
				if( (k2 % 2) != 0 ) {
					++k2;
				}
			}
			return StringUtil.uZ( k2 );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "EVEN";
		}
	}

	/// <summary>
	/// Sheet func: EXP.
	/// </summary>
	internal sealed class ExpFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] k = new double[1];
			if( !StringUtil.f( q[0], k, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			return StringUtil.uZ( Math.Exp( k[0] ) );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "EXP";
		}
	}

	/// <summary>
	/// Sheet func: FACT.
	/// </summary>
	internal sealed class FactFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			int[] v = new int[1];
			double fac = 1;

			if( !StringUtil.v( q[0], v, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			// 170! is about 7.26e306, which fits in a double, while 171! exceeds the largest
			// double. An input of 0 skips the loop and yields 1.
			if( v[0] < 0 || v[0] > 170 ) {
				return ErrorValue.o;
			}

			for( int k = 1; k <= v[0]; k++ ) {
				fac *= k;
			}

			return StringUtil.uZ( fac );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "FACT";
		}
	}

	/// <summary>
	/// Sheet func: FACTDOUBLE.
	/// </summary>
	internal sealed class FactDoubleFunction : ArgFunction
	{
		public override object Evaluate( object[] q, ScanOptions u )
		{
			int[] v = new int[1];
			if( !StringUtil.v( q[0], v, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			int vi = v[0];
			double fac = 1;

			if( vi < 0 || vi > 300 ) {
				return ErrorValue.o;
			}

			// Multiplies every second integer from vi down to 2 or 3. Example: 7 gives 7 × 5 × 3 =
			// 105, while 0 and 1 skip the loop and yield 1. The bound of 300 keeps the product in
			// range, since 300!! is about 8.1e307.
			for( int k = vi; k > 1; k -= 2 ) {
				fac *= k;
			}

			return StringUtil.uZ( fac );
		}
		public override int GetMinArgs()
		{
			return 1;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "FACTDOUBLE";
		}
	}

	/// <summary>
	/// Sheet func: FLOOR.
	/// </summary>
	internal sealed class FloorFunction : ArgFunction
	{
		/// <summary>
		/// A zero input or zero significance returns 0 before the sign check, so FLOOR(−5, 0) gives
		/// 0 rather than an error. Otherwise the quotient goes to NumericHelper.FloorSafe and is
		/// scaled back by sig.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			double[] x = new double[1];
			double[] sig = new double[1];
			if( !StringUtil.f( q[0], x, u.GetSkipHeader() )
					|| !StringUtil.f( q[1], sig, u.GetSkipHeader() ) ) {
				return ErrorValue.k;
			}

			if( x[0] == 0 || sig[0] == 0 ) {
				return (double)0;
			}

			if( (x[0] < 0 && sig[0] > 0) || (sig[0] < 0 && x[0] > 0) ) {
				return ErrorValue.o;
			}

			return NumericHelper.FloorSafe( x[0] / sig[0] ) * sig[0];
		}
		public override int GetMinArgs()
		{
			return 2;
		}
		public override int GetMaxArgs()
		{
			return 2;
		}
		public override string GetName()
		{
			return "FLOOR";
		}
	}

	/// <summary>
	/// Sheet func: GCD.
	/// </summary>
	internal sealed class GcdFunction : ArgFunction
	{
		public override bool AcceptsCount( int q )
		{
			return q > 0;
		}
		/// <summary>
		/// Folds every integer argument and grid cell into a running value through
		/// NumericHelper.GreatestCommonDivisor, starting from 0. Unlike AVERAGE, a value that fails
		/// conversion makes the whole result ErrorValue.k instead of being skipped. Errors found in
		/// grids or arguments are returned as they are, and the result is a boxed int.
		/// </summary>
		public override object Evaluate( object[] q, ScanOptions u )
		{
			int[] v = new int[1];
			int gcd = 0;

			for( int i = 0; i < q.Length; i++ ) {
				if( q[i] is ValueGrid ) {
					object[] rg = ((ValueGrid)q[i]).Flatten( true );
					for( int j = 0; j < rg.Length; j++ ) {
						if( rg[j] is ErrorValue ) {
							return rg[j];
						}
						if( !StringUtil.v( rg[j], v, u.GetSkipHeader() ) ) {
							return ErrorValue.k;
						}
						gcd = NumericHelper.GreatestCommonDivisor( v[0], gcd );
					}
				}
				else if( q[i] is ErrorValue ) {
					return q[i];
				}
				else {
					if( !StringUtil.v( q[i], v, u.GetSkipHeader() ) ) {
						return ErrorValue.k;
					}
					gcd = NumericHelper.GreatestCommonDivisor( v[0], gcd );
				}
			}
			return gcd;
		}
		public override int GetMinArgs()
		{
			return 255;
		}
		public override int GetMaxArgs()
		{
			return 1;
		}
		public override string GetName()
		{
			return "GCD";
		}
	}
}
