/*
 * Guards a local path with a marker file named after that path plus ".lock" inside a lock
 * directory. GetLock returns the marker's path, or an empty string when it already exists or
 * locking fails, and DeleteLock releases it.
 */
using System.IO;
using System.Net.Mail;

using MelmeTro.SqliteOps;

using SFTPConnector10X;

namespace MelmeTro.AppOps {
	public class ThreadSafeChecker {

		public static string GetLock(RSBContext ctx, string lockPath, string file) {
			var lockFile = Util.CombinePath(lockPath, Util.GetFileName(ctx, file) + ".lock");
			if (Util.FileExists(lockFile)) return "";

			Util.CreateDirectory(ctx, lockPath);
			// if fail to lock, return "";
			return new FileUtil(lockFile).Lock() ? lockFile : "";
		}

		public static void DeleteLock(RSBContext ctx, string lockFile) {
			if (Util.FileExists(lockFile)) new FileUtil(lockFile).Unlock();
		}
	}
}
