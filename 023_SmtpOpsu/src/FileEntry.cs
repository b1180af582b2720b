using System;
using System.Collections;
using System.IO;
using nsoftware.Sys.Internal.Public;
namespace SmtpOpsu
{
	
	internal sealed class FileEntry
	{
		private RegistryStoreHandler.FileState state;
		private FileNotFoundException notFoundError = null;
		internal FileEntry(string path)
		{
			this.state.v = path;
			if (path.Equals(""))
			{
				this.state.X = null;
			}
			else
			{
				try
				{
					this.state.X = new FileInfo(path);
				}
				catch (Exception)
				{
					this.state.X = null;
				}
			}
			this.notFoundError = new FileNotFoundException("File " + path + " not found.");
		}
		internal FileEntry(string directory, string name) : this(FileEntry.CombinePaths(directory, name))
		{
		}
		private static string CombinePaths(string directory, string name)
		{
			string result;
			if (!directory.Equals("") || !name.Equals(""))
			{
				result = Path.Combine(directory, name);
			}
			else
			{
				result = "";
			}
			return result;
		}
		internal string GetPath()
		{
			object result;
			if (this.state.X == null)
			{
				result = "";
			}
			else
			{
				result = DecryptTransformBase.GetFileName<FileSystemInfo>(this.state.X, 'χ', 1002);
			}
			return result as string;
		}
		internal bool Exists()
		{
			return this.state.X != null && (this.state.X.Exists || this.IsDirectory());
		}
		internal bool TryCreate()
		{
			bool result;
			try
			{
				if (this.IsDirectory())
				{
					DirectoryEntry.DeleteDirectory(this.state.X.FullName, 454, 474);
				}
				else
				{
					this.state.X.Delete();
				}
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		internal long Length()
		{
			long result;
			try
			{
				result = this.state.X.Length;
			}
			catch (Exception)
			{
				result = 0L;
			}
			return result;
		}
		internal long LastWriteUnixMillis()
		{
			return UnixTimeConverter.ToUnixMillis(this.state.X.LastWriteTime.Ticks);
		}
		internal static FileEntry FromDirectory(string directory)
		{
			object path = null;
			if (EcPublicKey.IsEmptyOrRooted(directory, 601, 615))
			{
				path = Path.GetTempFileName();
			}
			else
			{
				path = Path.Combine(directory, Path.GetRandomFileName());
			}
			return new FileEntry(path as string);
		}
		public static string GetSeparator()
		{
			return Convert.ToString(Path.DirectorySeparatorChar);
		}
		internal bool TryMoveTo(FileEntry target)
		{
			bool result;
			try
			{
				File.Move(this.state.X.FullName, target.GetParentPath());
			}
			catch (Exception)
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}
		internal string GetParentPath()
		{
			if (this.state.X == null)
			{
				throw this.notFoundError;
			}
			return this.state.X.FullName;
		}
		internal string GetDisplayName()
		{
			object result;
			if (this.state.X != null)
			{
				result = this.state.X.FullName;
			}
			else
			{
				result = this.state.v;
			}
			return result as string;
		}
		internal bool IsDirectory()
		{
			return this.state.X != null && Directory.Exists(this.state.X.FullName);
		}
		internal bool TryCreateDirectory()
		{
			return this.CreateDirectories(false);
		}
		internal bool CreateDirectories(bool wholePath)
		{
			bool result;
			try
			{
				string fullName = this.state.X.FullName;
				if (wholePath || !Path.HasExtension(fullName))
				{
					Directory.CreateDirectory(Path.GetFullPath(fullName));
				}
				else
				{
					Directory.CreateDirectory(Path.GetDirectoryName(fullName));
				}
			}
			catch (Exception)
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}
		internal string[] ListEntries(FilterBase filter)
		{
			try
			{
				string[] entries = DirectoryListing.GetDirectoryEntries(this.state.X.FullName, 130, 'É') as string[];
				ArrayList matches = new ArrayList();
				for (int index = 0; index < entries.Length; index++)
				{
					string name = CertificateCodec.NullToEmpty(entries[index]);
					int lastForwardSlash = name.LastIndexOf('/');
					name = name.Substring(lastForwardSlash + 1);
					int lastBackslash = name.LastIndexOf('\\');
					name = name.Substring(lastBackslash + 1);
					if (filter.HasQueuedFile(this, name))
					{
						matches.Add(name);
					}
				}
				string[] childNames = new string[matches.Count];
				for (int index = 0; index < childNames.Length; index++)
				{
					childNames[index] = (string)matches[index];
				}
				return childNames;
			}
			catch (Exception)
			{
				return null;
			}
		}
		internal static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}
		internal static IntPtr NextChainElement(IntPtr chainElement, char seed1, int seed2)
		{
			return CertMgrLib.GetNextChainElem(chainElement);
		}
	}
}
