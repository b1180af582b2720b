/*
 * Provides the shared machinery for archive components. ArchiverBase holds option fields and a
 * State value (IsBusy treats 2 and 3 as busy), prepares output paths and copies entry data from a
 * ManagedStream to disk while reporting progress. Questions and errors go to an optional
 * IDataReceiver listener. MultiFileArchiver adds an entry list, a base folder, attribute and name
 * filters, and the driving loops: CompressArchive totals the selected entries, and RunExtraction
 * calls ScanEntries, PrepareEntries, ProcessEntry per entry and CompleteEntries. Errors pass
 * through ReportError, where Silent and the listener decide whether a ProviderException is thrown,
 * and ApplyConfig at each level passes unknown keys to its base.
 */
using System;
using System.IO;

namespace App.Archiving
{
	/// <summary>
	/// Abstract base for single-archive work; subclasses supply Flush, which is called when a
	/// nonzero State is reset and on disposal.
	/// </summary>
	internal abstract class ArchiverBase : TimedSync
	{
		/// <summary>
		/// Called by GetGuiAvailable, which ignores an IOException from it, and by DisposeCore,
		/// which ignores any exception from it.
		/// </summary>
		protected internal abstract void Flush();

		/// <summary>
		/// ProcessAllEntries sets State to 3 for the length of its loop; setters guarded by this
		/// check throw code 125.
		/// </summary>
		protected internal bool IsBusy()
		{
			bool busy = State == 2 || State == 3;
			return busy;
		}

		protected internal long BytesDone = 0;

		/// <summary>
		/// 0 after a reset by GetGuiAvailable, 3 while entries are processed, 1 after a pass or
		/// while an entry error is reported; RunExtraction skips ScanEntries when it is 1.
		/// </summary>
		protected internal int State = 0;

		protected internal string EncodingName = "";

		protected internal bool Aborted = false;

		/// <summary>
		/// When set, WriteEntryData calls Ku() on the file it wrote if Aborted is set once copying
		/// ends.
		/// </summary>
		protected internal bool DeleteOnAbort = true;

		protected internal bool CloseStreamAfterCompress = true;

		protected internal bool CloseStreamAfterExtract = true;

		/// <summary>
		/// When false, WriteEntryData still reads the source and reports progress but creates no
		/// output file.
		/// </summary>
		protected internal bool WriteToFile = true;

		/// <summary>
		/// When set, the entry's modifiedTime is applied after writing; failure is reported as
		/// error 128.
		/// </summary>
		protected internal bool PreserveModifiedTime = true;

		protected internal ManagedStream InputStream = null;

		protected internal ManagedStream OutputStream = null;

		/// <summary>
		/// When set, WriteEntryData reads source.jn() before copying and raises error 156 if the
		/// byte total differs.
		/// </summary>
		protected internal bool HasExpectedSize = false;

		/// <summary>
		/// Every notify method below does nothing while this is null.
		/// </summary>
		internal IDataReceiver Listener = null;

		/// <summary>
		/// Seeds the overwrite answer passed to QueryFiles, so with no listener an existing target
		/// is written only when this is true.
		/// </summary>
		protected internal bool ValidateInput = true;

		/// <summary>
		/// Seeds the ignore flag in ReportError; when true and no listener changes it, reported
		/// errors do not throw.
		/// </summary>
		protected internal bool Silent = false;

		/// <summary>
		/// Lets PrepareOutputFile clear ReadOnly on an existing target instead of reporting error
		/// 112.
		/// </summary>
		protected internal bool OverwriteReadOnlyFiles = false;

		/// <summary>
		/// Starts at 4 and is kept within 0..6 by SetCompressionLevel.
		/// </summary>
		protected internal int CompressionLevel = 4;

		/// <summary>
		/// When set, WriteEntryData hands each read chunk to the listener and accepts an empty file
		/// name, and CompressArchive accepts an empty ArchivePath.
		/// </summary>
		protected internal bool Streaming = false;

		/// <summary>
		/// Bytes counted in the current run; reset by CompressArchive and RunExtraction.
		/// </summary>
		protected internal long ProcessedSize = 0;

		/// <summary>
		/// Denominator for ReportProgress percentages; zero yields 0 percent per chunk and one
		/// final 100 percent notice per entry.
		/// </summary>
		protected internal long TotalSize = 0;

		/// <summary>
		/// Empty means no archive file; PrepareOutputFile may replace it with a listener-chosen
		/// name.
		/// </summary>
		protected internal string ArchivePath = "";

		public ArchiverBase(object owner) : base(owner)
		{
			this.SetWaitMode(0);
		}

		/// <summary>
		/// Same as ComputeAttributeFlags with the caller's directory flag taken as known.
		/// </summary>
		protected internal int GetAttributeFlags(ArchiveFile file, bool isDirectory)
		{
			int flags = this.ComputeAttributeFlags(file, isDirectory, true);
			return flags;
		}

		/// <summary>
		/// Builds a mask using the FileAttributes enum bit values (ReadOnly 1, Hidden 2, System 4,
		/// Directory 16, Archive 32), so SetAttributeFlags can cast it straight back. When
		/// directoryKnown is false the directory bit comes from file.Kl() instead of isDirectory.
		/// Example: a hidden, read-only non-directory gives 2 | 1 = 3.
		/// </summary>
		protected internal int ComputeAttributeFlags(ArchiveFile file, bool isDirectory, bool directoryKnown)
		{
			int flags = 0;
			if (!directoryKnown)
			{
				isDirectory = file.Kl();
			}

			if (isDirectory)
			{
				flags |= 16;
			}

			// Read from the path given by file.KI(); the directory bit above is set apart from
			// FileAttributes.Directory.
			FileAttributes attributes = new FileInfo(file.KI()).Attributes;
			if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
			{
				flags |= 2;
			}

			if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				flags |= 1;
			}

			if ((attributes & FileAttributes.Archive) == FileAttributes.Archive)
			{
				flags |= 32;
			}

			if ((attributes & FileAttributes.System) == FileAttributes.System)
			{
				flags |= 4;
			}

			return flags;
		}

		/// <summary>
		/// Assigns the whole attribute set, so bits not in the mask are cleared on the file.
		/// </summary>
		protected internal void SetAttributeFlags(ArchiveFile file, int flags)
		{
			new FileInfo(file.KI()).Attributes = (FileAttributes)flags;
		}

		/// <summary>
		/// Always throws; code after a call to it is never reached.
		/// </summary>
		protected internal void ThrowError(int code, string message)
		{
			this.BeforeThrow();
			throw new ProviderException(code, message);
		}

		/// <summary>
		/// A ProviderException is rethrown unchanged so its code survives; any other exception is
		/// wrapped, so callers see one exception type.
		/// </summary>
		protected internal void ThrowWrapped(Exception error)
		{
			this.BeforeThrow();
			ProviderException providerError = error as ProviderException;
			if (providerError != null)
			{
				throw providerError;
			}

			throw new ProviderException(error);
		}

		/// <summary>
		/// ignore starts as Silent and the listener may change it through OnField; the exception is
		/// thrown only if it ends false. With no listener, Silent alone decides.
		/// </summary>
		protected internal void ReportError(string message, int code, int index, string fileName)
		{
			bool[] ignore = new bool[1];
			ignore[0] = this.Silent;
			NotifyError(message, code, index, fileName, ignore);
			if (!ignore[0])
			{
				throw new ProviderException(code, message);
			}
		}

		private void BeforeThrow()
		{
		}

		/// <summary>
		/// Resets State to 0, calling Flush first when State was nonzero; an IOException from Flush
		/// does not stop the reset.
		/// </summary>
		protected internal void GetGuiAvailable()
		{
			if (State != 0)
			{
				try
				{
					this.Flush();
				}
				catch (IOException)
				{
					// intentionally empty
				}
			}

			State = 0;
		}

		/// <summary>
		/// Flushes once when disposing explicitly and not yet disposed; any exception from Flush is
		/// swallowed so base disposal still runs.
		/// </summary>
		public override void DisposeCore(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				try
				{
					this.Flush();
				}
				catch (Exception)
				{
					// intentionally empty
				}
			}

			base.DisposeCore(disposing);
		}

		/// <summary>
		/// Clamps to 0..6: for example 9 becomes 6 and -2 becomes 0.
		/// </summary>
		public virtual void SetCompressionLevel(int level)
		{
			CompressionLevel = level;
			if (CompressionLevel < 0)
			{
				CompressionLevel = 0;
			}

			if (CompressionLevel > 6)
			{
				CompressionLevel = 6;
			}
		}

		public void SetSilent(bool silent)
		{
			this.Silent = silent;
		}

		public void SetStreaming(bool streaming)
		{
			if (this.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			this.Streaming = streaming;
		}

		public bool IsStreaming()
		{
			return this.Streaming;
		}

		protected internal void SetEncoding(string encodingName)
		{
			EncodingName = encodingName;
		}

		/// <summary>
		/// Throws 125 while busy; the stored value may later be replaced by PrepareOutputFile.
		/// </summary>
		public virtual void SetArchivePath(string path)
		{
			if (this.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			ArchivePath = path;
		}

		public string GetArchivePath()
		{
			return ArchivePath;
		}

		/// <summary>
		/// Only sets the flag: WriteEntryData then keeps reading but stops writing and reporting,
		/// and ProcessAllEntries stops before the next entry.
		/// </summary>
		public virtual void Abort2()
		{
			Aborted = true;
		}

		/// <summary>
		/// path is a one-element in/out slot: the listener may replace path[0], and callers read it
		/// back. If file.KK() is false the method proceeds without asking; otherwise it proceeds
		/// when the listener changed the name or left overwrite true (seeded from ValidateInput).
		/// Returns whether the target may be written.
		/// </summary>
		internal bool PrepareOutputFile(string[] path, int index)
		{
			bool proceed;
			string originalPath = path[0];
			ArchiveFile file = new ArchiveFile(path[0]);
			if (!file.KK())
			{
				proceed = true;
			}
			else
			{
				bool[] overwrite = new bool[1];
				overwrite[0] = this.ValidateInput;
				this.QueryFiles(path, overwrite);
				proceed = !originalPath.Equals(path[0]) || overwrite[0];
			}

			// Re-checked against path[0] because the listener may have chosen another file.
			file = new ArchiveFile(path[0]);
			if (file.KK() && proceed)
			{
				FileInfo info = new FileInfo(path[0]);
				// A read-only target is made writable when OverwriteReadOnlyFiles is set;
				// otherwise error 112 is reported, which throws unless ignored, and the method
				// then returns false.
				if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					if (this.OverwriteReadOnlyFiles)
					{
						info.Attributes &= ~FileAttributes.ReadOnly;
						file.Ku();
					}
					else
					{
						proceed = false;
						this.ReportError("File " + path[0] + " exists and is readonly.", 112, index, path[0]);
					}
				}
			}

			if (proceed)
			{
				// Creating an EventRecorder on the path and calling jz() tests that it can be
				// opened; an IOException is reported as 112 and, if ignored, returns false.
				try
				{
					EventRecorder writer = new EventRecorder(path[0]);
					writer.jz();
				}
				catch (IOException error)
				{
					this.ReportError("Unable to write file: " + ProviderException.jD(error), 112, index, path[0]);
					return false;
				}
			}

			return proceed;
		}

		/// <summary>
		/// Resets ProcessedSize and Aborted. An empty ArchivePath is accepted only with an
		/// InputStream or Streaming, else error 119, and returns true without touching the disk.
		/// Otherwise the parent folder is ensured, PrepareOutputFile may rename the target, and the
		/// folder is ensured again for the new name; IOExceptions become ProviderExceptions.
		/// </summary>
		protected internal virtual bool CompressArchive()
		{
			if (this.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			ProcessedSize = 0;
			Aborted = false;
			if (ArchivePath.Equals(""))
			{
				if (InputStream == null && !this.Streaming)
				{
					this.ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				}

				return true;
			}

			try
			{
				string[] path = new string[1];
				path[0] = ArchivePath;
				this.EnsureDirectory(ArchivePath);
				bool ready = this.PrepareOutputFile(path, 0);
				ArchivePath = path[0];
				if (ready)
				{
					this.EnsureDirectory(ArchivePath);
				}

				return ready;
			}
			catch (IOException error)
			{
				this.ThrowWrapped(error);
				return false;
			}
		}

		/// <summary>
		/// A bare file name has an empty directory part and needs nothing; otherwise folders are
		/// made when ArchiveFile(directory).KK() is false, and failure throws error 113.
		/// </summary>
		protected internal void EnsureDirectory(string path)
		{
			string directory = this.GetDirectoryPart(path);
			if (directory != null && directory.Length != 0)
			{
				ArchiveFile directoryFile = new ArchiveFile(directory);
				if (!directoryFile.KK())
				{
					bool created = this.CreateDirectories(directory);
					if (!created)
					{
						this.ThrowError(113, "Failed to create necessary directories.");
					}
				}
			}
		}

		/// <summary>
		/// Any exception yields false, so EnsureDirectory reports a single error code.
		/// </summary>
		private bool CreateDirectories(string path)
		{
			try
			{
				string fullPath = new ArchiveFile(path).KI();
				Directory.CreateDirectory(Path.GetFullPath(fullPath));
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Copies one entry from source, returning false when nothing is done: no file name without
		/// streaming, or PrepareOutputFile declined. Reads go in BufferSize chunks with progress
		/// and WaitAndPump per chunk. Afterwards source.jz() is called except for Crc32Validator or
		/// mjn sources, then the written file gets Ku() on abort or its modifiedTime.
		/// </summary>
		internal bool WriteEntryData(string fileName, string entryName, ManagedStream source, long modifiedTime, int index)
		{
			if (fileName.Equals("") && !this.Streaming)
			{
				return false;
			}

			EventRecorder writer = null;
			if (!fileName.Equals("") && this.WriteToFile)
			{
				if (!ArchivePath.Equals(""))
				{
					// This IOException is raised outside the try below, so it reaches the caller
					// unwrapped.
					if (new ArchiveFile(fileName).KI().Equals(new ArchiveFile(ArchivePath).KI()))
					{
						throw new IOException("Archive may not be overwritten when decompressing.");
					}
				}

				string[] path = new string[1];
				path[0] = fileName;
				if (!this.PrepareOutputFile(path, index))
				{
					return false;
				}

				// Takes the possibly renamed path from PrepareOutputFile.
				fileName = path[0];
				writer = new EventRecorder(fileName);
			}

			try
			{
				byte[] buffer = new byte[BufferSize];
				int total = 0;
				int expected = 0;
				int read;
				// Read before copying so it can be compared with the bytes actually counted.
				if (HasExpectedSize)
				{
					expected = source.jn();
				}

				while ((read = source.Y(buffer, 0, buffer.Length)) > 0)
				{
					// After Abort2 the loop keeps calling source.Y until it returns 0 or less,
					// without counting, reporting or writing.
					if (Aborted)
					{
						continue;
					}

					// A source implementing ILengthProvider, in a class whose SupportsStreamOutput
					// is false, sets progress from its length; otherwise each read count is added,
					// e.g. reads of 4096 and 1000 bytes add 5096.
					if (source is ILengthProvider && !this.SupportsStreamOutput())
					{
						ProcessedSize = ((ILengthProvider)source).GetLength();
					}
					else
					{
						ProcessedSize += read;
					}

					// Only streaming mode passes the bytes; otherwise the listener gets null with
					// length 0.
					if (this.Streaming)
					{
						this.ReportProgress(buffer, read, entryName, ProcessedSize);
					}
					else
					{
						this.ReportProgress(null, 0, entryName, ProcessedSize);
					}

					total += read;
					if (writer != null)
					{
						writer.X(buffer, 0, read);
					}

					this.WaitAndPump(0);
				}

				// With no total, ReportProgress reported 0 percent per chunk, so one 100 percent
				// notice marks the entry's end.
				if (TotalSize == 0)
				{
					this.RaiseProgress(null, entryName, 0, 100);
				}

				// Unlike ReportError, ignore starts false here, so Silent does not suppress a
				// short entry; only the listener can. Skipped after an abort, since counting
				// stopped then.
				if (HasExpectedSize && total != expected && !Aborted)
				{
					string message = "Unexpected EOF in archive.";
					bool[] ignore = new bool[1];
					NotifyError(message, 156, index, fileName, ignore);
					if (!ignore[0])
					{
						this.ThrowError(156, message);
					}
				}
			}
			catch (Exception error)
			{
				try
				{
					if (writer != null)
					{
						writer.jz();
					}
				}
				catch (Exception)
				{
					// intentionally empty
				}

				this.ThrowWrapped(error);
			}

			// Only code 127 from source.jz() becomes a reportable CRC error, and not after an
			// abort; other codes are rethrown.
			try
			{
				if (!(source is Crc32Validator || source is mjn))
				{
					source.jz();
				}
			}
			catch (ProviderException error)
			{
				try
				{
					if (writer != null)
					{
						writer.jz();
					}
				}
				catch (Exception)
				{
					// intentionally empty
				}

				if (error.Km() == 127)
				{
					if (!Aborted)
					{
						this.ReportError("The CRC checksum is incorrect.", 127, index, fileName);
					}
				}
				else
				{
					throw;
				}
			}

			// On abort with DeleteOnAbort, Ku() errors are ignored; otherwise jp(modifiedTime)
			// returning false or throwing is reported as error 128.
			if (!fileName.Equals("") && this.WriteToFile)
			{
				writer.jz();
				if (Aborted && this.DeleteOnAbort)
				{
					try
					{
						new ArchiveFile(fileName).Ku();
					}
					catch (Exception)
					{
						// intentionally empty
					}
				}
				else if (this.PreserveModifiedTime)
				{
					try
					{
						bool dateSet = new ArchiveFile(fileName).jp(modifiedTime);
						if (!dateSet)
						{
							this.ReportError("Unable to set file date.", 128, index, fileName);
						}
					}
					catch (Exception)
					{
						this.ReportError("Unable to set file date.", 128, index, fileName);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Keys: encoding, overwritereadonlyfiles, DeleteOnAbort, CloseStreamAfterCompress,
		/// CloseStreamAfterExtract, WriteToFile, PreserveModifiedTime. When config.Kj() is true the
		/// current value is returned as text (booleans as True or False); otherwise the value is
		/// stored and an empty string is returned. Other keys go to TimedSync.
		/// </summary>
		protected internal override string ApplyConfig(ConfigReader config)
		{
			string result;
			if (config.jD("encoding"))
			{
				if (config.Kj())
				{
					result = EncodingName;
				}
				else
				{
					this.SetEncoding(config.Ku());
					result = "";
				}
			}
			else if (config.jD("overwritereadonlyfiles"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.OverwriteReadOnlyFiles);
				}
				else
				{
					this.OverwriteReadOnlyFiles = config.KA();
					result = "";
				}
			}
			else if (config.jD("DeleteOnAbort"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.DeleteOnAbort);
				}
				else
				{
					this.DeleteOnAbort = config.KA();
					result = "";
				}
			}
			else if (config.jD("CloseStreamAfterCompress"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.CloseStreamAfterCompress);
				}
				else
				{
					this.CloseStreamAfterCompress = config.KA();
					result = "";
				}
			}
			else if (config.jD("CloseStreamAfterExtract"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.CloseStreamAfterExtract);
				}
				else
				{
					this.CloseStreamAfterExtract = config.KA();
					result = "";
				}
			}
			else if (config.jD("WriteToFile"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.WriteToFile);
				}
				else
				{
					this.WriteToFile = config.KA();
					result = "";
				}
			}
			else if (config.jD("PreserveModifiedTime"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.PreserveModifiedTime);
				}
				else
				{
					this.PreserveModifiedTime = config.KA();
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfig(config);
			}

			return result;
		}

		/// <summary>
		/// Percent is 100 * processed / TotalSize in long integer arithmetic, or 0 when TotalSize
		/// is 0; e.g. 2048 of 8192 gives 25. When length is below the buffer size the listener gets
		/// a new array of exactly length bytes. Null data with length 0 takes the else branch, so
		/// data.Length is never read.
		/// </summary>
		public void ReportProgress(byte[] data, int length, string entryName, long processed)
		{
			long percent = 0;
			if (TotalSize != 0)
			{
				percent = 100 * processed / TotalSize;
			}

			if (length != 0 && length < data.Length)
			{
				byte[] chunk = new byte[length];
				Clock.A(data, 0, chunk, 0, length);
				this.RaiseProgress(chunk, entryName, processed, (int)percent);
			}
			else
			{
				this.RaiseProgress(data, entryName, processed, (int)percent);
			}
		}

		protected internal virtual void RaiseProgress(byte[] data, string entryName, long processed, int percent)
		{
			if (Listener != null)
			{
				Listener.OnData(data, entryName, processed, percent);
			}
		}

		/// <summary>
		/// Both arrays are one-element in/out slots for PrepareOutputFile: the output name and the
		/// overwrite answer.
		/// </summary>
		public void QueryFiles(string[] fileNames, bool[] overwrite)
		{
			if (Listener != null)
			{
				Listener.OnRows(fileNames, overwrite);
			}
		}

		/// <summary>
		/// The listener sets ignore[0] to suppress the exception the caller would throw.
		/// </summary>
		public void NotifyError(string message, int code, int index, string fileName, bool[] ignore)
		{
			if (Listener != null)
			{
				Listener.OnField(message, code, index, fileName, ignore);
			}
		}

		/// <summary>
		/// Lets the listener change skip[0] before ProcessAllEntries handles the entry.
		/// </summary>
		public void NotifyAttributes(int index, bool[] skip)
		{
			if (Listener != null)
			{
				Listener.OnRowFlags(index, skip);
			}
		}

		/// <summary>
		/// Called after each entry ProcessAllEntries handles, including those whose error was
		/// ignored.
		/// </summary>
		public void NotifyCompressionLevel(int index)
		{
			if (Listener != null)
			{
				Listener.OnCount(index);
			}
		}

		/// <summary>
		/// Leaves the string unchanged on a platform whose separator is '/'.
		/// </summary>
		protected internal string ToPlatformPath(string path)
		{
			string result = path.Replace('/', DirectorySeparator);
			return result;
		}

		/// <summary>
		/// When a ':' is present, StringUtil2.jI is given the index just past the last one;
		/// platform separators in the result become '/'.
		/// </summary>
		protected internal string StripVolumeName(string path)
		{
			int colon = path.LastIndexOf(':');
			if (colon != -1)
			{
				path = StringUtil2.jI(path, colon + 1);
			}

			string result = path.Replace(DirectorySeparator, '/');
			return result;
		}

		/// <summary>
		/// Chooses the count passed to StringUtil2.E: 1 for a separator at index 0, the separator
		/// index plus 1 after a drive colon (e.g. "C:\x": separator 2, path[1] ':', so 3), else the
		/// separator index (e.g. "dir/f" gives 3). No separator gives "".
		/// </summary>
		protected internal string GetDirectoryPart(string path)
		{
			string result;
			int separator = this.LastSeparatorIndex(path);
			if (separator == 0)
			{
				result = StringUtil2.E(path, 0, 1);
			}
			else if (separator == -1)
			{
				result = "";
			}
			else if (separator > 1 && path[separator - 1] == ':')
			{
				result = StringUtil2.E(path, 0, separator + 1);
			}
			else
			{
				result = StringUtil2.E(path, 0, separator);
			}

			return result;
		}

		/// <summary>
		/// Without a separator the whole path is returned; otherwise StringUtil2.jI is given the
		/// index after the last separator.
		/// </summary>
		protected internal string GetFileNamePart(string path)
		{
			string result;
			int separator = this.LastSeparatorIndex(path);
			if (separator == -1)
			{
				result = path;
			}
			else
			{
				result = StringUtil2.jI(path, separator + 1);
			}

			return result;
		}

		/// <summary>
		/// Both separators count on every platform; e.g. "a/b\\c" gives 3, and a path with neither
		/// gives -1.
		/// </summary>
		protected internal int LastSeparatorIndex(string path)
		{
			int backslash = path.LastIndexOf('\\');
			int slash = path.LastIndexOf('/');
			if (backslash > slash)
			{
				slash = backslash;
			}

			return slash;
		}

		/// <summary>
		/// Subclasses returning true make WriteEntryData count progress by bytes read even for
		/// length-reporting sources.
		/// </summary>
		protected internal virtual bool SupportsStreamOutput()
		{
			return false;
		}

		/// <summary>
		/// Size of the read buffer allocated per WriteEntryData call.
		/// </summary>
		protected internal static int BufferSize = 4096;

		protected internal static char DirectorySeparator = ArchiveFile.KY();

		/// <summary>
		/// When true, PathEquals, PathStartsWith and PathMatchesWildcard compare case-sensitively;
		/// otherwise both sides are upper-cased.
		/// </summary>
		protected internal static bool UsesForwardSlash = '/' == DirectorySeparator;
	}

	/// <summary>
	/// Subclasses implement the hooks, and RunExtraction calls ScanEntries, PrepareEntries,
	/// ProcessEntry and CompleteEntries in that order.
	/// </summary>
	internal abstract class MultiFileArchiver : ArchiverBase
	{
		/// <summary>
		/// Prefix joined to each output name in WriteEntryData; SetBasePath keeps it ending in a
		/// separator unless empty.
		/// </summary>
		protected internal string BasePath = "";

		/// <summary>
		/// Items are accessed by index and cast to mKm throughout.
		/// </summary>
		protected internal LockToken Entries = new LockToken();

		/// <summary>
		/// Returned by IsStreaming; in MatchesPattern it lets a wildcard piece also match names in
		/// subfolders of its directory.
		/// </summary>
		protected internal bool KeepDirectoryNames;

		/// <summary>
		/// true marks an entry to process in a filtered pass; grown to Entries.KK() when too short,
		/// never shrunk.
		/// </summary>
		protected internal bool[] SkippedEntries = new bool[0];

		protected internal string FilterPattern = "";

		/// <summary>
		/// Mask in the ComputeAttributeFlags bit layout; entries whose KD() shares a bit with it
		/// are skipped.
		/// </summary>
		protected internal int ExcludedAttributes = 0;

		/// <summary>
		/// When set, ProcessAllEntries passes the file-name part of each Ks() to KB before
		/// processing.
		/// </summary>
		private bool ExtractFilesOnly = false;

		protected internal static int DefaultCapacity = 256;

		protected internal abstract void ProcessEntry(int index);

		public abstract void InitializeArchive();

		public abstract void ScanEntries();

		protected internal abstract void PrepareEntries();

		protected internal abstract void CompleteEntries();

		public MultiFileArchiver(object owner) : base(owner)
		{
			this.ValidateInput = true;
			KeepDirectoryNames = true;
		}

		/// <summary>
		/// Besides the busy check, the IsBusy() overload resets every entry and State is reset
		/// before the path changes; IOExceptions become ProviderExceptions.
		/// </summary>
		public override void SetArchivePath(string path)
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			try
			{
				this.IsBusy();
				base.GetGuiAvailable();
				base.SetArchivePath(path);
			}
			catch (IOException error)
			{
				this.ThrowWrapped(error);
			}
		}

		/// <summary>
		/// Calls KA(-1) and Kl(-1) on every entry; the bool busy check is reached through
		/// base.IsBusy().
		/// </summary>
		protected internal void IsBusy()
		{
			for (int index = 0; index < Entries.KK(); index++)
			{
				((mKm)Entries.jz(index)).KA(-1L);
				((mKm)Entries.jz(index)).Kl(-1L);
			}
		}

		public void SetFilterPattern(string pattern)
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			this.FilterPattern = pattern;
		}

		private void SetExcludedAttributes(int attributes)
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			ExcludedAttributes = attributes;
		}

		/// <summary>
		/// The text first goes to mKz.Kj; if that throws, it is read as case-insensitive letters H
		/// 2, S 4, A 32, R 1, others ignored. Example: "hr" gives 3.
		/// </summary>
		private void ParseExcludedAttributes(string value)
		{
			try
			{
				int attributes = mKz.Kj(value);
				this.SetExcludedAttributes(attributes);
				return;
			}
			catch (Exception)
			{
				// intentionally empty
			}

			int flags = 0;
			value = value.ToUpper();
			if (value.IndexOf('H') != -1)
			{
				flags |= 2;
			}

			if (value.IndexOf('S') != -1)
			{
				flags |= 4;
			}

			if (value.IndexOf('A') != -1)
			{
				flags |= 32;
			}

			if (value.IndexOf('R') != -1)
			{
				flags |= 1;
			}

			this.SetExcludedAttributes(flags);
		}

		/// <summary>
		/// Always emits letters in the order H, S, A, R; e.g. 3 gives "HR".
		/// </summary>
		public string GetAttributeFilterString()
		{
			string result = "";
			if ((ExcludedAttributes & 2) == 2)
			{
				result += "H";
			}

			if ((ExcludedAttributes & 4) == 4)
			{
				result += "S";
			}

			if ((ExcludedAttributes & 32) == 32)
			{
				result += "A";
			}

			if ((ExcludedAttributes & 1) == 1)
			{
				result += "R";
			}

			return result;
		}

		/// <summary>
		/// Returns ExtractFilesOnly and hides the void reset of the same name, which this class
		/// reaches through base.
		/// </summary>
		public bool GetGuiAvailable()
		{
			return ExtractFilesOnly;
		}

		public void SetStreaming(bool filesOnly)
		{
			ExtractFilesOnly = filesOnly;
		}

		public void SetValidateInput(bool validate)
		{
			this.ValidateInput = validate;
		}

		public void SetKeepDirectoryNames(bool keep)
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			KeepDirectoryNames = keep;
		}

		/// <summary>
		/// Returns KeepDirectoryNames.
		/// </summary>
		public bool IsStreaming()
		{
			return KeepDirectoryNames;
		}

		/// <summary>
		/// With '\\' as separator, "out/dir" becomes "out\\dir\\"; the trailing separator lets
		/// WriteEntryData join names by concatenation. The check runs on the original path, so a
		/// trailing '/' or '\\' adds nothing.
		/// </summary>
		public virtual void SetBasePath(string path)
		{
			this.BasePath = this.ToPlatformPath(path);
			if (!path.Equals("") && !this.LastSeparatorIndex(path))
			{
				this.BasePath = this.BasePath + ArchiverBase.DirectorySeparator;
			}
		}

		/// <summary>
		/// excludedattributes reads back in letter form and accepts either form; GuiAvailable uses
		/// the TimedSync member and ApplyGuiSetting; ExtractFilesOnly maps to the field.
		/// </summary>
		protected internal override string ApplyConfig(ConfigReader config)
		{
			string result;
			if (config.jD("excludedattributes"))
			{
				if (config.Kj())
				{
					result = this.GetAttributeFilterString() ?? "";
				}
				else
				{
					this.ParseExcludedAttributes(config.KT());
					result = "";
				}
			}
			else if (config.jD("GuiAvailable"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)((TimedSync)this).GetGuiAvailable());
				}
				else
				{
					this.ApplyGuiSetting(config.KA());
					result = "";
				}
			}
			else if (config.jD("ExtractFilesOnly"))
			{
				if (config.Kj())
				{
					result = string.Concat((object)this.GetGuiAvailable());
				}
				else
				{
					this.SetStreaming(config.KA());
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfig(config);
			}

			return result;
		}

		/// <summary>
		/// Joins BasePath and the name, rejects targets outside the base folder with 112 and
		/// ensures parent folders. When GetFileNamePart(bool) holds for the target, a name ending
		/// in "/" only gets its time set and counts as done, and any other name throws 112.
		/// IOExceptions from the base, such as writing onto the archive, become ProviderExceptions.
		/// </summary>
		protected internal bool WriteEntryData(string fileName, string entryName, ManagedStream source, long modifiedTime, int index)
		{
			if (!fileName.Equals("") && this.WriteToFile)
			{
				string relativeName = fileName;
				fileName = this.BasePath + fileName;
				if (!this.IsWithinBasePath(relativeName, fileName))
				{
					throw new ProviderException(112, "Can't write file " + fileName + ": the path lies outside the base folder.");
				}

				this.EnsureDirectory(fileName);
				if (this.GetFileNamePart(fileName))
				{
					if (!entryName.EndsWith("/"))
					{
						throw new ProviderException(112, "Can't write file " + fileName + ": a directory of that name already exists.");
					}

					if (this.PreserveModifiedTime)
					{
						new ArchiveFile(fileName).jp(modifiedTime);
					}

					return true;
				}
			}

			try
			{
				return base.WriteEntryData(fileName, entryName, source, modifiedTime, index);
			}
			catch (IOException error)
			{
				this.ThrowWrapped(error);
				return false;
			}
		}

		/// <summary>
		/// Resolves the base folder (the current one when BasePath is empty) and the target to full
		/// paths; the target must start with the base. E.g. entry "../x" under "out" resolves
		/// beside "out" and is rejected. Any exception counts as outside.
		/// </summary>
		private bool IsWithinBasePath(string relativeName, string fullName)
		{
			try
			{
				// A rooted entry name is refused when no base folder is set.
				if (this.BasePath.Length == 0 && Path.IsPathRooted(relativeName))
				{
					return false;
				}

				// The added separator stops a sibling such as "outX" from passing for "out".
				string baseDirectory = Path.GetFullPath(this.BasePath.Length == 0 ? "." : this.BasePath);
				if (!this.LastSeparatorIndex(baseDirectory))
				{
					baseDirectory = baseDirectory + ArchiverBase.DirectorySeparator;
				}

				string target = Path.GetFullPath(fullName);
				return this.PathStartsWith(target, baseDirectory);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns whether the entry is left out of compression: never for an empty Ks(); always
		/// when KD() shares a bit with ExcludedAttributes or Ks() resolves through KI() to the
		/// archive's own path; otherwise when it matches FilterPattern with paths resolved.
		/// </summary>
		protected internal bool NotifyCompressionLevel(int index)
		{
			if (((mKm)Entries.jz(index)).Ks().Equals(""))
			{
				return false;
			}

			if ((ExcludedAttributes & ((mKm)Entries.jz(index)).KD()) != 0)
			{
				return true;
			}

			if (!ArchivePath.Equals(""))
			{
				string entryPath = new ArchiveFile(((mKm)Entries.jz(index)).Ks()).KI();
				string archivePath = new ArchiveFile(ArchivePath).KI();
				if (entryPath.Equals(archivePath))
				{
					return true;
				}
			}

			bool excluded = this.MatchesPattern(((mKm)Entries.jz(index)).Ks(), this.FilterPattern, true);
			return excluded;
		}

		/// <summary>
		/// Returns true for an empty file name or after a failed open, reported as 111 and thrown
		/// unless ignored. An entry with non-null um() needs a non-empty KE(), else error 124, and
		/// returns false; a name where ArchiveFile(...).Kl() holds returns false without opening.
		/// </summary>
		protected internal bool CheckSourceReadable(string fileName, int index)
		{
			if (((mKm)Entries.jz(index)).um() != null)
			{
				if (((mKm)Entries.jz(index)).KE().Length == 0)
				{
					throw new ProviderException(124, "Must specify a compressed name when using the InputStream functionality.");
				}

				return false;
			}

			if (fileName.Equals(""))
			{
				return true;
			}

			if (new ArchiveFile(fileName).Kl())
			{
				return false;
			}

			try
			{
				mjc reader = new mjc(fileName);
				reader.jz();
			}
			catch (IOException)
			{
				this.ReportError("Could not open file for read.", 111, index, fileName);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Resets State and TotalSize and sizes SkippedEntries before ArchiverBase.CompressArchive,
		/// returning false if it declines. Each entry without a KE() name gets the file-name part
		/// of Ks(), and kept entries add um().jn(), or Kp() without um(), to TotalSize.
		/// </summary>
		protected internal override bool CompressArchive()
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}

			base.GetGuiAvailable();
			TotalSize = 0;
			if (SkippedEntries.Length < Entries.KK())
			{
				SkippedEntries = new bool[Entries.KK()];
			}

			if (!base.CompressArchive())
			{
				return false;
			}

			for (int index = 0; index < Entries.KK(); index++)
			{
				if (((mKm)Entries.jz(index)).KE().Equals(""))
				{
					((mKm)Entries.jz(index)).KT(base.GetFileNamePart(((mKm)Entries.jz(index)).Ks()));
				}

				bool skip = this.NotifyCompressionLevel(index);
				// Stores the opposite of skip, so true marks entries to process.
				SkippedEntries[index] = !skip;
				if (!skip)
				{
					if (((mKm)Entries.jz(index)).um() != null)
					{
						TotalSize += ((mKm)Entries.jz(index)).um().jn();
					}
					else
					{
						TotalSize += ((mKm)Entries.jz(index)).Kp();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// A filtered pass starts skip as the negated selection, an unfiltered one as false; the
		/// listener may change it, and a KD() bit shared with ExcludedAttributes also skips. A
		/// ProviderException is reported with State 1, so guarded setters work inside the listener;
		/// if not ignored it leaves with State 1, else the loop goes on.
		/// </summary>
		private void ProcessAllEntries(bool selectedOnly)
		{
			State = 3;
			for (int index = 0; index < Entries.KK(); index++)
			{
				if (Aborted)
				{
					break;
				}

				// A fresh array per entry, so one listener answer does not carry over.
				bool[] skip = new bool[1];
				if (!selectedOnly)
				{
					skip[0] = false;
				}
				else
				{
					skip[0] = !SkippedEntries[index];
				}

				this.NotifyAttributes(index, skip);
				if (skip[0])
				{
					continue;
				}

				if ((((mKm)Entries.jz(index)).KD() & ExcludedAttributes) != 0)
				{
					continue;
				}

				this.OnEntryStart(index);
				try
				{
					if (this.GetGuiAvailable())
					{
						((mKm)Entries.jz(index)).KB(base.GetFileNamePart(((mKm)Entries.jz(index)).Ks()));
					}

					this.ProcessEntry(index);
				}
				catch (ProviderException error)
				{
					State = 1;
					this.ReportError(error.Kj(), error.Km(), index, ((mKm)Entries.jz(index)).Ks());
					State = 3;
				}

				// Reached for each entry not skipped, whether it succeeded or its error was
				// ignored.
				base.NotifyCompressionLevel(index);
			}

			State = 1;
		}

		protected internal virtual void OnEntryStart(int index)
		{
			// intentionally empty
		}

		/// <summary>
		/// ScanEntries runs only when State is not 1. A filtered pass selects entries whose KE()
		/// matches pattern but not FilterPattern, without resolving paths, and totals only those;
		/// an unfiltered pass ignores FilterPattern. On any exception the entry list is cleared,
		/// State returns to 0 and the error is rethrown as a ProviderException.
		/// </summary>
		private void RunExtraction(bool filtered, string pattern)
		{
			if (base.IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}
			try
			{
				Aborted = false;

				if (State != 1)
				{
					this.ScanEntries();
				}

				this.PrepareEntries();
				ProcessedSize = 0;
				TotalSize = 0;
				if (filtered)
				{
					if (SkippedEntries.Length < Entries.KK())
					{
						SkippedEntries = new bool[Entries.KK()];
					}

					for (int index = 0; index < Entries.KK(); index++)
					{
						if (this.MatchesPattern(((mKm)Entries.jz(index)).KE(), pattern, false))
						{
							SkippedEntries[index] = !this.MatchesPattern(((mKm)Entries.jz(index)).KE(), this.FilterPattern, false);
						}
						else
						{
							SkippedEntries[index] = false;
						}

						if (SkippedEntries[index])
						{
							TotalSize = TotalSize + ((mKm)Entries.jz(index)).Kp();
						}
					}
				}
				else
				{
					for (int index = 0; index < Entries.KK(); index++)
					{
						TotalSize = TotalSize + ((mKm)Entries.jz(index)).Kp();
					}
				}

				this.ProcessAllEntries(filtered);
				this.CompleteEntries();
			}
			catch (Exception error)
			{
				Entries.Clear();
				base.GetGuiAvailable();
				this.ThrowWrapped(error);
			}
		}

		/// <summary>
		/// Runs an unfiltered extraction over all entries.
		/// </summary>
		public virtual void GetArchivePath()
		{
			this.RunExtraction(false, "");
		}

		/// <summary>
		/// Runs a filtered extraction with pattern as the selection.
		/// </summary>
		public virtual void StripVolumeName(string pattern)
		{
			this.RunExtraction(true, pattern);
		}

		protected internal virtual void AddEntry()
		{
			Entries.Add(new mKm());
		}

		/// <summary>
		/// SetArchivePath comes first and throws 125 while busy, so nothing else changes then.
		/// base.SetStreaming is used because SetStreaming here sets ExtractFilesOnly.
		/// </summary>
		public virtual void ResetArchive()
		{
			this.SetArchivePath("");
			Entries.Clear();
			this.SetExcludedAttributes(0);
			this.SetSilent(false);
			base.SetStreaming(false);
			this.SetFilterPattern("");
			this.SetBasePath("");
			this.SetValidateInput(true);
			this.SetKeepDirectoryNames(true);
			this.SetEncoding("");
			Aborted = false;
		}

		/// <summary>
		/// Entries and settings are cleared before ArchiverBase flushes and disposes.
		/// </summary>
		public override void DisposeCore(bool disposing)
		{
			this.ResetArchive();
			base.DisposeCore(disposing);
		}

		/// <summary>
		/// Returns true for the first non-blank piece, from mjT over patterns with the "|"
		/// delimiter, that matches name; blank pieces are skipped.
		/// </summary>
		protected internal bool MatchesPattern(string name, string patterns, bool resolvePaths)
		{
			mjT tokenizer = new mjT(patterns, "|");
			while (tokenizer.KA())
			{
				string pattern = tokenizer.Kw().Trim();
				if (pattern.Length == 0)
				{
					continue;
				}

				// The directory parts of piece and name become ArchiveFile(...).KI() plus a
				// trailing separator; an IOException drops just this piece.
				if (resolvePaths)
				{
					if (!base.GetDirectoryPart(pattern).Equals(""))
					{
						try
						{
							string directory = new ArchiveFile(base.GetDirectoryPart(pattern)).KI();
							if (!this.LastSeparatorIndex(directory))
							{
								directory = directory + ArchiverBase.DirectorySeparator;
							}

							pattern = directory + base.GetFileNamePart(pattern);
						}
						catch (IOException)
						{
							continue;
						}
					}

					if (!base.GetDirectoryPart(name).Equals(""))
					{
						try
						{
							string directory = new ArchiveFile(base.GetDirectoryPart(name)).KI();
							if (!this.LastSeparatorIndex(directory))
							{
								directory = directory + ArchiverBase.DirectorySeparator;
							}

							name = directory + base.GetFileNamePart(name);
						}
						catch (IOException)
						{
							continue;
						}
					}
				}

				if (this.PathEquals(name, pattern))
				{
					return true;
				}

				// A piece ending in a separator matches names starting with it, e.g. "docs/"
				// matches "docs/a.txt", and the bare "docs" via an added "\\" or "/".
				if (this.LastSeparatorIndex(pattern))
				{
					if (pattern.Length <= name.Length)
					{
						if (this.PathEquals(StringUtil2.E(name, 0, pattern.Length), pattern))
						{
							return true;
						}
					}
					else if (!this.LastSeparatorIndex(name))
					{
						if (this.PathEquals(name + "\\", pattern) || this.PathEquals(name + "/", pattern))
						{
							return true;
						}
					}
				}

				string patternFileName = base.GetFileNamePart(pattern);
				if (!patternFileName.Equals(pattern))
				{
					bool directoryMatches = this.PathEquals(base.GetDirectoryPart(pattern), base.GetDirectoryPart(name)) || (KeepDirectoryNames && this.PathStartsWith(base.GetDirectoryPart(name), base.GetDirectoryPart(pattern)) && this.GetDirectoryPart(pattern));
					if (directoryMatches)
					{
						string nameFileName = base.GetFileNamePart(name);
						if (nameFileName.Length > 0)
						{
							if (this.PathMatchesWildcard(nameFileName, patternFileName))
							{
								return true;
							}
						}
					}
				}
				else
				{
					// A piece with no directory is tried on the name's file part only if it has
					// '?', '*' or '<'; a plain word matches only by full-name equality above.
					if (this.GetDirectoryPart(pattern) && this.PathMatchesWildcard(base.GetFileNamePart(name), pattern))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// With '\\' as separator, "Docs\\A.txt" and "docs/a.TXT" both become "DOCS/A.TXT" and
		/// compare equal.
		/// </summary>
		protected internal bool PathEquals(string first, string second)
		{
			first = first.Replace(ArchiverBase.DirectorySeparator, '/');
			second = second.Replace(ArchiverBase.DirectorySeparator, '/');
			if (!ArchiverBase.UsesForwardSlash)
			{
				first = first.ToUpper();
				second = second.ToUpper();
			}

			bool equal = first.Equals(second);
			return equal;
		}

		/// <summary>
		/// Unlike PathEquals, separators are not normalized here; only case is.
		/// </summary>
		protected internal bool PathStartsWith(string path, string prefix)
		{
			if (!ArchiverBase.UsesForwardSlash)
			{
				path = path.ToUpper();
				prefix = prefix.ToUpper();
			}

			bool startsWith = path.StartsWith(prefix);
			return startsWith;
		}

		protected internal bool PathMatchesWildcard(string path, string pattern)
		{
			if (!ArchiverBase.UsesForwardSlash)
			{
				path = path.ToUpper();
				pattern = pattern.ToUpper();
			}

			bool matches = mKQ.jw(path, pattern);
			return matches;
		}

		/// <summary>
		/// Reports whether pattern contains '?', '*' or '&lt;'; MatchesPattern uses it to tell
		/// wildcard pieces.
		/// </summary>
		protected internal bool GetDirectoryPart(string pattern)
		{
			for (int index = 0; index < pattern.Length; index++)
			{
				char character = pattern[index];
				if (character == '?' || character == '*' || character == '<')
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns ArchiveFile(path).Kl(), the same call ComputeAttributeFlags uses when the
		/// directory flag is unknown.
		/// </summary>
		protected internal bool GetFileNamePart(string path)
		{
			bool isDirectory = new ArchiveFile(path).Kl();
			return isDirectory;
		}

		/// <summary>
		/// True when path ends in '/' or '\\'; false for an empty string.
		/// </summary>
		protected internal bool LastSeparatorIndex(string path)
		{
			if (path.Length == 0)
			{
				return false;
			}

			char last = path[path.Length - 1];
			return last == '/' || last == '\\';
		}

		/// <summary>
		/// Makes WriteEntryData count progress by bytes read for every source.
		/// </summary>
		protected internal override bool SupportsStreamOutput()
		{
			return true;
		}
	}
}
