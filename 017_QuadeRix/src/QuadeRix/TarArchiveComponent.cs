/*
 * Reads, builds, appends to and deletes from tar archives, which may be plain files, caller
 * streams, or archives compressed with gzip or (through isLocked) bzip2. Opening an archive runs
 * BeginOperation, then ReadHeaders and ReadHeader, which walk the 512-byte header blocks into
 * Entries and mirror them into items. Compressed archives are first decompressed to a temp file.
 * Prepare writes every selected item through WriteItem into the chosen output stream. AppendFile
 * and DeleteEntries rewrite a plain archive in place. The flags tempArchiveReady, streamClosed and
 * closedTimestamp, reset by ThrowUnspecifiedError, decide whether a later operation can reuse the
 * parsed headers or must parse again.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix {
	/// <summary>
	/// Also acts as a progress and chunk sink for the gzip and bzip2 helpers, so their compressed
	/// output and progress come back through WriteChunk and ReportProgress.
	/// </summary>
	internal class TarArchiveComponent : QuadeRix.ArchiveExtractorBase, QuadeRix.IChunkWriter2, QuadeRix.ILongSink, QuadeRix.ILongListener {
		/// <summary>
		/// ASCII '0'; together with DigitSeven ('7') it bounds the digits ReadOctal accepts.
		/// </summary>
		private const int DigitZero = 48;
		private const int DigitSeven = 55;
		private const int SpaceChar = 32;
		/// <summary>
		/// Entries, including the header, start on multiples of this size, and data is padded with
		/// zero bytes up to the next multiple.
		/// </summary>
		private const int TarBlockSize = 512;
		private const int HeaderSize = 512;
		/// <summary>
		/// The tar name and link fields are 100 bytes wide; the limit of 99 leaves room for a
		/// terminating NUL.
		/// </summary>
		private const int MaxNameLength = 99;
		/// <summary>
		/// These offsets follow the standard tar header layout: mode at 100, size at 124, mtime at
		/// 136, checksum at 148, type flag at 156.
		/// </summary>
		private const int ModeOffset = 100;
		private const int SizeOffset = 124;
		private const int MtimeOffset = 136;
		private const int ChecksumOffset = 148;
		private const int TypeFlagOffset = 156;
		private const int SizeFieldLength = 12;
		private const int MtimeFieldLength = 12;
		private const int ChecksumFieldLength = 8;
		/// <summary>
		/// Positioned reader over the decompressed temp file, the archive file or InputSource;
		/// BeginOperation, ReadHeaders, AppendFile and DeleteEntries replace it.
		/// </summary>
		internal QuadeRix.DataInputReader TarStream;
		/// <summary>
		/// Parsed headers in archive order, index-aligned with items after ReadHeaders; ProcessItem
		/// and DeleteEntries look them up by that index.
		/// </summary>
		internal QuadeRix.ElementList Entries;
		/// <summary>
		/// Set through SetWriteToFile; when true the archive is treated as gzip-compressed.
		/// </summary>
		private bool useGzip;
		/// <summary>
		/// True after EndOperation on a compressed archive, meaning the decompressed temp file and
		/// its headers can be reused without decompressing again.
		/// </summary>
		private bool tempArchiveReady;
		private bool setFilePermissions;
		internal string TempFileName;
		private string tempPath;
		/// <summary>
		/// streamClosed and closedTimestamp record that EndOperation released a plain archive file
		/// and that file's modification time, so BeginOperation and HasArchiveChanged can skip
		/// reparsing an unchanged file.
		/// </summary>
		private bool streamClosed;
		private long closedTimestamp;
		/// <summary>
		/// Count of zero bytes written after the last entry; the default 1024 is two tar blocks,
		/// the end-of-archive marker.
		/// </summary>
		private int extraNullBytes;
		/// <summary>
		/// Holds a ConnectionException caught inside ReportProgress during decompression;
		/// DecompressToTempFile throws it once the decompressor returns.
		/// </summary>
		internal QuadeRix.ConnectionException LastError;
		/// <summary>
		/// Only non-null while DecompressToTempFile runs, so MarkFailed can forward a cancel to the
		/// active decompressor.
		/// </summary>
		internal QuadeRix.CompressedArchive DirectWriter;
		internal QuadeRix.ArchiveCompressor CompressedWriter;
		/// <summary>
		/// Every temp file made by CreateTempFile, removed in Dispose4.
		/// </summary>
		private MelmeTro.includes.statusChart_rst.ArrayListHolder tempFiles;
		/// <summary>
		/// Defaults: both compression flags off, retryCount 9 (later passed to the bzip2 writer as
		/// the BlockSize option), and 1024 trailing null bytes. The owner becomes the Listener only
		/// when it implements IListSink.
		/// </summary>
		public TarArchiveComponent(object owner, object settings) : base(settings) {
			tempFiles = new MelmeTro.includes.statusChart_rst.ArrayListHolder();
			useGzip = false;
			isLocked = false;
			retryCount = 9;
			tempArchiveReady = false;
			setFilePermissions = false;
			TempFileName = "";
			tempPath = "";
			streamClosed = false;
			closedTimestamp = 0;
			extraNullBytes = 1024;
			tempFiles.Entries = new ArrayList();
			LastError = null;
			DirectWriter = null;
			this.CompressedWriter = null;
			if(owner is IListSink) {
				Listener = (IListSink)owner;
			}
			ShouldRetry = true;
		}
		/// <summary>
		/// Clears the archive path first, ignoring any error, so the open archive is let go before
		/// the temp files it may use are removed.
		/// </summary>
		public override void Dispose4(bool disposing) {
			try {
				SetArchivePath("");
			} catch (Exception) {
			}
			IEnumerator enumerator = (IEnumerator)QuadeRix.MySqlKeys.GetItemEnumerator<ArrayList>(tempFiles.Entries, 789, 837);
			try {
				while(enumerator.MoveNext()) {
					((QuadeRix.FileWrapper)enumerator.Current).TryRemove();
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if(disposable != null) {
					disposable.Dispose();
				}
			}
			tempFiles.Entries.Clear();
		}
		/// <summary>
		/// Callback from the gzip or bzip2 writer that forwards each compressed chunk to the
		/// progress event with the current byte total.
		/// </summary>
		public void WriteChunk(byte[] buffer, int offset, int count) {
			ReportProgress(buffer, count, base.ArchivePath, base.BytesDone);
		}
		/// <summary>
		/// Reads bytes from the current position up to a zero byte and turns each byte directly
		/// into one char. Reaching end of stream (-1) before any zero byte is an IOException.
		/// </summary>
		private string ReadNullTerminatedString() {
			string result = "";
			int value;
			while((value = TarStream.ReadByte()) > 0) {
				result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(result, (object)(char)(byte)value, 670, 659);
			}
			if(value == -1) {
				throw new IOException("Expected null character not found.");
			}
			return result;
		}
		/// <summary>
		/// Parses an octal header field. Spaces and NULs are skipped wherever they appear, so "
		/// 1750 \0" gives 1000. Any other non-digit raises ConnectionException 103.
		/// </summary>
		private long ReadOctal(long position, int length) {
			long value = 0;
			TarStream.SeekTo(position);
			for(int i = 0; i < length; i++) {
				byte digit = (byte)TarStream.ReadByte();
				if(digit >= DigitZero && digit <= DigitSeven) {
					value = value * 8 + (digit - DigitZero);
				} else if(digit != SpaceChar && digit != 0) {
					throw new QuadeRix.ConnectionException(103, "A numeric field in the header contains non-numeric data.");
				}
			}
			return value;
		}
		/// <summary>
		/// Builds the string by prepending remainders: 1000 gives 0, 5, 7, 1, read as "1750".
		/// Values are assumed non-negative.
		/// </summary>
		private string ToOctalString(long value) {
			if(value == 0) {
				return "0";
			}
			string digits = "";
			while(value != 0) {
				long quotient = value / 8;
				digits = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)(value - quotient * 8), digits, 833, 844);
				value = quotient;
			}
			return digits;
		}
		/// <summary>
		/// Offset of the header after the entry at offset whose data is size bytes, rounded up to a
		/// block boundary. Offset 0 and size 1000 give end 1512, remainder 488, next 1536. Returns
		/// -1 when that offset is at or past the stream length, which ends the header walk.
		/// </summary>
		private long NextHeaderOffset(long offset, long size) {
			long next;
			long end = offset + TarBlockSize + size;
			long remainder = end % TarBlockSize;
			if(remainder == 0) {
				next = end;
			} else {
				next = end + (TarBlockSize - remainder);
			}
			if(next < TarStream.Length) {
				return next;
			}
			return -1;
		}
		/// <summary>
		/// For length 8 this gives five spaces, '0', a space and a NUL. BuildHeader uses it for the
		/// uid and gid fields.
		/// </summary>
		private byte[] CreateZeroOctalField(int length) {
			byte[] field = new byte[length];
			for(int i = 0; i < length; i++) {
				field[i] = SpaceChar;
			}
			field[length - 3] = DigitZero;
			field[length - 1] = 0;
			return field;
		}
		/// <summary>
		/// Space-filled field with the octal digits right-aligned to end just before the last byte,
		/// which stays a space. For value 1000 and length 12, "1750" lands at indexes 7 to 10. More
		/// than length-1 digits raises an IOException.
		/// </summary>
		private byte[] CreateOctalField(long value, int length) {
			byte[] field = new byte[length];
			for(int i = 0; i < length - 1; i++) {
				field[i] = SpaceChar;
			}
			field[length - 1] = SpaceChar;
			string octal = ToOctalString(value);
			if(QuadeRix.EncodeStream.GetStringLength<string>(octal, 789, 802) > length - 1) {
				throw new IOException("Value too large");
			}
			QuadeRix.UtilityHelpers.CopyArray(QuadeRix.EncodingHelper.EncodeDefault(octal), 0, field, length - 1 - QuadeRix.EncodeStream.GetStringLength<string>(octal, 863, 872), QuadeRix.EncodeStream.GetStringLength<string>(octal, 708, 755));
			return field;
		}
		/// <summary>
		/// Checksum layout: up to six octal digits right-aligned in bytes 0 to 5, NUL in byte 6,
		/// space in byte 7.
		/// </summary>
		private byte[] CreateChecksumField(long value) {
			byte[] field = new byte[ChecksumFieldLength];
			for(int i = 0; i < ChecksumFieldLength; i++) {
				field[i] = SpaceChar;
			}
			field[6] = 0;
			string octal = ToOctalString(value);
			if(QuadeRix.EncodeStream.GetStringLength<string>(octal, 354, 341) > 6) {
				throw new IOException("Checksum too large");
			}
			QuadeRix.UtilityHelpers.CopyArray(QuadeRix.EncodingHelper.EncodeDefault(octal), 0, field, 6 - QuadeRix.EncodeStream.GetStringLength<string>(octal, 940, 923), QuadeRix.EncodeStream.GetStringLength<string>(octal, 952, 911));
			return field;
		}
		/// <summary>
		/// Sums every header byte while the checksum field is still zero. The extra 256 counts that
		/// field as eight spaces (8 × 32), which is how the tar checksum is defined.
		/// </summary>
		internal long ComputeChecksum(byte[] header) {
			long sum = 0;
			for(int i = 0; i < header.Length; i++) {
				sum += header[i];
			}
			return sum + 256;
		}
		/// <summary>
		/// Binary number form for values too large for octal: marker byte 128, three zeros, then
		/// the value as 8 big-endian bytes in indexes 4 to 11. ReadBinaryNumber reads it back from
		/// offset+4.
		/// </summary>
		private byte[] CreateBinaryField(long value) {
			byte[] field = new byte[12];
			field[0] = 128;
			field[1] = 0;
			field[2] = 0;
			field[3] = 0;
			for(int i = 0; i < 8; i++) {
				field[11 - i] = (byte)(value & 255);
				value >>= 8;
			}
			return field;
		}
		/// <summary>
		/// In TarEntryHeader as used here, LastModified holds the data length and UserId holds the
		/// modification time in milliseconds. Both are written to the size (124) and mtime (136)
		/// fields.
		/// </summary>
		private byte[] BuildHeader(QuadeRix.TarEntryHeader header) {
			byte[] block = new byte[HeaderSize];
			for(int i = 0; i < HeaderSize; i++) {
				block[i] = 0;
			}
			// ThrowError is expected to throw, so an over-long name never reaches the copy below.
			byte[] name = QuadeRix.EncodingHelper.EncodeDefault(header.FileName);
			if(name.Length > MaxNameLength) {
				ThrowError(103, "Compressed name of file is too long for tar header.");
			}
			QuadeRix.UtilityHelpers.CopyArray(name, 0, block, 0, name.Length);
			QuadeRix.UtilityHelpers.CopyArray(header.ModeBytes, 0, block, ModeOffset, 8);
			QuadeRix.UtilityHelpers.CopyArray(CreateZeroOctalField(8), 0, block, 108, 8);
			QuadeRix.UtilityHelpers.CopyArray(CreateZeroOctalField(8), 0, block, 116, 8);
			// 8589934592 is 8^11, the first value that needs more than the 11 octal digits a
			// 12-byte field can hold. Larger values switch to the binary form.
			if(header.LastModified < 8589934592L) {
				QuadeRix.UtilityHelpers.CopyArray(CreateOctalField(header.LastModified, SizeFieldLength), 0, block, SizeOffset, SizeFieldLength);
			} else {
				QuadeRix.UtilityHelpers.CopyArray(CreateBinaryField(header.LastModified), 0, block, SizeOffset, SizeFieldLength);
			}
			// The mtime field holds whole seconds, so milliseconds are truncated.
			long seconds = header.UserId / 1000;
			if(seconds < 8589934592L) {
				QuadeRix.UtilityHelpers.CopyArray(CreateOctalField(seconds, MtimeFieldLength), 0, block, MtimeOffset, MtimeFieldLength);
			} else {
				QuadeRix.UtilityHelpers.CopyArray(CreateBinaryField(seconds), 0, block, MtimeOffset, MtimeFieldLength);
			}
			// Type flag precedence: a non-empty UserName writes a symbolic link ('2') with its
			// target at 157, otherwise a non-empty GroupName writes a hard link ('1'), otherwise a
			// directory gets '5'. Regular files keep flag 0.
			if(!QuadeRix.TextHelper2.Matches<string, string>(header.UserName, "", 5, 50)) {
				block[TypeFlagOffset] = 50;
				byte[] symLink = QuadeRix.EncodingHelper.EncodeDefault(header.UserName);
				if(symLink.Length > MaxNameLength) {
					ThrowError(103, "SymLink name of file is too long for tar header.");
				}
				QuadeRix.UtilityHelpers.CopyArray(symLink, 0, block, 157, symLink.Length);
			} else if(!QuadeRix.TextHelper2.Matches<string, string>(header.GroupName, "", 801, 790)) {
				block[TypeFlagOffset] = 49;
				byte[] hardLink = QuadeRix.EncodingHelper.EncodeDefault(header.GroupName);
				if(hardLink.Length > MaxNameLength) {
					ThrowError(103, "HardLink name of file is too long for tar header.");
				}
				QuadeRix.UtilityHelpers.CopyArray(hardLink, 0, block, 157, hardLink.Length);
			} else if(header.IsDirectory) {
				block[TypeFlagOffset] = 53;
			}
			// The checksum has to be computed last, after every other field is in place and while
			// its own field is still zero.
			long checksum = ComputeChecksum(block);
			QuadeRix.UtilityHelpers.CopyArray(CreateChecksumField(checksum), 0, block, ChecksumOffset, ChecksumFieldLength);
			return block;
		}
		/// <summary>
		/// Returns the item list, not a flag.
		/// </summary>
		public QuadeRix.ElementList IsWriteToFileEnabled() {
			return (QuadeRix.ElementList)items;
		}
		/// <summary>
		/// Compressed archives keep their decompressed temp file for reuse. A plain file archive is
		/// flushed, and its modification time is saved for the next BeginOperation to compare.
		/// Stream archives keep their reader open.
		/// </summary>
		protected internal override void EndOperation() {
			if(useGzip || isLocked) {
				tempArchiveReady = true;
			} else if(InputSource == null) {
				TarStream.Flush();
				streamClosed = true;
				closedTimestamp = new QuadeRix.FileWrapper(base.ArchivePath).LastModifiedMillis();
			}
		}
		/// <summary>
		/// Resets the open or closed state tracked above. If EndOperation already released the
		/// file, only the flag is cleared; otherwise TarStream is flushed and the temp-file reuse
		/// flag dropped. closedTimestamp is always zeroed, so the next BeginOperation parses
		/// headers again.
		/// </summary>
		protected internal void ThrowUnspecifiedError() {
			if(streamClosed && !tempArchiveReady) {
				streamClosed = false;
			} else {
				TarStream.Flush();
				tempArchiveReady = false;
			}
			closedTimestamp = 0;
		}
		/// <summary>
		/// Reuses a ready temp file as is and rewinds a plain stream source. Otherwise it reopens
		/// the archive or the temp file and parses headers again unless OperationState is 1 or the
		/// file's modification time still matches closedTimestamp.
		/// </summary>
		protected internal override void BeginOperation() {
			streamClosed = false;
			if(tempArchiveReady) {
				return;
			}
			if(!useGzip && !isLocked && InputSource != null) {
				TarStream.SeekTo(0);
			} else {
				QuadeRix.FileWrapper file = new QuadeRix.FileWrapper(useGzip || isLocked ? TempFileName : base.ArchivePath);
				TarStream = new QuadeRix.DataInputReader(file, "r");
				if(OperationState != 1 && closedTimestamp != file.LastModifiedMillis()) {
					try {
						ReadHeaders();
					} catch (IOException ex) {
						TarStream.Flush();
						throw ex;
					}
				}
			}
		}
		public void SetInputStream(QuadeRix.StreamWrapper stream) {
			InputSource = stream;
		}
		public void SetOutputStream(QuadeRix.StreamWrapper stream) {
			OutputSink = stream;
		}
		/// <summary>
		/// Always false while a decompressed temp file is reused; otherwise compares the archive's
		/// current modification time with the one EndOperation recorded.
		/// </summary>
		private bool HasArchiveChanged() {
			if(tempArchiveReady) {
				return false;
			}
			return closedTimestamp != new QuadeRix.FileWrapper(base.ArchivePath).LastModifiedMillis();
		}
		/// <summary>
		/// Returns the gzip flag.
		/// </summary>
		public bool FinishOperation() {
			return useGzip;
		}
		/// <summary>
		/// Changes to the compression flags and block size are refused with error 125 while
		/// IsDeliveryMode reports an operation in progress.
		/// </summary>
		public void SetWriteToFile(bool value) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			useGzip = value;
		}
		/// <summary>
		/// Returns the bzip2 flag; BoolToString below sets it.
		/// </summary>
		public bool GetCompressionLevel() {
			return isLocked;
		}
		public void BoolToString(bool value) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			isLocked = value;
		}
		public int IsOverwriteAllowed() {
			return retryCount;
		}
		public void SetCompressionLevel(int value) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			retryCount = value;
		}
		public bool IsStreamingEnabled() {
			return setFilePermissions;
		}
		/// <summary>
		/// Only false is accepted; true throws 131, so setFilePermissions stays false through this
		/// setter.
		/// </summary>
		public void SetStreamingEnabled(bool value) {
			if(value) {
				throw new QuadeRix.ConnectionException(131, "Tar permissions not supported in .NET.");
			}
			setFilePermissions = value;
		}
		/// <summary>
		/// Writes one item: header block, data, then zero padding to a block boundary. When output
		/// is null, headers and data are still produced for progress only.
		/// </summary>
		private void WriteItem(int index, QuadeRix.StreamWrapper output) {
			QuadeRix.TarHeader item = (QuadeRix.TarHeader)items.GetAt(index);
			string sourcePath = (string)item.GetPath();
			QuadeRix.TarEntryHeader header = new QuadeRix.TarEntryHeader();
			header.FileName = NormalizeEntryPath(item.GetFileName());
			// Items with a link target produce a header-only entry with size 0 and the current
			// time, and the source file is not read.
			bool noLinks = QuadeRix.TextHelper2.Matches<string, string>(item.GetUserName(), "", 701, 650) && QuadeRix.TextHelper2.Matches<string, string>(item.GetGroupName(), "", 494, 473);
			if(!noLinks) {
				header.LastModified = 0;
				header.UserId = QuadeRix.UtilityHelpers.CurrentUnixMillis();
				header.UserName = item.GetUserName();
				header.GroupName = item.GetGroupName();
				byte[] linkBlock = BuildHeader(header);
				if(output != null) {
					output.Write(linkBlock);
				}
				if(StreamingEnabled) {
					ReportProgress(linkBlock, linkBlock.Length, base.ArchivePath, base.BytesDone);
				}
				return;
			}
			// Passed as an array so QueryFlag can change the skip decision made by ValidateSource.
			bool[] decision = new bool[1];
			decision[0] = ValidateSource(sourcePath, index);
			QueryFlag(index, decision);
			if(!decision[0]) {
				return;
			}
			QuadeRix.FileWrapper file = new QuadeRix.FileWrapper(sourcePath);
			QuadeRix.StreamWrapper input = item.GetContentStream() as QuadeRix.StreamWrapper;
			byte[] mode = item.GetPermissionBytes();
			if(mode != null) {
				header.ModeBytes = mode;
			}
			// A directory gets size 0 and executable bits. Data from a supplied stream takes its
			// size from GetAvailable and its time from the item. A plain file uses its length and
			// modification time.
			if(file.IsDirectory()) {
				header.LastModified = 0;
				header.ApplyExecutableBits();
				header.IsDirectory = true;
				header.UserId = file.LastModifiedMillis();
			} else if(input != null) {
				header.LastModified = input.GetAvailable();
				header.UserId = QuadeRix.UnixTime.ToUnixMillis(item.GetSize());
			} else {
				header.LastModified = file.Length;
				header.UserId = file.LastModifiedMillis();
			}
			// Negative times are clamped to 0, since the octal field cannot hold a sign.
			if(header.UserId < 0) {
				header.UserId = 0;
			}
			item.SetMtime(header.LastModified);
			item.SetStoredLength(header.LastModified);
			if(input == null && !file.Exists()) {
				throw new QuadeRix.ConnectionException(111, QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>("File not found: ", sourcePath, 954, 925));
			}
			byte[] headerBlock = BuildHeader(header);
			if(output != null) {
				output.Write(headerBlock);
			}
			// For compressed output the writer reports the compressed bytes through WriteChunk, so
			// raw tar bytes are reported here only when uncompressed.
			if(!useGzip && !isLocked && StreamingEnabled) {
				ReportProgress(headerBlock, headerBlock.Length, base.ArchivePath, base.BytesDone);
			}
			if(file.IsDirectory()) {
				return;
			}
			byte[] buffer = new byte[QuadeRix.ArchiveOperation.BufferSize];
			int read = 0;
			if(input == null) {
				input = new QuadeRix.FileReadStream(sourcePath);
			}
			int padding = 0;
			while((read = input.ReadBlock(buffer, 0, QuadeRix.ArchiveOperation.BufferSize)) != -1 && !HasFailed) {
				base.BytesDone = base.BytesDone + read;
				if(!StreamingEnabled) {
					ReportProgress((byte[])null, 0, base.ArchivePath, base.BytesDone);
				} else if(!useGzip && !isLocked) {
					ReportProgress(buffer, read, base.ArchivePath, base.BytesDone);
				}
				if(output != null) {
					output.WriteBlock(buffer, 0, read);
				}
				// Tracks the padding still needed after the bytes written so far. With padding 0
				// and a read of 1000 it becomes 512-488=24; a further read of 100 gives
				// (488+100)%512=76, so 436. The total of 1100 bytes does need 436 to reach 1536.
				padding = 512 - ((512 - padding) + read) % 512;
				OnSocketTimeout(0);
			}
			input.Flush();
			// A total that is an exact multiple of 512 leaves padding at 512, meaning no padding
			// is needed.
			if(padding == 512) {
				padding = 0;
			}
			byte[] zeros = new byte[padding];
			for(int i = 0; i < padding; i++) {
				zeros[i] = 0;
			}
			if(output != null) {
				output.Write(zeros);
			}
			if(!useGzip && !isLocked && StreamingEnabled) {
				ReportProgress(zeros, padding, base.ArchivePath, base.BytesDone);
			}
			NotifyStatus(index);
		}
		/// <summary>
		/// Name stored as the gzip comment. An empty path gives "temp.tar", "a.tar.gz" gives
		/// "a.tar", "a.tgz" gives "a.tar", and any other name gets ".temp.tar" appended.
		/// </summary>
		private string GetInnerTarName(string path) {
			if(QuadeRix.TextHelper2.Matches<string, string>(path, "", 657, 678)) {
				return "temp.tar";
			}
			path = GetFileNamePart(path);
			if(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".tar.gz", 859, '\u0346')) {
				return QuadeRix.EncodingHelper.Substring(path, 0, QuadeRix.EncodeStream.GetStringLength<string>(path, 404, 419) - 3);
			}
			if(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".tgz", 379, '\u0166')) {
				return QuadeRix.EncodingHelper.Substring(path, 0, QuadeRix.EncodeStream.GetStringLength<string>(path, 548, 531) - 4) + ".tar";
			}
			return path + ".temp.tar";
		}
		/// <summary>
		/// Only plain tar archives are supported. Entries to keep are copied block for block into a
		/// temp file, which then replaces the archive, and headers are parsed again.
		/// </summary>
		public void DeleteEntries(string pattern) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			if(useGzip) {
				ThrowError(122, ".tar.gz files cannot be deleted from.");
			}
			if(isLocked) {
				ThrowError(122, ".bz2 files cannot be deleted from.");
			}
			try {
				HasFailed = false;
				Reset2();
				BeginOperation();
				OperationState = 2;
				QuadeRix.FileWrapper tempFile = QuadeRix.FileWrapper.CreateFromDefault("ipwz", "tmp");
				QuadeRix.FileWriteStream output = new QuadeRix.FileWriteStream(tempFile);
				TarStream.SeekTo(0);
				byte[] buffer = new byte[1024];
				for(int i = 0; i < items.GetCount(); i++) {
					long length;
					// An entry's span runs from its header to the next header. The Size field is
					// the data offset (header offset + 512), so subtracting two Size values gives
					// that span. The last entry runs to the end of the file, trailing zero blocks
					// included.
					if(i == Entries.GetCount() - 1) {
						length = TarStream.Length - ((QuadeRix.TarEntryHeader)Entries.GetItem(i)).Size + 512;
					} else {
						length = ((QuadeRix.TarEntryHeader)Entries.GetItem(i + 1)).Size - ((QuadeRix.TarEntryHeader)Entries.GetItem(i)).Size;
					}
					string name = ((QuadeRix.TarHeader)items.GetAt(i)).GetFileName();
					// An entry is dropped when NeedsUpdate matches it against pattern and does not
					// match it against base.destination.
					bool matches = NeedsUpdate(name, pattern, false) && !NeedsUpdate(name, base.destination, false);
					if(matches) {
						TarStream.SkipBytes((int)length);
					} else {
						int remaining = (int)length;
						while(remaining > 0 && !HasFailed) {
							int chunk = remaining < 1024 ? remaining : 1024;
							TarStream.ReadInto(buffer, 0, chunk);
							output.WriteBlock(buffer, 0, chunk);
							remaining -= chunk;
							OnSocketTimeout(0);
						}
						// On cancel the partial temp file is discarded and the archive is left
						// untouched.
						if(HasFailed) {
							output.Flush();
							tempFile.TryRemove();
							HasFailed = false;
							OperationState = 1;
							return;
						}
					}
				}
				output.Flush();
				// Releases the reader on the old file before it is removed and replaced by the
				// temp copy.
				this.ThrowUnspecifiedError();
				new QuadeRix.FileWrapper(base.ArchivePath).TryRemove();
				tempFile.TryCopyTo(new QuadeRix.FileWrapper(base.ArchivePath));
				TarStream = new QuadeRix.DataInputReader(base.ArchivePath, "r");
				OperationState = 1;
				Reset2();
			}
			catch(IOException ex) {
				ThrowWrappedError(ex);
			}
		}
		/// <summary>
		/// Adds one file to the end of an existing plain tar file in place, reusing parsed headers
		/// only when the archive is unchanged since the last read.
		/// </summary>
		public void AppendFile(string fileName, string entryName) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			if(useGzip) {
				ThrowError(121, ".tar.gz files cannot be appended to.");
			}
			if(isLocked) {
				ThrowError(121, ".bz2 files cannot be appended to.");
			}
			HasFailed = false;
			try {
				try {
					base.BytesDone = 0;
					TotalSize = new QuadeRix.FileWrapper(fileName).Length;
					if(OperationState != 1 || HasArchiveChanged()) {
						Reset2();
					}
					OperationState = 2;
					TarStream = new QuadeRix.DataInputReader(base.ArchivePath, "rw");
					QuadeRix.TarEntryHeader header = new QuadeRix.TarEntryHeader();
					header.FileName = entryName;
					QuadeRix.FileWrapper file = new QuadeRix.FileWrapper(fileName);
					header.UserId = file.LastModifiedMillis();
					if(header.UserId < 0) {
						header.UserId = 0;
					}
					// When FileExists reports true, the entry is written with size 0 and, further
					// down, no data follows its header.
					if(FileExists(fileName)) {
						header.LastModified = 0;
					} else {
						header.LastModified = file.Length;
					}
					if(!new QuadeRix.FileWrapper(fileName).Exists()) {
						throw new QuadeRix.ConnectionException(111, QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>("File not found: ", fileName, 403, 436));
					}
					byte[] headerBlock = BuildHeader(header);
					long end = TarStream.Length;
					// Scans back from the end for the last non-zero byte, so the old zero-block
					// trailer will be overwritten.
					while(end-- >= 0) {
						TarStream.SeekTo(end);
						if(TarStream.ReadValueByte() != 0) {
							break;
						}
					}
					// Rounds up to the block after the one that holds that byte. A last non-zero
					// byte at 1535 gives (2+1)*512 = 1536, where the new header goes after the
					// file is truncated.
					end = (end / 512 + 1) * 512;
					TarStream.SetLength(end);
					TarStream.SeekTo(end);
					TarStream.WriteArray(headerBlock);
					if(StreamingEnabled) {
						ReportProgress(headerBlock, headerBlock.Length, base.ArchivePath, base.BytesDone);
					}
					if(FileExists(fileName)) {
						return;
					}
					QuadeRix.FileReadStream input = new QuadeRix.FileReadStream(fileName);
					byte[] buffer = new byte[QuadeRix.ArchiveOperation.BufferSize];
					int read = 0;
					while((read = input.ReadBlock(buffer, 0, QuadeRix.ArchiveOperation.BufferSize)) != -1 && !HasFailed) {
						base.BytesDone += read;
						if(StreamingEnabled) {
							ReportProgress(buffer, read, base.ArchivePath, base.BytesDone);
						} else {
							ReportProgress((byte[])null, 0, base.ArchivePath, base.BytesDone);
						}
						TarStream.WriteRange(buffer, 0, read);
						OnSocketTimeout(0);
					}
					input.Flush();
					// On cancel the archive is truncated back to where the new entry began, which
					// drops the partial entry.
					if(HasFailed) {
						TarStream.SetLength(end);
						this.ThrowUnspecifiedError();
						OperationState = 0;
						return;
					}
					// Padding to the block boundary plus the configured trailing null bytes
					// restores the end-of-archive marker.
					int padding = (int)(512 - file.Length % 512);
					if(padding == 512) {
						padding = 0;
					}
					byte[] trailer = new byte[padding + extraNullBytes];
					for(int i = 0; i < padding + extraNullBytes; i++) {
						trailer[i] = 0;
					}
					TarStream.WriteArray(trailer);
					if(StreamingEnabled) {
						ReportProgress(trailer, padding, base.ArchivePath, base.BytesDone);
					}
					this.ThrowUnspecifiedError();
					OperationState = 0;
					Reset2();
				}
				catch(IOException ex) {
					ThrowWrappedError(ex);
				}
			}
			finally {
				// OperationState is left at 1 only if something inside had set it; any other state
				// is cleared.
				if(OperationState != 1) {
					OperationState = 0;
				}
			}
		}
		/// <summary>
		/// Builds a new archive from every item whose itemFailed flag is set. Output goes to
		/// OutputSink or a file at ArchivePath, wrapped in a gzip or bzip2 writer when enabled.
		/// </summary>
		public override void Prepare() {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			QuadeRix.StreamWrapper output = null;
			try {
				try {
					if(!RunOperation()) {
						return;
					}
					OperationState = 2;
					QuadeRix.StreamWrapper target;
					if(OutputSink != null) {
						target = OutputSink;
					} else {
						QuadeRix.FileWriteStream fileStream;
						if(!QuadeRix.TextHelper2.Matches<string, string>(base.ArchivePath, "", 950, 897)) {
							fileStream = new QuadeRix.FileWriteStream(base.ArchivePath);
						} else {
							fileStream = null;
						}
						target = fileStream;
					}
					if(useGzip) {
						// The gzip writer gets this object as chunk sink only when
						// StreamingEnabled, so WriteChunk reports compressed bytes.
						QuadeRix.GzipWriterStream gzip = new QuadeRix.GzipWriterStream(target, EncodingName, (QuadeRix.IChunkWriter2)(StreamingEnabled ? this : null));
						output = gzip;
						gzip.SetComment(this.GetInnerTarName(base.ArchivePath));
						// A file the component opened itself is always closed; a caller's sink is
						// closed only when CloseStreamAfterCompress is set.
						gzip.SetSinkFlag(OutputSink != null ? CloseStreamAfterCompress : true);
					} else if(isLocked) {
						QuadeRix.WrappedOutputStream bzip = new QuadeRix.WrappedOutputStream(target, retryCount, StreamingEnabled ? this : null);
						output = bzip;
						bzip.SetSinkFlag(OutputSink != null ? CloseStreamAfterCompress : true);
					} else {
						output = target;
					}
					for(int i = 0; i < items.GetCount(); i++) {
						if(itemFailed[i] && !HasFailed) {
							WriteItem(i, output);
						}
					}
					if(extraNullBytes > 0) {
						byte[] zeros = new byte[extraNullBytes];
						for(int i = 0; i < extraNullBytes; i++) {
							zeros[i] = 0;
						}
						if(output != null) {
							output.WriteBlock(zeros, 0, extraNullBytes);
						}
						if(!useGzip && !isLocked && StreamingEnabled) {
							ReportProgress(zeros, extraNullBytes, ((QuadeRix.ArchiveOperation)this).GetArchivePath(), base.BytesDone);
						}
					}
					// A caller-supplied uncompressed sink is left open unless
					// CloseStreamAfterCompress is set.
					if((useGzip || isLocked || OutputSink == null || CloseStreamAfterCompress) && output != null) {
						output.Flush();
					}
				}
				catch(Exception ex) {
					try {
						if((useGzip || isLocked || OutputSink == null || CloseStreamAfterCompress) && output != null) {
							output.Flush();
						}
					}
					catch(Exception) {
					}
					ThrowWrappedError(ex);
				}
			}
			finally {
				OperationState = 0;
			}
			// A cancelled build deletes the partial archive, ignoring errors, and resets the
			// component.
			if(HasFailed) {
				try {
					new QuadeRix.FileWrapper(base.ArchivePath).TryRemove();
				}
				catch(Exception) {
				}
				Reset();
			}
		}
		/// <summary>
		/// Progress callback used while decompressing. A ConnectionException from OnSocketTimeout
		/// is kept in LastError instead of being thrown through the decompressor.
		/// </summary>
		public void ReportProgress(long value, int percent) {
			if(Listener != null) {
				Listener.ReportProgress(null, "", value, percent);
			}
			try {
				OnSocketTimeout(0);
			}
			catch(QuadeRix.ConnectionException ex) {
				LastError = ex;
			}
		}
		/// <summary>
		/// Same behaviour as ReportProgress above.
		/// </summary>
		public void ReportProgressAlt(long value, int percent) {
			if(Listener != null) {
				Listener.ReportProgress(null, "", value, percent);
			}
			try {
				OnSocketTimeout(0);
			}
			catch(QuadeRix.ConnectionException ex) {
				LastError = ex;
			}
		}
		/// <summary>
		/// Creates the file in TempPath when set, otherwise in the default location, and records it
		/// for removal in Dispose4.
		/// </summary>
		private QuadeRix.FileWrapper CreateTempFile(string prefix, string suffix) {
			QuadeRix.FileWrapper file = null;
			if(QuadeRix.EncodingHelper.IsNullOrEmpty(GetTempPath())) {
				file = QuadeRix.FileWrapper.CreateFromDefault(prefix, suffix);
			} else {
				QuadeRix.FileWrapper directory = new QuadeRix.FileWrapper(GetTempPath());
				file = QuadeRix.FileWrapper.CreateChild(prefix, suffix, directory);
			}
			QuadeRix.SessionHandler.CollectState<ArrayList, object>(tempFiles.Entries, file, 443, 478);
			return file;
		}
		protected internal override void AddItem() {
			QuadeRix.SessionHandler.CollectState<ArrayList, object>(items, new QuadeRix.TarHeader(), 50, 87);
		}
		/// <summary>
		/// Decompresses the archive, from InputSource or the archive file, into a new temp file
		/// whose path TempFileName keeps for TarStream to open.
		/// </summary>
		private void DecompressToTempFile() {
			QuadeRix.FileWrapper tempFile = CreateTempFile("tmp", ".tmp");
			TempFileName = tempFile.GetPath();
			LastError = null;
			QuadeRix.StreamWrapper source = InputSource;
			if(source == null) {
				source = new QuadeRix.FileReadStream(base.ArchivePath);
			}
			if(useGzip) {
				QuadeRix.ArchiveEventRelay relay = new QuadeRix.ArchiveEventRelay(this);
				DirectWriter = new QuadeRix.CompressedArchive(relay, this);
				DirectWriter.SetSourceStream(source);
				DirectWriter.PrepareSource();
				DirectWriter.SetTargetName(TempFileName);
				DirectWriter.DecompressEntry();
				DirectWriter.SetArchivePath("");
				DirectWriter = null;
			} else if(isLocked) {
				QuadeRix.ArchiveEventSink sink = new QuadeRix.ArchiveEventSink(this);
				this.CompressedWriter = new QuadeRix.ArchiveCompressor(sink, this);
				this.CompressedWriter.SetInputStream(source);
				this.CompressedWriter.OpenArchive();
				this.CompressedWriter.WriteString(TempFileName);
				this.CompressedWriter.SaveArchive();
				this.CompressedWriter.SetArchivePath("");
				this.CompressedWriter = null;
			}
			// Raises any error captured by the progress callbacks during decompression.
			if(LastError != null) {
				throw LastError;
			}
		}
		/// <summary>
		/// Switches the component to an in-memory archive. ArchivePath is cleared so later
		/// operations use the input bytes.
		/// </summary>
		public void ReadFromBytes(byte[] data) {
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			try {
				base.IsDeliveryMode();
				((QuadeRix.ArchiveOperation)this).FinishOperation();
				SetInputBytes(data);
				base.ArchivePath = "";
			}
			catch(IOException ex) {
				ThrowWrappedError(ex);
			}
		}
		public override void MarkFailed() {
			base.MarkFailed();
			if(DirectWriter != null) {
				DirectWriter.MarkFailed();
			}
			if(this.CompressedWriter != null) {
				this.CompressedWriter.MarkFailed();
			}
		}
		/// <summary>
		/// Parses every header into Entries, then rebuilds items from them. An empty stream yields
		/// no entries.
		/// </summary>
		private void ReadHeaders() {
			long offset = 0;
			string longName = null;
			if(useGzip || isLocked) {
				DecompressToTempFile();
				if(HasFailed) {
					return;
				}
				TarStream = new QuadeRix.DataInputReader(TempFileName, "r");
			} else if(InputSource != null) {
				TarStream = new QuadeRix.DataInputReader(InputSource);
			} else {
				TarStream = new QuadeRix.DataInputReader(base.ArchivePath, "r");
			}
			Entries = new QuadeRix.ElementList();
			if(TarStream.Length == 0) {
				offset = -1;
			}
			while(offset != -1) {
				QuadeRix.TarEntryHeader header = null;
				try {
					header = ReadHeader(offset);
				}
				catch(QuadeRix.ConnectionException ex) {
					ReportFailure(ex.Describe(), ex.ReadErrorCode(), Entries.GetCount(), "");
				}
				// A header that is empty (zero name) or fails to parse gets one more try at the
				// next block. A second failure ends the walk, so two consecutive zero blocks end
				// the archive.
				if(header == null && (offset = NextHeaderOffset(offset, 0)) != -1) {
					try {
						header = ReadHeader(offset);
					}
					catch(QuadeRix.ConnectionException ex) {
						ReportFailure(ex.Describe(), ex.ReadErrorCode(), Entries.GetCount(), "");
					}
				}
				if(header == null) {
					break;
				}
				// IsSymlink is set for type 'L' records. Their name, read from the data block,
				// replaces the name of the next real entry, and the record itself is not added.
				if(header.IsSymlink) {
					longName = header.FileName;
				} else {
					if(!QuadeRix.EncodingHelper.IsNullOrEmpty(longName)) {
						header.FileName = longName;
						longName = null;
					}
					QuadeRix.SessionHandler.CollectState<ArrayList, object>(Entries, header, 835, 806);
				}
				offset = NextHeaderOffset(offset, header.LastModified);
			}
			// items is rebuilt to match Entries one-to-one, converting the mtime from seconds to
			// milliseconds.
			QuadeRix.ListClearer.ClearList<ArrayList>(items, '\u0330', '\u0363');
			for(int i = 0; i < Entries.GetCount(); i++) {
				QuadeRix.TarEntryHeader header = (QuadeRix.TarEntryHeader)Entries.GetAt(i);
				QuadeRix.SessionHandler.CollectState<ArrayList, object>(items, new QuadeRix.TarHeader(), 570, 607);
				((QuadeRix.TarHeader)items.GetAt(i)).SetSize(QuadeRix.UnixTime.FromUnixMillis(header.UserId * 1000));
				((QuadeRix.TarHeader)items.GetAt(i)).SetFileName(NormalizeEntryPath(header.FileName));
				((QuadeRix.TarHeader)items.GetAt(i)).SetPath(base.StringToString(header.FileName));
				((QuadeRix.TarHeader)items.GetAt(i)).SetMtime(header.LastModified);
				((QuadeRix.TarHeader)items.GetAt(i)).SetStoredLength(((QuadeRix.TarHeader)items.GetAt(i)).GetDotNetLabelText());
				((QuadeRix.TarHeader)items.GetAt(i)).SetFlags(0);
				((QuadeRix.TarHeader)items.GetAt(i)).SetPermissionBytes(header.ModeBytes);
				((QuadeRix.TarHeader)items.GetAt(i)).SetUserName(header.UserName);
				((QuadeRix.TarHeader)items.GetAt(i)).SetGroupName(header.GroupName);
			}
		}
		/// <summary>
		/// Detects the binary form written by CreateBinaryField by its 128,0,0,0 prefix.
		/// </summary>
		private bool IsBinaryNumber(long position) {
			TarStream.SeekTo(position);
			return (byte)TarStream.ReadByte() == 128 && (byte)TarStream.ReadByte() == 0 && (byte)TarStream.ReadByte() == 0 && (byte)TarStream.ReadByte() == 0;
		}
		private long ReadBinaryNumber(long position) {
			TarStream.SeekTo(position);
			long value = 0;
			for(int i = 0; i < 8; i++) {
				value <<= 8;
				value |= TarStream.ReadByte();
			}
			return value;
		}
		/// <summary>
		/// Returns null when the name is empty, which is how zero blocks are recognised. Size is
		/// set to offset + 512, the start of the entry's data.
		/// </summary>
		private QuadeRix.TarEntryHeader ReadHeader(long offset) {
			TarStream.SeekTo(offset);
			QuadeRix.TarEntryHeader header = new QuadeRix.TarEntryHeader();
			header.Size = offset + 512;
			header.FileName = this.ReadNullTerminatedString();
			if(QuadeRix.TextHelper2.Matches<string, string>(header.FileName, "", 50, 5)) {
				return null;
			}
			if(IsBinaryNumber(offset + SizeOffset)) {
				header.LastModified = ReadBinaryNumber(offset + SizeOffset + 4);
			} else {
				header.LastModified = ReadOctal(offset + SizeOffset, SizeFieldLength);
			}
			if(IsBinaryNumber(offset + MtimeOffset)) {
				header.UserId = ReadBinaryNumber(offset + MtimeOffset + 4);
			} else {
				header.UserId = ReadOctal(offset + MtimeOffset, MtimeFieldLength);
			}
			// The checksum field's value is kept in GroupId.
			header.GroupId = ReadOctal(offset + ChecksumOffset, ChecksumFieldLength);
			TarStream.SeekTo(offset + TypeFlagOffset);
			byte type = TarStream.ReadValueByte();
			// Type '2' and '1' read the link target from byte 157 up to a NUL into UserName or
			// GroupName. Those entries skip the mode bytes.
			if(type == 50) {
				QuadeRix.ByteBuffer5 linkName = new QuadeRix.ByteBuffer5();
				while((type = TarStream.ReadValueByte()) > 0) {
					linkName.AppendInt32(type);
				}
				header.UserName = QuadeRix.EncodingHelper.DecodeBytesToText(linkName.ToArray());
			} else if(type == 49) {
				QuadeRix.ByteBuffer5 linkName = new QuadeRix.ByteBuffer5();
				while((type = TarStream.ReadValueByte()) > 0) {
					linkName.AppendInt32(type);
				}
				header.GroupName = QuadeRix.EncodingHelper.DecodeBytesToText(linkName.ToArray());
			} else {
				header.IsDirectory = type == 53;
				header.IsSymlink = type == 76;
				TarStream.SeekTo(offset + ModeOffset);
				if(TarStream.ReadInto(header.ModeBytes, 0, 8) < 8) {
					throw new QuadeRix.ConnectionException(103, "Unable to read Tar headers.");
				}
				if(type == 76) {
					TarStream.SeekTo(header.Size);
					// For an 'L' record the name fills the data block; the length minus one drops
					// its trailing NUL.
					byte[] name = new byte[(int)header.LastModified - 1];
					int read = TarStream.ReadFully(name);
					if(read > 0) {
						header.FileName = QuadeRix.EncodingHelper.DecodeBytesToText(name);
					}
				}
			}
			return header;
		}
		/// <summary>
		/// Checks that a source exists, releases any open reader, then parses headers with
		/// OperationState 1. If parsing fails, items is cleared before the error is rethrown
		/// wrapped.
		/// </summary>
		public override void Reset2() {
			HasFailed = false;
			if(((QuadeRix.ArchiveOperation)this).IsDeliveryMode()) {
				ThrowError(125, "Component is busy.");
			}
			if(InputSource == null && QuadeRix.TextHelper2.Matches<string, string>(base.ArchivePath, "", 446, 393)) {
				ThrowError(119, "A valid archive filename must be specified.");
			}
			if(InputSource == null && !new QuadeRix.FileWrapper(base.ArchivePath).Exists()) {
				ThrowError(119, "Archive does not exist. Please specify a valid archive filename.");
			}
			try {
				if(TarStream != null) {
					this.ThrowUnspecifiedError();
				}
				OperationState = 1;
				HasFailed = false;
				ReadHeaders();
				this.ThrowUnspecifiedError();
			}
			catch(IOException ex) {
				QuadeRix.ListClearer.ClearList<ArrayList>(items, '\u03B8', '\u03EB');
				((QuadeRix.ArchiveOperation)this).FinishOperation();
				ThrowWrappedError(ex);
			}
		}
		/// <summary>
		/// Each option either returns its current value as a string when IsValueRequest is true, or
		/// sets it. Unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(QuadeRix.OptionSet options) {
			string result;
			if(options.Is("setfilepermissions")) {
				if(options.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsStreamingEnabled(), 391, 394);
				} else {
					this.SetStreamingEnabled(options.AsBool());
					result = "";
				}
			} else if(options.Is("writetoprogressevent")) {
				if(options.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)((QuadeRix.ArchiveOperation)this).IsStreamingEnabled(), 190, 179);
				} else {
					base.SetStreamingEnabled(options.AsBool());
					result = "";
				}
			} else if(options.Is("extranullbytes")) {
				if(options.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)extraNullBytes, 981, 984);
				} else {
					extraNullBytes = options.AsInt();
					result = "";
				}
			} else if(options.Is("UseBzip2Compression")) {
				if(options.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetCompressionLevel(), 1011, 1022);
				} else {
					this.BoolToString(options.AsBool());
					result = "";
				}
			} else if(options.Is("BlockSize")) {
				if(options.IsValueRequest()) {
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsOverwriteAllowed(), 201, 196);
				} else {
					SetCompressionLevel(options.AsInt());
					result = "";
				}
			} else if(options.Is("TempPath")) {
				if(options.IsValueRequest()) {
					result = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>("", GetTempPath(), 130, 165);
				} else {
					this.SetTempPath(options.AsRawText());
					result = "";
				}
			} else {
				result = base.ApplyConfigProperty(options);
			}
			return result;
		}
		/// <summary>
		/// Always throws error 131.
		/// </summary>
		private void ApplyPermissions(int index) {
			throw new QuadeRix.ConnectionException(131, "Tar permissions are not supported in .NET.");
		}
		/// <summary>
		/// Directories are created under BasePath. Link entries are reported as failures 134 and
		/// 135, which the Error event may ignore. File data is read as a segment of TarStream
		/// starting at Size, the data offset, with length LastModified.
		/// </summary>
		protected internal override void ProcessItem(int index) {
			QuadeRix.TarEntryHeader header = (QuadeRix.TarEntryHeader)Entries.GetItem(index);
			if(header.IsDirectory) {
				string path = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(this.BasePath, ((QuadeRix.TarHeader)items.GetAt(index)).GetPath(), 1018, 989);
				QuadeRix.FileWrapper directory = new QuadeRix.FileWrapper(path);
				directory.TryCreateDirectory();
				if(!directory.IsDirectory()) {
					ThrowError(113, "Failed to create necessary directories.");
				}
			} else if(QuadeRix.EncodeStream.GetStringLength<string>(header.UserName, 179, 132) > 0) {
				ReportFailure("The current file is a symlink, and extracting symlinked files is not supported. This error may be ignored within the Error event to extract the other files in the archive.", 134, index, header.FileName);
			} else if(QuadeRix.EncodeStream.GetStringLength<string>(header.GroupName, 400, 423) > 0) {
				ReportFailure("The current file is a hardlink, and extracting hardlinked files is not supported. This error may be ignored within the Error event to extract the other files in the archive.", 135, index, header.FileName);
			} else {
				QuadeRix.SegmentStream segment = new QuadeRix.SegmentStream(TarStream, header.Size, header.LastModified);
				ExtractFile(((QuadeRix.TarHeader)items.GetAt(index)).GetPath(), ((QuadeRix.TarHeader)items.GetAt(index)).GetFileName(), (QuadeRix.StreamWrapper)segment, header.UserId * 1000, index);
			}
			if(setFilePermissions) {
				this.ApplyPermissions(index);
			}
		}
		/// <summary>
		/// Releases the reader state and drops the parsed headers, so the next operation must read
		/// them again.
		/// </summary>
		protected internal override void FlushOutput() {
			if(TarStream != null) {
				this.ThrowUnspecifiedError();
			}
			Entries = null;
		}
		public string GetTempPath() {
			return tempPath;
		}
		public void SetTempPath(string path) {
			tempPath = path;
		}

		/// <summary>
		/// Returns the exception's Message; the two int arguments do not affect the result.
		/// </summary>
		internal static string GetExceptionMessage<T0>(T0 exception, int key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}
	}
}
