/*
 * Holds shared string constants that name entry kinds (file, dir, all, unknown), single-letter
 * open modes and flags, and the UTF-8 encoding name.
 */
namespace App.Archiving
{
	internal sealed class FileConstants
	{
		public static string FileType = "file";
		public static string DirType = "dir";
		public static string AllType = "all";
		public static string UnknownType = "unknown";
		public static string ReadMode = "r";
		public static string WriteMode = "w";
		public static string AppendMode = "+";
		public static string FileKind = "f";
		public static string BinaryMode = "b";
		public static string Empty = "";
		public static string Utf8Encoding = "utf-8";
	}
}
