namespace FenreNix
{
	/// <summary>
	/// The file length and time part helpers of the files and dates.
	/// </summary>
	internal static class MonthReader
	{
		internal static long K<T0>(T0 info, char key1, int key2) where T0 : class {
			return ((System.IO.FileInfo) (object) info).Length;
		}

		internal static int x(ref System.DateTime time, char key1, int key2) {
			return time.Millisecond;
		}
	}
}
