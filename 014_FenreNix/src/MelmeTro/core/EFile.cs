using System.IO;

namespace MelmeTro.core
{
	/// <summary>
	/// File helpers of the app server's settings and start.
	/// </summary>
	internal static class EFile
	{
		/// <summary>
		/// True for an existing file or folder.
		/// </summary>
		public static bool exists(string path) {
			return File.Exists(path) || Directory.Exists(path);
		}

		public static void delete(string path) {
			File.Delete(path);
		}
	}

	internal static class EDirectory
	{
		public static void create(DirectoryInfo directory) {
			directory.Create();
		}
	}

	internal static class ACast
	{
		public static int getInt32(string value) {
			return int.Parse(value.Trim());
		}
	}
}
