using System.Diagnostics;

namespace FenreNix
{
	internal static class aP
	{
		/// <summary>
		/// The major part of a file version when key1 XOR key2 is 81, the minor part when it is 82.
		/// </summary>
		internal static int D(FileVersionInfo info, int key1, char key2) {
			return (key1 ^ key2) == 81 ? info.FileMajorPart : info.FileMinorPart;
		}
	}
}
