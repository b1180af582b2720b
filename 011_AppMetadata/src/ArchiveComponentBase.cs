/*
 * Supplies shared machinery for archive components. A state value guards setters while a run is
 * busy. Output-file preparation handles overwrite and read-only cases, and a buffered copy from an
 * ArchiveStream to a file carries progress, size and CRC checks. Path helpers split paths and
 * convert separators. Errors go through ThrowError and HandleException, which always throw, or
 * through ReportError, which lets the optional progressListener turn an error into a skip.
 * Subclasses supply CloseArchive, which GetGuiAvailable and UpdateInterrupt call.
 */
using System;

namespace App.Metadata
{
	internal abstract class ArchiveComponentBase : ExecutionSettings
	{
		protected internal long BytesWritten = 0L;

		/// <summary>
		/// Run state: 2 and 3 count as busy for IsProcessing; GetGuiAvailable resets it to 0 after
		/// closing.
		/// </summary>
		protected internal int state = 0;

		protected internal string encodingName = "";

		protected internal bool aborted = false;

		/// <summary>
		/// When set, a file written by ProcessEntry is removed through PathInfo.co() if the run was
		/// aborted.
		/// </summary>
		protected internal bool deleteOnAbort = true;

		protected internal bool closeStreamAfterCompress = true;

		protected internal bool closeStreamAfterExtract = true;

		protected internal bool writeToFile = true;

		protected internal bool preserveModifiedTime = true;

		protected internal ArchiveStream OutputStream = null;

		protected internal ArchiveStream InputStream = null;

		/// <summary>
		/// When set, ProcessEntry compares the bytes copied with the source's Nb() and raises error
		/// 156 on any difference.
		/// </summary>
		protected internal bool sizeKnown = false;

		internal IExtensionBase progressListener = null;

		protected internal bool promptOnOverwrite = true;

		protected internal bool ignoreErrors = false;

		protected internal bool overwriteReadOnlyFiles = false;

		/// <summary>
		/// Clamped to 0..6 by SetCompressionLevel.
		/// </summary>
		protected internal int compressionLevel = 4;

		protected internal bool streamingEnabled = false;

		/// <summary>
		/// processedBytes over totalBytes gives the percentage in ReportProgress.
		/// </summary>
		protected internal long processedBytes = 0L;

		protected internal long totalBytes = 0L;

		protected internal string archivePath = "";

		/// <summary>
		/// Chunk size of the copy buffer in ProcessEntry.
		/// </summary>
		protected internal static int BufferSize = 4096;

		protected internal static char DirectorySeparator = PathInfo.cv();

		/// <summary>
		/// Path comparisons fold case whenever the separator is not '/'.
		/// </summary>
		protected internal static bool IsSlashSeparator = '/' == DirectorySeparator;

		protected internal abstract void CloseArchive();

		protected internal bool IsProcessing()
		{
			bool result = state == 2 || state == 3;
			return result;
		}

		public ArchiveComponentBase(object q)
			: base(q)
		{
			SetWaitCount(0);
		}

		protected internal int GetAttributeFlags(PathInfo q, bool u)
		{
			return this.ComputeAttributeFlags(q, u, true);
		}

		/// <summary>
		/// With N false, the directory bit comes from PathInfo.cL() and u is ignored. The bits
		/// equal System.IO.FileAttributes values, so a hidden read-only directory gives 0x10|2|1 =
		/// 19.
		/// </summary>
		protected internal int ComputeAttributeFlags(PathInfo q, bool u, bool N)
		{
			int num = 0;
			if (!N)
			{
				u = q.cL();
			}
			if (u)
			{
				num |= 0x10;
			}
			System.IO.FileAttributes attributes = new System.IO.FileInfo(q.cW()).Attributes;
			if ((attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
			{
				num |= 2;
			}
			if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
			{
				num |= 1;
			}
			if ((attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive)
			{
				num |= 0x20;
			}
			if ((attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
			{
				num |= 4;
			}
			return num;
		}

		protected internal void SetFileAttributes(PathInfo q, int u)
		{
			// The mask is cast directly, which works because 1, 2, 4, 0x10 and 0x20 equal
			// ReadOnly, Hidden, System, Directory and Archive.
			new System.IO.FileInfo(q.cW()).Attributes = (System.IO.FileAttributes)u;
		}

		protected internal void ThrowError(int q, string u)
		{
			this.BeforeThrow();
			throw new ArchiveException(q, u);
		}

		/// <summary>
		/// Always throws: an ArchiveException is rethrown as is, and anything else is wrapped in
		/// one.
		/// </summary>
		protected internal void HandleException(Exception q)
		{
			this.BeforeThrow();
			if (q is ArchiveException)
			{
				throw (ArchiveException)q;
			}
			throw new ArchiveException(q);
		}

		/// <summary>
		/// The listener receives ignoreErrors as the default answer and may change it. False throws
		/// ArchiveException with code u; true returns, so the caller can skip entry N. Without a
		/// listener, ignoreErrors alone decides.
		/// </summary>
		protected internal void ReportError(string q, int u, int N, string c)
		{
			bool[] array = new bool[1] { ignoreErrors };
			ConfirmAction(q, u, N, c, array);
			if (!array[0])
			{
				throw new ArchiveException(u, q);
			}
		}

		private void BeforeThrow()
		{
		}

		/// <summary>
		/// Closes the archive unless state is already 0, swallowing IOException, and leaves state
		/// at 0 in both cases.
		/// </summary>
		protected internal void GetGuiAvailable()
		{
			if (state != 0)
			{
				try
				{
					this.CloseArchive();
				}
				catch (System.IO.IOException)
				{
				}
			}
			state = 0;
		}

		public override void UpdateInterrupt(bool q)
		{
			// Any exception from CloseArchive is swallowed, so the base interrupt still runs.
			if (q && !dkw)
			{
				try
				{
					this.CloseArchive();
				}
				catch (Exception)
				{
				}
			}
			base.UpdateInterrupt(q);
		}

		/// <summary>
		/// E.g. 9 becomes 6 and -1 becomes 0.
		/// </summary>
		public virtual void SetCompressionLevel(int q)
		{
			compressionLevel = q;
			if (compressionLevel < 0)
			{
				compressionLevel = 0;
			}
			if (compressionLevel > 6)
			{
				compressionLevel = 6;
			}
		}

		public void SetIgnoreErrors(bool q)
		{
			ignoreErrors = q;
		}

		public void SetStreaming(bool q)
		{
			if (this.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			streamingEnabled = q;
		}

		public bool IsStreaming()
		{
			bool result = streamingEnabled;
			return result;
		}

		protected internal void SetEncodingName(string q)
		{
			encodingName = q;
		}

		public virtual void SetArchivePath(string q)
		{
			if (this.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			archivePath = q;
		}

		public string GetArchivePath()
		{
			string result = archivePath;
			return result;
		}

		public virtual void MarkAborted()
		{
			aborted = true;
		}

		/// <summary>
		/// q is a one-element in/out array, so the listener can rename the target. When
		/// PathInfo.cc() holds for it, the file is accepted if the listener renamed it or answered
		/// true; without a listener, promptOnOverwrite alone decides. A read-only file then needs
		/// overwriteReadOnlyFiles; otherwise error 112 is reported and false is returned.
		/// </summary>
		internal bool PrepareOutputFile(string[] q, int u)
		{
			bool flag = false;
			string text = q[0];
			PathInfo u2 = new PathInfo(q[0]);
			if (u2.cc())
			{
				bool[] array = new bool[1] { promptOnOverwrite };
				this.QueryOverwrite(q, array);
				flag = (!text.Equals(q[0]) || array[0]);
			}
			else
			{
				flag = true;
			}
			PathInfo u3 = new PathInfo(q[0]);
			if (u3.cc() && flag)
			{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(q[0]);
				if ((fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
				{
					if (!overwriteReadOnlyFiles)
					{
						flag = false;
						this.ReportError("File " + q[0] + " exists and is readonly.", 112, u, q[0]);
					}
					else
					{
						// -2 keeps every attribute bit except ReadOnly (1).
						fileInfo.Attributes &= (System.IO.FileAttributes)(-2);
						u3.co();
					}
				}
			}
			if (flag)
			{
				// Opens a ConfigSource on the target and calls NZ(); an IOException reports error
				// 112 and returns false.
				try
				{
					ConfigSource output = new ConfigSource(q[0]);
					output.NZ();
				}
				catch (System.IO.IOException ex)
				{
					this.ReportError("Unable to write file: " + ArchiveException.NS(ex), 112, u, q[0]);
					return false;
				}
			}
			return flag;
		}

		/// <summary>
		/// Without an archive path, a run needs an OutputStream or streaming, or error 119 is
		/// raised. With a path, the parent is created before PathInfo checks and again afterwards,
		/// because the listener may have renamed the file.
		/// </summary>
		protected internal virtual bool TryBeginProcessing()
		{
			if (this.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			processedBytes = 0L;
			aborted = false;
			if (archivePath.Equals(""))
			{
				if (OutputStream == null && !streamingEnabled)
				{
					this.ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				}
				return true;
			}
			try
			{
				string[] array = new string[1] { archivePath };
				this.EnsureParentDirectory(archivePath);
				bool flag = this.PrepareOutputFile(array, 0);
				archivePath = array[0];
				if (flag)
				{
					this.EnsureParentDirectory(archivePath);
				}
				return flag;
			}
			catch (System.IO.IOException q)
			{
				this.HandleException(q);
				return false;
			}
		}

		/// <summary>
		/// Uses the string GetDirectory, so a path with no directory part needs nothing. Error 113
		/// is raised when PathInfo.cc() is false for the directory and creating it fails.
		/// </summary>
		protected internal void EnsureParentDirectory(string q)
		{
			string text = this.GetDirectory(q);
			if (text == null || text.Length == 0)
			{
				return;
			}
			PathInfo directory = new PathInfo(text);
			if (!directory.cc() && !this.TryCreateDirectory(text))
			{
				this.ThrowError(113, "Failed to create necessary directories.");
			}
		}

		private bool TryCreateDirectory(string q)
		{
			try
			{
				string path = new PathInfo(q).cW();
				System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(path));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// q is the target file, u the entry name given to progress, N the source, c the value
		/// passed to PathInfo.NG for the file time, and o the entry index for error reports. An
		/// empty target is read only when streaming is on, so the data reaches just the listener.
		/// Returns false when the target was refused, true otherwise.
		/// </summary>
		internal bool ProcessEntry(string q, string u, ArchiveStream N, long c, int o)
		{
			if (q.Equals("") && !streamingEnabled)
			{
				return false;
			}
			ConfigSource output = null;
			if (!q.Equals("") && this.writeToFile)
			{
				// Thrown before the copy and outside the try below, so callers see a plain
				// IOException.
				if (!archivePath.Equals("") && new PathInfo(q).cW().Equals(new PathInfo(archivePath).cW()))
				{
					throw new System.IO.IOException("Archive may not be overwritten when decompressing.");
				}
				string[] array = new string[1] { q };
				if (!this.PrepareOutputFile(array, o))
				{
					return false;
				}
				q = array[0];
				output = new ConfigSource(q);
			}
			try
			{
				byte[] array2 = new byte[BufferSize];
				int num = 0;
				int num2 = 0;
				if (sizeKnown)
				{
					num2 = N.Nb();
				}
				int num3;
				// N.v returns the count read, and the loop ends at zero or below. After an abort,
				// the remaining chunks are still read but not counted, reported or written.
				while ((num3 = N.v(array2, 0, array2.Length)) > 0)
				{
					if (aborted)
					{
						continue;
					}
					// For a single-file component reading an EntryStream, progress comes from the
					// stream's cJ() instead of a running sum.
					if (N is EntryStream && !this.SupportsMultipleFiles())
					{
						processedBytes = ((EntryStream)N).cJ();
					}
					else
					{
						processedBytes += num3;
					}
					if (streamingEnabled)
					{
						this.ReportProgress(array2, num3, u, processedBytes);
					}
					else
					{
						this.ReportProgress(null, 0, u, processedBytes);
					}
					num += num3;
					if (output != null)
					{
						output.Y(array2, 0, num3);
					}
					this.WaitFor(0);
				}
				// With no known total, a final report gives 100% in place of the percentages that
				// stayed 0.
				if (totalBytes == 0L)
				{
					this.OnProgress(null, u, 0L, 100);
				}
				// The listener gets false as the default answer, so without one a size mismatch
				// throws error 156.
				if (sizeKnown && num != num2 && !aborted)
				{
					bool[] array3 = new bool[1];
					string text = "Unexpected EOF in archive.";
					this.ConfirmAction(text, 156, o, q, array3);
					if (!array3[0])
					{
						this.ThrowError(156, text);
					}
				}
			}
			catch (Exception ex)
			{
				// Calls NZ() on the output, ignoring failures, before HandleException rethrows.
				try
				{
					if (output != null)
					{
						output.NZ();
					}
				}
				catch (Exception)
				{
				}
				this.HandleException(ex);
			}
			try
			{
				// GzipTrailer and ChecksumStream sources do not get NZ() here.
				if (!(N is GzipTrailer) && !(N is ChecksumStream))
				{
					N.NZ();
				}
			}
			catch (ArchiveException ex2)
			{
				try
				{
					if (output != null)
					{
						output.NZ();
					}
				}
				catch (Exception)
				{
				}
				// Only code 127 becomes a reportable CRC error, and it is not reported after an
				// abort; other codes are rethrown.
				if (ex2.cu() != 127)
				{
					throw ex2;
				}
				if (!aborted)
				{
					this.ReportError("The CRC checksum is incorrect.", 127, o, q);
				}
			}
			if (!q.Equals("") && this.writeToFile)
			{
				output.NZ();
				// After an abort, the partial file is removed when deleteOnAbort is set. Otherwise
				// the time is applied, and a false result or an exception is reported as error
				// 128.
				if (aborted && this.deleteOnAbort)
				{
					try
					{
						new PathInfo(q).co();
					}
					catch (Exception)
					{
					}
				}
				else if (this.preserveModifiedTime)
				{
					try
					{
						if (!new PathInfo(q).NG(c))
						{
							this.ReportError("Unable to set file date.", 128, o, q);
						}
					}
					catch (Exception)
					{
						this.ReportError("Unable to set file date.", 128, o, q);
					}
				}
			}
			return true;
		}

		protected internal override string ReadSetting(OptionReader q)
		{
			if (q.NS("encoding"))
			{
				if (q.cN())
				{
					return encodingName;
				}
				this.SetEncodingName(q.co());
				return "";
			}
			if (q.NS("overwritereadonlyfiles"))
			{
				if (q.cN())
				{
					return overwriteReadOnlyFiles.ToString();
				}
				overwriteReadOnlyFiles = q.ck();
				return "";
			}
			if (q.NS("DeleteOnAbort"))
			{
				if (q.cN())
				{
					return deleteOnAbort.ToString();
				}
				deleteOnAbort = q.ck();
				return "";
			}
			if (q.NS("CloseStreamAfterCompress"))
			{
				if (q.cN())
				{
					return closeStreamAfterCompress.ToString();
				}
				closeStreamAfterCompress = q.ck();
				return "";
			}
			if (q.NS("CloseStreamAfterExtract"))
			{
				if (q.cN())
				{
					return closeStreamAfterExtract.ToString();
				}
				closeStreamAfterExtract = q.ck();
				return "";
			}
			if (q.NS("WriteToFile"))
			{
				if (q.cN())
				{
					return writeToFile.ToString();
				}
				writeToFile = q.ck();
				return "";
			}
			if (q.NS("PreserveModifiedTime"))
			{
				if (q.cN())
				{
					return preserveModifiedTime.ToString();
				}
				preserveModifiedTime = q.ck();
				return "";
			}
			return base.ReadSetting(q);
		}

		/// <summary>
		/// c is the count of bytes processed. The percentage uses integer division, so 1536 of 6144
		/// gives 25, and it stays 0 while totalBytes is 0. A partly filled buffer is copied down to
		/// exactly u bytes, so the listener sees only the data read.
		/// </summary>
		public void ReportProgress(byte[] q, int u, string N, long c)
		{
			long num = 0L;
			if (totalBytes != 0L)
			{
				num = 100 * c / totalBytes;
			}
			if (u != 0 && u < q.Length)
			{
				byte[] array = new byte[u];
				ArrayUtility.k(q, 0, array, 0, u);
				this.OnProgress(array, N, c, (int)num);
			}
			else
			{
				this.OnProgress(q, N, c, (int)num);
			}
		}

		protected internal virtual void OnProgress(byte[] q, string u, long N, int c)
		{
			if (progressListener != null)
			{
				progressListener.Y(q, u, N, c);
			}
		}

		public void QueryOverwrite(string[] q, bool[] u)
		{
			if (progressListener != null)
			{
				progressListener.Na(q, u);
			}
		}

		public void ConfirmAction(string q, int u, int N, string c, bool[] o)
		{
			if (progressListener != null)
			{
				progressListener.k(q, u, N, c, o);
			}
		}

		public void NotifyEntryResult(int q, bool[] u)
		{
			if (progressListener != null)
			{
				progressListener.NW(q, u);
			}
		}

		public void NotifySetCompressionLevel(int q)
		{
			if (progressListener != null)
			{
				progressListener.cu(q);
			}
		}

		protected internal string ToArchivePath(string q)
		{
			// Turns '/' into the platform separator.
			return q.Replace('/', DirectorySeparator);
		}

		protected internal string ToNativePath(string q)
		{
			// Cuts the string at the last ':' with PathUtility.NW, then turns platform separators
			// into '/'.
			int num = q.LastIndexOf(':');
			if (num != -1)
			{
				q = PathUtility.NW(q, num + 1);
			}
			return q.Replace(DirectorySeparator, '/');
		}

		protected internal string GetDirectory(string q)
		{
			// Splits at the last '/' or '\'. Index 0 keeps the root, so "/a" gives "/". A ':' just
			// before the separator keeps it, so "C:\x" gives "C:\". "a/b/c" gives "a/b", and no
			// separator gives "".
			int num = this.LastSeparatorIndex(q);
			if (num == 0)
			{
				return PathUtility.I(q, 0, 1);
			}
			if (num == -1)
			{
				return "";
			}
			if (num > 1 && q[num - 1] == ':')
			{
				return PathUtility.I(q, 0, num + 1);
			}
			return PathUtility.I(q, 0, num);
		}

		protected internal string GetFileName(string q)
		{
			// A name without separators is returned whole.
			int num = this.LastSeparatorIndex(q);
			if (num == -1)
			{
				return q;
			}
			return PathUtility.NW(q, num + 1);
		}

		protected internal int LastSeparatorIndex(string q)
		{
			// Returns the larger of the last '\' and '/' indexes, or -1 when neither occurs.
			int num = q.LastIndexOf('\\');
			int num2 = q.LastIndexOf('/');
			if (num > num2)
			{
				num2 = num;
			}
			return num2;
		}

		protected internal virtual bool SupportsMultipleFiles()
		{
			// Single-file default; it selects the EntryStream branch for processedBytes in
			// ProcessEntry.
			bool result = false;
			return result;
		}
	}
}
