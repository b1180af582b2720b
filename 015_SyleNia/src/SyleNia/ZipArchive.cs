/*
 * Creates, lists, appends to, deletes from and extracts zip archives, keeping archive-wide
 * settings and the item list inherited from ArchiveOperation. Reading goes through PrepareEntries,
 * which opens a ZipArchive2 over a read stream, the archive file or an in-memory byte array, and
 * then LoadEntries copies each of its records into Entries at the same index. Writing goes through
 * Begin, which picks an IEncryptionSink, hands each selected item to WriteEntry and then
 * CreateEntry to write its header and data, and finishes with the central directory.
 * AppendEntries, RemoveEntry and RemoveEntries reuse the shared Writer field and the State values.
 * ApplyOptions exposes most settings as named options.
 */
using System;
using System.IO;

namespace SyleNia
{
	/// <summary>
	/// ZipArchive holds the list of archive items and is used to create,
	/// list, append to, delete from and extract zip files.
	/// </summary>
	internal class ZipArchive : ArchiveOperation, IBlockWriter
	{
		/// <summary>
		/// Encryption algorithm codes; CreateEntry only tests the chosen code against 0.
		/// </summary>
		public const int EncryptionNone = 0;

		public const int EncryptionPkware = 1;

		public const int EncryptionWinZipAes = 2;

		public const int EncryptionAes256 = 3;

		/// <summary>
		/// Values kept in the inherited State: reading while Writer is open on the current archive,
		/// writing while an operation changes it.
		/// </summary>
		private const int StateIdle = 0;

		private const int StateReading = 1;

		private const int StateWriting = 2;

		/// <summary>
		/// Created by PrepareEntries and AppendEntries and released through CloseWriter;
		/// ProcessEntry, OnStart and OnComplete act on whichever instance is current.
		/// </summary>
		protected internal ZipArchive2 Writer;

		/// <summary>
		/// LoadEntries overwrites this with the comment read from the archive, and Begin passes it
		/// to the writer through SetEncodingName.
		/// </summary>
		protected internal string Comment;

		/// <summary>
		/// Copied onto every entry that CreateEntry builds.
		/// </summary>
		internal bool MarkedAsText;

		/// <summary>
		/// When false, Begin raises error 106 if a password is set while writing to a stream or
		/// with the streaming writer.
		/// </summary>
		internal bool StreamingEncryption;

		/// <summary>
		/// Pushed to every item by SetAesGenerateUniqueKeys; CreateEntry uses it instead of the
		/// per-item flag when an archive-wide password is set.
		/// </summary>
		internal bool AesGenerateUniqueKeys;

		/// <summary>
		/// Passed to every ZipArchive2 that PrepareEntries constructs.
		/// </summary>
		private bool ignoreVersion;

		/// <summary>
		/// Read and written by GetInheritPermissions, SetRecursive and the InheritPermissions
		/// option.
		/// </summary>
		private bool inheritPermissions;

		/// <summary>
		/// CreateEntry uses this as the encryption algorithm whenever an archive-wide password is
		/// set.
		/// </summary>
		private int entryVersion;

		/// <summary>
		/// Passed to the PPMd compressor in CreateCompressor; the constructor sets it to 64.
		/// </summary>
		private int subAllocSize;

		/// <summary>
		/// Holds several settings in one record: Timestamp is the starting offset, Kind the
		/// compression method, Size the maximum model order, Version the block size and Bytes the
		/// in-memory archive.
		/// </summary>
		private ControlBinder.RecordEntry config;

		/// <summary>
		/// Block callback for writers that were given this object as their IBlockWriter: data and
		/// count go to FireProgress together with the running BytesProcessed total.
		/// </summary>
		public void WriteOrIgnore(byte[] data, int offset, int count)
		{
			FireProgress(data, count, base.ArchiveFile, BytesProcessed);
		}

		/// <summary>
		/// Sets the starting offset of the archive.
		/// </summary>
		public void SetStartingOffset(long offset)
		{
			// Begin passes this to the writer through SetArchiveBytes, and Reset sets it back to
			// 0.
			config.Timestamp = offset;
		}

		public long GetStartingOffset()
		{
			return config.Timestamp;
		}

		public bool GetInheritPermissions()
		{
			return inheritPermissions;
		}

		public void SetRecursive(bool value)
		{
			// Writes the same flag that the InheritPermissions option and GetInheritPermissions
			// use.
			inheritPermissions = value;
		}

		internal bool IsAborted()
		{
			return Aborted;
		}

		/// <summary>
		/// ArchiveComment serves as the archive-wide password in this class; an empty string means
		/// none is set.
		/// </summary>
		public string GetPassword()
		{
			return ArchiveComment;
		}

		public virtual void SetPassword(string password)
		{
			// Null becomes "" because the rest of the class treats "" as the absence of a
			// password; the loop then copies the value onto every item already listed, which is
			// where OnEntryStart reads it.
			ArchiveComment = password == null ? "" : password;
			for (int i = 0; i < Entries.GetCount(); i++)
			{
				((TarEntry)Entries.GetValue(i)).SetOwner(ArchiveComment);
			}
		}

		public int GetCompressionMethod()
		{
			return config.Kind;
		}

		/// <summary>
		/// Kind picks both the compressor in CreateCompressor and the zip method id in CreateEntry:
		/// 0 gives 8 (Deflate), 1 gives 98 (PPMd) and 2 gives 12 (BZIP2).
		/// </summary>
		public void SetCompressionMethod(int method)
		{
			config.Kind = method;
		}

		public int GetSubAllocSize()
		{
			return subAllocSize;
		}

		public void SetSubAllocSize(int size)
		{
			subAllocSize = size;
		}

		public int GetMaximumModelOrder()
		{
			return config.Size;
		}

		/// <summary>
		/// Stores the maximum model order that CreateCompressor passes to the PPMd compressor; the
		/// constructor sets it to 16.
		/// </summary>
		public void NeedsExtract(int order)
		{
			config.Size = order;
		}

		public int GetEntryVersion()
		{
			return entryVersion;
		}

		public void SetEntryVersion(int version)
		{
			entryVersion = version;
		}

		/// <summary>
		/// Gets the comment of the archive.
		/// </summary>
		public string GetComment()
		{
			return Comment;
		}

		/// <summary>
		/// Sets the comment that is written to the archive.
		/// </summary>
		public void SetComment(string comment)
		{
			// Null is stored as "" so that Begin always hands the writer a string.
			if (comment == null)
			{
				comment = "";
			}
			Comment = comment;
		}

		/// <summary>
		/// Gets the collection of items in the archive.
		/// </summary>
		public ObjectList GetEntryList()
		{
			// Returns null if Entries is not an ObjectList.
			return Entries as ObjectList;
		}

		protected internal override void AddNewEntry()
		{
			// LoadEntries depends on the new item being appended at the end, so that after Clear
			// the item at index i matches archive entry i.
			Entries.Add(new EntryItem());
		}

		private byte[] EncodePassword(string password)
		{
			// An empty password yields an empty key; with no Charset set the default encoding is
			// used, otherwise the named one.
			if (password == "")
			{
				return new byte[0];
			}

			if (Charset == "")
			{
				return ByteArrayHelper.GetBytes(password);
			}

			return ByteArrayHelper.GetBytes(password, Charset);
		}

		public void SetMarkedAsText(bool value)
		{
			MarkedAsText = value;
		}

		public bool GetMarkedAsText()
		{
			return MarkedAsText;
		}

		public void SetStreamingEncryption(bool value)
		{
			StreamingEncryption = value;
		}

		public bool GetStreamingEncryption()
		{
			return StreamingEncryption;
		}

		public void SetAesGenerateUniqueKeys(bool value)
		{
			AesGenerateUniqueKeys = value;
			// Each item keeps its own copy through SetDone, which WriteEntry later reads back with
			// IsDone as the per-item flag.
			for (int i = 0; i < Entries.GetCount(); i++)
			{
				((TarEntry)Entries.GetValue(i)).SetDone(value);
			}
		}

		public bool GetAesGenerateUniqueKeys()
		{
			return AesGenerateUniqueKeys;
		}

		public override void OpenArchive(string path)
		{
			base.OpenArchive(path);
			// Clearing the bytes makes the next PrepareEntries read the file instead of an array
			// loaded earlier.
			config.Bytes = null;
		}

		/// <summary>
		/// Loads the archive from a byte array held in memory.
		/// </summary>
		public void LoadFromBytes(byte[] data)
		{
			if (((ArchiveBase)this).IsIdle())
			{
				// Error 125 is raised by this IsIdle check before any state is changed.
				ThrowError(125, "Component is busy.");
			}
			try
			{
				RefreshEntries();
				ClearState();
				// The bytes are stored after ClearState, and ArchiveFile is emptied, so that
				// PrepareEntries takes the byte-array branch unless a ReadStream is set.
				config.Bytes = data;
				base.ArchiveFile = "";
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
		}

		public void ReadFromBuffer(byte[] buffer, int offset, int count)
		{
			// Copies only the requested range out of the buffer before loading it.
			LoadFromBytes(ByteArrayHelper.Slice(buffer, offset, count));
		}

		/// <summary>
		/// For each recognised name, a query returns the current value as a string and any other
		/// call stores the supplied value and returns ""; unknown names go to the base class. For
		/// example, querying BlockSize on a new instance returns "9".
		/// </summary>
		protected internal override string ApplyOptions(ExtractOptions option)
		{
			if (option.Matches("StartingOffset"))
			{
				if (option.IsQuery())
				{
					return "" + GetStartingOffset();
				}
				SetStartingOffset(option.GetLong());
			}
			else if (option.Matches("markastext"))
			{
				if (option.IsQuery())
				{
					return "" + GetMarkedAsText();
				}
				SetMarkedAsText(option.GetBool());
			}
			else if (option.Matches("writetoprogressevent"))
			{
				if (option.IsQuery())
				{
					return "" + this.GetWriteToProgressEvent();
				}
				base.SetWriteToProgressEvent(option.GetBool());
			}
			else if (option.Matches("enablestreamingencryption"))
			{
				if (option.IsQuery())
				{
					return "" + GetStreamingEncryption();
				}
				SetStreamingEncryption(option.GetBool());
			}
			else if (option.Matches("aesgenerateuniquekeys"))
			{
				if (option.IsQuery())
				{
					return "" + GetAesGenerateUniqueKeys();
				}
				SetAesGenerateUniqueKeys(option.GetBool());
			}
			else if (option.Matches("ignoreversion"))
			{
				if (option.IsQuery())
				{
					return "" + ignoreVersion;
				}
				ignoreVersion = option.GetBool();
			}
			else if (option.Matches("Files.CompressionLevel"))
			{
				// The per-item level is stored with SetIndex, and WriteEntry passes it to
				// CreateEntry as compressionLevel, where a negative value means the component
				// default.
				if (option.IsQuery() && option.GetIndex() < Entries.GetCount())
				{
					return "" + ((EntryItem)Entries.GetValue(option.GetIndex())).GetIndex();
				}
				((EntryItem)Entries.GetValue(option.GetIndex())).SetIndex(option.GetInt());
			}
			else if (option.Matches("Files.Salt"))
			{
				if (option.IsQuery() && option.GetIndex() < Entries.GetCount())
				{
					// A query returns the first 8 bytes of the item's salt as hex; a set parses
					// hex and fits the result to 8 bytes before it is passed to CreateEntry as
					// salt.
					byte[] salt = ((EntryItem)Entries.GetValue(option.GetIndex())).GetHeaderBytes();
					return ByteArrayHelper.ToHex(ByteArrayHelper.CopyPrefix(8, salt));
				}
				byte[] value = ByteArrayHelper.FitLength(8, ByteArrayHelper.FromHex(option.GetValue()));
				((EntryItem)Entries.GetValue(option.GetIndex())).SetHeaderBytes(value);
			}
			else if (option.Matches("UseFileModifiedByte"))
			{
				if (option.IsQuery())
				{
					// Stored in Cancelled; when an entry is encrypted with algorithm 0, a true
					// value makes CreateEntry set the time-check flag instead of reading the whole
					// source for a CRC.
					return "" + Cancelled;
				}
				Cancelled = option.GetBool();
			}
			else if (option.Matches("InheritPermissions"))
			{
				if (option.IsQuery())
				{
					return "" + inheritPermissions;
				}
				inheritPermissions = option.GetBool();
			}
			else if (option.Matches("CompressionMethod"))
			{
				if (option.IsQuery())
				{
					return "" + this.GetCompressionMethod();
				}
				SetCompressionMethod(option.GetInt());
			}
			else if (option.Matches("SubAllocSize"))
			{
				if (option.IsQuery())
				{
					return "" + GetSubAllocSize();
				}
				SetSubAllocSize(option.GetInt());
			}
			else if (option.Matches("MaximumModelOrder"))
			{
				if (option.IsQuery())
				{
					return "" + GetMaximumModelOrder();
				}
				NeedsExtract(option.GetInt());
			}
			else if (option.Matches("BlockSize"))
			{
				if (option.IsQuery())
				{
					// The block size lives in config.Version and is passed to EncodingStream when
					// the compression method is 2.
					return "" + config.Version;
				}
				config.Version = option.GetInt();
			}
			else
			{
				return base.ApplyOptions(option);
			}

			return "";
		}

		public ZipArchive(object eventSink, object settings) : base(settings)
		{
			// Defaults are Deflate (Kind 0), no password and no comment, starting offset 0, PPMd
			// order 16 with sub-allocation 64, and block size 9.
			config = new ControlBinder.RecordEntry();
			config.Bytes = null;
			Comment = "";
			MarkedAsText = false;
			StreamingEncryption = false;
			AesGenerateUniqueKeys = false;
			ignoreVersion = false;
			Cancelled = false;
			inheritPermissions = false;
			ArchiveComment = "";
			entryVersion = 0;
			config.Timestamp = 0;
			config.Kind = 0;
			subAllocSize = 64;
			config.Size = 16;
			config.Version = 9;

			// The sink is kept only when it implements IFileBatchWriter, which is the interface
			// SetEntryNames needs for password requests.
			if (eventSink is IFileBatchWriter)
			{
				EventSink = (IFileBatchWriter)eventSink;
			}
		}

		/// <summary>
		/// Reads the whole source once to get its CRC-32 before the header is written. A file path
		/// is opened, read until Read returns -1, and closed. A stream is read to the end while the
		/// byte count is summed and then sought back by that count, so a 10,000-byte stream ends
		/// with Seek(-10000) and CreateEntry can read the same data again.
		/// </summary>
		private long ComputeCrc(string path, ByteStream stream)
		{
			byte[] buffer = new byte[ArchiveBase.DefaultBufferSize];
			int read;
			IBlockReader crc = new Crc32();

			if (stream == null)
			{
				FileStreamWrapper input = new FileStreamWrapper(path);

				while ((read = input.Read(buffer, 0, ArchiveBase.DefaultBufferSize)) != -1)
				{
					crc.Update(buffer, 0, read);
				}

				input.Close();
				return crc.GetValue();
			}

			long total = 0;

			while ((read = stream.Read(buffer, 0, ArchiveBase.DefaultBufferSize)) != -1)
			{
				total += read;
				crc.Update(buffer, 0, read);
			}

			stream.Seek(-total);

			// A stream that reports it cannot seek raises error 106.
			if (!stream.CanSeek())
			{
				throw new SslChainException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}

			return crc.GetValue();
		}

		/// <summary>
		/// Writes an item to the archive and returns the header information that goes into the central directory.
		/// </summary>
		public IZipEntry CreateEntry(string archivePath, string filePath, int attributes, string comment, ByteStream stream, long modifiedTime, IEncryptionSink sink, int encryptionAlgorithm, string password, bool aesUniqueKeys, int compressionLevel, byte[] salt)
		{
			// Only these two sink types receive a FireProgress call for each buffer in the copy
			// loop below.
			bool reportsProgress = sink is ZipWriterFacade || sink is ArchiveFileStream;
			IZipEntry entry = new IZipEntry(archivePath);

			// A stream source takes its time from the caller; a file source takes the file's last
			// write time.
			if (stream != null)
			{
				entry.SetModifiedTime(modifiedTime);
			}
			else
			{
				entry.SetModifiedTime(new FileHandle(filePath).GetLastWriteTicks());
			}

			entry.SetAttributes(attributes);
			entry.SetComment(comment);
			entry.SetMarkedAsText(GetMarkedAsText());

			// A directory gets a stored header with version 10 and zero sizes, and no data is
			// written; the method returns without calling CloseEntry.
			if (this.DirectoryExists(filePath))
			{
				entry.SetCompressionMethod(0);
				entry.SetVersionNeeded(10);
				entry.SetCompressedSize(0L);
				entry.SetUncompressedSize(0L);
				sink.WriteEntry(entry);
				return entry;
			}

			// A negative level falls back to the component-wide CompressionLevel, and level 0
			// stores the data without compression.
			if (compressionLevel < 0)
			{
				compressionLevel = this.CompressionLevel;
			}

			entry.SetCompressionLevel(compressionLevel);

			if (compressionLevel == 0)
			{
				entry.SetCompressionMethod(0);
				entry.SetVersionNeeded(10);
			}
			else
			{
				// Only Deflate forwards the level to the sink; a Kind outside 0 to 2 leaves the
				// method unset on the entry.
				switch (config.Kind)
				{
					case 0:
						entry.SetCompressionMethod(8);
						sink.SetEntryMode(compressionLevel);
						break;

					case 1:
						entry.SetCompressionMethod(98);
						break;

					case 2:
						entry.SetCompressionMethod(12);
						break;
				}
			}

			// Encryption is used when either the archive-wide password or the per-item password is
			// non-empty, and the archive-wide settings take precedence. For example, with
			// ArchiveComment "" and an item password "x" with algorithm 2, the entry gets "x" and
			// algorithm 2; with ArchiveComment "k" it gets "k", AesGenerateUniqueKeys and
			// entryVersion.
			if (!(ArchiveComment == "" && password == ""))
			{
				entry.SetCharset(Charset);
				entry.SetPassword(ArchiveComment == "" ? password : ArchiveComment);
				entry.SetEncrypted(true);
				entry.SetAesGenerateUniqueKeys(ArchiveComment == "" ? aesUniqueKeys : AesGenerateUniqueKeys);
				entry.SetSalt(salt);
				encryptionAlgorithm = ArchiveComment == "" ? encryptionAlgorithm : entryVersion;

				// With algorithm 0 the CRC is needed before the data is written, so the source is
				// read once in advance unless Cancelled is set.
				if (encryptionAlgorithm == 0)
				{
					if (!Cancelled)
					{
						entry.SetCrc(ComputeCrc(filePath, stream));
					}
					else
					{
						entry.SetUseTimeCheck(true);
					}
				}
				else
				{
					entry.SetEncryptionAlgorithm(encryptionAlgorithm);
				}
			}

			// The entry is flagged Zip64 when the source is larger than
			// ZipConstants.Zip64SizeThreshold.
			if (stream != null && stream.Length() > ZipConstants.Zip64SizeThreshold)
			{
				entry.SetZip64(true);
			}
			else if (new FileHandle(filePath).Length > ZipConstants.Zip64SizeThreshold)
			{
				entry.SetZip64(true);
			}

			// The header is written before the data, and a file source is opened only after the
			// header is out.
			sink.WriteEntry(entry);

			if (stream == null)
			{
				stream = new FileStreamWrapper(filePath);
			}

			byte[] buffer = new byte[ArchiveBase.DefaultBufferSize];
			int read;

			try
			{
				// Aborted is checked before each buffer is copied, and BytesProcessed keeps
				// growing across all entries of one operation; the finally block closes the source
				// even when a write throws.
				while ((read = stream.Read(buffer, 0, ArchiveBase.DefaultBufferSize)) != -1 && !Aborted)
				{
					BytesProcessed += read;

					if (reportsProgress)
					{
						FireProgress(null, 0, base.ArchiveFile, BytesProcessed);
					}

					sink.WriteBytes(buffer, 0, read);
					ReportProgress(0);
				}
			}
			finally
			{
				stream.Close();
			}

			// An abort returns null without CloseEntry, so callers must check Aborted before they
			// use the result.
			if (Aborted)
			{
				return null;
			}

			sink.CloseEntry();
			return entry;
		}

		/// <summary>
		/// The one-element array lets the RaiseBeginFile handler override the skip decision that
		/// ValidateSource proposes. Items backed by a directory on disk get their attributes
		/// refreshed before writing. The per-item fields map onto CreateEntry as follows: GetState
		/// is the algorithm, GetOwner the password, IsDone the unique-keys flag, GetIndex the
		/// level, GetHeaderBytes the salt and GetEntryName the comment.
		/// </summary>
		protected internal virtual void WriteEntry(int index, IEncryptionSink sink)
		{
			bool[] skip = new bool[1];
			skip[0] = ValidateSource(((TarEntry)Entries.GetItem(index)).GetProbePath(), index);
			RaiseBeginFile(index, skip);

			if (skip[0])
			{
				return;
			}

			if (((TarEntry)Entries.GetItem(index)).GetSource() == null && this.DirectoryExists(((TarEntry)Entries.GetItem(index)).GetProbePath()))
			{
				int fileAttributes = GetFileAttributes(new FileHandle(((TarEntry)Entries.GetItem(index)).GetProbePath()), true);
				((TarEntry)Entries.GetItem(index)).SetFlags(fileAttributes);
			}

			int attributes = ((TarEntry)Entries.GetItem(index)).GetFlags();

			IZipEntry entry = CreateEntry(((TarEntry)Entries.GetItem(index)).GetFullPath(), ((TarEntry)Entries.GetItem(index)).GetProbePath(), attributes,
				((TarEntry)Entries.GetItem(index)).GetEntryName(), ((TarEntry)Entries.GetItem(index)).GetSource(), AttributeConverter.ToFileTime(((TarEntry)Entries.GetItem(index)).GetFileSize()),
				sink, ((TarEntry)Entries.GetItem(index)).GetState(), ((TarEntry)Entries.GetItem(index)).GetOwner(), ((TarEntry)Entries.GetValue(index)).IsDone(),
				((TarEntry)Entries.GetValue(index)).GetIndex(), ((TarEntry)Entries.GetValue(index)).GetHeaderBytes());

			// Length, offset and known size are copied back only when the write finished, and
			// RaiseEndFile follows them.
			if (!Aborted)
			{
				((TarEntry)Entries.GetValue(index)).SetLength(entry.GetLength());
				((TarEntry)Entries.GetItem(index)).SetOffset(entry.GetOffset());
				((TarEntry)Entries.GetItem(index)).SetKnownSize(entry.GetKnownSize());
				RaiseEndFile(index);
			}
		}

		/// <summary>
		/// Indicates whether an item with the specified archive path is in the archive.
		/// </summary>
		public bool ContainsEntry(string archivePath)
		{
			// A linear scan with ordinal, case-sensitive string equality.
			for (int i = 0; i < Entries.GetCount(); i++)
			{
				if (((TarEntry)Entries.GetItem(i)).GetFullPath() == archivePath)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Appends the items added to the collection to an existing zip file.
		/// </summary>
		public void AppendEntries()
		{
			if (((ArchiveBase)this).IsIdle())
			{
				ThrowError(125, "Component is busy.");
			}

			// Appending needs an existing archive file on disk: in-memory bytes, a read stream or
			// an empty file name raise 121, and a missing file raises 119.
			if (config.Bytes != null && config.Bytes.Length != 0)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
			else if (ReadStream != null)
			{
				ThrowError(121, "Append not supported for streamed archives.");
			}
			else if (base.ArchiveFile.Length == 0)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
			else if (!new FileHandle(base.ArchiveFile).Exists())
			{
				ThrowError(119, "A valid archive filename must be specified.");
			}

			bool closed = false;

			try
			{
				try
				{
					// A second instance opened on the same file supplies the list of entries
					// already stored, which the duplicate check below uses.
					ZipArchive existing = new ZipArchive(EventSink, new object());
					((ArchiveOperation)existing).SetRecursive(IsRecursive());
					existing.OpenArchive(this.GetArchiveFile());

					if (((ArchiveBase)this).IsIdle())
					{
						ThrowError(125, "Component is busy.");
					}

					if (State != StateReading || Writer.IsModified())
					{
						State = StateReading;
					}
					else
					{
						CloseWriter();
					}

					// A fresh ArchiveFileStream over the archive file becomes Writer, and the
					// second instance's list is loaded from it.
					Writer = new ArchiveFileStream(base.ArchiveFile, this.CreateCompressor(), Charset, EventSink);
					existing.LoadEntries(Writer);

					// An item is selected when base.NeedsExtract and ValidateSource both return
					// false and its path is not already in the archive; a duplicate path raises
					// warning 133 and is left out.
					bool[] selected = new bool[Entries.GetCount()];
					int selectedCount = 0;

					for (int i = 0; i < Entries.GetCount(); i++)
					{
						selected[i] = false;

						if (!base.NeedsExtract(i))
						{
							TarEntry item = (TarEntry)Entries.GetItem(i);

							if (!ValidateSource(item.GetProbePath(), i))
							{
								if (!existing.ContainsEntry(item.GetFullPath()))
								{
									selected[i] = true;
									selectedCount++;
								}
								else
								{
									ReportWarning("File already exists in the archive.", 133, i, item.GetFullPath());
								}
							}
						}
					}

					if (selectedCount > 0)
					{
						ArchiveFileStream output = (ArchiveFileStream)Writer;
						output.SetEncodingName(this.GetComment());

						// The stream flag is set under the same limits Begin uses: combined size
						// over the Zip64 threshold, or more than 65534 entries counting existing
						// and new ones.
						if (new FileHandle(base.ArchiveFile).Length + TotalSize > ZipConstants.Zip64SizeThreshold)
						{
							output.SetStreamFlag(true);
						}

						if (existing.GetEntryList().GetCount() + Entries.GetCount() > 65534)
						{
							output.SetStreamFlag(true);
						}

						State = StateWriting;

						for (int i = 0; i < Entries.GetCount(); i++)
						{
							if (!selected[i])
							{
								continue;
							}

							bool[] skip = new bool[1];
							RaiseBeginFile(i, skip);

							if (skip[0])
							{
								continue;
							}

							TarEntry item = (TarEntry)Entries.GetItem(i);
							int attributes = item.GetFlags();

							CreateEntry(item.GetFullPath(), item.GetProbePath(), attributes, "",
								item.GetSource(), AttributeConverter.ToFileTime(item.GetFileSize()), output,
								item.GetState(), item.GetOwner(), item.IsDone(),
								item.GetIndex(), item.GetHeaderBytes());

							if (!Aborted)
							{
								RaiseEndFile(i);
							}
						}

						// After an abort the stream is committed without a new central directory.
						if (Aborted)
						{
							output.Commit();
						}
						else
						{
							output.WriteCentralDirectory();
						}
					}

					CloseWriter();
					// Setting closed stops the finally block from closing the writer a second
					// time; the list is then reloaded so it shows the appended items.
					closed = true;
					State = StateIdle;

					if (!Aborted)
					{
						PrepareEntries();
					}

					Aborted = false;
				}
				catch (IOException ex)
				{
					HandleException(ex);
				}
			}
			finally
			{
				// The finally block resets State unless it is reading, and closes the writer if
				// the normal path did not, passing any IOException to HandleException.
				if (State != StateReading)
				{
					State = StateIdle;
				}

				if (!closed)
				{
					try
					{
						CloseWriter();
					}
					catch (IOException ex)
					{
						HandleException(ex);
					}
				}
			}
		}

		/// <summary>
		/// Deletes the items whose archive path matches the pattern.
		/// </summary>
		public void RemoveEntry(string pattern)
		{
			if (((ArchiveBase)this).IsIdle())
			{
				ThrowError(125, "Component is busy.");
			}

			// Deleting from in-memory archives raises 122.
			if (config.Bytes != null && config.Bytes.Length > 0)
			{
				ThrowError(122, "Delete not supported for in-memory archives.");
			}

			try
			{
				// The list is reloaded first so that each index in remove matches the same entry
				// index in Writer.
				PrepareEntries();
				Writer.ReloadIfChanged();
				State = StateWriting;
				bool[] remove = new bool[Entries.GetCount()];

				for (int i = 0; i < Entries.GetCount(); i++)
				{
					// An item is removed when its path matches the pattern and does not match
					// BaseFolder.
					remove[i] = IsExcluded(((TarEntry)Entries.GetItem(i)).GetFullPath(), pattern, false) && !IsExcluded(((TarEntry)Entries.GetItem(i)).GetFullPath(), BaseFolder, false);
				}

				Writer.RemoveEntries(remove, this);
				// After the rewrite the list is reloaded unless aborted; a failure sets State to 0
				// (idle) before it is handled.
				State = StateReading;

				if (!Aborted)
				{
					PrepareEntries();
				}

				Aborted = false;
			}
			catch (IOException ex)
			{
				State = 0;
				HandleException(ex);
			}
			finally
			{
				if (State == StateWriting)
				{
					State = StateIdle;
				}
			}
		}

		/// <summary>
		/// Deletes the items whose archive path matches the pattern, keeping a copy of the item list.
		/// </summary>
		public void RemoveEntries(string pattern)
		{
			if (((ArchiveBase)this).IsIdle())
			{
				ThrowError(125, "Component is busy.");
			}

			if (config.Bytes != null && config.Bytes.Length > 0)
			{
				ThrowError(122, "Delete not supported for in-memory archives.");
			}

			try
			{
				// The items are copied before PrepareEntries replaces them, and an item whose
				// Clone throws is kept as the original object; the copy goes to
				// Writer.RemoveEntries together with the flags.
				ObjectList backup = new ObjectList();

				for (int i = 0; i < Entries.GetCount(); i++)
				{
					try
					{
						backup.Add(((TarEntry)Entries.GetValue(i)).Clone());
					}
					catch (Exception)
					{
						backup.Add((TarEntry)Entries.GetValue(i));
					}
				}

				PrepareEntries();
				Writer.ReloadIfChanged();
				State = StateWriting;
				bool[] remove = new bool[Entries.GetCount()];

				for (int i = 0; i < Entries.GetCount(); i++)
				{
					remove[i] = IsExcluded(((TarEntry)Entries.GetItem(i)).GetFullPath(), pattern, false) && !IsExcluded(((TarEntry)Entries.GetItem(i)).GetFullPath(), BaseFolder, false);
				}

				Writer.RemoveEntries(remove, backup, this);
				State = StateReading;

				if (!Aborted)
				{
					PrepareEntries();
				}

				Aborted = false;
			}
			catch (IOException ex)
			{
				State = 0;
				HandleException(ex);
			}
			finally
			{
				if (State == StateWriting)
				{
					State = StateIdle;
				}
			}
		}

		public void SetReadStream(ByteStream stream)
		{
			ReadStream = stream;
		}

		public void SetOutputStream(ByteStream stream)
		{
			OutputStream = stream;
		}

		/// <summary>
		/// Creates the compressor for the selected compression method.
		/// </summary>
		public DeflateStreamBase CreateCompressor()
		{
			// Called fresh by Begin and AppendEntries. Kind 1 uses the maximum model order and
			// sub-allocation size, Kind 2 uses the block size, and 0 or any unknown Kind gives
			// Deflate.
			DeflateStreamBase compressor;

			switch (config.Kind)
			{
				case 0:
					compressor = new DeflateEncoder2();
					break;

				case 1:
					compressor = new PpmdEncodingStream(GetMaximumModelOrder(), GetSubAllocSize());
					break;

				case 2:
					compressor = new EncodingStream(config.Version);
					break;

				default:
					compressor = new DeflateEncoder2();
					break;
			}

			return compressor;
		}

		/// <summary>
		/// Writes the archive.
		/// </summary>
		public override void Begin()
		{
			IEncryptionSink writer = null;

			try
			{
				// When ResetState returns false, the method returns without writing anything.
				if (!ResetState())
				{
					return;
				}

				State = StateWriting;

				FileHandle file;

				if (base.ArchiveFile != "")
				{
					file = new FileHandle(base.ArchiveFile);
				}
				else
				{
					file = null;
				}

				DeflateStreamBase compressor = this.CreateCompressor();

				// A caller's OutputStream always gets a ZipOutputStream, with this object as its
				// progress sink only when UseStreamingWriter is set. With no output stream, the
				// streaming writer goes over the archive file or over a null stream if no file
				// name is set. Otherwise a ZipWriterFacade opens the file for reading and writing.
				if (UseStreamingWriter && OutputStream != null)
				{
					writer = new ZipOutputStream(OutputStream, compressor, Charset, (IBlockWriter)this);
				}
				else if (OutputStream != null)
				{
					writer = new ZipOutputStream(OutputStream, compressor, Charset, (IBlockWriter)null);
				}
				else if (UseStreamingWriter && file == null)
				{
					writer = new ZipOutputStream((ByteStream)null, compressor, Charset, (IBlockWriter)this);
				}
				else if (UseStreamingWriter)
				{
					writer = new ZipOutputStream(new global::ArchiveFileStream(file), compressor, Charset, (IBlockWriter)this);
				}
				else
				{
					writer = new ZipWriterFacade(new FileWriter(file, "rw"), compressor, Charset);
				}

				writer.SetArchiveBytes(GetStartingOffset());
				writer.SetOutputFlag(true);
				writer.SetEncodingName(Comment);

				if (TotalSize > ZipConstants.Zip64SizeThreshold)
				{
					writer.SetStreamFlag(true);
				}

				if (Entries.GetCount() >= 65534)
				{
					writer.SetStreamFlag(true);
				}

				// This check runs after the writer is created, so the catch block below closes the
				// writer again.
				if (ArchiveComment != "" && (UseStreamingWriter || OutputStream != null) && !StreamingEncryption)
				{
					ThrowError(106, "Streaming not supported while encrypting zip files.");
				}

				for (int i = 0; i < Entries.GetCount(); i++)
				{
					// Only items whose SkipFlags entry is true are written, and the loop stops
					// writing once Aborted is set.
					if (SkipFlags[i] && !Aborted)
					{
						WriteEntry(i, writer);
					}
				}

				if (!Aborted)
				{
					writer.WriteCentralDirectory();
				}

				// A stream supplied by the caller stays open unless CloseStream is set.
				if (OutputStream == null || CloseStream)
				{
					writer.Close();
				}
			}
			catch (Exception ex)
			{
				// Errors from closing are swallowed so that the original exception is the one
				// reported. An IOException goes to HandleException, an SslChainException is
				// rethrown as is, and anything else is wrapped with Code700 and its type name.
				try
				{
					if ((OutputStream == null || CloseStream) && writer != null)
					{
						writer.Close();
					}
				}
				catch (Exception)
				{
				}

				State = StateIdle;

				if (ex is IOException)
				{
					HandleException(ex);
				}
				else if (ex is SslChainException)
				{
					throw (SslChainException)ex;
				}
				else
				{
					string message = "Unknown exception type (" + ex.GetType().Name + "): " + SslChainException.GetMessage(ex);
					throw new SslChainException(SessionBase.Code700, message);
				}
			}

			State = StateIdle;

			// After an abort the partly written file is deleted and Reset clears the password,
			// comment, text flag and starting offset.
			if (Aborted)
			{
				try
				{
					new FileHandle(base.ArchiveFile).TryRemove();
				}
				catch (Exception)
				{
				}

				Reset();
			}
		}

		private void LoadEntries(ZipArchive2 archive)
		{
			// One item is added per archive entry in the same order, which keeps index i in
			// Entries aligned with Writer.GetEntry(i) for ProcessEntry. Each item gets the
			// archive-wide password, and its algorithm state is 0 when the entry carries none.
			Entries.Clear();

			for (int i = 0; i < archive.EntryCount; i++)
			{
				IZipEntry entry = archive.GetEntry(i);
				AddNewEntry();
				((TarEntry)Entries.GetItem(i)).SetFileSize(AttributeConverter.FromFileTime(entry.GetModifiedTime()));
				((TarEntry)Entries.GetItem(i)).SetFullPath(this.DecodeArchivePath(entry.GetRawName()).Replace('\u00A0', 'á'));
				((TarEntry)Entries.GetItem(i)).SetProbePath(this.DecodeLocalPath(entry.GetRawName()).Replace('\u00A0', 'á'));
				((TarEntry)Entries.GetItem(i)).SetOffset(entry.GetOffset());
				((TarEntry)Entries.GetItem(i)).SetKnownSize(entry.GetKnownSize());
				((TarEntry)Entries.GetItem(i)).SetFlags(entry.GetAttributes());
				((TarEntry)Entries.GetItem(i)).SetEntryName(entry.GetComment());
				((TarEntry)Entries.GetItem(i)).SetOwner(ArchiveComment);
				((TarEntry)Entries.GetItem(i)).SetEnabled(entry.GetEnabled());
				((TarEntry)Entries.GetItem(i)).SetLength(entry.GetLength());
				((TarEntry)Entries.GetItem(i)).SetState(entry.HasState() ? entry.GetState() : 0);
			}

			Comment = archive.Comment;
		}

		public override void PrepareEntries()
		{
			// Error 125 is raised by this IsIdle check before State is changed.
			if (((ArchiveBase)this).IsIdle())
			{
				ThrowError(125, "Component is busy.");
			}

			State = StateReading;

			try
			{
				if (Writer != null)
				{
					CloseWriter();
				}

				// Sources are checked in order: ReadStream first, then the archive file when no
				// bytes are loaded, then the byte array; an empty file name with no bytes raises
				// 119.
				if (ReadStream != null)
				{
					Writer = new ZipArchive2(ReadStream, Charset, EventSink, ignoreVersion);
				}
				else if (config.Bytes == null || config.Bytes.Length == 0)
				{
					if (base.ArchiveFile == "")
					{
						ThrowError(119, "A valid archive filename must be specified.");
					}
					Writer = new ZipArchive2(base.ArchiveFile, Charset, EventSink, ignoreVersion);
				}
				else
				{
					Writer = new ZipArchive2(config.Bytes, Charset, EventSink, ignoreVersion);
				}

				LoadEntries(Writer);
				// Once the list is built the stream is released; on any failure the list and state
				// are cleared before the error is handled.
				Writer.ReleaseStream();
			}
			catch (Exception ex)
			{
				Entries.Clear();
				ClearState();
				HandleException(ex);
			}
		}

		protected internal override void OnEntryStart(int index)
		{
			// An item with an empty password leaves the writer's current password as it was.
			string password = ((TarEntry)Entries.GetValue(index)).GetOwner();

			if (password != "")
			{
				Writer.SetPassword(EncodePassword(password));
			}
		}

		protected internal override void OnStart()
		{
			Writer.ReloadIfChanged();
		}

		protected internal override void OnComplete()
		{
			Writer.ReleaseStream();
		}

		/// <summary>
		/// Calls RestoreStream on Writer; callers check Writer for null where it may not yet exist.
		/// </summary>
		protected internal void CloseWriter()
		{
			Writer.RestoreStream();
		}

		protected internal override void ProcessEntry(int index)
		{
			try
			{
				IZipEntry entry = Writer.GetEntry(index);

				// Attribute bit 0x10 is the directory attribute, and for a directory only a folder
				// under CurrentFolder is created, and only when extracting to disk.
				if ((entry.GetAttributes() & 0x10) != 0)
				{
					if (((TarEntry)Entries.GetItem(index)).GetProbePath().Length > 0 && ((ArchiveBase)this).ExtractToDisk)
					{
						string folder = CurrentFolder + ((TarEntry)Entries.GetItem(index)).GetProbePath();

						if (!new FileHandle(folder).Exists())
						{
							if (!new FileHandle(folder).TryAccess())
							{
								ThrowError(113, "Failed to create necessary directories.");
							}
						}
					}
				}
				else
				{
					// Stored attributes are applied only when the file was written to disk, the
					// operation was not aborted and the item has a local path.
					bool written = TryWriteFile(((TarEntry)Entries.GetItem(index)).GetProbePath(), ((TarEntry)Entries.GetItem(index)).GetFullPath(), Writer.OpenEntryStream(index), Writer.GetEntry(index).GetModifiedTime(), index);

					if (written && !Aborted && ((ArchiveBase)this).ExtractToDisk && ((TarEntry)Entries.GetItem(index)).GetProbePath() != "")
					{
						ApplyFileAttributes(new FileHandle(CurrentFolder + ((TarEntry)Entries.GetItem(index)).GetProbePath()), ((TarEntry)Entries.GetItem(index)).GetFlags());
					}
				}
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
			catch (SslChainException ex)
			{
				// Error 105 asks the event handler for a password; an empty answer rethrows,
				// otherwise the password is stored on the item, passed to Writer, and the item is
				// tried again, so each wrong answer leads to another request.
				if (ex.GetCode() == 105)
				{
					string[] password = new string[] { "" };
					SetEntryNames(index, password);

					if (password[0].Length == 0)
					{
						throw;
					}

					((TarEntry)Entries.GetValue(index)).SetOwner(password[0]);

					OnEntryStart(index);
					ProcessEntry(index);
				}
				else
				{
					throw;
				}
			}
		}

		protected internal override void FlushIfOpen()
		{
			if (Writer != null)
			{
				CloseWriter();
			}
		}

		/// <summary>
		/// Resets the password, comment, text flag and starting offset to their defaults.
		/// </summary>
		public override void Reset()
		{
			// SetPassword("") also clears the password on every listed item.
			base.Reset();
			SetPassword("");
			SetComment("");
			SetMarkedAsText(false);
			config.Timestamp = 0;
		}

		/// <summary>
		/// Asks the event handler for the password of the item at the given index.
		/// </summary>
		public void SetEntryNames(int index, string[] password)
		{
			// The one-element array carries the handler's answer back; without an IFileBatchWriter
			// sink it stays "" and ProcessEntry rethrows.
			if (EventSink != null && EventSink is IFileBatchWriter)
			{
				((IFileBatchWriter)EventSink).RequestPassword(index, password);
			}
		}

		static ZipArchive()
		{
			// Runs once, before the type is first used, to register the resolver.
			AsnResolverElement.RegisterResolver();
		}
	}
}
