/*
 * Shared base for archive compress and extract operations: it holds the settings, the current
 * state and the output target. Setters check IsDeliveryMode and throw error 125 while an operation
 * is paused or done. RunOperation checks the output target, creating parent directories and
 * passing the path through CheckOutputFile, which asks the Listener about existing and read-only
 * files. ExtractEntry copies an input stream into a target file in BufferSize chunks, reports
 * progress to the Listener, then deletes the partial file on abort or sets its date. Errors are
 * raised as ProtocolException, or through ReportFailure, whose flag the Listener can clear to
 * suppress them.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix {
	
		internal abstract class ArchiveOperation : CodecBase2
		{
			/// <summary>
			/// IsDeliveryMode and FinishOperation compare OperationState with the literal values 0,
			/// 2 and 3, so these numbers must stay in step with those checks.
			/// </summary>
			protected internal const int StateIdle = 0;
			protected internal const int StateRunning = 1;
			protected internal const int StatePaused = 2;
			protected internal const int StateDone = 3;
			/// <summary>The directory delimiter.</summary>
			protected internal const char PathSeparator = '/';
			/// <summary>
			/// Called by FinishOperation when the state is not idle, and by Dispose4 on a full
			/// unload; both callers swallow what it throws.
			/// </summary>
			protected internal abstract void FlushOutput();
			/// <summary>Reads or writes a configuration property; the archivers handle their own names first and an unknown name throws.</summary>
			protected internal virtual string ApplyConfigProperty(OptionSet option) {
				// This is the end of the override chain, so reaching it means no subclass
				// recognised the option name.
				throw new ConnectionException(SessionBase.CodeNullSync, "Unknown config property name \"" + option.NameText() + "\".");
			}
			/// <summary>Whether the archive's input can be read out of order; the extractors say so.</summary>
			protected internal virtual bool SupportsSeeking() {
				return false;
			}
			protected internal bool IsDeliveryMode() {
				// True when OperationState is StatePaused or StateDone; setters use this to refuse changes
				// with error 125.
				bool result = OperationState == 2 || OperationState == 3;
				return result;
			}
			protected internal long BytesDone = 0;
			/// <summary>Current action.</summary>
			protected internal int OperationState = 0;
			/// <summary>Format encoding.</summary>
			protected internal string EncodingName = "";
			/// <summary>Indicates whether the operation was aborted.</summary>
			protected internal bool HasFailed = false;
			/// <summary>Specifies whether to delete the partially written file in the event of an abort.</summary>
			protected internal bool DeleteOnAbort = true;
			protected internal bool CloseStreamAfterCompress = true;
			protected internal bool CloseStreamAfterExtract = true;
			/// <summary>Specifies whether to write to file.</summary>
			protected internal bool WriteToFile = true;
			/// <summary>
			/// RunOperation accepts an empty ArchivePath only when this sink is set or streaming is
			/// enabled.
			/// </summary>
			protected internal StreamWrapper OutputSink = null;
			/// <summary>
			/// Set by SetInputBytes to wrap an in-memory archive.
			/// </summary>
			protected internal StreamWrapper InputSource = null;
			/// <summary>
			/// When true, ExtractEntry compares the bytes it read with the count the input reported
			/// as available before reading.
			/// </summary>
			protected internal bool UseStreamInput = false;
			/// <summary>
			/// Every Query and Notify method below does nothing while this is null, so the flag
			/// arrays they pass keep their preset values.
			/// </summary>
			internal IListSink Listener = null;
			/// <summary>Whether to overwrite if output file exists.</summary>
			protected internal bool ShouldOverwrite = true;
			/// <summary>
			/// Preset value of the flag ReportFailure hands to the Listener; when it stays true,
			/// failures are reported but not thrown.
			/// </summary>
			protected internal bool IsQuiet = false;
			/// <summary>Flag indicating whether to overwrite readonly files.</summary>
			protected internal bool OverwriteReadonlyFiles = false;
			/// <summary>Compression level.</summary>
			protected internal int CompressionLevel = 4;
			protected internal bool StreamingEnabled = false;
			/// <summary>
			/// Reset to 0 by RunOperation and advanced for each chunk by ExtractEntry; it is the
			/// byte count passed to progress reports.
			/// </summary>
			protected internal long ArchiveOffset = 0;
			/// <summary>Total bytes to transfer.</summary>
			protected internal long TotalSize = 0;
			/// <summary>Path to archive.</summary>
			protected internal string ArchivePath = "";
			/// <summary>Constructor</summary>
			public ArchiveOperation(object owner) : base(owner) {
				OnStateChanged(0);
			}
			protected internal int GetAttributesChecked(FileInfoWrapper f, bool withsubdirs) {
				// containsPath is true here, so the caller's withsubdirs decides the directory bit
				// and the file system is not asked.
				int result = BuildAttributeFlags(f, withsubdirs, true);
				return result;
			}
			protected internal int GetAttributes(FileInfoWrapper f) {
				// containsPath is false, so the directory bit comes from f.IsDirectory().
				int result = BuildAttributeFlags(f, false, false);
				return result;
			}
			/// <summary>
			/// Bit values match the numeric values of System.IO.FileAttributes. For example, a
			/// hidden read-only file gives 2 | 1 = 3, and an archived directory passed as a
			/// directory gives 16 | 32 = 48.
			/// </summary>
			protected internal int BuildAttributeFlags(FileInfoWrapper f, bool checkIsDir, bool containsPath) {
				int result = 0;
				if (!containsPath) {
					checkIsDir = f.IsDirectory();
				}
				
				if (checkIsDir != false) {
					result |= 16; //Directory.
				}
				
				// File.GetAttributes throws when the path does not exist, so f must name an
				// existing entry.
				FileAttributes fa = File.GetAttributes(f.GetFullPath());
				if ((fa & FileAttributes.Hidden) == FileAttributes.Hidden) {
					result |= 2; //Hidden.
				}
				
				if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					result |= 1; //ReadOnly.
				}
				
				if ((fa & FileAttributes.Archive) == FileAttributes.Archive) {
					result |= 32; //Archive.
				}
				
				if ((fa & FileAttributes.System) == FileAttributes.System) {
					result |= 4; //System.
				}
				
				int function_return = result;
				return function_return;
			}

			protected internal void SetFileAttributes(FileInfoWrapper f, int attrs) {
				// The plain cast works because the bits built by BuildAttributeFlags share
				// FileAttributes' numbering.
				File.SetAttributes(f.GetFullPath(), (FileAttributes)attrs);
			}
			
			/// <summary>
			/// Returns the WriteToFile setting and changes no state.
			/// </summary>
			public bool Restart() {
				bool result = WriteToFile;
				return result;
			}
			
			public void SetWriteToFile(bool writeToFile) {
				WriteToFile = writeToFile;
			}
			
			/// <summary>
			/// PrepareThrow has an empty body, so this always throws a ProtocolException carrying
			/// the given code.
			/// </summary>
			protected internal void ThrowError(int code, string description) {
				this.PrepareThrow();
				throw new ProtocolException(code, description);
			}
			
			protected internal void ThrowUnspecified() {
				this.PrepareThrow();
				throw new ProtocolException(0, "Unspecified error.");
			}
			
			/// <summary>
			/// An existing ProtocolException is rethrown as is, keeping its code (for example 127
			/// for a CRC error); any other exception is wrapped.
			/// </summary>
			protected internal void ThrowWrappedError(Exception e) {
				this.PrepareThrow();
				if (e is ProtocolException) {
					throw (ProtocolException)e;
				}
				
				throw new ProtocolException(e);
			}
			
			/// <summary>
			/// The flag starts as IsQuiet and the Listener may change it. The method throws only if
			/// the flag ends false; with no Listener and IsQuiet false, every call throws
			/// ProtocolException(code, message).
			/// </summary>
			protected internal void ReportFailure(string message, int code, int action, string archiveFile) {
				
				object fireError = new bool[1];
				((bool[])fireError)[0] = IsQuiet;
				QueryPrompt(message, code, action, archiveFile, fireError as bool[]);
				if (!((bool[])fireError)[0]) {
					throw new ProtocolException(code, message);
				}
			}
			private void PrepareThrow() {
			}
			
			protected internal void FinishOperation() {
				// FlushOutput runs only when not idle; IOException is swallowed so OperationState is always
				// reset to idle.
				if (OperationState != 0) {
					try {
						FlushOutput();
					}
					catch (IOException) {
					}
				}
				
				OperationState = 0;
			}
			
			public override void Dispose4(bool fullUnload) {
				// Flushes only on a full unload while the inherited isDirty is false, and swallows
				// any error so that base disposal still runs.
				if (fullUnload && !isDirty) {
					try {
						FlushOutput();
					}
					catch (Exception) {
					}
				}
				
				base.Dispose4(fullUnload);
			}

			/// <summary>Compression level.</summary>
			public int GetCompressionLevel2() {
				int result = this.CompressionLevel;
				return result;
			}
			
			/// <summary>Compression level.</summary>
			public void SetCompressionLevel(int propVal) {
				// Clamps to the range 0 to 6, so 9 becomes 6 and -1 becomes 0.
				this.CompressionLevel = propVal;
				if (this.CompressionLevel < 0) {
					this.CompressionLevel = 0;
				}
				if (this.CompressionLevel > 6) {
					this.CompressionLevel = 6;
				}
			}
			
			public bool GetQuiet() {
				bool result = IsQuiet;
				return result;
			}
			
			public void SetQuiet(bool quiet) {
				IsQuiet = quiet;
			}
			
			public void SetOverwriteAllowed(bool overwrite) {
				ShouldOverwrite = overwrite;
			}
			
			public void SetStreamingEnabled(bool streaming) {
				// Streaming cannot be switched while an operation is paused or done.
				if (IsDeliveryMode()) {
					ThrowError(125, "Component is busy.");
				}
				
				this.StreamingEnabled = streaming;
			}
			
			/// <summary>
			/// Same as SetStreamingEnabled, including the busy check.
			/// </summary>
			public void q(bool streaming) {
				SetStreamingEnabled(streaming);
			}
			
			public bool IsStreamingEnabled() {
				bool result = StreamingEnabled;
				return result;
			}
			
			/// <summary>Format encoding.</summary>
			protected internal void SetEncoding(string encodingName) {
				this.EncodingName = encodingName;
			}
			/// <summary>Path to archive file.</summary>
			public virtual void SetArchivePath(string propVal) {
				// check if the component is busy.
				if (IsDeliveryMode()) {
					ThrowError(125, "Component is busy.");
				}
				ArchivePath = propVal;
			}
			
			/// <summary>
			/// Path to archive file.
			/// </summary>
			public string GetArchivePath() {
				IConvertible result = ArchivePath;
				return result as string;
			}
			
			public virtual void MarkFailed() {
				HasFailed = true;
			}
			
			/// <summary>
			/// nameRef is a one-element in/out array; the Listener may put a new target name in it,
			/// and callers read it back afterwards.
			/// </summary>
			internal bool CheckOutputFile(string[] nameRef, int action) {
				bool success = false;
				IComparable fileToCheck = nameRef[0];
				FileInfoWrapper f = new FileInfoWrapper(nameRef[0]);
				if (!f.Exists()) {
					success = true;
				}
				else {
					object newNameRefed = new bool[1];
					((bool[])newNameRefed)[0] = ShouldOverwrite;
					this.QueryOverwrite(nameRef, newNameRefed as bool[]);
					// Succeeds when the callback renamed the target or left the overwrite flag
					// true; with no callback the name stays the same, so the result is just
					// ShouldOverwrite.
					success = (!string.Equals(fileToCheck as string, nameRef[0]) || ((bool[])newNameRefed)[0]);
				}
				
				// Rebuilt because nameRef[0] may now name a different file than the one checked
				// above.
				f = new FileInfoWrapper(nameRef[0]);
				if (f.Exists() && success) {
					object test1 = new FileInfo(nameRef[0]);
					// A read-only target is either unlocked and deleted when
					// OverwriteReadonlyFiles is set, or reported with code 112. When ReportFailure
					// does not throw, success stays false.
					if ((((FileInfo)test1).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
						if (this.OverwriteReadonlyFiles) {
							FileInfo file2 = (FileInfo)test1;
							file2.Attributes = file2.Attributes & ~FileAttributes.ReadOnly;
							f.Delete(); // Delete the file.
						}
						else {
							success = false;
							ReportFailure("File " + nameRef[0] + " exists and is readonly.", 112, action, nameRef[0]);
						}
					}
				}
				
				if (success) {
					try {
						// Checks that the target can be written by opening and closing an
						// ArchiveWriter2; an IOException is reported as code 112 and the method
						// returns false.
						ArchiveWriter2 testWriter = new ArchiveWriter2(nameRef[0]);
						((ArchiveWriter2)testWriter).CloseStream();
					}
					catch (IOException e) {
						ReportFailure("Unable to write file: " + ProtocolException.GetMessage(e as IOException), 112, action, nameRef[0]);
						return false;
					}
				}
				
				return success;
			}
			
			/// <summary>
			/// With no ArchivePath, returns true once a sink or streaming is available. Otherwise
			/// returns CheckOutputFile's verdict and stores the possibly renamed path back in
			/// ArchivePath.
			/// </summary>
			protected internal virtual bool RunOperation() {
				if (IsDeliveryMode()) {
					ThrowError(125, "Component is busy.");
				}
				
				this.ArchiveOffset = 0;
				HasFailed = false;
				
				// Use either output stream or file
				if (string.Equals(ArchivePath, "")) {
					// Make sure there is an output stream or streaming is enabled.
					if (OutputSink == null && !StreamingEnabled) {
						ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
					}
					return true;
				}
				else {
					// try to create relevant paths if necessary
					try	{
						object pathRef = new string[1];
						((string[])pathRef)[0] = ArchivePath;
						EnsureParentDirectory(ArchivePath);
						bool pathCreated = CheckOutputFile((string[])pathRef, 0); //ensure output path
						ArchivePath = ((string[])pathRef)[0];
						if (pathCreated) {
							// Runs again because a name chosen by the Listener can lie in a
							// directory that was not created yet.
							EnsureParentDirectory(ArchivePath);
						}
						return pathCreated;
					}
					catch (IOException e) {
						// ThrowWrappedError always throws; the return only satisfies the compiler.
						ThrowWrappedError(e);
						return false;
					}
				}
			}
			
			protected internal void EnsureParentDirectory(string archiveFile) {
				// Creates the parent directory of the given path when it is missing.
				IConvertible parentPath = this.GetDrivePart(archiveFile);
				if (((string)parentPath) == null || ((string)parentPath).Length == 0) {
					return; // no parent directory to create
				}
				else {
					object parentPathTest = new FileInfoWrapper((string)parentPath);
					if (!(parentPathTest as FileInfoWrapper).Exists()) {
						bool newDirectoryCreated = CreateDirectories((object)parentPath as string);
						if (!newDirectoryCreated) {
							ThrowError(113, "Failed to create necessary directories.");
						}
					}
				}
			}
			
			/// <summary>
			/// Any exception from the helper is turned into false, which EnsureParentDirectory
			/// reports as error 113.
			/// </summary>
			private bool CreateDirectories(string parentPath) {
				try	{
					IComparable fullPath = new FileInfoWrapper(parentPath).GetFullPath();
					BreakOutsideLoopException.EnsureDirectory<string>(RfcConnection2.BuildPath<string>(fullPath as string, 'Έ', 934), ProviderBase.ErrorDataTruncated, '˹');
				}
				catch (Exception) {
					return false;
				}
				
				return true;
			}
			/// <summary>
			/// Copies the data of an input stream to a file and passes it on as progress.
			/// </summary>
			internal bool ExtractEntry(string archiveFile, string fileName, InputStream inputStream, long fileDate, int action) {
				// Without an output file, the data is only used when streaming is enabled.
				if (archiveFile.Equals("")) {
					// With no target file and streaming off, the data would go nowhere, so the
					// entry is skipped.
					if (!StreamingEnabled) {
						return false;
					}
				}
				
				InputStream fos = null;
				// fos stays null when there is no target file or WriteToFile is false; the data
				// then reaches only the progress reports.
				if (!archiveFile.Equals("")) {
					if (WriteToFile) {
						// The archive itself may not be the target file.
						if (!string.Equals(ArchivePath, "")) {
							// Compares full paths, so "./a.zip" and "a.zip" count as the same
							// file.
							if (new FileInfoWrapper(archiveFile).GetFullPath() == new FileInfoWrapper(ArchivePath).GetFullPath()) {
								throw new IOException("Archive may not be overwritten when decompressing.");
							}
						}
						
						object nameRef;
						nameRef = new string[1];
						((string[])nameRef)[0] = archiveFile;
						// False means the overwrite check declined the target, so the entry is
						// skipped without error.
						if (!CheckOutputFile((string[])nameRef, action)) {
							return false;
						}
						archiveFile = ((string[])nameRef)[0];
						// appendOutput is true only inside ProcessEntry calls made with append.
						fos = new ArchiveWriter2(archiveFile, appendOutput);
					}
				}
				
				try	{
					int len;
					byte[] bytes = new byte[BufferSize];
					long totalBytes = 0;
					long numBytesConsumed = 0;
					if (this.UseStreamInput) {
						// Snapshot taken before reading, so the check after the loop can spot a
						// short read.
						numBytesConsumed = inputStream.AvailableCount();
					}
					
					
					// Reads until ReadInto returns 0 or less. Once HasFailed is set, the remaining
					// data is still read but ignored.
					while ((len = inputStream.ReadInto(bytes as byte[], 0, ((byte[])bytes).Length)) > 0) {
						if (!HasFailed) {
							// Update bytes written.
							if (inputStream is ILengthReader) {
								// Streams that track their own position supply it directly; for
								// others the offset grows by the chunk length.
								ArchiveOffset = ((ILengthReader)inputStream).GetPosition();
							}
							else {
								ArchiveOffset = ArchiveOffset + len;
							}
							
							// Pass the data on only when streaming is enabled.
							if (StreamingEnabled) {
								ReportProgress(bytes as byte[], len, fileName, ArchiveOffset);
							}
							else {
								ReportProgress((byte[])null, 0, fileName, ArchiveOffset);
							}
							
							totalBytes = totalBytes + len;
							if (fos is ArchiveWriter2) {
								((ArchiveWriter2)fos).WriteFrom((byte[])bytes as byte[], 0, len);
							}
							
							OnSocketTimeout(0);
						}
					}
					
					// With an unknown total, a single 100 percent report marks the entry finished.
					if (TotalSize == 0) {
						OnProgress((byte[])null, fileName, 0, 100);
					}
					
					// Example: 1000 bytes available but 900 read raises code 156. The prompt flag
					// starts false, so it throws unless the Listener sets the flag.
					if (this.UseStreamInput && totalBytes != numBytesConsumed && !HasFailed) {
						object tester = new bool[1];
						object t1 = (bool[])tester;
						object t2 = "Unexpected EOF in archive.";
						QueryPrompt(t2 as string, 156, action, archiveFile, t1 as bool[]);
						if (!(((bool[]) t1)[0])) {
							ThrowError(156, (string)t2);
						}
					}
				}
				catch (Exception e1) {
					// Closes the partial target before the error is rethrown; errors from closing
					// are ignored.
					try	{
						if (fos is ArchiveWriter2) {
							((ArchiveWriter2)fos).CloseStream();
						}
					}
					catch (Exception) {
					}
					
					// ThrowWrappedError always throws, so the code after this catch runs only on
					// success.
					ThrowWrappedError(e1 as Exception);
				} // exception is always thrown here.
				
				try	{
					// Streams with a position are left open here; only other inputs are closed.
					if (!(inputStream is ILengthReader)) {
						inputStream.CloseStream();
					}
				}
				catch (ProtocolException e3) {
					try	{
						if (fos is ArchiveWriter2) {
							((ArchiveWriter2)fos).CloseStream();
						}
					}
					catch (Exception) {
					}
					
					// A CRC failure (127) goes through ReportFailure unless the operation was
					// already aborted; any other ProtocolException is rethrown.
					if (e3.GetErrorCode() == 127) {
						if (!this.HasFailed) {
							ReportFailure("The CRC checksum is incorrect.", 127, action, archiveFile);
						}
					}
					else {
						throw e3;
					}
				}
				
				// This condition matches the one that created fos above, so the cast cannot see a
				// null writer.
				if (!archiveFile.Equals("") && WriteToFile) {
					// Close the file.
					((ArchiveWriter2)fos).CloseStream();
					// An aborted entry's partial file is removed when DeleteOnAbort is set.
					// Otherwise the entry date is applied, and a failure to set it is reported as
					// code 128.
					if (this.HasFailed && this.DeleteOnAbort) {
						try	{
							new FileInfoWrapper(archiveFile).Delete(); // Delete the file.
						}
						catch (Exception) {
						} // Don't care about exceptions in this case.
					}
					else {
						try	{
							bool dateSet = new FileInfoWrapper(archiveFile).SetLastModified(fileDate);
							if (!dateSet) {
								ReportFailure("Unable to set file date.", 128, action, archiveFile);
							}
						}
						catch (Exception) {
							ReportFailure("Unable to set file date.", 128, action, archiveFile);
						}
					}
				}
				
				return true;
			}
			
			/// <summary>
			/// Handles encoding, overwritereadonlyfiles, DeleteOnAbort, CloseStreamAfterCompress
			/// and WriteToFile. Setting a value returns ""; any other name falls through to the
			/// base class.
			/// </summary>
			protected internal override string ParseConfigProperty(ConfigReader reader) {
				if (reader.q("encoding")) {
					if (reader.q()) {
						return EncodingName;
					}
					else {
						SetEncoding(reader.T());
						return "";
					}
				}
				else if (reader.q("overwritereadonlyfiles")) {
					if (reader.q()) {
						return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)OverwriteReadonlyFiles, 379, 374);
					}
					else {
						OverwriteReadonlyFiles = reader.F();
						return "";
					}
				}
				else if (reader.q("DeleteOnAbort")) {
					if (reader.q()) {
						return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.DeleteOnAbort, 544, 557);
					}
					else {
						this.DeleteOnAbort = reader.F();
						return "";
					}
				}
				else if (reader.q("CloseStreamAfterCompress")) {
					if (reader.q()) {
						return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)CloseStreamAfterCompress, 89, 84);
					}
					else {
						CloseStreamAfterCompress = reader.F();
						return "";
					}
				}
				else if (reader.q("WriteToFile")) {
					if (reader.q()) {
						return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.WriteToFile, 528, 541);
					}
					else {
						this.WriteToFile = reader.F();
						return "";
					}
				}
				
				return base.ParseConfigProperty(reader);
			}

			public void ReportProgress(byte[] bytes, int numBytes, string fileName, long bytesStored) {
				long percentDone = 0;
				// Example: 2048 of 8192 bytes gives 100 * 2048 / 8192 = 25; a TotalSize of 0
				// leaves the percentage at 0.
				if (this.TotalSize != 0) {
					percentDone = 100 * bytesStored / this.TotalSize;
				}
				
				// A short final chunk is copied to its exact length so the listener never sees
				// stale bytes. A null buffer with a count of 0 skips this copy and is passed on as
				// is.
				if (numBytes != 0 && numBytes < bytes.Length) {
					object bytesCopy = new byte[numBytes];
					ArrayUtil.A(bytes, 0, (byte[])bytesCopy, 0, numBytes);
					OnProgress((byte[])bytesCopy, fileName, bytesStored, (int)percentDone);
				}
				else {
					OnProgress(bytes as byte[], fileName, bytesStored, (int)percentDone);
				}
			}

			protected internal virtual void OnProgress(byte[] bytes, string fileName, long bytesStored, int percentDone) {
				if (Listener != null) {
					Listener.ReportProgress(bytes, fileName, bytesStored, percentDone);
				}
			}
			
			/// <summary>
			/// With no Listener, nameRef and the overwrite flag are left unchanged for
			/// CheckOutputFile.
			/// </summary>
			public void QueryOverwrite(string[] nameRef, bool[] newNameRef) {
				if (Listener != null) {
					Listener.OnEntries(nameRef, newNameRef);
				}
			}
			
			/// <summary>
			/// With no Listener, fireException keeps its preset value, which decides whether the
			/// caller throws.
			/// </summary>
			public void QueryPrompt(string message, int code, int action, string archiveFile, bool[] fireException) {
				if (Listener != null) {
					Listener.OnFileStart(message, code, action, archiveFile, fireException);
				}
			}
			
			public void QueryFlag(int status, bool[] retryRef) {
				if (Listener != null) {
					Listener.OnBlockStart(status, retryRef);
				}
			}
			
			public void NotifyStatus(int progress) {
				if (Listener != null) {
					Listener.OnEnd(progress);
				}
			}
			
			protected internal string GetDirectoryPart(string path) {
				IComparable pathTest = ServiceClient.ReplaceCharacters<string>(path, '/', SeparatorChar, 563, 'ț');
				return (string)pathTest;
			}
			
			/// <summary>Returns the path without a drive specification.</summary>
			protected internal string GetFileNamePart(string path) {
				int idx = OpeningParenToken.FindLastIndex<string>(path, ':', 591, 'ȋ');
				if (idx != -1) {
					path = TextCodec.TailOfString(path, idx + 1);
				}
				
				IConvertible pathRef = ServiceClient.ReplaceCharacters<string>(path, SeparatorChar, '/', 391, 'Ư');
				return (string)pathRef;
			}
			
			/// <summary>Returns the path without the file portion.</summary>
			protected internal string GetDrivePart(string path) {
				// Example results: "/a" gives "/"; "a.zip" gives ""; "C:\a.zip" keeps the
				// separator and gives "C:\"; "dir/sub/a.zip" gives "dir/sub".
				int idx = FindLastSeparator(path);
				object prefix;
				if (idx == 0) {
					prefix = TextCodec.Substring(path, 0, 1);
				}
				else if (idx == -1) {
					prefix = "";
				}
				else if (idx > 1 && DotStuffedReader.CharAt<string>(path, idx - 1, 'Ϝ', 972) == ':') {
					prefix = TextCodec.Substring(path, 0, idx + 1);
				}
				else {
					prefix = TextCodec.Substring(path, 0, idx);
				}
				
				return (string)prefix;
			}
			
			/// <summary>Returns the name in path</summary>
			protected internal string GetPathTail(string path) {
				// Example: "dir/a.txt" gives "a.txt"; a path with no separator is returned whole.
				int idx = FindLastSeparator(path);
				IEnumerable newPath;
				if (idx == -1) {
					newPath = path;
				}
				else {
					newPath = TextCodec.TailOfString(path, idx + 1);
				}
				
				return (string)newPath;
			}
			
			/// <summary>Returns the position in the path of the last occurrence of a '/' or a '\'</summary>
			protected internal int FindLastSeparator(string path) {
				// Takes whichever separator comes last, so mixed paths such as "a\b/c" split at
				// the final one.
				int idx = OpeningParenToken.FindLastIndex<string>(path, '\\', 43, 'o');
				int idx1 = OpeningParenToken.FindLastIndex<string>(path, '/', 803, 'ͧ');
				int result;
				if (idx > idx1) {
					idx1 = idx;
				}
				
				result = idx1;
				return result;
			}
			/// <summary>The default buffer size to use.</summary>
			protected internal static int BufferSize = 4096;
			protected internal static char SeparatorChar = FileInfoWrapper.DirectorySeparatorChar;
			protected internal static bool IsSlashSeparator = '/' == SeparatorChar;
			protected internal string NormalizeEntryPath(string path) { return GetFileNamePart(path); }
			protected internal string StringToString(string path) { return GetDirectoryPart(path); }
			protected internal void ApplyAttributes(FileWrapper f, int attrs) { SetFileAttributes(new FileInfoWrapper(f.GetPath()), attrs); }
			protected internal int ComputeAttributeFlags(FileWrapper f, bool withsubdirs) { return GetAttributesChecked(new FileInfoWrapper(f.GetPath()), withsubdirs); }
			protected internal void WaitForMilliseconds(int milliseconds) { OnSocketTimeout(milliseconds); }

			/// <summary>The archive to read is the given bytes.</summary>
			protected internal void SetInputBytes(byte[] data) { InputSource = new ByteArrayStream(data); }

			/// <summary>
			/// ExtractEntry for the entry stream of a component; with append the data is added to
			/// the end of an existing target file instead of replacing it.
			/// </summary>
			protected internal bool ProcessEntry(string archiveFile, string fileName, StreamWrapper stream, long fileDate, int action, bool append) {
				// The flag holds only for this call; the finally block resets it so later
				// ExtractEntry calls replace their targets again.
				appendOutput = append;
				try {
					return ExtractEntry(archiveFile, fileName, new EntryInput(stream), fileDate, action);
				}
				finally {
					appendOutput = false;
				}
			}

			private bool appendOutput;

			/// <summary>An entry stream read as the InputStream ExtractEntry takes.</summary>
			private sealed class EntryInput : InputStream {
				/// <summary>
				/// Forwards each read to the matching StreamWrapper method without buffering.
				/// </summary>
				private readonly StreamWrapper stream;
				internal EntryInput(StreamWrapper stream) { this.stream = stream; }
				public override int ReadByte() { return stream.ReadByte(); }
				public override int Read(byte[] buffer, int offset, int length) { return stream.ReadBlock(buffer, offset, length); }
				public override int Available() { return stream.GetAvailable(); }
			}
		}
}
