using System;

namespace QuadeRix
{
	/// <summary>
	/// Date arithmetic for the certificate builders (the end of a validity period).
	/// </summary>
	internal static class DateHelper
	{
		internal static DateTime AddDaysTo(ref DateTime date, double days, int key1, int key2)
		{
			return date.AddDays(days);
		}
	}
}
