/*
 * Converts between DateTime values and spreadsheet serial day numbers, supplies tolerance-aware
 * rounding and variance helpers, and turns criterion values such as ">=10" or "a*c" into matchers
 * that test candidate cell values. Cell2 holds a cell's value and its formula in several forms
 * (parsed node, pending text, cached display and edit text). It parses pending text lazily and,
 * when its value changes, pushes dependent cells into the calc engine's queue. PendingCellQueue
 * removes duplicate cells using a key packed from the sheet's GetStyleIndex value, the row and the
 * column, which is the same key Cell2 uses for its volatile-cell map, and it marks each newly
 * queued cell with state 1 so that GetCalculatedValue evaluates it again. CellRange orders its
 * bounds so the first row and column never exceed the last, and DefaultLogger appends messages to
 * a file only when a file name is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Mail;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Xml.Serialization;

using MelmeTro;

using FormulaEngine;
namespace FormulaEngine
{
/// <summary>
/// The instance methods share one working date in current: setters replace it and getters read it,
/// so callers of the shared Instance see each other's changes. ToSerialNumber builds its own
/// private helper so the shared date is left alone.
/// </summary>
internal sealed class DateHelper
{
	private static int[] CumulativeDays = new int[] {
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
	private static int[] LeapCumulativeDays = new int[] {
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
	private static long EpochTicks = 621355968000000000L;
	private static long TicksPerMillisecond = 10000L;
	/// <summary>
	/// Gregorian calendar used only for week numbers and month lengths of current.
	/// </summary>
	private System.Globalization.Calendar calendar;
	private System.DateTime current;
	public static DateHelper Instance = new DateHelper();
	
	private DateHelper()
	{
		this.calendar = new System.Globalization.GregorianCalendar();
	}
	public int GetYear()
	{
		int result = this.current.Year;
		return result;
	}
	public int GetDay()
	{
		int result = this.current.Day;
		return result;
	}
	public int GetMonth()
	{
		int result = this.current.Month;
		return result;
	}
	/// <summary>
	/// rule and firstDayOfWeek are cast straight to CalendarWeekRule and DayOfWeek, so 0 means
	/// FirstDay and Sunday respectively; out-of-range values are not checked here.
	/// </summary>
	public int GetWeekOfYear(int rule, int firstDayOfWeek)
	{
		int result = this.calendar.GetWeekOfYear(this.current, (System.Globalization.CalendarWeekRule)rule, (System.DayOfWeek)firstDayOfWeek);
		return result;
	}
	public int GetDayOfWeek()
	{
		// DayOfWeek counts Sunday as 0, so adding 1 yields 1 for Sunday through 7 for Saturday.
		int result = (int)(this.current.DayOfWeek + 1);
		return result;
	}
	public System.DateTime SetDate(System.DateTime date)
	{
		this.current = date;
		System.DateTime result = this.current;
		return result;
	}
	public System.DateTime MakeDate(int year, int month, int day, int hour, int minute, int second)
	{
		this.current = new System.DateTime(year, month, day, hour, minute, second);
		System.DateTime result = this.current;
		return result;
	}
	public void AddMonths(int months)
	{
		// DateTime.AddMonths clamps the day to the target month's length, e.g. 31 Jan plus one
		// month gives the last day of February.
		this.current = this.current.AddMonths(months);
	}
	public void AddDays(int days)
	{
		this.current = this.current.AddDays((double)days);
	}
	public long GetTimeOfDayTicks()
	{
		long ticks = DateHelper.ToTicks(this.GetDate());
		// DateTime ticks count from midnight of 1 Jan 0001 and a day holds 864000000000 ticks
		// (10,000,000 per second times 86,400), so the remainder is the time elapsed since
		// midnight.
		long result = ticks % 864000000000L;
		return result;
	}
	public long GetDateTicks()
	{
		long ticks = DateHelper.ToTicks(this.GetDate());
		long result = ticks;
		return result;
	}
	public System.DateTime GetDate()
	{
		System.DateTime result = this.current;
		return result;
	}
	public System.DateTime GetDatePart()
	{
		// Subtracting the time-of-day ticks truncates current to midnight of the same day, e.g. 5
		// Mar 14:30 gives 5 Mar 00:00.
		System.DateTime datePart = DateHelper.FromTicks(this.GetDateTicks() - this.GetTimeOfDayTicks());
		System.DateTime result = datePart;
		return result;
	}
	public static System.DateTime Now()
	{
		System.DateTime now = System.DateTime.Now;
		return now;
	}
	public int GetDaysInMonth()
	{
		int daysInMonth = this.calendar.GetDaysInMonth(this.current.Year, this.current.Month);
		return daysInMonth;
	}
	public static System.DateTime FromSerialDate(double serial, bool use1904)
	{
		System.DateTime result;
		// Serials past this bound return DateTime.MaxValue instead of being passed to FromOADate.
		if (serial > 2958465.99)
		{
			result = System.DateTime.MaxValue;
			return result;
		}
		if (use1904)
		{
			// Moves a 1904-system serial onto the 1900 scale: serial 0 becomes 1462, which is not
			// below 60, and FromOADate(1462) is 1 Jan 1904.
			serial += 1462.0;
		}
		// Serial 60 is the nonexistent 29 Feb 1900; OLE Automation dates count 30 Dec 1899 as 0,
		// so below 60 the serial is one lower than the OA value and from 61 on they agree.
		// Example: serial 1 is 1 Jan 1900, OA 2; serial 61 is 1 Mar 1900, OA 61.
		if (serial < 60.0)
		{
			serial += 1.0;
		}
		result = System.DateTime.FromOADate(serial);
		return result;
	}
	/// <summary>
	/// Returns fractional days, so the time of day is kept in the fraction, and returns -1 for
	/// dates before the first day of the chosen system or after 31 Dec 9999 23:59:59.
	/// </summary>
	public static double ToSerialNumber(System.DateTime date, bool use1904)
	{
		DateHelper helper = new DateHelper();
		double result;
		if (use1904)
		{
			long baseTicks = DateHelper.ToTicks(helper.MakeDate(1904, 1, 1, 0, 0, 0));
			long ticks = DateHelper.ToTicks(date);
			// Days since 1 Jan 1904 are the serial directly, e.g. 2 Jan 1904 at noon gives 1.5.
			double days = DateHelper.TicksToDays(ticks - baseTicks);
			if (days < 0.0)
			{
				result = -1.0;
				return result;
			}
			result = days;
			return result;
		}
		else
		{
			long baseTicks = DateHelper.ToTicks(helper.MakeDate(1900, 3, 1, 0, 0, 0));
			long ticks = DateHelper.ToTicks(date);
			double days = DateHelper.TicksToDays(ticks - baseTicks);
			System.DateTime origin;
			// Counting from 31 Dec 1899 up to 1 Mar 1900 and from 30 Dec 1899 after it skips the
			// day that serial 60 stands for. For example, 1 Jan 1900 is 1 day after 31 Dec and
			// gives 1, while 2 Mar 1900 is 62 days after 30 Dec and gives 62.
			if (days > 0.0)
			{
				origin = helper.MakeDate(1899, 12, 30, 0, 0, 0);
			}
			else
			{
				origin = helper.MakeDate(1899, 12, 31, 0, 0, 0);
			}
			// The latest whole second of 31 Dec 9999 is the upper bound; a later date leaves days
			// negative and yields -1.
			long maxTicks = DateHelper.ToTicks(helper.MakeDate(9999, 12, 31, 23, 59, 59));
			days = DateHelper.TicksToDays(maxTicks - ticks);
			if (days < 0.0)
			{
				result = -1.0;
				return result;
			}
			long offset = ticks - DateHelper.ToTicks(origin);
			days = DateHelper.TicksToDays(offset);
			// A negative offset means the date falls before the origin, so it has no serial and -1
			// is returned.
			if (days < 0.0)
			{
				result = -1.0;
				return result;
			}
			double oa = days;
			helper.SetDate(date);
			// At midnight on 1 Mar 1900, days was exactly 0, so the count started from 31 Dec 1899
			// and gave 60. Adding 1 gives 61, the value after serial 60.
			if (helper.GetYear() == 1900 && helper.GetMonth() == 3 && helper.GetDay() == 1)
			{
				oa += 1.0;
			}
			result = oa;
			return result;
		}
	}
	public static double TicksToDays(long ticks)
	{
		// 8.64E+11 is the number of ticks in a day, so 36 hours of ticks gives 1.5.
		double result = (double)ticks / 8.64E+11;
		return result;
	}
	private static long ToTicks(System.DateTime date)
	{
		long result = date.Ticks;
		return result;
	}
	private static System.DateTime FromTicks(long ticks)
	{
		System.DateTime result = new System.DateTime(ticks);
		return result;
	}
}
}

namespace FormulaEngine
{

/// <summary>
/// Stateless numeric helpers. The variance functions all build on VarianceNumerator and return NaN
/// instead of throwing when the input is null or too short.
/// </summary>
internal sealed class StatsMath
{
	/// <summary>
	/// Exact powers 10^0 through 10^15, all representable exactly as doubles.
	/// </summary>
	public static double[] PowersOfTen = new double[] {
		1.0,
		10.0,
		100.0,
		1000.0,
		10000.0,
		100000.0,
		1000000.0,
		10000000.0,
		100000000.0,
		1000000000.0,
		10000000000.0,
		1E+11,
		1E+12,
		1E+13,
		1E+14,
		1E+15
	};
	public static bool AreApproximatelyEqual(double first, double second)
	{
		bool result;
		if (first == second)
		{
			result = true;
			return result;
		}
		// The tolerance is relative to the first argument: the gap must be below |first| divided
		// by 2.81474976710656E+14 (2 to the 48th). So when first is 0, any nonzero second fails,
		// and swapping the arguments can change the answer.
		result = (System.Math.Abs(first - second) < System.Math.Abs(first) / 2.81474976710656E+14);
		return result;
	}
	public static double CeilingSafe(double number)
	{
		double ceiling = System.Math.Ceiling(number);
		double result;
		// Absorbs floating-point noise just above an integer: 3.0000000000000004 has ceiling 4,
		// but it is within tolerance of 3, so 3 is returned.
		if (StatsMath.AreApproximatelyEqual(number, ceiling - 1.0))
		{
			result = ceiling - 1.0;
			return result;
		}
		result = ceiling;
		return result;
	}
	public static double FloorSafe(double number)
	{
		double floor = System.Math.Floor(number);
		double result;
		// The mirror case: 2.9999999999999996 has floor 2, but it is within tolerance of 3, so 3
		// is returned.
		if (StatsMath.AreApproximatelyEqual(number, floor + 1.0))
		{
			result = floor + 1.0;
			return result;
		}
		result = floor;
		return result;
	}
	public static double PowerOfTen(int exponent)
	{
		double result;
		// Outside the table, Math.Pow is used, e.g. -2 gives 0.01 and 16 gives 1E+16.
		if (exponent < 0 || exponent >= StatsMath.PowersOfTen.Length)
		{
			result = System.Math.Pow(10.0, (double)exponent);
			return result;
		}
		result = StatsMath.PowersOfTen[exponent];
		return result;
	}
	/// <summary>
	/// Euclid's remainder loop. GreatestCommonDivisor(12, 18) steps through (18, 12), (12, 6) and
	/// (6, 0) and returns 6; a zero first argument returns second unchanged.
	/// </summary>
	public static int GreatestCommonDivisor(int first, int second)
	{
		int result;
		if (first == 0)
		{
			result = second;
			return result;
		}
		while (second != 0)
		{
			int previous = second;
			second = first % second;
			first = previous;
		}
		result = first;
		return result;
	}
	public static double HyperbolicTangent(double number)
	{
		double num = System.Math.Pow(2.718281828459045, number);
		double num2 = System.Math.Pow(2.718281828459045, -number);
		// Uses the exponential definition (e^x − e^−x)/(e^x + e^−x), so an input of 0 gives 0/2 =
		// 0.
		double result = (num - num2) / (num + num2);
		return result;
	}
	public static double SampleStandardDeviation(double[] values)
	{
		double result = double.NaN;
		if (values != null && values.Length > 1)
		{
			int length = values.Length;
			// The numerator divided by n(n−1) is the sample variance, so at least two values are
			// required; fewer, or null, gives NaN.
			result = System.Math.Sqrt(System.Math.Max(0.0, StatsMath.VarianceNumerator(values) / (double)(length * (length - 1))));
		}
		double result2 = result;
		return result2;
	}
	public static double PopulationStandardDeviation(double[] values)
	{
		double result = double.NaN;
		if (values != null && values.Length > 1)
		{
			int length = values.Length;
			// Dividing by n² gives the population variance before the square root; this method
			// returns NaN unless there are at least two values.
			result = System.Math.Sqrt(System.Math.Max(0.0, StatsMath.VarianceNumerator(values) / (double)(length * length)));
		}
		double result2 = result;
		return result2;
	}
	public static double VarianceNumerator(double[] values)
	{
		double result = double.NaN;
		if (values != null && values.Length > 0)
		{
			int length = values.Length;
			double num = 0.0;
			double num2 = 0.0;
			for (int i = 0; i < length; i++)
			{
				num += values[i];
				num2 += values[i] * values[i];
			}
			// Computes n·Σx² − (Σx)², which is n² times the population variance. For {1, 2, 3}
			// that is 3·14 − 36 = 6, so the sample variance is 6/6 = 1 and the population variance
			// is 6/9.
			result = (double)length * num2 - num * num;
		}
		double result2 = result;
		return result2;
	}
	public static double SampleVariance(double[] values)
	{
		double result = double.NaN;
		if (values != null && values.Length > 1)
		{
			int length = values.Length;
			// Max clamps the tiny negative results that rounding in the one-pass sums can produce.
			result = System.Math.Max(0.0, StatsMath.VarianceNumerator(values) / (double)(length * (length - 1)));
		}
		double result2 = result;
		return result2;
	}
	public static double PopulationVariance(double[] values)
	{
		double result = double.NaN;
		if (values != null && values.Length > 0)
		{
			int length = values.Length;
			// A single value gives a numerator of n·x² − x² = 0, so the result is 0 rather than
			// NaN.
			result = System.Math.Max(0.0, StatsMath.VarianceNumerator(values) / (double)(length * length));
		}
		double result2 = result;
		return result2;
	}
}
}

namespace FormulaEngine
{


internal sealed class CriteriaFactory
{
	public static Criteria Create(object value, FeatureFlags flags)
	{
		Criteria result;
		// Boolean, number and error values become equality criteria directly; only other values go
		// through the text parsing below.
		if (value is bool)
		{
			result = new BoolCriterion(ComparisonOperator.None, (bool)value);
		}
		else
		{
			if (value is double)
			{
				result = new NumberCriterion(ComparisonOperator.None, (double)value, flags);
			}
			else
			{
				if (value is ErrorValue)
				{
					result = new ErrorCriterion(ComparisonOperator.None, (ErrorValue)value);
				}
				else
				{
					// Every other value, strings included, is read as text with an optional
					// leading comparison operator.
					string text = FormulaUtil.ToText(value);
					ComparisonOperator op = ComparisonOperator.Parse(text);
					if (op != ComparisonOperator.None)
					{
						// The operator symbol is cut off so that only the operand gets converted,
						// e.g. ">=10" leaves "10"; an unrecognised prefix such as "!" stays in the
						// text.
						text = TextHelper.Tail(text, op.GetSymbol().Length);
					}
					bool[] array = new bool[1];
					// The text is tried as a boolean first, then as a number, then as an error,
					// and the first conversion that succeeds decides the criterion type. The
					// one-element arrays carry the converted value out.
					if (FormulaUtil.TryConvertToBool(text, array, flags.IsEnabled(), false, false, false, true))
					{
						result = new BoolCriterion(op, array[0]);
					}
					else
					{
						double[] number = new double[1];
						if (FormulaUtil.TryConvertToDouble(text, number, flags.IsEnabled(), false, true, false, true, false))
						{
							result = new NumberCriterion(op, number[0], flags);
						}
						else
						{
							ErrorValue error = ErrorValue.Parse(text);
							if (error != null)
							{
								result = new ErrorCriterion(op, error);
							}
							else
							{
								// Anything left is matched as text, ignoring case and anchored to
								// the whole candidate, e.g. "<>a*" becomes a NotEqual wildcard
								// pattern.
								result = new TextCriterion(op, text, true, true);
							}
						}
					}
				}
			}
		}
		return result;
	}
}
}

namespace FormulaEngine
{
/// <summary>
/// A fixed set of seven shared instances that callers compare by reference. code drives the
/// evaluation switches, and symbol is the prefix that Parse recognises and CriteriaFactory removes.
/// </summary>
internal sealed class ComparisonOperator
{
	public static ComparisonOperator None = new ComparisonOperator(0, "");
	public static ComparisonOperator Equal = new ComparisonOperator(1, "=");
	public static ComparisonOperator NotEqual = new ComparisonOperator(2, "<>");
	public static ComparisonOperator LessOrEqual = new ComparisonOperator(3, "<=");
	public static ComparisonOperator Less = new ComparisonOperator(4, "<");
	public static ComparisonOperator Greater = new ComparisonOperator(5, ">");
	public static ComparisonOperator GreaterOrEqual = new ComparisonOperator(6, ">=");
	private int code;
	private string symbol;
	private ComparisonOperator(int code, string symbol)
	{
		this.code = code;
		this.symbol = symbol;
	}
	public int GetCode()
	{
		int result = this.code;
		return result;
	}
	public string GetSymbol()
	{
		string result = this.symbol;
		return result;
	}
	/// <summary>
	/// Only None, Equal and NotEqual have a meaning for a yes/no match; ordering operators return
	/// false.
	/// </summary>
	public bool EvaluateBool(bool matched)
	{
		bool result;
		switch (this.code)
		{
		case 0:
		case 1:
			result = matched;
			break;
		case 2:
			result = !matched;
			break;
		default:
			result = false;
			break;
		}
		return result;
	}
	/// <summary>
	/// difference is candidate minus criterion, so a candidate of 12 against "&gt;=10" gives 2, and
	/// the result is true.
	/// </summary>
	public bool EvaluateNumber(double difference)
	{
		bool result;
		switch (this.code)
		{
		case 0:
		case 1:
			result = (difference == 0.0);
			break;
		case 2:
			result = (difference != 0.0);
			break;
		case 4:
			result = (difference < 0.0);
			break;
		case 3:
			result = (difference <= 0.0);
			break;
		case 5:
			result = (difference > 0.0);
			break;
		case 6:
			result = (difference >= 0.0);
			break;
		default:
			result = false;
			break;
		}
		return result;
	}
	/// <summary>
	/// Two-character symbols are checked before their one-character prefixes. A leading "=" matches
	/// on its first character alone, so "=&gt;5" gives Equal and leaves "&gt;5" as the operand;
	/// empty text or text with no operator gives None.
	/// </summary>
	public static ComparisonOperator Parse(string text)
	{
		int length = text.Length;
		ComparisonOperator result;
		if (length == 0)
		{
			result = ComparisonOperator.None;
			return result;
		}
		switch (text[0])
		{
		case '=':
			result = ComparisonOperator.Equal;
			return result;
		case '>':
			if (length > 1 && text[1] == '=')
			{
				result = ComparisonOperator.GreaterOrEqual;
				return result;
			}
			result = ComparisonOperator.Greater;
			return result;
		case '<':
			if (length > 1)
			{
				switch (text[1])
				{
				case '=':
					result = ComparisonOperator.LessOrEqual;
					return result;
				case '>':
					result = ComparisonOperator.NotEqual;
					return result;
				}
			}
			result = ComparisonOperator.Less;
			return result;
		}
		result = ComparisonOperator.None;
		return result;
	}
}
}

namespace FormulaEngine
{

internal sealed class NumberCriterion : Criteria
{
	private FeatureFlags flags;
	private ComparisonOperator op;
	private double number;
	public NumberCriterion(ComparisonOperator op, double number, FeatureFlags flags)
	{
		this.op = op;
		this.number = number;
		this.flags = flags;
	}
	public bool Matches(object candidate)
	{
		double[] converted = new double[1];
		bool result;
		// Text candidates never satisfy ordering comparisons and always satisfy <>. For equality
		// they fall through, so numeric text such as "10" can still equal 10.
		if (candidate is string)
		{
			switch (this.op.GetCode())
			{
			case 0:
			case 1:
				break;
			case 2:
				result = true;
				return result;
			default:
				result = false;
				return result;
			}
		}
		// Whatever the operator, a candidate fails when TryConvertToDouble cannot produce a
		// number.
		if (!FormulaUtil.TryConvertToDouble(candidate, converted, this.flags.IsEnabled(), false, true, false, true, false))
		{
			result = false;
			return result;
		}
		// For example, a candidate of 7 against "<10" gives 7 − 10 = −3, which satisfies Less.
		result = this.op.EvaluateNumber(converted[0] - this.number);
		return result;
	}
}
}

namespace FormulaEngine
{

internal sealed class BoolCriterion : Criteria
{
	private ComparisonOperator op;
	private int expected;
	public BoolCriterion(ComparisonOperator op, bool expected)
	{
		this.op = op;
		// Storing the boolean as 0 or 1 gives an order in which FALSE is below TRUE, so ">FALSE"
		// matches TRUE because 1 − 0 > 0.
		this.expected = (expected ? 1 : 0);
	}
	public bool Matches(object candidate)
	{
		bool result;
		if (candidate is bool)
		{
			bool flag = (bool)candidate;
			int actual = flag ? 1 : 0;
			result = this.op.EvaluateNumber((double)actual - (double)this.expected);
		}
		else
		{
			// Only boxed booleans can match; text such as "TRUE" in a candidate does not.
			result = false;
		}
		return result;
	}
}
}

namespace FormulaEngine
{

internal sealed class ErrorCriterion : Criteria
{
	private ComparisonOperator op;
	private int code;
	public ErrorCriterion(ComparisonOperator op, ErrorValue error)
	{
		this.op = op;
		this.code = error.GetCode();
	}
	public bool Matches(object candidate)
	{
		bool result;
		if (candidate is ErrorValue)
		{
			// The Empty and CircularReference markers never match, whether they appear in the
			// criterion or in the candidate.
			if (this.code == ErrorValue.CircularReference.GetCode() || this.code == ErrorValue.Empty.GetCode() || candidate == ErrorValue.Empty || candidate == ErrorValue.CircularReference)
			{
				result = false;
				return result;
			}
			int actual = ((ErrorValue)candidate).GetCode();
			// Errors compare by the numeric difference of their codes, so ordering operators
			// follow the code order.
			result = this.op.EvaluateNumber((double)actual - (double)this.code);
		}
		else
		{
			result = false;
		}
		return result;
	}
}
}

namespace FormulaEngine
{

internal sealed class TextCriterion : Criteria
{
	private ComparisonOperator op;
	private string pattern;
	private System.Text.RegularExpressions.Regex regex;
	private bool anchorStart;
	private bool ignoreCase;
	public TextCriterion(ComparisonOperator op, string pattern, bool ignoreCase, bool anchorStart)
	{
		this.op = op;
		this.ignoreCase = ignoreCase;
		// The pattern is lowercased once here, and Matches and IndexOfMatch lowercase each
		// candidate, so the comparison ignores case.
		if (ignoreCase)
		{
			pattern = pattern.ToLower();
		}
		this.pattern = pattern;
		this.anchorStart = anchorStart;
		// A regex is built only for the equality kinds; the ordering operators always compare with
		// CompareTo.
		switch (op.GetCode())
		{
		case 0:
		case 1:
		case 2:
			this.regex = this.BuildRegex();
			break;
		}
	}
	/// <summary>
	/// Returns null when the pattern holds no wildcard or escaped wildcard, so a plain pattern is
	/// compared as a string and never through the escaped regex.
	/// </summary>
	private System.Text.RegularExpressions.Regex BuildRegex()
	{
		TextBuilder dc = new TextBuilder();
		// With anchorStart set, the match is anchored at the start and at the end.
		if (this.anchorStart)
		{
			dc.Append("^");
		}
		// Set by *, ? and by ~* or ~?. So "a~*" still gets a regex, "^a\*\z", which matches only
		// the literal text "a*".
		bool flag = false;
		for (int i = 0; i < this.pattern.Length; i++)
		{
			char ch = this.pattern[i];
			switch (ch)
			{
			case '?':
				flag = true;
				dc.Append('.');
				break;
			case '*':
				flag = true;
				dc.Append(".*");
				break;
			// A tilde escapes only a following * or ?; any other tilde, including a trailing one,
			// is kept as a literal "~".
			case '~':
				if (i + 1 < this.pattern.Length)
				{
					char next = this.pattern[i + 1];
					if (next == '*' || next == '?')
					{
						flag = true;
						dc.Append("\\").Append(next);
						i++;
						break;
					}
				}
				dc.Append("~");
				break;
			// Regex metacharacters are escaped so that they match themselves, e.g. "1.5" becomes
			// "1\.5". Characters not listed here pass through unchanged.
			case '$':
			case '(':
			case ')':
			case '+':
			case '.':
			case '/':
			case '[':
			case '\\':
			case ']':
			case '^':
			case '{':
			case '|':
			case '}':
				dc.Append("\\").Append(ch);
				break;
			default:
				dc.Append(ch);
				break;
			}
		}
		if (this.anchorStart)
		{
			dc.Append("\\z");
		}
		System.Text.RegularExpressions.Regex result;
		if (flag)
		{
			// Singleline lets "." match newlines, so "*" can span text that runs over several
			// lines.
			result = new System.Text.RegularExpressions.Regex(dc.Text(), System.Text.RegularExpressions.RegexOptions.Singleline);
		}
		else
		{
			result = null;
		}
		return result;
	}
	public bool Matches(object candidate)
	{
		string text;
		// A null candidate is a blank value: it equals only an empty pattern, and only under None
		// or Equal.
		if (candidate == null)
		{
			switch (this.op.GetCode())
			{
			case 0:
			case 1:
				return this.pattern.Length == 0;
			default:
				return false;
			}
		}
		if (!(candidate is string))
		{
			return false;
		}
		text = (string)candidate;
		if (this.ignoreCase)
		{
			text = text.ToLower();
		}
		// When both the text and the pattern are empty, None and NotEqual give true and Equal
		// gives false. So an Equal criterion with an empty pattern matches null but not "".
		if (text.Length == 0 && this.pattern.Length == 0)
		{
			switch (this.op.GetCode())
			{
			case 0:
				return true;
			case 1:
				return false;
			case 2:
				return true;
			default:
				return false;
			}
		}
		else
		{
			if (this.regex != null)
			{
				return this.op.EvaluateBool(this.regex.IsMatch(text));
			}
			// Only the sign of the culture-sensitive CompareTo matters: "b" against the pattern
			// "a" gives a positive result, so ">a" matches.
			return this.op.EvaluateNumber((double)text.CompareTo(this.pattern));
		}
	}
	/// <summary>
	/// Returns the index of the first match at or after start, or -1 for null or empty text, for an
	/// out-of-range start, or when nothing matches.
	/// </summary>
	public int IndexOfMatch(string text, int start)
	{
		if (FormulaUtil.IsNullOrEmpty(text) || start < 0 || start >= text.Length)
		{
			return -1;
		}
		if (this.ignoreCase)
		{
			text = text.ToLower();
		}
		if (this.regex == null)
		{
			// Without wildcards, a plain substring search (culture-sensitive for string arguments)
			// is used.
			return text.IndexOf(this.pattern, start);
		}
		System.Text.RegularExpressions.MatchCollection matchCollection = this.regex.Matches(text, start);
		if (matchCollection.Count <= 0)
		{
			return -1;
		}
		return matchCollection[0].Index;
	}
}
}

namespace FormulaEngine
{
using MelmeTro.ExcelOps.calc;

/// <summary>
/// A worksheet cell at a zero-based row and column. state is 0 once the value has been computed, 1
/// after PendingCellQueue.Enqueue, and 2 while the cell is being evaluated, which lets a re-entrant
/// read detect a cycle.
/// </summary>
internal sealed class Cell2 : IPartBase
{
	private Worksheet sheet;
	private object value;
	private FormulaNode formula;
	private string formulaText;
	private string editText;
	private string pendingFormula;
	/// <summary>
	/// Cells enqueued when this value changes, on top of those that the engine's DependencyIndex
	/// returns.
	/// </summary>
	internal MyHashtable<long, Cell2> dependents;
	private MelmeTro.ExcelOps.calc.CellKind kind = MelmeTro.ExcelOps.calc.CellKind.General;
	private ElementNode writer = null;
	/// <summary>
	/// Raw text written into the XML for the inline-string, shared-string and default kinds.
	/// </summary>
	private string storedText = EmptyText;
	internal byte state;
	internal int row;
	internal short column;
	private int sequence = -1;
	/// <summary>
	/// With parseAsDate or parseAsNumber set, ToXml tries to convert a cell of kind Unkown to a
	/// number; parseAsDate takes precedence.
	/// </summary>
	internal bool parseAsNumber;
	internal bool parseAsDate;
	private static string EmptyText = "";
	public Cell2(Worksheet sheet, int row, short column)
	{
		this.sheet = sheet;
		this.row = row;
		this.column = column;
	}
	/// <summary>
	/// Cells at or after start move by count; the new column is narrowed back to short.
	/// </summary>
	public void ShiftColumn(int start, int count)
	{
		if (this.column >= start)
		{
			this.column = (short)((int)this.column + count);
		}
	}
	public void ShiftRow(int start, int count)
	{
		if (this.row >= start)
		{
			this.row += count;
		}
	}
	/// <summary>
	/// Asks the calc engine's ChangedCells index which cells depend on this sheet, row and column.
	/// </summary>
	public ListWrapper<Cell2> GetDependents()
	{
		DependencyIndex index = this.sheet.GetWorkbook().GetCalcEngine().ChangedCells;
		ListWrapper<Cell2> result = index.FindDependents(this.sheet, this.row, this.column);
		return result;
	}
	public Worksheet GetSheet()
	{
		Worksheet result = this.sheet;
		return result;
	}
	public object GetValue()
	{
		object result = this.value;
		return result;
	}
	internal void SetValueText(string text)
	{
		this.storedText = text;
	}
	/// <summary>
	/// Empty and CircularReference values display as "". A block wider than one column displays the
	/// InvalidValue text, and a single-column block displays its first element.
	/// </summary>
	public string GetDisplayText()
	{
		if (this.value is ErrorValue)
		{
			if (this.value == ErrorValue.Empty || this.value == ErrorValue.CircularReference)
			{
				return "";
			}
			return ((ErrorValue)this.value).GetText();
		}
		else if (this.value is ValueBlock)
		{
			ValueBlock block = (ValueBlock)this.value;
			if (block.ColumnCount() > 1)
			{
				return ErrorValue.InvalidValue.GetText();
			}
			object[] array = block.Flatten(false);
			if (array.Length <= 0)
			{
				return "";
			}
			if (array[0] != null)
			{
				return array[0].ToString();
			}
			return "";
		}
		else
		{
			return FormulaUtil.ToText(this.value);
		}
	}
	public object GetCalculatedValue()
	{
		if (this.formula != null && this.state != 0 && this.formula != FormulaNode.Empty)
		{
			// In state 1 the cell is marked 2 before evaluation, so a formula that reads this cell
			// again lands in case 2 and gets CircularReference.
			switch (this.state)
			{
			case 1:
				this.state = 2;
				object obj = this.formula.Evaluate(this.row, this.column, this.sheet);
				// SkippedMarker puts the cell back in state 1 so that a later read evaluates it
				// again; the marker itself is returned to the caller.
				if (obj == FormulaNode.SkippedMarker)
				{
					this.state = 1;
					object result = obj;
					return result;
				}
				this.SetValue(obj);
				this.state = 0;
				break;
			case 2:
				// Reached on re-entry during evaluation; the state stays 2 here.
				this.SetValue(ErrorValue.CircularReference);
				break;
			}
		}
		return this.value;
	}
	public void SetValueFromUser(object newValue, bool clearFormula)
	{
		if (this.formula != null && clearFormula)
		{
			this.SetFormula(null);
		}
		this.SetValue(newValue);
	}
	public bool HasFormula()
	{
		bool result = this.formula != null;
		return result;
	}
	internal void SetValue(object newValue)
	{
		// An unchanged value returns without notifying anyone; null over null and Equals-equal
		// values both count as unchanged.
		if ((newValue == null && newValue == this.value) || (newValue != null && newValue.Equals(this.value)))
		{
			return;
		}
		this.value = newValue;
		// Until the sheet is ready, values are stored silently, without queueing dependents.
		if (this.sheet.isReady)
		{
			// Resetting the kind makes ToXml work out the cell type again from the new value.
			this.kind = MelmeTro.ExcelOps.calc.CellKind.Unkown;
			this.sheet.NotifyRowChanged(this.row, (int)this.column);
			if (this.dependents != null)
			{
				// Dependents from both sources are enqueued; the queue ignores a cell whose key is
				// already present, so overlap between the sources is harmless.
				foreach (Cell2 current in this.dependents.Values())
				{
					this.sheet.GetWorkbook().GetCalcEngine().CellQueue.Enqueue(current);
				}
			}
			using (ListWrapperEnumerator<Cell2> enumerator = this.GetDependents().CreateEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Cell2 current = enumerator.Current;
					this.sheet.GetWorkbook().GetCalcEngine().CellQueue.Enqueue(current);
				}
			}
		}
	}
	public void SetFormulaText(string text, bool clearValue)
	{
		if (this.value != null && clearValue)
		{
			this.SetValue(null);
		}
		// Text equal to the current display, edit or pending form is treated as no change, and so
		// is null when there is no formula.
		if ((text == null && this.formula == null) || (text != null && (text.Equals(this.GetFormulaDisplayText()) || text.Equals(this.GetEditText()) || text.Equals(this.pendingFormula))))
		{
			return;
		}
		this.pendingFormula = text;
		// The text is only stored and the cell enqueued here; parsing waits for Recalculate.
		this.sheet.GetWorkbook().GetCalcEngine().CellQueue.Enqueue(this);
		this.sheet.GetWorkbook().GetCalcSettings().Calculated = false;
		this.sheet.GetWorkbook().GetCalcSettings().Strict = false;
	}
	internal void Recalculate()
	{
		if (this.pendingFormula == null || this.pendingFormula.Length <= 0)
		{
			return;
		}
		ExcelWorkbook workbook = this.sheet.GetWorkbook();
		// The saved setting is restored after parsing. Text that came from formulaText, which is
		// produced with caching off, is parsed with it off; text that came from editText, produced
		// with it on, is parsed with it on.
		bool flag = workbook.GetCalcSettings().IsCached();
		if (this.formulaText != null && this.formulaText.Length > 0)
		{
			workbook.GetCalcSettings().SetCached(false);
		}
		else
		{
			if (this.editText != null && this.editText.Length > 0)
			{
				workbook.GetCalcSettings().SetCached(true);
			}
		}
		FormulaParser parser = workbook.GetCalcEngine().GetGraph();
		FormulaNode node = parser.Parse(this.row, this.column, this.sheet.GetWorkbook(), this.pendingFormula);
		workbook.GetCalcSettings().SetCached(flag);
		this.SetFormula(node);
		if (node != FormulaNode.Empty)
		{
			this.pendingFormula = null;
			this.formulaText = null;
			this.editText = null;
		}
	}
	public FormulaNode GetFormula()
	{
		// Pending text is parsed on read, so the node returned reflects the latest SetFormulaText.
		this.Recalculate();
		FormulaNode result = this.formula;
		return result;
	}
	internal void SetFormula(FormulaNode node)
	{
		RecalcEngine engine = this.sheet.GetWorkbook().GetCalcEngine();
		// The same key that PendingCellQueue uses. Sheet index 1, row 2, column 3 gives
		// 17179869184 + 32768 + 3 = 17179901955; keys stay distinct while column < 16384 and row <
		// 2^20.
		long key = ((long)this.sheet.GetStyleIndex() << 34) + ((long)this.row << 14) + (long)this.column;
		if (engine.PendingCells.ContainsKey(key))
		{
			engine.PendingCells.Remove(key);
		}
		// The old registration is dropped before the new node registers this cell, so it is never
		// listed under both formulas.
		engine.ChangedCells.Remove(this);
		if (this.formula != null)
		{
			this.formula.RemoveDependent(this);
		}
		this.formula = node;
		if (this.formula != null)
		{
			this.formula.AddDependent(this);
		}
		this.formulaText = null;
		this.editText = null;
		this.pendingFormula = null;
		if (this.formula != null && this.formula != FormulaNode.Empty)
		{
			engine.CellQueue.Enqueue(this);
			// A volatile function call at the root stays registered in PendingCells under this
			// cell's key.
			if (this.formula is FunctionCallNode && ((FunctionCallNode)this.formula).IsVolatile())
			{
				engine.PendingCells.Put(key, this);
			}
		}
	}
	public string GetFormulaDisplayText()
	{
		// Formatted with caching off the first time it is needed, then kept in formulaText; the
		// workbook setting is restored afterwards.
		if (this.formulaText == null && this.formula != null)
		{
			bool flag = this.sheet.GetWorkbook().GetCalcSettings().IsCached();
			this.sheet.GetWorkbook().GetCalcSettings().SetCached(false);
			this.formulaText = this.formula.Format(this.row, this.column, this.sheet.GetWorkbook().GetCalcSettings());
			this.sheet.GetWorkbook().GetCalcSettings().SetCached(flag);
		}
		string result = this.formulaText;
		return result;
	}
	public void SetDisplayFormula(string text)
	{
		// Setting formulaText as well makes Recalculate parse this text with caching off.
		this.pendingFormula = (this.formulaText = text);
	}
	public string GetEditText()
	{
		// Formatted with caching on the first time it is needed, then kept in editText.
		if (this.editText == null && this.formula != null)
		{
			bool flag = this.sheet.GetWorkbook().GetCalcSettings().IsCached();
			this.sheet.GetWorkbook().GetCalcSettings().SetCached(true);
			this.editText = this.formula.Format(this.row, this.column, this.sheet.GetWorkbook().GetCalcSettings());
			this.sheet.GetWorkbook().GetCalcSettings().SetCached(flag);
		}
		string result = this.editText;
		return result;
	}
	public string GetAddress()
	{
		// The row is stored zero-based, so row 4 appears as "5" in the address.
		string result = FormulaUtil.ColumnToLetters((int)this.column) + (this.row + 1);
		return result;
	}
	internal void CopyFormula()
	{
		if (this.formula != null)
		{
			// The clone is moved to this cell's own position and then registered through
			// SetFormula, so dependencies and queueing follow the copy.
			FormulaNode relocated = (FormulaNode)this.formula.Clone();
			relocated = relocated.Relocate(this.row, this.column, this.sheet, this.sheet.GetWorkbook());
			this.SetFormula(relocated);
		}
	}
	public void DetachFormula()
	{
		// Only the dependency registration is dropped; the formula itself stays on the cell.
		if (this.formula != null)
		{
			this.formula.RemoveDependent(this);
		}
	}
	internal string GetRawFormula()
	{
		string result = this.pendingFormula;
		return result;
	}
	public MelmeTro.ExcelOps.calc.CellKind GetKind()
	{
		MelmeTro.ExcelOps.calc.CellKind result = this.kind;
		return result;
	}
	public void SetKind(MelmeTro.ExcelOps.calc.CellKind newKind)
	{
		this.kind = newKind;
	}
	public void SetWriter(ElementNode element)
	{
		this.writer = element;
	}
	public string ToXml()
	{
		// Empty cells produce no element at all.
		if (this.IsEmpty())
		{
			return "";
		}
		XmlBuilder builder = new XmlBuilder("c");
		string text = EmptyText;
		// The writer element is kept and reused between calls, so a "t" attribute set earlier
		// remains unless a later branch overwrites or removes it.
		if (this.writer == null)
		{
			this.writer = ElementNode.Create("c");
		}
		switch (this.kind)
		{
		case CellKind.InlineString:
			// The inline text is written as it is, with no <v> wrapper and no escaping.
			this.writer.SetAttribute("t", "inlineStr");
			text = this.storedText;
			break;
		case CellKind.SharedString:
			this.writer.SetAttribute("t", "s");
			text = "<v>" + this.storedText + "</v>";
			break;
		case CellKind.Boolean:
			this.writer.SetAttribute("t", "b");
			// A value equal to true is written as "1"; any other value is written as "0".
			text = "<v>" + (this.value.Equals(true) ? "1" : "0") + "</v>";
			break;
		case CellKind.Unkown:
			if (this.value != null)
			{
				bool flag = true;
				if (this.parseAsDate)
				{
					try
					{
						// A successful parse replaces the stored value with its serial number. The
						// workbook calc setting's IsEnabled result is passed as use1904.
						this.value = DateHelper.ToSerialNumber(FlexibleDateTime.Parse(this.value.ToString()).GetDateTime(), this.sheet.GetWorkbook().GetCalcSettings().IsEnabled());
						flag = false;
					}
					catch (Exception)
					{
					}
				}
				else
				{
					if (this.parseAsNumber)
					{
						try
						{
							// The converted value replaces this.value, so later calls already see
							// a double; a parse failure leaves the value as it was and flag true.
							this.value = double.Parse(this.value.ToString());
							flag = false;
						}
						catch (Exception)
						{
						}
					}
				}
				if (flag)
				{
					// Values that were not converted are written as string-typed and escaped for
					// XML.
					this.writer.SetAttribute("t", "str");
					text = "<v>" + System.Security.SecurityElement.Escape(this.value.ToString()) + "</v>";
				}
				else
				{
					this.writer.RemoveAttribute("t");
					// Converted numbers drop the "t" attribute and are written unescaped through
					// ToString.
					text = "<v>" + this.value.ToString() + "</v>";
				}
			}
			break;
		default:
			// storedText is preferred; otherwise the display text is written, without escaping.
			if (this.storedText != null && !this.storedText.Equals(EmptyText))
			{
				text = "<v>" + this.storedText + "</v>";
			}
			else
			{
				text = "<v>" + this.GetDisplayText() + "</v>";
			}
			break;
		}
		string text2 = this.GetFormulaDisplayText();
		if (text2 == null)
		{
			// Without a parsed formula, the raw pending text is written, so an unparsed formula is
			// still saved.
			text2 = this.GetRawFormula();
		}
		// "r" is refreshed on every call, so a shifted cell writes its current address.
		this.writer.SetAttribute("r", this.GetAddress());
		builder.WriteRaw(this.writer.ToXml());
		// The element is written first, then <f> when there is a formula, then the value text.
		if (text2 != null && text2.Length > 0)
		{
			builder.WriteRaw("<f>" + System.Security.SecurityElement.Escape(text2) + "</f>");
		}
		builder.WriteRaw(text);
		builder.EndElement();
		return builder.ToString();
	}
	public int GetSequence()
	{
		int result = this.sequence;
		return result;
	}
	public void SetSequence(int newSequence)
	{
		this.sequence = newSequence;
	}
	public bool IsEmpty()
	{
		// A cell is empty only when its value is null or "" and it has no formula in any form,
		// parsed or text.
		bool result = (this.value == null || this.value.Equals("")) && this.pendingFormula == null && this.editText == null && this.formulaText == null && this.formula == null;
		return result;
	}
}
}

namespace MelmeTro.ExcelOps.calc
{
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;



/// <summary>
/// Writes engine log messages to a file.
/// </summary>
public class DefaultLogger : FormulaEngine.Logger
{
	/// <summary>
	/// A null or empty path turns logging off; Log then returns without writing.
	/// </summary>
	private string logFile;
	private RSBContext context = null;
	
	/// <summary>
	///   This is the default Engine Logger provider
	/// </summary>
	public DefaultLogger(RSBContext ctx, string logfile)
	{
	    context = ctx;
	    logFile = logfile;
	}
	
	/// <summary>
	/// This method prints Engine Debug Information to the selected destination
	/// </summary>
	public void Log(string message)
	{
		if (logFile == null || logFile.Length <= 0)
		{
			return;
		}

		if (message == null)
		{
			message = "";
		}

		
		try
		{
			// Any write failure is rethrown as a FormulaException that carries the original
			// exception's message.
			FormulaEngine.GeneralHelper.WriteEncodedText(context, message, logFile, true);
		}
		catch (Exception e)
		{
			throw new FormulaEngine.FormulaException(FormulaEngine.RecalcEngine.OpVolatile, FormulaEngine.GeneralHelper.GetExceptionMessage(e));
		}
	}
}
}

namespace MelmeTro.ExcelOps.calc
{
	
	public class DefinedName
	{
		public string Name;
		public string Value;
	}
}

namespace FormulaEngine
{
using System.Collections.Generic;

internal sealed class PendingCellQueue
{
	/// <summary>
	/// Keys seen since the last Clear, packed the same way as in Cell2.SetFormula; the stored int
	/// is not read.
	/// </summary>
	private MelmeTro.ExcelOps.calc.MyHashtable<long, int> keys = new MelmeTro.ExcelOps.calc.MyHashtable<long, int>(32);
	private ListWrapper<Cell2> cells = new ListWrapper<Cell2>();
	/// <summary>
	/// Index of the next cell that Dequeue returns; cells before it have been handed out but stay
	/// in the list.
	/// </summary>
	private int position = 0;
	public int GetPendingCount()
	{
		// Enqueuing A, B and A again stores 2 keys; after one Dequeue the pending count is 2 − 1 =
		// 1.
		int result = this.keys.Size() - this.position;
		return result;
	}
	public void Clear()
	{
		this.keys.Clear();
		this.cells.Clear();
		this.position = 0;
	}
	public void Enqueue(Cell2 cell)
	{
		long key = ((long)cell.GetSheet().GetStyleIndex() << 34) + ((long)cell.row << 14) + (long)cell.column;
		if (this.keys.ContainsKey(key))
		{
			// A key already present, including one for a cell that has been dequeued, is ignored
			// until Clear, and the cell's state is left unchanged.
			return;
		}
		this.keys.Put(key, 0);
		this.cells.Add(cell);
		// Only newly added cells are marked for evaluation.
		cell.state = 1;
	}
	public Cell2 Dequeue()
	{
		// Returns null when nothing is left; Dequeue advances the cursor without removing the
		// cell.
		if (this.keys.Size() == 0 || this.position == this.keys.Size())
		{
			return null;
		}
		Cell2 result = this.cells.ElementAt(this.position);
		this.position++;
		return result;
	}
}
}

namespace FormulaEngine
{


internal sealed class CellRange
{
	/// <summary>
	/// The shared empty range has no sheet and -1 for every bound.
	/// </summary>
	public static CellRange Empty = new CellRange((Worksheet)null, -1, -1, -1, -1);
	private Worksheet sheet;
	private int firstRow = -1;
	private int firstColumn = -1;
	private int lastRow = -1;
	private int lastColumn = -1;
	public CellRange(Worksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		this.Initialize(sheet, firstRow, firstColumn, lastRow, lastColumn);
	}
	public CellRange(Worksheet sheet, string address)
	{
		int num = -1;
		string text = null;
		string text2 = null;
		// Splits "A1:B2" at the colon into its two corner addresses.
		if ((num = address.IndexOf(":")) != -1)
		{
			text = TextHelper.Slice(address, 0, num);
			text2 = TextHelper.Tail(address, num + 1);
		}
		else
		{
			// A single address such as "C3" serves as both corners.
			text = (text2 = address);
		}
		int[] startRow = new int[1];
		int[] startColumn = new int[1];
		int[] endRow = new int[1];
		int[] endColumn = new int[1];
		FormulaUtil.ParseCellAddress(text, startRow, startColumn);
		FormulaUtil.ParseCellAddress(text2, endRow, endColumn);
		this.Initialize(sheet, startRow[0], startColumn[0], endRow[0], endColumn[0]);
	}
	private void Initialize(Worksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		this.sheet = sheet;
		this.firstRow = firstRow;
		this.firstColumn = firstColumn;
		this.lastRow = lastRow;
		this.lastColumn = lastColumn;
		// Swapping keeps first ≤ last, so "B3:A1" becomes the same range as "A1:B3".
		if (this.firstRow > this.lastRow)
		{
			int num = this.firstRow;
			this.firstRow = this.lastRow;
			this.lastRow = num;
		}
		if (this.firstColumn > this.lastColumn)
		{
			int num = this.firstColumn;
			this.firstColumn = this.lastColumn;
			this.lastColumn = num;
		}
	}
	public bool Contains(Worksheet target, int row, int column)
	{
		// The sheet is compared by reference, and both ends of the range are included.
		return this.sheet == target && row >= this.firstRow && row <= this.lastRow && column >= this.firstColumn && column <= this.lastColumn;
	}
	public Worksheet GetSheet()
	{
		Worksheet result = this.sheet;
		return result;
	}
	public int GetFirstRow()
	{
		int result = this.firstRow;
		return result;
	}
	public int GetFirstColumn()
	{
		int result = this.firstColumn;
		return result;
	}
	public int GetLastRow()
	{
		int result = this.lastRow;
		return result;
	}
	public int GetLastColumn()
	{
		int result = this.lastColumn;
		return result;
	}
	public int GetRowCount()
	{
		// Bounds are inclusive: rows 2 through 4 give 4 − 2 + 1 = 3.
		int result = this.lastRow - this.firstRow + 1;
		return result;
	}
	public int GetColumnCount()
	{
		int result = this.lastColumn - this.firstColumn + 1;
		return result;
	}
	public string GetFullAddress()
	{
		TextBuilder dc = new TextBuilder();
		if (this.sheet != null)
		{
			// The sheet name is prefixed as it is, followed by "!".
			dc.Append(this.sheet.GetSheetName());
			dc.Append("!");
		}
		dc.Append(this.ToString());
		string result = dc.Text();
		return result;
	}
	/// <summary>
	/// Always written as two corners, so a one-cell range prints as "C3:C3".
	/// </summary>
	public override string ToString()
	{
		TextBuilder dc = new TextBuilder();
		dc.Append(FormulaUtil.ColumnToLetters(this.firstColumn));
		dc.Append((object)(this.firstRow + 1));
		dc.Append(":");
		dc.Append(FormulaUtil.ColumnToLetters(this.lastColumn));
		dc.Append((object)(this.lastRow + 1));
		string result = dc.Text();
		return result;
	}
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (!(obj is CellRange))
		{
			return false;
		}
		CellRange other = (CellRange)obj;
		// Only the four bounds are compared, so equal bounds on two different sheets count as
		// equal.
		return other.GetFirstRow() == this.firstRow && other.GetLastRow() == this.lastRow && other.GetFirstColumn() == this.firstColumn && other.GetLastColumn() == this.lastColumn;
	}
}
}
