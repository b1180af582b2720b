/*
 * Runs the shared file side of an archive component: it prepares output paths and directories,
 * copies one entry's bytes from a source stream into a file while reporting progress, and maps
 * file attributes to and from integer flags. Every question about overwrites, errors and progress
 * is passed to the optional progressListener, whose answers come back through single-element
 * arrays. Execute must run before entries are processed, and ExtractEntry depends on the paths
 * that PrepareOutputFile hands back. Failures are raised as SslChainException, and ConfirmOrThrow
 * lets the listener decide whether an error stops the run.
 */
using System;
using System.IO;

namespace SyleNia
{
	/// <summary>Compression Component</summary>
	abstract class ArchiveBase : RecordingSession
	{
		public ArchiveBase(object owner)
			: base(owner)
		{
			// New instances start at position zero before any settings are applied.
			SetPosition(0);
			return ;
		}

		protected internal int ReadAttributes(FileHandle file, bool isDirectory)
		{
			int flags = ComputeAttributeFlags(file, isDirectory, true);
			return flags;
		}

		protected internal int ReadAttributesNoCheck(FileHandle file)
		{
			int flags = ComputeAttributeFlags(file, false, false);
			return flags;
		}

		/// <summary>
		/// Builds a flag set from the file's attributes: read-only adds 1, hidden 2, system 4,
		/// directory 16 and archive 32. A hidden read-only file therefore gives 3. When
		/// directoryKnown is false, the isDirectory argument is ignored and the file is asked
		/// instead.
		/// </summary>
		protected internal int ComputeAttributeFlags(FileHandle file, bool isDirectory, bool directoryKnown)
		{
			int flags = 0;
			System.IO.FileAttributes attributes;

			if (!directoryKnown)
				isDirectory = file.IsDirectory();
			if (isDirectory)
				flags |= 16;
			attributes = FileStreamWrapper.GetAttributes<System.IO.FileSystemInfo>(new System.IO.FileInfo(file.RequirePath()), 'ȅ', 'ɡ');
			if ((attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
				flags |= 2;
			if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
				flags |= 1;
			if ((attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive)
				flags |= 32;
			if ((attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
				flags |= 4;
			return flags;
		}

		/// <summary>
		/// Casts the flags straight to FileAttributes, so values from ComputeAttributeFlags map
		/// one-to-one onto the same attribute bits.
		/// </summary>
		protected internal void ApplyAttributes(FileHandle file, int flags)
		{
			FileAttributeSetter.SetAttributes<System.IO.FileSystemInfo>(new System.IO.FileInfo(file.RequirePath()), (System.IO.FileAttributes)flags, 138, 205);
		}

		public bool RethrowPending()
		{
			bool result = writeToFile;
			return result;
		}

		public void SetWriteToFile(bool value)
		{
			writeToFile = value;
		}

		/// <summary>
		/// Already-wrapped exceptions are rethrown unchanged, so their error code is kept. Any
		/// other exception becomes the inner cause of a new SslChainException.
		/// </summary>
		protected internal void ThrowWrapped(System.Exception exception ) 
		{
			Cleanup();
			if (exception is SslChainException)
				throw (SslChainException)exception ;
			else
				throw new SslChainException(exception );
		}

		/// <summary>
		/// The ignore flag starts as skipPrompts, and the listener may flip it. With no listener
		/// attached, the error is thrown unless prompts are skipped.
		/// </summary>
		protected internal void ConfirmOrThrow(string message, int code, int index, string fileName) 
		{
			bool[] ignore = new bool[]{skipPrompts};
			ConfirmAction(message, code, index, fileName, ignore);
			bool proceed = (ignore[0]);
			if (!proceed)
				throw new SslChainException(code, message);
			return ;
		}

		protected internal void ThrowUnspecifiedError() 
		{
			Cleanup();
			throw new SslChainException(0, "Unspecified error.");
		}

		protected internal void ThrowError(int code, string message) 
		{
			Cleanup();
			throw new SslChainException(code, message);
		}

		protected internal const int StateReady = 0;

		protected internal const int StateRunning = 1;

		protected internal const int StateFinished = 2;

		protected internal const int StateFaulted = 3;

		protected internal bool IsBusy()
		{
			bool busy = state == StateFinished || state == StateFaulted;
			return busy;
		}

		protected internal abstract void ProcessData();

		protected internal long bytesProcessed = 0L;

		protected internal int state = StateReady;

		protected internal string encodingName = "";

		protected internal bool aborted = false;

		protected internal bool deleteOnAbort = true;

		protected internal bool closeStreamAfterCompress = true;

		protected internal bool writeToFile = true;

		protected internal ByteStream outputStream = null;

		protected internal ByteStream inputStream = null;

		protected internal bool hasKnownSize = false;

		internal IArchiveEntryWriter progressListener = null;

		protected internal bool keepOnFailure = true;

		protected internal bool skipPrompts = false;

		protected internal bool overwriteReadOnly = false;

		protected internal int compressionLevel = 4;

		protected internal bool streamingEnabled = false;

		protected internal long bytesDone = 0L;

		protected internal long totalSize = 0L;

		static protected internal int BufferSize;

		protected internal string archiveName = "";

		static protected internal char DirectorySeparator;

		protected internal const char PathSeparator = '/';

		static protected internal bool IsSeparatorSlash;

		/// <summary>
		/// paths[0] is in/out: the listener may replace it with another name, and the caller must
		/// read it back afterwards. The method returns whether the file at the final path may be
		/// written.
		/// </summary>
		internal bool PrepareOutputFile(string[] paths, int index) 
		{
			bool proceed = false;
			string originalPath = null;
			System.IO.FileInfo info = null;
			FileWriter2 writer = null;

			originalPath = paths[0];
			FileHandle file = new FileHandle(paths[0]);
			if (!file.Exists())
				proceed = true;
			else
			{
				// The overwrite answer defaults to keepOnFailure. If the listener renamed the
				// target, writing proceeds even when overwrite ends up false.
				bool[] overwrite = new bool[]{keepOnFailure};
				ResolveConflicts(paths, overwrite);
				proceed = !OidMatcher.TextEquals(originalPath, paths[0], 308, 341) || overwrite[0];
			}
			file = new FileHandle(paths[0]);
			if (file.Exists() && proceed)
			{
				info = new System.IO.FileInfo(paths[0]);
				if ((FileInfoNode.GetAttributes<System.IO.FileSystemInfo>(info, 521, 'ɭ') & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
				{
					if (overwriteReadOnly)
					{
						// Clears only the read-only bit and keeps the other attributes, so the
						// file can then be removed.
						TreeDeserializer.SetFileAttributes<System.IO.FileSystemInfo>(info, FileInfoNode.GetAttributes<System.IO.FileSystemInfo>(info, 202, '®') & (~System.IO.FileAttributes.ReadOnly), 266, 373);
						file.TryRemove();
					}
					else
					{
						proceed = false;
						// A read-only file that may not be overwritten is reported through
						// ConfirmOrThrow. If the listener ignores the error, the method returns
						// false and the entry is skipped instead of failing.
						ConfirmOrThrow(WideKeyCipher.ConcatThree("File ", paths[0], " exists and is readonly.", 885, '̺'), 
							112, index, paths[0]);
					}
				}
			}
			if (proceed)
			{
				try
				{
					// Opens a writer and closes it at once, so an unwritable path is reported
					// here, before any data is processed.
					writer = new FileWriter2(paths[0]);
					writer.Close();
				}
				catch (System.IO.IOException ex)
				{
					ConfirmOrThrow(DsaKeyBase.JoinStrings("Unable to write file: ", SslChainException.GetMessage(ex), 2, '6'), 112, index, paths[0]);
					// Returns false once the listener has chosen to ignore the write error.
					return false;
				}
			}
			return proceed;
		}

		private void Cleanup()
		{
			return ;
		}

		/// <summary>
		/// A component left in any state other than ready finishes its pending work first.
		/// IOExceptions from that work are discarded so the reset always ends in StateReady.
		/// </summary>
		protected internal void ResetState()
		{
			if (state != StateReady)
				try
				{
					ProcessData();
				}
				catch (System.IO.IOException)
				{
				}
			state = StateReady;
		}

		/// <summary>
		/// Pending work is flushed only on an explicit dispose of a component that is not stopped.
		/// Every exception is swallowed so the base dispose still runs.
		/// </summary>
		public override void OnDispose(bool disposing) 
		{
			if (disposing && !IsStopped)
			{
				try
				{
					ProcessData();
				}
				catch (System.Exception)
				{
				}
			}
			base.OnDispose(disposing);
		}

		public int GetCompressionLevel()
		{
			int level = compressionLevel;
			return level;
		}

		/// <summary>
		/// Clamps the level to the range 0 to 6, so 9 is stored as 6 and -1 as 0.
		/// </summary>
		public void SetCompressionLevel(int level)
		{
			compressionLevel = level;
			if (compressionLevel < 0)
				compressionLevel = 0;
			if (compressionLevel > 6)
				compressionLevel = 6;
			return ;
		}

		public bool PopMasterThread()
		{
			bool result = skipPrompts;
			return result;
		}

		public void SetSkipPrompts(bool value)
		{
			skipPrompts = value;
			return ;
		}

		/// <summary>
		/// Refused with code 125 while IsBusy reports true.
		/// </summary>
		public void SetStreaming(bool value)
		{
			if (IsBusy())
				ThrowError(125, "Component is busy.");
			streamingEnabled = value;
			return ;
		}

		public bool IsStreaming()
		{
			bool result = streamingEnabled;
			return result;
		}

		protected internal void SetEncoding(string value)
		{
			encodingName = value;
		}

		public string GetArchiveName()
		{
			string result = archiveName;
			return result;
		}

		public virtual void SetArchiveName(string value)
		{
			if (IsBusy())
				ThrowError(125, "Component is busy.");
			archiveName = value;
			return ;
		}

		public virtual void Abort()
		{
			aborted = true;
			return ;
		}

		/// <summary>
		/// Resets the per-run counters and checks the output target. With no archive name, the run
		/// still goes ahead as long as an output stream exists or streaming is on.
		/// </summary>
		protected internal virtual bool Execute()
		{
			string[] paths = null;
			bool prepared = false;

			if (IsBusy())
				ThrowError(125, "Component is busy.");
			bytesDone = 0L;
			aborted = false;
			if (OidMatcher.TextEquals(archiveName, "", 95, 62))
			{
				if ((outputStream == null) && (!streamingEnabled))
					ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				return true;
			}
			try
			{
				paths = new String[]{archiveName};
				// Directories are created before and after PrepareOutputFile, because the listener
				// may move the archive to a path whose parent does not exist yet.
				this.CreateOutputDirectories(archiveName);
				prepared = (PrepareOutputFile(paths, 0));
				// Keeps the possibly renamed path for the rest of the run.
				archiveName = (paths[0]);
				if (prepared)
					this.CreateOutputDirectories(archiveName);
				return prepared;
			}
			catch (System.IO.IOException ex)
			{
				ThrowWrapped(ex);
				return false;
			}
		}

		/// <summary>
		/// Paths without a directory part, such as "a.zip", need nothing created. A missing
		/// directory that cannot be made fails with code 113.
		/// </summary>
		protected internal void CreateOutputDirectories(string path)
		{
			string directory = GetDirectoryName(path);
			FileHandle file = null;
			bool created = false;

			if (directory == null || directory.Length == 0)
				return ;
			file = new FileHandle(directory);
			if (!file.Exists())
			{
				created = TryCreateDirectory(directory);
				if (!created)
					ThrowError(113, "Failed to create necessary directories.");
			}
		}

		/// <summary>
		/// Returns false rather than throwing, so CreateOutputDirectories can turn the failure into
		/// its own error code.
		/// </summary>
		private bool TryCreateDirectory(string path)
		{
			string fullPath = null;

			try
			{
				{
					fullPath = new FileHandle(path).RequirePath();
					ArchiveStringDeleter.CreateDirectory(IntStack.NormalizePath(fullPath, 537, 600), 772, 772);
				}
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies one entry from source to fileName. An empty fileName is allowed only while
		/// streaming; the data then goes only to progress callbacks. The method returns false when
		/// the entry is skipped.
		/// </summary>
		internal bool ExtractEntry(string fileName, string entryName, ByteStream source, long modified, int index) 
		{
			string[] paths = null;
			FileWriter2 writer = null;
			byte[] buffer = null;
			string message = null;
			bool[] ignore = null;
			int read = 0;

			if (OidMatcher.TextEquals(fileName, "", 506, 411) && (!streamingEnabled))
				return false;
			if ((!OidMatcher.TextEquals(fileName, "", 913, 1008)) && writeToFile)
			{
				// Stops extraction from writing over the archive being read, comparing the two
				// full paths.
				if (!OidMatcher.TextEquals(archiveName, "", 101, 4))
				{
					if (OidMatcher.TextEquals(new FileHandle(fileName).RequirePath(), new FileHandle(archiveName).RequirePath(), 347, 314))
						throw new System.IO.IOException("Archive may not be overwritten when decompressing.");
				}
				paths = new string[]{fileName};
				if (!PrepareOutputFile(paths, index))
					return false;
				fileName = (paths[0]);
				writer = new FileWriter2(fileName);
			}
			try
			{
				{
					// The buffer size comes from the static BufferSize, set to 4096 in the static
					// constructor.
					buffer = new byte[BufferSize];
					int total = 0;
					int expected = 0;
					if (hasKnownSize)
						expected = source.GetSize();
					read = source.Read(buffer, 0, buffer.Length);
					// After Abort the loop keeps reading until the source is empty but does no
					// work, so the source is drained without writing or reporting.
					while (read > 0)
					{
						if (!aborted)
						{
							// Sources that track their own position report it directly. For other
							// sources the counter adds each read, so three full reads give 12288.
							if (source is IPositionSource)
								bytesDone = ((IPositionSource)source).GetPosition();
							else			
								bytesDone = bytesDone + read;
							// Only streaming callers receive the bytes; everyone else gets
							// position updates alone.
							if (streamingEnabled)
								ReportProgress(buffer, read, entryName, bytesDone);
							else
								ReportProgress(null, 0, entryName, bytesDone);
							total = total + read;
							if (writer != null)
								writer.Write(buffer, 0, read);
							WaitFor(0);
						}
						read = source.Read(buffer, 0, buffer.Length);
					}
					// With no total size known, a single 100 percent report marks the entry as
					// done.
					if ((totalSize == 0L))
						this.OnProgress(null, entryName, 0L, 100);
					// With a known size, a short or long read is treated as an unexpected end of
					// archive, code 156. This check is skipped after an abort.
					if (hasKnownSize && total != expected)
						if (!aborted)
						{
							ignore = new bool[1];
							message = "Unexpected EOF in archive.";
							ConfirmAction(message, 156, index, fileName, ignore);
							if (!ignore[0])
								ThrowError(156, message);
						}
				}
			}
			catch (System.Exception ex)
			{
				try
				{
					if (writer != null)
						writer.Close();
				}
				catch (System.Exception)
				{
				}
				// Closes the writer first so the file handle is not left open, then always throws.
				ThrowWrapped(ex);
			}
			try
			{
				// Sources that report their own position are left open here.
				if (!(source is IPositionSource))
					source.Close();
			}
			catch (SslChainException ex)
			{
				try
				{
					if (writer != null)
						writer.Close();
				}
				catch (System.Exception)
				{
				}
				// Code 127, a checksum mismatch, goes to the listener unless the run was aborted.
				// Every other code is rethrown.
				if (ex.GetCode() == 127)
				{
					if (!aborted)
						ConfirmOrThrow("The CRC checksum is incorrect.", 127, index, fileName);
				}else{
				
				throw ex;}
			}
			if ((!OidMatcher.TextEquals(fileName, "", 558, 591)) && writeToFile)
			{
				writer.Close();
                // An aborted extraction removes the partial file when deleteOnAbort is set.
                // Otherwise the entry's modification time is applied.
                if (aborted && deleteOnAbort)
                {
                    try
                    {
                        new FileHandle(fileName).TryRemove();
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        // A false result and an exception both lead to the same code 128 prompt.
                        if (!new FileHandle(fileName).TrySetLastWriteTime(modified))
                            ConfirmOrThrow("Unable to set file date.", 128, index, fileName);
                    }
                    catch (System.Exception)
                    {
                        ConfirmOrThrow("Unable to set file date.", 128, index, fileName);
                    }
                }
            }
			return true;
		}

		/// <summary>
		/// Handles the settings this class owns by name. A get returns the value as text and a set
		/// returns an empty string. Names not matched here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ExtractOptions option)
		{
			if (option.Matches("encoding"))
			{
				if (option.IsGet())
					return encodingName;
				else
				{
					SetEncoding(option.GetValue());
					return "";
				}
			}
			else
				if (option.Matches("overwritereadonlyfiles"))
			{
				if (option.IsGet())
					return TableSetup.JoinPair<object, object>("", (object)overwriteReadOnly, 244, 238);
				else
				{
					overwriteReadOnly = (option.GetBool());
					return "";
				}
			}
			else
				if (option.Matches("DeleteOnAbort"))
			{
				if (option.IsGet())
					return TableSetup.JoinPair<object, object>("", (object)deleteOnAbort, 874, 880);
				else
				{
					deleteOnAbort = (option.GetBool());
					return "";
				}
			}
			else
				if (option.Matches("CloseStreamAfterCompress"))
			{
				if (option.IsGet())
					return TableSetup.JoinPair<object, object>("", (object)closeStreamAfterCompress, 141, 151);
				else
				{
					closeStreamAfterCompress = (option.GetBool());
					return "";
				}
			}
			else
				if (option.Matches("WriteToFile"))
				{
				if (option.IsGet())
					return TableSetup.JoinPair<object, object>("", (object)writeToFile, 276, 270);
				else
				{
					writeToFile = (option.GetBool());
					return "";
				}
			}
			else
				return base.ApplyConfigProperty(option);
		}

		/// <summary>
		/// Percent is position times 100 divided by totalSize: 500 of 2000 gives 25. It stays 0
		/// while totalSize is 0.
		/// </summary>
		public void ReportProgress(byte[] data, int count, string name, long position)
		{
			byte[] chunk = null;
			long percent = 0L;

			if (totalSize != 0)
				percent = 100 * position / totalSize;
			// A partial buffer is copied into an array of exactly count bytes. A full buffer is
			// passed as it is, and the next read reuses and overwrites it.
			if (count != 0 && count < data.Length)
			{
				chunk = new byte[count];
				ArrayUtil.Copy(data, 0, chunk, 0, count);
				this.OnProgress(chunk, name, position, (int)percent);
			}
			else
				this.OnProgress(data, name, position, (int)percent);
		}

		protected internal virtual void OnProgress(byte[] data, string name, long position, int percent)
		{
			if (progressListener != null)
				progressListener.OnProgress(data, name, position, percent);
			return ;
		}

		/// <summary>
		/// Both arrays are in/out: the listener may rename paths[0] and set overwrite[0]. Without a
		/// listener both stay as they came in.
		/// </summary>
		public void ResolveConflicts(string[] paths, bool[] overwrite)
		{
			if (progressListener != null)
				progressListener.OnOverwrite(paths, overwrite);
			return ;
		}

		/// <summary>
		/// ignore[0] goes back to the caller as the listener's decision whether to carry on after
		/// the error.
		/// </summary>
		public void ConfirmAction(string message, int code, int index, string fileName, bool[] ignore)
		{
			if (progressListener != null)
				progressListener.OnError(message, code, index, fileName, ignore);
		}

		public void QueryItem(int index, bool[] result)
		{
			if (progressListener != null)
				progressListener.OnQuery(index, result);
			return ;
		}

		public void SetProgressLevel(int level)
		{
			if (progressListener != null)
				progressListener.OnLevelChanged(level);
			return ;
		}

		protected internal string NormalizePath(string path) 
		{
			string result = path.Replace(PathSeparator, DirectorySeparator);
			return result;
		}

		/// <summary>
		/// Drops the text up to and including the colon found by ComputeIndexOf, then turns
		/// platform separators into '/'. "C:\dir\f.txt" becomes "/dir/f.txt" when the platform
		/// separator is '\'.
		/// </summary>
		protected internal string GetRelativePath(string path) 
		{
			string result = null;
			int colon = 0;

			colon = ObjectStack2.ComputeIndexOf(path, ':', 537, 593);
			if (colon != -1)
				path = TextCodec.SubstringFrom(path, colon + 1);
			result = path.Replace(DirectorySeparator, PathSeparator);
			return result;
		}

		/// <summary>
		/// A separator at index 0 keeps just the root, so "/a" gives "/". No separator gives "". A
		/// separator right after a colon keeps the separator, so "C:\x" gives "C:\". Otherwise the
		/// text before the separator is returned, so "dir/f" gives "dir".
		/// </summary>
		protected internal string GetDirectoryName(string path) 
		{
			int separator = 0;

			separator = this.FindSeparatorIndex(path);
			if (separator == 0)
				return TextCodec.Slice(path, 0, 1);
			else
				if (separator == -1)
				return "";
			else
				if (separator > 1 && path[separator - 1] == ':')
				return TextCodec.Slice(path, 0, separator + 1);
			else
				return TextCodec.Slice(path, 0, separator);
		}

		protected internal string GetFileName(string path) 
		{
			int separator = this.FindSeparatorIndex(path);
			if (separator == -1)
				return path;
			else
				return TextCodec.SubstringFrom(path, separator + 1);
		}

		/// <summary>
		/// Either slash counts as a separator, and the rightmost one wins, so mixed paths such as
		/// "a\b/c" split at index 3.
		/// </summary>
		protected internal int FindSeparatorIndex(string path)
		{
			int backslash = path.LastIndexOf('\\');
			int slash = path.LastIndexOf('/');
			if (backslash > slash)
				return backslash;
			else
				return slash;
		}

		/// <summary>
		/// Sets the shared buffer size and caches the platform separator. IsSeparatorSlash is true
		/// only when that separator is '/'.
		/// </summary>
		static ArchiveBase()
		{
			AsnResolverElement.RegisterResolver();
			ArchiveBase.BufferSize = 4096;
			ArchiveBase.DirectorySeparator = FileHandle.Separator;
			ArchiveBase.IsSeparatorSlash = '/' == ArchiveBase.DirectorySeparator;
		}
	}
}
