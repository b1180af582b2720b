namespace FenreNix
{
	/// <summary>
	/// The thread and time zone of the caller.
	/// </summary>
	internal static class ArrayGetHelper
	{
		internal static System.TimeZone i(char key1, char key2) {
			return System.TimeZone.CurrentTimeZone;
		}

		internal static System.Threading.Thread CurrentThread(char key1, char key2) {
			return System.Threading.Thread.CurrentThread;
		}
	}
}
