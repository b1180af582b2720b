using System.IO;

namespace ZipOpsc
{
	/// <summary>The path helper ZipTaskBase calls with two extra key arguments it does not use.</summary>
	internal sealed class PathCharHelper
	{
		/// <summary>The folder of a file path.</summary>
		internal static string G<T0>(T0 path, char key1, int key2) where T0 : class
		{
			return Path.GetDirectoryName((string)(object)path);
		}
	}
}
