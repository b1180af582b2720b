using System.IO;

namespace QuadeRix
{
	/// <summary>Holds the file-attribute helper; the two marks are ignored.</summary>
	internal static class ConfigKeys4
	{
		internal static FileAttributes GetFileAttributes<T0>(T0 path, char mark, int check) where T0 : class
		{
			return File.GetAttributes((string)(object)path);
		}
		/// <summary>The text of the last Win32 error, for the CryptoAPI failures.</summary>
		internal static string GetTempFileNameOrDomain(char key, int check) { return zalvodor.Win32Platform.GetLastErrorMessage(); }
	}
}
