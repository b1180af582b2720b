/*
 * Shared static strings for entry kinds (file, dir, all, unknown), open-mode letters and text
 * defaults; they are plain static fields, so an assignment anywhere changes them for every user.
 */
#pragma warning disable 219, 162


namespace shared30l
{
	internal sealed class FileConstants
	{
		public static string FileKind = "file";
		public static string DirKind = "dir";
		public static string AllKind = "all";
		public static string UnknownKind = "unknown";
		public static string ReadMode = "r";
		public static string WriteMode = "w";
		public static string AppendMode = "+";
		public static string FileTypeCode = "f";
		public static string BinaryMode = "b";
		public static string EmptyText = "";
		public static string Utf8Name = "utf-8";
	}
}
