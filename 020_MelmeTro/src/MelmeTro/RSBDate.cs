using System;

namespace MelmeTro
{
	public enum TimeInterval
	{
		Day
	}

	/// <summary>
	/// Date helpers of the calendar feed formatter.
	/// </summary>
	public class RSBDate
	{
		public static DateTime Now
		{
			get { return DateTime.Now; }
		}

		public static DateTime ParseRssDate(string value)
		{
			return MelmeTro.core.Utilities.ParseDate(value);
		}

		public static int GetMin(ref DateTime value)
		{
			return value.Minute;
		}

		public static void AddPart(ref DateTime value, TimeInterval part, double amount)
		{
			value = value.AddDays(amount);
		}

		/// <summary>
		/// An empty format gives the iCalendar form, such as 20240131T100000.
		/// </summary>
		public static string GetString(DateTime value, string format)
		{
			return value.ToString(String.IsNullOrEmpty(format) ? "yyyyMMdd'T'HHmmss" : format, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
