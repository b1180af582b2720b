using System;
using MelmeTro;

namespace AS2Connector34y
{
	/// <summary>
	/// This class is used to handle file locking for tasks.
	/// </summary>
	public class TaskLock
	{
		/// <summary>
		/// Create a lock file beside the given file, named after the
		/// task with a .lock extension. If this was successful, it
		/// returns its path, otherwise it returns an empty string.
		/// </summary>
		/// <param name="ctxt">RSBContext</param>
		/// <param name="filename">Filename being processed.</param>
		/// <param name="taskname">Name of the task</param>
		public static String AcquireLock(RSBContext ctxt, String filename, String taskname)
		{
			// The lock file sits beside filename and is named after the safe form of the task name
			// plus ".lock".
			IComparable<String> lock_file = FileHelper.GetSiblingPath(filename, FileHelper.ToSafeName(ctxt, taskname) + ".lock");
			// An existing lock file means the task is already held, and "" is returned.
			if (!FileHelper.Exists(lock_file as String)) {
				bool created;
				FileHelper.EnsureDirectory(ctxt, filename);
				ManagedFile lock_item = new ManagedFile(lock_file as String);
				created = lock_item.CreateNew();
				// "" is also returned when CreateNew reports that the file could not be created.
				return created ? (lock_file as String) : "";
			}
			
			return "";
		}

		/// <summary>
		/// Remove the task lock.
		/// </summary>
		/// <param name="ctxt">RSBContext</param>
		/// <param name="lockfile">Lock file path</param>
		public static void ReleaseLock(RSBContext ctxt, String lockfile)
		{
			// Releasing a missing lock does nothing. The result of TryDelete is not checked.
			if (!FileHelper.Exists(lockfile)) {
				return;
			}
			ManagedFile lock_item=new ManagedFile(lockfile);
			lock_item.TryDelete();
		}
	}
}
