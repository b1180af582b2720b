/*
 * Wraps one path in a FileInfo kept in an MdnState and answers file-system questions about it:
 * name, existence, deletion, timestamps, creation and directory listing. The constructor leaves
 * TargetFile null when the path is empty or FileInfo rejects it; GetName, IsAccessible, GetPath,
 * Exists and IsDirectory then fall back to empty, false or the raw path. Exists reports an
 * existing directory and IsDirectory an existing file, and TryDelete and SetLastWriteTime branch
 * on Exists. The listing methods cut each entry to its last path segment and return null on any
 * failure.
 */
using System;
using System.Collections;
using System.IO;

namespace AS2Connector34y
{
	/// <summary>
	/// Summary description for File.
	/// </summary>
	public class ManagedFile
	{
		private String path;
		private MelmeTro.As2connectorOps.As2ReceiveMDN.MdnState state;

		internal ManagedFile(String filePath)
		{
            state = new MelmeTro.As2connectorOps.As2ReceiveMDN.MdnState();
            Boolean hasPath;
			state.NotFound = null as System.IO.FileNotFoundException;
			path = filePath;

			// A null filePath is not equal to "", so it reaches new FileInfo(null), which throws
			// and is caught, leaving TargetFile null.
			hasPath = !String.Equals(filePath, "");

			if (!hasPath)
			{
				state.TargetFile = null as FileInfo;
			}
			else
			{
				try
				{
					state.TargetFile = new FileInfo(filePath);
				}
				catch (Exception)
				{
					state.TargetFile = null as FileInfo;
				}
			}

			state.NotFound = new FileNotFoundException("File " + filePath + " not found.");
		}

		internal String GetName()
		{
			String name;
			Boolean hasFile = !(state.TargetFile == null);

			if (!hasFile)
			{
				name = "";
			}
			else
			{
				name = ((FileSystemInfo)state.TargetFile).Name;
			}

			return name;
		}

		internal Boolean IsAccessible()
		{
			Boolean accessible;
			Boolean hasFile = !(state.TargetFile == null);

			if (!hasFile)
			{
				accessible = false;
			}
			else
			{
				// TargetFile.Exists is true only for an existing file, so Exists() adds the
				// directory case.
				accessible = ((FileSystemInfo)state.TargetFile).Exists || Exists();
			}

			return accessible;
		}

		internal Boolean TryDelete()
		{
			Boolean deleted;

			try
			{
				// Exists() is true for a directory, so directories go to Directory.Delete, which
				// fails on a non-empty directory; that failure is caught and reported as false.
				Boolean isFile = !this.Exists();

				if (!isFile)
				{
					Directory.Delete(((FileSystemInfo)state.TargetFile).FullName);
				}
				else
				{
					((FileSystemInfo)state.TargetFile).Delete();
				}

				deleted = true;
			}
			catch (Exception)
			{
				deleted = false;
			}

			return deleted;
		}

		internal long GetLastWriteTime()
		{
			// Needs a non-null TargetFile; the ticks are passed to EpochConverter.ToEpochMillis.
			DateTime lastWrite = ((FileSystemInfo)state.TargetFile).LastWriteTime;
			return EpochConverter.ToEpochMillis(lastWrite.Ticks);
		}

		internal Boolean SetLastWriteTime(long millis)
		{
			Boolean updated;

			try
			{
				Boolean isFile = !this.Exists();

				if (!isFile)
				{
					DirectoryInfo directory = new DirectoryInfo(((FileSystemInfo)state.TargetFile).FullName);
					directory.LastWriteTime = new DateTime(EpochConverter.FromEpochMillis(millis));
				}
				else
				{
					((FileSystemInfo)state.TargetFile).LastWriteTime = new DateTime(EpochConverter.FromEpochMillis(millis));
				}

				updated = true;
			}
			catch (IOException)
			{
				updated = false;
			}

			return updated;
		}

		internal Boolean CreateNew()
		{
			Boolean created;
			Boolean missing = !(((FileSystemInfo)state.TargetFile).Exists);

			if (!missing)
			{
				created = false;
			}
			else
			{
				try
				{
					// FileMode.CreateNew fails if the file already exists, so the create itself is
					// the final existence check.
					FileStream stream = new FileStream(((FileSystemInfo)state.TargetFile).FullName, FileMode.CreateNew);
					stream.Close();
					created = true;
				}
				catch (IOException)
				{
					((FileSystemInfo)state.TargetFile).Refresh();
					missing = !(((FileSystemInfo)state.TargetFile).Exists);

					if (!missing)
					{
						created = false;
					}
					else
					{
						throw;
					}
				}
			}

			return created;
		}

		internal String GetPath()
		{
			String result;
			Boolean missing = state.TargetFile == null;

			if (!missing)
			{
				result = ((FileSystemInfo)state.TargetFile).FullName;
			}
			else
			{
				result = path;
			}

			return result;
		}

		internal Boolean Exists()
		{
			Boolean exists;
			Boolean hasFile = !(state.TargetFile == null);

			if (!hasFile)
			{
				exists = false;
			}
			else
			{
				exists = Directory.Exists(((FileSystemInfo)state.TargetFile).FullName);
			}

			return exists;
		}

		internal Boolean IsDirectory()
		{
			Boolean result;
			Boolean hasFile = !(state.TargetFile == null);

			if (!hasFile)
			{
				result = false;
			}
			else
			{
				result = File.Exists(((FileSystemInfo)state.TargetFile).FullName);
			}

			return result;
		}

		internal String[] GetFileNames()
		{
			try
			{
				// Any failure, including a null TargetFile or a missing directory, makes the
				// method return null.
				String[] entries = Directory.GetFileSystemEntries(((FileSystemInfo)state.TargetFile).FullName);
				String[] names = new String[entries.Length];

				for (int i = 0; i < names.Length; i++)
				{
					names[i] = StringUtil.NullToEmpty(entries[i]);
					// Cutting after the last '/' and then the last '\' keeps only the final
					// segment, so "in/sub\a.edi" gives "a.edi"; with no separator LastIndexOf
					// gives -1 and Substring(0) keeps the whole name.
					int slash = names[i].LastIndexOf('/');
					names[i] = names[i].Substring(slash + 1);
					int backslash = names[i].LastIndexOf('\\');
					names[i] = names[i].Substring(backslash + 1);
				}

				return names;
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal String[] GetFilteredNames(IPolicyChecker filter)
		{
			try
			{
				String[] entries = Directory.GetFileSystemEntries(((FileSystemInfo)state.TargetFile).FullName);
				ArrayList accepted = new ArrayList();

				for (int i = 0; i < entries.Length; i++)
				{
					String name = StringUtil.NullToEmpty(entries[i]);
					int slash = name.LastIndexOf('/');
					name = name.Substring(slash + 1);
					int backslash = name.LastIndexOf('\\');
					name = name.Substring(backslash + 1);

					// The filter sees this ManagedFile and the bare name; an exception it throws
					// is caught below and turns the whole result into null.
					if (filter.IsAllowed(this, name))
					{
						accepted.Add(name);
					}
				}

				String[] names = new String[accepted.Count];

				for (int j = 0; j < names.Length; j++)
				{
					names[j] = ((String)accepted[j]);
				}

				return names;
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal static Stream OpenStream(String filePath, FileMode mode, FileAccess access, FileShare share)
		{
			Object stream = new FileStream(filePath, mode, access, share);
			return (Stream) stream;
		}

		/// <summary>
		/// Applies DateTime.SpecifyKind only when key1 XOR key2 equals 44; otherwise returns
		/// default(DateTime).
		/// </summary>
		internal static DateTime ConvertKind(DateTime value, DateTimeKind kind, int key1, short key2)
		{
			DateTime result = new DateTime();

			for (Int32 pass = 0; pass < 1; pass++)
			{
				switch ((key1 ^ key2) - 44 ^ pass)
				{
					case 0:
						result = DateTime.SpecifyKind(value, kind);
						break;
					default:
						result = new DateTime();
						break;
				}
			}

			return result;
		}
	}
}
