namespace MelmeTro.SellanexOps
{
	internal static partial class GetReceipt
	{
		/// <summary>
		/// Reads the high-resolution counter, in the ticks pg_RSBrestrict_rst.TryGetPerformanceFrequency
		/// gives the frequency of; false when the counter is not high-resolution. The last two
		/// arguments are not used.
		/// </summary>
		internal static bool R(ref long counter, int key1, int key2)
		{
			counter = System.Diagnostics.Stopwatch.GetTimestamp();
			return System.Diagnostics.Stopwatch.IsHighResolution;
		}
	}
}
