/*
 * Takes and releases a file-based lock: a marker file in a folder, created by whoever gets there
 * first and held until it is deleted.
 */
using System;
using System.IO;
using System.Web;

namespace QuadeRix
{
	class FileLockHelper
	{
		public FileLockHelper()
		{
		}
		
		public static string ReadLockedFile(MelmeTro.RSBContext context, string folder, string name)
		{
			object lockFile, result;
			lockFile = FileUtils.CombineRelativePath(folder, PathAndCryptoSupport.JoinPaths<string, string>(FileUtils.GetFileName3(context, name), ".lock", 447, 408));
			// An empty result means the lock was not taken, either because the marker already
			// exists or because creating it failed.
			if (FileUtils.FileExists(lockFile as string)) 
			{
				result = "";
			}
			else
			{
				FileUtils.CreateDirectory(context, folder);
				result = new FileInfoWrapper((string)(lockFile)).TryCreate() ? (string)(lockFile) : "";
			}
			return result as string;
		}
		
		public static void ReleaseLock(MelmeTro.RSBContext context, String lockFile)
		{
			if (FileUtils.FileExists(lockFile))
			{
				new FileInfoWrapper(lockFile).Delete();
			}
		}
	}
}
