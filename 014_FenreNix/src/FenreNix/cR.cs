namespace FenreNix
{
	/// <summary>
	/// Copies a file to another path.
	/// </summary>
	internal static class cR
	{
		internal static void u<T0, T1>(T1 info, T0 path, char key1, int key2) where T0 : class where T1 : class {
			((System.IO.FileInfo) (object) info).CopyTo((string) (object) path);
		}
	}
}
