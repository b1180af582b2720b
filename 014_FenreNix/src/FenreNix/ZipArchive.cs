/*
 * Reads, creates, appends to and rewrites zip archives on top of ArchiveExtractor, holding each
 * archive member as a TarEntry in the shared Entries list. Open builds archiveWriter from an input
 * stream, the in-memory buffer in Offset, or the file at ArchivePath, and LoadEntries copies every
 * header into Entries. Save picks an output codec and hands each selected entry to WriteEntry.
 * WriteEntry then calls CompressEntry, which fills a ZipEntryOptions2 header and pumps the source
 * bytes through the codec. WaitRemaining appends, and DeleteEntries and UpdateEntries rewrite the
 * archive through archiveWriter. Most public operations first reject a busy component, and all of
 * them move the base State field between 0, 1 and 2.
 */
using System;
using System.IO;
using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// Implements IBlockWriter so that a SecureStream created in Save can hand written blocks back
	/// to this object through WriteBlock.
	/// </summary>
	internal class ZipArchive : ArchiveExtractor, IBlockWriter
	{

		// // // // //    CONSTANTS    // // // // //

		public const int MethodStore = 0;
		public const int MethodShrink = 1;
		public const int MethodDeflate = 0;
		public const int MethodBzip2 = 2;

		// // // // //   PRIVATES   // // // // //

		private const int StateClosed = 0;
		private const int StateOpened = 1;
		private const int StateWriting = 2;

		/// <summary>
		/// Parsed archive created by Open or WaitRemaining and released by FinishWriter. Flush,
		/// Commit, PrepareEntry, ExtractEntry and FinishWriter dereference it without a null check,
		/// so Open must have run first.
		/// </summary>
		protected internal ZipArchiveFile archiveWriter;
		/// <summary>
		/// Archive-level comment text. LoadEntries sets it from the file, Save writes it through
		/// the output stream's SetName, and GetFileName and SetFileName read and write it.
		/// </summary>
		protected internal string archiveComment;
		internal bool markAsText;
		/// <summary>
		/// Archive-wide password, where "" means none. CompressEntry prefers it over any per-entry
		/// password, and SetComment and LoadEntries copy it into each entry's link name.
		/// </summary>
		internal string Password;
		internal bool IgnoreVersion;
		internal bool UseFileModifiedByte;
		internal bool useTextEncoding;
		internal bool streamingEncryption;
		/// <summary>
		/// Selects both the header method ID in CompressEntry and the encoder in CreateCompressor:
		/// 0 is deflate, 1 is PPMd, 2 is bzip2. Any other value sets no method in the header and
		/// falls back to a DeflateEncoder.
		/// </summary>
		private int compressionMethod;
		/// <summary>
		/// Holds four settings: Ticks is the starting offset passed to the output stream in Save,
		/// IsValid is the "InheritPermissions" flag, Offset is the PPMd sub-allocation size, and
		/// Index is the archive-wide AES strength used when Password is set.
		/// </summary>
		private PublicKeyInfoHandler.TimeFields options;

		/// <summary>
		/// Called back by the SecureStream that Save creates with this object as block writer. Each
		/// written block is forwarded to ReportProgress together with the current archive path and
		/// running byte count.
		/// </summary>
		public void WriteBlock(byte[] buffer, int offset, int length)
		{
			ReportProgress(buffer, length, ArchivePath, BytesProcessed);
		}

		// // // // //    GETTERS / SETTERS    // // // // //

		public void SetStartingOffset(long value) {options.Ticks=value;}  

		public long GetWriteToFile() {return options.Ticks;}

		public bool Close() {return options.IsValid;}  

		public void SetFileModifiedByte(bool value) {options.IsValid=value;}

		internal bool IsEncrypted() {return Aborted;}  

		public string IsMono() {return (string) Password;}

		/// <summary>
		/// A null value becomes "". The value is stored as Password and pushed into the link name
		/// of every entry now in the list, which PrepareEntry and CompressEntry read as that
		/// entry's password.
		/// </summary>
		public virtual void SetComment(string value)
		{
			Password = (value == null ? "" : value);
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				((TarEntry)Entries.ValueAt(index)).SetLinkName((string)(Password));
			}
		}
 
		public int UpdateLastTick() {return compressionMethod;}

		public void SetCompressionMethod(int value) { compressionMethod = value; }

		public int ThrowPending() {return options.Offset;}

		public void SetSubAllocSize(int value) {options.Offset=value;}

		/// <summary>
		/// Model order and sub-allocation size feed the PpmdEncoderStream built in
		/// CreateCompressor.
		/// </summary>
		public int GetSyncRoot() {return base.ModelOrder;}

		public void SetMaximumModelOrder(int value) {base.ModelOrder=value;}

		public int GetArchivePath() {return options.Index;}

		public void SetCompressionLevel2(int value) {options.Index=value;}

		/// <summary>
		/// Used by WaitRemaining to give the appended archive the current comment.
		/// </summary>
		public string GetFileName() {return (object) archiveComment as string;}

		public void SetFileName(string value)
		{
			if (value == null) {value = "";}
			archiveComment = value;
		}

		public TrackedArrayList GetEntries() {
			return (TrackedArrayList)(object)Entries;
		}

		// // // // //    PUBLICS   // // // // //

		protected internal override void ResetEntries()
		{
			// Appends one fresh ZipEntryOptions instead of clearing the list. LoadEntries calls it
			// once per header, so the item at index i is always the one just added.
			CollectionHelper.AddItem<ArrayList, object>(Entries, new ZipEntryOptions(), 181, 198);
		}

		/// <summary>
		/// An empty password yields an empty array. Otherwise the password is encoded with
		/// EncodingName when one is set, or with the default encoding when it is not. PrepareEntry
		/// passes the bytes to archiveWriter.
		/// </summary>
		private byte[] GetPasswordBytes(string password)
		{
			if (!StringMatcher.StringEquals<string, string>(password, "", '˲', '˦')) {
				if (!StringMatcher.StringEquals<string, string>(EncodingName, "", '̗', '̃')) {
					return ((byte[])(PemConverter.EncodeWithName(password, EncodingName)));
				} else {
					return ((byte[])(PemConverter.EncodeDefault(password)));
				}
			} else {
				return new byte[0];
			}
		}

		/// <summary>
		/// markAsText is passed to each new header's SetUsesUtf8 in CompressEntry.
		/// </summary>
		public void SetMarkAsText(bool value) {markAsText = value;}

		public bool RaiseInterrupted() {return markAsText;}

		/// <summary>
		/// useTextEncoding is the "enablestreamingencryption" setting. Save refuses to stream an
		/// encrypted archive only while it is false.
		/// </summary>
		public void SetUseTextEncoding(bool value) {useTextEncoding = value;}

		public bool GetMasterThread() {return useTextEncoding;}

		/// <summary>
		/// Stores the flag and copies it to every current entry's enabled flag. WriteEntry passes
		/// that flag to CompressEntry as uniqueKeys.
		/// </summary>
		public void SetAesGenerateUniqueKeys(bool value)
		{
			streamingEncryption = value;
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				((TarEntry)Entries.ValueAt(index)).SetEnabled(value);
			}
		}

		public bool IsSynchronizeEvents() {return streamingEncryption;}


		// // // // //    OVERRIDES    // // // // //

		public override void SetArchivePath(string path)
		{
			// Clearing Offset after setting a path makes Open read the file rather than a
			// previously supplied in-memory buffer.
			base.SetArchivePath(path);
			Offset = null;
		}

		/// <summary>
		/// Rejects a busy component, ends any running operation, and then stores the buffer in
		/// Offset with an empty ArchivePath, so the next Open takes the in-memory branch. IO
		/// failures go through RethrowError.
		/// </summary>
		public void WriteArchiveBuffer(byte[] buffer)
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			try
			{
				base.IsSynchronizeEvents();
				((ArchiveCompressor)this).FinishOperation();
				Offset = buffer;
				ArchivePath = "";
			}
			catch (System.IO.IOException ex)
			{
				RethrowError(ex);
			}
		}

		public void WriteArchiveSegment(byte[] buffer, int offset, int length)
		{
			// Copies the requested slice first, so later changes to the caller's array after this
			// call do not reach Offset.
			WriteArchiveBuffer(PemConverter.SafeSubArray(buffer, offset, length));
		}

		/// <summary>
		/// Handles one named setting. When GetFlag is true the current value is returned as text by
		/// concatenating it to ""; otherwise the entry's text is parsed, stored, and "" is
		/// returned. Unknown names go to the base class. For example, reading "CompressionMethod"
		/// while compressionMethod is 1 returns "1".
		/// </summary>
		protected internal override string GetConfigValue(ConfigEntry entry)
		{
			object content;
			if (entry.Matches("StartingOffset"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)GetWriteToFile(), 243, 222);
				}
				SetStartingOffset(entry.ParseLong());
			}
			else if (entry.Matches("markastext"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)RaiseInterrupted(), 120, 85);
				}
				SetMarkAsText(entry.ParseBool());
			}
			else if (entry.Matches("writetoprogressevent"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)IsStreaming(), 132, 169);
				}
				((ArchiveCompressor)this).BoolToString(entry.ParseBool());
			}
			else if (entry.Matches("enablestreamingencryption"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)GetMasterThread(), 482, 463);
				}
				// This setting is kept in useTextEncoding, not in streamingEncryption.
				SetUseTextEncoding(entry.ParseBool());
			}
			else if (entry.Matches("aesgenerateuniquekeys"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)IsSynchronizeEvents(), 943, 898);
				}
				SetAesGenerateUniqueKeys(entry.ParseBool());
			}
			else if (entry.Matches("ignoreversion"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)IgnoreVersion, 548, 521);
				}
				IgnoreVersion = entry.ParseBool();
			}
			else if (entry.Matches("Files.CompressionLevel"))
			{
				// The read is taken only for an index below the entry count. GroupId holds the
				// per-entry compression level that WriteEntry passes to CompressEntry.
				if (entry.GetFlag() && entry.GetIndex() < Entries.CountItems())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)((ZipEntryOptions)Entries.ValueAt(entry.GetIndex())).GetGroupId(), 832, 877);
				}
				((ZipEntryOptions)Entries.ValueAt(entry.GetIndex())).SetGroupId(entry.ParseInt());
			}
			else if (entry.Matches("Files.Salt"))
			{
				if (entry.GetFlag() && entry.GetIndex() < Entries.CountItems())
				{
					// Salt bytes round-trip as text. Reading encodes the stored bytes with
					// EncodeToBytes(8, …) and decodes them to a string, and writing reverses both
					// steps. The stored bytes reach CompressEntry as salt.
					content = ((ZipEntryOptions)Entries.ValueAt(entry.GetIndex())).GetContent();
					return (string)(object)PemConverter.DecodeAll(PemConverter.EncodeToBytes(8, (byte[])content));
				}
				content = PemConverter.EncodeBytes(8, PemConverter.EncodePlatformDefault(entry.GetValueText()));
				((ZipEntryOptions)Entries.ValueAt(entry.GetIndex())).SetContent(content as byte[]);
			}
			else if (entry.Matches("UseFileModifiedByte"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)UseFileModifiedByte, 109, 64);
				}
				UseFileModifiedByte = entry.ParseBool();
			}
			else if (entry.Matches("InheritPermissions"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)options.IsValid, 921, 948);
				}
				// Shares options.IsValid with Close and SetFileModifiedByte.
				options.IsValid = entry.ParseBool();
			}
			else if (entry.Matches("CompressionMethod"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)this.UpdateLastTick(), 543, 562);
				}
				SetCompressionMethod(entry.ParseInt());
			}
			else if (entry.Matches("SubAllocSize"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)ThrowPending(), 628, 601);
				}
				SetSubAllocSize(entry.ParseInt());
			}
			else if (entry.Matches("MaximumModelOrder"))
			{
				if (entry.GetFlag())
				{
					return (string)(object)EntryContext.Concat<object, object>("", (object)GetSyncRoot(), 290, 271);
				}
				SetMaximumModelOrder(entry.ParseInt());
			}
			else if (entry.Matches("BlockSize"))
			{
				if (entry.GetFlag())
				{
					return string.Concat((object)"", (object)base.BlockSize);
				}
				// BlockSize is only read by the bzip2 encoder in CreateCompressor.
				base.BlockSize = entry.ParseInt();
			}
			else
			{
				return base.GetConfigValue(entry);
			}
			return "";
		}

		/// <summary>
		/// Sets the defaults: no buffer, empty comment and password, all flags off, starting offset
		/// 0, deflate, sub-allocation 64, model order 16, block size 9. The callback is kept only
		/// when it implements IBatchSink; otherwise Callback is left as the base constructor set
		/// it.
		/// </summary>
		public ZipArchive(object callback, object syncRoot) : base(syncRoot)
		{
			Offset = null;
			archiveComment = "";
			markAsText = false;
			useTextEncoding = false;
			streamingEncryption = false;
			IgnoreVersion = false;
			UseFileModifiedByte = false;
			bool isSink;
			bool inherit = false;
			options.IsValid=inherit;
			Password = "";
			int blockCount = 0;
			options.Index=blockCount;
			long startingOffset = 0L;
			options.Ticks=startingOffset;
			compressionMethod = 0;
			int subAllocSize = 64;
			options.Offset=subAllocSize;
			base.ModelOrder = 16;
			base.BlockSize = 9;
			isSink = (callback is IBatchSink);
			if (isSink) {
				Callback = (IBatchSink) callback;
			}
		}

		// // // // //    PRIVATES   // // // // //

		private long ComputeChecksum(string path, ByteSink input)
		{
			ByteSink reader; object buffer; int count; object checksum; long total;
			long result; bool noInput;
			noInput = (input == null);
			if (noInput) {
				reader = new DeflateReader(path);
				buffer = new byte[ArchiveCompressor.BufferSize];
				count = 0;
				checksum = new ChecksumState();
				while ((count = ((DeflateReader)(reader as ByteSink)).Read(((byte[])(buffer)), 0, ArchiveCompressor.BufferSize)) != -1) {
					((ChecksumState)(checksum))
						.Write(((byte[])(buffer)), 0, count);
				}
				((DeflateReader)(reader)).Close();
				result = ((ChecksumState)(checksum)).GetLength();
			} else {
				// A supplied stream is read to its end and then moved back by the byte count. For
				// example, reads of 4096, 4096 and 100 bytes give total 8292 and Seek(-8292), so
				// CompressEntry can read the same data again.
				total = 0L;
				buffer = new byte[ArchiveCompressor.BufferSize];
				count = 0;
				checksum = new ChecksumState();
				while ((count = input.Read(((byte[])(buffer)), 0, ArchiveCompressor.BufferSize)) != -1) {
					total += (long)(count);
					((ChecksumState)(checksum))
						.Write(((byte[])(buffer)), 0, count);
				}
				input.Seek(-total);
				noInput = !(input.CanSeek());
				if (noInput) {
					throw new CodecException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
				}
				result = ((ChecksumState)(checksum)).GetLength();
			}
			return ((long)(result));
		}

		/// <summary>
		/// Builds the header for one entry and streams its data through codec. It returns null if
		/// the operation is aborted midway, so callers test Aborted before using the result.
		/// </summary>
		public ZipEntryOptions2 CompressEntry(string entryName, string filePath, int flags, string label, ByteSink input, long lastWriteTicks, IStreamCodec codec, int aesStrength, string password, bool uniqueKeys, int level, byte[] salt)
		{
			bool reportProgress;
			// SecureStream codecs report progress through WriteBlock. Only SecureChannel and
			// FileBackedStream targets need progress reported from this loop.
			reportProgress = ((codec as SecureChannel) != null || (codec as FileBackedStream) != null);
			object header = new ZipEntryOptions2(entryName);
			object buffer;
			int count;
			if (input != null) {
				((ZipEntryOptions2)(header)).SetLastWriteTicks(lastWriteTicks);
			} else {
				((ZipEntryOptions2)(header)).SetLastWriteTicks(new FileHandle(filePath).GetLastWriteTicks());
			}
			((ZipEntryOptions2)(header)).SetGeneralFlags(flags);
			((ZipEntryOptions2)(header)).SetLabel(label);
			((ZipEntryOptions2)(header)).SetUsesUtf8(RaiseInterrupted());
			// A directory gets method 0, version-needed 10 and zero offsets, and is registered
			// with the codec without any data being read.
			if (IsDirectory(filePath))
			{
				((ZipEntryOptions2)(header)).SetCompressionMethod(0);
				((ZipEntryOptions2)(header)).SetVersionNeeded(10);
				((ZipEntryOptions2)(header)).SetDataOffset(0L);
				((ZipEntryOptions2)(header)).SetCheckpoint(0L);
				codec.SetTarget((ZipEntryOptions2)(header));
			}
			else
			{
				// A negative level means "use the component's CompressionLevel". Level 0 stores
				// the data with method 0 regardless of compressionMethod.
				if (level < 0)
				{
					level = CompressionLevel;
				}
				((ZipEntryOptions2)(header)).SetBufferSize(level);
				if (level == 0)
				{
					((ZipEntryOptions2)(header)).SetCompressionMethod(0);
					((ZipEntryOptions2)(header)).SetVersionNeeded(10);
				}
				else
				{
					switch (compressionMethod)
					{
						// 8, 98 and 12 are the standard zip method IDs for deflate, PPMd and
						// bzip2. Only deflate also passes the level to the codec.
						case 0: // deflate
							((ZipEntryOptions2)(header)).SetCompressionMethod(8);
							codec.SetCapacity(level);
							break;

						case 1: // PPMd
							((ZipEntryOptions2)(header)).SetCompressionMethod(98);
							break;

						case 2: // bzip2
							((ZipEntryOptions2)(header)).SetCompressionMethod(12);
							break;
					}
				}
				// The entry is encrypted when either the archive Password or the entry password is
				// non-empty. When Password is set it overrides the entry's password, unique-key
				// flag and AES strength, which then come from streamingEncryption and
				// options.Index.
				if (!(StringMatcher.StringEquals<string, string>(Password, "", 'ɖ', 'ɂ') && StringMatcher.StringEquals<string, string>(password, "", 'Ǡ', 'Ǵ')))
				{
					((ZipEntryOptions2)(header)).SetSaltText(EncodingName);
					((ZipEntryOptions2)(header)).SetPasswordText((StringMatcher.StringEquals<string, string>(Password, "", '˱', '˥') ? password : Password)); 
					((ZipEntryOptions2)(header)).SetStreamed(true);
					((ZipEntryOptions2)(header)).SetIsSealed((StringMatcher.StringEquals<string, string>(Password, "", 'ʄ', 'ʐ') ? uniqueKeys : streamingEncryption));
					((ZipEntryOptions2)(header)).SetRawBuffer(salt);
					aesStrength = (StringMatcher.StringEquals<string, string>(Password, "", '͟', '͋') ? aesStrength : options.Index);
					// Strength 0 takes the non-AES path. Unless UseFileModifiedByte is set, the
					// whole source is read once in advance by ComputeChecksum and the result is
					// stored in the header.
					if (aesStrength == 0)
					{
						if (UseFileModifiedByte == false)
						{
							((ZipEntryOptions2)(header)).SetTimeoutTicks(ComputeChecksum(filePath, input));
						} else
						{
							((ZipEntryOptions2)(header)).SetUseZip64(true);
						}
					} else 
					{
						((ZipEntryOptions2)(header)).EnableAes(aesStrength);
					}		
				}
				// A supplied stream longer than Zip64OffsetThreshold marks the header through
				// SetEncrypted(true). Otherwise the file at filePath is measured against the same
				// threshold.
				if (input != null && input.GetLength() > ZipConstants.Zip64OffsetThreshold)
				{
					((ZipEntryOptions2)(header)).SetEncrypted(true);
				}
				else 
				if (new FileHandle(filePath).Length > ZipConstants.Zip64OffsetThreshold)
				{
					((ZipEntryOptions2)(header)).SetEncrypted(true);
				}
				codec.SetTarget((ZipEntryOptions2)(header));

				// With no caller stream the file is opened here. The finally block closes the
				// source, whichever of the two it is, even when the codec throws.
				if (input == null)
				{
					input = new DeflateReader(filePath);
				}
				buffer = new byte[ArchiveCompressor.BufferSize];
				count = 0;
				try
				{
					// Stops on -1 or as soon as Aborted is set. Each chunk is added to
					// BytesProcessed before it is written, and WaitTimeout(0) runs between chunks.
					while ((count = input.Read(((byte[])(buffer)), 0, ArchiveCompressor.BufferSize)) != -1 && (Aborted == false))
					{
						BytesProcessed += count;
						if (reportProgress)
						{
							ReportProgress((byte[])(null), 0, ArchivePath, BytesProcessed);
						}
						codec.WriteData(((byte[])(buffer)), 0, count);
						WaitTimeout(0);
					}
				}
				finally
				{
					input.Close();
				}
				if (Aborted)
				{
					return null;
				}
				// codec.Open is reached only after every chunk has been written without an abort.
				codec.Open();
			}
			return (ZipEntryOptions2)(header);
		}

		/// <summary>
		/// Writes entry index through codec. The one-element bool array works as an out flag that
		/// ReportFailure may set to skip the entry.
		/// </summary>
		protected internal virtual void WriteEntry(int index, IStreamCodec codec)
		{
			object skip; int attributes, flags; object header;
			object result = new bool[1];
			((bool[])(result))[0] = IsSkipped(((TarEntry)Entries.ItemAt(index)).GetFullPath(), index);
			skip = (bool[])(result);
			base.ReportFailure(index, (bool[])(skip));
			if (((bool[])(skip))[0])
			{
				return;
			}
			bool hasSource;
			// Only an entry with no source stream whose path is a directory has its attributes
			// read from disk into UserId, which then becomes the header's general flags.
			if (((TarEntry)Entries.ItemAt(index)).GetParent() == null)
			{
				hasSource = !IsDirectory(((TarEntry)Entries.ItemAt(index)).GetFullPath());
			} else
			{
				hasSource = true;
			}
			if (!hasSource)
			{
				attributes = ReadEntryAttributes(new FileHandle(((TarEntry)Entries.ItemAt(index)).GetFullPath()), true);
				((TarEntry)Entries.ItemAt(index)).SetUserId(attributes);
			}
			flags = ((TarEntry)Entries.ItemAt(index)).GetUserId();
			// Maps entry fields onto CompressEntry's parameters: Parent is the source stream, Size
			// is converted to the timestamp, EntryType is the AES strength, LinkName is the
			// password, IsEnabled is uniqueKeys, GroupId is the level and Content is the salt.
			header = CompressEntry(((TarEntry)Entries.ItemAt(index)).GetEntryName(), ((TarEntry)Entries.ItemAt(index)).GetFullPath(), flags, ((TarEntry)Entries.ItemAt(index)).GetUserName(), ((TarEntry)Entries.ItemAt(index)).GetParent(), UnixTime.ToUnixTime(((TarEntry)Entries.ItemAt(index)).GetSize()), codec, ((TarEntry)Entries.ItemAt(index)).GetEntryType(), ((TarEntry)Entries.ItemAt(index)).GetLinkName(), ((TarEntry)Entries.ValueAt(index)).IsEnabled(), ((TarEntry)Entries.ValueAt(index)).GetGroupId(), ((TarEntry)Entries.ValueAt(index)).GetContent());
			// Values produced while writing are copied back into the entry, and NotifyStage runs
			// only for entries that finished.
			if (Aborted == false)
			{
				((TarEntry)Entries.ValueAt(index)).SetDataOffset(((ZipEntryOptions2)(header)).GetTimeoutTicks());
				((TarEntry)Entries.ItemAt(index)).SetTimestamp(((ZipEntryOptions2)(header)).GetDataOffset());
				((TarEntry)Entries.ItemAt(index)).SetCompressedSize(((ZipEntryOptions2)(header)).GetCheckpoint());
				this.NotifyStage(index);
			}
		}
		
		/// <summary>
		/// Linear scan of Entries by entry name that stops at the first match. WaitRemaining runs
		/// it on a loaded copy of the existing archive to find duplicates.
		/// </summary>
		public bool ContainsEntry(string name)
		{
			int index = 0;
			while (index < Entries.CountItems())
			{
				bool found;
				bool matches = StringMatcher.StringEquals<string, string>(((TarEntry)Entries.ItemAt(index)).GetEntryName(), name, 'Ǽ', 'Ǩ');
				if (matches) {
					found = true;
					return found;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Appends selected entries to an existing archive file. It throws if the component is
		/// busy, if an in-memory buffer or InputStream is set, if the path check fails, or if the
		/// file does not exist.
		/// </summary>
		public void WaitRemaining()
		{
			bool completed;
			IBlockWriter temp;
			object selected; int count, index; object entry;
			System.Array failed;
			int flags;
			bool check;
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			bool emptyBuffer;
			if (Offset != null)
			{
				emptyBuffer = Offset.Length == 0;
			} else
			{
				emptyBuffer = true;
			}
			if (!emptyBuffer)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
			else if (InputStream != null)
			{
				ThrowError(121, "Append not supported for streamed archives.");
			}
			else if (ConfigurationRecord.GetHeaderIndex<string>(ArchivePath, 744, 738) == 0)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
			else if (!new FileHandle(ArchivePath).Exists())
			{
				ThrowError(119, "A valid archive filename must be specified.");
			}
			completed = false;
			try
			{
				try
				{
					// A second ZipArchive with the same callback and settings loads the entries
					// already in the file, so names can be checked without replacing this object's
					// Entries.
					temp = new ZipArchive(Callback, new object());
					((ArchiveExtractor)((ZipArchive)temp)).ApplySetting(base.Close());
					((ZipArchive)(temp)).SetArchivePath(base.GetArchivePath());
					if (((ArchiveCompressor)this).EnsureMasterThread())
					{
						ThrowError(125, "Component is busy.");
					}
					bool changed;
					if (State == 1)
					{
						changed = archiveWriter.HasExternalChanges();
					} else
					{
						changed = true;
					}
					// Both branches open a new FileBackedStream on the file. When State is 1 and
					// the writer reports no external changes, the current writer is released
					// first.
					if (!changed)
					{
						FinishWriter();
						archiveWriter = new FileBackedStream(ArchivePath, CreateCompressor(), EncodingName, Callback);
						((ZipArchive)(temp)).LoadEntries(archiveWriter);
					}
					else
					{
						State = 1;
						archiveWriter = new FileBackedStream(ArchivePath, CreateCompressor(), EncodingName, Callback);
						((ZipArchive)(temp)).LoadEntries(archiveWriter);
					}
					selected = new bool[Entries.CountItems()];
					count = 0;
					for (index = 0; index < Entries.CountItems(); index++)
					{
						((bool[])(selected))[index] = false;
						// An entry is appended only if it is not filtered, not skipped and not
						// already in the archive. A duplicate name goes to ConfirmOrThrow with
						// code 133.
						if (!IsFiltered(index))
						{
							entry = (TarEntry)Entries.ItemAt(index);
							if (!IsSkipped(((TarEntry)(entry)).GetFullPath(), index))
							{
								if (!((ZipArchive)(temp)).ContainsEntry(((TarEntry)(entry)).GetEntryName()))
								{
									((bool[])(selected))[index] = true;
									count++;
								}
								else
								{
									ConfirmOrThrow("File already exists in the archive.", 133, index, ((TarEntry)(entry)).GetEntryName());
								}
							}
						}
					}
					if (count > 0)
					{
						((FileBackedStream)(archiveWriter)).SetName(GetFileName());
						// Existing file length plus TotalBytes over Zip64OffsetThreshold, or more
						// than 65534 entries in total, sets the writable flag on the writer. For
						// example, 65000 existing entries plus 600 new ones gives 65600.
						check = (new FileHandle(ArchivePath).Length + TotalBytes > ZipConstants.Zip64OffsetThreshold);
						if (check) {
							((FileBackedStream)(archiveWriter)).SetWritable(true);
						}
						check = (((ZipArchive)(temp)).Entries.CountItems() + count > 65534);
						if (check) {
							((FileBackedStream)(archiveWriter)).SetWritable(true);
						}
						State = 2;
						for (index = 0; index < Entries.CountItems(); index++)
						{
							if (((bool[])(selected))[index])
							{
								System.Array result = new bool[1];
								failed = (bool[])(result);
								base.ReportFailure(index, (bool[])(failed));
								if (((bool[])(failed))[0]) {
									continue;
								}
								entry = (TarEntry)Entries.ItemAt(index);
								flags = ((TarEntry)(entry)).GetUserId();
								CompressEntry(((TarEntry)(entry)).GetEntryName(), ((TarEntry)(entry)).GetFullPath(), flags, "", ((TarEntry)(entry)).GetParent(), UnixTime.ToUnixTime(((TarEntry)(entry)).GetSize()), (IStreamCodec)(FileBackedStream)(archiveWriter), ((TarEntry)(entry)).GetEntryType(), ((TarEntry)(entry)).GetLinkName(), ((TarEntry)(entry)).IsEnabled(), ((TarEntry)(entry)).GetGroupId(), ((TarEntry)(entry)).GetContent());
								if (Aborted == false)
								{
									this.NotifyStage(index);
								}
							}
						}
						// ReadShort finishes a complete append, and Close is used after an abort.
						if (Aborted == false)
						{
							((FileBackedStream)(archiveWriter)).ReadShort();
						}
						else
						{
							((FileBackedStream)(archiveWriter)).Close();
						}
					}
					// On success the writer is released and the archive is reopened to refresh
					// Entries, unless the operation was aborted. Aborted is cleared either way.
					FinishWriter();
					completed = true;
					State = 0;
					if (Aborted == false)
					{
						this.Open();
					}
					Aborted = false;
				}
				catch (System.IO.IOException ex)
				{
					RethrowError(ex);
				}
			}
			finally
			{
				// The finally block resets any State other than 1 to 0 and releases the writer if
				// the success path did not finish.
				check = (State == 1);
				if (check == false)
				{
					State = 0;
				}
				check = completed;
				if (check == false)
				{
					try
					{
						FinishWriter();
					}
					catch (System.IO.IOException ex)
					{
						RethrowError(ex);
					}
				}
			}
		}

		// // // // //   OPERATIONS    // // // // //

		public void DeleteEntries(string pattern)
		{
			// Removes every entry whose name matches pattern and does not match ExcludedFiles.
			// In-memory archives are rejected.
			object selected; int index;

			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			if (!(Offset == null || Offset.Length == 0))
			{
				ThrowError(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				// Open reloads Entries from disk, so the mask below is built against the archive
				// as it currently is.
				this.Open();
				archiveWriter.Refresh();
				State = 2;
				selected = new bool[Entries.CountItems()];
				index = 0;
				while (index < Entries.CountItems())
				{
					((bool[])(selected))[index] = (MatchesPattern(((TarEntry)Entries.ItemAt(index)).GetEntryName(), pattern, false) && !MatchesPattern(((TarEntry)Entries.ItemAt(index)).GetEntryName(), ExcludedFiles, false));

					index++;
				}
				archiveWriter.RemoveEntries((bool[])(selected), this);
				State = 1;
				if (Aborted == false)
				{
					this.Open();
				}
				Aborted = false;
			}
			catch (System.IO.IOException ex)
			{
				// An IO failure sets State to 0 before RethrowError. Any other failure leaves
				// State at 2, and the finally block then resets it to 0.
				State = 0;
				RethrowError(ex);
			}
			finally
			{
				if (State == 2)
				{
					State = 0;
				}
			}
		}

		/// <summary>
		/// Rewrites matching entries from their current sources, using the same selection rule and
		/// in-memory check as DeleteEntries.
		/// </summary>
		public void UpdateEntries(string pattern)
		{
			System.Collections.ArrayList copies;
			int index;
			System.Array selected;
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			if (!(Offset == null || Offset.Length == 0))
			{
				ThrowError(122, "Delete not supported for in-memory archives.");
			}
			try 
			{
				// Entries are copied before Open replaces the list with what is on disk, so
				// SaveEntries still sees the caller's source settings. An entry whose Clone throws
				// is kept as the original object.
				copies = new TrackedArrayList();

				index=0;
				while (index < Entries.CountItems())
				{
					try
					{
						CollectionHelper.AddItem<ArrayList, object>(((TrackedArrayList)(copies)), ((TarEntry)Entries.ValueAt(index)).Clone(), 870, 789);
					} 
					catch (System.Exception)
					{ 
						CollectionHelper.AddItem<ArrayList, object>(((TrackedArrayList)(copies)), (TarEntry)Entries.ValueAt(index), 698, 713);
					}

					index++;
				}
	
				this.Open();
				archiveWriter.Refresh();
				State = 2;
				selected = new bool[Entries.CountItems()];

				index = 0;
				while (index < Entries.CountItems())
				{
					((bool[])(selected))[index] = (MatchesPattern(((TarEntry)Entries.ItemAt(index)).GetEntryName(), pattern, false) && !MatchesPattern(((TarEntry)Entries.ItemAt(index)).GetEntryName(), ExcludedFiles, false));

					index++;
				}
				archiveWriter.SaveEntries((bool[])(selected), ((TrackedArrayList)(copies)), this);
				State = 1;
				if (Aborted == false)
				{
					this.Open();
				}

				Aborted = false;

			}
			catch (System.IO.IOException ex)
			{
				State = 0;
				RethrowError(ex);
			}
			finally
			{
				if (State == 2)
				{
					State = 0;
				}
			}
		}		

		/// <summary>
		/// Open reads InputStream before any buffer or path, and Save writes to Output before any
		/// file.
		/// </summary>
		public void SetInputStream(ByteSink stream){InputStream=stream;}

		public void SetOutputStream(ByteSink stream){Output=stream;}

		// // // // //   INTERNALS    // // // // //

		public CodecBase CreateCompressor()
		{
			object compressor;
			switch (compressionMethod)
			{
				case 0:
					compressor = new DeflateEncoder();
					break;
				case 1:
					compressor = new PpmdEncoderStream(GetSyncRoot(), ThrowPending());
					break;
				case 2:
					compressor = new CompressionEncoder(base.BlockSize);
					break;
				default:
					compressor = new DeflateEncoder();
					break;
			}
			object result = (CodecBase)(compressor);
			return (CodecBase)(result);
		}

		// // // // //    OVERRIDES    // // // // //

		public override void Save()
		{
			object stream = null;
			object archiveFile, compressor;
			int index;
			object typeName;
			object message;
			bool check;
			try
			{
				// Returns silently when RunOperation refuses to start. Otherwise State stays 2
				// while writing.
				if (RunOperation() == false)
				{
					return;
				}
				State = 2;

				// An empty ArchivePath means there is no target file.
				archiveFile = (StringMatcher.StringEquals<string, string>(ArchivePath, "", 'Ů', 'ź') ? null : new FileHandle(ArchivePath));
				compressor = CreateCompressor();

				// Chooses the output: Output when given, with this as block writer only when
				// Streaming. With no Output, streaming without a file gives a SecureStream over no
				// sink, fed only to WriteBlock. Streaming to a file uses a ByteWriter, and
				// non-streaming uses a read-write SecureChannel on the file.
				check = (((ArchiveCompressor)this).Streaming && Output != null);
				if (check)
				{
					stream = new SecureStream(Output, ((CodecBase)(compressor)), EncodingName, (IBlockWriter)this);
				}
				else
				{
					check = (Output != null);
					if (check)
					{
						stream = new SecureStream(Output, ((CodecBase)(compressor)), EncodingName, (IBlockWriter)null);
					}
					else
					{
						check = (((ArchiveCompressor)this).Streaming && archiveFile == null);
						if (check)
						{
							stream = new SecureStream((ByteSink)null, ((CodecBase)(compressor)), EncodingName, (IBlockWriter)this);
						}
						else
						{
							check = ((ArchiveCompressor)this).Streaming;
							if (check)
							{
								stream = new SecureStream((ByteSink)new ByteWriter((FileHandle)archiveFile), ((CodecBase)(compressor)), EncodingName, (IBlockWriter)this);
							}
							else
							{
								stream = new SecureChannel(new EntryContext((FileHandle)archiveFile, "rw"), ((CodecBase)(compressor)), EncodingName);
							}
						}
					}
				}
	
				((IStreamCodec)(stream)).SetPosition(GetWriteToFile());
				((IStreamCodec)(stream)).SetReadable(true);
				((IStreamCodec)(stream)).SetName(archiveComment);
				// Same thresholds as WaitRemaining, except that this check triggers already at
				// 65534 entries.
				check = (TotalBytes > ZipConstants.Zip64OffsetThreshold);
				if (check) {
					((IStreamCodec)(stream)).SetWritable(true);
				}
				check = !(Entries.CountItems() < 65534);
				if (check) {
					((IStreamCodec)(stream)).SetWritable(true);
				}
				// True when Password is set and the archive is being streamed or written to
				// Output. That combination is refused unless useTextEncoding is on.
				check = !(StringMatcher.StringEquals<string, string>(Password, "", 'ń', 'Ő') || (!((ArchiveCompressor)this).Streaming && Output == null));
				if (check)
				{
					check = useTextEncoding;
					if (check == false)
					{
						ThrowError(106, "Streaming not supported while encrypting zip files.");
					}
				}

				// Only entries marked in Selected are written, and the loop skips the rest once
				// Aborted is set.
				for (index = 0; index < Entries.CountItems(); index++)
				{
					check = (Selected[index] && Aborted == false);
					if (check)
					{
						WriteEntry(index, (IStreamCodec)(stream));
					}
				}
				check = (Aborted == false);
				if (check)
				{
					((IStreamCodec)(stream)).Close();
				}

				// A caller's Output stream is left open when CloseStreamAfterCompress is false.
				// Every other stream is closed through Close2.
				check = (Output != null && ((ArchiveCompressor)this).CloseStreamAfterCompress == false);
				if (check == false)
				{
					((IStreamCodec)(stream)).Close2();
				}
			}
			catch (System.Exception ex)
			{
				// On failure the stream is closed by the same rule, and errors from that close are
				// ignored so the original exception is what propagates.
				try
				{
					check = (Output != null && ((ArchiveCompressor)this).CloseStreamAfterCompress == false) || stream as IStreamCodec == null;
					if (check == false)
					{
						((IStreamCodec)(stream)).Close2();
					}
				} catch (System.Exception) {
				}
				State = 0;
				// IO errors go through RethrowError and CodecException passes through unchanged.
				// Anything else becomes a CodecException whose message includes the exception type
				// and its message.
				check = (ex is System.IO.IOException);
				if (check)
				{
					RethrowError(ex);
				}
				else
				{
					check = (ex is CodecException);
					if (check)
					{
						throw (CodecException)(ex);
					}
					typeName = SocketArchiveStream.GetMemberName<System.Reflection.MemberInfo>(RdnSequenceName.GetExceptionType<System.Exception>(ex, 'Ȳ', 636), 823, 868);
					message = WriteOnlyStream.ConcatStrings<string, string, string, string>("Unknown exception type (", (string)((typeName) as string), "): ", CodecException.GetMessage(ex), 606, 'Ș');
					throw new CodecException(ConnectionBase.ErrorCode700, ((string)(message)));
				}
			}
			// After an abort, the partly written file at ArchivePath is deleted, ignoring any
			// errors, and the component is Reset.
			State = 0;
			check = Aborted;
			if (check)
			{
				try {
					new FileHandle(ArchivePath).TryDelete();
				} catch (System.Exception) {
				}
				Reset();
			}
		}
		
		/// <summary>
		/// Clears Entries and rebuilds it with one entry per header, in the archive's order, so
		/// index i in Entries matches index i in archiveWriter.
		/// </summary>
		private void LoadEntries(ZipArchiveFile file)
		{
			CommandDispatcher.ClearCollection<ArrayList>(Entries, 'Ε', 'Ͻ');
			int index = 0;
			while (index < file.EntryCount)
			{
				object header = file.GetEntry(index);
				// Each new entry takes its names from the header's GetPassword value: the entry
				// name via StripDrive and the full path via NormalizePath, each passed through
				// ReplaceText.
				ResetEntries();
				((TarEntry)Entries.ItemAt(index)).SetSize((UnixTime.FromUnixTime((((ZipEntryOptions2)(header)).GetLastWriteTicks()))));
				((TarEntry)Entries.ItemAt(index)).SetEntryName(Adler32Checksum.ReplaceText<string>(StripDrive(((ZipEntryOptions2)(header)).GetPassword()), '\u00A0', 'á', 891, 817));
				((TarEntry)Entries.ItemAt(index)).SetFullPath(Adler32Checksum.ReplaceText<string>(NormalizePath(((ZipEntryOptions2)(header)).GetPassword()), '\u00A0', 'á', 927, 981));
				((TarEntry)Entries.ItemAt(index)).SetTimestamp(((ZipEntryOptions2)(header)).GetDataOffset());
				((TarEntry)Entries.ItemAt(index)).SetCompressedSize(((ZipEntryOptions2)(header)).GetCheckpoint());
				((TarEntry)Entries.ItemAt(index)).SetUserId(((ZipEntryOptions2)(header)).GetGeneralFlags());
				((TarEntry)Entries.ItemAt(index)).SetUserName(((ZipEntryOptions2)(header)).GetLabel());
				((TarEntry)Entries.ItemAt(index)).SetLinkName(((string)(Password)));
				((TarEntry)Entries.ItemAt(index)).SetLocked(((ZipEntryOptions2)(header)).IsStreamed());
				((TarEntry)Entries.ItemAt(index)).SetDataOffset((((ZipEntryOptions2)(header)).GetTimeoutTicks()));
				((TarEntry)Entries.ItemAt(index)).SetEntryType(((ZipEntryOptions2)(header)).IsKeyed() ? ((ZipEntryOptions2)(header)).GetAesStrength() : 0);
				// The entry type gets the AES strength only for headers with IsKeyed set, and 0
				// for all others.
				index++;
			}
			archiveComment = file.Comment;
		}

		/// <summary>
		/// Loads the archive: it releases any earlier writer, then reads InputStream, else the
		/// buffer in Offset, else the file at ArchivePath. An empty path gives error 119.
		/// </summary>
		public override void Open()
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			State = 1;
			try
			{
				if (archiveWriter != null)
				{
					FinishWriter();
				}
				if (InputStream != null)
				{
					archiveWriter = new ZipArchiveFile(InputStream, EncodingName, Callback, IgnoreVersion);
				}
				else
				{
					bool hasBuffer = (Offset != null && Offset.Length != 0);
					if (!hasBuffer)
					{
						if (StringMatcher.StringEquals<string, string>(ArchivePath, "", 'Ĝ', 'Ĉ'))
						{
							ThrowError(119, "A valid archive filename must be specified.");
						}
						archiveWriter = new ZipArchiveFile(ArchivePath, EncodingName, Callback, IgnoreVersion);
					}
					else
					{
						archiveWriter = new ZipArchiveFile(Offset, EncodingName, Callback, IgnoreVersion);
					}
				}
				LoadEntries(archiveWriter);
				archiveWriter.MarkSaved();
			} catch (System.Exception ex)
			{
				// On any failure Entries is emptied and the running operation is ended before the
				// exception is rethrown.
				CommandDispatcher.ClearCollection<ArrayList>(Entries, 'ʬ', '˄');
				((ArchiveCompressor)this).FinishOperation();
				RethrowError(ex);
			}
		}

		/// <summary>
		/// Sets the entry's password on archiveWriter only when it is non-empty. An entry without
		/// one keeps whatever password the writer already holds.
		/// </summary>
		protected internal override void PrepareEntry(int index)
		{
			string password = ((TarEntry)(Entries.ValueAt(index))).GetLinkName();
			if (!StringMatcher.StringEquals<string, string>(password, "", '͓', '͇'))
			{
				archiveWriter.SetPassword(GetPasswordBytes(password));
			}
		}

		protected internal override void Flush()
		{
			archiveWriter.Refresh();
		}

		protected internal override void Commit()
		{
			archiveWriter.MarkSaved();
		}

		protected internal void FinishWriter()
		{
			archiveWriter.Reset();
		}

		/// <summary>
		/// Extracts one entry. Headers with flag value 16 are treated as directories and created
		/// under ExtractPath when the path check passes and WriteToFile is set; a failed creation
		/// gives error 113.
		/// </summary>
		protected internal override void ExtractEntry(int index)
		{
			object header; string directory;
			bool extracted;
			try
			{
				header = archiveWriter.GetEntry(index);
				if ((((ZipEntryOptions2)(header)).GetGeneralFlags() & 16) != 0)
				{
					if (ConfigurationRecord.GetHeaderIndex<string>(((TarEntry)Entries.ItemAt(index)).GetFullPath(), 691, 697) > 0 && WriteToFile)
					{
						directory = MessageFormat.Join<string, string>(base.ExtractPath, ((TarEntry)Entries.ItemAt(index)).GetFullPath(), 'Ǎ', 'Ǚ');
						if (!new FileHandle(directory).Exists())
						{
							if (!new FileHandle(directory).TryAccess())
							{
								ThrowError(113, "Failed to create necessary directories.");
							}
						}	
					}
				}
				else
				{
					// After a file is extracted to disk without an abort, the attributes stored in
					// UserId are applied to it.
					extracted = ExtractFile(((TarEntry)Entries.ItemAt(index)).GetFullPath(), ((TarEntry)Entries.ItemAt(index)).GetEntryName(), archiveWriter.OpenEntryStream(index), archiveWriter.GetEntry(index).GetLastWriteTicks(), index);

					if (extracted && Aborted == false && WriteToFile && StringMatcher.StringEquals<string, string>(((TarEntry)Entries.ItemAt(index)).GetFullPath(), "", 'ͫ', 'Ϳ') == false)
					{
						SetFileAttributes(new FileHandle(MessageFormat.Join<string, string>(base.ExtractPath, ((TarEntry)Entries.ItemAt(index)).GetFullPath(), 'I', ']')), ((TarEntry)Entries.ItemAt(index)).GetUserId());
					}
				}
			}
			catch (System.IO.IOException ex)
			{
				RethrowError(ex);
			}
			catch (CodecException ex)
			{
				// For code 105 the callback is asked for a new password through SetEntryNames. If
				// it returns one, it is stored as the entry's link name and the extraction is
				// retried. The retry repeats for as long as the callback keeps answering and the
				// error recurs.
				if (ex.GetCode() == 105)
				{
					object names = new string[1];
					((string[])(names))[0] = "";
					SetEntryNames(index, (string[])(names));
					if (ConfigurationRecord.GetHeaderIndex<string>(((string[])(names))[0], 868, 878) == 0)
					{
						throw ex;
					}
					((TarEntry)Entries.ValueAt(index)).SetLinkName(((string[])(names))[0]);
					PrepareEntry(index);
					this.ExtractEntry(index);
				} else {
					throw ex;
				}
			}
		}

		protected internal override void Process()
		{
			// Unlike FinishWriter's other callers, this one tolerates a missing writer.
			bool hasWriter = archiveWriter != null;
			if (hasWriter) {
				FinishWriter();
			}
		}

		/// <summary>
		/// After the base reset, clears the password on the archive and on every entry, and resets
		/// the comment, markAsText and the starting offset.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SetComment("");
			SetFileName("");
			SetMarkAsText(false);
			options.Ticks=0L;
		}

		/// <summary>
		/// Only an IBatchSink callback is asked, and it fills names in place. ExtractEntry reads
		/// names[0] after the call.
		/// </summary>
		public void SetEntryNames(int index, string[] names)
		{
			if (Callback != null && (Callback as IBatchSink) != null) {
				((IBatchSink)(Callback)).SendBatch(index, names);
			}
		}

		/// <summary>
		/// Both arguments are cast to Array, so a non-array argument throws InvalidCastException
		/// before any element is copied.
		/// </summary>
		internal static void M<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class {
			Array.Copy((Array) (object) source, sourceIndex, (Array) (object) destination, destinationIndex, length);
		}

		internal static void CopyArray<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class {
			M(source, sourceIndex, destination, destinationIndex, length, key1, key2);
		}
	}
}
