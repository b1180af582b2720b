namespace QuadeRix
{
	/// <summary>The check TransferHelper makes on each listed path before it sends it.</summary>
	internal static class FileModeCheck
	{
		/// <summary>Whether the path names a file that is still there (the last two arguments are not used).</summary>
		internal static bool l(string path, int key1, int key2)
		{
			return System.IO.File.Exists(path);
		}
	}
}
