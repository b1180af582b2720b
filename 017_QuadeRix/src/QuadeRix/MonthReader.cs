namespace QuadeRix
{
	/// <summary>
	/// Date and file helpers that the engine calls with two unused key arguments.
	/// </summary>
	internal static class MonthReader
	{
		internal static int Q(ref System.DateTime time, char key1, int key2)
		{
			return time.Second;
		}

		internal static void DeleteFile<T0>(T0 path, int key1, int key2) where T0 : class
		{
			System.IO.File.Delete(path as string);
		}
	}
}
