using System.Collections;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Holds the list and file helpers that UntypedList, Utils and the file transfer code call.
	/// </summary>
	internal partial class FileAttributeHelper
	{
		/// <summary>
		/// Removes count items from index on; the last two arguments are ignored.
		/// </summary>
		internal static void RemoveItems<T0>(T0 list, int index, int count, char mark, int check) where T0 : ArrayList
		{
			list.RemoveRange(index, count);
		}

		/// <summary>
		/// Removes count items from index on; the last two arguments are ignored.
		/// </summary>
		internal static void f<T0>(T0 list, int index, int count, char mark, int check) where T0 : ArrayList
		{
			list.RemoveRange(index, count);
		}

		/// <summary>
		/// The attributes of a file or folder; the two numbers are ignored.
		/// </summary>
		internal static FileAttributes q<T0>(T0 info, int seed, int check) where T0 : FileSystemInfo
		{
			return info.Attributes;
		}
	}
}
