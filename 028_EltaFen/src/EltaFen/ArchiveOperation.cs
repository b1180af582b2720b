/*
 * Shared base for archive compress and extract operations. A State field makes setters refuse
 * changes while extracting or testing. The class also maps file-system flags to and from an
 * integer bit set, prepares output files with overwrite and read-only handling, and runs a
 * buffered copy loop that sends entry data to a file and/or to progress callbacks. Derived classes
 * implement Process, which UpdateElapsed and Release call to finish pending work. All callbacks go
 * through the optional Progress sink. Without a sink, each query keeps its default answer, so
 * Quiet decides whether a reported error is tolerated or thrown.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using MelmeTro;

namespace EltaFen 
{
	internal abstract class ArchiveOperation : ExpectSession
	{
		/// <summary>
		/// PopMasterThread tests the literal values 2 and 3, which match StateExtracting and
		/// StateTesting.
		/// </summary>
		protected internal const int StateIdle = 0;
		protected internal const int StateReady = 1;
		protected internal const int StateExtracting = 2;
		protected internal const int StateTesting = 3;
		protected internal const char PathSeparator = '/';

		#region "Public Methods"

		/// <summary>
		/// UpdateElapsed calls this when State is not idle, and Release calls it when the session
		/// is not initialized.
		/// </summary>
		protected internal abstract void Process();
		#endregion

		#region "Private and Protected Methods"

		/// <summary>
		/// Returns true only while State is 2 (extracting) or 3 (testing). Setters and Compress use
		/// it to reject work with error 125.
		/// </summary>
		protected internal bool PopMasterThread()
		{
			if (State != 2 && State != 3)
			{
				return false;
			}
			
			return true;
		}

		protected internal long Position2 = 0;
		protected internal int State = 0;
		protected internal string Encoding = "";
		/// <summary>
		/// Abort flag set by GetStoredInt. Once it is set, CopyStream keeps reading but stops
		/// counting, writing and reporting. It then removes the output when DeleteOnAbort allows.
		/// </summary>
		protected internal bool Done = false;
		protected internal bool DeleteOnAbort = true;
		protected internal bool CloseStreamAfterCompress = true;
		protected internal bool WriteToFile = true;
		protected internal StreamAdapter2 Input = null;
		protected internal StreamAdapter2 Output = null;
		/// <summary>
		/// When true, CopyStream compares the bytes copied with writeStream.Length() and raises
		/// error 156 on a mismatch.
		/// </summary>
		protected internal bool UseChecksum = false;
		/// <summary>
		/// Optional callback target. When it is null, every Notify method does nothing and
		/// out-arrays keep their initial values.
		/// </summary>
		internal ProgressSink Progress = null;
		protected internal bool ShowProgress = true;
		protected internal bool Quiet = false;
		protected internal bool OverwriteReadOnlyFiles = false;
		/// <summary>
		/// SetCompressionLevel keeps this within 0..6.
		/// </summary>
		protected internal int CompressionLevel = 4;
		protected internal bool Streaming = false;
		protected internal long BytesProcessed = 0;
		/// <summary>
		/// Denominator for percentages in ReportProgress. Zero leaves the percentage at 0, and
		/// CopyStream then sends a final 100.
		/// </summary>
		protected internal long TotalSize = 0;
		protected internal string ArchivePath = "";

		public ArchiveOperation(object obj) : base(obj)
		{
			SetTimeout(0);

		}


		/// <summary>
		/// The caller's recurseSubDirs becomes the directory bit, since isFile is true.
		/// </summary>
		protected internal int ReadAttributes(EntryInfo fileInfo, bool recurseSubDirs)
		{
			return BuildAttributes(fileInfo, recurseSubDirs, true);
		}

		/// <summary>
		/// Lets BuildAttributes take the directory bit from the entry itself.
		/// </summary>
		protected internal int GetFileAttributes(EntryInfo fileInfo)
		{
			return BuildAttributes(fileInfo, false, false);
		}

		/// <summary>
		/// The bit values match FileAttributes: 1 read-only, 2 hidden, 4 system, 16 directory, 32
		/// archive. Example: a hidden read-only non-directory file gives 2|1 = 3.
		/// </summary>
		protected internal int BuildAttributes(EntryInfo fileInfo, bool recurseSubDirs, bool isFile)
		{
			int adjustedAttrs = 0;
			if (isFile == false)
			{
				recurseSubDirs = fileInfo.nH();
			}

			if (recurseSubDirs)
			{
				adjustedAttrs |= 16;
			}

			FileAttributes fileAttributes = MelmeTro.BeldeVio.ListOperations.GetAttributes<FileSystemInfo>(new FileInfo(fileInfo.Y()), '\u01E4', '\u01E8');
			if ((fileAttributes & FileAttributes.Hidden) == FileAttributes.Hidden)
			{
				adjustedAttrs |= 2;
			}

			if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				adjustedAttrs |= 1;
			}

			if ((fileAttributes & FileAttributes.Archive) == FileAttributes.Archive)
			{
				adjustedAttrs |= 32;
			}

			if ((fileAttributes & FileAttributes.System) == FileAttributes.System)
			{
				adjustedAttrs |= 4;
			}

			return adjustedAttrs;
		}

		/// <summary>
		/// Casts the integer straight to FileAttributes, so it accepts the same bit values
		/// BuildAttributes produces.
		/// </summary>
		protected internal void SetFileAttributes(EntryInfo fileInfo, int theAttributes)
		{
			MelmeTro.FileOps.Delete.SetAttributes<FileSystemInfo>(new FileInfo(fileInfo.Y()), (FileAttributes)(theAttributes), 984, '\u03FB');
		}

		public bool GetWriteToFile()
		{
			return WriteToFile;
		}

		public void SetWriteToFile(bool value)
		{
			this.WriteToFile = value;
		}

		/// <summary>
		/// Throws ArchiveException with the given code. Callers that place a return after it never
		/// reach that return.
		/// </summary>
		protected internal void ThrowError(int code, string description )
		{
			Cleanup();
			throw new ArchiveException(code, description);
		}

		protected internal void ThrowUnspecifiedError()
		{
			Cleanup();
			throw new ArchiveException(0, "Unspecified error.");
		}

		/// <summary>
		/// An ArchiveException is rethrown as-is, so its code is kept. Any other exception is
		/// wrapped.
		/// </summary>
		protected internal void ThrowWrapped(Exception e)
		{
			Cleanup();

			if (e is ArchiveException)
			{
				throw (ArchiveException) e;
			}

			throw new ArchiveException(e);
		}

		/// <summary>
		/// The answer starts as Quiet and the sink may change it. With no sink, Quiet true lets the
		/// operation go on and Quiet false throws the given code.
		/// </summary>
		protected internal void ConfirmOperation(string description, int code, int operation, string archiveOrFileName)
		{
			bool[] retVal = new bool[] {Quiet};
			NotifyQuery(description, code, operation, archiveOrFileName, retVal);
			if (!retVal[0])
			{
				throw new ArchiveException(code, description);
			}
		}

		private void Cleanup()
		{
		}

		/// <summary>
		/// Runs Process only when an operation is active and ignores IOException from it. State is
		/// reset to idle in either case.
		/// </summary>
		protected internal void UpdateElapsed()
		{
			if (State != 0)
			{
				try
				{
					Process();
				}
				catch (System.IO.IOException ioe)
				{
				}
			}
			State = 0;
		}

		/// <summary>
		/// Runs Process only when obj is true and the session is not initialized, ignoring any
		/// exception, before the base release.
		/// </summary>
		public override void Release(bool obj) 
		{
			if (obj && !((TextProcessorBase)this).Initialized)
			{
				try
				{
					Process();
				}
				catch (Exception e)
				{					
				}
			}

			base.Release(obj);
		}

		public int GetCompressionLevel()
		{ 
			return CompressionLevel;
		}

		/// <summary>
		/// Out-of-range values are clamped, for example 9 becomes 6 and -1 becomes 0.
		/// </summary>
		public void SetCompressionLevel(int value)
		{
			CompressionLevel = value;
			if (CompressionLevel < 0)
				CompressionLevel = 0;
			if (CompressionLevel > 6)
				CompressionLevel = 6;
		}

		/// <summary>
		/// Returns the Quiet flag, which is the default answer in ConfirmOperation.
		/// </summary>
		public bool ResetSession()
		{ 
			return Quiet;
		}

		public void SetQuiet(bool value)
		{
			Quiet = value;
		}

		/// <summary>
		/// Rejected with error 125 while extracting or testing.
		/// </summary>
		public void SetStreaming(bool value)
		{ 
			if (this.PopMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}

			Streaming = value;
		}

		/// <summary>
		/// Returns the Streaming flag.
		/// </summary>
		public bool GetReadyState()
		{ 
			return Streaming;
		}

		protected internal void AsString(string value)
		{
			Encoding = value;
		}

		public virtual void SetArchivePath(string value)
		{ 
			if (this.PopMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}

			ArchivePath = value;
		}

		public string GetUseMasterThread()
		{ 
			return (string) ArchivePath;
		}

		/// <summary>
		/// Requests an abort by setting Done, which CopyStream checks for each chunk.
		/// </summary>
		public virtual void GetStoredInt()
		{
			Done = true;
		}


		/// <summary>
		/// file is a one-element array so the sink can supply a different name, and the caller
		/// reads file[0] back. A path for which o() is false is written at once. Otherwise the sink
		/// is asked, with ShowProgress as the default answer, and writing goes ahead if the name
		/// changed or the sink agreed. An existing read-only target is either unlocked, when
		/// OverwriteReadOnlyFiles is set, or reported with code 112 and skipped. The method returns
		/// whether the caller should write.
		/// </summary>
		internal bool PrepareOutputFile(string[] file, int coll)
		{
			bool retVal = false;
			string originalName = file[0];

			if (!(new EntryInfo(file[0])).o())
			{
				retVal = true;
			}
			else
			{
				bool[] retval = new bool[]{ShowProgress};
				NotifyFiles(file, retval);

				// Example: a sink that renames "a.txt" to "a(1).txt" gives true even when it
				// leaves the answer false.
				retVal = !S3FileService.S3Location.StringEquals(originalName, file[0], 625, 523) || retval[0];
			}

			if ((new EntryInfo(file[0])).o() && retVal)
			{
                var fInfo = new FileInfo(file[0]);

                if ((fInfo.Attributes & FileAttributes.ReadOnly) ==
                    FileAttributes.ReadOnly)
                {
					if (OverwriteReadOnlyFiles)
					{
						var info = fInfo;
                        // Clears only the read-only bit and keeps the other flags.
                        info.Attributes = info.Attributes & ~FileAttributes.ReadOnly; // Adjust attributes to remove read-only
					    new EntryInfo(file[0]).c();
					}
					else
					{
						retVal = false;
						ConfirmOperation("File " + file[0] + " exists and is readonly.", 112, coll, file[0]);
					}
				}
			}

			if (retVal == true)
			{
				try
				{
					// Opens the target and calls h() on it so that an unwritable path shows up
					// here as an IOException, reported with code 112.
					ArchiveWriter FS = new ArchiveWriter(file[0]);
					FS.h();
				}
				catch (System.IO.IOException e)
				{
					ConfirmOperation("Unable to write file: " + ArchiveException.k(e), 112, coll, file[0]);
					return false;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Resets BytesProcessed and the abort flag, then prepares ArchivePath for writing.
		/// </summary>
		protected internal virtual bool Compress()
		{
			if (this.PopMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}

			BytesProcessed = 0;

			Done = false;

			// With no archive path, output must come from Input or from streaming, otherwise error
			// 119 is raised.
			if (S3FileService.S3Location.StringEquals(ArchivePath, "", 20, 110))
			{
				if (Input == null && Streaming == false)
				{
					ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				}
				return true;
			}

			try
			{
                var output = new[] { ArchivePath };
				EnsureParentDirectory(ArchivePath);
				var res = PrepareOutputFile(output, 0);
			    // Stores the name the sink may have changed, so the second EnsureParentDirectory
			    // covers the new location.
			    ArchivePath = output[0];

                if (res == true)
                {
                    EnsureParentDirectory(ArchivePath);
                }

				return res;
			}
			catch (System.IO.IOException e)
			{
				ThrowWrapped(e);
				return false;
			}
		}

        /// <summary>
        /// Creates the parent folder of a path when it is missing, and raises 113 if that fails. A
        /// bare file name has no parent and is skipped.
        /// </summary>
        protected internal void EnsureParentDirectory(string dir)
        {
            dir = GetDirectory(dir);
            if (dir == null || dir == "") return;

            if (!new EntryInfo(dir).o() && !TryCreateDirectories(dir))
            {
                ThrowError(113, "Failed to create necessary directories.");
            }
        }

        /// <summary>
        /// Any exception from resolving or creating the path is turned into false.
        /// </summary>
        bool TryCreateDirectories(string path)
        {
            try
            {
                var p = new EntryInfo(path).Y();
                ExtendedCertificateOrCertificate.CreateDirectory<string>(PathNormalizer.NormalizePath<string>(p, 557, '\u0231'), 151, '\u009B');
            }
            catch(Exception ex)
            {
                return false;
            }

            return true;
        }

	    /// <summary>
	    /// Copies one entry from writeStream. Returns false when the entry is skipped: either no
	    /// name is given and streaming is off, or PrepareOutputFile declines. Otherwise returns
	    /// true. With a name and WriteToFile set, data goes to a file. With Streaming set, chunks
	    /// also go to the progress sink. Afterwards the file is closed and then either removed on
	    /// abort or stamped with attributes.
	    /// </summary>
	    internal bool CopyStream(string archiveName, string storedFileName, StreamAdapter2 writeStream, long attributes, int operation)
		{
			// An empty name means there is no file target, so the entry is handled only when
			// Streaming can deliver the data.
			bool extractThisFile = S3FileService.S3Location.StringEquals(archiveName, "", 155, 225) ? Streaming : true;

			object FS = null;

			if (extractThisFile)
			{
				if (!S3FileService.S3Location.StringEquals(archiveName, "", 784, 874) ? WriteToFile : false)
				{
					if (!S3FileService.S3Location.StringEquals(ArchivePath, "", 180, 206))
					{
						// Compares resolved full paths so that a relative spelling of the
						// archive's own path is still caught.
						if (S3FileService.S3Location.StringEquals(new EntryInfo(archiveName).Y(), new EntryInfo(ArchivePath).Y(), 222, 164))
						{
							throw new System.IO.IOException("Archive may not be overwritten when decompressing.");
						}
					}

					var file = new[] { archiveName };

                    if (!PrepareOutputFile(file, operation)) return false; // Not supposed to overwrite the file

                    archiveName = file[0];


				    FS = new ArchiveWriter(archiveName);
				}

				try
				{
					var buffer = new byte[BufferSize];

					var n = 0;
				    var totalSize = 0;
					if (UseChecksum)
					{
					    totalSize = writeStream.Length();
					}

				    int bytesRead;
				    while ((bytesRead = writeStream.Read(buffer, 0, buffer.Length)) > 0)
				    {
						if (Done)
						{
							continue;
						}

					    // A ChecksumSource reports its own running count through e(). Other
					    // streams add up bytesRead.
					    if (writeStream is ChecksumSource)
					    {
					        BytesProcessed = ((ChecksumSource) writeStream).e();
					    }
					    else
					    {
					        BytesProcessed += bytesRead;
					    }

					    // Only streaming mode passes the data itself. Otherwise the sink receives
					    // just the count.
					    if (Streaming)
					    {
					        ReportProgress(buffer, bytesRead, storedFileName, BytesProcessed);
					    }
					    else
					    {
					        ReportProgress(null, 0, storedFileName, BytesProcessed);  
					    }
					    n += bytesRead;

					    if (FS as ArchiveWriter != null)
					    {
					        ((ArchiveWriter) FS).y(buffer, 0, bytesRead);
					    }

					    WaitFor(0);
					}

					// With an unknown total, the percentage never rises above 0, so completion is
					// signalled explicitly.
					if (TotalSize == 0)
					{
						NotifyProgress(null, storedFileName, 0, 100);
					}

					// The query default is false, so a short read throws 156 unless the sink
					// accepts it or the operation was aborted.
					if (UseChecksum && n != totalSize && !Done)
					{
						bool[] ret = new bool[] {false};
						NotifyQuery("Unexpected EOF in archive.", 156, operation, archiveName, ret);
						if (!ret[0])
						{
							ThrowError(156, "Unexpected EOF in archive.");
						}
					}
				}
				catch (Exception fe)
				{
					// Closes the partial output before the failure is rethrown, ignoring errors
					// from closing it.
					try
					{
						if ((ArchiveWriter) FS != null)
						{
							((ArchiveWriter) FS).h();
						}
					}
					catch (Exception fe2)
					{
					}

					ThrowWrapped(fe as Exception);
				}

				try
				{
					// A ChecksumSource is not closed here. For other streams, a close failure with
					// code 127 is reported as a checksum error.
					if (!(writeStream is ChecksumSource))
					{
						writeStream.Close();
					}
				}
				catch (ArchiveException ge)
				{
					try
					{
						if ((ArchiveWriter) FS != null)
						{
							((ArchiveWriter) FS).h();
						}
					}
					catch (Exception fe2)
					{
					}

					// A CRC failure after an abort is ignored. Otherwise it goes through
					// ConfirmOperation, so Quiet or the sink can accept it. Other codes are
					// rethrown.
					if (ge.E() == 127)
					{
						if (Done == false)
						{
							ConfirmOperation("The CRC checksum is incorrect.", 127, operation, archiveName);
						}
					}
					else
					{
						throw ge;
					}
				}

				if (!S3FileService.S3Location.StringEquals(archiveName, "", 86, 44)  ? WriteToFile : false)
				{
					((ArchiveWriter)FS).h();
					// Removes the incomplete file when aborting, ignoring errors from doing so.
					if (Done && DeleteOnAbort)
					{
						try
						{
							new EntryInfo(archiveName).c();
						}
						catch (Exception e)
						{
						}
					}
					else
					{
						try
						{
							// The attributes value is handed to o(). A false result or an
							// exception is reported as code 128.
							bool result = new EntryInfo(archiveName).o(attributes);
							if (!result)
							{
								ConfirmOperation("Unable to set file date.", 128, operation, archiveName);
							}
						}
						catch (Exception e)
						{
							ConfirmOperation("Unable to set file date.", 128, operation, archiveName);
						}

					}
				}

				return true;
			}


			return false;
		}
		#endregion

		/// <summary>
		/// For each recognised name, a property that is not enabled returns the current value as
		/// text, for example "True" for DeleteOnAbort. An enabled property sets the value and
		/// returns an empty string. Unrecognised names fall through to the base class.
		/// </summary>
		protected internal override string ParseConfigProperty(SettingParser property)
		{
			if (property.MatchesName("encoding"))
			{
				if (!property.IsEnabled())
				{
					return Encoding;
				}
				else
				{
					AsString(property.GetValue());
					return "";
				}
			}
			else if (property.MatchesName("overwritereadonlyfiles"))
			{
				if (!property.IsEnabled())
				{
					return (bool?) OverwriteReadOnlyFiles + "";
				}
				else
				{
					OverwriteReadOnlyFiles = property.GetBoolean();
					return "";
				}
			}
			else if (property.MatchesName("DeleteOnAbort"))
			{
				if (!property.IsEnabled())
				{
					return (bool?) DeleteOnAbort + "";
				}
				else
				{
					DeleteOnAbort = property.GetBoolean();
					return "";
				}
			}
			else if (property.MatchesName("CloseStreamAfterCompress"))
			{
				if (!property.IsEnabled())
				{
					return (bool?) CloseStreamAfterCompress + "";
				}
				else
				{
					CloseStreamAfterCompress = property.GetBoolean();
					return "";
				}
			}
			else if (property.MatchesName("WriteToFile"))
			{
				if (!property.IsEnabled())
				{
					return (bool?) WriteToFile + "";
				}
				else
				{
					WriteToFile = property.GetBoolean();
					return "";
				}
			}

			return base.ParseConfigProperty(property);
		}

		/// <summary>
		/// Percentage is 100*completedSize/TotalSize, for example 2048 of 8192 gives 25. A partly
		/// filled buffer is copied to its exact length so receivers see only valid bytes.
		/// </summary>
		public void ReportProgress(byte[] buffer, int numBytes, string currentFile, long completedSize)
		{
			long percentDone = 0;

			if (this.TotalSize != 0)
			{
				percentDone = 100 * completedSize / this.TotalSize;
			}

			if ((numBytes != 0) && (numBytes < buffer.Length))
			{
				var newBuffer = new byte[numBytes];
				Buffer.BlockCopy(buffer, 0, (byte[]) newBuffer, 0, numBytes);
				NotifyProgress((byte[])newBuffer, currentFile, completedSize, (int)percentDone);
			}
			else
			{
				NotifyProgress(buffer, currentFile, completedSize, (int) percentDone);
			}
		}

		/// <summary>
		/// Forwards to the sink when one is attached, and otherwise does nothing.
		/// </summary>
		protected internal virtual void NotifyProgress(byte[] buffer, string currentFile, long completedSize, int percentDone)
		{
			if (Progress != null)
			{
                Progress.T(buffer, currentFile, completedSize, percentDone);
                return;
			}
		}

		/// <summary>
		/// The sink may rewrite newFileName[0] and set doOverwrite[0].
		/// </summary>
		public void NotifyFiles(string[] newFileName, bool[] doOverwrite)
		{
			if (Progress != null)
			{
                Progress.L(newFileName, doOverwrite);
                return;
			}
		}

		/// <summary>
		/// The sink answers through retVal[0]. When no sink is attached, retVal keeps the caller's
		/// default.
		/// </summary>
		public void NotifyQuery(string errMsg, int errCode, int operation, string archiveName, bool[] retVal)
		{
			if (Progress != null)
			{
				Progress.Y(errMsg, errCode, operation, archiveName, retVal);
				return;
			}
		}

		/// <summary>
		/// The sink may set doCancel[0].
		/// </summary>
		public void NotifyItem(int progress, bool[] doCancel)
		{
			if (Progress != null)
			{
				Progress.D(progress, doCancel);
				return;
			}
		}

		/// <summary>
		/// Forwards the value to the sink's r method.
		/// </summary>
		public void IntToString(int progress)
		{
			if (Progress != null)
			{
				Progress.r(progress);
				return;
			}
		}

		/// <summary>
		/// Passes '/' and DirectorySeparator to the o helper. StripDrive passes the same pair in
		/// the opposite order.
		/// </summary>
		protected internal string ToArchivePath(string fileName)
		{
			return (string) SymmetricTransformBase.o<string>(fileName, '/', DirectorySeparator, '\u0187', 425);
		}

		/// <summary>
		/// Drops everything up to the last ':', so "C:\dir\a.txt" becomes "\dir\a.txt", then
		/// converts separators.
		/// </summary>
		protected internal string StripDrive(string fileName)
		{
			int indexOf = SocketConnection.FindLastIndexOfChar<string>(fileName, ':', 338, '\u0142');
			if (indexOf != -1)
			{
				fileName = ByteConverter.SubstringFrom(fileName, indexOf + 1);
			}

			return (string) SymmetricTransformBase.o<string>(fileName, DirectorySeparator, '/', '\u00B7', 937);
		}

		/// <summary>
		/// Examples: "/a" gives "/", "a.txt" gives "", "C:\a.txt" gives "C:\" because the drive
		/// root keeps its separator, and "dir/a.txt" gives "dir".
		/// </summary>
		protected internal string GetDirectory(string fileName)
		{
			int indexOf = IndexOfEquals(fileName);

			if (indexOf == 0)
			{
				return (string) fileName.Substring(0, 1);
			}
			else if (indexOf == -1)
			{
				return "";
			}
			else if (indexOf > 1 && fileName[indexOf - 1] == ':')
			{
				return (string) fileName.Substring(0, indexOf + 1);
			}
			else
			{
				return (string) fileName.Substring(0, indexOf);
			}
		}

		/// <summary>
		/// Example: "dir\sub/a.txt" gives "a.txt". A name with no separator is returned unchanged.
		/// </summary>
		protected internal string GetFileNameOnly(string fileName)
		{
			int indexOf = IndexOfEquals(fileName);

			if (indexOf == -1)
			{
				return (string) fileName;
			}
			else
			{
				return (string) ByteConverter.SubstringFrom(fileName, indexOf + 1);
			}
		}

		/// <summary>
		/// Returns the last position of either '\' or '/', or -1 when the name has neither.
		/// </summary>
		protected internal int IndexOfEquals(string fileName)
		{
			int adjusterBackSlash = SocketConnection.FindLastIndexOfChar<string>(fileName, '\\', 923, '\u038B');
			int adjusterForwardSlash = SocketConnection.FindLastIndexOfChar<string>(fileName, '/', 609, '\u0271');

			if (adjusterBackSlash > adjusterForwardSlash)
			{
				adjusterForwardSlash = adjusterBackSlash;
			}

			return adjusterForwardSlash;
		}

        /// <summary>
        /// Chunk size for each read in CopyStream.
        /// </summary>
        protected internal static int BufferSize = 4096;

        protected internal static char DirectorySeparator = EntryInfo.c_;
        /// <summary>
        /// True when the platform separator is already '/'.
        /// </summary>
        protected internal static bool UsesSlash = ('/' == DirectorySeparator);

    }
}
