namespace FenreNix
{
	/// <summary>
	/// The attributes of a file.
	/// </summary>
	internal static class IK
	{
		internal static System.IO.FileAttributes U(System.IO.FileInfo info, int key1, int key2) {
			return info.Attributes;
		}
	}
}
