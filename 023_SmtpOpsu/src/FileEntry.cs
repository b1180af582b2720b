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
			this.state.Path = path;
			if (path.Equals(""))
			{
				this.state.Info = null;
			}
			else
			{
				try
				{
					this.state.Info = new FileInfo(path);
				}
				catch (Exception)
				{
					this.state.Info = null;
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
			if (this.state.Info == null)
			{
				result = "";
			}
			else
			{
				result = DecryptTransformBase.GetFileName<FileSystemInfo>(this.state.Info, 'χ', 1002);
			}
			return result as string;
		}
		internal bool Exists()
		{
			return this.state.Info != null && (this.state.Info.Exists || this.IsDirectory());
		}
		internal bool TryCreate()
		{
			bool result;
			try
			{
				if (this.IsDirectory())
				{
					DirectoryEntry.DeleteDirectory(this.state.Info.FullName, 454, 474);
				}
				else
				{
					this.state.Info.Delete();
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
				result = this.state.Info.Length;
			}
			catch (Exception)
			{
				result = 0L;
			}
			return result;
		}
		internal long LastWriteUnixMillis()
		{
			return UnixTimeConverter.ToUnixMillis(this.state.Info.LastWriteTime.Ticks);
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
				File.Move(this.state.Info.FullName, target.GetParentPath());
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
			if (this.state.Info == null)
			{
				throw this.notFoundError;
			}
			return this.state.Info.FullName;
		}
		internal string GetDisplayName()
		{
			object result;
			if (this.state.Info != null)
			{
				result = this.state.Info.FullName;
			}
			else
			{
				result = this.state.Path;
			}
			return result as string;
		}
		internal bool IsDirectory()
		{
			return this.state.Info != null && Directory.Exists(this.state.Info.FullName);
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
				string fullName = this.state.Info.FullName;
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
				string[] entries = DirectoryListing.GetDirectoryEntries(this.state.Info.FullName, 130, 'É') as string[];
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
