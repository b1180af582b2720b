namespace FenreNix
{
	/// <summary>
	/// The day of the year of a date.
	/// </summary>
	internal static class YG
	{
		internal static int a(ref System.DateTime time, int key1, int key2) {
			return time.DayOfYear;
		}
	}
}
