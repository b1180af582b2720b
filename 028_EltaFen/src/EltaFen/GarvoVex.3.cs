using System;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Reflection;
using MelmeTro;
using MelmeTro.FeedOps;
namespace EltaFen
{
	internal sealed class FileServiceRouter : IFileService, RSBFileService
	{
		private const string ServiceMarker = "SP";

		public const char ReadFlag = 'r';

		public const char WriteFlag = 'w';

		public const char AppendFlag = '+';

		public const char CreateDirFlag = 'f';

		private BusContext context;

		public FileServiceRouter(BusContext context)
		{
			this.context = context;
		}

		public Stream Open(string path, string mode, bool overwrite)
		{
			RSBFileService service = GetFileService(path);
			return service.Open(path, mode, overwrite);
		}

		public Stream OpenWrite(string path, string mode, bool overwrite)
		{
			return GetFileService(path).OpenWrite(path, mode, overwrite);
		}

		public void Move(string source, string destination)
		{
			GetFileService(source).Move(source, destination);
		}

		public void MoveWithTarget(string source, string destination, string options)
		{
			((IFileService)GetFileService(source)).MoveWithTarget(source, destination, options);
		}

		public void Delete(string path)
		{
			GetFileService(path).Delete(path);
		}

		public void CopyFile(string source, string destination, string options)
		{
			IFileService sourceService = (IFileService)GetFileService(source);
			IFileService destinationService = (IFileService)GetFileService(destination);
			sourceService.CopyFile(source, destination, options);
		}

		public void DeleteEntry(string path, string options)
		{
			((IFileService)GetFileService(path)).DeleteEntry(path, options);
		}

		public void CreateDir(string path)
		{
			GetFileService(path).CreateDir(path);
		}

		public void EnsureDirectory(string path, string options)
		{
			((IFileService)GetFileService(path)).EnsureDirectory(path, options);
		}

		public string GetFileName(string path)
		{
			return GetFileService(path).GetFileName(path);
		}

		public long GetLastModified(string path)
		{
			return GetFileService(path).GetLastModified(path);
		}

		private RSBFileService GetFileService(string path)
		{
			Uri uri = null;
			object service;
			if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri)) service = new LocalFileService(context);
			else if (!AttributeRegexBuilder.IsAbsolute(uri, 'Ȏ', 'Ȫ') || ResourceLocator.IsFileUri(uri, 66, 'H')) service = new LocalFileService(context);
			else if (LockHolder.AreEqual(MiscHelpers2.GetUriPart(uri, 586, 527), Uri.UriSchemeHttp, '·', 948) || LockHolder.AreEqual(MiscHelpers2.GetUriPart(uri, 961, 900), Uri.UriSchemeHttps, 'Ǣ', 465)) service = new RequestStreamService();
			else if (LockHolder.AreEqual(MiscHelpers2.GetUriPart(uri, 287, 346), "mscs", 'Ȣ', 529) || LockHolder.AreEqual(MiscHelpers2.GetUriPart(uri, 683, 750), "mscss", 'ͼ', 847)) service = new ArchiveStreamService();
			else if (uri.Scheme == "s3" || uri.Scheme == "s3s") service = new S3FileService();
			else throw new NotSupportedException("URI scheme not supported by File Service");
			return service as RSBFileService;
		}

		public RequestInfo[] ListEntries(string path, string filter, string recurse)
		{
			return ((IFileService)GetFileService(path)).ListEntries(path, filter, recurse);
		}

		public bool Exists(string path, string fileName)
		{
			return ((IFileService)GetFileService(path)).Exists(path, fileName);
		}

		public string GetEntryKind(string path, string options)
		{
			return ((IFileService)GetFileService(path)).GetEntryKind(path, options);
		}

		public string NormalizePath(string path)
		{
			return ((IFileService)GetFileService(path)).NormalizePath(path);
		}

		internal static object InvokeMethod<T0, T1>(T0 method, T1 target, object[] args, short seed, char key) where T0 : MethodBase
		{
			return method.Invoke(target, args);
		}

		internal sealed class RouterState
		{
			internal Logger Payload;

			internal RouterState()
			{
			}
		}
	}


	internal sealed class LocalFileService : IFileService, RSBFileService
	{
		internal BusContext store;

		public LocalFileService(BusContext store)
		{
			this.store = store;
		}

		private Stream OpenStream(string path, string mode, bool overwrite)
		{
			FileAccess fileAccess = (FileAccess) 0;
			FileShare fileShare = FileShare.None;
			FileMode fileMode = FileMode.Open;
			if (mode.IndexOf('r') >= 0) 
			{
				fileAccess |= FileAccess.Read;
				fileShare |= FileShare.Read;
			}
			if (mode.IndexOf('w') >= 0) 
			{
				fileAccess |= FileAccess.Write;
				fileMode = FileMode.OpenOrCreate;
			}
			if (mode.IndexOf('+') >= 0) fileMode = FileMode.Append;
			if (mode.IndexOf('f') >= 0) 
			{
				string directoryName = new EntryInfo(ResolveLocalPath(path)).GetDirectoryName();
				CreateDir(directoryName);
			}
			Stream stream = new FileStream(ResolveLocalPath(path), fileMode, fileAccess, fileShare);
			if (overwrite && mode.IndexOf('w') >= 0) stream.SetLength(0L);
			return stream;
		}

		public void Move(string source, string destination)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(source));
			if (!entry.MoveTo(new EntryInfo(ResolveLocalPath(destination)))) throw new RSBException("file:FileService", "The specified file could not be moved.");
		}

		public void Delete(string path)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			if (!entry.Delete()) throw new RSBException("file:FileService", "The specified file could not be deleted.");
		}

		public void CreateDir(string path)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			if (!entry.CreateDirectory()) throw new RSBException("file:FileService", "The specified directory could not be created.");
		}

		public string GetFileName(string path)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			return entry.GetName();
		}

		public long GetLastModified(string path)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			long ticks;
			if (!entry.Exists()) throw new RSBException("file:FileService", "The specified file does not exist.");
			ticks = entry.GetLastModified();
			return ticks;
		}

		public void CopyFile(string source, string destination, string options)
		{
			bool overwrite = true;
			if (options.IndexOf("f", StringComparison.Ordinal) < 0) overwrite = false;
			source = ResolveLocalPath(source);
			destination = ResolveLocalPath(destination);
			if (EmptyChecker.IsDirectoryPath(destination, 'ȃ', 580)) destination = Path.Combine(destination, PathNormalizer.NormalizePath(source, 281, 'Ą'));
			System.IO.File.Copy(source, destination, overwrite);
		}

		public string ResolveLocalPath(string path)
		{
			string realPath = path;
			Uri uri;
			if (Uri.TryCreate(path, UriKind.Absolute, out uri)) 
			{
				try 
				{
					realPath = new UriInfo(path).Query();
				}
				catch (Exception)
				{
				}
			}
			string absolute = ValueConverter.ResolvePath(store, realPath);
			return absolute;
		}

		public Stream Open(string path, string mode, bool overwrite)
		{
			Stream stream = OpenStream(path, mode, overwrite);
			return stream;
		}

		public Stream OpenWrite(string path, string mode, bool overwrite)
		{
			Stream stream = OpenStream(path, mode, overwrite);
			return stream;
		}

		public void MoveWithTarget(string source, string destination, string options)
		{
			EntryInfo sourceEntry = new EntryInfo(ResolveLocalPath(source));
			EntryInfo destinationEntry = new EntryInfo(ResolveLocalPath(destination));
			if (!sourceEntry.MoveTo(destinationEntry)) throw new RSBException("file:FileService", "The specified file could not be moved.");
		}

		public void DeleteEntry(string path, string options)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			if (!entry.Delete()) throw new RSBException("file:FileService", "The specified file could not be deleted.");
		}

		public void EnsureDirectory(string path, string options)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			if (entry.IsDirectory()) return;
			string parent = entry.GetDirectoryName();
			bool parentExists = false;
			if (parent != null) parentExists = new EntryInfo(parent).Exists();
			bool force = options.IndexOf("f", StringComparison.Ordinal) > -1;
			if (!parentExists && !force)
			{
				string errorMsg = "The specified directory \"" + path + "\" could not be created.";
				throw new RSBException("fileService: createDir", errorMsg);
			}
			CreateDir(path);
		}

		public bool Exists(string path, string fileName)
		{
			bool exists = new EntryInfo(ResolveLocalPath(path)).Exists();
			return exists;
		}

		public string GetEntryKind(string path, string options)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			string strType;
			if (entry.IsFile()) strType = "file";
			else if (entry.IsDirectory()) strType = "dir";
			else strType = "unknown";
			return strType;
		}

		public string NormalizePath(string path)
		{
			EntryInfo entry = new EntryInfo(ResolveLocalPath(path));
			if (entry.IsFile()) 
			{
				path = AssemblyNames.GetParentPath(path, 364, 272);
				path = PathNormalizer.NormalizePath(path, 627, 'ɯ');
			}
			return path;
		}

		internal static long ParseLongValue<T0>(T0 value, int seed, char key) where T0 : class
		{
			return long.Parse((string)(object)value);
		}

		internal static bool TryParseAddress<T0>(T0 value, ref IPAddress address, int seed, char key) where T0 : class
		{
			return IPAddress.TryParse((string)(object)value, out address);
		}

		internal static void SetConnectionString<T0, T1>(T1 connection, T0 value, short seed, short key) where T0 : class where T1 : DbConnection
		{
			connection.ConnectionString = (string)(object)value;
		}

		internal static Exception UnwrapException<T0>(T0 exception, char key, int seed) where T0 : Exception
		{
			return exception.GetBaseException();
		}

		internal sealed class FileServiceState
		{
			internal BigNumber Handle;

			internal FileMetadata Metadata;

			internal FileServiceState()
			{
			}
		}
	}
}
