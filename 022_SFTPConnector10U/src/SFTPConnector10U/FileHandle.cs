/*
 * Wraps a local path in a FileInfo and offers name, existence, timestamp, creation and stream
 * operations that mostly report failure through return values. The constructor decides once
 * whether a FileInfo exists, and the queries fall back to empty text, false or the raw path when
 * it doesn't. Several operations branch on CheckCertificate, giving a path string to one helper
 * and the FileInfo to another. Timestamps cross this class as milliseconds counted from 1970,
 * through FileTimeConverter.
 */
using System;
using System.IO;

namespace SFTPConnector10U
{
	public class FileHandle
	{
		/// <summary>
		/// Null when the constructor's comparison helper matched path or the FileInfo constructor
		/// threw. GetFullName, Exists, GetPath, CheckCertificate and IsPathValid test for null
		/// before using it.
		/// </summary>
		private System.IO.FileInfo file;
		/// <summary>
		/// Kept as given so that GetPath can still return something when file is null.
		/// </summary>
		private string path;
		private DirectoryHelper.FileNotFoundHolder notFound;
		internal FileHandle(string path)
		{
			notFound = new DirectoryHelper.FileNotFoundHolder();
			notFound.Error = null;
			this.path = path;
			if (!CodeLengthEncoder.AreStringsEqual<string, string>(path, "", '\u03A2', 918))
			{
				try
				{
					// An exception from FileInfo's constructor, for example for a path with
					// characters it rejects, is swallowed and leaves file null instead of failing
					// the handle.
					file = new FileInfo(path);
				}
				catch (Exception)
				{
					file = null;
				}
			}
			else
			{
				file = null;
			}
			// Runs for every handle, whatever happened above, so notFound.Error holds an exception
			// object once construction finishes.
			notFound.Error = new System.IO.FileNotFoundException(StringJoiner2.K<string, string, string>("File ", path, " not found.", 362, 382));
		}
		internal string GetFullName()
		{
			object fullName;
			
			if (file == null)
			{
				fullName = "";
			}
			else
			{
				fullName = RemoteFile.GetEntryName<System.IO.FileSystemInfo>(file, 294, '\u0160');
			}
			
			return fullName as string;
		}
		internal bool Exists()
		{
			bool exists;
			
			if (file == null)
			{
				exists = false;
			}
			else
			{
				// A handle without a FileInfo never counts as existing. Otherwise either test
				// being true is enough, and CheckCertificate runs only when the CRas.T test is
				// false.
				exists = nsoftware.Sys.Internal.Public.CRas.T<System.IO.FileSystemInfo>(file, 480, 429) || this.CheckCertificate();
			}
			
			return exists;
		}
		internal bool TryTouch()
		{
			try
			{
				// The path-based helper is chosen when CheckCertificate is true and the
				// FileInfo-based one otherwise. Any exception from either becomes false, so the
				// caller learns only success or failure.
				if (this.CheckCertificate())
				{
					DirectoryFileAccessor.DeleteDirectory<string>(SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '0', 16), '9', 17);
				}
				else
				{
					TripleDesDecryptor.DeleteItem<System.IO.FileSystemInfo>(file, 832, '\u034F');
				}
				
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		internal long GetLastWriteTicks()
		{
			System.DateTime lastWrite = GT.T<System.IO.FileSystemInfo>(file, 880, 810);
			
			// The result is what ToUnixTime returns, milliseconds from 1970 UTC, not DateTime
			// ticks.
			return FileTimeConverter.ToUnixTime(nsoftware.Sys.Internal.Public.CSystemException.ComputeTicks(ref lastWrite, 331, 371));
		}
		/// <summary>
		/// Expects milliseconds from 1970, which FromUnixTime turns into ticks for the DateTime.
		/// Only IOException maps to false; anything else propagates, including
		/// ArgumentOutOfRangeException for a time outside DateTime's range.
		/// </summary>
		internal bool SetLastWriteTicks(long milliseconds)
		{
			try
			{
				if (this.CheckCertificate())
				{
					// When CheckCertificate is true, a DirectoryInfo built from the full name is
					// passed in place of the FileInfo.
					BlockTeaEncryptor.SetLastWriteTime<System.IO.FileSystemInfo>(new System.IO.DirectoryInfo(SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '\u02EA', 714)), new System.DateTime(FileTimeConverter.FromUnixTime(milliseconds)), '3', 5);
				}
				else
				{
					BufferedReadStream.SetLastWriteTime<System.IO.FileSystemInfo>(file, new System.DateTime(FileTimeConverter.FromUnixTime(milliseconds)), 305, 328);
				}
				
				return true;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}
		public static string GetSeparator()
		{
			// The separator depends on the platform: '\' on Windows and '/' on Unix.
			System.IEquatable<string> separator = RandomSource.JoinValues<object, object>("", (object)System.IO.Path.DirectorySeparatorChar, '\u01B6', 495);
			
			return (string)(object)separator;
		}
		internal bool TryCreate()
		{
			// If the CRas.T check on file already succeeds, nothing is attempted and false is
			// returned.
			if (nsoftware.Sys.Internal.Public.CRas.T<System.IO.FileSystemInfo>(file, 768, 845))
			{
				return false;
			}
			
			try
			{
				// FileMode.CreateNew makes the FileStream constructor throw IOException when the
				// file already exists, so an existing file is never truncated. The new stream is
				// handed straight to KEYBLOB.k.
				nsoftware.Sys.Internal.Public.KEYBLOB.k<System.IO.Stream>(new System.IO.FileStream(SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '\u025A', 634), System.IO.FileMode.CreateNew), 469, 479);
				
				return true;
			}
			catch (System.IO.IOException e)
			{
				// After an IOException, file is refreshed and checked again. If the check now
				// succeeds, the result is false, as it would have been at the top; otherwise the
				// IOException is rethrown. Other exception types are not caught.
				XteaDecryptor.RefreshInfo<System.IO.FileSystemInfo>(file, 368, 299);
				
				if (nsoftware.Sys.Internal.Public.CRas.T<System.IO.FileSystemInfo>(file, 392, 453))
				{
					return false;
				}
				
				throw e;
			}
		}
		internal string GetPath()
		{
			System.IEquatable<string> result;
			
			if (file != null)
			{
				// The raw constructor argument is returned only when no FileInfo could be built.
				result = SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '\u0262', 578);
			}
			else
			{
				result = path;
			}
			
			return result as string;
		}
		internal bool CheckCertificate()
		{
			bool result;
			
			if (file == null)
			{
				result = false;
			}
			else
			{
				// False whenever file is null, so such a handle always takes the FileInfo branch
				// in TryTouch and SetLastWriteTicks.
				result = MelmeTro.SftpconnectorOps.VerifyCert.IsEmptyOrMissing<string>(SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '\u029D', 701), 216, '\u00F1');
			}
			
			return result;
		}
		internal bool IsPathValid()
		{
			bool result;
			
			if (file == null)
			{
				result = false;
			}
			else
			{
				result = NetworkNode.d<string>(SftpConnectorException2.GetFullName<System.IO.FileSystemInfo>(file, '\u0263', 579), 211, 219);
			}
			
			return result;
		}
		internal static System.IO.Stream OpenStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
		{
			// The caller owns the returned stream and must dispose it. FileStream constructor
			// exceptions, such as a missing file, denied access or a sharing conflict, reach the
			// caller unchanged.
			object stream = new System.IO.FileStream(path, mode, access, share);
			
			return (System.IO.Stream)stream;
		}
	}
}
