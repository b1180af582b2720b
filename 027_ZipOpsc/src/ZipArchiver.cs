/*
 * Writes and reads zip archives on top of ZipOperationBase, keeping writer settings that can be
 * set by method or by named config property. Prepare opens an IRecordWriter, sends each selected
 * entry through WriteEntry and CreateEntry, which stream file or stream data into it, then flushes
 * and closes it when CloseAfterCompress is set. Otherwise readerState.Count stays WriterOpen and
 * the next Prepare reuses the same writer. Finish opens a ZipArchiveReader over an input stream,
 * an in-memory buffer or the archive path, and copies each entry's metadata into Entries.
 * ProcessEntry then extracts entries one at a time, asking the progress handler for a new password
 * when the reader reports error 105.
 */
using System;
using System.Collections;
using System.IO;

namespace ZipOpsc
{

	internal class ZipArchiver : ZipOperationBase, IBufferWriter
	{

		/// <summary>
		/// Created by Finish and then used by BeforeEntry, Begin, Complete and ProcessEntry, so
		/// Finish must run before any of them.
		/// </summary>
		protected internal ZipArchiveReader EntryWriter;

		/// <summary>
		/// Prepare writes this text into each new archive, and LoadEntries refills it from the
		/// archive's Comment.
		/// </summary>
		protected internal string TempFolder = "";
		/// <summary>
		/// CreateEntry copies this onto each new ZipEntry through SetDirty.
		/// </summary>
		internal bool ForceOverwrite = false;
		/// <summary>
		/// If a password is set and the output is streamed, Prepare fails with error 106 unless
		/// this is true.
		/// </summary>
		internal bool Encrypting = false;
		/// <summary>
		/// CreateEntry uses this as the folder flag in place of the per-entry value when an
		/// archive-wide password is set.
		/// </summary>
		internal bool GenerateUniqueKeys = false;

		/// <summary>
		/// When true, an entry with key strength 0 is marked streamed, which skips the full
		/// checksum pre-pass over its data.
		/// </summary>
		private bool useFileModifiedByte = false;
		/// <summary>
		/// Prepare writes this value first to each new writer.
		/// </summary>
		private long timestamp;
		/// <summary>
		/// Passed to PpmdEncoder when the compression method is 1.
		/// </summary>
		private int maxModelOrder = 16;

		/// <summary>
		/// Passed to BlockEncoder when the compression method is 2.
		/// </summary>
		private int blockSize = 9;

		/// <summary>
		/// Set by Prepare, and kept between calls only while CloseAfterCompress is false.
		/// </summary>
		internal IRecordWriter currentWriter;

		/// <summary>
		/// Holds unrelated settings: Offset is the level or key strength, Eof is the
		/// "ignoreversion" flag passed to the reader, Closed is "InheritPermissions", and Count
		/// records whether a writer is open.
		/// </summary>
		private BufferedReadStream.ReaderState readerState = new BufferedReadStream.ReaderState();
		internal bool IsInitialized;

		/// <summary>
		/// The two values readerState.Count takes.
		/// </summary>
		private static int WriterClosed = 0;
		private static int WriterOpen = 1;

		/// <summary>
		/// IBufferWriter callback used by streamed writers; it forwards the chunk, the archive path
		/// and the running BytesWritten total to ReportChunk.
		/// </summary>
		public void WriteBytes(byte[] c, int offset, int count)
		{
			ReportChunk(c, count, ((ZipTaskBase)this).ArchivePath, BytesWritten);
		}

		public void SetTimestamp(long c)
		{
			timestamp = c;
		}

		public long GetTimestamp()
		{
			return timestamp;
		}

		/// <summary>
		/// Converts null to an empty string, then copies the password onto every existing entry's
		/// label so BeforeEntry and CreateEntry use it.
		/// </summary>
		public virtual void SetPassword2(string c)
		{
			TempName = c == null ? "" : c;

			for (int i = 0; i < Entries.GetCount(); i++)
			{
				((TarEntry)Entries.GetValueAt(i)).SetLabel(TempName);
			}
		}

		/// <summary>
		/// The flag is stored in the base IsDirty field, which the constructor sets to true.
		/// </summary>
		public bool IsCloseAfterCompress()
		{
			return base.IsDirty;
		}

		public void SetCloseAfterCompress(bool c)
		{
			base.IsDirty = c;
		}

		/// <summary>
		/// Stored in base ProcessedCount: 0, 1 and 2 choose deflate, PPMd and the block encoder in
		/// CreateEncryption, and CreateEntry records method ids 8, 98 and 12 for them.
		/// </summary>
		public int GetCompressionMethod()
		{
			return base.ProcessedCount;
		}

		public void SetCompressionMethod(int c)
		{
			base.ProcessedCount = c;
		}

		/// <summary>
		/// The sub-allocation size lives in ErrorCount (default 64), and NeedsUpdate is its setter.
		/// </summary>
		public int GetSubAllocSize()
		{
			return ErrorCount;
		}

		public void NeedsUpdate(int c)
		{
			ErrorCount = c;
		}

		public int GetMaximumModelOrder()
		{
			return maxModelOrder;
		}

		public void SetMaximumModelOrder(int c)
		{
			maxModelOrder = c;
		}

		/// <summary>
		/// Stored in readerState.Offset, which CreateEntry uses as the AES key strength whenever an
		/// archive-wide password is set.
		/// </summary>
		public void SetCompressionLevel(int c)
		{
			readerState.Offset = c;
		}

		public void SetTempFolder(string c)
		{
			if (c==null) {
				c = "";
			}
			TempFolder = c;
		}

		public ObjectList GetEntries()
		{
			return Entries as ObjectList;
		}

		/// <summary>
		/// Despite its name, this appends one new ZipEntryData to Entries; LoadEntries calls it
		/// once per entry so that index num exists.
		/// </summary>
		protected internal override void ClearEntries()
		{
			ArchiveWrapper.AddToList<object, ArrayList>(Entries, new ZipEntryData(), '\u0107', '\u0115');
		}

		/// <summary>
		/// Empty input gives an empty array. Otherwise the password is encoded with the default
		/// encoding when jz is empty, or with jz passed as the encoding name.
		/// </summary>
		private byte[] EncodePassword(string c)
		{
			byte[] s;
			if (EncodingGuard.CompareStrings<string, string>(c, "", 165, '\u00AC'))
			{
				s = new byte[0];
				return s;
			}
			if (EncodingGuard.CompareStrings<string, string>(jz, "", 354, '\u016B'))
			{
				s = PemEncoding.EncodeDefault(c);
				return s;
			}
			else
			{
				s = PemEncoding.EncodeNamed(c, jz);
				return s;
			}
		}

		public void SetForceOverwrite(bool c)
		{
			ForceOverwrite = c;
		}

		public bool GetStateFlag()
		{
			return ForceOverwrite;
		}

		public void SetEncrypting(bool c)
		{
			Encrypting = c;
		}

		public bool IsEncrypting()
		{
			return Encrypting;
		}

		/// <summary>
		/// Also pushes the flag onto every entry already in Entries.
		/// </summary>
		public void SetGenerateUniqueKeys(bool c)
		{
			GenerateUniqueKeys = c;
			for (int i = 0; i < Entries.GetCount(); i++)
			{
				((TarEntry)Entries.GetValueAt(i)).SetFlagged(c);
			}
		}

		public bool IsGenerateUniqueKeys()
		{
			return GenerateUniqueKeys;
		}

		public override void SetArchivePath(string c)
		{
			base.SetArchivePath(c);
			// Clearing Buffer makes Finish read the newly named archive rather than an earlier
			// in-memory one.
			Buffer = null;
		}

		/// <summary>
		/// In each branch, IsFlag() asks for the current value as a string, and otherwise the value
		/// is set and an empty string is returned. Names not listed here fall through to the base
		/// class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigPropertyReader c)
		{
			object result = "";
			if (c.MatchesName("StartingOffset"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)GetTimestamp(), 944, 1006);
				}
				else
				{
					SetTimestamp(c.AsLong());
				}
			}
			else if (c.MatchesName("markastext"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)GetStateFlag(), 197, 155);
				}
				else
				{
					SetForceOverwrite(c.AsBool());
				}
			}
			else if (c.MatchesName("writetoprogressevent"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)((ZipTaskBase)this).IsStreaming(), 810, 884);
				}
				else
				{
					v(c.AsBool());
				}
			}
			else if (c.MatchesName("enablestreamingencryption"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)this.IsEncrypting(), 44, 114);
				}
				else
				{
					SetEncrypting(c.AsBool());
				}
			}
			else if (c.MatchesName("aesgenerateuniquekeys"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)IsGenerateUniqueKeys(), 1014, 936);
				}
				else
				{
					SetGenerateUniqueKeys(c.AsBool());
				}
			}
			else if (c.MatchesName("ignoreversion"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)readerState.Eof, 520, 598);
				}
				else
				{
					readerState.Eof = c.AsBool();
				}
			}
			else if (c.MatchesName("Files.CompressionLevel"))
			{
				// The indexed "Files." properties read a value only when the index is below the
				// entry count.
				if (c.IsFlag() && c.Index() < Entries.GetCount())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)((ZipEntryData)Entries.GetValueAt(c.Index())).GetPosition(), 593, 527);
				}
				else
				{
					((ZipEntryData)Entries.GetValueAt(c.Index())).SetPosition(c.AsInt());
				}
			}
			else if (c.MatchesName("Files.Salt"))
			{
				byte[] salt;
				if (c.IsFlag() && c.Index() < Entries.GetCount())
				{
					salt = ((ZipEntryData)Entries.GetValueAt(c.Index())).GetBuffer();
					// Per-entry salt bytes are converted to and from text through PemEncoding.
					result = PemEncoding.DecodeSafe(PemEncoding.Compress(8, salt));
				}
				else
				{
					salt = PemEncoding.Decompress(8, PemEncoding.EncodeSafe(c.Value()));
					((ZipEntryData)Entries.GetValueAt(c.Index())).SetBuffer(salt);
				}
			}
			else if (c.MatchesName("UseFileModifiedByte"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)useFileModifiedByte, 90, 4);
				}
				else
				{
					useFileModifiedByte = c.AsBool();
				}
			}
			else if (c.MatchesName("InheritPermissions"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)readerState.Closed, 222, 128);
				}
				else
				{
					readerState.Closed = c.AsBool();
				}
			}
			else if (c.MatchesName("CompressionMethod"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)GetCompressionMethod(), 278, 328);
				}
				else
				{
					SetCompressionMethod(c.AsInt());
				}
			}
			else if (c.MatchesName("SubAllocSize"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)GetSubAllocSize(), 828, 866);
				}
				else
				{
					NeedsUpdate(c.AsInt());
				}
			}
			else if (c.MatchesName("MaximumModelOrder"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)GetMaximumModelOrder(), 371, 301);
				}
				else
				{
					SetMaximumModelOrder(c.AsInt());
				}
			}
			else if (c.MatchesName("BlockSize"))
			{
				if (c.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", (object)blockSize, 435, 493);
				}
				else
				{
					blockSize = c.AsInt();
				}
			}
			else if (c.MatchesName("CloseArchiveAfterCompress"))
			{
				if (c.IsFlag())
				{
					result = "" + IsCloseAfterCompress();
				}
				else
				{
					SetCloseAfterCompress(c.AsBool());
				}
			}
			else
			{
				result = base.ApplyConfigProperty(c);
			}

			return (string)result;
		}

		/// <summary>
		/// Sets every default explicitly: sub-alloc 64, model order 16, block size 9, and
		/// close-after-compress on. The writer starts closed, and c becomes the progress handler
		/// only if it implements IExtendedCallbacks.
		/// </summary>
		public ZipArchiver(object c, object @base) : base(@base)
		{
			Buffer = null;
			TempFolder = string.Empty;
			ForceOverwrite = false;
			Encrypting = false;
			GenerateUniqueKeys = false;
			readerState.Eof = false;
			useFileModifiedByte = false;
			readerState.Closed = false;
			TempName = string.Empty;
			readerState.Offset = 0;
			timestamp = 0L;
			ProcessedCount = 0;
			ErrorCount = 64;
			maxModelOrder = 16;
			blockSize = 9;
			IsDirty = true;
			readerState.Count = WriterClosed;
			currentWriter = null;
			if (c is IExtendedCallbacks) {
				((ZipTaskBase)this).ProgressHandler = (IExtendedCallbacks) c;
			}
		}

		/// <summary>
		/// Reads the whole source through ChecksumState. A file path is opened and closed here; a
		/// stream is rewound by the total bytes read so CreateEntry can read it again. For example,
		/// reads of 1024, 1024 and 952 bytes give fileStartPos 3000 and a seek of -3000. Error 106
		/// is thrown afterwards if the stream cannot seek.
		/// </summary>
		private long ComputeChecksum(string c, ReadStream s)
		{
			byte[] buffer = new byte[ZipTaskBase.BufferSize];
			int count;
			ChecksumState hash = new ChecksumState();
			if (s == null) {
				FileStreamOpener fileStream = new FileStreamOpener(c);
				while ((count = fileStream.a(buffer, 0, ZipTaskBase.BufferSize)) != -1)
				{
					hash.J(buffer, 0, count);
				}
				fileStream.r();
				return hash.W();
			}
			long fileStartPos = 0;
			while ((count = s.a(buffer, 0, ZipTaskBase.BufferSize)) != -1)
			{
				fileStartPos = fileStartPos + (long)count;
				hash.J(buffer, 0, count);
			}
			s.b(-fileStartPos);
			if (!s.M())
			{
				throw new ZipException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}
			return hash.W();
		}

		public ZipEntry CreateEntry(string entryName, string filePath, int diskStart, string comment, ReadStream input, long modifiedTime, IRecordWriter writer, int keyStrength, string password, bool folderFlag, int level, byte[] salt)
		{
			// Only these writer types trigger a per-chunk progress report in the copy loop.
			bool useStreaming = (writer is ZipFileStream || writer is ForwardingArchiveStream);
			ZipEntry entry = new ZipEntry(entryName);
			// With no input stream, the modified time is taken from the file on disk.
			if (input == null)
			{
				entry.SetLastModified(new FileEntry(filePath).GetModifiedTime());
			}
			else
			{
				entry.SetLastModified(modifiedTime);
			}
			entry.SetDiskStart(diskStart);
			entry.SetComment(comment);
			entry.SetDirty(GetStateFlag());
			// When FileExists is true for the path, only a header is written: method 0, zero
			// offset and checksum, and no data.
			if (FileExists(filePath))
			{
				entry.SetCompressionMethod(0);
				entry.SetHeaderLength(10);
				entry.SetHeaderOffset(0L);
				entry.SetChecksum(0L);
				writer.SetMode(entry);
			}
			else
			{
				// A negative level means the default held in kq.
				if (level < 0)
				{
					level = kq;
				}
				entry.SetVersionNeeded(level);
				// Level 0 is stored uncompressed, and only deflate receives the level.
				if (level == 0)
				{
					entry.SetCompressionMethod(0);
					entry.SetHeaderLength(10);
				}
				else
				{
					switch (ProcessedCount)
					{
						case 0:
							entry.SetCompressionMethod(8);
							writer.SetLevel(level);
							break;
						case 1:
							entry.SetCompressionMethod(98);
							break;
						case 2:
							entry.SetCompressionMethod(12);
							break;
					}
				}
				// Encryption applies if either the archive-wide TempName or the per-entry password
				// is non-empty. When TempName is set, it overrides the verifier, folder flag and
				// key strength.
				if (!EncodingGuard.CompareStrings<string, string>(TempName, "", 68, 'M') || !EncodingGuard.CompareStrings<string, string>(password, "", 755, '\u02FA'))
				{
					entry.SetPassword(jz);
					entry.SetVerifier(EncodingGuard.CompareStrings<string, string>(TempName, "", 1009, '\u03F8') ? password : TempName);
					entry.SetLocalFlag(true);
					entry.SetFolder(EncodingGuard.CompareStrings<string, string>(TempName, "", 221, '\u00D4') ? folderFlag : GenerateUniqueKeys);
					entry.SetExtraData(salt);
					keyStrength = EncodingGuard.CompareStrings<string, string>(TempName, "", 350, '\u0157') ? keyStrength : readerState.Offset;
					// Key strength 0 selects the checksum scheme, which needs a full pre-pass over
					// the data unless useFileModifiedByte is set.
					if (keyStrength == 0)
					{
						if (!useFileModifiedByte)
						{
							entry.SetCompressedSize(ComputeChecksum(filePath, input));
						}
						else
						{
							entry.SetStreamed(true);
						}
					}
					else
					{
						entry.SetAesStrength(keyStrength);
					}
				}
				// Size is judged by the stream length, or otherwise by the file size, against
				// ZipLimits.MaxEntrySize.
				if (input != null && AesEncryptStream.GetStreamLength<Stream>(input.N, '\u0321', 870) > ZipLimits.MaxEntrySize)
				{
					entry.SetEncrypted(true);
				}
				else if (new FileEntry(filePath).GetSize() > ZipLimits.MaxEntrySize)
				{
					entry.SetEncrypted(true);
				}
				// SetMode begins the entry, so it must come after every entry field is set.
				writer.SetMode(entry);
				if (input == null)
				{
					input = new FileStreamOpener(filePath);
				}
				byte[] array = new byte[ZipTaskBase.BufferSize];
				try
				{
					int num;
					// Copies until a read returns -1 or kb becomes true, adding each chunk to
					// BytesWritten.
					while ((num = input.a(array, 0, ZipTaskBase.BufferSize)) != -1 && !kb)
					{
						BytesWritten += num;
						if (useStreaming)
						{
							ReportChunk((byte[])null, 0, ((ZipTaskBase)this).ArchivePath, BytesWritten);
						}
						writer.WriteBytes(array, 0, num);
						Y(0);
					}
				}
				finally
				{
					// The input is closed even when it is a caller-supplied stream, and even on an
					// exception.
					input.r();
				}
				// When stopped, the entry is not finished and null is returned; callers check kb
				// before using the result.
				if (kb)
				{
					return null;
				}
				writer.Reset();
			}
			return entry;
		}

		protected internal virtual void WriteEntry(int c, IRecordWriter writer)
		{
			// CanOpenEntry's answer goes to g in a one-element array, which g may change, and the
			// entry is written only when it ends up false.
			bool[] array = new bool[1];
			array[0] = CanOpenEntry(((TarEntry)Entries.GetAt(c)).GetSourcePath(), c);
			g(c, array);
			if (!array[0])
			{
				// Status is refreshed from disk only for file-backed entries without a stream.
				if (((TarEntry)Entries.GetAt(c)).ResolveStream() == null && FileExists(((TarEntry)Entries.GetAt(c)).GetSourcePath())) {
					int status = N(new FileEntry(((TarEntry)Entries.GetAt(c)).GetSourcePath()), true);
					((TarEntry)Entries.GetAt(c)).SetStatus(status);
				}
				ZipEntry entry = CreateEntry(((TarEntry)Entries.GetAt(c)).GetValue(), ((TarEntry)Entries.GetAt(c)).GetSourcePath(), ((TarEntry)Entries.GetAt(c)).GetStatus(), ((TarEntry)Entries.GetAt(c)).GetName(), ((TarEntry)Entries.GetAt(c)).ResolveStream(), DateTimeConverter.ToUnixMilliseconds(((TarEntry)Entries.GetAt(c)).GetLength()), writer, ((TarEntry)Entries.GetAt(c)).GetCount(), ((TarEntry)Entries.GetAt(c)).GetLabel(), ((TarEntry)Entries.GetValueAt(c)).GetDisplayName(), ((TarEntry)Entries.GetValueAt(c)).GetPosition(), ((TarEntry)Entries.GetValueAt(c)).GetBuffer());
				// After a write, the entry record keeps the size, offset and checksum the new
				// ZipEntry produced, and is marked enabled.
				if (!kb) {
					((TarEntry)Entries.GetValueAt(c)).SetSize(entry.GetCompressedSize());
					((TarEntry)Entries.GetAt(c)).SetOffset(entry.GetHeaderOffset());
					((TarEntry)Entries.GetAt(c)).SetMarker(entry.GetChecksum());
					((TarEntry)Entries.GetAt(c)).SetEnabled(true);
					N(c);
				}
			}
		}

		public void SetInputSource(ReadStream c)
		{
			// Finish reads from this stream in preference to Buffer or the archive path.
			ki = c;
		}

		public void SetOutputSource(ReadStream c)
		{
			// Prepare writes to this stream through ResourceLookup, and closes it only when O is
			// true.
			kh = c;
		}

		public CoderBase CreateEncryption()
		{
			object c;
			switch (ProcessedCount) {
				case 0:
					c = new DeflateCompressor();
					break;
				case 1:
					c = new PpmdEncoder(GetMaximumModelOrder(), GetSubAllocSize());
					break;
				case 2:
					c = new BlockEncoder(blockSize);
					break;
				// Any unknown method value gets a deflate coder.
				default:
					c = new DeflateCompressor();
					break;
			}
			return c as CoderBase;
		}

		public override void Prepare()
		{
			try
			{
				// A fresh writer is built only when none is open; otherwise PrepareEntries runs
				// and the open writer is reused.
				if (readerState.Count == WriterClosed)
				{
					if (!Initialize())
					{
						return;
					}
					jy = 2;
					// file is null when ArchivePath is empty.
					FileEntry file = ((!EncodingGuard.CompareStrings<string, string>(((ZipTaskBase)this).ArchivePath, "", 49, '8')) ? new FileEntry(((ZipTaskBase)this).ArchivePath) : null);
					CoderBase stream = CreateEncryption();
					// With kh set, writing goes to that stream. With kr and no kh, ResourceLookup
					// targets the file or nothing and passes bytes back through WriteBytes.
					// Otherwise the archive file is opened for read/write.
					if (kr && kh != null)
					{
						currentWriter = new ResourceLookup(kh, stream, jz, (IBufferWriter)this);
					}
					else if (kh != null)
					{
						currentWriter = new ResourceLookup(kh, stream, jz, (IBufferWriter)null);
					}
					else if (kr && file == null)
					{
						currentWriter = new ResourceLookup((ReadStream)null, stream, jz, (IBufferWriter)this);
					}
					else if (kr)
					{
						currentWriter = new ResourceLookup((ReadStream)new ConstantTableC(file), stream, jz, (IBufferWriter)this);
					}
					else
					{
						currentWriter = new ZipFileStream(new RandomAccessFile(file, "rw"), stream, jz);
					}
					// Timestamp, enable and header text are written in this order before any
					// entry.
					currentWriter.WriteLong(GetTimestamp());
					currentWriter.SetEnabled(true);
					currentWriter.WriteString(TempFolder);
					// The flag is raised when the total size exceeds MaxEntrySize or there are
					// 65534 or more entries.
					if (TotalSize > ZipLimits.MaxEntrySize)
					{
						currentWriter.SetFlag(true);
					}
					if (Entries.GetCount() >= 65534)
					{
						currentWriter.SetFlag(true);
					}
					if (!EncodingGuard.CompareStrings<string, string>(TempName, "", 709, '\u02CC') && (kr || kh != null))
					{
						if (!this.Encrypting)
						{
							Fail(106, "Streaming not supported while encrypting zip files.");
						}
					}

					// Leaving Count at WriterOpen makes the next Prepare skip writer creation.
					if (!IsCloseAfterCompress())
					{
						readerState.Count = WriterOpen;
					}
				}
				else
				{
					PrepareEntries();
				}
				for (int i = 0; i < Entries.GetCount(); i++)
				{
					if (SelectedFlags[i] && !kb)
					{
						WriteEntry(i, currentWriter);
					}
				}
				// Flush is skipped when stopped, and a caller's output stream stays open unless O
				// is true.
				if (IsCloseAfterCompress())
				{
					if (!kb)
					{
						currentWriter.Flush();
					}
					if (kh == null || O)
					{
						currentWriter.Close();
					}
					currentWriter = null;
					readerState.Count = WriterClosed;
				}
			}
			catch (Exception ex)
			{
				// Marks the writer closed and makes a best-effort close. IOExceptions go to X,
				// ZipExceptions are rethrown, and anything else is wrapped as error 700.
				readerState.Count = WriterClosed;
				try
				{
					if ((kh == null || O) && currentWriter != null)
					{
						currentWriter.Close();
					}
				}
				catch (Exception)
				{
				}
				jy = 0;
				if (ex is IOException)
				{
					X((IOException) ex);
				}
				else
				{
					if (ex is ZipException)
					{
						throw (ZipException) ex;
					}
					throw new ZipException(700, "Unknown exception type (" + ex.GetType().Name + "): " + ZipException.GetMessage(ex));
				}
			}
			jy = 0;
			// When stopped, the partial archive file is removed and all settings reset.
			if (kb)
			{
				try
				{
					new FileEntry(((ZipTaskBase)this).ArchivePath).TryRemove();
				}
				catch (Exception)
				{
				}
				ResetState();
			}
		}

		/// <summary>
		/// Rebuilds Entries from the reader, one record per entry, recording AES strength or 0. The
		/// archive comment then becomes TempFolder.
		/// </summary>
		private void LoadEntries(ZipArchiveReader c)
		{
			AesEncryptStream.ClearList<ArrayList>(Entries, '\u02DA', 669);
			int num = 0;
			while (num < c.EntryCount)
			{
				ZipEntry entry = c.GetEntry(num);
				ClearEntries();
				((TarEntry)Entries.GetAt(num)).SetLength(DateTimeConverter.FromUnixMilliseconds(entry.GetLastModified()));
				((TarEntry)Entries.GetAt(num)).SetValue(EncodingGuard.ReplaceText<string>(z(entry.GetEntryName()), '\u00A0', 'á', 'O', 95));
				((TarEntry)Entries.GetAt(num)).SetSourcePath(EncodingGuard.ReplaceText<string>(base.Y(entry.GetEntryName()), '\u00A0', 'á', 'Ǳ', 481));
				((TarEntry)Entries.GetAt(num)).SetOffset(entry.GetHeaderOffset());
				((TarEntry)Entries.GetAt(num)).SetMarker(entry.GetChecksum());
				((TarEntry)Entries.GetAt(num)).SetStatus(entry.GetDiskStart());
				((TarEntry)Entries.GetAt(num)).SetName(entry.GetComment());
				((TarEntry)Entries.GetAt(num)).SetLabel(this.TempName);
				((TarEntry)Entries.GetAt(num)).SetFlagEnabled(entry.IsLocalFlagSet());
				((TarEntry)Entries.GetAt(num)).SetSize(entry.GetCompressedSize());
				((TarEntry)Entries.GetAt(num)).SetTypeFlag(entry.UsesAes() ? entry.GetAesStrength() : 0);
				((TarEntry)Entries.GetAt(num)).SetEnabled(true);
				num++;
			}
			TempFolder = c.Comment;
		}

		public override void Finish()
		{
			// Fails with 125 while busy. A reader from an earlier call is disposed before the new
			// one is created.
			if (((ZipTaskBase)this).IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			jy = 1;
			try
			{
				if (EntryWriter != null)
				{
					DisposeWriter();
				}
				if (ki != null)
				{
					EntryWriter = new ZipArchiveReader(ki, jz, ((ZipTaskBase)this).ProgressHandler, readerState.Eof);
				}
				else if (Buffer == null || Buffer.Length <= 0)
				{
					// The path is used only when no stream or non-empty Buffer is available, and
					// it must be non-empty or error 119 is raised.
					if (EncodingGuard.CompareStrings<string, string>(((ZipTaskBase)this).ArchivePath, "", 974, '\u03C7'))
					{
						Fail(119, "A valid archive filename must be specified.");
					}
					EntryWriter = new ZipArchiveReader(((ZipTaskBase)this).ArchivePath, jz, ((ZipTaskBase)this).ProgressHandler, readerState.Eof);
				}
				else
				{
					EntryWriter = new ZipArchiveReader(Buffer, jz, ((ZipTaskBase)this).ProgressHandler, readerState.Eof);
				}

				LoadEntries(EntryWriter);
				EntryWriter.CheckForChanges();
			}
			catch (Exception ex)
			{
				// On any failure, Entries are cleared and the base Finish runs before the error is
				// rethrown.
				AesEncryptStream.ClearList<ArrayList>(Entries, '\u00F7', 176);
				((ZipTaskBase)this).Finish();
				RethrowAsArchiveError(ex);
			}
		}

		protected internal override void BeforeEntry(int c)
		{
			// The entry's label is handed to the reader as password bytes when it is non-empty.
			string password = ((TarEntry)Entries.GetValueAt(c)).GetLabel();
			if (!EncodingGuard.CompareStrings<string, string>(password, "", 723, '\u02DA'))
			{
				EntryWriter.SetPassword(EncodePassword(password));
			}
		}

		protected internal override void Begin()
		{
			EntryWriter.ReopenIfModified();
		}

		protected internal override void Complete()
		{
			EntryWriter.CheckForChanges();
		}

		protected internal void DisposeWriter()
		{
			if (EntryWriter != null)
			{
				EntryWriter.ResetStreamState();
			}
		}

		protected internal override void ProcessEntry(int c)
		{
			try
			{
				ZipEntry entry = EntryWriter.GetEntry(c);
				// When bit 16 of the entry's disk-start value is set, nothing is extracted; only
				// the path under BaseDirectory is created when kf is true.
				if ((entry.GetDiskStart() & 16) != 0)
				{
					if (Bzip2Decoder.l<string>(((TarEntry)Entries.GetAt(c)).GetSourcePath(), 308, 359) > 0 && kf)
					{
						string extractPath = PathHelper.F<string, string>(BaseDirectory, ((TarEntry)Entries.GetAt(c)).GetSourcePath(), 883, 788);
						if (!new FileEntry(extractPath).Exists())
						{
							if (!new FileEntry(extractPath).TryCreateDirectory())
							{
								Fail(113, "Failed to create necessary directories.");
							}
						}
					}
				}
				else
				{
					// This is the base class's overload, fed by the reader's entry stream. Status
					// is applied afterwards only when the write succeeded and the path is
					// non-empty.
					bool written = WriteEntry(((TarEntry)Entries.GetAt(c)).GetSourcePath(), ((TarEntry)Entries.GetAt(c)).GetValue(), EntryWriter.OpenEntryStream(c), EntryWriter.GetEntry(c).GetLastModified(), c);
					if (written && !kb && kf && !EncodingGuard.CompareStrings<string, string>(((TarEntry)Entries.GetAt(c)).GetSourcePath(), "", 119, '~'))
					{
						o(new FileEntry(PathHelper.F<string, string>(BaseDirectory, ((TarEntry)Entries.GetAt(c)).GetSourcePath(), 805, 834)), ((TarEntry)Entries.GetAt(c)).GetStatus());
					}
				}
			}
			catch (IOException ex)
			{
				RethrowAsArchiveError(ex);
			}
			catch (ZipException ex)
			{
				// On error 105, the handler may supply a new password in array[0]; it is stored as
				// the label, given to the reader, and extraction is tried again. This repeats
				// while error 105 recurs and a value is supplied.
				if (ex.ErrorCode() == 105)
				{
					string[] array = new string[1];
					array[0] = "";
					NotifyProgress(c, array);
					if (Bzip2Decoder.l<string>(array[0], 594, 513) == 0)
					{
						throw ex;
					}
					((TarEntry)Entries.GetValueAt(c)).SetLabel(array[0]);
					BeforeEntry(c);
					ProcessEntry(c);
				}
				else
				{
					throw ex;
				}
			}
		}

		protected internal override void Process()
		{
			if (EntryWriter != null)
			{
				DisposeWriter();
			}
		}

		/// <summary>
		/// After reset, the writer state reads as closed, so the next Prepare builds a new writer.
		/// </summary>
		public override void ResetState()
		{
			base.ResetState();
			this.SetPassword2("");
			SetTempFolder("");
			SetForceOverwrite(false);
			timestamp = 0L;
			readerState.Count = WriterClosed;
		}

		public void NotifyProgress(int c, string[] names)
		{
			// Handlers that do not implement IExtendedCallbacks leave names unchanged.
			if (((ZipTaskBase)this).ProgressHandler != null && ((ZipTaskBase)this).ProgressHandler is IExtendedCallbacks)
			{
				((IExtendedCallbacks)((ZipTaskBase)this).ProgressHandler).ReportNames(c, names);
			}
		}
	}
}
