using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SmtpOpsu
{
	public class FileReference
	{
		internal static int GetVersionMinor<T0>(T0 a, int c, int d) where T0 : class { return ((System.Version)(object)a).Minor; }

		private FileInfo _fileInfo;

		private FileNotFoundException _notFound = null;

		private string _pathName;

		internal FileReference(string pathName)
		{
			_pathName = pathName;
			try
			{
				_fileInfo = (NodeLocation.MatchesText<string, string>(pathName, "", 937, 'Ζ') ? null : new FileInfo(pathName));
			}
			catch (Exception)
			{
				_fileInfo = null;
			}
			_notFound = new FileNotFoundException(SecurityContext.JoinStrings<string, string, string>("File ", pathName, " not found.", 60, 'h'));
		}

		internal FileReference(string pathName, string fileName)
			: this(getCombinedPath(pathName, fileName))
		{
		}

		private static string getCombinedPath(string pathName, string fileName)
		{
			return (!NodeLocation.MatchesText<string, string>(pathName, "", 891, '\u0344') || !NodeLocation.MatchesText<string, string>(fileName, "", 49, '\u000E')) ? Path.Combine(pathName, fileName) : "";
		}

		internal string GetName()
		{
			return (_fileInfo == null) ? "" : _fileInfo.Name;
		}

		internal string GetExtension()
		{
			return (_fileInfo != null) ? _fileInfo.Extension : "";
		}

		internal bool IsValid()
		{
			return (_fileInfo != null) ? StreamWrapper.PathExists<FileSystemInfo>(_fileInfo, 'Ə', 'Ƈ') || Exists() : false;
		}

		[SpecialName]
		internal long GetFileSize()
		{
			try
			{
				return StreamWrapper.PathExists<FileSystemInfo>(_fileInfo, '˹', '˱') ? _fileInfo.Length : 0L;
			}
			catch (Exception)
			{
				return 0L;
			}
		}

		internal bool TryDelete(FileReference target)
		{
			try
			{
				_fileInfo.MoveTo(target.GetFullName());
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		internal string GetFullName()
		{
			if (_fileInfo == null)
			{
				throw _notFound;
			}
			return RsaCrtKeySpec.GetFullName<FileSystemInfo>(_fileInfo, 149, 137);
		}

		internal string GetDirectoryName()
		{
			return (_fileInfo != null) ? RsaCrtKeySpec.GetFullName<FileSystemInfo>(_fileInfo, 597, 585) : _pathName;
		}

		internal bool Exists()
		{
			return (_fileInfo != null) ? File.Exists(RsaCrtKeySpec.GetFullName<FileSystemInfo>(_fileInfo, 388, 408)) : false;
		}

		internal static TimeSpan GetDuration(DateTime timeValue, DateTime time, char cUnused1, char cUnused2)
		{
			return timeValue - time;
		}

		internal static bool CloseCertStore(nint store, int flags, char cUnused1, short cUnused2)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CertCloseStore(store, flags);
		}
	}
}
