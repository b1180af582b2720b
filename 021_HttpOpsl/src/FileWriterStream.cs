using System;
using System.IO;

namespace	HttpOpsl
{
	sealed class FileWriterStream : StreamWrapper2
	{
		internal FileWriterStream(FileReference file)
		: this(file.GetFullPath(), false)
		{
		}
		
		internal FileWriterStream(string file, bool append)
		: this(file, append, FileShare.None)
		{
		}
		
		internal FileWriterStream(string file, bool append, FileShare share)
		{
			try
			{
				BaseStream = FileReference.OpenStream(file, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			}
			catch(Exception ex)
			{
				throw new IOException(ExceptionHelper.L<Exception>(ex, 585, 'ɵ'), ex);
			}
		}
		
		internal static string ConcatStrings<T0, T1, T2>(T0 first, T2 second, T1 third, int key1, short key2)
		{
			if((key2 ^ key1) - 15 != 0)
			return null;
			return string.Concat(first, second, third);
		}
		
		internal static bool IsDaylightTime<T0>(T0 zone, DateTime time, int key1, int key2)
		where T0 : TimeZone
		{
			if((key1 ^ key2) - 39 != 0)
			return true;
			return zone.IsDaylightSavingTime(time);
		}
	}
}
