/*
 * Wraps a path so callers can probe, delete and create files or directories mostly without
 * handling exceptions. The constructor builds a FileInfo unless the path is empty or rejected, and
 * a null FileInfo then reads as a missing file. In that case Exists and IsDirectory return false,
 * GetName returns an empty string, and TryRemove, GetSize and CreateDirectory catch the failure.
 * GetFullName and GetLastWriteTicks do not catch it. FromPath picks a random name inside a
 * directory, or a temporary file when none is given.
 */
using System;
using System.IO;

namespace HttpOpsl {
	/// <summary>
	/// A FileHandle is used instead of a straight FileInfo to mask FileInfo's
	///  insistance that all exception conditions throw an exception instead of
	///  returning false.
	/// </summary>
	internal sealed class FileHandle {
		private FileInfo file;
		private FileNotFoundException notFoundException = null;
		private AlgorithmIdentifierEncoder.AlgorithmHolder pathHolder = new AlgorithmIdentifierEncoder.AlgorithmHolder();

		internal FileHandle(string path) {
			pathHolder.Value = path;
			if (!"".Equals(path)) {
				try {
					file = new FileInfo(path);
				} catch (Exception) {
					file = null;
				}
			} else {
				file = null;
			}
			// Built up front so GetFullName can throw it with the original path in the message.
			notFoundException = new FileNotFoundException("File " + path + " not found.");
		}

		internal string GetName() {
			return file == null ? "" : file.Name;
		}

		internal bool Exists() {
			// FileInfo.Exists is false for a directory, so IsDirectory is checked too.
			return file == null ? false : file.Exists || IsDirectory();
		}

		internal bool TryRemove() {
			try {
				if (IsDirectory()) {
					Directory.Delete(file.FullName);
				} else {
					file.Delete();
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		internal long GetSize() {
			try {
				return file.Length;
			} catch (Exception) {
				return 0;
			}
		}

		internal long GetLastWriteTicks() {
			long returnValue;
			DateTime lastWrite = file.LastWriteTime;
			returnValue = UnixTimeConverter.ToUnixTime(lastWrite.Ticks);
			return returnValue;
		}

		internal static FileHandle FromPath(string directory) {
			string path;
			if (directory == null || "".Equals(directory)) {
				// GetTempFileName also creates the empty file on disk.
				path = Path.GetTempFileName();
			} else {
				path = Path.Combine(directory, Path.GetRandomFileName());
			}
			return new FileHandle(path);
		}

		internal string GetFullName() {
			if (file == null) {
				throw notFoundException;
			}
			return file.FullName;
		}

		internal string GetPath() {
			object returnValue;
			if (file != null) {
				returnValue = file.FullName;
			} else {
				returnValue = pathHolder.Value;
			}
			return returnValue as string;
		}

		internal bool IsDirectory() {
			return file == null ? false : Directory.Exists(file.FullName);
		}

		internal bool TryCreateDirectory() {
			bool returnValue;
			returnValue = CreateDirectory(false);
			return returnValue;
		}

		internal bool CreateDirectory(bool isDirectory) {
			try {
				// A path with no extension is treated as a directory: "out/logs" creates out/logs,
				// while "out/a.txt" creates only out.
				if (isDirectory || !Path.HasExtension(file.FullName)) {
					Directory.CreateDirectory(Path.GetFullPath(file.FullName));
				} else {
					Directory.CreateDirectory(Path.GetDirectoryName(file.FullName));
				}
			} catch (Exception) {
				return false;
			}
			return true;
		}

		internal static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share) {
			object stream = new FileStream(path, mode, access, share);
			return (Stream)stream;
		}
	}
}
